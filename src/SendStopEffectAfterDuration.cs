/*
 * After an effect's duration plus Timeout (for example 2 + 0.5 = 2.5 seconds), broadcasts
 * StopEffect to this object and its children.
 */
using UnityEngine;

public class SendStopEffectAfterDuration : MonoBehaviour
{
	public float Timeout;

	public void SetParameter(VfxManager.EffectParameter param)
	{
		Invoke ("SendStopEffect", param.Duration + Timeout);
	}

	public void SendStopEffect()
	{
		gameObject.BroadcastMessage("StopEffect");
	}
}
