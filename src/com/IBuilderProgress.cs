/*
 * COM callback interface that a caller implements to receive build counts and, at the end, the
 * analysis data and file name.
 */
using System.Runtime.InteropServices;

namespace valdavia.draft_preprocess.com
{
    [ComVisible(true)][InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBuilderProgress
    {
        void progressFunc(int aMaxCount, int aStartCount, int aComplateCount, int aSentenceCount);
        void complateFunc(string aAnalyzeData, string aAnalyzeFileName);
    }
}
