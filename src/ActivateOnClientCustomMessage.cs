/*
 * Shows, hides or locks a target object in response to "client_custom" string messages. Start
 * caches the target's CanvasGroup and Button, applies the initial state, then registers a listener
 * that compares each message with ActivateText and DeactivateText. SetActive applies the chosen
 * mode: it toggles the whole GameObject, fades a CanvasGroup fully in or out, or switches
 * interactability only.
 */
using UnityEngine;
using UnityEngine.UI;

public class ActivateOnClientCustomMessage : MonoBehaviour
{
    public enum ActiveMode { Active, Visible, Interactable };

    public ActiveMode Mode = ActiveMode.Visible;

    public bool IsActiveOnStart = true;
    public string ActivateText;
    public string DeactivateText;

    public GameObject ObjectToActivate;

    private CanvasGroup CanvasToActivate;
    private Button ButtonToActivate;

    private void Start()
    {
        // The components are looked up once, so components added to the target later are not seen
        // by SetActive.
        CanvasToActivate = ObjectToActivate.GetComponent<CanvasGroup>();
        ButtonToActivate = ObjectToActivate.GetComponent<Button>();
        SetActive(IsActiveOnStart);
        UKMessenger.AddListener<string>("client_custom", gameObject, delegate (string text)
        {
            // ActivateText is compared first, so if both texts are equal a matching message always
            // activates.
            if (text == ActivateText)
                SetActive(true);
            else if (text == DeactivateText)
                SetActive(false);
        });
    }

    public void SetActive(bool active)
    {
        if (Mode == ActiveMode.Active)
        {
            ObjectToActivate.SetActive(active);
        }
        else if (Mode == ActiveMode.Visible)
        {
            if (CanvasToActivate)
            {
                CanvasToActivate.alpha = active ? 1 : 0;
                CanvasToActivate.interactable = active;
                CanvasToActivate.blocksRaycasts = active;
            }
            else
            {
                Debug.LogError("Can't find Canvas Group Component.");
            }
        }
        else if (Mode == ActiveMode.Interactable)
        {
            // Interactable mode prefers the Button and only falls back to the CanvasGroup when
            // there is no Button.
            if (ButtonToActivate)
            {
                ButtonToActivate.interactable = active;
            }
            else if (CanvasToActivate)
            {
                CanvasToActivate.interactable = active;
            }
            else
            {
                Debug.LogError("Can't find Canvas Group Component.");
            }
        }
    }
}
