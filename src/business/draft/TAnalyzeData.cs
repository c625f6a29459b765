/*
 * Collects the results of a draft preprocessing run and writes them out as text reports. Per-draft
 * extraction counts, an overall pending-translation summary, per-draft source/translation
 * restorations and a de-duplicated pair total all live in one TAnalyzeData owned by
 * TAnalyzeWorker. Every read or write of that data goes through the worker's SpinLock, so calls
 * from several threads are serialized. The pending-translation totals are built from per-draft
 * records already added, so addOrginDraftAnalyzeDataList calls must come before
 * setTransSentenceAnalyzeData. Likewise, updateTotalOrginDraftTransAnalyzeData only sees
 * restorations added before it runs, and needs setTotalOrginDraftTransAnalyzeData to have supplied
 * a target; saveToFile and saveAllOrginDraftTransAnalyzeToFile then render what is stored.
 */
using System;
using System.Collections.Generic;

namespace valdavia.draft_preprocess.business.draft
{
	#region 分析结果
	/// <summary>
	/// 分析结果基类
	/// </summary>
	public abstract class TAnalyzeDataBase
	{
		internal TAnalyzeDataBase()
		{
			Error = false;
			ErrorMessage = null;
		}
		/// <summary>
		/// 是否发生了错误
		/// </summary>
		public bool Error { get; private set; }
		/// <summary>
		/// 错误信息
		/// </summary>
		public string ErrorMessage { get; private set; }
		/// <summary>
		/// 拼接错误信息
		/// </summary>
		/// <param name="aMessage"></param>
		internal void appendError(string aMessage)
		{
			// Any appended message marks the result as failed, even an empty message.
			Error = true;
			// Messages build up in call order, separated by CRLF; e.g. appending "a" then "b"
			// gives "a\r\nb". While the stored text is still null or empty, the new message
			// replaces it with no separator in front.
			if (string.IsNullOrEmpty(ErrorMessage))
			{
				ErrorMessage = aMessage;
			}
			else
			{
				ErrorMessage += "\r\n" + aMessage;
			}
		}
	}
	/// <summary>
	/// Statistics for one source draft, with every count starting at zero.
	/// setTransSentenceAnalyzeData later overwrites the two pending-translation fields and reads
	/// AllSentenceWordNumber, TermNumber and CorpusNumber, where a -1 forces the matching overall
	/// total to -1. FileName is the key for that match and is compared ignoring case.
	/// </summary>
	public sealed class TOrginDraftAnalyzeData : TAnalyzeDataBase
	{
		internal TOrginDraftAnalyzeData()
		{
			FileName = string.Empty;
			SentenceNumber = 0;
			RepeatSentenceNumber = 0;
			WaitTransSentenceNumber = 0;
			AllSentenceWordNumber = 0;
			RepeatSentenceWordNumber = 0;
			WaitTransSentenceWordNumber = 0;
			TermNumber = 0;
			CorpusNumber = 0;
			CorpusMatch100Number = 0;
			CorpusMatch80Number = 0;
			CorpusMatch70Number = 0;
			CorpusMatch0Number = 0;
			CorpusMatchUnknownNumber = 0;
		}
		/// <summary>
		/// 文件名
		/// </summary>
		public string FileName { get; internal set; }
		/// <summary>
		/// 句子数
		/// </summary>
		public int SentenceNumber { get; internal set; }
		/// <summary>
		/// 重复句子数
		/// </summary>
		public int RepeatSentenceNumber { get; internal set; }
		/// <summary>
		/// 待翻译句子数
		/// </summary>
		public int WaitTransSentenceNumber { get; internal set; }
		/// <summary>
		/// 稿件总字数
		/// </summary>
		public int AllSentenceWordNumber { get; internal set; }
		/// <summary>
		/// 重复句字数累计
		/// </summary>
		public int RepeatSentenceWordNumber { get; internal set; }
		/// <summary>
		/// 待翻译句字数累计
		/// </summary>
		public int WaitTransSentenceWordNumber { get; internal set; }
		/// <summary>
		/// 术语数
		/// </summary>
		public int TermNumber { get; internal set; }
		/// <summary>
		/// 语料数
		/// </summary>
		public int CorpusNumber { get; internal set; }
		/// <summary>
		/// 语料100%匹配率个数
		/// </summary>
		public int CorpusMatch100Number { get; internal set; }
		/// <summary>
		/// 语料80%(含)-100%(不含)匹配率个数
		/// </summary>
		public int CorpusMatch80Number { get; internal set; }
		/// <summary>
		/// 语料70%(含)-80%(不含)匹配率个数
		/// </summary>
		public int CorpusMatch70Number { get; internal set; }
		/// <summary>
		/// 语料0%(含)-70%(不含)匹配率个数
		/// </summary>
		public int CorpusMatch0Number { get; internal set; }
		/// <summary>
		/// 语料不确定匹配率个数
		/// </summary>
		public int CorpusMatchUnknownNumber { get; internal set; }
	}
	/// <summary>
	/// Overall pending-translation summary. setTransSentenceAnalyzeData adds to the four Acc word,
	/// term and corpus totals on top of whatever the caller set before passing the object in.
	/// AccSentenceNumber, SentenceNumber and WaitTransDraftFileNames are filled by the caller and
	/// printed as given.
	/// </summary>
	public sealed class TTransSentenceAnalyzeData : TAnalyzeDataBase
	{
		internal TTransSentenceAnalyzeData()
		{
			AccSentenceNumber = 0;
			SentenceNumber = 0;
			AccAllSentenceWordNumber = 0;
			AccWaitTransSentenceWordNumber = 0;
			AccTeamNumber = 0;
			AccCorpusNumber = 0;
			WaitTransDraftFileNames = new List<string>();
		}
		/// <summary>
		/// 累计句子个数
		/// </summary>
		public int AccSentenceNumber { get; internal set; }
		/// <summary>
		/// 不重复句子个数
		/// </summary>
		public int SentenceNumber { get; internal set; }
		/// <summary>
		/// 累计原稿字数
		/// </summary>
		public int AccAllSentenceWordNumber { get; internal set; }
		/// <summary>
		/// 累计待翻译句字数
		/// </summary>
		public int AccWaitTransSentenceWordNumber { get; internal set; }
		/// <summary>
		/// 累计术语数
		/// </summary>
		public int AccTeamNumber { get; internal set; }
		/// <summary>
		/// 累计语料数
		/// </summary>
		public int AccCorpusNumber { get; internal set; }
		/// <summary>
		/// 需要翻译的原稿文件名
		/// </summary>
		public List<string> WaitTransDraftFileNames { get; }
	}
	/// <summary>
	/// Flattened source/translation pairs across all drafts, rebuilt by
	/// updateTotalOrginDraftTransAnalyzeData; the reported pair count is OrginTransSentences.Count
	/// / 2.
	/// </summary>
	public sealed class TTotalOrginDraftTransAnalyzeData : TAnalyzeDataBase
	{
		internal TTotalOrginDraftTransAnalyzeData()
		{
			OrginTransSentences = new List<string>();
		}
		/// <summary>
		/// 原译句子对，双数是原句，单数是译句
		/// </summary>
		public List<string> OrginTransSentences { get; }
	}
	/// <summary>
	/// Restoration result for one source draft paired with its final draft. TransSentencePairList
	/// alternates source and translation entries and must have an even length, because the worker
	/// reads index i+1 for each even i. The per-draft report file name is derived from
	/// FinalDraftFileName.
	/// </summary>
	public sealed class TOrginDraftTransAnalyzeData : TAnalyzeDataBase
	{
		internal TOrginDraftTransAnalyzeData()
		{
			FileName = string.Empty;
			FinalDraftFileName = string.Empty;
			SentenceNumber = 0;
			TransSentenceNumber = 0;
			TransSentencePairList = new List<string>();
			NoTransSentenceList = new List<string>();
		}
		/// <summary>
		/// 原稿文件名
		/// </summary>
		public string FileName { get; internal set; }
		/// <summary>
		/// 终稿文件名
		/// </summary>
		public string FinalDraftFileName { get; internal set; }
		/// <summary>
		/// 句子数
		/// </summary>
		public int SentenceNumber { get; internal set; }
		/// <summary>
		/// 翻译句子数
		/// </summary>
		public int TransSentenceNumber { get; internal set; }
		/// <summary>
		/// 原稿句子，翻译句子对
		/// </summary>
		public List<string> TransSentencePairList { get; }
		/// <summary>
		/// 没有被翻译的句子
		/// </summary>
		public List<string> NoTransSentenceList { get; }
	}
	/// <summary>
	/// 分析结果数据
	/// </summary>
	public class TAnalyzeData
	{
		/// <summary>
		/// Only the two lists are created here. TransSentenceAnalyzeData and
		/// TotalOrginDraftTransAnalyzeData stay null until the worker's setters run, and the report
		/// writers skip their sections while they are null.
		/// </summary>
		internal TAnalyzeData()
		{
			OrginDraftAnalyzeDataList = new List<TOrginDraftAnalyzeData>();
			OrginDraftTransAnalyzeDataList = new List<TOrginDraftTransAnalyzeData>();
		}
		/// <summary>
		/// 每篇原稿的分析结果，每发现一篇会自动添加一个
		/// </summary>
		public List<TOrginDraftAnalyzeData> OrginDraftAnalyzeDataList { get; internal set; }
		/// <summary>
		/// 待翻译句子总结果
		/// </summary>
		public TTransSentenceAnalyzeData TransSentenceAnalyzeData { get; internal set; }
		/// <summary>
		/// 翻译完成的…原句-译句(用于制作词库数据)总结果
		/// </summary>
		public TTotalOrginDraftTransAnalyzeData TotalOrginDraftTransAnalyzeData { get; internal set; }
		/// <summary>
		/// 翻译完成的…单篇原句-译句(用于制作词库数据)总结果
		/// </summary>
		public List<TOrginDraftTransAnalyzeData> OrginDraftTransAnalyzeDataList { get; internal set; }
	}
	/// <summary>
	/// Per-file pending-translation counts handed to setTransSentenceAnalyzeData, which copies them
	/// onto the TOrginDraftAnalyzeData with the same FileName.
	/// </summary>
	internal sealed class TTransSentenceAnalyzeOrginData
	{
		public string FileName { get; internal set; }
		/// <summary>
		/// 待翻译句子数
		/// </summary>
		public int WaitTransSentenceNumber { get; internal set; }
		/// <summary>
		/// 待翻译句字数累计
		/// </summary>
		public int WaitTransSentenceWordNumber { get; internal set; }
		internal TTransSentenceAnalyzeOrginData()
		{
			FileName = string.Empty;
			WaitTransSentenceNumber = 0;
			WaitTransSentenceWordNumber = 0;
		}
	}
	/// <summary>
	/// 分析结果线程处理类
	/// </summary>
	public class TAnalyzeWorker
	{
		//分析结果数据
		private TAnalyzeData FAnalyzeData = new TAnalyzeData();
		/// <summary>
		/// Guards FAnalyzeData in every member below. SpinLock is a mutable struct, so it is kept
		/// as a plain field and used in place, since a copy would carry its own separate lock
		/// state. It is not reentrant, so code running under it must not call another locking
		/// member of this worker.
		/// </summary>
		private System.Threading.SpinLock FLock = new System.Threading.SpinLock();
		/// <summary>
		/// 制作密级分析文件名
		/// </summary>
		/// <param name="aFdFileName"></param>
		/// <param name="aOption"></param>
		/// <returns></returns>
		private string makeOdfdaSaveFileName(string aFdFileName, TOption aOption)
		{
			// Builds the per-draft restoration report name from the final draft's parsed name. The
			// directory is replaced by the analyze_save_dir option when that is set, the extension
			// is forced to txt and the type is set to odfda.
			draft_preprocess.src.business.draft.document.TDraftFileNameUtils.TDraftFileName nameInfo =
				draft_preprocess.src.business.draft.document.TDraftFileNameUtils.parse(aFdFileName, src.business.draft.document.TDraftFileNameUtils.TParseMode.All);
			//获取设置的路径
			string saveDir = aOption.asString("analyze_save_dir", "");
			if (!string.IsNullOrEmpty(saveDir))
			{
				nameInfo.Directory = saveDir;
			}
			nameInfo.Ext = "txt";
			nameInfo.Type = "odfda";
			return draft_preprocess.src.business.draft.document.TDraftFileNameUtils.make(nameInfo);
		}
		/// <summary>
		/// 添加原稿分析结果记录
		/// </summary>
		/// <param name="aData"></param>
		internal void addOrginDraftAnalyzeDataList(TOrginDraftAnalyzeData aData)
		{
			// lockTaken is passed by ref so the finally block releases the lock only if Enter
			// really acquired it, even when an exception interrupts Enter; every locked member
			// below uses this pattern.
			var lockTaken = false;
			try
			{
				FLock.Enter(ref lockTaken);
				// Entries keep call order, and the saved report numbers drafts in that order.
				FAnalyzeData.OrginDraftAnalyzeDataList.Add(aData);
			}
			finally
			{
				if (lockTaken) FLock.Exit();
			}
		}
		/// <summary>
		/// 设置待翻译句子统计数据
		/// </summary>
		/// <param name="aData"></param>
		/// <param name="aOrginDatas"></param>
		internal void setTransSentenceAnalyzeData(TTransSentenceAnalyzeData aData, List<TTransSentenceAnalyzeOrginData> aOrginDatas)
		{
			var lockTaken = false;
			try
			{
				FLock.Enter(ref lockTaken);
				// The caller's object is stored as is, so the totals below accumulate onto its
				// existing values.
				FAnalyzeData.TransSentenceAnalyzeData = aData;
				foreach (var mItem in aOrginDatas)
				{
					// Matching is by file name, ignoring case, and the first match wins. A counts
					// record with no matching draft is skipped and adds nothing to any total.
					var findItem = FAnalyzeData.OrginDraftAnalyzeDataList.Find(aFindItem => string.Equals(aFindItem.FileName, mItem.FileName, StringComparison.OrdinalIgnoreCase));
					if (findItem != null)
					{
						findItem.WaitTransSentenceNumber = mItem.WaitTransSentenceNumber;
						findItem.WaitTransSentenceWordNumber = mItem.WaitTransSentenceWordNumber;
						// -1 is sticky: once a total or an incoming value is -1, the total becomes
						// -1 and stays there for all later drafts. E.g. term counts 3 then 5 give
						// 8, while 3, then -1, then 5 give -1.
						if (FAnalyzeData.TransSentenceAnalyzeData.AccAllSentenceWordNumber == -1 || findItem.AllSentenceWordNumber == -1)
						{
							FAnalyzeData.TransSentenceAnalyzeData.AccAllSentenceWordNumber = -1;
						}
						else
						{
							FAnalyzeData.TransSentenceAnalyzeData.AccAllSentenceWordNumber += findItem.AllSentenceWordNumber;
						}
						if (FAnalyzeData.TransSentenceAnalyzeData.AccWaitTransSentenceWordNumber == -1 || mItem.WaitTransSentenceWordNumber == -1)
						{
							FAnalyzeData.TransSentenceAnalyzeData.AccWaitTransSentenceWordNumber = -1;
						}
						else
						{
							FAnalyzeData.TransSentenceAnalyzeData.AccWaitTransSentenceWordNumber += mItem.WaitTransSentenceWordNumber;
						}
						if (FAnalyzeData.TransSentenceAnalyzeData.AccTeamNumber == -1 || findItem.TermNumber == -1)
						{
							FAnalyzeData.TransSentenceAnalyzeData.AccTeamNumber = -1;
						}
						else
						{
							FAnalyzeData.TransSentenceAnalyzeData.AccTeamNumber += findItem.TermNumber;
						}
						if (FAnalyzeData.TransSentenceAnalyzeData.AccCorpusNumber == -1 || findItem.CorpusNumber == -1)
						{
							FAnalyzeData.TransSentenceAnalyzeData.AccCorpusNumber = -1;
						}
						else
						{
							FAnalyzeData.TransSentenceAnalyzeData.AccCorpusNumber += findItem.CorpusNumber;
						}
					}
				}
			}
			finally
			{
				if (lockTaken) FLock.Exit();
			}
		}
		internal void setTotalOrginDraftTransAnalyzeData(TTotalOrginDraftTransAnalyzeData aData)
		{
			var lockTaken = false;
			try
			{
				FLock.Enter(ref lockTaken);
				FAnalyzeData.TotalOrginDraftTransAnalyzeData = aData;
			}
			finally
			{
				if (lockTaken) FLock.Exit();
			}
		}
		/// <summary>
		/// 添加单篇原稿还原统计数据
		/// </summary>
		/// <param name="aData"></param>
		internal void addOrginDraftTransAnalyzeDataList(TOrginDraftTransAnalyzeData aData)
		{
			var lockTaken = false;
			try
			{
				FLock.Enter(ref lockTaken);
				FAnalyzeData.OrginDraftTransAnalyzeDataList.Add(aData);
			}
			finally
			{
				if (lockTaken) FLock.Exit();
			}
		}
		internal void updateTotalOrginDraftTransAnalyzeData()
		{
			var lockTaken = false;
			try
			{
				FLock.Enter(ref lockTaken);
				// Does nothing until setTotalOrginDraftTransAnalyzeData has supplied a target.
				if (FAnalyzeData.TotalOrginDraftTransAnalyzeData == null) return;
				// Clearing first makes the rebuild repeatable: calling it again after more drafts
				// are added yields the full list without doubled pairs.
				FAnalyzeData.TotalOrginDraftTransAnalyzeData.OrginTransSentences.Clear();
				// Tracks source sentences already taken. Comparison is exact and case-sensitive,
				// and the first translation seen for a source sentence, in draft order, is the one
				// kept. E.g. drafts [s1,t1,s2,t2] and [s1,t9] yield [s1,t1,s2,t2].
				var tempKeys = new HashSet<string>();
				foreach (var item in FAnalyzeData.OrginDraftTransAnalyzeDataList)
				{
					// Visits even indexes only, reading the source sentence at i and its
					// translation at i+1.
					for (int i = 0, n=item.TransSentencePairList.Count; i < n; i+=2)
					{
						//因为tt是好几部字典共用的，为了避免重复，要去掉重复的
						string findKey = item.TransSentencePairList[i];
						if (!tempKeys.Contains(findKey))
						{
							//等于没有重复的
							FAnalyzeData.TotalOrginDraftTransAnalyzeData.OrginTransSentences.Add(findKey);
							FAnalyzeData.TotalOrginDraftTransAnalyzeData.OrginTransSentences.Add(item.TransSentencePairList[i + 1]);
							tempKeys.Add(findKey);
						}
					}
				}
			}
			finally
			{
				if (lockTaken) FLock.Exit();
			}
		}
		/// <summary>
		/// 制作保存文件名
		/// </summary>
		/// <param name="aFileName"></param>
		/// <param name="aWtdFlag"></param>
		/// <param name="aOption"></param>
		/// <param name="aOdFileNames"></param>
		/// <returns></returns>
		internal string makeSaveFileName(string aFileName, bool aWtdFlag, TOption aOption, List<string> aOdFileNames)
		{
			// Builds the summary report path from aFileName. The directory is chosen in this
			// order: the analyze_save_dir option, then the directory already in aFileName, then
			// the wtd_save_dir option, then the directory of the first entry in aOdFileNames.
			// aOdFileNames may be empty but must not be null.
			src.business.draft.document.TDraftFileNameUtils.TDraftFileName nameInfo = 
												src.business.draft.document.TDraftFileNameUtils.parse(aFileName, src.business.draft.document.TDraftFileNameUtils.TParseMode.All);
			src.business.draft.document.TDraftFileNameUtils.TDraftFileName odNameInfo = null;
			// Only the first final-draft name is consulted, as a fallback for the directory and
			// the base name.
			if (aOdFileNames.Count > 0)
			{
				odNameInfo =  src.business.draft.document.TDraftFileNameUtils.parse(aOdFileNames[0], src.business.draft.document.TDraftFileNameUtils.TParseMode.All);
			}
			//获取设置的路径
			string saveDir = aOption.asString("analyze_save_dir", "");
			if (string.IsNullOrEmpty(saveDir))
			{
				//如果给定文件名没有路径信息
				//没有设置分析文件保存路径
				//则默认会保存到终稿Wtd路径下
				if (string.IsNullOrEmpty(nameInfo.Directory))
				{
					nameInfo.Directory = aOption.asString("wtd_save_dir", "");
				}
				//如果设置了终稿还有用有补全路径
				if (string.IsNullOrEmpty(nameInfo.Directory) && odNameInfo != null)
				{
					nameInfo.Directory = odNameInfo.Directory;
				}
			}
			else
			{
				nameInfo.Directory = saveDir;
			}
			//设置扩展名
			nameInfo.Ext = "txt";
			//添加类型前缀
			if (aWtdFlag)
			{
				nameInfo.Type = "wtda";
			}
			else
			{
				nameInfo.Type = "fda";
			}
			//设置名称
			if (string.IsNullOrEmpty(nameInfo.BaseName))
			{
				//如果终稿有名称，则使用终稿名称
				//如果没有，才使用默认的名称
				if (odNameInfo != null)
				{
					nameInfo.BaseName = odNameInfo.BaseName;
				}
				else
				{
					nameInfo.BaseName = "分析";
				}
			}
			return src.business.draft.document.TDraftFileNameUtils.make(nameInfo);
		}
		/// <summary>
		/// 保存到文件
		/// </summary>
		/// <param name="aFileName"></param>
		internal void saveToFile(string aFileName)
		{
			var lockTaken = false;
			try
			{
				FLock.Enter(ref lockTaken);
				// The whole report is built and written while the lock is held, so no result can
				// be added midway. Sections come in a fixed order: pending-translation summary,
				// per-draft extraction, restoration total, per-draft restoration. Each section is
				// left out when its data is null or empty.
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				if (FAnalyzeData.TransSentenceAnalyzeData != null)
				{
					sb.Append("---- 待译句统计 ---------------------------------------------------------------").AppendLine();
					sb.Append("  总句数：").Append(FAnalyzeData.TransSentenceAnalyzeData.AccSentenceNumber).AppendLine();
					sb.Append("  去重句子数：").Append(FAnalyzeData.TransSentenceAnalyzeData.SentenceNumber).AppendLine();
					sb.Append("  累计字(词)数：").Append(FAnalyzeData.TransSentenceAnalyzeData.AccAllSentenceWordNumber).AppendLine();
					sb.Append("  累计待翻译句字(词)数：").Append(FAnalyzeData.TransSentenceAnalyzeData.AccWaitTransSentenceWordNumber).AppendLine();
					sb.Append("  累计术语数：").Append(FAnalyzeData.TransSentenceAnalyzeData.AccTeamNumber).AppendLine();
					sb.Append("  累计语料数：").Append(FAnalyzeData.TransSentenceAnalyzeData.AccCorpusNumber).AppendLine();
					if (FAnalyzeData.TransSentenceAnalyzeData.Error)
					{
						sb.Append("  发生了错误：").Append(FAnalyzeData.TransSentenceAnalyzeData.ErrorMessage).AppendLine();
					}
					sb.AppendLine();
					if(FAnalyzeData.TransSentenceAnalyzeData.WaitTransDraftFileNames.Count > 0)
					{
						sb.Append("  待译稿：").AppendLine();
						for(int i = 0; i < FAnalyzeData.TransSentenceAnalyzeData.WaitTransDraftFileNames.Count;i++)
						{
							sb.Append("    ").Append(i+1).Append(": ").Append(FAnalyzeData.TransSentenceAnalyzeData.WaitTransDraftFileNames[i]).AppendLine();
						}
						sb.AppendLine();
					}
				}
				if (FAnalyzeData.OrginDraftAnalyzeDataList.Count > 0)
				{
					sb.Append("---- 原稿提取统计 -------------------------------------------------------------").AppendLine();
					sb.AppendLine();
					for (int i = 0; i < FAnalyzeData.OrginDraftAnalyzeDataList.Count; i++)
					{
						var item = FAnalyzeData.OrginDraftAnalyzeDataList[i];
						sb.Append(i + 1).Append(": 原稿: ").Append(item.FileName).AppendLine();
						sb.Append("  句子数：").Append(item.SentenceNumber).AppendLine();
						sb.Append("  重复句子数：").Append(item.RepeatSentenceNumber).AppendLine();
						sb.Append("  待翻译句子数：").Append(item.WaitTransSentenceNumber).AppendLine();
						sb.Append("  稿件总字数：").Append(item.AllSentenceWordNumber).AppendLine();
						sb.Append("  重复句字数累计：").Append(item.RepeatSentenceWordNumber).AppendLine();
						sb.Append("  待翻译句字数累计：").Append(item.WaitTransSentenceWordNumber).AppendLine();
						sb.Append("  术语数：").Append(item.TermNumber).AppendLine();
						sb.Append("  语料数：").Append(item.CorpusNumber).AppendLine();
						sb.Append("  语料100%匹配率个数：").Append(item.CorpusMatch100Number).AppendLine();
						sb.Append("  语料80%(含)-100%(不含)匹配率个数：").Append(item.CorpusMatch80Number).AppendLine();
						sb.Append("  语料70%(含)-80%(不含)匹配率个数：").Append(item.CorpusMatch70Number).AppendLine();
						sb.Append("  语料0%(含)-70%(不含)匹配率个数：").Append(item.CorpusMatch0Number).AppendLine();
						sb.Append("  语料不确定匹配率个数：").Append(item.CorpusMatchUnknownNumber).AppendLine();
						if (item.Error)
						{
							sb.Append("  发生了错误：").Append(item.ErrorMessage).AppendLine();
						}
						sb.AppendLine();
					}
				}
				//原稿还原结果合计
				if (FAnalyzeData.TotalOrginDraftTransAnalyzeData != null)
				{
					sb.Append("---- 原稿还原合计统计 -----------------------------------------------------------------").AppendLine();
					// Entries alternate source and translation, so the pair count is half the list
					// length; e.g. 6 entries print 3.
					sb.Append("  总原句译句数：").Append(FAnalyzeData.TotalOrginDraftTransAnalyzeData.OrginTransSentences.Count / 2).AppendLine();
					if (FAnalyzeData.TotalOrginDraftTransAnalyzeData.Error)
					{
						sb.Append("  发生了错误：").Append(FAnalyzeData.TotalOrginDraftTransAnalyzeData.ErrorMessage).AppendLine();
					}
					sb.AppendLine();
				}
				//原稿还原结果
				if (FAnalyzeData.OrginDraftTransAnalyzeDataList.Count > 0)
				{
					sb.Append("---- 原稿还原统计 -------------------------------------------------------------").AppendLine();
					sb.AppendLine();
					for (int i = 0; i < FAnalyzeData.OrginDraftTransAnalyzeDataList.Count; i++)
					{
						var item = FAnalyzeData.OrginDraftTransAnalyzeDataList[i];
						sb.Append(i + 1).Append(": 原稿: ").Append(item.FileName).AppendLine();
						sb.Append("  终稿: ").Append(item.FinalDraftFileName).AppendLine();
						sb.Append("  句子数：").Append(item.SentenceNumber).AppendLine();
						sb.Append("  翻译句子数：").Append(item.TransSentenceNumber).AppendLine();
						if (item.Error)
						{
							sb.Append("  发生了错误：").Append(item.ErrorMessage).AppendLine();
						}
						sb.AppendLine();
					}
				}
				// The target directory is created first so that WriteAllText does not fail on a
				// missing folder.
				var path = System.IO.Path.GetDirectoryName(aFileName);
				if (!System.IO.Directory.Exists(path))
				{
					System.IO.Directory.CreateDirectory(path);
				}
				// Encoding.UTF8 writes a byte order mark at the start of the file.
				System.IO.File.WriteAllText(aFileName, sb.ToString(), System.Text.Encoding.UTF8);
				//保存原稿还原合计结果到文件，方便查看
				if (FAnalyzeData.TotalOrginDraftTransAnalyzeData != null)
				{
					// The pair listing goes next to the report, with .trans inserted before the
					// extension; e.g. D:\out\a.txt gives D:\out\a.trans.txt.
					var tempFileName_noExt = System.IO.Path.GetFileNameWithoutExtension(aFileName);
					var fileExt = System.IO.Path.GetExtension(aFileName);
					var savePatFileName = System.IO.Path.Combine(path, tempFileName_noExt + ".trans" + fileExt);
					// The builder is reused, so it is cleared of the report text that was just
					// written.
					sb.Clear();
					for (int i = 0, n = FAnalyzeData.TotalOrginDraftTransAnalyzeData.OrginTransSentences.Count; i < n; i += 2)
					{
						sb.Append("> 原句 ------").AppendLine();
						sb.Append(FAnalyzeData.TotalOrginDraftTransAnalyzeData.OrginTransSentences[i]).AppendLine();
						sb.Append("> 译句 ------").AppendLine();
						sb.Append(FAnalyzeData.TotalOrginDraftTransAnalyzeData.OrginTransSentences[i + 1]).AppendLine();
						sb.Append("> ===========").AppendLine().AppendLine();
					}
					System.IO.File.WriteAllText(savePatFileName, sb.ToString(), System.Text.Encoding.UTF8);
				}
			}
			finally
			{
				if (lockTaken) FLock.Exit();
			}
		}
		/// <summary>
		/// 保存所有稿件原稿还原统计数据到文件
		/// </summary>
		/// <param name="aOption"></param>
		internal void saveAllOrginDraftTransAnalyzeToFile(TOption aOption)
		{
			var lockTaken = false;
			try
			{
				FLock.Enter(ref lockTaken);
				// Writes one file per restored draft. The builder is cleared at the start of each
				// pass so the reports do not run together.
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				foreach (var item in FAnalyzeData.OrginDraftTransAnalyzeDataList)
				{
					sb.Clear();
					sb.Append("---- 原稿还原统计 -------------------------------------------------------------").AppendLine();
					sb.AppendLine();
					sb.Append("原稿: ").Append(item.FileName).AppendLine();
					sb.Append("终稿: ").Append(item.FinalDraftFileName).AppendLine();
					sb.Append("句子数：").Append(item.SentenceNumber).AppendLine();
					sb.Append("翻译句子数：").Append(item.TransSentenceNumber).AppendLine();
					if (item.Error)
					{
						sb.Append("发生了错误：").Append(item.ErrorMessage).AppendLine();
					}
					sb.AppendLine();
					//没有被翻译的原句
					if (item.NoTransSentenceList.Count > 0)
					{
						sb.Append("没有被翻译的句子：").AppendLine();
						for (int i = 0; i < item.NoTransSentenceList.Count; i++)
						{
							sb.Append(i + 1).Append(" : ").Append(item.NoTransSentenceList[i]).AppendLine();
						}
						sb.AppendLine();
					}
					// The name comes from the final draft's name, so records that share a final
					// draft name write to the same path, and the later one replaces the earlier.
					string odfdaSaveFileName = makeOdfdaSaveFileName(item.FinalDraftFileName, aOption);
					if (!string.IsNullOrEmpty(odfdaSaveFileName))
					{
						var path = System.IO.Path.GetDirectoryName(odfdaSaveFileName);
						if (!System.IO.Directory.Exists(path))
						{
							System.IO.Directory.CreateDirectory(path);
						}
						System.IO.File.WriteAllText(odfdaSaveFileName, sb.ToString(), System.Text.Encoding.UTF8);
					}
				}
			}
			finally
			{
				if (lockTaken) FLock.Exit();
			}
		}
		
		/// <summary>
		/// 加锁访问
		/// </summary>
		/// <param name="aFunc"></param>
		public void lockVisit(Action<TAnalyzeData> aFunc)
		{
			// Runs aFunc on the live result object under the lock; it is the only member of this
			// worker open to code outside the assembly. The callback must not call other locking
			// members of the worker, because the SpinLock is not reentrant. References to the
			// lists that it keeps are unguarded once it returns.
			var lockTaken = false;
			try
			{
				FLock.Enter(ref lockTaken);
				aFunc(FAnalyzeData);
			}
			finally
			{
				if (lockTaken) FLock.Exit();
			}
		}
	}
	#endregion
}
