/*
 * Handles events on a multi-sheet FarPoint Spread form. Clicking a checkbox cell on sheets 0 to 3
 * either copies prior-year figures into the current-period column or zeroes that column, and
 * another checkbox locks or unlocks a block of input cells. A cell-change handler on sheet 4
 * recomputes two "remaining" columns and highlights any that disagree with their formula.
 * Prior-year figures come from an XML data file whose path getPathDataFileOld builds; getSoKyTruoc
 * reads that file for all four click handlers. Errors are logged through HTKKFile.Log; some
 * handlers rethrow afterwards and others stop there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread.CellType;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    public class FinancialReportSheetHandler
    {
        public FinancialReportSheetHandler() { }

        public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Always works on sheet 4, whichever sheet is active. iRow and iCol are 1-based:
        /// ColumnLettersToIndex results are compared directly with iCol, and both are reduced by 1
        /// when indexing Cells. Each of the two column groups is recomputed only when one of its
        /// own three input columns is edited.
        /// </summary>
        public void CellChange_4(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

                // selectRow is assigned but not read later in this method.
                int selectRow = (int)iRow;
                int colMienGiam_so_truoc = HTKKFile.ColumnLettersToIndex("K");
                int colMienGiam_so_nay = HTKKFile.ColumnLettersToIndex("M");
                int colMienThue_so_truoc = HTKKFile.ColumnLettersToIndex("O");
                int colGiamThue_so_truoc = HTKKFile.ColumnLettersToIndex("Q");
                int colMienThue_so_nay = HTKKFile.ColumnLettersToIndex("S");
                int colGiamThue_so_nay = HTKKFile.ColumnLettersToIndex("U");
                int colConLai_so_truoc = HTKKFile.ColumnLettersToIndex("W");
                int colConLai_so_nay = HTKKFile.ColumnLettersToIndex("Y");
                int currentSheetIndex = winFpSpread.ActiveSheetIndex;

                FarPoint.Win.Spread.SheetView spCurrSheet = winFpSpread.Sheets[4];
                HTKKCMCSheetInfo sttCurrSheet = ToKhaiInfo.SheetInfos[4];

                // An edit in K, O or Q sets W = K + O − Q on the same row. For example, K=100,
                // O=20 and Q=30 give W=90. Convert.ToInt64 treats a null cell as 0. Non-numeric
                // text throws, and the catch below logs the error and leaves W unchanged.
                if (iCol == colMienGiam_so_truoc || iCol == colMienThue_so_truoc || iCol == colGiamThue_so_truoc)
                {
                    spCurrSheet.Cells[(int)iRow - 1, colConLai_so_truoc - 1].Value = Convert.ToInt64(spCurrSheet.Cells[(int)iRow - 1, colMienGiam_so_truoc - 1].Value)
                        + Convert.ToInt64(spCurrSheet.Cells[(int)iRow - 1, colMienThue_so_truoc - 1].Value)
                        - Convert.ToInt64(spCurrSheet.Cells[(int)iRow - 1, colGiamThue_so_truoc - 1].Value);
                }

                // The "so nay" group uses the same rule: Y = M + S − U. An edit in M, S or U
                // leaves W untouched.
                if (iCol == colMienGiam_so_nay || iCol == colMienThue_so_nay || iCol == colGiamThue_so_nay)
                {
                    spCurrSheet.Cells[(int)iRow - 1, colConLai_so_nay - 1].Value = Convert.ToInt64(spCurrSheet.Cells[(int)iRow - 1, colMienGiam_so_nay - 1].Value)
                        + Convert.ToInt64(spCurrSheet.Cells[(int)iRow - 1, colMienThue_so_nay - 1].Value)
                        - Convert.ToInt64(spCurrSheet.Cells[(int)iRow - 1, colGiamThue_so_nay - 1].Value);
                }

                // Runs before the checks below so that each edit re-evaluates both result cells,
                // not just the group that was recalculated.
                HTKKFile.RemoveValidate(spCurrSheet, (int)iRow - 1, colConLai_so_truoc - 1, false);
                HTKKFile.RemoveValidate(spCurrSheet, (int)iRow - 1, colConLai_so_nay - 1, false);

                // The group that was just recalculated always passes this check. In practice it
                // flags the other group's result cell when its stored value no longer matches its
                // inputs. For example, after an edit in K, Y is highlighted if it differs from M +
                // S − U.
                if (Convert.ToInt64(spCurrSheet.Cells[(int)iRow - 1, colConLai_so_truoc - 1].Value)
                    != Convert.ToInt64(spCurrSheet.Cells[(int)iRow - 1, colMienGiam_so_truoc - 1].Value)
                    + Convert.ToInt64(spCurrSheet.Cells[(int)iRow - 1, colMienThue_so_truoc - 1].Value)
                    - Convert.ToInt64(spCurrSheet.Cells[(int)iRow - 1, colGiamThue_so_truoc - 1].Value))
                {
                    HTKKFile.SetNodeBackGroundYellow(spCurrSheet, (int)iRow - 1, colConLai_so_truoc - 1, "");
                }



                if (Convert.ToInt64(spCurrSheet.Cells[(int)iRow - 1, colConLai_so_nay - 1].Value)
                    != Convert.ToInt64(spCurrSheet.Cells[(int)iRow - 1, colMienGiam_so_nay - 1].Value)
                    + Convert.ToInt64(spCurrSheet.Cells[(int)iRow - 1, colMienThue_so_nay - 1].Value)
                    - Convert.ToInt64(spCurrSheet.Cells[(int)iRow - 1, colGiamThue_so_nay - 1].Value))
                {
                    HTKKFile.SetNodeBackGroundYellow(spCurrSheet, (int)iRow - 1, colConLai_so_nay - 1, "");
                }


            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles clicks on sheet 0. idxRow and idxCol are compared with ArrayCellId's element 1
        /// and element 0, so the id yields {column, row} on the same basis as the click indexes.
        /// GetValueCustom is given both plus one. Each checkbox value is read on every click, even
        /// when the click lands on another cell.
        /// </summary>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int sheetIndex = 0;
                FarPoint.Win.Spread.SheetView spCurrSheet = winFpSpread.Sheets[sheetIndex];
                #region 
                {
                    int[] cell_check_ky_truoc = GeneralFunctions.ArrayCellId("D_34");
                    var val_cell_check_ky_truoc = GeneralFunctions.GetValueCustom(spCurrSheet, cell_check_ky_truoc[1] + 1, cell_check_ky_truoc[0] + 1, "2");
                    // Only a click on the D_34 cell itself triggers the copy or zero of
                    // prior-period values through getSoKyTruoc.
                    if (idxCol == cell_check_ky_truoc[0] && idxRow == cell_check_ky_truoc[1])
                        getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, sheetIndex, Convert.ToBoolean(val_cell_check_ky_truoc));
                }
                #endregion
                #region
                {
                    int[] cell_check_clear_sheet = GeneralFunctions.ArrayCellId("D_36");
                    var val_cell_check_clear_sheet = GeneralFunctions.GetValueCustom(spCurrSheet, cell_check_clear_sheet[1] + 1, cell_check_clear_sheet[0] + 1, "2");
                    if (idxCol == cell_check_clear_sheet[0] && idxRow == cell_check_clear_sheet[1])
                    {
                        // Entries here are 1-based row numbers, because the loop tests rowIndex +
                        // 1. Value 97 therefore skips rowIndex 96, and that cell's lock state is
                        // left as it was.
                        var arrRownotClear = new List<int>()
                {
                97
                };
                        // Covers 0-based rows 47 to 134 (1-based 48 to 135) in column P.
                        for (int rowIndex = 47; rowIndex <= 134; rowIndex++)
                        {

                            if (arrRownotClear.Contains(rowIndex + 1)) { continue; }
                            // A checked box unlocks the cells for input. An unchecked box locks
                            // them.
                            spCurrSheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(val_cell_check_clear_sheet);

                        }
                        // Second block, 0-based rows 145 to 170 in column N, with no excluded
                        // rows.
                        for (int rowIndex = 145; rowIndex <= 170; rowIndex++)
                        {
                            spCurrSheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = !Convert.ToBoolean(val_cell_check_clear_sheet);

                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same pattern as ButtonClick_0, on sheet 1. D_15 drives the prior-period fetch, and D_17
        /// unlocks or locks column K.
        /// </summary>
        public void ButtonClick_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int sheetIndex = 1;
                FarPoint.Win.Spread.SheetView spCurrSheet = winFpSpread.Sheets[sheetIndex];
                #region 
                {
                    int[] cell_check_ky_truoc = GeneralFunctions.ArrayCellId("D_15");
                    var val_cell_check_ky_truoc = GeneralFunctions.GetValueCustom(spCurrSheet, cell_check_ky_truoc[1] + 1, cell_check_ky_truoc[0] + 1, "2");
                    if (idxCol == cell_check_ky_truoc[0] && idxRow == cell_check_ky_truoc[1])
                        getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, sheetIndex, Convert.ToBoolean(val_cell_check_ky_truoc));
                }
                #endregion
                #region
                //Phuong phap truc tiep
                {
                    int[] cell_check_pp_truc_tiep = GeneralFunctions.ArrayCellId("D_17");
                    var val_cell_check_pp_truc_tiep = GeneralFunctions.GetValueCustom(spCurrSheet, cell_check_pp_truc_tiep[1] + 1, cell_check_pp_truc_tiep[0] + 1, "2");
                    if (idxCol == cell_check_pp_truc_tiep[0] && idxRow == cell_check_pp_truc_tiep[1])
                    {
                        // 0-based rows 26 to 43 (1-based 27 to 44) in column K, with no
                        // exclusions.
                        for (int rowIndex = 26; rowIndex <= 43; rowIndex++)
                        {
                            spCurrSheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("K") - 1].Locked = !Convert.ToBoolean(val_cell_check_pp_truc_tiep);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same pattern on sheet 2. D_16 drives the prior-period fetch, and D_18 unlocks or locks
        /// column I.
        /// </summary>
        public void ButtonClick_2(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int sheetIndex = 2;
                FarPoint.Win.Spread.SheetView spCurrSheet = winFpSpread.Sheets[sheetIndex];
                #region 
                {
                    int[] cell_check_ky_truoc = GeneralFunctions.ArrayCellId("D_16");
                    var val_cell_check_ky_truoc = GeneralFunctions.GetValueCustom(spCurrSheet, cell_check_ky_truoc[1] + 1, cell_check_ky_truoc[0] + 1, "2");
                    if (idxCol == cell_check_ky_truoc[0] && idxRow == cell_check_ky_truoc[1])
                        getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, sheetIndex, Convert.ToBoolean(val_cell_check_ky_truoc));
                }
                #endregion
                #region
                //Phuong phap truc tiep
                {
                    int[] cell_check_pp_truc_tiep = GeneralFunctions.ArrayCellId("D_18");
                    var val_cell_check_pp_truc_tiep = GeneralFunctions.GetValueCustom(spCurrSheet, cell_check_pp_truc_tiep[1] + 1, cell_check_pp_truc_tiep[0] + 1, "2");
                    if (idxCol == cell_check_pp_truc_tiep[0] && idxRow == cell_check_pp_truc_tiep[1])
                    {
                        // 1-based row numbers compared against rowIndex + 1. Rows 37 and 46 keep
                        // their current lock state.
                        var arrRownotClear = new List<int>()
                {
                37,46
                };
                        // 0-based rows 28 to 57 (1-based 29 to 58) in column I.
                        for (int rowIndex = 28; rowIndex <= 57; rowIndex++)
                        {
                            if (arrRownotClear.Contains(rowIndex + 1)) { continue; }
                            spCurrSheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(val_cell_check_pp_truc_tiep);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Identical in structure to ButtonClick_2 and uses the same D_16 and D_18 cells, but on
        /// sheet 3 with different excluded rows.
        /// </summary>
        public void ButtonClick_3(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int sheetIndex = 3;
                FarPoint.Win.Spread.SheetView spCurrSheet = winFpSpread.Sheets[sheetIndex];
                #region 
                {
                    int[] cell_check_ky_truoc = GeneralFunctions.ArrayCellId("D_16");
                    var val_cell_check_ky_truoc = GeneralFunctions.GetValueCustom(spCurrSheet, cell_check_ky_truoc[1] + 1, cell_check_ky_truoc[0] + 1, "2");
                    if (idxCol == cell_check_ky_truoc[0] && idxRow == cell_check_ky_truoc[1])
                        getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, sheetIndex, Convert.ToBoolean(val_cell_check_ky_truoc));
                }
                #endregion
                #region
                //Phuong phap truc tiep
                {
                    int[] cell_check_pp_truc_tiep = GeneralFunctions.ArrayCellId("D_18");
                    var val_cell_check_pp_truc_tiep = GeneralFunctions.GetValueCustom(spCurrSheet, cell_check_pp_truc_tiep[1] + 1, cell_check_pp_truc_tiep[0] + 1, "2");
                    if (idxCol == cell_check_pp_truc_tiep[0] && idxRow == cell_check_pp_truc_tiep[1])
                    {
                        var arrRownotClear = new List<int>()
                {
                30,46,55
                };
                        for (int rowIndex = 28; rowIndex <= 57; rowIndex++)
                        {
                            if (arrRownotClear.Contains(rowIndex + 1)) { continue; }
                            spCurrSheet.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(val_cell_check_pp_truc_tiep);

                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Fills the current-period column of sheetIndex from the prior-year data file, or sets it
        /// to 0. Every row the source column touches is overwritten, so the user's earlier entries
        /// in that column are replaced. If path building failed and returned an empty list, the [0]
        /// index throws, and that error is logged here.
        /// </summary>
        private void getSoKyTruoc(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int sheetIndex, bool isCheckLayDl)
        {
            try
            {
                List<string> listFilePath = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, sheetIndex);
                string pathDataOld = listFilePath[0];
                FarPoint.Win.Spread.SheetView spCurrSheet = winFpSpread.Sheets[sheetIndex];

                // so_truoc is the source column and so_nay the target column, both 1-based. Sheet
                // 0 copies R into W, sheet 1 copies N into Q, and every other sheet index copies K
                // into M.
                int so_truoc = 0;
                int so_nay = 0;
                if (sheetIndex == 0)
                {
                    so_truoc = HTKKFile.ColumnLettersToIndex("R");
                    so_nay = HTKKFile.ColumnLettersToIndex("W");
                }
                else if (sheetIndex == 1)
                {
                    so_truoc = HTKKFile.ColumnLettersToIndex("N");
                    so_nay = HTKKFile.ColumnLettersToIndex("Q");
                }
                else
                {
                    so_truoc = HTKKFile.ColumnLettersToIndex("K");
                    so_nay = HTKKFile.ColumnLettersToIndex("M");
                }
                // The copy runs only when the box is checked and the file is present. Unchecking
                // the box, or a missing file, takes the else branch and zeroes the target cells.
                if (File.Exists(pathDataOld) && isCheckLayDl)
                {
            
                    HTKKCMCSheetInfo sttInfoOld = new HTKKCMCSheetInfo();
                    // The prior-year file is loaded into a fresh sheet info. The sheet already
                    // held in ToKhaiInfo is left untouched.
                    sttInfoOld.GetDetailSheetInfo(pathDataOld);
                    // The loop starts at 1, so StaticCells[0] is never copied.
                    // CellTemplate.RowIndex is 1-based, so the value is written to the same visual
                    // row of the target column.
                    for (int cell_order = 1; cell_order < sttInfoOld.StaticCells.Count; cell_order++)
                    {
                        if (sttInfoOld.StaticCells[cell_order].CellTemplate.ColIndex == so_truoc)
                        {
                            // ConvertHelpers.ConvertToDouble converts the stored value, so the
                            // target cell receives a number rather than the raw stored value.
                            spCurrSheet.Cells[sttInfoOld.StaticCells[cell_order].CellTemplate.RowIndex - 1, so_nay - 1].Value = ConvertHelpers.ConvertToDouble(sttInfoOld.StaticCells[cell_order].Value);
                        }
                    }
                }
                else
                {
                    // This walks the current sheet's own templates, not the file. Every row that
                    // has a cell in the source column gets 0 in the target column, again skipping
                    // index 0.
                    for (int cell_order = 1; cell_order < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; cell_order++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[cell_order].CellTemplate.ColIndex == so_truoc)
                        {
                            spCurrSheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[cell_order].CellTemplate.RowIndex - 1, so_nay - 1].Value = 0;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns a one-element list on success. If building the path throws, the error is logged
        /// and an empty list is returned.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo,
                                                            HTKKCMCTTinChungInfo TTinChung,
                                                            HTKKPeriodInfo PeriodInfo,
                                                            int sheetIndex)
        {
            List<string> LstDataFilePath = new List<string>();
            try
            {
                // The base path is the configured data folder, then the taxpayer's mst folder,
                // then the sheet's DataFile name.
                string dataTT153cm = HTKKConfig.DATAFILES + @"\" +
                                      TTinChung.mst + @"\" +
                                      ToKhaiInfo.SheetInfos[sheetIndex].DataFile;//tên đầy đủ của file xml

                // Without both period bounds, the base path is returned with no year, version or
                // ".xml" suffix.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    LstDataFilePath.Add(dataTT153cm);
                    return LstDataFilePath;
                }
                //filter version
                dataTT153cm = dataTT153cm + "_"
                              + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_"
                              + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";

                LstDataFilePath.Add(dataTT153cm);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return LstDataFilePath;
        }

        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                //Ghi log
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
        }
    }
}
