/*
 * Validates a group of column-6 cells on a corporate tax form sheet and supplies small form hooks.
 * The two check methods find seven static cells by path and read the numeric value in column V of
 * each cell's row. If none is positive, they flag all seven with the E_88 message; otherwise they
 * clear the seven cells' validation marks. Each returns the warning level the caller threads
 * through successive checks, and the two variants differ only in the path prefix of the appendix
 * they inspect. The other members pick a default year, copy a period value into exported XML and
 * open a listing workbook from a button click.
 */
using System;
using System.Reflection;
using System.Xml;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
namespace TAX.HTKK.Business
{
	public partial class CorporateTaxForm03Binder
	{
		/// <summary>
		/// Returns iwarningColor unchanged when at least one of the seven rows has a positive
		/// column V value, or 2 when none does. The sheet's highlight state is updated as a side
		/// effect, so the caller must carry the returned value forward rather than keep its own
		/// copy.
		/// </summary>
		private static int CheckTongCot6MucIIIP1P3(int iwarningColor, SheetView sView, HTKKCMCSheetInfo sheetInfo)
		{
			// Each lookup matches the full path string exactly. The code subtracts one from
			// template and column-letter indexes whenever it addresses sheet cells.
			HTKKCMCCellInfo iv1Row1Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_1/ct06"));
			// Resolves the same path as iv1Row1Cell. It is used only to pick the row for the value
			// test, while iv1Row1Cell supplies the cell that gets highlighted or cleared.
			HTKKCMCCellInfo iv1Row1ValueCell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_1/ct06"));
			HTKKCMCCellInfo iv1Row4Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_4/ct06"));
			HTKKCMCCellInfo iv1Row6Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_6/ct06"));
			HTKKCMCCellInfo iv1Row7Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_7/ct06"));
			HTKKCMCCellInfo iv1Row9Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_1/Dong_9/ct06"));
			HTKKCMCCellInfo iv3Row1Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_1/ct06"));
			HTKKCMCCellInfo iv3Row2Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_01_ND20/Muc_IV/IV_3/Dong_2/ct06"));
			bool hasValue = false;
			// The else-if chain stops at the first row whose column V value exceeds zero, testing
			// IV_1 rows 1, 4, 7, 9 and 6, then IV_3 rows 2 and 1. Only the row comes from each
			// template, and the column is always V, not the cell's own column. Example: V values
			// 0, 0 and 5 in the first three tested rows set hasValue at Dong_7, and the remaining
			// four rows are never read. Zero and negative values count as empty.
			if (ConvertHelpers.ToNumber(sView.Cells[iv1Row1ValueCell.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0m)
			{
				hasValue = true;
			}
			else if (ConvertHelpers.ToNumber(sView.Cells[iv1Row4Cell.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0m)
			{
				hasValue = true;
			}
			else if (ConvertHelpers.ToNumber(sView.Cells[iv1Row7Cell.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0m)
			{
				hasValue = true;
			}
			else if (ConvertHelpers.ToNumber(sView.Cells[iv1Row9Cell.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0m)
			{
				hasValue = true;
			}
			else if (ConvertHelpers.ToNumber(sView.Cells[iv1Row6Cell.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0m)
			{
				hasValue = true;
			}
			else if (ConvertHelpers.ToNumber(sView.Cells[iv3Row2Cell.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0m)
			{
				hasValue = true;
			}
			else if (ConvertHelpers.ToNumber(sView.Cells[iv3Row1Cell.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0m)
			{
				hasValue = true;
			}
			// The outcome applies to the whole group: all seven cells are flagged together or
			// cleared together, never one by one.
			if (!hasValue)
			{
				// Marks each cell at its own template column, not column V, with the E_88 message.
				// The trailing 0 argument is the same for every cell.
				HTKKFile.SetNodeBackGroundPink(sView, iv1Row1Cell.CellTemplate.RowIndex - 1, iv1Row1Cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
				HTKKFile.SetNodeBackGroundPink(sView, iv1Row4Cell.CellTemplate.RowIndex - 1, iv1Row4Cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
				HTKKFile.SetNodeBackGroundPink(sView, iv1Row7Cell.CellTemplate.RowIndex - 1, iv1Row7Cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
				HTKKFile.SetNodeBackGroundPink(sView, iv1Row9Cell.CellTemplate.RowIndex - 1, iv1Row9Cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
				HTKKFile.SetNodeBackGroundPink(sView, iv1Row6Cell.CellTemplate.RowIndex - 1, iv1Row6Cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
				HTKKFile.SetNodeBackGroundPink(sView, iv3Row2Cell.CellTemplate.RowIndex - 1, iv3Row2Cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
				HTKKFile.SetNodeBackGroundPink(sView, iv3Row1Cell.CellTemplate.RowIndex - 1, iv3Row1Cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
				// Level 2 replaces whatever level the caller passed in.
				iwarningColor = 2;
			}
			else
			{
				// All seven are cleared, including cells whose own row holds zero, so marks left
				// by an earlier failing check disappear once any one row is filled.
				HTKKFile.RemoveValidate(sView, iv1Row1Cell.CellTemplate.RowIndex - 1, iv1Row1Cell.CellTemplate.ColIndex - 1, true);
				HTKKFile.RemoveValidate(sView, iv1Row4Cell.CellTemplate.RowIndex - 1, iv1Row4Cell.CellTemplate.ColIndex - 1, true);
				HTKKFile.RemoveValidate(sView, iv1Row7Cell.CellTemplate.RowIndex - 1, iv1Row7Cell.CellTemplate.ColIndex - 1, true);
				HTKKFile.RemoveValidate(sView, iv1Row9Cell.CellTemplate.RowIndex - 1, iv1Row9Cell.CellTemplate.ColIndex - 1, true);
				HTKKFile.RemoveValidate(sView, iv1Row6Cell.CellTemplate.RowIndex - 1, iv1Row6Cell.CellTemplate.ColIndex - 1, true);
				HTKKFile.RemoveValidate(sView, iv3Row2Cell.CellTemplate.RowIndex - 1, iv3Row2Cell.CellTemplate.ColIndex - 1, true);
				HTKKFile.RemoveValidate(sView, iv3Row1Cell.CellTemplate.RowIndex - 1, iv3Row1Cell.CellTemplate.ColIndex - 1, true);
			}
			// On the clearing path this is the caller's incoming level, so a warning raised by an
			// earlier check survives.
			return iwarningColor;
		}
		/// <summary>
		/// Runs the same test in the same order as CheckTongCot6MucIIIP1P3, but on PL_GDLK2-01
		/// paths instead of PL_01_ND20. A change to the rule has to be made in both methods.
		/// </summary>
		private static int CheckTongCot6MucIVP1P3_ND132(int iwarningColor, SheetView sView, HTKKCMCSheetInfo sheetInfo)
		{
			HTKKCMCCellInfo iv1Row1Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"));
			HTKKCMCCellInfo iv1Row1ValueCell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06"));
			HTKKCMCCellInfo iv1Row4Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_4/ct06"));
			HTKKCMCCellInfo iv1Row6Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_6/ct06"));
			HTKKCMCCellInfo iv1Row7Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_7/ct06"));
			HTKKCMCCellInfo iv1Row9Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_9/ct06"));
			HTKKCMCCellInfo iv3Row1Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06"));
			HTKKCMCCellInfo iv3Row2Cell = sheetInfo.StaticCells.Find((HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_2/ct06"));
			bool hasValue = false;
			if (ConvertHelpers.ToNumber(sView.Cells[iv1Row1ValueCell.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0m)
			{
				hasValue = true;
			}
			else if (ConvertHelpers.ToNumber(sView.Cells[iv1Row4Cell.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0m)
			{
				hasValue = true;
			}
			else if (ConvertHelpers.ToNumber(sView.Cells[iv1Row7Cell.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0m)
			{
				hasValue = true;
			}
			else if (ConvertHelpers.ToNumber(sView.Cells[iv1Row9Cell.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0m)
			{
				hasValue = true;
			}
			else if (ConvertHelpers.ToNumber(sView.Cells[iv1Row6Cell.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0m)
			{
				hasValue = true;
			}
			else if (ConvertHelpers.ToNumber(sView.Cells[iv3Row2Cell.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0m)
			{
				hasValue = true;
			}
			else if (ConvertHelpers.ToNumber(sView.Cells[iv3Row1Cell.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value, ".") > 0m)
			{
				hasValue = true;
			}
			if (!hasValue)
			{
				HTKKFile.SetNodeBackGroundPink(sView, iv1Row1Cell.CellTemplate.RowIndex - 1, iv1Row1Cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
				HTKKFile.SetNodeBackGroundPink(sView, iv1Row4Cell.CellTemplate.RowIndex - 1, iv1Row4Cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
				HTKKFile.SetNodeBackGroundPink(sView, iv1Row7Cell.CellTemplate.RowIndex - 1, iv1Row7Cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
				HTKKFile.SetNodeBackGroundPink(sView, iv1Row9Cell.CellTemplate.RowIndex - 1, iv1Row9Cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
				HTKKFile.SetNodeBackGroundPink(sView, iv1Row6Cell.CellTemplate.RowIndex - 1, iv1Row6Cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
				HTKKFile.SetNodeBackGroundPink(sView, iv3Row2Cell.CellTemplate.RowIndex - 1, iv3Row2Cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
				HTKKFile.SetNodeBackGroundPink(sView, iv3Row1Cell.CellTemplate.RowIndex - 1, iv3Row1Cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_88")), 0);
				iwarningColor = 2;
			}
			else
			{
				HTKKFile.RemoveValidate(sView, iv1Row1Cell.CellTemplate.RowIndex - 1, iv1Row1Cell.CellTemplate.ColIndex - 1, true);
				HTKKFile.RemoveValidate(sView, iv1Row4Cell.CellTemplate.RowIndex - 1, iv1Row4Cell.CellTemplate.ColIndex - 1, true);
				HTKKFile.RemoveValidate(sView, iv1Row7Cell.CellTemplate.RowIndex - 1, iv1Row7Cell.CellTemplate.ColIndex - 1, true);
				HTKKFile.RemoveValidate(sView, iv1Row9Cell.CellTemplate.RowIndex - 1, iv1Row9Cell.CellTemplate.ColIndex - 1, true);
				HTKKFile.RemoveValidate(sView, iv1Row6Cell.CellTemplate.RowIndex - 1, iv1Row6Cell.CellTemplate.ColIndex - 1, true);
				HTKKFile.RemoveValidate(sView, iv3Row2Cell.CellTemplate.RowIndex - 1, iv3Row2Cell.CellTemplate.ColIndex - 1, true);
				HTKKFile.RemoveValidate(sView, iv3Row1Cell.CellTemplate.RowIndex - 1, iv3Row1Cell.CellTemplate.ColIndex - 1, true);
			}
			return iwarningColor;
		}
		/// <summary>
		/// Reads the local clock, so the result is the year before the current calendar year and
		/// changes when the local year changes.
		/// </summary>
		public int GetDefaultYear()
		{
			return DateTime.Now.Year - 1;
		}
		/// <summary>
		/// Copies the period's TieuMucHachToanVal into the exported XML; no other part of the
		/// document is touched.
		/// </summary>
		public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
		{
			try
			{
				// The leading "//" searches the entire owner document, not just the subtree under
				// xmlNode, and takes the first match in document order.
				XmlNode tieuMucNode = xmlNode.SelectSingleNode("//tieuMucHachToan");
				// A missing element or a null or empty value leaves the existing text as it is
				// rather than blanking it.
				if (tieuMucNode != null && !string.IsNullOrEmpty(PeriodInfo.TieuMucHachToanVal))
				{
					tieuMucNode.InnerText = PeriodInfo.TieuMucHachToanVal;
				}
			}
			catch (Exception ex)
			{
				// Logs under the method name, then lets the exception propagate, so the caller's
				// export fails.
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		/// <summary>
		/// Reacts only to the button at row 9, column 1 by opening the listing workbook named
		/// below.
		/// </summary>
		public void ButtonClick_12(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
		{
			try
			{
				// Any other cell position passes through with no effect.
				if (idxRow == 9 && idxCol == 1)
				{
					ShowBangKe("Bangke_03_7.xls");
				}
			}
			catch (Exception ex)
			{
				// Same log-then-rethrow handling as ExportXML_0.
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
	}
}
