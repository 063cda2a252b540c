namespace TAX.HTKK.Business
{
    using FarPoint.Win.Spread;
    using FarPoint.Win.Spread.CellType;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Xml;
    using TAX.HTKK.Utilities.Control;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;

    /// <summary>
    /// Keeps no reference to the spread or the declaration between calls, because each public
    /// method takes them as arguments. The only state that carries from one call to the next is
    /// isChangeByForm. The column fields are fixed when the object is built.
    /// </summary>
    public class PitRegistrationSheet
    {
        private const string VIETNAM = "VN";
        private const string CMND = "1010";
        private const string CCCD = "2080";
        private const string ho_chieu = "1020";
        private const string TEN_VN = "Việt Nam";
        private const string KHAC = "Khác";

        // Các cot tương ứng với tờ khai cấp mã số thuế cá nhân
        private int[] CellId_K4
        {
            // Recomputed from CellID_K4 on every read. Callers index the result as
            // Cells[CellId_K4[1], CellId_K4[0]], so element 1 serves as the sheet row and element
            // 0 as the column. The other three properties are read the same way.
            get { return GeneralFunctions.ArrayCellId(this.CellID_K4); }
        }
        private int[] CellId_O4
        {
            get { return GeneralFunctions.ArrayCellId(this.CellID_O4); }
        }
        private int[] CellId_G8
        {
            get { return GeneralFunctions.ArrayCellId(this.CellID_G8); }
        }
        private int[] CellId_G10
        {
            get { return GeneralFunctions.ArrayCellId(this.CellID_G10); }
        }


        /// <summary>
        /// Raised by CellEditchange_0 and lowered only at the end of reloadDiaChi. Within this
        /// class, CellChange_0 calls reloadDiaChi only for a column H change inside the first
        /// table's rows, so once raised the flag stays up across other changes until such an H
        /// change arrives.
        /// </summary>
        private bool isChangeByForm = false;
        /// <summary>
        /// Cell ids that the CellId_ properties turn into index pairs. K_4 and O_4 name the two
        /// checkboxes that validation, ButtonClick_0, AutoBindData_0 and FinishImportExcel read or
        /// set.
        /// </summary>
        private string CellID_K4 = "K_4";
        private string CellID_O4 = "O_4";
        private string CellID_G8 = "G_8";
        private string CellID_G10 = "G_10";
        /// <summary>
        /// Column indexes are 1-based. Every sheet access subtracts one, while event arguments such
        /// as iCol are compared with these values directly.
        /// </summary>
        private int idxColC = HTKKFile.ColumnLettersToIndex("C");
        private int idxColD = HTKKFile.ColumnLettersToIndex("D");
        private int idxColG = HTKKFile.ColumnLettersToIndex("G");
        private int idxColH = HTKKFile.ColumnLettersToIndex("H");
        private int idxColI = HTKKFile.ColumnLettersToIndex("I");
        private int idxColJ = HTKKFile.ColumnLettersToIndex("J");
        private int idxColK = HTKKFile.ColumnLettersToIndex("K");
        private int idxColM = HTKKFile.ColumnLettersToIndex("M");
        private int idxColL = HTKKFile.ColumnLettersToIndex("L");
        private int idxColN = HTKKFile.ColumnLettersToIndex("N");
        private int idxColO = HTKKFile.ColumnLettersToIndex("O");
        private int idxColQ = HTKKFile.ColumnLettersToIndex("Q");
        private int idxColR = HTKKFile.ColumnLettersToIndex("R");
        private int idxColS = HTKKFile.ColumnLettersToIndex("S");
        private int idxColT = HTKKFile.ColumnLettersToIndex("T");
        private int idxColU = HTKKFile.ColumnLettersToIndex("U");
        private int idxColV = HTKKFile.ColumnLettersToIndex("V");
        private int idxColW = HTKKFile.ColumnLettersToIndex("W");
        private int idxColX = HTKKFile.ColumnLettersToIndex("X");
        private int idxColY = HTKKFile.ColumnLettersToIndex("Y");
        private int idxColZ = HTKKFile.ColumnLettersToIndex("Z");
        private int idxColAA = HTKKFile.ColumnLettersToIndex("AA");
        private int idxColAB = HTKKFile.ColumnLettersToIndex("AB");
        private int idxColAC = HTKKFile.ColumnLettersToIndex("AC");
        private int idxColAD = HTKKFile.ColumnLettersToIndex("AD");
        private int idxColAE = HTKKFile.ColumnLettersToIndex("AE");
        private int idxColAF = HTKKFile.ColumnLettersToIndex("AF");
        private int idxColAG = HTKKFile.ColumnLettersToIndex("AG");
        private int idxColAH = HTKKFile.ColumnLettersToIndex("AH");
        private int idxColAI = HTKKFile.ColumnLettersToIndex("AI");
        private int idxColAJ = HTKKFile.ColumnLettersToIndex("AJ");
        private int idxColAL = HTKKFile.ColumnLettersToIndex("AL");
        private int idxColAM = HTKKFile.ColumnLettersToIndex("AM");

        #region Bien index columns cua table nguoi phu thuoc _Ca_N
        /// <summary>
        /// These are positions inside a row's RowValue array, not sheet columns, so column B is
        /// position 0. They are unrelated to the idxCol fields above.
        /// </summary>
        private int idxTableColB_I = 0;
        private int idxTableColC_I = 1;
        private int idxTableColD_I = 2;
        private int idxTableColG_I = 3;
        private int idxTableColH_I = 4;
        private int idxTableColI_I = 5;
        private int idxTableColJ_I = 6;
        private int idxTableColK_I = 7;
        private int idxTableColM_I = 8;
        private int idxTableColN_I = 9;
        private int idxTableColO_I = 10;
        private int idxTableColQ_I = 11;
        private int idxTableColR_I = 12;
        private int idxTableColS_I = 13;
        private int idxTableColT_I = 14;
        private int idxTableColU_I = 15;
        private int idxTableColV_I = 16;
        private int idxTableColW_I = 17;
        private int idxTableColX_I = 18;
        private int idxTableColY_I = 19;
        private int idxTableColZ_I = 20;
        private int idxTableColAA_I = 21;
        private int idxTableColAB_I = 22;
        private int idxTableColAC_I = 23;
        private int idxTableColAD_I = 24;
        private int idxTableColAE_I = 25;
        private int idxTableColAF_I = 26;
        private int idxTableColAG_I = 27;
        private int idxTableColAH_I = 28;
        private int idxTableColAI_I = 29;
        private int idxTableColAJ_I = 30;
        /// <summary>
        /// Positions stop at 31 for AK, yet validation also reads positions 32 and 33 and marks
        /// them in columns AL and AM. Each row's RowValue must therefore hold at least 34 entries
        /// for those checks to run.
        /// </summary>
        private int idxTableColAK_I = 31;
        #endregion

        /// <summary>
        /// Kiểm tra valid hợp lệ dữ liệu tờ khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="levelWarning"></param>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Any exception ends the whole pass. It is logged and swallowed, marks already set
            // stay on the sheet, and neither removeMaKhac nor the tab colouring runs.
            try
            {
                // The starting level is the value stored under key 0 of levelWarning, or 0 when
                // the key is absent. This pass only ever raises it to 2, so the yellow tab colour
                // at the end appears only when the caller seeded 1 and no error was found.
                int lv = 0;
                //1. Báo lỗi ở cấp trên
                levelWarning.TryGetValue(0, out lv);

                // Sheet 0 and SheetInfos[0] must describe the same sheet, because row positions
                // taken from sInfo are used to address cells of sView.
                SheetView sView = winFpSpread.Sheets[0]; // Tờ 01 - CT6
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                // Các thông báo lỗi được lấy từ cột E của sheet cuối
                string msgMstNptTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(14), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                // The row numbers in these lookups are 0-based sheet rows and the column is
                // ColumnLettersToIndex("E") - 1, so Cells[14, ...] is the fifteenth row of column
                // E. Each message is tied to its row, so inserting or removing a row on the last
                // sheet shifts the text that every check shows.
                string msgNgaySinhTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(15), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgNgaySinhSai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(16), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgNgaySinhLonHonHienTai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(17), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgGiayToSaiDinhDang = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(18), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgQuanHeTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(19), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgSoCccdTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(21), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgNgayCapTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(22), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgNgayCapSai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(23), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgNgayCapLonHonHienTai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(24), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgNoiCapTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(25), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgDiaChiTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(26), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgTinhTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(27), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgXaTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(29), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgMaXaTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(30), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgMaTinhTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(32), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgDiaChiThuongTruTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(33), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgTinhThuongTruTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(34), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgXaThuongTruTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(36), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCotYTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(37), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgCotZTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(38), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgMstCaNhanTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(39), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgMstCaNhanSai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(40), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgMstNptKhongGiamTru = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(56), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgGiayToTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(57), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgGiayToKhongHopLe = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(58), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgSoCccdSaiDoDai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(60), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgSoCccdKhongPhaiSo = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(61), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgNgayCapTruocNgaySinh = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(63), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgTrungMstNnt = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(64), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgTrungNpt = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(65), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgDiaBanKhongHopLe = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(66), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgSoGiayToTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(67), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgTuThangTrong = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(68), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgTuThangSai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(69), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgDenThangSai = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(70), HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgTuThangSauDenThang = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[(71), HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // The K4 checkbox decides which identity column is mandatory. When it is set, the
                // tax code in C is required; when it is clear, C must stay empty and D must hold a
                // document number.
                bool giamTruGC = ConvertHelpers.ToBoolOrDefault(sView.Cells[CellId_K4[1], CellId_K4[0]].Value, false);
                string mstDNop = TTinChung.mst;

                for (int a = 0; a < sInfo.Tables.Count; a++)
                {
                    // Only the first table, the dependants, is validated. Later tables are never
                    // checked.
                    if (a == 1)
                    {
                        break;
                    }
                    HTKKCMCTableInfo tableInfo = sInfo.Tables[a];
                    HTKKCMCDataLocation dataLocation = tableInfo.Location;
                    // The template start row is 1-based, so subtracting one gives the 0-based
                    // sheet row of the first data line. For example, a start of 10 puts data row r
                    // at sheet row 9 + r.
                    int rowDataStart = dataLocation.DataLocationTemplateRowStart - 1;
                    // RowsValues holds one entry per data row in sheet order, so entry r sits at
                    // sheet row rowDataStart + r. RowsInfo.Cells supplies the template default for
                    // each position, which the blank-row test compares against.
                    List<HTKKCMCRowValue> tableData = tableInfo.RowsValues;
                    HTKKCMCRowInfo tableStruct = tableInfo.RowsInfo;

                    //Validate từng dòng một 
                    for (int r = 0; r < tableData.Count; r++)
                    {
                        // Each position of values is fixed by the idxTableCol..._I constants: 1 is
                        // C, 2 is D, 3 is G, 4 is H and so on. This is how every check below pairs
                        // the value it reads with the column it marks, for example values[21] with
                        // column AA.
                        string[] values = tableData[r].RowValue.ToArray();

                        //xóa ô trong người nộp thuế, người phụ thuộc
                        HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColC - 1, false);
                        HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColD - 1, false);
                        HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColG - 1, false);
                        HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColH - 1, false);
                        HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColL - 1, false);
                        HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColM - 1, false);
                        HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColN - 1, false);
                        HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColQ - 1, false);
                        HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColR - 1, false);
                        HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColS - 1, false);
                        HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColT - 1, false);
                        HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColU - 1, false);
                        HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColV - 1, false);
                        HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColW - 1, false);
                        HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColAL - 1, false);
                        HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColAM - 1, false);

                        //xóa dữ liệu ở người phụ thuộc
                        if (a == 0)
                        {
                            HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColI - 1, false);
                            HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColJ - 1, false);
                            HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColK - 1, false);
                            HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColO - 1, false);
                            HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColX - 1, false);
                            HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColY - 1, false);
                            HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColZ - 1, false);
                            HTKKFile.RemoveValidate(sView, rowDataStart + r, idxColAA - 1, false);
                        }

                        bool isEmpty = true;
                        // Position 0 is left out of the emptiness test. A row whose other values
                        // all equal their template defaults counts as blank: it is skipped after
                        // its highlights are cleared, and it raises no error.
                        for (int idx = 1; idx < values.Length; idx++)
                        {
                            // Equals is called on the row's value, so a null entry throws and the
                            // catch ends the pass. tableStruct.Cells must hold at least as many
                            // entries as the row has values.
                            if (!values[idx].Equals(tableStruct.Cells[idx].DefaultValue))
                            {
                                isEmpty = false;
                                break;
                            }
                        }

                        // continue skips every check for this row, so a blank row lying between
                        // filled rows is never marked.
                        if (isEmpty)
                        {
                            continue;
                        }
                        else
                        {
                            // Kiểm tra người phụ thuộc
                            if (a == 0)
                            {
                                // Kiểm tra mã số thuế người phụ thuộc
                                string mstNPThuoc = values[1];

                                // Column C follows K4 both ways. With K4 set, an empty C is an
                                // error; with K4 clear, any C value is an error. C passes only
                                // when its state matches the checkbox.
                                if (giamTruGC)
                                {
                                    if (string.IsNullOrEmpty(mstNPThuoc))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColC - 1, msgMstNptTrong);
                                        lv = 2;
                                    }
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(mstNPThuoc))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColC - 1, msgMstNptKhongGiamTru);
                                        lv = 2;
                                    }
                                }

                                string maSoThueHoChieu = values[2];
                                
                                // Once D is filled, both branches check it the same way: format
                                // first through CheckMaSoThueCCCD, then a match with the
                                // taxpayer's code, then duplicates. They differ in two points:
                                // only with K4 clear is an empty D an error, and a format failure
                                // shows a different message in each branch.
                                if (giamTruGC)
                                {
                                    if (!string.IsNullOrEmpty(maSoThueHoChieu))
                                    {
                                        if (!ValidateBase.CheckMaSoThueCCCD(maSoThueHoChieu))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColD - 1, msgGiayToSaiDinhDang);
                                            lv = 2;
                                        }
                                        else
                                        {
                                            List<HTKKCMCRowValue> tableDatax = tableInfo.RowsValues;
                                            // The count includes this row itself, which is why
                                            // more than one means a duplicate. It compares the raw
                                            // text without removing dashes. For example, three
                                            // rows holding "0101234" that pass the format check
                                            // each count 3 and each is marked, while "0101-234"
                                            // and "0101234" count 1 each.
                                            int countRow = tableDatax.Count(p => p.RowValue[2].Equals(maSoThueHoChieu));

                                            // Dashes are stripped before the comparison so that a
                                            // dashed entry still matches the taxpayer's plain
                                            // code, for example "0101-234" against "0101234".
                                            if (maSoThueHoChieu.Replace("-", "").Equals(TTinChung.mst))
                                            {
                                                // The taxpayer match is tested first. A row that
                                                // both equals the taxpayer's code and repeats
                                                // another row shows only the taxpayer message.
                                                HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColD - 1, msgTrungMstNnt); //Mã số thuế trùng với đối tượng nộp thuế
                                                lv = 2;
                                            }
                                            else if (countRow > 1)
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColD - 1, msgTrungNpt); //Mã số thuế trùng với người phụ thuộc
                                                lv = 2;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // With K4 clear, an empty D is an error, which is the reverse
                                    // of the C rule above.
                                    if (string.IsNullOrEmpty(maSoThueHoChieu))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColD - 1, msgGiayToTrong);
                                        lv = 2;
                                    }
                                    else
                                    {
                                        if (!ValidateBase.CheckMaSoThueCCCD(maSoThueHoChieu))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColD - 1, msgGiayToKhongHopLe);
                                            lv = 2;
                                        }
                                        else
                                        {
                                            // These are the same duplicate and taxpayer tests as
                                            // in the K4 branch, with the same precedence and the
                                            // same raw-text count.
                                            List<HTKKCMCRowValue> tableDatax = tableInfo.RowsValues;
                                            int countRow = tableDatax.Count(p => p.RowValue[2].Equals(maSoThueHoChieu));
                                            if (maSoThueHoChieu.Replace("-", "").Equals(TTinChung.mst))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColD - 1, msgTrungMstNnt); //Mã số thuế trùng với đối tượng nộp thuế
                                                lv = 2;
                                            }
                                            else if (countRow > 1)
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColD - 1, msgTrungNpt); //Mã số thuế trùng với người phụ thuộc
                                                lv = 2;
                                            }
                                        }
                                    }
                                }


                                string hoTen = values[3];
                                // The value in G is parsed with the dd/MM/yyyy pattern. The code
                                // treats DateTime.MinValue as the sign that it did not parse in
                                // that form.
                                DateTime ngaySinh = ConvertHelpers.ConvertToDateTime(hoTen, "dd/MM/yyyy");

                                // The three G checks are tested in order and are exclusive, so
                                // each row shows at most one G message. A parsed date of today is
                                // midnight, which is not later than DateTime.Now, so today's date
                                // passes.
                                if (string.IsNullOrEmpty(hoTen))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColG - 1, msgNgaySinhTrong);
                                    lv = 2;
                                }
                                else if (ngaySinh == DateTime.MinValue)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColG - 1, msgNgaySinhSai);
                                    lv = 2;
                                }
                                else if (ngaySinh > DateTime.Now)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColG - 1, msgNgaySinhLonHonHienTai);
                                    lv = 2;
                                }

                                string chucVu = values[4];
                                // Column H is required on every non-blank row, whatever the
                                // checkboxes say.
                                if (string.IsNullOrEmpty(chucVu))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColH - 1, msgQuanHeTrong);
                                    lv = 2;
                                }

                                string quocTich = values[5];
                                string soDienThoai = values[7];
                                string maQuocGia = values[22];
                                if (string.IsNullOrEmpty(soDienThoai))
                                {
                                    if (!ConvertHelpers.ToBoolOrDefault(quocTich, false) && maQuocGia.Equals(VIETNAM))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColK - 1, msgSoCccdTrong);
                                        lv = 2;
                                    }
                                }
                                else
                                {
                                    // A non-empty ID must be exactly 12 characters, and only then
                                    // is it checked for digits, so each row gets at most one of
                                    // the two messages.
                                    if (soDienThoai.Length != 12)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColK - 1, msgSoCccdSaiDoDai);
                                        lv = 2;
                                    }
                                    else
                                    {
                                        if (!HTKKFormater.IsNumber(soDienThoai))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColK - 1, msgSoCccdKhongPhaiSo);
                                            lv = 2;
                                        }
                                    }
                                }

                                string soNgayGiamTru = values[8];
                                // This condition is the exact opposite of the K rule above. M, N
                                // and O are required whenever K is not, so each row needs either K
                                // or the M to O group. An empty AB counts as not "VN" here and
                                // therefore needs M.
                                if (maQuocGia != VIETNAM || (maQuocGia == VIETNAM && ConvertHelpers.ToBoolOrDefault(quocTich, false)))
                                {
                                    if (string.IsNullOrEmpty(soNgayGiamTru))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColM - 1, msgSoGiayToTrong);
                                        lv = 2;
                                    }
                                }

                                string soCCCD = values[9];
                                // N is parsed the same way as G. Its empty and malformed checks
                                // apply only under the M rule, while the later-than-now check
                                // below applies to any row.
                                DateTime ngayCapCCCD = ConvertHelpers.ConvertToDateTime(soCCCD, "dd/MM/yyyy");
                                if (string.IsNullOrEmpty(soCCCD) && (!maQuocGia.Equals(VIETNAM) || (maQuocGia == VIETNAM && ConvertHelpers.ToBoolOrDefault(quocTich, false))))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColN - 1, msgNgayCapTrong);
                                    lv = 2;
                                }
                                else if (ngayCapCCCD == DateTime.MinValue && (!maQuocGia.Equals(VIETNAM) || (maQuocGia == VIETNAM && ConvertHelpers.ToBoolOrDefault(quocTich, false))))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColN - 1, msgNgayCapSai);
                                    lv = 2;
                                }

                                // Ngay cap phai nho hon hoac bang ngay he thong
                                if (ngayCapCCCD > DateTime.Now)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColN - 1, msgNgayCapLonHonHienTai);
                                    lv = 2;
                                }

                                // Ngày cấp phải sau ngày sinh
                                else if (!string.IsNullOrEmpty(hoTen))
                                {
                                    // This is reached only when N is not in the future and G is
                                    // not empty. Both dates must have parsed, and the issue date
                                    // must be strictly after the birth date: G 10/05/2000 with N
                                    // 10/05/2000 is marked, while N 11/05/2000 passes.
                                    if (ngayCapCCCD != DateTime.MinValue)
                                    {
                                        if (ngaySinh != DateTime.MinValue && ngaySinh >= ngayCapCCCD)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColN - 1, msgNgayCapTruocNgaySinh);
                                            lv = 2;
                                        }
                                    }
                                }

                                string noiCap = values[10];
                                if (string.IsNullOrEmpty(noiCap) && (!maQuocGia.Equals(VIETNAM) || (maQuocGia == VIETNAM && ConvertHelpers.ToBoolOrDefault(quocTich, false))))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColO - 1, msgNoiCapTrong); // Bắt buộc nhập nơi cấp giấy tờ
                                    lv = 2;
                                }

                                // Positions 14, 13 and 11 are the T, S and Q entries, and
                                // positions 27, 26 and 25 are the AG, AF and AE codes that go with
                                // them. String concatenation treats null as empty, so the block
                                // test below sees an empty string only when T, S and Q are all
                                // null or empty.
                                string maChanh = values[14];
                                string chiTietDiaChi = values[27];
                                string tenChanh = values[13];
                                string huyen = values[26];
                                string ttinh = values[25];
                                string xa = values[11];
                                // The address block is checked when K4 is set, or when any of its
                                // three parts was typed. Otherwise a wholly empty address is
                                // accepted.
                                if (giamTruGC || !string.IsNullOrEmpty(maChanh + tenChanh + xa))
                                {
                                    // Each empty part gets its own mark. A row may therefore show
                                    // messages in T, S and Q at once, plus the area check at the
                                    // end of the block.
                                    if (string.IsNullOrEmpty(maChanh))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColT - 1, msgDiaChiTrong);
                                        lv = 2;
                                    }
                                    // A filled S needs its code in AG unless S is exactly "Khác".
                                    // The comparison is exact, so "Khác " with a trailing space
                                    // still needs the code.
                                    if (string.IsNullOrEmpty(tenChanh))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColS - 1, msgXaTrong);
                                        lv = 2;
                                    }
                                    else
                                    {
                                        // When the name is "Khác" (other), the code cell may stay
                                        // empty, because removeMaKhac blanks those codes.
                                        if (string.IsNullOrEmpty(chiTietDiaChi) && !tenChanh.Equals(KHAC))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColS - 1, msgMaXaTrong);
                                            lv = 2;
                                        }
                                    }
                                    // Q pairs with the AE code the same way that S pairs with AG.
                                    if (string.IsNullOrEmpty(xa))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColQ - 1, msgTinhTrong);
                                        lv = 2;
                                    }
                                    else
                                    {
                                        if (string.IsNullOrEmpty(ttinh) && !xa.Equals(KHAC))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColQ - 1, msgMaTinhTrong);
                                            lv = 2;
                                        }
                                    }

                                    // The province, district and ward codes must form a valid pair
                                    // at two levels. A failure marks both name columns.
                                    if (!GeneralFunctions.ValidateDiaBan2Cap(ttinh, huyen, chiTietDiaChi))
                                    {
                                        // ValidateDiaBan2Cap receives AE, AF and AG in that order.
                                        // It runs after the checks above whatever they found, so
                                        // its message can sit next to an emptiness message.
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColQ - 1, msgDiaBanKhongHopLe);
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColS - 1, msgDiaBanKhongHopLe);
                                        lv = 2;
                                    }
                                }

                                // The second address block repeats the first on other columns. X,
                                // W and U are read from positions 18, 17 and 15, and their codes
                                // AJ, AI and AH from positions 30, 29 and 28. Unlike the first
                                // block, its "Khác" tests trim the name first.
                                string maChanhNguoi = values[18];
                                string chiTietDiaChiNguoi = values[30];
                                string tenChanhNguoi = values[17];
                                string huyenNguoi = values[29];
                                string ttinhNguoi = values[28];
                                string xaNguoi = values[15];
                                if (giamTruGC || !string.IsNullOrEmpty(maChanhNguoi + tenChanhNguoi + xaNguoi))
                                {
                                    if (string.IsNullOrEmpty(maChanhNguoi))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColX - 1, msgDiaChiThuongTruTrong);
                                        lv = 2;
                                    }
                                    if (string.IsNullOrEmpty(tenChanhNguoi))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColW - 1, msgXaThuongTruTrong);
                                        lv = 2;
                                    }
                                    else
                                    {
                                        // Trim lets "Khác " pass here without a code, though the
                                        // same text would need one in the first block.
                                        if (tenChanhNguoi.Trim() != KHAC && string.IsNullOrEmpty(chiTietDiaChiNguoi))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColW - 1, msgMaXaTrong);
                                            lv = 2;
                                        }
                                    }

                                    if (string.IsNullOrEmpty(xaNguoi))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColU - 1, msgTinhThuongTruTrong);
                                        lv = 2;
                                    }
                                    else
                                    {
                                        if (xaNguoi.Trim() != KHAC && string.IsNullOrEmpty(ttinhNguoi))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColU - 1, msgMaTinhTrong);
                                            lv = 2;
                                        }
                                    }

                                    // The area check receives AH, AI and AJ and marks both U and W
                                    // when it fails.
                                    if (!GeneralFunctions.ValidateDiaBan2Cap(ttinhNguoi, huyenNguoi, chiTietDiaChiNguoi))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColU - 1, msgDiaBanKhongHopLe);
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColW - 1, msgDiaBanKhongHopLe);
                                        lv = 2;
                                    }

                                }

                                // Y and Z are required only when K4 is set; with K4 clear they may
                                // stay empty.
                                string diaBan = values[19];
                                if (giamTruGC)
                                {
                                    if (string.IsNullOrEmpty(diaBan))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColY - 1, msgCotYTrong);
                                        lv = 2;
                                    }
                                }

                                string diaban2 = values[20];
                                if (giamTruGC)
                                {
                                    if (string.IsNullOrEmpty(diaban2))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColZ - 1, msgCotZTrong);
                                        lv = 2;
                                    }
                                }

                                // AA is required on every non-blank row, whatever the checkboxes
                                // say. A filled AA is checked for format first and then against
                                // the taxpayer's code after dashes are removed. Unlike D, it is
                                // not compared with other rows.
                                string maSoThueCaNhan = values[21];
                                if (string.IsNullOrEmpty(maSoThueCaNhan))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColAA - 1, msgMstCaNhanTrong);
                                    lv = 2;
                                }
                                else
                                {
                                    if (!ValidateBase.CheckMaSoThueCCCD(maSoThueCaNhan))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColAA - 1, msgMstCaNhanSai);
                                        lv = 2;
                                    }
                                    else if (maSoThueCaNhan.Replace("-", "").Equals(TTinChung.mst))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColAA - 1, msgTrungMstNnt); //Mã số thuế trùng với đối tượng nộp thuế
                                        lv = 2;
                                    }


                                }

                                // dt only receives the results of the two format checks. The
                                // ordering check below parses both months again into dt1 and dt2.
                                DateTime dt;
                                string mqh = values[32];
                                
                                // An empty AL is an error only when K4 is set. With K4 clear, both
                                // month cells may stay empty.
                                if (string.IsNullOrEmpty(mqh))
                                {
                                    if (giamTruGC)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColAL - 1, msgTuThangTrong);
                                        lv = 2;
                                    }
                                }
                                else
                                {
                                    // Month entries are held as MM/yyyy. Prefixing "01/" lets them
                                    // parse as full dates, so "05/2023" becomes 01/05/2023.
                                    if (!HTKKFormater.IsDateTime("01/" + mqh, "dd/MM/yyyy", out dt))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColAL - 1, msgTuThangSai);
                                        lv = 2;
                                    }
                                }

                                string mqh2 = values[33];
                                // AM is optional whatever the checkbox says; only a filled AM must
                                // parse.
                                if (!string.IsNullOrEmpty(mqh2))
                                {
                                    if (!HTKKFormater.IsDateTime("01/" + mqh2, "dd/MM/yyyy", out dt))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColAM - 1, msgDenThangSai);
                                        lv = 2;
                                    }
                                }
                                // The order test needs both months to parse. If either one fails,
                                // only its format message is shown and the order is not compared.
                                if (!string.IsNullOrEmpty(mqh) && !string.IsNullOrEmpty(mqh2))
                                {
                                    if (HTKKFormater.IsDateTime("01/" + mqh, "dd/MM/yyyy", out DateTime dt1) && HTKKFormater.IsDateTime("01/" + mqh2, "dd/MM/yyyy", out DateTime dt2))
                                    {
                                        // Only year and month are compared. A start of 06/2023
                                        // with an end of 05/2023 is an error, while the same month
                                        // is allowed.
                                        if (dt1.Year > dt2.Year || (dt1.Year == dt2.Year && dt1.Month > dt2.Month))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColAL - 1, msgTuThangSauDenThang);
                                            HTKKFile.SetNodeBackGroundPink(sView, rowDataStart + r, idxColAM - 1, msgTuThangSauDenThang);
                                            lv = 2;
                                        }
                                    }
                                }


                            }
                        }
                    }
                }

                // This runs after validation, so a row with "Khác" passes the required-code checks
                // and then has its code cleared on both the sheet and the data.
                removeMaKhac(sView, sInfo);

                // The first tab's colour shows the worst level: pink for errors, yellow for
                // warnings, white otherwise.
                if (lv == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (lv == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // Only the method name and the exception are logged, and the caller sees a normal
                // return.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// For each name cell of control type 100 (province) or 101 (ward), this clears the
        /// matching code cell whenever the chosen name is "Khác". The code cell's column comes from
        /// indexColumnSelectedValue. This is done in both the data row and the sheet.
        /// </summary>
        public void removeMaKhac(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            // Unlike validation, this walks every table of the sheet, the hidden second one
            // included. It changes both the data rows and the sheet text, so later reads of either
            // one see the empty code.
            foreach (HTKKCMCTableInfo tableInfo in sInfo.Tables)
            {
                if (tableInfo == null)
                {
                    continue;
                }

                // Each cell of type "100" in the template is handled in turn. A table without one
                // goes straight to the type "101" pass.
                List<HTKKCMCTableCellInfo> lstCellTenTinh = tableInfo.RowsInfo.Cells.FindAll(x => x.Controltype == "100");
                if (lstCellTenTinh != null && lstCellTenTinh.Count > 0)
                {
                    foreach (HTKKCMCTableCellInfo cellTenTinh in lstCellTenTinh)
                    {
                        // This position in RowsInfo.Cells is used as the index into RowValue, so
                        // the template's cell list must be in the same order as each row's values.
                        // If two type "100" cells shared a column, both loops would use the first.
                        int idxCellTenTinh = tableInfo.RowsInfo.Cells.FindIndex(x => x.Controltype == "100" && x.CellTemplate.ColIndex == cellTenTinh.CellTemplate.ColIndex);
                        // The code cell is found by its sheet column. A value of -1 here would
                        // make the write below throw.
                        int idxCellMaTinh = tableInfo.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == HTKKFile.ColumnLettersToIndex(cellTenTinh.indexColumnSelectedValue));

                        int rowDataStart = tableInfo.Location.DataLocationTemplateRowStart;
                        for (int a = 0; a < tableInfo.RowsValues.Count; a++)
                        {
                            // The name is compared exactly, so "Khác" with extra spaces is left
                            // alone and keeps its code.
                            string tenTinh = tableInfo.RowsValues[a].RowValue[idxCellTenTinh];
                            if (tenTinh == KHAC)
                            {
                                // The template start row is 1-based, so rowDataStart + a - 1 is
                                // the 0-based sheet row.
                                sView.Cells[rowDataStart + a - 1, HTKKFile.ColumnLettersToIndex(cellTenTinh.indexColumnSelectedValue) - 1].Text = "";
                                // Writing the data value keeps RowsValues in step with the sheet,
                                // so code that reads the rows later sees the blank code too.
                                tableInfo.RowsValues[a].RowValue[idxCellMaTinh] = "";
                            }
                        }
                    }
                }

                // The ward pass repeats the province pass for cells of type "101". It clears the
                // data value before the sheet text, the reverse of the province pass, which makes
                // no difference because neither step reads the other.
                List<HTKKCMCTableCellInfo> lstCellTenXa = tableInfo.RowsInfo.Cells.FindAll(x => x.Controltype == "101");

                if (lstCellTenXa != null && lstCellTenXa.Count > 0)
                {
                    foreach (HTKKCMCTableCellInfo cellTenXa in lstCellTenXa)
                    {
                        int idxCellTenXa = tableInfo.RowsInfo.Cells.FindIndex(x => x.Controltype == "101" && x.CellTemplate.ColIndex == cellTenXa.CellTemplate.ColIndex);
                        int idxCellMaXa = tableInfo.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == HTKKFile.ColumnLettersToIndex(cellTenXa.indexColumnSelectedValue));

                        int rowDataStart = tableInfo.Location.DataLocationTemplateRowStart;
                        for (int a = 0; a < tableInfo.RowsValues.Count; a++)
                        {
                            string tenXa = tableInfo.RowsValues[a].RowValue[idxCellTenXa];
                            if (tenXa == KHAC)
                            {
                                tableInfo.RowsValues[a].RowValue[idxCellMaXa] = "";
                                sView.Cells[rowDataStart + a - 1, HTKKFile.ColumnLettersToIndex(cellTenXa.indexColumnSelectedValue) - 1].Text = "";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bắt sự kiện click vào button và biểu tượng
        /// </summary>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Exceptions are logged and then thrown again to the caller, unlike validation and the
            // cell-change handlers, which swallow them.
            try
            {
                // The cell at row 3, column 2 is the button that opens the summary template.
                // Nothing else runs after it.
                if (idxRow == 3 && idxCol == 2)
                {
                    // A click on this cell opens the Excel template through ShowBangKe whichever
                    // sheet is active, because this test comes before the active-sheet check.
                    ShowBangKe("Bang_Ke_20TH_DangKyCapMa.xls");
                    return;
                }

                // Checkbox and lock handling runs only while the first sheet is active. A click on
                // any other sheet does nothing after the template check.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];
                    // Convert.ToBoolean returns false for a null cell value, so an unset checkbox
                    // counts as clear.
                    bool giamTruGC = Convert.ToBoolean(sView.Cells[CellId_K4[1], CellId_K4[0]].Value);
                    bool khongGTGC = Convert.ToBoolean(sView.Cells[CellId_O4[1], CellId_O4[0]].Value);

                    HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                    // The checkbox branches sit inside the row loop. The opposite checkbox is
                    // therefore written once per row of every table, each time with the same
                    // value, and the C and D cells of every table's rows are changed. If no table
                    // has any rows, the other checkbox is left untouched.
                    for (int i = 0; i < sInfo.Tables.Count; i++)
                    {
                        HTKKCMCTableInfo tableInfo = sInfo.Tables[i];
                        HTKKCMCDataLocation dataLocation = tableInfo.Location;
                        int rowDataStart = dataLocation.DataLocationTemplateRowStart;
                        List<HTKKCMCRowValue> tableData = tableInfo.RowsValues;

                        for (int r = 0; r < tableData.Count; r++)
                        {
                            // K4 and O4 act as a pair. Clicking one sets the other to the opposite
                            // value. Because the value was read before the click took effect, the
                            // tested value is the old state. The C and D cells of every row are
                            // then cleared and locked or unlocked.
                            if (idxRow == CellId_K4[1] && idxCol == CellId_K4[0])
                            {
                                // click vào button CheckBox giảm trừ bản thân
                                if (!giamTruGC)
                                {
                                    // Here O4 is set, and D is cleared and unlocked; C is left as
                                    // it was.
                                    sView.Cells[CellId_O4[1], CellId_O4[0]].Value = true;
                                    sView.Cells[rowDataStart + r - 1, idxColD - 1].Text = ""; //xóa giấy tờ người phụ thuộc
                                    sView.Cells[rowDataStart + r - 1, idxColD - 1].Locked = false;
                                }
                                else
                                {
                                    // Here O4 is cleared, C is cleared and unlocked, and D is
                                    // cleared and locked.
                                    sView.Cells[CellId_O4[1], CellId_O4[0]].Value = false;
                                    sView.Cells[rowDataStart + r - 1, idxColC - 1].Text = ""; //xóa mã số thuế người phụ thuộc
                                    sView.Cells[rowDataStart + r - 1, idxColC - 1].Locked = false;
                                    sView.Cells[rowDataStart + r - 1, idxColD - 1].Text = ""; //xóa giấy tờ người phụ thuộc hoặc mã số thuế
                                    sView.Cells[rowDataStart + r - 1, idxColD - 1].Locked = true;

                                }
                            }

                            else if (idxRow == CellId_O4[1] && idxCol == CellId_O4[0])
                            {
                                // click vào button CheckBox không giảm trừ người phụ thuộc
                                if (!khongGTGC)
                                {
                                    // Here K4 is set, and D is cleared and locked; C is left as it
                                    // was.
                                    sView.Cells[CellId_K4[1], CellId_K4[0]].Value = true;
                                    sView.Cells[rowDataStart + r - 1, idxColD - 1].Text = ""; //xóa giấy tờ người phụ thuộc hoặc mã số thuế
                                    sView.Cells[rowDataStart + r - 1, idxColD - 1].Locked = true;
                                }
                                else
                                {
                                    // Here K4 is cleared, C is cleared and locked, and D is
                                    // cleared and unlocked.
                                    sView.Cells[CellId_K4[1], CellId_K4[0]].Value = false;
                                    sView.Cells[rowDataStart + r - 1, idxColC - 1].Locked = true;
                                    sView.Cells[rowDataStart + r - 1, idxColC - 1].Text = ""; //xóa mã số thuế người phụ thuộc
                                    sView.Cells[rowDataStart + r - 1, idxColD - 1].Locked = false;
                                    sView.Cells[rowDataStart + r - 1, idxColD - 1].Text = ""; //xóa giấy tờ người phụ thuộc hoặc mã số thuế

                                }
                            }

                        }
                        if (i == 0)
                        {
                            // Only clicks on column H inside the dependant rows of the first table
                            // are passed on.
                            if ((idxRow >= rowDataStart - 1) && (idxRow <= rowDataStart + tableData.Count - 1) && idxCol == idxColH)
                            {
                                // For example, a start row of 10 with 3 rows accepts idxRow from 9
                                // to 12 for a click in column H, and the bounds passed on are 9
                                // and 12.
                                reloadGiayToTuyThan(winFpSpread, idxCol, idxRow, rowDataStart - 1, rowDataStart + tableData.Count - 1);
                            }
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// Mở bảng kê tương ứng
        /// </summary>
        /// <param name="sFileName"></param>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // The template is copied into the temp folder with overwrite on, so opening it
                // again replaces the earlier copy. Process.Start then opens the copy with the
                // program associated with .xls files.
                string sPath = Path.GetTempPath() + sFileName;

                // The source path is the templates folder, then \excel\, then the file name.
                // Path.GetTempPath ends with a separator, so plain concatenation gives the target
                // path.
                System.IO.File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, sPath, true);
                System.Diagnostics.Process.Start(sPath);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Any failure, such as a missing template or no associated program, is logged and
                // reported through message 0433 instead of being rethrown.
                frmMessage frm = new frmMessage("0433", "3", "", "Thông báo");
                // ShowDialog blocks until the message is closed, and then the method returns
                // normally.
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Nạp dữ liệu trước khi hiển thị lên form
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
        }

        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Errors are logged and thrown again. A sheet with fewer than two tables throws at
            // Tables[1] below, after the lock steps for the first table have already been applied.
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sView = winFpSpread.Sheets[0];
                // Convert.ToBoolean returns false for a null value, so an unset K4 takes the clear
                // path.
                bool giamTruGC = Convert.ToBoolean(sView.Cells[CellId_K4[1], CellId_K4[0]].Value);
                // The two checkboxes are forced to be opposites. Column D is locked when K4 is
                // set, and column C is locked when it is not.
                bool khongGTGC = !giamTruGC;

                for (int i = 0; i < sInfo.Tables.Count; i++)
                {
                    if (i == 1)
                    {
                        break;
                    }
                    HTKKCMCTableInfo tableInfo = sInfo.Tables[i];
                    HTKKCMCDataLocation dataLocation = tableInfo.Location;
                    int rowDataStart = dataLocation.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> tableData = tableInfo.RowsValues;

                    // The checkbox writes repeat for each row with the same result, and when there
                    // are no rows they do not happen at all. This loop only ever sets Locked to
                    // true, so nothing here unlocks C or D.
                    for (int r = 0; r < tableData.Count; r++)
                    {
                        // With K4 clear, O4 becomes true and khongGTGC is true, so K4 is written
                        // back as false and C is locked. With K4 set, O4 becomes false, D is
                        // locked and K4 is written back as true.
                        if (!giamTruGC)
                        {
                            sView.Cells[CellId_O4[1], CellId_O4[0]].Value = true;
                        }
                        else
                        {
                            sView.Cells[CellId_O4[1], CellId_O4[0]].Value = false;
                            sView.Cells[rowDataStart + r - 1, idxColD - 1].Locked = true;
                        }
                        if (!khongGTGC)
                        {
                            sView.Cells[CellId_K4[1], CellId_K4[0]].Value = true;
                        }
                        else
                        {
                            sView.Cells[CellId_K4[1], CellId_K4[0]].Value = false;
                            sView.Cells[rowDataStart + r - 1, idxColC - 1].Locked = true;
                        }
                    }
                }
                // Khóa/mở các ô theo quốc tịch và thường trú
                for (int t = sInfo.Tables[0].Location.DataLocationTemplateRowStart; t < (sInfo.Tables[0].Location.DataLocationTemplateRowStart + sInfo.Tables[0].RowsValues.Count); t++)
                {
                    // t runs over 1-based template rows, so t - 1 is the sheet row and t minus the
                    // start row is the data index. With a start of 10 and two rows, t is 10 and
                    // then 11, writing sheet rows 9 and 10 from data entries 0 and 1. O is
                    // unlocked first and may be locked again below.
                    sView.Cells[(t - 1), idxColO - 1].Locked = false;

                    // The country code comes from the data row, not from the sheet text, and only
                    // the exact code "VN" unlocks I.
                    string quocTich = sInfo.Tables[0].RowsValues[t - sInfo.Tables[0].Location.DataLocationTemplateRowStart].RowValue[idxTableColAB_I];

                    if (VIETNAM.Equals(quocTich))
                    {
                        sView.Cells[(t - 1), idxColI - 1].Locked = false;
                    }
                    else
                    {
                        sView.Cells[(t - 1), idxColI - 1].Locked = true;
                    }
                    bool thuongTru = ConvertHelpers.ToBoolOrDefault(sInfo.Tables[0].RowsValues[t - sInfo.Tables[0].Location.DataLocationTemplateRowStart].RowValue[idxTableColI_I], false);
                    if (VIETNAM.Equals(quocTich) && (!thuongTru))
                    {
                        sView.Cells[(t - 1), HTKKFile.ColumnLettersToIndex("K") - 1].Locked = false;
                        sView.Cells[(t - 1), HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                        sView.Cells[(t - 1), HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        sView.Cells[(t - 1), HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    }
                    else
                    {
                        sView.Cells[(t - 1), HTKKFile.ColumnLettersToIndex("K") - 1].Locked = true;
                        sView.Cells[(t - 1), HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        sView.Cells[(t - 1), HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        sView.Cells[(t - 1), HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    }
                }
                // Rows of the second table are always hidden on this form.
                HTKKCMCTableInfo tableInfo02 = sInfo.Tables[1];
                // The start row is made 0-based here, so rowDataStart02 + t is the sheet row to
                // hide.
                int rowDataStart02 = tableInfo02.Location.DataLocationTemplateRowStart - 1;
                for (int t = 0; t < tableInfo02.RowsValues.Count; t++)
                {
                    sView.Rows[rowDataStart02 + t].Visible = false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Exceptions are logged and swallowed. A failing step skips the rest of this change
            // without telling the caller.
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                // iRow and iCol are 1-based, as every cell access below subtracts one, and the
                // long values are cast to int.
                int idxRow = 1;
                idxRow = (int)iRow;

                // Reload giấy tờ tùy thân
                HTKKCMCTableInfo tableInfo = sInfo.Tables[0];
                HTKKCMCDataLocation dataLocation = tableInfo.Location;
                int rowDataStart = dataLocation.DataLocationTemplateRowStart;
                // This call runs for every change, before the row range check. Its bounds are the
                // first table's start row and the start row plus the row count.
                reloadGiayToTuyThan(winFpSpread, iCol, iRow, rowDataStart, rowDataStart + tableInfo.RowsValues.Count);

                // Reload thông tin địa chỉ
                if (iRow >= rowDataStart && iRow <= rowDataStart + tableInfo.RowsValues.Count)
                {
                    // isChangeByForm is set by CellEditchange_0 and reset by reloadDiaChi.
                    // This makes the address reset follow a user edit of H and not a programmatic
                    // change.
                    if (isChangeByForm && iCol == idxColH)
                    {
                        reloadDiaChi(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
                    }

                    // Nếu chọn quốc tịch VIỆT NAM thì cho nhập ô I, còn không thì khóa ô
                    if (iCol == idxColH)
                    {
                        string quocTich = sView.Cells[idxRow - 1, idxColAB - 1].Text;

                        if (VIETNAM.Equals(quocTich))
                        {
                            sView.Cells[(idxRow - 1), idxColI - 1].Locked = false;
                            sView.Cells[(idxRow - 1), idxColI - 1].Value = 0;
                        }
                        else
                        {
                            sView.Cells[(idxRow - 1), idxColI - 1].Locked = true;
                            sView.Cells[(idxRow - 1), idxColI - 1].Value = 0;
                        }
                    }
                    // These locals only rename column fields. R, S and T trigger the copies below,
                    // AE, AF and AG supply codes, and V, W, X, AI and AJ receive the copies.
                    int kyThongHuyen = idxColR;
                    int kyThongTinh = idxColS;
                    int kyThongThanhPho = idxColT;
                    int kyThongXaTEXT = idxColAE;
                    int kyThongHuyenTEXT = idxColAF;
                    int kyThongTinhTEXT = idxColAG;
                    int nguoiKhauTru1 = idxColV;
                    int nguoiKhauTru2 = idxColW;
                    int nguoiKhauTru3 = idxColX;
                    int nguoiNGTruHuyen = idxColAI;
                    int nguoiNGTruTinh = idxColAJ;
                    string maXaKyThong = "";
                    string maHuyenKyThong = "";
                    string maTinhKyThong = "";
                    string maHoKhauThuongTru = "";
                    string maHuyenKhauThuongTru = "";
                    string maTinhKhauThuongTru = "";
                    // K4 is read once per change with Convert.ToBoolean, so a null value counts as
                    // clear and none of the copies below take place.
                    bool giamTruGc = Convert.ToBoolean(sView.Cells[CellId_K4[1], CellId_K4[0]].Value);

                    // Khi giảm trừ gia cảnh, sao chép thông tin sang các cột V, W, X, AI, AJ
                    if (iCol == kyThongHuyen)
                    {
                        // On an R change, R, AF, S and AG are read. With K4 set, AE selects the
                        // district list for V, and then R goes to V, AF to AI, S to W and AG to
                        // AJ.
                        maTinhKyThong = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        maHoKhauThuongTru = sView.Cells[(int)iRow - 1, kyThongHuyenTEXT - 1].Text;
                        maHuyenKhauThuongTru = sView.Cells[(int)iRow - 1, kyThongTinh - 1].Text;
                        maTinhKhauThuongTru = sView.Cells[(int)iRow - 1, kyThongTinhTEXT - 1].Text;

                        if (giamTruGc)
                        {
                            maHuyenKyThong = sView.Cells[(int)iRow - 1, kyThongXaTEXT - 1].Text;
                            // The dictionary indexer throws if the key is missing. That exception
                            // is logged by the catch below, and the remaining steps for this
                            // change are skipped.
                            WinInsertCombox(sView, (int)iRow, (nguoiKhauTru1), HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP[maHuyenKyThong]);
                            // The list is set before V's text because WinInsertCombox blanks the
                            // cell it fills. Writing V first would lose the copied value.
                            sView.Cells[(int)iRow - 1, nguoiKhauTru1 - 1].Text = maTinhKyThong;
                            sView.Cells[(int)iRow - 1, nguoiNGTruHuyen - 1].Text = maHoKhauThuongTru;
                            sView.Cells[(int)iRow - 1, nguoiKhauTru2 - 1].Text = maHuyenKhauThuongTru;
                            sView.Cells[(int)iRow - 1, nguoiNGTruTinh - 1].Text = maTinhKhauThuongTru;
                        }
                    }
                    if (iCol == kyThongTinh)
                    {
                        maHoKhauThuongTru = sView.Cells[(int)iRow - 1, kyThongHuyenTEXT - 1].Text;
                        // On an S change, the W list is refilled from AF even with K4 clear, which
                        // also blanks W. Only with K4 set are S copied to W and AG copied to AJ.
                        // An AF text that is not a key throws, and the catch skips the rest.
                        WinInsertCombox(sView, (int)iRow, (nguoiKhauTru2), HTKKWinDictionaryDiaDanh.dicPhuongXaByQuanHuyen[maHoKhauThuongTru]);
                        maHuyenKhauThuongTru = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        maTinhKhauThuongTru = sView.Cells[(int)iRow - 1, kyThongTinhTEXT - 1].Text;

                        if (giamTruGc)
                        {
                            sView.Cells[(int)iRow - 1, nguoiKhauTru2 - 1].Text = maHuyenKhauThuongTru;
                            sView.Cells[(int)iRow - 1, nguoiNGTruTinh - 1].Text = maTinhKhauThuongTru;
                        }
                    }
                    if (iCol == kyThongThanhPho)
                    {
                        // On a T change, T is copied to X only when K4 is set.
                        maXaKyThong = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        if (giamTruGc)
                        {
                            sView.Cells[(int)iRow - 1, nguoiKhauTru3 - 1].Text = maXaKyThong;
                        }
                    }

                    if (iCol == TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("H") || iCol == TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("I"))
                    {
                        string quocTich = sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AB") - 1].Text;
                        bool thuongTru = ConvertHelpers.ToBoolOrDefault(sView.Cells[(int)iRow - 1, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("I") - 1].Value, false);

                        if (VIETNAM.Equals(quocTich) && (!thuongTru))
                        {
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("K") - 1].Locked = false;
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("K") - 1].Value = "";
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Value = "";
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = "";
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("O") - 1].Value = "";
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AD") - 1].Locked = true;
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AD") - 1].Value = "";
                        }
                        else
                        {
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("K") - 1].Locked = true;
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("K") - 1].Value = "";
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Value = "";
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Value = "";
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("O") - 1].Value = "";
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AD") - 1].Locked = false;
                            sView.Cells[(idxRow - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AD") - 1].Value = "";
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }


        }

        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The flag is raised before anything else, even when the row is outside the range
                // tested below. The next H change in the first table will therefore run
                // reloadDiaChi.
                isChangeByForm = true;


                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                HTKKCMCTableInfo tableInfo = sInfo.Tables[1];
                HTKKCMCDataLocation dataLocation = tableInfo.Location;
                int rowDataStart = dataLocation.DataLocationTemplateRowStart;

                // This checks against the second table, which is hidden. An edit in column N there
                // refills the province, district and ward lists.
                if (iRow >= rowDataStart && iRow <= rowDataStart + tableInfo.RowsValues.Count)
                {
                    if (iCol == idxColN)
                    {
                        // Full lists are loaded before the country is looked up, and
                        // WinInsertCombox blanks Q, R and S. The value writes below are therefore
                        // what those cells end up showing.
                        WinInsertCombox(sView, (int)iRow, (idxColQ), HTKKWinDictionaryDiaDanh.TinhTP);
                        WinInsertCombox(sView, (int)iRow, (idxColR), HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP["ALL"]);
                        WinInsertCombox(sView, (int)iRow, (idxColS), HTKKWinDictionaryDiaDanh.dicPhuongXaByQuanHuyen["ALL"]);
                        // The lookup walks QuocGia in its enumeration order and takes the first
                        // key whose value equals the N text exactly.
                        string maQuocGia = "";
                        string giaTriQuocGia = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        // The country name is looked up by value to find its code. If nothing
                        // matches, the code stays empty and the row is treated as foreign.
                        foreach (KeyValuePair<string, string> item in HTKKWinDictionaryDiaDanh.QuocGia)
                        {
                            if (item.Value.Equals(giaTriQuocGia))
                            {
                                maQuocGia = item.Key;
                                break;
                            }
                        }
                        // Both branches clear AC, AD and AE. They differ only in the lock and in
                        // the text put into Q, R and S.
                        if (maQuocGia != VIETNAM)
                        {
                            // For foreign rows the address cells are locked and set to "Khác", and
                            // their codes are cleared. For VN rows they are unlocked and emptied.
                            sView.Cells[(int)iRow - 1, (idxColQ - 1)].Locked = true;
                            sView.Cells[(int)iRow - 1, (idxColR - 1)].Locked = true;
                            sView.Cells[(int)iRow - 1, (idxColS - 1)].Locked = true;
                            sView.Cells[(int)iRow - 1, (idxColQ - 1)].Value = KHAC;
                            sView.Cells[(int)iRow - 1, (idxColR - 1)].Value = KHAC;
                            sView.Cells[(int)iRow - 1, (idxColS - 1)].Value = KHAC;
                            sView.Cells[(int)iRow - 1, (idxColAC - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColAD - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColAE - 1)].Value = "";
                        }
                        else
                        {
                            sView.Cells[(int)iRow - 1, (idxColQ - 1)].Locked = false;
                            sView.Cells[(int)iRow - 1, (idxColR - 1)].Locked = false;
                            sView.Cells[(int)iRow - 1, (idxColS - 1)].Locked = false;
                            sView.Cells[(int)iRow - 1, (idxColQ - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColR - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColS - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColAC - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColAD - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColAE - 1)].Value = "";
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void reloadDiaChi(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Only a change in column H inside the first table's rows can clear anything here.
                // Any other call just lowers isChangeByForm.
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];

                HTKKCMCTableInfo tableInfo = sInfo.Tables[0];
                HTKKCMCDataLocation dataLocation = tableInfo.Location;
                int rowDataStart = dataLocation.DataLocationTemplateRowStart;
                if (iRow >= rowDataStart && iRow <= rowDataStart + tableInfo.RowsValues.Count)
                {
                    if (iCol == idxColH)
                    {
                        string quocTich = sView.Cells[(int)iRow - 1, (idxColAB - 1)].Text;
                        // Only a non-empty, non-VN country clears every address and code column.
                        // An empty country leaves them unchanged.
                        if (!HTKKFormater.isNullString(quocTich) && quocTich != VIETNAM)
                        {
                            // Q through X and AE through AJ are cleared together, while AB, AC and
                            // AD are left as they are.
                            sView.Cells[(int)iRow - 1, (idxColQ - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColR - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColS - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColT - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColU - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColV - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColW - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColX - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColAE - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColAF - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColAG - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColAH - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColAI - 1)].Value = "";
                            sView.Cells[(int)iRow - 1, (idxColAJ - 1)].Value = "";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

            // This is reset outside the try, so the flag clears even when the reload fails.
            isChangeByForm = false;
        }



        private void reloadGiayToTuyThan(FpSpread winFpSpread, long iCol, long iRow, int tuRow, int denRow)
        {
        }

        /// <summary>
        /// Sự kiện kết thúc nạp dữ liệu và chuyển định dạng toàn bộ dữ liệu vào form
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Exceptions are logged and swallowed, so rows after a failing one keep their imported
            // state.
            try
            {
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sInfo.Tables[0];
                SheetView sView = winFpSpread.Sheets[0];
                // When O4 is checked, column C is cleared; otherwise column D is cleared. This
                // matches the lock rule in AutoBindData_0.
                bool giamTruGC = Convert.ToBoolean(sView.Cells[CellId_O4[1], CellId_O4[0]].Value);

                for (int r = 0; r < tableInfo.RowsValues.Count; r++)
                {
                    // The change handler is replayed for columns O and K on every imported row, so
                    // the lock rules also apply to imported data.
                    CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, tableInfo.Location.DataLocationTemplateRowStart + r, idxColO);
                    CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, tableInfo.Location.DataLocationTemplateRowStart + r, idxColK);
                    // Only the sheet text is blanked here; the row's data value is not touched.
                    if (giamTruGC)
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + r - 1, idxColC - 1].Text = "";
                    }
                    else
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + r - 1, idxColD - 1].Text = "";
                    }

                    string[] values = tableInfo.RowsValues[r].RowValue.ToArray();
                    // Positions 11, 12 and 13 are Q, R and S, and positions 15, 16 and 17 are U, V
                    // and W. The pairs below are Q with AE, R with AF, S with AG, U with AH, V
                    // with AI and W with AJ. Trim on a null value throws, which ends the loop
                    // through the catch.
                    string chiTietDiaChi = values[13];
                    string maXa = values[12];
                    string tenXa = values[11];
                    string chiTietDiaChiNguoi = values[17];
                    string maXaNguoi = values[16];
                    string tenXaNguoi = values[15];

                    // Any display text column whose matching imported value is "Khác" is blanked.
                    if (tenXa.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + r - 1, idxColAE - 1].Text = "";
                    }
                    if (maXa.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + r - 1, idxColAF - 1].Text = "";
                    }
                    if (chiTietDiaChi.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + r - 1, idxColAG - 1].Text = "";
                    }
                    if (tenXaNguoi.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + r - 1, idxColAH - 1].Text = "";
                    }
                    if (maXaNguoi.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + r - 1, idxColAI - 1].Text = "";
                    }
                    if (chiTietDiaChiNguoi.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + r - 1, idxColAJ - 1].Text = "";
                    }
                    string quocTich = tableInfo.RowsValues[r].RowValue[idxTableColAB_I];
                    if (VIETNAM.Equals(quocTich))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + r - 1, idxColI - 1].Locked = false;
                    }
                    else
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + r - 1, idxColI - 1].Locked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Exceptions are logged and thrown again to the caller.
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo02 = sInfo.Tables[1];

                // The start row is made 0-based once here, so the loops add the index without
                // subtracting again.
                int rowDataStart02 = tableInfo02.Location.DataLocationTemplateRowStart - 1;
                for (int i = 0; i < tableInfo02.RowsValues.Count; i++)
                {
                    sView.Rows[rowDataStart02 + i].Visible = false;
                }

                HTKKCMCTableInfo tableInfo = sInfo.Tables[0];

                int rowDataStart = tableInfo.Location.DataLocationTemplateRowStart - 1;
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // After an XML import, a row that has a citizen ID in K has its document
                    // number in M cleared, because only one of the two may apply.
                    string maXa = sView.Cells[(rowDataStart + i), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("K") - 1].Text;
                    // Only the sheet text of M changes, and only a non-empty K causes it; rows
                    // with an empty K keep their M.
                    if (!string.IsNullOrEmpty(maXa))
                    {
                        sView.Cells[(rowDataStart + i), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <param name="sView"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        /// <param name="Values"></param>
        private static void WinInsertCombox(SheetView sView, int iRow, int iCol, string[] Values)
        {
            try
            {
                // The row and column are 1-based, and values below 1 are ignored. Setting a new
                // cell type also clears the text, so a value from the old list does not remain.
                if (iCol >= 1 && iRow >= 1)
                {
                    // A new cell type is built for each call, so the list given applies only to
                    // this cell.
                    ComboBoxCellType cbt = new ComboBoxCellType();
                    cbt.Items = Values;
                    sView.Cells[iRow - 1, iCol - 1].CellType = cbt;
                    sView.Cells[iRow - 1, iCol - 1].Text = "";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <param name="PeriodInfo"></param>
        /// <param name="xmlNode"></param>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            // The XML is changed in place: within each DSachNPTDaCoMST element under
            // CTieuTKhaiChinh, an empty CT6/ct6_soGiayTo is filled from soDinhDanh.
            try
            {
                // Tờ khai TNCN 20
                string xPath = "//CTieuTKhaiChinh/DSachNPTDaCoMST";
                // Both child paths are relative to each list element. SelectSingleNode returns the
                // first match, so only the first CT6 child of an element is examined.
                string xMST = "CT6/ct6_soGiayTo";
                string xMSTNoiBo = "soDinhDanh";
                XmlNodeList nodeList = null;
                // The path starts with //, so it is evaluated from the root of the document that
                // xmlNode belongs to, not only within xmlNode's own subtree.
                nodeList = xmlNode.SelectNodes(xPath);
                if (nodeList != null && nodeList.Count > 0)
                {
                    foreach (XmlNode node in nodeList)
                    {
                        // Elements lacking either child are left unchanged, as are those whose
                        // ct6_soGiayTo already has text or whose soDinhDanh is empty. For example,
                        // an empty ct6_soGiayTo with soDinhDanh "012345678901" becomes
                        // "012345678901".
                        if (node.SelectSingleNode(xMST) != null && node.SelectSingleNode(xMSTNoiBo) != null)
                        {
                            string mstNoiBo = node.SelectSingleNode(xMSTNoiBo).InnerText;
                            string mst = node.SelectSingleNode(xMST).InnerText;
                            if (string.IsNullOrEmpty(mst) && !string.IsNullOrEmpty(mstNoiBo))
                            {
                                node.SelectSingleNode(xMST).InnerText = mstNoiBo;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

    }
}
