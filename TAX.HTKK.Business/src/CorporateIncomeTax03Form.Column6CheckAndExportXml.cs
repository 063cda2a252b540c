/*
 * Validates a group of column 6 cells on the tax form, fills one XML node during export, and opens
 * a schedule workbook when one grid button is clicked. The check finds seven static cells by path
 * and tests each one's row in sheet column V. It then either marks all seven cells pink with one
 * message or clears their validation, and returns a warning level. The export and click handlers
 * log any exception under their method name and rethrow it to the caller.
 */
using System;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Reflection;
using Newtonsoft.Json;


namespace TAX.HTKK.Business
{
    public partial class CorporateIncomeTax03Form
    {
        /// <summary>
        /// Takes the caller's current warning level and returns 2 when none of the seven column V
        /// values is above zero; otherwise it returns the level unchanged.
        /// </summary>
        private static int CheckTongCot6MucIIIP1P3(int iwarningColor, SheetView sView, HTKKCMCSheetInfo sheetInfo)
        {
            HTKKCMCCellInfo cellI57 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_1/ct06"));
            HTKKCMCCellInfo cellI58 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_4/ct06"));
            HTKKCMCCellInfo cellI59 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_6/ct06"));
            HTKKCMCCellInfo cellI60 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_7/ct06"));
            HTKKCMCCellInfo cellI63 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_9/ct06"));
            HTKKCMCCellInfo cellI64 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_1/ct06"));
            HTKKCMCCellInfo cellI67 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_2/ct06"));

            bool bTempVal = false;
            // Template row indexes and the ColumnLettersToIndex result are reduced by one before
            // indexing the grid. The test reads column V on each cell's row, not the cell's own
            // column. The || chain stops at the first positive value. Zero, negative and
            // empty-converted values all count as not filled.
            if (ConvertHelpers.ToNumber(sView.Cells[cellI57.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                ConvertHelpers.ToNumber(sView.Cells[cellI58.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                ConvertHelpers.ToNumber(sView.Cells[cellI59.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                ConvertHelpers.ToNumber(sView.Cells[cellI60.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                ConvertHelpers.ToNumber(sView.Cells[cellI63.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                ConvertHelpers.ToNumber(sView.Cells[cellI64.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                ConvertHelpers.ToNumber(sView.Cells[cellI67.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0)
            {
                bTempVal = true;
            }

            // Only reached when every one of the seven rows fails the test. For example, if only
            // the Dong_9 row holds 5 in column V, the condition is true and all seven cells are
            // cleared instead.
            if (bTempVal == false)
            {
                // Show warning                    
                HTKKFile.SetNodeBackGroundPink(sView, cellI57.CellTemplate.RowIndex - 1, cellI57.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                // Each cell gets the same message looked up from the E_88 id and is marked at its
                // own template column.
                HTKKFile.SetNodeBackGroundPink(sView, cellI58.CellTemplate.RowIndex - 1, cellI58.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                HTKKFile.SetNodeBackGroundPink(sView, cellI59.CellTemplate.RowIndex - 1, cellI59.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                HTKKFile.SetNodeBackGroundPink(sView, cellI60.CellTemplate.RowIndex - 1, cellI60.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                HTKKFile.SetNodeBackGroundPink(sView, cellI63.CellTemplate.RowIndex - 1, cellI63.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                HTKKFile.SetNodeBackGroundPink(sView, cellI64.CellTemplate.RowIndex - 1, cellI64.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                HTKKFile.SetNodeBackGroundPink(sView, cellI67.CellTemplate.RowIndex - 1, cellI67.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                // Setting 2 overrides whatever level came in, so a clean result never lowers an
                // earlier warning.
                iwarningColor = 2;
            }
            else
            {
                // Xoa loi
                HTKKFile.RemoveValidate(sView, cellI57.CellTemplate.RowIndex - 1, cellI57.CellTemplate.ColIndex - 1, true);
                // Clearing runs on all seven cells together, matching how they were marked, so no
                // stale pink cell survives once any row is filled.
                HTKKFile.RemoveValidate(sView, cellI58.CellTemplate.RowIndex - 1, cellI58.CellTemplate.ColIndex - 1, true);
                HTKKFile.RemoveValidate(sView, cellI59.CellTemplate.RowIndex - 1, cellI59.CellTemplate.ColIndex - 1, true);
                HTKKFile.RemoveValidate(sView, cellI60.CellTemplate.RowIndex - 1, cellI60.CellTemplate.ColIndex - 1, true);
                HTKKFile.RemoveValidate(sView, cellI63.CellTemplate.RowIndex - 1, cellI63.CellTemplate.ColIndex - 1, true);
                HTKKFile.RemoveValidate(sView, cellI64.CellTemplate.RowIndex - 1, cellI64.CellTemplate.ColIndex - 1, true);
                HTKKFile.RemoveValidate(sView, cellI67.CellTemplate.RowIndex - 1, cellI67.CellTemplate.ColIndex - 1, true);
            }

            return iwarningColor;
        }
        public int GetDefaultYear()
        {
            // Gives one less than the current year on the local clock.
            return DateTime.Now.Year - 1;
        }

        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // The leading // searches the whole owning document, not just below xmlNode, and
                // takes the first match.
                XmlNode tieumuchachtoanNode = xmlNode.SelectSingleNode("//tieuMucHachToan");

                // Both operands of & are evaluated, so the period value is read even when no node
                // is found. The node keeps its text when it is missing or the value is null or
                // empty.
                if (tieumuchachtoanNode != null & !string.IsNullOrEmpty(PeriodInfo.TieuMucHachToanVal))
                {
                    tieumuchachtoanNode.InnerText = PeriodInfo.TieuMucHachToanVal;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Rethrowing after logging lets the export caller still see the failure.
                throw ex;
            }
        }

        public void ButtonClick_12(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Only the cell at row index 9, column index 1 reacts. Clicks on any other cell do
                // nothing.
                if (idxRow == 9 && idxCol == 1)
                {
                    // Opens the schedule workbook by its file name.
                    ShowBangKe("Bangke_03_7.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
