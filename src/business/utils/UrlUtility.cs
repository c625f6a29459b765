/*
 * Wraps HttpUtility.ParseQueryString to turn a URL query string into name/value pairs.
 */
using System.Collections.Specialized;
using System.Web;

namespace valdavia.draft_preprocess.business.utils {
	internal static class UrlUtility {
		public static NameValueCollection ParseQueryString(string aQuery) {
			return HttpUtility.ParseQueryString(aQuery);
		}
	}
}
