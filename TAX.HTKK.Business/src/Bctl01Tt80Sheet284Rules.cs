using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Rules for the tick boxes on sheet 0 that say whether the unit itself or its tax agent
    /// prepared the report. The ArrayCellId results are indexed with [1] as the row and [0] as the
    /// column throughout, so Cells[id[1], id[0]] addresses the cell.
    /// </summary>
    public class Bctl01Tt80Sheet284Rules
    {
        #region Cac CellId trong Sheet Excel

        string cellId_R68 = "R_68";
        private int[] CellId_R68
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_R68); }
        }

        /// <summary>
        /// The "unit" tick box. It must stay paired with the agent box at O_17, because every rule
        /// below reads or writes both.
        /// </summary>
        string cellId_ct13_donVi = "I_17";
        private int[] CellId_ct13_donVi
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct13_donVi); }
        }
        string cellId_ct13_daiLy = "O_17";
        private int[] CellId_ct13_daiLy
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct13_daiLy); }
        }

        string cellId_U46 = "U_46";
        private int[] CellId_U46
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_U46); }
        }
        string cellId_L47 = "L_47";
        private int[] CellId_L47
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_L47); }
        }

        string cellId_Q47 = "Q_47";
        private int[] CellId_Q47
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_Q47); }
        }

        /// <summary>
        /// The cells E22, E23 and E25 hold the warning texts that Validate_0 attaches to the
        /// boxes, so the message wording lives on the sheet.
        /// </summary>
        private int[] CellId_E22
        {
            get { return GeneralFunctions.ArrayCellId("E_22"); }
        }
        private int[] CellId_E23
        {
            get { return GeneralFunctions.ArrayCellId("E_23"); }
        }
        private int[] CellId_E25
        {
            get { return GeneralFunctions.ArrayCellId("E_25"); }
        }
        private int[] CellId_E26
        {
            get { return GeneralFunctions.ArrayCellId("E_26"); }
        }
        private int[] CellId_E27
        {
            get { return GeneralFunctions.ArrayCellId("E_27"); }
        }
        private int[] CellId_E28
        {
            get { return GeneralFunctions.ArrayCellId("E_28"); }
        }
        #endregion Cac CellId trong Sheet Excel

        /// <summary>
        /// Ham bind Data
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView oSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo OSheetInfo = ToKhaiInfo.SheetInfos[0];

                // The boxes are treated as inactive when the agent tax code is missing, the same
                // test Validate_0 uses.
                if (String.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    #region Set readonly cho chi tieu khong kich hoat
                    // Both boxes are passed an empty value here. With no agent, nothing is preset.
                    GeneralFunctions.ChangeValueCell(oSheet, this.CellId_ct13_donVi[1], this.CellId_ct13_donVi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(oSheet, this.CellId_ct13_daiLy[1], this.CellId_ct13_daiLy[0], true, "", false);
                    #endregion
                }
                else
                {
                    // The defaults apply only to a new declaration. When the sheet was loaded from
                    // a data file, the stored ticks are kept as they are.
                    if (!OSheetInfo.IsReadDataFile)
                    {
                        #region Set default doi voi to khai lan dau
                        // One CheckBoxCellType instance is shared by both cells.
                        CheckBoxCellType ckC1 = new CheckBoxCellType();
                        oSheet.Cells[this.CellId_ct13_daiLy[1], this.CellId_ct13_daiLy[0]].CellType = ckC1;
                        oSheet.Cells[this.CellId_ct13_donVi[1], this.CellId_ct13_donVi[0]].CellType = ckC1;

                        // A new declaration with a known agent starts with the agent box ticked
                        // and the unit box unset. Exactly one box is then ticked, so Validate_0
                        // passes without user action.
                        oSheet.Cells[this.CellId_ct13_daiLy[1], this.CellId_ct13_daiLy[0]].Value = true;
                        #endregion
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
        /// Ham xu ly su kien Spread_CellChanged
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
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
        /// Ham ButtonClick
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Only clicks on the first sheet are handled, because the cell ids refer to sheet
                // 0.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    FarPoint.Win.Spread.SheetView oSheet = winFpSpread.Sheets[0];

                    if (idxRow == this.CellId_ct13_daiLy[1] && idxCol == this.CellId_ct13_daiLy[0])
                    {
                        // Convert.ToBoolean turns a null cell value into false, so an empty box
                        // counts as unticked.
                        bool is_check = Convert.ToBoolean(oSheet.Cells[this.CellId_ct13_daiLy[1], this.CellId_ct13_daiLy[0]].Value);
                        // Ticking one box clears the other. Unticking leaves the other box as it
                        // is, so both can end up empty, and Validate_0 reports that case.
                        if (is_check) oSheet.Cells[this.CellId_ct13_donVi[1], this.CellId_ct13_donVi[0]].Value = false;

                        // The return stops the second test from also handling this click.
                        return;
                    }

                    if (idxRow == this.CellId_ct13_donVi[1] && idxCol == this.CellId_ct13_donVi[0])
                    {
                        bool is_check = Convert.ToBoolean(oSheet.Cells[this.CellId_ct13_donVi[1], this.CellId_ct13_donVi[0]].Value);
                        if (is_check) oSheet.Cells[this.CellId_ct13_daiLy[1], this.CellId_ct13_daiLy[0]].Value = false;

                        return;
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
        /// Hàm kiểm tra toàn bộ tờ khai => Cấp mã respone cho tung node bi canh bao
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
            try
            {
                // Validate_0 must run first, because the pink test below reads the colour it
                // sets on tab 0.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                // Neu xay ra loi thi return false
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink) return false;

                int spreadIndex; int level;
                //Duyệt Dictionary levelWarning
                foreach (KeyValuePair<int, int> kvp in levelWarning)
                {
                    spreadIndex = kvp.Key; level = kvp.Value;
                    // A level 1 warning turns a tab yellow only when the tab is currently white.
                    if (level == 2 && winFpSpread.TabStrip[spreadIndex].BackColor != Color.Pink) winFpSpread.TabStrip[spreadIndex].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[spreadIndex].BackColor == Color.White) winFpSpread.TabStrip[spreadIndex].BackColor = Color.Yellow;
                    else if (level != 1 && level != 2) winFpSpread.TabStrip[spreadIndex].BackColor = Color.White;
                }

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Hàm kiểm tra dữ liệu trên từng Sheet
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                FarPoint.Win.Spread.SheetView oSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo OSheetInfo = ToKhaiInfo.SheetInfos[0];

                //Khoi tao mac dinh validateLevel
                int validateLevel = 0;
                // The messages are read before the checks, one for each failure case: both ticked
                // with an agent (E22), neither ticked with an agent (E23), and both ticked without
                // an agent (E25).
                string msg1 = HTKKFile.GetMessage(oSheet, CellId_E22);
                string msg2 = HTKKFile.GetMessage(oSheet, CellId_E23);
                string msg3 = HTKKFile.GetMessage(oSheet, CellId_E25);

                bool isDonVi = Convert.ToBoolean(oSheet.Cells[this.CellId_ct13_donVi[1], this.CellId_ct13_donVi[0]].Value);
                bool isDaiLy = Convert.ToBoolean(oSheet.Cells[this.CellId_ct13_daiLy[1], this.CellId_ct13_daiLy[0]].Value);

                // With an agent tax code, exactly one box must be ticked. Without one, only
                // ticking both is an error, and leaving both empty is accepted.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (isDonVi == true && isDaiLy == true)
                    {
                        HTKKFile.SetNodeBackGroundPink(oSheet, this.CellId_ct13_daiLy[1], this.CellId_ct13_daiLy[0], msg1, 0);
                        HTKKFile.SetNodeBackGroundPink(oSheet, this.CellId_ct13_donVi[1], this.CellId_ct13_donVi[0], msg1, 0);
                        validateLevel = 2;
                    }
                    else if (isDonVi == false && isDaiLy == false)
                    {
                        HTKKFile.SetNodeBackGroundPink(oSheet, this.CellId_ct13_daiLy[1], this.CellId_ct13_daiLy[0], msg2, 0);
                        HTKKFile.SetNodeBackGroundPink(oSheet, this.CellId_ct13_donVi[1], this.CellId_ct13_donVi[0], msg2, 0);
                        validateLevel = 2;
                    }
                    else
                    {
                        // Clearing the marks on a valid result removes any pink left over from an
                        // earlier run.
                        HTKKFile.RemoveValidate(oSheet, this.CellId_ct13_daiLy[1], this.CellId_ct13_daiLy[0], false);
                        HTKKFile.RemoveValidate(oSheet, this.CellId_ct13_donVi[1], this.CellId_ct13_donVi[0], false);
                    }
                }
                else
                {
                    if (isDonVi == true && isDaiLy == true)
                    {
                        HTKKFile.SetNodeBackGroundPink(oSheet, this.CellId_ct13_daiLy[1], this.CellId_ct13_daiLy[0], msg3, 0);
                        HTKKFile.SetNodeBackGroundPink(oSheet, this.CellId_ct13_donVi[1], this.CellId_ct13_donVi[0], msg3, 0);
                        validateLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(oSheet, this.CellId_ct13_daiLy[1], this.CellId_ct13_daiLy[0], false);
                        HTKKFile.RemoveValidate(oSheet, this.CellId_ct13_donVi[1], this.CellId_ct13_donVi[0], false);
                    }
                }              

                // Cap nhat lai validateLevel cho cac tab
                if (validateLevel == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink; 
                else if (validateLevel == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow; 
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
