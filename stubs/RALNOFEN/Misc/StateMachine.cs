// Working replacement of the RALNOFEN tools library: a finite state machine driven by triggers.
using System;
using System.Collections.Generic;

namespace RALNOFEN.StateMachine
{
    public abstract class State
    {
        protected State(string name)
        {
            Name = name;
        }

        public string Name { get; }

        // Returns a trigger to fire right after entering, or null.
        public virtual object Enter()
        {
            return null;
        }

        public virtual void Exit()
        {
        }

        public virtual void Update()
        {
        }
    }

    public class LambdaState : State
    {
        private readonly Action enter;
        private readonly Action exit;

        public LambdaState(string name, Action enter, Action exit) : base(name)
        {
            this.enter = enter;
            this.exit = exit;
        }

        public override object Enter()
        {
            enter?.Invoke();
            return null;
        }

        public override void Exit()
        {
            exit?.Invoke();
        }
    }

    public class UpdatingLambdaState : LambdaState
    {
        private readonly Action update;

        public UpdatingLambdaState(string name, Action enter, Action exit, Action update) : base(name, enter, exit)
        {
            this.update = update;
        }

        public override void Update()
        {
            update?.Invoke();
        }
    }

    // A state whose entry decides which trigger, if any, to fire next.
    public class TriggeringLambdaState<TTrigger> : State where TTrigger : struct
    {
        private readonly Func<TTrigger?> enter;
        private readonly Action exit;

        public TriggeringLambdaState(string name, Func<TTrigger?> enter, Action exit = null) : base(name)
        {
            this.enter = enter;
            this.exit = exit;
        }

        public override object Enter()
        {
            TTrigger? trigger = enter?.Invoke();
            return trigger.HasValue ? (object)trigger.Value : null;
        }

        public override void Exit()
        {
            exit?.Invoke();
        }
    }

    public class TriggerCondition<TTrigger>
    {
        public TriggerCondition(TTrigger trigger)
        {
            Trigger = trigger;
        }

        public TTrigger Trigger { get; }
    }

    // States joined by transitions that fire on triggers. TBool names the machine's boolean flags.
    public class StateMachine<TBool, TTrigger>
    {
        private class Transition
        {
            public State to;
            public TriggerCondition<TTrigger> condition;
        }

        private readonly bool logTransitions;
        private readonly List<State> states = new List<State>();
        private readonly Dictionary<State, List<Transition>> transitions = new Dictionary<State, List<Transition>>();
        private State entryState;

        public StateMachine(bool logTransitions)
        {
            this.logTransitions = logTransitions;
        }

        public State CurrentState { get; private set; }

        public void AddEntryState(State state)
        {
            entryState = state;
            AddState(state);
        }

        public void AddState(State state)
        {
            if (!states.Contains(state))
            {
                states.Add(state);
                transitions[state] = new List<Transition>();
            }
        }

        public TriggerCondition<TTrigger> CreateTriggerCondition(TTrigger trigger)
        {
            return new TriggerCondition<TTrigger>(trigger);
        }

        public void AddTransition(State from, State to, TriggerCondition<TTrigger> condition)
        {
            AddState(from);
            AddState(to);
            transitions[from].Add(new Transition { to = to, condition = condition });
        }

        public void Start()
        {
            if (entryState == null)
            {
                throw new InvalidOperationException("State machine has no entry state");
            }
            EnterState(entryState);
        }

        public void Update()
        {
            CurrentState?.Update();
        }

        // Takes the current state's transition for the trigger now; a trigger it has no transition for is ignored.
        public void ActivateTriggerImmediate(TTrigger trigger)
        {
            if (CurrentState == null)
            {
                throw new InvalidOperationException($"State machine not started; trigger {trigger}");
            }
            foreach (Transition transition in transitions[CurrentState])
            {
                if (EqualityComparer<TTrigger>.Default.Equals(transition.condition.Trigger, trigger))
                {
                    if (logTransitions)
                    {
                        UnityEngine.Debug.Log($"{CurrentState.Name} -> {transition.to.Name} on {trigger}");
                    }
                    CurrentState.Exit();
                    EnterState(transition.to);
                    return;
                }
            }
            UnityEngine.Debug.LogWarning($"No transition from state {CurrentState.Name} on trigger {trigger}");
        }

        private void EnterState(State state)
        {
            CurrentState = state;
            object next = state.Enter();
            if (next is TTrigger trigger && CurrentState == state)
            {
                ActivateTriggerImmediate(trigger);
            }
        }
    }
}
