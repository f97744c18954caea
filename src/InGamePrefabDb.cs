/*
 * Finds prefabs in the Prefabs list by name. The given names are tried in order and the first
 * match is returned. Each missing name logs a warning, and an exception listing all names is
 * thrown when none match. The cached variant keeps per-name lookups in a cache.
 */
using System.Collections.Generic;
using TalGameCommon.Utils;
using UnityEngine;

public class InGamePrefabDb : UKUnitySingletonManuallyCreated<InGamePrefabDb> {
	public List<GameObject> Prefabs;

    public static bool IsLoggingMissingAssets = true;

    private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(InGamePrefabDb));

    public GameObject FindPrefabByName(params string[] names) {
		foreach (var name in names) {
            foreach (var it in Prefabs) {
                // Null entries are skipped, and with duplicate names the first in the list wins.
                if (it != null && it.name == name) return it;
            }

		    if (IsLoggingMissingAssets && log.IsWarnEnabled) log.WarnFormat("prefab {0} not found", name);
        }

        throw new TalGameException(string.Format("prefab with name {0} not found", string.Join(", ", names)));
	}

    private UKCache<string, GameObject> cache;

    public GameObject FindPrefabByNameCached(params string[] names) {
        // Created on first call; its loader scans Prefabs the same way and yields null for an
        // unknown name.
        if (cache == null) {
            cache = new UKCache<string, GameObject>(name => {
                foreach (var it in Prefabs) {
                    if (it != null && it.name == name) return it;
                }
                return null;
            });
        }

        foreach (var name in names) {
            var res = cache.Get(name);
            if (res != null) return res;

            if (IsLoggingMissingAssets && log.IsWarnEnabled) log.WarnFormat("prefab {0} not found", name);
        }

        throw new TalGameException(string.Format("prefab with name {0} not found", string.Join(", ", names)));
    }
}
