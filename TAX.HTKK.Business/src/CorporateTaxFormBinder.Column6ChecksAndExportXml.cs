/*
 * Validates a column-6 block on a tax appendix sheet, writes one value into export XML, and
 * responds to a button click on the sheet. Each of the two check methods reads seven amounts from
 * column V on the rows of fixed template cells. If none is positive, it marks those cells pink
 * with message E_88 and returns warning level 2. Otherwise it clears their validation and returns
 * the caller's level unchanged. The two checks differ only in the path prefix used to locate the
 * cells.
 */
using System;
using System.Windows.Forms;
using System.Xml;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;


namespace TAX.HTKK.Business
{
    public partial class CorporateTaxFormBinder
    {
        /// <summary>
        /// Each Find looks up a template cell by its full path and returns null when the path is
        /// absent, so every path below must exist in StaticCells or the later RowIndex access
        /// throws. Its result is the caller's iwarningColor, or 2 when the block is empty.
        /// </summary>
        private static int CheckTongCot6MucIIIP1P3(int iwarningColor, FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sheetInfo)
        {
            // header resolves the same path as headerP1_1, so the first pink mark and the first
            // RemoveValidate land on that cell through header.
            HTKKCMCCellInfo header = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_1/ct06"));
            HTKKCMCCellInfo coMucI = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_1/ct06"));

            HTKKCMCCellInfo headerP1_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_1/ct06"));
            HTKKCMCCellInfo headerP1_2 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_4/ct06"));
            HTKKCMCCellInfo headerP1_3 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_6/ct06"));
            HTKKCMCCellInfo headerP1_4 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_7/ct06"));
            HTKKCMCCellInfo headerP1_5 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_9/ct06"));

            HTKKCMCCellInfo headerP3_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_1/ct06"));
            HTKKCMCCellInfo headerP3_2 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_2/ct06"));

            bool hasValue = false;
            // Only the row comes from each template cell; the amount is read from column V of that
            // row. RowIndex and ColumnLettersToIndex are one-based, so 1 is subtracted for the
            // zero-based SheetView indexes; a template row of 10 reads sheet row 9. The || chain
            // stops at the first amount above zero, and a zero or negative amount counts as no
            // value.
            if (ConvertHelpers.ToNumber(sView.Cells[headerP1_1.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                || ConvertHelpers.ToNumber(sView.Cells[headerP1_2.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                || ConvertHelpers.ToNumber(sView.Cells[headerP1_3.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                || ConvertHelpers.ToNumber(sView.Cells[headerP1_4.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                || ConvertHelpers.ToNumber(sView.Cells[headerP1_5.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                || ConvertHelpers.ToNumber(sView.Cells[headerP3_1.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                || ConvertHelpers.ToNumber(sView.Cells[headerP3_2.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0)
            {
                hasValue = true;
            }

            if (!hasValue)
            {
                // All seven rows are flagged together, each with the same E_88 message, so the
                // user sees the whole block as needing at least one positive amount.
                HTKKFile.SetNodeBackGroundPink(sView, header.CellTemplate.RowIndex - 1, header.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, headerP1_2.CellTemplate.RowIndex - 1, headerP1_2.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, headerP1_3.CellTemplate.RowIndex - 1, headerP1_3.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, headerP1_4.CellTemplate.RowIndex - 1, headerP1_4.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, headerP1_5.CellTemplate.RowIndex - 1, headerP1_5.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, headerP3_1.CellTemplate.RowIndex - 1, headerP3_1.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, headerP3_2.CellTemplate.RowIndex - 1, headerP3_2.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));

                // Level 2 overrides whatever level the caller passed in; in the else branch the
                // incoming level is returned untouched.
                iwarningColor = 2;
            }
            else
            {
                // Clearing all seven cells removes pink marks left by an earlier failed run, so a
                // corrected block stops showing the warning.
                HTKKFile.RemoveValidate(sView, header.CellTemplate.RowIndex - 1, header.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, headerP1_2.CellTemplate.RowIndex - 1, headerP1_2.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, headerP1_3.CellTemplate.RowIndex - 1, headerP1_3.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, headerP1_4.CellTemplate.RowIndex - 1, headerP1_4.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, headerP1_5.CellTemplate.RowIndex - 1, headerP1_5.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, headerP3_1.CellTemplate.RowIndex - 1, headerP3_1.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, headerP3_2.CellTemplate.RowIndex - 1, headerP3_2.CellTemplate.ColIndex - 1);
            }
            return iwarningColor;
        }

        /// <summary>
        /// Same rule and same seven row positions as CheckTongCot6MucIIIP1P3, but every path uses
        /// the PL_GDLK2-01 prefix, so it applies to sheets whose template cells carry that prefix.
        /// The return value is the caller's iwarningColor, or 2 when the block is empty.
        /// </summary>
        private static int CheckTongCot6MucIVP1P3_ND132(int iwarningColor, FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sheetInfo)
        {
            HTKKCMCCellInfo header = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"));
            HTKKCMCCellInfo coMucI = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"));

            HTKKCMCCellInfo headerP1_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"));
            HTKKCMCCellInfo headerP1_2 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_4/ct06"));
            HTKKCMCCellInfo headerP1_3 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_6/ct06"));
            HTKKCMCCellInfo headerP1_4 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_7/ct06"));
            HTKKCMCCellInfo headerP1_5 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_9/ct06"));

            HTKKCMCCellInfo headerP3_1 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"));
            HTKKCMCCellInfo headerP3_2 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_2/ct06"));

            bool hasValue = false;
            // As above, column V is read on each template row, and the first positive amount ends
            // the test.
            if (ConvertHelpers.ToNumber(sView.Cells[headerP1_1.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                || ConvertHelpers.ToNumber(sView.Cells[headerP1_2.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                || ConvertHelpers.ToNumber(sView.Cells[headerP1_3.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                || ConvertHelpers.ToNumber(sView.Cells[headerP1_4.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                || ConvertHelpers.ToNumber(sView.Cells[headerP1_5.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                || ConvertHelpers.ToNumber(sView.Cells[headerP3_1.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0
                || ConvertHelpers.ToNumber(sView.Cells[headerP3_2.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0)
            {
                hasValue = true;
            }

            // With no positive amount, the same seven cells are marked with E_88.
            if (!hasValue)
            {
                HTKKFile.SetNodeBackGroundPink(sView, header.CellTemplate.RowIndex - 1, header.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, headerP1_2.CellTemplate.RowIndex - 1, headerP1_2.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, headerP1_3.CellTemplate.RowIndex - 1, headerP1_3.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, headerP1_4.CellTemplate.RowIndex - 1, headerP1_4.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, headerP1_5.CellTemplate.RowIndex - 1, headerP1_5.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, headerP3_1.CellTemplate.RowIndex - 1, headerP3_1.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, headerP3_2.CellTemplate.RowIndex - 1, headerP3_2.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));

                // An empty block raises the result to 2 regardless of the incoming level.
                iwarningColor = 2;
            }
            else
            {
                // A filled block clears any earlier marks on the seven cells.
                HTKKFile.RemoveValidate(sView, header.CellTemplate.RowIndex - 1, header.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, headerP1_2.CellTemplate.RowIndex - 1, headerP1_2.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, headerP1_3.CellTemplate.RowIndex - 1, headerP1_3.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, headerP1_4.CellTemplate.RowIndex - 1, headerP1_4.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, headerP1_5.CellTemplate.RowIndex - 1, headerP1_5.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, headerP3_1.CellTemplate.RowIndex - 1, headerP3_1.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, headerP3_2.CellTemplate.RowIndex - 1, headerP3_2.CellTemplate.ColIndex - 1);
            }
            return iwarningColor;
        }

        public int GetDefaultYear()
        {
            // Uses the local clock and returns the year before the current one; a run in year N
            // gives N-1.
            return DateTime.Now.Year - 1;
        }

        /// <summary>
        /// Copies the period's TieuMucHachToanVal into the export XML, leaving the document
        /// unchanged when there is nothing to write.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // The leading // makes the XPath search the whole owner document from its root,
                // not only below xmlNode, and SelectSingleNode takes the first match in document
                // order.
                XmlNode tMtHachToan = xmlNode.SelectSingleNode("//tieuMucHachToan");
                // When the node is missing or the period value is null or empty, the existing text
                // is kept as it is.
                if (tMtHachToan != null && !string.IsNullOrEmpty(PeriodInfo.TieuMucHachToanVal))
                    tMtHachToan.InnerText = PeriodInfo.TieuMucHachToanVal;
            }
            catch (Exception ex)
            {
                // The failure is logged under this method's name and then passed on to the caller,
                // so a logging call does not swallow the error.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        /// <summary>
        /// Handles a click on the spread by its sheet coordinates. Only row 9, column 1 has an
        /// action here; a click on any other cell leaves the method without effect.
        /// </summary>
        public void ButtonClick_12(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                //Bảng kê 03-7/NCKT-TNDN
                if (idxRow == 9 && idxCol == 1)
                {
                    // The listing is opened by its workbook file name through ShowBangKe, which
                    // lives on this class.
                    ShowBangKe("Bangke_03_7.xls");
                }
              
            }
            catch (Exception ex)
            {
                // As in ExportXML_0, the exception is logged with this method's name and rethrown
                // to the caller.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
