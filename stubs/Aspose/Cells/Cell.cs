// Stand-in for Aspose.Cells, written for this project (this is not Aspose's code).
// Cell, Style, Font: reads a cell of an .xlsx sheet (its value, type, merge, format) and
// writes it back as a string cell, with a new cell format for a changed font or wrapping.
using System;
using S = DocumentFormat.OpenXml.Spreadsheet;

namespace Aspose.Cells
{
    public class Cell
    {
        readonly S.Cell FCell;

        internal Cell(Worksheet aSheet, S.Cell aCell, int aRow, int aColumn)
        {
            Worksheet = aSheet;
            FCell = aCell;
            Row = aRow;
            Column = aColumn;
        }

        public Worksheet Worksheet { get; }
        public int Row { get; }
        public int Column { get; }

        public bool IsFormula
        {
            get { return FCell.CellFormula != null; }
        }

        public CellValueType Type
        {
            get
            {
                S.CellValues mType = FCell.DataType?.Value ?? S.CellValues.Number;
                if (mType == S.CellValues.SharedString || mType == S.CellValues.InlineString || mType == S.CellValues.String)
                    return CellValueType.IsString;
                if (FCell.CellValue == null || FCell.CellValue.Text.Length == 0)
                    return CellValueType.IsNull;
                if (mType == S.CellValues.Boolean)
                    return CellValueType.IsBool;
                if (mType == S.CellValues.Error)
                    return CellValueType.IsError;
                return mType == S.CellValues.Date ? CellValueType.IsDateTime : CellValueType.IsNumeric;
            }
        }

        /// <summary>
        /// This stub returns the stored text unchanged for numbers and dates, unlike Aspose.Cells,
        /// which formats them by the cell's number format.
        /// </summary>
        public string StringValue
        {
            get
            {
                S.CellValues mType = FCell.DataType?.Value ?? S.CellValues.Number;
                string mValue = FCell.CellValue?.Text ?? "";
                if (mType == S.CellValues.SharedString)
                    return Worksheet.Book.SharedText(mValue);
                if (mType == S.CellValues.InlineString)
                    return FCell.InlineString == null ? mValue : Workbook.RichText(FCell.InlineString);
                if (mType == S.CellValues.Boolean)
                    return mValue == "1" || mValue == "true" ? "TRUE" : "FALSE";
                return mValue;
            }
        }

        public bool IsMerged
        {
            get { return GetMergedRange() != null; }
        }

        public Range GetMergedRange()
        {
            return Worksheet.MergedRange(Row, Column);
        }

        /// <summary>
        /// The Style of this stub carries only the font name and text wrapping, and SetStyle
        /// applies only those two; an Aspose.Cells Style holds every format setting of a cell.
        /// </summary>
        public Style GetStyle()
        {
            return Worksheet.Book.GetStyle(FCell.StyleIndex?.Value ?? 0);
        }

        public void SetStyle(Style aStyle)
        {
            uint mXf = Worksheet.Book.AddStyle(FCell.StyleIndex?.Value ?? 0, aStyle);
            FCell.StyleIndex = mXf == 0 && FCell.StyleIndex == null ? null : (uint?)mXf;
        }

        // Writes aValue as a shared string; a formula the cell held goes.
        public void PutValue(string aValue)
        {
            if (FCell.CellFormula != null)
            {
                FCell.CellFormula = null;
                Worksheet.Book.RemoveCalcChain();
            }
            FCell.InlineString = null;
            FCell.CellValue = new S.CellValue(Worksheet.Book.AddSharedText(aValue).ToString());
            FCell.DataType = S.CellValues.SharedString;
        }
    }

    public class Style
    {
        internal Style(string aFontName, bool aIsTextWrapped)
        {
            Font = new Font(aFontName, null);
            IsTextWrapped = aIsTextWrapped;
        }

        public bool IsTextWrapped { get; set; }
        public Font Font { get; }
    }

    // A font name; a text box's font writes a new name into its text at once.
    public class Font
    {
        readonly Action<string> FOnChange;
        string FName;

        internal Font(string aName, Action<string> aOnChange)
        {
            FName = aName;
            FOnChange = aOnChange;
        }

        public string Name
        {
            get { return FName; }
            set
            {
                FName = value;
                FOnChange?.Invoke(value);
            }
        }
    }
}
