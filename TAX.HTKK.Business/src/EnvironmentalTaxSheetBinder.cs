/*
 * Runs the spreadsheet side of a tax return that has a main sheet (index 0) and two optional
 * appendix sheets (indexes 1 and 2); the last sheet supplies message text. It fills default and
 * catalogue-derived cells when the return is bound, recomputes dependent columns and total tables
 * after each cell edit, validates each sheet by colouring cells and tabs, and adjusts code values
 * in the exported XML. Shared fields link the steps. The GetDM methods load catalogue maps that
 * the CellChange handlers look up goods text in. LuuToanBoHangHoaToKhai rebuilds per-code totals
 * from the main sheet, and the appendix 2 share and amount columns are then computed from those
 * totals. Most methods catch and log exceptions instead of passing them on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
	/// <summary>
	/// State kept in fields carries across calls, which sets an order. AutoBindData_0 stores the
	/// return and taxpayer info that UpdateFormula_1 and FinishImportXML read later. A GetDM method
	/// must have filled the catalogue map before a CellChange handler looks up goods text.
	/// LuuToanBoHangHoaToKhai must have run before TinhCot10Pl_01_2 and TinhCot11Pl_01_2 compute
	/// appendix 2 columns.
	/// </summary>
	public class EnvironmentalTaxSheetBinder
	{
		public List<CacheFormula> formulas = new List<CacheFormula>();
		/// <summary>
		/// Maps the second ###-separated part of each catalogue item to all of its parts. Only
		/// GetDMThueBVMT fills it. The CellChange handlers look up goods-cell text here and use
		/// parts 0, 2 and 3 when an entry has exactly four parts.
		/// </summary>
		private Dictionary<string, string[]> dicDMThueBVMT = new Dictionary<string, string[]>();
		/// <summary>
		/// Cache for GetDMThan: codes whose first four characters are 0102, plus the single code
		/// 020118, each mapped to the item's second part. Once it is non-empty, later calls return
		/// it as is.
		/// </summary>
		private Dictionary<string, string> dicDMThueBVMT4 = new Dictionary<string, string>();
		/// <summary>
		/// Cache for GetDMThueBVMT: every catalogue code mapped to its second part. While it is
		/// non-empty, GetDMThueBVMT returns it without reloading, which also leaves dicDMThueBVMT
		/// as it was first loaded.
		/// </summary>
		private Dictionary<string, string> dicDMThueBVMTTmp = new Dictionary<string, string>();
		/// <summary>
		/// Cache for GetDMXangDau: codes starting with 0202 mapped to the item's second part.
		/// </summary>
		private Dictionary<string, string> dicDMXangDau = new Dictionary<string, string>();
		private Dictionary<string, string> dicDMXangDauTmp = new Dictionary<string, string>();
		//dictionary luu mã hàng hóa - gia tri CT_4 - chi tiêu 10 Tờ khai thuế BVMT
		private Dictionary<string, double> dicToKhaiHangHoaCol4 = new Dictionary<string, double>();
		//dictionary luu mã hàng hóa - gia tri CT_7 (số thuế phát sinh) - chỉ tiêu 11 Tờ khai thuế BVMT
		private Dictionary<string, double> dicToKhaiHangHoaCol7 = new Dictionary<string, double>();
		private Common common = new Common();
		/// <summary>
		/// Goods codes compared with column AC of the edited main-sheet row in CellChange_0. Only
		/// these two codes, or an empty code, leave column O unlocked and at 0.
		/// </summary>
		private string MA_XANG_RON92 = "020206";
		private string MA_XANG_E10 = "020210";
		/// <summary>
		/// ArrayCellId results are indexed into Cells as [row = x[1], column = x[0]], so both parts
		/// are 0-based. These two main-sheet cells receive 1 or 0 depending on whether appendix 1
		/// or appendix 2 is present.
		/// </summary>
		private int[] cellTemPhuLuc1 = GeneralFunctions.ArrayCellId("AE_9");
		private int[] cellTemPhuLuc2 = GeneralFunctions.ArrayCellId("AF_9");
		/// <summary>
		/// Cell ids passed to GeneralFunctions by AutoBindData_0. Where a callee takes a 1-based
		/// row, as with cellCt09 and cellCt11a, the row part is passed plus 1.
		/// </summary>
		private int[] cellCt11d = GeneralFunctions.ArrayCellId("H_56");
		private int[] cellCt11dMa = GeneralFunctions.ArrayCellId("AC_56");
		private int[] cellCt11c = GeneralFunctions.ArrayCellId("H_58");
		private int[] cellCt11cMa = GeneralFunctions.ArrayCellId("AC_58");
		private int[] cellCt11b = GeneralFunctions.ArrayCellId("H_60");
		private int[] cellCt11bMa = GeneralFunctions.ArrayCellId("AC_60");
		private int[] cellCt11a = GeneralFunctions.ArrayCellId("H_62");
		private int[] cellCt09 = GeneralFunctions.ArrayCellId("H_45");
		private int[] cellCt10 = GeneralFunctions.ArrayCellId("H_47");
		/// <summary>
		/// Values of the type cell in column AI above each 01_2_TBVMT_1 table. Validate_2 sums
		/// column AF per goods code into separate maps for tables marked with each value, and
		/// LockUnLockPl01_2 fills the unit fields only for the first value.
		/// </summary>
		private string LOAI_MA_CHINH = "01";
		private string LOAI_MA_CHI_NHANH = "02";
		#region properties and var
		/// <summary>
		/// Set by AutoBindData_0. UpdateFormula_1 reads _ToKhaiInfo instead of its own parameter,
		/// and FinishImportXML passes _TTinChung to LockUnLockPl01_2, so both rely on
		/// AutoBindData_0 having run first.
		/// </summary>
		private HTKKCMCToKhaiInfo _ToKhaiInfo = null;
		private HTKKCMCTTinChungInfo _TTinChung = null;
		/// <summary>
		/// Throughout this class ColumnLettersToIndex is treated as 1-based, because callers
		/// subtract 1 before indexing Cells. These properties therefore return 0-based indexes.
		/// Methods that declare locals with the same names shadow them with the 1-based value,
		/// which is why those methods subtract 1 on every cell access.
		/// </summary>
		private int idxCol_C
		{
			get
			{
				return HTKKFile.ColumnLettersToIndex("C") - 1;
			}
		}
		private int idxCol_J
		{
			get
			{
				return HTKKFile.ColumnLettersToIndex("J") - 1;
			}
		}
		private int idxCol_L
		{
			get
			{
				return HTKKFile.ColumnLettersToIndex("L") - 1;
			}
		}
		private int idxCol_O
		{
			get
			{
				return HTKKFile.ColumnLettersToIndex("O") - 1;
			}
		}
		private int idxCol_R
		{
			get
			{
				return HTKKFile.ColumnLettersToIndex("R") - 1;
			}
		}
		private int idxCol_V
		{
			get
			{
				return HTKKFile.ColumnLettersToIndex("V") - 1;
			}
		}
		private int idxCol_AC
		{
			get
			{
				return HTKKFile.ColumnLettersToIndex("AC") - 1;
			}
		}
		/// <summary>
		/// Allowed rates per goods code. AutoBindData_0 fills it only for the single period named
		/// in its condition, and only while it is empty. Validate_0 checks column R against it and
		/// skips the check while the map is empty.
		/// </summary>
		public Dictionary<string, List<double>> _dicMucThue = new Dictionary<string, List<double>>();
		#endregion
		#region Bind data, cell change
		/// <summary>
		/// Fill data: gọi khi khởi tạo nghiệp vụ, khi khởi tạo nghiệp vụ thì không có thông tin gì cả
		/// </summary>
		/// <param name="sView"></param>
		/// <param name="ToKhaiInfo"></param>
		/// <param name="TTinChung"></param>
		/// <param name="PeriodInfo"></param>
		/// <param name="HeaderInfo"></param>
		public void  AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
			try
			{
				// Keeps the return and taxpayer info for methods that are called later without
				// them.
				_ToKhaiInfo = ToKhaiInfo;
				_TTinChung = TTinChung;
				// The main sheet has one data table. LocationStart is its 1-based first data row,
				// so LocationStart + row - 1 is the 0-based grid row of data row row.
				HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
				HTKKCMCTableInfo table = sInfo.Tables[0];
				int LocationStart = table.Location.DataLocationTemplateRowStart;
				string text = "";
				
				//#################################################################################
				/// START: TINH LAI CAU HINH THUE BVMT T7/2022
				String dsMaHH = "#010108#0106#020109#020120#020121#020119#020112#020205#010102#020206#";
				// Each entry lists the rates accepted for one goods code. The Count check keeps
				// Add from throwing on an existing key when the sheet is bound again.
				if (PeriodInfo.Thang == "07" && PeriodInfo.Nam == "2022" && _dicMucThue.Count == 0)
				{
					_dicMucThue.Add("020201", new List<double> { 2000, 1000 });
					_dicMucThue.Add("020202", new List<double> { 1000, 500});
					_dicMucThue.Add("020203", new List<double> { 300 ,  300});
					_dicMucThue.Add("020205", new List<double> { 1500, 1000 });
					_dicMucThue.Add("020206", new List<double> { 2000, 1000 });
					_dicMucThue.Add("020207", new List<double> { 1000, 300 });
					_dicMucThue.Add("020208", new List<double> { 1000, 300 });
					_dicMucThue.Add("020209", new List<double> { 1000, 300 });
				}
				// / END: TINH LAI CAU HINH THUE BVMT T7/2022
				//#################################################################################
				
				//fill ma tieu muc
				int colAD = HTKKFile.ColumnLettersToIndex("AD");
				// Fills the sub-item code in column AD for each row that has a goods code in AC
				// but an empty AD. AD values already present, such as ones loaded from a file, are
				// left as they are.
				for (int row = 0; row < table.RowsValues.Count; row++)
				{
					text = sView.Cells[LocationStart + row-1, idxCol_AC].Text;
					if (!string.IsNullOrEmpty(text) && string.IsNullOrEmpty(sView.Cells[LocationStart + row-1, colAD-1].Text))
					{
						string TM = GeneralFunctions.GetMaTieuMucByMaHH(text, "BVMT");
						sView.Cells[LocationStart + row-1, colAD-1].Text = TM;
					}
				}

				//luu toan bo so lieu o chi tieu 10, 11 to khai vao bien ToKhaiInfo
				LuuToanBoHangHoaToKhai(sView, table);

				//bind data ở cell có phụ lục PL1 và PL2
				sView.Cells[cellTemPhuLuc1[1], cellTemPhuLuc1[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
				// Same flag as the line above, but for appendix 2. A null sheet info means the
				// appendix is not part of this return.
				sView.Cells[cellTemPhuLuc2[1], cellTemPhuLuc2[0]].Value = ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;

				//bind ten don vi neu la cqt khac dbhc
				HTKKCMCTTinChungInfo tTinChungTinhTheoCQT = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
				// Passes the taxpayer header looked up by tax code, together with the period and
				// the main sheet info. The row arguments are the 0-based rows of H_45 and H_62
				// plus 1, matching the 1-based rows the helper takes.
				GeneralFunctions.ThayDoiTinhTheoCQT2Cap(tTinChungTinhTheoCQT, sView, PeriodInfo,ToKhaiInfo.SheetInfos[0], cellCt09[1] + 1, cellCt11a[1] + 1, cellCt11c, cellCt11cMa);
			}
			catch (Exception ex)
			{
				// Errors are logged with the method name and not rethrown, so a bind that fails
				// partway leaves the earlier steps applied.
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}
        /// <summary>
        /// Runs the two re-indexing helpers on appendix 1: the sheet helper on the whole sheet info
        /// and the table helper on its last table only.
        /// </summary>
        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                GeneralFunctions.fpSpReindexingSheetTemplate(sView, sInfo);
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[sInfo.Tables.Count - 1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
                // Passing -1 as the row sets the lock state of each 01_2_TBVMT_1 header without
                // clearing any row's G and N cells. This runs before the template is re-indexed.
                LockUnLockPl01_2(sView, sInfo, TTinChung, -1);
                GeneralFunctions.fpSpReindexingSheetTemplate(sView, sInfo);
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[sInfo.Tables.Count - 1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    
		/// <summary>
		/// Handles an edit on the main sheet at 1-based row iRow and column iCol. Order matters
		/// here. The goods-code blocks refresh the unit and sub-item cells first, then
		/// LuuToanBoHangHoaToKhai rebuilds the per-code totals. Only after that are the appendix 2
		/// share, amount and total tables recomputed from those totals.
		/// </summary>
		public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                //start columns
                int idxCol_C = HTKKFile.ColumnLettersToIndex("C");
                // These locals shadow the 0-based properties with 1-based values. iCol is compared
                // with them directly, and each Cells access subtracts 1.
                int idxCol_AC = HTKKFile.ColumnLettersToIndex("AC");
                int idxCol_J = HTKKFile.ColumnLettersToIndex("J");
                int idxCol_L = HTKKFile.ColumnLettersToIndex("L");
                int idxCol_O = HTKKFile.ColumnLettersToIndex("O");
                int idxCol_R = HTKKFile.ColumnLettersToIndex("R");
                int idxCol_V = HTKKFile.ColumnLettersToIndex("V");
                int colAD = HTKKFile.ColumnLettersToIndex("AD");
                //end columns

                int colCheck = HTKKFile.ColumnLettersToIndex("AC");

                HTKKCMCTableInfo table = ToKhaiInfo.SheetInfos[0].Tables[0];
                HTKKCMCDataLocation location = table.Location;
                int dataLocationStart = location.DataLocationTemplateRowStart;
                List<HTKKCMCRowValue> rowValues = table.RowsValues;
                //change value
                //Khóa cột O với hàng hóa khác xăng RON92, E10
                if (iRow >= dataLocationStart && iRow <= dataLocationStart + rowValues.Count && iCol == idxCol_C)
                {
                    // The goods code is read from column AC of the edited row, not from the edited
                    // column C.
                    string strCheck = sView.Cells[(int)iRow - 1, colCheck - 1].Text.Trim();

                    // Any other non-empty code forces column O to 100 and locks it. The two named
                    // codes, or an empty AC, set O to 0 and unlock it. For example AC = 020206
                    // leaves O editable, while a code outside the pair makes it read-only at 100.
                    if (!string.IsNullOrEmpty(strCheck) && (strCheck != MA_XANG_RON92 && strCheck != MA_XANG_E10))
                    {
                        sView.Cells[(int)iRow - 1, idxCol_O - 1].Value = 100;
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, idxCol_O, true, false);
                    }
                    else
                    {
                        sView.Cells[(int)iRow - 1, idxCol_O - 1].Value = 0;
                        GeneralFunctions.LockUnLockCol(sView, (int)iRow, idxCol_O, false, false);
                    }
                }

                //Tự động nhảy điền: đơn vị tính, mã tiểu mục
                if (iRow >= dataLocationStart && iRow <= dataLocationStart + rowValues.Count && iCol == idxCol_C)
                {
                    // The trimmed text of column C is the key into the map filled by
                    // GetDMThueBVMT. Text with no entry throws KeyNotFoundException; the outer
                    // catch logs it, and the rest of this handler is skipped for that edit.
                    string[] dmThueBVMT = dicDMThueBVMT[sView.Cells[(int)iRow - 1, idxCol_C - 1].Text.Trim()];
                    // Only four-part entries fill the row: part 2 goes to J, part 3 goes to R, and
                    // part 0 is turned into the sub-item code written to AD.
                    if (dmThueBVMT.Length == 4)
                    {
                        sView.Cells[(int)iRow - 1, idxCol_J - 1].Text = dmThueBVMT[2];
                        sView.Cells[(int)iRow - 1, idxCol_R - 1].Text = dmThueBVMT[3];
                        string TM = GeneralFunctions.GetMaTieuMucByMaHH(dmThueBVMT[0],"BVMT");
                        sView.Cells[(int)iRow - 1, colAD - 1].Text = TM;
                    }
                    // Re-applies lock states across the workbook after the row's values change,
                    // passing -1 for both row and column.
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                }

                //luu toan bo so lieu o chi tieu 10, 11 to khai vao bien ToKhaiInfo
                if (iCol == idxCol_C || iCol == idxCol_L || iCol == idxCol_O || iCol == idxCol_R)
                {
                    // Edits to C, L, O or R rebuild the per-code totals of L and V. Edits to other
                    // columns keep the totals from the last rebuild.
                    LuuToanBoHangHoaToKhai(sView, table);
                }

				// When appendix 2 exists, it is recomputed on every main-sheet edit. First each
				// row's share in AE is computed from the column-L totals, then its amount in AF
				// from that share and the column-V totals. TinhCot11Pl_01_2 must therefore follow
				// TinhCot10Pl_01_2.
				if (ToKhaiInfo.SheetInfos[2] != null) {
					TinhCot10Pl_01_2(winFpSpread, ToKhaiInfo.SheetInfos[2], -1);
					TinhCot11Pl_01_2(winFpSpread, ToKhaiInfo.SheetInfos[2]);

                    // The names here do not match their letters: idxCol_H holds P, idxCol_Q holds
                    // AB, and both C1 and C2 hold G.
                    int idxCol_H = HTKKFile.ColumnLettersToIndex("P");
                    int idxCol_Q = HTKKFile.ColumnLettersToIndex("AB");
                    int idxCol_C1 = HTKKFile.ColumnLettersToIndex("G");
                    int idxCol_C2 = HTKKFile.ColumnLettersToIndex("G");

                    List<int> lstTrich = new List<int>();
                    int idxCol_3 = HTKKFile.ColumnLettersToIndex("AD");
                    int idxCol_4 = HTKKFile.ColumnLettersToIndex("AE");
                    int idxCol_5 = HTKKFile.ColumnLettersToIndex("AF");
                    lstTrich.Add(idxCol_3);
                    lstTrich.Add(idxCol_4);
                    lstTrich.Add(idxCol_5);

                    //Tự động tính toán tổng bảng 2 phụ lục 01-2
                    List<int> lstTrich2 = new List<int>();
                    lstTrich2.Add(idxCol_5);
                    // Copies from 01_2_TBVMT_1 into the grouped 01_2_TBVMT_2 tables. It passes P
                    // and AB as source columns and G for both target columns, with AF as the only
                    // column in the list.
                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangF7SangBangF7(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], "01_2_TBVMT_1", "01_2_TBVMT_2", idxCol_H,
                    idxCol_Q, idxCol_C1, idxCol_C2, lstTrich2);

                    List<HTKKCMCTableInfo> lstTableChiTiet = new List<HTKKCMCTableInfo>();
                    foreach (var chiTieu in ToKhaiInfo.SheetInfos[2].Tables)
                    {
                        if (chiTieu.TableName == "01_2_TBVMT_2")
                            lstTableChiTiet.Add(chiTieu);
                    }
                    // Group totals of AF for every 01_2_TBVMT_2 table. This runs after the copy
                    // above so the totals include the new values.
                    GeneralFunctions.CalculateSumByGroup(winFpSpread.Sheets[2], lstTableChiTiet, idxCol_5, true);

                    // Then copies into 01_2_TBVMT_3 with AD, AE and AF in the column list, passing
                    // AB for the source table and G for the target.
                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], "01_2_TBVMT_1", "01_2_TBVMT_3", idxCol_Q, idxCol_C2,
                        lstTrich);
                }
			} catch (Exception ex) {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}
        /// <summary>
        /// Handles an edit on appendix 1 (sheet 1). A change in the goods column AE fills
        /// catalogue-derived cells, marks duplicates, and copies values into 01_1_TBVMT_2 rows that
        /// share the code. Child rows and group totals are then refreshed, and depending on the
        /// column the per-unit and grand-total tables are rebuilt.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //Phụ lục thuế BVMT
                SheetView sView = winFpSpread.Sheets[1];
                int[] cellCheckM3 = GeneralFunctions.ArrayCellId("S_50");
                int[] cellCheckLit = GeneralFunctions.ArrayCellId("X_50");
                int[] cellCheckTN2 = GeneralFunctions.ArrayCellId("Z_50");
                int[] cellCheckTN3 = GeneralFunctions.ArrayCellId("AB_50");
                int[] cellCheckLit2 = GeneralFunctions.ArrayCellId("AA_50");
                int[] cellCheckTXNK = GeneralFunctions.ArrayCellId("AC_50");
                int[] cellCheckTTDB = GeneralFunctions.ArrayCellId("AE_50");
                //end contain cells

                //start columns
                int idxCol_C = HTKKFile.ColumnLettersToIndex("C");
                int idxCol_G = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_Q = HTKKFile.ColumnLettersToIndex("Q");
                int idxCol_V = HTKKFile.ColumnLettersToIndex("V");
                int idxCol_BE = HTKKFile.ColumnLettersToIndex("BE");
                int idxCol_S = HTKKFile.ColumnLettersToIndex("S");
                int idxCol_X = HTKKFile.ColumnLettersToIndex("X");
                int idxCol_Z = HTKKFile.ColumnLettersToIndex("Z");
                int idxCol_AD = HTKKFile.ColumnLettersToIndex("AD");
                int idxCol_AB = HTKKFile.ColumnLettersToIndex("AB");
                int idxCol_AA = HTKKFile.ColumnLettersToIndex("AA");
                int idxCol_AC = HTKKFile.ColumnLettersToIndex("AC");
                int idxCol_AE = HTKKFile.ColumnLettersToIndex("AE");
                int idxCol_AF = HTKKFile.ColumnLettersToIndex("AF");
                int idxCol_AG = HTKKFile.ColumnLettersToIndex("AG");
                int idxCol_AH = HTKKFile.ColumnLettersToIndex("AH");
                int idxCol_AI = HTKKFile.ColumnLettersToIndex("AI");
                int idxCol_AJ = HTKKFile.ColumnLettersToIndex("AJ");
                int idxCol_AK = HTKKFile.ColumnLettersToIndex("AK");
                int idxCol_AL = HTKKFile.ColumnLettersToIndex("AL");
                int idxCol_AN = HTKKFile.ColumnLettersToIndex("AN");
                int idxCol_AO = HTKKFile.ColumnLettersToIndex("AO");
                int idxCol_AP = HTKKFile.ColumnLettersToIndex("AP");
                int idxCol_AR = HTKKFile.ColumnLettersToIndex("AR");
                int idxCol_AQ = HTKKFile.ColumnLettersToIndex("AQ");
                int idxCol_AS = HTKKFile.ColumnLettersToIndex("AS");
                int idxCol_AT = HTKKFile.ColumnLettersToIndex("AT");
                int idxCol_AU = HTKKFile.ColumnLettersToIndex("AU");
                int idxCol_BF = HTKKFile.ColumnLettersToIndex("BF");
                int idxCol_BG = HTKKFile.ColumnLettersToIndex("BG");
                int idxCol_AX = HTKKFile.ColumnLettersToIndex("AX");
                int idxCol_AY = HTKKFile.ColumnLettersToIndex("AY");
                int idxCol_AZ = HTKKFile.ColumnLettersToIndex("AZ");
                int idxCol_BA = HTKKFile.ColumnLettersToIndex("BA");
                int idxCol_BB = HTKKFile.ColumnLettersToIndex("BB");
                int idxCol_551 = HTKKFile.ColumnLettersToIndex("V");//cot TTDB VND
                int idxCol_BE1 = HTKKFile.ColumnLettersToIndex("BE");
                int idxCol_BF1 = HTKKFile.ColumnLettersToIndex("BF");
                int idxCol_BG1 = HTKKFile.ColumnLettersToIndex("BG");
                //end columns
                int idxCol_751 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_C1 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_7 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_C2 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_H = HTKKFile.ColumnLettersToIndex("F");
                int idxCol_C3 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_H1 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_AJ1 = HTKKFile.ColumnLettersToIndex("AJ");
                int idxCol_AL1 = HTKKFile.ColumnLettersToIndex("AL");

                // Text from 0-based row 22, column E, of the last sheet is used as the message on
                // a duplicate goods cell.
                string maCQT = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22,
                   HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                // DetectIndexOfTable gives the table that holds iRow. A negative result skips the
                // child-row refresh further down.
                int indexOfTable = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                //Nếu là cột mã hàng hóa
                if (iCol == idxCol_AE)
                {
                    // The cell's value, not its text, is the lookup key. A null value skips both
                    // the fill and the lock refresh.
                    object objValAB = sView.Cells[(int)iRow - 1, idxCol_AE - 1].Value;
                    if (objValAB != null)
                    {
                        // Part 3 of a four-part entry fills both AK and AN. Part 0 yields the
                        // sub-item code in AR, and, with the first day of the declaration period,
                        // its name in AQ.
                        string[] dmThueBVMT = dicDMThueBVMT[objValAB.ToString().Trim()];
                        if (dmThueBVMT.Length == 4)
                        {
                            sView.Cells[(int)iRow - 1, idxCol_AK - 1].Text = dmThueBVMT[3];
                            sView.Cells[(int)iRow - 1, idxCol_AN - 1].Text = dmThueBVMT[3];
                            string TM = GeneralFunctions.GetMaTieuMucByMaHH(dmThueBVMT[0], "BVMT");
                            sView.Cells[(int)iRow - 1, idxCol_AR - 1].Text = TM;
                            DateTime startMonth = GeneralFunctions.GetNgayDauKyKeKhai(TTinChung, PeriodInfo);
                            string TenTM = GeneralFunctions.GetTenTmByMaTm(TM, startMonth);
                            sView.Cells[(int)iRow - 1, idxCol_AQ - 1].Text = TenTM;
                        }
                        GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                    }
                }

                //Tự động tìm kiếm: tên, mã tiểu mục
                if (iCol == idxCol_AE)
                {
                    // Repeats the sub-item code and name fill of the block above for the same
                    // column, writing AR and AQ again from the same inputs.
                    object objValAB = sView.Cells[(int)iRow - 1, idxCol_AE - 1].Value;
                    if (objValAB != null)
                    {
                        string[] dmThueBVMT = dicDMThueBVMT[objValAB.ToString().Trim()];
                        if (dmThueBVMT.Length == 4)
                        {
                            string TM = GeneralFunctions.GetMaTieuMucByMaHH(dmThueBVMT[0], "BVMT");
                            sView.Cells[(int)iRow - 1, idxCol_AR - 1].Text = TM;
                            DateTime startMonth = GeneralFunctions.GetNgayDauKyKeKhai(TTinChung, PeriodInfo);
                            string TenTM = GeneralFunctions.GetTenTmByMaTm(TM, startMonth);
                            sView.Cells[(int)iRow - 1, idxCol_AQ - 1].Text = TenTM;
                        }
                    }
                }

                //check mã hàng hóa bị trùng
                if (iCol == idxCol_AE)
                {
                    int indexOfTableRow = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                    // The compare runs on column AD of the edited row's table. More than one
                    // matching row marks the edited AE cell pink with the maCQT text.
                    List<int> lstRowIdxChiTieu10 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, sInfo.Tables[indexOfTableRow], idxCol_AD, "");
                    if (lstRowIdxChiTieu10.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, idxCol_AE - 1, maCQT, 0);
                    }
                }
        		//Cập nhật số liệu cột AO ở bảng 01_1_TBVMT_2 theo mã hàng hóa
				if (iCol == idxCol_AE || iCol == idxCol_AF || iCol == idxCol_AG) {
					// The edited row's AE code is looked up in column AE of the appendix's first
					// table; the first matching row supplies the values copied below.
					string strKiemTraPhieuXuat = sView.Cells[(int)iRow - 1, idxCol_AE - 1].Text.Trim();
                    List<int> lstRowIdxChiTieu10 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, sInfo.Tables[0], idxCol_AE, strKiemTraPhieuXuat);
					foreach (HTKKCMCTableInfo chiTieuPhuLucBang in sInfo.Tables) {
						if (chiTieuPhuLucBang.TableName == "01_1_TBVMT_2") {
							int LocationStart = chiTieuPhuLucBang.Location.DataLocationTemplateRowStart;
							for (int row = 0; row < chiTieuPhuLucBang.RowsValues.Count; row++) {
                                string HhTrong = sView.Cells[LocationStart + row -1, idxCol_AE - 1].Text.Trim();
								if (HhTrong == strKiemTraPhieuXuat) {
									if (lstRowIdxChiTieu10.Count > 0) {
                                        // Row indexes returned by GetRowIndexInSViewByCompare are
                                        // 1-based, hence the -1. Every 01_1_TBVMT_2 row with the
                                        // same AE code receives, in AO, the AF value of that first
                                        // matching row. The next block does the same with AG into
                                        // AP.
                                        sView.Cells[LocationStart + row - 1, idxCol_AO - 1].Value = sView.Cells[lstRowIdxChiTieu10[0]-1, idxCol_AF - 1].Value;
                                    }
									else
										//set = 0
										sView.Cells[(int)iRow - 1, idxCol_AO - 1].Value = 0;
								}
							}
						}
					}
				}
                //Cập nhật số liệu cột AP ở bảng 01_1_TBVMT_2 theo mã hàng hóa
				if (iCol == idxCol_AE || iCol == idxCol_AF || iCol == idxCol_AG) {
					string strKiemTraPhieuXuat = sView.Cells[(int)iRow - 1, idxCol_AE - 1].Text.Trim();
                    List<int> lstRowIdxChiTieu10 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, sInfo.Tables[0], idxCol_AE, strKiemTraPhieuXuat);
					foreach (HTKKCMCTableInfo chiTieuPhuLucBang in sInfo.Tables) {
						if (chiTieuPhuLucBang.TableName == "01_1_TBVMT_2") {
							int LocationStart = chiTieuPhuLucBang.Location.DataLocationTemplateRowStart;
							for (int row = 0; row < chiTieuPhuLucBang.RowsValues.Count; row++) {
                                string HhTrong = sView.Cells[LocationStart + row - 1, idxCol_AE - 1].Text.Trim();
								if (HhTrong == strKiemTraPhieuXuat) {
									if (lstRowIdxChiTieu10.Count > 0) {
                                        sView.Cells[LocationStart + row - 1, idxCol_AP - 1].Value = sView.Cells[lstRowIdxChiTieu10[0]-1, idxCol_AG - 1].Value;
									}
									else
										//set = 0
										sView.Cells[(int)iRow - 1, idxCol_AP - 1].Value = 0;
								}
							}
						}
					}
				}

                //Nếu khi thay đổi sửa dữ liệu ở chỉ tiêu 10
                if (indexOfTable >= 0 && ((iCol == idxCol_G) || (iCol == idxCol_Q) || (iCol == idxCol_V) || (iCol == idxCol_S)
                    || (iCol == idxCol_Z) || (iCol == idxCol_AA) || (iCol == idxCol_551)
                    || (iCol == idxCol_AE) || (iCol == idxCol_AI)))
                {
                    //set lại giá trị dòng con trong bảng
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_Q, idxCol_AS, 0);
                    // Each call pairs a source column with the column it refreshes in the child
                    // rows of the edited table. Note that idxCol_551 is column V, and BE1, BF1 and
                    // BG1 are BE, BF and BG.
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_S, idxCol_AT, 0);
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_X, idxCol_AU, 0);
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_Z, idxCol_AX, 0);
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_AB, idxCol_AY, 0);
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_AA, idxCol_AZ, 0);
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_AC, idxCol_BA, 0);
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_G, idxCol_BB, 0);
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_551, idxCol_BF1, 0);
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_BE1, idxCol_BG1, 0);
                }

                List<HTKKCMCTableInfo> lstTableChiTiet = new List<HTKKCMCTableInfo>();
                foreach (var chiTieu in sInfo.Tables)
                {
                    if (chiTieu.TableName == "01_1_TBVMT_2")
                        lstTableChiTiet.Add(chiTieu);
                }
                // Group totals of AL in every 01_1_TBVMT_2 table are recomputed on every edit,
                // whatever column changed.
                GeneralFunctions.CalculateSumByGroup(sView, lstTableChiTiet, idxCol_AL, true);

                if (iCol == idxCol_S || iCol == idxCol_AE || iCol == idxCol_AF
                 || iCol == idxCol_AG || iCol == idxCol_AI)
                {
                    // Rebuilds 01_1_TBVMT_3 from 01_1_TBVMT_2 when S, AE, AF, AG or AI changes.
                    TinhTongTheoTinhPl01_1(winFpSpread, ToKhaiInfo);
                }

                if (iCol == idxCol_AE || iCol == idxCol_AF || iCol == idxCol_AG
                 || iCol == idxCol_AI || iCol == idxCol_AL)
                {
                    // Rebuilds 01_1_TBVMT_4 and the grand-total cell. AL is in this list because
                    // the grand total is the sum of column AL.
                    TinhBangTongCongPl01_1(winFpSpread, ToKhaiInfo);
                }
			} catch (Exception ex) {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// Has an empty body, so closing a combo on appendix 2 changes nothing here.
		/// </summary>
		public void ComboCloseUp_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
            try
            {
            }
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// Handles an edit on appendix 2 (sheet 2). Many local names are shifted from their
		/// letters: idxCol_Z is AB, idxCol_Y is AA, idxCol_AB is AD, idxCol_AC is AE, idxCol_AD is
		/// AF, idxCol_H is P, idxCol_AI1 is AK and idxCol_AH1 is AJ. Read every comparison by the
		/// letter, not by the name.
		/// </summary>
		public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
            try
            {
                //Phụ lục 01-2
                SheetView sView = winFpSpread.Sheets[2];
                // AB_49 gives column AB as a 0-based index, so cellCheck[0] + 1 equals the 1-based
                // iCol of AB, the same column as idxCol_Z.
                int[] cellCheck = GeneralFunctions.ArrayCellId("AB_49");

                int idxCol_C = HTKKFile.ColumnLettersToIndex("C");
                int idxCol_D = HTKKFile.ColumnLettersToIndex("D");
                int idxCol_G = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_AI = HTKKFile.ColumnLettersToIndex("AI");
                int idxCol_N = HTKKFile.ColumnLettersToIndex("N");
                int idxCol_R = HTKKFile.ColumnLettersToIndex("R");
                int idxCol_T = HTKKFile.ColumnLettersToIndex("T");
                int idxCol_H = HTKKFile.ColumnLettersToIndex("P");
                int idxCol_S = HTKKFile.ColumnLettersToIndex("U");
                int idxCol_U = HTKKFile.ColumnLettersToIndex("W");
                int idxCol_W = HTKKFile.ColumnLettersToIndex("Y");
                int idxCol_V = HTKKFile.ColumnLettersToIndex("X");
                int idxCol_X = HTKKFile.ColumnLettersToIndex("Z");
                int idxCol_Z = HTKKFile.ColumnLettersToIndex("AB");
                int idxCol_Y = HTKKFile.ColumnLettersToIndex("AA");
                int idxCol_AA = HTKKFile.ColumnLettersToIndex("AC");
                int idxCol_AB = HTKKFile.ColumnLettersToIndex("AD");
                int idxCol_AC = HTKKFile.ColumnLettersToIndex("AE");
                int idxCol_AD = HTKKFile.ColumnLettersToIndex("AF");
                int idxCol_AF = HTKKFile.ColumnLettersToIndex("AH");
                int idxCol_AJ = HTKKFile.ColumnLettersToIndex("AL");
                int idxCol_AK = HTKKFile.ColumnLettersToIndex("AM");
                int idxCol_AL = HTKKFile.ColumnLettersToIndex("AN");
                int idxCol_AM = HTKKFile.ColumnLettersToIndex("AO");
                int idxCol_AN = HTKKFile.ColumnLettersToIndex("AP");
                int idxCol_AO = HTKKFile.ColumnLettersToIndex("AQ");
                int idxCol_AP = HTKKFile.ColumnLettersToIndex("AR");
                int idxCol_AQ = HTKKFile.ColumnLettersToIndex("AS");
                int idxCol_AR = HTKKFile.ColumnLettersToIndex("AT");
                int idxCol_AS = HTKKFile.ColumnLettersToIndex("AU");
                int idxCol_AI1 = HTKKFile.ColumnLettersToIndex("AK");
                int idxCol_AH1 = HTKKFile.ColumnLettersToIndex("AJ");
                int idxCol_H1 = HTKKFile.ColumnLettersToIndex("S");
                int idxCol_AT = HTKKFile.ColumnLettersToIndex("AV");
                int idxCol_AU = HTKKFile.ColumnLettersToIndex("AW");
                int idxCol_AV = HTKKFile.ColumnLettersToIndex("AX");
                int idxCol_C3 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_C1 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_C2 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_C21 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_C22 = HTKKFile.ColumnLettersToIndex("F");
                int idxCol_7 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_C23 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_7Pl_11 = HTKKFile.ColumnLettersToIndex("AD");
                int idxCol_9Pl_11 = HTKKFile.ColumnLettersToIndex("AF");

                // Message text for duplicate goods codes comes from 0-based row 22, column E, of
                // the last sheet.
                string maCQT = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22,
                   HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
                int lstTable = sInfo.Tables.Count;
                int indexOfTable = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);

                // Check ct02
                if (iCol == cellCheck[0] + 1)
                {
                    // The text in AB is the key into the catalogue map. A four-part entry fills AC
                    // with part 2, and both AE and AH with part 3. A missing key throws, and the
                    // catch logs it.
                    string[] dmThueBVMT = dicDMThueBVMT[sView.Cells[(int)iRow - 1, idxCol_Z - 1].Text.Trim()];
                    if (dmThueBVMT.Length == 4)
                    {
                        sView.Cells[(int)iRow - 1, idxCol_AA - 1].Text = dmThueBVMT[2];
                        sView.Cells[(int)iRow - 1, idxCol_AC - 1].Text = dmThueBVMT[3];
                        sView.Cells[(int)iRow - 1, idxCol_AF - 1].Text = dmThueBVMT[3];
                    }
                }

                //Nếu là cột check ct02
                if (iCol == idxCol_Z)
                {
                    object objVal = sView.Cells[(int)iRow - 1, idxCol_Z - 1].Value;
                    if (objVal != null)
                    {
                        // Part 0 of the entry gives the sub-item code written to AK, and, for the
                        // first day of the period, its name written to AJ.
                        string[] dmThueBVMT = dicDMThueBVMT[objVal.ToString().Trim()];
                        if (dmThueBVMT.Length == 4)
                        {
                            string TM = GeneralFunctions.GetMaTieuMucByMaHH(dmThueBVMT[0], "BVMT");
                            sView.Cells[(int)iRow - 1, idxCol_AI1 - 1].Text = TM;
                            DateTime startMonth = GeneralFunctions.GetNgayDauKyKeKhai(TTinChung, PeriodInfo);
                            string TenTM = GeneralFunctions.GetTenTmByMaTm(TM, startMonth);
                            sView.Cells[(int)iRow - 1, idxCol_AH1 - 1].Text = TenTM;
                        }
                    }
                }

                //Nếu là cột check ct02
                if (iCol == idxCol_Z)
                {
                    int indexOfTableRow = GeneralFunctions.DetectIndexOfTable(sInfo, (int)iRow);
                    // The compare runs on column AA of the edited row's table. More than one match
                    // marks the edited AB cell pink.
                    List<int> lstRowIdxChiTieu10 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, sInfo.Tables[indexOfTableRow], idxCol_Y, "");
                    if (lstRowIdxChiTieu10.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, idxCol_Z - 1, maCQT, 0);
                    }
                }

                // Bổ sung lock_unlock
                if (iCol == idxCol_D)
                {
                    // A change in column D re-applies the header lock rule to every 01_2_TBVMT_1
                    // table. For this row, it also clears G and N unless the row's own AI cell
                    // reads 01.
                    LockUnLockPl01_2(sView, sInfo, TTinChung, (int)iRow);
                }

                //Nếu khi thay đổi sửa dữ liệu ở chỉ tiêu 10
                if (indexOfTable >= 0 && sInfo.Tables[indexOfTable].TableName == "01_2_TBVMT_1" && ((iCol == idxCol_D) || (iCol == idxCol_G) || (iCol == idxCol_N) || (iCol == idxCol_R)
                    || (iCol == idxCol_H)
                    || (iCol == idxCol_U) || (iCol == idxCol_V)
                    || (iCol == idxCol_Z) || (iCol == idxCol_H1)))
                {
                    //set lại giá trị dòng con trong bảng 01_2_TBVMT_1
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_N, idxCol_AJ, 0);
                    // The child-row refresh applies only when the edited row lies in a
                    // 01_2_TBVMT_1 table. Read the pairs by letter, for example N feeds AL, P
                    // feeds AM, U feeds AN and R feeds AO.
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_H, idxCol_AK, 0);
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_S, idxCol_AL, 0);
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_R, idxCol_AM, 0);
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_T, idxCol_AN, 0);
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_U, idxCol_AO, 0);
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_W, idxCol_AP, 0);
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_V, idxCol_AQ, 0);
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_X, idxCol_AR, 0);
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_G, idxCol_AS, 0);
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_H1, idxCol_AU, 0);
                    GeneralFunctions.SetLaiDongCon(sView, sInfo, indexOfTable, -1, idxCol_AT, idxCol_AV, 0);
                }

                if (iCol == idxCol_Z || iCol == idxCol_AB)
                {
                    // A goods code in AB or a quantity in AD changes only this row's share, so
                    // only row iRow is recomputed against the column-L totals.
                    TinhCot10Pl_01_2(winFpSpread, sInfo, (int)iRow);
                }

                if (iCol == idxCol_Z || iCol == idxCol_AB || iCol == idxCol_AC)
                {
                    // Amounts in AF are recomputed for all rows because they read the shares in
                    // AE, which an edit in AB, AD or AE can change.
                    TinhCot11Pl_01_2(winFpSpread, sInfo);
                }
                if (iCol == idxCol_H || iCol == idxCol_Z)
                {
                    // A change in P or AB rebuilds the 01_2_TBVMT_2 copy; only a goods-code change
                    // in AB also rebuilds 01_2_TBVMT_3 and the grand total below.
                    TinhTongTheoTinhPl01_2(winFpSpread, ToKhaiInfo);
                }
                if (iCol == idxCol_Z)
                {
                    TinhBangTongCongPl01_2(winFpSpread, ToKhaiInfo);
                }

                if (iCol == idxCol_AB||iCol==idxCol_AC)
                {
                    List<int> functionColumn = new List<int>();
                    functionColumn.Add(idxCol_AB);
                    functionColumn.Add(idxCol_AC);
                    functionColumn.Add(idxCol_AD);
                    List<int> lstTichTong = new List<int>();
                    lstTichTong.Add(idxCol_AD);
                    // Passes P and AB as source columns and G for the target, with only AF summed.
                    // The same edit then re-copies AD, AE and AF into 01_2_TBVMT_3.
                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangF7SangBangF7(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2],
                        "01_2_TBVMT_1",
                        "01_2_TBVMT_2", idxCol_H, idxCol_Z, idxCol_C1, idxCol_C21, lstTichTong);

                    GeneralFunctions.TinhLaiCacGiaTriKhiThayDoiTuBangSangBang(sView, sInfo, "01_2_TBVMT_1", "01_2_TBVMT_3", idxCol_Z, idxCol_C23, functionColumn);
                }
                //Update list to Spead
                if (iCol == idxCol_D || iCol == idxCol_H || iCol == idxCol_Z || iCol == idxCol_AB || iCol == idxCol_AC)
                {
                    List<HTKKCMCTableInfo> lstTableChiTiet = new List<HTKKCMCTableInfo>();
                    foreach (var chiTieu in sInfo.Tables)
                    {
                        if (chiTieu.TableName == "01_2_TBVMT_2")
                            lstTableChiTiet.Add(chiTieu);
                    }
                    // Group totals of AF in each 01_2_TBVMT_2 table, after any edit to D, P, AB,
                    // AD or AE.
                    GeneralFunctions.CalculateSumByGroup(sView, lstTableChiTiet, idxCol_AD, true);
                }

                // Sums AE per code in AA over all 01_2_TBVMT_1 tables. The sums are then written
                // into column AE of the 01_2_TBVMT_3 rows whose E column holds the same code; rows
                // whose code has no sum get 0. For example, shares of 40 and 60 for one code in
                // two tables put 100 on that code's total row.
                Dictionary<string, double> dicSum = GeneralFunctions.SumValueInTableByKey(sView, sInfo, "01_2_TBVMT_1", idxCol_Y, idxCol_AC);

                foreach (KeyValuePair<string, double> vp in dicSum)
                {
                    // cập nhật tổng theo mã hàng hóa ở bảng 01_2_TBVMT_3
                    foreach (HTKKCMCTableInfo chiTieuPhuLucBang in sInfo.Tables)
                    {
                        if (chiTieuPhuLucBang.TableName == "01_2_TBVMT_3")
                        {
                            int LocationStart = chiTieuPhuLucBang.Location.DataLocationTemplateRowStart;
                            for (int row = 0; row < chiTieuPhuLucBang.RowsValues.Count; row++)
                            {
                                string HhTrong = sView.Cells[LocationStart + row - 1, idxCol_7 - 1].Text.Trim();
                                sView.Cells[LocationStart + row - 1, idxCol_AC - 1].Value = dicSum.ContainsKey(HhTrong) ? dicSum[HhTrong] : 0;
                            }

                        }
                    }
                }
			} catch (Exception ex) {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}
		#endregion
		#region validate
		/// <summary>
		/// Accepts every period. The catch could return false only if the try body threw.
		/// </summary>
		public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
		{
			try
			{
				return true;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				return false;
			}
		}
		/// <summary>
		/// Runs the three sheet validators in order; each starts from the caller's level for its
		/// own sheet index. The method then reports failure if any tab is pink. A yellow tab,
		/// meaning warnings only, still returns true.
		/// </summary>
		public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
		{
			Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, ref levelWarning);
			Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, ref levelWarning);
			Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, ref levelWarning);
			// The result is read from the colour of the tab each validator sets. Validate_0 sets
			// the colour of tab 0, Validate_1 of tab 1 and Validate_2 of tab 2.
			if (winFpSpread.Sheets[0].FpSpread.TabStrip[0].BackColor == Color.Pink)
				return false;
			else if (winFpSpread.Sheets[1].FpSpread.TabStrip[1].BackColor == Color.Pink)
				return false;
			else if (winFpSpread.Sheets[2].FpSpread.TabStrip[2].BackColor == Color.Pink)
				return false;
			return true;
		}
		/// <summary>
		/// Checks the main sheet: the receiving-unit code format, duplicate goods-and-rate pairs,
		/// zero quantities or values, and, for the single period in _dicMucThue, the allowed rates.
		/// Errors set level 2 and mark cells pink; zero checks set level 1 and mark cells yellow.
		/// The final level colours tab 0.
		/// </summary>
		public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, ref Dictionary<int, int> levelWarning)
		{
			//level: Error: 2 , Warning: 1, Normal 0
			int lvWarning = 0;
			// The level starts from the value the caller passed for sheet 0. If no entry exists,
			// TryGetValue leaves it at 0. Later checks can only raise it to 2 or 1, so a 1
			// never lowers an earlier 2.
			levelWarning.TryGetValue(0, out lvWarning);
			try
			{
				int colAC = HTKKFile.ColumnLettersToIndex("AC");
				SheetView sView = winFpSpread.Sheets[0];
				HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
				HTKKCMCTableInfo table = sInfo.Tables[0];
				int LocationStart = table.Location.DataLocationTemplateRowStart - 1;
				HTKKCMCRowInfo rowFormat = table.RowsInfo;
				string[] strDataRow = new string[table.RowsInfo.Cells.Count];

				// Message texts are read from column E of this sheet at the listed rows through
				// HTKKFile.GetMessage.
				string msg9 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17"));
				string msg10 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31"));
				string msg11 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32"));
				string msg12 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33"));
				string msg13 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_50"));
				string msg14 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51"));
				// check ngoai le chi tieu 9, 11a
				HTKKCMCTTinChungInfo tTinChungTinhTheoCQT = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
				// A true result from the tax-office check sets an error without marking a cell in
				// this method.
				if (GeneralFunctions.CheckTinhTheoCQTDbhc(tTinChungTinhTheoCQT, sView, PeriodInfo, ToKhaiInfo.SheetInfos[0], cellCt09[1] + 1, cellCt11a[1] + 1))
					lvWarning = 2;
				// Ma ng nhan
				string maNgNhan = sView.Cells[cellCt10[1], cellCt10[0]].Text;
				// The code in H_47 is checked only when it is filled and the province looked up by
				// the taxpayer's tax code differs from the period's province.
				if (!string.IsNullOrEmpty(maNgNhan) && tTinChungTinhTheoCQT.maTinhNNT != PeriodInfo.MaTinh)
				{
					// The length picks the rule. 13 or 14 characters must pass the tax-code check,
					// exactly 5 must be all digits, and any other length is an error reported with
					// msg11. A 6-character value therefore fails even if it is numeric.
					if (maNgNhan.Length == 13 || maNgNhan.Length == 14)
					{
						if (!ValidateBase.CheckMaSoThue(maNgNhan))
						{
							// Chi tiêu 10: Đơn vị nhận
							HTKKFile.SetNodeBackGroundPink(sView, cellCt10[1], cellCt10[0], msg10, 0);
							lvWarning = 2;
						}
					}
					else if (maNgNhan.Length == 5)
					{
						if (!HTKKFormater.IsNumber(maNgNhan))
						{
							HTKKFile.SetNodeBackGroundPink(sView, cellCt10[1], cellCt10[0], msg12, 0);
							lvWarning = 2;
						}
					}
					else
					{
						HTKKFile.SetNodeBackGroundPink(sView, cellCt10[1], cellCt10[0], msg11, 0);
						lvWarning = 2;
					}
				}
				//for data row
				for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
				{
					//remove auto validate
					HTKKFile.RemoveValidate(sView, LocationStart + iRow, idxCol_C, false);
					// Earlier marks on C, L, O and R are cleared first, so a row corrected since
					// the last run loses its colour.
					HTKKFile.RemoveValidate(sView, LocationStart + iRow, idxCol_L, false);
					HTKKFile.RemoveValidate(sView, LocationStart + iRow, idxCol_O, false);
					HTKKFile.RemoveValidate(sView, LocationStart + iRow, idxCol_R, false);
					//end region
					strDataRow[0] = ConvertHelpers.ConvertToString(sView.Cells[LocationStart + iRow, idxCol_C].Value);
					strDataRow[1] = ConvertHelpers.ConvertToString(sView.Cells[LocationStart + iRow, idxCol_J].Value);
					strDataRow[2] = ConvertHelpers.ConvertToString(sView.Cells[LocationStart + iRow, idxCol_L].Value);
					strDataRow[3] = ConvertHelpers.ConvertToString(sView.Cells[LocationStart + iRow, idxCol_O].Value);
					strDataRow[4] = ConvertHelpers.ConvertToString(sView.Cells[LocationStart + iRow, idxCol_R].Value);
					strDataRow[5] = ConvertHelpers.ConvertToString(sView.Cells[LocationStart + iRow, idxCol_V].Value);
					// Columns from the 0-based properties are used directly, while AC comes from a
					// 1-based local and needs the -1.
					string MaHHThueBVMTVal = ConvertHelpers.ConvertToString(sView.Cells[LocationStart + iRow, colAC - 1].Value);
					//check xem dong nay co cho phep nhap hay khong
					bool isValidateRow = GeneralFunctions.HaveToValidateRow(table.RowsInfo, strDataRow);
					if (!isValidateRow)
						continue;
					//check trung ma hang hoa va muc thue
					if (!string.IsNullOrEmpty(strDataRow[0]))
					{
						List<int> functionColumn = new List<int>();
						functionColumn.Add(idxCol_C + 1);
						functionColumn.Add(idxCol_R + 1);
						List<string> lstData = new List<string>();
						lstData.Add(strDataRow[0]);
						lstData.Add(strDataRow[4]);
						// Looks for rows with the same goods text in C and the same rate in R. The
						// helper takes 1-based columns, which is why each property gets + 1. Two
						// or more matches mark both cells of this row pink with msg13.
						List<int> lstIndex = GeneralFunctions.GetRowIndexInSViewByCompares(sView, table, functionColumn, lstData);
						if (lstIndex.Count > 1)
						{
							HTKKFile.SetNodeBackGroundPink(sView, LocationStart + iRow, idxCol_C, msg13, 0);
							HTKKFile.SetNodeBackGroundPink(sView, LocationStart + iRow, idxCol_R, msg13, 0);
							lvWarning = 2;
						}
					}
					//  If Cells("C" & j).Value <> "" And Range("L" & j).Value = 0 Then
					if (!string.IsNullOrEmpty(strDataRow[0]) && ConvertHelpers.ConvertToDouble(strDataRow[2]) == 0)
					{
						// A row that has goods in C and whose L value converts to 0 only raises a
						// warning.
						HTKKFile.SetNodeBackGroundYellow(sView, LocationStart + iRow, idxCol_L, msg9);
						// This raises the level to 1 only if no earlier check already set 2.
						if (lvWarning < 2)
							lvWarning = 1;
					}
					//If Cells("C" & j).Value <> "" And Cells("O" & j).Value = 0 Then
					if (!string.IsNullOrEmpty(strDataRow[0]) && ConvertHelpers.ConvertToDouble(strDataRow[3]) == 0)
					{
						HTKKFile.SetNodeBackGroundYellow(sView, LocationStart + iRow, idxCol_O, msg9);
						if (lvWarning < 2)
							lvWarning = 1;
					}
					//kiem tra muc thue theo ma hang hoa ky 07/2022
					if (!string.IsNullOrEmpty(strDataRow[0]) && PeriodInfo.Thang == "07" && PeriodInfo.Nam == "2022" && _dicMucThue.Count > 0)
					{
						// The check applies only when the code in AC has an entry. A rate in R
						// that is not in the list is an error; codes without an entry pass.
						if (_dicMucThue.ContainsKey(MaHHThueBVMTVal) && !_dicMucThue[MaHHThueBVMTVal].Contains(ConvertHelpers.ConvertToDouble(strDataRow[4])))
						{
							string muc = "";
							foreach (double item in _dicMucThue[MaHHThueBVMTVal])
							{
								muc += item + " hoặc ";
							}
							// Builds the allowed-rate text. For { 2000, 1000 } the loop gives
							// "2000 hoặc 1000 hoặc ", and Substring drops the last separator,
							// leaving "2000 hoặc 1000".
							muc = muc.Substring(0, muc.Length - " hoặc ".Length);
							HTKKFile.SetNodeBackGroundPink(sView, LocationStart + iRow, idxCol_R, msg14 + " " + muc, 0);
							lvWarning = 2;
						}
					}
				}

				// The tab colour records the outcome that isValidDuLieuTK reads back: pink for
				// level 2, yellow for level 1, white otherwise.
				if (lvWarning == 2)
					sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
				else if (lvWarning == 1)
					sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
				else
					sView.FpSpread.TabStrip[0].BackColor = Color.White;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}
		/// <summary>
		/// Checks appendix 1 when it exists. A null sheet info returns at once and leaves tab 1's
		/// colour unchanged. The checks cover goods codes against the main sheet, the header fields
		/// of each 01_1_TBVMT_2 table, matching sums between 01_1_TBVMT_1 and 01_1_TBVMT_2, and
		/// combobox selections.
		/// </summary>
		public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, ref Dictionary<int, int> levelWarning)
		{
			HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
			if (sInfo == null)
				return;
			SheetView sView = winFpSpread.Sheets[1];
			//start columns
			int idxCol_C = HTKKFile.ColumnLettersToIndex("C");
			int idxCol_G = HTKKFile.ColumnLettersToIndex("G");
			int idxCol_Q = HTKKFile.ColumnLettersToIndex("Q");
			int idxCol_V = HTKKFile.ColumnLettersToIndex("V");
			int idxCol_BE = HTKKFile.ColumnLettersToIndex("BE");
			int idxCol_S = HTKKFile.ColumnLettersToIndex("S");
			int idxCol_X = HTKKFile.ColumnLettersToIndex("X");
			int idxCol_Z = HTKKFile.ColumnLettersToIndex("Z");
			int idxCol_AB = HTKKFile.ColumnLettersToIndex("AB");
			int idxCol_AA = HTKKFile.ColumnLettersToIndex("AA");
			int idxCol_AC = HTKKFile.ColumnLettersToIndex("AC");
			int idxCol_AE = HTKKFile.ColumnLettersToIndex("AE");
			int idxCol_AD = HTKKFile.ColumnLettersToIndex("AD");
			int idxCol_AF = HTKKFile.ColumnLettersToIndex("AF");
			int idxCol_AG = HTKKFile.ColumnLettersToIndex("AG");
			int idxCol_AH = HTKKFile.ColumnLettersToIndex("AH");
			int idxCol_AI = HTKKFile.ColumnLettersToIndex("AI");
			int idxCol_AJ = HTKKFile.ColumnLettersToIndex("AJ");
			int idxCol_AK = HTKKFile.ColumnLettersToIndex("AK");
			int idxCol_AL = HTKKFile.ColumnLettersToIndex("AL");
			int idxCol_AN = HTKKFile.ColumnLettersToIndex("AN");
			//end columns
			int idxCol_D = HTKKFile.ColumnLettersToIndex("D");
			int idxCol_E = HTKKFile.ColumnLettersToIndex("G");
			int idxCol_C1 = HTKKFile.ColumnLettersToIndex("E");
			int idxCol_C2 = HTKKFile.ColumnLettersToIndex("G");
			int idxCol_H = HTKKFile.ColumnLettersToIndex("F");
			int idxCol_C3 = HTKKFile.ColumnLettersToIndex("E");
			int idxCol_H1 = HTKKFile.ColumnLettersToIndex("G");
			int idxCol_AJ1 = HTKKFile.ColumnLettersToIndex("AJ");
			int idxCol_AL1 = HTKKFile.ColumnLettersToIndex("AL");


			//level: Error: 2 , Warning: 1, Normal 0
			int lvWarning = 0;
			// The level starts from the caller's entry for sheet 1, or 0 when there is none.
			levelWarning.TryGetValue(1, out lvWarning);
			try
			{
				// Every message text is read from column E of the last sheet at a fixed 0-based
				// row. The variable names do not describe the texts, so check the row number when
				// changing a message.
				string maCQT = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string goodsPackage = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string warehouseCode = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string warehouseAddress = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string declareNo = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string exportNo = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string exportDate = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[24,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string goodsAmount = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string vatAmount = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[26,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string goodsPrice = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string paymentMethod = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[28,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string paymentAccount = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;

				string customsDeclareNo = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string customsDate = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[41,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;

				//msg
				XMLMessage msg = new XMLMessage("../Project/Message.xml");
				// Combobox messages are loaded from Message.xml by id.
				string msgInvalidData = msg.GetMessage("0627");
				string msgInvalid2 = msg.GetMessage("0628");
				string msgInvalid3 = msg.GetMessage("0629");

				HTKKCMCTableInfo table = sInfo.Tables[0];
				int LocationStart = table.Location.DataLocationTemplateRowStart;

				//Check mã hàng hóa có trùng không, có trên tờ khai không
				for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
				{
					// For each row of table 0, the code in AD must occur once in that table and
					// must exist in column AC of the main sheet. A duplicate is reported first;
					// the main-sheet check applies only to rows that are not duplicates.
					HTKKFile.RemoveValidate(sView, LocationStart + iRow - 1, idxCol_AE - 1, false);
					string KiemTraPhieuXuat = sView.Cells[LocationStart + iRow - 1, idxCol_AD - 1].Text.Trim();
					List<int> chiTieuMa10 = GeneralFunctions.GetRowIndexInSViewByCompare(winFpSpread.Sheets[0],
						ToKhaiInfo.SheetInfos[0].Tables[0],
						HTKKFile.ColumnLettersToIndex("AC"), KiemTraPhieuXuat);
					List<int> lstRowIdxChiTieu10 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, table, idxCol_AD, KiemTraPhieuXuat);
					if (lstRowIdxChiTieu10.Count > 1)
					{
						HTKKFile.SetNodeBackGroundPink(sView, LocationStart + iRow - 1, idxCol_AE - 1, exportNo, 0);
						lvWarning = 2;
					}
					else if (chiTieuMa10.Count == 0)
					{
						HTKKFile.SetNodeBackGroundPink(sView, LocationStart + iRow - 1, idxCol_AE - 1, customsDeclareNo, 0);
						lvWarning = 2;
					}

				}

				// The detail tables are collected once and reused by the header, combobox and sum
				// checks below.
				List<HTKKCMCTableInfo> lstTableChiTiet = sInfo.Tables.Where(x => x.TableName == "01_1_TBVMT_2").ToList();
				int idxHeaderCell = 2;
				// chi tiêu 10 trên phụ lục
				foreach (HTKKCMCTableInfo chiTieuPhuLucBang in lstTableChiTiet)
				{
					// Header static cell 2 of each detail table locates its tax-code cell, and the
					// same header row holds the required G, S, V, Z and AA cells. Empty values are
					// errors, and a filled tax code must also pass CheckMaSoThue.
					int rowHeader = chiTieuPhuLucBang.Header.StaticCells[idxHeaderCell].CellTemplate.RowIndex;
					int colHeader = chiTieuPhuLucBang.Header.StaticCells[idxHeaderCell].CellTemplate.ColIndex;
					HTKKFile.RemoveValidate(sView, rowHeader - 1, colHeader - 1, false);
					HTKKFile.RemoveValidate(sView, rowHeader - 1, idxCol_G - 1, false);
					HTKKFile.RemoveValidate(sView, rowHeader - 1, idxCol_Q - 1, false);
					HTKKFile.RemoveValidate(sView, rowHeader - 1, idxCol_V - 1, false);
					HTKKFile.RemoveValidate(sView, rowHeader - 1, idxCol_S - 1, false);
					HTKKFile.RemoveValidate(sView, rowHeader - 1, idxCol_Z - 1, false);
					HTKKFile.RemoveValidate(sView, rowHeader - 1, idxCol_AA - 1, false);
					string maSoThue = sView.Cells[rowHeader - 1, colHeader - 1].Text.Trim();
					if (string.IsNullOrEmpty(maSoThue))
					{
						HTKKFile.SetNodeBackGroundPink(sView, rowHeader - 1, colHeader - 1, warehouseAddress, 0);
						lvWarning = 2;
					}
					else
					{
						if (!ValidateBase.CheckMaSoThue(maSoThue))
						{
							HTKKFile.SetNodeBackGroundPink(sView, rowHeader - 1, colHeader - 1, goodsPackage, 0);
							lvWarning = 2;
						}
					}
					string valColG = sView.Cells[rowHeader - 1, idxCol_G - 1].Text.Trim();
					if (string.IsNullOrEmpty(valColG))
					{
						HTKKFile.SetNodeBackGroundPink(sView, rowHeader - 1, idxCol_G - 1, warehouseAddress, 0);
						lvWarning = 2;
					}
					string valColS = sView.Cells[rowHeader - 1, idxCol_S - 1].Text.Trim();
					if (string.IsNullOrEmpty(valColS))
					{
						HTKKFile.SetNodeBackGroundPink(sView, rowHeader - 1, idxCol_S - 1, warehouseAddress, 0);
						lvWarning = 2;
					}
					string valColV = sView.Cells[rowHeader - 1, idxCol_V - 1].Text.Trim();
					if (string.IsNullOrEmpty(valColV))
					{
						HTKKFile.SetNodeBackGroundPink(sView, rowHeader - 1, idxCol_V - 1, warehouseAddress, 0);
						lvWarning = 2;
					}
					string valColZ = sView.Cells[rowHeader - 1, idxCol_Z - 1].Text.Trim();
					if (string.IsNullOrEmpty(valColZ))
					{
						HTKKFile.SetNodeBackGroundPink(sView, rowHeader - 1, idxCol_Z - 1, warehouseAddress, 0);
						lvWarning = 2;
					}
					string valColAA = sView.Cells[rowHeader - 1, idxCol_AA - 1].Text.Trim();
					if (string.IsNullOrEmpty(valColAA))
					{
						HTKKFile.SetNodeBackGroundPink(sView, rowHeader - 1, idxCol_AA - 1, warehouseAddress, 0);
						lvWarning = 2;
					}

					int LocationStart1 = chiTieuPhuLucBang.Location.DataLocationTemplateRowStart;
					for (int iRow = 0; iRow < chiTieuPhuLucBang.RowsValues.Count; iRow++)
					{
						HTKKFile.RemoveValidate(sView, LocationStart1 + iRow - 1, idxCol_AE - 1, false);
						string KiemTraPhieuXuat = sView.Cells[LocationStart1 + iRow - 1, idxCol_AD - 1].Text.Trim();
						string HhTrong = sView.Cells[LocationStart1 + iRow - 1, idxCol_AE - 1].Text.Trim();
						// Each detail row needs both a code in AD and a value in AE. After that,
						// its AD code must be unique in table 0, and its AE value must occur in
						// column AE of table 0. Only the first failing rule is reported.
						List<int> lstRowIdxChi10 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, table, idxCol_AD, KiemTraPhieuXuat);
						HTKKFile.RemoveValidate(sView, LocationStart1 + iRow - 1, idxCol_AE - 1, false);
						List<int> kiemTraChiTieu10 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, sInfo.Tables[0],
							idxCol_AE, HhTrong);
						if (string.IsNullOrEmpty(KiemTraPhieuXuat) || string.IsNullOrEmpty(HhTrong))
						{
							HTKKFile.SetNodeBackGroundPink(sView, LocationStart1 + iRow - 1, idxCol_AE - 1, warehouseAddress, 0);
							lvWarning = 2;
						}
						else if (lstRowIdxChi10.Count > 1)
						{
							HTKKFile.SetNodeBackGroundPink(sView, LocationStart1 + iRow - 1, idxCol_AE - 1, exportNo, 0);
							lvWarning = 2;
						}
						else if (kiemTraChiTieu10.Count == 0)
						{
							HTKKFile.SetNodeBackGroundPink(sView, LocationStart1 + iRow - 1, idxCol_AE - 1, customsDate, 0);
							lvWarning = 2;
						}
					}
				}

				// Sums AI per AD code in both tables. Any 01_1_TBVMT_2 row whose code has
				// different totals, compared after rounding to six decimals, is marked pink.
				// Rounding keeps binary noise, such as 0.1 + 0.2 against 0.3, from failing the
				// check. A code missing from one side counts as 0.
				Dictionary<string, double> dicSum = GeneralFunctions.SumValueInTableByKey(sView, sInfo, "01_1_TBVMT_1",
					idxCol_AD, idxCol_AI);
				Dictionary<string, double> dicSumCt12 = GeneralFunctions.SumValueInTableByKey(sView, sInfo, "01_1_TBVMT_2",
                    idxCol_AD, idxCol_AI);
				foreach (HTKKCMCTableInfo chiTieuPhuLucBang in sInfo.Tables)
				{
					if (chiTieuPhuLucBang.TableName == "01_1_TBVMT_2")
					{
						int LocationStart2 = chiTieuPhuLucBang.Location.DataLocationTemplateRowStart;
						for (int iRow = 0; iRow < chiTieuPhuLucBang.RowsValues.Count; iRow++)
						{
							HTKKFile.RemoveValidate(sView, LocationStart2 + iRow - 1, idxCol_AI - 1, false);
							string HhTrong = sView.Cells[LocationStart2 + iRow - 1, idxCol_AD - 1].Text.Trim();
							double ct10 = dicSum.ContainsKey(HhTrong) ? dicSum[HhTrong] : 0;
							double ct12 = dicSumCt12.ContainsKey(HhTrong) ? dicSumCt12[HhTrong] : 0;
							if (Math.Round(ct10, 6) != Math.Round(ct12, 6))
							{
								HTKKFile.SetNodeBackGroundPink(sView, LocationStart2 + iRow - 1, idxCol_AI - 1, goodsPrice, 0);
								lvWarning = 2;
							}
						}
					}
				}

				List<string> lstPathStr = new List<string>();
				lstPathStr.Add("ct5_ten");
				lstPathStr.Add("ct4_ten");
				lstPathStr.Add("path_7");
				lstPathStr.Add("ct6_ten");

				List<string> lstPathStrMa = new List<string>();
				lstPathStrMa.Add("ct5_ma");
				lstPathStrMa.Add("ct4_ma");
				lstPathStrMa.Add("path_8");
				lstPathStrMa.Add("ct6_ma");

				foreach (HTKKCMCTableInfo tableSelect in lstTableChiTiet)
				{

					// Each helper returns how many invalid selections it found, and any positive
					// count is an error. The table-header check uses short paths, while the
					// static-cell check below uses full paths.
					int countSelectedForm = GeneralFunctions.ValidateComboboxTableHeader(sView, tableSelect, lstPathStr, lstPathStrMa, msgInvalid2, msgInvalidData, msgInvalid3);
					if (countSelectedForm > 0)
						lvWarning = 2;
				}
				List<int> functionColumn = new List<int>();
				functionColumn.Add(idxCol_AE);
				List<int> functionIDColumn = new List<int>();
				functionIDColumn.Add(idxCol_AD);
				foreach (HTKKCMCTableInfo tableSelect in lstTableChiTiet)
				{
					int countSelectedForm = GeneralFunctions.ValidateCombobox(sView, tableSelect, functionColumn, functionIDColumn, msgInvalid2, msgInvalidData, msgInvalid3);
					if (countSelectedForm > 0)
						lvWarning = 2;
				}

				List<string> lstPathStr1 = new List<string>();
				lstPathStr1.Add("PLuc_01_1_TBVMT/DonViTieuThu/ct5_ten");
				lstPathStr1.Add("PLuc_01_1_TBVMT/DonViTieuThu/ct4_ten");
				lstPathStr1.Add("path_7");
				lstPathStr1.Add("PLuc_01_1_TBVMT/DonViTieuThu/ct6_ten");

				List<string> lstPathStrMa1 = new List<string>();
				lstPathStrMa1.Add("PLuc_01_1_TBVMT/DonViTieuThu/ct5_ma");
				lstPathStrMa1.Add("PLuc_01_1_TBVMT/DonViTieuThu/ct4_ma");
				lstPathStrMa1.Add("path_8");
				lstPathStrMa1.Add("PLuc_01_1_TBVMT/DonViTieuThu/ct6_ma");

				int countSelectedStatic = GeneralFunctions.ValidateComboboxStatic(sView, sInfo, lstPathStr1, lstPathStrMa1, msgInvalid2, msgInvalidData, msgInvalid3);
				if (countSelectedStatic > 0)
					lvWarning = 2;

				List<int> functionColumAE = new List<int>();
				functionColumAE.Add(idxCol_AE);
				List<int> functionIDColumAB = new List<int>();
				functionIDColumAB.Add(idxCol_AD);
				foreach (HTKKCMCTableInfo tableSelect in lstTableChiTiet)
				{
					// Repeats the AE-against-AD combobox check above with the same columns.
					int countSelectedForm = GeneralFunctions.ValidateCombobox(sView, tableSelect, functionColumAE, functionIDColumAB, msgInvalid2, msgInvalidData, msgInvalid3);
					if (countSelectedForm > 0)
						lvWarning = 2;
				}

				if (lvWarning == 2)
					sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
				else if (lvWarning == 1)
					sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
				else
					sView.FpSpread.TabStrip[1].BackColor = Color.White;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}
		/// <summary>
		/// Checks appendix 2 when it exists. It validates each 01_2_TBVMT_1 header and its rows,
		/// compares goods codes between main-unit and branch tables, checks that the shares per
		/// code add up to 100, and validates comboboxes. The level for sheet 2 colours tab 2.
		/// </summary>
		public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, ref Dictionary<int, int> levelWarning)
		{
			HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
			if (sInfo == null)
				return;
			SheetView sView = winFpSpread.Sheets[2];
			// Cells AI_42 and AI_43 hold counts, read with Convert.ToInt32 for each table's header
			// check.
			int[] cellCt11 = GeneralFunctions.ArrayCellId("AI_42");
			int[] cellCt12 = GeneralFunctions.ArrayCellId("AI_43");
			int idxCol_D = HTKKFile.ColumnLettersToIndex("D");
			int idxCol_AI = HTKKFile.ColumnLettersToIndex("AI");
			int idxCol_C = HTKKFile.ColumnLettersToIndex("C");
			int idxCol_G = HTKKFile.ColumnLettersToIndex("G");
			int idxCol_N = HTKKFile.ColumnLettersToIndex("N");
			int idxCol_S = HTKKFile.ColumnLettersToIndex("S");
			int idxCol_AV = HTKKFile.ColumnLettersToIndex("AV");
			int idxCol_P = HTKKFile.ColumnLettersToIndex("P");
			int idxCol_U = HTKKFile.ColumnLettersToIndex("U");
			int idxCol_W = HTKKFile.ColumnLettersToIndex("W");
			int idxCol_Y = HTKKFile.ColumnLettersToIndex("Y");
			int idxCol_X = HTKKFile.ColumnLettersToIndex("X");
			int idxCol_Z = HTKKFile.ColumnLettersToIndex("Z");
			int idxCol_AB = HTKKFile.ColumnLettersToIndex("AB");
			int idxCol_AA = HTKKFile.ColumnLettersToIndex("AA");
			int idxCol_AC = HTKKFile.ColumnLettersToIndex("AC");
			int idxCol_AD = HTKKFile.ColumnLettersToIndex("AD");
			int idxCol_AE = HTKKFile.ColumnLettersToIndex("AE");
			int idxCol_AF = HTKKFile.ColumnLettersToIndex("AF");
			int idxCol_AH = HTKKFile.ColumnLettersToIndex("AH");
			//end columns
			int idxCol_E = HTKKFile.ColumnLettersToIndex("E");

			//level: Error: 2 , Warning: 1, Normal 0
			int lvWarning = 0;
			levelWarning.TryGetValue(2, out lvWarning);
			try
			{

				string maCQT = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string goodsPackage = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string warehouseCode = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string warehouseAddress = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string declareNo = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string exportNo = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string exportDate = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[24,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string goodsAmount = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string vatAmount = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[26,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string goodsPrice = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[27,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string paymentMethod = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[28,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string paymentAccount = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[29,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string msg13 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[46,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;
				string msg14 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47,
                HTKKFile.ColumnLettersToIndex("E") - 1].Text;

				string msg8 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43"));
				string msg9 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44"));
				string msg10 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_75"));
				string msg12 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[45, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

				XMLMessage msg = new XMLMessage("../Project/Message.xml");
				string msgInvalidData = msg.GetMessage("0627");
				string msgInvalid2 = msg.GetMessage("0628");
				string msgInvalid3 = msg.GetMessage("0629");

				// All 01_2_TBVMT_1 tables. Each one has a header row directly above its first data
				// row, at 0-based LocationStart - 2.
				List<HTKKCMCTableInfo> lstTableTeuThuot = sInfo.Tables.Where(x => x.TableName == "01_2_TBVMT_1").ToList();

				Dictionary<string, double> dicToKhaiCungChung = new Dictionary<string, double>();
				Dictionary<string, double> dicToKhaiChiNhanh = new Dictionary<string, double>();
				HTKKCMCTableInfo tableTong = sInfo.Tables.FirstOrDefault(x => x.TableName == "01_2_TBVMT_3");
				// FirstOrDefault returns null when there is no 01_2_TBVMT_3 table. The next line
				// then throws, and the catch logs it without colouring the tab.
				int LocationStart1 = tableTong.Location.DataLocationTemplateRowStart;
				for (int iRow = 0; iRow < tableTong.RowsValues.Count; iRow++)
				{
					HTKKFile.RemoveValidate(sView, LocationStart1 + iRow - 1, idxCol_AE - 1, false);
				}


				//start valida_data
				foreach (HTKKCMCTableInfo table in lstTableTeuThuot)
				{
					int LocationStart = table.Location.DataLocationTemplateRowStart;
					// Clears earlier marks on header cells D, N, P and AE of this table.
					HTKKFile.RemoveValidate(sView, LocationStart - 2, idxCol_D - 1, false);
					HTKKFile.RemoveValidate(sView, LocationStart - 2, idxCol_N - 1, false);
					HTKKFile.RemoveValidate(sView, LocationStart - 2, idxCol_P - 1, false);
					HTKKFile.RemoveValidate(sView, LocationStart - 2, idxCol_AE - 1, false);
					// The same AI_42 and AI_43 values are read for every table. AI_42 equal to 0,
					// or above 1, is an error on D. A zero AI_43 is checked only when AI_42 is
					// exactly 1.
					int sttVal = Convert.ToInt32(sView.Cells[cellCt11[1], cellCt11[0]].Value);
					int sttValNHPT = Convert.ToInt32(sView.Cells[cellCt12[1], cellCt12[0]].Value);
					string KiemTraLoaiDonVi = sView.Cells[LocationStart - 2, idxCol_AI - 1].Value != null
						? sView.Cells[LocationStart - 2, idxCol_AI - 1].Value.ToString().Trim()
						: "";
					if (sttVal == 0)
					{
						HTKKFile.SetNodeBackGroundPink(sView, LocationStart - 2, idxCol_D - 1, goodsAmount, 0);
						lvWarning = 2;
					}
					else if (sttVal > 1)
					{
						HTKKFile.SetNodeBackGroundPink(sView, LocationStart - 2, idxCol_D - 1, vatAmount, 0);
						lvWarning = 2;
					}
					else if (sttValNHPT == 0)
					{
						HTKKFile.SetNodeBackGroundPink(sView, LocationStart - 2, idxCol_D - 1, exportDate, 0);
						lvWarning = 2;
					}
					// The tax code in N is required and must pass CheckMaSoThue.
					string donVi = sView.Cells[LocationStart - 2, idxCol_N - 1].Text.Trim();
					if (string.IsNullOrEmpty(donVi))
					{
						HTKKFile.SetNodeBackGroundPink(sView, LocationStart - 2, idxCol_N - 1, warehouseAddress, 0);
						lvWarning = 2;
					}
					else
					{
						if (!ValidateBase.CheckMaSoThue(donVi))
						{
							HTKKFile.SetNodeBackGroundPink(sView, LocationStart - 2, idxCol_N - 1, goodsPackage, 0);
							lvWarning = 2;
						}
					}
					string tenDonViPT = sView.Cells[LocationStart - 2, idxCol_U - 1].Text.Trim();
					string MaCS = tenDonViPT + "00";
					// Counts rows of the sheet's first table whose U equals this header's U. More
					// than one match marks P pink with msg10.
					List<int> chuyen = GeneralFunctions.GetRowIndexInSViewByCompare(sView, sInfo.Tables[0],
						idxCol_U, tenDonViPT);
					if (chuyen.Count > 1)
					{
						HTKKFile.SetNodeBackGroundPink(sView, LocationStart - 2, idxCol_P - 1, msg10, 0);
						lvWarning = 2;
					}
					for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
					{
						HTKKFile.RemoveValidate(sView, LocationStart + iRow - 1, idxCol_AB - 1, false);
						HTKKFile.RemoveValidate(sView, LocationStart + iRow - 1, idxCol_AD - 1, false);
						HTKKFile.RemoveValidate(sView, LocationStart + iRow - 1, idxCol_AF - 1, false);
						// A row's code in AA must be unique in its table and must be present in
						// column AC of the main sheet; the duplicate rule is reported first.
						string maHangHoa = sView.Cells[LocationStart + iRow - 1, idxCol_AA - 1].Value != null
							? sView.Cells[LocationStart + iRow - 1, idxCol_AA - 1].Value.ToString().Trim()
							: "";
						//tim ma hang hoa tren to khai
						List<int> lstToKhai = GeneralFunctions.GetRowIndexInSViewByCompare(winFpSpread.Sheets[0],
							ToKhaiInfo.SheetInfos[0].Tables[0], HTKKFile.ColumnLettersToIndex("AC"), maHangHoa);
						List<int> lstRowIdxChiTieu10 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, table, idxCol_AA, maHangHoa);
						if (lstRowIdxChiTieu10.Count > 1)
						{
							// For the single period named here, a duplicated non-empty code is not
							// marked, so the same code may appear on several rows of one table.
							if (!string.IsNullOrEmpty(maHangHoa) && PeriodInfo.Thang == "07" && PeriodInfo.Nam == "2022")
							{

							}
							else
							{
								HTKKFile.SetNodeBackGroundPink(sView, LocationStart + iRow - 1, idxCol_AB - 1, exportNo, 0);
								lvWarning = 2;
							}
						}
						else if (lstToKhai.Count == 0)
						{
							HTKKFile.SetNodeBackGroundPink(sView, LocationStart + iRow - 1, idxCol_AB - 1, msg13, 0);
							lvWarning = 2;
						}
						// An AD value that converts to 0, which includes an empty cell, is an
						// error.
						double valColAD = Convert.ToDouble(sView.Cells[LocationStart + iRow - 1, idxCol_AD - 1].Value);
						if (valColAD == 0)
						{
							HTKKFile.SetNodeBackGroundPink(sView, LocationStart + iRow - 1, idxCol_AD - 1, warehouseAddress, 0);
							lvWarning = 2;
						}
						double valColAF = Convert.ToDouble(sView.Cells[LocationStart + iRow - 1, idxCol_AF - 1].Value);
						// Column AF is summed per code: into the main-unit map when the header AI
						// reads 01, or into the branch map when it reads 02. Rows without a code
						// or without a type are left out. Two main-unit rows with AF 300 and 200
						// for one code give 500.
						if (KiemTraLoaiDonVi == LOAI_MA_CHINH && !string.IsNullOrEmpty(KiemTraLoaiDonVi) && !string.IsNullOrEmpty(maHangHoa))
						{
							string val3 = maHangHoa;
							if (!dicToKhaiCungChung.ContainsKey(val3))
								dicToKhaiCungChung.Add(val3, valColAF);
							else
								dicToKhaiCungChung[val3] = dicToKhaiCungChung[val3] + valColAF;
						}
						if (KiemTraLoaiDonVi == LOAI_MA_CHI_NHANH && !string.IsNullOrEmpty(KiemTraLoaiDonVi) && !string.IsNullOrEmpty(maHangHoa))
						{
							string val3 = maHangHoa;
							if (!dicToKhaiChiNhanh.ContainsKey(val3))
								dicToKhaiChiNhanh.Add(val3, valColAF);
							else
								dicToKhaiChiNhanh[val3] = dicToKhaiChiNhanh[val3] + valColAF;
						}
					}
				}

				//kiem tra ma hang hoa giua don vi chinh va chi nhanh
				foreach (HTKKCMCTableInfo table in lstTableTeuThuot)
				{
					int LocationStart = table.Location.DataLocationTemplateRowStart;
					string KiemTraLoaiDonVi = sView.Cells[LocationStart - 2, idxCol_AI - 1].Value != null
						? sView.Cells[LocationStart - 2, idxCol_AI - 1].Value.ToString().Trim()
						: "";
					for (int iRow = 0; iRow < table.RowsValues.Count; iRow++)
					{
						// A second pass over the same tables runs after both maps are complete. An
						// empty code is an error, duplicates follow the period rule above, and the
						// remaining rows go to the main-unit and branch comparison.
						string maHangHoa = sView.Cells[LocationStart + iRow - 1, idxCol_AA - 1].Value != null
							? sView.Cells[LocationStart + iRow - 1, idxCol_AA - 1].Value.ToString().Trim()
							: "";
						string tenHangHoa = sView.Cells[LocationStart + iRow - 1, idxCol_AB - 1].Value != null
							? sView.Cells[LocationStart + iRow - 1, idxCol_AB - 1].Value.ToString().Trim()
							: "";
						List<int> lstRowIdxChiTieu10 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, table, idxCol_AA, maHangHoa);
						if (string.IsNullOrEmpty(maHangHoa))
						{
							HTKKFile.SetNodeBackGroundPink(sView, LocationStart + iRow - 1, idxCol_AB - 1, warehouseAddress, 0);
							lvWarning = 2;
						}
						else if (lstRowIdxChiTieu10.Count > 1)
						{
							if (!string.IsNullOrEmpty(tenHangHoa) && PeriodInfo.Thang == "07" && PeriodInfo.Nam == "2022")
							{

							}
							else
							{
								HTKKFile.SetNodeBackGroundPink(sView, LocationStart + iRow - 1, idxCol_AB - 1, exportNo, 0);
								lvWarning = 2;
							}
						}
						else if (!string.IsNullOrEmpty(KiemTraLoaiDonVi) && !string.IsNullOrEmpty(maHangHoa))
						{
							// Only branch tables are compared. A code found in one map but not in
							// the other is marked on AB with the message followed by the goods
							// name.
							if (KiemTraLoaiDonVi != LOAI_MA_CHI_NHANH)
								continue;

							string val3 = maHangHoa;
							if (dicToKhaiCungChung.ContainsKey(val3) && !dicToKhaiChiNhanh.ContainsKey(val3))
							{
								HTKKFile.SetNodeBackGroundPink(sView, LocationStart + iRow - 1, idxCol_AB - 1,
									paymentMethod + " " + tenHangHoa, 0);
								lvWarning = 2;
							}
							else if (!dicToKhaiCungChung.ContainsKey(val3) && dicToKhaiChiNhanh.ContainsKey(val3))
							{
								HTKKFile.SetNodeBackGroundPink(sView, LocationStart + iRow - 1, idxCol_AB - 1,
									paymentAccount + " " + tenHangHoa, 0);
								lvWarning = 2;
							}
						}
					}
				}

				//Check chi tiêu 14

				Dictionary<string, double> dicSum = GeneralFunctions.SumValueInTableByKey(sView, sInfo, "01_2_TBVMT_1",
					idxCol_AA, idxCol_AE);
				// Shares in AE per code must sum to 100 after rounding to six decimals. For a code
				// with shares 60 and 30 the sum is 90, so each 01_2_TBVMT_3 row whose E holds that
				// code is marked pink.
				double value = 100;
				foreach (KeyValuePair<string, double> vp in dicSum)
				{
					if (Math.Round(vp.Value, 6) != value)
					{
						foreach (HTKKCMCTableInfo chiTieuPhuLucBang in sInfo.Tables)
						{
							if (chiTieuPhuLucBang.TableName == "01_2_TBVMT_3")
							{
								LocationStart1 = chiTieuPhuLucBang.Location.DataLocationTemplateRowStart;
								for (int row = 0; row < chiTieuPhuLucBang.RowsValues.Count; row++)
								{
									string HhTrong = sView.Cells[LocationStart1 + row - 1, idxCol_E - 1].Text.Trim();

									if (HhTrong == vp.Key)
									{
										HTKKFile.SetNodeBackGroundPink(sView, LocationStart1 + row - 1, idxCol_AE - 1, msg12, 0);
										lvWarning = 2;
									}
								}

							}
						}
					}
				}
				//end check data

				List<string> lstPathStr = new List<string>();
				lstPathStr.Add("ct5_ten");
				lstPathStr.Add("ct4_ten");
				lstPathStr.Add("path_9");
				lstPathStr.Add("ct6_ten");

				List<string> lstPathStrMa = new List<string>();
				lstPathStrMa.Add("ct5_ma");
				lstPathStrMa.Add("ct4_ma");
				lstPathStrMa.Add("path_10");
				lstPathStrMa.Add("ct6_ma");

				foreach (HTKKCMCTableInfo tableSelect in lstTableTeuThuot)
				{

					// Same combobox checks as appendix 1, with path_9 and path_10 in place of
					// path_7 and path_8, and AB checked against AA for the row columns.
					int countSelectedForm = GeneralFunctions.ValidateComboboxTableHeader(sView, tableSelect, lstPathStr, lstPathStrMa, msgInvalid2, msgInvalidData, msgInvalid3);
					if (countSelectedForm > 0)
						lvWarning = 2;
				}

				List<int> functionColumn = new List<int>();
				functionColumn.Add(idxCol_AB);
				List<int> functionIDColumn = new List<int>();
				functionIDColumn.Add(idxCol_AA);
				foreach (HTKKCMCTableInfo tableSelect in lstTableTeuThuot)
				{
					int countSelectedForm = GeneralFunctions.ValidateCombobox(sView, tableSelect, functionColumn, functionIDColumn, msgInvalid2, msgInvalidData, msgInvalid3);
					if (countSelectedForm > 0)
						lvWarning = 2;
				}

				if (lvWarning == 2)
					sView.FpSpread.TabStrip[2].BackColor = Color.Pink;
				else if (lvWarning == 1)
					sView.FpSpread.TabStrip[2].BackColor = Color.Yellow;
				else
					sView.FpSpread.TabStrip[2].BackColor = Color.White;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// Loads the catalogue file for the period and returns a map from each item's first part to
		/// its second part. It also fills dicDMThueBVMT for the CellChange lookups. It returns null
		/// when the file is missing or any step throws. After one successful load, later calls
		/// return the cached map without looking at the period.
		/// </summary>
		public Dictionary<string, string> GetDMThueBVMT(string pathFile, HTKKPeriodInfo PeriodInfo)
		{
			try
			{
				string strFileName = "";
				// Each entry is two month digits followed by four year digits. The loop keeps the
				// latest entry that is not after the last day of the period.
				string fileDMName = "012027#102026#052026#042026#032026#012026#072025#012025#012024#012023#072022#042022#112020#092020#012020#012019#012018#052017#052015#092014#092013#022013#011900";
				string[] strArr = fileDMName.Split('#');
				//Lay duong dan den catalogue phu hop
				DateTime endMonth;
				DateTime minDate = new DateTime(1900, 1, 1);
				int year = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
				int month = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
				// A cache hit returns before the period is examined.
				if (dicDMThueBVMTTmp.Count > 0)
					return dicDMThueBVMTTmp;
				string path = "";
				if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
				{
					// The first day of the next month minus one day gives the last day of the
					// period. An entry for the period's own month, dated the first of that month,
					// therefore still qualifies.
					endMonth = new DateTime(year, month, 1);
					endMonth = endMonth.AddMonths(1);
					endMonth = endMonth.AddDays(-1);
					for (int i = 0; i < strArr.Length; i++)
					{
						// Substring(2) is the entry's year and Substring(0, 2) its month; the
						// entry is dated the first of that month.
						DateTime date = new DateTime(ConvertHelpers.ConvertToInt(strArr[i].Substring(2), 0),
							ConvertHelpers.ConvertToInt(strArr[i].Substring(0, 2), 0), 1);
						// Entries later than the period are skipped. Among the rest the later date
						// wins, and because of >= a tie keeps the entry listed later.
						if (DateTime.Compare(endMonth, date) < 0)
							continue;
						if (DateTime.Compare(date, minDate) >= 0)
						{
							minDate = date;
							strFileName = strArr[i];
						}
					}
				}
				// A file is chosen only for monthly (M) or daily (D) period kinds; for any other
				// kind no entry is selected before the path is built.
				path = pathFile + @"\Catalogue_DM_thue_BVMT_" + strFileName + ".xml";
				Dictionary<string, string[]> mdic = new Dictionary<string, string[]>();
				Dictionary<string, string> tmpDic = new Dictionary<string, string>();
				XmlDocument xmlDoc = new XmlDocument();
				// A null resolver stops the XML loader from fetching external resources such as
				// DTDs.
				xmlDoc.XmlResolver = null;
				if (!File.Exists(path))
					return null;
				xmlDoc.Load(path);
				XmlNodeList listXMLNode = xmlDoc.GetElementsByTagName("Item");
				foreach (XmlNode node1 in listXMLNode)
				{
					string strTemp1 = node1.Attributes["Value"].Value;
					// Each Item's Value attribute is split on ###. Part 0 is the code, and part 1
					// is the text the handlers use as a key. An item with fewer than two parts, or
					// a repeated code or text, throws, and the whole load returns null.
					string[] arrSplitByValue = Regex.Split(strTemp1, "###");
					string key = arrSplitByValue[0];
					string value = arrSplitByValue[1];
					tmpDic.Add(key, value);
					mdic.Add(arrSplitByValue[1], arrSplitByValue);
				}
				// Both fields are replaced only after the whole file has parsed, so a failed load
				// keeps the previous maps.
				dicDMThueBVMT = mdic;
				dicDMThueBVMTTmp = tmpDic;
				return tmpDic;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				return null;
			}
		}

		/// <summary>
		/// Uses the same file choice and cache rule as GetDMThueBVMT but keeps its own cache and
		/// leaves dicDMThueBVMT untouched.
		/// </summary>
		public Dictionary<string, string> GetDMThan(string pathFile, HTKKPeriodInfo PeriodInfo)
		{
			try
			{
				string strFileName = "";
				string fileDMName = "012027#102026#052026#042026#032026#012026#072025#012025#012024#012023#072022#042022#112020#092020#012020#012019#012018#052017#052015#092014#092013#022013#011900";
				string[] strArr = fileDMName.Split('#');
				//Lay duong dan den catalogue phu hop
				DateTime endMonth;
				DateTime minDate = new DateTime(1900, 1, 1);
				int year = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
				int month = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
				if (dicDMThueBVMT4.Count > 0)
					return dicDMThueBVMT4;
				string path = "";
				if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
				{
					endMonth = new DateTime(year, month, 1);
					endMonth = endMonth.AddMonths(1);
					endMonth = endMonth.AddDays(-1);
					for (int i = 0; i < strArr.Length; i++)
					{
						DateTime date = new DateTime(ConvertHelpers.ConvertToInt(strArr[i].Substring(2), 0),
							ConvertHelpers.ConvertToInt(strArr[i].Substring(0, 2), 0), 1);
						if (DateTime.Compare(endMonth, date) < 0)
							continue;
						if (DateTime.Compare(date, minDate) >= 0)
						{
							minDate = date;
							strFileName = strArr[i];
						}
					}
				}
				path = pathFile + @"\Catalogue_DM_thue_BVMT_" + strFileName + ".xml";
				Dictionary<string, string[]> mdic = new Dictionary<string, string[]>();
				Dictionary<string, string> tmpDic = new Dictionary<string, string>();
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				if (!File.Exists(path))
					return null;
				xmlDoc.Load(path);
				XmlNodeList listXMLNode = xmlDoc.GetElementsByTagName("Item");
				foreach (XmlNode node1 in listXMLNode)
				{
					string strTemp1 = node1.Attributes["Value"].Value;
					string[] arrSplitByValue = Regex.Split(strTemp1, "###");
					// Keeps codes whose first four characters are 0102, plus the single code
					// 020118. Substring(0, 4) throws for a code shorter than four characters,
					// which turns the load into null.
					string key = arrSplitByValue[0];
					string value = arrSplitByValue[1];
					//Lay hang thanh pham 4 so
					if (key.Substring(0, 4).Equals("0102") || key.Equals("020118"))
						tmpDic.Add(key, value);
				}
				dicDMThueBVMT4 = tmpDic;
				return tmpDic;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				return null;
			}
		}

		/// <summary>
		/// Uses the same file choice and parsing as GetDMThueBVMT but keeps only codes that start
		/// with 0202.
		/// </summary>
		public Dictionary<string, string> GetDMXangDau(string pathFile, HTKKPeriodInfo PeriodInfo)
		{
			try
			{
				string strFileName = "";
				string fileDMName = "012027#102026#052026#042026#032026#012026#072025#012025#012024#012023#072022#042022#112020#092020#012020#012019#012018#052017#052015#092014#092013#022013#011900";
				string[] strArr = fileDMName.Split('#');
				//Lay duong dan den catalogue phu hop
				DateTime endMonth;
				DateTime minDate = new DateTime(1900, 1, 1);
				int year = ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0);
				int month = ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0);
				if (dicDMXangDau.Count > 0)
					return dicDMXangDau;
				string path = "";
				if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "D")
				{
					endMonth = new DateTime(year, month, 1);
					endMonth = endMonth.AddMonths(1);
					endMonth = endMonth.AddDays(-1);
					for (int i = 0; i < strArr.Length; i++)
					{
						DateTime date = new DateTime(ConvertHelpers.ConvertToInt(strArr[i].Substring(2), 0),
							ConvertHelpers.ConvertToInt(strArr[i].Substring(0, 2), 0), 1);
						if (DateTime.Compare(endMonth, date) < 0)
							continue;
						if (DateTime.Compare(date, minDate) >= 0)
						{
							minDate = date;
							strFileName = strArr[i];
						}
					}
				}
				path = pathFile + @"\Catalogue_DM_thue_BVMT_" + strFileName + ".xml";
				Dictionary<string, string[]> mdic = new Dictionary<string, string[]>();
				Dictionary<string, string> tmpDic = new Dictionary<string, string>();
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				if (!File.Exists(path))
					return null;
				xmlDoc.Load(path);
				XmlNodeList listXMLNode = xmlDoc.GetElementsByTagName("Item");
				foreach (XmlNode node1 in listXMLNode)
				{
					string strTemp1 = node1.Attributes["Value"].Value;
					string[] arrSplitByValue = Regex.Split(strTemp1, "###");
					string key = arrSplitByValue[0];
					string value = arrSplitByValue[1];
					//Lay hang xang dau
					if (key.Substring(0, 4).Equals("0202"))
						tmpDic.Add(key, value);
				}
				// The cache is replaced only after the whole file has parsed.
				dicDMXangDau = tmpDic;
				return tmpDic;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				return null;
			}
		}
		#endregion

		#region Events sau khi import, refresh, clear data, ...
		/// <summary>
		/// Runs after an XML import. It unlocks the rate column for listed goods, recomputes
		/// appendix 2 amounts and all appendix total tables, then, for each appendix present,
		/// re-indexes the sheet, refreshes the child rows of every table, and copies each data row
		/// back into the sheet info.
		/// </summary>
		public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
		{
			try
			{
				SheetView sView = winFpSpread.Sheets[0];
				HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
				HTKKCMCTableInfo table0 = sInfo.Tables[0];
				int LocationStart = table0.Location.DataLocationTemplateRowStart - 1;
				string ma_hh = "";
				//Mở khóa cột mức thuế với các hàng hóa trong danh sách
				int colCheck = HTKKFile.ColumnLettersToIndex("AC");
				// Codes are wrapped in # on both sides before the search, so only whole codes
				// match: 0106 finds #0106#, while 010 does not match inside #010108#.
				string listMaHH_1 = "#010108#0106#020109#020120#020121#020119#020112#020205#010102#020206#";
				for (int row = 0; row < table0.RowsValues.Count; row++)
				{
					ma_hh = sView.Cells[LocationStart + row, colCheck - 1].Text;
					if (listMaHH_1.Contains("#" + ma_hh + "#"))
					{
						sView.Cells[LocationStart + row, idxCol_R].Locked = false;
					}
				}

				// Amounts are computed from dicToKhaiHangHoaCol7 as it was last filled; this
				// method does not rebuild it.
				if (ToKhaiInfo.SheetInfos[2] != null)
					TinhCot11Pl_01_2(winFpSpread, ToKhaiInfo.SheetInfos[2]);
				//Tinh toan lai chi tieu
				TinhTongTheoTinhPl01_1(winFpSpread, ToKhaiInfo);
				// The total helpers return at once when their appendix is missing, so they are
				// called without a check.
				TinhBangTongCongPl01_1(winFpSpread, ToKhaiInfo);
				TinhTongTheoTinhPl01_2(winFpSpread, ToKhaiInfo);
				TinhBangTongCongPl01_2(winFpSpread, ToKhaiInfo);

                //Phụ lục 1
                if (ToKhaiInfo.SheetInfos[1] != null)
                {
                    // The column locals below are named after roles, not letters: idxCol_C is G,
                    // idxCol_H is Q and idxCol_Col_Cong is V.
                    GeneralFunctions.fpSpReindexingSheetTemplate(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1]);
                    GeneralFunctions.fpSpReindexingTableTemplate(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[ToKhaiInfo.SheetInfos[1].Tables.Count - 1]);
					int idxCol_C = HTKKFile.ColumnLettersToIndex("G");
					int idxCol_H = HTKKFile.ColumnLettersToIndex("Q");
					int idxCol_Col_SL = HTKKFile.ColumnLettersToIndex("U");
					int idxCol_Co4_SL = HTKKFile.ColumnLettersToIndex("W");
					int idxCol_Co2_SL = HTKKFile.ColumnLettersToIndex("S");
					int idxCol_Col_M3 = HTKKFile.ColumnLettersToIndex("X");
					int idxCol_Col_Kg = HTKKFile.ColumnLettersToIndex("Z");
					int idxCol_Col_Lit = HTKKFile.ColumnLettersToIndex("AB");
					int idxCol_Col_TN2 = HTKKFile.ColumnLettersToIndex("AA");
					int idxCol_Col_TN3 = HTKKFile.ColumnLettersToIndex("AC");
					int idxCol_AS = HTKKFile.ColumnLettersToIndex("AS");
					int idxCol_AT = HTKKFile.ColumnLettersToIndex("AT");
					int idxCol_AU = HTKKFile.ColumnLettersToIndex("AU");
					int idxCol_AV = HTKKFile.ColumnLettersToIndex("AV");
					int idxCol_AW = HTKKFile.ColumnLettersToIndex("AW");
					int idxCol_AX = HTKKFile.ColumnLettersToIndex("AX");
					int idxCol_AY = HTKKFile.ColumnLettersToIndex("AY");
					int idxCol_AZ = HTKKFile.ColumnLettersToIndex("AZ");
					int idxCol_BA = HTKKFile.ColumnLettersToIndex("BA");
					int idxCol_BB = HTKKFile.ColumnLettersToIndex("BB");
					int idxCol_Col_Cong = HTKKFile.ColumnLettersToIndex("V");
					int idxCol_BE = HTKKFile.ColumnLettersToIndex("BE");
					int idxCol_BF = HTKKFile.ColumnLettersToIndex("BF");
					int idxCol_BG = HTKKFile.ColumnLettersToIndex("BG");
					for (int i = 0; i < ToKhaiInfo.SheetInfos[1].Tables.Count; i++)
					{
						// Child rows are refreshed for every table of the sheet, not only for the
						// edited table as in CellChange_1.
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], i, -1, idxCol_H, idxCol_AS, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], i, -1, idxCol_Co2_SL, idxCol_AT, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], i, -1, idxCol_Col_M3, idxCol_AU, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], i, -1, idxCol_Col_SL, idxCol_AV, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], i, -1, idxCol_Co4_SL, idxCol_AW, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], i, -1, idxCol_Col_Kg, idxCol_AX, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], i, -1, idxCol_Col_Lit, idxCol_AY, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], i, -1, idxCol_Col_TN2, idxCol_AZ, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], i, -1, idxCol_Col_TN3, idxCol_BA, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], i, -1, idxCol_C, idxCol_BB, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], i, -1, idxCol_Col_Cong, idxCol_BF, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], i, -1, idxCol_BE, idxCol_BG, 0);
					}
					//tinh lai header cua table
					foreach (var table in ToKhaiInfo.SheetInfos[1].Tables)
					{
						// Copies each data row, addressed by its 1-based grid row, from the grid
						// into the table's row values so the model matches the recomputed cells.
						int LocationStartTable = table.Location.DataLocationTemplateRowStart;
						for (int i = 0; i < table.RowsValues.Count; i++)
							GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[1], LocationStartTable + i, -1, table.RowsInfo, table);
					}
                }
                //Phụ lục 2
                if (ToKhaiInfo.SheetInfos[2] != null)
                {
                    GeneralFunctions.fpSpReindexingSheetTemplate(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2]);
                    GeneralFunctions.fpSpReindexingTableTemplate(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2].Tables[ToKhaiInfo.SheetInfos[2].Tables.Count - 1]);
                    // Uses _TTinChung from AutoBindData_0 to fill the name and tax code in tables
                    // marked 01.
                    LockUnLockPl01_2(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], _TTinChung, -1);
					int idxCol_C = HTKKFile.ColumnLettersToIndex("G");
					int idxCol_H = HTKKFile.ColumnLettersToIndex("N");
					int idxCol_Col_SL = HTKKFile.ColumnLettersToIndex("R");
					int idxCol_Co4_SL = HTKKFile.ColumnLettersToIndex("T");
					int idxCol_Co2_SL = HTKKFile.ColumnLettersToIndex("P");
					int idxCol_Col_M3 = HTKKFile.ColumnLettersToIndex("U");
					int idxCol_Col_Kg = HTKKFile.ColumnLettersToIndex("W");
					int idxCol_Col_Lit = HTKKFile.ColumnLettersToIndex("Y");
					int idxCol_Col_TN2 = HTKKFile.ColumnLettersToIndex("X");
					int idxCol_Col_TN3 = HTKKFile.ColumnLettersToIndex("Z");
					int idxCol_AL = HTKKFile.ColumnLettersToIndex("AL");
					int idxCol_AM = HTKKFile.ColumnLettersToIndex("AM");
					int idxCol_AN = HTKKFile.ColumnLettersToIndex("AN");
					int idxCol_AO = HTKKFile.ColumnLettersToIndex("AO");
					int idxCol_AP = HTKKFile.ColumnLettersToIndex("AP");
					int idxCol_AQ = HTKKFile.ColumnLettersToIndex("AQ");
					int idxCol_AR = HTKKFile.ColumnLettersToIndex("AR");
					int idxCol_AS = HTKKFile.ColumnLettersToIndex("AS");
					int idxCol_AT = HTKKFile.ColumnLettersToIndex("AT");
					int idxCol_AU = HTKKFile.ColumnLettersToIndex("AU");
					int idxCol_Col_Cong = HTKKFile.ColumnLettersToIndex("S");
					int idxCol_AV = HTKKFile.ColumnLettersToIndex("AV");
					int idxCol_AW = HTKKFile.ColumnLettersToIndex("AW");
					int idxCol_AX = HTKKFile.ColumnLettersToIndex("AX");

					// Same refresh as appendix 1, with appendix 2's own column pairs: idxCol_H is
					// N, idxCol_Co2_SL is P and idxCol_Col_Cong is S.
					for (int i = 0; i < ToKhaiInfo.SheetInfos[2].Tables.Count; i++)
					{
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], i, -1, idxCol_H, idxCol_AL, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], i, -1, idxCol_Co2_SL, idxCol_AM, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], i, -1, idxCol_Col_M3, idxCol_AN, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], i, -1, idxCol_Col_SL, idxCol_AO, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], i, -1, idxCol_Co4_SL, idxCol_AP, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], i, -1, idxCol_Col_Kg, idxCol_AQ, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], i, -1, idxCol_Col_Lit, idxCol_AR, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], i, -1, idxCol_Col_TN2, idxCol_AS, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], i, -1, idxCol_Col_TN3, idxCol_AT, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], i, -1, idxCol_C, idxCol_AU, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], i, -1, idxCol_Col_Cong, idxCol_AW, 0);
						GeneralFunctions.SetLaiDongCon(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2], i, -1, idxCol_AV, idxCol_AX, 0);
					}
					//tinh lai header cua table
					foreach (var table in ToKhaiInfo.SheetInfos[2].Tables)
					{
						int LocationStartTable = table.Location.DataLocationTemplateRowStart;
						for (int i = 0; i < table.RowsValues.Count; i++)
							GeneralFunctions.UpdateFromSViewToSInfo(winFpSpread.Sheets[2], LocationStartTable + i, -1, table.RowsInfo, table);
                    }
                }

			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}
		#endregion

		#region function
		/// <summary>
		/// Sums colSum over the rows whose flag column converts to false; both columns are 1-based.
		/// A null flag converts to false, so its row is summed. Any exception returns 0.
		/// </summary>
		public double TinhTongTheoIsDonViHH(SheetView sView, HTKKCMCTableInfo dataTable, int colIsDonViOrHH, int colSum)
		{
			try
			{
				int startLoc = dataTable.Location.DataLocationTemplateRowStart;
				double tongSo = 0;
				for (int i = 0; i < dataTable.RowsValues.Count; i++)
				{
					bool isDonVi = Convert.ToBoolean(sView.Cells[startLoc + i-1, colIsDonViOrHH-1].Value);
					double isSum = Convert.ToDouble(sView.Cells[startLoc + i-1, colSum-1].Value);
					if (!isDonVi)
					{
						tongSo += isSum;
					}
				}
				return tongSo;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				return 0;
			}
		}
		/// <summary>
		/// Walks the table from 1-based row startRow and maps each parent value to the last 1-based
		/// row where it appeared. It stops at the first empty child cell, or right after the row
		/// whose parent and child equal the given pair. For rows (A,x), (B,y), (A,z) starting at
		/// row 5 with pair (A,z), the result is A→7 and B→6. An exception returns null.
		/// </summary>
		public Dictionary<string, int> DetectChildenRowByValue(SheetView sView, HTKKCMCTableInfo table, int startRow, int colParentCheckTo, int colChildenCheckTo, string valueParentCompareFrom, string valueChildenCompareFrom)
		{
			try
			{
				Dictionary<string, int> result = new Dictionary<string, int>();
				for (int row = 0; row < table.RowsValues.Count; row++)
				{
					string colCheck1Val = sView.Cells[startRow + row-1, colParentCheckTo-1].Text.Trim();
					string colCheck2Val = sView.Cells[startRow + row-1, colChildenCheckTo-1].Text.Trim();
					//check stop
					if (string.IsNullOrEmpty(colCheck2Val))
						return result;
					if (!result.ContainsKey(colCheck1Val))
						result.Add(colCheck1Val, startRow + row);
					else
						result[colCheck1Val] = startRow + row;
					if (colCheck1Val == valueParentCompareFrom && colCheck2Val == valueChildenCompareFrom)
						return result;
				}
				return result;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				return null;
			}
		}
		/// <summary>
		/// Resets the appendix flags on the main sheet from which appendices exist, then re-applies
		/// lock states.
		/// </summary>
		public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
		{
			try
			{
				winFpSpread.Sheets[0].Cells[cellTemPhuLuc1[1], cellTemPhuLuc1[0]].Value = ToKhaiInfo.SheetInfos[1] == null ? 0 : 1;
				winFpSpread.Sheets[0].Cells[cellTemPhuLuc2[1], cellTemPhuLuc2[0]].Value = ToKhaiInfo.SheetInfos[2] == null ? 0 : 1;
				GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}
		/// <summary>
		/// Has an empty body.
		/// </summary>
		public void Refresh_1(FpSpread winFpSpread, int actionType)
		{
			try
			{
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}
		/// <summary>
		/// Recomputes appendix 1 total tables and the group sums of column AL (idxCol_AI holds AL),
		/// then re-indexes. The totals use _ToKhaiInfo from AutoBindData_0. There is no catch, so
		/// an exception reaches the caller; otherwise it returns true.
		/// </summary>
		public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
			SheetView sView = winFpSpread.Sheets[1];
			int idxCol_AI = HTKKFile.ColumnLettersToIndex("AL");

            TinhTongTheoTinhPl01_1(winFpSpread, _ToKhaiInfo);
            TinhBangTongCongPl01_1(winFpSpread, _ToKhaiInfo);
            //Cập nhật tổng bảng 01_1_TBVMT_2
            List<HTKKCMCTableInfo> lstTableChiTiet = new List<HTKKCMCTableInfo>();
			foreach (var chiTieu in sInfo.Tables)
			{
				if (chiTieu.TableName == "01_1_TBVMT_2")
					lstTableChiTiet.Add(chiTieu);
			}
			GeneralFunctions.CalculateSumByGroup(sView, lstTableChiTiet, idxCol_AI, true);

			GeneralFunctions.fpSpReindexingTableTemplate(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1].Tables[ToKhaiInfo.SheetInfos[1].Tables.Count - 1]);
			GeneralFunctions.fpSpReindexingSheetTemplate(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1]);
			return true;
		}
		/// <summary>
		/// Appendix 2 counterpart, summing column AF (idxCol_AG holds AF). It returns true even
		/// after logging an exception.
		/// </summary>
		public bool UpdateFormula_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
			try
			{
				HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
				SheetView sView = winFpSpread.Sheets[2];
				int idxCol_AG = HTKKFile.ColumnLettersToIndex("AF");
				TinhTongTheoTinhPl01_2(winFpSpread, ToKhaiInfo);
				TinhBangTongCongPl01_2(winFpSpread, ToKhaiInfo);
				//Cập nhật tổng bảng 01_2_TBVMT_2
				List<HTKKCMCTableInfo> lstTableChiTiet = new List<HTKKCMCTableInfo>();
				foreach (var chiTieu in sInfo.Tables)
				{
					if (chiTieu.TableName == "01_2_TBVMT_2")
						lstTableChiTiet.Add(chiTieu);
				}
				GeneralFunctions.CalculateSumByGroup(sView, lstTableChiTiet, idxCol_AG, true);


				GeneralFunctions.fpSpReindexingTableTemplate(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2].Tables[ToKhaiInfo.SheetInfos[2].Tables.Count - 1]);
				GeneralFunctions.fpSpReindexingSheetTemplate(winFpSpread.Sheets[2], ToKhaiInfo.SheetInfos[2]);
				return true;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
				return true;
			}
		}
		/// <summary>
		/// Has an empty body.
		/// </summary>
		public void Refresh_2(FpSpread winFpSpread, int actionType)
		{
			try
			{
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}
		#endregion
		#region Lưu trữ toàn bộ hàng hóa ở CT10 và CT11 tờ khai
		/// <summary>
		///luu toan bo du lieu o chi tieu 10, 11 to khai thue BVMT theo ma hang hoa
		/// </summary>
		/// <param name="sView"></param>
		/// <param name="table"></param>
		public void LuuToanBoHangHoaToKhai(SheetView sView, HTKKCMCTableInfo table)
		{
			try
			{
				// Builds per-code totals from the main table, keyed by the trimmed AC code: L goes
				// into dicToKhaiHangHoaCol4 and V into dicToKhaiHangHoaCol7. For two rows with
				// code 020206 and L values 100 and 50, the first map holds 150.
				int idxCol_C = HTKKFile.ColumnLettersToIndex("C");
				int idxCol_AC = HTKKFile.ColumnLettersToIndex("AC");
				int idxCol_L = HTKKFile.ColumnLettersToIndex("L");
				int idxCol_V = HTKKFile.ColumnLettersToIndex("V");

				//clear du lieu
				dicToKhaiHangHoaCol4.Clear();
				// Both maps are cleared first so removed rows leave no stale totals. If a
				// conversion throws partway, the maps hold only the rows read so far.
				dicToKhaiHangHoaCol7.Clear();
				//end clear du lieu

				int LocationStart = table.Location.DataLocationTemplateRowStart;
				for (int row = 0; row < table.RowsValues.Count; row++)
				{
					string ma_hh = sView.Cells[LocationStart + row-1, idxCol_AC-1].Text.Trim();
					double chitieu10_L = Convert.ToDouble(sView.Cells[LocationStart + row-1, idxCol_L-1].Value);
					double chitieu11_V = Convert.ToDouble(sView.Cells[LocationStart + row-1, idxCol_V-1].Value);
					
					if(!dicToKhaiHangHoaCol4.ContainsKey(ma_hh))
					{
						dicToKhaiHangHoaCol4.Add(ma_hh, chitieu10_L);
					}
					else
					{
						dicToKhaiHangHoaCol4[ma_hh] += chitieu10_L;
					}
					if (!dicToKhaiHangHoaCol7.ContainsKey(ma_hh))
					{
						dicToKhaiHangHoaCol7.Add(ma_hh, chitieu11_V);
					}
					else
					{
						dicToKhaiHangHoaCol7[ma_hh] += chitieu11_V;

					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
			}
		}
		#endregion

        #region Tinh chi tieu 11 to khai thue BVMT
        /// <summary>
        /// tinh toan chi tieu 11 tren to khai thue BVMT
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="sInfo"></param>
        public void TinhCot11Pl_01_2(FpSpread winFpSpread, HTKKCMCSheetInfo sInfo)
        {
            // Computes the amount for each row of each 01_2_TBVMT_1 table: AF = round(AE / 100 ×
            // the code's total of main-sheet V, 0 decimals). A share of 25 with a total of
            // 1,000,000 gives 250,000. Codes with no total, or a zero total, get 0. Group totals
            // of AF follow.
            try
            {
                SheetView sView = winFpSpread.Sheets[2];
                if (sView != null)
                {
                    int idxCol_M3 = HTKKFile.ColumnLettersToIndex("AB");
                    int idxCol_ID = HTKKFile.ColumnLettersToIndex("AA");
                    int idxCol_G = HTKKFile.ColumnLettersToIndex("AE");
                    int idxCol_H = HTKKFile.ColumnLettersToIndex("AF");
                    foreach (HTKKCMCTableInfo table in sInfo.Tables)
                    {
                        if (table.TableName != "01_2_TBVMT_1")
                            continue;
                        int LocationStart = table.Location.DataLocationTemplateRowStart;
                        for (int row = 0; row < table.RowsValues.Count; row++)
                        {
                            string id_hh = sView.Cells[LocationStart + row -1, idxCol_ID-1].Text.Trim();
                            double col7_G = Convert.ToDouble(sView.Cells[LocationStart + row-1, idxCol_G-1].Value);
                            // Math.Round(double, int) rounds midpoints to even, so an amount of
                            // 12.5 becomes 12.
                            sView.Cells[LocationStart + row-1, idxCol_H-1].Value = (dicToKhaiHangHoaCol7.ContainsKey(id_hh) && (dicToKhaiHangHoaCol7[id_hh] != 0))
                                    ? Math.Round((col7_G / 100) * dicToKhaiHangHoaCol7[id_hh], 0) : 0;
                        }
                    }
                    List<HTKKCMCTableInfo> lstTableChiTiet = new List<HTKKCMCTableInfo>();
                    foreach (var chiTieu in sInfo.Tables)
                    {
                        if (chiTieu.TableName == "01_2_TBVMT_1")
                            lstTableChiTiet.Add(chiTieu);
                    }
                    // Group totals are recomputed after all rows so they include every new amount.
                    GeneralFunctions.CalculateSumByGroup(sView, lstTableChiTiet, idxCol_H, true);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// tính toán chi tieu 10 tờ khai thuế BVMT
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="sInfo"></param>
        /// <param name="iRow"></param>
        public void TinhCot10Pl_01_2(FpSpread winFpSpread, HTKKCMCSheetInfo sInfo, int iRow)
        {
            // Computes the share for each row: AE = round(AD / the code's total of main-sheet L ×
            // 100, 6 decimals). AD of 300 with a total of 1200 gives 25. A negative iRow
            // recomputes every row of every 01_2_TBVMT_1 table; otherwise only the 1-based row
            // iRow is updated.
            try
            {
                SheetView sView = winFpSpread.Sheets[2];
                if (sView != null)
                {
                    int idxCol_M3 = HTKKFile.ColumnLettersToIndex("AB");
                    int idxCol_ID = HTKKFile.ColumnLettersToIndex("AA");
                    int idxCol_G = HTKKFile.ColumnLettersToIndex("AD");
                    int idxCol_H = HTKKFile.ColumnLettersToIndex("AE");
                    if (iRow < 0)
                    {
                        foreach (HTKKCMCTableInfo table in sInfo.Tables)
                        {
                            if (table.TableName != "01_2_TBVMT_1")
                                continue;
                            int LocationStart = table.Location.DataLocationTemplateRowStart;
                            for (int row = 0; row < table.RowsValues.Count; row++)
                            {
                                string id_hh = sView.Cells[LocationStart + row -1, idxCol_ID-1].Text.Trim();
                                double col7_G = Convert.ToDouble(sView.Cells[LocationStart + row-1, idxCol_G-1].Value);
                                sView.Cells[LocationStart + row-1, idxCol_H-1].Value = (dicToKhaiHangHoaCol4.ContainsKey(id_hh) && (dicToKhaiHangHoaCol4[id_hh] != 0))
                                    ? Math.Round((col7_G / dicToKhaiHangHoaCol4[id_hh]) * 100,6) : 0;
                            }
                        }
                    }
                    else
                    {
                        string id_hh = sView.Cells[iRow - 1, idxCol_ID - 1].Text.Trim();
                        double col7_G = Convert.ToDouble(sView.Cells[iRow - 1, idxCol_G - 1].Value);
                        sView.Cells[iRow - 1, idxCol_H - 1].Value = (dicToKhaiHangHoaCol4.ContainsKey(id_hh) && (dicToKhaiHangHoaCol4[id_hh] != 0))
                                    ? Math.Round((col7_G / dicToKhaiHangHoaCol4[id_hh]) * 100, 6) : 0;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Lock_unlock data, giá trị mặc định khi tạo nghiệp vụ mới
        /// <summary>
        /// Builds 01_1_TBVMT_3 from 01_1_TBVMT_2 through CopyTableToTableGroup_F7_F7, then computes
        /// group totals of AL and re-indexes. The column locals are named after roles: idxCol_C and
        /// C1 are E, while idxCol_E and C2 are G.
        /// </summary>
        public void TinhTongTheoTinhPl01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                if (sView == null || sInfo == null)
                    return;
                //start columns
                int idxCol_S = HTKKFile.ColumnLettersToIndex("S");
                int idxCol_X = HTKKFile.ColumnLettersToIndex("X");
                int idxCol_AE = HTKKFile.ColumnLettersToIndex("AE");
                int idxCol_AD = HTKKFile.ColumnLettersToIndex("AD");
                int idxCol_AL = HTKKFile.ColumnLettersToIndex("AL");
                //end columns
                int idxCol_C = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_E = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_C1 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_C2 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_H = HTKKFile.ColumnLettersToIndex("F");
                //số lượng theo cơ sở
                Dictionary<int, int> dicColumnTextBoxs = new Dictionary<int, int>();
                // Column pairs: X with E as the text-box pair, S with G as the combo total pair,
                // and, for each row, AE with G, AD with E, and AL with itself.
                dicColumnTextBoxs.Add(idxCol_X, idxCol_C);
                Dictionary<int, int> dicComboTongColumnSource = new Dictionary<int, int>();
                dicComboTongColumnSource.Add(idxCol_S, idxCol_E);
                //từng dòng combo
                Dictionary<int, int> dicComboRowColumnSource = new Dictionary<int, int>();
                dicComboRowColumnSource.Add(idxCol_AE, idxCol_E);
                dicComboRowColumnSource.Add(idxCol_AD, idxCol_C);
                dicComboRowColumnSource.Add(idxCol_AL, idxCol_AL);
                GeneralFunctions.CopyTableToTableGroup_F7_F7(sView, sInfo, "01_1_TBVMT_2", "01_1_TBVMT_3",
                   dicColumnTextBoxs, dicComboTongColumnSource, dicComboRowColumnSource, true);
                //Cập nhật tổng
                List<HTKKCMCTableInfo> lstTableChiTiet = new List<HTKKCMCTableInfo>();
                foreach (var chiTieu in sInfo.Tables)
                {
                    if (chiTieu.TableName == "01_1_TBVMT_3")
                        lstTableChiTiet.Add(chiTieu);
                }
                GeneralFunctions.CalculateSumByGroup(sView, lstTableChiTiet, idxCol_AL, true);
                //fix neu loi paste
                GeneralFunctions.fpSpReindexingSheetTemplate(sView, sInfo);
                // Re-indexing runs last, after the totals, on the sheet and on its last table.
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[sInfo.Tables.Count - 1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Builds 01_1_TBVMT_4 from 01_1_TBVMT_2, then writes the column-AL sum of the sheet's last
        /// table into the static cell at PLuc_01_1_TBVMT/TongCong/tong. The last table of the sheet
        /// is taken as the target table.
        /// </summary>
        public void TinhBangTongCongPl01_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                if (sView == null || sInfo == null)
                    return;
                //start columns
                int idxCol_S = HTKKFile.ColumnLettersToIndex("S");
                int idxCol_X = HTKKFile.ColumnLettersToIndex("X");
                int idxCol_AE = HTKKFile.ColumnLettersToIndex("AE");
                int idxCol_AD = HTKKFile.ColumnLettersToIndex("AD");
                // Here idxCol_AL holds AJ and idxCol_AH holds AL.
                int idxCol_AL = HTKKFile.ColumnLettersToIndex("AJ");
                int idxCol_AH = HTKKFile.ColumnLettersToIndex("AL");
                //end columns
                int idxCol_C = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_E = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_C1 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_C2 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_H = HTKKFile.ColumnLettersToIndex("F");
                //số lượng theo cơ sở
                Dictionary<int, int> dicColumnTextBoxs = new Dictionary<int, int>();
                dicColumnTextBoxs.Add(idxCol_AD, idxCol_C);
                //từng dòng combo
                Dictionary<int, int> dicComboRowColumnSource = new Dictionary<int, int>();
                dicComboRowColumnSource.Add(idxCol_AE, idxCol_C2);
                dicComboRowColumnSource.Add(idxCol_AD, idxCol_C1);
                dicComboRowColumnSource.Add(idxCol_AL,idxCol_AL);
                dicComboRowColumnSource.Add(idxCol_AH, idxCol_AH);
                GeneralFunctions.CopyTableToTableGroup_F7_F5(sView, sInfo, "01_1_TBVMT_2", "01_1_TBVMT_4",
                   dicColumnTextBoxs,  dicComboRowColumnSource, true);
                //Cập nhật tổng
                HTKKCMCTableInfo table = sInfo.Tables[sInfo.Tables.Count - 1];
                double tong = GeneralFunctions.CalculateColSumTable(sView, table, idxCol_AH);
                string pathTong = "PLuc_01_1_TBVMT/TongCong/tong";
                // If no static cell has that path, Find returns null and the next line throws; the
                // catch logs it and the total cell is left unchanged.
                HTKKCMCCellInfo cellTong = sInfo.StaticCells.Find(cell => cell.Path.Equals(pathTong));
                sView.Cells[cellTong.CellTemplate.RowIndex-1, cellTong.CellTemplate.ColIndex-1].Value = tong;
                //fix neu loi paste
                GeneralFunctions.fpSpReindexingSheetTemplate(sView, sInfo);
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[sInfo.Tables.Count - 1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Builds 01_2_TBVMT_2 from 01_2_TBVMT_1 with the same helper as appendix 1. No group
        /// totals are computed here; CellChange_2 and UpdateFormula_2 sum AF afterwards.
        /// </summary>
        public void TinhTongTheoTinhPl01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
                if (sView == null || sInfo == null)
                    return;
                //start columns
                int idxCol_P = HTKKFile.ColumnLettersToIndex("P");
                int idxCol_U = HTKKFile.ColumnLettersToIndex("U");
                int idxCol_AB = HTKKFile.ColumnLettersToIndex("AB");
                int idxCol_AA = HTKKFile.ColumnLettersToIndex("AA");
                int idxCol_AF = HTKKFile.ColumnLettersToIndex("AF");
                //end columns
                int idxCol_C = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_E = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_C1 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_C2 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_H = HTKKFile.ColumnLettersToIndex("F");
                //số lượng theo cơ sở
                Dictionary<int, int> dicColumnTextBoxs = new Dictionary<int, int>();
                dicColumnTextBoxs.Add(idxCol_U, idxCol_C);
                Dictionary<int, int> dicComboTongColumnSource = new Dictionary<int, int>();
                dicComboTongColumnSource.Add(idxCol_P, idxCol_E);
                //từng dòng combo
                Dictionary<int, int> dicComboRowColumnSource = new Dictionary<int, int>();
                dicComboRowColumnSource.Add(idxCol_AB, idxCol_E);
                dicComboRowColumnSource.Add(idxCol_AA, idxCol_C);
                dicComboRowColumnSource.Add(idxCol_AF, idxCol_AF);
                GeneralFunctions.CopyTableToTableGroup_F7_F7(sView, sInfo, "01_2_TBVMT_1", "01_2_TBVMT_2",
                   dicColumnTextBoxs, dicComboTongColumnSource, dicComboRowColumnSource, true);


                //fix neu loi paste
                GeneralFunctions.fpSpReindexingSheetTemplate(sView, sInfo);
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[sInfo.Tables.Count - 1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Builds 01_2_TBVMT_3 from 01_2_TBVMT_1, copying AB, AA, AC, AD, AE and AF per row. It
        /// then writes the AF sum of the sheet's last table into PLuc_01_2_TBVMT/TongCong/tong.
        /// </summary>
        public void TinhBangTongCongPl01_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];
                if (sView == null || sInfo == null)
                    return;
                //start columns
                int idxCol_P = HTKKFile.ColumnLettersToIndex("P");
                int idxCol_U = HTKKFile.ColumnLettersToIndex("U");
                int idxCol_AB = HTKKFile.ColumnLettersToIndex("AB");
                int idxCol_AA = HTKKFile.ColumnLettersToIndex("AA");
                int idxCol_AC = HTKKFile.ColumnLettersToIndex("AC");
                int idxCol_AD = HTKKFile.ColumnLettersToIndex("AD");
                int idxCol_AE = HTKKFile.ColumnLettersToIndex("AE");
                int idxCol_AF = HTKKFile.ColumnLettersToIndex("AF");
                //end columns
                int idxCol_C = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_E = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_C1 = HTKKFile.ColumnLettersToIndex("E");
                int idxCol_C2 = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_H = HTKKFile.ColumnLettersToIndex("F");

                //số lượng theo cơ sở
                Dictionary<int, int> dicColumnTextBoxs = new Dictionary<int, int>();
                dicColumnTextBoxs.Add(idxCol_AA, idxCol_C);
                //từng dòng combo
                Dictionary<int, int> dicComboRowColumnSource = new Dictionary<int, int>();
                dicComboRowColumnSource.Add(idxCol_AB, idxCol_E);
                dicComboRowColumnSource.Add(idxCol_AA, idxCol_C);
                dicComboRowColumnSource.Add(idxCol_AC, idxCol_AC);
                dicComboRowColumnSource.Add(idxCol_AD, idxCol_AD);
                dicComboRowColumnSource.Add(idxCol_AE, idxCol_AE);
                dicComboRowColumnSource.Add(idxCol_AF, idxCol_AF);
                GeneralFunctions.CopyTableToTableGroup_F7_F5(sView, sInfo, "01_2_TBVMT_1", "01_2_TBVMT_3",
                   dicColumnTextBoxs, dicComboRowColumnSource, true);
                //Cập nhật tổng
                HTKKCMCTableInfo table = sInfo.Tables[sInfo.Tables.Count - 1];
                double tong = GeneralFunctions.CalculateColSumTable(sView, table, idxCol_AF);
                string pathTong = "PLuc_01_2_TBVMT/TongCong/tong";
                HTKKCMCCellInfo cellTong = sInfo.StaticCells.Find(cell => cell.Path.Equals(pathTong));
                sView.Cells[cellTong.CellTemplate.RowIndex -1, cellTong.CellTemplate.ColIndex -1].Value = tong;
                //fix neu loi paste
                GeneralFunctions.fpSpReindexingSheetTemplate(sView, sInfo);
                GeneralFunctions.fpSpReindexingTableTemplate(sView, sInfo.Tables[sInfo.Tables.Count - 1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// For each 01_2_TBVMT_1 table, the header's AI cell controls the unit fields G and N. A
        /// value of 01 fills them from the taxpayer info and locks them; any other value unlocks
        /// them. A non-negative iRow then clears G and N on that row when its own AI is not 01.
        /// </summary>
        public void LockUnLockPl01_2(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKCMCTTinChungInfo TTinChung, int iRow)
        {
            try
            {
                int idxCol_D = HTKKFile.ColumnLettersToIndex("D");
                int idxCol_AI = HTKKFile.ColumnLettersToIndex("AI");
                int idxCol_G = HTKKFile.ColumnLettersToIndex("G");
                int idxCol_N = HTKKFile.ColumnLettersToIndex("N");
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    if (table.TableName != "01_2_TBVMT_1")
                        continue;
                    int LocationStart = table.Location.DataLocationTemplateRowStart;
                    string optVal = sView.Cells[LocationStart - 2, idxCol_AI - 1].Text.Trim();
                    if (optVal == "01")
                    {
                        sView.Cells[LocationStart - 2, idxCol_G - 1].Value = TTinChung.tenNNT;
                        sView.Cells[LocationStart - 2, idxCol_N - 1].Value = TTinChung.mst;
                        // LockUnLockCol takes the 1-based row, so LocationStart - 1 addresses the
                        // same header row that Cells reads at LocationStart - 2.
                        GeneralFunctions.LockUnLockCol(sView, LocationStart - 1, idxCol_G, true, false);
                        GeneralFunctions.LockUnLockCol(sView, LocationStart - 1, idxCol_N, true, false);
                    }
                    else
                    {
                        GeneralFunctions.LockUnLockCol(sView, LocationStart - 1, idxCol_G, false, false);
                        GeneralFunctions.LockUnLockCol(sView, LocationStart - 1, idxCol_N, false, false);
                    }
                }
                // Binding and import pass -1, so values are cleared only when CellChange_2 passes
                // the edited row after a change in column D.
                if (iRow >= 0)
                {
                    string optVal = sView.Cells[iRow - 1, idxCol_AI - 1].Text.Trim();
                    if (optVal != "01")
                    {
                        sView.Cells[iRow - 1, idxCol_G - 1].Value = "";
                        sView.Cells[iRow - 1, idxCol_N - 1].Value = "";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Export XML
        /// <summary>
        /// Only for the months and year in the condition are the code values at the ct2_ma path of
        /// the export document passed to ReplaceMaHH; other periods export unchanged. Failures are
        /// logged and then rethrown so the caller sees them.
        /// </summary>
        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
				if ((PeriodInfo.Thang == "03" || PeriodInfo.Thang == "04" || PeriodInfo.Thang == "05" || PeriodInfo.Thang == "06") && PeriodInfo.Nam == "2026" )
				{
					string nodePath = @"HSoKhaiThue/CTieuTKhaiChinh/ChiTietThueBVMT/ThueBVMT/ct2_ma";

					GeneralFunctions.ReplaceMaHH(xmlNode, nodePath);
				}
     		}
			catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
	}
}
