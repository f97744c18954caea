/*
 * A single alliance row: it keeps a copy of its entry and, on Remove, asks the nearest
 * UnityUIClanAlliance above it to drop that clan id.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIClanAllianceListItem : MonoBehaviour
{
    public void Remove()
    {
        base.GetComponentInParent<UnityUIClanAlliance>().RemoveClanId(this.entry.ClanId);
    }

    public void SetEntry(UnityUIClanAlliance.Entry entry)
    {
        this.entry = entry;
        UnityUIHelper.SetText(this.Name, entry.Name);
    }

    private UnityUIClanAlliance.Entry entry;

    public TextMeshProUGUI Name;

    public Image[] Backgrounds;
}
