/*
 * Keeps a registry of named debug toggles and commands, each tied to a lifecycle GameObject.
 * Callers register entries, then flip toggles or run commands by name. Each registration, state
 * change and cleanup raises the static EvOnChange event. Update drops an entry once its lifecycle
 * object has been destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DevTools : UKUnitySingletonManuallyCreated<DevTools>
{
    public List<Toggle> Toggles;
    public List<Command> Commands;

    /// <summary>
    /// Static, so listeners can subscribe without holding the instance; it carries no payload, so
    /// they re-read Toggles and Commands themselves.
    /// </summary>
    public static event Action EvOnChange;

    public class Toggle
    {
        public string Name;
        public bool State;
        public Action<bool> OnChangeCallback;
        public GameObject LifecycleObject;
    }

    public class Command
    {
        public string Name;
        public Action OnExecute;
        public GameObject LifecycleObject;
    }

    /// <summary>
    /// Adds a new entry without checking for duplicates, so two toggles with the same name can
    /// coexist, and lookups by name only ever reach the first one.
    /// </summary>
    public void RegisterToggle(string name, bool state, GameObject lifecycleObject, Action<bool> onChangeCallback)
    {
        if (Toggles == null)
        {
            Toggles = new List<Toggle>();
        }

        var it = new Toggle() {Name = name, LifecycleObject = lifecycleObject, State = state, OnChangeCallback = onChangeCallback};

        Toggles.Add(it);

        NotifyChange();
    }

    public void NotifyChange()
    {
        if (EvOnChange != null) EvOnChange();
    }

    public void RegisterCommand(string name, GameObject lifecycleObject, Action onExecute)
    {
        if (Commands == null)
        {
            Commands = new List<Command>();
        }

        var it = new Command() {Name = name, LifecycleObject = lifecycleObject, OnExecute = onExecute};

        Commands.Add(it);

        NotifyChange();
    }

    /// <summary>
    /// Does nothing for an unknown name or an unchanged value. An exception from the callback is
    /// logged, and listeners are still notified after the state has been stored.
    /// </summary>
    public void SetToggleState(string name, bool value)
    {
        var it = Toggles.FirstOrDefault(it1 => it1.Name == name);

        if (it != null && it.State != value)
        {
            it.State = value;

            try
            {
                it.OnChangeCallback(value);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            NotifyChange();
        }
    }

    /// <summary>
    /// An unknown name reads as false, the same as a toggle that is switched off.
    /// </summary>
    public bool GetToggleState(string name)
    {
        var it = Toggles.FirstOrDefault(it1 => it1.Name == name);

        if (it == null) return false;

        return it.State;
    }

    public void ExecuteCommand(string name)
    {
        var it = Commands.FirstOrDefault(it1 => it1.Name == name);

        if (it != null)
        {
            try
            {
                it.OnExecute();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Removes at most one dead entry per list per frame. In Unity, a destroyed GameObject compares
    /// equal to null, which is what the LifecycleObject check relies on.
    /// </summary>
    void Update()
    {
        if (Toggles != null)
        {
            foreach (var toggle in Toggles)
            {
                if (toggle.LifecycleObject == null)
                {
                    Toggles.Remove(toggle);
                    NotifyChange();

                    // Leaving the loop right after Remove avoids the exception that List throws
                    // when it is modified during a foreach; any other dead entries wait for later
                    // frames.
                    break;
                }
            }
        }

        if (Commands != null)
        {
            foreach (var cmd in Commands)
            {
                if (cmd.LifecycleObject == null)
                {
                    Commands.Remove(cmd);
                    NotifyChange();

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Notifies once at start so listeners that subscribed before any registration can build their
    /// initial view.
    /// </summary>
    private void Start()
    {
        NotifyChange();
    }
}
