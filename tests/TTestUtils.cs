/*
 * Runs the draft preprocessing library end to end for tests, with each test working in its own
 * fresh temporary directory. TTestBase creates the library, installs a whitespace word counter,
 * and places inputs by copying fixture files or writing small TMX files. wtd and fd serialize file
 * lists to JSON, start a builder and hand it a TProgress, whose analyzeData blocks until
 * complateFunc delivers the result and then parses it. load walks a worker's items through
 * TForEachProc, and read returns a document's non-empty lines. Test parallelization is disabled
 * for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using valdavia.draft_preprocess.com;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace valdavia.draft_preprocess.tests
{
    /// <summary>
    /// 宿主一方的进度回调：记下分析结果。
    /// </summary>
    sealed class TProgress : IBuilderProgress
    {
        /// <summary>
        /// Set only by complateFunc, so analyzeData can wait for completion whether it is reported
        /// during build or afterwards.
        /// </summary>
        private readonly ManualResetEventSlim FComplated = new ManualResetEventSlim(false);
        private string FAnalyzeData;

        public string AnalyzeFileName { get; private set; }

        public void progressFunc(int aMaxCount, int aStartCount, int aComplateCount, int aSentenceCount)
        {
        }

        public void complateFunc(string aAnalyzeData, string aAnalyzeFileName)
        {
            FAnalyzeData = aAnalyzeData;
            AnalyzeFileName = aAnalyzeFileName;
            FComplated.Set();
        }

        public JObject analyzeData()
        {
            // Fails the test after two minutes without completion instead of hanging.
            Assert.True(FComplated.Wait(TimeSpan.FromMinutes(2)));
            return JObject.Parse(FAnalyzeData);
        }
    }

    sealed class TWordCounter : ICalcTextWordNumber
    {
        public int calc(string aText)
        {
            // A null separator splits on any whitespace and empty entries are dropped, so "  a  b
            // " counts 2.
            return aText.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
        }
    }

    sealed class TForEachProc : IDraftTransWorkerForEachProc
    {
        public List<string[]> Items { get; } = new List<string[]>();

        public void itemProc(string aFileName, string aOrgin, string aTrans)
        {
            Items.Add(new string[] { aFileName, aOrgin, aTrans });
        }
    }

    /// <summary>
    /// 每个测试一个临时目录，测试稿件复制进去。
    /// </summary>
    public abstract class TTestBase : IDisposable
    {
        protected readonly IDraftPreprocessLibrary FLibrary = new TComDraftPreprocessLibrary();
        protected readonly string FDir = Directory.CreateTempSubdirectory("dpl").FullName;

        protected TTestBase()
        {
            FLibrary.setCalcTextWordNumber(new TWordCounter());
        }

        public void Dispose()
        {
            // Detaches the counter before the directory and everything in it is deleted.
            FLibrary.setCalcTextWordNumber(null);
            Directory.Delete(FDir, true);
        }

        protected string copy(string aName)
        {
            string mFileName = Path.Combine(FDir, aName);
            // Fixtures come from TestData beside the test binaries; overwriting lets the same name
            // be copied twice.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "TestData", aName), mFileName, true);
            return mFileName;
        }

        protected string tmx(string aName, params string[] aPairs)
        {
            string mText = "<tmx version=\"1.4\"><header/><body>";
            // aPairs is read as source/target pairs and must have even length; a null target
            // yields a tu with only the source tuv.
            for (int i = 0; i < aPairs.Length; i += 2)
            {
                mText += "<tu><tuv><seg>" + aPairs[i] + "</seg></tuv>" + (aPairs[i + 1] == null ? "" : "<tuv><seg>" + aPairs[i + 1] + "</seg></tuv>") + "</tu>";
            }
            string mFileName = Path.Combine(FDir, aName);
            File.WriteAllText(mFileName, mText + "</body></tmx>");
            return mFileName;
        }

        protected JObject wtd(string aOption, params string[] aFileNames)
        {
            TProgress mProgress = new TProgress();
            FLibrary.createWtdBuilder().build(JsonConvert.SerializeObject(aFileNames), aOption, mProgress);
            return mProgress.analyzeData();
        }

        protected JObject fd(string aOption, string[] aOdFileNames, params string[] aTdFileNames)
        {
            TProgress mProgress = new TProgress();
            FLibrary.createFdBuilder().build(JsonConvert.SerializeObject(aOdFileNames), JsonConvert.SerializeObject(aTdFileNames), aOption, mProgress);
            return mProgress.analyzeData();
        }

        protected List<string[]> load(string aFileName)
        {
            IDraftTransWorker mWorker = FLibrary.createDraftTransWorker();
            mWorker.loadFromFile(aFileName);
            TForEachProc mProc = new TForEachProc();
            // forEach calls itemProc once per item, so Items keeps the worker's order as file
            // name, source, translation.
            mWorker.forEach(mProc);
            return mProc.Items;
        }

        protected string[] read(string aFileName, int aLang)
        {
            // Lines are split on Environment.NewLine and blank lines are dropped, so they never
            // appear in the result.
            return FLibrary.readDocument(aFileName, aLang).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
