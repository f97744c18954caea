/// <summary>
/// Values are explicit from 0 to 2. None is also the value of an unset field, since it is
/// default(dfTextScaleMode).
/// </summary>
public enum dfTextScaleMode
{
    /// <summary>
    /// Seting the text scale has no effect on the size of the text
    /// </summary>
    None = 0,

    /// <summary>
    /// Setting the text scale will result in the text occupying a percentage of the
    /// control's dimensions
    /// </summary>
    ControlSize = 1,

    /// <summary>
    /// Text scale is determined by the script/component that is rendering the text. Examples
    /// of this might include text-scales that are specific to the current screen resolution.
    /// </summary>
    ScreenResolution = 2
}
