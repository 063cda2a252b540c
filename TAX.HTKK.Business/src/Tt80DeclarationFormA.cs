/*
 * Keeps one declaration sheet in a FarPoint spreadsheet consistent: two signer checkboxes that
 * must be mutually exclusive, and one tax-code cell. AutoBindData_0 presets the checkboxes based
 * on whether the shared info holds an agent tax code. ButtonClick_0 keeps them exclusive as the
 * user clicks. Validate_0 marks bad states pink and colours the first tab from the worst level
 * found. ExportXML_0 rewrites the two checkbox values in the exported XML as "true" or "false".
 * Cell addresses are strings parsed by GeneralFunctions.ArrayCellId, and callers use element 1 as
 * the row and element 0 as the column.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using System.Xml;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using TAX.HTKK.Utilities;
using FarPoint.Win.Spread.CellType;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The only fields are fixed address strings, so no state carries between calls. The methods
    /// that touch the spreadsheet work only on Sheets[0] and SheetInfos[0].
    /// </summary>
    public class Tt80DeclarationFormA
    {
        /// <summary>
        /// Tab colour level, as in levelWarning: 1 yellow, 2 pink.
        /// </summary>
        private enum eHTKKMessageLevel { WarningLevel = 1, BusinessLevel = 2 }
        #region Constructor
        public Tt80DeclarationFormA()
        {
        }
        #endregion

        #region Variable
        /// <summary>
        /// Addresses of the donVi and daiLy signer checkboxes. When an agent tax code exists,
        /// Validate_0 requires exactly one of the two to be ticked.
        /// </summary>
        private string cellId_ct14_donVi = "Q_46";
        private string cellId_ct14_daiLy = "AB_46";

        /// <summary>
        /// Cell whose text Validate_0 passes to ValidateBase.CheckMaSoThue, but only when the text
        /// is not empty.
        /// </summary>
        private string cellId_ct7 = "P_31";

        private string cellId_ct15 = "J_48";

        /// <summary>
        /// Message cells read through HTKKFile.GetMessage in Validate_0. E_15 gives the text for a
        /// rejected ct7 value, E_17 the text for both signer boxes clear, and E_16 the text for
        /// both ticked.
        /// </summary>
        private string cellId_E17 = "E_17";
        private string cellId_E16 = "E_16";
        private string cellId_E15 = "E_15";

        /// <summary>
        /// Each access calls ArrayCellId again on the current string field, so changing the address
        /// string is enough to move the cell.
        /// </summary>
        private int[] CellId_ct14_donVi { get { return GeneralFunctions.ArrayCellId(cellId_ct14_donVi); } }
        private int[] CellId_ct14_daiLy { get { return GeneralFunctions.ArrayCellId(cellId_ct14_daiLy); } }
        private int[] CellId_ct7 { get { return GeneralFunctions.ArrayCellId(cellId_ct7); } }

        private int[] CellId_ct15 { get { return GeneralFunctions.ArrayCellId(cellId_ct15); } }

        private int[] CellId_E17 { get { return GeneralFunctions.ArrayCellId(cellId_E17); } }
        private int[] CellId_E16 { get { return GeneralFunctions.ArrayCellId(cellId_E16); } }
        private int[] CellId_E15 { get { return GeneralFunctions.ArrayCellId(cellId_E15); } }

        private int[] CellId_Ct28 { get { return GeneralFunctions.ArrayCellId("AW_66"); } }
        #endregion

        #region Method
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                #region tự động tích đại lý thuế và tỷ lệ tstnp
                // Without an agent tax code, both signer options are changed
                // through ChangeValueCell with the same arguments, so neither keeps an agent
                // preset.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct14_donVi[1], CellId_ct14_donVi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], true, "", false);
                }
                else
                {
                    // With an agent code, only a sheet not loaded from a data file gets the agent
                    // box ticked. A loaded sheet keeps its saved choice, and the donVi box is left
                    // untouched in both cases.
                    if (!sheetInfo.IsReadDataFile)
                        sView.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value = true;
                }
                #endregion
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);

            }
            catch (Exception ex)
            {
                // Logs under this method's own name, then passes the exception on, so a failed
                // preset still reaches the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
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

        /// <summary>
        /// Keeps the two signer checkboxes exclusive: ticking one clears the other, while unticking
        /// leaves both clear for Validate_0 to flag.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Clicks are handled only while the first sheet is active. A click on any cell
                // other than the two checkboxes falls through both checks and changes nothing.
                if (winFpSpread.ActiveSheetIndex == 0)
                {

                    SheetView sView = winFpSpread.Sheets[0];
                    if (idxRow == CellId_ct14_daiLy[1] && idxCol == CellId_ct14_daiLy[0])
                    {
                        // Convert.ToBoolean turns a null cell Value into false, so an untouched
                        // box counts as clear. The return after a match skips the second check.
                        bool isDaiLyThue = Convert.ToBoolean(sView.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value);
                        if (isDaiLyThue)
                            sView.Cells[CellId_ct14_donVi[1], CellId_ct14_donVi[0]].Value = false;
                        return;
                    }
                    if (idxRow == CellId_ct14_donVi[1] && idxCol == CellId_ct14_donVi[0])
                    {
                        bool isDonVi = Convert.ToBoolean(sView.Cells[CellId_ct14_donVi[1], CellId_ct14_donVi[0]].Value);
                        if (isDonVi)
                            sView.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value = false;
                        return;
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
        /// Returns true whenever Validate_0 returns; Validate_0 logs its own errors and never throws,
        /// so the result does not report problems, which show as pink cells and the tab colour
        /// instead.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }


        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // Starts from the level already stored under key 0, or 0 when the key is absent,
                // and each failed check below raises it to 2. For example, no entry and all checks
                // passing leaves 0, so the tab turns white.
                int highestLevel = 0; levelWarning.TryGetValue(0, out highestLevel);

                #region Lay data tu SYNEVEL
                string msgCT7 = HTKKFile.GetMessage(sView, CellId_E15);
                string msgCT14 = HTKKFile.GetMessage(sView, CellId_E17);
                string msgCT14DVi = HTKKFile.GetMessage(sView, CellId_E16);

                #endregion

                // A null cell Value reads as false. The checks below only ask whether the two
                // flags are both true or both false, never which one is set.
                bool isDaiLyThue = Convert.ToBoolean(sView.Cells[CellId_ct14_donVi[1], CellId_ct14_donVi[0]].Value);
                bool isDonVi = Convert.ToBoolean(sView.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value);

                #region validate ct14
                // The signer rule applies only when the shared info carries an agent tax code.
                // Otherwise any earlier marks on both boxes are simply removed.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    // Both ticked: each box is marked with the E_16 text and the level becomes 2.
                    if (isDaiLyThue == true && isDonVi == true)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], msgCT14DVi);
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct14_donVi[1], CellId_ct14_donVi[0], msgCT14DVi);
                        highestLevel = (int)eHTKKMessageLevel.BusinessLevel;

                    }
                    else if (isDaiLyThue == false && isDonVi == false)
                    {
                        // Both clear: each box is marked with the E_17 text, since with an agent
                        // code one of the two must be chosen.
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], msgCT14);
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct14_donVi[1], CellId_ct14_donVi[0], msgCT14);
                        highestLevel = (int)eHTKKMessageLevel.BusinessLevel;
                    }
                    else
                    {
                        // Exactly one box is ticked, which is the valid state, so earlier marks on
                        // both boxes are removed.
                        HTKKFile.RemoveValidate(sView, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]);
                        HTKKFile.RemoveValidate(sView, CellId_ct14_donVi[1], CellId_ct14_donVi[0]);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]);
                    HTKKFile.RemoveValidate(sView, CellId_ct14_donVi[1], CellId_ct14_donVi[0]);
                }
                #endregion

                #region validate ct7
                string ct7 = "";
                // The old mark is removed first, so an empty cell or a value that passes the check
                // ends up unmarked. Only a non-empty value rejected by CheckMaSoThue is marked
                // again.
                HTKKFile.RemoveValidate(sView, CellId_ct7[1], CellId_ct7[0]);
                ct7 = sView.Cells[CellId_ct7[1], CellId_ct7[0]].Text;
                // 1 - kiểm tra tính hợp lệ của mã số thuế
                if (!String.IsNullOrEmpty(ct7))
                {
                    if (!ValidateBase.CheckMaSoThue(ct7))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct7[1], CellId_ct7[0], msgCT7);
                        highestLevel = (int)eHTKKMessageLevel.BusinessLevel;
                    }
                }
                #endregion
                #region Xu ly hien thi color tren tab
                // Level 2 turns the first tab pink and level 1 turns it yellow. No check here sets
                // 1, so yellow only comes from the level passed in, and any other value, including
                // 0, gives white.
                if (highestLevel == (int)eHTKKMessageLevel.BusinessLevel)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (highestLevel == (int)eHTKKMessageLevel.WarningLevel)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so callers never see a failure from this
                // method. If a step throws before this point, the tab keeps its earlier colour.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }



        /// <summary>
        /// Turns both signer flags into XML booleans: empty, "0" or "false" becomes "false" and any
        /// other text, "1" or "True" alike, becomes "true". A missing node is skipped.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // Paths are resolved relative to xmlNode, so it must be the parent of HSoKhaiThue
                // for either flag to be found.
                XmlNode ndSelect = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/Header/CT14/donViUyQuyen");
                if (ndSelect != null)
                {
                    // "0" must match exactly, while "false" is trimmed and compared ignoring case,
                    // so " FALSE " becomes "false". Any other text, such as "True" or "x", takes
                    // the else branch and becomes "true".
                    if (HTKKFormater.isNullString(ndSelect.InnerText) || ndSelect.InnerText == "0" || ndSelect.InnerText.Trim().Equals("false", StringComparison.OrdinalIgnoreCase))
                    {
                        ndSelect.InnerText = "false";
                    }
                    else
                        ndSelect.InnerText = "true";
                }
                // The same rule is applied on its own to the agent flag's node.
                ndSelect = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/Header/CT14/daiLyThue");
                if (ndSelect != null)
                {
                    if (HTKKFormater.isNullString(ndSelect.InnerText) || ndSelect.InnerText == "0" || ndSelect.InnerText.Trim().Equals("false", StringComparison.OrdinalIgnoreCase))
                    {
                        ndSelect.InnerText = "false";
                    }
                    else
                        ndSelect.InnerText = "true";
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        #endregion
    }
}
