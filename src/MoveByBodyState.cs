/*
 * Moves the body each frame along BodyState.Movement scaled by CurrentMaxSpeed, through a
 * CharacterController when present or by shifting the transform otherwise.
 */
using UnityEngine;

[RequireComponent(typeof (BodyState))] public class MoveByBodyState : MonoBehaviour
{
  private BodyState bodyState;
  private CharacterController characterController;

  private void Awake()
  {
    this.bodyState = this.GetComponent<BodyState>();
    this.characterController = this.GetComponent<CharacterController>();
  }

  private void Update()
  {
    if (this.bodyState.IsDead || this.bodyState.IsNotAbleToMove)
    {
      // Dead or immobile bodies get zero speed and are not moved.
      this.bodyState.CurrentMaxSpeed = 0.0f;
    }
    else
    {
      float currentMaxSpeed = this.bodyState.CurrentMaxSpeed;
      // Only the CharacterController path adds Physics.gravity.
      if (this.characterController != null)
        this.characterController.Move((this.bodyState.Movement * currentMaxSpeed + Physics.gravity) * Time.deltaTime);
      else
        this.transform.position += this.bodyState.Movement * currentMaxSpeed * Time.deltaTime;
    }
  }
}
