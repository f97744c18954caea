using PrilaRia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIThirstDrop : MonoBehaviour
{
    public UnityUIGameInterface Binding;

    public Color Color0;
    public Color Color1;
    public Color Color2;

    public Image Image;

    /// <summary>
    ///     Mask to limit drop animation
    /// </summary>
    public Image Mask;

    public AnimationCurve ColorCurve;
    public AnimationCurve HeightCurve;

    public TextMeshProUGUI TextTime;
    
    /// <summary>
    ///     Timest when Thirst action started  
    ///     Called ThirstStartGameTime in Character Body class
    /// </summary>
    public float MinTime;
    /// <summary>
    ///     Timest when Thirst action will finished  
    ///     Called ThirstUntilGameTime in Character Body class
    /// </summary>
    public float MaxTime;
    
    private void Start()
    {
        // Refreshes once a second, and once right away so the first frame is not blank.
        InvokeRepeating("Refresh", 1, 1);
        Refresh();
    }
    
    private void Refresh()
    {
        if (Binding.LocalPlayer != null)
        {
            MinTime = Binding.LocalPlayer.ThirstStartGameTime;
            MaxTime = Binding.LocalPlayer.ThirstUntilGameTime;
        }
        // Falls back to Time.time when no Game exists.
        float time = UKUnitySingletonManuallyCreated<Game>.Instance != null 
            ? (float)UKUnitySingletonManuallyCreated<Game>.Instance.GameTimeLocalExtrapolated 
            : Time.time;
        SetTime(time);
    }

    private void SetTime(float time)
    {
        // Maps time linearly so MinTime gives 1 and MaxTime gives 0; the remaining fraction of the
        // thirst period.
        float f =
            UKMathHelper.MapIntoRange(time, MinTime, MaxTime, 1f, 0f);
        
        // Calculate time based on slider/mask  
        // s*x=y
        // y is full time (MinTime - MaxTime)
        // x is slider value (0..1)
        // we need s - it's time duration in seconds
        var tmax = MaxTime - MinTime;
        // Remaining minutes: with MaxTime - MinTime = 600 and f = 0.5, 0.5 * 600 / 60 = 5 m.
        int minutes = Mathf.FloorToInt(f * tmax / 60f);
        UnityUIHelper.SetTextFormat(this.TextTime, "{0} m", minutes);
        
        SetValue(f);
    }
    
    public void SetValue(float f)
    {
        // Clamping keeps past-end or pre-start times inside the curves' 0..1 range.
        f = Mathf.Clamp01(f);
            
        float color = ColorCurve.Evaluate(f);
        // ColorCurve output 0..0.5 blends Color0 to Color1, 0.5..1 blends Color1 to Color2; e.g.
        // 0.75 is halfway from Color1 to Color2.
        if (color <= 0.5f)
            this.Image.color = Color.Lerp(this.Color0, this.Color1, color / 0.5f);
        else
            this.Image.color = Color.Lerp(this.Color1, this.Color2, (color - 0.5f) / (1f - 0.5f));

        var m = Mask.rectTransform.sizeDelta;
        var i = Image.rectTransform.sizeDelta;
        // The drop keeps its width and takes its height as a curve-scaled share of the mask
        // height.
        Image.rectTransform.sizeDelta = new Vector2(i.x, m.y * HeightCurve.Evaluate(f));
    }
}
