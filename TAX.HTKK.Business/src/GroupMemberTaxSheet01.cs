/*
 * Drives sheet 0 of a tax-declaration spreadsheet. It fills the taxpayer and receiving-office
 * cells when the form is built, locks or clears optional tables according to two checkboxes, and
 * flags duplicate tax codes before the form is accepted. AutoBindData_0, ButtonClick_0 and
 * FinishImportExcel all lead into lockUnlockApDungQDMTT and xoaDataTable_III, so the checkbox
 * values in the sheet, not any field, decide which rows and tables are editable. Cells are found
 * by looking up an XML path in sInfo.StaticCells; template row and column indexes are one-based,
 * and each access subtracts 1 to reach the spreadsheet's zero-based cells. isValidDuLieuTK reads
 * back the tab colour that checkTKChinh sets, so that colour is the pass/fail signal.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Newtonsoft.Json;

using System.IO;
using System.Reflection;

using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.Model;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities;

using System.Data.OleDb;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Tờ khai 01/NCKT mẫu số 2.8.7
    /// </summary>
    public class GroupMemberTaxSheet01
    {
        #region KEKHAI_TOKHAI_ChiTiet

        /// <summary>
        /// Sets up a new form in order: the taxpayer block first, then fixed values, then the
        /// checkbox-driven locks, with checkLockUnLockCells last so the general lock pass sees the
        /// final cell values. Any exception, including one from a StaticCells lookup that found no
        /// match, is logged and the remaining steps are skipped.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0]; //sheet 1

                //Sheet view
                SheetView sView = winFpSpread.Sheets[0];

                //Load default info
                loadDefaultII(sView, sInfo, TTinChung);

                //Show button
                GeneralFunctions.setButton(sView, 2, 3, "Tải bảng kê");

                //Bind default data
                sView.Cells[ngayView[1], ngayView[0]].Text = PeriodInfo.kyKKhai;
                // Cell id arrays hold the column at index 0 and the row at index 1, hence the
                // swapped order in the Cells[row, column] indexer. The receiving office name and
                // code are fixed literals, not taken from TTinChung.
                sView.Cells[cellTenKinhGui[1], cellTenKinhGui[0]].Text = "Chi cục Thuế doanh nghiệp lớn";
                sView.Cells[cellMaKinhGui[1], cellMaKinhGui[0]].Text = "82500";

                //Unlock cho nhap table 3
                lockUnlockApDungQDMTT(sView, sInfo);
                // Runs after lockUnlockApDungQDMTT so the tables are cleared and locked to match
                // whatever checkbox values the sheet already holds.
                xoaDataTable_III(sView, sInfo);

                //Kiem tra dong khoa mo o
                GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
            }
        }

        /// <summary>
        /// Empty: nothing is recalculated on this sheet, and the try/catch only keeps the same
        /// shape as the other handlers.
        /// </summary>
        public void UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
            }
        }

        /// <summary>
        /// Does no cell-specific work: iRow and iCol are ignored, and only the sheet-wide lock
        /// check is repeated after every edit.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //Get sheet info
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0]; //sheet 1

                //Sheet view
                SheetView sView = winFpSpread.Sheets[0];

                //Kiem tra dong khoa mo o
                GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
            }
        }

        /// <summary>
        /// Returns false only when the first tab ends up pink, which checkTKChinh sets when a
        /// duplicate tax code is found or when levelWarning[0] already holds 2; yellow (level 1)
        /// still passes. If checkTKChinh throws before recolouring, the tab keeps its previous
        /// colour and that colour decides the result.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning); // ve mau so hoac ve ma so thue hoac ky quyet toan/
            if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
                return false;
            return true;
        }


        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Starts from the level stored under key 0 in levelWarning (0 when the key is
                // absent) and can only raise it to 2; the dictionary itself is not updated.
                int levelErr = 0;
                levelWarning.TryGetValue(0, out levelErr);
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                string mess = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38"));
                //TK_Chinh_TableV
                for (int i = 1; i < sInfo.Tables.Count; i++)
                {
                    // Table 0 is skipped; table 2 keeps its tax code in column J and every other
                    // table in column E. The result is compared with CellTemplate.ColIndex and
                    // later reduced by 1 to address the cell, the same one-based convention the
                    // templates use.
                    int colMst = 0;
                    if (i == 2)
                        colMst = HTKKFile.ColumnLettersToIndex("J");
                    else
                        colMst = HTKKFile.ColumnLettersToIndex("E");
                    HTKKCMCTableInfo tableInfo = sInfo.Tables[i];
                    int startRow = tableInfo.Location.DataLocationTemplateRowStart;
                    // Position of the tax-code column within each row's RowValue list. If no
                    // column matches, FindIndex gives -1, the indexer below throws, and the catch
                    // logs the error without recolouring the tab.
                    int indexMst = tableInfo.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == colMst);
                    // check mst
                    for (int r = 0; r < tableInfo.RowsValues.Count; r++)
                    {
                        string valueMst = tableInfo.RowsValues[r].RowValue[indexMst];
                        // Quadratic scan: each row is compared with all rows, itself included, so
                        // Count > 1 means at least one other row holds the same string. Every
                        // member of a duplicate group is marked; for example, rows 0 and 3 holding
                        // the same code give two pink cells. The comparison is exact string
                        // equality, so rows sharing the same blank value also match.
                        List<HTKKCMCRowValue> check = tableInfo.RowsValues.FindAll(x => x.RowValue[indexMst] == valueMst);
                        if (check.Count > 1)
                        {
                            // startRow is the one-based template row of the first data row, so
                            // data row r sits at zero-based sheet row startRow + r - 1; for
                            // example, startRow 40 and r 2 give sheet row 41.
                            HTKKFile.SetNodeBackGroundPink(sView, startRow + r - 1, colMst - 1, mess, 0);
                            levelErr = 2;
                        }
                    }
                }

                //Chuyen ve mau cho ToTabStripColor
                if (levelErr == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelErr == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// After an Excel import, reapplies the checkbox rules, so rows imported into tables whose
        /// checkbox is unticked are removed and those tables are locked.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                xoaDataTable_III(sView, ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
            }
        }

        /// <summary>
        /// Table 1 follows the QDMTT checkbox, and tables 2 and 3 both follow the IIR checkbox.
        /// When a box is unticked, its tables' data is removed and all their template columns are
        /// locked; when it is ticked, the columns are unlocked and the data is kept.
        /// Convert.ToBoolean treats a null cell value as false. There is no try/catch here, so a
        /// missing path or table surfaces in the caller's handler.
        /// </summary>
        public void xoaDataTable_III(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            HTKKCMCCellInfo iPath = sInfo.StaticCells.Find(x => x.Path == pathTapDoanDaQuocGiaQDMTT);
            bool isTapDoanQG = Convert.ToBoolean(sView.Cells[iPath.CellTemplate.RowIndex - 1, iPath.CellTemplate.ColIndex - 1].Value);
            //Bo loc tieu chi tretm bang chinh

            List<int> cols3 = new List<int>();
            // Every template column of table 1 is collected so that locking or unlocking covers
            // the whole table.
            foreach (var col in sInfo.Tables[1].RowsInfo.Cells)
            {
                HTKKCMCTableCellInfo iCol = col;
                cols3.Add(iCol.CellTemplate.ColIndex);
            }

            if (!isTapDoanQG)
            {
                // Data is removed before locking, so stale rows are not left behind in a locked
                // table.
                GeneralFunctions.RemoveDataOfTable(sView, 1, sInfo);
                GeneralFunctions.LockUnLockColsInTable(sView, sInfo.Tables[1], cols3, true, true, false);

            }
            else
                GeneralFunctions.LockUnLockColsInTable(sView, sInfo.Tables[1], cols3, false, false, false);


            //Xu ly doi tuong ap dung ap dung IIR
            HTKKCMCCellInfo iPath2 = sInfo.StaticCells.Find(x => x.Path == pathDoiTuongApDungIIR);
            bool isApDungIIR = Convert.ToBoolean(sView.Cells[iPath2.CellTemplate.RowIndex - 1, iPath2.CellTemplate.ColIndex - 1].Value);

            List<int> cols_3 = new List<int>();
            foreach (var col in sInfo.Tables[2].RowsInfo.Cells)
            {
                HTKKCMCTableCellInfo iCol = col;
                cols_3.Add(iCol.CellTemplate.ColIndex);
            }

            List<int> cols_4 = new List<int>();
            foreach (var col in sInfo.Tables[3].RowsInfo.Cells)
            {
                HTKKCMCTableCellInfo iCol = col;
                cols_4.Add(iCol.CellTemplate.ColIndex);
            }

            if (!isApDungIIR)
            {
                GeneralFunctions.RemoveDataOfTable(sView, 2, sInfo);
                GeneralFunctions.RemoveDataOfTable(sView, 3, sInfo);

                GeneralFunctions.LockUnLockColsInTable(sView, sInfo.Tables[2], cols_3, true, true, false);
                GeneralFunctions.LockUnLockColsInTable(sView, sInfo.Tables[3], cols_4, true, true, false);
            }
            else
            {
                GeneralFunctions.LockUnLockColsInTable(sView, sInfo.Tables[2], cols_3, false, false, false);
                GeneralFunctions.LockUnLockColsInTable(sView, sInfo.Tables[3], cols_4, false, false, false);
            }



        }

        #endregion


        #region SUKIENNUTBAM
        /// <summary>
        /// Handles every click on the sheet and works out from the active cell which control was
        /// hit. Row and column come from the active sheet but are matched against sheet 0's
        /// templates. Most checks compare only the row, so a click anywhere in a checkbox's row
        /// counts as a click on it.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int column = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int row = winFpSpread.ActiveSheet.ActiveRowIndex;
                int sheetidx = winFpSpread.ActiveSheetIndex;
                //Sheet view
                SheetView sView = winFpSpread.Sheets[0]; //Common sheet
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0]; //General sheet

                // Zero-based (1, 2) is the cell passed to setButton as (2, 3) in AutoBindData_0;
                // the two must change together.
                if (row == 1 && column == 2)
                {
                    GeneralFunctions.ShowBangKe("Bang_Ke_01_TB_DVHT.xlsx");
                }

                HTKKCMCCellInfo iPath1 = sInfo.StaticCells.Find(x => x.Path == pathToKhaiLanDau);
                if (row == iPath1.CellTemplate.RowIndex - 1)
                {
                    HTKKCMCCellInfo iPath2 = sInfo.StaticCells.Find(x => x.Path == pathToKhaiLanDauChiDinh);
                    // The first-declaration checkbox row is passed as both the start and the end
                    // of the range, with the clicked cell converted back to one-based.
                    GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, iPath1.CellTemplate.RowIndex, iPath1.CellTemplate.RowIndex, row + 1, column + 1);
                }

                //Unlock doi tuong ap dung
                //Tắc la nếu tích vào cac o thi mở khóa và ngược lại.
                HTKKCMCCellInfo iPath5 = sInfo.StaticCells.Find(x => x.Path == pathTapDoanDaQuocGiaQDMTT);
                HTKKCMCCellInfo iPath6 = sInfo.StaticCells.Find(x => x.Path == pathTapDoanDaQuocGiaQDMTTStart);
                HTKKCMCCellInfo iPath7 = sInfo.StaticCells.Find(x => x.Path == pathTapDoanDaQuocGiaQDMTTEnd);
                // Clicks inside the inclusive row range from the first to the last QDMTT option
                // are passed to resetOtherCheckboxStatic with that range.
                if (row >= iPath6.CellTemplate.RowIndex - 1 && row <= iPath7.CellTemplate.RowIndex - 1) GeneralFunctions.resetOtherCheckboxStatic(sView, sInfo, iPath6.CellTemplate.RowIndex, iPath7.CellTemplate.RowIndex, row + 1, column + 1);

                // Runs on every click, after the checkbox reset above, so the lock state of the
                // option rows follows the current QDMTT box.
                lockUnlockApDungQDMTT(sView, sInfo);

                //Bo loc danh sachs trong bang 2,3
                HTKKCMCCellInfo iPath4 = sInfo.StaticCells.Find(x => x.Path == pathDoiTuongApDungIIR);
                // Tables are cleared or relocked only when the click landed on the QDMTT or IIR
                // checkbox row.
                if (row == iPath5.CellTemplate.RowIndex - 1 || row == iPath4.CellTemplate.RowIndex - 1)
                    xoaDataTable_III(sView, sInfo);

                //Kiem tra dong khoa mo o
                GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception exc)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exc);
            }
        }

        #region "Path cac the trong XML 1/NCKT 2.8.7": Tờ khai quyết toán thuế hiệu quả tối thiểu toàn cầu/mẫu số 01/NCKT . Tờ khai mẫu 2.8.7
        /// <summary>
        /// XML paths that identify static cells in sInfo.StaticCells. Lookups match Path by exact
        /// string equality; a path with no match yields null and a NullReferenceException at its
        /// first use.
        /// </summary>
        private string pathToKhaiLanDau = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/LoaiThongBao/nnt_ThongBaoLanDau";
        private string pathToKhaiLanDauChiDinh = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/LoaiThongBao/cqt_ThongBaoLanDau";

        private string pathTapDoanDaQuocGiaQDMTT = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/DoiTuongApDung/doi_TuongApDungQDMTT";
        /// <summary>
        /// Start and End bound the inclusive row range of QDMTT option checkboxes, which is reset,
        /// locked or unlocked as one group.
        /// </summary>
        private string pathTapDoanDaQuocGiaQDMTTStart = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/DoiTuongApDung/loai_ApDungQDMTT/dvht_TapDoanDaQuocGia";
        private string pathTapDoanDaQuocGiaQDMTTEnd = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/DoiTuongApDung/loai_ApDungQDMTT/dvht_KhongThanhVienTapDoanCon";

        private string pathDoiTuongApDungIIR = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/DoiTuongApDung/doi_TuongApDungIIR";
        #endregion "Path ..."

        #region Trong bang chinh II
        /// <summary>
        /// Targets of loadDefaultII, each filled from one TTinChung field.
        /// </summary>
        private string pathII_1_TenDonVi = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TT_DVHTKeKhai/ten_DVHTKeKhai";
        private string pathII_2_MaSoThue = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TT_DVHTKeKhai/mst_DVHTKeKhai";
        private string pathII_3_TenTinh = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TT_DVHTKeKhai/ten_TinhDVHTKeKhai";
        private string pathII_3_TenXa = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TT_DVHTKeKhai/ten_XaDVHTKeKhai";
        private string pathII_3_MaTinh = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TT_DVHTKeKhai/ma_TinhDVHTKeKhai";
        private string pathII_3_MaXa = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TT_DVHTKeKhai/ma_XaDVHTKeKhai";
        private string pathII_3_DiaChi = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TT_DVHTKeKhai/diaChi_DVHTKeKhai";
        #endregion "Path..."


        #region "Cell View format"
        /// <summary>
        /// Resolved once at construction into arrays ordered [column, row] and read by
        /// AutoBindData_0.
        /// </summary>
        int[] ngayView = GeneralFunctions.ArrayCellId("S_23");
        int[] cellTenKinhGui = GeneralFunctions.ArrayCellId("F_74"); //Formula = Tên Cục Thuế nhận hồ sơ
        int[] cellMaKinhGui = GeneralFunctions.ArrayCellId("BI_74"); //Formula = Mã Cục Thuế nhận hồ sơ
        #endregion

        /*
         * @brief: Khoi tao thong tin man hinh khi an nut Tạo moi to khai
         */
        public void loadDefaultII(SheetView sView, HTKKCMCSheetInfo sInfo, HTKKCMCTTinChungInfo TTinChung)
        {
            // Taxpayer details are copied only when TTinChung.soLan is non-empty; otherwise the
            // cells keep whatever they already held. Only Text is written, not Value.
            if (!string.IsNullOrEmpty(TTinChung.soLan))
            {
                // TT_DVHTKeKhai
                HTKKCMCCellInfo cell1 = sInfo.StaticCells.Find(x => x.Path == pathII_1_TenDonVi);
                HTKKCMCCellInfo cell2 = sInfo.StaticCells.Find(x => x.Path == pathII_2_MaSoThue);
                HTKKCMCCellInfo cell3 = sInfo.StaticCells.Find(x => x.Path == pathII_3_TenTinh);
                HTKKCMCCellInfo cell4 = sInfo.StaticCells.Find(x => x.Path == pathII_3_TenXa);
                HTKKCMCCellInfo cell5 = sInfo.StaticCells.Find(x => x.Path == pathII_3_MaTinh);
                HTKKCMCCellInfo cell6 = sInfo.StaticCells.Find(x => x.Path == pathII_3_MaXa);
                HTKKCMCCellInfo cell7 = sInfo.StaticCells.Find(x => x.Path == pathII_3_DiaChi);

                sView.Cells[cell1.CellTemplate.RowIndex - 1, cell1.CellTemplate.ColIndex - 1].Text = TTinChung.tenNNT;
                sView.Cells[cell2.CellTemplate.RowIndex - 1, cell2.CellTemplate.ColIndex - 1].Text = TTinChung.mst;
                sView.Cells[cell3.CellTemplate.RowIndex - 1, cell3.CellTemplate.ColIndex - 1].Text = TTinChung.tenTinhNNT;
                sView.Cells[cell4.CellTemplate.RowIndex - 1, cell4.CellTemplate.ColIndex - 1].Text = TTinChung.tenXaPhuongNNT;
                sView.Cells[cell5.CellTemplate.RowIndex - 1, cell5.CellTemplate.ColIndex - 1].Text = TTinChung.maTinhNNT;
                sView.Cells[cell6.CellTemplate.RowIndex - 1, cell6.CellTemplate.ColIndex - 1].Text = TTinChung.maXaPhuongNNT;
                sView.Cells[cell7.CellTemplate.RowIndex - 1, cell7.CellTemplate.ColIndex - 1].Text = TTinChung.dchiNNT;
            }
        }

        /// <summary>
        /// Locks the option rows from Start to End while the QDMTT box is unticked and unlocks them
        /// when it is ticked. It is called both at setup and after every click, so the two paths
        /// stay consistent.
        /// </summary>
        public void lockUnlockApDungQDMTT(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            HTKKCMCCellInfo iPath = sInfo.StaticCells.Find(x => x.Path == pathTapDoanDaQuocGiaQDMTT);

            HTKKCMCCellInfo iPath6 = sInfo.StaticCells.Find(x => x.Path == pathTapDoanDaQuocGiaQDMTTStart);
            HTKKCMCCellInfo iPath7 = sInfo.StaticCells.Find(x => x.Path == pathTapDoanDaQuocGiaQDMTTEnd);
            bool isTapDoanQG = Convert.ToBoolean(sView.Cells[iPath.CellTemplate.RowIndex - 1, iPath.CellTemplate.ColIndex - 1].Value);
            if (!isTapDoanQG) GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, iPath6.CellTemplate.RowIndex, iPath7.CellTemplate.RowIndex, true, true);
            else GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, iPath6.CellTemplate.RowIndex, iPath7.CellTemplate.RowIndex, false, false);
        }

        #endregion

    }
}
