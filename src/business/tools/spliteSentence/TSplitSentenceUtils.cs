/*
 * Splits text into sentence records using per-language configuration. innerSplitSentence builds
 * one regex from line-break characters plus the configured delimiters and cuts the text after each
 * match. It marks pieces that end in an abbreviation, title or ignored word, or that are followed
 * by a configured symbol, to be joined with the next piece. Each marked run is then joined into
 * one record whose Start and Length index into the input. Configuration comes from a directory
 * that defaults under the application base directory; setSpliteCommonDir can replace it before
 * getConfig is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text;
using System.IO;

namespace valdavia.draft_preprocess.business.tools.spliteSentence
{
	/// <summary>
	/// Start and Length locate Text in the string that was split; IsMergeNext and IsNewline are
	/// working flags set during splitting.
	/// </summary>
	public class TSplitRecord : ISplitRecord
	{
		public int Start { get; set; }
		public int Length { get; set; }
		public string Text { get; set; }
		public bool IsMergeNext { get; set; }
		public bool IsNewline { get; set; } //是否是换行符记录
		public override string ToString()
		{
			return Text;
		}
	}
	
	public static class TSplitSentenceUtils
	{
		private static string FConfigDir;
		
		static TSplitSentenceUtils()
		{
			// The default configuration directory is Data/SpliteCommon under the application base
			// directory.
			FConfigDir = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data", "SpliteCommon");
		}
		
		/// <summary>
		/// 判断下一个是否是缩写
		/// </summary>
		/// <param name="start"></param>
		/// <param name="source"></param>
		/// <returns></returns>
		private static bool NextIsNotAbbreviation(int start, string source)
		{
			// Scans forward from start, one recursive call per skipped character, past spaces,
			// quotes and similar characters. An uppercase letter returns true. A lowercase letter,
			// a digit, one of , ; ! ?, or reaching the end returns false. E.g. after "etc."
			// followed by "  the", it returns false, so the piece is merged.
			if (start + 1 <= source.Length)
			{
				string next = source.Substring(start, 1);
				if(Regex.IsMatch(next, "[A-Z]"))
				{
					return true;
				}
				else if (Regex.IsMatch(next,"[A-Z]|\\d+|[a-z]|,|;|!|\\?"))
				{
					return false;
				}
				else
				{
					return NextIsNotAbbreviation(start + 1, source);
				}
			}
			return false;
		}
		
		
		/// <summary>
		/// 判断接下来是否是特殊符号（如括号，双引号，书名号，单引号）
		/// </summary>
		/// <param name="start"></param>
		/// <param name="source"></param>
		/// <param name="nextSymbo"></param>
		/// <returns></returns>
		private static bool NextIsEspecialSymbo(int start, string source,string nextSymbo)
		{
			// Compares a single character, so only one-character symbols can ever match.
			if (start + 1 <= source.Length && source.Substring(start, 1) == nextSymbo)
			{
				return true;
			}
			return false;
		}				
		
		/// <summary>
		/// 分隔句子核心方法
		/// </summary>
		/// <param name="aConfig"></param>
		/// <param name="aText"></param>
		/// <returns></returns>
		private static IList<ISplitRecord> innerSplitSentence(TSplitSentenceConfig aConfig, string aText)
		{
			StringBuilder sb = new StringBuilder(256);
			
			//添加换行符
			sb.Append("\r\n|\r|\n|\f|\v|\t");
			
			List<string> signals = aConfig.SplitDelimitedText;
			if (signals.Count > 0)
			{
				sb.Append("|");//添加分隔符
				// Unless the config is double-word, delimiters count only when followed by one or
				// more spaces. E.g. delimiters "." and "?" give \r\n|\r|\n|\f|\v|\t|((\.|\?)( )+),
				// so "3.5" is not split but "end. Next" is.
				if (!aConfig.isDoubleWord())
				{
					sb.Append("((");
				}
				for (int i = 0; i < signals.Count; i++)
				{
					string signal = signals[i];
					// Only a leading ? or . is escaped; every other delimiter is used as regex
					// text. An invalid one makes Regex throw, and the catch below turns that into
					// a single unsplit record.
					if (signal.StartsWith("?") || signal.StartsWith("."))
					{
						signal = "\\" + signal;
					}
					sb.Append(signal);
					if (i != signals.Count - 1)
					{
						sb.Append("|");
					}
				}
				if (!aConfig.isDoubleWord())
				{
					sb.Append(")( )+)");
				}
			}
			try
			{
				MatchCollection matchs = Regex.Matches(aText,sb.ToString(),RegexOptions.Multiline);
				List<TSplitRecord> results = new List<TSplitRecord>();
				// With no match, the whole text becomes one record.
				if (matchs.Count == 0)
				{
					results.Add(new TSplitRecord(){Start = 0,Length = aText.Length,Text = aText});
				}
				else
				{
					for(int i = 0; i < matchs.Count; i++)
					{
						int preMatchStart = 0;
						int preMatchLength = 0;
						int preMatchEndIndex = 0;
						if (i > 0)
						{
							preMatchStart = matchs[i - 1].Index;
							preMatchLength = matchs[i - 1].Length;
							preMatchEndIndex = matchs[i - 1].Index + matchs[i - 1].Length;
						}
						
						// Each piece runs from the end of the previous match through the end of
						// the current one, so the delimiter and its trailing spaces stay with the
						// sentence.
						int length = matchs[i].Index + matchs[i].Length - preMatchStart - preMatchLength;
						
						string text = aText.Substring(preMatchEndIndex,length);
						// A piece that is only whitespace, or that ends at a delimiter rather than
						// a line break, stays whole; a blank piece is flagged IsNewline. Otherwise
						// the line break is cut off into its own record. E.g. "Hi.\nYo" with no
						// space after the dot: the \n match gives "Hi." and "\n", and "Yo" is
						// later added as the tail.
						if (string.IsNullOrWhiteSpace(text) || !Regex.IsMatch(matchs[i].Value,"\r\n|\r|\n|\f|\v|\t"))
						{
							results.Add(new TSplitRecord(){Start = preMatchEndIndex,Length = length,Text = text,IsNewline = string.IsNullOrWhiteSpace(text)});
						}
						else
						{
							int newLineLength = 0;
							if (matchs[i].Value.EndsWith("\r\n"))
							{
								newLineLength = 2;
							}
							else if (Regex.IsMatch(matchs[i].Value,"\r|\n|\f|\v|\t"))
							{
								newLineLength = 1;
							}
							length -= newLineLength;
							text = text.Substring(0,length);//移除换行和空格
							// The text part is also flagged IsNewline, which keeps it out of the
							// merge checks, so a piece ending at a line break never joins the next
							// line.
							results.Add(new TSplitRecord(){Start = preMatchEndIndex,Length = length,Text = text,IsNewline = true});
							results.Add(new TSplitRecord(){Start = preMatchEndIndex + length,Length = newLineLength,Text = aText.Substring(preMatchEndIndex + length,newLineLength),IsNewline = true});
						}
					}
					// Any text after the last match becomes a final record with no flags set.
					int lastMatchEndIndex = results[results.Count - 1].Start + results[results.Count - 1].Length;
					if (lastMatchEndIndex != aText.Length)
					{
						//拆分最后一个匹配结果（不要换行和空格的部分）
						string lastText = aText.Substring(lastMatchEndIndex,aText.Length - lastMatchEndIndex);
						results.Add(new TSplitRecord(){Start = lastMatchEndIndex,Length = aText.Length - lastMatchEndIndex,Text = lastText});
					}
				}
				
				//缩略词句子并回
				for (int i = 0; i < results.Count; i++)
				{
					var r = results[i];
					// Line-break records and records already marked are skipped. The checks run in
					// order and stop at the first hit: the trimmed text is a Regular entry plus a
					// dot; the text fully matches a title pattern; the last word is an ignored
					// symbol or abbreviation shape with no capital following; or the next
					// character is a configured symbol.
					if (!r.IsMergeNext && !r.IsNewline)
					{
						bool merge = false;
						if (!merge)
						{
							//正则
							foreach(var item in aConfig.Regular)
							{
								string findRow = "^"+ item.Value +"\\.";
								// Replace removes the anchored match, so an empty remainder means
								// the trimmed text is exactly that entry followed by a dot.
								if (string.IsNullOrEmpty(Regex.Replace(r.Text.Trim(),findRow, "")))
								{
									merge = true;
									break;
								}
							}
						}
						if (!merge)
						{
							//职位
							foreach(var item in aConfig.TtileOpinion)
							{
								if (string.IsNullOrEmpty(Regex.Replace(r.Text.Trim(),item,"")))
								{
									merge = true;
									break;
								}
							}
						}
						if (!merge)
						{
							//忽略
							string lastSymbo = r.Text.Split(new char[]{' '},StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
							lastSymbo = lastSymbo ?? "";
							// IgnoreSymbo entries are compared with a leading space and ignoring
							// case, so an entry " etc." matches the last word "Etc.".
							if (aConfig.IgnoreSymbo.Contains(" " + lastSymbo,new TStringEqualityComparer()))
							{
								if (!NextIsNotAbbreviation(r.Length + r.Start, aText))
								{
									merge = true;
								}
							}
							else
							{
								// Matches a single letter and dot such as "A.", dotted initials
								// such as "U.S.", and a capital followed only by the listed
								// consonants and a dot, such as "Mr." or "Dr.".
								string abbreviationRegular = "^([A-Za-z]\\.)$|^([A-Za-z]\\.([A-Za-z]\\.)+)$|^([A-Z][bcdfghj-np-tvxz]+\\.)$";
								if(Regex.IsMatch(lastSymbo,abbreviationRegular)
						   		&& !NextIsNotAbbreviation(r.Length + r.Start, aText))
								{
									merge = true;
								}
							}
						}
						if (!merge)
						{
							//如果是这种.”.’.[”.[’.)”.)’结构的，要合并
							foreach(var es in aConfig.EspecialSymbo)
							{
								if (NextIsEspecialSymbo(r.Length + r.Start, aText, es))
								{
									merge = true;
									break;
								}
							}
						}
						r.IsMergeNext = merge;
					}
				}
				
				// Joining pass: records are accumulated while IsMergeNext is set, and a run closes
				// at the first unmarked record; the last record always closes it. Text is cut
				// again from aText. E.g. "Mr. " (marked) and "Smith left. " become one record with
				// Start 0 and Length 16.
				List<ISplitRecord> result = new List<ISplitRecord>();
				TSplitRecord lastRecord = new TSplitRecord();
				int lastStart = 0;
				int lastLength = 0;
				bool startFlag= true;
				for (int i = 0; i < results.Count; i++)
				{
					if(startFlag)
					{
						lastStart = results[i].Start;
					}
					lastLength = lastLength + results[i].Length;
					if (!results[i].IsMergeNext || i == results.Count - 1)
					{
						lastRecord.Start = lastStart;
						lastRecord.Length = lastLength;
						lastRecord.Text = aText.Substring(lastRecord.Start,lastRecord.Length);
						result.Add(lastRecord);
						lastRecord = new TSplitRecord();
						lastStart = 0;
						lastLength = 0;
						startFlag = true;
					}
					else
					{
						startFlag = false;
					}
				}
				return result;
				
			}
			catch (Exception)
			{
				// Any exception falls back to the whole text as one record.
				return new List<ISplitRecord>(){new TSplitRecord(){Start = 0,Length = aText.Length,Text = aText}};
			}
		}
		
		/// <summary>
		/// 设置分句通用配置目录
		/// </summary>
		/// <param name="aDir"></param>
		public static void setSpliteCommonDir(string aDir)
		{
			// A null or empty value makes getConfig throw.
			FConfigDir = aDir;
		}
		
		/// <summary>
		/// 获取配置数据
		/// </summary>
		/// <param name="aLangID"></param>
		/// <returns></returns>
		public static TSplitSentenceConfig getConfig(int aLangID)
		{
			if (string.IsNullOrEmpty(FConfigDir))
			{
				throw new ApplicationException("分句配置数据目录未设置！");
			}
			return TSplitConfigUtils.getConfig(FConfigDir, aLangID);
		}
		
		/// <summary>
		/// 文本分句
		/// </summary>
		/// <param name="aConfig"></param>
		/// <param name="aText"></param>
		/// <returns></returns>
		public static IList<ISplitRecord> splitSentence(TSplitSentenceConfig aConfig, string aText)
		{
			return innerSplitSentence(aConfig, aText);
		}
		
		/// <summary>
		/// 文本分句
		/// 返回分句后的字符串列表
		/// </summary>
		/// <param name="aConfig"></param>
		/// <param name="aText"></param>
		/// <returns></returns>
		public static List<string> splitSentenceList(TSplitSentenceConfig aConfig, string aText)
		{
			// Drops whitespace-only records, such as line-break records.
			return innerSplitSentence(aConfig, aText).Where(r => !string.IsNullOrWhiteSpace(r.Text)).Select(r => r.Text).ToList();
		}
		
		/// <summary>
		/// 句子是否以分隔符结束
		/// </summary>
		/// <param name="aConfig"></param>
		/// <param name="aText"></param>
		/// <returns></returns>
		public static bool endWithSign(TSplitSentenceConfig aConfig, string aText)
		{
			// The text is trimmed and lower-cased first, so SpecialList entries must be lower-case
			// to match. Returns false for empty text, for a SpecialList entry, or when no
			// delimiters are configured. Otherwise the last character is looked up in SignList;
			// e.g. "Hello." is true when SignList contains ".".
			aText = aText.Trim().ToLower();
			if (aText.Length < 1)
			{
				return false;
			}
			if (aConfig.SpecialList.FindIndex(c => c == aText) != -1)
			{
				return false;
			}
			if (aConfig.SplitDelimitedText.Count > 0)
			{
				string last = aText.Substring(aText.Length - 1,1);
				return aConfig.SignList.Contains(last);
			}
			return false;
		}
	}
	
	internal class TStringEqualityComparer : IEqualityComparer<string>
	{
		public bool Equals(string x, string y)
		{
			// Strings are equal when identical or when equal after ToLower.
			return x == y || x.ToLower() == y.ToLower();
		}
		public int GetHashCode(string obj)
		{
			return obj.GetHashCode();
		}
	}
}
