/*
 * Holds one lookup result: an original segment, an optional translation with a match rate, and a
 * list of term pairs. A nested builder fills the result, and after that it is read through getters
 * only. TCorpusWorker is the base for services that map an original text to such a result and keep
 * the Uri of the factory that made them.
 */
using System;

using System.Collections.Generic;


namespace valdavia.draft_preprocess.business.corpus.worker
{
    sealed class TCorpus
    {
        /// <summary>
        /// Writes into a single TCorpus that Immutable exposes from the start, so later setter
        /// calls still change an object already handed out.
        /// </summary>
        public sealed class TBuilder
        {
            public TCorpus Immutable
            {
                get;
            }
            
            public TBuilder()
            {
                Immutable = new TCorpus();
            }

            public TBuilder setOrgin(string aValue)
            {
                Immutable.Orgin = aValue;
                return this;
            }
            
            public TBuilder setTrans(string aValue)
            {
                Immutable.Trans = aValue;
                Immutable.HasTrans = true;
                return this;
            }
            
            /// <summary>
            /// Clamps the rate to at most 10000 and maps any negative value to -1, the
            /// constructor's value for no rate; for example, 12000 is stored as 10000 and -5 as -1.
            /// </summary>
            public TBuilder setTrans(string aValue, int aTransMatchRate)
            {
                setTrans(aValue);
                Immutable.TransMatchRate = aTransMatchRate;
                if (Immutable.TransMatchRate > 10000)
                {
                    Immutable.TransMatchRate = 10000;
                }
                if (Immutable.TransMatchRate < 0)
                {
                    Immutable.TransMatchRate = -1;
                }
                return this;
            }
            
            /// <summary>
            /// Appends original and translation side by side in FTermList, which keeps the list at
            /// an even length.
            /// </summary>
            public TBuilder addTerm(string aOrgin, string aTrans)
            {
                Immutable.FTermList.Add(aOrgin);
                Immutable.FTermList.Add(aTrans);
                return this;
            }
        }
        
        private TCorpus()
        {
            Orgin = null;
            Trans = null;
            HasTrans = false;
            TransMatchRate = -1;
        }
        
        public string Orgin
        {
            get;
            private set;
        }
        
        public string Trans
        {
            get;
            private set;
        }
        
        public bool HasTrans
        {
            get;
            private set;
        }
        
        public int TransMatchRate
        {
            get;
            private set;
        }

        /// <summary>
        /// FTermList holds the pairs flat, so pair i is at indexes 2i and 2i+1; for example, 6
        /// strings give 3 terms.
        /// </summary>
        public int termCount()
        {
            return FTermList.Count / 2;
        }
        
        public string termOrgin(int i)
        {
            return FTermList[i * 2];
        }
        
        public string termTrans(int i)
        {
            return FTermList[i * 2 + 1];
        }
        
        private List<string> FTermList = new List<string>();
    }
    
    /// <summary>
    /// Base for lookup services; subclasses implement query, and the factory Uri is kept only to be
    /// returned by factoryUri.
    /// </summary>
    abstract class TCorpusWorker
    {
        private readonly Uri FFactoryUri;
        
        public abstract TCorpus query(string aOrgin);
        
        public TCorpusWorker(Uri aFactoryUri)
        {
            FFactoryUri = aFactoryUri;
        }
        
        public Uri factoryUri()
        {
            return FFactoryUri;
        }
    }
}
