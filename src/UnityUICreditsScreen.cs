/*
 * Declares the credits screen as a manually created singleton with no members of its own.
 */
using UnityEngine;

public class UnityUICreditsScreen : UKUnitySingletonManuallyCreated<UnityUICreditsScreen>
{
}
