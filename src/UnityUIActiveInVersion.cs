/*
 * At Start, shows or hides this object once according to the build type. The checks run in the
 * order live, dev, staging, so the first match decides which flag is used. InElse covers any other
 * build.
 */
using TalGame.Common;
using UnityEngine;

public class UnityUIActiveInVersion : MonoBehaviour 
{
    public bool InDev = false;
    public bool InStaging = false;
    public bool InLive = false;
    public bool InElse = false;

    private void Start()
    {
        if (BuildInfo.IsLive())
        {
            gameObject.SetActive(InLive);
        }
        else if (BuildInfo.IsDev())
        {
            gameObject.SetActive(InDev);
        }
        else if (BuildInfo.IsStaging())
        {
            gameObject.SetActive(InStaging);
        }
        else
        {
            gameObject.SetActive(InElse);
        }
    }
}
