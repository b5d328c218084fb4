using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace ALRELIA.GP.GPMATCH.Imaging
{
    /// <summary>
    /// Finds the spots of a 24bpp picture: the 8-connected groups of non-white pixels.
    /// </summary>
    public class BlobMap
    {
        public GPBlob[] blobs = new GPBlob[0];
        private Bitmap image;

        public BlobMap(Bitmap image)
        {
            this.image = image;
        }

        public unsafe void Apply()
        {
            int nWidth = image.Width;
            int nHeight = image.Height;
            bool[] spot = new bool[nWidth * nHeight];
            BitmapData sourceData = image.LockBits(new Rectangle(0, 0, nWidth, nHeight), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            for (int y = 0; y < nHeight; y++)
            {
                byte* pPixel = (byte*)sourceData.Scan0.ToPointer() + y * sourceData.Stride;
                for (int x = 0; x < nWidth; x++, pPixel += 3)
                    spot[y * nWidth + x] = !(pPixel[0] == 255 && pPixel[1] == 255 && pPixel[2] == 255);
            }
            image.UnlockBits(sourceData);

            List<GPBlob> found = new List<GPBlob>();
            Stack<int> pending = new Stack<int>();
            for (int start = 0; start < spot.Length; start++)
            {
                if (!spot[start])
                    continue;
                int left = nWidth, top = nHeight, right = -1, bottom = -1;
                spot[start] = false;
                pending.Push(start);
                while (pending.Count > 0)
                {
                    int p = pending.Pop();
                    int x = p % nWidth;
                    int y = p / nWidth;
                    left = Math.Min(left, x);
                    right = Math.Max(right, x);
                    top = Math.Min(top, y);
                    bottom = Math.Max(bottom, y);
                    for (int ny = Math.Max(y - 1, 0); ny <= Math.Min(y + 1, nHeight - 1); ny++)
                    {
                        for (int nx = Math.Max(x - 1, 0); nx <= Math.Min(x + 1, nWidth - 1); nx++)
                        {
                            if (spot[ny * nWidth + nx])
                            {
                                spot[ny * nWidth + nx] = false;
                                pending.Push(ny * nWidth + nx);
                            }
                        }
                    }
                }

                GPBlob blob = new GPBlob();
                int width = right - left + 1;
                int height = bottom - top + 1;
                blob.Rect = new Rectangle(left - nWidth / 2, nHeight / 2 - top, width, height);
                blob.Location = new Point(left + width / 2, top + height / 2);
                int dx = blob.Location.X - nWidth / 2;
                int dy = blob.Location.Y - nHeight / 2;
                blob.Radius_normalized4 = (int)(Math.Sqrt(dx * dx + dy * dy) / 4);
                found.Add(blob);
            }
            blobs = found.ToArray();
        }
    }
}
