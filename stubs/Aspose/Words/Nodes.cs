// Stand-in for Aspose.Words, written for this project (it is not Aspose's code).
// The node model: each node wraps an element of the document's OpenXML DOM (w:p, w:tbl, w:tr,
// w:tc, w:smartTag, w:r) and finds its parent and children from it; the wrappers of hyperlinks,
// insertions, content controls and the like are looked through. Child lists are snapshots.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DocumentFormat.OpenXml;
using Aspose.Words.Fields;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
	/// <summary>
	/// Only these node types exist here, unlike Aspose's NodeType, which also has Section, Body,
	/// Shape and many more.
	/// </summary>
	public enum NodeType
	{
		Document,
		Paragraph,
		Run,
		FieldStart,
		FieldSeparator,
		FieldEnd,
		SmartTag,
		Comment,
		Table,
		Row,
		Cell
	}

	/// <summary>
	/// Only Text is offered here, unlike Aspose, which has a save format for each file type it
	/// writes.
	/// </summary>
	public enum SaveFormat
	{
		Text
	}

	/// <summary>
	/// There is no Stop member, unlike Aspose, and the Accept methods here ignore what a visit
	/// returns, so SkipThisNode changes nothing.
	/// </summary>
	public enum VisitorAction
	{
		Continue,
		SkipThisNode
	}

	public static class ControlChar
	{
		public const string Cr = "\r";
		public const string Lf = "\n";
		public const string CrLf = "\r\n";
		public const string LineBreak = "\v";
	}

	public abstract class DocumentVisitor
	{
		public virtual VisitorAction VisitRun(Run aRun)
		{
			return VisitorAction.Continue;
		}

		public virtual VisitorAction VisitFieldStart(FieldStart aFieldStart)
		{
			return VisitorAction.Continue;
		}

		public virtual VisitorAction VisitFieldEnd(FieldEnd aFieldEnd)
		{
			return VisitorAction.Continue;
		}

		public virtual VisitorAction VisitCommentStart(Comment aComment)
		{
			return VisitorAction.Continue;
		}
	}

	public abstract class Node
	{
		internal Document FDocument;
		internal OpenXmlElement FElement;

		public abstract NodeType NodeType { get; }

		/// <summary>
		/// Inside a content control this gives the paragraph or cell around it, whereas Aspose
		/// gives the StructuredDocumentTag.
		/// </summary>
		public CompositeNode ParentNode
		{
			get
			{
				for (OpenXmlElement mElement = FElement.Parent; mElement != null; mElement = mElement.Parent)
				{
					if (!TWordXml.isTransparent(mElement))
					{
						return FDocument.wrap(mElement) as CompositeNode;
					}
				}
				return null;
			}
		}

		public void Remove()
		{
			if (FElement.Parent != null)
			{
				FElement.Remove();
			}
		}

		public Node Clone(bool aDeep)
		{
			OpenXmlElement mElement = FElement.CloneNode(true);
			if (!aDeep && this is CompositeNode)
			{
				foreach (OpenXmlElement mChild in new List<OpenXmlElement>(mElement.ChildElements))
				{
					if (TWordXml.isTransparent(mChild) || FDocument.wrap(mChild) != null)
					{
						mChild.Remove();
					}
				}
			}
			return FDocument.wrap(mElement);
		}

		public virtual string GetText()
		{
			return string.Empty;
		}

		/// <summary>
		/// aFormat is ignored; the result is always the plain text built by appendPlainText.
		/// </summary>
		public string ToString(SaveFormat aFormat)
		{
			StringBuilder mSb = new StringBuilder();
			appendPlainText(mSb);
			return mSb.ToString();
		}

		// text as a plain text file shows it: field codes left out, paragraphs ended by CrLf
		internal virtual void appendPlainText(StringBuilder aSb)
		{
		}

		public virtual bool Accept(DocumentVisitor aVisitor)
		{
			return true;
		}
	}

	public abstract class CompositeNode : Node, IEnumerable<Node>
	{
		internal List<Node> childList()
		{
			List<Node> mList = new List<Node>();
			collect(FElement, mList);
			return mList;
		}

		private void collect(OpenXmlElement aParent, List<Node> aList)
		{
			foreach (OpenXmlElement mElement in aParent.ChildElements)
			{
				if (TWordXml.isTransparent(mElement))
				{
					collect(mElement, aList);
					continue;
				}
				Node mNode = FDocument.wrap(mElement);
				if (mNode != null)
				{
					aList.Add(mNode);
				}
			}
		}

		public NodeCollection ChildNodes
		{
			get { return new NodeCollection(childList()); }
		}

		public Node FirstChild
		{
			get
			{
				List<Node> mList = childList();
				return mList.Count > 0 ? mList[0] : null;
			}
		}

		public bool HasChildNodes
		{
			get { return FirstChild != null; }
		}

		public int Count
		{
			get { return childList().Count; }
		}

		public IEnumerator<Node> GetEnumerator()
		{
			return childList().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// A negative aIndex never matches here and gives null, whereas Aspose counts a negative
		/// index from the end.
		/// </summary>
		public Node GetChild(NodeType aNodeType, int aIndex, bool aDeep)
		{
			int mCount = 0;
			foreach (Node mNode in descendants(aDeep))
			{
				if (mNode.NodeType == aNodeType && mCount++ == aIndex)
				{
					return mNode;
				}
			}
			return null;
		}

		private IEnumerable<Node> descendants(bool aDeep)
		{
			foreach (Node mNode in childList())
			{
				yield return mNode;
				CompositeNode mComposite = mNode as CompositeNode;
				if (aDeep && mComposite != null)
				{
					foreach (Node mChild in mComposite.descendants(true))
					{
						yield return mChild;
					}
				}
			}
		}

		public override string GetText()
		{
			StringBuilder mSb = new StringBuilder();
			foreach (Node mNode in childList())
			{
				mSb.Append(mNode.GetText());
			}
			return mSb.ToString();
		}

		internal override void appendPlainText(StringBuilder aSb)
		{
			foreach (Node mNode in childList())
			{
				mNode.appendPlainText(aSb);
			}
		}

		/// <summary>
		/// Only the children are visited, and the composite itself gets no start or end visit,
		/// unlike Aspose's VisitParagraphStart and VisitParagraphEnd.
		/// </summary>
		public override bool Accept(DocumentVisitor aVisitor)
		{
			foreach (Node mNode in childList())
			{
				mNode.Accept(aVisitor);
			}
			return true;
		}
	}

	public class NodeCollection : IEnumerable<Node>
	{
		internal List<Node> FList;

		internal NodeCollection(List<Node> aList)
		{
			FList = aList;
		}

		public int Count
		{
			get { return FList.Count; }
		}

		public Node this[int aIndex]
		{
			get { return FList[aIndex]; }
		}

		public IEnumerator<Node> GetEnumerator()
		{
			return FList.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class Paragraph : CompositeNode
	{
		public override NodeType NodeType
		{
			get { return NodeType.Paragraph; }
		}

		public bool IsListItem
		{
			get { return TListNumbering.numberingOf(FDocument, (W.Paragraph)FElement) != null; }
		}

		public ListLabel ListLabel
		{
			get { return new ListLabel(this); }
		}

		public ListFormat ListFormat
		{
			get { return new ListFormat(this); }
		}

		public override string GetText()
		{
			return base.GetText() + ControlChar.Cr;
		}

		internal override void appendPlainText(StringBuilder aSb)
		{
			base.appendPlainText(aSb);
			aSb.Append(ControlChar.CrLf);
		}
	}

	// a run of text (w:t, tab, line break) or of field code (w:instrText)
	public class Run : Node
	{
		public override NodeType NodeType
		{
			get { return NodeType.Run; }
		}

		public string Text
		{
			get { return TWordXml.runText(FElement); }
			set { TWordXml.setRunText(FElement, value); }
		}

		public Font Font
		{
			get { return new Font((W.Run)FElement); }
		}

		public override string GetText()
		{
			return Text;
		}

		internal override void appendPlainText(StringBuilder aSb)
		{
			if (TWordXml.runKind(FElement) == TRunKind.Text)
			{
				aSb.Append(Text);
			}
		}

		public override bool Accept(DocumentVisitor aVisitor)
		{
			aVisitor.VisitRun(this);
			return true;
		}
	}

	// a comment reference (w:r holding w:commentReference); the comment's text is in the comments part
	public class Comment : Node
	{
		private string FText;

		internal Comment()
		{
		}

		public Comment(Document aDocument)
		{
			FDocument = aDocument;
			FElement = new W.Run(new W.CommentReference());
			aDocument.register(this);
		}

		public override NodeType NodeType
		{
			get { return NodeType.Comment; }
		}

		public void SetText(string aText)
		{
			FText = aText ?? string.Empty;
			W.Comment mEntry = FDocument.commentEntry(TWordXml.attr(TWordXml.child(FElement, "commentReference"), "id"));
			if (mEntry != null)
			{
				fill(mEntry);
			}
		}

		// gives the reference an entry in the comments part when it has none yet
		internal void attach()
		{
			OpenXmlElement mReference = TWordXml.child(FElement, "commentReference");
			if (FDocument.commentEntry(TWordXml.attr(mReference, "id")) != null)
			{
				return;
			}
			W.Comment mEntry = FDocument.newCommentEntry();
			fill(mEntry);
			((W.CommentReference)mReference).Id = mEntry.Id.Value;
		}

		private void fill(W.Comment aEntry)
		{
			aEntry.RemoveAllChildren();
			foreach (string mLine in (FText ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
			{
				aEntry.AppendChild(new W.Paragraph(new W.Run(new W.Text(mLine) { Space = SpaceProcessingModeValues.Preserve })));
			}
		}

		public override string GetText()
		{
			W.Comment mEntry = FDocument.commentEntry(TWordXml.attr(TWordXml.child(FElement, "commentReference"), "id"));
			return mEntry != null ? mEntry.InnerText : FText ?? string.Empty;
		}

		/// <summary>
		/// The comment's text is not visited and VisitCommentEnd is never called, unlike Aspose,
		/// where a Comment holds its paragraphs as child nodes.
		/// </summary>
		public override bool Accept(DocumentVisitor aVisitor)
		{
			aVisitor.VisitCommentStart(this);
			return true;
		}
	}
}

namespace Aspose.Words.Markup
{
	public class SmartTag : CompositeNode
	{
		public override NodeType NodeType
		{
			get { return NodeType.SmartTag; }
		}
	}
}

namespace Aspose.Words.Tables
{
	public class Table : CompositeNode
	{
		public override NodeType NodeType
		{
			get { return NodeType.Table; }
		}

		public RowCollection Rows
		{
			get { return new RowCollection(childList().FindAll(aNode => aNode is Row)); }
		}

		public Row FirstRow
		{
			get
			{
				RowCollection mRows = Rows;
				return mRows.Count > 0 ? mRows[0] : null;
			}
		}
	}

	public class Row : CompositeNode
	{
		public override NodeType NodeType
		{
			get { return NodeType.Row; }
		}

		public CellCollection Cells
		{
			get { return new CellCollection(childList().FindAll(aNode => aNode is Cell)); }
		}
	}

	public class Cell : CompositeNode
	{
		public override NodeType NodeType
		{
			get { return NodeType.Cell; }
		}
	}

	public class RowCollection : NodeCollection
	{
		internal RowCollection(List<Node> aList) : base(aList)
		{
		}

		public new Row this[int aIndex]
		{
			get { return (Row)FList[aIndex]; }
		}
	}

	public class CellCollection : NodeCollection
	{
		internal CellCollection(List<Node> aList) : base(aList)
		{
		}

		public new Cell this[int aIndex]
		{
			get { return (Cell)FList[aIndex]; }
		}
	}
}

namespace Aspose.Words.Fields
{
	/// <summary>
	/// Any field code outside these types reads as FieldNone, whereas Aspose has a member for each
	/// field type.
	/// </summary>
	public enum FieldType
	{
		FieldNone,
		FieldTOC,
		FieldTOA,
		FieldPage,
		FieldNumPages,
		FieldSectionPages,
		FieldPageRef,
		FieldMergeField
	}

	public class Field
	{
		internal Field(string aResult)
		{
			Result = aResult;
		}

		// the text between the field separator and the field end
		public string Result { get; }
	}

	// a run holding one w:fldChar; the field's type comes from the first word of its code
	public abstract class FieldChar : Node
	{
		private TFieldInfo info()
		{
			return TWordXml.scanField(this is FieldStart ? FElement : TWordXml.fieldStartOf(FElement));
		}

		public FieldType FieldType
		{
			get { return info().Type; }
		}

		public Field GetField()
		{
			return new Field(info().Result);
		}
	}

	public class FieldStart : FieldChar
	{
		public override NodeType NodeType
		{
			get { return NodeType.FieldStart; }
		}

		public override string GetText()
		{
			return "\u0013";
		}

		public override bool Accept(DocumentVisitor aVisitor)
		{
			aVisitor.VisitFieldStart(this);
			return true;
		}
	}

	/// <summary>
	/// There is no Accept override, so a visitor never hears of a separator, whereas Aspose calls
	/// VisitFieldSeparator.
	/// </summary>
	public class FieldSeparator : FieldChar
	{
		public override NodeType NodeType
		{
			get { return NodeType.FieldSeparator; }
		}

		public override string GetText()
		{
			return "\u0014";
		}
	}

	public class FieldEnd : FieldChar
	{
		public override NodeType NodeType
		{
			get { return NodeType.FieldEnd; }
		}

		public override string GetText()
		{
			return "\u0015";
		}

		public override bool Accept(DocumentVisitor aVisitor)
		{
			aVisitor.VisitFieldEnd(this);
			return true;
		}
	}
}
