/*
 * Groups a spawned body's game object, the components looked up on it and the latest Body data
 * that BodyManager keeps for each entity id.
 */
using TalGameCommon.Data;
using UnityEngine;

public class BodyGameObjectContainer
{
    public GameObject     GameObject;
    public NetworkControlled NetworkControlled;
    public Body           MostRecentBodyData;
    public BodyState      BodyState;
    public BodyCasting    BodyCasting;
}
