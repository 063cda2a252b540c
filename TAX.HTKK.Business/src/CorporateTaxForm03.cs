/*
 * Provides the event handlers for one tax declaration form shown in a FarPoint spreadsheet:
 * filling defaults when the sheet loads, keeping a pair of tick boxes exclusive on click,
 * validating the entered tax codes and dates, and normalising two flags in the exported XML. All
 * handlers work on the first sheet, and they locate cells through private properties that turn
 * fixed cell address strings into index pairs. Validate_0 does the main work. It clears earlier
 * marks, checks the cells and colours each failing cell, then colours the first tab by the most
 * severe finding. isValidDuLieuTK runs that validation before the declaration is sent.
 */
using FarPoint.Win;
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class CorporateTaxForm03
    {
        /// <summary>
        /// Cell addresses of the checked fields, kept as strings and converted on demand by the
        /// CellId_ properties below; ct09 has a separate number cell and date cell, and ct14 is two
        /// tick boxes that the handlers treat as a pair.
        /// </summary>
        string cellId_ct09_ngay = "AI_32";
        string cellId_ct09_so = "P_32";

        string cellId_ct14_donVi = "Q_47";
        string cellId_ct14_daiLy = "AB_47";

        string cellId_ct06 = "P_26";
        string cellId_ct12 = "Y_42";
        string cellId_ct15 = "J_49";
        string cellId_ct24 = "P_53";

        /// <summary>
        /// Signing date cell, filled with today's date by AutoBindData_0 when the sheet is not
        /// being read from a data file.
        /// </summary>
        string cellId_ngayKy = "AP_93";

        /// <summary>
        /// Parses the stored address again on every read, with no caching. Every caller uses
        /// element 1 as the row and element 0 as the column, matching SheetView.Cells[row, column].
        /// </summary>
        private int[] CellId_ct09_ngay
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct09_ngay);
            }
        }
        private int[] CellId_ct09_so
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct09_so);
            }
        }

        private int[] CellId_ct14_donVi
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct14_donVi);
            }
        }
        private int[] CellId_ct14_daiLy
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct14_daiLy);
            }
        }
        private int[] CellId_ct06
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct06);
            }
        }
        private int[] CellId_ct12
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct12);
            }
        }
        private int[] CellId_ct15
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct15);
            }
        }
        private int[] CellId_ct24
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct24);
            }
        }

        private int[] CellId_ngayKy
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ngayKy);
            }
        }


        /// <summary>
        /// Fixed cells E15 to E24 are used only in Validate_0, where their coordinates are passed
        /// to HTKKFile.GetMessage to get the message text attached to each finding.
        /// </summary>
        private int[] CellId_E16
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_16");
            }
        }
        private int[] CellId_E17
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_17");
            }
        }
        private int[] CellId_E18
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_18");
            }
        }
        private int[] CellId_E19
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_19");
            }
        }
        private int[] CellId_E20
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_20");
            }
        }
        private int[] CellId_E21
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_21");
            }
        }
        private int[] CellId_E22
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_22");
            }
        }
        private int[] CellId_E23
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_23");
            }
        }
        private int[] CellId_E24
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_24");
            }
        }
        private int[] CellId_E15
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_15");
            }
        }
        #region Load UI


        /// <summary>
        /// Process AutoBindToUI
        /// </summary>
        /// <param name="winFpSpread">tờ khai</param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai kỳ này</param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Only the first sheet and its matching SheetInfos entry are used; the form has no
                // handling for other sheets.
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // With no agent tax code, both ct14 boxes are set to unticked so
                // that no agent filing is implied.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct14_donVi[1], CellId_ct14_donVi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], true, "", false);
                }
                else
                {
                    // check isReadDataFile : xử lý cứng cho 2 ô c14, do c14 set theo source
                    if (!sheetInfo.IsReadDataFile) sView.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value = true;
                }
                // Setting the signing date only for a new declaration keeps the stored date of a
                // declaration loaded from a data file.
                if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile)
                {
                    // The date is written as Text in day/month/year order, which is the same text
                    // form that the ct09 date check in Validate_0 reads back and parses.
                    sView.Cells[CellId_ngayKy[1], CellId_ngayKy[0]].Text = DateTime.Now.ToString("dd/MM/yyyy");
                }

            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown, so the caller still sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); throw ex;
            }

        }
        #endregion
        #region Change data Cell
        /// <summary>
        /// Process CellChange
        /// </summary>
        /// <param name="winFpSpread">tờ khai</param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai kỳ này</param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int activeSheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (activeSheetIndex == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); throw ex;
            }
        }
        #endregion

        #region Button click

        /// <summary>
        /// Process on Button Click
        /// </summary>
        /// <param name="winFpSpread">File Tờ khai</param>
        /// <param name="ToKhaiInfo">Thông tin tờ khai kỳ này</param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                int activeSheetIndex = winFpSpread.ActiveSheetIndex;

                // Clicks on any other sheet, or on any cell other than the two ct14 boxes, fall
                // through without effect.
                if (activeSheetIndex == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];
                    // The two ct14 boxes act as a pair of radio buttons: ticking one clears the
                    // other. Unticking leaves the other box as it is, so both can end up empty,
                    // and Validate_0 reports that case.
                    if (idxRow == CellId_ct14_daiLy[1] && idxCol == CellId_ct14_daiLy[0])
                    {
                        // The cell Value is read after the click, so it holds the new state of the
                        // box; Convert.ToBoolean turns a null Value into false, so an empty box
                        // counts as unticked.
                        bool giaTriTroCap = Convert.ToBoolean(sView.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value);
                        if (giaTriTroCap) sView.Cells[CellId_ct14_donVi[1], CellId_ct14_donVi[0]].Value = false;
                        return;
                    }
                    else if (idxRow == CellId_ct14_donVi[1] && idxCol == CellId_ct14_donVi[0])
                    {
                        bool giaTriTroCap = Convert.ToBoolean(sView.Cells[CellId_ct14_donVi[1], CellId_ct14_donVi[0]].Value);
                        if (giaTriTroCap) sView.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value = false;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown, as in the other public handlers except Validate_0.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); throw ex;
            }
        }
        #endregion

        #region  Validate local
        /// <summary>
        /// Validate Request (Validate truoc khi gui ho so khai thue)
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {

                // Findings are reported through cell colours and the tab colour, not through the
                // return value, so this returns true whenever Validate_0 returns normally.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); throw ex;
            }
        }

        /// <summary>
        /// Validate local for js3nckt224
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="PeriodInfo"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // When key 0 is missing from levelWarning, TryGetValue leaves warningType at 0.
                // Otherwise the stored level is the starting value, and the checks below only
                // change it. In this method 0 means no finding, 1 means a yellow warning and 2
                // means a pink error.
                int warningType = 0;
                levelWarning.TryGetValue(0, out warningType);

                // Each message is fetched once up front so that the same text can be attached to
                // several cells below.
                string error0402 = HTKKFile.GetMessage(winFpSpread, CellId_E15[1], CellId_E15[0]);
                string error0022 = HTKKFile.GetMessage(sViewTK, this.CellId_E17);
                string error0065 = HTKKFile.GetMessage(sViewTK, this.CellId_E16);

                string error0332 = HTKKFile.GetMessage(winFpSpread, CellId_E18[1], CellId_E18[0]);
                string error0333 = HTKKFile.GetMessage(winFpSpread, CellId_E19[1], CellId_E19[0]);
                string error0334 = HTKKFile.GetMessage(winFpSpread, CellId_E20[1], CellId_E20[0]);
                string error0335 = HTKKFile.GetMessage(winFpSpread, CellId_E21[1], CellId_E21[0]);
                string error0336 = HTKKFile.GetMessage(winFpSpread, CellId_E22[1], CellId_E22[0]);
                string error0337 = HTKKFile.GetMessage(winFpSpread, CellId_E23[1], CellId_E23[0]);
                string error0338 = HTKKFile.GetMessage(winFpSpread, CellId_E24[1], CellId_E24[0]);

                // Kiểm tra cá nhân: HSKT ĐVị: Q47 và HSKT Đại Lý: AB47 - trường hợp khai hồ sơ khai thay ông Q47 và AB47 sẽ tick theo bản gốc
                bool hsktDonVi = Convert.ToBoolean(sViewTK.Cells[CellId_ct14_donVi[1], CellId_ct14_donVi[0]].Value);
                bool hsktDaiLy = Convert.ToBoolean(sViewTK.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value);
                // Text is trimmed, so a cell holding only spaces counts as empty in every
                // IsNullOrEmpty test below.
                string ct06 = sViewTK.Cells[CellId_ct06[1], CellId_ct06[0]].Text.Trim();
                string ct12 = sViewTK.Cells[CellId_ct12[1], CellId_ct12[0]].Text.Trim();
                string ct15 = sViewTK.Cells[CellId_ct15[1], CellId_ct15[0]].Text.Trim();
                string ct24 = sViewTK.Cells[CellId_ct24[1], CellId_ct24[0]].Text.Trim();

                string ct09_so = sViewTK.Cells[CellId_ct09_so[1], CellId_ct09_so[0]].Text.Trim();
                string ct09_ngay = sViewTK.Cells[CellId_ct09_ngay[1], CellId_ct09_ngay[0]].Text.Trim();
                string sMsg = "";

                // Marks left by an earlier run are removed first, so a cell corrected since then
                // loses its colour unless a check below marks it again. ct15 is cleared with a
                // different helper, and the ct14 boxes are cleared further down, only in the
                // branches that find them acceptable.
                HTKKFile.RemoveValidate(sViewTK, CellId_ct06[1], CellId_ct06[0], false);
                HTKKFile.RemoveValidate(sViewTK, CellId_ct09_so[1], CellId_ct09_so[0], false);
                HTKKFile.RemoveValidate(sViewTK, CellId_ct09_ngay[1], CellId_ct09_ngay[0], false);
                HTKKFile.RemoveValidate(sViewTK, CellId_ct12[1], CellId_ct12[0], false);
                HTKKFile.RemoveValidateBackGround1(sViewTK, CellId_ct15[1], CellId_ct15[0]);
                HTKKFile.RemoveValidate(sViewTK, CellId_ct24[1], CellId_ct24[0], false);

                //kiem tra trùng mã số thuế
                #region kiem tra trung ma so thue
                if (!String.IsNullOrEmpty(ct06))
                {
                    // Duplicate check: the other three codes are joined with '~' on both sides and
                    // the code is searched for with the same delimiters, so only a whole-value
                    // match counts. For example, with ct06 "123", ct12 "123" and the others empty,
                    // sMsg is "~123~~~~" and it contains "~123~", so ct06 turns yellow. "12" would
                    // not match "~123~". Empty neighbours cannot cause a match because the
                    // searched code is non-empty.
                    sMsg = "~" + ct12 + "~" + ct15 + "~" + ct24 + "~";
                    if (sMsg.IndexOf("~" + ct06 + "~") > -1)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, CellId_ct06[1], CellId_ct06[0], error0334);
                        // These duplicate checks run before every other check, so a later error in
                        // this method replaces the level 1 with 2.
                        warningType = 1;
                    }
                }
                if (!String.IsNullOrEmpty(ct12))
                {
                    sMsg = "~" + ct06 + "~" + ct15 + "~" + ct24 + "~";
                    if (sMsg.IndexOf("~" + ct12 + "~") > -1)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, CellId_ct12[1], CellId_ct12[0], error0334);
                        warningType = 1;
                    }
                }
                if (!String.IsNullOrEmpty(ct15))
                {
                    sMsg = "~" + ct12 + "~" + ct06 + "~" + ct24 + "~";
                    if (sMsg.IndexOf("~" + ct15 + "~") > -1)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, CellId_ct15[1], CellId_ct15[0], error0334);
                        warningType = 1;
                    }
                }
                if (!String.IsNullOrEmpty(ct24))
                {
                    sMsg = "~" + ct12 + "~" + ct06 + "~" + ct15 + "~";
                    if (sMsg.IndexOf("~" + ct24 + "~") > -1)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sViewTK, CellId_ct24[1], CellId_ct24[0], error0334);
                        warningType = 1;
                    }
                }
                #endregion

                #region Doi tac NN
                // When ct06 is filled, it must pass the tax code format check and then equal
                // TTinChung.mst exactly, and both ct09 cells become required.
                if (!String.IsNullOrEmpty(ct06))
                {
                    if (!ValidateBase.CheckMaSoThue(ct06))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct06[1], CellId_ct06[0], error0402);
                        warningType = 2;
                    }
                    else
                    {
                        // This comparison is exact, with no removal of dashes or spaces, unlike
                        // the ct24 comparison further down.
                        if (ct06 != TTinChung.mst)
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct06[1], CellId_ct06[0], error0335);
                            warningType = 2;
                        }
                    }
                    // The ct09 number cell is required whenever ct06 is filled, and it is checked
                    // only for being empty.
                    if (String.IsNullOrEmpty(ct09_so))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct09_so[1], CellId_ct09_so[0], error0022);
                        warningType = 2;
                    }
                    if (String.IsNullOrEmpty(ct09_ngay))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct09_ngay[1], CellId_ct09_ngay[0], error0022);
                        warningType = 2;
                    }
                    else if (ct09_ngay != TTinChung.kyKKhai)
                    {
                        // The ct09 date text must equal the TTinChung.kyKKhai string character for
                        // character, so the same date written in another format fails here.
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct09_ngay[1], CellId_ct09_ngay[0], error0338);
                        warningType = 2;
                    }
                }
                #region Ngay cap 
                // The date range check runs whenever ct09_ngay has content, even when ct06 is
                // empty. The ct09 date cell may therefore be marked again after the checks above.
                if (!HTKKFormater.isNullString(ct09_ngay))
                {
                    // The upper bound is built from the period's year, month and day parts. If a
                    // part converts to a value that DateTime rejects, for example a month of 0,
                    // the constructor throws and the catch below ends the validation.
                    DateTime maxDate = new DateTime(ConvertHelpers.ConvertToInt(PeriodInfo.Nam), ConvertHelpers.ConvertToInt(PeriodInfo.Thang), ConvertHelpers.ConvertToInt(PeriodInfo.Ngay));
                    bool isMin = false;
                    // isMin comes back true only when the text could be parsed, and only then is
                    // the parsed date compared with the bound.
                    DateTime minDate = HTKKFormater.ConvertToDateTime(ct09_ngay, out isMin);
                    if (isMin)
                    {
                        // Compare returns more than 0 only for a date strictly after the bound, so
                        // a date equal to the period date is accepted.
                        if (DateTime.Compare(minDate, maxDate) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct09_ngay[1], CellId_ct09_ngay[0], error0333);
                            warningType = 2;
                        }
                    }
                    else
                    {

                        // When the text cannot be parsed as a date, the cell gets message 0071
                        // instead of the range message.
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct09_ngay[1], CellId_ct09_ngay[0], HTKKFile.GetMessage("0071"));
                        warningType = 2;
                    }
                }
                #endregion


                // ct12 gets only the format check, with no comparison against the declarant's
                // code.
                if (!String.IsNullOrEmpty(ct12))
                {
                    if (!ValidateBase.CheckMaSoThue(ct12))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct12[1], CellId_ct12[0], error0402);
                        warningType = 2;
                    }
                }
                if (!String.IsNullOrEmpty(ct24))
                {
                    if (!ValidateBase.CheckMaSoThue(ct24))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct24[1], CellId_ct24[0], error0402);
                        warningType = 2;
                    }
                    else
                    {
                        // Dashes and spaces are removed from both sides before comparing, so
                        // "12-34" and "12 34" both match "1234". ct24 must equal the declarant's
                        // own tax code.
                        if (ct24.Replace("-", "").Replace(" ", "") != TTinChung.mst.Replace("-", "").Replace(" ", ""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct24[1], CellId_ct24[0], error0336);
                            warningType = 2;
                        }
                    }
                }
                #region check: CT14 (q47, ab47)
                // Kiểm tra cá nhân: HSKT ĐVị: Q47 và HSKT Đại Lý: AB47 - trường hợp khai hồ sơ khai thay ông Q47 và AB47 sẽ tick theo bản gốc
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (hsktDonVi && hsktDaiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], error0065);
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct14_donVi[1], CellId_ct14_donVi[0], error0065);
                        warningType = 2;
                    }
                    else if (!hsktDonVi && !hsktDaiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], error0022);
                        HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct14_donVi[1], CellId_ct14_donVi[0], error0022);
                        warningType = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], false);
                        HTKKFile.RemoveValidate(sViewTK, CellId_ct14_donVi[1], CellId_ct14_donVi[0], false);
                    }
                }
                else
                {
                    // With no agent tax code, neither box is required, so any earlier marks on the
                    // boxes are removed.
                    HTKKFile.RemoveValidate(sViewTK, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], false);
                    HTKKFile.RemoveValidate(sViewTK, CellId_ct14_donVi[1], CellId_ct14_donVi[0], false);
                }

                // ct06 and ct24 are mutually exclusive and one of them is required. Both filled
                // gives message 0332 and both empty gives 0022, on both cells in each case.
                if (!String.IsNullOrEmpty(ct06) && !String.IsNullOrEmpty(ct24))
                {
                    HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct06[1], CellId_ct06[0], error0332);
                    HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct24[1], CellId_ct24[0], error0332);
                    warningType = 2;
                }
                else if (String.IsNullOrEmpty(ct06) && String.IsNullOrEmpty(ct24))
                {
                    HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct06[1], CellId_ct06[0], error0022);
                    HTKKFile.SetNodeBackGroundPink(sViewTK, CellId_ct24[1], CellId_ct24[0], error0022);
                    warningType = 2;
                }
                #endregion
                #endregion
                // The first tab's colour shows the final level: pink for 2, yellow for 1 and white
                // for anything else, including a starting value from levelWarning that no check
                // changed.
                if (warningType == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (warningType == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // The exception is logged but not rethrown. An exception part way through keeps
                // the marks already set, skips the tab colouring, and lets isValidDuLieuTK return
                // true.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Xử lý ở sự kiện cell change
        /// </summary>
        /// <param name="sViewTK"></param>
        private void XuLy(SheetView sViewTK)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Process ExportXml
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // The XPath is resolved relative to the node passed in, so xmlNode must be the
                // parent of the HSoKhaiThue element. Each flag is rewritten in place before the
                // document is written out.
                XmlNode node = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/Header/CT14/donViUyQuyen");
                if (node != null)
                {
                    // An empty value, "0" or "false" is exported as "false"; any other content, such as
                    // "1" or "True", becomes "true". A missing node is skipped.
                    if (HTKKFormater.isNullString(node.InnerText) || node.InnerText == "0" || node.InnerText.Trim().Equals("false", StringComparison.OrdinalIgnoreCase))
                    {
                        node.InnerText = "false";
                    }
                    else
                        node.InnerText = "true";
                }

                // The daiLyThue flag gets the same false/true rewrite as donViUyQuyen above.
                node = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/Header/CT14/daiLyThue");
                if (node != null)
                {
                    if (HTKKFormater.isNullString(node.InnerText) || node.InnerText == "0" || node.InnerText.Trim().Equals("false", StringComparison.OrdinalIgnoreCase))
                    {
                        node.InnerText = "false";
                    }
                    else
                        node.InnerText = "true";
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so a failure during the rewrite reaches the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex); throw ex;
            }
        }
        #endregion
    }
}
