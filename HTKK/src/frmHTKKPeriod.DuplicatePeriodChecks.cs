/*
 * Decides, from the names of the .xml files already saved in the DATAFILES subfolder for
 * WinSettings.HTKKHeaderInfo.mst, whether a requested declaration period clashes with one already
 * on disk. ExistTokhaiThangQuy builds the expected name fragments for the opposite
 * monthly/quarterly form and looks for them as substrings. The three CheckKyKK methods cut period
 * bounds out of each matching file name and compare them with the requested bounds by the sign of
 * month or day differences. Every method lists the folder again on each call, shares no instance
 * state, logs any exception through HTKKFile.Log and then returns false.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Data.OleDb;
using TAX.HTKK.ComputeHash;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace HTKK
{
    public partial class frmHTKKPeriod : Form
    {
        #region ---------- -Muc dich: Kiem tra to khai thang quy da duoc tao chua hay chua TTTT----------
        /// <summary>
        /// Returns true when a file exists for the opposite kind of period: for a monthly request
        /// it looks for the quarter holding that month, and for a quarterly request it looks for
        /// any of that quarter's three months. Each fragment is sDataFile, then "_" plus
        /// GetNameNopTheoTinhCQT() when that is not empty, then "_" plus sMaHachToanVal when that
        /// is set, then the period code, the year, "_" and VersionXML with its dots removed.
        /// </summary>
        private bool ExistTokhaiThangQuy(string sDataFile, bool isThang, HTKKPeriodInfo periodInfo)
        {
            bool flag = false;
            string sMaHachToanVal = "";
            // ConvertToInt falls back to 0, so an unparsable Nam keeps sMaHachToanVal empty, just
            // as a year before 2021 does.
            if (ConvertHelpers.ConvertToInt(periodInfo.Nam, 0) >= 2021)
            {
                // The branches are tested in order and the first match wins. Two of the tests read
                // the global WinSettings.MenuID rather than periodInfo.menuID. A menu matching no
                // branch leaves the value empty, so the fragments leave out that segment.
                if (periodInfo.menuID.Equals("01") || periodInfo.menuID.Equals("D1") || periodInfo.menuID.Equals("I5")
                    || WinSettings.MenuID.Equals("Z5"))
                {
                    sMaHachToanVal = periodInfo.TieuMucHachToanVal;
                }
                else if (periodInfo.menuID.Equals("02") || periodInfo.menuID.Equals("D2"))
                {
                    sMaHachToanVal = periodInfo.MaHSDuAnDT;
                }
                else if (periodInfo.menuID.Equals("71") || periodInfo.menuID.Equals("D4")
                    || WinSettings.MenuID.Equals("Z3"))
                {
                    sMaHachToanVal = periodInfo.ThuHo;
                }
            }

            try
            {
                string sThang = periodInfo.Thang;
                int sQuy = ConvertHelpers.ConvertToInt(periodInfo.Quy, 0);
                string sNam = periodInfo.Nam;
                string _sType = "";
                string _sType2 = "";
                string _sType3 = "";
                // The files are read only from this one folder and its subfolders are not
                // searched, so the check covers only what is stored under the current mst.
                string sPath = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst;
                // GetFiles returns full paths, not bare names, and the substring tests further
                // down rely on this.
                string[] file_name_array = System.IO.Directory.GetFiles(sPath, "*.xml");
                // Only _sType is filled on the monthly path. _sType2 and _sType3 stay empty and
                // are never tested, because the loop checks isThang again.
                if (isThang)
                {
                    if (sMaHachToanVal.Equals(""))
                    {
                        // Months are compared as exact two-digit strings. Any other value, such as
                        // "1", "13" or an empty string, falls through to the fourth quarter.
                        if (sThang.Equals("01") || sThang.Equals("02") || sThang.Equals("03"))
                        {
                            // Example: sDataFile "TK", an empty GetNameNopTheoTinhCQT(), Thang
                            // "05" (caught by the next branch), Nam "2022" and VersionXML "2.0.1"
                            // give "TK_Q022022_201".
                            _sType = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_Q01" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                        }
                        else if (sThang.Equals("04") || sThang.Equals("05") || sThang.Equals("06"))
                        {
                            _sType = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_Q02" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                        }
                        else if (sThang.Equals("07") || sThang.Equals("08") || sThang.Equals("09"))
                        {
                            _sType = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_Q03" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                        }
                        else
                        {
                            _sType = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_Q04" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                        }
                    }
                    else
                    {
                        // Same quarter mapping as above, with "_" plus sMaHachToanVal inserted
                        // before the quarter code, so files saved with a different code value do
                        // not match.
                        if (sThang.Equals("01") || sThang.Equals("02") || sThang.Equals("03"))
                        {
                            _sType = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_" + sMaHachToanVal + "_Q01" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                        }
                        else if (sThang.Equals("04") || sThang.Equals("05") || sThang.Equals("06"))
                        {
                            _sType = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_" + sMaHachToanVal + "_Q02" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                        }
                        else if (sThang.Equals("07") || sThang.Equals("08") || sThang.Equals("09"))
                        {
                            _sType = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_" + sMaHachToanVal + "_Q03" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                        }
                        else
                        {
                            _sType = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_" + sMaHachToanVal + "_Q04" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                        }
                    }
                }
                else
                {
                    // A quarterly request produces three fragments, one for each month of the
                    // quarter. Finding any one of them is enough.
                    if (sMaHachToanVal.Equals(""))
                    {
                        // Quy is converted with a default of 0. A failed conversion, or any value
                        // besides 1 to 3, falls into the last branch and tests months 10 to 12.
                        if (sQuy == 1)
                        {
                            // Example: sDataFile "TK", an empty GetNameNopTheoTinhCQT(), Quy 1,
                            // Nam "2022" and VersionXML "2.0.1" give "TK_012022_201",
                            // "TK_022022_201" and "TK_032022_201".
                            _sType = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_01" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                            _sType2 = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_02" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                            _sType3 = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_03" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                        }
                        else if (sQuy == 2)
                        {
                            _sType = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_04" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                            _sType2 = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_05" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                            _sType3 = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_06" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                        }
                        else if (sQuy == 3)
                        {
                            _sType = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_07" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                            _sType2 = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_08" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                            _sType3 = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_09" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                        }
                        else
                        {
                            _sType = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_10" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                            _sType2 = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_11" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                            _sType3 = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_12" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                        }
                    }
                    else
                    {
                        if (sQuy == 1)
                        {
                            // Same as the branch without a code, with "_" plus sMaHachToanVal
                            // after the optional name part, so "TK_ABC_012022_201" is the first
                            // fragment for code "ABC".
                            _sType = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_" + sMaHachToanVal + "_01" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                            _sType2 = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_" + sMaHachToanVal + "_02" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                            _sType3 = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_" + sMaHachToanVal + "_03" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                        }
                        else if (sQuy == 2)
                        {
                            _sType = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_" + sMaHachToanVal + "_04" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                            _sType2 = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_" + sMaHachToanVal + "_05" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                            _sType3 = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_" + sMaHachToanVal + "_06" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                        }
                        else if (sQuy == 3)
                        {
                            _sType = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_" + sMaHachToanVal + "_07" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                            _sType2 = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_" + sMaHachToanVal + "_08" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                            _sType3 = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_" + sMaHachToanVal + "_09" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                        }
                        else
                        {
                            _sType = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_" + sMaHachToanVal + "_10" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                            _sType2 = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_" + sMaHachToanVal + "_11" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                            _sType3 = sDataFile + (!string.IsNullOrEmpty(WinDoWorkEvent.GetNameNopTheoTinhCQT()) ? "_" + WinDoWorkEvent.GetNameNopTheoTinhCQT() : "") + "_" + sMaHachToanVal + "_12" + sNam + "_" + periodInfo.VersionXML.Replace(".", "");
                        }
                    }
                }

                // The scan stops at the first match. flag stays false when the folder has no .xml
                // files or nothing matches.
                for (int n = 0; n < file_name_array.Length; n++)
                {
                    if (isThang)
                    {
                        // IndexOf(string) is case-sensitive and culture-sensitive. The test is ">
                        // 0" rather than ">= 0", which works because the full path puts the
                        // directory before any fragment. A longer file name that contains the
                        // fragment also counts as a match.
                        if (file_name_array[n].IndexOf(_sType) > 0)
                        {
                            flag = true;
                            break;
                        }
                    }
                    else
                    {
                        // On the quarterly path one hit among the three month fragments is enough
                        // to report an existing declaration.
                        if (file_name_array[n].IndexOf(_sType) > 0 || file_name_array[n].IndexOf(_sType2) > 0 || file_name_array[n].IndexOf(_sType3) > 0)
                        {
                            flag = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing folder or any other exception is logged and the method returns false,
                // which reads as "no existing declaration".
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return flag;
        }
        #endregion

        #region ---------- Muc dich: Kiem tra ky KK cua To khai Quy - Thang ----------
        /// <summary>
        /// Checks a requested month range (TuThang to DenThang) against every file named sDataFile
        /// followed by exactly 27 more characters. It returns true on the first file whose range
        /// overlaps the request in the same year. It returns false when a file has exactly the same
        /// bounds, when nothing overlaps, or when an exception occurs.
        /// </summary>
        private bool CheckKyKKTrung(string sDataFile, HTKKPeriodInfo periodInfo)
        {
            bool isDuplicated = false;
            try
            {
                // TuThang and DenThang have their "/" removed before comparison, so "07/2008"
                // becomes "072008", the same shape as the codes read from file names.
                string _sFrom = periodInfo.TuThang;
                string _sTo = periodInfo.DenThang;
                string _sNam = periodInfo.Nam;

                string sPath = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst;
                string[] file_name_array = System.IO.Directory.GetFiles(sPath, "*.xml");

                string[] strFileName;
                string tuky = "", denky = "";
                int soThangTuChuaTK = 0, soThangDenChuaTK = 0;
                string fileTK = "";
                for (int i = 0; i < file_name_array.Length; i++)
                {
                    // Only the part after the last backslash is kept, so the offsets below count
                    // from the start of the bare file name.
                    fileTK = file_name_array[i].Substring(file_name_array[i].LastIndexOf('\\') + 1);
                    if (fileTK.Length > 26)
                    {
                        // Checking the length first keeps the Substring call from throwing. Once
                        // the prefix equals sDataFile, the name is exactly sDataFile.Length + 27
                        // characters long, so the later Substring calls at offsets +1 and +6 stay
                        // in range.
                        if (sDataFile.Equals(fileTK.Substring(0, fileTK.Length - 27)))
                        {
                            // Example: with sDataFile "TK", the year is read from index 3 (4
                            // characters), and the 13 characters from index 8, such as
                            // "072008_102008", split into tuky "072008" and denky "102008".
                            strFileName = fileTK.Substring(sDataFile.Length + 6, 13).Split('_');
                            // When the split yields fewer than two parts, tuky and denky keep the
                            // values from an earlier file, or "" for the first file.
                            if (strFileName != null && strFileName.Length > 1)
                            {
                                tuky = strFileName[0];
                                denky = strFileName[1];
                            }

                            //Xet TK TTT chua co TK: Tu ky 7/2008 --> Chua, Den ky 10/2008 --> CHua
                            soThangTuChuaTK = DateUtils.GetSoThang(_sFrom.Replace("/", ""), tuky);
                            // All three checks read GetSoThang results as signed month differences
                            // and only use their signs. A product above 0 means the same sign, and
                            // a product of 0 or less means opposite signs or a zero.
                            soThangDenChuaTK = DateUtils.GetSoThang(denky, _sTo.Replace("/", ""));
                            // Bounds identical to the request stop the whole scan with false, even
                            // if a later file would overlap. This first test does not compare the
                            // year.
                            if (soThangTuChuaTK == 0 && soThangDenChuaTK == 0)
                            {
                                isDuplicated = false;
                                break;
                            }
                            else if (soThangTuChuaTK * soThangDenChuaTK > 0 && fileTK.Substring(sDataFile.Length + 1, 4).Equals(_sNam))
                            {
                                // Reached when both differences share a sign and the 4-character
                                // year segment at offset sDataFile.Length + 1 equals Nam, which
                                // the code treats as an overlapping range.
                                isDuplicated = true;
                                break;
                            }

                            //Xet TK TTT chua co TK: Tu ky 9/2008 --> Chua, Den ky 10/2008 --> DA co
                            soThangTuChuaTK = DateUtils.GetSoThang(_sFrom.Replace("/", ""), tuky);
                            // Second test: TuThang against both file bounds. Opposite signs or a
                            // zero mean the requested start lies on or between tuky and denky.
                            soThangDenChuaTK = DateUtils.GetSoThang(_sFrom.Replace("/", ""), denky);
                            // Example: a request starting at 09/2008 and a file covering 072008 to
                            // 102008 give differences of opposite sign, so the result is a
                            // duplicate when the years agree.
                            if (soThangTuChuaTK * soThangDenChuaTK <= 0 && fileTK.Substring(sDataFile.Length + 1, 4).Equals(_sNam))
                            {
                                isDuplicated = true;
                                break;
                            }

                            //Xet TK TTT chua co TK: Tu ky 11/2008 --> Chua, Den ky 10/2008 --> DA co
                            soThangTuChuaTK = DateUtils.GetSoThang(_sTo.Replace("/", ""), tuky);
                            // Third test: DenThang against both file bounds, so a requested end
                            // inside the file's range is also a duplicate.
                            soThangDenChuaTK = DateUtils.GetSoThang(_sTo.Replace("/", ""), denky);
                            if (soThangTuChuaTK * soThangDenChuaTK <= 0 && fileTK.Substring(sDataFile.Length + 1, 4).Equals(_sNam)) { isDuplicated = true; break; }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Any parse or I/O failure, including a bad code passed to GetSoThang, is logged
                // and reported as no duplicate.
                isDuplicated = false;
            }
            return isDuplicated;
        }

        /// <summary>
        /// Day-based form of CheckKyKKTrung. For every file whose name starts with sDataFile it
        /// reads a year, a start code and an end code from the "_"-separated name. It compares them
        /// with TuNgay and DenNgay by the sign of day differences, and it counts a file only when
        /// its year segment equals Nam.
        /// </summary>
        private bool CheckKyKKTrungNgay(string sDataFile, HTKKPeriodInfo periodInfo)
        {
            bool isDuplicated = false;
            try
            {
                string _sFrom = periodInfo.TuNgay;
                string _sTo = periodInfo.DenNgay;
                string _sNam = periodInfo.Nam;

                string tuky = "", denky = "";
                DateTime ngayTuFile, ngayDenFile;
                DateTime ngayTu, ngayDen;
                int soNgayTuChuaTK = 0, soNgayDenChuaTK = 0;
                string sPath = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst;
                // Each call lists the folder again, so files saved since the previous call are
                // included.
                string[] file_name_array = System.IO.Directory.GetFiles(sPath, "*.xml");
                string[] strFileName;
                string strYear = "";
                string fileTK = "";

                for (int i = 0; i < file_name_array.Length; i++)
                {
                    fileTK = file_name_array[i].Substring(file_name_array[i].LastIndexOf('\\') + 1);
                    // Names of 31 characters or fewer are skipped before any splitting or parsing.
                    if (fileTK.Length > 31)
                    {
                        // The prefix test uses IndexOf and does not check what follows sDataFile,
                        // so a longer declaration code that begins with sDataFile also passes
                        // here.
                        if (fileTK.IndexOf(sDataFile) == 0)
                        {
                            // Replace removes every occurrence of sDataFile plus "_", not only the
                            // leading one. The parts are then read by position: year, start code,
                            // end code.
                            strFileName = fileTK.Replace(sDataFile + "_", "").Split('_'); //Doc ten file va tach lay ngay Tu, Den Ky
                            if (strFileName != null && strFileName.Length > 2)
                            {
                                strYear = strFileName[0];
                                tuky = strFileName[1];
                                denky = strFileName[2];
                                // Each code is first turned into a date string by
                                // FormatStringToDate and then parsed as dd/MM/yyyy. The requested
                                // TuNgay and DenNgay go through the same conversion, so both sides
                                // are compared in the same form.
                                ngayDenFile = ConvertHelpers.ConvertToDateTime(HTKKFormater.FormatStringToDate(denky), "dd/MM/yyyy");
                                ngayTuFile = ConvertHelpers.ConvertToDateTime(HTKKFormater.FormatStringToDate(tuky), "dd/MM/yyyy");

                                ngayDen = ConvertHelpers.ConvertToDateTime(HTKKFormater.FormatStringToDate(_sTo), "dd/MM/yyyy");
                                ngayTu = ConvertHelpers.ConvertToDateTime(HTKKFormater.FormatStringToDate(_sFrom), "dd/MM/yyyy");

                                // Xet TH Den --> ngay : tu ngay --> ngaytuky con chua DS ==> Khong trung ky
                                soNgayTuChuaTK = DateUtils.GetSoNgay(ngayTu, ngayTuFile);
                                // The first pair compares the requested start with the file start
                                // and the file end with the requested end, matching the order used
                                // in CheckKyKKTrung.
                                soNgayDenChuaTK = DateUtils.GetSoNgay(ngayDenFile, ngayDen);

                                // Dividing by the absolute value keeps only the sign: -45 becomes
                                // -1, 30 becomes 1, and 0 is left alone. The product below is then
                                // always -1, 0 or 1 and cannot overflow int, which two large day
                                // counts multiplied together could do.
                                if (soNgayTuChuaTK != 0) soNgayTuChuaTK = soNgayTuChuaTK / Math.Abs(soNgayTuChuaTK);
                                if (soNgayDenChuaTK != 0) soNgayDenChuaTK = soNgayDenChuaTK / Math.Abs(soNgayDenChuaTK);

                                // Same start and same end in the same year stops the scan with
                                // false, as in the month version, but here the year must match
                                // too.
                                if (soNgayTuChuaTK == 0 && soNgayDenChuaTK == 0 && strYear.Equals(_sNam)) { isDuplicated = false; break; }

                                else if (soNgayTuChuaTK * soNgayDenChuaTK > 0 && strYear.Equals(_sNam)) { isDuplicated = true; break; }

                                // Xet TH ngay  denngayTK; Tu ngay --> tuky (thoa) --> TRung ky
                                soNgayTuChuaTK = DateUtils.GetSoNgay(ngayTu, ngayTuFile);
                                // Second test: the requested start against both file dates. A sign
                                // product of 0 or less puts the start on or inside the file's
                                // range.
                                soNgayDenChuaTK = DateUtils.GetSoNgay(ngayTu, ngayDenFile);

                                if (soNgayTuChuaTK != 0) soNgayTuChuaTK = soNgayTuChuaTK / Math.Abs(soNgayTuChuaTK);
                                if (soNgayDenChuaTK != 0) soNgayDenChuaTK = soNgayDenChuaTK / Math.Abs(soNgayDenChuaTK);
                                // Only files whose year segment equals Nam can be flagged, so an
                                // overlap across a year boundary with a differently named file is
                                // not reported.
                                if (soNgayTuChuaTK * soNgayDenChuaTK <= 0 && strYear.Equals(_sNam)) { isDuplicated = true; break; }

                                // Xet TH 'den' nam giua KY ==> Trung ky
                                soNgayTuChuaTK = DateUtils.GetSoNgay(ngayDen, ngayTuFile);
                                // Third test: the requested end against both file dates, which
                                // catches a request that begins before the file's range but ends
                                // inside it.
                                soNgayDenChuaTK = DateUtils.GetSoNgay(ngayDen, ngayDenFile);

                                if (soNgayTuChuaTK != 0) soNgayTuChuaTK = soNgayTuChuaTK / Math.Abs(soNgayTuChuaTK);
                                if (soNgayDenChuaTK != 0) soNgayDenChuaTK = soNgayDenChuaTK / Math.Abs(soNgayDenChuaTK);
                                if (soNgayTuChuaTK * soNgayDenChuaTK <= 0 && strYear.Equals(_sNam)) { isDuplicated = true; break; }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Errors are logged and the result is reset to false, even if a duplicate had
                // already been found.
                isDuplicated = false;
            }

            return isDuplicated;
        }

        /// <summary>
        /// Variant of CheckKyKKTrungNgay for names that may carry "_CQTQL" plus maCQTQuanLy. It
        /// reads the two dates counted from the end of the name, so any number of leading segments
        /// is allowed. It applies the same three sign tests but never compares the year.
        /// </summary>
        private bool CheckKyKKTrungNgay1(string sDataFile, HTKKPeriodInfo periodInfo)
        {
            bool isDuplicated = false;
            try
            {
                string _sFrom = periodInfo.TuNgay;
                string _sTo = periodInfo.DenNgay;

                string tuky = "", denky = "";
                DateTime ngayTuFile, ngayDenFile;
                DateTime ngayTu, ngayDen;
                int soNgayTuChuaTK = 0, soNgayDenChuaTK = 0;
                string sPath = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst;
                // The suffix is added to the prefix only when maCQTQuanLy is set. Without it,
                // files that do carry a CQTQL segment still pass the prefix test but then have
                // extra leading parts.
                sDataFile = sDataFile + (!string.IsNullOrEmpty(periodInfo.maCQTQuanLy) ? "_CQTQL" + periodInfo.maCQTQuanLy : "");
                string[] file_name_array = System.IO.Directory.GetFiles(sPath, "*.xml");
                string[] strFileName;
                string fileTK = "";

                for (int i = 0; i < file_name_array.Length; i++)
                {
                    fileTK = file_name_array[i].Substring(file_name_array[i].LastIndexOf('\\') + 1);
                    if (fileTK.Length > 31)
                    {
                        // Same prefix rule as above, now using the extended sDataFile.
                        if (fileTK.IndexOf(sDataFile) == 0)
                        {
                            strFileName = fileTK.Replace(sDataFile + "_", "").Split('_'); //Doc ten file va tach lay ngay Tu, Den Ky
                            if (strFileName != null && strFileName.Length > 2)
                            {
                                // Dates are taken from the third-to-last and second-to-last parts.
                                // The last part, the text after the final "_" including ".xml", is
                                // ignored.
                                denky = strFileName[strFileName.Length - 3];
                                tuky = strFileName[strFileName.Length - 2];
                                // The variable names do not follow their contents here. ngayTuFile
                                // holds the third-to-last date (file start) and ngayTu the
                                // second-to-last (file end), while ngayDen holds the requested
                                // TuNgay and ngayDenFile the requested DenNgay.
                                ngayTu = ConvertHelpers.ConvertToDateTime(HTKKFormater.FormatStringToDate(tuky), "dd/MM/yyyy");
                                ngayTuFile = ConvertHelpers.ConvertToDateTime(HTKKFormater.FormatStringToDate(denky), "dd/MM/yyyy");

                                ngayDen = ConvertHelpers.ConvertToDateTime(HTKKFormater.FormatStringToDate(_sFrom), "dd/MM/yyyy");
                                ngayDenFile = ConvertHelpers.ConvertToDateTime(HTKKFormater.FormatStringToDate(_sTo), "dd/MM/yyyy");
                                // Xet TH Den --> ngay : tu ngay --> ngaytuky con chua DS ==> Khong trung ky

                                soNgayTuChuaTK = DateUtils.GetSoNgay(ngayDen, ngayTuFile);
                                // With that mapping, this is the same start-versus-start and
                                // end-versus-end pair as in CheckKyKKTrungNgay: requested start
                                // against file start, and file end against requested end.
                                soNgayDenChuaTK = DateUtils.GetSoNgay(ngayTu, ngayDenFile);

                                if (soNgayTuChuaTK != 0) soNgayTuChuaTK = soNgayTuChuaTK / Math.Abs(soNgayTuChuaTK);
                                if (soNgayDenChuaTK != 0) soNgayDenChuaTK = soNgayDenChuaTK / Math.Abs(soNgayDenChuaTK);

                                // Identical bounds stop the scan with false. No year comparison
                                // exists in this method, so the tests below flag overlaps in any
                                // year.
                                if (soNgayTuChuaTK == 0 && soNgayDenChuaTK == 0) { isDuplicated = false; break; }

                                else if (soNgayTuChuaTK * soNgayDenChuaTK > 0) { isDuplicated = true; break; }

                                // Xet TH ngay  denngayTK; Tu ngay --> tuky (thoa) --> TRung ky
                                soNgayTuChuaTK = DateUtils.GetSoNgay(ngayDen, ngayTuFile);
                                // Second test: the requested start against the file start and end.
                                // Opposite signs or a zero put it inside the stored range.
                                soNgayDenChuaTK = DateUtils.GetSoNgay(ngayDen, ngayTu);

                                if (soNgayTuChuaTK != 0) soNgayTuChuaTK = soNgayTuChuaTK / Math.Abs(soNgayTuChuaTK);
                                if (soNgayDenChuaTK != 0) soNgayDenChuaTK = soNgayDenChuaTK / Math.Abs(soNgayDenChuaTK);
                                if (soNgayTuChuaTK * soNgayDenChuaTK <= 0) { isDuplicated = true; break; }

                                // Xet TH 'den' nam giua KY ==> Trung ky
                                soNgayTuChuaTK = DateUtils.GetSoNgay(ngayDenFile, ngayTuFile);
                                // Third test: the requested end against the file start and end,
                                // which catches a request ending inside a stored range.
                                soNgayDenChuaTK = DateUtils.GetSoNgay(ngayDenFile, ngayTu);

                                if (soNgayTuChuaTK != 0) soNgayTuChuaTK = soNgayTuChuaTK / Math.Abs(soNgayTuChuaTK);
                                if (soNgayDenChuaTK != 0) soNgayDenChuaTK = soNgayDenChuaTK / Math.Abs(soNgayDenChuaTK);
                                if (soNgayTuChuaTK * soNgayDenChuaTK <= 0) { isDuplicated = true; break; }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // As in the other checks, an exception gives false, so the caller treats an
                // unreadable folder or name as no clash.
                isDuplicated = false;
            }

            return isDuplicated;
        }
        #endregion
    }
}
