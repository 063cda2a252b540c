/*
 * Handles the spreadsheet form for one declaration sheet whose first table lists rows of labels
 * with a start number in column V and an end number in column Y. AutoBindData_0 puts today's date
 * into an empty date cell. KeyPress filters keys typed into V and Y. CellChange_0 normalises
 * edited cells and recomputes the row's count in column AA. isValidDuLieuTK marks bad cells pink
 * with messages read from cells on the sheet itself, then colours the sheet tab and returns
 * whether sheet 0 is free of errors. FinishImportXML copies column E into column C after an XML
 * import.
 */
namespace TAX.HTKK.Business
{
    #region using

    using FarPoint.Win.Spread;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows.Forms;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;

    #endregion

    public class TemRuou02Nckt223
    {
        #region CellId

        /// <summary>
        /// Each CellId_ property turns its string field into an int[] through
        /// GeneralFunctions.ArrayCellId. Every use below reads element [1] as the row and element
        /// [0] as the column of SheetView.Cells.
        /// </summary>
        private int[] CellId_ngayHuy
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ngayHuy);
            }
        }

        private int[] CellId_phuongPhapHuy
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_phuongPhapHuy);
            }
        }

        private int[] CellId_ngayLap
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ngayLap);
            }
        }

        private int[] CellId_nguoiKy
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_nguoiKy);
            }
        }

        private int[] CellId_nguoiLB
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_nguoiLB);
            }
        }

        /// <summary>
        /// Subtracting 1 turns the value that ColumnLettersToIndex returns into the zero-based
        /// column index that SheetView.Cells expects. The same pattern is used by all idxCol_
        /// properties and by the hard-coded lookups in AutoBindData_0 and FinishImportXML.
        /// </summary>
        private int idxCol_C
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("C") - 1;
            }
        }

        private int idxCol_I
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("I") - 1;
            }
        }

        private int idxCol_S
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("S") - 1;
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

        /// <summary>
        /// Cells in the header area above the table are read at the row given in the field. Cells
        /// below the table (ngayLap, nguoiKy, nguoiLB) are shifted down by the table's row count in
        /// isValidDuLieuTK.
        /// </summary>
        private string cellId_ngayHuy = "L_8";

        private string cellId_phuongPhapHuy = "I_6";

        private string cellId_ngayLap = "R_49";

        private string cellId_nguoiKy = "R_47";

        private string cellId_nguoiLB = "D_47";

        /// <summary>
        /// This text matches the spreadsheet form of the full range count, but CellChange_0
        /// computes AA in code instead.
        /// </summary>
        private string fmFColAA = "IF(AND(Y{0}<>0,V{0}<>0),(Y{0}-V{0}+1), 0)";

        #region Thông báo

        /// <summary>
        /// These cells hold the message texts that isValidDuLieuTK attaches to pink cells, so the
        /// wording lives on the sheet rather than in code.
        /// </summary>
        private int[] CellId_E15
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E15);
            }
        }

        private int[] CellId_E16
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E16);
            }
        }

        private int[] CellId_E17
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E17);
            }
        }

        private int[] CellId_E18
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E18);
            }
        }

        private int[] CellId_E19
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E19);
            }
        }

        private int[] CellId_E20
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E20);
            }
        }

        private int[] CellId_E22
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E22);
            }
        }

        private int[] CellId_E23
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E23);
            }
        }

        private string cellId_E15 = "E_15";

        private string cellId_E16 = "E_16";

        private string cellId_E17 = "E_17";

        private string cellId_E18 = "E_18";

        private string cellId_E19 = "E_19";

        private string cellId_E20 = "E_20";

        private string cellId_E22 = "E_22";

        private string cellId_E23 = "E_23";
        #endregion

        #endregion

        #region AutoBindData

        /// <summary>
        /// Reads column L, row 8 (the same letter and number as cellId_ngayHuy) and writes today's
        /// date as dd/MM/yyyy only when the cell is empty, so a date the user or an import already
        /// set is kept.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int idxCol = HTKKFile.ColumnLettersToIndex("L");
                int iRow = 8;
                string cellValue = sView.Cells[iRow - 1, idxCol - 1].Text;
                if (string.IsNullOrEmpty(cellValue))
                    sView.Cells[iRow - 1, idxCol - 1].Text = DateTime.Now.Date.ToString("dd/MM/yyyy");
            }
            catch (Exception ex)
            {
                // Each handler in this class logs the failure under its own method name and then
                // rethrows it, so the caller still sees the exception.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region KeyPress

        /// <summary>
        /// Unlike CellChange_0, idxRow and idxCol arrive already zero-based and are compared
        /// directly with the table bounds.
        /// </summary>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                if (idxSheet == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                    int idxRowBegin_Table = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    // The data rows run from the template start row through one row per entry in
                    // RowsValues. For example, a start of 12 with 3 rows gives zero-based rows 11
                    // to 13.
                    int idxRowEnd_Table = idxRowBegin_Table + tableInfo.RowsValues.Count - 1;

                    if (idxRow >= idxRowBegin_Table && idxRow <= idxRowEnd_Table)
                    {
                        switch (idxCol)
                        {
                            // A when guard is used because idxCol_V and idxCol_Y are properties,
                            // not constants, so they can't be case labels. Only keys typed into
                            // the start and end number columns are passed to CompareKeycode.
                            case int intfmFCell when (idxCol == idxCol_V || idxCol == idxCol_Y):
                                GeneralFunctions.CompareKeycode(e, 1);
                                break;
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

        #region LeaveCell

        public void LeaveCell_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, long iRow, long iCol, long iNewRow, long iNewCol)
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
        #endregion

        #region CellChange

        /// <summary>
        /// iRow and iCol are one-based here, which is why every comparison and cell access
        /// subtracts 1.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int idxRowBegin_Table = tableInfo.Location.DataLocationTemplateRowStart - 1;
                int idxRowEnd_Table = idxRowBegin_Table + tableInfo.RowsValues.Count - 1;

                if (iRow - 1 >= idxRowBegin_Table && iRow - 1 <= idxRowEnd_Table)
                {
                    #region B.1

                    // The label series in column S is trimmed and reformatted through FormatKyHieu
                    // when it is edited.
                    if (iCol - 1 == idxCol_S)
                    {
                        string cValue = sView.Cells[(int)iRow - 1, idxCol_S].Text.Trim();
                        sView.Cells[(int)iRow - 1, idxCol_S].Text = GeneralFunctions.FormatKyHieu(cValue);
                    }

                    // The edited number is reformatted before the range below reads V and Y, so
                    // the count is computed from the formatted text. Blank text is left as it is.
                    if (iCol - 1 == idxCol_V || iCol - 1 == idxCol_Y)
                    {
                        string iValue = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        if (!HTKKFormater.isNullString(iValue))
                        {
                            sView.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatSoHD(iValue);
                        }
                    }

                    if (iCol - 1 == idxCol_V || iCol - 1 == idxCol_Y)
                    {
                        string fromNo = sView.Cells[(int)iRow - 1, idxCol_V].Text, toNo = sView.Cells[(int)iRow - 1, idxCol_Y].Text;
                        // Both texts are converted with a fallback of 0. The emptiness test that
                        // follows uses the raw text, so a cell holding "0" still counts as filled.
                        int fromNo_ = ConvertHelpers.ConvertToInt(fromNo, 0), toNo_ = ConvertHelpers.ConvertToInt(toNo, 0);

                        // AA gets a value only when both ends are filled. For example, V=5 and
                        // Y=10 gives 10-5+1 = 6, V=0 and Y=10 gives 10, and V=0 and Y=0 gives 0.
                        // If either end is blank, AA is reset to 0.
                        if (!string.IsNullOrEmpty(fromNo) && !string.IsNullOrEmpty(toNo))
                        {
                            if (fromNo_ == 0 && toNo_ == 0)
                            {
                                sView.Cells[(int)iRow - 1, idxCol_AA].Value = 0;
                            }
                            else if (fromNo_ == 0 && toNo_ != 0 )
                            {
                                sView.Cells[(int)iRow - 1, idxCol_AA].Value = toNo_ - fromNo_;
                            }                              
                            else
                            {
                                sView.Cells[(int)iRow - 1, idxCol_AA].Value = toNo_ - fromNo_ + 1;
                            }
                        }
                        else
                        {
                            sView.Cells[(int)iRow - 1, idxCol_AA].Value = 0;
                        }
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

        #endregion

        #region Bind form (by XML or Excel)

        /// <summary>
        /// Returns false when tab 0 ends up pink. Each check either marks a cell pink with a
        /// message and lowers idLevel to Error, or clears that cell's earlier mark, so running the
        /// method again after a correction removes old marks.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int idxSheet_Warning, idLevleWarning;

                // The tab colours from the other sheets' warning levels are refreshed first. Level
                // 2 turns a tab pink, and level 1 turns it yellow only if it is currently white.
                // A tab already coloured keeps its colour for levels 1 and 2; any other level
                // resets the tab to white.
                foreach (KeyValuePair<int, int> warning in levelWarning)
                {
                    idxSheet_Warning = warning.Key;
                    idLevleWarning = warning.Value;
                    if (idLevleWarning == 2 && winFpSpread.TabStrip[idxSheet_Warning].BackColor != System.Drawing.Color.Pink)
                        winFpSpread.TabStrip[idxSheet_Warning].BackColor = System.Drawing.Color.Pink;
                    else if (idLevleWarning == 1 && winFpSpread.TabStrip[idxSheet_Warning].BackColor == System.Drawing.Color.White)
                        winFpSpread.TabStrip[idxSheet_Warning].BackColor = System.Drawing.Color.Yellow;
                    else if (idLevleWarning != 1 && idLevleWarning != 2)
                        winFpSpread.TabStrip[idxSheet_Warning].BackColor = System.Drawing.Color.White;
                }

                int idxSheet = 0;
                // idLevel starts at Success and is only ever set to Error below. Any single failed
                // check therefore makes the whole sheet an error.
                int idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Success;
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                //
                // THÔNG BÁO
                //
                string mssgBlank = HTKKFile.GetMessage(sView, CellId_E19);
                string mssgErorr_chk1 = HTKKFile.GetMessage(sView, CellId_E15);
                string mssgErorr_chk2 = HTKKFile.GetMessage(sView, CellId_E17);
                string mssgErorr_chk3 = HTKKFile.GetMessage(sView, CellId_E18);
                string mssgErorr_chk4 = HTKKFile.GetMessage(sView, CellId_E16);

                // The wrong-date-format message is fetched by code through GetMessage, not read
                // from a sheet cell like the others.
                string mssgErrDateType = HTKKFile.GetMessage("0071");


                string phuongPhapHuyValue = sView.Cells[CellId_phuongPhapHuy[1], CellId_phuongPhapHuy[0]].Text.Trim();
                if (string.IsNullOrEmpty(phuongPhapHuyValue))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_phuongPhapHuy[1], CellId_phuongPhapHuy[0], mssgBlank);
                    idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                }
                else
                    HTKKFile.RemoveValidate(sView, CellId_phuongPhapHuy[1], CellId_phuongPhapHuy[0]);


                #region Phạm vi ngày hủy
                bool existErrorDateBD = true;
                string ngayBDValue = sView.Cells[CellId_ngayHuy[1], CellId_ngayHuy[0]].Text.Trim();
                // The date is parsed before the blank test so that ngHuy is available for the
                // later comparison with the creation date.
                DateTime ngHuy; bool isDateHuy = HTKKFormater.IsDateTime(ngayBDValue, "dd/MM/yyyy", out ngHuy);
                if (string.IsNullOrEmpty(ngayBDValue))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ngayHuy[1], CellId_ngayHuy[0], mssgBlank);
                    idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                }
                else
                {
                    // The checks stop at the first failure: wrong format, later than the current
                    // moment, then earlier than 1 January 2014. Today's date parses to midnight,
                    // so it is not later than DateTime.Now and passes.
                    if (!isDateHuy)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ngayHuy[1], CellId_ngayHuy[0], mssgErrDateType);
                        idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                    } else if (ngHuy > DateTime.Now)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ngayHuy[1], CellId_ngayHuy[0], HTKKFile.GetMessage(sView, CellId_E20));
                        idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                    } else if (ngHuy < new DateTime(2014, 1, 1))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ngayHuy[1], CellId_ngayHuy[0], HTKKFile.GetMessage(sView, CellId_E22));
                        idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, CellId_ngayHuy[1], CellId_ngayHuy[0]);
                        // This flag records that the date passed every check. Only then is ngHuy
                        // compared with the creation date further down.
                        existErrorDateBD = false;
                    }
                }
                #endregion

                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int idxRowBegin_Table = tableInfo.Location.DataLocationTemplateRowStart - 1;
                // checkTrung is given the table start row and the column letters V, Y, B, I, E and
                // S. The loop below reads its result as zero-based row indexes in string form.
                string[] idChecks = GeneralFunctions.checkTrung(winFpSpread, idxRowBegin_Table, "V", "Y", "B", "I", "E", "S", "");

                #region B.1
                // The buffer is sized to the row template's cell count and reused for every row.
                // Slots 0 and 2 to 5 are overwritten on each pass with the texts of columns C, I,
                // S, V and Y, and HaveToValidateRow decides from them whether the row is checked.
                string[] VALUES_COL = new string[tableInfo.RowsInfo.Cells.Count];

                #region Check if controls are valid
                for (int iRow = 0; iRow < tableInfo.RowsValues.Count; iRow++)
                {
                    VALUES_COL[0] = sView.Cells[idxRowBegin_Table + iRow, idxCol_C].Text;
                    VALUES_COL[2] = sView.Cells[idxRowBegin_Table + iRow, idxCol_I].Text;
                    VALUES_COL[3] = sView.Cells[idxRowBegin_Table + iRow, idxCol_S].Text;
                    VALUES_COL[4] = sView.Cells[idxRowBegin_Table + iRow, idxCol_V].Text;
                    VALUES_COL[5] = sView.Cells[idxRowBegin_Table + iRow, idxCol_Y].Text;


                    bool allowSkipRow = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, VALUES_COL);
                    if (!allowSkipRow)
                    {
                        HTKKFile.RemoveValidate(sView, idxRowBegin_Table + iRow, idxCol_I);
                        HTKKFile.RemoveValidate(sView, idxRowBegin_Table + iRow, idxCol_C);
                        HTKKFile.RemoveValidate(sView, idxRowBegin_Table + iRow, idxCol_S);
                    }
                    else
                    {
                        // Old marks on V and Y are cleared first, so that each branch below can
                        // re-mark only the cells that still fail.
                        HTKKFile.RemoveValidate(sView, idxRowBegin_Table + iRow, idxCol_V);
                        HTKKFile.RemoveValidate(sView, idxRowBegin_Table + iRow, idxCol_Y);

                        #region Ty nhan
                        if (string.IsNullOrEmpty(VALUES_COL[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowBegin_Table + iRow, idxCol_C, mssgBlank);
                            idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, idxRowBegin_Table + iRow, idxCol_C);
                        #endregion

                        #region So DKSD
                        if (string.IsNullOrEmpty(VALUES_COL[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowBegin_Table + iRow, idxCol_I, mssgBlank);
                            idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, idxRowBegin_Table + iRow, idxCol_I);
                        #endregion

                        #region Kí hiệu mẫu hóa đơn
                        if (string.IsNullOrEmpty(VALUES_COL[3]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowBegin_Table + iRow, idxCol_S, mssgBlank);
                            idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                        }
                        else
                        {
                            // CheckSoTemRuou returns "1" or "2" for the two error kinds, each with
                            // its own message. Any other result clears the mark on S.
                            string check = GeneralFunctions.CheckSoTemRuou(VALUES_COL[3]);
                            if (check == "1")
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowBegin_Table + iRow, idxCol_S, mssgErorr_chk1);
                                idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                            } else if (check == "2")
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowBegin_Table + iRow, idxCol_S, mssgErorr_chk2);
                                idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                            } else
                                HTKKFile.RemoveValidate(sView, idxRowBegin_Table + iRow, idxCol_S);
                                
                        }
                        #endregion

                        #region So bat dau - So ket thuc
                        // When only one of the two numbers is blank, only that cell is marked.
                        // When both are blank, both are marked with the blank message.
                        if (HTKKFormater.isNullString(VALUES_COL[4]) && HTKKFormater.isNullString(VALUES_COL[5]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowBegin_Table + iRow, idxCol_V, mssgBlank);
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowBegin_Table + iRow, idxCol_Y, mssgBlank);
                            idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                        }
                        else if (HTKKFormater.isNullString(VALUES_COL[4]) && !HTKKFormater.isNullString(VALUES_COL[5]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowBegin_Table + iRow, idxCol_V, mssgBlank);
                            HTKKFile.RemoveValidate(sView, idxRowBegin_Table + iRow, idxCol_Y);
                            idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                        }
                        else if (!HTKKFormater.isNullString(VALUES_COL[4]) && HTKKFormater.isNullString(VALUES_COL[5]))
                        {
                            HTKKFile.RemoveValidate(sView, idxRowBegin_Table + iRow, idxCol_V);
                            HTKKFile.SetNodeBackGroundPink(sView, idxRowBegin_Table + iRow, idxCol_Y, mssgBlank);
                            idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                        }
                        else
                        {
                            double iToNo, iEndNo;
                            // The non-short-circuit & makes sure both TryParse calls run, so
                            // iEndNo is definitely assigned before the condition reads it.
                            bool isNumber = double.TryParse(VALUES_COL[4], out iToNo) & double.TryParse(VALUES_COL[5], out iEndNo);
                            // A range is accepted when end is at least start and greater than 0,
                            // or when both are 0. For example, 5–10 and 0–7 pass, but 10–5 and
                            // -3–0 fail.
                            if (isNumber && ((iEndNo - iToNo >= 0 && iEndNo > 0 ) || (iToNo == 0 && iEndNo == 0)))
                            {
                                HTKKFile.RemoveValidate(sView, idxRowBegin_Table + iRow, idxCol_V);
                                HTKKFile.RemoveValidate(sView, idxRowBegin_Table + iRow, idxCol_Y);
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowBegin_Table + iRow, idxCol_V, mssgErorr_chk3);
                                HTKKFile.SetNodeBackGroundPink(sView, idxRowBegin_Table + iRow, idxCol_Y, mssgErorr_chk3);
                                idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                            }   
                        }
                        #endregion

                        #region Kiem tra trung
                        // The duplicate list is used only when it has more than one entry. This
                        // check runs after the range check, so on a listed row it is the last mark
                        // set on V and Y.
                        if(idChecks.Length > 1)
                        {
                            for (int i = 0; i < idChecks.Length; i++)
                            {
                                // Convert.ToInt32 is applied to each entry, and the loop stops at
                                // the first match because one mark per row is enough.
                                if ((idxRowBegin_Table + iRow) == Convert.ToInt32(idChecks[i]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxRowBegin_Table + iRow, idxCol_V, mssgErorr_chk4);
                                    HTKKFile.SetNodeBackGroundPink(sView, idxRowBegin_Table + iRow, idxCol_Y, mssgErorr_chk4);
                                    idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                                    break;
                                }
                            }
                        }
                        #endregion
                    }
                }
                #endregion
                #endregion

                #region Phạm vi ngày lập
                // Cells below the table move down as rows are added. The template position assumes
                // a single row, so Count - 1 is added: with 3 rows, a template row of 48 becomes
                // 50.
                int idxRowNLap = CellId_ngayLap[1] + tableInfo.RowsValues.Count - 1;
                string ngayKyValue = sView.Cells[idxRowNLap, CellId_ngayLap[0]].Text.Trim();
                DateTime nLap; bool isNLap = HTKKFormater.IsDateTime(ngayKyValue, "dd/MM/yyyy", out nLap);
                if (HTKKFormater.isNullString(ngayKyValue))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, idxRowNLap, CellId_ngayLap[0], mssgBlank);
                    idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                }
                else if (!isNLap)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, idxRowNLap, CellId_ngayLap[0], mssgErrDateType);
                    idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                }
                else
                {
                    // The inner if/else is the single statement under this if. The creation date
                    // is compared with the destruction date only when the destruction date passed
                    // its own checks, and an earlier creation date marks the destruction date cell
                    // with message E23. The mark on the creation date cell is cleared whenever it
                    // parsed, whatever that comparison gives.
                    if (!existErrorDateBD)
                    if (nLap < ngHuy)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ngayHuy[1], CellId_ngayHuy[0], HTKKFile.GetMessage(sView, CellId_E23));
                        idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, CellId_ngayHuy[1], CellId_ngayHuy[0]);
                    HTKKFile.RemoveValidate(sView, idxRowNLap, CellId_ngayLap[0]);
                }
                #endregion

                #region Nguoi ky
                // The signer and preparer cells use the same row shift as the creation date,
                // because they also sit below the table.
                int idxRowKy = CellId_nguoiKy[1] + tableInfo.RowsValues.Count - 1;
                string nguoiKyValue = sView.Cells[idxRowKy, CellId_nguoiKy[0]].Text.Trim();
                if (HTKKFormater.isNullString(nguoiKyValue))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, idxRowKy, CellId_nguoiKy[0], mssgBlank);
                    idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, idxRowKy, CellId_nguoiKy[0]);
                }
                #endregion

                #region Ng Lap
                int idxRowLB = CellId_nguoiLB[1] + tableInfo.RowsValues.Count - 1;
                string nguoiLBValue = sView.Cells[idxRowLB, CellId_nguoiLB[0]].Text.Trim();
                if (HTKKFormater.isNullString(nguoiLBValue))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, idxRowLB, CellId_nguoiLB[0], mssgBlank);
                    idLevel = (int)HTKKConstant.HTKKEnuValidateStatus.Error;
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, idxRowLB, CellId_nguoiLB[0]);
                }
                #endregion

                // Only tab 0 is coloured here. The other tabs were coloured from levelWarning at
                // the start of the method.
                if (idLevel == (int)HTKKConstant.HTKKEnuValidateStatus.Error)
                    winFpSpread.TabStrip[idxSheet].BackColor = System.Drawing.Color.Pink;
                else if (idLevel == (int)HTKKConstant.HTKKEnuValidateStatus.Warning)
                    winFpSpread.TabStrip[idxSheet].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[idxSheet].BackColor = System.Drawing.Color.White;

                // The result is read back from the tab colour that was just set, so a pink tab 0
                // is what makes the sheet invalid.
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region FinishImportXml

        /// <summary>
        /// For every table row, the text of column E is written over column C. This gives C a value
        /// after an import even when the imported data filled only E.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int iRowBeginData = tableInfo.Location.DataLocationTemplateRowStart - 1;
                string sValue = "";
                int col_idxTyNhan = HTKKFile.ColumnLettersToIndex("C"), col_idxMucDich = HTKKFile.ColumnLettersToIndex("E");

                for (int iRow = 0; iRow < tableInfo.RowsValues.Count; iRow++)
                {
                    sValue = sView.Cells[iRowBeginData + iRow, col_idxMucDich - 1].Text;
                    sView.Cells[iRowBeginData + iRow, col_idxTyNhan - 1].Text = sValue;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion
    }
}
