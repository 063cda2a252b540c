/*
 * Drives sheet 0 of a spreadsheet tax form: it fills header cells when the form is bound, opens a
 * bundled Excel list on a button click, validates a header code and every active row of the form's
 * first table, and adjusts the exported XML. Validation reads its message texts from fixed cells
 * in column E of the last sheet and marks bad cells pink through HTKKFile. It then reports the
 * outcome only as the colour of tab 0, which isValidDuLieuTK reads back and merges with a per-tab
 * warning dictionary. Sheet columns come from HTKKFile.ColumnLettersToIndex and are used minus
 * one, while table row values are read by the fixed idxTableCol positions. The two FinishImport
 * methods run after an import: one reindexes the table, the other turns stored codes back into
 * dropdown texts.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state beyond fixed column positions that are never reassigned, so one instance can
    /// serve repeated calls.
    /// </summary>
    public class TaxFormSheetHandler3
    {
        /// <summary>
        /// Sheet column numbers from the letter helper; every cell access subtracts one, so these
        /// values act as one-based column numbers.
        /// </summary>
        int idxColC = HTKKFile.ColumnLettersToIndex("C");
        int idxColD = HTKKFile.ColumnLettersToIndex("D");
        int idxColF = HTKKFile.ColumnLettersToIndex("F");
        int idxColG = HTKKFile.ColumnLettersToIndex("G");
        int idxColH = HTKKFile.ColumnLettersToIndex("H");
        int idxColI = HTKKFile.ColumnLettersToIndex("I");
        int idxColK = HTKKFile.ColumnLettersToIndex("K");
        int idxColM = HTKKFile.ColumnLettersToIndex("M");
        int idxColN = HTKKFile.ColumnLettersToIndex("N");
        int idxColP = HTKKFile.ColumnLettersToIndex("P");
        int idxColQ = HTKKFile.ColumnLettersToIndex("Q");
        int idxColR = HTKKFile.ColumnLettersToIndex("R");
        int idxColS = HTKKFile.ColumnLettersToIndex("S");

        /// <summary>
        /// Positions inside a table row's RowValue array, not sheet columns: position 3 is read as
        /// the ID number shown in sheet column F, position 9 as the ID type, and so on, as used in
        /// ValidateSheetRows.
        /// </summary>
        private int idxTableColC = 1;
        private int idxTableColD = 2;
        private int idxTableColF = 3;
        private int idxTableColH = 4;
        private int idxTableColI = 5;
        private int idxTableColK = 6;
        private int idxTableColM = 7;
        private int idxTableColN = 8;
        private int idxTableColO = 9;
        private int idxTableColP = 10;

        /// <summary>
        /// ID type codes compared against the row value at idxTableColO; together they form the set
        /// that CA_NHAN rows must use and TO_CHUC rows must not.
        /// </summary>
        private const string HO_CHIEU = "5";
        private const string CMND = "3";
        private const string CCCD = "4";

        /// <summary>
        /// Type codes compared against the row value at idxTableColP to choose which ID-type rule
        /// applies to a row.
        /// </summary>
        private const string CA_NHAN = "02";
        private const string TO_CHUC = "01";

        #region Main methods
        /// <summary>
        /// Fills header cells of sheet 0 from the period and common info;
        /// GeneralFunctions.ArrayCellId yields column at index 0 and row at index 1, so each access
        /// is Cells[arr[1], arr[0]].
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int[] arrCellId = GeneralFunctions.ArrayCellId("E_38");
                SheetView sheetView0 = winFpSpread.Sheets[0];

                // An empty LanXuatBan leaves whatever E_38 already holds.
                if (PeriodInfo.LanXuatBan != "")
                {
                    sheetView0.Cells[arrCellId[1], arrCellId[0]].Text = PeriodInfo.LanXuatBan;
                }

                int[] arrCellId2 = GeneralFunctions.ArrayCellId("O_36");
                // Any KieuKy other than "M" writes "LD".
                if (PeriodInfo.KieuKy == "M")
                {
                    sheetView0.Cells[arrCellId2[1], arrCellId2[0]].Text = "DK";
                }
                else
                {
                    sheetView0.Cells[arrCellId2[1], arrCellId2[0]].Text = "LD";
                }

                int[] arrCellId3 = GeneralFunctions.ArrayCellId("P_36");
                sheetView0.Cells[arrCellId3[1], arrCellId3[0]].Text = PeriodInfo.kyKKhai;

                int[] arrCellId4 = GeneralFunctions.ArrayCellId("E_40");
                // E_40 is filled from the catalogue only while it is empty, so a value typed or
                // imported earlier is kept; when GetMaNH finds no match it returns an empty string
                // and the cell stays empty for validation to flag.
                if (string.IsNullOrEmpty(sheetView0.Cells[arrCellId4[1], arrCellId4[0]].Text))
                    sheetView0.Cells[arrCellId4[1], arrCellId4[0]].Text = GetMaNH(TTinChung.mst);
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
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
        /// Only the button at row 0, column 2 is handled; clicks anywhere else do nothing.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 0 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_01_SHTK.xls");
                    return;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies a template workbook from the excel folder under INTERFACE_TEMPLATES into the temp
        /// folder and opens the copy with the shell's default application, so edits land in the
        /// copy and not in the template; overwrite is on, so a copy left by an earlier click is
        /// replaced.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                String sFilePath = System.IO.Path.GetTempPath() + sFileName;
                System.IO.File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"" + "\\excel" + "\\" + sFileName, sFilePath, true);
                System.Diagnostics.Process.Start(sFilePath);
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing template or an earlier copy still held open, is
                // logged and shown as message 0433 instead of reaching the button handler.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

                frmMessage frm0433 = new frmMessage("0433", "3", "", "Thông báo");
                frm0433.ShowDialog();
            }
        }

        /// <summary>
        /// Returns false when sheet 0 ends up pink after validation or when any entry of
        /// levelWarning holds 2; keys of levelWarning are tab indexes and values are levels, 2 for
        /// error and 1 for warning.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, 
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                HTKKFile.deleteLogErrorBigData();
                bool isValid = true;

                //validate tab 0
                ValidateSheetRows(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // ValidateSheetRows reports its result only through tab 0's colour, so the colour
                // is read back here.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
                    isValid = false;

                //Set color tab
                int tabIdx;
                int validateFlag;
                // Merges levels from other checks: 2 forces pink and an invalid result on any tab,
                // tab 0 included; 1 turns only a white tab yellow, so a pink tab is never
                // downgraded, and level 1 alone never makes the result false.
                foreach (KeyValuePair<int, int> tabInfo in levelWarning)
                {
                    tabIdx = tabInfo.Key;
                    validateFlag = tabInfo.Value;

                    if (validateFlag == 2) //error
                    {
                        winFpSpread.TabStrip[tabIdx].BackColor = Color.Pink;
                        isValid = false;
                    }
                    else if (validateFlag == 1 && winFpSpread.TabStrip[tabIdx].BackColor == Color.White) // co canh bao
                        winFpSpread.TabStrip[tabIdx].BackColor = Color.Yellow;
                }

                return isValid;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validates the header cell E_40 and every table row whose column T is non-zero. It starts
        /// from levelWarning[0], raises the level to 2 on any error and writes the outcome only as
        /// tab 0's colour; the dictionary itself is not updated. Exceptions are logged and not
        /// rethrown, so a failure leaves tab 0 with the colour it had before.
        /// </summary>
        public void ValidateSheetRows(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, 
            HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelWarnings = 0;
                // TryGetValue sets the out value to 0 when key 0 is missing, so validation then
                // starts from no warning.
                levelWarning.TryGetValue(0, out levelWarnings);

                #region Validate setup
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                
                // Column T holds the per-row flag that decides whether a row is checked.
                int idxColT = HTKKFile.ColumnLettersToIndex("T");
                #endregion
                #region 3. Ngày ký chủ ho/đại diện hợp pháp E_14
                // E_14 only ever has its highlight removed, when it parses as dd/MM/yyyy; it is
                // never marked pink here, and a value that fails to parse keeps any highlight it
                // already had.
                int[] arrCellId = GeneralFunctions.ArrayCellId("E_14");
                string errorText = sheetView.Cells[arrCellId[1], arrCellId[0]].Text;
                DateTime outDateVal = ConvertHelpers.ConvertToDateTime(errorText, "dd/MM/yyyy");
                if (outDateVal > DateTime.MinValue) // bỏ tô màu tại cell này
                    HTKKFile.RemoveValidateBackGround1(sheetView, arrCellId[1], arrCellId[0]);
                #endregion

                //Load dữ liệu của trang 2 để set nội dung thông báo lỗi
                string errorThongTinChung = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // Like the line above, reads a message text from column E of the last sheet;
                // zero-based rows 14 to 26, 32 and 35 to 39 are used, and the variable names only
                // select which text is attached to a pink cell, with several checks sharing one
                // text.
                string errorngaylapbanKekhaiNgayFormat = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[15, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorNgayFormat = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorNgayGreterOrLess = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                string errorSoGiayToFormat = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorSoGiayToFormatCMNN = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorSoGiayToFormatHC = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorSoGiayToFormatTCNN = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[24, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorLoaiDTNTbatBuocNhapCH = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorLoaiDTNTbatBuocNhapCaNhan = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                string errorMaQuocTichFormat = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[26, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                string errorKhongChonLoaiIDCaNhan = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                string errorKhongUnderPermitCapital = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[35, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorKhongChonLoaiIDTCNN = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[36, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorKhungUnderPermitResident = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorKhungLonHon20Ky = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[38, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorKhungLienQuanGiaDinh = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[39, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                #region B. THÔNG TIN NGƯỜI ĐƯỢC THỪA KẾ VỐN
                #region E_40
                // E_40 is required and must be exactly 8 characters that pass
                // GeneralFunctions.IsNumeric: "12345678" passes, "1234567" fails on length; its
                // highlight is cleared first so a corrected value loses the old mark.
                int[] arrCellId400 = GeneralFunctions.ArrayCellId("E_40");
                string _400 = sheetView.Cells[arrCellId400[1], arrCellId400[0]].Text;
                HTKKFile.RemoveValidate(sheetView, arrCellId400[1], arrCellId400[0], false);

                if (string.IsNullOrEmpty(_400))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, arrCellId400[1], arrCellId400[0], errorThongTinChung, 0);
                    levelWarnings = 2;
                }
                else
                {
                    if (_400.Length != 8 || !GeneralFunctions.IsNumeric(_400))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, arrCellId400[1], arrCellId400[0], errorKhongUnderPermitCapital, 0);
                        levelWarnings = 2;
                    }
                }
                #endregion

                #region 5. Chi tiết E_2 2
                // DataLocationTemplateRowStart is used as a one-based row, so startRowData2 is the
                // zero-based sheet row of the first data row and table row r sits at startRowData2
                // + r.
                HTKKCMCTableInfo tableInfo2 = sheetInfo.Tables[0];
                HTKKCMCDataLocation dataLocation2 = tableInfo2.Location;
                int startRowData2 = dataLocation2.DataLocationTemplateRowStart - 1;
                List<HTKKCMCRowValue> rowValues = tableInfo2.RowsValues;
                HTKKCMCRowInfo rowInfo = tableInfo2.RowsInfo;

                Dictionary<string, string> objectMapping = new Dictionary<string, string>();
                int row = 0;

                // The model's RowsValues count, not the visible sheet rows, decides how many rows
                // are checked, and rowValues[r] is read as the data of sheet row startRowData2 +
                // r.
                while (row < rowValues.Count)
                {
                    string[] valueRow = rowValues[row].RowValue.ToArray();

                    #region Bỏ tô màu tại các cell
                    // Highlights on the eight checked columns are cleared before the skip test, so
                    // a row switched off through column T also loses old marks.
                    HTKKFile.RemoveValidate(sheetView, startRowData2 + row, idxColC - 1, false);
                    HTKKFile.RemoveValidate(sheetView, startRowData2 + row, idxColD - 1, false);
                    HTKKFile.RemoveValidate(sheetView, startRowData2 + row, idxColF - 1, false);
                    HTKKFile.RemoveValidate(sheetView, startRowData2 + row, idxColH - 1, false);
                    HTKKFile.RemoveValidate(sheetView, startRowData2 + row, idxColI - 1, false);
                    HTKKFile.RemoveValidate(sheetView, startRowData2 + row, idxColK - 1, false);
                    HTKKFile.RemoveValidate(sheetView, startRowData2 + row, idxColM - 1, false);
                    HTKKFile.RemoveValidate(sheetView, startRowData2 + row, idxColN - 1, false);
                    #endregion

                    // Convert.ToInt32 turns a null cell value into 0, so an empty T cell skips the
                    // row like an explicit 0; a value that cannot convert throws and ends
                    // validation through the catch.
                    int val = Convert.ToInt32(sheetView.Cells[startRowData2 + row, idxColT - 1].Value);
                    if (val == 0)
                    {
                        row++;
                        continue;
                    }

                    //Bool kiểm tra số EMAIL và Số điện thoại
                    bool email = false;
                    bool dienThoai = false;

                    string soID = valueRow[idxTableColF]; //số chứng minh nhân dân              
                    string tenTabCaNhanTC = valueRow[idxTableColD]; //tên cá nhân
                    string valMST = valueRow[idxTableColC];//val mst

                    #region Mã số thuế
                    // MST is required and a non-empty value must pass
                    // ValidateBase.CheckMaSoThueCCCD; the last argument passes the table row
                    // counted from 1, while the E_40 check above passed 0.
                    if (string.IsNullOrEmpty(valMST))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColC - 1, errorThongTinChung, row + 1);
                        levelWarnings = 2;
                    }
                    else
                    {
                        if (!ValidateBase.CheckMaSoThueCCCD(valMST))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColC - 1, errorNgayGreterOrLess, row + 1);
                            levelWarnings = 2;
                        }
                    }
                    #endregion
                    #region Tên cá nhân/Tổ chức
                    //Tên cá nhân/Tổ chức – Loại ID (bắt buộc nhập)						
                    String loaiID = valueRow[idxTableColO];//loại ID

                    // The name is required only when an ID number is present; an empty name with
                    // an empty ID number passes this check.
                    if (string.IsNullOrEmpty(tenTabCaNhanTC) && !string.IsNullOrEmpty(soID))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColD - 1, errorThongTinChung, row + 1);
                        levelWarnings = 2;
                    }
                    // A name without an ID type is an error; otherwise, including rows with an
                    // empty name, the ID type must fit the type code at idxTableColP: TO_CHUC rows
                    // may not use HO_CHIEU, CMND or CCCD, CA_NHAN rows must use one of them, and
                    // any other type code passes. Example: a CA_NHAN row with ID type "3" passes,
                    // with "1" it fails.
                    if (!string.IsNullOrEmpty(tenTabCaNhanTC) && string.IsNullOrEmpty(loaiID))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColD - 1, errorLoaiDTNTbatBuocNhapCaNhan, row + 1);
                        levelWarnings = 2;
                    }
                    else
                    {
                        String loaiCaNhanTC = valueRow[idxTableColP];
                        if (loaiCaNhanTC.Equals(TO_CHUC))
                        {
                            if (loaiID == HO_CHIEU || loaiID == CMND || loaiID == CCCD)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColD - 1, errorKhongChonLoaiIDTCNN, row + 1);
                                levelWarnings = 2;
                            }
                        }
                        else if (loaiCaNhanTC.Equals(CA_NHAN))
                        {
                            if (loaiID != HO_CHIEU && loaiID != CMND && loaiID != CCCD)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColD - 1, errorKhungUnderPermitResident, row + 1);
                                levelWarnings = 2;
                            }
                        }
                    }
                    #endregion
                    #region Số ID
                    //Số ID (bắt buộc nhập khi loại ID != k)
                    if (!string.IsNullOrEmpty(tenTabCaNhanTC) && string.IsNullOrEmpty(soID))
                    {
                        // A named row with no ID number is flagged here and skips the format
                        // checks below.
                        HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColF - 1, errorThongTinChung, row + 1);
                        levelWarnings = 2;

                    }
                    else
                    {
                        // A present ID number is checked by its type: CMND needs 9 or 12
                        // characters, CCCD exactly 12, both digits only per HTKKFormater.IsNumber,
                        // and HO_CHIEU at most 20 characters; other types get no format check.
                        // Example: CMND "123456789" passes, CMND "12345" fails on length, CCCD
                        // "123456789" fails because it is not 12 long.
                        if (!string.IsNullOrEmpty(soID))
                        {
                            if (loaiID.Equals(CMND))
                            {
                                // Length is tested before digits, so a value of wrong length gets
                                // only the length message.
                                if (soID.Length != 9 && soID.Length != 12)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColF - 1, errorSoGiayToFormat, row + 1);
                                    levelWarnings = 2;
                                }
                                else
                                {
                                    if (!HTKKFormater.IsNumber(soID))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColF - 1, errorSoGiayToFormatHC, row + 1);
                                        levelWarnings = 2;
                                    }
                                }
                            }
                            else if (loaiID.Equals(CCCD))
                            {
                                if (soID.Length != 12)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColF - 1, errorSoGiayToFormatCMNN, row + 1);
                                    levelWarnings = 2;
                                }
                                else
                                {
                                    if (!HTKKFormater.IsNumber(soID))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColF - 1, errorSoGiayToFormatHC, row + 1);
                                        levelWarnings = 2;
                                    }
                                }
                            }
                            else if (loaiID.Equals(HO_CHIEU))
                            {
                                // Passport numbers are limited only in length; any characters are
                                // accepted.
                                if (soID.Length > 20)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColF - 1, errorKhungLonHon20Ky, row + 1);
                                    levelWarnings = 2;
                                }
                            }
                        }
                    }
                    #endregion
                    #region Quốc tịch
                    //Quốc tịch (bắt buộc nhập)
                    String quocTich = valueRow[idxTableColH];
                    if (string.IsNullOrEmpty(quocTich))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColH - 1, errorThongTinChung, row + 1);
                        levelWarnings = 2;
                    }

                    String valColI = valueRow[idxTableColI];
                    if (string.IsNullOrEmpty(valColI))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColI - 1, errorThongTinChung, row + 1);
                        levelWarnings = 2;
                    }
                    #endregion
                    #region Hiệu lực từ / Hiệu lực đến

                    //Bool kiểm tra ngày hợp lệ
                    bool checkDayFormat = true;

                    // The from-date must be present, parse as dd/MM/yyyy and not lie after the
                    // current moment; the code treats DateTime.MinValue from ConvertToDateTime as
                    // a failed parse, and each failure clears checkDayFormat so the range test is
                    // skipped.
                    String hieuLuTu = valueRow[idxTableColK];
                    DateTime hieuLucTuDate = ConvertHelpers.ConvertToDateTime(hieuLuTu, "dd/MM/yyyy");
                    if (string.IsNullOrEmpty(hieuLuTu))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColK - 1, errorThongTinChung, row + 1);
                        levelWarnings = 2;
                        checkDayFormat = false;
                    }
                    else
                    {
                        if (hieuLucTuDate == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColK - 1, errorngaylapbanKekhaiNgayFormat, row + 1);
                            levelWarnings = 2;
                            checkDayFormat = false;
                        }
                        else
                        {
                            // A parsed date has no time part, so today's date is midnight, not
                            // after DateTime.Now, and is accepted.
                            if (hieuLucTuDate > DateTime.Now)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColK - 1, errorNgayFormat, row + 1);
                                levelWarnings = 2;
                                checkDayFormat = false;
                            }
                        }
                    }

                    // The to-date is optional: an empty value raises no error but still turns off
                    // the range test, while a present value must parse and not lie in the future.
                    String hieuLucDen = valueRow[idxTableColM];
                    DateTime hieuLucDenDate = ConvertHelpers.ConvertToDateTime(hieuLucDen, "dd/MM/yyyy");
                    if (string.IsNullOrEmpty(hieuLucDen))
                    {
                        checkDayFormat = false;
                    }
                    else
                    {
                        if (hieuLucDenDate == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColM - 1, errorngaylapbanKekhaiNgayFormat, row + 1);
                            levelWarnings = 2;
                            checkDayFormat = false;
                        }
                        else
                        {
                            if (hieuLucDenDate > DateTime.Now)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColM - 1, errorNgayFormat, row + 1);
                                levelWarnings = 2;
                                checkDayFormat = false;
                            }

                        }
                    }

                    // Runs only when both dates are present and valid; the to-date must be
                    // strictly later, so equal dates give CompareTo 0 and mark both K and M.
                    if (checkDayFormat)
                    {
                        if (hieuLucDenDate.CompareTo(hieuLucTuDate) <= 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColK - 1, errorKhongChonLoaiIDCaNhan, row + 1);
                            HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColM - 1, errorKhongChonLoaiIDCaNhan, row + 1);
                            levelWarnings = 2;
                        }
                    }
                    #endregion
                    //Email - bắt buộc nhập
                    string email_val = valueRow[idxTableColN];
                    string dienthoai_val = valueRow[idxTableColP];
                    // Email in column N is required; when it is present, the value at table
                    // position idxTableColP must also be non-empty, and that failure is marked on
                    // column N too with a different message, so at most one of the two messages
                    // appears per row.
                    if (string.IsNullOrEmpty(email_val))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColN - 1, errorThongTinChung, row + 1);
                        levelWarnings = 2;
                    }
                    else if (string.IsNullOrEmpty(dienthoai_val))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, startRowData2 + row, idxColN - 1, errorLoaiDTNTbatBuocNhapCaNhan, row + 1);
                        levelWarnings = 2;
                    }

                    // The skip path increments row itself before continue; this increment serves
                    // every other path.
                    row++;
                }
                #endregion
                #endregion

                //Tô màu tab
                if (levelWarnings == 2)
                    sheetView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelWarnings == 1)
                    sheetView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sheetView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // Only logged: callers such as isValidDuLieuTK go on and read whatever tab colour
                // is set.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Adjusts exported XML: encrypts every non-blank SOHIEU_TK of the detail rows, rewrites
        /// NGAY_MO and NGAY_DONG dates, and strips xsi:nil from empty NGAY_MO and MST nodes. The
        /// paths are relative to xmlNode, so it must be the node that contains HSoKhaiThue.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                string path = "HSoKhaiThue/CTieuTKhaiChinh/NOIDUNG_DANHSACH_CTIET/ROW_CTIET/SOHIEU_TK";
                setValueMaHoa(xmlNode, path);
                #region Chuyen ngay sang dang DMY
                String pathNgayMo = "HSoKhaiThue/CTieuTKhaiChinh/NOIDUNG_DANHSACH_CTIET/ROW_CTIET/NGAY_MO";
                XmlNodeList lstChildNgayMo = null;
                lstChildNgayMo = xmlNode.SelectNodes(pathNgayMo);

                if (lstChildNgayMo != null && lstChildNgayMo.Count > 0)
                {
                    foreach (XmlNode nodeData in lstChildNgayMo)
                    {
                        XmlNode node = nodeData;
                        String data = node.InnerText.Trim();
                        // Any 10-character value is split on '-' and reassembled in reverse order,
                        // so a value laid out as YYYY-MM-DD becomes DD/MM/YYYY; values of other
                        // lengths are left as they are.
                        if (data.Length == 10)
                        {
                            String[] arrDate = data.Split(new char[] { '-' });
                            node.InnerText = arrDate[2] + "/" + arrDate[1] + "/" + arrDate[0];
                        }
                        // Empty NGAY_MO nodes lose their xsi:nil attribute.
                        if (string.IsNullOrEmpty(data))
                            node.Attributes.Remove(node.Attributes["xsi:nil"]);
                    }
                }
                #endregion

                #region Chuyen ngay sang dang DMY
                String pathNgayDong = "HSoKhaiThue/CTieuTKhaiChinh/NOIDUNG_DANHSACH_CTIET/ROW_CTIET/NGAY_DONG";
                lstChildNgayMo = xmlNode.SelectNodes(pathNgayDong);

                if (lstChildNgayMo != null && lstChildNgayMo.Count > 0)
                {
                    foreach (XmlNode nodeData in lstChildNgayMo)
                    {
                        XmlNode node = nodeData;
                        String data = node.InnerText.Trim();
                        // Same reordering as NGAY_MO; this field gets no xsi:nil handling.
                        if (data.Length == 10)
                        {
                            String[] arrDate = data.Split(new char[] { '-' });
                            node.InnerText = arrDate[2] + "/" + arrDate[1] + "/" + arrDate[0];
                        }
                    }
                }
                #endregion

                #region Bỏ thuộc tính xsi khi không có data
                // Empty MST values lose the xsi:nil attribute; non-empty ones are left unchanged.
                String pathMST = "HSoKhaiThue/CTieuTKhaiChinh/NOIDUNG_DANHSACH_CTIET/ROW_CTIET/MST";
                lstChildNgayMo = xmlNode.SelectNodes(pathMST);
                if (lstChildNgayMo != null && lstChildNgayMo.Count > 0)
                {
                    foreach (XmlNode nodeData in lstChildNgayMo)
                    {
                        XmlNode node = nodeData;
                        String data = node.InnerText.Trim();
                        if (string.IsNullOrEmpty(data))
                            node.Attributes.Remove(node.Attributes["xsi:nil"]);

                    }
                #endregion
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Replaces the text of each node matched by path with HTKKSecurity.MaHoaDuLieu applied to
        /// the trimmed text and a certificate file given by a relative path; blank nodes are
        /// skipped, so empty values stay empty.
        /// </summary>
        public void setValueMaHoa(XmlNode xmlNode, String path)
        {
            try
            {
                XmlNodeList lstChild = null;
                String certName = "..\\Pictures\\DRALAVO_Tk.cer";
                lstChild = xmlNode.SelectNodes(path);

                if (lstChild != null && lstChild.Count > 0)
                {
                    foreach (XmlNode node in lstChild)
                    {
                        if(!string.IsNullOrEmpty(node.InnerText.Trim()))
                        {
                            String dataMaHoa = HTKKSecurity.MaHoaDuLieu(node.InnerText.Trim(), certName);
                            node.InnerText = dataMaHoa;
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
        /// Looks up mst among the Item entries of Catalogue_DM_MA_NH.xml under INTERFACE_INI: each
        /// Value attribute is split on "###", entries with fewer than three parts are skipped, and
        /// the first entry whose part 0 equals mst exactly gives part 1. Example: Value "A###B###C"
        /// with mst "A" returns "B". With no match it returns an empty string; with no try block, a
        /// missing file throws to AutoBindData_0, which logs and rethrows.
        /// </summary>
        public string GetMaNH(string mst)
        {
            string maNH = "";

            XmlDataDocument xmlDataDocument = new XmlDataDocument();
            // A null XmlResolver stops the load from resolving external resources referenced by
            // the catalogue.
            xmlDataDocument.XmlResolver = null;

            FileStream file = new FileStream(HTKKConfig.INTERFACE_INI + @"\Catalogue_DM_MA_NH.xml", FileMode.Open, FileAccess.Read);
            xmlDataDocument.Load(file);
            XmlNodeList dsDM = xmlDataDocument.GetElementsByTagName("Item");

            Dictionary<string, string> dicDM = new Dictionary<string, string>();
            string strValue;
            String[] lstVal;
            foreach (XmlNode node in dsDM)
            {
                strValue = node.Attributes["Value"].Value;
                lstVal = Regex.Split(strValue, "###");
                if (lstVal.Length < 3) continue;

                if (mst == lstVal[0])
                {
                    maNH = lstVal[1];
                    break;
                }
            }

            return maNH;
        }
        /// <summary>
        /// Hands table 0 of sheet 0 to GeneralFunctions.fpSpReindexingTableTemplate after an Excel
        /// import; nothing else happens here.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            GeneralFunctions.fpSpReindexingTableTemplate(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0].Tables[0]);
        }

        /// <summary>
        /// After an XML import, turns stored codes back into dropdown display texts. For each table
        /// row, the code in column O is looked up in the combobox list of column D, and the code in
        /// column P in the list of column N. A match replaces the display cell's text; empty or
        /// unknown codes leave it unchanged. Failures are logged and not rethrown.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int tableTemplateRowStart = tableInfo.Location.DataLocationTemplateRowStart;

                // These locals shadow the class fields of the same letters and hold the same
                // values.
                int idxColD = HTKKFile.ColumnLettersToIndex("D");// 10A_
                int idxColO = HTKKFile.ColumnLettersToIndex("O");
                int idxColN = HTKKFile.ColumnLettersToIndex("N");
                int idxColP = HTKKFile.ColumnLettersToIndex("P");

                for (int row = 0; row < tableInfo.RowsValues.Count; row++)
                {
                    // GetDMFromCombobox receives the row and column without the minus-one offset
                    // that the Cells accesses below apply.
                    Dictionary<String, String> d10A_ = GeneralFunctions.GetDMFromCombobox(sheetView, tableTemplateRowStart + row, idxColD);
                    Dictionary<String, String> d06 = GeneralFunctions.GetDMFromCombobox(sheetView, tableTemplateRowStart + row, idxColN);

                    // The dictionaries are keyed by what columns O and P hold, and the matching
                    // value is the text written into the display column.
                    var val10A_ = sheetView.Cells[tableTemplateRowStart+row-1, idxColO-1].Text.Trim();
                    if(!string.IsNullOrEmpty(val10A_) && d10A_.ContainsKey(val10A_))
                    {
                        sheetView.Cells[tableTemplateRowStart + row - 1, idxColD-1].Text = d10A_[val10A_];
                    }
                    var val06 = sheetView.Cells[tableTemplateRowStart + row - 1, idxColP-1].Text.Trim();
                    if (!string.IsNullOrEmpty(val06) && d06.ContainsKey(val06))
                    {
                        sheetView.Cells[tableTemplateRowStart + row - 1, idxColN-1].Text = d06[val06];
                    }

                }
            }
            catch (Exception xe)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, xe);
            }
        }
        #endregion
    }
}
