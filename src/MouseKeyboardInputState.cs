/*
 * Turns local mouse and keyboard input into the InputState on the same object each frame. ViewAt
 * follows the Cursor object, Movement comes from the horizontal and vertical axes on the ground
 * plane, and SkillNr picks a skill slot. An InputMode singleton can block looking and moving
 * separately; without one, both stay enabled.
 */
using TalGameCommon.Data;
using UnityEngine;

[RequireComponent(typeof (InputState))] public class MouseKeyboardInputState : UKUnitySingletonManuallyCreated<MouseKeyboardInputState>
{
  private InputState inputState;
  public GameObject Cursor;

  protected override void Awake()
  {
    base.Awake();
    this.inputState = this.GetComponent<InputState>();
  }

  private void Update()
  {
    InputMode instance = UKUnitySingletonManuallyCreated<InputMode>.Instance;
    // When looking is blocked, ViewAt falls back to the origin; otherwise Cursor must be assigned.
    if (instance != null && !instance.IsInGameLookEnabled)
      this.inputState.ViewAt = new Vector3(0.0f, 0.0f, 0.0f);
    else
      this.inputState.ViewAt = this.Cursor.transform.position;
    if (instance != null && !instance.IsInGameMoveEnabled)
    {
      this.inputState.Movement = new Vector3(0.0f, 0.0f, 0.0f);
      this.inputState.UsingSkill = false;
      this.inputState.SkillNr = -1;
    }
    else
    {
      // Normalizing keeps diagonal input at unit length, e.g. axes (1, 1) give about (0.707, 0,
      // 0.707).
      this.inputState.Movement = new Vector3(Input.GetAxisRaw("Horizontal"), 0.0f, Input.GetAxisRaw("Vertical")).normalized;
      this.inputState.UsingSkill = false;
      this.inputState.SkillNr = -1;
      // Checks run in slot order, so the last match wins: left mouse held with key 3 gives SkillNr
      // 4.
      if (Input.GetMouseButton(0))
        this.inputState.SkillNr = 0;
      if (Input.GetMouseButton(1))
        this.inputState.SkillNr = 1;
      if (Input.GetKey(KeyCode.Alpha1))
        this.inputState.SkillNr = 2;
      if (Input.GetKey(KeyCode.Alpha2))
        this.inputState.SkillNr = 3;
      if (Input.GetKey(KeyCode.Alpha3))
        this.inputState.SkillNr = 4;
      if (Input.GetKey(KeyCode.Alpha4))
        this.inputState.SkillNr = 5;
      if (Input.GetKey(KeyCode.Alpha5))
        this.inputState.SkillNr = 6;
      if (Input.GetKey(KeyCode.Alpha6))
        this.inputState.SkillNr = 7;
      if (Input.GetKey(KeyCode.Alpha7))
        this.inputState.SkillNr = 8;
      if (Input.GetKey(KeyCode.Alpha8))
        this.inputState.SkillNr = 9;
      this.inputState.UsingSkill = this.inputState.SkillNr > -1;
    }
  }
}
