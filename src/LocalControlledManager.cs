/*
 * Tracks which entity the local player controls and forwards that entity's body updates, input
 * acknowledgements and skill events to the LocalControlled component on the same object.
 * StartControlling records the entity id and uid. Each Update then looks up the body container
 * through BodyManager until it appears, and at that point the container is assigned to
 * LocalControlled. Every forwarding method does nothing unless an entity is assigned.
 */
using PrilaRia;
using UnityEngine;
using log4net;
using TalGameCommon.Data;
using Log = log4net.ILog;


/// <summary>
/// Guarantees that the LocalControlled component fetched in Start with GetComponent is present.
/// </summary>
[RequireComponent(typeof(LocalControlled))]
public class LocalControlledManager : UKUnitySingletonManuallyCreated<LocalControlledManager>
{
    static readonly Log log = LogManager.GetLogger(typeof(LocalControlledManager));

    /// <summary>
    /// Gates every forwarding method and IsEntityControlled. It is set by StartControlling and
    /// cleared only by StopControlling for the matching id.
    /// </summary>
    bool isAssigned;
    int controlledEntityId;
    long controlledEntityUid;
    /// <summary>
    /// Stays null until BodyManager finds the entity's container, and is nulled whenever control
    /// switches or stops so the next lookup starts fresh.
    /// </summary>
    BodyGameObjectContainer controlledContainer;
    LocalControlled localControlled;

    public bool IsAssigned { get { return isAssigned; } }

    public int GetMainControlledEntityId()
    {
        return controlledEntityId;
    }

    public long GetMainControlledEntityUid()
    {
        return controlledEntityUid;
    }

    public BodyState GetMainControlledBodyState()
    {
        if (controlledContainer != null)
        {
            return controlledContainer.BodyState;
        }
        else
        {
            return null;
        }
    }

    public Body GetMainControlledLastReceivedBody()
    {
        if (controlledContainer != null)
        {
            return controlledContainer.MostRecentBodyData;
        }
        else
        {
            return null;
        }
    }

    void Start()
    {
        localControlled = GetComponent<LocalControlled>();
    }

    public void UpdateBody(Body body)
    {
        // Bodies for other entities are ignored, even while control is assigned.
        if (isAssigned && body.Id == controlledEntityId)
        {
            if (localControlled != null)
            {
                localControlled.UpdateBody(body);
            }
        }
    }

    public bool IsEntityControlled(int entityId)
    {
        // The isAssigned check keeps entity id 0 from matching when nothing is assigned, since the
        // id field is 0 both initially and after StopControlling.
        return isAssigned && controlledEntityId == entityId;
    }

    public void StartControlling(int entityId, long entityUid)
    {
        log.InfoFormat("start controlling {0} uid {1}", entityId, entityUid);
        // Only a switch to a different entity drops the old container and deassigns it. Calling
        // again with the same id keeps the existing container and only updates the uid.
        if (isAssigned && controlledEntityId != entityId)
        {
            controlledContainer = null;
            if (localControlled != null)
            {
                localControlled.DeAssignControlledBody(false);
            }
        }
        isAssigned = true;
        controlledEntityId = entityId;
        controlledEntityUid = entityUid;
        // Assigns at once if BodyManager already knows the container; otherwise Update keeps
        // retrying.
        TryToAssignInNecessary();
    }

    void TryToAssignInNecessary()
    {
        if(!isAssigned)
        {
            return;
        }

        // Once a container is held the lookup is skipped, so assignment happens at most once per
        // controlling session.
        if(controlledContainer == null)
        {
            controlledContainer = BodyManager.Instance.FindByEntityId(controlledEntityId);
            if (controlledContainer != null)
            {
                // here we go
                localControlled.AssignControlledBody(Game.Instance.GameTimeLocalExtrapolated, controlledContainer);
                log.Info("found local controlled body");
            }
        }
    }

    void Update()
    {
        TryToAssignInNecessary();
    }

    public void StopControlling(int entityId)
    {
        // Requests for any other id are ignored, and controlledEntityUid is left as it was.
        if (isAssigned && controlledEntityId == entityId)
        {
            isAssigned = false;
            controlledEntityId = 0;
            controlledContainer = null;
            if (localControlled != null)
            {
                localControlled.DeAssignControlledBody();
            }
        }
    }

    public void AckInput(InputAck ia)
    {
        if (isAssigned)
        {
            if (localControlled != null)
            {
                localControlled.AckInput(ia);
            }
        }
    }

    public void TriggerSkillCast(int skillId, double castUntilTime)
    {
        if(isAssigned)
        {
            if (localControlled != null)
            {
                localControlled.TriggerSkillCast(skillId, castUntilTime);
            }
        }
    }

    public void TriggerSkillCastCancel(bool wasInterrupted)
    {
        if (isAssigned)
        {
            if (localControlled != null)
            {
                localControlled.CancelSkillCast(wasInterrupted);
            }
        }
    }

    public void TriggerSkillCastFinished(int skillId, double cooldownUntilTime)
    {
        if (isAssigned)
        {
            if (localControlled != null)
            {
                localControlled.TriggerSkillCastFinished(skillId, cooldownUntilTime);
            }
        }
    }

    public void TriggerSkillKo()
    {
        if (isAssigned)
        {
            if (localControlled != null)
            {
                localControlled.TriggerKo();
            }
        }
    }
}
