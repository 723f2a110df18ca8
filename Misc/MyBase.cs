namespace Misc
{
    /// <summary>
    /// The "no value" marker for int data and small bit helpers.
    /// </summary>
    public static class MyBase
    {
        /// <summary>
        /// Marks a cell, bound or average that has no value; charts draw it as a gap.
        /// </summary>
        public const int NULL_VALUE = 99999998;

        public static bool ISVALIDATA(this int v)
        {
            return v != NULL_VALUE;
        }

        public static uint BIT(int n)
        {
            return 1u << n;
        }

        /// <summary>
        /// Whether bit number bit (0-based) of value is set.
        /// </summary>
        public static bool CHECKBIT(uint value, int bit)
        {
            return ((value >> bit) & 1) != 0;
        }

        public static void SIGNBIT(ref byte b, int bit)
        {
            b |= (byte)(1 << bit);
        }
    }
}
