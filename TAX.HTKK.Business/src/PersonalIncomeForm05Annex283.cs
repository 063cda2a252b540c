/*
 * Checks and maintains the annex sheet (sheet 1) of a declaration held in a FarPoint spreadsheet,
 * next to its main sheet (sheet 0). AutoBindData_0 stores the declaration in _ToKhaiInfo and sets
 * two flag cells. Refresh_1 and ClearData_1 later read that stored declaration, so binding must
 * come first. isValidDuLieuTK runs Validate_1, which marks bad cells pink row by row and colours
 * tab 0 from the worst level found, then turns that colour into a pass or fail result.
 * CellChange_1 re-applies cell locks when column C changes, and ExportXML_0 hands the XML node to
 * a shared helper.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win;
namespace TAX.HTKK.Business
{
    public class PersonalIncomeForm05Annex283
    {
        /// <summary>
        /// Row and column of the flag cell: 1 when the declaration has a sheet-1 entry, 0
        /// otherwise. Element 1 is used as the row and element 0 as the column.
        /// </summary>
        private int[] cellTemPhuLuc = GeneralFunctions.ArrayCellId("AF_5");
        /// <summary>
        /// Flag cell set to 1 when the period's maCQTCapCuc equals the one in the header info
        /// looked up by taxpayer code, else 0.
        /// </summary>
        private int[] cellTemTruSoChinh = GeneralFunctions.ArrayCellId("AG_5");
        /// <summary>
        /// Code in column V that marks a row as an organisation row. Validate_1 allows it on one
        /// row only.
        /// </summary>
        private string maTSC = "01";
        /// <summary>
        /// Province (column R) of the last row carrying maTSC. Validate_1's first pass finds it and
        /// its second pass reads it; empty means none was found.
        /// </summary>
        private string maTinhTSC = "";
        /// <summary>
        /// Declaration stored by AutoBindData_0 and reused by ClearData_1 and Refresh_1. It stays
        /// null until binding runs.
        /// </summary>
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        /// Phương thức này tự động bind dữ liệu đã được chuyển vào từ Token
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Stored before anything that can throw, so Refresh_1 still has a declaration if a
                // later step fails.
                _ToKhaiInfo = ToKhaiInfo;
                if (ToKhaiInfo.SheetInfos[1] != null)
                    sView.Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = 1;
                else
                    sView.Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = 0;

                // Header info is fetched again from the taxpayer code, and its maCQTCapCuc is
                // compared with the period's: equal gives 1, otherwise 0.
                HTKKCMCTTinChungInfo obj = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                sView.Cells[cellTemTruSoChinh[1], cellTemTruSoChinh[0]].Value = (PeriodInfo.maCQTCapCuc == obj.maCQTCapCuc)?1:0;
            }
            /// Nếu xảy ra lỗi ngoại lệ thì ghi vào file log
            catch (Exception ex)
            {
                // Failures are only logged, so a partly set sheet stays as it is and the caller
                // sees no error.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// Phương thức này thực hiện sau khi người nhập dữ liệu vào các ô
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }

        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            var sView = winFpSpread.Sheets[1];
            int columnC = HTKKFile.ColumnLettersToIndex("C");
            int columnF = HTKKFile.ColumnLettersToIndex("F");
            int columnR = HTKKFile.ColumnLettersToIndex("R");
            int columnI = HTKKFile.ColumnLettersToIndex("I");
            int columnT = HTKKFile.ColumnLettersToIndex("T");
            int columnJ = HTKKFile.ColumnLettersToIndex("J");
            int columnU = HTKKFile.ColumnLettersToIndex("U");

            // Only column C reacts. The locks are recomputed from the declaration passed in, not
            // from _ToKhaiInfo.
            if (iCol == columnC)
            {
                // Chon Phu luc KHTH -> Lock cell tren tờ chính
                GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread);
            }
        }

        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
            Dictionary<int, int> levelWarning)
        {
            try
            {
                // Kiem tra du lieu cua cac sheetview trong tờ khai nếu có
                bool valid = true;
                // Validate_1 reports its outcome only through tab 0's colour, so the result is
                // read from that colour right after it runs.
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink) valid = false;
                // Each entry maps a tab index to a level. Level 2 paints the tab pink; level 1
                // paints it yellow only while it is still white, so a pink tab is never
                // downgraded. These entries do not change the returned value, which was already
                // fixed from tab 0.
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
                // Unlike the binding methods, this method logs a failure and then passes it on to
                // the caller.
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
            // With no annex entry there is nothing to check, and tab 0's colour is left untouched.
            if (svinfo == null)
                return;
            // Every cell access below subtracts one from these column indexes and from the
            // template start row.
            int col1 = HTKKFile.ColumnLettersToIndex("E");
            int col2 = HTKKFile.ColumnLettersToIndex("J");
            int col3 = HTKKFile.ColumnLettersToIndex("H");
            int col4 = HTKKFile.ColumnLettersToIndex("Z");
            int col5 = HTKKFile.ColumnLettersToIndex("C");
            int col6 = HTKKFile.ColumnLettersToIndex("V");
            int col7 = HTKKFile.ColumnLettersToIndex("R");
            int col8 = HTKKFile.ColumnLettersToIndex("F");
            SheetView sView = winFpSpread.Sheets[1];
            // Starts from the level already recorded for tab 1, or 0 when there is none. The
            // checks below can only raise it to 2, and it is never written back to levelWarning.
            int level = 0;
            levelWarning.TryGetValue(1, out level);
            string msgCheck_1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));//"Mã số thuế của cá nhân đã uỷ quyền quyết toán không hợp lệ"
            string msgCheck_2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));//"CMND của cá nhân đã uỷ quyền quyết toán bị trùng với cá nhân khác"
            string msgCheck_3 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_40"));//"Có nhiều người được ủy quyền là tổ chức trả thu nhập"
            string msgCheck_4 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_41"));//"Tỉnh, thành phố dành cho tổ chức phải khác tỉnh dành cho cá nhân"
            List<int> rowIndex1 = null; string strCompare = "";

            // Table 0 of the annex supplies the row count and the first data row. Row i of the
            // table is sheet row iRowTemplateStart + i - 1.
            HTKKCMCTableInfo tb1 = ToKhaiInfo.SheetInfos[1].Tables[0];

            int iRowTemplateStart = tb1.Location.DataLocationTemplateRowStart;
            // Cleared so that a province found in an earlier validation cannot match rows now.
            maTinhTSC = "";
            for (int i = 0; i < tb1.RowsValues.Count; i++)
            {
                // Earlier highlights on the checked columns of this row are cleared here.
                HTKKFile.RemoveValidate(sView, iRowTemplateStart + i - 1, col1 - 1, false);//xoa nen do
                HTKKFile.RemoveValidate(sView, iRowTemplateStart + i - 1, col3 - 1, false);
                HTKKFile.RemoveValidate(sView, iRowTemplateStart + i - 1, col5 - 1, false);
                HTKKFile.RemoveValidate(sView, iRowTemplateStart + i - 1, col8 - 1, false);
                string txtTBSo = sView.Cells[iRowTemplateStart + i - 1, col1 - 1].Text.Trim();
                if (!String.IsNullOrEmpty(txtTBSo))
                {
                    // A five-character code goes through CheckMaSoThue5So and a code of any other
                    // length through CheckMaSoThueCCCD. Either failure marks column E; empty cells
                    // are skipped.
                    if (txtTBSo.Length == 5 && !ValidateBase.CheckMaSoThue5So(txtTBSo))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (iRowTemplateStart + i - 1), (col1 - 1), msgCheck_1);
                        level = 2;
                    }
                    else if (txtTBSo.Length != 5 && !ValidateBase.CheckMaSoThueCCCD(txtTBSo))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (iRowTemplateStart + i - 1), (col1 - 1), msgCheck_1);
                        level = 2;
                    }
                }
                // validate CMND2 ->canhbao
                string txtCMND = sView.Cells[iRowTemplateStart + i - 1, col4 - 1].Text.Trim();
                if (!String.IsNullOrEmpty(txtCMND))
                {
                    // The column Z value is looked up across the table's rows, and more than one
                    // match counts as a duplicate. The mark goes on column H, not Z. Both rows of
                    // a duplicate pair are marked, because each row runs this check.
                    rowIndex1 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, tb1, col4, txtCMND);
                    if (rowIndex1.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (iRowTemplateStart + i - 1), (col3 - 1), msgCheck_2);
                        level = 2;
                    }
                }
                // validate SoLuongToChuc -->  Kiểm tra tỉnh cho tổ chức !=VN
                strCompare = sView.Cells[iRowTemplateStart + i - 1, col6 - 1].Text.Trim();
                // A row whose column V equals maTSC is an organisation row. Its province
                // overwrites maTinhTSC, so when several such rows exist the last one wins.
                if (strCompare.Equals(maTSC))
                {
                    rowIndex1 = GeneralFunctions.GetRowIndexInSViewByCompare(sView, tb1, col6, strCompare);
                    maTinhTSC = sView.Cells[iRowTemplateStart + i - 1, col7 - 1].Text.Trim();
                    // Example: rows 2 and 5 both hold the code. Each sees two matches and is
                    // marked on column C, and maTinhTSC ends as row 5's province.
                    if (rowIndex1.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (iRowTemplateStart + i - 1), (col5 - 1), msgCheck_3);
                        level = 2;
                    }
                }
            }
            # region kiem tra lan 2

            // This needs maTinhTSC from the completed first pass, hence a separate loop. Any row
            // not holding maTSC whose province equals maTinhTSC is marked on column F; an empty
            // maTinhTSC marks nothing.
            for (int i = 0; i < tb1.RowsValues.Count; i++)
            {
                string txtTinh = sView.Cells[iRowTemplateStart + i - 1, col7 - 1].Text.Trim();
                strCompare = sView.Cells[iRowTemplateStart + i - 1, col6 - 1].Text.Trim();
                if (!strCompare.Equals(maTSC))
                {
                    if (!String.IsNullOrEmpty(maTinhTSC) && txtTinh.Equals(maTinhTSC))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, (iRowTemplateStart + i - 1), (col8 - 1), msgCheck_4);
                        level = 2;
                    }
                }
            }

            #endregion
            // Level 2 gives pink, 1 gives yellow, anything else white. This overwrites any earlier
            // colour, so an error-free run clears a previous pink.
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
            try
            {
                // Sets the same flag as AutoBindData_0, but on sheet 0 and from the declaration
                // passed in. The locks below use the stored _ToKhaiInfo instead.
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
        /// Requires AutoBindData_0 to have stored the declaration first.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                // If AutoBindData_0 has not run, _ToKhaiInfo is null; the resulting exception is
                // logged and neither the flag nor the locks change.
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

        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // Failures are logged and rethrown, so the caller's export sees the error.
                GeneralFunctions.FillDataMstCu(xmlNode);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
