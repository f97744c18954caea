/*
 * Flashes a damage indicator whenever "ui.selfDamage" is received. While the timer is within the
 * Fade curve, the image color blends from ColorDefault toward ColorActive. After that it holds
 * ColorDefault until MaxTimer seconds have passed, and then Hide resets the timer and hides the
 * text.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UnityUIAttackedInfo : MonoBehaviour
{
    public Image AttackedImage;
    public TMPro.TextMeshProUGUI AttackedText;
    public Color ColorDefault = Color.black;
	public Color ColorActive = Color.red;
    public AnimationCurve Fade;

    public float MaxTimer = 5f; // show for i.e. 5 secs

    float fadeTime;

    float timer = 0f;
    bool attacked = false;

    void Start()
    {
        // fadeTime is the time of the curve's last key, so the blend lasts exactly as long as the
        // curve. Fade needs at least one key.
        fadeTime = Fade.keys[Fade.length - 1].time;
        UKMessenger.AddListener<float>("ui.selfDamage", gameObject, (dmg) => {
            // Show does not reset the timer, so a hit that arrives during a running flash does not
            // restart it.
            Show();
        });
        Hide();
    }

    void OnEnable ()
    {
        Hide();
    }

    void Update()
    {
        if (attacked)
		{
            timer += Time.deltaTime;
            // Example: with a curve ending at 0.5 s and MaxTimer 5, the color animates for 0.5 s,
            // stays at the default until 5 s, and then hides.
            if (timer <= fadeTime)
			{
				AttackedImage.color = Color.Lerp(ColorDefault, ColorActive, Fade.Evaluate(timer));
				return;
			}
			if (timer <= MaxTimer)
			{
				UnityUIHelper.SetColor(AttackedImage, ColorDefault);
				return;
			}
		    Hide();
		}
    }

    public void Show()
    {
        attacked = true;
        if (AttackedText != null)
        {
            AttackedText.gameObject.SetActive(true);
        }
    }

    public void Hide()
    {
        attacked = false;
        timer = 0f;
        AttackedImage.color = ColorDefault;
        if (AttackedText != null)
        {
            AttackedText.gameObject.SetActive(false);
        }
    }
}
