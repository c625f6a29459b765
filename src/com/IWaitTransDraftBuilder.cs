/*
 * COM builder that takes source draft file names and an option string, and reports through
 * IBuilderProgress.
 */
using System.Runtime.InteropServices;

namespace valdavia.draft_preprocess.com
{
    [ComVisible(true)][InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWaitTransDraftBuilder
    {
        void build(string aOrginDraftFileNames, string aOption, IBuilderProgress aProgress);
    }
}
