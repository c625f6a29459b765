/*
 * Splits text into sentences using a configuration chosen by language, then splits each sentence's
 * leading and trailing blanks into separate pieces marked IsSpace. Callers can then keep the
 * whitespace while handling only the sentence text. Every piece keeps its offset into the original
 * text.
 */
using System;
using System.Collections.Generic;
using valdavia.draft_preprocess.business.tools.spliteSentence;
using valdavia.draft_preprocess.business.utils;

namespace valdavia.draft_preprocess.business.draft.nlp
{
    internal sealed class TSplitSentence
    {
        private TSplitSentenceConfig FConfig;

        public TSplitSentence(int aLang)
        {
            FConfig = TSplitSentenceUtils.getConfig(aLang);
        }

        /// <summary>
        /// Each segment yields up to three pieces in order: leading blanks, trimmed text, trailing
        /// blanks. For example, a segment "  Hi. " at offset 10 gives (10, 2, blanks), (12, 3,
        /// "Hi.") and (15, 1, blank). Empty segments and those without outer blanks pass through
        /// unchanged with IsSpace false.
        /// </summary>
        public List<TSentence> split(String aText)
        {
            List<TSentence> rRet = new List<TSentence>();

            var lSROList = TSplitSentenceUtils.splitSentence(FConfig, TStringUtils.@default(aText));
            if (lSROList == null) return rRet;
            foreach (var item in lSROList)
            {
                if (item.Length == 0)
                {
                    rRet.Add(new TSentence(item.Start, item.Length, item.Text, false));
                    continue;
                }

                string lText = item.Text;
                if (lText == null || lText.Length == 0)
                {
                    rRet.Add(new TSentence(item.Start, item.Length, item.Text, false));
                    continue;
                }

                int lTextLen = lText.Length;
                int lTextFirstNoSpaceIndex = lTextLen;
                // If no non-blank character is found, the index stays at the text length, so an
                // all-blank segment becomes a single IsSpace piece and the other two pieces are
                // skipped.
                for (int i = 0; i < lTextFirstNoSpaceIndex; i++)
                {
                    if (isSpaceChar(lText[i]))
                    {
                        continue;
                    }
                    lTextFirstNoSpaceIndex = i;
                    break;
                }

                // Exclusive end, one past the last non-blank character; it starts at the first
                // index, so it moves only when a non-blank character exists.
                int lTextLastNoSpaceIndex = lTextFirstNoSpaceIndex;
                for (int i = lTextLen - 1; i >= lTextFirstNoSpaceIndex; i--)
                {
                    if (isSpaceChar(lText[i]))
                    {
                        continue;
                    }
                    lTextLastNoSpaceIndex = i + 1;
                    break;
                }

                if (lTextFirstNoSpaceIndex == 0 && lTextLastNoSpaceIndex == lTextLen)
                {
                    rRet.Add(new TSentence(item.Start, item.Length, item.Text, false));
                    continue;
                }

                if (lTextFirstNoSpaceIndex > 0)
                {
                    int lFirstLen = lTextFirstNoSpaceIndex;
                    string lFirstText = lText.Substring(0, lFirstLen);
                    rRet.Add(new TSentence(item.Start, lFirstLen, lFirstText, true));
                }
                if (lTextLastNoSpaceIndex > lTextFirstNoSpaceIndex)
                {
                    int lMidLen = lTextLastNoSpaceIndex - lTextFirstNoSpaceIndex;
                    string lMidText = lText.Substring(lTextFirstNoSpaceIndex, lMidLen);
                    rRet.Add(new TSentence(item.Start + lTextFirstNoSpaceIndex, lMidLen, lMidText, false));
                }
                if (lTextLastNoSpaceIndex < lTextLen)
                {
                    int lLastLen = lTextLen - lTextLastNoSpaceIndex;
                    string lLastText = lText.Substring(lTextLastNoSpaceIndex, lLastLen);
                    rRet.Add(new TSentence(item.Start + lTextLastNoSpaceIndex, lLastLen, lLastText, true));
                }
            }
            return rRet;
        }
        /// <summary>
        /// Only the ASCII space, tab and ideographic space U+3000 count as blanks; line breaks and
        /// other whitespace stay inside the sentence text.
        /// </summary>
        private bool isSpaceChar(char aChar)
        {
            if (aChar == ' ') return true;
            if (aChar == '\t') return true;
            if (aChar == '\u3000') return true;
            return false;
        }

        /// <summary>
        /// One piece of split output: Start and Length locate it in the text passed to split, and
        /// IsSpace true marks a run of blanks split off a segment.
        /// </summary>
        public sealed class TSentence
        {
            public int Start { get; private set; }
            public int Length { get; private set; }
            public String Text { get; private set; }
            public bool IsSpace { get; private set; }
            internal TSentence(int aStart, int aLength, string aText, bool aIsSpace)
            {
                this.Start = aStart;
                this.Length = aLength;
                this.Text = aText;
                this.IsSpace = aIsSpace;
            }
        }
    }
}
