/*
 * Draws an event status display from key-value data held by the UnityUIInfoHUD found among its
 * parents. It shows a title, a time bar with minutes and seconds, a score bar, and owner and
 * attacker names. OnInfoTextChanged reads every value into fields first. It then sets texts, bar
 * widths, colours and panel visibility according to the phase number.
 */
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UnityUIEventHUD : MonoBehaviour
{
    #region public
    
    public TextMeshProUGUI Title;
    public GameObject TimePanel;
    public Image TimeImage;
    public RectTransform TimeRect;
    public TextMeshProUGUI TimeText;
    public GameObject ProgressPanel;
    public Image ProgressImage;
    public RectTransform ProgressRect;
    public TextMeshProUGUI ProgressText;
    public GameObject OwnerPanel;
    public TextMeshProUGUI Owner;
    public GameObject AttackerPanel;
    public TextMeshProUGUI Attacker;
    public Color TimeColor;
    public Color TimeColorCritical;
    public Color ProgressColor;
    public Color ProgressColorCritical;
    
    #endregion
    
    #region private
    
    private UnityUIInfoHUD dataInfo;
    private int phase;
    private string title;
    private float duration;
    private float durationLimit;
    private float score;
    private float scoreLimit;
    private string attacker;
    private string owner;
    
    #endregion
    
    private void Start()
    {
        OnRestart();
    }
    
    private void OnRestart()
    {
        // OnInfoTextChanged reads through this reference, so Start has to have run before it.
        this.dataInfo = this.GetComponentInParent<UnityUIInfoHUD>();
    }
    
    private void OnInfoTextChanged()
    {
        this.phase = this.dataInfo.GetDataInteger("phase");
        
        this.title = this.dataInfo.GetDataString("title");
        
        this.duration = this.dataInfo.GetDataFloat("duration");
        this.durationLimit = this.dataInfo.GetDataFloat("durationLimit");
        
        this.score = this.dataInfo.GetDataFloat("score");
        this.scoreLimit = this.dataInfo.GetDataFloat("scoreLimit");
        
        this.attacker = this.dataInfo.GetDataString("attacker");
        this.owner = this.dataInfo.GetDataString("owner");
        
        UnityUIHelper.SetText(this.Title, this.title.@_());
        
        if(1 <= this.phase && this.phase <= 3)
        {
            // The bar width is duration / durationLimit times 126: a duration of 95 out of 300
            // gives about 39.9.
            UnityUIHelper.SetSizeDelta(this.TimeRect, new Vector2(this.duration / this.durationLimit * 126.0f, -2.0f), 0.1f);
            // A duration of 95 prints as 1:35, with the seconds padded to two digits.
            UnityUIHelper.SetTextFormat(this.TimeText, "{0}:{1:00}", Mathf.Floor(this.duration / 60.0f), Mathf.Floor(this.duration % 60.0f));
            // Values below 60 switch to the critical colour.
            UnityUIHelper.SetColor(this.TimeImage, this.duration >= 60.0f ? this.TimeColor : this.TimeColorCritical, 0.1f);
            
            UnityUIHelper.SetSizeDelta(this.ProgressRect, new Vector2(this.score / this.scoreLimit * 126.0f, -2.0f), 0.1f);
            UnityUIHelper.SetTextFormat(this.ProgressText, "{0} / {1}", this.score, this.scoreLimit);
            // The bar keeps the normal colour only while attacker and owner are the same string.
            UnityUIHelper.SetColor(this.ProgressImage, this.attacker == this.owner ? this.ProgressColor : this.ProgressColorCritical, 0.1f);
            
            UnityUIHelper.SetText(this.Attacker, this.attacker);
            UnityUIHelper.SetText(this.Owner, this.owner);
        }
        
        // Outside phases 1 to 3, texts and bars keep their last values and only visibility
        // changes. The progress panel shows only in phase 1 while the score is below or above its
        // limit. The attacker panel shows only in phase 1 when the attacker differs from the
        // owner.
        this.TimePanel.SetActive(1 <= this.phase && this.phase <= 3);
        this.ProgressPanel.SetActive(this.phase == 1 && this.score != this.scoreLimit);
        this.OwnerPanel.SetActive(this.phase == 1 || this.phase == 2);
        this.AttackerPanel.SetActive(this.phase == 1 && this.attacker != this.owner);
    }
}
