using System;

namespace LibraryAligner.Core
{
    /// <summary>
    /// Equality also compares LogNormalizedReads, which only this assembly can set.
    /// </summary>
    public sealed record CountTableEntry(string Subpool, string ReferenceName, string Index, double Reads)
    {
        /// <summary>
        /// Gets or internally sets the number of reads assigned to the subpool, given some normalization method.
        /// </summary>
        public double LogNormalizedReads { get; internal set; }
    }
}
