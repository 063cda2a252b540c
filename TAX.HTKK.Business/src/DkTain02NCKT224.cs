/*
 * Drives one tax declaration form shown in a spreadsheet with at least three sheets: it fills
 * defaults when the form opens, reacts to edits and checkbox clicks, and checks the data before it
 * is accepted. AutoBindData_0 first calls LayGiaTriKyTruoc, which uses GetPreperiodFilename to
 * find the saved declaration of the month just before the current period and read two figures from
 * it. Those figures stay in the preVal fields, seed the form, and are what Validate_0 later
 * compares against. isValidDuLieuTK runs Validate_0 on sheet 0 and Validate_2 on sheet 2, which
 * highlight cells and colour their own tabs, then merges the caller's warning levels into the tab
 * colours and fails when either tab is pink. CellChange_1, Refresh_1 and ClearData_1 look after
 * one cell on sheet 0 whose formula points at BG64, restoring it, or removing it and zeroing the
 * cell.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Xml;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.IO;

using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;


namespace TAX.HTKK.Business
{
    /// <summary>
    /// Instance methods share preVal_ct29 and preVal_ct36, so AutoBindData_0 must run on the same
    /// instance before isValidDuLieuTK or Validate_0 for the earlier-period comparison to use the
    /// loaded values.
    /// </summary>
    public class DkTain02Nckt224
    {
        #region Bien
        /// <summary>
        /// Cell ids are written as column letters, an underscore and a row number; callers turn
        /// them into int arrays through GeneralFunctions.ArrayCellId and index them as [1] for the
        /// row and [0] for the column. AutoBindData_0 writes the text "1" or "0" into O_30, P_30
        /// and Q_30 from the period's TieuMucHachToanVal, so exactly one of them is "1" for the
        /// values "1", "2" and "3".
        /// </summary>
        private string cellId_O30 = "O_30";
        private string cellId_P30 = "P_30";
        private string cellId_Q30 = "Q_30";

        /// <summary>
        /// The two receiver checkboxes, the unit box and the agent box. ButtonClick_0 keeps them
        /// from both staying ticked, and Validate_0 marks them pink when both or neither are ticked
        /// while an agent tax code exists.
        /// </summary>
        private string cellId_ct16_donvi = "P_49";
        private string cellId_ct16_daily = "AA_49";

        /// <summary>
        /// Cell that AutoBindData_0 seeds with preVal_ct29 and that Validate_0 reads back as ct29
        /// to compare with the earlier period.
        /// </summary>
        private string cellId_ct26 = "AV_57";

        /// <summary>
        /// Validate_0 clears the note and background of this cell when no visible 02-1/PL-DK sheet
        /// is found.
        /// </summary>
        private string cellId_ct28 = "AV_59";

        /// <summary>
        /// XPath values matched against the Path attribute of Cell nodes in the earlier period's
        /// saved XML; the ct29 and ct36 nodes supply preVal_ct29 and preVal_ct36.
        /// </summary>
        private string path_ct29 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct29";

        /// <summary>
        /// Cell whose formula CellChange_1 sets to "BG64", pointing it at the cell that
        /// cellId_Tong8_PL2 names.
        /// </summary>
        private string cellId_ct31 = "AV_64";
        private string cellId_Tong8_PL2 = "BG_64";

        /// <summary>
        /// Cell seeded with preVal_ct36 and read back as ct36 by Validate_0.
        /// </summary>
        private string cellId_ct33 = "AV_67";

        private string path_ct36 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct36";

        private string cellId_PL1_ct9 = "K_19";

        /// <summary>
        /// preVal_ct29 defaults to 0 when no earlier file or node is found. Because of that, 0
        /// serves both as "no carry-over" in AutoBindData_0 and as the value Validate_0
        /// compares against.
        /// </summary>
        double preVal_ct29;
        /// <summary>
        /// Null until LayGiaTriKyTruoc finds the ct36 node; while null, AutoBindData_0 writes
        /// nothing into the ct33 cell and Validate_0 skips the ct36 comparison, so a real 0 and a
        /// missing value stay distinct here. LayGiaTriKyTruoc never clears either preVal field, so
        /// values from an earlier call on the same instance remain when no file or node is found.
        /// </summary>
        double? preVal_ct36;
        #endregion

        #region CellId

        /// <summary>
        /// Each property re-parses its id string on every read, so the row and column always follow
        /// the string fields above.
        /// </summary>
        private int[] CellId_O30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_O30);
            }
        }

        private int[] CellId_P30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_P30);
            }
        }

        private int[] CellId_Q30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_Q30);
            }
        }

        private int[] CellId_ct16_donvi
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct16_donvi);
            }
        }

        private int[] CellId_ct16_daily
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct16_daily);
            }
        }

        private int[] CellId_ct26
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct26);
            }
        }

        private int[] CellId_ct28
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct28);
            }
        }

        private int[] CellId_ct31
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct31);
            }
        }

        private int[] CellId_Tong8_PL2
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_Tong8_PL2);
            }
        }

        private int[] CellId_ct33
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct33);
            }
        }

        private int[] CellId_PL1_ct9
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_PL1_ct9);
            }
        }

        #endregion

        #region Index

        /// <summary>
        /// Zero-based column indexes, one less than HTKKFile.ColumnLettersToIndex; CellChange_1
        /// compares them with iCol - 1 and Validate_2 uses them to address sheet cells.
        /// </summary>
        private int idxPL1_ColD
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("D") - 1;
            }
        }
        private int idxPL1_ColL
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("L") - 1;
            }
        }
        private int idxPL1_ColU
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("U") - 1;
            }
        }
        private int idxPL1_ColY
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("Y") - 1;
            }
        }
        private int idxPL1_ColAB
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AB") - 1;
            }
        }
        private int idxPL1_ColAD
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AD") - 1;
            }
        }
        private int idxPL1_ColAL
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AL") - 1;
            }
        }
        private int idxPL1_ColAJ
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AJ") - 1;
            }
        }

        #endregion

        #region Validate
        /// <summary>
        /// Ids passed to HTKKFile.GetMessage to obtain the messages attached to highlighted cells;
        /// Validate_0 passes sheet 0 and Validate_2 uses the FpSpread overload.
        /// </summary>
        private int[] CellId_E13
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_13");
            }
        }
        private int[] CellId_E23
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_23");
            }
        }
        private int[] CellId_E25
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_25");
            }
        }
        private int[] CellId_E28
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_28");
            }
        }
        private int[] CellId_E29
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_29");
            }
        }
        private int[] CellId_E35
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_35");
            }
        }
        private int[] CellId_E36
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_36");
            }
        }

        #endregion

        /// <summary>
        /// auto bind data
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region T: [ĐƠN VỊ TÍNH]

                // Adjusts the template metadata of the 02-1/PL-DK sheet before it is shown: for
                // any period value other than "1", the first cell's default becomes "m3" and
                // "Thùng" in the first entry of the first row value is replaced by "m3". Only the
                // first sheet with that name is touched, because the loop breaks after it even
                // when that sheet has no table.
                List<HTKKCMCSheetInfo> sheetInfos = ToKhaiInfo.SheetInfos;
                SheetView View = null;
                if (sheetInfos != null && sheetInfos.Count > 0)
                {
                    foreach (HTKKCMCSheetInfo sheet in sheetInfos)
                    {
                        if (sheet != null && sheet.SheetName == "02-1/PL-DK")
                        {
                            HTKKCMCTableInfo table = sheet != null && sheet.Tables != null && sheet.Tables.Count > 0 ? sheet.Tables[0] : null;
                            if (table != null)
                            {
                                HTKKCMCRowInfo rowInfo = table.RowsInfo;
                                if (PeriodInfo.TieuMucHachToanVal != "1" && rowInfo!=null)
                                    rowInfo.Cells[0].DefaultValue = "m3";
                                HTKKCMCRowValue rowValue = table.RowsValues != null && table.RowsValues.Count > 0 ? table.RowsValues[0] : null;
                                if (rowValue != null && PeriodInfo.TieuMucHachToanVal != "1")
                                    rowValue.RowValue[0] = rowValue.RowValue[0].Replace("Thùng", "m3");
                            }
                            break;
                        }
                    }
                }

                #endregion

                // The declaration itself is sheet 0 and its metadata is SheetInfos[0].
                View = winFpSpread.Sheets[0];

                    HTKKCMCSheetInfo sheetInfo_Sheet1 = ToKhaiInfo.SheetInfos[0];
                    // Must run before the seeding below: it fills preVal_ct29 and preVal_ct36 from
                    // the earlier period's file, and Validate_0 later compares against the same
                    // values.
                    LayGiaTriKyTruoc(View, PeriodInfo, sheetInfo_Sheet1.DataFile, HeaderInfo.mst);
                // Seeds the two cells only when sheetInfo_Sheet1.IsReadDataFile is false, so
                // values read from a data file are not overwritten; a preVal_ct29 of 0 writes
                // nothing, leaving that cell as it was.
                if (!sheetInfo_Sheet1.IsReadDataFile)
                {
                    if (preVal_ct29 != 0)
                        View.Cells[CellId_ct26[1], CellId_ct26[0]].Value = preVal_ct29;
                    if (preVal_ct36 != null)
                        View.Cells[CellId_ct33[1], CellId_ct33[0]].Value = preVal_ct36;
                }

                #region T: [kỳ tính thuế]

                // Marks the period type with three "1"/"0" flags; for example TieuMucHachToanVal
                // "3" gives O30 "0", P30 "1", Q30 "0". Any other value, or null, leaves the three
                // cells unchanged.
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            View.Cells[CellId_O30[1], CellId_O30[0]].Text = "1";
                            View.Cells[CellId_P30[1], CellId_P30[0]].Text = "0";
                            View.Cells[CellId_Q30[1], CellId_Q30[0]].Text = "0";
                            break;
                        case "3":
                            View.Cells[CellId_O30[1], CellId_O30[0]].Text = "0";
                            View.Cells[CellId_P30[1], CellId_P30[0]].Text = "1";
                            View.Cells[CellId_Q30[1], CellId_Q30[0]].Text = "0";
                            break;
                        case "2":
                            View.Cells[CellId_O30[1], CellId_O30[0]].Text = "0";
                            View.Cells[CellId_P30[1], CellId_P30[0]].Text = "0";
                            View.Cells[CellId_Q30[1], CellId_Q30[0]].Text = "1";
                            break;
                        default:
                            break;
                    }
                }
                #endregion

                #region T: [Nhận]

                // With no tax agent tax code, both receiver checkboxes are cleared. With an
                // agent present, a new declaration ticks the agent box by default.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(View, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(View, CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);
                }
                else
                {
                    if (!sheetInfo_Sheet1.IsReadDataFile)
                        View.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }
                #endregion
            }
            catch (Exception exc)
            {
                // Failures are logged under the current method's name and rethrown to the caller;
                // the other instance methods here do the same.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }

        /// <summary>
        /// cell change
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetIdx = winFpSpread.ActiveSheetIndex;

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                if (sheetIdx == 0)
                {
                    SheetView sheetView = winFpSpread.Sheets[0];
                }
            }
            catch (Exception exc)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }

        /// <summary>
        /// cell change
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int sheetIdx = winFpSpread.ActiveSheetIndex;


                // The table on SheetInfos[1] named 02_2_TAIN_TT36_DK defines which rows of sheet 1
                // count as data rows.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo table = sheetInfo.Tables.Find(delegate (HTKKCMCTableInfo tbl) { return tbl.TableName == "02_2_TAIN_TT36_DK"; });
                // startRowTable and endRowTable are zero-based and inclusive; with
                // DataLocationTemplateRowStart 10 and three row values they are 9 and 11.
                int startRowTable = table.Location.DataLocationTemplateRowStart - 1;
                int endRowTable = startRowTable + table.RowsValues.Count - 1;

                SheetView sheetView = winFpSpread.Sheets[0];
                if (sheetIdx == 1)
                {
                    // iRow and iCol arrive one-based, hence the - 1 before comparing with the
                    // zero-based bounds; with the example bounds, an edit at iRow 10 to 12 in
                    // column Y or AD qualifies.
                    if (iRow - 1 >= startRowTable && iRow - 1 <= endRowTable && (iCol - 1 == idxPL1_ColY || iCol - 1 == idxPL1_ColAD))
                    {
                        // Re-applies the formula on sheet 0 so the ct31 cell again takes its value
                        // from BG64 after such an edit, which matters after Refresh_1 or
                        // ClearData_1 removed the formula.
                        sheetView.Cells[CellId_ct31[1], CellId_ct31[0]].Formula = "BG64";
                    }
                }
            }
            catch (Exception exc)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }

        /// <summary>
        /// button click
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];

                    // The two receiver boxes act like a radio pair: ticking one unticks the other,
                    // while unticking one leaves the other alone, so both may end up empty, which
                    // Validate_0 then reports.
                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        // Reads the value after the click, so true means the box is now ticked.
                        bool chose = Convert.ToBoolean(sView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        if (chose)
                            sView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                        else
                            return;
                    }
                    else if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        bool chose = Convert.ToBoolean(sView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (chose)
                            sView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
                        else
                            return;
                    }


                }
            }
            catch (Exception exc)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }

        #region Kiem tra du lieu to khai
        /// <summary>
        /// Kiểm tra dữ liệu tờ khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="levelWarning"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 sets tab 0 to pink, yellow or white from its own findings.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                // When sheet 0 is clean, the caller's level for key 0 becomes 0, so the loop below
                // turns tab 0 white instead of applying an old level; the dictionary is changed in
                // place, so the caller sees this.
                if (winFpSpread.TabStrip[0].BackColor == Color.White)
                {
                    if (levelWarning.ContainsKey(0))
                        levelWarning[0] = 0;
                }


                // Validate_2 colours tab 2 the same way; its result is not written into
                // levelWarning.
                Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);



                foreach (KeyValuePair<int, int> pair in levelWarning)
                {
                    var key = pair.Key;
                    var warningLevel = pair.Value;

                    // Pink for level 2 and yellow for level 1 are applied only when the tab is not
                    // already pink or non-white, which then keep their colour; any other level sets
                    // the tab back to white. That can also reset a tab that the validators just
                    // coloured, so the order of these calls matters.
                    if (warningLevel == 2 && winFpSpread.TabStrip[key].BackColor != Color.Pink) winFpSpread.TabStrip[key].BackColor = Color.Pink;
                    else if (warningLevel == 1 && winFpSpread.TabStrip[key].BackColor == Color.White) winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                    else if (warningLevel != 1 && warningLevel != 2) winFpSpread.TabStrip[key].BackColor = Color.White;
                }

                // Only pink on tab 0 or tab 2 blocks the declaration; yellow warnings still return
                // true.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[2].BackColor == Color.Pink)
                    return false;
                return true;
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }
        /// <summary>
        /// Validate Kiểm tra 01
        /// - Sheet Ctiêu tờ khai
        /// - Kiểm tra ô Nhận (đơn vị / đại lý)
        /// - Cell AV_57 (chỉ tiêu [29]) và AV_67 (chỉ tiêu [36]) khác giá trị kỳ trước => Bôi vàng
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sViewPL1 = null;

                bool isExistSheetPl1 = false;
                // Looks only for a visible sheet named 02-1/PL-DK; when none is found, the ct28
                // cell's note and background are cleared and tab 0 is set white before the checks
                // run.
                foreach (SheetView sview in winFpSpread.Sheets)
                {
                    if (sview.SheetName == "02-1/PL-DK" && sview.Visible)
                    {
                        sViewPL1 = sview;
                        isExistSheetPl1 = true;
                        break;
                    }
                }

                if (sViewPL1 == null || !isExistSheetPl1)
                {
                    sView.Cells[CellId_ct28[1], CellId_ct28[0]].ResetNote();
                    sView.Cells[CellId_ct28[1], CellId_ct28[0]].BackColor = Color.White;
                    winFpSpread.TabStrip[0].BackColor = Color.White;
                }

                //- Bôi vàng tờ nào tờ đó
                int levelWarning = 0;

                // Messages come from cells E36, E35, E25 and E23 of sheet 0: E36 goes with a
                // changed ct29, E35 with a changed ct36, E25 with both receiver boxes ticked and
                // E23 with neither ticked.
                string messageBinhThuong = HTKKFile.GetMessage(sView, CellId_E36);
                string messageDieuChinh = HTKKFile.GetMessage(sView, CellId_E35);
                string message = HTKKFile.GetMessage(sView, CellId_E25);
                string messageMST = HTKKFile.GetMessage(sView, CellId_E23);
                string message_ct16 = HTKKFile.GetMessage(sView, CellId_E23);
                // Convert.ToBoolean turns a null cell value into false, so an untouched checkbox
                // counts as unticked.
                bool nhan = Convert.ToBoolean(sView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                bool dai_ly = Convert.ToBoolean(sView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);


                //Kiểm tra ô Nhận
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    // With an agent tax code, exactly one box must be ticked: both or neither
                    // turns both cells pink and sets the level to 2, and exactly one clears
                    // earlier marks. Without an agent code both cells' marks are cleared.
                    if (nhan && dai_ly)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct16_daily[1], CellId_ct16_daily[0], message, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct16_donvi[1], CellId_ct16_donvi[0], message, 0);
                        levelWarning = 2;
                    }
                    else if (!nhan && !dai_ly)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct16_daily[1], CellId_ct16_daily[0], message_ct16, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct16_donvi[1], CellId_ct16_donvi[0], message_ct16, 0);
                        levelWarning = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                        HTKKFile.RemoveValidate(sView, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                    HTKKFile.RemoveValidate(sView, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                }

                //Kiểm tra chỉ tiêu [29], [36] có bị thay đổi so với tờ khai trước gần nhất

                //Kiểm tra chỉ tiêu [29]

                double ct29 = ConvertHelpers.ConvertToDouble(sView.Cells[CellId_ct26[1], CellId_ct26[0]].Value);
                // Because preVal_ct29 is 0 when nothing was found, any non-zero entry, say 500,
                // differs and is marked yellow. Yellow raises the level to 1 only when it is still
                // 0, so a pink level 2 is never lowered.
                if (ct29 != preVal_ct29)
                {
                    HTKKFile.SetNodeBackGroundYellow(sView, CellId_ct26[1], CellId_ct26[0], messageBinhThuong);

                    if (levelWarning == 0) levelWarning = 1;

                }
                else
                    HTKKFile.RemoveValidate(sView, CellId_ct26[1], CellId_ct26[0], false);


                double ct36 = ConvertHelpers.ConvertToDouble(sView.Cells[CellId_ct33[1], CellId_ct33[0]].Value);
                // ct36 is compared only when an earlier value was found; while preVal_ct36 is null
                // this cell's marks are left as they are.
                if (preVal_ct36 != null)
                {
                    if (ct36 != (double)preVal_ct36)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, CellId_ct33[1], CellId_ct33[0], messageDieuChinh);

                        if (levelWarning == 0) levelWarning = 1;

                    }
                    else
                        HTKKFile.RemoveValidate(sView, CellId_ct33[1], CellId_ct33[0], false);
                }
                // Sets tab 0 from this method's findings alone: 2 gives pink, 1 yellow, otherwise
                // white.
                if (levelWarning == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelWarning == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }
        /// <summary>
        /// Validate Kiểm tra 03
        /// - Sheet thứ 3: kiểm tra các dòng chi tiết (cột D, cột L)
        /// - Tổng tỷ lệ khác 100 => Bôi hồng
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Works on sheet index 2 and its metadata SheetInfos[2]; when that metadata is
                // null nothing is checked and tab 2 keeps its colour.
                SheetView sViewPL3 = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                int levelWarning = 0;
                // Messages: E23 for a missing required entry, E13 for a column D value that fails
                // the tax code check, E28 and E29 for the two total cells when the U29 value is
                // not 100.
                string messageDuyNhat = HTKKFile.GetMessage(winFpSpread, CellId_E23[1], CellId_E23[0]);
                string messageTongCong = HTKKFile.GetMessage(winFpSpread, CellId_E13[1], CellId_E13[0]);
                string messagele100 = HTKKFile.GetMessage(winFpSpread, CellId_E28[1], CellId_E28[0]);
                string messageE29 = HTKKFile.GetMessage(winFpSpread, CellId_E29[1], CellId_E29[0]);
                if (sheetInfo != null)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[0];
                    // Zero-based sheet row of the first data row; row j of RowsValues is checked
                    // at sheet row startRowData + j.
                    int startRowData = table.Location.DataLocationTemplateRowStart - 1;

                    // Sized from RowsInfo.Cells, so that row definition needs at least five cells;
                    // slots 0, 1, 2 and 4 take columns D, L, U and AL, and slot 3 stays null when
                    // passed to HaveToValidateRow.
                    string[] rowValue = new string[table.RowsInfo.Cells.Count];
                    // Becomes true once any row is both non-blank and accepted by
                    // HaveToValidateRow; without such a row the total check below never fails.
                    Boolean check29 = false;

                    for (int j = 0; j < table.RowsValues.Count; j++)
                    {
                        rowValue[0] = sViewPL3.Cells[startRowData + j, idxPL1_ColD].Text;
                        rowValue[1] = sViewPL3.Cells[startRowData + j, idxPL1_ColL].Text;
                        rowValue[2] = sViewPL3.Cells[startRowData + j, idxPL1_ColU].Text;
                        rowValue[4] = sViewPL3.Cells[startRowData + j, idxPL1_ColAL].Text;

                        bool isValidateRow = GeneralFunctions.HaveToValidateRow(table.RowsInfo, rowValue);

                        string vadiationRow = rowValue[0] + rowValue[1] + rowValue[2] + rowValue[4];

                        // A row whose four texts contain only zeros counts as blank: "0", "", "00"
                        // and "" join to "000", which is empty once zeros are removed, so the
                        // row's D and L marks are cleared and it is skipped.
                        if (string.IsNullOrEmpty(vadiationRow.Replace("0", "")))
                        {
                            //remove required ĐTường cột D, cột L
                            HTKKFile.RemoveValidate(sViewPL3, startRowData + j, idxPL1_ColD, false);
                            HTKKFile.RemoveValidate(sViewPL3, startRowData + j, idxPL1_ColL, false);
                            continue;
                        }
                        else
                        {
                            if (isValidateRow) check29 = true;
                        }

                        // Rows that HaveToValidateRow rejects are cleared too, so a row that stops
                        // qualifying loses old marks. Accepted rows need a column D value that
                        // passes ValidateBase.CheckMaSoThue, with E23 for empty and E13 for
                        // invalid, and a valid value clears its marks.
                        if (!isValidateRow)
                        {
                            //nếu dòng k validate: => remove filter
                            //remove required ĐTường cột D, cột L
                            HTKKFile.RemoveValidate(sViewPL3, startRowData + j, idxPL1_ColD, false);
                            HTKKFile.RemoveValidate(sViewPL3, startRowData + j, idxPL1_ColL, false);
                            continue;
                        }
                        else
                        {
                            //check cell yêu cầu nhập 
                            if (string.IsNullOrEmpty(rowValue[0]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL3, startRowData + j, idxPL1_ColD, messageDuyNhat, 0);
                                levelWarning = 2;
                            }
                            else if (!ValidateBase.CheckMaSoThue(rowValue[0]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL3, startRowData + j, idxPL1_ColD, messageTongCong, 0);
                                levelWarning = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sViewPL3, startRowData + j, idxPL1_ColD, false);
                            // Column L only has to be non-empty.
                            if (string.IsNullOrEmpty(rowValue[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewPL3, startRowData + j, idxPL1_ColL, messageDuyNhat, 0);
                                levelWarning = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sViewPL3, startRowData + j, idxPL1_ColL, false);
                        }

                    }

                    // Two static cells located by Path in the sheet metadata; their CellTemplate
                    // row and column are one-based, hence the - 1 below.
                    HTKKCMCCellInfo cU29 = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path == "PathU29"; });

                    HTKKCMCCellInfo cTongCong = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path == "PLuc_01_DK/tongCong"; });

                    Double U29 = Convert.ToDouble(sViewPL3.Cells[cU29.CellTemplate.RowIndex - 1, cU29.CellTemplate.ColIndex - 1].Value);

                    // The comparison is exact: 100 passes, while 99.5 or 100.5 marks both cells
                    // pink with level 2. When no row was validated, or the value is exactly 100,
                    // only the background of both cells is reset.
                    if (U29 != 100 && check29)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewPL3, cU29.CellTemplate.RowIndex - 1, cU29.CellTemplate.ColIndex - 1, messagele100, 0);
                        HTKKFile.SetNodeBackGroundPink(sViewPL3, cTongCong.CellTemplate.RowIndex - 1, cTongCong.CellTemplate.ColIndex - 1, messageE29, 0);
                        levelWarning = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround(sViewPL3, cU29.CellTemplate.RowIndex - 1, cU29.CellTemplate.ColIndex - 1);
                        HTKKFile.RemoveValidateBackGround(sViewPL3, cTongCong.CellTemplate.RowIndex - 1, cTongCong.CellTemplate.ColIndex - 1);
                    }

                    // As in Validate_0, tab 2 reflects only this method's findings; level 1 is
                    // never set here, so the tab ends up pink or white.
                    if (levelWarning == 2) winFpSpread.TabStrip[2].BackColor = Color.Pink;
                    else if (levelWarning == 1) winFpSpread.TabStrip[2].BackColor = Color.Yellow;
                    else winFpSpread.TabStrip[2].BackColor = Color.White;
                }
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }
        #endregion

        #region Method

        /// <summary>
        /// Lấy giá trị kỳ trước
        /// </summary>
        /// <param name="sViewTK"></param>
        /// <param name="periodInfo"></param>
        /// <param name="dataFile"></param>
        void LayGiaTriKyTruoc(SheetView sViewTK, HTKKPeriodInfo periodInfo, string dataFile, string headerInfo_mst)
        {
            try
            {
                // An empty name means no earlier declaration was found, and both preVal fields
                // keep their current values.
                string fileFullPath = GetPreperiodFilename(periodInfo, dataFile, headerInfo_mst);

                if (!string.IsNullOrEmpty(fileFullPath))
                {
                    XmlDocument oCDocument = new XmlDocument();
                    // With no XmlResolver, XmlDocument does not resolve external references such
                    // as DTDs while loading.
                    oCDocument.XmlResolver = null;
                    oCDocument.Load(fileFullPath);
                    // Takes the first Cell under any Cells element whose Path attribute equals
                    // path_ct29; a missing node leaves preVal_ct29 unchanged, and path_ct36 is
                    // looked up the same way.
                    XmlNode nodect29 = oCDocument.SelectSingleNode("//Cells/Cell[@Path='" + path_ct29 + "']");
                    if (nodect29 != null)
                    {
                        preVal_ct29 = Convert.ToDouble(nodect29.Attributes["Value"].Value);
                    }
                    XmlNode nodect36 = oCDocument.SelectSingleNode("//Cells/Cell[@Path='" + path_ct36 + "']");
                    if (nodect36 != null)
                    {
                        preVal_ct36 = Convert.ToDouble(nodect36.Attributes["Value"].Value);
                    }

                }

            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }

        /// <summary>
        /// Lấy tên file kỳ trước
        /// </summary>
        /// <param name="periodInfo"></param>
        /// <param name="dataFile"></param>
        /// <returns></returns>
        string GetPreperiodFilename(HTKKPeriodInfo periodInfo, string dataFile, string headerInfo_mst)
        {
            try
            {
                // An empty TuThang yields no file; otherwise it is read as month/year, split on
                // '/'.
                if (string.IsNullOrEmpty(periodInfo.TuThang)) return "";

                string tuThang = periodInfo.TuThang;
                int month = Convert.ToInt32(tuThang.Split('/')[0]);
                int year = Convert.ToInt32(periodInfo.TuThang.Split('/')[1]);
                // Month and year become one running count of months, so adjacent months differ by
                // one even across a year: December of year y - 1 gives 12(y - 1) + 12 = 12y, and
                // January of year y gives 12y + 1.
                int yearMonth = 12 * year + month;

                //Tìm file XML kỳ trước
                string patt = "^" + dataFile + ".*_224.xml$";
                // Names must start with dataFile and end with _224, any character, then xml; they
                // are searched in the folder named by the tax code under HTKKConfig.DATAFILES.
                var regex = new Regex(patt);
                string path = HTKKConfig.DATAFILES + @"\" + headerInfo_mst;
                DirectoryInfo _dir = new DirectoryInfo(path);
                // GetFiles returns names in no guaranteed order, so when several files match the
                // earlier month, whichever comes first is returned.
                FileInfo[] _fileNames = _dir.GetFiles();
                if (_fileNames.Length > 0)
                {
                    foreach (FileInfo f in _fileNames)
                    {
                        if (regex.IsMatch(f.Name))
                        {
                            // The second-to-last underscore part holds the period as two month
                            // digits then four year digits, giving 12 * year + month; an empty
                            // part ends the whole search with no file instead of trying the
                            // remaining names.
                            string[] dt = f.Name.Split('_');
                            string temp = dt[dt.Length - 2];
                            if (string.IsNullOrEmpty(temp)) return "";
                            int monthLast = Convert.ToInt32(temp.Substring(0, 2));
                            int yearLast = Convert.ToInt32(temp.Substring(2, 4));
                            int yearMonthLast = 12 * yearLast + monthLast;

                            // Only a file whose count is exactly one less than the current one is
                            // accepted, so a gap of two months or more finds nothing.
                            if ((yearMonthLast + 1) == yearMonth)
                            {
                                return path + @"\" + f.Name;
                            }
                        }
                    }
                }
                return "";
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
                throw exc;
            }
        }

        /// <summary>
        /// Cập nhật công thức
        /// </summary>
        /// <param name="winFpSpread"></param>
        public static void Refresh_1(FpSpread winFpSpread)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                // With sheet 1 visible, column AV at row index 63 of sheet 0 gets the formula
                // BG64, the same one CellChange_1 writes into the ct31 cell; otherwise the formula
                // is removed and the cell set to 0.
                if (winFpSpread.Sheets[1].Visible)
                {
                    sView.Cells[63, HTKKFile.ColumnLettersToIndex("AV") - 1].Formula = "BG64";
                }
                else
                {
                    sView.Cells[63, HTKKFile.ColumnLettersToIndex("AV") - 1].ResetFormula();
                    sView.Cells[63, HTKKFile.ColumnLettersToIndex("AV") - 1].Value = 0;
                }
            }
            catch (Exception exc)
            {
                // Refresh_1 and ClearData_1 only log a failure and do not rethrow it.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
            }
        }

        /// <summary>
        /// Always removes the formula of the same AV cell and sets it to 0; CellChange_1 or
        /// Refresh_1 puts the formula back.
        /// </summary>
        public static void ClearData_1(FpSpread winFpSpread)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                sView.Cells[63, HTKKFile.ColumnLettersToIndex("AV") - 1].ResetFormula();
                sView.Cells[63, HTKKFile.ColumnLettersToIndex("AV") - 1].Value = 0;
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
            }
        }
        #endregion
    }
}
