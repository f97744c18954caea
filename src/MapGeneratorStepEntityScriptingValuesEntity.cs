/*
 * Rule that copies its own script context values onto entities of a given template within
 * MaxRadius. The gizmo shows that radius. EnumMatchingEntitiesInRange scans the scene itself,
 * while Process works on a list it is given.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(WBEntityScriptContext))]
public class MapGeneratorStepEntityScriptingValuesEntity : MonoBehaviour
{
    public string Template;
    public float MaxRadius;
    [HideInInspector]
    public bool ShowMatches;
    [HideInInspector]
    public bool ShowOthers;

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(transform.position, MaxRadius);
    }

    public IEnumerable<WBEntity> EnumMatchingEntitiesInRange()
    {
        foreach (var entity in FindObjectsOfType<WBEntity>())
        {
            if (entity.GetComponentInParent<WBRoot>() == null)
            {
                continue;
            }

            if (IsMatching(entity))
            {
                yield return entity;
            }
        }
    }

    public bool IsMatching(WBEntity entity)
    {
        // The template must match exactly. Distance is inclusive, so an entity exactly at
        // MaxRadius matches.
        return entity.Template == Template && Vector3.Distance(transform.position, entity.transform.position) <= MaxRadius;
    }

    public void Process(List<WBEntity> entities)
    {
        var valuesToAdd = GetComponent<WBEntityScriptContext>().Values;
        // A rule with no values leaves every entity untouched.
        if (valuesToAdd == null)
        {
            return;
        }

        foreach (var entity in entities)
        {
            if (IsMatching(entity))
            {
                var context = entity.gameObject.GetComponent<WBEntityScriptContext>();
                if (context == null)
                {
                    context = entity.gameObject.AddComponent<WBEntityScriptContext>();
                }

                if (context.Values == null)
                {
                    context.Values = new List<WBEntityScriptContext.ContextValue>();
                }

                // Existing values whose keys are being set again are dropped before the new ones
                // are added. For example, {a:1, b:2} plus {b:5} gives {a:1, b:5}.
                context.Values = context.Values.Where(i => !valuesToAdd.Any(j => j.Key == i.Key))
                    .Union(valuesToAdd)
                    .ToList();
            }
        }
    }
}
