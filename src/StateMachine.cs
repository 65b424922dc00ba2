using System;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// An implementation of a state machine in charge of managing a stateful object.
/// </summary>

public class StateMachine<TState> where TState: State {
	
	/// <summary>
	/// firstStates are planned before the first Enter. With none, the machine starts in
	/// Specify(defaultState).
	/// </summary>
	public StateMachine(TState defaultState,
	                    Action<TState> OnEnter,
	                    Action<TState> OnUpdate,
	                    Action<TState> OnLeave,
	                    Func<TState, TState> Specify = null,
	                    params TState[] firstStates)
	{
		this.defaultState = defaultState;
		// Passing null keeps the identity function from the field initializer, which runs before
		// this body.
		this.Specify = Specify ?? this.Specify;

		this.OnEnter += OnEnter;
		this.OnUpdate += OnUpdate;
		this.OnLeave += OnLeave;

		plan = new LinkedList<TState>();
		history = new LinkedList<TState>();

		Plan(firstStates);
		Enter();
	}
	
	/// <summary>
	/// Specification callback. This Func will be called at the start of each state (leaving whatever that can be specified).
	/// </summary>
	/// <example>
	/// When called, it will be fed with the current planned state, and output a slightly modified version of it.
	/// For example, if the current state is Walking(), it may be converted into Walking(prop).
	/// </example>
	public Func<TState, TState> Specify = state => state;

	/// <summary>
	/// The empty delegates mean raising an event never hits null.
	/// </summary>
	public event Action<TState> OnEnter = delegate {};
	public event Action<TState> OnUpdate = delegate {};
	public event Action<TState> OnLeave = delegate {};
	
	protected LinkedList<TState> plan { get; private set; }
	
	/// <summary>
	/// The current state.
	/// </summary>
	public TState current {
		// Throws on an empty plan. Enter refills the plan after each Done and each immediate
		// Change.
		get { return plan.First.Value; }
	}
	
	protected LinkedList<TState> history { get; private set; }
	
	/// <summary>
	/// The state immediately before the current one, or null if it is the first state.
	/// </summary>
	/// <value>The previous state.</value>
	public TState previous {
		get { return history.First != null ? history.First.Value : null; }
	}
	
	/// <summary>
	/// If no state is specified or remaining, go back to this state.
	/// </summary>
	protected TState defaultState { get; private set; }
	
	public void Update() {
		// The state updates before the listeners, so listeners see the advanced time.
		current.Update();
        OnUpdate(current);
	}
	
	private void Enter() {
		// An exhausted plan falls back to the default state, passed through Specify again each
		// time.
		if (plan.First == null)
			plan.AddFirst(Specify(defaultState));

		current.Enter();
        OnEnter(current);
	}
	
	private void Leave() {
		current.Leave();
        OnLeave(current);
	}
	
	/// <summary>
	/// Changes the sequence of states to be done. Automatically go to the first state declared.
	/// </summary>
	public void Change(params TState[] states) {
		Change(0, states);
	}
	
	/// <summary>
	/// Changes the sequence of states to be done after the entire existing plan, or after a specified number of planned states.
	/// </summary>
	/// <param name="keepPlanAmount">Specifies how many planned states to keep before attaching the new states. Each single number is a state.</param>
	public void Change(int keepPlanAmount, params TState[] states) {
		// If none planned state is to be conserved, change state immediately.
		if (keepPlanAmount == 0) {
			// Leave runs while the old state is still current. It then becomes previous through
			// history.
			Leave();
			history.AddFirst(current);

			plan.Clear();
			Plan(states);
			Enter();
		}
		// Otherwise, just remove the excess of the plan and don't interrupt the current state.
		else {
			// The count includes current. For example, 2 keeps current plus one planned state,
			// then appends the new states.
			plan = new LinkedList<TState>(plan.Take(keepPlanAmount));
			Plan(states);
		}
	}
	
	/// <summary>
	/// Used to interrupt the current state. It automatically goes to the specified states,
	/// then possibly restates the current plan.
	/// </summary>
	public void Interrupt(params TState[] states) {
		// The interrupted state stays in the plan behind the new states, so Done on them returns
		// to it.
		current.interrupted = true;

		Leave();
		// Reversing the order puts the states at the front in the order given: Interrupt(A, B)
		// yields A, B, old, and so on.
		foreach (var state in states.Reverse()) {
			plan.AddFirst(Specify(state));
		}
		Enter();
	}
	
	/// <summary>
	/// Used when the current state is complete : automatically go to the next state.
	/// </summary>
	public void Done() {
		Leave();
		// History is newest first, so history.First is previous.
		history.AddFirst(current);
		plan.RemoveFirst();
		Enter();
	}
	
	/// <summary>
	/// Appends states to the current plan.
	/// </summary>
	public void Plan(params TState[] states) {
		foreach (var state in states) {
			// Specify runs when a state is planned, not when it is entered.
			plan.AddLast(Specify(state));
		}
	}
	
	public IEnumerable<TState> xplan {
		get { return plan; }
	}

	public IEnumerable<TState> xhistory {
		get { return history; }
	}
	
	public string planStr {
		// Lists current first, then the upcoming states.
		get { return string.Join(", ", plan.Select(s => Util.ToStringShort(s)).ToArray()); }
	}
	
	public string historyStr {
		get { return string.Join(", ", history.Select(s => Util.ToStringShort(s)).ToArray()); }
	}
}
