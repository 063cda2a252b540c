/*
 * Sets up and checks a declaration form held in a FarPoint Spread workbook: it binds period data
 * onto the first sheet, keeps two summary cells there linked by formula to BD32 and BD33, and
 * validates the rows of the table on the second sheet. Every cell position comes from
 * GeneralFunctions.ArrayCellId, whose result is used as column at index 0 and row at index 1. The
 * clearing, cell-change, formula-update and refresh methods all rewrite the same two AB-column
 * formulas and differ only in when they do it, or, on refresh, whether. isValidDuLieuTK runs the
 * first-sheet check and then the second-sheet row check, taking each sheet's starting warning
 * level from levelWarning and colouring the sheet tabs pink, yellow or white. Errors are logged
 * through HTKKFile.Log; the binding and clearing methods stop there, while the others rethrow.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The class has no fields, so each method works only on the spread, sheet and info objects
    /// passed in, and no state carries over from one call to the next.
    /// </summary>
    public class ForeignContractorTaxSheet2
    { 
        #region AutoBindData
       
        /// <summary>
        /// Fills the period header, locks two cells for one declaration type and brings
        /// PeriodInfo.Nam into line with the year part of DenNgay; it changes the PeriodInfo object
        /// the caller passed in.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region auto điền dữ liệu

                // The arrays are indexed as [1] for row and [0] for column, matching the
                // Cells[row, column] order used below.
                int[] dataLocationTenQuyetToan = GeneralFunctions.ArrayCellId("BE_10");
                int[] dataLocationMaQuyetToan = GeneralFunctions.ArrayCellId("BD_10");
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    // Name and code are written only when MaQuyetToan has text, so an empty code
                    // leaves whatever BE10 and BD10 already held.
                    sView.Cells[dataLocationTenQuyetToan[1], dataLocationTenQuyetToan[0]].Text = PeriodInfo.TenQuyetToan;
                    sView.Cells[dataLocationMaQuyetToan[1], dataLocationMaQuyetToan[0]].Text = PeriodInfo.MaQuyetToan;
                }
                int[] denNgay = GeneralFunctions.ArrayCellId("N_23");
                int[] denNgay2 = GeneralFunctions.ArrayCellId("AH_23");
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    // For LoaiToKhai "B" the cells N23 and AH23 are locked; for any other type
                    // their lock state is left as it is.
                    sView.Cells[denNgay[1], denNgay[0]].Locked = true;
                    sView.Cells[denNgay2[1], denNgay2[0]].Locked = true;
                }                   
                // DenNgay is split on '/', and only a three-part value replaces Nam, using its
                // third part; a value with any other number of parts leaves Nam unchanged.
                string[] strDenNgay = PeriodInfo.DenNgay.Split('/');
                if (strDenNgay.Length == 3)
                {
                    if (PeriodInfo.Nam != strDenNgay[2])
                    {
                        PeriodInfo.Nam = strDenNgay[2];
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Failures are only logged here, so a null DenNgay, which makes Split throw, ends
                // the method quietly with Nam untouched.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region ClearData

        /// <summary>
        /// Puts the formulas back into AB32 and AB33 so that they again show the values of BD32 and
        /// BD33.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                string formula1 = "BD32";
                string formula2 = "BD33";
                int column1 = HTKKFile.ColumnLettersToIndex("BD");
                int column2 = HTKKFile.ColumnLettersToIndex("BS");
                int[] cellID1 = GeneralFunctions.ArrayCellId("AB_32");
                int[] cellID2 = GeneralFunctions.ArrayCellId("AB_33");
                // The formula is a plain cell reference, so AB32 shows whatever BD32 currently
                // holds.
                winFpSpread.Sheets[0].Cells[cellID1[1], cellID1[0]].Formula = formula1;
                winFpSpread.Sheets[0].Cells[cellID2[1], cellID2[0]].Formula = formula2;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region CellChange     
        /// <summary>
        /// Re-links only the summary cell tied to the edited column: an edit in column BD restores
        /// AB32's formula, and an edit in column BS restores AB33's. Edits in any other column
        /// change nothing, and iRow is not consulted.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string formula1 = "BD32";
                string formula2 = "BD33";
                int column1 = HTKKFile.ColumnLettersToIndex("BD");
                int column2 = HTKKFile.ColumnLettersToIndex("BS");
                int[] cellID1 = GeneralFunctions.ArrayCellId("AB_32");
                int[] cellID2 = GeneralFunctions.ArrayCellId("AB_33");
                // column1 and column2 are zero-based indexes from ColumnLettersToIndex, so iCol
                // has to use the same zero-based numbering for these matches to hit.
                if (iCol == column1)// Phụ thuộc vào tên của cột trong sheet
                    winFpSpread.Sheets[0].Cells[cellID1[1], cellID1[0]].Formula = formula1;
                if (iCol == column2)
                    winFpSpread.Sheets[0].Cells[cellID2[1], cellID2[0]].Formula = formula2;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Unlike the binding and clearing methods, a failure here is rethrown to the
                // caller after logging.
                throw ex;
            }
        }

        #endregion

        #region UpdateFormula
        /// <summary>
        /// Restores both AB formulas without conditions, doing the same cell work as ClearData_1
        /// but rethrowing errors instead of swallowing them.
        /// </summary>
        public void UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                string formula1 = "BD32";
                string formula2 = "BD33";
                int column1 = HTKKFile.ColumnLettersToIndex("BD");
                int column2 = HTKKFile.ColumnLettersToIndex("BS");
                int[] cellID1 = GeneralFunctions.ArrayCellId("AB_32");
                int[] cellID2 = GeneralFunctions.ArrayCellId("AB_33");
                winFpSpread.Sheets[0].Cells[cellID1[1], cellID1[0]].Formula = formula1;
                winFpSpread.Sheets[0].Cells[cellID2[1], cellID2[0]].Formula = formula2;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion           
        #region Refresh
        /// <summary>
        /// When actionType is 2, the AB32 and AB33 formulas are removed and both cells are set to
        /// 0. Any other actionType restores both formulas.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int actionType)
        {
            try
            {
                string formula1 = "BD32";
                string formula2 = "BD33";
                int column1 = HTKKFile.ColumnLettersToIndex("BD");
                int column2 = HTKKFile.ColumnLettersToIndex("BS");
                int[] cellID1 = GeneralFunctions.ArrayCellId("AB_32");
                int[] cellID2 = GeneralFunctions.ArrayCellId("AB_33");
                if (actionType == 2)
                {
                    // The formula is cleared before the zero is written, so the cell is left
                    // holding a plain value instead of a formula.
                    winFpSpread.Sheets[0].Cells[cellID1[1], cellID1[0]].ResetFormula();
                    winFpSpread.Sheets[0].Cells[cellID1[1], cellID1[0]].Value = 0;
                    winFpSpread.Sheets[0].Cells[cellID2[1], cellID2[0]].ResetFormula();
                    winFpSpread.Sheets[0].Cells[cellID2[1], cellID2[0]].Value = 0;
                }
                else
                {
                    winFpSpread.Sheets[0].Cells[cellID1[1], cellID1[0]].Formula = formula1;
                    winFpSpread.Sheets[0].Cells[cellID2[1], cellID2[0]].Formula = formula2;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region isValidate

        /// <summary>
        /// Validates sheet 0 and then sheet 1. Failures are shown by pink cells and tab colours
        /// rather than by the return value, which is true whenever neither check throws.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // levelWarning key 0 belongs to this sheet and key 1 to the next, matching
                // TabStrip indexes 0 and 1.
                checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                checkPL4_1(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
               
                
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Runs no cell checks. It only colours tab 0 from the level already stored under key 0.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int leveltoKhai1 = 0;
                // When key 0 is missing, TryGetValue leaves the level at 0, so the tab turns
                // white.
                levelWarning.TryGetValue(0, out leveltoKhai1);
                if (leveltoKhai1 == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (leveltoKhai1 == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = Color.White;
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks every row of the first table on sheet 1, marks failing cells pink with a message,
        /// and colours tab 1 from the worst level it finds.
        /// </summary>
        private void checkPL4_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int valuePL4_1 = 0;
                // The level starts from key 1 in levelWarning, can only be raised to 2 by the
                // checks below, and is never written back to the dictionary.
                levelWarning.TryGetValue(1, out valuePL4_1);
                // A hidden sheet returns here, before any row is checked and before tab 1 is
                // coloured.
                if (!sView.Visible) return;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tableinfo = sheetInfo.Tables[0];
                // Row i of the model is read from sheet row DataLocationTemplateRowStart - 1 + i.
                // For example, a template start of 23 with three model rows reads sheet rows 22,
                // 23 and 24.
                int existRowEpmty = tableinfo.Location.DataLocationTemplateRowStart-1;
                string valueMST = "";// column E
                string valueTenKH = "";// column L
                string valueMSTKH = "";// column R
                string valueNDung = "";// column Y
                string valueTuNgay = "";// column AG
                string valueDenNgay = "";// column AM
                string valueGDong = "";// column AR
                string valueGHan = "";// column AW
                double valueSTien = 0;// column BD
                double valueMSThue = 0;// column BS

                // Only the column part of each address is used; the row 23 in these strings has no
                // effect on which rows are read.
                int column1 = GeneralFunctions.ArrayCellId("E_23")[0];
                int column2 = GeneralFunctions.ArrayCellId("L_23")[0];
                int column3 = GeneralFunctions.ArrayCellId("R_23")[0];
                int column4 = GeneralFunctions.ArrayCellId("Y_23")[0];
                int column5 = GeneralFunctions.ArrayCellId("AG_23")[0];
                int column6 = GeneralFunctions.ArrayCellId("AM_23")[0];
                int column7 = GeneralFunctions.ArrayCellId("AR_23")[0];
                int column8 = GeneralFunctions.ArrayCellId("AW_23")[0];
                int column9 = GeneralFunctions.ArrayCellId("BD_23")[0];
                int column10 = GeneralFunctions.ArrayCellId("BS_23")[0];
                int column11 = GeneralFunctions.ArrayCellId("CC_23")[0];
                // The number of rows checked comes from tableinfo.RowsValues, not from the sheet,
                // so sheet rows beyond that count are never checked.
                for (int i = 0; i < tableinfo.RowsValues.Count; i++)
                {
                    valueMST = sView.Cells[existRowEpmty + i, column1].Text; // column E
                    valueTenKH = sView.Cells[existRowEpmty + i, column2].Text; // column L
                    valueMSTKH = sView.Cells[existRowEpmty + i, column3].Text; // column R
                    valueNDung = sView.Cells[existRowEpmty + i, column4].Text; // column Y
                    valueTuNgay = sView.Cells[existRowEpmty + i, column5].Text; // column AG
                    valueDenNgay = sView.Cells[existRowEpmty + i, column6].Text; // column AM
                    valueGDong = sView.Cells[existRowEpmty + i, column7].Text; // column AR
                    valueGHan = sView.Cells[existRowEpmty + i, column8].Text; // column AW
                    // The two amounts are read from cell Value rather than Text, so the display
                    // format does not affect the zero checks further down.
                    valueSTien = ConvertHelpers.ConvertToDouble(sView.Cells[existRowEpmty + i, column9].Value);// column BD = Hợp đồng
                    valueMSThue = ConvertHelpers.ConvertToDouble(sView.Cells[existRowEpmty + i, column10].Value);// column BS = ncc
                    // The text in column CC is the key used for the duplicate check below.
                    string _valueTrung = ConvertHelpers.ConvertCellValueToText(sView, existRowEpmty + i, column11);

                    // Old marks on columns E to BS are removed before the row is checked again, so
                    // a corrected cell loses its pink colour. Column CC is not cleared.
                    HTKKFile.RemoveValidate(sView, existRowEpmty + i, column1, false);
                    HTKKFile.RemoveValidate(sView, existRowEpmty + i, column2, false);
                    HTKKFile.RemoveValidate(sView, existRowEpmty + i, column3, false);
                    HTKKFile.RemoveValidate(sView, existRowEpmty + i, column4, false);
                    HTKKFile.RemoveValidate(sView, existRowEpmty + i, column5, false);
                    HTKKFile.RemoveValidate(sView, existRowEpmty + i, column6, false);
                    HTKKFile.RemoveValidate(sView, existRowEpmty + i, column7, false);
                    HTKKFile.RemoveValidate(sView, existRowEpmty + i, column8, false);
                    HTKKFile.RemoveValidate(sView, existRowEpmty + i, column9, false);
                    HTKKFile.RemoveValidate(sView, existRowEpmty + i, column10, false);
                    #region Valid Chỉ tiêu
                    // Every required-field failure uses the message at E_13. A missing value in E,
                    // R, AG, AM, AR or AW, or a zero in BD or BS, raises the level to 2.
                    if (string.IsNullOrEmpty(valueMST))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        valuePL4_1 = 2;
                    }
                    if (!string.IsNullOrEmpty(valueTenKH))
                    {
                        // Columns L and Y may be left empty, but any text in them must pass
                        // ValidateBase.CheckMaSoThue; otherwise they get the E_17 message.
                        if (!ValidateBase.CheckMaSoThue(valueTenKH))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")));
                            valuePL4_1 = 2;
                        }
                    }
                    if (string.IsNullOrEmpty(valueMSTKH))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column3, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        valuePL4_1 = 2;
                    }
                    if (!string.IsNullOrEmpty(valueNDung))
                    {
                        if (!ValidateBase.CheckMaSoThue(valueNDung))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column4, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")));
                            valuePL4_1 = 2;
                        }
                    }
                    if (string.IsNullOrEmpty(valueTuNgay))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column5, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        valuePL4_1 = 2;
                    }
                    if (string.IsNullOrEmpty(valueDenNgay))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column6, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        valuePL4_1 = 2;
                    }
                    // The AR date is parsed before the empty check because it is also needed
                    // later, when AW is compared against it.
                    DateTime dtNgayTu = ConvertHelpers.ConvertToDateTime(valueGDong, "dd/MM/yyyy");
                    if (string.IsNullOrEmpty(valueGDong))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column7, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        valuePL4_1 = 2;
                    }
                    else
                    {// Kiểm tra ngày từ: Định dạng ngày sai, Ngày từ > Ngày hiện tại:
                        // A result of DateTime.MinValue is treated as a bad date format and gets
                        // the E_29 message.
                        if (dtNgayTu == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column7, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29")));
                            valuePL4_1 = 2;
                        }
                        else
                        {
                            // The comparison uses >= 0, so a date equal to today fails with E_30,
                            // the same as a later date.
                            if (DateTime.Compare(dtNgayTu, DateTime.Today) >= 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column7, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")));
                                valuePL4_1 = 2;
                            }
                        }
                    }
                    if (string.IsNullOrEmpty(valueGHan))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column8, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        valuePL4_1 = 2;
                    }
                    else
                    {
                        // AW goes through the same format and today checks as AR, and then must
                        // not fall before the AR date.
                        DateTime dtNgayDen = ConvertHelpers.ConvertToDateTime(valueGHan, "dd/MM/yyyy");
                        // Kiểm tra ngày đến: Định dạng ngày sai, Ngày đến > Ngày hiện tại:
                        if (dtNgayDen == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column8, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29")));
                            valuePL4_1 = 2;
                        }
                        else
                        {
                            if (DateTime.Compare(dtNgayDen, DateTime.Today) >= 0)// Ngày đến > ngày hiện tại
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column8, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")));
                                valuePL4_1 = 2;
                            }
                            else if (DateTime.Compare(dtNgayDen, dtNgayTu) < 0)
                            {
                                // This is reached only when the AW date parsed and is before
                                // today. If the AR date is MinValue, no date compares lower, so no
                                // E_31 mark can appear.
                                HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column8, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31")));
                                valuePL4_1 = 2;
                            }
                        }
                    }
                    // Any cell value that converts to 0 is marked as missing.
                    if (valueSTien == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column9, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        valuePL4_1 = 2;
                    }
                    if (valueMSThue == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column10, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")));
                        valuePL4_1 = 2;
                    }
                    #region Valid trùng 
                    // The count compares the trimmed CC text of this sheet row with element 12 of
                    // each model row, including this row's own entry. A count above one therefore
                    // means another model row shares the key.
                    int count = tableinfo.RowsValues.Count(p => p.RowValue[12].Equals(_valueTrung.Trim()));                        
                        if (count > 1)
                        {
                            // Duplicate marks use the E_25 message and also pass the one-based row
                            // number i + 1.
                            HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), i+1);
                            HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column3, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), i + 1);
                            HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column5, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), i + 1);
                            HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column6, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), i + 1);
                            valuePL4_1 = 2;
                        HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column7, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), i + 1);
                        valuePL4_1 = 2;
                        HTKKFile.SetNodeBackGroundPink(sView, existRowEpmty + i, column8, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), i + 1);
                        valuePL4_1 = 2;
                    }
                    #endregion
                    #endregion


                }

           
            // Tab 1 turns pink at level 2, yellow at level 1 and white otherwise. Level 1 can come
            // only from the starting value in levelWarning.
            if (valuePL4_1 == 2)
                sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
            else if (valuePL4_1 == 1)
                sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
            else sView.FpSpread.TabStrip[1].BackColor = Color.White;
        }
            catch (Exception ex)
            {
                // Errors are logged and then rethrown, so they reach isValidDuLieuTK, which logs
                // and rethrows them again.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

      
        #endregion

    }
}
