/*
 * Shows the translated LangVersion prefix followed by the build version in a label. It builds the
 * text once at start and again on every translation.language message, so the prefix follows the
 * current language.
 */
using System;
using UnityEngine;
using TalGameCommon.Utils;
using System.Security.Cryptography;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using U3D.KVO;
using TMPro;
using TalGameCommon.Utils.Base;
using PrilaRia;
using TalGame.Common;

public class UnityUIVersion: MonoBehaviour {
    public TextMeshProUGUI Label;
    public string LangVersion;

    void Start () {
        UKMessenger.AddListener<string>("translation.language", gameObject, (lang) => {
            Refresh();
        });

        Refresh();
    }

    void Refresh() {
        string prefix = TalGameCommon.Utils.Tr._(LangVersion);
        string version = TalGame.Common.BuildInfo.Version();

        UnityUIHelper.SetTextFormat(Label, "{0} {1}", prefix, version);
    }
}
