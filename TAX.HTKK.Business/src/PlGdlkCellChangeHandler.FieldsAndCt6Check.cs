/*
 * Validates one group of column 6 cells in section IV of the GDLK2-01 appendix on a FarPoint
 * Spread sheet. It finds each cell's position through its path in the sheet's static cell list,
 * then reads column V on those rows. If none of those column V values is positive, it marks the
 * cells pink with a message and raises the warning level; if any is positive, it clears the marks.
 * The fields hold fixed cell addresses in letter_row form.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Windows.Forms;
using System.IO;

using FarPoint.Win.Spread;
using FarPoint.Win;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TAX.HTKK.Business
{
    public partial class PlGdlkCellChangeHandler
    {
        /// <summary>
        /// Four consecutive integer indices, 2 through 5, kept as instance state alongside the cell
        /// addresses.
        /// </summary>
        private int idxPL03_01GDLK_ND132 = 2;
        private int idxPL03_02GDLK_ND132 = 3;
        private int idxPL03_03GDLK_ND132 = 4;
        private int idxPL03_04GDLK_ND132 = 5;
        private string cellId_O30 = "O_30";
        private string cellId_P30 = "P_30";
        private string cellId_Q30 = "Q_30";
        /// <summary>
        /// These two addresses are converted once by GeneralFunctions.ArrayCellId into integer
        /// arrays when the instance is created, while the other addresses stay as strings.
        /// </summary>
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("U_30");
        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("T_30");
        private string cellId_ct16_donvi = "Q_55";
        private string cellId_ct16_daily = "Y_55";
        private string cellId_ct41 = "AV_94";
        private string cellId_PL1_ct9 = "K_19";
        private string cellId_E13 = "E_13";
        private string cellId_E19 = "E_19";
        private string cellId_E25 = "E_25";
        private string cellId_E28 = "E_28";
        private string cellId_E29 = "E_29";
        private string cellId_E31 = "E_31";

        /// <summary>
        /// Returns the warning level to use after the check. This is the passed-in iwarningColor,
        /// or 2 when every watched row has nothing positive in column V. It reads only its
        /// arguments, so it does not depend on instance state.
        /// </summary>
        private static int CheckTongCot6MucIVP1P3_ND132(int iwarningColor, FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sheetInfo)
        {

            try
            {
                // Each path selects a cell from sheetInfo.StaticCells. The cell's CellTemplate
                // supplies the 1-based row and column that the later code turns into 0-based sheet
                // positions.
                string pathCt6 = "PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06";
                HTKKCMCCellInfo ct_a = sheetInfo.StaticCells.Find(x => x.Path == pathCt6);
                
                string pathCt6_1_3 = "PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06";
                HTKKCMCCellInfo ct_c = sheetInfo.StaticCells.Find(x => x.Path == pathCt6_1_3);

                // This path is the same as the first one, so ct_d and ct_a refer to the same cell.
                string pathCt6_2 = "PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06";
                HTKKCMCCellInfo ct_d = sheetInfo.StaticCells.Find(x => x.Path == pathCt6_2);

                string pathCt6_3 = "PL_GDLK2-01/Muc_IV/IV_1/Dong_4/ct06";
                HTKKCMCCellInfo ct_e = sheetInfo.StaticCells.Find(x => x.Path == pathCt6_3);

                string pathCt6_4 = "PL_GDLK2-01/Muc_IV/IV_1/Dong_6/ct06";
                HTKKCMCCellInfo ct_g = sheetInfo.StaticCells.Find(x => x.Path == pathCt6_4);

                string pathCt6_5 = "PL_GDLK2-01/Muc_IV/IV_1/Dong_7/ct06";
                HTKKCMCCellInfo ct_i = sheetInfo.StaticCells.Find(x => x.Path == pathCt6_5);

                string pathCt6_6 = "PL_GDLK2-01/Muc_IV/IV_1/Dong_9/ct06";
                HTKKCMCCellInfo ct_n = sheetInfo.StaticCells.Find(x => x.Path == pathCt6_6);

                // This path equals pathCt6_1_3. The seven cells used below are ct_d, ct_e, ct_g,
                // ct_i, ct_n, ct_o and ct_p.
                string pathCt6_7 = "PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06";
                HTKKCMCCellInfo ct_o = sheetInfo.StaticCells.Find(x => x.Path == pathCt6_7);

                string pathCt6_8 = "PL_GDLK2-01/Muc_IV/IV_3/Dong_2/ct06";
                HTKKCMCCellInfo ct_p = sheetInfo.StaticCells.Find(x => x.Path == pathCt6_8);


                bool check = false;
                // The test reads column V on each cell's row, not the cell's own column. For
                // example, if the V values are 0, blank, 0, 0, 0, 0 and 150, the last one makes
                // check true.
                if (ConvertHelpers.ToNumber(sView.Cells[ct_d.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value,".") > 0
                    || ConvertHelpers.ToNumber(sView.Cells[ct_e.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value,".") > 0
                    || ConvertHelpers.ToNumber(sView.Cells[ct_g.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value,".") > 0
                    || ConvertHelpers.ToNumber(sView.Cells[ct_i.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value,".") > 0
                    || ConvertHelpers.ToNumber(sView.Cells[ct_n.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value,".") > 0
                    || ConvertHelpers.ToNumber(sView.Cells[ct_o.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value,".") > 0
                    || ConvertHelpers.ToNumber(sView.Cells[ct_p.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value,".") > 0)
                {
                    check = true;
                }
                if (!check)
                {
                    // All seven cells get the same message, read from the sheet at E_44. The marks
                    // go on each cell's own column, not on column V.
                    HTKKFile.SetNodeBackGroundPink(sView, ct_d.CellTemplate.RowIndex - 1, ct_d.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44")), 0);
                    HTKKFile.SetNodeBackGroundPink(sView, ct_e.CellTemplate.RowIndex - 1, ct_e.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44")), 0);
                    HTKKFile.SetNodeBackGroundPink(sView, ct_g.CellTemplate.RowIndex - 1, ct_g.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44")), 0);
                    HTKKFile.SetNodeBackGroundPink(sView, ct_i.CellTemplate.RowIndex - 1, ct_i.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44")), 0);
                    HTKKFile.SetNodeBackGroundPink(sView, ct_n.CellTemplate.RowIndex - 1, ct_n.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44")), 0);
                    HTKKFile.SetNodeBackGroundPink(sView, ct_o.CellTemplate.RowIndex - 1, ct_o.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44")), 0);
                    HTKKFile.SetNodeBackGroundPink(sView, ct_p.CellTemplate.RowIndex - 1, ct_p.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44")), 0);
                    // This is the only place the level changes. If a call above throws, this line
                    // is skipped and the caller's value is returned.
                    iwarningColor = 2;
                }
                else
                {
                    // When at least one row is positive, the marks are cleared on all seven cells.
                    // This lets an earlier failed check be undone once a value is entered.
                    HTKKFile.RemoveValidate(sView, ct_d.CellTemplate.RowIndex - 1, ct_d.CellTemplate.ColIndex - 1, true);
                    HTKKFile.RemoveValidate(sView, ct_e.CellTemplate.RowIndex - 1, ct_e.CellTemplate.ColIndex - 1, true);
                    HTKKFile.RemoveValidate(sView, ct_g.CellTemplate.RowIndex - 1, ct_g.CellTemplate.ColIndex - 1, true);
                    HTKKFile.RemoveValidate(sView, ct_i.CellTemplate.RowIndex - 1, ct_i.CellTemplate.ColIndex - 1, true);
                    HTKKFile.RemoveValidate(sView, ct_n.CellTemplate.RowIndex - 1, ct_n.CellTemplate.ColIndex - 1, true);
                    HTKKFile.RemoveValidate(sView, ct_o.CellTemplate.RowIndex - 1, ct_o.CellTemplate.ColIndex - 1, true);
                    HTKKFile.RemoveValidate(sView, ct_p.CellTemplate.RowIndex - 1, ct_p.CellTemplate.ColIndex - 1, true);
                }


            }
            catch (Exception ex)
            {
                // Any exception, including one from a cell whose path was not found, is logged
                // rather than rethrown.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            // Callers should pass in their current level, since it comes back unchanged when the
            // check passes.
            return iwarningColor;
        }
    }
}
