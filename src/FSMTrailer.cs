/*
 * Plays a trailer as a state machine stepped by external TICK triggers. It goes from SETUP (Setup)
 * to READY (Play), then to PLAYING once IsPlaying holds, then to FINISHED or RESTART when playback
 * stops. ANY_KEY skips ahead. FINISHED and RESTART both call StopAndReset; RESTART loops back to
 * SETUP, and TEARDOWN calls Goto.
 */
using UnityEngine;

public abstract class FSMTrailer :MonoBehaviour {

        public abstract bool IsLooping();
        public abstract bool IsPlaying();
		public abstract void Play();
		public abstract void StopAndReset();
		public abstract void Goto();
		public abstract void Setup();


		public UKFiniteStateMachine<State, Trigger> fsm = new UKFiniteStateMachine<State, Trigger>();

		public FSMTrailer()
		{
			fsm.AddStateEnterAction(State.SETUP, () => {
				Setup();
			});
			fsm.AddTransition(State.SETUP, Trigger.TICK, null, null, State.READY);                                   

			// While playback runs both TICK guards fail and PLAYING holds. Once it stops,
			// IsLooping chooses RESTART over FINISHED.
			fsm.AddTransition(State.PLAYING, Trigger.TICK, () => { return !IsPlaying() && !IsLooping(); }, null, State.FINISHED);
			fsm.AddTransition(State.PLAYING, Trigger.ANY_KEY, null, null, State.FINISHED);
			fsm.AddTransition(State.PLAYING, Trigger.TICK, () => { return IsLooping() && !IsPlaying(); }, null, State.RESTART);

			fsm.AddStateEnterAction(State.READY, () => {
				Play();
			});
			// READY waits, tick by tick, until Play has actually started playback.
			fsm.AddTransition(State.READY, Trigger.TICK, () => { return IsPlaying(); }, null, State.PLAYING);

			fsm.AddStateEnterAction(State.FINISHED, () => {
				StopAndReset();
			});
			fsm.AddTransition(State.FINISHED, Trigger.TICK, null,  null, State.TEARDOWN);

			fsm.AddStateEnterAction(State.TEARDOWN, () => {
				Goto();
			});

			fsm.AddStateEnterAction(State.RESTART, () => {
				StopAndReset();
			});

			fsm.AddTransition(State.RESTART, Trigger.TICK, null, null, State.SETUP);                                   
			fsm.AddTransition(State.RESTART, Trigger.ANY_KEY, null,null ,State.TEARDOWN);                                   
		}

	public void StartFSM()
		{
			fsm.Start(State.SETUP);
		}

		//State Machine Definition
		public enum State
		{
				SETUP, 
				READY, 
				PLAYING, 			
				FINISHED,
				TEARDOWN,
				RESTART
		};
		
		public enum Trigger
		{
				ANY_KEY,
				TICK,

		}
		
}
