/*
 * Builds a table of sprite-and-count entries from the key/value map of the nearest parent
 * UnityUIInfoHUD. Start compiles the configured regex and finds that parent. Each
 * OnInfoTextChanged message scans the map, keeps only keys that match the regex, and builds an
 * Entry from the captured name and the integer value. The new list is then assigned to the
 * inherited List. SetContent fills a row's image and label from one Entry.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PrilaRia;
using TalGameCommon.Utils;

public class UnityUIInfoItemTableHUD : UnityUITable<UnityUIInfoItemTableHUD.Entry> {
    [Tooltip("string.format with 1 parameter captured from the regex \\1 that forms the sprite name")]
    public string FormatSprite = "item-{0}";
    [Tooltip("regex that captures the item name from the info text key val map")]
    public string RegexKeySprite = @"^res_([A-Za-z0-9_-]+)$";
    Regex regexKeySprite;

    public struct Entry {
        public string Sprite; // complete sprite name
        public int Count;

        public override string ToString() {
            return string.Format("{0} {1}", Sprite, Count);
        }
    }


    UnityUIInfoHUD dataInfo;

    void Start() {
        // The regex is only built here, so Start must run before any OnInfoTextChanged call.
        regexKeySprite = new Regex(RegexKeySprite);
        OnRestart();
    }

    void OnRestart() {
        this.dataInfo = GetComponentInParent<UnityUIInfoHUD>();
    }


    void OnInfoTextChanged() {
        List<Entry> ll = new List<Entry>();

        // If the parent, its data object or its map is missing, an empty list is still assigned,
        // which clears the table.
        if(dataInfo != null && dataInfo.DataObject != null && dataInfo.DataObject.KeyValueMap != null) {
            foreach(var entry in dataInfo.DataObject.KeyValueMap) {
                // Keys are trimmed before matching. With the defaults, " res_wood " becomes
                // "res_wood", group 1 captures "wood", and the sprite name is "item-wood".
                string key = entry.Key.Trim();
                if(regexKeySprite.IsMatch(key)) {
                    Match m = regexKeySprite.Match(key);
                    string spriteName = string.Format(FormatSprite, m.Groups[1].Value);
                    ll.Add(new Entry{
                        Sprite = spriteName,
                        Count = (int)entry.Value.AsInteger()});
                }
            }
        }

        List.set = ll;
    }

    protected override void SetContent(int idx, Entry entry, GameObject contentEntry) {       
        var itemUI = contentEntry.GetComponent<UnityUIInfoItemTableHUDEntry>();
        if(itemUI != null) {
            UnityUIHelper.SetSprite(itemUI.Image, UnityUISprites.Instance.GetByName(entry.Sprite));
            UnityUIHelper.SetText(itemUI.Text, entry.Count.ToString());
        }
    }

    protected override bool IsContentEntryEqual(Entry a, Entry b) {
        // The default struct equality compares the Sprite string and the Count by value.
        return a.Equals(b);
    }

}
