using UnityEngine;
using log4net;
using PrilaRia;
using TalGameCommon.Data.Graphics;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Engine;

/// <summary>
/// This class has fields only and no behaviour of its own.
/// </summary>
public class RevealerManager : UKUnitySingletonManuallyCreated<RevealerManager>
{
    public bool RevealAll;
    public BodyState RevealBodyState;
}
