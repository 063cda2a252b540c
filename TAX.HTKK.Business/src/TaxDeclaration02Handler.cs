/*
 * Drives sheet 0 of a spreadsheet declaration form: AutoBindData_0 fills starting values,
 * CellChange_0 and ButtonClick_0 react to edits and clicks, and Validate_0 with isValidDuLieuTK
 * marks errors and decides whether the form passes. Each method turns text cell ids into int pairs
 * and uses element [1] as the row and element [0] as the column. The currency code read as text
 * from BN_78 steers two things. It picks the formulas CellChange_0 writes into column BC, and it
 * sets the tolerance Validate_0 uses when it compares those BC cells with column BN or BO. Tab
 * colours carry the result: Validate_0 paints tab 0, then isValidDuLieuTK applies outside warning
 * levels and fails when tab 0 or tab 1 is pink.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Drawing;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state besides its fixed cell ids, which are never reassigned. Every method works on
    /// winFpSpread.Sheets[0] and ToKhaiInfo.SheetInfos[0], whichever sheet is active.
    /// </summary>
    public class TaxDeclaration02Handler
    {

        /// <summary>
        /// Text ids of the two tax-account checkboxes set by AutoBindData_0, and of the two filer
        /// checkboxes ct16_donvi and ct16_daily that ButtonClick_0 and Validate_0 keep apart.
        /// </summary>
        private string cellId_ct01Val = "O_30";
        private string cellId_ct03Val = "Q_30";
        private string cellId_ct16_donvi = "S_69";
        private string cellId_ct16_daily = "AC_69";


        /// <summary>
        /// Each getter parses its id again on every access, so editing one of the string fields
        /// above moves every read and write that uses it.
        /// </summary>
        private int[] CellId_ct01Val { get { return GeneralFunctions.ArrayCellId(this.cellId_ct01Val); } }
        private int[] CellId_ct03Val { get { return GeneralFunctions.ArrayCellId(this.cellId_ct03Val); } }
        private int[] CellId_ct16_donvi { get { return GeneralFunctions.ArrayCellId(this.cellId_ct16_donvi); } }
        private int[] CellId_ct16_daily { get { return GeneralFunctions.ArrayCellId(this.cellId_ct16_daily); } }

        /// <summary>
        /// A change to P_78 is treated by CellChange_0 as a currency switch, while the code itself
        /// is read as text from BN_78. Only the exact text "VND" selects the BO columns and the
        /// larger tolerance.
        /// </summary>
        private int[] CellId_LoaiTien { get { return GeneralFunctions.ArrayCellId("P_78"); } }
        private int[] CellId_MaLoaiTien { get { return GeneralFunctions.ArrayCellId("BN_78"); } }

        /// <summary>
        /// Receives the text that AutoBindData_0 picks from TieuMucHachToanVal.
        /// </summary>
        private int[] CellId_X31 { get { return GeneralFunctions.ArrayCellId("X_31"); } }

        /// <summary>
        /// Unlike the getters, these two ids are parsed once, when the handler is created.
        /// </summary>
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_30");
        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("I_30");

        /// <summary>
        /// Result cells in column BC. Each gets a formula pointing at the same numbered row in
        /// column BN, or in BO for VND, and Validate_0 checks these same eight rows.
        /// </summary>
        private int[] CellId_ct32 { get { return GeneralFunctions.ArrayCellId("BC_124"); } }
        private int[] CellId_ct33 { get { return GeneralFunctions.ArrayCellId("BC_125"); } }
        private int[] CellId_ct34 { get { return GeneralFunctions.ArrayCellId("BC_126"); } }
        private int[] CellId_ct35 { get { return GeneralFunctions.ArrayCellId("BC_127"); } }
        private int[] CellId_ct36 { get { return GeneralFunctions.ArrayCellId("BC_128"); } }
        private int[] CellId_ct37 { get { return GeneralFunctions.ArrayCellId("BC_129"); } }
        private int[] CellId_ct41a { get { return GeneralFunctions.ArrayCellId("BC_134"); } }
        private int[] CellId_ct43 { get { return GeneralFunctions.ArrayCellId("BC_136"); } }

        /// <summary>
        /// Cells holding message texts. Validate_0 reads E_19, E_25, E_32 and E_33 through
        /// HTKKFile.GetMessage.
        /// </summary>
        private int[] CellId_E13 { get { return GeneralFunctions.ArrayCellId("E_13"); } }
        private int[] CellId_E19 { get { return GeneralFunctions.ArrayCellId("E_19"); } }
        private int[] CellId_E25 { get { return GeneralFunctions.ArrayCellId("E_25"); } }
        private int[] CellId_E26 { get { return GeneralFunctions.ArrayCellId("E_26"); } }
        private int[] CellId_E27 { get { return GeneralFunctions.ArrayCellId("E_27"); } }
        private int[] CellId_E28 { get { return GeneralFunctions.ArrayCellId("E_28"); } }
        private int[] CellId_E32 { get { return GeneralFunctions.ArrayCellId("E_32"); } }
        private int[] CellId_E33 { get { return GeneralFunctions.ArrayCellId("E_33"); } }


        /// <summary>
        /// Thirteen ids, BC_124 to BC_136, joined by "###" and passed to changFormatCell with the
        /// currency code. The list also covers BC_130 to BC_133 and BC_135, which get no formula in
        /// CellChange_0.
        /// </summary>
        private string cellFormat = "BC_124###BC_125###BC_126###BC_127###BC_128###BC_129###BC_130###BC_131###BC_132###BC_133###BC_134###BC_135###BC_136";

		#region Bind Data
		/// <summary>
		/// Bind Data
		/// </summary>
		/// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
		public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Sets the starting state of sheet 0 in a fixed order: tax-account option, filer
            // checkboxes, settlement name and code, currency format, the lock on P_78, and finally
            // SaveAllCellTypeOfSheet, which runs after all the writes above.
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Only "1" and "3" are handled; any other value leaves both checkboxes and X_31 as
                // they were. Example: "3" unticks O_30, ticks Q_30 and writes "3956" into X_31.
                switch (PeriodInfo.TieuMucHachToanVal)
                {
                    case "1":
                        sheet.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = true;
                        sheet.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                        sheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3756";
                        break;
                    case "3":
                        sheet.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                        sheet.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = true;
                        sheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3956";
                        break;
                }

                // With no agent tax code, both filer checkboxes are passed to
                // ChangeValueCell with the same arguments. Validate_0 skips the exclusivity
                // check in this case, because it only runs when mstDLyThue is set.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);
                }
                else
                {
                    // When IsReadDataFile is set, the agent checkbox keeps its value; otherwise
                    // ct16_daily is ticked and ct16_donvi is left untouched.
                    if (!sheetInfo.IsReadDataFile)
                        sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }

			    // Quyet toan thue khi báo cáo TT80
			    if (!String.IsNullOrEmpty(PeriodInfo.MaQuyetToan)){
                    // Name and code are written only when MaQuyetToan is non-empty, so an empty
                    // code leaves H_30 and I_30 unchanged even if TenQuyetToan has text.
                    sheet.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    sheet.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
			    }
                // The code is read from the sheet as it stands, so the BC cells take the format
                // for whatever currency the sheet already holds.
                string loaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(sheet, cellFormat, loaiTien);
                // For LoaiToKhai "B" the currency cell P_78 is marked locked; for other types its
                // Locked flag is left as it was.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], sheetInfo, 0);
            }
            catch (Exception ex)
            {
                // Logs under the method's own name, then rethrows so the caller still sees the
                // failure.
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
		#endregion


        #region CellChange
		/// <summary>
		/// Cell Change
		/// </summary>
		/// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
		/// <param name="iRow"></param>
		/// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Rewrites BC formulas after an edit. A change to the currency cell resets all eight
            // formulas. An edit in column BC within a listed row range resets only the formulas
            // tied to that range. Each formula starts as the BN reference and switches to BO only
            // when BN_78 reads "VND".
            try
            {
                int activeSheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (activeSheetIndex == 0)
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    // These defaults point at column BN and are rebuilt on every call. Any branch
                    // below that does not see "VND" therefore writes the BN form back, even over a
                    // BO formula.
                    string ct32Val = "BN124";
                    string ct33Val = "BN125";
                    string ct34Val = "BN126";
                    string ct35Val = "BN127";
                    string ct36Val = "BN128";
                    string ct37Val = "BN129";
                    string ct41aVal = "BN134";
                    string ct43Val = "BN136";
                    // iRow and iCol are 1-based here, so the 0-based cell id is shifted by one
                    // before comparing. ButtonClick_0 compares 0-based indices directly.
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        string loaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        // Formatting is redone here as well as in AutoBindData_0, so the BC cells
                        // follow a new currency right away.
                        GeneralFunctions.changFormatCell(sheet, cellFormat, loaiTien);
                        if (loaiTien == "VND")
                        {
                            ct32Val = "BO124";
                            ct33Val = "BO125";
                            ct34Val = "BO126";
                            ct35Val = "BO127";
                            ct36Val = "BO128";
                            ct37Val = "BO129";
                            ct41aVal = "BO134";
                            ct43Val = "BO136";
                        }
                        sheet.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = ct32Val;
                        sheet.Cells[CellId_ct33[1], CellId_ct33[0]].Formula = ct33Val;
                        sheet.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = ct34Val;
                        sheet.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = ct35Val;
                        sheet.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = ct36Val;
                        sheet.Cells[CellId_ct37[1], CellId_ct37[0]].Formula = ct37Val;
                        sheet.Cells[CellId_ct41a[1], CellId_ct41a[0]].Formula = ct41aVal;
                        sheet.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = ct43Val;
                    }

                    // All result cells sit in column BC, so the column test is the same in every
                    // block and only the rows differ. Several blocks can fire for one edit.
                    // Example: a BC edit at 1-based row 114 rewrites BC_125 here, then BC_124,
                    // BC_134 and BC_136 below. Row 113 fires every block except the one for
                    // BC_129.
                    if (((iRow == 113) || (iRow == 114) || (iRow == 120)) && CellId_ct33[0] + 1 == iCol)
                    {
                        string loaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (loaiTien == "VND")
                        {
                            ct33Val = "BO125";
                        }
                        sheet.Cells[CellId_ct33[1], CellId_ct33[0]].Formula = ct33Val;
                    }
                    if (((iRow == 113) || (iRow == 116) || (iRow == 121)) && CellId_ct34[0] + 1 == iCol)
                    {
                        string loaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (loaiTien == "VND")
                        {
                            ct34Val = "BO126";
                        }
                        sheet.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = ct34Val;
                    }
                    if (((iRow == 113) || (iRow == 117) || (iRow == 122)) && CellId_ct35[0] + 1 == iCol)
                    {
                        string loaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (loaiTien == "VND")
                        {
                            ct35Val = "BO127";
                        }
                        sheet.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = ct35Val;
                    }
                    if (((iRow == 113) || (iRow == 118) || (iRow == 123)) && CellId_ct36[0] + 1 == iCol)
                    {
                        string loaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (loaiTien == "VND")
                        {
                            ct36Val = "BO128";
                        }
                        sheet.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = ct36Val;
                    }
                    // && binds tighter than ||, so the row test reads (125 to 128) or (113 to
                    // 123), and either way the edit must also be in column BC.
                    if (((iRow >= 125) && (iRow <= 128) || (iRow >= 113) && (iRow <= 123)) && CellId_ct32[0] + 1 == iCol)
                    {
                        string loaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (loaiTien == "VND")
                        {
                            ct32Val = "BO124";
                        }
                        sheet.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = ct32Val;
                    }
                    // Only rows 130 to 133 feed the BC_129 formula.
                    if (((iRow >= 130) && (iRow <= 133)) && CellId_ct37[0] + 1 == iCol)
                    {
                        string loaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (loaiTien == "VND")
                        {
                            ct37Val = "BO129";
                        }
                        sheet.Cells[CellId_ct37[1], CellId_ct37[0]].Formula = ct37Val;
                    }
                    // BC_134 reacts to the whole range 113 to 133, and BC_136 below adds row 135.
                    if (((iRow >= 113) && (iRow <= 133)) && CellId_ct41a[0] + 1 == iCol)
                    {
                        string loaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (loaiTien == "VND")
                        {
                            ct41aVal = "BO134";
                        }
                        sheet.Cells[CellId_ct41a[1], CellId_ct41a[0]].Formula = ct41aVal;
                    }
                    if (((iRow >= 113) && (iRow <= 133) || iRow == 135) && CellId_ct43[0] + 1 == iCol)
                    {
                        string loaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (loaiTien == "VND")
                        {
                            ct43Val = "BO136";
                        }
                        sheet.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = ct43Val;
                    }
                }
                // Runs even when another sheet is active, always on sheet 0 and SheetInfos[0].
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], sheetInfo, 0);
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
		#endregion


        #region ButtonClick
		/// <summary>
		/// Button Click
		/// </summary>
		/// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
		/// <param name="idxRow"></param>
		/// <param name="idxCol"></param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // idxRow and idxCol are compared with the 0-based ids without any shift. Clicks on any
            // other cell do nothing. Unlike CellChange_0, no SaveAllCellTypeOfSheet follows.
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sheet = winFpSpread.Sheets[0];
                    // The two filer checkboxes are kept exclusive only when one of them is ticked.
                    // Unticking a box never ticks the other, so both can end up false, and
                    // Validate_0 reports that case with E_19.
                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        // Convert.ToBoolean returns false for a null value, so a checkbox that has
                        // never been set counts as unticked.
                        bool iVal = Convert.ToBoolean(sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        if (iVal) sheet.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                    }
                    else if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        bool iVal = Convert.ToBoolean(sheet.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (iVal) sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
                    }
                }
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
		#endregion


        #region Validate dữ liệu toàn tờ khai
		/// <summary>
		/// Valid dữ liệu toàn tờ khai
		/// </summary>
		/// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
		/// <param name="levelWarning"></param>
		/// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
			// Returns true when neither tab 0 nor tab 1 ends pink. Tab 1 is read whether or not
			// levelWarning mentions it.
			try
			{
                // Validate_0 runs first so that tab 0 already has its fresh colour when the
                // warning levels below are compared against it.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
				// Keys are tab indices and values are warning levels, applied in the dictionary's
				// order. Because this loop runs after Validate_0, an entry for key 0 can change
				// tab 0's result: level 0 turns it white even after Validate_0 made it pink, while
				// level 1 leaves pink in place.
				foreach (KeyValuePair<int, int> keyValuePair in levelWarning)
				{
					int index = keyValuePair.Key;
					int levelCode = keyValuePair.Value;
					// Level 2 always makes the tab pink. Level 1 turns a tab yellow only if it is
					// currently white; a tab that is already pink or yellow keeps its colour. Any
					// other level resets the tab to white.
					if (levelCode == 2 && winFpSpread.TabStrip[index].BackColor != Color.Pink)
						winFpSpread.TabStrip[index].BackColor = Color.Pink;
					else if (levelCode == 1 && winFpSpread.TabStrip[index].BackColor == Color.White)
						winFpSpread.TabStrip[index].BackColor = Color.Yellow;
					else if (levelCode != 1 && levelCode != 2)
						winFpSpread.TabStrip[index].BackColor = Color.White;
				}
                // Example: Validate_0 leaves tab 0 white and levelWarning holds {1: 2}, so tab 1
                // turns pink and the method returns false. With {1: 1}, a white tab 1 turns yellow
                // and the method returns true. A tab 1 left pink by an earlier call stays pink
                // under level 1 and still fails.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
					return false;
				else
					return true;
			}
			catch (Exception ex)
			{
				TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
        }
		#endregion


        #region Validate Ton Tai Cac Muc Bang Ke
        /// <summary>
        /// Validate
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Recomputes the errors on sheet 0 and sets tab 0's colour from the worst level found.
            // Two checks run. The filer checkboxes are checked only when an agent tax code is
            // present. Then eight BC result cells are compared, within a tolerance, against their
            // reference cells.
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // Starts at 0 and is set to 2 by any failed check; nothing lowers it within a
                // call.
                int levelError = 0;
                // Message texts come from cells on the sheet itself and are attached to the cells
                // marked pink.
                string E_19 = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheet, CellId_E19);
                string E_25 = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheet, CellId_E25);
                string E_32 = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheet, CellId_E32);
                string E_33 = TAX.HTKK.Utilities.Core.HTKKFile.GetMessage(sheet, CellId_E33);



                #region Sheet 1
                bool donvibity = Convert.ToBoolean(sheet.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                bool daily = Convert.ToBoolean(sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    // Both ticked gives message E_25 and both unticked gives E_19. Exactly one
                    // ticked clears the marks on both boxes.
                    if (daily == true && donvibity == true)
                    {
                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0], E_25, 0);
                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], E_25, 0);
                        levelError = 2;
                    }
                    else if (daily == false && donvibity == false)
                    {
                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0], E_19, 0);
                        TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], E_19, 0);
                        levelError = 2;
                    }
                    else
                    {
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                        TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                    }
                }
                else
                {
                    // With no agent code, both marks are removed whatever the boxes hold, so an
                    // error from an earlier run does not linger.
                    TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                    TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidate(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                }

                string loaiTien = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;

                // These are the same eight rows whose formulas CellChange_0 maintains. Each BC
                // cell is compared with column BN in that row, or with BO when the code is "VND".
                int[] cells = new int[] { 124, 125, 126, 127, 128, 129, 134, 136 };

                for (int i = 0; i < cells.Length; i++)
                {

                    // Ids use the underscore form, while the formulas in CellChange_0 use plain
                    // references such as BN124.
                    int[] CellId_Y = GeneralFunctions.ArrayCellId("BC_" + cells[i]);
                    int[] CellId_X = GeneralFunctions.ArrayCellId("BN_" + cells[i]);

                    if (loaiTien == "VND")
                    {
                        CellId_X = GeneralFunctions.ArrayCellId("BO_" + cells[i]);
                    }
                    // irVal is the reference value and icVal the value shown in the BC cell.
                    double irVal = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToDouble(sheet.Cells[CellId_X[1], CellId_X[0]].Value);
                    double icVal = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToDouble(sheet.Cells[CellId_Y[1], CellId_Y[0]].Value);

                    double ct41Min = 0;
                    // The old mark is cleared before the check, so a cell that now passes loses
                    // its pink background.
                    TAX.HTKK.Utilities.Core.HTKKFile.RemoveValidateBackGround(sheet, CellId_Y[1], CellId_Y[0]);

                    // The tolerance is 0.1 percent of the reference, capped at 5 for other
                    // currencies and at 100000 for VND. Example: a reference of 2000 gives 2;
                    // 10000 gives 10, capped to 5; a VND reference of 500000000 gives 500000,
                    // capped to 100000.
                    if (loaiTien != "VND")
                    {
                        ct41Min = Math.Abs(irVal) * 0.001 < 5 ? Math.Abs(irVal) * 0.001 : 5;
                    }
                    else
                    {
                        ct41Min = Math.Abs(irVal) * 0.001 < 100000 ? Math.Abs(irVal) * 0.001 : 100000;
                    }

                    // Absolute values are compared, so a difference in sign alone never fails.
                    // Example: with reference 2000 and tolerance 2, BC values 2001.5, 2002 and
                    // -2000 pass, while 2003 and 1997 fail because the bounds are strict.
                    if ((Math.Abs(icVal) > Math.Abs(irVal) + ct41Min) || (Math.Abs(icVal) < Math.Abs(irVal) - ct41Min))
                    {
                        if (loaiTien != "VND")
                        {
                            TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet, CellId_Y[1], CellId_Y[0], E_32, 0);
                        }
                        else {
                            TAX.HTKK.Utilities.Core.HTKKFile.SetNodeBackGroundPink(sheet, CellId_Y[1], CellId_Y[0], E_33, 0);
                        }
                        levelError = 2;
                    }
                    
                }


                // Tab 0 is repainted on every run, so its colour reflects only this run's checks
                // until isValidDuLieuTK applies its levels.
                if (levelError == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelError == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

    }
}
