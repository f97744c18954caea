/*
 * Holds a reveal-all flag and a body state, with no logic.
 */
using UnityEngine;
using log4net;
using PrilaRia;
using TalGameCommon.Data.Core;

public class RevealerManager : UKUnitySingletonManuallyCreated<RevealerManager>
{
    public bool RevealAll;
    public BodyState RevealBodyState;
}
