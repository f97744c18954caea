using UnityEngine;


public class SwapsterUrlOpener : MonoBehaviour
{
    public string UrlConnected;
    public string UrlDisconnected;

    public string UrlFallback;
    
    public void OpenUrl()
    {
        UKUnitySingletonManuallyCreated<ProductsRestApi>.Instance.IsAccountConnected(UKUnitySingletonManuallyCreated<NewSession>.Instance.SessionId)
            .Done(connected =>
            {
                string url = UrlDisconnected;
                if (connected)
                    url = UrlConnected;

                try
                {
                    this.Open(string.Format(url, this.GetAccountName()));
                }
                catch
                {
                    this.Open(this.UrlFallback);
                }
            });
    }

    private void Open(string url)
    {
        Debug.Log(url);
        #if UNITY_WEBGL
        {
            BrowserCommunication.OpenNewTab(url);
        }
        #else
        Application.OpenURL(url);
        #endif
    }

    private string GetAccountName()
    {
#if UNITY_WEBGL
        return UserAuthStatic.Name;
#else
        return UKUnitySingletonManuallyCreated<NewSession>.Instance.Username;
#endif
    }
}
