/*
 * Holds the current Map as a singleton and answers position queries against its zones, converting
 * Unity positions to in-game units first. GetZoneAt returns the first zone whose AABB contains the
 * point, and GetGroundTypeAt delegates to that zone or throws. Start registers a DevTools toggle
 * and command, then loops for the object's lifetime, redrawing the grid collision view every
 * DebugDrawLineTimeout seconds while the toggle is on. DebugGridCollision walks grid cells around
 * the local player and emits a coloured DebugVisualFigure event per occupied cell or subcell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TalGameCommon.Data;
using TalGameCommon.Data.Core;
using TalGameCommon.Data.Map;
using TalGameCommon.Game.Spatial;
using UnityEngine;

public class MapCurrent : UKUnitySingletonManuallyCreated<MapCurrent>
{
    Map map;

    public Map Map {
        get {
            return map;
        }

        set {
            map = value;
            // Runs on every assignment, including assigning the same map again.
            Prepare();
        }
    }

    public GridCollision GridCollision;
    public float DebugRadius = 10f;
    public float DebugDrawLineTimeout = 1f;

    void Prepare()
    {
        Debug.LogFormat("map export info: {0}", map.ExportInfo);
    }

    public Zone GetZoneAt(Vector3 worldPos)
    {
        // Null comes back both when no map or zone list is loaded and when no zone contains the
        // point.
        if(Map == null || Map.Zones == null) {
            return null;
        }

        var inGamePos = InGameUnits.UnityToInGame(worldPos);
        // Zones are tested in list order, so where AABBs overlap the earlier zone wins.
        foreach(var it in Map.Zones) {
            if(it.AABB.Contains(inGamePos)) {
                return it;
            }
        }

        return null;
    }

    public ZoneGround.Type GetGroundTypeAt(Vector3 worldPos)
    {
        var zone = GetZoneAt(worldPos);
        // Computed before the null check so it can go into the exception message.
        var inGamePos = InGameUnits.UnityToInGame(worldPos);
        if(zone != null) {
            return zone.GetGroundTypeAt(inGamePos);
        }

        // Callers get no default value; a position outside every zone surfaces as
        // TalGameException.
        throw new TalGameException(string.Format("missing ground type at {0}", inGamePos));
    }

    bool automaticallyDebugGridCollision;

    IEnumerator Start()
    {
        // Registration happens only if DevTools exists when Start runs; the loop below runs either
        // way.
        if (UKUnitySingletonManuallyCreated<DevTools>.Instance != null) {
            UKUnitySingletonManuallyCreated<DevTools>.Instance.RegisterToggle("debug collision local", false, gameObject, v => {
                    automaticallyDebugGridCollision = v;
                });
            UKUnitySingletonManuallyCreated<DevTools>.Instance.RegisterCommand("debug collision local", gameObject, () => {
                    DebugGridCollision();
                });
        }

        while(true) {
            if(automaticallyDebugGridCollision) {
                DebugGridCollision();
            }

            yield return new WaitForSeconds(DebugDrawLineTimeout);
        }
    }

    public void DebugGridCollision()
    {
        if(UKUnitySingletonManuallyCreated<LocalControlled>.Instance == null
                || GridCollision == null
                || UKUnitySingletonManuallyCreated<GameEventManager>.Instance == null) {

            return;
        }

        var unitPos = InGameUnits.UnityToInGame(UKUnitySingletonManuallyCreated<LocalControlled>.Instance.transform.position);
        var radius = DebugRadius;

        if(GridCollision != null) {
            // The area is a square of side 2 × DebugRadius in in-game units around the player, 20
            // units for the default 10; each item carries the cell rect, the cell value and a
            // subcell index.
            foreach(var it in GridCollision.EnumGridArea(unitPos - Vec2.One * radius, unitPos + Vec2.One * radius)) {
                var rect = it.a;
                var cell = it.b;
                var subCell = it.c;

                // Cell value 0 draws nothing; 1 is yellow, 2 red and any other value green.
                if (cell != 0) {
                    if (subCell == 0) {
                        var ge = new GameEvent();
                        ge.Type = GameEvent.GameEventType.DebugVisualFigure;
                        ge.Position = rect.Center;
                        ge.Position2 = rect.Size;
                        if (cell == 1) {
                            ge.Color = Col4.Yellow;
                        }
                        else if (cell == 2) {
                            ge.Color = Col4.Red;
                        }
                        else {
                            ge.Color = Col4.Green;
                        }
                        UKUnitySingletonManuallyCreated<GameEventManager>.Instance.NotifyEvent(ge);
                    }
                    else {
                        var ge = new GameEvent();
                        ge.Type = GameEvent.GameEventType.DebugVisualFigure;
                        var subCellOffset = Vec2.Zero;
                        // Each subcell is one quadrant: its centre sits a quarter of the cell size
                        // from the cell centre and it is half the cell size. For a (4,4) cell
                        // centred at (10,10), subcell 2 gets offset (+1,-1), centre (11,9) and
                        // size (2,2). Any other index keeps the cell centre.
                        var subCellSize = rect.Size / 4;
                        switch (subCell) {
                        case 1:
                            subCellOffset = new Vec2(-subCellSize.X, -subCellSize.Y);
                            break;
                        case 2:
                            subCellOffset = new Vec2(+subCellSize.X, -subCellSize.Y);
                            break;
                        case 3:
                            subCellOffset = new Vec2(+subCellSize.X, +subCellSize.Y);
                            break;
                        case 4:
                            subCellOffset = new Vec2(-subCellSize.X, +subCellSize.Y);
                            break;
                        }
                        ge.Position = rect.Center + subCellOffset;
                        ge.Position2 = rect.Size / 2;
                        if (cell == 1) {
                            ge.Color = Col4.Yellow.SetA(0.5f);
                        }
                        else if (cell == 2) {
                            ge.Color = Col4.Red.SetA(0.5f);
                        }
                        else {
                            ge.Color = Col4.Green.SetA(0.5f);
                        }
                        UKUnitySingletonManuallyCreated<GameEventManager>.Instance.NotifyEvent(ge);
                    }
                }
            }
        }
    }
}
