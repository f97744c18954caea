/*
 * A button that cycles the cast mode stored for one skill id and shows that mode as text, a sprite
 * and an optional tooltip. A click asks the cast-mode data for the mode after the stored one,
 * saves it and redraws, and Refresh reads the stored mode back. A null stored mode means there is
 * no override, and the label then names the skill's own default input mode. Both paths do nothing
 * while the cast-mode data singleton is absent.
 */
using TalGameCommon.Data;
using static TalGameCommon.Data.SkillDefinition;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class UnityUICastModeButton : MonoBehaviour
{
    [Tooltip("If IsGlobalSetting is false the SkillDefId gets used")]
    public int SkillDefId = 0;
    Button button;
    public Sprite SpriteInstant;
    public Sprite SpriteOnRelease;
    public Sprite SpriteOnConfirm;
    public Sprite SpriteDefault;
    public Text TextCastMode;
    public Image ImageCastMode;
    /// <summary>
    /// Optional, so it may be null after Awake.
    /// </summary>
    private UnityUITooltipStatic tooltip;

    void Awake()
    {
        button = GetComponent<Button>();
        tooltip = GetComponent<UnityUITooltipStatic>();
    }

    private void Start()
    {
        button.onClick.AddListener(() =>
        {
            Toggle();
        });
        OnRestart();
    }

    private void OnRestart()
    {
        Refresh();
    }

    private void Toggle()
    {
        if (UKUnitySingletonManuallyCreated<DataCastMode>.Instance == null)
        {
            return;
        }
        DataCastMode dataCastMode = UKUnitySingletonManuallyCreated<DataCastMode>.Instance;
        // Both modes are nullable, so a null passed to or returned from GetNextMode stands for
        // using the skill's default.
        InputModeDefaultType? oldMode = dataCastMode.GetSkill(SkillDefId);
        InputModeDefaultType? newMode = dataCastMode.GetNextMode(oldMode);
        dataCastMode.SetSkill(SkillDefId, newMode);
        Refresh();
    }

    private void Refresh()
    {
        if (UKUnitySingletonManuallyCreated<DataCastMode>.Instance == null)
        {
            return;
        }
        InputModeDefaultType? activeMode = UKUnitySingletonManuallyCreated<DataCastMode>.Instance.GetSkill(SkillDefId);
        string defaultString;
        // If the skill lookup throws, or the skill's input mode is none of the three handled, the
        // default name becomes "???" and the refresh still finishes.
        try
        {
            Skill skill = UKUnitySingletonManuallyCreated<Skills>.Instance.GetById(SkillDefId);
            switch (skill.InputModeDefault)
            {
                case InputModeDefaultType.CONFIRM:
                    defaultString = Tr._("INGAME_UI.CAST_MODE_CONFIRM");
                    break;
                case InputModeDefaultType.RELEASE:
                    defaultString = Tr._("INGAME_UI.CAST_MODE_RELEASE");
                    break;
                case InputModeDefaultType.INSTANT:
                    defaultString = Tr._("INGAME_UI.CAST_MODE_INSTANT");
                    break;
                default:
                    defaultString = "???";
                        break;
            }
        }
        catch
        {
            defaultString = "???";
        }
        
        // Starts from the default sprite and the default-mode text, and both change only when an
        // override is stored. For example, a stored RELEASE gives the release text and
        // SpriteOnRelease.
        Sprite sprite = ImageCastMode.sprite = SpriteDefault;
        string text = Tr._("INGAME_UI.CAST_MODE_DEFAULT", defaultString);
        if (activeMode.HasValue)
        {
            switch (activeMode.Value)
            {
                case InputModeDefaultType.CONFIRM:
                    text = Tr._("INGAME_UI.CAST_MODE_CONFIRM");
                    sprite = SpriteOnConfirm;
                    break;
                case InputModeDefaultType.RELEASE:
                    text = Tr._("INGAME_UI.CAST_MODE_RELEASE");
                    sprite = SpriteOnRelease;
                    break;
                case InputModeDefaultType.INSTANT:
                    text = Tr._("INGAME_UI.CAST_MODE_INSTANT");
                    sprite = SpriteInstant;
                    break;
            }
        }
        UnityUIHelper.SetText(TextCastMode, text);

        UnityUIHelper.SetSprite(ImageCastMode, sprite);
        // The tooltip gets the same text as the label.
        if (tooltip != null)
        {
            tooltip.Description = text;
        }
    }
}
