/*
 * Plain data for one skill as shown in the UI: identity, icon, toggle, availability, aiming and
 * casting state, cooldown and points spent.
 */
using UnityEngine;

public class UnityUIDataSkill : MonoBehaviour
{
    public string Name;
    public string Description;
    public int Id;
    public int Nr;
    public string Icon;
    public float CooldownTime;
    public bool IsToggled;
    public bool IsAvailable;
    public bool IsInAimingMode;
    public bool IsCasting;
    public float CastTimePercentage;
    public float CastDuration;
    public float CooldownPercentage;
    public int SkillPointsSpent;
}
