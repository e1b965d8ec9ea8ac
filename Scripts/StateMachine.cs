/// <summary>
/// Runs an optional global state and the current state against one owner.
/// </summary>
public class StateMachine<T>
{
	private T Owner;
	private FSMState<T> CurrentState;
	private FSMState<T> PreviousState;
	private FSMState<T> GlobalState;
	
    public StateMachine() { }
 
    public StateMachine(T owner, FSMState<T> initialState = null)
    {
        Configure(owner, initialState);
    }
 
    public void Configure(T owner, FSMState<T> initialState)
    {
        // Reset
        CurrentState = null;
        // Cleared first so the initial ChangeState exits nothing and PreviousState ends up null.
        PreviousState = null;
        GlobalState = null;
 
        // Set config
		Owner = owner;
        ChangeState(initialState);
    }
 
    public void Update()
    {
		// Update global state
        if (GlobalState != null)
            GlobalState.Execute(Owner);
 
        // Update current state
        if (CurrentState != null)
            CurrentState.Execute(Owner);
    }
	
    public void ChangeState(FSMState<T> newState)
    {
		// Recorded before Exit; changing to the same state still runs Exit and then Enter.
		PreviousState = CurrentState;
 
        // Call the exit method of the existing state
        if (CurrentState != null)
            CurrentState.Exit(Owner);
 
        // Change state to the new state
        CurrentState = newState;
 
        // Call the entry method of the new state
        if (CurrentState != null)
           CurrentState.Enter(Owner);
    }
 
    public void RevertToPreviousState()
    {
        // Reverting swaps the two, so two reverts in a row bounce back to where they started.
        if (PreviousState != null)
            ChangeState(PreviousState);
    }
}
