// Part of the engine stand-in: Sprite (a rectangle of a texture with a pivot) and Font (a named asset).
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        /// <summary>The sprite's rectangle in the texture, in pixels.</summary>
        public Rect rect { get; private set; }

        /// <summary>The pivot in pixels from the rectangle's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }

        /// <summary><paramref name="pivot"/> is relative to the rectangle (0..1), as in the engine.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height)
            };
        }
    }

    public class Font : Object
    {
    }
}
