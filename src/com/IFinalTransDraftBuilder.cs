/*
 * COM builder that takes source and translated draft file names and an option string, and reports
 * through IBuilderProgress.
 */
using System.Runtime.InteropServices;

namespace valdavia.draft_preprocess.com
{
    [ComVisible(true)][InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFinalTransDraftBuilder
    {
        void build(string aOrginDraftFileNames, string aTransDraftFileNames, string aOption, IBuilderProgress aProgress);
    }
}
