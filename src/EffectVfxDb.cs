using System;
using TalGameCommon.Data;
using UnityEngine;

/// <summary>
/// What a body shows and plays while it carries a status effect (AttachedEffectVfxs), one entry per
/// effect type.
/// </summary>
public class EffectVfxDb : MonoBehaviour
{
	[Serializable]
	public class EffectVfxDbEntry
	{
		public EffectType Effect;
		/// <summary>
		/// Attached to the body while the effect lasts; may be null.
		/// </summary>
		public GameObject Prefab;
		public string SoundStart;
		public string SoundLoop;
		public string SoundEnd;
		/// <summary>
		/// Sent to the attached object when the effect ends, with PlayOutroEffect as its argument.
		/// </summary>
		public string DestroyMessage;
		public bool PlayOutroEffect;
		/// <summary>
		/// Seconds the attached object lives on after the effect ended, for its outro.
		/// </summary>
		public float DestroyTimeout;
	}

	public EffectVfxDbEntry[] Entries;

	/// <summary>
	/// Returns the first entry for this effect type, or null if there is none.
	/// </summary>
	public EffectVfxDbEntry FindEntry(EffectType effect)
	{
		if (Entries == null) return null;
		foreach (EffectVfxDbEntry e in Entries)
		{
			if (e.Effect == effect) return e;
		}
		return null;
	}
}
