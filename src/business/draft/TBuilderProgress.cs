/*
 * Bundles the two callbacks a builder reports through: one receives counts as the work advances,
 * and one receives the analysis worker and file name at the end. TProgress takes both delegates
 * once in its constructor, and the private setters keep them fixed afterwards.
 */
using System;

namespace valdavia.draft_preprocess.business.draft
{
    public static class TBuilderProgress
    {
        public delegate void TProgressFunc(int aMaxCount, int aStartCount, int aComplateCount, int aSentenceCount);
        public delegate void TComplateFunc(TAnalyzeWorker aAnalyzeWorker, string aAnalyzeFileName);

        public interface IProgress
        {
            TProgressFunc progressFunc { get; }
            TComplateFunc complateFunc { get; }
        }

        public class TProgress : IProgress
        {
            public TProgressFunc progressFunc { get; private set; }
            public TComplateFunc complateFunc { get; private set; }

            public TProgress(TProgressFunc aProgressFunc, TComplateFunc aComplateFunc)
            {
                this.progressFunc = aProgressFunc;
                this.complateFunc = aComplateFunc;
            }
        }
    }
}
