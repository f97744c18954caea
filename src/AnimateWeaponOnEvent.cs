using UnityEngine;

public class AnimateWeaponOnEvent : MonoBehaviour
{
    private Animator weaponAnimator;

    /// <summary>
    /// Looks the weapon animator up lazily and keeps retrying on later calls while no weapon is
    /// found.
    /// </summary>
    private void EnsureWeaponAnimator()
    {
        if (weaponAnimator == null)
        {
            var weaponBehaviour = gameObject.GetComponentInChildren<CharacterWeapon>();

            if (weaponBehaviour != null)
            {
                weaponAnimator = weaponBehaviour.gameObject.GetComponentInChildren<Animator>();
            }
        }
    }

    private bool triggeredEventWeaponIntro;
    public void EventWeaponIntro()
    {
        // Several events in one frame fire the trigger only once; LateUpdate clears the flag for
        // the next frame.
        if (triggeredEventWeaponIntro)
            return;

        triggeredEventWeaponIntro = true;

        EnsureWeaponAnimator();

        if (weaponAnimator != null)
        {
            weaponAnimator.SetTrigger("Intro");
            // Clearing the opposite trigger keeps a pending Outro from firing right after Intro.
            weaponAnimator.ResetTrigger("Outro");
        }
    }

    private bool triggeredEventWeaponOutro;
    public void EventWeaponOutro()
    {
        if (triggeredEventWeaponOutro)
            return;

        triggeredEventWeaponOutro = true;

        EnsureWeaponAnimator();

        if (weaponAnimator != null)
        {
            weaponAnimator.ResetTrigger("Intro");
            weaponAnimator.SetTrigger("Outro");
        }
    }

    public void LateUpdate()
    {
        triggeredEventWeaponIntro = false;
        triggeredEventWeaponOutro = false;
    }
}
