/*
 * Renders one entry of an access list from the UnityUIItem on the same object. Allow entries get
 * ColorAllow and deny entries get ColorDeny, the icon is taken from the definition's asset, and
 * clan entries are labelled. The remove button is shown only when the parent access panel reports
 * the Invite right. A coroutine redraws every RefreshTimeout seconds, so the button follows rights
 * that arrive later.
 */
using System.Collections;
using TalGameCommon.Data.Clan;
using TalGameCommon.Data.Item;
using TalGameCommon.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(UnityUIItem))]
public class UnityUIAccessRightsItem : MonoBehaviour
{
    public float RefreshTimeout = 1.0f;

    public Color ColorDeny = Color.red;
    public Color ColorAllow = Color.green;
    
    public Image SpriteIcon;
    public TextMeshProUGUI TextName;
    public Button ButtonRemove;

    private UnityUIItem item;
    private UnityUIAccessRights accessRights;
    
    private void Awake()
    {
        item = GetComponent<UnityUIItem>();
    }

    private void Start()
    {
        OnRestart();
        Refresh();
    }

    /// <summary>
    /// The parent lookup is retried only while it is still missing.
    /// </summary>
    private void OnRestart()
    {
        if (accessRights == null)
            accessRights = GetComponentInParent<UnityUIAccessRights>();
        // Stopping first keeps a repeated restart from running two polling loops. A RefreshTimeout
        // of zero or less disables polling, leaving redraws to Start and OnItemRefresh.
        StopAllCoroutines();
        if (RefreshTimeout > 0f)
            StartCoroutine(CoRefresh());
    }

    private IEnumerator CoRefresh()
    {
        while (true)
        {
            yield return new WaitForSeconds(RefreshTimeout);
            Refresh();
        }
    }

    /// <summary>
    /// Restarts polling and redraws at once, for when the shown item changes.
    /// </summary>
    private void OnItemRefresh()
    {
        OnRestart();
        Refresh();
    }

    private void Refresh()
    {
        // Returns before touching the remove button when the item or the Items registry is not
        // available yet.
        if (UKUnitySingletonManuallyCreated<Items>.Instance == null || item == null || item.Item == null)
            return;
        var def = UKUnitySingletonManuallyCreated<Items>.Instance.GetDefinitionById(this.item.Item.DefinitionId);
        
        if (def != null)
        {
            // Any Provides value other than the three allow kinds, including unknown ones, gets
            // ColorDeny.
            if (def.Provides == "access-allow-clan" ||
                def.Provides == "access-allow-character" ||
                def.Provides == "access-allow-everyone")
                UnityUIHelper.SetColor(TextName, this.ColorAllow, 0.1f);
            else
                UnityUIHelper.SetColor(TextName, this.ColorDeny, 0.1f);
            
            UnityUIHelper.SetSprite(SpriteIcon, UKUnitySingletonManuallyCreated<UnityUISprites>.Instance.GetByName(def.Asset, null));
            
            // Example: a clan entry created by X shows "X (Clan)", while character and everyone
            // entries show the creator name alone.
            if (def.Provides == "access-allow-clan" ||
                def.Provides == "access-deny-clan")
                UnityUIHelper.SetTextFormat(this.TextName, "{0} (Clan)", item.Item.NameCreator);
            else
                UnityUIHelper.SetText(this.TextName, item.Item.NameCreator);
        }

        // This runs even when no definition was found, using the same Invite check as the parent's
        // panels.
        ButtonRemove.gameObject.SetActive(accessRights != null && accessRights.HasPermission(Clan.ClanRight.Invite));
    }
}
