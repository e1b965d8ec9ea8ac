/// <summary>
/// Abstract state type run by StateMachine&lt;T&gt;, which passes the owning entity to each call.
/// </summary>
public abstract class FSMState<T>
{
    public abstract void Enter(T entity);
    public abstract void Execute(T entity);
    public abstract void Exit(T entity);
}
