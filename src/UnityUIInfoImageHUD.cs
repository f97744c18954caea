/*
 * Fills images by the ratio of two values read from the parent info HUD, for bars such as timers.
 * Each InfoElement names a value key and a max key. Either value can first be turned into time
 * remaining against server Unix time or extrapolated game time before dividing. Refreshes run when
 * the parent broadcasts OnInfoTextChanged and, with AutoRefresh on, every RefreshTime seconds as
 * well.
 */
using UnityEngine;
using TalGameCommon.Data;
using TalGameCommon.Data.Scripting;
using PrilaRia;
using UnityEngine.UI;
using TalGameCommon.Utils;
using System;

public class UnityUIInfoImageHUD : MonoBehaviour
{
    public bool AutoRefresh = false;
    public float RefreshTime = 1.0f;
    public InfoElement[] InfoElements;

    private UnityUIInfoHUD dataInfo;

    private void Start()
    {
        OnRestart();
        if (AutoRefresh)
        {
            // The first call waits RefreshTime seconds, then repeats at the same interval.
            InvokeRepeating("RefreshText", RefreshTime, RefreshTime);
        }
    }

    private void OnRestart()
    {
        dataInfo = GetComponentInParent<UnityUIInfoHUD>();
    }

    private void OnInfoTextChanged()
    {
        RefreshText();
    }

    private void RefreshText()
    {
        // Skipped while inactive in the hierarchy, so the repeating calls do no work then.
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }

        foreach (var element in InfoElements)
        {
            // Elements without a value key are left untouched.
            if (!string.IsNullOrEmpty(element.InfoFilledValue))
            {
                float compare = dataInfo.GetDataFloat(element.InfoFilledValue);
                float compareMax = dataInfo.GetDataFloat(element.InfoFilledMax);

                if (element.TypeValue == InfoType.UnixtimeDiff)
                {
                    // Turns a stored timestamp into seconds left; a value 30 seconds ahead of
                    // server time gives 30.
                    compare = dataInfo.GetDataInteger(element.InfoFilledValue) - UKUnitySingletonManuallyCreated<GameTime>.Instance.ServerUnixTimestamp;
                }
                else if (element.TypeValue == InfoType.GametimeDiff)
                {
                    compare = compare - (int)UKUnitySingletonManuallyCreated<Game>.Instance.GameTimeLocalExtrapolated;
                }

                if (element.TypeMax == InfoType.UnixtimeDiff)
                {
                    compareMax = dataInfo.GetDataInteger(element.InfoFilledMax) - UKUnitySingletonManuallyCreated<GameTime>.Instance.ServerUnixTimestamp;
                }
                else if (element.TypeMax == InfoType.GametimeDiff)
                {
                    compareMax = compareMax - (int)UKUnitySingletonManuallyCreated<Game>.Instance.GameTimeLocalExtrapolated;
                }

                // With 30 seconds left of a 120-second window, rel is 0.25, or 0.75 when
                // IsReversed is set.
                float rel = compare / compareMax;
                if (element.IsReversed)
                {
                    rel = 1 - rel;
                }
                // A fine epsilon of 0.001 lets small time steps show, where the helper's default
                // of 0.1 would hide them.
                UnityUIHelper.SetFillAmount(element.InfoImage, rel, 0.001f);
            }
        }
    }

    /// <summary>
    /// Unity stores serialized enums as their numbers, so changing these values remaps the settings
    /// saved on existing elements.
    /// </summary>
    public enum InfoType
    {
        Default = 0,
        UnixtimeDiff = 1,
        GametimeDiff = 2,
    }

    [System.Serializable]
    public class InfoElement
    {
        public string Name;
        public Image InfoImage;
        public InfoType TypeValue;
        public string InfoFilledValue;
        public InfoType TypeMax;
        public string InfoFilledMax;
        public bool IsReversed;
    }
}
