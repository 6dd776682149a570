namespace Brimerel.MIP.Reader.Domain
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Highest dispenser tip position; positions count 1 to this value from the top.
        /// </summary>
        public const int MaxDispenserTipPosition = 5;

        /// <summary>
        /// A dispenser tip position as the ascent shown for instruments that count it from the
        /// bottom: position 1 (top) is ascent MaxDispenserTipPosition.
        /// </summary>
        public static int ConvertDispenserTipPositionToAscent(int position)
        {
            return MaxDispenserTipPosition + 1 - position;
        }
    }
}
