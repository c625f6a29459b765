/*
 * Produces final translated drafts. For each original draft it derives an output path, looks up
 * translations loaded from the translated-draft files, writes them into a copy of the document and
 * records per-file statistics for an aggregate report. The build method shares state through
 * closures: a spin-locked set of progress counters, one TDraftTransWorker holding the loaded
 * translations, and one TAnalyzeWorker collecting every file's results. Output names and
 * translation data are prepared before any file is processed. Per-file work then runs sequentially
 * or in parallel, depending on async_mode. Totals are computed and the report is saved only after
 * the iteration over all files returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using valdavia.draft_preprocess.business.draft.document;

namespace valdavia.draft_preprocess.business.draft
{
    public class TFinalTransDraftBuilder
    {
        /// <summary>
        /// Files are paired by index: the i-th original draft is written to the i-th derived output
        /// name. The caller's progress object receives counter updates through progressFunc and the
        /// analyze worker plus report name through complateFunc.
        /// </summary>
        public void build(
            List<String> aOrginDraftFileNames
            , List<String> aTransDraftFileNames
            , TOption aOption
            , TBuilderProgress.IProgress aProgress
            )
        {
            // Guards the four counters below, which per-file calls update from several threads
            // when a parallel mode is chosen.
            SpinLock lLock = new SpinLock();
            int lMaxCount = aOrginDraftFileNames.Count;
            int lStartCount = 0;
            int lComplateCount = 0;
            int lSentenceCount = 0;
            // Mode 1 counts a started file, mode 2 a completed file and mode 3 adds aNumber
            // processed sentences; any other mode, such as the initial 0, changes nothing and only
            // reports. The counters are copied while the lock is held and the callback runs after
            // release, so a slow handler does not hold up other workers and gets one consistent
            // set of values.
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

            // Reports zero progress together with the total file count before any work starts.
            lNotifyProgressFunc(0, 0);

            // The output names are derived from this copy, so both lists used in iteration have
            // the same length and order.
            List<String> lOrginDraftFileNames = new List<String>(aOrginDraftFileNames);
            List<String> lTransDraftFileNames = new List<String>(aTransDraftFileNames);

            // Both workers are shared by every per-file call: the first holds the loaded
            // translations, the second accumulates every file's analysis data.
            TDraftTransWorker lDraftTransWorker = new TDraftTransWorker();
            TAnalyzeWorker lAnalyzeWorker = new TAnalyzeWorker();

            // Handles one original/output pair. An exception is recorded on that file's analysis
            // data instead of propagating, so one failing file does not stop the others; the data
            // is added to the analyze worker and the file counted complete either way.
            Action<string, string> lDoItemFunc = (aOdItem, aFdItem) =>
               {
                    lNotifyProgressFunc(1, 0);

                    TOrginDraftTransAnalyzeData lOrginDraftTransAnalyzeData = new TOrginDraftTransAnalyzeData();
                    try
                    {
                        Stopwatch lStopwatch = new Stopwatch();
                        lStopwatch.Start();
                        int lSentenceNumber = 0;
                        lOrginDraftTransAnalyzeData.FileName = aOdItem;
                        lOrginDraftTransAnalyzeData.FinalDraftFileName = aFdItem;
                        makeTransDraft(lDraftTransWorker, aOdItem, aFdItem, aOption, lOrginDraftTransAnalyzeData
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
                        // Flushes whatever was counted since the last timed report; this runs even
                        // when that count is 0.
                        lNotifyProgressFunc(3, lSentenceNumber);
                    }
                    catch (Exception ex)
                    {
                        lOrginDraftTransAnalyzeData.appendError(ex.Message);
                    }
                    lAnalyzeWorker.addOrginDraftTransAnalyzeDataList(lOrginDraftTransAnalyzeData);

                    lNotifyProgressFunc(2, 0);
                };

            // Takes the strategy that iterates over the pairs, so all three async modes share the
            // same setup, aggregation and saving steps.
            Action<Action<List<String>, List<String>>> lDoFunc = aForEachFunc =>
              {
                  string lFirstFileName = "";
                  TTotalOrginDraftTransAnalyzeData lTotalOrginDraftTransAnalyzeData = new TTotalOrginDraftTransAnalyzeData(); 
                  try
                  {
                      try
                      {
                          // Output names and translation data must both exist before iteration; a
                          // failure here skips every file and is recorded on the total data
                          // instead.
                          List<string> lFdFileNames = makeFdFileNames(lOrginDraftFileNames, aOption);
                          lDraftTransWorker.loadFromFile(aTransDraftFileNames, aOption);
                          if (lFdFileNames.Count > 0)
                          {
                              lFirstFileName = lFdFileNames[0];
                          }
                          // Iteration returns only after every per-file call has finished, so the
                          // totals below see all per-file data.
                          aForEachFunc(lOrginDraftFileNames, lFdFileNames);

                          lAnalyzeWorker.setTotalOrginDraftTransAnalyzeData(lTotalOrginDraftTransAnalyzeData);
                          lAnalyzeWorker.updateTotalOrginDraftTransAnalyzeData();

                      }
                      catch (Exception ex)
                      {
                           // A failure in setup or aggregation still registers the total data with
                           // its error, so the report below is still written.
                           lTotalOrginDraftTransAnalyzeData.appendError(ex.Message);
                          lAnalyzeWorker.setTotalOrginDraftTransAnalyzeData(lTotalOrginDraftTransAnalyzeData);
                          lAnalyzeWorker.updateTotalOrginDraftTransAnalyzeData();
                      }

                      // The report name is built from the first output name, or from an empty
                      // string when there are no files; an empty result means no report is
                      // written.
                      lFirstFileName = lAnalyzeWorker.makeSaveFileName(lFirstFileName, false, aOption, lOrginDraftFileNames);
                      if (lFirstFileName != "")
                      {
                          lAnalyzeWorker.saveToFile(lFirstFileName);
                      }

                      lAnalyzeWorker.saveAllOrginDraftTransAnalyzeToFile(aOption);

                  }
                  catch (Exception ex)
                  {
                      // Errors from naming or saving the report go onto the total data;
                      // complateFunc below is invoked whether or not anything failed.
                      lTotalOrginDraftTransAnalyzeData.appendError(ex.Message);
                      lAnalyzeWorker.setTotalOrginDraftTransAnalyzeData(lTotalOrginDraftTransAnalyzeData);

                      lAnalyzeWorker.updateTotalOrginDraftTransAnalyzeData();
                  }
                  aProgress?.complateFunc?.Invoke(lAnalyzeWorker, lFirstFileName);
              };

            // "none" runs files one by one on the calling thread, "all" moves the whole job
            // including saving onto a background task, and "onlyDraft" runs only the per-file work
            // in parallel while this call waits for it.
            string lAsyncMode = aOption.asString("async_mode", "none");
            if (lAsyncMode == "none")
            {
                lDoFunc((lOdList, lFdList) =>
                {
                    for (int i = 0; i < lOdList.Count; i++)
                    {
                        String lOdItem = lOdList[i];
                        String lFdItem = lFdList[i];
                        lDoItemFunc(lOdItem, lFdItem);
                    }
                });
            }
            else if (lAsyncMode == "all")
            {
                // The task is not awaited, so build returns before any file is done and the result
                // arrives only through complateFunc; anything thrown out of the task is not seen
                // by the caller.
                Task.Factory.StartNew(() =>
                {
                    lDoFunc((lOdList, lFdList) =>
                    {
                        // Each index reads the same position from both lists, so pairs stay
                        // aligned, while the order in which files finish varies.
                        Parallel.For(0, lOdList.Count, aIndex =>
                        {
                            String lOdItem = lOdList[aIndex];
                            String lFdItem = lFdList[aIndex];
                            lDoItemFunc(lOdItem, lFdItem);
                        });
                    });
                });
            }
            else if (lAsyncMode == "onlyDraft")
            {
                lDoFunc((lOdList, lFdList) =>
                {
                    Parallel.For(0, lOdList.Count, aIndex =>
                    {
                        String lOdItem = lOdList[aIndex];
                        String lFdItem = lFdList[aIndex];
                        lDoItemFunc(lOdItem, lFdItem);
                    });
                });
            }
            
        }

        /// <summary>
        /// Builds one output path per original name, in the same order. The file goes into
        /// fd_save_dir when set, else beside the original; the base name gets "_fd" before the
        /// original extension, or nothing when fd_save_filename_no_suffix is true. A repeat key
        /// also appends the MD5 of the full source path. Example with fd_save_dir "out":
        /// "a/Report.docx" gives "out/Report_fd.docx", then "b/report.docx" gives
        /// "out/report_&lt;md5&gt;_fd.docx".
        /// </summary>
        List<string> makeFdFileNames(List<string> aOrginDraftFileNames, TOption aOption)
        {
            string lSaveDir = "";
            bool lSaveFilenameNoSuffix = false;
            if (aOption != null)
            {
                lSaveDir = aOption.asString("fd_save_dir", lSaveDir);
                lSaveFilenameNoSuffix = aOption.asBoolean("fd_save_filename_no_suffix", lSaveFilenameNoSuffix);
            }

            // Maps each lowercased key to whether it was seen before: the first occurrence stores
            // false, every later one true, so only the first file keeps the plain name.
            Dictionary<string, Boolean> lFileNameMap = new Dictionary<string, bool>(aOrginDraftFileNames.Count);
            Func<string, string> lMakeFileName = aFileName =>
            {
                string lDir = lSaveDir;
                if (string.IsNullOrEmpty(lSaveDir))
                {
                    lDir = Path.GetDirectoryName(aFileName);
                }
                string lName = Path.GetFileNameWithoutExtension(aFileName);

                string lNameNewcase;
                // The key is fd_save_dir joined with the base name, without extension; with no
                // save directory it is the base name alone, so same-named files from different
                // folders or with different extensions count as repeats.
                string lNameStandard = Path.Combine(lSaveDir, lName);
                lNameStandard = lNameStandard.ToLower(); // 文件系统是不区分大小写的（例如NTFS）,所以这里也不区分大小写，强制转全小写。
                if (lFileNameMap.ContainsKey(lNameStandard))
                {
                    lFileNameMap[lNameStandard] = true;
                }
                else
                {
                    lFileNameMap[lNameStandard] = false;
                }

                if (lFileNameMap[lNameStandard])
                {
                    lNameNewcase = $"{lName}_{TMd5.md5(aFileName)}";
                }
                else
                {
                    lNameNewcase = $"{lName}";
                }

                // 可省略部分文件名，生成的文件名后缀就与原文件名一致。
                if (lSaveFilenameNoSuffix)
                {
                    lNameNewcase += Path.GetExtension(aFileName);
                }
                else
                {
                    lNameNewcase += "_fd" + Path.GetExtension(aFileName);
                }

                lNameNewcase = Path.Combine(lDir, lNameNewcase);
                return lNameNewcase;
            };
            List<string> rRet = new List<string>(aOrginDraftFileNames.Count);
            foreach (String lOrginDraftFileName in aOrginDraftFileNames)
            {
                rRet.Add(lMakeFileName(lOrginDraftFileName));
            }
            return rRet;
        }

        /// <summary>
        /// Rewrites one original draft into its output file and fills that file's statistics. The
        /// document worker is chosen by file extension and od_lang. Each sentence with language
        /// content is recorded and, when a translation is found for its text, passed to
        /// replaceSentenct. The other two callbacks apply the mode and font to the document and
        /// save it to aFinalDraftFileName.
        /// </summary>
        void makeTransDraft(TDraftTransWorker aDraftTransWorker, String aOrginDraftFileName, string aFinalDraftFileName
            , TOption aOption
            , TOrginDraftTransAnalyzeData aOrginDraftTransAnalyzeData
            , Action aNotifyDoSentenceFunc)
        {
            TDraftTransWorker.IOrginTransSentenceDictionaryList lOtsdList = aDraftTransWorker.makeOrginTransSentenceDictionaryList(aOrginDraftFileName);

            int lOdLang = aOption.asInt("od_lang", 1033);

            string lExt = Path.GetExtension(aOrginDraftFileName);
            TDraftDocumentWorker lDraftDocumentWorker = TSupportDraftFileFormat.instance().createDraftDocumentWorker(lExt, lOdLang);


            // Any fd_mode other than "contrast", including a missing one, keeps the replace mode.
            string lFdMode = aOption.asString("fd_mode", "replace");

            TDraftDocumentWorker.TDocumentTransMode lFinalDraftMode = TDraftDocumentWorker.TDocumentTransMode.ReplaceTrans;
            if (lFdMode == "replace")
            {
                lFinalDraftMode = TDraftDocumentWorker.TDocumentTransMode.ReplaceTrans;
            }
            else if (lFdMode == "contrast")
            {
                lFinalDraftMode = TDraftDocumentWorker.TDocumentTransMode.ContrastTrans;
            }

            string lFinalDraftTransFontName = aOption.asString("fd_trans_font_name", "");

            int lTransDraftSpaceTransMode = 0; // 默认是空格就以空格和原文做对照翻译。
            String lTdSpaceTransMode = aOption.asString("td_space_trans_mode", "");
            // A missing or unknown value falls to the default case and selects mode 0.
            switch (lTdSpaceTransMode)
            {
                default:
                case "spaceToOrginDrafe":
                    lTransDraftSpaceTransMode = 0;
                    break;
                case "spaceToEmpty":
                    lTransDraftSpaceTransMode = 1;
                    break;
                case "minusToEmpty":
                    lTransDraftSpaceTransMode = 2;
                    break;
            }

            List<TDraftDocumentWorker.ISentenceData> lSentenceDataList = new List<TDraftDocumentWorker.ISentenceData>();
            lDraftDocumentWorker.visitSentence(aOrginDraftFileName
                , (aDocmentData, aParagraphData, aSentenceData) =>
                {
                    aNotifyDoSentenceFunc();
                    // Sentences without language content still count for progress but are left out
                    // of every statistic below.
                    if (aSentenceData.IsNoLang) return;
                    lSentenceDataList.Add(aSentenceData);

                    string lTransText = lOtsdList.findTrans(aSentenceData.Sentence);
                    // null means no translation exists for this text, and the sentence is left
                    // unchanged in every mode.
                    if (lTransText == null) return;
                    // Mode 0 skips an empty translation; mode 1 applies it, blanking the sentence;
                    // mode 2 also skips an empty one but turns "-" into an empty replacement. So a
                    // translation of "-" is written literally in modes 0 and 1 and blanks the
                    // sentence in mode 2.
                    switch (lTransDraftSpaceTransMode)
                    {
                        case 0:
                            {
                                if (lTransText == string.Empty)
                                {
                                    return;
                                }
                            }
                            break;
                        case 1: break;
                        case 2:
                            {
                                if (lTransText == "-")
                                {
                                    lTransText = string.Empty;
                                }
                                else if (lTransText == string.Empty)
                                {
                                    return;
                                }

                            }
                            break;
                    }

                    lDraftDocumentWorker.replaceSentenct(aDocmentData, aParagraphData, aSentenceData, lTransText);
                }
                , aDocmentData =>
                {
                    aDocmentData.setTransMode(lFinalDraftMode);
                    aDocmentData.setTransFontName(lFinalDraftTransFontName);
                }
                , aDocmentData => lDraftDocumentWorker.saveDocment(aDocmentData, aFinalDraftFileName)
                );

            // TransSentenceNumber counts every translated occurrence, while the pair list holds
            // each distinct original text once, stored as original followed by its translation, so
            // its length is twice the distinct count. Untranslated texts are likewise listed once
            // each, and empty texts are never listed.
            aOrginDraftTransAnalyzeData.SentenceNumber = lSentenceDataList.Count;
            HashSet<String> lTransSentenceHashSet = new HashSet<String>();
            HashSet<String> lNoTransSentenceHashSet = new HashSet<String>();
            foreach (TDraftDocumentWorker.ISentenceData lSentenceData in lSentenceDataList)
            {
                if (lSentenceData.IsTransed)
                {
                    aOrginDraftTransAnalyzeData.TransSentenceNumber++;
                    string lItem = lSentenceData.Sentence;
                    if (!string.IsNullOrEmpty(lItem))
                    {
                        if (false == lTransSentenceHashSet.Contains(lItem))
                        {
                            aOrginDraftTransAnalyzeData.TransSentencePairList.Add(lItem);
                            aOrginDraftTransAnalyzeData.TransSentencePairList.Add(lSentenceData.TransSentence);
                            lTransSentenceHashSet.Add(lItem);
                        }
                    }
                }
                else
                {
                    string lItem = lSentenceData.Sentence;
                    if (!string.IsNullOrEmpty(lItem))
                    {
                        if (false == lNoTransSentenceHashSet.Contains(lItem))
                        {
                            aOrginDraftTransAnalyzeData.NoTransSentenceList.Add(lItem);
                            lNoTransSentenceHashSet.Add(lItem);
                        }
                    }
                }
            }
        }
    }
}
