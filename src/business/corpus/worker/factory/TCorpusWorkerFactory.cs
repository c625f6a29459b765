/*
 * Builds a corpus worker from query parameters and two LCID language codes. Each concrete factory
 * creates one worker type and tags it with its own fixed URI. The HuoYun factory reads two library
 * ids and converts both codes, while the Debug factory uses only its URI.
 */
using System;
using System.Collections.Specialized;
using valdavia.draft_preprocess.business.utils;

namespace valdavia.draft_preprocess.business.corpus.worker.factory
{
    abstract class TCorpusWorkerFactory
    {
        public abstract TCorpusWorker Create(NameValueCollection aQuery, int aOrginLang, int aTransLang);
    }

    sealed class TCorpusWorkerFactory_HuoYun : TCorpusWorkerFactory
    {
        public override TCorpusWorker Create(NameValueCollection aQuery, int aOrginLang, int aTransLang)
        {
            // NameValueCollection's indexer returns null for an absent key, and that value goes
            // through TStringUtils.@default before the worker receives it.
            string termLibUid = TStringUtils.@default(aQuery["term_lib_id"]);
            string corpusLibUid = TStringUtils.@default(aQuery["corpus_lib_id"]);
            return new THuoYunCorpusWorker(cUri, termLibUid, corpusLibUid, TLangUtils.valdaviaLangFromLcid(aOrginLang), TLangUtils.valdaviaLangFromLcid(aTransLang));
        }

        public static readonly Uri cUri = new Uri("corpus:HuoYun");
    }

    sealed class TCorpusWorkerFactory_Debug : TCorpusWorkerFactory
    {
        public override TCorpusWorker Create(NameValueCollection aQuery, int aOrginLang, int aTransLang)
        {
            return new TDebugCorpusWorker(cUri);
        }

        public static readonly Uri cUri = new Uri("corpus:Debug");
    }
}
