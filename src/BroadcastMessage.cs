/*
 * Do sends the configured Message name through UKMessenger.Broadcast, reaching listeners
 * registered under that name, such as Bot's disconnect handler.
 */
using UnityEngine;

public class BroadcastMessage : MonoBehaviour
{
	public string Message;

	public void Do()
	{
		UKMessenger.Broadcast(Message);
	}
}
