/*
 * Fills, reacts to edits in, validates and post-processes the first sheet of a FarPoint Spread
 * form whose table rows describe invoice ranges. GetDMHoaDon loads an XML catalogue of invoice
 * templates into instance fields. The edit, change, validation and import handlers then look up a
 * row's column C value or column O prefix in that catalogue. Edit handlers fill dependent cells
 * and counts as the user types. Validate_0 re-checks every table row, colours each bad cell pink
 * (error) or yellow (warning) with a message, and colours the sheet tab by the worst level found.
 * FinishImportXML re-derives the hidden type code in column AI after an XML import.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds catalogue state per instance, so GetDMHoaDon must have loaded the catalogue on the
    /// same instance before CellEditchange_0, CellChange_0 or FinishImportXML run; otherwise
    /// dictionary lookups throw KeyNotFoundException and FinishImportXML finds no prefixes.
    /// </summary>
    public class InvoiceSheetHandler
    {
        #region Khai báo các biến sử dụng

        /// <summary>
        /// Maps each catalogue key (second "###" field of an item) to itself; GetDMHoaDon returns
        /// it and treats a non-empty map as "already loaded".
        /// </summary>
        private Dictionary<string, string> dicDMHoaDonTmp = new Dictionary<string, string>();
        /// <summary>
        /// Maps each catalogue key to all "###" fields of its item. Index 0 is written to column AI
        /// as the type code and index 2 to column D.
        /// </summary>
        private Dictionary<string, string[]> dicDMHoaDon = new Dictionary<string, string[]>();
        /// <summary>
        /// Raw "Value" strings of the catalogue in file order; FinishImportXML scans them in this
        /// order, so the first matching prefix wins.
        /// </summary>
        private List<string> listHD = new List<string>();

        /// <summary>
        /// Path of the static cell that Validate_0 requires to be non-empty after the row checks.
        /// </summary>
        private string pathCellNguoiKy = "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/nguoiKy";
        /// <summary>
        /// Path of the static cell that AutoBindData_0 fills with the declaration period.
        /// </summary>
        private string pathCellNgayKy = "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy";
        #endregion
        /// <summary>
        /// Each idxCol_ property subtracts 1 from HTKKFile.ColumnLettersToIndex to give the
        /// zero-based column index that SheetView.Cells expects; all row and column checks below
        /// compare against these.
        /// </summary>
        private int idxCol_C
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("C") - 1;
            }
        }
        private int idxCol_D
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("D") - 1;
            }
        }

        private int idxCol_O
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("O") - 1;
            }
        }

        private int idxCol_S
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("S") - 1;
            }
        }

        private int idxCol_U
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("U") - 1;
            }
        }

        private int idxCol_V
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("V") - 1;
            }
        }

        private int idxCol_Y
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("Y") - 1;
            }
        }

        private int idxCol_AA
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AA") - 1;
            }
        }

        private int idxCol_AI
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AI") - 1;
            }
        }

        /// <summary>
        /// Do du lieu ra cac vi tri
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Only the first sheet and the first static cell whose Path matches pathCellNgayKy
                // are used; if no such cell is defined nothing is written.
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCCellInfo cell = sInfo.StaticCells.Find(delegate (HTKKCMCCellInfo item) { return item.Path.Equals(pathCellNgayKy); });
                if (cell != null)
                {
                    // Template RowIndex and ColIndex are one-based, hence the -1 on both before
                    // indexing Cells.
                    sView.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Text = PeriodInfo.kyKKhai;
                }
            }
            catch (Exception ex)
            {
                // Every handler here logs the failure with its own method name through
                // HTKKFile.Log and then rethrows, so callers still see the exception.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                // Only keystrokes on sheet 0 are handled; other sheets pass through untouched.
                if (idxSheet == 0)
                {
                    SheetView shView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo sTable = sInfo.Tables[0];
                    // idxRow is zero-based here, so the table start is shifted by one; with
                    // DataLocationTemplateRowStart 10 and three rows in RowsValues, rows 9 to 11
                    // qualify.
                    int irowDataLocationTemplateRowStart = sTable.Location.DataLocationTemplateRowStart - 1;
                    int irowDataLocationEnd = irowDataLocationTemplateRowStart + sTable.RowsValues.Count - 1;
                    if (idxRow >= irowDataLocationTemplateRowStart && idxRow <= irowDataLocationEnd)
                    {
                        // Keystrokes are filtered only in the two range-number columns V and Y, by
                        // passing the event to GeneralFunctions.CompareKeycode with mode 1.
                        if (idxCol == idxCol_V || idxCol == idxCol_Y)
                        {
                            GeneralFunctions.CompareKeycode(e, 1);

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

        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView shView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                HTKKCMCTableInfo sTable = sInfo.Tables[0];

                // Unlike the other handlers, iRow is treated as one-based here, so the start row
                // is not shifted and cells are addressed with iRow - 1;
                // DataLocationTemplateRowStart 10 with three rows accepts iRow 10 to 12.
                int irowDataLocationTemplateRowStart = sTable.Location.DataLocationTemplateRowStart;
                int irowDataLocationEnd = irowDataLocationTemplateRowStart + sTable.RowsValues.Count - 1;
               
                if (iRow >= irowDataLocationTemplateRowStart && iRow <= irowDataLocationEnd)
                {
                    // Reacts only to edits in column C, whose text is the catalogue key selecting
                    // the invoice template.
                    if ((iCol - 1) == idxCol_C)
                    {
                        string KyHieuMauHD = shView.Cells[(int)iRow - 1, idxCol_C].Text;
                        // Clearing column C also clears the dependent cells D, O and AI so no
                        // stale template data stays in the row.
                        if (HTKKFormater.isNullString(KyHieuMauHD))
                        {
                            shView.Cells[(int)iRow - 1, idxCol_D].ResetValue();
                            shView.Cells[(int)iRow - 1, idxCol_O].ResetValue();
                            shView.Cells[(int)iRow - 1, idxCol_AI].ResetValue();
                        }
                        else
                        {
                            // Throws KeyNotFoundException, logged and rethrown below, when the
                            // text is not a catalogue key or the catalogue was never loaded.
                            string[] hoaDonInfo = dicDMHoaDon[KyHieuMauHD];
                            shView.Cells[(int)iRow - 1, idxCol_D].Text = hoaDonInfo[2];
                            shView.Cells[(int)iRow - 1, idxCol_AI].Text = hoaDonInfo[0];
                            // Column O is prefilled with the column C text only when the
                            // template's field 2 is non-empty; otherwise O is emptied.
                            if (!HTKKFormater.isNullString(hoaDonInfo[2]))
                                shView.Cells[(int)iRow - 1, idxCol_O].Text = KyHieuMauHD;
                            else
                                shView.Cells[(int)iRow - 1, idxCol_O].ResetValue();

                            // The type code just written to AI chooses the allowed length of
                            // column O: "0" or "4" allow 13 characters, any other code allows 20.
                            // A fresh TextCellType replaces whatever cell type O had before.
                            string kieudata = shView.Cells[(int)iRow - 1, idxCol_AI].Text;
                            TextCellType txtCellType;
                            if (kieudata.Equals("0") || kieudata.Equals("4"))
                            {
                                txtCellType = new TextCellType() { WordWrap = true };
                                txtCellType.MaxLength = 13;
                                shView.Cells[(int)iRow - 1, idxCol_O].CellType = txtCellType;
                            }
                            else
                            {
                                txtCellType = new TextCellType() { WordWrap = true };
                                txtCellType.MaxLength = 20;
                                shView.Cells[(int)iRow - 1, idxCol_O].CellType = txtCellType;
                            }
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

        /// <summary>
        /// The try block is empty, so this handler performs no work and cannot raise an exception.
        /// </summary>
        public void LeaveCell_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, long iRow, long iCol, long iNewRow, long iNewCol)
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

        /// <summary>
        /// Tính số lượng và định dạng dữ liệu khi sự kiện cell change
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView shView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                #region Tọa độ bảng - Table Index
                HTKKCMCTableInfo sTable = sInfo.Tables[0];
                // iRow and iCol arrive one-based here, so both are compared as iRow - 1 and iCol -
                // 1 against the zero-based table range and column indexes.
                int irowDataLocationTemplateRowStart = sTable.Location.DataLocationTemplateRowStart - 1;
                int irowDataLocationEnd = irowDataLocationTemplateRowStart + sTable.RowsValues.Count - 1;

                #endregion
                #region Tính số lượng
                int iDotMatDtu, iDotDenDtu;
                if (iRow - 1 >= irowDataLocationTemplateRowStart && iRow - 1 <= irowDataLocationEnd)
                {
                    if ((iCol - 1) == idxCol_V || (iCol - 1) == idxCol_Y)
                    {
                        // Non-numeric or empty text in V or Y is read as 0 through the default
                        // argument of ConvertToInt.
                        iDotMatDtu = ConvertHelpers.ConvertToInt(shView.Cells[(int)iRow - 1, idxCol_V].Text, 0);
                        iDotDenDtu = ConvertHelpers.ConvertToInt(shView.Cells[(int)iRow - 1, idxCol_Y].Text, 0);
                        // AA receives the inclusive count of invoices from V to Y, or 0 when both
                        // are 0 or the range is reversed. V 5 and Y 12 give 12 - 5 + 1 = 8; V 12
                        // and Y 5 give 0. The count is taken from the raw text before FormatSoHD
                        // rewrites V or Y below.
                        if (iDotMatDtu == 0 && iDotDenDtu == 0 || iDotMatDtu > iDotDenDtu)
                            shView.Cells[(int)iRow - 1, idxCol_AA].Value = 0;
                        else
                        {
                            shView.Cells[(int)iRow - 1, idxCol_AA].Value = (iDotDenDtu) - (iDotMatDtu) + 1;
                        }

                    }

                }

                #endregion
                #region format so hd, kyhieu - uppercase
                // This second block runs after the count and rewrites the edited cell's own text,
                // so the reformatted value is what stays in V, Y, S or O.
                string strTemp = "";
                if (iRow - 1 >= irowDataLocationTemplateRowStart && iRow - 1 <= irowDataLocationEnd)
                {
                    if ((iCol - 1) == idxCol_V || (iCol - 1) == idxCol_Y)
                    {
                        strTemp = shView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        // V and Y are normalised through GeneralFunctions.FormatSoHD.
                        shView.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatSoHD(strTemp);
                    }

                    if ((iCol - 1) == idxCol_S)
                    {
                        strTemp = shView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        // Column S is normalised through GeneralFunctions.FormatKyHieu.
                        shView.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatKyHieu(strTemp);
                    }

                    if ((iCol - 1) == idxCol_O)
                    {
                        // The type code for column O is taken from field 0 of the catalogue entry
                        // for the row's column C key; this lookup throws if C holds text that is
                        // not a catalogue key.
                        string KyHieuMauHD = shView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Text;
                        string TypeData = "";
                        if (!string.IsNullOrEmpty(KyHieuMauHD))
                            TypeData = dicDMHoaDon[KyHieuMauHD][0];

                        // Column O is upper-cased unless the type code is "3"; with an empty C the
                        // code is "" and the text is upper-cased.
                        if (!TypeData.Equals("3"))
                        {
                            strTemp = shView.Cells[(int)iRow - 1, idxCol_O].Text;
                            shView.Cells[(int)iRow - 1, idxCol_O].Text = strTemp.ToUpper();
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #region Valid Tờ khai
        /// <summary>
        /// Always returns true when no exception occurs. The result of the check is the cell
        /// colouring and the tab colour set by Validate_0, not this value.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;

            }
        }


        /// <summary>
        /// Valid du lieu to khai
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Walks every table row in order, first clearing the marks on the six input columns.
            // It then applies the checks in sequence, each able to re-mark a cell: template C, D
            // and O, series S, range V and Y, and finally duplicates. Later checks overwrite
            // earlier marks on the same cell.
            try
            {
                ///
                /// 0: OK
                /// 1: Canh bao
                /// 2: Error
                ///
                int tabColor = 0;
                // Starts from the level already stored under key 0, so a prior level is kept when
                // no row changes it. Any error sets 2, and a warning sets 1 only when no error
                // has been found, so the highest level wins.
                levelWarning.TryGetValue(0, out tabColor);

                SheetView shView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo sTable = sInfo.Tables[0];
                int irowDataLocationTemplateRowStart = sTable.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rInfo = sTable.RowsInfo;

                // Each message text is read from the sheet through HTKKFile.GetMessage with a code
                // from GeneralFunctions.ArrayCellId; the same message from E_38 is reused for
                // every "required but empty" cell.
                string strMessageSoHD = HTKKFile.GetMessage(shView, GeneralFunctions.ArrayCellId("E_33"));
                string strMessageSoHDDaXuatDuLieuDT = HTKKFile.GetMessage(shView, GeneralFunctions.ArrayCellId("E_41"));
                string strMessageKyHieuSoHD = HTKKFile.GetMessage(shView, GeneralFunctions.ArrayCellId("E_36"));


                string strMessageKyHieuMauSoHD = HTKKFile.GetMessage(shView, GeneralFunctions.ArrayCellId("E_32"));
                string strMessageQuyDinhDoanKyHieuSoHD = HTKKFile.GetMessage(shView, GeneralFunctions.ArrayCellId("E_34"));
                string strMessageTanSuatSDMauHD = HTKKFile.GetMessage(shView, GeneralFunctions.ArrayCellId("E_38"));
                string strMessageSoLuongHDDastNdung = HTKKFile.GetMessage(shView, GeneralFunctions.ArrayCellId("E_37"));
                string strMessageHDCoTuIn = HTKKFile.GetMessage(shView, GeneralFunctions.ArrayCellId("E_55"));


                // Duplicate detection runs once over the whole table before the loop, using
                // columns V, Y, B, D, O and S. It returns row indexes as strings, which are later
                // compared with zero-based sheet row numbers.
                string[] sttCheckTrung = GeneralFunctions.checkTrung(winFpSpread, irowDataLocationTemplateRowStart, "V", "Y", "B", "D", "O", "S", "", false, 1);
                // One buffer is reused for every row. Slots 0 to 5 hold the trimmed texts of C, D,
                // O, S, V and Y, and rInfo.Cells must have at least six entries or the writes
                // below throw.
                string[] strRowInfo = new string[rInfo.Cells.Count];
                for (int i = 0; i < sTable.RowsValues.Count; i++)
                {

                    strRowInfo[0] = shView.Cells[irowDataLocationTemplateRowStart + i, idxCol_C].Text.Trim();
                    strRowInfo[1] = shView.Cells[irowDataLocationTemplateRowStart + i, idxCol_D].Text.Trim();
                    strRowInfo[2] = shView.Cells[irowDataLocationTemplateRowStart + i, idxCol_O].Text.Trim();
                    strRowInfo[3] = shView.Cells[irowDataLocationTemplateRowStart + i, idxCol_S].Text.Trim();
                    strRowInfo[4] = shView.Cells[irowDataLocationTemplateRowStart + i, idxCol_V].Text.Trim();
                    strRowInfo[5] = shView.Cells[irowDataLocationTemplateRowStart + i, idxCol_Y].Text.Trim();


                    // When HaveToValidateRow returns false, the row only loses its marks on the
                    // six columns and none of the checks below run.
                    bool isInvalidRow = GeneralFunctions.HaveToValidateRow(rInfo, strRowInfo);
                    if (!isInvalidRow)
                    {
                        HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_C);
                        HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_D);
                        HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_O);
                        HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_S);
                        HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_V);
                        HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_Y);                  
                    }
                    else
                    {
                        #region Start Valid kiem tra hoa don
                        // Marks are cleared before re-checking, so a cell that passes every check
                        // ends unmarked even if an earlier run had coloured it.
                        HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_C);
                        HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_D);
                        HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_O);
                        HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_S);
                        HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_V);
                        HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_Y);

                        // The AI type code, written by CellEditchange_0 or FinishImportXML, steers
                        // the O and S format checks.
                        string KyHieuDtuHDon = shView.Cells[irowDataLocationTemplateRowStart + i, idxCol_AI].Text;
                        // The row's column C value is stored in a static field of GeneralFunctions
                        // before its check helpers run for this row, so that field always holds
                        // the last validated row's value.
                        GeneralFunctions.strMauSoHD_01GTKT = strRowInfo[0];


                        if (HTKKFormater.isNullString(strRowInfo[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(shView, irowDataLocationTemplateRowStart + i, idxCol_C, strMessageTanSuatSDMauHD);
                            tabColor = 2;

                        }

                        if (HTKKFormater.isNullString(strRowInfo[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(shView, irowDataLocationTemplateRowStart + i, idxCol_D, strMessageTanSuatSDMauHD);
                            tabColor = 2;
                        }
                        if (HTKKFormater.isNullString(strRowInfo[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(shView, irowDataLocationTemplateRowStart + i, idxCol_O, strMessageTanSuatSDMauHD);
                            tabColor = 2;
                        }
                        else
                        {
                            // For the "TT120" template, column O is only checked for being
                            // present; the format checks below are skipped.
                            if (strRowInfo[0] != "TT120")
                            {
                                ///Kiểm tra KyHieuHoaDon(col O) bắt đầu bằng KyHieuMauHoaDon (col C)
                                string TinhHopLeKHHD = GeneralFunctions.CheckMauSoHD(strRowInfo[2], KyHieuDtuHDon, strRowInfo[0]);
                                // CheckMauSoHD returns a code. "1" marks O as an error. "2" leads
                                // to the series check on S. Any other code gives the milder path
                                // below.
                                if (TinhHopLeKHHD.Equals("1"))
                                {
                                    HTKKFile.SetNodeBackGroundPink(shView, irowDataLocationTemplateRowStart + i, idxCol_O, strMessageKyHieuMauSoHD);
                                    tabColor = 2;
                                }
                                else if (TinhHopLeKHHD.Equals("2"))///Khong Hop le
                                {
                                    // Under code "2" an empty S leaves O unmarked here, because S
                                    // gets its own "required" error further down.
                                    if (strRowInfo[3].Length > 0)
                                    {
                                        // Only a series ending in "E" goes on to CheckSoLienHDDT.
                                        // Any other ending is an error on O under code "2", but
                                        // under other codes it just clears O.
                                        if (strRowInfo[3].Substring(strRowInfo[3].Length - 1).Equals("E"))
                                        {
                                            ///Kiểm tra số liên HD đúng vs trước chữ E hay không
                                            if (GeneralFunctions.CheckSoLienHDDT(strRowInfo[2], KyHieuDtuHDon, strRowInfo[0], strRowInfo[3]).Equals("3"))
                                            {
                                                // CheckSoLienHDDT returning "3" is only a warning: O
                                                // turns yellow, and tabColor rises to 1 but never
                                                // lowers an error level of 2.
                                                HTKKFile.SetNodeBackGroundYellow(shView, irowDataLocationTemplateRowStart + i, idxCol_O, strMessageHDCoTuIn);
                                                if (tabColor < 2)
                                                    tabColor = 1;

                                            }
                                            else
                                                HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_O);
                                        }
                                        else
                                        {
                                            HTKKFile.SetNodeBackGroundPink(shView, irowDataLocationTemplateRowStart + i, idxCol_O, strMessageQuyDinhDoanKyHieuSoHD);
                                            tabColor = 2;
                                        }
                                    }
                                }
                                else///HTCTU
                                {
                                    // Same series check as above, except a series not ending in
                                    // "E" clears O instead of raising an error.
                                    if (strRowInfo[3].Length > 0)
                                    {
                                        if (strRowInfo[3].Substring(strRowInfo[3].Length - 1).Equals("E"))
                                        {
                                            ///Kiểm tra số liên HD đúng vs trước chữ E hay không
                                            if (GeneralFunctions.CheckSoLienHDDT(strRowInfo[2], KyHieuDtuHDon, strRowInfo[0], strRowInfo[3]).Equals("3"))
                                            {
                                                HTKKFile.SetNodeBackGroundYellow(shView, irowDataLocationTemplateRowStart + i, idxCol_O, strMessageHDCoTuIn);
                                                if (tabColor < 2)
                                                    tabColor = 1;
                                            }
                                            else
                                                HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_O);
                                        }
                                        else
                                            HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_O);
                                    }
                                }
                            }
                        }


                        if (HTKKFormater.isNullString(strRowInfo[3]))
                        {
                            HTKKFile.SetNodeBackGroundPink(shView, irowDataLocationTemplateRowStart + i, idxCol_S, strMessageTanSuatSDMauHD);
                            tabColor = 2;
                        }
                        else
                        {
                            // The format of S is checked only when C is filled and not "TT120";
                            // CheckSoHD uses the AI type code, and "1" and "2" are errors with
                            // different messages.
                            if (!string.IsNullOrEmpty(strRowInfo[0]) && strRowInfo[0] != "TT120")
                            {
                                string TinhHopLeSoHD = GeneralFunctions.CheckSoHD(strRowInfo[3], KyHieuDtuHDon);
                                if (TinhHopLeSoHD.Equals("1"))
                                {
                                    HTKKFile.SetNodeBackGroundPink(shView, irowDataLocationTemplateRowStart + i, idxCol_S, strMessageSoHD);
                                    tabColor = 2;
                                }
                                else if (TinhHopLeSoHD.Equals("2"))
                                {
                                    HTKKFile.SetNodeBackGroundPink(shView, irowDataLocationTemplateRowStart + i, idxCol_S, strMessageKyHieuSoHD);
                                    tabColor = 2;
                                }

                                else
                                    HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_S);

                            }
                        }
                        #endregion
                        #region Kiểm tra số lượng dải HD
                        // The V and Y pair is handled as a unit. If both are empty both are
                        // errors; if only one is empty that one is an error and the other is
                        // cleared; only when both are filled are their values compared.
                        if (HTKKFormater.isNullString(strRowInfo[4]) && HTKKFormater.isNullString(strRowInfo[5]))
                        {
                            HTKKFile.SetNodeBackGroundPink(shView, irowDataLocationTemplateRowStart + i, idxCol_V, strMessageTanSuatSDMauHD);
                            HTKKFile.SetNodeBackGroundPink(shView, irowDataLocationTemplateRowStart + i, idxCol_Y, strMessageTanSuatSDMauHD);
                            tabColor = 2;
                        }
                        else if (HTKKFormater.isNullString(strRowInfo[4]) && !HTKKFormater.isNullString(strRowInfo[5]))
                        {
                            HTKKFile.SetNodeBackGroundPink(shView, irowDataLocationTemplateRowStart + i, idxCol_V, strMessageTanSuatSDMauHD);
                            HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_Y);
                            tabColor = 2;
                        }
                        else if (!HTKKFormater.isNullString(strRowInfo[4]) && HTKKFormater.isNullString(strRowInfo[5]))
                        {
                            HTKKFile.SetNodeBackGroundPink(shView, irowDataLocationTemplateRowStart + i, idxCol_Y, strMessageTanSuatSDMauHD);
                            HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_V);
                            tabColor = 2;
                        }
                        else
                        {
                            // cot_D holds the column V value and cot_C the column Y value. The
                            // pair passes when Y is at least V and Y is positive, or when both are
                            // 0. V 5 and Y 12 passes, V 12 and Y 5 fails, V 5 and Y 0 fails, and V
                            // 0 and Y 0 passes.
                            double cot_D = ConvertHelpers.ConvertToDouble(shView.Cells[irowDataLocationTemplateRowStart + i, idxCol_V].Text);
                            double cot_C = ConvertHelpers.ConvertToDouble(shView.Cells[irowDataLocationTemplateRowStart + i, idxCol_Y].Text);
                            if (!((cot_C - cot_D) >= 0 && cot_C > 0 || (cot_D == 0 && cot_C == 0)))
                            {
                                HTKKFile.SetNodeBackGroundPink(shView, irowDataLocationTemplateRowStart + i, idxCol_V, strMessageSoLuongHDDastNdung);
                                HTKKFile.SetNodeBackGroundPink(shView, irowDataLocationTemplateRowStart + i, idxCol_Y, strMessageSoLuongHDDastNdung);
                                tabColor = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_V);
                                HTKKFile.RemoveValidate(shView, irowDataLocationTemplateRowStart + i, idxCol_Y);
                            }
                        }
                        // Duplicates are applied only when checkTrung returns more than one entry.
                        // A matching row gets E_41 on V and Y, overwriting any range mark set just
                        // above.
                        if (sttCheckTrung.Length > 1)
                        {
                            for (int j = 0; j < sttCheckTrung.Length; j++)
                            {
                                // Entries are parsed with Convert.ToInt32, which throws for text
                                // that is not an integer; the first match ends the scan for this
                                // row.
                                if ((irowDataLocationTemplateRowStart + i) == Convert.ToInt32(sttCheckTrung[j]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(shView, irowDataLocationTemplateRowStart + i, idxCol_V, strMessageSoHDDaXuatDuLieuDT);
                                    HTKKFile.SetNodeBackGroundPink(shView, irowDataLocationTemplateRowStart + i, idxCol_Y, strMessageSoHDDaXuatDuLieuDT);
                                    tabColor = 2;
                                    break;
                                }
                            }
                        }
                        #endregion
                    }
                }
                // After all rows, the static cell at pathCellNguoiKy must be non-empty. If no
                // static cell has that path, the check is skipped.
                HTKKCMCCellInfo cell = sInfo.StaticCells.Find(delegate (HTKKCMCCellInfo item) { return item.Path.Equals(pathCellNguoiKy); });
                if (cell != null)
                {
                    string strValueCellNgayKy = shView.Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(strValueCellNgayKy))
                    {
                        HTKKFile.SetNodeBackGroundPink(shView, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1, strMessageTanSuatSDMauHD);
                        tabColor = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(shView, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1);
                    }
                }
                #region Đổi màu sheet
                // The first tab shows the worst level: pink for 2, yellow for 1, white otherwise.
                // tabColor is never written back into levelWarning.
                if (tabColor == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else
                    if (tabColor == 1)
                        winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                    else
                        winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        /// <summary>
        /// Chuyển đổi dữ liệu định dạng XML sang Dictionary
        /// </summary>
        public Dictionary<string, string> GetDMHoaDon(string pathFile)
        {
            try
            {
                // The catalogue is parsed once per instance. Later calls return the cached map and
                // ignore pathFile, even if it names another file.
                if (dicDMHoaDonTmp.Count > 0)
                    return dicDMHoaDonTmp;
                Dictionary<string, string[]> dicHoaDon = new Dictionary<string, string[]>();
                Dictionary<string, string> dicHoaDonTemp = new Dictionary<string, string>();
                XmlDocument xDoc = new XmlDocument();
                // With XmlResolver set to null, Load does not fetch external DTDs or entities
                // referenced by the file.
                xDoc.XmlResolver = null;
                xDoc.Load(pathFile);
                // Every element named "Item" anywhere in the document is read, whatever its
                // parent.
                XmlNodeList xList = xDoc.GetElementsByTagName("Item");
                listHD = new List<string>();
                foreach (XmlNode node in xList)
                {
                    // Each item's Value attribute is split on the literal "###"; field 1 is the
                    // key and the whole array is kept for lookups.
                    string value = node.Attributes["Value"].Value;
                    string[] arrValue = Regex.Split(value, "###");
                    string key = arrValue[1];
                    string key1 = arrValue[1];
                    // Dictionary.Add throws on a repeated key. The same happens for an item
                    // without a Value attribute or with fewer than two fields, and the catch then
                    // returns null.
                    dicHoaDonTemp.Add(key, key1);
                    dicHoaDon.Add(key, arrValue);
                    listHD.Add(value);
                }
                // The instance dictionaries are replaced only after every item parsed. A failure
                // leaves them as they were, while listHD already holds the items read before the
                // failure.
                dicDMHoaDon = dicHoaDon;
                dicDMHoaDonTmp = dicHoaDonTemp;
                return dicHoaDonTemp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Unlike the other methods, failures here are logged and reported as a null result
                // instead of being rethrown.
                return null;
            }
        }
        public void ExportHeaderXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, System.Xml.XmlNode xmlNode)
        {
            // The try block is empty, so xmlNode is left unchanged and nothing is exported.
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView shView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo sTable = sInfo.Tables[0];
                // Rows are addressed zero-based from the table start, for every row counted in
                // RowsValues.
                int irowDataLocationTemplateRowStart = sTable.Location.DataLocationTemplateRowStart - 1;
                #region Khai bao bien dung trong ham
                string strKyHieuHoaDon = "";
                string sDicHoaDon = "";
                int index_C = HTKKFile.ColumnLettersToIndex("C");
                int index_O = HTKKFile.ColumnLettersToIndex("O");
                bool isCheck = true;
                #endregion
                for (int i = 0; i < sTable.RowsValues.Count; i++)
                {
                    // After an import, AI is rebuilt from column O alone, because an imported
                    // row's O value is matched against catalogue keys as a prefix.
                    strKyHieuHoaDon = shView.Cells[irowDataLocationTemplateRowStart + i, index_O - 1].Text;
                    isCheck = true;
                    // Catalogue entries are tried in file order, and the first whose field 1
                    // starts O sets AI to its field 0. With keys "AB" listed before "ABC", an O
                    // value "ABC1" takes the code of "AB".
                    for (int j = 0; j < listHD.Count; j++)
                    {
                        string hd = listHD[j];
                        string[] hdtemp = Regex.Split(hd, "###");
                        if (strKyHieuHoaDon.IndexOf(hdtemp[1], 0) == 0)
                        {
                            shView.Cells[irowDataLocationTemplateRowStart + i, idxCol_AI].Text = hdtemp[0];
                            isCheck = false;
                            break;
                        }
                    }
                    // A non-empty O that matches no key gets type code "3". An empty O with no
                    // match leaves AI unchanged.
                    if (isCheck && !string.IsNullOrEmpty(strKyHieuHoaDon))
                    {
                        shView.Cells[irowDataLocationTemplateRowStart + i, idxCol_AI].Text = "3";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
