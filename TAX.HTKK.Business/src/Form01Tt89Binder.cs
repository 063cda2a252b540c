/*
 * Fills, reacts to and checks a two-sheet tax declaration held in a spreadsheet grid: sheet 0 is a
 * fixed form and sheet 1 holds a repeating table. On load, the AutoBindData methods write period
 * data into fixed cells and lock some cells for declaration type "B". While the user edits, the
 * CellChange methods copy a reference column into the column the validators check, and
 * ButtonClick_0 keeps paired checkboxes consistent. isValidDuLieuTK runs Validate_0 and then
 * Validate_1, which clear and re-set pink marks on cells and recolour each sheet's tab, and then
 * applies the warning levels the caller passes in. The only state shared between calls is a set of
 * cell addresses, stored as "column_row" strings and parsed each time they are used.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TAX.HTKK;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Methods ending in _0 work on sheet 0 and those ending in _1 on sheet 1. Each takes the grid
    /// plus the declaration, shared-information and period objects, and most read the matching
    /// ToKhaiInfo.SheetInfos entry for layout and defaults.
    /// </summary>
    public class Form01Tt89Binder
    {
        /// <summary>
        /// Each CellId_ property parses its address through GeneralFunctions.ArrayCellId on every
        /// read. Callers use element [1] as the grid row and element [0] as the grid column,
        /// without subtracting one. Elsewhere in this class, row numbers and ColumnLettersToIndex
        /// results are one-based and have one subtracted.
        /// </summary>
        private int[] CellId_O30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_O30); }
        }

        private int[] CellId_P30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_P30); }
        }

        private int[] CellId_Q30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_Q30); }
        }

        /// <summary>
        /// The four X31–AA31 cells receive the four fixed codes that AutoBindData_0 writes for the
        /// chosen option. Their addresses are inlined here rather than kept in fields.
        /// </summary>
        private int[] CellId_X31
        {
            get { return GeneralFunctions.ArrayCellId("X_31"); }
        }

        private int[] CellId_Y31
        {
            get { return GeneralFunctions.ArrayCellId("Y_31"); }
        }

        private int[] CellId_Z31
        {
            get { return GeneralFunctions.ArrayCellId("Z_31"); }
        }

        private int[] CellId_AA31
        {
            get { return GeneralFunctions.ArrayCellId("AA_31"); }
        }

        private int[] CellId_AF23
        {
            get { return GeneralFunctions.ArrayCellId(cellId_AF23); }
        }

        /// <summary>
        /// ct08 and ct09 are the paired checkboxes. ButtonClick_0 sets each to the opposite of the
        /// other, and Validate_0 requires at least one to be ticked. ct10 is the cell that
        /// ButtonClick_0 locks and unlocks and that Validate_0 checks as a dd/MM/yyyy date.
        /// </summary>
        private int[] CellId_ct08
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct08); }
        }
        private int[] CellId_ct09
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct09); }
        }

        /// <summary>
        /// The ct15_donvi and ct15_daily pair must hold exactly one tick whenever
        /// TTinChung.mstDLyThue is not empty. AutoBindData_0, ButtonClick_0 and Validate_0 each
        /// enforce part of that rule.
        /// </summary>
        private int[] CellId_ct15_donvi
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct15_donvi); }
        }

        private int[] CellId_ct15_daily
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct15_daily); }
        }

        private int[] CellId_ct10
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct10); }
        }

        /// <summary>
        /// These give zero-based columns for sheet 1's table. ColumnLettersToIndex is one-based, as
        /// its comparison with one-based template indexes in checkData shows, so one is subtracted.
        /// Validate_1 requires D, E and F, compares H with J and K with L, and CellChange_1 copies
        /// L into K.
        /// </summary>
        private int idxPL1_ColCt1 { get { return HTKKFile.ColumnLettersToIndex("D") - 1; } }
        private int idxPL1_ColCt2 { get { return HTKKFile.ColumnLettersToIndex("E") - 1; } }
        private int idxPL1_ColKyQt { get { return HTKKFile.ColumnLettersToIndex("F") - 1; } }
        private int idxPL1_ColCt5 { get { return HTKKFile.ColumnLettersToIndex("H") - 1; } }
        private int idxPL1_ColCt7 { get { return HTKKFile.ColumnLettersToIndex("J") - 1; } }
        private int idxPL1_ColCt8 { get { return HTKKFile.ColumnLettersToIndex("K") - 1; } }
        private int idxPL1_ColCt8_congthuc { get { return HTKKFile.ColumnLettersToIndex("L") - 1; } }

        /// <summary>
        /// The E-column addresses are passed to HTKKFile.GetMessage to get the text attached to
        /// pink cells. Validate_0 uses E13, E19, E25, E31, E32 and E33; Validate_1 uses E19, E32,
        /// E49, E51 and E52.
        /// </summary>
        private int[] CellId_E13
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E13); }
        }

        private int[] CellId_E19
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E19); }
        }

        private int[] CellId_E25
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E25); }
        }

        private int[] CellId_E28
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E28); }
        }

        private int[] CellId_E29
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E29); }
        }

        private int[] CellId_E31
        {
            get { return GeneralFunctions.ArrayCellId(cellId_E31); }
        }

        private int[] CellId_E32
        {
            get { return GeneralFunctions.ArrayCellId("E_32"); }
        }

        private int[] CellId_E33
        {
            get { return GeneralFunctions.ArrayCellId("E_33"); }
        }

        private int[] CellId_E49
        {
            get { return GeneralFunctions.ArrayCellId("E_49"); }
        }

        private int[] CellId_E51
        {
            get { return GeneralFunctions.ArrayCellId("E_51"); }
        }

        private int[] CellId_E52
        {
            get { return GeneralFunctions.ArrayCellId("E_52"); }
        }

        /// <summary>
        /// Each address is written as column letters, an underscore and the row number. Changing a
        /// string here moves every read and write that goes through the matching property.
        /// </summary>
        private string cellId_O30 = "O_30";
        private string cellId_P30 = "P_30";
        private string cellId_Q30 = "Q_30";
        private string cellId_AF23 = "AF_23";
        private string cellId_ct08 = "Y_28";
        private string cellId_ct09 = "AS_28";
        private string cellId_ct15_donvi = "AN_51";
        private string cellId_ct15_daily = "Z_51";
        private string cellId_ct10 = "AM_29";

        private string cellId_E13 = "E_13";
        private string cellId_E19 = "E_19";
        private string cellId_E25 = "E_25";
        private string cellId_E28 = "E_28";
        private string cellId_E29 = "E_29";
        private string cellId_E31 = "E_31";

        /// <summary>
        /// Prepares sheet 0 after loading. It writes PeriodInfo.LanXuatBan into AF23, ticks one of
        /// three option boxes and fills X31–AA31 from TieuMucHachToanVal, and sets the ct15 pair
        /// from the shared agent code. For declaration type "B" it also locks four AV cells. A null
        /// option value, or any value other than "1", "2" or "3", leaves O30–Q30 and X31–AA31 as
        /// they are.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // danh sách giá trị chỉ tiêu
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                //bắt đầu bindata
                sView.Cells[CellId_AF23[1], CellId_AF23[0]].Text = PeriodInfo.LanXuatBan;
                // thêm tiểu mục mục hạch toán

                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    // The mapping does not follow column order: "1" ticks O30, "2" ticks Q30 and
                    // "3" ticks P30. Only the chosen box is set, so a box ticked earlier is not
                    // cleared here.
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            sView.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            sView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3751";
                            sView.Cells[CellId_Y31[1], CellId_Y31[0]].Text = "3755";
                            sView.Cells[CellId_Z31[1], CellId_Z31[0]].Text = "3756";
                            sView.Cells[CellId_AA31[1], CellId_AA31[0]].Text = "3752";
                            break;

                        case "2":
                            sView.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                            sView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3801";
                            sView.Cells[CellId_Y31[1], CellId_Y31[0]].Text = "3805";
                            sView.Cells[CellId_Z31[1], CellId_Z31[0]].Text = "3806";
                            sView.Cells[CellId_AA31[1], CellId_AA31[0]].Text = "3802";
                            break;

                        case "3":
                            sView.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            sView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3951";
                            sView.Cells[CellId_Y31[1], CellId_Y31[0]].Text = "3955";
                            sView.Cells[CellId_Z31[1], CellId_Z31[0]].Text = "3956";
                            sView.Cells[CellId_AA31[1], CellId_AA31[0]].Text = "3952";
                            break;
                    }
                }

                //Thông tin đại lý thuế
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    // With no agent code, both ct15 boxes are passed to
                    // GeneralFunctions.ChangeValueCell with identical arguments. In this case
                    // Validate_0 skips the pair rule and only clears their marks.
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct15_donvi[1], CellId_ct15_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct15_daily[1], CellId_ct15_daily[0], true, "", false);
                }
                else
                {
                    // With an agent code, the daily box is ticked by default only on a fresh
                    // sheet. When sInfo.IsReadDataFile is true, the values read from the file are
                    // left unchanged.
                    if (!sInfo.IsReadDataFile) sView.Cells[CellId_ct15_daily[1], CellId_ct15_daily[0]].Value = true;
                }

                // xét up-gd
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    // These are the same AV rows (71, 77, 83, 89) that Validate_0 passes to
                    // checkData. For type "B" they are locked against editing.
                    var CellId_AV_71 = GeneralFunctions.ArrayCellId("AV_71");
                    sView.Cells[CellId_AV_71[1], CellId_AV_71[0]].Locked = true;
                    var CellId_AV_77 = GeneralFunctions.ArrayCellId("AV_77");
                    sView.Cells[CellId_AV_77[1], CellId_AV_77[0]].Locked = true;
                    var CellId_AV_83 = GeneralFunctions.ArrayCellId("AV_83");
                    sView.Cells[CellId_AV_83[1], CellId_AV_83[0]].Locked = true;
                    var CellId_AV_89 = GeneralFunctions.ArrayCellId("AV_89");
                    sView.Cells[CellId_AV_89[1], CellId_AV_89[0]].Locked = true;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged under the current method's name and rethrown, so the
                // caller still sees the failure. Every public method in the class follows this
                // pattern.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// For declaration type "B", every column of sheet 1's first table is passed to
        /// GeneralFunctions.LockUnLockColsInTable with the arguments true, false, false; other
        /// types leave the sheet as loaded. For type "B", ToKhaiInfo.SheetInfos[1] and its first
        /// table must exist, or the resulting exception is logged and rethrown.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // danh sách giá trị chỉ tiêu
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];

                if (PeriodInfo.LoaiToKhai == "B")
                {
                    GeneralFunctions.LockUnLockColsInTable(sView, sInfo.Tables[0], GeneralFunctions.getAllColumnsInTable(sInfo.Tables[0]), true, false, false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// After a change on sheet 0, looks up the edited row in Row1. For each row listed in the
        /// matching Cell_Row1 entry, it copies that row's BH value into AV. Validate_0 compares AV
        /// with BH on those rows, so this copy brings them back into agreement after an upstream
        /// edit. iCol is not consulted, so a change in any column of a listed row triggers the
        /// copy. Example: editing row 73 copies BH74 to AV74 and BH75 to AV75.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The sheet written is the active one, while the info is always sheet 0's. If
                // another sheet is active, the copy lands on that sheet.
                int idxSheet = winFpSpread.ActiveSheetIndex;
                // danh sách giá trị chỉ tiêu
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[idxSheet];

                // idxCol65 holds column BH, the source, and idxCol71 holds column AV, the target.
                // Both are one-based, hence the "- 1" when indexing the grid.
                int idxCol65 = HTKKFile.ColumnLettersToIndex("BH");
                int idxCol71 = HTKKFile.ColumnLettersToIndex("AV");

                // Row1 and Cell_Row1 are parallel arrays: entry i of Cell_Row1 lists the one-based
                // rows refreshed when row Row1[i] changes. Both must keep the same order and
                // length, 27 entries each. Rows missing from Row1, such as 60 or 69, trigger
                // nothing.
                int[] Row1 = { 59, 61, 62, 63, 64, 65, 66, 67, 68, 70, 71, 72, 73, 74, 77, 78, 79, 80, 82, 83, 84, 85, 88, 89, 90, 91, 92 };
                int[][] Cell_Row1 = {
                                                        new int[]{60,63,69,70,72,73,74,75,76,78,79,80,81}, // dòng 59
                                                        new int[]{60,72,73,74,75}, //dòng 61
                                                        new int[]{63,70,72,73,74,75,76,78,79,80,81}, //dòng 62
                                                        new int[]{70,72,73,74,75,76,78,80,81}, // dòng 63
                                                        new int[]{74,75,80,81,86,87,92,93}, //  dòng 64
                                                        new int[]{69}, //dòng 65
                                                        new int[]{73,74,75,79,80,81,85,86,87,91,92,93}, //dòng 66
                                                        new int[]{69,70,72,73,74,75}, //dòng 67
                                                        new int[]{76,78,79,80,81}, // dòng68
                                                        new int[]{72}, //dòng 70
                                                        new int[]{72,73,74,75}, //dòng 71 
                                                        new int[]{73,74,75}, //dòng 72
                                                        new int[]{74,75}, // dòng 73
                                                        new int[]{75}, //dòng 74
                                                        new int[]{78,80,81}, // dòng 77
                                                        new int[]{79,80,81}, //dòng 78
                                                        new int[]{80,81}, //dòng 79
                                                        new int[]{81}, // dòng 80
                                                        new int[]{84,85,86,87}, // dòng 82
                                                        new int[]{84,85,86,87}, // dòng 83
                                                        new int[]{85,86,87}, // dòng 84
                                                        new int[]{86,87}, // dòng 85
                                                        new int[]{90,91,92,93}, // dòng 88
                                                        new int[]{90,91,92,93}, // dòng 89
                                                        new int[]{92,93}, // dòng 90
                                                        new int[]{92,93}, // dòng 91
                                                        new int[]{93} //dòng 92
                        };

                // The scan is linear and break stops at the first match, so only the first entry
                // for an edited row is used.
                for (int i = 0; i < Row1.Length; i++)
                {
                    if (iRow == Row1[i])
                    {
                        int[] arrRows = Cell_Row1[i];
                        foreach (int arrRow in arrRows)
                        {
                            // The row numbers in the tables are one-based, and so are both column
                            // indexes, so each is reduced by one. The cell's Value is copied
                            // rather than its displayed Text.
                            sView.Cells[arrRow - 1, idxCol71 - 1].Value = sView.Cells[arrRow - 1, idxCol65 - 1].Value;
                        }
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// When column H or J of a row changes, copies that row's L value into K. Validate_1 flags
        /// K when it differs from L by more than its tolerance, so this keeps the row passing.
        /// Edits in other columns do nothing. iRow and iCol arrive one-based, as the comparison
        /// with ColumnLettersToIndex and the "- 1" show. The sheet and its info both come from the
        /// active sheet index.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int idxSheet = winFpSpread.ActiveSheetIndex;
                // danh sách giá trị chỉ tiêu
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[idxSheet];
                SheetView sView = winFpSpread.Sheets[idxSheet];

                int colL = HTKKFile.ColumnLettersToIndex("L");
                int colK = HTKKFile.ColumnLettersToIndex("K");

                string[] arrColH_J = { "H", "J" };
                for (int i = 0; i < arrColH_J.Length; i++)
                {
                    if (iCol == HTKKFile.ColumnLettersToIndex(arrColH_J[i]))
                    {
                        sView.Cells[Convert.ToInt32(iRow) - 1, colK - 1].Value = sView.Cells[Convert.ToInt32(iRow) - 1, colL - 1].Value;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles checkbox clicks, but only while sheet 0 is active. idxRow and idxCol are
        /// compared directly with the CellId_ pairs, so they share ArrayCellId's base. A click on
        /// ct08 or ct09 sets its partner to the opposite value, and a click on ct09 also locks or
        /// unlocks ct10. After that, the ct15 pair is handled; clicks on any other cell change
        /// nothing.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];
                    // Both boxes are read before either one is written, so each branch acts on the
                    // state the grid reports when the handler runs.
                    bool isChon_PPTT = Convert.ToBoolean(sView.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                    bool isChon_PPPS = Convert.ToBoolean(sView.Cells[CellId_ct09[1], CellId_ct09[0]].Value);

                    bool isChon_PPTH_PPPS = isChon_PPTT == true ? isChon_PPTT : isChon_PPPS;
                    // Example: if ct08 reads true, ct09 becomes false; if ct08 reads false, ct09
                    // becomes true. Either way, exactly one box of the pair ends up ticked, which
                    // meets Validate_0's rule.
                    if (idxRow == CellId_ct08[1] && idxCol == CellId_ct08[0])
                    {
                        if (!isChon_PPTT)
                        {
                            sView.Cells[CellId_ct09[1], CellId_ct09[0]].Value = true;
                        }
                        else
                        {
                            sView.Cells[CellId_ct09[1], CellId_ct09[0]].Value = false;
                        }
                    }
                    else if (idxRow == CellId_ct09[1] && idxCol == CellId_ct09[0])
                    {
                        // ct10 is locked when ct09 reads unticked and unlocked when it reads
                        // ticked. Clicks on ct08 leave the lock alone, so ct10's lock follows the
                        // last ct09 click.
                        if (!isChon_PPPS)
                        {
                            sView.Cells[CellId_ct08[1], CellId_ct08[0]].Value = true;
                            sView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                        }
                        else
                        {
                            sView.Cells[CellId_ct08[1], CellId_ct08[0]].Value = false;
                            sView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                        }
                    };

                    // Ticking one ct15 box clears the other. Unticking leaves both clear, and
                    // Validate_0 then flags the pair when an agent is set.
                    if (idxRow == CellId_ct15_daily[1] && idxCol == CellId_ct15_daily[0])
                    {
                        bool chon_daily = Convert.ToBoolean(sView.Cells[CellId_ct15_daily[1], CellId_ct15_daily[0]].Value);
                        if (chon_daily) sView.Cells[CellId_ct15_donvi[1], CellId_ct15_donvi[0]].Value = false;
                        return;
                    }
                    else if (idxRow == CellId_ct15_donvi[1] && idxCol == CellId_ct15_donvi[0])
                    {
                        bool chon_donvi = Convert.ToBoolean(sView.Cells[CellId_ct15_donvi[1], CellId_ct15_donvi[0]].Value);
                        if (chon_donvi) sView.Cells[CellId_ct15_daily[1], CellId_ct15_daily[0]].Value = false;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs Validate_0, but only when sheet 0's info exists, and then Validate_1. If either tab
        /// is pink afterwards, it returns false. Otherwise it recolours tabs from levelWarning,
        /// whose keys are tab indexes and whose values are levels, and returns true. The result is
        /// settled before that loop runs, so a level 2 applied there turns a tab pink while the
        /// method still returns true. Validate_1 also takes levelWarning[1] as its starting level.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Each validator recolours its own tab from scratch, so the pink test below
                // reflects only this run. The one exception is a level 2 that Validate_1 inherited
                // from levelWarning[1].
                if (ToKhaiInfo.SheetInfos[0] != null) Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                //bắt đầu truy vấn mảng levelWarning
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink || winFpSpread.TabStrip[1].BackColor == System.Drawing.Color.Pink) return false;
                int idxTab, valueMsg;
                // Example: {0: 1} with tab 0 white makes it yellow, while {0: 3} makes tab 0 white
                // whatever colour the validators set.
                foreach (KeyValuePair<int, int> entry in levelWarning)
                {
                    idxTab = entry.Key;
                    valueMsg = entry.Value;
                    // A level of 2 turns the tab pink. A level of 1 turns a white tab yellow.
                    // A tab that is not white keeps its colour at level 1. Every other level sets
                    // it to white.
                    if (valueMsg == 2 && winFpSpread.TabStrip[idxTab].BackColor != System.Drawing.Color.Pink)
                        winFpSpread.TabStrip[idxTab].BackColor = System.Drawing.Color.Pink;
                    else if (valueMsg == 1 && winFpSpread.TabStrip[idxTab].BackColor == System.Drawing.Color.White)
                        winFpSpread.TabStrip[idxTab].BackColor = System.Drawing.Color.Yellow;
                    else if (valueMsg != 1 && valueMsg != 2) winFpSpread.TabStrip[idxTab].BackColor = System.Drawing.Color.White;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        // tờ khai 01
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Checks sheet 0 and colours tab 0. In order, it checks: the AV rows 71/77/83/89
                // against the presence of sheet 1; the ct08/ct09 pair; the ct10 date; the ct15
                // pair; the tax code in X49; AV against BH on nineteen rows; and text in
                // AN59–AN62. Most checks clear their cell's earlier mark before testing again, so
                // a corrected cell loses its pink. Any failure sets warningLevel to 2.
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // In this method warningLevel is only ever set to 2, and it starts at 0 on each
                // call, so tab 0 ends pink or white and never reads levelWarning.
                int warningLevel = 0; //0 Không cảnh báo; 1 Cảnh báo; 2 lỗi

                string htkk_020 = HTKKFile.GetMessage(sView, CellId_E19);
                string htkk_026 = HTKKFile.GetMessage(sView, CellId_E25);
                string htkk_032 = HTKKFile.GetMessage(sView, CellId_E31);
                string htkk_033 = HTKKFile.GetMessage(sView, CellId_E32);
                string htkk_034 = HTKKFile.GetMessage(sView, CellId_E33);
                string htkk_meg_0026 = HTKKFile.GetMessage(sView, CellId_E13);


                // Chỉ tiêu trên 71,77,83,89 có giá trị không lỗi, Sheet 02 khôngcó dòng
                if ((checkData(sView, sInfo, 71, 71) || checkData(sView, sInfo, 77, 77) || checkData(sView, sInfo, 83, 83) || checkData(sView, sInfo, 89, 89)) && ToKhaiInfo.SheetInfos[1] == null)
                {
                    // The sheet counts as having an error when any of the four AV cells differs
                    // from its template default and sheet 1 has no info. In that case a modal
                    // message with code "0707" opens during validation and blocks until it is
                    // closed, and no cell is marked for this error.
                    TAX.HTKK.Utilities.Control.frmMessage fMsg = new TAX.HTKK.Utilities.Control.frmMessage("0707", "3", "", "Thông báo");
                    fMsg.ShowDialog();
                    warningLevel = 2;
                }

                // Lỗi 020 PP tính thuế
                bool isChon_PPTT = Convert.ToBoolean(sView.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                // isChon_full_daily reads the ct15_donvi cell and isChon_full_dvdl reads
                // ct15_daily. The checks below only use the two together, so the crossing does not
                // change any result.
                bool isChon_PPPS = Convert.ToBoolean(sView.Cells[CellId_ct09[1], CellId_ct09[0]].Value);
                bool isChon_full_daily = Convert.ToBoolean(sView.Cells[CellId_ct15_donvi[1], CellId_ct15_donvi[0]].Value);
                bool isChon_full_dvdl = Convert.ToBoolean(sView.Cells[CellId_ct15_daily[1], CellId_ct15_daily[0]].Value);

                if (!isChon_PPTT && !isChon_PPPS)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct08[1], CellId_ct08[0], htkk_020, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct09[1], CellId_ct09[0], htkk_020, 0);
                    warningLevel = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, CellId_ct08[1], CellId_ct08[0], false);
                    HTKKFile.RemoveValidate(sView, CellId_ct09[1], CellId_ct09[0], false);
                }

                // ngày kí
                HTKKFile.RemoveValidate(sView, CellId_ct10[1], CellId_ct10[0], false);
                // The earlier mark on ct10 has just been cleared, so one of three outcomes
                // follows. An empty cell or the literal placeholder takes the E19 message; text
                // that HTKKFormater.IsDateTime cannot read as dd/MM/yyyy takes message "0071";
                // anything else stays unmarked.
                string nks = sView.Cells[CellId_ct10[1], CellId_ct10[0]].Text;
                DateTime ngayKy;
                if (string.IsNullOrEmpty(nks) || nks.Equals("../../...."))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct10[1], CellId_ct10[0], htkk_020, 0);
                    warningLevel = 2;
                }
                else if (!HTKKFormater.IsDateTime(nks, "dd/MM/yyyy", out ngayKy))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct10[1], CellId_ct10[0], HTKKFile.GetMessage("0071"), 0);
                    warningLevel = 2;
                }

                // Đại lý thuế, không nhập thông tin đại lý
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    // With an agent code, exactly one box of the ct15 pair must be ticked. Both
                    // ticked takes the E25 message on both cells, neither ticked takes the E19
                    // message, and one ticked clears both marks.
                    if (isChon_full_daily && isChon_full_dvdl)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct15_daily[1], CellId_ct15_daily[0], htkk_026, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct15_donvi[1], CellId_ct15_donvi[0], htkk_026, 0);
                        warningLevel = 2;
                    }
                    else if (!isChon_full_daily && !isChon_full_dvdl)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct15_daily[1], CellId_ct15_daily[0], htkk_020, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct15_donvi[1], CellId_ct15_donvi[0], htkk_020, 0);
                        warningLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, CellId_ct15_daily[1], CellId_ct15_daily[0], false);
                        HTKKFile.RemoveValidate(sView, CellId_ct15_donvi[1], CellId_ct15_donvi[0], false);
                    }
                }
                else // 026-296
                {
                    HTKKFile.RemoveValidate(sView, CellId_ct15_daily[1], CellId_ct15_daily[0], false);
                    HTKKFile.RemoveValidate(sView, CellId_ct15_donvi[1], CellId_ct15_donvi[0], false);
                }

                // kiểm tra mã số thuế tại ô X_49
                int[] CellId_X_49 = GeneralFunctions.ArrayCellId("X_49");
                // X49's mark is cleared before the test. An empty X49 is accepted; only non-empty
                // text goes to ValidateBase.CheckMaSoThue, and a failure takes the E13 message.
                string tax_code = sView.Cells[CellId_X_49[1], CellId_X_49[0]].Text;
                HTKKFile.RemoveValidate(sView, CellId_X_49[1], CellId_X_49[0], false);
                if (!string.IsNullOrEmpty(tax_code))
                {
                    if (!ValidateBase.CheckMaSoThue(tax_code))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_X_49[1], CellId_X_49[0], htkk_meg_0026, 0);
                        warningLevel = 2;
                    }
                }

                // For each row, AV is compared with BH within a tolerance of 0.1% of |BH|. The
                // tolerance is capped at 5, or at 100000 for rows 74, 80, 86 and 92.
                int[] cellType_Col_Pick = { 63, 70, 72, 73, 74, 75, 76, 78, 79, 80, 81, 84, 85, 86, 87, 90, 91, 92, 93 }; // Các dòng dánh giá điều kiện
                for (int i = 0; i < cellType_Col_Pick.Length; i++)
                {
                    int[] cellId, kkCellId_ExpectedValues;
                    double cellValue, kk_cellValue, threshHold;

                    cellId = GeneralFunctions.ArrayCellId("AV_" + cellType_Col_Pick[i]);
                    kkCellId_ExpectedValues = GeneralFunctions.ArrayCellId("BH_" + cellType_Col_Pick[i]);
                    cellValue = ConvertHelpers.ConvertToDouble(sView.Cells[kkCellId_ExpectedValues[1], kkCellId_ExpectedValues[0]].Value);
                    kk_cellValue = ConvertHelpers.ConvertToDouble(sView.Cells[cellId[1], cellId[0]].Value);
                    threshHold = 0;

                    // Any earlier marking on the AV cell is removed through
                    // RemoveValidateBackGround before the test.
                    HTKKFile.RemoveValidateBackGround(sView, cellId[1], cellId[0]);

                    if (cellType_Col_Pick[i] == 74 || cellType_Col_Pick[i] == 80 || cellType_Col_Pick[i] == 86 || cellType_Col_Pick[i] == 92)
                    {
                        // Example: BH = 1,000,000 gives 0.001 × 1,000,000 = 1000. Ordinary rows
                        // then use min(1000, 5) = 5, so |AV| from 999,995 to 1,000,005 passes,
                        // while rows 74/80/86/92 use 1000. BH = 2,000 gives 2 for both kinds of
                        // row. BH = 0 gives 0, so AV must be exactly 0.
                        threshHold = Math.Abs(cellValue) * 0.001 < 100000 ? Math.Abs(cellValue) * 0.001 : 100000;
                    }
                    else
                    {
                        threshHold = Math.Abs(cellValue) * 0.001 < 5 ? Math.Abs(cellValue) * 0.001 : 5;
                    }

                    // The comparison uses absolute values, so AV = -1,000,000 against BH =
                    // 1,000,000 passes. The passing band is |BH| ± threshold, with both ends
                    // included.
                    if (Math.Abs(kk_cellValue) > Math.Abs(cellValue) + threshHold || Math.Abs(kk_cellValue) < Math.Abs(cellValue) - threshHold)
                    {
                        // Rows with the wider tolerance take the E33 message and all other rows
                        // take E32.
                        if (cellType_Col_Pick[i] == 74 || cellType_Col_Pick[i] == 80 || cellType_Col_Pick[i] == 86 || cellType_Col_Pick[i] == 92)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cellId[1], cellId[0], htkk_034, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cellId[1], cellId[0], htkk_033, 0);
                        }
                        warningLevel = 2;
                    }
                }

                // Nếu chọn ngành nghề nhưng k có thuế suất thuế (58-63)
                int[] arrVitriNganhnghe = { 59, 60, 61, 62 };
                // AN59 to AN62 must each hold some text. An empty cell takes the E19 message after
                // its earlier mark has been cleared.
                for (int i = 0; i < arrVitriNganhnghe.Length; i++)
                {
                    int[] cellId_ANxx = GeneralFunctions.ArrayCellId("AN_" + arrVitriNganhnghe[i]);
                    HTKKFile.RemoveValidate(sView, cellId_ANxx[1], cellId_ANxx[0], false);
                    string textCell = sView.Cells[cellId_ANxx[1], cellId_ANxx[0]].Text;
                    if (string.IsNullOrEmpty(textCell)) // nếu lỗi
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellId_ANxx[1], cellId_ANxx[0], htkk_020, 0);
                        warningLevel = 2;
                    }
                }

                if (warningLevel == 2) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (warningLevel == 1) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        // tờ khai 02
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Checks each data row of sheet 1's first table and colours tab 1. For every row:
                // D and E are required; F is required, must be numeric and must be at least 2021;
                // H must not be below J; and |K| must lie within 0.1% of |L|, capped at 5. A
                // failing cell is marked pink and the level becomes 2.
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                // Returning here leaves tab 1's colour as it was, and isValidDuLieuTK still reads
                // that colour.
                if (sInfo == null) return;

                int warningLevel = 0; //0 Không cảnh báo; 1 Cảnh báo; 2 lỗi
                // The starting level comes from levelWarning[1]; TryGetValue sets it to 0 when the
                // key is missing. The row checks only raise it to 2, so an incoming 1 ends yellow
                // when no row fails, and an incoming 2 ends pink regardless. levelWarning itself
                // is not updated.
                levelWarning.TryGetValue(1, out warningLevel);
                string htkk_020 = HTKKFile.GetMessage(sView, CellId_E19);
                string htkk_64 = HTKKFile.GetMessage(sView, CellId_E49);
                string htkk_66 = HTKKFile.GetMessage(sView, CellId_E51);
                string htkk_67 = HTKKFile.GetMessage(sView, CellId_E52);
                string htkk_68 = HTKKFile.GetMessage(sView, CellId_E32);

                // tInfo is null when sheet 1 has no tables. In that case no row is checked and the
                // tab is coloured from the starting level alone.
                TAX.HTKK.Utilities.Entity.HTKKCMCTableInfo tInfo = sInfo != null && sInfo.Tables != null && sInfo.Tables.Count > 0 ? tInfo = sInfo.Tables[0] : null;
                if (tInfo != null) // nếu tồn tại bảng
                {
                    // DataLocationTemplateRowStart is one-based, so subtracting one gives the grid
                    // row of the first data row. Entry i of RowsValues is read from grid row
                    // dataBeginRow + i.
                    int dataBeginRow = tInfo.Location.DataLocationTemplateRowStart - 1;
                    // 1. kiểm tra có lỗi không
                    for (int i = 0; i < tInfo.RowsValues.Count; i++)
                    {
                        string cell_Ct1 = sView.Cells[dataBeginRow + i, idxPL1_ColCt1].Text;
                        string cell_Ct2 = sView.Cells[dataBeginRow + i, idxPL1_ColCt2].Text;
                        string cell_KyQt = sView.Cells[dataBeginRow + i, idxPL1_ColKyQt].Text;
                        double cell_Ct5 = ConvertHelpers.ConvertToDouble(sView.Cells[dataBeginRow + i, idxPL1_ColCt5].Value);
                        double cell_Ct7 = ConvertHelpers.ConvertToDouble(sView.Cells[dataBeginRow + i, idxPL1_ColCt7].Value);
                        double cell_Ct8 = ConvertHelpers.ConvertToDouble(sView.Cells[dataBeginRow + i, idxPL1_ColCt8].Value);
                        double cell_Ct8_congthuc = ConvertHelpers.ConvertToDouble(sView.Cells[dataBeginRow + i, idxPL1_ColCt8_congthuc].Value);
                        // Example: L = 3,000 gives 3, so |K| from 2,997 to 3,003 passes. L =
                        // 10,000 gives 10, which is capped to 5. L = 0 requires K to be exactly 0.
                        double threshHold = Math.Abs(cell_Ct8_congthuc) * 0.001 < 5 ? Math.Abs(cell_Ct8_congthuc) * 0.001 : 5;

                        // Marks on D, E, F, H and K are cleared first, so the row shows only this
                        // run's result; J and L are never marked.
                        HTKKFile.RemoveValidate(sView, dataBeginRow + i, idxPL1_ColCt1, false);
                        HTKKFile.RemoveValidate(sView, dataBeginRow + i, idxPL1_ColCt2, false);
                        HTKKFile.RemoveValidate(sView, dataBeginRow + i, idxPL1_ColCt5, false);
                        HTKKFile.RemoveValidate(sView, dataBeginRow + i, idxPL1_ColCt8, false);
                        HTKKFile.RemoveValidate(sView, dataBeginRow + i, idxPL1_ColKyQt, false);

                        if (string.IsNullOrEmpty(cell_Ct1))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataBeginRow + i, idxPL1_ColCt1, htkk_020, 0);
                            warningLevel = 2;
                        }
                        if (string.IsNullOrEmpty(cell_Ct2))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataBeginRow + i, idxPL1_ColCt2, htkk_020, 0);
                            warningLevel = 2;
                        }

                        // For F: empty takes the E19 message, non-numeric takes E52, and a number
                        // below 2021 takes E51. The IsNumeric test runs first, so ConvertToInt
                        // only sees text that passed it.
                        if (!string.IsNullOrEmpty(cell_KyQt))
                        {
                            if (!GeneralFunctions.IsNumeric(cell_KyQt))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dataBeginRow + i, idxPL1_ColKyQt, htkk_67, 0);
                                warningLevel = 2;
                            }
                            else if (ConvertHelpers.ConvertToInt(cell_KyQt, 0) < 2021)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, dataBeginRow + i, idxPL1_ColKyQt, htkk_66, 0);
                                warningLevel = 2;
                            }
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataBeginRow + i, idxPL1_ColKyQt, htkk_020, 0);
                            warningLevel = 2;
                        }
                        // H below J takes the E49 message; equal values pass. Both values come
                        // through ConvertHelpers.ConvertToDouble.
                        if (cell_Ct5 < cell_Ct7)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataBeginRow + i, idxPL1_ColCt5, htkk_64, 0);
                            warningLevel = 2;
                        }
                        if (Math.Abs(cell_Ct8) > Math.Abs(cell_Ct8_congthuc) + threshHold || Math.Abs(cell_Ct8) < Math.Abs(cell_Ct8_congthuc) - threshHold)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, dataBeginRow + i, idxPL1_ColCt8, htkk_68, 0);
                            warningLevel = 2;
                        }
                    }
                }

                if (warningLevel == 2) winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (warningLevel == 1) winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        // Dùng kiểm tra 1 chỉ tiêu có phát sinh giá trị hay không trong Sheet 01
        private bool checkData(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo, int startRow, int endRow)
        {
            // Reports whether any template cell in column AV, with a one-based template row in
            // [startRow, endRow], shows text different from its DefaultValue. The template indexes
            // are one-based, so one is subtracted when reading the grid. It returns true at the
            // first difference, and false when no template cell falls in the range. Validate_0
            // calls it with single-row ranges.
            int idxCol = HTKKFile.ColumnLettersToIndex("AV");
            foreach (HTKKCMCCellInfo cell in sInfo.StaticCells)
            {
                if (cell.CellTemplate.ColIndex == idxCol && cell.CellTemplate.RowIndex >= startRow && cell.CellTemplate.RowIndex <= endRow)
                {
                    // The comparison is the ordinal string !=, so any difference in spacing or
                    // formatting counts as data.
                    if ((sView.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Text.ToString()) != cell.DefaultValue)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

    }
}
