/*
 * Runs each public feature the way the host calls it, through FLibrary or a worker it creates, on
 * sample files that the base class copies into the test folder. Each fact reads the analysis JSON
 * and the files written beside the input, and load gives rows of file name, source text and
 * translation (see draftTransWorkerRoundTrip). The HuoYun fact keeps one login session across
 * library creation, listing, sync and corpus matching, so its steps must run in order. Several
 * facts change process-wide state: the account file, the sentence config folder, the session
 * handle and the word counter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Newtonsoft.Json.Linq;
using valdavia.draft_preprocess.business.corpus;
using valdavia.draft_preprocess.business.corpus.worker;
using valdavia.draft_preprocess.business.tools.spliteSentence;
using valdavia.draft_preprocess.business.utils;
using valdavia.draft_preprocess.com;
using Xunit;

namespace valdavia.draft_preprocess.tests
{
    /// <summary>
    /// 每个功能一个测试，按宿主的调用方式。
    /// </summary>
    public sealed class TJobTests : TTestBase
    {
        [Fact]
        public void wtdBuildOfWordOriginal()
        {
            // The builder takes a JSON array of paths and a JSON option object; the analysis sits
            // under the key "OrginDraftAnalyzeDataList", spelled as the library writes it.
            string mOd = copy("sample.docx");
            TProgress mProgress = new TProgress();
            FLibrary.createWtdBuilder().build("[\"" + mOd + "\"]", "{\"default_corpus\":\"corpus:Debug\"}", mProgress);
            JObject mAnalyze = mProgress.analyzeData();

            JToken mOdData = mAnalyze["OrginDraftAnalyzeDataList"][0];
            Assert.False((bool)mOdData["Error"], (string)mOdData["ErrorMessage"]);
            Assert.Equal(13, (int)mOdData["SentenceNumber"]);
            Assert.Equal(1, (int)mOdData["RepeatSentenceNumber"]);
            Assert.Equal(25, (int)mOdData["AllSentenceWordNumber"]);
            Assert.Equal(9, (int)mOdData["WaitTransSentenceNumber"]);
            Assert.Equal(Path.Combine(FDir, "sample_wtda.txt"), mProgress.AnalyzeFileName);
            Assert.True(File.Exists(mProgress.AnalyzeFileName));

            List<string[]> mItems = load(Path.Combine(FDir, "sample_wtd.docx"));
            Assert.Equal(new[] { "Hello world.", "Dr. Smith came home.", "Page", "Written by Jane Doe", "First item.", "Second item.", "a)", "Lettered item.", "Cell text." },
                mItems.Select(i => i[1]));
            // The third column of each draft row is numbered in row order, so the first row
            // carries 0001 and the ninth row carries 0009.
            Assert.Equal("~D0001_", mItems[0][2]);
            Assert.Equal("~D0009_", mItems[8][2]);
        }

        [Fact]
        public void wtdBuildOfExcelOriginalInBackground()
        {
            string mOd = copy("sample.xlsx");
            // The option "async_mode":"all" runs the build in the background; wtd still returns
            // the finished analysis.
            JObject mAnalyze = wtd("{\"default_corpus\":\"corpus:Debug\",\"async_mode\":\"all\"}", mOd);

            JToken mOdData = mAnalyze["OrginDraftAnalyzeDataList"][0];
            Assert.Equal(5, (int)mOdData["SentenceNumber"]);
            Assert.Equal(1, (int)mOdData["RepeatSentenceNumber"]);
            Assert.Equal(5, (int)mOdData["CorpusNumber"]);
            Assert.Equal(new[] { "Hello world.", "Good morning.", "Merged text.", "Inline text." },
                load(Path.Combine(FDir, "sample_wtd.docx")).Select(i => i[1]));
        }

        [Fact]
        public void fdBuildReplacesOrContrasts()
        {
            string mOd = copy("sample.docx");
            // tmx builds a memory file from a flat list that alternates source and translation.
            string mTd = tmx("sample_td.tmx", "Hello world.", "你好，世界。", "Cell text.", "单元格。");

            JObject mAnalyze = fd("{\"fd_mode\":\"replace\",\"fd_trans_font_name\":\"SimSun\"}", new[] { mOd }, mTd);
            JToken mOdData = mAnalyze["OrginDraftTransAnalyzeDataList"][0];
            // 3 = the two occurrences of "Hello world." plus "Cell text."; these are the only
            // sentences the memory covers.
            Assert.Equal(3, (int)mOdData["TransSentenceNumber"]);
            string mFd = Path.Combine(FDir, "sample_fd.docx");
            Assert.Equal(mFd, (string)mOdData["FinalDraftFileName"]);
            string[] mText = read(mFd, 1033);
            // In replace mode the translation takes the source's place inside its paragraph, and
            // the next sentence follows after a space.
            Assert.Contains("你好，世界。 Dr. Smith came home.", mText);
            Assert.Contains("单元格。", mText);
            Assert.DoesNotContain("Hello world.", mText);
            Assert.True(File.Exists(Path.Combine(FDir, "sample_fda.txt")));
            Assert.True(File.Exists(Path.Combine(FDir, "sample_fda.trans.txt")));
            Assert.True(File.Exists(Path.Combine(FDir, "sample_odfda.txt")));

            // The second run writes to the same sample_fd.docx; contrast mode keeps the source
            // text and adds the translation.
            fd("{\"fd_mode\":\"contrast\"}", new[] { mOd }, mTd);
            mText = read(mFd, 1033);
            Assert.Contains("Hello world.", mText);
            Assert.Contains("你好，世界。 Dr. Smith came home.", mText);
        }

        [Fact]
        public void formatStrings()
        {
            // Each format string is a file dialog filter made of caption|pattern pairs; only the
            // start and the Word entry are checked.
            Assert.StartsWith("全部(*.xlsx;*.xls;*.docx;*.doc)|*.xlsx;*.xls;*.docx;*.doc|Excel 文档(*.xlsx;*.xls)|", FLibrary.supportOdFileFormat());
            Assert.Contains("|Word 文档(*.docx)|*.docx", FLibrary.supportOdFileFormat());
            Assert.StartsWith("译稿或语料文档(*.docx;*.review.docx;*.review.doc;*.tmx)|", FLibrary.supportWtdFileFormat());
        }

        [Fact]
        public void fileNameChecks()
        {
            // Extensions are matched without regard to case ("a_od.XLSX"). A "_wtd" name is a
            // draft, not an original, and a "~$" name is an Office lock file.
            Assert.True(FLibrary.isSupportOdFileName("/d/a.docx"));
            Assert.True(FLibrary.isSupportOdFileName("/d/a_od.XLSX"));
            Assert.False(FLibrary.isSupportOdFileName("/d/a_wtd.docx"));
            Assert.False(FLibrary.isSupportOdFileName("/d/~$a.docx"));
            Assert.False(FLibrary.isSupportOdFileName("/d/a.txt"));

            // Drafts are "_wtd" Word files, ".review" Word files or TMX files; a "_fd" final draft
            // and any Excel file are rejected.
            Assert.True(FLibrary.isSupportWtdFileName("/d/a_wtd.docx"));
            Assert.True(FLibrary.isSupportWtdFileName("/d/a.review.docx"));
            Assert.True(FLibrary.isSupportWtdFileName("/d/a.tmx"));
            Assert.False(FLibrary.isSupportWtdFileName("/d/a_fd.docx"));
            Assert.False(FLibrary.isSupportWtdFileName("/d/a.xlsx"));
        }

        [Fact]
        public void readDocumentSkipsPageFieldsAndGivesListLabels()
        {
            // List labels come as items of their own ("1.", "2.", "a)"), ahead of their item's
            // text; 1033 is the LCID of US English.
            Assert.Equal(new[] { "Hello world.", "Dr. Smith came home.", "Hello world.", "Page", "Written by Jane Doe",
                "1.", "First item.", "2.", "Second item.", "a)", "Lettered item.", "Cell text.", "2024-01-01" },
                read(copy("sample.docx"), 1033));
            // 换行符按回车换行切句；读不了的文档报错，而不是当作空文档
            Assert.DoesNotContain("\v", FLibrary.readDocument(copy("linebreak.docx"), 1033));
            Assert.Throws<FileNotFoundException>(() => FLibrary.readDocument(Path.Combine(FDir, "missing.docx"), 1033));
        }

        [Fact]
        public void draftTransWorkerRoundTrip()
        {
            string mFileName = Path.Combine(FDir, "pairs.docx");
            IDraftTransWorker mWorker = FLibrary.createDraftTransWorker();
            // TAddAllProc reads its arguments in triples of source, translation and note, so this
            // adds two pairs, the first with the note "greeting".
            mWorker.addAll(new TAddAllProc("Hello.", "你好。", "greeting", "Bye.", "再见。", ""));
            mWorker.saveToFile(mFileName);
            using (WordprocessingDocument mDoc = WordprocessingDocument.Open(mFileName, false))
            {
                // 只有说明、没有原文的术语不拆开原文
                Assert.Contains(mDoc.MainDocumentPart.Document.Body.Descendants<Run>(), r => r.InnerText == "Hello.");
            }

            List<string[]> mItems = load(mFileName);
            Assert.Equal(2, mItems.Count);
            // The note is not part of a loaded row; each row holds only the file name, the source
            // and the translation.
            Assert.Equal(new[] { mFileName, "Hello.", "你好。" }, mItems[0]);
            Assert.Equal(new[] { mFileName, "Bye.", "再见。" }, mItems[1]);

            mItems = load(copy("trados.review.docx"));
            Assert.Equal(new[] { "Hello world.", "Cell text." }, mItems.Select(i => i[1]));
            Assert.Equal(new[] { "你好，世界。", "单元格文本。" }, mItems.Select(i => i[2]));

            mItems = load(tmx("a.tmx", "Only source.", null, "One.", "一。"));
            // A TMX unit that has no target ("Only source." with null) loads with an empty
            // translation instead of null.
            Assert.Equal(new[] { "", "一。" }, mItems.Select(i => i[2]));
            // 读完的 TMX 已关闭，别的程序可以独占打开
            File.Open(Path.Combine(FDir, "a.tmx"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }

        [Fact]
        public void wordCounterOnAndOff()
        {
            string mOd = copy("sample.xlsx");
            JToken mOdData = wtd("{}", mOd)["OrginDraftAnalyzeDataList"][0];
            // Worked numbers: the sheet's five items have 2 words each, 10 in all, and the
            // repeated "Hello world." adds 2 repeat words.
            Assert.Equal(10, (int)mOdData["AllSentenceWordNumber"]);
            Assert.Equal(2, (int)mOdData["RepeatSentenceWordNumber"]);

            // Passing null turns word counting off; from then on each word count reports -1, both
            // per file and in the accumulated totals.
            FLibrary.setCalcTextWordNumber(null);
            JObject mAnalyze = wtd("{}", mOd);
            Assert.Equal(-1, (int)mAnalyze["OrginDraftAnalyzeDataList"][0]["AllSentenceWordNumber"]);
            Assert.Equal(-1, (int)mAnalyze["TransSentenceAnalyzeData"]["AccWaitTransSentenceWordNumber"]);
        }

        [Fact]
        public void huoYunLibraryListSyncSessionAndCorpusMatch()
        {
            // 没有账号配置：不登录，登录失败后也不留下未登录的会话
            string mAccountFile = Path.Combine(AppContext.BaseDirectory, "huoyunAccount.cfg");
            // The finally block moves the account file back even when the assertion fails, so the
            // facts that follow still find it.
            File.Move(mAccountFile, mAccountFile + ".off");
            try
            {
                Assert.Equal(0, FLibrary.createCorpusLib("jobs", "client", "memo", 2, 1));
            }
            finally
            {
                File.Move(mAccountFile + ".off", mAccountFile);
            }
            // With the account file restored the call still returns 0, so the restore alone does
            // not log in; the explicit relogin below is what opens the session.
            Assert.Equal(0, FLibrary.createCorpusLib("jobs", "client", "memo", 2, 1));
            // 查询出错的句子不记下空结果，登录之后再查
            TCorpusWorker mWorker = new TCorpusWorkerManager().makeCorpusWorker(new Uri("corpus:HuoYun?corpus_lib_id=1"), 1033, 2052);
            Assert.Null(mWorker.query("Hello world."));
            Assert.True(FLibrary.relogin("translator", "secret"));
            Assert.NotNull(mWorker.query("Hello world."));

            // Languages use the library's own codes: 2 maps to LCID 1033 and LCID 2052 maps to 1
            // (see langTableForNetCallers). This library therefore runs from English to Chinese.
            int mLibId = FLibrary.createCorpusLib("jobs", "client", "memo", 2, 1);
            Assert.True(mLibId > 0);
            // The pairs are one flat JSON array that alternates source and translation; the two
            // pairs here are the 2 entries the sync counts report below.
            Assert.True(FLibrary.addCorpusLib(mLibId, "jobs", "", "", 2, 1, "[\"Hello world.\",\"你好，世界。\",\"Cell text.\",\"单元格。\"]"));

            // Each listing call after expireHuoYunSession must still succeed, which shows the
            // library logs in again and retries after the first failure.
            expireHuoYunSession();
            JArray mLibs = JArray.Parse(FLibrary.queryHuoyunLibList(2, 1));
            JToken mLib = mLibs.Single(l => (string)l["id"] == mLibId.ToString());
            Assert.Equal("jobs", (string)mLib["name"]);
            Assert.False((bool)mLib["isTerm"]);
            // Listing in the reverse direction (1 to 2) must not return a library that was created
            // for 2 to 1.
            Assert.DoesNotContain(JArray.Parse(FLibrary.queryHuoyunLibList(1, 2)), l => (string)l["id"] == mLibId.ToString());

            // triggerSync runs the sync that syncLib queued, so the counts that follow can be read
            // at once.
            FLibrary.syncLib(mLibId.ToString(), false);
            FLibrary.triggerSync();
            int mLocalCount, mServerCount;
            Assert.True(FLibrary.libSyncState(mLibId.ToString(), false, out mLocalCount, out mServerCount));
            Assert.Equal(2, mLocalCount);
            Assert.Equal(2, mServerCount);
            Assert.True(FLibrary.libSyncLocalState(mLibId.ToString(), false, out mLocalCount));
            Assert.Equal(2, mLocalCount);

            FLibrary.handleAll();
            Assert.True(FLibrary.relogin("translator", "secret"));

            expireHuoYunSession();
            JToken mOdData = wtd("{\"default_corpus\":\"corpus:HuoYun?corpus_lib_id=" + mLibId + "\",\"od_lang\":1033,\"wtd_lang\":2052}", copy("sample.docx"))["OrginDraftAnalyzeDataList"][0];
            // Worked numbers: the sample holds "Hello world." twice and "Cell text." once, and the
            // library has both pairs, so all 3 sentences are corpus matches at 100%.
            Assert.Equal(3, (int)mOdData["CorpusNumber"]);
            Assert.Equal(3, (int)mOdData["CorpusMatch100Number"]);
            Assert.Equal("你好，世界。", load(Path.Combine(FDir, "sample_wtd.docx"))[0][2]);
        }

        /// <summary>
        /// 会话过期：火云译客不再认旧句柄，下一次调用先失败，重新登录后重试。
        /// </summary>
        private static void expireHuoYunSession()
        {
            // GetField looks the member up by name; if "FHandle" is renamed or made static it
            // returns null, and SetValue then throws a NullReferenceException.
            typeof(THuoYunManager).GetField("FHandle", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(THuoYunManager.Instance, new IntPtr(1));
        }

        [Fact]
        public void splitSentenceUtilsForNetCallers()
        {
            TSplitSentenceConfig mConfig = TSplitSentenceUtils.getConfig(1033);
            // "Dr." does not end a sentence, and the space after "came." stays at the end of the
            // first sentence.
            Assert.Equal(new List<string> { "Dr. Smith came. ", "He left." }, TSplitSentenceUtils.splitSentenceList(mConfig, "Dr. Smith came. He left."));
            Assert.True(TSplitSentenceUtils.endWithSign(mConfig, "He left. "));
            Assert.False(TSplitSentenceUtils.endWithSign(mConfig, "Dr."));
            Assert.False(TSplitSentenceUtils.endWithSign(mConfig, "He left"));

            // Pointing the common folder at the test folder, which holds no split config, makes
            // getConfig throw. The finally block puts back the folder under the base directory so
            // later facts still get their configs.
            TSplitSentenceUtils.setSpliteCommonDir(FDir);
            try
            {
                Assert.Throws<ApplicationException>(() => TSplitSentenceUtils.getConfig(1033));
            }
            finally
            {
                TSplitSentenceUtils.setSpliteCommonDir(Path.Combine(AppContext.BaseDirectory, "Data", "SpliteCommon"));
            }
        }

        [Fact]
        public void langTableForNetCallers()
        {
            Assert.Equal(1033, TLangUtils.lcidFromValdaviaLang(2));
            Assert.Equal(1, TLangUtils.valdaviaLangFromLcid(2052));
            // An LCID missing from the table maps to 0 instead of throwing.
            Assert.Equal(0, TLangUtils.valdaviaLangFromLcid(1234));
            Assert.Equal("日文", TLangUtils.cnCaptionFromLcid(1041));
            // Every LCID in the table must have a split config.
            foreach (int mLcid in TLangUtils.lcids())
            {
                Assert.NotNull(TSplitSentenceUtils.getConfig(mLcid));
            }
        }

        sealed class TAddAllProc : IDraftTransWorkerAddAllProc
        {
            private readonly string[] FItems;

            public TAddAllProc(params string[] aItems)
            {
                FItems = aItems;
            }

            public void addAllProc(IDraftTransWorkerAddItemProc aAddItemProc)
            {
                // Worked example: six items give two calls, at i = 0 and i = 3. A length that is
                // not a multiple of 3 throws IndexOutOfRangeException at FItems[i + 2].
                for (int i = 0; i < FItems.Length; i += 3)
                {
                    aAddItemProc.itemProc(FItems[i], FItems[i + 1], FItems[i + 2]);
                }
            }
        }
    }
}
