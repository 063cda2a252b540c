/*
 * Loads code-to-text catalogues from XML files, splits a date range into yearly periods, keeps
 * table row bookkeeping in step when sheet rows are inserted or removed, and reacts to checkbox
 * clicks on a two-sheet FarPoint spreadsheet by rewriting formulas and row numbers. The three
 * catalogue loaders cache their results in instance dictionaries and reuse them while the cache is
 * non-empty. UpdateFormula_1 resets deletedInvoiceKeys, calls GetRowDelete, and reads that
 * dictionary afterwards to zero matching sub-rows on the second sheet. It then calls ButtonClick_1
 * to renumber, and ButtonClick_1 clears isFirtLoad once its first pass is done.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using System.Xml;
using System.IO;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace TAX.HTKK.Business
{
    public partial class CT20aSheetReader
    {
        /// <summary>
        /// Returns the purpose catalogue as code to display text, loaded once from the folder given
        /// by pathFile and served from dicDMMucDichTmp afterwards; returns null when the file is
        /// missing or parsing fails.
        /// </summary>
        public Dictionary<string, string> GetDMMucDich(string pathFile)
        {
            try
            {
                // The cache is checked before the path is built, so a later call with a different
                // folder still gets the first folder's data.
                if (dicDMMucDichTmp.Count > 0)
                    return dicDMMucDichTmp;
                string sPath = pathFile + "\\Catalogue_DM_Muc_dich_SD.xml";
                Dictionary<string, string[]> dicValue = new Dictionary<string, string[]>();
                Dictionary<string, string> dicValueTmp = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                // A missing file returns null and leaves both caches empty, so the next call tries
                // again.
                if (!File.Exists(sPath))
                    return null;
                xmlDocument.Load(sPath);
                // GetElementsByTagName matches Item elements at any depth in the document, not
                // only direct children of the root.
                XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("Item");
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    var value = xmlNode.Attributes["Value"].Value;
                    // "###" holds no regex metacharacters, so this is a literal split; for example
                    // "A1###Text" gives ["A1", "Text"], and extra separators give extra array
                    // entries.
                    var arr= Regex.Split(value,"###");
                    // Unlike the other two loaders, this one has no length check; an Item without
                    // "###" throws at arr[1], and the catch returns null.
                    var key = arr[0];
                    var displayValue = arr[1];
                    // A repeated code, or a repeated display text in the next line, throws
                    // ArgumentException, so the whole load returns null.
                    dicValueTmp.Add(key, displayValue);
                    dicValue.Add(arr[1], arr);
                }
                // The caches are assigned only after every Item parsed. dicDMMucDich maps display
                // text to the full split array. A file with no Items leaves the caches empty, so
                // each later call reloads the file.
                dicDMMucDich = dicValue;
                dicDMMucDichTmp = dicValueTmp;
                return dicValueTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Same load-and-cache scheme as GetDMMucDich for the contract catalogue, using
        /// dicDMHopDong and dicDMHopDongTmp.
        /// </summary>
        public Dictionary<string, string> GetDMHopDong(string pathFile)
        {
            try
            {
                string sPath = pathFile + "\\Catalogue_DM_Hop_dong.xml";
                if (dicDMHopDongTmp.Count > 0)
                    return dicDMHopDongTmp;
                Dictionary<string, string[]> dicValue = new Dictionary<string, string[]>();
                Dictionary<string, string> dicValueTmp = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                if (!File.Exists(sPath))
                    return null;
                xmlDocument.Load(sPath);
                XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("Item");
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    var value = xmlNode.Attributes["Value"].Value;
                    var arr = Regex.Split(value, "###");
                    // Items whose value lacks "###" are skipped instead of failing the whole load.
                    if (arr.Length > 1) {
                        var key = arr[0];
                        var displayValue = arr[1];
                        dicValueTmp.Add(key, displayValue);
                        dicValue.Add(arr[1], arr);
                    }
                    
                }
                dicDMHopDong = dicValue;
                dicDMHopDongTmp = dicValueTmp;
                return dicValueTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Same load-and-cache scheme for the contract status catalogue, using dicDMTTHopDong and
        /// dicDMTTHopDongTmp, and skipping Items without "###".
        /// </summary>
        public Dictionary<string, string> GetDMTrangThai(string pathFile)
        {
            try
            {
                string sPath = pathFile + "\\Catalogue_DM_trang_thai_HD.xml";
                if (dicDMTTHopDongTmp.Count > 0)
                    return dicDMTTHopDongTmp;
                Dictionary<string, string[]> dicValue = new Dictionary<string, string[]>();
                Dictionary<string, string> dicValueTmp = new Dictionary<string, string>();
                XmlDocument xmlDocument = new XmlDocument();
                if (!File.Exists(sPath))
                    return null;
                xmlDocument.Load(sPath);
                XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("Item");
                foreach (XmlNode xmlNode in xmlNodeList)
                {
                    var value = xmlNode.Attributes["Value"].Value;
                    var arr = Regex.Split(value, "###");
                    if (arr.Length > 1)
                    {
                        var key = arr[0];
                        var displayValue = arr[1];
                        dicValueTmp.Add(key, displayValue);
                        dicValue.Add(arr[1], arr);
                    }

                }
                dicDMTTHopDong = dicValue;
                dicDMTTHopDongTmp = dicValueTmp;
                return dicValueTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
           
            // su dung cho trương hợp phân bổ nhiều kỳ
            private Dictionary<int, string[]> splitKy(string tuNgay, string denNgay)
        {
            try
            {
                // Splits a dd/MM/yyyy range into one period per calendar year and keys them from
                // the latest year down to 0 for the first year; only the year part of each date is
                // parsed.
                Dictionary<int, string[]> dicKyPhanBo = new Dictionary<int, string[]>();
                string[] tuNgayArr;
                string[] denNgayArr;
                int tuNam;
                int soKy;
                string[] arrKyPB;

                tuNgayArr = tuNgay.Split('/');
                denNgayArr = denNgay.Split('/');
                // tuNam starts at the end year and walks backwards. soKy is the number of year
                // boundaries crossed and doubles as the key of the period being built.
                tuNam = ConvertHelpers.ConvertToInt(denNgayArr[2], 0);
                soKy = tuNam - ConvertHelpers.ConvertToInt(tuNgayArr[2], 0);
                arrKyPB = new string[2];
                // Trace for 15/03/2020 to 10/06/2022: soKy=2, so key 2 = [01/01/2022, 10/06/2022],
                // key 1 = [01/01/2021, 31/12/2021], and the loop stops with tuNam=2020.
                while (soKy > 0)
                {
                    arrKyPB = new string[2];
                    // Only the first pass can match the end year, so only the latest period ends
                    // on denNgay; earlier years end on 31/12.
                    if (tuNam == ConvertHelpers.ConvertToInt(denNgayArr[2], 0))
                    {
                        arrKyPB[0] = "01/01/" + tuNam;
                        arrKyPB[1] = denNgay;
                        dicKyPhanBo.Add(soKy, arrKyPB);
                        soKy--;
                        tuNam--;
                    }
                    else
                    {
                        arrKyPB[0] = "01/01/" + tuNam;
                        arrKyPB[1] = "31/12/" + tuNam;
                        dicKyPhanBo.Add(soKy, arrKyPB);
                        soKy--;
                        tuNam--;
                    }
                }
                // The remaining period starts on tuNgay and always gets key soKy, which is 0 after
                // a forward range; in the trace, key 0 = [15/03/2020, 31/12/2020].
                arrKyPB = new string[2];
                arrKyPB[0] = tuNgay;
                // If start and end fall in the same year, the loop never runs and the single
                // period is [tuNgay, denNgay]. If the end year is earlier, soKy is negative and
                // becomes the only key.
                arrKyPB[1] = (tuNam == ConvertHelpers.ConvertToInt(denNgayArr[2], 0)) ? denNgay : ("31/12/" + tuNam);
                dicKyPhanBo.Add(soKy, arrKyPB);
                return dicKyPhanBo;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        // su dung cho trương hợp phân bổ nhiều kỳ
        private Dictionary<int, string[]> splitKy1(string tuNgay, string denNgay)
        {
            try
            {
                // Builds the same yearly periods as splitKy but keys them upwards from 0 for the
                // first year. A date with fewer than three "/" parts throws, and the catch returns
                // null.
                Dictionary<int, string[]> dicKyPhanBo = new Dictionary<int, string[]>();
                string[] tuNgayArr;
                string[] denNgayArr;
                int i ;
                int tuNam;
                int denNam;
                string[] arrKyPB;

                tuNgayArr = tuNgay.Split('/');
                denNgayArr = denNgay.Split('/');
                i = 0;
                tuNam = ConvertHelpers.ConvertToInt(tuNgayArr[2],0);
                denNam = ConvertHelpers.ConvertToInt(denNgayArr[2], 0);
                arrKyPB = new string[2];

                // Trace for 15/03/2020 to 10/06/2022: key 0 = [15/03/2020, 31/12/2020], key 1 =
                // [01/01/2021, 31/12/2021], then the loop ends with tuNam=2022 and i=2.
                while (denNam - tuNam > 0)
                {
                    arrKyPB = new string[2];
                    if (i == 0)
                    {
                        arrKyPB[0] = tuNgay;
                        arrKyPB[1] = "31/12/" + tuNam;
                        dicKyPhanBo.Add(i, arrKyPB);
                        i++;
                        tuNam++;
                    }else
                    {
                        arrKyPB[0] = "01/01/" + tuNam;
                        arrKyPB[1] = "31/12/" + tuNam;
                        dicKyPhanBo.Add(i, arrKyPB);
                        i++;
                        tuNam++;
                    }

                }
                // The loop stops when tuNam reaches the end year, so the closing period runs from
                // 01/01 of that year (or tuNgay, in a same-year range) to denNgay.
                arrKyPB = new string[2];
                arrKyPB[0] = (tuNam == ConvertHelpers.ConvertToInt(tuNgayArr[2], 0)) ? tuNgay : ("01/01/" + tuNam);
                arrKyPB[1] = denNgay;
                dicKyPhanBo.Add(i, arrKyPB);
                return dicKyPhanBo;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Inserts one row at sheet index frRow by copying the row above it, shifts static cells
        /// and later tables down by one, and registers the new row in table iCurTable. frRow must
        /// be at least 1, since row frRow-1 is the source.
        /// </summary>
        public static void InsertTableRow(SheetView sView, int frRow, int frCol, int toRow, int toCol,
            int colCount, HTKKCMCSheetInfo sInfo, int iCurTable)
        {
            int iCurrentTableEndRow;

            // The empty row must exist before CopyRange runs. With dataOnly false, the copy
            // carries formulas and formatting as well as values, colCount columns wide.
            sView.Rows.Add(frRow, 1);
            sView.CopyRange(frRow - 1, frCol, toRow, toCol, 1, colCount, false);
            sInfo.IncrementStaticCell(frRow, 1);
            foreach (HTKKCMCTableInfo tableInfoNext in sInfo.Tables)
            {
                // DataLocationTemplateRowStart is 1-based, like the "- 1" applied elsewhere in
                // this class when it is used as a cell index. A value greater than the 0-based
                // frRow therefore means the table starts at or below the inserted row.
                if (tableInfoNext.Location.DataLocationTemplateRowStart > frRow)
                    tableInfoNext.Increment(1);
            }
            // Gives the new row's 0-based position inside the current table; for example, template
            // start 10 and frRow 12 give 12 - 10 + 1 = 3.
            iCurrentTableEndRow = frRow - sInfo.Tables[iCurTable].Location.DataLocationTemplateRowStart + 1;
            sInfo.Tables[iCurTable].addNewDefaultRow(iCurrentTableEndRow);
        }

        /// <summary>
        /// Removes rowCount sheet rows starting at frRow and shifts tables and static cells back up
        /// by the same amount. A zero or negative count does nothing.
        /// </summary>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                if (rowCount <= 0)
                    return;
                sView.Rows.Remove(frRow, rowCount);
                foreach (HTKKCMCTableInfo tableInfoNext in sInfo.Tables)
                {
                    // Start > frRow + 1 in 1-based terms means the table begins strictly below the
                    // first removed row; a table starting exactly at frRow keeps its position.
                    if (tableInfoNext.Location.DataLocationTemplateRowStart > frRow + 1)
                    {
                        tableInfoNext.Increment(rowCount * (-1));
                    }
                }
                // Any exception from here or above is discarded without logging, so the caller
                // gets no signal of failure.
                sInfo.IncrementStaticCell(frRow, rowCount * (-1));
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Handles checkbox clicks in column B of the first sheet. Row index 46 switches the U54 to
        /// U62 formulas between two source columns, and row index 44 attaches or clears the E49
        /// formula that refers to the second sheet. Errors are logged, not rethrown.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            long idxRow, long idxCol)
        {
            try
            {
                // ColumnLettersToIndex is 1-based here, so "- 1" gives the 0-based column index
                // that matches idxCol.
                if (idxRow == 46 && idxCol == (HTKKFile.ColumnLettersToIndex("B") - 1))
                {
                    Boolean isClick = ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[(int)idxRow, (int)idxCol].Value);
                    // The active cell is moved one column left, to column A, after reading the
                    // checkbox.
                    winFpSpread.Sheets[0].SetActiveCell((int)idxRow, (int)idxCol - 1);
                    // Keys are column letters plus a 1-based row, so "U_54" addresses 0-based row
                    // 53 in column U.
                    string key = "U_54";
                    string[] arrKey = key.Split('_');
                    if(!isClick)
                        winFpSpread.Sheets[0].Cells[arrKey[1].ConvertToInt(0) - 1, (arrKey[0]).ColumnLettersToIndex() - 1].Formula = "ROUND(AE54,0)";
                    else
                        winFpSpread.Sheets[0].Cells[arrKey[1].ConvertToInt(0) - 1, (arrKey[0]).ColumnLettersToIndex() - 1].Formula = "ROUND(AF54,0)";
                    key = "U_55";
                    arrKey = key.Split('_');
                    if (!isClick)
                        winFpSpread.Sheets[0].Cells[arrKey[1].ConvertToInt(0) - 1, (arrKey[0]).ColumnLettersToIndex() - 1].Formula = "ROUND(AE55,0)";
                    else
                        winFpSpread.Sheets[0].Cells[arrKey[1].ConvertToInt(0) - 1, (arrKey[0]).ColumnLettersToIndex() - 1].Formula = "ROUND(AF55,0)";
                    key = "U_56";
                    arrKey = key.Split('_');
                    // U56 and U57 get the same formula whatever the checkbox state, so they follow
                    // whichever source U55 now uses.
                    winFpSpread.Sheets[0].Cells[arrKey[1].ConvertToInt(0) - 1, (arrKey[0]).ColumnLettersToIndex() - 1].Formula = "ROUND(U55*0.05,0)";
                    
                    key = "U_57";
                    arrKey = key.Split('_');
                    winFpSpread.Sheets[0].Cells[arrKey[1].ConvertToInt(0) - 1, (arrKey[0]).ColumnLettersToIndex() - 1].Formula = "ROUND(U55*0.05,0)";

                    key = "U_59";
                    arrKey = key.Split('_');
                    // The U55<>0 test keeps the U58/U55 ratio from dividing by zero and yields 0
                    // instead.
                    winFpSpread.Sheets[0].Cells[arrKey[1].ConvertToInt(0) - 1, (arrKey[0]).ColumnLettersToIndex() - 1].Formula = "IF(U55<>0,ROUND(U57*(U58/U55)*0.5,0),0)";
                  
                    key = "U_62";
                    arrKey = key.Split('_');
                    // Clamps at zero; for example, U57=100, U59=150 and U61=20 give -30, so U62
                    // becomes 0.
                    winFpSpread.Sheets[0].Cells[arrKey[1].ConvertToInt(0) - 1, (arrKey[0]).ColumnLettersToIndex() - 1].Formula = "IF(U57-U59+U61>0,U57-U59+U61,0)";
                } 
                // This branch is tested separately from the one above, but the two row checks
                // cannot both be true.
                if(idxRow == 44 && idxCol == (HTKKFile.ColumnLettersToIndex("B") - 1))
                {
                    int[] cellBT = GeneralFunctions.ArrayCellId("E_49");

                    if (ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[(int)idxRow, (int)idxCol].Value) && winFpSpread.Sheets[1].Visible)
                    {
                        string keyCT = "";
                        // If dicFormulaTK has no "E_49" entry, keyCT is null and Replace throws,
                        // which is logged. The "###" in the template is replaced by the second
                        // sheet's name.
                        dicFormulaTK.TryGetValue("E_49", out keyCT);
                        winFpSpread.Sheets[0].Cells[cellBT[1], cellBT[0]].Formula = keyCT.Replace("###", winFpSpread.Sheets[1].SheetName);
                    }
                    else
                    {
                        // Clearing both Formula and Value leaves E49 blank rather than holding the
                        // last computed result.
                        winFpSpread.Sheets[0].Cells[cellBT[1], cellBT[0]].Formula = "";
                        winFpSpread.Sheets[0].Cells[cellBT[1], cellBT[0]].Value = "";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                int colNSX = HTKKFile.ColumnLettersToIndex("G");
                int colSTT = HTKKFile.ColumnLettersToIndex("B");
                int colMaFile = HTKKFile.ColumnLettersToIndex("AL");
                int colSelectAnnual = HTKKFile.ColumnLettersToIndex("J");
                int colSelectQuater = HTKKFile.ColumnLettersToIndex("I");
                string STT = "";
                // When a click leaves both checkboxes ticked, the one not clicked is cleared, so
                // the latest choice wins.
                if (idxCol == (colSelectAnnual -1) || idxCol == (colSelectQuater - 1))
                {
                    bool valueSelectAnnual = ConvertHelpers.ConvertToBool(sheet.Cells[(int)idxRow, (colSelectAnnual - 1)].Value);
                    bool valueSelectQuater = ConvertHelpers.ConvertToBool(sheet.Cells[(int)idxRow, (colSelectQuater - 1)].Value);
                    if (valueSelectAnnual && valueSelectQuater)
                    {
                        if (idxCol == (colSelectAnnual - 1))
                        {
                            sheet.Cells[(int)idxRow, (colSelectQuater - 1)].Value = false;
                        }
                        if (idxCol == (colSelectQuater - 1))
                        {
                            sheet.Cells[(int)idxRow, (colSelectAnnual - 1)].Value = false;
                        }
                    }
                    sheet.SetActiveCell((int)idxRow, (int)idxCol);
                     
                }
                // Trace for G values true, false, false, true, false: column B becomes 1, 1.1,
                // 1.2, 2, 2.1. A first row of false gives 0.0, and a following false gives 0.1.
                for (int i = 0; i < sheetInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo BTPhanBo = sheetInfo.Tables[i];
                    HTKKCMCDataLocation BTPhanBoLoc = BTPhanBo.Location;
                    int iTplRow = BTPhanBoLoc.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> BTPhanBoRows = BTPhanBo.RowsValues;
                    // Seeds the template row on the first run for a form not read from a data
                    // file. The row loop below overwrites this seed when that row has a value in
                    // G.
                    if (!sheetInfo.IsReadDataFile && isFirtLoad)
                    {
                        sheet.Cells[iTplRow - 1, colSTT - 1].Text = "0.0";
                    }
                    for (int j = 0; j < BTPhanBoRows.Count; j++)
                    {
                        object value = sheet.Cells[iTplRow + j - 1, colNSX - 1].Value;
                        // Rows with an empty G keep their old number and do not advance STT. STT
                        // is declared outside the table loop, so a table whose first row is empty
                        // continues from the previous table's count.
                        if (value == null || HTKKFormater.isNullString(value.ToString()))
                        {
                            continue;
                        }
                        // The first row of a table restarts the count at 1 or 0.0 instead of
                        // building on STT.
                        if (j == 0)
                        {
                            if (ConvertHelpers.ConvertToBool(value))
                            {
                                sheet.Cells[iTplRow + j - 1, colSTT - 1].HorizontalAlignment = CellHorizontalAlignment.Center;
                                sheet.Cells[iTplRow + j - 1, colSTT - 1].Text = "1";
                            }
                            else
                            {
                                sheet.Cells[iTplRow + j - 1, colSTT - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                sheet.Cells[iTplRow + j - 1, colSTT - 1].Text = "0.0";
                            }
                            if (!HTKKFormater.isNullString(sheet.Cells[iTplRow + j - 1, colSTT - 1].Text))
                                STT = sheet.Cells[iTplRow + j - 1, colSTT - 1].Text;
                        }
                        else
                        {
                            string valueIsPlus = sheet.Cells[iTplRow + j - 1, colMaFile-1].Text;
                            // Rows after the first are cast directly, so G must hold a boxed bool
                            // there; any other type throws and ends the renumbering through the
                            // catch.
                            if ((bool)value)
                            {
                                if (STT.IndexOf(".") > 0)
                                {
                                    sheet.Cells[iTplRow + j - 1, colSTT - 1].HorizontalAlignment = CellHorizontalAlignment.Center;
                                    sheet.Cells[iTplRow + j - 1, colSTT - 1].Text = (STT.Split('.')[0].ConvertToInt(0) + 1).ToString();
                                }
                                else
                                {
                                    sheet.Cells[iTplRow + j - 1, colSTT - 1].HorizontalAlignment = CellHorizontalAlignment.Center;
                                    sheet.Cells[iTplRow + j - 1, colSTT - 1].Text = (STT.ConvertToInt(0) + 1).ToString();
                                }
                            }
                            else
                            {
                                // A false row whose AL text contains "_" gets a blank number and
                                // does not advance STT, so the next sub-row reuses the same count.
                                if (valueIsPlus.Trim().IndexOf("_") > -1)
                                {
                                    sheet.Cells[iTplRow + j - 1, colSTT - 1].Text = "";
                                    continue;
                                }
                                // For example, STT "1.2" gives "1.3", and a plain STT "2" gives
                                // "2.1".
                                if (STT.IndexOf(".") > 0)
                                {
                                    sheet.Cells[iTplRow + j - 1, colSTT - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                    sheet.Cells[iTplRow + j - 1, colSTT - 1].Text = STT.Split('.')[0] + "." +              
                                        (STT.Split('.')[1].ConvertToInt(0) + 1);
                                }
                                else
                                {
                                    sheet.Cells[iTplRow + j - 1, colSTT - 1].HorizontalAlignment = CellHorizontalAlignment.Left;
                                    sheet.Cells[iTplRow + j - 1, colSTT - 1].Text = STT.ConvertToInt(0) + ".1";
                                   }
                            }
                            if (!HTKKFormater.isNullString(sheet.Cells[iTplRow + j - 1, colSTT - 1].Text))
                                STT = sheet.Cells[iTplRow + j - 1, colSTT - 1].Text;
                        }
                    }
                   
                }  

                // Cleared only after a full pass without exceptions, so the template seed runs
                // again if the first pass threw.
                isFirtLoad = false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Zeroes column AE on the sub-rows of the first table on the second sheet whose AL value
        /// falls under a deleted key, then renumbers through ButtonClick_1. It returns true; any
        /// exception is logged and rethrown.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];
                HTKKCMCTableInfo tbInfo = ToKhaiInfo.SheetInfos[1].Tables[0];
                int colDocumentType2 = HTKKFile.ColumnLettersToIndex("AE");
                int colDate = HTKKFile.ColumnLettersToIndex("AL");

                // The dictionary is emptied before GetRowDelete so that only keys gathered by this
                // call are processed.
                deletedInvoiceKeys = new Dictionary<string, string>();
                GetRowDelete(winFpSpread, ToKhaiInfo);
                foreach (KeyValuePair<string, string> item in deletedInvoiceKeys)
                {
                    string[] arrCell = new string[2] { "0", "0" };
                    // Keys with neither "." nor "_" are whole-number rows and are skipped.
                    if (item.Key.IndexOf(".") == -1 && item.Key.IndexOf("_") == -1)
                    {
                        continue;
                    }
                    if (item.Key.IndexOf(".") > -1)
                    {
                        arrCell = item.Key.Split('.');
                    }
                    // When a key holds both separators, the "_" split replaces the "." split, and
                    // only arrCell[0] is used below.
                    if (item.Key.IndexOf("_") > -1)
                    {
                        arrCell = item.Key.Split('_');
                    }
                    for (int j = 0; j < tbInfo.RowsValues.Count; j++)
                    {
                        string valueSTT = GeneralFunctions.GetValueCustom(sheet, tbInfo.Location.DataLocationTemplateRowStart + j, colDate, "0");
                        if (HTKKFormater.isNullString(valueSTT))
                        {
                            continue;
                        }
                        // For key "3.2", arrCell[0] is "3": AL values "3", "3.1" and "3_1" match,
                        // while "31.1" does not, because a separator must follow the prefix.
                        if (!(valueSTT == arrCell[0] || valueSTT.StartsWith(arrCell[0] + ".") || valueSTT.StartsWith(arrCell[0] + "_")))
                        {
                            continue;
                        }
                        // Only dotted sub-rows are zeroed. The formula is removed first so that
                        // the 0 written next is not recomputed.
                        if (valueSTT.IndexOf(".") > -1)
                        {
                            sheet.Cells[(tbInfo.Location.DataLocationTemplateRowStart + j) - 1, colDocumentType2 - 1].Formula = "";
                            sheet.Cells[(tbInfo.Location.DataLocationTemplateRowStart + j) - 1, colDocumentType2 - 1].Value = 0;
                        }
                    }
                }
                deletedInvoiceKeys = new Dictionary<string, string>();
                // Column index 1 is neither checkbox column, so ButtonClick_1 skips the I/J
                // exclusion step and only renumbers.
                ButtonClick_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, 1, 1);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        
    }
}
