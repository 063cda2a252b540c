/*
 * Checks, locks and tidies the rows of the first table on the first sheet of a FarPoint Spread
 * form, and patches the exported XML. The G8/P8 option pair decides whether each row is keyed by
 * tax code in column D or by full name in column C. ButtonClick_0 and AutoBindData_0 keep the two
 * options opposite and lock the matching column, and isValidDuLieuTK applies the matching set of
 * required fields, marks failing cells pink with messages read from the sheet, then calls
 * removeMaKhac and colors the tab. The paper type at RowValue[5] and the flag at RowValue[35]
 * (while editing, the text in L and the value in O) decide whether the ID number in Q or the
 * document fields T, U, V and AP are editable and required. CellEditchange_0 raises
 * isChangeByForm, CellChange_0 reads it before calling reloadDiaChi to clear address cells, and
 * reloadDiaChi lowers it again. FinishImportExcel, FinishImportXML and ExportXML_0 adjust the data
 * after import and before export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no row data of its own. Its only mutable state is isChangeByForm, so the same instance
    /// has to receive CellEditchange_0 and the CellChange_0 that follows it for the address reset
    /// to fire.
    /// </summary>
    public class PersonalTaxDeclaration05Handler
    {
        /// <summary>
        /// Cell names such as "G_8" are turned into an index pair by GeneralFunctions.ArrayCellId.
        /// Element 1 of the pair is used as the zero-based sheet row and element 0 as the column,
        /// as in sView.Cells[id[1], id[0]]. G_8 and P_8 are the two options that choose between
        /// tax-code mode and name mode.
        /// </summary>
        private string CellID_G8 = "G_8";
        /// <summary>
        /// Set by CellEditchange_0, read by CellChange_0 and cleared at the end of reloadDiaChi. It
        /// starts false, so no address reset can happen before an edit has been typed into the
        /// form.
        /// </summary>
        private bool isChangeByForm = false;
        private string CellID_P8 = "P_8";
        private string CellID_G35 = "G_35";
        private string CellID_T35 = "T_35";
        private string CellID_G10 = "G_10";
        private string CellID_G12 = "G_12";
        /// <summary>
        /// Compared with the paper type at RowValue[5] during validation and binding, and with the
        /// text of columns L and AE during editing. It is a different value from TEN_VN, which the
        /// validation compares with the country at RowValue[21].
        /// </summary>
        private const string VIETNAM = "VN";
        private const string CMND = "1010";
        private const string CCCD = "2080";
        private const string ho_chieu = "1020";
        /// <summary>
        /// Compared exactly, with no trimming, against the country at RowValue[21]. A country
        /// stored in any other form, such as "VN", does not match and takes the non-Vietnam
        /// branches of the hometown checks.
        /// </summary>
        private const string TEN_VN = "Việt Nam";
        /// <summary>
        /// A place name equal to this text counts as an "other" entry. Depending on the branch it
        /// waives the matching code check or is itself flagged with E_20, and removeMaKhac and
        /// FinishImportExcel clear the code or display cell paired with it.
        /// </summary>
        private const string KHAC = "Khác";
        #region Row Col
        /// <summary>
        /// Each getter parses the cell name again on every access, so the pair is recomputed each
        /// time rather than kept.
        /// </summary>
        private int[] CellId_G8
        {
            get { return GeneralFunctions.ArrayCellId(CellID_G8); }
        }
        private int[] CellId_P8
        {
            get { return GeneralFunctions.ArrayCellId(CellID_P8); }
        }
        private int[] CellId_G35
        {
            get { return GeneralFunctions.ArrayCellId(CellID_G35); }
        }
        private int[] CellId_T35
        {
            get { return GeneralFunctions.ArrayCellId(CellID_T35); }
        }

        private int[] CellId_G10
        {
            get { return GeneralFunctions.ArrayCellId(CellID_G10); }
        }
        private int[] CellId_G12
        {
            get { return GeneralFunctions.ArrayCellId(CellID_G12); }
        }

        #endregion
        /// <summary>
        /// This checks every data row of the first table and turns invalid cells pink with a
        /// message taken from the E_ cells. Any failure raises level to 2. With G8 unchecked, the
        /// tax code (D) is required and checked for duplicates. With G8 checked, the full name (C)
        /// is required and the tax code is optional. The tab turns pink at level 2, yellow at level
        /// 1 and white otherwise. Level 1 can only come from the value passed in under key 0.
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int level = 0;
                // TryGetValue leaves level at 0 when key 0 is missing.
                levelWarning.TryGetValue(0, out level);
                // Only the first sheet and the first table of its sheet info are validated. The
                // other tables on the sheet are touched only later by removeMaKhac.
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                int[] index_G8 = GeneralFunctions.ArrayCellId("G_8");
                int[] index_P8 = GeneralFunctions.ArrayCellId("P_8");
                int[] index_G35 = GeneralFunctions.ArrayCellId("G_35");
                int[] index_U35 = GeneralFunctions.ArrayCellId("U_35");

                // Passing false as the default means an empty or unreadable G8 is treated as
                // unchecked, so such a sheet is validated in tax-code mode.
                bool b_G8 = ConvertHelpers.ToBoolOrDefault(sView.Cells[GeneralFunctions.ArrayCellId("G_8")[1], GeneralFunctions.ArrayCellId("G_8")[0]].Value, false);
                string mstcq = TTinChung.mst;
                HTKKCMCTableInfo tbl = sInfo.Tables[0];
                HTKKCMCDataLocation oRowCol = tbl.Location;
                // DataLocationTemplateRowStart is one-based, so subtracting one gives the
                // zero-based sheet row of the first record, and rowdl + r is the sheet row of
                // record r. For example, start 10 gives rowdl 9, and record 2 is marked on sheet
                // row 11.
                int rowdl = oRowCol.DataLocationTemplateRowStart - 1;
                List<HTKKCMCRowValue> lstRowValue = tbl.RowsValues;
                // The loop index r addresses RowsValues and the sheet row at the same time. This
                // relies on record r being shown on sheet row rowdl + r, with no gaps between
                // records.
                for (int r = 0; r < lstRowValue.Count; r++)
                {
                    // Each value is checked against a fixed column where its mark is shown: [0] on
                    // C, [1] on D, [2] on G, [3] and [4] on K, [6] on M, [8] on Q, [10] on T, [11]
                    // on U, [12] on V. The reads go up to RowValue[35], so every record must carry
                    // at least 36 values.
                    string[] RowValue = lstRowValue[r].RowValue.ToArray();

                    //remove Validate


                    HTKKFile.RemoveValidate(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("C") - 1, false);
                    // Every column the checks below can mark is reset before the checks run. A
                    // cell that was corrected since the previous run therefore loses its old pink
                    // mark and message.
                    HTKKFile.RemoveValidate(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                    HTKKFile.RemoveValidate(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("G") - 1, false);
                    HTKKFile.RemoveValidate(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("Q") - 1, false);
                    HTKKFile.RemoveValidate(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("K") - 1, false);
                    HTKKFile.RemoveValidate(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                    HTKKFile.RemoveValidate(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("T") - 1, false);
                    HTKKFile.RemoveValidate(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("U") - 1, false);
                    HTKKFile.RemoveValidate(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                    HTKKFile.RemoveValidate(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("X") - 1, false);
                    HTKKFile.RemoveValidate(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("Z") - 1, false);
                    HTKKFile.RemoveValidate(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                    HTKKFile.RemoveValidate(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AD") - 1, false);
                    HTKKFile.RemoveValidate(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AF") - 1, false);
                    HTKKFile.RemoveValidate(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AG") - 1, false);
                    HTKKFile.RemoveValidate(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AI") - 1, false);
                    HTKKFile.RemoveValidate(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AK") - 1, false);
                    HTKKFile.RemoveValidate(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                    HTKKFile.RemoveValidate(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("P") - 1, false);


                    // G8 unchecked is tax-code mode: the tax code in D is required and compared
                    // with the declarer and the other rows. The else branch further down is name
                    // mode, with the full name required and the tax code optional.
                    if (!b_G8)
                    {

                        //Kiểm tra file import ngày tháng xx/xx/xxxx
                        string NgayCap = RowValue[2];
                        // An unparseable date comes back as DateTime.MinValue, which the branches
                        // below test for. Empty is tested first so it gets its own message, E_38
                        // rather than E_39.
                        DateTime dateConvert = ConvertHelpers.ConvertToDateTime(NgayCap, "dd/MM/yyyy");
                        if (String.IsNullOrEmpty(NgayCap))
                        {
                            // E_38 is shown on G for an empty value at RowValue[2].
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38")));
                            level = 2;
                        }
                        else
                        if (dateConvert == DateTime.MinValue)
                        {
                            // The three outcomes on G are exclusive, so a row gets at most one of
                            // E_38, E_39 and E_40 from this chain.
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_39")));
                            level = 2;

                        }
                        else
                        if (dateConvert > DateTime.Now)
                        {
                            // The parsed date is compared with the current local date and time, so
                            // a later value is flagged with E_40.
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_40")));
                            level = 2;
                        }

                        // Kiếm tra file import số hộ chiếu là số 
                        string LoaiGiayTo = RowValue[5];
                        // RowValue[8] is the ID number whose marks go on Q, and RowValue[5] is the
                        // paper type that is compared with VIETNAM.
                        string SoCMND = RowValue[8];
                        // An empty or unreadable flag counts as false. That keeps a Vietnamese row
                        // on the ID-number path, where an empty number is an error.
                        bool ToBool = ConvertHelpers.ToBoolOrDefault(RowValue[35], false);
                        // For Vietnamese papers, an empty number is accepted only when the flag in
                        // RowValue[35] is set. Otherwise the number must be exactly 12 characters
                        // and numeric, and the length is checked before the digits. For other
                        // paper types the number is not checked here.
                        if (String.IsNullOrEmpty(SoCMND) && LoaiGiayTo.Equals(VIETNAM))
                        {

                            if (!ToBool)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43")));
                                level = 2;
                            }

                        }
                        else if (LoaiGiayTo.Equals(VIETNAM) && SoCMND.Length != 12)
                        {
                            // For example, "12345" gets E_46 because its length is 5, while a
                            // 12-character value that is not all digits reaches the next test and
                            // gets E_65. A Vietnamese row with the flag set but with a number
                            // filled in is still held to both tests.
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46")));
                            level = 2;
                        }
                        else if (LoaiGiayTo.Equals(VIETNAM) && !HTKKFormater.IsNumber(SoCMND))
                        {
                            // E_65 goes on the same cell Q as the missing and wrong-length
                            // messages, so Q shows only the first failure found.
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_65")));
                            level = 2;
                        }
                        // Kiểm tra file import Ngày Hết Cấp Giấy tờ xx/xx/xxx     
                        string NgayHHCap = RowValue[10];
                        // Expiry date, issue date and place of issue are required for
                        // non-Vietnamese papers, and for Vietnamese papers with the RowValue[35]
                        // flag set.
                        if ((String.IsNullOrEmpty(NgayHHCap)) && (!LoaiGiayTo.Equals(VIETNAM) || (LoaiGiayTo.Equals(VIETNAM) && ToBool)))
                        {
                            // E_44 goes on T when the expiry value at RowValue[10] is empty where
                            // required. This value is tested only for emptiness.
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44")));
                            level = 2;

                        }


                        // Kiểm tra file import Ngày cấp xx/xx/xxxx
                        String NgayCapGT = RowValue[11];
                        DateTime ngaycap = ConvertHelpers.ConvertToDateTime(NgayCapGT, "dd/MM/yyyy");

                        // The issue-date chain gives at most one mark on U, in this order: missing
                        // (E_47), unreadable (E_49), in the future (E_48), not after the date in G
                        // (E_63). The first two apply only where the document fields are required,
                        // while the future test applies to every row.
                        if ((String.IsNullOrEmpty(NgayCapGT)) && (!LoaiGiayTo.Equals(VIETNAM) || (LoaiGiayTo.Equals(VIETNAM) && ToBool)))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_47")));
                            level = 2;

                        }
                        else if (ngaycap == DateTime.MinValue && (!LoaiGiayTo.Equals(VIETNAM) || (LoaiGiayTo.Equals(VIETNAM) && ToBool)))
                        {
                            // For a Vietnamese row without the flag, unreadable text yields
                            // MinValue. MinValue is not in the future and then fails the ngaycap
                            // != MinValue test below, so such text leaves U unmarked.
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_49")));
                            level = 2;

                        }
                        else if (ngaycap > DateTime.Now)
                        {
                            // Any parsed issue date later than the current moment gets E_48,
                            // whatever the paper type or flag.
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_48")));
                            level = 2;
                        }
                        else
                            if (!String.IsNullOrEmpty(NgayCap))
                        {
                            // The comparison happens only when both dates parsed. An empty G was
                            // already marked E_38, and an unreadable G, held as MinValue, is
                            // excluded by the inner test.
                            if (ngaycap != DateTime.MinValue)
                            {
                                // Reached only when the issue date in column U parsed and is not
                                // in the future. The date in column G must fall strictly before
                                // it, so equal dates are flagged as well: G 01/03/2020 with U
                                // 01/03/2020 fails, and G 28/02/2020 with U 01/03/2020 passes.
                                if (dateConvert != DateTime.MinValue && dateConvert >= ngaycap)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_63")));
                                    level = 2;
                                }
                            }
                        }

                        // Kiểm tra file import nơi cấp xx/xxx
                        string NoiCap = RowValue[12];
                        // The place of issue at RowValue[12] follows the same required rule as the
                        // expiry and issue dates, and only its emptiness is tested. A failure puts
                        // E_50 on V.
                        if ((String.IsNullOrEmpty(NoiCap)) && (!LoaiGiayTo.Equals(VIETNAM) || (LoaiGiayTo.Equals(VIETNAM) && ToBool)))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_50")));
                            level = 2;
                        }

                        // Kiểm tra mã số thuế TNCN
                        string mst = RowValue[1];
                        // RowValue[1] holds the tax code whose marks go on D. In this mode an
                        // empty code gets E_61, whereas name mode accepts an empty code.
                        if (String.IsNullOrEmpty(mst))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_61")));
                            level = 2;
                        }
                        else if (!ValidateBase.CheckMaSoThueCCCD(mst))
                        {
                            // A code that fails the format check stops here, so a malformed code
                            // is not also reported as the declarer's own code or as a duplicate.
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")));
                            level = 2;
                        }
                        else
                        {
                            // The count includes the current row, so a value above 1 means at
                            // least one other row has the same tax code. The check against the
                            // declarer's own code comes first, so a row matching both gets only
                            // E_17.
                            int soLanTrung = tbl.RowsValues.Count(x => x.RowValue[1].Equals(mst));
                            // Example: codes "A", "B", "A" on records 0 to 2 give a count of 2 for
                            // records 0 and 2, so both get E_18 and record 1 passes. The match is
                            // exact and case-sensitive, and the count also includes records in
                            // which the same text failed elsewhere.
                            if (mst.Equals(TTinChung.mst))
                            {
                                // E_17 is shown when the row's code equals TTinChung.mst, the tax
                                // code held in the shared information.
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")));
                                level = 2;
                            }
                            else if (soLanTrung > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18")));
                                level = 2;
                            }
                        }

                        // Kiểm tra file import xxxx tương ứng địa bàn
                        string MaDLQly = RowValue[3];
                        string MaTTThue = RowValue[4];
                        // The code in RowValue[3] is checked only when RowValue[4] is filled, and
                        // it must be exactly "1" or "2".
                        if (String.IsNullOrEmpty(MaTTThue))
                        {
                            // In this mode an empty RowValue[4] gets E_67 on K.
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("K") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_67")));
                            level = 2;
                        }
                        else
                        {
                            // The match is exact with no trimming, so " 1" or "01" is rejected
                            // with E_25. When RowValue[4] is empty, RowValue[3] is not examined at
                            // all.
                            if (MaDLQly.Equals("1") || MaDLQly.Equals("2"))
                            {
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("K") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")));
                                level = 2;

                            }
                        }

                        // Kiểm tra file import số tk ngân hàng     
                        string SoTK = RowValue[6];
                        // The bank account at RowValue[6] is required in both modes, and only its
                        // emptiness is tested. A failure puts E_42 on M.
                        if (String.IsNullOrEmpty(SoTK))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_42")));
                            level = 2;

                        }

                        //Kiểm tra file import tỉnh thành quê quán
                        string tenTinhThanhQue = RowValue[13];
                        string tenTinhThanhMa = RowValue[14];
                        string tenQuanHuyenQue = RowValue[15];
                        string tenQuanHuyenMa = RowValue[16];
                        string tenXaPhuongQue = RowValue[17];
                        string tenXaPhuongMa = RowValue[18];
                        string tenXaPhuongKhac = RowValue[19];
                        string tenTinhThanhKhac = RowValue[20];
                        string ma_quoc_gia = RowValue[21];
                        // The hometown address is checked only when the country is Vietnam and
                        // some part of it is filled. The district may be empty only when the
                        // province code equals "5050307". "Khác" in a name field waives the
                        // matching code requirement. ValidateDiaBan2Cap then checks that the three
                        // codes belong together and marks both AD and Z if they do not.
                        if (TEN_VN.Equals(ma_quoc_gia) && !String.IsNullOrEmpty(tenTinhThanhQue + tenQuanHuyenQue + tenXaPhuongKhac + ma_quoc_gia))
                        {
                            if (String.IsNullOrEmpty(tenTinhThanhQue))
                            {
                                // E_51 goes on X when the name at RowValue[13] is empty.
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51")));
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(tenQuanHuyenQue) && !tenTinhThanhMa.Equals("5050307"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54")));
                                level = 2;
                            }
                            else
                            {
                                // Reached when the district name is filled or the province code is
                                // "5050307". It is the province code at RowValue[14] that must be
                                // present. With an empty district, the code is "5050307" by the
                                // branch condition, so no E_32 follows.
                                if (tenQuanHuyenQue.Trim() != KHAC && String.IsNullOrEmpty(tenTinhThanhMa))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")));
                                    level = 2;
                                }
                            }
                            // The ward is judged by RowValue[19], with marks on AD. In this mode
                            // an exact "Khác" there waives the ward code and is not itself
                            // flagged.
                            if (String.IsNullOrEmpty(tenXaPhuongKhac))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_52")));
                                level = 2;
                            }
                            else
                            if (tenXaPhuongKhac.Trim() != KHAC && String.IsNullOrEmpty(tenXaPhuongMa))
                            {
                                // E_34 is set when the ward is neither empty nor "Khác" after
                                // trimming and the ward code at RowValue[18] is empty.
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")));
                                level = 2;
                            }

                            // Within this branch ma_quoc_gia equals TEN_VN, so AF ends up marked
                            // E_35 whenever RowValue[20] is empty.
                            if (String.IsNullOrEmpty(ma_quoc_gia))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_55")));
                                level = 2;
                            }
                            else
                            if (String.IsNullOrEmpty(tenTinhThanhKhac))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")));
                                level = 2;
                            }

                            // ValidateDiaBan2Cap receives RowValue[18], [16] and [14]. It runs
                            // even when some of these codes are empty or paired with "Khác",
                            // because removeMaKhac clears such codes only after this loop.
                            if (!GeneralFunctions.ValidateDiaBan2Cap(tenXaPhuongMa, tenQuanHuyenMa, tenTinhThanhMa))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                level = 2;
                            }
                        }
                        else if (!String.IsNullOrEmpty(tenTinhThanhQue + tenQuanHuyenQue + tenXaPhuongKhac + ma_quoc_gia) && !TEN_VN.Equals(ma_quoc_gia))
                        {
                            if (String.IsNullOrEmpty(tenTinhThanhQue))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51")));
                                level = 2;
                            }

                            if (String.IsNullOrEmpty(ma_quoc_gia))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_55")));
                                level = 2;
                            }
                            else
                            if (String.IsNullOrEmpty(tenTinhThanhKhac))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")));
                                level = 2;
                            }
                        }
                        else
                        {
                            // Reached only when the country and the three joined name values are
                            // all empty.
                            if (TEN_VN.Equals(ma_quoc_gia) && tenQuanHuyenQue.Equals(KHAC))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                level = 2;
                            }

                            if (TEN_VN.Equals(ma_quoc_gia) && tenXaPhuongKhac.Equals(KHAC))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                level = 2;
                            }
                        }

                        // kiểm tra tỉnh thành khác, quận huyên khác, xã phường khác
                        string tenTinhThanhDCThuongTru = RowValue[22];
                        // Permanent-address values: [22], [24] and [28] are the names tested with
                        // marks on AG, AI and AM, and [27], [25] and [23] are the codes passed to
                        // ValidateDiaBan2Cap in that order.
                        string tenTinhThanhMaDCThuongTru = RowValue[23];
                        string tenQuanHuyenDCThuongTru = RowValue[24];
                        string tenQuanHuyenMaDCThuongTru = RowValue[25];
                        string tenXaPhuongDCThuongTru = RowValue[26];
                        string tenXaPhuongMaDCThuongTru = RowValue[27];
                        string tenXaPhuongKhacDCThuongTru = RowValue[28];

                        // The permanent address is optional in this mode: it is checked only if
                        // one of its name parts is filled. Choosing "Khác" for the district or
                        // ward is itself flagged here.
                        if (!String.IsNullOrEmpty(tenTinhThanhDCThuongTru + tenQuanHuyenDCThuongTru + tenXaPhuongKhacDCThuongTru))
                        {
                            if (String.IsNullOrEmpty(tenTinhThanhDCThuongTru))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AG") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_56")));
                                level = 2;
                            }
                            // As with the hometown, an empty district is allowed only under the
                            // province code "5050307". Any other empty district gets E_59 on AI.
                            if (String.IsNullOrEmpty(tenQuanHuyenDCThuongTru) && !tenTinhThanhMaDCThuongTru.Equals("5050307"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_59")));
                                level = 2;
                            }
                            else if (tenQuanHuyenDCThuongTru.Equals(KHAC))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                level = 2;
                            }
                            else
                            {
                                if (tenQuanHuyenDCThuongTru.Trim() != KHAC && String.IsNullOrEmpty(tenTinhThanhMaDCThuongTru))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")));
                                    level = 2;
                                }
                            }
                            if (String.IsNullOrEmpty(tenXaPhuongKhacDCThuongTru))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                                level = 2;
                            }
                            else if (tenXaPhuongKhacDCThuongTru.Equals(KHAC))
                            {
                                // The ward follows the same pattern as the district: an exact
                                // "Khác" gets E_20 here, before the ward-code test below.
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                level = 2;
                            }
                            else
                            if (tenXaPhuongKhacDCThuongTru.Trim() != KHAC && String.IsNullOrEmpty(tenXaPhuongMaDCThuongTru))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")));
                                level = 2;
                            }
                            // When the three codes do not belong together, E_20 is set on AM and
                            // AI. This comes after any earlier mark set on those cells for this
                            // row.
                            if (!GeneralFunctions.ValidateDiaBan2Cap(tenXaPhuongMaDCThuongTru, tenQuanHuyenMaDCThuongTru, tenTinhThanhMaDCThuongTru))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                level = 2;
                            }
                        }
                    }
                    else
                    {
                        // Kiểm tra họ tên
                        string HoTen = RowValue[0];
                        if (String.IsNullOrEmpty(HoTen))
                        {
                            // In name mode the name at RowValue[0] is required, and an empty one
                            // gets E_37 on C.
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("C") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")));
                            level = 2;
                        }

                        // Kiểm tra mã số thế TNCN
                        string CMTND = RowValue[1];
                        // An empty tax code is accepted, and a filled one is only format-checked.
                        // In this mode there is no comparison with the declarer's code and no
                        // duplicate count.
                        if (String.IsNullOrEmpty(CMTND))
                        {

                        }
                        else if (!ValidateBase.CheckMaSoThueCCCD(CMTND))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")));
                            level = 2;
                        }

                        // Kiếm tra file import ngày tháng xx/xx/xxxx
                        string NgayCap = RowValue[2];
                        DateTime dateConvert = ConvertHelpers.ConvertToDateTime(NgayCap, "dd/MM/yyyy");
                        if (String.IsNullOrEmpty(NgayCap))
                        {
                            // G follows the same rules as in tax-code mode, so at most one of
                            // E_38, E_39 and E_40 is set.
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38")));
                            level = 2;
                        }
                        else
                        if (dateConvert == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_39")));
                            level = 2;

                        }
                        else
                        if (dateConvert > DateTime.Now)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_40")));
                            level = 2;
                        }


                        // Kiểm tra file import xxxx tương ứng địa bàn
                        string MaDLQly = RowValue[3];
                        string MaTTThue = RowValue[4];
                        if (String.IsNullOrEmpty(MaTTThue))
                        {
                            // The empty-code message here is E_41, whereas the other mode uses
                            // E_67.
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("K") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_41")));
                            level = 2;
                        }
                        else
                        {
                            // The same exact "1" or "2" rule as in tax-code mode. The only
                            // difference is the empty-code message given above.
                            if (MaDLQly.Equals("1") || MaDLQly.Equals("2"))
                            {
                            }
                            else
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("K") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")));
                                level = 2;

                            }
                        }



                        // Kiểm tra file import số tk ngân hàng     
                        string SoTK = RowValue[6];
                        if (String.IsNullOrEmpty(SoTK))
                        {
                            // The bank account at RowValue[6] is required in name mode as well.
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_42")));
                            level = 2;

                        }

                        // Kiểm tra file import Ngày Hết Cấp Giấy tờ xx/xx/xxx           
                        // Kiểm tra file import hộ chiếu
                        string LoaiGiayTo = RowValue[5];

                        string SoCMND = RowValue[8];
                        bool ToBool = ConvertHelpers.ToBoolOrDefault(RowValue[35], false);
                        // The ID-number rules for Q are the same as in tax-code mode: an empty
                        // number is accepted only with the flag set, and otherwise it must be 12
                        // characters and numeric.
                        if (String.IsNullOrEmpty(SoCMND) && LoaiGiayTo.Equals(VIETNAM))
                        {

                            if (!ToBool)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43")));
                                level = 2;
                            }

                        }
                        else if (LoaiGiayTo.Equals(VIETNAM) && SoCMND.Length != 12)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46")));
                            level = 2;
                        }
                        else if (LoaiGiayTo.Equals(VIETNAM) && !HTKKFormater.IsNumber(SoCMND))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_65")));
                            level = 2;
                        }

                        string NgayHHCap = RowValue[10];
                        if ((String.IsNullOrEmpty(NgayHHCap)) && (!LoaiGiayTo.Equals(VIETNAM) || (LoaiGiayTo.Equals(VIETNAM) && ToBool)))
                        {
                            // The expiry value is required on the same terms as in tax-code mode.
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44")));
                            level = 2;

                        }


                        // Kiểm tra file import Ngày cấp xx/xx/xxxx
                        String NgayCapGT = RowValue[11];
                        DateTime ngaycap = ConvertHelpers.ConvertToDateTime(NgayCapGT, "dd/MM/yyyy");

                        // The U checks match tax-code mode, including that unreadable text on a
                        // Vietnamese row without the flag leaves U unmarked.
                        if ((String.IsNullOrEmpty(NgayCapGT)) && (!LoaiGiayTo.Equals(VIETNAM) || (LoaiGiayTo.Equals(VIETNAM) && ToBool)))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_47")));
                            level = 2;

                        }
                        else if (ngaycap == DateTime.MinValue && (!LoaiGiayTo.Equals(VIETNAM) || (LoaiGiayTo.Equals(VIETNAM) && ToBool)))
                        {

                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_49")));
                            level = 2;

                        }
                        else if (ngaycap > DateTime.Now)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_48")));
                            level = 2;
                        }
                        else
                            if (!String.IsNullOrEmpty(NgayCap))
                        {
                            if (ngaycap != DateTime.MinValue)
                            {
                                if (dateConvert != DateTime.MinValue && dateConvert >= ngaycap)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_63")));
                                    level = 2;
                                }
                            }
                        }

                        // Kiểm tra file import nơi cấp xx/xxx
                        string NoiCap = RowValue[12];
                        if ((String.IsNullOrEmpty(NoiCap)) && (!LoaiGiayTo.Equals(VIETNAM) || (LoaiGiayTo.Equals(VIETNAM) && ToBool)))
                        {
                            // The place of issue is required on the same terms as the expiry and
                            // issue dates.
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_50")));
                            level = 2;
                        }
                        //Kiểm tra file import tỉnh thành quê quán
                        string tenTinhThanhQue = RowValue[13];
                        string tenTinhThanhMa = RowValue[14];
                        string tenQuanHuyenQue = RowValue[15];
                        string tenQuanHuyenMa = RowValue[16];
                        string tenXaPhuongQue = RowValue[17];
                        string tenXaPhuongMa = RowValue[18];
                        string tenXaPhuongKhac = RowValue[19];
                        string tenTinhThanhKhac = RowValue[20];
                        string ma_quoc_gia = RowValue[21];
                        // Unlike the other mode, the hometown is checked even when every part of
                        // it is empty. Any country other than Vietnam, including an empty one,
                        // takes the next branch.
                        if (TEN_VN.Equals(ma_quoc_gia))
                        {
                            if (String.IsNullOrEmpty(tenTinhThanhQue))
                            {
                                // E_51 goes on X when the hometown province name is empty.
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51")));
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(tenQuanHuyenQue) && !tenTinhThanhMa.Equals("5050307"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54")));
                                level = 2;
                            }
                            else
                            {
                                // This is the same rule as in tax-code mode: with the district
                                // filled and not "Khác", the province code at RowValue[14] must be
                                // present.
                                if (tenQuanHuyenQue.Trim() != KHAC && String.IsNullOrEmpty(tenTinhThanhMa))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")));
                                    level = 2;
                                }
                            }
                            if (String.IsNullOrEmpty(tenXaPhuongKhac))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_52")));
                                level = 2;
                            }
                            else if (tenXaPhuongKhac.Equals(KHAC))
                            {
                                // In name mode an exact "Khác" ward in the hometown is flagged
                                // E_20, whereas tax-code mode lets it waive the ward code. The
                                // district is not flagged for "Khác" in either mode.
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                level = 2;
                            }
                            else if (tenXaPhuongKhac.Trim() != KHAC && String.IsNullOrEmpty(tenXaPhuongMa))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")));
                                level = 2;
                            }

                            if (String.IsNullOrEmpty(ma_quoc_gia))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_55")));
                                level = 2;
                            }
                            else
                            if (String.IsNullOrEmpty(tenTinhThanhKhac))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")));
                                level = 2;
                            }

                            // The codes RowValue[18], [16] and [14] are checked together, as in
                            // tax-code mode, with E_20 on AD and Z.
                            if (!GeneralFunctions.ValidateDiaBan2Cap(tenXaPhuongMa, tenQuanHuyenMa, tenTinhThanhMa))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                level = 2;
                            }
                        }
                        else if (!TEN_VN.Equals(ma_quoc_gia))
                        {
                            if (String.IsNullOrEmpty(tenTinhThanhQue))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51")));
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(ma_quoc_gia))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_55")));
                                level = 2;
                            }
                            else
                            if (String.IsNullOrEmpty(tenTinhThanhKhac))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")));
                                level = 2;
                            }
                        }


                        // kiểm tra tỉnh thành khác, quận huyên khác, xã phường khác
                        string tenTinhThanhDCThuongTru = RowValue[22];
                        string tenTinhThanhMaDCThuongTru = RowValue[23];
                        string tenQuanHuyenDCThuongTru = RowValue[24];
                        string tenQuanHuyenMaDCThuongTru = RowValue[25];
                        string tenXaPhuongDCThuongTru = RowValue[26];
                        string tenXaPhuongMaDCThuongTru = RowValue[27];
                        string tenXaPhuongKhacDCThuongTru = RowValue[28];

                        // When some permanent-address name is filled, "Khác" for the district or
                        // ward is not flagged in this mode. It only waives the code requirement,
                        // through the Trim tests below.
                        if (!String.IsNullOrEmpty(tenTinhThanhDCThuongTru + tenQuanHuyenDCThuongTru + tenXaPhuongKhacDCThuongTru))
                        {
                            if (String.IsNullOrEmpty(tenTinhThanhDCThuongTru))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AG") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_56")));
                                level = 2;
                            }
                            if (String.IsNullOrEmpty(tenQuanHuyenDCThuongTru) && !tenTinhThanhMaDCThuongTru.Equals("5050307"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_59")));
                                level = 2;
                            }
                            else
                            {
                                if (tenQuanHuyenDCThuongTru.Trim() != KHAC && String.IsNullOrEmpty(tenTinhThanhMaDCThuongTru))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")));
                                    level = 2;
                                }
                            }
                            if (String.IsNullOrEmpty(tenXaPhuongKhacDCThuongTru))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                                level = 2;
                            }
                            else
                            if (tenXaPhuongKhacDCThuongTru.Trim() != KHAC && String.IsNullOrEmpty(tenXaPhuongMaDCThuongTru))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")));
                                level = 2;
                            }
                            if (!GeneralFunctions.ValidateDiaBan2Cap(tenXaPhuongMaDCThuongTru, tenQuanHuyenMaDCThuongTru, tenTinhThanhMaDCThuongTru))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                level = 2;
                            }
                        }
                        else
                        {
                            // In name mode an entirely empty permanent address is an error. The
                            // three messages used for single missing parts are set together on AG,
                            // AI and AM.
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AG") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_56")));
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_59")));
                            HTKKFile.SetNodeBackGroundPink(sView, rowdl + r, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                            level = 2;

                        }
                    }
                }
                // This runs after every row has been checked, so the checks above still see the
                // codes paired with "Khác" before they are blanked here.
                removeMaKhac(sView, sInfo);
                // Level 2 wins over level 1 whatever value was passed in. Any other final level,
                // including 0 from a missing key, leaves the first tab white.
                if (level == 2) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (level == 1) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // An exception ends the run. Marks already set stay on the sheet, removeMaKhac is
                // skipped, the tab color keeps its previous value, and the exception is logged but
                // not passed to the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }


        }
        /// <summary>
        /// This clears the stored code wherever a province or district name cell of control type
        /// "100" or "101" holds "Khác", for every table on the sheet. Null tables are skipped.
        /// </summary>
        public void removeMaKhac(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // Every table on the sheet is processed, not only the first one that isValidDuLieuTK
            // checks.
            foreach (HTKKCMCTableInfo t in sInfo.Tables)
            {
                if (t == null)
                {
                    continue;
                }
                // Cells of control type "100" and "101" hold a place name whose selected code sits
                // in the column named by indexColumnSelectedValue. When the name is "Khác", that
                // code is cleared both on the sheet and in RowsValues, so no code is kept for an
                // "other" entry.
                List<HTKKCMCTableCellInfo> lstTinh = t.RowsInfo.Cells.FindAll(x => x.Controltype == "100");
                // List.FindAll returns an empty list rather than null when nothing matches, so it
                // is the Count test that skips tables without cells of this control type.
                if (lstTinh != null && lstTinh.Count > 0)
                {
                    foreach (HTKKCMCTableCellInfo cellTenTinh in lstTinh)
                    {
                        // idx_row is a position in RowsInfo.Cells and is then used to index
                        // RowValue. This relies on RowValue being laid out in the same order as
                        // RowsInfo.Cells.
                        int idx_row = t.RowsInfo.Cells.FindIndex(x => x.Controltype == "100" && x.CellTemplate.ColIndex == cellTenTinh.CellTemplate.ColIndex);
                        int idx_key_column = t.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == HTKKFile.ColumnLettersToIndex(cellTenTinh.indexColumnSelectedValue));
                        // Unlike rowdl in isValidDuLieuTK, this rowdl keeps the one-based start
                        // row, and the "- 1" is applied in the cell index below.
                        int rowdl = t.Location.DataLocationTemplateRowStart;
                        for (int r = 0; r < t.RowsValues.Count; r++)
                        {
                            // The name is compared exactly, so a "Khác" with surrounding spaces
                            // keeps its code here. FinishImportExcel, by contrast, trims before it
                            // compares.
                            string s = t.RowsValues[r].RowValue[idx_row];
                            if (s == KHAC)
                            {
                                // The sheet is zero-based and DataLocationTemplateRowStart and
                                // ColumnLettersToIndex are one-based, hence both "- 1"
                                // adjustments. For example, start row 10 and r = 0 give sheet row
                                // 9.
                                sView.Cells[rowdl + r - 1, HTKKFile.ColumnLettersToIndex(cellTenTinh.indexColumnSelectedValue) - 1].Text = "";
                                // The code is cleared in RowsValues as well as on the sheet, so
                                // both hold an empty code for the "other" entry afterwards.
                                t.RowsValues[r].RowValue[idx_key_column] = "";
                            }
                        }
                    }
                }
                // Control type "101" gets the same treatment. The two writes come in the opposite
                // order, which does not change the result.
                List<HTKKCMCTableCellInfo> lstHuyen = t.RowsInfo.Cells.FindAll(x => x.Controltype == "101");
                if (lstHuyen != null && lstHuyen.Count > 0)
                {
                    foreach (HTKKCMCTableCellInfo cellTenXa in lstHuyen)
                    {
                        int idx_row = t.RowsInfo.Cells.FindIndex(x => x.Controltype == "101" && x.CellTemplate.ColIndex == cellTenXa.CellTemplate.ColIndex);
                        int idx_key_column = t.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == HTKKFile.ColumnLettersToIndex(cellTenXa.indexColumnSelectedValue));
                        int rowdl = t.Location.DataLocationTemplateRowStart;
                        for (int r = 0; r < t.RowsValues.Count; r++)
                        {
                            string s = t.RowsValues[r].RowValue[idx_row];
                            if (s == KHAC)
                            {
                                t.RowsValues[r].RowValue[idx_key_column] = "";
                                sView.Cells[rowdl + r - 1, HTKKFile.ColumnLettersToIndex(cellTenXa.indexColumnSelectedValue) - 1].Text = "";

                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// idxRow and idxCol are compared directly with the zero-based pairs from ArrayCellId, so
        /// they are zero-based sheet positions. The cell at row 3, column 2 opens the list
        /// template; the G8 and P8 cells switch the entry mode.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {

                // The cell at row 3, column 2 opens the list template instead of toggling an
                // option, and return skips all other handling.
                if (idxRow == 3 && idxCol == 2)
                {

                    ShowBangKe("Bang_Ke_05DK_TH.xls");


                    return;
                }
                // Option handling applies only while the first sheet is the active sheet. Clicks
                // on any other sheet change nothing.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];
                    // Convert.ToBoolean turns a null cell into false. A text it cannot read
                    // throws, and the catch logs that exception and throws it again.
                    bool b_G8 = System.Convert.ToBoolean(sView.Cells[CellId_G8[1], CellId_G8[0]].Value);
                    bool b_P8 = System.Convert.ToBoolean(sView.Cells[CellId_P8[1], CellId_P8[0]].Value);
                    bool b_D = b_G8 || b_P8;
                    // The value read is the state after the click, and the other option is always
                    // set to its opposite. When G8 is off, the tax code column D is editable and
                    // the name column C is locked; when G8 is on, it is the reverse. The
                    // validation follows the same split.
                    if (idxRow == CellId_G8[1] && idxCol == CellId_G8[0])
                    {
                        if (!b_G8)
                        {
                            sView.Cells[CellId_P8[1], CellId_P8[0]].Value = true;
                            // Both C and D are emptied for every data row on each toggle, so
                            // switching mode discards whatever was typed in either column.
                            for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; i++)
                            {
                                // Example: with start row 10 and three records, i runs from 10 to
                                // 12 and the sheet rows 9, 10 and 11 are changed. D is unlocked
                                // and C is locked for tax-code entry.
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Locked = true;

                            }
                        }
                        else
                        {
                            // G8 is now checked: P8 is cleared, D is emptied and locked, and C is
                            // emptied and unlocked for name entry.
                            sView.Cells[CellId_P8[1], CellId_P8[0]].Value = false;
                            for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; i++)
                            {
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Locked = false;

                            }
                        }

                    }
                    else
                        if (idxRow == CellId_P8[1] && idxCol == CellId_P8[0])
                    {
                        // This mirrors the G8 case. If P8 was just unchecked, G8 is turned on and
                        // the rows switch to name entry. If P8 was just checked, G8 is turned off
                        // and the rows switch to tax-code entry.
                        if (!b_P8)
                        {
                            sView.Cells[CellId_G8[1], CellId_G8[0]].Value = true;
                            for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; i++)
                            {
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Locked = false;
                            }
                        }
                        else
                        {
                            sView.Cells[CellId_G8[1], CellId_G8[0]].Value = false;
                            for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; i++)
                            {

                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Locked = true;
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";

                            }
                        }
                    }


                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The exception is logged and then thrown again to the caller. The validation and
                // edit handlers, by contrast, only log.
                throw ex;
            }
        }
        /// <summary>
        /// Failures such as a missing template, or no program registered for .xls files, make
        /// File.Copy or Process.Start throw. Here they are logged and reported with a message box
        /// instead of being passed to the caller.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // The template is copied into the temp folder, overwriting any earlier copy, so
                // the user edits a copy and never the template. Process.Start then opens it with
                // whatever program is associated with .xls.
                string path_files = System.IO.Path.GetTempPath() + sFileName;
                System.IO.File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, path_files, true);
                System.Diagnostics.Process.Start(path_files);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                frmMessage msg = new frmMessage("0433", "3", "", "Thông báo");
                msg.ShowDialog();
            }
        }
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {

        }
        /// <summary>
        /// Copies the tax office names and codes from the shared information into the cells named
        /// G_35, F_35, T_35 and S_35. It then sets P8 opposite to the current G8, locks C or D to
        /// match, and sets per-row locks from the stored paper type and flag.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {

                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // When the first "-" sits at index 4, the name after it is kept. For example,
                // "ABCD - Cuc Thue" becomes "Cuc Thue": index 4 holds "-", index 5 the space, and
                // the text from index 6 on is kept.
                sView.Cells[GeneralFunctions.ArrayCellId("G_35")[1], GeneralFunctions.ArrayCellId("G_35")[0]].Value = (TTinChung.tenCQTCapCuc.IndexOf("-") == 4 ? TTinChung.tenCQTCapCuc.Substring(6) : TTinChung.tenCQTCapCuc);
                // F_35 gets maCQTCapCuc, the code paired with the name written into G_35.
                sView.Cells[GeneralFunctions.ArrayCellId("F_35")[1], GeneralFunctions.ArrayCellId("F_35")[0]].Value = TTinChung.maCQTCapCuc;
                // T_35 gets the name exactly as stored, without the prefix trimming applied to
                // G_35.
                sView.Cells[GeneralFunctions.ArrayCellId("T_35")[1], GeneralFunctions.ArrayCellId("T_35")[0]].Value = TTinChung.tenCQTQuanLy;
                // S_35 takes maCQTQuanLy, the code paired with the name written into T_35.
                sView.Cells[GeneralFunctions.ArrayCellId("S_35")[1], GeneralFunctions.ArrayCellId("S_35")[0]].Value = TTinChung.maCQTQuanLy;
                SheetView tSView = winFpSpread.Sheets[0];
                bool b_G8 = System.Convert.ToBoolean(tSView.Cells[CellId_G8[1], CellId_G8[0]].Value);
                // b_P8 is derived as the opposite of G8, so the two options always start out in
                // opposite states whatever P8 held before.
                bool b_P8 = !b_G8;
                bool b_D = b_G8 || b_P8;
                // G8 unchecked: P8 is set, and every data row has C emptied and locked, while D
                // keeps its text and lock state. G8 checked: P8 is cleared and D is locked, while
                // C keeps its text and lock state. Unlike the click handler, D is never emptied
                // here.
                if (!b_G8)
                {
                    tSView.Cells[CellId_P8[1], CellId_P8[0]].Value = true;
                    for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; i++)
                    {
                        tSView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                        tSView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Locked = true;

                    }
                }
                else
                {
                    tSView.Cells[CellId_P8[1], CellId_P8[0]].Value = false;
                    for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; i++)
                    {

                        tSView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                    }
                }

                // This writes G8 back to the value it was read with, so the pair stays mutually
                // exclusive with P8 as set above.
                if (!b_P8)
                {
                    tSView.Cells[CellId_G8[1], CellId_G8[0]].Value = true;
                }
                else
                {
                    tSView.Cells[CellId_G8[1], CellId_G8[0]].Value = false;
                }
                // r is a one-based sheet row here, and subtracting DataLocationTemplateRowStart
                // gives the zero-based index into RowsValues.
                for (int r = sInfo.Tables[0].Location.DataLocationTemplateRowStart; r < sInfo.Tables[0].Location.DataLocationTemplateRowStart + sInfo.Tables[0].RowsValues.Count; r += 1)
                {
                    // For example, with start row 10 and r = 12, the record index is 2 and the
                    // writes go to sheet row 11.
                    string LoaiGiayTo = sInfo.Tables[0].RowsValues[r - sInfo.Tables[0].Location.DataLocationTemplateRowStart].RowValue[5];
                    if (VIETNAM.Equals(LoaiGiayTo))
                    {
                        // Column O is editable only for rows whose paper type is VIETNAM.
                        sView.Cells[r - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    }
                    else
                    {
                        sView.Cells[r - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    }
                    // An empty or unreadable flag counts as false, as in the validation.
                    bool ToBool = ConvertHelpers.ToBoolOrDefault(sInfo.Tables[0].RowsValues[r - sInfo.Tables[0].Location.DataLocationTemplateRowStart].RowValue[35], false);
                    // RowValue[35] is the per-row flag that switches a Vietnamese row from the ID
                    // number in Q to the document fields T, U, V and AP. The validation uses the
                    // same rule to decide which of these fields are required, so lock states and
                    // required fields stay in step.
                    if (VIETNAM.Equals(LoaiGiayTo) && !ToBool)
                    {
                        sView.Cells[r - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = false;
                        sView.Cells[r - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = true;
                        sView.Cells[r - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Locked = true;
                        sView.Cells[r - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        sView.Cells[r - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Locked = true;
                    }
                    else
                    {
                        // This else also covers every row whose paper type is not VIETNAM,
                        // whatever its flag.
                        sView.Cells[r - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = true;
                        sView.Cells[r - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = false;
                        sView.Cells[r - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Locked = false;
                        sView.Cells[r - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        sView.Cells[r - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Locked = false;
                    }

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Logged and then thrown again to the caller.
                throw ex;
            }

        }
        /// <summary>
        /// iRow and iCol are one-based, as ColumnLettersToIndex returns. Row and column indices
        /// into the sheet are therefore reduced by one.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {


                SheetView workSheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo oSheetInfo = ToKhaiInfo.SheetInfos[0];
                int rowdl = 1;
                // rowdl is taken straight from the one-based iRow, so rowdl - 1 below is the
                // zero-based sheet row of the changed cell.
                rowdl = (int)iRow;

                // luôn luôn reload
                reloadGiayToTuyThan(winFpSpread, iCol, iRow);
                // isChangeByForm is set only by CellEditchange_0 and cleared at the end of
                // reloadDiaChi. The address reset therefore fires only after an edit typed into
                // the form, not after loads or imports that write cells directly.
                if (isChangeByForm && iRow >= 43 &&
                    (iCol == HTKKFile.ColumnLettersToIndex("M")
                    || iCol == HTKKFile.ColumnLettersToIndex("AF")))
                {
                    // Reached only for rows from 43 on and only for changes in M or AF. A typed
                    // edit that does not lead here leaves isChangeByForm set, so a later change to
                    // M or AF in such a row still triggers the reset.
                    reloadDiaChi(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
                }
                // Changing column M always resets O to 0 before the block below reads O. After an
                // M change the flag therefore always reads false, and only a Vietnamese
                // nationality unlocks Q.
                if (iCol == HTKKFile.ColumnLettersToIndex("M"))
                {
                    // The text shown in L is compared with VIETNAM exactly, so the row counts as
                    // Vietnamese only when L shows exactly that code.
                    string sTenQuocTich = workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Text;
                    if (VIETNAM.Equals(sTenQuocTich))
                    {
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                        // O is unlocked only for a Vietnamese nationality. In both cases its value
                        // is reset to 0.
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Value = 0;
                    }
                    else
                    {
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Value = 0;
                    }
                }

                // This block runs for both M and O changes and clears Q, T, U, V and AP either
                // way. Switching the document kind therefore never leaves values from the other
                // kind behind.
                if (iCol == HTKKFile.ColumnLettersToIndex("M") || iCol == HTKKFile.ColumnLettersToIndex("O"))
                {
                    string sTenQuocTich = workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Text;
                    // For an O change this is the value just entered in O. ToBoolOrDefault with
                    // false treats an unreadable value as unticked.
                    bool bIsSementing = ConvertHelpers.ToBoolOrDefault(workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Value, false);
                    // For example, L "VN" with O ticked locks Q and opens T, U, V and AP, while L
                    // "VN" with O unticked opens only Q. Any other nationality always opens the
                    // document fields.
                    if (VIETNAM.Equals(sTenQuocTich) && !bIsSementing)
                    {
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = false;
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Value = "";
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = true;
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Value = "";
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Locked = true;
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = "";
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value = "";
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Locked = true;
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Value = "";
                    }
                    else
                    {
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = true;
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Value = "";
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = false;
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Value = "";
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Locked = false;
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = "";
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value = "";
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Locked = false;
                        workSheet.Cells[rowdl - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Value = "";
                    }
                }
            }
            catch (Exception ex)
            {

                // The whole body is inside the try, so no exception leaves this method; it is only
                // logged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Any typed edit raises the flag. The row and column of the edit are not examined.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // This only raises the flag that CellChange_0 checks before resetting address
                // cells.
                isChangeByForm = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// iRow is one-based. Only changes in M or AF lead to any clearing, and only when the text
        /// in L, or in AE, is filled and differs from VIETNAM.
        /// </summary>
        public void reloadDiaChi(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView workSheet = winFpSpread.Sheets[0];

                string s = "";

                if (iCol == HTKKFile.ColumnLettersToIndex("M"))
                {
                    // The text of L in the changed row is read and compared with VIETNAM exactly.
                    s = workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Text;
                    // Addresses are cleared only when the nationality text is non-empty and
                    // differs from VIETNAM. An empty value leaves the address as it is.
                    if (!HTKKFormater.isNullString(s) && s != VIETNAM)
                    {
                        // The M branch clears every column from X to AO, including AE and AF.
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("X") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("Y") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AA") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AB") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AC") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AD") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AE") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AF") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AG") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AH") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AI") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AK") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AM") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AO") - 1].Value = "";
                    }
                }

                // The AF branch leaves AE and AF untouched so the chosen country survives, while
                // the M branch also clears AF.
                if (iCol == HTKKFile.ColumnLettersToIndex("AF"))
                {
                    // Here the country text in AE is compared with the code VIETNAM, whereas the
                    // validation compares the country at RowValue[21] with TEN_VN.
                    s = workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AE") - 1].Text;
                    if (!HTKKFormater.isNullString(s) && s != VIETNAM)
                    {
                        // The AF branch clears X to AD and AG to AO.
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("X") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("Y") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AA") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AB") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AC") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AD") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AG") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AH") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AI") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AK") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AM") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = "";
                        workSheet.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AO") - 1].Value = "";
                    }
                }




            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            // The flag is reset even if clearing fails, so one typed edit allows at most one
            // address reset.
            isChangeByForm = false;
        }
        public void reloadGiayToTuyThan(FpSpread winFpSpread, long iCol, long iRow)
        {

        }
        /// <summary>
        /// After an Excel import, the column disabled by the current G8/P8 choice is cleared so it
        /// carries no imported value, O is locked unless the paper type is VIETNAM, and display
        /// cells whose paired name is "Khác" are emptied.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tbl = sInfo.Tables[0];
                SheetView sView = winFpSpread.Sheets[0];

                // A null P8 reads as false, and then D is cleared on every row, just as with P8
                // unchecked.
                bool b_P8 = System.Convert.ToBoolean(sView.Cells[CellId_P8[1], CellId_P8[0]].Value);
                for (int r = 0; r < tbl.RowsValues.Count; r++)
                {
                    // When P8 is checked the name column C is cleared; otherwise the tax code
                    // column D is cleared.
                    if (b_P8)
                    {
                        // Only the sheet text is cleared. RowsValues is not changed here.
                        sView.Cells[tbl.Location.DataLocationTemplateRowStart + r - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                    }
                    else
                    {
                        sView.Cells[tbl.Location.DataLocationTemplateRowStart + r - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                    }
                    string LoaiGiayTo = tbl.RowsValues[r].RowValue[5];
                    // O gets the same lock rule as in AutoBindData_0, but Q, T, U, V and AP are
                    // not relocked after an import.
                    if (VIETNAM.Equals(LoaiGiayTo))
                    {
                        sView.Cells[tbl.Location.DataLocationTemplateRowStart + r - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    }
                    else
                    {
                        sView.Cells[tbl.Location.DataLocationTemplateRowStart + r - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    }
                    string[] RowValue = tbl.RowsValues[r].RowValue.ToArray();
                    int col_AC = HTKKFile.ColumnLettersToIndex("AC");
                    int col_AA = HTKKFile.ColumnLettersToIndex("AA");
                    int col_Y = HTKKFile.ColumnLettersToIndex("Y");
                    int col_AL = HTKKFile.ColumnLettersToIndex("AL");
                    int col_AJ = HTKKFile.ColumnLettersToIndex("AJ");
                    int col_AH = HTKKFile.ColumnLettersToIndex("AH");
                    // Values are compared after Trim, and each match clears one display cell: [15]
                    // clears Y, [17] clears AA, [19] clears AC, [24] clears AH, [26] clears AJ and
                    // [28] clears AL. Only the sheet text is emptied; removeMaKhac also clears
                    // codes in RowsValues, using an exact comparison.
                    string TinhThanhQue = RowValue[15];
                    string TinhThanhQueKhac = RowValue[17];
                    string TinhThanhDCThuongTruKhac = RowValue[19];
                    if (TinhThanhDCThuongTruKhac.Trim().Equals(KHAC))
                    {
                        sView.Cells[tbl.Location.DataLocationTemplateRowStart + r - 1, col_AC - 1].Text = "";
                    }
                    if (TinhThanhQueKhac.Trim().Equals(KHAC))
                    {
                        sView.Cells[tbl.Location.DataLocationTemplateRowStart + r - 1, col_AA - 1].Text = "";
                    }
                    if (TinhThanhQue.Trim().Equals(KHAC))
                    {
                        sView.Cells[tbl.Location.DataLocationTemplateRowStart + r - 1, col_Y - 1].Text = "";
                    }

                    string QuanHuyenDCThuongTruKhac = RowValue[24];
                    string QuanHuyenQueKhac = RowValue[26];
                    string XaDCThuongTruKhac = RowValue[28];
                    if (XaDCThuongTruKhac.Trim().Equals(KHAC))
                    {
                        sView.Cells[tbl.Location.DataLocationTemplateRowStart + r - 1, col_AL - 1].Text = "";
                    }
                    if (QuanHuyenQueKhac.Trim().Equals(KHAC))
                    {
                        sView.Cells[tbl.Location.DataLocationTemplateRowStart + r - 1, col_AJ - 1].Text = "";
                    }
                    if (QuanHuyenDCThuongTruKhac.Trim().Equals(KHAC))
                    {
                        sView.Cells[tbl.Location.DataLocationTemplateRowStart + r - 1, col_AH - 1].Text = "";
                    }

                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }


        }
        /// <summary>
        /// Before export, every record with an empty ct13 gets its soDinhDanh value copied into
        /// ct13. A record that already has ct13 is left alone, and a record missing either node is
        /// skipped.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // The leading "//" searches the whole document that holds xmlNode, not just its
                // children.
                String SoCMND_xPath = "//CTieuTKhaiChinh/DSachCNDangkyMST";
                // ct13 and soDinhDanh are relative paths, looked up among the children of each
                // record node.
                String MST_xPath = "ct13";
                String SoCMND_MST_xPath = "soDinhDanh";

                XmlNodeList lstNodeCMND_MST = null;


                lstNodeCMND_MST = xmlNode.SelectNodes(SoCMND_xPath); //xmlNode danh sách các bản ghi nhân viên

                if (lstNodeCMND_MST != null && lstNodeCMND_MST.Count > 0)
                {
                    foreach (XmlNode node_CMND_MST in lstNodeCMND_MST)
                    {
                        // A record missing either child is skipped. When several children share a
                        // name, only the first one is read or written.
                        if (node_CMND_MST.SelectSingleNode(MST_xPath) != null && node_CMND_MST.SelectSingleNode(SoCMND_MST_xPath) != null)
                        {
                            String so_CMND = node_CMND_MST.SelectSingleNode(SoCMND_MST_xPath).InnerText;
                            String MaSoThueCaNhan = node_CMND_MST.SelectSingleNode(MST_xPath).InnerText;
                            // Example: an empty ct13 with soDinhDanh "123" becomes ct13 "123". A
                            // filled ct13 stays as it is, and an empty soDinhDanh leaves ct13
                            // empty.
                            if (String.IsNullOrEmpty(MaSoThueCaNhan)
                                && !String.IsNullOrEmpty(so_CMND)
                                )
                            {
                                node_CMND_MST.SelectSingleNode(MST_xPath).InnerText = so_CMND;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Logged and thrown again to the caller.
                throw ex;
            }
        }
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tbl = sInfo.Tables[0];
                // rowstart is the zero-based sheet row of the first record, as with rowdl in
                // isValidDuLieuTK.
                int rowstart = tbl.Location.DataLocationTemplateRowStart - 1;


                // After an XML import, a row with text in Q has T cleared, so a row keeps the ID
                // number or the document expiry date but not both.
                for (int r = 0; r < tbl.RowsValues.Count; r++)
                {
                    // Q is read from the sheet text, not from RowsValues, and only the sheet text
                    // of T is cleared.
                    string so_thu_nhap = sView.Cells[rowstart + r, HTKKFile.ColumnLettersToIndex("Q") - 1].Text;
                    if (!String.IsNullOrEmpty(so_thu_nhap))
                    {
                        sView.Cells[rowstart + r, HTKKFile.ColumnLettersToIndex("T") - 1].Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Logged and thrown again to the caller.
                throw ex;
            }
        }
    }
}
