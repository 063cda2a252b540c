/*
 * A Windows Forms tax-declaration form built around a FarPoint spreadsheet (winFpSpread).
 * UpdateCtForDoiTac takes one row of the last sheet and copies partner data into that row's BE–BL
 * columns. It reads the partner name from column H and the nationality code from BL, then clears
 * the target cells and refills them according to the indicator type passed in. Any exception is
 * logged and not rethrown, so the caller sees no failure.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Xml.Schema;
using System.Web.Services;
using System.Web.Services.Protocols;
using Ionic.Zip;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Business;
namespace HTKK
{
    public partial class frmWinToKhai : Form
    {
        // Mã tỉnh, mã huyện vừa chọn trên tờ khai, dùng để nạp danh mục huyện, xã
        private string maTinhTP = "";
        private string maQuanHuyen = "";
        // Giá trị đã chọn của các ô danh mục, theo khóa dòng + cột
        private Dictionary<string, string> selectValueOld = new Dictionary<string, string>();
        private string _tenDai = "";

        /// <summary>
        /// The designer-generated InitializeComponent builds the controls, including winFpSpread,
        /// before any method here touches the sheets.
        /// </summary>
        public frmWinToKhai()
        {
            InitializeComponent();
        }

        /// <summary>
        /// row_01_1_KHBS is a 1-based row number, and every cell access subtracts 1 to get
        /// FarPoint's 0-based index. loaiChiTieu picks the branch as "1" to "4". Any other value,
        /// including null, only clears the target cells.
        /// </summary>
        public void UpdateCtForDoiTac(string loaiChiTieu, int row_01_1_KHBS)
        {
            try
            {
                // Column letters become numbers once up front. Every use subtracts 1, so
                // ColumnLettersToIndex is treated as returning 1-based positions.
                int column_01_1_KHBS_B = HTKKFile.ColumnLettersToIndex("B");
                int column_01_1_KHBS_H = HTKKFile.ColumnLettersToIndex("H");
                int column_01_1_KHBS_BY = HTKKFile.ColumnLettersToIndex("BY");
                int column_01_1_KHBS_P = HTKKFile.ColumnLettersToIndex("P");
                int column_01_1_KHBS_R = HTKKFile.ColumnLettersToIndex("R");
                int column_01_1_KHBS_V = HTKKFile.ColumnLettersToIndex("V");
                int column_01_1_KHBS_Z = HTKKFile.ColumnLettersToIndex("Z");
                int column_01_1_KHBS_AD = HTKKFile.ColumnLettersToIndex("AD");
                int column_01_1_KHBS_AH = HTKKFile.ColumnLettersToIndex("AH");
                int column_01_1_KHBS_CA = HTKKFile.ColumnLettersToIndex("CA");

                int column_01_1_KHBS_BR = HTKKFile.ColumnLettersToIndex("BR");
                int column_01_1_KHBS_BS = HTKKFile.ColumnLettersToIndex("BS");
                int column_01_1_KHBS_BT = HTKKFile.ColumnLettersToIndex("BT");
                int column_01_1_KHBS_G = HTKKFile.ColumnLettersToIndex("G");
                int column_01_1_KHBS_BV = HTKKFile.ColumnLettersToIndex("BV");
                int column_01_1_KHBS_BX = HTKKFile.ColumnLettersToIndex("BX");
                int column_01_1_KHBS_BW = HTKKFile.ColumnLettersToIndex("BW");
                int column_01_1_KHBS_BD = HTKKFile.ColumnLettersToIndex("BD");
                int column_01_1_KHBS_BN = HTKKFile.ColumnLettersToIndex("BN");
                int column_01_1_KHBS_BO = HTKKFile.ColumnLettersToIndex("BO");
                int column_01_1_KHBS_BM = HTKKFile.ColumnLettersToIndex("BM");
                int column_01_1_KHBS_BE = HTKKFile.ColumnLettersToIndex("BE");
                int column_01_1_KHBS_BF = HTKKFile.ColumnLettersToIndex("BF");
                int column_01_1_KHBS_BG = HTKKFile.ColumnLettersToIndex("BG");
                int column_01_1_KHBS_BH = HTKKFile.ColumnLettersToIndex("BH");
                int column_01_1_KHBS_BI = HTKKFile.ColumnLettersToIndex("BI");
                int column_01_1_KHBS_BJ = HTKKFile.ColumnLettersToIndex("BJ");
                int column_01_1_KHBS_BK = HTKKFile.ColumnLettersToIndex("BK");
                int column_01_1_KHBS_BL = HTKKFile.ColumnLettersToIndex("BL");

                // The target sheet is the spreadsheet sheet at the last index of
                // WinSettings.ToKhaiInfo.SheetInfos. If that list is empty the index is -1, the
                // access throws, and the catch below logs it.
                int indexSheetKHBS = WinSettings.ToKhaiInfo.SheetInfos.Count - 1;
                FarPoint.Win.Spread.SheetView sheetKHBS = winFpSpread.Sheets[indexSheetKHBS];

                // These five cells are reset before the branches run, so values from an earlier
                // call don't survive a change of indicator type. BG, BH and BL are not cleared
                // here, but each branch overwrites them.
                sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BE - 1].Value = "";
                sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BF - 1].Value = "";
                sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BI - 1].Value = "";
                sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BJ - 1].Value = "";
                sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BK - 1].Value = "";

                string tenDoiTac_01 = sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_H - 1].Text.ToString().Trim();
                // An empty BL cell yields "" rather than a null reference, which keeps the Trim
                // and the prefix test safe.
                string maQuoctich_01 = (sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BL - 1].Value == null ? "" : (sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BL - 1].Value.ToString().Trim()));
                // With no nationality code the name is kept exactly as read from H.
                if (maQuoctich_01 != null && !string.IsNullOrEmpty(maQuoctich_01))
                {
                    if (tenDoiTac_01.StartsWith(maQuoctich_01 + " - "))
                    {
                        // Strips a leading "code - " prefix from the displayed partner name. With
                        // nationality code "VN" and name text "VN - Partner", this drops 2 + 3 = 5
                        // characters and leaves "Partner". It applies only when the separator
                        // directly follows the code.
                        tenDoiTac_01 = tenDoiTac_01.Substring((" - ".Length) + maQuoctich_01.Length, tenDoiTac_01.Length - ((" - ".Length) + maQuoctich_01.Length));
                    }
                }



                // Type 1 fills the BE/BF pair: BE gets BY's raw value and BF gets the name with
                // its code prefix removed. BG, BH and BL are set as in types 3 and 4.
                if (loaiChiTieu == "1")
                {
                    sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BE - 1].Value = sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BY - 1].Value;

                    sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BF - 1].Value = tenDoiTac_01;
                    string maSoThue_01 = sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BX - 1].Text.Trim();
                    sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BG - 1].Value = maSoThue_01;
                    string diaChi_01 = sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_P - 1].Text.Trim();
                    // The address from P goes through GeneralFunctions.ReplaceFromStart with the
                    // tax code plus " - " as the prefix argument. This uses the same "code - "
                    // pattern as the name stripping above.
                    sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BH - 1].Value = GeneralFunctions.ReplaceFromStart(diaChi_01, maSoThue_01 + " - ");

                    // BL is rewritten with the trimmed code it was read from, replacing any
                    // surrounding spaces.
                    sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BL - 1].Value = maQuoctich_01;
                };

                if (loaiChiTieu == "2")
                {
                    // Type 2 copies raw cell values, not trimmed text. BH receives H's value
                    // directly, without the prefix stripping applied to the name, and BL is left
                    // unchanged.
                    sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BG - 1].Value = sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BX - 1].Value;
                    sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BH - 1].Value = sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_H - 1].Value;

                };

                if (loaiChiTieu == "3")
                {
                    // Type 3 mirrors type 1 but writes into the BI/BJ pair instead of BE/BF. BE
                    // and BF stay empty from the reset.
                    sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BI - 1].Value = sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BY - 1].Value;
                    sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BJ - 1].Value = tenDoiTac_01;
                    string maSoThue_01 = sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BX - 1].Text.Trim();
                    sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BG - 1].Value = maSoThue_01;
                    string diaChi_01 = sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_P - 1].Text.Trim();
                    sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BH - 1].Value = GeneralFunctions.ReplaceFromStart(diaChi_01, maSoThue_01 + " - ");

                    sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BL - 1].Value = maQuoctich_01;


                };

                if (loaiChiTieu == "4")
                {

                    string maSoThue_01 = sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BX - 1].Text.Trim();
                    sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BG - 1].Value = maSoThue_01;
                    string diaChi_01 = sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_P - 1].Text.Trim();
                    sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BH - 1].Value = GeneralFunctions.ReplaceFromStart(diaChi_01, maSoThue_01 + " - ");

                    // Type 4 leaves BE, BF, BI and BJ empty. It stores in BL the result of
                    // GeneralFunctions.FormatKey2 applied to the code and the stripped name with "
                    // - ", in place of the bare code.
                    sheetKHBS.Cells[row_01_1_KHBS - 1, column_01_1_KHBS_BL - 1].Value = GeneralFunctions.FormatKey2(maQuoctich_01, tenDoiTac_01, " - ");
                };



            }
            catch (Exception exc)
            {
                // Failures are recorded under this method's name and swallowed. Cells already
                // written before the exception keep their new values.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }
        }

    }
}
