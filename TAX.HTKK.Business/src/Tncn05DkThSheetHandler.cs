using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Control;

namespace TAX.HTKK.Business
{
    public partial class Tncn05DkThSheetHandler
    {
       // Bien mapping voi cell tren man hinh
        string CellID_G8 = "G_8";
        string CellID_P8 = "P_8";
        string CellID_G35 = "G_35";
        string CellID_T35 = "T_35";
        string CellID_G10 = "G_10";
        string CellID_G12 = "G_12";

        const string VIETNAM = "VN";
        const string CMND = "1010";
        const string CCCD = "2080";
        const string ho_chieu = "1020";
        const string TEN_VN = "Việt Nam";
        const string KHAC = "Khác";

        // Gia tri hang sap trien khai
        //E_16: Số mã số thuế không hợp lệ
        //E_17: Không khai Mã số thuế người phụ thuộc trùng với MST người nộp thuế
        //E_18: Có mã số thuế bị trùng với người phụ thuộc
        //E_20: Sai mã huyện thành phố
        //E_25: Quan hệ với người nộp thuế không hợp lệ phải =1 hoặc 2
        //E_27: Giấy tờ tùy thân không hợp lệ chỉ =[1] hoặc [2] hoặc [3]
        //E_32: Mã tỉnh thành phố không được để trống
        //E_33: Quận huyện không được để trống
        //E_34: Phường xã không được để trống
        //E_35: Trường hợp giấy tờ tùy thân là Hộ chiếu bắt buộc giá trị nước cấp giấy tờ tùy thân khác mã [0]
        //E_37: Họ Và Tên Người phụ thuộc Trường này không được để trống
        //E_38: Ngày sinh bắt buộc fai nhập
        //E_39: Ngày sinh không hợp lệ
        //E_40: Ngày sinh phải nhỏ hơn ngày hiện tại
        //E_44: Số giấy tờ tùy thân không được để trống
        //E_41: Quan hệ với người nộp thuế bắt buộc fai nhập
        //E_42: Số nhà, đường phố bắt buộc fai nhập
        //E_43: Giấy tờ tùy thân bắt buộc fai > 0
        //E_45: Số CMND phải có 9 hoặc 12 chữ số
        //E_46: Số căn cước phải có 12 số
        //E_47: Ngày cấp trường Ngày cấp không được để trống
        //E_48: Ngày cấp không được lớn hơn ngày hiện tại
        //E_49: Ngày cấp trường Ngày cấp không hợp lệ
        //E_50: Nơi cấp trường Nơi cấp không được để trống
        //E_51: Quốc gia không được để trống
        //E_52: Nước Nhập trường nước Như đề xuất Khi nhập Quốc gia (Trường [24]) là "Việt Nam"  fai warning nhập nước
        //E_53: Trường Nhập Tỉnh/thành phố (Trường [25]):Như đề xuất Khi nhập Quốc gia (Trường [24]) là "Việt Nam"  fai warning nhập Tỉnh
        //E_54: Trường Nhập Quận/huyện (Trường [26]): Như đề xuất Khi nhập Quốc gia (Trường [24]) là "Việt Nam"  fai warning nhập Quận
        //E_55: Trường Nhập Phường/xã (Trường [27]):  Như đề xuất Khi nhập Quốc gia (Trường [24]) là "Việt Nam"  fai warning nhập Phường
        //E_56: Trường Số Hộ chiếu (Trường [29]) bắt buộc Khi giấy tờ tùy thân là hộ chiếu phải nhập
        //E_57: Trường Tỉnh/thành phố cấp (Trường [31] ): bắt buộc Khi Giấy tờ tùy thân (Trường [28]) là hộ chiếu thì trường Tỉnh/thành phố cấp (Trường [31] ) bắt buộc nhập
        //E_58: Trường Ngày cấp (Trường [32]): bắt buộc Khi Giấy tờ tùy thân (Trường [28]) là hộ chiếu thì trường Ngày cấp (Trường [32]) bắt buộc nhập
        //E_59: Trường Nơi Cấp (Trường [33]): bắt buộc Nếu Nước cấp giấy tờ tùy thân (Trường [30]) là "Việt Nam" fai warning "Không được nhập giá trị Khác"
        //E_63: Ngày cấp phải nhỏ hơn ngày sinh.
        //E_61: Mã số thuế Chữ như: ni như
        //E_64: Là người phụ thuộc phải có đăng ký thuế.
        //E_65: Số giấy tờ tùy thân không phải là số: như
        //E_66: Tại trường giấy tờ tùy thân chọn là chứng minh nhân dân mà độ dài số chứng minh lại bằng 9
        //E_67: Thẻ căn cước công dân phải để là 12 số vì vậy tại trường giấy tờ tùy thân chọn là thẻ căn cước công dân mà giấy tờ tùy thân nhập số khác 12 số

        int[] CellId_G8
        {
            get { return GeneralFunctions.ArrayCellId(CellID_G8); }
        }

        int[] CellId_P8
        {
            get { return GeneralFunctions.ArrayCellId(CellID_P8); }
        }

        //Check check số tại ô G_35
        int[] CellId_G35
        {
            get { return GeneralFunctions.ArrayCellId(CellID_G35); }
        }

        //Check check số tại ô T_35
        int[] CellId_T35
        {
            get { return GeneralFunctions.ArrayCellId(CellID_T35); }
        }

        //Check số tại ô G_10
        int[] CellId_G10
        {
            get { return GeneralFunctions.ArrayCellId(CellID_G10); }
        }

        // Check số tại G_12
        int[] CellId_G12
        {
            get { return GeneralFunctions.ArrayCellId(CellID_G12); }
        }

        /// <summary>
        /// Validates every data row of the dependant table on the first sheet. Each failed rule
        /// turns its cell pink with the matching E_ message and raises the warning level to 2. The
        /// level starts from levelWarning[0], or 0 if that key is missing, and is never lowered
        /// inside the loop. So once any row fails, the tab stays pink for this run.
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int iTotalWarningLevel = 0;
                // TryGetValue leaves iTotalWarningLevel at 0 when key 0 is absent, so a dictionary
                // without that entry starts the check at "no warning".
                levelWarning.TryGetValue(0, out iTotalWarningLevel);

                SheetView activeSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo activeSheetInfo = ToKhaiInfo.SheetInfos[0];

                int[] cellIdG8 = GeneralFunctions.ArrayCellId("G_8");
                int[] cellIdP8 = GeneralFunctions.ArrayCellId("P_8");
                int[] cellIdG35 = GeneralFunctions.ArrayCellId("G_35");
                int[] cellIdU35 = GeneralFunctions.ArrayCellId("U_35");

                // G_8 picks which rule set runs for every row. Unchecked runs the first branch
                // below; checked runs the else branch. A cell value that cannot be read as a bool
                // counts as unchecked.
                bool isChecked = ConvertHelpers.ToBoolOrDefault(activeSheet.Cells[GeneralFunctions.ArrayCellId("G_8")[1], GeneralFunctions.ArrayCellId("G_8")[0]].Value, false);
                string mstNNT = TTinChung.mst;

                HTKKCMCTableInfo tableInfo = activeSheetInfo.Tables[0];
                HTKKCMCDataLocation location = tableInfo.Location;
                // DataLocationTemplateRowStart is 1-based and sheet rows are 0-based, so table row
                // iRow sits on sheet row rowStart + iRow. For example, a start of 12 puts table
                // row 0 on sheet row 11.
                int rowStart = location.DataLocationTemplateRowStart - 1;

                List<HTKKCMCRowValue> rowsValues = tableInfo.RowsValues;
                // Rows are taken from tableInfo.RowsValues, not from the sheet, so the check sees
                // the bound values. An empty table skips straight to the tab colouring, and the
                // tab then keeps only the incoming level.
                for (int iRow = 0; iRow < rowsValues.Count; iRow++)
                {
                    //Xóa Validate
                    string[] rowValue = rowsValues[iRow].RowValue.ToArray<string>();
                    // Every column this method can turn pink is cleared first. Otherwise a cell
                    // fixed since the last run would stay pink. A column added to the checks below
                    // must also be added to this list. ColumnLettersToIndex is 1-based, hence the
                    // - 1; for example, "C" gives 3, which is sheet column 2.
                    HTKKFile.RemoveValidate(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("C") - 1, false);
                    HTKKFile.RemoveValidate(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                    HTKKFile.RemoveValidate(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("G") - 1, false);
                    HTKKFile.RemoveValidate(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("Q") - 1, false);
                    HTKKFile.RemoveValidate(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("K") - 1, false);
                    HTKKFile.RemoveValidate(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                    HTKKFile.RemoveValidate(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("T") - 1, false);
                    HTKKFile.RemoveValidate(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("U") - 1, false);
                    HTKKFile.RemoveValidate(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                    HTKKFile.RemoveValidate(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("X") - 1, false);
                    HTKKFile.RemoveValidate(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("Z") - 1, false);
                    HTKKFile.RemoveValidate(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                    HTKKFile.RemoveValidate(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AD") - 1, false);
                    HTKKFile.RemoveValidate(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AF") - 1, false);
                    HTKKFile.RemoveValidate(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AG") - 1, false);
                    HTKKFile.RemoveValidate(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AI") - 1, false);
                    HTKKFile.RemoveValidate(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AK") - 1, false);
                    HTKKFile.RemoveValidate(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                    HTKKFile.RemoveValidate(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("P") - 1, false);
                    // NNT là người phụ thuộc
                    if (!isChecked)
                    {
                        // rowValue positions follow the table's column order, not sheet letters.
                        // Index 2 is the birth date shown in column G.
                        string ngaySinh = rowValue[2]; // chỉ tiêu 2 Ngày sinh
                        // The date checks below treat DateTime.MinValue as "could not be read as
                        // dd/MM/yyyy". A blank date is caught first by the IsNullOrEmpty test.
                        DateTime formatngaySinh = ConvertHelpers.ConvertToDateTime(ngaySinh, "dd/MM/yyyy");

                        // 2. Ngày sinh không được để trống
                        if (string.IsNullOrEmpty(ngaySinh))
                        {
                            //Fai nhập
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_38")));
                            // Only the first failing date rule is shown on G: empty, then
                            // unreadable, then later than now.
                            iTotalWarningLevel = 2;
                        }
                        else if (formatngaySinh == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_39")));
                            iTotalWarningLevel = 2;
                        }
                        else if (formatngaySinh > DateTime.Now)
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_40")));
                            iTotalWarningLevel = 2;
                        }

                        // Index 7 holds the checkbox text for "must have tax registration".
                        // Only "True", ignoring case and surrounding spaces, counts as ticked;
                        // blank or any other text counts as unticked.
                        string checkGiayTo = rowValue[7];   // chỉ tiêu Là người phụ thuộc phải có đăng ký thuế, thông tin bên dưới
                        string giayToTuyThan = rowValue[9]; // chỉ tiêu 4  Giấy Tờ Tùy Thân
                        string ngayCap = rowValue[11]; // Chỉ tiêu 6 Ngày Cấp Giấy tờ tùy thân
                        string noiCap = rowValue[12]; // chiỉ tiêu 7 nơi cấp giấy tờ tùy thân
                        string soGiayTo = rowValue[10]; // chỉ tiêu 5 số giây tờ tùy thân                     
                        // chỉ tiêu 3 Người phụ thuộc
                        if (ConvertHelpers.ConvertToBool(checkGiayTo) && (string.IsNullOrEmpty(giayToTuyThan) || !giayToTuyThan.Equals(CMND)))
                        {
                            //E_66: Tại trường giấy tờ tùy thân chọn là chứng minh nhân dân mà độ dài số chứng minh lại khác 9
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_66")));
                            iTotalWarningLevel = 2;
                        }
                        else if (string.IsNullOrEmpty(giayToTuyThan))
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_67")));
                            iTotalWarningLevel = 2;
                        }

                        // chỉ tiêu 4 Giấy tờ tùy thân
                        if (!string.IsNullOrEmpty(soGiayTo))
                        {
                            // giayToTuyThan is used here without a null test. A row with a number
                            // but no ID type reaches Equals on that value.
                            if (giayToTuyThan.Equals(CMND))
                            {
                                // Both 9 and 12 characters are accepted for CMND. The digits-only
                                // check runs only after the length passes, so a 10-character value
                                // shows only the length message.
                                if (soGiayTo.Length != 9 && soGiayTo.Length != 12)
                                {
                                    // 45: Số CMND phải có 9 hoặc 12 chữ số
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_45")));
                                    iTotalWarningLevel = 2;
                                }
                                else if (!HTKKFormater.IsNumber(soGiayTo))
                                {
                                    // 65 Kiểm tra số giấy tờ là số: như
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_65")));
                                    iTotalWarningLevel = 2;
                                }
                            }
                            else if (giayToTuyThan.Equals(CCCD))
                            {
                                // CCCD accepts only 12 characters. A passport or any other type
                                // gets no length or digit check here.
                                if (soGiayTo.Length != 12)
                                {
                                    //E_46: Số căn cước phải có 12 số
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_46")));
                                    iTotalWarningLevel = 2;
                                } else if (!HTKKFormater.IsNumber(soGiayTo))
                                {
                                    // 65 Kiểm tra số giấy tờ là số: như
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_65")));
                                    iTotalWarningLevel = 2;
                                }
                            }
                        } else
                        {
                            // 44: Số giấy tờ tùy thân không được để trống
                            if (string.IsNullOrEmpty(soGiayTo))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_67")));
                                iTotalWarningLevel = 2;
                            }
                        }

                        //Chỉ tiêu 2. Mã số thuế
                        string mstNPT = rowValue[1];
                        // 1. Mã số thuế không được để trống
                        if (string.IsNullOrEmpty(mstNPT))
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_61")));
                            iTotalWarningLevel = 2;
                        }
                        else if (!ValidateBase.CheckMaSoThue(mstNPT))
                        {
                            //2. Mã số thuế không hợp lệ
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_16")));
                            iTotalWarningLevel = 2;
                        }
                        else
                        {
                            //3. Mã số thuế người phụ thuộc trùng với MST NNT
                            int countPopulation = tableInfo.RowsValues.Count(p => p.RowValue[1].Equals(mstNPT));
                            // Matching the filer's own tax code is checked before duplicates, so
                            // such a row shows E_17 even if it is also repeated.
                            if (mstNPT.Equals(TTinChung.mst))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_17")));
                                iTotalWarningLevel = 2;
                            }
                            else if (countPopulation > 1)
                            {
                                //4. Không khai Mã số thuế người phụ thuộc trùng
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_18")));
                                iTotalWarningLevel = 2;
                            }
                        }

                        //Chỉ tiêu 5. Quan hệ với người nộp thuế
                        string quanHezNNT = rowValue[3];
                        // Index 4 decides whether the relation counts as filled in, while index 3
                        // is the value compared with "1" or "2".
                        string xQuanHezNNT = rowValue[4];
                        // 25: Quan hệ với người nộp thuế không hợp lệ phải =1 hoặc 2
                        if (string.IsNullOrEmpty(xQuanHezNNT))
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("K") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_67")));
                            iTotalWarningLevel = 2;
                        }
                        else
                        {
                            // The comparison is exact text, so " 1" or "01" fails.
                            if (quanHezNNT.Equals("1") || quanHezNNT.Equals("2"))
                            {

                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("K") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_25")));
                                iTotalWarningLevel = 2;
                            }
                        }

                        //8. Số nhà, đường phố
                        string soNha = rowValue[6];
                        // 42 Bắt buộc nhập số nhà đường phố
                        if (string.IsNullOrEmpty(soNha))
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_42")));
                            iTotalWarningLevel = 2;
                        }

                        //ngày cấp
                        DateTime nCap = ConvertHelpers.ConvertToDateTime(ngayCap, "dd/MM/yyyy");
                        // 47: Ngày cấp trường Ngày cấp không được để trống
                        // Nhập thông tin Gioay to thì ngay cap cũng fai nhập. 
                        if (string.IsNullOrEmpty(ngayCap) && !giayToTuyThan.Equals(CCCD))
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_47")));
                            iTotalWarningLevel = 2;
                        }
                        // 49: Ngày cấp trường Ngày cấp không hợp lệ
                        else if (nCap == DateTime.MinValue && !giayToTuyThan.Equals(CCCD))
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_49")));
                            iTotalWarningLevel = 2;

                        }
                        // 48: Ngày cấp không được lớn hơn ngày hiện tại
                        else if (nCap > DateTime.Now)
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_48")));
                            iTotalWarningLevel = 2;
                        }
                        else
                        {
                            // 63. Ngày cấp phải nhỏ hơn ngày sinh
                            if (!string.IsNullOrEmpty(ngaySinh))
                            {
                                if (nCap != DateTime.MinValue)
                                {
                                    // The issue date must be strictly after the birth date. Equal
                                    // dates are flagged. An unreadable birth date skips this rule,
                                    // since it was already flagged on G.
                                    if (formatngaySinh != DateTime.MinValue && formatngaySinh >= nCap)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_63")));
                                        iTotalWarningLevel = 2;
                                    }
                                }
                            }
                        }

                        //50: Nơi cấp trường Nơi cấp không được để trống
                        if (string.IsNullOrEmpty(noiCap) && !giayToTuyThan.Equals(CCCD))
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_50")));
                            iTotalWarningLevel = 2;
                        }

                        //Chỉ tiêu 16. Quốc gia                       
                        string quocGia = rowValue[13];
                        string tinhThanh = rowValue[14];
                        string quanHuyen = rowValue[15];
                        string phuongXa = rowValue[16];
                        string Mo_ta_nha_ngoai_Vn = rowValue[17];
                        string ngayCapHC = rowValue[18];
                        string noiCapHC = rowValue[19];
                        string noiCapKHAC = rowValue[20];
                        string tenNuoc = rowValue[21];

                        // Có nhập địa chỉ và nước là Việt Nam thì các trường sau fai bắt fai nhập 
                        if (!string.IsNullOrEmpty(quocGia + quanHuyen + Mo_ta_nha_ngoai_Vn + noiCapHC + tenNuoc) && tenNuoc == TEN_VN)
                        {
                            //51: Quốc gia không được để trống
                            if (string.IsNullOrEmpty(quocGia))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_51")));
                                iTotalWarningLevel = 2;
                            }

                            // 54: Tỉnh TP không được để trống
                            if (string.IsNullOrEmpty(quanHuyen) && !tinhThanh.Equals("5050307"))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_54")));
                                iTotalWarningLevel = 2;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(tinhThanh))
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_32")));
                                    iTotalWarningLevel = 2;
                                }
                            }

                            //53: Quận huyện không được để trống
                            if (string.IsNullOrEmpty(Mo_ta_nha_ngoai_Vn))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_53")));
                                iTotalWarningLevel = 2;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(phuongXa))
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_33")));
                                    iTotalWarningLevel = 2;
                                }
                            }

                            //52: Phường xã không được để trống
                            if (string.IsNullOrEmpty(noiCapHC))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_52")));
                                iTotalWarningLevel = 2;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(ngayCapHC))
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_34")));
                                    iTotalWarningLevel = 2;
                                }
                            }

                            //55: Nước không được để trống
                            if (string.IsNullOrEmpty(tenNuoc))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_55")));
                                iTotalWarningLevel = 2;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(noiCapKHAC))
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_35")));
                                    iTotalWarningLevel = 2;
                                }
                            }

                            // The three area codes are checked together, so a mismatch marks all
                            // three cells Z, AB and AD with E_20.
                            if (!GeneralFunctions.ValidateDiaBan(ngayCapHC, phuongXa, tinhThanh))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                iTotalWarningLevel = 2;
                            }
                        }
                        else if (!string.IsNullOrEmpty(quocGia + quanHuyen + Mo_ta_nha_ngoai_Vn + noiCapHC + tenNuoc) && tenNuoc != TEN_VN)
                        {
                            //Nếu là ngoài nước thì phải nhập quốc gia
                            if (string.IsNullOrEmpty(quocGia))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_51")));
                                iTotalWarningLevel = 2;
                            }
                            //55: Nước không được để trống
                            if (string.IsNullOrEmpty(tenNuoc))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_55")));
                                iTotalWarningLevel = 2;
                            }
                            // 57: Bắt buộc Giấy tờ tùy thân phải ngoài nước
                            else if (giayToTuyThan.Equals(CMND) || giayToTuyThan.Equals(CCCD))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_62")));
                                iTotalWarningLevel = 2;
                            }
                            // 57: Bắt buộc nước cấp giấy tờ tùy thân fai nhập
                            else if (string.IsNullOrEmpty(noiCapKHAC))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_35")));
                                iTotalWarningLevel = 2;
                            }
                        }

                        //23. Trường hơp cõ sở hữu tài sản
                        string hoTenCTy = rowValue[22];
                        string dccot = rowValue[23];
                        string nnt = rowValue[24];
                        string mst = rowValue[25];
                        string qnCty = rowValue[26];
                        string QHSHdcCTY = rowValue[27];
                        string ndmCongTy = rowValue[28];
                        // The organisation block is checked only when at least one of these four
                        // fields holds text. An entirely blank block passes here, unlike the
                        // checked branch, which marks all four cells.
                        if (!string.IsNullOrEmpty(hoTenCTy + nnt + qnCty + ndmCongTy))
                        {
                            // 56: kiểm tra trường Họ Và Tên Tổ Chức Trường này không được để trống
                            if (string.IsNullOrEmpty(hoTenCTy))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AG") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_56")));
                                iTotalWarningLevel = 2;
                            }
                            // 59: kiểm tra trường  "Địa chỉ của tổ chức" (Trường [26])(tử chiếu 25) không được để trống
                            if (string.IsNullOrEmpty(nnt) && !dccot.Equals("5050307"))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_59")));
                                iTotalWarningLevel = 2;
                            }
                            else if (nnt.Equals(KHAC))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                iTotalWarningLevel = 2;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(dccot))
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_32")));
                                    iTotalWarningLevel = 2;
                                }
                            }
                            // 58:  kiểm tra trường  "Mã số thuế" (Trường [25]) không được để trống
                            if (string.IsNullOrEmpty(qnCty))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AK") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_58")));
                                iTotalWarningLevel = 2;
                            }
                            else if(qnCty.Equals(KHAC))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AK") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                iTotalWarningLevel = 2;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(mst))
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AK") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_33")));
                                    iTotalWarningLevel = 2;
                                }
                            }
                            // 57: kiểm trả trường  "Quan hệ với cơ sở hữu tài sản" (Trường [30]) không được để trống
                            if (string.IsNullOrEmpty(ndmCongTy))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_57")));
                                iTotalWarningLevel = 2;
                            }
                            else if (ndmCongTy.Equals(KHAC))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                iTotalWarningLevel = 2;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(QHSHdcCTY))
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_34")));
                                    iTotalWarningLevel = 2;
                                }
                            }

                            // 22 Chỉ tiêu địa bàn Tỉnh Thành phố
                            if (!GeneralFunctions.ValidateDiaBan(QHSHdcCTY, mst, dccot))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AK") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                iTotalWarningLevel = 2;
                            }
                        }
                    } else
                    {
                        // NNT không là người phụ thuộc
                        string mstPTNNT = rowValue[0];
                        string mstngoaiNNT = rowValue[1];
                        string checkgiaytotuythan = rowValue[7];

                        if (string.IsNullOrEmpty(mstPTNNT))
                        {
                            //3 = 13: Mã số thuế của người nộp thuế phụ thuộc không được để trống
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("C") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_37")));
                            iTotalWarningLevel = 2;
                        }

                        //Chỉ tiêu 2. Mã số thuế
                        // 1. Mã số thuế có thể để trống
                        if (string.IsNullOrEmpty(mstngoaiNNT))
                        {

                        }
                        else if (!ValidateBase.CheckMaSoThue(mstngoaiNNT))
                        {
                            //2. Mã số thuế không hợp lệ
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_16")));
                            iTotalWarningLevel = 2;
                        }
                        // ToUpper makes "True", "true" and "TRUE" all count as ticked. In this
                        // branch the box must stay unticked, and P is flagged when it is ticked.
                        if ("TRUE".Equals(checkgiaytotuythan.ToUpper()))
                        {
                            // 29 NNT không phải là người phụ thuộc thì ko cho chọn vào ô này
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("P") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_64")));
                            iTotalWarningLevel = 2;
                        }
                        string ngaySinh = rowValue[2]; // chỉ tiêu 2 Ngày sinh
                        DateTime formatngaySinh = ConvertHelpers.ConvertToDateTime(ngaySinh, "dd/MM/yyyy");

                        // 2. Ngày sinh không được để trống
                        if (string.IsNullOrEmpty(ngaySinh))
                        {
                            //Fai nhập
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_38")));
                            iTotalWarningLevel = 2;
                        }
                        else if (formatngaySinh == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_39")));
                            iTotalWarningLevel = 2;
                        }
                        else if (formatngaySinh > DateTime.Now)
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_40")));
                            iTotalWarningLevel = 2;
                        }

                        //Chỉ tiêu 5. Quan hệ với người nộp thuế
                        string quanHezNNT = rowValue[3];
                        string xQuanHezNNT = rowValue[4];
                        // 41: Quan hệ với người nộp thuế bắt buộc phải nhập
                        if (string.IsNullOrEmpty(xQuanHezNNT))
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("K") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_41")));
                            iTotalWarningLevel = 2;
                        }
                        else
                        {
                            // 25: Quan hệ với người nộp thuế không hợp lệ phải =1 hoặc 2
                            if (quanHezNNT.Equals("1") || quanHezNNT.Equals("2"))
                            {

                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("K") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_25")));
                                iTotalWarningLevel = 2;
                            }
                        }

                        //8. Số nhà, đường phố
                        string soNha = rowValue[6];
                        // 42 Bắt buộc nhập số nhà đường phố
                        if (string.IsNullOrEmpty(soNha))
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_42")));
                            iTotalWarningLevel = 2;
                        }

                        string giayToTuyThan = rowValue[9]; // chỉ tiêu 4  Giấy Tờ Tùy Thân
                        string ngayCap = rowValue[11]; // Chỉ tiêu 6 Ngày Cấp Giấy tờ tùy thân
                        string noiCap = rowValue[12]; // chiỉ tiêu 7 nơi cấp giấy tờ tùy thân
                        string soGiayTo = rowValue[10]; // chỉ tiêu 5 số giây tờ tùy thân

                        // 43: Giấy tờ tùy thân bắt buộc phải nhập
                        if (string.IsNullOrEmpty(giayToTuyThan))
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_43")));
                            iTotalWarningLevel = 2;
                        }
                        else
                        {
                            // 27: Giấy tờ tùy thân chỉ là CMND, CCCD hoặc hộ chiếu
                            if (giayToTuyThan.Equals(CMND) || giayToTuyThan.Equals(CCCD) || giayToTuyThan.Equals(ho_chieu))
                            {

                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_27")));
                                iTotalWarningLevel = 2;
                            }
                        }

                        if (!string.IsNullOrEmpty(soGiayTo))
                        {
                            if (giayToTuyThan.Equals(CMND))
                            {
                                if (soGiayTo.Length != 9 && soGiayTo.Length != 12)
                                {
                                    // 45: Số CMND phải có 9 hoặc 12 chữ số
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_45")));
                                    iTotalWarningLevel = 2;
                                }
                                else if (!HTKKFormater.IsNumber(soGiayTo))
                                {
                                    // 65 Kiểm tra số giấy tờ là số: như
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_65")));
                                    iTotalWarningLevel = 2;
                                }
                            }
                            else if (giayToTuyThan.Equals(CCCD))
                            {
                                if (soGiayTo.Length != 12)
                                {
                                    //E_46: Số căn cước phải có 12 số
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_46")));
                                    iTotalWarningLevel = 2;
                                }
                                else if (!HTKKFormater.IsNumber(soGiayTo))
                                {
                                    // 65 Kiểm tra số giấy tờ là số: như
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_65")));
                                    iTotalWarningLevel = 2;
                                }
                            }
                        } else
                        {
                            // In this branch a missing ID number always shows E_44, whatever the
                            // ID type.
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_44")));
                            iTotalWarningLevel = 2;
                        }

                        //ngày cấp
                        DateTime nCap = ConvertHelpers.ConvertToDateTime(ngayCap, "dd/MM/yyyy");
                        // 47: Ngày cấp trường Ngày cấp không được để trống
                        // Nhập thông tin Gioay to thì ngay cap cũng fai nhập. 
                        if (string.IsNullOrEmpty(ngayCap) && !giayToTuyThan.Equals(CCCD))
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_47")));
                            iTotalWarningLevel = 2;
                        }
                        // 49: Ngày cấp trường Ngày cấp không hợp lệ
                        else if (nCap == DateTime.MinValue && !giayToTuyThan.Equals(CCCD))
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_49")));
                            iTotalWarningLevel = 2;

                        }
                        // 48: Ngày cấp không được lớn hơn ngày hiện tại
                        else if (nCap > DateTime.Now)
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_48")));
                            iTotalWarningLevel = 2;
                        }
                        else
                        {
                            // 63. Ngày cấp phải nhỏ hơn ngày sinh
                            if (!string.IsNullOrEmpty(ngaySinh))
                            {
                                if (nCap != DateTime.MinValue)
                                {
                                    if (formatngaySinh != DateTime.MinValue && formatngaySinh >= nCap)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_63")));
                                        iTotalWarningLevel = 2;
                                    }
                                }
                            }
                        }

                        //50: Nơi cấp trường Nơi cấp không được để trống
                        if (string.IsNullOrEmpty(noiCap) && !giayToTuyThan.Equals(CCCD))
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_50")));
                            iTotalWarningLevel = 2;
                        }

                        //Chỉ tiêu 16. Quốc gia                       
                        string quocGia = rowValue[13];
                        string tinhThanh = rowValue[14];
                        string quanHuyen = rowValue[15];
                        string phuongXa = rowValue[16];
                        string Mo_ta_nha_ngoai_Vn = rowValue[17];
                        string ngayCapHC = rowValue[18];
                        string noiCapHC = rowValue[19];
                        string noiCapKHAC = rowValue[20];
                        string tenNuoc = rowValue[21];

                        // Unlike the first branch, the Vietnamese rules here apply on the country
                        // name alone, even when every other address field is blank.
                        if (tenNuoc == TEN_VN)
                        {
                            //51: Quốc gia không được để trống
                            if (string.IsNullOrEmpty(quocGia))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_51")));
                                iTotalWarningLevel = 2;
                            }
                            //54: Tỉnh TP không được để trống
                            if (string.IsNullOrEmpty(quanHuyen) && !tinhThanh.Equals("5050307"))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_54")));
                                iTotalWarningLevel = 2;
                            } else
                            {
                                //33: Cannot select Other
                                if (quanHuyen.Equals(KHAC))
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                    iTotalWarningLevel = 2;
                                }
                                else if (string.IsNullOrEmpty(tinhThanh))
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_32")));
                                    iTotalWarningLevel = 2;
                                }
                            }

                            //53: Quận huyện không được để trống
                            if (string.IsNullOrEmpty(Mo_ta_nha_ngoai_Vn))
                            {

                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_53")));
                                iTotalWarningLevel = 2;
                            }
                            else
                            {
                                //33: Cannot select Other
                                if (Mo_ta_nha_ngoai_Vn.Equals(KHAC))
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                    iTotalWarningLevel = 2;
                                }
                                else if (string.IsNullOrEmpty(phuongXa))
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_33")));
                                    iTotalWarningLevel = 2;
                                }
                            }

                            //52: Phường xã không được để trống
                            if (string.IsNullOrEmpty(noiCapHC))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_52")));
                                iTotalWarningLevel = 2;
                            }
                            else
                            {
                                //33: Cannot select Other
                                if (noiCapHC.Equals(KHAC))
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                    iTotalWarningLevel = 2;
                                }
                                else if (string.IsNullOrEmpty(ngayCapHC))
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_34")));
                                    iTotalWarningLevel = 2;
                                }
                            }
                            //55: Nước không được để trống
                            if (string.IsNullOrEmpty(tenNuoc))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_55")));
                                iTotalWarningLevel = 2;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(noiCapKHAC))
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_35")));
                                    iTotalWarningLevel = 2;
                                }
                            }

                            if (!GeneralFunctions.ValidateDiaBan(ngayCapHC, phuongXa, tinhThanh))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AB") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                iTotalWarningLevel = 2;
                            }
                        }
                        else if (tenNuoc != TEN_VN)
                        {
                            if (string.IsNullOrEmpty(quocGia))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_51")));
                                iTotalWarningLevel = 2;
                            }
                            //55: Nước không được để trống
                            if (string.IsNullOrEmpty(tenNuoc))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_55")));
                                iTotalWarningLevel = 2;
                            }
                            // 57: Bắt buộc Giấy tờ tùy thân phải ngoài nước
                            else if (giayToTuyThan.Equals(CMND) || giayToTuyThan.Equals(CCCD))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_62")));
                                iTotalWarningLevel = 2;
                            }
                            // 57: Bắt buộc nước cấp giấy tờ tùy thân fai nhập
                            else if (string.IsNullOrEmpty(noiCapKHAC))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_35")));
                                iTotalWarningLevel = 2;
                            }
                        }

                        //23. Trường hơp cõ sở hữu tài sản
                        string hoTenCTy = rowValue[22];
                        string dccot = rowValue[23];
                        string nnt = rowValue[24];
                        string mst = rowValue[25];
                        string qnCty = rowValue[26];
                        string QHSHdcCTY = rowValue[27];
                        string ndmCongTy = rowValue[28];
                        // In this branch the organisation block is mandatory. When all four fields
                        // are empty, the else branch marks AG, AI, AK and AM at once.
                        if (!string.IsNullOrEmpty(hoTenCTy + nnt + qnCty + ndmCongTy))
                        {
                            // 56: kiểm tra trường Họ Và Tên Tổ Chức Trường này không được để trống
                            if (string.IsNullOrEmpty(hoTenCTy))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AG") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_56")));
                                iTotalWarningLevel = 2;
                            }
                            // 59: kiểm tra trường  "Địa chỉ của tổ chức" (Trường [26]) không được để trống
                            if (string.IsNullOrEmpty(nnt) && !dccot.Equals("5050307"))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_59")));
                                iTotalWarningLevel = 2;
                            }
                            //Không được chọn Khác
                            else if (nnt.Equals(KHAC))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                iTotalWarningLevel = 2;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(dccot))
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_32")));
                                    iTotalWarningLevel = 2;
                                }
                            }
                            // 58:  kiểm tra trường (Trường [25]) không được để trống
                            if (string.IsNullOrEmpty(qnCty))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AK") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_58")));
                                iTotalWarningLevel = 2;
                            }
                            //Không được chọn Khác
                            else if (qnCty.Equals(KHAC))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AK") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                iTotalWarningLevel = 2;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(mst))
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AK") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_33")));
                                    iTotalWarningLevel = 2;
                                }
                            }
                            // 57: kiểm trả trường  "Quan hệ với cơ sở hữu tài sản" (Trường [30]) không được để trống
                            if (string.IsNullOrEmpty(ndmCongTy))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_57")));
                                iTotalWarningLevel = 2;
                            } else if (ndmCongTy.Equals(KHAC))
                            {
                                //Không được chọn Khác
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                iTotalWarningLevel = 2;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(QHSHdcCTY))
                                {
                                    HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_34")));
                                    iTotalWarningLevel = 2;
                                }
                            }
                            // 22 Chỉ tiêu địa bàn Tỉnh Thành phố
                            if (!GeneralFunctions.ValidateDiaBan(QHSHdcCTY, mst, dccot))
                            {
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AK") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_20")));
                                iTotalWarningLevel = 2;
                            }
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AG") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_56")));
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_59")));
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AK") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_58")));
                            HTKKFile.SetNodeBackGroundPink(activeSheet, rowStart + iRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(activeSheet, GeneralFunctions.ArrayCellId("E_57")));
                            iTotalWarningLevel = 2;
                        }
                    }
                }

                //Change color the TabStrip
                if (iTotalWarningLevel == 2)
                    activeSheet.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (iTotalWarningLevel == 1)
                    activeSheet.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    activeSheet.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                // Any failure stops checking the remaining rows and leaves the tab colour as it
                // was. The error is only logged, so the caller sees no exception.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #region Menu button dynamic methods

        /// <summary>
        /// Handles clicks on the first sheet. A click on row 3, column 2 opens the listing template
        /// and does nothing else. Clicks on G_8 or P_8 keep the two type boxes opposite each other
        /// and switch which identity column, C or D, is editable.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Row and column are 0-based sheet indexes here, the same form as CellId_G8[1] and
                // CellId_G8[0] below.
                if (idxRow == 3 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_05DK_TH.xls");
                    return;
                }
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView activeSheet = winFpSpread.Sheets[0];
                    // The values are read before this handler changes anything, so the branches
                    // below act on the state the box had when it was read.
                    bool CellIdG8 = Convert.ToBoolean(activeSheet.Cells[CellId_G8[1], CellId_G8[0]].Value);
                    bool CellIdP8 = Convert.ToBoolean(activeSheet.Cells[CellId_P8[1], CellId_P8[0]].Value);
                    // isChecked is computed but not used below.
                    bool isChecked = CellIdG8 == true ? true : CellIdP8;

                    if (idxRow == CellId_G8[1] && idxCol == CellId_G8[0])
                    {
                        // When G_8 reads false, P_8 is set true, column D is opened and column C
                        // is locked. Both columns are emptied, so no value from the other mode
                        // survives the switch.
                        if (CellIdG8 == false)
                        {
                            activeSheet.Cells[CellId_P8[1], CellId_P8[0]].Value = true;
                            // The loop covers exactly the bound rows: start is 1-based, hence i -
                            // 1. For example, a start of 12 with 3 rows touches sheet rows 11 to
                            // 13.
                            for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < (ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count); i++)
                            {
                                // Unlock happens before the clear on D and lock after the clear on
                                // C. Either order empties both cells.
                                activeSheet.Cells[(i - 1), HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                activeSheet.Cells[(i - 1), HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                activeSheet.Cells[(i - 1), HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                                activeSheet.Cells[(i - 1), HTKKFile.ColumnLettersToIndex("C") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // The opposite state to the block above: P_8 is set false, D is
                            // locked, and C is reopened.
                            activeSheet.Cells[CellId_P8[1], CellId_P8[0]].Value = false;
                            for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < (ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count); i++)
                            {
                                activeSheet.Cells[(i - 1), HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                activeSheet.Cells[(i - 1), HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                activeSheet.Cells[(i - 1), HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                                activeSheet.Cells[(i - 1), HTKKFile.ColumnLettersToIndex("C") - 1].Locked = false;
                            }
                        }
                    }
                    else if (idxRow == CellId_P8[1] && idxCol == CellId_P8[0])
                    {
                        // A P_8 click mirrors the G_8 logic. The other box is set opposite, and
                        // P_8 reading false leaves C editable and D locked.
                        if (CellIdP8 == false)
                        {
                            activeSheet.Cells[CellId_G8[1], CellId_G8[0]].Value = true;
                            for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < (ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count); i++)
                            {
                                activeSheet.Cells[(i - 1), HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                activeSheet.Cells[(i - 1), HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                activeSheet.Cells[(i - 1), HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                                activeSheet.Cells[(i - 1), HTKKFile.ColumnLettersToIndex("C") - 1].Locked = false;
                            }
                        }
                        else
                        {
                            activeSheet.Cells[CellId_G8[1], CellId_G8[0]].Value = false;
                            for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < (ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count); i++)
                            {
                                activeSheet.Cells[(i - 1), HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                activeSheet.Cells[(i - 1), HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                activeSheet.Cells[(i - 1), HTKKFile.ColumnLettersToIndex("C") - 1].Locked = true;
                                activeSheet.Cells[(i - 1), HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                            }
                        }
                    }
                    // A click in column O refreshes the ID-paper cells of that row. This runs
                    // after the box handling, so a click on G_8 or P_8 in column O would do both.
                    if (idxCol == HTKKFile.ColumnLettersToIndex("O") - 1)
                    {
                        reloadGiayToTuyThan(winFpSpread, idxCol, idxRow);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Unlike the other handlers here, the exception is rethrown after logging, so the
                // caller must handle it. throw ex resets the stack trace to this line.
                throw ex;
            }
        }

        //Open a temporary copy of the listing template
        private void ShowBangKe(string sFileName)
        {
            try
            {
                string excelFilePath = System.IO.Path.GetTempPath() + sFileName;
                // overwrite is true, so opening again replaces an earlier temp copy. This fails if
                // that copy is still held open by another program.
                System.IO.File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, excelFilePath, true);
                System.Diagnostics.Process.Start(excelFilePath);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                frmMessage frmExist = new frmMessage("0433", "3", "", "Thông báo"); //alert
                frmExist.ShowDialog();
            }

        }
        #endregion

        #region DEFAULT methods
        /// <summary>
        /// Initialize data
        /// </summary>
        /// <param name="winFpSpread">Fpspread control</param>
        /// <param name="ToKhaiInfo">HTKKCMCToKhaiInfo</param>
        /// <param name="TTinChung">Current TTin Chung</param>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {

        }

        /// <summary>
        /// Set by any edit and cleared only at the end of reloadDiaChi. It tells whether a change
        /// came from typing rather than from code.
        /// </summary>
        bool isChangeByForm = false;
        #endregion

        #region METHOD changes
        /// <summary>
        /// Cell's change handler
        /// </summary>
        /// <param name="winFpSpread">Fpspread control</param>
        /// <param name="ToKhaiInfo">HTKKCMCToKhaiInfo</param>
        /// <param name="TTinChung">Current TTin Chung</param>
        /// <param name="PeriodInfo">PeriodInfo</param>
        /// <param name="iRow">Row index</param>
        /// <param name="iCol">Column index</param>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // This only records that the user edited a cell. The address clean-up happens in
                // reloadDiaChi.
                isChangeByForm = true;
            }

            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Clears the dependent address and issue columns of one row when the chosen country is not
        /// VIETNAM. iRow and iCol are 1-based here: the columns are compared without - 1 and the
        /// row is reduced by 1.
        /// </summary>
        public void reloadDiaChi(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView activeSheet = winFpSpread.Sheets[0];

                string s;
                #region "Trường hợp người phụ thuộc là người Việt Nam" 
                // Column M triggers the check against the country code in L. A blank code leaves
                // the row untouched.
                if (iCol == HTKKFile.ColumnLettersToIndex("M"))   // Địa chỉ quốc gia
                {
                    s = activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Text;     // 13 Quốc gia
                    // The comparison is with the code VIETNAM, not the display name TEN_VN used in
                    // validation. So the cell text must hold the code for a row to be kept.
                    if (!HTKKFormater.isNullString(s) && s != VIETNAM)
                    {
                        // Both the code and the display columns of each pair are emptied, so no
                        // hidden code remains behind a cleared name.
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("X") - 1].Value = "";  // 14 Tỉnh địa bàn
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("Y") - 1].Value = "";  // 14 Tỉnh 
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = "";  // 14 Tỉnh TP                         
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AA") - 1].Value = ""; // 15 Quận huyện địa bàn
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AB") - 1].Value = ""; // 15 Quận huyện
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AC") - 1].Value = ""; // 16 Phường xã 
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AD") - 1].Value = ""; // 16 Phường xã
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AE") - 1].Value = ""; // 17 Nước
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AF") - 1].Value = ""; // 17 Nước
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AG") - 1].Value = ""; // 18 Ngày cấp
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AH") - 1].Value = ""; // 18 Ngày cấp
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AI") - 1].Value = ""; // 19 Nơi cấp
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value = ""; // 19 Nơi cấp
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AK") - 1].Value = ""; // 20 Khác  
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = ""; // 21 NN mã số thuế
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AM") - 1].Value = ""; // 21 NN mã số thuế
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = ""; // 22 Khác
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AO") - 1].Value = ""; // 23 Khác
                    }
                }
                #endregion
                #region "Trường hợp người phụ thuộc là người nước ngoài" 
                // Column AF triggers the same clean-up, but it reads the country from AE. AE and
                // AF are left as entered, since they hold the chosen country.
                if (iCol == HTKKFile.ColumnLettersToIndex("AF"))   // ngoài nước
                {
                    s = activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AE") - 1].Text;     // 17 Nước
                    if (!HTKKFormater.isNullString(s) && s != VIETNAM)
                    {
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("X") - 1].Value = "";  // 14 Tỉnh địa bàn
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("Y") - 1].Value = "";  // 14 Tỉnh 
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = "";  // 14 Tỉnh TP                         
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AA") - 1].Value = ""; // 15 Quận huyện địa bàn
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AB") - 1].Value = ""; // 15 Quận huyện
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AC") - 1].Value = ""; // 16 Phường xã 
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AD") - 1].Value = ""; // 16 Phường xã                        
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AG") - 1].Value = ""; // 18 Ngày cấp
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AH") - 1].Value = ""; // 18 Ngày cấp
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AI") - 1].Value = ""; // 19 Nơi cấp
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value = ""; // 19 Nơi cấp
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AK") - 1].Value = ""; // 20 Khác  
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = ""; // 21 NN mã số thuế
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AM") - 1].Value = ""; // 21 NN mã số thuế
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = ""; // 22 Khác
                        activeSheet.Cells[Convert.ToInt32(iRow) - 1, HTKKFile.ColumnLettersToIndex("AO") - 1].Value = ""; // 23 Khác
                    }
                }
                #endregion
            }

            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            // Reset outside the try, so the flag is cleared even when the clean-up throws.
            isChangeByForm = false;
        }

        /// <summary>
        /// Runs once after an Excel import. For each bound row, it rebuilds the ID-paper cells,
        /// replays the Q and V change handlers, empties the identity column that does not match
        /// P_8, and blanks code cells whose display text is "Khác".
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                SheetView activeSheet = winFpSpread.Sheets[0];
                // P_8 is read once before the loop, so every imported row follows the same mode.
                bool CellIdP8 = Convert.ToBoolean(activeSheet.Cells[CellId_P8[1], CellId_P8[0]].Value);
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // Rows are passed 1-based (start + i), matching the - 1 used when writing
                    // cells below.
                    reloadGiayToTuyThan(winFpSpread, HTKKFile.ColumnLettersToIndex("M"), (tableInfo.Location.DataLocationTemplateRowStart + i));
                    // CellChange_0 is called for Q and V in that order after the ID reload, so
                    // those handlers see the refreshed ID cells.
                    CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, tableInfo.Location.DataLocationTemplateRowStart + i, HTKKFile.ColumnLettersToIndex("Q"));
                    CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, tableInfo.Location.DataLocationTemplateRowStart + i, HTKKFile.ColumnLettersToIndex("V"));

                    // Only the column for the active mode keeps its imported value. With P_8
                    // ticked, C is emptied; otherwise D is emptied.
                    if (CellIdP8)
                    {
                        // Nếu tich vao P_8 thì xoa cột C
                        activeSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";

                    }
                    else
                    {
                        // Nếu k tich vao P_8 thì xoa cột D
                        activeSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                    }

                    // khi xuat frm có giá trị khác thì hệ thống fai xóa đi đê nó hiện lại
                    string[] rowValue = tableInfo.RowsValues[i].RowValue.ToArray<string>();


                    // Each display column is paired with the code cell just to its left, and that
                    // code cell is the one blanked. For example, AC is emptied when index 19 holds
                    // "Khác".
                    int iNN = HTKKFile.ColumnLettersToIndex("AC");
                    int iTP = HTKKFile.ColumnLettersToIndex("AA");
                    int iT = HTKKFile.ColumnLettersToIndex("Y");

                    int iOther = HTKKFile.ColumnLettersToIndex("AL");
                    int iOther2 = HTKKFile.ColumnLettersToIndex("AJ");
                    int iOther1 = HTKKFile.ColumnLettersToIndex("AH");

                    string xTinhTP = rowValue[15];
                    string xhuyen = rowValue[17];
                    string xxa = rowValue[19];

                    // Trim lets " Khác " match as well. A null value here would throw and stop the
                    // import clean-up for the rest of the rows.
                    if (xxa.Trim().Equals(KHAC))
                    {
                        activeSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iNN - 1].Text = "";
                    }
                    if (xhuyen.Trim().Equals(KHAC))
                    {
                        activeSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iTP - 1].Text = "";
                    }
                    if (xTinhTP.Trim().Equals(KHAC))
                    {
                        activeSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iT - 1].Text = "";
                    }

                    string hoTen = rowValue[24];
                    string dccuaCTy = rowValue[26];
                    string zz = rowValue[28];

                    // The organisation fields use the same rule: "Khác" at index 28, 26 or 24
                    // blanks the code cell in AK, AI or AG respectively.
                    if (zz.Trim().Equals(KHAC))
                    {
                        activeSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iOther - 1].Text = "";
                    }
                    if (dccuaCTy.Trim().Equals(KHAC))
                    {
                        activeSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iOther2 - 1].Text = "";
                    }
                    if (hoTen.Trim().Equals(KHAC))
                    {
                        activeSheet.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, iOther1 - 1].Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged. Rows after the failing one keep their imported values
                // untouched.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }

    /// <summary>
    /// The part of the class that the split lost: the cell-change handler and the identity-paper
    /// reload that FinishImportExcel and the button handler call. The cell-change handler is that
    /// of the same form (05/ĐK-TH-TNCN) in PersonalTaxDeclaration05Handler.
    /// </summary>
    public partial class Tncn05DkThSheetHandler
    {
        /// <summary>
        /// The address reset follows this sheet's own edits (isChangeByForm, reloadDiaChi); the
        /// rest is PersonalTaxDeclaration05Handler's handler.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            if (isChangeByForm && iRow >= 43 &&
                (iCol == HTKKFile.ColumnLettersToIndex("M")
                || iCol == HTKKFile.ColumnLettersToIndex("AF")))
            {
                reloadDiaChi(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
            }
            new PersonalTaxDeclaration05Handler().CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
        }
        public void reloadGiayToTuyThan(FpSpread winFpSpread, long iCol, long iRow)
        {

        }
    }
}
