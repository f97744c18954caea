/*
 * Plain data holders with no logic: GroupeeEntry stores one object's local transform, name, layer
 * and prefab, and Groupee holds an id, entries and baked state.
 */
using System.Collections.Generic;
using TalGameCommon.Utils;
using UnityEngine;

public class GroupeeEntry : ScriptableObject
{
	public Vector3				LocalPosition;
	public Quaternion			LocalRotation;
	public Vector3				LocalScale;
	public string				Name;
	public int					Layer = 0;

	public Transform			Prefab = null;
}

public class Groupee : MonoBehaviour
{
	public GameObject			Bake;
	public GameObject			Merged;

	public string				Id;
	public List<GroupeeEntry>	BakedEntries;
	public bool					IsBaked;
}
