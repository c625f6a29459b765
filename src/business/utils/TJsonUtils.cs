using Newtonsoft.Json.Linq;

namespace valdavia.draft_preprocess.business.utils {
	public static class TJsonUtils {
		public static JToken jsonDefaultValue(this JObject aJson, string aName, JToken aDefault) {
			JToken FLib;
			if (aJson.TryGetValue(aName, out FLib)) {
				return FLib;
			} else {
				return aDefault;
			}
		}
	}
}
