// Part of the engine stand-in: Graphics, GL and Gizmos. Drawing calls draw nothing; Gizmos keeps
// its colour, GL its matrix stack depth, so state set reads back.
namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>
        /// None of the Blit overloads copies anything here, unlike Unity, which copies source into
        /// dest, through the material when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
        }

        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer)
        {
        }

        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
        {
        }
    }

    public static class GL
    {
        public const int QUADS = 7;

        static int matrixDepth;

        public static void PushMatrix()
        {
            ++matrixDepth;
        }

        public static void PopMatrix()
        {
            if (matrixDepth == 0) {
                Debug.LogError("Matrix stack empty");
                return;
            }
            --matrixDepth;
        }

        public static void LoadOrtho()
        {
        }

        public static void Begin(int mode)
        {
        }

        public static void End()
        {
        }

        public static void Vertex3(float x, float y, float z)
        {
        }

        public static void MultiTexCoord2(int unit, float x, float y)
        {
        }

        public static void IssuePluginEvent(int eventID)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }
}
