/*
 * Builds a corpus worker from a URI whose scheme must be "corpus". The path, with one leading
 * slash removed, names a factory class that is found by reflection, and the parsed query string
 * and both language codes go to that factory's Create. For example, "corpus:/abc?x=1" loads the
 * factory class whose name ends in "_abc".
 */
using System;
using System.Collections.Specialized;
using valdavia.draft_preprocess.business.corpus.worker;
using valdavia.draft_preprocess.business.corpus.worker.factory;

namespace valdavia.draft_preprocess.business.corpus
{
    internal sealed class TCorpusWorkerManager
    {
        public TCorpusWorker makeCorpusWorker(Uri aUri, int aOrginLang, int aTransLang)
        {
            if (string.Compare(aUri.Scheme, "corpus") != 0)
            {
                throw new ApplicationException("无效 Uri: " + aUri);
            }

            string typeName = aUri.AbsolutePath;
            if (typeName != null && typeName.StartsWith("/"))
            {
                typeName = typeName.Substring(1);
            }
            
            // Type.GetType is called with throwOnError set to true, so a path naming no known
            // factory throws instead of returning null.
            TCorpusWorkerFactory factory = (TCorpusWorkerFactory)Activator.CreateInstance(
                Type.GetType("valdavia.draft_preprocess.business.corpus.worker.factory.TCorpusWorkerFactory_" + typeName, true)
                );

            NameValueCollection collection = valdavia.draft_preprocess.business.utils.UrlUtility.ParseQueryString(aUri.Query);
            return factory.Create(collection, aOrginLang, aTransLang);
        }
    }
}
