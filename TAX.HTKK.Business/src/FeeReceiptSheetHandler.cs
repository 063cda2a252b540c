/*
 * Handles events and validation for a fee-receipt declaration sheet shown in a FarPoint spread.
 * The host calls these handlers when data is loaded, when a button cell is clicked, on key
 * presses, cell changes and edit changes, when validation is needed, and after an XML import. Most
 * handlers locate the sheet's data rows from the first table of sheet 0, taking its template start
 * row and its row count. Validate_0 reads its warning texts from column E of the last sheet, marks
 * cells pink or yellow, and colours tab 0 to show the result. GetDMBienLaiPhi loads a lookup list
 * from XML into two fields and caches it there; CellEditchange_0 reads one of those fields, so it
 * finds nothing until the list has been loaded.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using System.Xml;
using System.Text.RegularExpressions;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds one per-instance lookup cache. Apart from that, every handler reads its state from the
    /// spread and the metadata passed to it.
    /// </summary>
    public class FeeReceiptSheetHandler
    {
        #region "local variable "

        /// <summary>
        /// Filled by GetDMBienLaiPhi. The key is the second "###"-separated part of an Item's Value
        /// attribute, and the value is the whole split array. CellEditchange_0 looks up the text
        /// typed in column H here.
        /// </summary>
        Dictionary<string, string[]> dicDMBienLaiPhi = new Dictionary<string, string[]>();
        /// <summary>
        /// Maps the same key to itself. GetDMBienLaiPhi returns this map, and once it holds any
        /// entry, later calls return it without reading the file again.
        /// </summary>
        Dictionary<string, string> dicDMBienLaiPhiTmp = new Dictionary<string, string>();

        /// <summary>
        /// Cell ids of the two footer cells that Validate_0 checks. The template gives their
        /// positions for one data row, so callers shift the row down by the number of data rows
        /// minus one.
        /// </summary>
        string cellId_J32 = "J_32";
        string cellId_J30 = "J_30";

        /// <summary>
        /// Parsed again on every access. Element 1 is used as the row index and element 0 as the
        /// column index, and every call site in this class follows that order.
        /// </summary>
        int[] CellId_J32
        {
            get { return GeneralFunctions.ArrayCellId(cellId_J32); }
        }

        int[] CellId_J30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_J30); }
        }

        #endregion "local variable "

        #region "public method "

        /// <summary>
        /// (XML >>EXCEL ) Hàm load dữ liệu file xml đưa vào file excel dòng dữ liệu
        /// </summary>
        /// <param name="sView">View của file excel</param>
        /// <param name="ToKhaiInfo">Quản lý meta data</param>
        /// <param name="TTinChung">Quản lý thông tin TTinChung</param>
        /// <param name="PeriodInfo">Thông tin kỳ khai</param>
        /// <param name="HeaderInfo">Thông tin người khai</param>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // A failure here is only logged and is not rethrown, so loading carries on; the other
            // public handlers rethrow after logging.
            try
            {
                // Writes 1 to cell H_17 when the period's KieuKy is exactly "K", and 0 for any
                // other value, including null.
                sView.Cells[GeneralFunctions.ArrayCellId("H_17")[1], GeneralFunctions.ArrayCellId("H_17")[0]].Value = PeriodInfo.KieuKy == "K" ? 1 : 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// (EXCEL>>XML) Hàm khi bấm vào button trong file excel tờ khai sbs
        /// </summary>
        /// <param name="winFpSpread">Contrl Event file spreadsheet</param>
        /// <param name="ToKhaiInfo">Meta data file excel</param>
        /// <param name="TTinChung">TTinChung</param>
        /// <param name="PeriodInfo">Kỳ</param>
        /// <param name="idxRow">Chỉ số dòng click</param>
        /// <param name="idxCol">Chỉ số cột click</param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // The spread reports zero-based indices, so only a click on row 4, column 1 opens
                // the list template; a click on any other cell does nothing.
                if (idxRow == 4 && idxCol == 1)
                {
                    ShowBangKe(@"Bangke_01BCAC_BLP.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The exception is logged here and then passed on, so the caller's event code
                // still sees it.
                throw ex;
            }
        }

        /// <summary>
        /// Copies the template to the temp folder under the same file name, overwriting any earlier
        /// copy, so repeated clicks work and the template under INTERFACE_TEMPLATES is never opened
        /// directly. The copy is then opened with the shell's associated program.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                string copyFileName = Path.GetTempPath() + sFileName;
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, copyFileName, true);
                // Process.Start with a file path lets the shell choose the program that opens the
                // file.
                System.Diagnostics.Process.Start(copyFileName);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Any failure during the copy or the start is logged and reported to the user with
                // a frmMessage dialog. It is not rethrown, so ButtonClick_0 does not see it.
                TAX.HTKK.Utilities.Control.frmMessage frm = new TAX.HTKK.Utilities.Control.frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Hàm xử lý event KeyPress trên file excel
        /// </summary>
        /// <param name="win">Contrl Event file spreadsheet</param>
        /// <param name="ToKhaiInfo">Meta dât files</param>
        /// <param name="idxSheet">Chỉ số sheet</param>
        /// <param name="idxRow">Chỉ số dòng</param>
        /// <param name="idxCol">Chỉ số cột</param>
        /// <param name="e">Các tham số</param>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                // Only sheet 0 is filtered; key presses on any other sheet are left alone.
                if (idxSheet == 0)
                {
                    SheetView m_sView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    // DataLocationTemplateRowStart is one-based, so subtracting 1 gives the
                    // zero-based index of the first data row.
                    int lastRowIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    // Zero-based index of the last data row. For a template start of 20 with 3
                    // rows, the range is 19 to 21.
                    int lastDataRowIndex = lastRowIndex + tableInfo.RowsValues.Count - 1;
                    // ColumnLettersToIndex gives a one-based column, and the event index is
                    // zero-based, hence the minus 1.
                    int sttL = HTKKFile.ColumnLettersToIndex("L") - 1;
                    int sttM = HTKKFile.ColumnLettersToIndex("M") - 1;

                    if (idxRow >= lastRowIndex && idxRow <= lastDataRowIndex)
                    {
                        //Cho phép chỉ cho nhập số
                        //CẤM BẤM PHÍM TẮT
                        if (idxCol == sttL || idxCol == sttM)
                        {
                            // Filters the key through CompareKeycode with mode 1, but only in
                            // columns L and M of data rows; every other cell accepts any key.
                            GeneralFunctions.CompareKeycode(e, 1);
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
        /// Hàm xử lý event CellChange
        /// </summary>
        /// <param name="win">Contrl Event file spreadsheet</param>
        /// <param name="ToKhaiInfo">Meta dât files</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Kỳ</param>
        /// <param name="iRow">Chỉ số dòng</param>
        /// <param name="iCol">Chỉ số cột</param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Unlike KeyPress, this handler gets one-based iRow and iCol, so column numbers
                // are kept one-based and 1 is subtracted when a cell is read or written.
                SheetView m_sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int sttL = HTKKFile.ColumnLettersToIndex("L");
                int sttM = HTKKFile.ColumnLettersToIndex("M");
                int sttI = HTKKFile.ColumnLettersToIndex("I");
                int sttK = HTKKFile.ColumnLettersToIndex("K");
                int sttQ = HTKKFile.ColumnLettersToIndex("Q");

                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int lastRowIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;
                int lastDataRowIndex = lastRowIndex + tableInfo.RowsValues.Count - 1;

                string value = "";

                // The one-based row is moved down by 1 before it is compared with the zero-based
                // data range, so edits outside the data rows are ignored.
                if ((iRow - 1 >= lastRowIndex) && (iRow - 1 <= lastDataRowIndex))
                {
                    if (iCol == sttL || iCol == sttM)
                    {
                        // The edited L or M cell is reformatted in place with FormatSoHD before
                        // the quantity is worked out.
                        value = m_sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        m_sView.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatSoHD(value);

                        // Both L and M are read again after the reformat, so the count below uses
                        // the formatted text of the cell just edited.
                        string valueL = m_sView.Cells[(int)iRow - 1, sttL - 1].Text;
                        string valueM = m_sView.Cells[(int)iRow - 1, sttM - 1].Text;

                        // Text that ConvertToInt cannot turn into a number is counted as 0, the
                        // default passed here.
                        int intValueL = ConvertHelpers.ConvertToInt(valueL, 0);
                        int intValueM = ConvertHelpers.ConvertToInt(valueM, 0);
                        // Q is only recomputed when both L and M have text. If just one of them is
                        // filled, Q keeps its old value.
                        if (!HTKKFormater.isNullString(valueL) && !HTKKFormater.isNullString(valueM))
                        {
                            // Both values at zero give "0" in Q.
                            if (intValueL == 0 && intValueM == 0)
                            {
                                m_sView.Cells[(int)iRow - 1, sttQ - 1].Value = "0";
                            }
                            else if (intValueL == 0 && intValueM != 0)
                            {
                                // When the start is 0 the count is M itself. For example, L=0 and
                                // M=9 give 9.
                                m_sView.Cells[(int)iRow - 1, sttQ - 1].Value = (intValueM - intValueL).ToString();
                            }
                            else
                            {
                                // Otherwise the count includes both ends of the range. For
                                // example, L=5 and M=9 give 9-5+1=5. If M is less than L, the
                                // result is zero or negative, and Validate_0 flags that case
                                // separately.
                                m_sView.Cells[(int)iRow - 1, sttQ - 1].Value = (intValueM - intValueL + 1).ToString();
                            }
                        }
                        else if (HTKKFormater.isNullString(valueL) && HTKKFormater.isNullString(valueM))
                        {
                            // Clearing both L and M also clears Q.
                            m_sView.Cells[(int)iRow - 1, sttQ - 1].Text = "";
                        }
                    }

                    // Column K is reformatted with FormatKyHieuBLP each time it changes.
                    if (iCol == sttK)
                    {
                        value = m_sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        m_sView.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatKyHieuBLP(value);
                    }

                    if (iCol == sttI)
                    {
                        value = m_sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        m_sView.Cells[(int)iRow - 1, (int)iCol - 1].Text = value.ToUpper();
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
        /// Hàm xử lý khi thoát khỏi ô trong file Excel
        /// </summary>
        /// <param name="win">Contrl Event file spreadsheet</param>
        /// <param name="ToKhaiInfo">Toàn bộ metadata file Excel tờ khai</param>
        /// <param name="iRow">Dòng hiện tại của tờ khai</param>
        /// <param name="iCol">Cột hiện tại của tờ khai</param>
        /// <param name="iNewRow">Dòng mới của tờ khai</param>
        /// <param name="iNewCol">Cột mới của tờ khai</param>
        public void LeaveCell_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, long iRow,
            long iCol, long iNewRow, long iNewCol)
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

        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView m_sView = winFpSpread.Sheets[0];
                int sttH = HTKKFile.ColumnLettersToIndex("H");
                int sttI = HTKKFile.ColumnLettersToIndex("I");
                int sttJ = HTKKFile.ColumnLettersToIndex("J");

                // Only edits in column H are handled. Because the text is trimmed first, a key
                // typed with spaces around it still matches.
                if (iCol == sttH)
                {
                    string[] arr;
                    // The lookup only succeeds after GetDMBienLaiPhi has filled dicDMBienLaiPhi.
                    // Entries that did not split into exactly three parts are skipped, so arr[2]
                    // is always in range here.
                    if (dicDMBienLaiPhi.TryGetValue(m_sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim(), out arr) && arr.Length == 3)
                    {
                        m_sView.Cells[(int)iRow - 1, sttJ - 1].Text = arr[2];
                        m_sView.Cells[(int)iRow - 1, sttI - 1].Text = arr[1];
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
        /// Hàm check data validation file excel tờ khai
        /// </summary>
        /// <param name="winFpSpread">Contrl Event file spreadsheet</param>
        /// <param name="ToKhaiInfo">Meta dât files</param>
        /// <param name="TTinChung">Thông tin tờ khai</param>
        /// <param name="PeriodInfo">Kỳ</param>
        /// <param name="HeaderInfo">Thông tin người khai thiết lập ở form đăng nhập</param>
        /// <param name="levelWarning">Lỗi báo ở sheet nào</param>
        /// <returns>true nếu data valid</returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Runs the sheet 0 checks first. Those checks set tab 0's colour themselves.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                int key;
                int value;
                // The loop only adds pink: it turns the tab at each key pink when that key's value
                // is 2, and it never resets any tab. levelWarning must not be null.
                foreach (var de in levelWarning)
                {
                    key = de.Key;
                    value = de.Value;
                    if (value == 2 && winFpSpread.TabStrip[key].BackColor != System.Drawing.Color.Pink)
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.Pink;
                }
                // There is no false return; a problem shows up either as cell and tab colours or
                // as an exception that is rethrown.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm check data validation của file excel bảng kê phí
        /// </summary>
        /// <param name="winFpSpread">Contrl Event file spreadsheet</param>
        /// <param name="ToKhaiInfo">Meta dât files</param>
        /// <param name="TTinChung">Thông tin tờ khai</param>
        /// <param name="PeriodInfo">Kỳ</param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Set to 2 by a zero in L or M, or by any 1 in arrWarning, and then used to pick
                // tab 0's colour at the end.
                int errLevel = 0;

                string maDonViTinh;

                //Get ngôn ngữ
                SheetView sView = winFpSpread.Sheets[0];

                // GetMessage reads a message text from cell E_14 on sheet 0. It is used below as
                // the message for duplicate rows in the table-0 check.
                maDonViTinh = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14"));

                // The message texts for the checks come from the last sheet. Each one is read from
                // a fixed zero-based row in column E, so moving those cells changes which message
                // appears with which check.
                sView = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1];

                string tyLeToiThieuAdd = sView.Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string tyLeToiThieuLast = sView.Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string phuLucTyLeHang1 = sView.Cells[14, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string phuLucTyLeHang2 = sView.Cells[15, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string phuLucMauBLHang1 = sView.Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string phuLucMauBLHang2 = sView.Cells[11, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string ngayTu = sView.Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string ngayDen = sView.Cells[13, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                string warningThuC = sView.Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string warningThuD = sView.Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string warningNgayThu = sView.Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string warningNgayThu1 = sView.Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                //Gọi sheet
                sView = winFpSpread.Sheets[0];

                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                List<int> arrWarning = new List<int>();

                // One-based column numbers for the data columns. Each cell access subtracts 1.
                int col = HTKKFile.ColumnLettersToIndex("H");
                int colNhomBL = HTKKFile.ColumnLettersToIndex("C");
                int colMST = HTKKFile.ColumnLettersToIndex("D");
                int colTenNNT = HTKKFile.ColumnLettersToIndex("E");
                int colMaCC = HTKKFile.ColumnLettersToIndex("F");
                int colTenChungChi = HTKKFile.ColumnLettersToIndex("G");
                int colKyHieuBL = HTKKFile.ColumnLettersToIndex("I");
                int colMauSoBL = HTKKFile.ColumnLettersToIndex("J");
                int colDenNgay = HTKKFile.ColumnLettersToIndex("K");
                int colSoBLDau = HTKKFile.ColumnLettersToIndex("L");
                int colSoBLCuoi = HTKKFile.ColumnLettersToIndex("M");
                int SL = HTKKFile.ColumnLettersToIndex("Q");
                bool flagCheckFrequency = true;

                // Taken from table 0 only. It is used for the duplicate search and for the second
                // duplicate marking, even while other tables are being checked.
                int lastRowIndex = sheetInfo.Tables[0].Location.DataLocationTemplateRowStart - 1;

                // Each table supplies its own start row and row count, and every row in it gets
                // the same checks.
                for (int i = 0; i < sheetInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[i];
                    HTKKCMCDataLocation dataLocation = tableInfo.Location;

                    int rowStart = dataLocation.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> lstRows = tableInfo.RowsValues;


                    // The cell row is rowStart + index - 1, that is, zero-based. For a start of
                    // 20, index 0 reads row 19.
                    for (int index = 0; index < lstRows.Count; index++)
                    {
                        string valueColH = sView.Cells[rowStart + index - 1, col - 1].Text;
                        string valueColNhomBL = sView.Cells[rowStart + index - 1, colNhomBL - 1].Text;
                        string valueColMST = sView.Cells[rowStart + index - 1, colMST - 1].Text;
                        string valueColTenNNT = sView.Cells[rowStart + index - 1, colTenNNT - 1].Text;
                        string valueColMaCC = sView.Cells[rowStart + index - 1, colMaCC - 1].Text;
                        string valueColTenChungChi = sView.Cells[rowStart + index - 1, colTenChungChi - 1].Text;
                        string valueColKyHieuBL = sView.Cells[rowStart + index - 1, colKyHieuBL - 1].Text;
                        string valueColMauSoBL = sView.Cells[rowStart + index - 1, colMauSoBL - 1].Text;
                        string valueColDenNgay = sView.Cells[rowStart + index - 1, colDenNgay - 1].Text;
                        string valueColSoBLDau = sView.Cells[rowStart + index - 1, colSoBLDau - 1].Text;
                        string valueColSoBLCuoi = sView.Cells[rowStart + index - 1, colSoBLCuoi - 1].Text;
                        string valueColSL = sView.Cells[rowStart + index - 1, SL - 1].Text;


                        // A row counts as empty when all eleven text columns are blank and Q
                        // converts to 0. Empty rows lose any earlier marks and raise no warnings.
                        if (HTKKFormater.isNullString(valueColH) && HTKKFormater.isNullString(valueColNhomBL) &&
                            HTKKFormater.isNullString(valueColMST) && HTKKFormater.isNullString(valueColTenNNT) &&
                            HTKKFormater.isNullString(valueColMaCC) && HTKKFormater.isNullString(valueColTenChungChi) &&
                            HTKKFormater.isNullString(valueColKyHieuBL) && HTKKFormater.isNullString(valueColMauSoBL) &&
                            HTKKFormater.isNullString(valueColDenNgay) && HTKKFormater.isNullString(valueColSoBLDau) &&
                            HTKKFormater.isNullString(valueColSoBLCuoi) && ConvertHelpers.ConvertToDouble1(valueColSL) == 0)
                        {
                            HTKKFile.RemoveValidate(sView, rowStart + index - 1, col - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + index - 1, colNhomBL - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + index - 1, colMST - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + index - 1, colTenNNT - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + index - 1, colMaCC - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + index - 1, colTenChungChi - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + index - 1, colKyHieuBL - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + index - 1, colMauSoBL - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + index - 1, colDenNgay - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + index - 1, colSoBLDau - 1, false);
                            HTKKFile.RemoveValidate(sView, rowStart + index - 1, colSoBLCuoi - 1, false);

                            // Footer marks are also cleared here. The unshifted J_32 and J_30
                            // positions are used, while the footer check below uses the shifted
                            // ones.
                            HTKKFile.RemoveValidate(sView, CellId_J32[1], CellId_J32[0], false);
                            HTKKFile.RemoveValidate(sView, CellId_J30[1], CellId_J30[0], false);
                        }
                        else
                        {
                           
                            HTKKFile.RemoveValidate(sView, rowStart + index - 1, colKyHieuBL - 1, false);

                            // The duplicate search runs again for every non-empty row. The
                            // returned array holds row indices as strings, and both duplicate
                            // checks below compare them with the current row.
                            string[] row = GeneralFunctions.checkTrung(winFpSpread,
                                lastRowIndex, "L", "M", "B", "J", "I", "K", "C", true, 1);

                            string value = "";

                            flagCheckFrequency = false;

                            if (HTKKFormater.isNullString(valueColH))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, col - 1, phuLucMauBLHang1, 0);
                                arrWarning.Add(1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + index - 1, col - 1, false);
                                arrWarning.Add(0);
                            }

                            // Each check adds 1 to arrWarning when it flags a cell and 0 when it
                            // does not. At the end, any 1 turns tab 0 pink.
                            if (HTKKFormater.isNullString(valueColMauSoBL) && !HTKKFormater.isNullString(valueColH))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colMauSoBL - 1, phuLucMauBLHang1, 0);
                                arrWarning.Add(1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + index - 1, colMauSoBL - 1, false);
                                arrWarning.Add(0);
                            }


                            if (HTKKFormater.isNullString(valueColSoBLDau) && !HTKKFormater.isNullString(valueColH))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colSoBLDau - 1, phuLucMauBLHang1, 0);
                                arrWarning.Add(1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + index - 1, colSoBLDau - 1, false);
                                arrWarning.Add(0);
                            }

                            if (HTKKFormater.isNullString(valueColSoBLCuoi) && !HTKKFormater.isNullString(valueColH))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colSoBLCuoi - 1, phuLucMauBLHang1, 0);
                                arrWarning.Add(1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + index - 1, colSoBLCuoi - 1, false);
                                arrWarning.Add(0);
                            }

                            // Column F is required whatever H holds.
                            if (HTKKFormater.isNullString(valueColMaCC))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colMaCC - 1, phuLucMauBLHang1, 0);
                                arrWarning.Add(1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + index - 1, colMaCC - 1, false);
                                arrWarning.Add(0);
                            }

                            // G must be a valid dd/MM/yyyy date. A bad format is marked yellow and
                            // counts as an error.
                            if (!HTKKFormater.isNullString(valueColTenChungChi))
                            {
                                // Check định dạng dd/MM/yyyy

                                if (!ValidateBase.ValidateFullDate(valueColTenChungChi, "dd/MM/yyyy"))
                                {
                                    HTKKFile.SetNodeBackGroundYellow(sView, rowStart + index - 1, colTenChungChi - 1, warningNgayThu);
                                    arrWarning.Add(1);
                                }
                                else
                                {
                                    DateTime ngayDauValue = ConvertHelpers.ConvertToDateTime(valueColTenChungChi, "dd/MM/yyyy");
                                    DateTime ngayMax = ConvertHelpers.ConvertToDateTime(PeriodInfo.DenNgay, "dd/MM/yyyy");
                                    DateTime ngayMin = ConvertHelpers.ConvertToDateTime(PeriodInfo.TuNgay, "dd/MM/yyyy");

                                    // A date outside the period from TuNgay to DenNgay, both ends
                                    // included, is marked yellow but adds 0, so on its own it does
                                    // not turn the tab pink.
                                    if (DateTime.Compare(ngayDauValue, ngayMax) > 0 || DateTime.Compare(ngayDauValue, ngayMin) < 0)
                                    {
                                        HTKKFile.SetNodeBackGroundYellow(sView, rowStart + index - 1, colTenChungChi - 1, ngayTu);
                                        arrWarning.Add(0);
                                    }
                                    else
                                    {
                                        HTKKFile.RemoveValidate(sView, rowStart + index - 1, colTenChungChi - 1, false);
                                        arrWarning.Add(0);
                                    }
                                }
                            }
                            else
                            {
                                // An empty G is marked pink and counts as an error.
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colTenChungChi - 1, phuLucMauBLHang1, 0);
                                arrWarning.Add(1);
                            }

                            if (HTKKFormater.isNullString(valueColKyHieuBL) && !HTKKFormater.isNullString(valueColH))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colKyHieuBL - 1, phuLucMauBLHang1, 0);
                                arrWarning.Add(1);
                            }
                            else
                            {
                                // CheckMauSoBLP gets I, "0" and H. Its result "1" or "2" only
                                // leads to a flag when H has text.
                                value = GeneralFunctions.CheckMauSoBLP(valueColKyHieuBL, "0", valueColH);

                                if (value == "1" && !HTKKFormater.isNullString(valueColH))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colKyHieuBL - 1, tyLeToiThieuLast, 0);
                                    arrWarning.Add(1);
                                }
                                else if (value == "2" && !HTKKFormater.isNullString(valueColH))
                                {
                                    if (valueColDenNgay.Length > 0)
                                    {
                                        if (valueColDenNgay.Substring(valueColDenNgay.Length - 1).Equals("E"))
                                        {
                                            if (GeneralFunctions.CheckSoLienBLPDT(valueColKyHieuBL, valueColH, valueColDenNgay).Equals("3"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colKyHieuBL - 1, warningNgayThu1, 0);
                                                arrWarning.Add(1);
                                            }

                                        }
                                        else
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colKyHieuBL - 1, tyLeToiThieuAdd, 0);
                                            arrWarning.Add(1);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colKyHieuBL - 1, tyLeToiThieuAdd, 0);
                                        arrWarning.Add(1);
                                    }

                                }
                                else
                                {
                                    if (valueColDenNgay.Length > 0)
                                    {
                                        if (valueColDenNgay.Substring(valueColDenNgay.Length - 1).Equals("E"))
                                        {
                                            if (GeneralFunctions.CheckSoLienBLPDT(valueColKyHieuBL, valueColH, valueColDenNgay).Equals("3"))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colKyHieuBL - 1, warningNgayThu1, 0);
                                                arrWarning.Add(1);
                                            }

                                        }
                                    }
                                }
                            }

                            // These two checks repeat the earlier L and M checks. They add a
                            // further 1 for a missing value, but nothing when the value is
                            // present.
                            if (HTKKFormater.isNullString(valueColSoBLDau) && !HTKKFormater.isNullString(valueColH))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colSoBLDau - 1, phuLucMauBLHang1, 0);
                                arrWarning.Add(1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + index - 1, colSoBLDau - 1, false);
                            }

                            if (HTKKFormater.isNullString(valueColSoBLCuoi) && !HTKKFormater.isNullString(valueColH))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colSoBLCuoi - 1, phuLucMauBLHang1, 0);
                                arrWarning.Add(1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + index - 1, colSoBLCuoi - 1, false);
                            }

                            // The range checks only run when both ends have text. An end value
                            // below the start value, such as L=9 and M=5, marks both cells and
                            // adds one warning.
                            if (!HTKKFormater.isNullString(valueColSoBLCuoi) && !HTKKFormater.isNullString(valueColSoBLDau))
                            {
                                if (ConvertHelpers.ConvertToInt(valueColSoBLCuoi, 0) <
                                    ConvertHelpers.ConvertToInt(valueColSoBLDau, 0))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colSoBLCuoi - 1, phuLucTyLeHang2, 0);
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colSoBLDau - 1, phuLucTyLeHang2, 0);
                                    arrWarning.Add(1);

                                }
                                else
                                {
                                    // When the range is in order, the row is marked as a duplicate
                                    // if its zero-based index appears in the checkTrung result.
                                    // This only happens when the result has more than one entry.
                                    if(row!=null&&row.Length>1)
                                    {
                                        for (int i1 = 0; i1 < row.Length; i1++)
                                        {
                                            if (rowStart + index - 1 == ConvertHelpers.ConvertToInt(row[i1], 0))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colSoBLCuoi - 1, ngayDen, 0);
                                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colSoBLDau - 1, ngayDen, 0);
                                                arrWarning.Add(1);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // A value that converts exactly to 0 is flagged with the E_25 message
                            // and sets errLevel straight to 2. Blank or non-numeric text gets the
                            // default -1 and passes this check.
                            if (ConvertHelpers.ToIntOrDefault(valueColSoBLCuoi, -1) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colSoBLCuoi - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), 0);
                                errLevel = 2;
                            }

                            if (ConvertHelpers.ToIntOrDefault(valueColSoBLDau, -1) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colSoBLDau - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), 0);
                                errLevel = 2;
                            }

                            // Column K is required when H has text. Otherwise it is upper-cased
                            // both in the local copy and in the cell before it is checked.
                            if (HTKKFormater.isNullString(valueColDenNgay) && !HTKKFormater.isNullString(valueColH))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colDenNgay - 1, phuLucMauBLHang1, 0);
                                arrWarning.Add(1);
                            }
                            else
                            {
                                valueColDenNgay = valueColDenNgay.ToUpper();
                                sView.Cells[rowStart + index - 1, colDenNgay - 1].Text = valueColDenNgay.ToUpper();

                               // The third argument is true when the period end date is on or
                               // after 1 January 2017. ParseExact throws if DenNgay is not in
                               // dd/MM/yyyy form, and the catch below logs that exception and
                               // rethrows it.
                               value = GeneralFunctions.CheckSoBLP(valueColDenNgay, valueColH,
                                    (DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) >= new DateTime(2017, 1, 1)));

                                // CheckSoBLP results "1" and "2" flag K only when H has text. Any
                                // other result clears K's mark.
                                if ((value == "1" || value == "2") && !HTKKFormater.isNullString(valueColH))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colDenNgay - 1, phuLucTyLeHang1, 0);
                                    arrWarning.Add(1);
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, rowStart + index - 1, colDenNgay - 1, false);
                                    arrWarning.Add(0);
                                }
                            }

                            // Column C is required and must pass CheckMaSoThue.
                            if (HTKKFormater.isNullString(valueColNhomBL))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colNhomBL - 1, phuLucMauBLHang1, 0);
                                arrWarning.Add(1);
                            }
                            else
                            {
                                if (!ValidateBase.CheckMaSoThue(valueColNhomBL))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + index - 1, colNhomBL - 1, phuLucMauBLHang2, 0);
                                    arrWarning.Add(1);
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, rowStart + index - 1, colNhomBL - 1, false);
                                    arrWarning.Add(0);
                                }
                            }
                            // This second duplicate check uses table 0's first row plus index, so
                            // on table 0 it points at the same row as the check above, but with
                            // the E_14 message. It dereferences row without a null check, so
                            // checkTrung is expected to return an array here.
                            if (row.Length > 1)
                            {
                                for (int i1 = 0; i1 < row.Length; i1++)
                                {
                                    if (lastRowIndex + index == Convert.ToInt32(row[i1]))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, lastRowIndex + index, colSoBLDau - 1, maDonViTinh, 0);
                                        HTKKFile.SetNodeBackGroundPink(sView, lastRowIndex + index, colSoBLCuoi - 1, maDonViTinh, 0);
                                        arrWarning.Add(1);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // The footer cells come after the data rows. Their template positions are moved
                // down by table 0's row count minus one; with 5 rows, J_30 is read four rows
                // lower.
                TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sheetInfo1 = ToKhaiInfo.SheetInfos[0];
                TAX.HTKK.Utilities.Entity.HTKKCMCTableInfo tableInfo1 = sheetInfo1.Tables[0];

                string valueNgay = sView.Cells[CellId_J30[1] + tableInfo1.RowsValues.Count - 1, CellId_J30[0]].Text;
                string valueNgayDKNgay = sView.Cells[CellId_J32[1] + tableInfo1.RowsValues.Count - 1, CellId_J32[0]].Text;

                // The shifted J_30 cell must have text.
                if (HTKKFormater.isNullString(valueNgay))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_J30[1] + tableInfo1.RowsValues.Count - 1, CellId_J30[0], phuLucMauBLHang1, 0);
                    arrWarning.Add(1);
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, CellId_J30[1] + tableInfo1.RowsValues.Count - 1, CellId_J30[0], false);
                    arrWarning.Add(0);
                }

                // The shifted J_32 cell must hold a dd/MM/yyyy date that is not after today and
                // not before the period's TuNgay.
                if (HTKKFormater.isNullString(valueNgayDKNgay))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_J32[1] + tableInfo1.RowsValues.Count - 1, CellId_J32[0], phuLucMauBLHang1, 0);
                    arrWarning.Add(1);
                }
                else
                {
                    // Check định dạng dd/MM/yyyy
                    if (!ValidateBase.ValidateFullDate(valueNgayDKNgay, "dd/MM/yyyy"))
                    {
                        // A value that is present but is not a valid dd/MM/yyyy date is flagged
                        // with the message read from row 21.
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_J32[1] + tableInfo1.RowsValues.Count - 1, CellId_J32[0], warningNgayThu, 0);
                        arrWarning.Add(1);
                    }
                    else
                    {
                        DateTime ngayKy = ConvertHelpers.ConvertToDateTime(valueNgayDKNgay, "dd/MM/yyyy");
                        // Today is formatted and then parsed again to drop the time of day, so a
                        // date equal to today is not treated as later.
                        DateTime curentDate = ConvertHelpers.ConvertToDateTime(DateTime.Now.ToString("dd/MM/yyyy"), "dd/MM/yyyy");
                        DateTime ngayMauMin = ConvertHelpers.ConvertToDateTime(PeriodInfo.TuNgay, "dd/MM/yyyy");
                        DateTime ngayMauMax = ConvertHelpers.ConvertToDateTime(PeriodInfo.DenNgay, "dd/MM/yyyy");

                        // The later-than-today check comes first. A date that is both in the
                        // future and before TuNgay gets only the row 19 message.
                        if (DateTime.Compare(ngayKy, curentDate) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, CellId_J32[1] + tableInfo1.RowsValues.Count - 1, CellId_J32[0], warningThuD, 0);
                            arrWarning.Add(1);
                        }
                        else if (DateTime.Compare(ngayKy, ngayMauMin) < 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, CellId_J32[1] + tableInfo1.RowsValues.Count - 1, CellId_J32[0], warningThuC, 0);
                            arrWarning.Add(1);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, CellId_J32[1] + tableInfo1.RowsValues.Count - 1, CellId_J32[0], false);
                            arrWarning.Add(0);
                        }
                    }
                }

                // One flagged check is enough to make the whole sheet an error.
                for (int index = 0; index < arrWarning.Count; index++)
                {
                    if (arrWarning[index] == 1)
                    {
                        errLevel = 2;
                        break;
                    }
                }

                // sView is sheet 0 again here, so only tab 0 changes colour: pink for errors, and
                // white when nothing was flagged.
                if (errLevel == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (errLevel == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];

                // Zero-based first data row. Only table 0's rows are processed here.
                int lastRowIndex = tableInfo.Location.DataLocationTemplateRowStart - 1;
                string valueKH = "";
                int sttH = HTKKFile.ColumnLettersToIndex("H");
                int sttI = HTKKFile.ColumnLettersToIndex("I");

                for (int index = 0; index < tableInfo.RowsValues.Count; index++)
                {
                    valueKH = sView.Cells[lastRowIndex + index, sttI - 1].Text;
                    if (valueKH.Length > 5)
                    {
                        sView.Cells[lastRowIndex + index, sttH - 1].Text = valueKH.Substring(0, 5);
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
        /// Returns the cached map when it has entries, so later calls read neither pathFile nor the
        /// file again. When the first load finds no Item elements, both maps stay empty, and the
        /// next call reads the file again.
        /// </summary>
        public Dictionary<string, string> GetDMBienLaiPhi(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                if (dicDMBienLaiPhiTmp.Count > 0)
                    return dicDMBienLaiPhiTmp;

                Dictionary<string, string[]> tmp = new Dictionary<string, string[]>();
                Dictionary<string, string> dicPhi = new Dictionary<string, string>();

                //Read file xml
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, XmlDocument does not fetch external DTDs or entities while
                // loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(pathFile);

                // Every element named Item is read, wherever it sits in the document.
                XmlNodeList xNodeElements = xmlDoc.GetElementsByTagName("Item");
                string strData;
                string[] arr;
                string Key;
                string strPhi;

                foreach (XmlNode node in xNodeElements)
                {
                    // Each Item must have a Value attribute. If one is missing, the exception is
                    // caught below and the method returns null.
                    strData = node.Attributes["Value"].Value;
                    // Value is split on "###". A value without that separator gives a one-element
                    // array, and arr[1] then throws, which ends in a null return.
                    arr = Regex.Split(strData, @"###");
                    Key = arr[1];
                    strPhi = arr[1];

                    // When keys repeat, the first Item wins in both maps, because later duplicates
                    // are skipped.
                    if (!dicPhi.ContainsKey(Key)) dicPhi.Add(Key, strPhi);

                    if (!tmp.ContainsKey(Key)) tmp.Add(Key, arr);
                }

                // The fields are only replaced after the whole file has been read, so a failure
                // partway through leaves the old maps as they were.
                dicDMBienLaiPhi = tmp;
                dicDMBienLaiPhiTmp = dicPhi;
                return dicPhi;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // After logging, a failure returns null instead of throwing, so callers must check
                // the result before using it.
                return null;
            }
        }
        #endregion "public method"
    }
}
