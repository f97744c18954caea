/*
 * While the locally controlled body is a spectator, copies its spectator info text into this Text
 * every frame; otherwise the last text stays.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class UnityUISpectatorInfoText : MonoBehaviour
{
    private Text text;

    private void Awake()
    {
        this.text = this.GetComponent<Text>();
    }

    private void Update()
    {
        if (LocalControlled.Instance != null &&
            LocalControlled.Instance.GetBodyState() != null &&
            LocalControlled.Instance.GetBodyState().IsSpectator)
        {
            UnityUIHelper.SetText(this.text, LocalControlled.Instance.SpectatorInfoText);
        }
    }
}
