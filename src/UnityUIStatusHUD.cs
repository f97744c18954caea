/*
 * Drives one character's floating status display. Once a target carrying UnityUIDataCharacter is
 * set, Update reads the values from DataCharacter each frame and toggles the rank labels, the
 * friendly, clan and called markers, the hearts, and the health, energy and determination bars.
 * When targetObject changes, Update points the four UnityUIStatusBar children at it and copies in
 * the source names. Name color is recomputed only when type, KO state, clan name or alliance
 * changes. LateUpdate then pins the title above fixTargetObject and the bars below it, using the
 * bar flags Update computed earlier in the same frame.
 */
using TalGameCommon.Data;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using TalGameCommon.Data.Core;

public class UnityUIStatusHUD : UKMonoBehaviour
{
	//grab all the important remote data and bring it home
	public UnityUIDataCharacter DataCharacter;

	public UnityUIEffectBar EffectBar;

	//target data
	public GameObject targetObject;
	/// <summary>
	/// Last targetObject wired into the bars; comparing against it limits the rewiring in Update to
	/// frames where the target actually changes.
	/// </summary>
	GameObject lastTargetObject;

	public string componentName;
	public string clanSource;
	public string nameSource;
	public string nameColorSource;
	public string rankSource;
	public string healthSource;
	public string healthMaxSource;
	public string healthRegSource;
	public string energySource;
	public string energyMaxSource;
	public string energyRegSource;
	public string detSource;
	public string detMaxSource;
	public string detRegSource;

	public GameObject fixTargetObject;

	public Color nameColor = new Color(1f, 1f, 1f, 1f);
	/// <summary>
	/// Last seen type, alliance, KO flag and clan name; name color and clan text are reapplied only
	/// when one of these differs from the current DataCharacter values.
	/// </summary>
	UnityUIDataCharacter.DataCharacterType lastType = UnityUIDataCharacter.DataCharacterType.Self;
	UnityUIDataCharacter.DataCharacterAlliance lastAlliance = UnityUIDataCharacter.DataCharacterAlliance.None;
	bool lastKO = false;
	string lastClanName = "";
	public float WorldOffsetHead = 2.5f;
	public float WorldOffsetFeet = -0.5f;

	public Color SelfColor = new Color(1f, 1f, 1f, 1f);
	public Color PartyColor = new Color(0f, 0.5f, 1f, 1f);
	public Color ClanColor = new Color(0.3f, 0.6f, 1f, 1f);
	public Color OtherColor = new Color(1f, 0.6f, 0.3f, 1f);
	public Color MobColor = new Color(1f, 0f, 0f, 1f);
	public Color DeathColor = new Color(1f, 1f, 1f, 0.5f);
	public Color AllianceFriendColor = new Color(1f, 1f, 1f, 0.5f);
	public Color AllianceEnemyColor = new Color(1f, 1f, 1f, 0.5f);

	/// <summary>
	/// Health fraction thresholds: above HealthDamaged shows the normal color, above HealthCritical
	/// shows the damaged color, anything lower shows the critical color.
	/// </summary>
	public float HealthDamaged = 0.5f;
	public float HealthCritical = 0.25f;
	public Color HealthColorNormal = Color.green;
	public Color HealthColorDamaged = Color.yellow;
	public Color HealthColorCritical = Color.red;
	public Color HealthColorDead = Color.white;

	private UnityUIDataCharacter targetData;

	public Transform StatusTitle;
	public Transform StatusBar;
	public GameObject StatusSkill;

	public TextMeshProUGUI nameUI;
	public TextMeshProUGUI clanUI;
	public TextMeshProUGUI friendlyUI;
	public TextMeshProUGUI searchClanUI;
	public GameObject clanEnemy;
	public GameObject clanFriend;

	public UnityUIStatusBar healthUI;
	public UnityUIStatusBar energyUI;
	public UnityUIStatusBar detUI;
	public UnityUIStatusBar detImmunityUI;

	public Image healthBar;
	public Image HealthImage;
	public Image HealthBackground;
	public GameObject HealthArrowsLeft;
	public GameObject HealthArrowsRight;
	public GameObject CalledIcon;
	public RectTransform CalledIconImage;
	public UnityUISkillButton SkillChargeUI;

	public GameObject HeartsUI;
	public Image[] HeartArrayUI;
	public Image HeartPlusUI;
	/// <summary>
	/// -1 never equals a real lives count, so the first frame with limited lives always paints the
	/// hearts.
	/// </summary>
	int lastLiveLeft = -1;

	public Sprite HeartFull;
	public Sprite HeartEmpty;

	CanvasGroup skillChargeCanvas;

	/// <summary>
	/// Replaced in Start by the time of FadeOut's last key, so the fade length follows the curve.
	/// </summary>
	float fadeOutTimeMax = 1.0f;
	public AnimationCurve FadeOut;

	public GameObject HealthBar;
	public GameObject EnergyBar;
	public GameObject DeterminationBar;

	public GameObject RankAPPText;
	public GameObject RankAPText;
	public GameObject RankAText;
	public GameObject RankBText;
	public GameObject RankCText;

	private Vector3 targetPosition;
	private Vector3 targetHeadPosition;

	public AnimationCurve targetMovement;
	public float targetMovementStrength = 8f;
	float fadeOutTime;
	float timer;

	public bool IsPixelPerfect;

	/// <summary>
	/// The energy bar appears below this fraction of EnergyMax, and the determination bar appears
	/// above 1 minus this value.
	/// </summary>
	public float ShowOnPercentage = 0.95f;
	bool healthDown;
	bool energyDown;
	bool determinationDown;

	private void Start()
	{
		skillChargeCanvas = SkillChargeUI.GetComponent<CanvasGroup>();
		// Indexes the last key, so FadeOut must have at least one key or this throws.
		fadeOutTimeMax = FadeOut.keys[FadeOut.length - 1].time;

		OnRestart();
	}

	private void OnRestart()
	{
		// Starting at the end of the fade means no fade plays until a cast resets the time to
		// zero.
		fadeOutTime = fadeOutTimeMax;
	}

	void Update()
	{
		// Unity's GameObject truth test is false for both null and destroyed objects, so a
		// destroyed target is never wired in.
		if (targetObject && targetObject != lastTargetObject)
		{
			lastTargetObject = targetObject;
			targetData = targetObject.GetComponent<UnityUIDataCharacter>();

			healthUI.targetObject = targetObject;

			healthUI.componentName = componentName;
			healthUI.valueSource = healthSource;
			healthUI.valueMaxSource = healthMaxSource;
			healthUI.arrowSource = healthRegSource;

			energyUI.targetObject = targetObject;
			energyUI.componentName = componentName;
			energyUI.valueSource = energySource;
			energyUI.valueMaxSource = energyMaxSource;
			energyUI.arrowSource = energyRegSource;

			detUI.targetObject = targetObject;
			detUI.componentName = componentName;
			detUI.valueSource = detSource;
			detUI.valueMaxSource = detMaxSource;
			detUI.arrowSource = detRegSource;

			detImmunityUI.targetObject = targetObject;
			detImmunityUI.componentName = componentName;
			// The immunity bar reads fixed member names rather than configurable sources.
			detImmunityUI.valueSource = "DetImmunity";
			detImmunityUI.valueMaxSource = "DetImmunityMax";
			detImmunityUI.arrowSource = "DetImmunityReg";

			UnityUIHelper.SetText(nameUI, DataCharacter.Name);
			UnityUIHelper.SetText(clanUI, DataCharacter.ClanName);
		}

		// Until a target with UnityUIDataCharacter has been wired in, nothing below runs,
		// including the skill fade.
		if (targetData == null)
		{
			return;
		}
		if (DataCharacter == null)
		{
			return;
		}
		// Each rank label is shown only for its matching rank, and any label left unassigned is
		// skipped.
		var r = DataCharacter.Rank;
		if (RankAPPText != null)
		{
			RankAPPText.SetActive(r == ACRank.RankType.APlusPlus);
		}
		if (RankAPText != null)
		{
			RankAPText.SetActive(r == ACRank.RankType.APlus);
		}
		if (RankAText != null)
		{
			RankAText.SetActive(r == ACRank.RankType.A);
		}
		if (RankBText != null)
		{
			RankBText.SetActive(r == ACRank.RankType.B);
		}
		if (RankCText != null)
		{
			RankCText.SetActive(r == ACRank.RankType.C);
		}

		// Example: Health 80 and HealthMax 200 give 0.4, which is not above 0.5 but is above 0.25,
		// so the damaged color is used. A HealthMax of 0 yields 0 instead of dividing by zero.
		float healthPercent = DataCharacter.HealthMax > 0 ? Mathf.Clamp01(DataCharacter.Health / DataCharacter.HealthMax) : 0;
		Color HealthColor = (DataCharacter.IsKo ? HealthColorDead : (healthPercent > HealthDamaged ? HealthColorNormal : (healthPercent > HealthCritical ? HealthColorDamaged : HealthColorCritical)));
		UnityUIHelper.SetColor(HealthImage, HealthColor, 0.1f);
		// A KO character's health background drops to half alpha.
		UnityUIHelper.SetColor(HealthBackground, DataCharacter.IsKo ? new Color(1f, 1f, 1f, 0.5f) : new Color(1f, 1f, 1f, 1f), 0.1f);

		friendlyUI.gameObject.SetActive(DataCharacter.IsFriendly);
		// The clan-search marker shows only for characters with no clan, where ClanId is 0.
		searchClanUI.gameObject.SetActive(DataCharacter.IsLookingForClan && DataCharacter.ClanId == 0);
		CalledIcon.gameObject.SetActive(DataCharacter.IsCalled);
		clanUI.gameObject.SetActive(DataCharacter.ClanId != 0);

		if (lastType != DataCharacter.Type || lastKO != DataCharacter.IsKo || lastClanName != DataCharacter.ClanName || lastAlliance != DataCharacter.Alliance)
		{
			lastType = DataCharacter.Type;
			lastAlliance = DataCharacter.Alliance;
			lastKO = DataCharacter.IsKo;
			lastClanName = DataCharacter.ClanName;

			// KO takes precedence over type. A type outside the five listed leaves nameColor as it
			// was.
			if (DataCharacter.IsKo)
			{
				nameColor = DeathColor;
				UnityUIHelper.SetColor(healthBar, new Color(0.5f, 0.5f, 0.5f), 0.1f);
			}
			else if (lastType == UnityUIDataCharacter.DataCharacterType.Self)
			{
				nameColor = SelfColor;
			}
			else if (lastType == UnityUIDataCharacter.DataCharacterType.Party)
			{
				nameColor = PartyColor;
			}
			else if (lastType == UnityUIDataCharacter.DataCharacterType.Clan)
			{
				nameColor = ClanColor;
			}
			else if (lastType == UnityUIDataCharacter.DataCharacterType.Other)
			{
				nameColor = OtherColor;
			}
			else if (lastType == UnityUIDataCharacter.DataCharacterType.Mob)
			{
				nameColor = MobColor;
			}

			// Alliance is applied after the type chain, so Friend or Enemy overrides whatever
			// color was chosen above, DeathColor included.
			switch (lastAlliance)
			{
				case UnityUIDataCharacter.DataCharacterAlliance.Friend:
					nameColor = AllianceFriendColor;
					break;
				case UnityUIDataCharacter.DataCharacterAlliance.Enemy:
					nameColor = AllianceEnemyColor;
					break;
				default:
					break;
			}

			UnityUIHelper.SetColor(nameUI, nameColor, 0.1f);
			UnityUIHelper.SetText(clanUI, DataCharacter.ClanName);
		}

		// show/ hide hearts, or update heart count
		HeartsUI.gameObject.SetActive(DataCharacter.HasLimitedLives);
		// Example: with three heart images and LivesLeft 5, all three are full and the plus marker
		// shows. With LivesLeft 1, only the first is full.
		if (DataCharacter.HasLimitedLives && lastLiveLeft != DataCharacter.LivesLeft)
		{
			for (int i = 0; i < HeartArrayUI.Length; i++)
			{
				if (DataCharacter.LivesLeft > i)
				{
					UnityUIHelper.SetSprite(HeartArrayUI[i], HeartFull);
				}
				else
				{
					UnityUIHelper.SetSprite(HeartArrayUI[i], HeartEmpty);
				}
			}
			lastLiveLeft = DataCharacter.LivesLeft;
			HeartPlusUI.gameObject.SetActive(DataCharacter.LivesLeft > HeartArrayUI.Length);
		}

		if (CalledIcon.activeSelf)
		{
			timer += Time.deltaTime;
			// timer % 1 replays the first second of targetMovement as a loop, scaled by
			// targetMovementStrength.
			CalledIconImage.localPosition = new Vector3(0, targetMovement.Evaluate(timer % 1) * targetMovementStrength, 0);
		}

		// The health bar is hidden both at full health and at zero health.
		healthDown = DataCharacter.Health > 0 && DataCharacter.Health < DataCharacter.HealthMax;
		energyDown = DataCharacter.Energy < DataCharacter.EnergyMax * ShowOnPercentage && !DataCharacter.IsKo;
		// Example: with ShowOnPercentage 0.95, energy 90 of 100 is below 95, so the bar shows.
		// Determination shows once Det exceeds 0.05 or immunity is active.
		determinationDown = (DataCharacter.Det > 1.0f - ShowOnPercentage || DataCharacter.IsDeterminationImmunityActive) && !DataCharacter.IsKo;

		HealthBar.SetActive(healthDown);
		EnergyBar.SetActive(energyDown);
		// While immunity is active, the immunity bar replaces the determination bar in the same
		// slot.
		DeterminationBar.SetActive(determinationDown && !DataCharacter.IsDeterminationImmunityActive);
		detImmunityUI.gameObject.SetActive(determinationDown && DataCharacter.IsDeterminationImmunityActive);

		HealthArrowsRight.SetActive(!DataCharacter.IsKo);
		HealthArrowsLeft.SetActive(!DataCharacter.IsKo);

		//Update skill charge bar after we get from dataCharacter
		if (DataCharacter.CastPercentage > 0.0f && DataCharacter.CastPercentage < 1.0f)
		{
			//instantly update alpha when starting a skillcast
			fadeOutTime = 0f;
			UnityUIHelper.SetAlpha(skillChargeCanvas, 1, 0.001f);
			StatusSkill.SetActive(true);
		}
		else
		{
			//once the casting has finished  modify the alpha over time
			if (StatusSkill.activeSelf)
			{
				// Accumulates only while StatusSkill is visible, then hides it once the time
				// passes the curve's last key.
				fadeOutTime += Time.deltaTime;
				if (fadeOutTime <= fadeOutTimeMax)
				{
					UnityUIHelper.SetAlpha(skillChargeCanvas, FadeOut.Evaluate(fadeOutTime), 0.001f);
				}
				else
				{
					StatusSkill.SetActive(false);
				}
			}
		}

		if (clanEnemy != null)
			clanEnemy.SetActive(DataCharacter.Alliance == UnityUIDataCharacter.DataCharacterAlliance.Enemy);
		if (clanFriend != null)
			clanFriend.SetActive(DataCharacter.Alliance == UnityUIDataCharacter.DataCharacterAlliance.Friend);
	}

	private void LateUpdate()
	{
		// call after the game updated its positions and the camera has its actual position!
		if (fixTargetObject)
		{
			// Runs in LateUpdate so it uses this frame's camera and object positions. With
			// IsPixelPerfect, x and y are floored to whole pixels and the depth in z is dropped.
			targetHeadPosition = Camera.main.WorldToScreenPoint(fixTargetObject.transform.position + new Vector3(0, WorldOffsetHead, 0));
			UnityUIHelper.SetTransformPosition(StatusTitle, IsPixelPerfect ? new Vector3(Mathf.Floor(targetHeadPosition.x), Mathf.Floor(targetHeadPosition.y), 0) : targetHeadPosition, 0.1f);

			// only mover for bars if needed
			if (healthDown || energyDown || determinationDown || StatusSkill.activeSelf || EffectBar.PositiveEffectBar.activeSelf || EffectBar.NegativeEffectBar.activeSelf)
			{
				targetPosition = Camera.main.WorldToScreenPoint(fixTargetObject.transform.position + new Vector3(0, WorldOffsetFeet, 0));
				UnityUIHelper.SetTransformPosition(StatusBar, IsPixelPerfect ? new Vector3(Mathf.Floor(targetPosition.x), Mathf.Floor(targetPosition.y), 0) : targetPosition, 0.1f);
			}
		}
	}
}
