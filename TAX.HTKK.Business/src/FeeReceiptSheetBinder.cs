/*
 * Backs the first sheet of a fee-receipt declaration grid, a FarPoint Spread sheet holding one
 * table of receipt rows. It reacts to key presses and cell edits, validates the rows and two
 * signature fields, and colours the sheet tab to show the result. A catalogue of fee-receipt
 * entries is read from an XML file by GetDMBienLaiPhi and kept in two dictionaries on the
 * instance. CellEditchange_0 and Validate_0 look codes up in that catalogue, so it must be loaded
 * before a filled-in code is edited or validated. Event handlers get 1-based row and column
 * numbers and convert them to the zero-based indexes that sView.Cells takes.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using System.Xml;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds the receipt catalogue loaded from XML and turns fixed column letters into cell indexes
    /// for the grid handlers below.
    /// </summary>
    public class FeeReceiptSheetBinder
    {
        /// <summary>
        /// Flat catalogue returned by GetDMBienLaiPhi, keyed by receipt code. Its value is the same
        /// code string. It also acts as the load cache: once it is non-empty, the XML file is not
        /// read again.
        /// </summary>
        private Dictionary<string, string> dicBLPTmp = new Dictionary<string, string>();
        /// <summary>
        /// Full catalogue: receipt code mapped to every "###"-separated part of its XML entry. Part
        /// 0 is passed to CheckMauSoBLP and part 2 fills the name column. It stays empty until
        /// GetDMBienLaiPhi succeeds, and lookups into it throw KeyNotFoundException for an unknown
        /// code.
        /// </summary>
        private Dictionary<string, string[]> dicBLP = new Dictionary<string, string[]>();

        /// <summary>
        /// XML paths that identify static cells in sheetInfo.StaticCells. Validate_0 finds the
        /// signer and report-maker cells by comparing these paths exactly.
        /// </summary>
        string pathNguoiKy = "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/nguoiKy";
        string pathNgayKy = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayKy";
        string pathNguoiLapBieu = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiLapBieu";

        /// <summary>
        /// Each column property gives HTKKFile.ColumnLettersToIndex minus one. Handlers compare the
        /// result with iCol - 1 and use it directly as a sView.Cells column index. The AI column is
        /// a second copy of the receipt code that is kept in step with column C.
        /// </summary>
        private int idxCol_MaBienLai { get { return (HTKKFile.ColumnLettersToIndex("C") - 1); } }
        private int idxCol_MaBienLai_hide { get { return (HTKKFile.ColumnLettersToIndex("AI") - 1); } }
        private int idxCol_TenBienLai { get { return (HTKKFile.ColumnLettersToIndex("D") - 1); } }
        private int idxCol_KyHieuMau { get { return (HTKKFile.ColumnLettersToIndex("O") - 1); } }
        private int idxCol_KyHieuBL { get { return (HTKKFile.ColumnLettersToIndex("S") - 1); } }
        private int idxCol_TuSo { get { return (HTKKFile.ColumnLettersToIndex("V") - 1); } }
        private int idxCol_DenSo { get { return (HTKKFile.ColumnLettersToIndex("Y") - 1); } }
        private int idxCol_SoLuong { get { return (HTKKFile.ColumnLettersToIndex("AA") - 1); } }

        #region PreBindData
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region AutoBindSheetData
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region KeyPress
        /// <summary>
        /// Sends key presses in the from-number and to-number columns of the data rows to
        /// GeneralFunctions.CompareKeycode. Other sheets, rows and columns are left alone. idxRow
        /// and idxCol are already zero-based here.
        /// </summary>
        public bool KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e) //Bắt phím nhấn
        {
            try
            {
                if (idxSheet == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    // Zero-based row range of the table. For example, DataLocationTemplateRowStart
                    // 10 with 3 rows gives indexes 9 to 11.
                    int iRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    int iRowEnd = iRowStart + tableInfo.RowsValues.Count - 1;
                    if (idxRow >= iRowStart && idxRow <= iRowEnd)
                    {
                        if (idxCol == idxCol_TuSo || idxCol == idxCol_DenSo)
                        {
                            GeneralFunctions.CompareKeycode(e, 1);
                        }
                    }
                }
                // Every path that does not throw returns false, whatever CompareKeycode did with
                // the event.
                return false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region OnCellEditChange
        /// <summary>
        /// Keeps the hidden code column, the name column and the form-symbol column in step with
        /// the receipt code typed in column C. Editing any other cell does nothing.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                                                                                                long iRow, long iCol) //Sự kiện thay đổi nội dung ô
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                // iRow is 1-based here, so the start row is not reduced. With
                // DataLocationTemplateRowStart 10 and 3 rows, iRow 10 to 12 qualify and are
                // addressed as cell row iRow - 1.
                int iRowStart = tableInfo.Location.DataLocationTemplateRowStart;
                int iRowEnd = iRowStart + tableInfo.RowsValues.Count - 1;
                if (iRow >= iRowStart && iRow <= iRowEnd)
                {
                    if (iCol - 1 == idxCol_MaBienLai)
                    {
                        String maBienLai = sView.Cells[(int)iRow - 1, idxCol_MaBienLai].Text;
                        // Clearing the code clears the three dependent cells, so no stale name or
                        // symbol stays behind.
                        if (HTKKFormater.isNullString(maBienLai))
                        {
                            sView.Cells[(int)iRow - 1, idxCol_MaBienLai_hide].ResetValue();
                            sView.Cells[(int)iRow - 1, idxCol_TenBienLai].ResetValue();
                            sView.Cells[(int)iRow - 1, idxCol_KyHieuMau].ResetValue();
                        }
                        else
                        {
                            sView.Cells[(int)iRow - 1, idxCol_MaBienLai_hide].Text = maBienLai;
                            // The name is part 2 of the catalogue entry. The code must exist in
                            // dicBLP, otherwise KeyNotFoundException is logged and rethrown, and
                            // only the hidden column has been updated by then.
                            sView.Cells[(int)iRow - 1, idxCol_TenBienLai].Text = dicBLP[maBienLai][2];
                            sView.Cells[(int)iRow - 1, idxCol_KyHieuMau].Text = maBienLai;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region OnLeaveCell
        public void LeaveCell_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            long iRow, long iCol, long iNewRow, long iNewCol) //Sự kiện dời khỏi ô
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region OnCellValueChanged
        /// <summary>
        /// Normalises a committed value in the symbol, form-symbol and number columns of a data
        /// row, then recomputes the quantity column from the from-number and to-number pair. Edits
        /// elsewhere are ignored.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            long iRow, long iCol) //Sự kiện thay đổi nội dung ô
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                // Here the range is zero-based and is compared with iRow - 1. That accepts the
                // same rows as CellEditchange_0, which uses a 1-based start instead.
                int iRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                int iRowEnd = iRowStart + tableInfo.RowsValues.Count - 1;
                if (iRow - 1 >= iRowStart && iRow - 1 <= iRowEnd)
                {
                    if (iCol - 1 == idxCol_KyHieuBL)
                    {
                        string sKyHieuBLP = sView.Cells[(int)iRow - 1, idxCol_KyHieuBL].Text;
                        // Writing the formatted symbol back changes the cell again. The result
                        // depends on FormatKyHieuBLP and is written even when the text is empty.
                        sView.Cells[(int)iRow - 1, idxCol_KyHieuBL].Text = GeneralFunctions.FormatKyHieuBLP(sKyHieuBLP);
                    }
                    else if (iCol - 1 == idxCol_KyHieuMau)
                    {
                        string sKyHieuMau = sView.Cells[(int)iRow - 1, idxCol_KyHieuMau].Text;
                        sView.Cells[(int)iRow - 1, idxCol_KyHieuMau].Text = sKyHieuMau.ToUpper();
                    }
                    else if (iCol - 1 == idxCol_TuSo || iCol - 1 == idxCol_DenSo)
                    {
                        // Reads whichever number column was edited. Only a non-empty value is
                        // reformatted, so a cleared cell stays empty.
                        string sSo1 = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        if (!HTKKFormater.isNullString(sSo1))
                        {
                            sView.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatSoHD(sSo1);
                        }
                        // Both numbers are read again after formatting, so the quantity uses the
                        // values as stored.
                        string sSoTu = sView.Cells[(int)iRow - 1, idxCol_TuSo].Text;
                        string sSoDen = sView.Cells[(int)iRow - 1, idxCol_DenSo].Text;
                        // If both numbers are present the quantity is set. If both are empty it is
                        // cleared. If only one is present, the quantity keeps its previous value.
                        if (!HTKKFormater.isNullString(sSoTu) && !HTKKFormater.isNullString(sSoDen))
                        {
                            double numSoTu = ConvertHelpers.ConvertToDouble(sSoTu);
                            double numSoDen = ConvertHelpers.ConvertToDouble(sSoDen);
                            // The formula is removed first so the quantity cell holds a plain
                            // value rather than a computed one.
                            sView.Cells[(int)iRow - 1, idxCol_SoLuong].ResetFormula();
                            // Quantity is an inclusive count. For example, 101 to 150 gives 150 -
                            // 101 + 1 = 50. A from-number of 0 with to-number 20 gives 20, and 0
                            // with 0 gives 0.
                            if (numSoTu == 0 && numSoDen == 0)
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].Value = 0;
                            else if ((numSoTu == 0 && numSoDen != 0))
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].Value = numSoDen;
                            else
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].Value = (numSoDen - numSoTu) + 1;
                        }
                        else
                            if(HTKKFormater.isNullString(sSoTu) && HTKKFormater.isNullString(sSoDen))
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].ResetValue();
                    }
                }


            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region isValidDuLieuTK
        /// <summary>
        /// Entry point for whole-declaration validation: sheet 0 first, then tabs flagged
        /// elsewhere.
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // This must run before the loop. Validate_0 may paint tab 0 white, and a level-2
                // entry for sheet 0 in levelWarning then turns it pink again.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                int id_sheet, level;
                foreach (KeyValuePair<int, int> entry in levelWarning)
                {
                    id_sheet = entry.Key;
                    level = entry.Value;
                    // Only level 2 changes a tab. Other levels leave the tab colour as it is.
                    if (level == 2)
                        if (winFpSpread.TabStrip[id_sheet].BackColor != Color.Pink)
                            winFpSpread.TabStrip[id_sheet].BackColor = Color.Pink;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #region ValidateSheet
        /// <summary>
        /// Checks every data row and the two signature cells, marking bad cells pink with a message
        /// from GetMessage, and finally colours tab 0. Each check that fails sets level to 2.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            string sSoBLP;
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // Starts at 0 and is only ever set to 2 below. The tab therefore ends pink if any
                // check failed and white otherwise.
                int level = 0;
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int iRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rowInfo = tableInfo.RowsInfo;
                String[] lstTrungBKHD;
                // Rows whose numbers clash with another row, worked out from columns V and Y
                // together with B, E, O and S. Each entry is a zero-based row index in string
                // form, which is matched against iRowStart + i below.
                lstTrungBKHD = GeneralFunctions.checkTrung(winFpSpread, iRowStart, "V", "Y", "B", "E", "O", "S", "", false, 1); //Danh sách các dòng có trùng


                // The array is sized from the row template but slots 0 to 5 are always written, so
                // the template needs at least six cells. The same array is reused for every row,
                // and all six slots are overwritten each time.
                String[] rowInfos = new String[rowInfo.Cells.Count];
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    rowInfos[0] = sView.Cells[iRowStart + i, idxCol_MaBienLai].Text.Trim();
                    rowInfos[1] = sView.Cells[iRowStart + i, idxCol_TenBienLai].Text.Trim();
                    rowInfos[2] = sView.Cells[iRowStart + i, idxCol_KyHieuMau].Text.Trim();
                    rowInfos[3] = sView.Cells[iRowStart + i, idxCol_KyHieuBL].Text.Trim();
                    rowInfos[4] = sView.Cells[iRowStart + i, idxCol_TuSo].Text.Trim();
                    rowInfos[5] = sView.Cells[iRowStart + i, idxCol_DenSo].Text.Trim();

                    // Rows that GeneralFunctions.HaveToValidateRow rejects only have their marks
                    // cleared. No check runs on them.
                    bool bHaveToValidate = GeneralFunctions.HaveToValidateRow(rowInfo, rowInfos);
                    if (!bHaveToValidate)
                    {
                        HTKKFile.RemoveValidate(sView, iRowStart + i, idxCol_MaBienLai, false);
                        
                        HTKKFile.RemoveValidate(sView, iRowStart + i, idxCol_KyHieuMau, false);
                        HTKKFile.RemoveValidate(sView, iRowStart + i, idxCol_TuSo, false);
                        
                        HTKKFile.RemoveValidate(sView, iRowStart + i, idxCol_DenSo, false);
                        HTKKFile.RemoveValidate(sView, iRowStart + i, idxCol_TenBienLai, false);
                        HTKKFile.RemoveValidate(sView, iRowStart + i, idxCol_KyHieuBL, false);
                    }
                    else
                    {
                        // Old marks on all six cells are cleared before the checks, so a mark that
                        // was fixed since the last run does not remain.
                        HTKKFile.RemoveValidate(sView, iRowStart + i, idxCol_MaBienLai, false);
                        
                        HTKKFile.RemoveValidate(sView, iRowStart + i, idxCol_KyHieuMau, false);
                        HTKKFile.RemoveValidate(sView, iRowStart + i, idxCol_TuSo, false);
                        
                        HTKKFile.RemoveValidate(sView, iRowStart + i, idxCol_DenSo, false);
                        HTKKFile.RemoveValidate(sView, iRowStart + i, idxCol_TenBienLai, false);
                        HTKKFile.RemoveValidate(sView, iRowStart + i, idxCol_KyHieuBL, false);
                        // E_13 is the message used for each required value that is missing. Code,
                        // name, form symbol, receipt symbol, both numbers and the signature cells
                        // all use it.
                        if (HTKKFormater.isNullString(rowInfos[0])) //Kiểm tra mã biên lai phí
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_MaBienLai, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                            level = 2;
                        }
                        if (HTKKFormater.isNullString(rowInfos[1])) //Kiểm tra tên biên lai phí
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_TenBienLai, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                            level = 2;
                        }
                        //Kiểm tra kí hiệu mẫu 
                        if (HTKKFormater.isNullString(rowInfos[2])) {
                            HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_KyHieuMau, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                            level = 2;
                        }
                        else
                        {
                            // The catalogue part 0 for the code goes to CheckMauSoBLP. An empty
                            // code passes "". A code missing from dicBLP throws
                            // KeyNotFoundException and stops the whole validation.
                            string tencacnganh = HTKKFormater.isNullString(rowInfos[0]) ? "" : dicBLP[rowInfos[0]][0];
                            // The result picks the branch below. "1" gives E_17, "2" runs the
                            // check for symbols ending in E, and any other result runs the
                            // CheckSoLienBLPDT check. All of these mark the form-symbol cell, even
                            // when the receipt symbol drives the check.
                            string checkTrung = GeneralFunctions.CheckMauSoBLP(rowInfos[2], tencacnganh, rowInfos[0]);
                            if (checkTrung.Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_KyHieuMau, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")), 0);
                                level = 2;
                            }
                            else if (checkTrung.Equals("2"))
                            {
                                // For result "2", a receipt symbol ending in "E" fails only if
                                // CheckSoLienBLPDT returns "3", giving E_53. Any other non-empty
                                // symbol fails with E_18. An empty symbol is skipped here and
                                // caught by the symbol check further down.
                                if (rowInfos[3].Length > 0)
                                {
                                    if (rowInfos[3].Substring(rowInfos[3].Length - 1).Equals("E"))
                                    {
                                        if (GeneralFunctions.CheckSoLienBLPDT(rowInfos[2], rowInfos[0], rowInfos[3]).Equals("3"))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_KyHieuMau, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_53")), 0);
                                            level = 2;
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_KyHieuMau, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18")), 0);
                                        level = 2;
                                    }
                                }
                            }
                            else
                            {
                                // For other results, a CheckSoLienBLPDT result of "3" fails with
                                // E_53 when the symbol ends in "E" and with E_34 otherwise.
                                if (rowInfos[3].Length > 0)
                                {
                                    if (GeneralFunctions.CheckSoLienBLPDT(rowInfos[2], rowInfos[0], rowInfos[3]).Equals("3"))
                                    {
                                        if (rowInfos[3].Substring(rowInfos[3].Length - 1).Equals("E"))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_KyHieuMau, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_53")), 0);
                                            level = 2;
                                        }
                                        else
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_KyHieuMau, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")), 0);
                                            level = 2;
                                        }
                                    }
                                }
                            }
                        }
                        // Kiem tra ki hieu bien lai phi
                        if (HTKKFormater.isNullString(rowInfos[3]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_KyHieuBL, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                            level = 2;
                        }
                        else
                        {
                            // The flag passed to CheckSoBLP says whether the period date is on or
                            // after the fixed cutoff in the code. kyKKhai must be exactly
                            // dd/MM/yyyy, otherwise ParseExact throws and validation stops.
                            sSoBLP = GeneralFunctions.CheckSoBLP(rowInfos[3], rowInfos[0], DateTime.ParseExact(PeriodInfo.kyKKhai, "dd/MM/yyyy", CultureInfo.InvariantCulture) >= new DateTime(2017, 1, 1));
                            // An empty result, "1" or "2" marks the symbol with E_15. Any other
                            // result clears its mark.
                            if (HTKKFormater.isNullString(sSoBLP) || sSoBLP.Equals("1") || sSoBLP.Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_KyHieuBL, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")), 0);
                                level = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, iRowStart + i, idxCol_KyHieuBL, false);
                        }
                        // Kiem tra khong de trong TU_SO & DEN_SO
                        bool flagSoBLP = false;
                        // ToIntOrDefault with default 0 treats blank, unparsable and literal zero
                        // alike as missing. Only the missing side is marked, and the other side is
                        // cleared. For example, from 0 and to 5 marks only the from cell with
                        // E_13.
                        if (ConvertHelpers.ToIntOrDefault(rowInfos[4], 0) == 0 && ConvertHelpers.ToIntOrDefault(rowInfos[5], 0) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_TuSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                            HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_DenSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                            level = 2;
                            flagSoBLP = true;
                        }
                        else
                        {
                            if (ConvertHelpers.ToIntOrDefault(rowInfos[4], 0) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_TuSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                                HTKKFile.RemoveValidate(sView, iRowStart + i, idxCol_DenSo, false);
                                level = 2;
                                flagSoBLP = true;
                            }
                            else if (ConvertHelpers.ToIntOrDefault(rowInfos[5], 0) == 0)
                            {
                                HTKKFile.RemoveValidate(sView, iRowStart + i, idxCol_TuSo, false);
                                HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_DenSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                                level = 2;
                                flagSoBLP = true;
                            }
                            else
                            {
                                // Both numbers are present and non-zero. A reversed range such as
                                // 150 to 101 marks both cells with E_16.
                                double valSoTu = ConvertHelpers.ConvertToDouble(rowInfos[4]);
                                double valSoDen = ConvertHelpers.ConvertToDouble(rowInfos[5]);

                                if (valSoTu > valSoDen)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_TuSo,
                                           HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")), 0);
                                    HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_DenSo,
                                           HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")), 0);
                                    level = 2;
                                    flagSoBLP = true;
                                }
                            }
                        }
                        // Kiem tra so bien lai khong duoc bang 0
                        if ((ConvertHelpers.ToIntOrDefault(rowInfos[4], -1) == 0))
                        {
                            // The default of -1 here means only text that parses to zero gets
                            // E_56. Blank text was already reported with E_13 above. A literal "0"
                            // is therefore marked twice, first E_13 and then E_56.
                            HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_TuSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_56")), 0);
                            level = 2;
                        }
                        if (ConvertHelpers.ToIntOrDefault(rowInfos[5],-1) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_DenSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_56")), 0);
                            level = 2;
                        }
                        // Kiem tra trung so bien lai phi
                        if (!flagSoBLP)
                        {
                            // The duplicate check runs only when the range checks passed. The list
                            // must also hold more than one entry, because a clash involves at
                            // least two rows.
                            if (lstTrungBKHD != null && lstTrungBKHD.Length > 1)
                            {
                                for (int idxTrung = 0; idxTrung < lstTrungBKHD.Length; idxTrung++)
                                {
                                    // Every matching entry marks both number cells with E_14.
                                    // Entries that do not convert fall back to 0 through
                                    // ConvertToInt.
                                    if ((iRowStart + i == ConvertHelpers.ConvertToInt(lstTrungBKHD[idxTrung], 0)))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_TuSo,
                                            HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14")), 0);
                                        HTKKFile.SetNodeBackGroundPink(sView, iRowStart + i, idxCol_DenSo,
                                            HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14")), 0);
                                        level = 2;
                                    }
                                }
                            }
                        }
                    }

                }
                //validate cac o static:
                // * nguoiKy

                HTKKCMCCellInfo staticCell = sheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(pathNguoiKy); });
                // The signer cell is checked only if the sheet defines it. CellTemplate row and
                // column are 1-based, so one is subtracted from each.
                if (staticCell != null)
                {
                    string sText = sView.Cells[staticCell.CellTemplate.RowIndex - 1, staticCell.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(sText))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, staticCell.CellTemplate.RowIndex - 1, staticCell.CellTemplate.ColIndex - 1,
                            HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, staticCell.CellTemplate.RowIndex - 1, staticCell.CellTemplate.ColIndex - 1, false);
                }
                // * nguoiLapBieu

                HTKKCMCCellInfo staticCell1 = sheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell) { return cell.Path.Equals(pathNguoiLapBieu); });
                if (staticCell1 != null)
                {
                    string sText = sView.Cells[staticCell1.CellTemplate.RowIndex - 1, staticCell1.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(sText))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, staticCell1.CellTemplate.RowIndex - 1, staticCell1.CellTemplate.ColIndex - 1,
                            HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13")), 0);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, staticCell1.CellTemplate.RowIndex - 1, staticCell1.CellTemplate.ColIndex - 1, false);
                        
                }

                // Tab 0 is always recoloured. A clean run resets it to white, even if an earlier
                // run had made it pink.
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Get From ImportXML
        /// <summary>
        /// Returns the code-to-code catalogue and fills dicBLP as well. Results are cached on the
        /// first load that yields entries.
        /// </summary>
        public Dictionary<String, String> GetDMBienLaiPhi(String pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // After any load that yields entries, later calls return the cached catalogue
                // without opening pathFile. A different file passed later is ignored. An empty
                // file leaves the cache empty, so the next call reads the file again.
                if (dicBLPTmp.Count > 0)
                    return dicBLPTmp;
                Dictionary<String, String[]> dicBLPTemp = new Dictionary<String, String[]>();
                Dictionary<String, String> dicBLPTemp2 = new Dictionary<String, String>();
                XmlDocument xDoc = new XmlDocument();
                // With XmlResolver set to null, Load does not resolve external DTDs or entities
                // that the document refers to.
                xDoc.XmlResolver = null;
                xDoc.Load(pathFile);
                XmlNodeList xNodeDMTTKhac = xDoc.GetElementsByTagName("Item");
                String strBLPTKHAI, key;
                String[] strValueBLPTKhai;
                foreach (XmlNode xItemNode in xNodeDMTTKhac)
                {
                    // Each Item element must carry a Value attribute. A missing one throws
                    // NullReferenceException, which sends control to the catch block.
                    strBLPTKHAI = xItemNode.Attributes["Value"].Value;
                    strValueBLPTKhai = System.Text.RegularExpressions.Regex.Split(strBLPTKHAI, "###");
                    // Part 1 of the split is the key. For example, "A###B###C" gives key "B", the
                    // flat entry "B"→"B", and dicBLP["B"] = {"A","B","C"}. An entry with fewer
                    // than two parts throws IndexOutOfRangeException.
                    key = strValueBLPTKhai[1].ToString();
                    String value = strValueBLPTKhai[1].ToString();
                    // When a key repeats, the first Item wins in both dictionaries and later
                    // entries are dropped.
                    if (!dicBLPTemp2.ContainsKey(key))
                        dicBLPTemp2.Add(key, value);
                    if (!dicBLPTemp.ContainsKey(key))
                        dicBLPTemp.Add(key, strValueBLPTKhai);
                }
                // Both fields are replaced only after every Item was read. A failure part-way
                // leaves the previous catalogue in place.
                dicBLP = dicBLPTemp;
                dicBLPTmp = dicBLPTemp2;
                return dicBLPTemp2;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Unlike the other handlers, failures here are logged and return null instead of
                // being rethrown, and neither cache is changed.
                return null;
            }
        }
        #endregion

        #region FinishImportXML
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region ExportXmlNode
        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
