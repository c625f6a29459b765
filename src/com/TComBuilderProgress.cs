/*
 * Adapts a COM progress object to the builder's progress interface. The constructor binds both
 * delegate properties to private methods that forward to the COM object. Progress counts pass
 * through unchanged, while completion turns the worker's analysis data into JSON before reporting
 * it with the analysis file name. A null COM object makes both forwards do nothing.
 */
using valdavia.draft_preprocess.business.draft;

using TComplateFunc = valdavia.draft_preprocess.business.draft.TBuilderProgress.TComplateFunc;
using TProgressFunc = valdavia.draft_preprocess.business.draft.TBuilderProgress.TProgressFunc;

namespace valdavia.draft_preprocess.com {
	class TComBuilderProgress : TBuilderProgress.IProgress {

		private IBuilderProgress FProgress;

		private void innerProgressFunc(int aMaxCount, int aStartCount, int aComplateCount, int aSentenceCount) {
			this.FProgress?.progressFunc(aMaxCount, aStartCount, aComplateCount, aSentenceCount);
		}

		private void innerComplateFunc(TAnalyzeWorker aAnalyzeWorker, string aAnalyzeFileName) {
			// The JSON is built inside lockVisit and passed to the COM object only after that
			// visit returns; if the visit never runs, an empty string is reported.
			string mAnalyzeDataJson = string.Empty;
			aAnalyzeWorker.lockVisit((TAnalyzeData aAnalyzeData) => {
				mAnalyzeDataJson = TComLibraryUtils.analyzeDataToJson(aAnalyzeData);
			});
			this.FProgress?.complateFunc(mAnalyzeDataJson, aAnalyzeFileName);
		}

		public TComBuilderProgress(IBuilderProgress aProgress) {
			this.FProgress = aProgress;
			this.progressFunc = this.innerProgressFunc;
			this.complateFunc = this.innerComplateFunc;
		}

		public TProgressFunc progressFunc { get; }

		public TComplateFunc complateFunc { get; }
	}
}
