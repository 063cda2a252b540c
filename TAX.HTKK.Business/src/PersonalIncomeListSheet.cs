/*
 * Handles the personal income list sheet: a button that opens a spreadsheet template, and a
 * row-by-row validation of the list table on sheet 0. ButtonClick_0 reacts only to the button cell
 * at row 2, column 1 and passes the template name to ShowBangKe, which copies the template to the
 * temp folder and opens the copy. isValidDuLieuTK clears HTKKFile.ErrorMessage and runs
 * checkTKChinh with the starting warning level from key 0. Afterwards, for lists of more than 500
 * rows that produced an error message, it resumes layout on the grid and ends any
 * ProgressIndicatorTest process. checkTKChinh marks failing cells pink through HTKKFile, clears
 * passing ones, and colours tab 0 by the final level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.IO;

namespace TAX.HTKK.Business
{
    public class PersonalIncomeListSheet
    {
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 2 && idxCol == 1)
                {
                  string sFileName =  "Bang_Ke_05DS.xls" ;
                  ShowBangKe(sFileName);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// The template under INTERFACE_TEMPLATES\excel is copied to the user's temp folder,
        /// replacing any earlier copy. The copy is then opened with the program associated with its
        /// extension, so the template file itself is not the one being edited.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                string temp = Path.GetTempPath() + sFileName;      //file da duoc copy
                string source = HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName;     //file can copy

                File.Copy(source, temp, true);
                System.Diagnostics.Process.Start(temp);
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing template, is logged and shown to the user as
                // message 0433 instead of being thrown, so ButtonClick_0 does not see it.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                TAX.HTKK.Utilities.Control.frmMessage msg = 
                      new TAX.HTKK.Utilities.Control.frmMessage("0433", "3", "", "Thông báo");
                msg.ShowDialog();
            }
        }

        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // ErrorMessage starts empty, so a non-empty value after checkTKChinh comes from
                // this run only.
                HTKKFile.ErrorMessage = "";
                int iwarningColor = 0;
                // The starting level is levelWarning[0] when the dictionary has entries, and 0
                // when it is empty.
                iwarningColor = levelWarning.Count > 0 ? levelWarning[0] : 0;
                checkTKChinh(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, iwarningColor);

                // The cleanup below runs only when an error message was produced and the table has
                // more than 500 rows. With 500 rows or fewer, or with no message set, nothing more
                // is done.
                if (!string.IsNullOrEmpty(HTKKFile.ErrorMessage) && ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count > 500)
                {
                    winFpSpread.ResumeLayout();
                    System.Diagnostics.Process[] arrProcesses = System.Diagnostics.Process.GetProcessesByName("ProgressIndicatorTest");
                    for (int i=0; i<arrProcesses.Length; i++)
                    {
                        System.Diagnostics.Process proc = arrProcesses[i];
                        proc.Kill();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validates every row of table 0 against its stored values and marks cells on sheet 0.
        /// Value index k belongs to the column k places after C: RowValue[0] is C, [1] is D, [2] is
        /// E, [3] is F, [4] is G, [7] is J and [8] is K. Each check clears or sets its own cell.
        /// iwarningColor starts from the caller's level and becomes 2 on any failure.
        /// </summary>
        private void checkTKChinh(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int iwarningColor)
        {
            try
            {
                #region But toan
                SheetView sheetView1 = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tbInfo = sheetInfo.Tables[0];
                int iRowStart = tbInfo.Location.DataLocationTemplateRowStart - 1;

                HTKKCMCRowInfo rowInfo = tbInfo.RowsInfo;

                // Each index from ColumnLettersToIndex is lowered by one before being used as a
                // Cells column position.
                int col_MaSoThue = HTKKFile.ColumnLettersToIndex("C") - 1;
                int col_HoTen = HTKKFile.ColumnLettersToIndex("D") - 1;
                int col_DiaChi = HTKKFile.ColumnLettersToIndex("E") - 1;
                int col_ThuNhap = HTKKFile.ColumnLettersToIndex("F") - 1;
                int col_ThuNhapMienThue = HTKKFile.ColumnLettersToIndex("G") - 1;
                int col_MaLoaiTNCT = HTKKFile.ColumnLettersToIndex("H") - 1;
                int col_ThangTNCT = HTKKFile.ColumnLettersToIndex("I") - 1;
                int col_NoiTra = HTKKFile.ColumnLettersToIndex("J") - 1;
                int col_SoThueDaKhauTru = HTKKFile.ColumnLettersToIndex("K") - 1;
                
                List<string> arrIdNPT = new List<string>();
                List<string> arrMasoThue = new List<string>(); 
                #endregion

                string[] arrTuThang;
                string[] arrDenThang;
                int iTongThang;
                string sTuThang = PeriodInfo.TuThang.Split('/')[0];
                string sDenThang = PeriodInfo.DenThang.Split('/')[0];

                // iTongThang counts the months of the declaration period inclusively from the two
                // MM/yyyy values. From month 11 of one year to month 2 of the next gives 1 * 12 +
                // 2 - 11 + 1 = 4, and a period inside a single month gives 1.
                iTongThang = (ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Year - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Year) * 12
                              + ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Month
                              - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Month + 1;

                for (int iRow = 0; iRow < tbInfo.RowsValues.Count; iRow++)
                {
                    #region xu ly Validate
                    List<string> arrARowValue = tbInfo.RowsValues[iRow].RowValue;

                    // Only the first table row can be skipped. If HaveToValidateRow says row 0
                    // needs no validation, the marks on C, D, E, J and K are cleared and the row
                    // is passed over; every later row is always checked.
                    if (iRow == 0)
                    {
                        bool blHaveToValidateRow = GeneralFunctions.HaveToValidateRow(rowInfo, arrARowValue.ToArray());
                        if (!blHaveToValidateRow)
                        {
                            HTKKFile.RemoveValidate(sheetView1, iRowStart + iRow, col_MaSoThue, false);
                            HTKKFile.RemoveValidate(sheetView1, iRowStart + iRow, col_HoTen, false);
                            HTKKFile.RemoveValidate(sheetView1, iRowStart + iRow, col_DiaChi, false);
                            HTKKFile.RemoveValidate(sheetView1, iRowStart + iRow, col_NoiTra, false);
                            HTKKFile.RemoveValidate(sheetView1, iRowStart + iRow, col_SoThueDaKhauTru, false);

                            continue;
                        }
                    }
                    #endregion
                    #region Masothue
                    // RowValue[0] is required: an empty value marks column C with the message for
                    // E_15.
                    string sMaSoThue = arrARowValue[0];

                    if (string.IsNullOrEmpty(sMaSoThue))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, iRowStart + iRow, col_MaSoThue,
                            HTKKFile.GetMessage(sheetView1, GeneralFunctions.ArrayCellId("E_15")), 0);
                        iwarningColor = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView1, iRowStart + iRow, col_MaSoThue, false);
                    }
                    #endregion
                    #region Chung Ma So thue

                    // Column D's mark is cleared before the checks on RowValue[1], so a corrected
                    // value loses its old pink; a later check in the same pass can set it again.
                    HTKKFile.RemoveValidate(sheetView1, iRowStart + iRow, col_HoTen, false);

                   
                    if (!string.IsNullOrEmpty(arrARowValue[1].Trim()))
                    {
                        #region Cac dang TIN
                        // After trimming, RowValue[1] must be exactly 10 characters long and
                        // accepted by ValidateBase.CheckMaSoThue. Any other length, or a rejected
                        // code, gets the E_16 message.
                        if (arrARowValue[1].Trim().Length == 10)
                        {
                            if (!ValidateBase.CheckMaSoThue(arrARowValue[1].Trim()))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, iRowStart + iRow, col_HoTen,
                                    HTKKFile.GetMessage(sheetView1, GeneralFunctions.ArrayCellId("E_16")), 0);
                                iwarningColor = 2;
                            }
                            else
                            {
                                // A valid code is also checked for repeats. Rows whose stored
                                // RowValue[1] equals the trimmed value are counted, and a count
                                // above 1 (this row plus at least one more) marks the cell with
                                // E_17. Each repeated row runs the same count, so every copy is
                                // marked.
                                int count = tbInfo.RowsValues.Where(p => p.RowValue[1].Equals(arrARowValue[1].Trim()) && !string.IsNullOrEmpty(p.RowValue[1])).Count();
                                if (count > 1)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView1, iRowStart + iRow, col_HoTen,
                                    HTKKFile.GetMessage(sheetView1, GeneralFunctions.ArrayCellId("E_17")), 0);
                                    iwarningColor = 2;
                                }
                            }
                        }
                        else 
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, iRowStart + iRow, col_HoTen,
                            HTKKFile.GetMessage(sheetView1, GeneralFunctions.ArrayCellId("E_16")), 0);
                            iwarningColor = 2;


                        }
                        #endregion
                    }

                    #endregion
                    #region Chung Ma NPT
                    // Column E's mark is cleared first. RowValue[2] is then marked with E_18 if it
                    // contains a space, or with E_19 if the same non-empty value appears in more
                    // than one row.
                    HTKKFile.RemoveValidate(sheetView1, iRowStart + iRow, col_DiaChi, false);
                   
                    if (!string.IsNullOrEmpty(arrARowValue[2]))
                    {
                        if (arrARowValue[2].Contains(" "))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, iRowStart + iRow, col_DiaChi,
                            HTKKFile.GetMessage(sheetView1, GeneralFunctions.ArrayCellId("E_18")), 0);
                            iwarningColor = 2;
                        }
                        else
                        {
                            int count = tbInfo.RowsValues.Where(p => p.RowValue[2].Equals(arrARowValue[2]) && !string.IsNullOrEmpty(p.RowValue[2])).Count();
                            if (count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView1, iRowStart + iRow, col_DiaChi,
                                HTKKFile.GetMessage(sheetView1, GeneralFunctions.ArrayCellId("E_19")), 0);
                                iwarningColor = 2;
                            }

                        }
                    }
                    #endregion
                    #region Chung MST/Id_NPT
                    // When both the trimmed RowValue[1] and RowValue[2] are empty, both D and E
                    // are marked with E_27. This comes after their own checks, so it overrides the
                    // clears above.
                    if (string.IsNullOrEmpty(arrARowValue[1].Trim()) && string.IsNullOrEmpty(arrARowValue[2]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, iRowStart + iRow, col_HoTen,
                                      HTKKFile.GetMessage(sheetView1, GeneralFunctions.ArrayCellId("E_27")), 0);
                        HTKKFile.SetNodeBackGroundPink(sheetView1, iRowStart + iRow, col_DiaChi,
                          HTKKFile.GetMessage(sheetView1, GeneralFunctions.ArrayCellId("E_27")), 0);

                        iwarningColor = 2;
                    }
                    #endregion
                    #region Chung thu nhap
                    double dbTnetThu = ConvertHelpers.ConvertToDouble(arrARowValue[3]);
                    // Income in RowValue[3] must convert to a number above zero; 0 or a negative
                    // amount marks column F with E_15.
                    if (dbTnetThu > 0)
                    {
                        HTKKFile.RemoveValidate(sheetView1, iRowStart + iRow, col_ThuNhap, false);
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, iRowStart + iRow, col_ThuNhap,
                            HTKKFile.GetMessage(sheetView1, GeneralFunctions.ArrayCellId("E_15")), 0);
                        iwarningColor = 2;
                    }
                    #endregion
                    #region Chung thu nhap mien thue
                    double dbTnetMienThue = ConvertHelpers.ConvertToDouble(arrARowValue[4]);
                    // RowValue[4] must be a whole multiple of 100000. 300000 and 0 pass, while
                    // 250000 leaves a remainder of 50000 and marks column G with E_28.
                    if ((dbTnetMienThue % 100000) == 0)
                    {
                        HTKKFile.RemoveValidate(sheetView1, iRowStart + iRow, col_ThuNhapMienThue, false);
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, iRowStart + iRow, col_ThuNhapMienThue,
                            HTKKFile.GetMessage(sheetView1, GeneralFunctions.ArrayCellId("E_28")), 0);
                        iwarningColor = 2;
                    }
                    #endregion
                   
                    #region Chung Thang tinh thu nhap
                    arrTuThang = PeriodInfo.TuThang.Split('/');
                    arrDenThang = PeriodInfo.DenThang.Split('/');
                    // The ceiling is 1,000,000 per month of the period. With iTongThang = 4 the
                    // limit is 4,000,000, so 4,000,001 in RowValue[7] marks column J with E_20,
                    // while 4,000,000 passes.
                    double dbThangTNCT_MAX = iTongThang * 1000000;
                    double dbThangTNCT = ConvertHelpers.ConvertToDouble(arrARowValue[7]);
                    if (dbThangTNCT > dbThangTNCT_MAX)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, iRowStart + iRow, col_NoiTra,
                            HTKKFile.GetMessage(sheetView1, GeneralFunctions.ArrayCellId("E_20")), 0);
                        iwarningColor = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView1, iRowStart + iRow, col_NoiTra, false);
                    }
                    #endregion
                    #region Chung Noi tra
                    double dbNoiTraBan = ConvertHelpers.ConvertToDouble(arrARowValue[8]);
                    // RowValue[8] passes only when it converts to zero or less; any positive
                    // amount marks column K with E_26.
                    if (dbNoiTraBan > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, iRowStart + iRow, col_SoThueDaKhauTru,
                            HTKKFile.GetMessage(sheetView1, GeneralFunctions.ArrayCellId("E_26")), 0);
                        iwarningColor = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView1, iRowStart + iRow, col_SoThueDaKhauTru, false);
                    }
                    #endregion
                }

                #region TabStrip
                // Tab 0 is coloured from the level after all rows: pink for 2, white for 0, and
                // yellow for 1. Yellow is possible only when the caller passed 1 and no row
                // failed.
                if (iwarningColor == 2) sheetView1.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (iwarningColor == 1) sheetView1.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else sheetView1.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
