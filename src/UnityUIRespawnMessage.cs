/*
 * Each time the object is enabled, picks a random non-blank line from a text asset and shows it
 * inside the localized respawn message, together with the key name bound to SKILL_NUMBER_12.
 */
using TalGameCommon.Utils;
using System;
using System.Linq;
using PrilaRia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnityUIRespawnMessage : MonoBehaviour
{
	public TextAsset TextFile;
	public Text TextMessage;
	
	string screenHint;
	string[] screenHints;

	void OnEnable()
	{
		RandomizeMessage();
		
		UnityUIHelper.SetTextFormat(TextMessage, Tr._("HUD.RESPAWN_INFO"), Tr._(screenHint), UKUnitySingletonManuallyCreated<InputManager>.Instance.KeyCodeToString(UKUnitySingletonManuallyCreated<InputManager>.Instance.GetKeyCode(InputManager.Button.SKILL_NUMBER_12)));
	}
	
	public void RandomizeMessage()
	{
		// Splits on '\n' and keeps every line that has non-space content. The kept line is not
		// trimmed, so a trailing '\r' stays with it.
		screenHints = (from line in TextFile.text.Split('\n') where line != null && line.Trim().Length > 0 select line).ToArray();
		// With no usable lines, screenHint keeps its previous value, which is null before the
		// first pick.
		if (screenHints.Length > 0)
		{
			screenHint = screenHints[UnityEngine.Random.Range(0, screenHints.Length)];
		}
	}
}
