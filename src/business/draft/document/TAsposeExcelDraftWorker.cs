/*
 * Reads an Excel workbook through Aspose.Cells and walks each worksheet's cells, text boxes and
 * charts, treating each string cell, text box text or chart title as one paragraph. visitSentence
 * opens the file, stores the visit callback in a TDocumentData, runs the optional start hook,
 * walks the whole book and then runs the optional completion hook. For each paragraph the text is
 * split into sentences, passed to the visit step, and then written back at once. Only paragraphs
 * that replaceSentenct marked as translated before that write-back are changed. saveDocment
 * afterwards writes the changed workbook to disk.
 */
using Aspose.Cells;
using Aspose.Cells.Charts;
using Aspose.Cells.Drawing;
using System;
using System.Linq;
using System.Text;
using valdavia.draft_preprocess.business.draft;
using valdavia.draft_preprocess.business.draft.document;
using valdavia.draft_preprocess.business.draft.nlp;
using valdavia.draft_preprocess.business.utils;

namespace valdavia.draft_preprocess.business.draft.document {
    /// <summary>
    /// Aspose excel文件的草稿处理者。
    /// </summary>
    internal sealed class TAsposeExcelDraftWorker : TDraftDocumentWorker {
        /// <summary>
        /// Runs once before the type is first used, so the Aspose license setup happens before any
        /// Workbook is opened.
        /// </summary>
        static TAsposeExcelDraftWorker() { TAsposeUtils.doExcelLicense(); }

        /// <summary>
        /// aLang picks the language FSplitSentence uses to split paragraph text.
        /// </summary>
        public TAsposeExcelDraftWorker(int aLang)
            : base() { FSplitSentence = new TSplitSentence(aLang); }

        /// <summary>
        /// 文档数据
        /// </summary>
        sealed class TDocumentData : TDocumentDataBase {
            /// <summary>
            /// Loaded in visitSentence and kept so saveDocment can save the same, changed workbook.
            /// </summary>
            internal Workbook Book { get; set; }
        }

        /// <summary>
        /// 段落数据
        /// </summary>
        sealed class TParagraphData : TParagraphDataBase {
            /// <summary>
            /// Holds the source Cell, TextBox or Chart; doTransSentence checks its runtime type to
            /// choose how to write the new text back.
            /// </summary>
            internal object Control { get; set; }
            public override string ToString() {
                return Text;
            }
        }

        /// <summary>
        /// 句子数据
        /// </summary>
        sealed class TSentenceData : TSentenceDataBase {
            /// <summary>
            /// Start and length of the sentence in the paragraph text, as the splitter reports
            /// them; write-back does not use them, since it rebuilds the whole text by joining
            /// sentences.
            /// </summary>
            internal int Pos { get; set; }
            internal int Length { get; set; }
            public override string ToString() {
                return String.Format("'{0}' ; {1},{2} ; {3}",
                    this.TransData.Orgin,
                    this.Pos,
                    this.Length,
                    this.TransData.Trans);
            }
        }


        /// <summary>
        /// One splitter, created in the constructor, is reused for every paragraph this worker
        /// handles.
        /// </summary>
        TSplitSentence FSplitSentence;

        void doBook(TDocumentData aDocumentData) {
            foreach (Worksheet wSheet in aDocumentData.Book.Worksheets)
                doSheet(aDocumentData, wSheet);
        }

        /// <summary>
        /// Cells are processed first, then text boxes, then charts.
        /// </summary>
        void doSheet(TDocumentData aDocumentData, Worksheet aSheet) {
            foreach (Cell wCell in aSheet.Cells)
                doCell(aDocumentData, wCell);
            foreach (TextBox wTextBox in aSheet.TextBoxes)
                doTextBox(aDocumentData, wTextBox);
            foreach (Chart wChart in aSheet.Charts)
                doChart(aDocumentData, wChart);
        }

        void doCell(TDocumentData aDocumentData, Cell aCell) {
            // Formula cells are skipped so their formulas are not replaced with plain text, and
            // only string-valued cells go on.
            if (aCell.IsFormula)
                return;
            if (aCell.Type != CellValueType.IsString)
                return;

            // End bounds are exclusive: a merged range starting at row 4 with 3 rows gives rows 4
            // to 6 and an end of 7.
            int wStartRow, wEndRow, wStartColumn, wEndColumn;
            if (!aCell.IsMerged) {
                wStartRow = aCell.Row;
                wEndRow = aCell.Row + 1;
                wStartColumn = aCell.Column;
                wEndColumn = aCell.Column + 1;
            }
            else {
                Aspose.Cells.Range wRange = aCell.GetMergedRange();
                wStartRow = wRange.FirstRow;
                wEndRow = wStartRow + wRange.RowCount;
                wStartColumn = wRange.FirstColumn;
                wEndColumn = wStartColumn + wRange.ColumnCount;
            }

            Cells wCells = aCell.Worksheet.Cells;
            // The cell is skipped only if every row it spans is hidden; one visible row is enough
            // to keep it.
            Boolean wIsHidden = true;
            for (int wRow = wStartRow; wRow < wEndRow; wRow++) {
                if (!wCells.IsRowHidden(wRow)) {
                    wIsHidden = false;
                    break;
                }
            }
            if (wIsHidden)
                return;

            // Columns are checked the same way: the cell is skipped only if all of its columns are
            // hidden.
            wIsHidden = true;
            for (int wColumn = wStartColumn; wColumn < wEndColumn; wColumn++) {
                if (!wCells.IsColumnHidden(wColumn)) {
                    wIsHidden = false;
                    break;
                }
            }
            if (wIsHidden)
                return;

            TParagraphData wParagraphData = new TParagraphData();
            wParagraphData.Control = aCell;
            wParagraphData.Text = aCell.StringValue;
            this.doSplitSentence(wParagraphData);
            this.doMyVisitSentence(aDocumentData, wParagraphData);
            this.doTransSentence(aDocumentData, wParagraphData);
        }

        void doTextBox(TDocumentData aDocumentData, TextBox aTextBox) {
            TParagraphData wParagraphData = new TParagraphData();
            wParagraphData.Control = aTextBox;
            wParagraphData.Text = aTextBox.Text;
            this.doSplitSentence(wParagraphData);
            this.doMyVisitSentence(aDocumentData, wParagraphData);
            this.doTransSentence(aDocumentData, wParagraphData);
        }

        void doChart(TDocumentData aDocumentData, Chart aChart) {
            TParagraphData wParagraphData = new TParagraphData();
            wParagraphData.Control = aChart;
            wParagraphData.Text = aChart.Title.Text;
            this.doSplitSentence(wParagraphData);
            this.doMyVisitSentence(aDocumentData, wParagraphData);
            this.doTransSentence(aDocumentData, wParagraphData);
        }

        void doSplitSentence(TParagraphData aParagraphData) {
            foreach (TSplitSentence.TSentence wSentence in this.FSplitSentence.split(aParagraphData.Text)) {
                // Empty pieces are dropped; whitespace-only pieces are kept so the rebuilt text
                // still has its spacing, but they are flagged as not needing translation.
                if (wSentence.Length == 0)
                    continue;
                TSentenceData wSentenceData = new TSentenceData();
                wSentenceData.TransData.Orgin = wSentence.Text;
                wSentenceData.TransData.NoNeedTrans = wSentence.IsSpace;
                wSentenceData.Pos = wSentence.Start;
                wSentenceData.Length = wSentence.Length;
                aParagraphData.SentenceList.Add(wSentenceData);
            }
            this.checkNoLangSentences(aParagraphData.SentenceList);
        }

        void doMyVisitSentence(TDocumentData aDocumentData, TParagraphData aParagraphData) {
            this.doVisitSentence(aDocumentData, aParagraphData);
        }

        void doTransSentence(TDocumentData aDocumentData, TParagraphData aParagraphData) {
            // Nothing is written in None mode, or when no sentence of this paragraph got a
            // replacement.
            if (aDocumentData.TransMode == TDocumentTransMode.None)
                return;
            if (!aParagraphData.Transed)
                return;
            StringBuilder wText = new StringBuilder();
            // In contrast mode the original sentences are joined first and followed by a line
            // break, so the result is the original text above the translated text.
            if (aDocumentData.TransMode == TDocumentTransMode.ContrastTrans) {
                foreach (TSentenceData wSentenceData in aParagraphData.SentenceList) {
                    wText.Append(wSentenceData.TransData.Orgin);
                }
                wText.AppendLine();
            }
            if (aDocumentData.TransMode == TDocumentTransMode.ContrastTrans
                   || aDocumentData.TransMode == TDocumentTransMode.ReplaceTrans) {
                foreach (TSentenceData wSentenceData in aParagraphData.SentenceList) {
                    // Every sentence, including those without a replacement, is appended, so the
                    // paragraph is rebuilt whole.
                    wText.Append(wSentenceData.TransData.text());
                }
                if (aParagraphData.Control is Cell) {
                    // In contrast mode the cell is also set to wrap text, so both lines of the
                    // two-line value can show.
                    this.setFontName(aDocumentData, aParagraphData.Control as Cell);
                    if (aDocumentData.TransMode == TDocumentTransMode.ContrastTrans) {
                        Style wStyle = (aParagraphData.Control as Cell).GetStyle();
                        wStyle.IsTextWrapped = true;
                        (aParagraphData.Control as Cell).SetStyle(wStyle);
                    }
                    (aParagraphData.Control as Cell).PutValue(wText.ToString());
                }
                else if (aParagraphData.Control is TextBox) {
                    // For text boxes the font is changed directly on the box's Font; chart titles
                    // keep their font.
                    this.setFontName(aDocumentData, (aParagraphData.Control as TextBox).Font);
                    (aParagraphData.Control as TextBox).Text = wText.ToString();
                }
                else if (aParagraphData.Control is Chart) {
                    (aParagraphData.Control as Chart).Title.Text = wText.ToString();
                }
            }
        }

        /// <summary>
        /// An empty or null TransFontName leaves the font as it is.
        /// </summary>
        void setFontName(TDocumentData aDocumentData, Cell aCell) {
            if (String.IsNullOrEmpty(aDocumentData.TransFontName))
                return;
            // The style is fetched, its font changed, and the style set back on the cell, because
            // the change only applies to the cell through SetStyle.
            Style wStyle = aCell.GetStyle();
            setFontName(aDocumentData, wStyle.Font);
            aCell.SetStyle(wStyle);
        }

        void setFontName(TDocumentData aDocumentData, Aspose.Cells.Font aFont) {
            if (String.IsNullOrEmpty(aDocumentData.TransFontName))
                return;
            aFont.Name = aDocumentData.TransFontName;
        }

        internal override void visitSentence(string aDocFileName, TVisitSentenceFunc aVisitFunc, Action<IDocumentData> aStartFunc, Action<IDocumentData> aComplateFunc) {
            TDocumentData wDocumentData = new TDocumentData();
            // Opening the workbook here means the start hook already sees the loaded Book before
            // any sentence is visited.
            wDocumentData.Book = new Workbook(aDocFileName);
            wDocumentData.VisitSentenceFunc = aVisitFunc;
            if (aStartFunc != null)
                aStartFunc(wDocumentData);
            this.doBook(wDocumentData);
            if (aComplateFunc != null)
                aComplateFunc(wDocumentData);
        }

        /// <summary>
        /// Only records the replacement and marks both sentence and paragraph as translated; the
        /// workbook itself is changed later by doTransSentence.
        /// </summary>
        internal override void replaceSentenct(IDocumentData aDocmentData, TDraftDocumentWorker.IParagraphData aParagraphData, TDraftDocumentWorker.ISentenceData aSentenceData, String aText) {
            TParagraphData wParagraphData = aParagraphData as TParagraphData;
            TSentenceData wSentenceData = aSentenceData as TSentenceData;
            wParagraphData.Transed = true;
            wSentenceData.TransData.Transed = true;
            wSentenceData.TransData.Trans = TStringUtils.@default(aText);
        }

        internal override void saveDocment(IDocumentData aDocmentData, String aDocFileName) {
            TDocumentData wDocumentData = aDocmentData as TDocumentData;
            // Creates the target folder first, so Save does not fail when the folder does not
            // exist yet.
            this.createFileDir(aDocFileName);
            wDocumentData.Book.Save(aDocFileName);
        }

    }
}
