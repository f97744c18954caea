/*
 * Asks the products REST service whether the account of the current session is connected, then
 * writes the Connected or NotConnected string into the attached Text when the asynchronous reply
 * arrives.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Text))]
public class SwapsterButtonTextChanger : MonoBehaviour
{
    public CanvasGroup ScreenCanvas;
    
    public float Timeout = 3f;
    public string Connected = "Trade your items @ SWAPSTER";
    public string NotConnected = "Create an account @ SWAPSTER";

    private Text text;

    private void Awake()
    {
        text = GetComponent<Text>();
    }

    private void Start()
    {
        // The first check runs only after Timeout seconds and then repeats every Timeout seconds,
        // so the Text keeps its authored content until then.
        InvokeRepeating("Refresh", Timeout, Timeout);
    }

    private void Refresh()
    {
        // No request is sent while ScreenCanvas is not interactable, so the label only changes
        // while that screen accepts input.
        if (ScreenCanvas.interactable)
            UKUnitySingletonManuallyCreated<ProductsRestApi>.Instance.IsAccountConnected(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId)
                .Done(connected =>
                {
                    if (connected) text.text = Connected;
                    else text.text = NotConnected;
                });
    }
}
