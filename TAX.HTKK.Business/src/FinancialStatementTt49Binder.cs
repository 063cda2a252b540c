using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Each per-sheet method indexes winFpSpread.Sheets and ToKhaiInfo.SheetInfos by a fixed number
    /// from 0 to 3, so both need at least four entries. The public methods log and rethrow
    /// exceptions, while the two private helpers log them and carry on.
    /// </summary>
    public class FinancialStatementTt49Binder
    {
        /// <summary>
        /// Returns true because the try body is empty; the catch would log under this method's name
        /// and return false.
        /// </summary>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            bool result = true;
            try
            {
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Reads cells A2 and A3 of sheet 0 (zero-based rows 1 and 2, column 0) as booleans. When
        /// both are true it shows message 0314 and returns the user's Yes answer. Every other
        /// combination returns true. A null or non-boolean value makes the unboxing cast throw,
        /// which is logged and gives false.
        /// </summary>
        public bool ValidatePeriod_axfpsPhuLuc(FpSpread winFpSpread)
        {
            bool result = true;
            try
            {
                if ((bool)winFpSpread.Sheets[0].Cells[2, 0].Value == (bool)winFpSpread.Sheets[0].Cells[1, 0].Value && (bool)winFpSpread.Sheets[0].Cells[1, 0].Value)
                {
                    frmMessage frm = new frmMessage("0314", "2", "", "Thông báo");
                    frm.ShowDialog();
                    return frm.Yes;
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Prepares sheet 0 when the form is loaded. The data file path appends the year, the first
        /// two slash-separated fields of TuNgay and of DenNgay each followed by Nam, and VersionXML
        /// with dots and underscores removed. For example, Nam "2023", TuNgay "01/01/2023", DenNgay
        /// "31/12/2023" and VersionXML "2.0.1" give the suffix _2023_01012023_31122023_201.xml.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                string strPath = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[0].DataFile;
                // int.Parse throws on an empty or non-numeric Nam; the catch logs the exception
                // and rethrows it to the caller. Every year in the path comes from Nam, not from
                // the date strings.
                int year = int.Parse(PeriodInfo.Nam);
                strPath = strPath + "_" + year.ToString() + "_" + PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + year.ToString() + "_" + PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + year.ToString();
                strPath = strPath + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                bool isFileExits = false;
                if (System.IO.File.Exists(strPath))
                    isFileExits = true;
                FarPoint.Win.Spread.SheetView activeSheet = winFpSpread.Sheets[0];
                // ArrayCellId returns the cell as [column, row]. GetValueCustom is passed the row
                // first and then the column, each plus one, which is why the order is swapped.
                int[] intArrayCellId = GeneralFunctions.ArrayCellId("B_11");
                string strCellValue = GeneralFunctions.GetValueCustom(activeSheet, intArrayCellId[1] + 1, intArrayCellId[0] + 1, "2");
                // Cell T11 (row index 10, column T minus one) stays locked unless the B11 checkbox
                // is ticked. Convert.ToBoolean accepts only "True" or "False" text in any case and
                // throws FormatException for other text; a null string gives false, which locks
                // the cell.
                activeSheet.Cells[10, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = !(Convert.ToBoolean(strCellValue));
                int[] intArrayCellId_ = GeneralFunctions.ArrayCellId("B_7");
                string strCellValue_ = GeneralFunctions.GetValueCustom(activeSheet, intArrayCellId_[1] + 1, intArrayCellId_[0] + 1, "2");
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds the same current-period path as AutoBindData_0, but from SheetInfos[1]. It then
        /// reads the B6 checkbox of sheet 1 and does not change the sheet.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                string strPath = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[1].DataFile;
                int year = int.Parse(PeriodInfo.Nam);
                strPath = strPath + "_" + year.ToString() + "_" + PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + year.ToString() + "_" + PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + year.ToString();
                strPath = strPath + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                bool isFileExits = false;
                if (System.IO.File.Exists(strPath))
                    isFileExits = true;
                FarPoint.Win.Spread.SheetView activeSheet = winFpSpread.Sheets[1];
                int[] intArrayCellId = GeneralFunctions.ArrayCellId("B_6");
                string strCellValue = GeneralFunctions.GetValueCustom(activeSheet, intArrayCellId[1] + 1, intArrayCellId[0] + 1, "2");
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same path build for SheetInfos[2]; reads the B35 checkbox of sheet 2 and leaves the
        /// sheet as it is.
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                string strPath = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[2].DataFile;
                int year = int.Parse(PeriodInfo.Nam);
                strPath = strPath + "_" + year.ToString() + "_" + PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + year.ToString() + "_" + PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + year.ToString();
                strPath = strPath + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                bool isFileExits = false;
                if (System.IO.File.Exists(strPath))
                    isFileExits = true;
                FarPoint.Win.Spread.SheetView activeSheet = winFpSpread.Sheets[2];
                int[] intArrayCellId = GeneralFunctions.ArrayCellId("B_35");
                string strCellValue = GeneralFunctions.GetValueCustom(activeSheet, intArrayCellId[1] + 1, intArrayCellId[0] + 1, "2");
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same path build for SheetInfos[3]; reads the B35 checkbox of sheet 3, which sits at the
        /// same position as on sheet 2.
        /// </summary>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                string strPath = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[3].DataFile;
                int year = int.Parse(PeriodInfo.Nam);
                strPath = strPath + "_" + year.ToString() + "_" + PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + year.ToString() + "_" + PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + year.ToString();
                strPath = strPath + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                bool isFileExits = false;
                if (System.IO.File.Exists(strPath))
                    isFileExits = true;
                FarPoint.Win.Spread.SheetView activeSheet = winFpSpread.Sheets[3];
                int[] intArrayCellId = GeneralFunctions.ArrayCellId("B_35");
                string strCellValue = GeneralFunctions.GetValueCustom(activeSheet, intArrayCellId[1] + 1, intArrayCellId[0] + 1, "2");
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Handles a click on sheet 0. idxCol and idxRow are compared directly with the column and
        /// row parts returned by ArrayCellId. The two checkboxes are handled independently: B11
        /// controls cell T11, and B7 starts the prior-year load.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView activeSheet = winFpSpread.Sheets[0];
                int[] intArrayCellId = GeneralFunctions.ArrayCellId("B_11");
                string strCellValue = GeneralFunctions.GetValueCustom(activeSheet, intArrayCellId[1] + 1, intArrayCellId[0] + 1, "2");
                if (idxCol == intArrayCellId[0] && idxRow == intArrayCellId[1])
                {
                    activeSheet.Cells[10, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = !(Convert.ToBoolean(strCellValue));
                    // Unticking B11 also empties T11 while it is being locked, so the locked cell
                    // keeps no text.
                    if (!Convert.ToBoolean(strCellValue))
                        activeSheet.Cells[10, HTKKFile.ColumnLettersToIndex("T") - 1].Text = "";
                }
                int[] intArrayCellId_ = GeneralFunctions.ArrayCellId("B_7");
                string strCellValue_ = GeneralFunctions.GetValueCustom(activeSheet, intArrayCellId_[1] + 1, intArrayCellId_[0] + 1, "2");
                if (idxCol == intArrayCellId_[0] && idxRow == intArrayCellId_[1])
                {
                    // The checkbox state is passed as isCheckLayDl. When ticked, prior-year values
                    // are copied in. When unticked, column W is set to zero on every R row, even
                    // if the prior-year file exists. With isReadDataFile false, both writes reach
                    // column W.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, Convert.ToBoolean(strCellValue_), false);
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Works like the B7 handling in ButtonClick_0, but uses checkbox B6 on sheet 1. For sheet
        /// 1, getSoKyTruoc works on columns I, J and N instead of R, W and AI.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView activeSheet = winFpSpread.Sheets[1];
                int[] intArrayCellId = GeneralFunctions.ArrayCellId("B_6");
                string strCellValue = GeneralFunctions.GetValueCustom(activeSheet, intArrayCellId[1] + 1, intArrayCellId[0] + 1, "2");
                if (idxCol == intArrayCellId[0] && idxRow == intArrayCellId[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, Convert.ToBoolean(strCellValue), false);
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same as ButtonClick_1 for sheet 2, with checkbox B35 and columns R, W and AI.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView activeSheet = winFpSpread.Sheets[2];
                int[] intArrayCellId = GeneralFunctions.ArrayCellId("B_35");
                string strCellValue = GeneralFunctions.GetValueCustom(activeSheet, intArrayCellId[1] + 1, intArrayCellId[0] + 1, "2");
                if (idxCol == intArrayCellId[0] && idxRow == intArrayCellId[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, Convert.ToBoolean(strCellValue), false);
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same as ButtonClick_2 for sheet 3, whose checkbox is also B35.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView activeSheet = winFpSpread.Sheets[3];
                int[] intArrayCellId = GeneralFunctions.ArrayCellId("B_35");
                string strCellValue = GeneralFunctions.GetValueCustom(activeSheet, intArrayCellId[1] + 1, intArrayCellId[0] + 1, "2");
                if (idxCol == intArrayCellId[0] && idxRow == intArrayCellId[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, Convert.ToBoolean(strCellValue), false);
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Forces a negative sign on selected cells of sheet 0. iRow and iCol are one-based,
        /// because the Cells index subtracts one from each. The edited cell's name is built from
        /// its column letters, an underscore and the row number, such as R_45, and looked up in
        /// strCell with IndexOf.
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string strCell = "R_45,W_45,R_48,W_48,R_52,W_52,R_55,W_55,R_59,W_59,R_65,W_65,R_69,W_69,R_72,W_72,R_75,W_75,R_78,W_78,R_85,W_85,R_107,W_107";
                // Runs only while sheet 0 is the active sheet, because the code reads and writes
                // ActiveSheet rather than Sheets[0].
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    string strPath = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow.ToString();
                    if (strCell.IndexOf(strPath) >= 0)
                    {
                        // A positive value is negated, so 1500 becomes -1500. Zero and negative
                        // values are left alone, so a repeated change event does not flip the sign
                        // back.
                        if (ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                        {
                            winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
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
        /// Sheet 1 has no sign rules; any exception here would be logged and rethrown like in the
        /// other handlers.
        /// </summary>
        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Applies the same rule as CellChange_0 to the listed R and W cells of sheet 2, and only
        /// while sheet 2 is active.
        /// </summary>
        public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string strCell = "R_41,W_41,R_46,W_46,R_47,W_47,R_64,W_64,R_67,W_67,R_69,W_69,R_70,W_70,R_72,W_72,R_73,W_73,R_80,W_80,R_81,W_81,R_82,W_82";
                if (winFpSpread.ActiveSheetIndex == 2)
                {
                    string strPath = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow.ToString();
                    if (strCell.IndexOf(strPath) >= 0)
                    {
                        if (ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                        {
                            winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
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
        /// Applies the same rule to the listed R and W cells of sheet 3, and only while sheet 3 is
        /// active.
        /// </summary>
        public static void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string strCell = "R_44,W_44,R_70,W_70,R_71,W_71,R_74,W_74,R_76,W_76,R_77,W_77,R_79,W_79,R_80,W_80,R_87,W_87,R_88,W_88,R_89,W_89";
                if (winFpSpread.ActiveSheetIndex == 3)
                {
                    string strPath = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow.ToString();
                    if (strCell.IndexOf(strPath) >= 0)
                    {
                        if (ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                        {
                            winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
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
        /// Runs the validation of each sheet whose SheetInfos entry is non-null, in the order 0 to
        /// 3. All of them share one levelWarning dictionary, of which they read only key 0.
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                if (ToKhaiInfo.SheetInfos[0] != null)
                    Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
                if (ToKhaiInfo.SheetInfos[1] != null)
                    Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
                if (ToKhaiInfo.SheetInfos[2] != null)
                    Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
                if (ToKhaiInfo.SheetInfos[3] != null)
                    Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
                // Sheets 2 and 3 being visible together is treated as an error. Both tabs turn
                // pink and message 0395 is shown. This step runs after the per-sheet colouring, so
                // the pink is not overwritten by it.
                if (winFpSpread.Sheets[2].Visible && winFpSpread.Sheets[3].Visible)
                {
                    winFpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink;
                    winFpSpread.TabStrip[3].BackColor = System.Drawing.Color.Pink;
                    frmMessage frm = new frmMessage("0395", "3", "1", "Thông báo");
                    frm.ShowDialog();
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Starts from levelWarning[0], or from 0 when the key is missing, because TryGetValue then
        /// sets the default. When B11 is ticked, an empty T11 gets a pink mark with the message
        /// text found at cell E27 and raises the level to 2. A filled T11, or an unticked B11, has
        /// its mark removed.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(0, out level);
                FarPoint.Win.Spread.SheetView activeSheet = winFpSpread.Sheets[0];
                if (ConvertHelpers.ConvertToBool(activeSheet.Cells[10, HTKKFile.ColumnLettersToIndex("B") - 1].Value))
                {
                    if (string.IsNullOrEmpty(activeSheet.Cells[10, HTKKFile.ColumnLettersToIndex("T") - 1].Text))
                    {
                        HTKKFile.SetNodeBackGroundPink(activeSheet, 10, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_27")), 0);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(activeSheet, 10, HTKKFile.ColumnLettersToIndex("T") - 1, false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(activeSheet, 10, HTKKFile.ColumnLettersToIndex("T") - 1, false);
                }
                // checkSoNamTruoc receives the B7 state. With B7 unticked, every compared W cell
                // has its mark removed instead of being marked yellow.
                int[] intArrayCellId_ = GeneralFunctions.ArrayCellId("B_7");
                string strCellValue = GeneralFunctions.GetValueCustom(activeSheet, intArrayCellId_[1] + 1, intArrayCellId_[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, Convert.ToBoolean(strCellValue));
                // A level-2 error always ends with a pink tab; a warning turns only a white tab
                // yellow; level 0 resets it to white unless checkSoNamTruoc set it yellow.
                if (level == 2 && winFpSpread.TabStrip[0].BackColor != System.Drawing.Color.Pink)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1 && winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.White)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else if (level == 0 && winFpSpread.TabStrip[0].BackColor != System.Drawing.Color.Yellow)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// The tab colour of sheet 1 is decided inside checkSoNamTruoc, from the state of the B6
        /// checkbox.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(0, out level);
                FarPoint.Win.Spread.SheetView activeSheet = winFpSpread.Sheets[1];
                int[] intArrayCellId = GeneralFunctions.ArrayCellId("B_6");
                string strCellValue = GeneralFunctions.GetValueCustom(activeSheet, intArrayCellId[1] + 1, intArrayCellId[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, Convert.ToBoolean(strCellValue));
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// The tab colour of sheet 2 is decided inside checkSoNamTruoc, from the state of its B35
        /// checkbox.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(0, out level);
                FarPoint.Win.Spread.SheetView activeSheet = winFpSpread.Sheets[2];
                int[] intArrayCellId = GeneralFunctions.ArrayCellId("B_35");
                string strCellValue = GeneralFunctions.GetValueCustom(activeSheet, intArrayCellId[1] + 1, intArrayCellId[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, Convert.ToBoolean(strCellValue));
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// The tab colour of sheet 3 is decided inside checkSoNamTruoc, from the state of its B35
        /// checkbox.
        /// </summary>
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                levelWarning.TryGetValue(0, out level);
                FarPoint.Win.Spread.SheetView activeSheet = winFpSpread.Sheets[3];
                int[] intArrayCellId = GeneralFunctions.ArrayCellId("B_35");
                string strCellValue = GeneralFunctions.GetValueCustom(activeSheet, intArrayCellId[1] + 1, intArrayCellId[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, Convert.ToBoolean(strCellValue));
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies prior-year figures into one sheet. Only the first entry of getPathDataFileOld's
        /// list is used. isCheckLayDl chooses between loading the file and zeroing. isReadDataFile
        /// true limits the load to the comparison column and skips the zeroing.
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheckLayDl, bool isReadDataFile)
        {
            try
            {
                List<string> listPath = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string strPath = listPath[0];
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                int intColuBS = 0;
                int intColuTK = 0;
                int intCellSoTT = 0;
                // Sheets 0, 2 and 3 share the layout source R, editable W and comparison AI. Sheet
                // 1 uses I, J and N. Any other index leaves all three at 0.
                if (sheetIndex == 0 || sheetIndex == 2 || sheetIndex == 3)
                {
                    intColuBS = HTKKFile.ColumnLettersToIndex("R");
                    intColuTK = HTKKFile.ColumnLettersToIndex("W");
                    intCellSoTT = HTKKFile.ColumnLettersToIndex("AI");
                }
                if (sheetIndex == 1)
                {
                    intColuBS = HTKKFile.ColumnLettersToIndex("I");
                    intColuTK = HTKKFile.ColumnLettersToIndex("J");
                    intCellSoTT = HTKKFile.ColumnLettersToIndex("N");
                }
                // The prior-year file is read only when it exists and the checkbox is ticked. In
                // every other case the else branch runs, even if the file exists.
                if (System.IO.File.Exists(strPath) && isCheckLayDl)
                {
                    HTKKCMCSheetInfo sheetInfo = new HTKKCMCSheetInfo();
                    sheetInfo.GetDetailSheetInfo(strPath);
                    // The loop starts at index 1, so StaticCells[0] is never copied. Only cells
                    // whose template column is R (or I) are used. Their one-based RowIndex and
                    // column are reduced by one for Cells. The comparison column always gets the
                    // value, so checkSoNamTruoc can compare against it later.
                    for (int iRow = 1; iRow < sheetInfo.StaticCells.Count; iRow++)
                    {
                        if (sheetInfo.StaticCells[iRow].CellTemplate.ColIndex == intColuBS)
                        {
                            sheetView.Cells[sheetInfo.StaticCells[iRow].CellTemplate.RowIndex - 1, intCellSoTT - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfo.StaticCells[iRow].Value);
                            if (!isReadDataFile)
                            {
                                sheetView.Cells[sheetInfo.StaticCells[iRow].CellTemplate.RowIndex - 1, intColuTK - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfo.StaticCells[iRow].Value);
                            }
                        }
                    }
                }
                else
                {
                    // With no data to load, W (or J) is set to 0 on every row where the current
                    // form's template has an R (or I) cell. Column AI (or N) keeps whatever it
                    // held.
                    for (int iRow = 1; iRow < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; iRow++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[iRow].CellTemplate.ColIndex == intColuBS)
                        {
                            if (!isReadDataFile)
                            {
                                sheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[iRow].CellTemplate.RowIndex - 1, intColuTK - 1].Value = 0;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged and not rethrown, so the calling ButtonClick method
                // carries on normally.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Builds the prior-year path for a sheet by lowering Nam and the third field of each date
        /// by one. Nam "2023", TuNgay "01/01/2023", DenNgay "31/12/2023" and VersionXML "2.0.1"
        /// give ..._2022_01012022_31122022_201.xml. The list always holds one entry: this path, the
        /// bare path with no suffix when isNullString reports either date, or an empty string after
        /// an exception.
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> listResult = new List<string>();
            try
            {
                string strPath = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string strNgayTu_ = "";
                string strNgayDen_ = "";
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    listResult.Add(strPath);
                    return listResult;
                }
                strNgayTu_ = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString();
                strNgayDen_ = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1).ToString();
                strPath = strPath + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_" + strNgayTu_ + "_" + strNgayDen_ + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                listResult.Add(strPath);
            }
            catch (System.Exception ex)
            {
                listResult.Add("");
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return listResult;
        }

        /// <summary>
        /// Compares each unlocked editable cell of a sheet with the prior-year copy that
        /// getSoKyTruoc wrote into the comparison column. It marks differences yellow when isCheck
        /// is true and then sets the sheet's tab colour. In the loop, level only rises from 0 to 1.
        /// </summary>
        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
        {
            try
            {
                int level = 0;
                FarPoint.Win.Spread.SheetView activeSheet = winFpSpread.Sheets[sheetIndex];
                List<string> listPath = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                int intColuSonam = 0;
                int intColuTm = 0;
                int intCellSoTT = 0;
                if (sheetIndex == 0 || sheetIndex == 2 || sheetIndex == 3)
                {
                    intColuSonam = HTKKFile.ColumnLettersToIndex("R");
                    intColuTm = HTKKFile.ColumnLettersToIndex("W");
                    intCellSoTT = HTKKFile.ColumnLettersToIndex("AI");
                    // When the prior-year file is missing, sheets 0, 2 and 3 return here and keep
                    // their tab colour. Sheet 1 goes on, but its loop then does nothing, so its
                    // tab is reset to white.
                    if (listPath == null || (listPath != null && !System.IO.File.Exists(listPath[0])))
                        return;
                }
                if (sheetIndex == 1)
                {
                    intColuSonam = HTKKFile.ColumnLettersToIndex("I");
                    intColuTm = HTKKFile.ColumnLettersToIndex("J");
                    intCellSoTT = HTKKFile.ColumnLettersToIndex("N");
                }
                // The message texts are read from the last sheet of the spread, at cells E26 and
                // E53 (zero-based rows 25 and 52).
                string strMessageWarning = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strMessageError = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                HTKKCMCSheetInfo tKhaiInfoOld = ToKhaiInfo.SheetInfos[sheetIndex];
                for (int iRow = 1; iRow < tKhaiInfoOld.StaticCells.Count; iRow++)
                {
                    if (System.IO.File.Exists(listPath[0]))
                    {
                        // Only cells in column W (or J) are compared, and only when they are
                        // unlocked. GetValueCustom takes the one-based row and column, while Cells
                        // takes them minus one.
                        if ((tKhaiInfoOld.StaticCells[iRow].CellTemplate.ColIndex == intColuTm && !activeSheet.Cells[tKhaiInfoOld.StaticCells[iRow].CellTemplate.RowIndex - 1, intColuTm - 1].Locked))
                        {
                            string strNamTruoc = GeneralFunctions.GetValueCustom(activeSheet, tKhaiInfoOld.StaticCells[iRow].CellTemplate.RowIndex, intColuTm, "NumberCellType");
                            object objValue = activeSheet.Cells[tKhaiInfoOld.StaticCells[iRow].CellTemplate.RowIndex - 1, intCellSoTT - 1].Value;
                            // A difference while the checkbox is ticked marks the cell yellow with
                            // the warning, unless the cell is already pink, which keeps its error
                            // mark. For example, W45 edited to 900 while AI45 holds 1000 turns
                            // yellow. Equal values, or an unticked box, remove any mark.
                            if (ConvertHelpers.ConvertToDouble(strNamTruoc) != ConvertHelpers.ConvertToDouble(objValue) && isCheck)
                            {
                                if (activeSheet.Cells[tKhaiInfoOld.StaticCells[iRow].CellTemplate.RowIndex - 1, intColuTm - 1].BackColor != System.Drawing.Color.Pink)
                                {
                                    level = 1;
                                    HTKKFile.SetNodeBackGroundYellow(activeSheet, tKhaiInfoOld.StaticCells[iRow].CellTemplate.RowIndex - 1, intColuTm - 1, strMessageWarning);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(activeSheet, tKhaiInfoOld.StaticCells[iRow].CellTemplate.RowIndex - 1, intColuTm - 1, false);
                            }
                        }
                    }
                }
                // The tab colour follows the loop's level. A tab that is already yellow at level 1
                // is kept. A white tab at level 1 turns yellow. Level 0, meaning no cell was
                // marked, sets the tab to white, which also clears a pink tab.
                if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == System.Drawing.Color.Pink)
                    return;
                if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == System.Drawing.Color.Yellow)
                    return;
                if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != System.Drawing.Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Pink;
                else if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == System.Drawing.Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Yellow;
                else if (level == 0)
                    winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.White;
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Within checkSoNamTruoc, a local variable of the same name hides this field.
        /// </summary>
        private HTKKCMCToKhaiInfo tKhaiInfoOld = new HTKKCMCToKhaiInfo();
    }
}
