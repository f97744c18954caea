/*
 * Merges several skinned mesh renderers into one renderer on a fresh instance of a base prefab, so
 * the character draws as one mesh. Combine concatenates the source meshes, shifts each source's
 * bone indices by the bones already added, and rebinds every bone by name into the instance's
 * skeleton. For each shader texture property it also packs the source textures into an atlas and
 * remaps the UVs into the packed rects. The static lists are scratch state that each Combine call
 * clears and refills, so they only hold data for the call in progress. Each mesh, material and
 * atlas it creates is registered on the output's DestroyObjsOnDestroy component.
 */
using UnityEngine;
using log4net;
using System.Collections.Generic;

public static class SkinnedMeshCombiner
{
  /// <summary>
  /// Input for Combine: BaseTexNames gives one atlas per shader texture property, and
  /// SharedMaterials are copied rather than changed.
  /// </summary>
  public struct Infos
  {
    public GameObject BasePrefab;
    public string BaseRootBoneName;
    public Material[] SharedMaterials;
    public SkinnedMeshRenderer[] SkinnedMeshRenderers;
    public string[] BaseTexNames;
    public Texture TagTexture;
    public string TagTexName;
    public int AtlasPadding;
  }

  private static readonly ILog log = LogManager.GetLogger(typeof(SkinnedMeshCombiner));
  private static UKList<Transform> bones = new UKList<Transform>();
  private static UKList<BoneWeight> boneWeights = new UKList<BoneWeight>();
  private static UKList<Matrix4x4> bindposes = new UKList<Matrix4x4>();
  private static UKList<CombineInstance> combines = new UKList<CombineInstance>();
  private static UKList<TextureAtlasHelper> atlasHelper = new UKList<TextureAtlasHelper>();

  /// <summary>
  /// Textures keeps one entry per Add in call order, duplicates included, while
  /// TexturesWithoutDuplicates holds each texture once and is what gets packed. MapUv uses the
  /// first list to find a position's texture and the second to find its packed rect.
  /// </summary>
  public class TextureAtlasHelper
  {
    /// <summary>
    /// The starting 128x128 size is replaced by PackTextures, which resizes the atlas to fit.
    /// </summary>
    public Texture2D Atlas = new Texture2D(128, 128);
    public List<Texture2D> Textures = new List<Texture2D>();
    public List<Texture2D> TexturesWithoutDuplicates = new List<Texture2D>();
    public Rect[] PackingResult;
    public int AtlasPadding;

    public void Add(Texture2D tex)
    {
      if (!TexturesWithoutDuplicates.Contains(tex))
      {
        if (log.IsDebugEnabled) log.DebugFormat("adding texture {0}", tex);
        Textures.Add(tex);
        TexturesWithoutDuplicates.Add(tex);
      }
      else
      {
        if (log.IsDebugEnabled) log.DebugFormat("reusing texture {0}", tex);
        Textures.Add(tex);
      }
    }

    public void Pack()
    {
      PackingResult = Atlas.PackTextures(TexturesWithoutDuplicates.ToArray(), AtlasPadding);
    }

    public Vector2 MapUv(Vector2 uv, int texIndex)
    {
      // Two positions holding the same texture resolve to the same unique index, so they share one
      // rect in the atlas.
      int texIndexWithoutDuplicates = TexturesWithoutDuplicates.IndexOf(Textures[texIndex]);
      // PackTextures returns rects in 0..1 atlas UV space; with xMin 0.5, xMax 1 and uv.x 0.5 the
      // mapped u is 0.75.
      float umap = Mathf.Lerp(PackingResult[texIndexWithoutDuplicates].xMin, PackingResult[texIndexWithoutDuplicates].xMax, uv.x);
      float vmap = Mathf.Lerp(PackingResult[texIndexWithoutDuplicates].yMin, PackingResult[texIndexWithoutDuplicates].yMax, uv.y);
      return new Vector2(umap, vmap);
    }
  }

  public static GameObject Combine(Infos infos, Vector3 bakePosition)
  {
    GameObject output = GameObject.Instantiate(infos.BasePrefab, bakePosition, Quaternion.identity);
    GameObject rendererGO = new GameObject("Renderer");
    rendererGO.transform.parent = output.transform;
    rendererGO.ResetTransformLocal();
    SkinnedMeshRenderer r = rendererGO.AddComponent<SkinnedMeshRenderer>();
    // The renderer stays disabled while its mesh and materials are assembled and is only enabled
    // at the end.
    r.enabled = false;
    r.rootBone = output.FindChildByNameDeep(infos.BaseRootBoneName).transform;

    Mesh currentMesh = new Mesh();
    bones.Clear();
    boneWeights.Clear();

    int n = 0;
    foreach (var smr in infos.SkinnedMeshRenderers)
    {
      // n is the total submesh count across all sources.
      n += smr.sharedMesh.subMeshCount;
    }
    int[] vertexCounts = new int[n];

    int boneOffset = 0;
    bindposes.Clear();
    combines.Clear();

    // setup texture atlases
    atlasHelper.Clear();
    for (int m = 0; m < infos.BaseTexNames.Length; m++)
    {
      atlasHelper.Add(new TextureAtlasHelper()
      {
        AtlasPadding = infos.AtlasPadding
      });
    }

    // iterate all skinned mesh renderers, setup each textures to the major atlases, merge meshes
    int i = 0;

    for (; i < infos.SkinnedMeshRenderers.Length; i++)
    {
      SkinnedMeshRenderer smr = infos.SkinnedMeshRenderers[i];

      // Only submesh 0 of each source is merged, so extra submeshes are logged and left out.
      if (smr.sharedMesh.subMeshCount > 1) { if (log.IsErrorEnabled) log.Error("does not support multiple submeshes: " + smr.name); }

      if (smr.sharedMaterial == null) { if (log.IsErrorEnabled) log.Error("no material found: " + r.gameObject); }
      else if (smr.sharedMaterial.mainTexture == null) { if (log.IsErrorEnabled) log.Error("no texture found: " + r.gameObject); }
      else
      {
        for (int j = 0; j < infos.BaseTexNames.Length; j++)
        {
          Texture2D tex = smr.sharedMaterial.GetTexture(infos.BaseTexNames[j]) as Texture2D;
          if (tex == null) { if (log.IsErrorEnabled) log.ErrorFormat("missing texture {0} in mat {1}", infos.BaseTexNames[j], r.sharedMaterial); continue; }
          // Atlas j collects the texture for property j from each source in source order, and that
          // order is what MapUv's index refers to.
          atlasHelper[j].Add(tex);
        }
      }
      // Vertex counts per source are kept so that a vertex index in the merged mesh can be traced
      // back to its source.
      vertexCounts[i] = smr.sharedMesh.vertexCount;

      CombineInstance combine0 = new CombineInstance();
      combine0.mesh = smr.sharedMesh;
      combine0.subMeshIndex = 0; // cannot work on multiple submeshes
      // The identity matrix copies source vertices unchanged.
      combine0.transform = Matrix4x4.identity;
      combines.Add(combine0);

      foreach (BoneWeight weight0 in smr.sharedMesh.boneWeights)
      {
        BoneWeight weight1 = weight0;
        // Bones are concatenated, so indices shift by the bones already added: if the first source
        // has 20 bones, index 3 of the second source becomes 23.
        weight1.boneIndex0 += boneOffset;
        weight1.boneIndex1 += boneOffset;
        weight1.boneIndex2 += boneOffset;
        weight1.boneIndex3 += boneOffset;
        boneWeights.Add(weight1);
      }
      boneOffset += smr.bones.Length;

      foreach (Transform bone in smr.bones)
      {
        // Each bone is looked up by name in the new instance, so the merged renderer is driven by
        // the instance's skeleton and not by the source objects.
        Transform rootBone = output.FindChildByNameDeep(bone.name).transform;
        bones.Add(rootBone);
        // Bind poses are taken from the source bones' and source renderer's current world
        // transforms.
        bindposes.Add(bone.worldToLocalMatrix * smr.transform.localToWorldMatrix);
      }
    }
    // Merging submeshes into one appends vertices in combines order, which matches the order of
    // vertexCounts and boneWeights.
    currentMesh.CombineMeshes(combines.ToArray(), true, true);
    r.sharedMesh = currentMesh;
    r.bones = bones.ToArray();
    // boneWeights must have one entry per merged vertex, which holds because both follow the same
    // source order.
    r.sharedMesh.boneWeights = boneWeights.ToArray();
    r.sharedMesh.bindposes = bindposes.ToArray();

    // pack the atlases and map the uvs
    for (int i0 = 0; i0 < infos.BaseTexNames.Length; i0++)
    {
      atlasHelper[i0].Pack();
    }

    Vector2[] uvs = r.sharedMesh.uv;
    Vector2[] uvs2 = new Vector2[uvs.Length];

    try
    {
      int smrIndex = 0;
      int offset = 0; // for vertex index -> part index mapping           
      for (int index = 0; index < uvs2.Length; index++)
      {
        // The source index moves forward when index passes the running total; with counts 100 and
        // 50, vertices 0-99 map to source 0 and 100-149 to source 1.
        if (index >= vertexCounts[smrIndex] + offset)
        {
          offset += vertexCounts[smrIndex];
          smrIndex++;
        }
        // Only atlas 0's rects are used, so the other atlases line up only where they pack their
        // textures into the same rects.
        uvs2[index] = atlasHelper[0].MapUv(uvs[index], smrIndex); // calculate pixel offset based on packed texture size          
      }
    }
    catch (System.Exception e)
    {
      // If mapping fails partway, the entries not yet mapped stay (0,0), and uvs2 is still written
      // into the mesh below.
      if (log.IsErrorEnabled) log.Error("could not build atlas, missing texture? " + e.Message);
    }

    // copy and set materials
    var newSharedMaterials = new Material[infos.SharedMaterials.Length];
    for (int i1 = 0; i1 < newSharedMaterials.Length; i1++)
    {
      // A fresh copy of each material takes the atlases, so the source materials are left
      // unchanged.
      newSharedMaterials[i1] = new Material(infos.SharedMaterials[i1].shader);
      newSharedMaterials[i1].CopyPropertiesFromMaterial(infos.SharedMaterials[i1]);
    }
    r.sharedMaterials = newSharedMaterials;

    // set result texture atlases
    for (int j2 = 0; j2 < infos.BaseTexNames.Length; j2++)
    {
      Texture newTex0 = atlasHelper[j2].Atlas;
      for (int k2 = 0; k2 < r.sharedMaterials.Length; k2++)
      {
        r.sharedMaterials[k2].SetTexture(infos.BaseTexNames[j2], newTex0);
      }
    }

    // set tag texture (not packed)
    for (int k2 = 0; k2 < r.sharedMaterials.Length; k2++)
    {
      // The tag texture is set as is on every material, outside any atlas.
      r.sharedMaterials[k2].SetTexture(infos.TagTexName, infos.TagTexture);
    }

    currentMesh.uv = uvs2; // replace uvs with uvs2 in the mesh

    Animator animator = output.GetComponentInChildren<Animator>();
    Avatar avatar = animator.avatar;
    // Setting the same avatar again, via null, after the Renderer child is added makes the
    // Animator bind against the hierarchy as it now stands.
    animator.avatar = null;
    animator.avatar = avatar;

    // The mesh, the material copies and the atlases are runtime objects created here, and they are
    // listed on the output so their lifetime follows it.
    DestroyObjsOnDestroy destroyObjects = output.AddComponent<DestroyObjsOnDestroy>();
    destroyObjects.ObjectsToDestroy.Add(r.sharedMesh);
    for (int n2 = 0; n2 < r.sharedMaterials.Length; n2++) destroyObjects.ObjectsToDestroy.Add(r.sharedMaterials[n2]);
    for (int n2 = 0; n2 < infos.BaseTexNames.Length; n2++) destroyObjects.ObjectsToDestroy.Add(atlasHelper[n2].Atlas);

    r.enabled = true;
    return output;
  }
}
