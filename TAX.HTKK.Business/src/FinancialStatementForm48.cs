/*
 * Handles the sheet-level behaviour of a multi-sheet financial statement spreadsheet. It validates
 * the first sheet and reacts to a button click there and to cell edits on sheet 4. It also
 * prefills sheets 0 to 3 from the previous year's saved data and writes the signer and signing
 * date into the export XML. The AutoBindData methods share the isExitDataFile flag: AutoBindData_0
 * checks for a file already saved for the current year, and only when none exists does each of
 * AutoBindData_0 to _3 call getSoKyTruoc to copy last year's values. Every method except
 * ExportHeaderXML_0 logs an exception and rethrows it.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread.Model;
using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using FarPoint.Win;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// <para>Tên chức năng           : FinancialStatementForm48</para>
    /// <para>Mô tả                           : Báo cáo tài chính theo QĐ48</para>
    /// </summary>
    public class FinancialStatementForm48
    {   
        /// <summary>
        /// Once set to true this stays true for the life of the instance. AutoBindData_0
        /// sets it, so it must run before the other AutoBind methods for their check to mean
        /// anything.
        /// </summary>
        bool isExitDataFile = false;
        /// <summary>
        /// <para>Tên chức năng           : isValidDuLieuTK</para>
        /// <para>Mô tả                           :Validate du lieu</para>
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="levelWarning"></param>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Sheet 0 is validated only when its sheet info exists. The method returns true
                // whenever it does not throw, so the outcome of validation is carried by cell
                // colouring and the tab colour, not by the return value.
                if (ToKhaiInfo.SheetInfos[0] != null)
                    this.Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {

                // The method name is taken by reflection so the log shows where the failure
                // happened. The exception is then rethrown to the caller.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// <para>Tên chức năng           : Validate_0</para>
        /// <para>Mô tả                           :Validate du lieu TemplateSheet0</para>
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="levelWarning"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelWarningSheet = 0;
                // If the dictionary has no entry for sheet 0, TryGetValue leaves levelWarningSheet
                // at 0. The dictionary is read but never written back.
                levelWarning.TryGetValue(0, out levelWarningSheet);

                SheetView sheet = winFpSpread.Sheets[0];

                // Row index 10 is the eleventh row, because FarPoint cells are zero-based. The -1
                // converts the helper's column number into the sheet's column index, and the same
                // pattern is used for every cell in this file.
                if (ConvertHelpers.ConvertToBool(sheet.Cells[10, HTKKFile.ColumnLettersToIndex("D") - 1].Value))
                {
                    // When the D11 box is ticked, T11 becomes required. An empty T11 is marked
                    // pink with message E_27 and raises the sheet level to 2.
                    if (string.IsNullOrEmpty(sheet.Cells[10, HTKKFile.ColumnLettersToIndex("T") - 1].Text))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 10, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_27")), 0);
                        levelWarningSheet = 2;
                    }
                    else
                    {
                        // A T11 that has been filled in, or a D11 box that is cleared, removes any
                        // earlier pink mark. This way a stale error does not outlive its cause.
                        HTKKFile.RemoveValidate(sheet, 10, HTKKFile.ColumnLettersToIndex("T") - 1, false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet, 10, HTKKFile.ColumnLettersToIndex("T") - 1, false);
                }

                // Level warning sheet
                if (levelWarningSheet == 2 && winFpSpread.TabStrip[0].BackColor != Color.Pink)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelWarningSheet == 1 && winFpSpread.TabStrip[0].BackColor == Color.White)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else if (levelWarningSheet == 0)
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// <para>Tên chức năng           : ButtonClick_0</para>
        /// <para>Mô tả                           :Click button</para>
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                // ArrayCellId returns the D11 position with the column at index 0 and the row at
                // index 1. That is why idxCol is compared with [0] and idxRow with [1].
                int[] ArrayCellId = GeneralFunctions.ArrayCellId("D_11");
                // The position is passed to GetValueCustom with 1 added to each index. The string
                // it returns is later parsed by Convert.ToBoolean, which only accepts "True" or
                // "False" (ignoring case and surrounding spaces) and throws otherwise.
                string TruongHopXuatHD = GeneralFunctions.GetValueCustom(sheet, ArrayCellId[1] + 1, ArrayCellId[0] + 1, "2");

                // Only a click on D11 itself has an effect. Clicks on any other cell are ignored.
                if (idxCol == ArrayCellId[0] && idxRow == ArrayCellId[1])
                {
                    // T11 is editable exactly when D11 is true, which matches the rule enforced in
                    // Validate_0.
                    sheet.Cells[10, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = ! Convert.ToBoolean(TruongHopXuatHD);
                    // When the box is cleared, T11 is also emptied. Otherwise a locked, stale
                    // value would remain and pass the check in Validate_0.
                    if (!Convert.ToBoolean(TruongHopXuatHD))
                        sheet.Cells[10, HTKKFile.ColumnLettersToIndex("T") - 1].Text = "";
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// <para>Tên chức năng           : CellChange_4</para>
        /// <para>Mô tả                           :Cell change sheet 4</para>
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // iRow and iCol use the same one-based numbering as ColumnLettersToIndex. The code
                // subtracts 1 to reach the cell and uses iRow unchanged as the row number inside
                // the formulas.
                SheetView sheetS4 = winFpSpread.Sheets[4];
                int AHCol = HTKKFile.ColumnLettersToIndex("AH");
                int AMCol = HTKKFile.ColumnLettersToIndex("AM");
                int RCol = HTKKFile.ColumnLettersToIndex("R");
                int VCol = HTKKFile.ColumnLettersToIndex("V");
                int ZCol = HTKKFile.ColumnLettersToIndex("Z");
                int ADCol = HTKKFile.ColumnLettersToIndex("AD");
                // The two formulas split R - V + Z - AD into a positive part for AH and a negative
                // part for AM. For example, R=100, V=30, Z=10, AD=120 gives -40, so AH shows 0 and
                // AM shows 40.
                string AH103FM = "IF(R###-V###+Z###-AD###>0,R###-V###+Z###-AD###,0)";
                string AM103FM = "IF(R###-V###+Z###-AD###>0,0,ABS(R###-V###+Z###-AD###))";
                // Editing any of R, V, Z or AD in a row rewrites the AH and AM formulas for that
                // same row. ### is replaced with the row number, so row 12 yields
                // IF(R12-V12+Z12-AD12>0,...).
                if (iCol == RCol || iCol == VCol || iCol == ZCol || iCol == ADCol)
                {
                    sheetS4.Cells[(int)iRow - 1, AHCol - 1].Formula = AH103FM.Replace("###", iRow.ToString());
                    sheetS4.Cells[(int)iRow - 1, AMCol - 1].Formula = AM103FM.Replace("###", iRow.ToString());
                }
                // When the user types into AH or AM directly, that cell's formula is cleared so
                // the typed value is kept and is not recomputed. Editing R, V, Z or AD again
                // brings the formula back.
                if (iCol == AHCol || iCol == AMCol)
                {
                    sheetS4.Cells[(int)iRow - 1, (int)iCol - 1].Formula = "";
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// <para>Tên chức năng           : AutoBindData_0</para>
        /// <para>Mô tả                           :AutoBindDataSheet0</para>
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];

                // disable t trong khi D checked
                int[] ArrayCellId = GeneralFunctions.ArrayCellId("D_11");
                // This sets the initial lock on T11 when the sheet is bound, using the same D11
                // test as ButtonClick_0. T11 therefore starts in the right state before any click.
                string TruongHopXuatHD = GeneralFunctions.GetValueCustom(sheet, ArrayCellId[1] + 1, ArrayCellId[0] + 1, "2");
                sheet.Cells[10, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = !Convert.ToBoolean(TruongHopXuatHD);

                // The current-year file name is built as DATAFILES\mst\DataFile_Year_Version.xml.
                // int.Parse drops any leading zeros in the year and throws on a non-numeric Nam.
                // Dots and underscores are stripped from VersionXML.
                string dataFilePath = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[0].DataFile;
                dataFilePath = dataFilePath + "_" + int.Parse(PeriodInfo.Nam);
                dataFilePath = dataFilePath + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                // The flag is only ever set to true here, never reset. Once a current-year file
                // has been seen, this instance skips prior-year prefilling for all of sheets 0 to
                // 3.
                if (System.IO.File.Exists(dataFilePath))
                    isExitDataFile = true;
                // Prior-year values are copied only into a declaration that has no saved file, so
                // saved data is never overwritten by last year's figures.
                if (!isExitDataFile)
                    this.getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, 0);
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// <para>Tên chức năng           : AutoBindData_1</para>
        /// <para>Mô tả                           :AutoBindDataSheet1</para>
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // This depends on AutoBindData_0 having run first on the same instance. If it has
                // not, the flag is still false and the prior-year import always runs.
                if (!isExitDataFile)
                    this.getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, 1);
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// <para>Tên chức năng           : AutoBindData_2</para>
        /// <para>Mô tả                           :AutoBindDataSheet2</para>
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                if (!isExitDataFile)
                    this.getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, 2);
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// <para>Tên chức năng           : AutoBindData_3</para>
        /// <para>Mô tả                           :AutoBindDataSheet3</para>
        /// </summary>
        /// <param name="winFpSpread"></param>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                if (!isExitDataFile)
                    this.getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, 3);
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// <para>Tên chức năng           : getSoKyTruoc</para>
        /// <para>Mô tả                           :getSoKyTruoc</para>
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="sheetIndex"></param>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int sheetIndex)
        {
            try
            {

                // The path matches the one built in AutoBindData_0, but with year minus one. For
                // year N it reads the file ending in _N-1 for this sheet's DataFile.
                string dataFilePath = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                dataFilePath = dataFilePath + "_" + (int.Parse(PeriodInfo.Nam) - 1);
                dataFilePath = dataFilePath + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";

                // The path and the sheet are both resolved before the sheetIndex 4 check.
                // SheetInfos and Sheets therefore need an entry at the given index even when
                // nothing is copied.
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int TaiKhoacsrow = 0;
                int TaiKhoacsrow1 = 0;
                if (sheetIndex == 4)
                    return;

                if(sheetIndex == 0 || sheetIndex == 2 || sheetIndex ==3)
                {
                    TaiKhoacsrow = HTKKFile.ColumnLettersToIndex("W");
                    TaiKhoacsrow1 = HTKKFile.ColumnLettersToIndex("R");
                }
                if (sheetIndex == 1)
                {
                    TaiKhoacsrow = HTKKFile.ColumnLettersToIndex("J");
                    TaiKhoacsrow1 = HTKKFile.ColumnLettersToIndex("I");
                }

                // If no prior-year file exists, the sheet is left unchanged.
                if (System.IO.File.Exists(dataFilePath))
                {
                    HTKKCMCSheetInfo SheetInfo = new HTKKCMCSheetInfo();
                    SheetInfo.GetDetailSheetInfo(dataFilePath);
                    for (int j = 0; j < SheetInfo.StaticCells.Count; j++)
                    {
                        // Only saved cells whose template column equals the source column are
                        // copied. Each one lands on the same row as in the saved file, since
                        // RowIndex is one-based like iRow, and its text is converted to a double.
                        if (SheetInfo.StaticCells[j].CellTemplate.ColIndex == TaiKhoacsrow1)
                        {
                            sheet.Cells[SheetInfo.StaticCells[j].CellTemplate.RowIndex - 1, TaiKhoacsrow - 1].Value = ConvertHelpers.ConvertToDouble(SheetInfo.StaticCells[j].Value);

                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// <para>Tên chức năng           : ExportHeaderXML_0</para>
        /// <para>Mô tả                           :Ghi người ký, ngày ký vào data xml</para>
        /// </summary>
        /// <param name="xmlNode"></param>
        public void ExportHeaderXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // The signer and the date are read from sheet 0's static cells by their XML path.
                // If several cells match, the last one wins, and if none match, both stay empty.
                List<HTKKCMCCellInfo> ArrCell = ToKhaiInfo.SheetInfos[0].StaticCells;
                string nguoi_ky = "";
                string ngay_ky = "";
                foreach (var item in ArrCell)
                {
                    if (item.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayLap")
                    {
                        string s = item.Value;
                        // Slashes are removed, and only an 8-character result is reordered. The
                        // last four characters go first, then the middle two, then the first two,
                        // turning ddMMyyyy into yyyy-MM-dd. Any other length leaves ngay_ky empty.
                        s = s.Replace("/", "");
                        if (s.Length == 8)
                            ngay_ky = s.Substring(4, 4) + "-" + s.Substring(2, 2) + "-" + s.Substring(0, 2);
                    }
                    if (item.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/giamDoc")
                        nguoi_ky = item.Value;
                }

                // The values are written into the TKhaiThue header of the export document. nguoiKy
                // and ngayKy are only updated when those child nodes already exist, because none
                // are created here.
                XmlNode tkhaiThue = xmlNode.SelectSingleNode("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue");

                XmlNode nguoiKy = tkhaiThue.SelectSingleNode("nguoiKy");
                XmlNode ngayKy = tkhaiThue.SelectSingleNode("ngayKy");
                if (nguoiKy != null)
                    nguoiKy.InnerText = nguoi_ky;
                if (ngayKy != null)
                    ngayKy.InnerText = ngay_ky;
               
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this one does not rethrow. A failure is only logged,
                // so the export continues without the signer data.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
