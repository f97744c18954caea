using System;
using System.Collections.Generic;
using UnityEngine;

public class AnimationEventsStateMachineBehaviour : StateMachineBehaviour
{
    public List<AssetSkillAnimationInfo.AnimEvent> Events;

    // OnStateEnter is called before OnStateEnter is called on any state inside this state machine
    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        ExecuteEventList(animator, AssetSkillAnimationInfo.AnimEventType.ENTER);
    }

    // OnStateExit is called before OnStateExit is called on any state inside this state machine
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        ExecuteEventList(animator, AssetSkillAnimationInfo.AnimEventType.EXIT);
    }

    /// <summary>
    /// Events with a positive Delay are sent later through the invoke manager; the rest are sent at
    /// once, in list order.
    /// </summary>
    public void ExecuteEventList(Animator animator, AssetSkillAnimationInfo.AnimEventType type)
    {
        foreach (AssetSkillAnimationInfo.AnimEvent ev in Events)
        {
            if (ev.Type == type)
            {
                if (ev.Delay > 0f)
                {
                    // A copy is captured so each delayed call keeps its own event.
                    AssetSkillAnimationInfo.AnimEvent evnt = ev;
                    UKUnitySingletonManuallyCreated<InvokeManager>.Instance.InvokeLater(
                        () => SendEvent(animator, evnt), ev.Delay);
                }
                else
                {
                    SendEvent(animator, ev);
                }
            }
        }
    }

    public void SendEvent (Animator animator, AssetSkillAnimationInfo.AnimEvent ev)
    {
        // Both the broadcast and the plain send pass Value.
        if (ev.IsBroadcast) animator.BroadcastMessage(ev.Name, ev.Value);
        else animator.SendMessage(ev.Name, ev.Value);
    }
}
