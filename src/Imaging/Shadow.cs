using System;

namespace ALRELIA.GP.GPMATCH.Imaging
{
    /// <summary>
    /// One bit for each 8 x 8 block of a 512 x 512 picture: 4096 bits, most significant first.
    /// </summary>
    public class Shadow
    {
        public UInt64[] bits = new UInt64[64];
    }
}
