// Stand-in for Aspose.Words, written for this project (it is not Aspose's code).
// Document: opens a .docx into memory through DocumentFormat.OpenXml, normalises its runs and
// stands for the body, whose blocks are its children; saves, clones, counts list labels and
// keeps the comments part. License: the stand-in has no licence; SetLicense does nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Aspose.Words.Fields;
using Aspose.Words.Markup;
using Aspose.Words.Tables;
using Aspose.Words.MailMerging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
	public class License
	{
		// the stand-in is not Aspose and has no licence: nothing is read, applied or granted
		public void SetLicense(string aLicenseName)
		{
		}
	}

	public class Document : CompositeNode
	{
		private WordprocessingDocument FPackage;
		private Dictionary<OpenXmlElement, Node> FNodes = new Dictionary<OpenXmlElement, Node>(ReferenceEqualityComparer.Instance);
		private MailMerge FMailMerge;
		internal Dictionary<OpenXmlElement, string> FListLabels;
		// the table row being merged: merge fields are looked for there first
		internal OpenXmlElement FMergeScope;

		public Document(string aFileName) : this(File.ReadAllBytes(aFileName), aFileName)
		{
		}

		private Document(byte[] aBytes, string aFileName)
		{
			if (aBytes.Length < 4 || aBytes[0] != 'P' || aBytes[1] != 'K')
			{
				throw new NotSupportedException(string.Format(
					"The Aspose.Words stand-in reads only .docx (Office Open XML) documents; {0} is not one (binary .doc is not supported).",
					Path.GetFileName(aFileName)));
			}
			MemoryStream mStream = new MemoryStream();
			mStream.Write(aBytes, 0, aBytes.Length);
			mStream.Position = 0;
			FPackage = WordprocessingDocument.Open(mStream, true);
			W.Body mBody = FPackage.MainDocumentPart?.Document?.Body;
			if (mBody == null)
			{
				throw new NotSupportedException(string.Format("{0} has no document body.", Path.GetFileName(aFileName)));
			}
			TWordXml.normalise(mBody);
			FDocument = this;
			FElement = mBody;
			FNodes[mBody] = this;
		}

		public override NodeType NodeType
		{
			get { return NodeType.Document; }
		}

		public MailMerge MailMerge
		{
			get { return FMailMerge ?? (FMailMerge = new MailMerge(this)); }
		}

		internal MainDocumentPart MainPart
		{
			get { return FPackage.MainDocumentPart; }
		}

		private byte[] toBytes()
		{
			using (MemoryStream mStream = new MemoryStream())
			{
				using (FPackage.Clone(mStream, true))
				{
				}
				return mStream.ToArray();
			}
		}

		public void Save(string aFileName)
		{
			File.WriteAllBytes(aFileName, toBytes());
		}

		public Document Clone()
		{
			return new Document(toBytes(), "clone");
		}

		public void UpdateListLabels()
		{
			FListLabels = TListNumbering.labels(this);
		}

		internal void register(Node aNode)
		{
			FNodes[aNode.FElement] = aNode;
		}

		// the node of an element (one wrapper an element), null for elements that are no node
		internal Node wrap(OpenXmlElement aElement)
		{
			Node mNode;
			if (aElement == null)
			{
				return null;
			}
			if (FNodes.TryGetValue(aElement, out mNode))
			{
				return mNode;
			}
			if (aElement is W.Paragraph)
			{
				mNode = new Paragraph();
			}
			else if (aElement is W.Table)
			{
				mNode = new Table();
			}
			else if (aElement is W.TableRow)
			{
				mNode = new Row();
			}
			else if (aElement is W.TableCell)
			{
				mNode = new Cell();
			}
			else if (TWordXml.isW(aElement, "smartTag"))
			{
				mNode = new SmartTag();
			}
			else if (aElement is W.Run)
			{
				switch (TWordXml.runKind(aElement))
				{
					case TRunKind.Text:
					case TRunKind.FieldCode:
						mNode = new Run();
						break;
					case TRunKind.CommentReference:
						mNode = new Comment();
						break;
					case TRunKind.FieldChar:
						string mType = TWordXml.fieldCharType(aElement);
						mNode = mType == "begin" ? new FieldStart() : mType == "separate" ? (Node)new FieldSeparator() : new FieldEnd();
						break;
				}
			}
			if (mNode != null)
			{
				mNode.FDocument = this;
				mNode.FElement = aElement;
				FNodes[aElement] = mNode;
			}
			return mNode;
		}

		internal W.Comment commentEntry(string aId)
		{
			W.Comments mComments = MainPart.WordprocessingCommentsPart?.Comments;
			if (aId == null || mComments == null)
			{
				return null;
			}
			return mComments.Elements<W.Comment>().FirstOrDefault(aComment => aComment.Id != null && aComment.Id.Value == aId);
		}

		internal W.Comment newCommentEntry()
		{
			WordprocessingCommentsPart mPart = MainPart.WordprocessingCommentsPart ?? MainPart.AddNewPart<WordprocessingCommentsPart>();
			if (mPart.Comments == null)
			{
				mPart.Comments = new W.Comments();
			}
			int mId = 0;
			foreach (W.Comment mComment in mPart.Comments.Elements<W.Comment>())
			{
				int mValue;
				if (mComment.Id != null && int.TryParse(mComment.Id.Value, out mValue) && mValue >= mId)
				{
					mId = mValue + 1;
				}
			}
			W.Comment mEntry = new W.Comment { Id = mId.ToString(), Author = string.Empty };
			mPart.Comments.AppendChild(mEntry);
			return mEntry;
		}
	}
}
