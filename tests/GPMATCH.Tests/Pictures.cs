using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using Xunit;
using GPAction = ALRELIA.GP.GPMATCH.GPMATCH.Action;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ALRELIA.GP.GPMATCH.Tests
{
    /// <summary>
    /// Makes 512 x 512 1bpp BMP pictures, white with black discs given as x, y, radius, and reads
    /// Action's answers.
    /// </summary>
    static class Pictures
    {
        public static readonly int[] StoneA = { 120, 140, 14, 300, 90, 10, 400, 260, 18, 330, 400, 12, 150, 380, 16, 210, 250, 9, 256, 180, 11, 90, 300, 8 };
        public static readonly int[] StoneB = { 100, 100, 12, 420, 120, 15, 380, 380, 10, 130, 420, 18, 256, 330, 13, 200, 200, 9, 320, 230, 16, 60, 250, 11 };
        public static readonly int[] StoneC = { 140, 330, 15, 370, 150, 12, 300, 300, 17 };

        public static byte[] Bmp(params int[] discs)
        {
            byte[] bmp = new byte[62 + 64 * 512];
            byte[] header = { 0x42, 0x4D };
            Array.Copy(header, bmp, 2);
            int[] fields = { 2, bmp.Length, 10, 62, 14, 40, 18, 512, 22, 512, 34, 64 * 512, 38, 3780, 42, 3780, 46, 2 };
            for (int i = 0; i < fields.Length; i += 2)
                Array.Copy(BitConverter.GetBytes(fields[i + 1]), 0, bmp, fields[i], 4);
            bmp[26] = 1; // planes
            bmp[28] = 1; // bits per pixel
            bmp[58] = bmp[59] = bmp[60] = 255; // palette: 0 black, 1 white
            for (int i = 62; i < bmp.Length; i++)
                bmp[i] = 255;
            for (int d = 0; d < discs.Length; d += 3)
                for (int y = 0; y < 512; y++)
                    for (int x = 0; x < 512; x++)
                        if ((x - discs[d]) * (x - discs[d]) + (y - discs[d + 1]) * (y - discs[d + 1]) <= discs[d + 2] * discs[d + 2])
                            bmp[62 + (511 - y) * 64 + x / 8] &= (byte)~(0x80 >> (x % 8));
            return bmp;
        }

        /// <summary>
        /// The discs turned counter-clockwise on screen about the picture's centre.
        /// </summary>
        public static int[] Turned(int[] discs, double degrees)
        {
            double a = degrees * Math.PI / 180;
            int[] turned = (int[])discs.Clone();
            for (int d = 0; d < discs.Length; d += 3)
            {
                int dx = discs[d] - 256, dy = discs[d + 1] - 256;
                turned[d] = 256 + (int)Math.Round(dx * Math.Cos(a) + dy * Math.Sin(a));
                turned[d + 1] = 256 + (int)Math.Round(dy * Math.Cos(a) - dx * Math.Sin(a));
            }
            return turned;
        }

        public static Bitmap Bitmap(params int[] discs)
        {
            return (Bitmap)Image.FromStream(new MemoryStream(Bmp(discs)));
        }

        public static byte[] NotOneBit()
        {
            MemoryStream stream = new MemoryStream();
            new Bitmap(512, 512).Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
            return stream.ToArray();
        }

        /// <summary>
        /// Empties the store and the engine.
        /// </summary>
        public static void ClearStore()
        {
            GPAction.Shutdown();
            string folder = System.Configuration.ConfigurationManager.AppSettings["FendevoPath"];
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            GPAction.Initialize();
        }

        public static string Code(string answer)
        {
            return Answer(answer).SelectSingleNode("/request/status/errorCode").InnerText;
        }

        public static XmlDocument Answer(string answer)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(answer);
            return doc;
        }

        /// <summary>
        /// The stones of a search answer, best first, as id and match.
        /// </summary>
        public static List<KeyValuePair<string, int>> Stones(string answer)
        {
            Assert.Equal("0", Code(answer));
            List<KeyValuePair<string, int>> stones = new List<KeyValuePair<string, int>>();
            foreach (XmlElement stone in Answer(answer).SelectNodes("//Stone"))
                stones.Add(new KeyValuePair<string, int>(stone.GetAttribute("id"), int.Parse(stone.GetAttribute("match"))));
            return stones;
        }
    }
}
