/*
 * Row behaviour for one tier toggle: when it is switched on, it asks the enclosing top menu to
 * select its item definition.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnityUICraftSubMenuListEntry : MonoBehaviour
{
    public UnityUICraftSubMenuList.Entry Entry;
    public TextMeshProUGUI Text;
    public Toggle Toggle;
    
    public void Select(bool isOn)
    {
        // Placeholder tiers have a null ItemDefinition, so switching them on selects nothing.
        if (isOn && Entry.ItemDefinition != null)
        {
            GetComponentInParent<UnityUICraftTopMenuList>().Select(Entry.ItemDefinition.Id);
        }
    }
}
