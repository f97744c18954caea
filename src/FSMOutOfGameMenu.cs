/*
 * Defines the out-of-game menu flow as a state machine. The constructor registers an enter action
 * for most states and a leave action for LOADING and GAME; these actions show or hide the screen,
 * main navigation, extras and parallax, and switch the audio mixer. It also registers transitions
 * keyed by state and trigger, often in pairs whose guards are a query and its negation. Guards and
 * actions are lambdas that call the abstract hooks, so a subclass supplies the real checks and UI
 * work, and they run only when the machine fires them. StartFSM begins the machine at SPLASH, and
 * triggers raised on fsm drive everything after that.
 */
using UnityEngine;


public abstract class FSMOutOfGameMenu : MonoBehaviour
{
	/// <summary>
	/// Each value except TRASH gets an enter action in the constructor; TRASH has only outgoing
	/// transitions registered.
	/// </summary>
	public enum State
	{
		SPLASH,
		LOGIN,
		REGISTER,
		LOGIN_STEAM,
		MAIN_CHAR,
		MAIN_CHALLENGE,
		MAIN_CUSTOMIZE,
		LOADING,
		GAME,
		CONNECTING,
		MAILCHECK,
		RECONNECTING,
		TRASH,
		CHAR_CREATION,
		SERVERLIST,
	};

	/// <summary>
	/// A trigger leads somewhere only where the constructor paired it with the current state; for
	/// example ANY_KEY and SPLASH_TIMEOUT are registered only under SPLASH.
	/// </summary>
	public enum Trigger
	{
		// UI Signals
		SHOW_FEEDBACK,

		// State Triggers
		LOADING_DONE,
		GAMESERVER_CONNECTED,
		SESSION_ERROR,
		SPLASH_TIMEOUT,
		ANY_KEY,
		BACK,
		REGISTER_OK,
		LOGIN_OK,
		QUIT,
		GAMESERVER_DISCONNECTED,
		CHAR_CREATED,
		CHAR_SELECTED,
		MAILCHECK_OK,
		RECONNECTED,
		SELECT_CLUSTER_SERVER,
		RELEASE_CHARACTER,
		CLICK_MAIN_CHAR,
		CLICK_MAIN_CHALLENGES,
		CLICK_MAIN_CUSTOMIZE,
		SHOW_CHARCREATION,
		SHOW_SERVERLIST,
		CANCEL,
		SHOW_REGISTER,
		ACCEPT,
		LOGIN_ERROR,
		TUTORIAL_FINISHED,
		SHOW_MAIL_SIGNUP
	};

	/// <summary>
	/// The field initializer runs before the constructor body, so the registrations below already
	/// have a machine to fill; being public, it is the object other code fires triggers on.
	/// </summary>
	public UKFiniteStateMachine<State, Trigger> fsm
		= new UKFiniteStateMachine<State, Trigger>();


	/// <summary>
	/// Guard queries are evaluated when a trigger fires, so their answer at that moment picks the
	/// branch: LOGIN_OK in LOGIN goes to MAILCHECK when IsMailCheckRequired() returns true and to
	/// MAIN_CHAR when it returns false.
	/// </summary>
	public abstract bool IsMailCheckRequired();

	public abstract bool IsAutoReconnectRunning();

	public abstract bool IsDev();

	public abstract bool IsUsingServerClusters();

	public abstract bool IsNewPlayer();

	public abstract bool IsSteam();

	/// <summary>
	/// Hooks for UI, session and audio, called from the enter, leave and transition actions
	/// registered below.
	/// </summary>
	public abstract void ShowScreen();

	public abstract void DisconnectGameServer();

	public abstract void LogoutSession();

	public abstract void QuitApplication();

	public abstract void ShowMainNavigation();

	public abstract void HideMainNavigation();

	public abstract void HideActiveScreen();

	public abstract void ShowExtras();

	public abstract void HideExtras();

	public abstract void ActivateAutoSelectedCluster();

	public abstract void RefreshMainNavigation();

	public abstract void LoginViaSteam();

	public abstract void SetAudioMixerToIngame();

	public abstract void SetAudioMixerToMenu();

	public abstract void StopLoadingIfNotFinished();

	public abstract void ShowParallax();

	public abstract void HideParallax();

	public abstract void CheckForAutoSelectingCharacter();



	/// <summary>
	/// Builds the whole table up front. The lambdas capture this, so the abstract members resolve
	/// to the subclass overrides when invoked later, not here. For a pair like IsSteam() and
	/// !IsSteam(), exactly one guard holds as long as the query answers the same within one firing.
	/// </summary>
	public FSMOutOfGameMenu()
	{
		// --- SPLASH STATE ---
		fsm.AddStateEnterAction(State.SPLASH,
			() =>
			{
				ShowScreen();
				HideMainNavigation();
				HideExtras();
				SetAudioMixerToMenu();
				ShowParallax();
			});

		// With Steam, ANY_KEY starts LoginViaSteam() in the transition action and lands in
		// LOGIN_STEAM; without Steam it goes to the manual LOGIN screen. SPLASH_TIMEOUT below
		// repeats the same split.
		fsm.AddTransition(State.SPLASH, Trigger.ANY_KEY,
			() => { return IsSteam(); },
			() => { LoginViaSteam(); }, State.LOGIN_STEAM);

		fsm.AddTransition(State.SPLASH, Trigger.ANY_KEY,
			() => { return !IsSteam(); },
			null, State.LOGIN);

		fsm.AddTransition(State.SPLASH, Trigger.SPLASH_TIMEOUT,
			() => { return !IsSteam(); },
			null, State.LOGIN);

		fsm.AddTransition(State.SPLASH, Trigger.SPLASH_TIMEOUT,
			() => { return IsSteam(); },
			() => { LoginViaSteam(); }, State.LOGIN_STEAM);

		// Every State value gets an unguarded GAMESERVER_CONNECTED transition to LOADING somewhere
		// in this constructor, so a server connection pulls the menu into loading from anywhere.
		fsm.AddTransition(State.SPLASH, Trigger.GAMESERVER_CONNECTED,
				null,
				null, State.LOADING);

		// Both QUIT branches on SPLASH call QuitApplication() and stay in SPLASH, so the IsSteam()
		// split makes no difference here.
		fsm.AddTransition(State.SPLASH, Trigger.QUIT,
			() => { return IsSteam(); },
			() => { QuitApplication(); }, State.SPLASH);

		fsm.AddTransition(State.SPLASH, Trigger.QUIT,
			() => { return !IsSteam(); },
			() => { QuitApplication(); }, State.SPLASH);



		// --- LOGIN STATE ---
		fsm.AddStateEnterAction(State.LOGIN,
			() =>
			{
				// LOGIN logs out on entry, so every route into it ends the session before the
				// screen is shown.
				LogoutSession();

				ShowScreen();
				HideMainNavigation();
				ShowExtras();
				ShowParallax();
			});

		fsm.AddTransition(State.LOGIN, Trigger.LOGIN_OK,
			() => { return IsMailCheckRequired(); },
			null, State.MAILCHECK);

		fsm.AddTransition(State.LOGIN, Trigger.LOGIN_OK,
			() => { return !IsMailCheckRequired(); },
			null, State.MAIN_CHAR);

		fsm.AddTransition(State.LOGIN, Trigger.GAMESERVER_CONNECTED,
				null,
				null, State.LOADING);

		fsm.AddTransition(State.LOGIN, Trigger.QUIT,
			() => { return IsSteam(); },
			() => { QuitApplication(); }, State.SPLASH);

		fsm.AddTransition(State.LOGIN, Trigger.QUIT,
			() => { return !IsSteam(); },
			() => { QuitApplication(); }, State.SPLASH);

		fsm.AddTransition(State.LOGIN, Trigger.SHOW_REGISTER,
			null,
			null, State.REGISTER);




		// --- REGISTER STATE ---
		fsm.AddStateEnterAction(State.REGISTER,
			() =>
			{
				ShowScreen();
				HideMainNavigation();
				ShowExtras();
				ShowParallax();
			});

		fsm.AddTransition(State.REGISTER, Trigger.GAMESERVER_CONNECTED,
				null,
				null, State.LOADING);

		fsm.AddTransition(State.REGISTER, Trigger.QUIT,
			() => { return IsSteam(); },
			() => { QuitApplication(); }, State.SPLASH);

		// Without Steam, QUIT from REGISTER logs out and returns to LOGIN rather than closing the
		// application; with Steam it quits and targets SPLASH. Most later states repeat this
		// pattern.
		fsm.AddTransition(State.REGISTER, Trigger.QUIT,
			() => { return !IsSteam(); },
			() => { LogoutSession(); }, State.LOGIN);

		fsm.AddTransition(State.REGISTER, Trigger.CANCEL,
			null, null, State.LOGIN);

		// Unlike LOGIN_OK, REGISTER_OK goes to MAILCHECK without consulting IsMailCheckRequired().
		fsm.AddTransition(State.REGISTER, Trigger.REGISTER_OK,
			null, null, State.MAILCHECK);					// ask for mail here too


		// --- LOADING STATE ---
		fsm.AddStateEnterAction(State.LOADING,
			() =>
			{
				ShowScreen();
				HideMainNavigation();
				HideExtras();
				ShowParallax();
			});

		// Runs when LOADING is left, whether by LOADING_DONE, QUIT or a disconnect, so a load
		// still in progress is stopped. Whether the LOADING-to-LOADING entry below also runs it
		// depends on how the machine handles self-transitions.
		fsm.AddStateLeaveAction(State.LOADING,
			() =>
			{
				StopLoadingIfNotFinished();
			});

		fsm.AddTransition(State.LOADING, Trigger.GAMESERVER_DISCONNECTED,
				null,
				null, State.MAIN_CHAR);

		// A further connection while loading keeps the state at LOADING.
		fsm.AddTransition(State.LOADING, Trigger.GAMESERVER_CONNECTED, null,
			null, State.LOADING);

		fsm.AddTransition(State.LOADING, Trigger.QUIT,
			() => { return IsSteam(); },
			() => { QuitApplication(); }, State.SPLASH);

		fsm.AddTransition(State.LOADING, Trigger.QUIT,
			() => { return !IsSteam(); },
			() => { LogoutSession(); }, State.LOGIN);

		fsm.AddTransition(State.LOADING, Trigger.LOADING_DONE,
			null,
			null, State.GAME);

		// --- GAME MODE ---
		fsm.AddStateEnterAction(State.GAME,
			() =>
			{
				// Entering GAME hides every menu layer and parallax and switches audio to the
				// in-game mixer; the leave action below restores the menu mixer on any exit.
				HideActiveScreen();
				HideMainNavigation();
				HideExtras();
				SetAudioMixerToIngame();
				HideParallax();
			});

		fsm.AddStateLeaveAction(State.GAME,
			() =>
			{
				SetAudioMixerToMenu();
			});

		fsm.AddTransition(State.GAME, Trigger.GAMESERVER_CONNECTED, null,
			null, State.LOADING);

		fsm.AddTransition(State.GAME, Trigger.QUIT,
			() => { return IsSteam(); },
			() => { QuitApplication(); }, State.SPLASH);

		// This QUIT entry has no guard, so without Steam, QUIT from GAME disconnects and returns
		// to MAIN_CHAR instead of logging out. With Steam, both this entry and the guarded one
		// above match, and the machine decides which one runs.
		fsm.AddTransition(State.GAME, Trigger.QUIT,
			null,
			() => { DisconnectGameServer(); }, State.MAIN_CHAR);

		// A disconnect during play goes to RECONNECTING while auto-reconnect is running; otherwise
		// CheckForAutoSelectingCharacter() runs and the menu returns to MAIN_CHAR.
		fsm.AddTransition(State.GAME, Trigger.GAMESERVER_DISCONNECTED,
			() => { return IsAutoReconnectRunning(); },
			null, State.RECONNECTING);

		fsm.AddTransition(State.GAME, Trigger.GAMESERVER_DISCONNECTED,
			() => { return !IsAutoReconnectRunning(); },
			() =>
			{
				CheckForAutoSelectingCharacter();
			}, State.MAIN_CHAR);

		// --- CONNECTING STATE ---
		fsm.AddStateEnterAction(State.CONNECTING,
			() =>
			{
				HideMainNavigation();
				ShowScreen();
				HideExtras();
				ShowParallax();
			});

		fsm.AddTransition(State.CONNECTING, Trigger.GAMESERVER_DISCONNECTED,
				null,
				null, State.MAIN_CHAR);

		fsm.AddTransition(State.CONNECTING, Trigger.GAMESERVER_CONNECTED,
				null,
				null, State.LOADING);

		fsm.AddTransition(State.CONNECTING, Trigger.QUIT,
			() => { return IsSteam(); },
			() => { QuitApplication(); }, State.SPLASH);

		fsm.AddTransition(State.CONNECTING, Trigger.QUIT,
			() => { return !IsSteam(); },
			() => { LogoutSession(); }, State.LOGIN);


		// --- MAILCHECK STATE ---
		fsm.AddStateEnterAction(State.MAILCHECK,
			() =>
			{
				ShowScreen();
				HideMainNavigation();
				ShowExtras();
				ShowParallax();
			});

		// MAILCHECK_OK splits on IsNewPlayer(): returning players go to MAIN_CHAR, while new
		// players get ActivateAutoSelectedCluster() and then CHAR_CREATION.
		fsm.AddTransition(State.MAILCHECK, Trigger.MAILCHECK_OK,
			() => { return !IsNewPlayer(); },
			null, State.MAIN_CHAR);

		fsm.AddTransition(State.MAILCHECK, Trigger.GAMESERVER_CONNECTED, null,
			null, State.LOADING);

		fsm.AddTransition(State.MAILCHECK, Trigger.QUIT,
			() => { return IsSteam(); },
			() => { QuitApplication(); }, State.SPLASH);

		fsm.AddTransition(State.MAILCHECK, Trigger.QUIT,
			() => { return !IsSteam(); },
			() => { LogoutSession(); }, State.LOGIN);

		fsm.AddTransition(State.MAILCHECK, Trigger.MAILCHECK_OK,
			() => { return IsNewPlayer(); },
			() => { ActivateAutoSelectedCluster(); }, State.CHAR_CREATION);

		// If the mail check is required, cancelling leaves the session at login. If it is
		// optional, the check was reached through SHOW_MAIL_SIGNUP from MAIN_CUSTOMIZE, and
		// cancelling returns there.
		fsm.AddTransition(State.MAILCHECK, Trigger.CANCEL,
			() => { return IsMailCheckRequired(); },
			null, State.LOGIN);			// back to login

		fsm.AddTransition(State.MAILCHECK, Trigger.CANCEL,
			() => { return !IsMailCheckRequired(); },
			null, State.MAIN_CUSTOMIZE);		// back to customize


		// --- RECONNECT ---
		fsm.AddStateEnterAction(State.RECONNECTING,
			() =>
			{
				ShowScreen();
				HideMainNavigation();
				ShowExtras();
				ShowParallax();
			});

		fsm.AddTransition(State.RECONNECTING, Trigger.GAMESERVER_CONNECTED, null, null, State.LOADING);

		fsm.AddTransition(State.RECONNECTING, Trigger.QUIT,
			() => { return IsSteam(); },
			() => { QuitApplication(); }, State.SPLASH);

		fsm.AddTransition(State.RECONNECTING, Trigger.QUIT,
			() => { return !IsSteam(); },
			() => { LogoutSession(); }, State.LOGIN);

		fsm.AddTransition(State.RECONNECTING, Trigger.GAMESERVER_CONNECTED, null, null, State.LOADING);

		// Selecting a character while reconnecting moves straight to LOADING.
		fsm.AddTransition(State.RECONNECTING, Trigger.CHAR_SELECTED, null, null, State.LOADING);

		// Cancelling the reconnect drops the game server connection and falls back to the
		// character menu.
		fsm.AddTransition(State.RECONNECTING, Trigger.CANCEL, null,
			() =>
			{
				DisconnectGameServer();
			}, State.MAIN_CHAR);

		// --- LOGIN STEAM STATE ---
		fsm.AddStateEnterAction(State.LOGIN_STEAM,
			() =>
			{
				// Like LOGIN, this state logs out on entry before the Steam login screen is shown.
				LogoutSession();

				ShowScreen();
				HideMainNavigation();
				ShowExtras();
				ShowParallax();
			});

		fsm.AddTransition(State.LOGIN_STEAM, Trigger.LOGIN_OK,
			() => { return IsMailCheckRequired(); },
			null, State.MAILCHECK);

		fsm.AddTransition(State.LOGIN_STEAM, Trigger.LOGIN_OK,
			() => { return !IsMailCheckRequired(); },
			null, State.MAIN_CHAR);

		fsm.AddTransition(State.LOGIN_STEAM, Trigger.GAMESERVER_CONNECTED,
				null,
				null, State.LOADING);

		fsm.AddTransition(State.LOGIN_STEAM, Trigger.QUIT,
			() => { return IsSteam(); },
			() => { QuitApplication(); }, State.SPLASH);

		fsm.AddTransition(State.LOGIN_STEAM, Trigger.QUIT,
			() => { return !IsSteam(); },
			() => { LogoutSession(); }, State.LOGIN);

		// Each LOGIN_ERROR starts a new LoginViaSteam() attempt and stays in LOGIN_STEAM.
		fsm.AddTransition(State.LOGIN_STEAM, Trigger.LOGIN_ERROR,
			null,
			() => { LoginViaSteam(); }, State.LOGIN_STEAM);




		// --- CHARACTER MENU ---
		fsm.AddStateEnterAction(State.MAIN_CHAR,
			() =>
			{
				// MAIN_CHAR, MAIN_CHALLENGE and MAIN_CUSTOMIZE use the same enter action, and the
				// CLICK_MAIN_* triggers switch between these tabs.
				ShowMainNavigation();
				ShowScreen();
				ShowExtras();
				RefreshMainNavigation();
				ShowParallax();
			});

		fsm.AddTransition(State.MAIN_CHAR, Trigger.GAMESERVER_CONNECTED, null,
			null, State.LOADING);

		fsm.AddTransition(State.MAIN_CHAR, Trigger.CLICK_MAIN_CHALLENGES, null,
			null, State.MAIN_CHALLENGE);

		fsm.AddTransition(State.MAIN_CHAR, Trigger.CLICK_MAIN_CUSTOMIZE, null,
			null, State.MAIN_CUSTOMIZE);

		fsm.AddTransition(State.MAIN_CHAR, Trigger.QUIT,
			() => { return IsSteam(); },
			() => { QuitApplication(); }, State.SPLASH);

		fsm.AddTransition(State.MAIN_CHAR, Trigger.QUIT,
			() => { return !IsSteam(); },
			() => { LogoutSession(); }, State.LOGIN);

		fsm.AddTransition(State.MAIN_CHAR, Trigger.SHOW_CHARCREATION,
			null,
			null, State.CHAR_CREATION);

		// The transition action shows the screen, extras and navigation; the SERVERLIST enter
		// action also calls these three, plus RefreshMainNavigation() and ShowParallax().
		fsm.AddTransition(State.MAIN_CHAR, Trigger.SHOW_SERVERLIST,
			null,
			() =>
			{
				ShowScreen();
				ShowExtras();
				ShowMainNavigation();
			}, State.SERVERLIST);



		// --- CHALLENGES MENU ---
		fsm.AddStateEnterAction(State.MAIN_CHALLENGE,
			() =>
			{
				ShowMainNavigation();
				ShowScreen();
				ShowExtras();
				RefreshMainNavigation();
				ShowParallax();
			});

		fsm.AddTransition(State.MAIN_CHALLENGE, Trigger.GAMESERVER_CONNECTED, null,
			null, State.LOADING);

		fsm.AddTransition(State.MAIN_CHALLENGE, Trigger.CLICK_MAIN_CHAR, null,
			null, State.MAIN_CHAR);

		fsm.AddTransition(State.MAIN_CHALLENGE, Trigger.CLICK_MAIN_CUSTOMIZE, null,
			null, State.MAIN_CUSTOMIZE);

		fsm.AddTransition(State.MAIN_CHALLENGE, Trigger.QUIT,
			() => { return IsSteam(); },
			() => { QuitApplication(); }, State.SPLASH);

		fsm.AddTransition(State.MAIN_CHALLENGE, Trigger.QUIT,
			() => { return !IsSteam(); },
			() => { LogoutSession(); }, State.LOGIN);




		// --- CUSTOMIZATION MENU ---
		fsm.AddStateEnterAction(State.MAIN_CUSTOMIZE,
			() =>
			{
				ShowMainNavigation();
				ShowScreen();
				ShowExtras();
				RefreshMainNavigation();
				ShowParallax();
			});

		fsm.AddTransition(State.MAIN_CUSTOMIZE, Trigger.GAMESERVER_CONNECTED, null,
			null, State.LOADING);

		fsm.AddTransition(State.MAIN_CUSTOMIZE, Trigger.CLICK_MAIN_CHAR, null,
			null, State.MAIN_CHAR);

		fsm.AddTransition(State.MAIN_CUSTOMIZE, Trigger.CLICK_MAIN_CHALLENGES, null,
			null, State.MAIN_CHALLENGE);

		fsm.AddTransition(State.MAIN_CUSTOMIZE, Trigger.QUIT,
			() => { return IsSteam(); },
			() => { QuitApplication(); }, State.SPLASH);

		fsm.AddTransition(State.MAIN_CUSTOMIZE, Trigger.QUIT,
			() => { return !IsSteam(); },
			() => { LogoutSession(); }, State.LOGIN);

		// This is the optional mail signup route; cancelling MAILCHECK comes back here when
		// IsMailCheckRequired() is false.
		fsm.AddTransition(State.MAIN_CUSTOMIZE, Trigger.SHOW_MAIL_SIGNUP,
			null,
			null, State.MAILCHECK);

		// TRASH has no enter action, so entering it changes no UI; it handles only a server
		// connection and QUIT.
		fsm.AddTransition(State.TRASH, Trigger.GAMESERVER_CONNECTED, null, null, State.LOADING);

		fsm.AddTransition(State.TRASH, Trigger.QUIT,
			() => { return IsSteam(); },
			() => { QuitApplication(); }, State.SPLASH);

		fsm.AddTransition(State.TRASH, Trigger.QUIT,
			() => { return !IsSteam(); },
			() => { LogoutSession(); }, State.LOGIN);




		// --- CHARACTER CREATION MENU ---
		fsm.AddStateEnterAction(State.CHAR_CREATION,
			() =>
			{
				ShowScreen();
				ShowMainNavigation();
				ShowExtras();
				RefreshMainNavigation();
				ShowParallax();
			});

		fsm.AddTransition(State.CHAR_CREATION, Trigger.GAMESERVER_CONNECTED, null,
			null, State.LOADING);

		fsm.AddTransition(State.CHAR_CREATION, Trigger.QUIT,
			() => { return IsSteam(); },
			() => { QuitApplication(); }, State.SPLASH);

		fsm.AddTransition(State.CHAR_CREATION, Trigger.QUIT,
			() => { return !IsSteam(); },
			() => { LogoutSession(); }, State.LOGIN);

		// Character creation keeps the main navigation visible, so the tab clicks leave it
		// directly.
		fsm.AddTransition(State.CHAR_CREATION, Trigger.CLICK_MAIN_CHALLENGES, null,
			null, State.MAIN_CHALLENGE);

		fsm.AddTransition(State.CHAR_CREATION, Trigger.CLICK_MAIN_CHAR, null,
			null, State.MAIN_CHAR);

		fsm.AddTransition(State.CHAR_CREATION, Trigger.CLICK_MAIN_CUSTOMIZE, null,
			null, State.MAIN_CUSTOMIZE);

		fsm.AddTransition(State.CHAR_CREATION, Trigger.SHOW_SERVERLIST,
			null,
			() =>
			{
				ShowScreen();
				ShowExtras();
				ShowMainNavigation();
			}, State.SERVERLIST);

		// Cancelling character creation returns to the character menu.
		fsm.AddTransition(State.CHAR_CREATION, Trigger.CANCEL,
			null,
			null, State.MAIN_CHAR);

		// The server list shares the main-menu layout, with navigation shown and refreshed.
		fsm.AddStateEnterAction(State.SERVERLIST,
			() =>
			{
				ShowScreen();
				ShowMainNavigation();
				ShowExtras();
				RefreshMainNavigation();
				ShowParallax();
			});

		fsm.AddTransition(State.SERVERLIST, Trigger.GAMESERVER_CONNECTED, null,
			null, State.LOADING);

		// Only the Steam branch of QUIT is registered for SERVERLIST.
		fsm.AddTransition(State.SERVERLIST, Trigger.QUIT,
			() => { return IsSteam(); },
			() => { QuitApplication(); }, State.SPLASH);

		fsm.AddTransition(State.SERVERLIST, Trigger.CLICK_MAIN_CHALLENGES, null,
			null, State.MAIN_CHALLENGE);

		fsm.AddTransition(State.SERVERLIST, Trigger.CLICK_MAIN_CHAR, null,
			null, State.MAIN_CHAR);

		fsm.AddTransition(State.SERVERLIST, Trigger.CLICK_MAIN_CUSTOMIZE, null,
			null, State.MAIN_CUSTOMIZE);

		// Cancelling the server list returns to MAIN_CHAR, even when it was opened from
		// CHAR_CREATION.
		fsm.AddTransition(State.SERVERLIST, Trigger.CANCEL,
			null,
			null, State.MAIN_CHAR);
	}


	/// <summary>
	/// The constructor only registers actions and transitions; this call begins the machine at
	/// SPLASH, and triggers are meant to be fired after it.
	/// </summary>
	public void StartFSM()
	{
		fsm.Start(State.SPLASH);
	}
}
