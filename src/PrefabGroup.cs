/*
 * Keeps, per prefab, a list of instance records (position, Euler rotation, scale) instead of live
 * objects, with positions stored in this object's local space. AddPrefabInstance converts world
 * positions into that space and groups records by prefab. Area converts them back to world space
 * to find their extent, and RemoveDuplicates drops records that share a position. The Instance
 * helpers convert between Transform values and records, and each one uses its own mix of local and
 * world values.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Small component to make it easier to find/group prefab instances.
/// </summary>
[ExecuteInEditMode]
public class PrefabGroup : MonoBehaviour
{
    /// <summary>
    /// Drawn as a magenta wire box when the object is selected; nothing else in this class reads
    /// it.
    /// </summary>
    public Bounds FitIntoBounds;

    /// <summary>
    /// One entry per prefab; AddPrefabInstance creates it with an empty Instances list.
    /// </summary>
    [Serializable]
    public class PrefabsInfo
    {
        public GameObject Prefab;
        public List<Instance> Instances;
    }

    /// <summary>
    /// Rotation holds Euler angles in degrees; Position is relative to the group when the record
    /// comes from AddPrefabInstance or FromGlobalInReferenceTo.
    /// </summary>
    [Serializable]
    public class Instance
    {
        public Vector3 Position;
        public Vector3 Rotation;
        public Vector3 Scale;

        /// <summary>
        /// Position goes through parent.TransformPoint and rotation is composed with
        /// parent.rotation, but Scale is copied unchanged, so the parent's scale affects only the
        /// position.
        /// </summary>
        public PrefabGroup.Instance TransformIntoWorldSpace(Transform parent)
        {
            return new PrefabGroup.Instance()
            {
                Position = parent.TransformPoint(this.Position),
                Rotation = (parent.rotation * Quaternion.Euler(Rotation)).eulerAngles,
                Scale = this.Scale
            };
        }

        /// <summary>
        /// Position becomes relative to prefabGroupTransform, while rotation and scale are taken
        /// from t's own local values rather than made relative to the group.
        /// </summary>
        public static PrefabGroup.Instance FromGlobalInReferenceTo(Transform prefabGroupTransform, Transform t)
        {
            return new PrefabGroup.Instance()
            {
                Position = prefabGroupTransform.InverseTransformPoint(t.position),
                Rotation = t.localRotation.eulerAngles,
                Scale = t.localScale
            };
        }

        /// <summary>
        /// Only the position is converted to world space; rotation and scale are copied as stored.
        /// </summary>
        public static PrefabGroup.Instance ToGlobal(Transform prefabGroupTransform, PrefabGroup.Instance i)
        {
            return new PrefabGroup.Instance()
            {
                Position = prefabGroupTransform.TransformPoint(i.Position),
                Rotation = i.Rotation,
                Scale = i.Scale,
            };
        }

        /// <summary>
        /// Copies t's local values as they are, with no reference to any group.
        /// </summary>
        public static PrefabGroup.Instance FromLocal(Transform t)
        {
            return new PrefabGroup.Instance()
            {
                Position = t.localPosition,
                Rotation = t.localRotation.eulerAngles,
                Scale = t.localScale
            };
        }

        /// <summary>
        /// Mixes spaces: world position and rotation, but local scale.
        /// </summary>
        public static implicit operator PrefabGroup.Instance(Transform t)
        {
            return new Instance()
            {
                Position = t.position,
                Rotation = t.rotation.eulerAngles,
                Scale = t.localScale
            };
        }
    }

    public List<PrefabsInfo> Prefabs;

    private PrefabGroupRenderSettings settings;

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireCube(FitIntoBounds.center, FitIntoBounds.size);
    }

    /// <summary>
    /// Compares positions only, and the distance must be at most float.Epsilon, so in practice the
    /// positions must be equal; differing rotation or scale does not matter.
    /// </summary>
    private bool IsDuplicate(Instance a, Instance b)
    {
        if (Vector3.Distance(a.Position, b.Position) <= float.Epsilon)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns how many records were removed. For each record a, later records in the same prefab's
    /// list at the same position are removed. Because j starts at i and a != b compares references,
    /// a record is never matched with itself, and the same object listed twice is kept. Removing at
    /// j and then decrementing j re-checks the record that moved into slot j. Lists of different
    /// prefabs are never compared with each other.
    /// </summary>
    public int RemoveDuplicates()
    {
        int num = 0;
        if (Prefabs != null)
        {
            foreach (PrefabGroup.PrefabsInfo current in Prefabs)
            {
                for (int i = 0; i < current.Instances.Count; i++)
                {
                    PrefabGroup.Instance a = current.Instances[i];
                    for (int j = i; j < current.Instances.Count; j++)
                    {
                        PrefabGroup.Instance b = current.Instances[j];
                        if (a != b && this.IsDuplicate(a, b))
                        {
                            current.Instances.RemoveAt(j);
                            num++;
                            j--;
                        }
                    }
                }
            }
        }
        return num;
    }

    /// <summary>
    /// Calculates the area that contains all instances
    /// Warning: This function is not very optimized and should not be called every frame
    /// </summary>
    public Bounds Area
    {
        get
        {
            // Returns default(Bounds), with zero center and size, when there are no records. The
            // first record seeds a one-unit box around its world position and later records only
            // enlarge it: records at world (0,0,0) and (4,0,0) give center (1.75,0,0) and size
            // (4.5,1,1).
            Bounds result = default(Bounds);
            bool flag = false;
            if (this.Prefabs != null)
            {
                foreach (PrefabGroup.PrefabsInfo current in this.Prefabs)
                {
                    if (current.Instances != null)
                    {
                        foreach (PrefabGroup.Instance current2 in current.Instances)
                        {
                            Vector3 position = current2.TransformIntoWorldSpace(base.transform).Position;
                            if (!flag)
                            {
                                result = new Bounds(position, Vector3.one);
                                flag = true;
                            }
                            else
                            {
                                result.Encapsulate(position);
                            }
                        }
                    }
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Ignores a null prefab. The stored position is made relative to this transform, while
    /// rotation and scale are stored as given. The record goes to the first entry whose Prefab
    /// matches, and that entry is created if none exists.
    /// </summary>
    public void AddPrefabInstance(GameObject prefab, Vector3 worldPos, Vector3 localScale, Vector3 localRotationEuler)
    {
        if (prefab == null)
        {
            return;
        }
        if (this.Prefabs == null)
        {
            this.Prefabs = new List<PrefabGroup.PrefabsInfo>();
        }
        if (!this.Prefabs.Any((PrefabGroup.PrefabsInfo it) => it.Prefab == prefab))
        {
            this.Prefabs.Add(new PrefabGroup.PrefabsInfo
            {
                Prefab = prefab,
                Instances = new List<PrefabGroup.Instance>()
            });
        }
        this.Prefabs.First((PrefabGroup.PrefabsInfo it) => it.Prefab == prefab).Instances.Add(new PrefabGroup.Instance
        {
            Position = base.transform.InverseTransformPoint(worldPos),
            Rotation = localRotationEuler,
            Scale = localScale
        });
    }

    public void AddPrefabInstance(GameObject prefab, GameObject instance)
    {
        if (prefab == null || instance == null)
        {
            return;
        }
        // Passes the instance's world Euler angles (transform.eulerAngles) as the rotation
        // argument.
        this.AddPrefabInstance(prefab, instance.transform.position, instance.transform.localScale, instance.transform.eulerAngles);
    }

    /// <summary>
    /// Maps points from child's local space into root's local space: child.localToWorldMatrix goes
    /// to world, then root.worldToLocalMatrix comes back.
    /// </summary>
    public static Matrix4x4 CalculateTransformation(Transform child, Transform root)
    {
        return root.worldToLocalMatrix * child.localToWorldMatrix;
    }
}
