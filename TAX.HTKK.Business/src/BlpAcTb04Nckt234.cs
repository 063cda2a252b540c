/*
 * Drives one sheet of a FarPoint Spread form. It fills header cells when the form opens, keeps a
 * code column in step with a type chosen in column C, and checks required cells before the form is
 * accepted. GetDMLoaiThongTinThayDoiBLP loads a code-to-display catalog from an XML file into a
 * cached dictionary, and CellEditchange_0 reads that cache. So the catalog must be loaded first,
 * or edits in column C write no code. Validation marks each failing cell pink with a message,
 * clears marks on cells that pass, and colours sheet 0's tab by the worst level found.
 */
using FarPoint.Win.Spread;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using System.Reflection;
using static TAX.HTKK.Utilities.Core.HTKKFile;
using System.Windows.Forms;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Its only state is the cached catalog dictionaries; every cell position below is recomputed
    /// from a name or from the form metadata each time it is read.
    /// </summary>
    public class BlpAcTb04Nckt234
    {
        /// <summary>
        /// Levels compared against levelCurrent in Validate_0, where higher is worse: the tab turns
        /// pink for 2 and yellow for 1.
        /// </summary>
        private const int SPREAD_ERROR = 2;
        private const int SPREAD_WARNING = 1;

        /// <summary>
        /// Maps catalog code to display text and is filled by GetDMLoaiThongTinThayDoiBLP. Once it
        /// is non-empty, the catalog counts as loaded and later calls return it without rereading
        /// the file.
        /// </summary>
        Dictionary<string, string> dicDMLoaiTTTDTmp = new Dictionary<string, string>();
        /// <summary>
        /// Maps catalog code to every ###-separated part of its Value attribute; it is replaced
        /// together with dicDMLoaiTTTDTmp.
        /// </summary>
        Dictionary<string, string[]> dicDMLoaiTTTD = new Dictionary<string, string[]>();
        /// <summary>
        /// XML paths matched against the Path of the sheet's static cells to find their template
        /// positions.
        /// </summary>
        string pathCellNguoiDaiDien = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiDaiDien";
        string pathCellNgayTBDC = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayThongBao";
        string pathCellNgayTBPH = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayTBaoPHanhHDon";

        /// <summary>
        /// Cell ids are used as [column, row] when passed to sView.Cells; this one is read without
        /// any table-size offset.
        /// </summary>
        int[] CellId_NgayDaCoTB => GeneralFunctions.ArrayCellId("F_30");
        /// <summary>
        /// Zero-based column indexes, matching how CellEditchange_0 compares them with iCol - 1.
        /// </summary>
        int idxCol_C => HTKKFile.ColumnLettersToIndex("C") - 1;
        int idxCol_D => HTKKFile.ColumnLettersToIndex("D") - 1;
        int idxCol_M => HTKKFile.ColumnLettersToIndex("M") - 1;
        int idxCol_AA => HTKKFile.ColumnLettersToIndex("AA") - 1;

        /// <summary>
        /// AutoBindData_0 moves these rows down by the table's row count less one, so with 3 table
        /// rows each is written two rows below its id.
        /// </summary>
        int[] CellId_DVCQTen => GeneralFunctions.ArrayCellId("F_40");
        int[] CellId_DVCQMaST => GeneralFunctions.ArrayCellId("F_42");
        int[] CellId_TenCQTTN => GeneralFunctions.ArrayCellId("K_44");
        #region Bind du lieu ban dau
        /// <summary>
        /// Writes the period, the managing unit's name and tax code, and the receiving tax office
        /// into the sheet; any exception is logged and rethrown to the caller.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region Anything before
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                #endregion

                #region Cell to bind data
                //1. Ngày thông báo
                HTKKCMCCellInfo cellInfo = sheetInfo.StaticCells.Find(cell => cell.Path.Equals(pathCellNgayTBDC));
                if (cellInfo != null)
                {
                    // Template positions are one-based, hence the -1 on both axes; the cell is
                    // left untouched when no static cell has this path.
                    sView.Cells[cellInfo.CellTemplate.RowIndex-1, cellInfo.CellTemplate.ColIndex-1].Text = PeriodInfo.kyKKhai;
                }
                //2. Đơn vị chủ quản - tên
                int total = sheetInfo.Tables[0].RowsValues.Count;
                sView.Cells[CellId_DVCQTen[1] + total - 1, CellId_DVCQTen[0]].Text = HeaderInfo.TenDonViChuQuan;
                //3. Đơn vị chủ quản - mã số thuế
                sView.Cells[CellId_DVCQMaST[1] + total - 1, CellId_DVCQMaST[0]].Text = HeaderInfo.MaSoThueDonViChuQuan;
                //4. CQT thu nhận
                if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile)
                {
                    // Written only when the form was not loaded from a data file, so a tax office
                    // read from the file is kept.
                    sView.Cells[CellId_TenCQTTN[1] + total - 1, CellId_TenCQTTN[0]].Text = TTinChung.tenCQTNoiNop;
                }

                #endregion

            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc); throw exc;
            }
        }
        #endregion
        #region Ham chuyen thong tin
        /// <summary>
        /// Reacts to an edit at one-based iRow and iCol. Only column C edits inside the table rows
        /// matter, and they set or clear the code in column AA of the same row.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                var sView = winFpSpread.Sheets[0];
                #region Anything before
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int firstRow = tableInfo.Location.DataLocationTemplateRowStart;
                // firstRow and lastRow are one-based sheet rows covering every row value of the
                // table, which is why the cells below are read at index - 1.
                int lastRow = firstRow + tableInfo.RowsValues.Count - 1;
                string messageNotChooseRow = sView.GetMessage(GeneralFunctions.ArrayCellId("E_21"));
                #endregion
                #region Chuyen thong du lieu
                if (iRow >= firstRow && iRow <= lastRow)
                {
                    if (iCol - 1 == idxCol_C)
                    {
                        List<string> listExistsD3 = new List<string>();
                        // Gathers every non-empty code already in column AA across the table,
                        // including the edited row.
                        for (int ii = firstRow; ii <= lastRow; ii++)
                        {
                            if (!HTKKFormater.isNullString(sView.Cells[ii - 1, idxCol_AA].Text))
                                listExistsD3.Add(sView.Cells[ii - 1, idxCol_AA].Text);
                        }
                        string tt3 = sView.Cells[(int)iRow - 1, idxCol_C].Text;
                        if (HTKKFormater.isNullString(tt3))
                        {
                            // Clearing the type in column C also clears its code.
                            sView.Cells[(int)iRow - 1, idxCol_AA].ResetValue();
                        }
                        else
                        {
                            // Reverse lookup from display text to code in the cached catalog; the
                            // first matching entry wins. If nothing matches, or the catalog was
                            // never loaded, column AA is left as it was. Example: with {"01":
                            // "A"}, choosing "A" writes "01" when no row holds "01" yet.
                            foreach (KeyValuePair<string, string> kvp in dicDMLoaiTTTDTmp)
                                if (kvp.Value.Equals(tt3))
                                {
                                    // A code already used on another row is not written again, so
                                    // each code appears at most once in column AA; the cell is
                                    // cleared rather than keeping another type's code. The scan
                                    // includes the current row, so reselecting the same type
                                    // leaves its code untouched.
                                    if (listExistsD3.Contains(kvp.Key))
                                    {
                                        if (sView.Cells[(int)iRow - 1, idxCol_AA].Text != kvp.Key)
                                            sView.Cells[(int)iRow - 1, idxCol_AA].ResetValue();
                                    }
                                    else
                                    {
                                        sView.Cells[(int)iRow - 1, idxCol_AA].Text = kvp.Key;
                                    }
                                    break;
                                }
                        }
                    }
                }
                #endregion

            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc); throw exc;
            }
        }

        #endregion
        #region validate du lieu
        /// <summary>
        /// Returns true whenever Validate_0 finishes without throwing; the outcome of the checks
        /// shows on the sheet and its tab, not in the return value.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc); throw exc;
            }
        }
        /// <summary>
        /// Checks the notice date, the required table columns and the representative. levelWarning
        /// is only read: its entry 0 seeds the starting level, and a missing entry starts at 0. So
        /// with {0: 1} and no errors, the tab ends yellow.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelCurrent = 0;
                levelWarning.TryGetValue(0, out levelCurrent);

                var sView = winFpSpread.Sheets[0];
                var sheetInfo = ToKhaiInfo.SheetInfos[0];

                string messageNotFormat = GetMessage("0071");
                string messageNullPrint = sView.GetMessage(GeneralFunctions.ArrayCellId("E_20"));
                string messageCheckD2 = sView.GetMessage(GeneralFunctions.ArrayCellId("E_22"));

                #region Validate ngay dn tb
                // The date must be present, must parse as dd/MM/yyyy and must be no later than the
                // period date. An equal date passes, because only Compare > 0 fails.
                string txtvngay = sView.Cells[CellId_NgayDaCoTB[1], CellId_NgayDaCoTB[0]].Text.Trim();
                DateTime ngay_cu;
                if (HTKKFormater.isNullString(txtvngay))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_NgayDaCoTB[1], CellId_NgayDaCoTB[0], messageNullPrint, 0);
                    levelCurrent = SPREAD_ERROR;
                }
                else if (!HTKKFormater.IsDateTime(txtvngay, "dd/MM/yyyy", out ngay_cu))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_NgayDaCoTB[1], CellId_NgayDaCoTB[0], messageNotFormat, 0);
                    levelCurrent = SPREAD_ERROR;
                }
                else
                {
                    DateTime from;
                    HTKKFormater.IsDateTime(PeriodInfo.kyKKhai, "dd/MM/yyyy", out from);
                    if (DateTime.Compare(ngay_cu, from) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_NgayDaCoTB[1], CellId_NgayDaCoTB[0], messageCheckD2, 0);
                        levelCurrent = SPREAD_ERROR;
                    }
                    else
                    {
                        // A date before 1900-01-01 is neither flagged nor unmarked, so any earlier
                        // mark on the cell stays.
                        if (ngay_cu >= new DateTime(1900, 1, 1)) HTKKFile.RemoveValidate(sView, CellId_NgayDaCoTB[1], CellId_NgayDaCoTB[0], false);
                    }
                }
                #endregion
                #region validate table
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                // Zero-based first data row; the loop index ii walks one sheet row per row value.
                int start_row = tableInfo.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rowInfo = tableInfo.RowsInfo;
                // Sized by the row template's cell count while its first four slots are filled
                // below, so the template needs at least four cells.
                string[] s = new string[rowInfo.Cells.Count];
                //row validate lại
                for (int ii = 0; ii < tableInfo.RowsValues.Count; ii++)
                {
                    s[0] = sView.Cells[start_row + ii, idxCol_C].Text.Trim();
                    s[1] = sView.Cells[start_row + ii, idxCol_D].Text.Trim();
                    s[2] = sView.Cells[start_row + ii, idxCol_M].Text.Trim();
                    s[3] = sView.Cells[start_row + ii, idxCol_AA].Text.Trim();

                    // Rows that HaveToValidateRow treats as empty are skipped after only their D
                    // and M marks are removed.
                    bool hasData = GeneralFunctions.HaveToValidateRow(rowInfo, s);
                    if (!hasData)
                    {
                        HTKKFile.RemoveValidate(sView, start_row + ii, idxCol_D, false);
                        HTKKFile.RemoveValidate(sView, start_row + ii, idxCol_M, false);
                        continue;
                    }
                    // Columns C, D and M are each required on a row with data; AA is only passed
                    // to HaveToValidateRow and is not checked itself.
                    if (HTKKFormater.isNullString(s[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, start_row + ii, idxCol_C, messageNullPrint, 0);
                        levelCurrent = SPREAD_ERROR;
                    }
                    else HTKKFile.RemoveValidate(sView, start_row + ii, idxCol_C, false);

                    if (HTKKFormater.isNullString(s[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, start_row + ii, idxCol_D, messageNullPrint, 0);
                        levelCurrent = SPREAD_ERROR;
                    }
                    else HTKKFile.RemoveValidate(sView, start_row + ii, idxCol_D, false);

                    if (HTKKFormater.isNullString(s[2]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, start_row + ii, idxCol_M, messageNullPrint, 0);
                        levelCurrent = SPREAD_ERROR;
                    }
                    else HTKKFile.RemoveValidate(sView, start_row + ii, idxCol_M, false);
                }
                #endregion
                #region validate người đại diện
                HTKKCMCCellInfo nguoiDaiDienCell = sheetInfo.StaticCells.Find(cell => cell.Path.Equals(pathCellNguoiDaiDien));
                // Skipped entirely when the sheet has no static cell at this path.
                if (nguoiDaiDienCell != null)
                {
                    string nguoiDaiDien = sView.Cells[nguoiDaiDienCell.CellTemplate.RowIndex - 1, nguoiDaiDienCell.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(nguoiDaiDien))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, nguoiDaiDienCell.CellTemplate.RowIndex - 1, nguoiDaiDienCell.CellTemplate.ColIndex - 1, messageNullPrint, 0);
                        levelCurrent = SPREAD_ERROR;
                    }
                    else HTKKFile.RemoveValidate(sView, nguoiDaiDienCell.CellTemplate.RowIndex - 1, nguoiDaiDienCell.CellTemplate.ColIndex - 1, false);
                }
                #endregion
                // Any error outranks the starting warning level, and a level other than 1 or 2
                // gives a white tab.
                if (levelCurrent == SPREAD_ERROR) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelCurrent == SPREAD_WARNING) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc); throw exc;
            }
        } 
        #endregion

        #region Dich vu GT
        /// <summary>
        /// Loads the catalog once and caches it; later calls return the cache and ignore pathFile.
        /// </summary>
        public Dictionary<string, string> GetDMLoaiThongTinThayDoiBLP(string pathFile)
        {
            try
            {
                if (dicDMLoaiTTTDTmp.Count > 0) return dicDMLoaiTTTDTmp;
                Dictionary<string, string[]> _dicDMLoaiTTTD = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMLoaiTTTDData = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver keeps XmlDocument from fetching external DTDs or entities while
                // loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(pathFile);

                // Every Item element anywhere in the document becomes one entry. Its Value is
                // split on the literal ###, so "01###Text" gives key "01" and display "Text"; any
                // extra parts are kept only in the full array.
                XmlNodeList nodes = xmlDoc.GetElementsByTagName("Item");
                foreach (XmlNode node in nodes)
                {
                    string value = node.Attributes["Value"].Value;
                    string[] s = Regex.Split(value, "###");
                    string key = s[0];
                    string display = s[1];
                    // Add throws on a repeated key, and a Value with no ### or a missing Value
                    // attribute also throws. Any of these ends in the catch, which logs and
                    // returns null.
                    dicDMLoaiTTTDData.Add(key, display);
                    _dicDMLoaiTTTD.Add(key, s);
                }
                // Both caches are replaced only after the whole file has been read, so a failed
                // load leaves them empty and the next call reads the file again.
                dicDMLoaiTTTD = _dicDMLoaiTTTD;
                dicDMLoaiTTTDTmp = dicDMLoaiTTTDData;
                return dicDMLoaiTTTDData;
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
                return null;
            }
        }
        #endregion
    }
}
