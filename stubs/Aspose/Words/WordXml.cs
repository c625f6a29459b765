// Stand-in for Aspose.Words, written for this project (it is not Aspose's code).
// Helpers on the WordprocessingML DOM of DocumentFormat.OpenXml: the load-time normalisation
// (one kind of content a run, simple fields made complex), run text, walking in document
// order and reading complex fields (type, merge field name, result, their runs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using Aspose.Words.Fields;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
	internal enum TRunKind
	{
		None,
		Text,
		FieldCode,
		FieldChar,
		CommentReference,
		Other
	}

	internal sealed class TFieldInfo
	{
		internal FieldType Type = FieldType.FieldNone;
		internal string Code = string.Empty;
		internal string Name = string.Empty;
		internal string Result = string.Empty;
		internal OpenXmlElement Start;
		internal OpenXmlElement End;
		internal List<OpenXmlElement> Runs = new List<OpenXmlElement>();
	}

	internal static class TWordXml
	{
		internal const string WNS = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

		private static readonly HashSet<string> FTransparent = new HashSet<string>
		{
			"hyperlink", "ins", "moveTo", "sdt", "sdtContent", "customXml", "dir", "bdo", "fldSimple"
		};

		internal static bool isW(OpenXmlElement aElement, string aLocalName)
		{
			return aElement != null && aElement.LocalName == aLocalName && aElement.NamespaceUri == WNS;
		}

		// inline or block wrappers whose content stands in their parent as plain nodes
		internal static bool isTransparent(OpenXmlElement aElement)
		{
			return aElement.NamespaceUri == WNS && FTransparent.Contains(aElement.LocalName);
		}

		internal static string attr(OpenXmlElement aElement, string aLocalName)
		{
			if (aElement == null)
			{
				return null;
			}
			foreach (OpenXmlAttribute mAttr in aElement.GetAttributes())
			{
				if (mAttr.LocalName == aLocalName && mAttr.NamespaceUri == WNS)
				{
					return mAttr.Value;
				}
			}
			return null;
		}

		internal static OpenXmlElement child(OpenXmlElement aElement, string aLocalName)
		{
			return aElement == null ? null : aElement.ChildElements.FirstOrDefault(aChild => isW(aChild, aLocalName));
		}

		internal static TRunKind contentKind(OpenXmlElement aElement)
		{
			if (aElement.NamespaceUri != WNS)
			{
				return TRunKind.Other;
			}
			switch (aElement.LocalName)
			{
				case "rPr":
					return TRunKind.None;
				case "t":
				case "tab":
				case "cr":
				case "noBreakHyphen":
				case "softHyphen":
					return TRunKind.Text;
				case "br":
					string mType = attr(aElement, "type");
					return mType == null || mType == "textWrapping" ? TRunKind.Text : TRunKind.Other;
				case "instrText":
					return TRunKind.FieldCode;
				case "fldChar":
					return TRunKind.FieldChar;
				case "commentReference":
					return TRunKind.CommentReference;
				default:
					return TRunKind.Other;
			}
		}

		// the kind of a normalised run; an empty run counts as text
		internal static TRunKind runKind(OpenXmlElement aRun)
		{
			TRunKind mResult = TRunKind.Text;
			foreach (OpenXmlElement mChild in aRun.ChildElements)
			{
				TRunKind mKind = contentKind(mChild);
				if (mKind != TRunKind.None && (mResult == TRunKind.Text || mKind == TRunKind.FieldChar))
				{
					mResult = mKind;
				}
			}
			return mResult;
		}

		internal static string fieldCharType(OpenXmlElement aRun)
		{
			return aRun is W.Run ? attr(child(aRun, "fldChar"), "fldCharType") : null;
		}

		internal static string runText(OpenXmlElement aRun)
		{
			StringBuilder mSb = new StringBuilder();
			foreach (OpenXmlElement mChild in aRun.ChildElements)
			{
				if (mChild.NamespaceUri != WNS)
				{
					continue;
				}
				switch (mChild.LocalName)
				{
					case "t":
					case "instrText":
						mSb.Append(mChild.InnerText);
						break;
					case "tab":
						mSb.Append('\t');
						break;
					case "br":
					case "cr":
						mSb.Append(ControlChar.LineBreak);
						break;
					case "noBreakHyphen":
						mSb.Append('\u2011');
						break;
				}
			}
			return mSb.ToString();
		}

		// replaces the run's content (not its w:rPr) by aText: tab "\t", line break "\v" or a new line
		internal static void setRunText(OpenXmlElement aRun, string aText)
		{
			bool mCode = runKind(aRun) == TRunKind.FieldCode;
			foreach (OpenXmlElement mChild in aRun.ChildElements.ToList())
			{
				if (!(mChild is W.RunProperties))
				{
					mChild.Remove();
				}
			}
			aText = aText ?? string.Empty;
			if (mCode)
			{
				aRun.AppendChild(new W.FieldCode(aText) { Space = SpaceProcessingModeValues.Preserve });
				return;
			}
			StringBuilder mSb = new StringBuilder();
			Action mFlush = () =>
			{
				if (mSb.Length > 0)
				{
					aRun.AppendChild(new W.Text(mSb.ToString()) { Space = SpaceProcessingModeValues.Preserve });
					mSb.Clear();
				}
			};
			for (int mIndex = 0; mIndex < aText.Length; mIndex++)
			{
				char mChar = aText[mIndex];
				if (mChar == '\t')
				{
					mFlush();
					aRun.AppendChild(new W.TabChar());
				}
				else if (mChar == '\v' || mChar == '\n' || mChar == '\r')
				{
					if (mChar == '\r' && mIndex + 1 < aText.Length && aText[mIndex + 1] == '\n')
					{
						mIndex++;
					}
					mFlush();
					aRun.AppendChild(new W.Break());
				}
				else
				{
					mSb.Append(mChar);
				}
			}
			mFlush();
		}

		internal static void normalise(OpenXmlElement aBody)
		{
			// 0 runs under elements the SDK does not type (w:smartTag) are read again as typed runs
			foreach (OpenXmlElement mUnknown in aBody.Descendants().Where(aElement => aElement is OpenXmlUnknownElement && isW(aElement, "r")).ToList())
			{
				mUnknown.InsertBeforeSelf(new W.Run(mUnknown.OuterXml));
				mUnknown.Remove();
			}

			// 1 simple fields become complex fields, so that they read as FieldStart .. FieldEnd
			foreach (W.SimpleField mSimple in aBody.Descendants<W.SimpleField>().ToList())
			{
				W.RunProperties mProps = mSimple.Descendants<W.RunProperties>().FirstOrDefault();
				Func<OpenXmlElement, W.Run> mMake = (OpenXmlElement aContent) =>
				{
					W.Run mRun = new W.Run();
					if (mProps != null)
					{
						mRun.AppendChild(mProps.CloneNode(true));
					}
					mRun.AppendChild(aContent);
					return mRun;
				};
				mSimple.InsertBeforeSelf(mMake(new W.FieldChar { FieldCharType = W.FieldCharValues.Begin }));
				mSimple.InsertBeforeSelf(mMake(new W.FieldCode(" " + attr(mSimple, "instr") + " ") { Space = SpaceProcessingModeValues.Preserve }));
				mSimple.InsertBeforeSelf(mMake(new W.FieldChar { FieldCharType = W.FieldCharValues.Separate }));
				foreach (OpenXmlElement mChild in mSimple.ChildElements.ToList())
				{
					if (!isW(mChild, "fldData"))
					{
						mChild.Remove();
						mSimple.InsertBeforeSelf(mChild);
					}
				}
				mSimple.InsertBeforeSelf(mMake(new W.FieldChar { FieldCharType = W.FieldCharValues.End }));
				mSimple.Remove();
			}

			// 2 one kind of content a run
			foreach (W.Run mRun in aBody.Descendants<W.Run>().ToList())
			{
				List<List<OpenXmlElement>> mGroups = new List<List<OpenXmlElement>>();
				TRunKind mLast = TRunKind.None;
				foreach (OpenXmlElement mChild in mRun.ChildElements.ToList())
				{
					TRunKind mKind = contentKind(mChild);
					if (mKind == TRunKind.None)
					{
						continue;
					}
					if (isW(mChild, "lastRenderedPageBreak"))
					{
						mChild.Remove();
						continue;
					}
					if (mKind != mLast || mKind == TRunKind.FieldChar || mKind == TRunKind.CommentReference)
					{
						mGroups.Add(new List<OpenXmlElement>());
						mLast = mKind;
					}
					mGroups[mGroups.Count - 1].Add(mChild);
				}
				if (mGroups.Count < 2)
				{
					continue;
				}
				foreach (List<OpenXmlElement> mGroup in mGroups)
				{
					OpenXmlElement mNew = mRun.CloneNode(false);
					if (mRun.RunProperties != null)
					{
						mNew.AppendChild(mRun.RunProperties.CloneNode(true));
					}
					foreach (OpenXmlElement mChild in mGroup)
					{
						mChild.Remove();
						mNew.AppendChild(mChild);
					}
					mRun.InsertBeforeSelf(mNew);
				}
				mRun.Remove();
			}
		}

		// walking in document order; runs and deleted content are not entered
		private static bool isLeaf(OpenXmlElement aElement)
		{
			return aElement is W.Run || isW(aElement, "del") || isW(aElement, "moveFrom");
		}

		internal static OpenXmlElement next(OpenXmlElement aElement, OpenXmlElement aRoot)
		{
			if (aElement == aRoot || (!isLeaf(aElement) && aElement.FirstChild != null))
			{
				return aElement.FirstChild;
			}
			for (OpenXmlElement mElement = aElement; mElement != null && mElement != aRoot; mElement = mElement.Parent)
			{
				OpenXmlElement mSibling = mElement.NextSibling();
				if (mSibling != null)
				{
					return mSibling;
				}
			}
			return null;
		}

		private static OpenXmlElement previous(OpenXmlElement aElement, OpenXmlElement aRoot)
		{
			if (aElement == aRoot)
			{
				return null;
			}
			OpenXmlElement mElement = aElement.PreviousSibling();
			if (mElement == null)
			{
				return aElement.Parent == aRoot ? null : aElement.Parent;
			}
			while (!isLeaf(mElement) && mElement.LastChild != null)
			{
				mElement = mElement.LastChild;
			}
			return mElement;
		}

		internal static OpenXmlElement root(OpenXmlElement aElement)
		{
			OpenXmlElement mElement = aElement;
			while (mElement.Parent != null && !(mElement is W.Body))
			{
				mElement = mElement.Parent;
			}
			return mElement;
		}

		// the field start that belongs to a separator or an end
		internal static OpenXmlElement fieldStartOf(OpenXmlElement aFieldChar)
		{
			OpenXmlElement mRoot = root(aFieldChar);
			int mDepth = 0;
			for (OpenXmlElement mElement = aFieldChar; mElement != null; mElement = previous(mElement, mRoot))
			{
				string mType = mElement == aFieldChar ? null : fieldCharType(mElement);
				if (mType == "end")
				{
					mDepth++;
				}
				else if (mType == "begin")
				{
					if (mDepth == 0)
					{
						return mElement;
					}
					mDepth--;
				}
			}
			return aFieldChar;
		}

		internal static TFieldInfo scanField(OpenXmlElement aStart)
		{
			TFieldInfo mInfo = new TFieldInfo { Start = aStart };
			OpenXmlElement mRoot = root(aStart);
			StringBuilder mCode = new StringBuilder();
			StringBuilder mResult = new StringBuilder();
			List<bool> mNested = new List<bool>();
			bool mInResult = false;
			List<OpenXmlElement> mRuns = new List<OpenXmlElement> { aStart };
			for (OpenXmlElement mElement = next(aStart, mRoot); mElement != null; mElement = next(mElement, mRoot))
			{
				if (!(mElement is W.Run))
				{
					continue;
				}
				mRuns.Add(mElement);
				string mType = fieldCharType(mElement);
				if (mType == "begin")
				{
					mNested.Add(false);
				}
				else if (mType == "separate")
				{
					if (mNested.Count == 0)
					{
						mInResult = true;
					}
					else
					{
						mNested[mNested.Count - 1] = true;
					}
				}
				else if (mType == "end")
				{
					if (mNested.Count == 0)
					{
						mInfo.End = mElement;
						break;
					}
					mNested.RemoveAt(mNested.Count - 1);
				}
				else if (mNested.Count == 0 && !mInResult)
				{
					if (runKind(mElement) == TRunKind.FieldCode)
					{
						mCode.Append(runText(mElement));
					}
				}
				else if (mInResult && !mNested.Contains(false) && runKind(mElement) == TRunKind.Text)
				{
					mResult.Append(runText(mElement));
				}
			}
			// a field without its end is taken as its start alone, so that nothing more is removed
			mInfo.Runs = mInfo.End != null ? mRuns : new List<OpenXmlElement> { aStart };
			mInfo.Code = mCode.ToString().Trim();
			mInfo.Result = mResult.ToString();
			int mSpace = mInfo.Code.IndexOfAny(new char[] { ' ', '\t' });
			string mWord = (mSpace < 0 ? mInfo.Code : mInfo.Code.Substring(0, mSpace)).ToUpperInvariant();
			string mRest = mSpace < 0 ? string.Empty : mInfo.Code.Substring(mSpace).Trim();
			switch (mWord)
			{
				case "TOC": mInfo.Type = FieldType.FieldTOC; break;
				case "TOA": mInfo.Type = FieldType.FieldTOA; break;
				case "PAGE": mInfo.Type = FieldType.FieldPage; break;
				case "NUMPAGES": mInfo.Type = FieldType.FieldNumPages; break;
				case "SECTIONPAGES": mInfo.Type = FieldType.FieldSectionPages; break;
				case "PAGEREF": mInfo.Type = FieldType.FieldPageRef; break;
				case "MERGEFIELD": mInfo.Type = FieldType.FieldMergeField; break;
			}
			if (mInfo.Type == FieldType.FieldMergeField)
			{
				if (mRest.StartsWith("\""))
				{
					int mQuote = mRest.IndexOf('"', 1);
					mInfo.Name = mQuote < 0 ? mRest.Substring(1) : mRest.Substring(1, mQuote - 1);
				}
				else
				{
					mSpace = mRest.IndexOfAny(new char[] { ' ', '\t' });
					mInfo.Name = mSpace < 0 ? mRest : mRest.Substring(0, mSpace);
				}
			}
			return mInfo;
		}

		// the merge fields under aRoot in document order
		internal static List<TFieldInfo> mergeFields(OpenXmlElement aRoot)
		{
			List<TFieldInfo> mList = new List<TFieldInfo>();
			foreach (W.Run mRun in aRoot.Descendants<W.Run>())
			{
				if (fieldCharType(mRun) == "begin")
				{
					TFieldInfo mInfo = scanField(mRun);
					if (mInfo.Type == FieldType.FieldMergeField)
					{
						mList.Add(mInfo);
					}
				}
			}
			return mList;
		}

		internal static void removeField(TFieldInfo aField)
		{
			foreach (OpenXmlElement mRun in aField.Runs)
			{
				mRun.Remove();
			}
		}
	}
}
