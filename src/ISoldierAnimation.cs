/// <summary>
/// Animation driver of a soldier; BaseSoldierAI finds it with GetComponent.
/// </summary>
public interface ISoldierAnimation
{
	void PlayIdle();
	void PlayWalk();
	void PlayAttack();
	void PlaySpecialAttack();
	void PlaySpecialAttack2();
	void PlayCheer();
	bool IsIdle();
	bool IsWalk();
	bool IsAttack();
	bool IsSpecialAttack();
	bool IsCheering();
	void PauseAnimations();
	void ResumeAnimations();
	void SetAttackSpeed(float speed);
}
