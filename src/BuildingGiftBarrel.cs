using UnityEngine;

/// <summary>
/// Building that holds a gift barrel sent by another player; the barrel registers itself here.
/// </summary>
public class BuildingGiftBarrel : Building
{
	internal GiftBarrel m_GiftBarrel;
}
