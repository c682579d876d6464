using System.Collections.Generic;

/// <summary>
/// State machine over FSMState objects keyed by their StateID. ChangeState exits the current state
/// and enters the new one; Update executes the current state.
/// </summary>
public class FiniteStateMachine<T, U>
{
	private T owner;
	private Dictionary<U, FSMState<T, U>> states = new Dictionary<U, FSMState<T, U>>();
	private FSMState<T, U> currentState;
	private FSMState<T, U> previousState;

	public FiniteStateMachine(T owner)
	{
		this.owner = owner;
	}

	/// <summary>
	/// Binds the state to the owner. A state registered with an ID already in use replaces the old one.
	/// </summary>
	public void RegisterState(FSMState<T, U> state)
	{
		state.RegisterState(owner);
		states[state.StateID] = state;
	}

	/// <summary>
	/// Unknown IDs are ignored, so the current state stays. Changing to the current state runs its
	/// Exit and Enter again.
	/// </summary>
	public void ChangeState(U stateID)
	{
		FSMState<T, U> next;
		if (!states.TryGetValue(stateID, out next))
		{
			UnityEngine.Debug.LogWarning("FiniteStateMachine: no state registered for " + stateID);
			return;
		}

		if (currentState != null)
		{
			previousState = currentState;
			currentState.Exit();
		}

		currentState = next;
		currentState.Enter();
	}

	public void RevertToPreviousState()
	{
		if (previousState != null)
			ChangeState(previousState.StateID);
	}

	public U GetCurrentState()
	{
		return currentState != null ? currentState.StateID : default(U);
	}

	public U GetPreviousState()
	{
		return previousState != null ? previousState.StateID : default(U);
	}

	public void Update(float deltaTime)
	{
		if (currentState != null)
			currentState.Execute(deltaTime);
	}
}
