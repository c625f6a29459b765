/*
 * Converts JSON strings from COM callers into business types and back. An object becomes a
 * TOption, an array becomes a string list, and analysis data becomes indented JSON.
 */
using System.Collections.Generic;
using valdavia.draft_preprocess.business.draft;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace valdavia.draft_preprocess.com {
	static class TComLibraryUtils {
		public static TOption optionFromJson(string aJson) {
			// Null or empty input gives null rather than an empty TOption.
			if (string.IsNullOrEmpty(aJson)) {
				return null;
			}
			JObject mJson = JObject.Parse(aJson);
			TOption mTOption = new TOption();
			foreach (var mItem in mJson) {
				JTokenType mType = mItem.Value.Type;
				switch (mType) {
					case JTokenType.String:
					mTOption.Add(mItem.Key, (string)mItem.Value);
					break;
					// Integer values are cast to int, so a number outside the int range throws
					// during the conversion.
					case JTokenType.Integer:
					mTOption.Add(mItem.Key, (int)mItem.Value);
					break;
					case JTokenType.Boolean:
					mTOption.Add(mItem.Key, (bool)mItem.Value);
					break;
					case JTokenType.Null:
					mTOption.Add(mItem.Key, null);
					break;
					// Floats, arrays, nested objects and other token types throw
					// ApplicationException; for example, {"a":1.5} is rejected.
					default:
					throw new System.ApplicationException("Option 不支持除 string int boolean 以外类型");
				}
			}
			return mTOption;
		}

		public static List<string> stringListFromJson(string aJson) {
			// The input must be a JSON array. Null entries stay null, so ["a",null] gives two
			// items.
			JArray mJson = JArray.Parse(aJson);
			List<string> mResult = new List<string>(mJson.Count);
			foreach (JToken mToken in mJson) {
				JTokenType mType = mToken.Type;
				switch (mType) {
					case JTokenType.String:
					mResult.Add((string)mToken);
					break;
					case JTokenType.Null:
					mResult.Add(null);
					break;
					default:
					throw new System.ApplicationException("sSringList 不支持除 string 以外类型");
				}
			}
			return mResult;
		}

		public static string analyzeDataToJson(TAnalyzeData aAnalyzeData) {
			return JsonConvert.SerializeObject(aAnalyzeData, Formatting.Indented);
		}
	}
}
