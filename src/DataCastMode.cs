/*
 * Keeps the user's per-skill input mode (KeyPress, KeyRelease or Both), stores it in a binary file
 * through protobuf, and pushes it into InputReader. Loading runs at Start and again on every entry
 * to the InGame state, and it waits until input, storage and skill definitions exist. SetSkill
 * changes one entry, reapplies all skills and saves.
 */
using TalGameCommon.Data;
using System.Collections.Generic;

using ProtoBuf;
using TalGameCommon.Utils;
using System.Collections;
using log4net;
using PrilaRia;

/**
 * Stores button press or release setrring per skill.
 */
public class DataCastMode : UKUnitySingletonManuallyCreated<DataCastMode>
{
    private readonly static ILog log = LogManager.GetLogger( typeof( DataCastMode ) );
    const string CAST_MODE_FILE = "castmode.config";

    [ProtoContract]
    class StorageData
    {
        /// <summary>
        /// Existing files are keyed by tag 3, so the tag must not change. OverwriteList makes the
        /// deserialized map replace the initialized empty dictionary instead of being merged into
        /// it.
        /// </summary>
        [ProtoMember( 3, OverwriteList = true )]
        public Dictionary<int, SkillDefinition.InputModeDefaultType> PerSkillSetting = new Dictionary<int, SkillDefinition.InputModeDefaultType>();
    }

    /// <summary>
    /// Only skills with an explicit user choice have an entry; a missing key means the skill
    /// definition's default applies.
    /// </summary>
    Dictionary<int, SkillDefinition.InputModeDefaultType> perSkillSetting = new Dictionary<int, SkillDefinition.InputModeDefaultType>();

    int loadGeneration;

    void Start()
    {
        UKMessenger.AddListener<PrilaRia.GameState>( "state.enter", this.gameObject, ( gameState ) =>
        {
            if ( gameState == PrilaRia.GameState.InGame )
            {
                this.StartCoroutine( this.CoLoadAndApply() );
            }
        } );

        this.StartCoroutine( this.CoLoadAndApply() );
    }

    IEnumerator CoLoadAndApply()
    {
        // A newer load makes any earlier load that is still waiting stop, so only one runs at a time.
        int generation = ++loadGeneration;
        // Checks once per frame until all four dependencies exist.
        while ( UKUnitySingletonManuallyCreated<InputReader>.Instance == null || Storage.Instance == null || UKUnitySingletonManuallyCreated<Skills>.Instance == null || UKUnitySingletonManuallyCreated<Skills>.Instance.SkillDefinitions == null )
        {
            yield return null;
            if ( generation != loadGeneration )
                yield break;
        }

        TryToLoad();
        ApplySettings();
    }

    bool TryToLoad()
    {
        if ( log.IsInfoEnabled ) log.InfoFormat( "load cast mode file {0}", CAST_MODE_FILE );
        // When no file exists, the in-memory settings stay as they are and the method returns
        // false.
        if ( Storage.Instance.Exists( CAST_MODE_FILE ) )
        {
            var o = TalGameCommon.Data.Data.Deserialize<StorageData>( Storage.Instance.LoadBinary( CAST_MODE_FILE ) );
            perSkillSetting = o.PerSkillSetting != null ? o.PerSkillSetting : new Dictionary<int, SkillDefinition.InputModeDefaultType>();
            return true;
        }
        return false;
    }

    void Save()
    {
        if ( log.IsInfoEnabled ) log.InfoFormat( "save cast mode file {0}", CAST_MODE_FILE );
        StorageData data = new StorageData();
        data.PerSkillSetting = perSkillSetting;
        Storage.Instance.SaveBinary( CAST_MODE_FILE, TalGameCommon.Data.Data.Serialize( data ) );
    }

    public SkillDefinition.InputModeDefaultType? GetSkill( int skillDefId )
    {
        // Returns null when the user has no override for this skill, not the skill's default mode.
        if ( perSkillSetting.ContainsKey( skillDefId ) )
            return perSkillSetting[skillDefId];
        return null;
    }

    public void SetSkill( int skillDefId, SkillDefinition.InputModeDefaultType? setting )
    {
        if ( setting == null )
            perSkillSetting.Remove( skillDefId );
        else
            perSkillSetting[skillDefId] = setting.Value;
        // Applying before saving updates input at once, and each call rewrites the whole file.
        ApplySettings();
        Save();
    }

    public void ApplySettings()
    {
        if ( UKUnitySingletonManuallyCreated<InputReader>.Instance == null )
            return;
        if ( UKUnitySingletonManuallyCreated<Skills>.Instance == null )
            return;
        if ( UKUnitySingletonManuallyCreated<Skills>.Instance.SkillDefinitions == null )
            return;
        var reader = UKUnitySingletonManuallyCreated<InputReader>.Instance;

        // All overrides are cleared, then each defined skill gets an explicit mode: the user's
        // choice if present, otherwise its InputModeDefault. A removed choice therefore reverts to
        // the default.
        reader.ClearUserOverrideInputModes();
        foreach ( var skillDef in UKUnitySingletonManuallyCreated<Skills>.Instance.SkillDefinitions.Definitions )
        {
            var mode = skillDef.InputModeDefault;
            if ( perSkillSetting.ContainsKey( skillDef.Id ) )
                mode = perSkillSetting[skillDef.Id];
            reader.SetUserOverrideInputMode( skillDef.Id, mode );
        }
    }

    public SkillDefinition.InputModeDefaultType? GetNextMode( SkillDefinition.InputModeDefaultType? currentMode )
    {
        // Cycles null, KeyPress, KeyRelease, Both and back to null, where null means no user
        // override; any other value also returns null.
        if ( currentMode == null )
            return SkillDefinition.InputModeDefaultType.KeyPress;

        switch ( currentMode.Value )
        {
            case SkillDefinition.InputModeDefaultType.KeyPress:
                return SkillDefinition.InputModeDefaultType.KeyRelease;
            case SkillDefinition.InputModeDefaultType.KeyRelease:
                return SkillDefinition.InputModeDefaultType.Both;
            case SkillDefinition.InputModeDefaultType.Both:
                return null;
            default:
                return null;
        }
    }
}
