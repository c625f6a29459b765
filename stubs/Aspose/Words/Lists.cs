// Stand-in for Aspose.Words, written for this project (it is not Aspose's code).
// List numbering: which paragraphs are list items (w:numPr on the paragraph or its style), the
// labels Word shows for them, counted in document order over numbering.xml, and removing them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
	public class ListLabel
	{
		private Paragraph FParagraph;

		internal ListLabel(Paragraph aParagraph)
		{
			FParagraph = aParagraph;
		}

		public string LabelString
		{
			get
			{
				Document mDocument = FParagraph.FDocument;
				// When UpdateListLabels has not been called yet, this stub works out the labels of
				// all paragraphs on this first read and keeps them. In Aspose.Words, labels are
				// filled in by calling UpdateListLabels.
				if (mDocument.FListLabels == null)
				{
					mDocument.UpdateListLabels();
				}
				string mLabel;
				return mDocument.FListLabels.TryGetValue(FParagraph.FElement, out mLabel) ? mLabel : string.Empty;
			}
		}
	}

	public class ListFormat
	{
		private Paragraph FParagraph;

		internal ListFormat(Paragraph aParagraph)
		{
			FParagraph = aParagraph;
		}

		// drops the paragraph's own numbering, and numbers its style gives by numId 0
		public void RemoveNumbers()
		{
			W.Paragraph mParagraph = (W.Paragraph)FParagraph.FElement;
			if (mParagraph.ParagraphProperties != null)
			{
				mParagraph.ParagraphProperties.NumberingProperties = null;
			}
			if (TListNumbering.numberingOf(FParagraph.FDocument, mParagraph) != null)
			{
				if (mParagraph.ParagraphProperties == null)
				{
					mParagraph.ParagraphProperties = new W.ParagraphProperties();
				}
				mParagraph.ParagraphProperties.NumberingProperties = new W.NumberingProperties(new W.NumberingId { Val = 0 });
			}
			if (FParagraph.FDocument.FListLabels != null)
			{
				FParagraph.FDocument.FListLabels.Remove(mParagraph);
			}
		}
	}

	internal sealed class TListRef
	{
		internal string NumId;
		internal int Level;
		internal string AbstractId;
		internal OpenXmlElement Num;
		internal OpenXmlElement Abstract;
	}

	internal static class TListNumbering
	{
		private static OpenXmlElement pPr(OpenXmlElement aElement)
		{
			return TWordXml.child(aElement, "pPr");
		}

		private static OpenXmlElement style(Document aDocument, string aStyleId)
		{
			W.Styles mStyles = aDocument.MainPart.StyleDefinitionsPart?.Styles;
			if (mStyles == null || aStyleId == null)
			{
				return null;
			}
			return mStyles.Elements<W.Style>().FirstOrDefault(aStyle => TWordXml.attr(aStyle, "styleId") == aStyleId);
		}

		// the w:numPr a style gives, following basedOn
		private static OpenXmlElement styleNumPr(Document aDocument, string aStyleId)
		{
			for (int mDepth = 0; mDepth < 10 && aStyleId != null; mDepth++)
			{
				OpenXmlElement mStyle = style(aDocument, aStyleId);
				OpenXmlElement mNumPr = TWordXml.child(pPr(mStyle), "numPr");
				if (mNumPr != null)
				{
					return mNumPr;
				}
				aStyleId = TWordXml.attr(TWordXml.child(mStyle, "basedOn"), "val");
			}
			return null;
		}

		private static OpenXmlElement num(W.Numbering aNumbering, string aNumId)
		{
			return aNumbering.Elements<W.NumberingInstance>().FirstOrDefault(aNum => TWordXml.attr(aNum, "numId") == aNumId);
		}

		private static OpenXmlElement abstractNum(W.Numbering aNumbering, string aAbstractId)
		{
			return aNumbering.Elements<W.AbstractNum>().FirstOrDefault(aNum => TWordXml.attr(aNum, "abstractNumId") == aAbstractId);
		}

		internal static TListRef numberingOf(Document aDocument, W.Paragraph aParagraph)
		{
			W.Numbering mNumbering = aDocument.MainPart.NumberingDefinitionsPart?.Numbering;
			if (mNumbering == null)
			{
				return null;
			}
			OpenXmlElement mNumPr = TWordXml.child(pPr(aParagraph), "numPr");
			string mNumId = TWordXml.attr(TWordXml.child(mNumPr, "numId"), "val");
			string mLevel = TWordXml.attr(TWordXml.child(mNumPr, "ilvl"), "val");
			if (mNumId == null)
			{
				OpenXmlElement mStyleNumPr = styleNumPr(aDocument, TWordXml.attr(TWordXml.child(pPr(aParagraph), "pStyle"), "val"));
				mNumId = TWordXml.attr(TWordXml.child(mStyleNumPr, "numId"), "val");
				mLevel = mLevel ?? TWordXml.attr(TWordXml.child(mStyleNumPr, "ilvl"), "val");
			}
			TListRef mRef = new TListRef { NumId = mNumId, Num = num(mNumbering, mNumId) };
			if (mNumId == null || mNumId == "0" || mRef.Num == null)
			{
				return null;
			}
			int mValue;
			mRef.Level = int.TryParse(mLevel, out mValue) ? Math.Max(0, Math.Min(8, mValue)) : 0;
			mRef.AbstractId = TWordXml.attr(TWordXml.child(mRef.Num, "abstractNumId"), "val");
			mRef.Abstract = abstractNum(mNumbering, mRef.AbstractId);
			// a list style: the abstract numbering links to a style whose numbering holds the levels
			string mLink = TWordXml.attr(TWordXml.child(mRef.Abstract, "numStyleLink"), "val");
			if (mLink != null)
			{
				OpenXmlElement mLinked = num(mNumbering, TWordXml.attr(TWordXml.child(styleNumPr(aDocument, mLink), "numId"), "val"));
				if (mLinked != null)
				{
					mRef.AbstractId = TWordXml.attr(TWordXml.child(mLinked, "abstractNumId"), "val");
					mRef.Abstract = abstractNum(mNumbering, mRef.AbstractId);
				}
			}
			return mRef.Abstract == null ? null : mRef;
		}

		private static OpenXmlElement overrideOf(TListRef aRef, int aLevel)
		{
			return aRef.Num.ChildElements.FirstOrDefault(aElement => TWordXml.isW(aElement, "lvlOverride") && TWordXml.attr(aElement, "ilvl") == aLevel.ToString());
		}

		private static OpenXmlElement level(TListRef aRef, int aLevel)
		{
			OpenXmlElement mLevel = TWordXml.child(overrideOf(aRef, aLevel), "lvl");
			return mLevel ?? aRef.Abstract.ChildElements.FirstOrDefault(aElement => TWordXml.isW(aElement, "lvl") && TWordXml.attr(aElement, "ilvl") == aLevel.ToString());
		}

		private static int start(TListRef aRef, int aLevel)
		{
			int mValue;
			return int.TryParse(TWordXml.attr(TWordXml.child(level(aRef, aLevel), "start"), "val"), out mValue) ? mValue : 0;
		}

		internal static Dictionary<OpenXmlElement, string> labels(Document aDocument)
		{
			Dictionary<OpenXmlElement, string> mLabels = new Dictionary<OpenXmlElement, string>(ReferenceEqualityComparer.Instance);
			Dictionary<string, int?[]> mCounters = new Dictionary<string, int?[]>();
			HashSet<string> mOverridden = new HashSet<string>();
			foreach (W.Paragraph mParagraph in aDocument.FElement.Descendants<W.Paragraph>())
			{
				TListRef mRef = numberingOf(aDocument, mParagraph);
				if (mRef == null || mParagraph.Ancestors().Any(aElement => TWordXml.isW(aElement, "txbxContent") || TWordXml.isW(aElement, "del")))
				{
					continue;
				}
				int?[] mCounter;
				if (!mCounters.TryGetValue(mRef.AbstractId, out mCounter))
				{
					mCounter = new int?[9];
					mCounters[mRef.AbstractId] = mCounter;
				}
				int mLevel = mRef.Level;
				int mOverride;
				// a w:num that restarts a level does so where it is first used
				if (int.TryParse(TWordXml.attr(TWordXml.child(overrideOf(mRef, mLevel), "startOverride"), "val"), out mOverride)
					&& mOverridden.Add(mRef.NumId + ":" + mLevel))
				{
					mCounter[mLevel] = mOverride - 1;
				}
				mCounter[mLevel] = mCounter[mLevel] == null ? start(mRef, mLevel) : mCounter[mLevel] + 1;
				for (int mDeeper = mLevel + 1; mDeeper < 9; mDeeper++)
				{
					mCounter[mDeeper] = null;
				}

				OpenXmlElement mLvl = level(mRef, mLevel);
				string mText = TWordXml.attr(TWordXml.child(mLvl, "lvlText"), "val") ?? string.Empty;
				if (TWordXml.attr(TWordXml.child(mLvl, "numFmt"), "val") == "bullet")
				{
					mLabels[mParagraph] = mText;
					continue;
				}
				OpenXmlElement mLegal = TWordXml.child(mLvl, "isLgl");
				bool mIsLegal = mLegal != null && TWordXml.attr(mLegal, "val") != "0" && TWordXml.attr(mLegal, "val") != "false";
				StringBuilder mSb = new StringBuilder();
				for (int mIndex = 0; mIndex < mText.Length; mIndex++)
				{
					if (mText[mIndex] == '%' && mIndex + 1 < mText.Length && mText[mIndex + 1] >= '1' && mText[mIndex + 1] <= '9')
					{
						int mRefLevel = mText[++mIndex] - '1';
						string mFormat = TWordXml.attr(TWordXml.child(level(mRef, mRefLevel), "numFmt"), "val") ?? "decimal";
						mSb.Append(format(mCounter[mRefLevel] ?? start(mRef, mRefLevel), mIsLegal ? "decimal" : mFormat));
					}
					else
					{
						mSb.Append(mText[mIndex]);
					}
				}
				mLabels[mParagraph] = mSb.ToString();
			}
			return mLabels;
		}

		private static string roman(int aValue)
		{
			int[] mValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
			string[] mDigits = { "m", "cm", "d", "cd", "c", "xc", "l", "xl", "x", "ix", "v", "iv", "i" };
			StringBuilder mSb = new StringBuilder();
			for (int mIndex = 0; mIndex < mValues.Length; mIndex++)
			{
				for (; aValue >= mValues[mIndex]; aValue -= mValues[mIndex])
				{
					mSb.Append(mDigits[mIndex]);
				}
			}
			return mSb.ToString();
		}

		private static string chinese(int aValue)
		{
			const string mDigits = "〇一二三四五六七八九";
			if (aValue < 10)
			{
				return mDigits[aValue].ToString();
			}
			return (aValue >= 20 ? mDigits[aValue / 10].ToString() : string.Empty) + "十" + (aValue % 10 > 0 ? mDigits[aValue % 10].ToString() : string.Empty);
		}

		internal static string format(int aValue, string aFormat)
		{
			if (aValue <= 0 && aFormat != "decimal" && aFormat != "decimalZero")
			{
				return aValue.ToString();
			}
			switch (aFormat)
			{
				case "lowerLetter":
				case "upperLetter":
					string mLetters = new string((char)('a' + (aValue - 1) % 26), (aValue - 1) / 26 + 1);
					return aFormat == "upperLetter" ? mLetters.ToUpperInvariant() : mLetters;
				case "lowerRoman":
					return roman(aValue);
				case "upperRoman":
					return roman(aValue).ToUpperInvariant();
				case "decimalZero":
					return aValue < 10 ? "0" + aValue : aValue.ToString();
				case "none":
					return string.Empty;
				case "chineseCounting":
				case "chineseCountingThousand":
				case "japaneseCounting":
				case "taiwaneseCounting":
					return aValue < 100 ? chinese(aValue) : aValue.ToString();
				case "ideographTraditional":
					return aValue <= 10 ? "甲乙丙丁戊己庚辛壬癸"[aValue - 1].ToString() : aValue.ToString();
				case "decimalEnclosedCircle":
				case "decimalEnclosedCircleChinese":
					return aValue <= 20 ? ((char)(0x2460 + aValue - 1)).ToString() : aValue.ToString();
				// Any number format not listed above, such as ordinal or cardinalText, comes out
				// as plain decimal digits in this stub. Aspose.Words renders its other number
				// styles in their own form, for example "1st" for an ordinal.
				default:
					return aValue.ToString();
			}
		}
	}
}
