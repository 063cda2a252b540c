/*
 * Runs one tax-form sheet in a FarPoint spreadsheet. Per table it keeps the header rate text in
 * step with a rate code, writes a column U formula for each data row from column T, totals T and
 * U, and marks invalid cells during validation. The host calls the public handlers (bind, edit,
 * change, key press, import finish, validate, button click) with the spread control and the form
 * layout, and they edit cells only on sheet 0, using the tables in ToKhaiInfo.SheetInfos[0]. Two
 * XML catalogues feed it: GetDMHoaDonDT fills dicDMHoaDon, which the row handlers and Validate_0
 * index by column C text, while DMThueSuat and DMMaThueSuat re-read the rate catalogue on every
 * call. GetDMHoaDonDT must therefore run before any handler meets a non-empty column C, or those
 * lookups throw. Most handlers log and rethrow, while GetDMHoaDonDT, DMThueSuat, DMMaThueSuat,
 * FinishImportXML, UpdateFormula_0 and ShowBangKe log and swallow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using System.Reflection;

using Newtonsoft.Json;


using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread.Model;

// Common
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
namespace TAX.HTKK.Business
{
	public class AcDlHddt03Nckt300
	{
		// -------------------------------- KHAI BÁO BIẾN --------------------------------
		private Dictionary<string, string[]> dicDMHoaDon = new Dictionary<string, string[]>();
		private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
		/// <summary>
		/// Holds the cache that GetDMHoaDonDT returns. It maps the same key to itself, and its
		/// being non-empty is the only thing that makes later GetDMHoaDonDT calls skip reading the
		/// file.
		/// </summary>
		private Dictionary<string, string> dicDMHoaDonTmp = new Dictionary<string, string>();
		private Dictionary<string, string> dicThueSuatTmp = new Dictionary<string, string>();
		/// <summary>
		/// These give zero-based column indexes for Cells[...]. ColumnLettersToIndex gives the
		/// one-based column number, which the handlers use unchanged when they compare it with the
		/// one-based iCol they receive, and minus one when they index Cells.
		/// </summary>
		private int idxCol_C { get { return HTKKFile.ColumnLettersToIndex("C") - 1; } }
		private int idxCol_I { get { return HTKKFile.ColumnLettersToIndex("I") - 1; } }
		private int idxCol_J { get { return HTKKFile.ColumnLettersToIndex("J") - 1; } }
        private int idxCol_K { get { return HTKKFile.ColumnLettersToIndex("K") - 1; } }
        private int idxCol_L { get { return HTKKFile.ColumnLettersToIndex("L") - 1; } }
        private int idxCol_M { get { return HTKKFile.ColumnLettersToIndex("M") - 1; } }
        private int idxCol_O { get { return HTKKFile.ColumnLettersToIndex("O") - 1; } }
        private int idxCol_T { get { return HTKKFile.ColumnLettersToIndex("T") - 1; } }
        private int idxCol_U { get { return HTKKFile.ColumnLettersToIndex("U") - 1; } }
        private int idxCol_Y { get { return HTKKFile.ColumnLettersToIndex("Y") - 1; } }
        /// <summary>
        /// These are positions in tableInfo.Header.StaticCells. Position 1 is the rate text cell, 6
        /// the rate value cell used when the code is KHAC, 4 the rate code cell, and 5 the code
        /// cell read back after XML import. Positions 0, 2 and 3 are used directly elsewhere, for
        /// the import row and for the two table subtotals.
        /// </summary>
        private int idxCellThueSuat = 1;
        private int idxCellGiaTriThueSuat = 6;
        private int idxCellMaThueSuat = 4;
        private int idxCellMaThueSuatKxXml = 5;
        /// <summary>
        /// Validate_0 matches these against the Path of each entry in sheetInfo.StaticCells to find
        /// the DDanh and NLap cells. If the layout has no cell with either path, Find returns null
        /// and validation throws into its catch.
        /// </summary>
        private string pathCellDiaDanh = "TKhai/DLTKhai/TTChung/DDanh";
        private string pathCellNgayLap = "TKhai/DLTKhai/TTChung/NLap";
        /// <summary>
        /// Holds the last one-based row that SetLaiDoRong handled. The starting value -1 matches no
        /// row, so the first call always applies a cell type.
        /// </summary>
        private int irowForcus = -1;
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
			try
			{
                // Only the first sheet layout is used, and each of its tables carries its own set
                // of rate header cells.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
				for (int i = 0; i < sheetInfo.Tables.Count; i++)
                {
					HTKKCMCTableInfo tableInfo = sheetInfo.Tables[i];
					int idxRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;

                    // Header RowIndex and ColIndex are one-based, which is why every Cells access
                    // below subtracts one from them.
                    int idxRow_ThueSuat = tableInfo.Header.StaticCells[idxCellThueSuat].CellTemplate.RowIndex;
                    int idxCol_ThueSuat = tableInfo.Header.StaticCells[idxCellThueSuat].CellTemplate.ColIndex;
                    int idxRow_GiaTriThueSuat = tableInfo.Header.StaticCells[idxCellGiaTriThueSuat].CellTemplate.RowIndex;
                    int idxCol_GiaTriThueSuat = tableInfo.Header.StaticCells[idxCellGiaTriThueSuat].CellTemplate.ColIndex;
                    int idxRow_MaThueSuat = tableInfo.Header.StaticCells[idxCellMaThueSuat].CellTemplate.RowIndex;
                    int idxCol_MaThueSuat = tableInfo.Header.StaticCells[idxCellMaThueSuat].CellTemplate.ColIndex;
                    // The catalogue is re-read from disk for each table and maps rate text to rate
                    // code. If loading fails it returns null, and the Count check below then
                    // throws into the catch.
                    Dictionary<string, string> arrDMThueSuat = DMThueSuat();
                    string gtThueSuat = ConvertHelpers.ConvertToString(sView.Cells[idxRow_GiaTriThueSuat - 1, idxCol_GiaTriThueSuat - 1].Value);
                    string thueSuat = sView.Cells[idxRow_ThueSuat - 1, idxCol_ThueSuat - 1].Text;
                    string maThueSuat = "";
                    // An empty rate text or an empty catalogue leaves the code empty, which falls
                    // into the locked-text branch. A rate text that is missing from the catalogue
                    // makes the indexer throw.
                    if (thueSuat != null && thueSuat.Equals("") == false && arrDMThueSuat.Count > 0)
                    {
                        maThueSuat = arrDMThueSuat[thueSuat];
                    }
                    // The code is written on the rate text's row, but in the code cell's column.
                    sView.Cells[idxRow_ThueSuat - 1, idxCol_MaThueSuat - 1].Text = maThueSuat;
                    // Only KHAC lets the user type a rate. The value cell becomes an unlocked
                    // number cell limited to 0–99 with two decimals. Every other code, including
                    // an empty one, locks the cell as plain text.
                    if (maThueSuat.Equals("KHAC"))
                    {
                        sView.Cells[idxRow_GiaTriThueSuat - 1, idxCol_GiaTriThueSuat - 1].Locked = false;
                        NumberCellType numCellType = new NumberCellType();
                        numCellType.MinimumValue = System.Convert.ToDouble(0);
                        numCellType.MaximumValue = System.Convert.ToDouble(99);
                        numCellType.DecimalPlaces = System.Convert.ToInt32(2);
                        sView.Cells[idxRow_GiaTriThueSuat - 1, idxCol_GiaTriThueSuat - 1].CellType = numCellType;
                    }
                    else
                    {
                        sView.Cells[idxRow_GiaTriThueSuat - 1, idxCol_GiaTriThueSuat - 1].Locked = true;
                        TextCellType txtType = new TextCellType();
                        sView.Cells[idxRow_GiaTriThueSuat - 1, idxCol_GiaTriThueSuat - 1].CellType = txtType;
                    }
                }
                // The result of ArrayCellId is used with element 1 as the row and element 0 as the
                // column.
                int[] arrCellId = GeneralFunctions.ArrayCellId("J_5");
                sView.Cells[arrCellId[1], arrCellId[0]].Text = PeriodInfo.LanXuatBan;
            }
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
        }
        
        /// <summary>
        /// Handles each edit of a cell, with iRow and iCol one-based. For every table it reacts to
        /// four cases: the rate text cell, the rate value cell, a column T cell in the data rows,
        /// and a column C cell in the data rows. Each case rewrites formulas or cell types, and the
        /// sheet is recalculated once at the end so that the new U formulas produce values.
        /// </summary>
        public void CellEditchange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
			try
			{
                FarPoint.Win.Spread.SheetView currentSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // These locals keep the one-based column numbers so they compare directly with
                // iCol, and they need minus one when indexing Cells.
                int indexThueSuat = HTKKFile.ColumnLettersToIndex("C");
                int indexKyHieuHD = HTKKFile.ColumnLettersToIndex("I");
                int indexKyHieuSoHD = HTKKFile.ColumnLettersToIndex("J");
                int indexA = HTKKFile.ColumnLettersToIndex("AF");
                int indexB = HTKKFile.ColumnLettersToIndex("AG");
                // This runs before the table loop so that column I's length limit follows the
                // edited row's column C entry.
                SetLaiDoRong(currentSheet, (int)iRow);
                Dictionary<string, string> arrDMThueSuat = DMThueSuat();

                for (int i = 0; i < sheetInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[i];
                    int idxRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    // idxRowEnd is the zero-based last data row, one row for each RowsValues
                    // entry. An empty table gives an end before the start, so no row can match the
                    // range checks.
                    int idxRowEnd = idxRowStart + tableInfo.RowsValues.Count - 1;
                    int idxRow_ThueSuat = tableInfo.Header.StaticCells[idxCellThueSuat].CellTemplate.RowIndex;
                    int idxCol_ThueSuat = tableInfo.Header.StaticCells[idxCellThueSuat].CellTemplate.ColIndex;
                    int idxRow_GiaTriThueSuat = tableInfo.Header.StaticCells[idxCellGiaTriThueSuat].CellTemplate.RowIndex;
                    int idxCol_GiaTriThueSuat = tableInfo.Header.StaticCells[idxCellGiaTriThueSuat].CellTemplate.ColIndex;
                    int idxRow_MaThueSuat = tableInfo.Header.StaticCells[idxCellMaThueSuat].CellTemplate.RowIndex;
                    int idxCol_MaThueSuat = tableInfo.Header.StaticCells[idxCellMaThueSuat].CellTemplate.ColIndex;
                    string gtThueSuat = "";
                    string thueSuat = "";
                    string maThueSuat = "";
                    // The header value and rate text are read for every table on every edit, even
                    // when the edited cell is unrelated, so the formulas below always use the
                    // current header state.
                    gtThueSuat = ConvertHelpers.ConvertToString(currentSheet.Cells[idxRow_GiaTriThueSuat - 1, idxCol_GiaTriThueSuat - 1].Value);
                    thueSuat = currentSheet.Cells[idxRow_ThueSuat - 1, idxCol_ThueSuat - 1].Text;
                    // The indexer throws when the rate text is not in the catalogue, and the catch
                    // logs and rethrows. An empty rate cell leaves the code empty.
                    if (!string.IsNullOrEmpty(thueSuat)) maThueSuat = arrDMThueSuat[thueSuat];

                    if (iRow == idxRow_ThueSuat && iCol == idxCol_ThueSuat)
                    {
                        currentSheet.Cells[idxRow_ThueSuat - 1, indexA - 1].Text = maThueSuat;
                        if (maThueSuat.Equals("KHAC"))
                        {
                            // With KHAC the cell is unlocked as a 0–99 number cell and reset to 0,
                            // so the rate starts at zero until the user types one.
                            currentSheet.Cells[(int)iRow - 1, indexKyHieuHD - 1].Locked = false;
                            NumberCellType numCellType = new NumberCellType();
                            numCellType.MinimumValue = System.Convert.ToDouble(0);
                            numCellType.MaximumValue = System.Convert.ToDouble(99);
                            numCellType.DecimalPlaces = System.Convert.ToInt32(2);
                            currentSheet.Cells[(int)iRow - 1, indexKyHieuHD - 1].CellType = numCellType;
                            currentSheet.Cells[(int)iRow - 1, indexKyHieuHD - 1].Value = 0;
                        }
                        else
                        {
                            // For any other code the cell is locked, turned into a text cell and
                            // cleared.
                            currentSheet.Cells[(int)iRow - 1, indexKyHieuHD - 1].Locked = true;
                            TextCellType txtType = new TextCellType();
                            currentSheet.Cells[(int)iRow - 1, indexKyHieuHD - 1].CellType = txtType;
                            currentSheet.Cells[(int)iRow - 1, indexKyHieuHD - 1].Text = "";
                        }

                        // Formula row numbers are one-based A1 references, so the zero-based
                        // idxRowStart + j gets +1. Example: with idxRowStart 9, j 0 and code 8%,
                        // the formula is ROUND(8/100*T10,0). If T10 holds 1,234,567, that is
                        // 98,765.36, which rounds to 98,765.
                        for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                        {
                            string formular = "";
                            // The codes 0%, KCT and KKKNT, and any code not listed, all give zero
                            // tax by multiplying T by 0. The cell still references T, so it stays
                            // a formula.
                            if (maThueSuat.Equals("0%") || maThueSuat.Equals("KCT") || maThueSuat.Equals("KKKNT"))
                            {
                                formular = "0*T" + (idxRowStart + j + 1);
                            }
                            else if (maThueSuat.Equals("5%"))
                            {
                                formular = "ROUND(5/100*T" + (idxRowStart + j + 1) + ",0)";
                            }
                            else if (maThueSuat.Equals("8%"))
                            {
                                formular = "ROUND(8/100*T" + (idxRowStart + j + 1) + ",0)";
                            }
                            else if (maThueSuat.Equals("10%"))
                            {
                                formular = "ROUND(10/100*T" + (idxRowStart + j + 1) + ",0)";
                            }
                            else if (maThueSuat.Equals("KHAC"))
                            {
                                // An empty value becomes 0 so the formula text still parses.
                                // Otherwise the value text is inserted exactly as it stands.
                                if ("".Equals(gtThueSuat)) gtThueSuat = "0";
                                formular = "ROUND(" + gtThueSuat + "/100*T" + (idxRowStart + j + 1) + ",0)";
                            }
                            else
                            {
                                formular = "0*T" + (idxRowStart + j + 1);
                            }
                            currentSheet.Cells[idxRowStart + j, idxCol_U].Formula = formular;
                        }
                    }

                    // This case handles a change of the rate value. Every data row formula is
                    // rebuilt from the typed value without checking the code. Example: a value
                    // whose text is 7.5 gives ROUND(7.5/100*T12,0) for row 12.
                    if (iRow == idxRow_GiaTriThueSuat && iCol == idxCol_GiaTriThueSuat)
                    {
                        for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                        {
                            string formular = "";

                            if (gtThueSuat.Equals(""))
                            {
                                gtThueSuat = "0";
                            }

                            formular = "ROUND(" + gtThueSuat + "/100*T" + (idxRowStart + j + 1) + ",0)";

                            currentSheet.Cells[idxRowStart + j, idxCol_U].Formula = formular;
                        }
                    }

                    // This case handles a change in column T of a data row. Only that row's U
                    // formula is rebuilt, and iRow is used directly as the A1 row number because
                    // it is already one-based. An empty rate text gives 0*T.
                    if ((iRow >= (idxRowStart + 1)) && (iRow <= (idxRowEnd + 1)))
                    {
                        if (iCol == idxCol_T + 1)
                        {
                            string formular = "";
                            if (thueSuat.Equals("") == false)
                            {
                                if (maThueSuat.Equals("0%") || maThueSuat.Equals("KCT") || maThueSuat.Equals("KKKNT"))
                                {
                                    formular = "0*T" + iRow;
                                }
                                else if (maThueSuat.Equals("5%"))
                                {
                                    formular = "ROUND(5/100*T" + iRow + ",0)";
                                }
                                else if (maThueSuat.Equals("8%"))
                                {
                                    formular = "ROUND(8/100*T" + iRow + ",0)";
                                }
                                else if (maThueSuat.Equals("10%"))
                                {
                                    formular = "ROUND(10/100*T" + iRow + ",0)";
                                }
                                else if (maThueSuat.Equals("KHAC"))
                                {
                                    if ("".Equals(gtThueSuat)) gtThueSuat = "0";
                                    formular = "ROUND(" + gtThueSuat + "/100*T" + iRow + ",0)";
                                }
                                else
                                {
                                    formular = "0*T" + iRow;
                                }
                            }
                            else
                            {
                                formular = "0*T" + iRow;
                            }
                            currentSheet.Cells[(int)iRow - 1, idxCol_U].Formula = formular;
                        }
                    }

                    if ((iRow - 1 >= idxRowStart) && (iRow - 1 <= idxRowEnd))
                    {
                        if (iCol == indexThueSuat)
                        {
                            string cellText = currentSheet.Cells[(int)iRow - 1, indexThueSuat - 1].Text;
                            string mauSoHDSuDung = "";
                            // The indexer throws for a text that is not in dicDMHoaDon. That
                            // includes an emptied cell, unless the empty string is a key.
                            string[] arrValues = dicDMHoaDon[currentSheet.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                            if (arrValues.Length >= 3)
                            {
                                mauSoHDSuDung = arrValues[0];
                                currentSheet.Cells[(int)iRow - 1, indexKyHieuHD - 1].Text = arrValues[1];
                            }
                            else if (arrValues.Length == 2)
                            {
                                currentSheet.Cells[(int)iRow - 1, indexKyHieuHD - 1].Text = "";
                            }
                            if (mauSoHDSuDung.Equals("5"))
                            {
                                TextCellType textCell = new TextCellType();
                                textCell.WordWrap = true;
                                textCell.MaxLength = 12;
                                currentSheet.Cells[(int)iRow - 1, indexKyHieuHD - 1].CellType = textCell;
                            }
                            else {
                                TextCellType textCell = new TextCellType();
                                textCell.WordWrap = true;
                                textCell.MaxLength = 11;
                                currentSheet.Cells[(int)iRow - 1, indexKyHieuHD - 1].CellType = textCell;
                            }
                        }
                    }
                }

                // Recalculating once after all tables lets every formula set above produce its
                // value.
                currentSheet.Recalculate();
            }
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
        }

        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
			try
			{
                FarPoint.Win.Spread.SheetView currentSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                SetLaiDoRong(currentSheet, (int)iRow);
                string mstNBan = "";
                string[] temMauSo = new string[1];
                int indexThueSuat = HTKKFile.ColumnLettersToIndex("C");
                int indexKyHieuHD = HTKKFile.ColumnLettersToIndex("I");
                int indexKyHieuSoHD = HTKKFile.ColumnLettersToIndex("J");
                int indexGiaTriHHDV = HTKKFile.ColumnLettersToIndex("T");
                int indexThue = HTKKFile.ColumnLettersToIndex("U");

                // This is the column C text of the changed row, read once before the loop; it is
                // the key into dicDMHoaDon.
                string thueSuat = currentSheet.Cells[(int)iRow - 1, indexThueSuat - 1].Text;
                string mauSoHD = "";

                for (int i = 0; i < sheetInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[i];
                    int idxRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    int idxRowEnd = idxRowStart + tableInfo.RowsValues.Count - 1;
                    if ((iRow - 1 >= idxRowStart) && (iRow - 1 <= idxRowEnd))
                    {
                        // The lookup throws for a C text that is missing from dicDMHoaDon. The
                        // catch logs and rethrows, so an unknown C also stops the J formatting and
                        // the totals refresh.
                        if (!string.IsNullOrEmpty(thueSuat)) mauSoHD = dicDMHoaDon[thueSuat][0];

                        if (iCol == indexKyHieuSoHD)
                        {
                            string soHD = currentSheet.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                            currentSheet.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatKyHieu(soHD);
                        }
                    }
                }
                // The totals are recomputed across all tables, not only the table that holds the
                // edited row.
                if (iCol == indexGiaTriHHDV || iCol == indexThue || iCol == indexKyHieuHD)
                {
                    tinhGiaTriDongTong(winFpSpread, ToKhaiInfo);
                }
            }
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
        }

        /// <summary>
        /// Here idxRow and idxCol are treated as zero-based: they are compared with the zero-based
        /// idxRowStart and with column K minus one. Keys typed into column K of any data row on
        /// sheet 0 are passed to GeneralFunctions.CompareKeycode with argument 1, and every other
        /// cell is left alone.
        /// </summary>
        public void KeyPress(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
			try
			{
                FarPoint.Win.Spread.SheetView currentSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // In this handler the name points at column K, not at column J as the locals with
                // the same name do in the other handlers.
                int indexKyHieuSoHD = HTKKFile.ColumnLettersToIndex("K") - 1;

                if (idxSheet == 0)
                {
                    for (int i = 0; i < sheetInfo.Tables.Count; i++)
                    {
                        HTKKCMCTableInfo tableInfo = sheetInfo.Tables[i];
                        int idxRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                        int idxRowEnd = idxRowStart + tableInfo.RowsValues.Count - 1;
                        if (idxRow >= idxRowStart && idxRow <= idxRowEnd)
                        {
                            if (idxCol == indexKyHieuSoHD)
                            {
                                GeneralFunctions.CompareKeycode(e, 1);
                            }
                        }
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
        /// Check validate Dữ liệu tờ khai, đây là sự kiện bắt buộc có trong các tờ khai thuế
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="levelWarning"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                HTKKFile.deleteLogErrorBigData();
                bool isValid = true;
                // Validate_0 reads levelWarning[0] as its starting level, but it keeps its result
                // in a local and colours tab 0 itself. It adds nothing to the dictionary, so the
                // loop below sees only the entries present on entry.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

                //--Set mau cho Tabpage cha
                foreach (KeyValuePair<int, int> valueSetColor in levelWarning)
                {
                    int sheetView = valueSetColor.Key;
                    int levelcolor = valueSetColor.Value;
                    // An error turns a tab pink. A warning turns it yellow only while it is still
                    // white, so this loop never downgrades a pink tab.
                    if (levelcolor == ValidateBase.LEVEL_ERROR)
                        winFpSpread.TabStrip[sheetView].BackColor = Color.Pink;
                    else if (levelcolor == ValidateBase.LEVEL_WARNING && winFpSpread.TabStrip[sheetView].BackColor == Color.White)
                        winFpSpread.TabStrip[sheetView].BackColor = Color.Yellow;
                }
                // This always returns true. Errors appear only as cell marks and tab colours set
                // by Validate_0 and the loop below.
                return isValid;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Validate dữ liệu tờ khai trước khi chuyển dữ liệu đi
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="levelWarning"></param>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
			try
			{
                // Marks cells pink for errors or yellow for notes, each with a message taken from
                // the last sheet, and tracks the worst level in mesErr before colouring tab 0.
                // Each cell that is checked has its old mark cleared first, so a corrected cell
                // loses its colour on the next pass.
                FarPoint.Win.Spread.SheetView currentSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int mesErr = 0;
                // The level starts from the caller's value for sheet 0, or 0 when none is stored.
                // A level passed in therefore survives a pass that finds nothing new.
                levelWarning.TryGetValue(0, out mesErr);
                // The message texts come from column E, zero-based rows 14 to 22, of the last
                // sheet. postition is the general message used for required-field marks. mes8 is
                // read from row 16 and mes9 from row 15.
                string postition = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[14, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string mes8 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string mes9 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[15, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string mes10 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string mes11 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string mes12 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string mes13 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string mes14 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string mes15 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // Validate cho cả trang 1
                for (int i = 0; i < sheetInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[i];
                    int idxRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    // The array is sized from the row layout and reused for every row, so the
                    // layout needs at least 11 cells. Element 0 is never filled, and elements 1 to
                    // 10 hold columns C, I, J, K, L, M, O, T, U and Y. T and U are read as values
                    // and the rest as displayed text.
                    string[] rowValues = new string[tableInfo.RowsInfo.Cells.Count];

                    int idxRow_GiaTriThueSuat = tableInfo.Header.StaticCells[idxCellGiaTriThueSuat].CellTemplate.RowIndex;
                    int idxCol_GiaTriThueSuat = tableInfo.Header.StaticCells[idxCellGiaTriThueSuat].CellTemplate.ColIndex;
                    int idxRow_MaThueSuat = tableInfo.Header.StaticCells[idxCellMaThueSuat].CellTemplate.RowIndex;
                    int idxCol_MaThueSuat = tableInfo.Header.StaticCells[idxCellMaThueSuat].CellTemplate.ColIndex;
                    int idxRow_ThueSuat = tableInfo.Header.StaticCells[idxCellThueSuat].CellTemplate.RowIndex;
                    int idxCol_ThueSuat = tableInfo.Header.StaticCells[idxCellThueSuat].CellTemplate.ColIndex;
                    string gtri = currentSheet.Cells[idxRow_GiaTriThueSuat - 1, idxCol_GiaTriThueSuat - 1].Text;
                    string maThueSuat = currentSheet.Cells[idxRow_MaThueSuat - 1, idxCol_MaThueSuat - 1].Text;
                    string thueSuat = currentSheet.Cells[idxRow_ThueSuat - 1, idxCol_ThueSuat - 1].Text;
                    // The header rate text is required for each table. Header marks pass 0 as the
                    // last argument, where data rows pass j + 1.
                    if (string.IsNullOrEmpty(thueSuat))
                    {
                        HTKKFile.SetNodeBackGroundPink(currentSheet, idxRow_ThueSuat - 1, idxCol_ThueSuat - 1, postition, 0);
                        mesErr = ValidateBase.LEVEL_ERROR;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(currentSheet, idxRow_ThueSuat - 1, idxCol_ThueSuat - 1, false);
                    }

                    // The value cell's mark is always cleared here, then set again only when the
                    // code cell reads KHAC and the value converts to 0.
                    HTKKFile.RemoveValidate(currentSheet, idxRow_GiaTriThueSuat - 1, idxCol_GiaTriThueSuat - 1, false);
                    if (maThueSuat.Equals("KHAC"))
                    {
                        if (ConvertHelpers.ConvertToDouble(gtri) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(currentSheet, idxRow_GiaTriThueSuat - 1, idxCol_GiaTriThueSuat - 1, postition, 0);
                            mesErr = ValidateBase.LEVEL_ERROR;
                        }
                    }


                    for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                    {
                        rowValues[1] = ConvertHelpers.ConvertToString(currentSheet.Cells[idxRowStart + j, idxCol_C].Text); rowValues[2] = ConvertHelpers.ConvertToString(currentSheet.Cells[idxRowStart + j, idxCol_I].Text);
                        rowValues[3] = ConvertHelpers.ConvertToString(currentSheet.Cells[idxRowStart + j, idxCol_J].Text);
                        rowValues[4] = ConvertHelpers.ConvertToString(currentSheet.Cells[idxRowStart + j, idxCol_K].Text);
                        rowValues[5] = ConvertHelpers.ConvertToString(currentSheet.Cells[idxRowStart + j, idxCol_L].Text);
                        rowValues[6] = ConvertHelpers.ConvertToString(currentSheet.Cells[idxRowStart + j, idxCol_M].Text);
                        rowValues[7] = ConvertHelpers.ConvertToString(currentSheet.Cells[idxRowStart + j, idxCol_O].Text);
                        rowValues[8] = ConvertHelpers.ConvertToString(currentSheet.Cells[idxRowStart + j, idxCol_T].Value);
                        rowValues[9] = ConvertHelpers.ConvertToString(currentSheet.Cells[idxRowStart + j, idxCol_U].Value);
                        rowValues[10] = ConvertHelpers.ConvertToString(currentSheet.Cells[idxRowStart + j, idxCol_Y].Text);
                        bool haveToValid = GeneralFunctions.HaveToValidateRow(tableInfo.RowsInfo, rowValues);
						string mauSoHD = "";
						string kyHieuHD = "";
						string kyHieuSoHD = "";
						
						// Earlier marks are cleared on the seven checked columns before the row is
						// checked again. Columns M, U and Y get no marks from this loop.
						HTKKFile.RemoveValidate(currentSheet, idxRowStart + j, idxCol_C, false);
						HTKKFile.RemoveValidate(currentSheet, idxRowStart + j, idxCol_I, false);
						HTKKFile.RemoveValidate(currentSheet, idxRowStart + j, idxCol_J, false);
						HTKKFile.RemoveValidate(currentSheet, idxRowStart + j, idxCol_K, false);
						HTKKFile.RemoveValidate(currentSheet, idxRowStart + j, idxCol_L, false);
						HTKKFile.RemoveValidate(currentSheet, idxRowStart + j, idxCol_T, false);
						HTKKFile.RemoveValidate(currentSheet, idxRowStart + j, idxCol_O, false);

						// Thuế suất HHDV
						if (string.IsNullOrEmpty(rowValues[1]))
						{   // bắt buộc nhập 
							HTKKFile.SetNodeBackGroundPink(currentSheet, idxRowStart + j, idxCol_C, postition, j + 1);
							mesErr = ValidateBase.LEVEL_ERROR;
						}
						// Ký hiệu hóa đơn
						if (string.IsNullOrEmpty(rowValues[2]))
						{
							HTKKFile.SetNodeBackGroundPink(currentSheet, idxRowStart + j, idxCol_I, postition, j + 1);
							mesErr = ValidateBase.LEVEL_ERROR;
						}
                        else {
                            // Parts 0 and 1 of the column C entry give the type and the expected
                            // symbol. With C empty, both stay empty, and an unknown C throws.
                            if (!string.IsNullOrEmpty(rowValues[1]))
                            {
                                mauSoHD = dicDMHoaDon[rowValues[1]][0];

                                kyHieuHD = dicDMHoaDon[rowValues[1]][1];

                            }
                            if (mauSoHD.Equals("5")== false) {
                                string checkKH = GeneralFunctions.CheckMauSoHD(rowValues[2], mauSoHD, kyHieuHD);
                                if (checkKH.Equals("1"))
                                {
                                    HTKKFile.SetNodeBackGroundPink(currentSheet, idxRowStart + j, idxCol_I, mes8, j + 1);
                                    mesErr = ValidateBase.LEVEL_ERROR;
                                }
                                else if (checkKH.Equals("2"))
                                {
                                    // Example for result "2": a J ending in E passes, and gets a
                                    // yellow mes13 mark when CheckSoLienHDDT returns "3". A J that
                                    // is empty or does not end in E is marked pink with mes12.
                                    if (rowValues[3].Length > 0)
                                    {
                                        if (rowValues[3].Substring(rowValues[3].Length - 1).Equals("E"))
                                        {
                                            if (GeneralFunctions.CheckSoLienHDDT(rowValues[2], mauSoHD,kyHieuHD, rowValues[3]).Equals("3"))
                                            {
                                                // Yellow marks leave mesErr unchanged, so on their
                                                // own they never colour the tab.
                                                HTKKFile.SetNodeBackGroundYellow(currentSheet, idxRowStart + j, idxCol_I, mes13);
                                            }
                                        }
                                        else
                                        {
                                            HTKKFile.SetNodeBackGroundPink(currentSheet, idxRowStart + j, idxCol_I, mes12, j + 1);
                                            mesErr = ValidateBase.LEVEL_ERROR;
                                        }

                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(currentSheet, idxRowStart + j, idxCol_I, mes12, j + 1);
                                        mesErr = ValidateBase.LEVEL_ERROR;
                                    }
                                }
                                else
                                {
                                    // For other results, J is optional at this point; only an E
                                    // ending triggers the CheckSoLienHDDT note.
                                    if (rowValues[3].Length > 0)
                                    {
                                        if (rowValues[3].Substring(rowValues[3].Length - 1).Equals("E"))
                                        {
                                            if (GeneralFunctions.CheckSoLienHDDT(rowValues[2], mauSoHD,kyHieuHD, rowValues[3]).Equals("3"))
                                            {
                                                HTKKFile.SetNodeBackGroundYellow(currentSheet, idxRowStart + j, idxCol_I, mes13);
                                            }
                                        }

                                    }
                                        
                                  }
                            }
                             
                        }

						// Ký hiệu số hóa đơn
						if (string.IsNullOrEmpty(rowValues[3]))
						{
							HTKKFile.SetNodeBackGroundPink(currentSheet, idxRowStart + j, idxCol_J, postition, j + 1);
							mesErr = ValidateBase.LEVEL_ERROR;
						}
                        else {                          
                            if (!string.IsNullOrEmpty(rowValues[1]))
                            {
                                mauSoHD = dicDMHoaDon[rowValues[1]][0];                              
                            }
                            if (mauSoHD.Equals("5")== false) { 
                            string checkSo = GeneralFunctions.CheckSoHD(rowValues[3], mauSoHD);
                            if (checkSo.Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(currentSheet, idxRowStart + j, idxCol_J, mes9, j + 1);
                                mesErr = ValidateBase.LEVEL_ERROR;
                            }
                            else if (checkSo.Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(currentSheet, idxRowStart + j, idxCol_J, mes10, j + 1);
                                mesErr = ValidateBase.LEVEL_ERROR;
                            }
                        }
                        }

						// So hoa don tu
						if (string.IsNullOrEmpty(rowValues[4]))
						{
							// Column K is only required to be non-empty; no format check follows.
							HTKKFile.SetNodeBackGroundPink(currentSheet, idxRowStart + j, idxCol_K, postition, j + 1);
							mesErr = ValidateBase.LEVEL_ERROR;
						} 

						// Ngay lap hoa don
						if (string.IsNullOrEmpty(rowValues[5]))
						{
							HTKKFile.SetNodeBackGroundPink(currentSheet, idxRowStart + j, idxCol_L, postition, j + 1);
							mesErr = ValidateBase.LEVEL_ERROR;
						}
						else
						{
                            DateTime extractDate;
                            // The date must parse exactly as dd/MM/yyyy and must not fall before
                            // the fixed lower bound; failing either gives mes15. A valid date
                            // later than today's local date gives mes14. Example: a day-first
                            // value for tomorrow is marked pink with mes14, while a year-first
                            // value is marked pink with mes15.
                            if (HTKKFormater.IsDateTime(rowValues[5], "dd/MM/yyyy", out extractDate) && (extractDate >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture)))
                            {
                                if (extractDate > DateTime.Now.Date)
                                {
                                    HTKKFile.SetNodeBackGroundPink(currentSheet, idxRowStart + j, idxCol_L, mes14, j + 1);
                                    mesErr = ValidateBase.LEVEL_ERROR;
                                }
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(currentSheet, idxRowStart + j, idxCol_L, mes15, j + 1);
                                mesErr = ValidateBase.LEVEL_ERROR;
                            }
						}

						// MST Nguoi ban
						if (!string.IsNullOrEmpty(rowValues[7])) { 	
							// Column O is optional. A non-empty value is trimmed and must pass
							// ValidateBase.CheckMaSoThue, otherwise it is marked with mes11.
							if (!ValidateBase.CheckMaSoThue(rowValues[7].Trim()))
							{								
								HTKKFile.SetNodeBackGroundPink(currentSheet, idxRowStart + j, idxCol_O, mes11, j + 1);
								mesErr = ValidateBase.LEVEL_ERROR;
							}	
						}
												
                    }
                }


                // Find returns null when the layout has no cell with that path, and the reads that
                // follow then throw into the catch.
                HTKKCMCCellInfo cellInfoDiaDanh = sheetInfo.StaticCells.Find(cell => cell.Path.Equals(pathCellDiaDanh));
                HTKKCMCCellInfo cellInfoNgayLap = sheetInfo.StaticCells.Find(cell => cell.Path.Equals(pathCellNgayLap));
                string vldDiaDanh = currentSheet.Cells[cellInfoDiaDanh.CellTemplate.RowIndex - 1, cellInfoDiaDanh.CellTemplate.ColIndex - 1].Text;
                string vldNgayLap = currentSheet.Cells[cellInfoNgayLap.CellTemplate.RowIndex - 1, cellInfoNgayLap.CellTemplate.ColIndex - 1].Text;
                
                // The DDanh cell is required and takes the general message when empty.
                if (string.IsNullOrEmpty(vldDiaDanh))
                {
                    HTKKFile.SetNodeBackGroundPink(currentSheet, cellInfoDiaDanh.CellTemplate.RowIndex - 1, cellInfoDiaDanh.CellTemplate.ColIndex - 1, postition, 0);
                    mesErr = ValidateBase.LEVEL_ERROR;
                }
                else {
                    HTKKFile.RemoveValidate(currentSheet, cellInfoDiaDanh.CellTemplate.RowIndex - 1, cellInfoDiaDanh.CellTemplate.ColIndex - 1, false);
                }

                // Ngay lap
                HTKKFile.RemoveValidate(currentSheet, cellInfoNgayLap.CellTemplate.RowIndex - 1, cellInfoNgayLap.CellTemplate.ColIndex - 1, false);
                // NLap uses the same parse and lower bound as column L, but here a date later than
                // today is accepted.
                if (string.IsNullOrEmpty(vldNgayLap))
                {
                    HTKKFile.SetNodeBackGroundPink(currentSheet, cellInfoNgayLap.CellTemplate.RowIndex - 1, cellInfoNgayLap.CellTemplate.ColIndex - 1, postition, 0);
                    mesErr = ValidateBase.LEVEL_ERROR;
                }
                else
                {
                    DateTime extractDate;
                    if (HTKKFormater.IsDateTime(vldNgayLap, "dd/MM/yyyy", out extractDate) && (extractDate >= DateTime.ParseExact("01/01/1900", "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture)))
					{

					}
					else
					{
                        HTKKFile.SetNodeBackGroundPink(currentSheet, cellInfoNgayLap.CellTemplate.RowIndex - 1, cellInfoNgayLap.CellTemplate.ColIndex - 1, mes15, 0);
                        mesErr = ValidateBase.LEVEL_ERROR;
					}
				}
				
				// The colour of tab 0 follows mesErr. An error gives pink, a warning gives yellow
				// only from white, and success gives white. Any other level leaves the colour as
				// it is.
				if (mesErr == ValidateBase.LEVEL_ERROR && winFpSpread.TabStrip[0].BackColor != Color.Pink)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (mesErr == ValidateBase.LEVEL_WARNING && winFpSpread.TabStrip[0].BackColor == Color.White)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else if (mesErr == ValidateBase.LEVEL_SUCCESS)
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
        }

        

        /// <summary>
        /// Loads the invoice catalogue once and fills both dicDMHoaDon and the returned cache.
        /// Later calls return the cache without reading pathFile, even when a different path is
        /// passed. An empty catalogue leaves the cache empty, so the file is read again on the next
        /// call.
        /// </summary>
        public Dictionary<string, string> GetDMHoaDonDT(string pathFile)
        {
            try
            {
                if (dicDMHoaDonTmp.Count > 0) return dicDMHoaDonTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dic1 = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                // With a null resolver, XmlDocument does not fetch external DTDs or entities while
                // loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(pathFile);
                XmlNodeList nodes = xmlDoc.GetElementsByTagName("Item");
                foreach (XmlNode node in nodes)
                {
                    string value = node.Attributes["Value"].Value;
                    // Regex.Split with "###" splits on that literal text, because # is not a
                    // pattern character. Example: a Value of "X###Y###Z" gives X, Y and Z. Both
                    // dictionaries are keyed by Z; dicDMHoaDon holds all three parts and the cache
                    // maps Z to Z.
                    string[] a = Regex.Split(value, "###");
                    string val = a[2];
                    string id = a[2];
                    // Each item needs at least three parts. Fewer parts, a missing Value attribute
                    // or a repeated third part throws, and the catch returns null without touching
                    // either field, so their earlier contents stay.
                    dic1.Add(val, id);
                    dic.Add(id, a);
                }
                // Both fields are replaced only after every item has been parsed.
                dicDMHoaDon = dic;
                dicDMHoaDonTmp = dic1;
                return dic1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// sự kiện FinishImportExcel - đây là sự kiện bắt buộc đối với các tờ khai thuế.
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void FinishImportExcel(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
			try
			{
                // After an Excel import, this restores each table's rate text from the imported
                // code, sets the value cell's type and formula for KHAC, then recalculates and
                // refreshes the totals. indexM is the one-based number of column AH, used below to
                // read that column.
                int indexM = HTKKFile.ColumnLettersToIndex("AH");
                FarPoint.Win.Spread.SheetView currentSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                Dictionary<string, string> arrDMThueSuat = DMThueSuat();

                for (int i = 0; i < sheetInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[i];
                    int idxRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;

                    int idxRow_ThueSuat = tableInfo.Header.StaticCells[idxCellThueSuat].CellTemplate.RowIndex;
                    int idxCol_ThueSuat = tableInfo.Header.StaticCells[idxCellThueSuat].CellTemplate.ColIndex;
                    int idxRow_GiaTriThueSuat = tableInfo.Header.StaticCells[idxCellGiaTriThueSuat].CellTemplate.RowIndex;
                    int idxCol_GiaTriThueSuat = tableInfo.Header.StaticCells[idxCellGiaTriThueSuat].CellTemplate.ColIndex;
                    int idxRow_MaThueSuat = tableInfo.Header.StaticCells[idxCellMaThueSuat].CellTemplate.RowIndex;
                    int idxCol_MaThueSuat = tableInfo.Header.StaticCells[idxCellMaThueSuat].CellTemplate.ColIndex;
                    
                    // set thue suat
                    int idxRow_Thuesuat = tableInfo.Header.StaticCells[0].CellTemplate.RowIndex;

                    // The code is read on the row of header cell 0, in the code cell's column,
                    // then trimmed and looked up by value in the rate catalogue.
                    string maThueSuat = currentSheet.Cells[idxRow_Thuesuat - 1, idxCol_MaThueSuat - 1].Text.Trim();
                    // FirstOrDefault returns a default pair with a null key when no entry has that
                    // code, which is why the key is checked for empty. When several texts share a
                    // code, the first one enumerated wins.
                    var dic = arrDMThueSuat.FirstOrDefault(x => x.Value == maThueSuat);
                    if (!string.IsNullOrEmpty(dic.Key))
                    {
                        currentSheet.Cells[idxRow_Thuesuat - 1, idxCol_MaThueSuat - 1].Value = maThueSuat;
                        currentSheet.Cells[idxRow_Thuesuat - 1, idxCol_ThueSuat - 1].Value = dic.Key;
                    }

                    if(maThueSuat.Equals("KHAC"))
                    {
                        currentSheet.Cells[idxRow_GiaTriThueSuat - 1, idxCol_GiaTriThueSuat - 1].Locked = false;
                        NumberCellType numCellType = new NumberCellType();
                        numCellType.MinimumValue = System.Convert.ToDouble(0);
                        numCellType.MaximumValue = System.Convert.ToDouble(99);
                        numCellType.DecimalPlaces = System.Convert.ToInt32(2);
                        currentSheet.Cells[idxRow_GiaTriThueSuat - 1, idxCol_GiaTriThueSuat - 1].CellType = numCellType;
                        // The formula points at column AH one row below the value cell: RowIndex
                        // is one-based, so +1 gives the next A1 row. The next statement reads that
                        // same cell. Example: a value cell at row 8 gets the formula AH9 and
                        // copies the value from zero-based row 8, which is AH9.
                        currentSheet.Cells[idxRow_GiaTriThueSuat - 1, idxCol_GiaTriThueSuat - 1].Formula = "AH" + (idxRow_GiaTriThueSuat + 1);
                        currentSheet.Cells[idxRow_GiaTriThueSuat - 1, idxCol_GiaTriThueSuat - 1].Value = currentSheet.Cells[idxRow_GiaTriThueSuat, indexM - 1].Value;
                    }
                    else
                    {
                        currentSheet.Cells[idxRow_GiaTriThueSuat - 1, idxCol_GiaTriThueSuat - 1].Locked = true;
                        TextCellType txtType = new TextCellType();
                        currentSheet.Cells[idxRow_GiaTriThueSuat - 1, idxCol_GiaTriThueSuat - 1].CellType = txtType;
                    }
                    string thueSuat = ConvertHelpers.ConvertToString(currentSheet.Cells[idxRow_GiaTriThueSuat - 1, idxCol_GiaTriThueSuat - 1].Value);
                    string thueSuat1 = currentSheet.Cells[idxRow_ThueSuat - 1, idxCol_ThueSuat - 1].Text;
                }

                // Recalculate comes first so that the totals read current results from the U
                // formulas.
                currentSheet.Recalculate();
                tinhGiaTriDongTong(winFpSpread, ToKhaiInfo);
            }
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
        }

        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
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
        /// Sự kiện FinishImportXML - đây là sự kiện bắt buộc đối với các tờ khai thuế
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
			try
			{
                // After an XML import, this turns each table's imported code (header cell 5) back
                // into the rate text through DMMaThueSuat. Exceptions are only logged, so a
                // failure stops the remaining tables without reaching the caller.
                FarPoint.Win.Spread.SheetView currentSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                for (int i = 0; i < sheetInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[i];
                    int idxRow_ThueSuat = tableInfo.Header.StaticCells[idxCellThueSuat].CellTemplate.RowIndex;
                    int idxCol_ThueSuat = tableInfo.Header.StaticCells[idxCellThueSuat].CellTemplate.ColIndex;
                    int idxRow_MaThueSuatKxXml = tableInfo.Header.StaticCells[idxCellMaThueSuatKxXml].CellTemplate.RowIndex;
                    int idxCol_MaThueSuatKxXml = tableInfo.Header.StaticCells[idxCellMaThueSuatKxXml].CellTemplate.ColIndex;
                    // The code catalogue is reloaded from disk for every table.
                    Dictionary<string, string> arrDMMaThueSuat = DMMaThueSuat();
                    String val2 = currentSheet.Cells[idxRow_MaThueSuatKxXml - 1, idxCol_MaThueSuatKxXml - 1].Text;
                    string thueSuat = "";
                    // Any text that contains KHAC, with or without other characters, uses the KHAC
                    // entry. Other text must match a code exactly or the lookup throws, and a null
                    // text reaches that exact lookup and throws as well.
                    if (val2 != null && val2.IndexOf("KHAC") >= 0)
                    {
                        thueSuat = arrDMMaThueSuat["KHAC"];
                        currentSheet.Cells[idxRow_ThueSuat - 1, idxCol_ThueSuat - 1].Text = thueSuat;
                    }
                    else
                    {
                        thueSuat = arrDMMaThueSuat[val2];
                        currentSheet.Cells[idxRow_ThueSuat - 1, idxCol_ThueSuat - 1].Text = thueSuat;
                    }
                }
            }
            catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
        }
        public void reloadCacheTuSoDenSo(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, long iRow)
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
        /// Sums the T and U values over each table's data rows, writes the table sums to header
        /// cells 2 and 3, and writes the grand sums to the TgDThu and TgThue cells. It reads Value,
        /// so each U cell contributes its last computed result. Example: table one with T 100 and
        /// 200 and U 10 and 20, plus table two with T 50 and U 5, gives subtotals 300/30 and 50/5
        /// and totals 350/35.
        /// </summary>
        private void tinhGiaTriDongTong(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                double tongCongGiaTriHHDV = 0;
                double tongCongThue = 0;
                FarPoint.Win.Spread.SheetView currentSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int indexGiaTriHHDV = HTKKFile.ColumnLettersToIndex("T");
                int indexThue = HTKKFile.ColumnLettersToIndex("U");
                // Find returns null if the layout lacks either path, and writing the totals at the
                // end then throws.
                HTKKCMCCellInfo cellTongTien = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("TKhai/DLTKhai/NDTKhai/TgDThu"));
                HTKKCMCCellInfo cellTongThueGTGT = sheetInfo.StaticCells.Find(cell => cell.Path.Equals("TKhai/DLTKhai/NDTKhai/TgThue"));

                for (int i = 0; i < sheetInfo.Tables.Count; i++)
                {
                    double valueHHDV = 0;
                    double valueThue = 0;
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[i];
                    int idxRowStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                    string[] rowValues = new string[tableInfo.RowsInfo.Cells.Count];
                    for (int j = 0; j < tableInfo.RowsValues.Count; j++)
                    {
                        valueHHDV += ConvertHelpers.ConvertToDouble(currentSheet.Cells[idxRowStart + j, idxCol_T].Value);
                        valueThue += ConvertHelpers.ConvertToDouble(currentSheet.Cells[idxRowStart + j, idxCol_U].Value);
                    }
                    tongCongGiaTriHHDV += valueHHDV;
                    tongCongThue +=  valueThue;
                    currentSheet.Cells[tableInfo.Header.StaticCells[2].CellTemplate.RowIndex - 1, tableInfo.Header.StaticCells[2].CellTemplate.ColIndex - 1].Value = valueHHDV;       
                    currentSheet.Cells[tableInfo.Header.StaticCells[3].CellTemplate.RowIndex - 1, tableInfo.Header.StaticCells[3].CellTemplate.ColIndex - 1].Value = valueThue;
                }
                currentSheet.Cells[cellTongTien.CellTemplate.RowIndex - 1, cellTongTien.CellTemplate.ColIndex - 1].Value = tongCongGiaTriHHDV;
                currentSheet.Cells[cellTongThueGTGT.CellTemplate.RowIndex - 1, cellTongThueGTGT.CellTemplate.ColIndex - 1].Value = tongCongThue;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Reads Catalogue_thue_suat_HDDT.xml under HTKKConfig.INTERFACE_INI on every call. It maps
        /// each item's third "###" part, which the handlers match against the rate cell text, to
        /// its second part, the code such as 5% or KHAC. Example: a Value of "x###c###t" maps t to
        /// c. A repeated third part or a malformed item makes it log and return null.
        /// </summary>
        private Dictionary<string, string> DMThueSuat()
        {
            try
            {
                Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
                string path = HTKKConfig.INTERFACE_INI + "\\Catalogue_thue_suat_HDDT.xml";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(path);
                XmlNodeList nodes = xmlDoc.GetElementsByTagName("Item");
                foreach (XmlNode node in nodes)
                {
                    string value = node.Attributes["Value"].Value;
                    string[] a = Regex.Split(value, "###");
                    string key = a[2];
                    string val = a[1];
                    keyValuePairs.Add(key, val);
                }
                return keyValuePairs;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Inverse of DMThueSuat over the same file: it maps the second part to the third, so
        /// "x###c###t" maps c to t. A repeated code makes it log and return null.
        /// </summary>
        private Dictionary<string, string> DMMaThueSuat()
        {
            try
            {
                Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
                string path = HTKKConfig.INTERFACE_INI + "\\Catalogue_thue_suat_HDDT.xml";
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(path);
                XmlNodeList nodes = xmlDoc.GetElementsByTagName("Item");
                foreach (XmlNode node in nodes)
                {
                    string value = node.Attributes["Value"].Value;
                    string[] a = Regex.Split(value, "###");
                    string key = a[1];
                    string val = a[2];
                    keyValuePairs.Add(key, val);
                }
                return keyValuePairs;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public void UpdateFormula_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // For each table whose rate text is empty, this locks the value cell, turns it
                // into a text cell and clears it. Tables with a rate selected are left unchanged,
                // and errors are only logged.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                FarPoint.Win.Spread.SheetView currentSheet = winFpSpread.Sheets[0];
                for (int i = 0; i < sheetInfo.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[i];

                    int idxRow_ThueSuat = tableInfo.Header.StaticCells[idxCellThueSuat].CellTemplate.RowIndex;
                    int idxCol_ThueSuat = tableInfo.Header.StaticCells[idxCellThueSuat].CellTemplate.ColIndex;
                    int idxRow_GiaTriThueSuat = tableInfo.Header.StaticCells[idxCellGiaTriThueSuat].CellTemplate.RowIndex;
                    int idxCol_GiaTriThueSuat = tableInfo.Header.StaticCells[idxCellGiaTriThueSuat].CellTemplate.ColIndex;

                    string thueSuat = currentSheet.Cells[idxRow_ThueSuat - 1, idxCol_ThueSuat - 1].Text;

                    if (string.IsNullOrEmpty(thueSuat))
                    {
                        currentSheet.Cells[idxRow_GiaTriThueSuat - 1, idxCol_GiaTriThueSuat - 1].Locked = true;
                        TextCellType txtType = new TextCellType();
                        currentSheet.Cells[idxRow_GiaTriThueSuat - 1, idxCol_GiaTriThueSuat - 1].CellType = txtType;
                        currentSheet.Cells[idxRow_GiaTriThueSuat - 1, idxCol_GiaTriThueSuat - 1].Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
			try
			{
                // Only a click at row 3, column 2, as the caller passes them, opens the
                // Bangke_03_DL_HDDT.xls template; other clicks do nothing.
                if (idxRow == 3 && idxCol == 2)
                {
                    ShowBangKe("Bangke_03_DL_HDDT.xls");
                }
            }
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
        }
        private void ShowBangKe(string sFileName)
        

        {
			try
			{
                // Path.GetTempPath ends with a separator, so plain concatenation builds the temp
                // file path.
                string sTempFileName = Path.GetTempPath() + sFileName;
                // The copy overwrites any earlier temp copy, so changes saved there are lost on
                // the next click. If the copy fails, the catch shows a message instead.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, sTempFileName, true);
                // The copied temp file is started, not the template itself.
                Process.Start(sTempFileName);
            }
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				// Failures are shown to the user through frmMessage instead of being rethrown.
				frmMessage frm = new frmMessage("0433", "3", "", "Thông báo");
				frm.ShowDialog();
			}
        }
        /// <summary>
        /// Resizes column I's length limit only when the focused row changes. The last row is kept
        /// in irowForcus. Type "5" in column C allows 12 characters and all others allow 11. A
        /// non-empty C text must be a key of dicDMHoaDon.
        /// </summary>
        public void SetLaiDoRong(SheetView sView, int iRow)
        {
            if (irowForcus != iRow)
            {
                irowForcus = iRow;
                string mauSoHDSuDung = "";
                // iRow is one-based here, while idxCol_C is zero-based.
                string mauSoHD = sView.Cells[iRow - 1, idxCol_C].Text;
                // An empty C skips the lookup and uses an empty array.
                string[] loaikys = string.IsNullOrEmpty(mauSoHD) ? new string[0] : dicDMHoaDon[mauSoHD];
                if (loaikys.Length >= 3)
                {
                    // Part 0 of the catalogue entry, not the C text itself, decides the length
                    // limit.
                    mauSoHDSuDung = loaikys[0];
                }
                if (mauSoHDSuDung.Equals("5"))
                {
                    TextCellType textCell = new TextCellType();
                    textCell.WordWrap = true;
                    textCell.MaxLength = 12;
                    sView.Cells[iRow - 1, idxCol_I].CellType = textCell;
                }
                else
                {
                    TextCellType textCell = new TextCellType();
                    textCell.WordWrap = true;
                    textCell.MaxLength = 11;
                    sView.Cells[iRow - 1, idxCol_I].CellType = textCell;
                }
            }
        }
    }
}
