/*
 * Checks, locks and tidies a spreadsheet declaration in which each grid row of the first sheet is
 * a person. isValidDuLieuTK reads every row from the model, paints failing grid cells pink with
 * messages looked up by E_ cell addresses, then calls removeMaKhac and colors the first tab by the
 * worst level found. AutoBindData_0 sets the starting locks from the model, while ButtonClick_0
 * and CellChange_0 relock and clear cells when the user switches entry mode, nationality or the O
 * flag. CellEditchange_0, CellChange_0 and reloadDiaChi share the isChangeByForm flag, so address
 * clearing follows a typed edit. FinishImportExcel, FinishImportXML and ExportXML_0 adjust cells
 * or XML after import or before export, and grid rows are addressed throughout as the 1-based
 * template start plus the row offset, minus one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using System.Collections.Generic;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using System.Xml;
using Newtonsoft.Json;
using System.Drawing;
using System.Linq;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Form logic for the bulk tax-code registration declaration. Sheet 0, table 0 holds one row
    /// per person. The G_8/P_8 pair switches between two entry modes: name in column C or tax code
    /// in column D. Nationality in column L decides which ID-paper columns a row may fill.
    /// </summary>
    public class PersonalIncomeTaxDependentForm
    {
        /// <summary>
        /// Address of the first entry-mode checkbox. The CellId_G8 property turns it into a
        /// {column, row} pair each time it is read.
        /// </summary>
        string CellID_G8 = "G_8";
        /// <summary>
        /// Set by CellEditchange_0 when the user types in a cell and cleared at the end of
        /// reloadDiaChi. It lets CellChange_0 clear address cells only after a manual edit, not
        /// after values written by code.
        /// </summary>
        bool isChangeByForm = false;
        /// <summary>
        /// Address of the second entry-mode checkbox. ButtonClick_0 and AutoBindData_0 write it as
        /// the opposite of G_8, and FinishImportExcel reads it to decide which of columns C and D
        /// to empty.
        /// </summary>
        string CellID_P8 = "P_8";
        /// <summary>
        /// AutoBindData_0 writes the authority name into G_35 and its code into F_35, the cell to
        /// the left.
        /// </summary>
        string CellID_G35 = "G_35";
        /// <summary>
        /// AutoBindData_0 writes the managing authority name into T_35 and its code into S_35, the
        /// cell to the left.
        /// </summary>
        string CellID_T35 = "T_35";
        string CellID_G10 = "G_10";
        string CellID_G12 = "G_12";

        /// <summary>
        /// ArrayCellId returns {column, row}. Every use below indexes Cells[id[1], id[0]]
        /// accordingly.
        /// </summary>
        private int[] CellId_G8
        {
            // Parsed again on every access. Nothing is cached, so the {column, row} pair always
            // reflects the current address string.
            get { return GeneralFunctions.ArrayCellId(CellID_G8); }
        }

        /// <summary>
        /// Same {column, row} layout as CellId_G8, so callers read the row from [1] and the column
        /// from [0].
        /// </summary>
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
        //Mã nước
        private const String VIETNAM = "VN";
        /// <summary>
        /// Document-type code compared against ID paper values.
        /// </summary>
        private const String CMND = "1010";
        private const String CCCD = "2080";
        private const String ho_chieu = "1020";
        /// <summary>
        /// Compared with the place-name column (values[21]) to pick the domestic or the foreign
        /// address rule set.
        /// </summary>
        private const String TEN_VN = "Việt Nam";

        /// <summary>
        /// Code value the address pickers store when the user chose "other". Names next to such
        /// codes are blanked before saving and after import.
        /// </summary>
        private const String KHAC = "Khác";

        //check dữ liệu của 05/KK-TNCN khi nhấn lưu
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Exceptions are logged and swallowed. If a failure happens partway through the loop,
            // the rows already processed keep their pink marks, removeMaKhac does not run and the
            // tab color is not updated.
            try
            {
                // Level scale used for the tab color at the end: 2 paints it pink, 1 yellow and
                // anything else white. The row checks below only ever assign 2, so a level of 1
                // can come only from levelWarning.
                int hasError = 0;
                // Starts from any level already recorded under key 0. A missing key leaves 0, so
                // the tab turns white unless a row fails. Rows only ever raise the level to 2.
                levelWarning.TryGetValue(0, out hasError);

                //get sheetView
                //selecet ws
                SheetView WS = winFpSpread.Sheets[0];
                // Row values come from this model, not from the grid. The grid is written to only
                // for highlights and blanked names; the one value read from it is the G_8
                // checkbox.
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[0];

                int[] cellG8 = GeneralFunctions.ArrayCellId("G_8");
                int[] cellP8 = GeneralFunctions.ArrayCellId("P_8");
                int[] cellG35 = GeneralFunctions.ArrayCellId("G_35");
                int[] cellT35 = GeneralFunctions.ArrayCellId("U_35");


                //get value cua radio
                bool radio1 = ConvertHelpers.ToBoolOrDefault(WS.Cells[GeneralFunctions.ArrayCellId("G_8")[1], GeneralFunctions.ArrayCellId("G_8")[0]].Value, false);
                String mst = TTinChung.mst;
                // Only the first table of the first sheet is validated. Other tables are touched
                // only by removeMaKhac.
                HTKKCMCTableInfo table = sheet.Tables[0];

                // DataLocationTemplateRowStart is 1-based and Cells is 0-based. With a start of
                // 43, the first data row is sheet row 42.
                int dataRowIndexStart = table.Location.DataLocationTemplateRowStart - 1;
                // Each RowValue is a list of strings in template cell order. Indexes used below
                // run up to 35, so a row with fewer values throws and ends the whole pass in the
                // catch.
                List<HTKKCMCRowValue> listRow = table.RowsValues;

                //LevelWarning.Error
                for (int indexRow = 0; indexRow < listRow.Count; indexRow++)
                {
                    // A copy is taken, so later writes to RowValue by removeMaKhac do not change
                    // the values checked in this pass.
                    String[] values = listRow[indexRow].RowValue.ToArray();

                    //set first color of all cells = white.
                    HTKKFile.RemoveValidate(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("C") - 1, false);
                    // ColumnLettersToIndex is 1-based (A is 1), so each call subtracts 1 for the
                    // 0-based grid column. The same adjustment appears on every highlight call
                    // below.
                    HTKKFile.RemoveValidate(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("D") - 1, false);
                    HTKKFile.RemoveValidate(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("G") - 1, false);
                    HTKKFile.RemoveValidate(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("Q") - 1, false);
                    HTKKFile.RemoveValidate(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("K") - 1, false);
                    HTKKFile.RemoveValidate(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                    HTKKFile.RemoveValidate(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("T") - 1, false);
                    HTKKFile.RemoveValidate(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("U") - 1, false);
                    HTKKFile.RemoveValidate(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                    HTKKFile.RemoveValidate(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("X") - 1, false);
                    HTKKFile.RemoveValidate(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("Z") - 1, false);
                    HTKKFile.RemoveValidate(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AB") - 1, false);
                    HTKKFile.RemoveValidate(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AD") - 1, false);
                    HTKKFile.RemoveValidate(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AF") - 1, false);
                    HTKKFile.RemoveValidate(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AG") - 1, false);
                    HTKKFile.RemoveValidate(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AI") - 1, false);
                    HTKKFile.RemoveValidate(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AK") - 1, false);
                    HTKKFile.RemoveValidate(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AM") - 1, false);
                    HTKKFile.RemoveValidate(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("P") - 1, false);
                    

                    // G_8 unchecked is the tax-code mode: column D is unlocked and the tax code is
                    // required. The checked mode (below) requires a name and treats an empty tax
                    // code as allowed.
                    if (!radio1)
                    { 
                        //Ngay ky van ban
                        string ngayky = values[2];
                        // Unparsable or empty text is treated as DateTime.MinValue. The checks
                        // below tell "missing" (empty string) from "bad format" (MinValue).
                        DateTime ngaykyDT = ConvertHelpers.ConvertToDateTime(ngayky, "dd/MM/yyyy");

                        // The three date checks are exclusive: empty gives E_38, text that does
                        // not parse as dd/MM/yyyy gives E_39, and a date after the current moment
                        // gives E_40. Only the first matching case marks column G.
                        if (String.IsNullOrEmpty(ngayky))
                        {
                            // The pink mark goes on column G of the data row. The message text is
                            // obtained through GetMessage from the E_38 address, so the wording is
                            // tied to the sheet rather than to this code.
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_38")));
                            // hasError is only ever raised inside the loop, never lowered. One
                            // failing cell in any row is enough to turn the tab pink.
                            hasError = 2;
                        }
                        else if (ngaykyDT == DateTime.MinValue)
                        {
                            // Reached only for non-empty text that failed to parse, because
                            // ConvertToDateTime returns MinValue in that case.
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_39")));
                            hasError = 2;
                        }
                        else if (ngaykyDT > DateTime.Now)
                        {
                            // The parsed date is compared with DateTime.Now, which includes the
                            // current time of day.
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_40")));
                            hasError = 2;
                        }

                        // The nationality code is compared with "VN" using ordinal, case-sensitive
                        // Equals. Any other text, including a lower-case form or an empty value,
                        // follows the non-Vietnamese rules. A null value would throw and end the
                        // pass.
                        String quoctich = values[5];

                        // values[8] is the ID number that is marked in column Q.
                        String gtkhac = values[8];
                        // Same flag that AutoBindData_0 reads as isForeign (column O). When set, a
                        // Vietnamese row must fill T/U/V like a foreign row, instead of the
                        // 12-digit ID in Q.
                        bool isCheck = ConvertHelpers.ToBoolOrDefault(values[35], false);
                        // For Vietnamese rows without the O flag, the ID number in Q is required.
                        // A non-empty value must be exactly 12 characters and all digits, checked
                        // in that order, so "12345" reports length, not digits. Non-Vietnamese
                        // rows get no check on Q.
                        if (String.IsNullOrEmpty(gtkhac) && quoctich.Equals(VIETNAM))
                        { //Càm mã gt khac
                            // When the O flag is set, an empty Q is accepted here, because the T,
                            // U and V checks below require the other ID fields instead.
                            if (!isCheck)
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_43")));
                                hasError = 2;
                            }
                        }
                        else if (quoctich.Equals(VIETNAM) && gtkhac.Length != 12)
                        {
                            // Any non-empty Q on a Vietnamese row reaches this test, even when the
                            // O flag is set. An 11-character value gets E_46 and never reaches the
                            // digit test.
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_46")));
                            hasError = 2;
                        }
                        else if (quoctich.Equals(VIETNAM) && !HTKKFormater.IsNumber(gtkhac))
                        {
                            // Only 12-character values get here. For example, a value of 12
                            // characters that contains a letter is reported with E_65.
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_65")));
                            hasError = 2;
                        }


                        // values[10] is shown in column T.
                        string cqcap = values[10];
                        // Issuer is required for every non-Vietnamese row, and for a Vietnamese
                        // row only when the O flag is set.
                        if (String.IsNullOrEmpty(cqcap) && (!quoctich.Equals(VIETNAM) || (quoctich.Equals(VIETNAM) && isCheck)))
                        {
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_44")));
                            hasError = 2;
                        }
                        // values[11] is the ID issue date shown in column U. It is parsed with the
                        // same dd/MM/yyyy format as the signing date.
                        string ngaygiaccp = values[11];
                        DateTime ngaygiaccpdt = ConvertHelpers.ConvertToDateTime(ngaygiaccp, "dd/MM/yyyy");
                        
                        // For a Vietnamese row without the O flag, the first two tests are
                        // skipped. An empty value then parses to MinValue, passes the future test,
                        // and falls into the last branch, where the MinValue test stops the order
                        // check, so nothing is marked.
                        if (String.IsNullOrEmpty(ngaygiaccp) && (!quoctich.Equals(VIETNAM) || (quoctich.Equals(VIETNAM) && isCheck)))
                        {
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_47")));
                            hasError = 2;
                        }
                        else if (ngaygiaccpdt == DateTime.MinValue && (!quoctich.Equals(VIETNAM) || (quoctich.Equals(VIETNAM) && isCheck)))
                        {
                            // Reached for text that is present but does not parse, on rows where
                            // the issue date is required.
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_49")));
                            hasError = 2;
                        }
                        else if (ngaygiaccpdt > DateTime.Now)
                        {
                            // This future test applies to every row, including Vietnamese rows
                            // without the O flag, once a date has parsed.
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_48")));
                            hasError = 2;
                        }
                        else
                        {
                            // Order check: it runs only when both dates are present and parsed.
                            // The signing date must fall strictly before the issue date, so equal
                            // dates also get E_63 on column U.
                            if (!string.IsNullOrEmpty(ngayky))
                            {
                                if (ngaygiaccpdt != DateTime.MinValue)
                                {
                                    if (ngaykyDT != DateTime.MinValue)
                                    {
                                        // Example: if ngaykyDT and ngaygiaccpdt parse to the same
                                        // day, >= is true and column U is marked.
                                        if (ngaykyDT >= ngaygiaccpdt)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_63")));
                                            hasError = 2;
                                        }
                                    }
                                }
                            }
                        }
                        // values[12] is shown in column V. It has the same requirement rule as T
                        // and U: every non-Vietnamese row, and a Vietnamese row only with the O
                        // flag.
                        string cccd = values[12];
                        if (String.IsNullOrEmpty(cccd) && (!quoctich.Equals(VIETNAM) || (quoctich.Equals(VIETNAM) && isCheck)))
                        {
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_50")));
                            hasError = 2;
                        }
                        // In this mode the tax code in values[1] is required and is marked in
                        // column D.
                        String msthue = values[1];
                        if (String.IsNullOrEmpty(msthue))
                        {
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_61")));
                            hasError = 2;
                        }
                        else if (!ValidateBase.CheckMaSoThueCCCD(msthue))
                        {
                            // An empty code is handled by the branch above, so E_16 reports only a
                            // non-empty code that CheckMaSoThueCCCD rejects.
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_16")));
                            hasError = 2;
                        }
                        else
                        {
                            // The count includes this row itself, so more than one means another
                            // row shares the tax code. Every row of a duplicate group is marked,
                            // not just the later ones.
                            int countMST = listRow.Count(p => p.RowValue[1].Equals(msthue));
                            // A row may not reuse the declarer's own tax code.
                            if (msthue.Equals(TTinChung.mst))
                            {
                                // The declarer check comes before the duplicate check. Two rows
                                // that both hold the declarer's own code each get E_17, not E_18.
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_17")));
                                hasError = 2;
                            }
                            else if (countMST > 1)
                            {
                                // Equals is called on every row's RowValue[1], so each row must
                                // hold a non-null string there. Otherwise the count throws and the
                                // pass ends in the catch.
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_18")));
                                hasError = 2;
                            }
                        }

                        // values[3] and values[4] both map to column K, so either failure marks
                        // the same cell.
                        String ldong = values[3];
                        String nlhdong = values[4];
                        // Column K is flagged when values[4] is empty. Otherwise values[3] must be
                        // "1" or "2".
                        if(String.IsNullOrEmpty(nlhdong))
                        {
                            // In this mode an empty values[4] is reported with E_67. The name mode
                            // reports the same case with E_41.
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("K") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_67")));
                            hasError = 2;
                        }
                        else
                        {
                            // The comparison is on exact text, so "01", " 1" or "3" all get E_25.
                            if (!ldong.Equals("1") && !ldong.Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("K") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_25")));
                                hasError = 2;
                            }
                        }

                        // values[6] is required in both modes and is marked in column M.
                        String tcktcu = values[6];
                        if (String.IsNullOrEmpty(tcktcu))
                        {
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_42")));
                            hasError = 2;
                        }

                        // First address block, values[13] to values[21]. The checks below mark
                        // columns X, Z, AD and AF.
                        String ma_tinh = values[13];
                        String ten_tinh = values[14];
                        String ma_huyen = values[15];
                        String ten_huyen = values[16];
                        String ma_xa = values[17];
                        String ten_xa = values[18];
                        String sonha = values[19];
                        String tenduong = values[20];
                        // values[21] both selects the rule set and is the field that is marked in
                        // AF.
                        String tenkhuphuoc = values[21];

                        // The first address is validated only if any of its code, house or place
                        // fields is filled; a fully blank address passes in this mode. "Việt Nam"
                        // in values[21] selects the domestic rules, any other value the shorter
                        // foreign rules.
                        if (!String.IsNullOrEmpty(ma_tinh + ma_huyen + sonha + tenkhuphuoc) && tenkhuphuoc == TEN_VN)
                        {
                            
                            // In the domestic rules, an empty ma_tinh is reported on column X with
                            // E_51.
                            if (String.IsNullOrEmpty(ma_tinh))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_51")));
                                hasError = 2;
                            }
                            // A row whose values[14] equals "5050307" is exempt from the
                            // district-code requirement.
                            if (String.IsNullOrEmpty(ma_huyen) && !ten_tinh.Equals("5050307"))
                            {
                                // When ma_huyen is empty but ten_tinh is the exempt value, control
                                // falls to the next branch. There an empty string is not "Khác",
                                // and the non-empty ten_tinh passes, so nothing is marked.
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_54")));
                                hasError = 2;
                            }
                            else if(ma_huyen.Trim() != KHAC)
                            {
                                // Unless the code is "Khác" (ignoring surrounding spaces), the
                                // paired name values[14] must be filled. Otherwise Z gets E_32.
                                if (String.IsNullOrEmpty(ten_tinh))
                                {
                                    HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_32")));
                                    hasError = 2;
                                }
                            }
                            // values[19] is required in the domestic rules and is marked in column
                            // AD.
                            if (String.IsNullOrEmpty(sonha))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_52")));
                                hasError = 2;
                            }
                            else if (sonha.Trim() != KHAC)
                            {
                                // A code other than "Khác" needs its name in values[18]. An
                                // "other" code skips this test, and removeMaKhac later blanks that
                                // name anyway.
                                if (String.IsNullOrEmpty(ten_xa))
                                {
                                    HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_34")));
                                    hasError = 2;
                                }
                            }
                            if (String.IsNullOrEmpty(tenkhuphuoc))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_55")));
                                hasError = 2;
                            }
                            else
                            {
                                // With a non-empty values[21], values[20] is still required, and
                                // an empty one gets E_35 on AF.
                                if (String.IsNullOrEmpty(tenduong))
                                {
                                    HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_35")));
                                    hasError = 2;
                                }
                            }

                            // Cross-checks the commune, district and province names as one
                            // combination. A failure marks both AD and Z.
                            if(!GeneralFunctions.ValidateDiaBan2Cap(ten_xa, ten_huyen, ten_tinh))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_20")));

                                hasError = 2;
                            }
                        }
                        else if (!String.IsNullOrEmpty(ma_tinh + ma_huyen + sonha + tenkhuphuoc) && tenkhuphuoc != TEN_VN)
                        {
                            // The foreign rules check only X and AF. District, house and the place
                            // cross-check are skipped, so those columns can stay empty.
                            if (String.IsNullOrEmpty(ma_tinh))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_51")));
                                hasError = 2;
                            }
                            // This branch can be reached with an empty values[21]: for example, X
                            // filled and values[21] blank makes the concatenation non-empty and
                            // the value not "Việt Nam", so AF gets E_55.
                            if (String.IsNullOrEmpty(tenkhuphuoc))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_55")));
                                hasError = 2;
                            }
                            else if (String.IsNullOrEmpty(tenduong))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_35")));
                                hasError = 2;
                            }
                        }


                        // Second address block, values[22] to values[28], marked in AG, AI and AM.
                        // It has no domestic/foreign split.
                        String nn_ma_tinh = values[22];
                        String nn_ten_tinh = values[23];
                        String nn_ma_huyen = values[24];
                        String nn_ten_huyen = values[25];
                        String nn_ma_xa = values[26];
                        String nn_ten_xa = values[27];
                        String nn_sonha = values[28];
                        // Checks the second address only when one of its code or house fields is
                        // filled. In this mode an "other" code in either field is rejected
                        // outright, unlike the first address.
                        if (!String.IsNullOrEmpty(nn_ma_tinh + nn_ma_huyen + nn_sonha ))
                        {

                            // Reported with E_56, a different message from the first address's
                            // E_51.
                            if (String.IsNullOrEmpty(nn_ma_tinh))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AG") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_56")));
                                hasError = 2;
                            }
                            // Same "5050307" exemption as the first address, keyed on values[23].
                            if (String.IsNullOrEmpty(nn_ma_huyen) && !nn_ten_tinh.Equals("5050307"))
                            {
                                // The "5050307" test runs against values[23], the same position
                                // pattern as values[14] in the first block.
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_59")));
                                hasError = 2;
                            } 
                            else if (nn_ma_huyen.Equals(KHAC))
                            {
                                // Because this exact-match branch comes first, the Trim comparison
                                // after it differs only for padded codes such as " Khác ", which
                                // pass without the name check.
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_20")));
                                hasError = 2;
                            }
                            else if (nn_ma_huyen.Trim() != KHAC)
                            {
                                // A non-"other" code needs its name in values[23]. Otherwise AI
                                // gets E_32.
                                if (String.IsNullOrEmpty(nn_ten_tinh))
                                {
                                    HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_32")));
                                    hasError = 2;
                                }
                            }
                            // The house field follows the same three-step pattern as the district
                            // above: empty gives E_57, exact "Khác" gives E_20, and otherwise the
                            // name in values[27] is required.
                            if (String.IsNullOrEmpty(nn_sonha))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_57")));
                                hasError = 2;
                            }
                            else if (nn_sonha.Equals(KHAC))
                            {
                                // The same E_20 message is used for a rejected "other" code and
                                // for a failed place cross-check, so the message alone does not
                                // tell the two apart.
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_20")));
                                hasError = 2;
                            }
                            else if(nn_sonha.Trim() != KHAC)
                            {
                                if (String.IsNullOrEmpty(nn_ten_xa))
                                {
                                    HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_34")));
                                    hasError = 2;
                                }
                            }

                            if (!GeneralFunctions.ValidateDiaBan2Cap(nn_ten_xa, nn_ten_huyen, nn_ten_tinh))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_20")));

                                hasError = 2;
                            }
                        }
                    }
                    // G_8 checked is the name mode. The name is required and the tax code is only
                    // format-checked when present. Duplicate and declarer-code checks do not run
                    // here.
                    if (radio1)
                    {
                        // Name mode: values[0] must be filled, and an empty one is marked in
                        // column C with E_37.
                        String cn_ho_ten = values[0];
                        if (String.IsNullOrEmpty(cn_ho_ten))
                        {
                            //kiểm tra tên
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("C") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_37")));
                            hasError = 2;
                        }

                        //kiểm tra mã số thuế
                        String cn_mst = values[1];
                        // An empty tax code is allowed in this mode.
                        if (String.IsNullOrEmpty(cn_mst))
                        {
                            //kiểm tra = null
                        }
                        else if (!ValidateBase.CheckMaSoThueCCCD(cn_mst))
                        {
                            //khác 10 chữ số
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("D") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_16")));
                            hasError = 2;
                        }


                        // Same date chain as the tax-code mode: empty, unparsable or future, each
                        // marking column G with its own message.
                        string ngayky = values[2];
                        DateTime ngaykyDT = ConvertHelpers.ConvertToDateTime(ngayky, "dd/MM/yyyy");

                        if (String.IsNullOrEmpty(ngayky))
                        {
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_38")));
                            hasError = 2;
                        }
                        else if (ngaykyDT == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_39")));
                            hasError = 2;
                        }
                        else if (ngaykyDT > DateTime.Now)
                        {
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_40")));
                            hasError = 2;
                        }

                        //kiểm tra ldong
                        String cn_ldong = values[3];
                        // The values[4] rule matches the tax-code mode except for the message:
                        // E_41 here instead of E_67.
                        String cn_nlhd = values[4];
                        if(String.IsNullOrEmpty(cn_nlhd))
                        {
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("K") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_41")));
                            hasError = 2;
                        }
                        else
                        {
                            // Same exact-text rule as the other mode: only "1" or "2" passes.
                            if (!cn_ldong.Equals("1") && !cn_ldong.Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("K") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_25")));
                                hasError = 2;
                            }
                        }


                        //kiem tra tcktcu
                        String cn_tcktcu = values[6];
                        // Required in both modes, with the same E_42 message on column M.
                        if (String.IsNullOrEmpty(cn_tcktcu))
                        {
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_42")));
                            hasError = 2;
                        }

                        // From here to the first address, the ID checks repeat the tax-code mode
                        // rules line for line. A change to one copy needs the same change in the
                        // other.
                        String quoctich = values[5];

                        String gtkhac = values[8];
                        bool isCheck = ConvertHelpers.ToBoolOrDefault(values[35], false);
                        // values[35] is read as the O flag exactly as above, so a Vietnamese row
                        // with the flag set is checked on T, U and V instead of Q.
                        if (String.IsNullOrEmpty(gtkhac) && quoctich.Equals(VIETNAM))
                        { //Càm mã gt khac
                            if (!isCheck)
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_43")));
                                hasError = 2;
                            }
                        }
                        else if (quoctich.Equals(VIETNAM) && gtkhac.Length != 12)
                        {
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_46")));
                            hasError = 2;
                        }
                        else if (quoctich.Equals(VIETNAM) && !HTKKFormater.IsNumber(gtkhac))
                        {
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_65")));
                            hasError = 2;
                        }


                        // The issuer, issue date and V checks use the same nationality and O-flag
                        // conditions as in the tax-code mode.
                        string cqcap = values[10];
                        if (String.IsNullOrEmpty(cqcap) && (!quoctich.Equals(VIETNAM) || (quoctich.Equals(VIETNAM) && isCheck)))
                        {
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("T") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_44")));
                            hasError = 2;
                        }
                        string ngaygiaccp = values[11];
                        DateTime ngaygiaccpdt = ConvertHelpers.ConvertToDateTime(ngaygiaccp, "dd/MM/yyyy");
                        // As in the other mode, a Vietnamese row without the O flag skips the
                        // required and parse tests and can only fail the future test or the order
                        // test.
                        if (String.IsNullOrEmpty(ngaygiaccp) && (!quoctich.Equals(VIETNAM) || (quoctich.Equals(VIETNAM) && isCheck)))
                        {
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_47")));
                            hasError = 2;
                        }
                        else if (ngaygiaccpdt == DateTime.MinValue && (!quoctich.Equals(VIETNAM) || (quoctich.Equals(VIETNAM) && isCheck)))
                        {
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_49")));
                            hasError = 2;
                        }
                        else if (ngaygiaccpdt > DateTime.Now)
                        {
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_48")));
                            hasError = 2;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(ngayky))
                            {
                                if (ngaygiaccpdt != DateTime.MinValue)
                                {
                                    if (ngaykyDT != DateTime.MinValue)
                                    {
                                        if (ngaykyDT >= ngaygiaccpdt)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("U") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_63")));
                                            hasError = 2;
                                        }
                                    }
                                }
                            }
                        }
                        // values[12] uses the same requirement rule as T and U above.
                        string cccd = values[12];
                        if (String.IsNullOrEmpty(cccd) && (!quoctich.Equals(VIETNAM) || (quoctich.Equals(VIETNAM) && isCheck)))
                        {
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_50")));
                            hasError = 2;
                        }

                        // Same field layout as the first address block in the tax-code mode,
                        // values[13] to values[21].
                        String ma_tinh = values[13];
                        String ten_tinh = values[14];
                        String ma_huyen = values[15];
                        String ten_huyen = values[16];
                        String ma_xa = values[17];
                        String ten_xa = values[18];
                        String sonha = values[19];
                        String tenduong = values[20];
                        String tenkhuphuoc = values[21];

                        // In this mode the domestic/foreign address rules always run, even on a
                        // blank address. A blank values[21] is not "Việt Nam", so it takes the
                        // foreign branch and reports a missing AF.
                        if (tenkhuphuoc == TEN_VN)
                        {
                            // The domestic rules here match the tax-code mode except for the house
                            // code, which is handled differently below.
                            if (String.IsNullOrEmpty(ma_tinh))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_51")));
                                hasError = 2;
                            }
                            if (String.IsNullOrEmpty(ma_huyen) && !ten_tinh.Equals("5050307"))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_54")));
                                hasError = 2;
                            }
                            else if (ma_huyen.Trim() != KHAC)
                            {
                                if (String.IsNullOrEmpty(ten_tinh))
                                {
                                    HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_32")));
                                    hasError = 2;
                                }
                            }
                            if (String.IsNullOrEmpty(sonha))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_52")));
                                hasError = 2;
                            }
                            else if(sonha.Equals(KHAC))
                            {
                                // Unlike the tax-code mode, an exact "Khác" house code on the
                                // first address is rejected here with E_20 on AD. A padded " Khác
                                // " still passes through the Trim branch and skips the name test.
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_20")));
                                hasError = 2;
                            }
                            else if (sonha.Trim() != KHAC)
                            {
                                if (String.IsNullOrEmpty(ten_xa))
                                {
                                    HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_34")));
                                    hasError = 2;
                                }
                            }
                            if (String.IsNullOrEmpty(tenkhuphuoc))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_55")));
                                hasError = 2;
                            }
                            else
                            {
                                if (String.IsNullOrEmpty(tenduong))
                                {
                                    HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_35")));
                                    hasError = 2;
                                }
                            }

                            if (!GeneralFunctions.ValidateDiaBan2Cap(ten_xa, ten_huyen, ten_tinh))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AD") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("Z") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_20")));

                                hasError = 2;
                            }
                        }else if (tenkhuphuoc != TEN_VN)
                        {
                            // A completely blank first address lands here, because an empty
                            // values[21] is not "Việt Nam". It gets E_51 on X and E_55 on AF.
                            if (String.IsNullOrEmpty(ma_tinh))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("X") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_51")));
                                hasError = 2;
                            }
                            // In this branch values[21] is not "Việt Nam", but it can be empty,
                            // which is how blank addresses get their AF mark.
                            if (String.IsNullOrEmpty(tenkhuphuoc))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_55")));
                                hasError = 2;
                            }
                            else
                            {
                                if (String.IsNullOrEmpty(tenduong))
                                {
                                    HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AF") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_35")));
                                    hasError = 2;
                                }
                            }
                        }

                        //Nơi nhận

                        String nn_ma_tinh = values[22];
                        // Second address fields, read from the same positions as in the tax-code
                        // mode.
                        String nn_ten_tinh = values[23];
                        String nn_ma_huyen = values[24];
                        String nn_ten_huyen = values[25];
                        String nn_ma_xa = values[26];
                        String nn_ten_xa = values[27];
                        String nn_sonha = values[28];
                        // In this mode the second address is required. A blank one marks AG, AI
                        // and AM together.
                        if (!String.IsNullOrEmpty(nn_ma_tinh + nn_ma_huyen + nn_sonha ))
                        {

                            // When at least one of the code or house fields is filled, the checks
                            // match the tax-code mode, except that "other" codes are accepted (see
                            // below).
                            if (String.IsNullOrEmpty(nn_ma_tinh))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AG") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_56")));
                                hasError = 2;
                            }
                            // An "other" code is accepted here rather than rejected, and the name
                            // checks are skipped for it.
                            if (String.IsNullOrEmpty(nn_ma_huyen) && !nn_ten_tinh.Equals("5050307"))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_59")));
                                hasError = 2;
                            }
                            else if (nn_ma_huyen.Trim() != KHAC)
                            {
                                // For a non-"other" district code, the paired name in values[23]
                                // must be filled. Otherwise AI gets E_32.
                                if (String.IsNullOrEmpty(nn_ten_tinh))
                                {
                                    HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_32")));
                                    hasError = 2;
                                }
                            }
                            // The house field accepts "Khác" in this mode. Only an empty value or
                            // a missing name for a real code is marked.
                            if (String.IsNullOrEmpty(nn_sonha))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_57")));
                                hasError = 2;
                            }
                            else if (nn_sonha.Trim() != KHAC)
                            {
                                if (String.IsNullOrEmpty(nn_ten_xa))
                                {
                                    HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_34")));
                                    hasError = 2;
                                }
                            }

                            // The cross-check still runs when a code is "Khác". It then receives
                            // the name as left in the model, which removeMaKhac blanks only after
                            // this loop.
                            if (!GeneralFunctions.ValidateDiaBan2Cap(nn_ten_xa, nn_ten_huyen, nn_ten_tinh))
                            {
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_20")));
                                HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_20")));

                                hasError = 2;
                            }
                        }
                        else
                        {
                            // Uses the same three messages as the individual "missing" checks. For
                            // a blank second address, the user sees one mark on each of AG, AI and
                            // AM.
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AG") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_56")));
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AI") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_59")));
                            HTKKFile.SetNodeBackGroundPink(WS, dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("AM") - 1, HTKKFile.GetMessage(WS, GeneralFunctions.ArrayCellId("E_57")));
                            hasError = 2;
                        }
                    }
                }
                // Runs after every validation, whether or not errors were found. Names next to
                // "other" codes are blanked in both the grid and the model, so they are not saved.
                removeMaKhac(WS, sheet);
                // levelWarning is only read, never written back. The outcome is visible only as
                // the color of the first tab.
                if (hasError == 2)
                    WS.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (hasError == 1)
                    WS.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    WS.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (System.Exception ex)
            {
                // Not rethrown. The caller gets no signal of a failure, unlike ButtonClick_0 and
                // AutoBindData_0, which rethrow.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Blanks the display name paired with any "other" code. Control type "100" pairs hold one
        /// level of place code and "101" the next. Each code cell's indexColumnSelectedValue gives
        /// the letter of its name column. Null tables are skipped.
        /// </summary>
        public void removeMaKhac(SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            //MA_KHAC or "Khac"
            foreach (HTKKCMCTableInfo table in sInfo.Tables)
            {
                // Skipping null entries lets a sheet with placeholder tables still be processed.
                if(table == null)
                {
                    continue;
                }
                //change MA_TINH to khac
                List<HTKKCMCTableCellInfo> cellMaTinh = table.RowsInfo.Cells.FindAll(x => x.Controltype == "100");
                // List.FindAll returns an empty list rather than null when nothing matches, so the
                // count test is what skips tables with no type "100" cells.
                if (cellMaTinh != null && cellMaTinh.Count > 0)
                {
                    foreach (HTKKCMCTableCellInfo cellTenTinh in cellMaTinh)
                    {
                        // Position of the code cell within RowValue, looked up by column, so a
                        // template with several code cells of the same type handles each pair
                        // separately.
                        int indexMaTinh = table.RowsInfo.Cells.FindIndex(x => x.Controltype == "100" && x.CellTemplate.ColIndex == cellTenTinh.CellTemplate.ColIndex);
                        // FindIndex returns -1 when no cell sits in the named column. Every type
                        // "100" cell's indexColumnSelectedValue must therefore name a column
                        // present in the row template, or the model write below throws.
                        int indexName = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == HTKKFile.ColumnLettersToIndex(cellTenTinh.indexColumnSelectedValue));

                        // Kept 1-based here, unlike isValidDuLieuTK, which subtracts 1 up front.
                        // The subtraction happens in the grid write instead. For example, a start
                        // of 43 and row offset 0 writes to grid row 42.
                        int dataRowIndexStart = table.Location.DataLocationTemplateRowStart;
                        for (int indexRow = 0; indexRow < table.RowsValues.Count; indexRow++)
                        {
                            // Exact comparison with no Trim, so a padded " Khác " is left alone
                            // here, while FinishImportExcel trims before comparing.
                            String val = table.RowsValues[indexRow].RowValue[indexMaTinh];
                            if (val == KHAC)
                            {
                                // The grid row is the 1-based start plus the row offset, minus 1.
                                // The model value is cleared too, so the next save sees an empty
                                // name.
                                sView.Cells[dataRowIndexStart + indexRow - 1, HTKKFile.ColumnLettersToIndex(cellTenTinh.indexColumnSelectedValue) - 1].Text = "";
                                table.RowsValues[indexRow].RowValue[indexName] = "";
                            }
                        }
                    }
                }

                //change MA_HUYEN to khac
                List<HTKKCMCTableCellInfo> cellMaHuyen = table.RowsInfo.Cells.FindAll(x => x.Controltype == "101");
                // Second pass for type "101" cells. It has the same lookups and row arithmetic as
                // the "100" pass; only the order of the model and grid writes differs, with the
                // same result.
                if (cellMaHuyen != null && cellMaHuyen.Count > 0)
                {
                    foreach (HTKKCMCTableCellInfo cellTenXa in cellMaHuyen)
                    {
                        // The code cell is matched by control type and column, so two "101" cells
                        // in different columns are handled independently.
                        int indexMaHuyen = table.RowsInfo.Cells.FindIndex(x => x.Controltype == "101" && x.CellTemplate.ColIndex == cellTenXa.CellTemplate.ColIndex);
                        int indexName = table.RowsInfo.Cells.FindIndex(x => x.CellTemplate.ColIndex == HTKKFile.ColumnLettersToIndex(cellTenXa.indexColumnSelectedValue));

                        int dataRowIndexStart = table.Location.DataLocationTemplateRowStart;
                        for (int indexRow = 0; indexRow < table.RowsValues.Count; indexRow++)
                        {
                            // Uses the same exact match as the first pass, with no trimming.
                            String val = table.RowsValues[indexRow].RowValue[indexMaHuyen];
                            if (val == KHAC)
                            {
                                table.RowsValues[indexRow].RowValue[indexName] = "";
                                sView.Cells[dataRowIndexStart + indexRow - 1, HTKKFile.ColumnLettersToIndex(cellTenXa.indexColumnSelectedValue) - 1].Text = "";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Row 3 / column 2 opens the schedule template. A click on G_8 or P_8 keeps the two boxes
        /// mutually exclusive. Each switch clears C and D on every data row, so a value typed in
        /// one mode cannot be saved under the other.
        /// </summary>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Exceptions are logged and then rethrown, so the caller sees any failure in a click
            // handler.
            try
            {
                // Bang ke
                if (idxRow == 3 && idxCol == 2)
                {
                    // The schedule button is checked before the sheet index, so this cell opens
                    // the template on whichever sheet is active.
                    ShowBangKe("Bang_Ke_05DK_TH.xls");
                }
                else
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    // Clicks on any sheet other than the first are otherwise ignored.
                    SheetView WS = winFpSpread.Sheets[0];
                    Boolean radio1 = Convert.ToBoolean(WS.Cells[CellId_G8[1], CellId_G8[0]].Value);
                    Boolean radio2 = Convert.ToBoolean(WS.Cells[CellId_P8[1], CellId_P8[0]].Value);

                    Boolean radio3 = radio1 ? true : radio2;

                    // CellId_G8 is {column, row}, so the row is compared with [1] and the column
                    // with [0].
                    if (idxRow == CellId_G8[1] && idxCol == CellId_G8[0])
                    {
                        // With G_8 unchecked, the form moves to tax-code entry: D is unlocked, and
                        // C is emptied and locked.
                        if (!radio1)
                        {
                            // P_8 is set to the opposite of G_8 here, which keeps exactly one mode
                            // box set.
                            WS.Cells[CellId_P8[1], CellId_P8[0]].Value = true;
                            // The bounds are 1-based, and each write subtracts 1. For example, a
                            // start of 43 with 3 rows touches grid rows 42, 43 and 44. Rows added
                            // to the grid but not yet in RowsValues are not covered.
                            for (int dataRowIndex = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart;
                                    dataRowIndex < ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart
                                            + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; dataRowIndex++)
                            {
                                // Both C and D are emptied, not just the column being locked.
                                // Switching modes discards names and tax codes already typed on
                                // every row.
                                WS.Cells[dataRowIndex - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                WS.Cells[dataRowIndex - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                WS.Cells[dataRowIndex - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                                WS.Cells[dataRowIndex - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Locked = true;
                            }
                        }
                        else
                        {
                            // The reverse switch: P_8 cleared, D emptied and locked, C emptied and
                            // unlocked for name entry.
                            WS.Cells[CellId_P8[1], CellId_P8[0]].Value = false;
                            for (int dataRowIndex = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart;
                                    dataRowIndex < ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart
                                            + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; dataRowIndex++)
                            {
                                WS.Cells[dataRowIndex - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                WS.Cells[dataRowIndex - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                WS.Cells[dataRowIndex - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                                WS.Cells[dataRowIndex - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Locked = false;
                            }
                        }
                    }
                    else if (idxRow == CellId_P8[1] && idxCol == CellId_P8[0])
                    {
                        // Mirrors the G_8 handler: an unchecked P_8 forces G_8 on, which locks D
                        // and unlocks C.
                        if (!radio2)
                        {
                            // Clicking P_8 drives G_8 to the opposite state, so both boxes stay in
                            // step whichever one the user clicks.
                            WS.Cells[CellId_G8[1], CellId_G8[0]].Value = true;

                            for (int dataRowIndex = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart;
                                    dataRowIndex < ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart
                                            + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; dataRowIndex++)
                            {
                                WS.Cells[dataRowIndex - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                WS.Cells[dataRowIndex - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                                WS.Cells[dataRowIndex - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                                WS.Cells[dataRowIndex - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Locked = false;
                            }
                        }
                        else
                        {
                            // G_8 is cleared, and the loop below gives the tax-code layout: D
                            // unlocked, C locked, both emptied.
                            WS.Cells[CellId_G8[1], CellId_G8[0]].Value = false;

                            for (int dataRowIndex = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart;
                                    dataRowIndex < ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart
                                            + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; dataRowIndex++)
                            {
                                WS.Cells[dataRowIndex - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = false;
                                WS.Cells[dataRowIndex - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                                WS.Cells[dataRowIndex - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Locked = true;
                                WS.Cells[dataRowIndex - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // throw ex rethrows the same exception object, but its stack trace now starts at
                // this method; the logged copy above keeps the full trace.
                throw ex;
            }
        }


        /// <summary>
        /// Copies the template to the temp folder (overwriting any earlier copy) and opens the copy
        /// with the associated program, so the installed template is never edited. Any failure is
        /// logged and shown as message 0433.
        /// </summary>
        private void ShowBangKe(String sFileName)
        {
            try
            {
                // Path.GetTempPath returns a path that ends with a separator, so plain
                // concatenation forms a valid file path.
                String tmpDirPath = Path.GetTempPath() + sFileName;
                // The source is read from the excel folder under the interface templates path. The
                // final true overwrites any earlier copy with the same name.
                System.IO.File.Copy(HTKKConfig.INTERFACE_TEMPLATES + "\\excel\\" + sFileName, tmpDirPath, true);

                // Opens the temp copy, so changes the user saves stay in the temp folder.
                System.Diagnostics.Process.Start(tmpDirPath);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Any failure to copy or open the file ends here, including a missing template.
                frmMessage miMsg = new frmMessage("0433", "3", "", "Thông báo");
                miMsg.ShowDialog();
            }
        }
        //B15
        public void PreBindData(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
                                    HTKKHeaderInfo HeaderInfo)
        {
        }

        //B14
        public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Exceptions are logged and rethrown, as in ButtonClick_0.
            try
            {
                // The header cells are filled from TTinChung on every bind, overwriting whatever
                // those cells held.
                SheetView WS = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheet0 = ToKhaiInfo.SheetInfos[0];

                // Drops a code prefix when the dash sits at position 4, e.g. "ABCD- Name" becomes
                // "Name". Any other format is shown whole.
                WS.Cells[GeneralFunctions.ArrayCellId(CellID_G35)[1], GeneralFunctions.ArrayCellId(CellID_G35)[0]].Value = TTinChung.tenCQTCapCuc.IndexOf("-") == 4 ? TTinChung.tenCQTCapCuc.Substring(6) : TTinChung.tenCQTCapCuc;
                // The code and name are written to neighboring cells: F_35 and G_35 for the first
                // authority, S_35 and T_35 for the second.
                WS.Cells[GeneralFunctions.ArrayCellId("F_35")[1], GeneralFunctions.ArrayCellId("F_35")[0]].Value = TTinChung.maCQTCapCuc;
                WS.Cells[GeneralFunctions.ArrayCellId(CellID_T35)[1], GeneralFunctions.ArrayCellId(CellID_T35)[0]].Value = TTinChung.tenCQTQuanLy;
                WS.Cells[GeneralFunctions.ArrayCellId("S_35")[1], GeneralFunctions.ArrayCellId("S_35")[0]].Value = TTinChung.maCQTQuanLy;
                // WS1 is the same sheet object as WS. The two names are used interchangeably
                // below.
                SheetView WS1 = winFpSpread.Sheets[0];

                // The mode is taken from the G_8 value as stored in the grid at bind time, and P_8
                // is derived from it.
                Boolean radio1 = Convert.ToBoolean(WS1.Cells[CellId_G8[1], CellId_G8[0]].Value);
                Boolean radio2 = !radio1;

                Boolean radio3 = radio1 ? true : radio2;

                // Unlike ButtonClick_0, this only locks the unused column of the current mode. The
                // cells in use keep their lock state, and no entered values are cleared except
                // column C in tax-code mode.
                if (!radio1)
                {
                    // In tax-code mode, P_8 is set and C is emptied and locked on every model row.
                    // D's lock state is left as it is.
                    WS1.Cells[CellId_P8[1], CellId_P8[0]].Value = true;
                    for (int dataRowIndex = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart;
                            dataRowIndex < ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart
                                    + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; dataRowIndex++)
                    {
                        WS1.Cells[dataRowIndex - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                        WS1.Cells[dataRowIndex - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Locked = true;
                    }
                }
                else
                {
                    // In name mode, P_8 is cleared and only D is locked. Its text is kept, unlike
                    // in ButtonClick_0.
                    WS1.Cells[CellId_P8[1], CellId_P8[0]].Value = false;
                    for (int dataRowIndex = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart;
                            dataRowIndex < ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart
                                    + ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; dataRowIndex++)
                    {
                        WS1.Cells[dataRowIndex - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Locked = true;
                    }
                }

                // radio2 is the negation of radio1, so this writes G_8 back as the boolean that
                // was read at the top of the method.
                if (!radio2)
                {
                    WS1.Cells[CellId_G8[1], CellId_G8[0]].Value = true;
                }
                else
                {
                    WS1.Cells[CellId_G8[1], CellId_G8[0]].Value = false;
                }

                // The loop counter is the 1-based grid row. The model row is recovered by
                // subtracting the template start, so offset 0 is the first model row.
                int dataRowIndex1 = sheet0.Tables[0].Location.DataLocationTemplateRowStart;
                for (; dataRowIndex1 < sheet0.Tables[0].Location.DataLocationTemplateRowStart + sheet0.Tables[0].RowsValues.Count; dataRowIndex1++)
                {

                    // Nationality comes from the model's values[5], while CellChange_0 reads the
                    // grid text in column L. The two agree only when the grid and model are in
                    // sync.
                    String quoctich = sheet0.Tables[0].RowsValues[dataRowIndex1 - sheet0.Tables[0].Location.DataLocationTemplateRowStart].RowValue[5];
                    // The O flag can be set only for Vietnamese rows.
                    if (VIETNAM.Equals(quoctich))
                    {
                        // Locks only. The O flag value itself is not changed at bind time.
                        WS.Cells[dataRowIndex1 - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    }
                    else
                    {
                        WS.Cells[dataRowIndex1 - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    }


                    // values[35] is the O flag. A missing or unparsable value counts as false.
                    Boolean isForeign = ConvertHelpers.ToBoolOrDefault(sheet0.Tables[0].RowsValues[dataRowIndex1 - sheet0.Tables[0].Location.DataLocationTemplateRowStart].RowValue[35], false);
                    // A Vietnamese row without the O flag uses the ID number in Q, and T, U, V and
                    // AP stay locked. Every other row uses T, U, V and AP, and Q is locked.
                    // CellChange_0 applies the same split.
                    if (VIETNAM.Equals(quoctich) && !isForeign)
                    {
                        WS.Cells[dataRowIndex1 - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = false;

                        WS.Cells[dataRowIndex1 - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = true;
                        WS.Cells[dataRowIndex1 - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Locked = true;
                        WS.Cells[dataRowIndex1 - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        WS.Cells[dataRowIndex1 - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Locked = true;
                    }
                    else
                    {

                        // For non-Vietnamese rows, or Vietnamese rows with the O flag set, the ID
                        // number in Q is locked and the alternate ID columns are opened.
                        WS.Cells[dataRowIndex1 - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = true;

                        WS.Cells[dataRowIndex1 - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = false;
                        WS.Cells[dataRowIndex1 - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Locked = false;
                        WS.Cells[dataRowIndex1 - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        WS.Cells[dataRowIndex1 - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Locked = false;
                    }

                }

            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// iRow and iCol are 1-based here: column 13 is M and 15 is O, and row r is addressed as r
        /// - 1.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            long iRow, long iCol)
        {
            // Exceptions are logged and swallowed, so a failed cell-change handler does not
            // interrupt editing.
            try
            {
                SheetView WS = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[0];
                int r = 1;
                string quoctich;

                // The row is narrowed to int once and reused as r for every row address below.
                r = (int)iRow;

                reloadGiayToTuyThan(winFpSpread, iCol, iRow);


                // Rows from 43 onward only, and only after a manual edit. Changing M or AF there
                // can clear the address cells.
                if (isChangeByForm && iRow >= 43)
                {
                    //Khi sữa thủ công tỉnh quận huyện xã thì đổi theo tên hiển thị
                    if (iCol == 13 /* M */ || iCol == 32 /* AF */)
                    {
                        // reloadDiaChi clears isChangeByForm at its end. If the edit was in
                        // another column or above row 43, the flag stays set until a later M or AF
                        // change on row 43 or below runs that method.
                        reloadDiaChi(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);

                    }

                }


                // A nationality change resets the O flag to 0 for every row. It then unlocks O
                // only for Vietnamese rows, so the flag from a previous nationality never carries
                // over.
                if (iCol == 13 /* M */)
                {
                    // The trigger is column M, but the nationality is read from the text of column
                    // L on the same row.
                    quoctich = WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Text;
                    if (VIETNAM.Equals(quoctich))
                    {
                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                        // The flag is set to 0 in both branches, so the next block sees it as off.
                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Value = 0;
                    }
                    else
                    {
                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Value = 0;
                    }
                }


                // Changing the nationality or the O flag empties Q, T, U, V and AP and relocks
                // them by the same rule as AutoBindData_0. Any ID data already typed is lost.
                if (iCol == 13 /* M */ || iCol == 15 /* O */)
                {
                    // This block also runs for column M, right after the reset above, so it
                    // re-reads the nationality from L rather than reusing the earlier value.
                    quoctich = WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Text;


                    // Reads O after the reset above, so a nationality change always takes the
                    // "flag off" branch.
                    Boolean isForeign = ConvertHelpers.ToBoolOrDefault(WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Value, false);
                    if (VIETNAM.Equals(quoctich) && !isForeign)
                    {
                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = false;
                        // Only grid cells are cleared. The model row is updated through the grid's
                        // own binding, not by this method.
                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Value = "";

                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = true;
                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Value = "";

                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Locked = true;
                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = "";

                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = true;
                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value = "";

                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Locked = true;
                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Value = "";
                    }
                    else
                    {

                        // For non-Vietnamese rows, or rows with the O flag on, Q is locked and
                        // emptied, and T, U, V and AP are opened but also emptied.
                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Locked = true;
                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("Q") - 1].Value = "";

                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = false;
                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Value = "";

                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Locked = false;
                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = "";

                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Locked = false;
                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value = "";

                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Locked = false;
                        WS.Cells[r - 1, HTKKFile.ColumnLettersToIndex("AP") - 1].Value = "";
                    }
                }

            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        /// <summary>
        /// The row and column arguments are ignored. Typing in any cell, not only address cells,
        /// sets the flag.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            long iRow, long iCol)
        {
            try
            {
                // Marks the next CellChange_0 as caused by typing.
                isChangeByForm = true;
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //Visibale change for column
        public void reloadDiaChi(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // The flag reset after the catch runs whether or not an exception was logged, because
            // the catch swallows every exception.
            try
            {
                SheetView WS = winFpSpread.Sheets[0];
                String val;
                //Khi sữa xã thì clear text
                if (iCol == 13 /* M */)
                {
                    // On a column M change, the text in L is examined. Only a non-empty value
                    // other than "VN" triggers clearing, so an empty L or "VN" leaves the address
                    // as it is.
                    val = WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Text;
                    if (!HTKKFormater.isNullString(val) && val != VIETNAM)
                    {
                        // Clears all 18 consecutive columns X through AO, covering both address
                        // blocks on the row.
                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("X") - 1].Value = "";
                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("Y") - 1].Value = "";

                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = "";
                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AA") - 1].Value = "";

                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AB") - 1].Value = "";
                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AC") - 1].Value = "";

                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AD") - 1].Value = "";
                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AE") - 1].Value = "";

                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AF") - 1].Value = "";
                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AG") - 1].Value = "";

                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AH") - 1].Value = "";
                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AI") - 1].Value = "";

                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value = "";
                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AK") - 1].Value = "";

                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = "";
                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AM") - 1].Value = "";


                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = "";
                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AO") - 1].Value = "";
                    }
                }

                if (iCol == 32 /*AF*/)
                {
                    // On a column AF change, the text in AE is examined with the same non-empty,
                    // not-"VN" test.
                    val = WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AE") - 1].Text;

                    if (!HTKKFormater.isNullString(val) && val != VIETNAM)
                    {
                        // Clears X to AO except AE and AF, so the value just edited and the cell
                        // it was compared with survive.
                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("X") - 1].Value = "";
                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("Y") - 1].Value = "";

                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("Z") - 1].Value = "";
                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AA") - 1].Value = "";

                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AB") - 1].Value = "";
                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AC") - 1].Value = "";

                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AD") - 1].Value = "";

                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AG") - 1].Value = "";

                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AH") - 1].Value = "";
                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AI") - 1].Value = "";


                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AJ") - 1].Value = "";
                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AK") - 1].Value = "";

                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AL") - 1].Value = "";
                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AM") - 1].Value = "";

                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AN") - 1].Value = "";
                        WS.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("AO") - 1].Value = "";
                    }
                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            // Reset here, rather than in CellChange_0, so that address clearing follows at most
            // one reloadDiaChi call per manual edit.
            isChangeByForm = false;
        }

        public void reloadGiayToTuyThan(FarPoint.Win.Spread.FpSpread winFpSpread, long iCol, long iRow)
        {
        }

        //B16
        public void FinishImportExcel(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Exceptions are logged and swallowed, so a problem in one row stops the rest of the
            // rows without telling the caller.
            try
            {
                //get table
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[0];
                // Only the first table of the first sheet is adjusted after import.
                HTKKCMCTableInfo table = sheet.Tables[0];

                //get sheet view
                SheetView WS = winFpSpread.Sheets[0];
                // P_8 checked means tax-code mode, so the imported name column C is emptied.
                Boolean checkRadio1 = Convert.ToBoolean(WS.Cells[CellId_P8[1], CellId_P8[0]].Value);
                //process on datatable
                for (int indexRow = 0; indexRow < table.RowsValues.Count; indexRow++)
                {
                    //set MST = null if radio is database.

                    if (checkRadio1)
                    {
                        // Tax-code mode: the imported name in C is dropped from the grid. Name
                        // mode, in the else branch, drops the imported tax code in D. The model
                        // values are not changed here.
                        WS.Cells[table.Location.DataLocationTemplateRowStart + indexRow - 1, HTKKFile.ColumnLettersToIndex("C") - 1].Text = "";
                    }
                    else
                    {
                        WS.Cells[table.Location.DataLocationTemplateRowStart + indexRow - 1, HTKKFile.ColumnLettersToIndex("D") - 1].Text = "";
                    }


                    // Same O-column lock rule as AutoBindData_0, based on the model's values[5].
                    // The O value itself is kept.
                    string quoctich = table.RowsValues[indexRow].RowValue[5];
                    if (VIETNAM.Equals(quoctich))
                    {
                        WS.Cells[table.Location.DataLocationTemplateRowStart + indexRow - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    }
                    else
                    {
                        WS.Cells[table.Location.DataLocationTemplateRowStart + indexRow - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    }

                    //clear string khac
                    String[] cellsValues = table.RowsValues[indexRow].RowValue.ToArray();

                    // These are 1-based column numbers, and each write below subtracts 1.
                    int columnAC = HTKKFile.ColumnLettersToIndex("AC");
                    int columnAA = HTKKFile.ColumnLettersToIndex("AA");
                    int columnY = HTKKFile.ColumnLettersToIndex("Y");
                    int columnAL = HTKKFile.ColumnLettersToIndex("AL");
                    int columnAJ = HTKKFile.ColumnLettersToIndex("AJ");
                    int columnAH = HTKKFile.ColumnLettersToIndex("AH");

                    // "Other" codes are read from values 15, 17 and 19 for the first address and
                    // 24, 26 and 28 for the second. For each match the name in the column before
                    // it (AC, AA, Y, AL, AJ, AH) is blanked.
                    String maTinhTT = cellsValues[15];

                    // The values are taken from the model row as imported, not from the grid.
                    String maHuyenTT = cellsValues[17];

                    String maXaTT = cellsValues[19];

                    // Trim is applied before comparing, so " Khác " also counts as "other" here,
                    // unlike in removeMaKhac.
                    if (maXaTT.Trim().Equals(KHAC))
                    {
                        WS.Cells[table.Location.DataLocationTemplateRowStart + indexRow - 1, columnAC - 1].Text = "";
                    }
                    if (maHuyenTT.Trim().Equals(KHAC))
                    {
                        WS.Cells[table.Location.DataLocationTemplateRowStart + indexRow - 1, columnAA - 1].Text = "";
                    }

                    // Each "other" code blanks exactly one name cell. A row with all three codes
                    // set to "Khác" loses AC, AA and Y.
                    if (maTinhTT.Trim().Equals(KHAC))
                    {
                        WS.Cells[table.Location.DataLocationTemplateRowStart + indexRow - 1, columnY - 1].Text = "";
                    }

                    // Same pattern for the second address: values 24, 26 and 28 control AH, AJ and
                    // AL.
                    string nn_ma_tinh = cellsValues[24];

                    string nn_ma_huyen = cellsValues[26];

                    string nn_ma_xa = cellsValues[28];

                    // Only grid text is cleared. The matching model names are blanked later by
                    // removeMaKhac during validation.
                    if (nn_ma_xa.Trim().Equals(KHAC))
                    {
                        WS.Cells[table.Location.DataLocationTemplateRowStart + indexRow - 1, columnAL - 1].Text = "";
                    }
                    if (nn_ma_huyen.Trim().Equals(KHAC))
                    {
                        WS.Cells[table.Location.DataLocationTemplateRowStart + indexRow - 1, columnAJ - 1].Text = "";
                    }

                    if (nn_ma_tinh.Trim().Equals(KHAC))
                    {
                        WS.Cells[table.Location.DataLocationTemplateRowStart + indexRow - 1, columnAH - 1].Text = "";
                    }



                }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //Gán số định danh vào ct13 khi mã số thuế còn trống
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            // Exceptions are logged and rethrown, so a failed export step reaches the caller.
            try
            {
                // An XPath that starts with // searches from the document root, so every matching
                // list element in the whole document is processed, wherever xmlNode sits.
                String strTextCtiu1 = "//CTieuTKhaiChinh/DSachCNDangkyMST";

                // Both child names are resolved relative to each matching element, so only direct
                // children are read.
                String strTextCtiu2 = "ct13";
                String strTextCtiu3 = "soDinhDanh";

                XmlNodeList odesl = null;
                String soDinhDanh, msThue;
                // Elements missing either child are skipped below and left untouched.
                odesl = xmlNode.SelectNodes(strTextCtiu1);
                if (odesl != null && odesl.Count > 0)
                    foreach (XmlNode onde in odesl)
                        if (onde.SelectSingleNode(strTextCtiu2) != null && onde.SelectSingleNode(strTextCtiu3) != null)
                        {
                            // InnerText returns the concatenated text, so a child containing only
                            // whitespace is not empty and counts as filled.
                            soDinhDanh = onde.SelectSingleNode(strTextCtiu3).InnerText;
                            msThue = onde.SelectSingleNode(strTextCtiu2).InnerText;

                            // Example: ct13 empty and soDinhDanh holding 12 digits gives ct13
                            // those 12 digits. A non-empty ct13 is never replaced.
                            if (String.IsNullOrEmpty(msThue) && !String.IsNullOrEmpty(soDinhDanh))
                            {
                                // Only the XML is changed. The sheet and model keep the empty tax
                                // code.
                                onde.SelectSingleNode(strTextCtiu2).InnerText = soDinhDanh;
                            }
                        }
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Rethrown after logging, so the caller can stop the export.
                throw ex;
            }
        }

        //B17 import xml
        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Works on grid text, not on the model.
                SheetView WS = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                // Converted to 0-based once, so grid rows below are start plus offset.
                int dataRowIndexStart = table.Location.DataLocationTemplateRowStart - 1;
                for (int indexRow = 0; indexRow < table.RowsValues.Count; indexRow++)
                {
                    // Q is read from the displayed text of each row that exists in the model.
                    string soCMTND = WS.Cells[dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("Q") - 1].Text;
                    if (!string.IsNullOrEmpty(soCMTND))
                    {
                        // When Q holds a value, only T is emptied. U, V and the model stay as
                        // imported.
                        WS.Cells[dataRowIndexStart + indexRow, HTKKFile.ColumnLettersToIndex("T") - 1].Text = "";
                    }
                }
                
            }
            catch (System.Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Rethrown after logging, so the import caller sees the failure.
                throw ex;
            }
        }

    }
}
