/*
 * Implements the input-mode state machine that decides which keyboard or gamepad triggers are
 * accepted in each mode and which window, cursor and chat actions follow. The constructor fills
 * the shared fsm field with enter and leave actions per state and with guarded transitions keyed
 * by state and trigger; each transition has an optional condition, an optional action and a target
 * state. Subclasses supply the game-specific queries and side effects through the abstract
 * Condition and Action methods. Every abstract call is wrapped in a lambda, so the constructor
 * itself invokes none of them. StartFSM must be called afterwards to put the machine into
 * OUT_OF_GAME.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;

// state machine for input mode
// each state specifies what input buttons (keyboard or gamepad) can be triggered and what actions will result
// if no transition for a button is defined, that button won't be recognized
// if a transition is defined, but the conditions are not met, that button won't be recognized either
// window transition = open or by key
public abstract class FSMInputMode
{
	/// <summary>
	/// Modes of input handling. From the enter actions below, UI, UI_CHAT, UI_CONSOLE and
	/// UI_FEEDBACK show the UI cursor, while the INGAME family shows the in-game cursor.
	/// OUT_OF_GAME is the start state and has no enter action, and BIND_INPUT only has a leave
	/// action.
	/// </summary>
	public enum State 
	{
		UI, 
		UI_CHAT, 
		UI_CONSOLE, 
		UI_FEEDBACK,
		INGAME, 
		INGAME_CONSOLE,
		INGAME_CHAT,
		INGAME_FEEDBACK,
        UI_DATA_ADMIN,
        BIND_INPUT,
        OUT_OF_GAME
    }

	/// <summary>
	/// Events fed to the machine. BUTTON_* values are key or pad presses; the rest are raised by
	/// game code, such as entering or leaving the game, window and feedback open/close, chat focus
	/// changes and the start and end of input binding.
	/// </summary>
	public enum Trigger 
	{
		BUTTON_CONSOLE,
		BUTTON_CHAT,
		BUTTON_TOGGLE_MODE,
		BUTTON_INVENTORY,
		BUTTON_PARTY,
		BUTTON_STATS,
		ENTER_STATE_INGAME,
		LEAVE_STATE_INGAME,
		WINDOW_OPEN,
		WINDOW_CLOSE,
		FEEDBACK_OPEN,
		FEEDBACK_CLOSE,
		BUTTON_SKILLS,
		BUTTON_CLAN,
		BUTTON_USE_OPEN,
		UI_CHAT_FOCUS,
		UI_CHAT_UNFOCUS,
		BUTTON_WORLDMAP,
		BUTTON_STATISTICS,
		BUTTON_DATA_ADMIN,
		BUTTON_WASD,
		BUTTON_CONTROLS,
		BIND_INPUT_START,
		BIND_INPUT_END,
		BUTTON_AUDIO,
        BUTTON_OPPORTUNITY,
		BUTTON_RESPECT,
        BUTTON_JUDGEMENT,
        BUTTON_CALL_TARGET,
        BUTTON_EVENTSCHEDULE,
	}
	/// <summary>
	/// Holds every registration made in the constructor; it is public so callers can fire triggers
	/// on it directly.
	/// </summary>
	public UKFiniteStateMachine<State, Trigger> fsm = new UKFiniteStateMachine<State, Trigger>();
	/// <summary>
	/// Registers, state by state, the enter and leave actions followed by the outgoing transitions.
	/// No abstract member runs here, because each guard and action is stored as a delegate.
	/// </summary>
	public FSMInputMode() 
	{
		// Runs on every entry into UI. It closes chat, so leaving UI_CHAT, UI_CONSOLE or
		// UI_FEEDBACK for UI always ends with chat closed.
		fsm.AddStateEnterAction (State.UI, () => {
			ActionShowUICursor();
			ActionCloseChat();
		});
		//##from UI
		//to UI Console
		fsm.AddTransition(State.UI, Trigger.BUTTON_CONSOLE, 
			() => ConditionIsAdmin() && !ConditionFocusInInputField(), 
			null, 
			State.UI_CONSOLE);
		//to UI chat
		fsm.AddTransition(State.UI, Trigger.BUTTON_CHAT,
			() => !ConditionFocusInInputField(), 
			null,
			State.UI_CHAT);
		//to INGAME
		fsm.AddTransition(State.UI, Trigger.BUTTON_TOGGLE_MODE,
			() => ConditionInGameState(),
			null, 
			State.INGAME);
		// Unconditional, so a game-start signal moves UI to INGAME even while windows are open;
		// the INGAME enter action then closes them.
		fsm.AddTransition(State.UI, Trigger.ENTER_STATE_INGAME,
			null,
			null,
			State.INGAME);
		// Returns to play only when the subclass reports no window open and the world map is
		// closed. If inventory closes while stats is still open, the guard fails, the trigger is
		// ignored and the state stays UI.
		fsm.AddTransition(State.UI, Trigger.WINDOW_CLOSE, 
			() => !ConditionAnyWindowOpenOrOutOfGame() && !ConditionWorldMapOpen(), 
			null, 
			State.INGAME);
		//window transition
		fsm.AddTransition(State.UI, Trigger.BUTTON_INVENTORY,
			() => !ConditionInventoryOpen() && !ConditionFocusInInputField(),
			() => ActionOpenInventory(), 
			State.UI);
		fsm.AddTransition(State.UI, Trigger.BUTTON_STATS,
			() => !ConditionStatsOpen() && !ConditionFocusInInputField(),
			() => ActionOpenStats(), 
			State.UI);
		fsm.AddTransition(State.UI, Trigger.BUTTON_PARTY,
			() => !ConditionPartyOpen() && !ConditionFocusInInputField(),
			() => ActionOpenParty(), 
			State.UI);
		//MENU transition
		fsm.AddTransition(State.UI, Trigger.FEEDBACK_OPEN, 
			null,   // no restriction
			null, 
			State.UI_FEEDBACK);
		fsm.AddTransition(State.UI, Trigger.FEEDBACK_OPEN, 
		                  () => !ConditionFocusInInputField(), 
		                  null, 
		                  State.UI_FEEDBACK);
		// Window buttons in UI come in open/close pairs whose guards differ only in the open flag.
		// With no input field focused, exactly one of each pair matches. With focus in a field,
		// neither matches, so typing never toggles windows.
		fsm.AddTransition(State.UI, Trigger.BUTTON_SKILLS,
			() => !ConditionSkillsOpen() && !ConditionFocusInInputField(),
			() => ActionOpenSkills(), 
			State.UI);
		fsm.AddTransition(State.UI, Trigger.BUTTON_SKILLS,
            () => ConditionSkillsOpen() && !ConditionFocusInInputField(),
			() => ActionCloseSkills(), 
			State.UI);
		fsm.AddTransition(State.UI, Trigger.BUTTON_PARTY,
			() => ConditionPartyOpen() && !ConditionFocusInInputField(),
			() => ActionCloseParty(), 
			State.UI);
		fsm.AddTransition(State.UI, Trigger.BUTTON_STATS,
            () => ConditionStatsOpen() && !ConditionFocusInInputField(),
			() => ActionCloseStats(), 
			State.UI);
		fsm.AddTransition(State.UI, Trigger.BUTTON_INVENTORY,
            () => ConditionInventoryOpen() && !ConditionFocusInInputField(),
			() => ActionCloseInventory(), 
			State.UI);
		fsm.AddTransition(State.UI, Trigger.BUTTON_CLAN,
			() => !ConditionClanOpen() && !ConditionFocusInInputField(),
			() => ActionOpenClan(), 
			State.UI);
		fsm.AddTransition(State.UI, Trigger.BUTTON_CLAN,
            () => ConditionClanOpen() && !ConditionFocusInInputField(),
			() => ActionCloseClan(), 
			State.UI);
        // Has no focus guard, unlike the button triggers, so giving chat focus always switches to
        // UI_CHAT.
        fsm.AddTransition(State.UI, Trigger.UI_CHAT_FOCUS,      //to UI_Chat
            null,       // unconditional
            () => ActionOpenChat(), 
            State.UI_CHAT);
        // Three world map transitions split on two flags. Open with nothing else open: close it
        // and go to INGAME. Closed: open it and stay in UI. Open with another window open: close
        // only the map and stay in UI. With focus false, at most one guard holds.
        fsm.AddTransition(State.UI, Trigger.BUTTON_WORLDMAP,
            () => ConditionWorldMapOpen() && !ConditionFocusInInputField() && !ConditionAnyWindowOpenOrOutOfGame(),
            () => ActionCloseWorldMap(), 
            State.INGAME);
        fsm.AddTransition(State.UI, Trigger.BUTTON_WORLDMAP,
            () => !ConditionWorldMapOpen()  && !ConditionFocusInInputField(),
            () => ActionOpenWorldMap(), 
            State.UI);
        fsm.AddTransition(State.UI, Trigger.BUTTON_WORLDMAP,
            () => ConditionWorldMapOpen() && ConditionAnyWindowOpenOrOutOfGame() && !ConditionFocusInInputField(),
            () => ActionCloseWorldMap(), 
            State.UI);
		//Statistics
        fsm.AddTransition(State.UI, Trigger.BUTTON_STATISTICS,
            () => !ConditionFocusInInputField() && !ConditionStatisticsOpen(),
            () => ActionOpenStatistics(), 
            State.UI);
		// Admin only and not blocked by input focus. UI_DATA_ADMIN can then be left only through
		// BUTTON_DATA_ADMIN or LEAVE_STATE_INGAME.
		fsm.AddTransition(State.UI, Trigger.BUTTON_DATA_ADMIN,
			() => ConditionIsAdmin(),
			() => ActionOpenDataAdmin(), 
			State.UI_DATA_ADMIN);
		fsm.AddTransition(State.UI, Trigger.BUTTON_STATISTICS,
            () => ConditionStatisticsOpen() && !ConditionFocusInInputField(),
            () => ActionCloseStatistics(), 
            State.UI);
		// Pressing a movement key while in UI drops straight back to INGAME, provided the game is
		// running and no text field has focus.
		fsm.AddTransition(State.UI, Trigger.BUTTON_WASD,
			() => ConditionInGameState() && !ConditionFocusInInputField(),
			null,
			State.INGAME);
		fsm.AddTransition(State.UI, Trigger.BUTTON_CONTROLS,
			() => ConditionControlsOpen() && !ConditionFocusInInputField(),
			() => ActionCloseControls(), 
			State.UI);
		fsm.AddTransition(State.UI, Trigger.BUTTON_CONTROLS,
			() => !ConditionControlsOpen() && !ConditionFocusInInputField(),
			() => ActionOpenControls(), 
			State.UI);
		// Binding starts from UI only while in game, and from OUT_OF_GAME only while not in game.
		// The two BIND_INPUT_END transitions use the same test to return to the matching state.
		fsm.AddTransition(State.UI, Trigger.BIND_INPUT_START,
			() => ConditionInGameState(),
			null, 
			State.BIND_INPUT);
		fsm.AddTransition(State.UI, Trigger.BUTTON_AUDIO,
			() => !ConditionAudioOpen() && !ConditionFocusInInputField(),
			() => ActionOpenAudio(), 
			State.UI);
		fsm.AddTransition(State.UI, Trigger.BUTTON_AUDIO,
			() => ConditionAudioOpen() && !ConditionFocusInInputField(),
            () => ActionCloseAudio(), 
			State.UI);
		fsm.AddTransition(State.UI, Trigger.LEAVE_STATE_INGAME,
			null,
			null,
			State.OUT_OF_GAME);
		fsm.AddTransition(State.UI, Trigger.BUTTON_OPPORTUNITY,
			() => ConditionOpportunityOpen() && !ConditionFocusInInputField(),
			() => ActionCloseOpportunity(), 
			State.UI);
		fsm.AddTransition(State.UI, Trigger.BUTTON_OPPORTUNITY,
			() => !ConditionOpportunityOpen() && !ConditionFocusInInputField(),
			() => ActionOpenOpportunity(), 
			State.UI);
        fsm.AddTransition(State.UI, Trigger.BUTTON_RESPECT,
            () => !ConditionRespectOpen() && !ConditionFocusInInputField(),
            () => ActionOpenRespect(), 
            State.UI);
        fsm.AddTransition(State.UI, Trigger.BUTTON_RESPECT,
            () => ConditionRespectOpen() && !ConditionFocusInInputField(),
            () => ActionCloseRespect(), 
            State.UI);
        // Both judgement guards also require that no open is in progress, so repeated presses
        // while the window is still opening are ignored.
        fsm.AddTransition(State.UI, Trigger.BUTTON_JUDGEMENT,
            () => ConditionJudgementOpen() && !ConditionFocusInInputField() && !ConditionJudgementOpenInProgress(),
            () => ActionCloseJudgement(), 
            State.UI);
        fsm.AddTransition(State.UI, Trigger.BUTTON_JUDGEMENT,
            () => !ConditionJudgementOpen() && !ConditionFocusInInputField() && !ConditionJudgementOpenInProgress(),
            () => {
                // Opening judgement also clears the window suppression timer, here and in the
                // INGAME variant.
                ActionOpenJudgement();
				ActionSuppressWindowTimerClear();
            }, 
            State.UI);
        fsm.AddTransition(State.UI, Trigger.BUTTON_EVENTSCHEDULE,
            () => ConditionEventScheduleOpen() && !ConditionFocusInInputField(),
            () => ActionCloseEventSchedule(), 
            State.UI);
        fsm.AddTransition(State.UI, Trigger.BUTTON_EVENTSCHEDULE,
            () => !ConditionEventScheduleOpen() && !ConditionFocusInInputField(),
            () => ActionOpenEventSchedule(), 
            State.UI);

		// ##from UI Chat
		fsm.AddStateEnterAction (State.UI_CHAT, () => {
			// Chat opens with the UI cursor, and any open world map is closed on entering chat.
			ActionOpenChat();
			ActionShowUICursor();
            ActionCloseWorldMap();
		});
		// Closes chat on every exit from UI_CHAT, whichever trigger caused it.
		fsm.AddStateLeaveAction (State.UI_CHAT, ActionCloseChat);
		fsm.AddTransition(State.UI_CHAT, Trigger.BUTTON_CONSOLE, //to console
			() => ConditionIsAdmin(), 
			null, 
			State.UI_CONSOLE);
		// Pressing chat again sends the typed message and returns to UI; the leave action and the
		// UI enter action then close chat.
		fsm.AddTransition(State.UI_CHAT, Trigger.BUTTON_CHAT, //to ui
			null,
			() => ActionSendChat(), 
			State.UI);
		// Toggle mode in chat does not return to play; it opens the exit menu and lands in UI.
		fsm.AddTransition(State.UI_CHAT, Trigger.BUTTON_TOGGLE_MODE, //to prev
			null,
			() => ActionOpenExitMenu(),
            State.UI);
		fsm.AddTransition(State.UI_CHAT, Trigger.ENTER_STATE_INGAME,
			null,
			null, 
			State.UI);
		fsm.AddTransition(State.UI_CHAT, Trigger.LEAVE_STATE_INGAME,
			null,
			null, 
			State.UI);
		//MENU transition
		fsm.AddTransition(State.UI_CHAT, Trigger.FEEDBACK_OPEN,
			null,
			null, 
			State.UI_FEEDBACK);
		// Losing focus returns to UI with chat closed.
		fsm.AddTransition(State.UI_CHAT, Trigger.UI_CHAT_UNFOCUS, //to prev
			null,
			() => ActionCloseChat(), 
			State.UI);
		fsm.AddTransition(State.UI_CHAT, Trigger.LEAVE_STATE_INGAME,
			null,
			null, 
			State.OUT_OF_GAME);

		// ##from UI Console
		fsm.AddStateEnterAction (State.UI_CONSOLE, new Action( () => {
			// The UI console keeps the UI cursor, unlike INGAME_CONSOLE, which uses the in-game
			// cursor.
			ActionOpenConsole();
			ActionShowUICursor();
		}));
		// Closes the console on every exit from UI_CONSOLE, including the move to UI_CHAT.
		fsm.AddStateLeaveAction (State.UI_CONSOLE, () => ActionCloseConsole());
		// Leaving the console has no admin guard; only entering it does.
		fsm.AddTransition(State.UI_CONSOLE, Trigger.BUTTON_CONSOLE, //to prev
			null,
			null, 
			State.UI);
		fsm.AddTransition(State.UI_CONSOLE, Trigger.BUTTON_TOGGLE_MODE, //to prev
			null,
			() => ActionOpenExitMenu(),
            State.UI);
		fsm.AddTransition(State.UI_CONSOLE, Trigger.ENTER_STATE_INGAME,
			null,
			null, 
			State.UI);
		fsm.AddTransition(State.UI_CONSOLE, Trigger.LEAVE_STATE_INGAME,
			null,
			null, 
			State.UI);
		// Focusing chat from the console switches to UI_CHAT. The console leave action closes the
		// console, and chat is opened.
		fsm.AddTransition(State.UI_CONSOLE, Trigger.UI_CHAT_FOCUS, //to chat
			null,
			() => ActionOpenChat(), 
			State.UI_CHAT);
		fsm.AddTransition(State.UI_CONSOLE, Trigger.LEAVE_STATE_INGAME,
			null,
			null, 
			State.OUT_OF_GAME);

		// ##from UI Feedback
		//to UI
		fsm.AddStateEnterAction (State.UI_FEEDBACK, () => {
			// Feedback in UI keeps the UI cursor; its only exits are close, chat focus and leaving
			// the game.
			ActionShowUICursor();       // show cursor
		});
		// Returning to UI runs the UI enter action, which closes chat.
		fsm.AddTransition(State.UI_FEEDBACK, Trigger.FEEDBACK_CLOSE, 
            null,      // unconditionally
			null, 
			State.UI);
		fsm.AddTransition(State.UI_FEEDBACK, Trigger.UI_CHAT_FOCUS,      //to UI_Chat
			null,       // unconditional
			() => ActionOpenChat(), 
			State.UI_CHAT);
		fsm.AddTransition(State.UI_FEEDBACK, Trigger.LEAVE_STATE_INGAME,
			null,
			null, 
			State.OUT_OF_GAME);

		// ##from INGAME
		fsm.AddStateEnterAction (State.INGAME, () => {
			// Runs on every entry into INGAME and clears all UI. Any route back to play, such as
			// WINDOW_CLOSE, BUTTON_WASD or closing the console, therefore leaves no window,
			// tooltip, context menu or world map open.
			ActionShowInGameCursor();
			ActionHideUITooltip();
			ActionHideContextMenu();
            ActionCloseWorldMap();
			ActionCloseAllWindows();
		});
		//to MENU
		fsm.AddTransition(State.INGAME, Trigger.FEEDBACK_OPEN, 
			null, 
			null, 
			State.INGAME_FEEDBACK);
		fsm.AddTransition(State.INGAME, Trigger.LEAVE_STATE_INGAME,
			null,
			null, 
			State.UI);
		//window transition
		fsm.AddTransition(State.INGAME, Trigger.WINDOW_OPEN,
            () => !ConditionIsWindowSuppressed(),
			null, 
			State.UI);
		// In INGAME, window buttons only open a window and move to UI, where the paired guards
		// handle closing. Unlike WINDOW_OPEN above, which is dropped while the subclass reports
		// window suppression, these have no guard.
		fsm.AddTransition(State.INGAME, Trigger.BUTTON_STATS,
			null,      // unconditional
			() => ActionOpenStats(), 
			State.UI);
		fsm.AddTransition(State.INGAME, Trigger.BUTTON_PARTY,
			null,      // unconditional
			() => ActionOpenParty(), 
			State.UI);
		fsm.AddTransition(State.INGAME, Trigger.BUTTON_INVENTORY,
			null,      // unconditional
			() => ActionOpenInventory(), 
			State.UI);
		// Toggle mode in play opens the exit menu and switches to UI so the cursor can reach it.
		fsm.AddTransition(State.INGAME, Trigger.BUTTON_TOGGLE_MODE,
			null,        // no constraints
			() => ActionOpenExitMenu(),
			State.UI);
		fsm.AddTransition(State.INGAME, Trigger.BUTTON_CHAT,        //to INGAME_Chat
			null, 
			null, 
			State.INGAME_CHAT);
		fsm.AddTransition(State.INGAME, Trigger.BUTTON_CONSOLE, //to console
			() => ConditionIsAdmin(), 
			null, 
			State.INGAME_CONSOLE);
		fsm.AddTransition(State.INGAME, Trigger.BUTTON_SKILLS, 
			null, 
			() => ActionOpenSkills(), 
			State.UI);
		fsm.AddTransition(State.INGAME, Trigger.BUTTON_CLAN, 
			null, 
			() => ActionOpenClan(), 
			State.UI);
		// Switches to UI and clears the suppression timer without opening any window itself.
		fsm.AddTransition(State.INGAME, Trigger.BUTTON_USE_OPEN,
		                  null,      // unconditional
		                  () => ActionSuppressWindowTimerClear(), 
		                  State.UI);
        fsm.AddTransition(State.INGAME, Trigger.BUTTON_WORLDMAP, 
			null, 
			() => ActionOpenWorldMap(), 
			State.UI);
        fsm.AddTransition(State.INGAME, Trigger.BUTTON_STATISTICS,
            null,        // unconditional
            () => ActionOpenStatistics(), 
            State.UI);
		// Data admin can be entered directly from play, under the same admin check as in UI.
		fsm.AddTransition(State.INGAME, Trigger.BUTTON_DATA_ADMIN,
			() => ConditionIsAdmin(),
			() => ActionOpenDataAdmin(), 
			State.UI_DATA_ADMIN);
		fsm.AddTransition(State.INGAME, Trigger.BUTTON_CONTROLS, 
            null, 
            () => ActionOpenControls(), 
			State.UI);
		fsm.AddTransition(State.INGAME, Trigger.BUTTON_AUDIO, 
			null, 
			() => ActionOpenAudio(), 
			State.UI);
		fsm.AddTransition(State.INGAME, Trigger.LEAVE_STATE_INGAME, 
		                  null, 
		                  null, 
		                  State.OUT_OF_GAME);
		fsm.AddTransition(State.INGAME, Trigger.BUTTON_OPPORTUNITY, 
		                  null,        // unconditional
		                  () => ActionOpenOpportunity(), 
		                  State.UI);
		fsm.AddTransition(State.INGAME, Trigger.BUTTON_RESPECT, 
		                  null,        // unconditional
		                  () => ActionOpenRespect(), 
		                  State.UI);
        // Unlike the other window buttons, judgement stays in INGAME, so the in-game cursor
        // remains while it opens.
        fsm.AddTransition(State.INGAME, Trigger.BUTTON_JUDGEMENT, 
                          () => !ConditionJudgementOpenInProgress(), 
                          () => {
                              ActionOpenJudgement();
							  ActionSuppressWindowTimerClear();
                          }, 
                          State.INGAME);
        // Self-transition that only runs the target call action; the mode does not change.
        fsm.AddTransition(State.INGAME, Trigger.BUTTON_CALL_TARGET, 
                          null,        // unconditional
                          () => ActionCallTarget(), 
                          State.INGAME);
        fsm.AddTransition(State.INGAME, Trigger.BUTTON_EVENTSCHEDULE, 
                          null,        // unconditional
                          () => ActionOpenEventSchedule(), 
                          State.UI);

		// ##from INGAME Console
		fsm.AddStateEnterAction (State.INGAME_CONSOLE, new Action( () => {
			// Console over the game keeps the in-game cursor but hides the tooltip and context
			// menu, as the other INGAME overlays do.
			ActionOpenConsole();
			ActionShowInGameCursor();
			ActionHideUITooltip();
			ActionHideContextMenu();
		}));
		// Closes the console on every exit from INGAME_CONSOLE.
		fsm.AddStateLeaveAction (State.INGAME_CONSOLE, () => ActionCloseConsole());
		fsm.AddTransition(State.INGAME_CONSOLE, Trigger.FEEDBACK_OPEN, //to menu
			null,
			null, 
			State.INGAME_FEEDBACK);
		fsm.AddTransition(State.INGAME_CONSOLE, Trigger.LEAVE_STATE_INGAME,
			null,
			null, 
			State.UI);
		// Toggle and console buttons both return to INGAME, whose enter action then also closes
		// any windows.
		fsm.AddTransition(State.INGAME_CONSOLE, Trigger.BUTTON_TOGGLE_MODE, //to prev
			null,
			null, 
			State.INGAME);
		fsm.AddTransition(State.INGAME_CONSOLE, Trigger.BUTTON_CONSOLE, //to prev
			null,
			null, 
			State.INGAME);
		fsm.AddTransition(State.INGAME_CONSOLE, Trigger.LEAVE_STATE_INGAME,
			null,
			null, 
			State.OUT_OF_GAME);

		// ##from INGAME Chat
		fsm.AddStateEnterAction (State.INGAME_CHAT, new Action( () => {
			// Chat over the game keeps the in-game cursor rather than switching to UI.
			ActionOpenChat();
			ActionShowInGameCursor();
			ActionHideUITooltip();
			ActionHideContextMenu();
		}));
		// Closes chat on every exit, including the switch to INGAME_CONSOLE.
		fsm.AddStateLeaveAction (State.INGAME_CHAT, () => ActionCloseChat());
		fsm.AddTransition(State.INGAME_CHAT, Trigger.FEEDBACK_OPEN, //to menu
			null,
			null, 
			State.INGAME_FEEDBACK);
		fsm.AddTransition(State.INGAME_CHAT, Trigger.LEAVE_STATE_INGAME,
			null,
			null, 
			State.UI);
		fsm.AddTransition(State.INGAME_CHAT, Trigger.BUTTON_TOGGLE_MODE, //to prev
			null,
			null, 
			State.INGAME);
		// Second chat press sends the message and resumes play.
		fsm.AddTransition(State.INGAME_CHAT, Trigger.BUTTON_CHAT, //to prev
			null,
			() => ActionSendChat(), 
			State.INGAME);
		// Admins can jump from in-game chat to the in-game console; chat is closed by the leave
		// action and the console by the enter action of the target.
		fsm.AddTransition(State.INGAME_CHAT, Trigger.BUTTON_CONSOLE, //to console
			() => ConditionIsAdmin(), 
			null, 
			State.INGAME_CONSOLE);
		fsm.AddTransition(State.INGAME_CHAT, Trigger.UI_CHAT_UNFOCUS, //to prev
			null,
			() => ActionCloseChat(), 
			State.INGAME);
		fsm.AddTransition(State.INGAME_CHAT, Trigger.LEAVE_STATE_INGAME,
			null,
			null, 
			State.OUT_OF_GAME);

		// ##from INGAME Menu
		fsm.AddStateEnterAction (State.INGAME_FEEDBACK, () => {
			// Feedback entered from play keeps the in-game cursor; FEEDBACK_CLOSE returns to
			// INGAME, not UI.
			ActionShowInGameCursor();       // show cursor
			ActionHideUITooltip();
			ActionHideContextMenu();
		});
		fsm.AddTransition(State.INGAME_FEEDBACK, Trigger.FEEDBACK_CLOSE, //to prev
			null,
			null, 
			State.INGAME);
		fsm.AddTransition(State.INGAME_FEEDBACK, Trigger.LEAVE_STATE_INGAME,
			null,
			null, 
			State.OUT_OF_GAME);


		// ##from UI_Data_Admin
		fsm.AddStateEnterAction (State.UI_DATA_ADMIN, () => {
			// Entering the data admin screen closes chat; the screen itself is opened by the
			// transition action.
			ActionCloseChat();
		});
		// Same button closes the admin screen and returns to UI.
		fsm.AddTransition(State.UI_DATA_ADMIN, Trigger.BUTTON_DATA_ADMIN, //to ui
			null,
			() => ActionCloseDataAdmin(), 
			State.UI);
		fsm.AddTransition(State.UI_DATA_ADMIN, Trigger.LEAVE_STATE_INGAME,
			null,
			null, 
			State.OUT_OF_GAME);

		// ##from BIND_INPUT
		fsm.AddStateLeaveAction (State.BIND_INPUT, () => ActionStopBindInput ());
		// Leave action stops binding on each exit: either end branch or leaving the game.
		fsm.AddTransition(State.BIND_INPUT, Trigger.BIND_INPUT_END, 
			() => ConditionInGameState(),
			null, 
			State.UI);
		fsm.AddTransition(State.BIND_INPUT, Trigger.LEAVE_STATE_INGAME,
			null,
			null, 
			State.OUT_OF_GAME);
		fsm.AddTransition(State.BIND_INPUT, Trigger.BIND_INPUT_END, 
			() => !ConditionInGameState(),
			null, 
			State.OUT_OF_GAME);

		// OUT_OF_GAME
		fsm.AddTransition(State.OUT_OF_GAME, Trigger.LEAVE_STATE_INGAME,
			null,
			null, 
			State.OUT_OF_GAME);
		// OUT_OF_GAME accepts repeated leave signals as a self-loop and moves to INGAME when the
		// game starts.
		fsm.AddTransition(State.OUT_OF_GAME, Trigger.ENTER_STATE_INGAME,
			null,
			null, 
			State.INGAME);
		fsm.AddTransition(State.OUT_OF_GAME, Trigger.BIND_INPUT_START, 
			() => !ConditionInGameState(),
			null, 
			State.BIND_INPUT);
		// Out of game, only the controls and audio windows respond, each as an open/close pair
		// guarded by input focus.
		fsm.AddTransition(State.OUT_OF_GAME, Trigger.BUTTON_CONTROLS,
			() => ConditionControlsOpen() && !ConditionFocusInInputField(),
			() => ActionCloseControls(), 
			State.OUT_OF_GAME);
		fsm.AddTransition(State.OUT_OF_GAME, Trigger.BUTTON_CONTROLS,
			() => !ConditionControlsOpen() && !ConditionFocusInInputField(),
			() => ActionOpenControls(), 
			State.OUT_OF_GAME);
		fsm.AddTransition(State.OUT_OF_GAME, Trigger.BUTTON_AUDIO,
			() => ConditionAudioOpen() && !ConditionFocusInInputField(),
			() => ActionCloseAudio(), 
			State.OUT_OF_GAME);
		fsm.AddTransition(State.OUT_OF_GAME, Trigger.BUTTON_AUDIO,
			() => !ConditionAudioOpen() && !ConditionFocusInInputField(),
			() => ActionOpenAudio(), 
			State.OUT_OF_GAME);
		
	}
	/// <summary>
	/// Must follow construction; OUT_OF_GAME is the initial mode. Before this call the machine has
	/// no current state.
	/// </summary>
	public void StartFSM() {
		fsm.Start (State.OUT_OF_GAME);
	}
	/// <summary>
	/// Guard queries. Each is called from a lambda only when its trigger is tried in a state whose
	/// transition uses it; transitions with a null guard never call one.
	/// </summary>
	public abstract bool ConditionAnyWindowOpenOrOutOfGame ();
	public abstract bool ConditionInventoryOpen ();
	public abstract bool ConditionPartyOpen ();
	public abstract bool ConditionStatsOpen ();
	public abstract bool ConditionSkillsOpen ();
	public abstract bool ConditionClanOpen ();
	/// <summary>
	/// Appears in most window-button guards. Returning true blocks them, so keys typed into a text
	/// field are not read as shortcuts.
	/// </summary>
	public abstract bool ConditionFocusInInputField ();
	/// <summary>
	/// Decides whether toggle mode and movement keys leave UI for play, and which BIND_INPUT branch
	/// applies.
	/// </summary>
	public abstract bool ConditionInGameState ();
	public abstract bool ConditionWorldMapOpen ();
	public abstract bool ConditionStatisticsOpen ();
	public abstract bool ConditionControlsOpen ();
	public abstract bool ConditionAudioOpen ();
	public abstract bool ConditionOpportunityOpen ();
	public abstract bool ConditionRespectOpen ();
	public abstract bool ConditionJudgementOpen ();
	public abstract bool ConditionEventScheduleOpen ();
	public abstract bool ConditionIsAdmin ();
	/// <summary>
	/// Checked only on INGAME WINDOW_OPEN; true keeps the machine in INGAME.
	/// </summary>
	public abstract bool ConditionIsWindowSuppressed();
	public abstract bool ConditionIsExitMenuOpen();
	/// <summary>
	/// Guards both judgement paths in UI and the one in INGAME.
	/// </summary>
	public abstract bool ConditionJudgementOpenInProgress ();

	/// <summary>
	/// Side effects called from enter actions, leave actions and transition actions.
	/// </summary>
	public abstract void ActionCloseChat ();
	public abstract void ActionCloseConsole ();
	public abstract void ActionHideUITooltip ();
	public abstract void ActionOpenChat ();
	public abstract void ActionOpenConsole ();
	public abstract void ActionShowInGameCursor ();
	/// <summary>
	/// Called on entry into UI, UI_CHAT, UI_CONSOLE and UI_FEEDBACK.
	/// </summary>
	public abstract void ActionShowUICursor ();
	public abstract void ActionToggleParty ();
	public abstract void ActionToggleInventory ();
	public abstract void ActionToggleStats ();
	public abstract void ActionOpenParty ();
	public abstract void ActionOpenInventory ();
	public abstract void ActionOpenStats ();
	public abstract void ActionCloseParty ();
	public abstract void ActionCloseInventory ();
	public abstract void ActionCloseStats ();
	public abstract void ActionOpenSkills ();
	public abstract void ActionCloseSkills ();
	public abstract void ActionOpenClan ();
	public abstract void ActionCloseClan ();
	public abstract void ActionHideContextMenu ();
	public abstract void ActionToggleWorldMap ();
	public abstract void ActionOpenWorldMap ();
	public abstract void ActionCloseWorldMap ();
	public abstract void ActionOpenStatistics ();
	public abstract void ActionCloseStatistics ();
	public abstract void ActionOpenControls ();
	public abstract void ActionCloseControls ();
	/// <summary>
	/// Called only from the INGAME enter action.
	/// </summary>
	public abstract void ActionCloseAllWindows ();
	/// <summary>
	/// Called as the BIND_INPUT leave action.
	/// </summary>
	public abstract void ActionStopBindInput ();
	public abstract void ActionOpenAudio ();
	public abstract void ActionCloseAudio ();
	public abstract void ActionOpenOpportunity ();
	public abstract void ActionCloseOpportunity ();
	public abstract void ActionOpenRespect ();
	public abstract void ActionCloseRespect ();
	public abstract void ActionOpenJudgement ();
	public abstract void ActionCloseJudgement ();
	public abstract void ActionCallTarget ();
	public abstract void ActionOpenEventSchedule ();
	public abstract void ActionCloseEventSchedule ();
	public abstract void ActionToggleEventSchedule ();
	/// <summary>
	/// Called when the chat button is pressed while UI_CHAT or INGAME_CHAT is active.
	/// </summary>
	public abstract void ActionSendChat ();
	public abstract void ActionOpenDataAdmin ();
	public abstract void ActionCloseDataAdmin ();
	public abstract void ActionSuppressWindowTimer ();
	/// <summary>
	/// Called on BUTTON_USE_OPEN from play and when judgement is opened from UI or play.
	/// </summary>
	public abstract void ActionSuppressWindowTimerClear ();
	public abstract void ActionOpenExitMenu ();
	public abstract void ActionCloseExitMenu ();
}
