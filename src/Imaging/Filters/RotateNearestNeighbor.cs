using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace ALRELIA.GP.GPMATCH.Imaging.Filters
{
    /// <summary>
    /// Turns a 1bpp picture about its centre, counter-clockwise on screen for a positive angle in
    /// degrees, into a new 24bpp picture of the same size. Each pixel takes its nearest source
    /// pixel: black ones are painted NewColor, white ones white, and pixels from outside the
    /// source FillColor.
    /// </summary>
    public class RotateNearestNeighbor
    {
        public Color FillColor = Color.White;
        public Color NewColor = Color.Black;
        private double angle;

        public RotateNearestNeighbor(double angle, bool keepSize)
        {
            if (!keepSize)
                throw new NotSupportedException("Only rotation that keeps the size is supported");
            this.angle = angle;
        }

        public unsafe Bitmap Apply(Bitmap image)
        {
            int nWidth = image.Width;
            int nHeight = image.Height;
            Color[] entries = image.Palette.Entries;
            bool[] black = new bool[entries.Length];
            for (int i = 0; i < entries.Length; i++)
                black[i] = entries[i].GetBrightness() < 0.5;

            Bitmap result = new Bitmap(nWidth, nHeight, PixelFormat.Format24bppRgb);
            BitmapData srcData = image.LockBits(new Rectangle(0, 0, nWidth, nHeight), ImageLockMode.ReadOnly, PixelFormat.Format1bppIndexed);
            BitmapData dstData = result.LockBits(new Rectangle(0, 0, nWidth, nHeight), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            byte* pSrc = (byte*)srcData.Scan0.ToPointer();

            // Each destination pixel is mapped back to its source pixel by the opposite turn; on
            // screen, with y pointing down, a counter-clockwise turn by angle is that rotation.
            double radians = angle * Math.PI / 180;
            double co = Math.Cos(radians);
            double si = Math.Sin(radians);
            int cx = nWidth / 2;
            int cy = nHeight / 2;
            for (int y = 0; y < nHeight; y++)
            {
                byte* pDst = (byte*)dstData.Scan0.ToPointer() + y * dstData.Stride;
                for (int x = 0; x < nWidth; x++, pDst += 3)
                {
                    int xSrc = cx + (int)Math.Floor(co * (x - cx) - si * (y - cy) + 0.5);
                    int ySrc = cy + (int)Math.Floor(si * (x - cx) + co * (y - cy) + 0.5);
                    Color color = FillColor;
                    if (xSrc >= 0 && ySrc >= 0 && xSrc < nWidth && ySrc < nHeight)
                    {
                        int index = (pSrc[ySrc * srcData.Stride + (xSrc >> 3)] >> (7 - (xSrc & 7))) & 1;
                        color = black[index] ? NewColor : Color.White;
                    }
                    pDst[0] = color.B;
                    pDst[1] = color.G;
                    pDst[2] = color.R;
                }
            }
            image.UnlockBits(srcData);
            result.UnlockBits(dstData);
            return result;
        }
    }
}
