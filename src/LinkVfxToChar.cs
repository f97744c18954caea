/*
 * Links effect objects to an entity. With no body parts listed, this object follows the entity as
 * a whole. Otherwise each listed effect follows its body part, or the entity itself for the BODY
 * type. On attach, it builds a starting parameter with Bool set and the entity id from the nearest
 * EntityInfo among the parents.
 */
using UnityEngine;

public class LinkVfxToChar : MonoBehaviour {

    [System.Serializable]
    public struct BodyPart
    {
        public GameObject m_Vfx;
        public BodyParts.BodyPartType m_BodyPartType;
    }

    public bool rotateOnce;


    public bool m_bPosition = true;
    public bool m_bRotation = true;
	public BodyPart[] m_BodyParts;


    public void OnAttachedEffectVfxs(AttachedEffectVfxs attachedVfx)
    {
        // With no EntityInfo among the parents, the id falls back to 0.
        var startparam = new VfxManager.EffectParameter() {Pos0 = new Vector3(0f, 0f, 0f), Bool = true, EntityId = GetComponentInParent<EntityInfo>() ? GetComponentInParent<EntityInfo>().EntityId : default(int) };
        SetParameter(startparam);
    }
    
    public void SetParameter(VfxManager.EffectParameter param)
    {
        // A null list and an empty list both make this whole object follow the entity.
        if (m_BodyParts == null || m_BodyParts.Length == 0)
        {
            VfxHelper.LinkToEntity(gameObject, param, m_bPosition, m_bRotation, rotateOnce);
        }
        else
        {
            foreach (var body in m_BodyParts)
            {
                // A part of type BODY follows the entity itself, never a bone, and never with
                // rotateOnce.
                if (body.m_BodyPartType == BodyParts.BodyPartType.BODY)
                    VfxHelper.LinkToEntity(body.m_Vfx, param, m_bPosition, m_bRotation, false);
                else
                    VfxHelper.LinkToBodyPart(body.m_Vfx, param, body.m_BodyPartType, m_bPosition, m_bRotation);
            }
        }
    }
}
