// Stand-in for Aspose.Cells, written for this project (this is not Aspose's code).
// Workbook, Worksheet, Cells, Range, CellValueType: opens an .xlsx into memory through
// DocumentFormat.OpenXml, lists its worksheets and their cells, shared strings and cell
// formats, and saves the changed workbook. Binary .xls files are not supported.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Aspose.Cells.Charts;
using Aspose.Cells.Drawing;
using S = DocumentFormat.OpenXml.Spreadsheet;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;
using C = DocumentFormat.OpenXml.Drawing.Charts;

namespace Aspose.Cells
{
    public enum CellValueType
    {
        IsNull,
        IsString,
        IsNumeric,
        IsBool,
        IsDateTime,
        IsError
    }

    public class Workbook
    {
        readonly SpreadsheetDocument FDocument;
        readonly List<Worksheet> FWorksheets = new List<Worksheet>();
        readonly Dictionary<string, uint> FStyleCache = new Dictionary<string, uint>();
        List<string> FSharedTexts;

        /// <summary>
        /// This stub throws NotSupportedException for a .xls name, or for a file whose first four
        /// bytes match the checked ones. Aspose.Cells opens binary Excel workbooks.
        /// </summary>
        public Workbook(string aFileName)
        {
            const string mMessage = "The Aspose.Cells stand-in reads only .xlsx workbooks; binary Excel (.xls) is not supported: ";
            if (string.Equals(Path.GetExtension(aFileName), ".xls", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException(mMessage + aFileName);
            byte[] mBytes = File.ReadAllBytes(aFileName);
            if (mBytes.Length >= 4 && mBytes[0] == 0xD0 && mBytes[1] == 0xCF && mBytes[2] == 0x11 && mBytes[3] == 0xE0)
                throw new NotSupportedException(mMessage + aFileName);
            MemoryStream mStream = new MemoryStream();
            mStream.Write(mBytes, 0, mBytes.Length);
            FDocument = SpreadsheetDocument.Open(mStream, true);
            WorkbookPart mPart = FDocument.WorkbookPart;
            foreach (S.Sheet mSheet in mPart.Workbook.Sheets.Elements<S.Sheet>())
            {
                if (mSheet.Id != null && mPart.GetPartById(mSheet.Id) is WorksheetPart mSheetPart)
                    FWorksheets.Add(new Worksheet(this, mSheetPart));
            }
        }

        public IReadOnlyList<Worksheet> Worksheets
        {
            get { return FWorksheets; }
        }

        /// <summary>
        /// This stub always writes the in-memory Open XML package, whatever extension aFileName
        /// has. Aspose.Cells picks the save format from the extension.
        /// </summary>
        public void Save(string aFileName)
        {
            using (FDocument.Clone(aFileName))
            {
            }
        }

        // Shared strings ----------------------------------------------------------------

        List<string> SharedTexts()
        {
            if (FSharedTexts == null)
            {
                S.SharedStringTable mTable = FDocument.WorkbookPart.SharedStringTablePart?.SharedStringTable;
                FSharedTexts = mTable == null
                    ? new List<string>()
                    : mTable.Elements<S.SharedStringItem>().Select(RichText).ToList();
            }
            return FSharedTexts;
        }

        internal string SharedText(string aIndex)
        {
            List<string> mTexts = SharedTexts();
            return int.TryParse(aIndex, out int mIndex) && mIndex >= 0 && mIndex < mTexts.Count ? mTexts[mIndex] : "";
        }

        internal int AddSharedText(string aText)
        {
            List<string> mTexts = SharedTexts();
            WorkbookPart mWorkbook = FDocument.WorkbookPart;
            SharedStringTablePart mPart = mWorkbook.SharedStringTablePart ?? mWorkbook.AddNewPart<SharedStringTablePart>();
            if (mPart.SharedStringTable == null)
                mPart.SharedStringTable = new S.SharedStringTable();
            S.SharedStringTable mTable = mPart.SharedStringTable;
            mTable.AppendChild(new S.SharedStringItem(NewText(aText)));
            mTexts.Add(aText);
            mTable.UniqueCount = (uint)mTexts.Count;
            if (mTable.Count != null)
                mTable.Count = mTable.Count.Value + 1;
            return mTexts.Count - 1;
        }

        // The text of a shared string item or an inline string: its t, or its runs' t.
        internal static string RichText(OpenXmlElement aItem)
        {
            S.Text mText = aItem.GetFirstChild<S.Text>();
            string mValue = mText != null
                ? mText.Text
                : string.Concat(aItem.Elements<S.Run>().Select(aRun => aRun.Text?.Text));
            return Regex.Replace(mValue ?? "", "_x([0-9A-Fa-f]{4})_",
                aMatch => ((char)Convert.ToInt32(aMatch.Groups[1].Value, 16)).ToString());
        }

        // An s:t with the characters XML cannot carry written as _xHHHH_.
        internal static S.Text NewText(string aText)
        {
            string mValue = Regex.Replace(aText ?? "", "_x[0-9A-Fa-f]{4}_|[\\x00-\\x08\\x0B-\\x1F\\uFFFE\\uFFFF]",
                aMatch => aMatch.Length > 1 ? "_x005F" + aMatch.Value : string.Format("_x{0:X4}_", (int)aMatch.Value[0]));
            return new S.Text(mValue) { Space = SpaceProcessingModeValues.Preserve };
        }

        // Cell formats ------------------------------------------------------------------

        S.Stylesheet Styles()
        {
            WorkbookPart mWorkbook = FDocument.WorkbookPart;
            WorkbookStylesPart mPart = mWorkbook.WorkbookStylesPart ?? mWorkbook.AddNewPart<WorkbookStylesPart>();
            if (mPart.Stylesheet == null)
            {
                mPart.Stylesheet = new S.Stylesheet(
                    new S.Fonts(new S.Font(new S.FontSize { Val = 11 }, new S.FontName { Val = "Calibri" })) { Count = 1 },
                    new S.Fills(new S.Fill(new S.PatternFill { PatternType = S.PatternValues.None }),
                        new S.Fill(new S.PatternFill { PatternType = S.PatternValues.Gray125 })) { Count = 2 },
                    new S.Borders(new S.Border(new S.LeftBorder(), new S.RightBorder(), new S.TopBorder(),
                        new S.BottomBorder(), new S.DiagonalBorder())) { Count = 1 },
                    new S.CellStyleFormats(NewFormat()) { Count = 1 },
                    new S.CellFormats(NewFormat()) { Count = 1 });
            }
            return mPart.Stylesheet;
        }

        static S.CellFormat NewFormat()
        {
            return new S.CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0 };
        }

        S.CellFormat Format(uint aXf)
        {
            S.CellFormat mFormat = FDocument.WorkbookPart.WorkbookStylesPart?.Stylesheet?.CellFormats?
                .Elements<S.CellFormat>().ElementAtOrDefault((int)aXf);
            return mFormat ?? NewFormat();
        }

        S.Font FormatFont(S.CellFormat aFormat)
        {
            return FDocument.WorkbookPart.WorkbookStylesPart?.Stylesheet?.Fonts?
                .Elements<S.Font>().ElementAtOrDefault((int)(aFormat.FontId?.Value ?? 0));
        }

        internal Style GetStyle(uint aXf)
        {
            S.CellFormat mFormat = Format(aXf);
            return new Style(FormatFont(mFormat)?.FontName?.Val?.Value, mFormat.Alignment?.WrapText?.Value == true);
        }

        // The index of a cell format like aXf but with aStyle's font name and wrapping.
        internal uint AddStyle(uint aXf, Style aStyle)
        {
            Style mOld = GetStyle(aXf);
            bool mNewFont = aStyle.Font.Name != mOld.Font.Name && !string.IsNullOrEmpty(aStyle.Font.Name);
            if (!mNewFont && aStyle.IsTextWrapped == mOld.IsTextWrapped)
                return aXf;
            string mKey = aXf + "|" + (mNewFont ? aStyle.Font.Name : "") + "|" + aStyle.IsTextWrapped;
            if (FStyleCache.TryGetValue(mKey, out uint mCached))
                return mCached;
            S.Stylesheet mStyles = Styles();
            S.CellFormat mFormat = (S.CellFormat)Format(aXf).CloneNode(true);
            if (mNewFont)
            {
                S.Font mFont = (S.Font)FormatFont(mFormat)?.CloneNode(true) ?? new S.Font();
                mFont.FontScheme = null;
                mFont.FontName = new S.FontName { Val = aStyle.Font.Name };
                mStyles.Fonts.AppendChild(mFont);
                mStyles.Fonts.Count = (uint)mStyles.Fonts.Elements<S.Font>().Count();
                mFormat.FontId = mStyles.Fonts.Count - 1;
                mFormat.ApplyFont = true;
            }
            if (aStyle.IsTextWrapped != mOld.IsTextWrapped)
            {
                if (mFormat.Alignment == null)
                    mFormat.Alignment = new S.Alignment();
                mFormat.Alignment.WrapText = aStyle.IsTextWrapped;
                mFormat.ApplyAlignment = true;
            }
            mStyles.CellFormats.AppendChild(mFormat);
            mStyles.CellFormats.Count = (uint)mStyles.CellFormats.Elements<S.CellFormat>().Count();
            FStyleCache[mKey] = mStyles.CellFormats.Count - 1;
            return mStyles.CellFormats.Count - 1;
        }

        internal void RemoveCalcChain()
        {
            WorkbookPart mWorkbook = FDocument.WorkbookPart;
            if (mWorkbook.CalculationChainPart != null)
                mWorkbook.DeletePart(mWorkbook.CalculationChainPart);
        }
    }

    public class Worksheet
    {
        readonly WorksheetPart FPart;
        Cells FCells;
        List<Range> FMergedRanges;
        List<TextBox> FTextBoxes;
        List<Chart> FCharts;

        internal Worksheet(Workbook aBook, WorksheetPart aPart)
        {
            Book = aBook;
            FPart = aPart;
        }

        internal Workbook Book { get; }

        internal S.Worksheet Element
        {
            get { return FPart.Worksheet; }
        }

        public Cells Cells
        {
            get { return FCells ?? (FCells = new Cells(this)); }
        }

        public IReadOnlyList<TextBox> TextBoxes
        {
            get
            {
                return FTextBoxes ?? (FTextBoxes = Drawing().Descendants<Xdr.Shape>().Where(aShape => aShape.TextBody != null)
                    .Select(aShape => new TextBox(aShape.TextBody)).ToList());
            }
        }

        // The charts of the sheet's drawing, in the drawing's order.
        public IReadOnlyList<Chart> Charts
        {
            get
            {
                return FCharts ?? (FCharts = Drawing().Descendants<C.ChartReference>()
                    .Select(aReference => (FPart.DrawingsPart.GetPartById(aReference.Id) as ChartPart)?.ChartSpace?.GetFirstChild<C.Chart>())
                    .Where(aChart => aChart != null).Select(aChart => new Chart(aChart)).ToList());
            }
        }

        OpenXmlElement Drawing()
        {
            return (OpenXmlElement)FPart.DrawingsPart?.WorksheetDrawing ?? new Xdr.WorksheetDrawing();
        }

        // The merged range holding (aRow, aColumn), or null.
        internal Range MergedRange(int aRow, int aColumn)
        {
            if (FMergedRanges == null)
            {
                FMergedRanges = new List<Range>();
                foreach (S.MergeCell mMerge in Element.Elements<S.MergeCells>().SelectMany(aCells => aCells.Elements<S.MergeCell>()))
                {
                    string[] mEnds = (mMerge.Reference?.Value ?? "").Split(':');
                    if (Cells.ParseReference(mEnds[0], out int mRow1, out int mColumn1)
                        && Cells.ParseReference(mEnds[mEnds.Length - 1], out int mRow2, out int mColumn2))
                        FMergedRanges.Add(new Range(Math.Min(mRow1, mRow2), Math.Min(mColumn1, mColumn2),
                            Math.Abs(mRow2 - mRow1) + 1, Math.Abs(mColumn2 - mColumn1) + 1));
                }
            }
            return FMergedRanges.FirstOrDefault(aRange => aRange.Contains(aRow, aColumn));
        }
    }

    public class Range
    {
        internal Range(int aFirstRow, int aFirstColumn, int aRowCount, int aColumnCount)
        {
            FirstRow = aFirstRow;
            FirstColumn = aFirstColumn;
            RowCount = aRowCount;
            ColumnCount = aColumnCount;
        }

        public int FirstRow { get; }
        public int FirstColumn { get; }
        public int RowCount { get; }
        public int ColumnCount { get; }

        internal bool Contains(int aRow, int aColumn)
        {
            return aRow >= FirstRow && aRow < FirstRow + RowCount && aColumn >= FirstColumn && aColumn < FirstColumn + ColumnCount;
        }
    }

    // The cells of a sheet that hold a value; the top-left cell alone stands for a merged range.
    public class Cells : IEnumerable<Cell>
    {
        readonly Worksheet FSheet;
        HashSet<int> FHiddenRows;
        List<S.Column> FColumns;

        internal Cells(Worksheet aSheet)
        {
            FSheet = aSheet;
        }

        public bool IsRowHidden(int aRow)
        {
            if (FHiddenRows == null)
            {
                FHiddenRows = new HashSet<int>();
                int mRow = -1;
                foreach (S.Row mElement in Rows())
                {
                    mRow = mElement.RowIndex != null ? (int)mElement.RowIndex.Value - 1 : mRow + 1;
                    if (mElement.Hidden?.Value == true)
                        FHiddenRows.Add(mRow);
                }
            }
            return FHiddenRows.Contains(aRow);
        }

        public bool IsColumnHidden(int aColumn)
        {
            if (FColumns == null)
                FColumns = FSheet.Element.Elements<S.Columns>().SelectMany(aColumns => aColumns.Elements<S.Column>()).ToList();
            return FColumns.Any(aElement => aElement.Hidden?.Value == true
                && aColumn + 1 >= (aElement.Min?.Value ?? 0) && aColumn + 1 <= (aElement.Max?.Value ?? 0));
        }

        // A snapshot in row-major order, since callers write while they walk.
        public IEnumerator<Cell> GetEnumerator()
        {
            List<Cell> mCells = new List<Cell>();
            int mRow = -1;
            foreach (S.Row mElement in Rows())
            {
                mRow = mElement.RowIndex != null ? (int)mElement.RowIndex.Value - 1 : mRow + 1;
                int mColumn = -1;
                foreach (S.Cell mCell in mElement.Elements<S.Cell>())
                {
                    mColumn = ParseReference(mCell.CellReference?.Value, out _, out int mParsed) ? mParsed : mColumn + 1;
                    if (mCell.CellValue == null && mCell.InlineString == null && mCell.CellFormula == null)
                        continue;
                    Range mRange = FSheet.MergedRange(mRow, mColumn);
                    if (mRange != null && (mRange.FirstRow != mRow || mRange.FirstColumn != mColumn))
                        continue;
                    mCells.Add(new Cell(FSheet, mCell, mRow, mColumn));
                }
            }
            mCells.Sort((aLeft, aRight) => aLeft.Row != aRight.Row ? aLeft.Row.CompareTo(aRight.Row) : aLeft.Column.CompareTo(aRight.Column));
            return mCells.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerable<S.Row> Rows()
        {
            S.SheetData mData = FSheet.Element.GetFirstChild<S.SheetData>();
            return mData == null ? Enumerable.Empty<S.Row>() : mData.Elements<S.Row>();
        }

        // "AB12" as 0-based row 11, column 27.
        internal static bool ParseReference(string aReference, out int aRow, out int aColumn)
        {
            aRow = 0;
            aColumn = 0;
            Match mMatch = Regex.Match(aReference ?? "", "^\\$?([A-Za-z]{1,3})\\$?([0-9]+)$");
            if (!mMatch.Success)
                return false;
            foreach (char mLetter in mMatch.Groups[1].Value.ToUpperInvariant())
                aColumn = aColumn * 26 + (mLetter - 'A' + 1);
            aColumn--;
            aRow = int.Parse(mMatch.Groups[2].Value) - 1;
            return true;
        }
    }
}
