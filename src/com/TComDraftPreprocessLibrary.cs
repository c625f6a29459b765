/*
 * COM-visible entry point that creates the builder and worker wrappers, reports supported file
 * formats, and forwards corpus-library calls to the THuoYunManager singleton. It reshapes library
 * lists into compact JSON, wraps a COM word-count object as a delegate, and flattens a document's
 * sentences into text.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Text;
using System.IO;

using valdavia.draft_preprocess.business.corpus;
using valdavia.draft_preprocess.business.draft;
using valdavia.draft_preprocess.business.draft.document;
using valdavia.draft_preprocess.business.draft.nlp;
using valdavia.draft_preprocess.business.utils;

using Aspose.Words;

namespace valdavia.draft_preprocess.com {
	[ClassInterface(ClassInterfaceType.None),
	ComVisible(true)]
	public class TComDraftPreprocessLibrary : IDraftPreprocessLibrary {
		public IWaitTransDraftBuilder createWtdBuilder() {
			return new TComWaitTransDraftBuilder();
		}

		public IFinalTransDraftBuilder createFdBuilder() {
			return new TComFinalTransDraftBuilder();
		}

		public string supportOdFileFormat() {
			return TWaitTransDraftBuilder.supportOrginDraftFileFormat();
		}

		public string supportWtdFileFormat() {
			return TDraftTransWorker.supportDraftFileFormat();
		}

		public bool isSupportOdFileName(string aFileName) {
			return TWaitTransDraftBuilder.isSupportOrginDraftFileName(aFileName);
		}

		public bool isSupportWtdFileName(string aFileName) {
			// isSupportDraftFileFormat returns a number, and any value of 0 or more counts as
			// supported.
			return TDraftTransWorker.isSupportDraftFileFormat(aFileName) >= 0;
		}

		public string queryHuoyunLibList(int aOrginLang, int aTransLang) {
			var mToken = THuoYunManager.Instance.queryLibList(aOrginLang, aTransLang);
			// A null result from the manager gives an empty string, not an empty JSON array.
			if (mToken == null) {
				return string.Empty;
			}
			JArray mLibList = new JArray();
			// Each element is cast to JObject, so a non-object element throws
			// InvalidCastException. Missing fields read as empty strings.
			foreach(JObject mLib in mToken) {
				string mLibLocalId = (string)mLib.jsonDefaultValue("library_local_id", "");
				string mName = (string)mLib.jsonDefaultValue("library_name", "");
				string mLibType = (string)mLib.jsonDefaultValue("type", "");
				// Only types "1" and "2" are kept. For example, an entry of type "2" comes out as
				// an object with id, name and isTerm false.
				if (mLibType != "1" && mLibType != "2") {
					continue;
				}
				JObject mInfo = new JObject();
				mInfo["id"] = mLibLocalId;
				mInfo["name"] = mName;
				mInfo["isTerm"] = (mLibType == "1");
				mLibList.Add(mInfo);
			}
			// Formatting.None writes the array on one line, without indentation.
			return mLibList.ToString(Newtonsoft.Json.Formatting.None);
		}

		public int createCorpusLib(string aName, string aClientName, string aMemo, int aOrginLang, int aTransLang) {
			return THuoYunManager.Instance.createCorpusLib(aName, aClientName, aMemo, aOrginLang, aTransLang);
		}

		public bool addCorpusLib(int aLibId, string aName, string aClientName, string aMemo, int aOrginLang, int aTransLang, string aSentences) {
			// aSentences must be a JSON array of strings or nulls, because other element types
			// make stringListFromJson throw.
			List<string> mSentences = TComLibraryUtils.stringListFromJson(aSentences);
			return THuoYunManager.Instance.addCorpusLib(aLibId, aName, aClientName, aMemo, aOrginLang, aTransLang, mSentences);
		}

		public void syncLib(string aLibId, bool aIsTerm) {
			THuoYunManager.Instance.syncLib(aLibId, aIsTerm);
		}

		public bool libSyncState(string aLibId, bool aIsTerm, out int aLocalCount, out int aServerCount) {
			return THuoYunManager.Instance.libSyncState(aLibId, aIsTerm, out aLocalCount, out aServerCount);
		}

		public bool libSyncLocalState(string aLibId, bool aIsTerm, out int aLocalCount) {
			return THuoYunManager.Instance.libLocalSyncState(aLibId, aIsTerm, out aLocalCount);
		}

		public void triggerSync() {
			THuoYunManager.Instance.triggerSync();
		}

		public void handleAll() {
			THuoYunManager.Instance.handleAll();
		}

		public bool relogin(string aName, string aPassword) {
			return THuoYunManager.Instance.relogin(aName, aPassword);
		}

		public void setCalcTextWordNumber(ICalcTextWordNumber aInterface) {
			// Null clears the word-count function. Otherwise each count request goes to the COM
			// object's calc.
			if (aInterface == null) {
				TCalcTextWordNumber.setCalcWordNumberFunc(null);
			} else {
				TCalcTextWordNumber.setCalcWordNumberFunc(
					(string aText) => {
						return aInterface.calc(aText);
					});
			}
		}

		public IDraftTransWorker createDraftTransWorker() {
			return new TComDraftTransWorker();
		}

		public string readDocument(string aFileName, int aLang) {
			try {
			string mExt = Path.GetExtension(aFileName);
			// The extension, with its leading dot, selects the document worker for the given
			// language.
			var mWorker = TSupportDraftFileFormat.instance().createDraftDocumentWorker(mExt, aLang);
			StringBuilder mSb = new StringBuilder();
			mWorker.visitSentence(aFileName,
				(TDraftDocumentWorker.IDocumentData aDocmentData, TDraftDocumentWorker.IParagraphData aParagraphData, TDraftDocumentWorker.ISentenceData aSentenceData) => {
					// Null or empty sentences are skipped. Every other sentence ends with
					// Environment.NewLine, so the sentences "a" and "b" give two lines.
					if (string.IsNullOrEmpty(aSentenceData.Sentence)) {
						return;
					}
					mSb.Append(aSentenceData.Sentence).AppendLine();
				}, null, null);
			return mSb.ToString();
			} catch (System.Exception) {
				throw;
			}
		}
	}
}
