/*
 * Shows a character's XP multiplier as a percentage text and tints the text and image by a boost
 * value. Both values are read each frame through reflection, from DataCharacter fields named by
 * ValueName and BoostName. The display is rebuilt only when a value changes by more than one
 * display unit, or after a language change resets the cached values.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TalGameCommon.Data;
using TalGameCommon.Game;
using TalGameCommon.Utils;
using TMPro;

public class UnityUIXPBoostHUD : MonoBehaviour
{
	public string				TextFormat = "Active XP {0}%";
	public float				Multiplier = 100f;

	public UnityUIDataCharacter	DataCharacter;
	public string				ValueName;
	public string				BoostName;
	public TextMeshProUGUI		TextInfo;
	public Image				ImageInfo;
	public Color				EqualColor = Color.white;
	public Color				LessColor = Color.grey;
	public Color				GreaterColor = Color.blue;
	private float				value = 0f;
	private float				boost = 0f;
	private FieldInfo			valueFieldInfo;
	private FieldInfo			boostFieldInfo;

	void Awake()
	{
		// Field lookups run once, so DataCharacter and both names must be set before Awake. The
		// fields must hold floats, because Update unboxes them as float.
		valueFieldInfo = DataCharacter.GetType().GetField(ValueName);
		boostFieldInfo = DataCharacter.GetType().GetField(BoostName);

		// -1 forces the first Update to refresh.
		value = -1f;
		boost = -1f;
	}

	void Start()
	{
		// When language changed, force refresh by putting values to -1 (an impossible value)
		UKMessenger.AddListener<string>("translation.language", gameObject, (lang) => {
			value = -1f;
			boost = -1f;
		});
	}

	void Update()
	{
		if (DataCharacter != null)
		{
			float newValue = (float)valueFieldInfo.GetValue(DataCharacter);
			float newBoost = (float)boostFieldInfo.GetValue(DataCharacter);

			// The threshold is one displayed step: with Multiplier 100 it is 0.01. A value of 1.25
			// then shows as "Active XP 125%".
			if (Mathf.Abs(newValue - value) > 1f / Multiplier || Mathf.Abs(newBoost - boost) > 1f / Multiplier)
			{
				value = newValue;
				boost = newBoost;

				// Text
				UnityUIHelper.SetText(TextInfo, Tr._(TextFormat, Mathf.Round(value * Multiplier)));

				// Color
				UnityUIHelper.SetColor(TextInfo, (boost == 1f) ? EqualColor : ((boost > 1f) ? GreaterColor : LessColor), 0.1f);
				UnityUIHelper.SetColor(ImageInfo, (boost == 1f) ? EqualColor : ((boost > 1f) ? GreaterColor : LessColor), 0.1f);
			}
		}
	}
}
