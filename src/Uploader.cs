using System;
using System.Configuration;
using System.Drawing.Imaging;
using System.IO;

namespace ALRELIA.GP.GPMATCH.GPMATCH
{
    public class Uploader
    {
        /// <summary>
        /// Prepares the item, stores its signature (and with copyfile 1 its picture) in the
        /// FendevoPath folder, and puts it into the engine. Throws when the stone exists and
        /// overwrite is 0.
        /// </summary>
        public static void HotUploadOneFile(string stoneNumber, SourceItem srcItem, int overwrite, int copyfile, string shape)
        {
            if (overwrite == 0 && CoreManager.Contains(stoneNumber))
                throw new Exception("Stone " + stoneNumber + " already exists");

            byte shapevalue = Action.ShapeValue(shape);
            srcItem.CalculateRects();
            srcItem.CreateAllShadows(0);

            string fendevoFile = ConfigurationManager.AppSettings["FendevoPath"] + stoneNumber;
            if (copyfile == 1)
                srcItem.Image.Save(fendevoFile + ".bmp", ImageFormat.Bmp);

            using (BinaryWriter writer = new BinaryWriter(File.Create(fendevoFile + ".sig")))
            {
                writer.Write(shapevalue);
                writer.Write(srcItem.NbNeurons);
                writer.Write(srcItem.AvgNbBlocks8);
                writer.Write(srcItem.raysList.Count);
                writer.Write(srcItem.raysList.ToArray());
                writer.Write(Helper.GetBytes(srcItem.shadowsList.ToArray()));
                foreach (double angle in srcItem.anglesList)
                    writer.Write(angle);
            }
            CoreManager.Add(stoneNumber, shapevalue, srcItem);
        }
    }
}
