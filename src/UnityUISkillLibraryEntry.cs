/*
 * One row of the skill library, holding an icon, texts and learn and forget buttons. Awake wires
 * both buttons once to Learn and Forget. These call whatever LearnAction and ForgetAction hold at
 * click time, so the owner can set or swap the actions later; while one is unset, its click does
 * nothing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UnityUISkillLibraryEntry : MonoBehaviour
{
    public int SkillDefinitionId;
    public Image Icon;
    public Image Overlay;
    public UnityUIDragable DragIcon;
    public UnityUITooltipStatic Tooltip;
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Description;
    public TextMeshProUGUI Level;
    public GameObject LevelInfo;
    public Button LearnButton;
    public Button ForgetButton;
    public GameObject UnknownSkill;
    public TextMeshProUGUI LearnText;
    public UnityAction LearnAction;
    public UnityAction ForgetAction;

    private void Awake()
    {
        LearnButton.onClick.AddListener(Learn);
        ForgetButton.onClick.AddListener(Forget);
    }

    public void Learn()
    {
        if (LearnAction != null)
            LearnAction.Invoke();
    }

    public void Forget()
    {
        if (ForgetAction != null)
            ForgetAction.Invoke();
    }
}
