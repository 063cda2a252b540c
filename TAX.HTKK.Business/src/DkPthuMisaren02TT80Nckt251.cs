/*
 * Drives the first sheet of a FarPoint Spread declaration form: it fills defaults when the form is
 * bound, keeps formulas and a pair of checkboxes consistent as the user edits or clicks, and
 * validates the sheet by marking bad cells pink and colouring the tab. Cells are addressed by
 * letter_row strings that GeneralFunctions.ArrayCellId turns into int arrays, where index 1 is
 * used as the row and index 0 as the column. AutoBindData_0 and CellChange_0 choose between BG and
 * BH source columns from the currency code in BG_66, and Validate_0 checks AV_73 and AV_75 against
 * the same column choice. isValidDuLieuTK runs Validate_0 first, then applies per-tab warning
 * levels and reads the final tab colours as its result. Every public method logs an exception and
 * rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using System.Drawing;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds only fixed cell addresses, so each call works straight on the spread and info objects
    /// passed in.
    /// </summary>
    public class DkPthuMisaren02TT80Nckt251
    {
        /// <summary>
        /// Checkbox cells for the two options chosen from TieuMucHachToanVal; AutoBindData_0 leaves
        /// exactly one of them ticked when that value is "1" or "3".
        /// </summary>
        string cellId_ct01Val = "O_28";
        string cellId_ct03Val = "Q_28";
        /// <summary>
        /// Recomputed from the string on every access; element 1 is the row index and element 0 the
        /// column index, as used in every Cells[row, col] below.
        /// </summary>
        int[] CellId_ct01Val { get { return GeneralFunctions.ArrayCellId(cellId_ct01Val); } }
        int[] CellId_ct03Val { get { return GeneralFunctions.ArrayCellId(cellId_ct03Val); } }
        /// <summary>
        /// Signer checkbox paired with cellId_ct16_daily: ButtonClick_0 keeps at most one of the
        /// two ticked, and Validate_0 requires exactly one when an agent tax code exists.
        /// </summary>
        string cellId_ct16_donvi = "Q_49";
        int[] CellId_ct16_donvi { get { return GeneralFunctions.ArrayCellId(cellId_ct16_donvi); } }
        string cellId_ct16_daily = "Y_49";
        int[] CellId_ct16_daily { get { return GeneralFunctions.ArrayCellId(cellId_ct16_daily); } }
        /// <summary>
        /// P_66 is the selector the user edits, while BG_66 holds the code text that the methods
        /// compare with "VND".
        /// </summary>
        int[] CellId_LoaiTien { get { return GeneralFunctions.ArrayCellId("P_66"); } }
        int[] CellId_MaLoaiTien { get { return GeneralFunctions.ArrayCellId("BG_66"); } }
        int[] CellId_X31 { get { return GeneralFunctions.ArrayCellId("X_31"); } }
        /// <summary>
        /// Target cells for the two amounts; CellChange_0 sets their formulas and Validate_0 checks
        /// their values.
        /// </summary>
        int[] CellId_ct27 { get { return GeneralFunctions.ArrayCellId("AV_73"); } }
        int[] CellId_ct29 { get { return GeneralFunctions.ArrayCellId("AV_75"); } }
        /// <summary>
        /// Cells from which HTKKFile.GetMessage reads the text shown with each validation error in
        /// Validate_0.
        /// </summary>
        int[] CellId_E13 { get { return GeneralFunctions.ArrayCellId("E_13"); } }
        int[] CellId_E19 { get { return GeneralFunctions.ArrayCellId("E_19"); } }
        int[] CellId_E30 { get { return GeneralFunctions.ArrayCellId("E_30"); } }
        int[] CellId_E31 { get { return GeneralFunctions.ArrayCellId("E_31"); } }
        int[] CellId_E25 { get { return GeneralFunctions.ArrayCellId("E_25"); } }
        int[] CellId_E26 { get { return GeneralFunctions.ArrayCellId("E_26"); } }
        int[] CellId_E27 { get { return GeneralFunctions.ArrayCellId("E_27"); } }
        int[] CellId_E28 { get { return GeneralFunctions.ArrayCellId("E_28"); } }
        int[] CellId_E32 { get { return GeneralFunctions.ArrayCellId("E_32"); } }
        int[] CellId_E33 { get { return GeneralFunctions.ArrayCellId("E_33"); } }
        int[] CellId_E35 { get { return GeneralFunctions.ArrayCellId("E_35"); } }
        /// <summary>
        /// Unlike the properties above, these two arrays are resolved once when the object is
        /// created.
        /// </summary>
        int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_28");
        int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("I_28");
        /// <summary>
        /// Three cell addresses joined by ###, passed whole to GeneralFunctions.changFormatCell
        /// together with the currency code.
        /// </summary>
        string cellFormat = "AV_73###AV_74###AV_75";

        /// <summary>
        /// Sets defaults on sheet 0 when the form is bound. Each step writes only some cells, so
        /// values loaded from a file survive wherever a step is skipped.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                //Thiet lap gia tri mac dinh
                FarPoint.Win.Spread.SheetView sheetToKhai = winFpSpread.Sheets[0];
                //Nhung gia tri doc tu file ra
                HTKKCMCSheetInfo SheetInfoToKhai = ToKhaiInfo.SheetInfos[0];

                //Chuong 01, 03
                switch (PeriodInfo.TieuMucHachToanVal)
                {
                    // Ticks O_28, clears Q_28 and writes 3756 into X_31; for "3" the two ticks
                    // swap and 3956 is written. Any other value leaves all three cells unchanged.
                    case "1":
                        sheetToKhai.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = true;
                        sheetToKhai.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                        sheetToKhai.Cells[CellId_X31[1], CellId_X31[0]].Text = "3756";
                        break;

                    case "3":
                        sheetToKhai.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                        sheetToKhai.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = true;
                        sheetToKhai.Cells[CellId_X31[1], CellId_X31[0]].Text = "3956";
                        break;
                }

                //Chuong 16
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    // No agent tax code: both signer cells go through ChangeValueCell with the
                    // same arguments.
                    GeneralFunctions.ChangeValueCell(sheetToKhai, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheetToKhai, CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);
                }
                else
                {
                    //Neu doc file XML thi khong giai lap gia tri mac dinh
                    if (!SheetInfoToKhai.IsReadDataFile)
                        sheetToKhai.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }

                //Neu luc khong nhan duoc ma quyet toan & ten quyet toan tu file XML.
                if (!String.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    // Name and code are written only when a code is present, so an empty
                    // MaQuyetToan keeps whatever the sheet already shows.
                    sheetToKhai.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    sheetToKhai.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }

                //Ham cap nhat format cell
                string maLoaiTien = sheetToKhai.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // Applies the currency-specific format to AV_73, AV_74 and AV_75 using the code
                // currently in BG_66.
                GeneralFunctions.changFormatCell(sheetToKhai, cellFormat, maLoaiTien);

                //Voi to khai loai B, ko duoc phep chon loai tien
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    // Type B forms keep whatever currency is already set, because the selector
                    // cell is locked.
                    sheetToKhai.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }

                // Runs last so the stored cell types in SheetInfos[0] include every change made
                // above.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                // Logs under the method's name before rethrowing, so the caller still sees the
                // failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reacts to an edit on sheet 0. iRow and iCol are compared against each stored index plus
        /// one. BG73 and BG75 are the formulas used unless the currency code is VND, in which case
        /// BH73 and BH75 are used.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int tabActiveIdx = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo SheetInfoToKhai = ToKhaiInfo.SheetInfos[0];

                //Sheet vuot tran va chinh thuc
                if (tabActiveIdx == 0)
                {
                    FarPoint.Win.Spread.SheetView sheetToKhai = winFpSpread.Sheets[0];
                    string strTinhThueVND = "BG73";
                    string strThanhToanVND = "BG75";

                    //Neu thay doi chi tieu loai tien thi update cong thuc mac dinh cho cot "tinh thue" & "thanh toan"
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        // Changing the currency refreshes the format of AV_73 to AV_75 and
                        // rewrites both formulas, e.g. VND gives AV_73 = BH73 and AV_75 = BH75,
                        // any other code gives BG73 and BG75.
                        string maLoaiTien = sheetToKhai.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(sheetToKhai, cellFormat, maLoaiTien);

                        if (maLoaiTien == "VND")
                        {
                            strTinhThueVND = "BH73";
                            strThanhToanVND = "BH75";
                        }

                        sheetToKhai.Cells[CellId_ct27[1], CellId_ct27[0]].Formula = strTinhThueVND;
                        sheetToKhai.Cells[CellId_ct29[1], CellId_ct29[0]].Formula = strThanhToanVND;
                    }

                    //Cai dat cong thuc cot TINH THUE, cot THANH TOAN
                    if ((iRow == 71 || iRow == 72 || iRow == 76) && CellId_ct27[0] + 1 == iCol)
                    {
                        // An edit on rows 71, 72 or 76 of the AV column restores the AV_73 formula
                        // for the current currency.
                        string maLoaiTien = sheetToKhai.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            strTinhThueVND = "BH73";
                        }
                        sheetToKhai.Cells[CellId_ct27[1], CellId_ct27[0]].Formula = strTinhThueVND;
                    }

                    // && binds tighter than ||, so this matches rows 71 to 74 or row 76. Rows 71,
                    // 72 and 76 therefore restore both formulas, while rows 73 and 74 restore only
                    // the AV_75 formula.
                    if ((iRow >= 71 && iRow <= 74 || iRow == 76) && CellId_ct29[0] + 1 == iCol)
                    {
                        string maLoaiTien = sheetToKhai.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            strThanhToanVND = "BH75";
                        }
                        sheetToKhai.Cells[CellId_ct29[1], CellId_ct29[0]].Formula = strThanhToanVND;
                    }
                }
                // Runs whichever tab is active, saving sheet 0 cell types on every edit.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Makes the two signer checkboxes exclusive: ticking one clears the other, and unticking
        /// either leaves the other alone. Unlike CellChange_0, idxRow and idxCol are compared with
        /// the stored indices as they are, without adding one.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    FarPoint.Win.Spread.SheetView sheetToKhai = winFpSpread.Sheets[0];
                    //Hien chuong 16
                    //Dai ly thue
                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        // Convert.ToBoolean returns false for a null cell value, so an empty cell
                        // counts as unticked.
                        bool isDlThue = Convert.ToBoolean(sheetToKhai.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        if (isDlThue)
                            sheetToKhai.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                    }
                    //DN
                    else if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        bool isDoanhNghiep = Convert.ToBoolean(sheetToKhai.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (isDoanhNghiep)
                            sheetToKhai.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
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
        /// Returns false when tab 0 or tab 1 ends pink, true otherwise; tab 1 is always read, so
        /// the spread needs at least two tabs. Entries in levelWarning are applied after
        /// Validate_0, so an entry for tab 0 can change its colour, e.g. level 0 turns a pink tab 0
        /// white.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 sets the colour of tab 0 itself. The loop below then recolours
                // each tab listed in levelWarning.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                //Chuc nang Check..
                int sheetIdx;
                int levelSheet = 1;
                foreach (KeyValuePair<int, int> key in levelWarning)
                {
                    // For example, level 1 on a tab that is already pink leaves it pink, since
                    // only a white tab turns yellow.
                    sheetIdx = key.Key;
                    levelSheet = key.Value;
                    // A level of 2 means error and shows as pink. A level of 1 means warning and
                    // turns only a white tab yellow. Every other level sets the tab to white.
                    if (levelSheet == 2 && winFpSpread.TabStrip[sheetIdx].BackColor != System.Drawing.Color.Pink)
                        winFpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.Pink;
                    else if (levelSheet == 1 && winFpSpread.TabStrip[sheetIdx].BackColor == System.Drawing.Color.White)
                        winFpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.Yellow;
                    else if (levelSheet != 1 && levelSheet != 2)
                        winFpSpread.TabStrip[sheetIdx].BackColor = System.Drawing.Color.White;
                }

                //Tra ve ket qua validate.
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink ||
                    winFpSpread.TabStrip[1].BackColor == System.Drawing.Color.Pink)
                    return false;
                else
                    return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Rechecks sheet 0: each check first clears its cells' old marks, then marks failures pink
        /// with a message read from the E column and raises levelValid to 2. The final level
        /// colours tab 0.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                //Thiet lap gia tri mac dinh
                FarPoint.Win.Spread.SheetView sheetToKhai = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfoToKhai = ToKhaiInfo.SheetInfos[0];
                int levelValid = 0;

                // Message texts are read from the sheet before any check, one per kind of error.
                string strMsg1 = HTKKFile.GetMessage(sheetToKhai, CellId_E19);
                string strMsg2 = HTKKFile.GetMessage(sheetToKhai, CellId_E25);
                string strMsg4 = HTKKFile.GetMessage(sheetToKhai, CellId_E32);
                string strMsg5 = HTKKFile.GetMessage(sheetToKhai, CellId_E33);
                string strMsg6 = HTKKFile.GetMessage(sheetToKhai, CellId_E13);
                string strMsg7 = HTKKFile.GetMessage(sheetToKhai, CellId_E30);
                string strMsg8 = HTKKFile.GetMessage(sheetToKhai, CellId_E31);
                string strMsg9 = HTKKFile.GetMessage(sheetToKhai, CellId_E35);

                #region BO SUNG ROOT SOURCE

                // Null cell values count as unticked.
                bool isDoanhNghiep = Convert.ToBoolean(sheetToKhai.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                bool isDLyThue = Convert.ToBoolean(sheetToKhai.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);

                #region Check Chi tieu 16: Thong tin nguoi lap va ky ten tren to khai
                //Thay doi Chi Tieu Nguoi Lap:
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    // With an agent tax code exactly one signer box must be ticked: both ticked
                    // shows the E_25 message, neither shows the E_19 message, and exactly one
                    // clears the marks.
                    if (isDoanhNghiep && isDLyThue)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetToKhai, CellId_ct16_daily[1], CellId_ct16_daily[0], strMsg2, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetToKhai, CellId_ct16_donvi[1], CellId_ct16_donvi[0], strMsg2, 0);
                        levelValid = 2;
                    }
                    else if (!isDoanhNghiep && !isDLyThue)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetToKhai, CellId_ct16_daily[1], CellId_ct16_daily[0], strMsg1, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetToKhai, CellId_ct16_donvi[1], CellId_ct16_donvi[0], strMsg1, 0);
                        levelValid = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetToKhai, CellId_ct16_daily[1], CellId_ct16_daily[0]);
                        HTKKFile.RemoveValidate(sheetToKhai, CellId_ct16_donvi[1], CellId_ct16_donvi[0]);
                    }
                }
                else
                {
                    // Without an agent tax code no rule applies, so earlier marks on both cells
                    // are removed.
                    HTKKFile.RemoveValidate(sheetToKhai, CellId_ct16_daily[1], CellId_ct16_daily[0]);
                    HTKKFile.RemoveValidate(sheetToKhai, CellId_ct16_donvi[1], CellId_ct16_donvi[0]);
                }
                #endregion

                #region Thue phat sinh

                //VP
                int[] arrThueVpId = GeneralFunctions.ArrayCellId("AV_71");
                //CT
                int[] arrThueCtId = GeneralFunctions.ArrayCellId("AV_72");
                double thuephatsinhVp = ConvertHelpers.ConvertToDouble(sheetToKhai.Cells[arrThueVpId[1], arrThueVpId[0]].Value);
                double thuephatsinhCt = ConvertHelpers.ConvertToDouble(sheetToKhai.Cells[arrThueCtId[1], arrThueCtId[0]].Value);
                // Old marks are cleared before the checks so a corrected value loses its pink.
                HTKKFile.RemoveValidate(sheetToKhai, arrThueVpId[1], arrThueVpId[0]);
                HTKKFile.RemoveValidate(sheetToKhai, arrThueCtId[1], arrThueCtId[0]);
                // A nonzero AV_71 or AV_72 needs SheetInfos[1]. E.g. AV_71 = 0, AV_72 = 500 and
                // SheetInfos[1] null marks only AV_72, with the E_31 message.
                if (thuephatsinhVp != 0)
                {
                    if (ToKhaiInfo.SheetInfos[1] == null)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetToKhai, arrThueVpId[1], arrThueVpId[0], strMsg7, 0);
                        levelValid = 2;
                    }
                }
                if (thuephatsinhCt != 0)
                {
                    if (ToKhaiInfo.SheetInfos[1] == null)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetToKhai, arrThueCtId[1], arrThueCtId[0], strMsg8, 0);
                        levelValid = 2;
                    }
                }
                // Both amounts zero while SheetInfos[1] exists marks both cells with the E_35
                // message.
                if (thuephatsinhVp == 0 && thuephatsinhCt == 0)
                {
                    if (ToKhaiInfo.SheetInfos[1] != null)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetToKhai, arrThueVpId[1], arrThueVpId[0], strMsg9, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetToKhai, arrThueCtId[1], arrThueCtId[0], strMsg9, 0);
                        levelValid = 2;
                    }
                }

                #endregion

                #region Ngay Lap To Khai
                int[] ngaytkId = GeneralFunctions.ArrayCellId("Y_47");
                string value = sheetToKhai.Cells[ngaytkId[1], ngaytkId[0]].Text;
                HTKKFile.RemoveValidate(sheetToKhai, ngaytkId[1], ngaytkId[0]);
                // An empty Y_47 is skipped; any other text must pass ValidateBase.CheckMaSoThue or
                // is marked with the E_13 message.
                if (!string.IsNullOrEmpty(value))
                {
                    if (!ValidateBase.CheckMaSoThue(value))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetToKhai, ngaytkId[1], ngaytkId[0], strMsg6, 0);
                        levelValid = 2;
                    }
                }
                #endregion

                #region Thue tinh thue, thanh toan
                // Read once and used for both rows; any code other than VND, empty text included,
                // takes the non-VND branch.
                string maLoaiTien = sheetToKhai.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                int[] rows = { 73, 75 };
                for (int i = 0; i < rows.Length; i++)
                {
                    int[] arrTinhThueId = GeneralFunctions.ArrayCellId("AV_" + rows[i]);
                    int[] arrBGJuneId = GeneralFunctions.ArrayCellId("BG_" + rows[i]);
                    // For VND the reference amount comes from column BH instead of BG. This
                    // matches the formula chosen in CellChange_0.
                    if (maLoaiTien == "VND")
                        arrBGJuneId = GeneralFunctions.ArrayCellId("BH_" + rows[i]);

                    double glJune = ConvertHelpers.ConvertToDouble(sheetToKhai.Cells[arrBGJuneId[1], arrBGJuneId[0]].Value);
                    double tinhThue = ConvertHelpers.ConvertToDouble(sheetToKhai.Cells[arrTinhThueId[1], arrTinhThueId[0]].Value);
                    double temp = 0;

                    // Only the background mark is cleared here, via RemoveValidateBackGround
                    // rather than RemoveValidate.
                    HTKKFile.RemoveValidateBackGround(sheetToKhai, arrTinhThueId[1], arrTinhThueId[0]);

                    if (maLoaiTien != "VND")
                    {
                        // Tolerance is 0.1% of the reference, capped at 5 for other currencies and
                        // at 100000 for VND. E.g. reference 2000 gives 2, reference 10000 gives
                        // 10, capped to 5; in VND, 500000000 gives 500000, capped to 100000.
                        temp = (Math.Abs(glJune) * 0.001 < 5) ? Math.Abs(glJune) * 0.001 : 5;
                    }
                    else
                    {
                        temp = (Math.Abs(glJune) * 0.001 < 100000) ? Math.Abs(glJune) * 0.001 : 100000;
                    }

                    // Compared by absolute value, so sign is ignored. E.g. reference 2000 with
                    // tolerance 2 accepts 1998 to 2002 and also -2000; 2003 is marked, with the
                    // E_32 message for other currencies or E_33 for VND.
                    if (Math.Abs(tinhThue) > Math.Abs(glJune) + temp || Math.Abs(tinhThue) < Math.Abs(glJune) - temp)
                    {
                        if (maLoaiTien != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetToKhai, arrTinhThueId[1], arrTinhThueId[0], strMsg4, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetToKhai, arrTinhThueId[1], arrTinhThueId[0], strMsg5, 0);
                        }
                        levelValid = 2;
                    }
                }
                #endregion
                #endregion BO SUNG ...SOURCE

                // Every failing check above sets levelValid to 2, so tab 0 ends pink on any error
                // and white when all checks pass.
                winFpSpread.TabStrip[0].BackColor = (levelValid == 2) ? Color.Pink : ((levelValid == 1) ? Color.Yellow : Color.White);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
