/*
 * Declares an empty internal interface nested in the partial TDraftDocumentWorker.
 */
namespace valdavia.draft_preprocess.business.draft.document
{
    internal abstract partial class TDraftDocumentWorker
    {
        internal interface IParagraphData
        {
        }
    }
}
