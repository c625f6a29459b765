/*
 * COM interface that a caller supplies so the library can get a word count for a text.
 */
using System.Runtime.InteropServices;

namespace valdavia.draft_preprocess.com
{
    [ComVisible(true)][InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICalcTextWordNumber
    {
        int calc(string aText);
    }
}
