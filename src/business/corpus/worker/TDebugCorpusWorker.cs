/*
 * Serves generated lookups. Each distinct original text gets a numbered translation the first time
 * it is seen, and every later query for that text returns the same object. A spin lock guards the
 * shared counter and cache.
 */
using System;

using System.Threading;

using System.Collections.Generic;

namespace valdavia.draft_preprocess.business.corpus.worker
{
    sealed class TDebugCorpusWorker : TCorpusWorker
    {
        /// <summary>
        /// SpinLock is a struct, so this field is not readonly: Enter and Exit must act on the
        /// field itself and not on a copy.
        /// </summary>
        private SpinLock FLock = new SpinLock();
        private int FNumber = 0;
        /// <summary>
        /// Runs aFunc while holding the spin lock and releases it in finally only when Enter
        /// actually took it.
        /// </summary>
        void DoLock(Action aFunc)
        {
            bool mLockTaken = false;
            try
            {
                FLock.Enter(ref mLockTaken);
                
                aFunc();
            }
            finally
            {
                if (mLockTaken)
                {
                    FLock.Exit();
                }
            }
        }
        
        private Dictionary<string, TCorpus> FDictionary = new Dictionary<string, TCorpus>();
        
        public TDebugCorpusWorker(Uri aFactoryUri) : base(aFactoryUri)
        {
        }
        
        /// <summary>
        /// Normalises the key with TStringUtils.@default and returns the cached result if there is
        /// one. Otherwise it makes a new result whose translation is the next number, zero-padded
        /// to four digits: the first new text gets "~D0001_" and the second "~D0002_". HasTrans is
        /// true and TransMatchRate stays -1.
        /// </summary>
        public override TCorpus query(string aOrgin)
        {
            TCorpus mResult = null;
            DoLock(delegate
                 {
                     aOrgin = utils.TStringUtils.@default(aOrgin);
                     TCorpus mCorpus;
                     if (FDictionary.TryGetValue(aOrgin, out mCorpus))
                     {
                         mResult = mCorpus;
                         return;
                     }
                     else
                     {
                         ++FNumber;
                         mCorpus = new TCorpus.TBuilder().setOrgin(aOrgin).setTrans(String.Format("~D{0:D4}_", FNumber)).Immutable;
                         FDictionary.Add(aOrgin, mCorpus);
                         mResult = mCorpus;
                         return;
                     }
                 }
                );
            return mResult;
        }
    }
}
