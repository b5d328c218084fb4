/*
 * Holds the outcome of one Helper.Compare call: shared block keys, block counts, match percentages
 * and the destination's folded rotation.
 */
using System.Collections.Generic;

namespace ALRELIA.GP.GPMATCH.GPMATCH
{
    public class ComparisonResult
    {
        public List<int> matchIntTable = new List<int>();
        public int NbBlocks_src;
        public int NbBlocks_dest;
        public int NbMatches;
        public int Match_Ratio;
        public int Ratio_src;
        public int Ratio_dest;
        public double DestRotation;
        
    }
}
