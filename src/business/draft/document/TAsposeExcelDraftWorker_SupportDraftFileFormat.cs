/*
 * Registers the Excel worker with the shared format registry: one Excel MIME type, a factory that
 * builds a worker for a given language, and the xlsx and xls extensions mapped to that type and
 * worker.
 */
using System;
using valdavia.draft_preprocess.business.draft.document;

namespace valdavia.draft_preprocess.business.draft.document {
    internal static class TAsposeExcelDraftWorker_SupportDraftFileFormat {
        public static void regedit() {
            TSupportDraftFileFormat wDraftFileFormat = TSupportDraftFileFormat.instance();
            String wExcelMimeType = "application/vnd.ms-excel";
            Type wDraftWorkType = typeof(TAsposeExcelDraftWorker);
            wDraftFileFormat.regeditMimeType(wExcelMimeType, "Excel 文档");
            wDraftFileFormat.regeditClass(wDraftWorkType, (aLang) => { return new TAsposeExcelDraftWorker(aLang); });
            wDraftFileFormat.regedit("xlsx", wExcelMimeType, wDraftWorkType);
            wDraftFileFormat.regedit("xls", wExcelMimeType, wDraftWorkType);
        }
    }
}
