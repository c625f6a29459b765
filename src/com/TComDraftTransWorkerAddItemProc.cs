/*
 * Adapts a delegate to the COM add-item callback and passes each source, translation and info
 * triple to it. A null delegate makes calls do nothing.
 */
using System;

namespace valdavia.draft_preprocess.com {
	class TComDraftTransWorkerAddItemProc: IDraftTransWorkerAddItemProc {
		private Action<string, string, string> FItemProc;

		public TComDraftTransWorkerAddItemProc(Action<string, string, string> aItemProc) {
			this.FItemProc = aItemProc;
		}

		public void itemProc(string aOrgin, string aTrans, string aInfo) {
			if (this.FItemProc != null) {
				this.FItemProc(aOrgin, aTrans, aInfo);
			}
		}
	}
}
