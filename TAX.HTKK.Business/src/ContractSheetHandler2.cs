/*
 * Fills, locks and refreshes a multi-sheet FarPoint Spread form, with one handler per sheet index:
 * AutoBindData_N and Refresh_N act on sheet N or on flags for sheet N kept on sheet 0.
 * AutoBindData_0 stores the period, header, declaration and common-info objects in the shared
 * fields _PeriodInfo, _HeaderInfo, _ToKhaiInfo and _TTinChung. AutoBindData_3, AutoBindData_4 and
 * Refresh_1 to Refresh_4 read _ToKhaiInfo or _PeriodInfo rather than their own arguments, so
 * AutoBindData_0 has to run before them. Sheets 1 and 2 hold rows grouped by the value in column
 * B, and their lock rules come from column lists passed to shared helpers. Each handler catches
 * every exception, logs it under its own method name and returns, so a failing step skips only the
 * rest of that handler.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using System.Xml.XPath;
using System.Collections.Concurrent;
using System.Globalization;

namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler2
    {
        /// <summary>
        /// Sets up sheet 0. The order matters: it caches the arguments, pre-fills empty header
        /// cells from PeriodInfo, snapshots the checkbox and indicator cells, then forces the
        /// checkboxes for Q and M periods. After that it runs the payment-type check and the lock
        /// helper, and last it writes the appendix presence flags.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, TAX.HTKK.Utilities.Entity.HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // These fields are the only route by which the Refresh handlers and AutoBindData_3
                // and AutoBindData_4 reach the declaration and period, so they must be set before
                // anything below can throw.
                _PeriodInfo = PeriodInfo;
                _HeaderInfo = HeaderInfo;
                _ToKhaiInfo = ToKhaiInfo;
                _TTinChung = TTinChung;
                SheetView sheet = winFpSpread.Sheets[0];
                // ColumnLettersToIndex gives an index that needs a -1 before use in Cells, as the
                // accesses below show. For example, col_AA - 1 with row 37 - 1 addresses the cell
                // the form calls AA37.
                int col_L = HTKKFile.ColumnLettersToIndex("L");
                int col_AA = HTKKFile.ColumnLettersToIndex("AA");
                int col_AM = HTKKFile.ColumnLettersToIndex("AM");
                int col_AC = HTKKFile.ColumnLettersToIndex("AC");
                int col_AD = HTKKFile.ColumnLettersToIndex("AD");

                // ArrayCellId returns the column at [0] and the row at [1]. That is why every
                // access below is written Cells[x[1], x[0]].
                int[] cell_F_42 = GeneralFunctions.ArrayCellId("F_42");
                int[] cell_F_44 = GeneralFunctions.ArrayCellId("F_44");
                int[] cell_H_54 = GeneralFunctions.ArrayCellId("H_54");
                int[] cell_E_64 = GeneralFunctions.ArrayCellId("E_64");
                int[] cell_J_64 = GeneralFunctions.ArrayCellId("J_64");
                int[] cell_Q_64 = GeneralFunctions.ArrayCellId("Q_64");
                int[] cell_161 = GeneralFunctions.ArrayCellId("I_186");
                int[] cell_9 = GeneralFunctions.ArrayCellId("H_194");
                int[] cell_10 = GeneralFunctions.ArrayCellId("S_194");
                string ct35Path = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/maHDong";
                int[] cell_12 = GeneralFunctions.ArrayCellId("F_40");

                // The header row number is one-based, matching the cell names. Each use subtracts
                // 1 to get the zero-based Spread row.
                int rDau_7_1 = 37;

                // The ToChucKhaiThay value from PeriodInfo is written only into an empty AA cell.
                // A value already on the sheet, whether typed or loaded, is kept, and an empty
                // ToChucKhaiThay leaves the cell as it is.
                if (string.IsNullOrEmpty(sheet.Cells[rDau_7_1 - 1, col_AA - 1].Text))
                {
                    if (!string.IsNullOrEmpty(PeriodInfo.ToChucKhaiThay))
                    {
                        sheet.Cells[rDau_7_1 - 1, col_AA - 1].Text = PeriodInfo.ToChucKhaiThay;
                    }
                }

                // AC and AD are filled together, and only when AC is blank after trimming and
                // maCQTQuanLy is non-empty. In that case AC receives tenCQTQuanLy and AD receives
                // maCQTQuanLy, so the pair stays consistent even if AD already held something.
                if (string.IsNullOrEmpty(sheet.Cells[rDau_7_1 - 1, col_AC - 1].Text.Trim()) && !string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy))
                {
                    sheet.Cells[rDau_7_1 - 1, col_AC - 1].Text = PeriodInfo.tenCQTQuanLy;
                    sheet.Cells[rDau_7_1 - 1, col_AD - 1].Text = PeriodInfo.maCQTQuanLy;
                }
                // Both checkbox states and both indicator texts are read before the Q/M step below
                // overwrites the checkboxes. That step also sets checkDanSu to the forced false, so
                // the lock decision further down follows the option now on the sheet.
                bool checkDanSu = Convert.ToBoolean(sheet.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                bool checkDanThue = Convert.ToBoolean(sheet.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);
                string textChitieu_1 = sheet.Cells[cell_F_42[1], cell_F_42[0]].Text;
                string textChitieu_2 = sheet.Cells[cell_161[1], cell_161[0]].Text;

                // F_40 can be edited only for D_D periods. Every other KieuKy value, including
                // null or empty, locks it again, so the lock is reapplied each time this handler
                // runs.
                if (_PeriodInfo.KieuKy == "D_D")
                {
                    sheet.Cells[cell_12[1], cell_12[0]].Locked = false;
                }
                else sheet.Cells[cell_12[1], cell_12[0]].Locked = true;

                // For Q and M periods the option pair is forced to the second box ticked and the
                // first cleared, and both boxes are locked. For any other KieuKy the boxes keep
                // what the sheet held and stay as editable as before.
                if (_PeriodInfo.KieuKy == "Q" || _PeriodInfo.KieuKy == "M")
                {
                    sheet.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value = false;
                    sheet.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value = true;
                    sheet.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Locked = true;
                    sheet.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Locked = true;
                    checkDanSu = false;
                }
                // This runs after the forced checkbox values are written, so it sees the state now
                // on the sheet. Refresh_1 and Refresh_2 call it again later using the cached
                // fields.
                CheckChonLoaiNopThue(winFpSpread, ToKhaiInfo, _PeriodInfo);
                // The emptiness of F_42 decides the lock state when the civil-law box is ticked.
                // Otherwise the emptiness of I_186 decides it.
                if (checkDanSu)
                    LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, _PeriodInfo, string.IsNullOrEmpty(textChitieu_1));
                else LockUnlockTheoLoaiNopThue(winFpSpread, ToKhaiInfo, TTinChung, _PeriodInfo, string.IsNullOrEmpty(textChitieu_2));

                // Appendix presence flags are 1 when the form has a sheet at that index and 0 when
                // it is null. The same assignment is repeated in AutoBindData_3,
                // AutoBindData_4 and the Refresh handlers, so the flags follow appendices
                // being added or removed.
                sheet.Cells[cellCoPhuLuc_01_3[1], cellCoPhuLuc_01_3[0]].Value = _ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;
                sheet.Cells[cellCoPhuLuc_01_4[1], cellCoPhuLuc_01_4[0]].Value = _ToKhaiInfo.SheetInfos[4] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                // Only the method name and the exception reach the log. The cells already written
                // before the failure keep their new values.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets up appendix sheet 1. It finds the rows that share a column B value, passes those
        /// groups with this sheet's column lists to the lock helper, and then runs the adjacency
        /// check against a value read from the last sheet.
        /// </summary>
        public void AutoBindData_1(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, TAX.HTKK.Utilities.Entity.HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // The spread sheet index and the SheetInfos index must match (1 here, 2 in
                // AutoBindData_2). When the form has no data for this appendix, nothing is locked
                // or checked.
                SheetView sheet = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                if (sheetInfo == null)
                    return;
                // These indexes are passed on without the -1 used for direct Cells access in
                // AutoBindData_0. Any adjustment is therefore left to the helpers that receive
                // them.
                int col_B = HTKKFile.ColumnLettersToIndex("B");
                int col_D = HTKKFile.ColumnLettersToIndex("D");
                int col_E = HTKKFile.ColumnLettersToIndex("E");
                int col_F = HTKKFile.ColumnLettersToIndex("F");
                int col_G = HTKKFile.ColumnLettersToIndex("G");

                int col_J = HTKKFile.ColumnLettersToIndex("J");
                int col_K = HTKKFile.ColumnLettersToIndex("K");
                int col_L = HTKKFile.ColumnLettersToIndex("L");
                int col_M = HTKKFile.ColumnLettersToIndex("M");
                int col_N = HTKKFile.ColumnLettersToIndex("N");
                int col_O = HTKKFile.ColumnLettersToIndex("O");
                int col_P = HTKKFile.ColumnLettersToIndex("P");
                int col_S = HTKKFile.ColumnLettersToIndex("S");
                int col_T = HTKKFile.ColumnLettersToIndex("T");
                int col_U = HTKKFile.ColumnLettersToIndex("U");
                int col_V = HTKKFile.ColumnLettersToIndex("V");
                int col_W = HTKKFile.ColumnLettersToIndex("W");
                int col_AA = HTKKFile.ColumnLettersToIndex("AA");
                int col_AB = HTKKFile.ColumnLettersToIndex("AB");
                int col_AC = HTKKFile.ColumnLettersToIndex("AC");
                int col_AD = HTKKFile.ColumnLettersToIndex("AD");
                int col_AE = HTKKFile.ColumnLettersToIndex("AE");
                int col_AI = HTKKFile.ColumnLettersToIndex("AI");
                int col_AJ = HTKKFile.ColumnLettersToIndex("AJ");
                int col_AK = HTKKFile.ColumnLettersToIndex("AK");
                int col_AL = HTKKFile.ColumnLettersToIndex("AL");
                int col_AM = HTKKFile.ColumnLettersToIndex("AM");
                int col_AQ = HTKKFile.ColumnLettersToIndex("AQ");
                int col_AR = HTKKFile.ColumnLettersToIndex("AR");
                int col_AS = HTKKFile.ColumnLettersToIndex("AS");
                int col_AU = HTKKFile.ColumnLettersToIndex("AU");
                int col_AT = HTKKFile.ColumnLettersToIndex("AT");
                int col_AV = HTKKFile.ColumnLettersToIndex("AV");

                int col_AF = HTKKFile.ColumnLettersToIndex("AF");
                int col_AH = HTKKFile.ColumnLettersToIndex("AH");
                int col_AG = HTKKFile.ColumnLettersToIndex("AG");

                int col_BB = HTKKFile.ColumnLettersToIndex("BB");

                for (int r = 0; r < sheetInfo.Tables.Count; r++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[r];
                    HTKKCMCDataLocation tableInfo_Location = tableInfo.Location;
                    int iTableBodyRowStart = tableInfo_Location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> RowsValues = tableInfo.RowsValues;
                }

                // colRows holds the general data columns handed to the lock helper. AI also
                // appears in colRows_DienBu, so it takes part in both lists.
                List<int> colRows = new List<int>();
                colRows.Add(col_G);
                colRows.Add(col_J);
                colRows.Add(col_K);
                colRows.Add(col_L);
                colRows.Add(col_M);
                colRows.Add(col_N);
                colRows.Add(col_O);
                colRows.Add(col_S);
                colRows.Add(col_T);
                colRows.Add(col_V);
                colRows.Add(col_AI);

                // Each of the lists that follow groups the columns for one role the lock helper
                // tells apart. Moving a column on the sheet means updating both its variable and
                // the list it belongs to.
                List<int> colRows_SoHD = new List<int>();
                colRows_SoHD.Add(col_W);
                colRows_SoHD.Add(col_AU);
                colRows_SoHD.Add(col_AV);

                List<int> colRows_To = new List<int>();
                colRows_To.Add(col_AJ);

                List<int> colRows_DienBu = new List<int>();
                colRows_DienBu.Add(col_AI);
                colRows_DienBu.Add(col_AM);
                colRows_DienBu.Add(col_AQ);

                List<int> colRows_NgayHD = new List<int>();
                colRows_NgayHD.Add(col_AA);

                List<int> colRows_BAGIAODichVu = new List<int>();
                colRows_BAGIAODichVu.Add(col_AD);

                List<int> colRows_BBTLHD = new List<int>();
                colRows_BBTLHD.Add(col_AB);
                colRows_BBTLHD.Add(col_AC);
                colRows_BBTLHD.Add(col_AE);

                List<int> colRows_MST = new List<int>();
                colRows_MST.Add(col_F);

                List<int> colRows_NgayBAGIAODV = new List<int>(); colRows_NgayBAGIAODV.Add(col_AJ);

                // The groups are keyed by the column B value and hold row numbers. They are built
                // once here and reused by the lock call, so a row added after this point is not in
                // the map until the handler runs again.
                Dictionary<string, List<int>> lstRows = LayCacHangCungHopDong(sheet, sheetInfo, col_B);

                // The argument order is positional and long. The single columns AB and AC, and
                // then AL and AM, must stay in the same slots that AutoBindData_2 uses for its own
                // columns.
                LockUnLockDongHopDongHoacKy(sheet, sheetInfo, col_B, col_E, col_D, col_AF, colRows, colRows_SoHD, colRows_NgayHD, colRows_BBTLHD, colRows_To, colRows_MST, colRows_DienBu, col_AB, col_AC, colRows_NgayBAGIAODV, col_AL, col_AM, colRows_BAGIAODichVu, lstRows);

                // The last sheet is found through Sheets.Count - 1 instead of a fixed index. Row
                // index 51 is zero-based and the column is E - 1, and the text is trimmed before
                // it is compared.
                string cellValueHD = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                // Runs after the lock step, with the same column B key and columns E and F. The
                // final true argument is fixed in both appendix handlers.
                Check2HopDongKhongDuocLienTiep(sheet, sheetInfo, col_B, col_E, col_F, cellValueHD, true);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets up appendix sheet 2 in the same way as sheet 1, but with the column layout of this
        /// sheet.
        /// </summary>
        public void AutoBindData_2(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, TAX.HTKK.Utilities.Entity.HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                if (sheetInfo == null)
                    return;
                int col_B = HTKKFile.ColumnLettersToIndex("B");
                int col_D = HTKKFile.ColumnLettersToIndex("D");
                int col_E = HTKKFile.ColumnLettersToIndex("E");
                int col_F = HTKKFile.ColumnLettersToIndex("F");
                int col_G = HTKKFile.ColumnLettersToIndex("G");
                int col_J = HTKKFile.ColumnLettersToIndex("J");
                int col_L = HTKKFile.ColumnLettersToIndex("L");
                int col_O = HTKKFile.ColumnLettersToIndex("O");
                int col_P = HTKKFile.ColumnLettersToIndex("P");
                int col_Q = HTKKFile.ColumnLettersToIndex("Q");
                int col_R = HTKKFile.ColumnLettersToIndex("R");
                int col_S = HTKKFile.ColumnLettersToIndex("S");
                int col_U = HTKKFile.ColumnLettersToIndex("U");
                int col_T = HTKKFile.ColumnLettersToIndex("T");
                int col_V = HTKKFile.ColumnLettersToIndex("V");
                int col_W = HTKKFile.ColumnLettersToIndex("W");
                int col_Y = HTKKFile.ColumnLettersToIndex("Y");
                int col_X = HTKKFile.ColumnLettersToIndex("X");
                int col_Z = HTKKFile.ColumnLettersToIndex("Z");
                int col_AA = HTKKFile.ColumnLettersToIndex("AA");
                int col_AB = HTKKFile.ColumnLettersToIndex("AB");
                int col_AC = HTKKFile.ColumnLettersToIndex("AC");
                int col_AD = HTKKFile.ColumnLettersToIndex("AD");
                int col_AE = HTKKFile.ColumnLettersToIndex("AE");
                int col_AL = HTKKFile.ColumnLettersToIndex("AL");
                int col_AM = HTKKFile.ColumnLettersToIndex("AM");
                int col_AN = HTKKFile.ColumnLettersToIndex("AN");
                int col_AO = HTKKFile.ColumnLettersToIndex("AO");
                int col_AP = HTKKFile.ColumnLettersToIndex("AP");
                int col_AQ = HTKKFile.ColumnLettersToIndex("AQ");
                int col_AR = HTKKFile.ColumnLettersToIndex("AR");
                int col_AS = HTKKFile.ColumnLettersToIndex("AS");
                int col_AU = HTKKFile.ColumnLettersToIndex("AU");
                int col_AT = HTKKFile.ColumnLettersToIndex("AT");
                int col_AV = HTKKFile.ColumnLettersToIndex("AV");

                // The variables col_AF, col_AH and col_AG are bound here to columns AI, AK and AJ.
                // So on this sheet the col_AF argument of the lock call is column AI, not AF.
                int col_AF = HTKKFile.ColumnLettersToIndex("AI");
                int col_AH = HTKKFile.ColumnLettersToIndex("AK");
                int col_AG = HTKKFile.ColumnLettersToIndex("AJ");

                for (int r = 0; r < sheetInfo.Tables.Count; r++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[r];
                    HTKKCMCDataLocation tableInfo_Location = tableInfo.Location;
                    int iTableBodyRowStart = tableInfo_Location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> RowsValues = tableInfo.RowsValues;
                }

                // Compared with sheet 1, this sheet's general columns run further right and
                // include more entries, for example O through S and Y. AL plays the role that AI
                // has on sheet 1 and is shared with colRows_DienBu.
                List<int> colRows = new List<int>();
                colRows.Add(col_G);
                colRows.Add(col_J);
                colRows.Add(col_L);
                colRows.Add(col_O);
                colRows.Add(col_P);
                colRows.Add(col_Q);
                colRows.Add(col_R);
                colRows.Add(col_S);
                colRows.Add(col_U);
                colRows.Add(col_V);
                colRows.Add(col_W);
                colRows.Add(col_Y);
                colRows.Add(col_AL);

                List<int> colRows_SoHD = new List<int>();
                colRows_SoHD.Add(col_Z);
                colRows_SoHD.Add(col_AU);
                colRows_SoHD.Add(col_AV);

                List<int> colRows_To = new List<int>();
                colRows_To.Add(col_AM);

                List<int> colRows_DienBu = new List<int>();
                colRows_DienBu.Add(col_AL);
                colRows_DienBu.Add(col_AP);
                colRows_DienBu.Add(col_AQ);

                List<int> colRows_NgayHD = new List<int>();
                colRows_NgayHD.Add(col_AA);

                List<int> colRows_MST = new List<int>();
                colRows_MST.Add(col_F);

                List<int> colRows_BAGIAODichVu = new List<int>();
                colRows_BAGIAODichVu.Add(col_AD);

                List<int> colRows_BBTLHD = new List<int>();
                colRows_BBTLHD.Add(col_AB);
                colRows_BBTLHD.Add(col_AC);
                colRows_BBTLHD.Add(col_AE);

                List<int> colRows_NgayBAGIAODV = new List<int>();
                colRows_NgayBAGIAODV.Add(col_AM);

                // As on sheet 1, the row groups come from column B and must be rebuilt on each run
                // for the lock call to see the current rows.
                Dictionary<string, List<int>> lstRows = LayCacHangCungHopDong(sheet, sheetInfo, col_B);

                // The call matches AutoBindData_1, but the lists and the two single columns (AO,
                // AP here, AL, AM there) carry this sheet's column positions.
                LockUnLockDongHopDongHoacKy(sheet, sheetInfo, col_B, col_E, col_D, col_AF, colRows, colRows_SoHD, colRows_NgayHD, colRows_BBTLHD, colRows_To, colRows_MST, colRows_DienBu, col_AB, col_AC, colRows_NgayBAGIAODV, col_AO, col_AP, colRows_BAGIAODichVu, lstRows);

                // Reads the same last-sheet cell as AutoBindData_1, so both appendix sheets are
                // checked against one shared value.
                string cellValueHD = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[51, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                Check2HopDongKhongDuocLienTiep(sheet, sheetInfo, col_B, col_E, col_F, cellValueHD, true);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Refreshes the sheet 3 presence flag on sheet 0. It reads the cached _ToKhaiInfo and
        /// ignores its own ToKhaiInfo argument.
        /// </summary>
        public void AutoBindData_3(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, TAX.HTKK.Utilities.Entity.HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                sheet.Cells[cellCoPhuLuc_01_3[1], cellCoPhuLuc_01_3[0]].Value = _ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Updates the sheet 4 presence flag, then picks the title text for sheet 4 from KieuKy and
        /// the period fields and writes it to cell B_2 of sheet 4. tieuDePhuLuc starts empty, so
        /// any period that matches no rule clears the title.
        /// </summary>
        public void AutoBindData_4(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, TAX.HTKK.Utilities.Entity.HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                sheet.Cells[cellCoPhuLuc_01_4[1], cellCoPhuLuc_01_4[0]].Value = _ToKhaiInfo.SheetInfos[4] == null ? 0 : 1;
                int[] cell_1_2 = GeneralFunctions.ArrayCellId("B_2");
                String tieuDePhuLuc = "";

                if (PeriodInfo.KieuKy == "D_D")
                {
                    // These window bounds include both ends because every test below uses <= 0 or
                    // >= 0. The only exception is the strict < 0 in the combined-title test.
                    // thang_12_2023 is not used by any test.
                    DateTime thang_7_2023 = new DateTime(2023, 7, 1);
                    DateTime thang_12_2023 = new DateTime(2023, 12, 31);
                    DateTime thang_6_2024 = new DateTime(2024, 6, 30);
                    DateTime thang_1_2024 = new DateTime(2024, 1, 1);
                    // The Now defaults apply only when a date string is missing or 8 characters or
                    // shorter. The outer test still requires both strings to be longer than 8, so
                    // a defaulted date never produces a title.
                    DateTime tuNgay = DateTime.Now;
                    DateTime denNgay = DateTime.Now;
                    if (!string.IsNullOrEmpty(PeriodInfo.TuNgay) && PeriodInfo.TuNgay.Length > 8)
                    {
                        // ParseExact needs exactly the dd/MM/yyyy form in the invariant culture.
                        // Any other text longer than 8 characters throws, the catch logs it, and
                        // the title cell keeps its old text.
                        tuNgay = DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    }

                    if (!string.IsNullOrEmpty(PeriodInfo.DenNgay) && PeriodInfo.DenNgay.Length > 8)
                    {
                        denNgay = DateTime.ParseExact(PeriodInfo.DenNgay, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    }
                    // The outer test asks whether the period overlaps the window from thang_7_2023
                    // to thang_6_2024. That holds when the start lies inside it, when the end lies
                    // inside it, or when the period covers the whole window.
                    if (((DateTime.Compare(tuNgay, thang_6_2024) <= 0 && DateTime.Compare(thang_7_2023, tuNgay) <= 0)
                        || (DateTime.Compare(denNgay, thang_6_2024) <= 0 && DateTime.Compare(thang_7_2023, denNgay) <= 0)
                        || (DateTime.Compare(tuNgay, thang_7_2023) <= 0 && DateTime.Compare(thang_6_2024, denNgay) <= 0)) &&
                        PeriodInfo.TuNgay.Length > 8 && PeriodInfo.DenNgay.Length > 8)
                    {
                        // If the end falls within thang_1_2024 to thang_6_2024, the start decides
                        // the title. A start inside that same range gives the single title, while
                        // a start earlier in the window gives the combined title.
                        if (DateTime.Compare(denNgay, thang_6_2024) <= 0 && DateTime.Compare(thang_1_2024, denNgay) <= 0)
                        {
                            if (DateTime.Compare(tuNgay, thang_6_2024) <= 0 && DateTime.Compare(thang_1_2024, tuNgay) <= 0)
                            {
                                tieuDePhuLuc = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                            }
                            else
                            {
                                tieuDePhuLuc = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15  VÀ NGHỊ QUYẾT SỐ 110/2023/QH15";
                            }
                        }
                        else
                        {
                            // The end lies outside the later half-window here. A start before
                            // thang_1_2024 together with an end after thang_6_2024 gives the
                            // combined title. A start on or after thang_1_2024 gives the later
                            // single title, and any other case, meaning the period ends before
                            // thang_1_2024, gives the earlier single title.
                            if (DateTime.Compare(tuNgay, thang_1_2024) < 0 && (DateTime.Compare(thang_6_2024, denNgay) < 0))
                            {
                                tieuDePhuLuc = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15  VÀ NGHỊ QUYẾT SỐ 110/2023/QH15";
                            }
                            else if (DateTime.Compare(tuNgay, thang_1_2024) >= 0)
                            {
                                tieuDePhuLuc = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                            }
                            else tieuDePhuLuc = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                        }
                    }
                }
                // This is a separate if from the D_D branch, but since KieuKy holds a single value
                // at most one branch sets the title. Monthly rules compare Nam as an exact string
                // and read Thang as an integer, so a month outside 7 to 12 in 2023 or 1 to 6 in
                // 2024 leaves the title empty.
                if (PeriodInfo.KieuKy == "M")
                {
                    if (PeriodInfo.Nam.Equals("2023") && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) >= 7 && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 12))
                    {
                        tieuDePhuLuc = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2024") && (ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) >= 1 && ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0) <= 6))
                    {
                        tieuDePhuLuc = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                    }
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // Quarterly rules compare Quy as exact strings. For example, Nam "2023" with
                    // Quy "3" or "4" selects the earlier title, and Nam "2024" with Quy "1" or "2"
                    // selects the later one.
                    if (PeriodInfo.Nam.Equals("2023") && (PeriodInfo.Quy == "3" || PeriodInfo.Quy == "4"))
                    {
                        tieuDePhuLuc = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 101/2023/QH15";
                    }
                    else if (PeriodInfo.Nam.Equals("2024") && (PeriodInfo.Quy == "1" || PeriodInfo.Quy == "2"))
                    {
                        tieuDePhuLuc = "Phụ lục \n GIẢM THUẾ GIÁ TRỊ GIA TĂNG THEO NGHỊ QUYẾT SỐ 110/2023/QH15";
                    }
                }
                // The target sheet index 4 is fixed. The text is written even when it is empty,
                // which clears any title left from an earlier period.
                winFpSpread.Sheets[4].Cells[cell_1_2[1], cell_1_2[0]].Text = tieuDePhuLuc;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellEditchange_0(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {


            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_0(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Reruns the payment-type check using the fields cached by AutoBindData_0, not the objects
        /// passed at bind time.
        /// </summary>
        public void Refresh_1(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            try
            {
                CheckChonLoaiNopThue(winFpSpread, _ToKhaiInfo, _PeriodInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void Refresh_2(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            try
            {
                // The flag is reset to false before the check, so the check runs with it cleared.
                // Refresh_1 leaves the flag as it is.
                _nhapTuExcel = false;
                CheckChonLoaiNopThue(winFpSpread, _ToKhaiInfo, _PeriodInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Runs when appendix sheet 3 is added or removed. It updates the flag and then
        /// recalculates the sheet 0 totals that depend on it.
        /// </summary>
        public void Refresh_3(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            try
            {
                // The presence flag is updated before the totals are recalculated. The totals then
                // run in the order 25, then 26, matching Refresh_4.
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_3[1], cellCoPhuLuc_01_3[0]].Value = _ToKhaiInfo.SheetInfos[3] == null ? 0 : 1;

                TinhChiTieu25_TK(winFpSpread, _ToKhaiInfo);
                TinhChiTieu26_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Mirrors Refresh_3 for sheet index 4: it sets the presence flag first and then
        /// recalculates totals 25 and 26 in that order.
        /// </summary>
        public void Refresh_4(FarPoint.Win.Spread.FpSpread winFpSpread, int actionType)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellCoPhuLuc_01_4[1], cellCoPhuLuc_01_4[0]].Value = _ToKhaiInfo.SheetInfos[4] == null ? 0 : 1;

                TinhChiTieu25_TK(winFpSpread, _ToKhaiInfo);
                TinhChiTieu26_TK(winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellEditchange_1(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }

        public void CellEditchange_2(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }
    }
}
