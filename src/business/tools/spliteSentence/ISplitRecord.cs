/*
 * Describes one piece of split text by its start offset, length and content.
 */
namespace valdavia.draft_preprocess.business.tools.spliteSentence
{
    public interface ISplitRecord
    {
        int Start { get; set; }
        int Length { get; set; }
        string Text { get; set; }
    }
}
