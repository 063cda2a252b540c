/*
 * Drives one declaration sheet in a FarPoint spreadsheet, where two checkbox cells (column P at
 * zero-based row 37 and column C at row 42) decide which column-C input cells are editable and
 * which must be filled. AutoBindData_0 applies the lock state on load without touching values,
 * while ButtonClick_0 applies it on a click and also clears the cells it locks. ValidateSheet
 * reads the same two checkboxes to choose which cells are required, paints failing cells pink or
 * yellow and colours the first sheet tab by the worst result. CellEditchange_0 compares an edited
 * date cell with the value in the taxpayer's saved XML data file and shows a notice when they
 * differ.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Control;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no fields: every handler receives the sheet or spread control as an argument, so the
    /// only state shared between calls is the content and lock state of the cells themselves.
    /// </summary>
    public class GeneralInfo
    {
        /// <summary>
        /// Makes the lock state of dependent cells match the two checkboxes when the sheet is
        /// loaded. Unlike ButtonClick_0, it never clears values, so saved data survives
        /// loading. The casts to bool throw if a checkbox cell holds null or a non-bool value; the
        /// empty catch then stops all remaining steps, including the date default.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Zero-based row of the first checkbox; ColumnLettersToIndex gives a one-based
                // column, hence the minus one on each column index below.
                int iRowThueCanCu = 37;
                int iColThueCanCu = HTKKFile.ColumnLettersToIndex("P") - 1;
                int iColTen = HTKKFile.ColumnLettersToIndex("C") - 1;
                bool bCheckThueCanCu = (bool)sView.Cells[iRowThueCanCu, iColThueCanCu].Value;
                if (bCheckThueCanCu)
                {
                    sView.Cells[iRowThueCanCu + 2, iColTen].Locked = false;
                    sView.Cells[iRowThueCanCu, iColTen].Locked = false;
                }
                else
                {
                    sView.Cells[iRowThueCanCu + 2, iColTen].Locked = true;
                    sView.Cells[iRowThueCanCu, iColTen].Locked = true;
                }

                // The second checkbox sits in column C itself, so both column variables end up
                // holding the same index.
                int iRowUyQuyen = 42;
                iColThueCanCu = HTKKFile.ColumnLettersToIndex("C") - 1;
                iColTen = HTKKFile.ColumnLettersToIndex("C") - 1;
                // Zero-based rows, that is sheet rows 45, 47, 49, 53, 59, 61, 63, 65, 67, 69, 71
                // and 73; ValidateSheet requires all of these except 61, 63 and 65 when the box is
                // ticked.
                int[] iRows = new int[] { 44,46,48,52,
                    58,60,62, 64,66,68,70,72};
                bCheckThueCanCu = (bool)sView.Cells[iRowUyQuyen, iColThueCanCu].Value;
                if (bCheckThueCanCu)
                {
                    for (int row = 0; row < iRows.Length; row++)
                    {
                        sView.Cells[iRows[row], iColTen].Locked = false;
                    }
                }
                else
                {
                    for (int row = 0; row < iRows.Length; row++)
                    {
                        sView.Cells[iRows[row], iColTen].Locked = true;
                    }
                }

                #region Ngay Quyet Dinh
                //Ngày quyết định nhận QĐ hoặc TB TTDB
                int[] iArrayNgayQD = GeneralFunctions.ArrayCellId("C_30");
                // GetValueCustom takes a one-based row then column, which is why one is added to
                // both parts; the cell id array holds the column at index 0 and the row at index
                // 1, as the Cells[row, column] access below shows.
                string NgayQD = GeneralFunctions.GetValueCustom(sView, iArrayNgayQD[1] + 1, iArrayNgayQD[0] + 1, "0");
                // Only an empty date is defaulted, so a date already present in the sheet is kept.
                if (HTKKFormater.isNullString(NgayQD))
                    sView.Cells[iArrayNgayQD[1], iArrayNgayQD[0]].Text = "01/01";
                #endregion
            }
            catch (Exception ex)
            {
            }
        }  
        /// <summary>
        /// Runs on a click. The row and column are made one-based so that the test against
        /// ColumnLettersToIndex("P") needs no offset. Sheet row 38 is zero-based index 37, the same
        /// checkbox as in AutoBindData_0.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Both coordinates are made one-based, so row 38 below is the checkbox at
                // zero-based row 37 and row 43 the one at zero-based row 42.
                int iRow = winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1;
                int iCol = winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1;
                if (iRow == 38 && iCol == HTKKFile.ColumnLettersToIndex("P"))
                {
                    int iRowThueCanCu = 37;
                    int iColThueCanCu = HTKKFile.ColumnLettersToIndex("P") - 1;
                    int iColTen = HTKKFile.ColumnLettersToIndex("C") - 1;
                    bool bCheckThueCanCu = (bool)winFpSpread.Sheets[0].Cells[iRowThueCanCu, iColThueCanCu].Value;
                    if (bCheckThueCanCu)
                    {
                        winFpSpread.Sheets[0].Cells[iRowThueCanCu + 2, iColTen].Locked = false;
                        winFpSpread.Sheets[0].Cells[iRowThueCanCu, iColTen].Locked = false;
                    }
                    else
                    {
                        winFpSpread.Sheets[0].Cells[iRowThueCanCu + 2, iColTen].Locked = true;
                        winFpSpread.Sheets[0].Cells[iRowThueCanCu, iColTen].Locked = true;
                        // Locking alone would leave the old text in place; ResetValue clears both
                        // cells so no stale text stays in cells the user can no longer edit.
                        winFpSpread.Sheets[0].Cells[iRowThueCanCu + 2, iColTen].ResetValue();
                        winFpSpread.Sheets[0].Cells[iRowThueCanCu,iColTen].ResetValue();
                    }
                }
                // A separate test rather than else-if, but a click can only match one of the two
                // cells, so at most one block runs.
                if (iRow == 43 && iCol == HTKKFile.ColumnLettersToIndex("C"))
                {
                    int iRowUyQuyen = 42;
                    int iColThueCanCu = HTKKFile.ColumnLettersToIndex("C") - 1;
                    int iColTen = HTKKFile.ColumnLettersToIndex("C") - 1;
                    // Same row list as in AutoBindData_0; the two must be kept in step when a row
                    // is added or moved.
                    int[] iRows = new int[] { 44, 46, 48, 52,
                    58, 60, 62, 64, 66, 68, 70, 72 };
                    bool bCheckThueCanCu = (bool)winFpSpread.Sheets[0].Cells[iRowUyQuyen, iColThueCanCu].Value;
                    if (bCheckThueCanCu)
                    {
                        for (int row = 0; row < iRows.Length; row++)
                        {
                            winFpSpread.Sheets[0].Cells[iRows[row], iColTen].Locked = false;
                        }
                    }
                    else
                    {
                        for (int row = 0; row < iRows.Length; row++)
                        {
                            winFpSpread.Sheets[0].Cells[iRows[row], iColTen].Locked = true;
                            // Each locked cell is also cleared, so unticking the box discards
                            // everything entered in the dependent rows.
                            winFpSpread.Sheets[0].Cells[iRows[row], iColTen].ResetValue();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Always returns true: the result of validation is shown only through the cell colours and
        /// tab colour that ValidateSheet sets.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int iwarningcolor)
        {
            ValidateSheet(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
            return true;
        }
        /// <summary>
        /// Validation runs in fixed groups: cells tied to each checkbox, the always-required cells,
        /// the taxpayer code, a second code, a date and a third code. Each group either paints its
        /// cells or removes their marking, so running it again after edits clears marks that no
        /// longer apply. Any exception, for example a null checkbox value reaching ToString, is
        /// logged and skips the remaining steps, including the tab colour.
        /// </summary>
        public void ValidateSheet(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Only ever raised: a later pink never drops back to yellow, and yellow is set
                // only while nothing is pink. The final value picks the colour of the first tab at
                // the end.
                int warningLeve = 0; //0 - khong co loi - mau trang, 1 - canh bao - mau vang, 2 - loi nghiem trong - mau hong
                //Thông tin chung người nộp thuế
                List<int> Rows = new List<int> { 4, 6, 10,
                16,30,34,36,38,40,45,47,49,53,59,67,69,71,73};
                // One-based, so every use subtracts one, just as each row does.
                int icol = HTKKFile.ColumnLettersToIndex("C");

                // Index-aligned with Rows: entry i is the message shown when the cell at Rows[i]
                // is empty; for example index 7 pairs sheet row 38 with the message read from
                // E_36.
                List<string> sMsgInValid = new List<string>
                {
                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")),
                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")),
                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")),
                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18")),
                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")),
                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21")),
                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22")),

                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36")),
                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")),

                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")),
                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")),
                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26")),
                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27")),
                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28")),
                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")),
                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")),
                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31")),
                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"))
                };
                // Zero-based row 42 is sheet row 43, the same checkbox ButtonClick_0 reacts to.
                // When it is ticked, an empty cell in rows 45 to 73 is painted pink; when it is
                // unticked, any earlier marking on those cells is removed.
                if (bool.Parse(sView.Cells[42, HTKKFile.ColumnLettersToIndex("C") - 1].Value.ToString()))
                {
                    for (int i = 9; i < Rows.Count; i++)
                    {
                        if (sView.Cells[Rows[i] - 1, icol - 1].Text == "")
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, Rows[i] - 1, icol - 1, sMsgInValid[i], 0);
                            warningLeve = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, Rows[i] - 1, icol - 1, false);
                        }
                    }
                }
                else
                {
                    for (int i = 9; i < Rows.Count; i++)
                    {
                        HTKKFile.RemoveValidate(sView, Rows[i] - 1, icol - 1, false);
                    }
                }

              
                // The column-P checkbox controls sheet rows 38 and 40, which are list indexes 7
                // and 8.
                if (bool.Parse(sView.Cells[37, HTKKFile.ColumnLettersToIndex("P") - 1].Value.ToString()))
                {
                    for (int i = 7; i < 9; i++)
                    {
                        if (sView.Cells[Rows[i] - 1, icol - 1].Text == "")
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, Rows[i] - 1, icol - 1, sMsgInValid[i], 0);
                            warningLeve = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, Rows[i] - 1, icol - 1, false);
                        }
                    }
                }
                else
                {
                    for (int i = 7; i < 9; i++)
                    {
                        HTKKFile.RemoveValidate(sView, Rows[i] - 1, icol - 1, false);
                    }

                }

                // Indexes 0 to 6 are required whatever the state of either checkbox.
                for (int i = 0; i < 7; i++)
                {
                    if (sView.Cells[Rows[i] - 1, icol - 1].Text == "")
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, Rows[i] - 1, icol - 1, sMsgInValid[i], 0);
                        warningLeve = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, Rows[i] - 1, icol - 1, false);
                    }
                }

                int[] col2 = GeneralFunctions.ArrayCellId("T_2");
                int[] col3 = GeneralFunctions.ArrayCellId("C_45");
                // Read as text; the row from T_2 is used again below to clear and paint a whole
                // band of cells.
                string maSoThue = GeneralFunctions.GetValueCustom(sView, col2[1] + 1, col2[0] + 1, "0");
                #region xoa gia tri cu va gan lai gia tri moi
                // Every listed column on the taxpayer code's row is cleared first and painted
                // together, so the code shows as one marked band; column M is not in the list.
                string[] colum = { "C", "D", "E", "F", "G", "H", "I", "J", "K", "L", "N", "O", "P" };
                for (int i = 0; i < colum.Length; i++)
                {
                    HTKKFile.RemoveValidateBackGround(sView, col2[1], HTKKFile.ColumnLettersToIndex(colum[i]) - 1);
                }                
                // An empty code is left unmarked here; only a non-empty code that fails
                // CheckMaSoThueCCCD is painted.
                if (!HTKKFormater.isNullString(maSoThue))
                {
                    if (!ValidateBase.CheckMaSoThueCCCD(maSoThue))
                    {
                        for (int i = 0; i < colum.Length; i++)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView,
                                                    col2[1],
                                                    HTKKFile.ColumnLettersToIndex(colum[i]) - 1,
                                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                        }
                        warningLeve = 2;
                    }
                }
                #endregion

                // Cleared before the checkbox test, so with the box unticked this cell ends with
                // no marking.
                HTKKFile.RemoveValidate(sView, col3[1], col3[0], false);
                if (bool.Parse(sView.Cells[42, HTKKFile.ColumnLettersToIndex("C") - 1].Value.ToString()))
                {
                    string cellValue = GeneralFunctions.GetValueCustom(sView, col3[1] + 1, col3[0] + 1, "0");
                    if (HTKKFormater.isNullString(cellValue))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, col3[1], col3[0],
                                                  HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                        warningLeve = 2;
                    }
                    else
                    {
                        // Order matters: the format is checked first, then equality with the
                        // taxpayer code, and that equality gives only a yellow warning at level 1
                        // without raising level 2.
                        if (!ValidateBase.CheckMaSoThue(cellValue))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, col3[1], col3[0],
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                            warningLeve = 2;
                        }
                        else if (cellValue.Equals(maSoThue))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, col3[1], col3[0],
                                   HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29")));
                            if (warningLeve == 0)
                                warningLeve = 1;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, col3[1], col3[0], false);
                        }
                    }
                }
                // Same checkbox again: the date must be present and parse as dd/MM/yyyy, so an
                // empty date and a malformed one both get message 0403.
                if (bool.Parse(sView.Cells[42, HTKKFile.ColumnLettersToIndex("C") - 1].Value.ToString()))
                {
                    int[] arrCheckValidDate = GeneralFunctions.ArrayCellId("C_69");
                    HTKKFile.RemoveValidate(sView, arrCheckValidDate[1], arrCheckValidDate[0], false);
                    string cellValue = GeneralFunctions.GetValueCustom(sView, arrCheckValidDate[1] + 1, arrCheckValidDate[0] + 1, "0");
                    if (!HTKKFormater.isNullString(cellValue))
                    {
                        DateTime date = DateTime.Now;
                        if (!HTKKFormater.IsDateTime(cellValue, "dd/MM/yyyy", out date))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, arrCheckValidDate[1], arrCheckValidDate[0]
                                , HTKKFile.GetMessage("0403"), 0);
                            warningLeve = 2;
                        }
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, arrCheckValidDate[1], arrCheckValidDate[0]
                                , HTKKFile.GetMessage("0403"), 0);
                        warningLeve = 2;
                    }
                }
                int[] ViTriThanhPho = GeneralFunctions.ArrayCellId("C_40");

                // With the column-P checkbox ticked, C_40 must hold a code that passes
                // CheckMaSoThue; an empty value gets the E_37 message and an invalid one gets
                // E_13.
                if (bool.Parse(sView.Cells[37, HTKKFile.ColumnLettersToIndex("P") - 1].Value.ToString()))
                {
                    string cellValue = GeneralFunctions.GetValueCustom(sView, ViTriThanhPho[1] + 1, ViTriThanhPho[0] + 1, "0");
                    if (HTKKFormater.isNullString(cellValue))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ViTriThanhPho[1], ViTriThanhPho[0],
                                                  HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")), 0);
                        warningLeve = 2;
                    }
                    else
                    {
                        if (!ValidateBase.CheckMaSoThue(cellValue))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, ViTriThanhPho[1], ViTriThanhPho[0],
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                            warningLeve = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, ViTriThanhPho[1], ViTriThanhPho[0], false);
                        }
                    }
                }

                //Màu sắc báo lỗi
                if (warningLeve == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (warningLeve == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // Logged under the method name; on this path the tab colour is not updated.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// iRow and iCol are compared with the cell id plus one, so they are expected to be
        /// one-based.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                int[] col2 = GeneralFunctions.ArrayCellId("T_2");
                string maSoThue = GeneralFunctions.GetValueCustom(sView, col2[1] + 1, col2[0] + 1, "0");
                int[] col4 = GeneralFunctions.ArrayCellId("C_30");

                // Only an edit of the C_30 date cell triggers the check; an edit anywhere else
                // does nothing.
                if (iRow == col4[1] + 1 && iCol == col4[0] + 1)
                {
                    string ngayqd = GeneralFunctions.GetValueCustom(sView, col4[1] + 1, col4[0] + 1, "0");
                    if (!HTKKFormater.isNullString(ngayqd))
                    {
                        // The path is the data folder, then a subfolder named by the taxpayer code
                        // from T_2, then the sheet's data file name with .xml added.
                        string DataFilePath = HTKKConfig.DATAFILES + "\\" + maSoThue + "\\"
                                              + ToKhaiInfo.SheetInfos[0].DataFile + ".xml";

                        if (File.Exists(DataFilePath))
                        {
                            // Reads the value stored under Path p26 in the saved file; when the
                            // file does not exist, no comparison is made.
                            string ngay = HTKKFile.GetValueByAttributes(DataFilePath, "/Sections/Section/Cells/Cell[@Path='p26']");
                            if (!ngayqd.Equals(ngay))
                            {
                                // The comparison is plain string equality, so a date written
                                // differently, such as 1/1 against 01/01, also counts as changed;
                                // ShowDialog blocks until the notice is closed.
                                frmMessage f = new frmMessage("0073", "3", "1", "Thông báo");
                                f.ShowDialog();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
