/*
 * Maps effect parameters onto shader properties. Each Params entry names a renderer, a shader
 * property, and the EffectParameter field that feeds it. Awake caches each renderer's material
 * copy. SetParameter then writes the chosen field into that material as a vector, a float or an
 * int. On attach, a default-constructed parameter is pushed through the same path.
 */
using UnityEngine;



public class LinkShaderToChar : MonoBehaviour {
    public enum VfxParams
    {
        Pos0,
        Size0,
        Pos1,
        Size1,
        Duration,
        Bool,
        EntityId
    }
    
    
    [System.Serializable]
    public struct LinkedParams
    {
        public Renderer RenderMaterial;
        public string ShaderValueName;
        public VfxParams VfxParamName;
        /// <summary>
        /// Filled in Awake from RenderMaterial.material, a per-renderer copy, so SetParameter
        /// changes only that renderer.
        /// </summary>
        [HideInInspector]
        public Material material;
    }

    public LinkedParams[] Params;

    void Awake()
    {
        for (int i = 0; i < Params.Length; ++i)
        {
            // Awake must run before SetParameter; the write goes through Params[i] because the
            // entries are structs, and a copy's field would be lost.
            Params[i].material = Params[i].RenderMaterial.material;
        }
    }

    public void OnAttachedEffectVfxs(AttachedEffectVfxs attachedVfx)
    {
        SetParameter(new VfxManager.EffectParameter());
    }

    public void SetParameter(VfxManager.EffectParameter vfxParam)
    {
        // Entries are applied in array order, so when two entries set the same property on one
        // material, the later one wins.
        foreach(var parameter in Params)
        {
            switch(parameter.VfxParamName)
            {
                case VfxParams.Pos0:
                    parameter.material.SetVector(parameter.ShaderValueName, vfxParam.Pos0);
                    break;
                case VfxParams.Size0:
                    parameter.material.SetFloat(parameter.ShaderValueName, vfxParam.Size0);
                    break;
                case VfxParams.Pos1:
                    parameter.material.SetVector(parameter.ShaderValueName, vfxParam.Pos1);
                    break;
                case VfxParams.Size1:
                    parameter.material.SetFloat(parameter.ShaderValueName, vfxParam.Size1);
                    break;
                case VfxParams.Duration:
                    parameter.material.SetFloat(parameter.ShaderValueName, vfxParam.Duration);
                    break;

                case VfxParams.Bool:
                    // The flag reaches the shader as the float 1 or 0.
                    parameter.material.SetFloat(parameter.ShaderValueName, vfxParam.Bool ? 1 : 0);
                    break;

                case VfxParams.EntityId:
                    parameter.material.SetInt(parameter.ShaderValueName, vfxParam.EntityId);
                    break;


            }
        }
    }
}
