/*
 * Prefills and validates the first sheet of a FarPoint spread that holds a declaration form.
 * PreBindData and AutoBindData_0 write a province code and name into cells I_66 and BL_66, taking
 * their inputs from PeriodInfo first and falling back to TTinChung. isValidDuLieuTK only delegates
 * to Validate_0, which clears and re-checks the tax code cell and two date cells and marks each
 * failing cell pink. Validate_0 starts from the warning level already stored for tab 0 and uses
 * the level it ends with to colour the first tab. The class keeps no state of its own, so the
 * methods share nothing between calls.
 */
#region Using Default
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using System.Data.OleDb;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
#endregion

#region Using User

#endregion

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Has no fields; each method reads and writes only the objects passed to it, mainly the cells
    /// of sheet 0.
    /// </summary>
    public class Tndn06TT80Nckt251
    {
        /// <summary>
        /// A level of 0, which has no member here, means no warning and gives a white tab;
        /// Validate_0 sets Pink on any failed check, so Yellow can only come from the stored level.
        /// </summary>
        private enum WarningLevel
        {
            Yellow = 1,
            Pink = 2
        }

        /// <summary>
        /// Hàm PreBindData, đẩy dữ liệu từ TMS lấy về phụ lục vào tờ khai
        /// </summary>
        /// <param name="winFpSpread">FpSpread</param>
        /// <param name="ToKhaiInfo">HTKKCMCToKhaiInfo</param>
        /// <param name="TTinChung">HTKKCMCTTinChungInfo</param>
        /// <param name="PeriodInfo">HTKKPeriodInfo</param>
        /// <returns>Không</returns>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Only sheet 0 is touched; each ArrayCellId result is used with index 1 as the row
                // and index 0 as the column in Cells[row, column].
                SheetView ssView = winFpSpread.Sheets[0];
                int[] iMaTinhId = GeneralFunctions.ArrayCellId("I_66");
                int[] iTenTinhId = GeneralFunctions.ArrayCellId("BL_66");
                int[] iMaCQTQuanLyId = GeneralFunctions.ArrayCellId("AL_66");
                int[] iTenCQTQuanLyId = GeneralFunctions.ArrayCellId("BM_66");
                int[] iMaCanBoTheoDoiId = GeneralFunctions.ArrayCellId("I_68");
                int[] iTenCanBoTheoDoiId = GeneralFunctions.ArrayCellId("BL_68");

                // The province cells are filled only while AL_66 is blank, so a value already
                // entered or loaded is not overwritten.
                string strMaCQTQuanLyValue = ssView.Cells[iMaCQTQuanLyId[1], iMaCQTQuanLyId[0]].Text.Trim();
                if (string.IsNullOrEmpty(strMaCQTQuanLyValue))
                {
                    //Get MaCQTCapCuc from TMS
                    var maCQTCapCucDefault = (!string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc)) ? PeriodInfo.maCQTCapCuc : TTinChung.maCQTCapCuc;
                    // The PeriodInfo value is used unless it is null or empty, and TTinChung is
                    // the fallback; if both are empty, nothing is written.
                    if (!string.IsNullOrEmpty(maCQTCapCucDefault))
                    {
                        // The first three characters are matched against the dictionary values. A
                        // code shorter than three characters makes Substring throw, and the catch
                        // below logs it with both cells left unchanged. Example: "ABC12" matches
                        // an entry whose value is "ABC".
                        var DicMaTinh = HTKKWinDictionaryDiaDanh.dicTinhTP.FirstOrDefault(x => x.Value == maCQTCapCucDefault.Substring(0, 3));
                        // With no match, FirstOrDefault returns a default pair whose key and value
                        // are null, so both cells get an empty string.
                        ssView.Cells[iMaTinhId[1], iMaTinhId[0]].Text = (!string.IsNullOrEmpty(DicMaTinh.Key)) ? DicMaTinh.Key : "";
                        ssView.Cells[iTenTinhId[1], iTenTinhId[0]].Text = (!string.IsNullOrEmpty(DicMaTinh.Value)) ? DicMaTinh.Value : "";
                    }
                    string maCQTQuanLyDefault = (!string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy)) ? PeriodInfo.maCQTQuanLy : TTinChung.maCQTQuanLy;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller never sees a failed prefill.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm khởi tạo giá trị mặc định cho sheetView
        /// </summary>
        /// <param name="sView">SheetView</param>
        /// <param name="ToKhaiInfo">HTKKCMCToKhaiInfo</param>
        /// <param name="TTinChung">HTKKCMCTTinChungInfo</param>
        /// <param name="PeriodInfo">HTKKPeriodInfo</param>
        /// <returns></returns>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int[] iMaTinhId = GeneralFunctions.ArrayCellId("I_66");
                int[] iTenTinhId = GeneralFunctions.ArrayCellId("BL_66");
                int[] iMaCQTQuanLyId = GeneralFunctions.ArrayCellId("AL_66");
                int[] iTenCQTQuanLyId = GeneralFunctions.ArrayCellId("BM_66");
                int[] iMaCanBoTheoDoiId = GeneralFunctions.ArrayCellId("I_68");
                int[] iTenCanBoTheoDoiId = GeneralFunctions.ArrayCellId("BL_68");

                int[] vungKhoBac = GeneralFunctions.ArrayCellId("I_71");
                var maKhoBac = sView.Cells[vungKhoBac[1], vungKhoBac[0]].Text.Trim();
                HTKKCMCSheetInfo toKhaiInfo = ToKhaiInfo.SheetInfos[0];
                // Prefill runs only when sheet 0 was not read from a data file and LoaiToKhai is
                // "C". Sheets loaded from a file keep their saved province cells.
                if (!toKhaiInfo.IsReadDataFile && PeriodInfo.LoaiToKhai == "C")
                {
                    //Get MaCQTCapCuc from TMS
                    var maCQTCapCuc = (!string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc)) ? PeriodInfo.maCQTCapCuc : TTinChung.maCQTCapCuc;

                    // This lookup matches PeriodInfo.MaTinh against dicTinhTPMoi values, not the
                    // code prefix that PreBindData uses.
                    var diaDanh = HTKKWinDictionaryDiaDanh.dicTinhTPMoi.FirstOrDefault(x => x.Value == PeriodInfo.MaTinh);
                    // Cell Value is set here, not Text, and an unmatched MaTinh writes empty
                    // strings.
                    sView.Cells[iMaTinhId[1], iMaTinhId[0]].Value = (!string.IsNullOrEmpty(diaDanh.Key)) ? diaDanh.Key : "";
                    sView.Cells[iTenTinhId[1], iTenTinhId[0]].Value = (!string.IsNullOrEmpty(diaDanh.Value)) ? diaDanh.Value : "";

                    var maCQTQuanLy = (!string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy)) ? PeriodInfo.maCQTQuanLy : TTinChung.maCQTQuanLy;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm CellChange
        /// </summary>
        /// <param name="winFpSpread">FpSpread</param>
        /// <param name="ToKhaiInfo">HTKKCMCToKhaiInfo</param>
        /// <param name="TTinChung">HTKKCMCTTinChungInfo</param>
        /// <param name="PeriodInfo">HTKKPeriodInfo</param>
        /// <param name="iRow">long</param>
        /// <param name="iCol">long</param>
        /// <returns></returns>        
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Changing a cell on this sheet triggers no recalculation; an exception here would be
            // logged, not rethrown.
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm isValidDuLieuTK, dùng để hiện thị thông báo đỏ, vàng khi chuyển tab
        /// </summary>
        /// <param name="winFpSpread">FpSpread</param>
        /// <param name="ToKhaiInfo">HTKKCMCToKhaiInfo</param>
        /// <param name="TTinChung">HTKKCMCTTinChungInfo</param>
        /// <param name="PeriodInfo">HTKKPeriodInfo</param>
        /// <param name="HeaderInfo">HTKKHeaderInfo</param>
        /// <param name="levelWarning">Dic TabIndex-MaxLevelWarning</param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int,int> levelWarning)
        {
            try
            {
                // Validate_0 reports problems only through cell and tab colours and logs its own
                // exceptions, so the true returned here does not mean the data passed.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this one rethrows after logging, so the caller sees
                // the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm Validate, check validate cho tờ khai
        /// </summary>
        /// <param name="winFpSpread">FpSpread</param>
        /// <param name="ToKhaiInfo">HTKKCMCToKhaiInfo</param>
        /// <param name="TTinChung">HTKKCMCTTinChungInfo</param>
        /// <param name="PeriodInfo">HTKKPeriodInfo</param>
        /// <param name="levelWarning">Dic TabIndex-MaxLevelWarning</param>
        /// <returns></returns>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView ssView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo ToKhaiSheetInfo = ToKhaiInfo.SheetInfos[0];
                int levelWarningValue = 0;
                // Seeds the level from the stored entry for tab 0, and TryGetValue leaves 0 when
                // there is none. The dictionary is only read, so the level computed below affects
                // only the tab colour.
                levelWarning.TryGetValue(0, out levelWarningValue);
                //Value for Validate
                int[] iMaSoThueId = GeneralFunctions.ArrayCellId("AL_57");
                int[] iNgayId = GeneralFunctions.ArrayCellId("AC_76");
                int[] iNgayNhanId = GeneralFunctions.ArrayCellId("AH_78");

                // The message texts are read from helper cells E_22, E_23, E_41 and E_43 of the
                // sheet, once, before any check.
                string vlMaSoThueNNT = HTKKFile.GetMessage(ssView, GeneralFunctions.ArrayCellId("E_22"));
                string vlDinhDangSaiMaSoThue = HTKKFile.GetMessage(ssView, GeneralFunctions.ArrayCellId("E_23"));
                string vlMaKhongDungDinhDang = HTKKFile.GetMessage(ssView, GeneralFunctions.ArrayCellId("E_41"));
                string vlMaKhongDungDinhDangNgay = HTKKFile.GetMessage(ssView, GeneralFunctions.ArrayCellId("E_43"));

                //Mã số thuế NNT
                HTKKFile.RemoveValidate(ssView, iMaSoThueId[1], iMaSoThueId[0], false);
                // The RemoveValidate call above clears old marks first, so a corrected value loses
                // its pink state. The text is trimmed before it is checked.
                string strMST = ssView.Cells[iMaSoThueId[1], iMaSoThueId[0]].Text.Trim();
                if (!string.IsNullOrEmpty(strMST))
                {
                    // Lengths 10 and 13 go through ValidateBase.CheckMaSoThue and are flagged with
                    // E_23 if it fails. Lengths 9 and 12 are accepted without that check, and any
                    // other length is flagged with E_41. Example: an 11-character value gets E_41,
                    // and a 9-character one passes.
                    if (strMST.Length == 10 || strMST.Length == 13)
                    {
                        if (!ValidateBase.CheckMaSoThue(strMST))
                        {
                            HTKKFile.SetNodeBackGroundPink(ssView, iMaSoThueId[1], iMaSoThueId[0], vlDinhDangSaiMaSoThue, 0);
                            levelWarningValue = (int)WarningLevel.Pink;
                        }
                    }
                    else if (strMST.Length != 9 && strMST.Length != 12)
                    {
                        HTKKFile.SetNodeBackGroundPink(ssView, iMaSoThueId[1], iMaSoThueId[0], vlMaKhongDungDinhDang, 0);
                        levelWarningValue = (int)WarningLevel.Pink;
                    }
                }
                else
                {
                    // An empty tax code is flagged with the E_22 message.
                    HTKKFile.SetNodeBackGroundPink(ssView, iMaSoThueId[1], iMaSoThueId[0], vlMaSoThueNNT, 0);
                    levelWarningValue = (int)WarningLevel.Pink;
                }

                //Ngày                
                string strNgay = ssView.Cells[iNgayId[1], iNgayId[0]].Text;
                // This date text is read without trimming, and old marks are cleared before the
                // check.
                HTKKFile.RemoveValidate(ssView, iNgayId[1], iNgayId[0], false);
                DateTime resultNgay;
                if (!string.IsNullOrEmpty(strNgay))
                {
                    // The text must parse in dd/MM/yyyy form; if it does not, the cell is flagged
                    // with message 0071.
                    if (!HTKKFormater.IsDateTime(strNgay, "dd/MM/yyyy", out resultNgay))
                    {
                        HTKKFile.SetNodeBackGroundPink(ssView, iNgayId[1], iNgayId[0], HTKKFile.GetMessage("0071"), 0);
                        levelWarningValue = (int)WarningLevel.Pink;
                    }
                    else if (resultNgay.CompareTo(System.DateTime.Today) > 0)
                    {
                        // A date later than today is flagged with E_43. Today itself passes
                        // because CompareTo returns 0.
                        HTKKFile.SetNodeBackGroundPink(ssView, iNgayId[1], iNgayId[0], vlMaKhongDungDinhDangNgay, 0);
                        levelWarningValue = (int)WarningLevel.Pink;
                    }
                }
                else
                {
                    // An empty date is flagged too, with the same E_22 message used for an empty
                    // tax code.
                    HTKKFile.SetNodeBackGroundPink(ssView, iNgayId[1], iNgayId[0], vlMaSoThueNNT, 0);
                    levelWarningValue = (int)WarningLevel.Pink;
                }

                //Ngày nhận
                string strNgayNhan = ssView.Cells[iNgayNhanId[1], iNgayNhanId[0]].Text.Trim();
                HTKKFile.RemoveValidate(ssView, iNgayNhanId[1], iNgayNhanId[0], false);
                DateTime resultNgayNhan;
                // Unlike the date above, an empty received date is allowed; only a malformed or
                // future value is flagged, by the same rules.
                if (!string.IsNullOrEmpty(strNgayNhan))
                {
                    if (!HTKKFormater.IsDateTime(strNgayNhan, "dd/MM/yyyy", out resultNgayNhan))
                    {
                        HTKKFile.SetNodeBackGroundPink(ssView, iNgayNhanId[1], iNgayNhanId[0], HTKKFile.GetMessage("0071"), 0);
                        levelWarningValue = (int)WarningLevel.Pink;
                    }
                    else if (resultNgayNhan.CompareTo(System.DateTime.Today) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(ssView, iNgayNhanId[1], iNgayNhanId[0], vlMaKhongDungDinhDangNgay, 0);
                        levelWarningValue = (int)WarningLevel.Pink;
                    }
                }
                // Example: with a stored 1 and every check passing, the tab turns yellow; with a
                // stored 1 and a future date, the level becomes 2 and the tab turns pink. A level
                // of 0 or any other value gives white.
                if (levelWarningValue == (int)WarningLevel.Pink)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelWarningValue == (int)WarningLevel.Yellow)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
                
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so isValidDuLieuTK still returns true
                // after a failure here.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
