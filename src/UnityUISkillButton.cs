/*
 * Drives a skill hotkey button. Each frame it reads skill values by member name from a chosen
 * component on targetObject, then shows them on child images, text and a tooltip. The readers are
 * built once per target change. A source left without a reader keeps the value set in the
 * inspector, so the same button can be used with fixed values or with data read from the target.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUISkillButton : UKMonoBehaviour
{
	public UnityUIDataSkill DataSkill;
	[HeaderAttribute("Custom Values")]
	public string skillImage = "";
	public string skillName = "";
	public string skillDescription = "";
	public string hotkey = "";

	[HeaderAttribute("Source Values")]
	public GameObject targetObject;
	/// <summary>
	/// This is the component found by componentName on targetObject. It is passed to every reader.
	/// </summary>
	private Component targetComponent;
	public string componentName;
	public string skillImageSource;
	public string skillFillAmountSource;
	public string fillAmountSource;
	public string fillAmount2Source;
	public string timeSource;
	public string durationSource;
	public string highlightSource;
	public string highlight2Source;
	public string skillNameSource;
	public string skillDescriptionSource;
	public string availableSource;
	public string isCastingSource;

	public float fadeOutTime = .75f;
	public float coloredFadeOutTime = .5f;
	public float blinkStrength = .5f;
	public float blinkTime = 2f;

	public float skillFillAmount;
	public float fillAmount;
	public float fillAmount2;
	public float timeout;
	public float duration;
	public bool IsAvailable;
	public bool isHighlight;
	public bool isHighlight2;
	public bool hasSkillColor;

	public Sprite normalImage;
	public Sprite highlightImage;
	public Sprite highlightImage2;
	public bool skillFadeOut;
	public float skillFadeOutTimer;
	public bool IsCasting;
	public bool HideOnCastEnd = true;


	public TMPro.TextMeshProUGUI HotkeyText;

	public Color FillColor = Color.white;
	public Color SelectColor = Color.white;
	public Color ToggleColor = Color.yellow;

	
	private UnityUITooltipStatic Tooltip;

	private GameObject lastTarget;
	private Image skillIcon;
	private Image cooldownImage;
	private Image cooldownImage2;
	private Text cooldownText;
	private Image radiantImage;

	private UnityUIHelper.ComponentMemberReader skillField;
	private UnityUIHelper.ComponentMemberReader skillFillAmountField;
	private UnityUIHelper.ComponentMemberReader fillAmountField;
	private UnityUIHelper.ComponentMemberReader fillAmountField2;
	private UnityUIHelper.ComponentMemberReader timeField;
	private UnityUIHelper.ComponentMemberReader durationField;
	private UnityUIHelper.ComponentMemberReader highlightField;
	private UnityUIHelper.ComponentMemberReader highlightField2;
	private UnityUIHelper.ComponentMemberReader skillNameField;
	private UnityUIHelper.ComponentMemberReader skillDescriptionField;
	private UnityUIHelper.ComponentMemberReader availableField;
	private UnityUIHelper.ComponentMemberReader isCastingField;



	void Start()
	{
		// Child widgets are found by fixed names. A missing child leaves its field null, and
		// Update then skips that part of the display.
		var t = CachedTransform.Find("SkillImage");
		skillIcon = t ? t.GetComponent<Image>() : null;
		t = CachedTransform.Find("CooldownImage");
		cooldownImage = t ? t.GetComponent<Image>() : null;
		t = CachedTransform.Find("CooldownImage2");
		cooldownImage2 = t ? t.GetComponent<Image>() : null;
		t = CachedTransform.Find("CooldownText");
		cooldownText = t ? t.GetComponent<Text>() : null;
		t = CachedTransform.Find("Radiant");
		radiantImage = t ? t.GetComponent<Image>() : null;
		Tooltip = GetComponent<UnityUITooltipStatic>();
	}

	void Update ()
	{
		// This is the third argument passed to every SetFillAmount call below.
		var desiredTimeout = 0.001f;

		if (targetObject == null)
			return;

		// The readers are rebuilt only when targetObject changes, not every frame. A new target
		// with no matching component keeps the previous readers.
		if (targetObject != lastTarget)
		{
			targetComponent = targetObject.GetComponent(componentName);
			if (targetComponent)
			{
				skillField
					= UnityUIHelper.GetComponentMemberReader(targetComponent, skillImageSource);
				skillFillAmountField
					= UnityUIHelper.GetComponentMemberReader(targetComponent, skillFillAmountSource);
				fillAmountField
					= UnityUIHelper.GetComponentMemberReader(targetComponent, fillAmountSource);
				fillAmountField2
					= UnityUIHelper.GetComponentMemberReader(targetComponent, fillAmount2Source);
				timeField
					= UnityUIHelper.GetComponentMemberReader(targetComponent, timeSource);
				durationField
					= UnityUIHelper.GetComponentMemberReader(targetComponent, durationSource);
				highlightField
					= UnityUIHelper.GetComponentMemberReader(targetComponent, highlightSource);
				highlightField2
					= UnityUIHelper.GetComponentMemberReader(targetComponent, highlight2Source);
				skillNameField
					= UnityUIHelper.GetComponentMemberReader(targetComponent, skillNameSource);
				skillDescriptionField
					= UnityUIHelper.GetComponentMemberReader(targetComponent, skillDescriptionSource);
				availableField
					= UnityUIHelper.GetComponentMemberReader(targetComponent, availableSource);
				isCastingField
					= UnityUIHelper.GetComponentMemberReader(targetComponent, isCastingSource);
			}

			lastTarget = targetObject;
		}

		if (skillField != null)
		{
			// The reader results are unboxed with casts, so each source member must return exactly
			// string, float or bool. A different type, such as int or double, throws
			// InvalidCastException.
			skillImage = (string)skillField(targetComponent);
		}
		if (skillFillAmountField != null)
		{
			skillFillAmount = (float)skillFillAmountField(targetComponent);
		}
		if (fillAmountField != null)
		{
			fillAmount = (float)fillAmountField(targetComponent);
		}
		if (fillAmountField2 != null)
		{
			fillAmount2 = (float)fillAmountField2(targetComponent);
		}
		if (timeField != null)
		{
			timeout = (float)timeField(targetComponent);
		}
		if (durationField != null)
		{
			duration = (float)durationField(targetComponent);
		}
		if (highlightField != null)
		{
			isHighlight = (bool)highlightField(targetComponent);
		}
		if (highlightField2 != null)
		{
			isHighlight2 = (bool)highlightField2(targetComponent);
		}
		if (skillNameField != null)
		{
			skillName = (string)skillNameField(targetComponent);
		}
		if (skillDescriptionField != null)
		{
			skillDescription = (string)skillDescriptionField(targetComponent);
		}
		if (availableField != null)
		{
			IsAvailable = (bool)availableField(targetComponent);
		}
		if (isCastingField != null)
		{
			IsCasting = (bool)isCastingField(targetComponent);
		}

		if (skillIcon)
		{
			// The sprite is looked up only when its name differs from skillImage, which avoids a
			// lookup every frame. An empty skillImage leaves the current sprite as it is.
			if (!string.IsNullOrEmpty(skillImage) && (skillIcon.sprite == null || skillIcon.sprite.name != skillImage))
			{
				UnityUIHelper.SetSprite(skillIcon, UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.GetByName(skillImage));
			}
		}
		
		if (cooldownImage)
		{
			// A fill amount of 0 means no cooldown is running. The overlay is then full only when
			// a DataSkill is set and reports the skill as unavailable.
			if (fillAmount == 0)
			{
				UnityUIHelper.SetFillAmount(cooldownImage, DataSkill != null && !DataSkill.IsAvailable ? 1 : 0, desiredTimeout);
			}
			else
			{
				// The overlay shows the part still to go. For example, a fillAmount of 0.25 covers
				// 0.75 of the icon.
				UnityUIHelper.SetFillAmount(cooldownImage, 1 - fillAmount, desiredTimeout);
			}
		}

		if (cooldownImage2)
		{
			// The toggle state wins over casting. It draws a full overlay in ToggleColor.
			if (isHighlight2)
			{
				UnityUIHelper.SetFillAmount(cooldownImage2, 1, desiredTimeout);
				UnityUIHelper.SetColor(cooldownImage2, ToggleColor, 0.1f);
			}
			else if (!HideOnCastEnd || IsCasting)
			{
				// Durations under half a second draw a full overlay instead of a progress fill.
				if (duration < 0.5f) {
					UnityUIHelper.SetFillAmount(cooldownImage2, 1, desiredTimeout);
				} else {
					UnityUIHelper.SetFillAmount(cooldownImage2, fillAmount2, desiredTimeout);
				}

				UnityUIHelper.SetColor(cooldownImage2, FillColor, 0.1f);
			}
			else
			{
				// With HideOnCastEnd set, the second overlay empties as soon as casting stops.
				UnityUIHelper.SetFillAmount(cooldownImage2, 0, desiredTimeout);
			}
		}

		if (cooldownText)
		{
			UnityUIHelper.SetText(cooldownText, UnityUIHelper.RenderTimeout(timeout));
		}

		if (radiantImage)
		{
			if (isHighlight)
			{
				UnityUIHelper.SetColor(radiantImage, SelectColor, 0.1f);
			}
			else
			{
				// With no highlight, the glow fades to fully transparent black rather than being
				// disabled.
				UnityUIHelper.SetColor(radiantImage, new Color(0, 0, 0, 0), 0.1f);
			}
		}

		if (HotkeyText)
		{
			UnityUIHelper.SetText(HotkeyText, hotkey);
		}

		if (Tooltip != null)
		{
			// The tooltip is rebuilt every frame from the latest skillName. An empty name shows a
			// placeholder telling the player where to get skills.
			if (!string.IsNullOrEmpty(skillName))
			{
				Tooltip.Title = skillName;
				Tooltip.Description = string.Format("{0}\n\n<color=#0f0>(Find a Dojo to learn new abilities and upgrade existing ones. There you can also move them to other hotkeys.)</color>",
											skillDescription);

			}
			else
			{
				Tooltip.Title = "Empty";
				Tooltip.Description = "<color=#0f0>(You can get new skills in the dojo)</color>";
			}
		}
	}
}
