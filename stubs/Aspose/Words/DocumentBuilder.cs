// Stand-in for Aspose.Words, written for this project (it is not Aspose's code).
// DocumentBuilder: an insertion point (before an inline node, or at the end of a paragraph)
// where text runs in the builder's Font and other nodes are inserted in order; moving to a merge
// field removes it. Font and Shading edit a run's w:rPr (w:rFonts, w:shd).
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
	public class DocumentBuilder
	{
		private Document FDocument;
		// new content goes before FBefore, or at the end of FContainer when FBefore is null
		private OpenXmlElement FContainer;
		private OpenXmlElement FBefore;
		private Font FFont = new Font(new W.RunProperties());

		public DocumentBuilder(Document aDocument)
		{
			FDocument = aDocument;
			FContainer = aDocument.FElement.Descendants<W.Paragraph>().FirstOrDefault();
		}

		public Font Font
		{
			get { return FFont; }
		}

		private void takeFormatting(OpenXmlElement aRun)
		{
			OpenXmlElement mProps = aRun == null ? null : TWordXml.child(aRun, "rPr");
			FFont.FProps = mProps != null ? (W.RunProperties)mProps.CloneNode(true) : new W.RunProperties();
		}

		// a paragraph: its end, in the formatting of its last run; an inline node: just before it
		public void MoveTo(Node aNode)
		{
			if (aNode is Paragraph)
			{
				FContainer = aNode.FElement;
				FBefore = null;
				takeFormatting(((Paragraph)aNode).childList().LastOrDefault(aChild => aChild is Run)?.FElement);
				return;
			}
			if (aNode is CompositeNode && !(aNode.FElement.Parent != null && aNode.FElement.Ancestors<W.Paragraph>().Any()))
			{
				throw new NotSupportedException("The Aspose.Words stand-in moves only to paragraphs and inline nodes.");
			}
			FContainer = aNode.FElement.Parent;
			FBefore = aNode.FElement;
			takeFormatting(aNode.FElement is W.Run ? aNode.FElement : aNode.FElement.Descendants<W.Run>().FirstOrDefault());
		}

		private void insert(OpenXmlElement aElement)
		{
			if (FBefore != null && FBefore.Parent != null)
			{
				FBefore.InsertBeforeSelf(aElement);
			}
			else if (FContainer != null)
			{
				FContainer.AppendChild(aElement);
			}
			else
			{
				throw new InvalidOperationException("The document has no paragraph to write into.");
			}
		}

		public void Write(string aText)
		{
			if (string.IsNullOrEmpty(aText))
			{
				return;
			}
			W.Run mRun = new W.Run();
			if (FFont.FProps.HasChildren)
			{
				mRun.AppendChild(FFont.FProps.CloneNode(true));
			}
			TWordXml.setRunText(mRun, aText);
			insert(mRun);
		}

		public void InsertNode(Node aNode)
		{
			Comment mComment = aNode as Comment;
			if (mComment != null)
			{
				mComment.attach();
			}
			if (aNode.FElement.Parent != null)
			{
				aNode.FElement.Remove();
			}
			insert(aNode.FElement);
		}

		// the first merge field of that name (in the row being merged, else in the document):
		// removes it and puts the insertion point where it stood
		public bool MoveToMergeField(string aFieldName)
		{
			TFieldInfo mField = null;
			if (FDocument.FMergeScope != null && FDocument.FMergeScope.Parent != null)
			{
				mField = TWordXml.mergeFields(FDocument.FMergeScope).FirstOrDefault(aField => string.Equals(aField.Name, aFieldName, StringComparison.OrdinalIgnoreCase));
			}
			if (mField == null)
			{
				mField = TWordXml.mergeFields(FDocument.FElement).FirstOrDefault(aField => string.Equals(aField.Name, aFieldName, StringComparison.OrdinalIgnoreCase));
			}
			if (mField == null)
			{
				return false;
			}
			OpenXmlElement mLast = mField.Runs[mField.Runs.Count - 1];
			FContainer = mLast.Parent;
			FBefore = mLast.NextSibling();
			takeFormatting(mField.Start);
			TWordXml.removeField(mField);
			return true;
		}
	}

	public class Font
	{
		private W.Run FRun;
		internal W.RunProperties FProps;

		internal Font(W.Run aRun)
		{
			FRun = aRun;
		}

		internal Font(W.RunProperties aProps)
		{
			FProps = aProps;
		}

		internal W.RunProperties props(bool aCreate)
		{
			if (FRun == null)
			{
				return FProps;
			}
			if (FRun.RunProperties == null && aCreate)
			{
				FRun.RunProperties = new W.RunProperties();
			}
			return FRun.RunProperties;
		}

		private W.RunFonts fonts()
		{
			W.RunProperties mProps = props(true);
			if (mProps.RunFonts == null)
			{
				mProps.RunFonts = new W.RunFonts();
			}
			return mProps.RunFonts;
		}

		private W.RunFonts current()
		{
			W.RunProperties mProps = props(false);
			return mProps == null ? null : mProps.RunFonts;
		}

		// a name set here replaces the theme font of that slot, which would win over it
		public string Name
		{
			get { return NameAscii; }
			set
			{
				NameAscii = value;
				NameOther = value;
			}
		}

		public string NameAscii
		{
			get { return current()?.Ascii?.Value; }
			set
			{
				W.RunFonts mFonts = fonts();
				mFonts.Ascii = value;
				mFonts.AsciiTheme = null;
			}
		}

		public string NameOther
		{
			get { return current()?.HighAnsi?.Value; }
			set
			{
				W.RunFonts mFonts = fonts();
				mFonts.HighAnsi = value;
				mFonts.HighAnsiTheme = null;
			}
		}

		public string NameFarEast
		{
			get { return current()?.EastAsia?.Value; }
			set
			{
				W.RunFonts mFonts = fonts();
				mFonts.EastAsia = value;
				mFonts.EastAsiaTheme = null;
			}
		}

		public string NameBi
		{
			get { return current()?.ComplexScript?.Value; }
			set
			{
				W.RunFonts mFonts = fonts();
				mFonts.ComplexScript = value;
				mFonts.ComplexScriptTheme = null;
			}
		}

		public Shading Shading
		{
			get { return new Shading(this); }
		}
	}

	public class Shading
	{
		private Font FFont;

		internal Shading(Font aFont)
		{
			FFont = aFont;
		}

		// w:shd's fill; Color.Empty when there is none or it is "auto"
		public Color BackgroundPatternColor
		{
			get
			{
				W.RunProperties mProps = FFont.props(false);
				string mFill = mProps?.Shading?.Fill?.Value;
				int mRgb;
				if (mFill == null || !int.TryParse(mFill, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out mRgb))
				{
					return Color.Empty;
				}
				return Color.FromArgb(255, Color.FromArgb(mRgb));
			}
			set
			{
				W.RunProperties mProps = FFont.props(!value.IsEmpty);
				if (mProps == null)
				{
					return;
				}
				mProps.Shading = value.IsEmpty ? null : new W.Shading
				{
					Val = W.ShadingPatternValues.Clear,
					Color = "auto",
					Fill = string.Format("{0:X2}{1:X2}{2:X2}", value.R, value.G, value.B)
				};
			}
		}
	}
}
