/*
 * Drives one declaration sheet held in a FarPoint spread. It fills and locks period cells, keeps
 * two checkbox cells (M_6 and M_8) mutually exclusive and uses them to set the column locks of the
 * sheet's three tables, opens an Excel appendix template, and validates every data row. The
 * checkbox cells are the shared state: AutoBindData_0, ButtonClick_0 and checkTKChinh all read
 * them through GeneralFunctions.ArrayCellId, using element 1 as the row and element 0 as the
 * column. Validation marks bad cells pink through HTKKFile and sums up the result as the colour of
 * the first sheet tab, which isValidDuLieuTK then reads to decide whether the data passes.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities;
using System.Globalization;
using System.Drawing;
using System.Linq;
using System.Diagnostics;
using System.Timers;
using FarPoint.Win;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace TAX.HTKK.Business
{
    public class ForeignContractorTaxSheet
    {
        #region Bind Data
        /// <summary>
        /// Prepares the sheet after data is bound. For a daily period it writes the period text
        /// into column AE of every row of the first table and locks those cells. It then applies
        /// the column locks that match the current state of the two checkbox cells. Exceptions are
        /// logged and not passed on.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // Only a period type of "D" gets this fill; for any other type column AE is left
                // as it is.
                if (PeriodInfo.KieuKy == "D")
                {
                    // hien thi ky khai ngay
                    int idxRowStart = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart - 1;
                    // DataLocationTemplateRowStart is turned into a zero-based row, and the end is
                    // inclusive: a start of 12 with 3 rows gives indices 11 to 13. With no rows
                    // the loop does not run.
                    int idxRowEnd = idxRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                    for (int iRow = idxRowStart; iRow <= idxRowEnd; iRow++)
                    {
                        // The ColumnLettersToIndex result is reduced by one here before indexing
                        // the cells. Each cell is locked right after its text is written, so in
                        // daily mode column AE holds the period value rather than typed input.
                        sView.Cells[iRow, HTKKFile.ColumnLettersToIndex("AE") - 1].Text = PeriodInfo.kyKKhai;
                        sView.Cells[iRow, HTKKFile.ColumnLettersToIndex("AE") - 1].Locked = true;
                    }
                }
                int[] cell11 = GeneralFunctions.ArrayCellId("M_6");
                int[] cell13 = GeneralFunctions.ArrayCellId("M_8");
                // The M_6 value sets the lock of the first table and the M_8 value the second and
                // third. A value that ToBoolOrDefault cannot read as a boolean counts as false.
                LockUnlock(sInfo, sView, ConvertHelpers.ToBoolOrDefault(sView.Cells[cell11[1], cell11[0]].Value, false), ConvertHelpers.ToBoolOrDefault(sView.Cells[cell13[1], cell13[0]].Value, false));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Update Formula

        /// <summary>
        /// Does the same period fill as AutoBindData_0 but leaves the table lock state alone.
        /// </summary>
        public void UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
              
                if (PeriodInfo.KieuKy == "D")
                {
                    // hien thi ky khai ngay
                    int idxRowStart = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart - 1;
                    int idxRowEnd = idxRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                    for (int iRow = idxRowStart; iRow <= idxRowEnd; iRow++)
                    {
                        sView.Cells[iRow, HTKKFile.ColumnLettersToIndex("AE") - 1].Text = PeriodInfo.kyKKhai;
                        sView.Cells[iRow, HTKKFile.ColumnLettersToIndex("AE") - 1].Locked = true;
                    }
                }
            }

            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Returns the indices of twelve columns, C through BH, as given by
        /// HTKKFile.ColumnLettersToIndex. LockUnlock passes this same list to every table whose
        /// lock it sets.
        /// </summary>
        public List<int> getCols(HTKKCMCTableInfo table = null)
        {
            List<int> listCols = new List<int>();
            string text = "C###L###M###S###W###Y###AE###AJ###AN###AZ###BD###BH";
            // The letters are kept in one string separated by "###" and split apart, so adding a
            // column means appending "###" and its letters to the string.
            string[] arrCols = Regex.Split(text, "###");
            for (int j = 0; j < arrCols.Length; j++)
            {
                listCols.Add(HTKKFile.ColumnLettersToIndex(arrCols[j]));
            }
            return listCols;
        }
        #endregion

        #region Button Click

        /// <summary>
        /// Handles clicks by fixed cell position. One cell opens the appendix workbook, and the
        /// cells at rows 5 and 7 of column 12 change the checkbox pair and the table locks.
        /// Exceptions are logged and rethrown to the caller.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];
              
                int[] cell11 = GeneralFunctions.ArrayCellId("M_6");
                int[] cell13 = GeneralFunctions.ArrayCellId("M_8");
                // Both checkbox values are read before either is changed, so the branches below
                // work from the state as it stood when the click arrived.
                bool b1 = ConvertHelpers.ToBoolOrDefault(sView.Cells[cell11[1], cell11[0]].Value, false);
                bool b2 = ConvertHelpers.ToBoolOrDefault(sView.Cells[cell13[1], cell13[0]].Value, false);

                if (idxRow == 9 && idxCol == 2) // phu luc nghia vu
                {
                    ShowBangKe("Bang_Ke_01NTNN_TT89.xls");
                }
                else if (idxRow == 5 && idxCol == 12)
                {
                    // Sets the M_8 cell to the opposite of M_6, keeping the two exclusive. If M_6
                    // reads true, M_8 becomes false and LockUnlock gets (true, false); if M_6
                    // reads false, M_8 becomes true and LockUnlock gets (false, true).
                    sView.Cells[cell13[1], cell13[0]].Value = !b1;
                    LockUnlock(sInfo, sView, b1, !b1);
                }
                else if (idxRow == 7 && idxCol == 12)
                {
                    // The mirror case: M_6 is set to the opposite of M_8. LockUnlock gets the new
                    // M_6 value for the first table and the M_8 value for the other two.
                    sView.Cells[cell11[1], cell11[0]].Value = !b2;
                    LockUnlock(sInfo, sView, !b2, b2);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Applies the two checkbox states to the three tables: the first table follows checkbox1,
        /// and the second and third follow checkbox2. Each flag is negated before it goes to
        /// LockUnLockColsInTable, and all three calls use the same column list from getCols. The
        /// sheet must have at least three tables.
        /// </summary>
        private void LockUnlock(HTKKCMCSheetInfo sInfo, SheetView sView, bool checkbox1, bool checkbox2)
        {
            List<int> colsAllowed = getCols();
            GeneralFunctions.LockUnLockColsInTable(sView, sInfo.Tables[0], colsAllowed, !checkbox1, true, true);
            GeneralFunctions.LockUnLockColsInTable(sView, sInfo.Tables[1], colsAllowed, !checkbox2, true, true);
            GeneralFunctions.LockUnLockColsInTable(sView, sInfo.Tables[2], colsAllowed, !checkbox2, true, true);
        }

        #region Show Bang Ke
        /// <summary>
        /// Opens a copy of a template workbook rather than the template itself. The file under the
        /// interface templates excel folder is copied into the user's temp folder, overwriting an
        /// earlier copy of the same name. The copy is then started with the program the system
        /// associates with it. Any failure, such as a missing template, is logged and a message
        /// dialog with code 0433 is shown; nothing is thrown.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // Path.GetTempPath ends with a directory separator, so plain concatenation gives a
                // full file path.
                string tempFile = Path.GetTempPath() + sFileName;
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, tempFile, true);
                Process.Start(tempFile);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                frmMessage frm = new frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
            }
        }
        #endregion

        #endregion
        #region Cell Change
        
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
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
        #endregion

        #region IsValidDuLieuTK
        /// <summary>
        /// Runs the row checks on the first sheet and reports failure only when they leave the
        /// first tab pink. A yellow or white tab counts as valid.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // checkTKChinh both marks cells and sets the tab colour, and the colour test below
            // depends on it having run first.
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            if (winFpSpread.TabStrip[0].BackColor == Color.Pink) return false;
            return true;
        }

        /// <summary>
        /// Validates every row of every table on the first sheet. The entry of levelWarning at key
        /// 0 sets the starting level. A value of 0, or a missing key, runs the checks. Any other
        /// value skips them and goes straight to the tab colour, where 2 gives pink, 1 gives yellow
        /// and anything else gives white. Any error found raises the level to 2. Exceptions are
        /// logged and rethrown.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int flag = 0;
                // TryGetValue leaves flag at 0 when the key is missing, so the checks then run.
                levelWarning.TryGetValue(0, out flag);
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                int[] cell_13 = GeneralFunctions.ArrayCellId("M_6");
                int[] cell_15 = GeneralFunctions.ArrayCellId("M_8");

                if (flag == 0)
                {
                    foreach (var table in sInfo.Tables)
                    {
                        int idxRowTemplate = table.Location.DataLocationTemplateRowStart - 1;
                        HTKKCMCRowInfo rowInfo = table.RowsInfo;
                        // The same column indices are read from every table, so all tables are
                        // checked against one column layout.
                        int colSttA = HTKKFormater.GetColunmIndexByColumName("C");
                        int colMaso = HTKKFormater.GetColunmIndexByColumName("L");
                        int colMasoLienket = HTKKFormater.GetColunmIndexByColumName("M");
                        int colHoTen = HTKKFormater.GetColunmIndexByColumName("S");
                        int colNgaysinh = HTKKFormater.GetColunmIndexByColumName("W");
                        int colSoGiayPhep = HTKKFormater.GetColunmIndexByColumName("Y");
                        int colSoHDLaoDong = HTKKFormater.GetColunmIndexByColumName("AE");
                        int colASsoHD = HTKKFormater.GetColunmIndexByColumName("AJ");
                        int colASsoPL = HTKKFormater.GetColunmIndexByColumName("AN");
                        int colLSsoPL = HTKKFormater.GetColunmIndexByColumName("AN");
                        int colLSBacLuong = HTKKFormater.GetColunmIndexByColumName("AV");
                        int colTienLuongCoBanThang = HTKKFormater.GetColunmIndexByColumName("AZ");
                        int colSOUBND = HTKKFormater.GetColunmIndexByColumName("BD");
                        int colSoTienUBND = HTKKFormater.GetColunmIndexByColumName("BD");
                        int colMaDVND = HTKKFormater.GetColunmIndexByColumName("BH");
                        int colMaCBHDBV = HTKKFormater.GetColunmIndexByColumName("BN");
                        int colSoHDMuaBHBB = HTKKFormater.GetColunmIndexByColumName("BR");
                        int colSoCQTVLBH = HTKKFormater.GetColunmIndexByColumName("CA");
                        int colSoSHSollaodong = HTKKFormater.GetColunmIndexByColumName("Z");
                        int colNgaynhap = HTKKFormater.GetColunmIndexByColumName("BX");

                        // The array is reused from row to row. Each slot the checks read is
                        // overwritten on every pass before it is tested.
                        string[] arrARowValue = new string[19];
                        for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
                        {
                            arrARowValue[0] = ConvertHelpers.ConvertCellValueToText(sView, idxRowTemplate + iRow, colSttA);
                            arrARowValue[1] = ConvertHelpers.ConvertCellValueToText(sView, idxRowTemplate + iRow, colMaso);
                            arrARowValue[2] = ConvertHelpers.ConvertCellValueToText(sView, idxRowTemplate + iRow, colMasoLienket);
                            arrARowValue[3] = ConvertHelpers.ConvertCellValueToText(sView, idxRowTemplate + iRow, colHoTen);

                            arrARowValue[4] = ConvertHelpers.ConvertCellValueToText(sView, idxRowTemplate + iRow, colNgaysinh);
                            arrARowValue[5] = ConvertHelpers.ConvertCellValueToText(sView, idxRowTemplate + iRow, colSoGiayPhep);
                            arrARowValue[6] = ConvertHelpers.ConvertCellValueToText(sView, idxRowTemplate + iRow, colSoHDLaoDong);
                            arrARowValue[7] = ConvertHelpers.ConvertCellValueToText(sView, idxRowTemplate + iRow, colASsoHD);
                            arrARowValue[8] = ConvertHelpers.ConvertCellValueToText(sView, idxRowTemplate + iRow, colASsoPL);

                            arrARowValue[9] = ConvertHelpers.ConvertCellValueToText(sView, idxRowTemplate + iRow, colLSBacLuong);
                            arrARowValue[10] = ConvertHelpers.ConvertCellValueToText(sView, idxRowTemplate + iRow, colTienLuongCoBanThang);
                            arrARowValue[11] = ConvertHelpers.ConvertCellValueToText(sView, idxRowTemplate + iRow, colSOUBND);
                            arrARowValue[12] = ConvertHelpers.ConvertCellValueToText(sView, idxRowTemplate + iRow, colMaDVND);
                            arrARowValue[13] = ConvertHelpers.ConvertCellValueToText(sView, idxRowTemplate + iRow, colMaCBHDBV);

                            arrARowValue[14] = ConvertHelpers.ConvertCellValueToText(sView, idxRowTemplate + iRow, colSoHDMuaBHBB);
                            arrARowValue[15] = "";
                            arrARowValue[18] = ConvertHelpers.ConvertCellValueToText(sView, idxRowTemplate + iRow, colSoCQTVLBH);
                            // The BX value is held apart from the array and is only checked when
                            // column L has a value.
                            String arrARowValueBX = ConvertHelpers.ConvertCellValueToText(sView, idxRowTemplate + iRow, colNgaynhap);

                            // Earlier marks are cleared from these cells before the row is checked
                            // and before the skip tests below. A row that is now skipped therefore
                            // also loses its old marks.
                            HTKKFile.RemoveValidate(sView, idxRowTemplate + iRow, colSttA, true);
                            HTKKFile.RemoveValidate(sView, idxRowTemplate + iRow, colMaso, true);
                            HTKKFile.RemoveValidate(sView, idxRowTemplate + iRow, colMasoLienket, true);
                            HTKKFile.RemoveValidate(sView, idxRowTemplate + iRow, colHoTen, true);

                            HTKKFile.RemoveValidate(sView, idxRowTemplate + iRow, colNgaysinh, true);
                            HTKKFile.RemoveValidate(sView, idxRowTemplate + iRow, colSoHDLaoDong, true);
                            HTKKFile.RemoveValidate(sView, idxRowTemplate + iRow, colASsoHD, true);
                            HTKKFile.RemoveValidate(sView, idxRowTemplate + iRow, colTienLuongCoBanThang, true);

                            // When M_6 is checked, rows of every table other than ThueNTNN are
                            // skipped; when M_8 is checked, ThueNTNN rows are skipped. If both
                            // read true, every row is skipped.
                            if (ConvertHelpers.ToBoolOrDefault(sView.Cells[cell_13[1], cell_13[0]].Value, false) && table.TableName != "ThueNTNN")
                            {
                                continue;
                            }
                            if (ConvertHelpers.ToBoolOrDefault(sView.Cells[cell_15[1], cell_15[0]].Value, false) && table.TableName == "ThueNTNN")
                            {
                                continue;
                            }
                            else
                            {
                                // Each failed check paints the cell pink with a message read from
                                // the sheet at a message cell id and raises flag to 2. Checks go
                                // on after a failure, so one row can collect several marks. An
                                // empty column C is marked with E_13.
                                if (string.IsNullOrEmpty(arrARowValue[0]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxRowTemplate + iRow, colSttA, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"))); flag = 2;
                                }
                                // An empty column L is marked with E_13. Only when L has a value
                                // is an empty column BX checked, and that mark also goes on column
                                // L, with E_37.
                                if (string.IsNullOrEmpty(arrARowValue[1]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxRowTemplate + iRow, colMaso, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"))); flag = 2;
                                }
                                else if (string.IsNullOrEmpty(arrARowValueBX))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxRowTemplate + iRow, colMaso, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37"))); flag = 2;
                                }
                                // Column M is optional; a value there must pass
                                // ValidateBase.CheckMaSoThue or it is marked with E_19.
                                if (string.IsNullOrEmpty(arrARowValue[2]))
                                {

                                }
                                else
                                {
                                    if (!(ValidateBase.CheckMaSoThue(arrARowValue[2])))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowTemplate + iRow, colMasoLienket, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19"))); flag = 2;
                                    }
                                }

                                // Column W is optional. A value is read as dd/MM/yyyy, and
                                // DateTime.MinValue from ConvertToDateTime is taken as unreadable
                                // (E_33). A readable date must be earlier than today, so a date
                                // equal to today is marked with E_36.
                                if (string.IsNullOrEmpty(arrARowValue[4]))
                                {

                                }
                                else
                                {
                                    DateTime dtCheck = ConvertHelpers.ConvertToDateTime(arrARowValue[4], "dd/MM/yyyy");
                                    if (dtCheck == DateTime.MinValue)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowTemplate + iRow, colNgaysinh, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33"))); flag = 2;
                                    }
                                    else if (!(dtCheck.CompareTo(DateTime.Today) < 0))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowTemplate + iRow, colNgaysinh, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36"))); flag = 2;
                                    }
                                }

                                // The column AE date must fall within the period, TuNgay to
                                // DenNgay inclusive at both ends. A badly formed date is marked
                                // with E_33.
                                if (!string.IsNullOrEmpty(arrARowValue[6]))
                                {
                                    DateTime ngayKy;
                                    // TryParseExact reports a bad row date without throwing. The
                                    // period bounds below use ParseExact, so a malformed DenNgay
                                    // or TuNgay throws and ends the whole check through the catch
                                    // block.
                                    if (!DateTime.TryParseExact(arrARowValue[6], "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out ngayKy))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowTemplate + iRow, colSoHDLaoDong, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33")));flag = 2;
                                    }
                                    else if (ngayKy > DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowTemplate + iRow, colSoHDLaoDong, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27")));flag = 2;
                                    }
                                    else if (ngayKy < DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, idxRowTemplate + iRow, colSoHDLaoDong, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27")));flag = 2;
                                    }
                                }

                                // Counts rows of the table whose stored RowValue[18] equals the
                                // trimmed column CA text of this row, and marks the row when the
                                // count is above 1. If three rows hold A, A and B and this row's
                                // CA text is A, the count is 2. The row is then marked on columns
                                // L, M, S and W with E_35, and the extra argument passes the
                                // one-based row number.
                                var count = table.RowsValues.Count(p => p.RowValue[18].Equals(arrARowValue[18].Trim()));
                                if (count > 1)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxRowTemplate + iRow, colMaso, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")), iRow + 1);
                                    HTKKFile.SetNodeBackGroundPink(sView, idxRowTemplate + iRow, colMasoLienket, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")), iRow + 1);
                                    HTKKFile.SetNodeBackGroundPink(sView, idxRowTemplate + iRow, colHoTen, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")), iRow + 1);
                                    HTKKFile.SetNodeBackGroundPink(sView, idxRowTemplate + iRow, colNgaysinh, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")), iRow + 1);
                                    flag = 2;
                                }
                            }
                        }
                    }
                }
                // The final level becomes the tab colour, which is the only result isValidDuLieuTK
                // reads. A run with no errors and a starting level of 0 resets an earlier pink tab
                // to white.
                if (flag == 2) sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (flag == 1) sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
         
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
       
        #endregion

        #region Finish Import
        /// <summary>
        /// After an Excel import, walks the rows of the first table and reads the column BX text
        /// for each. Exceptions are logged and not rethrown.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table = sInfo.Tables[0];
                int idxRowTemplateStart = table.Location.DataLocationTemplateRowStart - 1;
                int colDauKy = HTKKFile.ColumnLettersToIndex("BX");
                int colAnNinhQp = HTKKFile.ColumnLettersToIndex("AN");
                int colTNCN = HTKKFile.ColumnLettersToIndex("BD");
                for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
                {
                    string kkhai = sView.Cells[idxRowTemplateStart + iRow - 1, colDauKy - 1].Text;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Finish Import
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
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
        #endregion
    }
}
