using HTKKDanhmuc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Implement;

namespace TAX.HTKK.Business
{
	public partial class GeneralFunctions
	{
		private sealed partial class AttributeValueMatcher
		{
			public XName findAttribute;

			public string findAttributeValue;
		}

		public enum ColumTemplateType
		{
			TextCellType,
			NumberCellType
		}

		public enum eKeyCodeType
		{
			eNumber = 1
		}

		#region Trạng thái dùng chung

		public static int _page;

		public static int _pageSize;

		public static int _totalPage;

		/// <summary>
		/// The page last drawn by the paging of large tables; null until a page is shown.
		/// </summary>
		public static SheetTablePageSegment dataInfoOld;

		/// <summary>
		/// The function key being handled (F5 adds, F6 removes rows); the handlers skip their
		/// recalculation while it is set.
		/// </summary>
		public static Keys KEY_PRESS;

		/// <summary>
		/// Values shared between handlers and the program, such as "QuocTich" and "NgayTB03BLP".
		/// </summary>
		public static Dictionary<string, string> dicVar = new Dictionary<string, string>();

		/// <summary>
		/// The invoice template of the row being checked, set by the handlers before the invoice
		/// checks run.
		/// </summary>
		public static string strMauSoHD_01GTKT = "";

		public static string sKyLoaiM = "M";

		public static string sKyLoaiQ = "Q";

		public static string sKyLoaiY = "Y";

		public static string sKyLoaiD = "D";

		public static string sPrefixFileCatalogueThueBVMT = "Catalogue_DM_thue_BVMT_";

		public static string sFeedBFile_XML = ".xml";

		private static Dictionary<string, HTKKCMCTTinChungInfo> dicHeaderInfo = new Dictionary<string, HTKKCMCTTinChungInfo>();

		/// <summary>
		/// Titles of the appendix for a period given by dates: the resolution on VAT reduction in
		/// force for those dates.
		/// </summary>
		private static List<DateRangeText> lstTextByDateRange = new List<DateRangeText>
		{
			new DateRangeText(new DateTime(2024, 7, 1), new DateTime(2024, 12, 31), "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 142/2024/QH15"),
			new DateRangeText(new DateTime(2025, 1, 1), new DateTime(2025, 6, 30), "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 174/2024/QH15"),
			new DateRangeText(new DateTime(2025, 7, 1), new DateTime(2026, 12, 31), "GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 204/2025/QH15")
		};

		#endregion

		#region Ô, cột

		/// <summary>
		/// "AB_12" gives {27, 11}: the zero-based column and row, used as Cells[a[1], a[0]].
		/// </summary>
		public static int[] ArrayCellId(string cellId)
		{
			string[] parts = cellId.Split('_');
			return new int[2]
			{
				HTKKFile.ColumnLettersToIndex(parts[0].Trim().ToUpper()) - 1,
				int.Parse(parts[1].Trim()) - 1
			};
		}

		public static int ColumnLettersToIndex(string column)
		{
			return HTKKFile.ColumnLettersToIndex(column);
		}

		/// <summary>
		/// The cell a message formula points at, as "sheet#row#column": "='To khai'!$O$8" gives
		/// "To khai#8#O".
		/// </summary>
		public static string GetCellValild(string formula)
		{
			try
			{
				string address = formula.Replace("=", "").Replace("$", "").Trim();
				string sheet = "";
				int bangIndex = address.LastIndexOf('!');
				if (bangIndex >= 0)
				{
					sheet = address.Substring(0, bangIndex).Trim('\'');
					address = address.Substring(bangIndex + 1);
				}
				Match match = Regex.Match(address, "([A-Za-z]+)([0-9]+)");
				return sheet + "#" + match.Groups[2].Value + "#" + match.Groups[1].Value.ToUpper();
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				return "";
			}
		}

		public static double getMaxNumber(string maxValue)
		{
			if (HTKKFormater.isNullString(maxValue))
			{
				return 99999999999999.0;
			}
			return ConvertHelpers.ConvertToDouble(maxValue);
		}

		public static double getMinNumber(string minValue)
		{
			if (HTKKFormater.isNullString(minValue))
			{
				return -99999999999999.0;
			}
			return ConvertHelpers.ConvertToDouble(minValue);
		}

		/// <summary>
		/// Filters a key typed in a cell: type 0 takes a list of numbers ("1;3;5-9"), type 1 digits
		/// only, type 2 a number with a decimal point. Other keys are dropped.
		/// </summary>
		public static void CompareKeycode(KeyPressEventArgs e, int type)
		{
			if (e == null || char.IsControl(e.KeyChar) || char.IsDigit(e.KeyChar))
			{
				return;
			}
			switch (type)
			{
			case 0:
				e.Handled = (e.KeyChar != ';' && e.KeyChar != ',' && e.KeyChar != '-');
				break;
			case 1:
				e.Handled = true;
				break;
			case 2:
				e.Handled = (e.KeyChar != '.' && e.KeyChar != ',');
				break;
			}
		}

		#endregion

		#region Chuỗi

		public static List<string> SplitString(string value, string separator)
		{
			return new List<string>(value.Split(new string[1] { separator }, StringSplitOptions.None));
		}

		public static string ListToString(this List<string> values, string separator)
		{
			return string.Join(separator, values.ToArray());
		}

		/// <summary>
		/// The last run of digits: "tt12_" gives "12", ".../ct05" gives "05"; "" when there is none.
		/// </summary>
		public static string GetNumberInString(string value)
		{
			MatchCollection matchCollection = Regex.Matches(value ?? "", "[0-9]+");
			if (matchCollection.Count == 0)
			{
				return "";
			}
			return matchCollection[matchCollection.Count - 1].Value;
		}

		/// <summary>
		/// "210" gives "2.1.0": the data file's Version attribute.
		/// </summary>
		public static string Chen1KyTuGiuaCacTu(string value)
		{
			return string.Join(".", value.Select((char c) => c.ToString()).ToArray());
		}

		public static string ReplaceFromStart(string value, string prefix)
		{
			if (value.StartsWith(prefix))
			{
				return value.Substring(prefix.Length);
			}
			return value;
		}

		public static string FormatKey2(string key, string value, string separator)
		{
			return key + separator + value;
		}

		/// <summary>
		/// Prefix of a message about an indicator: "Chỉ tiêu [7] " or a given name.
		/// </summary>
		public static string FomartTenChiTieu(string chiTieu, string tenChiTieu, string tenHienThi)
		{
			string text = "";
			if (!string.IsNullOrEmpty(chiTieu))
			{
				text = "Chỉ tiêu [" + chiTieu + "] ";
			}
			if (!string.IsNullOrEmpty(tenChiTieu))
			{
				text = text + tenChiTieu + " ";
			}
			return text + tenHienThi;
		}

		/// <summary>
		/// Letters used to number sub-items: 1 gives "a", 5 gives "đ".
		/// </summary>
		public static string GetSttVietnameseLetter(int stt)
		{
			string[] letters = new string[23]
			{
				"a", "b", "c", "d", "đ", "e", "g", "h", "i", "k",
				"l", "m", "n", "o", "p", "q", "r", "s", "t", "u",
				"v", "x", "y"
			};
			if (stt < 1 || stt > letters.Length)
			{
				return stt.ToString();
			}
			return letters[stt - 1];
		}

		public static string RemoveDiacritics(string value)
		{
			string text = value.Replace('đ', 'd').Replace('Đ', 'D').Normalize(NormalizationForm.FormD);
			StringBuilder stringBuilder = new StringBuilder();
			foreach (char c in text)
			{
				if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
				{
					stringBuilder.Append(c);
				}
			}
			return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
		}

		public static string removeKyTuDacBietFileName(string value)
		{
			if (value == null)
			{
				return "";
			}
			char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
			return new string(value.Where((char c) => Array.IndexOf(invalidFileNameChars, c) < 0).ToArray());
		}

		public static bool HasInvalidXmlChars(string value)
		{
			try
			{
				XmlConvert.VerifyXmlChars(value);
				return false;
			}
			catch (XmlException)
			{
				return true;
			}
		}

		/// <summary>
		/// A citizen id card number: 12 digits.
		/// </summary>
		public static bool checkCCCD(string value)
		{
			return Regex.IsMatch(value ?? "", "^[0-9]{12}$");
		}

		public static bool IsValidDateTime(string value)
		{
			DateTime dateTime;
			return DateTime.TryParseExact(value.Trim(), new string[3] { "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy HH:mm", "dd/MM/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
		}

		/// <summary>
		/// A date typed as "1/2/2020" or "01022020" in "dd/MM/yyyy" form; other text is returned
		/// as it is.
		/// </summary>
		public static string FormartDateStr(string value)
		{
			if (HTKKFormater.isNullString(value))
			{
				return value;
			}
			value = value.Trim();
			DateTime dateTime;
			if (DateTime.TryParseExact(value, new string[4] { "d/M/yyyy", "dd/MM/yyyy", "ddMMyyyy", "d-M-yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime))
			{
				return dateTime.ToString("dd/MM/yyyy");
			}
			return value;
		}

		#endregion

		#region Ngày, kỳ

		public static DateTime GetNgayDauQuy(int iQuy, int iNam, int iNgayBdNamTc, int iThangBdNamTc)
		{
			return ConvertHelpers.GetNgayDauQuy(iQuy, iNam, iNgayBdNamTc, iThangBdNamTc);
		}

		public static DateTime GetNgayDauQuy(int iQuy, int iNam)
		{
			return ConvertHelpers.GetNgayDauQuy(iQuy, iNam, 1, 1);
		}

		public static DateTime GetNgayCuoiQuy(int iQuy, int iNam, int iNgayBdNamTc, int iThangBdNamTc)
		{
			return ConvertHelpers.GetNgayCuoiQuy(iQuy, iNam, iNgayBdNamTc, iThangBdNamTc);
		}

		public static DateTime GetNgayCuoiQuy(int iQuy, int iNam)
		{
			return ConvertHelpers.GetNgayCuoiQuy(iQuy, iNam, 1, 1);
		}

		public static int QuarterToFirstMonth(int quy)
		{
			return (quy - 1) * 3 + 1;
		}

		public static int QuarterToLastMonth(int quy)
		{
			return quy * 3;
		}

		/// <summary>
		/// "07/2026" gives 01/07/2026.
		/// </summary>
		public static DateTime convertMonthToDate(string thang)
		{
			return DateTime.ParseExact("01/" + thang.Trim(), "dd/MM/yyyy", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Months from one "MMyyyy" to another, both counted: "052019" to "032020" gives 11.
		/// </summary>
		public static int GetSoThang(string tuThang, string denThang)
		{
			try
			{
				int tuThangCount = int.Parse(tuThang.Substring(2)) * 12 + int.Parse(tuThang.Substring(0, 2));
				int denThangCount = int.Parse(denThang.Substring(2)) * 12 + int.Parse(denThang.Substring(0, 2));
				return denThangCount - tuThangCount + 1;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				return 0;
			}
		}

		public static DateTime NgayCuoiNamTaiChinh(int nam, int thang, int ngay)
		{
			return new DateTime(nam, thang, ngay).AddYears(1).AddDays(-1);
		}

		/// <summary>
		/// The last day of a fiscal year that starts on "dd/MM": "01/04" gives "31/03".
		/// </summary>
		public static string GetNgayTaiChinhDen(string ngayBatDau)
		{
			try
			{
				DateTime dateTime = DateTime.ParseExact(ngayBatDau.Trim() + "/1900", "dd/MM/yyyy", CultureInfo.InvariantCulture);
				return dateTime.AddDays(-1).ToString("dd/MM");
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				return "";
			}
		}

		public static bool CheckNamTaiChinh(string ngayBatDau)
		{
			DateTime dateTime;
			return !HTKKFormater.isNullString(ngayBatDau) && DateTime.TryParseExact(ngayBatDau.Trim() + "/2000", "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
		}

		/// <summary>
		/// The fiscal quarter a month falls in, and its year, with the fiscal year starting on
		/// "dd/MM": {quarter, year}.
		/// </summary>
		public static List<string> GetQuyByNamTC(int thang, int nam, string ngayBatDauNamTC)
		{
			try
			{
				int startMonth = int.Parse(ngayBatDauNamTC.Split('/')[1]);
				int monthOffset = (thang - startMonth + 12) % 12;
				return new List<string>
				{
					(monthOffset / 3 + 1).ToString(),
					nam.ToString()
				};
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				return null;
			}
		}

		/// <summary>
		/// The quarters of the fiscal year that holds the month, each with the calendar year it
		/// starts in; the quarter of the month comes first.
		/// </summary>
		public static Dictionary<string, string> GetQuyNamByThangNam(int thang, int nam, string ngayBatDauNamTC)
		{
			Dictionary<string, string> quarterYears = new Dictionary<string, string>();
			try
			{
				int startMonth = HTKKFormater.isNullString(ngayBatDauNamTC) ? 1 : int.Parse(ngayBatDauNamTC.Split('/')[1]);
				int startYear = (thang >= startMonth) ? nam : (nam - 1);
				int quarter = (thang - startMonth + 12) % 12 / 3 + 1;
				quarterYears.Add(quarter.ToString(), ((startMonth + (quarter - 1) * 3 > 12) ? (startYear + 1) : startYear).ToString());
				for (int i = 1; i <= 4; i++)
				{
					if (i != quarter)
					{
						quarterYears.Add(i.ToString(), ((startMonth + (i - 1) * 3 > 12) ? (startYear + 1) : startYear).ToString());
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
			return quarterYears;
		}

		public static DateTime NgayDauKyTinhThue(HTKKPeriodInfo periodInfo)
		{
			return HTKKTraCuuImpl.NgayDauKyTinhThue(periodInfo);
		}

		/// <summary>
		/// The first day of the declared period: month, quarter or year by KieuKy, else the "from"
		/// date of the period or of the declaration.
		/// </summary>
		public static DateTime GetNgayDauKyKeKhai(HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			switch (PeriodInfo.KieuKy)
			{
			case "M":
				return new DateTime(int.Parse(PeriodInfo.Nam), int.Parse(PeriodInfo.Thang), 1);
			case "Q":
				return GetNgayDauQuy(int.Parse(PeriodInfo.Quy), int.Parse(PeriodInfo.Nam));
			case "Y":
				if (HTKKFormater.isNullString(PeriodInfo.TuNgay))
				{
					if (HTKKFormater.isNullString(PeriodInfo.TuThang))
					{
						return new DateTime(int.Parse(PeriodInfo.Nam), 1, 1);
					}
					return convertMonthToDate(PeriodInfo.TuThang);
				}
				break;
			}
			if (!HTKKFormater.isNullString(PeriodInfo.TuNgay))
			{
				return DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", CultureInfo.InvariantCulture);
			}
			if (!HTKKFormater.isNullString(PeriodInfo.Ngay) && PeriodInfo.Ngay.Length == 10)
			{
				return DateTime.ParseExact(PeriodInfo.Ngay, "dd/MM/yyyy", CultureInfo.InvariantCulture);
			}
			return DateTime.ParseExact(TTinChung.kyKKhaiTuNgay, "dd/MM/yyyy", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The last day of the declared period, as GetNgayDauKyKeKhai finds the first.
		/// </summary>
		public static DateTime GetNgayCuoiKyKeKhai(HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			switch (PeriodInfo.KieuKy)
			{
			case "M":
				return new DateTime(int.Parse(PeriodInfo.Nam), int.Parse(PeriodInfo.Thang), 1).AddMonths(1).AddDays(-1);
			case "Q":
				return GetNgayDauQuy(int.Parse(PeriodInfo.Quy), int.Parse(PeriodInfo.Nam)).AddMonths(3).AddDays(-1);
			case "Y":
				if (HTKKFormater.isNullString(PeriodInfo.DenNgay))
				{
					if (HTKKFormater.isNullString(PeriodInfo.DenThang))
					{
						return new DateTime(int.Parse(PeriodInfo.Nam), 12, 31);
					}
					return convertMonthToDate(PeriodInfo.DenThang).AddMonths(1).AddDays(-1);
				}
				break;
			}
			if (!HTKKFormater.isNullString(PeriodInfo.DenNgay))
			{
				return DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", CultureInfo.InvariantCulture);
			}
			if (!HTKKFormater.isNullString(PeriodInfo.Ngay) && PeriodInfo.Ngay.Length == 10)
			{
				return DateTime.ParseExact(PeriodInfo.Ngay, "dd/MM/yyyy", CultureInfo.InvariantCulture);
			}
			return DateTime.ParseExact(TTinChung.kyKKhaiDenNgay, "dd/MM/yyyy", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The filing deadline: the 20th of the next month for a month, the last day of the
		/// quarter's next month for a quarter, the last day of the third month after the fiscal
		/// year for a year, and the tenth day after the period for any other kind.
		/// </summary>
		public static DateTime GetHanNopToKhai(HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo = null)
		{
			switch (PeriodInfo.KieuKy)
			{
			case "M":
				return new DateTime(int.Parse(PeriodInfo.Nam), int.Parse(PeriodInfo.Thang), 1).AddMonths(1).AddDays(19);
			case "Q":
				return GetNgayDauQuy(int.Parse(PeriodInfo.Quy), int.Parse(PeriodInfo.Nam)).AddMonths(4).AddDays(-1);
			case "Y":
			{
				DateTime dateTime = new DateTime(int.Parse(PeriodInfo.Nam), 12, 31);
				if (HeaderInfo != null && CheckNamTaiChinh(HeaderInfo.NgayBatDauNamTaiChinh))
				{
					string[] array = HeaderInfo.NgayBatDauNamTaiChinh.Trim().Split('/');
					dateTime = NgayCuoiNamTaiChinh(int.Parse(PeriodInfo.Nam), int.Parse(array[1]), int.Parse(array[0]));
				}
				else if (!HTKKFormater.isNullString(PeriodInfo.DenNgay))
				{
					dateTime = DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", CultureInfo.InvariantCulture);
				}
				return new DateTime(dateTime.Year, dateTime.Month, 1).AddMonths(4).AddDays(-1);
			}
			default:
			{
				string s = HTKKFormater.isNullString(PeriodInfo.DenNgay) ? PeriodInfo.Ngay : PeriodInfo.DenNgay;
				return DateTime.ParseExact(s, "dd/MM/yyyy", CultureInfo.InvariantCulture).AddDays(10);
			}
			}
		}

		/// <summary>
		/// Days from the deadline to the supplement's date (today when it has none); 0 when filed
		/// in time.
		/// </summary>
		public static double SoNgayNopCham(HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
			try
			{
				DateTime t = DateTime.Now.Date;
				if (!HTKKFormater.isNullString(PeriodInfo.NgayLapKHBS))
				{
					t = DateTime.ParseExact(PeriodInfo.NgayLapKHBS, "dd/MM/yyyy", CultureInfo.InvariantCulture);
				}
				double totalDays = (t - GetHanNopToKhai(PeriodInfo, HeaderInfo)).TotalDays;
				return (totalDays > 0.0) ? totalDays : 0.0;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				return 0.0;
			}
		}

		/// <summary>
		/// A supplement may be filed from the day after the original's deadline.
		/// </summary>
		public static DateTime GetNgayBatDauDuocNopKHBS(HTKKPeriodInfo PeriodInfo)
		{
			try
			{
				return GetHanNopToKhai(PeriodInfo).AddDays(1);
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				return DateTime.MinValue;
			}
		}

		/// <summary>
		/// The saved files of the previous supplement: "&lt;first name&gt;&lt;ddMMyyyy&gt;_&lt;nn&gt;.xml" in the
		/// taxpayer's folder, where the eight digits are the date it was made.
		/// </summary>
		private static FileInfo[] GetFileKHBSLanTruoc(string strFirstName, HTKKHeaderInfo HeaderInfo, int soLan)
		{
			DirectoryInfo directoryInfo = new DirectoryInfo(HTKKConfig.DATAFILES + "\\" + HeaderInfo.mst);
			if (!directoryInfo.Exists)
			{
				return new FileInfo[0];
			}
			Regex regex = new Regex("^" + Regex.Escape(strFirstName) + "([0-9]{8})_" + soLan.ToString().PadLeft(2, '0') + "\\.xml$", RegexOptions.IgnoreCase);
			return directoryInfo.GetFiles().Where((FileInfo f) => regex.IsMatch(f.Name) && !f.Name.Contains("00000000_")).ToArray();
		}

		public static bool CheckKHBSLanTruoc(string strFirstName, HTKKHeaderInfo HeaderInfo, int soLan)
		{
			try
			{
				return GetFileKHBSLanTruoc(strFirstName, HeaderInfo, soLan).Length > 0;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				return false;
			}
		}

		public static DateTime getDateKHBS(string strFirstName, HTKKHeaderInfo HeaderInfo, int soLan)
		{
			FileInfo fileInfo = GetFileKHBSLanTruoc(strFirstName, HeaderInfo, soLan)[0];
			return DateTime.ParseExact(fileInfo.Name.Substring(strFirstName.Length, 8), "ddMMyyyy", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The appendix title for a period given by dates: the text of the range it meets.
		/// </summary>
		public static string GetTextByDateRange(DateTime tuNgay, DateTime denNgay)
		{
			DateRangeText dateRangeText = lstTextByDateRange.Find((DateRangeText x) => tuNgay <= x.End && denNgay >= x.Start);
			if (dateRangeText == null)
			{
				return "";
			}
			return dateRangeText.Text;
		}

		/// <summary>
		/// Validity of a form in Menu.xml: the period must start by the latest EndDate of its
		/// Validity entries. Returns that date ("dd/MM/yyyy") when the period is later, else "".
		/// </summary>
		public static string CheckToKhaiHetHieuLuc(string menuID, HTKKPeriodInfo PeriodInfo)
		{
			try
			{
				DateTime latestEndDate = DateTime.MinValue;
				foreach (XmlNode item in GetValidityMenu(menuID))
				{
					if (item.Attributes["EndDate"] == null || HTKKFormater.isNullString(item.Attributes["EndDate"].Value))
					{
						return "";
					}
					DateTime endDate = DateTime.ParseExact(item.Attributes["EndDate"].Value, "dd/MM/yyyy", CultureInfo.InvariantCulture);
					if (endDate > latestEndDate)
					{
						latestEndDate = endDate;
					}
				}
				if (latestEndDate != DateTime.MinValue && GetNgayDauKyKeKhai(null, PeriodInfo) > latestEndDate)
				{
					return latestEndDate.ToString("dd/MM/yyyy");
				}
				return "";
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				return "";
			}
		}

		/// <summary>
		/// Returns the earliest StartDate of the form's Validity entries when the period ends
		/// before it, else "".
		/// </summary>
		public static string CheckToKhaiBatDauCoHieuLuc(string menuID, HTKKPeriodInfo PeriodInfo)
		{
			try
			{
				DateTime earliestStartDate = DateTime.MaxValue;
				foreach (XmlNode item in GetValidityMenu(menuID))
				{
					if (item.Attributes["StartDate"] != null && !HTKKFormater.isNullString(item.Attributes["StartDate"].Value))
					{
						DateTime startDate = DateTime.ParseExact(item.Attributes["StartDate"].Value, "dd/MM/yyyy", CultureInfo.InvariantCulture);
						if (startDate < earliestStartDate)
						{
							earliestStartDate = startDate;
						}
					}
				}
				if (earliestStartDate != DateTime.MaxValue && GetNgayCuoiKyKeKhai(null, PeriodInfo) < earliestStartDate)
				{
					return earliestStartDate.ToString("dd/MM/yyyy");
				}
				return "";
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				return "";
			}
		}

		private static XmlNodeList GetValidityMenu(string menuID)
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.Load("Menu.xml");
			return xmlDocument.SelectNodes("Root/Menu[@ID='" + menuID + "']/Validity");
		}

		#endregion

		#region Danh mục

		/// <summary>
		/// The catalogues in force at a date: for each number NN, the latest
		/// INTERFACE_INI\Catalogue_MMyyyy_NN.xml issued in or before that month. [0] is the
		/// general catalogue (_01), [1] the excise one (_02); "" where none is issued yet.
		/// </summary>
		public static string[] GetCatalogueFileName(DateTime dtPeriod)
		{
			string[] fileNames = new string[2] { "", "" };
			DateTime[] issueMonths = new DateTime[2] { DateTime.MinValue, DateTime.MinValue };
			try
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(HTKKConfig.INTERFACE_INI);
				if (!directoryInfo.Exists)
				{
					return fileNames;
				}
				Regex regex = new Regex("^Catalogue_([0-9]{2})([0-9]{4})_([0-9]{2})\\.xml$", RegexOptions.IgnoreCase);
				DateTime periodMonth = new DateTime(dtPeriod.Year, dtPeriod.Month, 1);
				FileInfo[] files = directoryInfo.GetFiles();
				foreach (FileInfo fileInfo in files)
				{
					Match match = regex.Match(fileInfo.Name);
					if (match.Success)
					{
						int catalogueIndex = int.Parse(match.Groups[3].Value) - 1;
						int month = int.Parse(match.Groups[1].Value);
						if (catalogueIndex >= 0 && catalogueIndex < fileNames.Length && month >= 1 && month <= 12)
						{
							DateTime issueMonth = new DateTime(int.Parse(match.Groups[2].Value), month, 1);
							if (issueMonth <= periodMonth && issueMonth > issueMonths[catalogueIndex])
							{
								issueMonths[catalogueIndex] = issueMonth;
								fileNames[catalogueIndex] = HTKKConfig.INTERFACE_INI + "\\" + fileInfo.Name;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
			return fileNames;
		}

		/// <summary>
		/// The issue dates of the environmental-tax catalogues in a folder
		/// (Catalogue_DM_thue_BVMT_&lt;date&gt;.xml), one a line.
		/// </summary>
		public static string GetListNgayBanHanhDMuc(string pathFile)
		{
			List<string> list = new List<string>();
			try
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(pathFile);
				if (directoryInfo.Exists)
				{
					FileInfo[] files = directoryInfo.GetFiles(sPrefixFileCatalogueThueBVMT + "*" + sFeedBFile_XML);
					foreach (FileInfo fileInfo in files)
					{
						list.Add(fileInfo.Name.Replace(sPrefixFileCatalogueThueBVMT, "").Replace(sFeedBFile_XML, ""));
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
			return string.Join(Convert.ToChar(13).ToString(), list.ToArray());
		}

		public static string GetCatalogueDMNNKDItem(string textSearch)
		{
			return HTKKTraCuuImpl.GetCatalogueDMNNKDItem(textSearch);
		}

		/// <summary>
		/// An attribute of the first element of a catalogue whose attribute findAttribute is
		/// findValue; when none is equal, of the first whose attribute contains it.
		/// </summary>
		public static string GetValueInDm(string pathFile, string findAttribute, string findValue, string getAttribute)
		{
			try
			{
				if (!File.Exists(pathFile))
				{
					return "";
				}
				XDocument xDocument = XDocument.Load(pathFile);
				AttributeValueMatcher attributeValueMatcher = new AttributeValueMatcher();
				attributeValueMatcher.findAttribute = findAttribute;
				attributeValueMatcher.findAttributeValue = findValue;
				XElement xElement = xDocument.Descendants().FirstOrDefault(attributeValueMatcher.MatchAttribute);
				if (xElement == null)
				{
					AttributeContainsMatcher attributeContainsMatcher = new AttributeContainsMatcher();
					attributeContainsMatcher.attr = findAttribute;
					attributeContainsMatcher.valueAttr = findValue;
					xElement = xDocument.Descendants().FirstOrDefault(attributeContainsMatcher.MatchAttributeValue);
				}
				if (xElement == null || xElement.Attribute(getAttribute) == null)
				{
					return "";
				}
				return xElement.Attribute(getAttribute).Value;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				return "";
			}
		}

		/// <summary>
		/// The name of a budget sub-item (INTERFACE_INI\DM_TIEU_MUC.xml, Item MaTM/TenTM) in force
		/// at a date; an Item with StartDate/EndDate ("dd/MM/yyyy") counts only inside them.
		/// </summary>
		public static string GetTenTmByMaTm(string maTm, DateTime ngay)
		{
			try
			{
				string text = HTKKConfig.INTERFACE_INI + "\\DM_TIEU_MUC.xml";
				if (HTKKFormater.isNullString(maTm) || !File.Exists(text))
				{
					return "";
				}
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.Load(text);
				foreach (XmlNode item in xmlDocument.GetElementsByTagName("Item"))
				{
					if (item.Attributes["MaTM"] == null || item.Attributes["MaTM"].Value != maTm)
					{
						continue;
					}
					if (item.Attributes["StartDate"] != null && !HTKKFormater.isNullString(item.Attributes["StartDate"].Value) && ngay < DateTime.ParseExact(item.Attributes["StartDate"].Value, "dd/MM/yyyy", CultureInfo.InvariantCulture))
					{
						continue;
					}
					if (item.Attributes["EndDate"] != null && !HTKKFormater.isNullString(item.Attributes["EndDate"].Value) && ngay > DateTime.ParseExact(item.Attributes["EndDate"].Value, "dd/MM/yyyy", CultureInfo.InvariantCulture))
					{
						continue;
					}
					return item.Attributes["TenTM"].Value;
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
			return "";
		}

		public static string GetTenTieuMucTuMa(string maTieuMuc, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			try
			{
				return GetTenTmByMaTm(maTieuMuc, GetNgayDauKyKeKhai(TTinChung, PeriodInfo));
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				return "";
			}
		}

		/// <summary>
		/// The budget sub-item of a goods code for a kind of tax ("TTDB", "BVMT", "PBVMT"), from
		/// INTERFACE_INI\Catalogue_MaTieuMuc_&lt;kind&gt;.xml (Item Ma/MaTM).
		/// </summary>
		public static string GetMaTieuMucByMaHH(string maHH, string loai)
		{
			return GetValueInDm(HTKKConfig.INTERFACE_INI + "\\Catalogue_MaTieuMuc_" + loai + ".xml", "Ma", maHH, "MaTM");
		}

		/// <summary>
		/// The description of a code in a list of the common catalogue
		/// (INTERFACE_INI\DM_DUNG_CHUNG.xml, Map[@Controltype]/*[@Value="code###description"]).
		/// </summary>
		public static string getThuSuatByMa(string ma, string controlType)
		{
			try
			{
				string filePath = HTKKConfig.INTERFACE_INI + "\\DM_DUNG_CHUNG.xml";
				if (!File.Exists(filePath))
				{
					return "";
				}
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.Load(filePath);
				foreach (XmlNode item in xmlDocument.GetElementsByTagName("Map"))
				{
					if (item.Attributes["Controltype"].Value != controlType)
					{
						continue;
					}
					foreach (XmlNode childNode in item.ChildNodes)
					{
						if (childNode.Attributes == null || childNode.Attributes["Value"] == null)
						{
							continue;
						}
						string[] valueParts = Regex.Split(childNode.Attributes["Value"].Value, "###");
						if (valueParts[0] == ma)
						{
							return valueParts[1];
						}
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
			return "";
		}

		/// <summary>
		/// Puts the parents of an item (by macha, up to the root) into both lookups before it, in
		/// the same shape the callers give the item itself.
		/// </summary>
		public static void GetParentDanhMuc(ref Dictionary<string, string> dicTmp, ref Dictionary<string, string[]> dic, string macha, List<CatalogItem> items)
		{
			if (HTKKFormater.isNullString(macha) || items == null)
			{
				return;
			}
			CatalogItem catalogItem = items.Find((CatalogItem x) => x.ma == macha) ?? items.Find((CatalogItem x) => x.id == macha);
			if (catalogItem == null)
			{
				return;
			}
			if (catalogItem.macha != macha)
			{
				GetParentDanhMuc(ref dicTmp, ref dic, catalogItem.macha, items);
			}
			string[] entry = new string[7] { catalogItem.id, catalogItem.ma, catalogItem.ten, catalogItem.dvt, catalogItem.thuesuat, "0", "1" };
			string displayName = entry[2];
			if (!string.IsNullOrEmpty(catalogItem.thuesuat))
			{
				displayName = displayName + " (" + catalogItem.thuesuat + " %)";
			}
			if (!dicTmp.ContainsKey(entry[1]))
			{
				dicTmp.Add(entry[1], displayName);
			}
			if (!dic.ContainsKey(displayName))
			{
				dic.Add(displayName, entry);
			}
		}

		/// <summary>
		/// The unit prices set by the province (the catalogues in pathDonGiaTinh, under
		/// INTERFACE_INI) in force at the start of the period.
		/// </summary>
		public static List<CatalogItem> getDmTaiNguyenForTinh(List<string> pathDonGiaTinh, HTKKPeriodInfo PeriodInfo)
		{
			List<CatalogItem> validItems = new List<CatalogItem>();
			try
			{
				if (pathDonGiaTinh == null)
				{
					return validItems;
				}
				DateTime ngayDauKy = GetNgayDauKyKeKhai(null, PeriodInfo);
				HTKKSerializer.Serializer serializer = new HTKKSerializer.Serializer();
				foreach (string item in pathDonGiaTinh)
				{
					string filePath = File.Exists(item) ? item : (HTKKConfig.INTERFACE_INI + "\\" + item);
					if (!File.Exists(filePath))
					{
						continue;
					}
					danhmuc danhmuc = serializer.Deserialize<danhmuc>(File.ReadAllText(filePath));
					if (danhmuc == null || danhmuc.items == null)
					{
						continue;
					}
					foreach (CatalogItem catalogItem in danhmuc.items)
					{
						DateTime dateTime;
						if ((HTKKFormater.isNullString(catalogItem.cqthltu) || !DateTime.TryParseExact(catalogItem.cqthltu, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime) || dateTime <= ngayDauKy) && (HTKKFormater.isNullString(catalogItem.cqthlden) || !DateTime.TryParseExact(catalogItem.cqthlden, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime) || dateTime >= ngayDauKy))
						{
							validItems.Add(catalogItem);
						}
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
			return validItems;
		}

		/// <summary>
		/// Among items of one name, an item that differs from the others by code or price keeps
		/// its place with the code and price added to its name; plain repeats give null.
		/// </summary>
		public static CatalogItem getTaiNguyenForCombobox(CatalogItem item, List<CatalogItem> lstCungTen)
		{
			if (lstCungTen.FindAll((CatalogItem x) => x.ma != item.ma || x.cqtgia != item.cqtgia).Count == 0)
			{
				return null;
			}
			item.ten = item.ten + " (" + item.ma + (HTKKFormater.isNullString(item.cqtgia) ? "" : (" - " + item.cqtgia)) + ")";
			return item;
		}

		/// <summary>
		/// List of formula cells the user may overwrite, for a form: MapCongThuc.xml,
		/// Root/Map[@ID=menuID]/* with the attributes of MapCongThuc.
		/// </summary>
		public static List<MapCongThuc> MapCongThucChoSua(string menuID)
		{
			List<MapCongThuc> list = new List<MapCongThuc>();
			try
			{
				if (!File.Exists("MapCongThuc.xml"))
				{
					return list;
				}
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.Load("MapCongThuc.xml");
				XmlNode xmlNode = xmlDocument.SelectSingleNode("Root/Map[@ID='" + menuID + "']");
				if (xmlNode == null)
				{
					return list;
				}
				foreach (XmlNode childNode in xmlNode.ChildNodes)
				{
					if (childNode.Attributes != null)
					{
						MapCongThuc mapCongThuc = new MapCongThuc();
						if (childNode.Attributes["Dynamic"] != null)
						{
							mapCongThuc.Dynamic = ConvertHelpers.ConvertToInt(childNode.Attributes["Dynamic"].Value, -1);
						}
						if (childNode.Attributes["SheetIndex"] != null)
						{
							mapCongThuc.SheetIndex = ConvertHelpers.ConvertToInt(childNode.Attributes["SheetIndex"].Value, -1);
						}
						if (childNode.Attributes["MCTPath"] != null)
						{
							mapCongThuc.MCTPath = childNode.Attributes["MCTPath"].Value;
						}
						if (childNode.Attributes["Formula"] != null)
						{
							mapCongThuc.Formula = childNode.Attributes["Formula"].Value;
						}
						if (childNode.Attributes["TablePath"] != null)
						{
							mapCongThuc.TablePath = childNode.Attributes["TablePath"].Value;
						}
						if (childNode.Attributes["References"] != null)
						{
							mapCongThuc.References = childNode.Attributes["References"].Value;
						}
						list.Add(mapCongThuc);
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
			return list;
		}

		/// <summary>
		/// Opens a list template (INTERFACE_TEMPLATES\excel\&lt;name&gt;) from a copy in the temp
		/// folder.
		/// </summary>
		public static void ShowBangKe(string sFileName)
		{
			try
			{
				string text = Path.GetTempPath() + sFileName;
				File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\Excel\\" + sFileName, text, true);
				Process.Start(text);
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				frmMessage frmMessage = new frmMessage("0433", "3", "", "Thông báo");
				frmMessage.ShowDialog();
			}
		}

		#endregion

		#region Địa bàn, cơ quan thuế

		public static string GetMaTinhMoiByMaTinhCu(string maTinhCu)
		{
			return HTKKWinDictionaryDiaDanh.GetMaTinhMoiByMaTinhCu(maTinhCu);
		}

		/// <summary>
		/// The wards (code, name) of the tax office's province that the office serves.
		/// </summary>
		public static Dictionary<string, string> GetDsXaTheoMaCQT(string maCQT)
		{
			Dictionary<string, string> wardNames = new Dictionary<string, string>();
			try
			{
				CqtMatcher cqtMatcher = new CqtMatcher();
				cqtMatcher.maCQT = maCQT;
				List<DiaBanXa> wards = HTKKWinDictionaryDiaDanh._diaBanXa.FindAll(cqtMatcher.MatchWardPrefix);
				List<CQTDiaBan> cqtDiaBans = HTKKWinDictionaryDiaDanh._cqtDiaBan.FindAll(cqtMatcher.MatchCqtCode);
				CqtWardMatcher cqtWardMatcher = new CqtWardMatcher();
				cqtWardMatcher.cqtMatcher = cqtMatcher;
				foreach (CQTDiaBan item in cqtDiaBans)
				{
					cqtWardMatcher.itemCqt = item;
					DiaBanXa diaBanXa = wards.Find(cqtWardMatcher.MatchWardOfCqt);
					if (diaBanXa != null && !wardNames.ContainsKey(diaBanXa.MaXa))
					{
						wardNames.Add(diaBanXa.MaXa, diaBanXa.TenXa);
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
			return wardNames;
		}

		/// <summary>
		/// The provincial tax departments (code ending in "00", with its name) serving a ward.
		/// </summary>
		public static Dictionary<string, string> loadCqtCapCucTheoDiaBanXa(string maXa)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			foreach (CQTDiaBan item in HTKKWinDictionaryDiaDanh._cqtDiaBan)
			{
				if (item.MaXa == maXa && item.MaCQT.EndsWith("00") && !dictionary.ContainsKey(item.MaCQT))
				{
					dictionary.Add(item.MaCQT, item.TenCQT);
				}
			}
			return dictionary;
		}

		/// <summary>
		/// The other tax offices serving a ward.
		/// </summary>
		public static Dictionary<string, string> loadCqtCapChiCucTheoDiaBanXa(string maXa)
		{
			return loadCqtCapChiCucTheoDiaBanXa("", maXa);
		}

		/// <summary>
		/// The tax offices under a provincial department (same first three characters) serving a
		/// ward.
		/// </summary>
		public static Dictionary<string, string> loadCqtCapChiCucTheoDiaBanXa(string maCqtCapCuc, string maXa)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			string value = (maCqtCapCuc.Length >= 3) ? maCqtCapCuc.Substring(0, 3) : "";
			foreach (CQTDiaBan item in HTKKWinDictionaryDiaDanh._cqtDiaBan)
			{
				if (item.MaXa == maXa && !item.MaCQT.EndsWith("00") && item.MaCQT.StartsWith(value) && !dictionary.ContainsKey(item.MaCQT))
				{
					dictionary.Add(item.MaCQT, item.TenCQT);
				}
			}
			return dictionary;
		}

		/// <summary>
		/// Whether the office chosen for the period is in the province of the office managing
		/// the head office.
		/// </summary>
		public static bool checkCqtCungTinhNoiDongCSC(HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			string maCQTNoiNop = TTinChung.maCQTNoiNop;
			string maCQTQuanLy = PeriodInfo.maCQTQuanLy;
			if (HTKKFormater.isNullString(maCQTQuanLy) || HTKKFormater.isNullString(maCQTNoiNop) || maCQTQuanLy.Length < 3 || maCQTNoiNop.Length < 3)
			{
				return true;
			}
			return maCQTQuanLy.Substring(0, 3) == maCQTNoiNop.Substring(0, 3);
		}

		private static string GetMaTinh(string tinh)
		{
			string result;
			if (!HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP.ContainsKey(tinh) && HTKKWinDictionaryDiaDanh.dicTinhTP.TryGetValue(tinh, out result))
			{
				return result;
			}
			return tinh;
		}

		/// <summary>
		/// Province, district and ward (codes or names) of the three-level map: the district lies
		/// in the province and the ward in the district.
		/// </summary>
		public static bool ValidateDiaBan(string tinh, string huyen, string xa)
		{
			try
			{
				string[] districts;
				if (!HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP.TryGetValue(GetMaTinh(tinh), out districts))
				{
					return false;
				}
				string districtName;
				string district = HTKKWinDictionaryDiaDanh.dicQuanHuyen.TryGetValue(huyen, out districtName) ? districtName : huyen;
				if (!districts.Contains(district))
				{
					return false;
				}
				if (HTKKFormater.isNullString(xa))
				{
					return true;
				}
				string districtCode = HTKKWinDictionaryDiaDanh.dicQuanHuyen.ContainsKey(huyen) ? huyen : HTKKWinDictionaryDiaDanh.getMaQuanHuyen(huyen, GetMaTinh(tinh));
				string[] wards;
				if (!HTKKWinDictionaryDiaDanh.dicPhuongXaByQuanHuyen.TryGetValue(districtCode, out wards))
				{
					return false;
				}
				string wardName;
				string ward = HTKKWinDictionaryDiaDanh.dicPhuongXa.TryGetValue(xa, out wardName) ? wardName : xa;
				return wards.Contains(ward);
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				return false;
			}
		}

		/// <summary>
		/// Ward and province of the two-level map (the ward lies in the province); an address on
		/// the three-level map is checked by ValidateDiaBan.
		/// </summary>
		public static bool ValidateDiaBan2Cap(string xa, string huyen, string tinh)
		{
			if (HTKKFormater.isNullString(xa) || HTKKFormater.isNullString(tinh))
			{
				return true;
			}
			string maTinh = GetMaTinh(tinh);
			if (HTKKWinDictionaryDiaDanh._diaBanXa.Exists((DiaBanXa x) => (x.MaXa == xa || x.TenXa == xa) && (x.MaTinh == maTinh || x.MaTinh == tinh)))
			{
				return true;
			}
			return !HTKKFormater.isNullString(huyen) && ValidateDiaBan(tinh, huyen, xa);
		}

		/// <summary>
		/// The taxpayer's data from DATAFILES\&lt;mst&gt;\Header.xml (Cell PropertyInfo/Value) in a
		/// TTinChung; read again when isReload, else kept from the last read.
		/// </summary>
		public static HTKKCMCTTinChungInfo GetHeaderInfo(string mst, bool isReload)
		{
			HTKKCMCTTinChungInfo headerInfo;
			if (!isReload && dicHeaderInfo.TryGetValue(mst, out headerInfo))
			{
				return headerInfo;
			}
			headerInfo = new HTKKCMCTTinChungInfo();
			headerInfo.mst = mst;
			try
			{
				string headerPath = HTKKConfig.DATAFILES + "\\" + mst + "\\Header.xml";
				if (File.Exists(headerPath))
				{
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.Load(headerPath);
					foreach (XmlNode item in xmlDocument.GetElementsByTagName("Cell"))
					{
						if (item.Attributes["PropertyInfo"] == null || HTKKFormater.isNullString(item.Attributes["PropertyInfo"].Value))
						{
							continue;
						}
						PropertyInfo property = typeof(HTKKCMCTTinChungInfo).GetProperty(item.Attributes["PropertyInfo"].Value);
						if (property != null && property.CanWrite && property.PropertyType == typeof(string))
						{
							property.SetValue(headerInfo, item.Attributes["Value"].Value, null);
						}
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
			dicHeaderInfo[mst] = headerInfo;
			return headerInfo;
		}

		#endregion

		#region Hóa đơn, biên lai, tem

		/// <summary>
		/// An invoice number in seven digits: "15" gives "0000015".
		/// </summary>
		public static string FormatSoHD(string soHD)
		{
			if (HTKKFormater.isNullString(soHD))
			{
				return "";
			}
			soHD = soHD.Trim();
			if (Regex.IsMatch(soHD, "^[0-9]+$"))
			{
				return soHD.PadLeft(7, '0');
			}
			return soHD;
		}

		public static string FormatKyHieu(string kyHieu)
		{
			if (kyHieu == null)
			{
				return "";
			}
			return kyHieu.Trim().ToUpper();
		}

		public static string FormatKyHieuBLP(string kyHieu)
		{
			if (kyHieu == null)
			{
				return "";
			}
			return kyHieu.Trim().ToUpper();
		}

		/// <summary>
		/// An invoice template ("01GTKT3/001": type, number of copies, "/", number): "1" when the
		/// form is wrong or does not start with the invoice type, "2" when it is an electronic
		/// template (0 copies) whose series must end in "E", else "0".
		/// </summary>
		public static string CheckMauSoHD(string mauSo, string loaiHD, string maLoaiHD)
		{
			if (HTKKFormater.isNullString(mauSo))
			{
				return "1";
			}
			mauSo = mauSo.Trim().ToUpper();
			if (!Regex.IsMatch(mauSo, "^[0-9A-Z]{6}[0-9]/[0-9]{3}$") || mauSo.EndsWith("000"))
			{
				return "1";
			}
			if (!HTKKFormater.isNullString(maLoaiHD) && maLoaiHD.Trim().Length == 6 && !mauSo.StartsWith(maLoaiHD.Trim().ToUpper()))
			{
				return "1";
			}
			if (mauSo[6] == '0')
			{
				return "2";
			}
			return "0";
		}

		/// <summary>
		/// "3" when an electronic series (ending in "E") goes with a template of more than 0
		/// copies, else "0".
		/// </summary>
		public static string CheckSoLienHDDT(string mauSo, string loaiHD, string maLoaiHD, string kyHieu)
		{
			if (HTKKFormater.isNullString(mauSo) || HTKKFormater.isNullString(kyHieu) || !kyHieu.Trim().ToUpper().EndsWith("E"))
			{
				return "0";
			}
			mauSo = mauSo.Trim();
			if (mauSo.Length > 6 && char.IsDigit(mauSo[6]) && mauSo[6] != '0')
			{
				return "3";
			}
			return "0";
		}

		/// <summary>
		/// An invoice series ("AA/14P": two letters, "/", the year's last two digits, P, T or E):
		/// "1" when the form is wrong, "2" when the year is later than this year, else "0".
		/// </summary>
		public static string CheckSoHD(string kyHieu, string loaiHD)
		{
			if (HTKKFormater.isNullString(kyHieu))
			{
				return "1";
			}
			kyHieu = kyHieu.Trim().ToUpper();
			if (!Regex.IsMatch(kyHieu, "^[A-Z]{2}/[0-9]{2}[PTE]$"))
			{
				return "1";
			}
			if (int.Parse(kyHieu.Substring(3, 2)) > DateTime.Now.Year % 100)
			{
				return "2";
			}
			return "0";
		}

		/// <summary>
		/// A receipt template ("01BLP0-001"): "1" when the form is wrong, "2" when it is an
		/// electronic template (0 copies) whose series must end in "E", else "0".
		/// </summary>
		public static string CheckMauSoBLP(string mauSo, string loaiBL, string maLoaiBL)
		{
			if (HTKKFormater.isNullString(mauSo))
			{
				return "1";
			}
			mauSo = mauSo.Trim().ToUpper();
			Match match = Regex.Match(mauSo, "^[0-9A-Z]{5,6}([0-9])[-/][0-9]{3}$");
			if (!match.Success || mauSo.EndsWith("000"))
			{
				return "1";
			}
			if (match.Groups[1].Value == "0")
			{
				return "2";
			}
			return "0";
		}

		/// <summary>
		/// "3" when an electronic receipt series (ending in "E") goes with a template of more than
		/// 0 copies, else "0".
		/// </summary>
		public static string CheckSoLienBLPDT(string mauSo, string maLoaiBL, string kyHieu)
		{
			if (HTKKFormater.isNullString(mauSo) || HTKKFormater.isNullString(kyHieu) || !kyHieu.Trim().ToUpper().EndsWith("E"))
			{
				return "0";
			}
			Match match = Regex.Match(mauSo.Trim(), "^[0-9A-Za-z]{5,6}([0-9])[-/]");
			if (match.Success && match.Groups[1].Value != "0")
			{
				return "3";
			}
			return "0";
		}

		/// <summary>
		/// A receipt series: from 2017 "AA-17P" (two letters, "-", the year's last two digits, P,
		/// T or E), before it "AA/2016P" or "AA/16P". "1" when the form is wrong, "2" when the
		/// year is later than this year, else "0".
		/// </summary>
		public static string CheckSoBLP(string kyHieu, string maLoaiBL, bool isTuNam2017)
		{
			if (HTKKFormater.isNullString(kyHieu))
			{
				return "1";
			}
			kyHieu = kyHieu.Trim().ToUpper();
			Match match = isTuNam2017 ? Regex.Match(kyHieu, "^[A-Z]{2}-([0-9]{2})[PTE]$") : Regex.Match(kyHieu, "^[A-Z]{2}/([0-9]{2}|[0-9]{4})[PTE]$");
			if (!match.Success)
			{
				return "1";
			}
			int num = int.Parse(match.Groups[1].Value);
			if (num > ((match.Groups[1].Value.Length == 2) ? (DateTime.Now.Year % 100) : DateTime.Now.Year))
			{
				return "2";
			}
			return "0";
		}

		/// <summary>
		/// A liquor stamp number: "1" when it is not two letters and digits, "2" when it is not 10
		/// characters long, else "0".
		/// </summary>
		public static string CheckSoTemRuou(string soTem)
		{
			if (HTKKFormater.isNullString(soTem))
			{
				return "1";
			}
			soTem = soTem.Trim().ToUpper();
			if (!Regex.IsMatch(soTem, "^[A-Z]{2}[0-9]+$"))
			{
				return "1";
			}
			if (soTem.Length != 10)
			{
				return "2";
			}
			return "0";
		}

		/// <summary>
		/// A withholding certificate number: "1" when it is longer than 50 characters, "2" when it
		/// holds a character other than letters, digits, "/", "-", "_" and ".", else "0".
		/// </summary>
		public static string CheckSoChungTu(string soChungTu)
		{
			soChungTu = soChungTu.Trim();
			if (soChungTu.Length > 50)
			{
				return "1";
			}
			if (!Regex.IsMatch(soChungTu, "^[A-Za-z0-9/_.-]+$"))
			{
				return "2";
			}
			return "0";
		}

		/// <summary>
		/// The numbers of a list such as "1;3;5-9" (";" or "," between items, "-" for a range);
		/// null when the text is not such a list.
		/// </summary>
		private static List<long> GetDanhSachSo(string value)
		{
			List<long> numbers = new List<long>();
			if (HTKKFormater.isNullString(value))
			{
				return numbers;
			}
			string[] items = value.Split(new char[2] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string part in items)
			{
				Match match = Regex.Match(part.Trim(), "^([0-9]+)(-([0-9]+))?$");
				if (!match.Success)
				{
					return null;
				}
				long first = long.Parse(match.Groups[1].Value);
				long last = match.Groups[3].Success ? long.Parse(match.Groups[3].Value) : first;
				if (last < first)
				{
					return null;
				}
				for (long number = first; number <= last; number++)
				{
					numbers.Add(number);
				}
			}
			return numbers;
		}

		public static bool isDuLieuHL(string value)
		{
			return GetDanhSachSo(value) != null;
		}

		/// <summary>
		/// How many numbers a list such as "1;3;5-9" holds ("7"); "0" for an empty or wrong list.
		/// </summary>
		public static string GetSoLuongHD(string value)
		{
			List<long> danhSachSo = GetDanhSachSo(value);
			if (danhSachSo == null)
			{
				return "0";
			}
			return danhSachSo.Count.ToString();
		}

		/// <summary>
		/// "-1" when a number of the list lies outside the range of the two bounds, else "0".
		/// </summary>
		public static string checkHDXoa(string tuSo, string denSo, string danhSach)
		{
			List<long> danhSachSo = GetDanhSachSo(danhSach);
			if (danhSachSo == null)
			{
				return "-1";
			}
			long tuSoValue;
			long denSoValue;
			long.TryParse(tuSo.Trim(), out tuSoValue);
			long.TryParse(denSo.Trim(), out denSoValue);
			long min = Math.Min(tuSoValue, denSoValue);
			long max = Math.Max(tuSoValue, denSoValue);
			if (danhSachSo.Exists((long x) => x < min || x > max))
			{
				return "-1";
			}
			return "0";
		}

		/// <summary>
		/// Numbers repeated between the deleted, lost and destroyed lists: "1" between the first
		/// two, "2" between the first and the third, "3" between the last two, "4" more than one
		/// of these, else "0".
		/// </summary>
		public static string checkTrungXoa(string soXoa, string soMat, string soHuy)
		{
			List<long> xoaList = GetDanhSachSo(soXoa) ?? new List<long>();
			List<long> matList = GetDanhSachSo(soMat) ?? new List<long>();
			List<long> huyList = GetDanhSachSo(soHuy) ?? new List<long>();
			List<string> repeats = new List<string>();
			if (xoaList.Intersect(matList).Any())
			{
				repeats.Add("1");
			}
			if (xoaList.Intersect(huyList).Any())
			{
				repeats.Add("2");
			}
			if (huyList.Intersect(matList).Any())
			{
				repeats.Add("3");
			}
			if (repeats.Count > 1)
			{
				return "4";
			}
			if (repeats.Count != 1)
			{
				return "0";
			}
			return repeats[0];
		}

		/// <summary>
		/// State of one from/to pair: "0" empty, "1" from missing, "2" to missing, "3" not numbers
		/// or to before from, "4" right.
		/// </summary>
		private static string CheckTuSoDenSo(string tuSo, string denSo)
		{
			bool noTuSo = HTKKFormater.isNullString(tuSo);
			bool noDenSo = HTKKFormater.isNullString(denSo);
			if (noTuSo && noDenSo)
			{
				return "0";
			}
			if (noTuSo)
			{
				return "1";
			}
			if (noDenSo)
			{
				return "2";
			}
			if (!Regex.IsMatch(tuSo.Trim(), "^[0-9]+$") || !Regex.IsMatch(denSo.Trim(), "^[0-9]+$") || long.Parse(denSo.Trim()) < long.Parse(tuSo.Trim()))
			{
				return "3";
			}
			return "4";
		}

		/// <summary>
		/// The opening-stock and bought ranges: [0] which are filled ("1" stock, "2" bought, "3"
		/// both, "0" none), [1] and [2] the state of each (see CheckTuSoDenSo), [3] "1" when both
		/// are right and the stock range runs into the bought one.
		/// </summary>
		public static string[] checkSoTonSoPH(string tuSoTon, string denSoTon, string tuSoMua, string denSoMua)
		{
			string[] array = new string[4] { "0", "0", "0", "0" };
			array[1] = CheckTuSoDenSo(tuSoTon, denSoTon);
			array[2] = CheckTuSoDenSo(tuSoMua, denSoMua);
			if (array[1] != "0" && array[2] != "0")
			{
				array[0] = "3";
			}
			else if (array[1] != "0")
			{
				array[0] = "1";
			}
			else if (array[2] != "0")
			{
				array[0] = "2";
			}
			if (array[1] == "4" && array[2] == "4" && long.Parse(denSoTon.Trim()) >= long.Parse(tuSoMua.Trim()))
			{
				array[3] = "1";
			}
			return array;
		}

		/// <summary>
		/// The whole range of the opening-stock and bought ranges: {first number, last number,
		/// count}; "-1" first when neither range is right.
		/// </summary>
		public static string[] getTusoDenso(string tuSoTon, string denSoTon, string tuSoMua, string denSoMua)
		{
			bool tonValid = CheckTuSoDenSo(tuSoTon, denSoTon) == "4";
			bool muaValid = CheckTuSoDenSo(tuSoMua, denSoMua) == "4";
			if (!tonValid && !muaValid)
			{
				return new string[3] { "-1", "-1", "0" };
			}
			long count = 0L;
			if (tonValid)
			{
				count += long.Parse(denSoTon.Trim()) - long.Parse(tuSoTon.Trim()) + 1;
			}
			if (muaValid)
			{
				count += long.Parse(denSoMua.Trim()) - long.Parse(tuSoMua.Trim()) + 1;
			}
			return new string[3]
			{
				tonValid ? tuSoTon.Trim() : tuSoMua.Trim(),
				muaValid ? denSoMua.Trim() : denSoTon.Trim(),
				count.ToString()
			};
		}

		#endregion

		#region Tệp dữ liệu

		/// <summary>
		/// "&lt;folder&gt;\&lt;name&gt;_&lt;version without dots&gt;.&lt;ext&gt;".
		/// </summary>
		public static string GetXMLFileName(string folder, string name, string version, string ext)
		{
			string text = (folder.EndsWith("\\") || folder.EndsWith("/")) ? "" : "\\";
			return folder + text + name + "_" + version.Replace(".", "") + "." + ext;
		}

		/// <summary>
		/// The Value of the Cell with the given CellID in a data file; "" when there is none.
		/// </summary>
		public static string GetValueInXml(string pathFile, string cellId)
		{
			try
			{
				if (!File.Exists(pathFile))
				{
					return "";
				}
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.Load(pathFile);
				XmlNode xmlNode = xmlDocument.SelectSingleNode("//Cell[@CellID='" + cellId + "']");
				if (xmlNode == null || xmlNode.Attributes["Value"] == null)
				{
					return "";
				}
				return xmlNode.Attributes["Value"].Value;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				return "";
			}
		}

		/// <summary>
		/// The Values of the Cells with the given CellIDs in a data file, by CellID.
		/// </summary>
		public static Dictionary<string, string> GetValueInXml(string pathFile, List<string> lstCellId)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			try
			{
				if (!File.Exists(pathFile))
				{
					return dictionary;
				}
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.Load(pathFile);
				foreach (XmlNode item in xmlDocument.GetElementsByTagName("Cell"))
				{
					if (item.Attributes["CellID"] != null && item.Attributes["Value"] != null && lstCellId.Contains(item.Attributes["CellID"].Value) && !dictionary.ContainsKey(item.Attributes["CellID"].Value))
					{
						dictionary.Add(item.Attributes["CellID"].Value, item.Attributes["Value"].Value);
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
			return dictionary;
		}

		/// <summary>
		/// The rows of the first table of a data file whose RowInfo holds the given CellIDs: one
		/// dictionary a RowData, by CellID.
		/// </summary>
		public static List<Dictionary<string, string>> GetRowDataValueInXml(string pathFile, List<string> lstCellId)
		{
			List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
			try
			{
				if (!File.Exists(pathFile))
				{
					return rows;
				}
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.Load(pathFile);
				foreach (XmlNode section in xmlDocument.SelectNodes("Sections/Section"))
				{
					XmlNodeList xmlNodeList = section.SelectNodes("RowInfo/Cell");
					Dictionary<int, string> cellIdByColumn = new Dictionary<int, string>();
					for (int i = 0; i < xmlNodeList.Count; i++)
					{
						if (xmlNodeList[i].Attributes["CellID"] != null && lstCellId.Contains(xmlNodeList[i].Attributes["CellID"].Value))
						{
							cellIdByColumn.Add(i, xmlNodeList[i].Attributes["CellID"].Value);
						}
					}
					if (cellIdByColumn.Count == 0)
					{
						continue;
					}
					foreach (XmlNode rowData in section.SelectNodes("RowData"))
					{
						Dictionary<string, string> rowValues = new Dictionary<string, string>();
						string[] values = rowData.InnerText.Split(new string[1] { "###" }, StringSplitOptions.None);
						for (int j = 0; j < values.Length; j++)
						{
							if (cellIdByColumn.ContainsKey(j))
							{
								rowValues.Add(cellIdByColumn[j], values[j]);
							}
						}
						rows.Add(rowValues);
					}
					return rows;
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
			return rows;
		}

		/// <summary>
		/// Name of a saved file of a period: "&lt;DataFile&gt;_&lt;MMyyyy&gt;_&lt;version&gt;" for a month,
		/// "&lt;DataFile&gt;_Q&lt;qyyyy padded to 6&gt;_&lt;version&gt;" for a quarter, as the save names
		/// them.
		/// </summary>
		private static string GetFileNameKy(HTKKCMCToKhaiInfo toKhaiInfo, string kieuKy, int ky, int nam)
		{
			string text = toKhaiInfo.SheetInfos[0].DataFile + "_";
			text = ((!(kieuKy == "Q")) ? (text + ky.ToString().PadLeft(2, '0') + nam) : (text + "Q" + (ky.ToString() + nam).PadLeft(6, '0')));
			return text + "_" + toKhaiInfo.VersionXML.Replace(".", "");
		}

		/// <summary>
		/// The saved file of the quarter before a quarterly period; "" for other periods.
		/// </summary>
		public static string GetPreperiodFileName_Quy(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo tokhaiInfo)
		{
			try
			{
				if (periodInfo.KieuKy != "Q")
				{
					return "";
				}
				DateTime dateTime = GetNgayDauQuy(int.Parse(periodInfo.Quy), int.Parse(periodInfo.Nam)).AddMonths(-3);
				return GetFileNameKy(tokhaiInfo, "Q", (dateTime.Month - 1) / 3 + 1, dateTime.Year);
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				return "";
			}
		}

		/// <summary>
		/// The saved files the period before may have: a month, and the quarter, that end just
		/// before the period starts. Without the version, since the names are searched for in the
		/// file names.
		/// </summary>
		public static List<string> GetPreperiodFileName_ThangQuy(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo)
		{
			List<string> list = new List<string>();
			try
			{
				DateTime dateTime;
				if (periodInfo.KieuKy == "M")
				{
					dateTime = new DateTime(int.Parse(periodInfo.Nam), int.Parse(periodInfo.Thang), 1).AddMonths(-1);
				}
				else
				{
					if (!(periodInfo.KieuKy == "Q"))
					{
						return list;
					}
					dateTime = GetNgayDauQuy(int.Parse(periodInfo.Quy), int.Parse(periodInfo.Nam)).AddMonths(-1);
				}
				string str = toKhaiInfo.SheetInfos[0].DataFile + "_";
				list.Add(str + dateTime.Month.ToString().PadLeft(2, '0') + dateTime.Year + "_");
				if (dateTime.Month % 3 == 0)
				{
					list.Add(str + "Q" + (((dateTime.Month - 1) / 3 + 1).ToString() + dateTime.Year).PadLeft(6, '0') + "_");
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
			return list;
		}

		/// <summary>
		/// The saved file of the month (loai 0) or of the quarter (loai 1) holding the month before
		/// the period.
		/// </summary>
		public static List<string> GetPreperiodFileName_ThangAndQuy(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, int loai)
		{
			List<string> list = new List<string>();
			try
			{
				DateTime dateTime = GetNgayDauKyKeKhai(null, periodInfo).AddMonths(-1);
				if (loai == 0)
				{
					list.Add(GetFileNameKy(toKhaiInfo, "M", dateTime.Month, dateTime.Year));
				}
				else
				{
					list.Add(GetFileNameKy(toKhaiInfo, "Q", (dateTime.Month - 1) / 3 + 1, dateTime.Year));
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
			return list;
		}

		/// <summary>
		/// Fills the old tax code nodes of an export ("...mstCu") left empty with the code beside
		/// them ("...mst").
		/// </summary>
		public static void FillDataMstCu(XmlNode xmlNode)
		{
			foreach (XmlNode item in xmlNode.SelectNodes("//*"))
			{
				if (item.LocalName.EndsWith("mstCu", StringComparison.OrdinalIgnoreCase) && item.ChildNodes.Count <= 1 && HTKKFormater.isNullString(item.InnerText) && item.ParentNode != null)
				{
					string text = item.LocalName.Substring(0, item.LocalName.Length - 2);
					foreach (XmlNode childNode in item.ParentNode.ChildNodes)
					{
						if (childNode.LocalName == text)
						{
							item.InnerText = childNode.InnerText;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces the goods codes at a path of an export by their new codes
		/// (INTERFACE_INI\Catalogue_MaHH_Map.xml, Item MaCu/MaMoi).
		/// </summary>
		public static void ReplaceMaHH(XmlNode xmlNode, string path)
		{
			string mapPath = HTKKConfig.INTERFACE_INI + "\\Catalogue_MaHH_Map.xml";
			if (!File.Exists(mapPath))
			{
				return;
			}
			Dictionary<string, string> maMoiByMaCu = new Dictionary<string, string>();
			foreach (XElement mapItem in XDocument.Load(mapPath).Descendants("Item"))
			{
				maMoiByMaCu[(string)mapItem.Attribute("MaCu")] = (string)mapItem.Attribute("MaMoi");
			}
			string xpath = "//" + string.Join("/", path.Split('/').Select((string s) => "*[local-name()='" + s + "']").ToArray());
			foreach (XmlNode node in xmlNode.SelectNodes(xpath))
			{
				string maMoi;
				if (maMoiByMaCu.TryGetValue(node.InnerText.Trim(), out maMoi))
				{
					node.InnerText = maMoi;
				}
			}
		}

		#endregion

		public static void Log(string fnName, Exception ex)
		{
			HTKKFile.Log(fnName, ex);
		}
	}
}
