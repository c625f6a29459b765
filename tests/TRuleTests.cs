/*
 * Checks the rules behind each feature: how draft file names are parsed and made, how sentences
 * split, how drafts are named when they are split, share a name or are merged, how empty or "-"
 * translations are treated, how numbered captions match, and how errors are reported. Most facts
 * drive TDraftTransWorker or the FLibrary calls directly and check the analysis JSON or the files
 * they write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using valdavia.draft_preprocess.business;
using valdavia.draft_preprocess.business.draft;
using valdavia.draft_preprocess.business.draft.nlp;
using valdavia.draft_preprocess.src.business.draft.document;
using Xunit;

using TParseMode = valdavia.draft_preprocess.src.business.draft.document.TDraftFileNameUtils.TParseMode;

namespace valdavia.draft_preprocess.tests
{
    /// <summary>
    /// 各功能所依靠的规则、分支与错误处理。
    /// </summary>
    public sealed class TRuleTests : TTestBase
    {
        [Fact]
        public void draftFileNamesParseByModeAndMake()
        {
            string mMd5 = "0123456789ABCDEF0123456789ABCDEF";
            // In OnlyWrdTd mode the name is cut into base name, 32-character MD5, split index and
            // type, and make joins those parts back into the same path.
            TDraftFileNameUtils.TDraftFileName mName = TDraftFileNameUtils.parse("/d/a_" + mMd5 + "_2_wtd.docx", TParseMode.OnlyWrdTd);
            Assert.Equal(new[] { "/d", "a", mMd5, "2", "wtd", "docx" }, new[] { mName.Directory, mName.BaseName, mName.Md5, mName.SplitIndex, mName.Type, mName.Ext });
            Assert.Equal("/d/a_" + mMd5 + "_2_wtd.docx", TDraftFileNameUtils.make(mName));

            mName = TDraftFileNameUtils.parse("/d/a_wtd.docx", TParseMode.OnlyOd);
            // OnlyOd does not recognise "_wtd" as a type, so the suffix stays in the base name.
            // OnlyAnalyze takes "fda" only with a .txt extension.
            Assert.Equal("a_wtd", mName.BaseName);
            Assert.Equal("", mName.Type);
            Assert.Equal("fd", TDraftFileNameUtils.parse("/d/a_fd.xlsx", TParseMode.OnlyDraft).Type);
            Assert.Equal("", TDraftFileNameUtils.parse("/d/a_fda.docx", TParseMode.OnlyAnalyze).Type);
            Assert.Equal("fda", TDraftFileNameUtils.parse("/d/a_fda.txt", TParseMode.OnlyAnalyze).Type);
        }

        [Fact]
        public void sentenceSplitting()
        {
            Func<List<TSplitSentence.TSentence>, string[]> mTexts = l => l.Where(s => !s.IsSpace).Select(s => s.Text).ToArray();
            TSplitSentence mEnglish = new TSplitSentence(1033);
            Assert.Equal(new[] { "I met Mr. Brown.", "See e.g. this one.", "Done." }, mTexts(mEnglish.split("I met Mr. Brown. See e.g. this one. Done.")));

            // Runs of spaces come back as pieces of their own, with IsSpace set. Start is the
            // offset in the input: "  " at 0, "Hello." at 2 and the trailing "  " at 2 + 6 = 8.
            List<TSplitSentence.TSentence> mSpaced = mEnglish.split("  Hello.  ");
            Assert.Equal(new[] { "  ", "Hello.", "  " }, mSpaced.Select(s => s.Text));
            Assert.Equal(new[] { true, false, true }, mSpaced.Select(s => s.IsSpace));
            Assert.Equal(new[] { 0, 2, 8 }, mSpaced.Select(s => s.Start));

            // A full stop inside closing quotes that more text follows does not end the Chinese
            // sentence.
            Assert.Equal(new[] { "他说：“走吧。”然后走了。", "你好！" }, mTexts(new TSplitSentence(2052).split("他说：“走吧。”然后走了。你好！")));
        }

        [Fact]
        public void wtdNamesForSplitDuplicateAndMerge()
        {
            // Each call builds a new worker with 25 sentences for a/x.docx and 1 sentence for
            // b/x.docx. The two lists share the file name x.docx, which the naming has to resolve.
            Func<TDraftTransWorker> mWorker = () =>
            {
                TDraftTransWorker mResult = new TDraftTransWorker();
                foreach (string mDir in new[] { "a", "b" })
                {
                    TDraftTransWorker.IOrginTransSentenceList mList = mResult.makeOrginTransSentenceList(Path.Combine(FDir, mDir, "x.docx"));
                    for (int i = 0; i < (mDir == "a" ? 25 : 1); i++)
                    {
                        mList.appendSentence(new TDraftTransWorker.TOrginTransSentence.TBuilder().setOrgin("Sentence " + mDir + i + ".").handleMd5().Immutable);
                    }
                    mResult.addOrginTransSentenceList(mList);
                }
                return mResult;
            };
            Func<string, TTransSentenceAnalyzeData> mSave = aOption =>
            {
                TTransSentenceAnalyzeData mData = new TTransSentenceAnalyzeData();
                TOption mOption = valdavia.draft_preprocess.com.TComLibraryUtils.optionFromJson(aOption);
                mOption["wtd_save_dir"] = FDir;
                mWorker().saveToFile(mOption, mData, new List<TTransSentenceAnalyzeOrginData>(), null);
                Assert.False(mData.Error, mData.ErrorMessage);
                return mData;
            };

            TTransSentenceAnalyzeData mSplit = mSave("{\"wtd_split\":true,\"wtd_split_number\":20}");
            string mMd5 = TMd5.md5(Path.Combine(FDir, "b", "x.docx"));
            // Worked example: with 20 sentences per file, a's 25 give x_1 (20 rows) and x_2 (5
            // rows). b's x.docx would clash, so the MD5 of its path goes into its name.
            Assert.Equal(new[] { "x_1_wtd.docx", "x_2_wtd.docx", "x_" + mMd5 + "_wtd.docx" }, mSplit.WaitTransDraftFileNames.Select(Path.GetFileName));
            Assert.Equal(20, load(mSplit.WaitTransDraftFileNames[0]).Count);

            TTransSentenceAnalyzeData mMerge = mSave("{\"wtd_merge\":true,\"wtd_merge_filename\":\"all.docx\"}");
            Assert.Equal(Path.Combine(FDir, "all_merge_wtd.docx"), mMerge.WaitTransDraftFileNames.Single());
            // A merge puts all 26 sentences in one file named after wtd_merge_filename with
            // "_merge_wtd".
            Assert.Equal(26, mMerge.SentenceNumber);
            Assert.Equal(26, load(mMerge.WaitTransDraftFileNames[0]).Count);
        }

        [Theory]
        [InlineData("spaceToOrginDrafe", new[] { "Cell text.", "-" })]
        [InlineData("spaceToEmpty", new[] { "Hello world.", "", "Cell text.", "-" })]
        [InlineData("minusToEmpty", new[] { "Cell text.", "" })]
        public void fdSpaceTransModes(string aMode, string[] aPairs)
        {
            // The memory maps "Hello world." to an empty translation and "Cell text." to "-".
            // TransSentencePairList alternates source and translation.
            string mTd = tmx("t.tmx", "Hello world.", "", "Cell text.", "-");
            JObject mAnalyze = fd("{\"td_space_trans_mode\":\"" + aMode + "\"}", new[] { copy("sample.docx") }, mTd);
            // spaceToOrginDrafe drops the empty pair and keeps "-". spaceToEmpty keeps the empty
            // pair as "". minusToEmpty turns "-" into "" and also drops the empty pair.
            Assert.Equal(aPairs, mAnalyze["OrginDraftTransAnalyzeDataList"][0]["TransSentencePairList"].Select(t => (string)t));
        }

        [Fact]
        public void fdFindsTransByTableAndFigureNumber()
        {
            TDraftTransWorker mWorker = new TDraftTransWorker();
            mWorker.loadFromFile(new List<string> { tmx("n.tmx", "1.1 Sales data", "1.1 销售数据", "图1-1 Sales chart", "图1-1 销售图") }, new TOption());
            TDraftTransWorker.IOrginTransSentenceDictionaryList mList = mWorker.makeOrginTransSentenceDictionaryList(string.Empty);
            // Spaces around the query are trimmed. A different number in the same dotted form is
            // put into the stored translation, so "2.3" gives "2.3 销售数据".
            Assert.Equal("1.1 销售数据", mList.findTrans(" 1.1 Sales data "));
            Assert.Equal("2.3 销售数据", mList.findTrans("2.3 Sales data"));
            Assert.Equal("图2-4 销售图", mList.findTrans("图2-4 Sales chart"));
            Assert.Null(mList.findTrans("2.3 Other data"));
            // "2-3" does not match the dotted "1.1" entry, and a different text after the number
            // finds nothing.
            Assert.Null(mList.findTrans("2-3 Sales data"));
        }

        [Fact]
        public void excelSkipsFormulaAndHiddenCellsAndContrastsInCell()
        {
            string mOd = copy("sample.xlsx");
            Assert.Equal(new[] { "Hello world.", "Good morning.", "Merged text.", "Inline text.", "Hello world." }, read(mOd, 1033));

            fd("{\"fd_mode\":\"contrast\"}", new[] { mOd }, tmx("b.tmx", "Merged text.", "合并文本。", "Good morning.", "早上好。"));
            // In contrast mode each translation follows its source among the cell's items.
            Assert.Equal(new[] { "Hello world.", "Good morning.", "Hello world.", "早上好。", "Merged text.", "合并文本。", "Inline text.", "Hello world." },
                read(Path.Combine(FDir, "sample_fd.xlsx"), 1033));
        }

        [Fact]
        public void documentErrorsAreRecordedInAnalysis()
        {
            string mTxt = Path.Combine(FDir, "notes.txt");
            File.WriteAllText(mTxt, "Hello.");
            JToken mOdData = wtd("{}", mTxt)["OrginDraftAnalyzeDataList"][0];
            // Errors are written into the analysis as messages: an unsupported document format, an
            // unsupported translation format (.pdf), and a plain original given as the
            // translation.
            Assert.Contains("不支持的文档格式", (string)mOdData["ErrorMessage"]);

            string mOd = copy("sample.docx");
            Assert.Contains("不支持的译稿格式类型", (string)fd("{}", new[] { mOd }, Path.Combine(FDir, "x.pdf"))["TotalOrginDraftTransAnalyzeData"]["ErrorMessage"]);
            Assert.Contains("不是译稿或缺少译稿数据", (string)fd("{}", new[] { mOd }, mOd)["TotalOrginDraftTransAnalyzeData"]["ErrorMessage"]);
        }

        [Fact]
        public void optionTypesAndCorpusUriAreChecked()
        {
            // Option types are checked: a non-integer split number throws ApplicationException,
            // and so does a corpus URI whose scheme is not "corpus:".
            Assert.Throws<ApplicationException>(() => FLibrary.createWtdBuilder().build("[]", "{\"wtd_split_number\":1.5}", new TProgress()));
            Assert.Throws<ApplicationException>(() => FLibrary.createWtdBuilder().build("[]", "{\"default_corpus\":\"web:Debug\"}", new TProgress()));
        }
    }
}
