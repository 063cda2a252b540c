/**
 * Mã hàm: LPMB01.TT80.NCKT251<br>
 * Bài bài toán: ban hành kèm theo mẫu LỆ PHÍ MÔN BÀI trong quyết toán năm<br>
 **/

namespace TAX.HTKK.Business
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Forms;
    using FarPoint.Win.Spread;
    using FarPoint.Win.Spread.CellType;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities;
    using TAX.HTKK.Utilities.Entity;
    using System.Xml;
    using System.IO;
    using System.Data.OleDb;
    using System.Text.RegularExpressions;
    using System.Reflection;

    /// <summary>
    /// Keeps two code lists read from XML files as caches, holds fixed cell positions, and offers
    /// hooks that take the spread and form info to fill, lock and validate sheet 0. AutoBindData_0
    /// and UpdateFormula_0 run ThayDoiTinhTheoCQT and then LockTheoCQT. CellChange_0 reacts to
    /// single edits. FinishImportXML reads the cached lists, so the GetDM methods must run before
    /// it.
    /// </summary>
    public class Ct22SheetHandler
    {
        /// <summary>
        /// Reads Item elements whose Value attribute holds parts split by "###". Only pairs whose
        /// first part parses to at least 500000 are kept, so "600000###text" is kept and
        /// "300000###text" is skipped. The result is cached in resultDicMB22, and later calls
        /// return the cache without reading pathFile, even when another path is passed.
        /// </summary>
        public Dictionary<string, string> GetDMMucLePhiMonBaiCT22(String pathFile)
        {
            try
            {
                // resultDicMB22 is created with its field, so only an empty cache leads to reading
                // the file.
                if (resultDicMB22 != null && resultDicMB22.Count > 0)
                {
                    return resultDicMB22;
                }

                string resourcepath = pathFile;
                XmlDocument xDoc = new XmlDocument();
                // A missing file returns null and leaves the cache empty, so the next call tries
                // the file again.
                if (!File.Exists(resourcepath))
                    return null;
                xDoc.Load(resourcepath);
                XmlNodeList lst = xDoc.GetElementsByTagName("Item");
                foreach (XmlNode node in lst)
                {
                    string itemValue = node.Attributes["Value"].Value;
                    String[] arrV = Regex.Split(itemValue, "###");
                    // A value without "###" splits into one part and throws at arrV[1], and a
                    // non-numeric first part throws in int.Parse. Both go to the catch, which
                    // returns null, but pairs already added stay cached and are returned by later
                    // calls.
                    if (arrV.Length > 0 && int.Parse(arrV[0]) >= 500000)
                    {
                        string key = arrV[0];
                        string value = arrV[1];
                        // With duplicate keys, the first text read is kept.
                        if (!resultDicMB22.ContainsKey(key))
                            resultDicMB22.Add(key, value);
                    }
                }
                return resultDicMB22;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Reads the file the same way as the sheet 22 list but with no numeric threshold, so every
        /// Item is kept and its first part need not be a number. The result is cached in
        /// resultDicMB23, which FinishImportXML uses to map imported keys.
        /// </summary>
        public Dictionary<string, string> GetDMMucLePhiMonBaiCT23(String pathFile)
        {
            try
            {
                if (resultDicMB23 != null && resultDicMB23.Count > 0)
                {
                    return resultDicMB23;
                }
                string resourcepath = pathFile;
                XmlDocument xDoc = new XmlDocument();
                if (!File.Exists(resourcepath))
                    return null;
                xDoc.Load(resourcepath);
                XmlNodeList lst = xDoc.GetElementsByTagName("Item");
                foreach (XmlNode node in lst)
                {
                    string itemValue = node.Attributes["Value"].Value;
                    String[] arrV = Regex.Split(itemValue, "###");
                    if (arrV.Length > 0)
                    {
                        string key = arrV[0];
                        string value = arrV[1];
                        if (!resultDicMB23.ContainsKey(key))
                            resultDicMB23.Add(key, value);
                    }
                }
                return resultDicMB23;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        
        /**********************************
        * khởi tạo dữ liệu cho bảng kê
        * Hàm này làm 2 việc:
        * - Set theo CQT đối với địa bàn
        * - Disable một số cột dữ liệu theo CQT
        **********************************/
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // LockTheoCQT runs second. In its locking branch it writes template defaults into
                // the static cells of the J_47 row, so those defaults replace anything written
                // here to the same cells.
                ThayDoiTinhTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo, PeriodInfo);
                LockTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                // Exceptions from either step are logged and not rethrown, so a failure in the
                // first step also skips the lock step.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// iRow and iCol are 1-based, as the -1 on every Cells access shows, and only edits on
        /// sheet 0 are handled.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // ColumnLettersToIndex returns 1-based numbers here, which is why 1 is subtracted
                // before each Cells access.
                int colCT23T = HTKKFile.ColumnLettersToIndex("AD") ;//cột tên người nộp thuế
                int colCT23MB22 = HTKKFile.ColumnLettersToIndex("AN");
                int col9 = HTKKFile.ColumnLettersToIndex("AA"); //cột mức lệ phí
                int col9_PH = HTKKFile.ColumnLettersToIndex("AO"); //cột mức lệ phí phần phân tích
                int col9_PT = HTKKFile.ColumnLettersToIndex("AC"); //cột mức lệ phí chính thức

                // Column AC is the only column this handler locks.
                List<int> lstColLock9 = new List<int>();
                lstColLock9.Add(col9_PT);

                int activeSheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];

                HTKKCMCDataLocation dataLocation = tableInfo.Location;
                long iStart = dataLocation.DataLocationTemplateRowStart;
                List<HTKKCMCRowValue> rowValue = tableInfo.RowsValues;
                #region Hoàn thiện dữ liệu bản kê tờ 22
                if (activeSheetIndex == 0)
                {
                    FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];
                    
                    // When column AD of the edited row is empty, column AN is cleared, and the
                    // branch below then writes 0 into column AC.
                    if (string.IsNullOrEmpty(sViewTK.Cells[((int)iRow) - 1, colCT23T - 1].Text))
                        sViewTK.Cells[((int)iRow) - 1, colCT23MB22 - 1].Text = "";

                    // cellCt09 holds the zero-based position of R_28, so adding 1 matches the
                    // 1-based iRow. Editing that cell re-runs lock state for the sheet, then the
                    // location fill and the office lock.
                    if (iRow == cellCt09[1] + 1)
                    {
                        GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                        ThayDoiTinhTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo, PeriodInfo);
                        LockTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo);
                    }
                    // col5 is already zero-based (Y minus 1), hence the +1 when comparing it with
                    // the 1-based iCol.
                    if (iCol == colCT23T || iCol == col5 + 1 || iCol == col9) //cột tên người nộp thuế, nhóm ngành nghề hoặc cột mức lệ phí
                    {
                        // Both branches lock AC the same way and differ only in the value. With
                        // text in AN, AC copies AO; otherwise AC is 0. For example, AN "x" and AO
                        // 500000 give AC 500000.
                        string name22 = sViewTK.Cells[(int)iRow - 1, colCT23MB22 - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(name22))
                        {
                            GeneralFunctions.LockUnLockCols(sViewTK, (int)iRow, lstColLock9, true, false);
                            sViewTK.Cells[((int)iRow) - 1, col9_PT - 1].Value = sViewTK.Cells[(int)iRow - 1, col9_PH - 1].Value;
                        }
                        else
                        {
                            GeneralFunctions.LockUnLockCols(sViewTK, (int)iRow, lstColLock9, true, false);
                            sViewTK.Cells[((int)iRow) - 1, col9_PT - 1].Value = 0;
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Cell-id arrays are used as zero-based pairs, with index 0 as the column and index 1 as
        /// the row in Cells[row, column].
        /// </summary>
        private int[] CellId_CT22_ct5 { get { return GeneralFunctions.ArrayCellId(cellId_CT22_ct5); } }
        private int[] CellId_CT22_ct6 { get { return GeneralFunctions.ArrayCellId(cellId_CT22_ct6); } }
        private String cellId_CT22_ct5 = "Y_47";
        private String cellId_CT22_ct6 = "AA_47";
        /// <summary>
        /// Zero-based indices of columns T, Y and AA, computed once per instance.
        /// </summary>
        private int idxCT23_ColT = HTKKFile.ColumnLettersToIndex("T") - 1;
        private int col5 = HTKKFile.ColumnLettersToIndex("Y") - 1;
        private int idxCT23_ColAA = HTKKFile.ColumnLettersToIndex("AA") - 1;
        private Dictionary<string, string[]> dicKSTmpMB22 = new Dictionary<string, string[]>();
        /// <summary>
        /// Caches filled by the GetDM methods and read by FinishImportXML. They live per instance,
        /// so a new handler reads the files again.
        /// </summary>
        private Dictionary<string, string> resultDicMB22 = new Dictionary<string, string>();
        private Dictionary<string, string[]> dicKSTmpMB23 = new Dictionary<string, string[]>();
        private Dictionary<string, string> resultDicMB23 = new Dictionary<string, string>();
        /// <summary>
        /// Sets column AA of zero-based row iRow. Rows past index 46 get 1000000 only when AA
        /// converts to 0, which keeps any nonzero amount. Other rows are overwritten from column Y:
        /// above 1e10 gives 3000000, otherwise 2000000. For example, 2e10 gives 3000000, and
        /// exactly 1e10 gives 2000000.
        /// </summary>
        private void XuLyCT22_ct5(FarPoint.Win.Spread.SheetView sViewTK, int iRow)
        {
            try
            {
                double value = Convert.ToDouble(sViewTK.Cells[iRow, CellId_CT22_ct5[0]].Value);
                double levelheSo1 = (double)1e+10;
                if (iRow > 46) //người nộp thuế là hộ kinh doanh, cá nhân
                {
                    double mLP = ConvertHelpers.ConvertToDouble1(sViewTK.Cells[iRow, CellId_CT22_ct6[0]].Value);
                    if (mLP == 0) sViewTK.Cells[iRow, CellId_CT22_ct6[0]].Value = 1000000;
                }
                else
                {
                    if (value > levelheSo1)
                        sViewTK.Cells[iRow, CellId_CT22_ct6[0]].Value = 3000000;
                    else
                        sViewTK.Cells[iRow, CellId_CT22_ct6[0]].Value = 2000000;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Only reads the active position and sheet info and writes nothing to the sheet; any
        /// exception is logged.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<String, int> DicSheet)
        {
            try
            {
                int activeColumnIdx = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int activeRowIdx = winFpSpread.ActiveSheet.ActiveRowIndex;
                int activeSheetIndex = winFpSpread.ActiveSheetIndex;
                FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /**************************************
         * Validate bảng kê tờ 22
         **************************************/
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 logs its own exceptions and never rethrows them, so this
                // always returns true unless logging itself throws. Failed rows are reported only
                // through cell colouring.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // The exception is logged and then passed on to the caller.
                throw ex;
            }
        }

        /// <summary>
        ///Validate bảng kê tờ 22
        /// </summary>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Checks each row of the first table for the tax code in column T and the province
            // code in column AL. Failing cells turn pink with messages taken from the E cells,
            // passing ones are cleared, and tab 0 is coloured by the final level.
            try
            {
                #region Dong body
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // Starts from the caller's level for key 0, or 0 when it is absent. The loop only
                // ever raises it to 2, so a caller's 1 gives a yellow tab when no row fails.
                int levelMessage = 0;
                levelWarning.TryGetValue(0, out levelMessage);
                int[] cellCt09 = GeneralFunctions.ArrayCellId("R_28");
                int col2 = HTKKFile.ColumnLettersToIndex("C");
                int col9 = HTKKFile.ColumnLettersToIndex("AA");
                int col9ML = HTKKFile.ColumnLettersToIndex("AO");
                int[] _cellTenTinh = GeneralFunctions.ArrayCellId("J_47");
                int[] _cellTenHuyen = GeneralFunctions.ArrayCellId("O_47");
                int col4 = HTKKFile.ColumnLettersToIndex("J");
                int col4_gioihan = HTKKFile.ColumnLettersToIndex("AL");
                int col5_ten = HTKKFile.ColumnLettersToIndex("O");
                int col5_gioihan = HTKKFile.ColumnLettersToIndex("AM");

                string message_MST = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15"));
                string message_MST5So = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17"));
                string message_MST10So = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18"));
                string message_Message_Tinh_TP = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                string message_Message_Huyen_QuanTX = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27"));
                string message_Message_Huyen_QuanTX1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
                double ct5 = ConvertHelpers.ConvertToDouble1(sView.Cells[CellId_CT22_ct5[1], CellId_CT22_ct5[0]].Value);
                double ct6 = ConvertHelpers.ConvertToDouble1(sView.Cells[CellId_CT22_ct6[1], CellId_CT22_ct6[0]].Value);
                bool isNam = ConvertHelpers.ConvertToBool(sView.Cells[cellCt09[1], cellCt09[0]].Value);
                #region 
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                HTKKCMCDataLocation location = table.Location;
                // DataLocationTemplateRowStart is 1-based, so iStart is the zero-based first data
                // row.
                int iStart = location.DataLocationTemplateRowStart - 1;
                HTKKCMCTTinChungInfo taxObject = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // With no cấp cục code, it returns before any row is checked and leaves the tab
                // colour as it was.
                if (string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc))
                    return;
                // dicTinhTP maps province name to code. maTinh is the first three characters of
                // the office code when they appear among its values; otherwise it is empty, which
                // turns off the province comparisons below. A code shorter than three characters
                // throws in Substring and is logged.
                string maTinh = HTKKWinDictionaryDiaDanh.dicTinhTP.ContainsValue(PeriodInfo.maCQTCapCuc.Substring(0, 3)) ? PeriodInfo.maCQTCapCuc.Substring(0, 3) : "";
                #endregion
                #region Start validate
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    string mst = sView.Cells[iStart + i, idxCT23_ColT].Text;
                    string isCheck = sView.Cells[iStart + i, col2 - 1].Text;
                    // A null cell converts to 0. Non-numeric text throws, so later rows and the
                    // tab colour are not updated, and the exception is logged.
                    double ct9 = Convert.ToDouble(sView.Cells[iStart + i, col5].Value);
                    double ct9_cot143 = Convert.ToDouble(sView.Cells[iStart + i, col9ML - 1].Value);
                    #region ct2 kiem tra dinh dang mst
                    // Checks run in order. Text in column C with T empty is flagged with the E_15
                    // message. A T value of any length but 5 goes to CheckMaSoThue, and a
                    // 5-character value goes to CheckMaSoThue5So; both failures use the E_18
                    // message. The mark is cleared only when all checks pass.
                    if (!string.IsNullOrEmpty(isCheck) && string.IsNullOrEmpty(mst))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iStart + i, idxCT23_ColT, message_MST, 0);
                        levelMessage = 2;
                    }
                    else if (!string.IsNullOrEmpty(mst) && mst.Length != 5 && !ValidateBase.CheckMaSoThue(mst))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iStart + i, idxCT23_ColT, message_MST10So, 0);
                        levelMessage = 2;
                    }
                    else if (!string.IsNullOrEmpty(mst) && mst.Length == 5 && !ValidateBase.CheckMaSoThue5So(mst))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, iStart + i, idxCT23_ColT, message_MST10So, 0);
                        levelMessage = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, iStart + i, idxCT23_ColT, false);
                    #endregion
                    #region xu ly kiem tra ma tinh cot DC Tinh (THUE)
                    // For cấp cục "82500" the province check is skipped, matching
                    // ThayDoiTinhTheoCQT, which leaves the location cells unlocked for that code.
                    if (PeriodInfo.maCQTCapCuc != "82500")
                    {
                        // Both branches compare column AL with maTinh and mark column J. They
                        // differ only in the message: E_26 when the quản lý code is set and
                        // differs from cấp cục, E_28 otherwise.
                        if (!string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy) &&
                           !string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc) &&
                           PeriodInfo.maCQTQuanLy != PeriodInfo.maCQTCapCuc
                        )
                        {
                            string maHuyen = HTKKWinDictionaryDiaDanh.dicQuanHuyen.ContainsKey(PeriodInfo.maCQTQuanLy) ? PeriodInfo.maCQTQuanLy : "";
                            string maTinh_dc1 = sView.Cells[iStart + i, col4_gioihan - 1].Text.Trim();
                            string maHuyen_dc2 = sView.Cells[iStart + i, col5_gioihan - 1].Text.Trim();
                            // An empty AL or an empty maTinh neither marks nor clears column J, so
                            // an earlier mark stays.
                            if (!string.IsNullOrEmpty(maTinh) && !string.IsNullOrEmpty(maTinh_dc1))
                            {
                                var maTinhChange = HTKKWinDictionaryDiaDanh.dicTinhTP.FirstOrDefault(x => x.Value == maTinh).Key;
                                // For example, AL "101" against maTinh "102" marks J, while equal
                                // codes clear it.
                                if (!string.IsNullOrEmpty(maTinh_dc1) && maTinh_dc1 != maTinh)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStart + i, col4 - 1, message_Message_Tinh_TP, 0);
                                    levelMessage = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, iStart + i, col4 - 1, false);
                                }

                            }
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc))
                            {
                                string maTinh_dc1 = sView.Cells[iStart + i, col4_gioihan - 1].Text.Trim();
                                if (!string.IsNullOrEmpty(maTinh) && !string.IsNullOrEmpty(maTinh_dc1))
                                {
                                    var maTinhChange = HTKKWinDictionaryDiaDanh.dicTinhTP.FirstOrDefault(x => x.Value == maTinh).Key;
                                    if (!string.IsNullOrEmpty(maTinh_dc1) && maTinh_dc1 != maTinh)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, iStart + i, col4 - 1, message_Message_Huyen_QuanTX1, 0);
                                        levelMessage = 2;
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sView, iStart + i, col4 - 1, false);
                                    }

                                }
                            }
                        }
                    }
                    #endregion
                }
                #endregion
                //cellwarning
                if (levelMessage == 2) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (levelMessage == 1) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // These hold the zero-based column and row of AA_47 and AO_47.
                int[] _CellId_CT22_ct5 = GeneralFunctions.ArrayCellId("AA_47");
                int[] _CellId_CT23AO_ct9 = GeneralFunctions.ArrayCellId("AO_47");

                int col9 = HTKKFile.ColumnLettersToIndex("AA");
                int col9AO = HTKKFile.ColumnLettersToIndex("AO");

                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                // Both dictionaries must already be loaded by the GetDM methods; with empty caches
                // every lookup misses and the cells get an empty string.
                if (ToKhaiInfo.SheetInfos[0].Tables.Count > 0)
                {
                    HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[0].Tables[0];
                    // The start row is 1-based, hence the -1 in the loop.
                    int iStart = table.Location.DataLocationTemplateRowStart;
                    for (int iCountRow = 0; iCountRow < table.RowsValues.Count; iCountRow++)
                    {
                        // After an import, each row's key in column AO is mapped through the sheet
                        // 23 list into column AA. An unknown key writes an empty string. A null AO
                        // value is read as an empty key.
                        string key = Convert.ToString(sView.Cells[iStart + iCountRow - 1, col9AO - 1].Value).Trim();
                        string value = resultDicMB23.ContainsKey(key) ? resultDicMB23[key] : "";
                        sView.Cells[iStart + iCountRow - 1, col9 - 1].Value = value;
                    }
                }

                // The single AO_47 key is mapped through the sheet 22 list into AA_47. If the
                // table starts at row 47, this replaces the value the loop wrote there from the
                // sheet 23 list.
                string key_result = Convert.ToString(sView.Cells[_CellId_CT23AO_ct9[1], _CellId_CT23AO_ct9[0]].Value).Trim();
                string value_result = resultDicMB22.ContainsKey(key_result) ? resultDicMB22[key_result] : "";
                sView.Cells[_CellId_CT22_ct5[1], _CellId_CT22_ct5[0]].Value = value_result;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // Logged, then passed on so the import caller sees the failure.
                throw ex;
            }
        }

        //addtionnal info
        int[] cellTenTinh = GeneralFunctions.ArrayCellId("J_47");
        /// <summary>
        /// Zero-based [column, row] positions of the name and code cells for province (J/AL) and
        /// district (O/AM) on row 47.
        /// </summary>
        int[] cellMaTinh = GeneralFunctions.ArrayCellId("AL_47");
        int[] cellTenHuyen = GeneralFunctions.ArrayCellId("O_47");
        int[] cellMaHuyen = GeneralFunctions.ArrayCellId("AM_47");
        int[] cellKhaiNuaNam = GeneralFunctions.ArrayCellId("J_30");
        

        /// <summary>
        /// R_28 is read as a boolean by LockTheoCQT and checked against edits in CellChange_0.
        /// </summary>
        int[] cellCt09 = GeneralFunctions.ArrayCellId("R_28");
        // Cau hinh thong tin bang 1
        int[] cellCt2_Bang1 = GeneralFunctions.ArrayCellId("C_47");
        int[] cellCt4_Bang1 = GeneralFunctions.ArrayCellId("T_47");
        int[] cellCt5_Bang1 = GeneralFunctions.ArrayCellId("Y_47");
        int[] cellCt6_Bang1 = GeneralFunctions.ArrayCellId("AA_47");
        int[] cellCt9_Bang1 = GeneralFunctions.ArrayCellId("AD_47");
        /// <summary>
        /// LockTheoCQT sets Z_33 to 1 when it locks the table 1 row and to 0 when it unlocks it.
        /// </summary>
        int[] cellKhoaBang1 = GeneralFunctions.ArrayCellId("Z_33");

        /// <summary>
        /// Has no try block, so exceptions reach the callers' catches; UpdateFormula_0 then returns
        /// false. Convert.ToBoolean reads null as false and throws on text other than true or
        /// false.
        /// </summary>
        public void LockTheoCQT(FarPoint.Win.Spread.SheetView sView, HTKKCMCTTinChungInfo TTinChung, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            HTKKCMCTTinChungInfo taxObject = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
            bool isNam = Convert.ToBoolean(sView.Cells[cellCt09[1], cellCt09[0]].Value);
            // Locks when the declared quản lý code is set and differs from the one returned by
            // GetHeaderInfo, or when both are equal and R_28 is true.
            if ((!string.IsNullOrEmpty(TTinChung.maCQTQuanLy) && taxObject.maCQTQuanLy != TTinChung.maCQTQuanLy)
                || (taxObject.maCQTQuanLy == TTinChung.maCQTQuanLy && isNam))
            {
                foreach (var item in ToKhaiInfo.SheetInfos[0].StaticCells)
                {
                    var cells = item;
                    // cellTenTinh[1] + 1 is the 1-based row of J_47, the form used by the template
                    // row index.
                    if (cells.CellTemplate.RowIndex == cellTenTinh[1] + 1)
                    {
                        sView.Cells[cellTenTinh[1], cells.CellTemplate.ColIndex - 1].Value = cells.DefaultValue;
                        // Each static cell on that row gets its template default and is locked.
                        GeneralFunctions.LockUnLockCol(sView, cellTenTinh[1] + 1, cells.CellTemplate.ColIndex, true, true);
                    }
                }
                sView.Cells[cellKhoaBang1[1], cellKhoaBang1[0]].Value = 1;              
            }
            else
            {
                foreach (var item in ToKhaiInfo.SheetInfos[0].StaticCells)
                {
                    var cells = item;
                    if (cells.CellTemplate.RowIndex == cellTenTinh[1] + 1)
                    {
                        // Only columns Y, AA and AD on that row are unlocked; other static cells
                        // keep their value and lock state.
                        if (cells.CellTemplate.ColIndex == cellCt5_Bang1[0] + 1 || cells.CellTemplate.ColIndex == cellCt6_Bang1[0] + 1 || cells.CellTemplate.ColIndex == cellCt9_Bang1[0] + 1)
                            GeneralFunctions.LockUnLockCol(sView, cellTenTinh[1] + 1, cells.CellTemplate.ColIndex, false, false);
                    }
                }
                sView.Cells[cellKhoaBang1[1], cellKhoaBang1[0]].Value = 0;
            }
        }

        /**
         * Update lại công thức theo QT chi tiết/theo CQT
        **/
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Runs the same two steps as AutoBindData_0 but returns false when either one
                // throws.
                ThayDoiTinhTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo, PeriodInfo);
                LockTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the province and district names and codes into row 47 from the tax office codes,
        /// and locks or unlocks the name cells.
        /// </summary>
        public void ThayDoiTinhTheoCQT(FarPoint.Win.Spread.SheetView sView, HTKKCMCTTinChungInfo TTinChung, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            int col4_gioihan = HTKKFile.ColumnLettersToIndex("J");
            int col4_gioihan_t = HTKKFile.ColumnLettersToIndex("AL");
            int col5_gioihan = HTKKFile.ColumnLettersToIndex("O");
            int col5_gioihan_t = HTKKFile.ColumnLettersToIndex("AM");

            HTKKCMCTTinChungInfo taxObject = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
            // For "82500", both name cells are unlocked and nothing is written.
            if (PeriodInfo.maCQTCapCuc == "82500")
            {
                GeneralFunctions.LockUnLockCol(sView, cellTenTinh[1] + 1, cellTenTinh[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sView, cellTenHuyen[1] + 1, cellTenHuyen[0] + 1, false, false);
            }
            else
            {
                // An empty cấp cục code returns with no change. A code shorter than three
                // characters throws in Substring, and the caller's catch handles it.
                if (string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc))
                    return;
                string maTinh = HTKKWinDictionaryDiaDanh.dicTinhTP.ContainsValue(PeriodInfo.maCQTCapCuc.Substring(0, 3)) ? PeriodInfo.maCQTCapCuc.Substring(0, 3) : "";
                if (!string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy) &&
                   !string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc) &&
                   PeriodInfo.maCQTQuanLy != PeriodInfo.maCQTCapCuc
                )
                {
                    // dicQuanHuyen maps district code to name. Both cells are filled and locked
                    // only when the quản lý code is a key there and maTinh is set; otherwise
                    // nothing is written or locked.
                    string maHuyen = HTKKWinDictionaryDiaDanh.dicQuanHuyen.ContainsKey(PeriodInfo.maCQTQuanLy) ? PeriodInfo.maCQTQuanLy : "";
                    if (!string.IsNullOrEmpty(maHuyen) && !string.IsNullOrEmpty(maTinh))
                    {
                        // Finds the entry whose code equals maTinh. Its Key, the name, goes to
                        // column J and the code goes to AL.
                        var maTinhChange = HTKKWinDictionaryDiaDanh.dicTinhTP.FirstOrDefault(x => x.Value == maTinh);
                        // tinh 
                        sView.Cells[cellTenTinh[1], cellTenTinh[0]].Text = maTinhChange.Key;
                        sView.Cells[cellMaTinh[1], cellMaTinh[0]].Text = maTinh;
                        sView.Cells[cellTenHuyen[1], cellTenHuyen[0]].Text = HTKKWinDictionaryDiaDanh.dicQuanHuyen[maHuyen];
                        sView.Cells[cellMaHuyen[1], cellMaHuyen[0]].Text = maHuyen;
                        GeneralFunctions.LockUnLockCol(sView, cellTenTinh[1] + 1, cellTenTinh[0] + 1, true, false);
                        GeneralFunctions.LockUnLockCol(sView, cellTenHuyen[1] + 1, cellTenHuyen[0] + 1, true, false);
                    }
                }
                else
                {
                    // When the codes are equal or the quản lý code is empty, only the province is
                    // filled and locked, and the district name cell is unlocked for entry.
                    if (!string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc))
                    {
                        var maTinhChange = HTKKWinDictionaryDiaDanh.dicTinhTP.FirstOrDefault(x => x.Value == maTinh);
                        sView.Cells[cellTenTinh[1], cellTenTinh[0]].Text = maTinhChange.Key;
                        sView.Cells[cellMaTinh[1], cellMaTinh[0]].Text = maTinh;
                        GeneralFunctions.LockUnLockCol(sView, cellTenTinh[1] + 1, cellTenTinh[0] + 1, true, false);
                        GeneralFunctions.LockUnLockCol(sView, cellTenHuyen[1] + 1, cellTenHuyen[0] + 1, false, false);
                    }
                }
            }
        }
    }
}
