/*
 * Drives one FarPoint Spread declaration sheet (sheet 0) whose table rows hold a code column (O),
 * a from-number (S), a to-number (V), a derived count (X) and a note (Y), plus single cells above
 * and below the table. AutoBindData_0 fills a default date into K9, KeyPress filters keys typed
 * into S and V, CellChange_0 reformats edited cells and recomputes X, and isValidDuLieuTK
 * highlights errors in pink, colours the tab strip and returns whether the sheet may pass.
 * FinishImportXML copies column E into column C after an XML load. Each handler rereads the sheet;
 * the handlers share only the fixed cell addresses and column indices below.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Diagnostics.Contracts;
using System.Windows.Forms.VisualStyles;
using System.Data;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no mutable state between calls, so the handlers can run in any order; each one derives
    /// the table's row range from the sheet info passed in.
    /// </summary>
    public class TemRuou03Nckt223
    {

        /// <summary>
        /// Address of the date cell checked first in validation, as column letter and template row;
        /// the getter below turns it into an int array whose element 1 the code uses as the row and
        /// element 0 as the column.
        /// </summary>
        string cellId_ngayMat = "K_9";
        private int[] CellId_ngayMat
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ngayMat);
            }
        }

        /// <summary>
        /// Template address of the date cell under the table; validation adds the data row count
        /// minus one to its row, because the table pushes it down.
        /// </summary>
        string cellId_ngayLap = "Y_56";
        private int[] CellId_ngayLap
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ngayLap);
            }
        }

        /// <summary>
        /// Template address of the reason cell under the table, shifted down by the data row count
        /// the same way as the date cell.
        /// </summary>
        string cellId_lyDoMatTr = "I_47";
        private int[] CellId_lyDoMatTr
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_lyDoMatTr);
            }
        }

        /// <summary>
        /// Template address of the signer cell under the table, also shifted by the data row count
        /// before it is read.
        /// </summary>
        string cellId_nguoiKy = "Y_54";
        private int[] CellId_nguoiKy
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_nguoiKy);
            }
        }

        //Cot stt
        private int idxCol_C
        {
            get
            {
                // ColumnLettersToIndex is used with a minus one everywhere in this class, which
                // gives the zero-based column that SheetView.Cells takes; every idxCol_ property
                // follows the same pattern.
                return HTKKFile.ColumnLettersToIndex("C") - 1;
            }
        }
        //Cot so luong
        private int idxCol_H
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("H") - 1;
            }
        }
        //Cot ky hieu HD dien tu
        private int idxCol_O
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("O") - 1;
            }
        }
        //Cot STT hd dien tu dau
        private int idxCol_S
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("S") - 1;
            }
        }
        //Cot STT hd dien tu cuoi
        private int idxCol_V
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("V") - 1;
            }
        }
        //Cot Ghi chu
        private int idxCol_Y
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("Y") - 1;
            }
        }
        //Cot So luong tinh tu so dau, so cuoi
        private int idxCol_X
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("X") - 1;
            }
        }

        //VALID MESSAGE
        string cellId_E14 = "E_14";
        /// <summary>
        /// Each E-cell property locates a cell whose text HTKKFile.GetMessage reads as a validation
        /// message, so the message wording lives in the sheet, not in this code.
        /// </summary>
        private int[] CellId_E14
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E14);
            }
        }
        string cellId_E15 = "E_15";
        private int[] CellId_E15
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E15);
            }
        }
        string cellId_E16 = "E_16";
        private int[] CellId_E16
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E16);
            }
        }
        string cellId_E17 = "E_17";
        private int[] CellId_E17
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E17);
            }
        }
        string cellId_E18 = "E_18";
        private int[] CellId_E18
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E18);
            }
        }
        string cellId_E19 = "E_19";
        private int[] CellId_E19
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E19);
            }
        }
        string cellId_E21 = "E_21";
        private int[] CellId_E21
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E21);
            }
        }
        string cellId_E22 = "E_22";
        private int[] CellId_E22
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E22);
            }
        }
        string cellId_E23 = "E_23";
        private int[] CellId_E23
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E23);
            }
        }
        string cellId_E24 = "E_24";
        private int[] CellId_E24
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E24);
            }
        }
        string cellId_E25 = "E_25";
        private int[] CellId_E25
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E25);
            }
        }

        /// <summary>
        /// Spreadsheet form of the count for row {0}: V minus S plus one when both S and V are
        /// non-zero, otherwise 0; for S=101 and V=150 it gives 50.
        /// </summary>
        string fmFColX = "IF(AND(V{0}<>0,S{0}<>0),(V{0}-S{0}+1), 0)";

        /// <summary>
        /// Runs when the sheet is bound; only the K9 cell is touched, and only if it is empty, so a
        /// date already loaded or typed is kept.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo0 = ToKhaiInfo.SheetInfos[0];
                int iColNgayMat = HTKKFile.ColumnLettersToIndex("K");
                int row = 9;
                // Row 9 and the index of column K are both one-based here, hence the minus one on
                // each to address the zero-based cell.
                if (string.IsNullOrEmpty(sView.Cells[row - 1, iColNgayMat - 1].Text))
                {
                    // The default uses the same dd/MM/yyyy pattern that isValidDuLieuTK parses, so
                    // an untouched default passes the format check.
                    sView.Cells[row - 1, iColNgayMat - 1].Text = DateTime.Now.Date.ToString("dd/MM/yyyy");
                }
            }
            catch (Exception ex)
            {
                // Every handler logs a failure under its own method name and then rethrows it to
                // the caller.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Only key presses inside the table's data rows in the S and V columns are filtered; every
        /// other cell and every other sheet accepts input unchanged.
        /// </summary>
        public void KeyPress(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                if (idxSheet == 0)
                {
                    SheetView sheetView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    // DataLocationTemplateRowStart is one-based; with a start of 12 and 3 rows in
                    // RowsValues the data lies on zero-based rows 11 through 13.
                    int rowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    int rowEnd = rowStart + tableInfo.RowsValues.Count - 1;

                    if (idxRow >= rowStart && idxRow <= rowEnd)
                    {
                        if (idxCol == idxCol_S || idxCol == idxCol_V)
                        {
                            // CompareKeycode receives the event args, so it can change or cancel
                            // the key; 1 is the mode passed for both number columns.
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
        /// Unlike KeyPress, iRow and iCol arrive one-based here, so every comparison and cell
        /// access subtracts one first.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int rowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                int rowEnd = rowStart + tableInfo.RowsValues.Count - 1;

                // Edits outside the table's data rows are ignored, including the header and footer
                // cells.
                if ((iRow - 1) >= rowStart && (iRow - 1) <= rowEnd)
                {
                    // The code in column O is rewritten in place by FormatKyHieu after trimming,
                    // so the validation later sees the normalised text.
                    if ((iCol - 1) == idxCol_O)
                    {
                        string checkSo = sheetView.Cells[(int)iRow - 1, idxCol_O].Text.Trim();
                        sheetView.Cells[(int)iRow - 1, idxCol_O].Text = GeneralFunctions.FormatKyHieu(checkSo);
                    }
                    //So HDHĐT
                    if ((iCol - 1) == idxCol_S || (iCol - 1) == idxCol_V)
                    {
                        // S and V are normalised by FormatSoHD before the count below reads them,
                        // so X is always computed from the formatted numbers; empty text is left
                        // as it is.
                        string so = sheetView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        if (!HTKKFormater.isNullString(so))
                        {
                            sheetView.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatSoHD(so);
                        }
                    }
                    //So mua = "V"-"S"
                    if ((iCol - 1) == idxCol_S || (iCol - 1) == idxCol_V || (iCol - 1) == idxCol_Y)
                    {
                        // The count is recomputed when S, V or Y changes, and it always reads both
                        // S and V from the sheet rather than the edited value alone.
                        string StrStt = sheetView.Cells[(int)iRow - 1, idxCol_S].Text;
                        string StrEnd = sheetView.Cells[(int)iRow - 1, idxCol_V].Text;
                        int StrSS = ConvertHelpers.ConvertToInt(StrStt, 0);
                        int StrEE = ConvertHelpers.ConvertToInt(StrEnd, 0);
                        // If either bound is empty X becomes 0, whatever the other holds.
                        if (!string.IsNullOrEmpty(StrStt) && !string.IsNullOrEmpty(StrEnd))
                        {
                            // Worked cases: S=0 and V=0 give 0; S=0 and V=20 give 20 (no plus
                            // one); S=101 and V=150 give 50. A text that ConvertToInt turns into 0
                            // counts as 0 here.
                            if (StrSS == 0 && StrEE == 0)
                            {
                                sheetView.Cells[(int)iRow - 1, idxCol_X].Value = 0;
                            }
                            else if (StrSS == 0 && StrEE != 0)
                            {
                                sheetView.Cells[(int)iRow - 1, idxCol_X].Value = StrEE - StrSS;
                            }
                            else
                            {
                                // When V is smaller than S this stores a negative count; the range
                                // check in isValidDuLieuTK flags such rows.
                                sheetView.Cells[(int)iRow - 1, idxCol_X].Value = StrEE - StrSS + 1;
                            }
                        }
                        else
                        {
                            sheetView.Cells[(int)iRow - 1, idxCol_X].Value = 0;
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
        /// Returns false exactly when tab 0 ends pink; cells with errors get a pink background and
        /// a message, cells that pass have their previous highlight removed so a rerun reflects the
        /// current data.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
            Dictionary<int, int> levelWarning)
        {
            try
            {

                //---------1 là màu vàng; 2 là màu đỏ
                //duyệt các cảnh báo
                foreach (var items in levelWarning)
                {
                    // levelWarning maps a sheet index to a level: 2 turns that tab pink, 1 turns
                    // it yellow only if it is still white (so pink is never downgraded), any other
                    // value resets it to white.
                    int keypair = items.Key;//index sheet
                    int valuepair = items.Value;//mã màu vàng - màu đỏ

                    if (valuepair == 2)
                        winFpSpread.TabStrip[keypair].BackColor = System.Drawing.Color.Pink;
                    else if (valuepair == 1 && winFpSpread.TabStrip[keypair].BackColor == System.Drawing.Color.White)
                        winFpSpread.TabStrip[keypair].BackColor = System.Drawing.Color.Yellow;
                    else if (valuepair != 1 && valuepair != 2) winFpSpread.TabStrip[keypair].BackColor = System.Drawing.Color.White;
                }

                // iErr only ever becomes 2 in this method; it drives the colour of tab 0 at the
                // end.
                int iErr = 0;
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Message texts are read once up front; E19 is the message for a missing value,
                // E18 for a bad number range, E16 for duplicates and E23 for an empty note.
                string colStr = HTKKFile.GetMessage(sheetView, CellId_E19);
                string colNgayMat = HTKKFile.GetMessage(sheetView, CellId_E15);
                string colhanglCC = HTKKFile.GetMessage(sheetView, CellId_E17);
                string colValidSS = HTKKFile.GetMessage(sheetView, CellId_E18);
                string colTrung = HTKKFile.GetMessage(sheetView, CellId_E16);
                // This message comes from the message table by code rather than from a sheet cell
                // and is used for any date that fails the dd/MM/yyyy parse.
                string colErrDate = HTKKFile.GetMessage("0071");
                string colGhiChu = HTKKFile.GetMessage(sheetView, CellId_E23);
                string colKyhieu = HTKKFile.GetMessage(sheetView, CellId_E22);

                ////Ngày CC: K9
               
                bool IsMatTem203 = true;
                // IsMatTem203 starts true and becomes false only when K9 holds a valid date on or
                // after 1 January 2014; the creation-date comparison further down runs only in
                // that case, so DateMat is never compared while unset.
                DateTime DateMat;
                // The parse happens before the empty check so its result can be reused in both
                // branches.
                string ncc = sheetView.Cells[CellId_ngayMat[1], CellId_ngayMat[0]].Text.Trim();
                bool isDate_NgayMat = HTKKFormater.IsDateTime(ncc, "dd/MM/yyyy", out DateMat);
                if (string.IsNullOrEmpty(ncc))
                {
                     HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ngayMat[1], CellId_ngayMat[0], colStr, 0);
                     iErr = 2;
                }
                else
                {
                    if (!isDate_NgayMat)
                    {
                         HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ngayMat[1], CellId_ngayMat[0], colErrDate, 0);
                         iErr = 2;
                    }
                    else if (DateMat < new DateTime(2014, 1, 1))
                    {
                        // A parsable date before 1 January 2014 is rejected with the E24 message.
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ngayMat[1], CellId_ngayMat[0], HTKKFile.GetMessage(sheetView, CellId_E24), 0);
                        iErr = 2;
                    }
                    else 
                    {
                        HTKKFile.RemoveValidate(sheetView, CellId_ngayMat[1], CellId_ngayMat[0], false);
                        IsMatTem203 = false;
                    }
                    
                }
                
                //Kiểm tra grid
                //STT: C
                //Số tờ HĐĐT: S,V
                //Số lượng: H
                //Ký hiệu HĐĐT: O

                HTKKCMCTableInfo table1 = sheetInfo.Tables[0];
                // Zero-based first data row; each table row is read at rowStart + row.
                int rowStart = table1.Location.DataLocationTemplateRowStart - 1;
                string[] so = null;
                // The duplicate check runs only with at least two rows; it returns zero-based row
                // indices as strings, which the loop below matches against each row.
                if(table1.RowsValues.Count>1)
                    so = GeneralFunctions.checkTrung(winFpSpread, rowStart, "S", "V", "B", "H", "E", "O", "", false, 1);

                // DataRow has one slot per table column in RowsInfo and is reused for every row;
                // slots 1 and 6 are never filled, and at least eight columns are needed for index
                // 7.
                string[] DataRow = new string[table1.RowsInfo.Cells.Count];
                for (int row = 0; row < table1.RowsValues.Count; row++)
                {
                    DataRow[0] = sheetView.Cells[rowStart + row, idxCol_C].Text; // STT
                    DataRow[2] = sheetView.Cells[rowStart + row, idxCol_H].Text; // So luong
                    DataRow[3] = sheetView.Cells[rowStart + row, idxCol_O].Text; //Ky hieu HD dan tu
                    DataRow[4] = sheetView.Cells[rowStart + row, idxCol_S].Text; //Tu so
                    DataRow[5] = sheetView.Cells[rowStart + row, idxCol_V].Text; //Den so
                    DataRow[7] = sheetView.Cells[rowStart + row, idxCol_Y].Text; //Note
                    // When HaveToValidateRow returns false the row's six cells are cleared of
                    // highlights and the row is skipped, so such a row can never fail validation.
                    bool validate = GeneralFunctions.HaveToValidateRow(table1.RowsInfo, DataRow);
                    if (!validate)
                    {
                        //Thoát
                        HTKKFile.RemoveValidate(sheetView, rowStart + row, idxCol_C, false);
                        HTKKFile.RemoveValidate(sheetView, rowStart + row, idxCol_H, false);
                        HTKKFile.RemoveValidate(sheetView, rowStart + row, idxCol_O, false);
                        HTKKFile.RemoveValidate(sheetView, rowStart + row, idxCol_S, false);
                        HTKKFile.RemoveValidate(sheetView, rowStart + row, idxCol_V, false);
                        HTKKFile.RemoveValidate(sheetView, rowStart + row, idxCol_Y, false);
                        continue;
                    }

                    //Xóa màu trên grid trước khi thao tác
                    HTKKFile.RemoveValidate(sheetView, rowStart + row, idxCol_C, false);
                    // Highlights are cleared before the checks below so that a cell fixed since
                    // the last run loses its pink, while a cell still in error gets it back.
                    HTKKFile.RemoveValidate(sheetView, rowStart + row, idxCol_H, false);
                    HTKKFile.RemoveValidate(sheetView, rowStart + row, idxCol_O, false);
                    HTKKFile.RemoveValidate(sheetView, rowStart + row, idxCol_S, false);
                    HTKKFile.RemoveValidate(sheetView, rowStart + row, idxCol_V, false);
                    HTKKFile.RemoveValidate(sheetView, rowStart + row, idxCol_Y, false);

                    //STT
                    //So luong

                    if (HTKKFormater.isNullString(DataRow[0]))
                    {
                         HTKKFile.SetNodeBackGroundPink(sheetView, rowStart + row, idxCol_C, colStr, 0);
                         iErr = 2;
                    }
                    if (HTKKFormater.isNullString(DataRow[2]))
                    {
                         HTKKFile.SetNodeBackGroundPink(sheetView, rowStart + row, idxCol_H, colStr, 0);
                         iErr = 2;
                    }
                    //KH HD dan tu
                    if (HTKKFormater.isNullString(DataRow[3]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowStart + row, idxCol_O, colStr, 0);
                        iErr = 2;
                    }
                    else
                    {
                        // CheckSoTemRuou returns a status string for the code in column O; "1" and
                        // "2" are treated as errors and shown with the E15 message, any other
                        // result passes.
                        string checkSo = GeneralFunctions.CheckSoTemRuou(DataRow[3]);
                        if (checkSo.Equals("1") || checkSo.Equals("2"))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowStart + row, idxCol_O, colNgayMat, 0);
                            iErr = 2;
                        }
                    }
                   
                    //Tu so
                    //Den so
                    if (HTKKFormater.isNullString(DataRow[4]) && HTKKFormater.isNullString(DataRow[5]))
                    {
                        // When both bounds are missing both cells are marked; when only one is
                        // missing only that cell is marked.
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowStart + row, idxCol_S, colStr, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowStart + row, idxCol_V, colStr, 0);
                        iErr = 2;
                    }
                    else if (HTKKFormater.isNullString(DataRow[4]) && !HTKKFormater.isNullString(DataRow[5]))
                    {
                         HTKKFile.SetNodeBackGroundPink(sheetView, rowStart + row, idxCol_S, colStr, 0);
                         iErr = 2;
                    }
                    else if (!HTKKFormater.isNullString(DataRow[4]) && HTKKFormater.isNullString(DataRow[5]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowStart + row, idxCol_V, colStr, 0);
                        iErr = 2;
                    }
                    else
                    {
                        double ssFrom, ssTo;
                        // The non-short-circuit & makes both TryParse calls run, so ssFrom and
                        // ssTo are both definitely assigned before the range test reads them.
                        bool isNumber = double.TryParse(DataRow[4], out ssFrom) & double.TryParse(DataRow[5], out ssTo);
                        // A range passes when both are numbers and either To is at least From with
                        // To above zero, or both are zero: 101..150 and 0..5 pass, 150..101, 5..0
                        // and non-numeric text fail.
                        if (isNumber && ((ssTo - ssFrom >= 0 && ssTo > 0) || (ssFrom == 0 && ssTo == 0)))
                        {

                        }
                        else
                        {
                            // A failed range marks both S and V with the E18 message.
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowStart + row, idxCol_S, colValidSS, 0);
                            HTKKFile.SetNodeBackGroundPink(sheetView, rowStart + row, idxCol_V, colValidSS, 0);
                            iErr = 2;
                        }
                    }
                    //Note
                    if (HTKKFormater.isNullString(DataRow[7]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowStart + row, idxCol_Y, colGhiChu, 0);
                        iErr = 2;
                    }
                    else HTKKFile.RemoveValidate(sheetView, rowStart + row, idxCol_Y, false);

                    //Bao loi so tem trung
                    if (so != null && so.Length > 1)
                    {
                        // Only entered when the duplicate list has two or more entries; a matching
                        // row gets both S and V marked, and the break stops after the first match.
                        for (int i = 0; i < so.Length; i++)
                        {
                            // The strings from checkTrung must be integers, or Convert.ToInt32
                            // throws and the method logs and rethrows.
                            if ((rowStart + row) == Convert.ToInt32(so[i]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, rowStart + row, idxCol_S, colTrung, 0);
                                 HTKKFile.SetNodeBackGroundPink(sheetView, rowStart + row, idxCol_V, colTrung, 0);
                                iErr = 2;
                                break;
                            }
                        }
                    }
                }

                //Lý do 
                int cot29 = CellId_lyDoMatTr[1] + table1.RowsValues.Count - 1;
                // The reason cell's template row is moved down by the row count minus one; with
                // I_47 and three data rows the read row is two below the template row.
                string SoTBCCthang = sheetView.Cells[cot29, CellId_lyDoMatTr[0]].Text.Trim();
                if (HTKKFormater.isNullString(SoTBCCthang))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, cot29, CellId_lyDoMatTr[0], colStr, 0);
                    iErr = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sheetView, cot29, CellId_lyDoMatTr[0], false);
                }
                //Ngưoi ky
                int cot31 = CellId_nguoiKy[1] + table1.RowsValues.Count - 1;
                // Signer cell, shifted by the row count the same way; it only has to be non-empty.
                string SoGPAnToan = sheetView.Cells[cot31, CellId_nguoiKy[0]].Text.Trim();
                if (HTKKFormater.isNullString(SoGPAnToan))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, cot31, CellId_nguoiKy[0], colStr, 0);
                    iErr = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sheetView, cot31, CellId_nguoiKy[0], false);
                }
                //Ngaylap
                int cot35 = CellId_ngayLap[1] + table1.RowsValues.Count - 1;
                // Creation date below the table, shifted like the other footer cells; it must be
                // non-empty, parse as dd/MM/yyyy and not lie in the future.
                DateTime dateNgayLap;
                string dNgayLap = sheetView.Cells[cot35, CellId_ngayLap[0]].Text.Trim();
                bool isdateNgayLap = HTKKFormater.IsDateTime(dNgayLap, "dd/MM/yyyy", out dateNgayLap);
                if (string.IsNullOrEmpty(dNgayLap))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, cot35, CellId_ngayLap[0], colStr, 0);
                    iErr = 2;
                }
                else
                {
                    if (!isdateNgayLap)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, cot35, CellId_ngayLap[0], colErrDate, 0);
                        iErr = 2;
                    }
                    else if (dateNgayLap > DateTime.Now)
                    {
                        // DateTime.Now includes the time of day while the parsed date is at
                        // midnight, so today's date passes this check.
                        HTKKFile.SetNodeBackGroundPink(sheetView, cot35, CellId_ngayLap[0], HTKKFile.GetMessage(sheetView, CellId_E21), 0);
                        iErr = 2;
                    }
                    else
                    {
                        // Only when K9 passed its own checks is the creation date compared with
                        // it; an earlier creation date marks K9, not the creation-date cell, with
                        // the E22 message.
                        if (!IsMatTem203)
                        {
                            HTKKFile.RemoveValidate(sheetView, cot35, CellId_ngayLap[0], false);
                            if (System.DateTime.Compare(dateNgayLap, DateMat) < 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ngayMat[1], CellId_ngayMat[0], HTKKFile.GetMessage(sheetView, CellId_E22), 0);
                                iErr = 2;
                            }
                            else HTKKFile.RemoveValidate(sheetView, CellId_ngayMat[1], CellId_ngayMat[0], false);
                        }
                        else HTKKFile.RemoveValidate(sheetView, cot35, CellId_ngayLap[0], false);

                    }
                }

                // Tab 0 is set from this method's own result, overwriting whatever the
                // levelWarning loop gave it, so the return value depends only on the checks above.
                if (iErr == 2) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (iErr == 1) winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;

                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink) return false;
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Runs after an XML import and overwrites column C of every table row with the text of
        /// column E, so any C value present before the copy is lost.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table1 = sheetInfo.Tables[0];
                int rowStart = table1.Location.DataLocationTemplateRowStart - 1;
                // Holds the column E text of the current row while it is copied;
                // ColumnLettersToIndex gives one-based indices, hence the minus one on both
                // columns.
                string StrsttIF = "";
                int stt = HTKKFile.ColumnLettersToIndex("C");
                int ssthd = HTKKFile.ColumnLettersToIndex("E");
                for (int row = 0; row < table1.RowsValues.Count; row++)
                {
                    // Text is copied as displayed, without conversion, and empty E cells empty the
                    // matching C cells.
                    StrsttIF = sheetView.Cells[rowStart + row, ssthd - 1].Text;
                    sheetView.Cells[rowStart + row, stt - 1].Text = StrsttIF;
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
