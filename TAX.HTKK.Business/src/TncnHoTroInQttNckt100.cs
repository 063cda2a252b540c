/*
 * Drives a spreadsheet form that lists one row per entry read from a saved appendix XML file and
 * lets the user select and reorder those rows. PreBindData fills the first table from that file
 * when the sheet was not read from a data file, deriving a deduction from the declaration period.
 * AutoBindData_0 then turns three header cells into buttons, and ButtonClick_0 reacts to them
 * either by setting the select column through a dialog or by reordering rows in place by the name
 * column or the numeric AH column. isValidDuLieuTK reports whether any row is selected, and
 * SetFPSpreadExp writes the year into the export sheets. The two sort buttons share one direction
 * flag, and the static lstValue collects clicked-cell values across every instance.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class TncnHoTroInQttNckt100
    {
        /// <summary>
        /// Static, so every instance and every form share it; keys are "row_col" of the clicked
        /// cell, e.g. "17_2", and the value is that cell's value as a bool, overwritten on each
        /// click.
        /// </summary>
        public static Dictionary<string,bool> lstValue  = new Dictionary<string, bool>();
        /// <summary>
        /// Each access calls ArrayCellId again; callers use element [1] as the row index and [0] as
        /// the column index.
        /// </summary>
        private int[] CellID_CheckChon { get { return GeneralFunctions.ArrayCellId("C_18"); } }
        private int[] CellID_SapXepHoTen { get { return GeneralFunctions.ArrayCellId("D_18"); } }
        private int[] CellID_SapXepQuyetToan { get { return GeneralFunctions.ArrayCellId("AH_18"); } }

        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo)
        {
            // Reuses the header cell's current text as the button caption, so the template wording
            // is kept on the button.
            ButtonCellType cellBtn = new ButtonCellType();
            cellBtn.TwoState = true;
            cellBtn.Text = sView.Cells[CellID_SapXepHoTen[1], CellID_SapXepHoTen[0]].Text;
            // Config picture button
            cellBtn.Picture = Image.FromFile(@"..\Pictures\sort2.bmp");
            cellBtn.WordWrap = true;
            cellBtn.ButtonColor = Color.FromArgb(240, 240, 240);
            sView.Cells[CellID_SapXepHoTen[1], CellID_SapXepHoTen[0]].CellType = cellBtn;
            cellBtn = new ButtonCellType();
            // Unlike the name button, this one is not two-state.
            cellBtn.TwoState = false;
            cellBtn.Text = sView.Cells[CellID_SapXepQuyetToan[1], CellID_SapXepQuyetToan[0]].Text;
            // Config picture button
            cellBtn.Picture = Image.FromFile(@"..\Pictures\sort2.bmp");
            cellBtn.WordWrap = true;
            cellBtn.ButtonColor = Color.FromArgb(240, 240, 240);
            sView.Cells[CellID_SapXepQuyetToan[1], CellID_SapXepQuyetToan[0]].CellType = cellBtn;
            cellBtn = new ButtonCellType();
            cellBtn.TwoState = false;
            cellBtn.Text = sView.Cells[CellID_CheckChon[1], CellID_CheckChon[0]].Text;
            // Config picture button
            cellBtn.Picture = Image.FromFile(@"..\Pictures\Check.bmp");
            cellBtn.WordWrap = true;
            cellBtn.ButtonColor = Color.FromArgb(240, 240, 240);
            sView.Cells[CellID_CheckChon[1], CellID_CheckChon[0]].CellType = cellBtn;
        }

        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Any exception is logged and rethrown to the caller.
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfos = ToKhaiInfo.SheetInfos[0];
                // Reads the clicked cell's current value, converted to bool, before any branch
                // runs.
                bool chonChiTieu = ConvertHelpers.ConvertToBool( winFpSpread.Sheets[0].Cells[idxRow, idxCol].Value);
                var key = string.Format("{0}_{1}", idxRow, idxCol);
                if (lstValue.ContainsKey(key))
                    lstValue[key] = chonChiTieu;
                else
                    lstValue.Add(key, chonChiTieu);
                int rowStart = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart;
                // Select button: opens the dialog modally and only reads its choices after it
                // closes.
                if (idxRow == CellID_CheckChon[1] && idxCol == CellID_CheckChon[0])
                {
                    var frm = new frmThongTinIn();
                    frm.ShowDialog();
                    var options = frm.GetOptions();
                    var start = frm.GetStart();
                    var end = frm.GetEnd();
                    foreach (HTKKCMCTableInfo tableInfo in sheetInfos.Tables)
                    {
                        var location = tableInfo.Location;
                        // DataLocationTemplateRowStart is treated as 1-based, hence the "- 1" on
                        // every row index below.
                        var idxRowStart = location.DataLocationTemplateRowStart;
                        var rowValues = tableInfo.RowsValues;
                        for (int i = 0; i < rowValues.Count; i++)
                        {
                            // Option 1 selects every row, 2 clears every row, 3 selects a 1-based
                            // range; any other value leaves the cells untouched. The column
                            // written is idxCol, which here equals the select column.
                            if (options == 1)
                                sView.Cells[idxRowStart + i-1, idxCol].Value = "True";
                            else if (options == 2)
                                sView.Cells[idxRowStart + i-1, idxCol].Value = "False";
                            else if (options == 3)
                            {
                                // Example: start "2", end "3" with 5 rows sets rows 2 and 3 to
                                // "True" and the rest to "False"; end "6" with 5 rows, or start
                                // "0", fails the bounds test and every row becomes "False".
                                if ((i+1 >= ConvertHelpers.ConvertToInt(start, 0))
                                    && (i + 1 <= ConvertHelpers.ConvertToInt(end, 0))
                                    && ConvertHelpers.ConvertToInt(start, 0) > 0
                                    && ConvertHelpers.ConvertToInt(end, 0) <= rowValues.Count)
                                    sView.Cells[idxRowStart + i - 1, idxCol].Value = "True";
                                else
                                {
                                    sView.Cells[idxRowStart + i - 1, idxCol].Value = "False";
                                }
                            }

                        }
                    }
                }
                // Sap xep TEN theo thu tu tang dan hoac giam dan
                if (idxRow == CellID_SapXepHoTen[1] && idxCol == CellID_SapXepHoTen[0])
                {
                    foreach (HTKKCMCTableInfo tableInfo in sheetInfos.Tables)
                    {
                        var location = tableInfo.Location;
                        var idxRowStart = location.DataLocationTemplateRowStart;
                        var rowValues = tableInfo.RowsValues;
                        // Exchange sort: each row i is compared with every later row j and the two
                        // rows are swapped whenever they are out of order, giving O(n²)
                        // comparisons.
                        for (int i = 0; i < rowValues.Count; i++)
                        {
                            for (int j = i + 1; j < rowValues.Count; j++)
                            {
                                // When isGiamDan is true a swap happens if row i's name sorts
                                // before row j's, which yields descending order; the else branch
                                // yields ascending order.
                                if(this.isGiamDan)
                                {
                                    // string.Compare with no culture argument uses the current
                                    // culture's ordering.
                                    if (string.Compare(sView.Cells[idxRowStart + i - 1, CellID_SapXepHoTen[0]].Text, sView.Cells[idxRowStart + j - 1, CellID_SapXepHoTen[0]].Text) < 0)
                                    {
                                        // Copy SPREAD DATA
                                        foreach (HTKKCMCCell cell in tableInfo.RowsInfo.Cells)
                                        {
                                            // Template column indexes are 1-based, so ColIndex - 1
                                            // gives the sheet column.
                                            HTKKCMCCellBasicInfo cellbasicInfo = cell.CellTemplate;
                                            // When row j's cell has no formula and is not locked,
                                            // both cells' formulas are set to "" before swapping,
                                            // so the swapped text is not replaced by a formula
                                            // result.
                                            if (HTKKFormater.isNullString(sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Formula) && !sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Locked)
                                            {
                                                sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Formula = "";
                                                sView.Cells[idxRowStart + i - 1, cellbasicInfo.ColIndex - 1].Formula = "";
                                            }
                                            // Swaps the displayed Text of every template column,
                                            // so the whole row moves, not just the name.
                                            string temp = sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Text;
                                            sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Text = sView.Cells[idxRowStart + i - 1, cellbasicInfo.ColIndex - 1].Text;
                                            sView.Cells[idxRowStart + i - 1, cellbasicInfo.ColIndex - 1].Text = temp;
                                        }
                                    }
                                }
                                else
                                {
                                    if (string.Compare(sView.Cells[idxRowStart + i - 1, CellID_SapXepHoTen[0]].Text, sView.Cells[idxRowStart + j - 1, CellID_SapXepHoTen[0]].Text) > 0)
                                    {
                                        // Copy SPREAD DATA
                                        foreach (HTKKCMCCell cell in tableInfo.RowsInfo.Cells)
                                        {
                                            HTKKCMCCellBasicInfo cellbasicInfo = cell.CellTemplate;
                                            if (HTKKFormater.isNullString(sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Formula) && !sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Locked)
                                            {
                                                sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Formula = "";
                                                sView.Cells[idxRowStart + i - 1, cellbasicInfo.ColIndex - 1].Formula = "";
                                            }
                                            string temp = sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Text;
                                            sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Text = sView.Cells[idxRowStart + i - 1, cellbasicInfo.ColIndex - 1].Text;
                                            sView.Cells[idxRowStart + i - 1, cellbasicInfo.ColIndex - 1].Text = temp;
                                        }
                                    }
                                }

                            }
                        }
                    }
                    // Flipping the flag makes the next click on either sort button sort the
                    // opposite way, since both buttons share it.
                    isGiamDan = !isGiamDan;
                }
                // Sap xep Qtt theo thu tu tang dan hoac giam dan
                if (idxRow == CellID_SapXepQuyetToan[1] && idxCol == CellID_SapXepQuyetToan[0])
                {
                    foreach (HTKKCMCTableInfo tableInfo in sheetInfos.Tables)
                    {
                        var location = tableInfo.Location;
                        var idxRowStart = location.DataLocationTemplateRowStart;
                        var rowValues = tableInfo.RowsValues;
                        for (int i = 0; i < rowValues.Count; i++)
                        {
                            for (int j = i+1; j < rowValues.Count; j++)
                            {
                                if (this.isGiamDan)
                                {
                                    // Compares the cell values as numbers, so "20" comes
                                    // before "100".
                                    if (ConvertHelpers.ConvertToDouble(sView.Cells[idxRowStart + i - 1, CellID_SapXepQuyetToan[0]].Value).CompareTo(ConvertHelpers.ConvertToDouble(sView.Cells[idxRowStart + j - 1, CellID_SapXepQuyetToan[0]].Value)) < 0)
                                    {
                                        // Copy SPREAD DATA
                                        foreach (HTKKCMCCell cell in tableInfo.RowsInfo.Cells)
                                        {
                                            HTKKCMCCellBasicInfo cellbasicInfo = cell.CellTemplate;
                                            if (HTKKFormater.isNullString(sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Formula) && !sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Locked)
                                            {
                                                sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Formula = "";
                                                sView.Cells[idxRowStart + i - 1, cellbasicInfo.ColIndex - 1].Formula = "";
                                            }
                                            // This sort swaps Value rather than Text, so cells
                                            // keep their underlying values instead of their
                                            // formatted strings.
                                            var temp = sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Value;
                                            sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Value = sView.Cells[idxRowStart + i - 1, cellbasicInfo.ColIndex - 1].Value;
                                            sView.Cells[idxRowStart + i - 1, cellbasicInfo.ColIndex - 1].Value = temp;
                                        }
                                    }
                                }
                                else
                                {
                                    // Ascending branch: swaps when row i's number is greater than
                                    // row j's; non-numeric cells compare by whatever
                                    // ConvertToDouble returns for them.
                                    if (ConvertHelpers.ConvertToDouble(sView.Cells[idxRowStart + i - 1, CellID_SapXepQuyetToan[0]].Value).CompareTo(ConvertHelpers.ConvertToDouble(sView.Cells[idxRowStart + j - 1, CellID_SapXepQuyetToan[0]].Value)) > 0)
                                    {
                                        // Copy SPREAD DATA
                                        foreach (HTKKCMCCell cell in tableInfo.RowsInfo.Cells)
                                        {
                                            HTKKCMCCellBasicInfo cellbasicInfo = cell.CellTemplate;
                                            if (HTKKFormater.isNullString(sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Formula) && !sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Locked)
                                            {
                                                sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Formula = "";
                                                sView.Cells[idxRowStart + i - 1, cellbasicInfo.ColIndex - 1].Formula = "";
                                            }
                                            var temp = sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Value;
                                            sView.Cells[idxRowStart + j - 1, cellbasicInfo.ColIndex - 1].Value = sView.Cells[idxRowStart + i - 1, cellbasicInfo.ColIndex - 1].Value;
                                            sView.Cells[idxRowStart + i - 1, cellbasicInfo.ColIndex - 1].Value = temp;
                                        }
                                    }
                                }

                            }
                        }
                    }
                    // Same shared flag as the name sort, so alternating between the two buttons
                    // alternates the direction too.
                    isGiamDan = !isGiamDan;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Starts true, so the first sort click on either button sorts descending.
        /// </summary>
        private bool isGiamDan = true;
        public void SetFPSpreadExp(FpSpread winFpExp, List<HTKKCMCSheetInfo> sheetInfos, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKHeaderInfo HTKKHeaderInfo)
        {
            try
            {
                // Skips the last two sheets; with fewer than three sheets the loop does not run at
                // all.
                for (int i = 0; i < winFpExp.Sheets.Count - 2; i++)
                {
                    // Row 12 is 0-based, the 13th sheet row; the formula is cleared first so the
                    // year text is not overwritten by a calculated value.
                    winFpExp.Sheets[i].Cells[12, HTKKFile.ColumnLettersToIndex("T") - 1].Formula = "";
                    winFpExp.Sheets[i].Cells[12, HTKKFile.ColumnLettersToIndex("T") - 1].Text = PeriodInfo.Nam;
                }
                // Leaves the export control showing its first sheet.
                winFpExp.ActiveSheetIndex = 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Counts months inclusively across years; e.g. 07/2019 to 06/2020 gives
                // (2020-2019)*12 + 6 - 7 + 1 = 12.
                int soThang = (ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Year - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Year) * 12 + ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Month - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Month + 1;
                double giamTruCanhan = 9000000;
                // Per-month deduction is 9,000,000 unless the period starts after 2019, in which
                // case it is 11,000,000.
                if (ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Year > 2019)
                {
                    giamTruCanhan = 11000000;
                }
                double giamTru = 0;
                // When the period lies wholly before 2020 or wholly from 2020, every month uses
                // the single rate chosen above.
                if (ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Year < 2020 || ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Year >= 2020)
                {
                    giamTru = soThang * giamTruCanhan;
                }
                else
                {
                    // A period spanning the year change is split: months from the 2019 start month
                    // through December use 9,000,000 and the rest use 11,000,000. If the start
                    // year is earlier than 2019, soThang2019 stays 0 and every month is counted at
                    // 11,000,000.
                    int soThang2019 = 0;
                    if (ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Year == 2019)
                    {
                        soThang2019 = 12 - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Month + 1;
                    }
                    // Example: 07/2019 to 06/2020 gives soThang2019 = 6 and soThang2020 = 6, so
                    // giamTru = 54,000,000 + 66,000,000 = 120,000,000.
                    int soThang2020 = soThang - soThang2019;
                    // quý kê khai qua thang 2020
                    giamTru = soThang2019 * 9000000 + soThang2020 * 11000000;
                }

                // Rows are built from the appendix file only when the sheet was not loaded from a
                // saved data file; otherwise the table is left as loaded.
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile == false)
                {
                    // lay chi tiêu ho trợ TT21
                    var dataTT21Bk = this.getPl05_1Bk(PeriodInfo, ToKhaiInfo, HeaderInfo);
                    // With no source rows the method returns before clearing the table, so any
                    // existing rows stay.
                    if (dataTT21Bk == null || dataTT21Bk.Count == 0)
                    {
                        return;
                    }
                    // The order of the Add calls below must match the template's column order,
                    // because each RowValue is positional.
                    ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Clear();
                    var table = ToKhaiInfo.SheetInfos[0].Tables[0];
                    for (int i = 0; i < dataTT21Bk.Count; i++)
                    {
                        HTKKCMCRowValue rowValue = new HTKKCMCRowValue();
                        // Every new row starts unselected.
                        rowValue.RowValue.Add("False"); // C22
                        rowValue.RowValue.Add(dataTT21Bk[i]["D_22"]);
                        rowValue.RowValue.Add(dataTT21Bk[i]["E_22"]);
                        rowValue.RowValue.Add(dataTT21Bk[i]["F_22"]);
                        rowValue.RowValue.Add(dataTT21Bk[i]["H_22"]);
                        rowValue.RowValue.Add(dataTT21Bk[i]["I_22"]);
                        rowValue.RowValue.Add(dataTT21Bk[i]["J_22"]);
                        rowValue.RowValue.Add(dataTT21Bk[i]["K_22"]);
                        // The computed deduction is written into the column marked L_22, replacing
                        // the source value there.
                        rowValue.RowValue.Add(ConvertHelpers.ConvertToString(giamTru)); // L_22
                        // Source L_22 minus the deduction, floored at zero; e.g. 150,000,000 -
                        // 108,000,000 = 42,000,000, while 100,000,000 gives 0.
                        var tong_cn = ConvertHelpers.ConvertToDouble(dataTT21Bk[i]["L_22"]) - giamTru;
                        if (tong_cn < 0) tong_cn = 0;
                        rowValue.RowValue.Add(ConvertHelpers.ConvertToString(tong_cn)); //M 22
                        rowValue.RowValue.Add(dataTT21Bk[i]["M_22"]);
                        rowValue.RowValue.Add(dataTT21Bk[i]["N_22"]);
                        rowValue.RowValue.Add(dataTT21Bk[i]["O_22"]);
                        rowValue.RowValue.Add(dataTT21Bk[i]["P_22"]);
                        // Sums source columns R_22 and T_22 into one value.
                        double sotienthunhapmienthue = ConvertHelpers.ConvertToDouble(dataTT21Bk[i]["R_22"]) + ConvertHelpers.ConvertToDouble(dataTT21Bk[i]["T_22"]);
                        rowValue.RowValue.Add(ConvertHelpers.ConvertToString(sotienthunhapmienthue));   // R 22
                        rowValue.RowValue.Add(dataTT21Bk[i]["Q_22"]);
                        rowValue.RowValue.Add(dataTT21Bk[i]["R_22"]);
                        rowValue.RowValue.Add(dataTT21Bk[i]["V_22"]);
                        rowValue.RowValue.Add(dataTT21Bk[i]["U_22"]);
                        // Compares the raw string with "0", so only exactly "0" yields "Không";
                        // anything else, including "0.0" or an empty string, yields "Có".
                        rowValue.RowValue.Add(dataTT21Bk[i]["V_22"] == "0" ? "Không" : "Có");
                        // The untouched source L_22 is kept in the last column.
                        rowValue.RowValue.Add(ConvertHelpers.ConvertToString(dataTT21Bk[i]["L_22"]));
                        table.RowsValues.Add(rowValue);
                    }
                    // Passes the table's data start row and TableLength + row count - 1 to the
                    // sheet info after all rows are added.
                    ToKhaiInfo.SheetInfos[0].IncrementStaticCell(table.Location.DataLocationTemplateRowStart, table.TableLength + table.RowsValues.Count - 1);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns one dictionary per data row of the saved appendix file, keyed by the twenty cell
        /// IDs listed below.
        /// </summary>
        private List<Dictionary<string, string>> getPl05_1Bk(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo)
        {
            try
            {
                // The file name joins the year with the from and to months stripped of "/"; e.g.
                // "01/2019" becomes "012019". The file is looked up in the taxpayer's folder under
                // DATAFILES.
                string path_PL05 = GeneralFunctions.GetXMLFileName(HTKKConfig.DATAFILES + "\\" + headerInfo.mst, string.Format("05_1_QTT_TNCN_{0}_{1}_{2}", periodInfo.Nam, periodInfo.TuThang.Replace("/", ""), periodInfo.DenThang.Replace("/", "")), "242", "xml");
                int idxcheckCanCu = toKhaiInfo.DataFileNameSaveExtend.Split('_').Length - 1;
                bool TN = toKhaiInfo.DataFileNameSaveExtend.Split('_')[idxcheckCanCu] == "00";
                List<string> lsCellValue = new List<string>() { "C_22", "D_22", "E_22", "F_22", "G_22", "H_22", "I_22", "J_22", "K_22", "L_22", "M_22", "N_22", "O_22", "P_22","Q_22", "R_22", "S_22", "T_22","U_22", "V_22" };
                return GeneralFunctions.GetRowDataValueInXml(path_PL05, lsCellValue);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
    , HTKKHeaderInfo HeaderInfo, int iwarningcolor, out object outPut)
        {
            // Defaults to false, so an empty table reports no selection.
            outPut = false;
            try
            {
                var toKhai = ToKhaiInfo.SheetInfos[0];
                var sTable = toKhai.Tables[0];
                // Stops at the first row whose first value, the select column, converts to true.
                for (int i = 0; i < sTable.RowsValues.Count; i++)
                {
                    var rowV = sTable.RowsValues[i].RowValue.ToArray();
                    if (ConvertHelpers.ConvertToBool(rowV[0]))
                    {
                        outPut = true;
                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                // On any error the result is reset to false and the exception is logged, not
                // rethrown.
                outPut = false;
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
