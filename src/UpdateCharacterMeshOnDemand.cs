/*
 * Keeps a character's mesh in step with its BodyState by asking the SkinnedMeshBaker for a new
 * bake whenever armor, weapon or other-asset override differs from what was last requested.
 * Requests wait while the factory is missing or has already baked this frame. A non-empty override
 * takes precedence over armor and weapon. Armor and weapon names are resolved against the
 * databases, with fallbacks by type and a final default to the first entry.
 */
using UnityEngine;
using log4net;
using System.Linq;
using System.Collections.Generic;

[RequireComponent(typeof(BodyState))]
[RequireComponent(typeof(SkinnedMeshBaker))]
public class UpdateCharacterMeshOnDemand : MonoBehaviour
{
  public AssetArmorDb ArmorDb;
  public AssetWeaponDb WeaponDb;

  BodyState bodyState;
  SkinnedMeshBaker skinnedMeshBaker;

  private static readonly ILog log = LogManager.GetLogger(typeof(UpdateCharacterMeshOnDemand));

  void Awake()
  {
    bodyState = GetComponent<BodyState>();
    skinnedMeshBaker = GetComponent<SkinnedMeshBaker>();
  }

  TalGameCommon.Data.Armor lastBakedArmor;
  TalGameCommon.Data.Weapon lastBakedWeapon;
  string lastBakedOtherAssetOverride;

  /// <summary>
  /// True when any of the three tracked values differs from the values recorded at the last
  /// request.
  /// </summary>
  public bool IsBakeNecessary
  {
    get
    {
      return
        !bodyState.Armor.Equals(lastBakedArmor) ||
        !bodyState.Weapon.Equals(lastBakedWeapon) ||
        bodyState.OtherAssetOverride != lastBakedOtherAssetOverride;
    }
  }

  void Update()
  {
    if (IsBakeNecessary && (SkinnedMeshFactory.Instance != null && SkinnedMeshFactory.Instance.IsPossibleToBakeThisFrame))
    {
      if (log.IsDebugEnabled) log.DebugFormat("armor last={0} next={1}", lastBakedArmor, bodyState.Armor);
      if (log.IsDebugEnabled) log.DebugFormat("weapon last={0} next={1}", lastBakedWeapon, bodyState.Weapon);

      if (!string.IsNullOrEmpty(bodyState.OtherAssetOverride))
      {
        TryToBake(bodyState.OtherAssetOverride);
      }
      else
      {
        TryToBake(bodyState.Armor, bodyState.Weapon);
      }
      // The current values are recorded once the request is made, so the same state is not
      // requested again until one of them changes.
      lastBakedOtherAssetOverride = bodyState.OtherAssetOverride;
      lastBakedArmor = bodyState.Armor;
      lastBakedWeapon = bodyState.Weapon;

    }
  }

  void TryToBake(string otherAsset)
  {
    if (log.IsDebugEnabled) log.DebugFormat("requested bake: other={0}", otherAsset);
    skinnedMeshBaker.Bake(otherAsset);
  }

  void TryToBake(TalGameCommon.Data.Armor armorAsset, TalGameCommon.Data.Weapon weaponAsset)
  {
    if (log.IsDebugEnabled) log.DebugFormat("requested bake: weapon={0} armor={1} parts={2}",
        weaponAsset.Name, armorAsset.Name, armorAsset.Parts.ContentToString());

    // Starts from the first database entry and keeps the last match: an exact name match, or a
    // fallback entry whose type text equals the requested name.
    string weapon = WeaponDb.Weapons[0].Name;
    foreach (var w in WeaponDb.Weapons)
    {
      if (w.Name == weaponAsset.Name || (w.Type.ToString() == weaponAsset.Name && w.IsFallback)) weapon = w.Name;
    }

    string armor = ArmorDb.Armors[0].Name;
    foreach (var w in ArmorDb.Armors)
    {
      if (w.Name == armorAsset.Name || (w.Type.ToString() == armorAsset.Name && w.IsFallback)) armor = w.Name;
    }
    List<string> parts = new List<string>();

    // The resolved armor always comes from ArmorDb, so First finds it.
    var allParts = ArmorDb.Armors.First(it => it.Name == armor).SkinnedMeshRenderers;
    var skinPartList = allParts.Select(it => it.name);
    if (armorAsset.Parts != null)
    {
      foreach (var partEquipped in armorAsset.Parts)
      {
        // Only equipped parts that exist on the resolved armor are kept; if none match or Parts is
        // null, all of the armor's parts are used.
        if (skinPartList.Contains(partEquipped))
        {
          parts.Add(partEquipped);
        }
      }
    }
    if (parts.Count == 0) parts.AddRange(skinPartList);

    // The materials come from the armor's first renderer.
    skinnedMeshBaker.Bake(weapon, armor, parts.ToArray(), allParts[0].sharedMaterials);
    if (log.IsDebugEnabled)
      log.DebugFormat("used bake: weapon={0} armor={1} parts={2}", weapon, armor, parts.ContentToString());
  }
}
