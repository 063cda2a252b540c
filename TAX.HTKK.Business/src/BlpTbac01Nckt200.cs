/*
 * Handles the spreadsheet events of one declaration form. On bind it fills in default values, a
 * button opens an Excel listing template, and key presses in two number columns are filtered.
 * Edited cells are reformatted, a receipt catalogue fills columns D and J, and the data table is
 * validated. Most handlers work on sheet 0 and its first table, whose rows start at the template
 * start row and run for RowsValues.Count rows. The cell-change and edit handlers receive one-based
 * row and column numbers and subtract 1 before touching cells. GetDMBienLaiPhi must load the
 * catalogue before CellEditchange_0 can fill anything, because both catalogue fields start empty
 * and only that method replaces them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state apart from the two catalogue dictionaries, so one instance keeps its loaded
    /// catalogue across every event it handles.
    /// </summary>
    public class BlpTbac01Nckt200
    {
        /// <summary>
        /// Maps each catalogue key to all the parts of its Item value after splitting on "###".
        /// GetDMBienLaiPhi replaces it together with dicDMBienLaiPhiTmp, and CellEditchange_0 reads
        /// it.
        /// </summary>
        private Dictionary<string, string[]> dicDMBienLaiPhi = new Dictionary<string, string[]>();
        /// <summary>
        /// Maps each catalogue key to itself. Its Count is the cache test in GetDMBienLaiPhi: while
        /// it is empty, the next call reads the XML file again.
        /// </summary>
        private Dictionary<string, string> dicDMBienLaiPhiTmp = new Dictionary<string, string>();
        /// <summary>
        /// These column indices are zero-based because of the minus 1. KeyPress compares them
        /// directly against a zero-based column. CellChange_0 declares one-based locals with the
        /// same names, which hide these fields.
        /// </summary>
        private int idxCol_TuSo = HTKKFile.ColumnLettersToIndex("P") - 1;
        private int idxCol_DenSo = HTKKFile.ColumnLettersToIndex("R") - 1;

        /// <summary>
        /// Runs when the form is bound to data. It fills the period cell only when that cell is
        /// blank, so a value the user typed or loaded is kept. It writes the tax office name only
        /// when the sheet was not read from a data file.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The formula of zero-based row 25 in column AA is treated as a reference into
                // column AA. For example, a formula of "AA12" has "AA" stripped to give 12, so
                // zero-based row 11 of column AA is the target.
                string strKey_AA = sView.Cells[25, HTKKFile.ColumnLettersToIndex("AA") - 1].Formula;
                int idxColAA = HTKKFile.ColumnLettersToIndex("AA");
                int rAA = ConvertHelpers.ConvertToInt(strKey_AA.Replace("AA", ""), 0);
                if (HTKKFormater.isNullString(sView.Cells[rAA - 1, idxColAA - 1].Text))
                {
                    sView.Cells[rAA - 1, idxColAA - 1].Text = PeriodInfo.kyKKhai;
                }

                // Finds the static cell whose Path equals the pathCQT constant. If no cell
                // matches, cell is null and the write below throws, which the catch logs and
                // rethrows.
                HTKKCMCCellInfo cell = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo item)
                {
                    return item.Path.Equals(pathCQT);
                });

                if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile)
                {
                    sView.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Text = TTinChung.tenCQTNoiNop;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Only the button at zero-based row 2, column 1 does anything. Clicks on any other
        /// position pass through with no effect.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 2 && idxCol == 1)
                {
                    ShowBangKe("Bangke_01TBAC_BLP.xls"); ;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies the named template from the excel folder under INTERFACE_TEMPLATES into the
        /// user's temp folder, overwriting an earlier copy. It then opens the copy with the shell's
        /// default program, so the template itself is never opened directly.
        /// </summary>
        private void ShowBangKe(String sFileName)
        {
            try
            {
                String sFileTemp = Path.GetTempPath() + sFileName;
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, sFileTemp, true);
                System.Diagnostics.Process.Start(sFileTemp);
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this one does not rethrow. A missing template or a
                // failed launch is logged and reported to the user through message "0433" instead.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                frmMessage fMessage = new frmMessage("0433", "3", "", "Thông báo");
                fMessage.ShowDialog();
            }
        }

        /// <summary>
        /// Runs for each key typed in sheet 0. Only rows of the first table in columns P and R
        /// reach CompareKeycode. Typing anywhere else is left untouched.
        /// </summary>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                // Neu keyPressAscii khong hop le thi huy
                if (idxSheet == 0)
                {
                    // lay sheet so 1
                    SheetView sView = winFpSpread.Sheets[0];
                    // lay sheet so 1
                    HTKKCMCSheetInfo shi = ToKhaiInfo.SheetInfos[0];
                    // lay bang 1
                    HTKKCMCTableInfo table = shi.Tables[0];
                    // lay dong bat dau
                    int rBegin = table.Location.DataLocationTemplateRowStart - 1;
                    // lay dong cuoi cung
                    int rEnd = rBegin + table.RowsValues.Count - 1;
                    // For example, a template start row of 10 with 3 rows gives rBegin 9 and rEnd
                    // 11, which are zero-based. An empty table gives rEnd = rBegin - 1, so no row
                    // matches.
                    if (idxRow >= rBegin && idxRow <= rEnd)
                    {
                        // The compared values are the zero-based column fields. The one-based
                        // locals of the same name exist only inside CellChange_0.
                        if (idxCol == idxCol_TuSo || idxCol == idxCol_DenSo) // Tu/den so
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

        /// <summary>
        /// Reformats a cell after the user changes it, and only inside the first table's rows.
        /// Columns P and R go through FormatSoHD, column L through FormatKyHieuBLP, and column J is
        /// upper-cased. The cell's own text is overwritten with the result.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo shi = ToKhaiInfo.SheetInfos[0];
                // These locals are one-based column numbers that hide the zero-based fields,
                // matching iCol, which arrives one-based.
                int idxCol_TuSo = HTKKFile.ColumnLettersToIndex("P");
                int idxCol_DenSo = HTKKFile.ColumnLettersToIndex("R");
                int idxCol_KyHieu = HTKKFile.ColumnLettersToIndex("L");
                int idxCol_Loai = HTKKFile.ColumnLettersToIndex("J");

                // lay bang 1
                HTKKCMCTableInfo table = shi.Tables[0];
                int rBegin = table.Location.DataLocationTemplateRowStart - 1;
                int rEnd = rBegin + table.RowsValues.Count - 1;

                string value = "";
                // iRow is one-based, so it is shifted by 1 before being compared with the
                // zero-based table bounds. For example, with rBegin 9 and rEnd 11, iRow 10 through
                // 12 pass.
                if (iRow - 1 >= rBegin && iRow - 1 <= rEnd)
                {
                    if (iCol == idxCol_TuSo || iCol == idxCol_DenSo)
                    {
                        value = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        sView.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatSoHD(value);
                    }
                    if (iCol == idxCol_KyHieu)
                    {
                        value = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        sView.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatKyHieuBLP(value);
                    }
                    if (iCol == idxCol_Loai)
                    {
                        value = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        sView.Cells[(int)iRow - 1, (int)iCol - 1].Text = value.ToUpper();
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
        /// Has an empty body, so leaving a cell triggers no action from this class.
        /// </summary>
        public void LeaveCell_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, long iRow, long iCol, long iNewRow, long iNewCol)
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

        /// <summary>
        /// While column C is being edited, the trimmed text is looked up in the catalogue. Only
        /// entries split into exactly three parts are used.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                int ColSoBienLaiPhi = HTKKFile.ColumnLettersToIndex("C");
                int ColMauBienLaiPhi = HTKKFile.ColumnLettersToIndex("D");
                int ColTenPhi = HTKKFile.ColumnLettersToIndex("J");

                if (iCol == ColSoBienLaiPhi)
                {
                    // Text that is not (yet) a catalogue key, or a catalogue not loaded, leaves the
                    // other cells as they are. Trimming lets entries with stray spaces still match.
                    string[] dataset;

                    if (dicDMBienLaiPhi.TryGetValue(sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out dataset) && dataset.Length == 3)
                    {
                        // The catalogue key is part 1 of the split value, so column J receives the
                        // same text that matched in column C, and column D receives part 2. For
                        // example, a value of "A###B###C" entered as B sets D to "C" and J to "B".
                        sView.Cells[(int)iRow - 1, ColMauBienLaiPhi - 1].Text = dataset[2];
                        sView.Cells[(int)iRow - 1, ColTenPhi - 1].Text = dataset[1];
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
        /// Returns true whenever Validate_0 finishes without an exception. Failing cells are
        /// reported through the pink marks and the tab color, not through this return value.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                #region '[ Validate ]
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                #endregion
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks every row of every table on sheet 0. An all-blank row has its marks cleared. Any
        /// other row has each rule applied, a failing cell is marked pink with a message, and a 0
        /// or 1 flag is added to check. The final level decides the color of the second tab strip
        /// entry.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Starts from the warning level stored under key 0. TryGetValue leaves 0 when
                // there is no entry. Level 1 can only come from here, because the checks below
                // raise the level only to 2.
                int level = 0;
                levelWarning.TryGetValue(0, out level);
                // The message texts come from column E of the last sheet, one per row. For
                // example, zero-based row 19 holds the message used for a missing E-suffix check.
                string subMsg036 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string subMsg37 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string subMsg38 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string submsg42 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string submsg80 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string submsg084 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string submsg74 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string submsg61 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string subMsg085 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[33, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string submsg75 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[28, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string submsg086 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[34, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string submsg089 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[35, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                SheetView sView = winFpSpread.Sheets[0];

                // The E_21 message is attached to columns P and R of rows reported as duplicates.
                String msg = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21"));
                HTKKCMCSheetInfo shi = ToKhaiInfo.SheetInfos[0];
                List<int> check = new List<int>();
                int ColMSHD = HTKKFile.ColumnLettersToIndex("C");
                int ColRSHD = HTKKFile.ColumnLettersToIndex("D");
                int ColNam = HTKKFile.ColumnLettersToIndex("J");
                int ColSCT = HTKKFile.ColumnLettersToIndex("L");
                int ColND1 = HTKKFile.ColumnLettersToIndex("N");
                int ColND2 = HTKKFile.ColumnLettersToIndex("P");
                int ColND3 = HTKKFile.ColumnLettersToIndex("R");
                int ColND4 = HTKKFile.ColumnLettersToIndex("T");
                int ColND5 = HTKKFile.ColumnLettersToIndex("W");
                int ColND6 = HTKKFile.ColumnLettersToIndex("AA");
                int ColND7 = HTKKFile.ColumnLettersToIndex("AD");
                int ColND8 = HTKKFile.ColumnLettersToIndex("AE");

                bool bCheckTrang = true;
                int rBegin = shi.Tables[0].Location.DataLocationTemplateRowStart - 1;

                // The duplicate check starts from the first table's zero-based start row. Its
                // result is a list of row indexes kept as strings.
                string[] arrSoTrung = GeneralFunctions.checkTrung(winFpSpread, rBegin, "P", "R", "B", "D", "J", "L", "", false, 1);

                for (int iTable = 0; iTable < shi.Tables.Count; iTable++)
                {
                    HTKKCMCTableInfo table = shi.Tables[iTable];
                    HTKKCMCDataLocation locationData = table.Location;
                    int rowStart = locationData.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rowData = table.RowsValues;
                    for (int i = 0; i < rowData.Count; i++)
                    {
                        // Xóa các Validate màu vàng
                        HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColND5 - 1, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColND6 - 1, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColND7 - 1, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColND8 - 1, false);
                        //Lay du lieu tren spread
                        string ms = sView.Cells[rowStart + i - 1, ColMSHD - 1].Text;
                        string rs = sView.Cells[rowStart + i - 1, ColRSHD - 1].Text;
                        string nam = sView.Cells[rowStart + i - 1, ColNam - 1].Text;
                        string nd2 = sView.Cells[rowStart + i - 1, ColSCT - 1].Text;
                        string nd3 = sView.Cells[rowStart + i - 1, ColND1 - 1].Text;
                        string nd4 = sView.Cells[rowStart + i - 1, ColND2 - 1].Text;
                        string nd5 = sView.Cells[rowStart + i - 1, ColND3 - 1].Text;
                        string nd6 = sView.Cells[rowStart + i - 1, ColND4 - 1].Text;
                        string nd7 = sView.Cells[rowStart + i - 1, ColND5 - 1].Text;
                        string nd8 = sView.Cells[rowStart + i - 1, ColND6 - 1].Text;
                        string nd9 = sView.Cells[rowStart + i - 1, ColND7 - 1].Text;
                        string nd10 = sView.Cells[rowStart + i - 1, ColND8 - 1].Text;

                        // Column N (nd3) is not part of this blank test and is not cleared below,
                        // so a row with text only in N is still treated as blank.
                        if (HTKKFormater.isNullString(ms) && HTKKFormater.isNullString(rs) && HTKKFormater.isNullString(nam) &&
                            HTKKFormater.isNullString(nd2) && HTKKFormater.isNullString(nd4) && HTKKFormater.isNullString(nd5) &&
                            HTKKFormater.isNullString(nd6) && HTKKFormater.isNullString(nd7) && HTKKFormater.isNullString(nd8) &&
                            HTKKFormater.isNullString(nd9) && HTKKFormater.isNullString(nd10))
                        {
                            HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColMSHD - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColRSHD - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColNam - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColSCT - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColND2 - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColND3 - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColND4 - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColND5 - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColND6 - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColND7 - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColND8 - 1, false);
                        }
                        else
                        {
                            // Column J is cleared up front because several of its passing branches
                            // below neither clear the cell nor add a flag.
                            HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColNam - 1, false);
                            string ret = "";
                            bCheckTrang = false;

                            //E1
                            if (String.IsNullOrEmpty(ms))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColMSHD - 1, submsg61, 0);
                                check.Add(1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColMSHD - 1, false);
                                check.Add(0);
                            }

                            //E2
                            if (String.IsNullOrEmpty(rs))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColRSHD - 1, submsg61, 0);
                                check.Add(1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColRSHD - 1, false);
                                check.Add(0);
                            }


                            //E3
                            if (String.IsNullOrEmpty(nam))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColNam - 1, submsg61, 0);
                                check.Add(1);
                            }
                            else
                            {
                                // The return value "1" marks column J with message 37. The value
                                // "2" requires column L to end in "E": if it does, the row passes
                                // unless CheckSoLienBLPDT returns "3", and if it does not, the row
                                // fails with message 036. Any other return value runs only the "E"
                                // check.
                                ret = GeneralFunctions.CheckMauSoBLP(nam, "0", ms);
                                if (ret == "1")
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColNam - 1, subMsg37, 0);
                                    check.Add(1);
                                }
                                else if (ret == "2")
                                {
                                    if (nd2.Length > 0)
                                    {
                                        if (nd2.Substring(nd2.Length - 1).Equals("E"))
                                        {
                                            if ((GeneralFunctions.CheckSoLienBLPDT(nam, ms, nd2)).Equals("3"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColNam - 1, submsg089, 0);
                                                check.Add(1);
                                            }
                                        }
                                        else
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColNam - 1, subMsg036, 0);
                                            check.Add(1);
                                        }
                                    }
                                }
                                else
                                {
                                    if (nd2.Length > 0)
                                    {
                                        if (nd2.Substring(nd2.Length - 1).Equals("E"))
                                        {
                                            if ((GeneralFunctions.CheckSoLienBLPDT(nam, ms, nd2)).Equals("3"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColNam - 1, submsg089, 0);
                                                check.Add(1);
                                            }
                                        }
                                    }
                                }
                            }

                            //E4
                            if (String.IsNullOrEmpty(nd2))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColSCT - 1, submsg61, 0);
                                check.Add(1);
                            }
                            else
                            {
                                // The third argument is true when the declaration period is on or
                                // after 1 January 2017. ParseExact throws if kyKKhai is not in
                                // dd/MM/yyyy form, and the catch then logs and rethrows the
                                // exception.
                                ret = GeneralFunctions.CheckSoBLP(nd2, ms, (DateTime.ParseExact(PeriodInfo.kyKKhai, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) >= new DateTime(2017, 1, 1)));
                                if (ret == "1" || ret == "2")
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColSCT - 1, subMsg38, 0);
                                    check.Add(1);
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColSCT - 1, false);
                                    check.Add(0);
                                }
                            }

                            // Columns P and R are cleared before their checks because none of the
                            // passing cases below clears them or adds a flag.
                            HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColND2 - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColND3 - 1, false);
                            if (HTKKFormater.isNullString(nd4))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColND2 - 1, submsg61, 0);
                                check.Add(1);
                            }


                            if (HTKKFormater.isNullString(nd5))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColND3 - 1, submsg61, 0);
                                check.Add(1);
                            }

                            // Both values convert with a default of 0. For example, P = 50 and R =
                            // 20 marks both cells. P = 5 with R blank also marks both cells, in
                            // addition to the blank-R mark.
                            if (ConvertHelpers.ConvertToInt(nd4, 0) > ConvertHelpers.ConvertToInt(nd5, 0))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColND2 - 1, submsg42, 0);
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColND3 - 1, submsg42, 0);
                                check.Add(1);
                            }

                            // A value that converts to 0 gets the E_38 message and sets the level
                            // to 2 directly, without adding a flag. The default of -1 keeps blank
                            // or non-numeric text from triggering this check.
                            if (ConvertHelpers.ToIntOrDefault(nd4, -1) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColND2 - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                level = 2;
                            }
                            if (ConvertHelpers.ToIntOrDefault(nd5, -1) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColND3 - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38")), 0);
                                level = 2;
                            }

                            //E7
                            if (HTKKFormater.isNullString(nd6))
                            {
                                // The blank date is marked but no flag is added, so this mark
                                // alone does not change the level.
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColND4 - 1, submsg61, 0);
                            }
                            else
                            {
                                DateTime day = ConvertHelpers.ConvertToDateTime(nd6, "dd/MM/yyyy");
                                DateTime kyKKhai = ConvertHelpers.ConvertToDateTime(PeriodInfo.kyKKhai, "dd/MM/yyyy");
                                // A date before the period start fails when column L has 6 or 8
                                // characters, each length with its own message. With 6 characters,
                                // a date fewer than 5 days after the period start also fails. For
                                // example, with a period of 01/03, a date of 03/03 gives 2 days
                                // and fails, while 06/03 gives 5 days and passes. Any other length
                                // of L never fails here.
                                if (DateTime.Compare(day, kyKKhai) < 0 && nd2.Length == 6) //truoc ky tinh thue
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColND4 - 1, submsg80, 0);
                                    check.Add(1);
                                }
                                else if (DateTime.Compare(day, kyKKhai) < 0 && nd2.Length == 8) //truoc ky tinh thue
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColND4 - 1, submsg084, 0);
                                    check.Add(1);
                                }
                                else if (((day - kyKKhai).TotalDays < 5) && nd2.Length == 6)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColND4 - 1, submsg80, 0);
                                    check.Add(1);
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColND4 - 1, false);
                                    check.Add(0);
                                }
                            }

                            //E8
                            if (!string.IsNullOrEmpty(nd2))
                            {
                                // When column L ends in "P", columns W, AA, AD and AE become
                                // required. Otherwise only AE is checked, and only if it has a
                                // value.
                                if ("P".Equals(nd2.Trim().Substring(nd2.Trim().Length - 1, 1)))
                                {
                                    if (HTKKFormater.isNullString(nd7))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColND5 - 1, submsg75, 0);
                                        check.Add(1);
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColND5 - 1, false);
                                        check.Add(0);
                                    }

                                    if (HTKKFormater.isNullString(nd8))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColND6 - 1, submsg75, 0);
                                        check.Add(1);
                                    }
                                    else
                                    {
                                        DateTime TNgay = ConvertHelpers.ConvertToDateTime(nd8, "dd/MM/yyyy");
                                        DateTime kyKKhai = ConvertHelpers.ConvertToDateTime(PeriodInfo.kyKKhai, "dd/MM/yyyy");
                                        // The date in column AA fails when it falls after the
                                        // period start, because then kyKKhai minus the date is
                                        // negative. A date equal to the period start passes.
                                        if ((kyKKhai - TNgay).TotalDays < 0)//neu nho hon
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColND6 - 1, submsg74, 0);
                                            check.Add(1);
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColND6 - 1, false);
                                            check.Add(0);
                                        }
                                    }


                                    if (String.IsNullOrEmpty(nd9))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColND7 - 1, submsg75, 0);
                                        check.Add(1);
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColND7 - 1, false);
                                        check.Add(0);
                                    }


                                    if (String.IsNullOrEmpty(nd10))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColND8 - 1, submsg75, 0);
                                        check.Add(1);
                                    }
                                    else
                                    {
                                        // Column AE must pass the tax code check of ValidateBase.
                                        // Otherwise it is marked with message 085.
                                        if (!ValidateBase.CheckMaSoThue(nd10))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColND8 - 1, subMsg085, 0);
                                            check.Add(1);
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColND8 - 1, false);
                                            check.Add(0);
                                        }
                                    }
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(nd10))
                                    {
                                        if (!ValidateBase.CheckMaSoThue(nd10))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i - 1, ColND8 - 1, subMsg085, 0);
                                            check.Add(1);
                                        }
                                        else
                                        {
                                            HTKKFile.RemoveValidate(sView, rowStart + i - 1, ColND8 - 1, false);
                                            check.Add(0);
                                        }
                                    }
                                }
                            }

                            //E10
                            if (arrSoTrung.Length > 1)
                            {
                                for (int k = 0; k < arrSoTrung.Length; k++)
                                {
                                    if (rBegin + i == Convert.ToInt32(arrSoTrung[k]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rBegin + i, ColND2 - 1, msg, 0);
                                        HTKKFile.SetNodeBackGroundPink(sView, rBegin + i, ColND3 - 1, msg, 0);
                                        check.Add(1);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Any single failing flag raises the level to 2. The order of the flags does not
                // matter.
                for (int idx = 0; idx < check.Count; idx++)
                {
                    if (check[idx] == 1)
                    {
                        level = 2;
                        break;
                    }
                }

                // Pink means level 2, yellow means level 1 and white means level 0. The color is
                // set on tab strip entry 1, not on the sheet that was validated.
                if (level == 2)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the key-to-key catalogue and loads both catalogue fields from the XML file at
        /// pathFile. After a load that found at least one item, later calls return the stored
        /// dictionary without reading the file, whatever pathFile is. PeriodInfo is not used.
        /// </summary>
        public Dictionary<string, string> GetDMBienLaiPhi(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                if (dicDMBienLaiPhiTmp.Count > 0) return dicDMBienLaiPhiTmp;
                Dictionary<string, string[]> _dicDMBienLaiPhi = new Dictionary<string, string[]>();
                Dictionary<string, string> _dicDMBienLaiPhiTmp = new Dictionary<string, string>();

                System.Xml.XmlDocument XmlDoc = new System.Xml.XmlDocument();
                // With no resolver set, external references in the file are not resolved while it
                // loads.
                XmlDoc.XmlResolver = null;
                XmlDoc.Load(pathFile);

                System.Xml.XmlNodeList nodeItems = XmlDoc.GetElementsByTagName("Item");
                foreach (System.Xml.XmlNode node in nodeItems)
                {
                    // Each Item element needs a Value attribute split on "###" into at least two
                    // parts. A missing attribute or a single part throws, and the catch returns
                    // null.
                    string attributes_value = node.Attributes["Value"].Value;
                    string[] items_value = System.Text.RegularExpressions.Regex.Split(attributes_value, "###");

                    string value1 = items_value[1];
                    string value2 = items_value[1];
                    // When a key appears more than once, the first Item with that key is kept in
                    // both dictionaries.
                    if (!_dicDMBienLaiPhiTmp.ContainsKey(value1))
                        _dicDMBienLaiPhiTmp.Add(value1, value2);

                    if (!_dicDMBienLaiPhi.ContainsKey(value1))
                        _dicDMBienLaiPhi.Add(value1, items_value);

                }
                // Both fields are replaced only after the whole file has been read, so a failed
                // load leaves the earlier catalogue in place.
                dicDMBienLaiPhi = _dicDMBienLaiPhi;
                dicDMBienLaiPhiTmp = _dicDMBienLaiPhiTmp;
                return _dicDMBienLaiPhiTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Runs after an XML import. For each row of the first table, a column J text longer than 5
        /// characters has its first 5 characters copied into column C, so for example "ABCDE123"
        /// puts "ABCDE" in C. Shorter texts leave C unchanged. In this method ColSCT means column
        /// J, not column L as in Validate_0.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo shi = ToKhaiInfo.SheetInfos[0];
                // lay bang 1
                HTKKCMCTableInfo table = shi.Tables[0];
                int rBegin = table.Location.DataLocationTemplateRowStart - 1;
                string subStr = "";

                int idx_SoSCT = HTKKFile.ColumnLettersToIndex("C");
                int ColSCT = HTKKFile.ColumnLettersToIndex("J");

                for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
                {
                    subStr = sView.Cells[rBegin + iRow, ColSCT - 1].Text;
                    if (subStr.Length > 5)
                    {
                        sView.Cells[rBegin + iRow, idx_SoSCT - 1].Text = subStr.Substring(0, 5);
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
        /// AutoBindData_0 compares this path with each static cell's Path to find the cell that
        /// receives the tax office name.
        /// </summary>
        const string pathCQT = @"HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/tenCQTTNhanTBao";
    }
}
