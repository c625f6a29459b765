/*
 * Holds the shared sentence model for document workers that walk a draft sentence by sentence and
 * hand each sentence to a visitor callback. While loading, concrete workers fill paragraph records
 * with sentence records, and doVisitSentence then drives the visitor over each paragraph. Each
 * sentence keeps its source text, any merged text used for translation and the translated result
 * in a TTransData record, and the visitor reads these through ISentenceData. The document record
 * carries the translation mode and the visitor, which must be set before doVisitSentence runs
 * because it calls the visitor without a null check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using valdavia.draft_preprocess.business.utils;

namespace valdavia.draft_preprocess.business.draft.document
{
    internal abstract partial class TDraftDocumentWorker
    {
        /// <summary>
        /// Any value other than None makes doVisitSentence run its second, colon-merging pass, and
        /// the shown code treats the two translating modes alike.
        /// </summary>
        internal enum TDocumentTransMode
        {
            None,
            ReplaceTrans,
            ContrastTrans
        }

        internal interface IDocumentData
        {
            void setTransMode(TDocumentTransMode aMode);
            void setTransFontName(string aFontName);
        }

        internal interface ISentenceData
        {
            string Sentence { get; }
            bool IsNoLang { get; }
            bool IsTransed { get; }
            string TransSentence { get; }
        }

        /// <summary>
        /// Called once for each sentence that still needs translation, and again for a sentence
        /// whose text has been merged with the colon-ended sentence before it.
        /// </summary>
        internal delegate void TVisitSentenceFunc(IDocumentData aDocumentData, IParagraphData aParagraphData, ISentenceData aSenteceData);

        protected abstract class TDocumentDataBase : IDocumentData
        {
            internal TDocumentDataBase()
            {
                TransMode = TDocumentTransMode.None;
                TransFontName = string.Empty;
                VisitSentenceFunc = null;
            }

            internal TDocumentTransMode TransMode { get; private set; }

            internal string TransFontName { get; private set; }

            internal TVisitSentenceFunc VisitSentenceFunc { get; set; }

            public void setTransMode(TDocumentTransMode aMode)
            {
                TransMode = aMode;
            }

            public void setTransFontName(string aFontName)
            {
                TransFontName = aFontName;
            }
        }

        protected abstract class TParagraphDataBase : IParagraphData
        {
            internal TParagraphDataBase()
            {
                SentenceList = new List<ISentenceData>();
            }

            /// <summary>
            /// Resets the text, the sentences and the translated flag so the same paragraph object
            /// can be refilled for the next paragraph.
            /// </summary>
            internal virtual void Clear()
            {
                Text = null;
                SentenceList.Clear();
                Transed = false;
            }

            internal string Text { get; set; }

            internal List<ISentenceData> SentenceList { get; private set; }

            internal bool Transed { get; set; }
        }

        /// <summary>
        /// Per-sentence translation state: Orgin is the source text, OrginForTrans is an optional
        /// merged text that replaces Orgin as translation input, and Trans holds the result once
        /// Transed is set.
        /// </summary>
        protected class TTransData
        {
            public TTransData()
            {
                Clear();
            }

            public void Clear()
            {
                Orgin = null;
                IsNoLang = false;
                NoNeedTrans = false;
                OrginForTrans = null;
                Trans = null;
                Transed = false;
            }
            
            public string Orgin { get; set; }

            public bool IsNoLang { get; set; }

            public bool NoNeedTrans { get; set; }

            public string OrginForTrans { get; set; }

            public string Trans { get; set; }

            public bool Transed { get; set; }

            public string textForTrans()
            {
                if (OrginForTrans != null)
                {
                    return OrginForTrans;
                }
                return Orgin.@default();
            }

            /// <summary>
            /// The order of preference is the translated text once Transed is set, then the merged
            /// text, then the source.
            /// </summary>
            public string text()
            {
                if (Transed)
                {
                    return Trans.@default();
                }
                else if (OrginForTrans != null)
                {
                    return OrginForTrans;
                }
                return Orgin.@default();
            }
        }

        protected abstract class TSentenceDataBase : ISentenceData
        {
            internal TSentenceDataBase()
            {
                TransData = new TTransData();

                TransData.Clear();
            }

            internal TTransData TransData { get; private set; }

            /// <summary>
            /// Reports the merged text while one is set, so a visitor sees the joined colon pair
            /// rather than the sentence alone.
            /// </summary>
            public string Sentence { get { return TransData.OrginForTrans == null ? TransData.Orgin : TransData.OrginForTrans; } }

            public bool IsNoLang { get { return TransData.IsNoLang; } }

            public bool IsNoNeedTrans { get { return TransData.NoNeedTrans; } }

            public bool IsTransed { get { return TransData.Transed; } }

            public string TransSentence { get { return TransData.Trans; } }
        }

        internal abstract void visitSentence(string aDocFileName, TVisitSentenceFunc aVisitFunc, Action<IDocumentData> aStartFunc, Action<IDocumentData> aComplateFunc);

        /// <summary>
        /// doVisitSentence calls this with an empty string to clear the earlier half of a
        /// translated colon pair.
        /// </summary>
        internal abstract void replaceSentenct(IDocumentData aDocmentData, IParagraphData aParagraphData, ISentenceData aSentenceData, string aText);
        
        internal abstract void saveDocment(IDocumentData aDocmentData, string aDocFileName);

        /// <summary>
        /// Returns true when the text holds only numbers and symbols: it is null or empty, or every
        /// character is a control character below 32, an ASCII digit or one of the listed ASCII
        /// punctuation marks. Any other character, including a space, a letter or a CJK character,
        /// makes it false. For example, "12.5%" gives true and "1 2" gives false.
        /// </summary>
        protected bool checkNoLangSentence(string aText)
        {
            if (aText == null || aText.Length == 0)
            {
                return true;
            }
            char[] chars = aText.ToCharArray();
            foreach (char c in chars)
            {
                if (c < 32 || (c >= '0' && c <= '9') ||
                    '~' == c || '`' == c || '!' == c || '@' == c || '#' == c || '$' == c || '%' == c || '^' == c || '&' == c || '*' == c || '(' == c || ')' == c || 
                    '-' == c || '_' == c || '=' == c || '+' == c || '[' == c || ']' == c || '{' == c || '}' == c || '\\' == c || ':' == c || ';' == c || '"' == c || 
                    '\'' == c  || '<' == c || '>' == c || ',' == c || '.' == c || '?' == c || '/' == c)
                {

                }
                else
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Each element is cast to TSentenceDataBase, so the list must hold only such records, and
        /// the flag is computed from the unmerged source text.
        /// </summary>
        protected void checkNoLangSentences(List<ISentenceData> aSentenceDataList)
        {
            if(aSentenceDataList == null){
                return;
            }
            foreach (TSentenceDataBase sentenceData in aSentenceDataList)
            {
                sentenceData.TransData.IsNoLang = checkNoLangSentence(sentenceData.TransData.Orgin);
            }
        }

        /// <summary>
        /// First pass: each sentence not marked NoNeedTrans goes to the visitor, in list order.
        /// </summary>
        protected void doVisitSentence(TDocumentDataBase aDocumentData, TParagraphDataBase aParagraphData)
        {
            foreach(TSentenceDataBase sentenceData in aParagraphData.SentenceList)
            {
                if (!sentenceData.TransData.NoNeedTrans)
                {
                    aDocumentData.VisitSentenceFunc(aDocumentData, aParagraphData, sentenceData);
                }
            }
            
            if (aDocumentData.TransMode == TDocumentTransMode.None)
            {
                return;
            }
            
            // The second pass starts at index 1 and compares each sentence with the one before it.
            // A pair is merged only when neither sentence is translated yet, they are not both
            // number-or-symbol only, they are not both exempt, and the earlier source text ends in
            // a full-width or ASCII colon.
            for (int i = 1, I = aParagraphData.SentenceList.Count; i < I; i++)
            {
                TSentenceDataBase sentenceData = aParagraphData.SentenceList[i] as TSentenceDataBase;
                if (sentenceData.TransData.Transed)
                {
                    continue;
                }

                TSentenceDataBase preSentenceData = aParagraphData.SentenceList[i - 1] as TSentenceDataBase;
                if (preSentenceData.TransData.Transed)
                {
                    continue;
                }

                if (preSentenceData.IsNoLang && sentenceData.IsNoLang)
                {
                    continue;
                }

                if (preSentenceData.TransData.NoNeedTrans && sentenceData.TransData.NoNeedTrans)
                {
                    continue;
                }
                
                string sentence = preSentenceData.TransData.Orgin;
                if (string.IsNullOrEmpty(sentence))
                {
                    continue;
                }

                char lastChar = sentence[sentence.Length - 1];
                if (lastChar != '：' && lastChar != ':')
                {
                    continue;
                }
                
                // Example: a previous sentence "Name:" and a current sentence "Bob" give
                // OrginForTrans "Name:Bob", and the visitor gets one more attempt on the joined
                // text.
                sentenceData.TransData.OrginForTrans = preSentenceData.TransData.Orgin + sentenceData.TransData.Orgin;
                aDocumentData.VisitSentenceFunc(aDocumentData, aParagraphData, sentenceData);
                // If that attempt succeeds, the earlier sentence is blanked through
                // replaceSentenct, because its text is now part of the current sentence's
                // translation. If it fails, the merge is undone so the current sentence keeps its
                // own text.
                if (sentenceData.TransData.Transed)
                {
                    replaceSentenct(aDocumentData, aParagraphData, preSentenceData, string.Empty);
                }
                else
                {
                    sentenceData.TransData.OrginForTrans = null;
                }
            }
        }

        /// <summary>
        /// Creates the parent directory of the target file when it does not exist, so that saving
        /// into a new folder can go ahead.
        /// </summary>
        protected void createFileDir(string aFileName)
        {
            string dir = Path.GetDirectoryName(aFileName);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }
    }
}
