/*
 * Supports a tax-declaration form on a FarPoint Spread control, working on two areas of its first
 * sheet that the code calls CT22 and CT23. The two lookups load key-to-text lists from XML files.
 * AutoBindData_0 fills the sheet from period variables when a newly established entity is
 * declared. CellChange_0 reacts to edits in column R by refilling column Y through XuLyCT22_ct5.
 * Validate_0 marks bad CT23 rows and a missing declaration date in pink, then colours the first
 * tab by the worst level found. Every public method logs its exceptions through HTKKFile.Log; only
 * isValidDuLieuTK rethrows them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml;
using System.IO;
using System.Windows.Forms;

using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

using FarPoint.Win.Spread;


namespace TAX.HTKK.Business
{
    public class Mbai01Nckt225
    {
        #region Properties
        /// <summary>
        /// Splits the cell id 'R_45' with GeneralFunctions.ArrayCellId, recomputed on every read;
        /// callers use element 0 as the sheet column and element 1 as the sheet row.
        /// </summary>
        private int[] CellId_CT22_ct4
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_CT22_ct4);
            }
        }
        /// <summary>
        /// Same split for 'Y_45', the column that XuLyCT22_ct5 writes and Validate_0 reads.
        /// </summary>
        private int[] CellId_CT22_ct5
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_CT22_ct5);
            }
        }

        /// <summary>
        /// Zero-based sheet column of letter C: every sheet access in this class subtracts one from
        /// ColumnLettersToIndex.
        /// </summary>
        private int idxCT23_ColC
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("C") - 1;
            }
        }
        /// <summary>
        /// Zero-based column R, the third test value of a CT23 row.
        /// </summary>
        private int idxCT23_ColR
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("R") - 1;
            }
        }
        /// <summary>
        /// Zero-based column Y; errors on the AB value of a CT23 row are also marked on this
        /// column.
        /// </summary>
        private int idxCT23_ColY
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("Y") - 1;
            }
        }

        /// <summary>
        /// Text ids behind the CellId_CT22 properties; changing them moves the cells that
        /// CellChange_0, XuLyCT22_ct5 and Validate_0 work on.
        /// </summary>
        private string cellId_CT22_ct4 = "R_45";
        private string cellId_CT22_ct5 = "Y_45";
        #endregion

        #region Custom functions

        #region DANHMUC

        /// <summary>
        /// Builds a key-to-text lookup from each Item element's Value attribute split on '###': for
        /// 'A###B###C' the key is A and the value is B, and the rest is dropped. A Value without
        /// the separator is skipped, and for a repeated key the first entry wins. Returns null when
        /// the file does not exist, or after logging when loading or reading fails, such as an Item
        /// with no Value attribute.
        /// </summary>
        public Dictionary<String, String> GetDMMucLePhiMonBaiCT22(String pathFile)
        {
            try
            {
                string path = pathFile;
                Dictionary<String, String[]> dicError = new Dictionary<String, String[]>();
                Dictionary<String, String> dicMucLePhiMonBaiCT22 = new Dictionary<string, string>();

                XmlDocument xDoc = new XmlDocument();
                // Checked before Load so that a missing file returns null without an exception
                // being logged.
                if (!File.Exists(path)) return null;

                xDoc.Load(path);
                XmlNodeList xNodeList = xDoc.GetElementsByTagName("Item");
                foreach (XmlNode xNode in xNodeList)
                {
                    string strValue = xNode.Attributes["Value"].Value;
                    // The pattern has no regex special characters, so the split is on the literal
                    // text '###'.
                    string[] arrItemContent = System.Text.RegularExpressions.Regex.Split(strValue, "###");
                    if (arrItemContent.Length > 1)
                    {
                        string key = arrItemContent[0];
                        string value = arrItemContent[1];
                        // them vao danh muc
                        if (!dicMucLePhiMonBaiCT22.ContainsKey(key)) dicMucLePhiMonBaiCT22.Add(key, value);
                    }
                }

                return dicMucLePhiMonBaiCT22;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Same parsing as GetDMMucLePhiMonBaiCT22, returned in its own dictionary for the file
        /// passed in.
        /// </summary>
        public Dictionary<String, String> GetDMMucLePhiMonBaiCT23(String pathFile)
        {
            try
            {
                string path = pathFile;
                Dictionary<String, String[]> dicError = new Dictionary<String, String[]>();
                Dictionary<String, String> dicMucLePhiMonBaiCT23 = new Dictionary<string, string>();

                XmlDocument xDoc = new XmlDocument();
                if (!File.Exists(path)) return null;

                xDoc.Load(path);
                XmlNodeList xNodeList = xDoc.GetElementsByTagName("Item");
                foreach (XmlNode xNode in xNodeList)
                {
                    string strValue = xNode.Attributes["Value"].Value;
                    string[] arrItemContent = System.Text.RegularExpressions.Regex.Split(strValue, "###");
                    if (arrItemContent.Length > 1)
                    {
                        string key = arrItemContent[0];
                        string value = arrItemContent[1];
                        // them vao danh muc
                        if (!dicMucLePhiMonBaiCT23.ContainsKey(key)) dicMucLePhiMonBaiCT23.Add(key, value);
                    }
                }

                return dicMucLePhiMonBaiCT23;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        #endregion

        #region Define

        /// <summary>
        /// Acts only when PeriodInfo.dicVar has entries, and then needs both the CoSoMoiThanhLap
        /// and NgayThanhLap keys; a missing key throws KeyNotFoundException, which is logged, and
        /// nothing after it is written. Writes the flag into column R of sheet row 19. For a newly
        /// established entity it fills the row 31 counters, marks row 34 and locks the official
        /// declaration date cell; otherwise it only clears row 34.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];

                int ColumnR = HTKKFile.ColumnLettersToIndex("R");

                // One-based row number; RowStart - 1 addresses sheet row 19.
                int RowStart = 20;
                if (PeriodInfo.dicVar.Count > 0)
                {
                    // Convert.ToBoolean accepts a bool or a 'True'/'False' string; other text
                    // throws and is logged.
                    bool b_IsCoSoMoiThanhLap = Convert.ToBoolean(PeriodInfo.dicVar["CoSoMoiThanhLap"]);
                    string s_NgayThanhLap = (string)PeriodInfo.dicVar["NgayThanhLap"];

                    sViewTK.Cells[RowStart - 1, ColumnR - 1].Value = b_IsCoSoMoiThanhLap;

                    // Null when no static cell has this path; the newly-established branch then
                    // throws at the lock step, after rows 31 and 34 are already written.
                    HTKKCMCCellInfo tmpInfo = sInfoTK.StaticCells.Find(cellTmp => cellTmp.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayLapTKChinhThuc"));
                    
                    if (b_IsCoSoMoiThanhLap == true)
                    {
                        // Columns E and F of row 31 are set as a pair: a SoLan above zero gives
                        // E=0 and F=1, any other gives E=1 and F=0.
                        if (ConvertHelpers.ConvertToDouble1(PeriodInfo.SoLan) > 0)
                        {
                            // The formula is cleared before the text is set, so C and D hold the
                            // constant 0 rather than a formula result.
                            sViewTK.Cells[31, HTKKFile.ColumnLettersToIndex("C") - 1].Formula = "";
                            sViewTK.Cells[31, HTKKFile.ColumnLettersToIndex("C") - 1].Text = "0";
                            sViewTK.Cells[31, HTKKFile.ColumnLettersToIndex("D") - 1].Formula = "";
                            sViewTK.Cells[31, HTKKFile.ColumnLettersToIndex("D") - 1].Text = "0";
                            sViewTK.Cells[31, HTKKFile.ColumnLettersToIndex("E") - 1].Text = "0";
                            sViewTK.Cells[31, HTKKFile.ColumnLettersToIndex("F") - 1].Text = "1";
                        }
                        else
                        {
                            sViewTK.Cells[31, HTKKFile.ColumnLettersToIndex("C") - 1].Formula = "";
                            sViewTK.Cells[31, HTKKFile.ColumnLettersToIndex("C") - 1].Text = "0";
                            sViewTK.Cells[31, HTKKFile.ColumnLettersToIndex("D") - 1].Formula = "";
                            sViewTK.Cells[31, HTKKFile.ColumnLettersToIndex("D") - 1].Text = "0";
                            sViewTK.Cells[31, HTKKFile.ColumnLettersToIndex("E") - 1].Text = "1";
                            sViewTK.Cells[31, HTKKFile.ColumnLettersToIndex("F") - 1].Text = "0";
                        }
                        // Row 34 gets the mark in K and, in M, the establishment date taken from
                        // the period variables.
                        sViewTK.Cells[34, HTKKFile.ColumnLettersToIndex("K") - 1].Text = "x";
                        sViewTK.Cells[34, HTKKFile.ColumnLettersToIndex("M") - 1].Text = s_NgayThanhLap;
                        
                        // The official declaration date cell is locked and tinted light blue.
                        sViewTK.Cells[tmpInfo.CellTemplate.RowIndex - 1, tmpInfo.CellTemplate.ColIndex - 1].Locked = true;
                        sViewTK.Cells[tmpInfo.CellTemplate.RowIndex - 1, tmpInfo.CellTemplate.ColIndex - 1].BackColor = System.Drawing.Color.FromArgb(233, 245, 254);
                    }
                    else
                    {
                        // For an existing entity only the mark and the date on row 34 are cleared;
                        // row 31 is left as it is.
                        sViewTK.Cells[34, HTKKFile.ColumnLettersToIndex("K") - 1].Text = "";
                        sViewTK.Cells[34, HTKKFile.ColumnLettersToIndex("M") - 1].Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles an edit on the first sheet. iRow and iCol arrive one above the sheet's
        /// zero-based indices, so iCol - 1 is compared with column R and iRow - 1 is passed on. An
        /// edit in column R on any row before the end of the CT23 table (template start row plus
        /// row count) refills that row's column Y through XuLyCT22_ct5. Other edits do nothing.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int currActiveSheet = winFpSpread.ActiveSheetIndex;
                // Table info is read before the active-sheet check, so a declaration without a
                // first table throws and is logged whatever sheet is active.
                HTKKCMCSheetInfo SheetInfoTK = ToKhaiInfo.SheetInfos[0];
               
                HTKKCMCTableInfo tableInfoCT23 = SheetInfoTK.Tables[0];
                HTKKCMCDataLocation dataLocationInfoCT23 = tableInfoCT23.Location;
                int RowStart_CT23 = dataLocationInfoCT23.DataLocationTemplateRowStart;
                List<HTKKCMCRowValue> listRowCT23 = tableInfoCT23.RowsValues;
              
                if (currActiveSheet == 0)
                {
                    SheetView sViewTK = winFpSpread.Sheets[0];
                 
                    #region CT22
                    if (iCol - 1 == CellId_CT22_ct4[0] && iRow < RowStart_CT23 + listRowCT23.Count)
                    {
                        XuLyCT22_ct5(sViewTK, (int)iRow - 1);
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int activeColumn = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int activeRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int currActiveSheet = winFpSpread.ActiveSheetIndex;
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
               
               
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        // Kiểm tra dữ liệu hợp lệ
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 catches its own exceptions and shows its outcome as cell and tab
                // colours, so this returns true whenever Validate_0 returns; only an exception
                // escaping it is logged here and rethrown.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks the CT23 rows and the official declaration date on the first sheet. Each bad cell
        /// is turned pink with a message read from the sheet, and marks are removed from good ones.
        /// level starts at levelWarning[0], or 0 when that key is absent. This method only raises
        /// it to 2, so a yellow tab can come only from a level 1 passed in.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfoTK = ToKhaiInfo.SheetInfos[0];
                int level = 0;

                levelWarning.TryGetValue(0, out level);

                int colG = HTKKFile.ColumnLettersToIndex("G");
                // Messages come from sheet cells: E_15's text is used for every required-field
                // error, E_18's for a tax code that fails its check.
                string msgG_15 = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_15"));
                string msgG_17 = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_17"));
                string msgY_18 = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_18"));

                double valueCT22_RowCT4 = ConvertHelpers.ConvertToDouble1(sViewTK.Cells[CellId_CT22_ct4[1], CellId_CT22_ct4[0]].Value);
                double valueCT22_RowCT5 = ConvertHelpers.ConvertToDouble1(sViewTK.Cells[CellId_CT22_ct5[1], CellId_CT22_ct5[0]].Value);
                // The R_20 cell read as a bool; when true, every CT23 row is checked even if
                // HaveToValidateRow would let it be skipped.
                bool valueCT23 = ConvertHelpers.ConvertToBool(sViewTK.Cells[GeneralFunctions.ArrayCellId("R_20")[1], GeneralFunctions.ArrayCellId("R_20")[0]].Value);

                double maxValue = 0;

                if (valueCT22_RowCT4 > 1000000000)
                    maxValue = 3000000;
                else
                    maxValue = 2000000;

                #region CT23

                HTKKCMCTableInfo ct23TableInfo = sInfoTK.Tables[0];
                // Zero-based sheet row of the first CT23 data row; the loop walks as many rows as
                // the table holds values.
                int rowIdxStartCT23 = ct23TableInfo.Location.DataLocationTemplateRowStart - 1;
                // Sized by the table's cell definitions, but indices 0 to 4 are written, so the
                // table needs at least five cells or the loop throws and the tab turns pink.
                string[] rowTest = new string[ct23TableInfo.RowsInfo.Cells.Count];


                for (int rowIdx = 0; rowIdx < ct23TableInfo.RowsValues.Count; rowIdx++)
                {
                    // Test values in order: C, G, R and Y as displayed text, then AB.
                    rowTest[0] = sViewTK.Cells[rowIdxStartCT23 + rowIdx, idxCT23_ColC].Text;
                    rowTest[1] = sViewTK.Cells[rowIdxStartCT23 + rowIdx, colG - 1].Text;
                    rowTest[2] = sViewTK.Cells[rowIdxStartCT23 + rowIdx, idxCT23_ColR].Text;
                    rowTest[3] = sViewTK.Cells[rowIdxStartCT23 + rowIdx, idxCT23_ColY].Text;
                    // Uses Value and not Text; an empty AB cell reads as an empty string.
                    rowTest[4] = Convert.ToString(sViewTK.Cells[rowIdxStartCT23 + rowIdx, HTKKFile.ColumnLettersToIndex("AB") - 1].Value);
                    // A row that needs no validation while the R_20 flag is off has its marks
                    // removed from C, G, R and Y, so an emptied row loses errors left by an
                    // earlier run.
                    if (!GeneralFunctions.HaveToValidateRow(ct23TableInfo.RowsInfo, rowTest) && !valueCT23)
                    {
                        HTKKFile.RemoveValidate(sViewTK, rowIdxStartCT23 + rowIdx, idxCT23_ColC, false);
                        HTKKFile.RemoveValidate(sViewTK, rowIdxStartCT23 + rowIdx, idxCT23_ColY, false);
                        HTKKFile.RemoveValidate(sViewTK, rowIdxStartCT23 + rowIdx, colG - 1, false);
                        HTKKFile.RemoveValidate(sViewTK, rowIdxStartCT23 + rowIdx, idxCT23_ColR, false);
                    }
                    else
                    {
                        #region CT23 -  col C
                        // Column C may stay empty; any value must pass ValidateBase.CheckMaSoThue,
                        // or it is pinked with the E_18 message.
                        if (!String.IsNullOrEmpty(rowTest[0]))
                        {
                            if (!ValidateBase.CheckMaSoThue(rowTest[0]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowIdxStartCT23 + rowIdx, idxCT23_ColC, msgY_18, 0);
                                level = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sViewTK, rowIdxStartCT23 + rowIdx, idxCT23_ColC, false);
                        }
                        else
                            HTKKFile.RemoveValidate(sViewTK, rowIdxStartCT23 + rowIdx, idxCT23_ColC, false);
                        #endregion
                        #region  CT23 - col G
                        // Column G is required on every row that is validated.
                        if (string.IsNullOrEmpty(rowTest[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewTK, rowIdxStartCT23 + rowIdx, colG - 1, msgG_15, 0);
                            level = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sViewTK, rowIdxStartCT23 + rowIdx, colG - 1,false);
                        #endregion
                        #region CT23 - AB
                        // With the flag on, AB must hold a digit other than zero. Zeros are
                        // stripped first, so '0' or '000' counts as empty, while '100' becomes '1'
                        // and passes. The error is shown on column Y.
                        if (valueCT23 == true)
                        {
                            if (string.IsNullOrEmpty(rowTest[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowIdxStartCT23 + rowIdx, colG - 1, msgG_15, 0);
                                level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sViewTK, rowIdxStartCT23 + rowIdx, colG - 1, false);
                            }
                            if (ConvertHelpers.IsNullOrEmpty(rowTest[4].Replace("0", ""), ""))
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, rowIdxStartCT23 + rowIdx, idxCT23_ColY, msgG_15, 0);
                                level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sViewTK, rowIdxStartCT23 + rowIdx, idxCT23_ColY, false);
                            }
                        }
                        else
                        {
                            // With the flag off, G and AB become required once C, G or R holds
                            // anything. R is also stripped of zeros, so an R of '0' on its own
                            // does not start the check.
                            if (!string.IsNullOrEmpty(rowTest[0])
                             || !string.IsNullOrEmpty(rowTest[1])
                             || !string.IsNullOrEmpty(rowTest[2].Replace("0", "")))
                            {
                                if (string.IsNullOrEmpty(rowTest[1]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, rowIdxStartCT23 + rowIdx, colG - 1, msgG_15, 0);
                                    level = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sViewTK, rowIdxStartCT23 + rowIdx, colG - 1, false);
                                }
                                // Same zero-stripping rule for AB as in the flag-on branch, and
                                // the mark again goes on column Y.
                                if (string.IsNullOrEmpty(rowTest[4].Replace("0", "")))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, rowIdxStartCT23 + rowIdx, idxCT23_ColY, msgG_15, 0);
                                    level = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sViewTK, rowIdxStartCT23 + rowIdx, idxCT23_ColY, false);
                                }
                            }
                        }

                        #endregion
                    }
                }
                #endregion

                #region ky tinh thue
                HTKKCMCCellInfo cellInfo = sInfoTK.StaticCells.Find(cell => cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayLapTKChinhThuc"));
                // The official declaration date is always required. A static cell that is not
                // found makes cellInfo null, and the throw is logged and turns tab 0 pink.
                if (string.IsNullOrEmpty(sViewTK.Cells[cellInfo.CellTemplate.RowIndex - 1, cellInfo.CellTemplate.ColIndex - 1].Text))
                {
                    HTKKFile.SetNodeBackGroundPink(sViewTK, cellInfo.CellTemplate.RowIndex - 1
                        , cellInfo.CellTemplate.ColIndex - 1, msgG_15, 0);
                    level = 2;
                }
                #endregion


                // The tab colour follows level: 2 gives pink, 1 gives yellow, anything else gives
                // white.
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // Any failure, including a declaration date cell that cannot be found, leaves the
                // tab pink whatever level was reached.
                winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        
        #endregion

        #region NghiepVu

        #region CT22
        // CT22 - cột 4
        private void XuLyCT22_ct5(SheetView sViewTK, int iRow)
        {
            try
            {
                double value1 = Convert.ToDouble(sViewTK.Cells[iRow, CellId_CT22_ct4[0]].Value);

                double bigNumb = 1E+10;

                // Rows after index 44 only get a default: a zero or empty Y becomes 1,000,000, and
                // any other Y is kept. Up to row 44, Y is always overwritten: an R of 2E+10 is
                // above 1E+10 and gives 3,000,000, while an R of exactly 1E+10 gives 2,000,000.
                if (iRow > 44)
                {
                    if (ConvertHelpers.ConvertToDouble1(sViewTK.Cells[iRow, CellId_CT22_ct5[0]].Value) == 0)
                        sViewTK.Cells[iRow, CellId_CT22_ct5[0]].Value = 1000000;
                }
                else
                {
                    if (value1 > bigNumb)
                        sViewTK.Cells[iRow, CellId_CT22_ct5[0]].Value = 3000000;
                    else
                        sViewTK.Cells[iRow, CellId_CT22_ct5[0]].Value = 2000000;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #endregion
        #endregion

    }
}
