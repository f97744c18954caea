/// <summary>
/// Tags an object with a Label so UnityUIShowHide can toggle it by that name.
/// </summary>
public class UnityUIShowHideLabel : UKListedBehaviour<UnityUIShowHideLabel>
{
    public string Label;
}
