/*
 * Declares a MonoBehaviour with no fields or behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using TalGameCommon.Data.Item;
using PrilaRia;
using TalGameCommon.Utils;

public class UnityUIInventory : MonoBehaviour {
}
