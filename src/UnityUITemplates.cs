/*
 * Looks up UI prefabs by name and falls back to Fallback when none match. Start indexes Templates
 * by GameObject name, where a later entry overwrites an earlier one with the same name. GetByNames
 * tries each name in order and returns the first hit. InstantiateByNames clones whatever
 * GetByNames returns.
 */
using log4net;
using System.Collections.Generic;
using UnityEngine;

// get the templates that the user can add from here
public class UnityUITemplates : UKUnitySingletonManuallyCreated<UnityUITemplates>
{
    private static readonly ILog log = LogManager.GetLogger(typeof(UnityUITemplates));

    public List<GameObject> Templates;
    // if template doesn't exist - use the fallback prefab!
    public GameObject Fallback;

    Dictionary<string, GameObject> quickAccess = new Dictionary<string, GameObject>();

    void Start()
    {
        foreach (var go in Templates)
        {
            quickAccess[go.name] = go;
        }
    }

    public GameObject GetByName(string name)
    {
        return GetByNames(name);
    }

    public GameObject GetByNames(params string[] names)
    {
        GameObject result = null;
        foreach (var name in names)
        {
            // Null names are skipped. Before Start runs, the dictionary is empty, so every lookup
            // falls through to Fallback.
            if (quickAccess != null && name != null && quickAccess.TryGetValue(name, out result))
            {
                // Resets the stored template's own RectTransform rather than a copy, so clones
                // made afterwards start at zero position and size.
                var rectTransform = result.GetComponent<RectTransform>();
                if (rectTransform != null)
                {
                    rectTransform.position = new Vector3(0, 0, 0);
                    rectTransform.anchoredPosition = new Vector2(0, 0);
                    rectTransform.sizeDelta = new Vector2(0, 0);
                }
                return result;
            }
        }

        if (log.IsWarnEnabled)
        {
            log.WarnFormat("Template {0} not found!", string.Join(", ", names));
        }
        // Example: GetByNames("a", "b") with neither registered logs "Template a, b not found!"
        // when warnings are enabled, then returns Fallback.
        return Fallback;
    }

    public GameObject InstantiateByNames(params string[] names)
    {
        return Instantiate(GetByNames(names));
    }

    public bool HasTemplateByName(string name)
    {
        return quickAccess != null && name != null && quickAccess.ContainsKey(name);
    }
}
