using Artemis.Interface;

namespace TalGameCommon.Data
{
    /// <summary>
    /// Makes a character follow the keyboard's direction (arrow or WASD keys) at Speed.
    /// </summary>
    public class ACKeyboardControlled : IComponent
    {
        /// <summary>
        /// Units per second.
        /// </summary>
        public float Speed = 5.0f;
    }
}
