/*
 * Checks and reacts to user input on a two-table registration sheet held in a FarPoint
 * spreadsheet. isValidDuLieuTK walks every data row of sheet 0 and first clears earlier marks. It
 * then skips rows still at their default values and applies rules whose strictness depends on the
 * K4 checkbox, marking failing cells pink with texts read from the last sheet and colouring the
 * tab by the result. ButtonClick_0 opens a sample workbook and keeps the K4 and O4 checkboxes
 * opposite while clearing and locking columns C and D, and CellEditchange_0 rebuilds table 1's
 * address lists when the value in column N changes. CellEditchange_0 sets the shared
 * isChangeByForm flag, CellChange_0 calls reloadDiaChi for column H of table 0 only while that
 * flag is set, and reloadDiaChi clears it again. FinishImportExcel replays the change handlers and
 * clearing rules on each imported row, so imported data ends in the same state as typed data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class Tncn20RegistrationSheet
    {
        /// <summary>
        /// Country code compared with the code looked up from the QuocGia dictionary in
        /// CellEditchange_0 and with the text of column AB in reloadDiaChi. In CellEditchange_0 an
        /// empty code also counts as not VIETNAM, while reloadDiaChi leaves a row with an empty
        /// code untouched.
        /// </summary>
        private const string VIETNAM = "VN";
        /// <summary>
        /// Document type codes matched exactly against the value at position 23 (column AC) of a
        /// table 0 row. They pick the length rule for the number in column M, and CCCD also relaxes
        /// the K4 rules for columns N and O.
        /// </summary>
        private const string CMND = "1010";
        private const string CCCD = "2080";
        private const string ho_chieu = "1020";
        private const string TEN_VN = "Việt Nam";
        /// <summary>
        /// Place text that stands for an entry outside the lists. The validator drops the
        /// district-code requirement when the matching field equals it, and CellEditchange_0 writes
        /// it into Q, R and S for a foreign country. FinishImportExcel empties the hidden code
        /// column next to any imported field holding it. The validator's comparisons are exact and
        /// case-sensitive, while FinishImportExcel trims first.
        /// </summary>
        private const string KHAC = "Khác";
        #region khai bao thuoc tinh

        /// <summary>
        /// State shared between handlers. It is true from a CellEditchange_0 call until the next
        /// reloadDiaChi call ends. While it is true, CellChange_0 resets the address of a table 0
        /// row when column H changes. While it is false, that reset is skipped and only the
        /// delegated PitRegistrationSheet handler runs.
        /// </summary>
        bool isChangeByForm = false;
        /// <summary>
        /// Text cell ids. Each is turned into a numeric pair on demand by the matching property
        /// below, so changing a text here moves every read and write that goes through that
        /// property.
        /// </summary>
        private string CellID_K4 = "K_4";
        private string CellID_O4 = "O_4";
        private string CellID_G8 = "G_8";
        private string CellID_G10 = "G_10";
        /// <summary>
        /// Re-parses the text id on every read, so each access through it calls ArrayCellId again.
        /// Callers use element 1 as the row and element 0 as the column and pass both to FarPoint's
        /// 0-based Cells indexer with no adjustment. ButtonClick_0 also compares the click
        /// coordinates with the same pair directly.
        /// </summary>
        private int[] CellId_K4
        {
            get
            {
                return GeneralFunctions.ArrayCellId(CellID_K4);
            }
        }
        /// <summary>
        /// The O4 checkbox. ButtonClick_0 keeps it opposite to K4, and FinishImportExcel reads it,
        /// not K4, to decide whether to empty column C or column D on imported rows.
        /// </summary>
        private int[] CellId_O4
        {
            get
            {
                return GeneralFunctions.ArrayCellId(CellID_O4);
            }
        }
        private int[] CellId_G8
        {
            get
            {
                return GeneralFunctions.ArrayCellId(CellID_G8);
            }
        }
        private int[] CellId_G10
        {
            get
            {
                return GeneralFunctions.ArrayCellId(CellID_G10);
            }
        }
        #region Khai dinh danh cot

        /// <summary>
        /// 1-based column numbers. Every FarPoint cell access below subtracts 1 from them, for
        /// example idxColC - 1 for column C. The column arguments of CellEditchange_0, reloadDiaChi
        /// and CellChange_0 are compared with them unchanged. WinInsertCombox takes them unchanged
        /// and subtracts 1 itself.
        /// </summary>
        int idxColC = HTKKFile.ColumnLettersToIndex("C");
        int idxColD = HTKKFile.ColumnLettersToIndex("D");
        int idxColG = HTKKFile.ColumnLettersToIndex("G");
        int idxColH = HTKKFile.ColumnLettersToIndex("H");
        int idxColI = HTKKFile.ColumnLettersToIndex("I");
        int idxColJ = HTKKFile.ColumnLettersToIndex("J");
        int idxColK = HTKKFile.ColumnLettersToIndex("K");
        int idxColM = HTKKFile.ColumnLettersToIndex("M");
        int idxColN = HTKKFile.ColumnLettersToIndex("N");
        int idxColO = HTKKFile.ColumnLettersToIndex("O");
        int idxColQ = HTKKFile.ColumnLettersToIndex("Q");
        int idxColR = HTKKFile.ColumnLettersToIndex("R");
        int idxColS = HTKKFile.ColumnLettersToIndex("S");
        int idxColT = HTKKFile.ColumnLettersToIndex("T");
        int idxColU = HTKKFile.ColumnLettersToIndex("U");
        int idxColV = HTKKFile.ColumnLettersToIndex("V");
        int idxColW = HTKKFile.ColumnLettersToIndex("W");
        int idxColX = HTKKFile.ColumnLettersToIndex("X");
        int idxColY = HTKKFile.ColumnLettersToIndex("Y");
        int idxColZ = HTKKFile.ColumnLettersToIndex("Z");
        int idxColAA = HTKKFile.ColumnLettersToIndex("AA");
        int idxColAB = HTKKFile.ColumnLettersToIndex("AB");
        int idxColAC = HTKKFile.ColumnLettersToIndex("AC");
        int idxColAD = HTKKFile.ColumnLettersToIndex("AD");
        int idxColAE = HTKKFile.ColumnLettersToIndex("AE");
        int idxColAF = HTKKFile.ColumnLettersToIndex("AF");
        int idxColAG = HTKKFile.ColumnLettersToIndex("AG");
        int idxColAH = HTKKFile.ColumnLettersToIndex("AH");
        int idxColAI = HTKKFile.ColumnLettersToIndex("AI");
        int idxColAJ = HTKKFile.ColumnLettersToIndex("AJ");
        #endregion Khai dinh danh cot
        #region khai dinh danh cot cua bang ke
        /// <summary>
        /// Positions inside a table 0 RowValue, listed by the sheet column each one fills. The list
        /// skips E, F, L and P, so from D onward a position is not the column's number: position 3
        /// is G, 11 is Q, 21 is AA and 31 is AK. The validator indexes table 0 values with these
        /// same numbers written as literals, so the two must stay in step if the row layout
        /// changes.
        /// </summary>
        int idxTableColB_I = 0;
        int idxTableColC_I = 1;
        int idxTableColD_I = 2;
        int idxTableColG_I = 3;
        int idxTableColH_I = 4;
        int idxTableColI_I = 5;
        int idxTableColJ_I = 6;
        int idxTableColK_I = 7;
        int idxTableColM_I = 8;
        int idxTableColN_I = 9;
        int idxTableColO_I = 10;
        int idxTableColQ_I = 11;
        int idxTableColR_I = 12;
        int idxTableColS_I = 13;
        int idxTableColT_I = 14;
        int idxTableColU_I = 15;
        int idxTableColV_I = 16;
        int idxTableColW_I = 17;
        int idxTableColX_I = 18;
        int idxTableColY_I = 19;
        int idxTableColZ_I = 20;
        int idxTableColAA_I = 21;
        int idxTableColAB_I = 22;
        int idxTableColAC_I = 23;
        int idxTableColAD_I = 24;
        int idxTableColAE_I = 25;
        int idxTableColAF_I = 26;
        int idxTableColAG_I = 27;
        int idxTableColAH_I = 28;
        int idxTableColAI_I = 29;
        int idxTableColAJ_I = 30;
        int idxTableColAK_I = 31;
        #endregion
        #endregion

        /// <summary>
        /// Validate dữ liệu tờ khai
        /// </summary>
        /// <param name="winFpSpread">Sheet trên giao diện</param>
        /// <param name="ToKhaiInfo">Bảng kê tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Kỳ tờ khai</param>
        /// <param name="HeaderInfo">Thông tin xml</param>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, System.Collections.Generic.Dictionary<int, int> levelWarning)
        {
            // Everything up to the tab colouring sits in one try block. An exception on any row
            // stops checking the remaining rows and tables, and the catch leaves the tab colour as
            // it was.
            try
            {
                // The level starts at whatever the caller stored under key 0, or 0 if that key is
                // absent. The rules below only ever raise it to 2, and the tab colour at the end
                // follows from it.
                int warningLevel = 0;
                levelWarning.TryGetValue(0, out warningLevel);
                #region khai bao
                // Only sheet 0 and the first SheetInfo are checked. Cell positions come from each
                // table's Location, and the values tested come from the table's RowsValues, not
                // from the grid cells. The only value read from the grid itself is the K4
                // checkbox.
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // Holds the number of sheets, so sheetErrorCount - 1 addresses the last sheet,
                // where the message texts sit.
                int sheetErrorCount = winFpSpread.Sheets.Count;
                // Every message text is read from column E of the last sheet, rows 14 to 66
                // (0-based), so the wording lives in the template, not in code.
                // ColumnLettersToIndex gives a 1-based column, so the "- 1" turns it into
                // FarPoint's 0-based index. Adding or removing a message row in the template
                // shifts every msgN after it.
                string msg1 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[14, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg2 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[15, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg3 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[16, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg4 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[17, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg5 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[18, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg6 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[19, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg7 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[20, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg8 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[21, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg9 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[22, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg10 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[23, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg11 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[24, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg12 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[25, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg13 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[26, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg14 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[27, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg15 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[28, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg16 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[29, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg17 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[30, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg18 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[31, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg19 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[32, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg20 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[33, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg21 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[34, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg22 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[35, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg23 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[36, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg24 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[37, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg25 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[38, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg26 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[39, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg27 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[40, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg28 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[41, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg29 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[42, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg30 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[43, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg31 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[44, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg32 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[45, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg33 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[46, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg34 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[47, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg35 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[48, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg36 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[49, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg37 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[50, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg38 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[51, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg39 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[52, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg40 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[53, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg41 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[54, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg42 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[55, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg43 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[56, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg44 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[57, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg45 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[58, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg46 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[59, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg47 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[60, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg48 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[61, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg49 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[62, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg50 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[63, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg51 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[64, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                string msg52 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[65, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                // The pattern is fixed: msgN is on row N + 13, so msg1 is row 14 and msg53 is row
                // 66. A message row moved in the template changes the text shown for every rule
                // that uses it, with no error raised here.
                string msg53 = winFpSpread.Sheets[sheetErrorCount - 1].Cells[66, (HTKKFile.ColumnLettersToIndex("E")) - 1].Text;
                // The K4 checkbox drives almost every rule below. When it is ticked, many fields
                // become mandatory. When it is not, they are checked only if filled in, or only in
                // a narrower way. A missing or unconvertible value counts as unticked.
                bool chk1 = ConvertHelpers.ToBoolOrDefault(sView.Cells[CellId_K4[1], CellId_K4[0]].Value, false);

                string mst = TTinChung.mst;
                #endregion khai bao
                #region 02_1 Nguoi phu thuoc (02_1A+02_1B)

                // Each table gets the clear-and-skip steps below. The field rules exist only for
                // table 0 (02_1A) and table 1 (02_1B), so any further table would have its marks
                // cleared and nothing checked.
                for (int t = 0; t < sheetInfo.Tables.Count; t++)
                {
                    #region lay gia tri bang
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[t];
                    HTKKCMCDataLocation tableLocation = tableInfo.Location;
                    // DataLocationTemplateRowStart is 1-based, so subtracting 1 gives the 0-based
                    // sheet row of the table's first data row. Row ri of the table is then at
                    // startRow_02_1A + ri.
                    int startRow_02_1A = tableLocation.DataLocationTemplateRowStart - 1;
                    // Row values and the template's per-cell defaults are paired by position.
                    // Value i is compared with rowInfo.Cells[i].DefaultValue, so RowsInfo must
                    // have at least as many cells as each row has values.
                    List<HTKKCMCRowValue> tableValues = tableInfo.RowsValues;
                    HTKKCMCRowInfo rowInfo = tableInfo.RowsInfo;
                    Dictionary<string, string> dicPDT_02_1A = new Dictionary<string, string>();
                    #endregion lay gia tri bang
                    for (int ri = 0; ri < tableValues.Count; ri++)
                    {

                        // Each rule below reads from this array by fixed position. A table 0 row
                        // needs positions up to 30 and a table 1 row up to 17. A shorter row
                        // throws, and the catch then ends the whole check.
                        string[] rValues = tableValues[ri].RowValue.ToArray();
                        // Old marks are cleared before the row is checked again, so a cell fixed
                        // since the last run loses its pink. Columns I, J, K, O and X to AA exist
                        // only in table 0, so they are cleared only there.
                        HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColC - 1, false);
                        HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColD - 1, false);
                        HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColG - 1, false);
                        HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColH - 1, false);
                        HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColM - 1, false);
                        HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColN - 1, false);
                        HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColQ - 1, false);
                        HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColR - 1, false);
                        HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColS - 1, false);
                        HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColT - 1, false);
                        HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColU - 1, false);
                        HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColV - 1, false);
                        HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColW - 1, false);
                        // The common list covers every column table 1's rules can mark, and this
                        // list adds the rest of table 0's, so no mark from an earlier run survives
                        // on a re-checked row. Clearing comes before the blank-row skip, so a row
                        // emptied since the last run also loses its marks.
                        if (t == 0)
                        {
                            HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColI - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColJ - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColK - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColO - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColX - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColY - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColZ - 1, false);
                            HTKKFile.RemoveValidate(sView, startRow_02_1A + ri, idxColAA - 1, false);
                        }
                        // A row whose values from index 1 onward all equal the template defaults
                        // is treated as blank and skipped. Index 0 is not compared, so a value
                        // there alone does not make the row count as filled.
                        bool isContinue = true;
                        // Example: if every default is empty text, a row whose only non-empty
                        // value is the date at position 3 stops this loop at i = 3. The row is
                        // then checked in full, and its required fields are flagged as empty.
                        for (int i = 1; i < rValues.Length; i++)
                        {
                            if (!rValues[i].Equals(rowInfo.Cells[i].DefaultValue))
                            {
                                isContinue = false;
                                break;
                            }
                        }
                        if (isContinue == true) continue;

                        #region NẾU LÀ BẢNG 02_1A
                        // Table 0 (02_1A) reads its values by position in RowValue. The
                        // idxTableCol*_I fields give the same positions by column letter, for
                        // example AC is index 23.
                        if (t == 0)
                        {
                            // Each failing rule below calls SetNodeBackGroundPink with the 0-based
                            // sheet row startRow_02_1A + ri, the 0-based column and the message
                            // text, and sets warningLevel to 2. Nothing lowers the level again, so
                            // one failure anywhere turns the tab pink. Position 1 here is column
                            // C.
                            var nguoiDungMST = rValues[1];
                            // With K4 ticked, column C must be filled. Without it, column C must
                            // be empty, and a value there is flagged with msg43.
                            if (chk1 == true)
                            {
                                if (string.IsNullOrEmpty(nguoiDungMST))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColC - 1), msg1, 0);
                                    warningLevel = 2;
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(nguoiDungMST))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColC - 1), msg43, 0);
                                    warningLevel = 2;
                                }
                            }
                            // The dependent's tax code in column D is optional when K4 is ticked
                            // and mandatory otherwise. If present, it must pass CheckMaSoThue.
                            // After removing dashes, it must differ from the declaring
                            // organisation's tax code (msg51) and may appear only once in the
                            // table (msg52).
                            var mstNPT = rValues[2];
                            // Column D is position 2. The same follow-up checks for self-code and
                            // duplicates run in both branches. The branches differ only in what a
                            // missing or malformed code gives: nothing and msg5 with K4 ticked,
                            // msg44 and msg45 without it.
                            if (chk1 == true)
                            {
                                if (string.IsNullOrEmpty(mstNPT))
                                {
                                   
                                }
                                else if (!ValidateBase.CheckMaSoThue(mstNPT))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColD - 1), msg5, 0);
                                    warningLevel = 2;
                                }
                                else
                                {
                                    // This count compares against element 2 of each row, as the
                                    // branch for an unticked K4 does.
                                    int cntNPT = tableInfo.RowsValues.Count(p => p.RowValue[2].Equals(mstNPT));
                                    // Only the entry loses its dashes. TTinChung.mst is compared
                                    // as stored, so an organisation code of 0100000000 matches an
                                    // entry typed as 01000-00000. The self-check comes first, so a
                                    // row equal to the organisation's code shows msg51 even if it
                                    // is also duplicated.
                                    if (mstNPT.Replace("-", "").Equals(TTinChung.mst))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColD - 1), msg51, 0);
                                        warningLevel = 2;
                                    }
                                    else if (cntNPT > 1)
                                    {
                                        // The duplicate count compares raw text, dashes kept, and
                                        // includes the row itself. Two rows holding the same code
                                        // both reach a count of 2 and both get msg52. 01000-00000
                                        // and 0100000000 are not counted as the same code.
                                        HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColD - 1), msg52, 0);
                                        warningLevel = 2;
                                    }
                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(mstNPT))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColD - 1), msg44, 0);
                                    warningLevel = 2;
                                }
                                else if (!ValidateBase.CheckMaSoThue(mstNPT))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColD - 1), msg45, 0);
                                    warningLevel = 2;
                                }
                                else
                                {
                                    int cntNPT = tableInfo.RowsValues.Count(p => p.RowValue[2].Equals(mstNPT));
                                    if (mstNPT.Replace("-", "").Equals(TTinChung.mst))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColD - 1), msg51, 0);
                                        warningLevel = 2;
                                    }
                                    else if (cntNPT > 1)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColD - 1), msg52, 0);
                                        warningLevel = 2;
                                    }
                                }
                            }
                            // Dates are parsed as dd/MM/yyyy. The code treats DateTime.MinValue as
                            // the result of text it could not parse, so an unparsable date and an
                            // empty date give different messages (msg3 and msg2). A date later
                            // than now is flagged with msg4.
                            var ngayCap = rValues[3];
                            // The conversion is done once before the branches, so both test the
                            // same parsed value. A dd/MM/yyyy value carries no time of day, so
                            // today's date compares as not later than DateTime.Now and passes.
                            // Only a later day gets msg4.
                            var ngayCapCvt = ConvertHelpers.ConvertToDateTime(ngayCap, "dd/MM/yyyy");
                            if (chk1 == true)
                            {
                                if (string.IsNullOrEmpty(ngayCap))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColG - 1), msg2, 0);
                                    warningLevel = 2;
                                }
                                else if (ngayCapCvt == DateTime.MinValue)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColG - 1), msg3, 0);
                                    warningLevel = 2;
                                }
                                else if (ngayCapCvt > DateTime.Now)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColG - 1), msg4, 0);
                                    warningLevel = 2;
                                }
                               
                            }
                            else
                            {
                                // Without K4 the date may be left empty. A filled date must still
                                // parse and must not lie in the future, with the same messages as
                                // the ticked case.
                                if (string.IsNullOrEmpty(ngayCap))
                                {
                                    
                                }
                                else if (ngayCapCvt == DateTime.MinValue)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColG - 1), msg3, 0);
                                    warningLevel = 2;
                                }
                                else if (ngayCapCvt > DateTime.Now)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColG - 1), msg4, 0);
                                    warningLevel = 2;
                                }
                            }
                            // Column H, position 4. It is required only when K4 is ticked, and its
                            // content is never checked.
                            var noiCap = rValues[4];
                            if (chk1 == true)
                            {
                                if (string.IsNullOrEmpty(noiCap))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColH - 1), msg6, 0);
                                    warningLevel = 2;
                                }
                            }
                            // The document type code comes from position idxTableColAC_I (23). It
                            // is compared with the CMND and CCCD constants to pick the length rule
                            // for the document number below.
                            var maLoaiGiayTo = rValues[idxTableColAC_I];
                            // Position 6 fills column J and is read below as a boolean flag, not
                            // as a number. Position 7 fills column K, which also takes part in the
                            // column J rule.
                            var soGiayTo = rValues[6];
                         
                            var tenLoaiGiayTo = rValues[7];
                            if (chk1 == true)
                            {
                                // Only "True" text, ignoring case and surrounding spaces, counts
                                // as ticked; blank or any other text counts as unticked.
                                if (ConvertHelpers.ConvertToBool(soGiayTo))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColJ - 1), msg49, 0);
                                    warningLevel = 2;
                                }
                            }
                            else
                            {
                                // Without K4 ticked, a true flag in this column is allowed only
                                // when a document type name is present and the code is CMND.
                                // Otherwise it is flagged with msg49.
                                if (ConvertHelpers.ConvertToBool(soGiayTo) && (string.IsNullOrEmpty(tenLoaiGiayTo) || !maLoaiGiayTo.Equals(CMND)))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColJ - 1), msg49, 0);
                                    warningLevel = 2;
                                }
                            }
                            // Column K is required only with K4 ticked. Without K4, K matters only
                            // as part of the column J rule above.
                            if (chk1 == true)
                            {
                                if (string.IsNullOrEmpty(tenLoaiGiayTo))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColK - 1), msg7, 0);
                                    warningLevel = 2;
                                }

                            }
                            // Position 8 fills column M. With K4 ticked an empty M is flagged with
                            // msg8. Without K4 an empty M passes, and a filled one gets the same
                            // length and digit checks as below.
                            var stt = rValues[8];
                            if (chk1 == true)
                            {
                                if (string.IsNullOrEmpty(stt))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColM - 1), msg8, 0);
                                    warningLevel = 2;
                                }
                                else
                                {
                                    // For CMND the number must have 9 or 12 characters, all
                                    // digits. For CCCD it must have exactly 12 digits. Length is
                                    // checked first, so "12345" gives msg46 or msg47 rather than
                                    // msg48. Other document types get no length or digit check.
                                    if (maLoaiGiayTo.Equals(CMND))
                                    {
                                        if (stt.Length != 9 && stt.Length != 12)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColM - 1), msg46, 0);
                                            warningLevel = 2;
                                        }
                                        else
                                        {
                                            // Example for CMND: a 9-character value containing a
                                            // letter passes the length test and is then flagged
                                            // here with msg48.
                                            if (!HTKKFormater.IsNumber(stt))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColM - 1), msg48, 0);
                                                warningLevel = 2;
                                            }
                                        }
                                    }
                                    else if (maLoaiGiayTo.Equals(CCCD))
                                    {
                                        if (stt.Length != 12)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColM - 1), msg47, 0);
                                            warningLevel = 2;
                                        }
                                        else
                                        {
                                            if (!HTKKFormater.IsNumber(stt))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColM - 1), msg48, 0);
                                                warningLevel = 2;
                                            }
                                        }
                                    }

                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(stt))
                                {

                                }
                                else
                                {
                                    // For a filled M, the unticked branch repeats the ticked one
                                    // exactly, so the same value gets the same message whatever K4
                                    // says.
                                    if (maLoaiGiayTo.Equals(CMND))
                                    {
                                        if (stt.Length != 9 && stt.Length != 12)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColM - 1), msg46, 0);
                                            warningLevel = 2;
                                        }
                                        else
                                        {
                                            if (!HTKKFormater.IsNumber(stt))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColM - 1), msg48, 0);
                                                warningLevel = 2;
                                            }
                                        }
                                    }
                                    else if (maLoaiGiayTo.Equals(CCCD))
                                    {
                                        if (stt.Length != 12)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColM - 1), msg47, 0);
                                            warningLevel = 2;
                                        }
                                        else
                                        {
                                            if (!HTKKFormater.IsNumber(stt))
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColM - 1), msg48, 0);
                                                warningLevel = 2;
                                            }
                                        }
                                    }
                                }
                            }
                            // Column N holds position 9 and is parsed in the same format as the
                            // first date. The tests run in order: empty, unparsable, future, then
                            // ordering against G. The first one that fails is the only one
                            // reported for N.
                            var ngLCap = rValues[9];
                            var ngLCapCvt = ConvertHelpers.ConvertToDateTime(ngLCap, "dd/MM/yyyy");
                            if (chk1 == true)
                            {
                                // For CCCD the second date and its place may be left empty even
                                // when K4 is ticked. If the second date is filled and parses, it
                                // must be strictly later than the first date in column G. An equal
                                // date is flagged with msg50. Table 1 allows an equal date.
                                if (string.IsNullOrEmpty(ngLCap) && !maLoaiGiayTo.Equals(CCCD))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColN - 1), msg9, 0);
                                    warningLevel = 2;
                                }
                                else if (ngLCapCvt == DateTime.MinValue && !maLoaiGiayTo.Equals(CCCD))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColN - 1), msg10, 0);
                                    warningLevel = 2;
                                }
                                else if (ngLCapCvt > DateTime.Now)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColN - 1), msg11, 0);
                                    warningLevel = 2;
                                }
                                else
                                {
                                    // The ordering test needs both dates present and parsed. An
                                    // empty or unparsable G, or an unparsable N, skips it.
                                    // Example: G and N on the same day gives ngayCapCvt >=
                                    // ngLCapCvt and msg50, while N one day after G passes.
                                    if (!string.IsNullOrEmpty(ngayCap))
                                    {
                                        if (ngLCapCvt != DateTime.MinValue)
                                        {
                                            if (ngayCapCvt != DateTime.MinValue && ngayCapCvt >= ngLCapCvt)
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColN - 1), msg50, 0);
                                                warningLevel = 2;
                                            }    
                                        }
                                            
                                    }
                                }
                            }
                            else
                            {
                                // Without K4, an empty N passes for every document type. A filled
                                // N goes through the same parse, future and ordering tests as in
                                // the ticked branch, CCCD included.
                                if (string.IsNullOrEmpty(ngLCap))
                                {
                                   
                                }
                                else if (ngLCapCvt == DateTime.MinValue)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColN - 1), msg10, 0);
                                    warningLevel = 2;
                                }
                                else if (ngLCapCvt > DateTime.Now)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColN - 1), msg11, 0);
                                    warningLevel = 2;
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(ngayCap))
                                    {
                                        if (ngLCapCvt != DateTime.MinValue)
                                        {
                                            if (ngayCapCvt != DateTime.MinValue && ngayCapCvt >= ngLCapCvt)
                                            {
                                                HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColN - 1), msg50, 0);
                                                warningLevel = 2;
                                            }    
                                        }
                                     }
                                }
                            }
                            // Column O, position 10. It is required with K4 ticked unless the
                            // document type is CCCD, and it is not checked at all without K4.
                            var noiLCap = rValues[10];
                            if (chk1 == true)
                            {
                                if (string.IsNullOrEmpty(noiLCap) && !maLoaiGiayTo.Equals(CCCD))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColO - 1), msg12, 0);
                                    warningLevel = 2;
                                }
                            }
                            // Through the idxTableCol list, positions 11 to 14 are columns Q, R, S
                            // and T, and positions 25, 26 and 27 are the hidden columns AE, AF and
                            // AG. The district codes at 25 to 27 are not part of the condition
                            // that starts the group check.
                            var maTinhThuongTru = rValues[14];
                            var maHuyenThuongTru = rValues[27];
                            var maTinhLienHe = rValues[13];
                            var maHuyenLienHe = rValues[26];
                            var maTinhCuTru = rValues[12];
                            var maHuyenCuTru = rValues[25];
                            var maNuoc = rValues[11];
                            // The address codes are checked as a group whenever K4 is ticked or
                            // any of the four province or country codes is filled. Once one is
                            // entered, all become required. The value "Khác" stands for a place
                            // outside the lists, so it removes the need for the matching district
                            // code.
                            if (chk1 || !string.IsNullOrEmpty(maTinhThuongTru + maTinhLienHe + maTinhCuTru + maNuoc))
                            {
                                // Column T must be filled whenever the group is checked. Unlike Q,
                                // R and S, it has no district-code check attached.
                                if (string.IsNullOrEmpty(maTinhThuongTru))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColT - 1), msg13, 0);
                                    warningLevel = 2;

                                }
                                // Each of S, R and Q gets its own missing-value message when
                                // empty. When filled with anything but Khác, it gets a second
                                // message if its paired district code is empty. The three columns
                                // are tested independently, so one row can collect marks on all of
                                // them, and the ValidateDiaBan test below can mark them again.
                                if (string.IsNullOrEmpty(maTinhLienHe))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColS - 1), msg16, 0);
                                    warningLevel = 2;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(maHuyenThuongTru) && !maTinhLienHe.Equals(KHAC))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColS - 1), msg17, 0);
                                        warningLevel = 2;
                                    }
                                }
                                if (string.IsNullOrEmpty(maTinhCuTru))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColR - 1), msg15, 0);
                                    warningLevel = 2;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(maHuyenLienHe) && !maTinhCuTru.Equals(KHAC))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColR - 1), msg18, 0);
                                        warningLevel = 2;
                                    }
                                }
                                if (string.IsNullOrEmpty(maNuoc))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColQ - 1), msg14, 0);
                                    warningLevel = 2;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(maHuyenCuTru) && !maNuoc.Equals(KHAC))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColQ - 1), msg19, 0);
                                        warningLevel = 2;
                                    }
                                }
                                // When ValidateDiaBan rejects the three district codes together,
                                // all three columns Q, R and S are marked with the same message,
                                // so the user sees the whole group as inconsistent.
                                if (!GeneralFunctions.ValidateDiaBan(maHuyenCuTru, maHuyenLienHe, maHuyenThuongTru))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColQ - 1), msg53, 0);
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColR - 1), msg53, 0);
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColS - 1), msg53, 0);
                                    warningLevel = 2;
                                }
                            }

                            // Positions 15 to 18 fill U, V, W and X. Positions 28, 29 and 30 are
                            // the hidden columns AH, AI and AJ, which are used in the checks below
                            // but not in the condition that starts them.
                            var sonhaDuongPhoThuongTru = rValues[18];
                            var sonhaDuongPhoLienHe = rValues[30];
                            var sonhaDuongPhoCuTru = rValues[17];
                            var phuongXaLienHe = rValues[29];
                            var tenQuanHuyenThuongTru = rValues[16];
                            var tenQuanHuyenLienHe = rValues[28];
                            var strTenPhuongXaThuongTru = rValues[15];
                            // The street-level address fields are checked as a group on the same
                            // terms. Any one filled street, ward or district name makes the rest
                            // required.
                            if (chk1 || !string.IsNullOrEmpty(sonhaDuongPhoThuongTru + sonhaDuongPhoCuTru + tenQuanHuyenThuongTru + strTenPhuongXaThuongTru))
                            {

                              
                                // X must be filled. W, V and U each get a missing-value message
                                // when empty, and a second message when their paired hidden value
                                // at position 30, 29 or 28 is empty.
                                if (string.IsNullOrEmpty(sonhaDuongPhoThuongTru))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColX - 1), msg20, 0);
                                    warningLevel = 2;
                                }
                                if (string.IsNullOrEmpty(sonhaDuongPhoCuTru))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColW - 1), msg23, 0);
                                    warningLevel = 2;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(sonhaDuongPhoLienHe))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColW - 1), msg17, 0);
                                        warningLevel = 2;
                                    }
                                }
                                if (string.IsNullOrEmpty(tenQuanHuyenThuongTru))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColV - 1), msg22, 0);
                                    warningLevel = 2;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(phuongXaLienHe))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColV - 1), msg18, 0);
                                        warningLevel = 2;
                                    }
                                }
                                if (string.IsNullOrEmpty(strTenPhuongXaThuongTru))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColU - 1), msg21, 0);
                                    warningLevel = 2;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(tenQuanHuyenLienHe) )
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColU - 1), msg19, 0);
                                        warningLevel = 2;
                                    }
                                }
                                // The combined contact-address check marks U, V and W together
                                // with msg53.
                                if (!GeneralFunctions.ValidateDiaBan(tenQuanHuyenLienHe, phuongXaLienHe, sonhaDuongPhoLienHe))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColU - 1), msg53, 0);
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColV - 1), msg53, 0);
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColW - 1), msg53, 0);
                                    warningLevel = 2;
                                }
                            }
                      
                            // Columns Y and Z (positions 19 and 20) are required only with K4
                            // ticked. They are checked for presence only, not parsed as dates or
                            // compared with each other.
                            var ngayBatDauDuocGiamTru = rValues[19];
                            if (chk1 == true)
                            {
                                if (string.IsNullOrEmpty(ngayBatDauDuocGiamTru))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColY - 1), msg24, 0);
                                    warningLevel = 2;
                                }
                            }
                            var ngayKetThuc = rValues[20];
                            if (chk1 == true)
                            {
                                if (string.IsNullOrEmpty(ngayKetThuc))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColZ - 1), msg25, 0);
                                    warningLevel = 2;
                                }
                            }
                            // This tax code is required whatever K4 says. It must pass
                            // CheckMaSoThue and, after removing dashes, must not equal the
                            // organisation's own code.
                            var mstCuaTCTraThayuNPT = rValues[21];
                            // Column AA is position 21. The tests run in a fixed order: missing
                            // (msg26), then rejected by CheckMaSoThue (msg27), then equal to the
                            // organisation's code (msg51). Unlike column D, there is no duplicate
                            // check here.
                            if (string.IsNullOrEmpty(mstCuaTCTraThayuNPT))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColAA - 1), msg26, 0);
                                warningLevel = 2;
                            }
                            else
                            {
                                if (!ValidateBase.CheckMaSoThue(mstCuaTCTraThayuNPT))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColAA - 1), msg27, 0);
                                    warningLevel = 2;
                                }
                                else if (mstCuaTCTraThayuNPT.Replace("-", "").Equals(TTinChung.mst))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColAA - 1), msg51, 0);
                                    warningLevel = 2;
                                }
                            }

                        }
                        #endregion NẾU LÀ BẢNG 02_1A
                        #region NẾU LÀ BẢNG 02_1B

                        // Table 1 (02_1B) uses its own positions in RowValue, which differ from
                        // table 0's. For example, index 5 here is the second date, shown in column
                        // M.
                        if (t == 1)
                        {
                            // Table 1's positions, as its marks below use them, are 1 C, 2 D, 3 G,
                            // 4 H, 5 M, 6 N, 7 Q, 8 R, 9 S, 10 T, 11 U, 12 V and 13 W, with
                            // district codes at 15, 16 and 17. Column C follows the same exclusive
                            // rule as in table 0, but with msg28 for the missing case.
                            var nguoiDungMST = rValues[1];
                            if (chk1 == true)
                            {
                                if (string.IsNullOrEmpty(nguoiDungMST))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColC - 1), msg28, 0);
                                    warningLevel = 2;
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(nguoiDungMST))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColC - 1), msg43, 0);
                                    warningLevel = 2;
                                }
                            }
                            // Column D in table 1 is optional in both modes and is checked only
                            // for validity when filled. There is no self-code or duplicate test
                            // here, unlike table 0.
                            var mstNPT = rValues[2];
                            if (string.IsNullOrEmpty(mstNPT))
                            {
                                //Nothing
                            }
                            else if (!ValidateBase.CheckMaSoThue(mstNPT))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColD - 1), msg5, 0);
                                warningLevel = 2;
                            }
                            // If any of positions 3 to 9 holds a value, the row counts as carrying
                            // issuing data. Then the place, group code and address codes become
                            // required even without K4 ticked.
                            bool added41GTGT = false;
                            // The concatenation is non-empty as soon as one of positions 3 to 9
                            // is, and position 3 is G itself. Example: K4 unticked, G empty and
                            // only H filled gives added41GTGT true and msg29 on G. The same row
                            // with H also empty gives no message on G.
                            if (!string.IsNullOrEmpty(rValues[3] + rValues[4] + rValues[5] + rValues[6] + rValues[7] + rValues[8] + rValues[9]))
                            {
                                added41GTGT = true;
                            }
                            var ngayCap = rValues[3];
                            var ngayCapCvt = ConvertHelpers.ConvertToDateTime(ngayCap, "dd/MM/yyyy");
                            if (chk1 == true)
                            {
                                if (string.IsNullOrEmpty(ngayCap))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColG - 1), msg29, 0);
                                    warningLevel = 2;
                                }
                                else if (ngayCapCvt == DateTime.MinValue)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColG - 1), msg30, 0);
                                    warningLevel = 2;
                                }
                                else if (ngayCapCvt > DateTime.Now)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColG - 1), msg31, 0);
                                    warningLevel = 2;
                                }
                            }
                            else
                            {
                                // Without K4, an unparsable date and a future date both get msg31.
                                // With K4 ticked they get msg30 and msg31.
                                if (string.IsNullOrEmpty(ngayCap))
                                {
                                    if (added41GTGT)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColG - 1), msg29, 0);
                                        warningLevel = 2;
                                    }

                                }
                                else if (ngayCapCvt == DateTime.MinValue)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColG - 1), msg31, 0);
                                    warningLevel = 2;
                                }
                                else if (ngayCapCvt > DateTime.Now)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColG - 1), msg31, 0);
                                    warningLevel = 2;
                                }
                            }
                            var noiCap = rValues[4];
                            // H (position 4) and N (position 6, below) are required when K4 is
                            // ticked or the row has any value at positions 3 to 9. In table 0, H
                            // is required only with K4.
                            if (chk1 == true || added41GTGT)
                            {
                                if (string.IsNullOrEmpty(noiCap))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColH - 1), msg32, 0);
                                    warningLevel = 2;
                                }
                            }
                            var ngLCap = rValues[5];
                            var ngLCapCvt = ConvertHelpers.ConvertToDateTime(ngLCap, "dd/MM/yyyy");
                            // Unlike table 0, the second date in M is optional in both modes here
                            // and is tested only when filled. Both branches run the same parse,
                            // future and ordering tests with the same messages.
                            if (chk1 == true)
                            {
                                if (!string.IsNullOrEmpty(ngLCap))
                                {
                                    if (ngLCapCvt == DateTime.MinValue)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColM - 1), msg10, 0);
                                        warningLevel = 2;
                                    }
                                    else if (ngLCapCvt > DateTime.Now)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColM - 1), msg11, 0);
                                        warningLevel = 2;
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(ngayCap))
                                        {
                                            if (ngLCapCvt != DateTime.MinValue)
                                            {
                                                // Here the second date may equal the first date.
                                                // Only an earlier second date is flagged with msg50.
                                                if (ngayCapCvt != DateTime.MinValue && ngayCapCvt > ngLCapCvt)
                                                {
                                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColM - 1), msg50, 0);
                                                    warningLevel = 2;
                                                }    
                                            }
                                                
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(ngLCap))
                                {
                                    if (ngLCapCvt == DateTime.MinValue)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColM - 1), msg10, 0);
                                        warningLevel = 2;
                                    }
                                    else if (ngLCapCvt > DateTime.Now)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColM - 1), msg11, 0);
                                        warningLevel = 2;
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(ngayCap))
                                        {
                                            if (ngLCapCvt != DateTime.MinValue)
                                            {
                                                if (ngayCapCvt != DateTime.MinValue && ngayCapCvt > ngLCapCvt)
                                                {
                                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColM - 1), msg50, 0);
                                                    warningLevel = 2;
                                                }   
                                            }
                                                
                                        }
                                    }
                                }
                            }

                            var manhomdangkytructiep = rValues[6];
                            if (chk1 == true || added41GTGT)
                            {
                                if (string.IsNullOrEmpty(manhomdangkytructiep))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColN - 1), msg34, 0);
                                    warningLevel = 2;
                                }
                            }
                            // Q, R and S (positions 7, 8 and 9) are paired with district codes at
                            // positions 15, 16 and 17. Each province field gets its own
                            // missing-value message and, when filled with anything but Khác, a
                            // second message if its district code is empty.
                            var maHuyenLienHe = rValues[17];
                            var maTinhLienHe = rValues[9];
                            var maHuyenThuongTru = rValues[16];
                            var maTinhThuongTru = rValues[8];
                            var maHuyenCuTru = rValues[15];
                            var maTinhCuTru = rValues[7];
                            if (chk1 || added41GTGT)
                            {
                                if (string.IsNullOrEmpty(maTinhLienHe))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColS - 1), msg37, 0);
                                    warningLevel = 2;

                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(maHuyenLienHe) && !maTinhLienHe.Equals(KHAC))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColS - 1), msg17, 0);
                                        warningLevel = 2;
                                    }

                                }
                                if (string.IsNullOrEmpty(maTinhThuongTru))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColR - 1), msg36, 0);
                                    warningLevel = 2;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(maHuyenThuongTru) && !maTinhThuongTru.Equals(KHAC))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColR - 1), msg18, 0);
                                        warningLevel = 2;
                                    }
                                }
                                if (string.IsNullOrEmpty(maTinhCuTru))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColQ - 1), msg35, 0);
                                    warningLevel = 2;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(maHuyenCuTru) && !maTinhCuTru.Equals(KHAC))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColQ - 1), msg19, 0);
                                        warningLevel = 2;
                                    }
                                }
                                // The three district codes are passed in a different order here
                                // than in table 0.
                                if (!GeneralFunctions.ValidateDiaBan(maHuyenCuTru, maHuyenThuongTru, maHuyenLienHe))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColQ - 1), msg53, 0);
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColR - 1), msg53, 0);
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColS - 1), msg53, 0);
                                    warningLevel = 2;
                                }
                            }

                            // T (position 10) and U (position 11) are required only when K4 is
                            // ticked, and are checked for presence only.
                            var ngayBrDTGTruGiaCanh = rValues[10];
                            if (chk1 == true)
                            {
                                if (string.IsNullOrEmpty(ngayBrDTGTruGiaCanh))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColT - 1), msg38, 0);
                                    warningLevel = 2;
                                }
                            }

                            var tiendaxtchuamayebanduthang = rValues[11];
                            if (chk1 == true)
                            {
                                if (string.IsNullOrEmpty(tiendaxtchuamayebanduthang))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColU - 1), msg39, 0);
                                    warningLevel = 2;
                                }
                            }

                            // These two columns are required for every non-blank row of table 1,
                            // whatever K4 says. The tax code must also pass CheckMaSoThue and must
                            // not equal the organisation's own code after removing dashes.
                            var sotiendaxktruoncuanpt = rValues[12];
                            if (string.IsNullOrEmpty(sotiendaxktruoncuanpt))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColV - 1), msg40, 0);
                                warningLevel = 2;
                            }

                            var matcuatcming = rValues[13];
                            if (string.IsNullOrEmpty(matcuatcming))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColW - 1), msg41, 0);
                                warningLevel = 2;
                            }
                            else
                            {
                                if (!ValidateBase.CheckMaSoThue(matcuatcming))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColW - 1), msg42, 0);
                                    warningLevel = 2;
                                }
                                else if (matcuatcming.Replace("-", "").Equals(TTinChung.mst))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, startRow_02_1A + ri, (idxColW - 1), msg51, 0);
                                    warningLevel = 2;
                                }
                            }
                        }

                        #endregion NẾU LÀ BẢNG 02_1B


                    }
                }
                #endregion 02_1 Nguoi phu thuoc (02_1A+02_1B)

                // The sheet tab shows the overall result: pink if any rule failed in this run,
                // yellow if the caller passed level 1 and nothing failed, white otherwise.
                if (warningLevel == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (warningLevel == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed. Marks already set stay on the sheet, but
                // the tab colour is left as it was.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Nút bấm trên giao diện
        /// </summary>
        /// <param name="winFpSpread">Sheet trên giao diện</param>
        /// <param name="ToKhaiInfo">Bảng kê tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Kỳ tờ khai</param>
        /// <param name="idxRow">Tọa độ dòng click</param>
        /// <param name="idxCol">Tọa độ cột click</param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {

            try
            {
                // Row 3, column 2 of the grid is the button that opens the sample template. It is
                // handled before the sheet check, so it works from any active sheet.
                if (idxRow == 3 && idxCol == 2)
                {
                    ShowBangKe("Bang_Ke_20TH_DangKyCapMa.xls");
                    return;
                }
                // The checkbox and column handling applies only while sheet 0 is active. On any
                // other sheet, a click does nothing beyond the template button above.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sheetView = winFpSpread.Sheets[0];
                    // FarPoint cell ids are stored as [column, row], so index 1 is the row and
                    // index 0 is the column.
                    bool chk_CBKhongCoMST = Convert.ToBoolean(sheetView.Cells[CellId_K4[1], CellId_K4[0]].Value);
                    bool chk_CBDaDuocCapMST = Convert.ToBoolean(sheetView.Cells[CellId_O4[1], CellId_O4[0]].Value);
                    bool chk = chk_CBKhongCoMST ? true : chk_CBDaDuocCapMST;
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    for (int t = 0; t < sheetInfo.Tables.Count; t++)
                    {
                        #region lay gia tri bang
                        HTKKCMCTableInfo tableInfo = sheetInfo.Tables[t];
                        HTKKCMCDataLocation tableLocation = tableInfo.Location;
                        // DataLocationTemplateRowStart is 1-based, so the cells below use startRow
                        // + ri - 1. For a table starting at row 10, ri = 0 writes sheet row 9.
                        int startRow = tableLocation.DataLocationTemplateRowStart;
                        List<HTKKCMCRowValue> tableValues = tableInfo.RowsValues;
                        Dictionary<string, string> dicPDT = new Dictionary<string, string>();
                        #endregion lay gia tri bang
                        // The checkbox assignments sit inside the row loop. They repeat once per
                        // row of each table and are made only if some table has at least one row.
                        for (int ri = 0; ri < tableValues.Count; ri++)
                        {
                            // The code keeps K4 and O4 as opposite states. Clicking one sets the
                            // other to the reverse of the first one's value as read above. It then
                            // clears and locks or unlocks columns C and D on every data row of
                            // every table, so only the column that fits the chosen mode stays
                            // editable.
                            if (idxRow == CellId_K4[1] && idxCol == CellId_K4[0])
                            {
                                // K4 read as false: O4 becomes true, and D is emptied and unlocked
                                // while C is left as it is. K4 read as true: O4 becomes false, C
                                // is emptied and unlocked, and D is emptied and locked.
                                if (!chk_CBKhongCoMST)
                                {
                                    sheetView.Cells[CellId_O4[1], CellId_O4[0]].Value = true;
                                    sheetView.Cells[(startRow + ri - 1), (idxColD - 1)].Text = "";
                                    sheetView.Cells[(startRow + ri - 1), (idxColD - 1)].Locked = false;
                                }
                                else
                                {
                                    sheetView.Cells[CellId_O4[1], CellId_O4[0]].Value = false;
                                    sheetView.Cells[(startRow + ri - 1), (idxColC - 1)].Text = "";
                                    sheetView.Cells[(startRow + ri - 1), (idxColC - 1)].Locked = false;

                                    sheetView.Cells[(startRow + ri - 1), (idxColD - 1)].Text = "";
                                    sheetView.Cells[(startRow + ri - 1), (idxColD - 1)].Locked = true;
                                }
                            }
                            else if (idxRow == CellId_O4[1] && idxCol == CellId_O4[0])
                            {
                                // O4 read as false: K4 becomes true, and D is emptied and locked
                                // while C is left alone. O4 read as true: K4 becomes false, C is
                                // locked and emptied, and D is unlocked and emptied.
                                if (!chk_CBDaDuocCapMST)
                                {
                                    sheetView.Cells[CellId_K4[1], CellId_K4[0]].Value = true;
                                    sheetView.Cells[(startRow + ri - 1), (idxColD - 1)].Text = "";
                                    sheetView.Cells[(startRow + ri - 1), (idxColD - 1)].Locked = true;
                                }
                                else
                                {
                                    sheetView.Cells[CellId_K4[1], CellId_K4[0]].Value = false;
                                    sheetView.Cells[(startRow + ri - 1), (idxColC - 1)].Locked = true;
                                    sheetView.Cells[(startRow + ri - 1), (idxColC - 1)].Text = "";
                                    sheetView.Cells[(startRow + ri - 1), (idxColD - 1)].Locked = false;
                                    sheetView.Cells[(startRow + ri - 1), (idxColD - 1)].Text = "";
                                }
                            }

                        }
                        // This check sits inside the table loop but acts only for table 0, after
                        // that table's rows have gone through the checkbox handling.
                        if (t == 0)
                        {
                            // Only a click in column H inside table 0's data rows reloads the
                            // identity document fields for that row. The bounds are 0-based start
                            // to start plus row count.
                            if (idxRow >= (startRow - 1) && idxRow <= (startRow + tableValues.Count - 1)
                    && idxCol == idxColH)
                            {
                                reloadGiayToTuyThan(winFpSpread, idxCol, idxRow, (startRow - 1), (startRow + tableValues.Count - 1));
                            }
                        }


                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // The exception is rethrown after logging. Unlike the other handlers here, a
                // failure in this one reaches the caller.
                throw ex;
            }


        }

        /// <summary>
        /// The template is copied into the user's temp folder, overwriting any earlier copy, and
        /// then opened with whatever program Windows associates with the file. The original under
        /// INTERFACE_TEMPLATES is never opened directly. Any failure is logged and shown as message
        /// "0433".
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                string tempDir = Path.GetTempPath();
                // Path.GetTempPath ends with a directory separator, so plain concatenation gives a
                // valid file path. The copy keeps the template's name, so repeated calls reuse one
                // temp file.
                string tempFile = tempDir + sFileName;
                string file = HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName;
                File.Copy(file, tempFile, true);
                Process.Start(tempFile);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                frmMessage _frmMessage = new frmMessage("0433", "3", String.Empty, "Thông báo");
                _frmMessage.ShowDialog();
            }
        }

        /// <summary>
        /// Khai báo trước khi bind dữ liệu
        /// </summary>
        /// <param name="winFpSpread">Sheet trên giao diện</param>
        /// <param name="ToKhaiInfo">Bảng kê tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Kỳ tờ khai</param>
        /// <param name="HeaderInfo">Thông tin xml</param>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
          
        }

        /// <summary>
        /// Khi sửa 1 ô nào đó trong bảng kê
        /// </summary>
        /// <param name="winFpSpread">Sheet trên giao diện</param>
        /// <param name="ToKhaiInfo">Bảng kê tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Kỳ tờ khai</param>
        /// <param name="iRow">Tọa độ dòng click</param>
        /// <param name="iCol">Tọa độ cột click</param>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // isChangeByForm is set here and cleared only at the end of reloadDiaChi.
                isChangeByForm = true;
                // Only sheet 0 and its second table are touched. An edit in table 0 or elsewhere
                // changes nothing except the isChangeByForm flag set above.
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                #region nguoi phu thuoc b
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[1];
                HTKKCMCDataLocation tableLocation = tableInfo.Location;
                // Example: with startRow 20 and 3 value rows, iRow 20 to 23 passes, and iRow - 1
                // gives sheet rows 19 to 22.
                int startRow = tableLocation.DataLocationTemplateRowStart;
                // iRow is 1-based. The check covers table 1's rows, including one row past the
                // last value row, because the upper bound is inclusive.
                if (iRow >= startRow && iRow <= startRow + tableInfo.RowsValues.Count)
                {
                    // Changing the country in column N rebuilds the lookup lists in Q, R and S
                    // with all provinces, districts and wards, and WinInsertCombox empties them.
                    // The country name shown in the cell is then turned back into its code by a
                    // search on the dictionary's values. A name that is not found leaves the code
                    // empty, and the row is treated as foreign.
                    if (iCol == idxColN)
                    {
                        // Row and column go in 1-based because WinInsertCombox subtracts 1 itself.
                        // The "ALL" keys select the full lists. A key missing from either
                        // dictionary would throw, and the catch would end the handler before the
                        // country lookup.
                        WinInsertCombox(sheetView, (int)iRow, idxColQ, HTKKWinDictionaryDiaDanh.TinhTP);
                        WinInsertCombox(sheetView, (int)iRow, idxColR, HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP["ALL"]);
                        WinInsertCombox(sheetView, (int)iRow, idxColS, HTKKWinDictionaryDiaDanh.dicPhuongXaByQuanHuyen["ALL"]);
                        var maNuoc = "";
                        // The text is read through iRow - 1 and iCol - 1, so it is the value just
                        // edited in column N.
                        var tenNuoc = sheetView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        // QuocGia maps code to name. The first entry whose name equals the cell
                        // text exactly gives the code, and the loop stops there.
                        foreach (var x in HTKKWinDictionaryDiaDanh.QuocGia)
                        {
                            if (x.Value.Equals(tenNuoc))
                            {
                                maNuoc = x.Key;
                                break;
                            }
                        }
                        // For a foreign country, Q, R and S are locked and set to "Khác". For
                        // Vietnam they are unlocked and emptied. In both cases the hidden code
                        // columns AC to AE are cleared, so stale codes do not survive a change of
                        // country.
                        if (maNuoc != VIETNAM)
                        {
                            sheetView.Cells[(int)iRow - 1, idxColQ - 1].Locked = true;
                            sheetView.Cells[(int)iRow - 1, idxColR - 1].Locked = true;
                            sheetView.Cells[(int)iRow - 1, idxColS - 1].Locked = true;
                            // These Value assignments come after the combo rebuild, so they
                            // replace the empty text that WinInsertCombox left in Q, R and S.
                            sheetView.Cells[(int)iRow - 1, idxColQ - 1].Value = KHAC;
                            sheetView.Cells[(int)iRow - 1, idxColR - 1].Value = KHAC;
                            sheetView.Cells[(int)iRow - 1, idxColS - 1].Value = KHAC;
                            sheetView.Cells[(int)iRow - 1, idxColAC - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColAD - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColAE - 1].Value = "";
                        }
                        else
                        {
                            sheetView.Cells[(int)iRow - 1, idxColQ - 1].Locked = false;
                            sheetView.Cells[(int)iRow - 1, idxColR - 1].Locked = false;
                            sheetView.Cells[(int)iRow - 1, idxColS - 1].Locked = false;
                            sheetView.Cells[(int)iRow - 1, idxColQ - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColR - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColS - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColAC - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColAD - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColAE - 1].Value = "";
                        }
                    }
                }
                #endregion nguoi phu thuoc b
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Bind lại dữ liệu địa chỉ khi thay đổi giá trị ở ô con 
        /// </summary>
        /// <param name="winFpSpread">Sheet trên giao diện</param>
        /// <param name="ToKhaiInfo">Bảng kê tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Kỳ tờ khai</param>
        /// <param name="iRow">Tọa độ dòng click</param>
        /// <param name="iCol">Tọa độ cột click</param>
        public void reloadDiaChi(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Reached from CellChange_0 only while isChangeByForm is true, and only for column
                // H inside table 0.
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                #region thu nhap
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                HTKKCMCDataLocation tableLocation = tableInfo.Location;
                int startRow = tableLocation.DataLocationTemplateRowStart;
                // Same inclusive 1-based bounds as CellEditchange_0, but against table 0. One row
                // past the last value row is accepted.
                if (iRow >= startRow && iRow <= startRow + tableInfo.RowsValues.Count)
                {
                    if (iCol == idxColH)
                    {
                       
                        // The country code for table 0 is read from column AB. An empty code
                        // leaves the address as it is. Only a filled code other than VN clears the
                        // visible address columns Q to X and their code columns AE to AJ.
                        var maNuoc = sheetView.Cells[(int)iRow - 1, idxColAB - 1].Text;
                        if (!HTKKFormater.isNullString(maNuoc) && maNuoc != VIETNAM)
                        {
                            sheetView.Cells[(int)iRow - 1, idxColQ - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColR - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColS - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColT - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColU - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColV - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColW - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColX - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColAE - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColAF - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColAG - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColAH - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColAI - 1].Value = "";
                            sheetView.Cells[(int)iRow - 1, idxColAJ - 1].Value = "";
                        }
                    }
                }
                #endregion thu nhap
            
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
            // This runs after the catch, so the flag is cleared whether the body threw, acted or
            // did nothing because the row or column was out of range.
            isChangeByForm = false;
        }

        /// <summary>
        /// This runs after rows are imported from Excel, to bring imported rows into the same state
        /// the form would give them if they were typed in.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                #region khai bao
                // Only table 0 gets the replayed handlers. Table 1 gets only the clearing steps in
                // the second loop.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                SheetView sView = winFpSpread.Sheets[0];
                // This reads O4, not K4. When O4 is ticked, column C is emptied on every row of
                // both tables. Otherwise column D is emptied.
                bool chk1 = Convert.ToBoolean(sView.Cells[CellId_O4[1], CellId_O4[0]].Value);
                #endregion khai bao

                #region Bảng Người phụ thuộc a

                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // For each imported row of table 0, the identity document fields are reloaded
                    // and the cell-change logic is run for columns O and K, just as if the user
                    // had edited them.
                    reloadGiayToTuyThan(winFpSpread, idxColH, tableInfo.Location.DataLocationTemplateRowStart + i, tableInfo.Location.DataLocationTemplateRowStart, tableInfo.Location.DataLocationTemplateRowStart + tableInfo.RowsValues.Count);

                    // CellChange_0 runs its own address reset only for column H, so for O and K
                    // only PitRegistrationSheet's handler acts. The calls also pass the 1-based
                    // row unchanged.
                    CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, tableInfo.Location.DataLocationTemplateRowStart + i, idxColO);
                    CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, tableInfo.Location.DataLocationTemplateRowStart + i, idxColK);
                    if (chk1)
                    {

                        // The C or D clearing runs after the replayed handlers for the row, so it
                        // decides the final content of that cell. The row number is 1-based, hence
                        // the - 1.
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColC - 1].Text = "";
                    }
                    else
                    {

                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColD - 1].Text = "";
                    }
                    // Position-to-column pairs for the Khác clearing: 11 AE, 12 AF, 13 AG, 15 AH,
                    // 16 AI and 17 AJ. Each test below empties the hidden column paired with one
                    // position.
                    string[] rValues = tableInfo.RowsValues[i].RowValue.ToArray();
                    var noiCap = rValues[13];
                    var maTinhThuongTru = rValues[12];
                    var maTinhLienHe = rValues[11];
                    var soNhaDuongPhoThuongTru = rValues[17];
                    var soNhaDuongPhoLienHe = rValues[16];
                    var tenQuanHuyenLienHe = rValues[15];
                    // Where an imported place name is "Khác" (compared after trimming), its hidden
                    // code column is emptied, so no code from the file stays attached to a place
                    // outside the lists.
                    if (maTinhLienHe.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColAE - 1].Text = "";
                    }
                    if (maTinhThuongTru.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColAF - 1].Text = "";
                    }
                    if (noiCap.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColAG - 1].Text = "";
                    }
                    if (tenQuanHuyenLienHe.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColAH - 1].Text = "";
                    }
                    if (soNhaDuongPhoLienHe.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColAI - 1].Text = "";
                    }
                    if (soNhaDuongPhoThuongTru.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColAJ - 1].Text = "";
                    }
                }

                #endregion Bảng Người phụ thuộc a
                #region Bảng Người phụ thuộc b
                // Table 1 gets the same C or D clearing, and clears code columns AC, AD and AE for
                // places given as "Khác".
                HTKKCMCTableInfo tableInfo2 = sheetInfo.Tables[1];
                // Table 1 rows get the same C or D emptying chosen by O4, but no replayed
                // handlers.
                for (int i = 0; i < tableInfo2.RowsValues.Count; i++)
                {
                    if (chk1)
                    {

                        sView.Cells[tableInfo2.Location.DataLocationTemplateRowStart + i - 1, idxColC - 1].Text = "";
                    }
                    else
                    {

                        sView.Cells[tableInfo2.Location.DataLocationTemplateRowStart + i - 1, idxColD - 1].Text = "";
                    }
                 
                    // Position-to-column pairs for table 1: 7 AC, 8 AD and 9 AE.
                    string[] rValues = tableInfo2.RowsValues[i].RowValue.ToArray();
                    var maTinhCuTru = rValues[9];
                    var maTinhThuongTru = rValues[8];
                    var maTinhLienHe = rValues[7];
                    if (maTinhLienHe.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo2.Location.DataLocationTemplateRowStart + i - 1, idxColAC - 1].Text = "";
                    }
                    if (maTinhThuongTru.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo2.Location.DataLocationTemplateRowStart + i - 1, idxColAD - 1].Text = "";
                    }
                    if (maTinhCuTru.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo2.Location.DataLocationTemplateRowStart + i - 1, idxColAE - 1].Text = "";
                    }
                }

                #endregion Bảng Người phụ thuộc b
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so rows after the failing one are left as
                // imported.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

        }



        /// <summary>
        /// iRow and iCol are 1-based. Values below 1 are ignored. The cell's type is replaced by a
        /// new combo list, and its text is cleared so no value outside the new list remains.
        /// </summary>
        private static void WinInsertCombox(SheetView sView, int iRow, int iCol, string[] Values)
        {
            try
            {
                if (iCol >= 1 && iRow >= 1)
                {
                    // A new ComboBoxCellType is built on each call, so each cell gets its own
                    // combo object with the given array as its items.
                    ComboBoxCellType comboType = new ComboBoxCellType();
                    comboType.Items = Values;
                    sView.Cells[iRow - 1, iCol - 1].CellType = comboType;
                    sView.Cells[iRow - 1, iCol - 1].Text = "";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

    }

    /// <summary>
    /// The part of the class that the split lost: the cell-change handler and the identity-paper
    /// reload that FinishImportExcel and the button handler call. The cell-change handler is that
    /// of the same form (20/ĐK-TH-TNCN) in PitRegistrationSheet.
    /// </summary>
    public partial class Tncn20RegistrationSheet
    {
        /// <summary>
        /// The address reset follows this sheet's own edits (isChangeByForm, reloadDiaChi); the
        /// rest is PitRegistrationSheet's handler.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // The try covers only this sheet's address reset. A failure there is logged, and the
            // method returns before the delegated handler runs.
            try
            {
                HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[0].Tables[0];
                int rowDataStart = tableInfo.Location.DataLocationTemplateRowStart;
                // All four conditions must hold. The flag must be set, the column must be H, and
                // the 1-based row must fall from the table's first row to first row plus row
                // count, inclusive.
                if (isChangeByForm && iCol == idxColH && iRow >= rowDataStart && iRow <= rowDataStart + tableInfo.RowsValues.Count)
                    reloadDiaChi(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return;
            }
            // A fresh PitRegistrationSheet is created on every call, so none of its instance
            // fields carry over between calls. This call sits outside the try, so its exceptions
            // reach this method's caller.
            new PitRegistrationSheet().CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
        }

        private void reloadGiayToTuyThan(FpSpread winFpSpread, long iCol, long iRow, int tuRow, int denRow)
        {
        }
    }
}
