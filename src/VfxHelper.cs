/*
 * Places effect objects at a body part, an entity or a BodyState. When asked, it keeps them
 * attached by starting a coroutine on the target's BodyState that copies position and/or rotation
 * every frame. The coroutine runs on that component, so Unity stops it if the body's object is
 * disabled or destroyed. It also ends by itself once any involved transform is gone. When no body
 * matches the entity id, the effect is only placed at the parameter's Pos0.
 */
using System.Collections;
using PrilaRia;
using UnityEngine;

using UnityEngine.Audio;
using log4net;
using TalGameCommon.Data;
using UnityEngine.UI;
using UnityEngine.Profiling;
using BestHTTP;

public static class VfxHelper {
    public static void LinkToBodyPart(GameObject vfx, VfxManager.EffectParameter param, BodyParts.BodyPartType bodyPart, bool linkPosition, bool linkRotation) {
        // BodyManager may not exist; then, as with an unknown EntityId, the else branch falls back
        // to param.Pos0.
        var bodyTarget = UKUnitySingletonManuallyCreated<BodyManager>.Instance==null ? null : UKUnitySingletonManuallyCreated<BodyManager>.Instance.FindByEntityId(param.EntityId);
        if (bodyTarget != null && bodyTarget.BodyState != null) {
            var bodyParts = bodyTarget.GameObject.GetComponentInChildren<BodyParts>();
            var part = bodyParts != null ? bodyParts.GetPart(bodyPart) : null;
            // Without a BodyParts component or a matching part, the body's root transform is used
            // instead.
            if (part == null) {
                part = bodyTarget.GameObject.transform;
            }
            vfx.transform.position = part.position;
            // param.Bool decides whether the effect keeps following; when false, placement happens
            // only once.
            if (param.Bool) {
                // The part serves as both the position source and the rotation source.
                bodyTarget.BodyState.StartCoroutine(CoSyncPositionRotation(vfx.transform, part, part, linkPosition, linkRotation));
            }
        } else {
            vfx.transform.position = param.Pos0;
        }
    }

    public static void LinkToEntity(GameObject vfx, VfxManager.EffectParameter param, bool linkPosition, bool linkRotation, bool rotateOnce=false) {
        var bodyTarget = UKUnitySingletonManuallyCreated<BodyManager>.Instance==null ? null : UKUnitySingletonManuallyCreated<BodyManager>.Instance.FindByEntityId(param.EntityId);
        if (bodyTarget != null && bodyTarget.BodyState != null) {
            if (linkPosition) {
                vfx.transform.position = bodyTarget.GameObject.transform.position;
            }
            // Position follows the BodyState transform, while rotation comes from the separate aim
            // transform.
            GameObject rotRoot = bodyTarget.BodyState.AimRotationTransform.gameObject;   
            if (param.Bool) {
                // With rotateOnce, continuous rotation is switched off and the aim rotation is
                // applied a single time below.
                bodyTarget.BodyState.StartCoroutine(CoSyncPositionRotation(vfx.transform, bodyTarget.BodyState.transform, rotRoot.transform, linkPosition, linkRotation && !rotateOnce));
            }
            if (rotateOnce) {
                vfx.transform.rotation = rotRoot.transform.rotation;
            }
        } else {
            vfx.transform.position = param.Pos0;
        }
    }

    public static void LinkToBodyState(GameObject vfx, BodyState linkToThisBody, bool linkPosition, bool linkRotation) {
        // Unlike the other two links, this one always starts following, with no param.Bool check.
        // It expects a non-null body with an aim transform.
        vfx.transform.position = linkToThisBody.transform.position;
        GameObject rotRoot = linkToThisBody.AimRotationTransform.gameObject;
        linkToThisBody.StartCoroutine(CoSyncPositionRotation(vfx.transform, linkToThisBody.transform, rotRoot.transform, linkPosition, linkRotation));
    }

    static IEnumerator CoSyncPositionRotation(Transform t, Transform syncTo, Transform rotRoot, bool linkPosition, bool linkRotation) {
        // Unity's null check is true for destroyed objects, so the loop ends once the effect,
        // source or rotation root is destroyed.
        while (t != null && syncTo != null && rotRoot != null) {
            if (linkPosition) {
                t.position = syncTo.position;
            }
            if (linkRotation) {
                // rotRoot's local rotation is written as t's world rotation. The two match only
                // when rotRoot's parent has no rotation.
                t.rotation = rotRoot.localRotation;
            }
            yield return null;
        }
    }
}
