/*
 * Routes player input into an input-mode state machine and carries out what that machine decides.
 * Button presses from InputManager and messenger events become triggers on the machine held in
 * fsm. These events cover game state enter and leave, window open and close, feedback, chat focus
 * and key capture. The nested FSM class answers the machine's condition and action hooks by
 * forwarding each one to the matching method here, which queries or drives window managers, the
 * cursor, console and chat singletons. Other code reads the resulting state through CurrentState
 * and the Is properties. Awake must build fsm before Start starts it and registers the listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// Unity adds these components when the object lacks them; Awake reads SetMouseCursorPrio from this
/// same GameObject, so it has to be present.
/// </summary>
[RequireComponent(typeof(SetMouseCursorPrio))]
[RequireComponent(typeof(InputManager))]
public class InputMode : UKUnitySingletonManuallyCreated<InputMode>
{
    /// <summary>
    /// Built in Awake and null before that, which is why most members check it first and
    /// CurrentState falls back to UI.
    /// </summary>
    private FSM fsm;

    /// <summary>
    /// Cached in Awake from the required component; the cursor actions switch its base cursor
    /// between "aim" and "ui".
    /// </summary>
    private SetMouseCursorPrio mouseCursor;
    /// <summary>
    /// Time.time of the last suppress stamp; stays 0 until first stamped or cleared.
    /// </summary>
    private float lastSuppressWindowTime;
    /// <summary>
    /// Number of judgement open or close requests still waiting on their entity id lookup; each
    /// request raises it before starting and lowers it when the lookup finishes, whether it
    /// succeeded or not.
    /// </summary>
    private int judgementOpenInProgress = 0;

    /// <summary>
    /// Seconds a suppress stamp keeps ConditionIsWindowSuppressed true.
    /// </summary>
    public float SuppressWindowTimeout = 1.0f;
    /// <summary>
    /// Called by the button handler for every direction key before the WASD trigger, and by the
    /// state machine through its hook.
    /// </summary>
    public void ActionSuppressWindowTimer()
    {
        this.lastSuppressWindowTime = Time.time;
    }

    /// <summary>
    /// float.MinValue puts the stamp so far in the past that the suppress condition is false at any
    /// later time.
    /// </summary>
    public void ActionSuppressWindowTimerClear()
    {
        this.lastSuppressWindowTime = float.MinValue;
    }

    /// <summary>
    /// With a timeout of 1.0 and a stamp at 10.0: at 10.5 the difference 0.5 is below 1.0, so true;
    /// at 11.0 the difference equals 1.0, so false because the test is strict. Before any stamp or
    /// clear the field is 0, so this is true while Time.time is below the timeout.
    /// </summary>
    public bool ConditionIsWindowSuppressed()
    {
        return Time.time - this.lastSuppressWindowTime < this.SuppressWindowTimeout;
    }

    /// <summary>
    /// Opening and closing the data admin view is done only by broadcasting false or true on
    /// "admin.data.toggle", so this class keeps no state for it.
    /// </summary>
    private void ActionCloseDataAdmin()
    {
        UKMessenger.Broadcast<bool>("admin.data.toggle", false);
    }

    private void ActionOpenDataAdmin()
    {
        UKMessenger.Broadcast<bool>("admin.data.toggle", true);
    }

    /// <summary>
    /// Reports UI when fsm is not yet built, so callers that run before Awake see the UI mode.
    /// </summary>
    public FSMInputMode.State CurrentState
    {
        get
        {
            if (this.fsm != null)
            {
                return this.fsm.fsm.State;
            }
            return FSMInputMode.State.UI;
        }
    }

    /// <summary>
    /// Adapter between FSMInputMode's abstract condition and action hooks and this component. Every
    /// override forwards to the matching member of im unchanged and keeps no state of its own.
    /// </summary>
    private class FSM : FSMInputMode
    {
        /// <summary>
        /// The owning component, passed in by Awake.
        /// </summary>
        private InputMode im;
        public FSM(InputMode im)
        {
            this.im = im;
        }

        public override void ActionOpenDataAdmin()
        {
            this.im.ActionOpenDataAdmin();
        }

        public override void ActionCloseDataAdmin()
        {
            this.im.ActionCloseDataAdmin();
        }

        public override bool ConditionIsAdmin()
        {
            return this.im.ConditionIsAdmin();
        }

        public override bool ConditionAnyWindowOpenOrOutOfGame()
        {
            return this.im.ConditionAnyWindowOpenOrOutOfGame();
        }

        public override bool ConditionJudgementOpen()
        {
            return this.im.ConditionJudgementOpen();
        }

        public override bool ConditionInventoryOpen()
        {
            return this.im.ConditionInventoryOpen();
        }

        public override bool ConditionInGameState()
        {
            return this.im.ConditionInGameState();
        }

        public override bool ConditionPartyOpen()
        {
            return this.im.ConditionPartyOpen();
        }

        public override bool ConditionStatsOpen()
        {
            return this.im.ConditionStatsOpen();
        }

        public override void ActionCloseChat()
        {
            this.im.ActionCloseChat();
        }

        public override void ActionCloseConsole()
        {
            this.im.ActionCloseConsole();
        }

        public override void ActionHideUITooltip()
        {
            this.im.ActionHideUITooltip();
        }

        public override void ActionOpenChat()
        {
            this.im.ActionOpenChat();
        }

        public override void ActionOpenConsole()
        {
            this.im.ActionOpenConsole();
        }

        public override void ActionShowInGameCursor()
        {
            this.im.ActionShowInGameCursor();
        }

        public override void ActionOpenJudgement()
        {
            this.im.ActionOpenJudgement();
        }

        public override void ActionCloseJudgement()
        {
            this.im.ActionCloseJudgement();
        }

        public override void ActionShowUICursor()
        {
            this.im.ActionShowUICursor();
        }

        public override void ActionToggleParty()
        {
            this.im.ActionToggleParty();
        }

        public override void ActionToggleInventory()
        {
            this.im.ActionToggleInventory();
        }

        public override void ActionToggleStats()
        {
            this.im.ActionToggleStats();
        }

        public override void ActionOpenParty()
        {
            this.im.ActionOpenParty();
        }

        public override void ActionOpenInventory()
        {
            this.im.ActionOpenInventory();
        }

        public override void ActionOpenStats()
        {
            this.im.ActionOpenStats();
        }

        public override void ActionCloseParty()
        {
            this.im.ActionCloseParty();
        }

        public override void ActionCloseInventory()
        {
            this.im.ActionCloseInventory();
        }

        public override void ActionCloseStats()
        {
            this.im.ActionCloseStats();
        }

        public override bool ConditionSkillsOpen()
        {
            return this.im.ConditionSkillsOpen();
        }

        public override void ActionOpenSkills()
        {
            this.im.ActionOpenSkills();
        }

        public override void ActionCloseSkills()
        {
            this.im.ActionCloseSkills();
        }

        public override bool ConditionClanOpen()
        {
            return this.im.ConditionClanOpen();
        }

        public override void ActionOpenClan()
        {
            this.im.ActionOpenClan();
        }

        public override void ActionCloseClan()
        {
            this.im.ActionCloseClan();
        }
    
        public override bool ConditionFocusInInputField()
        {
            return this.im.ConditionFocusInInputField();
        }
    
        public override void ActionHideContextMenu()
        {
            this.im.ActionHideContextMenu();
        }

        public override bool ConditionWorldMapOpen()
        {
            return this.im.ConditionWorldMapOpen();
        }

        public override void ActionToggleWorldMap()
        {
            this.im.ActionToggleWorldMap();
        }

        public override void ActionOpenWorldMap()
        {
            this.im.ActionOpenWorldMap();
        }

        public override void ActionCloseWorldMap()
        {
            this.im.ActionCloseWorldMap();
        }

        public override bool ConditionStatisticsOpen()
        {
            return this.im.ConditionStatisticsOpen();
        }

        public override void ActionOpenStatistics()
        {
            this.im.ActionOpenStatistics();
        }

        public override void ActionCloseStatistics()
        {
            this.im.ActionCloseStatistics();
        }

        public override bool ConditionControlsOpen()
        {
            return this.im.ConditionControlsOpen();
        }

        public override void ActionOpenControls()
        {
            this.im.ActionOpenControls();
        }

        public override void ActionCloseControls()
        {
            this.im.ActionCloseControls();
        }

        public override bool ConditionAudioOpen()
        {
            return this.im.ConditionAudioOpen();
        }

        public override void ActionOpenAudio()
        {
            this.im.ActionOpenAudio();
        }

        public override void ActionCloseAudio()
        {
            this.im.ActionCloseAudio();
        }

        public override bool ConditionEventScheduleOpen()
        {
            return this.im.ConditionEventScheduleOpen();
        }

        public override void ActionOpenEventSchedule()
        {
            this.im.ActionOpenEventSchedule();
        }

        public override void ActionCloseEventSchedule()
        {
            this.im.ActionCloseEventSchedule();
        }

        public override void ActionToggleEventSchedule()
        {
            this.im.ActionToggleEventSchedule();
        }

        public override bool ConditionOpportunityOpen()
        {
            return this.im.ConditionOpportunityOpen();
        }

        public override void ActionOpenOpportunity()
        {
            this.im.ActionOpenOpportunity();
        }

        public override void ActionCloseOpportunity()
        {
            this.im.ActionCloseOpportunity();
        }

        public override bool ConditionRespectOpen()
        {
            return this.im.ConditionRespectOpen();
        }

        public override void ActionOpenRespect()
        {
            this.im.ActionOpenRespect();
        }

        public override void ActionCloseRespect()
        {
            this.im.ActionCloseRespect();
        }

        public override void ActionCloseAllWindows()
        {
            this.im.ActionCloseAllWindows();
        }
    
        public override void ActionStopBindInput()
        {
            this.im.ActionStopBindInput();
        }

        public override void ActionCallTarget()
        {
            this.im.ActionCallTarget();
        }

        public override void ActionSendChat()
        {
            this.im.ActionSendChat();
        }

        public override bool ConditionIsWindowSuppressed()
        {
            return this.im.ConditionIsWindowSuppressed();
        }

        public override void ActionSuppressWindowTimer()
        {
            this.im.ActionSuppressWindowTimer();
        }
    
        public override void ActionSuppressWindowTimerClear()
        {
            this.im.ActionSuppressWindowTimerClear();
        }

        /// <summary>
        /// The base hook name differs from the component method it forwards to.
        /// </summary>
        public override bool ConditionIsExitMenuOpen()
        {
            return this.im.ConditionExitMenuOpen();
        }

        public override void ActionOpenExitMenu()
        {
            this.im.ActionOpenExitMenu();
        }

        public override void ActionCloseExitMenu()
        {
            this.im.ActionCloseExitMenu();
        }

        /// <summary>
        /// Lets the machine see judgement requests still pending; the target is private to the
        /// outer class but reachable from this nested class.
        /// </summary>
        public override bool ConditionJudgementOpenInProgress()
        {
            return this.im.ConditionJudgementOpenInProgress();
        }
            
    }

    /// <summary>
    /// The base class Awake runs first, then the adapter is built and the cursor component cached;
    /// Start relies on fsm existing.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        fsm = new FSM(this);
        mouseCursor = GetComponent<SetMouseCursorPrio>();
    }

    /// <summary>
    /// The event is static, so OnDisable has to remove the handler again or a disabled instance
    /// would keep receiving presses.
    /// </summary>
    void OnEnable()
    {
        InputManager.EvOnButtonDown += InputManager_EvOnButtonDown;
    }

    void OnDisable()
    {
        InputManager.EvOnButtonDown -= InputManager_EvOnButtonDown;
    }

    /// <summary>
    /// Turns one pressed button into at most one trigger. The checks are separate ifs, but each
    /// compares against a different button value, so only one can match a press.
    /// </summary>
    void InputManager_EvOnButtonDown(InputManager.Button button)
    {
        // Drops presses bound to the left mouse button while InLMBButtonEnabled is false, that is
        // in a UI state with the controls window open or its manager missing.
        if (InputManager.Instance.GetKeyCode(button) == UnityEngine.KeyCode.Mouse0 && !this.InLMBButtonEnabled)
        {
            return;
        }

        if (fsm != null)
        {
            if (button == InputManager.Button.CHAT)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_CHAT);
            }

            // The console trigger fires only while Left Shift is held together with the console
            // button.
            if (button == InputManager.Button.CONSOLE && UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftShift))
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_CONSOLE);
            }

            if (button == InputManager.Button.OPEN_DATA_ADMIN)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_DATA_ADMIN);
            }

            if (button == InputManager.Button.TOGGLE_INPUT_MODE)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_TOGGLE_MODE);
            }

            if (button == InputManager.Button.OPEN_INVENTORY)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_INVENTORY);
            }

            if (button == InputManager.Button.OPEN_PARTY)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_PARTY);
            }

            if (button == InputManager.Button.OPEN_STATS)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_STATS);
            }

            if (button == InputManager.Button.OPEN_STATISTICS)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_STATISTICS);
            }

            if (button == InputManager.Button.OPEN_SKILLS)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_SKILLS);
            }

            if (button == InputManager.Button.OPEN_RESPECT)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_RESPECT);
            }

            if (button == InputManager.Button.OPEN_JUDGEMENT)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_JUDGEMENT);
            }

            if (button == InputManager.Button.OPEN_CLAN)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_CLAN);
            }

            if (button == InputManager.Button.OPEN_OPPORTUNITY)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_OPPORTUNITY);
            }

            if (button == InputManager.Button.OPEN_WORLDMAP)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_WORLDMAP);
            }

            if (button == InputManager.Button.OPEN_CONTROLS)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_CONTROLS);
            }

            if (button == InputManager.Button.OPEN_AUDIO)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_AUDIO);
            }

            if (button == InputManager.Button.OPEN_EVENTSCHEDULE)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_EVENTSCHEDULE);
            }

            // Each direction key stamps the suppress timer before sending the WASD trigger, so the
            // machine's ConditionIsWindowSuppressed reads true while it handles that trigger.
            if (button == InputManager.Button.UP)
            {
                this.ActionSuppressWindowTimer();
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_WASD);
            }

            if (button == InputManager.Button.DOWN)
            {
                this.ActionSuppressWindowTimer();
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_WASD);
            }

            if (button == InputManager.Button.LEFT)
            {
                this.ActionSuppressWindowTimer();
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_WASD);
            }

            if (button == InputManager.Button.RIGHT)
            {
                this.ActionSuppressWindowTimer();
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_WASD);
            }

            // Sends the trigger only; the machine decides whether ActionCallTarget runs.
            if (button == InputManager.Button.CALL_TARGET)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_CALL_TARGET);
            }
        }
    }


    /// <summary>
    /// The machine is started before any listener is registered, so events arriving after Start
    /// find it running.
    /// </summary>
    void Start()
    {
        fsm.StartFSM();

        // Only the InGame game state matters here; entering or leaving any other state sends
        // nothing.
        UKMessenger.AddListener<PrilaRia.GameState>("state.enter", gameObject, delegate(PrilaRia.GameState state) {
            if (fsm != null && state == PrilaRia.GameState.InGame)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.ENTER_STATE_INGAME);
            }
        });

        UKMessenger.AddListener<PrilaRia.GameState>("state.leave", gameObject, delegate(PrilaRia.GameState state) {
            if (fsm != null && state == PrilaRia.GameState.InGame)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.LEAVE_STATE_INGAME);
            }
        });

        // The window argument is ignored; every window open, and every close below, becomes the
        // same trigger regardless of which window it was.
        UKMessenger.AddListener<UnityUIWindow>("ui.window.open", gameObject, delegate(UnityUIWindow window) {
            if (fsm != null)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.WINDOW_OPEN);
            }
        });

        UKMessenger.AddListener<UnityUIWindow>("ui.window.close", gameObject, delegate(UnityUIWindow window) {
            if (fsm != null)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.WINDOW_CLOSE);
            }
        });

        UKMessenger.AddListener("ui.feedback.open", gameObject, delegate () {
            if (fsm != null)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.FEEDBACK_OPEN);
            }
        });

        UKMessenger.AddListener("ui.feedback.close", gameObject, delegate () {
            if (fsm != null)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.FEEDBACK_CLOSE);
            }
        });

        // A broadcast on "ui.toggle_input_mode" has the same effect as pressing the toggle-mode
        // button.
        UKMessenger.AddListener("ui.toggle_input_mode", gameObject, delegate () {
            if (fsm != null)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_TOGGLE_MODE);
            }
        });

        // Only uses of entities whose interaction type is Use fire the use-open trigger. The
        // InteractionManager null test comes first, so a missing manager skips the lookup.
        UKMessenger.AddListener<int>("send.use_entity", gameObject, delegate (int entityId) {
            if (InteractionManager.Instance != null &&
                InteractionManager.Instance.GetInteraction(entityId) == TalGameCommon.Data.InteractionType.Use &&
                fsm != null)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BUTTON_USE_OPEN);
            }
        });

        UKMessenger.AddListener("unityui.chat_focus", gameObject, delegate () {
            if (fsm != null)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.UI_CHAT_FOCUS);
            }
        });

        UKMessenger.AddListener("unityui.chat_unfocus", gameObject, delegate () {
            if (fsm != null)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.UI_CHAT_UNFOCUS);
            }
        });

        // Key capture start and stop move the machine into and out of its key binding state;
        // IsRebindingKeys reports that state.
        UKMessenger.AddListener("control.capture.started", gameObject, delegate () {
            if (fsm != null)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BIND_INPUT_START);
            }
        });

        UKMessenger.AddListener("control.capture.stopped", gameObject, delegate () {
            if (fsm != null)
            {
                fsm.fsm.NotifyTrigger(FSMInputMode.Trigger.BIND_INPUT_END);
            }
        });
    }

    /// <summary>
    /// Unlike stats and inventory, which hand toggling to their managers, the party window is
    /// toggled by checking whether it is open and calling the close or open action.
    /// </summary>
    void ActionToggleParty()
    {
        if (this.ConditionPartyOpen())
            this.ActionCloseParty();
        else
            this.ActionOpenParty();
    }
	
	/// <summary>
	/// Does nothing when the stats manager is missing.
	/// </summary>
	void ActionToggleStats()
    {
        if (StatsWindowManager.Instance != null)
        {
            StatsWindowManager.Instance.ToggleLocalCharacter();
        }
    }

    void ActionToggleInventory()
    {
        if (UnityUILocalPlayersWindows.Instance != null)
        {
            UnityUILocalPlayersWindows.Instance.ToggleInventory();
        }
    }

    /// <summary>
    /// The in-game modes use the "aim" base cursor and the UI modes use "ui"; both go through the
    /// cursor priority component.
    /// </summary>
    void ActionShowInGameCursor()
    {
        mouseCursor.SetBaseCursor("aim");
    }

    void ActionShowUICursor()
    {
        mouseCursor.SetBaseCursor("ui");
    }

    /// <summary>
    /// Console open and close are skipped when the console singleton is missing.
    /// </summary>
    void ActionOpenConsole()
    {
        if (UnityUICommandConsole.Instance != null)
        {
            UnityUICommandConsole.Instance.Open();
        }
    }

    void ActionCloseConsole()
    {
        if (UnityUICommandConsole.Instance != null)
        {
            UnityUICommandConsole.Instance.Close();
        }
    }

    void ActionOpenChat()
    {
    }

    /// <summary>
    /// Hides the tooltip if its singleton exists.
    /// </summary>
    void ActionHideUITooltip()
    {
        if (UnityUITooltip.Instance != null)
        {
            UnityUITooltip.Instance.Hide();
        }
    }

    void ActionCloseChat()
    {
    }

    /// <summary>
    /// Sends whatever the chat singleton holds; does nothing without it.
    /// </summary>
    void ActionSendChat()
    {
        if (UnityUIChat.Instance != null)
        {
            UnityUIChat.Instance.SendChat();
        }
    }

    /// <summary>
    /// True when at least one window is registered or the game exists and is outside InGame. With
    /// neither the window manager nor the game instance present, it returns false.
    /// </summary>
    bool ConditionAnyWindowOpenOrOutOfGame()
    {
        bool any_window = UnityUIWindowManager.Instance != null && UnityUIWindowManager.Instance.WindowCount > 0;
        bool out_of_game = PrilaRia.Game.Instance != null && PrilaRia.Game.Instance.State != PrilaRia.GameState.InGame;

        return any_window || out_of_game;
    }

    /// <summary>
    /// True in any state outside the UI set. In a UI state it is true only when the controls
    /// manager exists and its window is closed, so a click can't reach the machine while key
    /// controls are being shown.
    /// </summary>
    public bool InLMBButtonEnabled
    {
        get
        {
            return !this.IsUiEnabled ||
                    (ControlsWindowManager.Instance != null && !ControlsWindowManager.Instance.IsControlsOpen);
        }
    }

    /// <summary>
    /// Movement needs the plain INGAME state; chat, console and UI states all block it.
    /// </summary>
    public bool IsInGameMoveEnabled
    {
        get
        {
            return fsm != null && fsm.fsm.State == FSMInputMode.State.INGAME;
        }
    }

    /// <summary>
    /// True only in the key binding state entered through "control.capture.started".
    /// </summary>
    public bool IsRebindingKeys
    {
        get
        {
            return fsm != null && fsm.fsm.State == FSMInputMode.State.BIND_INPUT;
        }
    }

    /// <summary>
    /// Looking around stays on while chat or console is open in game, unlike movement and casting.
    /// </summary>
    public bool IsInGameLookEnabled
    {
        get
        {
            return fsm != null &&
                    (fsm.fsm.State == FSMInputMode.State.INGAME ||
                     fsm.fsm.State == FSMInputMode.State.INGAME_CHAT ||
                     fsm.fsm.State == FSMInputMode.State.INGAME_CONSOLE);
        }
    }

    /// <summary>
    /// Same single state as movement.
    /// </summary>
    public bool IsInGameCastEnabled
    {
        get
        {
            return fsm != null && fsm.fsm.State == FSMInputMode.State.INGAME;
        }
    }

    /// <summary>
    /// Key binding and UI feedback count as UI states, so they also change what InLMBButtonEnabled
    /// returns.
    /// </summary>
    public bool IsUiEnabled
    {
        get
        {
            return fsm != null &&
                (fsm.fsm.State == FSMInputMode.State.UI ||
                 fsm.fsm.State == FSMInputMode.State.UI_CHAT ||
                 fsm.fsm.State == FSMInputMode.State.UI_CONSOLE ||
                 fsm.fsm.State == FSMInputMode.State.BIND_INPUT ||
                 fsm.fsm.State == FSMInputMode.State.UI_FEEDBACK);
        }
    }

    /// <summary>
    /// This and the other window conditions below return false when their manager is missing, and
    /// the matching open and close actions do nothing in that case.
    /// </summary>
    public bool ConditionInventoryOpen()
    {
        return UnityUILocalPlayersWindows.Instance != null &&
            UnityUILocalPlayersWindows.Instance.IsInventoryOpen;
    }

    public bool ConditionPartyOpen()
    {
        return GeneralWindowManager.Instance != null &&
            GeneralWindowManager.Instance.IsOpen("party");
    }

    public bool ConditionStatsOpen()
    {
        return StatsWindowManager.Instance != null &&
            StatsWindowManager.Instance.IsLocalCharacterOpen;
    }

    /// <summary>
    /// Opens the shared "party" window with a translated title; ActionCloseParty and
    /// ConditionPartyOpen use the same "party" key, so all three must agree.
    /// </summary>
    public void ActionOpenParty()
    {
        if (GeneralWindowManager.Instance != null)
        {
            GeneralWindowManager.Instance.Open("party", TalGameCommon.Utils.Tr._("INGAME_UI.PARTY_TITLE"), null, "Party");
        }
    }

    public void ActionOpenInventory()
    {
        if (UnityUILocalPlayersWindows.Instance != null)
        {
            UnityUILocalPlayersWindows.Instance.OpenInventory();
        }
    }

    public void ActionOpenStats()
    {
        if (StatsWindowManager.Instance != null)
        {
            StatsWindowManager.Instance.OpenLocalCharacter();
        }
    }

    public void ActionCloseParty()
    {
        if (GeneralWindowManager.Instance != null)
        {
            GeneralWindowManager.Instance.Close("party");
        }
    }

    public void ActionCloseInventory()
    {
        if (UnityUILocalPlayersWindows.Instance != null)
        {
            UnityUILocalPlayersWindows.Instance.CloseInventory();
        }
    }

    public void ActionCloseStats()
    {
        if (StatsWindowManager.Instance != null)
        {
            StatsWindowManager.Instance.CloseLocalCharacter();
        }
    }

    public bool ConditionSkillsOpen()
    {
        return SkillsWindowManager.Instance != null && SkillsWindowManager.Instance.IsSkillsOpen;
    }

    public void ActionOpenSkills()
    {
        if (SkillsWindowManager.Instance != null)
        {
            SkillsWindowManager.Instance.OpenSkills();
        }
    }

    public void ActionCloseSkills()
    {
        if (SkillsWindowManager.Instance != null)
        {
            SkillsWindowManager.Instance.CloseSkills();
        }
    }

    public void ActionOpenClan()
    {
        if (ClanWindowManager.Instance != null)
        {
            ClanWindowManager.Instance.OpenClan();
        }
    }

    public void ActionCloseClan()
    {
        if (ClanWindowManager.Instance != null)
        {
            ClanWindowManager.Instance.CloseClan();
        }
    }

    public bool ConditionControlsOpen()
    {
        return ControlsWindowManager.Instance != null && ControlsWindowManager.Instance.IsControlsOpen;
    }

    /// <summary>
    /// The opportunity broadcast goes out before the manager check, so it is sent even when the
    /// controls window can't open.
    /// </summary>
    public void ActionOpenControls()
    {
        UKMessenger.Broadcast("opportunity.solve", "opt_controls_screenshot");

        if (ControlsWindowManager.Instance != null)
        {
            ControlsWindowManager.Instance.OpenControls();
        }
    }

    public void ActionCloseControls()
    {
        if (ControlsWindowManager.Instance != null)
        {
            ControlsWindowManager.Instance.CloseControls();
        }
    }

    public bool ConditionAudioOpen()
    {
        return AudioWindowManager.Instance != null && AudioWindowManager.Instance.IsAudioOpen;
    }

    public void ActionOpenAudio()
    {
        if (AudioWindowManager.Instance != null)
        {
            AudioWindowManager.Instance.OpenAudio();
        }
    }

    public void ActionCloseAudio()
    {
        if (AudioWindowManager.Instance != null)
        {
            AudioWindowManager.Instance.CloseAudio();
        }
    }

    public bool ConditionEventScheduleOpen()
    {
        return EventScheduleManager.Instance != null && EventScheduleManager.Instance.IsEventScheduleOpen;
    }

    public void ActionOpenEventSchedule()
    {
        if (EventScheduleManager.Instance != null)
        {
            EventScheduleManager.Instance.OpenEventSchedule();
        }
    }

    public void ActionCloseEventSchedule()
    {
        if (EventScheduleManager.Instance != null)
        {
            EventScheduleManager.Instance.CloseEventSchedule();
        }
    }

    public void ActionToggleEventSchedule()
    {
        if (EventScheduleManager.Instance != null)
        {
            EventScheduleManager.Instance.ToggleEventSchedule();
        }
    }

    public bool ConditionOpportunityOpen()
    {
        return OpportunityWindowManager.Instance != null && OpportunityWindowManager.Instance.IsOpportunityOpen;
    }

    public void ActionOpenOpportunity()
    {
        if (OpportunityWindowManager.Instance != null)
        {
            OpportunityWindowManager.Instance.OpenOpportunity();
        }
    }

    public void ActionCloseOpportunity()
    {
        if (OpportunityWindowManager.Instance != null)
        {
            OpportunityWindowManager.Instance.CloseOpportunity();
        }
    }

    public bool ConditionRespectOpen()
    {
        return RespectWindowManager.Instance != null && RespectWindowManager.Instance.IsRespectOpen;
    }

    public void ActionOpenRespect()
    {
        if (RespectWindowManager.Instance != null)
        {
            RespectWindowManager.Instance.OpenRespect();
        }
    }

    public void ActionCloseRespect()
    {
        if (RespectWindowManager.Instance != null)
        {
            RespectWindowManager.Instance.CloseRespect();
        }
    }

    public bool ConditionExitMenuOpen()
    {
        return ExitMenuWindowManager.Instance != null && ExitMenuWindowManager.Instance.IsExitMenuOpen;
    }

    public void ActionOpenExitMenu()
    {
        if (ExitMenuWindowManager.Instance != null)
        {
            ExitMenuWindowManager.Instance.OpenExitMenu();
        }
    }

    public void ActionCloseExitMenu()
    {
        if (ExitMenuWindowManager.Instance != null)
        {
            ExitMenuWindowManager.Instance.CloseExitMenu();
        }
    }

    /// <summary>
    /// Reads fsm without a null check, so this and the console and feedback properties below need
    /// Awake to have run.
    /// </summary>
    public bool IsChatEnabled
    {
        get
        {
            return fsm.fsm.State == FSMInputMode.State.INGAME_CHAT ||
                    fsm.fsm.State == FSMInputMode.State.UI_CHAT;
        }
    }

    public bool IsConsoleEnabled
    {
        get
        {
            return fsm.fsm.State == FSMInputMode.State.INGAME_CONSOLE ||
                    fsm.fsm.State == FSMInputMode.State.UI_CONSOLE;
        }
    }

    /// <summary>
    /// Feedback counts in both its in-game and UI forms.
    /// </summary>
    public bool IsFeedbackEnabled
    {
        get
        {
            return fsm.fsm.State == FSMInputMode.State.INGAME_FEEDBACK ||
                    fsm.fsm.State == FSMInputMode.State.UI_FEEDBACK;
        }
    }

    public bool ConditionClanOpen()
    {
        return ClanWindowManager.Instance != null &&
                    ClanWindowManager.Instance.IsClanOpen;
    }

    /// <summary>
    /// True only when the selected object carries a focused legacy InputField or a focused
    /// TextMeshPro input field; no selection or no event system gives false.
    /// </summary>
    public bool ConditionFocusInInputField()
    {
        return EventSystem.current != null &&
                EventSystem.current.currentSelectedGameObject != null && (
                (EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() != null
                 && EventSystem.current.currentSelectedGameObject.GetComponent<InputField>().isFocused) ||
                (EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>() != null
                 && EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>().isFocused));
    }

    public void ActionHideContextMenu()
    {
        if (UnityUIContextMenu.Instance != null)
        {
            UnityUIContextMenu.Instance.Hide();
        }
    }

    /// <summary>
    /// False when the game instance is missing.
    /// </summary>
    public bool ConditionInGameState()
    {
        return PrilaRia.Game.Instance != null &&
                PrilaRia.Game.Instance.State == PrilaRia.GameState.InGame;
    }

    /// <summary>
    /// Returns null when the game interface or its world map object is missing, which the world map
    /// condition and actions treat as closed and do nothing.
    /// </summary>
    private UnityUIWorldMap GetWorldMap()
    {
        if (UnityUIGameInterface.Instance != null &&
            UnityUIGameInterface.Instance.WorldMap != null)
        {
            return UnityUIGameInterface.Instance.WorldMap.GetComponent<UnityUIWorldMap>();
        }
        return null;
    }

    /// <summary>
    /// Admin status comes only from NewSession.IsDevStuffEnabled.
    /// </summary>
    public bool ConditionIsAdmin()
    {
        return NewSession.IsDevStuffEnabled();
    }


    public bool ConditionWorldMapOpen()
    {
        UnityUIWorldMap worldMap = GetWorldMap();
        return worldMap != null && worldMap.IsOpen();
    }

    public void ActionToggleWorldMap()
    {
        UnityUIWorldMap worldMap = GetWorldMap();
        if (worldMap != null)
        {
            worldMap.Toggle();
        }
    }

    /// <summary>
    /// Here the opportunity broadcast happens only when a world map was found, unlike the controls
    /// and statistics openers.
    /// </summary>
    public void ActionOpenWorldMap()
    {
        UnityUIWorldMap worldMap = GetWorldMap();
        if (worldMap != null)
        {
            UKMessenger.Broadcast("opportunity.solve", "opt_study_map");
            worldMap.Open();
        }
    }

    public void ActionCloseWorldMap()
    {
        UnityUIWorldMap worldMap = GetWorldMap();
        if (worldMap != null)
        {
            worldMap.Close();
        }
    }

    public bool ConditionStatisticsOpen()
    {
        return StatisticsWindowManager.Instance != null &&
            StatisticsWindowManager.Instance.IsStatisticsOpen;
    }

    /// <summary>
    /// Broadcasts before the manager check, so the opportunity is sent even without a statistics
    /// window.
    /// </summary>
    public void ActionOpenStatistics()
    {
        UKMessenger.Broadcast("opportunity.solve", "opt_leaderboard");

        if (StatisticsWindowManager.Instance != null)
        {
            StatisticsWindowManager.Instance.OpenStatistics();
        }
    }

    public void ActionCloseStatistics()
    {
        if (StatisticsWindowManager.Instance != null)
        {
            StatisticsWindowManager.Instance.CloseStatistics();
        }
    }

    /// <summary>
    /// Closes every window through the window manager in one call.
    /// </summary>
    public void ActionCloseAllWindows()
    {
        if (UnityUIWindowManager.Instance != null)
        {
            UnityUIWindowManager.Instance.CloseAllWindows();
        }
    }

    /// <summary>
    /// Asks the capture code to stop by broadcast; its "control.capture.stopped" reply is what ends
    /// the binding state through BIND_INPUT_END.
    /// </summary>
    public void ActionStopBindInput()
    {
        UKMessenger.Broadcast("control.capture.stop");
    }

    /// <summary>
    /// Sets the state through ForceState instead of a trigger, and reads fsm without a null check.
    /// </summary>
    public void _ForceState(FSMInputMode.State state)
    {
        fsm.fsm.ForceState(state);
    }

    /// <summary>
    /// True while any judgement open or close lookup is still pending.
    /// </summary>
    private bool ConditionJudgementOpenInProgress()
    {
        return judgementOpenInProgress > 0;
    }

    /// <summary>
    /// The lookup is asynchronous: the counter rises before the request and falls in Always, so it
    /// drops on failure too. An open followed quickly by a close leaves it at 2, then 1, then 0 as
    /// each lookup finishes. The use request is sent only on success.
    /// </summary>
    public void ActionOpenJudgement()
    {
        judgementOpenInProgress++;
        DataServiceGlobalEntityIds
            .Instance
            .GetEntityId("dialog_judgement_rounds")
            .Done(entityId => {
                PrilaRia.InGameState.Instance.SendUseEntity(PrilaRia.Game.Instance, entityId);
            })
            .Always(() => this.judgementOpenInProgress--);
    }

    /// <summary>
    /// Counts as in progress the same way as opening; on success it closes the item container
    /// window tied to the judgement entity id.
    /// </summary>
    public void ActionCloseJudgement()
    {
        judgementOpenInProgress++;
        DataServiceGlobalEntityIds
            .Instance
            .GetEntityId("dialog_judgement_rounds")
            .Done(entityId => {
                UnityUIItemContainerWindowManager.Instance.CloseWindowByEntityId(entityId);
            })
            .Always(() => this.judgementOpenInProgress--);
    }

    /// <summary>
    /// Uses the synchronous lookup, so it sees only an id already cached. The manager is tested
    /// through Unity's object bool conversion, which is false for a destroyed object as well as for
    /// null.
    /// </summary>
    public bool ConditionJudgementOpen()
    {
        var entity_id = DataServiceGlobalEntityIds
            .Instance
            .GetEntityIdSyncIfThere("dialog_judgement_rounds");
        return UnityUIItemContainerWindowManager.Instance && UnityUIItemContainerWindowManager.Instance.IsThereAWindowForEntityId(entity_id);
    }

    /// <summary>
    /// Needs the entity raycaster, in-game state, local controlled object and its body; if any is
    /// missing, or no entity is nearest, nothing is sent.
    /// </summary>
    public void ActionCallTarget()
    {
        if (RaycastToEntity.Instance != null &&
            PrilaRia.InGameState.Instance != null &&
            LocalControlled.Instance != null &&
            LocalControlled.Instance.GetBody() != null)
        {
            // The call type follows the local body's IsInSameParty flag: true sends FromMe, false
            // sends FromNeutral.
            var from_me = LocalControlled.Instance.GetBody().IsInSameParty;
            // Uses the unfiltered nearest entity, so any entity the raycaster found can be called.
            var entity = RaycastToEntity.Instance.UnfilteredNearestEntityInfo;
            if (entity != null)
            {
                // The entity's Unity world position is converted to in-game units before sending.
                PrilaRia.InGameState.Instance.SendClientCalling(PrilaRia.Game.Instance, new TalGameCommon.Data.ClientCalling() {
                    Command = "call",
                    EntityId = entity.EntityId,
                    Position = InGameUnits.UnityToInGame(entity.transform.position),
                    Type = from_me ? TalGameCommon.Data.ClientCalling.ClientCallingType.FromMe : TalGameCommon.Data.ClientCalling.ClientCallingType.FromNeutral
                });
            }
        }
    }
}
