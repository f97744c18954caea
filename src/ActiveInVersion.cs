/*
 * Sets its GameObject active by build type, using the first match of live, dev, staging or else.
 * If InAdminCharacter is set, it also switches the object on when an is_admin_character client
 * message arrives.
 */
using TalGame.Common;
using UnityEngine;

public class ActiveInVersion : MonoBehaviour
{
    public bool InDev;
    public bool InStaging;
    public bool InLive;
    public bool InElse;
    public bool InAdminCharacter;

    void Start()
    {
        if (BuildInfo.IsLive())
            gameObject.SetActive(InLive);
        else if(BuildInfo.IsDev())
            gameObject.SetActive(InDev);
        else if (BuildInfo.IsStaging())
            gameObject.SetActive(InStaging);
        else
            gameObject.SetActive(InElse);

        if (InAdminCharacter)
        {
            // This only ever activates the object; nothing here deactivates it again.
            UKMessenger.AddListener<string>("client_custom", gameObject, (text) =>
            {
                if (text == "is_admin_character")
                {
                    gameObject.SetActive(true);
                }
            });
            
        }
    }
}
