/*
 * Applies the Aspose license file from the application base directory inside static constructors
 * of nested classes, so SetLicense runs at most once per application domain. The Excel entry point
 * also ends up applying this same Aspose.Words license through the Word class.
 */
using System;
using System.IO;
using Aspose.Cells;

namespace valdavia.draft_preprocess.business.utils {
	public static class TAsposeUtils {
		public static void doWordLicense() {
			TAsposeWordLicense mAsposeWordLicense = new TAsposeWordLicense();
		}

		internal static void doExcelLicense() {
			TAsposeExcelLicense mAsposeExcelLicense = new TAsposeExcelLicense();
		}

		private class TAsposeWordLicense {
			static TAsposeWordLicense() {
				Aspose.Words.License aWordL = new Aspose.Words.License();
				{
					string FLicPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Aspose.Total.Product.Family.lic");
					aWordL.SetLicense(FLicPath);
				}
			}
		}

		private class TAsposeExcelLicense {
			static TAsposeExcelLicense() {
				TAsposeWordLicense mAsposeWordLicense = new TAsposeWordLicense();
			}
		}
	}
}
