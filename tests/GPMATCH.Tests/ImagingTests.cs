using System;
using System.Drawing;
using System.Drawing.Imaging;
using ALRELIA.GP.GPMATCH.GPMATCH;
using ALRELIA.GP.GPMATCH.Imaging;
using ALRELIA.GP.GPMATCH.Imaging.Filters;
using Xunit;

namespace ALRELIA.GP.GPMATCH.Tests
{
    public class ImagingTests
    {
        [Fact]
        public void CalculateRectsCountsTheSpotsButNotTheCentreMark()
        {
            SourceItem item = new SourceItem(Pictures.Bitmap(356, 156, 6, 100, 300, 10, 400, 420, 8, 256, 256, 5));
            item.CalculateRects();

            Assert.Equal(3, item.NbNeurons);
            GPBlob blob = Array.Find(item.blobMap.blobs, b => b.Location == new Point(356, 156));
            Assert.Equal(new Rectangle(94, 106, 13, 13), blob.Rect);
            Assert.Equal(35, blob.Radius_normalized4);
        }

        [Fact]
        public void DoInterpolateGrowsAPixelToItsFourNeighbours()
        {
            Bitmap bmp = new Bitmap(512, 512, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(bmp))
                g.Clear(Color.White);
            bmp.SetPixel(100, 50, Color.Black);

            Bitmap grown = Interpolate.DoInterpolate(bmp, 4);

            foreach (Point p in new[] { new Point(100, 50), new Point(99, 50), new Point(101, 50), new Point(100, 49), new Point(100, 51) })
                Assert.Equal(Color.Black.ToArgb(), grown.GetPixel(p.X, p.Y).ToArgb());
            foreach (Point p in new[] { new Point(99, 49), new Point(101, 51), new Point(102, 50) })
                Assert.Equal(Color.White.ToArgb(), grown.GetPixel(p.X, p.Y).ToArgb());
        }

        [Fact]
        public void RotateNearestNeighborTurnsCounterClockwise()
        {
            RotateNearestNeighbor filter = new RotateNearestNeighbor(90, true);
            filter.FillColor = Color.Blue;
            filter.NewColor = Color.Red;
            Bitmap turned = filter.Apply(Pictures.Bitmap(300, 250, 0));

            Assert.Equal(PixelFormat.Format24bppRgb, turned.PixelFormat);
            Assert.Equal(Color.Red.ToArgb(), turned.GetPixel(250, 212).ToArgb());
            Assert.Equal(Color.White.ToArgb(), turned.GetPixel(300, 250).ToArgb());

            filter = new RotateNearestNeighbor(30, true);
            filter.FillColor = Color.Blue;
            Assert.Equal(Color.Blue.ToArgb(), filter.Apply(Pictures.Bitmap()).GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void CompareRoundsTheRatioAndThrowsOnNoBlocks()
        {
            SourceItem src = new SourceItem(Pictures.Bitmap());
            SourceItem dest = new SourceItem(Pictures.Bitmap());
            dest.shadowsList.Add(new Shadow());
            src.scale8IntTable[1] = 1;
            src.scale8IntTable[2] = 1;
            dest.scale8IntTable[1] = 1;
            dest.scale8IntTable[2] = 1;
            src.AvgNbBlocks8 = 3;
            dest.AvgNbBlocks8 = 30;

            ComparisonResult result = Helper.Compare(src, dest);
            Assert.Equal(67, result.Ratio_src);
            Assert.Equal(7, result.Ratio_dest);
            Assert.Equal(67, result.Match_Ratio);

            dest.AvgNbBlocks8 = 0;
            Assert.Throws<DivideByZeroException>(() => Helper.Compare(src, dest));
        }
    }
}
