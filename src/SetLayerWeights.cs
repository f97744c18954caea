using TalGameCommon.Data;
using UnityEngine;

public class SetLayerWeights : MonoBehaviour
{
    public Animator Animator;

    void Start () {
        Animator.SetLayerWeight(1, 0);
        Animator.SetLayerWeight(2, 0);
    }

    void Update () {
        // The roll is uniform over 200, so the trigger fires on about 1 frame in 200.
        if (Random.Range(-100.0f, 100.0f) >= 99.0f) Animator.SetTrigger("idle");
    }
}
