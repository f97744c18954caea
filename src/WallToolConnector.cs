/*
 * Marks one end of a wall part with a facing Normal and type flags, which WallTool uses to match
 * and align parts. Fits scores how opposite two normals are, IsConnectable checks type
 * compatibility both ways, and OtherLocalPos gives the connector's position in another transform's
 * space.
 */
using System;
using UnityEngine;

public class WallToolConnector : MonoBehaviour
{
    /// <summary>
    /// Bit flags, so Type and ConnectableTypes can each combine several letters.
    /// </summary>
    [Flags]
    public enum TypeEnum
    {
        A = 1,
        B = 2,
        C = 4,
        D = 8,
        E = 16,
        F = 32,
        G = 64,
        H = 128,
    }

    public TypeEnum Type;

    public TypeEnum ConnectableTypes;

    public Vector3 Normal;

    /// <summary>
    /// The getter returns the point one unit along Normal; the setter stores the normalized
    /// direction from this connector to value.
    /// </summary>
    public Vector3 DirectionPoint
    {
        get
        {
            return base.transform.position + this.Normal * 1f;
        }
        set
        {
            this.Normal = (value - base.transform.position).normalized;
        }
    }

    /// <summary>
    /// Each side's Type bits must all be in the other side's ConnectableTypes. Type A against A|B
    /// (1 &amp; 3 = 1) passes, while Type A|C (5 &amp; 3 = 1, not 5) fails; a Type of 0 passes its
    /// half for any partner.
    /// </summary>
    public bool IsConnectable(WallToolConnector other)
    {
        return (this.Type & other.ConnectableTypes) == this.Type && (other.Type & this.ConnectableTypes) == other.Type;
    }

    /// <summary>
    /// Lower means a better fit: opposite unit normals give 0, equal ones give 2.
    /// </summary>
    public float Fits(WallToolConnector other)
    {
        return (other.Normal + this.Normal).magnitude;
    }

    public float Fits(Vector3 normal)
    {
        return (normal + this.Normal).magnitude;
    }

    /// <summary>
    /// This connector's world position expressed in otherLocal's local space.
    /// </summary>
    public Vector3 OtherLocalPos(Transform otherLocal)
    {
        return otherLocal.InverseTransformPoint(this.transform.position);
    }

    public override string ToString()
    {
        return string.Format("[WallToolConnector: Normal={0} LocalPos={1}]", this.Normal, base.transform.localPosition);
    }
}
