using UnityEngine;

/// <summary>
/// Defines how the mobile keyboard will be triggered (iPhone, iPad, Android)
/// </summary>
public enum dfMobileKeyboardTrigger
{
    /// <summary>
    /// The keyboard will be shown manually.
    /// </summary>
    Manual = 0,

    /// <summary>
    /// The keyboard will be automatically shown as the control receives focus.
    /// </summary>
    ShowOnFocus = 1,

    /// <summary>
    /// The keyboard will be automatically shown when the control has received focus and is then clicked.
    /// </summary>
    ShowOnClick = 2
}
