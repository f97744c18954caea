/*
 * Turns player input into movement, look and skill-cast requests for the game server, driven by a
 * small state machine held in mode. InputManager's static button down, hold and up events,
 * subscribed while enabled, pick, aim, confirm or cancel a skill slot through GotoStillTriggered
 * and GotoNop. The Action methods send cast start, cancel and toggle requests via InGameState. The
 * public Notify methods report server-side cast start, finish, cancel and death, moving mode to
 * CASTING or back to NOP. Each Update refreshes the shared currentInputData that GetInput returns,
 * redraws the target preview from mode and targetPreviewSkillNr, and recomputes the hold-event
 * throttle.
 */
using UnityEngine;
using System.Collections.Generic;
using log4net;
using PrilaRia;
using TalGameCommon;
using TalGameCommon.Data;
using TalGameCommon.Data.Skill;
using InputModeDefaultType = TalGameCommon.Data.SkillDefinition.InputModeDefaultType;

/**
 * Based on received input, generates / sends player input.
 *
 * The standard schema of how to send input is to "cast a skill".
 * Therefore this components mainly uses skill information for input
 * mapping.
 *
 * The InputReader operates a simple state cycle which reacts on button
 * presses & releases and allows to trigger a skill in different modes,
 * which are called "input modes".
 *
 * Input modes are:
 * <ul>
 * <li>Aim on hold: User holds the button.</li>
 * <li>Aim on down: User presses the button, moves the cursor to a sufficient
 *       position and releases the button / the cast is triggered immediately.</li>
 * </ul>
 *
 * Beside this, skills might be channeling spells. Channeled spells are started
 * and stopped on button press events.
 */
public class InputReader : UKUnitySingletonManuallyCreated<InputReader>
{
	/**
	 * State types
	 */
	public enum ModeType
	{
		/** Finished or idle */
		NOP, 
		/** Still casting */
		CASTING, 
		/** Waiting for interaction */
		AIM_ON_HOLD, 
		/** Waiting for confirmation */
		AIM_ON_DOWN
	}
	/// <summary>
	/// Only the button handlers, GotoStillTriggered, GotoNop and NotifyStartCast change this; any
	/// value other than NOP lets UpdateTargetPreview draw the preview.
	/// </summary>
	ModeType mode = ModeType.NOP;


	/**
	 * Input data reader delegate. The current input is read from here.
	 */
	public delegate InputData ReadInput();
	/// <summary>
	/// Assigned in Start to return currentInputData; GetInput calls whatever is assigned here, so
	/// replacing it changes the input source for every GetInput caller.
	/// </summary>
	public ReadInput ReadInputDelegate;


	/**
	 * Used to display the cursor position.
	 */
	public GameObject Cursor;


	/**
	 * Used to display skill targets.
	 */
	public TargetPreview TargetPreview;


	void Start()
	{
		this.ReadInputDelegate = this.GetInputFromKeyboardMouse;
	}


	/*
	 * Delegate
	 * 
	 */


	/**
	 * Use current input state.
	 */
	InputData currentInputData = new InputData();
	InputData GetInputFromKeyboardMouse()
	{
		return this.currentInputData;
	}
	

	public void ClearUserOverrideInputModes()
	{
		this.skillDefIdInputModeOverrideMap.Clear();
	}

	public void SetUserOverrideInputMode(int skillDefId, InputModeDefaultType? inputMode)
	{
		// A null mode removes the override, so the skill falls back to its definition's default.
		if(inputMode != null && inputMode.HasValue == true)
		{
			this.skillDefIdInputModeOverrideMap[skillDefId] = inputMode.Value;
		}
		else
		{
			this.skillDefIdInputModeOverrideMap.Remove(skillDefId);
		}
	}

	/// <summary>
	/// Priority is a mode forced for all skills, then the per-skill-definition override, then the
	/// definition's default; a slot with no definition counts as Hold.
	/// </summary>
	InputModeDefaultType GetInputModeByNr(int skillNr)
	{
		if(this.IsForceInputMode == true)
		{
			return this.ForceInputMode;
		}

		SkillDefinition skillDef = LocalSkillsHelper.GetSkillDefByNr(skillNr);

		if(skillDef != null)
		{
			InputModeDefaultType inputMode;
			if(this.skillDefIdInputModeOverrideMap.TryGetValue(skillDef.Id, out inputMode) == true)
			{
				return inputMode;
			}
			else
			{
				return skillDef.InputModeDefault;
			}
		}
		else
		{
			return InputModeDefaultType.Hold;
		}
	}

	public bool HasNotEnoughEnergyToCastByNr(int skillNr)
	{
		// When in-game casting is disabled or no locally controlled body exists this reports
		// false, so the energy check never blocks a press; only a valid slot with both a cast
		// status and a definition is compared.
		if(UKUnitySingletonManuallyCreated<InputMode>.Instance != null && UKUnitySingletonManuallyCreated<InputMode>.Instance.IsInGameCastEnabled == false)
		{
			return false;
		}
		if(UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null)
		{
			return false;
		}

		LocalControlled controlled = UKUnitySingletonManuallyCreated<LocalControlled>.Instance;
		if(controlled.GetBody() != null && controlled.GetBody().SkillBelt != null)
		{
			SkillBelt belt = controlled.GetBody().SkillBelt;
			if(belt.Skills != null && skillNr >= 0 && skillNr < belt.Skills.Count)
			{
				SkillCastStatus skill = belt.Skills[skillNr];
				SkillDefinition skillDefinition = LocalSkillsHelper.GetSkillDefByNr(skillNr);
				if(skillDefinition != null && skill != null)
				{
					// Cost depends on the points spent in the skill; e.g. with 30 energy and a
					// cost of 40 at those points the result is true, and a press on that slot in
					// NOP is ignored.
					return controlled.GetBody().Energy.ValueAbsolute < skillDefinition.EnergyCost.Get(skill.SkillPointsSpent);
				}
			}
		}

		return false;
	}

	public bool IsPossibleToCastByNr(int skillNr)
	{
		if(UKUnitySingletonManuallyCreated<InputMode>.Instance != null && UKUnitySingletonManuallyCreated<InputMode>.Instance.IsInGameCastEnabled == false)
		{
			return false;
		}
		if(UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null)
		{
			return false;
		}

		LocalControlled controlled = UKUnitySingletonManuallyCreated<LocalControlled>.Instance;
		// Reads the controlled body's per-slot canCasts flag; a missing list or an out-of-range
		// slot gives false.
		return controlled.canCasts != null && skillNr >= 0 && skillNr < controlled.canCasts.Count && controlled.canCasts[skillNr] == true;
	}

	/*
	 * Skill actions
	 * 
	 */

	int activeSkillNr = -1;

	/**
	 * Checks if cast is perferrably directed onto self.
	 */
	public bool IsCastingOntoSelf()
	{
		// True while the CAST_ONTO_SELF_MOD button is held; it is read live, unlike
		// wasCastedOntoSelf, which freezes it at the moment a cast is sent.
		return UKUnitySingletonManuallyCreated<InputManager>.Instance != null && UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonState(InputManager.Button.CAST_ONTO_SELF_MOD) == true;
	}

	/*
	 * Determine look position, which should be sent to server.
	 * 
	 */

	/** 
	 * Gets a look-at position, represented as a position in game world.
	 */ 
	Vector3 GetLookAt()
	{
		// The cursor object's world position becomes ViewAt, the point sent as a cast target.
		return this.Cursor.transform.position;
	}


	/*
	 * Helpers
	 * 
	 */

	void RefreshActiveSkillInUI()
	{
		// UI listeners receive -1 after GotoNop, meaning no slot is active.
		UKMessenger.Broadcast<int>("ui.skillslot.mark_active", this.activeSkillNr);
	}


	/*
	 * 
	 * API for InGameState
	 * 
	 */ 

	public InputData GetInput()
	{
		// By default this yields currentInputData as last filled by Update.
		return this.ReadInputDelegate();
	}

	public void NotifyDie()
	{
		this.GotoNop();
	}

	public void NotifyFinishCast()
	{
		this.GotoNop();
	}
	/// <summary>
	/// Common reset: it clears the preview slot and the forced window, leaves aiming or casting and
	/// tells the UI no slot is active; it sends nothing to the server.
	/// </summary>
	void GotoNop()
	{
		this.ActionHideTargetPreview();

		this.mode = ModeType.NOP;
		this.activeSkillNr = -1;

		this.RefreshActiveSkillInUI();
	}

	public void NotifyStartCast(int skillId, double castUntilTime)
	{
		// The server reports a skill id; it is mapped back to a belt slot, and an id with no slot
		// leaves the state untouched.
		int? skillNr = LocalSkillsHelper.GetNrBySkillId(skillId);
		if(skillNr != null && skillNr.HasValue == true)
		{
			this.activeSkillNr = skillNr.Value;
			
			this.RefreshActiveSkillInUI();

			this.ActionShowTargetPreview(skillNr.Value);
			
			// Set last, so from the next UpdateTargetPreview on the preview is drawn in CASTING
			// mode.
			this.mode = ModeType.CASTING;
		}
	}

	public void NotifyCancelCast(bool wasInterrupted)
	{
		// Cancel and interruption are handled alike; wasInterrupted is not consulted.
		this.GotoNop();
	}


	/*
	 * MonoBehaviour input state
	 * 
	 */
	bool wasCastedOntoSelf = false;

	public void Update()
	{
		// Input is read before the preview is drawn, so the preview targets this frame's ViewAt.
		this.UpdateKeyboardAndMouseInput();
		this.UpdateTargetPreview();

		// Throttle for hold events. With HoldSendTimeout 0.05 and hold events every frame at 60
		// fps, the hold handler acts only on a frame more than 0.05 s after its last send, roughly
		// every fourth frame. The hold handler sees the value computed here until the next Update.
		this.holdSendPossibleThisFrame = (Time.time - this.lastHoldSendTime) > this.HoldSendTimeout;
	}

	void UpdateKeyboardAndMouseInput()
	{
		InputManager inputManager = UKUnitySingletonManuallyCreated<InputManager>.Instance;
		InputMode inputMode = UKUnitySingletonManuallyCreated<InputMode>.Instance;

		if(inputManager != null && inputMode != null)
		{
			Vector2 dpad = inputManager.DPad(InputManager.Button.UP, InputManager.Button.LEFT, InputManager.Button.DOWN, InputManager.Button.RIGHT);
			// Movement is zeroed while in-game movement is disabled, whereas ViewAt keeps its last
			// value while looking is disabled.
			this.currentInputData.Movement = inputMode.IsInGameMoveEnabled == true ? dpad.SwizzleX0Y() : Vector3.zero;
			this.currentInputData.ViewAt = inputMode.IsInGameLookEnabled == true ? this.GetLookAt() : this.currentInputData.ViewAt;
		}
	}

	/// <summary>
	/// Time until which the preview is shown even in NOP; ActionShowTargetPreview sets it to now
	/// plus TargetPreviewForceTimeout and ActionHideTargetPreview sets it to 0.
	/// </summary>
	float targetPreviewForceUntilTime = 0;

	void UpdateTargetPreview()
	{
		SkillDefinition skillDef = LocalSkillsHelper.GetSkillDefByNr(this.targetPreviewSkillNr);
		SkillCastStatus skillCastStatus = LocalSkillsHelper.GetSkillCastStatusByNr(this.targetPreviewSkillNr);
		BodyState bodyState = LocalSkillsHelper.GetBodyState();

		bool showActiveSkill = this.mode != ModeType.NOP;
		// Example: a Hold skill cast from NOP returns to NOP at once, but with
		// TargetPreviewForceTimeout 0.1 its preview stays up for 0.1 s after
		// ActionShowTargetPreview.
		bool enforceShowActiveSkill = this.targetPreviewForceUntilTime >= Time.time;

		if (skillDef != null && skillCastStatus != null && bodyState != null && (showActiveSkill || enforceShowActiveSkill))
		{
			// Outside CASTING the preview shows whether the skill is still on cooldown at the
			// extrapolated local game time; CASTING overrides both modes.
			TargetPreview.TargetPreviewMode mode =
					skillCastStatus.CalculateRemainingCooldown(UKUnitySingletonManuallyCreated<Game>.Instance.GameTimeLocalExtrapolated) > 0 ?
					TargetPreview.TargetPreviewMode.AIMING_WHILE_ON_COOLDOWN :
					TargetPreview.TargetPreviewMode.AIMING;

            TargetPreview.TargetPreviewMode mode2 = this.mode == ModeType.CASTING ? TargetPreview.TargetPreviewMode.CASTING : mode;
            if (this.TargetPreview != null)
            {
                this.TargetPreview.SetSkillAndShow(
                    skillDef,
                    mode2,
                    skillCastStatus.SkillPointsSpent);
            }
            
            // While casting, the self-target choice frozen by ActionCastSkill is kept; otherwise
            // the modifier is read live, and self targets the body position instead of the cursor.
            bool isCastingSelf = this.mode == ModeType.CASTING ? this.wasCastedOntoSelf : this.IsCastingOntoSelf();
            if (this.TargetPreview != null)
            {
                this.TargetPreview.SetTarget(isCastingSelf == true ? bodyState.transform.position : this.GetInput().ViewAt, skillCastStatus.SkillPointsSpent);
            }
		}
		else
		{
            if (this.TargetPreview != null)
            {
                // Hiding also resets the target to the origin with zero points.
                this.TargetPreview.Hide();
                this.TargetPreview.SetTarget(Vector3.zero, 0);
            }
		}
	}

	void OnEnable()
	{
		// The events are static, so handlers are added on enable and removed on disable; these two
		// methods must stay paired or a disabled component keeps receiving button events.
		InputManager.EvOnButtonDown += this.InputManager_EvOnButtonDown;
		InputManager.EvOnButtonHold += this.InputManager_EvOnButtonHold;
		InputManager.EvOnButtonUp += this.InputManager_EvOnButtonUp;
	}

	void OnDisable()
	{
		InputManager.EvOnButtonDown -= this.InputManager_EvOnButtonDown;
		InputManager.EvOnButtonHold -= this.InputManager_EvOnButtonHold;
		InputManager.EvOnButtonUp -= this.InputManager_EvOnButtonUp;
	}

	/// <summary>
	/// Length in seconds of the forced preview window; see targetPreviewForceUntilTime.
	/// </summary>
	public float TargetPreviewForceTimeout = 0.1f;
	/// <summary>
	/// Minimum seconds between sends from the hold handler.
	/// </summary>
	public float HoldSendTimeout = 0.05f;


	/*
	 * Input mapping
	 * 
	 */

	/**
	 * Maps button and skill number.
	 */ 
	struct ButtonSkillMapping
	{
		public InputManager.Button Button;
		public int SkillNr;
	}

	/** 
	 * Bidirectional button to skill number mapping.
	 */ 
	ButtonSkillMapping[] buttonSkillMappings = new ButtonSkillMapping[]
	{
		new ButtonSkillMapping() { Button = InputManager.Button.SKILL_NUMBER_0_OR_ACK_CASTING, SkillNr = 0 },
		new ButtonSkillMapping() { Button = InputManager.Button.SKILL_NUMBER_1, SkillNr = 1 },
		new ButtonSkillMapping() { Button = InputManager.Button.SKILL_NUMBER_2, SkillNr = 2 },
		new ButtonSkillMapping() { Button = InputManager.Button.SKILL_NUMBER_3, SkillNr = 3 },
		new ButtonSkillMapping() { Button = InputManager.Button.SKILL_NUMBER_4, SkillNr = 4 },
		new ButtonSkillMapping() { Button = InputManager.Button.SKILL_NUMBER_5, SkillNr = 5 },
		new ButtonSkillMapping() { Button = InputManager.Button.SKILL_NUMBER_6, SkillNr = 6 },
		new ButtonSkillMapping() { Button = InputManager.Button.SKILL_NUMBER_7, SkillNr = 7 },
		new ButtonSkillMapping() { Button = InputManager.Button.SKILL_NUMBER_8, SkillNr = 8 },
		new ButtonSkillMapping() { Button = InputManager.Button.SKILL_NUMBER_9, SkillNr = 9 },
		new ButtonSkillMapping() { Button = InputManager.Button.SKILL_NUMBER_10, SkillNr = 10 },
		new ButtonSkillMapping() { Button = InputManager.Button.SKILL_NUMBER_11, SkillNr = 11 },
		new ButtonSkillMapping() { Button = InputManager.Button.SKILL_NUMBER_12, SkillNr = 12 }
	};

	/**
	 * Returns the mapped skill number for a given button. When nothing is mapped, null is returned.
	 */ 
	int ? GetSkillNrFromButton(InputManager.Button button)
	{
		// Linear search returning the first mapping for the button; the 13 entries map distinct
		// buttons to slots 0 to 12.
		if(this.buttonSkillMappings != null)
		{
			for(int i = 0; i < this.buttonSkillMappings.Length; i++)
			{
				if(this.buttonSkillMappings[i].Button == button)
				{
					return this.buttonSkillMappings[i].SkillNr;
				}
			}
		}

		return null;
	}


	/*
	 * Channeling
	 * 
	 */

	/**
	 * A toggle is ignored on hold event. This happens when a toggle button was already pressed.
	 */
	HashSet<int> ignoreHoldSkillDefIdSet = new HashSet<int>();

	/*
	 * Input modes
	 * 
	 */

	Dictionary<int, InputModeDefaultType> skillDefIdInputModeOverrideMap = new Dictionary<int, InputModeDefaultType>();

	/// <summary>
	/// When set, GetInputModeByNr returns ForceInputMode for every slot, ignoring per-skill
	/// overrides and defaults.
	/// </summary>
	public bool IsForceInputMode = false;
	public InputModeDefaultType ForceInputMode = InputModeDefaultType.Hold;


	/// <summary>
	/// Slot whose preview is drawn; -1 after ActionHideTargetPreview.
	/// </summary>
	int targetPreviewSkillNr = -1;
	/// <summary>
	/// Time.time of the last send from the hold handler.
	/// </summary>
	float lastHoldSendTime = 0;
	bool holdSendPossibleThisFrame = false;

	/// <summary>
	/// When set, any other slot's press during CASTING can end the current cast, not only skills
	/// flagged IsCancelingCasts.
	/// </summary>
	public bool IsCancelingCastsForced = false;

	void InputManager_EvOnButtonDown(InputManager.Button button)
	{
		// Presses over a UI element, while UI input is enabled or while in-game casting is
		// disabled are ignored; the hold and up handlers apply the same gates.
		if(UKUnitySingletonManuallyCreated<InputManager>.Instance != null && UKUnitySingletonManuallyCreated<InputManager>.Instance.IsAboveUIElement() == true)
		{
			return;
		}

		if(UKUnitySingletonManuallyCreated<InputMode>.Instance != null)
		{
			if(UKUnitySingletonManuallyCreated<InputMode>.Instance.IsUiEnabled == true || UKUnitySingletonManuallyCreated<InputMode>.Instance.IsInGameCastEnabled == false)
			{
				return;
			}
		}

		switch(this.mode)
		{
			// Aiming until release: another slot's button switches the aimed skill, the aimed
			// slot's own button does nothing, and cancel just drops the aim, since nothing has
			// been sent yet.
			case ModeType.AIM_ON_HOLD:
				{
					int? nr = GetSkillNrFromButton(button);

					if(nr != null && nr.HasValue == true)
					{
						if(nr.Value != this.activeSkillNr)
						{
							GotoStillTriggered(nr.Value);
						}
					}
					else
					{
						if(button == InputManager.Button.SKILL_CANCEL)
						{
							GotoNop();
						}
					}
				}
				break;
			case ModeType.AIM_ON_DOWN:
				{
					int? nr = GetSkillNrFromButton(button);

					if(nr != null && nr.HasValue == true)
					{
						// The slot-0 button also confirms whatever skill is aimed: e.g. while
						// aiming slot 3, pressing slot 0's button casts slot 3, not slot 0.
						if(nr.Value == this.activeSkillNr || button == InputManager.Button.SKILL_NUMBER_0_OR_ACK_CASTING)
						{
							SkillCastStatus skillCastStatus = LocalSkillsHelper.GetSkillCastStatusByNr(this.activeSkillNr);
							this.ActionShowTargetPreview(this.activeSkillNr);
							this.ActionCastSkill(skillCastStatus.Id);
							// Mode goes to NOP without GotoNop, so activeSkillNr and the preview
							// slot stay set until a Notify method or GotoNop resets them.
							this.mode = ModeType.NOP;
						}
						else
						{
							GotoStillTriggered(nr.Value);
						}
					}
					else
					{
						if(button == InputManager.Button.SKILL_CANCEL)
						{
							GotoNop();
						}
					}
				}
				break;
			case ModeType.CASTING:
				{
					int? nr = GetSkillNrFromButton(button);
					// Only a different slot can interrupt a running cast; pressing the casting
					// slot's own button falls through to the cancel check and does nothing.
					if(nr != null && nr.HasValue == true && this.activeSkillNr != nr.Value)
					{
						SkillDefinition endSkillDefinition = LocalSkillsHelper.GetSkillDefByNr(nr.Value);
						bool isEndingCast = (endSkillDefinition != null && endSkillDefinition.IsCancelingCasts) || this.IsCancelingCastsForced;


						// The new skill must end casts (or forcing must be on) and be off
						// cooldown; then the current cast is cancelled on the server and the new
						// slot is triggered.
						if(isEndingCast == true && !(LocalSkillsHelper.GetRemainingCooldownTimeByNr(nr.Value, UKUnitySingletonManuallyCreated<Game>.Instance.GameTimeLocalExtrapolated) > 0))
						{
							ActionCastCancel();
							
							this.GotoStillTriggered(nr.Value);
						}
					}
					else
					{
						if(button == InputManager.Button.SKILL_CANCEL)
						{
							this.ActionCastCancel();
							this.GotoNop();
						}
					}
				}
				break;
			case ModeType.NOP:
				{
					int? nr = GetSkillNrFromButton(button);

					// A slot press starts only if the energy check passes; cancel in NOP still
					// sends a cancel request for the active slot, with id 0 when that slot has no
					// cast status.
					if(nr != null && nr.HasValue == true && !HasNotEnoughEnergyToCastByNr(nr.Value))
					{
						GotoStillTriggered(nr.Value);
					}
					else
					{
						if(button == InputManager.Button.SKILL_CANCEL)
						{
							this.ActionCastCancel();
							this.GotoNop();
						}
					}
				}
				break;
		}
	}

	void InputManager_EvOnButtonHold(InputManager.Button button)
	{
		// Throttled by holdSendPossibleThisFrame from Update, then gated like button down.
		if(this.holdSendPossibleThisFrame == false)
		{
			return;
		}

		if(UKUnitySingletonManuallyCreated<InputManager>.Instance != null && UKUnitySingletonManuallyCreated<InputManager>.Instance.IsAboveUIElement() == true)
		{
			return;
		}

		if(UKUnitySingletonManuallyCreated<InputMode>.Instance != null)
		{
			if(UKUnitySingletonManuallyCreated<InputMode>.Instance.IsUiEnabled == true || UKUnitySingletonManuallyCreated<InputMode>.Instance.IsInGameCastEnabled == false)
			{
				return;
			}
		}
		
		// Holding only acts from NOP, for Hold-mode skills whose definition id is not in
		// ignoreHoldSkillDefIdSet, i.e. not just toggled as a channel.
		if(this.mode == ModeType.NOP)
		{
			int? nr = GetSkillNrFromButton(button);

			if(nr != null && nr.HasValue == true)
			{
				SkillDefinition skillDefinition = LocalSkillsHelper.GetSkillDefByNr(nr.Value);

				if(skillDefinition != null)
				{
					if(skillDefinition != null && this.ignoreHoldSkillDefIdSet.Contains(skillDefinition.Id) == false)
					{
						if(this.GetInputModeByNr(nr.Value) == InputModeDefaultType.Hold)
						{
							/* If the same button was just clicked, the skill will be already casting which means
							 * IsPossibleToCast will return false. In this case we want to cast the skill not
							 * pre-display it, so we start the skill instead of prepare it. */
							if(this.IsPossibleToCastByNr(nr.Value) == true)
							{
								this.GotoStillTriggered(nr.Value);
							}
							else
							{
								this.ActionCastSkill(skillDefinition.Id);
							}

							// Restarts the throttle window after either path has sent or
							// triggered.
							this.lastHoldSendTime = Time.time;
						}
					}
				}
			}
		}
	}

	void InputManager_EvOnButtonUp(InputManager.Button button)
	{
		if(UKUnitySingletonManuallyCreated<InputManager>.Instance != null && UKUnitySingletonManuallyCreated<InputManager>.Instance.IsAboveUIElement() == true)
		{
			return;
		}

		if(UKUnitySingletonManuallyCreated<InputMode>.Instance != null)
		{
			if(UKUnitySingletonManuallyCreated<InputMode>.Instance.IsUiEnabled == true || UKUnitySingletonManuallyCreated<InputMode>.Instance.IsInGameCastEnabled == false)
			{
				return;
			}
		}

		int? nr = GetSkillNrFromButton(button);
		SkillDefinition skillDef = null;
		
		if(nr != null && nr.HasValue == true)
		{
			skillDef = LocalSkillsHelper.GetSkillDefByNr(nr.Value);
		}
			
		if(skillDef != null)
		{
			// Releasing a slot's button re-enables hold handling for its skill in every mode.
			this.ignoreHoldSkillDefIdSet.Remove(skillDef.Id);
		}
		
		// In AIM_ON_HOLD, releasing the aimed slot's own button is what sends the cast; releasing
		// other buttons changes nothing here.
		if (mode == ModeType.AIM_ON_HOLD && nr != null && nr.HasValue == true && nr.Value == this.activeSkillNr)
		{
			this.ActionShowTargetPreview(this.activeSkillNr);
			this.ActionCastSkill(skillDef.Id);
			mode = ModeType.NOP;
		}
	}

	/// <summary>
	/// Entry point for starting a slot. A channeling skill is toggled without changing mode;
	/// otherwise the input mode decides. Release aims until button up (AIM_ON_HOLD), Toggle aims
	/// until a confirming press (AIM_ON_DOWN), and Hold or any other value casts at once and
	/// returns to NOP. A slot without a definition is ignored.
	/// </summary>
	void GotoStillTriggered(int skillNr)
	{
		SkillDefinition skillDef = LocalSkillsHelper.GetSkillDefByNr(skillNr);
		if (skillDef == null)
		{
			return;
		}

		if (LocalSkillsHelper.IsChannelingByNr(skillNr))
		{
			this.ActionCastToggle(skillDef.Id);
			return;
		}

		InputModeDefaultType inputMode = this.GetInputModeByNr(skillNr);


		if (inputMode == InputModeDefaultType.Release)
		{
			this.activeSkillNr = skillNr;
			this.RefreshActiveSkillInUI();

			this.ActionShowTargetPreview(skillNr);

			this.mode = ModeType.AIM_ON_HOLD;
		}
		else if (inputMode == InputModeDefaultType.Toggle)
		{
			this.activeSkillNr = skillNr;
			this.RefreshActiveSkillInUI();

			this.ActionShowTargetPreview(skillNr);

			this.mode = ModeType.AIM_ON_DOWN;
		}
		else
		{
			this.activeSkillNr = skillNr;
			this.RefreshActiveSkillInUI();

			this.ActionShowTargetPreview(skillNr);

			this.ActionCastSkill(skillDef.Id);

			this.mode = ModeType.NOP;
		}
	}

	/*
	 * 
	 * 
	 */

	void ActionCastSkill(int skillDefId)
	{
		// The self flag is stored so that the preview during CASTING keeps the target used by this
		// request.
		this.wasCastedOntoSelf = this.IsCastingOntoSelf();

		// Target info carries the cursor point converted to game coordinates and the nearest
		// raycast entity id (0 when none), stamped with the current relative game ticks.
		InGameState.Instance.SendRequestCastStart(
			UKUnitySingletonManuallyCreated<Game>.Instance,
			skillDefId,
			UKUnitySingletonManuallyCreated<GameTime>.Instance.RelativeTicks,
			new SkillTargetInfo()
			{
				IsSelf = this.wasCastedOntoSelf,
				Position = this.currentInputData.ViewAt.UnityToInGame(),
				UniqueEntityId = this.GetNearestEntityId()
			});
	}

	void ActionCastCancel()
	{
		SkillCastStatus skillCastStatus = LocalSkillsHelper.GetSkillCastStatusByNr(this.activeSkillNr);
		// Falls back to id 0 when the active slot has no cast status.
		InGameState.Instance.SendRequestCastCancel(UKUnitySingletonManuallyCreated<Game>.Instance, skillCastStatus?.Id ?? 0);
    }

	void ActionShowTargetPreview(int skillNr)
	{
		this.targetPreviewSkillNr = skillNr;
		this.targetPreviewForceUntilTime = Time.time + this.TargetPreviewForceTimeout;
	}

	void ActionHideTargetPreview()
	{
		this.targetPreviewSkillNr = -1;
		this.targetPreviewForceUntilTime = 0;
	}

	void ActionCastToggle(int skillDefId)
	{
		// Marks the skill so held-button events do not re-toggle it until its button is released.
		this.ignoreHoldSkillDefIdSet.Add(skillDefId);
		InGameState.Instance.SendRequestCastToggle(UKUnitySingletonManuallyCreated<Game>.Instance, skillDefId);
	}

	/**
	 * True if the local controlled body exists and is a spectator; else false.
	 */
	public bool ConditionIsSpectator()
	{
		BodyState body = UKUnitySingletonManuallyCreated<LocalControlled>.Instance != null ? UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBodyState() : null;
		return body != null && body.IsSpectator == true;
	}

	public bool IsCastingAMovementBlockingSkill
	{
		get
		{
			// True only while CASTING a skill whose definition forbids running during the cast.
			if(this.mode == ModeType.CASTING)
			{
				SkillDefinition skillDef = LocalSkillsHelper.GetSkillDefByNr(this.activeSkillNr);

				if(skillDef != null)
				{
					return skillDef.CanRunDuringCast == false;
				}
			}

			return false;
		}
	}

	int GetNearestEntityId()
	{
		int nearestEntityId = 0;

		// Yields 0 when the raycaster singleton or its nearest entity is missing.
		if(UKUnitySingletonManuallyCreated<RaycastToEntity>.Instance != null && UKUnitySingletonManuallyCreated<RaycastToEntity>.Instance.UnfilteredNearestEntityInfo)
		{
			nearestEntityId = UKUnitySingletonManuallyCreated<RaycastToEntity>.Instance.UnfilteredNearestEntityInfo.EntityId;
		}

		return nearestEntityId;
	}

	private static readonly ILog log = LogManager.GetLogger(typeof(InputReader));
}
