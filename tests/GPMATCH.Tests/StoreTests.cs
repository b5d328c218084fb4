using System;
using System.IO;
using ALRELIA.GP.GPMATCH.GPMATCH;
using Xunit;
using GPAction = ALRELIA.GP.GPMATCH.GPMATCH.Action;

namespace ALRELIA.GP.GPMATCH.Tests
{
    public class StoreTests
    {
        public StoreTests()
        {
            Pictures.ClearStore();
        }

        [Fact]
        public void SavedStoneIsLoadedAgainAfterShutdown()
        {
            Assert.Equal("0", Pictures.Code(GPAction.SaveImage(Pictures.Bmp(Pictures.StoneA), "1001", 0, 1, "ROUND")));
            GPAction.Shutdown();

            Assert.Equal(1, GPAction.Initialize());
            var stones = Pictures.Stones(GPAction.Search(Pictures.Bmp(Pictures.StoneA), 10, 1, 20, "ROUND"));
            Assert.Equal("1001", stones[0].Key);
            Assert.True(stones[0].Value >= 90, "match " + stones[0].Value);
        }

        [Fact]
        public void SaveImageOverwritesOnlyWhenAsked()
        {
            byte[] picture = Pictures.Bmp(Pictures.StoneA);
            Assert.Equal("0", Pictures.Code(GPAction.SaveImage(picture, "a&b", 0, 1, "ROUND")));
            Assert.Equal("11", Pictures.Code(GPAction.SaveImage(picture, "a&b", 0, 1, "ROUND")));
            Assert.Equal("0", Pictures.Code(GPAction.SaveImage(Pictures.Bmp(Pictures.StoneB), "a&b", 1, 1, "ROUND")));
            Assert.Equal(1, GPAction.Initialize());
        }

        [Fact]
        public void SaveImageRefusesAnythingButA512By512OneBitPictureWithSpots()
        {
            Assert.Equal("11", Pictures.Code(GPAction.SaveImage(Pictures.NotOneBit(), "1001", 0, 1, "ROUND")));
            Assert.Equal("11", Pictures.Code(GPAction.SaveImage(Pictures.Bmp(), "1002", 0, 1, "ROUND")));
            Assert.Equal(0, GPAction.Initialize());
        }

        [Fact]
        public void GetImageAnswersThePathTheFileOrAnError()
        {
            GPAction.SaveImage(Pictures.Bmp(Pictures.StoneA), "1001", 0, 1, "ROUND");
            string file = System.Configuration.ConfigurationManager.AppSettings["FendevoPath"] + "1001.bmp";

            Assert.Equal(file, Pictures.Answer(GPAction.GetImage("1001", false)).SelectSingleNode("//imageSrc").InnerText);
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(file)), Pictures.Answer(GPAction.GetImage("1001", true)).SelectSingleNode("//imageSrc").InnerText);
            Assert.Equal("21", Pictures.Code(GPAction.GetImage("../x", true)));
            Assert.Equal("21", Pictures.Code(GPAction.GetImage("1002", true)));
        }
    }
}
