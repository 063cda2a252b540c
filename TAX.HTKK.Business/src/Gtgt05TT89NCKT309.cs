/*
 * Validates sheet 0 of a FarPoint Spread declaration form and binds province and ward details into
 * it. isValidDuLieuTK first calls Validate_0, which writes tab 0's level into the shared
 * levelWarning dictionary, and then colours each tab from the levels stored there. Validate_0
 * walks the first table's rows, clears their earlier marks, and marks cells pink with message
 * texts taken from the last sheet. The checks cover required values on filled rows (including
 * m[9]), date parsing, tax code validity, and whether each row's parent code matches the code on
 * the sheet. AutoBindData_0 writes PeriodInfo's province and ward names and codes into cells
 * located through the template.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Description: TK05-GTGT_NCKD-TT89
    /// </summary>
    public class Gtgt05TT89Nckt309
    {
        #region Giá trị ô cụ thể, ma trận ô cụ thể

        /// <summary>
        /// For each ArrayCellId result, element 1 serves as the zero-based row and element 0 as the
        /// column in the Cells lookups below. These arrays are computed once, whereas the CellId_
        /// properties call ArrayCellId on every access.
        /// </summary>
        int[] cell09c = GeneralFunctions.ArrayCellId("F_18");
        private int[] CellId_Tinh { get { return GeneralFunctions.ArrayCellId("F_18"); } }
        int[] cell09cMa = GeneralFunctions.ArrayCellId("AF_18");
        int[] cell09a = GeneralFunctions.ArrayCellId("F_20");
        int[] cell09aMa = GeneralFunctions.ArrayCellId("AF_20");

        private string cellId_J54 = "J_54";
        private int[] CellId_J54 { get { return GeneralFunctions.ArrayCellId(cellId_J54); } }
        private string cellId_M54 = "M_54";
        private int[] CellId_M54 { get { return GeneralFunctions.ArrayCellId(cellId_M54); } }
        private string cellId_C54 = "C_54";
        private int[] CellId_C54 { get { return GeneralFunctions.ArrayCellId(cellId_C54); } }
        private string cellId_I54 = "I_54";
        private int[] CellId_I54 { get { return GeneralFunctions.ArrayCellId(cellId_I54); } }

        private string cellId_HDXayDungCt21 = "K_43";
        private int[] CellId_HDXayDungCt21 { get { return GeneralFunctions.ArrayCellId(cellId_HDXayDungCt21); } }
        private string cellId_HDBdsCt21 = "K_44";
        private int[] CellId_HDBdsCt21 { get { return GeneralFunctions.ArrayCellId(cellId_HDBdsCt21); } }
        #endregion

        /// <summary>
        /// The result is true on every normal return. If Validate_0 throws, the exception
        /// propagates and the tab loop does not run.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
            Dictionary<int, int> levelWarning)
        {
            bool result = true;
            // Sheet 0 is validated first, so the tab loop below sees the level that
            // Validate_0 has just written for this run.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            int iTabIndex;
            int iLevel;

            foreach (KeyValuePair<int, int> kvPair in levelWarning)
            {
                iTabIndex = kvPair.Key;
                iLevel = kvPair.Value;
                // Level 2 turns the tab pink. Level 1 turns it yellow only while the tab is still
                // white. Any other level sets it to white.
                if (iLevel == 2)
                    winFpSpread.TabStrip[iTabIndex].BackColor = System.Drawing.Color.Pink;
                else if (iLevel == 1 && winFpSpread.TabStrip[iTabIndex].BackColor == System.Drawing.Color.White)
                    winFpSpread.TabStrip[iTabIndex].BackColor = System.Drawing.Color.Yellow;
                else if (iLevel != 1)
                    winFpSpread.TabStrip[iTabIndex].BackColor = System.Drawing.Color.White;
            }
            return result;
        }

        /// <summary>
        /// Description: Check lỗi theo điều kiện
        /// </summary>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Exceptions are logged and rethrown. One cause is a row value array shorter than
            // twelve entries, which makes the m[11] read fail.
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                int level = 0;
                // level is seeded from tab 0's stored level (0 when absent). Every assignment
                // below sets 2, so this method never lowers a level left by an earlier run.
                levelWarning.TryGetValue(0, out level);

                // Messages are the texts in column E of the last sheet at zero-based rows 15, 16,
                // 18, 22 and 23. strCheck01 is for a future date, strCheck04 an unparsable one,
                // strCheck02 a failed tax code check, strCheck09 a parent code mismatch, and
                // strCheck08 any empty required value.
                string strCheck01 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[15, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCheck02 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCheck04 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCheck08 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[22, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string strCheck09 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                //Xóa các lỗi đỏ phần 2 ở màn hình ngoài
                HTKKFile.RemoveValidate(sView, CellId_HDXayDungCt21[1], CellId_HDXayDungCt21[0]);
                HTKKFile.RemoveValidate(sView, CellId_HDBdsCt21[1], CellId_HDBdsCt21[0]);

                HTKKCMCTTinChungInfo HeaderInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // A true result raises the sheet to level 2 with no cell mark. The rows of F_18
                // and F_20 are passed 1-based, hence the +1.
                if (GeneralFunctions.CheckTinhTheoCQTDbhc(HeaderInfo, winFpSpread.Sheets[0], PeriodInfo,
                        ToKhaiInfo.SheetInfos[0], cell09c[1] + 1, cell09a[1] + 1))
                    level = 2;


                // Parent codes in m[6] are compared with this cell's text. An empty cell disables
                // that comparison.
                var taxCode = sView.Cells[cell09cMa[1], cell09cMa[0]].Text;

                var headerInfoData = ToKhaiInfo.SheetInfos[0].Tables[0];

                // The template's 1-based row and column positions are shifted to zero-based. Table
                // row i is taken to be sheet row rowIndexStart + i.
                int rowIndexStart = headerInfoData.Location.DataLocationTemplateRowStart - 1;
                // Column variables follow the template cell index of the value they show: colA
                // m[1], colB m[2], colF m[3], colC m[4], colE m[6], colI m[9], colG m[11].
                int colA = headerInfoData.RowsInfo.Cells[1].CellTemplate.ColIndex - 1;
                int colB = headerInfoData.RowsInfo.Cells[2].CellTemplate.ColIndex - 1;
                int colC = headerInfoData.RowsInfo.Cells[4].CellTemplate.ColIndex - 1;
                int colE = headerInfoData.RowsInfo.Cells[6].CellTemplate.ColIndex - 1;
                int colI = headerInfoData.RowsInfo.Cells[9].CellTemplate.ColIndex - 1;
                int colF = headerInfoData.RowsInfo.Cells[3].CellTemplate.ColIndex - 1;
                int colG = headerInfoData.RowsInfo.Cells[11].CellTemplate.ColIndex - 1;

                string soHoaDon = "";
                string mst = "";
                string mstCha = "";

                for (int i = 0; i < headerInfoData.RowsValues.Count; i++)
                {
                    // All seven checked cells of the row are cleared before checking, so fixed
                    // errors lose their marks on the next run.
                    HTKKFile.RemoveValidate(sView, rowIndexStart + i, colA);
                    HTKKFile.RemoveValidate(sView, rowIndexStart + i, colB);
                    HTKKFile.RemoveValidate(sView, rowIndexStart + i, colC);
                    HTKKFile.RemoveValidate(sView, rowIndexStart + i, colF);
                    HTKKFile.RemoveValidate(sView, rowIndexStart + i, colG);
                    HTKKFile.RemoveValidate(sView, rowIndexStart + i, colE);
                    HTKKFile.RemoveValidate(sView, rowIndexStart + i, colI);

                    string[] m = headerInfoData.RowsValues[i].RowValue.ToArray();
                    bool isNotEmptyRow = false;

                    // The scan skips m[0]. Any non-empty value before the last entry makes the row
                    // filled at once. The last entry counts only if it converts to a non-zero
                    // number, so a row whose only value is a trailing "0" is treated as empty and
                    // escapes every required-value check.
                    for (int j = 1; j < m.Length; j++)
                    {
                        if (!string.IsNullOrEmpty(m[j]) && j != m.Length - 1)
                        {
                            isNotEmptyRow = true;
                            break;
                        }
                        else
                        {
                            if (j == m.Length - 1)
                            {
                                if (ConvertHelpers.ConvertToDouble(m[m.Length - 1]) != 0)
                                {
                                    isNotEmptyRow = true;
                                    continue;
                                }
                            }
                        }
                    }

                    // số hóa đơn
                    soHoaDon = m[1];
                    // A non-empty m[1] would itself make the row filled, so this fires only for an
                    // empty m[1] on a row filled by another value.
                    if (string.IsNullOrEmpty(soHoaDon))
                    {
                        if (isNotEmptyRow == true)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowIndexStart + i, colA, strCheck08);
                            level = 2;
                        }

                    }

                    string ngayLap = m[2];
                    // Non-empty text that parses to DateTime.MinValue is reported as invalid
                    // (strCheck04). Otherwise, a date after now gets strCheck01, and an empty date
                    // on a filled row gets strCheck08. Only the first matching branch applies.
                    DateTime ngayLapHd = ConvertHelpers.ConvertToDateTime(ngayLap, "dd/MM/yyyy");
                    if (!string.IsNullOrEmpty(ngayLap) && ngayLapHd == DateTime.MinValue)
                    {
                        //ngày không hợp lệ
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndexStart + i, colB, strCheck04);
                        level = 2;
                    }
                    else if (ngayLapHd > DateTime.Now)
                    {
                        //ngày không được lớn hơn ngày hiện tại
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndexStart + i, colB, strCheck01);
                        level = 2;
                    }
                    else if (string.IsNullOrEmpty(ngayLap) && isNotEmptyRow)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndexStart + i, colB, strCheck08);
                        level = 2;
                    }

                    if (string.IsNullOrEmpty(m[3]) && isNotEmptyRow)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndexStart + i, colF, strCheck08);
                        level = 2;
                    }

                    // Kiểm tra mst
                    mst = m[4];
                    // Only non-empty tax codes are checked. The extra i + 1 argument is the row's
                    // 1-based position in the table.
                    if (!string.IsNullOrEmpty(mst) && !ValidateBase.CheckMaSoThue(mst))
                    {
                        //mã số thuế không hợp lệ
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndexStart + i, colC, strCheck02, i + 1);
                        level = 2;
                    }

                    mstCha = m[6];
                    // If both m[6] and taxCode are non-empty and differ, strCheck09 is used. If
                    // m[6] is empty on a filled row, strCheck08 is used. Otherwise nothing is
                    // marked.
                    if (!string.IsNullOrEmpty(mstCha) && !string.IsNullOrEmpty(taxCode) && mstCha != taxCode)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndexStart + i, colE, strCheck09, i + 1);
                        level = 2;
                    }
                    else if (string.IsNullOrEmpty(mstCha) && isNotEmptyRow == true)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndexStart + i, colE, strCheck08);
                        level = 2;
                    }

                    //kiểm tra mẫu số hóa đơn
                    if (string.IsNullOrEmpty(m[9]) && isNotEmptyRow == true)
                    {
                        // m[9] is required on filled rows and is marked in colI, which was cleared
                        // at the start of this row.
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndexStart + i, colI, strCheck08);
                        level = 2;
                    }
                    //kiểm tra tên hàng hóa
                    if (string.IsNullOrEmpty(m[11]) && isNotEmptyRow == true)
                    {
                        // This read of m[11] is the highest index used, so every row needs at
                        // least twelve values.
                        HTKKFile.SetNodeBackGroundPink(sView, rowIndexStart + i, colG, strCheck08);
                        level = 2;
                    }
                }

                // The level is saved for tab 0 and applied at once. Level 1 gives yellow here even
                // over another colour, while the loop in isValidDuLieuTK turns a tab yellow only
                // from white.
                levelWarning[0] = level;
                switch (level)
                {
                    case 2:
                        sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                        break;
                    case 1:
                        sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                        break;
                    default:
                        sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                        break;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Looks up the first static cell info with Controltype "100", then "101". For each one
        /// found, writes the name at its CellTemplate position and the code at its
        /// CellSelectedValue position, both 1-based. Failures are logged only.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {

                //Bind thông tin Tỉnh, Phường Xã
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];

                HTKKCMCCellInfo binfoCell = sheetInfo.StaticCells.Find(x => x.Controltype == "100");

                if (binfoCell != null)
                {
                    sView.Cells[binfoCell.CellTemplate.RowIndex - 1, binfoCell.CellTemplate.ColIndex - 1].Value = PeriodInfo.TenTinh;
                    sView.Cells[binfoCell.CellSelectedValue.RowIndex - 1, binfoCell.CellSelectedValue.ColIndex - 1].Value = PeriodInfo.MaTinh;
                }

                binfoCell = sheetInfo.StaticCells.Find(x => x.Controltype == "101");

                if (binfoCell != null)
                {
                    sView.Cells[binfoCell.CellTemplate.RowIndex - 1, binfoCell.CellTemplate.ColIndex - 1].Value = PeriodInfo.TenXa;
                    sView.Cells[binfoCell.CellSelectedValue.RowIndex - 1, binfoCell.CellSelectedValue.ColIndex - 1].Value = PeriodInfo.MaXa;
                }


            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Depends on the local system clock.
        /// </summary>
        public int GetDefaultYear()
        {
            return DateTime.Now.Year;
        }
    }
}
