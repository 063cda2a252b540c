using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using static TAX.HTKK.Utilities.Core.HTKKFile;


namespace TAX.HTKK.Business
{
    /// <summary>
    /// Form handler for the four sheets of the year-end statement. Cell ids such as "D_12" are
    /// passed to GeneralFunctions.ArrayCellId, whose result is used as [0] = column and [1] = row,
    /// both zero-based. GetValueCustom is always given those plus one, so it takes one-based row
    /// and column. HTKKFile.ColumnLettersToIndex results always have one subtracted before indexing
    /// Cells, so they are one-based.
    /// </summary>
    public class FinancialStatementB01Handler
    {
        #region Auto Bind Data

        /// <summary>
        /// tự bind số liệu cho năm trước và số liệu cho năm trước nếu có
        /// </summary>
        /// <param name="winFpSpread">File mẫu chứa data binding</param>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="HeaderInfo">Header</param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet0 = winFpSpread.Sheets[0];
                int[] tmpCelId = GeneralFunctions.ArrayCellId("D_12");
                string isCheck = GeneralFunctions.GetValueCustom(sheet0, tmpCelId[1] + 1, tmpCelId[0] + 1, "2");
                // Row index 11 is sheet row 12, the row of D_12. R12 is editable only while D12 is
                // ticked.
                sheet0.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(isCheck);
                // The D20 tick box always starts unticked, and the P cells below start locked to
                // match.
                winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("D_20")[1], GeneralFunctions.ArrayCellId("D_20")[0]].Value = false;
                // Zero-based rows 39 to 74, which are sheet rows 40 to 75.
                for (int i = 39; i <= 74; i++)
                {
                    sheet0.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                }
                int[] tmpCellId = GeneralFunctions.ArrayCellId("D_14");
                string isGetCheck = GeneralFunctions.GetValueCustom(sheet0, tmpCellId[1] + 1, tmpCellId[0] + 1, "2");
                // Prior-year figures are loaded on open only when D14 is ticked. Entries already
                // in the W column are kept.
                if (Convert.ToBoolean(isGetCheck))
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, true, true, true);
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
            }
        }

        /// <summary>
        /// tự bind số liệu cho năm trước và số liệu cho năm trước nếu có
        /// </summary>
        /// <param name="winFpSpread">File mẫu chứa data binding</param>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="HeaderInfo">Header</param>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet1 = winFpSpread.Sheets[1];
                winFpSpread.Sheets[1].Cells[GeneralFunctions.ArrayCellId("D_12")[1], GeneralFunctions.ArrayCellId("D_12")[0]].Value = false;
                for (int i = 39; i <= 48; i++)
                {
                    sheet1.Cells[i, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = true;
                }
                int[] tmpCellId = GeneralFunctions.ArrayCellId("D_10");
                string isGetCheck = GeneralFunctions.GetValueCustom(sheet1, tmpCellId[1] + 1, tmpCellId[0] + 1, "2");

                // Loading on open depends on the D10 tick box for sheet 1.
                if (Convert.ToBoolean(isGetCheck))
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, true, true, true);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// tự bind số liệu cho năm trước và số liệu cho năm trước nếu có
        /// </summary>
        /// <param name="winFpSpread">File mẫu chứa data binding</param>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="HeaderInfo">Header</param>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet2 = winFpSpread.Sheets[2];
                // D35 starts unticked, and the P cells at rows 40 to 68 start locked.
                winFpSpread.Sheets[2].Cells[GeneralFunctions.ArrayCellId("D_35")[1], GeneralFunctions.ArrayCellId("D_35")[0]].Value = false;
                for (int i = 39; i <= 67; i++)
                {
                    sheet2.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                }
                int[] tmpCellId = GeneralFunctions.ArrayCellId("D_34");
                string isGetCheck = GeneralFunctions.GetValueCustom(sheet2, tmpCellId[1] + 1, tmpCellId[0] + 1, "2");
                // Loading on open depends on the D34 tick box.
                if (Convert.ToBoolean(isGetCheck))
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, true, true, true);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// tự bind số liệu cho năm trước và số liệu cho năm trước nếu có
        /// </summary>
        /// <param name="winFpSpread">File mẫu chứa data binding</param>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="HeaderInfo">Header</param>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet3 = winFpSpread.Sheets[3];
                // Same start state as sheet 2: D35 unticked and P rows 40 to 68 locked.
                winFpSpread.Sheets[3].Cells[GeneralFunctions.ArrayCellId("D_35")[1], GeneralFunctions.ArrayCellId("D_35")[0]].Value = false;
                for (int i = 39; i <= 67; i++)
                {
                    sheet3.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = true;
                }
                int[] tmpCellId = GeneralFunctions.ArrayCellId("D_34");
                string isGetCheck = GeneralFunctions.GetValueCustom(sheet3, tmpCellId[1] + 1, tmpCellId[0] + 1, "2");
                if (Convert.ToBoolean(isGetCheck))
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, true, true, true);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Event CellChange
		public static void NhapAmDuong(string ctNhapAm, FpSpread winFpSpread, long iRow, long iCol)
        {
            // The key is the column letters, "_", and the one-based row. For example, column 18
            // and row 52 give "R_52". iRow and iCol are therefore one-based, which is why both
            // have one subtracted below.
            string tmp = ColumnIndexToLetters((int)iCol) + "_" + iRow;
            // Only positive values are negated. Zero, negatives and empty cells stay as they are.
            if(Regex.IsMatch(ctNhapAm, "(?<![A-Za-z0-9_])" + Regex.Escape(tmp) + "(?![A-Za-z0-9_])")
                && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value)>0)
            {
                winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
            }
        }

        /// <summary>
        /// Sự kiện kiểm tra mỗi lần click vào ô
        /// </summary>
        /// <param name="winFpSpread">File mẫu chứa data binding</param>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="iRow">mã hàng</param>
        /// <param name="iCol">mã cột</param>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
			// Sheet 0 cells where a positive entry is turned negative.
			string ctNhapAm = "R_52;W_52;R_55;W_55";
			// Acts only when sheet 0 is the active one, since NhapAmDuong reads and writes the
			// active sheet.
			if(winFpSpread.ActiveSheetIndex==0)
            {
				NhapAmDuong(ctNhapAm, winFpSpread, iRow, iCol);
			}
		}

        /// <summary>
        /// Sự kiện kiểm tra mỗi lần click vào ô
        /// </summary>
        /// <param name="winFpSpread">File mẫu chứa data binding</param>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="iRow">mã hàng</param>
        /// <param name="iCol">mã cột</param>
        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
		}

        /// <summary>
        /// Sự kiện kiểm tra mỗi lần click vào ô
        /// </summary>
        /// <param name="winFpSpread">File mẫu chứa data binding</param>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="iRow">mã hàng</param>
        /// <param name="iCol">mã cột</param>
        public static void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            
			// Sheet 2 cells where a positive entry is turned negative.
			string ctNhapAm = "R_47;W_47;R_48;W_48;R_49;W_49;R_54;W_54;R_55;W_55;R_60;W_60;R_61;W_61;R_62;W_62";
			
			// Acts only when sheet 2 is active, because NhapAmDuong works on ActiveSheet.
			if(winFpSpread.ActiveSheetIndex==2)
            {
				NhapAmDuong(ctNhapAm, winFpSpread, iRow, iCol);
			}
        }

        /// <summary>
        /// Sự kiện kiểm tra mỗi lần click vào ô
        /// </summary>
        /// <param name="winFpSpread">File mẫu chứa data binding</param>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="iRow">mã hàng</param>
        /// <param name="iCol">mã cột</param>
        public static void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
			// Sheet 3 cells where a positive entry is turned negative.
			string ctNhapAm = "R_49;W_49;R_54;W_54;R_55;W_55;R_60;W_60;R_61;W_61;R_62;W_62";
			
			// Acts only when sheet 3 is active, because NhapAmDuong works on ActiveSheet.
			if(winFpSpread.ActiveSheetIndex==3)
            {
				NhapAmDuong(ctNhapAm, winFpSpread, iRow, iCol);
			}
        }
        #endregion

        #region Validate

        /// <summary>
        /// validate dữ liệu tokhai
        /// </summary>
        /// <param name="winFpSpread">File mẫu chứa data binding</param>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="HeaderInfo">Header</param>
        /// <param name="levelWarning">cấp độ lỗi</param>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                HTKKCMCTTinChungInfo TTinChung,
                                HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // A sheet is validated only when its SheetInfos entry is present.
                if(ToKhaiInfo.SheetInfos[0] != null)
                  Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[1] != null)
                    Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[2] != null)
                    Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[3] != null)
                    Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);

                
                int i;
                int j;
                foreach (KeyValuePair<int, int> pair in levelWarning)
                {
                    i = pair.Key;
                    j = pair.Value;
                    // Same tab rules as in checkSoNamTruoc, applied per sheet index with the level
                    // taken from levelWarning. Values other than 0, 1 and 2 change nothing.
                    if (j == 2 && winFpSpread.TabStrip[i].BackColor == System.Drawing.Color.Pink)
                    {
                        continue;
                    }
                    if (j == 1 && winFpSpread.TabStrip[i].BackColor == System.Drawing.Color.Yellow)
                    {
                        continue;
                    }
                    if (j == 2 && winFpSpread.TabStrip[i].BackColor != System.Drawing.Color.Pink) { winFpSpread.TabStrip[i].BackColor = System.Drawing.Color.Pink; }
                    else if (j == 1 && winFpSpread.TabStrip[i].BackColor == System.Drawing.Color.White)
                    {
                        winFpSpread.TabStrip[i].BackColor = System.Drawing.Color.Yellow;
                    }
                    else if (j == 0) { winFpSpread.TabStrip[i].BackColor = System.Drawing.Color.White; }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// validate dữ liệu tokhai
        /// </summary>
        /// <param name="winFpSpread">File mẫu chứa data binding</param>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="HeaderInfo">Header</param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                HTKKCMCTTinChungInfo TTinChung,
                                HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 0;
                int levelWarning = 0;
                SheetView sheet0 = winFpSpread.Sheets[0];
                int rowBaoHiemThatNghiep = 12;
                int colNam_2X = HTKKFile.ColumnLettersToIndex("R");
                int colNam_2X1 = HTKKFile.ColumnLettersToIndex("D");
                // When the D12 tick box is set, R12 must be filled. An empty R12 is marked pink
                // with the message from cell E_17, and the level becomes 2.
                if (ConvertHelpers.ConvertToBool(sheet0.Cells[rowBaoHiemThatNghiep - 1, colNam_2X1 - 1].Value))
                {
                    if (string.IsNullOrEmpty(sheet0.Cells[rowBaoHiemThatNghiep - 1, colNam_2X - 1].Text))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet0, rowBaoHiemThatNghiep - 1, colNam_2X - 1, HTKKFile.GetMessage(sheet0, GeneralFunctions.ArrayCellId("E_17")), 0);
                        levelWarning = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet0, rowBaoHiemThatNghiep - 1, colNam_2X - 1, false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet0, rowBaoHiemThatNghiep - 1, colNam_2X - 1, false);
                }
                int[] tmpCellId2 = GeneralFunctions.ArrayCellId("D_14");
                string isGetCheck = GeneralFunctions.GetValueCustom(sheet0, tmpCellId2[1] + 1, tmpCellId2[0] + 1, "2");
                // Runs the prior-year comparison before the tab colour below is applied. That
                // colour can then replace what checkSoNamTruoc set, but white keeps its yellow.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(isGetCheck));
                if (levelWarning == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == System.Drawing.Color.Pink)
                {
                    return;
                }
                else if (levelWarning == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == System.Drawing.Color.Yellow)
                {
                    return;
                }
                if (levelWarning == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != System.Drawing.Color.Pink) { winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Pink; }
                else if (levelWarning == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == System.Drawing.Color.White) winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Yellow;
                else if (levelWarning == 0 && winFpSpread.TabStrip[sheetIndex].BackColor != System.Drawing.Color.Yellow) winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// validate dữ liệu tokhai
        /// </summary>
        /// <param name="winFpSpread">File mẫu chứa data binding</param>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="HeaderInfo">Header</param>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                HTKKCMCTTinChungInfo TTinChung,
                                HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet1 = winFpSpread.Sheets[1];
                int[] tmpCellId2 = GeneralFunctions.ArrayCellId("D_10");
                string isGetCheck = GeneralFunctions.GetValueCustom(sheet1, tmpCellId2[1] + 1, tmpCellId2[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, Convert.ToBoolean(isGetCheck));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// validate dữ liệu tokhai
        /// </summary>
        /// <param name="winFpSpread">File mẫu chứa data binding</param>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="HeaderInfo">Header</param>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                HTKKCMCTTinChungInfo TTinChung,
                                HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet2 = winFpSpread.Sheets[2];
                int[] tmpCellId2 = GeneralFunctions.ArrayCellId("D_34");
                string isGetCheck = GeneralFunctions.GetValueCustom(sheet2, tmpCellId2[1] + 1, tmpCellId2[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, Convert.ToBoolean(isGetCheck));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// validate dữ liệu tokhai
        /// </summary>
        /// <param name="winFpSpread">File mẫu chứa data binding</param>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="HeaderInfo">Header</param>
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                HTKKCMCTTinChungInfo TTinChung,
                                HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheet3 = winFpSpread.Sheets[3];
                int[] tmpCellId2 = GeneralFunctions.ArrayCellId("D_34");
                string isGetCheck = GeneralFunctions.GetValueCustom(sheet3, tmpCellId2[1] + 1, tmpCellId2[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, Convert.ToBoolean(isGetCheck));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region Event ButtonClick

        /// <summary>
        /// Sự kiện click vào các nút button để activate các ô
        /// </summary>
        /// <param name="winFpSpread">File mẫu chứa data binding</param>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="HeaderInfo">Header</param>
        /// <param name="idxRow">mã hàng</param>
        /// <param name="idxCol">mã cột</param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                HTKKCMCTTinChungInfo TTinChung,
                                HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            SheetView sheet0 = winFpSpread.Sheets[0];
            int[] tmpCellId = GeneralFunctions.ArrayCellId("D_12");
            string isCheck2 = GeneralFunctions.GetValueCustom(sheet0, tmpCellId[1] + 1, tmpCellId[0] + 1, "2");
            // Acts only when the clicked cell is D12 itself. Unticking locks R12 and clears both
            // R12 and AD12.
            if (idxCol == tmpCellId[0] && idxRow == tmpCellId[1])
            {
                sheet0.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Locked = !Convert.ToBoolean(isCheck2);
                if (!Convert.ToBoolean(isCheck2))
                    sheet0.Cells[11, HTKKFile.ColumnLettersToIndex("R") - 1].Text = "";
                if (!Convert.ToBoolean(isCheck2))
                    sheet0.Cells[11, HTKKFile.ColumnLettersToIndex("AD") - 1].Text = "";
            }

            int[] tmpCellId1 = GeneralFunctions.ArrayCellId("D_14");
            string isGetCheck = GeneralFunctions.GetValueCustom(sheet0, tmpCellId1[1] + 1, tmpCellId1[0] + 1, "2");

            // A click on D14 reloads prior-year figures. An unticked box resets column W to 0.
            if (idxCol == tmpCellId1[0] && idxRow == tmpCellId1[1])
            {
                getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, Convert.ToBoolean(isGetCheck), true);
            }

            
            int[] tmpCellId3 = GeneralFunctions.ArrayCellId("D_20");
            string isCheck = GeneralFunctions.GetValueCustom(sheet0, tmpCellId3[1] + 1, tmpCellId3[0] + 1, "2");
            if (idxCol == tmpCellId3[0] && idxRow == tmpCellId3[1])
            {
                // Zero-based rows 39 to 73. Sheet row 59, from i + 1, is skipped and keeps its
                // lock state.
                for (int i = 39; i < 74; i++)
                {
                    List<int> lstCheck = new List<int>() { 59 };
                    if (lstCheck.Contains(i + 1)) { continue; }
                    sheet0.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(isCheck);
                }
            }
        }

        /// <summary>
        /// Lấy dữ liệu số kỳ trước
        /// </summary>
        /// <param name="winFpSpread">File mẫu chứa data binding</param>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="HeaderInfo">Header</param>
        /// <param name="sheetIndex">Sheet Number</param>
        /// <param name="isReadDataFile">true read data from file and false otherwise</param>
        /// <param name="isCheckLayDl">Doc dữ liệu từ file hay không</param>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                HTKKCMCTTinChungInfo TTinChung,
                                HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool isCheckLayDl, bool callIsCheck)
        {
            // Copies prior-year figures into the current sheet. isReadDataFile is true when called
            // from AutoBind and false from a button click. isCheckLayDl is the state of the
            // sheet's "take prior period" tick box.
            try
            {
                List<string> lstPathFile = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string pathFileLast = lstPathFile[0];
                string pathFileCurrent = pathFileLast;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int colNumber_SNYC = 0;
                int colNumber_SNYCXBC = 0;
                int colNumber_SKT = 0;
                // The column layout differs per sheet. Sheets 0, 2 and 3 read R and write to W and
                // AD. Sheet 1 reads J and writes to K and N. Any other index leaves all three
                // columns at 0, so nothing matches and nothing is written.
                switch (sheetIndex)
                {
                    case 0:
                    case 2:
                    case 3:
                        pathFileCurrent = pathFileLast;
                        colNumber_SNYC = HTKKFile.ColumnLettersToIndex("R");
                        colNumber_SNYCXBC = HTKKFile.ColumnLettersToIndex("W");
                        colNumber_SKT = HTKKFile.ColumnLettersToIndex("AD");
                        break;
                    case 1:
                        pathFileCurrent = pathFileLast;
                        colNumber_SNYC = HTKKFile.ColumnLettersToIndex("J");
                        colNumber_SNYCXBC = HTKKFile.ColumnLettersToIndex("K");
                        colNumber_SKT = HTKKFile.ColumnLettersToIndex("N");
                        break;
                }


                HTKKCMCSheetInfo previousPeriodInfo;
                // The file is read only when it exists and the tick box is set. Otherwise the else
                // branch runs instead.
                if (File.Exists(pathFileCurrent) && isCheckLayDl)
                {
                    previousPeriodInfo = new HTKKCMCSheetInfo();
                    previousPeriodInfo.GetDetailSheetInfo(pathFileCurrent);
                    // Starts at 1, so StaticCells[0] is never copied.
                    for (int i = 1; i < previousPeriodInfo.StaticCells.Count; i++)
                    {
                        // Only cells from the prior file's SNYC column are used. Each value goes
                        // to the same row of the current sheet, and RowIndex is one-based.
                        if (previousPeriodInfo.StaticCells[i].CellTemplate.ColIndex == colNumber_SNYC)
                        {
                            sheet.Cells[previousPeriodInfo.StaticCells[i].CellTemplate.RowIndex - 1, colNumber_SKT - 1].Value = ConvertHelpers.ConvertToDouble(previousPeriodInfo.StaticCells[i].Value);
                            // On a button click the prior value is also put into the SNYCXBC
                            // column. On AutoBind it is not, so entries already there survive
                            // loading.
                            if (!isReadDataFile)
                            {
                                sheet.Cells[previousPeriodInfo.StaticCells[i].CellTemplate.RowIndex - 1, colNumber_SNYCXBC - 1].Value = ConvertHelpers.ConvertToDouble(previousPeriodInfo.StaticCells[i].Value);
                            }
                        }
                    }
                }
                else
                {
                    // No file, or the box is unticked. On a button click, every SNYCXBC cell on a
                    // row that has an SNYC static cell is reset to 0. The SKT column keeps
                    // whatever it held.
                    for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == colNumber_SNYC)
                        {
                            if (!isReadDataFile)
                            {
                                sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, colNumber_SNYCXBC - 1].Value = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a missing path list or a bad file leaves the
                // sheet partly filled without stopping the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sự kiện click vào các nút button để activate các ô
        /// </summary>
        /// <param name="winFpSpread">File mẫu chứa data binding</param>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="HeaderInfo">Header</param>
        /// <param name="idxRow">mã hàng</param>
        /// <param name="idxCol">mã cột</param>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                  HTKKCMCTTinChungInfo TTinChung,
                                  HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            SheetView sheet1 = winFpSpread.Sheets[1];
            int[] tmpCellId = GeneralFunctions.ArrayCellId("D_10");
            string isCheck = GeneralFunctions.GetValueCustom(sheet1, tmpCellId[1] + 1, tmpCellId[0] + 1, "2");

            // A click on D10 reloads or zeroes sheet 1's prior-year columns.
            if (idxCol == tmpCellId[0] && idxRow == tmpCellId[1])
            {
                getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, Convert.ToBoolean(isCheck), true);
            }

            int[] tmpCellId1 = GeneralFunctions.ArrayCellId("D_12");
            string isCheck1 = GeneralFunctions.GetValueCustom(sheet1, tmpCellId1[1] + 1, tmpCellId1[0] + 1, "2");
            if (idxCol == tmpCellId1[0] && idxRow == tmpCellId1[1])
            {
                // Zero-based rows 22 to 48. Sheet rows 32, 36 and 40 are left as they are.
                for (int i = 22; i <= 48; i++)
                {
                    List<int> lstCheck = new List<int>() { 32, 36, 40 };
                    if (lstCheck.Contains(i + 1)) { continue; }
                    sheet1.Cells[i, HTKKFile.ColumnLettersToIndex("I") - 1].Locked = !Convert.ToBoolean(isCheck1);
                }
            }
        }

        /// <summary>
        /// Sự kiện click vào các nút button để activate các ô
        /// </summary>
        /// <param name="winFpSpread">File mẫu chứa data binding</param>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="HeaderInfo">Header</param>
        /// <param name="idxRow">mã hàng</param>
        /// <param name="idxCol">mã cột</param>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                  HTKKCMCTTinChungInfo TTinChung,
                                  HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            SheetView sheet2 = winFpSpread.Sheets[2];
            int[] tmpCellId = GeneralFunctions.ArrayCellId("D_34");
            string isCheck = GeneralFunctions.GetValueCustom(sheet2, tmpCellId[1] + 1, tmpCellId[0] + 1, "2");

            // A click on D34 reloads or zeroes sheet 2's prior-year columns.
            if (idxCol == tmpCellId[0] && idxRow == tmpCellId[1])
            {
                getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, Convert.ToBoolean(isCheck), true);
            }

            int[] tmpCellId1 = GeneralFunctions.ArrayCellId("D_35");
            string isCheck1 = GeneralFunctions.GetValueCustom(sheet2, tmpCellId1[1] + 1, tmpCellId1[0] + 1, "2");
            if (idxCol == tmpCellId1[0] && idxRow == tmpCellId1[1])
            {
                for (int i = 39; i <= 67; i++)
                {
                    // Sheet rows 51 and 57 are left as they are when D35 toggles.
                    List<int> lstCheck = new List<int>() { 51, 57 };
                    if (lstCheck.Contains(i + 1)) { continue; }
                    sheet2.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(isCheck1);
                }
            }
        }

        /// <summary>
        /// Sự kiện click vào các nút button để activate các ô
        /// </summary>
        /// <param name="winFpSpread">File mẫu chứa data binding</param>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="HeaderInfo">Header</param>
        /// <param name="idxRow">mã hàng</param>
        /// <param name="idxCol">mã cột</param>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                  HTKKCMCTTinChungInfo TTinChung,
                                  HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            SheetView sheet3 = winFpSpread.Sheets[3];
            int[] tmpCellId = GeneralFunctions.ArrayCellId("D_34");
            string isCheck = GeneralFunctions.GetValueCustom(sheet3, tmpCellId[1] + 1, tmpCellId[0] + 1, "2");

            // A click on D34 reloads or zeroes sheet 3's prior-year columns.
            if (idxCol == tmpCellId[0] && idxRow == tmpCellId[1])
            {
                getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, false, Convert.ToBoolean(isCheck), true);
            }

            int[] tmpCellId1 = GeneralFunctions.ArrayCellId("D_35");
            string isCheck1 = GeneralFunctions.GetValueCustom(sheet3, tmpCellId1[1] + 1, tmpCellId1[0] + 1, "2");
            if (idxCol == tmpCellId1[0] && idxRow == tmpCellId1[1])
            {
                for (int i = 39; i <= 67; i++)
                {
                    // Sheet rows 41, 51 and 57 are left as they are when D35 toggles.
                    List<int> lstCheck = new List<int>() { 41, 51, 57 };
                    if (lstCheck.Contains(i + 1)) { continue; }
                    sheet3.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(isCheck1);
                }
            }
        }

        /// <summary>
        /// lấy file data kỳ trước
        /// </summary>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="HeaderInfo">Header</param>
        /// <param name="sheetIndex">Số sheet</param>
        /// <returns>Danh sách đường dẫn file dữ liệu</returns>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            // Callers always read element [0]. When an exception empties this list, that read
            // throws in the caller.
            List<string> lstRes = new List<string>();
            try
            {
                string lastFIlePath = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string sTuNgay = "";
                string sDenNgay = "";
                // With either period date missing, the bare DataFile path is returned with no
                // year, dates or ".xml" added.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    lstRes.Add(lastFIlePath);
                    return lstRes;
                }
                sTuNgay = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1);
                // Builds the prior-year date key from a "dd/MM/yyyy" string: the day and month are
                // kept and the year is lowered by one. For example, "01/01/2024" gives "0101" +
                // "2023" = "01012023", and "31/12/2024" gives "31122023". A date with fewer than
                // three parts makes Split(...)[2] throw, and the catch below then returns the list
                // still empty.
                sDenNgay = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1);
                // Final name is DataFile_<Nam-1>_<from>_<to>_<VersionXML without '.' or '_'>.xml
                // under DATAFILES\mst. A Nam of 2024 gives 2023 in this slot. An unreadable Nam
                // becomes 0 and so gives -1.
                lastFIlePath = lastFIlePath + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1) + "_" + sTuNgay + "_" + sDenNgay + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                lstRes.Add(lastFIlePath);
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so a failure here leaves the returned list
                // empty.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return lstRes;
        }

        /// <summary>
        /// kiểm tra số năm trước
        /// </summary>
        /// <param name="winFpSpread">File mẫu chứa data binding</param>
        /// <param name="ToKhaiInfo">Thông tin file</param>
        /// <param name="TTinChung">Thông tin đơn vị</param>
        /// <param name="PeriodInfo">Kỳ tính thuế</param>
        /// <param name="HeaderInfo">Header</param>
        /// <param name="sheetIndex">số sheet</param>
        /// <param name="isCheck">true if check, false otherwise</param>
        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                HTKKCMCTTinChungInfo TTinChung,
                                HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
        {

            // Marks SNYCXBC cells yellow when they differ from the SKT figure, then recolours the
            // sheet tab. This method only ever raises levelWarning to 1.
            try
            {
                int levelWarning = 0;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                List<string> lstPathFile = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                int colNumber_SNYC = 0;
                int colNumber_SNYCXBC = 0;
                int colNumber_SKT = 0;
                string msgSheet = "";
                if (sheetIndex == 0)
                {
                    colNumber_SNYC = HTKKFile.ColumnLettersToIndex("R");
                    colNumber_SNYCXBC = HTKKFile.ColumnLettersToIndex("W");
                    colNumber_SKT = HTKKFile.ColumnLettersToIndex("AD");
                    // The message text comes from the last sheet: row 29 of column E for sheet 0,
                    // and row 24 of column E for sheets 1 to 3.
                    msgSheet = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[28, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                }
                else if (sheetIndex == 2 || sheetIndex == 3)
                {
                    colNumber_SNYC = HTKKFile.ColumnLettersToIndex("R");
                    colNumber_SNYCXBC = HTKKFile.ColumnLettersToIndex("W");
                    colNumber_SKT = HTKKFile.ColumnLettersToIndex("AD");
                    msgSheet = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                }
                else if (sheetIndex == 1)
                {
                    colNumber_SNYC = HTKKFile.ColumnLettersToIndex("J");
                    colNumber_SNYCXBC = HTKKFile.ColumnLettersToIndex("K");
                    colNumber_SKT = HTKKFile.ColumnLettersToIndex("N");
                    msgSheet = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                }

                HTKKCMCSheetInfo currSheet = ToKhaiInfo.SheetInfos[sheetIndex];
                for (int i = 1; i < currSheet.StaticCells.Count; i++)
                {
                    // With no prior-year file, no cell is checked or cleared. levelWarning then
                    // stays 0 and the tab is set to white.
                    if (File.Exists(lstPathFile[0]))
                    {
                        // Locked SNYCXBC cells are skipped and keep any earlier mark.
                        if (currSheet.StaticCells[i].CellTemplate.ColIndex == colNumber_SNYCXBC && !sheet.Cells[currSheet.StaticCells[i].CellTemplate.RowIndex - 1, colNumber_SNYCXBC - 1].Locked)
                        {
                            string donvi_SNYC = GeneralFunctions.GetValueCustom(sheet, currSheet.StaticCells[i].CellTemplate.RowIndex, colNumber_SNYCXBC, "NumberCellType");
                            object donvi_SKT = sheet.Cells[currSheet.StaticCells[i].CellTemplate.RowIndex - 1, colNumber_SKT - 1].Value;
                            // Values are compared as doubles, so an empty cell counts as 0 and
                            // matches a 0 in SKT. With isCheck false, every unlocked cell has its
                            // mark removed.
                            if (ConvertHelpers.ConvertToDouble(donvi_SNYC) != ConvertHelpers.ConvertToDouble(donvi_SKT) && isCheck)
                            {
                                // A cell already pink keeps its stronger error mark and does not
                                // raise the level.
                                if (sheet.Cells[currSheet.StaticCells[i].CellTemplate.RowIndex - 1, colNumber_SNYCXBC - 1].BackColor != System.Drawing.Color.Pink)
                                {
                                    levelWarning = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheet, currSheet.StaticCells[i].CellTemplate.RowIndex - 1, colNumber_SNYCXBC - 1, msgSheet);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, currSheet.StaticCells[i].CellTemplate.RowIndex - 1, colNumber_SNYCXBC - 1, false);
                            }
                        }
                    }
                }
                // Tab colour rules: pink is never downgraded, and yellow is only set over white.
                // Level 0 resets the tab to white, which can clear a pink tab set by an earlier
                // check.
                if (levelWarning == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == System.Drawing.Color.Pink)
                {
                    return;
                }
                else if (levelWarning == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == System.Drawing.Color.Yellow)
                {
                    return;
                }
                if (levelWarning == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != System.Drawing.Color.Pink) { winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Pink; }
                else if (levelWarning == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == System.Drawing.Color.White) winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Yellow;
                else if (levelWarning == 0) winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        #endregion
    }
}
