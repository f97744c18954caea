/*
 * Maps logical game buttons to Unity key codes, polls those keys each frame and raises static
 * down, hold and up events for subscribers. Two lookup lists indexed by the Button value hold the
 * live bindings: one for normal buttons and one for emote keys. Both are sized in Awake, so
 * binding or polling only works after Awake has run. Custom bindings live in a KeyConfig that
 * LoadCustom reads from storage and SaveAndBindCustom writes back. Re-binding always runs
 * BindDefaults first and then BindCustom, so custom keys override defaults. A separate emote mode
 * lets number keys raise emote buttons in place of their normal skill buttons.
 */
using System.Linq;

public class InputManager : UKUnitySingletonManuallyCreated<InputManager>
{
	private static readonly log4net.ILog log = log4net.LogManager.GetLogger (typeof(InputManager));

	/// <summary>
	/// Persisted user key choices, written and read in binary form under the name "input.config".
	/// </summary>
	[System.Serializable]
	[ProtoBuf.ProtoContract]
	public class KeyConfig {
		/// <summary>
		/// With OverwriteList set, deserializing replaces the dictionary created by the initializer
		/// instead of adding entries to it.
		/// </summary>
		[ProtoBuf.ProtoMember(100, OverwriteList=true)]
		public System.Collections.Generic.Dictionary<InputManager.Button, UnityEngine.KeyCode> ButtonKeyCodeMap = new System.Collections.Generic.Dictionary<InputManager.Button, UnityEngine.KeyCode>();
		[ProtoBuf.ProtoMember(101)]
		public bool CameraLock = false;
	}

	/// <summary>
	/// Each value is used directly as an index into KeyButtonList and EmoteButtonList and is stored
	/// in saved configs, so new buttons are appended at the end to keep existing numbers stable.
	/// </summary>
	public enum Button
	{
		SKILL_NUMBER_0_OR_ACK_CASTING = 0,
		SKILL_CANCEL,
		SKILL_NUMBER_1,
		SKILL_NUMBER_2,
		SKILL_NUMBER_3,
		SKILL_NUMBER_4,
		SKILL_NUMBER_5,
		SKILL_NUMBER_6,
		SKILL_NUMBER_7,
		CAST_ONTO_SELF_MOD,
		UP,
		DOWN,
		LEFT,
		RIGHT,
		RESPAWN_UNUSED,
		OPEN_INVENTORY,
		OPEN_PARTY,
		OPEN_STATS,
		OPEN_SKILLS,
		OPEN_CLAN,
		USE,
		CHAT,
		CONSOLE,
		TOGGLE_INPUT_MODE,
		SWITCH_CHAT_TAB,
		MINIMAP_ZOOM_IN,
		MINIMAP_ZOOM_OUT,
		OPEN_DATA_ADMIN,
		OPEN_WORLDMAP,
		SKILL_NUMBER_8,
		SKILL_NUMBER_9,
		OPEN_STATISTICS,
		OPEN_CONTROLS,
		SCREENSHOT,
		BUG_REPORT,
		DISCONNECT,
		TOGGLE_FULLSCREEN,
		TOGGLE_PING,
		TOGGLE_DEVTOOLS,
		TOGGLE_LOG,
		OPEN_AUDIO,
		OPEN_OPPORTUNITY,
		SKILL_NUMBER_10,
		SKILL_NUMBER_11,
		OPEN_RESPECT,
		OPEN_JUDGEMENT,
		TOGGLE_EMOTE,
		EMOTE_NUMBER_0,
		EMOTE_NUMBER_1,
		EMOTE_NUMBER_2,
		EMOTE_NUMBER_3,
		EMOTE_NUMBER_4,
		EMOTE_NUMBER_5,
		EMOTE_NUMBER_6,
		EMOTE_NUMBER_7,
		EMOTE_NUMBER_8,
		EMOTE_NUMBER_9,
		CALL_TARGET,
		SKILL_NUMBER_12,
		OPEN_EVENTSCHEDULE,
		ACTIVATE_VOICE_CHAT,
	}

	public delegate void OnButtonDown(Button button);
	/// <summary>
	/// Static, so subscribers outlive any single manager instance; Update skips the down pass
	/// entirely while this has no subscribers.
	/// </summary>
	public static event OnButtonDown EvOnButtonDown;

	public delegate void OnButtonHold(Button button);
	public static event OnButtonHold EvOnButtonHold;

	public delegate void OnButtonUp(Button button);
	public static event OnButtonUp EvOnButtonUp;

	/// <summary>
	/// Holds only the user's overrides; stays null until LoadCustom finds a file or
	/// SetCurrentKeyCodeByButton creates one.
	/// </summary>
	public KeyConfig Config = null;
	/// <summary>
	/// While true, Update checks emote keys before normal buttons; it is toggled by TOGGLE_EMOTE
	/// and cleared by the first emote press or by a cancel button.
	/// </summary>
	public bool EmoteBindingMode = false;
	/// <summary>
	/// The emote button whose key was pressed last; it suppresses events for normal buttons sharing
	/// that key until the key is released.
	/// </summary>
	private Button? emoteUsedButton = null;

	/// <summary>
	/// Every Button value in enum order, filled in Awake; Update iterates it so the poll order
	/// follows the enum values.
	/// </summary>
	System.Collections.Generic.List<Button> buttonValues;

	/// <summary>
	/// Writes every default binding, ignoring modifiers, and every emote binding into the lookup
	/// lists, overwriting whatever was there.
	/// </summary>
	public void BindDefaults()
	{
		foreach (var tuple in defaultBindings) {
			BindToKey (tuple.a, tuple.b, true);
		}
		foreach (var tuple in emoteBindings) {
			BindEmoteToKey (tuple.a, tuple.b);
		}
	}

	/// <summary>
	/// For each button with a custom key, first clears every button already bound to that key, then
	/// binds this button to it. Example: custom SKILL_NUMBER_1 to E unbinds SKILL_NUMBER_2, whose
	/// default is E, then binds SKILL_NUMBER_1 to E. The broadcast runs even when there is no
	/// config.
	/// </summary>
	public void BindCustom()
	{
		if (Config != null &&
		    Config.ButtonKeyCodeMap != null)
		{
			foreach (System.Enum val in System.Enum.GetValues(typeof(InputManager.Button))) {
				var button = (InputManager.Button)val;
				if (Config.ButtonKeyCodeMap.ContainsKey (button)) {
					RemoveAllBindingsFor (Config.ButtonKeyCodeMap [button]);
					BindToKey (button, Config.ButtonKeyCodeMap [button], true);
				}
			}
		}
		UKMessenger.Broadcast ("keybindings.changed");
	}

	/// <summary>
	/// Scans only the normal binding list; emote bindings using the same key are left untouched.
	/// </summary>
	private void RemoveAllBindingsFor(UnityEngine.KeyCode keyCode)
	{
		for (int i = 0; i < buttonValues.Count; i++) {
			if (KeyButtonList [i] != null) {
				if (KeyButtonList [i].Value.KeyCode == keyCode) {
					Unbind ((Button)i);
				}
			}
		}
	}

	/// <summary>
	/// Requires a non-null Config; it neither saves nor rebinds, so the live bindings change only
	/// after SaveAndBindCustom.
	/// </summary>
	public void ResetCustom()
	{
		Config.ButtonKeyCodeMap = new System.Collections.Generic.Dictionary<InputManager.Button, UnityEngine.KeyCode> ();
	}

	/// <summary>
	/// Leaves Config unchanged when no file exists, and does not rebind; callers apply the loaded
	/// keys with BindCustom or SaveAndBindCustom.
	/// </summary>
	public void LoadCustom()
	{
		IStorage storage = Storage.Instance;
		string path = "input.config";
		if (storage.Exists (path)) {
			Config = TalGameCommon.Data.Data.Deserialize<InputManager.KeyConfig> (storage.LoadBinary (path));
			UKMessenger.Broadcast ("input.loaded");
		}
	}

	/// <summary>
	/// Defaults are rebound before custom keys, so a button removed from the custom map returns to
	/// its default key.
	/// </summary>
	public void SaveAndBindCustom()
	{
		IStorage storage = Storage.Instance;
		string path = "input.config";
		storage.SaveBinary (path, TalGameCommon.Data.Data.Serialize<InputManager.KeyConfig> (Config));
		BindDefaults ();
		BindCustom ();
	}

	/// <summary>
	/// Unbind clears only this button's own slot; clearing other buttons that share the key is left
	/// to RemoveAllBindingsFor, as BindCustom does.
	/// </summary>
	public void BindToKey(Button button, UnityEngine.KeyCode keycode, bool ignoresModifiers = true, bool shiftModifier = false, bool altModifier = false, bool ctrlModifier = false)
	{
		// remove other bindings with our keycode
		Unbind (button);
		if (log.IsDebugEnabled) {
			log.DebugFormat ("bind button {0} to key {1} with modifier {2},{3},{4}", button, keycode, shiftModifier, altModifier, ctrlModifier);
		}
		KeyButtonList [(int)button] = new KeyWithModifiers
		{
			KeyCode = keycode,
			IgnoreModfiers = ignoresModifiers,
			ShiftModifier = shiftModifier,
			AltModifier = altModifier,
			CtrlModifier = ctrlModifier
		};
	}

	/// <summary>
	/// Emote bindings store only the key code, since the emote checks never consult modifiers.
	/// </summary>
	public void BindEmoteToKey(Button button, UnityEngine.KeyCode keycode)
	{
		EmoteButtonList [(int)button] = new KeyWithModifiers
		{
			KeyCode = keycode,
		};
	}

	/// <summary>
	/// Compares the button's live key against the default emote table, not against EmoteButtonList;
	/// for example SKILL_NUMBER_5 on Alpha1 returns true because EMOTE_NUMBER_0 uses Alpha1.
	/// </summary>
	public bool IsEmoteKey(Button button)
	{
		UnityEngine.KeyCode key = GetKeyCode (button);
		foreach (UKTuple<Button, UnityEngine.KeyCode> tuple in emoteBindings) {
			if (tuple.b == key)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Reads only the saved custom map; returns the default key code value when there is no config
	/// or no entry, without falling back to default bindings.
	/// </summary>
	public UnityEngine.KeyCode GetCurrentKeyCodeByButton(Button button)
	{
		if (Config == null || Config.ButtonKeyCodeMap == null) {
			return default(UnityEngine.KeyCode);
		}

		UnityEngine.KeyCode result = default(UnityEngine.KeyCode);
		if (Config.ButtonKeyCodeMap.TryGetValue(button, out result)) {
			return result;
		}

		return default(UnityEngine.KeyCode);
	}

	/// <summary>
	/// Only edits the in-memory map; the live bindings and the saved file change when
	/// SaveAndBindCustom runs.
	/// </summary>
	public void SetCurrentKeyCodeByButton(Button button, UnityEngine.KeyCode kcode)
	{
		if (Config == null) {
			Config = new KeyConfig ();
		}
		if (Config.ButtonKeyCodeMap == null) {
			Config.ButtonKeyCodeMap = new System.Collections.Generic.Dictionary<Button, UnityEngine.KeyCode> ();
		}
		Config.ButtonKeyCodeMap [button] = kcode;
	}

	/// <summary>
	/// Reports the live binding, which can differ from the saved config until a rebind.
	/// </summary>
	public UnityEngine.KeyCode GetKeyCode(Button button)
	{
		if (KeyButtonList[(int)button] != null) {
			return KeyButtonList[(int)button].Value.KeyCode;
		} else {
			return default(UnityEngine.KeyCode);
		}
	}

	public UnityEngine.KeyCode GetEmoteKeyCode(Button button)
	{
		if (EmoteButtonList[(int)button] != null) {
			return EmoteButtonList[(int)button].Value.KeyCode;
		} else {
			return default(UnityEngine.KeyCode);
		}
	}

	/// <summary>
	/// True when this button's normal key is the same key as the emote currently held. Example:
	/// after EMOTE_NUMBER_1 fired on Alpha2, SKILL_NUMBER_6, also on Alpha2, returns true and its
	/// events are withheld.
	/// </summary>
	public bool EmoteButtonInUse(Button button)
	{
		return emoteUsedButton != null && GetKeyCode(button) == GetEmoteKeyCode((Button)emoteUsedButton);
	}
	
	/// <summary>
	/// Returns true for every button not in the list, so movement, skill and emote toggle presses
	/// keep emote mode open while any other bound button closes it.
	/// </summary>
	public bool IsEmoteCancelButton(Button button)
	{
		return emoteIgnoreCancelButtons.IndexOf(button) == -1;
	}

	/// <summary>
	/// Default key for each button; CheckDefaultsForDuplicates logs any key that appears more than
	/// once here.
	/// </summary>
	private System.Collections.Generic.List<UKTuple<Button, UnityEngine.KeyCode>> defaultBindings = new System.Collections.Generic.List<UKTuple<Button, UnityEngine.KeyCode>>()
	{
		new UKTuple<Button, UnityEngine.KeyCode>(Button.SKILL_NUMBER_0_OR_ACK_CASTING, UnityEngine.KeyCode.Mouse0),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.SKILL_CANCEL, UnityEngine.KeyCode.Mouse1),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.SKILL_NUMBER_1, UnityEngine.KeyCode.Q),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.SKILL_NUMBER_2, UnityEngine.KeyCode.E),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.SKILL_NUMBER_3, UnityEngine.KeyCode.R),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.SKILL_NUMBER_4, UnityEngine.KeyCode.F),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.SKILL_NUMBER_5, UnityEngine.KeyCode.Alpha1),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.SKILL_NUMBER_6, UnityEngine.KeyCode.Alpha2),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.SKILL_NUMBER_7, UnityEngine.KeyCode.Alpha3),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.SKILL_NUMBER_8, UnityEngine.KeyCode.Alpha4),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.SKILL_NUMBER_9, UnityEngine.KeyCode.Alpha5),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.SKILL_NUMBER_10, UnityEngine.KeyCode.Alpha8),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.SKILL_NUMBER_11, UnityEngine.KeyCode.Alpha0),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.SKILL_NUMBER_12, UnityEngine.KeyCode.Z),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.UP, UnityEngine.KeyCode.W),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.LEFT, UnityEngine.KeyCode.A),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.DOWN, UnityEngine.KeyCode.S),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.RIGHT, UnityEngine.KeyCode.D),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.CAST_ONTO_SELF_MOD, UnityEngine.KeyCode.LeftShift),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.OPEN_INVENTORY, UnityEngine.KeyCode.I),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.OPEN_STATISTICS, UnityEngine.KeyCode.L),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.OPEN_PARTY, UnityEngine.KeyCode.B),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.OPEN_STATS, UnityEngine.KeyCode.C),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.OPEN_SKILLS, UnityEngine.KeyCode.K),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.OPEN_CLAN, UnityEngine.KeyCode.N),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.OPEN_RESPECT, UnityEngine.KeyCode.P),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.OPEN_JUDGEMENT, UnityEngine.KeyCode.G),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.USE, UnityEngine.KeyCode.Space),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.CHAT, UnityEngine.KeyCode.Return),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.TOGGLE_INPUT_MODE, UnityEngine.KeyCode.Escape),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.SWITCH_CHAT_TAB, UnityEngine.KeyCode.Tab),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.MINIMAP_ZOOM_IN, UnityEngine.KeyCode.KeypadPlus),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.MINIMAP_ZOOM_OUT, UnityEngine.KeyCode.KeypadMinus),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.OPEN_WORLDMAP, UnityEngine.KeyCode.M),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.OPEN_CONTROLS, UnityEngine.KeyCode.J),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.OPEN_AUDIO, UnityEngine.KeyCode.U),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.OPEN_OPPORTUNITY, UnityEngine.KeyCode.O),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.SCREENSHOT, UnityEngine.KeyCode.F2),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.BUG_REPORT, UnityEngine.KeyCode.F3),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.DISCONNECT, UnityEngine.KeyCode.F7),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.TOGGLE_FULLSCREEN, UnityEngine.KeyCode.F10),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.TOGGLE_PING, UnityEngine.KeyCode.F11),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.TOGGLE_DEVTOOLS, UnityEngine.KeyCode.F6),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.TOGGLE_LOG, UnityEngine.KeyCode.F1),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.OPEN_DATA_ADMIN, UnityEngine.KeyCode.F9),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.CONSOLE, UnityEngine.KeyCode.F12),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.TOGGLE_EMOTE, UnityEngine.KeyCode.V),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.CALL_TARGET, UnityEngine.KeyCode.T),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.OPEN_EVENTSCHEDULE, UnityEngine.KeyCode.H),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.ACTIVATE_VOICE_CHAT, UnityEngine.KeyCode.LeftAlt),
	};

	/// <summary>
	/// These keys overlap skill number keys on purpose of the emote mode: in that mode the
	/// overlapping skill events are suppressed through EmoteButtonInUse.
	/// </summary>
	private System.Collections.Generic.List<UKTuple<Button, UnityEngine.KeyCode>> emoteBindings = new System.Collections.Generic.List<UKTuple<Button, UnityEngine.KeyCode>>()
	{
		new UKTuple<Button, UnityEngine.KeyCode>(Button.EMOTE_NUMBER_0, UnityEngine.KeyCode.Alpha1),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.EMOTE_NUMBER_1, UnityEngine.KeyCode.Alpha2),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.EMOTE_NUMBER_2, UnityEngine.KeyCode.Alpha3),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.EMOTE_NUMBER_3, UnityEngine.KeyCode.Alpha4),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.EMOTE_NUMBER_4, UnityEngine.KeyCode.Alpha5),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.EMOTE_NUMBER_5, UnityEngine.KeyCode.Alpha6),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.EMOTE_NUMBER_6, UnityEngine.KeyCode.Alpha7),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.EMOTE_NUMBER_7, UnityEngine.KeyCode.Alpha8),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.EMOTE_NUMBER_8, UnityEngine.KeyCode.Alpha9),
		new UKTuple<Button, UnityEngine.KeyCode>(Button.EMOTE_NUMBER_9, UnityEngine.KeyCode.Alpha0),
	};

	/// <summary>
	/// Buttons that do not end emote mode when pressed during it; read only through IndexOf, so
	/// repeated entries do not change the result.
	/// </summary>
	private System.Collections.Generic.List<Button> emoteIgnoreCancelButtons = new System.Collections.Generic.List<Button>()
	{
		Button.SKILL_NUMBER_0_OR_ACK_CASTING,
		Button.SKILL_CANCEL,
		Button.SKILL_NUMBER_1,
		Button.SKILL_NUMBER_2,
		Button.SKILL_NUMBER_3,
		Button.SKILL_NUMBER_4,
		Button.SKILL_NUMBER_5,
		Button.SKILL_NUMBER_6,
		Button.SKILL_NUMBER_7,
		Button.SKILL_NUMBER_7,
		Button.SKILL_NUMBER_7,
		Button.SKILL_NUMBER_7,
		Button.SKILL_NUMBER_7,
		Button.CAST_ONTO_SELF_MOD,
		Button.UP,
		Button.DOWN,
		Button.LEFT,
		Button.RIGHT,
		Button.TOGGLE_EMOTE,
	};

	/// <summary>
	/// One nullable slot per Button value, with null meaning unbound; the index is the Button's
	/// integer value.
	/// </summary>
	public System.Collections.Generic.List<System.Nullable<KeyWithModifiers>> KeyButtonList = new System.Collections.Generic.List<System.Nullable<KeyWithModifiers>>();
	public System.Collections.Generic.List<System.Nullable<KeyWithModifiers>> EmoteButtonList = new System.Collections.Generic.List<System.Nullable<KeyWithModifiers>>();

	public struct KeyWithModifiers
	{
		public UnityEngine.KeyCode KeyCode;
		public bool ShiftModifier;
		public bool AltModifier;
		public bool CtrlModifier;
		public bool IgnoreModfiers;

		/// <summary>
		/// With IgnoreModfiers set it is always true; otherwise the held Shift, Alt and Ctrl state
		/// must match the flags exactly, so a binding needing Shift alone fails when Shift and Ctrl
		/// are both held.
		/// </summary>
		public bool IsRequiredModifiersPressed
		{
			get
			{
				if (IgnoreModfiers) {
					return true;
				}
				// Either the left or right key counts as the modifier being held.
				bool shift = UnityEngine.Input.GetKey (UnityEngine.KeyCode.LeftShift) || UnityEngine.Input.GetKey (UnityEngine.KeyCode.RightShift);
				bool alt = UnityEngine.Input.GetKey (UnityEngine.KeyCode.LeftAlt) || UnityEngine.Input.GetKey (UnityEngine.KeyCode.RightAlt);
				bool ctrl = UnityEngine.Input.GetKey (UnityEngine.KeyCode.LeftControl) || UnityEngine.Input.GetKey (UnityEngine.KeyCode.RightControl);
				return ShiftModifier == shift && AltModifier == alt && CtrlModifier == ctrl;
			}
		}

		public override string ToString()
		{
			return string.Format ("KeyWithModifiers[KeyCode={0} Shift={1} Alt={2} Ctrl={3} IgnoreMod={4}]", KeyCode, ShiftModifier, AltModifier, CtrlModifier, IgnoreModfiers);
		}
	}

	/// <summary>
	/// Returns false when the scene has no current EventSystem.
	/// </summary>
	public bool IsAboveUIElement()
	{
		return UnityEngine.EventSystems.EventSystem.current != null && UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject ();
	}

	/// <summary>
	/// The loop adds one list slot per enum value, which makes (int)button a valid index for every
	/// button; CheckDefaultsForDuplicates and the timestamp run once at startup.
	/// </summary>
	protected override void Awake()
	{
		base.Awake ();
		buttonValues = new System.Collections.Generic.List<Button> ();
		foreach (System.Enum val in System.Enum.GetValues(typeof(Button))) {
			buttonValues.Add ((Button)val);
			KeyButtonList.Add (null);
			EmoteButtonList.Add (null);
		}
		CheckDefaultsForDuplicates ();
		NotifyInputTime ();
		// Registers ResolveFilterButtons with the translation helper; OnDestroy removes the same
		// delegate.
		TalGameCommon.Utils.Tr.AddFilter (ResolveFilterButtons);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy ();
		TalGameCommon.Utils.Tr.RemoveFilter (ResolveFilterButtons);
	}

	/// <summary>
	/// Turns a text key such as "Button.USE" into the label of its configured key, for example the
	/// translation of "KEY_CODE.SPACE_SHORT" for Space. An unknown name makes Enum.Parse throw,
	/// which is logged and the text returned unchanged.
	/// </summary>
	private string ResolveFilterButtons(string k)
	{
		// The this != null check uses Unity's overloaded equality, which is false for a destroyed
		// component.
		if (this != null && k != null && k.StartsWith ("Button.")) {
			try {
				var button = (Button)System.Enum.Parse (typeof(Button), k.Substring ("Button.".Length));
				return ButtonToString (button);
			} catch (System.Exception e) {
				log.Error ("failed to parse button in _ resolve", e);
				return k;
			}
		}
		return k;
	}

	/// <summary>
	/// Every entry whose key occurs two or more times is logged, so one shared key produces one log
	/// line per entry using it.
	/// </summary>
	private void CheckDefaultsForDuplicates()
	{
		// warn us if there are duplicate key codes in the default bindings
		System.Linq.Enumerable.Where (defaultBindings, a => defaultBindings.Count (b => a.b == b.b) >= 2)
			.ToList ()
			.ForEach (a => log.ErrorFormat ("duplicate keycode in default key bindings: {0} -> {1}", a.a, a.b));
	}

	/// <summary>
	/// Prefers a non-default custom key; a custom entry holding the default key code value counts
	/// as unset and falls back to the default binding.
	/// </summary>
	public UnityEngine.KeyCode GetKeyCodeFromConfig(Button button)
	{
		UnityEngine.KeyCode fallback = defaultBindings.FirstOrDefault (it => it.a == button).b;
		if (Config == null ||
		    Config.ButtonKeyCodeMap == null) {
			return fallback;
		}

		if (Config.ButtonKeyCodeMap.ContainsKey (button) &&
		    Config.ButtonKeyCodeMap [button] != default(UnityEngine.KeyCode)) {
			return Config.ButtonKeyCodeMap [button];
		} else {
			return fallback;
		}
	}
		
	/// <summary>
	/// Runs once per frame in this order: typing sound, emote toggle, emote presses, normal
	/// presses, holds, releases and finally the emote release, so one frame can raise several
	/// events.
	/// </summary>
	void Update()
	{
		// Plays a keyboard sound only on frames where characters were typed into a focused input
		// field, choosing the chat sound when chat is enabled.
		if (UKUnitySingletonManuallyCreated<InputMode>.Instance != null &&
			UKUnitySingletonManuallyCreated<InputMode>.Instance.ConditionFocusInInputField() &&
			! string.IsNullOrEmpty(UnityEngine.Input.inputString)) {
			if (UKUnitySingletonManuallyCreated<InputMode>.Instance.IsChatEnabled) {
				UKMessenger.Broadcast ("audio.play_sound",SoundChatKeyboard);
			} else {
				UKMessenger.Broadcast ("audio.play_sound",SoundInputKeyboard);
			}
		}
		if (EvOnButtonDown != null) {
			// trigger or exit emote bind mode
			if (ButtonDown (Button.TOGGLE_EMOTE) &&
				UKUnitySingletonManuallyCreated<InputMode>.Instance != null &&
				! UKUnitySingletonManuallyCreated<InputMode>.Instance.ConditionFocusInInputField ()) {
				EmoteBindingMode = ! EmoteBindingMode;
				emoteUsedButton = null;
				NotifyInputTime ();
			}
			// Example: after V, pressing Alpha2 finds EMOTE_NUMBER_1, ends emote mode, records it
			// and raises its down event. The normal loop below then sees SKILL_NUMBER_6 on Alpha2
			// but withholds it because that key is in use.
			if (EmoteBindingMode) {
				foreach (var button in buttonValues) {
					if (EmoteButtonDown(button)) {
						EmoteBindingMode = false;
						emoteUsedButton = button;
						EvOnButtonDown (button);
						NotifyInputTime ();
					}
				}
			}
			// The last-input time is refreshed on every detected press, even when the event is
			// withheld.
			foreach (var button in buttonValues) {
				if (ButtonDown (button)) {
					// keycode used for emotes, see above
					if (! EmoteButtonInUse(button)) {
						EvOnButtonDown (button);
					}
					// exit emote mode
					if (EmoteBindingMode && IsEmoteCancelButton (button)) {
						EmoteBindingMode = false;
					}
					NotifyInputTime ();
				}
			}
		}
		if (EvOnButtonHold != null) {
			// A hold is reported only on frames between the press and the release, never on the
			// frame of either edge.
			foreach (var button in buttonValues) {
				if (ButtonState (button) &&
				   ! ButtonDown (button) &&
				   ! ButtonUp (button)) {
					if (! EmoteButtonInUse(button)) {
						EvOnButtonHold (button);
					}
					NotifyInputTime ();
				}
			}
		}
		if (EvOnButtonUp != null) {
			foreach (var button in buttonValues) {
				if (ButtonUp (button)) {
					if (! EmoteButtonInUse(button)) {
						EvOnButtonUp (button);
					}
					NotifyInputTime ();
				}
			}
			// also notify "up" on emote button has been released
			if (emoteUsedButton != null &&
				EmoteButtonUp ((Button)emoteUsedButton)) {
				EvOnButtonUp ((Button)emoteUsedButton);
				emoteUsedButton = null;
			}
		}
	}

	/// <summary>
	/// Raises down and then up in the same call with no hold, bypassing emote suppression and not
	/// updating the last-input time.
	/// </summary>
	public void InjectButton(Button button)
	{
		if (EvOnButtonDown != null) {
			EvOnButtonDown (button);
		}
		if (EvOnButtonUp != null) {
			EvOnButtonUp (button);
		}
	}

	/// <summary>
	/// Opposite directions cancel, for example up and down together give y = 0; diagonals give
	/// (1,1) and the result is not normalized.
	/// </summary>
	public UnityEngine.Vector2 DPad(Button up, Button left, Button down, Button right)
	{
		float x = 0.0f;
		float y = 0.0f;
		if (ButtonState (down)) {
			y += -1.0f;
		}
		if (ButtonState (up)) {
			y += 1.0f;
		}
		if (ButtonState (left)) {
			x += -1.0f;
		}
		if (ButtonState (right)) {
			x += 1.0f;
		}
		return new UnityEngine.Vector2 (x,y);
	}

	/// <summary>
	/// Unbound buttons report false; Input.GetKey is true on every frame the key is held.
	/// </summary>
	public bool ButtonState(Button button)
	{
		int index = (int)button;
		var val = KeyButtonList [index];
		if (val != null) {
			KeyWithModifiers kwm = (KeyWithModifiers)val;
			return UnityEngine.Input.GetKey (kwm.KeyCode) && kwm.IsRequiredModifiersPressed;
		} else {
			return false;
		}
	}

	/// <summary>
	/// GetKeyDown is true only on the frame the key goes down, and modifiers must also match at
	/// that moment.
	/// </summary>
	public bool ButtonDown(Button button)
	{
		int index = (int)button;
		var val = KeyButtonList [index];
		if (val != null) {
			KeyWithModifiers kwm = (KeyWithModifiers)val;
			return UnityEngine.Input.GetKeyDown (kwm.KeyCode) && kwm.IsRequiredModifiersPressed;
		} else {
			return false;
		}
	}

	/// <summary>
	/// GetKeyUp is true only on the release frame; if required modifiers were let go first, the
	/// release is not reported.
	/// </summary>
	public bool ButtonUp(Button button)
	{
		int index = (int)button;
		var val = KeyButtonList [index];
		if (val != null) {
			KeyWithModifiers kwm = (KeyWithModifiers)val;
			return UnityEngine.Input.GetKeyUp (kwm.KeyCode) && kwm.IsRequiredModifiersPressed;
		} else {
			return false;
		}
	}

	/// <summary>
	/// Checks the emote slot only, with no modifier test; non-emote buttons have empty slots and
	/// return false.
	/// </summary>
	public bool EmoteButtonDown(Button button)
	{
		int index = (int)button;
		var val = EmoteButtonList [index];
		if (val != null) {
			return UnityEngine.Input.GetKeyDown (((KeyWithModifiers)val).KeyCode);
		} else {
			return false;
		}
	}

	public bool EmoteButtonUp(Button button)
	{
		int index = (int)button;
		var val = EmoteButtonList [index];
		if (val != null) {
			return UnityEngine.Input.GetKeyUp (((KeyWithModifiers)val).KeyCode);
		} else {
			return false;
		}
	}

	public void Unbind(Button button)
	{
		if (log.IsDebugEnabled) {
			log.DebugFormat ("unbind button {0}", button);
		}
		KeyButtonList [(int)button] = null;
	}

	/// <summary>
	/// Gives the enum name with a "KeyCode." prefix, such as "KeyCode.Q", or "none" when unbound.
	/// </summary>
	public string BoundTo(Button button)
	{
		int index = (int)button;
		var val = KeyButtonList [index];
		if (val != null) {
			return string.Format ("KeyCode.{0}", System.Enum.GetName (typeof(UnityEngine.KeyCode), ((KeyWithModifiers)val).KeyCode));
		} else {
			return "none";
		}
	}

	/// <summary>
	/// Drops the "Alpha" prefix so Alpha1 becomes "1"; unbound buttons give an empty string.
	/// </summary>
	public string BoundToShortString(Button button)
	{
		int index = (int)button;
		var val = KeyButtonList [index];
		if (val != null) {
			var nonlocalized = string.Format ("{0}", System.Enum.GetName (typeof(UnityEngine.KeyCode), ((KeyWithModifiers)val).KeyCode));
			if (nonlocalized.StartsWith("Alpha")) {
				nonlocalized = nonlocalized.Substring("Alpha".Length);
			}
			return nonlocalized;
		} else {
			return "";
		}
	}

	/// <summary>
	/// Translation keys or literal symbols for keys whose enum names read poorly; keys not listed
	/// fall back to their enum name in KeyCodeToString.
	/// </summary>
	private System.Collections.Generic.Dictionary<UnityEngine.KeyCode, string> keyShortcuts = new System.Collections.Generic.Dictionary<UnityEngine.KeyCode, string>()
	{
		{ UnityEngine.KeyCode.Escape, "KEY_CODE.ESCAPE_SHORT" },
		{ UnityEngine.KeyCode.LeftShift, "KEY_CODE.LEFT_SHIFT_SHORT" },
		{ UnityEngine.KeyCode.RightShift, "KEY_CODE.RIGHT_SHIFT_SHORT" },
		{ UnityEngine.KeyCode.LeftAlt, "KEY_CODE.ALT_SHORT" },
		{ UnityEngine.KeyCode.RightAlt, "KEY_CODE.ALT_GR_SHORT" },
		{ UnityEngine.KeyCode.LeftControl, "KEY_CODE.LEFT_CONTROL_SHORT" },
		{ UnityEngine.KeyCode.RightControl, "KEY_CODE.RIGHT_CONTROL_SHORT" },
		{ UnityEngine.KeyCode.Space, "KEY_CODE.SPACE_SHORT" },
		{ UnityEngine.KeyCode.Tab, "KEY_CODE.TABULATOR_SHORT" },
		{ UnityEngine.KeyCode.Mouse0, "KEY_CODE.LEFT_MOUSE_BUTTON_SHORT" },
		{ UnityEngine.KeyCode.Mouse1, "KEY_CODE.RIGHT_MOUSE_BUTTON_SHORT" },
		{ UnityEngine.KeyCode.Mouse2, "KEY_CODE.MIDDLE_MOUSE_BUTTON_SHORT" },
		{ UnityEngine.KeyCode.Alpha0, "0" },
		{ UnityEngine.KeyCode.Alpha1, "1" },
		{ UnityEngine.KeyCode.Alpha2, "2" },
		{ UnityEngine.KeyCode.Alpha3, "3" },
		{ UnityEngine.KeyCode.Alpha4, "4" },
		{ UnityEngine.KeyCode.Alpha5, "5" },
		{ UnityEngine.KeyCode.Alpha6, "6" },
		{ UnityEngine.KeyCode.Alpha7, "7" },
		{ UnityEngine.KeyCode.Alpha8, "8" },
		{ UnityEngine.KeyCode.Alpha9, "9" },
		{ UnityEngine.KeyCode.UpArrow, "KEY_CODE.UP_SHORT" },
		{ UnityEngine.KeyCode.DownArrow, "KEY_CODE.DOWN_SHORT" },
		{ UnityEngine.KeyCode.LeftArrow, "KEY_CODE.LEFT_SHORT" },
		{ UnityEngine.KeyCode.RightArrow, "KEY_CODE.RIGHT_SHORT" },
		{ UnityEngine.KeyCode.Minus, "-" },
		{ UnityEngine.KeyCode.KeypadMinus, "-" },
		{ UnityEngine.KeyCode.Plus, "+" },
		{ UnityEngine.KeyCode.KeypadPlus, "+" },
		{ UnityEngine.KeyCode.Equals, "=" },
		{ UnityEngine.KeyCode.PageUp, "KEY_CODE.PAGE_UP_SHORT" },
		{ UnityEngine.KeyCode.PageDown, "KEY_CODE.PAGE_DOWN_SHORT" },
		{ UnityEngine.KeyCode.LeftCommand, "KEY_CODE.LEFT_WINDOW_SHORT" },
		{ UnityEngine.KeyCode.Insert, "KEY_CODE.INSERT" },
		{ UnityEngine.KeyCode.Delete, "KEY_CODE.DELETE" },
		{ UnityEngine.KeyCode.Backspace, "KEY_CODE.RETURN" },
		{ UnityEngine.KeyCode.Return, "KEY_CODE.ENTER" },
		{ UnityEngine.KeyCode.Comma, "," },
		{ UnityEngine.KeyCode.Period, "." },
		{ UnityEngine.KeyCode.Semicolon, ";" },
		{ UnityEngine.KeyCode.Quote, "´" },
		{ UnityEngine.KeyCode.BackQuote, "`" },
		{ UnityEngine.KeyCode.Slash, "/" },
		{ UnityEngine.KeyCode.Backslash, "\\" },
		{ UnityEngine.KeyCode.LeftBracket, "[" },
		{ UnityEngine.KeyCode.RightBracket, "]" },
	};

	public string KeyCodeToString(UnityEngine.KeyCode key)
	{
		if (keyShortcuts.ContainsKey(key))
		{
			// Literal entries such as "1" or "+" also pass through the translator.
			return TalGameCommon.Utils.Tr.__(keyShortcuts[key]);
		}
		else
		{
			return key.ToString();
		}
	}

	/* Defaults to original keycode when button has no mapping */
	public string ButtonToString(Button button)
	{
		// Reads the saved config and defaults, not the live binding list, so the label can differ
		// from what is bound until a rebind.
		return KeyCodeToString(GetKeyCodeFromConfig(button));
	}

	// how long has the input manager received no user input
	public float timeOfLastInput=0;
	/// <summary>
	/// Uses real time since startup, so the value keeps growing while the game's time scale is
	/// paused.
	/// </summary>
	public float TimeSinceLastInput
	{
		get
		{
			return UnityEngine.Time.realtimeSinceStartup - timeOfLastInput;
		}
	}

	/// <summary>
	/// Called at startup and on every detected press, hold, release and emote toggle.
	/// </summary>
	private void NotifyInputTime()
	{
		timeOfLastInput = UnityEngine.Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Sound names sent with the "audio.play_sound" broadcast when typing into an input field
	/// outside or inside chat.
	/// </summary>
	public string SoundInputKeyboard;
	public string SoundChatKeyboard;
}
