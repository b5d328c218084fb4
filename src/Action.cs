/*
 * Exposes the matching engine as static calls that answer with XML strings. Initialize and
 * Shutdown bracket the engine's life through CoreManager. Search and SaveImage decode a picture
 * from bytes into a SourceItem and hand it to CoreManager or Uploader. GetImage turns a stone
 * number into a file under the FendevoPath folder. Each call wraps its outcome with
 * getResponseXML: code 0 on success, 11 when an exception is caught, and 21 for a stone number
 * that gives no usable file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Configuration;
using System.Xml;

namespace ALRELIA.GP.GPMATCH.GPMATCH
{
    public class Action
    {
        public static int Initialize()
        {
            // A missing ExtraMemoryReserve setting is null, which Convert.ToInt32 turns into 0. A
            // non-numeric value throws here, since this method has no catch.
            int mem = System.Convert.ToInt32(ConfigurationManager.AppSettings["ExtraMemoryReserve"]);
            return CoreManager.LoadAndInitialize(mem); 
        }

        public static int Shutdown()
        {
            CoreManager.SearchEngineDispose();
            // Returns 0 whenever the dispose does not throw; an exception from it is not caught
            // here.
            return 0;
        }

        public static string Search(byte[] decodedImage, int numberOfResults, int tolerance, int maxSpotsDiff, string shape)
        {
            string retString;
            try
            {
                // The bitmap must decode to 512 by 512 at 1 bit per pixel. Otherwise the
                // SourceItem constructor throws, and the catch below answers with code 11 and the
                // exception message.
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream(decodedImage))
                using (Bitmap origImage = (Bitmap)Image.FromStream(stream))
                {
                    SourceItem srcItem = new SourceItem(origImage);
                    byte shapevalue = ShapeValue(shape);

                    // maxSpotsDiff arrives as a whole percent and is passed on as a fraction, so
                    // 15 becomes 0.15.
                    List<Result>[] resultsList = CoreManager.Search(srcItem, shapevalue, tolerance, Convert.ToDouble(maxSpotsDiff) / 100.0);
                    // GetItemsXML reads the returned array by match percent, so the array must
                    // hold entries at indexes 0 to 100.
                    retString = getResponseXML("Search", 0, "success", GetItemsXML(resultsList, numberOfResults));
                }
            }
            catch (Exception ex)
            {
                retString = getResponseXML("Search", 11, "Failed Search Image with exception:" + ex.Message, "");
            }
            return retString;
        }

        internal static byte ShapeValue(string shape)
        {
            // Matching is exact and case-sensitive: "ROUND" gives 1 and "FANCY" gives 2. Anything
            // else, including null or "round", gives 255.
            byte shapevalue = 255; //None
            if (shape == "ROUND")
                shapevalue = 1;
            else if (shape == "FANCY")
                shapevalue = 2;
            return shapevalue;
        }

        public static string SaveImage(byte[] decodedImage, string stoneNumber, int overwrite, int copyfile, string shape)
        {
            string retString;
            try
            {
                System.IO.MemoryStream stream = new System.IO.MemoryStream(decodedImage);
                Bitmap origImage = (Bitmap)Image.FromStream(stream);
                SourceItem srcItem = new SourceItem(origImage);
                // The shape goes on here as the raw string, while Search first turns it into a
                // byte through ShapeValue.
                Uploader.HotUploadOneFile(stoneNumber, srcItem, overwrite, copyfile, shape);
                retString = getResponseXML("SaveImage", 0, "success", "");
            }
            catch (Exception ex)
            {
                retString = getResponseXML("SaveImage", 11, "Failed uploading Image with exception:" + ex.Message, "");
            }
            return retString;
        }

        private static string FileToBase64(String fileName)
        {
            // A stone without a picture gives null, which GetImage answers as an invalid stone.
            if (!System.IO.File.Exists(fileName))
                return null;
            System.IO.FileStream objFileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            Byte[] fileContent = new Byte[objFileStream.Length];
            System.IO.BinaryReader objBinaryReader = new System.IO.BinaryReader(objFileStream);
            fileContent = objBinaryReader.ReadBytes((Int32)objFileStream.Length);
            objBinaryReader.Close();
            objFileStream.Close();
            return Convert.ToBase64String(fileContent, 0, fileContent.Length);
        }

        public static string GetImage(string stoneNumber, bool bEncodeImage)
        {
            string outString;
            // The setting and the stone number are joined as plain text, so FendevoPath needs its
            // own trailing separator. For example, C:\imgs\ with stone 123 gives C:\imgs\123.bmp.
            string fendevoFile = ConfigurationManager.AppSettings["FendevoPath"] + stoneNumber + ".bmp";

            try
            {
                // A stone number that climbs out of the folder, such as one containing ..\,
                // resolves elsewhere. It is answered as an invalid stone before any file is read.
                if (!IsInsideBaseFolder(ConfigurationManager.AppSettings["FendevoPath"], fendevoFile))
                {
                    outString = getResponseXML("GetImage", 21, "Invalid Stone Number", "");
                }
                else if (bEncodeImage)
                {
                    string encodedImageString = FileToBase64(fendevoFile);
                    if (encodedImageString != null)
                    {
                        outString = "<imageSrc>" + encodedImageString + "</imageSrc>";
                        outString = getResponseXML("GetImage", 0, "success", outString);
                    }
                    else
                    {
                        outString = getResponseXML("GetImage", 21, "Invalid Stone Number", "");
                    }
                }
                else
                {
                    // Without encoding, the path is returned as is, and the file's existence is
                    // not checked.
                    outString = "<imageSrc>" + fendevoFile + "</imageSrc>";
                    outString = getResponseXML("GetImage", 0, "success", outString);
                }
            }
            catch (Exception ex)
            {
                outString = getResponseXML("GetImage", 11, "Failed GetImage with exception:" + ex.Message, "");
            }
            return outString;
        }

        private static bool IsInsideBaseFolder(string basePath, string filePath)
        {
            // Appending x and then taking the directory yields the folder itself when the base
            // ends with a separator, so C:\imgs\ gives C:\imgs. A null base is read as empty and
            // resolves against the current directory.
            string baseFolder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath((basePath ?? "") + "x"));
            // The trailing separator stops a sibling such as C:\imgs2\a.bmp from passing as inside
            // C:\imgs. The final comparison ignores case.
            if (!baseFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                baseFolder += System.IO.Path.DirectorySeparatorChar;
            string fullFile = System.IO.Path.GetFullPath(filePath);
            return fullFile.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetItemsXML(List<Result>[] resultsList, int numberOfResults)
        {
            int stoneCount = 0;
            string outString = "<Stones>";
            // Buckets are walked from 100 down to 0 so the best matches come first. Each bucket's
            // index is written as the stone's match value.
            for (int i = 100; i >= 0; i--)
            {
                if (resultsList[i] != null)
                {
                    foreach (Result resultItem in resultsList[i])
                    {
                        stoneCount++;
                        outString += "<Stone id=\"" + resultItem.stoneNumber + "\" match=\"" + i + "\" />";
                        // The limit is checked after each stone and again after each bucket, so
                        // both loops stop. With a limit of 3, two stones at 95 and two at 90 list
                        // both stones at 95 and the first at 90. A limit of 0 or less is never
                        // reached, so every result is listed.
                        if (stoneCount == numberOfResults)
                            break;
                    }
                }
                if (stoneCount == numberOfResults)
                    break;
            }
            outString += "</Stones>";
            return outString;
        }

        private static string getResponseXML(string operation, int statusCode, string statusDesc, string responseParam)
        {
            // The description is set as text, so it is escaped. responseParam is parsed as XML and
            // must be a well-formed fragment or empty. Only the root element is serialized, so the
            // string carries no XML declaration.
            XmlDocument resultDoc = new XmlDocument();
            XmlElement reqElement = resultDoc.CreateElement("request");
            reqElement.SetAttribute("operation", operation);
            resultDoc.AppendChild(reqElement);
            XmlElement statusElement = resultDoc.CreateElement("status");
            XmlElement errCodeElement = resultDoc.CreateElement("errorCode");
            XmlElement dscpElement = resultDoc.CreateElement("description");
            errCodeElement.InnerXml = Convert.ToString(statusCode);
            dscpElement.InnerText = statusDesc;
            statusElement.AppendChild(errCodeElement);
            statusElement.AppendChild(dscpElement);

            XmlElement respElement = resultDoc.CreateElement("response");
            respElement.InnerXml = responseParam;

            reqElement.AppendChild(statusElement);
            reqElement.AppendChild(respElement);
            return reqElement.OuterXml;
        }
    }
}
