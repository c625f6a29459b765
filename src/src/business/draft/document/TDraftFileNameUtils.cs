/*
 * Splits draft paths shaped {BaseName}_{Md5}_{Index}_{Type}.{Ext} into parts and rebuilds paths
 * from such parts. For non-empty input, parse fills the path, directory, base name and extension.
 * It keeps the hash, index and type only when the name ends in a type suffix that the chosen mode
 * accepts. Otherwise BaseName stays the whole name without its extension. make joins the non-empty
 * parts with underscores, so an accepted parse can be rebuilt.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using valdavia.draft_preprocess.business.utils;

namespace valdavia.draft_preprocess.src.business.draft.document {
	internal static class TDraftFileNameUtils {
		/**
			文件名格式
			{BaseName}_{Md5}_FileIndex_Type.{Ext}
		*/

		public sealed class TDraftFileName {
			public TDraftFileName() {
				this.FileName = string.Empty;
				this.Directory = string.Empty;
				this.BaseName = string.Empty;
				this.Md5 = string.Empty;
				this.SplitIndex = string.Empty;
				this.Type = string.Empty;
				this.Ext = string.Empty;
			}

			public string FileName { get; set; }
			public string Directory { get; set; }
			public string BaseName { get; set; }
			public string Md5 { get; set; }
			public string SplitIndex { get; set; }
			public string Type { get; set; }
			public string Ext { get; set; }
		}

		/// <summary>
		/// Chooses which type suffixes parse accepts. A suffix outside the chosen group leaves the
		/// split fields empty.
		/// </summary>
		public enum TParseMode {
			All,
			OnlyDraft,
			OnlyAnalyze,
			OnlyOd,
			OnlyWrdTd,
			OnlyFd
		}

		/// <summary>
		/// The lazy first group takes the shortest base, then comes an optional 32-character run of
		/// A-Z or digits, a numeric index and a type, each after an underscore. For example,
		/// "my_2_od" gives "my", no hash, "2" and "od".
		/// </summary>
		private static readonly Regex cSplitFileNameRegex = new Regex(@"^(.+?)(?:_([A-Z0-9]{32}))?(?:_([0-9]+?))?(?:_(od|wtd|td|fd|wtda|fda|odfda))?$");

		public static TDraftFileName parse(string aFileName, TParseMode aMode) {
			TDraftFileName mResult = new TDraftFileName();
			if (string.IsNullOrEmpty(aFileName)) {
				return mResult;
			}
			mResult.FileName = aFileName.@default();
			mResult.Directory = string.IsNullOrEmpty(aFileName) ? string.Empty : Path.GetDirectoryName(aFileName).@default();
			mResult.BaseName = string.IsNullOrEmpty(aFileName) ? string.Empty : Path.GetFileNameWithoutExtension(aFileName).@default();
			mResult.Ext = string.IsNullOrEmpty(aFileName) ? string.Empty : Path.GetExtension(aFileName).@default();
			// The leading dot is dropped, so "x.DOCX" gives "DOCX", and a name without an
			// extension gives an empty Ext.
			if (mResult.Ext.Length > 0 && mResult.Ext[0] == '.') {
				mResult.Ext = mResult.Ext.Substring(1).@default();
			}

			Match mBaseMatch = cSplitFileNameRegex.Match(mResult.BaseName);
			if (!mBaseMatch.Success) {
				return mResult;
			}

			// An empty group 4 means there is no type suffix, so the name is not treated as a
			// draft name.
			string mType = mBaseMatch.Groups[4].Value.@default();
			if (string.IsNullOrEmpty(mType)) {
				return mResult;
			}

			// Analysis types count only for .txt files, compared case-insensitively; "a_fda.docx"
			// keeps only its plain parts.
			if (mType == "wtda" || mType == "fda" || mType == "odfda") {
				if (mResult.Ext.ToLower() != "txt") {
					return mResult;
				}
			}

			bool mVaild = false;
			// For example, "a_3_td" matches the regex, but in OnlyFd mode it is rejected here, so
			// BaseName stays "a_3_td".
			switch (aMode) {
			case TParseMode.All:
				mVaild = true;
				break;
			case TParseMode.OnlyDraft:
				mVaild = mType == "od" || mType == "wtd" || mType == "td" || mType == "fd";
				break;
			case TParseMode.OnlyAnalyze:
				mVaild = mType == "wtda" || mType == "fda" || mType == "odfda";
				break;
			case TParseMode.OnlyOd:
				mVaild = mType == "od";
				break;
			case TParseMode.OnlyWrdTd:
				mVaild = mType == "wtd" || mType == "td";
				break;
			case TParseMode.OnlyFd:
				mVaild = mType == "fd";
				break;
			default:
				mVaild = false;
				break;
			}
			if (mVaild) {
				// Only an accepted name has its BaseName cut to group 1. Md5 and SplitIndex stay
				// empty when their groups did not match.
				mResult.BaseName = mBaseMatch.Groups[1].Value.@default();
				mResult.Md5 = mBaseMatch.Groups[2].Value.@default();
				mResult.SplitIndex = mBaseMatch.Groups[3].Value.@default();
				mResult.Type = mType;
			}

			return mResult;
		}

		/// <summary>
		/// Empty parts are skipped. BaseName "a", SplitIndex "2", Type "wtd" and Ext "docx" give
		/// "a_2_wtd.docx", joined to Directory when it is set.
		/// </summary>
		internal static string make(TDraftFileName aDraftFileName) {
			System.Text.StringBuilder mBuilder = new System.Text.StringBuilder();
			mBuilder.Append(aDraftFileName.BaseName);
			if (!string.IsNullOrEmpty(aDraftFileName.Md5)) {
				mBuilder.Append('_').Append(aDraftFileName.Md5);
			}
			if (!string.IsNullOrEmpty(aDraftFileName.SplitIndex)) {
				mBuilder.Append('_').Append(aDraftFileName.SplitIndex);
			}
			if (!string.IsNullOrEmpty(aDraftFileName.Type)) {
				mBuilder.Append('_').Append(aDraftFileName.Type);
			}
			if (!string.IsNullOrEmpty(aDraftFileName.Ext)) {
				mBuilder.Append('.').Append(aDraftFileName.Ext);
			}
			if (string.IsNullOrEmpty(aDraftFileName.Directory)) {
				return mBuilder.ToString();
			}
			return Path.Combine(aDraftFileName.Directory, mBuilder.ToString());
		}
	}
}
