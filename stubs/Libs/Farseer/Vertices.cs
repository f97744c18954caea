// Stand-in for Farseer Physics' Vertices (namespace FarseerPhysics.Common): a polygon as a list
// of XNA Vector2 corners. Only the members the client and the Farseer stand-in use.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common
{
    public class Vertices : List<Vector2>
    {
        public Vertices()
        {
        }

        public Vertices(IEnumerable<Vector2> vertices) : base(vertices)
        {
        }

        /// <summary>
        /// The shoelace area: positive when the corners run counter-clockwise (x right, y up).
        /// </summary>
        public float GetSignedArea()
        {
            double area = 0;
            for (int i = 0; i < Count; i++)
            {
                var a = this[i];
                var b = this[(i + 1) % Count];
                area += (double)a.X * b.Y - (double)b.X * a.Y;
            }
            return (float)(area / 2);
        }
    }
}
