namespace ALRELIA.GP.GPMATCH.GPMATCH
{
    /// <summary>
    /// One stone found by a search; Action lists it under its match score.
    /// </summary>
    public class Result
    {
        public string stoneNumber;

        public Result(string stoneNumber)
        {
            this.stoneNumber = stoneNumber;
        }
    }
}
