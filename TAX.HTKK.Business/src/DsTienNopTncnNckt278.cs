/*
 * Handles one declaration sheet built on FarPoint Spread. AutoBindData_0 fills header cells and
 * sets which reference fields are locked, based on the document-type code in K28. CellChange_0
 * applies the same rules when the user edits a cell, and it also changes the input mask of the
 * period cell and mirrors column F into H. Validate_0 marks faulty cells pink or yellow and
 * colours tab 0; isValidDuLieuTK runs it and then colours the other tabs from the levelWarning
 * dictionary. The import hooks restore the C28 label and renumber column B.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Drawing;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class DsTienNopTncnNckt278
    {
        /// <summary>
        /// Document-type codes stored in K28. AutoBindData_0, CellChange_0 and Validate_0 compare
        /// K28 against these codes, and FinishImportXML maps the same codes, plus "4", to the label
        /// shown in C28.
        /// </summary>
        private const string So_TK = "1";
        private const string So_QD = "2";
        private const string So_TB = "3";
        /// <summary>
        /// Period-type codes read from K33; each one selects the input mask set in
        /// CellChange_0.
        /// </summary>
        private const string KY_THANG = "M";
        private const string KY_QUY = "Q";
        private const string KY_NAM = "Y";
        private const string KY_LAN_PHAT_SINH = "D";
        /// <summary>
        /// Row numbers are as seen in the sheet (1-based). Row 38 holds the decision date in column
        /// D, row 40 the notice date in column D, row 33 the period fields and row 28 the document
        /// type. Because Cells is zero-based, every use subtracts 1.
        /// </summary>
        private const int Row_ngay_QD = 38;
        private const int Row_ngay_TB = 40;
        private const int Row_loai_ky = 33;
        private const int Row_Ct05 = 28;

        /// <summary>
        /// Copies LanXuatBan into H9 and MaHSDuAnDT into D13, then sets the lock state of D33, H33,
        /// D38 and D40 from the code already in K28. Unlike CellChange_0, it leaves their text
        /// alone, so values that are loaded stay as they are.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // ArrayCellId returns [column, row]: index 1 is used as the row and index 0 as the
                // column.
                int[] Cells = GeneralFunctions.ArrayCellId("H_9");
                sView.Cells[Cells[1], Cells[0]].Text = PeriodInfo.LanXuatBan;
                int[] Cells1 = GeneralFunctions.ArrayCellId("D_13");
                sView.Cells[Cells1[1], Cells1[0]].Text = PeriodInfo.MaHSDuAnDT;
                // ColumnLettersToIndex gives 1-based numbers (the code subtracts 1 before
                // indexing), so "K" addresses the code column that sits behind the visible C28
                // choice.
                int Col_Ngay_QD = HTKKFile.ColumnLettersToIndex("D"), Col_lck = HTKKFile.ColumnLettersToIndex("K"), Col_Ngay_TB = HTKKFile.ColumnLettersToIndex("H"), Col_Ct05 = HTKKFile.ColumnLettersToIndex("C"), ColThongTin = HTKKFile.ColumnLettersToIndex("F");
                string v_lck = sView.Cells[Row_Ct05 - 1, Col_lck - 1].Text;
                // At most one group is unlocked. K28 = "1" opens D33 and H33, "2" opens D38 and
                // "3" opens D40; "4", an empty value or any other code locks all four.
                if (v_lck == So_TK)
                {
                    sView.Cells[Row_loai_ky - 1, Col_Ngay_QD - 1].Locked = false;
                    sView.Cells[Row_loai_ky - 1, Col_Ngay_TB - 1].Locked = false;
                }
                else
                {
                    sView.Cells[Row_loai_ky - 1, Col_Ngay_QD - 1].Locked = true;
                    sView.Cells[Row_loai_ky - 1, Col_Ngay_TB - 1].Locked = true;
                }

                if (v_lck == So_QD)
                {
                    sView.Cells[Row_ngay_QD - 1, Col_Ngay_QD - 1].Locked = false;
                }
                else
                {
                    sView.Cells[Row_ngay_QD - 1, Col_Ngay_QD - 1].Locked = true;
                }

                if (v_lck == So_TB)
                {
                    // The notice date also lives in column D, so row 40 reuses Col_Ngay_QD.
                    sView.Cells[Row_ngay_TB - 1, Col_Ngay_QD - 1].Locked = false;
                }
                else
                {
                    sView.Cells[Row_ngay_TB - 1, Col_Ngay_QD - 1].Locked = true;
                }
            }
            catch (Exception ex)
            {
                // Logs the failure and then rethrows it, so the caller still sees it.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reacts to edits at 1-based positions: iRow and iCol are compared with sheet numbers
        /// without subtracting 1. A change of document type in C28 resets the reference fields, a
        /// change in D33 re-masks H33, and from row 69 down an edit in F links H on the same row.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                int Col_Ngay_QD = HTKKFile.ColumnLettersToIndex("D"), Col_lck = HTKKFile.ColumnLettersToIndex("K"), Col_Ngay_TB = HTKKFile.ColumnLettersToIndex("H"), Col_Ct05 = HTKKFile.ColumnLettersToIndex("C"), ColThongTin = HTKKFile.ColumnLettersToIndex("F");

                // khi lựa chọn loại văn bản
                if (iCol == Col_Ct05 && iRow == Row_Ct05)
                {
                    // The trigger cell is C28, but the value tested is the code in K28 behind that
                    // choice.
                    string _loaiVanBan = sView.Cells[Row_Ct05 - 1, Col_lck - 1].Text;
                    // là số tờ khai
                    if (_loaiVanBan == So_TK)
                    {
                        // Both branches blank K33, D33 and H33, so a period entered under one
                        // document type does not survive a switch; only the lock state differs.
                        sView.Cells[Row_loai_ky - 1, Col_lck - 1].Text = "";
                        sView.Cells[Row_loai_ky - 1, Col_Ngay_QD - 1].Text = "";
                        sView.Cells[Row_loai_ky - 1, Col_Ngay_TB - 1].Text = "";
                        sView.Cells[Row_loai_ky - 1, Col_Ngay_QD - 1].Locked = false;
                        sView.Cells[Row_loai_ky - 1, Col_Ngay_TB - 1].Locked = false;
                    }
                    else
                    {
                        sView.Cells[Row_loai_ky - 1, Col_lck - 1].Text = "";
                        sView.Cells[Row_loai_ky - 1, Col_Ngay_QD - 1].Text = "";
                        sView.Cells[Row_loai_ky - 1, Col_Ngay_TB - 1].Text = "";
                        sView.Cells[Row_loai_ky - 1, Col_Ngay_QD - 1].Locked = true;
                        sView.Cells[Row_loai_ky - 1, Col_Ngay_TB - 1].Locked = true;

                    }
                    // là số quyết định
                    if (_loaiVanBan == So_QD)
                    {
                        // D38 is cleared whichever type is chosen; only its lock depends on the
                        // code "2".
                        sView.Cells[Row_ngay_QD - 1, Col_Ngay_QD - 1].Text = "";
                        sView.Cells[Row_ngay_QD - 1, Col_Ngay_QD - 1].Locked = false;
                    }
                    else
                    {
                        sView.Cells[Row_ngay_QD - 1, Col_Ngay_QD - 1].Text = "";
                        sView.Cells[Row_ngay_QD - 1, Col_Ngay_QD - 1].Locked = true;
                    }

                    // là số thông báo
                    if (_loaiVanBan == So_TB)
                    {
                        // D40 is likewise always cleared, and unlocked only for code "3".
                        sView.Cells[Row_ngay_TB - 1, Col_Ngay_QD - 1].Text = "";
                        sView.Cells[Row_ngay_TB - 1, Col_Ngay_QD - 1].Locked = false;
                    }
                    else
                    {
                        sView.Cells[Row_ngay_TB - 1, Col_Ngay_QD - 1].Text = "";
                        sView.Cells[Row_ngay_TB - 1, Col_Ngay_QD - 1].Locked = true;
                    }
                }

                //loại kỳ khai
                if (iCol == Col_Ngay_QD && iRow == Row_loai_ky)
                {
                    // thay đổi mask theo loại kỳ khai
                    string _loaiKyKhai = sView.Cells[Row_loai_ky - 1, Col_lck - 1].Text;
                    // A new mask cell is built on each change. An unknown or empty K33 code hits
                    // the default case and leaves Mask unset, so H33 still gets a fresh
                    // MaskCellType without a pattern.
                    MaskCellType _maskCell = new MaskCellType();
                    _maskCell.MaskChar = '.';
                    switch (_loaiKyKhai)
                    {
                        case KY_THANG:
                            // Month "00/0000" gives e.g. "03/2024"; quarter "0/0000" gives e.g.
                            // "2/2024", the shapes that Validate_0 parses.
                            _maskCell.Mask = "00/0000";
                            break;
                        case KY_QUY:
                            _maskCell.Mask = "0/0000";
                            break;
                        case KY_NAM:
                            _maskCell.Mask = "0000";
                            break;
                        case KY_LAN_PHAT_SINH:
                            // A one-off period ("D") takes a full dd/MM/yyyy date, which
                            // Validate_0 parses as it is.
                            _maskCell.Mask = "00/00/0000";
                            break;
                        default:
                            break;
                    }
                    // H33 is emptied and its old type dropped with ResetCellType before the new
                    // mask is assigned, so text typed under the previous shape does not remain.
                    sView.Cells[Row_loai_ky - 1, Col_Ngay_TB - 1].Text = "";
                    sView.Cells[Row_loai_ky - 1, Col_Ngay_TB - 1].ResetCellType();
                    sView.Cells[Row_loai_ky - 1, Col_Ngay_TB - 1].CellType = _maskCell;
                }

                // For sheet rows 69 and below, editing F sets H on the same row to a formula
                // pointing at F. For example, iRow 70 gives H70 the formula "F70"; because iRow is
                // 1-based, it matches the A1 row number directly.
                if (iCol == ColThongTin && iRow >= 69)
                {
                    sView.Cells[(int)iRow - 1, Col_Ngay_TB - 1].Formula = "F" + iRow;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Re-checks the whole sheet on each call. It clears old marks, flags D17, then the
        /// reference fields chosen by K28, then every data row. Pink marks are errors and raise the
        /// level to 2; the yellow mark on the amount is a warning only.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // The level starts from dictionary entry 0 (0 if there is none). This method only
                // ever raises it to 2 and does not write it back into levelWarning.
                int sheetLevelWarning = 0;
                levelWarning.TryGetValue(0, out sheetLevelWarning);
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo TableInfo = SheetInfo.Tables[0];
                // Zero-based sheet row of the first data row; table row i lives at Row_Start + i.
                int Row_Start = TableInfo.Location.DataLocationTemplateRowStart - 1;
                string[] col_value = new string[7];
                #region Khai báo vị trí vùng dữ liệu
                int odrColMST = HTKKFile.ColumnLettersToIndex("C") - 1;
                int Col_HoTenOrTChuc = HTKKFile.ColumnLettersToIndex("D") - 1;
                int Col_SoTien = HTKKFile.ColumnLettersToIndex("F") - 1;
                int Col_SoTNT = HTKKFile.ColumnLettersToIndex("H") - 1;
                int Col_Thue_TNCN = HTKKFile.ColumnLettersToIndex("I") - 1;



                int[] Ngay_QD = GeneralFunctions.ArrayCellId("D_17");
                string v_Ngay_QD = sView.Cells[Ngay_QD[1], Ngay_QD[0]].Text.Trim();
                bool isValid_ngay_qd = false;

                // Message texts are read from column E of the last sheet using zero-based row
                // indexes. For example, msg7 uses index Row_Ct05 = 28, which is sheet row 29, and
                // msg10 uses index 33.
                string msg = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg3 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg4 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg5 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg6 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg7 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[Row_Ct05, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg8 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg9 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[30, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg10 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[Row_loai_ky, HTKKFile.ColumnLettersToIndex("E") - 1].Text;


                // Col_MST is a position in the row template's cell list, not a sheet column. It is
                // found by matching ColIndex against column C's 1-based number, and FindIndex
                // gives -1 when nothing matches.
                int Col_MST = TableInfo.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == odrColMST + 1);
                #endregion

                // Xóa các validate cũ
                DateTime nqd_dt = HTKKFormater.ConvertToDateTime(v_Ngay_QD, out isValid_ngay_qd);
                HTKKFile.RemoveValidate(sView, Ngay_QD[1], Ngay_QD[0], false);
                // Only the first failing D17 check is shown: empty gives msg, unparseable gives
                // message "0071", and later than today gives msg3. Today itself passes, because 0
                // days is not greater than 0.
                if (string.IsNullOrEmpty(v_Ngay_QD))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, Ngay_QD[1], Ngay_QD[0], msg);
                    sheetLevelWarning = 2;
                }
                else
                    if (!isValid_ngay_qd)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, Ngay_QD[1], Ngay_QD[0], HTKKFile.GetMessage("0071"));
                    sheetLevelWarning = 2;
                }
                else
                        if ((nqd_dt - DateTime.Now.Date).TotalDays > 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, Ngay_QD[1], Ngay_QD[0], msg3);
                    sheetLevelWarning = 2;
                }


                // CHeck nhoms ky khai nọp thuế
                int[] cType = GeneralFunctions.ArrayCellId("K_28");
                // D33, K33, H33, D38 and D40 are read trimmed. Old marks are cleared on every one
                // of them except K33, which is never marked.
                int[] ct_type_1_rowcol = GeneralFunctions.ArrayCellId("D_33");
                int[] ct_type_2_rowcol = GeneralFunctions.ArrayCellId("K_33");
                int[] ky_khai_rowcol = GeneralFunctions.ArrayCellId("H_33");
                int[] ct_type_3_rowcol = GeneralFunctions.ArrayCellId("D_38");
                int[] ct_type_4_rowcol = GeneralFunctions.ArrayCellId("D_40");

                string _ct_type = sView.Cells[cType[1], cType[0]].Text.Trim();
                string _ct_type_1_v = sView.Cells[ct_type_1_rowcol[1], ct_type_1_rowcol[0]].Text.Trim();
                string _ct_type_2_v = sView.Cells[ct_type_2_rowcol[1], ct_type_2_rowcol[0]].Text.Trim();
                string _ky_khai_v = sView.Cells[ky_khai_rowcol[1], ky_khai_rowcol[0]].Text.Trim();
                string _ct_type_3_v = sView.Cells[ct_type_3_rowcol[1], ct_type_3_rowcol[0]].Text.Trim();
                string _ct_type_4_v = sView.Cells[ct_type_4_rowcol[1], ct_type_4_rowcol[0]].Text.Trim();

                HTKKFile.RemoveValidate(sView, ct_type_1_rowcol[1], ct_type_1_rowcol[0], false);
                HTKKFile.RemoveValidate(sView, ky_khai_rowcol[1], ky_khai_rowcol[0], false);
                HTKKFile.RemoveValidate(sView, ct_type_3_rowcol[1], ct_type_3_rowcol[0], false);
                HTKKFile.RemoveValidate(sView, ct_type_4_rowcol[1], ct_type_4_rowcol[0], false);
                // Only the block that matches K28 runs. K28 "4", an empty value or any other code
                // skips all reference-field checks.
                if (_ct_type == So_TK)
                {
                    if (string.IsNullOrEmpty(_ct_type_1_v))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ct_type_1_rowcol[1], ct_type_1_rowcol[0], msg);
                        sheetLevelWarning = 2;
                    }
                    // For code "1", D33 and H33 are required, and H33 is then parsed according to
                    // K33. A month gets "01/" in front, a one-off date is parsed as it is, and a
                    // quarter is turned into its first day. Year ("Y") and unknown codes get only
                    // the empty check. A result of DateTime.MinValue counts as unparseable.
                    if (string.IsNullOrEmpty(_ky_khai_v))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ky_khai_rowcol[1], ky_khai_rowcol[0], msg);
                        sheetLevelWarning = 2;
                    }
                    else
                    {
                            // kiểm tra ngày không thuộc loại mask
                            if (_ct_type_2_v == KY_THANG)
                        {
                            DateTime _dF_Month = ConvertHelpers.ConvertToDateTime("01/" + _ky_khai_v, "dd/MM/yyyy");
                            if (_dF_Month == DateTime.MinValue)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, ky_khai_rowcol[1], ky_khai_rowcol[0], msg7);
                                sheetLevelWarning = 2;
                            }
                        }
                        else if (_ct_type_2_v == KY_LAN_PHAT_SINH)
                        {
                            DateTime _dF_Phatsinh = ConvertHelpers.ConvertToDateTime(_ky_khai_v, "dd/MM/yyyy");
                            if (_dF_Phatsinh == DateTime.MinValue)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, ky_khai_rowcol[1], ky_khai_rowcol[0], msg7);
                                sheetLevelWarning = 2;
                            }
                        }
                        else if (_ct_type_2_v == KY_QUY)
                        {
                            // The quarter number becomes the first month of that quarter. "3/yyyy"
                            // gives 3*3-2 = 7, padded to "07", so the string "01/07/yyyy" is
                            // parsed; "Q3/yyyy" works the same way because "Q" is removed. Text
                            // with no "/" makes Split(...)[1] throw, which the catch below logs
                            // and rethrows.
                            string dF_Quy = "01/" + (ConvertHelpers.ConvertToInt(_ky_khai_v.Split('/')[0].Replace(KY_QUY, ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + _ky_khai_v.Split('/')[1];
                            DateTime _dF_Qui = ConvertHelpers.ConvertToDateTime(dF_Quy, "dd/MM/yyyy");
                            if (_dF_Qui == DateTime.MinValue)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, ky_khai_rowcol[1], ky_khai_rowcol[0], msg7);
                                sheetLevelWarning = 2;
                            }
                        }

                    }

                }
                else
                        if (_ct_type == So_QD)
                {
                    // For code "2", D38 must hold a dd/MM/yyyy date; an empty cell gets msg, a bad
                    // date gets msg8.
                    if (string.IsNullOrEmpty(_ct_type_3_v))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ct_type_3_rowcol[1], ct_type_3_rowcol[0], msg);
                        sheetLevelWarning = 2;
                    }
                    else
                    {
                            // kiểm tra ngày không thuộc loại mask
                            DateTime _dF_SoQD = ConvertHelpers.ConvertToDateTime(_ct_type_3_v, "dd/MM/yyyy");
                        if (_dF_SoQD == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, ct_type_3_rowcol[1], ct_type_3_rowcol[0], msg8);
                            sheetLevelWarning = 2;
                        }

                    }

                }
                else
                        if (_ct_type == So_TB)
                {
                    // For code "3", D40 follows the same rule, with msg9 for a bad date.
                    if (string.IsNullOrEmpty(_ct_type_4_v))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ct_type_4_rowcol[1], ct_type_4_rowcol[0], msg);
                        sheetLevelWarning = 2;
                    }
                    else
                    {
                            // kiểm tra ngày không thuộc loại mask
                            DateTime _dF_SoQD = ConvertHelpers.ConvertToDateTime(_ct_type_4_v, "dd/MM/yyyy");
                        if (_dF_SoQD == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, ct_type_4_rowcol[1], ct_type_4_rowcol[0], msg9);
                            sheetLevelWarning = 2;
                        }

                    }

                }

                // Validate Error in RowData Table
                for (int i = 0; i < TableInfo.RowsValues.Count; i++)
                {
                    col_value[0] = ConvertHelpers.ConvertToString(sView.Cells[Row_Start + i, odrColMST].Value);
                    col_value[1] = ConvertHelpers.ConvertToString(sView.Cells[Row_Start + i, Col_HoTenOrTChuc].Value);
                    col_value[2] = ConvertHelpers.ConvertToString(sView.Cells[Row_Start + i, Col_SoTien].Value);
                    col_value[3] = ConvertHelpers.ConvertToString(sView.Cells[Row_Start + i, Col_SoTNT].Value);
                    col_value[4] = ConvertHelpers.ConvertToString(sView.Cells[Row_Start + i, Col_Thue_TNCN].Value);
                    HTKKFile.RemoveValidate(sView, Row_Start + i, odrColMST, false);
                    HTKKFile.RemoveValidate(sView, Row_Start + i, Col_HoTenOrTChuc, false);
                    HTKKFile.RemoveValidate(sView, Row_Start + i, Col_SoTien, false);
                    HTKKFile.RemoveValidate(sView, Row_Start + i, Col_SoTNT, false);
                    HTKKFile.RemoveValidate(sView, Row_Start + i, Col_Thue_TNCN, false);

                    if (string.IsNullOrEmpty(col_value[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, Row_Start + i, odrColMST, msg, i + 1);
                        sheetLevelWarning = 2;
                    }
                    if (!string.IsNullOrEmpty(col_value[0]))
                    {
                        // Every row whose tax code appears more than once gets msg4, because each
                        // occurrence finds Count > 1, not only the later copies.
                        List<HTKKCMCRowValue> rowMST = GeneralFunctions.GetRowIndexInTableByCompare(TableInfo, Col_MST, col_value[0]);
                        if (rowMST.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, Row_Start + i, odrColMST, msg4, i + 1);
                            sheetLevelWarning = 2;
                        }
                    }
                    if (!string.IsNullOrEmpty(col_value[0]) && !ValidateBase.CheckMaSoThueCCCD(col_value[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, Row_Start + i, odrColMST, msg5, i + 1);
                        sheetLevelWarning = 2;
                    }
                    if (string.IsNullOrEmpty(col_value[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, Row_Start + i, Col_HoTenOrTChuc, msg, i + 1);
                        sheetLevelWarning = 2;
                    }
                    //check số tiền
                    if (ConvertHelpers.ConvertToDouble(col_value[2]) == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, Row_Start + i, Col_SoTien, msg, i + 1);
                        sheetLevelWarning = 2;
                    }
                    else
                        if (ConvertHelpers.ConvertToDouble(col_value[2]) < 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, Row_Start + i, Col_SoTien, msg6, i + 1);
                        sheetLevelWarning = 2;
                    }
                    else if (ConvertHelpers.ConvertToDouble(col_value[2]) < ConvertHelpers.ConvertToDouble(col_value[3]) + ConvertHelpers.ConvertToDouble(col_value[4]))
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, Row_Start + i, Col_SoTien, msg10);

                    }
                    // check số thu nhập + Chịu thuế
                    if (ConvertHelpers.ConvertToDouble(col_value[3]) < 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, Row_Start + i, Col_SoTNT, msg6, i + 1);
                        sheetLevelWarning = 2;
                    }
                    if (ConvertHelpers.ConvertToDouble(col_value[4]) < 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, Row_Start + i, Col_Thue_TNCN, msg6, i + 1);
                        sheetLevelWarning = 2;
                    }

                }

                // Colours tab 0 only. Since this method sets nothing but 2, yellow appears here
                // only when dictionary entry 0 already held 1.
                if (sheetLevelWarning == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (sheetLevelWarning == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// result is never changed, so the method returns true whenever no exception escapes. After
        /// Validate_0 it colours tabs from levelWarning: 2 gives pink, and 1 gives yellow only over
        /// a white tab, so a pink tab set by Validate_0 stays pink.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // The large-data error log is cleared before validation runs.
                HTKKFile.deleteLogErrorBigData();
                bool result = true;
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                foreach (var item in levelWarning)
                {
                    int tabIndex = item.Key;
                    int level = item.Value;
                    if (level == 2)
                        winFpSpread.TabStrip[tabIndex].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[tabIndex].BackColor == Color.White)
                        winFpSpread.TabStrip[tabIndex].BackColor = Color.Yellow;
                }

                return result;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Opens the listing file only when the active cell is at zero-based row 0, column 2 (C1).
        /// Errors are logged and not rethrown.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,Dictionary<string, int> DicSheet)
        {
            try
            {
                int ActiveColumnIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int ActiveRowIndex = winFpSpread.ActiveSheet.ActiveRowIndex;

                if (ActiveRowIndex == 0 && ActiveColumnIndex == 2)
                {
                    string nameBk = "Bang_Ke_Ds_tien_nop_TNCN.xls";
                    GeneralFunctions.ShowBangKe(nameBk);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// After an XML import, rewrites the visible C28 label from the code in K28. A code missing
        /// from the dictionary, including an empty one, makes dic[v_cType] throw
        /// KeyNotFoundException; that exception is logged and C28 keeps its old text.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int[] cType = GeneralFunctions.ArrayCellId("K_28");
                int[] cType2 = GeneralFunctions.ArrayCellId("C_28");
                string v_cType = winFpSpread.Sheets[0].Cells[cType[1], cType[0]].Text;

                Dictionary<string, string> dic = new Dictionary<string, string>()
                {
                    { "1", "Số tờ khai" },
                    { "2", "Số quyết định" },
                    { "3", "Số thông báo" },
                    { "4", "Mã định danh hồ sơ (ID)" }
                };

                string value = dic[v_cType];

                winFpSpread.Sheets[0].Cells[cType2[1], cType2[0]].Text = value;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Renumbers column B from 1 to the number of RowsValues, starting at the table's first
        /// data row, so row i shows i + 1.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo TableInfo = SheetInfo.Tables[0];

                int iRowStart = TableInfo.Location.DataLocationTemplateRowStart - 1;
                int Col_STT = HTKKFile.ColumnLettersToIndex("B") - 1;
                for (int i = 0; i < TableInfo.RowsValues.Count; i++)
                {
                    sView.Cells[iRowStart + i, Col_STT].Value = i + 1;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
