/*
 * Keeps the main menu's buttons and labels in step with the game interface. Update polls
 * GameInterface each frame and caches whether each panel is open. It swaps a button between the
 * normal and active color blocks only when that button's cached state changes or the UI mode
 * flips. RefreshHotkeys runs at Start and writes each label as translated text combined with the
 * key that InputManager binds to that panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UnityUIMenu : MonoBehaviour
{
	public UnityUIGameInterface GameInterface;

	/// <summary>
	/// ColorBlock is a struct, so each button keeps its own copy once assigned; changing these
	/// fields later only reaches buttons that are assigned again.
	/// </summary>
	[Header("Button Colors")]
	public ColorBlock ButtonColors;
	[Header("Active Button Colors")]
	public ColorBlock ButtonColorsActive;

	/// <summary>
	/// Alpha of the normal color in game mode and in UI mode.
	/// </summary>
	public float GameModeAlpha = 0.75f;
	public float UIModeAlpha = 1.0f;

	[Header("Images")]
	public Image Inventory;
	public Image Party;
	public Image Skills;
	public Image Character;
	public Image Respect;
	public Image Judgement;
	public Image Clan;
	public Image Opportunity;
	public Image Worldmap;
	public Image EventSchedule;
	public Image Statistics;
	public Image Mod;
	public Image Close;

	[Header("Texts")]
	public TextMeshProUGUI InventoryText;
	public TextMeshProUGUI PartyText;
	public TextMeshProUGUI SkillsText;
	public TextMeshProUGUI CharacterText;
	public TextMeshProUGUI RespectText;
	public TextMeshProUGUI JudgementText;
	public TextMeshProUGUI ClanText;
	public TextMeshProUGUI OpportunityText;
	public TextMeshProUGUI WorldmapText;
	public TextMeshProUGUI EventScheduleText;
	public TextMeshProUGUI StatisticsText;
	public TextMeshProUGUI ModText;
	public TextMeshProUGUI CloseText;

	[Header("Buttons")]
	public Button InventoryButton;
	public Button PartyButton;
	public Button SkillsButton;
	public Button CharacterButton;
	public Button RespectButton;
	public Button JudgementButton;
	public Button ClanButton;
	public Button OpportunityButton;
	public Button WorldmapButton;
	public Button EventScheduleButton;
	public Button StatisticsButton;
	public Button ModButton;
	public Button CloseButton;

	[Header("Lang")]
	public string LangInventory;
	public string LangParty;
	public string LangAbilities;
	public string LangCharacter;
	public string LangRespect;
	public string LangValleyDefence;
	public string LangClan;
	public string LangOpportunities;
	public string LangLeaderboards;
	public string LangWorldMap;
	public string LangEventschedule;
	public string LangMods;
	public string LangLogOut;
	public string LangCloseMenu;

	/// <summary>
	/// Cached open states, all starting true. On the first frame a button is assigned a color block
	/// only if its panel is closed or the UI mode differs from its starting value.
	/// </summary>
	private bool isExitMenu = true;
	private bool isInventory = true;
	private bool isParty = true;
	private bool isSkills = true;
	private bool isCharacter = true;
	private bool isRespect = true;
	private bool isJudgement = true;
	private bool isClan = true;
	private bool isOpportunity = true;
	private bool isWorldmap = true;
	private bool isEventSchedule = true;
	private bool isStatistics = true;
	/// <summary>
	/// Set from outside: unlike the other flags it is not read from GameInterface. lastMod tracks
	/// the value last applied to ModButton.
	/// </summary>
	public bool isMod = true;
	private bool lastMod = true;
	private bool isUIMode = true;
	/// <summary>
	/// Set for one frame when the UI mode changes, forcing every button to take the re-tinted color
	/// block.
	/// </summary>
	private bool isUIModeToggled = false;

	void Start () {
		RefreshHotkeys();
	}

	void Update ()
	{
		// Only the normal color's alpha follows the mode, and ButtonColorsActive is used as
		// configured. Example: entering game mode with GameModeAlpha 0.75 makes the normal color
		// 75% opaque.
		if (isUIMode != GameInterface.Global.IsUiModeActive) {
			isUIMode = GameInterface.Global.IsUiModeActive;
			ButtonColors.normalColor = new Color(ButtonColors.normalColor.r, ButtonColors.normalColor.g, ButtonColors.normalColor.b, (isUIMode ? UIModeAlpha : GameModeAlpha));
			isUIModeToggled = true;
		}

		// Each check reads the interface state once to compare and again to cache it, then applies
		// the active block when the panel is open.
		if (isUIModeToggled || (isExitMenu != GameInterface.IsExitMenuOpen())) {
			isExitMenu = GameInterface.IsExitMenuOpen();
			CloseButton.colors = (isExitMenu ? ButtonColorsActive : ButtonColors);
		}
		if (isUIModeToggled || (isInventory != GameInterface.IsInventoryOpen())) {
			isInventory = GameInterface.IsInventoryOpen();
			InventoryButton.colors = (isInventory ? ButtonColorsActive : ButtonColors);
		}
		if (isUIModeToggled || (isParty != GameInterface.IsPartyOpen())) {
			isParty = GameInterface.IsPartyOpen();
			PartyButton.colors = (isParty ? ButtonColorsActive : ButtonColors);
		}
		if (isUIModeToggled || (isSkills != GameInterface.IsSkillsOpen())) {
			isSkills = GameInterface.IsSkillsOpen();
			SkillsButton.colors = (isSkills ? ButtonColorsActive : ButtonColors);
		}
		if (isUIModeToggled || (isRespect != GameInterface.IsRespectOpen())) {
			isRespect = GameInterface.IsRespectOpen();
			RespectButton.colors = (isRespect ? ButtonColorsActive : ButtonColors);
		}
		if (isUIModeToggled || (isJudgement != GameInterface.IsJudgementOpen())) {
			isJudgement = GameInterface.IsJudgementOpen();
			JudgementButton.colors = (isJudgement ? ButtonColorsActive : ButtonColors);
		}
		if (isUIModeToggled || (isCharacter != GameInterface.IsCharacterOpen())) {
			isCharacter = GameInterface.IsCharacterOpen();
			CharacterButton.colors = (isCharacter ? ButtonColorsActive : ButtonColors);
		}
		if (isUIModeToggled || (isClan != GameInterface.IsClanOpen())) {
			isClan = GameInterface.IsClanOpen();
			ClanButton.colors = (isClan ? ButtonColorsActive : ButtonColors);
		}
		if (isUIModeToggled || (isOpportunity != GameInterface.IsOpportunityOpen())) {
			isOpportunity = GameInterface.IsOpportunityOpen();
			OpportunityButton.colors = (isOpportunity ? ButtonColorsActive : ButtonColors);
		}
		if (isUIModeToggled || (isWorldmap != GameInterface.IsWorldmapOpen())) {
			isWorldmap = GameInterface.IsWorldmapOpen();
			WorldmapButton.colors = (isWorldmap ? ButtonColorsActive : ButtonColors);
		}
		if (isUIModeToggled || (isEventSchedule != GameInterface.IsEventScheduleOpen())) {
			isEventSchedule = GameInterface.IsEventScheduleOpen();
			EventScheduleButton.colors = (isEventSchedule ? ButtonColorsActive : ButtonColors);
		}
		if (isUIModeToggled || (isStatistics != GameInterface.IsStatisticsOpen())) {
			isStatistics = GameInterface.IsStatisticsOpen();
			StatisticsButton.colors = (isStatistics ? ButtonColorsActive : ButtonColors);
		}
		if (isUIModeToggled || (lastMod != isMod))
		{
			lastMod = isMod;
			ModButton.colors = (isMod ? ButtonColorsActive : ButtonColors);
		}
		// Cleared last, so every button above sees the toggle in the same frame.
		isUIModeToggled = false;
	}

	public void RefreshHotkeys ()
	{
		// Without the input manager no labels are written, and they keep their current text.
		if (UKUnitySingletonManuallyCreated<InputManager>.Instance == null)
		{
			return;
		}
		// Each label is built by UnityUIHelper.SetTextFormat from the translation of its Lang
		// string and the display name of the matching key.
		UnityUIHelper.SetTextFormat(InventoryText, TalGameCommon.Utils.Tr._(LangInventory), UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonToString(InputManager.Button.OPEN_INVENTORY));
		UnityUIHelper.SetTextFormat(PartyText, TalGameCommon.Utils.Tr._(LangParty), UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonToString(InputManager.Button.OPEN_PARTY));
		UnityUIHelper.SetTextFormat(SkillsText, TalGameCommon.Utils.Tr._(LangAbilities), UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonToString(InputManager.Button.OPEN_SKILLS));
		UnityUIHelper.SetTextFormat(CharacterText, TalGameCommon.Utils.Tr._(LangCharacter), UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonToString(InputManager.Button.OPEN_STATS));
		UnityUIHelper.SetTextFormat(RespectText, TalGameCommon.Utils.Tr._(LangRespect), UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonToString(InputManager.Button.OPEN_RESPECT));
		UnityUIHelper.SetTextFormat(JudgementText, TalGameCommon.Utils.Tr._(LangValleyDefence), UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonToString(InputManager.Button.OPEN_JUDGEMENT));
		UnityUIHelper.SetTextFormat(ClanText, TalGameCommon.Utils.Tr._(LangClan), UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonToString(InputManager.Button.OPEN_CLAN));
		UnityUIHelper.SetTextFormat(OpportunityText, TalGameCommon.Utils.Tr._(LangOpportunities), UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonToString(InputManager.Button.OPEN_OPPORTUNITY));
		UnityUIHelper.SetTextFormat(StatisticsText, TalGameCommon.Utils.Tr._(LangLeaderboards), UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonToString(InputManager.Button.OPEN_STATISTICS));
		UnityUIHelper.SetTextFormat(WorldmapText, TalGameCommon.Utils.Tr._(LangWorldMap), UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonToString(InputManager.Button.OPEN_WORLDMAP));
		UnityUIHelper.SetTextFormat(EventScheduleText, TalGameCommon.Utils.Tr._(LangEventschedule), UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonToString(InputManager.Button.OPEN_EVENTSCHEDULE));
		// The mods label has no bound key, so only its translated text is passed.
		UnityUIHelper.SetTextFormat(ModText, TalGameCommon.Utils.Tr._(LangMods));
		// The close label shows the key bound to toggling input mode.
		UnityUIHelper.SetTextFormat(CloseText, TalGameCommon.Utils.Tr._(LangCloseMenu), UKUnitySingletonManuallyCreated<InputManager>.Instance.ButtonToString(InputManager.Button.TOGGLE_INPUT_MODE));
	}
}
