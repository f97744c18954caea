/// <summary>
/// Skill slot data for the UI: identity and display text, plus casting and cooldown windows given
/// as start and end game times.
/// </summary>
public struct UIModelSkillSlot
{
    public int Number;

    public string Name;

    public string Icon;

    public string Description;

    public int SkillId;

    public double CastingUntilGameTime;

    public double CastStartGameTime;

    public double CooldownUntilGameTime;

    public double CooldownStartGameTime;

    public bool IsCooldownFreezed;

    public bool Toggled;
}
