/*
 * Holds one process-wide word-counting function; wordNumber returns -1 until one is registered.
 */
using System;

namespace valdavia.draft_preprocess.business.draft.nlp
{
    internal static class TCalcTextWordNumber
    {
        static object FLock = new object();
        static Func<string, int> FCalcWordNumberFunc;
        public static void setCalcWordNumberFunc(Func<string, int> aFunc)
        {
            lock (FLock)
            {
                FCalcWordNumberFunc = aFunc;
            }
        }

        public static int wordNumber(String aText)
        {
            // Reads the field once, so a concurrent replacement cannot change it between the null
            // check and the call.
            var lFunc = FCalcWordNumberFunc;
            if (lFunc == null)
            {
                return -1;
            }
            return lFunc(aText);
        }
    }
}
