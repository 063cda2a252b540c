/*
 * Holds part of a form's logic over a FarPoint spreadsheet: a default-year helper, two static
 * checks on column ct06, an XML export hook and a cell-click handler. The two checks are the same
 * except for the path prefix they search for, PL_01_ND20 or PL_GDLK2-01. Each finds its cells in
 * the sheet metadata, tests column V on their rows, and then either marks the cells pink with
 * message E_88 or clears their validation. The warning level passes in and out by value, so a
 * caller running several checks must feed each returned value into the next. The export and click
 * members are instance methods that log any exception and rethrow it.
 */
using FarPoint.Win.Spread;
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win;
using Newtonsoft.Json.Linq;
using System.IO;
using Newtonsoft.Json;

namespace TAX.HTKK.Business
{
    public partial class Tndn03ViewNckt245 
    {
        /// <summary>
        /// Gives the calendar year before the one on the system clock, taken from local time when
        /// called, so the result changes at the local new year.
        /// </summary>
        public int GetDefaultYear()
        {
            return System.DateTime.Now.Year - 1;
        }
        /// <summary>
        /// Returns 2 if none of the seven rows has a positive value in column V; otherwise it
        /// returns the incoming warning level unchanged. The caller must assign the result, because
        /// the parameter is passed by value.
        /// </summary>
        private static int CheckTongCot6MucIIIP1P3(int iwarningColor, SheetView sView, HTKKCMCSheetInfo sheetInfo)
        {
            // Each lookup matches a full static-cell path exactly, so a path that differs by even
            // one character finds no cell and the later RowIndex access fails.
            var XuatBe01_Ct06 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_1/ct06"));
            var XuatBePAtm_Ct06 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_1/ct06"));
            var XuatPhVm_Ct06 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_1/ct06"));
            var TaiVCt_Ct06 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_4/ct06"));
            var CungCAt_Ct06 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_6/ct06"));
            var XuatBap_Ct06 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_7/ct06"));
            var VM_Ct06 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_9/ct06"));
            var TaiVBe_Ct06 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_1/ct06"));
            var XuatphS_Ct06 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_2/ct06"));

            bool Logic_03v = false;

            // The test reads column V on each found cell's row, not the cell's own template
            // column. Rows and columns take the same minus-one adjustment before indexing the
            // sheet. One positive value among the seven is enough: for example, 0, 0, 5, 0, 0, 0,
            // 0 sets the flag and clears all seven cells.
            if (ConvertHelpers.ToNumber(sView.Cells[XuatPhVm_Ct06.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                ConvertHelpers.ToNumber(sView.Cells[TaiVCt_Ct06.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                ConvertHelpers.ToNumber(sView.Cells[CungCAt_Ct06.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                ConvertHelpers.ToNumber(sView.Cells[XuatBap_Ct06.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                ConvertHelpers.ToNumber(sView.Cells[VM_Ct06.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                ConvertHelpers.ToNumber(sView.Cells[TaiVBe_Ct06.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                ConvertHelpers.ToNumber(sView.Cells[XuatphS_Ct06.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0)
            {
                Logic_03v = true;
            }
            // No positive value, including the case where all seven are zero, puts the same E_88
            // message on all seven ct06 cells, so every cell in the group shows the error
            // together.
            if (!Logic_03v)
            {
                // Pinking uses the template's own column index for each cell, which differs from
                // the V column used in the test above.
                HTKKFile.SetNodeBackGroundPink(sView, XuatPhVm_Ct06.CellTemplate.RowIndex - 1, XuatPhVm_Ct06.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, TaiVCt_Ct06.CellTemplate.RowIndex - 1, TaiVCt_Ct06.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, CungCAt_Ct06.CellTemplate.RowIndex - 1, CungCAt_Ct06.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, XuatBap_Ct06.CellTemplate.RowIndex - 1, XuatBap_Ct06.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, VM_Ct06.CellTemplate.RowIndex - 1, VM_Ct06.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, TaiVBe_Ct06.CellTemplate.RowIndex - 1, TaiVBe_Ct06.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, XuatphS_Ct06.CellTemplate.RowIndex - 1, XuatphS_Ct06.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));

                // The level is set directly to 2 rather than raised, so any earlier value is
                // replaced on this path.
                iwarningColor = 2;
            }
            else
            {
                // Validation is cleared on all seven cells together. An E_88 mark left by an
                // earlier run goes away as soon as any row has a positive V value.
                HTKKFile.RemoveValidate(sView, XuatPhVm_Ct06.CellTemplate.RowIndex - 1, XuatPhVm_Ct06.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, TaiVCt_Ct06.CellTemplate.RowIndex - 1, TaiVCt_Ct06.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, CungCAt_Ct06.CellTemplate.RowIndex - 1, CungCAt_Ct06.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, XuatBap_Ct06.CellTemplate.RowIndex - 1, XuatBap_Ct06.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, VM_Ct06.CellTemplate.RowIndex - 1, VM_Ct06.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, TaiVBe_Ct06.CellTemplate.RowIndex - 1, TaiVBe_Ct06.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, XuatphS_Ct06.CellTemplate.RowIndex - 1, XuatphS_Ct06.CellTemplate.ColIndex - 1);
            }

            // Unchanged when the group passes, so an earlier warning level from the caller carries
            // through.
            return iwarningColor;
        }

        /// <summary>
        /// Same logic as the PL_01_ND20 check, but it searches for paths under PL_GDLK2-01. Both
        /// methods must stay in step if the row set or message changes.
        /// </summary>
        private static int CheckTongCot6MucIVP1P3_ND132(int iwarningColor, SheetView sView, HTKKCMCSheetInfo sheetInfo)
        {
            var XuatBe01_Ct06 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"));
            var XuatBePAtm_Ct06 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"));
            var XuatPhVm_Ct06 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"));
            var TaiVCt_Ct06 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_4/ct06"));
            var CungCAt_Ct06 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_6/ct06"));
            var XuatBap_Ct06 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_7/ct06"));
            var VM_Ct06 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_9/ct06"));
            var TaiVBe_Ct06 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"));
            var XuatphS_Ct06 = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_2/ct06"));

            bool Logic_03v = false;

            // As in the other check, one positive value in column V on any of the seven rows
            // clears the whole group. Otherwise all seven are marked.
            if (ConvertHelpers.ToNumber(sView.Cells[XuatPhVm_Ct06.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                ConvertHelpers.ToNumber(sView.Cells[TaiVCt_Ct06.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                ConvertHelpers.ToNumber(sView.Cells[CungCAt_Ct06.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                ConvertHelpers.ToNumber(sView.Cells[XuatBap_Ct06.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                ConvertHelpers.ToNumber(sView.Cells[VM_Ct06.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                ConvertHelpers.ToNumber(sView.Cells[TaiVBe_Ct06.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0 ||
                ConvertHelpers.ToNumber(sView.Cells[XuatphS_Ct06.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0)
            {
                Logic_03v = true;
            }
            if (!Logic_03v)
            {
                HTKKFile.SetNodeBackGroundPink(sView, XuatPhVm_Ct06.CellTemplate.RowIndex - 1, XuatPhVm_Ct06.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, TaiVCt_Ct06.CellTemplate.RowIndex - 1, TaiVCt_Ct06.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, CungCAt_Ct06.CellTemplate.RowIndex - 1, CungCAt_Ct06.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, XuatBap_Ct06.CellTemplate.RowIndex - 1, XuatBap_Ct06.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, VM_Ct06.CellTemplate.RowIndex - 1, VM_Ct06.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, TaiVBe_Ct06.CellTemplate.RowIndex - 1, TaiVBe_Ct06.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));
                HTKKFile.SetNodeBackGroundPink(sView, XuatphS_Ct06.CellTemplate.RowIndex - 1, XuatphS_Ct06.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")));

                // The returned 2 replaces the incoming level, so the caller must take the return
                // value.
                iwarningColor = 2;
            }
            else
            {
                HTKKFile.RemoveValidate(sView, XuatPhVm_Ct06.CellTemplate.RowIndex - 1, XuatPhVm_Ct06.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, TaiVCt_Ct06.CellTemplate.RowIndex - 1, TaiVCt_Ct06.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, CungCAt_Ct06.CellTemplate.RowIndex - 1, CungCAt_Ct06.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, XuatBap_Ct06.CellTemplate.RowIndex - 1, XuatBap_Ct06.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, VM_Ct06.CellTemplate.RowIndex - 1, VM_Ct06.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, TaiVBe_Ct06.CellTemplate.RowIndex - 1, TaiVBe_Ct06.CellTemplate.ColIndex - 1);
                HTKKFile.RemoveValidate(sView, XuatphS_Ct06.CellTemplate.RowIndex - 1, XuatphS_Ct06.CellTemplate.ColIndex - 1);
            }

            // Returns the caller's level untouched when the group passes.
            return iwarningColor;
        }
        /// <summary>
        /// Writes the period's TieuMucHachToanVal into the tieuMucHachToan element of the export
        /// XML. The element is left as it was when the value is empty or the element is absent.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // Cập nhật thuộc tính Tiểu mục hạch toán
                var xmletieuMucHachToanVal = xmlNode.SelectSingleNode("//tieuMucHachToan");
                // The leading // makes the XPath search the whole owning document, not only
                // beneath xmlNode, and it takes the first match. The & operator evaluates both
                // operands, so the string test runs even when no node was found.
                if (xmletieuMucHachToanVal != null & !string.IsNullOrEmpty(PeriodInfo.TieuMucHachToanVal))
                {
                    xmletieuMucHachToanVal.InnerText = PeriodInfo.TieuMucHachToanVal;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The exception is logged under this method's name before it is rethrown, so
                // callers still see it.
                throw ex;
            }
        }
        /// <summary>
        /// Only the click at row 9, column 1 does anything; every other row and column pair is
        /// ignored, and the other parameters are not read.
        /// </summary>
        public void ButtonClick_12(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                if (idxRow == 9 && idxCol == 1)
                {                   
                    // Opens the named attached-list workbook. Any exception it raises is logged
                    // under this method's name and rethrown to the spreadsheet event caller.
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
