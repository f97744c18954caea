/*
 * Keeps UI settings as two name-to-Value maps: a default layer filled in code at Start, and a
 * custom layer stored as serialized binary in Storage under the key "ui.config". Readers call
 * GetCustomBool, which checks the custom layer first, then the default layer, then the caller's
 * fallback. SetCustomBool writes one entry into the custom layer and saves the whole layer, so
 * each change is persisted at once. Defaults exist only after Start has run, and Start ends by
 * loading the custom layer.
 */
using System.Collections.Generic;
using ProtoBuf;
using TalGameCommon.Data;
using TalGameCommon.Data.Scripting;

/**
 * Scripting Console UI Config Manager
 *
 * Its to push more static computational burden
 * off to config files for sake of speed, memory
 * and performance.
 * 
 * Defaults should be just like a config
 * should never be ever changing.
 *
 * Customs will be our layer that will be saved.
 */
public class UnityUIConfigManager : UKUnitySingletonManuallyCreated<UnityUIConfigManager>
{
    // Default
    [System.Serializable]
    [ProtoContract]
    public class UIConfig
    {
        /// <summary>
        /// OverwriteList makes protobuf-net replace the dictionary's contents on deserialize
        /// instead of merging into entries already present.
        /// </summary>
        [ProtoMember(1, OverwriteList = true)]
        public Dictionary<string, Value> NameValue = new Dictionary<string, Value>();
    }
    /// <summary>
    /// Start replaces this dictionary, so any default entries set before Start are dropped.
    /// </summary>
    public UnityUIConfigManager.UIConfig ConfigDefault;
    /// <summary>
    /// This is the only layer that is saved, and LoadCustom replaces the whole object when stored
    /// data exists.
    /// </summary>
    public UnityUIConfigManager.UIConfig ConfigCustom;
    
    void Start() 
    {
        // Dictionary.Add throws on a repeated key, so each name below may appear only once.
        ConfigDefault.NameValue = new Dictionary<string, Value>();

        // HUDs
        ConfigDefault.NameValue.Add("opportunity.hud.fold", Value.Boolean(true));
        
        ConfigDefault.NameValue.Add("eventschedule.hud.fold", Value.Boolean(true));
        ConfigDefault.NameValue.Add("challenge.hud.fold", Value.Boolean(true));
        ConfigDefault.NameValue.Add("worldend.hud.fold", Value.Boolean(true));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.fold", Value.Boolean(true));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.player.visible", Value.Boolean(true));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.party.visible", Value.Boolean(true));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.clan.visible", Value.Boolean(true));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.mobs.visible", Value.Boolean(true));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.resource.visible", Value.Boolean(true));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.settlement.visible", Value.Boolean(true));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.respawn.visible", Value.Boolean(true));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.mobcamp.visible", Value.Boolean(true));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.stash.visible", Value.Boolean(true));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.carcass.visible", Value.Boolean(true));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.meteor.visible", Value.Boolean(true));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.caravan.visible", Value.Boolean(true));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.donations.visible", Value.Boolean(true));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.debris.visible", Value.Boolean(true));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.poi.visible", Value.Boolean(true));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.other.visible", Value.Boolean(true));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.textmarker.visible", Value.Boolean(true));
        // These three overlays are the only defaults set to hidden.
        ConfigDefault.NameValue.Add("worldmapinfo.hud.materials.visible", Value.Boolean(false));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.ingredients.visible", Value.Boolean(false));
        ConfigDefault.NameValue.Add("worldmapinfo.hud.pigments.visible", Value.Boolean(false));

        // Loading runs after the defaults are filled, so a stored custom value, when present, wins
        // in GetCustomBool.
        LoadCustom();
    }
    
    public bool HasCustomBool(string name)
    {
        return ConfigCustom.NameValue != null && ConfigCustom.NameValue.ContainsKey(name);
    }
    
    public void SetCustomBool(string name, bool val)
    {
        if (ConfigCustom.NameValue == null)
        {
            ConfigCustom.NameValue = new Dictionary<string, Value>();
        }
        ConfigCustom.NameValue[name] = Value.Boolean(val);
        SaveCustom();
    }
    
    /// <summary>
    /// Example: with no custom entry, "worldmapinfo.hud.pigments.visible" returns false from the
    /// default layer even if defaultValue is true; defaultValue is used only for names missing from
    /// both layers.
    /// </summary>
    public bool GetCustomBool(string name, bool defaultValue = false)
    {
        // Prefer Custom
        Value value;

        if(ConfigCustom.NameValue != null && ConfigCustom.NameValue.TryGetValue(name, out value))
        {
            return value.AsBoolean();
        }
        
        if(ConfigDefault.NameValue != null && ConfigDefault.NameValue.TryGetValue(name, out value))
        {
            return value.AsBoolean();
        }
        
        return defaultValue;
    }

    /// <summary>
    /// Reads only the default layer and returns false for unknown names, so an unknown name looks
    /// the same as a false default.
    /// </summary>
    public bool GetDefaultBool(string name)
    {
        Value value;
        return ConfigDefault.NameValue != null && ConfigDefault.NameValue.TryGetValue(name, out value) && value.AsBoolean();
    }

    /// <summary>
    /// Clears the custom layer in memory only; nothing is stored until the next SaveCustom or
    /// SetCustomBool.
    /// </summary>
    public void ResetCustom()
    {
        ConfigCustom.NameValue = new Dictionary<string, Value>();
    }
    
    public void LoadCustom()
    {
        var storage = Storage.Instance;
        var storageKey = @"ui.config";

        // With no stored entry, the current ConfigCustom is kept as it is.
        if (storage.Exists(storageKey))
        {
            ConfigCustom = Data.Deserialize<UIConfig>(storage.LoadBinary(storageKey));
        }
    }
    
    public void SaveCustom()
    {
        var storage = Storage.Instance;
        var storageKey = @"ui.config";
        storage.SaveBinary(storageKey, Data.Serialize(ConfigCustom));
    }
}
