/*
 * Empty MonoBehaviour that adds no behaviour when attached.
 */
using UnityEngine;

public class PirateCampVisualizer : MonoBehaviour {
    
}
