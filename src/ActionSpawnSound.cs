using UnityEngine;

/// <summary>
/// Animation action that plays its sound effect, e.g. a shot.
/// </summary>
public class ActionSpawnSound : AnimAction
{
	public string SoundFilePathName;
	public AudioClip Clip;

	public ActionSpawnSound() : base(null, true)
	{
	}

	public override void Do()
	{
		if (AudioManager.sharedInstance == null)
			return;

		if (!string.IsNullOrEmpty(SoundFilePathName))
			AudioManager.sharedInstance.playSfx(SoundFilePathName, SoundInterruptType.DontInterrupt);
		else if (Clip != null)
			AudioManager.sharedInstance.playSfx("SFX/" + Clip.name, SoundInterruptType.DontInterrupt);
	}
}
