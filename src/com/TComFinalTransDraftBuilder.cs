/*
 * Converts COM string arguments for a final-draft build. File lists arrive as JSON string arrays
 * and options as a JSON object, or null when empty. The COM progress object is wrapped before the
 * call goes to one TFinalTransDraftBuilder.
 */
using valdavia.draft_preprocess.business.draft;

namespace valdavia.draft_preprocess.com {
	class TComFinalTransDraftBuilder : IFinalTransDraftBuilder {
		public void build(string aOrginDraftFileNames, string aTransDraftFileNames, string aOption, IBuilderProgress aProgress) {
			var mOrginFileNames = TComLibraryUtils.stringListFromJson(aOrginDraftFileNames);
			var mTransFileNames = TComLibraryUtils.stringListFromJson(aTransDraftFileNames);
			var mOption = TComLibraryUtils.optionFromJson(aOption);
			TBuilderProgress.IProgress mProgress = new TComBuilderProgress(aProgress);
			this.FFdBuilder.build(mOrginFileNames, mTransFileNames, mOption, mProgress);
		}

		private TFinalTransDraftBuilder FFdBuilder = new TFinalTransDraftBuilder();
	}
}
