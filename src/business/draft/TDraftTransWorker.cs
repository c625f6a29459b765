/*
 * Loads translated drafts into a shared list of source/translation sentence lists and writes
 * pending-translation Word documents from that list. loadFromFile clears the list and reads each
 * file: a Word table with three columns, a Trados review table with four columns, or a TMX file.
 * Lists built elsewhere come in through makeOrginTransSentenceList and addOrginTransSentenceList.
 * saveToFile removes sentences with a repeated Md5 across all lists, can merge them into one
 * output or split them into chunks, and records counts in the analyze data. It then mail-merges
 * each output list into a template, shading corpus terms in the source text.
 * makeOrginTransSentenceDictionaryList orders the lists by how closely their file names match a
 * given source file and returns a lookup that tries md5, then exact text, then numbered-caption
 * matching; every public member locks FOtslList.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Aspose.Words;
using Aspose.Words.Fields;
using Aspose.Words.Tables;
using Aspose.Words.MailMerging;
using valdavia.draft_preprocess.business.corpus.worker;
using valdavia.draft_preprocess.business.utils;
using valdavia.draft_preprocess.business.draft.nlp;
using valdavia.draft_preprocess.src.business.draft.document;

namespace valdavia.draft_preprocess.business.draft
{
  internal sealed class TDraftTransWorker
  {
    /// <summary>
    /// Runs TAsposeUtils.doWordLicense once, before the first instance or static member of this
    /// class is used, so every Document opened or saved below comes after that call.
    /// </summary>
    static TDraftTransWorker()
    {
      TAsposeUtils.doWordLicense();
    }

    /// <summary>
    /// Output settings read from an option bag under "wtd_" keys; each key falls back to the
    /// default set at the top of the constructor.
    /// </summary>
    private sealed class TWtdOption
    {
      public TWtdType Type;
      public bool Merge;
      public string MergeFileName;
      public bool Split;
      public int SplitNumber;
      public string SaveDir;
      public bool SaveFilenameNoSuffix;

      public TWtdOption(TOption aOption)
      {
        this.Type = TWtdType.Word;
        this.Merge = false;
        this.MergeFileName = "";
        this.Split = false;
        this.SplitNumber = 100;
        this.SaveDir = "";
        this.SaveFilenameNoSuffix = false;
        // With no options the defaults stand: Word output, no merge, no split, chunk size 100, and
        // an empty save dir, which the save code treats as each list's own directory.
        if (aOption == null) { return; }

        // Only "word" is accepted; any other wtd_type throws ApplicationException before the
        // remaining keys are read.
        string mType = aOption.asString("wtd_type", "word");
        if (mType == "word")
        {
          this.Type = TWtdType.Word;
        }
        else
        {
          throw new ApplicationException(string.Format("不支持的待译稿类型({0})", mType));
        }
        this.Merge = aOption.asBoolean("wtd_merge", this.Merge);
        this.MergeFileName = aOption.asString("wtd_merge_filename", this.MergeFileName);
        this.Split = aOption.asBoolean("wtd_split", this.Split);
        this.SplitNumber = aOption.asInt("wtd_split_number", this.SplitNumber);
        // Clamps the chunk size: zero or negative becomes 100, then anything under 20 is raised to
        // 20; e.g. -5 gives 100, 7 gives 20, 20 stays 20.
        if (this.SplitNumber <= 0)
        {
          this.SplitNumber = 100;
        }
        if (this.SplitNumber < 20)
        {
          this.SplitNumber = 20;
        }
        this.SaveDir = aOption.asString("wtd_save_dir", this.SaveDir);
        this.SaveFilenameNoSuffix = aOption.asBoolean("wtd_save_filename_no_suffix", this.SaveFilenameNoSuffix);
      }
    }

    /// <summary>
    /// One batch of sentences tied to a file name and the md5 of that name string; SplitIndex 0
    /// means unsplit, and 1, 2, … number the chunks of a split output.
    /// </summary>
    private sealed class TOrginTransSentenceList
      : IOrginTransSentenceList
    {
      public string Md5 { get; set; }
      public string FileName { get; set; }
      public int SplitIndex { get; set; }

      internal List<TOrginTransSentence> FList = new List<TOrginTransSentence>();

      /// <summary>
      /// Drops null sentences and those whose source text is empty or whitespace, so entries added
      /// here always carry a non-blank Orgin.
      /// </summary>
      public void appendSentence(TOrginTransSentence aSentence)
      {
        if (aSentence == null || string.IsNullOrWhiteSpace(aSentence.Orgin))
        {
          return;
        }
        this.FList.Add(aSentence);
      }
    }

    /// <summary>
    /// Two lookup indexes over one sentence list, one keyed by md5 and one by source text.
    /// </summary>
    private sealed class TOrginTransSentenceDictionary
    {
      private Dictionary<string, TOrginTransSentence> FMd5Map = new Dictionary<string, TOrginTransSentence>();
      private Dictionary<string, TOrginTransSentence> FOrginMap = new Dictionary<string, TOrginTransSentence>();

      /// <summary>
      /// Keys already present are not replaced, so the first sentence with a given md5 or source
      /// text keeps its translation; empty keys are not indexed.
      /// </summary>
      internal void addOrginTransSentenceOfClone(TOrginTransSentence aData)
      {
        if (!string.IsNullOrEmpty(aData.Md5) && !this.FMd5Map.ContainsKey(aData.Md5))
        {
          this.FMd5Map.Add(aData.Md5, aData);
        }
        if (!string.IsNullOrEmpty(aData.Orgin) && !this.FOrginMap.ContainsKey(aData.Orgin))
        {
          this.FOrginMap.Add(aData.Orgin, aData);
        }
      }

      /**
        * aMode 0 md5
        * aMode 1 str
        * aMode 2 没有小数, 仅判断表格和图片特殊处理
        **/
      internal string findTrans(string aStr, int aMode, object aData)
      {
        // Modes 0 and 1 are direct dictionary lookups that return the translation through
        // TStringUtils.@default; null means no hit, which lets the caller go on to the next
        // dictionary.
        TOrginTransSentence mValue;
        if (aMode == 0)
        {
          if (this.FMd5Map.TryGetValue(aStr, out mValue))
          {
            return TStringUtils.@default(mValue.Trans);
          }
          return null;
        }
        else if (aMode == 1)
        {
          if (this.FOrginMap.TryGetValue(aStr, out mValue))
          {
            return TStringUtils.@default(mValue.Trans);
          }
          return null;
        }
        else if (aMode == 2)
        {
          // Mode 2 needs the caption regex in aData. It scans every indexed source text for one
          // whose remainder (group 2) equals aStr, then returns the remainder of that entry's
          // translation. An entry whose translation lacks a matching prefix is passed over and the
          // scan continues, so this mode is linear in the dictionary size.
          Regex mTeshuRegex = (Regex)aData;
          foreach (KeyValuePair<string, TOrginTransSentence> mPair in this.FOrginMap)
          {
            Match mMatch = mTeshuRegex.Match(mPair.Key);
            if (mMatch.Success && mMatch.Groups[2].Value == aStr)
            {
              mMatch = mTeshuRegex.Match(TStringUtils.@default(mPair.Value.Trans));
              if (mMatch.Success)
              {
                return TStringUtils.@default(mMatch.Groups[2].Value);
              }
            }
          }
          return null;
        }
        return null;
      }
    }

    /// <summary>
    /// Holds one dictionary per sentence list, in the order forEachSentenceList delivered them, so
    /// lists from better-matching files are searched first.
    /// </summary>
    private sealed class TOrginTransSentenceDictionaryList
      : IOrginTransSentenceDictionaryList
    {
      internal List<TOrginTransSentenceDictionary> FList = new List<TOrginTransSentenceDictionary>();
      // 表格名称, 或表格名称+汉字(0个或以上)
      // 图片名称, 或图片名称+汉字(0个或以上)
      internal Regex FTeshuRegex = new Regex(@"^((?:[0-9]+(?:\.[0-9]+)+ )|(?:图[0-9]+(?:-[0-9]+)+ )|(?:表[0-9]+(?:-[0-9]+)+ ))(.*)$");

      /// <summary>
      /// Each call adds exactly one dictionary built from the given list's sentences.
      /// </summary>
      internal void appendDraftSentenceData(TOrginTransSentenceList aOrginTransSentenceList)
      {
        TOrginTransSentenceDictionary mItem = new TOrginTransSentenceDictionary();
        foreach (TOrginTransSentence mSentence in aOrginTransSentenceList.FList)
        {
          mItem.addOrginTransSentenceOfClone(mSentence);
        }
        this.FList.Add(mItem);
      }

      /// <summary>
      /// The input is trimmed (null becomes empty) before hashing, which matches handleMd5 hashing
      /// the builder-trimmed source. Each strategy runs over all dictionaries before the next,
      /// weaker strategy is tried.
      /// </summary>
      public string findTrans(string aSentence)
      {
        aSentence = aSentence != null ? aSentence.Trim() : string.Empty;
        string mMd5 = TMd5.md5(aSentence);

        // 1. 通过 md5值 完全匹配
        foreach (TOrginTransSentenceDictionary mData in this.FList)
        {
          string mResult = mData.findTrans(mMd5, 0, null);
          if (mResult != null)
          {
            return mResult;
          }
        }

        // 2. 通过 原文 完全匹配
        foreach (TOrginTransSentenceDictionary mData in this.FList)
        {
          string mResult = mData.findTrans(aSentence, 1, null);
          if (mResult != null)
          {
            return mResult;
          }
        }

        // 4. 通过 原文 特殊匹配
        Match mTeshuMatch = this.FTeshuRegex.Match(aSentence);
        if (mTeshuMatch.Success)
        {
          string mTeshuSubSentence = mTeshuMatch.Groups[2].Value;
          foreach (TOrginTransSentenceDictionary mData in this.FList)
          {
            string mResult = mData.findTrans(mTeshuSubSentence, 2, this.FTeshuRegex);
            if (mResult != null)
            {
              return mTeshuMatch.Groups[1].Value + mResult;
            }
          }
        }

        return null;
      }
    }

    #region Aspose.Words相关类
    /**
      <<ASPOSE.WORDS JAVA DOC>>

      http://www.aspose.com/docs/display/wordsjava/How+to+Perform+Mail+Merge+with+Images+from+Images+Folder+-+Aspose.Words+for+Java


    **/
    private sealed class TAsposeOrginTransSentenceMailMergeDataSource
      : IMailMergeDataSource
    {
      #region 方法
      /// <summary>
      /// A null or empty list leaves the enumerator null, so MoveNext reports false at once and the
      /// region gets no rows.
      /// </summary>
      internal TAsposeOrginTransSentenceMailMergeDataSource(List<TOrginTransSentence> aList)
      {
        if (aList == null || aList.Count == 0)
        {
          this.FEnumerator = null;
        }
        else
        {
          this.FEnumerator = aList.GetEnumerator();
        }
      }
      #endregion

      #region IMailMergeDataSource 接口
      /// <summary>
      /// Region name that must match the mail-merge region in the template.
      /// </summary>
      public string TableName
      {
        get
        {
          return "Sentence";
        }
      }

      public IMailMergeDataSource GetChildDataSource(string tableName)
      {
        return null;
      }

      /// <summary>
      /// Valid only after MoveNext returned true. "Md5" yields the string, while "Orgin" and
      /// "Trans" yield the whole sentence object so the callback can cast FieldValue and read
      /// corpus data. Any other field reports no value.
      /// </summary>
      public bool GetValue(string fieldName, out object fieldValue)
      {
        if (this.FEnumerator == null)
        {
          fieldValue = null;
          return false;
        }
        if (fieldName == "Md5")
        {
          fieldValue = this.FEnumerator.Current.Md5;
        }
        else if (fieldName == "Orgin")
        {
          fieldValue = this.FEnumerator.Current;
        }
        else if (fieldName == "Trans")
        {
          fieldValue = this.FEnumerator.Current;
        }
        else
        {
          fieldValue = null;
          return false;
        }
        return true;
      }

      public bool MoveNext()
      {
        if (this.FEnumerator == null)
        {
          return false;
        }
        return this.FEnumerator.MoveNext();
      }

      private IEnumerator<TOrginTransSentence> FEnumerator = null;
      #endregion
    }

    /**
      <<ASPOSE.WORDS JAVA DOC>>

      http://www.aspose.com/docs/display/wordsjava/Apply+Text+Color+and+Formatting+to+Merge+Fields

      http://www.aspose.com/docs/display/wordsjava/Advanced+Merge+with+Regions

      http://www.aspose.com/docs/display/wordsjava/Inserting+a+Document+at+a+Merge+Field+using+Aspose.Words

    **/
    private sealed class TAsposeOrginTransSentenceFieldMergingCallback
      : IFieldMergingCallback
    {
      #region 方法
      /// <summary>
      /// A single instance serves every output document: setBuilder must be given a builder over
      /// the current target document before each merge, and setCorpusUriData picks which corpus
      /// result is read.
      /// </summary>
      public TAsposeOrginTransSentenceFieldMergingCallback()
      {

      }

      public void setBuilder(DocumentBuilder aBuilder)
      {
        this.FBuilder = aBuilder;
      }

      public void setCorpusUriData(ICorpusUriData aCorpusUriData)
      {
        this.FCorpusUriData = aCorpusUriData;
      }

      /// <summary>
      /// Replaces the merged text with writes made through the builder at the field. When the
      /// sentence has a corpus result under DefaultUri with at least one term, it adds a Word
      /// comment listing the terms and shades each occurrence of a term's source text.
      /// </summary>
      private void doOrgin(FieldMergingArgs aArgs)
      {
        aArgs.Text = string.Empty;

        TOrginTransSentence mData = (TOrginTransSentence)aArgs.FieldValue;
        this.FBuilder.MoveToMergeField(aArgs.FieldName);

        List<int> mPerColorSentenceNumbers = null;
        string mOrginSentence = TStringUtils.@default(mData.Orgin);

        TCorpus mTrans;
        if (this.FCorpusUriData != null
          && this.FCorpusUriData.DefaultUri != null
          && mData.tryCorpusTrans(this.FCorpusUriData.DefaultUri, out mTrans)
          && mTrans != null && mTrans.termCount() > 0)
        {
          // One line per term: "source___translation", or just the translation when the term has
          // no source text.
          StringBuilder mCommentText = new StringBuilder();
          for (int vIndex = 0; vIndex < mTrans.termCount(); ++vIndex)
          {
            if (vIndex > 0)
            {
              mCommentText.AppendLine();
            }
            if (string.IsNullOrEmpty(mTrans.termOrgin(vIndex)))
            {
              mCommentText.Append(mTrans.termTrans(vIndex));
            }
            else
            {
              mCommentText.AppendFormat("{0}___{1}", mTrans.termOrgin(vIndex), mTrans.termTrans(vIndex));
            }
          }

          this.FBuilder.Write(string.Empty);
          // The comment node goes in at the builder's position, which is the merge field moved to
          // above.
          Comment mComment = new Comment(aArgs.Document);
          mComment.SetText(mCommentText.ToString());
          this.FBuilder.InsertNode(mComment);

          // Reuses the buffer to build an alternation of escaped term sources, one group each;
          // e.g. terms "泵" and "阀门" give "(泵)|(阀门)". Terms with empty source are left out, and the
          // Length check below skips shading when no term remains. At a given position the first
          // listed term wins.
          mCommentText.Clear();
          for (int vIndex = 0; vIndex < mTrans.termCount(); ++vIndex)
          {
            if (string.IsNullOrEmpty(mTrans.termOrgin(vIndex)))
            {
              continue;
            }
            if (mCommentText.Length > 0)
            {
              mCommentText.Append('|');
            }
            mCommentText.Append('(').Append(Regex.Escape(mTrans.termOrgin(vIndex))).Append(')');
          }
          Regex mCommentTextRegex = new Regex(mCommentText.ToString());
          Match mSentenceMatch = mCommentTextRegex.Match(mOrginSentence);
          if (mCommentText.Length > 0 && mSentenceMatch.Success)
          {
            // Flat list of (kind, length) pairs: kind -1 is an unshaded gap and a non-negative
            // kind is a match. For "A泵B阀门": match at 1 gives (-1,1),(0,1); the next match at 3
            // gives (-1,1),(0,2); the tail gives (-1,0). The lengths always add up to the sentence
            // length.
            mPerColorSentenceNumbers = new List<int>();
            int mSentencePreIndex = 0;
            do
            {
              mPerColorSentenceNumbers.Add(-1);
              mPerColorSentenceNumbers.Add(mSentenceMatch.Index - mSentencePreIndex);
              mSentencePreIndex = mSentenceMatch.Index + mSentenceMatch.Length;
              for (int vIndex = 0; vIndex < mSentenceMatch.Groups.Count; ++vIndex)
              {
                if (mSentenceMatch.Groups[0].Success)
                {
                  mPerColorSentenceNumbers.Add(vIndex);
                  mPerColorSentenceNumbers.Add(mSentenceMatch.Length);
                  break;
                }
              }
              mSentenceMatch = mSentenceMatch.NextMatch();
            } while (mSentenceMatch.Success);
            mPerColorSentenceNumbers.Add(-1);
            mPerColorSentenceNumbers.Add(mOrginSentence.Length - mSentencePreIndex);
          }
        }

        if (mPerColorSentenceNumbers == null)
        {
          this.FBuilder.Write(mOrginSentence);
          return;
        }

        // Saves the builder's current shading so gaps are written with it. Matches alternate
        // yellow and antique white so adjacent terms stay apart, and the closing -1 pair always
        // restores the saved shading.
        Color mPreBkColor = this.FBuilder.Font.Shading.BackgroundPatternColor;
        Color[] mBkColors = {
                              Color.Yellow,
                              Color.AntiqueWhite
                            };
        int mStrPreIndex = 0, mColorIndex = 0;
        for (int vIndex = 0; vIndex < mPerColorSentenceNumbers.Count; vIndex += 2)
        {
          if (mPerColorSentenceNumbers[vIndex] < 0)
          {
            this.FBuilder.Font.Shading.BackgroundPatternColor = mPreBkColor;
          }
          else
          {
            this.FBuilder.Font.Shading.BackgroundPatternColor = mBkColors[mColorIndex];
            mColorIndex = (mColorIndex + 1) % 2;
          }
          // The substring start is the running sum of earlier lengths; zero-length pairs write an
          // empty string.
          this.FBuilder.Write(mOrginSentence.Substring(mStrPreIndex, mPerColorSentenceNumbers[vIndex + 1]));
          mStrPreIndex += mPerColorSentenceNumbers[vIndex + 1];
        }
      }

      /// <summary>
      /// Leaves the field empty, because Text was cleared, unless the sentence has a corpus result
      /// under DefaultUri with HasTrans. In that case the translation is written at the field with
      /// yellow shading.
      /// </summary>
      private void doTrans(FieldMergingArgs aArgs)
      {
        aArgs.Text = string.Empty;

        TOrginTransSentence mData = (TOrginTransSentence)aArgs.FieldValue;
        if (this.FCorpusUriData == null)
        {
          return;
        }
        if (this.FCorpusUriData.DefaultUri == null)
        {
          return;
        }

        TCorpus mTrans;
        if (!mData.tryCorpusTrans(this.FCorpusUriData.DefaultUri, out mTrans))
        {
          return;
        }
        if (mTrans == null)
        {
          return;
        }
        if (!mTrans.HasTrans)
        {
          return;
        }

        this.FBuilder.MoveToMergeField(aArgs.FieldName);
        this.FBuilder.Font.Shading.BackgroundPatternColor = Color.Yellow;
        this.FBuilder.Write(TStringUtils.@default(mTrans.Trans));
      }
      #endregion

      #region IFieldMergingCallback
      /// <summary>
      /// Only "Orgin" and "Trans" are handled here; other fields keep their normal merge result.
      /// </summary>
      public void FieldMerging(FieldMergingArgs aArgs)
      {
        if (aArgs.FieldName == "Orgin")
        {
          this.doOrgin(aArgs);
          return;
        }
        if (aArgs.FieldName == "Trans")
        {
          this.doTrans(aArgs);
          return;
        }
      }

      public void ImageFieldMerging(ImageFieldMergingArgs aArgs)
      {

      }
      #endregion

      #region 数据
      private DocumentBuilder FBuilder = null;
      private ICorpusUriData FCorpusUriData = null;
      #endregion
    }

    /// <summary>
    /// Collects a cell's plain text. At FieldStart the field's Result is appended once, and runs
    /// inside the field are skipped through the nesting counter, so a field contributes its shown
    /// result and not its code and result runs as well. Comments are skipped whole.
    /// </summary>
    private sealed class TCellDocumentVisitor
      : DocumentVisitor
    {
      private int FInFieldNumber = 0;
      private StringBuilder FSb = new StringBuilder();

      public override VisitorAction VisitRun(Run run)
      {
        if (this.FInFieldNumber <= 0)
        {
          this.FSb.Append(TStringUtils.@default(run.Text));
        }
        return VisitorAction.Continue;
      }

      public override VisitorAction VisitCommentStart(Comment comment)
      {
        return VisitorAction.SkipThisNode;
      }

      public override VisitorAction VisitFieldStart(FieldStart fieldStart)
      {
        this.FInFieldNumber++;
        string mResult = fieldStart.GetField().Result;
        if (mResult != null)
        {
          this.FSb.Append(mResult);
        }
        return VisitorAction.Continue;
      }

      public override VisitorAction VisitFieldEnd(FieldEnd fieldEnd)
      {
        // Clamped so an unmatched FieldEnd cannot push the counter negative and mute later runs.
        this.FInFieldNumber--;
        if (this.FInFieldNumber < 0)
        {
          this.FInFieldNumber = 0;
        }
        return VisitorAction.Continue;
      }

      public string getText()
      {
        return this.FSb.ToString();
      }
    }
    #endregion

    /// <summary>
    /// Per-call wrapper that records whether a list was already delivered and caches its parsed
    /// file name.
    /// </summary>
    private sealed class TOrginTransSentenceListItem
    {
      public bool Handled;
      public TOrginTransSentenceList OtsList;
      public TDraftFileNameUtils.TDraftFileName DraftFileName;

      public TOrginTransSentenceListItem(bool aHandled, TOrginTransSentenceList aOtsList, TDraftFileNameUtils.TDraftFileName aDraftFileName)
      {
        this.Handled = aHandled;
        this.OtsList = aOtsList;
        this.DraftFileName = aDraftFileName;
      }
    }

    /// <summary>
    /// Shared state: loaded or added lists in arrival order; every public member locks this object.
    /// </summary>
    private List<TOrginTransSentenceList> FOtslList = new List<TOrginTransSentenceList>();

    /// <summary>
    /// Delivers each list to aProc exactly once, in four passes of falling closeness to the
    /// reference name; within a pass lists keep arrival order. The last pass accepts everything, so
    /// every list is delivered. List names are parsed lazily in OnlyWrdTd mode, while the reference
    /// is parsed in OnlyOd mode.
    /// </summary>
    private void forEachSentenceList(string aOrginDraftFileName, Action<TOrginTransSentenceList> aProc)
    {
      List<TOrginTransSentenceListItem> mOtslList = new List<TOrginTransSentenceListItem>(this.FOtslList.Count);
      foreach (TOrginTransSentenceList mValue in this.FOtslList)
      {
        mOtslList.Add(new TOrginTransSentenceListItem(false, mValue, null));
      }
      Action<Predicate<TDraftFileNameUtils.TDraftFileName>> mHandleFunc = (Predicate<TDraftFileNameUtils.TDraftFileName> aPredicate) =>
      {
        foreach (TOrginTransSentenceListItem mValue in mOtslList)
        {
          if (!mValue.Handled)
          {
            if (mValue.DraftFileName == null)
            {
              mValue.DraftFileName = TDraftFileNameUtils.parse(mValue.OtsList.FileName, TDraftFileNameUtils.TParseMode.OnlyWrdTd);
            }
            if (aPredicate(mValue.DraftFileName))
            {
              aProc(mValue.OtsList);
              mValue.Handled = true;
            }
          }
        }
      };

      // 生成匹配参考数据
      TDraftFileNameUtils.TDraftFileName mOdDraftFileName = TDraftFileNameUtils.parse(aOrginDraftFileName, TDraftFileNameUtils.TParseMode.OnlyOd);

      // 1. 尝试 orgin+md5+type
      mHandleFunc((TDraftFileNameUtils.TDraftFileName aDraftFileName) =>
      {
        return aDraftFileName.BaseName == mOdDraftFileName.BaseName
          && aDraftFileName.Md5 == mOdDraftFileName.Md5
          && (aDraftFileName.Type == "wtd" || aDraftFileName.Type == "td");
      });
      // 2. 尝试 orgin+type
      mHandleFunc((TDraftFileNameUtils.TDraftFileName aDraftFileName) =>
      {
        return aDraftFileName.BaseName == mOdDraftFileName.BaseName
          && (aDraftFileName.Type == "wtd" || aDraftFileName.Type == "td");
      });
      // 3. 尝试 orgin
      mHandleFunc((TDraftFileNameUtils.TDraftFileName aDraftFileName) =>
      {
        return aDraftFileName.BaseName == mOdDraftFileName.BaseName;
      });
      // 4. 全部
      mHandleFunc((TDraftFileNameUtils.TDraftFileName aDraftFileName) =>
      {
        return true;
      });
    }

    /// <summary>
    /// Builds the lists that are written out. A sentence whose Md5 was already seen in an earlier
    /// list or row is dropped, so the first occurrence wins. Without merge each input yields its
    /// own list or lists; with merge all inputs flow into one chain named after the first input or
    /// after MergeFileName. An empty store returns an empty list.
    /// </summary>
    private List<TOrginTransSentenceList> makeOrginTransSentenceListListForSave(TWtdOption aOption, TTransSentenceAnalyzeData aAnalyzeData, List<TTransSentenceAnalyzeOrginData> aTransSentenceAnalyzeOrginDatas)
    {
      List<TOrginTransSentenceList> mResult = new List<TOrginTransSentenceList>();
      if (this.FOtslList.Count <= 0)
      {
        return mResult;
      }

      // Returns the list the next sentence goes into. It creates one when given null, and when
      // splitting it starts a new chunk once the current one holds SplitNumber sentences. The
      // first chunk is set to SplitIndex 1 only when a second chunk appears, so unsplit output
      // keeps 0. Example: SplitNumber 20 and 45 new sentences give chunks 1, 2 and 3 holding 20,
      // 20 and 5.
      Func<TOrginTransSentenceList, TOrginTransSentenceList, TOrginTransSentenceList> mHandleOrginTransSentenceListFunc = (TOrginTransSentenceList aCurrOtsList, TOrginTransSentenceList aBaseOtsList) =>
      {
        TOrginTransSentenceList mOtsList = aCurrOtsList;
        if (mOtsList == null)
        {
          mOtsList = new TOrginTransSentenceList();
          mOtsList.Md5 = aBaseOtsList.Md5;
          mOtsList.FileName = aBaseOtsList.FileName;
          mOtsList.SplitIndex = 0;

          // A merged list with a MergeFileName lives in SaveDir or, when that is empty, the first
          // input's directory, and its Md5 becomes the hash of that full path.
          if (aOption.Merge && !string.IsNullOrEmpty(aOption.MergeFileName))
          {
            string mFileDir = aOption.SaveDir;
            if (string.IsNullOrEmpty(mFileDir))
            {
              mFileDir = Path.GetDirectoryName(aBaseOtsList.FileName);
            }
            mOtsList.FileName = Path.Combine(mFileDir, aOption.MergeFileName);
            mOtsList.Md5 = TMd5.md5(mOtsList.FileName);
          }

          mResult.Add(mOtsList);
        }
        if (aOption.Split && mOtsList.FList.Count >= aOption.SplitNumber)
        {
          TOrginTransSentenceList mPrevOtsList = mOtsList;
          if (mPrevOtsList.SplitIndex <= 0)
          {
            mPrevOtsList.SplitIndex = 1;
          }
          mOtsList = new TOrginTransSentenceList();
          mOtsList.Md5 = mPrevOtsList.Md5;
          mOtsList.FileName = mPrevOtsList.FileName;
          mOtsList.SplitIndex = mPrevOtsList.SplitIndex + 1;
          mResult.Add(mOtsList);
        }
        return mOtsList;
      };

      // Md5s seen during the whole call, so repeats across files are counted and written once.
      HashSet<string> mOrginSet = new HashSet<string>();
      Func<TOrginTransSentenceList, TOrginTransSentenceList, TOrginTransSentenceList> mFunc = (TOrginTransSentenceList aFrom, TOrginTransSentenceList aTo) =>
      {
        TOrginTransSentenceList mBase = aOption.Merge ? this.FOtslList[0] : aFrom;
        // Called before the sentence loop, so without merge every input gets an output list even
        // when all its sentences are repeats.
        TOrginTransSentenceList mOutput = mHandleOrginTransSentenceListFunc(aOption.Merge ? aTo : null, mBase);
        int mWaitTransSentenceNumber = 0, mWaitTransSentenceWordNumber = 0;
        foreach (TOrginTransSentence mItem in aFrom.FList)
        {
          if (!mOrginSet.Contains(mItem.Md5))
          {
            mOutput = mHandleOrginTransSentenceListFunc(mOutput, mBase);
            mOutput.FList.Add(mItem);
            mOrginSet.Add(mItem.Md5);
            mWaitTransSentenceNumber ++;
            // -1 from TCalcTextWordNumber is sticky: once any sentence yields -1, the file's word
            // total stays -1.
            int mWaitTransSentenceWordNumberItem = TCalcTextWordNumber.wordNumber(mItem.Orgin);
            if (mWaitTransSentenceWordNumberItem == -1 || mWaitTransSentenceWordNumber == -1)
            {
              mWaitTransSentenceWordNumber = -1;
            }
            else
            {
              mWaitTransSentenceWordNumber += mWaitTransSentenceWordNumberItem;
            }
          }
        }
        // AccSentenceNumber adds every sentence, repeats included, while SentenceNumber is
        // overwritten with the distinct count so far, ending as the overall distinct total. The
        // per-file record counts only sentences new to this call.
        aAnalyzeData.AccSentenceNumber += aFrom.FList.Count;
        aAnalyzeData.SentenceNumber = mOrginSet.Count;
        TTransSentenceAnalyzeOrginData mOrginData = new TTransSentenceAnalyzeOrginData();
        mOrginData.FileName = aFrom.FileName;
        mOrginData.WaitTransSentenceNumber = mWaitTransSentenceNumber;
        mOrginData.WaitTransSentenceWordNumber = mWaitTransSentenceWordNumber;
        aTransSentenceAnalyzeOrginDatas.Add(mOrginData);
        return mOutput;
      };

      // Carries the current output list from one input to the next; it only matters when merging.
      TOrginTransSentenceList mResultIte = null;
      foreach (TOrginTransSentenceList mItem in this.FOtslList)
      {
        mResultIte = mFunc(mItem, mResultIte);
      }
      return mResult;
    }

    /// <summary>
    /// Loads the template from Data/Template under the application base directory once, then for
    /// each output list clones it, merges the "Sentence" region, saves it under a computed name and
    /// records that name in WaitTransDraftFileNames.
    /// </summary>
    private void saveToWordFile(List<TOrginTransSentenceList> aOtslList, TWtdOption aOption, TTransSentenceAnalyzeData aAnalyzeData, ICorpusUriData aCorpusUriData)
    {
      string mTemplateFileName = Path.Combine(Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"), "Template"), "WaitValdaviaDraft.docx");
      // Maps a lower-cased directory plus base name to whether it has been seen more than once.
      // Only SplitIndex 0 or 1 sets the flag; later chunks read it. Example: x/a.docx then
      // y/a.docx with one SaveDir give a_wtd.docx and a_<Md5>_wtd.docx, and the first name is not
      // changed afterwards.
      Dictionary<string, bool> mFileNameMap = new Dictionary<string, bool>(aOtslList.Count);
      Func<TOrginTransSentenceList, string> mCommonNameFunc = (TOrginTransSentenceList aOtsl) =>
      {
        string mFileDir = aOption.SaveDir;
        if (string.IsNullOrEmpty(mFileDir))
        {
          mFileDir = Path.GetDirectoryName(aOtsl.FileName);
        }

        string mSourceFileNameWithNoExt = Path.GetFileNameWithoutExtension(aOtsl.FileName);

        string mResultFileName;
        // Merged output uses the base name of the list's FileName, plus "_merge" unless
        // SaveFilenameNoSuffix is set.
        if (aOption.Merge)
        {
          // 合并时
          if (aOption.SaveFilenameNoSuffix)
          {
            mResultFileName = mSourceFileNameWithNoExt;
          }
          else
          {
            mResultFileName = string.Format("{0}_merge", mSourceFileNameWithNoExt);
          }
        }
        else
        {
          // 不合并时
          string mResultPath = Path.Combine(mFileDir, mSourceFileNameWithNoExt);
          mResultPath = mResultPath.ToLower();
          if (aOtsl.SplitIndex == 0 || aOtsl.SplitIndex == 1)
          {
            if (mFileNameMap.ContainsKey(mResultPath))
            {
              mFileNameMap[mResultPath] = true;
            }
            else
            {
              mFileNameMap[mResultPath] = false;
            }
          }
          if (mFileNameMap[mResultPath])
          {
            mResultFileName = string.Format("{0}_{1}", mSourceFileNameWithNoExt, aOtsl.Md5);
          }
          else
          {
            mResultFileName = mSourceFileNameWithNoExt;
          }
        }

        // Chunks get "_N" before the suffix; e.g. unmerged, split, chunk 2 of report.docx becomes
        // report_2_wtd.docx, or report_2.docx with SaveFilenameNoSuffix.
        if (aOtsl.SplitIndex != 0)
        {
          mResultFileName = string.Format("{0}_{1}",
                                          mResultFileName,
                                          aOtsl.SplitIndex);
        }

        if (aOption.SaveFilenameNoSuffix)
        {
          mResultFileName += ".docx";
        }
        else
        {
          mResultFileName += "_wtd.docx";
        }
        mResultFileName = Path.Combine(mFileDir, mResultFileName);
        return mResultFileName;
      };

      Document mTemplateDoc = new Document(mTemplateFileName);

      TAsposeOrginTransSentenceFieldMergingCallback mFieldMergingCallback = new TAsposeOrginTransSentenceFieldMergingCallback();
      mFieldMergingCallback.setCorpusUriData(aCorpusUriData);

      foreach (TOrginTransSentenceList mOtsl in aOtslList)
      {
        string mCommonName = mCommonNameFunc(mOtsl);
        aAnalyzeData.WaitTransDraftFileNames.Add(mCommonName);

        Document mTargetDoc = mTemplateDoc.Clone();
        TAsposeOrginTransSentenceMailMergeDataSource mDataSource = new TAsposeOrginTransSentenceMailMergeDataSource(mOtsl.FList);
        // Removes regions and fields left unfilled after the merge, such as a region with no rows.
        mTargetDoc.MailMerge.CleanupOptions = MailMergeCleanupOptions.RemoveContainingFields | MailMergeCleanupOptions.RemoveUnusedRegions | MailMergeCleanupOptions.RemoveUnusedFields;

        // Rebinds the shared callback to a builder over this document before merging, since the
        // callback writes through it.
        mFieldMergingCallback.setBuilder(new DocumentBuilder(mTargetDoc));
        mTargetDoc.MailMerge.FieldMergingCallback = mFieldMergingCallback;

        mTargetDoc.MailMerge.ExecuteWithRegions(mDataSource);

        mTargetDoc.Save(mCommonName);
      }
    }

    private string getCellText(Cell aCell)
    {
      TCellDocumentVisitor mVisitor = new TCellDocumentVisitor();
      aCell.Accept(mVisitor);
      return mVisitor.getText();
    }

    private void loadFromWordFile(string aTransDrafeFileName, TWtdOption aOption)
    {
      // Reads the first table anywhere in the document, and it must have at least one row with
      // exactly three cells in the first row: source, translation, Id.
      Table mTable = new Document(aTransDrafeFileName).GetChild(NodeType.Table, 0, true) as Table;
      if (mTable == null)
      {
        throw new ApplicationException(string.Format("不是译稿或缺少译稿数据 {0}！", aTransDrafeFileName));
      }

      if (mTable.Rows.Count < 1)
      {
        throw new ApplicationException(string.Format("不是译稿或缺少译稿数据 {0}！", aTransDrafeFileName));
      }
      if (mTable.FirstRow.Count != 3)
      {
        throw new ApplicationException(string.Format("不是译稿或缺少译稿数据 {0}！", aTransDrafeFileName));
      }

      // The whole file becomes one list, added after any lists already loaded in this call.
      TOrginTransSentenceList mList = this.makeOrginTransSentenceList(aTransDrafeFileName) as TOrginTransSentenceList;
      foreach (Row mRow in mTable.Rows)
      {
        string mHeadOrgin = this.getCellText(mRow.Cells[0]);
        string mHeadTrans = this.getCellText(mRow.Cells[1]);
        string mHeadMd5 = this.getCellText(mRow.Cells[2]);
        // Rows where both the source and Id cells are empty are skipped, as is the header row
        // "原文/译文/Id".
        if (!string.IsNullOrEmpty(mHeadOrgin) || !string.IsNullOrEmpty(mHeadMd5))
        {
          if (mHeadOrgin == "原文"
            && mHeadTrans == "译文"
            && mHeadMd5 == "Id")
          {
            // continue
          }
          else
          {
            TOrginTransSentence.TBuilder mSentence = new TOrginTransSentence.TBuilder();
            mSentence.setMd5(mHeadMd5);
            mSentence.setOrgin(mHeadOrgin);
            mSentence.setTrans(mHeadTrans);
            // An Id cell's text is kept as the Md5; when it is empty the Md5 comes from the
            // trimmed source. Rows with blank source are still dropped by appendSentence.
            mSentence.handleMd5();
            mList.appendSentence(mSentence.Immutable);
          }
        }
      }

      this.FOtslList.Add(mList);
    }

    private void loadFromTradosWordFile(string aTransDrafeFileName, TWtdOption aOption)
    {
      // Same table checks as the plain Word reader, but the first row must have four cells:
      // segment id, status, source, target.
      Table mTable = new Document(aTransDrafeFileName).GetChild(NodeType.Table, 0, true) as Table;
      if (mTable == null)
      {
        throw new ApplicationException(string.Format("不是译稿或缺少译稿数据 {0}！", aTransDrafeFileName));
      }

      if (mTable.Rows.Count < 1)
      {
        throw new ApplicationException(string.Format("不是译稿或缺少译稿数据 {0}！", aTransDrafeFileName));
      }
      if (mTable.FirstRow.Count != 4)
      {
        throw new ApplicationException(string.Format("不是译稿或缺少译稿数据 {0}！", aTransDrafeFileName));
      }

      TOrginTransSentenceList mList = this.makeOrginTransSentenceList(aTransDrafeFileName) as TOrginTransSentenceList;
      // Strips inline tag placeholders: '<', optional letters or slashes, digits, optional
      // slashes, '>'; e.g. "<1>", "</1>", "<2/>" and "<g1>" are removed.
      Regex mSegMentionRegex = new Regex(@"<(?:[/a-z])*[0-9]+(?:[/])*>");
      foreach (Row mRow in mTable.Rows)
      {
        string mHeadId = mRow.Cells[0].ToString(SaveFormat.Text).Trim();
        string mHeadLevel = mRow.Cells[1].ToString(SaveFormat.Text).Trim();
        string mHeadOrgin = mRow.Cells[2].ToString(SaveFormat.Text).Trim();
        string mHeadTrans = mRow.Cells[3].ToString(SaveFormat.Text).Trim();
        if (!string.IsNullOrEmpty(mHeadOrgin))
        {
          if (mHeadOrgin == "Source segment"
            && mHeadTrans == "Target segment"
            && mHeadId == "Segment ID"
            && mHeadLevel == "Segment status")
          {
            // continue
          }
          else
          {
            // Segments with an empty target are not loaded; the Md5 is always computed from the
            // cleaned source, because this format has no Id column.
            if (!string.IsNullOrEmpty(mHeadTrans))
            {
              // 过滤mark
              mHeadOrgin = mSegMentionRegex.Replace(mHeadOrgin, "");
              mHeadTrans = mSegMentionRegex.Replace(mHeadTrans, "");

              TOrginTransSentence.TBuilder mSentence = new TOrginTransSentence.TBuilder();
              mSentence.setOrgin(mHeadOrgin);
              mSentence.setTrans(mHeadTrans);
              mSentence.handleMd5();
              mList.appendSentence(mSentence.Immutable);
            }
          }
        }
      }

      this.FOtslList.Add(mList);
    }

    /// <summary>
    /// Requires a root tmx element with header and body. In each tu the first tuv is taken as
    /// source and the second as target, by order and not by language. A missing second tuv gives a
    /// null translation, which the builder turns into an empty string.
    /// </summary>
    private void loadFromTmxFile(string aTransDrafeFileName, TWtdOption aOption)
    {
      XmlDocument mDoc = new XmlDocument();
      XmlReaderSettings mSettings = new XmlReaderSettings();
      mSettings.IgnoreComments = true;
      using (XmlReader mReader = XmlReader.Create(aTransDrafeFileName, mSettings))
      {
        mDoc.Load(mReader);
      }

      XmlNode mRootNode = mDoc.SelectSingleNode("tmx");
      if (mRootNode == null)
      {
        throw new ApplicationException(string.Format("不是支持的 TMX 文件 {0}！", aTransDrafeFileName));
      }
      if (mRootNode.SelectSingleNode("header") == null)
      {
        throw new ApplicationException(string.Format("不是支持的 TMX 文件 {0}！", aTransDrafeFileName));
      }
      XmlNode mBodyNode = mRootNode.SelectSingleNode("body");
      if (mBodyNode == null)
      {
        throw new ApplicationException(string.Format("不是支持的 TMX 文件 {0}！", aTransDrafeFileName));
      }

      Func<XmlNode, string> mGetTuvStrFunc = (XmlNode aTuv) =>
      {
        return aTuv == null ? null : aTuv.SelectSingleNode("seg").InnerText;
      };

      TOrginTransSentenceList mList = this.makeOrginTransSentenceList(aTransDrafeFileName) as TOrginTransSentenceList;
      foreach (XmlNode mTuNode in mBodyNode.SelectNodes("tu"))
      {
        XmlNodeList mTuvs = mTuNode.SelectNodes("tuv");
        string mOrgin = mGetTuvStrFunc(mTuvs.Item(0));
        string mTrans = mGetTuvStrFunc(mTuvs.Item(1));
        // A tu without source text is skipped.
        if (!string.IsNullOrEmpty(mOrgin))
        {
          if (string.IsNullOrEmpty(mOrgin) && string.IsNullOrEmpty(mTrans))
          {
            // continue
          }
          else
          {
            TOrginTransSentence.TBuilder mSentence = new TOrginTransSentence.TBuilder();
            mSentence.setOrgin(mOrgin);
            mSentence.setTrans(mTrans);
            mSentence.handleMd5();
            mList.appendSentence(mSentence.Immutable);
          }
        }
      }

      this.FOtslList.Add(mList);
    }

    #region 公开函数
    public void clear()
    {
      lock (this.FOtslList)
      {
        this.FOtslList.Clear();
      }
    }
    #endregion

    #region IOrginTransSentenceList 函数
    public void forEachAllSentence(Action<IOrginTransSentenceList, TOrginTransSentence> aProc)
    {
      lock (this.FOtslList)
      {
        this.forEachSentenceList(string.Empty, (TOrginTransSentenceList aOtsList) =>
        {
          foreach (TOrginTransSentence mSentence in aOtsList.FList)
          {
            aProc(aOtsList, mSentence);
          }
        });
      }
    }

    /// <summary>
    /// Only builds a list; it is not stored until passed to addOrginTransSentenceList. Md5 is the
    /// hash of the file name string, not of the content.
    /// </summary>
    public IOrginTransSentenceList makeOrginTransSentenceList(string aOrginDraftFileName)
    {
      string mMd5 = TMd5.md5(aOrginDraftFileName);
      return new TOrginTransSentenceList
      {
        Md5 = mMd5,
        FileName = aOrginDraftFileName,
        SplitIndex = 0,
      };
    }

    /// <summary>
    /// Lists of any other IOrginTransSentenceList type are ignored without error.
    /// </summary>
    public void addOrginTransSentenceList(IOrginTransSentenceList aOtsList)
    {
      TOrginTransSentenceList mOtsList = aOtsList as TOrginTransSentenceList;
      if (mOtsList == null)
      {
        return;
      }

      lock (this.FOtslList)
      {
        this.FOtslList.Add(mOtsList);
      }
    }

    public void saveToFile(TOption aOption, TTransSentenceAnalyzeData aAnalyzeData, List<TTransSentenceAnalyzeOrginData> aTransSentenceAnalyzeOrginDatas, ICorpusUriData aCorpusUriData)
    {
      // The options are parsed outside the try, so an unsupported wtd_type throws to the caller,
      // whereas failures while building or writing are only reported through appendError. Files
      // saved before such a failure remain on disk.
      TWtdOption mOption = new TWtdOption(aOption);
      lock (this.FOtslList)
      {
        try
        {
          List<TOrginTransSentenceList> mOtslList = this.makeOrginTransSentenceListListForSave(mOption, aAnalyzeData, aTransSentenceAnalyzeOrginDatas);
          switch (mOption.Type)
          {
            case TWtdType.Word:
              this.saveToWordFile(mOtslList, mOption, aAnalyzeData, aCorpusUriData);
              break;
            default:
              throw new ApplicationException(string.Format("不支持的待译稿类型({0})", mOption.Type.ToString()));
          }
        }
        catch(Exception aException)
        {
          aAnalyzeData.appendError(aException.Message);
        }
      }
    }

    public void loadFromFile(List<string> aTransDraftFileNames, TOption aOption)
    {
      TWtdOption mOption = new TWtdOption(aOption);
      lock (this.FOtslList)
      {
        // Clears before loading; the nested lock inside clear is fine because a monitor can be
        // re-entered by the same thread. An unsupported file throws mid-loop, leaving the files
        // before it loaded.
        this.clear();
        foreach (string mDraftFileName in aTransDraftFileNames)
        {
          int mFileType = TDraftTransWorker.isSupportDraftFileFormat(mDraftFileName);
          if (mFileType == 1)
          {
            this.loadFromTradosWordFile(mDraftFileName, mOption);
          }
          else if (mFileType == 0)
          {
            this.loadFromWordFile(mDraftFileName, mOption);
          }
          else if (mFileType == 2)
          {
            this.loadFromTmxFile(mDraftFileName, mOption);
          }
          else
          {
            throw new ApplicationException(string.Format("不支持的译稿格式类型({0})", mDraftFileName));
          }
        }
      }
    }

    public IOrginTransSentenceDictionaryList makeOrginTransSentenceDictionaryList(string aOrginDraftFileName)
    {
      TOrginTransSentenceDictionaryList mList = new TOrginTransSentenceDictionaryList();
      lock (this.FOtslList)
      {
        // Each list becomes one dictionary, ordered by how closely its name matches
        // aOrginDraftFileName.
        this.forEachSentenceList(aOrginDraftFileName, mList.appendDraftSentenceData);
      }
      return mList;
    }
    #endregion

    #region 公开 static 函数
    public static string supportDraftFileFormat()
    {
      // Open-file filter: pairs of description and pattern, all joined by '|'.
      return "译稿或语料文档(*.docx;*.review.docx;*.review.doc;*.tmx)|*.docx;*.review.docx;*.review.doc;*.tmx" + 
        "|译稿文档(*.docx)|*.docx" + 
        "|TRADOS 译稿文档(*.review.docx;*.review.doc)|*.review.docx;*.review.doc" + 
        "|TMX 语料文档(*.tmx)|*.tmx";
    }

    /**
      * 返回 -1 不支持类型或者其他错误
      * 返回 0 word
      * 返回 1 TRADOS word
      * 返回 2 tmx 语料
      **/
    public static int isSupportDraftFileFormat(string aFileName)
    {
      // Checks in order: a base name starting "~$" gives -1; .tmx gives 2; .doc/.docx whose base
      // name ends ".review" (any case) gives 1; other .doc/.docx give 0 unless the parsed Type is
      // set and is neither wtd nor td; anything else gives -1. Example: spec.review.docx gives 1.
      TDraftFileNameUtils.TDraftFileName mDraftFileName = TDraftFileNameUtils.parse(aFileName, TDraftFileNameUtils.TParseMode.All);
      if (mDraftFileName.BaseName.StartsWith("~$"))
      {
        return -1;
      }
      string mExt = mDraftFileName.Ext.ToLower();
      if (mExt == "tmx")
      {
        return 2;
      }
      else if (mExt == "doc" || mExt == "docx")
      {
        if (mDraftFileName.BaseName.ToLower().EndsWith(".review"))
        {
          return 1;
        }
      }
      if (mExt == "doc" || mExt == "docx")
      {
        if (!string.IsNullOrEmpty(mDraftFileName.Type)
          && mDraftFileName.Type != "wtd"
          && mDraftFileName.Type != "td")
        {
          return -1;
        }
        return 0;
      }
      return -1;
    }
    #endregion

    /// <summary>
    /// One source/translation pair with its md5, per-corpus results and extra strings; its fields
    /// are written only through the nested TBuilder.
    /// </summary>
    internal sealed class TOrginTransSentence
    {
      private string FMd5;
      private string FOrgin;
      private string FTrans;
      private Dictionary<Uri, TCorpus> FCorpusTransMap = new Dictionary<Uri, TCorpus>();
      private Dictionary<string, string> FMiscDataMap = new Dictionary<string, string>();

      public string Md5
      {
        get
        {
          return this.FMd5;
        }
      }

      public string Orgin
      {
        get
        {
          return this.FOrgin;
        }
      }

      public string Trans
      {
        get
        {
          return this.FTrans;
        }
      }

      /// <summary>
      /// Throws KeyNotFoundException for a corpus not present; tryCorpusTrans is the non-throwing
      /// form.
      /// </summary>
      public TCorpus corpusTrans(Uri aCorpusUri)
      {
        return this.FCorpusTransMap[aCorpusUri];
      }

      public bool tryCorpusTrans(Uri aCorpusUri, out TCorpus aTrans)
      {
        return this.FCorpusTransMap.TryGetValue(aCorpusUri, out aTrans);
      }

      /// <summary>
      /// New dictionary holding the same TCorpus objects.
      /// </summary>
      public Dictionary<Uri, TCorpus> cloneCorpusTrans()
      {
        return new Dictionary<Uri, TCorpus>(this.FCorpusTransMap);
      }

      public string miscDataByKey(string aKey)
      {
        string mValue;
        if (this.FMiscDataMap.TryGetValue(aKey, out mValue))
        {
          return mValue;
        }
        // A missing key gives an empty string, never null.
        return string.Empty;
      }

      /// <summary>
      /// Setters turn null into empty and, unless setTrimFlag(false) came first, trim the text; the
      /// flag affects only later setters. handleMd5 hashes the current source, so it belongs after
      /// setOrgin, and it keeps any non-empty md5 already set.
      /// </summary>
      public sealed class TBuilder
      {
        private bool FTrimFlag = true;

        public TBuilder()
        {
          this.Immutable = new TOrginTransSentence();
        }

        /// <summary>
        /// Returns the instance being filled, so setters called later still change it.
        /// </summary>
        public TOrginTransSentence Immutable { get; }

        private string defaultText(string aText)
        {
          if (aText == null)
          {
            return string.Empty;
          }
          if (this.FTrimFlag)
          {
            aText = aText.Trim();
          }
          return aText;
        }

        public TBuilder setTrimFlag(bool aValue)
        {
          this.FTrimFlag = aValue;
          return this;
        }

        public TBuilder setMd5(string aMd5)
        {
          this.Immutable.FMd5 = this.defaultText(aMd5);
          return this;
        }

        public TBuilder setOrgin(string aOrgin)
        {
          this.Immutable.FOrgin = this.defaultText(aOrgin);
          return this;
        }

        public TBuilder setTrans(string aTrans)
        {
          this.Immutable.FTrans = this.defaultText(aTrans);
          return this;
        }

        public TBuilder addCorpusTrans(Uri aCorpusUri, TCorpus aTrans)
        {
          this.Immutable.FCorpusTransMap[aCorpusUri] = aTrans;
          return this;
        }

        public TBuilder addMiscData(string aKey, string aValue)
        {
          this.Immutable.FMiscDataMap[aKey] = aValue;
          return this;
        }

        public TBuilder handleMd5()
        {
          if (string.IsNullOrEmpty(this.Immutable.FMd5))
          {
            this.Immutable.FMd5 = TStringUtils.@default(TMd5.md5(this.Immutable.FOrgin));
          }
          return this;
        }
      }
    }

    /// <summary>
    /// DefaultUri picks which corpus result the merge callback reads; null turns off both term
    /// shading and translation output.
    /// </summary>
    internal interface ICorpusUriData
    {
      Uri DefaultUri { get; }
    }

    internal interface IOrginTransSentenceDictionaryList
    {
      string findTrans(string aSentence);
    }

    internal interface IOrginTransSentenceList
    {
      string Md5 { get; }
      string FileName { get; }
      void appendSentence(TOrginTransSentence aSentence);
    }

    private enum TWtdType
    {
      Word,
      Excel,
    }
  }
}
