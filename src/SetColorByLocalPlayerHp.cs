/*
 * Tints the attached Image every frame by the local player's relative health. It picks ColorLow
 * when health is below RelativeHpThreshold and ColorHigh otherwise, and it skips frames while no
 * local controller or body exists.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SetColorByLocalPlayerHp : MonoBehaviour
{
    public Color ColorHigh;
    public Color ColorLow;

    public float RelativeHpThreshold;

    private Image image;

    private void Awake()
    {
        image = GetComponent<Image>();
    }
    
    private void Update()
    {
        if (UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null ||
            UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody() == null)
            return;
        float relativeHealth = UKUnitySingletonManuallyCreated<LocalControlled>.Instance.GetBody().Health.ValueRelative;
        // The comparison is strict, so health exactly equal to RelativeHpThreshold still gives
        // ColorHigh.
        UnityUIHelper.SetColor(image, (relativeHealth < RelativeHpThreshold) ? ColorLow : ColorHigh, 0.1f);
    }
}
