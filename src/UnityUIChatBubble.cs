/*
 * Shows a speech bubble whose lifetime grows with its text length. It fades out during the final
 * fadeOutTime seconds, then is destroyed after handing the arrow to the container's last bubble
 * and refreshing the HUD.
 */
using UnityEngine;
using TMPro;

public class UnityUIChatBubble : MonoBehaviour {

	public float deathTimePerCharacter = 0.05f;
	public float deathTimeMin = 3f;
	public float fadeOutTime = 1f;

	private float deathTime = 5f;
	public Transform bubbleHUD;
	public Transform bubbleContainer;
	public bool lastBubble = false;
	public bool isDestroyed = false;

    public RectTransform BubbleArrow;
    public TextMeshProUGUI BubbleText;
    public CanvasGroup BubbleCanvas;

    private bool fadeIn = false;

    void Start(){
		int charAmount = string.Concat(BubbleText.text).Length;		
        
        this.BubbleCanvas.alpha = 0;
        // For example, 40 characters give 40 * 0.05 + 3 = 5 seconds.
        deathTime = charAmount * deathTimePerCharacter + deathTimeMin;
        fadeIn = true;

        Update();
	}

	// Update is called once per frame
	void Update () {
        if(fadeIn) {
            fadeIn = false;
            this.BubbleCanvas.alpha = 1;
        }
        
        BubbleArrow.gameObject.SetActive(lastBubble);

        deathTime -= Time.deltaTime;
        if (deathTime <= 0) {
            int childCount = bubbleContainer.transform.childCount;
            if (childCount > 1) {
                bubbleContainer.transform.GetChild(childCount - 1).GetComponent<UnityUIChatBubble>().lastBubble = true;
            }
            // isDestroyed is set before Refresh because Destroy takes effect only at the end of
            // the frame, so the bubble still exists while the HUD refreshes.
            if (!!bubbleHUD) {
                this.isDestroyed = true;
                bubbleHUD.GetComponent<UnityUIBubbleHUD>().Refresh();
            }
            Destroy(gameObject);
        }else if(deathTime <= this.fadeOutTime){
            // The fade is linear: with fadeOutTime 1 and 0.25 s left, alpha is 0.25.
            this.BubbleCanvas.alpha = deathTime / this.fadeOutTime;
        }
	}
}
