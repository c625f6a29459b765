/*
 * Reads a Word document through Aspose.Words, collects the plain text of each paragraph from its
 * runs and smart tags, splits it into sentences and passes them on for visiting, then writes any
 * stored translations back into the paragraph. Traversal starts at visitSentence and recurses
 * through composite nodes. Each paragraph goes to a fresh TDoParagraph, which runs init,
 * doListItem, doNode for every direct child, splitSentence, visitSentence and transSentence in
 * that order. Field nesting is tracked as a parent-linked stack of TFieldData on the shared
 * TDocumentData, which doField pushes and pops as it meets field markers. A small static registrar
 * maps the doc and docx extensions to this worker.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Aspose.Words;
using Aspose.Words.Fields;
using Aspose.Words.Markup;
using valdavia.draft_preprocess.business.draft.nlp;
using valdavia.draft_preprocess.business.utils;

namespace valdavia.draft_preprocess.business.draft.document
{
    /// <summary>
    /// Word-format worker. One instance adds up a word count over every paragraph it processes, and
    /// its sentence splitter is bound to the language given at construction.
    /// </summary>
    internal sealed class TAsposeWordDraftWorker : TDraftDocumentWorker
    {
        /// <summary>
        /// Runs once before the type is first used, so the Aspose license is applied before any
        /// Document is opened.
        /// </summary>
        static TAsposeWordDraftWorker()
        {
            TAsposeUtils.doWordLicense();
        }

        /// <summary>
        /// Role of a recorded paragraph child: plain text, a field marker, a run inside a field's
        /// code, or a run inside a field's displayed result. The two write-back modes treat these
        /// roles differently.
        /// </summary>
        private enum TNodeDataType
        {
            Normal,
            FieldChar,
            TextInFieldCode,
            TextInFieldResult
        }

        /// <summary>
        /// Separates the list-label sentence from sentences cut from the paragraph's body text.
        /// </summary>
        private enum TSentenceDataType
        {
            ParagraphText,
            ParagraphListItem
        }

        /// <summary>
        /// One entry of the field stack. Parent links to the enclosing field and Level is the
        /// nesting depth, 0 for an outermost field. InResult turns true once the field's separator
        /// has been passed. SkipSentence and NoResult mark fields whose contents are left out.
        /// </summary>
        private sealed class TFieldData
        {
            internal TFieldData()
            {
                Type = FieldType.FieldNone;
                Level = 0;
                InResult = false;
                SkipSentence = false;
                NoResult = false;
                Parent = null;
            }

            internal FieldType Type { get; set; }
            internal int Level { get; set; }
            internal bool InResult { get; set; }
            internal bool SkipSentence { get; set; }
            internal bool NoResult { get; set; }
            internal TFieldData Parent { get; set; }
        }

        /// <summary>
        /// Per-document state shared by every paragraph handler: the loaded document, one builder
        /// used for all write-back, and the top of the field stack. The stack carries over between
        /// paragraphs, so a field that spans several paragraphs is still tracked.
        /// </summary>
        private sealed class TDocumentData : TDocumentDataBase
        {
            internal TDocumentData()
            {
                Document = null;
                DocumentBuilder = null;
                FieldData = null;
            }

            internal Document Document { get; set; }
            internal DocumentBuilder DocumentBuilder { get; set; }
            internal TFieldData FieldData { get; set; }
        }

        /// <summary>
        /// Collected state for one paragraph. Nodes is in document order, and each entry's TextPos
        /// and TextLength locate its slice of Text.
        /// </summary>
        private sealed class TParagraphData : TParagraphDataBase
        {
            internal TParagraphData()
            {
                Nodes = new List<TNodeData>();
                Clear();
            }

            /// <summary>
            /// Resets everything, including the Transed flag, so a paragraph only counts as
            /// translated after replaceSentenct sets the flag again.
            /// </summary>
            internal override void Clear()
            {
                base.Clear();
                ParagraphNode = null;
                Text = null;
                Nodes.Clear();
                SentenceList.Clear();
                Transed = false;
                ListItem = null;
            }

            internal Paragraph ParagraphNode { get; set; }
            internal List<TNodeData> Nodes { get; }
            /// <summary>
            /// Holds the list label as a translatable unit when doListItem accepted one; null
            /// otherwise.
            /// </summary>
            internal TTransData ListItem { get; set; }
        }

        /// <summary>
        /// Pos and Length are character offsets into the paragraph text. NodePos and NodeLength
        /// give the range of Nodes entries the sentence covers; for a list-label sentence both stay
        /// 0.
        /// </summary>
        private sealed class TSentenceData : TSentenceDataBase
        {
            internal TSentenceData()
            {
                Type = TSentenceDataType.ParagraphText;
                Pos = 0;
                Length = 0;
                NodePos = 0;
                NodeLength = 0;
            }

            internal TSentenceDataType Type { get; set; }
            internal int Pos { get; set; }
            internal int Length { get; set; }
            internal int NodePos { get; set; }
            internal int NodeLength { get; set; }

            public override string ToString()
            {
                return string.Format("'{0}' ; {1} ; {2},{3} ; {4},{5}", TransData.Orgin, Type, Pos, Length, NodePos, NodeLength);
            }
        }

        /// <summary>
        /// TextPos is the length of the paragraph text just before this node's text was appended.
        /// TextLength is the appended length, 0 for markers and field-code runs. TransText receives
        /// the translation to write back.
        /// </summary>
        private class TNodeData
        {
            internal TNodeDataType Type;
            internal Node Node;
            internal int TextPos;
            internal int TextLength;
            internal string TransText;

            public override string ToString()
            {
                if (Node == null)
                {
                    return "<null>";
                }

                return string.Format("'{0}' ; {1} ; {2},{3} ; {4}", Node == null ? "<null>" : Node.GetText(), Type, TextPos, TextLength, Node == null ? "<null>" : Node.NodeType.ToString());
            }
        }

        /// <summary>
        /// Splits paragraph text into sentences for the language chosen at construction.
        /// </summary>
        private TSplitSentence FSplitSentence;
        /// <summary>
        /// Running word count over every paragraph text and list label seen; the shown code only
        /// ever adds to it.
        /// </summary>
        private int FWordNumber;

        public TAsposeWordDraftWorker(int aLang)
        {
            this.FSplitSentence = new TSplitSentence(aLang);

            this.initSkipFieldList();
        }

        #region 

        /// <summary>
        /// Dispatch for nodes met outside a paragraph handler. Composite nodes are descended into,
        /// field markers update the field stack, and any other leaf node is ignored.
        /// </summary>
        private void doNode(TDocumentData aDocumentData, Node aNode)
        {
            CompositeNode docComp = aNode as CompositeNode;
            if (docComp != null)
            {
                this.doCompositeNode(aDocumentData, docComp);
                return;
            }

            FieldChar fieldChar = aNode as FieldChar;
            if (fieldChar != null)
            {
                this.doField(aDocumentData, fieldChar);
                return;
            }
        }

        /// <summary>
        /// Walks the direct children. Paragraphs get their own handler, and everything else
        /// recurses through doNode, so tables, sections and other containers are reached at any
        /// depth.
        /// </summary>
        private void doCompositeNode(TDocumentData aDocumentData, CompositeNode aCompositeNode)
        {
            NodeCollection nodes = aCompositeNode.ChildNodes;
            foreach (Node node in nodes)
            {
                if (node.NodeType == NodeType.Paragraph)
                {
                    this.doParagraph(aDocumentData, node as Paragraph);
                    continue;
                }

                this.doNode(aDocumentData, node);
            }
        }
        #endregion

        /// <summary>
        /// The order is required. The label is captured before the children build the text,
        /// splitting needs the complete text, visiting needs the sentences, and write-back needs
        /// the translations recorded during the visit. A new TDoParagraph per call gives a
        /// paragraph nested inside another one its own state.
        /// </summary>
        private void doParagraph(TDocumentData aDocumentData, Paragraph aParagraph)
        {
            TDoParagraph doParagraph = new TDoParagraph(this);
            doParagraph.init(aDocumentData, aParagraph);

            doParagraph.doListItem();

            // Only direct children are scanned. Containers among them go through doDefaultNode
            // back to the owner, which recurses.
            foreach (Node node in aParagraph.ChildNodes)
            {
                doParagraph.doNode(node);
            }

            doParagraph.splitSentence();

            doParagraph.visitSentence();

            doParagraph.transSentence();
        }

        /// <summary>
        /// Builds and writes back one paragraph. It shares the owner's field stack through
        /// FDocumentData, so field markers inside the paragraph move the same stack the outer
        /// traversal uses.
        /// </summary>
        private class TDoParagraph
        {
            /// <summary>
            /// Returns early when the translation mode is None or no sentence of this paragraph was
            /// marked translated by replaceSentenct.
            /// </summary>
            internal void transSentence()
            {
                if (this.FDocumentData.TransMode == TDocumentTransMode.None)
                {
                    return;
                }

                if (FParagraphData.Transed == false)
                {
                    return;
                }
                // Every node starts empty, so a node only gets text if a sentence starts in it. A
                // sentence's whole translation goes to its first node (NodePos), and the other
                // nodes it spans stay empty. For example, a sentence over nodes 2 and 3 puts its
                // full translation in node 2 and leaves node 3 blank.
                foreach (TNodeData n in FParagraphData.Nodes)
                {
                    n.TransText = string.Empty;
                }
                foreach (TSentenceData s in FParagraphData.SentenceList)
                {
                    if (s.Type == TSentenceDataType.ParagraphListItem)
                    {
                        // List-label sentences feed the label instead of a node.
                        FParagraphData.ListItem.Trans += s.TransData.text();
                    }
                    else
                    {
                        FParagraphData.Nodes[s.NodePos].TransText += s.TransData.text();
                    }
                }

                if (this.FDocumentData.TransMode == TDocumentTransMode.ReplaceTrans)
                {
                    this.transSentenceReplace();
                }
                else if (this.FDocumentData.TransMode == TDocumentTransMode.ContrastTrans)
                {
                    this.transSentenceContrast();
                }
            }

            private TAsposeWordDraftWorker FOwner;
            /// <summary>
            /// Accumulates the paragraph's flat text as nodes are recorded; TNodeData positions are
            /// offsets into it.
            /// </summary>
            private StringBuilder FTextBuilder;
            private TDocumentData FDocumentData = null;
            private TParagraphData FParagraphData = new TParagraphData();

            /// <summary>
            /// Starts with null state; the real document and paragraph come from the later init
            /// call.
            /// </summary>
            public TDoParagraph(TAsposeWordDraftWorker aOwner)
            {
                FOwner = aOwner;
                FTextBuilder = new StringBuilder(512);
                init(null, null);
            }
            #region 

            /// <summary>
            /// Records a node at the current end of the text buffer and appends its text. The Word
            /// line-break character is replaced by CrLf first, so positions refer to the converted
            /// text. A run of "ab" plus a line break, appended at offset 10, gets TextPos 10 and
            /// TextLength 4, and the next node starts at 14. Empty text still produces a
            /// zero-length entry in Nodes.
            /// </summary>
            private TNodeData makeNodeData(Node aNode, string aText, TNodeDataType aType)
            {
                TNodeData d = new TNodeData()
                {
                    Type = aType,
                    TransText = null,
                    Node = aNode,
                    TextPos = this.FTextBuilder.Length
                };

                string s = TStringUtils.@default(aText);
                s = s.Replace(ControlChar.LineBreak, ControlChar.CrLf);
                d.TextLength = s.Length;
                if (d.TextLength > 0)
                {
                    this.FTextBuilder.Append(s);
                }

                return d;
            }

            /// <summary>
            /// Used for field markers and field-code runs, which must be tracked for write-back but
            /// add nothing to the text.
            /// </summary>
            private TNodeData makeNoTextNodeData(Node aNode, TNodeDataType aType)
            {
                return this.makeNodeData(aNode, null, aType);
            }

            private TNodeData makeRunNodeData(Run aNode, TNodeDataType aType)
            {
                return this.makeNodeData(aNode, aNode.Text, aType);
            }

            /// <summary>
            /// Smart tags are rendered as plain text, so all their inner runs become one slice.
            /// </summary>
            private TNodeData makeTextNodeData(Node aNode, TNodeDataType aType)
            {
                // text : 我们只要 flat text
                string s = aNode.ToString(SaveFormat.Text);
                return this.makeNodeData(aNode, s, aType);
            }

            /// <summary>
            /// Finds the node whose text slice contains aTextIndex, scanning from aStartNodeIndex
            /// and skipping zero-length entries. Slices are in ascending order, so a slice starting
            /// after the index means the target lies before the start point, and the search
            /// restarts from 0. Returns -1 when no slice holds the index. For slices A(0,5),
            /// marker(5,0) and C(5,3), index 6 from start 0 gives 2.
            /// </summary>
            private int indexOfNode(int aStartNodeIndex, int aTextIndex)
            {
                TNodeData d;
                for (int i = this.FParagraphData.Nodes.Count, n = aStartNodeIndex; n < i; n++)
                {
                    d = this.FParagraphData.Nodes[n];
                    if (d.TextLength == 0)
                    {
                        continue;
                    }
                    if (d.TextPos <= aTextIndex && aTextIndex < d.TextPos + d.TextLength)
                    {
                        return n;
                    }
                    if (aTextIndex < d.TextPos)
                    {
                        return this.indexOfNode(0, aTextIndex);
                    }
                }

                return -1;
            }

            private void addNoTextNode(Node aNode, TNodeDataType aType)
            {
                this.FParagraphData.Nodes.Add(this.makeNoTextNodeData(aNode, aType));
            }

            private void addRunNode(Node aNode, TNodeDataType aType)
            {
                this.FParagraphData.Nodes.Add(this.makeRunNodeData(aNode as Run, aType));
            }

            private void addTextNode(Node aNode, TNodeDataType aType)
            {
                this.FParagraphData.Nodes.Add(this.makeTextNodeData(aNode, aType));
            }

            #endregion

            /// <summary>
            /// Nodes the switch does not handle go back to the owner's traversal and are not
            /// recorded here, so they add no text to this paragraph.
            /// </summary>
            private void doDefaultNode(Node aNode)
            {
                FOwner.doNode(FDocumentData, aNode);
            }

            /// <summary>
            /// True inside a field that is on the skip list (or nested in one), or whose result is
            /// empty; false outside any field.
            /// </summary>
            private bool isSkipSentence(TDocumentData aData)
            {
                if (aData.FieldData == null)
                {
                    return false;
                }

                if (aData.FieldData.SkipSentence)
                {
                    return true;
                }

                if (aData.FieldData.NoResult)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Applies the configured translation font to every script slot, so Latin,
            /// complex-script and East Asian characters all use it. An empty setting leaves
            /// formatting unchanged.
            /// </summary>
            private void setFontName(Font aFont)
            {
                if (string.IsNullOrEmpty(this.FDocumentData.TransFontName))
                {
                    return;
                }
                string s = this.FDocumentData.TransFontName;
                aFont.Name = s;
                aFont.NameAscii = s;
                aFont.NameBi = s;
                aFont.NameFarEast = s;
                aFont.NameOther = s;
            }

            /// <summary>
            /// Must run before the other steps. It ties the handler to the shared document state
            /// and clears the text, nodes, sentences and list label.
            /// </summary>
            public void init(TDocumentData aDocumentData, Paragraph aParagraphNode)
            {
                FTextBuilder.Clear();
                FParagraphData.Clear();
                FParagraphData.ParagraphNode = aParagraphNode;
                FDocumentData = aDocumentData;
            }

            /// <summary>
            /// Takes the label text filled by UpdateListLabels at load as a translatable unit.
            /// Paragraphs that are not list items, have an empty label, or have a single-character
            /// label above 0xE000 get no label unit.
            /// </summary>
            public void doListItem()
            {
                if (FParagraphData.ParagraphNode == null)
                {
                    return;
                }

                if (!FParagraphData.ParagraphNode.IsListItem)
                {
                    return;
                }

                string s = FParagraphData.ParagraphNode.ListLabel.LabelString;
                if (string.IsNullOrEmpty(s))
                {
                    return;
                }

                if (s.Length == 1)
                {
                    if (s[0] > 0xe000)
                    {
                        // 要排除不适合检查语种的字符
                        return;
                    }
                }

                FParagraphData.ListItem = new TTransData();
                FParagraphData.ListItem.Orgin = s;
            }

            public void doNode(Node aNode)
            {
                switch (aNode.NodeType)
                {
                    #region # type

                    // doField runs first so the skip test sees the field that is just starting; a
                    // skipped field's start marker is not recorded.
                    case NodeType.FieldStart:
                        {
                            FOwner.doField(FDocumentData, aNode as FieldChar);
                            if (this.isSkipSentence(FDocumentData))
                            {
                                // 1  域：全不要
                                // 2  节 ...
                            }
                            else
                            {
                                this.addNoTextNode(aNode, TNodeDataType.FieldChar);
                            }
                            break;
                        }
                    // Tested while the stack still shows this field, so the separator is recorded
                    // exactly when its start marker was.
                    case NodeType.FieldSeparator:
                        {
                            if (!this.isSkipSentence(FDocumentData))
                            {
                                this.addNoTextNode(aNode, TNodeDataType.FieldChar);
                            }
                            FOwner.doField(FDocumentData, aNode as FieldChar);
                            break;
                        }
                    // Tested before doField pops the field, so the end marker is skipped exactly
                    // when its own field is.
                    case NodeType.FieldEnd:
                        {
                            if (!this.isSkipSentence(FDocumentData))
                            {
                                this.addNoTextNode(aNode, TNodeDataType.FieldChar);
                            }
                            FOwner.doField(FDocumentData, aNode as FieldChar);
                            break;
                        }
                    // Outside fields a run is body text, and inside a skipped field it is dropped.
                    // Before the separator it is field code, recorded without text so it never
                    // reaches the splitter. After the separator it is the visible result and is
                    // translated.
                    case NodeType.Run:
                        {
                            if (FDocumentData.FieldData == null)
                            {
                                this.addRunNode(aNode, TNodeDataType.Normal);
                            }
                            else if (this.isSkipSentence(FDocumentData))
                            {
                                // 1  域：全不要
                                // 2  节 ...
                            }
                            else if (FDocumentData.FieldData.InResult == false)
                            {
                                this.addNoTextNode(aNode, TNodeDataType.TextInFieldCode);
                            }
                            else
                            {
                                this.addRunNode(aNode, TNodeDataType.TextInFieldResult);
                            }
                            break;
                        }
                    // Same rules as a run, but the whole smart tag is one entry carrying its
                    // flattened text.
                    case NodeType.SmartTag:
                        {
                            if (FDocumentData.FieldData == null)
                            {
                                this.addTextNode(aNode, TNodeDataType.Normal);
                            }
                            else if (this.isSkipSentence(FDocumentData))
                            {
                                // 1  域：全不要
                                // 2  节 ...
                            }
                            else if (FDocumentData.FieldData.InResult == false)
                            {
                                this.addNoTextNode(aNode, TNodeDataType.TextInFieldCode);
                            }
                            else
                            {
                                this.addTextNode(aNode, TNodeDataType.TextInFieldResult);
                            }
                            break;
                        }
                    default:
                        {
                            this.doDefaultNode(aNode);
                            break;
                        }

                        #endregion
                }
            }

            /// <summary>
            /// Fixes the paragraph text, counts its words, and maps each sentence from the splitter
            /// onto the node entries it covers.
            /// </summary>
            public void splitSentence()
            {
                FParagraphData.Text = FTextBuilder.ToString();
                // Field code and skipped fields are not counted, since their text never enters the
                // buffer.
                FOwner.FWordNumber += TCalcTextWordNumber.wordNumber(FParagraphData.Text);

                #region 处理特殊的列表类型

                // The label becomes the first sentence, typed so transSentence routes its
                // translation to the label. Its words are counted separately because the label is
                // not part of Text.
                if (FParagraphData.ListItem != null)
                {
                    TSentenceData listItemSentence = new TSentenceData();
                    listItemSentence.Type = TSentenceDataType.ParagraphListItem;
                    listItemSentence.TransData.Orgin = FParagraphData.ListItem.Orgin;
                    listItemSentence.Pos = 0;
                    listItemSentence.Length = listItemSentence.TransData.Orgin.Length;
                    FParagraphData.SentenceList.Add(listItemSentence);
                    FOwner.FWordNumber += TCalcTextWordNumber.wordNumber(FParagraphData.ListItem.Orgin);
                }

                #endregion

                #region 切割句子

                IList<TSplitSentence.TSentence> sentenceList;
                int startNodeIndex;
                int endNodeIndex;
                int nodeCount;

                sentenceList = FOwner.FSplitSentence.split(FParagraphData.Text);

                nodeCount = FParagraphData.Nodes.Count;

                startNodeIndex = 0;
                // startNodeIndex carries over, so each search resumes at the node where the
                // previous sentence began.
                foreach (TSplitSentence.TSentence sentence in sentenceList)
                {
                    if (sentence.Length == 0)
                    {
                        continue;
                    }

                    // The first character locates the sentence's first node; a sentence whose
                    // start is in no slice is dropped.
                    endNodeIndex = this.indexOfNode(startNodeIndex, sentence.Start);
                    if (endNodeIndex == -1)
                    {
                        continue;
                    }
                    startNodeIndex = endNodeIndex;

                    // The last character, Start + Length - 1, locates the final node. For Start 3
                    // and Length 4, characters 3 and 6 are looked up. If they fall in nodes 1 and
                    // 2, the sentence gets NodePos 1 and NodeLength 2.
                    endNodeIndex = this.indexOfNode(startNodeIndex, sentence.Start + sentence.Length - 1);
                    if (endNodeIndex == -1)
                    {
                        continue;
                    }
                    if (endNodeIndex < startNodeIndex)
                    {
                        continue;
                    }

                    TSentenceData s;
                    s = new TSentenceData();
                    s.Type = TSentenceDataType.ParagraphText;
                    s.TransData.Orgin = sentence.Text;
                    // Whitespace-only sentences are kept for position mapping but flagged as not
                    // needing translation.
                    s.TransData.NoNeedTrans = sentence.IsSpace;
                    s.Pos = sentence.Start;
                    s.Length = sentence.Length;
                    s.NodePos = startNodeIndex;
                    s.NodeLength = endNodeIndex + 1 - startNodeIndex;

                    FParagraphData.SentenceList.Add(s);
                }

                FOwner.checkNoLangSentences(FParagraphData.SentenceList);

                #endregion
            }

            /// <summary>
            /// Hands the document state and this paragraph's data to the owner's visit routine.
            /// Translations recorded through replaceSentenct before transSentence runs are what it
            /// consumes.
            /// </summary>
            public void visitSentence()
            {
                FOwner.doVisitSentence(this.FDocumentData, FParagraphData);
            }
            /// <summary>
            /// Overwrites the paragraph with its translation in place.
            /// </summary>
            internal void transSentenceReplace()
            {
                #region ## 替换翻译

                // ListItem
                if (FParagraphData.ListItem != null)
                {
                    if (FParagraphData.ParagraphNode != null)
                    {
                        // 清空对应的列表号
                        {
                            // Moving to the paragraph and then to its first child puts the cursor
                            // before the first node, so the translated label is written at the
                            // paragraph start. Automatic numbering is then removed because the
                            // label now exists as literal text.
                            FDocumentData.DocumentBuilder.MoveTo(FParagraphData.ParagraphNode);
                            if (FParagraphData.ParagraphNode.HasChildNodes)
                            {
                                FDocumentData.DocumentBuilder.MoveTo(FParagraphData.ParagraphNode.FirstChild);
                            }
                            this.setFontName(FDocumentData.DocumentBuilder.Font);
                            FDocumentData.DocumentBuilder.Write(FParagraphData.ListItem.text());

                            FParagraphData.ParagraphNode.ListFormat.RemoveNumbers();
                        }
                    }
                }

                foreach (TNodeData n in FParagraphData.Nodes)
                {
                    switch (n.Type)
                    {
                        // Field markers and field-code runs are deleted, leaving the former result
                        // runs as plain text. The ParentNode check passes over nodes already
                        // detached.
                        case TNodeDataType.FieldChar: // 移除
                        case TNodeDataType.TextInFieldCode: // 移除
                            {
                                if (n.Node.ParentNode != null)
                                {
                                    n.Node.Remove();
                                }

                                break;
                            }
                        case TNodeDataType.Normal:
                        case TNodeDataType.TextInFieldResult:
                            {
                                switch (n.Node.NodeType)
                                {
                                    // A run takes its translation directly and keeps its own
                                    // formatting apart from the font name.
                                    case NodeType.Run:
                                        {
                                            (n.Node as Run).Text = n.TransText;
                                            this.setFontName((n.Node as Run).Font);
                                            break;
                                        }
                                    // The translation is written at the tag's position. The tag's
                                    // runs are then removed, and the tag itself is removed if
                                    // nothing remains in it.
                                    case NodeType.SmartTag:
                                        {
                                            FDocumentData.DocumentBuilder.MoveTo(n.Node);
                                            this.setFontName(FDocumentData.DocumentBuilder.Font);
                                            FDocumentData.DocumentBuilder.Write(n.TransText);

                                            #region # 移除全部的子节点

                                            SmartTag tag = n.Node as SmartTag;
                                            foreach (Node node in tag)
                                            {
                                                if (node.NodeType == NodeType.Run)
                                                {
                                                    node.Remove();
                                                }
                                            }

                                            if (tag.Count == 0)
                                            {
                                                tag.Remove();
                                            }

                                            #endregion
                                            break;
                                        }
                                    // Other recorded nodes get the translation written at their
                                    // position, and the original node stays.
                                    default:
                                        {
                                            FDocumentData.DocumentBuilder.MoveTo(n.Node);
                                            this.setFontName(FDocumentData.DocumentBuilder.Font);
                                            FDocumentData.DocumentBuilder.Write(n.TransText);
                                            break;
                                        }
                                }

                                break;
                            }
                    }
                }

                #endregion
            }

            /// <summary>
            /// Keeps the original text and appends the translation after it, inside the same
            /// paragraph.
            /// </summary>
            internal void transSentenceContrast()
            {
                #region ## 插入翻译

                {
                    // The cursor goes to the paragraph. Unless the collected text already ends in
                    // a carriage return, line feed or Word line break, a line break is written so
                    // the translation starts on its own line.
                    FDocumentData.DocumentBuilder.MoveTo(FParagraphData.ParagraphNode);
                    string s = TStringUtils.@default(FParagraphData.Text);
                    bool endsWithLineBreak = false;
                    if (!endsWithLineBreak)
                    {
                        if (s.EndsWith(ControlChar.Cr))
                        {
                            endsWithLineBreak = true;
                        }
                    }
                    if (!endsWithLineBreak)
                    {
                        if (s.EndsWith(ControlChar.CrLf))
                        {
                            endsWithLineBreak = true;
                        }
                    }
                    if (!endsWithLineBreak)
                    {
                        if (s.EndsWith(ControlChar.Lf))
                        {
                            endsWithLineBreak = true;
                        }
                    }
                    if (!endsWithLineBreak)
                    {
                        if (s.EndsWith(ControlChar.LineBreak))
                        {
                            endsWithLineBreak = true;
                        }
                    }
                    if (!endsWithLineBreak)
                    {
                        FDocumentData.DocumentBuilder.Write(ControlChar.LineBreak);
                    }
                }

                // ListItem
                if (FParagraphData.ListItem != null)
                {
                    if (FParagraphData.ParagraphNode != null)
                    {
                        // 获取之后的一个节点
                        Node firstNode;
                        // firstNode is remembered so the code can detect whether the following
                        // Write changes the paragraph's front node.
                        firstNode = FParagraphData.ParagraphNode.FirstChild;

                        // 清空对应的列表号
                        FDocumentData.DocumentBuilder.MoveTo(FParagraphData.ParagraphNode);
                        if (FParagraphData.ParagraphNode.HasChildNodes)
                        {
                            FDocumentData.DocumentBuilder.MoveTo(firstNode);
                        }
                        FDocumentData.DocumentBuilder.Write(string.Empty);

                        // 以原格式插入节点
                        bool bNeedMakeNew = true;
                        // If the front node changed and is a Run, that run is detached and given
                        // the label translation and the translation font. It is then reinserted at
                        // the paragraph, reusing its formatting. Otherwise a new label is written
                        // with the builder's current font.
                        if (firstNode != FParagraphData.ParagraphNode.FirstChild)
                        {
                            // copy
                            Run run = FParagraphData.ParagraphNode.FirstChild as Run;
                            if (run != null)
                            {
                                run.Remove();
                                this.setFontName(run.Font);
                                run.Text = FParagraphData.ListItem.text();
                                FDocumentData.DocumentBuilder.MoveTo(FParagraphData.ParagraphNode);
                                FDocumentData.DocumentBuilder.InsertNode(run);
                                bNeedMakeNew = false;
                            }
                        }

                        // make new
                        FDocumentData.DocumentBuilder.MoveTo(FParagraphData.ParagraphNode);
                        if (bNeedMakeNew)
                        {
                            this.setFontName(FDocumentData.DocumentBuilder.Font);
                            FDocumentData.DocumentBuilder.Write(FParagraphData.ListItem.text());
                        }
                    }
                }

                foreach (TNodeData n in FParagraphData.Nodes)
                {
                    // 对比翻译时候， 不把域放入翻译之后，
                    // 因为域放在开头，插入时候会有问题
                    switch (n.Type)
                    {
                        case TNodeDataType.Normal:
                        case TNodeDataType.TextInFieldResult:
                            {
                                switch (n.Node.NodeType)
                                {
                                    // A shallow clone keeps the run's formatting. Its text is
                                    // replaced and it is inserted at the cursor, so runs follow in
                                    // their original order.
                                    case NodeType.Run:
                                        {
                                            Run run;
                                            run = n.Node.Clone(false) as Run;
                                            this.setFontName(run.Font);
                                            run.Text = n.TransText;
                                            FDocumentData.DocumentBuilder.InsertNode(run);
                                            break;
                                        }
                                    // A deep copy of the tag is inserted only to place the cursor.
                                    // The translation is written at it, the copy is removed, and
                                    // the cursor returns to the paragraph for the next node.
                                    case NodeType.SmartTag:
                                        {
                                            SmartTag tag;
                                            tag = n.Node.Clone(true) as SmartTag;
                                            FDocumentData.DocumentBuilder.InsertNode(tag);

                                            FDocumentData.DocumentBuilder.MoveTo(tag);
                                            this.setFontName(FDocumentData.DocumentBuilder.Font);
                                            FDocumentData.DocumentBuilder.Write(n.TransText);

                                            tag.Remove();

                                            FDocumentData.DocumentBuilder.MoveTo(FParagraphData.ParagraphNode);
                                            break;
                                        }
                                    // Other nodes follow the same insert, write and remove pattern
                                    // as smart tags.
                                    default:
                                        {
                                            #region # default

                                            Node node;
                                            node = n.Node.Clone(true);
                                            FDocumentData.DocumentBuilder.InsertNode(node);

                                            FDocumentData.DocumentBuilder.MoveTo(node);
                                            this.setFontName(FDocumentData.DocumentBuilder.Font);
                                            FDocumentData.DocumentBuilder.Write(n.TransText);

                                            node.Remove();

                                            FDocumentData.DocumentBuilder.MoveTo(FParagraphData.ParagraphNode);

                                            #endregion
                                            break;
                                        }
                                }

                                break;
                            }
                    }

                }

                #endregion

            }
        }

        #region 

        /// <summary>
        /// Field types whose content is never collected or translated; a nested field inherits its
        /// parent's skip state.
        /// </summary>
        private HashSet<FieldType> FSkipFieldList = new HashSet<FieldType>();

        private void initSkipFieldList()
        {
            FSkipFieldList.Clear();
            FSkipFieldList.Add(FieldType.FieldTOA);
            FSkipFieldList.Add(FieldType.FieldTOC);
            FSkipFieldList.Add(FieldType.FieldPage);
            FSkipFieldList.Add(FieldType.FieldNumPages);
            FSkipFieldList.Add(FieldType.FieldSectionPages);
            FSkipFieldList.Add(FieldType.FieldPageRef);
        }

        /// <summary>
        /// Maintains the field stack. A start marker pushes a new entry, a separator flags the
        /// current entry as being in its result, and an end marker pops back to the parent.
        /// Separator and end markers do nothing when no field is open. A TOC field pushes level 0
        /// with SkipSentence set, and a PAGEREF inside it pushes level 1 and inherits the skip.
        /// </summary>
        private void doField(TDocumentData aDocumentData, FieldChar aField)
        {
            switch (aField.NodeType)
            {
                case NodeType.FieldStart:
                    {
                        TFieldData fieldData = new TFieldData();
                        fieldData.Type = aField.FieldType;
                        fieldData.Level = aDocumentData.FieldData == null ? 0 : aDocumentData.FieldData.Level + 1;
                        fieldData.Parent = aDocumentData.FieldData;
                        if (fieldData.Parent != null)
                        {
                            fieldData.SkipSentence = fieldData.Parent.SkipSentence;
                        }
                        if (!fieldData.SkipSentence)
                        {
                            fieldData.SkipSentence = this.FSkipFieldList.Contains(fieldData.Type);
                        }
                        // A field whose result is empty is marked too, which makes isSkipSentence
                        // true for its contents.
                        if (string.IsNullOrEmpty(aField.GetField().Result))
                        {
                            fieldData.NoResult = true;
                        }

                        aDocumentData.FieldData = fieldData;
                        break;
                    }
                case NodeType.FieldSeparator:
                    {
                        if (aDocumentData.FieldData != null)
                        {
                            aDocumentData.FieldData.InResult = true;
                        }

                        break;
                    }
                case NodeType.FieldEnd:
                    {
                        if (aDocumentData.FieldData != null)
                        {
                            aDocumentData.FieldData = aDocumentData.FieldData.Parent;
                        }
                        break;
                    }
            }
        }

        #endregion
        #region ## TDraftDocumentWorker

        /// <summary>
        /// Loads the file and prepares one builder for all write-back. It fills list labels so
        /// doListItem can read them, then runs the start callback, the full traversal and the
        /// completion callback in that order. Either callback may be null.
        /// </summary>
        internal override void visitSentence(string aDocFileName,
            TDraftDocumentWorker.TVisitSentenceFunc aVisitFunc,
            Action<IDocumentData> aStartFunc,
            Action<IDocumentData> aComplateFunc)
        {
            TDocumentData documentData = new TDocumentData();
            documentData.Document = new Document(aDocFileName);
            documentData.DocumentBuilder = new DocumentBuilder(documentData.Document);
            documentData.VisitSentenceFunc = aVisitFunc;

            documentData.Document.UpdateListLabels();

            if (aStartFunc != null)
            {
                aStartFunc(documentData);
            }

            this.doNode(documentData, documentData.Document);

            if (aComplateFunc != null)
            {
                aComplateFunc(documentData);
            }
        }

        /// <summary>
        /// Stores one sentence's translation and marks its paragraph, which is what lets
        /// transSentence write anything for that paragraph. The arguments are cast to this worker's
        /// own data types.
        /// </summary>
        internal override void replaceSentenct(IDocumentData aDocmentData,
            IParagraphData aParagraphData,
            ISentenceData aSentenceData,
            string aText)
        {
            TParagraphData paragraphData = aParagraphData as TParagraphData;
            TSentenceData sentenceData = aSentenceData as TSentenceData;

            paragraphData.Transed = true;
            sentenceData.TransData.Transed = true;
            sentenceData.TransData.Trans = TStringUtils.@default(aText);
        }

        /// <summary>
        /// Creates the target folder, then saves; Aspose picks the output format from the file
        /// extension.
        /// </summary>
        internal override void saveDocment(IDocumentData aDocmentData, string aDocFileName)
        {
            TDocumentData documentData = aDocmentData as TDocumentData;
            this.createFileDir(aDocFileName);
            documentData.Document.Save(aDocFileName);
        }

        #endregion
    }

    /// <summary>
    /// Registers this worker under the Word mime type for both doc and docx, with a factory that
    /// builds a worker for a given language.
    /// </summary>
    internal static class TAsposeWordDraftWorker_SupportDraftFileFormat
    {
        public static void regedit()
        {
            TSupportDraftFileFormat draftFileFormat = TSupportDraftFileFormat.instance();
            string mimeType = "application/msword";
            Type classType = typeof(TAsposeWordDraftWorker);

            draftFileFormat.regeditMimeType(mimeType, "Word 文档");
            draftFileFormat.regeditClass(classType, (int aLang) => { return new TAsposeWordDraftWorker(aLang); });
            draftFileFormat.regedit("docx", mimeType, classType);
            draftFileFormat.regedit("doc", mimeType, classType);
        }
    }
}
