/*
 * Keeps a character's chat bubble HUD at the target's screen position and picks a text color from
 * the target's relationship type. Refresh flags the newest bubble that is not destroyed as
 * lastBubble and, when there are more than three children, destroys the oldest. Update changes
 * textColor only when the target's type changes. LateUpdate places the HUD at the floored screen
 * position of fixTargetObject plus the offsets.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUIBubbleHUD : MonoBehaviour
{
    public GameObject fixTargetObject;
    public Vector3 offset;

    public Vector3 worldOffset;
    public Transform bubbleContainer;

    public Color textColor = new Color(1f, 1f, 1f, 1f);
    public Color SelfColor = new Color(1f, 1f, 1f, 1f);
    public Color PartyColor = new Color(0f, 0.5f, 1f, 1f);
    public Color ClanColor = new Color(0.3f, 0.6f, 1f, 1f);
    public Color OtherColor = new Color(1f, 0.6f, 0.3f, 1f);
	public Color MobColor = new Color(1f, 0f, 0f, 1f);

    public GameObject targetObject;
    private UnityUIDataCharacter targetData;
    private UnityUIDataCharacter.DataCharacterType lastType;
	private Vector3 targetPosition;

    void Start()
    {
        // If no container is assigned in the Inspector, falls back to a child named
        // "ChatBubbleContainer".
        if(bubbleContainer == null)
        {
            bubbleContainer = transform.Find("ChatBubbleContainer");
        }

        // targetData is read only here, so assigning targetObject later has no effect, and Update
        // does nothing while it is null.
        if(targetObject)
        {
            targetData = targetObject.GetComponent<UnityUIDataCharacter>();
        }
    }
    public void Refresh()
    {
        int numChildren = bubbleContainer.transform.childCount;
        if(numChildren > 0)
        {
            // Clears the flag on every bubble first, so at most one bubble ends up marked.
            foreach (Transform child in bubbleContainer.transform)
            {
                child.GetComponent<UnityUIChatBubble>().lastBubble = false;
            }

            // Walks from the highest sibling index down and flags the first bubble not marked
            // destroyed. With children 0 to 3 and child 3 destroyed, child 2 gets the flag.
            for (int i = numChildren-1; i >= 0; i--)
            {
                if (bubbleContainer.transform.GetChild(i).GetComponent<UnityUIChatBubble>().isDestroyed == false)
                {
                    bubbleContainer.transform.GetChild(i).GetComponent<UnityUIChatBubble>().lastBubble = true;
                    break;
                }
            }

            // Only child 0 is removed per call, and Unity applies Destroy at the end of the frame,
            // so five children still leave four after one Refresh.
            if(numChildren > 3)
            {
                Destroy(bubbleContainer.GetChild(0).gameObject);
            }
        }
    }

    private void Update()
    {
        if(targetData == null)
        {
            return;
        }

        // lastType starts at the enum's default value. If the target's type equals that default,
        // no color is assigned and textColor keeps its Inspector value.
        if (lastType != targetData.Type)
        {
            lastType = targetData.Type;

            switch (lastType)
            {
                case UnityUIDataCharacter.DataCharacterType.Self:
                    {
                        textColor = SelfColor;
                        break;
                    }
                case UnityUIDataCharacter.DataCharacterType.Party:
                    {
                        textColor = PartyColor;
                        break;
                    }
                case UnityUIDataCharacter.DataCharacterType.Clan:
                    {
                        textColor = ClanColor;
                        break;
                    }
                case UnityUIDataCharacter.DataCharacterType.Other:
                    {
                        textColor = OtherColor;
                        break;
                    }
                case UnityUIDataCharacter.DataCharacterType.Mob:
                    {
                        textColor = MobColor;
                        break;
                    }
            }
        }
    }

    void LateUpdate()
    {
        if(fixTargetObject)
        {
			targetPosition = Camera.main.WorldToScreenPoint(fixTargetObject.transform.position + worldOffset) + offset;
			// Flooring to whole pixels keeps the HUD on pixel boundaries, and z is forced to 0.
			transform.position = new Vector3(Mathf.Floor(targetPosition.x), Mathf.Floor(targetPosition.y), 0f);
        }
    }
}
