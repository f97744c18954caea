/*
 * Adds per-level settings to Unity's quality levels, stored in an asset and published through the
 * static Current. Every level change goes through UpdateRuntimeQuality. It takes the entry at the
 * same index as the active quality level, makes it Current, and applies its ShaderLod to
 * Shader.globalMaximumLOD. The instance is registered when the asset is enabled, or at runtime
 * startup by loading it from Resources.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// see 
/// http://docs.unity3d.com/ScriptReference/Shader-globalMaximumLOD.html
/// </summary>
[Serializable]
public class QualityLevelExtension {
	public string Name;
    public int ShaderLod = 600;
    /// <summary>
    /// Read by GrassPatch to keep every nth grid cell: 1 keeps all of them and 3 keeps a third.
    /// </summary>
    public int GrassDrawNth = 1;
}

public class QualitySettingsExtension : ScriptableObject {
    /// <summary>
    /// The first asset enabled or loaded becomes the instance; later ones only refresh the
    /// settings.
    /// </summary>
    private static QualitySettingsExtension Instance;

	public string CurrentLevel {
		get; private set;
	}

    public List<QualityLevelExtension> QualityLevelExtensions = new List<QualityLevelExtension>();
    /// <summary>
    /// Starts as a default entry, so readers such as GrassPatch work before any asset has loaded.
    /// </summary>
    public static QualityLevelExtension Current = new QualityLevelExtension();

	public void IncreaseLevel(bool expensiveChanges) {
		QualitySettings.IncreaseLevel(expensiveChanges);
		UpdateRuntimeQuality();
	}

	public void DecreaseLevel(bool expensiveChanges) {
		QualitySettings.DecreaseLevel(expensiveChanges);
		UpdateRuntimeQuality();
	}
	public void SetQualityLevel(int index, bool expensiveChanges) {
		QualitySettings.SetQualityLevel(index, expensiveChanges);
		UpdateRuntimeQuality();
	}

    public void UpdateRuntimeQuality() {
        int id = QualitySettings.GetQualityLevel();
		CurrentLevel = QualitySettings.names[id];
		// Entries match quality levels by index. With 3 entries and level 4, Current keeps its
		// previous value and the warning below is logged.
		if (QualityLevelExtensions.Count > id) {
			Current = QualityLevelExtensions[id];
		}
		Debug.Log("Current QualityLevel: " + CurrentLevel);

		if (QualityLevelExtensions.Count > id) {
			Shader.globalMaximumLOD = QualityLevelExtensions[id].ShaderLod;
		} else {
			Debug.LogWarning("No QualityLevelExtension for level " + CurrentLevel + " (#"+id+")");
		}
    }

    void OnEnable() {
		if (QualitySettingsExtension.Instance == null) {
			QualitySettingsExtension.Instance = this;
			SynchronizeToQualitySettingsIfInEditor();
        }
        UpdateRuntimeQuality();
    }

	[RuntimeInitializeOnLoadMethod]
    private static void Init() {
        if (QualitySettingsExtension.Instance == null) {
			// Loads Assets/Resources/QualitySettingsExtensions.asset by its Resources path.
			QualitySettingsExtension.Instance = Resources.Load<QualitySettingsExtension>("QualitySettingsExtensions");
            if (QualitySettingsExtension.Instance == null) {
				Debug.LogError("No QualitySettingsExtension at Assets/Resources/QualitySettingsExtensions.asset");
                return;
            }
        }
		// Also runs when OnEnable has already registered the instance, so UpdateRuntimeQuality can
		// run twice at startup.
		Instance.SynchronizeToQualitySettingsIfInEditor();
        Instance.UpdateRuntimeQuality();
    }


	private void SynchronizeToQualitySettingsIfInEditor() {
	}

}
