/*
 * Shows a player's status: the name tinted with the status color, the translated title, and a
 * portrait sprite loaded by URL or name. The lookup invalidates the image entry first and sends
 * the session id in an X-Session-Id header. ConvertColor scales 0–255 channels to 0–1 and falls
 * back to white when no color is given.
 */
using System.Collections.Generic;
using static TalGame.Common.Api.ApiChallenges;
using TalGameCommon.Utils;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIAppearanceList : MonoBehaviour
{
    public TMPro.TextMeshProUGUI Name;
    public TMPro.TextMeshProUGUI Title;
    public Image Profile;

    public void SetStatus(Status statusInfo)
    {
        UnityUIHelper.SetText(Name, statusInfo.Name);
        UnityUIHelper.SetColor(Name, ConvertColor(statusInfo.Color));
        UnityUIHelper.SetText(Title, Tr._(statusInfo.Title));
        
        UnityUISprites.Instance.Invalidate(statusInfo.Image);
        var headers = new Dictionary<string, string>()
        {
            {"X-Session-Id", NewSession.Instance.SessionId}
        };
        UnityUISprites.Instance.GetByUrlOrName(statusInfo.Image, headers).Done(sprite => { Profile.sprite = sprite; });
    }
    
    public Color ConvertColor(ColorInfo colorInfo)
    {
        if (colorInfo != null)
        {
            return new Color(colorInfo.R / 255f, colorInfo.G / 255f, colorInfo.B / 255f);
        }
        return Color.white;
    }
}
