// Stand-in for Aspose.Words, written for this project (it is not Aspose's code).
// Mail merge with regions: the table row holding TableStart:<name> .. TableEnd:<name> is repeated
// once a record of the data source; each merge field of a copy is handed to the field merging
// callback and then, where it still stands, replaced by the callback's text or the value's text.
using System;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words.MailMerging
{
	[Flags]
	public enum MailMergeCleanupOptions
	{
		None = 0,
		RemoveUnusedRegions = 1,
		RemoveUnusedFields = 2,
		RemoveContainingFields = 4
	}

	public interface IMailMergeDataSource
	{
		string TableName { get; }

		bool MoveNext();

		bool GetValue(string aFieldName, out object aFieldValue);

		IMailMergeDataSource GetChildDataSource(string aTableName);
	}

	public interface IFieldMergingCallback
	{
		void FieldMerging(FieldMergingArgs aArgs);

		void ImageFieldMerging(ImageFieldMergingArgs aArgs);
	}

	public class FieldMergingArgs
	{
		internal FieldMergingArgs(Document aDocument, string aFieldName, object aFieldValue)
		{
			Document = aDocument;
			FieldName = aFieldName;
			FieldValue = aFieldValue;
		}

		public Document Document { get; }

		public string FieldName { get; }

		public object FieldValue { get; }

		// the text that replaces the field; null: the value's text
		public string Text { get; set; }
	}

	// images are not merged by the stand-in; the type is there for IFieldMergingCallback
	public class ImageFieldMergingArgs
	{
		internal ImageFieldMergingArgs()
		{
		}
	}

	public class MailMerge
	{
		private Document FDocument;

		internal MailMerge(Document aDocument)
		{
			FDocument = aDocument;
		}

		public MailMergeCleanupOptions CleanupOptions { get; set; }

		public IFieldMergingCallback FieldMergingCallback { get; set; }

		private static bool isMarker(TFieldInfo aField, string aKind, string aTableName)
		{
			return string.Equals(aField.Name, aKind + ":" + aTableName, StringComparison.OrdinalIgnoreCase);
		}

		public void ExecuteWithRegions(IMailMergeDataSource aDataSource)
		{
			string mTableName = aDataSource.TableName;
			TFieldInfo mStart = TWordXml.mergeFields(FDocument.FElement).FirstOrDefault(aField => isMarker(aField, "TableStart", mTableName));
			W.TableRow mRegion = mStart == null ? null : mStart.Start.Ancestors<W.TableRow>().FirstOrDefault();
			if (mRegion == null || !TWordXml.mergeFields(mRegion).Any(aField => isMarker(aField, "TableEnd", mTableName)))
			{
				return;
			}
			try
			{
				while (aDataSource.MoveNext())
				{
					OpenXmlElement mCopy = mRegion.CloneNode(true);
					mRegion.InsertBeforeSelf(mCopy);
					FDocument.FMergeScope = mCopy;
					foreach (TFieldInfo mField in TWordXml.mergeFields(mCopy))
					{
						if (isMarker(mField, "TableStart", mTableName) || isMarker(mField, "TableEnd", mTableName))
						{
							TWordXml.removeField(mField);
						}
					}
					foreach (TFieldInfo mFound in TWordXml.mergeFields(mCopy))
					{
						if (mFound.Start.Parent == null)
						{
							continue;
						}
						// the callback of an earlier field may have changed the row: read it anew
						TFieldInfo mField = TWordXml.scanField(mFound.Start);
						object mValue;
						if (!aDataSource.GetValue(mField.Name, out mValue))
						{
							if ((CleanupOptions & MailMergeCleanupOptions.RemoveUnusedFields) != 0)
							{
								TWordXml.removeField(mField);
							}
							continue;
						}
						FieldMergingArgs mArgs = new FieldMergingArgs(FDocument, mField.Name, mValue);
						if (FieldMergingCallback != null)
						{
							FieldMergingCallback.FieldMerging(mArgs);
						}
						if (mField.Start.Parent != null)
						{
							replaceField(TWordXml.scanField(mField.Start), mArgs.Text ?? (mValue == null ? string.Empty : mValue.ToString()));
						}
					}
				}
			}
			finally
			{
				FDocument.FMergeScope = null;
			}
			mRegion.Remove();
		}

		// the text takes the formatting of the field's first result run, else of its start
		private static void replaceField(TFieldInfo aField, string aText)
		{
			if (!string.IsNullOrEmpty(aText))
			{
				OpenXmlElement mFormat = aField.Runs.FirstOrDefault(aRun => TWordXml.fieldCharType(aRun) == null && TWordXml.runKind(aRun) == TRunKind.Text) ?? aField.Start;
				W.Run mRun = new W.Run();
				OpenXmlElement mProps = TWordXml.child(mFormat, "rPr");
				if (mProps != null)
				{
					mRun.AppendChild(mProps.CloneNode(true));
				}
				TWordXml.setRunText(mRun, aText);
				aField.Start.InsertBeforeSelf(mRun);
			}
			TWordXml.removeField(aField);
		}
	}
}
