/*
 * Turns one 512 by 512, 1-bit picture into the features used for matching. The image-only
 * constructor copies the picture to 24-bit colour and whitens a disc of radius 16 at the centre.
 * It then records every remaining non-white pixel and counts them per 8 by 8 block in
 * scale8IntTable. CalculateRects finds the blobs, and CreateAllShadows, which needs blobMap, picks
 * one angle per distinct blob radius, draws a rotated 64 by 64 block bitmap for each and appends
 * rays, angles and shadows in radius order. The other constructor rebuilds those lists from stored
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using ALRELIA.GP.GPMATCH.Imaging;
using ALRELIA.GP.GPMATCH.Imaging.Filters;

namespace ALRELIA.GP.GPMATCH.GPMATCH
{
    public class SourceItem
    {
        public BlobMap blobMap;
        public int AvgNbBlocks8 = 0;
        private bool insufficientSpots = false;
        public int LGpointsCount;
        /// <summary>
        /// Holds one coordinate pair per pixel, so a whole 512 by 512 picture fits. Only the first
        /// LGpointsCount rows are valid.
        /// </summary>
        public int[,] LGpoints = new int[512 * 512,2];
        /// <summary>
        /// Maps a block key (row times 64 plus column of an 8 by 8 block) to the number of recorded
        /// pixels in that block.
        /// </summary>
        public Hashtable scale8IntTable = new Hashtable();
        public int NbNeurons = 0;
        public float rotation = 0;
        public Bitmap Image;
        public Bitmap filteredBmp;
        public Bitmap tmpBmp;
        /// <summary>
        /// A copy of filteredBmp taken before interpolation in CreateAllShadows. CreateShadows
        /// reads it, so it must run after that copy.
        /// </summary>
        private Bitmap orgfilteredBmp;

        /// <summary>
        /// The three lists run in parallel: entries at the same index belong to the same ray.
        /// </summary>
        public List<Shadow> shadowsList = new List<Shadow>();
        public List<byte> raysList = new List<byte>();
        public List<double> anglesList = new List<double>();

        public SourceItem(Bitmap sourceImage, int nbNeurons, byte[] distinctRays, byte[] distinctShadows, int nbBlocks8, byte[] distinctAngles)
        {
            // Both constructors accept only 512 by 512 pictures at 1 bit per pixel; anything else
            // throws before any work is done.
            bool imgOK = (sourceImage.Height == 512) && (sourceImage.Width == 512) && (sourceImage.PixelFormat == PixelFormat.Format1bppIndexed);
            if (!imgOK)
                throw new Exception("Invalid Image attributes. Must be 512 x 512 1bpp");

            Image = sourceImage;
            filteredBmp = new Bitmap(sourceImage.Width, sourceImage.Height, PixelFormat.Format24bppRgb);
            Graphics graphics = Graphics.FromImage(filteredBmp);
            // Drawing onto a 24-bit bitmap gives every pixel three bytes, the layout that
            // FillLGPoints24 and CreateShadows read.
            graphics.DrawImage(sourceImage, 0, 0);
            graphics.Dispose();

            NbNeurons = nbNeurons;

            this.raysList = new List<byte>();
            this.raysList.AddRange(distinctRays);

            this.shadowsList = new List<Shadow>();
            // distinctShadows must hold 512 bytes per ray, read as 64 words; a shorter array makes
            // BitConverter throw.
            for (int j = 0, disShadow = 0; j < distinctRays.Length; j++, disShadow += (8 * 64))
            {
                Shadow shadow = new Shadow();
                for (int i = 0; i < 64; i++)
                    shadow.bits[i] = (UInt64)BitConverter.ToInt64(distinctShadows, disShadow + (i * 8));

                this.shadowsList.Add(shadow);
            }

            AvgNbBlocks8 = nbBlocks8;

            this.anglesList = new List<double>();
            // distinctAngles must hold 8 bytes per ray, one double each. This constructor leaves
            // LGpoints unfilled, scale8IntTable empty and blobMap null.
            for (int j = 0, disAng = 0; j < distinctRays.Length; j++, disAng += (8))
            {
                this.anglesList.Add(BitConverter.ToDouble(distinctAngles, disAng));
            }
        }

        public SourceItem(Bitmap sourceImage)
        {
            bool imgOK = (sourceImage.Height == 512) && (sourceImage.Width == 512) && (sourceImage.PixelFormat == PixelFormat.Format1bppIndexed);
            if (!imgOK)
                throw new Exception("Invalid Image attributes. Must be 512 x 512 1bpp");

            Image = sourceImage;
            filteredBmp = new Bitmap(sourceImage.Width, sourceImage.Height, PixelFormat.Format24bppRgb);
            Graphics graphics = Graphics.FromImage(filteredBmp);
            graphics.DrawImage(sourceImage, 0, 0);
            graphics.Dispose();

            BitmapData sourceData = filteredBmp.LockBits(new Rectangle(0, 0, filteredBmp.Width, filteredBmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            // Locked read-write because FillLGPoints24 also paints the centre disc white in the
            // bitmap itself.
            LGpointsCount = FillLGPoints24(sourceData, LGpoints);
            filteredBmp.UnlockBits(sourceData);

            RefillIntTable();
        }

        public bool getInsufficientSpots()
        {
            return this.insufficientSpots;
        }

        /// <summary>
        /// Set by CreateShadows when too few blocks are found; nothing in this class sets it back
        /// to false.
        /// </summary>
        public void setInsufficientSpots(bool val)
        {
            this.insufficientSpots = val;
        }

        public void ReCalculateIntTable()
        {
            // Points are refilled first because the table is built from them; call this after
            // filteredBmp has changed.
            RefillPoints();
            RefillIntTable();
        }

        private void RefillPoints()
        {
            BitmapData sourceData = filteredBmp.LockBits(new Rectangle(0, 0, filteredBmp.Width, filteredBmp.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            LGpointsCount = FillLGPoints24(sourceData, LGpoints);
            filteredBmp.UnlockBits(sourceData);
        }

        private void RefillIntTable()
        {
            // Cleared first so a rebuild does not add to the old counts.
            scale8IntTable.Clear();
            for (int i = 0, l = LGpointsCount; i < l; i++)
            {
                FillIntTable(LGpoints[i, 0], LGpoints[i, 1], 8);
            }
        }

        private unsafe int FillLGPoints24(BitmapData sourceData, int [,] LGpoints)
        {
            byte* pPixel = (byte*)sourceData.Scan0.ToPointer();

            int nWidth = 512;
            int nHeight = 512;

            int count = 0;
            // Rows are walked without the stride: 512 pixels of 3 bytes make 1536 bytes, already a
            // multiple of 4. The rows therefore carry no padding, and the pointer just advances.
            for (int y = 0; y < nHeight; ++y)
            {
                for (int x = 0; x < nWidth; ++x)
                {
                    // The distance from the centre is truncated: (256, 270) gives 14 and is
                    // whitened, while (256, 272) gives 16 and is kept if not pure white.
                    int Distance = (int)Math.Sqrt(((x - 256) * (x - 256) + (y - 256) * (y - 256)));
                    if (Distance < 16)
                    {
                        //white bit 
                        pPixel[0] = pPixel[1] = pPixel[2] = 255;
                    }
                    else
                    {
                        //black bit
                        if (!(pPixel[0] == 255 && pPixel[1] == 255 && pPixel[2] == 255))
                        {
                            LGpoints[count, 0] = x;
                            LGpoints[count, 1] = y;
                            count++;
                        }
                    }
                    pPixel += 3;
                }
            }
            return count;
        }

        public void RotateAbs_NoRefill(float angle, Color newColor)
        {
            this.rotation = angle;

            // Subtracts 360 only once, so 370 becomes 10 but 800 becomes 440. Negative angles stay
            // as given.
            this.rotation = rotation > 360 ? rotation - 360 : rotation;

            // The rotated copy is built from the untouched Image and lands in tmpBmp; filteredBmp
            // and the block table are left as they were.
            RotateNearestNeighbor filter = new RotateNearestNeighbor(this.rotation, true);
            filter.FillColor = Color.White;
            filter.NewColor = newColor;

            // apply the filter
            tmpBmp = filter.Apply(Image);
        }

        private void FillIntTable(int x, int y, int scale)
        {
            int xx = x / scale;
            int yy = y / scale;
            // (100, 20) at scale 8 gives column 12, row 2 and key 2 * 64 + 12 = 140.
            int key = yy * (512 / scale) + xx;

            if (scale8IntTable.ContainsKey(key))
            {
                int count = (int)scale8IntTable[key];
                scale8IntTable[key] = count + 1;
            }
            else
            {
                scale8IntTable.Add(key, 1);
            }
        }

        public void CalculateRects()
        {
            blobMap = new BlobMap(this.filteredBmp);
            blobMap.Apply();

            NbNeurons = blobMap.blobs.Length;
        }

        private unsafe void CreateShadows(List<double> angles, ref List<Shadow> shadowsList)
        {
            BitmapData srcShadowData = filteredBmp.LockBits(new Rectangle(0, 0, filteredBmp.Width, filteredBmp.Height), ImageLockMode.ReadOnly, (filteredBmp.PixelFormat != PixelFormat.Format8bppIndexed) ? PixelFormat.Format24bppRgb : PixelFormat.Format8bppIndexed);
            byte* pPixel = (byte*)srcShadowData.Scan0.ToPointer();

            int nWidth = srcShadowData.Width;
            int nHeight = srcShadowData.Height;
            double nChordNorm = (double)nWidth / 2;
            double nCentreNorm = (double)nHeight / 2;

            int nWidthAbs = 512;
            int nHeightAbs = 512;
            double nChordNormAbs = (double)nWidthAbs / 2;
            double nCentreNormAbs = (double)nHeightAbs / 2;

            int dstAbsRingPitch = srcShadowData.Stride;//scanline data
            int sum = 0;
            List<int> idList = new List<int>();

            BitmapData rootAbsData = orgfilteredBmp.LockBits(new Rectangle(0, 0, orgfilteredBmp.Width, orgfilteredBmp.Height), ImageLockMode.ReadOnly, (orgfilteredBmp.PixelFormat != PixelFormat.Format8bppIndexed) ? PixelFormat.Format24bppRgb : PixelFormat.Format8bppIndexed);
            byte* pAbsPixel = (byte*)rootAbsData.Scan0.ToPointer();

            // Angles are in radians. For each angle, every cell of the 512 by 512 grid is mapped
            // back into the source by rotating it about the centre.
            foreach (double angle in angles)
            {

                idList.Clear();

                double newAngle = -angle;
                double co = Math.Cos(newAngle);//angle is in Radian
                double si = Math.Sin(newAngle);
                double startX = (-nCentreNormAbs);

                Shadow shadow = new Shadow();

                for (int i = 0; i < nHeightAbs; i++)
                {
                    double xCounter = (-nChordNormAbs);
                    for (int j = 0; j < nWidthAbs; j++)
                    {

                        // xCounter is the column offset from the centre and startX the row offset,
                        // both running from -256 to 255. At angle 0 this gives xSrc = j and ySrc =
                        // i, so the shadow is the picture itself.
                        int xSrc = (int)(co * xCounter + si * startX + nChordNorm);
                        int ySrc = (int)(-si * xCounter + co * startX + nCentreNorm);
                        //Boundary Check
                        if (xSrc >= 0 && ySrc >= 0 && xSrc < nWidth && ySrc < nHeight)
                        {
                            byte* pPixelSrc = (pPixel + ySrc * dstAbsRingPitch + xSrc * 3);
                            byte* pPixelDst = (pAbsPixel + ySrc * dstAbsRingPitch + xSrc * 3);
                            // A black source pixel sets the bit of its 8 by 8 block; row 20,
                            // column 100 sets bit (20 / 8) * 64 + 100 / 8 = 140.
                            if (pPixelSrc[2] == 0 && pPixelSrc[1] == 0 && pPixelSrc[0] == 0)
                            {
                                int blockIndex = (i / 8) * 64 + j / 8;
                                Helper.SetBit64(blockIndex, shadow.bits);
                                // A zero red byte at the same position in the earlier copy counts
                                // that block once per angle toward the average below.
                                if (pPixelDst[2] == 0)
                                {
                                    if (!idList.Contains(blockIndex))
                                        idList.Add(blockIndex);
                                }
                            }
                        }
                        xCounter++;
                    }
                    startX += 1;
                }
                shadowsList.Add(shadow);
                sum += idList.Count;
            }
            filteredBmp.UnlockBits(srcShadowData);
            orgfilteredBmp.UnlockBits(rootAbsData);

            // Rounded average of blocks per angle, e.g. 101 blocks over 3 angles gives 34. Empty
            // angles divides by zero.
            AvgNbBlocks8 = (sum + angles.Count / 2) / angles.Count;

            // An average below 35 blocks flags the item as having too few spots; CreateAllShadows
            // still returns the average.
            if (AvgNbBlocks8 < 35)
                setInsufficientSpots(true);
        }

        /// <summary>
        /// Creates the shadows of the distinct blob rays, after interpolating the image the given number of times
        /// </summary>
        /// <param name="interpolateLevel">interpolate level</param>
        /// <returns>AvgNbBlocks8</returns>
        public int CreateAllShadows(int interpolateLevel)
        {
            List<Shadow> tmpShadowsList = new List<Shadow>();
            List<byte> tmpRaysList = new List<byte>();
            List<double> tmpAnglesList = new List<double>();

            foreach (GPBlob gp in blobMap.blobs)
            {
                // Only the first blob with each radius adds an angle. The angle is the negated
                // atan2 from the bitmap origin to Rect's centre column and to Rect.Y minus half
                // its height.
                byte r = (byte)gp.Radius_normalized4;
                if (!tmpRaysList.Contains(r))
                {
                    int xx = gp.Rect.X + (gp.Rect.Width / 2);
                    int yy = gp.Rect.Y - (gp.Rect.Height / 2);
                    tmpAnglesList.Add(-Math.Atan2(yy, xx));
                    tmpRaysList.Add(r);
                }
            }
            //make a copy            
            orgfilteredBmp = new Bitmap(filteredBmp);
            //interpolate more
            for (int i = 0; i < interpolateLevel; i++)
            {
                // Each pass replaces filteredBmp and disposes the old one; level 0, as
                // Helper.Compare uses, skips interpolation.
                Bitmap interpolatedBmp = Interpolate.DoInterpolate(filteredBmp, 4);
                filteredBmp.Dispose();
                filteredBmp = interpolatedBmp;
            }
            try
            {
                CreateShadows(tmpAnglesList, ref tmpShadowsList);
            }
            catch (Exception)
            {
                // Passed on to the caller, so that no item goes on without its shadows; a picture
                // with no spots fails here, since its average divides by zero.
                throw;
            }

            // Pairs of original index and radius are sorted by radius, and since the radii are
            // distinct the order is fixed. Radii 12, 5, 9 are appended in the order 5, 9, 12.
            byte[][] array = new byte[tmpRaysList.Count][];
            for (byte i = 0; i < tmpRaysList.Count; i++)
            {
                array[i] = new byte[2];
                array[i][0] = i;
                array[i][1] = tmpRaysList[i];
            }
            Array.Sort(array, new RayComparer());
            for (byte i = 0; i < tmpRaysList.Count; i++)
            {
                // Entries are added to whatever the lists already hold, so a second call appends
                // another set.
                this.anglesList.Add(tmpAnglesList[array[i][0]]);
                this.raysList.Add(tmpRaysList[array[i][0]]);
                this.shadowsList.Add(tmpShadowsList[array[i][0]]);
            }

            return AvgNbBlocks8;
        }

        public Point[] getBlobsLocations()
        {
            // Needs CalculateRects first, since blobMap is null until then.
            Point[] results = new Point[blobMap.blobs.Length];
            for (int i = 0; i < blobMap.blobs.Length; i++)
                results[i] = blobMap.blobs[i].Location;
            return results;
        }
    }

    /// <summary>
    /// Orders [index, radius] pairs by radius; an array compared with itself gives 0.
    /// </summary>
    internal sealed class RayComparer : IComparer<byte[]>
    {
        public int Compare(byte[] x, byte[] y)
        {
            if (x == y)
            {
                return 0;
            }
            return x[1].CompareTo(y[1]);
        }
    }
}
