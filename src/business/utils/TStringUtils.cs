/*
 * Extension that turns a null string into an empty one and leaves other strings unchanged.
 */
namespace valdavia.draft_preprocess.business.utils {
	public static class TStringUtils {
		public static string @default(this string aStr) {
			return aStr ?? string.Empty;
		}
	}
}
