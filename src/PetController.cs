using UnityEngine;
using System.Collections;
using System;

// Responsible for managing the pet instances. Assumes that the game object this
// component is attached to has a BodyState component.
public class PetController : MonoBehaviour {

	[Serializable]
	public class PetConfig {
		public float PetSpeedSlow;
        public float PetSpeedFast;
        public float PetLeashLen;
        public float PetLeashLenRunStop;
        public float TeleportDistance;
        public float RotateSpeed;
        public float SpeedLerp;
        public float NormalAnimSpeed;
        public float MecanimInterpolationF;
	}

    public enum ModeType { WALK, RUN }

    private BodyState bodyState;

    // cache last pet name so we know when it changes
    private string activePet;

    // reference to the pet body game object (this class manages the instance)
    public GameObject Pet;

    // default pet config values
    public PetConfig DefaultConfig;

    // config that the current pet is using -- changes with each new pet created
    private PetConfig activeConfig;

    // pet movement mode (state)
    public PetController.ModeType Mode;

    void Awake () {
        bodyState = GetComponent<BodyState>();
    }

    /// <summary>
    /// Runs a swap only when the pet name changes, so a set name causes one spawn and not one per
    /// frame.
    /// </summary>
    void Update() {
        // detect what pet we are supposed to be wearing, if any, then
        // clear the existing one and try to instantiate the new one - we don't want to animate
        // to many simultaneous pets, so this no-ops when the name doesn't actually change.
        if (bodyState.Pet != activePet) {
            activePet = bodyState.Pet;

            // clean up the current object and prefab first
            if (Pet != null) {
                ClearPet();
            }

            // then try to add the new pet, otherwise do nothing
            if (!String.IsNullOrEmpty(activePet)) {
                // The "Cube" argument is passed as the fallback name for the lookup.
                var pet = UKUnitySingletonManuallyCreated<InGamePrefabDb>.Instance.FindPrefabByNameCached(activePet, "Cube");

                if (pet != null) {
                    // instantiate the object and set it spawn close by
                    Pet = UKObjectRecycler.Instance.GetObjectAt(
                        transform.position,
                        Quaternion.identity,
                        pet
                    );

                    // try to find a config for the given pet prefab
                    var petPrefabconfig = Pet.GetComponentInChildren<PetConfigOverride>();
                    // A per-prefab override wins only when it carries a config; otherwise the
                    // shared default applies.
                    activeConfig = petPrefabconfig != null && petPrefabconfig.Config != null ? petPrefabconfig.Config : DefaultConfig;

                    // start animating
                    StartCoroutine(CoMovePet());
                }
            }
        }
    }

    // clear any existing pets
    void OnDisable() {
        ClearPet();
        activePet = null;
    }

    void OnDestroy() {
        ClearPet();
    }

    /// <summary>
    /// StopAllCoroutines ends the movement loop along with any other coroutine on this component;
    /// the object goes back to the recycler instead of being destroyed.
    /// </summary>
    void ClearPet() {
        if (Pet != null) {
            UKObjectRecycler.DepositObject(Pet);
            StopAllCoroutines();
            activeConfig = null;
            Pet = null;
        }
    }

    /// <summary>
    /// Loops once per frame until ClearPet sets Pet or activeConfig to null.
    /// </summary>
    IEnumerator CoMovePet() {
        var speed = 0f;
        var targetPos = transform.position;

        Animator anim = null;

        // keep going as long as we have a pet and some config to orders us to move
        while (Pet != null && activeConfig != null) {
            // if something went wrong, stop. update will pick us up again later
            // if we are assigned a new pet name
            if (Pet == null) {
                yield break;
            }

            // try to find something to animate
            if (anim == null) {
                // Retried each frame until found, since the recycled object may gain its Animator
                // later.
                anim = Pet.GetComponentInChildren<Animator>();
            }

            // now do the work to adjust the pet position
            var tr = Pet.transform;
            var petPos = tr.position;
            var bodyPos = transform.position;

            var vecDiff = bodyPos - petPos;

            // teleport within a certain radius if the distance is too great
            if (vecDiff.magnitude > activeConfig.TeleportDistance) {
                // Drops the pet on a random point within the leash radius in the horizontal plane
                // and resumes walking, without smoothing.
                targetPos = GetNearbyPosition(activeConfig.PetLeashLen);
                tr.position = targetPos;
                petPos = targetPos;
                Mode = PetController.ModeType.WALK;
            }

            // handle the animations
            if (anim != null) {
                // Animation speed is normalised by NormalAnimSpeed; a zero value gives 0 and
                // avoids division by zero.
                var val = activeConfig.NormalAnimSpeed != 0 ? speed / activeConfig.NormalAnimSpeed : 0;
                anim.SetFloat ("speedFactor", val);
                anim.SetFloat ("forward", 1 * val, activeConfig.MecanimInterpolationF, Time.deltaTime);
                anim.SetBool("dead", bodyState.IsDead);
            }

            // disable the pet if necessary
            var isVisible = !bodyState.IsHidden;
            if (Pet.activeSelf != isVisible)
            {
                Pet.SetActive (isVisible);
            }

            // if we are dead we don't want to move, period
            if (!bodyState.IsDead) {
                switch(Mode) {
                    case PetController.ModeType.WALK:
                        // Lerping with SpeedLerp each frame eases speed toward the target, e.g.
                        // 0.1 covers a tenth of the gap per frame regardless of frame rate.
                        speed = Mathf.Lerp (speed, activeConfig.PetSpeedSlow, activeConfig.SpeedLerp);
                        petPos = Vector3.MoveTowards (petPos, targetPos, speed * Time.deltaTime);
                        tr.position = petPos;

                        // When targetPos equals petPos the look direction is zero and Unity logs a
                        // warning, returning the identity rotation.
                        var nextRot = Quaternion.LookRotation (targetPos - petPos);
                        tr.rotation = Quaternion.RotateTowards (tr.rotation, nextRot, Time.deltaTime * activeConfig.RotateSpeed);

                        // transition to a new target position once we get close, and
                        // transition to a running state at leash length
                        if (Vector3.Distance (petPos, targetPos) < 0.1f) {
                            targetPos = GetNearbyPosition (activeConfig.PetLeashLen);
                        }
                        // Crossing the leash switches to chasing the body directly; the stop
                        // distance should be below the leash length or the modes flip every frame.
                        if (Vector3.Distance (petPos, bodyPos) > activeConfig.PetLeashLen) {
                            Mode = PetController.ModeType.RUN;
                        }

                        break;

                    case PetController.ModeType.RUN:
                        speed = Mathf.Lerp (speed, activeConfig.PetSpeedFast, activeConfig.SpeedLerp);
                        petPos = Vector3.MoveTowards (petPos, bodyPos, speed * Time.deltaTime);
                        tr.position = petPos;

                        var nextRot1 = Quaternion.LookRotation (vecDiff);
                        tr.rotation = Quaternion.RotateTowards (tr.rotation, nextRot1, Time.deltaTime * activeConfig.RotateSpeed);

                        // we're close to the player, so return to walking
                        if (Vector3.Distance (petPos, bodyPos) < activeConfig.PetLeashLenRunStop) {
                            targetPos = GetNearbyPosition (activeConfig.PetLeashLen);
                            Mode = PetController.ModeType.WALK;
                        }
                        break;
                }
            }

            yield return null;
        }
    }

    Vector3 GetNearbyPosition(float leashLen) {
        // SetY(0) flattens the offset so the point sits at the body's height, within leashLen
        // horizontally.
        return transform.position + (UnityEngine.Random.insideUnitSphere * leashLen).SetY(0f);
    }
}
