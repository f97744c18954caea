/*
 * Debug overlay that, every RefreshTimeout seconds, formats average fps, ping and outgoing and
 * incoming network rates from a NetworkDebugGui into one line. It shows that line and attaches it
 * to feedback reports under the key "performance".
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

using TalGameCommon.Utils;

public class UnityUIPerformanceStats : MonoBehaviour
{
	public float RefreshTimeout = 1.0f;

	public Transform Panel;
	public Text Text;
	
	public NetworkDebugGui NetworkDebugGui;
	
	void Start()
	{
		InvokeRepeating("Refresh", RefreshTimeout, RefreshTimeout);
	}
	
	void Refresh()
	{
		if (NetworkDebugGui != null)
		{
			NetworkDebugGui thisNetworkDebugGui = NetworkDebugGui;
			
			// For example, 59.6 fps, 42.3 ms, 1.24 out and 3.5 in gives "60 fps | 42 ms | ^/v 1.2
			// / 3.5 k/s".
			string statsLine = string.Format("{0:0.} fps | {1:0.} ms | ^/v {2:0.0} / {3:0.0} k/s", 
				thisNetworkDebugGui.Stats_FpsAvg, 
				thisNetworkDebugGui.Stats_Ping,
				thisNetworkDebugGui.Stats_NetOutKS, 
				thisNetworkDebugGui.Stats_NetInKS
			);
			
			UnityUIHelper.SetText(Text, statsLine);
			
			PostFeedback.SetAdditionalValue("performance", statsLine);
		}
	}
	
	public bool IsVisible
	{
		get
		{
			if (Panel == null)
				return false;
				
			return Panel.gameObject.activeSelf;
		}
		set
		{
			// The text is refreshed before the panel is shown so that old stats are not displayed;
			// the getter treats a missing panel as hidden.
			if (value)
				Refresh();
			Panel.gameObject.SetActive(value);
		}
	}
}
