/*
 * Sets up, updates and validates tab 0 of a FarPoint Spread form. AutoBindData_0 fills tab 0's
 * starting values from the period and shared-info objects. CellChange_0 rewrites the formulas of
 * the column BC result cells when the currency, the project type or inputs in column BC change,
 * and ButtonClick_0 keeps the two ct16 boxes from both being ticked. isValidDuLieuTK runs
 * Validate_0, which marks BC cells whose values stray from their BN or BO counterpart beyond a
 * tolerance, and then merges caller-supplied warning levels into the tab colours. Cell positions
 * come from GeneralFunctions.ArrayCellId, and each method logs and then rethrows any exception.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Drawing;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;

using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class Form01Tt80Binder
    {
        /// <summary>
        /// Cell ids are held as column_row strings. The properties below convert them again on
        /// every access, and callers pass index [1] as the row and index [0] as the column to
        /// SheetView.Cells.
        /// </summary>
        string cellId_ct01Val = "O_30";
        string cellId_ct03Val = "Q_30";
        private int[] CellId_ct01Val { get { return GeneralFunctions.ArrayCellId(cellId_ct01Val); } }
        private int[] CellId_ct03Val { get { return GeneralFunctions.ArrayCellId(cellId_ct03Val); } }

        /// <summary>
        /// These are two check boxes for ct16. ButtonClick_0 keeps at most one of them ticked, and
        /// Validate_0 flags the both-ticked and none-ticked cases when TTinChung.mstDLyThue is set.
        /// </summary>
        string cellId_ct16_donvi = "S_68";
        string cellId_ct16_daily = "AC_68";
        private int[] CellId_ct16_donvi { get { return GeneralFunctions.ArrayCellId(cellId_ct16_donvi); } }
        private int[] CellId_ct16_daily { get { return GeneralFunctions.ArrayCellId(cellId_ct16_daily); } }

        private int[] CellId_X31 { get { return GeneralFunctions.ArrayCellId("X_31"); } }

        /// <summary>
        /// CellChange_0 watches P_78 for edits, and BN_78 supplies the text that every method here
        /// compares against "VND".
        /// </summary>
        private int[] CellId_LoaiTien { get { return GeneralFunctions.ArrayCellId("P_78"); } }
        private int[] CellId_MaLoaiTien { get { return GeneralFunctions.ArrayCellId("BN_78"); } }

        /// <summary>
        /// An edit at P_108 makes CellChange_0 rewrite the ct30a to ct30c formulas.
        /// </summary>
        private int[] CellId_LoaiDuAn { get { return GeneralFunctions.ArrayCellId("P_108"); } }
        private int[] CellId_MaLoaiLoaiDuAn { get { return GeneralFunctions.ArrayCellId("BN_108"); } }

        /// <summary>
        /// All seven result cells sit in column BC, so the column tests in CellChange_0 match the
        /// same column for each of them, and a single edit can trigger several formula resets.
        /// </summary>
        private int[] CellId_ct26 { get { return GeneralFunctions.ArrayCellId("BC_116"); } }
        private int[] CellId_ct27 { get { return GeneralFunctions.ArrayCellId("BC_119"); } }
        private int[] CellId_ct28 { get { return GeneralFunctions.ArrayCellId("BC_122"); } }
        private int[] CellId_ct29 { get { return GeneralFunctions.ArrayCellId("BC_123"); } }
        private int[] CellId_ct30a { get { return GeneralFunctions.ArrayCellId("BC_125"); } }
        private int[] CellId_ct30b { get { return GeneralFunctions.ArrayCellId("BC_126"); } }
        private int[] CellId_ct30c { get { return GeneralFunctions.ArrayCellId("BC_127"); } }
        /// <summary>
        /// The cell list is separated by "###" and is reformatted by currency in both
        /// AutoBindData_0 and CellChange_0.
        /// </summary>
        string cellFormat = "BC_124###BC_125###BC_126###BC_127";
        private int[] CellId_E13 { get { return GeneralFunctions.ArrayCellId("E_13"); } }
        private int[] CellId_E19 { get { return GeneralFunctions.ArrayCellId("E_19"); } }

        /// <summary>
        /// Validate_0 passes E19, E25, E26 and E29 to HTKKFile.GetMessage to get the texts attached
        /// to pink cells.
        /// </summary>
        private int[] CellId_E25 { get { return GeneralFunctions.ArrayCellId("E_25"); } }
        private int[] CellId_E26 { get { return GeneralFunctions.ArrayCellId("E_26"); } }
        private int[] CellId_E27 { get { return GeneralFunctions.ArrayCellId("E_27"); } }
        private int[] CellId_E28 { get { return GeneralFunctions.ArrayCellId("E_28"); } }
        private int[] CellId_E29 { get { return GeneralFunctions.ArrayCellId("E_29"); } }

        /// <summary>
        /// Prepares tab 0 in four steps. It ticks one of the ct01/ct03 boxes and sets X31 from
        /// PeriodInfo.TieuMucHachToanVal, then sets the ct16 boxes from the agent tax code. It then
        /// formats the amount cells for the currency, and finally locks the currency cell for
        /// declaration type "B".
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView vsTKhai = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo ToKhai1Info = ToKhaiInfo.SheetInfos[0];

                // Only "1" and "3" are handled. Any other value, null included, leaves both boxes
                // and X31 as they are.
                switch (PeriodInfo.TieuMucHachToanVal)
                {
                    case "1":
                        vsTKhai.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = true;
                        vsTKhai.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                        vsTKhai.Cells[CellId_X31[1], CellId_X31[0]].Text = "3756";
                        break;
                    case "3":
                        vsTKhai.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                        vsTKhai.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = true;
                        vsTKhai.Cells[CellId_X31[1], CellId_X31[0]].Text = "3956";
                        break;
                }

                // Without an agent tax code, both boxes are cleared through
                // ChangeValueCell.
                if (System.String.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(vsTKhai, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(vsTKhai, CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);
                }
                else
                {
                    // When IsReadDataFile is true, the box keeps whatever value the sheet already
                    // holds; otherwise the daily box is ticked. The donvi box is not touched in
                    // this branch.
                    if (!ToKhai1Info.IsReadDataFile)
                        vsTKhai.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }

                //lAm tron so tien, dua tren mal loai tien
                string maLoaiTien = vsTKhai.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text; 
                // The currency code is read before formatting, so BC_124 to BC_127 are rounded for
                // that code. CellChange_0 repeats this step when the currency cell is edited.
                GeneralFunctions.changFormatCell(vsTKhai, cellFormat, maLoaiTien);

                // Only type "B" locks the currency cell. For any other type its Locked state is
                // left as it was rather than reset to false.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    vsTKhai.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }
                // This runs after every change above, so it saves the cell types of sheet 0 in
                // their final state for this binding.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);

            }
            catch (Exception ex)
            {
                // The exception is logged under the method name and then rethrown, so the caller
                // still sees the failure. Every method here ends with the same pattern.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Function CellChange_0
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // iRow and iCol are compared as one more than the zero-based ids from ArrayCellId, so
            // this handler expects one-based positions. ButtonClick_0, by contrast, compares its
            // indexes directly.
            try
            {
                int index = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo toKhai1Info = ToKhaiInfo.SheetInfos[0];

                // An edit on any other active tab skips all formula work, but
                // SaveAllCellTypeOfSheet below still runs for sheet 0.
                if (index == 0)
                {
                    SheetView vsTKhai = winFpSpread.Sheets[0];
                    // The default formulas point at column BN. ct30a to ct30c switch to column BO
                    // when the currency is "VND", while bn116 to bn123 never switch.
                    string bn116 = "BN116";
                    string bn119 = "BN119";
                    string bn122 = "BN122";
                    string bn123 = "BN123";
                    string ct30a = "BN125";
                    string ct30b = "BN126";
                    string ct30c = "BN127";

                    //TH1: ThayDoiLoaiTien---------------------------------
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        string maLoaiTien = vsTKhai.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(vsTKhai, cellFormat, maLoaiTien);
                            // Example: with code "VND", BC_125 to BC_127 get the formulas BO125,
                            // BO126 and BO127. With any other code they keep BN125, BN126 and
                            // BN127.
                            if (maLoaiTien == "VND")
                            {
                                ct30a = "BO125";
                                ct30b = "BO126";
                                ct30c = "BO127";
                            }

                        //set lai cong thuc
                            vsTKhai.Cells[CellId_ct30a[1], CellId_ct30a[0]].Formula = ct30a;
                            vsTKhai.Cells[CellId_ct30b[1], CellId_ct30b[0]].Formula = ct30b;
                            vsTKhai.Cells[CellId_ct30c[1], CellId_ct30c[0]].Formula = ct30c;

                    }

                    //TH2: ThayDoiLoaiDuAn---------------------------------
                    if (CellId_LoaiDuAn[1] + 1 == iRow && CellId_LoaiDuAn[0] + 1 == iCol)
                    {
                        ct30a = "BN125";
                        ct30b = "BN126";
                        ct30c = "BN127";
                        // The currency code is read again, so the formulas follow the current
                        // currency even though only the project type changed.
                        string maLoaiTien = vsTKhai.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            ct30a = "BO125";
                            ct30b = "BO126";
                            ct30c = "BO127";
                        }

                        vsTKhai.Cells[CellId_ct30a[1], CellId_ct30a[0]].Formula = ct30a;
                        vsTKhai.Cells[CellId_ct30b[1], CellId_ct30b[0]].Formula = ct30b;
                        vsTKhai.Cells[CellId_ct30c[1], CellId_ct30c[0]].Formula = ct30c;
                    }

                    //TH3: ThayDoiGiaTriCotHanMucMPNSKT-----------------
                    if (iRow >= 112 && iRow <= 114 && CellId_ct26[0] + 1 == iCol)
                    {
                        // Any edit in column BC with iRow from 112 to 114 passes this test and the
                        // six after it, so all seven BC formulas are rewritten. Example: an edit
                        // at iRow 113 in column BC resets ct26 to BN116 and ct30a to BN125, or to
                        // BO125 for VND.
                        vsTKhai.Cells[CellId_ct26[1], CellId_ct26[0]].Formula = bn116;
                    }
                    
                    if (iRow >= 112 && iRow <= 114 && CellId_ct27[0] + 1 == iCol)
                    {
                        vsTKhai.Cells[CellId_ct27[1], CellId_ct27[0]].Formula = bn119;
                    }

                    if (iRow >= 112 && iRow <= 114 && CellId_ct28[0] + 1 == iCol)
                    {
                        vsTKhai.Cells[CellId_ct28[1], CellId_ct28[0]].Formula = bn122;
                    }
                    
                    if (iRow >= 112 && iRow <= 114 && CellId_ct29[0] + 1 == iCol)
                    {
                        vsTKhai.Cells[CellId_ct29[1], CellId_ct29[0]].Formula = bn123;
                    }

                    // Apart from rows 112 to 114, an edit at iRow 116 in column BC restores only
                    // ct30a. iRow 119 restores only ct30b, and iRow 122 or 123 only ct30c, because
                    // ct26 to ct29 accept rows 112 to 114 alone.
                    if (((iRow >= 112 && iRow <= 114) || iRow == 116) && CellId_ct30a[0] + 1 == iCol)
                    {
                        string maLoaiTien = vsTKhai.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            ct30a = "BO125";
                        }
                        vsTKhai.Cells[CellId_ct30a[1], CellId_ct30a[0]].Formula = ct30a;
                    }

                    if (((iRow >= 112 && iRow <= 114) || iRow == 119) && CellId_ct30b[0] + 1 == iCol)
                    {
                        string maLoaiTien = vsTKhai.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            ct30b = "BO126";
                        }
                        vsTKhai.Cells[CellId_ct30b[1], CellId_ct30b[0]].Formula = ct30b;
                    }

                    if (((iRow >= 112 && iRow <= 114) || iRow == 122 || iRow == 123) && CellId_ct30c[0] + 1 == iCol)
                    {
                        string maLoaiTien = vsTKhai.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            ct30c = "BO127";
                        }
                        vsTKhai.Cells[CellId_ct30c[1], CellId_ct30c[0]].Formula = ct30c;
                    }
                    // The control is refreshed once, after all formula assignments, so the
                    // recalculated values appear.
                    vsTKhai.FpSpread.Refresh();

                }
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Makes the two ct16 boxes mutually exclusive: ticking one unticks the other, while
        /// unticking one leaves the other alone. idxRow and idxCol are matched directly against the
        /// zero-based ids.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView vsTKhai = winFpSpread.Sheets[0];
                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        // Convert.ToBoolean returns false for a null cell value, so an empty box
                        // counts as unticked.
                        bool isChecked = Convert.ToBoolean(vsTKhai.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        if (isChecked)
                            vsTKhai.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                    }
                    else if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        bool isChecked = Convert.ToBoolean(vsTKhai.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (isChecked)
                            vsTKhai.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
                    }                    
                }                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns false when tab 0 or tab 1 ends up pink after Validate_0 and the levelWarning
        /// merge. The keys of levelWarning index TabStrip. Example: levelWarning {1: 2} returns
        /// false even when Validate_0 left tab 0 white, because tab 1 turns pink.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
                //Validate du lieu 
             try
             {
                 // Validate_0 colours tab 0 first. The loop below may then recolour it from
                 // levelWarning.
                 Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                
                 int iSheetIndex, iErrLevelInfo;
                 foreach (KeyValuePair<int, int> keyPair in levelWarning)
                 {
                     iSheetIndex = keyPair.Key;
                     iErrLevelInfo = keyPair.Value;
                     // Level 2 forces the tab to pink. Level 1 turns a tab yellow only if it is
                     // currently white, so it never downgrades pink. Any other level resets the tab
                     // to white.
                     if (iErrLevelInfo == 2 && winFpSpread.TabStrip[iSheetIndex].BackColor != Color.Pink)
                         winFpSpread.TabStrip[iSheetIndex].BackColor = Color.Pink;
                     else if (iErrLevelInfo == 1 && winFpSpread.TabStrip[iSheetIndex].BackColor == Color.White)
                         winFpSpread.TabStrip[iSheetIndex].BackColor = Color.Yellow;
                     else if (iErrLevelInfo != 1 && iErrLevelInfo != 2)
                         winFpSpread.TabStrip[iSheetIndex].BackColor = Color.White;
                 }

                 // Only tabs 0 and 1 decide the result, so a pink tab at another index does not
                 // make it false. TabStrip must hold at least two tabs for this line to run.
                 if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                        return false;
                 return true;
             }
             catch (Exception ex)
             {
                 HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                 throw ex;
             }
        }
        
        /// <summary>
        /// Function kiem tra du lieu va danh dau cac o loi validate
        /// </summary>
        /// <param name="winFpSpread">winFpSpread (FarPoint.Win.Spread.FpSpread)</param>
        /// <param name="ToKhaiInfo">HTKKCMCToKhaiInfo</param>
        /// <param name="TTinChung">HTKKCMCTTinChungInfo</param>
        /// <param name="PeriodInfo">HTKKPeriodInfo</param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView vsTKhai = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo ToKhai1Info = ToKhaiInfo.SheetInfos[0];

                //0: Khong co thong bao
                //1: Thong bao chu y
                //2: Thong bao canh bao
                //3: Thong bao loi
                int iErrLevelInfo = 0;
                // The message texts are fetched once, up front, and reused for every pink marking
                // below.
                string errMsg1 = HTKKFile.GetMessage(vsTKhai, CellId_E19);
                string errMsg2 = HTKKFile.GetMessage(vsTKhai, CellId_E25);
                string errMsg3 = HTKKFile.GetMessage(vsTKhai, CellId_E26);
                string errMsg4 = HTKKFile.GetMessage(vsTKhai, CellId_E29);

                bool isDonvi = Convert.ToBoolean(vsTKhai.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                bool isDaily = Convert.ToBoolean(vsTKhai.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                // The ct16 pair is checked only when an agent tax code is present. Exactly one
                // ticked box clears the marks on both.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    // Both boxes ticked uses the E25 message, and neither ticked uses the E19
                    // message. Either case raises the level to 2.
                    if (isDonvi && isDaily)
                    {
                        HTKKFile.SetNodeBackGroundPink(vsTKhai, CellId_ct16_daily[1], CellId_ct16_daily[0], errMsg2, 0);
                        HTKKFile.SetNodeBackGroundPink(vsTKhai, CellId_ct16_donvi[1], CellId_ct16_donvi[0], errMsg2, 0);
                        iErrLevelInfo = 2;
                    }
                    else if (!isDonvi && !isDaily)
                    {
                        HTKKFile.SetNodeBackGroundPink(vsTKhai, CellId_ct16_daily[1], CellId_ct16_daily[0], errMsg1, 0);
                        HTKKFile.SetNodeBackGroundPink(vsTKhai, CellId_ct16_donvi[1], CellId_ct16_donvi[0], errMsg1, 0);
                        iErrLevelInfo = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(vsTKhai, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                        HTKKFile.RemoveValidate(vsTKhai, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                    }
                }
                else
                {
                    // Without an agent tax code, any earlier marks on the two boxes are removed,
                    // whatever their ticked state.
                    HTKKFile.RemoveValidate(vsTKhai, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                    HTKKFile.RemoveValidate(vsTKhai, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                }

                //Validate CT26, CT27, CT28, CT29 
                int[] lstRowId = new int[] { 116, 119, 122, 123 };
                int index = 0;
                double so_le = 0;
                for (; index < lstRowId.Length; index++)
                {
                    // Each row pairs the entered BC value with the BN value in the same row.
                    // Example: row 119 compares BC_119 with BN_119.
                    int[] cellBN = GeneralFunctions.ArrayCellId("BN_" + lstRowId[index]);
                    int[] cellBC = GeneralFunctions.ArrayCellId("BC_" + lstRowId[index]);
                    double bn = ConvertHelpers.ConvertToDouble(vsTKhai.Cells[cellBN[1], cellBN[0]].Value);
                    double bc = ConvertHelpers.ConvertToDouble(vsTKhai.Cells[cellBC[1], cellBC[0]].Value);
                    so_le = 0;
                    // The tolerance is 0.1 percent of |BN|, capped at 5. Example: BN 2000 gives 2,
                    // so BC passes when |BC| lies between 1998 and 2002. BN 10000 gives 10, which
                    // is capped to 5.
                    if (Math.Abs(bn) * 0.001 < 5)
                    {
                        so_le = Math.Abs(bn) * 0.001;
                    }
                    else
                    {
                        so_le = 5;
                    }
                    // The previous background is cleared before the check, so a corrected value
                    // loses its pink mark on the next run.
                    HTKKFile.RemoveValidateBackGround(vsTKhai, cellBC[1], cellBC[0]);

                    // Magnitudes are compared, so a BC value with the opposite sign to BN passes
                    // if its size fits. Both bounds are strict, so a gap exactly equal to the
                    // tolerance passes. When BN is 0 the tolerance is 0, so BC must also be 0.
                    if (Math.Abs(bc) > Math.Abs(bn) + so_le || Math.Abs(bc) < Math.Abs(bn) - so_le)
                    {
                        HTKKFile.SetNodeBackGroundPink(vsTKhai, cellBC[1], cellBC[0], errMsg3, 0);
                        iErrLevelInfo = 2;
                    }
                }

                string maLoaiTien = vsTKhai.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // Rows 125 to 127 hold the ct30a to ct30c cells, whose formulas are set by
                // CellChange_0.
                int[] lstRowId1 = new int[] { 125, 126, 127 };
                //Xem xet su khac biet cho Loai tien VND
                index = 0;
                for (; index < lstRowId1.Length; index++)
                {
                    int[] cellBC = GeneralFunctions.ArrayCellId("BC_" + lstRowId1[index]);
                    int[] cellBN = GeneralFunctions.ArrayCellId("BN_" + lstRowId1[index]);
                    // For VND, rows 125 to 127 are compared against column BO instead of BN. This
                    // matches the formulas set in CellChange_0, so a change here needs the
                    // same change there.
                    if(maLoaiTien == "VND")
                    {
                        cellBN = GeneralFunctions.ArrayCellId("BO_" + lstRowId1[index]);
                    }
                    double bn = ConvertHelpers.ConvertToDouble(vsTKhai.Cells[cellBN[1], cellBN[0]].Value);
                    double bc = ConvertHelpers.ConvertToDouble(vsTKhai.Cells[cellBC[1], cellBC[0]].Value);
                    so_le = 0;
                    HTKKFile.RemoveValidateBackGround(vsTKhai, cellBC[1], cellBC[0]);
                    if (maLoaiTien != "VND")
                    {
                        if (Math.Abs(bn) * 0.001 < 5)
                        {
                            so_le = Math.Abs(bn) * 0.001;
                        }
                        else
                        {
                            so_le = 5;
                        }
                    }
                    else
                    {
                        // For VND the cap is 100000 instead of 5. Example: BO 50,000,000 gives
                        // 50,000. BO 200,000,000 gives 200,000, which is capped to 100,000.
                        if (Math.Abs(bn) * 0.001 < 100000)
                        {
                            so_le = Math.Abs(bn) * 0.001;
                        }
                        else
                        {
                            so_le = 100000;
                        }
                    }

                    // A mismatch uses the E26 message for other currencies and the E29 message for
                    // VND. Like the checks on rows 116 to 123, it raises the level to 2.
                    if (Math.Abs(bc) > Math.Abs(bn) + so_le || Math.Abs(bc) < Math.Abs(bn) - so_le)
                    {
                        //Xem xet su khac biet cho Loai tien VND
                        if (maLoaiTien != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(vsTKhai, cellBC[1], cellBC[0], errMsg3, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(vsTKhai, cellBC[1], cellBC[0], errMsg4, 0);
                        }

                        iErrLevelInfo = 2;
                    }
                }

                    // Level 2 from any check above turns tab 0 pink. With no failure the tab is
                    // set back to white, so a run that passes clears an earlier pink tab.
                    if (iErrLevelInfo == 2)
                        winFpSpread.TabStrip[0].BackColor = Color.Pink;
                    else if (iErrLevelInfo == 1)
                        winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                    else
                        winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
