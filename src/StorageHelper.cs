/*
 * Extension methods that store typed values in any IStorage by converting them to and from bytes
 * with the shared data serializer.
 */
using System;
using UnityEngine;

public static class StorageHelper{
    /// <summary>
    /// Returns defaultVal when the file is absent or when loading or deserializing throws; the
    /// exception is logged, not rethrown.
    /// </summary>
    public static T DataLoad<T>(this IStorage storage, string file, T defaultVal){
        try{
            if(storage.Exists(file)){
                return TalGameCommon.Data.Data.Deserialize<T>(storage.LoadBinary(file));
            }
            return defaultVal;
        }catch(Exception e){
            Debug.LogException(e);
            return defaultVal;
        }
    }

    /// <summary>
    /// Unlike DataLoad, failures here reach the caller.
    /// </summary>
    public static void DataSave<T>(this IStorage storage, string file, T val){
        storage.SaveBinary(file, TalGameCommon.Data.Data.Serialize(val));
    }
}
