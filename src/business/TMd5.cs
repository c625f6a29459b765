/*
 * Hashes the string's UTF-8 bytes with MD5 and returns the 16-byte digest as 32 uppercase hex
 * characters, two per byte.
 */
using System.Security.Cryptography;
using System.Text;

namespace valdavia.draft_preprocess.business {
	internal static class TMd5 {
		private static readonly string cHexChar = "0123456789ABCDEF";

		public static string md5(string aStr) {
			using MD5 mHash = new MD5CryptoServiceProvider();
			var mBytes = Encoding.UTF8.GetBytes(aStr);
			var mMd5Bytes = mHash.ComputeHash(mBytes);

			StringBuilder mSb = new StringBuilder(32);
			foreach(byte mB in mMd5Bytes) {
				// High nibble first: byte 0x3C gives indexes 3 and 12, so the text "3C".
				int mTop = (mB & 0xF0) >> 4;
				int mBottom = (mB & 0xF);
				mSb.Append(cHexChar[mTop]);
				mSb.Append(cHexChar[mBottom]);
			}
			return mSb.ToString();
		}
	}
}
