/*
 * Converts COM arguments for a pending-translation draft build. The file list comes from a JSON
 * string array and options from a JSON object, or null when empty. It wraps the progress object
 * and forwards to one TWaitTransDraftBuilder.
 */
using valdavia.draft_preprocess.business.draft;

namespace valdavia.draft_preprocess.com {
	class TComWaitTransDraftBuilder: IWaitTransDraftBuilder {
		public void build(string aOrginDraftFileNames, string aOption, IBuilderProgress aProgress) {
			var mFileNames = TComLibraryUtils.stringListFromJson(aOrginDraftFileNames);
			var mOption = TComLibraryUtils.optionFromJson(aOption);
			TBuilderProgress.IProgress mProgress = new TComBuilderProgress(aProgress);
			this.FWtdBuilder.build(mFileNames, mOption, mProgress);
		}

		private TWaitTransDraftBuilder FWtdBuilder = new TWaitTransDraftBuilder();
	}
}
