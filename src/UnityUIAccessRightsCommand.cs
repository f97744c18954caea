/*
 * Button handler that forwards to the UnityUIAccessRights on a parent. With AccessAll set it calls
 * the everyone change; otherwise it passes the InputField text as a name. AccessAllow chooses
 * allow or deny.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnityUIAccessRightsCommand : MonoBehaviour
{
    public InputField Input;
    public bool AccessAllow;
    public bool AccessAll;

    private UnityUIAccessRights accessRights;
    
    private void Start()
    {
        // Looked up once; if no parent has the component, OnExecute does nothing.
        accessRights = GetComponentInParent<UnityUIAccessRights>();
    }
    
    public void OnExecute()
    {
        if (accessRights != null)
        {
            if (AccessAll)
                accessRights.ChangeAccessAll(AccessAllow);
            else
                accessRights.ChangeAccessByName(Input.text, AccessAllow);
        }
    }

}
