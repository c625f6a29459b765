/*
 * Holds the sentence-splitting settings for one language. getConfig loads them from a UTF-8 JSON
 * file named after the language id in a given folder, and throws ApplicationException when that
 * file is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace valdavia.draft_preprocess.business.tools.spliteSentence
{
	public class TSplitSentenceConfig
	{
		public sealed class TRegular
		{
			public string Value { get; set; }
		}
		
		/// <summary>
		/// The lists start empty, so a property absent from the JSON stays an empty list rather
		/// than null.
		/// </summary>
		public List<string> SplitDelimitedText { get; set; } = new List<string>();
		public bool DoubleWord { get; set; }
		public List<TRegular> Regular { get; set; } = new List<TRegular>();
		public List<string> TtileOpinion { get; set; } = new List<string>(); //职位
		public List<string> IgnoreSymbo { get; set; } = new List<string>(); //忽略，以空格开头
		public List<string> EspecialSymbo { get; set; } = new List<string>();
		public List<string> SpecialList { get; set; } = new List<string>();
		public List<string> SignList { get; set; } = new List<string>();
		
		public bool isDoubleWord()
		{
			return DoubleWord;
		}
	}
	
	public static class TSplitConfigUtils
	{
		/// <summary>
		/// 读取 {aDir}/{aLangID}.json
		/// </summary>
		public static TSplitSentenceConfig getConfig(string aDir, int aLangID)
		{
			// A folder of "cfg" and a language id of 2052 give "cfg/2052.json".
			string mFileName = Path.Combine(aDir, aLangID + ".json");
			if (!File.Exists(mFileName))
			{
				throw new ApplicationException("分句配置数据文件不存在！(" + mFileName + ")");
			}
			return JsonConvert.DeserializeObject<TSplitSentenceConfig>(File.ReadAllText(mFileName, Encoding.UTF8));
		}
	}
}
