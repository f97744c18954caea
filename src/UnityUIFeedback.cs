/*
 * Feedback form singleton that collects a message, an optional e-mail and an optional screenshot,
 * and posts them through PostFeedback. Show and Hide toggle the CanvasGroup rather than the
 * GameObject, and IsOpen reads that state back. Post validates the form, closes it, attaches
 * account, server and position details, and sends. A popup follows on success or failure, and
 * configured UTC opening hours decide which success message appears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TalGameCommon.Utils;

public class UnityUIFeedback : UKUnitySingletonManuallyCreated<UnityUIFeedback>
{
    #region public

    public RawImage Screenshot;
    public InputField Message;
    public InputField EMail;
    public Toggle IncludeScreenshot;
    public Texture2D NoScreenshotTexture;
    public CanvasGroup Canvas;
    
    #region response times

    [Header("Response Times (UTC)")]
    public int TimeFrom;
    public int TimeTo;
    public List<DayOfWeek> Days;
    
    #endregion response times
    
    #region audio

    public string SoundOpen;
    public string SoundClose;
    
    #endregion

    #endregion public

    #region private

    private UnityUIWindow window;
    private UnityUIProperties properties;

    #endregion private
    
    void Start()
    {
        window = GetComponent<UnityUIWindow>();
        properties = GetComponent<UnityUIProperties>();
        IncludeScreenshot.isOn = true;
        // Starting hidden means the form appears only after Show is called.
        Hide();
    }
    
    public void Post()
    {
        string email = EMail.text;
        string message = Message.text;
        
        // Newlines become spaces before trimming, so a message of only blank lines counts as
        // empty.
        string testNoSpace = message.Replace("\n", " ").Trim();
        if(string.IsNullOrEmpty(testNoSpace))
        {
            UKMessenger.Broadcast("popup.show", TalGameCommon.Utils.Tr._("POPUP.PLEASE_ENTER_A_MESSAGE_DESCRIPTION"));
            return;
        }
        
        if(string.IsNullOrEmpty(email))
        {
            // An empty e-mail is accepted only when a session exists with a non-empty id and
            // HasMail is true.
            if(UKUnitySingletonManuallyCreated<NewSession>.Instance == null || string.IsNullOrEmpty(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId) || !UKUnitySingletonManuallyCreated<NewSession>.Instance.HasMail)
            {
            UKMessenger.Broadcast("popup.show", TalGameCommon.Utils.Tr._("POPUP.PLEASE_ENTER_EMAIL"));
            return;
            }
        }
        
        // for title just take 32 chars from message (hotfix)
        string title = testNoSpace.Substring(0, Mathf.Min(testNoSpace.Length, 32));

        bool doScreenshot = IncludeScreenshot.isOn;
        // The form is closed before sending, so the result arrives later as a popup.
        Close();
        
        string lastEnteredAccountName = GetAccountName();
        PostFeedback.SetAdditionalValue("last entered account name", lastEnteredAccountName);
        // Left empty when no NewSession exists.
        PostFeedback.SetAdditionalValue("account name", UKUnitySingletonManuallyCreated<NewSession>.Instance != null ? string.Format("{0}", UKUnitySingletonManuallyCreated<NewSession>.Instance.Username) : "");
        PostFeedback.SetAdditionalValue("server", GetServerName());
        if(UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance != null && UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance.GetMainControlledLastReceivedBody() != null)
        {
            var body = UKUnitySingletonManuallyCreated<LocalControlledManager>.Instance.GetMainControlledLastReceivedBody();
            PostFeedback.SetAdditionalValue("last position", body.Position.ToString());
        }
        else
        {
            PostFeedback.SetAdditionalValue("last position", "???");
        }
        
        PostFeedback.DoPostFeedback(title, message, email, doScreenshot, UKUnitySingletonManuallyCreated<GlobalHotkeys>.Instance, () =>
        {
            int hour = DateTime.UtcNow.Hour;
            DayOfWeek day = DateTime.UtcNow.DayOfWeek;
            
            // Inside the configured hours and days the plain confirmation is shown. Otherwise the
            // hours are converted to local time for the popup.
            if(TimeFrom <= hour && hour <= TimeTo && Days.Contains(day))
            {
                UKMessenger.Broadcast("popup.show", TalGameCommon.Utils.Tr._("POPUP.RECEIVED_MESSAGE"));
            }
            else
            {
                int utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
                // Local hours wrap around midnight: TimeFrom 8 with an offset of -10 gives (8 - 10
                // + 24) % 24 = 22.
                UKMessenger.Broadcast("popup.show", string.Format(TalGameCommon.Utils.Tr._("POPUP.OUTSIDE_OF_OFFICE_HOURS"), (TimeFrom + utcOffset + 24) % 24, (TimeTo + utcOffset + 24) % 24));
            }
            // reset form
            Message.text = "";
        },
        () =>
        {
        // On failure, the message text stays in the form.
        UKMessenger.Broadcast("popup.show", TalGameCommon.Utils.Tr._("POPUP.MESSAGE_COULD_NOT_BE_SENT"));

        });
    }
    
    public void Hide()
    {
        Canvas.alpha = 0.0f;
        Canvas.interactable = false;
        Canvas.blocksRaycasts = false;
    }
    
    public void Close()
    {
        Hide();
        UKMessenger.Broadcast("ui.feedback.close");
        UKMessenger.Broadcast("audio.play_sound", SoundClose);
    }
    
    public static string GetServerName()
    {
        if(UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance != null)
        {
            // Formats the connected game as application / address / readable name; without a Game
            // instance the result is "???".
            return string.Format("{0} / {1} / {2}", UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance.ServerApplicationName, UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance.ServerAddress, UKUnitySingletonManuallyCreated<PrilaRia.Game>.Instance.ServerReadableName);
        }
        return "???";
    }
    
    public static string GetAccountName()
    {
        // Returns the stored "username" preference, or an empty string when none was saved.
        if(PlayerPrefs.HasKey("username"))
        {
            return PlayerPrefs.GetString("username");
        }
        return "";
    }
    
    public bool IsOpen
    {
        get
        {
            // Open means interactable, which Show sets to true and Hide sets to false.
            return Canvas.interactable;
        }
    }
    
    public void Show()
    {
        // uvRect is saved before the texture swap and written back after it, so the crop stays the
        // same.
        var v = Screenshot.uvRect;
        Screenshot.texture = PostFeedback.LastScreenshotTex != null ? PostFeedback.LastScreenshotTex : NoScreenshotTexture;
        Screenshot.uvRect = v;
        
        Canvas.alpha = 1.0f;
        Canvas.interactable = true;
        Canvas.blocksRaycasts = true;
        
        if(window != null && properties != null)
        {
            // Centres the window: on a 1920 by 1080 screen, an 800 by 600 form goes to (560,
            // -240).
            window.SetPosition(new Vector2(Screen.width * 0.5f - properties.Width * 0.5f, -Screen.height * 0.5f + properties.Height * 0.5f));
            window.SetSize(new Vector2(properties.Width, properties.Height));
        }
        
        UKMessenger.Broadcast("ui.feedback.open");
        UKMessenger.Broadcast("audio.play_sound", SoundOpen);
    }
    
    public void ShowWithPrefilledMessage(string text)
    {
        Show();
        // The text is set after Show, which does not touch the message field.
        Message.text = text;
    }
    
    public void TakeScreenshotAndShow()
    {
        // Both callbacks call Show, so the form opens whichever one TakeScreenshot invokes.
        PostFeedback.TakeScreenshot(this, () =>
        {
             Show();
        },
        () =>
        {
             Show();
        });
    }
}
