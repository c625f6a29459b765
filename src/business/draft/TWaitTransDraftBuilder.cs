/*
 * Prepares wait-for-translation drafts from original drafts. Each file's sentences are collected,
 * counted and optionally matched against a default corpus, then one shared TDraftTransWorker
 * writes the output files and an aggregate report is saved. The build method keeps spin-locked
 * progress counters, the draft worker that accumulates every file's sentence list and an analyze
 * worker gathering per-file statistics. Gathering for all files must finish before saveToFile
 * runs, because saving consumes what gathering added. Static helpers report which original draft
 * files are accepted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using valdavia.draft_preprocess.business.corpus;
using valdavia.draft_preprocess.business.corpus.worker;
using valdavia.draft_preprocess.business.draft.document;
using valdavia.draft_preprocess.business.draft.nlp;
using valdavia.draft_preprocess.src.business.draft.document;

namespace valdavia.draft_preprocess.business.draft
{
    public sealed class TWaitTransDraftBuilder
    {
        /// <summary>
        /// Carries the optional default corpus worker into the draft worker; DefaultUri is null
        /// when no corpus is configured.
        /// </summary>
        sealed class TCorpusData : TDraftTransWorker.ICorpusUriData
        {
            public TCorpusWorker DefaultCorpusWorker { get; }
            public Uri DefaultUri => DefaultCorpusWorker?.factoryUri();

            public TCorpusData(TCorpusWorker aDefault)
            {
                DefaultCorpusWorker = aDefault;
            }
        }

        /// <summary>
        /// Visits every sentence of one original draft and updates its statistics. Each sentence
        /// with language content gets an entry, with any corpus match attached. The finished list
        /// reaches the shared draft worker only after the whole file is visited. Sentences without
        /// language content still count toward SentenceNumber and the word and repeat totals.
        /// </summary>
        void gatherOrginDraftSentences(TDraftTransWorker aDraftTransWorker, String aOrginDraftFileName
            , TOption aOption
            , TOrginDraftAnalyzeData aOrginDraftAnalyzeData
            , TCorpusData aCorpusData
            , Action aNotifyDoSentenceFunc)
        {
            TDraftTransWorker.IOrginTransSentenceList lOtsList = aDraftTransWorker.makeOrginTransSentenceList(aOrginDraftFileName);
            int lOdLang = aOption.asInt("od_lang", 1033);
            string lExt = Path.GetExtension(aOrginDraftFileName);
            TDraftDocumentWorker lDraftDocumentWorker = TSupportDraftFileFormat.instance().createDraftDocumentWorker(lExt, lOdLang);

            // Holds texts already seen in this file only, so repeats are counted within a file,
            // not across files.
            HashSet<String> mSentenceSet = new HashSet<string>();
            lDraftDocumentWorker.visitSentence(aOrginDraftFileName
                , (aDocmentData, aParagraphData, aSentenceData) =>
                {
                    aNotifyDoSentenceFunc();
                    aOrginDraftAnalyzeData.SentenceNumber++;
                    // A negative word count, which wordNumber returns when no counting function is
                    // registered, sets the total to -1 instead of being added.
                    int lSentenceWordNumber = TCalcTextWordNumber.wordNumber(aSentenceData.Sentence);
                    if (lSentenceWordNumber < 0)
                    {
                        aOrginDraftAnalyzeData.AllSentenceWordNumber = -1;
                    }
                    else
                    {
                        aOrginDraftAnalyzeData.AllSentenceWordNumber += lSentenceWordNumber;
                    }
                    // The first occurrence of a text adds nothing; each later occurrence adds its
                    // own word count. For example, a 2-word sentence appearing three times gives
                    // RepeatSentenceNumber 2 and RepeatSentenceWordNumber 4.
                    int lRepeatSentenceWordNumber = 0;
                    if (mSentenceSet.Contains(aSentenceData.Sentence))
                    {
                        lRepeatSentenceWordNumber = lSentenceWordNumber;
                        aOrginDraftAnalyzeData.RepeatSentenceNumber++;
                    }
                    else
                    {
                        mSentenceSet.Add(aSentenceData.Sentence);
                    }
                    if (lRepeatSentenceWordNumber < 0)
                    {
                        aOrginDraftAnalyzeData.RepeatSentenceWordNumber = -1;
                    }
                    else
                    {
                        aOrginDraftAnalyzeData.RepeatSentenceWordNumber += lRepeatSentenceWordNumber;
                    }

                    // Sentences without language content stop here, after being counted, and get
                    // no entry.
                    if (aSentenceData.IsNoLang) return;

                    TDraftTransWorker.TOrginTransSentence.TBuilder lOtsBuilder = new TDraftTransWorker.TOrginTransSentence.TBuilder();
                    lOtsBuilder.setOrgin(aSentenceData.Sentence);
                    lOtsBuilder.handleMd5();
                    if (aCorpusData.DefaultCorpusWorker != null)
                    {
                        TCorpus lFind = aCorpusData.DefaultCorpusWorker.query(aSentenceData.Sentence);
                        if (lFind != null)
                        {
                            // Every corpus hit is attached and its term count added, even without
                            // a translation; only hits that carry a translation are counted and
                            // bucketed by match rate.
                            lOtsBuilder.addCorpusTrans(aCorpusData.DefaultUri, lFind);
                            if (lFind.HasTrans)
                            {
                                aOrginDraftAnalyzeData.CorpusNumber++;
                                int lTransMatchRate = lFind.TransMatchRate;
                                // 10000 and up selects the 100 bucket, 8000 the 80 bucket and 7000
                                // the 70 bucket; other non-negative rates go to the 0 bucket and
                                // negative rates to the unknown bucket. A rate of 8500, for
                                // example, counts as Match80.
                                if (lTransMatchRate >= 10000)
                                {
                                    aOrginDraftAnalyzeData.CorpusMatch100Number++;
                                }
                                else if (lTransMatchRate >= 8000)
                                {
                                    aOrginDraftAnalyzeData.CorpusMatch80Number++;
                                }
                                else if (lTransMatchRate >= 7000)
                                {
                                    aOrginDraftAnalyzeData.CorpusMatch70Number++;
                                }
                                else if (lTransMatchRate >= 0)
                                {
                                    aOrginDraftAnalyzeData.CorpusMatch0Number++;
                                }
                                else
                                {
                                    aOrginDraftAnalyzeData.CorpusMatchUnknownNumber++;
                                }
                            }

                            aOrginDraftAnalyzeData.TermNumber += lFind.termCount();
                        }
                    }
                    lOtsList.appendSentence(lOtsBuilder.Immutable);
                }
                , null
                , null
                );

            aDraftTransWorker.addOrginTransSentenceList(lOtsList);
        }

        /// <summary>
        /// Files run one by one on the calling thread when async_mode is "none", on a background
        /// task that build does not wait for when it is "all", and in parallel while build waits
        /// when it is "onlyDraft". Results reach the caller through complateFunc.
        /// </summary>
        public void build(
            List<String> aOrginDraftFileNames
            , TOption aOption
            , TBuilderProgress.IProgress aProgress
            )
        {
            SpinLock lLock = new SpinLock();
            int lMaxCount = aOrginDraftFileNames.Count;
            int lStartCount = 0;
            int lComplateCount = 0;
            int lSentenceCount = 0;
            Action<int, int> lNotifyProgressFunc = (aMode, aNumber) =>
            {
                int lMaxCount2 = 0;
                int lStartCount2 = 0;
                int lComplateCount2 = 0;
                int lSentenceCount2 = 0;

                bool lLockTaken = false;
                try
                {
                    // 进入同步区域
                    lLock.Enter(ref lLockTaken);

                    switch (aMode)
                    {
                        case 1:
                            lStartCount++;
                            break;
                        case 2:
                            lComplateCount++;
                            break;
                        case 3:
                            lSentenceCount += aNumber;
                            break;
                    }

                    lMaxCount2 = lMaxCount;
                    lStartCount2 = lStartCount;
                    lComplateCount2 = lComplateCount;
                    lSentenceCount2 = lSentenceCount;
                }
                finally
                {
                    // 必须检查，避免程序可能中止后使进入栈一致性失效问题。
                    if (lLockTaken) lLock.Exit();
                }
                aProgress?.progressFunc?.Invoke(lMaxCount2
                    , lStartCount2
                    , lComplateCount2
                    , lSentenceCount2
                    );
            };

            lNotifyProgressFunc(0, 0);


            // With wtd_merge on and no merge name given, the first original's file name is written
            // into the caller's option object, so it persists after this call.
            if (aOption.asBoolean("wtd_merge", false))
            {
                if (aOrginDraftFileNames.Count > 0)
                {
                    if (aOption.asString("wtd_merge_filename", "") == "")
                    {
                        aOption["wtd_merge_filename"] = Path.GetFileName(aOrginDraftFileNames[0]);
                    }
                }
            }


            List<String> lOrginDraftFileNames = new List<String>(aOrginDraftFileNames);

            TDraftTransWorker lDraftTransWorker = new TDraftTransWorker();
            TAnalyzeWorker lAnalyzeWorker = new TAnalyzeWorker();

            int lOdLang = aOption.asInt("od_lang", 1033);
            int lWtdLang = aOption.asInt("wtd_lang", 2052);
            TCorpusWorker lDefCorpusWorker = null;
            String lCorpusUri = aOption.asString("default_corpus", string.Empty);
            if (!string.IsNullOrEmpty(lCorpusUri))
            {
                // A malformed URI throws from the Uri constructor here, outside every try block,
                // so build fails before any file is started.
                Uri lUri = new Uri(lCorpusUri);
                TCorpusWorkerManager lCorpusWorkerManager = new TCorpusWorkerManager();
                lDefCorpusWorker = lCorpusWorkerManager.makeCorpusWorker(lUri, lOdLang, lWtdLang);
            }
            // Created even without a corpus, so gathering can test DefaultCorpusWorker for null.
            TCorpusData lCorpusData = new TCorpusData(lDefCorpusWorker);

            // Per-file errors are recorded on that file's data, which is still added to the
            // analyze worker and counted as complete.
            Action<string> lDoItemFunc = (aItem) =>
            {
                lNotifyProgressFunc(1, 0);

                TOrginDraftAnalyzeData lOrginDraftAnalyzeData = new TOrginDraftAnalyzeData();
                try
                {
                    Stopwatch lStopwatch = new Stopwatch();
                    lStopwatch.Start();
                    int lSentenceNumber = 0;
                    lOrginDraftAnalyzeData.FileName = aItem;
                    gatherOrginDraftSentences(lDraftTransWorker, aItem, aOption, lOrginDraftAnalyzeData
                        , lCorpusData
                        , () => {
                            lSentenceNumber++;
                            if (lStopwatch.ElapsedMilliseconds >= 1000)
                            {
                                lNotifyProgressFunc(3, lSentenceNumber);
                                lStopwatch.Restart();
                                lSentenceNumber = 0;
                            }
                        }
                        );
                    lNotifyProgressFunc(3, lSentenceNumber);

                }
                catch (Exception ex)
                {
                    lOrginDraftAnalyzeData.appendError(ex.Message);
                }
                lAnalyzeWorker.addOrginDraftAnalyzeDataList(lOrginDraftAnalyzeData);

                lNotifyProgressFunc(2, 0);
            };

            // Saving must follow iteration: saveToFile writes the output drafts from every
            // collected list and fills the analysis data and per-source list. The first output
            // file name seeds the report name, and an empty result skips saving. complateFunc runs
            // whether or not anything failed.
            Action<Action<List<String>>> lDoFunc = (aForEachFunc) =>
            {
                string lFirstFileName = "";
                TTransSentenceAnalyzeData lTransSentenceAnalyzeData = new TTransSentenceAnalyzeData();
                List<TTransSentenceAnalyzeOrginData> lTransSentenceAnalyzeOrginDataList = new List<TTransSentenceAnalyzeOrginData>();
                try
                {
                    try
                    {
                        aForEachFunc(lOrginDraftFileNames);

                        lDraftTransWorker.saveToFile(aOption, lTransSentenceAnalyzeData, lTransSentenceAnalyzeOrginDataList, lCorpusData);

                        lAnalyzeWorker.setTransSentenceAnalyzeData(lTransSentenceAnalyzeData,lTransSentenceAnalyzeOrginDataList);
                    }
                    catch (Exception ex)
                    {
                        lTransSentenceAnalyzeData.appendError(ex.Message);
                        lAnalyzeWorker.setTransSentenceAnalyzeData(lTransSentenceAnalyzeData, lTransSentenceAnalyzeOrginDataList);
                    }

                    if (lTransSentenceAnalyzeData.WaitTransDraftFileNames.Count > 0)
                    {
                        lFirstFileName = lTransSentenceAnalyzeData.WaitTransDraftFileNames[0];
                    }

                    lFirstFileName = lAnalyzeWorker.makeSaveFileName(lFirstFileName, true, aOption, lOrginDraftFileNames);
                    if (lFirstFileName != "")
                    {
                        lAnalyzeWorker.saveToFile(lFirstFileName);
                    }
                }
                catch (Exception ex)
                {
                    lTransSentenceAnalyzeData.appendError(ex.Message);
                    lAnalyzeWorker.setTransSentenceAnalyzeData(lTransSentenceAnalyzeData, lTransSentenceAnalyzeOrginDataList);
                }
                aProgress?.complateFunc?.Invoke(lAnalyzeWorker, lFirstFileName);
            };

            string lAsyncMode = aOption.asString("async_mode", "none");
            if (lAsyncMode == "none")
            {
                lDoFunc(lList =>
                {
                    lList.ForEach(lItem => lDoItemFunc(lItem));
                });
            }
            else if (lAsyncMode == "all")
            {
                // The task is not awaited, so build returns before any file is gathered.
                Task.Factory.StartNew(() =>
                {
                    lDoFunc(lList =>
                    {
                        System.Threading.Tasks.Parallel.ForEach(lList, lItem => lDoItemFunc(lItem));
                    });
                });
            }
            else if (lAsyncMode == "onlyDraft")
            {
                lDoFunc(lList =>
                {
                    System.Threading.Tasks.Parallel.ForEach(lList, lItem => lDoItemFunc(lItem));
                });
            }

        }

        public static String supportOrginDraftFileFormat()
        {
            return TSupportDraftFileFormat.instance().supportString(null);
        }

        /// <summary>
        /// Accepts a path only when its base name does not start with "~$", its extension is
        /// supported, and its parsed type is empty or "od". A name whose type parses as "td" is
        /// rejected, and one with no type is accepted.
        /// </summary>
        public static bool isSupportOrginDraftFileName(string aOrginDraftFileName)
        {
            TDraftFileNameUtils.TDraftFileName lDraftFileName = TDraftFileNameUtils.parse(aOrginDraftFileName, TDraftFileNameUtils.TParseMode.All);
            String lName = lDraftFileName.BaseName;

            if (lName.StartsWith("~$")) return false; // word临时文件不分析。

            if (!TSupportDraftFileFormat.instance().isSupport(lDraftFileName.Ext))
            {
                return false;
            }

            if (!String.IsNullOrEmpty(lDraftFileName.Type))
            {
                if (lDraftFileName.Type != "od")
                {
                    return false;
                }
            }
            return true;
        }
    }
}
