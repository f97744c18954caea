/*
 * Links one crafting attribute, identified by Name, to a slider and its value, balance and cost
 * labels. The slider stores values multiplied by ValueSteps: Set scales them up and Get divides
 * them back down. Example: with ValueSteps 10, Set(-1, 0, 1) gives the range -10 to 10, and a
 * slider at 7 makes Get return 0.7. Every change is reported to the parent crafting panel.
 */
using TalGameCommon;
using TalGameCommon.Data.Item;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnityUICraftingSliderLink : MonoBehaviour
{
    public string Name;
    
    public Slider SliderAttribute;
    public TextMeshProUGUI TextValue;
    public TextMeshProUGUI TextBalance;
    public Image IconResource;
    public TextMeshProUGUI TextCosts;

    public string ValueFormat = "{0:0.0}";
    public float ValueFormatMultiplier = 1;

    public float ValueSteps = 10;

    private UnityUICrafting crafting;

    public void Start()
    {
        // The link has to sit under a UnityUICrafting. The panel is looked up once here and used
        // on every change.
        crafting = GetComponentInParent<UnityUICrafting>();

        SliderAttribute.onValueChanged.AddListener(OnChangeValue);
    }

    private void OnChangeValue(float val)
    {
        // The value passed on is multiplied by ValueSteps once more, so it is not on the same
        // scale as Get.
        crafting.OnSliderChange(this, val * ValueSteps);
   
    }

    public float Get()
    {
        return SliderAttribute.value / ValueSteps;
    }

    public void Set(float min, float val ,float max)
    {
        // The range is set before the value, so the value is clamped to the new range and not the
        // old one.
        SliderAttribute.minValue = min * ValueSteps;
        SliderAttribute.maxValue = max * ValueSteps;
        SliderAttribute.value = val * ValueSteps;
        
    }
}
