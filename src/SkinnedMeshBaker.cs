/*
 * Builds a character's visible mesh through the SkinnedMeshFactory singleton and attaches it under
 * Root. One Bake overload assembles skin parts with a weapon and armor; the other loads a single
 * named asset. Both hand the previous mesh back to the factory, connect the new Animator to the
 * body's animation and look-at components, apply the tint, and broadcast MeshBakerFinished.
 * lastBakedObject holds the one mesh this component owns until it is replaced or OnDespawn returns
 * it.
 */
using System.Collections;
using log4net;
using UnityEngine;

public class SkinnedMeshBaker : MonoBehaviour
{
  private static readonly ILog log = LogManager.GetLogger(typeof (SkinnedMeshBaker));
  public BodyState BodyState;
  public BodyStateToAnimation BodyStateToAnimation;
  public BodyStateToLookAt BodyStateToLookAt;
  public EquipmentState EquipmentState;
  public GameObject Root;
  public Texture TagTexture;
  /// <summary>
  /// The mesh currently under Root; it goes back to the factory before a new one replaces it.
  /// </summary>
  private GameObject lastBakedObject;
  /// <summary>
  /// When null, the baked materials' _ClanColor is left untouched.
  /// </summary>
  public Color? TintColor;
  public SkinnedMeshRenderer LastBakedSkinnedMeshRenderer;

  public void Bake(string weapon, string armor, string[] skinParts, Material[] sharedMaterials)
  {
    GameObject skinnedMesh = UKUnitySingletonManuallyCreated<SkinnedMeshFactory>.Instance.Bake(skinParts, weapon, armor, this.TagTexture, sharedMaterials);
    // A failed bake leaves the previous mesh in place.
    if (skinnedMesh == null)
      return;
    // Without a Root the new mesh is returned to the factory at once, and the old one stays.
    if (this.Root == null)
    {
      SkinnedMeshBaker.log.Info("no root there so destroy the baked object");
      UKUnitySingletonManuallyCreated<SkinnedMeshFactory>.Instance.Return(skinnedMesh);
    }
    else
    {
      if (this.EquipmentState != null)
      {
        this.EquipmentState.Weapon = weapon;
        this.EquipmentState.Armor = armor;
      }
      if (this.lastBakedObject != null)
        UKUnitySingletonManuallyCreated<SkinnedMeshFactory>.Instance.Return(this.lastBakedObject);
      this.lastBakedObject = skinnedMesh;
      skinnedMesh.transform.parent = this.Root.transform;
      skinnedMesh.ResetTransformLocal();
      // The coroutine keeps re-zeroing the local transform for five more frames after this reset.
      this.EnsureZeroPosAndRotationHack(skinnedMesh);
      Animator animator = skinnedMesh.GetComponent<Animator>();
      // This overload requires a child named "Renderer" with a SkinnedMeshRenderer, plus the
      // look-at and animation-event components on the Animator's object; the single-asset overload
      // checks for each of these.
      SkinnedMeshRenderer skinnedMeshRenderer = skinnedMesh.transform.Find("Renderer").GetComponent<SkinnedMeshRenderer>();
      animator.gameObject.GetComponent<BodyStateToLookAtIkCall>().BodyStateToLookAt = this.BodyStateToLookAt;
      animator.gameObject.GetComponent<CharacterAnimationEvents>().BodyStateToAnimation = this.gameObject.GetComponent<BodyStateToAnimation>();
      // Layer weights are on for assembled characters and off for single-asset meshes.
      animator.gameObject.GetComponent<CharacterAnimationEvents>().BodyStateToAnimation.HasLayerWeights = true;
      this.BodyStateToAnimation.Animator = animator;
      skinnedMeshRenderer.enabled = true;
      int characterLayer = LayerMask.NameToLayer("Character");
      animator.gameObject.layer = characterLayer;
      skinnedMeshRenderer.gameObject.layer = characterLayer;
      Avatar avatar = animator.avatar;
      animator.avatar = null;
      animator.avatar = avatar;
      if (this.TintColor.HasValue)
      {
        // Setting the color on shared materials changes every renderer that uses those materials,
        // not only this one.
        foreach (Material sharedMaterial in skinnedMeshRenderer.sharedMaterials)
          sharedMaterial.SetColor("_ClanColor", this.TintColor.Value);
      }
      this.LastBakedSkinnedMeshRenderer = skinnedMeshRenderer;
      this.BodyStateToAnimation.SetInitialState();
      FOWRenderers fowRenderers = this.GetComponent<FOWRenderers>();
      if (fowRenderers != null)
        fowRenderers.Rebuild();
      // DontRequireReceiver lets the message go out even when nothing listens.
      this.gameObject.BroadcastMessage("MeshBakerFinished", SendMessageOptions.DontRequireReceiver);
    }
  }

  /// <summary>
  /// Gives the last mesh back on despawn and clears the field, so a later bake does not return it
  /// again.
  /// </summary>
  public void OnDespawn()
  {
    if (this.lastBakedObject == null)
      return;
    UKUnitySingletonManuallyCreated<SkinnedMeshFactory>.Instance.Return(this.lastBakedObject);
    this.lastBakedObject = null;
  }

  public void Bake(string otherAsset)
  {
    GameObject skinnedMesh = UKUnitySingletonManuallyCreated<SkinnedMeshFactory>.Instance.Bake(otherAsset);
    if (skinnedMesh == null)
      return;
    // Levitation and bend are applied even when Root is missing; a name with no entry leaves them
    // unchanged.
    AssetOther assetOther = UKUnitySingletonManuallyCreated<SkinnedMeshFactory>.Instance.Others.FindByName(otherAsset);
    if (assetOther != null)
    {
      this.BodyState.LevitateHeight = assetOther.LevitateHeight;
      this.BodyState.BendRotation = assetOther.BendRotation;
    }
    if (this.Root == null)
    {
      SkinnedMeshBaker.log.Info("no root there so destroy the baked object");
      UKUnitySingletonManuallyCreated<SkinnedMeshFactory>.Instance.Return(skinnedMesh);
    }
    else
    {
      if (this.EquipmentState != null)
      {
        // A single asset carries no weapon or armor, so the equipment record is cleared.
        this.EquipmentState.Weapon = null;
        this.EquipmentState.Armor = null;
      }
      if (this.lastBakedObject != null)
        UKUnitySingletonManuallyCreated<SkinnedMeshFactory>.Instance.Return(this.lastBakedObject);
      this.lastBakedObject = skinnedMesh;
      skinnedMesh.transform.parent = this.Root.transform;
      skinnedMesh.ResetTransformLocal();
      this.EnsureZeroPosAndRotationHack(skinnedMesh);
      Animator animator = skinnedMesh.GetComponent<Animator>();
      // Takes the first SkinnedMeshRenderer on the mesh or its children; one must exist, since it
      // is used without a check.
      SkinnedMeshRenderer skinnedMeshRenderer = skinnedMesh.transform.GetComponentInChildren<SkinnedMeshRenderer>();
      if (animator != null)
      {
        BodyStateToLookAtIkCall lookAtIkCall = animator.gameObject.GetComponent<BodyStateToLookAtIkCall>();
        if (lookAtIkCall != null)
          lookAtIkCall.BodyStateToLookAt = this.BodyStateToLookAt;
        CharacterAnimationEvents animationEvents = animator.gameObject.GetComponent<CharacterAnimationEvents>();
        if (animationEvents != null)
        {
          animationEvents.BodyStateToAnimation = this.gameObject.GetComponent<BodyStateToAnimation>();
          animationEvents.BodyStateToAnimation.HasLayerWeights = false;
        }
        this.BodyStateToAnimation.Animator = animator;
      }
      skinnedMeshRenderer.enabled = true;
      int characterLayer = LayerMask.NameToLayer("Character");
      if (animator != null)
        animator.gameObject.layer = characterLayer;
      skinnedMeshRenderer.gameObject.layer = characterLayer;
      if (animator != null)
      {
        Avatar avatar = animator.avatar;
        animator.avatar = null;
        animator.avatar = avatar;
      }
      if (this.TintColor.HasValue)
      {
        foreach (Material sharedMaterial in skinnedMeshRenderer.sharedMaterials)
          sharedMaterial.SetColor("_ClanColor", this.TintColor.Value);
      }
      this.LastBakedSkinnedMeshRenderer = skinnedMeshRenderer;
      this.BodyStateToAnimation.SetInitialState();
      FOWRenderers fowRenderers = this.GetComponent<FOWRenderers>();
      if (fowRenderers != null)
        fowRenderers.Rebuild();
      this.gameObject.BroadcastMessage("MeshBakerFinished", SendMessageOptions.DontRequireReceiver);
    }
  }

  private void EnsureZeroPosAndRotationHack(GameObject result)
  {
    // This ends any earlier re-zeroing, and any other coroutine on this component, so only the
    // newest mesh is held.
    this.StopAllCoroutines();
    this.StartCoroutine(this.CoEnsureZeroPos(result.transform, 5));
  }

  private IEnumerator CoEnsureZeroPos(Transform t, int frames)
  {
    // Makes as many passes as frames asks for (5 from the caller). Each pass snaps the local
    // position back to zero if it moved, forces identity rotation, and waits for the end of the
    // frame.
    int i = 0;
    while (i < frames)
    {
      if (t.localPosition.sqrMagnitude > float.Epsilon)
        t.localPosition = Vector3.zero;
      t.localRotation = Quaternion.identity;
      yield return new WaitForEndOfFrame();
      i++;
    }
  }
}
