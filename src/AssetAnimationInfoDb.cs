using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class AssetSkillAnimationInfo
{
	/// <summary>
	/// Skill numbers are group number times this plus the position within the group.
	/// </summary>
	public const int NumberSize = 1000;

	[Serializable]
	public class AnimEvent
	{
		public string Name;
		public float Value;
		public float Delay;
		public AnimEventType Type;
		public bool IsBroadcast;
	}

	public enum AnimEventType { ENTER, EXIT, }

	public string Name;
	public AnimationClip ClipIntro;
	public List<AnimEvent> ClipIntroEvents;
	public AnimationClip ClipMiddle;
	public List<AnimEvent> ClipMiddleEvents;
	public AnimationClip ClipOutro;
	public List<AnimEvent> ClipOutroEvents;
	public AnimationClip ClipOutroCancel;
	public List<AnimEvent> ClipOutroCancelEvents;
	public float SpeedIntro;
	[FormerlySerializedAs("Speed")]
	public float SpeedMiddle;
	public float SpeedOutro;
	public float SpeedOutroCancel;
	public float DurationToExitEarlier;
	public bool IsFullBody;
	public bool IsWeaponHidden;
	public float OutroFinishCastTime;
	public float EnforcedMinTime;
	public AnimationClip WeaponClipMiddle;
	public float WeaponSpeedMiddle;
	public string GroupName;
	public int GroupNumber;
	public int SkillNumber;
	[Header("Skill Types: 0 - Near, 1 - Range, 2 - Cast, 3 - Dance")]
	public int SkillType;
}
public class AssetAnimationInfoDb : MonoBehaviour
{
	public AssetSkillAnimationInfo[] SkillAnimationInfos;
	public string InspectorFilter;

	const string DefaultGroupName = "basic";

	/// <summary>
	/// Sorts by name, with unprefixed names placed in the "basic" group, then assigns group and
	/// skill numbers in that order.
	/// </summary>
	public void Sort()
	{
		List<AssetSkillAnimationInfo> list = new List<AssetSkillAnimationInfo>(SkillAnimationInfos);
		list.Sort((x, y) => {
			string xName = GetSortingName(x.Name);
			string yName = GetSortingName(y.Name);
			return System.StringComparer.InvariantCulture.Compare(xName, yName);
		});

		//Assign numbers
		string lastGroupName = "";
		int lastGroupNumber = 0;
		int numberInGroup = 0;
		foreach (AssetSkillAnimationInfo info in list)
		{
			string groupName = DefaultGroupName;
			// The group is the text before the first '-'; a leading '-' or no '-' gives the
			// default group.
			int x = info.Name.IndexOf('-');
			if (x > 0)
			{
				groupName = info.Name.Substring(0, x);
			}

			if (lastGroupName != groupName)
			{
				lastGroupName = groupName;
				// Group numbers start at 1, so the first skill is 1001, the second in that group
				// 1002 and the next group starts at 2001.
				lastGroupNumber++;
				numberInGroup = 0;
			}
			numberInGroup++;

			info.GroupName = lastGroupName;
			info.GroupNumber = lastGroupNumber;
			info.SkillNumber = (lastGroupNumber) * AssetSkillAnimationInfo.NumberSize + numberInGroup;
		}

		SkillAnimationInfos = list.ToArray();
	}

	//If name has no 'xxx-' part, put that into a hypothetical 'basic' group to sort them first
	string GetSortingName(string name)
	{
		if (!name.Contains("-"))
		{
			name = DefaultGroupName + "-" + name;
		}
		return name;
	}
}
