using UnityEngine;
using UnityEngine.UI;
using TalGame.Common;

[RequireComponent(typeof(Text))]
public class UnityUIBuildInfo : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Set once at startup; the build text is not refreshed afterwards.
        GetComponent<Text>().text = BuildInfo.Text();
    }

    public bool IsLive { get { return BuildInfo.IsLive(); } }
    /// <summary>
    /// Always the inverse of IsLive, so exactly one of the two is true.
    /// </summary>
    public bool IsDev { get { return !BuildInfo.IsLive(); } }
}
