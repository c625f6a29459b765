/*
 * A console host that drives the draft preprocessing library through IDraftPreprocessLibrary. With
 * command-line arguments it runs one command and exits. Without them it reads commands line by
 * line from standard input, splits each line with single quotes grouping words, and runs it,
 * printing the message of any exception and carrying on until input ends. Build commands pass a
 * TBuilderProgress to the library and block until its completion callback fires. Each
 * translation-pair command creates a fresh worker, so no pairs carry over from one command to the
 * next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using valdavia.draft_preprocess.com;

namespace valdavia.draft_preprocess.example
{
    /// <summary>
    /// 宿主程序的示例：像 COM 宿主一样调用 TComDraftPreprocessLibrary。
    /// </summary>
    static class TProgram
    {
        sealed class TBuilderProgress : IBuilderProgress
        {
            /// <summary>
            /// Starts unset. complateFunc sets it and build waits on it, so a build command returns
            /// only after the library reports completion.
            /// </summary>
            public ManualResetEventSlim Complated { get; } = new ManualResetEventSlim(false);

            public void progressFunc(int aMaxCount, int aStartCount, int aComplateCount, int aSentenceCount)
            {
                Console.WriteLine("progress: max {0}, started {1}, complated {2}, sentences {3}", aMaxCount, aStartCount, aComplateCount, aSentenceCount);
            }

            public void complateFunc(string aAnalyzeData, string aAnalyzeFileName)
            {
                Console.WriteLine(aAnalyzeData);
                Console.WriteLine("analysis file: " + aAnalyzeFileName);
                Complated.Set();
            }
        }

        sealed class TCalcTextWordNumber : ICalcTextWordNumber
        {
            public int calc(string aText)
            {
                // Null counts as empty text and gives 0. A null separator splits on any
                // whitespace, and empty entries are dropped, so "a  b\tc" counts 3.
                return (aText ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
            }
        }

        sealed class TForEachProc : IDraftTransWorkerForEachProc
        {
            public void itemProc(string aFileName, string aOrgin, string aTrans)
            {
                Console.WriteLine("{0}\t{1}\t{2}", aFileName, aOrgin, aTrans);
            }
        }

        sealed class TAddAllProc : IDraftTransWorkerAddAllProc
        {
            private readonly List<string> FPairs;

            public TAddAllProc(List<string> aPairs)
            {
                FPairs = aPairs;
            }

            public void addAllProc(IDraftTransWorkerAddItemProc aAddItemProc)
            {
                // Takes the list two items at a time and passes them as the first two arguments,
                // with an empty third. An odd last item is dropped, so 5 items give 2 calls.
                for (int i = 0; i + 1 < FPairs.Count; i += 2)
                {
                    aAddItemProc.itemProc(FPairs[i], FPairs[i + 1], string.Empty);
                }
            }
        }

        static readonly IDraftPreprocessLibrary FLibrary = new TComDraftPreprocessLibrary();

        /// <summary>
        /// The callback is created before aBuild starts the library's build. The Wait has no
        /// timeout, so this blocks until complateFunc runs.
        /// </summary>
        static void build(Action<IBuilderProgress> aBuild)
        {
            TBuilderProgress mProgress = new TBuilderProgress();
            aBuild(mProgress);
            mProgress.Complated.Wait();
        }

        static List<string> filesAfter(string[] aArgs, string aFlag)
        {
            // Returns the items after aFlag up to the next item starting with "--". For
            // ["x","--od","a","b","--td","c"] and "--od" this gives ["a","b"]. If the flag is
            // absent, the list is empty.
            return aArgs.SkipWhile(a => a != aFlag).Skip(1).TakeWhile(a => !a.StartsWith("--")).ToList();
        }

        static void run(string[] aArgs)
        {
            // These are the arguments after the command name. Commands index into them directly,
            // so too few arguments throw; in interactive mode Main catches the exception and
            // prints its message.
            string[] mRest = aArgs.Skip(1).ToArray();
            switch (aArgs[0])
            {
                case "formats":
                    Console.WriteLine(FLibrary.supportOdFileFormat());
                    Console.WriteLine(FLibrary.supportWtdFileFormat());
                    break;
                case "check":
                    foreach (string mFileName in mRest)
                    {
                        Console.WriteLine("{0}: original {1}, translated draft {2}", mFileName, FLibrary.isSupportOdFileName(mFileName), FLibrary.isSupportWtdFileName(mFileName));
                    }
                    break;
                case "read":
                    Console.Write(FLibrary.readDocument(mRest[0], int.Parse(mRest[1])));
                    break;
                case "words":
                    // "off" clears the counter by passing null. Any other first argument installs
                    // the whitespace counter again.
                    FLibrary.setCalcTextWordNumber(mRest[0] == "off" ? null : new TCalcTextWordNumber());
                    break;
                case "wtd":
                    // The first argument goes as the second parameter of build. All later
                    // arguments go as one JSON array string.
                    build(p => FLibrary.createWtdBuilder().build(JsonConvert.SerializeObject(mRest.Skip(1)), mRest[0], p));
                    break;
                case "fd":
                    // Both file lists are cut out by flag and sent as JSON arrays. mRest[0] is
                    // also passed, so the first argument must come before the flags, as in "fd x
                    // --od a b --td c".
                    build(p => FLibrary.createFdBuilder().build(JsonConvert.SerializeObject(filesAfter(mRest, "--od")), JsonConvert.SerializeObject(filesAfter(mRest, "--td")), mRest[0], p));
                    break;
                case "trans-load":
                    {
                        IDraftTransWorker mWorker = FLibrary.createDraftTransWorker();
                        mWorker.loadFromFile(mRest[0]);
                        // Prints each loaded item as one tab-separated line.
                        mWorker.forEach(new TForEachProc());
                        break;
                    }
                case "trans-add":
                    {
                        IDraftTransWorker mWorker = FLibrary.createDraftTransWorker();
                        // The arguments after the first are taken as pairs, and the first argument
                        // names the file to save to.
                        mWorker.addAll(new TAddAllProc(mRest.Skip(1).ToList()));
                        mWorker.saveToFile(mRest[0]);
                        Console.WriteLine("saved: " + mRest[0]);
                        break;
                    }
                case "trans-save":
                    {
                        IDraftTransWorker mWorker = FLibrary.createDraftTransWorker();
                        // Copies a file by loading it into a new worker and saving it under the
                        // second name.
                        mWorker.loadFromFile(mRest[0]);
                        mWorker.saveToFile(mRest[1]);
                        Console.WriteLine("saved: " + mRest[1]);
                        break;
                    }
                case "huoyun-libs":
                    Console.WriteLine(FLibrary.queryHuoyunLibList(int.Parse(mRest[0]), int.Parse(mRest[1])));
                    break;
                case "huoyun-create":
                    // The second and third string parameters are always passed empty here.
                    Console.WriteLine("library id: " + FLibrary.createCorpusLib(mRest[0], string.Empty, string.Empty, int.Parse(mRest[1]), int.Parse(mRest[2])));
                    break;
                case "huoyun-add":
                    Console.WriteLine("added: " + FLibrary.addCorpusLib(int.Parse(mRest[0]), string.Empty, string.Empty, string.Empty, int.Parse(mRest[1]), int.Parse(mRest[2]), JsonConvert.SerializeObject(mRest.Skip(3))));
                    break;
                case "huoyun-sync":
                    // The sync is registered first and then triggered, so the printed line only
                    // says that it was started.
                    FLibrary.syncLib(mRest[0], bool.Parse(mRest[1]));
                    FLibrary.triggerSync();
                    Console.WriteLine("sync started: " + mRest[0]);
                    break;
                case "huoyun-state":
                    {
                        int mLocalCount, mServerCount;
                        // Both queries get the same name and flag. The out counters are reused for
                        // the second query, which only sets the local count.
                        bool mState = FLibrary.libSyncState(mRest[0], bool.Parse(mRest[1]), out mLocalCount, out mServerCount);
                        Console.WriteLine("sync state: {0}, local {1}, server {2}", mState, mLocalCount, mServerCount);
                        mState = FLibrary.libSyncLocalState(mRest[0], bool.Parse(mRest[1]), out mLocalCount);
                        Console.WriteLine("local state: {0}, local {1}", mState, mLocalCount);
                        break;
                    }
                case "huoyun-login":
                    // handleAll is called before relogin, and the login result is printed as
                    // returned.
                    FLibrary.handleAll();
                    Console.WriteLine("login: " + FLibrary.relogin(mRest[0], mRest[1]));
                    break;
                default:
                    Console.WriteLine("unknown command: " + aArgs[0]);
                    break;
            }
        }

        /// <summary>
        /// 按空白拆分一行命令，'...' 内的空白保留。
        /// </summary>
        static string[] splitLine(string aLine)
        {
            // Splitting on the quote character makes the odd-indexed parts the quoted ones; these
            // are kept whole, even if empty. Even-indexed parts are split on whitespace. For "read
            // 'my file.docx' 2" the parts are ["read ","my file.docx"," 2"], giving ["read","my
            // file.docx","2"]. With an unmatched quote, the text after it is still treated as
            // quoted.
            List<string> mResult = new List<string>();
            string[] mParts = aLine.Split('\'');
            for (int i = 0; i < mParts.Length; i++)
            {
                if (i % 2 == 1)
                {
                    mResult.Add(mParts[i]);
                }
                else
                {
                    mResult.AddRange(mParts[i].Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            return mResult.ToArray();
        }

        static int Main(string[] aArgs)
        {
            // The counter is installed before any command runs, so "words off" is the only way to
            // clear it.
            FLibrary.setCalcTextWordNumber(new TCalcTextWordNumber());
            // A one-shot run has no try block, so an exception ends the program.
            if (aArgs.Length > 0)
            {
                run(aArgs);
                return 0;
            }
            string mLine;
            // ReadLine returns null at the end of input, which ends the loop.
            while ((mLine = Console.ReadLine()) != null)
            {
                string[] mArgs = splitLine(mLine);
                // Blank lines are skipped because run reads aArgs[0].
                if (mArgs.Length == 0)
                {
                    continue;
                }
                try
                {
                    run(mArgs);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            return 0;
        }
    }
}
