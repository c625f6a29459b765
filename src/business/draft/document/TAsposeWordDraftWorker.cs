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
    internal sealed class TAsposeWordDraftWorker : TDraftDocumentWorker
    {
        static TAsposeWordDraftWorker()
        {
            TAsposeUtils.doWordLicense();
        }

        private enum TNodeDataType
        {
            Normal,
            FieldChar,
            TextInFieldCode,
            TextInFieldResult
        }

        private enum TSentenceDataType
        {
            ParagraphText,
            ParagraphListItem
        }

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

        private sealed class TParagraphData : TParagraphDataBase
        {
            internal TParagraphData()
            {
                Nodes = new List<TNodeData>();
                Clear();
            }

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
            internal TTransData ListItem { get; set; }
        }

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

                return string.Format("'{0}' ; {1} ; {1},{2} ; {3}", Node == null ? "<null>" : Node.GetText(), Type, TextPos, TextLength, Node == null ? "<null>" : Node.NodeType.ToString());
            }
        }

        private TSplitSentence FSplitSentence;
        private int FNumber;

        public TAsposeWordDraftWorker(int aLang)
        {
            this.FSplitSentence = new TSplitSentence(aLang);

            this.initSkipFieldList();
        }

        #region 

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

        private void doCompositeNode(TDocumentData aDocumentData, CompositeNode aCompositeNode)
        {
            NodeCollection nodes = aCompositeNode.ChildNodes;
            foreach (Node node in nodes)
            {
                NodeType nt = node.NodeType;
                if (nt == NodeType.Paragraph)
                {
                    this.doParagraph(aDocumentData, node as Paragraph);
                    continue;
                }

                this.doNode(aDocumentData, node);
            }
        }
        #endregion

        private void doParagraph(TDocumentData aDocumentData, Paragraph aParagraph)
        {
            TDoParagraph doParagraph = new TDoParagraph(this);
            doParagraph.init(aDocumentData, aParagraph);

            // 0
            doParagraph.doListItem();

            // 1
            foreach (Node node0 in aParagraph.ChildNodes)
            {
                doParagraph.doNode(node0);
            }

            // 2
            doParagraph.splitSentence();

            // 3
            doParagraph.visitSentence();

            // 4
            doParagraph.transSentence();
        }

        private class TDoParagraph
        {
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
                foreach (TNodeData n in FParagraphData.Nodes)
                {
                    n.TransText = string.Empty;
                }
                foreach (TSentenceData s in FParagraphData.SentenceList)
                {
                    TSentenceDataType t = s.Type;
                    if (t == TSentenceDataType.ParagraphListItem)
                    {
                        FParagraphData.ListItem.Trans += s.TransData.text();
                    }
                    else
                    {
                        FParagraphData.Nodes[s.NodePos].TransText += s.TransData.text();
                    }
                }

                if (this.FDocumentData.TransMode == TDocumentTransMode.ReplaceTrans)
                {
                    this.transSentenceOne();
                }
                else if (this.FDocumentData.TransMode == TDocumentTransMode.ContrastTrans)
                {
                    this.transSentenceTwo();
                }
            }

            private TAsposeWordDraftWorker FOwner;
            private StringBuilder FTextBuilder;
            private TDocumentData FDocumentData = null;
            private TParagraphData FParagraphData = new TParagraphData();

            public TDoParagraph(TAsposeWordDraftWorker aOwner)
            {
                FOwner = aOwner;
                FTextBuilder = new StringBuilder(512);
                init(null, null);
            }
            #region 

            private TNodeData makeNodeDate(Node aNode, string aText, TNodeDataType aType)
            {
                TNodeData d = new TNodeData()
                {
                    Type = aType,
                    TransText = null,
                    Node = aNode,
                    TextPos = this.FTextBuilder.Length
                };

                string s = TStringUtils.@default(aText);
                s.Replace(ControlChar.LineBreak, ControlChar.CrLf);
                d.TextLength = s.Length;
                if (d.TextLength > 0)
                {
                    this.FTextBuilder.Append(s);
                }

                return d;
            }

            private TNodeData makeNoTextNodeDate(Node aNode, TNodeDataType aType)
            {
                return this.makeNodeDate(aNode, null, aType);
            }

            private TNodeData makeRunNodeDate(Run aNode, TNodeDataType aType)
            {
                return this.makeNodeDate(aNode, aNode.Text, aType);
            }

            private TNodeData makeTextNodeDate(Node aNode, TNodeDataType aType)
            {
                // 1 text : 我们只要 flat text
                string s = aNode.ToString(SaveFormat.Text);
                return this.makeNodeDate(aNode, s, aType);
            }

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
                this.FParagraphData.Nodes.Add(this.makeNoTextNodeDate(aNode, aType));
            }

            private void addRunNode(Node aNode, TNodeDataType aType)
            {
                // 1
                this.FParagraphData.Nodes.Add(this.makeRunNodeDate(aNode as Run, aType));
            }

            private void addTextNode(Node aNode, TNodeDataType aType)
            {
                // 2
                this.FParagraphData.Nodes.Add(this.makeTextNodeDate(aNode, aType));
            }

            #endregion

            private void doDefaultNode(Node aNode)
            {
                FOwner.doNode(FDocumentData, aNode);
            }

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

            public void init(TDocumentData aDocumentData, Paragraph aParagraphNode)
            {
                FTextBuilder.Clear();
                FParagraphData.Clear();
                FParagraphData.ParagraphNode = aParagraphNode;
                FDocumentData = aDocumentData;
            }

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
                    case NodeType.FieldSeparator:
                        {
                            if (!this.isSkipSentence(FDocumentData))
                            {
                                this.addNoTextNode(aNode, TNodeDataType.FieldChar);
                            }
                            FOwner.doField(FDocumentData, aNode as FieldChar);
                            break;
                        }
                    case NodeType.FieldEnd:
                        {
                            if (!this.isSkipSentence(FDocumentData))
                            {
                                this.addNoTextNode(aNode, TNodeDataType.FieldChar);
                            }
                            FOwner.doField(FDocumentData, aNode as FieldChar);
                            break;
                        }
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

            public void splitSentence()
            {
                FParagraphData.Text = FTextBuilder.ToString();
                FOwner.FNumber += TCalcTextWordNumber.wordNumber(FParagraphData.Text);

                #region 处理特殊的列表类型

                if (FParagraphData.ListItem != null)
                {
                    TSentenceData s0 = new TSentenceData();
                    s0.Type = TSentenceDataType.ParagraphListItem;
                    s0.TransData.Orgin = FParagraphData.ListItem.Orgin;
                    s0.Pos = 0;
                    s0.Length = s0.TransData.Orgin.Length;
                    FParagraphData.SentenceList.Add(s0);
                    FOwner.FNumber += TCalcTextWordNumber.wordNumber(FParagraphData.ListItem.Orgin);
                }

                #endregion

                #region 切割句子

                TSplitSentence.TSentence s1;
                IList<TSplitSentence.TSentence> sentenceList;
                int startNodeIndex;
                int endNodeIndex;
                int nodeCount;

                sentenceList = FOwner.FSplitSentence.split(FParagraphData.Text);

                nodeCount = FParagraphData.Nodes.Count;

                startNodeIndex = 0;
                foreach (var v0 in sentenceList)
                {
                    s1 = v0;
                    if (s1.Length == 0)
                    {
                        continue;
                    }

                    // 1
                    endNodeIndex = this.indexOfNode(startNodeIndex, s1.Start);
                    if (endNodeIndex == -1)
                    {
                        continue;
                    }
                    startNodeIndex = endNodeIndex;

                    // 2
                    endNodeIndex = this.indexOfNode(startNodeIndex, s1.Start + s1.Length - 1);
                    if (endNodeIndex == -1)
                    {
                        continue;
                    }
                    if (endNodeIndex < startNodeIndex)
                    {
                        continue;
                    }

                    // 3
                    TSentenceData s;
                    s = new TSentenceData();
                    s.Type = TSentenceDataType.ParagraphText;
                    s.TransData.Orgin = s1.Text;
                    s.TransData.NoNeedTrans = s1.IsSpace;
                    s.Pos = s1.Start;
                    s.Length = s1.Length;
                    s.NodePos = startNodeIndex;
                    s.NodeLength = endNodeIndex + 1 - startNodeIndex;

                    FParagraphData.SentenceList.Add(s);
                }

                FOwner.checkNoLangSentences(FParagraphData.SentenceList);

                #endregion
            }

            public void visitSentence()
            {
                FOwner.doVisitSentence(this.FDocumentData, FParagraphData);
            }
            internal void transSentenceOne()
            {
                #region ## 替换翻译

                // 0 ListItem
                if (FParagraphData.ListItem != null)
                {
                    if (FParagraphData.ParagraphNode != null)
                    {
                        // 1  清空对应的列表号
                        {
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

                // 1
                foreach (TNodeData n in FParagraphData.Nodes)
                {
                    TNodeDataType d = n.Type;
                    switch (d)
                    {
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
                                // 1
                                switch (n.Node.NodeType)
                                {
                                    case NodeType.Run:
                                        {
                                            (n.Node as Run).Text = n.TransText;
                                            this.setFontName((n.Node as Run).Font);
                                            break;
                                        }
                                    case NodeType.SmartTag:
                                        {
                                            FDocumentData.DocumentBuilder.MoveTo(n.Node);
                                            this.setFontName(FDocumentData.DocumentBuilder.Font);
                                            FDocumentData.DocumentBuilder.Write(n.TransText);

                                            #region # 移除全部的子节点

                                            // 1
                                            SmartTag tag1 = n.Node as SmartTag;
                                            foreach (Node node in tag1)
                                            {
                                                if (node.NodeType == NodeType.Run)
                                                {
                                                    node.Remove();
                                                }
                                            }

                                            // 2
                                            if (tag1.Count == 0)
                                            {
                                                tag1.Remove();
                                            }

                                            #endregion
                                            break;
                                        }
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

            internal void transSentenceTwo()
            {
                #region ## 插入翻译

                // 0
                {
                    FDocumentData.DocumentBuilder.MoveTo(FParagraphData.ParagraphNode);
                    string s = TStringUtils.@default(FParagraphData.Text);
                    bool s1 = false;
                    if (!s1)
                    {
                        if (s.EndsWith(ControlChar.Cr))
                        {
                            s1 = true;
                        }
                    }
                    if (!s1)
                    {
                        if (s.EndsWith(ControlChar.CrLf))
                        {
                            s1 = true;
                        }
                    }
                    if (!s1)
                    {
                        if (s.EndsWith(ControlChar.Lf))
                        {
                            s1 = true;
                        }
                    }
                    if (!s1)
                    {
                        if (s.EndsWith(ControlChar.LineBreak))
                        {
                            s1 = true;
                        }
                    }
                    if (!s1)
                    {
                        FDocumentData.DocumentBuilder.Write(ControlChar.LineBreak);
                    }
                }

                // 1 ListItem
                if (FParagraphData.ListItem != null)
                {
                    if (FParagraphData.ParagraphNode != null)
                    {
                        // 0  获取之后的一个节点
                        Node node0;
                        node0 = FParagraphData.ParagraphNode.FirstChild;

                        // 1  清空对应的列表号
                        FDocumentData.DocumentBuilder.MoveTo(FParagraphData.ParagraphNode);
                        if (FParagraphData.ParagraphNode.HasChildNodes)
                        {
                            FDocumentData.DocumentBuilder.MoveTo(node0);
                        }
                        FDocumentData.DocumentBuilder.Write(string.Empty);

                        // 2  以原格式插入节点
                        bool bNeedMakeNew = true;
                        if (node0 != FParagraphData.ParagraphNode.FirstChild)
                        {
                            // 1 copy
                            Run run1 = FParagraphData.ParagraphNode.FirstChild as Run;
                            if (run1 != null)
                            {
                                run1.Remove();
                                this.setFontName(run1.Font);
                                run1.Text = FParagraphData.ListItem.text();
                                // 2
                                FDocumentData.DocumentBuilder.MoveTo(FParagraphData.ParagraphNode);
                                FDocumentData.DocumentBuilder.InsertNode(run1);
                                bNeedMakeNew = false;
                            }
                        }

                        // 3 make new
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
                    TNodeDataType d = n.Type;
                    switch (d)
                    {
                        case TNodeDataType.Normal:
                        case TNodeDataType.TextInFieldResult:
                            {
                                // 1
                                switch (n.Node.NodeType)
                                {
                                    case NodeType.Run:
                                        {
                                            Run node0;
                                            node0 = n.Node.Clone(false) as Run;
                                            this.setFontName(node0.Font);
                                            node0.Text = n.TransText;
                                            FDocumentData.DocumentBuilder.InsertNode(node0);
                                            break;
                                        }
                                    case NodeType.SmartTag:
                                        {
                                            SmartTag node0;
                                            node0 = n.Node.Clone(true) as SmartTag;
                                            FDocumentData.DocumentBuilder.InsertNode(node0);

                                            FDocumentData.DocumentBuilder.MoveTo(node0);
                                            this.setFontName(FDocumentData.DocumentBuilder.Font);
                                            FDocumentData.DocumentBuilder.Write(n.TransText);

                                            node0.Remove();

                                            FDocumentData.DocumentBuilder.MoveTo(FParagraphData.ParagraphNode);
                                            break;
                                        }
                                    default:
                                        {
                                            #region # default

                                            Node node0;
                                            node0 = n.Node.Clone(true);
                                            FDocumentData.DocumentBuilder.InsertNode(node0);

                                            FDocumentData.DocumentBuilder.MoveTo(node0);
                                            this.setFontName(FDocumentData.DocumentBuilder.Font);
                                            FDocumentData.DocumentBuilder.Write(n.TransText);

                                            node0.Remove();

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

        private void doField(TDocumentData aDocumentData, FieldChar aField)
        {
            switch (aField.NodeType)
            {
                case NodeType.FieldStart:
                    {
                        // 1
                        TFieldData fieldData = new TFieldData();
                        fieldData.Type = aField.FieldType;
                        fieldData.Level = aDocumentData.FieldData == null ? 0 : aDocumentData.FieldData.Level + 1;
                        // 2
                        fieldData.Parent = aDocumentData.FieldData;
                        if (fieldData.Parent != null)
                        {
                            fieldData.SkipSentence = fieldData.Parent.SkipSentence;
                        }
                        if (!fieldData.SkipSentence)
                        {
                            fieldData.SkipSentence = this.FSkipFieldList.Contains(fieldData.Type);
                        }
                        // 3
                        if (string.IsNullOrEmpty(aField.GetField().Result))
                        {
                            fieldData.NoResult = true;
                        }

                        // =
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
        #region ## ITransEngine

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

            // 0
            if (aStartFunc != null)
            {
                aStartFunc(documentData);
            }

            // 1
            this.doNode(documentData, documentData.Document);

            if (aComplateFunc != null)
            {
                aComplateFunc(documentData);
            }
        }

        internal override void replaceSentenct(IDocumentData aDocmentData,
            IParagraphData aParagraphData,
            ISentenceData aSentenceData,
            string aText)
        {
            TParagraphData d0 = aParagraphData as TParagraphData;
            TSentenceData d1 = aSentenceData as TSentenceData;

            d0.Transed = true;
            d1.TransData.Transed = true;
            // 1
            d1.TransData.Trans = TStringUtils.@default(aText);
        }

        internal override void saveDocment(IDocumentData aDocmentData, string aDocFileName)
        {
            TDocumentData documentData = aDocmentData as TDocumentData;
            this.createFileDir(aDocFileName);
            documentData.Document.Save(aDocFileName);
        }

        #endregion
    }

    internal static class TAsposeWordDraftWorker_SupportDraftFileFormat
    {
        public static void regedit()
        {
            TSupportDraftFileFormat t = TSupportDraftFileFormat.instance();
            string mimeType = "application/msword";
            Type classType = typeof(TAsposeWordDraftWorker);

            t.regeditMimeType(mimeType, "Word 文档");
            t.regeditClass(classType, (int aLang) => { return new TAsposeWordDraftWorker(aLang); });
            t.regedit("docx", mimeType, classType);
            t.regedit("doc", mimeType, classType);
        }
    }
}
