/*
 * Stores key, type and value entries, with every value kept as a string whatever its declared
 * type, and maps InitialEntity.ValueType onto its own ValueType enum.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TalGameCommon.Data;

public class WBEntityScriptContext : MonoBehaviour
{
    public enum ValueType
    {
        BOOL = 0,
        FLOAT = 1,
        STRING = 2,
        TABLE = 3,
    };

    [Serializable]
    public struct ContextValue
    {
        public string Key;
        public ValueType Type;
        public string Value;
    }

    public List<ContextValue> Values;

    /// <summary>
    /// Each known member maps to the member of the same name; any other value falls back to STRING.
    /// </summary>
    public static ValueType ConvertType(InitialEntity.ValueType valueType)
    {
        switch (valueType)
        {
            case InitialEntity.ValueType.BOOL: return ValueType.BOOL;
            case InitialEntity.ValueType.FLOAT: return ValueType.FLOAT;
            case InitialEntity.ValueType.STRING: return ValueType.STRING;
            case InitialEntity.ValueType.TABLE: return ValueType.TABLE;
            default: return ValueType.STRING;
        }
    }

}
