/*
 * Builds invisible wall colliders at the map edge. For each side of a zone with no neighbouring
 * zone, a zone-sized polygon collider is placed in the empty slot next to it, and a diagonal slot
 * is filled only when both sides next to it are open. ProcessZone picks which of the eight
 * surrounding slots need a wall, and CreateBorderCollider builds and places one.
 */
using ProceduralToolkit;
using System.Collections.Generic;
using UnityEngine;

public class MapGeneratorStepMapBorders : MapGeneratorStepMultiLayer
{
	public float Param_Height = 8;
	public float Param_Scale = 1;

	public override void ProcessZone(WBZone zone, string zoneName, int zoneX, int zoneY)
	{
		if (zone.NextDoorLeft == null)
		{
			CreateBorderCollider(zone, -1, 0);
		}
		if (zone.NextDoorRight == null)
		{
			CreateBorderCollider(zone, +1, 0);
		}
		if (zone.NextDoorTop == null)
		{
			CreateBorderCollider(zone, 0, +1);
		}
		if (zone.NextDoorBottom == null)
		{
			CreateBorderCollider(zone, 0, -1);
		}
		// A corner block is added only when both sides next to it are open, so walls meet at outer
		// map corners without doubling along an edge.
		if (zone.NextDoorLeft == null && zone.NextDoorTop == null)
		{
			CreateBorderCollider(zone, -1, +1);
		}
		if (zone.NextDoorRight == null && zone.NextDoorTop == null)
		{
			CreateBorderCollider(zone, +1, +1);
		}
		if (zone.NextDoorLeft == null && zone.NextDoorBottom == null)
		{
			CreateBorderCollider(zone, -1, -1);
		}
		if (zone.NextDoorRight == null && zone.NextDoorBottom == null)
		{
			CreateBorderCollider(zone, +1, -1);
		}
	}

	GameObject CreateBorderCollider(WBZone zone, float dx, float dy)
	{
		var x = zone.Area.size.x;
		var z = zone.Area.size.z;
		var ex = zone.Area.extents.x;
		var ez = zone.Area.extents.z;
		// The polygon is centred on its object, so the object is moved to the zone centre plus one
		// zone size per step of dx/dy. For example, with a 100×100 area and dx = -1, the wall sits
		// at (-50, 0, 50) relative to the zone.
		Vector3 off = new Vector3(x / 2.0f, 0.0f, z / 2.0f);
		var obj = new GameObject("map-border");
		obj.AddComponent<WBAdditionalColliders>().IgnoreOnBake = true;
		var poly = obj.AddComponent<Polygon2DCollider>();
		poly.Height = Param_Height;
		poly.HullInLocalSpace = new List<Vector2>()
		{
			new Vector2(-ex, -ez) * Param_Scale,
			new Vector2( ex, -ez) * Param_Scale,
			new Vector2( ex,  ez) * Param_Scale,
			new Vector2(-ex,  ez) * Param_Scale,
		};
		obj.transform.SetParent(zone.transform);
		obj.ResetTransformLocal();
		obj.transform.position = zone.transform.position + off + new Vector3(x * dx, 0.0f, z * dy);
		return obj;
	}
}
