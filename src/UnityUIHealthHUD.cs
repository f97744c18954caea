/*
 * Shows a health bar and number for the info HUD it sits under. The parent UnityUIInfoHUD is found
 * in Start. When that parent later broadcasts OnInfoTextChanged, this reads vulnerable, health and
 * healthMax and updates the slider, text and color.
 */
using UnityEngine;
using PrilaRia;
using TalGameCommon.Data;
using UnityEngine.UI;
using TMPro;
using TalGameCommon.Utils;

public class UnityUIHealthHUD : MonoBehaviour
{
    public UnityEngine.UI.Image HealthImage;
    public TMPro.TextMeshProUGUI HealthText;
    public Slider HealthSlider;
    /// <summary>
    /// These are fractions of max health at or below which the damaged and critical colors apply.
    /// The critical check runs first, so with 0.5 and 0.25, a value of 0.3 shows as damaged and 0.2
    /// as critical.
    /// </summary>
    public float HealthDamaged = 0.5f;
    public float HealthCritical = 0.25f;
    public Color HealthColorNormal = Color.green;
    public Color HealthColorDamaged = Color.yellow;
    public Color HealthColorCritical = Color.red;
    public bool ShowText = true;

    private UnityUIInfoHUD dataInfo;
    private bool vulnerable;
    private float health;
    private float healthMax;
    private float healthRel;

    private void Start()
    {
        OnRestart();
    }

    private void OnRestart()
    {
        dataInfo = GetComponentInParent<UnityUIInfoHUD>();
    }

    private void OnInfoTextChanged()
    {
        vulnerable = dataInfo.GetDataBool("vulnerable");
        health = dataInfo.GetDataFloat("health");
        healthMax = dataInfo.GetDataFloat("healthMax");
        // Capped at 1, so 120 health out of a max of 100 fills the bar fully.
        healthRel = Mathf.Min(1, health / healthMax);

        // A target that is not vulnerable, or has a max of zero or less, hides both the text and
        // the slider.
        if (vulnerable && healthMax > 0)
        {
            HealthSlider.value = healthRel;
            // Shows whole points only, so 42.9 health reads 42. With ShowText off, the text is
            // emptied but stays active.
            UnityUIHelper.SetText(HealthText, ShowText ? Mathf.Floor(health).ToString() : "");
            UnityUIHelper.SetColor(HealthImage,
                healthRel <= HealthCritical ? HealthColorCritical :
                healthRel <= HealthDamaged ? HealthColorDamaged :
                HealthColorNormal
            );
            HealthText.gameObject.SetActive(true);
            HealthSlider.gameObject.SetActive(true);
        }
        else
        {
            HealthText.gameObject.SetActive(false);
            HealthSlider.gameObject.SetActive(false);
        }
    }
}
