/*
 * Moves this object's box over the grid of a CollisionTestGrid using keyboard and on-screen axes,
 * and draws the penetration vector the grid reports at its current spot. FixedUpdate splits each
 * frame's movement into substeps and moves along x and y separately. After each axis it applies
 * the correction from ResolveCollision. The box is the transform's position and scale converted to
 * in-game units, and the result is written back to the XZ plane with y at 0. Both methods return
 * at once until the grid component and its _Grid exist.
 */
using TalGameCommon.Data.Core;
using TalGameCommon.Game;
using TalGameCommon.Game.Helpers;
using TalGameCommon.Game.Spatial;
using UnityEngine;
using UnitySampleAssets.CrossPlatformInput;

public class CollisionTestPlayer : MonoBehaviour
{
	public CollisionTestGrid GridCollision;
	public float Speed = 1.0f;
	public int Steps;
	public int Threshold = 1;
	public float Border = 0.01f;
	public bool Slide = true;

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
		if (GridCollision == null || GridCollision._Grid == null)
		{
			return;
		}

		Gizmos.color = Color.magenta.SetA(0.5f);
		Gizmos.DrawWireCube(transform.position, transform.localScale);

		Vec2 p0 = InGameUnits.UnityToInGame(transform.position);
		Vec2 s0 = InGameUnits.UnityToInGame(transform.localScale);
		Rect searchRect = new Rect(Conv(p0 - s0 / 2.0f), Conv(s0));

		bool overlap = false;
		var pen = GridCollision._Grid.ResolveCollision(Conv(searchRect), (byte)Threshold, Conv(new Vector2(0.0f, 0.0f)), true, out overlap);
		Gizmos.color = Color.blue;
		Gizmos.DrawLine(transform.position, transform.position + InGameUnits.InGameToUnity(pen, 0.0f));
	}

	void		FixedUpdate()
	{
		if (GridCollision == null || GridCollision._Grid == null)
		{
			return;
		}

		GridCollision.CalcCellSize();
		// Keyboard and virtual axes are added, so each axis can reach 2 when both are held.
		float movX = Input.GetAxisRaw("Horizontal") + (CrossPlatformInputManager.GetAxisRaw("Horizontal"));
		float movY = Input.GetAxisRaw("Vertical") + (CrossPlatformInputManager.GetAxisRaw("Vertical"));

		Vector2 dir = new Vector2(movX, movY) * Speed * Time.deltaTime;
		
		Vec2 p0 = InGameUnits.UnityToInGame(transform.position);
		Vec2 s0 = InGameUnits.UnityToInGame(transform.localScale);
		Rect searchRect = new Rect(Conv(p0 - s0 / 2.0f), Conv(s0));

		if (dir.sqrMagnitude > 0.0f)
		{
			float cellSize = Mathf.Min(GridCollision._CellSize.y / 2.0f, GridCollision._CellSize.x / 2.0f);
			float playerSize = Mathf.Min(searchRect.size.y / 2.0f, searchRect.size.x / 2.0f);

			// Substeps keep each move within a quarter of the smaller of the cell and the box,
			// since the factor 2 applies after the division. A 1 by 1 cell and a 0.4 by 0.4 box
			// give halves 0.5 and 0.2, so a move of 0.3 gives ceil(0.3 / 0.2 * 2) = 3 steps of
			// 0.1.
			Steps = Mathf.CeilToInt(dir.magnitude / Mathf.Min(cellSize, playerSize) * 2.0f);
			Vector2 step = dir / Steps;
			Vector2 stepX = new Vector2(step.x, 0.0f);
			Vector2 stepY = new Vector2(0.0f, step.y);
			bool overlap = false;

			// Every ResolveCollision call gets this same hint, the reverse of the whole move; it
			// is not updated inside the loop.
			Vector2 prevCorrection = -dir;
			for (int i = 0; i < Steps; ++i)
			{
				// The axis order swaps with the step index and frame parity, so neither axis is
				// always resolved first at corners. Each axis move is followed by its own
				// correction.
				if (i % 2 == (Time.frameCount % 2))
				{
					if (stepX.sqrMagnitude > 0)
					{
						searchRect.position = searchRect.position + stepX;
						Vector2 correction = Conv(GridCollision._Grid.ResolveCollision(Conv(searchRect), (byte)Threshold, Conv(prevCorrection), false, out overlap));
						searchRect.position = searchRect.position + correction;
					}
					if (stepY.sqrMagnitude > 0)
					{
						searchRect.position = searchRect.position + stepY;
						Vector2 correction = Conv(GridCollision._Grid.ResolveCollision(Conv(searchRect), (byte)Threshold, Conv(prevCorrection), false, out overlap));
						searchRect.position = searchRect.position + correction;
					}
				}
				else
				{
					if (stepY.sqrMagnitude > 0)
					{
						searchRect.position = searchRect.position + stepY;
						Vector2 correction = Conv(GridCollision._Grid.ResolveCollision(Conv(searchRect), (byte)Threshold, Conv(prevCorrection), false, out overlap));
						searchRect.position = searchRect.position + correction;
					}
					if (stepX.sqrMagnitude > 0)
					{
						searchRect.position = searchRect.position + stepX;
						Vector2 correction = Conv(GridCollision._Grid.ResolveCollision(Conv(searchRect), (byte)Threshold, Conv(prevCorrection), false, out overlap));
						searchRect.position = searchRect.position + correction;
					}
				}
			}
			
			transform.position = new Vector3(searchRect.center.x, 0, searchRect.center.y);
		}
	}
}
