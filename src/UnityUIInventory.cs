using UnityEngine;
using UnityEngine.UI;
using TalGameCommon.Data.Item;
using TalGameCommon.Data.Message;
using PrilaRia;
using TalGameCommon.Utils;

/// <summary>
/// Empty behaviour.
/// </summary>
public class UnityUIInventory : MonoBehaviour {
}
