using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Drawing;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
	partial class DirectRefundForm
	{
		#region variables

		/// <summary>
		/// ID(key) của ô kê khai số đề nghị hoàn
		/// </summary>
		string cellId_SoDeNghiHoan = "H_6";

        /// <summary>
        /// ID(key) của ô kê khai hoàn trước kiểm tra sau
        /// </summary>
        string cellId_HTTruocKTSau = "S_8";

        /// <summary>
        /// ID(key) của ô kê khai kiểm tra trước hoàn sau
        /// </summary>
        string cellId_KTTruocHTSau = "S_10";

        /// <summary>
        /// ID(key) của ô kê khai loại hoàn trả
        /// </summary>
        string cellId_LoaiHT = "L_12";

        /// <summary>
        /// ID(key) của ô kê khai cơ quan thuế cấp cục
        /// </summary>
        string cellId_CQTCuc = "L_14";

        /// <summary>
        /// ID(key) của ô kê khai cơ quan thuế cấp chi cục
        /// </summary>
        string cellId_CQTChiCuc = "L_14";

        /// <summary>
        /// ID(key) của ô kê khai Lý do đề nghị hoàn trả
        /// </summary>
        string cellId_LyDoHT = "J_23";

        /// <summary>
        /// ID(key) của ô kê khai mã loại hoàn trả
        /// </summary>
        string cellId_MaLoaiHT = "BD_12";

        /// <summary>
        /// ID(key) của ô kê khai Kỳ kê khai tháng
        /// </summary>
        string cellId_KeKhai_Thang = "E_17";

        /// <summary>
        /// ID(key) của ô kê khai Kỳ kê khai Quý
        /// </summary>
        string cellId_KeKhai_Quy = "K_17";

        /// <summary>
        /// ID(key) của ô kê khai Kỳ kê khai từ
        /// </summary>
        string cellId_KeKhai_Tu = "G_19";

        /// <summary>
        /// ID(key) của ô kê khai Kỳ kê khai từ Năm
        /// </summary>
        string cellId_KeKhai_Tu_Nam = "J_19";

        /// <summary>
        /// ID(key) của ô kê khai Kỳ kê khai đến
        /// </summary>
        string cellId_KeKhai_Den = "G_21";

        /// <summary>
        /// ID(key) của ô kê khai Kỳ kê khai đến Năm
        /// </summary>
        string cellId_KeKhai_Den_Nam = "J_21";

        /// <summary>
        /// ID(key) của ô kê khai Số tiền đề  nghị hoàn
        /// </summary>
        string cellId_SoTienDeNghiHoan = "AA_70";

        /// <summary>
        /// ID(key) của ô kê khai tổng số tiền bằng chữ
        /// </summary>
        string cellId_TongTienNSNN_BangChu = "L_84";

        /// <summary>
        /// ID(key) của ô kê khai số tiền hoàn trả theo kết quả kiểm tra
        /// </summary>
        string cellId_TongTienHoanTra_BangChu = "Z_86";

        /// <summary>
        /// ID(key) của ô kê khai Tên CĐT DADT
        /// </summary>
        string cellId_TenChuDADT = "J_61";

        /// <summary>
        /// ID(key) của ô kê khai mã số thuế dự án đầu tư
        /// </summary>
        string cellId_MSTDADT = "J_63";

        /// <summary>
        /// ID(key) của ô kê khai Tên DADT
        /// </summary>
        string cellId_TenDADT = "J_57";

        /// <summary>
        /// ID(key) của ô kê khai Ngày hoàn thành đưa vào sử dụng
        /// </summary>
        string cellId_NgayHoanThanhDADT = "AX_73";

        /// <summary>
        /// ID(key) của ô kê khai Địa chỉ DADT
        /// </summary>
        string cellId_DiaChiDADT = "J_59";

        /// <summary>
        /// ID(key) của ô kê khai Số DADT
        /// </summary>
        string cellId_SoDADT = "J_67";

        /// <summary>
        /// ID(key) của ô kê khai Ngày DADT
        /// </summary>
        string cellId_NgayDADT = "J_69";

        /// <summary>
        /// ID(key) của ô kê khai Cơ quan ban hành DADT
        /// </summary>
        string cellId_CoQuanBHDADT = "J_71";

        /// <summary>
        /// Dòng của ô kê khai Ngày ký
        /// </summary>
        int idxRowNgayKy = 73;

        /// <summary>
        /// ID(key) của ô kê khai cơ quan thuế cấp cục
        /// </summary>
        int[] cellCQTCapCuc = GeneralFunctions.ArrayCellId("J_53");

        /// <summary>
        /// ID(key) của ô kê khai mã cơ quan thuế cấp cục
        /// </summary>
        int[] cellCQTMaCapCuc = GeneralFunctions.ArrayCellId("AX_53");

        /// <summary>
        /// ID(key) của ô kê khai cơ quan thuế cấp chi cục
        /// </summary>
        int[] cellCQTChiCuc = GeneralFunctions.ArrayCellId("AA_53");

        /// <summary>
        /// ID(key) của ô kê khai mã cơ quan thuế cấp chi cục
        /// </summary>
        int[] cellCQTMaChiCuc = GeneralFunctions.ArrayCellId("AY_53");

        /// <summary>
        /// Mã hoàn xuất khẩu
        /// </summary>
        string maHoanXuatKhau = "0002";

        /// <summary>
        /// Mã loại hình hoàn dự án đầu tư
        /// </summary>
        string maHoanDuAnDT = "0039";

        /// <summary>
        /// Loại combobox cho Quý
        /// </summary>
        ComboBoxCellType comboQuy = new ComboBoxCellType();

        /// <summary>
        /// Loại combobox cho Tháng
        /// </summary>
        ComboBoxCellType comboThang = new ComboBoxCellType();

		#endregion variables

		#region common function

		/// <summary>
		/// Kiểm tra dữ liệu các dòng của sheet 5
		/// </summary>
        public void Validate_3b(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
			try
			{

			FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[4];

            HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[4];
            if (sheetInfo == null)
                return;

            int levelTb = 0;
            // TryGetValue leaves levelTb at 0 when sheet 4 has no entry. Otherwise the level set
            // by earlier checks is kept. This loop only ever raises it to 2, so the tab colour
            // also reflects warnings found before this method ran.
            levelWarning.TryGetValue(4, out levelTb); 

            HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
            // The template start row is taken as one-based, so one is subtracted to get the
            // sheet's zero-based row. For example, a start of 12 gives row index 11 for the first
            // detail row.
            int startRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
            for (int rowIdx = 0; rowIdx < tableInfo.RowsValues.Count; rowIdx++)
            {
                // Every column letter is converted and then reduced by one so it indexes the
                // sheet's zero-based columns, the same way the row offset is handled.
                string temp6 = ConvertHelpers.ToStringOrDefault(sheet.Cells[startRow + rowIdx, HTKKFile.ColumnLettersToIndex("G") - 1].Value, "");
                string temp7 = ConvertHelpers.ToStringOrDefault(sheet.Cells[startRow + rowIdx, HTKKFile.ColumnLettersToIndex("J") - 1].Value, "");
                string temp8 = ConvertHelpers.ToStringOrDefault(sheet.Cells[startRow + rowIdx, HTKKFile.ColumnLettersToIndex("M") - 1].Value, "");

                // P and S are read through Text, not Value, so the date check works on the string
                // as displayed. ParseExact below then needs exactly the dd/MM/yyyy form.
                string temp9 = sheet.Cells[startRow + rowIdx, HTKKFile.ColumnLettersToIndex("P") - 1].Text;
                string temp10 = sheet.Cells[startRow + rowIdx, HTKKFile.ColumnLettersToIndex("S") - 1].Text;

                string temp11 = ConvertHelpers.ToStringOrDefault(sheet.Cells[startRow + rowIdx, HTKKFile.ColumnLettersToIndex("V") - 1].Value, "");
                string temp12 = ConvertHelpers.ToStringOrDefault(sheet.Cells[startRow + rowIdx, HTKKFile.ColumnLettersToIndex("Y") - 1].Value, "");
                string temp13 = ConvertHelpers.ToStringOrDefault(sheet.Cells[startRow + rowIdx, HTKKFile.ColumnLettersToIndex("AB") - 1].Value, "");
                string temp14 = ConvertHelpers.ToStringOrDefault(sheet.Cells[startRow + rowIdx, HTKKFile.ColumnLettersToIndex("AE") - 1].Value, "");

                // Convert.ToInt64 turns a null cell value into 0, so an empty amount cell is
                // treated the same as a zero amount. A value that cannot be converted throws, and
                // the exception is logged and rethrown.
                long temp15 = Convert.ToInt64(sheet.Cells[startRow + rowIdx, HTKKFile.ColumnLettersToIndex("AH") - 1].Value);
                long temp16 = Convert.ToInt64(sheet.Cells[startRow + rowIdx, HTKKFile.ColumnLettersToIndex("AK") - 1].Value);

                #region remove all validations
                // Earlier marks on every checked cell are cleared before the row is checked again.
                // Without this, a cell the user has since corrected would stay pink.
                HTKKFile.RemoveValidate(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("G") - 1, false);
                HTKKFile.RemoveValidate(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("J") - 1, false);
                HTKKFile.RemoveValidate(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("M") - 1, false);

                HTKKFile.RemoveValidate(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("P") - 1, false);
                HTKKFile.RemoveValidate(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("S") - 1, false);

                HTKKFile.RemoveValidate(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                HTKKFile.RemoveValidate(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                HTKKFile.RemoveValidate(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                HTKKFile.RemoveValidate(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("AE") - 1, false);

                HTKKFile.RemoveValidate(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("AH") - 1, false);
                HTKKFile.RemoveValidate(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("AK") - 1, false);
                #endregion
  
                
                #region red warning
                // A required text cell that is null or empty is marked pink with the message from
                // E_15, and the sheet level becomes 2.
                if (ConvertHelpers.IsNulOrEmpty(temp6))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("G") - 1,
                        HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_15")), 0);
                    levelTb = 2;
                }

                if (ConvertHelpers.IsNulOrEmpty(temp7))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("J") - 1,
                        HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_15")), 0);
                    levelTb = 2;
                }

                if (ConvertHelpers.IsNulOrEmpty(temp8))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("M") - 1,
                        HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_15")), 0);
                    levelTb = 2;
                }

                if (!ConvertHelpers.IsNulOrEmpty(temp9))
                {
                    // Now includes the time of day, while the parsed date falls at midnight. A
                    // date equal to today therefore never counts as being in the future.
                    DateTime toDay = System.DateTime.Now;

                    // Text that is not in dd/MM/yyyy form makes ParseExact throw a
                    // FormatException. This ends validation of the whole sheet, and the tab colour
                    // is not updated.
                    DateTime getDate = DateTime.ParseExact(temp9, "dd/MM/yyyy", null);
                    if (getDate > toDay)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("P") - 1,
                           HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_73")), 0);
                           levelTb = 2;
                    }
                }
                else
                {
                    // An empty date gets the required-field message (E_15), not the future-date
                    // message (E_73).
                    HTKKFile.SetNodeBackGroundPink(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("P") - 1,
                       HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_15")), 0);
                    levelTb = 2;
                }


                if (ConvertHelpers.IsNulOrEmpty(temp10))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("S") - 1,
                        HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_15")), 0);
                    levelTb = 2;
                }

                if (ConvertHelpers.IsNulOrEmpty(temp11))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("V") - 1,
                        HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_15")), 0);
                    levelTb = 2;
                }

                if (ConvertHelpers.IsNulOrEmpty(temp12))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("Y") - 1,
                        HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_15")), 0);
                    levelTb = 2;
                }

                if (ConvertHelpers.IsNulOrEmpty(temp13))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("AB") - 1,
                        HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_15")), 0);
                    levelTb = 2;
                }

                if (ConvertHelpers.IsNulOrEmpty(temp14))
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("AE") - 1,
                        HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_15")), 0);
                    levelTb = 2;
                }

                // A zero amount, including an empty cell, is marked with the E_84 message.
                if (temp15 == 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("AH") - 1,
                        HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_84")), 0);
                    levelTb = 2;
                }

                if (temp16 == 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("AK") - 1,
                        HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_84")), 0);
                    levelTb = 2;
                }
                // This comparison runs even when AK is already marked as zero. If both amounts are
                // zero, no E_87 mark is added, because 0 > 0 is false. If AK exceeds AH, the E_87
                // mark is applied after any E_84 mark on the same cell.
                if (temp16 > temp15)
                {
                    HTKKFile.SetNodeBackGroundPink(sheet, startRow + rowIdx, HTKKFile.ColumnLettersToIndex("AK") - 1,
                           HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_87")), 0);
                    levelTb = 2;
                }
              
                #endregion red warning


            }
            // Level 2 means a blocking error (pink) and 1 means a warning (yellow). Any other
            // value, including 0, resets the tab to white.
            if (levelTb == 2)
                winFpSpread.TabStrip[4].BackColor = Color.Pink;
            else if (levelTb == 1)
                winFpSpread.TabStrip[4].BackColor = Color.Yellow;
            else
                winFpSpread.TabStrip[4].BackColor = Color.White;
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
        }

		/// <summary>
		/// Lấy danh sách tên trong danh mục theo loại hoàn trả
		/// </summary>
        public List<string> GetDM(string fileDmThue, string loaiHT)
        {
            try
            {
                List<string> maQuanHuys = new List<string>();
                XmlDocument doc = new XmlDocument();
                // With no resolver, no external DTDs or entities are fetched while the list is
                // loaded.
                doc.XmlResolver = null;
                // A missing file returns null, while a file with no matching items returns an
                // empty list. Callers must handle both cases.
                if (!File.Exists(fileDmThue))
                    return null;
                doc.Load(fileDmThue);
                XmlNodeList nodes = doc.GetElementsByTagName("Item");
                foreach (XmlNode node in nodes)
                {
                    // Each item's Value attribute holds fields separated by "###". Field 0 is
                    // compared with loaiHT, and field 2 is the name that gets collected. An item
                    // without a Value attribute, or a matching item with fewer than three fields,
                    // throws. The catch then returns null for the whole list.
                    string nodeVal = node.Attributes["Value"].Value;
                    string[] ArrTmp = Regex.Split(nodeVal, "###");
                    string nodeVal1 = ArrTmp[0];
                    string GetName = "";
                    // The comparison is ordinal and case-sensitive. Duplicate names are added as
                    // many times as they appear.
                    if (nodeVal1 == loaiHT)
                    {
                        GetName = ArrTmp[2];
                        maQuanHuys.Add(GetName);
                    }

                }
                return maQuanHuys;
            }
            catch (Exception ex)
            {

                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Tìm tt theo mã dự án
        /// </summary>
        private string[] getTTDuAnDT(string maDADT,HTKKHeaderInfo headerInfo)
        {
            try
            {
                // The project list is kept in a folder named after the taxpayer's tax code, under
                // the data-files folder.
                string fileDmDuan = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                string filepath = fileDmDuan + "\\DK_Ma_du_an_DT_100.xml";
                if (File.Exists(filepath))
                {
                    XmlDataDocument doc = new XmlDataDocument();
                    doc.XmlResolver = null;
                    // The stream is opened read-only and closed as soon as Load returns.
                    using (FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read))
                    {
                        doc.Load(fs);
                    }
                    // Each RowData element's inner text is a "###"-separated record, and field 1
                    // holds the project code.
                    XmlNodeList node = doc.GetElementsByTagName("RowData");
                    foreach (XmlNode nd in node)
                    {
                        string temp = nd.InnerText;
                        string[] ArrTmp = Regex.Split(temp, "###");
                        // The first matching row is returned with all of its fields. The result is
                        // null when the file is missing or no row matches. A row with fewer than
                        // two fields throws, and the exception is logged and rethrown.
                        if (ArrTmp[1] == maDADT)
                        {
                            return ArrTmp;
                        }
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
		
		/// <summary>
		/// Đánh số thứ tự mặt hàng sau khi nhập dữ liệu từ Excel
		/// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
		{
            try
			{
				#region DataBinding
				// Automatic calculation is turned off while the numbering cells are written, and
				// turned back on after the loop.
				winFpSpread.ActiveSheet.AutoCalculation = false;
                int idxSheet = winFpSpread.ActiveSheetIndex;

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxSheet];
				HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
				int startRow = tableInfo.Location.DataLocationTemplateRowStart;
                SheetView sheet = winFpSpread.ActiveSheet;//set sheet hiện tại để gán dữ liệu
                /*thêm stt mặt hàng*/
                if (idxSheet == 1 || idxSheet == 2)
                {
                    int colSTTStart = HTKKFile.ColumnLettersToIndex("D") - 1 ;
                    int rowSTTStart = startRow - 1;
                    StyleInfo styleInfo = new StyleInfo();
                    // The style of the first data row's number cell is captured once. It is then
                    // reapplied to every numbered row, so rows added by the import look the same
                    // as the template row.
                    sheet.GetStyleInfo(startRow - 1, colSTTStart, styleInfo);

                    // Rows are numbered 1 to n in the order they appear, where n is the number of
                    // table rows. For example, three rows get 1, 2 and 3 in column D.
                    for (int rowIndex = 0; rowIndex < tableInfo.RowsValues.Count; rowIndex++)
                    {
                        Cell curCell = sheet.Cells[rowSTTStart + rowIndex, colSTTStart];
                        curCell.Text = (rowIndex + 1).ToString();
                        sheet.SetStyleInfo(rowSTTStart + rowIndex, colSTTStart, styleInfo);//set lại style
                    }
                }
                winFpSpread.ActiveSheet.AutoCalculation = true;
				#endregion databinding
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				throw ex;
			}
		}
		
		/// <summary>
		/// Đánh lại số thứ tự mặt hàng của sheet hiện tại
		/// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                int idxSheet = winFpSpread.ActiveSheetIndex;

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxSheet];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int startRow = tableInfo.Location.DataLocationTemplateRowStart;
                SheetView sheet = winFpSpread.ActiveSheet;//set sheet hiện tại để gán dữ liệu

                //Đánh lại stt mặt hàng
                int colSTTStart = HTKKFile.ColumnLettersToIndex("D") - 1;
                // The template start row is one-based, so the first number is written one row
                // above it in zero-based terms.
                int rowSTTStart = startRow - 1;
                StyleInfo styleInfo = new StyleInfo();
                sheet.GetStyleInfo(startRow - 1, colSTTStart, styleInfo);

                // Numbers are rewritten from 1 on every call. Gaps left by deleted rows disappear,
                // and calling again gives the same result.
                for (int rowIndex = 0; rowIndex < tableInfo.RowsValues.Count; rowIndex++)
                {
                    Cell curCell = sheet.Cells[rowSTTStart + rowIndex, colSTTStart];
                    curCell.Text = (rowIndex + 1).ToString();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

		#region clears
		/// <summary>
		/// Đánh lại số thứ tự mặt hàng của sheet hiện tại
		/// </summary>
        public void ClearData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                int idxSheet = winFpSpread.ActiveSheetIndex;

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[idxSheet];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                int startRow = tableInfo.Location.DataLocationTemplateRowStart;
                SheetView sheet = winFpSpread.ActiveSheet;//set sheet hiện tại để gán dữ liệu

                //Đánh lại stt mặt hàng
                int colSTTStart = HTKKFile.ColumnLettersToIndex("D") - 1;
                int rowSTTStart = startRow - 1;
                StyleInfo styleInfo = new StyleInfo();
                sheet.GetStyleInfo(startRow - 1, colSTTStart, styleInfo);

                for (int rowIndex = 0; rowIndex < tableInfo.RowsValues.Count; rowIndex++)
                {
                    Cell curCell = sheet.Cells[rowSTTStart + rowIndex, colSTTStart];
                    curCell.Text = (rowIndex + 1).ToString();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
		#endregion clears
		#endregion common function

        /// <summary>
        /// Tìm bảng theo tên
        /// </summary>
        private sealed class TableFinder
        {
            /// <summary>
            /// The name that tables are matched against.
            /// </summary>
            public string nameTable;

            /// <summary>
            /// Used as a predicate to find a table whose name matches exactly. The comparison is
            /// ordinal and case-sensitive.
            /// </summary>
            public bool MatchesTableName(HTKKCMCTableInfo table)
            {
                return table.TableName == nameTable;
            }
        }
		
	}
}
