/*
 * Builds a collision grid over Area as a test and draws it, plus the results of grid queries, as
 * scene gizmos. Awake calls Setup, which checks the inputs and computes the cell size. Setup then
 * marks circular blobs, a hand-placed cluster and every Polygon2DCollider in the scene into the
 * grid, and calls Smooth last. OnDrawGizmos reads each cell back and tests the Box transform
 * against the grid with an overlap check, a boxcast and a raycast toward Target. While _Grid stays
 * null, Update retries Setup every frame.
 */
using System.Linq;
using TalGameCommon.Data.Core;
using TalGameCommon.Game;
using TalGameCommon.Game.Helpers;
using TalGameCommon.Game.Spatial;
using UnityEngine;
using UnitySampleAssets.CrossPlatformInput;

public class CollisionTestGrid : MonoBehaviour
{
	public Rect Area;
	public int CellsW;
	public int CellsH;
	public int Threshold;
	public Transform Box;
	public Transform Target;
	public GridCollision _Grid;
	/// <summary>
	/// Area size divided by the cell counts: a 10 by 5 area with 20 by 10 cells gives (0.5, 0.5).
	/// </summary>
	public Vector2 _CellSize;

	void Awake()
	{
		Setup();
	}

	/// <summary>
	/// Marks cell (px, py) when it lies within radius cells of (sx, sy), using squared integer
	/// distance. Called for every cell, this fills a disc. With centre (5, 5) and radius 3, cell
	/// (8, 5) gives 9 &lt;= 9 and is marked, while cell (8, 6) gives 10 and is not.
	/// </summary>
	private void SetupSphere(int sx, int sy, int radius, byte threshold, int px, int py)
	{
		int deltaX = px - sx;
		int deltaY = py - sy;
		if (deltaX * deltaX + deltaY * deltaY <= radius * radius)
		{
			_Grid.SetCell(px, py, threshold);
		}
	}

	public void CalcCellSize()
	{
		_CellSize = new Vector2(Area.width / CellsW, Area.height / CellsH);
	}

	private void Setup()
	{
		// Rejects a grid with no cells or an area of zero size. _Grid stays null, so OnDrawGizmos
		// draws nothing and Update calls Setup again next frame.
		if (CellsW * CellsH <= 0 || Area.size.sqrMagnitude <= 0.0f)
		{
			Debug.LogError("invalid input date");
			_Grid = null;
			return;
		}

		CalcCellSize();

		_Grid = new GridCollision(Conv(Area), CellsW, CellsH);
		// Every cell is tested against each disc. Four discs of radius 3 get threshold 1, drawn
		// green, and the radius 5 disc gets 2, drawn red.
		for (int j = 0; j < CellsH; ++j)
		{
			for (int i = 0; i < CellsW; ++i)
			{
				SetupSphere(5, 5, 3, 1, i, j);
				SetupSphere(10, 5, 3, 1, i, j);
				SetupSphere(16, 5, 3, 1, i, j);
				SetupSphere(16, 10, 3, 1, i, j);

				SetupSphere(25, 25, 5, 2, i, j);
			}
		}

		var thresh = (byte)1;
		_Grid.SetCell(5, 15, thresh);
		_Grid.SetCell(6, 15, thresh);
		_Grid.SetCell(4, 15, thresh);
		_Grid.SetCell(5, 14, thresh);
		_Grid.SetCell(5, 16, thresh);
		_Grid.SetCell(4, 16, thresh, 2);
		_Grid.SetCell(6, 16, thresh, 1);
		_Grid.SetCell(4, 14, thresh, 3);
		_Grid.SetCell(6, 14, thresh, 4);
		_Grid.SetCell(4, 20, thresh, 2);

		//Add Colliders
		Polygon2DCollider[] polyColliders = FindObjectsOfType<Polygon2DCollider>();
		foreach(Polygon2DCollider poly in polyColliders)
		{
			_Grid.AddGridPolygon(InGameUnits.UnityToInGame(poly.transform.position), 0, Vec2.One, poly.HullInLocalSpace.Select(it => Conv(it)).ToArray(), poly.IsConvex(), thresh);
		}

		//Smooth Grid
		_Grid.Smooth();
	}

	public Vec2 Conv(Vector2 v)
	{
		return new Vec2(v.x, v.y);
	}

	public Vector2 Conv(Vec2 v)
	{
		return new Vector2(v.X, v.Y);
	}

	public Rect2 Conv(Rect r)
	{
		return new Rect2(Conv(r.center), Conv(r.size / 2.0f));
	}

	public Rect Conv(Rect2 r)
	{
		return new Rect(Conv(r.Center), Conv(r.Size));
	}

	void OnDrawGizmos()
	{
		if (_Grid == null)
		{
			return;
		}

		for (int y = 0; y < CellsH; ++y)
		{
			for (int x = 0; x < CellsW; ++x)
			{
				Vector2 pos = new Vector2(_CellSize.x * x, _CellSize.y * y);
				UKTuple<byte, byte> val = _Grid.GetCell(x, y);

				if (val.a > 0)
				{
					Gizmos.color = val.a == 1 ? Color.green : Color.red;

					Vector2 dX = new Vector2(_CellSize.x / 4.0f, 0.0f);
					Vector2 dY = new Vector2(0.0f, _CellSize.y / 4.0f);

					// Case 0 fills the cell. Cases 1 to 4 draw a corner-to-corner diagonal plus a
					// half-size cube in one quadrant: 1 at -x -y, 2 at +x -y, 3 at -x +y, 4 at +x
					// +y. Other values draw nothing. For a 1 by 1 cell, the diagonal ends lie 0.5
					// from the centre on each axis and the cube centre lies 0.25 away.
					switch (val.b)
					{
						case 0:
							Gizmos.DrawCube(InGameUnits.InGameToUnity(Area.min + pos + _CellSize / 2.0f, 0), InGameUnits.InGameToUnity(_CellSize, 0));
							break;
						case 1:
							Gizmos.DrawLine(InGameUnits.InGameToUnity(Area.min + pos + _CellSize / 2.0f - (dX * 2.0f) + (dY * 2.0f)), InGameUnits.InGameToUnity(Area.min + pos + _CellSize / 2.0f + (dX * 2.0f) - (dY * 2.0f)));
							Gizmos.DrawCube(InGameUnits.InGameToUnity(Area.min + pos + _CellSize / 2.0f - dX - dY, 0), InGameUnits.InGameToUnity(_CellSize,0)/2);
							break;
						case 2:
							Gizmos.DrawLine(InGameUnits.InGameToUnity(Area.min + pos + _CellSize / 2.0f - (dX * 2.0f) - (dY * 2.0f)), InGameUnits.InGameToUnity(Area.min + pos + _CellSize / 2.0f + (dX * 2.0f) + (dY * 2.0f)));
							Gizmos.DrawCube(InGameUnits.InGameToUnity(Area.min + pos + _CellSize / 2.0f + dX - dY, 0), InGameUnits.InGameToUnity(_CellSize, 0) / 2);
							break;
						case 4:
							Gizmos.DrawLine(InGameUnits.InGameToUnity(Area.min + pos + _CellSize / 2.0f - (dX * 2.0f) - (dY * 2.0f)), InGameUnits.InGameToUnity(Area.min + pos + _CellSize / 2.0f + (dX * 2.0f) + (dY * 2.0f)));
							Gizmos.DrawCube(InGameUnits.InGameToUnity(Area.min + pos + _CellSize / 2.0f + dX + dY, 0), InGameUnits.InGameToUnity(_CellSize, 0) / 2);
							break;
						case 3:
							Gizmos.DrawLine(InGameUnits.InGameToUnity(Area.min + pos + _CellSize / 2.0f - (dX * 2.0f) + (dY * 2.0f)), InGameUnits.InGameToUnity(Area.min + pos + _CellSize / 2.0f + (dX * 2.0f) - (dY * 2.0f)));
							Gizmos.DrawCube(InGameUnits.InGameToUnity(Area.min + pos + _CellSize / 2.0f - dX + dY, 0), InGameUnits.InGameToUnity(_CellSize, 0) / 2);
							break;
					}
				}
				else
				{
					Gizmos.color = Color.gray;
					Gizmos.DrawWireCube(InGameUnits.InGameToUnity(Area.min + pos + _CellSize / 2.0f, 0), InGameUnits.InGameToUnity(_CellSize, 0));
				}
			}
		}

		Gizmos.color = Color.magenta;
		Gizmos.DrawWireCube(InGameUnits.InGameToUnity(Area.center, 0.0f), InGameUnits.InGameToUnity(Area.size, 0.0f));

		// The Box scale is its size, so the rectangle starts at its position minus half the scale.
		// Blue means the overlap test hit at Threshold. The boxcast then moves this rectangle
		// along the Box-to-Target offset.
		Vec2 p0 = InGameUnits.UnityToInGame(Box.transform.position);
		Vec2 s0 = InGameUnits.UnityToInGame(Box.transform.localScale);
		Rect searchRect = new Rect(Conv(p0 - s0 / 2.0f), Conv(s0));
		Gizmos.color = _Grid.HasCollisionDetailed(Conv(searchRect), (byte)Threshold) ? Color.blue : Color.yellow;
		Gizmos.DrawWireCube(Box.transform.position, Box.transform.localScale);

		Vector2 dist = Conv(InGameUnits.UnityToInGame(Target.transform.position - Box.transform.position));
		var res = _Grid.MyBoxcast(Conv(searchRect), Conv(dist), (byte)Threshold, true);
		Gizmos.color = res.b ? Color.red : Color.white;
		Gizmos.DrawWireCube(InGameUnits.InGameToUnity(res.a.Center, 0.0f), Box.transform.localScale);

		int stepX;
		int stepY;
		Gizmos.DrawLine(InGameUnits.InGameToUnity(_Grid.MyRaycast(InGameUnits.UnityToInGame(Box.transform.position), InGameUnits.UnityToInGame(Target.transform.position), (byte)Threshold, true, out stepX, out stepY).a), Box.transform.position);
	}

	/// <summary>
	/// Returns t with start + t * dir reaching pOnLine, taken from the x components unless dir.x is
	/// zero, then from y. A zero dir gives 0. For start (0, 0), dir (2, 0) and pOnLine (1, 0), t is
	/// 0.5.
	/// </summary>
	private UKTuple<Vector2, float, bool> AddLineT(Vector2 start, Vector2 dir, Vector2 pOnLine)
	{
		using (new UKDebug.Sample("AddLineT"))
		{

			if (dir.x == 0.0f && dir.y == 0.0f)
			{
				return new UKTuple<Vector2, float, bool>(pOnLine, 0.0f, true);
			}

			if (dir.x != 0.0f)
			{
				return new UKTuple<Vector2, float, bool>(pOnLine, (pOnLine.x - start.x) / dir.x, true);
			}
			return new UKTuple<Vector2, float, bool>(pOnLine, (pOnLine.y - start.y) / dir.y, true);
		}
	}

	/// <summary>
	/// The float is the hit's distance from start as a fraction of the segment length. A hit at (1,
	/// 0) on a segment from (0, 0) to (4, 0) gives 0.25. No hit returns end, 1 and false.
	/// </summary>
	private UKTuple<Vector2, float, bool> MyRaycastAgainstBox(Vector2 start, Vector2 end, Rect box)
	{
		int cornerResult;
		var intersect = UKMathHelper.IntersectLineRect(start, end, box, out cornerResult);
		if (intersect != null)
		{
			return new UKTuple<Vector2, float, bool>(intersect.Value, (intersect.Value - start).magnitude / (end - start).magnitude, true);
		}

		return new UKTuple<Vector2, float, bool>(end, 1.0f, false);
	}

	public int Counter = 1000;
	void	Update()
	{
		if (_Grid == null)
		{
			Setup();
		}
	}
}
