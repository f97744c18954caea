/*
 * Applies per-bone scale vectors, set on the component, to named bones of a body.
 * MeshBakerFinished first binds each bone by a name fragment and then refreshes. Update repeats
 * Refresh every frame, so edits to the vectors show up live. A bone that is not found stays null
 * and is skipped.
 */
using UnityEngine;
using System;
using TalGameCommon;

/// <summary>
/// On the body features
/// </summary>
public class BodyFeatures : MonoBehaviour {
    /// <summary>
    /// Can be used to scale the root of the rotation respectively
    /// </summary>
    public Vector3 rotationRoot = Vector3.one, pelvis = Vector3.one, spine1 = Vector3.one, spine2 = Vector3.one, 
        ribcage = Vector3.one, neck = Vector3.one, head = Vector3.one;
    /// <summary>
    /// These stay null until MeshBakerFinished binds them, so before that Refresh changes nothing.
    /// </summary>
    private Transform transformRotationRoot, transformPrelvis, transformSpine1, transformSpine2, transformRibcage, 
        transformNeck, transformHead;

    void Update(){
        Refresh();
    }

    private void MeshBakerFinished(){
        Bind();
        Refresh();
    }

    /// <summary>
    /// Looks up a child object through FindChildBySubstringInName with the given fragment. When
    /// none is found, the field is set to null, which Refresh treats as "leave alone".
    /// </summary>
    private void BindTransform(String name, out Transform t){
        GameObject searchResult = gameObject.FindChildBySubstringInName(name);
        if(searchResult != null){
            t = searchResult.transform;
        } else {
            t = null;
        }
    }

    private void Bind(){
        BindTransform("RotationRoot", out transformRotationRoot);
        BindTransform("HumanPelvis", out transformPrelvis);
        BindTransform("HumanSpine1", out transformSpine1);
        BindTransform("HumanSpine2", out transformSpine2);
        BindTransform("HumanRibcage", out transformRibcage);
        BindTransform("HumanNeck", out transformNeck);
        BindTransform("HumanHead", out transformHead);
    }

    /// <summary>
    /// Writes localScale every call rather than multiplying it, so repeated calls from Update do
    /// not compound. Vector3.one leaves a bone at its normal size.
    /// </summary>
    private void Refresh(){
        if(transformRotationRoot != null){
            transformRotationRoot.localScale = rotationRoot;
        }
        if(transformPrelvis != null){
            transformPrelvis.localScale = pelvis;
        }
        if(transformSpine1 != null){
            transformSpine1.localScale = spine1;
        }
        if(transformSpine2 != null){
            transformSpine2.localScale = spine2;
        }
        if(transformRibcage != null){
            transformRibcage.localScale = ribcage;
        }
        if(transformNeck != null){
            transformNeck.localScale = neck;
        }
        if(transformHead != null){
            transformHead.localScale = head;
        }
    }


}
