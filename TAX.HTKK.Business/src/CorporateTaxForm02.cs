/*
 * Handles events and validation for a two-sheet declaration in a FarPoint Spread control, where
 * sheet 0 is the main form and sheet 1 holds an appendix table. When data is bound, three flag
 * cells on sheet 0 are filled from the period and the two signer checkboxes are set from the
 * common info; later clicks keep those checkboxes mutually exclusive. The appendix cell R_19 has
 * its formula rewritten to point at sheet 0's current name and is then recalculated.
 * isValidDuLieuTK runs the sheet 0 check and then the sheet 1 check, each of which pinks bad cells
 * and sets its own tab colour, then lays caller-supplied warning levels over those colours and
 * fails when either tab is pink. Cell positions are kept as "letters_row" strings and are turned
 * into arrays each time a property is read.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The fields are only cell addresses and path strings that no method assigns, so the handlers
    /// share no mutable state between calls.
    /// </summary>
    public class CorporateTaxForm02
    {
        /// <summary>
        /// These three cells receive the "1"/"0" flags that AutoBindData_0 sets from the period
        /// value.
        /// </summary>
        private string cellId_ct01Val = "O_30";
        private string cellId_ct02Val = "P_30";
        private string cellId_ct03Val = "Q_30";
        /// <summary>
        /// These are the two signer checkboxes on sheet 0. ButtonClick_0 keeps at most one of them
        /// ticked, and Validate_0 requires exactly one when an agent tax number is present.
        /// </summary>
        private string cellId_ct16_donvi = "P_49";
        private string cellId_ct16_daily = "Z_49";

        /// <summary>
        /// This is the sheet 1 cell whose formula UpdateFormula_1 and Refresh_1 rewrite.
        /// </summary>
        private string cellId_PL1_ct9 = "R_19";

        /// <summary>
        /// This is the path of a static cell on sheet 1. Validate_1 pinks it together with the
        /// percentage cell when the total is not 100.
        /// </summary>
        private string pathPL1_tongCot5 = "PLuc_01_DK/tongCong";
        private string fmlPL1_tongCot5 = "SUM(AB{0}:AK{1})"; //tính từ dữ liệu tờ 01;

        /// <summary>
        /// Đưa mảng cột dữ liệu trong Tờ khai từ mảng chữ cái sang số
        /// </summary>
        private int[] CellId_ct01Val
        {
            // The value is recomputed on every read. Callers use element [1] as the row and
            // element [0] as the column of Cells.
            get { return GeneralFunctions.ArrayCellId(cellId_ct01Val); }
        }

        /// <summary>
        /// CellId_ct02Val
        /// </summary>
        private int[] CellId_ct02Val
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct02Val); }
        }

        /// <summary>
        /// CellId_ct03Val
        /// </summary>
        private int[] CellId_ct03Val
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct03Val); }
        }
        /// <summary>
        /// CellId_ct16_donvi
        /// </summary>
        private int[] CellId_ct16_donvi
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct16_donvi); }
        }
        /// <summary>
        /// CellId_ct16_daily
        /// </summary>
        private int[] CellId_ct16_daily
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct16_daily); }
        }

        /// <summary>
        /// CellId_PL1_ct9
        /// </summary>
        private int[] CellId_PL1_ct9
        {
            get { return GeneralFunctions.ArrayCellId(cellId_PL1_ct9); }
        }

        #region Các cột trong bảng của tờ khai

        /// <summary>
        /// Column D -PLuc_01
        /// </summary>
        private int idxPL1_ColD
        {
            // These are the five appendix table columns read by Validate_1. One is subtracted from
            // the ColumnLettersToIndex result before it is used as a Cells column index.
            get { return HTKKFile.ColumnLettersToIndex("D") - 1; }
        }

        /// <summary>
        /// Column L -PLuc_01
        /// </summary>
        private int idxPL1_ColL
        {
            get { return HTKKFile.ColumnLettersToIndex("L") - 1; }
        }

        /// <summary>
        /// Column U -PLuc_01
        /// </summary>
        private int idxPL1_ColU
        {
            get { return HTKKFile.ColumnLettersToIndex("U") - 1; }
        }

        /// <summary>
        /// Column AB -PLuc_01
        /// </summary>
        private int idxPL1_ColAB
        {
            get { return HTKKFile.ColumnLettersToIndex("AB") - 1; }
        }

        /// <summary>
        /// Column AL -PLuc_01
        /// </summary>
        private int idxPL1_ColAL
        {
            get { return HTKKFile.ColumnLettersToIndex("AL") - 1; }
        }
        #endregion


        #region Các ô text được sử dụng trong Validate
        /// <summary>
        /// These cells hold the error texts read through HTKKFile.GetMessage. E13, E19, E28 and E29
        /// are read from sheet 1, and E19 and E25 from sheet 0, so the same address can give
        /// different text on each sheet.
        /// </summary>
        private int[] CellId_E13
        {
            get { return GeneralFunctions.ArrayCellId("E_13"); }
        }

        private int[] CellId_E19
        {
            get { return GeneralFunctions.ArrayCellId("E_19"); }
        }

        private int[] CellId_E25
        {
            get { return GeneralFunctions.ArrayCellId("E_25"); }
        }

        private int[] CellId_E28
        {
            get { return GeneralFunctions.ArrayCellId("E_28"); }
        }

        private int[] CellId_E29
        {
            get { return GeneralFunctions.ArrayCellId("E_29"); }
        }
        #endregion
        /// <summary>
        /// This fills initial values on sheet 0 from the period and the common info. Any exception
        /// is logged and rethrown.
        /// </summary>
        public void AutoBindData_0(
                FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
            )
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo0 = ToKhaiInfo.SheetInfos[0];//DK_TNDN

                #region Xử lý Cột theo Tiểu mục hạch toán

                string sTieuMucHachToan = PeriodInfo.TieuMucHachToanVal;
                // For "1", "2" and "3", exactly one flag cell gets "1": "1" marks O_30, "2" marks
                // Q_30 and "3" marks P_30. Any other value, including null, leaves all three cells
                // unchanged.
                switch (sTieuMucHachToan)
                {
                    case "1":
                        sViewTK.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Text = "1";
                        sViewTK.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Text = "0";
                        sViewTK.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Text = "0";
                        break;
                    case "2":
                        sViewTK.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Text = "0";
                        sViewTK.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Text = "0";
                        sViewTK.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Text = "1";
                        break;
                    case "3":
                        sViewTK.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Text = "0";
                        sViewTK.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Text = "1";
                        sViewTK.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Text = "0";
                        break;
                    default:
                        break;
                }
                #endregion

                // With no agent tax number, both signer checkboxes are cleared.
                // Otherwise the agent box is ticked, but only for a fresh declaration, so a value
                // loaded from file is kept.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sViewTK, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sViewTK, CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);
                }
                else
                {
                    if (!sheetInfo0.IsReadDataFile)
                        sViewTK.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void CellChange_0(
                FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                long iRow, long iCol
                )
        {
            try
            {
                int idxSheetSelected = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo0 = ToKhaiInfo.SheetInfos[0];

                //DK_TNDN
                if (idxSheetSelected == 0)
                {
                    SheetView sViewTK = winFpSpread.Sheets[0];
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void CellChange_1(
                FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                long iRow, long iCol
                )
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo1 = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo table0 = sheetInfo1.Tables[0];
                int idxDataRowStart = table0.Location.DataLocationTemplateRowStart - 1;
                int idxRowEnd = idxDataRowStart + table0.RowsValues.Count - 1;

                HTKKCMCCellInfo staticCell = sheetInfo1.StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals(pathPL1_tongCot5);
                });

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Every "01" in the R_19 formula on sheet 1 is replaced with the current name of sheet 0,
        /// and sheet 1 is then recalculated. For example, with sheet 0 named X, a formula "'01'!B5"
        /// becomes "'X'!B5".
        /// </summary>
        public void UpdateFormula_1(
                FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                long iRow, long iCol
            )
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                SheetView sViewSub = winFpSpread.Sheets[1];

                string fml09 = sViewSub.Cells[CellId_PL1_ct9[1], CellId_PL1_ct9[0]].Formula;

                // After one replacement the Contains test fails, so later calls only recalculate,
                // unless the new sheet name itself contains "01".
                if (fml09.Contains("01"))
                {
                    sViewSub.Cells[CellId_PL1_ct9[1], CellId_PL1_ct9[0]].Formula = fml09.Replace("01", sViewTK.SheetName);
                }

                // Recalculation runs whether or not a replacement happened, so the sheet values
                // are refreshed on every call.
                sViewSub.RecalculateAll();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Refresh lại formula khi Thêm/xóa dòng
        /// </summary>
        public void Refresh_1(
                FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                int actionType
            )
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                SheetView sViewSub = winFpSpread.Sheets[1];

                // Action type 2 clears the formula and sets the cell to 0. Any other action
                // rewrites the formula the same way as UpdateFormula_1.
                if (actionType == 2)
                {
                    // The formula is removed first, so the cell is left holding a plain 0 rather
                    // than a computed value.
                    sViewSub.Cells[CellId_PL1_ct9[1], CellId_PL1_ct9[0]].ResetFormula();
                    sViewSub.Cells[CellId_PL1_ct9[1], CellId_PL1_ct9[0]].Value = 0;
                }
                else
                {
                    string fml09 = sViewSub.Cells[CellId_PL1_ct9[1], CellId_PL1_ct9[0]].Formula;

                    if (fml09.Contains("01"))
                    {
                        sViewSub.Cells[CellId_PL1_ct9[1], CellId_PL1_ct9[0]].Formula = fml09.Replace("01", sViewTK.SheetName);
                    }

                    sViewSub.RecalculateAll();
                }
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this one only logs the error, so a failure here does
                // not reach the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }



        /// <summary>
        /// This runs only while sheet 0 is active. A click on one signer checkbox that leaves it
        /// ticked clears the other one. Unticking leaves the other box alone, so both can end up
        /// clear, and Validate_0 reports that when an agent tax number exists.
        /// </summary>
        public void ButtonClick_0(
                FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                int idxRow, int idxCol
                )
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sViewTK = winFpSpread.Sheets[0];
                    //Xử lý checkbox trên 2 thành: Đơn vị chấp hành và Đại lý thuế
                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        // Convert.ToBoolean turns a null cell value into false, so an empty
                        // checkbox counts as unticked.
                        bool viewAsDaily = Convert.ToBoolean(sViewTK.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        if (viewAsDaily)
                            sViewTK.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                    }
                    else if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        bool viewAsUnit = Convert.ToBoolean(sViewTK.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (viewAsUnit)
                            sViewTK.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// This returns whether the declaration may proceed. levelWarning maps a sheet index in
        /// TabStrip to a level. With an empty dictionary, the result depends only on the two
        /// validations.
        /// </summary>
        public bool isValidDuLieuTK(
                            FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                            HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning
                            )
        {
            try
            {
                // The order matters. Both validations overwrite tab colours 0 and 1 outright, so
                // levelWarning must be applied after them or its colours would be lost.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                foreach (KeyValuePair<int, int> entry in levelWarning)
                {
                    int sheetIdx = entry.Key;
                    int levelWarn = entry.Value;
                    // Pink is never downgraded here: a level 2 entry forces pink, and yellow is
                    // only applied over a white tab. A tab already coloured keeps its colour for
                    // levels 1 and 2; any other level resets the tab to white.
                    if (levelWarn == 2 && winFpSpread.TabStrip[sheetIdx].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheetIdx].BackColor = Color.Pink;
                    else if (levelWarn == 1 && winFpSpread.TabStrip[sheetIdx].BackColor == Color.White)
                        winFpSpread.TabStrip[sheetIdx].BackColor = Color.Yellow;
                    else if (levelWarn != 1 && levelWarn != 2)
                        winFpSpread.TabStrip[sheetIdx].BackColor = Color.White;
                }

                // Only tabs 0 and 1 decide the result. For example, with levelWarning {1: 1} and
                // tab 1 white after validation, tab 1 turns yellow and the method still returns
                // true.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// This checks the signer checkboxes on sheet 0 and then sets tab 0 from sheetErrLevel,
        /// which only ever takes 0 or 2 in this method.
        /// </summary>
        public void Validate_0(
                FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
            )
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0]; //DK
                int sheetErrLevel = 0;

                //Replace tag
                string errReplace2Field = HTKKFile.GetMessage(sViewTK, CellId_E19);
                // The E19 text is shown when neither box is ticked, and the E25 text when both
                // are.
                string errReplaceField = HTKKFile.GetMessage(sViewTK, CellId_E25);

                // isReplaceByDate reads the unit checkbox and isReplaceByTerm reads the agent
                // checkbox.
                bool isReplaceByDate = Convert.ToBoolean(sViewTK.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                bool isReplaceByTerm = Convert.ToBoolean(sViewTK.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                // The pair is checked only when an agent tax number is present. Exactly one ticked
                // box clears both marks, and so does an empty agent number.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (isReplaceByDate && isReplaceByTerm)
                    {
                        //Báo 2 lỗi đều sai
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct16_daily[1], CellId_ct16_daily[0], errReplaceField, 0);
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct16_donvi[1], CellId_ct16_donvi[0], errReplaceField, 0);
                        sheetErrLevel = 2;
                    }
                    else if (!isReplaceByDate && !isReplaceByTerm)
                    {
                        //Báo lỗi người sử dụng chưa chọn 1 trong 2 giá trị
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct16_daily[1], CellId_ct16_daily[0], errReplace2Field, 0);
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct16_donvi[1], CellId_ct16_donvi[0], errReplace2Field, 0);
                        sheetErrLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sViewTK, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                    HTKKFile.RemoveValidate(sViewTK, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                }


                //Cập nhật màu sheet tương ứng lỗi
                if (sheetErrLevel == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (sheetErrLevel == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// This checks each data row of the first table on sheet 1, then the percentage total cell,
        /// and then sets tab 1 to pink or white. Only 0 and 2 are ever assigned to sheetErrLevel.
        /// </summary>
        public void Validate_1(
                    FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                    HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
                )
        {
            try
            {
                SheetView sheetChild1 = winFpSpread.Sheets[1];//Phụ lục 01-1/TNDN
                HTKKCMCSheetInfo sheetInfo1 = ToKhaiInfo.SheetInfos[1]; //Phuc_01_DK
                int sheetErrLevel = 0;

                //Replace tag
                string errMustAdd = HTKKFile.GetMessage(sheetChild1, CellId_E19);
                string errValidateTaxNo = HTKKFile.GetMessage(sheetChild1, CellId_E13);

                string errMinSumBy100 = HTKKFile.GetMessage(sheetChild1, CellId_E28);
                string errSumBy100 = HTKKFile.GetMessage(sheetChild1, CellId_E29);
                string strSum = string.Empty;
                // When the sheet info is null, the method returns before the tab colour is set, so
                // tab 1 keeps its current colour.
                if (sheetInfo1 == null)
                {
                    return;
                }

                //Kiểm tra MSDG ở bảng I
                HTKKCMCTableInfo table0 = sheetInfo1.Tables[0];
                // One is subtracted from the template start row to index Cells. The data rows
                // follow one after another, one row per entry of RowsValues.
                int idxDataRowStart = table0.Location.DataLocationTemplateRowStart - 1;
                // arrVal[3] holds the amount in column AB for each row. The row test in
                // HaveToValidateRow receives it with the other columns.
                string[] arrVal = new string[table0.RowsInfo.Cells.Count];
                bool hasDataAB = false;
                for (int iRow = 0; iRow < table0.RowsValues.Count; iRow++)
                {
                    arrVal[0] = sheetChild1.Cells[idxDataRowStart + iRow, idxPL1_ColD].Text;
                    arrVal[1] = sheetChild1.Cells[idxDataRowStart + iRow, idxPL1_ColL].Text;
                    arrVal[2] = sheetChild1.Cells[idxDataRowStart + iRow, idxPL1_ColU].Text;
                    arrVal[3] = sheetChild1.Cells[idxDataRowStart + iRow, idxPL1_ColAB].Text;
                    arrVal[4] = sheetChild1.Cells[idxDataRowStart + iRow, idxPL1_ColAL].Text;

                    bool isValidRow = GeneralFunctions.HaveToValidateRow(table0.RowsInfo, arrVal);
                    // hasDataAB records whether at least one row passed HaveToValidateRow.
                    if (isValidRow) hasDataAB = true;

                    // Rows that the row test rejects have their D and L marks cleared and are
                    // skipped, so strSum is not updated for them.
                    if (!isValidRow)
                    {
                        HTKKFile.RemoveValidate(sheetChild1, idxDataRowStart + iRow, idxPL1_ColD, false);
                        HTKKFile.RemoveValidate(sheetChild1, idxDataRowStart + iRow, idxPL1_ColL, false);
                        continue;
                    }
                    strSum = arrVal[0] + arrVal[1] + arrVal[2] + arrVal[3] + arrVal[4];
                    // Commas and zeros are removed so that rows holding only zero amounts count as
                    // empty. For example, "" + "" + "0" + "1,000" + "" gives "01,000", which
                    // becomes "1". That is non-empty, so a missing tax number is reported.
                    strSum = strSum.Replace(",", "").Replace("0", "");
                    //Kiểm tra MST
                    if (string.IsNullOrEmpty(arrVal[0]) && !string.IsNullOrEmpty(strSum))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetChild1, idxDataRowStart + iRow, idxPL1_ColD, errMustAdd, 0);
                        sheetErrLevel = 2;
                    }
                    else if (!ValidateBase.CheckMaSoThue(arrVal[0]) && !string.IsNullOrEmpty(strSum))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetChild1, idxDataRowStart + iRow, idxPL1_ColD, errValidateTaxNo, 0);
                        sheetErrLevel = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheetChild1, idxDataRowStart + iRow, idxPL1_ColD, false);
                    //Kiểm tra các cột bắt buộc nhập Mã số địa giới
                    if (string.IsNullOrEmpty(arrVal[1]) && !string.IsNullOrEmpty(strSum))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetChild1, idxDataRowStart + iRow, idxPL1_ColL, errMustAdd, 0);
                        sheetErrLevel = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheetChild1, idxDataRowStart + iRow, idxPL1_ColL, false);
                }


                // Both static cells must exist in StaticCells. If Find returns null, the index
                // access below throws, and the error is logged and rethrown.
                HTKKCMCCellInfo staticCell1 = sheetInfo1.StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path == "PathU29";
                });
                HTKKCMCCellInfo staticCell2 = sheetInfo1.StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path == pathPL1_tongCot5; //PLuc_01_DK/tongCong
                });

                // The template indexes are reduced by one to address Cells. A null value converts
                // to 0, which fails the 100 test.
                double t = Convert.ToDouble(sheetChild1.Cells[staticCell1.CellTemplate.RowIndex - 1, staticCell1.CellTemplate.ColIndex - 1].Value);

                // The comparison with 100 is exact: a total of 99.5 is pinked, while 100 clears
                // both marks. strSum still holds the value from the last row that passed, so this
                // check also needs that row to contain a non-zero value.
                if (t != 100 && hasDataAB && !string.IsNullOrEmpty(strSum))
                {
                    //Báo lỗi ô tổng phân chia khác 100%
                    HTKKFile.SetNodeBackGroundPink(sheetChild1, staticCell1.CellTemplate.RowIndex - 1, staticCell1.CellTemplate.ColIndex - 1, errMinSumBy100, 0);
                    HTKKFile.SetNodeBackGroundPink(sheetChild1, staticCell2.CellTemplate.RowIndex - 1, staticCell2.CellTemplate.ColIndex - 1, errSumBy100, 0);//PLuc_01_DK/tongCong
                    sheetErrLevel = 2;
                }
                else
                {
                    HTKKFile.RemoveValidateBackGround(sheetChild1, staticCell1.CellTemplate.RowIndex - 1, staticCell1.CellTemplate.ColIndex - 1);
                    HTKKFile.RemoveValidateBackGround(sheetChild1, staticCell2.CellTemplate.RowIndex - 1, staticCell2.CellTemplate.ColIndex - 1);
                }

                // The tab colour is set only from this method's own checks. isValidDuLieuTK
                // adjusts it afterwards.
                if (sheetErrLevel == 2)
                    winFpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (sheetErrLevel == 1)
                    winFpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        private void XuLyCT22_ct5(SheetView sViewTK)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

    }
}
