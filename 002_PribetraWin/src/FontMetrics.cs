namespace Pribetra.Win
{
    /// <summary>
    /// Vertical measurements of one font, in pixels. Each fragment holds its own copy, so a
    /// caller may overwrite a copy's values (blank lines set their own height). Zero in
    /// baseLinePixels or ascentPixels means not measured yet.
    /// </summary>
    internal struct FontMetrics
    {
        /// <summary>
        /// Resolution at which the underline and strike-through values of point-sized fonts
        /// were measured. Drawing scales them by the surface's DPI divided by this.
        /// </summary>
        internal static float deviceDPIy;

        /// <summary>
        /// Distance from one line's top to the next, at the measuring surface's DPI.
        /// </summary>
        internal int lineSpacingPixels;
        /// <summary>
        /// Distance from the top of the text to its baseline, in whole pixels (rounded up, as
        /// hinted text is laid out).
        /// </summary>
        internal int baseLinePixels;
        /// <summary>
        /// The same distance unrounded, used to snap the baseline to a whole pixel and to raise
        /// or lower scripts.
        /// </summary>
        internal float ascentPixels;

        // Line positions are measured upward from the baseline (an underline is negative) and
        // are given at deviceDPIy for point-sized fonts, in pixels otherwise.
        internal float underlinePos;
        internal float underlineSize;
        internal float strikeThroughPos;
        internal float strikeThroughSize;

        // Size and offset of super- and subscripts made from this font.
        internal float superSizePX;
        internal float superOffset;
        internal float subSizePX;
        internal float subOffset;
    }
}
