/*
 * Keeps a one-sheet FarPoint Spread form in step with its data. The form holds table 0 of sheet 0
 * plus two static cells that are found by their Path: a total and a text cell filled from it
 * through MoneyHelpers.MoneyToText. That text is rewritten on bind, when column U changes inside
 * the table's rows, and after an Excel import. Validate_0 checks each table row, marks faulty
 * cells pink and colours tab 0, and isValidDuLieuTK runs it before recolouring other tabs from
 * levelWarning. KeyPress and Validate_0 use 0-based rows and columns, while CellChange_0 receives
 * 1-based ones.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no fields, so each call works only on the FpSpread/SheetView and the HTKKCMCToKhaiInfo
    /// passed in, always using sheet 0, table 0 and static cells looked up by Path.
    /// </summary>
    public class PersonalIncomeTaxDeductionSheet
    {
        /// <summary>
        /// Unlike SoTienBangChu, this writes the text for any value, negative included, because it
        /// passes the raw cell value as a string with "" as the default.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                // List.Find returns the first cell whose Path matches, or null; a null here ends
                // in a NullReferenceException that the catch logs and rethrows.
                HTKKCMCCellInfo CellInfo = SheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ChungTu/tongSoTienThue");
                });
                HTKKCMCCellInfo CellInfoSoTienChu = SheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals("pathnull_01");
                });
                // CellTemplate indexes are 1-based while Cells is 0-based, so a template at
                // RowIndex 10, ColIndex 5 reads Cells[9, 4].
                string txt = MoneyHelpers.MoneyToText(ConvertHelpers.ToStringOrDefault((sView.Cells[CellInfo.CellTemplate.RowIndex - 1, CellInfo.CellTemplate.ColIndex - 1].Value), ""));
                sView.Cells[CellInfoSoTienChu.CellTemplate.RowIndex - 1, CellInfoSoTienChu.CellTemplate.ColIndex - 1].Text = txt;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Logs under the current method's name and then rethrows, so the caller still sees
                // the failure.
                throw ex;
            }
        }
        /// <summary>
        /// Only sheet 0 is handled; keys typed on other sheets pass through untouched.
        /// </summary>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, Int32 idxSheet, Int32 idxRow, Int32 idxCol, KeyPressEventArgs e)
        {
            try
            {
                if (idxSheet == 0)
                {
                    SheetView sView = winFpSpread.Sheets[idxSheet];
                    HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                    int dataRowStart = tInfo.Location.DataLocationTemplateRowStart - 1;
                    // Example: a template start of 12 with 3 rows gives dataRowStart 11 and
                    // dataRowEnd 13, so 0-based rows 11 to 13 qualify; with no rows, dataRowEnd is
                    // below dataRowStart and nothing matches.
                    int dataRowEnd = dataRowStart + tInfo.RowsValues.Count - 1;
                    if (idxRow >= dataRowStart && idxRow <= dataRowEnd)
                    {
                        // Số tiền thuế khấu trừ trên chứng từ khấu trừ
                        if (idxCol == HTKKFile.ColumnLettersToIndex("I") - 1)
                        {
                            GeneralFunctions.CompareKeycode(e, 1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tablett = SheetInfo.Tables[0];
                // Unlike KeyPress and Validate_0, iRow and iCol arrive 1-based here, so the
                // start row and the column indexes are compared without -1. The -1 is applied only
                // when a cell is addressed.
                int dataRowStart = tablett.Location.DataLocationTemplateRowStart;
                int dataRowEnd = dataRowStart + tablett.RowsValues.Count - 1;
                // Example: a start of 12 with 3 rows accepts 1-based rows 12 to 14; a change in
                // column U outside those rows leaves the text cell as it is.
                if (iCol == HTKKFile.ColumnLettersToIndex("U") && iRow >= dataRowStart && iRow <= dataRowEnd)
                {
                    SoTienBangChu(sView, SheetInfo);
                }
                if (iCol == HTKKFile.ColumnLettersToIndex("D"))
                {
                    // Column D is upper-cased on any row, not only table rows, and is addressed
                    // through ActiveSheet rather than sheet 0.
                    winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Text = winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.ToUpper();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Recomputes the text cell from the total cell; it has no catch of its own, so a failure
        /// reaches the caller, which rethrows in CellChange_0 but only logs in FinishImportExcel.
        /// </summary>
        public void SoTienBangChu(SheetView sViewTK, HTKKCMCSheetInfo sInfoTK)
        {
            HTKKCMCCellInfo CellInfo = sInfoTK.StaticCells.Find(delegate (HTKKCMCCellInfo cell)
            {
                return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ChungTu/tongSoTienThue");
            });
            HTKKCMCCellInfo CellInfoSoTienChu = sInfoTK.StaticCells.Find(delegate (HTKKCMCCellInfo cell)
            {
                return cell.Path.Equals("pathnull_01");
            });
            double SoTienTheoChu = Convert.ToDouble(sViewTK.Cells[CellInfo.CellTemplate.RowIndex - 1, CellInfo.CellTemplate.ColIndex - 1].Value);
            // Zero and positive totals are converted; a negative total, such as -5, empties the
            // text cell instead.
            if (SoTienTheoChu >= 0)
            {
                string txt = MoneyHelpers.MoneyToText(ConvertHelpers.ToStringOrDefault(SoTienTheoChu, ""));
                sViewTK.Cells[CellInfoSoTienChu.CellTemplate.RowIndex - 1, CellInfoSoTienChu.CellTemplate.ColIndex - 1].Text = txt;
            }
            else
                sViewTK.Cells[CellInfoSoTienChu.CellTemplate.RowIndex - 1, CellInfoSoTienChu.CellTemplate.ColIndex - 1].Text = "";
        }
        /// <summary>
        /// Marks each table row's cells and colours tab 0, starting from any level already stored
        /// for key 0; the level is never written back into levelWarning.
        /// </summary>
        public void Validate_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Int32 lvlWarning = 0;
                // TryGetValue leaves lvlWarning at 0 when key 0 is absent; within this method the
                // level can only rise to 2.
                levelWarning.TryGetValue(0, out lvlWarning);
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                Int32 dataRowStart = tInfo.Location.DataLocationTemplateRowStart - 1;
                // Reused for every row; all seven slots are overwritten before each row is
                // checked.
                string[] validateItems = new string[7];
                int colIdx1 = HTKKFile.ColumnLettersToIndex("D") - 1;
                int colIdx2 = HTKKFile.ColumnLettersToIndex("I") - 1;
                int colIdx3 = HTKKFile.ColumnLettersToIndex("L") - 1;
                int colIdx4 = HTKKFile.ColumnLettersToIndex("P") - 1;
                int colIdx5 = HTKKFile.ColumnLettersToIndex("T") - 1;
                int colIdx6 = HTKKFile.ColumnLettersToIndex("U") - 1;
                int colIdx7 = HTKKFile.ColumnLettersToIndex("W") - 1;
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    validateItems[0] = ConvertHelpers.ConvertToString(sView.Cells[dataRowStart + i, colIdx1].Value);
                    validateItems[1] = ConvertHelpers.ConvertToString(sView.Cells[dataRowStart + i, colIdx2].Value);
                    validateItems[2] = ConvertHelpers.ConvertToString(sView.Cells[dataRowStart + i, colIdx3].Value);
                    validateItems[3] = ConvertHelpers.ConvertToString(sView.Cells[dataRowStart + i, colIdx4].Value);
                    validateItems[4] = ConvertHelpers.ConvertToString(sView.Cells[dataRowStart + i, colIdx5].Value);
                    validateItems[5] = ConvertHelpers.ConvertToString(sView.Cells[dataRowStart + i, colIdx6].Value);
                    validateItems[6] = ConvertHelpers.ConvertToString(sView.Cells[dataRowStart + i, colIdx7].Value);

                    // Columns U and W are read only to help decide whether the row needs checking;
                    // they are never marked pink or cleared here.
                    bool HaveToCheck = GeneralFunctions.HaveToValidateRow(tInfo.RowsInfo, validateItems);
                    if (!HaveToCheck)
                    {
                        // remove validate
                        HTKKFile.RemoveValidate(sView, dataRowStart + i, colIdx1, false);
                        HTKKFile.RemoveValidate(sView, dataRowStart + i, colIdx2, false);
                        HTKKFile.RemoveValidate(sView, dataRowStart + i, colIdx3, false);
                        HTKKFile.RemoveValidate(sView, dataRowStart + i, colIdx4, false);
                        HTKKFile.RemoveValidate(sView, dataRowStart + i, colIdx5, false);
                    }
                    else // HaveToCheck = TRUE
                    {
                        #region Kiểm tra Số chứng từ khấu trừ
                        if (String.IsNullOrEmpty(validateItems[0]))
                        {
                            // i + 1 passes the row's 1-based position within the table, so the
                            // first data row is reported as row 1.
                            HTKKFile.SetNodeBackGroundPink(sView, dataRowStart + i, colIdx1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), i + 1);
                            lvlWarning = 2;
                        }
                        else
                        {
                            // A result of "1" or "2" selects message E_15 or E_16; any other
                            // result counts as valid and clears the mark.
                            var checkResult = GeneralFunctions.CheckSoChungTu(validateItems[0]);
                            if (checkResult == "1")
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dataRowStart + i, colIdx1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")), i + 1);
                                lvlWarning = 2;
                            }
                            else if (checkResult == "2")
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dataRowStart + i, colIdx1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")), i + 1);
                                lvlWarning = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, dataRowStart + i, colIdx1, false);
                            }
                        }
                        #endregion
                        #region Số thuế khấu trừ
                        // Columns I, L, P and T only have to be non-empty; a value clears the mark
                        // and a blank sets E_13.
                        if (String.IsNullOrEmpty(validateItems[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRowStart + i, colIdx2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), i + 1);
                            lvlWarning = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, dataRowStart + i, colIdx2, false);
                        }
                        #endregion
                        #region Mã chương
                        if (String.IsNullOrEmpty(validateItems[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRowStart + i, colIdx3, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), i + 1);
                            lvlWarning = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, dataRowStart + i, colIdx3, false);
                        }
                        #endregion
                        #region Mã tiểu mục
                        if (String.IsNullOrEmpty(validateItems[3]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRowStart + i, colIdx4, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), i + 1);
                            lvlWarning = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, dataRowStart + i, colIdx4, false);
                        }
                        #endregion
                        #region Mã địa bàn
                        if (String.IsNullOrEmpty(validateItems[4]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataRowStart + i, colIdx5, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), i + 1);
                            lvlWarning = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, dataRowStart + i, colIdx5, false);
                        }
                        #endregion
                    }
                }

                // The colour follows the highest level reached over all rows, so a single faulty
                // cell anywhere turns tab 0 pink; yellow appears only when levelWarning already
                // held 1 for key 0 and no error was found.
                if (lvlWarning == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (lvlWarning == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        /// <summary>
        /// Always returns true; the outcome is shown only through cell marks and tab colours.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Clears the big-data error log before validation begins, so only this run's
                // entries remain.
                HTKKFile.deleteLogErrorBigData();
                bool result = true;
                // Validate_0 sets the colour of tab 0 first. The loop below may then recolour
                // any tab, tab 0 included, from levelWarning.
                Validate_0(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                // Each key is used as a tab index, so every key must match an existing tab.
                foreach (KeyValuePair<int, int> entry in levelWarning)
                {
                    int key = entry.Key;
                    int value = entry.Value;
                    // A level of 2 always paints the tab pink, while a level of 1 paints yellow
                    // only over white, so a tab Validate_0 has made pink is never lowered to
                    // yellow.
                    if (value == 2)
                        winFpSpread.TabStrip[key].BackColor = Color.Pink;
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                        winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                }
                return result;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hiển thị form bảng kê
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // Active row and column are 0-based, so the list form opens only for the cell in
                // the second row and second column; other cells do nothing.
                int idxCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int idxRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int idxSheet = winFpSpread.ActiveSheetIndex;
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                if (idxRow == 1 && idxCol == 1)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_KhauTruThueTNCN.xls");
                }
            }
            catch (Exception ex)
            {
                // Unlike most handlers here, the error is logged and swallowed, so a failed click
                // does not reach the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Imported values bypass CellChange_0, so the text cell is rebuilt here; any error
                // is logged and not rethrown.
                SoTienBangChu(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
