/*
 * Maps between the program's own language numbers, Windows LCIDs and Chinese captions using one
 * fixed table. Each lookup scans the rows in order and returns the first match, or 0 or an empty
 * string when nothing matches.
 */
using System.Linq;

namespace valdavia.draft_preprocess.business.utils {
	public static class TLangUtils {
		private sealed class TLang {
			public TLang(string aCnCaption, int aValdaviaLang, int aLcidLang) {
				this.CnCaption = aCnCaption;
				this.ValdaviaLang = aValdaviaLang;
				this.LcidLang = aLcidLang;
			}

			public string CnCaption { get; }
			public int ValdaviaLang { get; }
			public int LcidLang { get; }

			public override string ToString() {
				return this.CnCaption;
			}
		}

		/// <summary>
		/// Row order is the order lcids() returns. The program numbers skip 9 and 10, so those
		/// values, like any number not in the table, map to 0.
		/// </summary>
		private static readonly TLang[] cLangs = new TLang[] {
			new TLang( "简体中文",		1,  2052  ),
			new TLang( "英文",				2,	1033	),
			new TLang( "日文",				3,	1041  ),
			new TLang( "法文",				4,	1036  ),
			new TLang( "德文",				5,	1031  ),
			new TLang( "俄文",				6,	1049  ),
			new TLang( "韩文",				7,	1042  ),
			new TLang( "繁体中文",		8,  1028  ),
			new TLang( "西班牙语",		11,	3082  ),
		};

		/// <summary>
		/// For example, 11 gives 3082, and 12 gives 0.
		/// </summary>
		public static int lcidFromValdaviaLang(int aLang) {
			foreach (var mLang in cLangs) {
				if (mLang.ValdaviaLang == aLang) {
					return mLang.LcidLang;
				}
			}
			return 0;
		}

		public static int valdaviaLangFromLcid(int aLang) {
			foreach (var mLang in cLangs) {
				if (mLang.LcidLang == aLang) {
					return mLang.ValdaviaLang;
				}
			}
			return 0;
		}

		public static string cnCaptionFromLcid(int aLang) {
			foreach (var mLang in cLangs) {
				if (mLang.LcidLang == aLang) {
					return mLang.CnCaption;
				}
			}
			return string.Empty;
		}

		public static int[] lcids() {
			// The result has one entry per row, in row order, so index i of the result matches row
			// i.
			int[] mResult = new int[cLangs.Count()];
			for (int idx = 0; idx < cLangs.Length; ++idx) {
				mResult[idx] = cLangs[idx].LcidLang;
			}
			return mResult;
		}
	}
}
