using System;
using System.Collections.Generic;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win;
namespace TAX.HTKK.Business
{
    /// <summary>
    /// Annex sheet of the settlement declaration. It marks on the main sheet whether the annex
    /// exists, checks the annex rows and colours the tabs by warning level.
    /// </summary>
    public class PersonalIncomeForm05Annex251
    {
        /// <summary>
        /// ArrayCellId yields column then row, so every use indexes Cells[id[1], id[0]].
        /// </summary>
        private int[] cellTemPhuLuc = GeneralFunctions.ArrayCellId("AF_5");
        private int[] cellTemTruSoChinh = GeneralFunctions.ArrayCellId("AG_5");
        /// <summary>
        /// Code in column V that marks a row as the paying organisation. Only one row may carry it.
        /// </summary>
        private string maTSC = "01";
        /// <summary>
        /// Province of the organisation row, filled by the first validation pass. When several rows
        /// carry code "01", the last one scanned wins.
        /// </summary>
        private string maTinhTSC = "";
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        /// Phương thức này tự động bind dữ liệu đã được chuyển vào từ Token
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                _ToKhaiInfo = ToKhaiInfo;
                // Writes 1 when annex sheet 1 is loaded and 0 when it is not. The lock logic reads
                // this flag.
                if (ToKhaiInfo.SheetInfos[1] != null)
                    sView.Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = 1;
                else
                    sView.Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = 0;

                // Compares the department-level tax office of the period with the one in the
                // header looked up by tax code. A match writes 1.
                HTKKCMCTTinChungInfo obj = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                sView.Cells[cellTemTruSoChinh[1], cellTemTruSoChinh[0]].Value = (PeriodInfo.maCQTCapCuc == obj.maCQTCapCuc)?1:0;
            }
            /// Nếu xảy ra lỗi ngoại lệ thì ghi vào file log
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// Phương thức này thực hiện sau khi người nhập dữ liệu vào các ô
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }

        /// <summary>
        /// iRow and iCol are 1-based. That is why each cell read subtracts 1 from them.
        /// </summary>
        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            var sView = winFpSpread.Sheets[1];
            int columnC = HTKKFile.ColumnLettersToIndex("C");
            int columnG = HTKKFile.ColumnLettersToIndex("G");
            int columnR = HTKKFile.ColumnLettersToIndex("R");
            int columnI = HTKKFile.ColumnLettersToIndex("I");
            int columnT = HTKKFile.ColumnLettersToIndex("T");
            int columnJ = HTKKFile.ColumnLettersToIndex("J");
            int columnU = HTKKFile.ColumnLettersToIndex("U");

            // A change in column G reloads the dependent tax office lists. The province code is
            // read from column R of the same row.
            if (iCol == columnG)
            {
                var maTinh = sView.Cells[((int)iRow - 1), columnR - 1].Text.Trim();
                // Nhap OK --> load huyen
                GeneralFunctions.ThayDoiCQTTheoTinhDynamic(sView, maTinh, (int)iRow, columnI, columnT, columnJ, columnU, false);
            }

            // Column C decides whether cells on the main sheet are locked, so each edit there
            // re-applies the lock state.
            if (iCol == columnC)
            {
                // Chon Phu luc KHTH -> Lock cell tren tờ chính
                GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread);
            }
        }

        /// <summary>
        /// Returns false only when sheet 0's tab ends up pink. Tabs listed in levelWarning are
        /// recoloured afterwards. Level 2 forces pink. Level 1 turns a tab yellow only if it is
        /// still white, so it never downgrades pink.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
            Dictionary<int, int> levelWarning)
        {
            try
            {
                // Kiem tra du lieu cua cac sheetview trong tờ khai nếu có
                bool valid = true;
                // This must run before the tab colour is read, because it sets that colour.
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink) valid = false;
                foreach (KeyValuePair<int, int> pair in levelWarning)
                {
                    int index = pair.Key;
                    int level = pair.Value;
                    if (level == 2)
                        winFpSpread.TabStrip[index].BackColor = System.Drawing.Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[index].BackColor == System.Drawing.Color.White)
                        winFpSpread.TabStrip[index].BackColor = System.Drawing.Color.Yellow;
                }
                return valid;
            }
            /// Nếu xảy ra lỗi ngoại lệ thì ghi vào file log
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // The error is logged and then rethrown, so callers still see the failure.
                throw ex;
            }
        }

        /// <summary>
        /// Kiểm tra dữ liệu trên phụ lục
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // validate MST (Valid chiều dài & grid)
            HTKKCMCSheetInfo svinfo = ToKhaiInfo.SheetInfos[1];
            // When annex sheet 1 is not loaded, nothing is checked and the tab colour is left as
            // it was.
            if (svinfo == null)
                return;
            int col1 = HTKKFile.ColumnLettersToIndex("F");
            int col2 = HTKKFile.ColumnLettersToIndex("J");
            int col3 = HTKKFile.ColumnLettersToIndex("C");
            int col4 = HTKKFile.ColumnLettersToIndex("V");
            int col5 = HTKKFile.ColumnLettersToIndex("R");
            int col6 = HTKKFile.ColumnLettersToIndex("G");
            SheetView sView = winFpSpread.Sheets[1];
            int level = 0;
            // Starts from any level already recorded for sheet 1, so earlier warnings are not
            // lost. A missing key leaves it at 0.
            levelWarning.TryGetValue(1, out level);
            string msgCheck_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));//"Mã số thuế của cá nhân đã uỷ quyền quyết toán không hợp lệ"
            string msgCheck_2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));//"CMND của cá nhân đã uỷ quyền quyết toán bị trùng với cá nhân khác"
            string msgCheck_3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_40"));//"Có nhiều người được ủy quyền là tổ chức trả thu nhập"
            string msgCheck_4 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_41"));//"Tỉnh, thành phố dành cho tổ chức phải khác tỉnh dành cho cá nhân"
            List<int> rowIndex1 = null; string strCompare = "";

            HTKKCMCTableInfo tb1 = ToKhaiInfo.SheetInfos[1].Tables[0];

            int iRowTemplateStart = tb1.Location.DataLocationTemplateRowStart;
            maTinhTSC = "";
            // Sheet rows are RowsValues index plus the 1-based template start row. For example, a
            // start of 20 gives row index 19 for i = 0.
            for (int i = 0; i < tb1.RowsValues.Count; i++)
            {
                // Earlier highlights on the checked columns of this row are cleared here.
                HTKKFile.RemoveValidate(sView, iRowTemplateStart + i - 1, col1 - 1, false);//xoa nen do
                HTKKFile.RemoveValidate(sView, iRowTemplateStart + i - 1, col2 - 1, false);
                HTKKFile.RemoveValidate(sView, iRowTemplateStart + i - 1, col3 - 1, false);
                HTKKFile.RemoveValidate(sView, iRowTemplateStart + i - 1, col6 - 1, false);
                string txtTBSo = sView.Cells[iRowTemplateStart + i - 1, col1 - 1].Text.Trim();
                if (!String.IsNullOrEmpty(txtTBSo))
                {
                    // A 5-character code uses the short-code check. Any other length uses the full
                    // tax code check.
                    if (txtTBSo.Length == 5 && !ValidateBase.CheckMaSoThue5So(txtTBSo))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (iRowTemplateStart + i - 1), (col1 - 1), msgCheck_1);
                        level = 2;
                    }
                    else if (txtTBSo.Length != 5 && !ValidateBase.CheckMaSoThue(txtTBSo))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (iRowTemplateStart + i - 1), (col1 - 1), msgCheck_1);
                        level = 2;
                    }
                }
                // validate CMND2 ->canhbao
                string txtCMND = sView.Cells[iRowTemplateStart + i - 1, col2 - 1].Text.Trim();
                if (!String.IsNullOrEmpty(txtCMND))
                {
                    // The count includes the current row, so more than 1 means the number appears
                    // in another row too.
                    rowIndex1 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, tb1, col2, txtCMND);
                    if (rowIndex1.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (iRowTemplateStart + i - 1), (col2 - 1), msgCheck_2);
                        level = 2;
                    }
                }
                // validate SoLuongToChuc -->  Kiểm tra tỉnh cho tổ chức !=VN
                strCompare = sView.Cells[iRowTemplateStart + i - 1, col4 - 1].Text.Trim();
                if (strCompare.Equals(maTSC))
                {
                    // Every row holding code "01" is flagged when two or more rows hold it. The
                    // mark goes on column C.
                    rowIndex1 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, tb1, col4, strCompare);
                    maTinhTSC = sView.Cells[iRowTemplateStart + i - 1, col5 - 1].Text.Trim();
                    if (rowIndex1.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (iRowTemplateStart + i - 1), (col3 - 1), msgCheck_3);
                        level = 2;
                    }
                }
            }
            # region kiem tra lan 2

            // Second pass: any row without code "01" whose province equals the organisation's is
            // marked on column G. When no row holds "01", or its province is empty, nothing is
            // marked.
            for (int i = 0; i < tb1.RowsValues.Count; i++)
            {
                string txtTinh = sView.Cells[iRowTemplateStart + i - 1, col5 - 1].Text.Trim();
                strCompare = sView.Cells[iRowTemplateStart + i - 1, col4 - 1].Text.Trim();
                if (!strCompare.Equals(maTSC))
                {
                    if (!String.IsNullOrEmpty(maTinhTSC) && txtTinh.Equals(maTinhTSC))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (iRowTemplateStart + i - 1), (col6 - 1), msgCheck_4);
                        level = 2;
                    }
                }
            }

            #endregion
            // Level 2 from any check outranks a level 1 passed in. With no issue, the tab is reset
            // to white.
            if (level == 2)
                sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
            else if (level == 1)
                sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
            else
                sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
        }

        /// <summary>
        ///  Cập nhật trạng thái có phụ lục trên tờ chính và khóa/mở khóa ô
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Sets the same flag as AutoBindData_0, but on sheet 0, then re-applies the locks.
            // Lock state uses the declaration stored at binding, not the one passed in.
            try
            {
                if (ToKhaiInfo.SheetInfos[1] != null)
                    winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = 1;
                else
                    winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = 0;
                GeneralFunctions.checkLockUnLockCells(_ToKhaiInfo, winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Refreshes the annex flag and the locks from the declaration stored by AutoBindData_0.
        /// AutoBindData_0 must run first.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                if (_ToKhaiInfo.SheetInfos[1] != null)
                    winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = 1;
                else
                    winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = 0;
                GeneralFunctions.checkLockUnLockCells(_ToKhaiInfo, winFpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
