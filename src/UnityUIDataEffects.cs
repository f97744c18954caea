/*
 * Keeps a list of active effects with their remaining times and raises EvRebuid from Update when
 * the list changed, at most once per frame. The update methods only set a dirty flag; Update
 * clears it and calls Rebuild, so several updates in one frame raise a single event. The flag
 * starts set, so the first Update always raises it.
 */
using System;
using System.Collections.Generic;
using log4net;
using PrilaRia;
using TalGameCommon.Data;
using UnityEngine;

public class UnityUIDataEffects : MonoBehaviour
{
	private static readonly ILog log = LogManager.GetLogger (typeof(UnityUIDataEffects));

    private bool isDirty = true;

	[Serializable]
	public struct EffectEntry
	{
		public EffectType Type;
		public double TimeUntil;
	}

	public event Action EvRebuid;

	public List<EffectEntry> Effects = new List<EffectEntry>();

	private void Update ()
	{
	    if (isDirty)
	    {
	        isDirty = false;
	        Rebuild();
	    }
	}

	public void SortEffects()
	{
        // Orders by ascending remaining time and does not mark the list dirty.
        Effects.Sort((e1, e2) => e1.TimeUntil.CompareTo(e2.TimeUntil));
	}

	public void UpdateDataSimple (List<EffectType> effects)
	{
		// Only a change in count marks dirty here; swapping one effect for another at the same
		// count does not.
		if (Effects.Count != (effects != null ? effects.Count : 0))
		{
            isDirty = true;
		}

		Effects.Clear();
		if (effects != null)
		{
            foreach (var effect in effects)
			{
				Effects.Add(new EffectEntry
				                {
				                    Type = effect,
				                    TimeUntil = 0
				                });
			}
		}
	}

    public void UpdateData(global::TalGameCommon.Data.Effects effects)
    {
        if (Effects.Count != (effects != null && effects.List != null ? effects.List.Count : 0))
        {
            isDirty = true;
        }

        if (effects != null && effects.List != null)
        {
            // Resizes the list in place so each index can be compared with its previous entry.
            while (Effects.Count > effects.List.Count)
            {
                Effects.RemoveAt(Effects.Count - 1);
            }
            while (Effects.Count < effects.List.Count)
            {
                Effects.Add(default(EffectEntry));
            }

            for (var i = 0; i < effects.List.Count; ++i)
            {
                var entry = effects.List[i];
                var timeLeft = entry.ActiveUntilTime - Game.Instance.GameTimeLocalExtrapolated;

                if (Effects[i].Type != entry.Type) isDirty = true;
                // Also dirty when the remaining time fell, e.g. stored 5.0 and new 4.8; a rise
                // alone does not mark it.
                if (Effects[i].TimeUntil > timeLeft) isDirty = true;

                Effects[i] = new EffectEntry
                                   {
                                       Type = entry.Type,
                                       TimeUntil = timeLeft
                                   };
            }
        }
        else
        {
            if (Effects.Count > 0)
            {
                Effects.Clear();
                isDirty = true;
            }
        }
    }

    public void MarkDirty ()
    {
        isDirty = true;
    }

	public void Rebuild ()
	{
		if (log.IsDebugEnabled) log.Debug("rebuild effects");
		if (EvRebuid != null)
		{
			EvRebuid();
		}
	}
}
