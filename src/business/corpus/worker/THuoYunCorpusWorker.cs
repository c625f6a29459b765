/*
 * Answers lookups for one set of term and corpus library ids and one language pair by calling the
 * shared native manager, and caches each answer per normalised original text. The reply JSON
 * becomes a TCorpus holding the distinct term pairs and the best-rated sentence match. Failures
 * return null without being cached, so the same text is queried again later.
 */
using System;

using System.Collections.Generic;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace valdavia.draft_preprocess.business.corpus.worker
{
    sealed class THuoYunCorpusWorker : TCorpusWorker
    {
        private readonly string FTermLibIds;
        private readonly string FCorpusLibIds;
        private readonly int FOrginLang;
        private readonly int FTransLang;

        void DoLock(Action aFunc)
        {
            lock (FLock)
            {
                aFunc();
            }
        }
        
        /// <summary>
        /// Builds a TCorpus from a reply's data object. "match_term" entries become term pairs, and
        /// the "match_sent" entry with the highest "match_rate" becomes the origin and translation.
        /// </summary>
        TCorpus fromHuoyunJson(JObject aData)
        {
            var mInfoBuilder = new TCorpus.TBuilder();
            var mTermAll = utils.TJsonUtils.jsonDefaultValue(aData, "match_term", null) as JArray;
            var mSentAll = utils.TJsonUtils.jsonDefaultValue(aData, "match_sent", null) as JArray;
            if (mTermAll != null)
            {
                // Skips repeated source and target pairs, keyed on a string that holds both texts;
                // the first occurrence keeps its position.
                HashSet<string> mTermDict = new HashSet<string>();
                foreach (var mTerm in mTermAll)
                {
                    var mOrigin = (string)mTerm["source"];
                    var mTrans = (string)mTerm["target"];
                    var mHashSimple = String.Format("Orgin:'{0}';Trans:'{1}';", mOrigin, mTrans);
                    if (!mTermDict.Contains(mHashSimple))
                    {
                        mTermDict.Add(mHashSimple);
                        mInfoBuilder.addTerm(mOrigin, mTrans);
                    }
                }
            }
            
            if (mSentAll != null)
            {
                var mSentList = new List<JObject>(mSentAll.Count);
                foreach (var mSent in mSentAll)
                {
                    mSentList.Add((JObject)mSent);
                }
                // Sorts in descending order by negating the comparison, so index 0 holds the
                // highest "match_rate".
                mSentList.Sort(delegate (JObject aL, JObject aR ){
                    var mRateL = (double) aL["match_rate"];
                    var mRateR = (double) aR["match_rate"];
                    return -mRateL.CompareTo(mRateR);
                });
                if (mSentList.Count > 0)
                {
                    var mOrgin = (string)mSentList[0]["source"];
                    var mTrans = (string)mSentList[0]["target"];
                    // The cast applies to the token before the multiplication, so the rate becomes
                    // an integer and is scaled by 100; for example, 92 becomes 9200, and setTrans
                    // caps it at 10000.
                    var mTransMatchRate = (int)mSentList[0]["match_rate"] * 100;
                    mInfoBuilder.setOrgin(mOrgin);
                    mInfoBuilder.setTrans(mTrans, mTransMatchRate);
                }
            }

            return mInfoBuilder.Immutable;
        }
        
        private object FLock = new object();

        private Dictionary<string, TCorpus> FDictionary = new Dictionary<string, TCorpus>();
        
        public THuoYunCorpusWorker(Uri aFactoryUri, string aTermLibIds, string aCorpusLibIds, int aOrginLang, int aTransLang) : base(aFactoryUri)
        {
            FTermLibIds = aTermLibIds;
            FCorpusLibIds = aCorpusLibIds;
            FOrginLang = aOrginLang;
            FTransLang = aTransLang;
        }
        
        /// <summary>
        /// Returns the cached result for the normalised text if present. Otherwise it asks the
        /// manager, caching null when the reply has no usable data and caching the built TCorpus
        /// otherwise.
        /// </summary>
        public override TCorpus query(string aOrgin)
        {
            TCorpus mResult = null;
            DoLock(delegate
                   {
                       aOrgin = utils.TStringUtils.@default(aOrgin);
                       TCorpus mCorpus;
                       // A cached null is found here too, so texts that matched nothing return
                       // null without another native call.
                       if (FDictionary.TryGetValue(aOrgin, out mCorpus))
                       {
                           mResult = mCorpus;
                           return;
                       }
                       
                       JObject mData = null;
                       try
                       {
                           // A language id of 0, or no library ids at all, returns null without
                           // caching and without calling the manager.
                           if (FOrginLang == 0 || FTransLang == 0)
                           {
                               return;
                           }
                           
                            if (String.IsNullOrEmpty(FTermLibIds) && String.IsNullOrEmpty(FCorpusLibIds))
                            {
                                return;
                            }
                           
                           mData = THuoYunManager.Instance.query(aOrgin, FTermLibIds, FCorpusLibIds, FOrginLang, FTransLang);
                       }
                       catch (Exception)
                       {
                           // Manager exceptions return null without a cache entry, so the next
                           // query for this text tries again.
                           return;
                       }
                       if (mData == null)
                       {
                           // Stores null so that a text with no match is looked up only once.
                           FDictionary.Add(aOrgin, null);
                           return;
                       }
                       else
                       {
                           mCorpus = fromHuoyunJson(mData);
                           FDictionary.Add(aOrgin, mCorpus);
                           mResult = mCorpus;
                       }
                   }
                  );
            return mResult;
        }
    }
}
