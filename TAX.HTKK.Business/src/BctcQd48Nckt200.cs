/*
 * Validates, recalculates and pre-fills a multi-sheet spreadsheet form, and writes signer fields
 * into the exported XML header. isValidDuLieuTK runs the sheet 0 and sheet 4 checks, which mark
 * bad cells pink with a message and recolour each sheet's tab. The ButtonClick and CellChange
 * handlers keep the lock on cell T11 in step with the D_11 checkbox and rebuild the AH/AM formulas
 * on sheet 4. AutoBindData_0 must run before AutoBindData_1 to _3: it sets the shared
 * isExitDataFile flag, and when no data file exists for the current year, each sheet copies last
 * year's values into its carry-over column.
 */
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Entity;
using System.Xml;
using System.IO;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using System.Reflection;
namespace TAX.HTKK.Business
{
    public class BctcQd48Nckt200
    {
        /// <summary>
        /// Kiểm tra chỉ tiêu bên tờ khai chính
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, 
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Each check runs only when the form has that sheet; the result is shown as cell
                // marks and tab colours, not in the return value.
                if (ToKhaiInfo.SheetInfos[0] != null)
                    Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
                if (ToKhaiInfo.SheetInfos[4] != null)
                Validate_4(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            }
            catch (Exception ex)
            {
                // Errors are logged and then rethrown, so the caller sees the failure rather than
                // a false return.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
            // Reached whenever neither check throws, even if cells were marked as errors.
            return true;
        }

        /// <summary>
        /// Kiểm tra dữ liệu sheet DTTN
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iNumberLevel = 0;
                // Starts from the level the caller recorded for sheet 0; if key 0 is missing,
                // TryGetValue leaves the level at 0.
                levelWarning.TryGetValue(0, out iNumberLevel);
                SheetView sheet = winFpSpread.Sheets[0];              
                // Row index 10 is the zero-based index of sheet row 11. The column helper's result
                // is reduced by one to get a zero-based column.
                if (ConvertHelpers.ConvertToBool(sheet.Cells[10, HTKKFile.ColumnLettersToIndex("D") - 1].Value))
                {
                    // T11 is required only while D11 is ticked; an empty T11 is marked with
                    // message E_27 and raises the level to 2.
                    if (string.IsNullOrEmpty(sheet.Cells[10, HTKKFile.ColumnLettersToIndex("T") - 1].Text))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, 10, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_27")), 0);
                        iNumberLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, 10, HTKKFile.ColumnLettersToIndex("T") - 1, false);
                    }
                }
                else
                {
                    // With D11 unticked, any earlier mark on T11 is cleared, whatever T11 holds.
                    HTKKFile.RemoveValidate(sheet, 10, HTKKFile.ColumnLettersToIndex("T") - 1, false);
                }

                // Level 2 always turns the tab pink. Level 1 only turns a white tab yellow, so an
                // existing pink stays. Level 0 resets the tab to white.
                if (iNumberLevel == 2 && winFpSpread.TabStrip[0].BackColor != System.Drawing.Color.Pink)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (iNumberLevel == 1 && winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.White)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else if (iNumberLevel == 0)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

         public void Validate_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // The level is declared outside the row loop, so after any row sets it to 2 it
                // stays 2 for every later row in the same call.
                int iNumberLevel = 0;
                SheetView sheet = winFpSpread.Sheets[4];
                // Covers sheet rows 144 to 163 (zero-based i - 1), except rows 149 and 157.
                for (int i = 144; i < 164; i++)
                {
                    if (i != 149 && i != 157)
                    {
                        // An empty or non-numeric cell is read as zero.
                        float CtieuR; float.TryParse(sheet.Cells[i - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text, out CtieuR);
                        float CtieuV; float.TryParse(sheet.Cells[i - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Text, out CtieuV);
                        float CtieuAM; float.TryParse(sheet.Cells[i - 1, HTKKFile.ColumnLettersToIndex("AM") - 1].Text, out CtieuAM);
                        float CtieuAH; float.TryParse(sheet.Cells[i - 1, HTKKFile.ColumnLettersToIndex("AH") - 1].Text, out CtieuAH);
                        // AH and AM may not both be nonzero on a row. For example, AH = 50 with AM
                        // = 0 passes, but AH = 50 with AM = 10 marks both cells with E_292.
                        if (CtieuAM != 0 && CtieuAH != 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, i - 1, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_292")), 0);
                            iNumberLevel = 2;
                            HTKKFile.SetNodeBackGroundPink(sheet, i - 1, HTKKFile.ColumnLettersToIndex("AH") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_292")), 0);
                            iNumberLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, i - 1, HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                            HTKKFile.RemoveValidate(sheet, i - 1, HTKKFile.ColumnLettersToIndex("AH") - 1, false);

                        }
                        // R and V follow the same rule: a nonzero value is allowed in only one of
                        // them per row.
                        if (CtieuR != 0 && CtieuV != 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, i - 1, HTKKFile.ColumnLettersToIndex("R") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_292")), 0);
                            iNumberLevel = 2;
                            HTKKFile.SetNodeBackGroundPink(sheet, i - 1, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_292")), 0);
                            iNumberLevel = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sheet, i - 1, HTKKFile.ColumnLettersToIndex("R") - 1, false);
                            HTKKFile.RemoveValidate(sheet, i - 1, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                        }
                        // The tab colour is recomputed after every row, using the same level rules
                        // as sheet 0, so the last row checked decides the colour.
                        if (iNumberLevel == 2 && winFpSpread.TabStrip[4].BackColor != System.Drawing.Color.Pink)
                            winFpSpread.TabStrip[4].BackColor = System.Drawing.Color.Pink;
                        else if (iNumberLevel == 1 && winFpSpread.TabStrip[4].BackColor == System.Drawing.Color.White)
                            winFpSpread.TabStrip[4].BackColor = System.Drawing.Color.Yellow;
                        else if (iNumberLevel == 0)
                            winFpSpread.TabStrip[4].BackColor = System.Drawing.Color.White;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #region Spread
        /// <summary>
        /// Báo tăng nhanh
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                // cellId holds the zero-based column at index 0 and the row at index 1, as the
                // comparison below shows; both are passed to GetValueCustom plus one.
                int[] cellId = GeneralFunctions.ArrayCellId("D_11");
                string checkBaoTangNhanh = GeneralFunctions.GetValueCustom(sheet, cellId[1] + 1, cellId[0] + 1, "2");
                // Only a click on the D_11 cell changes anything; clicks elsewhere on the sheet do
                // nothing.
                if (idxCol == cellId[0] && idxRow == cellId[1])
                {
                    // Convert.ToBoolean accepts only "True" or "False" in any case; other text
                    // throws and goes to the catch.
                    sheet.Cells[10, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = !Convert.ToBoolean(checkBaoTangNhanh);
                    // Unticking locks T11 and also clears it, so a stale value is not left behind
                    // in a locked cell.
                    if (!Convert.ToBoolean(checkBaoTangNhanh))
                        sheet.Cells[10, HTKKFile.ColumnLettersToIndex("T") - 1].Text = "";
                }
               

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Cell Change

        public void CellChange_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[4];
                // These indexes are in the helper's numbering, which matches iCol directly; cell
                // access subtracts one.
                int colAH = HTKKFile.ColumnLettersToIndex("AH");
                int colAM = HTKKFile.ColumnLettersToIndex("AM");
                int colR = HTKKFile.ColumnLettersToIndex("R");
                int colV = HTKKFile.ColumnLettersToIndex("V");

                int colZ = HTKKFile.ColumnLettersToIndex("Z");
                int colAD = HTKKFile.ColumnLettersToIndex("AD");
                // ### is replaced with the one-based row number. With R=100, V=30, Z=0 and AD=20
                // the net is 50, so AH=50 and AM=0. With AD=200 the net is -130, so AH=0 and
                // AM=130. At most one of the pair is ever nonzero, matching the Validate_4 rule.
                string formulaAH = "IF(R###-V###+Z###-AD###>0,R###-V###+Z###-AD###,0)";
                string formulaAM = "IF(R###-V###+Z###-AD###>0,0,ABS(R###-V###+Z###-AD###))";


                // Editing any input of the net amount rewrites both result formulas for that row.
                if (iCol == colR || iCol == colV || iCol == colZ || iCol == colAD)
                {
                    sheet.Cells[(int)iRow - 1, colAH - 1].Formula = formulaAH.Replace("###", iRow.ToString());
                    sheet.Cells[(int)iRow - 1, colAM - 1].Formula = formulaAM.Replace("###", iRow.ToString());
                }
                // When the user types into AH or AM directly, that cell's formula is removed so
                // the typed value stands.
                if (iCol == colAH || iCol == colAM)
                {
                    sheet.Cells[(int)iRow - 1, (int)iCol - 1].Formula = "";
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// Set only by AutoBindData_0 and never reset to false in this class; AutoBindData_1 to _3
        /// read it.
        /// </summary>
        bool isExitDataFile = false;
        #region autoBindData

        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                int[] cellId = GeneralFunctions.ArrayCellId("D_11");
                string checkBaoTangNhanh = GeneralFunctions.GetValueCustom(sheet, cellId[1] + 1, cellId[0] + 1, "2");
                // The lock on T11 is restored from the D_11 checkbox when data is bound, as in
                // ButtonClick_0.
                sheet.Cells[10, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = !Convert.ToBoolean(checkBaoTangNhanh);
                // The path has the form DATAFILES\mst\DataFile_year_version.xml, with dots and
                // underscores removed from the version. For example, version 2.0.1 becomes
                // _201.xml. A non-numeric Nam makes int.Parse throw.
                String fileName = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[0].DataFile;
                fileName = fileName + "_" + int.Parse(PeriodInfo.Nam) + "";              
                fileName = fileName + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                if (File.Exists(fileName))
                    isExitDataFile = true;
                // Prior-year values are loaded only when this year's file does not exist yet, so
                // saved data is not overwritten.
                if (!isExitDataFile)
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, 
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Depends on AutoBindData_0 having already set the flag for this instance.
                if (!isExitDataFile)
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, 1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                if (!isExitDataFile)
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, 2);                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                if (!isExitDataFile)
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, 3);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            int sheetIndex)
        {
            try
            {
                String fileName = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                // Uses the previous year (Nam - 1) with the same name pattern as AutoBindData_0.
                fileName = fileName + "_" + (int.Parse(PeriodInfo.Nam) - 1) + "";
                fileName = fileName + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";

                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int preColCode = 0, colIndex = 0;
                // Sheet 4 gets no carry-over and returns before any file is read.
                if (sheetIndex == 4) return;
                if (sheetIndex == 0|| sheetIndex == 2 || sheetIndex == 3)
                {
                    preColCode = HTKKFile.ColumnLettersToIndex("W");
                    colIndex = HTKKFile.ColumnLettersToIndex("R");
                } 
                if (sheetIndex == 1)
                {
                    preColCode = HTKKFile.ColumnLettersToIndex("J");
                    colIndex = HTKKFile.ColumnLettersToIndex("I");
                }
                
                // Without a previous-year file nothing is copied and the cells keep their current
                // values.
                if (File.Exists(fileName))
                {
                    HTKKCMCSheetInfo existSheetInfo = new HTKKCMCSheetInfo();
                    existSheetInfo.GetDetailSheetInfo(fileName);
                    for (int j = 0; j < existSheetInfo.StaticCells.Count; j++)
                    {
                        // Only saved cells whose column equals the source column are copied. Each
                        // one's one-based RowIndex is reduced by one and its value is written as a
                        // double.
                        if (Convert.ToInt32(existSheetInfo.StaticCells[j].CellTemplate.ColIndex) == colIndex)
                        {
                            sheet.Cells[Convert.ToInt32(existSheetInfo.StaticCells[j].CellTemplate.RowIndex) - 1, preColCode - 1].Value = ConvertHelpers.ConvertToDouble(existSheetInfo.StaticCells[j].Value);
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
        #endregion

        #region Export Header XML
        public void ExportHeaderXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                List<HTKKCMCCellInfo> lstStaticCell = ToKhaiInfo.SheetInfos[0].StaticCells;
                String giamdocValue = "";
                String ngayKy = "";
                foreach (HTKKCMCCellInfo cellInfo in lstStaticCell)
                {
                    // The signing date is taken from the ngayLap cell. After the slashes are
                    // removed it must be exactly 8 characters, read as ddMMyyyy and rewritten as
                    // yyyy-MM-dd. Any other length leaves ngayKy empty.
                    if (cellInfo.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayLap")
                    {
                        String tmpNgayKy = cellInfo.Value;
                        tmpNgayKy = tmpNgayKy.Replace("/", "");
                        if(tmpNgayKy.Length ==8)
                            ngayKy = tmpNgayKy.Substring(4, 4) + "-" + tmpNgayKy.Substring(2, 2) + "-" + tmpNgayKy.Substring(0, 2);
                    }
                    // If several cells share this path, the last one read wins.
                    if (cellInfo.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/giamDoc")
                        giamdocValue = cellInfo.Value;
                }
                XmlNode nodeTTin = xmlNode.SelectSingleNode("HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue");
                // A missing TKhaiThue node makes this line throw, which goes to the catch.
                XmlNode nodeNguoiKy = nodeTTin.SelectSingleNode("nguoiKy");
                XmlNode nodengayKy = nodeTTin.SelectSingleNode("ngayKy");
                // Absent nguoiKy or ngayKy elements are skipped rather than created.
                if (nodeNguoiKy != null)
                    nodeNguoiKy.InnerText = giamdocValue;
                if (nodengayKy != null)
                    nodengayKy.InnerText = ngayKy;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this one logs errors without rethrowing them, so the
                // caller gets no exception.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
