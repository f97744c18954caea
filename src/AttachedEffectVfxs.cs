/*
 * Keeps reference-counted visual and sound effects attached to a body, with one Entry per
 * EffectType. Adds and removes go through EnsureEntry. The first add of a type spawns the prefab
 * and sounds found in EffectVfxDb, and the last remove tears them down and drops the entry. After
 * a remove leaves the table empty, the colour, bulge, brightness and saturation fields go back to
 * neutral values. A looping coroutine removes everything if BodyState reports no active effects
 * while entries remain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TalGameCommon.Data;
using UnityEngine;
using log4net;
using DarkTonic.MasterAudio;

[RequireComponent(typeof(BodyState))]
public class AttachedEffectVfxs: MonoBehaviour
{
  public Color MultiColor = Color.white;
  public float BulgeIntensity;
  public float Brightness = 1.0f;
  public float Saturation = 1.0f;
  public EffectVfxDb EffectVfxDb;
  private BodyState bodyState;
  public float CheckForNoEffectsTimeout = 3f;

  void Awake()
  {
    this.bodyState = GetComponent<BodyState>();
  }

  [NonSerialized]
  public Dictionary<EffectType, Entry> _entryTable = new Dictionary<EffectType, Entry>();

  /// <summary>
  /// Returns the existing entry, or stores a new one with Count 0, so callers can increment or
  /// decrement without checking first.
  /// </summary>
  Entry EnsureEntry(EffectType type)
  {
    if (!_entryTable.ContainsKey(type))
    {
      _entryTable[type] = new Entry
        {
          Count = 0,
          GameObject = null
        };
    }
    return _entryTable[type];
  }

  public void VfxAddEffect(EffectType type)
  {
    var e = EnsureEntry(type);
    e.Count++;
    // Only the add that raises Count to 1 spawns anything; later adds of the same type only count.
    if (e.Count <= 1)
    {
      CreateEffect(e, type);
    }
  }

  public void VfxRemoveEffect(EffectType type)
  {
    var e = EnsureEntry(type);
    e.Count--;
    // Removing a type that was never added makes a fresh entry, drops it to -1, then destroys and
    // removes it at once; its GameObject and DbEntry are null, so nothing is played.
    if (e.Count <= 0)
    {
      DestroyEffect(e, type);
      _entryTable.Remove(type);
    }
    CheckAndReset();
  }

	private void CheckAndReset()
  {
	  if (_entryTable == null || _entryTable.Count == 0)
    {
      MultiColor = Color.white;
      BulgeIntensity = 0;
      Brightness = 1;
      Saturation = 1;
    }
	}

  public void VfxRemoveAllEffects()
  {
    // The table is cleared after the loop rather than during it, so the enumeration is not
    // disturbed.
    foreach( var item in _entryTable)
    {
      DestroyEffect(item.Value, item.Key);
    }
    _entryTable.Clear();
    CheckAndReset();
  }
  

  void CreateEffect(Entry e, EffectType type)
  {
    var entry = EffectVfxDb.FindEntry(type);
    if (entry != null)
    {
      var myTransform = this.transform;

      e.DbEntry = entry;

      if (entry.Prefab != null)
      {
        e.GameObject = Instantiate(entry.Prefab, myTransform.position, Quaternion.identity);
        e.GameObject.transform.parent = myTransform;
        e.GameObject.transform.ResetTransformLocal();
        // Lets scripts on the spawned object receive this component; no receiver is required.
        e.GameObject.SendMessage("OnAttachedEffectVfxs", this, SendMessageOptions.DontRequireReceiver);
      }

      if (!string.IsNullOrEmpty(entry.SoundStart))
      {
        MasterAudio.PlaySound3DAtVector3AndForget(entry.SoundStart, myTransform.position);
      }

      if (!string.IsNullOrEmpty(entry.SoundLoop))
      {
        // Kept on the entry so that DestroyEffect can cancel the loop later.
        e.SoundCommand = new MasterAudioSoundCommand(entry.SoundLoop, this.transform.position, 0.2f);
        e.SoundCommand.Execute();
      }
    }
    else if (log.IsDebugEnabled)
    {
      log.DebugFormat("no vfx db entry for {0}", type);
    }
  }

  void DestroyEffect(Entry e, EffectType type)
  {
    if (e.GameObject != null)
    {
      if (!string.IsNullOrEmpty(e.DbEntry.DestroyMessage))
      {
        e.GameObject.SendMessage(e.DbEntry.DestroyMessage, e.DbEntry.PlayOutroEffect,
                                  SendMessageOptions.DontRequireReceiver);
      }

      e.GameObject.SendMessage("OnDetachEffectVfxs", this, SendMessageOptions.DontRequireReceiver);
      // Destruction is delayed by DestroyTimeout seconds, after the destroy and detach messages
      // have been sent.
      Destroy(e.GameObject, e.DbEntry.DestroyTimeout);
    }
    e.GameObject = null;

    if (e.DbEntry != null && !string.IsNullOrEmpty(e.DbEntry.SoundEnd))
    {
      MasterAudio.PlaySound3DAtVector3AndForget(e.DbEntry.SoundEnd, this.transform.position);
    }

    if (e.SoundCommand != null)
    {
      e.SoundCommand.Cancel();
    }
    e.SoundCommand = null;
  }

  public class Entry
  {
    public int Count;
    public GameObject GameObject;
    public EffectVfxDb.EffectVfxDbEntry DbEntry;
    public MasterAudioSoundCommand SoundCommand;

    public override string ToString()
    {
      return string.Format("{0} {1} {2} {3}", Count, GameObject != null ? GameObject.name : "??",
                           DbEntry != null ? (EffectType?) DbEntry.Effect : null, SoundCommand);
    }
  }

  void OnInitialBodySpawn(Body body)
  {
    if (body.Effects != null)
    {
      foreach (var effect in body.Effects)
      {
        VfxAddEffect(effect);
      }
    }
  }

  IEnumerator Start()
  {
    while (true)
    {
      // Checked every CheckForNoEffectsTimeout seconds for as long as the component lives; a
      // missing BodyState counts as zero active effects.
      yield return new WaitForSeconds(CheckForNoEffectsTimeout);
      var count = 0;
      if (bodyState != null && bodyState.ActiveEffects != null)
      {
        count = bodyState.ActiveEffects.Count;
      }

      if (_entryTable != null)
      {
        if (count == 0)
        {
          if (_entryTable.Count > 0)
          {
            if (log.IsWarnEnabled)
              log.Warn("vfx effect informations without active effects -> remove all");
            VfxRemoveAllEffects();
          }
        }
      }
    }
  }

  private static readonly ILog log = LogManager.GetLogger(typeof(AttachedEffectVfxs));
}
