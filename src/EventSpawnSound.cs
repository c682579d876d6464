using UnityEngine;

/// <summary>
/// Event action that plays a sound effect by its resource path.
/// </summary>
public class EventSpawnSound : ObjectEventBase
{
	public string SoundFilePathName;

	public override void Do(Object instigator)
	{
		if (string.IsNullOrEmpty(SoundFilePathName) || AudioManager.sharedInstance == null)
			return;

		AudioManager.sharedInstance.playSfx(SoundFilePathName, SoundInterruptType.DontInterrupt);
	}
}
