namespace TalGame.EventManagement
{
    /// <summary>
    /// Fixed-point numbers as the server sends compact positions: an integer whose lowest
    /// fractionBits bits are the fraction.
    /// </summary>
    public static class FloatFixed
    {
        /// <summary>
        /// The number a fixed-point value stands for, e.g. 40 with 4 fraction bits is 2.5 (40 / 16)
        /// and -8 is -0.5.
        /// </summary>
        public static float ToFloat(int value, int fractionBits)
        {
            return value / (float)(1 << fractionBits);
        }
    }
}
