/*
 * Serializable pair linking a HUDPanel layer ID to its GameObject.
 */
using UnityEngine;

[System.Serializable]
public class PanelLayer
{
	public HUDPanel.Layer layerID;
	public GameObject layerObject;
}
