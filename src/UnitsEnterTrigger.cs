using UnityEngine;

/// <summary>
/// Means for tracking ships entering a specific trigger and informing
/// the player in the tutorial
/// </summary>
public class UnitsEnterTrigger : MonoBehaviour
{
	// the element we are going to inform the tutorial manager about
	public TutorialElement element;
	// bool to indicate whether we have already triggered this trigger
	private bool triggered = false;

	/*
	 * Check whether a unit with a squad has entered our trigger
	 * and inform the tutorial manager
	 */
	private void OnTriggerEnter( Collider other )
	{
		// skip further computation if we have already triggered
		if( triggered )
			return;

		// if the collided object is null return
		if( other == null )
			return;

		// if our element is null return
		if( element == null )
			return;

		// if we dont have a tutorial manager return
		if( TutorialsManager.Instance == null )
			return;

		// if the collided object does not have a squad member AI, return
		SquadMemberAI squadMemberAI = other.GetComponent<SquadMemberAI>();
		// Colliders without SquadMemberAI are not units, so they are skipped.
		if( !squadMemberAI )
			return;

		// get the squad of the member AI
		Squad squad = squadMemberAI.GetSquad();

		// check whether the squad is currently selected (since this game supports multiple squads)
		bool isSelected = SquadManager.Instance.IsSelected( squad );

		// squad is not selected so skip 
		if( !isSelected )
			return;

		// inform the tutorial manager that he can continue if he waited for this trigger to happen
		TutorialsManager.Instance.TutorialElementClicked( element.descriptor );
		// remember that we have informed already so we dont do it over and over again
		triggered = true;
	}
}
