/*
 * Runs the out-of-game menu flow as a table of states and triggers on a UKFiniteStateMachine. The
 * constructor registers an enter action and the trigger transitions for each state, and StartFSM
 * then begins at SPLASH. Subclasses supply behaviour through abstract hooks: the boolean queries
 * feed transition guards, ShowScreen runs on entering every state except CONNECTING, and the
 * disconnect, logout and quit calls run as side effects. The main path is SPLASH, LOGIN, then
 * MAILCHECK or CHALLENGES_OVERVIEW when required, CLUSTERLIST, CHARCREATION or SHARDLIST, LOADING
 * and GAME. SELECT_CLUSTER_SERVER and RELEASE_CHARACTER are wired from every state to CLUSTERLIST
 * and SHARDLIST.
 */
using UnityEngine;

public  abstract class FSMOutOfGameMenuOld : MonoBehaviour {

		/** Hook method to check if mail check setup -> if true this leads to MAILCHECK **/
		public abstract bool IsMailCheckRequired();
		/// <summary>
		/// Read only by the GAME state's GAMESERVER_DISCONNECTED guards: true leads to
		/// RECONNECTING, false to CLUSTERLIST.
		/// </summary>
		public abstract bool IsAutoReconnectRunning();
		public abstract  bool IsDev();
		/// <summary>
		/// Guards the LOGIN_OK, MAILCHECK_OK and CLUSTERLIST BACK transitions, which route through
		/// CHALLENGES_OVERVIEW when this returns true.
		/// </summary>
		public abstract  bool IsChallengesActive();
		public abstract bool IsUsingServerClusters();


		/** This controls the 'screen visible by state' logic **/
		public abstract void ShowScreen();

		/// <summary>
		/// Created by the field initializer, which runs before the constructor body, so the
		/// constructor can fill the table. Being public, it lets other code fire triggers on it
		/// directly.
		/// </summary>
		public UKFiniteStateMachine<State, Trigger> fsm = new UKFiniteStateMachine<State, Trigger>();

		/// <summary>
		/// Runs on entering SERVERLIST and as the action of RECONNECTING's BACK transition.
		/// </summary>
		public abstract void DisconnectGameServer();
		/// <summary>
		/// Runs on every entry to LOGIN and again as the action of CLUSTERLIST's guarded BACK
		/// transition.
		/// </summary>
		public abstract void LogoutSession();
		public abstract void QuitApplication();

		/// <summary>
		/// Registration calls no hook itself; the lambdas call the abstract hooks later, when the
		/// machine runs a guard, transition action or enter action.
		/// </summary>
		public FSMOutOfGameMenuOld()
		{

				fsm.AddStateEnterAction(State.SPLASH, () => {
						ShowScreen();
				});

				// Either the splash timing out or a key press moves on to LOGIN.
				fsm.AddTransition(State.SPLASH, Trigger.SPLASH_TIMEOUT, null, null, State.LOGIN); 
				fsm.AddTransition(State.SPLASH, Trigger.ANY_KEY, null, null, State.LOGIN);

				// RELEASE_CHARACTER is registered like this from every state, with ShowScreen as
				// the transition action and SHARDLIST as the target. SHARDLIST's own enter action
				// also calls ShowScreen.
				fsm.AddTransition(State.SPLASH, Trigger.RELEASE_CHARACTER, null, () => {
					ShowScreen();
					},
			    State.SHARDLIST);

            // SELECT_CLUSTER_SERVER likewise leads to CLUSTERLIST from every state, CLUSTERLIST
            // included.
            fsm.AddTransition(State.SPLASH, Trigger.SELECT_CLUSTER_SERVER, null, null, State.CLUSTERLIST);

				// Every entry to LOGIN logs the session out before the screen shows. So coming
				// back by REGISTER's BACK or REGISTER_OK, by MAILCHECK's BACK or by
				// CHALLENGES_OVERVIEW's BACK closes any open session.
				fsm.AddStateEnterAction(State.LOGIN, () => {
						LogoutSession();
						ShowScreen();
				});
            fsm.AddTransition(State.LOGIN, Trigger.SHOW_REGISTER, null, null, State.REGISTER);
            // The three LOGIN_OK guards exclude each other and together cover every case, so
            // exactly one matches. If a mail check is required the target is MAILCHECK whatever
            // the challenges say; otherwise active challenges give CHALLENGES_OVERVIEW, else
            // CLUSTERLIST. For example, mail false and challenges true gives CHALLENGES_OVERVIEW.
            // Each guard calls the hooks again, so the hooks must return stable values while a
            // trigger is handled.
            fsm.AddTransition(State.LOGIN, Trigger.LOGIN_OK, () => { return IsChallengesActive() && !IsMailCheckRequired();}, null, State.CHALLENGES_OVERVIEW);
				fsm.AddTransition(State.LOGIN, Trigger.LOGIN_OK, () => { return IsMailCheckRequired(); }, null, State.MAILCHECK);
				// QUIT targets LOGIN itself, so QuitApplication runs as the transition action
				// without moving to another state.
				fsm.AddTransition(State.LOGIN, Trigger.QUIT, null, () => {
						QuitApplication();
				}, State.LOGIN);
				fsm.AddTransition(State.LOGIN, Trigger.LOGIN_OK, () => { return !IsMailCheckRequired() && !IsChallengesActive(); }, null, State.CLUSTERLIST);
            
				fsm.AddTransition(State.LOGIN, Trigger.RELEASE_CHARACTER, null, () => {
					ShowScreen();
					
					},
			    State.SHARDLIST);

            fsm.AddTransition(State.LOGIN, Trigger.SELECT_CLUSTER_SERVER, null, null, State.CLUSTERLIST);
            

            fsm.AddStateEnterAction(State.REGISTER, () => {
						ShowScreen();
				});
				fsm.AddTransition(State.REGISTER, Trigger.BACK, null, null, State.LOGIN);
				fsm.AddTransition(State.REGISTER, Trigger.REGISTER_OK, null, null, State.LOGIN);
				fsm.AddTransition(State.REGISTER, Trigger.RELEASE_CHARACTER, null, () => {
						ShowScreen();
					},
			    State.SHARDLIST);

				fsm.AddTransition(State.REGISTER, Trigger.SELECT_CLUSTER_SERVER, null, null, State.CLUSTERLIST);

            fsm.AddStateEnterAction(State.MENU, () => {
						ShowScreen();
				});
				fsm.AddTransition(State.MENU, Trigger.RELEASE_CHARACTER, null, () => {
					ShowScreen();
					},
			    State.SHARDLIST);
 
				fsm.AddTransition(State.MENU, Trigger.SELECT_CLUSTER_SERVER, null, null, State.CLUSTERLIST);

				fsm.AddStateEnterAction(State.ITEMS, () => {
					ShowScreen();
				});
				fsm.AddTransition(State.ITEMS, Trigger.BACK, null, null, State.CLUSTERLIST);

				fsm.AddTransition(State.ITEMS, Trigger.RELEASE_CHARACTER, null, () => {
					ShowScreen();
					},
			    State.SHARDLIST);

				fsm.AddTransition(State.ITEMS, Trigger.SELECT_CLUSTER_SERVER, null, null, State.CLUSTERLIST);
            
				fsm.AddStateEnterAction(State.CREDITS, () => {
					ShowScreen();
				});
				fsm.AddTransition(State.CREDITS, Trigger.BACK, null, null, State.CLUSTERLIST);

				fsm.AddTransition(State.CREDITS, Trigger.RELEASE_CHARACTER, null, () => {
					ShowScreen();
					},
			    State.SHARDLIST);

				fsm.AddTransition(State.CREDITS, Trigger.SELECT_CLUSTER_SERVER, null, null, State.CLUSTERLIST);

            // Shows the screen first and then drops the game server connection.
            fsm.AddStateEnterAction(State.SERVERLIST, () => {
					ShowScreen();
					DisconnectGameServer();
				});
				fsm.AddTransition(State.SERVERLIST, Trigger.RELEASE_CHARACTER, null, () => {
					ShowScreen();
					},
			    State.SHARDLIST);

				fsm.AddTransition(State.SERVERLIST, Trigger.SELECT_CLUSTER_SERVER, null, null, State.CLUSTERLIST);
            
				fsm.AddStateEnterAction(State.CHARLIST, () => {
					ShowScreen();
				});
				fsm.AddTransition(State.CHARLIST, Trigger.RELEASE_CHARACTER, null, () => {
					ShowScreen();
					},
			    State.SHARDLIST);
				fsm.AddTransition(State.CHARLIST, Trigger.SELECT_CLUSTER_SERVER, null, null, State.CLUSTERLIST);

				fsm.AddStateEnterAction(State.CHARCREATION, () => {
						ShowScreen();
				});
				// BACK and GAMESERVER_DISCONNECTED both return to CLUSTERLIST, while
				// GAMESERVER_CONNECTED below moves on to LOADING.
				fsm.AddTransition(State.CHARCREATION, Trigger.BACK, null, null, State.CLUSTERLIST);
				fsm.AddTransition(State.CHARCREATION, Trigger.SHOW_SERVERLIST, null, null, State.SHARDLIST);
				fsm.AddTransition(State.CHARCREATION, Trigger.GAMESERVER_DISCONNECTED, null, null, State.CLUSTERLIST);
                
				fsm.AddTransition(State.CHARCREATION, Trigger.RELEASE_CHARACTER, null, () => {
					ShowScreen();
					},
			    State.SHARDLIST);
				fsm.AddTransition(State.CHARCREATION, Trigger.SELECT_CLUSTER_SERVER, null, null, State.CLUSTERLIST);


				fsm.AddTransition(State.CHARCREATION, Trigger.GAMESERVER_CONNECTED, null, null, State.LOADING);


				fsm.AddStateEnterAction(State.LOADING, () => {
						ShowScreen();
				});
				// LOADING_DONE is the only trigger registered that reaches GAME.
				fsm.AddTransition(State.LOADING, Trigger.LOADING_DONE, null, null, State.GAME);
				fsm.AddTransition(State.LOADING, Trigger.GAMESERVER_DISCONNECTED, null, null, State.CLUSTERLIST);
                
				fsm.AddTransition(State.LOADING, Trigger.RELEASE_CHARACTER, null, () => {
					ShowScreen();
					},
			    State.SHARDLIST);
				fsm.AddTransition(State.LOADING, Trigger.SELECT_CLUSTER_SERVER, null, null, State.CLUSTERLIST);

				fsm.AddStateEnterAction(State.GAME, () => {
						ShowScreen();
				});

				// Exactly one of these two guards holds on a disconnect: a running auto-reconnect
				// gives RECONNECTING, otherwise CLUSTERLIST.
				fsm.AddTransition(State.GAME, Trigger.GAMESERVER_DISCONNECTED, () => { return IsAutoReconnectRunning(); }, null, State.RECONNECTING);
				fsm.AddTransition(State.GAME, Trigger.GAMESERVER_DISCONNECTED, () => { return !IsAutoReconnectRunning(); }, null, State.CLUSTERLIST);
                
				fsm.AddTransition(State.GAME, Trigger.RELEASE_CHARACTER, null, () => {
					ShowScreen();
					},
			    State.SHARDLIST);
				fsm.AddTransition(State.GAME, Trigger.SELECT_CLUSTER_SERVER, null, null, State.CLUSTERLIST);

			 
				fsm.AddTransition(State.CONNECTING, Trigger.RELEASE_CHARACTER, null, () => {
					ShowScreen();
					},
			    State.SHARDLIST);
				fsm.AddTransition(State.CONNECTING, Trigger.SELECT_CLUSTER_SERVER, null, null, State.CLUSTERLIST);

				fsm.AddStateEnterAction(State.MAILCHECK, () => {
						ShowScreen();
				});
            // MAILCHECK_OK splits on challenges. With challenges inactive it goes to CLUSTERLIST;
            // the opposite guard below sends it to CHALLENGES_OVERVIEW.
            fsm.AddTransition(State.MAILCHECK, Trigger.MAILCHECK_OK, () => { return !IsChallengesActive(); }, null, State.CLUSTERLIST);
				fsm.AddTransition(State.MAILCHECK, Trigger.BACK, null, null, State.LOGIN);
				fsm.AddTransition(State.MAILCHECK, Trigger.MAILCHECK_OK, () => { return IsChallengesActive(); }, null, State.CHALLENGES_OVERVIEW);
				fsm.AddTransition(State.MAILCHECK,
					Trigger.RELEASE_CHARACTER,
					null,
					() => {
						ShowScreen();
					},
					State.SHARDLIST);
				fsm.AddTransition(State.MAILCHECK, Trigger.SELECT_CLUSTER_SERVER, null, null, State.CLUSTERLIST);


				fsm.AddStateEnterAction(State.RECONNECTING, () => {
						ShowScreen();
				});
				// Leaving by BACK drops the game server connection as the transition action before
				// CLUSTERLIST.
				fsm.AddTransition(State.RECONNECTING, Trigger.BACK, null, () => { DisconnectGameServer(); }, State.CLUSTERLIST);
				// Either a finished reconnect or a character selection resumes at LOADING.
				fsm.AddTransition(State.RECONNECTING, Trigger.RECONNECTED, null, null, State.LOADING);
				fsm.AddTransition(State.RECONNECTING, Trigger.RELEASE_CHARACTER, null, () => {
						ShowScreen();
					},
				State.SHARDLIST);
				fsm.AddTransition(State.RECONNECTING, Trigger.CHAR_SELECTED, null, null, State.LOADING);
				fsm.AddTransition(State.RECONNECTING, Trigger.SELECT_CLUSTER_SERVER, null, null, State.CLUSTERLIST);


            fsm.AddStateEnterAction(State.CHALLENGES_OVERVIEW, () => {
					ShowScreen();
				});

            fsm.AddTransition(State.CHALLENGES_OVERVIEW, Trigger.BACK, null, null, State.LOGIN);


            // From here SHOW_SERVERLIST leads to CLUSTERLIST, whereas from CLUSTERLIST the same
            // trigger goes on to SHARDLIST.
            fsm.AddTransition(State.CHALLENGES_OVERVIEW, Trigger.SHOW_SERVERLIST, null, null, State.CLUSTERLIST);
            fsm.AddTransition(State.CHALLENGES_OVERVIEW, Trigger.SHOW_CUSTOMIZE, null, null, State.CHALLENGES_CONFIG);

            fsm.AddTransition(State.CHALLENGES_OVERVIEW, Trigger.RELEASE_CHARACTER, null, () => {
                ShowScreen();
            },
            State.SHARDLIST);
            fsm.AddTransition(State.CHALLENGES_OVERVIEW, Trigger.SELECT_CLUSTER_SERVER, null, null, State.CLUSTERLIST);

            fsm.AddStateEnterAction(State.CHALLENGES_CONFIG, () => {
					ShowScreen();
				});

            // BACK from config returns to the overview, and BACK from the overview returns to
            // LOGIN.
            fsm.AddTransition(State.CHALLENGES_CONFIG, Trigger.BACK, null, null, State.CHALLENGES_OVERVIEW);
 
            fsm.AddTransition(State.CHALLENGES_CONFIG, Trigger.RELEASE_CHARACTER, null, () => {
                ShowScreen();
            },
            State.SHARDLIST);

            fsm.AddTransition(State.CHALLENGES_CONFIG, Trigger.SELECT_CLUSTER_SERVER, null, null, State.CLUSTERLIST);

            fsm.AddStateEnterAction(State.CLUSTERLIST, () => {
					ShowScreen();
				});
            // BACK has three registrations from CLUSTERLIST. This one requires inactive challenges
            // and calls LogoutSession as its action. The CHALLENGES_OVERVIEW one requires active
            // challenges, so the two exclude each other. The unguarded LOGIN one below has no
            // condition and matches any BACK.
            fsm.AddTransition(State.CLUSTERLIST, Trigger.BACK, () => { return !IsChallengesActive(); }, () => {LogoutSession(); }, State.LOGIN);

            fsm.AddTransition(State.CLUSTERLIST, Trigger.SHOW_CHARCREATION, null, null, State.CHARCREATION);
            fsm.AddTransition(State.CLUSTERLIST, Trigger.SHOW_ITEMS, null, null, State.ITEMS);
            fsm.AddTransition(State.CLUSTERLIST, Trigger.SHOW_CREDITS, null, null, State.CREDITS);
            fsm.AddTransition(State.CLUSTERLIST, Trigger.BACK, () => { return IsChallengesActive(); }, null, State.CHALLENGES_OVERVIEW);
            fsm.AddTransition(State.CLUSTERLIST, Trigger.BACK, null, null, State.LOGIN);

            fsm.AddTransition(State.CLUSTERLIST, Trigger.SHOW_SERVERLIST, null, null, State.SHARDLIST);

            // GAMESERVER_CONNECTED from CLUSTERLIST, SHARDLIST or CHARCREATION always goes to
            // LOADING.
            fsm.AddTransition(State.CLUSTERLIST, Trigger.GAMESERVER_CONNECTED, null, null, State.LOADING);
            fsm.AddTransition(State.CLUSTERLIST, Trigger.RELEASE_CHARACTER, null, () => {
					ShowScreen();
					},
			    State.SHARDLIST);
            // Targets CLUSTERLIST itself, so selecting a cluster server here stays in place.
            fsm.AddTransition(State.CLUSTERLIST, Trigger.SELECT_CLUSTER_SERVER, null, null, State.CLUSTERLIST);
            
            


            fsm.AddStateEnterAction(State.SHARDLIST, () => {
					ShowScreen();
				});
				fsm.AddTransition(State.SHARDLIST, Trigger.BACK, null, null, State.CLUSTERLIST);

				fsm.AddTransition(State.SHARDLIST, Trigger.GAMESERVER_CONNECTED, null, null, State.LOADING);

				// Targets SHARDLIST itself, so ShowScreen runs again as the action without leaving
				// the state.
				fsm.AddTransition(State.SHARDLIST, Trigger.RELEASE_CHARACTER, null, () => {
					ShowScreen();
					},
			    State.SHARDLIST);
				fsm.AddTransition(State.SHARDLIST, Trigger.SELECT_CLUSTER_SERVER, null, null, State.CLUSTERLIST);

        }

	/// <summary>
	/// Call this after construction and once the subclass hooks can answer, since SPLASH has an
	/// enter action that calls ShowScreen.
	/// </summary>
	public void StartFSM()
	{
		fsm.Start(State.SPLASH);
	}

	//State Machine Definition
	public enum State
		{
				/// <summary>
				/// The initial state passed to fsm.Start by StartFSM.
				/// </summary>
				SPLASH, 
				LOGIN,
				REGISTER,
				MENU,
            ITEMS,
            CREDITS,
				SERVERLIST,
				CHARLIST, 
				CHARCREATION,
				LOADING, 
				GAME, 	
				CONNECTING,
				MAILCHECK, 
				RECONNECTING, 
            CHALLENGES_OVERVIEW, 
            CHALLENGES_CONFIG, 

            CLUSTERLIST, 
            SHARDLIST
		};

		public enum Trigger
		{
				SHOW_CREDITS,
				SHOW_FEEDBACK,
				LOADING_DONE,
        SHOW_CHARLIST,
        SHOW_CHARCREATION,
        GAMESERVER_CONNECTED,

        SHOW_SERVERLIST,
        SHOW_ITEMS,

        SESSION_ERROR,

        SPLASH_TIMEOUT,
        ANY_KEY,
        SHOW_REGISTER,
        /// <summary>
        /// Each state gives BACK its own target; from CLUSTERLIST the target also depends on
        /// IsChallengesActive.
        /// </summary>
        BACK,
        REGISTER_OK,
        LOGIN_OK,
        QUIT,
        GAMESERVER_DISCONNECTED,
        CHAR_CREATED,
        CHAR_SELECTED,
        MAILCHECK_OK,
        RECONNECTED,
        SHOW_CUSTOMIZE, 
        TEST, 
        SELECT_CLUSTER_SERVER,
        RELEASE_CHARACTER
		}

}
