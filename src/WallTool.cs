/*
 * Builds a wall along this object's PathTool path from copies of the Parts templates, chained end
 * to end at their WallToolConnector children. Refresh deletes the previous children and places a
 * first part with one connector on the first path point. It then keeps adding the part that fits
 * the open end best, scoring candidates by how far their far end would land from the path and how
 * well they follow it. Building stops after Limit parts, near the last path point, or when the
 * open end strays from the path. Update re-runs Refresh in the editor while IsAutoUpdating is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(PathTool))]
public class WallTool : MonoBehaviour
{
    /// <summary>
    /// Blend weight for candidate scores: 0 uses only the distance-to-path score, 1 only the
    /// direction score.
    /// </summary>
    [Range(0, 1)]
    public float DistanceDirFactor = 0.5f;

    /// <summary>
    /// Exclusive upper limit for a candidate's MinFit against the open connector; candidates at or
    /// above it are never considered.
    /// </summary>
    public float Fit;

    /// <summary>
    /// Maximum number of parts added after the first one.
    /// </summary>
    public int Limit;

    /// <summary>
    /// Building stops once the open end is closer than this to the last path point.
    /// </summary>
    public float GoalThreshold;

    /// <summary>
    /// Passed to MapIntoRange as the upper end of the source range when rescaling a candidate's
    /// distance from the path.
    /// </summary>
    public float DistThreshold;

    /// <summary>
    /// Building stops once the open end is farther than this from its nearest point on the path.
    /// </summary>
    public float FailThreshold;

    public bool IsAutoUpdating;

    /// <summary>
    /// When set, a candidate whose joining connector fails IsConnectable against the open end gets
    /// 10000 added to its score.
    /// </summary>
    public bool IsRespectingConnectionTypes;

    /// <summary>
    /// Templates to copy. EnumComponentsDeep must find at least one WallToolConnector in each; the
    /// first and last found are its two ends, and they are the same connector if only one exists.
    /// </summary>
    public List<GameObject> Parts = null;

    private void Start()
    {
        this.Refresh();
    }

    /// <summary>
    /// Rebuilds on every editor frame while IsAutoUpdating is set, replacing all children each
    /// time.
    /// </summary>
    private void Update()
    {
        if (this.Parts == null)
        {
            return;
        }
        if (Application.isEditor && this.IsAutoUpdating)
        {
            this.Refresh();
        }
    }

    private GameObject Spawn(GameObject templateOrPrefab)
    {
        return UnityEngine.Object.Instantiate(templateOrPrefab);
    }

    /// <summary>
    /// Lightweight view of a template or spawned copy: its object and its two end connectors.
    /// </summary>
    struct Part
    {
        public GameObject GameObject;
        public WallToolConnector ConA;
        public WallToolConnector ConB;

        public IEnumerable<WallToolConnector> EnumCons()
        {
            yield return this.ConA;
            yield return this.ConB;
        }

        /// <summary>
        /// Returns ConB when con is ConA, and ConA for any other connector.
        /// </summary>
        public WallToolConnector OtherCon(WallToolConnector con)
        {
            if (this.ConA == con)
            {
                return this.ConB;
            }
            return this.ConA;
        }

        /// <summary>
        /// Uses localPosition values, so it gives the true spacing when both connectors share one
        /// parent.
        /// </summary>
        public float Len()
        {
            return (this.ConA.transform.localPosition - this.ConB.transform.localPosition).magnitude;
        }

        /// <summary>
        /// Lower is better; Fits is 0 for opposite unit normals, so this takes the better of the
        /// two connectors' fits.
        /// </summary>
        public float MinFit(Vector3 normal)
        {
            return Mathf.Min(this.ConA.Fits(normal), this.ConB.Fits(normal));
        }

        public float MinFit(WallToolConnector con)
        {
            return Mathf.Min(this.ConA.Fits(con), this.ConB.Fits(con));
        }

        /// <summary>
        /// Max of the two dot products is the absolute dot, so the first term is 0 when the
        /// connector-to-connector axis is parallel to normal and 1 when perpendicular. MinFit adds
        /// 0 when a connector faces exactly against normal, giving a range of 0 to 3 for unit
        /// normals.
        /// </summary>
        public float MinDirFit(Vector3 normal)
        {
            Vector3 normalized = (this.ConA.transform.position - this.ConB.transform.position).normalized;
            float num = 1f - Mathf.Max(Vector3.Dot(normal, normalized), Vector3.Dot(normal, -normalized));
            float num2 = this.MinFit(normal);
            return num + num2;
        }

        /// <summary>
        /// Returns the connector with the lower Fits, and ConB on a tie.
        /// </summary>
        public WallToolConnector MinCon(WallToolConnector con)
        {
            if (this.ConA.Fits(con) < this.ConB.Fits(con))
            {
                return this.ConA;
            }
            return this.ConB;
        }

        public WallToolConnector MinCon(Vector3 normal)
        {
            if (this.ConA.Fits(normal) < this.ConB.Fits(normal))
            {
                return this.ConA;
            }
            return this.ConB;
        }

        public override string ToString()
        {
            return string.Format("[Part A={0} B={1} Len={2}]", new object[]
            {
                    this.ConA,
                    this.ConB,
                    Vector3.Distance(this.ConA.transform.position, this.ConB.transform.position)
            });
        }

        /// <summary>
        /// Rebinds the view to a spawned copy, so connector positions read later come from the
        /// placed object rather than the template.
        /// </summary>
        public void TakeOver(GameObject go)
        {
            this.GameObject = go;
            this.ConA = this.GameObject.EnumComponentsDeep<WallToolConnector>().First();
            this.ConB = this.GameObject.EnumComponentsDeep<WallToolConnector>().Last();
        }
    }

    /// <summary>
    /// Needs a non-empty Parts list and a path with at least two points: Average, First and
    /// Skip(1).First throw on empty sequences, as does the final First when no candidate passes the
    /// Fit filter.
    /// </summary>
    public void Refresh()
    {
        // In play mode Destroy is deferred, so the children stay in place while the loop runs. In
        // the editor DestroyImmediate removes them at once, so they are copied into a list first.
        if (Application.isPlaying)
        {
            foreach (Transform transform in this.transform)
            {
                UnityEngine.Object.Destroy(transform.gameObject);
            }
        }
        else
        {
            foreach (GameObject gameObject in base.gameObject.EnumChilds().ToList<GameObject>())
            {
                UnityEngine.Object.DestroyImmediate(gameObject);
            }
        }
        WallTool.Part[] source = (from it in this.Parts
                                  select new WallTool.Part
                                  {
                                      GameObject = it,
                                      ConA = it.EnumComponentsDeep<WallToolConnector>().First(),
                                      ConB = it.EnumComponentsDeep<WallToolConnector>().Last()
                                  }).ToArray<WallTool.Part>();
        // OrderBy is stable, so among equal scores the order left by Shuffle decides which part
        // wins.
        source.Shuffle<WallTool.Part>();
        float num = source.Average((WallTool.Part it) => it.Len());
        // A fifth of the average part length, passed as the second argument to NearestPointOnLine;
        // an average length of 2 gives 0.4.
        float delta = num / 5f;
        PathTool path = base.GetComponent<PathTool>();
        // Path points are 2D and SwizzleX0Y lifts them into 3D; the first two points give the
        // start direction.
        Vector3 pointA = path.Points.First<Vector2>().SwizzleX0Y();
        Vector3 to = path.Points.Skip(1).First<Vector2>().SwizzleX0Y();
        Vector3 startDir = (to - pointA).normalized;
        Vector3 pointB = path.Points.Last<Vector2>().SwizzleX0Y();
        // Lowest MinDirFit wins: a part lying along startDir with a connector facing back against
        // it.
        WallTool.Part part = (from it in source
                              orderby it.MinDirFit(startDir)
                              select it).First<WallTool.Part>();
        GameObject gameObject2 = this.Spawn(part.GameObject);
        part.TakeOver(gameObject2);
        // The connector facing most against startDir is placed on pointA; the other one becomes
        // the open end where the next part attaches.
        WallToolConnector wallToolConnector = part.MinCon(startDir);
        WallToolConnector con = part.OtherCon(wallToolConnector);
        gameObject2.transform.SetParent(base.transform);
        gameObject2.ResetTransformLocal();
        // Moves the copy by the gap, measured in this object's local space, between the chosen
        // connector and pointA.
        gameObject2.transform.Translate(pointA - wallToolConnector.OtherLocalPos(base.transform));
        WallToolConnector wallToolConnector2 = con;
        for (int i = 0; i < this.Limit; i++)
        {
            source.Shuffle<WallTool.Part>();
            // Only parts with a connector fitting the open end below Fit are candidates, and the
            // lowest score wins.
            WallTool.Part part2 = (from it in source
                                   where it.MinFit(wallToolConnector2) < this.Fit
                                   select it).ToList<WallTool.Part>().OrderBy(delegate (WallTool.Part it)
                                   {
                                       // s is the candidate's connector that would join the open
                                       // end, and wallToolConnector3 is its far end. b is where
                                       // that far end would land, found by adding the template's
                                       // connector offset to the open end position a.
                                       WallToolConnector s = it.MinCon(wallToolConnector2);
                                       WallToolConnector wallToolConnector3 = it.OtherCon(s);
                                       Vector3 a = wallToolConnector2.OtherLocalPos(base.transform);
                                       Vector3 b = a + (wallToolConnector3.OtherLocalPos(base.transform) - s.OtherLocalPos(base.transform));
                                       // The nearest path points to both ends give the local path
                                       // direction the part should follow.
                                       Vector3 p = path.NearestPointOnLine(a, delta);
                                       Vector3 p2 = path.NearestPointOnLine(b, delta);
                                       Vector3 normalized = (p2 - p).normalized;
                                       float num2 = it.MinDirFit(normalized);
                                       float num3 = (p2 - b).magnitude.MapIntoRange(0f, this.DistThreshold, 0f, 1f);
                                       float num4 = 0f;
                                       if (this.IsRespectingConnectionTypes && !s.IsConnectable(wallToolConnector2))
                                       {
                                           num4 += 10000f;
                                       }
                                       // Example: distance score 0.2, direction score 0.6 and
                                       // DistanceDirFactor 0.5 give 0.4. A failed connection check
                                       // makes it 10000.4, which ranks it behind connectable
                                       // candidates with ordinary scores.
                                       return Mathf.Lerp(num3, num2, this.DistanceDirFactor) + num4;
                                   }).First<WallTool.Part>();
            GameObject gameObject3 = this.Spawn(part2.GameObject);
            // Suffixing the loop index gives each copy a distinct name.
            gameObject3.name = part2.GameObject.name + "_" + i;
            part2.TakeOver(gameObject3);
            gameObject3.transform.SetParent(base.transform);
            gameObject3.ResetTransformLocal();
            // Joins the copy by its connector that best fits the open end; the copy's other
            // connector then becomes the new open end.
            WallToolConnector wallToolConnector4 = part2.MinCon(wallToolConnector2);
            gameObject3.transform.Translate(wallToolConnector2.OtherLocalPos(base.transform) - wallToolConnector4.OtherLocalPos(base.transform));
            part = part2;
            wallToolConnector2 = part.OtherCon(wallToolConnector4);
            // Success stop: the open end is within GoalThreshold of the last path point.
            if (Vector3.Distance(pointB, wallToolConnector2.OtherLocalPos(base.transform)) < this.GoalThreshold)
            {
                break;
            }
            // Failure stop: the open end has drifted more than FailThreshold from the path, and
            // the part just placed is kept.
            if (Vector3.Distance(path.NearestPointOnLine(wallToolConnector2.OtherLocalPos(base.transform), delta), wallToolConnector2.OtherLocalPos(base.transform)) > this.FailThreshold)
            {
                break;
            }
        }
    }
}
