/*
 * Validates the column 6 cells of a form sheet, and provides XML export and button handling for a
 * partial form class. Two static checks each find seven fixed cells by path in the sheet's
 * static-cell list and read the same rows in column V. Depending on those values, a check either
 * clears validation on all seven cells or marks them all pink with one shared message. Each check
 * returns the caller's warning level either unchanged or set to 2. The other members stand alone:
 * a default year, a copy of one period value into an XML node, and a click handler that opens one
 * workbook.
 */
using System;
using System.Xml;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread.CellType;
using System.Reflection;
using Newtonsoft.Json;

namespace TAX.HTKK.Business
{
    public partial class CorporateTax03Form
    {
        /// <summary>
        /// Passes when at least one of seven column V values is positive, otherwise flags all seven
        /// ct06 cells. The iwarningColor argument comes back unchanged on success and as 2 on
        /// failure, so the result never lowers a level the caller already set.
        /// </summary>
        static int CheckTongCot6MucIIIP1P3(int iwarningColor, SheetView sView, HTKKCMCSheetInfo sheetInfo)
        {
            // Every one of these seven paths must exist in StaticCells: List.Find returns null on
            // no match, and the later CellTemplate access would then throw before any cell is
            // touched.
            var CellPath_2 = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_1/ct06"); });
            var CellPath_3 = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_4/ct06"); });
            var CellPath_4 = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_6/ct06"); });
            var CellPath_5 = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_7/ct06"); });
            var CellPath_6 = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_9/ct06"); });
            var CellPath_7 = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_1/ct06"); });
            var CellPath_8 = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_2/ct06"); });
            bool isShow = false;
            // Template indices are 1-based and the spread is 0-based, hence each "- 1"; for
            // example, a template RowIndex of 12 reads sheet row 11. The test reads column V on
            // each cell's row, not the cell's own column, and the || chain stops at the first
            // value above zero.
            if (ConvertHelpers.ToNumber(sView.Cells[CellPath_2.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                 || ConvertHelpers.ToNumber(sView.Cells[CellPath_3.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                 || ConvertHelpers.ToNumber(sView.Cells[CellPath_4.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                 || ConvertHelpers.ToNumber(sView.Cells[CellPath_5.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                 || ConvertHelpers.ToNumber(sView.Cells[CellPath_6.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                 || ConvertHelpers.ToNumber(sView.Cells[CellPath_7.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                 || ConvertHelpers.ToNumber(sView.Cells[CellPath_8.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                 )
            {
                isShow = true;
            }
            // Reached only when none of the seven values is above zero (zero or negative on every
            // row), and then all seven cells are flagged together rather than just the failing
            // ones.
            if (isShow == false)
            {
                // Each call marks the cell at the template's own column (ColIndex - 1) with the
                // message looked up for id E_88, so the highlight lands on the ct06 cell while the
                // value tested came from column V.
                HTKKFile.SetNodeBackGroundPink(sView, CellPath_2.CellTemplate.RowIndex - 1, CellPath_2.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                HTKKFile.SetNodeBackGroundPink(sView, CellPath_3.CellTemplate.RowIndex - 1, CellPath_3.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                HTKKFile.SetNodeBackGroundPink(sView, CellPath_4.CellTemplate.RowIndex - 1, CellPath_4.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                HTKKFile.SetNodeBackGroundPink(sView, CellPath_5.CellTemplate.RowIndex - 1, CellPath_5.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                HTKKFile.SetNodeBackGroundPink(sView, CellPath_6.CellTemplate.RowIndex - 1, CellPath_6.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                HTKKFile.SetNodeBackGroundPink(sView, CellPath_7.CellTemplate.RowIndex - 1, CellPath_7.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                HTKKFile.SetNodeBackGroundPink(sView, CellPath_8.CellTemplate.RowIndex - 1, CellPath_8.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                // The fixed level 2 overwrites whatever the caller passed in, even a higher value.
                iwarningColor = 2;
            }
            else
            {
                // Clearing all seven cells when any one passes removes pink marks left by an
                // earlier failed run of this check.
                HTKKFile.RemoveValidate(sView, CellPath_2.CellTemplate.RowIndex - 1, CellPath_2.CellTemplate.ColIndex - 1, true);
                HTKKFile.RemoveValidate(sView, CellPath_3.CellTemplate.RowIndex - 1, CellPath_3.CellTemplate.ColIndex - 1, true);
                HTKKFile.RemoveValidate(sView, CellPath_4.CellTemplate.RowIndex - 1, CellPath_4.CellTemplate.ColIndex - 1, true);
                HTKKFile.RemoveValidate(sView, CellPath_5.CellTemplate.RowIndex - 1, CellPath_5.CellTemplate.ColIndex - 1, true);
                HTKKFile.RemoveValidate(sView, CellPath_6.CellTemplate.RowIndex - 1, CellPath_6.CellTemplate.ColIndex - 1, true);
                HTKKFile.RemoveValidate(sView, CellPath_7.CellTemplate.RowIndex - 1, CellPath_7.CellTemplate.ColIndex - 1, true);
                HTKKFile.RemoveValidate(sView, CellPath_8.CellTemplate.RowIndex - 1, CellPath_8.CellTemplate.ColIndex - 1, true);
            }
            // Returns the input level on the pass branch and 2 on the fail branch.
            return iwarningColor;
        }

        /// <summary>
        /// Same rule as the check above, applied to the same seven row and column positions under
        /// the PL_GDLK2-01 prefix. The two methods share no code, so a change to the rule has to be
        /// made in both.
        /// </summary>
        static int CheckTongCot6MucIVP1P3_ND132(int iwarningColor, SheetView sView, HTKKCMCSheetInfo sheetInfo)
        {
            // As above, a path missing from StaticCells leaves its variable null and makes the
            // later access throw.
            var CellPath_2 = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"); });
            var CellPath_3 = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_4/ct06"); });
            var CellPath_4 = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_6/ct06"); });
            var CellPath_5 = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_7/ct06"); });
            var CellPath_6 = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_9/ct06"); });
            var CellPath_7 = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"); });
            var CellPath_8 = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_2/ct06"); });
            bool isShow = false;
            // Reads column V on each template row, shifted from 1-based to 0-based; any single
            // value above zero is enough to pass.
            if (ConvertHelpers.ToNumber(sView.Cells[CellPath_2.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                || ConvertHelpers.ToNumber(sView.Cells[CellPath_3.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                || ConvertHelpers.ToNumber(sView.Cells[CellPath_4.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                || ConvertHelpers.ToNumber(sView.Cells[CellPath_5.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                || ConvertHelpers.ToNumber(sView.Cells[CellPath_6.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                || ConvertHelpers.ToNumber(sView.Cells[CellPath_7.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                || ConvertHelpers.ToNumber(sView.Cells[CellPath_8.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                )
            {
                isShow = true;
            }
            // All seven cells get the pink mark and the E_88 message together when no value is
            // above zero.
            if (isShow == false)
            {
                HTKKFile.SetNodeBackGroundPink(sView, CellPath_2.CellTemplate.RowIndex - 1, CellPath_2.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                HTKKFile.SetNodeBackGroundPink(sView, CellPath_3.CellTemplate.RowIndex - 1, CellPath_3.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                HTKKFile.SetNodeBackGroundPink(sView, CellPath_4.CellTemplate.RowIndex - 1, CellPath_4.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                HTKKFile.SetNodeBackGroundPink(sView, CellPath_5.CellTemplate.RowIndex - 1, CellPath_5.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                HTKKFile.SetNodeBackGroundPink(sView, CellPath_6.CellTemplate.RowIndex - 1, CellPath_6.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                HTKKFile.SetNodeBackGroundPink(sView, CellPath_7.CellTemplate.RowIndex - 1, CellPath_7.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                HTKKFile.SetNodeBackGroundPink(sView, CellPath_8.CellTemplate.RowIndex - 1, CellPath_8.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
                // The warning level becomes 2 regardless of the value passed in.
                iwarningColor = 2;
            }
            else
            {
                // Clears any earlier marks on all seven cells so that a fixed sheet shows no stale
                // warnings.
                HTKKFile.RemoveValidate(sView, CellPath_2.CellTemplate.RowIndex - 1, CellPath_2.CellTemplate.ColIndex - 1, true);
                HTKKFile.RemoveValidate(sView, CellPath_3.CellTemplate.RowIndex - 1, CellPath_3.CellTemplate.ColIndex - 1, true);
                HTKKFile.RemoveValidate(sView, CellPath_4.CellTemplate.RowIndex - 1, CellPath_4.CellTemplate.ColIndex - 1, true);
                HTKKFile.RemoveValidate(sView, CellPath_5.CellTemplate.RowIndex - 1, CellPath_5.CellTemplate.ColIndex - 1, true);
                HTKKFile.RemoveValidate(sView, CellPath_6.CellTemplate.RowIndex - 1, CellPath_6.CellTemplate.ColIndex - 1, true);
                HTKKFile.RemoveValidate(sView, CellPath_7.CellTemplate.RowIndex - 1, CellPath_7.CellTemplate.ColIndex - 1, true);
                HTKKFile.RemoveValidate(sView, CellPath_8.CellTemplate.RowIndex - 1, CellPath_8.CellTemplate.ColIndex - 1, true);
            }
            // Returns either the untouched input level or 2.
            return iwarningColor;
        }

        /// <summary>
        /// Gives one less than the current year on the local clock, read fresh on each call.
        /// </summary>
        public int GetDefaultYear()
        {
            return DateTime.Now.Year - 1;
        }

        /// <summary>
        /// Writes the period's TieuMucHachToanVal into the tieuMucHachToan element when both exist.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // The leading "//" searches the whole document that holds xmlNode, not just its
                // subtree, and only the first match in document order is updated.
                XmlNode tieuMuc = xmlNode.SelectSingleNode("//tieuMucHachToan");
                // A missing element or a null or empty value leaves the XML unchanged, so any text
                // already in the node stays in place.
                if (tieuMuc != null && !string.IsNullOrEmpty(PeriodInfo.TieuMucHachToanVal))
                {
                    tieuMuc.InnerText = PeriodInfo.TieuMucHachToanVal;
                }
            }
            catch (Exception ex)
            {
                // Logs under this method's name and then rethrows, so the caller still sees the
                // failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Reacts only to a click at row 9, column 1 and ignores every other cell.
        /// </summary>
        public void ButtonClick_12(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Both indices must match exactly, so a click on the same row in any other column
                // does nothing.
                if (idxRow == 9 && idxCol == 1)
                {
                    // Hands the workbook file name to ShowBangKe, which opens the matching list
                    // for this form.
                    ShowBangKe("Bangke_03_7.xls");
                }
            }
            catch (Exception ex)
            {
                // Failures from ShowBangKe are logged with this method's name and then passed on
                // to the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
