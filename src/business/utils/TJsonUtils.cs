/*
 * Extension that reads a named property from a JSON object, or returns the given default when the
 * property is absent.
 */
using Newtonsoft.Json.Linq;

namespace valdavia.draft_preprocess.business.utils {
	public static class TJsonUtils {
		public static JToken jsonDefaultValue(this JObject aJson, string aName, JToken aDefault) {
			JToken mValue;
			if (aJson.TryGetValue(aName, out mValue)) {
				return mValue;
			} else {
				return aDefault;
			}
		}
	}
}
