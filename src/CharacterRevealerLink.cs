/*
 * Keeps the FOWRevealer in step with a BodyState. It is enabled only when RevealerManager reveals
 * all or names this body, and its view angle follows the body's view target.
 */
using UnityEngine;

[RequireComponent(typeof(FOWRevealer))]
public class CharacterRevealerLink : MonoBehaviour
{
    public BodyState bodyState;
    private FOWRevealer revealer;

    void Awake()
    { 
        revealer = GetComponent<FOWRevealer>();
    }

    void Update()
    {
        if (bodyState != null)
        {
            // Without a RevealerManager, the revealer's enabled state is left unchanged.
            if (RevealerManager.Instance != null)
            {
                RevealerManager revealManager = RevealerManager.Instance;
                bool enableRevealer = ((revealManager.RevealAll) || (revealManager.RevealBodyState != null && revealManager.RevealBodyState == bodyState));

                revealer.enabled = enableRevealer;
            }



            Vector3 viewOffset = bodyState.ViewAt - this.transform.position;
            // Degrees from +X toward +Z; a target straight along +Z gives 90.
            float angle = Mathf.Atan2(viewOffset.z, viewOffset.x) * Mathf.Rad2Deg;
            revealer.viewAngle = angle;
        }
    }
}
