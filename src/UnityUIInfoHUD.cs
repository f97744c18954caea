/*
 * Keeps a recycled template under this object for the data in DataObject and tells the template's
 * components when that data changes. Update swaps the template whenever none exists or
 * DataObject.Template names a different one. LateUpdate compares frame counters, broadcasts
 * OnInfoTextChanged when the data changed, and keeps the HUD at the screen position of
 * FixTargetObject. Child components such as the health and image HUDs find this object with
 * GetComponentInParent and read values through the typed getters.
 */
using UnityEngine;
using TalGameCommon.Data;
using TalGameCommon.Data.Scripting;
using PrilaRia;

public class UnityUIInfoHUD : MonoBehaviour
{
    public UnityUIDataInfoText DataObject;
    public UKObjectRecycler Recycler;
    public string defaultTemplate = "InfoTextDefault";
    public Vector3 WorldOffset = new Vector3(0, 3, 0);
    public Vector3 LocalOffset = new Vector3(0, 0, 0);
    public GameObject FixTargetObject;
    /// <summary>
    /// Frame of the data last refreshed. It is set to 0 on each template swap, so a new template
    /// gets a refresh as soon as the data's frame counter is above 0.
    /// </summary>
    public int FrameLastChange = 0;

    /// <summary>
    /// Reused as the out target of every lookup.
    /// </summary>
    private Value val;
    private string currentTemplate;
    private GameObject dataTemplate = null;

    private void Update()
    {
        if (dataTemplate == null || currentTemplate != DataObject.Template)
        {
            currentTemplate = DataObject.Template;
            // The old instance goes back to the recycler before a new one is taken.
            if (dataTemplate) UKObjectRecycler.DepositObject(dataTemplate);
            // An empty or unknown template name falls back to defaultTemplate.
            if (!string.IsNullOrEmpty(DataObject.Template) && UKUnitySingletonManuallyCreated<UnityUITemplates>.Instance.HasTemplateByName(DataObject.Template))
            {
                dataTemplate = Recycler.GetObject(UKUnitySingletonManuallyCreated<UnityUITemplates>.Instance.GetByName(DataObject.Template));
            }
            else dataTemplate = Recycler.GetObject(UKUnitySingletonManuallyCreated<UnityUITemplates>.Instance.GetByName(defaultTemplate));
            dataTemplate.transform.SetParent(transform);
            UnityUIHelper.ResetTransform(dataTemplate.transform);
            // Resets both the template and this object, so any earlier position is cleared until
            // LateUpdate places it again.
            UnityUIHelper.ResetTransform(transform);
            FrameLastChange = 0;
        }
    }

    private void LateUpdate()
    {
        if (FrameLastChange < DataObject.FrameLastChange)
        {
            FrameLastChange = DataObject.FrameLastChange;
            Refresh();
        }

        if (FixTargetObject) {
            // WorldOffset is added in world space before projecting, and LocalOffset in screen
            // space afterwards. The default places the HUD over a point 3 units above the target.
            transform.position = Camera.main.WorldToScreenPoint(FixTargetObject.transform.position + WorldOffset) + LocalOffset;
        }
    }

    public void Refresh()
    {
        // BroadcastMessage reaches this object and all its children, including private methods,
        // and does not fail when no component handles it.
        gameObject.BroadcastMessage("OnInfoTextChanged", SendMessageOptions.DontRequireReceiver);
    }

    public bool HasDataObject()
    {
        return DataObject != null && DataObject.KeyValueMap != null;
    }

    public string GetText()
    {
        if (DataObject != null) return DataObject.Text;
        return "";
    }

    public bool GetDataBool(string name)
    {
        // A missing data object or key gives false, just as the other getters give 0 or an empty
        // string.
        return HasDataObject() && DataObject.KeyValueMap.TryGetValue(name, out val) && val.AsBoolean();
    }

    public int GetDataInteger(string name)
    {
        if (HasDataObject() && DataObject.KeyValueMap.TryGetValue(name, out val)) return val.AsInteger();
        return 0;
    }

    public float GetDataFloat(string name)
    {
        if (HasDataObject() && DataObject.KeyValueMap.TryGetValue(name, out val)) return val.AsFloat();
        return 0f;
    }

    public string GetDataString(string name)
    {
        if (HasDataObject() && DataObject.KeyValueMap.TryGetValue(name, out val)) return val.AsString();
        return "";
    }
}
