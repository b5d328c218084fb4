using System.Linq;
using Xunit;
using GPAction = ALRELIA.GP.GPMATCH.GPMATCH.Action;

namespace ALRELIA.GP.GPMATCH.Tests
{
    public class SearchTests
    {
        public SearchTests()
        {
            Pictures.ClearStore();
            GPAction.SaveImage(Pictures.Bmp(Pictures.StoneA), "A", 0, 1, "ROUND");
            GPAction.SaveImage(Pictures.Bmp(Pictures.StoneB), "B", 0, 1, "FANCY");
            GPAction.SaveImage(Pictures.Bmp(Pictures.StoneC), "C", 0, 1, "ROUND");
        }

        [Fact]
        public void SearchFindsTheStoneAndTheStoneTurned()
        {
            foreach (int[] query in new[] { Pictures.StoneA, Pictures.Turned(Pictures.StoneA, 30) })
            {
                var stones = Pictures.Stones(GPAction.Search(Pictures.Bmp(query), 10, 1, 100, "NONE"));
                Assert.Equal(new[] { "A", "B", "C" }, stones.Select(s => s.Key).OrderBy(s => s));
                Assert.Equal("A", stones[0].Key);
                Assert.True(stones[0].Value - stones[1].Value >= 40, string.Join(" ", stones));
            }
        }

        [Fact]
        public void SearchLeavesOutOtherShapesAndSpotCountsAndCapsTheList()
        {
            byte[] query = Pictures.Bmp(Pictures.StoneA);
            Assert.Equal(new[] { "A" }, Pictures.Stones(GPAction.Search(query, 10, 1, 20, "ROUND")).Select(s => s.Key));
            Assert.Equal(new[] { "A", "B" }, Pictures.Stones(GPAction.Search(query, 10, 1, 20, "NONE")).Select(s => s.Key).OrderBy(s => s));
            Assert.Equal(new[] { "A" }, Pictures.Stones(GPAction.Search(query, 1, 1, 100, "NONE")).Select(s => s.Key));
        }

        [Fact]
        public void SearchAnswers11ForABadPicture()
        {
            Assert.Equal("11", Pictures.Code(GPAction.Search(new byte[0], 10, 1, 20, "NONE")));
            Assert.Equal("11", Pictures.Code(GPAction.Search(Pictures.NotOneBit(), 10, 1, 20, "NONE")));
            Assert.Equal("11", Pictures.Code(GPAction.Search(Pictures.Bmp(), 10, 1, 100, "NONE")));
        }
    }
}
