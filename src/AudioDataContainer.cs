/*
 * Unity component exposing one public list of strings for other code to read.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioDataContainer : MonoBehaviour
{
	public List<string> AllAudioResources; 
}
