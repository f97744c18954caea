/*
 * Singleton that produces character GameObjects and keeps the ones handed back in a keyed cache
 * for reuse. One Bake overload instantiates a named "other" asset directly. The other combines
 * chosen armor parts through SkinnedMeshCombiner and attaches main-hand and off-hand weapons. Both
 * overloads look up a key first, may add a shadow-casting copy of the renderer, and record which
 * key each object was built for. Return deactivates an object, files it under that key, and
 * destroys the oldest cached objects while the count is above CacheCapacity. Any Bake call clears
 * IsPossibleToBakeThisFrame until the next LateUpdate, so callers that check the flag trigger at
 * most one bake per frame.
 */
using UnityEngine;
using System.Collections.Generic;
using log4net;
using System;
using System.Linq;
using System.Text;

public class SkinnedMeshFactory : UKUnitySingletonManuallyCreated<SkinnedMeshFactory>
{
  private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

  public AssetWeaponDb Weapons;
  public AssetArmorDb Armors;
  public AssetOtherDb Others;

  /// <summary>
  /// Shader texture property names; each one gets its own atlas when combining.
  /// </summary>
  public string[] TextureNames;

  public string RootBoneName;
  public string TagTextureNameInShader;

  System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();

  public bool CreateShadowSkin;
  public string ShadowSkinLayer;
  public Material ShadowSkinMaterial;

  /// <summary>
  /// Bake calls, bakes that built a new object, and cache hits, also used to make object names
  /// unique.
  /// </summary>
  public int _bakeRequests;
  public int _bakeCounts;
  public int _cacheHits;

  /// <summary>
  /// The limit counts only objects sitting in the cache, not those handed out.
  /// </summary>
  public int CacheCapacity = 10; // maximum number of cached objects
  /// <summary>
  /// Total of all per-key lists, kept in step with bakedObjectsInCache.
  /// </summary>
  int numberOfCachedObjects;
  /// <summary>
  /// Per key, inactive objects waiting for reuse, taken from the front.
  /// </summary>
  Dictionary<string, System.Collections.Generic.LinkedList<GameObject>> cache = new Dictionary<string, System.Collections.Generic.LinkedList<GameObject>>();

  // inverse cache map for backward mapping
  Dictionary<GameObject, string> bakedObjectKeyMap = new Dictionary<GameObject,string>();
  /// <summary>
  /// Cached objects across all keys in the order they were returned, oldest first, which is the
  /// eviction order.
  /// </summary>
  LinkedList<GameObject> bakedObjectsInCache = new LinkedList<GameObject>();

  public bool IsPossibleToBakeThisFrame { get; private set; }

  void AddToCache(string key, GameObject o)
  {
    if (log.IsDebugEnabled) log.DebugFormat("AddToCache {0} {1}", key, o.name);
    if (!cache.ContainsKey(key)) cache[key] = new LinkedList<GameObject>();
    cache[key].AddLast(o);
    numberOfCachedObjects++;
    bakedObjectsInCache.AddLast(o);
  }

  void AddBakedObject(string key, GameObject o)
  {
    if (log.IsDebugEnabled) log.DebugFormat("AddBakedObject {0} {1}", key, o.name);
    bakedObjectKeyMap[o] = key;
  }

  GameObject TryToPopFromCache(string key)
  {
    if (cache.ContainsKey(key))
    {
      var list = cache[key];
      if (list.Count > 0)
      {
        // The oldest object for the key is reused; it keeps its bakedObjectKeyMap entry so it can
        // be returned again later.
        var result = list.First.Value;
        list.RemoveFirst();
        result.SetActive(true);
        numberOfCachedObjects--;
        // LinkedList.Remove by value searches the whole list, so this cost grows with the cache
        // size.
        bakedObjectsInCache.Remove(result);
        if (log.IsDebugEnabled)log.DebugFormat("PopFromCache {0} {1}", key, result.name);
        return result;
      }
    }
    return null;
  }

  /// <summary>
  /// The object must have come from Bake; otherwise the key lookup throws KeyNotFoundException.
  /// </summary>
  public void Return(GameObject bakedObject)
  {
    if (log.IsDebugEnabled) log.DebugFormat("Return {0}", bakedObject.name);
    // Components under the object get a chance to reset before it goes inactive.
    bakedObject.BroadcastMessage("OnSkinnedMeshFactoryReturnToCache", SendMessageOptions.DontRequireReceiver);
    bakedObject.transform.parent = this.transform;
    bakedObject.SetActive(false);
    string key = bakedObjectKeyMap[bakedObject];
    AddToCache(key, bakedObject);
    // Evicts in return order across all keys: with CacheCapacity 0 the loop destroys the object
    // that was just returned.
    while(numberOfCachedObjects > CacheCapacity)
    {
      var o = bakedObjectsInCache.First.Value;
      bakedObjectsInCache.RemoveFirst();
      string k = bakedObjectKeyMap[o];
      cache[k].Remove(o);
      bakedObjectKeyMap.Remove(o);
      GameObject.Destroy(o);
      numberOfCachedObjects--;
    }

  }

  string CalculateKey(string otherAsset)
  {
    StringBuilder b = new StringBuilder();
    // The prefix keeps keys for "other" assets apart from armor keys.
    b.Append("other#");
    b.Append(otherAsset);
    return b.ToString(); 
  }

  string CalculateKey(string[] skinParts, string weapon, string armor, Texture tagTexture)
  {
    StringBuilder b = new StringBuilder();
    b.Append(skinParts.ContentToString());
    b.Append("#");
    b.Append(weapon);
    b.Append("#");
    b.Append(armor);
    b.Append("#");
    // The tag texture only counts by name, so two textures with the same name share a cache entry.
    b.Append(tagTexture != null ? tagTexture.name : "");
    return b.ToString();
  }

  /// <summary>
  /// Builds or reuses a character from a named "other" asset; returns null if the asset is not in
  /// Others.
  /// </summary>
  public GameObject Bake(string otherAsset)
  {
    _bakeRequests++;
    // The flag is cleared even on a cache hit, so a cache hit also uses up this frame's bake.
    IsPossibleToBakeThisFrame = false;
    string key = CalculateKey(otherAsset);
    GameObject cached = TryToPopFromCache(key);
    if (cached != null) { _cacheHits++; return cached; }
    // no match found - bake new
    if (log.IsDebugEnabled) log.Debug("start baking");
    watch.Reset();
    watch.Start();

    GameObject prefab = null;
    AssetOther pick = Others.FindByName(otherAsset);
    if (pick == null)
    {
      if (log.IsErrorEnabled) log.Error("no other asset found: " + otherAsset);
      return null;
    }
    else
    {
      prefab = pick.Asset;
    }

    SkinnedMeshCombiner.Infos spec = new SkinnedMeshCombiner.Infos();

    // A missing asset is logged above and returns null before reaching this point.
    var smrs = pick.Asset.GetComponentsInChildren<SkinnedMeshRenderer>();
    spec.AtlasPadding = 0;
    spec.SharedMaterials = smrs[0].sharedMaterials;
    spec.BasePrefab = prefab;
    spec.BaseTexNames = this.TextureNames;
    spec.SkinnedMeshRenderers = smrs;
    spec.TagTexture = null;
    spec.TagTexName = this.TagTextureNameInShader;

    GameObject go = null;
    Vector3 position = new Vector3(0, 0, 0);
    // This overload instantiates the asset prefab as is, with no combining or atlas step.
    go = GameObject.Instantiate(pick.Asset, position, Quaternion.identity) as GameObject;
    go.name = go.name + "_" + _bakeCounts.ToString(); // better understand runtime "caching"
    _bakeCounts++;

    if (log.IsDebugEnabled) log.DebugFormat("baking finished {0:0.0}ms", watch.ElapsedMilliseconds);

    if (CreateShadowSkin)
    {
      // Requires a direct child named Renderer with a SkinnedMeshRenderer.
      var source = go.transform.Find("Renderer").GetComponent<SkinnedMeshRenderer>();
      // The shadow child shares the mesh and bones but uses its own layer and material, skinned
      // with one bone per vertex.
      var shadowGO = new GameObject("Shadow") { transform = { parent = go.transform } };
      shadowGO.ResetTransformLocal();
      var shadow = shadowGO.AddComponent<SkinnedMeshRenderer>();
      shadowGO.layer = LayerMask.NameToLayer(ShadowSkinLayer);

      shadow.rootBone = source.rootBone;
      shadow.sharedMesh = source.sharedMesh;
      shadow.bones = source.bones;
      shadow.sharedMaterial = ShadowSkinMaterial;
      shadow.quality = SkinQuality.Bone1;
    }

    AddBakedObject(key, go);
    go.EnsureComponent<CharacterMeshObjectSetup>().Clear();
    return go;
  }

  /// <summary>
  /// sharedMaterials is not part of the key, so a cache hit returns the materials copied by
  /// whichever earlier call built that object.
  /// </summary>
  public GameObject Bake(string[] skinParts, string weapon, string armor, Texture tagTexture, Material[] sharedMaterials)
  {
    _bakeRequests++;
    IsPossibleToBakeThisFrame = false;
    string key = CalculateKey(skinParts, weapon, armor, tagTexture);
    GameObject cached = TryToPopFromCache(key);
    if (cached != null) { _cacheHits ++; return cached; }
		// no match found - bake new
		if (log.IsDebugEnabled) log.Debug("start baking");       
    watch.Reset();
    watch.Start();

    GameObject armorPrefab = null;
    AssetArmor pick = Armors.FindByName(armor);
    if (pick == null)
    {
      if (log.IsErrorEnabled) log.Error("no armor found: " + armor);
      return null;
    }
    else
    {
      armorPrefab = pick.Asset;
    }

    SkinnedMeshCombiner.Infos spec = new SkinnedMeshCombiner.Infos();
    
    spec.AtlasPadding = 0;
    spec.SharedMaterials = sharedMaterials;
    spec.BasePrefab = armorPrefab;
    spec.BaseRootBoneName = this.RootBoneName;
    spec.BaseTexNames = this.TextureNames;
    // Only the armor's renderers whose names appear in skinParts are merged, kept in the armor's
    // order.
    spec.SkinnedMeshRenderers = pick.SkinnedMeshRenderers.Where(it => skinParts.Contains(it.name)).ToArray();
    spec.TagTexture = tagTexture;
    spec.TagTexName = this.TagTextureNameInShader;

    GameObject go = null, weaponSlot = null, weaponObj = null, weaponSlotOff = null, weaponObjOff = null;
    Vector3 position = new Vector3(0, 0, 0);
    go = SkinnedMeshCombiner.Combine(spec, position);
    go.name = go.name + "_" + _bakeCounts.ToString(); // better understand runtime "caching"
    _bakeCounts++;

    AssetWeapon w = Weapons.FindByName(weapon);
    // A missing or unknown weapon leaves the character without a weapon.
    if (w != null && w.HasSlot(true))
      AttachWeapon(go, ref weaponSlot, ref weaponObj, w, "WeaponSlot", true);
    if (w != null && w.HasSlot(false))
      AttachWeapon(go, ref weaponSlotOff, ref weaponObjOff, w, "WeaponSlotOff", false);
    if (w != null && w.AnimatorOverrideController != null)
    {
      Animator animator = go.GetComponentInChildren<Animator>();
      // A weapon with its own override controller replaces the character's animator controller.
      animator.runtimeAnimatorController = w.AnimatorOverrideController;
    }

    if (log.IsDebugEnabled) log.DebugFormat("baking finished {0:0.0}ms", watch.ElapsedMilliseconds);

    if (CreateShadowSkin)
    {
      var source = go.transform.Find("Renderer").GetComponent<SkinnedMeshRenderer>();
      var shadowGO = new GameObject("Shadow") { transform = { parent = go.transform } };
      shadowGO.ResetTransformLocal();
      var shadow = shadowGO.AddComponent<SkinnedMeshRenderer>();
      shadowGO.layer = LayerMask.NameToLayer(ShadowSkinLayer);

      shadow.rootBone = source.rootBone;
      shadow.sharedMesh = source.sharedMesh;
      shadow.bones = source.bones;
      shadow.sharedMaterial = ShadowSkinMaterial;
      shadow.quality = SkinQuality.Bone1;
    }

    // The key is recorded on the object so a later Return can file it under the right cache list.
    AddBakedObject(key, go);
    CharacterMeshObjectSetup setup = go.EnsureComponent<CharacterMeshObjectSetup>();
    setup.WeaponMain = weaponObj;
    setup.WeaponSlotMain = weaponSlot;
    setup.WeaponOff = weaponObjOff;
    setup.WeaponSlotOff = weaponSlotOff;
    return go;
  }

  /// <summary>
  /// Finds the slot by name anywhere under the combined object, puts a new weapon instance at the
  /// slot's origin, then moves the slot itself to the asset's local position, rotation and scale.
  /// If the slot is missing, weaponObj is left as it was.
  /// </summary>
  void AttachWeapon(GameObject combined, ref GameObject weaponSlot, ref GameObject weaponObj, AssetWeapon weapon, string slotName, bool isMainSlot)
  {
    weaponSlot = combined.FindChildByNameDeep(slotName);
    if (weaponSlot == null) { if (log.IsErrorEnabled) log.Error("no WeaponSlot found"); return; }
    if (weapon == null) { if (log.IsErrorEnabled) log.Error("no weapon equipped"); return; }
    AssetWeapon.Slot weaponAssetSlot = weapon.GetSlot(isMainSlot);

    weaponObj = GameObject.Instantiate(weaponAssetSlot.Asset) as GameObject;
    weaponObj.transform.parent = weaponSlot.transform;
    weaponObj.ResetTransformLocal();
    weaponSlot.transform.localPosition = weaponAssetSlot.LocalPosition;
    weaponSlot.transform.localEulerAngles = weaponAssetSlot.LocalEulerAngles;
    weaponSlot.transform.localScale = weaponAssetSlot.LocalScale;
  }

  /// <summary>
  /// LateUpdate runs after every Update of the frame, so the flag reopens only for the next frame's
  /// Update calls.
  /// </summary>
  void LateUpdate()
  {
    IsPossibleToBakeThisFrame = true;
  }
}
