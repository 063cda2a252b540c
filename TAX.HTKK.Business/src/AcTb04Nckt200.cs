/*
 * Drives one declaration sheet whose first table lists change entries, using the first sheet and
 * first table of the declaration. AutoBindData_0 fills default cells, CellEditchange_0 turns the
 * text chosen in column C into its code in column AA, and Validate_0 marks empty or invalid
 * required cells and colours the sheet tab. GetDMLoaiThongTinThayDoi reads the change-type
 * catalogue from XML into dicDMLoaiTTTDTmp, which CellEditchange_0 searches. If the catalogue has
 * not been loaded, the search finds nothing and a non-empty column C entry leaves AA as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using System.IO;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public class AcTb04Nckt200
    {
        #region Biến toàn cục

        /// <summary>
        /// Maps each change-type code to its display text. It is filled by GetDMLoaiThongTinThayDoi
        /// and searched by value in CellEditchange_0, so it stays empty until the catalogue is
        /// loaded.
        /// </summary>
        Dictionary<string, string> dicDMLoaiTTTDTmp = new Dictionary<string, string>();

        /// <summary>
        /// Keeps every "###"-separated part of each catalogue item, keyed by its first part.
        /// GetDMLoaiThongTinThayDoi replaces the whole dictionary on each load.
        /// </summary>
        Dictionary<string, string[]> dicDMLoaiTTTD = new Dictionary<string, string[]>();

        /// <summary>
        /// Matched by exact string equality against the Path of the sheet's static cells to find
        /// the representative's cell in Validate_0.
        /// </summary>
        string pathCellNguoiDaiDien = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiDaiDien";

        /// <summary>
        /// Located the same way in AutoBindData_0 to find the notification-date cell that receives
        /// the declaration period text.
        /// </summary>
        string pathCellNgayTBDC = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayThongBao";

        string pathCellNgayTBPH = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayTBaoPHanhHDon";
        
        #endregion

        #region Properties

        /// <summary>
        /// Validate_0 indexes this as Cells[id[1], id[0]] with no adjustment, so element 0 is the
        /// column and element 1 the row, both zero-based.
        /// </summary>
        int[] CellId_NgayDaCoTB
        {
            get { return GeneralFunctions.ArrayCellId("F_30"); }
        }

        /// <summary>
        /// Subtracting one turns the letter position into the zero-based column used with
        /// sView.Cells; D, M and AA below follow the same rule.
        /// </summary>
        int idxCol_C
        {
            get { return HTKKFile.ColumnLettersToIndex("C") - 1; }
        }

        int idxCol_D
        {
            get { return HTKKFile.ColumnLettersToIndex("D") - 1; }
        }

        int idxCol_M
        {
            get { return HTKKFile.ColumnLettersToIndex("M") - 1; }
        }

        int idxCol_AA
        {
            get { return HTKKFile.ColumnLettersToIndex("AA") - 1; }
        }

        /// <summary>
        /// These footer positions assume a one-row table. AutoBindData_0 shifts their row by the
        /// table's extra rows.
        /// </summary>
        int[] CellId_DVCQTen
        {
            get { return GeneralFunctions.ArrayCellId("F_40"); }
        }

        int[] CellId_DVCQMaST
        {
            get { return GeneralFunctions.ArrayCellId("F_42"); }
        }

        int[] CellId_TenCQTTN
        {
            get { return GeneralFunctions.ArrayCellId("K_44"); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Thiết lập giá trị mặc định
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo,HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];

                // A null result means the template has no such static cell, and the write is
                // skipped.
                HTKKCMCCellInfo ngayDaCoTB = SheetInfo.StaticCells.Find(cell => cell.Path.Equals(pathCellNgayTBDC));
                if (ngayDaCoTB != null)
                {
                    // CellTemplate row and column are one-based, so both are reduced by one. The
                    // period text is written as it stands, with no date formatting.
                    sView.Cells[ngayDaCoTB.CellTemplate.RowIndex - 1, ngayDaCoTB.CellTemplate.ColIndex - 1].Text = PeriodInfo.kyKKhai;
                }
                // Each table row beyond the first pushes the footer down by one. For example, with
                // 3 rows a footer cell at template row r is written at row r + 2.
                int rowCount = SheetInfo.Tables[0].RowsValues.Count;
                sView.Cells[CellId_DVCQTen[1] + rowCount - 1, CellId_DVCQTen[0]].Text = HeaderInfo.TenDonViChuQuan;
                sView.Cells[CellId_DVCQMaST[1] + rowCount - 1, CellId_DVCQMaST[0]].Text = HeaderInfo.MaSoThueDonViChuQuan;

                // The tax office name is filled only when the sheet was not loaded from a data
                // file, so a saved value is not overwritten.
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile == false)
                {
                    sView.Cells[CellId_TenCQTTN[1] + rowCount - 1, CellId_TenCQTTN[0]].Text = TTinChung.tenCQTNoiNop;
                }

            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown, so the caller still sees the failure.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Xử lý sự kiện thay đổi giá trị cell
        /// </summary>
        public void CellEditchange_0(
            FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            ,HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table = SheetInfo.Tables[0];
                // These bounds are one-based and inclusive, which is why each cell access below
                // subtracts one. For example, a start of 20 with 3 rows gives rows 20 to 22.
                int startRow = table.Location.DataLocationTemplateRowStart;
                int endRow = startRow + table.RowsValues.Count - 1;
                string error_E = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21"));

                if (iRow >= startRow && iRow <= endRow)
                {
                    // iCol is also one-based here, so it is reduced by one before it is compared
                    // with the zero-based column.
                    if ((iCol - 1) == idxCol_C)
                    {
                        List<string> lstValues = new List<string>();
                        // Collects the codes already present in column AA of every other table
                        // row, so a change type can be used by only one row.
                        for (int rIndex = startRow; rIndex <= endRow; rIndex++)
                        {
                            if (rIndex != iRow && HTKKFormater.isNullString(sView.Cells[rIndex - 1, idxCol_AA].Text)== false)
                                lstValues.Add(sView.Cells[rIndex - 1, idxCol_AA].Text);
                        }

                        // Despite its name, this holds the column C display text that was just
                        // edited, not the AA code.
                        string val_AA = sView.Cells[(int)iRow - 1, idxCol_C].Text;
                        if (HTKKFormater.isNullString(val_AA) == true)
                        {
                            // Clearing the display text also clears its code.
                            sView.Cells[(int)iRow - 1, idxCol_AA].ResetValue();
                        }
                        else
                        {
                            // Reverse lookup from display text to code. The first match wins. If
                            // that code is already used in another row, the AA cell is cleared.
                            foreach (KeyValuePair<string, string> item in dicDMLoaiTTTDTmp)
                            {
                                if (item.Value.Equals(val_AA))
                                {
                                    if (lstValues.Contains(item.Key))
                                    {
                                        sView.Cells[(int)iRow - 1, idxCol_AA].ResetValue();
                                        break;
                                    }
                                    else
                                    {
                                        sView.Cells[(int)iRow - 1, idxCol_AA].Text = item.Key;
                                        break;
                                    }
                                }
                                else
                                    continue;
                            }
                        }
                    }
                }   
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Kiểm tra tính hợp lệ dữ liệu tờ khai
        /// </summary>
        public bool isValidDuLieuTK(
            FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , HTKKHeaderInfo HeaderInfo
            , Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 reports problems only by colouring cells and the tab, so this
                // method returns true unless an exception occurs.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Kiểm tra dữ liệu tờ khai
        /// </summary>
        public void Validate_0(
            FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            ,HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , Dictionary<int, int> levelWarning)
        {
            try
            {
                int intLevelWarning = 0;
                // If key 0 is missing, the level stays 0. The level is only ever raised to 2 below
                // and is never written back to the dictionary.
                levelWarning.TryGetValue(0, out intLevelWarning);

                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];

                string error_0071 = HTKKFile.GetMessage("0071");
                string error_E = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
                string error_E_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));

                #region Kiểm tra đã có thông tin
                //Kiểm tra Ngày đã có thông báo phát hành hóa đơn
                string ngayDaCoTB = sView.Cells[CellId_NgayDaCoTB[1],CellId_NgayDaCoTB[0]].Text.Trim();
                DateTime ngayThangTB;
                // The check has three outcomes: an empty value gets the required-field message, a
                // value not in dd/MM/yyyy form gets message 0071, and a parsed date goes on to the
                // period comparison.
                if (HTKKFormater.isNullString(ngayDaCoTB))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_NgayDaCoTB[1], CellId_NgayDaCoTB[0], error_E, 0);
                    intLevelWarning = 2;
                }
                else if (!HTKKFormater.IsDateTime(ngayDaCoTB, "dd/MM/yyyy", out ngayThangTB))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_NgayDaCoTB[1], CellId_NgayDaCoTB[0], error_0071, 0);
                    intLevelWarning = 2;
                }
                else
                {
                    DateTime ngayThangKyKKhai;
                    // The notification date must fall strictly before the declaration period date.
                    // For example, 15/03 against a period of 15/03 is flagged.
                    HTKKFormater.IsDateTime(PeriodInfo.kyKKhai, "dd/MM/yyyy", out ngayThangKyKKhai);
                    if (DateTime.Compare(ngayThangTB, ngayThangKyKKhai) >= 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_NgayDaCoTB[1], CellId_NgayDaCoTB[0], error_E_1, 0);
                        intLevelWarning = 2;
                    }
                    else if (ngayThangTB >= new DateTime(1900, 1, 1))
                        HTKKFile.RemoveValidate(sView, CellId_NgayDaCoTB[1], CellId_NgayDaCoTB[0], false);
                }

                #region Bảng hóa đơn

                HTKKCMCTableInfo table = SheetInfo.Tables[0];
                // Converted to a zero-based row here, unlike CellEditchange_0, which keeps
                // one-based rows and subtracts per access.
                int startRow = table.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rowInfo = table.RowsInfo;
                // The array is sized by the template's cell count, but only the first four slots
                // are filled. The template must therefore define at least four cells.
                string[] cellValues = new string[rowInfo.Cells.Count];
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    cellValues[0] = sView.Cells[startRow + i, idxCol_C].Text.Trim();
                    cellValues[1] = sView.Cells[startRow + i, idxCol_D].Text.Trim();
                    cellValues[2] = sView.Cells[startRow + i, idxCol_M].Text.Trim();
                    cellValues[3] = sView.Cells[startRow + i, idxCol_AA].Text.Trim();

                    // Rows that HaveToValidateRow treats as unused are skipped after their D and M
                    // marks are cleared. Any mark on column C is left unchanged.
                    bool isRow = GeneralFunctions.HaveToValidateRow(rowInfo, cellValues);
                    if (!isRow)
                    {
                        HTKKFile.RemoveValidate(sView, startRow + i, idxCol_D, false);
                        HTKKFile.RemoveValidate(sView, startRow + i, idxCol_M, false);
                        continue;
                    }
                    // Columns C, D and M are each required on a used row. Column AA is not
                    // checked.
                    if (HTKKFormater.isNullString(cellValues[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + i, idxCol_C, error_E, 0);
                        intLevelWarning = 2;
                    }
                    else HTKKFile.RemoveValidate(sView, startRow + i, idxCol_C, false);
                    if (HTKKFormater.isNullString(cellValues[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + i, idxCol_D, error_E, 0);
                        intLevelWarning = 2;
                    }
                    else HTKKFile.RemoveValidate(sView, startRow + i, idxCol_D, false);
                    if (HTKKFormater.isNullString(cellValues[2]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, startRow + i, idxCol_M, error_E, 0);
                        intLevelWarning = 2;
                    }
                    else HTKKFile.RemoveValidate(sView, startRow + i, idxCol_M, false);
                }

                #endregion

                #region Người đại diện
                // The check runs only if the template defines the representative cell. Its
                // one-based position is converted in the same way as in AutoBindData_0.
                HTKKCMCCellInfo nguoiDaiDien = SheetInfo.StaticCells.Find(cell => cell.Path.Equals(pathCellNguoiDaiDien));
                if (nguoiDaiDien != null)
                {
                    string value = sView.Cells[nguoiDaiDien.CellTemplate.RowIndex - 1, nguoiDaiDien.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(value))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, nguoiDaiDien.CellTemplate.RowIndex - 1, nguoiDaiDien.CellTemplate.ColIndex - 1, error_E, 0);
                        intLevelWarning = 2;
                    }
                    else HTKKFile.RemoveValidate(sView, nguoiDaiDien.CellTemplate.RowIndex - 1, nguoiDaiDien.CellTemplate.ColIndex - 1, false);
                }
                #endregion

                #endregion
                // Level 2 colours the tab pink. Level 1 can only come from the caller's
                // dictionary, because this method never sets it, and it gives yellow. Any other
                // level gives white.
                if (intLevelWarning == 2) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (intLevelWarning == 1) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Lấy danh mục Mã loại thông tin thay đổi
        /// </summary>
        public Dictionary<string, string> GetDMLoaiThongTinThayDoi(string pathFile)
        {
            try
            {
                // After one load with at least one item, the cached map is returned and pathFile
                // is ignored. A catalogue with no items is read again on every call.
                if (dicDMLoaiTTTDTmp.Count > 0) return dicDMLoaiTTTDTmp;

                Dictionary<string, string[]> lst = new Dictionary<string, string[]>();
                Dictionary<string, string> lstView = new Dictionary<string, string>();

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(pathFile);

                XmlNodeList elemList = xmlDoc.GetElementsByTagName("Item");
                foreach (XmlNode node in elemList)
                {
                    // For example, a Value of "A###Text###X" gives code "A" and display text
                    // "Text", and all three parts are kept. An item with no Value attribute or no
                    // "###" throws, and so does a repeated code.
                    string strValue = node.Attributes["Value"].Value;
                    string[] arrValue = System.Text.RegularExpressions.Regex.Split(strValue, "###");

                    string id = arrValue[0];
                    string strCombine = arrValue[1];

                    lstView.Add(id, strCombine);
                    lst.Add(id, arrValue);
                }

                // Both caches are replaced only after the whole file has parsed, so a failure
                // part-way leaves the previous contents in place.
                dicDMLoaiTTTD = lst;
                dicDMLoaiTTTDTmp = lstView;

                return lstView;
            }
            catch (Exception ex) { HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); return null; }
        }


        #endregion
    }
}
