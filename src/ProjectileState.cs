/*
 * Holds a projectile's flight data. When DestroyOnCollision is set, it destroys the projectile on
 * the first hit, checking physics colliders first and the map's collision grid second.
 */
using PrilaRia;
using TalGameCommon.Game.Spatial;
using UnityEngine;

public class ProjectileState : MonoBehaviour
{
  public Vector3 StartPosition;
  public double StartGameTime;
  public Vector3 EndPosition;
  public double EndGameTime;
  public int SourceEntityId;
  public float AdjustedDuration;
  public float Radius;
  public LayerMask CollisionMask;
  public byte CollisionGridThreshold;
  public bool DestroyOnCollision;

  private void OnDrawGizmosSelected()
  {
    Gizmos.color = Color.magenta.SetA(0.75f);
    Gizmos.DrawSphere(this.transform.position, this.Radius);
  }

  private void Update()
  {
    if (this.DestroyOnCollision)
    {
      // The grid is checked only when no collider overlaps. When every overlapping collider
      // belongs to the source entity, nothing is destroyed that frame.
      if (Physics.CheckSphere(this.transform.position, this.Radius, this.CollisionMask.value))
      {
        Collider[] colliderArray = Physics.OverlapSphere(this.transform.position, this.Radius, this.CollisionMask.value);
        foreach (Collider collider in colliderArray)
        {
          int entityId = CharacterHelper.GetEntityId(collider.gameObject);
          // Colliders of the entity that fired the projectile are skipped, so it cannot hit its
          // shooter.
          if (this.SourceEntityId != entityId)
          {
            this.TriggerCollision();
            return;
          }
        }
      }
      else if (MapCurrent.Instance != null && MapCurrent.Instance.GridCollision != null)
      {
        GridCollision gridCollision = MapCurrent.Instance.GridCollision;
        // Radius divided by the square root of two, e.g. 0.707 for Radius 1, applied to both axes
        // of the rectangle given to the grid.
        float halfSide = Mathf.Sqrt(this.Radius * this.Radius / 2f);
        TalGameCommon.Data.Core.Rect2 rect2 = new TalGameCommon.Data.Core.Rect2(InGameUnits.UnityToInGame(this.transform.position), TalGameCommon.Data.Core.Vec2.One * halfSide);
        if (gridCollision.HasCollisionDetailed(rect2, this.CollisionGridThreshold))
          this.TriggerCollision();
      }
    }
  }

  private void TriggerCollision()
  {
    // Destroying the GameObject is the whole collision response.
    Object.Destroy(this.gameObject);
  }
}
