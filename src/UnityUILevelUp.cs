/*
 * A level-up banner that listens for "ui.recentlyLevelUp", fills in the level, rank and gained
 * limits, and shows itself. Update advances a timer that Show resets to 0. The canvases follow
 * FadeIn, hold at full alpha, then follow FadeOut over the last part of MaxTime, and the object is
 * hidden once MaxTime passes. During the first second, the background blends from FlashColor to
 * DefaultColor.
 */
using UnityEngine;
using UnityEngine.UI;
using TalGameCommon.Data;
using System.Text;
using TalGameCommon.Utils;
using TMPro;

public class UnityUILevelUp : MonoBehaviour {
	
	public CanvasGroup Canvas;
	public CanvasGroup ButtonCanvas;
	public Image Background;
	public TextMeshProUGUI Level;
	public TextMeshProUGUI Rank;
	public TextMeshProUGUI Gain;
	public float MaxTime = 10;
	public AnimationCurve FadeIn;
	public AnimationCurve FadeOut;
	public Color DefaultColor;
	public Color FlashColor;
	public AnimationCurve FadeColor;
	
	public bool ShowFirstLevel = false;
	
	private float timer = 0;
	private float fadeInTime;
	private float fadeOutTime;
	
	private void Start() {
		UKMessenger.AddListener<int, float, LevelUpInfo>("ui.recentlyLevelUp", gameObject, (entityId, amount, info) => {
			// Level 1 is shown only when ShowFirstLevel is set.
			if (info.Level >= 2 || ShowFirstLevel) {
				UnityUIHelper.SetTextFormat(Level, "{0} {1}", Tr._("HUD.LEVEL"), info.Level);
				// The fraction is floored to a whole percent: 0.837 gives 83.
				UnityUIHelper.SetTextFormat(Rank, Tr._("HUD.LEVEL_RANK_DESCRIPTION"), Mathf.Floor(info.PlayerPercentLowerThanMe * 100.0f));
				
				var sb = new StringBuilder();
				// Each gain line is added only for a positive change, in green, followed by its
				// translated label.
				if (info.MaxTotalSkillLevelsChange > 0) {
					sb.AppendFormat("<color=#2ECC4F>+{0}</color>  {1}\n", info.MaxTotalSkillLevelsChange, Tr._("HUD.ABILITY_POINTS_SPEND"));
				}
				if (info.MaxPerSkillLevelsChange > 0) {
					sb.AppendFormat("<color=#2ECC4F>+{0}</color>  {1}\n", info.MaxPerSkillLevelsChange, Tr._("HUD.MAXIMUM_LEVEL_PER_ABILITY"));
				}
				if (info.MaxActiveSkillSlotsChange > 0) {
					sb.AppendFormat("<color=#2ECC4F>+{0}</color>  {1}\n", info.MaxActiveSkillSlotsChange, Tr._("HUD.ABILITY_SLOT"));
				}
                if (info.MaxActiveWeaponSkillSlotsChange > 0) {
                    sb.AppendFormat("<color=#2ECC4F>+{0}</color>  {1}\n", info.MaxActiveWeaponSkillSlotsChange, Tr._("HUD.ACTIVE_WEAPON_SKILL_SLOT"));
                }
                if (info.MaxActiveArmorSkillSlotsChange > 0) {
                    sb.AppendFormat("<color=#2ECC4F>+{0}</color>  {1}\n", info.MaxActiveArmorSkillSlotsChange, Tr._("HUD.ACTIVE_ARMOR_SKILL_SLOT"));
                }
                if (info.MaxNumberOfKnownSkillsChange > 0) {
					sb.AppendFormat("<color=#2ECC4F>+{0}</color>  {1}", info.MaxNumberOfKnownSkillsChange, Tr._("HUD.ABILITY_PATTERNS_MEMORIZABLE"));
				}
				
				UnityUIHelper.SetText(Gain, sb.ToString());
				
				Show();
			}
		});
		
		// The fade durations are the times of each curve's last key.
		fadeInTime = FadeIn.keys[FadeIn.length - 1].time;
		fadeOutTime = FadeOut.keys[FadeOut.length - 1].time;
		
		// Starting past MaxTime keeps Update from animating until Show resets the timer to 0.
		timer = MaxTime + 1.0f;
		Hide();
	}
	
	private void Update() {
		timer += Time.deltaTime;
		
		if (timer <= MaxTime) {
			if (timer <= fadeInTime) {
				Canvas.alpha = FadeIn.Evaluate(timer);
				ButtonCanvas.alpha = FadeIn.Evaluate(timer);
			} else if (timer >= MaxTime - fadeOutTime) {
				Canvas.alpha = FadeOut.Evaluate(timer - MaxTime + fadeOutTime);
				ButtonCanvas.alpha = FadeOut.Evaluate(timer - MaxTime + fadeOutTime);
			} else {
				if (Canvas.alpha != 1.0f) {
					Canvas.alpha = 1.0f;
					ButtonCanvas.alpha = 1.0f;
				}
			}
		} else {
			// Hide deactivates the object, so Unity stops calling Update until Show reactivates
			// it.
			Hide();
		}
		
		// animates background color
		if (timer <= 1.0f) {
			Background.color = Color.Lerp(FlashColor, DefaultColor, FadeColor.Evaluate(timer));
		}
	}
	
	public void Show() {
		gameObject.SetActive (true);
		
		timer = 0;
		Canvas.alpha = FadeIn.Evaluate(timer);
		ButtonCanvas.alpha = FadeIn.Evaluate(timer);
		
		Background.color = DefaultColor;
	}

	public void Hide() {
		gameObject.SetActive(false);
	}
}
