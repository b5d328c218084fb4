using System.Drawing;

namespace ALRELIA.GP.GPMATCH.Imaging
{
    /// <summary>
    /// One spot. Rect is relative to the picture's centre with y pointing up (X = left - 256,
    /// Y = 256 - top); Location is the spot's centre in picture coordinates.
    /// </summary>
    public class GPBlob
    {
        public int Radius_normalized4;
        public Rectangle Rect;
        public Point Location;
    }

    /// <summary>
    /// A spot's radius and weight in the 3-byte layout of Helper.GetBytes.
    /// </summary>
    public struct GPBlob_Temp
    {
        public byte Radius_normalized4;
        public int Weight;
    }
}
