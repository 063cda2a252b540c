/*
 * Runs a four-sheet declaration grid on a spread control. Sheet 0 holds the main table and sheets
 * 1 to 3 hold further tables, and each sheet has its own AutoBindData_n, CellChange_n,
 * ButtonClick_n and Validate_n hook, where n is the sheet index. AutoBindData_0 replaces the
 * DateTime.Now placeholders in ngayDauQuy and ngayCuoiQuy with the period bounds, so it must run
 * before any date defaults or date checks. Cell edits write default status cells and copy the
 * edited row from the SheetView into the HTKKCMCTableInfo model through
 * GeneralFunctions.UpdateFromSViewToSInfo. Validation reads cell values from that model's
 * RowsValues, paints pink (level 2) or yellow (level 1) marks on the sheet and colours each tab,
 * while the import and lock helpers set status cells and lock columns by type code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using System.Reflection;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The only state is the column numbers, the code strings and the two period dates. The dates
    /// are instance fields, so CellChange_0 and Validate_0 see the values set by AutoBindData_0
    /// only when they are called on the same instance.
    /// </summary>
    public class ECommerceDeclarationForm
    {
		/// <summary>
		/// Column numbers for sheet 0's table. Every col* value is treated as 1-based: it is
		/// compared unchanged with CellTemplate.ColIndex and with the iCol of the CellChange
		/// handlers, and it is reduced by one whenever SheetView.Cells is indexed. For example, row
		/// r of the table is read at Cells[r - 1, colCt07_TK - 1].
		/// </summary>
		int colCt07_TK = HTKKFile.ColumnLettersToIndex("D");
		int colCt08_TK = HTKKFile.ColumnLettersToIndex("G");
		int colCt09_TK = HTKKFile.ColumnLettersToIndex("L");
		int colCt10_TK = HTKKFile.ColumnLettersToIndex("O");
		int colCt11_TK = HTKKFile.ColumnLettersToIndex("R");
		int colCt12_TK = HTKKFile.ColumnLettersToIndex("U");
		int colCt13_TK = HTKKFile.ColumnLettersToIndex("X");
		int colCt14_TK = HTKKFile.ColumnLettersToIndex("AA");
		int colCt15_TK = HTKKFile.ColumnLettersToIndex("AB");
		int colCt16_TK = HTKKFile.ColumnLettersToIndex("AE");
		int colCt17_TK = HTKKFile.ColumnLettersToIndex("AH");
		int colCt18_TK = HTKKFile.ColumnLettersToIndex("AK");
		int colCt19_TK = HTKKFile.ColumnLettersToIndex("AN");
		int colCt20_TK = HTKKFile.ColumnLettersToIndex("AO");

		/// <summary>
		/// Code columns that sit beside text columns of the same row. Validation compares their
		/// contents with the maLoaiHinh_*, maLoaiGiayTo_* and status code strings below, and an
		/// empty code column next to a filled text column raises msg_2.
		/// </summary>
		int colMaLoaiHinh_TK = HTKKFile.ColumnLettersToIndex("AX");
		int colMaLoaiGiayTo_TK = HTKKFile.ColumnLettersToIndex("AY");
		int colMaTrangThai_TK = HTKKFile.ColumnLettersToIndex("AZ");

		/// <summary>
		/// Sheet 1 columns, shared by all of that sheet's tables. The same column numbers are used
		/// for every table there, and the table's own DataLocationTemplateRowStart supplies the row
		/// offset.
		/// </summary>
		int colMaQLSan_PL01_1 = HTKKFile.ColumnLettersToIndex("D");
		int colTenLoaiHinh_PL01_1 = HTKKFile.ColumnLettersToIndex("G");
		int colEmail_PL01_1 = HTKKFile.ColumnLettersToIndex("J");
		int colPhone_PL01_1 = HTKKFile.ColumnLettersToIndex("M");
		int colQuocGia1_PL01_1 = HTKKFile.ColumnLettersToIndex("P");
		int colTinh1_PL01_1 = HTKKFile.ColumnLettersToIndex("R");
		int colHuyen1_PL01_1 = HTKKFile.ColumnLettersToIndex("U");
		int colPhuong1_PL01_1 = HTKKFile.ColumnLettersToIndex("X");
		int colSoNha1_PL01_1 = HTKKFile.ColumnLettersToIndex("AA");
		int colQuocGia2_PL01_1 = HTKKFile.ColumnLettersToIndex("AC");
		int colTinh2_PL01_1 = HTKKFile.ColumnLettersToIndex("AE");
		int colHuyen2_PL01_1 = HTKKFile.ColumnLettersToIndex("AH");
		int colPhuong2_PL01_1 = HTKKFile.ColumnLettersToIndex("AK");
		int colSoNha2_PL01_1 = HTKKFile.ColumnLettersToIndex("AN");
		int colTrangThai_PL01_1 = HTKKFile.ColumnLettersToIndex("AP");

		/// <summary>
		/// Code columns for sheet 1 that are paired with the text columns above. The code-presence
		/// checks and ValidateDiaBan in Validate_1 run on them only for the table named
		/// tableName1_PL01_1, and the checks on QuocGia1 and MaLoaiHinh apply to every table.
		/// </summary>
		int colMaLoaiHinh_PL01_1 = HTKKFile.ColumnLettersToIndex("AZ");
		int colMaQuocGia1_PL01_1 = HTKKFile.ColumnLettersToIndex("BA");
		int colMaTinh1_PL01_1 = HTKKFile.ColumnLettersToIndex("BB");
		int colMaHuyen1_PL01_1 = HTKKFile.ColumnLettersToIndex("BC");
		int colMaPhuong1_PL01_1 = HTKKFile.ColumnLettersToIndex("BD");
		int colMaQuocGia2_PL01_1 = HTKKFile.ColumnLettersToIndex("BE");
		int colMaTinh2_PL01_1 = HTKKFile.ColumnLettersToIndex("BF");
		int colMaHuyen2_PL01_1 = HTKKFile.ColumnLettersToIndex("BG");
		int colMaPhuong2_PL01_1 = HTKKFile.ColumnLettersToIndex("BH");
		int colMaTrangThai_PL01_1 = HTKKFile.ColumnLettersToIndex("BI");

		/// <summary>
		/// Sheet 2 columns. Its status name and status code pair lives in F and T, and
		/// AutoBindData_2 locks the name column F.
		/// </summary>
		int colMaQLSan_PL01_2 = HTKKFile.ColumnLettersToIndex("C");
		int colMaNganhHang_PL01_2 = HTKKFile.ColumnLettersToIndex("D");
		int colLoaiHangHoa_PL01_2 = HTKKFile.ColumnLettersToIndex("E");
		int colTrangThai_PL01_2 = HTKKFile.ColumnLettersToIndex("F");
		int colMaTrangThai_PL01_2 = HTKKFile.ColumnLettersToIndex("T");

		/// <summary>
		/// Sheet 3 columns, used for both of its tables. MaQLSan and SoTaiKhoan together form the
		/// key for the duplicate check in Validate_3.
		/// </summary>
		int colMaQLSan_PL01_3 = HTKKFile.ColumnLettersToIndex("C");
		int colSoTaiKhoan_PL01_3 = HTKKFile.ColumnLettersToIndex("D");
		int colChuTaiKhoan_PL01_3 = HTKKFile.ColumnLettersToIndex("E");
		int colMaNganHang_PL01_3 = HTKKFile.ColumnLettersToIndex("F");
		int colTenNganHang_PL01_3 = HTKKFile.ColumnLettersToIndex("G");
		int colTrangThai_PL01_3 = HTKKFile.ColumnLettersToIndex("H");
		int colMaTrangThai_PL01_3 = HTKKFile.ColumnLettersToIndex("T");
		/// <summary>
		/// Type codes compared with the MaLoaiHinh cells. Validate_1 and LockUnLockCols_PL01_1
		/// group "01" with "03", while Validate_0 requires Ct10 only for "02" and "04", and
		/// LockUnLockCols_TK locks Ct10 and Ct11 for "01".
		/// </summary>
		string maLoaiHinh_ToChuc_VN = "01";
		string maLoaiHinh_CaNhan_VN = "02";
		string maLoaiHinh_ToChuc_NN = "03";
		string maLoaiHinh_CaNhan_NN = "04";
		/// <summary>
		/// Document-type codes checked in Validate_0. Under "02", Ct11 must be 9 or 12 characters
		/// long, and under "01" it must be exactly 12. Code "03" raises msg_12 for type "02" and is
		/// the only value that type "03" or "04" accepts without msg_21.
		/// </summary>
		string maLoaiGiayTo_CCCD = "01";
		string maLoaiGiayTo_CMDN = "02";
		string maLoaiGiayTo_HoChieu = "03";
		/// <summary>
		/// Status name and code pairs written together into a name cell and a code cell.
		/// SetDefaultThayThe writes the "04" pair, SetDefaultLanDau writes the "01" pair, and
		/// FinishImportExcel writes one of the two pairs depending on LoaiToKhai.
		/// </summary>
		string maTrangThaiThayThe = "04";
		string tenTrangThaiThayThe = "Thay thế";
		string maTrangThaiLanDau = "01";
		string tenTrangThaiLanDau = "Thêm mới";
		/// <summary>
		/// These start as the current time and hold the real quarter bounds only after
		/// AutoBindData_0 has run. SetDefaultQuy and the date range checks in Validate_0
		/// read them.
		/// </summary>
		DateTime ngayDauQuy = DateTime.Now, ngayCuoiQuy = DateTime.Now;
		/// <summary>
		/// TableName that marks the table in sheet 1 which gets the extra code-column checks and
		/// ValidateDiaBan. For that table the country fields are also left out of the required and
		/// all-or-nothing rules. Every other table of the sheet is compared against this exact
		/// string.
		/// </summary>
		string tableName1_PL01_1 = "01_1_CCTT_TMDT_1"; 
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
            }
            catch (Exception exx)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
            }
        }

		/// <summary>
		/// Called for sheet 0. Besides locking the status column, it sets the period bounds read by
		/// SetDefaultQuy and by the Ct18 and Ct19 range checks.
		/// </summary>
		public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
			try
			{
				HTKKCMCSheetInfo s = ToKhaiInfo.SheetInfos[0];

				// Quy and Nam go through ConvertToInt with 0 as the fallback, so a blank or
				// non-numeric period passes 0 to GetNgayDauQuy and GetNgayCuoiQuy. If either call
				// throws, the catch logs it and both fields keep DateTime.Now.
				ngayDauQuy = GeneralFunctions.GetNgayDauQuy(ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0), ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0), 1, 1);
				ngayCuoiQuy = GeneralFunctions.GetNgayCuoiQuy(ConvertHelpers.ConvertToInt(PeriodInfo.Quy, 0), ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0), 1, 1);
				HTKKCMCTableInfo table = s.Tables[0];
				// DataLocationTemplateRowStart is used as a 1-based row, so data row i sits at
				// sheet row index TableLocationDevStart - 1 + i. For example, a start of 10 puts
				// row 0 at index 9 and row 2 at index 11.
				int TableLocationDevStart = table.Location.DataLocationTemplateRowStart;

				// Locking Ct20 on every row changes how later validation clears those cells:
				// locked cells other than column B go through RemoveValidateBackGround instead of
				// RemoveValidate.
				for(int i = 0; i < table.RowsValues.Count; i++)
				{
					sView.Cells[TableLocationDevStart - 1 + i, colCt20_TK - 1].Locked = true;
				}
			}
			catch (Exception exx)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
			}

		}

		/// <summary>
		/// Iterates every table of sheet 1 and locks the status name column on each of their rows.
		/// AutoBindData_3 does the same on sheet 3, while AutoBindData_2 locks only table 0 of
		/// sheet 2.
		/// </summary>
		public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
			try
			{
				HTKKCMCSheetInfo s = ToKhaiInfo.SheetInfos[1];
				foreach (HTKKCMCTableInfo table in s.Tables)
				{
					int TableLocationDevStart = table.Location.DataLocationTemplateRowStart;
					for(int i = 0; i < table.RowsValues.Count; i++)
					{
						sView.Cells[TableLocationDevStart - 1 + i, colTrangThai_PL01_1 - 1].Locked = true;
					}
				}
			}
			catch (Exception exx)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
			}

		}

		/// <summary>
		/// Locks the status name column for each row of sheet 2's first table. The row formula is
		/// the same as in AutoBindData_0.
		/// </summary>
		public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
			try
			{
				HTKKCMCSheetInfo s = ToKhaiInfo.SheetInfos[2];
				HTKKCMCTableInfo table = s.Tables[0];
				int TableLocationDevStart = table.Location.DataLocationTemplateRowStart;
				for(int i = 0; i < table.RowsValues.Count; i++)
				{
					sView.Cells[TableLocationDevStart - 1 + i, colTrangThai_PL01_2 - 1].Locked = true;
				}
			}
			catch (Exception exx)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
			}

		}

		/// <summary>
		/// Same as AutoBindData_1, but on sheet 3 and its colTrangThai_PL01_3 column.
		/// </summary>
		public void AutoBindData_3(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
			try
			{
				HTKKCMCSheetInfo s = ToKhaiInfo.SheetInfos[3];
				foreach (HTKKCMCTableInfo table in s.Tables)
				{
					int TableLocationDevStart = table.Location.DataLocationTemplateRowStart;
					for(int i = 0; i < table.RowsValues.Count; i++)
					{
						sView.Cells[TableLocationDevStart - 1 + i, colTrangThai_PL01_3 - 1].Locked = true;
					}
				}
			}
			catch (Exception exx)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
			}

		}

		/// <summary>
		/// iRow and iCol arrive as 1-based numbers. iCol is compared directly with the col* fields,
		/// and iRow is reduced by one before Cells is indexed.
		/// </summary>
		public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			try
			{
				HTKKCMCSheetInfo s = ToKhaiInfo.SheetInfos[0];
				SheetView sView = winFpSpread.Sheets[0];
				HTKKCMCTableInfo table = s.Tables[0];
				// DetectIndexOfTable gives a negative value when the row lies outside every table
				// of sheet 0. In that case both the Ct09 default and the model sync below are
				// skipped.
				int indextable = GeneralFunctions.DetectIndexOfTable(s, (int)iRow);
				if (indextable >= 0)
				{
					// Editing Ct09 fills Ct18 and Ct19 with the period bounds, but only while Ct18
					// is blank, so a start date already typed is kept. When the rule does fire,
					// Ct19 is overwritten whatever it held.
					if (iCol == colCt09_TK &&
					    string.IsNullOrEmpty(sView.Cells[(int) iRow - 1, colCt18_TK - 1].Text.Trim()))
					{
						SetDefaultQuy(sView, PeriodInfo, (int) iRow);
					}
				}

				// This rule runs even when the row is outside the table. Both setters are called
				// and at most one of them writes, depending on LoaiToKhai ("T" or "C"); for any
				// other declaration type the status stays blank.
				if (iCol == colCt07_TK)
				{
					if (string.IsNullOrEmpty(sView.Cells[(int) iRow - 1, colCt20_TK - 1].Text.Trim()))
					{
						SetDefaultThayThe(sView, PeriodInfo, (int) iRow, colCt20_TK, colMaTrangThai_TK);
						SetDefaultLanDau(sView, PeriodInfo, (int) iRow, colCt20_TK, colMaTrangThai_TK);
					}
				}

				// The sync comes after the defaults so that the texts just written reach
				// table.RowsValues, which Validate_0 reads. Passing -1 instead of a single column
				// number hands the whole row to the helper.
				if (indextable >= 0)
					GeneralFunctions.UpdateFromSViewToSInfo(sView, (int) iRow, -1, table.RowsInfo, table);
			}
			catch (Exception exx)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
			}
		}

		/// <summary>
		/// Handles edits on sheet 1. It leaves as soon as the row is outside every table, so status
		/// defaults are written only inside a table.
		/// </summary>
		public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			try
			{
				HTKKCMCSheetInfo s = ToKhaiInfo.SheetInfos[1];
				SheetView sView = winFpSpread.Sheets[1];
				int indextable = GeneralFunctions.DetectIndexOfTable(s, (int) iRow);
				// Returning here also skips the status defaults. CellChange_2 and CellChange_3, by
				// contrast, write their defaults before they check the table index.
				if (indextable < 0) return;
				if (iCol == colMaQLSan_PL01_1)
				{
					if (string.IsNullOrEmpty(sView.Cells[(int) iRow - 1, colTrangThai_PL01_1 - 1].Text.Trim()))
					{
						SetDefaultThayThe(sView, PeriodInfo, (int) iRow, colTrangThai_PL01_1, colMaTrangThai_PL01_1);
						SetDefaultLanDau(sView, PeriodInfo, (int) iRow, colTrangThai_PL01_1, colMaTrangThai_PL01_1);
					}
				}

				// The same row number is pushed to both tables of sheet 1. indextable is not used
				// to choose between them.
				GeneralFunctions.UpdateFromSViewToSInfo(sView, (int) iRow, -1, s.Tables[0].RowsInfo,
					s.Tables[0]);
				GeneralFunctions.UpdateFromSViewToSInfo(sView, (int) iRow, -1, s.Tables[1].RowsInfo,
					s.Tables[1]);
			}
			catch (Exception exx)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
			}
		}

		/// <summary>
		/// Handles edits on sheet 2, which has a single table.
		/// </summary>
		public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			try
			{
				HTKKCMCSheetInfo s = ToKhaiInfo.SheetInfos[2];
				SheetView sView = winFpSpread.Sheets[2];
				// Defaults are written before the table check, so editing the MaQLSan column in
				// any row of sheet 2 fills that row's status cells when the declaration type is
				// "T" or "C".
				if (iCol == colMaQLSan_PL01_2)
				{
					if (string.IsNullOrEmpty(sView.Cells[(int) iRow - 1, colTrangThai_PL01_2 - 1].Text.Trim()))
					{
						SetDefaultThayThe(sView, PeriodInfo, (int) iRow, colTrangThai_PL01_2, colMaTrangThai_PL01_2);
						SetDefaultLanDau(sView, PeriodInfo, (int) iRow, colTrangThai_PL01_2, colMaTrangThai_PL01_2);
					}
				}

				// Only the sync depends on the row being inside the table. Sheet 2 has one table,
				// so the row always goes to s.Tables[0].
				int indextable = GeneralFunctions.DetectIndexOfTable(s, (int) iRow);
				if (indextable < 0) return;
				GeneralFunctions.UpdateFromSViewToSInfo(sView, (int) iRow, -1, s.Tables[0].RowsInfo, s.Tables[0]);
			}
			catch (Exception exx)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
			}
		}

		/// <summary>
		/// Handles edits on sheet 3. It writes defaults in the same order as CellChange_2 and then
		/// syncs the row into both tables, as CellChange_1 does.
		/// </summary>
		public void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			try
			{
				HTKKCMCSheetInfo s = ToKhaiInfo.SheetInfos[3];
				SheetView sView = winFpSpread.Sheets[3];
				if (iCol == colMaQLSan_PL01_3)
				{
					if (string.IsNullOrEmpty(sView.Cells[(int) iRow - 1, colTrangThai_PL01_3 - 1].Text.Trim()))
					{
						SetDefaultThayThe(sView, PeriodInfo, (int) iRow, colTrangThai_PL01_3, colMaTrangThai_PL01_3);
						SetDefaultLanDau(sView, PeriodInfo, (int) iRow, colTrangThai_PL01_3, colMaTrangThai_PL01_3);
					}
				}
				// The table check guards only the two sync calls below. The status defaults above
				// have already been written by this point.
				int indextable = GeneralFunctions.DetectIndexOfTable(s, (int) iRow);
				if (indextable < 0) return;
				GeneralFunctions.UpdateFromSViewToSInfo(sView, (int) iRow, -1, s.Tables[0].RowsInfo, s.Tables[0]);
				GeneralFunctions.UpdateFromSViewToSInfo(sView, (int) iRow, -1, s.Tables[1].RowsInfo, s.Tables[1]);
			}
			catch (Exception exx)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
			}
		}

		/// <summary>
		/// Opens the listing file for sheet 0.
		/// </summary>
		public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
		{
			try
			{
				// The position comes from the active sheet's active cell, which uses zero-based
				// indexes; idxRow and idxCol are not consulted. Only row index 4, column index 1
				// triggers the file.
				int iCol2 = winFpSpread.ActiveSheet.ActiveColumnIndex;
				int iRow2 = winFpSpread.ActiveSheet.ActiveRowIndex;
				if (iRow2 == 4 && iCol2 == 1)
				{
					// Each sheet's handler passes its own .xls file name to
					// GeneralFunctions.ShowBangKe, and the rest of the logic is identical across
					// the four handlers.
					GeneralFunctions.ShowBangKe("Bang_Ke_01_CCTT_TMDT.xls");
				}
			}
			catch (Exception exx)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
			}

		}

		/// <summary>
		/// Same trigger cell as ButtonClick_0, with sheet 1's listing file.
		/// </summary>
		public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
		{
			try
			{
				int iCol2 = winFpSpread.ActiveSheet.ActiveColumnIndex;
				int iRow2 = winFpSpread.ActiveSheet.ActiveRowIndex;
				if (iRow2 == 4 && iCol2 == 1)
				{
					GeneralFunctions.ShowBangKe("Bang_Ke_01_1_CCTT_TMDT.xls");
				}
			}
			catch (Exception exx)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
			}

		}

		/// <summary>
		/// Same trigger cell as ButtonClick_0, with sheet 2's listing file.
		/// </summary>
		public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
		{
			try
			{
				int iCol2 = winFpSpread.ActiveSheet.ActiveColumnIndex;
				int iRow2 = winFpSpread.ActiveSheet.ActiveRowIndex;
				if (iRow2 == 4 && iCol2 == 1)
				{
					GeneralFunctions.ShowBangKe("Bang_Ke_01_2_CCTT_TMDT.xls");
				}
			}
			catch (Exception exx)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
			}

		}

		/// <summary>
		/// Same trigger cell as ButtonClick_0, with sheet 3's listing file.
		/// </summary>
		public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
		{
			try
			{
				int iCol2 = winFpSpread.ActiveSheet.ActiveColumnIndex;
				int iRow2 = winFpSpread.ActiveSheet.ActiveRowIndex;
				if (iRow2 == 4 && iCol2 == 1)
				{
					GeneralFunctions.ShowBangKe("Bang_Ke_01_3_CCTT_TMDT.xls");
				}
			}
			catch (Exception exx)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
			}

		}

		/// <summary>
		/// Runs the four sheet validations and then recolours tabs from levelWarning. Each
		/// Validate_n seeds its local level from levelWarning[n] but does not write its result
		/// back, and it paints its own tab. The loop below therefore only reapplies levels the
		/// caller already put in the dictionary.
		/// </summary>
		public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
		{
			try
			{
				HTKKFile.deleteLogErrorBigData();
				bool kq = true;
				Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
				Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
				Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
				Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

				// Level 2 always turns the tab pink. Level 1 turns it yellow only while the tab is
				// still white, so a tab that Validate_n painted pink is never lowered: an entry
				// (1, 1) after Validate_1 painted tab 1 pink leaves it pink.
				foreach (KeyValuePair<int, int> item in levelWarning)
				{
					int sheetIndex = item.Key;
					int warningLevel = item.Value;
					if (warningLevel == 2)
						winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
					else if (warningLevel == 1)
						if (winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
							winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
				}
				// kq is never changed after it is set, so the result is true unless an exception
				// reaches the catch below, which returns false.
				return kq;
			}
			catch (Exception exx)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
				return false;
			}

		}

		/// <summary>
		/// Checks every row of sheet 0's first table, reading values from RowsValues by position
		/// and marking cells on the sheet. Pink marks set warningLevel to 2. Yellow marks raise 0
		/// to 1 and never lower a 2, so the final level is the worst one found across all rows.
		/// </summary>
		public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
		{
			try
			{
				int warningLevel = 0;
				// TryGetValue leaves 0 when key 0 is missing, so a fresh dictionary starts the
				// sheet with no warnings.
				levelWarning.TryGetValue(0, out warningLevel);
				SheetView sView = winFpSpread.Sheets[0];
				HTKKCMCSheetInfo s = ToKhaiInfo.SheetInfos[0];
				if (s == null) return;
				// The message texts are read from sheet cells named by these ids, so the template
				// controls the wording. The msg_n numbering does not follow the id numbers:
				// msg_11, for example, comes from E_27.
				var msg_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_12"));
				var msg_11 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27"));
				var msg_2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
				var msg_3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14"));
				var msg_9 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
				var msg_10 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21"));
				var msg_12 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
				var msg_13 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
				var msg_21 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
				var msg_22 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15"));
				var msg_23 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29"));
				var msg_24 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"));
				var msg_25 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31"));
				var msg_26 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33"));


				HTKKCMCTableInfo table = s.Tables[0];
				int TableLocationDevStart = table.Location.DataLocationTemplateRowStart;
				// FindIndex maps a sheet column to its position in each row's RowValue list. The
				// template's row must contain every one of these columns, because a -1 here would
				// make the RowValue lookups below throw and the outer catch would end the pass
				// before the tab is coloured.
				int indexColCt7 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt07_TK);
				int indexColCt8 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt08_TK);
				int indexColCt9 = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt09_TK);
				int indexColDiaBanCT10 =
					table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt10_TK);
				int indexColDiaBanCT11 =
					table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt11_TK);
				int indexColDiaBanCT12 =
					table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt12_TK);
				int indexColDiaBanCT13 =
					table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt13_TK);
				int indexColDiaBanCT14 =
					table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt14_TK);
				int indexColDiaBanCT15 =
					table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt15_TK);
				int indexColDiaBanCT16 =
					table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt16_TK);
				int indexColDiaBanCT17 =
					table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt17_TK);
				int indexColDiaBanCT18 =
					table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt18_TK);
				int indexColDiaBanCT19 =
					table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt19_TK);
				int indexColDiaBanCT20 =
					table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colCt20_TK);

				int indexColMaLoaiHinh_TK =
					table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaLoaiHinh_TK);
				int indexColMaLoaiGiayTo_TK =
					table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaLoaiGiayTo_TK);
				int indexColMaTrangThai_TK =
					table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaTrangThai_TK);
				// i counts entries in RowsValues, and the matching sheet row index is
				// TableLocationDevStart + i - 1.
				for (int i = 0; i < table.RowsValues.Count; i++)
				{
					// Old marks are removed from every cell of the row before any check, so a cell
					// corrected since the last pass loses its colour. Locked cells other than
					// column B get RemoveValidateBackGround and all other cells get
					// RemoveValidate; Ct20, locked by AutoBindData_0, takes the first path.
					foreach (var cell in table.RowsInfo.Cells)
					{
						if (sView.Cells[TableLocationDevStart + i - 1, cell.CellTemplate.ColIndex - 1].Locked &&
						    (HTKKFile.ColumnLettersToIndex("B") != cell.CellTemplate.ColIndex))
						{
							HTKKFile.RemoveValidateBackGround(sView, TableLocationDevStart + i - 1,
								cell.CellTemplate.ColIndex - 1);
						}
						else HTKKFile.RemoveValidate(sView, TableLocationDevStart + i - 1,
							cell.CellTemplate.ColIndex - 1, false);
					}
					// Values come from the model, not from the sheet text, so an edit not yet
					// synced by CellChange_0 is not seen here.
					string valueColCt7 = table.RowsValues[i].RowValue[indexColCt7];
					string valueColCt8 = table.RowsValues[i].RowValue[indexColCt8];
					string valueColCt9 = table.RowsValues[i].RowValue[indexColCt9];
					string valueColDiaBanCT10 = table.RowsValues[i].RowValue[indexColDiaBanCT10];
					string valueColDiaBanCT11 = table.RowsValues[i].RowValue[indexColDiaBanCT11];
					string valueColDiaBanCT12 = table.RowsValues[i].RowValue[indexColDiaBanCT12];
					string valueColDiaBanCT13 = table.RowsValues[i].RowValue[indexColDiaBanCT13];
					string valueColDiaBanCT14 = table.RowsValues[i].RowValue[indexColDiaBanCT14];
					string valueColDiaBanCT15 = table.RowsValues[i].RowValue[indexColDiaBanCT15];
					string valueColDiaBanCT16 = table.RowsValues[i].RowValue[indexColDiaBanCT16];
					string valueColDiaBanCT17 = table.RowsValues[i].RowValue[indexColDiaBanCT17];
					string valueColDiaBanCT18 = table.RowsValues[i].RowValue[indexColDiaBanCT18];
					string valueColDiaBanCT19 = table.RowsValues[i].RowValue[indexColDiaBanCT19];
					string valueColDiaBanCT20 = table.RowsValues[i].RowValue[indexColDiaBanCT20];

					string valueMaLoaiHinh_TK = table.RowsValues[i].RowValue[indexColMaLoaiHinh_TK];
					string valueMaLoaiGiayTo_TK = table.RowsValues[i].RowValue[indexColMaLoaiGiayTo_TK];
					string valueMaTrangThai_TK = table.RowsValues[i].RowValue[indexColMaTrangThai_TK];
					// Only for declaration type "B" are rows with nothing to validate skipped. For
					// other types a blank row is still checked and its required cells are flagged.
					// Because the marks were cleared above, a skipped row ends with no colour.
					if (PeriodInfo.LoaiToKhai == "B")
					{
						bool IsRowHaveData = GeneralFunctions.HaveToValidateRow(table.RowsInfo, table.RowsValues[i].RowValue.ToArray());
						if (!IsRowHaveData) continue;
					}
					// Ct07, Ct08 and Ct09 are required on every validated row and raise pink
					// marks. The label comes from FomartTenChiTieu with the field number.
					if (string.IsNullOrEmpty(valueColCt7))
					{
						HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1, colCt07_TK - 1,
							(GeneralFunctions.FomartTenChiTieu("7", "", "") + msg_1) , i + 1);
						warningLevel = 2;
					}

					// The duplicate count covers the whole table and includes the current row, so
					// any value seen twice flags every row that holds it. For example, Ct07 values
					// "A", "A", "B" flag rows 0 and 1 but not row 2.
					if (!string.IsNullOrEmpty(valueColCt7))
					{
						int countCells = table.RowsValues.Where(x =>
							x.RowValue[indexColCt7] == valueColCt7).Count();
						if (countCells > 1)
						{
							HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1, colCt07_TK - 1,
								msg_11, i + 1);
							warningLevel = 2;
						}
					}

					// Ct08 is required in the same way as Ct07.
					if (string.IsNullOrEmpty(valueColCt8))
					{
						HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1, colCt08_TK - 1,
							(GeneralFunctions.FomartTenChiTieu("8", "", "") + msg_1) , i + 1);
						warningLevel = 2;
					}
					
					if (string.IsNullOrEmpty(valueColCt9))
					{
						HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1, colCt09_TK - 1,
							(GeneralFunctions.FomartTenChiTieu("9", "", "") + msg_1) , i + 1);
						warningLevel = 2;
					}

					// Flags a Ct09 text that has no code in column AX beside it. Type-dependent
					// rules below compare that code column, not the text.
					if (!string.IsNullOrEmpty(valueColCt9) && string.IsNullOrEmpty(valueMaLoaiHinh_TK))
					{
						HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1, colCt09_TK - 1,
							msg_2, i + 1);
						warningLevel = 2;
					}

					// Only the first matching branch of this chain fires. Types "02" and "04" need
					// Ct10 first and then a document code. For example, type "04" with Ct10 filled
					// and document code "01" skips the first three branches and gets msg_21, while
					// type "02" with document code "03" gets msg_12.
					if ((valueMaLoaiHinh_TK == maLoaiHinh_CaNhan_VN || valueMaLoaiHinh_TK == maLoaiHinh_CaNhan_NN) &&
					    string.IsNullOrEmpty(valueColDiaBanCT10))
					{
						HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1, colCt10_TK - 1,
							GeneralFunctions.FomartTenChiTieu("10", "", "") + msg_1);
						if (!(warningLevel == 2)) warningLevel = 1;
					}
					else if ((valueMaLoaiHinh_TK == maLoaiHinh_CaNhan_VN || valueMaLoaiHinh_TK == maLoaiHinh_CaNhan_NN) &&
					         !string.IsNullOrEmpty(valueColDiaBanCT10) && string.IsNullOrEmpty(valueMaLoaiGiayTo_TK))
					{
						HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1, colCt10_TK - 1,
							msg_2);
						if (!(warningLevel == 2)) warningLevel = 1;
					}
					else if (valueMaLoaiHinh_TK == maLoaiHinh_CaNhan_VN &&
					         !string.IsNullOrEmpty(valueColDiaBanCT10) &&
					         !string.IsNullOrEmpty(valueMaLoaiGiayTo_TK) &&
					         valueMaLoaiGiayTo_TK == maLoaiGiayTo_HoChieu
						)
					{
						HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1, colCt10_TK - 1,
							msg_12);
						if (!(warningLevel == 2)) warningLevel = 1;
					}
					else if (((valueMaLoaiHinh_TK == maLoaiHinh_CaNhan_NN) ||
					          (valueMaLoaiHinh_TK == maLoaiHinh_ToChuc_NN)) &&
					         !string.IsNullOrEmpty(valueColDiaBanCT10) &&
					         !string.IsNullOrEmpty(valueMaLoaiGiayTo_TK) &&
					         (valueMaLoaiGiayTo_TK != maLoaiGiayTo_HoChieu))
					{
						HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1, colCt10_TK - 1,
							msg_21);
						if (!(warningLevel == 2)) warningLevel = 1;
					}

					// Ct11 becomes required once Ct10 holds something, whatever the type.
					if (!string.IsNullOrEmpty(valueColDiaBanCT10) && string.IsNullOrEmpty(valueColDiaBanCT11))
					{
						HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1, colCt11_TK - 1,
							GeneralFunctions.FomartTenChiTieu("11", "", "") + msg_1);
						if (!(warningLevel == 2)) warningLevel = 1;
					}

					// Length rules depend on the document code. A 10-character Ct11 fails under
					// "02", which needs 9 or 12 characters, and under "01", which needs 12. The
					// two tests use different codes, so at most one of them fires per row.
					if (!string.IsNullOrEmpty(valueColDiaBanCT10) && !string.IsNullOrEmpty(valueColDiaBanCT11))
					{
						if (valueMaLoaiGiayTo_TK == maLoaiGiayTo_CMDN
						    && valueColDiaBanCT11.Length != 9
						    && valueColDiaBanCT11.Length != 12
						    )
						{
							HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1, colCt11_TK - 1,
								msg_22);
							if (!(warningLevel == 2)) warningLevel = 1;
						}
					}

					if (!string.IsNullOrEmpty(valueColDiaBanCT10) && !string.IsNullOrEmpty(valueColDiaBanCT11))
					{
						if (valueMaLoaiGiayTo_TK == maLoaiGiayTo_CCCD
						    && valueColDiaBanCT11.Length != 12
						    )
						{
							HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1, colCt11_TK - 1,
								msg_23);
							if (!(warningLevel == 2)) warningLevel = 1;
						}
					}

					// For type "01", at least one of Ct12 and Ct13 is required. When both are
					// empty, both cells get msg_3.
					if (valueMaLoaiHinh_TK == maLoaiHinh_ToChuc_VN)
					{
						if (string.IsNullOrEmpty(valueColDiaBanCT12) && string.IsNullOrEmpty(valueColDiaBanCT13))
						{
							HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1, colCt12_TK - 1,
								msg_3);
							HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1, colCt13_TK - 1,
								msg_3);
							if (!(warningLevel == 2)) warningLevel = 1;
						}
					}

					// Any non-empty Ct13 must pass ValidateBase.CheckMaSoThue, whatever the type,
					// and a failure is a pink mark.
					if (!string.IsNullOrEmpty(valueColDiaBanCT13) && !ValidateBase.CheckMaSoThue(valueColDiaBanCT13))
					{
						HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1, colCt13_TK - 1,
							msg_9, 0);
						warningLevel = 2;
					}

					if (!string.IsNullOrEmpty(valueColDiaBanCT14) && Convert.ToDouble(valueColDiaBanCT14) < 0)
					{
						HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1, colCt14_TK - 1,
							msg_10);
						if (!(warningLevel == 2)) warningLevel = 1;
					}

					if (valueMaLoaiHinh_TK == maLoaiHinh_ToChuc_VN)
					{
						if (!string.IsNullOrEmpty(valueColDiaBanCT15) && Convert.ToDouble(valueColDiaBanCT15) < 0)
						{
							HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1, colCt15_TK - 1,
								msg_10);
							if (!(warningLevel == 2)) warningLevel = 1;
						}
					}

					// Ct15 may not exceed Ct14. For example, Ct14 "100" with Ct15 "150" flags Ct15
					// with msg_13, while equal values pass.
					if (!string.IsNullOrEmpty(valueColDiaBanCT15) && !string.IsNullOrEmpty(valueColDiaBanCT14) &&
					    Convert.ToDouble(valueColDiaBanCT15) > Convert.ToDouble(valueColDiaBanCT14))
					{
						HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1, colCt15_TK - 1,
							msg_13);
						if (!(warningLevel == 2)) warningLevel = 1;
					}

					if (!string.IsNullOrEmpty(valueColDiaBanCT16) && Convert.ToDouble(valueColDiaBanCT16) < 0)
					{
						HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1, colCt16_TK - 1,
							msg_10);
						if (!(warningLevel == 2)) warningLevel = 1;
					}

					if (!string.IsNullOrEmpty(valueColDiaBanCT17) && Convert.ToDouble(valueColDiaBanCT17) < 0)
					{
						HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1, colCt17_TK - 1,
							msg_10);
						if (!(warningLevel == 2)) warningLevel = 1;
					}

					// Both dates start as default(DateTime) and keep that value when their cell is
					// empty or fails to parse. The range and order checks below then see that
					// value.
					DateTime ngayBatDau = new DateTime();
					DateTime ngayKetThuc = new DateTime();
					if (string.IsNullOrEmpty(valueColDiaBanCT18))
					{
						HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1, colCt18_TK - 1,
							GeneralFunctions.FomartTenChiTieu("18", "", "") + msg_1);
						if (!(warningLevel == 2)) warningLevel = 1;
					}

					// Parses Ct18, trying the compact pattern or the slashed pattern depending on
					// whether the text contains a slash.
					if (!string.IsNullOrEmpty(valueColDiaBanCT18))
					{
						try
						{
							// IndexOf <= 0 picks the compact ddMMyyyy pattern when the text has no
							// slash or starts with one; otherwise dd/MM/yyyy is used. ParseExact
							// needs the whole text to match, so a slashed date without leading
							// zeros fails and lands in the catch with msg_26.
							if (valueColDiaBanCT18.IndexOf("/") <= 0)
								ngayBatDau = DateTime.ParseExact(valueColDiaBanCT18, "ddMMyyyy",
									System.Globalization.CultureInfo.CurrentCulture);
							else
								ngayBatDau = DateTime.ParseExact(valueColDiaBanCT18, "dd/MM/yyyy",
									System.Globalization.CultureInfo.CurrentCulture);
						}
						catch
						{
							HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1, colCt18_TK - 1,
								msg_26, i + 1);
							warningLevel = 2;
						}
					}
					
					// After a failed parse, ngayBatDau is still default(DateTime), which is
					// earlier than any period start, so this check adds msg_24 on top of msg_26.
					// Dates equal to either bound pass. Before AutoBindData_0 runs, both bounds
					// are the DateTime.Now captured when the instance was built.
					if (!string.IsNullOrEmpty(valueColDiaBanCT18))
					{
						if (DateTime.Compare(ngayBatDau, ngayDauQuy) < 0 ||
						    DateTime.Compare(ngayCuoiQuy, ngayBatDau) < 0)
						{
							HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1, colCt18_TK - 1,
								msg_24, i + 1);
							warningLevel = 2;
						}
					}


					// Ct19 is parsed before its blank check, the reverse of the order used for
					// Ct18, with the same two patterns.
					if (!string.IsNullOrEmpty(valueColDiaBanCT19))
					{
						try
						{
							if (valueColDiaBanCT19.IndexOf("/") <= 0)
								ngayKetThuc = DateTime.ParseExact(valueColDiaBanCT19, "ddMMyyyy",
									System.Globalization.CultureInfo.CurrentCulture);
							else
								ngayKetThuc = DateTime.ParseExact(valueColDiaBanCT19, "dd/MM/yyyy",
									System.Globalization.CultureInfo.CurrentCulture);
						}
						catch
						{
							HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1, colCt19_TK - 1,
								msg_26, i + 1);
							warningLevel = 2;
						}
					}
					
					if (string.IsNullOrEmpty(valueColDiaBanCT19))
					{
						HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1, colCt19_TK - 1,
							GeneralFunctions.FomartTenChiTieu("19", "", "") + msg_1);
						if (!(warningLevel == 2)) warningLevel = 1;
					}

					
					if (!string.IsNullOrEmpty(valueColDiaBanCT19))
					{
						if (DateTime.Compare(ngayKetThuc, ngayDauQuy) < 0 ||
						    DateTime.Compare(ngayCuoiQuy, ngayKetThuc) < 0)
						{
							HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1, colCt19_TK - 1,
								msg_24, i + 1);
							warningLevel = 2;
						}
					}
					

					// A start date after the end date flags both cells, while equal dates pass. A
					// failed parse on one side compares default(DateTime), so an unparsable Ct19
					// next to a valid Ct18 also raises msg_25.
					if (!string.IsNullOrEmpty(valueColDiaBanCT18) && !string.IsNullOrEmpty(valueColDiaBanCT19))
					{
						if (DateTime.Compare(ngayBatDau, ngayKetThuc) > 0)
						{
							HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1, colCt18_TK - 1,
								msg_25, i + 1);
							warningLevel = 2;
							HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1, colCt19_TK - 1,
								msg_25, i + 1);
							warningLevel = 2;
						}
					}

					// The status name is required. AutoBindData_0 locks this column, so it is
					// normally filled by the defaults or the import rather than typed.
					if (string.IsNullOrEmpty(valueColDiaBanCT20))
					{
						HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1, colCt20_TK - 1,
							GeneralFunctions.FomartTenChiTieu("20", "", "") + msg_1);
						if (!(warningLevel == 2)) warningLevel = 1;
					}

					// A status name without a code in AZ raises msg_2, as for the other text and
					// code pairs.
					if (! string.IsNullOrEmpty(valueColDiaBanCT20) && string.IsNullOrEmpty(valueMaTrangThai_TK))
					{
						HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1, colCt20_TK - 1,
							msg_2);
						if (!(warningLevel == 2)) warningLevel = 1;
					}

				}

				// The tab shows the highest level reached, including any level seeded from
				// levelWarning[0]: 2 gives pink, 1 gives yellow and 0 gives white.
				if (warningLevel == 2)
					sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
				else
					sView.FpSpread.TabStrip[0].BackColor = warningLevel == 1 ? Color.Yellow : Color.White;
			}
			catch (Exception exx)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
			}
		}

		/// <summary>
		/// Validates every table of sheet 1. ctCuuTableIndex tracks the current table so that
		/// messages get TenBang_PL01_1's prefix. haveSHThue is shared across tables and, once both
		/// tables are found empty, lets blank rows be checked.
		/// </summary>
		public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
		{
			try
			{
				int warningLevel = 0;
				// The level is seeded from key 1 and then only raised, in the same way as in
				// Validate_0.
				levelWarning.TryGetValue(1, out warningLevel);
				SheetView sView = winFpSpread.Sheets[1];
				HTKKCMCSheetInfo s = ToKhaiInfo.SheetInfos[1];
				if (s == null) return;
				var msg_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_12"));
				var msg_2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
				var msg_3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18"));
				var msg_9 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
				var msg_10 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21"));
				var msg_11 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
				var msg_12 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19"));
				var msg_13 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27"));
				var msg_14 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32"));
				var msg_15 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34"));
				var msg_16 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35"));

				// Starts true and is only ever set to false. Once the empty-tables case is found,
				// it stays in force for the rest of the rows and tables.
				bool haveSHThue = true;

				// Counts tables in iteration order, so position 0 gets the first prefix from
				// TenBang_PL01_1 and position 1 the second.
				int ctCuuTableIndex = 0;
				foreach (HTKKCMCTableInfo table_2 in s.Tables)
				{
					HTKKCMCTableInfo table_1 = table_2;
					int TableLocationDevStart = table_1.Location.DataLocationTemplateRowStart;
					// Positions of Ct07 and MaLoaiHinh in sheet 0's first table, used by the
					// cross-check against the main sheet. They are looked up again for each table
					// but do not depend on it.
					int indexColCt7_TK = ToKhaiInfo.SheetInfos[0].Tables[0].RowsInfo.Cells.FindIndex(x =>
						x.CellTemplate.ColIndex == colCt07_TK);
					int indexColMaLoaiHinh_TK = ToKhaiInfo.SheetInfos[0].Tables[0].RowsInfo.Cells.FindIndex(x =>
						x.CellTemplate.ColIndex == colMaLoaiHinh_TK);

					// Column positions within this table's RowValue list. Every sheet 1 table
					// shares the same column numbers, so a table's template missing any of these
					// columns stops the pass in the catch.
					int indexColMaQLSan =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaQLSan_PL01_1);
					int indexColenLoaiHinh =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colTenLoaiHinh_PL01_1);
					int indexColEmail = table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colEmail_PL01_1);
					int indexColPhone =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colPhone_PL01_1);
					int indexColQuocGia1 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colQuocGia1_PL01_1);
					int indexColTinh1 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colTinh1_PL01_1);
					int indexColHuyen1 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colHuyen1_PL01_1);
					int indexColPhuong1 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colPhuong1_PL01_1);
					int indexColSoNha1 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colSoNha1_PL01_1);
					int indexColQuocGia2 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colQuocGia2_PL01_1);
					int indexColTinh2 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colTinh2_PL01_1);
					int indexColHuyen2 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colHuyen2_PL01_1);
					int indexColPhuong2 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colPhuong2_PL01_1);
					int indexColSoNha2 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colSoNha2_PL01_1);
					int indexColTrangThai =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colTrangThai_PL01_1);

					int indexColMaLoaiHinh =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaLoaiHinh_PL01_1);

					int indexColMaQuocGia1 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaQuocGia1_PL01_1);
					int indexColMaTinh1 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaTinh1_PL01_1);
					int indexColMaHuyen1 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaHuyen1_PL01_1);
					int indexColMaPhuong1 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaPhuong1_PL01_1);
					int indexColMaQuocGia2 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaQuocGia2_PL01_1);
					int indexColMaTinh2 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaTinh2_PL01_1);
					int indexColMaHuyen2 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaHuyen2_PL01_1);
					int indexColMaPhuong2 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaPhuong2_PL01_1);
					int indexColMaTrangThai =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaTrangThai_PL01_1);

					for (int i = 0; i < table_1.RowsValues.Count; i++)
					{
						// Clears old marks exactly as Validate_0 does, before the skip rules
						// below, so skipped rows end up unmarked.
						foreach (var cell in table_1.RowsInfo.Cells)
						{
							if (sView.Cells[TableLocationDevStart + i - 1, cell.CellTemplate.ColIndex - 1].Locked &&
							    (HTKKFile.ColumnLettersToIndex("B") != cell.CellTemplate.ColIndex))
							{
								HTKKFile.RemoveValidateBackGround(sView, TableLocationDevStart + i - 1,
									cell.CellTemplate.ColIndex - 1);
							}
							else HTKKFile.RemoveValidate(sView, TableLocationDevStart + i - 1,
								cell.CellTemplate.ColIndex - 1, false);
						}

						// IsRowHaveData decides both the type "B" skip and, later, whether the
						// field checks run for this row.
						bool IsRowHaveData = false;
						IsRowHaveData = GeneralFunctions.HaveToValidateRow(table_1.RowsInfo,
							table_1.RowsValues[i].RowValue.ToArray());

						// For type "B", blank rows are dropped here, before the empty-tables rule,
						// so that rule never fires for type "B".
						if (PeriodInfo.LoaiToKhai == "B" && !IsRowHaveData) continue;
						
						// When each table has exactly one row and neither row holds data, both
						// tables' MaQLSan cells are marked with msg_16 and haveSHThue turns false.
						// For example, a type "C" declaration with one blank row in each table
						// gets those two pink marks, and its blank rows then go through the
						// required-field checks below.
						if (s.Tables[0].RowsValues.Count == 1 &&
						    s.Tables[1].RowsValues.Count == 1)
						{
							var temp1 = GeneralFunctions.HaveToValidateRow(
								s.Tables[0].RowsInfo,
								s.Tables[0].RowsValues[0].RowValue.ToArray());
							var temp2 =
								GeneralFunctions.HaveToValidateRow(
									s.Tables[1].RowsInfo,
									s.Tables[1].RowsValues[0].RowValue.ToArray());
							if (!temp1 && !temp2)
							{
								int indexTableAtSheet_2 =
									s.Tables[0].Location.DataLocationTemplateRowStart;
								int indexTableAtSheet_3 =
									s.Tables[1].Location.DataLocationTemplateRowStart;
								// The marks go on the first data row of each table. This block
								// runs once per table while the condition holds, so the same two
								// cells are marked again on the second table's turn.
								HTKKFile.SetNodeBackGroundPink(sView, indexTableAtSheet_2 - 1, colMaQLSan_PL01_1 - 1,
									msg_16, i + 1);
								HTKKFile.SetNodeBackGroundPink(sView, indexTableAtSheet_3 - 1, colMaQLSan_PL01_1 - 1,
									msg_16, i + 1);
								warningLevel = 2;
								haveSHThue = false;
							}
						}
						else
						{
							// Outside the one-row-each case, the test reads the table's first row
							// for every i. It therefore keeps or skips the table's rows as a
							// whole, depending on whether row 0 has data.
							var temp =
								GeneralFunctions.HaveToValidateRow(table_1.RowsInfo,
										table_1.RowsValues[0].RowValue.ToArray());
							if (!temp)
							{
								continue;
							}
						}

						
						// Blank rows reach the checks only after haveSHThue has turned false.
						// Non-blank rows always reach them.
						if (IsRowHaveData || haveSHThue == false)
						{
							var valueColMaQLSan_PL01_1 = table_1.RowsValues[i].RowValue[indexColMaQLSan];
							var valueColenLoaiHinh = table_1.RowsValues[i].RowValue[indexColenLoaiHinh];
							var valueColEmail = table_1.RowsValues[i].RowValue[indexColEmail];
							var valueColPhone = table_1.RowsValues[i].RowValue[indexColPhone];
							var valueColQuocGia1 = table_1.RowsValues[i].RowValue[indexColQuocGia1];
							var valueColTinh1 = table_1.RowsValues[i].RowValue[indexColTinh1];
							var valueColHuyen1 = table_1.RowsValues[i].RowValue[indexColHuyen1];
							var valueColPhuong1 = table_1.RowsValues[i].RowValue[indexColPhuong1];
							var valueColSoNha1 = table_1.RowsValues[i].RowValue[indexColSoNha1];
							var valueColQuocGia2 = table_1.RowsValues[i].RowValue[indexColQuocGia2];
							var valueColTinh2 = table_1.RowsValues[i].RowValue[indexColTinh2];
							var valueColHuyen2 = table_1.RowsValues[i].RowValue[indexColHuyen2];
							var valueColPhuong2 = table_1.RowsValues[i].RowValue[indexColPhuong2];
							var valueColSoNha2 = table_1.RowsValues[i].RowValue[indexColSoNha2];
							var valueColTrangThai = table_1.RowsValues[i].RowValue[indexColTrangThai];


							var valueColMaLoaiHinh = table_1.RowsValues[i].RowValue[indexColMaLoaiHinh];

							var valueColMaQuocGia1 = table_1.RowsValues[i].RowValue[indexColMaQuocGia1];
							var valueColMaTinh1 = table_1.RowsValues[i].RowValue[indexColMaTinh1];
							var valueColMaHuyen1 = table_1.RowsValues[i].RowValue[indexColMaHuyen1];
							var valueColMaPhuong1 = table_1.RowsValues[i].RowValue[indexColMaPhuong1];
							var valueColMaQuocGia2 = table_1.RowsValues[i].RowValue[indexColMaQuocGia2];
							var valueColMaTinh2 = table_1.RowsValues[i].RowValue[indexColMaTinh2];
							var valueColMaHuyen2 = table_1.RowsValues[i].RowValue[indexColMaHuyen2];
							var valueColMaPhuong2 = table_1.RowsValues[i].RowValue[indexColMaPhuong2];
							var valueColMaTrangThai = table_1.RowsValues[i].RowValue[indexColMaTrangThai];

							// A QuocGia1 text without its code is flagged in every table. The
							// other code-presence checks below apply only to the table named
							// tableName1_PL01_1.
							if (!string.IsNullOrEmpty(valueColQuocGia1) && string.IsNullOrEmpty(valueColMaQuocGia1))
							{
								HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
									colQuocGia1_PL01_1 - 1,
									msg_2, i + 1);
								warningLevel = 2;
							}

							// For the named table, each filled text column in the two addresses
							// and the status must have its code column filled. Missing codes are
							// pink marks.
							if (table_1.TableName == tableName1_PL01_1)
							{
								if (!string.IsNullOrEmpty(valueColTinh1) && string.IsNullOrEmpty(valueColMaTinh1))
								{
									HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
										colTinh1_PL01_1 - 1,
										msg_2, i + 1);
									warningLevel = 2;
								}

								if (!string.IsNullOrEmpty(valueColHuyen1) && string.IsNullOrEmpty(valueColMaHuyen1))
								{
									HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
										colHuyen1_PL01_1 - 1,
										msg_2, i + 1);
									warningLevel = 2;
								}

								if (!string.IsNullOrEmpty(valueColPhuong1) && string.IsNullOrEmpty(valueColMaPhuong1))
								{
									HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
										colPhuong1_PL01_1 - 1,
										msg_2, i + 1);
									warningLevel = 2;
								}

								if (!string.IsNullOrEmpty(valueColQuocGia2) && string.IsNullOrEmpty(valueColMaQuocGia2))
								{
									HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
										colQuocGia2_PL01_1 - 1,
										msg_2, i + 1);
									warningLevel = 2;
								}

								if (!string.IsNullOrEmpty(valueColTinh2) && string.IsNullOrEmpty(valueColMaTinh2))
								{
									HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
										colTinh2_PL01_1 - 1,
										msg_2, i + 1);
									warningLevel = 2;
								}

								if (!string.IsNullOrEmpty(valueColHuyen2) && string.IsNullOrEmpty(valueColMaHuyen2))
								{
									HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
										colHuyen2_PL01_1 - 1,
										msg_2, i + 1);
									warningLevel = 2;
								}

								if (!string.IsNullOrEmpty(valueColPhuong2) && string.IsNullOrEmpty(valueColMaPhuong2))
								{
									HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
										colPhuong2_PL01_1 - 1,
										msg_2, i + 1);
									warningLevel = 2;
								}

								if (!string.IsNullOrEmpty(valueColTrangThai) && string.IsNullOrEmpty(valueColMaTrangThai))
								{
									HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
										colTrangThai_PL01_1 - 1,
										msg_2, i + 1);
									warningLevel = 2;
								}
							}

							// MaQLSan is required. The message is prefixed with the table's label
							// from TenBang_PL01_1 so that the user can tell the two tables apart.
							if (string.IsNullOrEmpty(valueColMaQLSan_PL01_1))
							{
								HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
									colMaQLSan_PL01_1 - 1,
									TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("5", "", "") + msg_1,
									i + 1);
								warningLevel = 2;
							}

							// Duplicates are counted within the current table only, so the same
							// MaQLSan in table 0 and table 1 is not flagged. A value repeated
							// inside one table flags every row that holds it.
							if (!string.IsNullOrEmpty(valueColMaQLSan_PL01_1))
							{
								int countCells = table_1.RowsValues.Where(x =>
									x.RowValue[indexColMaQLSan] == valueColMaQLSan_PL01_1).Count();
								if (countCells > 1)
								{
									HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
										colMaQLSan_PL01_1 - 1,
										msg_13, i + 1);
									warningLevel = 2;
								}
							}

							// The type text is required, and a filled type text needs its code in
							// AZ.
							if (string.IsNullOrEmpty(valueColenLoaiHinh))
							{
								HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
									colTenLoaiHinh_PL01_1 - 1,
									GeneralFunctions.FomartTenChiTieu("6", "", "") + msg_1, i + 1);
								warningLevel = 2;
							}

							if (!string.IsNullOrEmpty(valueColenLoaiHinh) && string.IsNullOrEmpty(valueColMaLoaiHinh))
							{
								HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
									colTenLoaiHinh_PL01_1 - 1,
									msg_2, i + 1);
								warningLevel = 2;
							}

							// The pair (MaQLSan, type code) must exist in sheet 0 as (Ct07,
							// MaLoaiHinh). Sheet 0 values are trimmed before comparing and these
							// values are not. For example, sheet 0 holding "S1 " with type "01"
							// matches "S1" with "01", and no match gives a yellow msg_15.
							if (!string.IsNullOrEmpty(valueColMaLoaiHinh) && !string.IsNullOrEmpty(valueColMaQLSan_PL01_1))
							{
								var table_TK = ToKhaiInfo.SheetInfos[0].Tables[0];
								int countCells = table_TK.RowsValues.Where(x =>
									x.RowValue[indexColCt7_TK].Trim() == valueColMaQLSan_PL01_1 &&
									x.RowValue[indexColMaLoaiHinh_TK].Trim() == valueColMaLoaiHinh).Count();
								if (countCells <= 0)
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colTenLoaiHinh_PL01_1 - 1,
										msg_15);
									if (!(warningLevel == 2)) warningLevel = 1;
								}
							}

							// At least one of email and phone must be filled. When both are empty,
							// both cells get msg_3.
							if (string.IsNullOrEmpty(valueColEmail) && string.IsNullOrEmpty(valueColPhone))
							{
								HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
									colEmail_PL01_1 - 1, msg_3);
								HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
									colPhone_PL01_1 - 1, msg_3);
								if (!(warningLevel == 2)) warningLevel = 1;
							}

							// Types "01" and "03" must fill the first address. The second address
							// is all-or-nothing: once any of its fields is filled, each empty one
							// is flagged. For example, with only Huyen2 filled, Tinh2, Phuong2 and
							// SoNha2 are flagged, and so is QuocGia2 outside the named table.
							if (valueColMaLoaiHinh == maLoaiHinh_ToChuc_VN || valueColMaLoaiHinh == maLoaiHinh_ToChuc_NN)
							{
								// The first country is required only outside the named table.
								// Inside it, the country is left out of these address rules.
								if (string.IsNullOrEmpty(valueColQuocGia1) && table_1.TableName != tableName1_PL01_1)
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colQuocGia1_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("9", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}

								// Province, district, ward and house number of the first address
								// are each required for these types, with the field numbers 10 to
								// 13 in the message.
								if (string.IsNullOrEmpty(valueColTinh1))
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colTinh1_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("10", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}

								if (string.IsNullOrEmpty(valueColHuyen1))
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colHuyen1_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("11", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}

								if (string.IsNullOrEmpty(valueColPhuong1))
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colPhuong1_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("12", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}


								if (string.IsNullOrEmpty(valueColSoNha1))
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colSoNha1_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("13", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}

								// The second-address rules that follow treat a filled QuocGia2 as
								// starting that address, but only outside the named table.
								if (string.IsNullOrEmpty(valueColQuocGia2) && table_1.TableName != tableName1_PL01_1 &&
								    (!string.IsNullOrEmpty(valueColTinh2) || !string.IsNullOrEmpty(valueColHuyen2) ||
								     !string.IsNullOrEmpty(valueColPhuong2) || !string.IsNullOrEmpty(valueColSoNha2))
								)
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colQuocGia2_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("14", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}

								// Each second-address field is flagged when it is empty while any
								// of the other three fields is filled, or while QuocGia2 is filled
								// outside the named table.
								if (string.IsNullOrEmpty(valueColTinh2) &&
								    (!string.IsNullOrEmpty(valueColHuyen2) ||
								     !string.IsNullOrEmpty(valueColPhuong2) || !string.IsNullOrEmpty(valueColSoNha2) ||
								     (!string.IsNullOrEmpty(valueColQuocGia2) && table_1.TableName != tableName1_PL01_1))
								)
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colTinh2_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("15", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}

								if (string.IsNullOrEmpty(valueColHuyen2) &&
								    (!string.IsNullOrEmpty(valueColTinh2) ||
								     !string.IsNullOrEmpty(valueColPhuong2) || !string.IsNullOrEmpty(valueColSoNha2) ||
								     (!string.IsNullOrEmpty(valueColQuocGia2) && table_1.TableName != tableName1_PL01_1))
								)
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colHuyen2_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("16", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}

								if (string.IsNullOrEmpty(valueColPhuong2) &&
								    (!string.IsNullOrEmpty(valueColHuyen2) ||
								     !string.IsNullOrEmpty(valueColTinh2) || !string.IsNullOrEmpty(valueColSoNha2) ||
								     (!string.IsNullOrEmpty(valueColQuocGia2) && table_1.TableName != tableName1_PL01_1))
								)
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colPhuong2_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("17", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}

								if (string.IsNullOrEmpty(valueColSoNha2) &&
								    (!string.IsNullOrEmpty(valueColHuyen2) ||
								     !string.IsNullOrEmpty(valueColTinh2) || !string.IsNullOrEmpty(valueColPhuong2) ||
								     (!string.IsNullOrEmpty(valueColQuocGia2) && table_1.TableName != tableName1_PL01_1))
								)
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colSoNha2_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("18", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}
							}
							else
							{
								// Other types need at least one address field. When all eight
								// fields are empty, each of them gets msg_12, and the
								// all-or-nothing checks below then add nothing because no field is
								// filled.
								if (string.IsNullOrEmpty(valueColTinh1) && string.IsNullOrEmpty(valueColHuyen1) &&
								    string.IsNullOrEmpty(valueColPhuong1) && string.IsNullOrEmpty(valueColSoNha1) &&
								    string.IsNullOrEmpty(valueColTinh2) && string.IsNullOrEmpty(valueColHuyen2) &&
								    string.IsNullOrEmpty(valueColPhuong2) && string.IsNullOrEmpty(valueColSoNha2))
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colTinh1_PL01_1 - 1, msg_12);
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colTinh2_PL01_1 - 1, msg_12);
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colHuyen1_PL01_1 - 1, msg_12);
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colHuyen2_PL01_1 - 1, msg_12);
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colPhuong1_PL01_1 - 1, msg_12);
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colPhuong2_PL01_1 - 1, msg_12);
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colSoNha1_PL01_1 - 1, msg_12);
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colSoNha2_PL01_1 - 1, msg_12);
									if (!(warningLevel == 2)) warningLevel = 1;
								}

								// From here both addresses follow the all-or-nothing rule. In the
								// conditions for the first address, && binds tighter than ||, so a
								// filled QuocGia1 counts only outside the named table, the same
								// effect as the bracketed form used for the second address.
								if (string.IsNullOrEmpty(valueColQuocGia1) && table_1.TableName != tableName1_PL01_1 &&
								    (!string.IsNullOrEmpty(valueColTinh1) || !string.IsNullOrEmpty(valueColHuyen1) ||
								     !string.IsNullOrEmpty(valueColPhuong1) || !string.IsNullOrEmpty(valueColSoNha1))
								)
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colQuocGia1_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("9", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}

								// Tinh1, Huyen1, Phuong1 and SoNha1 are each flagged when empty
								// while another field of the first address is filled.
								if (string.IsNullOrEmpty(valueColTinh1) &&
								    (!string.IsNullOrEmpty(valueColHuyen1) || !string.IsNullOrEmpty(valueColPhuong1) ||
								     !string.IsNullOrEmpty(valueColSoNha1) ||
								     !string.IsNullOrEmpty(valueColQuocGia1) && table_1.TableName != tableName1_PL01_1)
								)
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colTinh1_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("10", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}

								if (string.IsNullOrEmpty(valueColHuyen1) &&
								    (!string.IsNullOrEmpty(valueColTinh1) ||
								     !string.IsNullOrEmpty(valueColPhuong1) || !string.IsNullOrEmpty(valueColSoNha1) ||
								     !string.IsNullOrEmpty(valueColQuocGia1) && table_1.TableName != tableName1_PL01_1)
								)
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colHuyen1_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("11", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}

								if (string.IsNullOrEmpty(valueColPhuong1) &&
								    (!string.IsNullOrEmpty(valueColHuyen1) ||
								     !string.IsNullOrEmpty(valueColTinh1) || !string.IsNullOrEmpty(valueColSoNha1) ||
								     !string.IsNullOrEmpty(valueColQuocGia1) && table_1.TableName != tableName1_PL01_1)
								)
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colPhuong1_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("12", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}

								if (string.IsNullOrEmpty(valueColSoNha1) &&
								    (!string.IsNullOrEmpty(valueColHuyen1) ||
								     !string.IsNullOrEmpty(valueColTinh1) || !string.IsNullOrEmpty(valueColPhuong1) ||
								     !string.IsNullOrEmpty(valueColQuocGia1) && table_1.TableName != tableName1_PL01_1)
								)
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colSoNha1_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("13", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}

								if (string.IsNullOrEmpty(valueColQuocGia2) && table_1.TableName != tableName1_PL01_1 &&
								    (!string.IsNullOrEmpty(valueColTinh2) || !string.IsNullOrEmpty(valueColHuyen2) ||
								     !string.IsNullOrEmpty(valueColPhuong2) || !string.IsNullOrEmpty(valueColSoNha2))
								)
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colQuocGia2_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("14", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}

								if (string.IsNullOrEmpty(valueColTinh2) &&
								    (!string.IsNullOrEmpty(valueColHuyen2) || !string.IsNullOrEmpty(valueColPhuong2) ||
								     !string.IsNullOrEmpty(valueColSoNha2) ||
								     (!string.IsNullOrEmpty(valueColQuocGia2) && table_1.TableName != tableName1_PL01_1))
								)
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colTinh2_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("15", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}

								if (string.IsNullOrEmpty(valueColHuyen2) &&
								    (!string.IsNullOrEmpty(valueColTinh2) || !string.IsNullOrEmpty(valueColPhuong2) ||
								     !string.IsNullOrEmpty(valueColSoNha2) ||
								     (!string.IsNullOrEmpty(valueColQuocGia2) && table_1.TableName != tableName1_PL01_1))
								)
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colHuyen2_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("16", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}

								if (string.IsNullOrEmpty(valueColPhuong2) &&
								    (!string.IsNullOrEmpty(valueColHuyen2) ||
								     !string.IsNullOrEmpty(valueColTinh2) || !string.IsNullOrEmpty(valueColSoNha2) ||
								     (!string.IsNullOrEmpty(valueColQuocGia2) && table_1.TableName != tableName1_PL01_1))
								)
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colPhuong2_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("17", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}

								if (string.IsNullOrEmpty(valueColSoNha2) &&
								    (!string.IsNullOrEmpty(valueColHuyen2) ||
								     !string.IsNullOrEmpty(valueColTinh2) || !string.IsNullOrEmpty(valueColPhuong2) ||
								     (!string.IsNullOrEmpty(valueColQuocGia2) && table_1.TableName != tableName1_PL01_1))
								)
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colSoNha2_PL01_1 - 1,
										TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("18", "", "") + msg_1);
									if (!(warningLevel == 2)) warningLevel = 1;
								}
							}

							// The status code is required whatever the type. The mark is placed on
							// the status name column, since that is the visible column.
							if (string.IsNullOrEmpty(valueColMaTrangThai))
							{
								HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
									colTrangThai_PL01_1 - 1,
									TenBang_PL01_1(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("19", "", "") + msg_1);
								if (!(warningLevel == 2)) warningLevel = 1;
							}



							// For the named table, a complete province, district and ward code
							// triple must pass ValidateDiaBan. A failure marks all three text
							// cells of that address pink, and a partly filled triple is not
							// checked.
							if ((table_1.TableName == tableName1_PL01_1) &&
							    !string.IsNullOrEmpty(valueColMaTinh1) && !string.IsNullOrEmpty(valueColMaHuyen1) &&
							    !string.IsNullOrEmpty(valueColMaPhuong1))
								if (!GeneralFunctions.ValidateDiaBan(valueColMaTinh1, valueColMaHuyen1, valueColMaPhuong1))
								{
									HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
										colTinh1_PL01_1 - 1,
										msg_14, i + 1);
									HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
										colHuyen1_PL01_1 - 1,
										msg_14, i + 1);
									HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
										colPhuong1_PL01_1 - 1,
										msg_14, i + 1);
									warningLevel = 2;
								}

							if ((table_1.TableName == tableName1_PL01_1) &&
							    !string.IsNullOrEmpty(valueColMaTinh2) && !string.IsNullOrEmpty(valueColMaHuyen2) &&
							    !string.IsNullOrEmpty(valueColMaPhuong2))
								if (!GeneralFunctions.ValidateDiaBan(valueColMaTinh2, valueColMaHuyen2, valueColMaPhuong2))
								{
									HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
										colTinh2_PL01_1 - 1,
										msg_14, i + 1);
									HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
										colHuyen2_PL01_1 - 1,
										msg_14, i + 1);
									HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
										colPhuong2_PL01_1 - 1,
										msg_14, i + 1);
									warningLevel = 2;
								}
						}
					}

					// Increments once per table after all of its rows, so TenBang_PL01_1 gets 0
					// for the first table and 1 for the second.
					ctCuuTableIndex++;
				}

				// The tab colour reflects the worst level across all tables of sheet 1 plus the
				// seed from levelWarning[1].
				if (warningLevel == 2)
					sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
				else
					sView.FpSpread.TabStrip[1].BackColor = warningLevel == 1 ? Color.Yellow : Color.White;
			}
			catch (Exception exx)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
			}
		}

		/// <summary>
		/// Checks the single table of sheet 2. Here every cell is cleared with RemoveValidate
		/// regardless of Locked, and the row values are read before the type "B" blank-row skip.
		/// </summary>
		public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
		{
			try
			{
				int warningLevel = 0;
				levelWarning.TryGetValue(2, out warningLevel);
				SheetView sView = winFpSpread.Sheets[2];
				HTKKCMCSheetInfo s = ToKhaiInfo.SheetInfos[2];
				if (s == null) return;
				var msg_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_12"));
				var msg_2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));

				// Only s.Tables[0] is read, and column positions are found once for the whole
				// loop.
				HTKKCMCTableInfo table_1 = s.Tables[0];
				int TableLocationDevStart = table_1.Location.DataLocationTemplateRowStart;
				int indexColMaQLSan =
					table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaQLSan_PL01_2);
				int indexColMaNganhHang =
					table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaNganhHang_PL01_2);
				int indexColLoaiHangHoa =
					table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colLoaiHangHoa_PL01_2);
				int indexColTrangThai =
					table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colTrangThai_PL01_2);
				int indexColMaTrangThai =
					table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaTrangThai_PL01_2);
				for (int i = 0; i < table_1.RowsValues.Count; i++)
				{
					foreach (var cell in table_1.RowsInfo.Cells)
					{
						// Unlike sheets 0, 1 and 3, locked cells get no separate
						// RemoveValidateBackGround path here.
						HTKKFile.RemoveValidate(sView, TableLocationDevStart + i - 1, cell.CellTemplate.ColIndex - 1, false);
					}

					var valueColMaQLSan_PL01_2 = table_1.RowsValues[i].RowValue[indexColMaQLSan];
					var valueColMaNganhHang_PL01_2 = table_1.RowsValues[i].RowValue[indexColMaNganhHang];
					var valueColLoaiHangHoa_PL01_2 = table_1.RowsValues[i].RowValue[indexColLoaiHangHoa];
					var valueColTrangThai_PL01_2 = table_1.RowsValues[i].RowValue[indexColTrangThai];
					var valueColMaTrangThai_PL01_2 = table_1.RowsValues[i].RowValue[indexColMaTrangThai];

					// The blank-row skip applies only to type "B". For other types each row, blank
					// or not, goes through the checks.
					if (PeriodInfo.LoaiToKhai == "B")
					{
						bool IsRowHaveData = GeneralFunctions.HaveToValidateRow(table_1.RowsInfo,
							table_1.RowsValues[i].RowValue.ToArray());
						if (!IsRowHaveData) continue;
					}

					// Here the label is a literal text passed as FomartTenChiTieu's third
					// argument, instead of a field number in the first. MaQLSan is the only pink
					// check on this sheet.
					if (string.IsNullOrEmpty(valueColMaQLSan_PL01_2))
					{
						HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1, colMaQLSan_PL01_2 - 1,
							GeneralFunctions.FomartTenChiTieu("", "", "Mã quản lý trên sàn giao dịch TMĐT - ") + msg_1, i + 1);
						warningLevel = 2;
					}

					// The remaining columns produce yellow marks only, so a row filled apart from
					// these leaves the tab yellow, not pink.
					if (string.IsNullOrEmpty(valueColMaNganhHang_PL01_2))
					{
						HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
							colMaNganhHang_PL01_2 - 1, GeneralFunctions.FomartTenChiTieu("", "", "Mã ngành hàng, dịch vụ kinh doanh theo Sàn - ") + msg_1);
						if (!(warningLevel == 2)) warningLevel = 1;
					}

					if (string.IsNullOrEmpty(valueColLoaiHangHoa_PL01_2))
					{
						HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
							colLoaiHangHoa_PL01_2 - 1, GeneralFunctions.FomartTenChiTieu("", "", "Loại hàng hóa tương ứng với mã ngành hàng, dịch vụ của Sàn - ") + msg_1);
						if (!(warningLevel == 2)) warningLevel = 1;
					}

					if (string.IsNullOrEmpty(valueColTrangThai_PL01_2))
					{
						HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
							colTrangThai_PL01_2 - 1, GeneralFunctions.FomartTenChiTieu("", "", "Trạng thái - ") + msg_1);
						if (!(warningLevel == 2)) warningLevel = 1;
					}

					// A status name with no code in T adds msg_2 to the same status cell.
					if (!string.IsNullOrEmpty(valueColTrangThai_PL01_2) &&
					    string.IsNullOrEmpty(valueColMaTrangThai_PL01_2))
					{
						HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
							colTrangThai_PL01_2 - 1, msg_2);
						if (!(warningLevel == 2)) warningLevel = 1;
					}
				}

				// Colours tab 2 from the worst level reached, seeded from levelWarning[2].
				if (warningLevel == 2)
					sView.FpSpread.TabStrip[2].BackColor = Color.Pink;
				else
					sView.FpSpread.TabStrip[2].BackColor = warningLevel == 1 ? Color.Yellow : Color.White;
			}
			catch (Exception exx)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
			}
		}

		/// <summary>
		/// Validates both tables of appendix 01_3 with the same empty-appendix rules as
		/// Validate_1, using haveSoTK in place of haveSHThue.
		/// </summary>
		public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
		{
			try
			{
				int warningLevel = 0;
				levelWarning.TryGetValue(3, out warningLevel);
				SheetView sView = winFpSpread.Sheets[3];
				HTKKCMCSheetInfo s = ToKhaiInfo.SheetInfos[3];
				if (s == null) return;
				var msg_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_12"));
				var msg_2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
				var msg_3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
				var msg_9 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35"));

				// Plays the part of haveSHThue in Validate_1: it only ever goes from true to false
				// and then lets blank rows of both tables be checked.
				bool haveSoTK = true;
				

				// Selects TenBang_PL01_3's prefix, 0 for the first table and 1 for the second.
				int ctCuuTableIndex = 0;
				foreach (HTKKCMCTableInfo table_2 in s.Tables)
				{
					HTKKCMCTableInfo table_1 = table_2;
					int TableLocationDevStart = table_1.Location.DataLocationTemplateRowStart;
					int indexColMaQLSan_PL01_3 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaQLSan_PL01_3);
					int indexColSoTaiKhoan_PL01_3 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colSoTaiKhoan_PL01_3);
					int indexColChuTaiKhoan_PL01_3 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colChuTaiKhoan_PL01_3);
					int indexColMaNganHang_PL01_3 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaNganHang_PL01_3);
					int indexColTenNganHang_PL01_3 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colTenNganHang_PL01_3);
					int indexColTrangThai_PL01_3 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colTrangThai_PL01_3);
					int indexColMaTrangThai_PL01_3 =
						table_1.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMaTrangThai_PL01_3);
					// The per-row flow of clearing, type "B" skip, empty-tables rule and first-row
					// test matches Validate_1 step for step.
					for (int i = 0; i < table_1.RowsValues.Count; i++)
					{
						foreach (var cell in table_1.RowsInfo.Cells)
						{
							if (sView.Cells[TableLocationDevStart + i - 1, cell.CellTemplate.ColIndex - 1].Locked &&
							    (HTKKFile.ColumnLettersToIndex("B") != cell.CellTemplate.ColIndex))
							{
								HTKKFile.RemoveValidateBackGround(sView, TableLocationDevStart + i - 1,
									cell.CellTemplate.ColIndex - 1);
							}
							else HTKKFile.RemoveValidate(sView, TableLocationDevStart + i - 1,
								cell.CellTemplate.ColIndex - 1, false);
						}

						bool IsRowHaveData = false;
						IsRowHaveData = GeneralFunctions.HaveToValidateRow(table_1.RowsInfo,
							table_1.RowsValues[i].RowValue.ToArray());

						if (PeriodInfo.LoaiToKhai == "B" && !IsRowHaveData) continue;
						
						// When each table has one row and both are blank, the MaQLSan cell of each
						// table's first row gets msg_9, which comes from the same id (E_35) as
						// Validate_1's msg_16.
						if (s.Tables[0].RowsValues.Count == 1 &&
						    s.Tables[1].RowsValues.Count == 1)
						{
							var temp1 = GeneralFunctions.HaveToValidateRow(
								s.Tables[0].RowsInfo,
								s.Tables[0].RowsValues[0].RowValue.ToArray());
							var temp2 =
								GeneralFunctions.HaveToValidateRow(
									s.Tables[1].RowsInfo,
									s.Tables[1].RowsValues[0].RowValue.ToArray());
							if (!temp1 && !temp2)
							{
								int indexTableAtSheet_2 =
									s.Tables[0].Location.DataLocationTemplateRowStart;
								int indexTableAtSheet_3 =
									s.Tables[1].Location.DataLocationTemplateRowStart;
								HTKKFile.SetNodeBackGroundPink(sView, indexTableAtSheet_2 - 1, colMaQLSan_PL01_3 - 1,
									msg_9, i + 1);
								HTKKFile.SetNodeBackGroundPink(sView, indexTableAtSheet_3 - 1, colMaQLSan_PL01_3 - 1,
									msg_9, i + 1);								
								warningLevel = 2;
								haveSoTK = false;
							}
						}
						else
						{
							// As in Validate_1, this reads the table's first row for every i, so
							// all rows of a table are kept or skipped together.
							var temp =
								GeneralFunctions.HaveToValidateRow(
									table_1.RowsInfo,
									table_1.RowsValues[0].RowValue.ToArray());
							if (!temp)
							{
								continue;
							}
						}                    
	                    // Blank rows are checked only after haveSoTK turns false.
	                    if (IsRowHaveData  || haveSoTK == false)
						{
							var valueColMaQLSan_PL01_3 = table_1.RowsValues[i].RowValue[indexColMaQLSan_PL01_3];
							var valueColSoTaiKhoan_PL01_3 = table_1.RowsValues[i].RowValue[indexColSoTaiKhoan_PL01_3];
							var valueColChuTaiKhoan_PL01_3 = table_1.RowsValues[i].RowValue[indexColChuTaiKhoan_PL01_3];
							var valueColMaNganHang_PL01_3 = table_1.RowsValues[i].RowValue[indexColMaNganHang_PL01_3];
							var valueColTenNganHang_PL01_3 = table_1.RowsValues[i].RowValue[indexColTenNganHang_PL01_3];
							var valueColTrangThai_PL01_3 = table_1.RowsValues[i].RowValue[indexColTrangThai_PL01_3];
							var valueColMaTrangThai_PL01_3 = table_1.RowsValues[i].RowValue[indexColMaTrangThai_PL01_3];
							// MaQLSan is the only pink check on this sheet; every other missing
							// value is yellow.
							if (string.IsNullOrEmpty(valueColMaQLSan_PL01_3))
							{
								HTKKFile.SetNodeBackGroundPink(sView, TableLocationDevStart + i - 1,
									colMaQLSan_PL01_3 - 1, TenBang_PL01_3(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("", "", "Mã quản lý trên sàn giao dịch TMĐT - ") + msg_1,
									i + 1);
								warningLevel = 2;
							}

							if (string.IsNullOrEmpty(valueColSoTaiKhoan_PL01_3))
							{
								HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
									colSoTaiKhoan_PL01_3 - 1, TenBang_PL01_3(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("", "", "Số tài khoản - ") + msg_1);
								if (!(warningLevel == 2)) warningLevel = 1;
							}

							// The duplicate key is the pair MaQLSan and SoTaiKhoan within one
							// table. For example, rows ("S1", "111"), ("S1", "111"), ("S1", "222")
							// flag rows 0 and 1 on SoTaiKhoan, and row 2 is not flagged.
							if (!string.IsNullOrEmpty(valueColMaQLSan_PL01_3) &&
							    !string.IsNullOrEmpty(valueColSoTaiKhoan_PL01_3))
							{
								var countCells = table_1.RowsValues.Where(x =>
									x.RowValue[indexColMaQLSan_PL01_3] == valueColMaQLSan_PL01_3 &&
									x.RowValue[indexColSoTaiKhoan_PL01_3] == valueColSoTaiKhoan_PL01_3);
								if (countCells != null && countCells.Count() > 1)
								{
									HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
										colSoTaiKhoan_PL01_3 - 1,
										msg_3);
									if (!(warningLevel == 2)) warningLevel = 1;
								}
							}

							// Account holder, bank code and bank name are each required, with the
							// table prefix in their messages.
							if (string.IsNullOrEmpty(valueColChuTaiKhoan_PL01_3))
							{
								HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
									colChuTaiKhoan_PL01_3 - 1, TenBang_PL01_3(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("", "", "Chủ tài khoản - ") + msg_1);
								if (!(warningLevel == 2)) warningLevel = 1;
							}

							if (string.IsNullOrEmpty(valueColMaNganHang_PL01_3))
							{
								HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
									colMaNganHang_PL01_3 - 1, TenBang_PL01_3(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("", "", "Mã ngân hàng - ") + msg_1);
								if (!(warningLevel == 2)) warningLevel = 1;
							}

							if (string.IsNullOrEmpty(valueColTenNganHang_PL01_3))
							{
								HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
									colTenNganHang_PL01_3 - 1, TenBang_PL01_3(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("", "", "Tên ngân hàng - ") + msg_1);
								if (!(warningLevel == 2)) warningLevel = 1;
							}

							// Both status rules mark the same TrangThai cell: an empty code raises
							// the required message, and a filled name with an empty code also
							// raises msg_2.
							if (string.IsNullOrEmpty(valueColMaTrangThai_PL01_3))
							{
								HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
									colTrangThai_PL01_3 - 1, TenBang_PL01_3(ctCuuTableIndex) + GeneralFunctions.FomartTenChiTieu("", "", "Trạng thái - ") + msg_1);
								if (!(warningLevel == 2)) warningLevel = 1;
							}

							if (!string.IsNullOrEmpty(valueColTrangThai_PL01_3) &&
							    string.IsNullOrEmpty(valueColMaTrangThai_PL01_3))
							{
								HTKKFile.SetNodeBackGroundYellow(sView, TableLocationDevStart + i - 1,
									colTrangThai_PL01_3 - 1, msg_2);
								if (!(warningLevel == 2)) warningLevel = 1;
							}
						}
					}

					// Advances once per table so that the second table's messages get the second
					// prefix.
					ctCuuTableIndex++;
				}

				if (warningLevel == 2)
					sView.FpSpread.TabStrip[3].BackColor = Color.Pink;
				else
					sView.FpSpread.TabStrip[3].BackColor = warningLevel == 1 ? Color.Yellow : Color.White;
			}
			catch (Exception exx)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
			}
		}

		/// <summary>
		/// Maps a table's position on sheet 1 to the prefix placed before its messages. Any
		/// position other than 0 or 1 gives an empty prefix, so the message then stands alone.
		/// </summary>
		public string TenBang_PL01_1(int tableIndex)
		{
			if (tableIndex == 0) return "Mục I. Thông tin chung nhà cung cấp trong nước - ";
			else if (tableIndex == 1) return "Mục II. Thông tin chung nhà cung cấp nước ngoài - ";
			else return "";
		}

		/// <summary>
		/// Same mapping as TenBang_PL01_1, with the prefixes for sheet 3's two tables.
		/// </summary>
		public string TenBang_PL01_3(int tableIndex)
		{
			if (tableIndex == 0) return "Mục I. Thông tin tài khoản nhà cung cấp trong nước - ";
			else if (tableIndex == 1) return "Mục II. Thông tin tài khoản nhà cung cấp nước ngoài - ";
			else return "";
		}

		/// <summary>
		/// Writes the quarter bounds as dd/MM/yyyy. These fields still hold DateTime.Now until
		/// AutoBindData_0 has run.
		/// </summary>
		public void SetDefaultQuy(SheetView sView, HTKKPeriodInfo PeriodInfo, int iRow)
		{
			// Only the sheet text is set here. CellChange_0 syncs the row into the model
			// afterwards, so Validate_0 sees these dates.
			sView.Cells[iRow - 1, colCt18_TK - 1].Text = ngayDauQuy.ToString("dd/MM/yyyy");
			sView.Cells[iRow - 1, colCt19_TK - 1].Text = ngayCuoiQuy.ToString("dd/MM/yyyy");
		}

		/// <summary>
		/// Writes a status name and code into each row of the active sheet after an Excel import,
		/// then copies each written cell into the model. Only the sheet active at that moment is
		/// touched.
		/// </summary>
		public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo)
		{
			// Both values are chosen once and used for every row written below.
			var trangThai = "";
			var maTrangThai = "";
			int TabSheetIndex = winFpSpread.ActiveSheetIndex;
			// "C" gets the first-time pair, and every other type, "B" and "T" included, gets the
			// replacement pair. SetDefaultThayThe, by contrast, writes the replacement pair only
			// for "T".
			if (PeriodInfo.LoaiToKhai == "C")
			{
				trangThai = tenTrangThaiLanDau;
				maTrangThai = maTrangThaiLanDau;
			}
			else
			{
				trangThai = tenTrangThaiThayThe;
				maTrangThai = maTrangThaiThayThe;
			}

			// The four blocks are independent ifs on ActiveSheetIndex, and nothing between them
			// changes it, so at most one block runs.
			if (winFpSpread.ActiveSheetIndex == 0)
			{
				HTKKCMCSheetInfo s = ToKhaiInfo.SheetInfos[TabSheetIndex];
				// TabSheetIndex is 0 in this branch, so this resolves to the first table of sheet
				// 0.
				HTKKCMCTableInfo table = s.Tables[TabSheetIndex];
				int TableLocationDevStart = table.Location.DataLocationTemplateRowStart;
				for (int i = 0; i < table.RowsValues.Count; i++)
				{
					// Every row of the table is written, blank rows included, unlike sheets 1 and
					// 3.
					winFpSpread.Sheets[TabSheetIndex].Cells[TableLocationDevStart - 1 + i, colCt20_TK - 1].Text =
						trangThai;
					winFpSpread.Sheets[TabSheetIndex].Cells[TableLocationDevStart - 1 + i, colMaTrangThai_TK - 1].Text =
						maTrangThai;
					// UpdateFromSViewToSInfo gets the 1-based row TableLocationDevStart + i and
					// one 1-based column. This copies only the two status cells into RowsValues,
					// so Validate_0 sees them.
					GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[TabSheetIndex],
						TableLocationDevStart + i,
						colCt20_TK, table.RowsInfo, table);
					GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[TabSheetIndex],
						TableLocationDevStart + i,
						colMaTrangThai_TK, table.RowsInfo, table);
				}
			}

			if (winFpSpread.ActiveSheetIndex == 1)
			{
				// Sheet 1 is the only branch with a null check on its SheetInfo.
				HTKKCMCSheetInfo s = ToKhaiInfo.SheetInfos[TabSheetIndex];
				if (s != null)
				{
					foreach (HTKKCMCTableInfo table_2 in s.Tables)
					{
						HTKKCMCTableInfo table = table_2;
						int TableLocationDevStart = table.Location.DataLocationTemplateRowStart;
						for (int i = 0; i < table.RowsValues.Count; i++)
						{
							// RowValue[1] is read by position, not through FindIndex. Rows whose
							// second value is empty keep their current status cells.
							string valueColMaQLSan_PL01_1 = table.RowsValues[i].RowValue[1];
							if (!string.IsNullOrEmpty(valueColMaQLSan_PL01_1))
							{
								winFpSpread.Sheets[TabSheetIndex].Cells[TableLocationDevStart - 1 + i,
									colTrangThai_PL01_1 - 1].Text = trangThai;
								winFpSpread.Sheets[TabSheetIndex].Cells[TableLocationDevStart - 1 + i,
									colMaTrangThai_PL01_1 - 1].Text = maTrangThai;
								GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[TabSheetIndex],
									TableLocationDevStart + i, colTrangThai_PL01_1, table.RowsInfo, table);
								GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[TabSheetIndex],
									TableLocationDevStart + i, colMaTrangThai_PL01_1, table.RowsInfo, table);
							}
						}
					}
				}
			}

			if (winFpSpread.ActiveSheetIndex == 2)
			{
				HTKKCMCSheetInfo s = ToKhaiInfo.SheetInfos[TabSheetIndex];
				HTKKCMCTableInfo table = s.Tables[0];
				int TableLocationDevStart = table.Location.DataLocationTemplateRowStart;
				// On sheet 2, every row of the single table is written, as on sheet 0.
				for (int i = 0; i < table.RowsValues.Count; i++)
				{
					winFpSpread.Sheets[TabSheetIndex].Cells[TableLocationDevStart - 1 + i, colTrangThai_PL01_2 - 1]
						.Text = trangThai;
					winFpSpread.Sheets[TabSheetIndex].Cells[TableLocationDevStart - 1 + i, colMaTrangThai_PL01_2 - 1]
						.Text = maTrangThai;
					GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[TabSheetIndex],
						TableLocationDevStart + i,
						colTrangThai_PL01_2, table.RowsInfo, table);
					GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[TabSheetIndex],
						TableLocationDevStart + i,
						colMaTrangThai_PL01_2, table.RowsInfo, table);
				}
			}

			// Sheet 3 follows the sheet 1 pattern over all of its tables.
			if (winFpSpread.ActiveSheetIndex == 3)
			{
				HTKKCMCSheetInfo s = ToKhaiInfo.SheetInfos[TabSheetIndex];
				foreach (HTKKCMCTableInfo table_2 in s.Tables)
				{
					HTKKCMCTableInfo table = table_2;
					int TableLocationDevStart = table.Location.DataLocationTemplateRowStart;
					for (int i = 0; i < table.RowsValues.Count; i++)
					{
						// The same position-1 test as on sheet 1 decides which rows get a status.
						string valueColMaQLSan_PL01_1 = table.RowsValues[i].RowValue[1];
						if (!string.IsNullOrEmpty(valueColMaQLSan_PL01_1))
						{
							winFpSpread.Sheets[TabSheetIndex].Cells[TableLocationDevStart - 1 + i,
								colTrangThai_PL01_3 - 1].Text = trangThai;
							winFpSpread.Sheets[TabSheetIndex].Cells[TableLocationDevStart - 1 + i,
								colMaTrangThai_PL01_3 - 1].Text = maTrangThai;
							GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[TabSheetIndex],
								TableLocationDevStart + i, colTrangThai_PL01_3, table.RowsInfo, table);
							GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[TabSheetIndex],
								TableLocationDevStart + i, colMaTrangThai_PL01_3, table.RowsInfo, table);
						}
					}
				}
			}
		}

		/// <summary>
		/// Locks or unlocks Ct10 and Ct11 on each row of sheet 0's table according to that row's
		/// type code in the model. A null table is ignored.
		/// </summary>
		public void LockUnLockCols_TK(SheetView sView, HTKKCMCTableInfo table)
		{
			if (table != null)
			{
				// This holds a column position, not a value. It must be found, or the RowValue
				// lookup below throws, which this method does not catch.
				int valueColMaLoaiHinh_TK = table.RowsInfo.Cells.FindIndex(x =>
					x.CellTemplate.ColIndex == colMaLoaiHinh_TK);
				int sTableLocationDevStart = table.Location.DataLocationTemplateRowStart;
				for (int rowIndex = 0; rowIndex < table.RowsValues.Count; rowIndex++)
				{
					string valueMaLoaiHinh_TK = table.RowsValues[rowIndex].RowValue[valueColMaLoaiHinh_TK];
					// Only type "01" locks the two columns. Any other value, including an empty
					// code, unlocks them. For example, a row with "02" keeps Ct10 and Ct11
					// editable, which Validate_0 requires for that type.
					if (valueMaLoaiHinh_TK == maLoaiHinh_ToChuc_VN)
					{
						// LockUnLockCol2 takes the 1-based row, while the direct Cells access
						// below subtracts 1 itself.
						GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex, colCt10_TK, true, true,
							"");
						GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex, colCt11_TK, true, true,
							"");
						// Clears the document code cell on the sheet for type "01", so that a code
						// left from an earlier type is not shown.
						sView.Cells[sTableLocationDevStart + rowIndex - 1, colMaLoaiGiayTo_TK - 1].Text = "";
					}
					else
					{
						// The same two columns are unlocked with both flags false, the mirror of
						// the lock call above.
						GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex, colCt10_TK, false,
							false, "");
						GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex, colCt11_TK, false,
							false, "");
					}
				}
			}
		}

		/// <summary>
		/// Organisations in appendix 01_1 have the second-address columns locked, and other types
		/// have them unlocked. Outside the first table, the second-address country is locked for a
		/// foreign organisation and unlocked for other types that are not organisations, because
		/// the first table has no country requirement.
		/// </summary>
		public void LockUnLockCols_PL01_1(SheetView sView, List<HTKKCMCTableInfo> tables)
		{
			foreach (HTKKCMCTableInfo table_1 in tables)
			{
				HTKKCMCTableInfo table = table_1;
				if (table != null)
				{
					// Looked up per table, since the model of each table lists its own cells. A
					// missing MaLoaiHinh column makes the RowValue lookup throw.
					int valueColMaLoaiHinh_PL01_1 = table.RowsInfo.Cells.FindIndex(x =>
						x.CellTemplate.ColIndex == colMaLoaiHinh_PL01_1);
					int sTableLocationDevStart = table.Location.DataLocationTemplateRowStart;
					for (int rowIndex = 0; rowIndex < table.RowsValues.Count; rowIndex++)
					{
						string valueMaLoaiHinh_PL01_1 = table.RowsValues[rowIndex].RowValue[valueColMaLoaiHinh_PL01_1];
						if (valueMaLoaiHinh_PL01_1 == maLoaiHinh_ToChuc_VN || valueMaLoaiHinh_PL01_1 == maLoaiHinh_ToChuc_NN)
						{
							// Outside the named table, only "03" locks the second country. For
							// "01", that column keeps whatever lock state it already had.
							if (table.TableName != tableName1_PL01_1 && valueMaLoaiHinh_PL01_1 == maLoaiHinh_ToChuc_NN)
								GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex,
									colQuocGia2_PL01_1, true, true, "");
							GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex, colTinh2_PL01_1,
								true, true, "");
							GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex, colHuyen2_PL01_1,
								true, true, "");
							GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex,
								colPhuong2_PL01_1, true, true, "");
							GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex, colSoNha2_PL01_1,
								true, true, "");
							GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex,
								colMaTinh2_PL01_1, true, true, "");
							GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex,
								colMaHuyen2_PL01_1, true, true, "");
							GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex,
								colMaPhuong2_PL01_1, true, true, "");
							GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex, colSoNha2_PL01_1,
								true, true, "");
						}
						else
						{
							// Outside the named table, every type that is not "01" or "03" gets
							// the second country unlocked. The named table's country column is
							// never touched here.
							if (table.TableName != tableName1_PL01_1)
								GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex,
									colQuocGia2_PL01_1, false, false, "");
							GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex, colTinh2_PL01_1,
								false, false, "");
							GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex, colHuyen2_PL01_1,
								false, false, "");
							GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex,
								colPhuong2_PL01_1, false, false, "");
							GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex, colSoNha2_PL01_1,
								false, false, "");
							GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex,
								colMaTinh2_PL01_1, false, false, "");
							GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex,
								colMaHuyen2_PL01_1, false, false, "");
							GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex,
								colMaPhuong2_PL01_1, false, false, "");
							GeneralFunctions.LockUnLockCol2(sView, sTableLocationDevStart + rowIndex, colSoNha2_PL01_1,
								false, false, "");
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes the replacement name and code pair only for declaration type "T". Callers invoke
		/// this together with SetDefaultLanDau, which handles "C", so at most one of the two
		/// writes, and type "B" gets neither.
		/// </summary>
		public void SetDefaultThayThe(SheetView sView, HTKKPeriodInfo PeriodInfo, int iRow, int colTen, int colMa)
		{
			if (PeriodInfo.LoaiToKhai == "T")
			{
				sView.Cells[iRow - 1, colTen - 1].Text = tenTrangThaiThayThe;
				sView.Cells[iRow - 1, colMa - 1].Text = maTrangThaiThayThe;
			}
		}

		/// <summary>
		/// Counterpart of SetDefaultThayThe for type "C". iRow, colTen and colMa are 1-based and
		/// are reduced by one for Cells.
		/// </summary>
		public void SetDefaultLanDau(SheetView sView, HTKKPeriodInfo PeriodInfo, int iRow, int colTen, int colMa)
		{
			if (PeriodInfo.LoaiToKhai == "C")
			{
				sView.Cells[iRow - 1, colTen - 1].Text = tenTrangThaiLanDau;
				sView.Cells[iRow - 1, colMa - 1].Text = maTrangThaiLanDau;
			}
		}

		/// <summary>
		/// After an XML import, reindexes each sheet template against its SheetInfo.
		/// </summary>
		public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
			HTKKPeriodInfo PeriodInfo)
		{
			try
			{
				// The loop stops one short of SheetInfos.Count. For example, five entries reindex
				// sheets 0 to 3, and each sheet is paired with the SheetInfo of the same index.
				for (int i = 0; i < ToKhaiInfo.SheetInfos.Count - 1; i++)
				{
					GeneralFunctions.fpSpReindexingSheetTemplate2(winFpSpread.Sheets[i], ToKhaiInfo.SheetInfos[i]);
				}
			}
			catch (Exception exx)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exx);
			}
		}
    }
}
