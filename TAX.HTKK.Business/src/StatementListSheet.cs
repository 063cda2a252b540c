/*
 * Drives one tax declaration sheet in a FarPoint spreadsheet. Binding fills period fields and
 * locks or unlocks the reference cells according to the document kind code in K28. Cell-change
 * handling keeps those locks, the H33 input mask and the receiving tax office in step with edits,
 * and validation paints failing cells pink or yellow and colors the first tab. The detail rows of
 * table 0 are mirrored into table 1 through copyToTable1 whenever their amount columns change or
 * an Excel import finishes. AutoBindData_0 must run before ExportXML_0, since only it stores the
 * sheet in _sView.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
namespace TAX.HTKK.Business
{
    public class StatementListSheet
    {
        #region Khai báo biến toàn cục

        /// <summary>
        /// Document kind codes compared with K28: 1 makes the D33/H33 pair editable, 2 makes D38
        /// editable, 3 makes D40 editable, and each code also selects which of those cells
        /// Validate_0 checks.
        /// </summary>
        private const string So_TK = "1";
        private const string So_QD = "2";
        private const string So_TB = "3";

        /// <summary>
        /// Period kind codes compared with K33; CellChange_0 picks the H33 input mask from them and
        /// Validate_0 chooses how H33 is parsed as a date.
        /// </summary>
        private const string KY_THANG         = "M";
        private const string KY_QUY           = "Q";
        private const string KY_NAM           = "Y";
        private const string KY_LAN_PHAT_SINH = "D";
        private const int Row_ngay_QD = 38;
        private const int Row_ngay_TB = 40;
        /// <summary>
        /// Row_loai_ky and Row_Ct05 serve as zero-based rows of column E on the last sheet, where
        /// Validate_0 reads its message texts.
        /// </summary>
        private const int Row_loai_ky = 33;
        private const int Row_Ct05 = 28;
        int colCt2 = HTKKFile.ColumnLettersToIndex("C");
        int colCt4 = HTKKFile.ColumnLettersToIndex("F");
        int colCt5 = HTKKFile.ColumnLettersToIndex("G");
        int colCt6 = HTKKFile.ColumnLettersToIndex("H");
        int colCt7 = HTKKFile.ColumnLettersToIndex("I");
        int colMaTieuMuc = HTKKFile.ColumnLettersToIndex("K");
        /// <summary>
        /// Zero-based [column, row] pair of H62; its row also holds the office code in L and the
        /// looked-up name and code in M and N.
        /// </summary>
        int[] cellCt09 = GeneralFunctions.ArrayCellId("H_62");
        #endregion
        /// <summary>
        /// Columns of row 62 used by getCQTNoiNop and ExportXML_0: L is read as the office code, M
        /// and N receive the name and code found for it.
        /// </summary>
        int colMaCQTThu = HTKKFile.ColumnLettersToIndex("L");
        int colTenCQTNoiNop = HTKKFile.ColumnLettersToIndex("M");
        int colMaCQTNoiNop = HTKKFile.ColumnLettersToIndex("N");
        /// <summary>
        /// Assigned only in AutoBindData_0 and read only in ExportXML_0, so it stays null until
        /// binding has run.
        /// </summary>
        SheetView _sView = null;
        #region BindSheetData
        /// <summary>
        /// Copies LanXuatBan into F22 and MaHSDuAnDT into D13, sets the lock state of D33, H33, D38
        /// and D40 from the code already in K28, then refreshes the office name and code on row 62.
        /// An exception is logged and the remaining steps are skipped.
        /// </summary>
        public void AutoBindData_0(SheetView sView,
                                        HTKKCMCToKhaiInfo ToKhaiInfo,
                                        HTKKCMCTTinChungInfo TTinChung,
                                        HTKKPeriodInfo PeriodInfo,
                                        HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Stored so ExportXML_0 can read row 62 later without being handed the sheet.
                _sView = sView;
                int[] Arr_Ct03 = GeneralFunctions.ArrayCellId("F_22");
                sView.Cells[Arr_Ct03[1], Arr_Ct03[0]].Text = PeriodInfo.LanXuatBan;
                int[] Arr_Ct04 = GeneralFunctions.ArrayCellId("D_13");
                sView.Cells[Arr_Ct04[1], Arr_Ct04[0]].Text = PeriodInfo.MaHSDuAnDT;

                // RowStart holds the one-based index of column K, so Cells[27, RowStart - 1] is
                // K28.
                int colSttVB = HTKKFile.ColumnLettersToIndex("D");
                int RowStart = HTKKFile.ColumnLettersToIndex("K");
                int colSoTB = HTKKFile.ColumnLettersToIndex("H");
                int colMST = HTKKFile.ColumnLettersToIndex("C");
                int colSoTien = HTKKFile.ColumnLettersToIndex("F");
                string value = sView.Cells[27, RowStart - 1].Text;
                // Only the fields of the selected code stay editable: with code 1, D33 and H33
                // unlock, and any other value, empty included, locks them.
                if (value == So_TK) { sView.Cells[32, colSttVB - 1].Locked = false; sView.Cells[32, colSoTB - 1].Locked = false; }
                else { sView.Cells[32, colSttVB - 1].Locked = true; sView.Cells[32, colSoTB - 1].Locked = true; }
                // Codes 2 and 3 do the same for D38 and D40; a K28 value matching none of the
                // three codes leaves all four cells locked.
                if (value == So_QD) { sView.Cells[37, colSttVB - 1].Locked = false; }
                else { sView.Cells[37, colSttVB - 1].Locked = true; }
                if (value == So_TB) { sView.Cells[39, colSttVB - 1].Locked = false; }
                else { sView.Cells[39, colSttVB - 1].Locked = true; }
                // Refreshes M62 and N62 from the office code in L62 so a reopened sheet shows them
                // without an edit.
                getCQTNoiNop(sView);

            }
            catch (Exception ex)

            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region OnCellChange
        /// <summary>
        /// Reacts to one edited cell; iRow and iCol are one-based, as the comparisons with rows 28
        /// and 33 and with cellCt09 plus one show. Each position check runs on its own, and an
        /// exception is logged and skips the checks after it.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread,
                                     HTKKCMCToKhaiInfo ToKhaiInfo,
                                     HTKKCMCTTinChungInfo TTinChung,
                                     HTKKPeriodInfo PeriodInfo,
                                     long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table1_1_Ct21 = sInfo.Tables[0];
                HTKKCMCTableInfo table1_1_Ct22 = sInfo.Tables[1];

                // From the template start row of table 0 through that of table 1, inclusive, is
                // the range in which amount edits are mirrored into table 1.
                int start1 = table1_1_Ct21.Location.DataLocationTemplateRowStart;//rowTable1_begin
                int end1 = table1_1_Ct22.Location.DataLocationTemplateRowStart;//row
                int colSttVB = HTKKFile.ColumnLettersToIndex("D");
                int RowStart = HTKKFile.ColumnLettersToIndex("K");
                int colSoTB = HTKKFile.ColumnLettersToIndex("H");
                int colMST = HTKKFile.ColumnLettersToIndex("C");
                int colSoTien = HTKKFile.ColumnLettersToIndex("F");
                // An edit of C28 resets everything tied to the document kind: the code in K28 is
                // read, K33, D33, H33, D38 and D40 are cleared whatever the code is, and the lock
                // state is recomputed the same way AutoBindData_0 sets it.
                if (iCol == colMST && iRow == 28)

                {
                    string value = sView.Cells[27, RowStart - 1].Text;
                    if (value == So_TK)
                    {
                        sView.Cells[32, RowStart - 1].Text = "";
                        sView.Cells[32, colSttVB - 1].Text = "";
                        sView.Cells[32, colSoTB - 1].Text = "";
                        sView.Cells[32, colSttVB - 1].Locked = false;
                        sView.Cells[32, colSoTB - 1].Locked = false;
                    }
                    else
                    {
                        sView.Cells[32, RowStart - 1].Text = "";
                        sView.Cells[32, colSttVB - 1].Text = "";
                        sView.Cells[32, colSoTB - 1].Text = "";
                        sView.Cells[32, colSttVB - 1].Locked = true;
                        sView.Cells[32, colSoTB - 1].Locked = true;
                    }
                    if (value == So_QD)
                    {
                        sView.Cells[37, colSttVB - 1].Text = "";
                        sView.Cells[37, colSttVB - 1].Locked = false;
                    }
                    else
                    {
                        sView.Cells[37, colSttVB - 1].Text = "";
                        sView.Cells[37, colSttVB - 1].Locked = true;
                    }
                    if (value == So_TB)
                    {
                        sView.Cells[39, colSttVB - 1].Text = "";
                        sView.Cells[39, colSttVB - 1].Locked = false;
                    }
                    else
                    {
                        sView.Cells[39, colSttVB - 1].Text = "";
                        sView.Cells[39, colSttVB - 1].Locked = true;
                    }
                }
                // An edit of D33 rebuilds the H33 mask from the period kind in K33; for example Q
                // gives 0/0000, fitting input such as 2/2024. An unknown or empty kind leaves Mask
                // at its default.
                if (iCol == colSttVB && iRow == 33)
                {
                    string loai_ky = sView.Cells[32, RowStart - 1].Text;
                    MaskCellType mask = new MaskCellType();
                    mask.MaskChar = '.';
                    switch (loai_ky)
                    {
                        case KY_NAM:
                            mask.Mask = "0000";
                            break;
                        case KY_QUY:
                            mask.Mask = "0/0000";
                            break;
                        case KY_THANG:
                            mask.Mask = "00/0000";
                            break;
                        case KY_LAN_PHAT_SINH:
                            mask.Mask = "00/00/0000";
                            break;
                    }
                    // H33 is cleared and its old cell type dropped before the new mask is applied,
                    // so text typed under the previous kind's mask does not remain.
                    sView.Cells[32, colSoTB - 1].Text = "";
                    sView.Cells[32, colSoTB - 1].ResetCellType();
                    sView.Cells[32, colSoTB - 1].CellType = mask;
                }

                if (iRow >= start1 && iRow <= end1)
                {
                    if (iCol == colCt5 || iCol == colCt4 || iCol == colCt6 || iCol == colCt7)
                    {
                        copyToTable1(sView, sInfo);
                    }
                }
                // cellCt09 is zero-based, hence the plus one to match the one-based position of an
                // edit in H62.
                if (iRow == cellCt09[1] + 1 && iCol == cellCt09[0] + 1)
                {
                    getCQTNoiNop(sView);
                }
            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Resolves the tax office for row 62 in two steps: the code in L62 is looked up in the
        /// catalogue file to get MaXa, then the first CQTDiaBan in _cqtDiaBan with that MaXa
        /// supplies the name for M62 and the code for N62. An empty L62 returns at once and a
        /// missing match leaves M62 and N62 unchanged, so earlier values stay. Exceptions are not
        /// caught here; both callers catch and log them.
        /// </summary>
        public void getCQTNoiNop(SheetView sViewTK)
        {
            string maCqtThu = sViewTK.Cells[cellCt09[1], colMaCQTThu - 1].Text;
            if (string.IsNullOrEmpty(maCqtThu))
                return;
            string maXa = GeneralFunctions.GetValueInDm("..\\InterfaceIni\\Catalogue_CQThu_Dia_Ban.xml", "MaCQThu", maCqtThu, "MaXa");
            CQTDiaBan diaBan = HTKKWinDictionaryDiaDanh._cqtDiaBan.Find(x => x.MaXa == maXa);

            if (diaBan != null)
            {
                sViewTK.Cells[cellCt09[1], colTenCQTNoiNop - 1].Text = diaBan.TenCQT;
                sViewTK.Cells[cellCt09[1], colMaCQTNoiNop - 1].Text = diaBan.MaCQT;
            }
        }
        #endregion

        #region ValidateSheetData
        /// <summary>
        /// Clears earlier marks, then checks the date in D17, the reference fields chosen by K28
        /// and every row of table 0, painting failures pink with a message read from column E of
        /// the last sheet. searchLevel starts from levelWarning[0], or 0 when that key is absent,
        /// and each pink mark sets it to 2; it only decides the color of the first tab and is not
        /// written back to levelWarning.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread,
                            HTKKCMCToKhaiInfo ToKhaiInfo,
                            HTKKCMCTTinChungInfo TTinChung,
                            HTKKPeriodInfo PeriodInfo,
                            Dictionary<int, int> levelWarning)
        {
            try
            {
                int searchLevel = 0;
                levelWarning.TryGetValue(0, out searchLevel);
                SheetView sViewTK = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                HTKKCMCTableInfo ct27 = sInfo.Tables[0];
                // Zero-based first data row of table 0; entry i of RowsValues sits on sheet row
                // indexBegin + i.
                int indexBegin = ct27.Location.DataLocationTemplateRowStart - 1;



                string[] datarow = new string[7];

                int odrColMST = HTKKFile.ColumnLettersToIndex("C") - 1;
                int odrColSTT = HTKKFile.ColumnLettersToIndex("D") - 1;
                int odrColCot4 = HTKKFile.ColumnLettersToIndex("F") - 1;
                int odrColCot5 = HTKKFile.ColumnLettersToIndex("H") - 1;
                int odrColCot6 = HTKKFile.ColumnLettersToIndex("I") - 1;
                int odrColCotDS = HTKKFile.ColumnLettersToIndex("G") - 1;

                int[] arrCot15 = GeneralFunctions.ArrayCellId("D_17");

                string checkCol1 = sViewTK.Cells[arrCot15[1], arrCot15[0]].Text.Trim();
                bool check1 = false;
                // Messages come from fixed rows of column E on the last sheet, so that sheet must
                // keep these rows in place.
                string messCol1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string warCol1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string error2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string war2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string error3 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string error4 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[Row_Ct05, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string error7 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string error9 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[30, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string error10 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[Row_loai_ky, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string errorDup = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[36, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                int row = sInfo.Tables[0].RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == (odrColMST + 1));
                DateTime time1;
                // check1 tells whether D17 parsed; time1 is compared only when it did.
                time1 = HTKKFormater.ConvertToDateTime(checkCol1, out check1);
                // Removing the previous mark first lets a corrected value return to normal.
                HTKKFile.RemoveValidate(sViewTK, arrCot15[1], arrCot15[0], false);
                // D17 is required, must parse as a date and may not lie after today; a date equal
                // to today gives a zero difference and passes.
                if (string.IsNullOrEmpty(checkCol1))
                {
                    HTKKFile.SetNodeBackGroundPink(sViewTK, arrCot15[1], arrCot15[0], messCol1, 0);
                    searchLevel = 2;
                }
                else
                {
                    if (!check1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, arrCot15[1], arrCot15[0], HTKKFile.GetMessage("0071"), 0);
                        searchLevel = 2;
                    }else if((time1 - DateTime.Now.Date).TotalDays > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, arrCot15[1], arrCot15[0], warCol1, 0);
                        searchLevel = 2;
                    }
                }
                // Zero-based cells: K28 kind code, D33, K33 period kind, H33 period value, D38 and
                // D40.
                int[] arrCtAll = GeneralFunctions.ArrayCellId("K_28");
                int[] arrCt17 = GeneralFunctions.ArrayCellId("D_33");
                int[] arrCOl = GeneralFunctions.ArrayCellId("K_33");
                int[] arrCot = GeneralFunctions.ArrayCellId("H_33");
                int[] arrCt19 = GeneralFunctions.ArrayCellId("D_38");
                int[] arrCt21 = GeneralFunctions.ArrayCellId("D_40");

                string check2 = sViewTK.Cells[arrCtAll[1], arrCtAll[0]].Text.Trim();
                string check3 = sViewTK.Cells[arrCt17[1], arrCt17[0]].Text.Trim();
                string check4 = sViewTK.Cells[arrCOl[1], arrCOl[0]].Text.Trim();
                string check5 = sViewTK.Cells[arrCot[1], arrCot[0]].Text.Trim();
                string check6 = sViewTK.Cells[arrCt19[1], arrCt19[0]].Text.Trim();
                string check7 = sViewTK.Cells[arrCt21[1], arrCt21[0]].Text.Trim();
                // Only the dependent fields are unmarked here; K28 itself gets no check of its
                // own.
                HTKKFile.RemoveValidate(sViewTK, arrCt17[1], arrCt17[0], false);
                HTKKFile.RemoveValidate(sViewTK, arrCot[1], arrCot[0], false);
                HTKKFile.RemoveValidate(sViewTK, arrCt19[1], arrCt19[0], false);
                HTKKFile.RemoveValidate(sViewTK, arrCt21[1], arrCt21[0], false);
                // Code 1 requires D33 and H33, and a filled H33 must form a real date in the form
                // its period kind implies.
                if (check2 == So_TK)
                {
                    if (string.IsNullOrEmpty(check3))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, arrCt17[1], arrCt17[0], messCol1, 0);
                        searchLevel = 2;

                    }
                    if (string.IsNullOrEmpty(check5))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, arrCot[1], arrCot[0], messCol1, 0);
                        searchLevel = 2;
                    }
                    else
                    {
                        // A month value such as 03/2024 is checked as 01/03/2024;
                        // ConvertToDateTime returning DateTime.MinValue counts as failure.
                        if (check4 == KY_THANG)
                        {
                            if (ConvertHelpers.ConvertToDateTime("01/" + check5, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, arrCot[1], arrCot[0], error4, 0);
                                searchLevel = 2;
                            }
                        }
                        else if (check4 == KY_LAN_PHAT_SINH)
                        {
                            // A one-off period value is already a full dd/MM/yyyy date.
                            if (ConvertHelpers.ConvertToDateTime(check5, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, arrCot[1], arrCot[0], error4, 0);
                                searchLevel = 2;
                            }
                        }
                        else if (check4 == KY_QUY)
                        {
                            // A quarter becomes its first month: 2/2024 gives 2 * 3 - 2 = 4,
                            // padded to 04, so 01/04/2024 is parsed. A leading Q is stripped, and
                            // a quarter that is not a number becomes 0, giving month -2, which
                            // does not parse. A year value has no branch and gets no date check.
                            if (ConvertHelpers.ConvertToDateTime("01/" + (ConvertHelpers.ConvertToInt(check5.Split('/')[0].Replace("Q", ""), 0) * 3 - 2).ToString().PadLeft(2, '0') + "/" + check5.Split('/')[1], "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                HTKKFile.SetNodeBackGroundPink(sViewTK, arrCot[1], arrCot[0], error4, 0);
                                searchLevel = 2;
                            }
                        }
                    }
                }
                else if (check2 == So_QD)
                {
                    // Code 2 requires D38 as a dd/MM/yyyy date and code 3 does the same for D40
                    // below; any other code, empty included, checks neither.
                    if (string.IsNullOrEmpty(check6))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, arrCt19[1], arrCt19[0], messCol1, 0);
                        searchLevel = 2;

                    }
                    else
                    {
                        if (ConvertHelpers.ConvertToDateTime(check6, "dd/MM/yyyy") == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewTK, arrCt19[1], arrCt19[0], error7, 0);
                            searchLevel = 2;
                        }
                    }
                }
                else if (check2 == So_TB)
                {
                    if (string.IsNullOrEmpty(check7))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, arrCt21[1], arrCt21[0], messCol1, 0);
                        searchLevel = 2;
                    }
                    else
                    {
                        if (ConvertHelpers.ConvertToDateTime(check7, "dd/MM/yyyy") == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewTK, arrCt21[1], arrCt21[0], error9, 0);
                            searchLevel = 2;
                        }
                    }

                }
                // Rows are read from the sheet by position, one per entry in RowsValues, so the
                // sheet must hold at least that many data rows from indexBegin.
                int _idxCVB = 0;
                for (; _idxCVB < ct27.RowsValues.Count; _idxCVB++)
                {

                    datarow[0] = ConvertHelpers.ConvertToString(sViewTK.Cells[indexBegin + _idxCVB, odrColMST].Value); //Ma
                    datarow[1] = ConvertHelpers.ConvertToString(sViewTK.Cells[indexBegin + _idxCVB, odrColSTT].Value);//stt
                    datarow[2] = ConvertHelpers.ConvertToString(sViewTK.Cells[indexBegin + _idxCVB, odrColCot4].Value);//col4
                    datarow[3] = ConvertHelpers.ConvertToString(sViewTK.Cells[indexBegin + _idxCVB, odrColCot5].Value);//col5
                    datarow[4] = ConvertHelpers.ConvertToString(sViewTK.Cells[indexBegin + _idxCVB, odrColCot6].Value);//col6
                    datarow[5] = ConvertHelpers.ConvertToString(sViewTK.Cells[indexBegin + _idxCVB, odrColCotDS].Value);//col7

                    // All six cells are unmarked first so only problems still present after this
                    // pass stay colored.
                    HTKKFile.RemoveValidate(sViewTK, indexBegin + _idxCVB, odrColMST, false);
                    HTKKFile.RemoveValidate(sViewTK, indexBegin + _idxCVB, odrColSTT, false);
                    HTKKFile.RemoveValidate(sViewTK, indexBegin + _idxCVB, odrColCot4, false);
                    HTKKFile.RemoveValidate(sViewTK, indexBegin + _idxCVB, odrColCot5, false);
                    HTKKFile.RemoveValidate(sViewTK, indexBegin + _idxCVB, odrColCot6, false);
                    HTKKFile.RemoveValidate(sViewTK, indexBegin + _idxCVB, odrColCotDS, false);
                    // C is required and, when filled, must pass CheckMaSoThueCCCD; D and G are
                    // required too. The last argument passes the row's one-based position in the
                    // table.
                    if (string.IsNullOrEmpty(datarow[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, indexBegin + _idxCVB, odrColMST, messCol1, _idxCVB + 1);
                        searchLevel = 2;
                    }
                    if (!string.IsNullOrEmpty(datarow[0]) && !ValidateBase.CheckMaSoThueCCCD(datarow[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, indexBegin + _idxCVB, odrColMST, war2, _idxCVB + 1);
                        searchLevel = 2;
                    }
                    if (string.IsNullOrEmpty(datarow[1]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, indexBegin + _idxCVB, odrColSTT, messCol1, _idxCVB + 1);
                        searchLevel = 2;

                    }
                    if (string.IsNullOrEmpty(datarow[5]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, indexBegin + _idxCVB, odrColCotDS, messCol1, _idxCVB + 1);
                        searchLevel = 2;
                    }
                    if (ConvertHelpers.ConvertToDouble(datarow[2]) < 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, indexBegin + _idxCVB, odrColCot4, error3, _idxCVB + 1);
                        searchLevel = 2;
                    }
                    else
                    {
                        if (ConvertHelpers.ConvertToDouble(datarow[2]) < ConvertHelpers.ConvertToDouble(datarow[4]) + ConvertHelpers.ConvertToDouble(datarow[5]))
                        {
                            HTKKFile.SetNodeBackGroundYellow(sViewTK, indexBegin + _idxCVB, odrColCot4, error10);
                        }
                    }
                    if (ConvertHelpers.ConvertToDouble(datarow[4]) < 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, indexBegin + _idxCVB, odrColCot5, error3, _idxCVB + 1);
                        searchLevel = 2;
                    }
                    if (ConvertHelpers.ConvertToDouble(datarow[5]) < 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, indexBegin + _idxCVB, odrColCot6, error3, _idxCVB + 1);
                        searchLevel = 2;
                    }


                }
                // Runs after the row loop and cannot change the local searchLevel, so its marks do
                // not affect the tab color chosen below.
                GeneralFunctions.checkTrungGiaTri1CotTrongBang(sViewTK, sInfo.Tables[0], HTKKFile.ColumnLettersToIndex("S"),errorDup, false, HTKKFile.ColumnLettersToIndex("G"));
                // Pink wins over yellow; level 1 is reachable only through the initial
                // levelWarning[0], since this method only ever sets the level to 2.
                if (searchLevel == 2)
                    sViewTK.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (searchLevel == 1)
                    sViewTK.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else sViewTK.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);

            }

        }

        #endregion

        #region isValidDuLieuTK
        /// <summary>
        /// Clears the big-data error log, validates the sheet, then recolors each tab keyed in
        /// levelWarning: 2 turns it pink and 1 turns it yellow only while it is still white, so a
        /// pink tab is never downgraded. The result is true unless an exception reaches the catch
        /// here; problems in the sheet show only as colors.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread,
                                     HTKKCMCToKhaiInfo ToKhaiInfo,
                                     HTKKCMCTTinChungInfo TTinChung,
                                     HTKKPeriodInfo PeriodInfo,
                                     HTKKHeaderInfo HeaderInfo,
                                     Dictionary<int, int> levelWarning)
        {
            try
            {
                HTKKFile.deleteLogErrorBigData();
                bool ok = true;

                // Runs before the loop so the loop can still override the first tab's color
                // through levelWarning[0].
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo,  levelWarning);


                // Đối với fix lỗi HTKK gọi lại hàm validate data để redden những trang lỗi
                // và tô vàng trang cảnh báo.
                foreach (var item in levelWarning)
                {
                    var key = item.Key;
                    var value = item.Value;
                    if (value == 2) winFpSpread.TabStrip[key].BackColor = Color.Pink;
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White) winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                }

                return ok;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        #endregion

        #region OnButtonClick
        /// <summary>
        /// Opens the named workbook through ShowBangKe only while the active cell is C1 (zero-based
        /// row 0, column 2); other positions do nothing.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread,
                                       HTKKCMCToKhaiInfo ToKhaiInfo,
                                       HTKKCMCTTinChungInfo TTinChung,
                                       HTKKPeriodInfo PeriodInfo,
                                       Dictionary<string, int> DicSheet)
        {
            try
            {
                int iCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                if (iRow == 0 && iCol == 2)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_BKNT_KTNT_TT89.xls");
                }
            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion


        #region FinishImportXML
        /// <summary>
        /// Rebuilds the description in C28 from the code in K28 after an XML import, using a fixed
        /// table of codes 1 to 4.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int[] ctKS15 = GeneralFunctions.ArrayCellId("K_28");
                int[] ctS15 = GeneralFunctions.ArrayCellId("C_28");

                string MaKY15 = winFpSpread.Sheets[0].Cells[ctKS15[1], ctKS15[0]].Text;


                Dictionary<string, string> Dic_Ky15 = new Dictionary<string, string>() { { So_TK, "Số tờ khai" }, { So_QD, "Số quyết định" }, { So_TB, "Số thông báo" }, { "4", "Mã định danh hồ sơ (ID)" } };
                // A code outside the table, empty included, makes the indexer throw
                // KeyNotFoundException, which is logged, and C28 keeps its previous text.
                string MoTaMaKY15 = Dic_Ky15[MaKY15];
                winFpSpread.Sheets[0].Cells[ctS15[1], ctS15[0]].Text = MoTaMaKY15;

            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region FinishImportExcel
        /// <summary>
        /// Renumbers column B of table 0 from 1 in row order, then mirrors table 0 into table 1, so
        /// both match the imported rows without any cell edit.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                //set stt
                SheetView sView = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                HTKKCMCTableInfo table_27 = sInfo.Tables[0];
                // The one-based template start minus one gives the first zero-based data row.
                int RowStart27 = table_27.Location.DataLocationTemplateRowStart - 1;
                int colSTT = HTKKFile.ColumnLettersToIndex("B") - 1;
                for (int i = 0; i < table_27.RowsValues.Count; i++)
                {
                    sView.Cells[RowStart27 + i, colSTT].Value = i + 1;
                }
                copyToTable1(sView, sInfo);
            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        public void copyToTable1(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            Dictionary<int, int> mapColDict = new Dictionary<int, int>();
            mapColDict.Add(colCt5, colCt2);
            mapColDict.Add(colCt4, colCt4);
            mapColDict.Add(colCt6, colCt6);
            mapColDict.Add(colCt7, colCt7);
            mapColDict.Add(colMaTieuMuc, colMaTieuMuc);
            Dictionary<string, int> dicTT = new Dictionary<string, int>();
            GeneralFunctions.CopyTableToTable2(sView, sInfo, sInfo.Tables[0], 1, mapColDict, true, ref dicTT, false);
            GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[1]);
        }

        #region ExportXml
        /// <summary>
        /// Writes the receiving office name and code from row H_62 into every matching node of the
        /// export. It depends on _sView having been set by AutoBindData_0; before that a
        /// NullReferenceException is caught and logged, and the nodes keep their previous text.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // The path is relative to xmlNode; when nothing matches, the loop writes nothing.
                var xpathNode = "HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/tenCQTNoiNop";
                var xnl = xmlNode.SelectNodes(xpathNode);
                foreach (XmlNode xnod in xnl)
                {
                    xnod.InnerText = _sView.Cells[cellCt09[1], colTenCQTNoiNop - 1].Text;
                }

                // Same for the office code, read from the cell getCQTNoiNop fills in column N.
                var xpathNode1 = "HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/maCQTNoiNop";
                var xnl1 = xmlNode.SelectNodes(xpathNode1);
                foreach (XmlNode xnod in xnl1)
                {
                    xnod.InnerText = _sView.Cells[cellCt09[1], colMaCQTNoiNop - 1].Text;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
