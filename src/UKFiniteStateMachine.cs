using System;
using System.Collections.Generic;
using log4net;

/// <summary>
/// Finite state machine over the states S, driven by the triggers T.
///
/// The table is built with AddTransition(from, trigger, guard, action, to), AddStateEnterAction and
/// AddStateLeaveAction; a null guard always matches and a null action does nothing. Start enters
/// the first state and runs its enter actions.
///
/// NotifyTrigger looks at the transitions registered for the current state and trigger in the
/// order they were added and takes the first whose guard holds; a trigger with no such transition
/// is ignored. Taking a transition runs, in this order: the transition's action, the leave actions
/// of the old state, the switch of State to the target, the enter actions of the target. A
/// transition back to the same state runs the leave and enter actions as well.
///
/// Triggers notified while a transition is running (from one of its actions, or a listener they
/// call) are queued and handled one after the other once it has finished, each against the state
/// reached by then. This keeps, for example, a leave action that causes the same trigger from
/// taking the transition again in a loop.
/// </summary>
public class UKFiniteStateMachine<S, T>
{
    private static readonly ILog log = LogManager.GetLogger(typeof(UKFiniteStateMachine<S, T>));

    private class Transition
    {
        public S From;
        public T Trigger;
        public Func<bool> Guard;
        public Action Action;
        public S To;
    }

    private readonly Dictionary<S, List<Transition>> transitions = new Dictionary<S, List<Transition>>();
    private readonly Dictionary<S, List<Action>> enterActions = new Dictionary<S, List<Action>>();
    private readonly Dictionary<S, List<Action>> leaveActions = new Dictionary<S, List<Action>>();
    private readonly Queue<T> pendingTriggers = new Queue<T>();
    private bool isTransitioning;
    private bool isStarted;

    /// <summary>
    /// The current state; default(S) before Start.
    /// </summary>
    public S State { get; private set; }

    public void AddTransition(S from, T trigger, Func<bool> guard, Action action, S to)
    {
        List<Transition> list;
        if (!transitions.TryGetValue(from, out list))
        {
            list = new List<Transition>();
            transitions[from] = list;
        }
        list.Add(new Transition { From = from, Trigger = trigger, Guard = guard, Action = action, To = to });
    }

    /// <summary>
    /// Adds an action run each time state is entered, after any earlier ones of that state.
    /// </summary>
    public void AddStateEnterAction(S state, Action action)
    {
        AddAction(enterActions, state, action);
    }

    /// <summary>
    /// Adds an action run each time state is left, after any earlier ones of that state.
    /// </summary>
    public void AddStateLeaveAction(S state, Action action)
    {
        AddAction(leaveActions, state, action);
    }

    /// <summary>
    /// Sets the first state and runs its enter actions. Calling Start again restarts in the given
    /// state without running leave actions.
    /// </summary>
    public void Start(S state)
    {
        isStarted = true;
        RunExclusive(() =>
        {
            State = state;
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("start in {0}", state);
            }
            RunActions(enterActions, state);
        });
    }

    /// <summary>
    /// Sets the state directly, without transitions and without enter or leave actions.
    /// </summary>
    public void ForceState(S state)
    {
        if (log.IsDebugEnabled)
        {
            log.DebugFormat("force {0} -> {1}", State, state);
        }
        State = state;
    }

    /// <summary>
    /// Takes the first transition of the current state for trigger whose guard holds, if any.
    /// Before Start, triggers are ignored.
    /// </summary>
    public void NotifyTrigger(T trigger)
    {
        if (!isStarted)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("trigger {0} ignored, not started", trigger);
            }
            return;
        }
        if (isTransitioning)
        {
            pendingTriggers.Enqueue(trigger);
            return;
        }
        RunExclusive(() => Fire(trigger));
    }

    private void Fire(T trigger)
    {
        Transition transition = FindTransition(State, trigger);
        if (transition == null)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("trigger {0} ignored in {1}", trigger, State);
            }
            return;
        }
        if (log.IsDebugEnabled)
        {
            log.DebugFormat("{0} --{1}--> {2}", State, trigger, transition.To);
        }
        if (transition.Action != null)
        {
            transition.Action();
        }
        RunActions(leaveActions, transition.From);
        State = transition.To;
        RunActions(enterActions, transition.To);
    }

    private Transition FindTransition(S state, T trigger)
    {
        List<Transition> list;
        if (!transitions.TryGetValue(state, out list))
        {
            return null;
        }
        var comparer = EqualityComparer<T>.Default;
        foreach (var transition in list)
        {
            if (comparer.Equals(transition.Trigger, trigger) && (transition.Guard == null || transition.Guard()))
            {
                return transition;
            }
        }
        return null;
    }

    /// <summary>
    /// Runs work, then the triggers queued meanwhile, with isTransitioning set so that triggers
    /// notified from inside are queued. An exception clears the queue and the flag before it
    /// propagates, so the machine stays usable.
    /// </summary>
    private void RunExclusive(Action work)
    {
        if (isTransitioning)
        {
            work();
            return;
        }
        isTransitioning = true;
        try
        {
            work();
            while (pendingTriggers.Count > 0)
            {
                Fire(pendingTriggers.Dequeue());
            }
        }
        catch
        {
            pendingTriggers.Clear();
            throw;
        }
        finally
        {
            isTransitioning = false;
        }
    }

    private static void AddAction(Dictionary<S, List<Action>> actions, S state, Action action)
    {
        if (action == null)
        {
            return;
        }
        List<Action> list;
        if (!actions.TryGetValue(state, out list))
        {
            list = new List<Action>();
            actions[state] = list;
        }
        list.Add(action);
    }

    private static void RunActions(Dictionary<S, List<Action>> actions, S state)
    {
        List<Action> list;
        if (actions.TryGetValue(state, out list))
        {
            foreach (var action in list)
            {
                action();
            }
        }
    }
}
