/*
 * Drives a three-sheet FarPoint Spread form. PreBindData and AutoBindData_0 set locks, hidden rows
 * and default values when the form is bound. The CellEditchange_ handlers react to an edit on
 * sheet 0, 1 or 2 by copying entries from lookup dictionaries into neighbouring columns and by
 * locking or unlocking cells. These methods share the dictionaries and the fiscalYear and
 * periodType fields held on the partial class. Rows and columns from the grid,
 * ColumnLettersToIndex and DataLocationTemplateRowStart are one-based, so each cell access
 * subtracts one. Every method catches any exception and logs it under its own name, and cell
 * changes made before the failure stay in place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.XPath;
using FarPoint.Win.Spread;
using FarPoint;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities;
using System.Reflection;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TAX.HTKK.Business
{
    public partial class BusinessSheetValidator
    {
        /// <summary>
        /// Each idxCol_ property turns a column letter into the zero-based index the Cells indexer
        /// expects by taking one off the one-based result, so W, the 23rd letter, gives 22.
        /// </summary>
        private int idxCol_W
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("W") - 1;
            }
        }

        private int idxCol_P
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("P") - 1;
            }
        }

        private int idxCol_U
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("U") - 1;
            }
        }

        private int idxCol_M
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("M") - 1;
            }
        }

        private int idxCol_Q
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("Q") - 1;
            }
        }

        private int idxCol_C
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("C") - 1;
            }
        }

        /// <summary>
        /// Sets fiscalYear and periodType from the period. Only when the third sheet's info exists
        /// does it go on: it opens editing on the eight col30b to col33d cells and on column W of
        /// each data row of sheet 0, then locks the two total cells. Each small col array is read
        /// as the column at index 0 and the row at index 1.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                this.fiscalYear = PeriodInfo.Nam;
                this.periodType = PeriodInfo.KieuKy;
                HTKKCMCSheetInfo thirdSheetInfo = ToKhaiInfo.SheetInfos[2];
                if (thirdSheetInfo != null)
                {
                    SheetView sheet = winFpSpread.Sheets[0];

                    HTKKCMCSheetInfo generalSheetInfo = ToKhaiInfo.SheetInfos[0];
                    sheet.Cells[col30b[1], col30b[0]].Locked = false;
                    sheet.Cells[col31b[1], col31b[0]].Locked = false;
                    sheet.Cells[col32b[1], col32b[0]].Locked = false;
                    sheet.Cells[col33b[1], col33b[0]].Locked = false;

                    sheet.Cells[col30d[1], col30d[0]].Locked = false;
                    sheet.Cells[col31d[1], col31d[0]].Locked = false;
                    sheet.Cells[col32d[1], col32d[0]].Locked = false;
                    sheet.Cells[col33d[1], col33d[0]].Locked = false;
                    // Starting at 1 and stopping before Count - 1 skips the first and last tables
                    // of sheet 0, so a sheet with 6 tables visits tables 1 to 4.
                    // DataLocationTemplateRowStart is one-based, so firstDataRow is the zero-based
                    // index of the table's first data row, and each of its RowsValues rows gets
                    // column W unlocked.
                    for (int i = 1; i < generalSheetInfo.Tables.Count - 1; i++)
                    {
                        HTKKCMCTableInfo table = generalSheetInfo.Tables[i];
                        int firstDataRow = table.Location.DataLocationTemplateRowStart - 1;
                        for (int j = 0; j < table.RowsValues.Count; j++)
                        {
                            sheet.Cells[firstDataRow + j, idxCol_W].Locked = false;
                        }
                    }
                    var pathTAIN = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueTaiNguyen/tongCong";
                    // Both total cells are found by their XML parent path and a PreType of
                    // "number". List.Find returns null when no cell matches, and a null result
                    // makes the Locked lines below throw; the exception is logged and any lock not
                    // yet applied is skipped.
                    HTKKCMCCellInfo resourceTaxTotalCell = generalSheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.CellTemplate.XmlParentPath.Equals(pathTAIN) && cell.CellTemplate.PreType == "number");
                    var pathBVMT = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueBVMT/tongCong";
                    HTKKCMCCellInfo envTaxTotalCell = generalSheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.CellTemplate.XmlParentPath.Equals(pathBVMT) && cell.CellTemplate.PreType == "number");
                    // The locks come after the unlock loop, so these two total cells stay
                    // read-only even if one of them sits in column W of a data row.
                    sheet.Cells[envTaxTotalCell.CellTemplate.RowIndex - 1, envTaxTotalCell.CellTemplate.ColIndex - 1].Locked = true;
                    sheet.Cells[resourceTaxTotalCell.CellTemplate.RowIndex - 1, resourceTaxTotalCell.CellTemplate.ColIndex - 1].Locked = true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Prepares sheet 0 at bind time. When ToChucKhaiThay is "1" it marks column AA of the row
        /// at zero-based index 10. It hides the row at index 12 for any period that is not "Y". For
        /// periods past a cut-off in 2018 it writes "0" to U_105 and U_106 and locks U_105, while
        /// U_106 gets the value but keeps its lock state.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // colAA is one-based, so colAA - 1 below addresses column AA.
                int colAA = HTKKFile.ColumnLettersToIndex("AA");
                int[] array = GeneralFunctions.ArrayCellId("D_22");
                int[] array2 = GeneralFunctions.ArrayCellId("D_24");
                int[] array3 = GeneralFunctions.ArrayCellId("D_26");
                int[] array4 = GeneralFunctions.ArrayCellId("D_30");
                int[] array5 = GeneralFunctions.ArrayCellId("D_32");
                int[] array6 = GeneralFunctions.ArrayCellId("D_34");
                int[] array7 = GeneralFunctions.ArrayCellId("J_36");
                int[] array8 = GeneralFunctions.ArrayCellId("F_40");
                int[] array9 = GeneralFunctions.ArrayCellId("F_43");
                int[] array10 = GeneralFunctions.ArrayCellId("T_43");
                int[] array11 = GeneralFunctions.ArrayCellId("J_45");
                int[] array12 = GeneralFunctions.ArrayCellId("H_47");
                int[] array13 = GeneralFunctions.ArrayCellId("J_47");
                int[] array14 = GeneralFunctions.ArrayCellId("N_47");
                int[] array15 = GeneralFunctions.ArrayCellId("P_47");
                int[] array16 = GeneralFunctions.ArrayCellId("E_51");
                int[] array17 = GeneralFunctions.ArrayCellId("E_53");
                int[] array18 = GeneralFunctions.ArrayCellId("E_55");
                int[] array19 = GeneralFunctions.ArrayCellId("E_57");
                int[] array20 = GeneralFunctions.ArrayCellId("J_59");
                int[] array21 = GeneralFunctions.ArrayCellId("W_59");
                if (PeriodInfo.ToChucKhaiThay == "1")
                {
                    sView.Cells[10, colAA - 1].Text = PeriodInfo.ToChucKhaiThay;
                }

                if (!PeriodInfo.KieuKy.Equals("Y"))
                {
                    sView.Rows[12].Visible = false;
                }

                string nam = PeriodInfo.Nam;
                string thang = PeriodInfo.Thang;
                string quy = PeriodInfo.Quy;
                string kieuKy = PeriodInfo.KieuKy;
                // ArrayCellId gives the column at index 0 and the row at index 1, which is why
                // u105Row/u106Row are passed as the row and u105Col/u106Col as the column below.
                int u105Col = GeneralFunctions.ArrayCellId("U_105")[0];
                int u105Row = GeneralFunctions.ArrayCellId("U_105")[1];
                int u106Col = GeneralFunctions.ArrayCellId("U_106")[0];
                int u106Row = GeneralFunctions.ArrayCellId("U_106")[1];

                // The cut-off depends on KieuKy. "Y" needs a year after 2018. "Q" also accepts
                // 2018 when the quarter is 4. "M" and "D" also accept 2018 from month 8. So Q4
                // 2018 and month 8 of 2018 get the zeros, while Q3 2018, month 7 of 2018 and year
                // 2018 do not. Any other KieuKy leaves both cells unchanged.
                if (kieuKy.Equals("Y"))
                {
                    if (ConvertHelpers.ConvertToInt(nam, 0) > 2018)
                    {
                        sView.Cells[u105Row, u105Col].Value = "0";
                        sView.Cells[u105Row, u105Col].Locked = true;
                        sView.Cells[u106Row, u106Col].Value = "0";
                    }
                }
                else if (kieuKy.Equals("Q"))
                {
                    if (ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(quy, 0) == 4))
                    {
                        sView.Cells[u105Row, u105Col].Value = "0";
                        sView.Cells[u105Row, u105Col].Locked = true;
                        sView.Cells[u106Row, u106Col].Value = "0";
                    }
                }
                else if (kieuKy.Equals("M") || kieuKy.Equals("D"))
                {
                    if (ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(thang, 0) >= 8))
                    {
                        sView.Cells[u105Row, u105Col].Value = "0";
                        sView.Cells[u105Row, u105Col].Locked = true;
                        sView.Cells[u106Row, u106Col].Value = "0";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void SetFormula(SheetView sView)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void ResetFormula(SheetView sViewTK)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles an edit on sheet 0, where iRow and iCol are the one-based position of the edited
        /// cell. Each block checks the column, and for column C also the marker text in column AC
        /// of the same row, to choose the lookup table that feeds the row. One edit can pass
        /// through several blocks: a C edit meets every marker test and then the row-range test.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                int colF = HTKKFile.ColumnLettersToIndex("F");
                int colE = HTKKFile.ColumnLettersToIndex("E");
                int colC = HTKKFile.ColumnLettersToIndex("C");
                int colQ = HTKKFile.ColumnLettersToIndex("Q");
                int colAC = HTKKFile.ColumnLettersToIndex("AC");
                int colAB = HTKKFile.ColumnLettersToIndex("AB");
                int colK = HTKKFile.ColumnLettersToIndex("K");
                int colM = HTKKFile.ColumnLettersToIndex("M");
                int colU = HTKKFile.ColumnLettersToIndex("U");
                int colH = HTKKFile.ColumnLettersToIndex("H");
                int colJ = HTKKFile.ColumnLettersToIndex("J");
                int colW = HTKKFile.ColumnLettersToIndex("W");
                int colAD = HTKKFile.ColumnLettersToIndex("AD");
                
                if (iCol == colF)
                {
                    // The dictionary indexer throws KeyNotFoundException when the typed text is
                    // not a key. The catch then logs it, and every later block is skipped for this
                    // edit.
                    string[] businessLineEntry = dicDMNganhNgheKD[sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    if (businessLineEntry.Length > 1)
                    {
                        sheet.Cells[(int)iRow - 1, colAC - 1].Text = businessLineEntry[0];
                    }
                }

                if (iCol == colE)
                {
                    // Column AB of the row holds the kind of place code. "matinh" looks the typed
                    // text up directly as a key, while "mahuyen" and "maxa" search by value and
                    // write back the matching key.
                    if (sheet.Cells[(int)iRow - 1, colAB - 1].Text.Trim() == "matinh")
                    {
                        string provinceName = HTKKWinDictionaryDiaDanh.dicTinhTP[sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                        sheet.Cells[(int)iRow - 1, colAC - 1].Text = provinceName;
                    }

                    if (sheet.Cells[(int)iRow - 1, colAB - 1].Text.Trim() == "mahuyen")
                    {
                        // The district and ward scans visit every pair. When several pairs hold
                        // the same value, the last one found in enumeration order wins, and when
                        // none matches, AC keeps its old text.
                        foreach (KeyValuePair<string, string> districtEntry in HTKKWinDictionaryDiaDanh.dicQuanHuyen)
                        {
                            if (districtEntry.Value == sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim())
                            {
                                sheet.Cells[(int)iRow - 1, colAC - 1].Text = districtEntry.Key;
                            }
                        }
                    }

                    if (sheet.Cells[(int)iRow - 1, colAB - 1].Text.Trim() == "maxa")
                    {
                        foreach (KeyValuePair<string, string> wardEntry in HTKKWinDictionaryDiaDanh.dicPhuongXa)
                        {
                            if (wardEntry.Value == sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim())
                            {
                                sheet.Cells[(int)iRow - 1, colAC - 1].Text = wardEntry.Key;
                            }
                        }
                    }
                }

                // For "ttdb" rows the typed text is looked up in dicDMThueDB. On a hit, element 1
                // goes into K and AB, element 3 into M, and element 4, converted to double, into
                // U.
                if (iCol == colC && sheet.Cells[(int)iRow - 1, colAC - 1].Text.Trim() == "ttdb")
                {
                    string[] exciseEntry;
                    if (dicDMThueDB.TryGetValue(sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out exciseEntry) && exciseEntry.Length > 3)
                    {
                        sheet.Cells[(int)iRow - 1, colK - 1].Value = exciseEntry[1];
                        sheet.Cells[(int)iRow - 1, colM - 1].Value = exciseEntry[3];
                        sheet.Cells[(int)iRow - 1, colU - 1].Value = ConvertHelpers.ConvertToDouble(exciseEntry[4]);
                        sheet.Cells[(int)iRow - 1, colAB - 1].Value = exciseEntry[1];
                    }
                }

                if (iCol == colC && sheet.Cells[(int)iRow - 1, colAC - 1].Text.Trim() == "tain1")
                {
                    // The tab colour is reset to white and the cell's earlier validation removed
                    // before the scan. A pink mark from a previous entry therefore disappears
                    // unless the new text is flagged again.
                    winFpSpread.TabStrip[0].BackColor = Color.White;
                    HTKKFile.RemoveValidate(sheet, (int)iRow - 1, colC - 1, false);
                    string mineralName = sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                    // Entries are matched by comparing their element 2 with the typed text, not by
                    // key. Every matching entry is processed, so with duplicates the last one's
                    // values end up in the row. If element 4 converts to 0, the cell turns pink
                    // with the message held at E_36 and tab 0 turns pink. The price written to Q
                    // comes from getDonGia called with the entry's key.
                    foreach (KeyValuePair<string, string[]> mineral in dicDMKhoangSan)
                    {
                        string[] value = mineral.Value;
                        if (value[2].Trim().Equals(mineralName) && value.Length > 3 && value.Length > 2)
                        {
                            if (ConvertHelpers.ConvertToInt(value[4], 0) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, (int)iRow - 1, colC - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_36")), 0);
                                winFpSpread.TabStrip[0].BackColor = Color.Pink;
                            }
                            sheet.Cells[(int)iRow - 1, colH - 1].Value = value[1];
                            sheet.Cells[(int)iRow - 1, colJ - 1].Value = value[3];
                            sheet.Cells[(int)iRow - 1, colU - 1].Value = ConvertHelpers.ConvertToDouble(value[4]);
                            sheet.Cells[(int)iRow - 1, colAB - 1].Value = value[0];
                            sheet.Cells[(int)iRow - 1, colAD - 1].Value = value[1];
                            double unitPrice = this.getDonGia(mineral.Key);
                            sheet.Cells[(int)iRow - 1, colQ - 1].Value = unitPrice;
                        }
                    }
                }

                // On a hit in envTaxRateTable, element 0 goes to H, AB and AD and element 2 to J.
                // Element 3 is written to Q as Text rather than as Value.
                if (iCol == colC && sheet.Cells[(int)iRow - 1, colAC - 1].Text.Trim() == "bvmt")
                {
                    string[] envTaxEntry;
                    if (envTaxRateTable.TryGetValue(sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out envTaxEntry) && envTaxEntry.Length > 1)
                    {
                        sheet.Cells[(int)iRow - 1, colH - 1].Value = envTaxEntry[0];
                        sheet.Cells[(int)iRow - 1, colJ - 1].Value = envTaxEntry[2];
                        sheet.Cells[(int)iRow - 1, colQ - 1].Text = envTaxEntry[3];
                        sheet.Cells[(int)iRow - 1, colAB - 1].Value = envTaxEntry[0];
                        sheet.Cells[(int)iRow - 1, colAD - 1].Value = envTaxEntry[0];
                    }
                }

                if (iCol == colC && sheet.Cells[(int)iRow - 1, colAC - 1].Text.Trim() == "tain2")
                {
                    HTKKCMCSheetInfo ToKhaiSheet = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo table = ToKhaiSheet.Tables[4];
                    HTKKCMCRowInfo RowsInfo = table.RowsInfo;
                    HTKKCMCTableCellInfo cellinfo = RowsInfo.Cells.Find((HTKKCMCTableCellInfo cell) => cell.Path.Equals("ct2_ten"));
                    // The period variable "IS_DM_MOI" chooses the table. The string "1" selects
                    // envMineralRateTable. Anything else, including a missing key or a null or
                    // empty dicVar, selects dicDMKhoangSan.
                    bool isSetChalenge = false;
                    if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count() > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                    {
                        var valuedmm = PeriodInfo.dicVar["IS_DM_MOI"].ToString();
                        if (valuedmm == "1") isSetChalenge = true;
                    }
                   
                    string[] mineralEntry;
                    if(isSetChalenge)
                    {
                        // TryGetValue leaves mineralEntry null on a miss, which the null test
                        // below relies on. On a hit, element 1 fills H, AB and AD and element 3
                        // fills J.
                        envMineralRateTable.TryGetValue(sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out mineralEntry);
                    }
                    else
                    {
                        dicDMKhoangSan.TryGetValue(sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out mineralEntry);

                    }

                    if (mineralEntry != null && mineralEntry.Length > 2)
                    {
                        sheet.Cells[(int)iRow - 1, colH - 1].Value = mineralEntry[1];
                        sheet.Cells[(int)iRow - 1, colJ - 1].Value = mineralEntry[3];
                        sheet.Cells[(int)iRow - 1, colAB - 1].Value = mineralEntry[1];
                        sheet.Cells[(int)iRow - 1, colAD - 1].Value = mineralEntry[1];
                    }
                }

                // The range runs from the first data row of table 2 to table 4's start plus its
                // row count, both ends included. For example, if table 4 starts at row 40 and
                // holds 3 rows, edits up to row 43 count. A C cell that isNullString reports as
                // empty locks M in the same row, and any other text unlocks it.
                if (iCol == colC && iRow >= ToKhaiInfo.SheetInfos[0].Tables[2].Location.DataLocationTemplateRowStart && iRow <= ToKhaiInfo.SheetInfos[0].Tables[4].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[4].RowsValues.Count)
                {
                    if (HTKKFormater.isNullString(sheet.Cells[(int)iRow - 1, colC - 1].Text))
                    {
                        sheet.Cells[(int)iRow - 1, colM - 1].Locked = true;
                    }
                    else sheet.Cells[(int)iRow - 1, colM - 1].Locked = false;
                }

                // The value is read before the formula is cleared and written back afterwards. The
                // cell keeps the number it shows as a plain value and is no longer recalculated
                // from the formula.
                if (iCol == colW)
                {
                    object value2 = sheet.Cells[(int)iRow - 1, colW - 1].Value;
                    sheet.Cells[(int)iRow - 1, colW - 1].Formula = "";
                    sheet.Cells[(int)iRow - 1, colW - 1].Value = value2;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles an edit on sheet 1. Choosing an entry in G at row 18 writes three of its values
        /// into column U at rows 18 to 20 and recalculates N and O for every row of the sheet's
        /// first table. For a "Y" period, an edit in column H decides whether K, M, N and O are
        /// zeroed and locked or opened.
        /// </summary>
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];
                int colG = HTKKFile.ColumnLettersToIndex("G");
                int colU = HTKKFile.ColumnLettersToIndex("U");
                int num3 = HTKKFile.ColumnLettersToIndex("N");
                int num4 = HTKKFile.ColumnLettersToIndex("O");
                int colH = HTKKFile.ColumnLettersToIndex("H");
                int colK = HTKKFile.ColumnLettersToIndex("K");
                int colM = HTKKFile.ColumnLettersToIndex("M");
                int colN = HTKKFile.ColumnLettersToIndex("N");
                int colO = HTKKFile.ColumnLettersToIndex("O");
                int colP = HTKKFile.ColumnLettersToIndex("P");
                int colR = HTKKFile.ColumnLettersToIndex("R");
                int colT = HTKKFile.ColumnLettersToIndex("T");
                int num13 = HTKKFile.ColumnLettersToIndex("U");
                int colV = HTKKFile.ColumnLettersToIndex("V");
                // The indexer throws on unknown text, which ends the method through the catch.
                // Element 0 goes to U18, element 2 to U19 and element 3 to U20, each as text.
                if (iCol == colG && iRow == 18L)
                {
                    string[] array = dicDMNhomNganhNgheKD[sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    if (array.Length > 3)
                    {
                        sheet.Cells[(int)iRow - 1, colU - 1].Text = array[0];
                        sheet.Cells[(int)iRow + 1 - 1, colU - 1].Text = array[2];
                        sheet.Cells[(int)iRow + 2 - 1, colU - 1].Text = array[3];
                        HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[1].Tables[0];
                        // Elements 2 and 3 act as percentages of K. N gets the unrounded share,
                        // while O is rounded with Math.Round, whose default sends halves to the
                        // nearest even number. For example, with element 2 "1.5", element 3 "0.5"
                        // and K 2,000,000, N becomes 30,000 and O 10,000.
                        for (int i = 0; i < table.RowsValues.Count; i++)
                        {
                            double valueK = ConvertHelpers.ConvertToDouble(sheet.Cells[table.Location.DataLocationTemplateRowStart + i - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Value);
                            sheet.Cells[table.Location.DataLocationTemplateRowStart + i - 1, HTKKFile.ColumnLettersToIndex("N") - 1].Value = ConvertHelpers.ConvertToDouble(array[2]) / 100.0 * valueK;
                            sheet.Cells[table.Location.DataLocationTemplateRowStart + i - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Value = Math.Round(ConvertHelpers.ConvertToDouble(array[3]) / 100.0 * valueK);
                        }
                    }
                }

                string nam = PeriodInfo.Nam;
                string thang = PeriodInfo.Thang;
                string quy = PeriodInfo.Quy;
                string kieuKy = PeriodInfo.KieuKy;
                if (PeriodInfo.KieuKy == "Y" && iCol == colH)
                {
                    string valueCustom = GeneralFunctions.GetValueCustom(sheet, (int)iRow, colH, "NumberCellType");
                    string text = "";
                    // Counts the months from kyKKhaiTuThang to kyKKhaiDenThang inclusively, both
                    // parsed as MM/yyyy. For example, 07/2022 to 06/2023 gives (2023 - 2022) * 12
                    // + 6 - 7 + 1 = 12. Over 12 months, 8,000,000 in H gives 96,000,000 and locks
                    // the four columns, while 9,000,000 gives 108,000,000 and opens them.
                    double monthCount = (ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Year - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Year) * 12 + ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Month - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Month + 1;
                    // Revenue in H multiplied by the month count below 100,000,000 zeroes and
                    // locks K, M, N and O. Otherwise K, N and O are unlocked, and M follows the
                    // same period cut-off used in AutoBindData_0.
                    if (ConvertHelpers.ConvertToDouble(valueCustom) * monthCount < 100000000.0)
                    {
                        sheet.Cells[(int)iRow - 1, colK - 1].Value = 0;
                        sheet.Cells[(int)iRow - 1, colK - 1].Locked = true;
                        sheet.Cells[(int)iRow - 1, colM - 1].Value = 0;
                        sheet.Cells[(int)iRow - 1, colM - 1].Locked = true;
                        sheet.Cells[(int)iRow - 1, colN - 1].Value = 0;
                        sheet.Cells[(int)iRow - 1, colN - 1].Locked = true;
                        sheet.Cells[(int)iRow - 1, colO - 1].Value = 0;
                        sheet.Cells[(int)iRow - 1, colO - 1].Locked = true;
                    }
                    else
                    {
                        // Opening the row unlocks K, N and O but leaves their values. This block
                        // only runs for a "Y" period, so M is settled by the year test: after
                        // 2018, M is set to "0" and locked, otherwise M is unlocked.
                        sheet.Cells[(int)iRow - 1, colK - 1].Locked = false;
                        sheet.Cells[(int)iRow - 1, colN - 1].Locked = false;
                        sheet.Cells[(int)iRow - 1, colO - 1].Locked = false;
                        if (kieuKy.Equals("Y"))
                        {
                            if (ConvertHelpers.ConvertToInt(nam, 0) > 2018)
                            {
                                sheet.Cells[(int)iRow - 1, colM - 1].Value = "0";
                                sheet.Cells[(int)iRow - 1, colM - 1].Locked = true;
                            }
                            else sheet.Cells[(int)iRow - 1, colM - 1].Locked = false;
                        }
                        else if (kieuKy.Equals("Q"))
                        {
                            if (ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(quy, 0) == 4))
                            {
                                sheet.Cells[(int)iRow - 1, colM - 1].Value = "0";
                                sheet.Cells[(int)iRow - 1, colM - 1].Locked = true;
                            }
                            else sheet.Cells[(int)iRow - 1, colM - 1].Locked = false;
                        }
                        else if (kieuKy.Equals("M") || kieuKy.Equals("D"))
                        {
                            if (ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(thang, 0) >= 8))
                            {
                                sheet.Cells[(int)iRow - 1, colM - 1].Value = "0";
                                sheet.Cells[(int)iRow - 1, colM - 1].Locked = true;
                            }
                            else sheet.Cells[(int)iRow - 1, colM - 1].Locked = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles an edit on sheet 2, but only when the third sheet's info exists. An E edit
        /// within the first table's rows, from start to start plus row count inclusive, copies
        /// element 1 of the matching dicDMThueDB entry into O. After that, an E edit on any row
        /// resets the tab and cell and checks the typed text against the dicDMKhoangSan entries.
        /// </summary>
        public void CellEditchange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[2];
                int colE = HTKKFile.ColumnLettersToIndex("E");
                int colO = HTKKFile.ColumnLettersToIndex("O");
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                if (sheetInfo != null)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[0];
                    HTKKCMCDataLocation location = table.Location;
                    int dataLocationTemplateRowStart = location.DataLocationTemplateRowStart;
                    if (iRow >= dataLocationTemplateRowStart && iRow <= dataLocationTemplateRowStart + table.RowsValues.Count)
                    {
                        if (iCol == colE)
                        {
                            string[] array;
                            if (dicDMThueDB.TryGetValue(sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out array) && array.Length > 3)
                            {
                                sheet.Cells[(int)iRow - 1, colO - 1].Value = array[1];
                            }
                        }
                    }
                    
                    // Applies the same zero test as the tain1 branch of CellEditchange_0. Each
                    // entry whose element 2 equals the typed text and whose element 4 converts to
                    // 0 marks the cell pink with the E_36 message and turns tab 2 pink. This scan
                    // writes no values into the row.
                    if (iCol == colE)
                    {
                        winFpSpread.TabStrip[2].BackColor = Color.White;
                        HTKKFile.RemoveValidate(sheet, (int)iRow - 1, colE - 1, false);
                        string mineralName = sheet.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        foreach (KeyValuePair<string, string[]> keyValuePair in dicDMKhoangSan)
                        {
                            string[] value = keyValuePair.Value;
                            if (value[2].Trim().Equals(mineralName) && value.Length > 3 && value.Length > 2 && ConvertHelpers.ConvertToInt(value[4], 0) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheet, (int)iRow - 1, colE - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_36")), 0);
                                winFpSpread.TabStrip[2].BackColor = Color.Pink;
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

        private static Predicate<HTKKCMCTableCellInfo> isNameCell;

        private static Predicate<HTKKCMCCellInfo> isResourceTaxCell;

        private static Predicate<HTKKCMCCellInfo> isEnvTaxCell;

        private static Predicate<HTKKCMCCellInfo> isEnvTaxTotalCell;

        private static Predicate<HTKKCMCCellInfo> isMineralCell;

        private static Predicate<HTKKCMCCellInfo> isWaterCell;

        private static Predicate<HTKKCMCCellInfo> isAreaCell;
    }
}
