/*
 * Checks and steers sheet 0 of a declaration whose table 0 holds one row per person, locking,
 * clearing and pink-marking FarPoint cells against the row data in HTKKCMCToKhaiInfo. The option
 * pair G8 and P8 chooses whether column C or D is in use and which rule set isValidDuLieuTK
 * applies, and ButtonClick_0, AutoBindData_0 and FinishImportExcel lock or empty the column not in
 * use. The shared isChangeByForm flag is set by CellEditchange_0, read by CellChange_0 to decide
 * whether reloadDiaChi clears address cells, and cleared by reloadDiaChi, so the reset happens
 * only after CellEditchange_0 has run. ExportXML_0 and FinishImportXML adjust exported XML and
 * imported rows.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Xml;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no row data of its own. Every method works on the sheet and the ToKhaiInfo passed in,
    /// and the only value carried from one call to the next is isChangeByForm. Cell ids are strings
    /// such as "G_8" that GeneralFunctions.ArrayCellId turns into a pair used directly as FarPoint
    /// sheet indexes.
    /// </summary>
    public class PitDeclaration05Handler
    {
        /// <summary>
        /// G8 and P8 are the two option boxes. ButtonClick_0 and AutoBindData_0 write one to the
        /// opposite of the other, and isValidDuLieuTK picks its rule set from G8 alone.
        /// </summary>
        private string CellID_G8 = "G_8";
        
        private string CellID_P8 = "P_8";

        /// <summary>
        /// G35 and T35 receive tax office names in AutoBindData_0, which looks those cells up again
        /// by string rather than through these fields.
        /// </summary>
        private string CellID_G35 = "G_35";
        private string CellID_T35 = "T_35";
        private string CellID_G10 = "G_10";
        private string CellID_G12 = "G_12";
        /// <summary>
        /// Set to true by CellEditchange_0, read by CellChange_0 and set back to false only at the
        /// end of reloadDiaChi. An edit that CellChange_0 does not pass on to reloadDiaChi, such as
        /// one in a column other than M or AF, leaves the flag set until a later change to M or AF
        /// in a data row reaches reloadDiaChi.
        /// </summary>
        private bool isChangeByForm = false;

        /// <summary>
        /// Each property calls ArrayCellId again on every read instead of caching the pair, so
        /// changing the matching string above changes every later lookup made through the property.
        /// </summary>
        private int[] CellId_G8 { get { return GeneralFunctions.ArrayCellId(CellID_G8); } }
        private int[] CellId_P8 { get { return GeneralFunctions.ArrayCellId(CellID_P8); } }

        private int[] CellId_G35 { get { return GeneralFunctions.ArrayCellId(CellID_G35); } }
        private int[] CellId_T35 { get { return GeneralFunctions.ArrayCellId(CellID_T35); } }
        private int[] CellId_G10 { get { return GeneralFunctions.ArrayCellId(CellID_G10); } }
        private int[] CellId_G12 { get { return GeneralFunctions.ArrayCellId(CellID_G12); } }
        /// <summary>
        /// Compared with the nationality code in RowValue[5], with the text of column L and with
        /// the text of column AE. All of these comparisons use string equality, so they are exact
        /// and case-sensitive: "vn" does not count as VN.
        /// </summary>
        private const string VIETNAM = "VN";

        private const string CMND = "1010";

        private const string CCCD = "2080";

        private const string ho_chieu = "1020";

        /// <summary>
        /// Compared with the first address's country name in RowValue[21]. The match is exact,
        /// including the diacritics, so a name spelled without them is handled by the branches for
        /// other countries.
        /// </summary>
        private const string TEN_VN = "Việt Nam";

        /// <summary>
        /// A location name that needs no code. removeMaKhac and FinishImportExcel blank the code
        /// cell paired with a name equal to this value, and the address checks excuse it from
        /// needing a code.
        /// </summary>
        private const string KHAC = "Khác";

        /// <summary>
        /// Rows are read from tableInfo.RowsValues rather than from sheet cells, while G8 is read
        /// from the sheet. The results are pink cells carrying messages taken from the sheet's E_
        /// cells, plus the colour of the first tab. Nothing is returned and nothing is written back
        /// to levelWarning. Any exception is logged and swallowed. A failure part-way leaves the
        /// rows already marked as they are, skips removeMaKhac, and leaves the tab colour
        /// unchanged.
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                       HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int idx = 0;

                // idx carries the sheet's warning level, read from levelWarning key 0 or 0 when
                // the key is missing. After the loop, 2 paints the tab pink, 1 paints it yellow
                // and anything else paints it white. Each failed check in the loop sets it to 2
                // and nothing lowers it again, so one bad cell anywhere makes the whole tab pink.
                levelWarning.TryGetValue(0, out idx);
                // Only the first sheet and the first table of the first sheet are checked, and
                // both are assumed to exist.
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // Inside this method these locals hide the class properties of the same names. G8
                // itself is read below through a fresh ArrayCellId call.
                int[] CellId_G8 = GeneralFunctions.ArrayCellId("G_8");
                int[] CellId_P8 = GeneralFunctions.ArrayCellId("P_8");

                int[] CellId_G35 = GeneralFunctions.ArrayCellId("G_35");
                int[] CellId_U35 = GeneralFunctions.ArrayCellId("U_35");

                // Cell ids from ArrayCellId are used as [column, row], so element 1 is the row and
                // element 0 the column. G8 decides which rule set runs for every row below; an
                // empty or unreadable value counts as unchecked.
                bool isPhuThuoc = ConvertHelpers.ToBoolOrDefault(sView.Cells[GeneralFunctions.ArrayCellId("G_8")[1], GeneralFunctions.ArrayCellId("G_8")[0]].Value, false);
                var mstToKhai = TTinChung.mst;
                var tableInfo = sInfo.Tables[0];
                var location = tableInfo.Location;

                // Template row numbers are one-based and sheet rows are zero-based, so a data
                // start of 43 puts the first data row at sheet row 42.
                int idxBeginRow = location.DataLocationTemplateRowStart - 1;
                // The loop below runs once per data row. An empty table runs no checks, so idx
                // stays at the level read from levelWarning, and only removeMaKhac and the tab
                // colouring still run.
                var rowsValues = tableInfo.RowsValues;

                for (int row = 0; row < rowsValues.Count; row++)
                {
                    // RowValue positions follow the table's cell order, not sheet letters: [0] is
                    // column C, [1] D, [2] G, [3]/[4] the status code and name under K, [5] the
                    // nationality code, [6] M, [8] Q, [10] T, [11] U, [12] V, [13]-[21] the first
                    // address (X to AF), [22]-[28] the second address (AG to AM) and [35] the box
                    // that waives the identity number.
                    string[] rowValue = rowsValues[row].RowValue.ToArray();
                    //clear validate
                    HTKKFile.RemoveValidate(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("C") - 1, false);
                    // ColumnLettersToIndex is treated as one-based throughout, hence the "- 1" to
                    // reach FarPoint's zero-based column. Each column that a check below can mark
                    // is cleared first, so a cell corrected since the last run loses its old pink
                    // mark before the rules are applied again.
                    HTKKFile.RemoveValidate(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                    HTKKFile.RemoveValidate(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("G") - 1, false);
                   
                    HTKKFile.RemoveValidate(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("Q") - 1, false);
                    HTKKFile.RemoveValidate(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("K") - 1, false);
                    HTKKFile.RemoveValidate(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                    HTKKFile.RemoveValidate(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("T") - 1, false);
                    HTKKFile.RemoveValidate(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("U") - 1, false);
                    HTKKFile.RemoveValidate(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                    HTKKFile.RemoveValidate(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("X") - 1, false);
                    HTKKFile.RemoveValidate(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("Z") - 1, false);
                    HTKKFile.RemoveValidate(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                    HTKKFile.RemoveValidate(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AD") - 1, false);
                    HTKKFile.RemoveValidate(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AF") - 1, false);
                    HTKKFile.RemoveValidate(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AG") - 1, false);
                    HTKKFile.RemoveValidate(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AI") - 1, false);
                    HTKKFile.RemoveValidate(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AK") - 1, false);
                    HTKKFile.RemoveValidate(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                    HTKKFile.RemoveValidate(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("P") - 1, false);

                    // Declared once and assigned separately in each branch, because the two rule
                    // sets read the same RowValue positions in a different order.
                    string ngayNhanTC;
                    DateTime dateNgayNhanTC;
                    string quocTich;
                    string soDinhDanh;
                    bool isCheckSoDinhDanh;
                    string loaiGTTT;
                    string ngayCapGTTT;
                    DateTime dateNgayCap;
                    string noiCapGTTT;
                    string tinhTrangKhauTru;
                    string tenTinhTrang;
                    string hoTen;
                    string diaChiChiTiet;
                    string maTinh;
                    string tenTinh;
                    string maHuyen;
                    string tenHuyen;
                    string maXa;
                    string tenXa;
                    string maQuocGia;
                    string tenQuocGia;
                    string diaChiChiTiet2;
                    string maTinh2;
                    string tenTinh2;
                    string maHuyen2;
                    string tenHuyen2;
                    string maXa2;
                    string tenXa2;

                    // This block runs when G8 is unchecked. Only here is the personal tax code (D)
                    // required, checked against the declarant's own code and checked for
                    // uniqueness.
                    if (!isPhuThuoc) // Neu la cá nhan tinh thue
                    {
                        ngayNhanTC = rowValue[2];
                        // A value that does not parse as dd/MM/yyyy comes back as
                        // DateTime.MinValue, and the next checks treat that as a bad format. An
                        // empty string is tested before that, so it gets the "missing" message
                        // rather than the "bad format" one.
                        dateNgayNhanTC = ConvertHelpers.ConvertToDateTime(ngayNhanTC, "dd/MM/yyyy");

                        if (string.IsNullOrEmpty(ngayNhanTC))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("G") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38")));
                            idx = 2;
                        }
                        else if (dateNgayNhanTC == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("G") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_39")));
                            idx = 2;
                        }
                        else if (dateNgayNhanTC > DateTime.Now)
                        {
                            // Only one of E_38, E_39 and E_40 can land on G for a row, since the
                            // three tests form a single if/else chain checked in that order.
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("G") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_40")));
                            idx = 2;
                        }

                        // If RowValue[5] were null, the quocTich.Equals calls below would throw,
                        // and the outer catch would stop validation of this and all later rows.
                        quocTich = rowValue[5];
                        
                        // The identity number checked here is the one shown in column Q.
                        soDinhDanh = rowValue[8];
                        // Column [35] is the box that waives the identity number. When it is
                        // ticked for a Vietnamese citizen, Q may stay empty, and the
                        // identity-paper fields (T, U, V) become required instead.
                        isCheckSoDinhDanh = ConvertHelpers.ToBoolOrDefault(rowValue[35], false);

                        // The checks run in order and stop at the first failure: first missing,
                        // then length, then digits. A 12-character value with a letter in it gets
                        // E_65, while an 11-digit value gets E_46 and is never checked for digits.
                        // Non-Vietnamese rows skip all three checks.
                        if (string.IsNullOrEmpty(soDinhDanh) && quocTich.Equals(VIETNAM))
                        {
                            if (!isCheckSoDinhDanh)
                            {
                                // The waiver only excuses an empty number. A filled number falls
                                // through to the length and digit checks even when the box is
                                // ticked.
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("Q") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43")));
                                idx = 2;
                            }
                        }
                        else if (quocTich.Equals(VIETNAM) && soDinhDanh.Length != 12)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("Q") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46")));
                            idx = 2;
                        } else if(quocTich.Equals(VIETNAM) && !HTKKFormater.IsNumber(soDinhDanh)) {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("Q") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_65")));
                            idx = 2;
                        }

                        loaiGTTT = rowValue[10];
                        // The condition !(VN && !waived) means paper type, issue date and place
                        // are required for everyone except a Vietnamese citizen who has not ticked
                        // the waiver. AutoBindData_0 and CellChange_0 lock T, U and V in that same
                        // case, so these rules and the locks must stay in step.
                        if (string.IsNullOrEmpty(loaiGTTT) && !(quocTich.Equals(VIETNAM) && !isCheckSoDinhDanh))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("T") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44")));
                            idx = 2;
                        }

                        ngayCapGTTT = rowValue[11];
                        // The issue-date chain is: missing (E_47) and unparseable (E_49), both
                        // only when the paper fields are required; later than now (E_48) for any
                        // row; then the order against the receipt date (E_63). For an exempt
                        // Vietnamese row with U empty, the first two tests are false and the
                        // parsed value is MinValue, which is never later than now. The E_63 step
                        // then skips because dateNgayCap is MinValue, so no message is set.
                        dateNgayCap = ConvertHelpers.ConvertToDateTime(ngayCapGTTT, "dd/MM/yyyy");
                        if (string.IsNullOrEmpty(ngayCapGTTT) && !(quocTich.Equals(VIETNAM) && !isCheckSoDinhDanh))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("U") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_47")));
                            idx = 2;
                        } else if (
                            dateNgayCap == DateTime.MinValue && !(quocTich.Equals(VIETNAM) && !isCheckSoDinhDanh)) {
                            
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("U") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_49")));
                            idx = 2;
                        } else if (dateNgayCap > DateTime.Now) {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("U") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_48")));
                            idx = 2;
                        } else if (!string.IsNullOrEmpty(ngayNhanTC)) {
                            if (dateNgayCap != DateTime.MinValue) {
                                if (dateNgayNhanTC != DateTime.MinValue && dateNgayNhanTC >= dateNgayCap) {
                                    // The test is >=, so a receipt date on the same day as the
                                    // issue date is flagged too. The mark lands on U, not on G.
                                    HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("U") - 1,
                                        HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_63")));
                                    idx = 2;
                                }
                            
                            }
                        }

                        // The place of issue in V follows the same requirement rule as the paper
                        // type and issue date.
                        noiCapGTTT = rowValue[12];
                        if (string.IsNullOrEmpty(noiCapGTTT) && !(quocTich.Equals(VIETNAM) && !isCheckSoDinhDanh))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("V") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_50")));
                            idx = 2;
                        }
                        // D is checked in order: missing (E_61), then format (E_16), then the
                        // declarant's own code (E_17), then duplicates (E_18). Each step runs only
                        // when the one before it passed, so D shows at most one of these messages
                        // per row.
                        string mstCaNhan = rowValue[1];
                        if (string.IsNullOrEmpty(mstCaNhan))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("D") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_61")));
                            idx = 2;
                        }
                        else if (!ValidateBase.CheckMaSoThueCCCD(mstCaNhan))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("D") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")));
                            idx = 2;
                        }
                        else
                        {
                            // The count scans the whole table for every row, so the work grows
                            // with the square of the row count: 500 rows make 250,000 comparisons.
                            // The comparison is exact, so two codes that differ only by a space
                            // are not treated as duplicates.
                            List<HTKKCMCRowValue> rowValues = tableInfo.RowsValues;
                            // The count includes the current row itself, so a count above 1 means
                            // another row has the same code. Every row with that code gets marked,
                            // not just the later ones.
                            int count = rowValues.Count(p => p.RowValue[1].Equals(mstCaNhan));
                            // Matching the declarant's own tax code is checked before duplicates,
                            // so such a row shows E_17 even when the code is also repeated.
                            if (mstCaNhan.Equals(TTinChung.mst))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("D") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")));
                                idx = 2;
                            }
                            else if (count > 1)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("D") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18")));
                                idx = 2;
                            }
                        }

                        tinhTrangKhauTru = rowValue[3];
                        tenTinhTrang = rowValue[4];
                        if (string.IsNullOrEmpty(tenTinhTrang))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("K") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_67")));
                            idx = 2;
                        }
                        else
                        {
                            // Only the status codes "1" and "2" are accepted. The name is checked
                            // for emptiness first, so an empty code with a non-empty name gets
                            // E_25.
                            var arr = new string[] { "1", "2" }.ToList();
                            // Contains compares exact strings, so a code such as " 1" with a
                            // space, or "01", fails with E_25 even though the name is filled.
                            var arrCheck = arr.Contains(tinhTrangKhauTru);
                            if (!arrCheck)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("K") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")));
                                idx = 2;
                            }
                        }

                        // The name in M is required under both options, with the same message,
                        // E_42.
                        hoTen = rowValue[6];
                        if (string.IsNullOrEmpty(hoTen))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("M") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_42")));
                            idx = 2;
                        }

                        // The first address is laid out as the detail [13], then code/name pairs
                        // for province [14]/[15], district [16]/[17] and ward [18]/[19], then
                        // country [20]/[21]. The district name is never checked; only the district
                        // code takes part, through ValidateDiaBan2Cap.
                        diaChiChiTiet = rowValue[13];
                        maTinh = rowValue[14];
                        tenTinh = rowValue[15];
                        maHuyen = rowValue[16];
                        tenHuyen = rowValue[17];
                        maXa = rowValue[18];
                        tenXa = rowValue[19];
                        maQuocGia = rowValue[20];
                        tenQuocGia = rowValue[21];
                        // Three cases for the first address. If it is partly filled and the
                        // country name is Việt Nam, the detail, province, ward, country and the
                        // code combination are all required. If it is partly filled with another
                        // country, only the detail and country are required. If the whole
                        // concatenation is empty, no field is required, and only a literal "Khác"
                        // paired with Việt Nam is flagged.
                        if (!string.IsNullOrEmpty(diaChiChiTiet + tenTinh + tenXa + tenQuocGia) && tenQuocGia == TEN_VN)
                        {
                            if (string.IsNullOrEmpty(diaChiChiTiet))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("X") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51")));
                                idx = 2;
                            }
                            // A province code of "5050307" lets the province name be empty. The
                            // else branch also runs when the name is empty but the code is
                            // "5050307"; the name is then trimmed and compared, and the code is
                            // present, so nothing is flagged.
                            if (string.IsNullOrEmpty(tenTinh) && !maTinh.Equals("5050307"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("Z") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54")));
                                idx = 2;
                            }
                            else
                            {
                                // A name of "Khác" needs no matching code, because removeMaKhac
                                // blanks the code for such rows after validation.
                                if (tenTinh.Trim() != KHAC && string.IsNullOrEmpty(maTinh))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("Z") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")));
                                    idx = 2;
                                }
                            }

                            // Unlike the province, the ward has no code value that waives its
                            // name, so an empty ward name is flagged whenever this branch runs.
                            if (string.IsNullOrEmpty(tenXa))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AD") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_52")));
                                idx = 2;
                            }
                            else if (tenXa.Trim() != KHAC && string.IsNullOrEmpty(maXa))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AD") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")));
                                idx = 2;
                            }

                            if (string.IsNullOrEmpty(tenQuocGia))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AF") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_55")));
                                idx = 2;
                            }
                            else
                            {
                                // A filled country name still needs its code: a Việt Nam name with
                                // an empty code gets E_35 on AF.
                                if (string.IsNullOrEmpty(maQuocGia))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AF") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")));
                                    idx = 2;
                                }
                            }

                            // The code set is checked as a whole. Since the error cannot be pinned
                            // to one part, both the ward (AD) and province (Z) cells are marked.
                            if (!GeneralFunctions.ValidateDiaBan2Cap(maXa, maHuyen, maTinh))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AD") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("Z") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));

                                idx = 2;
                            }
                        }
                        else if (!string.IsNullOrEmpty(diaChiChiTiet + tenTinh + tenXa + tenQuocGia) && tenQuocGia != TEN_VN)
                        {
                            // This branch also takes a country name that is empty but sits beside
                            // other filled fields. For example, a detail with no country lands
                            // here and gets E_55 on AF, while the province and ward are not
                            // required.
                            if (string.IsNullOrEmpty(diaChiChiTiet))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("X") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51")));
                                idx = 2;
                            }
                            if (string.IsNullOrEmpty(tenQuocGia))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AF") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_55")));
                                idx = 2;
                            }
                            else if (string.IsNullOrEmpty(maQuocGia))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AF") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")));
                                idx = 2;
                            }
                        }
                        else
                        {
                            // This branch is reached only when detail, province, ward and country
                            // names are all empty, so these "Khác" comparisons can match only if
                            // the country name is also Việt Nam.
                            if (tenQuocGia == TEN_VN && tenTinh.Equals(KHAC))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("Z") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                idx = 2;
                            }
                            if (tenQuocGia == TEN_VN && tenXa.Equals(KHAC))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AD") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                idx = 2;
                            }
                        }

                        // The second address has the detail [22], then code/name pairs for
                        // province [23]/[24], district [25]/[26] and ward [27]/[28]. It has no
                        // country fields, so none of its checks depend on a country.
                        diaChiChiTiet2 = rowValue[22];
                        maTinh2 = rowValue[23];
                        tenTinh2 = rowValue[24];
                        maHuyen2 = rowValue[25];
                        tenHuyen2 = rowValue[26];
                        maXa2 = rowValue[27];
                        tenXa2 = rowValue[28];
                        // The second address is optional for this option: when detail, province
                        // and ward are all empty, nothing is checked. Unlike the first address, a
                        // "Khác" province or ward here is rejected outright with E_20.
                        if (!string.IsNullOrEmpty(diaChiChiTiet2 + tenTinh2 + tenXa2))
                        {
                            if (string.IsNullOrEmpty(diaChiChiTiet2))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AG") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_56")));
                                idx = 2;
                            }

                            // The province code "5050307" also excuses an empty province name in
                            // the second address. In that case the following Equals on the empty
                            // name is false, and the code check finds a code, so nothing is
                            // flagged.
                            if (string.IsNullOrEmpty(tenTinh2) && !maTinh2.Equals("5050307"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AI") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_59")));
                                idx = 2;
                            }
                            else if (tenTinh2.Equals(KHAC))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AI") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                idx = 2;
                            }
                            else
                            {
                                // An exact "Khác" has already been caught above, so only a padded
                                // form such as " Khác " reaches this point as Khác. The trim then
                                // excuses it from needing a code.
                                if (tenTinh2.Trim() != KHAC && string.IsNullOrEmpty(maTinh2))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AI") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")));
                                    idx = 2;
                                }
                            }

                            if (string.IsNullOrEmpty(tenXa2))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AM") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                                idx = 2;
                            }
                            else if (tenXa2.Equals(KHAC))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AM") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                idx = 2;
                            }
                            else
                            {
                                // The same applies to the ward: an exact "Khác" got E_20 above,
                                // while a padded one passes here without a code.
                                if (tenXa2.Trim() != KHAC && string.IsNullOrEmpty(maXa2))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AM") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")));
                                    idx = 2;
                                }
                            }

                            // The second address's code set is checked whenever detail, province
                            // name or ward name is filled. Since the error cannot be pinned to one
                            // part, both AM and AI are marked.
                            if (!GeneralFunctions.ValidateDiaBan2Cap(maXa2, maHuyen2, maTinh2))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AM") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AI") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));

                                idx = 2;
                            }
                        }
                    }
                    else
                    {
                        // Dependant rows (G8 ticked). Column C is required, and D is checked for
                        // format only when it is filled. There is no duplicate check and no check
                        // against the declarant's code here.
                        string maDoiTuong = rowValue[0];
                        if (string.IsNullOrEmpty(maDoiTuong))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("C") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")));
                            idx = 2;
                        }

                        string mstNguoiPhuThuoc = rowValue[1];
                        if (!string.IsNullOrEmpty(mstNguoiPhuThuoc))
                        {
                            
                            if (!ValidateBase.CheckMaSoThueCCCD(mstNguoiPhuThuoc))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("D") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")));
                                idx = 2;
                            }
                        }

                        // The receipt date in G follows the same chain as under the other option:
                        // E_38 when it is missing, E_39 when it cannot be parsed, and E_40 when it
                        // is later than now.
                        ngayNhanTC = rowValue[2];
                        dateNgayNhanTC = ConvertHelpers.ConvertToDateTime(ngayNhanTC, "dd/MM/yyyy");
                        if (string.IsNullOrEmpty(ngayNhanTC))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("G") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38")));
                            idx = 2;
                        }
                        else if (dateNgayNhanTC == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("G") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_39")));
                            idx = 2;
                        }
                        else if (dateNgayNhanTC > DateTime.Now)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("G") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_40")));
                            idx = 2;
                        }
                        tinhTrangKhauTru = rowValue[3];
                        tenTinhTrang = rowValue[4];
                        if (string.IsNullOrEmpty(tenTinhTrang))
                        {
                            // The empty-status message here is E_41, while the other option uses
                            // E_67 for the same column.
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("K") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_41")));
                            idx = 2;
                        }
                        else
                        {
                            var arr = new string[] { "1", "2" }.ToList();
                            var arrCheck = arr.Contains(tinhTrangKhauTru);
                            if (!arrCheck)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("K") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")));
                                idx = 2;
                            }
                        }

                        hoTen = rowValue[6];
                        if (string.IsNullOrEmpty(hoTen))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("M") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_42")));
                            idx = 2;
                        }

                        // From here through V, the identity number and paper rules, their messages
                        // and the waiver in [35] are the same as under the other option, so a
                        // change to one branch usually needs the same change in the other.
                        quocTich = rowValue[5];

                        soDinhDanh = rowValue[8];
                        isCheckSoDinhDanh = ConvertHelpers.ToBoolOrDefault(rowValue[35], false);

                        if (string.IsNullOrEmpty(soDinhDanh) && quocTich.Equals(VIETNAM))
                        {
                            if (!isCheckSoDinhDanh)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("Q") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43")));
                                idx = 2;
                            }
                        }
                        else if (quocTich.Equals(VIETNAM) && soDinhDanh.Length != 12)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("Q") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_46")));
                            idx = 2;
                        }
                        else if(quocTich.Equals(VIETNAM) && !HTKKFormater.IsNumber(soDinhDanh)) {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("Q") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_65")));
                            idx = 2;
                        }

                        loaiGTTT = rowValue[10];
                        if (string.IsNullOrEmpty(loaiGTTT) && !(quocTich.Equals(VIETNAM) && !isCheckSoDinhDanh))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("T") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44")));
                            idx = 2;
                        }

                        ngayCapGTTT = rowValue[11];
                        dateNgayCap = ConvertHelpers.ConvertToDateTime(ngayCapGTTT, "dd/MM/yyyy");
                        if (string.IsNullOrEmpty(ngayCapGTTT) && !(quocTich.Equals(VIETNAM) && !isCheckSoDinhDanh))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("U") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_47")));
                            idx = 2;
                        }
                        else if (
                            dateNgayCap == DateTime.MinValue && !(quocTich.Equals(VIETNAM) && !isCheckSoDinhDanh))
                        {

                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("U") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_49")));
                            idx = 2;
                        }
                        else if (dateNgayCap > DateTime.Now)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("U") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_48")));
                            idx = 2;
                        }
                        else if (!string.IsNullOrEmpty(ngayNhanTC))
                        {
                            if (dateNgayCap != DateTime.MinValue)
                            {
                                if (dateNgayNhanTC != DateTime.MinValue && dateNgayNhanTC >= dateNgayCap)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("U") - 1,
                                        HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_63")));
                                    idx = 2;
                                }

                            }
                        }

                        noiCapGTTT = rowValue[12];
                        if (string.IsNullOrEmpty(noiCapGTTT) && !(quocTich.Equals(VIETNAM) && !isCheckSoDinhDanh))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("V") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_50")));
                            idx = 2;
                        }

                        diaChiChiTiet = rowValue[13];
                        maTinh = rowValue[14];
                        tenTinh = rowValue[15];
                        maHuyen = rowValue[16];
                        tenHuyen = rowValue[17];
                        maXa = rowValue[18];
                        tenXa = rowValue[19];
                        maQuocGia = rowValue[20];
                        tenQuocGia = rowValue[21];
                        // For dependants, the first address is validated whenever the country name
                        // is Việt Nam, and its detail is required for any other country, even if
                        // the whole address is blank.
                        if (tenQuocGia == TEN_VN)
                        {
                            // With a Việt Nam country name, the detail, province, ward and country
                            // code are all required, whatever else in the first address is blank.
                            if (string.IsNullOrEmpty(diaChiChiTiet))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("X") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51")));
                                idx = 2;
                            }
                            if (string.IsNullOrEmpty(tenTinh) && !maTinh.Equals("5050307"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("Z") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_54")));
                                idx = 2;
                            }
                            else
                            {
                                if (tenTinh.Trim() != KHAC && string.IsNullOrEmpty(maTinh))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("Z") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")));
                                    idx = 2;
                                }
                            }

                            if (string.IsNullOrEmpty(tenXa))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AD") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_52")));
                                idx = 2;
                            }
                            else
                            {
                                // An exact "Khác" ward is rejected for dependants. Because of the
                                // else-if, a "Khác" with surrounding spaces reaches the code check
                                // and passes it.
                                if (tenXa.Equals(KHAC))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AD") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                    idx = 2;
                                }
                                else if (tenXa.Trim() != KHAC && string.IsNullOrEmpty(maXa))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AD") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")));
                                    idx = 2;
                                }
                             
                            }

                            if (string.IsNullOrEmpty(tenQuocGia))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AF") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_55")));
                                idx = 2;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(maQuocGia))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AF") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")));
                                    idx = 2;
                                }
                            }
                            if (!GeneralFunctions.ValidateDiaBan2Cap(maXa, maHuyen, maTinh))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AD") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("Z") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));

                                idx = 2;
                            }
                        }
                        else if (tenQuocGia != TEN_VN)
                        {
                            // This runs for every country name other than Việt Nam, including an
                            // empty one. A dependant with a fully blank first address therefore
                            // gets both E_51 on X and E_55 on AF.
                            if (string.IsNullOrEmpty(diaChiChiTiet))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("X") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_51")));
                                idx = 2;
                            }
                            if (string.IsNullOrEmpty(tenQuocGia))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AF") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_55")));
                                idx = 2;
                            }
                            else if (string.IsNullOrEmpty(maQuocGia))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AF") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")));
                                idx = 2;
                            }
                        }

                        diaChiChiTiet2 = rowValue[22];
                        maTinh2 = rowValue[23];
                        tenTinh2 = rowValue[24];
                        maHuyen2 = rowValue[25];
                        tenHuyen2 = rowValue[26];
                        maXa2 = rowValue[27];
                        tenXa2 = rowValue[28];
                        // For dependants the second address is required: when it is entirely
                        // blank, all three of its cells are marked at once.
                        if (!string.IsNullOrEmpty(diaChiChiTiet2 + tenTinh2 + tenXa2))
                        {
                            if (string.IsNullOrEmpty(diaChiChiTiet2))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AG") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_56")));
                                idx = 2;
                            }

                            // Unlike the other option, an exact "Khác" province or ward in the
                            // second address is not rejected here. It only escapes the code
                            // requirement through the trimmed comparison below.
                            if (string.IsNullOrEmpty(tenTinh2) && !maTinh2.Equals("5050307"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AI") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_59")));
                                idx = 2;
                            }
                            else
                            {
                                if (tenTinh2.Trim() != KHAC && string.IsNullOrEmpty(maTinh2))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AI") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")));
                                    idx = 2;
                                }
                            }

                            if (string.IsNullOrEmpty(tenXa2))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AM") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                                idx = 2;
                            }
                            else
                            {
                                if (tenXa2.Trim() != KHAC && string.IsNullOrEmpty(maXa2))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AM") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")));
                                    idx = 2;
                                }
                            }

                            // When the names are filled but all three codes are empty, whether
                            // this flags the row is decided by ValidateDiaBan2Cap alone.
                            if (!GeneralFunctions.ValidateDiaBan2Cap(maXa2, maHuyen2, maTinh2))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AM") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AI") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20")));

                                idx = 2;
                            }
                        } else {
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AG") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_56")));
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AI") - 1,
                                    HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_59")));
                            HTKKFile.SetNodeBackGroundPink(sView, idxBeginRow + row, HTKKFile.ColumnLettersToIndex("AM") - 1,
                                HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));

                            idx = 2;
                        }
                    }
                }

                // This runs after validation, so "Khác" names are still seen as names by the
                // checks above, and only the code cells they leave behind are blanked.
                removeMaKhac(sView, sInfo);

                if (idx == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (idx == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller cannot tell a failed run
                // from a clean one except by the log.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// For every cell whose control type is "100" or "101" in any table, a row whose name value
        /// equals "Khác" gets the paired code cell cleared, both in the sheet and in the row data.
        /// The paired column is given by the cell's indexColumnSelectedValue letters. The match is
        /// exact, so names with surrounding spaces are left alone. Null tables are skipped.
        /// </summary>
        public void removeMaKhac(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            foreach (var tableInfo in sInfo.Tables)
            {
                if (tableInfo == null)
                    continue;
                // Cells are picked by control type alone. Type "100" is handled in this pass and
                // type "101" in the next, and both passes run for every non-null table, not only
                // the first.
                var tableCellTenTinh = tableInfo.RowsInfo.Cells.FindAll(x => x.Controltype == "100");
                if (tableCellTenTinh != null && tableCellTenTinh.Count > 0)
                {
                    foreach (var cellTenTinh in tableCellTenTinh)
                    {
                        // The position of the cell within RowsInfo.Cells is also its position in
                        // RowValue; that is why a FindIndex over cells is used to index the row
                        // data.
                        var dataColIdx = tableInfo.RowsInfo.Cells.FindIndex(x => x.Controltype == "100" && x.CellTemplate.ColIndex == cellTenTinh.CellTemplate.ColIndex);
                        // If no cell sits at the paired column, FindIndex returns -1 and the
                        // RowValue write below would fail.
                        var excelColIdx = tableInfo.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == HTKKFile.ColumnLettersToIndex(cellTenTinh.indexColumnSelectedValue));
                        // DataLocationTemplateRowStart is one-based, which is why the sheet row
                        // below is rowIdxBegin + i - 1.
                        var rowIdxBegin = tableInfo.Location.DataLocationTemplateRowStart;
                        for (var i = 0; i < tableInfo.RowsValues.Count; i++)
                        {
                            // dataColIdx and excelColIdx are both positions in RowsInfo.Cells and
                            // so index RowValue directly. The sheet column for the code is taken
                            // straight from the letters in indexColumnSelectedValue.
                            var tenTinh = tableInfo.RowsValues[i].RowValue[dataColIdx];
                            if(tenTinh == KHAC)
                            {
                                // Both the sheet text and the stored row value are cleared.
                                // Clearing only one would let the next save or export use the
                                // stale code.
                                sView.Cells[rowIdxBegin + i - 1, HTKKFile.ColumnLettersToIndex(cellTenTinh.indexColumnSelectedValue) - 1].Text = "";
                                tableInfo.RowsValues[i].RowValue[excelColIdx] = "";
                            }
                        }
                    }
                }

                // This is the same pass for cells of type "101". The two writes inside run in the
                // other order, but neither one reads what the other writes.
                var tableCellTenXa = tableInfo.RowsInfo.Cells.FindAll(x => x.Controltype == "101");
                if (tableCellTenXa != null && tableCellTenXa.Count > 0)
                {
                    foreach (var cellTenXa in tableCellTenXa)
                    {
                        var dataColIdx = tableInfo.RowsInfo.Cells.FindIndex(x => x.Controltype == "101" && x.CellTemplate.ColIndex == cellTenXa.CellTemplate.ColIndex);
                        var excelColIdx = tableInfo.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == HTKKFile.ColumnLettersToIndex(cellTenXa.indexColumnSelectedValue));
                        var rowIdxBegin = tableInfo.Location.DataLocationTemplateRowStart;
                        for (var i = 0; i < tableInfo.RowsValues.Count; i++)
                        {
                            var tenXa = tableInfo.RowsValues[i].RowValue[dataColIdx];
                            if (tenXa == KHAC)
                            {
                                tableInfo.RowsValues[i].RowValue[excelColIdx] = "";
                                sView.Cells[rowIdxBegin + i - 1, HTKKFile.ColumnLettersToIndex(cellTenXa.indexColumnSelectedValue) - 1].Text = "";
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The sheet passes one-based row and column numbers here. Row 3, column 2 opens the sample
        /// workbook and ends handling.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                       HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Exceptions here are logged and then thrown again to the caller, unlike validation,
            // which only logs.
            try
            {

                #region Xu ly
                // The sample-workbook cell is tested before the sheet index, so a click at row 3,
                // column 2 opens the file whatever sheet is active.
                if (idxRow == 3
                    && idxCol == 2)
                {
                    // ShowBangKe handles its own errors, so this return is reached even when the
                    // copy or the open fails.
                    ShowBangKe("Bang_Ke_05DK_TH.xls");
                    return;
                }

                #region Hien thi hang
                //Hien thi lan luot cac control theo cac option da check
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    // Only sheet 0 has option handling. A click on any other sheet does nothing
                    // beyond the sample-workbook test above.
                    SheetView sView = winFpSpread.Sheets[0];
                    // Convert.ToBoolean gives false for a null cell value, but it throws for a
                    // string that is not "True" or "False". That exception is logged and rethrown
                    // by the catch below.
                    bool isChecked_phuthuoc = Convert.ToBoolean(sView.Cells[CellId_G8[1], CellId_G8[0]].Value);
                    bool isChecked_cntinhthue = Convert.ToBoolean(sView.Cells[CellId_P8[1], CellId_P8[0]].Value);
                    bool checkSingleOption = isChecked_phuthuoc ? true : isChecked_cntinhthue;

                    // G8 and P8 act as a pair of mutually exclusive options. The value read here
                    // is the box's state at the time of the click event. Leaving G8 unchecked
                    // turns P8 on, unlocks column D and locks column C; checking G8 does the
                    // reverse. Both columns are emptied on every switch, so data typed under one
                    // option never carries over to the other.
                    if (idxRow == this.CellId_G8[1] && idxCol == this.CellId_G8[0])
                    {
                        if (!isChecked_phuthuoc)
                        {
                            sView.Cells[CellId_P8[1], CellId_P8[0]].Value = true;
                            // The loop covers only the rows currently in the table; the row
                            // numbers are one-based, hence i - 1.
                            for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; i++)
                            {
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";

                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                                sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Locked = true;
                            }
                        }
                        else
                        {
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
                    else if (idxRow == this.CellId_P8[1] && idxCol == this.CellId_P8[0])
                    {
                        // Clicking P8 mirrors the G8 case. An unchecked P8 checks G8, locks D and
                        // unlocks C. A checked P8 clears G8, unlocks D and locks C. Both columns
                        // are emptied in both cases.
                        if (!isChecked_cntinhthue)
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
                #endregion

                #endregion
            }
            catch (Exception ex)
            {
                // Logged first, so the record exists even if the caller does not handle the
                // rethrown exception.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// The template is copied to the temp folder and the copy is opened with its associated
        /// program, so the installed file is never edited. Overwrite is on, so opening it again
        /// replaces an earlier copy. Any failure is logged and shown as message "0433" rather than
        /// rethrown.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // Path.GetTempPath returns a path ending in a directory separator, so plain
                // concatenation with the file name forms a full path.
                string sTempFile = Path.GetTempPath() + sFileName;
                // The template is expected under the excel folder of
                // HTKKConfig.INTERFACE_TEMPLATES. A missing file makes File.Copy throw, which
                // leads to the message below.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, sTempFile, true);
                Process.Start(sTempFile);
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                frmMessage fMessage = new frmMessage("0433", "3", "", "Thông báo");
                fMessage.ShowDialog();
            }
        }

        /// <summary>
        /// This method has an empty body, so calling it changes neither the sheet nor the
        /// declaration data.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                           HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
        }

        /// <summary>
        /// Fills the tax office codes and names into row 35, makes P8 the opposite of G8, locks the
        /// column that the current option does not use, and sets the per-row locks on O, Q, T, U, V
        /// and AP from the table data. Exceptions are logged and rethrown.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                           HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // When the office name has "-" at position 4, the first six characters are
                // dropped. For example, "ABCD- Name" becomes "Name".
                sView.Cells[GeneralFunctions.ArrayCellId("G_35")[1], GeneralFunctions.ArrayCellId("G_35")[0]].Value = TTinChung.tenCQTCapCuc.IndexOf("-") == 4 ? TTinChung.tenCQTCapCuc.Substring(6) : TTinChung.tenCQTCapCuc;
                // F_35 and S_35 receive the codes, and G_35 and T_35 the names. Each cell id is
                // parsed again for each use.
                sView.Cells[GeneralFunctions.ArrayCellId("F_35")[1], GeneralFunctions.ArrayCellId("F_35")[0]].Value = TTinChung.maCQTCapCuc;
                sView.Cells[GeneralFunctions.ArrayCellId("T_35")[1], GeneralFunctions.ArrayCellId("T_35")[0]].Value = TTinChung.tenCQTQuanLy;
                sView.Cells[GeneralFunctions.ArrayCellId("S_35")[1], GeneralFunctions.ArrayCellId("S_35")[0]].Value = TTinChung.maCQTQuanLy;

                // sView1 refers to the same sheet 0 as sView.
                SheetView sView1 = winFpSpread.Sheets[0];
                // G8 is the source of truth when data is bound: P8 is set to its opposite, and
                // only the column that the current option does not use is locked.
                bool isChecked_phuthuoc = Convert.ToBoolean(sView1.Cells[CellId_G8[1], CellId_G8[0]].Value);
                bool isChecked_cntinhthue = !isChecked_phuthuoc;
                bool checkSingleOption = isChecked_phuthuoc ? true : isChecked_cntinhthue;

                // With G8 unchecked, C is emptied and locked. With G8 checked, D is only locked,
                // not emptied. Neither branch unlocks a column: among these methods, only
                // ButtonClick_0 unlocks C or D.
                if (!isChecked_phuthuoc)
                {
                    sView1.Cells[CellId_P8[1], CellId_P8[0]].Value = true;
                    for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; i++)
                    {
                        sView1.Cells[i - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                        sView1.Cells[i - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Locked = true;
                    }
                }
                else
                {
                    sView1.Cells[CellId_P8[1], CellId_P8[0]].Value = false;
                    for (int i = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart; i < ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; i++)
                    {
                        sView1.Cells[i - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                    }
                }

                // isChecked_cntinhthue is always the opposite of G8, so this writes G8 back with
                // the value it was read as. A stored value that converts, such as the number 1, is
                // replaced by the bool true.
                if (!isChecked_cntinhthue)
                {
                    sView1.Cells[CellId_G8[1], CellId_G8[0]].Value = true;
                }
                else
                {
                    sView1.Cells[CellId_G8[1], CellId_G8[0]].Value = false;
                }

                // The nationality box (O) is editable only for Vietnamese rows. For a Vietnamese
                // row that has not ticked O, the identity number (Q) is open and the paper fields
                // T, U, V and AP are locked; for every other row it is the other way round. This
                // matches the exemption used in isValidDuLieuTK.
                for (int i = sInfo.Tables[0].Location.DataLocationTemplateRowStart;
                     i < sInfo.Tables[0].Location.DataLocationTemplateRowStart + sInfo.Tables[0].RowsValues.Count; i++)
                {
                   
                    // i is a one-based sheet row, so subtracting the data start gives the row's
                    // position in RowsValues. For example, with a start of 43, sheet row 43 maps
                    // to RowsValues[0].
                    string quocTich = sInfo.Tables[0].RowsValues[i - sInfo.Tables[0].Location.DataLocationTemplateRowStart].RowValue[5];
                    // Equals is called on the constant, so an empty or null nationality simply
                    // counts as not VN, and O is locked.
                    if (VIETNAM.Equals(quocTich))
                    {
                        sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    }
                    else
                    {
                        sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    }

                    // A value in [35] that cannot be read as a bool counts as unticked, the same
                    // default that validation uses.
                    bool isCheckSoDinhDanh = ConvertHelpers.ToBoolOrDefault(sInfo.Tables[0].RowsValues[i - sInfo.Tables[0].Location.DataLocationTemplateRowStart].RowValue[35], false);

                    if (VIETNAM.Equals(quocTich) && !isCheckSoDinhDanh) {
                        sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = false;
                        sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = true;
                        sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Locked = true;
                        sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Locked = true;
                    } else {
                        sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = true;
                        sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = false;
                        sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Locked = false;
                        sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        sView.Cells[i - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Locked = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// iRow and iCol are treated as one-based: every cell access subtracts 1, and iCol is
        /// compared with ColumnLettersToIndex directly. The steps run in a fixed order:
        /// reloadGiayToTuyThan, which has an empty body; the address reset when the flag is set;
        /// the reset of O when M changed; and then the relock of Q, T, U, V and AP when M or O
        /// changed. Exceptions are logged and not rethrown.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
           HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                int rowIndex = 1;

                // The long row number is narrowed to int for the FarPoint indexer.
                rowIndex = (int)iRow;
                //Chọn giấy tờ tuỳ thân
                reloadGiayToTuyThan(winFpSpread, iCol, iRow);
                // isChangeByForm is set by CellEditchange_0, so the address reset runs only after a
                // user edit, not after a value written by code. Row 43 and below is the data area.
                // reloadDiaChi clears the flag when it is done.
                if (isChangeByForm && iRow >= 43 && (iCol == HTKKFile.ColumnLettersToIndex("M") || iCol == HTKKFile.ColumnLettersToIndex("AF")))
                {
                    reloadDiaChi(winFpSpread,ToKhaiInfo,TTinChung,PeriodInfo, iRow, iCol);
                }

                if (iCol == HTKKFile.ColumnLettersToIndex("M"))
                {
                    // M is the changed cell, but the nationality code is read from column L in the
                    // same row. A change of nationality always resets O to 0 and locks it for
                    // non-Vietnamese rows.
                    var quocTich = sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Text;
                    if (VIETNAM.Equals(quocTich))
                    {
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Value = 0;
                    }
                    else
                    {
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Value = 0;
                    }
                }

                // Changing the nationality or the waiver box clears Q, T, U, V and AP, so no value
                // typed under the previous rule survives after the cell is locked.
                if (iCol == HTKKFile.ColumnLettersToIndex("M") || iCol == HTKKFile.ColumnLettersToIndex("O"))
                {
                    var quocTich = sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Text;
                    // When M changed, O was just set to 0 above, so the value read here is that 0,
                    // not whatever the user had ticked before.
                    bool isCheckSoDinhDanh = ConvertHelpers.ToBoolOrDefault(sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Value, false);
                  
                    if (VIETNAM.Equals(quocTich) && !isCheckSoDinhDanh)
                    {
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = false;
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Value = "";
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = true;
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Value = "";
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Locked = true;
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = "";
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value = "";
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Locked = true;
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Value = "";
                    }
                    else
                    {
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = true;
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Value = "";
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = false;
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Value = "";
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Locked = false;
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = "";
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value = "";
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Locked = false;
                        sView.Cells[rowIndex - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Value = "";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets the flag for an edit in any cell of any row. The row and column are not checked
        /// here; CellChange_0 decides whether the flag matters.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
          HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                isChangeByForm = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// When the nationality (M) or the country (AF) changes to a value that is neither empty
        /// nor VN, the row's address cells are cleared. The AF branch leaves AE and AF in place.
        /// The flag is reset after the try block, so it is cleared even when clearing fails.
        /// </summary>
        public void reloadDiaChi(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
          HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                String quocTich;
                //Xoá thông tin huyện, xã, tỉnh (Cũ)
                if (iCol == HTKKFile.ColumnLettersToIndex("M"))
                {
                    quocTich = sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Text;
                    // For example, L holding VN, or a value that isNullString accepts, leaves the
                    // address alone. Any other nationality code clears every address cell from X
                    // through AO, including the country cells AE and AF.
                    if (!(HTKKFormater.isNullString(quocTich) || quocTich == VIETNAM))
                    {
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("X") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("Y") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = "";

                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AA") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AB") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AC") - 1].Value = "";

                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AD") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AE") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AF") - 1].Value = "";

                        //Xoá thông tin huyện, xã, tỉnh (Moi)
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AG") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AH") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AI") - 1].Value = "";

                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AK") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = "";


                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AM") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AO") - 1].Value = "";
                    }
                }

                // Here the country code comes from AE, the code beside the changed country cell.
                // The detail and the first and second location cells are cleared.
                if (iCol == HTKKFile.ColumnLettersToIndex("AF"))
                {
                    quocTich = sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AE") - 1].Text;
                    if (!(HTKKFormater.isNullString(quocTich) || quocTich == VIETNAM))
                    {
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("X") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("Y") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = "";

                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AA") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AB") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AC") - 1].Value = "";

                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AD") - 1].Value = "";

                        //Xoá thông tin huyện, xã, tỉnh (Moi)
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AG") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AH") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AI") - 1].Value = "";

                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AK") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = "";


                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AM") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = "";
                        sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AO") - 1].Value = "";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            isChangeByForm = false;
        }

        /// <summary>
        /// This method has an empty body, so the call from CellChange_0 has no effect.
        /// </summary>
        public void reloadGiayToTuyThan(FpSpread winFpSpread, long iCol, long iRow)
        {
        }

        /// <summary>
        /// Runs after an Excel import. It empties C or D depending on P8, sets O's lock from each
        /// row's nationality, and blanks the code cell beside any location name equal to "Khác".
        /// Exceptions are logged and swallowed.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                       HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sInfo.Tables[0];
                SheetView sView = winFpSpread.Sheets[0];
                // P8 is read here. When it is set, column C is emptied, otherwise column D, so the
                // column the current option does not use holds no imported text.
                bool isChecked_phuthuoc = Convert.ToBoolean(sView.Cells[CellId_P8[1], CellId_P8[0]].Value);

                // One pass per imported row. Sheet rows are reached as
                // DataLocationTemplateRowStart + i - 1 because the start is one-based.
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    if (isChecked_phuthuoc)
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1,
                           HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                    }
                    else
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1,
                           HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                    }
                    // Equals is called on the constant, so a missing nationality locks O rather
                    // than throwing.
                    var quocTich = tableInfo.RowsValues[i].RowValue[5];
                    if (VIETNAM.Equals(quocTich))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    }
                    else
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    }

                    //Bỏ giá trị = khác
                    var listItem = tableInfo.RowsValues[i].RowValue.ToArray();
                    // Each location name is paired with the code column to blank when the name is
                    // "Khác": [15] clears Y, [17] clears AA, [19] clears AC, [24] clears AH, [26]
                    // clears AJ and [28] clears AL. Unlike removeMaKhac, the name is trimmed
                    // before comparing, and only the sheet is changed, not RowValue.
                    var excelColIdx1 = HTKKFile.ColumnLettersToIndex("AC");
                    var excelColIdx2 = HTKKFile.ColumnLettersToIndex("AA");
                    var excelColIdx3 = HTKKFile.ColumnLettersToIndex("Y");
                    var excelColIdx4 = HTKKFile.ColumnLettersToIndex("AL");
                    var excelColIdx5 = HTKKFile.ColumnLettersToIndex("AJ");
                    var excelColIdx6 = HTKKFile.ColumnLettersToIndex("AH");
                    // Trim is called on each of these values, so a null entry would throw, and the
                    // catch would end the pass for this row and all later rows.
                    var tinhThueQuanly = listItem[15];
                    var tinhThueThuongtru = listItem[17];
                    var tinhThucCuTru = listItem[19];

                    if (tinhThucCuTru.Trim().Equals(KHAC))
                    {
                        // excelColIdx values come from the one-based ColumnLettersToIndex, hence
                        // the "- 1". Only the sheet text is cleared here.
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, excelColIdx1 - 1].Text = "";
                    }
                    if (tinhThueThuongtru.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, excelColIdx2 - 1].Text = "";
                    }
                    if (tinhThueQuanly.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, excelColIdx3 - 1].Text = "";
                    }

                    var tinhThucCoHD = listItem[24];
                    var tinhThueThuongcoHD = listItem[26];
                    var tinhThucNN = listItem[28];

                    if (tinhThucNN.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, excelColIdx4 - 1].Text = "";
                    }
                    if (tinhThueThuongcoHD.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, excelColIdx5 - 1].Text = "";
                    }
                    if (tinhThucCoHD.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, excelColIdx6 - 1].Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Edits the passed XML in place. The path starts with "//", so it matches DSachCNDangkyMST
        /// entries under CTieuTKhaiChinh at any depth in the owning document. Because the names
        /// carry no prefix, elements in a namespace do not match, and nothing is changed in that
        /// case. Exceptions are logged and rethrown.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {


            try
            {
                string nodePath = "//CTieuTKhaiChinh/DSachCNDangkyMST";
                var nodeMaSoThue = "ct13";
                var nodeSoDinhDanh = "soDinhDanh";
                XmlNodeList xListSNodes = null;
                xListSNodes = xmlNode.SelectNodes(nodePath);
                if (xListSNodes != null && xListSNodes.Count > 0)
                {
                    foreach (XmlNode item in xListSNodes)
                    {
                        // In each DSachCNDangkyMST entry, an empty ct13 is filled from soDinhDanh.
                        // The entry is changed only when both nodes exist, ct13 is empty and
                        // soDinhDanh is not.
                        if (item.SelectSingleNode(nodeMaSoThue) != null && item.SelectSingleNode(nodeSoDinhDanh) != null)
                        {
                            // The local ct13 holds the soDinhDanh text, and ct14 holds the text of
                            // the ct13 node. An entry whose ct13 node already has text is left
                            // unchanged.
                            var ct13 = item.SelectSingleNode(nodeSoDinhDanh).InnerText;
                            var ct14 = item.SelectSingleNode(nodeMaSoThue).InnerText;
                            if (string.IsNullOrEmpty(ct14) && !string.IsNullOrEmpty(ct13))
                            {
                                // Setting InnerText replaces any child content of the node with
                                // the copied text.
                                item.SelectSingleNode(nodeMaSoThue).InnerText = ct13;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Rethrown after logging, so a failure here reaches the export caller.
                throw ex;
            }
        }

        /// <summary>
        /// Runs after an XML import over the rows of the first table on sheet 0. The only change it
        /// makes is to empty T where Q holds text. Exceptions are logged and rethrown.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sInfo.Tables[0];
                // idx is the zero-based sheet row of the first data row, so each row is reached as
                // idx + i.
                int idx = tableInfo.Location.DataLocationTemplateRowStart - 1;
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // After an XML import, a row with text in Q has T cleared, so a row never
                    // keeps both an identity number and a paper type.
                    var countryCodeVal = sView.Cells[idx + i, HTKKFile.ColumnLettersToIndex("Q") - 1].Text;
                
                    // Only emptiness is tested, so a Q cell holding just spaces counts as filled
                    // and clears T.
                    if (!string.IsNullOrEmpty(countryCodeVal))
                    {
                        sView.Cells[idx + i, HTKKFile.ColumnLettersToIndex("T") - 1].Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
