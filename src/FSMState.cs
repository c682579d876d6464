public class FSMState<T, U> {
	public virtual U StateID {
		// Subclasses must override StateID, because reading it on this base class throws
		// ArgumentException.
		get { throw new System.ArgumentException("State ID not specified in child class"); }
	}

	public T entity;

	public FSMState() {}

	public void RegisterState(T entity) {
		// Until this is called, entity keeps its default value.
		this.entity = entity;
	}

	public virtual void Enter() {}
	public virtual void Execute(float deltaTime) {}
	public virtual void Exit() {}

}
