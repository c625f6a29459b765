/*
 * COM wrapper around one TDraftTransWorker that holds the sentence lists. forEach reports each
 * source and translation pair with its file name. addAll replaces the content with pairs the
 * caller supplies through an item callback. loadFromFile and saveToFile wrap a single file name in
 * the worker's list and option types. Added pairs and saves share one corpus URI held by a private
 * data class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using valdavia.draft_preprocess.business.corpus.worker;
using valdavia.draft_preprocess.business.draft;

namespace valdavia.draft_preprocess.com {
	class TComDraftTransWorker : IDraftTransWorker {
		public void forEach(IDraftTransWorkerForEachProc aProc) {
			this.FDraftTransWorker.forEachAllSentence((TDraftTransWorker.IOrginTransSentenceList aOtsList, TDraftTransWorker.TOrginTransSentence aOts) => {
				aProc.itemProc(aOtsList.FileName, aOts.Orgin, aOts.Trans);
			});
		}

		public void addAll(IDraftTransWorkerAddAllProc aProc) {
			// Clearing first makes addAll replace earlier content. All pairs go into one list with
			// an empty file name, and that list is added only after the caller's addAllProc
			// returns.
			this.FDraftTransWorker.clear();
			var mList = this.FDraftTransWorker.makeOrginTransSentenceList(string.Empty);
			aProc.addAllProc(new TComDraftTransWorkerAddItemProc(
				(string aOrgin, string aTrans, string aInfo) => {
					TDraftTransWorker.TOrginTransSentence.TBuilder mBuilder = new TDraftTransWorker.TOrginTransSentence.TBuilder();
					mBuilder.setOrgin(aOrgin);
					mBuilder.setTrans(aTrans);
					TCorpus.TBuilder mCorpusTrans = new TCorpus.TBuilder();
					mCorpusTrans.setOrgin(aOrgin);
					mCorpusTrans.setTrans(aTrans);
					// Info is recorded as a term only when it is non-empty, with an empty string
					// as the term's first argument.
					if (!string.IsNullOrEmpty(aInfo)) {
						mCorpusTrans.addTerm(string.Empty, aInfo);
					}
					mBuilder.addCorpusTrans(this.FTransCorpusUriData.DefaultUri, mCorpusTrans.Immutable);
					// handleMd5 is called after origin, translation and corpus are set, and before
					// Immutable is taken.
					mBuilder.handleMd5();
					mList.appendSentence(mBuilder.Immutable);
				}));
			this.FDraftTransWorker.addOrginTransSentenceList(mList);
		}

		public void loadFromFile(string aFileName) {
			List<string> mFileNames = new List<string>(1);
			mFileNames.Add(aFileName);
			var mOption = new TOption();
			this.FDraftTransWorker.loadFromFile(mFileNames, mOption);
		}

		public void saveToFile(string aFileName) {
			var mOption = new TOption();
			TTransSentenceAnalyzeData mAnalyzeData = new TTransSentenceAnalyzeData();
			List<TTransSentenceAnalyzeOrginData> mAnalyzeDetailData = new List<TTransSentenceAnalyzeOrginData>();

			// These options ask for one merged Word output, saved in aFileName's directory under
			// its file name, with no split. The two analysis containers are created only to fill
			// saveToFile's parameters and are not read afterwards.
			mOption.Add("wtd_type", "word");
			mOption.Add("wtd_merge", true);
			mOption.Add("wtd_merge_filename", Path.GetFileName(aFileName));
			mOption.Add("wtd_split", false);
			mOption.Add("wtd_save_dir", Path.GetDirectoryName(aFileName));
			mOption.Add("wtd_save_filename_no_suffix", true);

			this.FDraftTransWorker.saveToFile(mOption, mAnalyzeData, mAnalyzeDetailData, this.FTransCorpusUriData);
		}

		private sealed class TCorpusData : TDraftTransWorker.ICorpusUriData {
			public TCorpusData() {
				this.DefaultUri = new Uri("corpus:Inner/Com/DraftTransWorker/Save");
			}

			public Uri DefaultUri { get; }
		}

		private TDraftTransWorker FDraftTransWorker = new TDraftTransWorker();

		private TDraftTransWorker.ICorpusUriData FTransCorpusUriData = new TCorpusData();
	}
}
