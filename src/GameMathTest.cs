/*
 * Draws a symmetric trapezoid from From to To in the XZ plane, with widths FromSize and ToSize,
 * and tests the Point transform against it through GameMathHelper. The point's projection onto the
 * line is drawn green when the point is inside and red when outside. The enclosing circle is drawn
 * in yellow.
 */
using TalGameCommon.Data.Core;
using TalGameCommon.Game.Helpers;
using UnityEngine;

public class GameMathTest : MonoBehaviour
{
	public Transform Point;
	public Vector2 From;
	public Vector2 To;
	public float FromSize;
	public float ToSize;

	private Vector3 To3(Vector2 p)
	{
		return new Vector3(p.x, 0, p.y);
	}

	private Vector3 To3(Vec2 p)
	{
		return new Vector3(p.X, 0.0f, p.Y);
	}

	private Vec2 ToVec2(Vector2 p)
	{
		return new Vec2(p.x, p.y);
	}

	void OnDrawGizmos()
	{
		Vector2 p = Point != null ? Point.transform.position.SwizzleXZ() : Vector2.zero;
		Gizmos.color = Color.magenta;
		Vector2 dir = To - From;
		// Unit normal of From-To, turned a quarter counterclockwise: From (0, 0) and To (2, 0)
		// give (0, 1), so each end spans half its size on either side of the line.
		Vector2 nDir = new Vector2(-dir.y, dir.x).normalized;

		Gizmos.DrawLine(To3(From), To3(To));

		Vector3 FromTop = To3(From + (nDir * FromSize / 2.0f));
		Vector3 FromBottom = To3(From - (nDir * FromSize / 2.0f));
		Vector3 ToTop = To3(To + (nDir * ToSize / 2.0f));
		Vector3 ToBottom = To3(To - (nDir * ToSize / 2.0f));

		Gizmos.DrawLine(FromTop, FromBottom);
		Gizmos.DrawLine(FromBottom, ToBottom);
		Gizmos.DrawLine(ToBottom, ToTop);
		Gizmos.DrawLine(ToTop, FromTop);


		Gizmos.DrawLine(To3(From), To3(To));

		Gizmos.DrawSphere(To3(p), 0.1f);

		var pointOnLine = GameMathHelper.GetProjectedPointOnLine(ToVec2(p), ToVec2(From), ToVec2(To));
		Gizmos.color = GameMathHelper.IsInsideSymetricTrapezoid(ToVec2(p), ToVec2(From), ToVec2(To), FromSize, ToSize) ? Color.green : Color.red;
		Gizmos.DrawSphere(To3(pointOnLine.a), 0.1f);

		var circle = GameMathHelper.GetSymetricTrapezoidEnclosingSphere(ToVec2(From), ToVec2(To), FromSize, ToSize);
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(To3(circle.a), circle.b);
	}
}
