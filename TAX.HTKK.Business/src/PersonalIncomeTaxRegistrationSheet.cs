/*
 * Runs one Spread worksheet whose first table holds one entry per row and whose second table is
 * hidden, setting cell locks and checkbox states after binding and after imports. It reacts to
 * clicks and edits, marks failing cells pink with message texts read from the workbook's last
 * sheet, and patches exported XML. The checkboxes at K4 and O4 are kept opposite to each other and
 * decide which of columns C and D must be filled. An edit flows from CellEditchange_0, which sets
 * isChangeByForm, into CellChange_0, which lets reloadDiaChi empty the address cells only while
 * that flag is set; reloadDiaChi then clears it. Sheet cells are addressed by 1-based column and
 * row numbers reduced by one, while validation reads the same data by fixed positions in each
 * row's RowValue array.
 */
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Control;
namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds per-instance state (isChangeByForm) that links CellEditchange_0, CellChange_0 and
    /// reloadDiaChi, so the same instance must receive those calls for edit-driven address clearing
    /// to happen.
    /// </summary>
    public class PersonalIncomeTaxRegistrationSheet
    {
        #region "Private Function"
        /// <summary>
        /// Validates every entered row of the first table on sheet 0. It first removes old
        /// validation marks, then marks each failing cell pink with a message and raises the
        /// warning level to 2. The starting level is read from levelWarning[0], but that dictionary
        /// is only read: the outcome shows up only as the colour of the first tab. Any exception is
        /// logged and swallowed, so the tab colour may stay unchanged.
        /// </summary>
        public void isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int levelWarningCurrentSheet = 0;
                // TryGetValue leaves 0 when key 0 is absent, so a missing entry means no prior
                // warning. A stored 1, which no check below raises, still ends as a yellow tab
                // when no errors are found.
                levelWarning.TryGetValue(0, out levelWarningCurrentSheet);
                // Sheet 0 and SheetInfos[0] are used as a pair: the table layout in sheetInfo
                // describes the cells of sView.
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // Message texts live in column E of the last sheet, and msgN comes from row index
                // N + 3. So msg11 is row index 14 and msg68 is row index 71; inserting rows in
                // that sheet shifts every message.
                var mMsg = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1];
                string msg11 = mMsg.Cells[14, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg12 = mMsg.Cells[15, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg13 = mMsg.Cells[16, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg14 = mMsg.Cells[17, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg15 = mMsg.Cells[18, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg16 = mMsg.Cells[19, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg17 = mMsg.Cells[20, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg18 = mMsg.Cells[21, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg19 = mMsg.Cells[22, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg20 = mMsg.Cells[23, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg21 = mMsg.Cells[24, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg22 = mMsg.Cells[25, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg23 = mMsg.Cells[26, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg24 = mMsg.Cells[27, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg25 = mMsg.Cells[28, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg26 = mMsg.Cells[29, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg27 = mMsg.Cells[30, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg28 = mMsg.Cells[31, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg29 = mMsg.Cells[32, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg30 = mMsg.Cells[33, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg31 = mMsg.Cells[34, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg32 = mMsg.Cells[35, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg33 = mMsg.Cells[36, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg34 = mMsg.Cells[37, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg35 = mMsg.Cells[38, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg36 = mMsg.Cells[39, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg37 = mMsg.Cells[40, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg38 = mMsg.Cells[41, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg39 = mMsg.Cells[42, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg40 = mMsg.Cells[43, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg41 = mMsg.Cells[44, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg42 = mMsg.Cells[45, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg43 = mMsg.Cells[46, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg44 = mMsg.Cells[47, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg45 = mMsg.Cells[48, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg46 = mMsg.Cells[49, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg47 = mMsg.Cells[50, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg48 = mMsg.Cells[51, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg49 = mMsg.Cells[52, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg50 = mMsg.Cells[53, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg51 = mMsg.Cells[54, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg52 = mMsg.Cells[55, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg53 = mMsg.Cells[56, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg54 = mMsg.Cells[57, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg55 = mMsg.Cells[58, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg56 = mMsg.Cells[59, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg57 = mMsg.Cells[60, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg58 = mMsg.Cells[61, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg59 = mMsg.Cells[62, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg60 = mMsg.Cells[63, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg61 = mMsg.Cells[64, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg62 = mMsg.Cells[65, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg63 = mMsg.Cells[66, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg64 = mMsg.Cells[67, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg65 = mMsg.Cells[68, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg66 = mMsg.Cells[69, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg67 = mMsg.Cells[70, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msg68 = mMsg.Cells[71, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // K4 decides which identity column is mandatory. When ticked, name C is required
                // and D is only checked if filled; when clear, C must be empty and D is required.
                // The same flag also makes several address fields and AL mandatory.
                bool khong_rong_toan_bo = ConvertHelpers.ToBoolOrDefault(sView.Cells[CellId_K4[1], CellId_K4[0]].Value, false);
                string mst_tchuc = TTinChung.mst;

                for (int d = 0; d < sheetInfo.Tables.Count; d++)
                {
                    // Only table 0 is validated; the loop stops before table 1, whose rows the
                    // bind and XML import steps hide.
                    if (d == 1) // BHXH đã xuất
                    {
                        break;
                    }
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[d];
                    HTKKCMCDataLocation dataLocation = tableInfo.Location;
                    // DataLocationTemplateRowStart is 1-based, so subtracting one lets iStartRow +
                    // row address Cells directly. With a start of 10, data row 0 maps to sheet row
                    // index 9.
                    int iStartRow = dataLocation.DataLocationTemplateRowStart - 1;
                    List<HTKKCMCRowValue> tableRowValues = tableInfo.RowsValues;
                    HTKKCMCRowInfo RowInfo = tableInfo.RowsInfo;
                    Dictionary<string, string> Key = new Dictionary<string, string>();
                    for (int row = 0; row < tableRowValues.Count; row++)
                    {
                        string[] arrColKeyValues = tableRowValues[row].RowValue.ToArray();
                        // Old marks are removed on every row, including rows skipped below, so a
                        // row emptied since the last run loses its pink cells.
                        HTKKFile.RemoveValidate(sView, iStartRow + row, idxColC - 1, false);
                        HTKKFile.RemoveValidate(sView, iStartRow + row, idxColD - 1, false);
                        HTKKFile.RemoveValidate(sView, iStartRow + row, idxColG - 1, false);
                        HTKKFile.RemoveValidate(sView, iStartRow + row, idxColH - 1, false);
                        HTKKFile.RemoveValidate(sView, iStartRow + row, idxColL - 1, false);
                        HTKKFile.RemoveValidate(sView, iStartRow + row, idxColM - 1, false);
                        HTKKFile.RemoveValidate(sView, iStartRow + row, idxColN - 1, false);
                        HTKKFile.RemoveValidate(sView, iStartRow + row, idxColQ - 1, false);
                        HTKKFile.RemoveValidate(sView, iStartRow + row, idxColR - 1, false);
                        HTKKFile.RemoveValidate(sView, iStartRow + row, idxColS - 1, false);
                        HTKKFile.RemoveValidate(sView, iStartRow + row, idxColT - 1, false);
                        HTKKFile.RemoveValidate(sView, iStartRow + row, idxColU - 1, false);
                        HTKKFile.RemoveValidate(sView, iStartRow + row, idxColV - 1, false);
                        HTKKFile.RemoveValidate(sView, iStartRow + row, idxColW - 1, false);
                        HTKKFile.RemoveValidate(sView, iStartRow + row, idxColAL - 1, false);
                        HTKKFile.RemoveValidate(sView, iStartRow + row, idxColAM - 1, false);

                        // Columns I, J, K, O, X, Y, Z and AA are only cleared for table 0, which
                        // is also the only table whose fields are checked below.
                        if (d == 0)
                        {
                            HTKKFile.RemoveValidate(sView, iStartRow + row, idxColI - 1, false);
                            HTKKFile.RemoveValidate(sView, iStartRow + row, idxColJ - 1, false);
                            HTKKFile.RemoveValidate(sView, iStartRow + row, idxColK - 1, false);
                            HTKKFile.RemoveValidate(sView, iStartRow + row, idxColO - 1, false);
                            HTKKFile.RemoveValidate(sView, iStartRow + row, idxColX - 1, false);
                            HTKKFile.RemoveValidate(sView, iStartRow + row, idxColY - 1, false);
                            HTKKFile.RemoveValidate(sView, iStartRow + row, idxColZ - 1, false);
                            HTKKFile.RemoveValidate(sView, iStartRow + row, idxColAA - 1, false);
                        }
                        // Bỏ qua dòng không nhập
                        bool skip = true;
                        // A row is skipped only when every value from position 1 onward equals its
                        // template default. Position 0 is never compared, so a value there alone
                        // does not make a row count as entered.
                        for (int idxCol = 1; idxCol < arrColKeyValues.Length; idxCol++)
                        {
                            if (!arrColKeyValues[idxCol].Equals(RowInfo.Cells[idxCol].DefaultValue))
                            {
                                skip = false;
                                break;
                            }
                        }
                        if (skip)
                        {
                            continue;
                        }
                        // Values are read by position in RowValue, not by column letter, so a
                        // field's read index and the column passed to SetNodeBackGroundPink can
                        // differ. For example, position 11 is marked in column Q.
                        if (d == 0)
                        {
                            //1/ C 
                            string colC_ho_ten = arrColKeyValues[1];
                            // With K4 ticked an empty name fails with msg11; with K4 clear a
                            // filled name fails with msg53.
                            if (khong_rong_toan_bo)
                            {
                                if (string.IsNullOrEmpty(colC_ho_ten))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColC - 1, msg11, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(colC_ho_ten))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColC - 1, msg53, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                            }

                            //2/ colD_mst
                            string colD_mst = arrColKeyValues[2];
                            if (khong_rong_toan_bo)
                            {
                                if (!string.IsNullOrEmpty(colD_mst))
                                {
                                    // With K4 ticked an empty D passes. A filled D must pass
                                    // CheckMaSoThueCCCD before the own-code and duplicate tests
                                    // run.
                                    if (!ValidateBase.CheckMaSoThueCCCD(colD_mst))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColD - 1, msg15, 0);
                                        levelWarningCurrentSheet = 2;
                                    }
                                    else
                                    {
                                        // The count includes the current row, so cnt > 1 means at
                                        // least one other row holds exactly the same string. The
                                        // own-code test is checked first, so a value equal to
                                        // TTinChung.mst is reported with msg61 even if it is also
                                        // duplicated.
                                        int cnt = tableInfo.RowsValues.Count(p => p.RowValue[2].Equals(colD_mst));
                                        // Hyphens are removed only for the comparison with
                                        // TTinChung.mst; for example, a D value of 0101-23 matches
                                        // an mst of 010123.
                                        if (colD_mst.Replace("-", "").Equals(TTinChung.mst))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColD - 1, msg61, 0);
                                            levelWarningCurrentSheet = 2;
                                        }
                                        else if (cnt > 1)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColD - 1, msg62, 0);
                                            levelWarningCurrentSheet = 2;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With K4 clear the order is: empty gives msg54, a failed format
                                // check gives msg55, then the same own-code (msg61) and duplicate
                                // (msg62) tests as above.
                                if (string.IsNullOrEmpty(colD_mst))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColD - 1, msg54, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                                else if (!ValidateBase.CheckMaSoThueCCCD(colD_mst))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColD - 1, msg55, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                                else
                                {
                                    int cnt = tableInfo.RowsValues.Count(p => p.RowValue[2].Equals(colD_mst));
                                    if (colD_mst.Replace("-", "").Equals(TTinChung.mst))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColD - 1, msg61, 0);
                                        levelWarningCurrentSheet = 2;
                                    }
                                    else if (cnt > 1)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColD - 1, msg62, 0);
                                        levelWarningCurrentSheet = 2;
                                    }
                                }
                            }


                            // colG_ngày chuyển tới
                            string colG_ngay_chuyen_toi = arrColKeyValues[3];
                            // The code treats DateTime.MinValue from ConvertToDateTime as a value
                            // that did not parse as dd/MM/yyyy, so the empty test must come first.
                            // Empty gives msg12, unparsable gives msg13, and a date after the
                            // current clock time gives msg14. For example, 31/02/2024 is not a
                            // real date and is reported with msg13.
                            DateTime dNgayChuyenToi = ConvertHelpers.ConvertToDateTime(colG_ngay_chuyen_toi, "dd/MM/yyyy");
                            if (string.IsNullOrEmpty(colG_ngay_chuyen_toi))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColG - 1, msg12, 0);
                                levelWarningCurrentSheet = 2;
                            }
                            else if (dNgayChuyenToi == DateTime.MinValue)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColG - 1, msg13, 0);
                                levelWarningCurrentSheet = 2;
                            }
                            else if (dNgayChuyenToi > DateTime.Now)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColG - 1, msg14, 0);
                                levelWarningCurrentSheet = 2;
                            }

                            // colH_Tệp đính kèm khc
                            string colH_tep_dinh_kem = arrColKeyValues[4];
                            // Position 4, marked in column H, is required on every entered row
                            // regardless of K4.
                            if (string.IsNullOrEmpty(colH_tep_dinh_kem))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColH - 1, msg16, 0);
                                levelWarningCurrentSheet = 2;
                            }

                            // colK_cmcc
                            string colI_cmcc = arrColKeyValues[5];
                            string colK_cmcc = arrColKeyValues[7];
                            string colAB_ma_quoc_gia = arrColKeyValues[22];
                            if (string.IsNullOrEmpty(colK_cmcc))
                            {
                                if (!ConvertHelpers.ToBoolOrDefault(colI_cmcc, false) && colAB_ma_quoc_gia.Equals(VIETNAM))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColK - 1, msg18, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                            }
                            else
                            {
                                if (colK_cmcc.Length != 12)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColK - 1, msg57, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                                else
                                {
                                    if (!HTKKFormater.IsNumber(colK_cmcc))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColK - 1, msg58, 0);
                                        levelWarningCurrentSheet = 2;
                                    }
                                }
                            }
                            // colM_quoc tịch
                            string colM_quoc_tich = arrColKeyValues[8];
                            if ((colAB_ma_quoc_gia != VIETNAM || (colAB_ma_quoc_gia == VIETNAM && ConvertHelpers.ToBoolOrDefault(colI_cmcc, false))) && string.IsNullOrEmpty(colM_quoc_tich))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColM - 1, msg64, 0);
                                levelWarningCurrentSheet = 2;
                            }
                            // colN_Ngày cấp
                            string colN_ngay_cap = arrColKeyValues[9];
                            // The first two branches only fire under the same country condition as
                            // M. The future-date test applies to every row, but a failed parse
                            // yields MinValue, so it never fires on an unparsable date.
                            DateTime dNgayCap = ConvertHelpers.ConvertToDateTime(colN_ngay_cap, "dd/MM/yyyy");
                            if (string.IsNullOrEmpty(colN_ngay_cap) && (!colAB_ma_quoc_gia.Equals(VIETNAM) || (colAB_ma_quoc_gia == VIETNAM && ConvertHelpers.ToBoolOrDefault(colI_cmcc, false))))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColN - 1, msg19, 0);
                                levelWarningCurrentSheet = 2;
                            }
                            else if (dNgayCap == DateTime.MinValue && (!colAB_ma_quoc_gia.Equals(VIETNAM) || (colAB_ma_quoc_gia == VIETNAM && ConvertHelpers.ToBoolOrDefault(colI_cmcc, false))))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColN - 1, msg20, 0);
                                levelWarningCurrentSheet = 2;
                            }
                            else if (dNgayCap > DateTime.Now)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColN - 1, msg21, 0);
                                levelWarningCurrentSheet = 2;
                            }
                            else if (!string.IsNullOrEmpty(colG_ngay_chuyen_toi) && dNgayCap != DateTime.MinValue)
                            {
                                if (dNgayChuyenToi != DateTime.MinValue && dNgayChuyenToi >= dNgayCap)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColN - 1, msg60, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                            }
                            // colO_Nơi cấp
                            string colO_noi_cap = arrColKeyValues[10];
                            // O follows the same country condition as M and N.
                            if (string.IsNullOrEmpty(colO_noi_cap) && (!colAB_ma_quoc_gia.Equals(VIETNAM) || (colAB_ma_quoc_gia == VIETNAM && ConvertHelpers.ToBoolOrDefault(colI_cmcc, false))))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColO - 1, msg22, 0);
                                levelWarningCurrentSheet = 2;
                            }

                            // colT_Tỉnh TP
                            string colQ_S_tinhtp_name = arrColKeyValues[14];
                            string colR_S_tinhtp_ma = arrColKeyValues[27];
                            string colQ_ten_tinhtp_chuongtrinh = arrColKeyValues[13];
                            string colR_ma_tinhtp_chuongtrinh = arrColKeyValues[26];
                            string colS_dc_tinhtp_name = arrColKeyValues[12];
                            string colS_dc_tinhtp_ma = arrColKeyValues[25];
                            string colT_dc_tinhtp_name = arrColKeyValues[11];

                            // The province group is checked when K4 is ticked or when any of the
                            // names at positions 14, 13 and 11 is filled. Concatenating them is
                            // one emptiness test: "" + "" + "X" is non-empty.
                            if (khong_rong_toan_bo || !string.IsNullOrEmpty(colQ_S_tinhtp_name + colQ_ten_tinhtp_chuongtrinh + colT_dc_tinhtp_name))
                            {
                                if (string.IsNullOrEmpty(colQ_S_tinhtp_name))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColT - 1, msg23, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                                // Section ten_tinhtp_chuongtrinh
                                if (string.IsNullOrEmpty(colQ_ten_tinhtp_chuongtrinh))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColS - 1, msg26, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                                else
                                {
                                    // A missing code at position 27 is accepted when the name at
                                    // position 13 is KHAC.
                                    if (string.IsNullOrEmpty(colR_S_tinhtp_ma) && !colQ_ten_tinhtp_chuongtrinh.Equals(KHAC))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColS - 1, msg27, 0);
                                        levelWarningCurrentSheet = 2;
                                    }
                                }
                                // Section Q
                                if (string.IsNullOrEmpty(colT_dc_tinhtp_name))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColQ - 1, msg24, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                                else
                                {
                                    // Likewise, a missing code at position 25 is accepted when the
                                    // name at position 11 is KHAC.
                                    if (string.IsNullOrEmpty(colS_dc_tinhtp_ma) && !colT_dc_tinhtp_name.Equals(KHAC))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColQ - 1, msg29, 0);
                                        levelWarningCurrentSheet = 2;
                                    }
                                }

                                // mã tìm dc_Tp
                                if (!GeneralFunctions.ValidateDiaBan2Cap(colS_dc_tinhtp_ma, colR_ma_tinhtp_chuongtrinh, colR_S_tinhtp_ma))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColQ - 1, msg63, 0);
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColS - 1, msg63, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                            }
                            // colY_Quận huyện
                            string colY_S_quanhuyen_name = arrColKeyValues[18];
                            string colX_S_quanhuyen_ma = arrColKeyValues[30];
                            string colV_ten_quanhuyen_chuongtrinh = arrColKeyValues[17];
                            string colW_ma_quanhuyen_chuongtrinh = arrColKeyValues[29];
                            string colU_quanhuyen_name = arrColKeyValues[16];
                            string colU_quanhuyen_ma = arrColKeyValues[28];
                            string colW_T_quanhuyen_ma = arrColKeyValues[15];
                            // The district group mirrors the province group, with names at
                            // positions 18, 17 and 15 and codes at 30, 29 and 28. Here the KHAC
                            // comparisons trim the name first, so a value with a trailing space
                            // still counts as KHAC.
                            if (khong_rong_toan_bo || !string.IsNullOrEmpty(colY_S_quanhuyen_name + colV_ten_quanhuyen_chuongtrinh + colW_T_quanhuyen_ma))
                            {
                                // section X
                                if (string.IsNullOrEmpty(colY_S_quanhuyen_name))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColX - 1, msg30, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                                // section W
                                if (string.IsNullOrEmpty(colV_ten_quanhuyen_chuongtrinh))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColW - 1, msg33, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                                else
                                {
                                    if (colV_ten_quanhuyen_chuongtrinh.Trim() != KHAC && string.IsNullOrEmpty(colX_S_quanhuyen_ma))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColW - 1, msg27, 0);
                                        levelWarningCurrentSheet = 2;
                                    }
                                }
                                // section U
                                if (string.IsNullOrEmpty(colW_T_quanhuyen_ma))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColU - 1, msg31, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                                else
                                {
                                    if (colW_T_quanhuyen_ma.Trim() != KHAC && string.IsNullOrEmpty(colU_quanhuyen_ma))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColU - 1, msg29, 0);
                                        levelWarningCurrentSheet = 2;
                                    }
                                }
                                // tìm mã X_Y_Quận huyện
                                if (!GeneralFunctions.ValidateDiaBan2Cap(colU_quanhuyen_ma, colW_ma_quanhuyen_chuongtrinh, colX_S_quanhuyen_ma))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColU - 1, msg63, 0);
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColW - 1, msg63, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                            }

                            // colZ_phường xã
                            string colZ_S_phuongxa_name = arrColKeyValues[19];
                            // Positions 19 and 20 are required only when K4 is ticked, and are
                            // marked in columns Y and Z.
                            if (khong_rong_toan_bo)
                            {
                                if (string.IsNullOrEmpty(colZ_S_phuongxa_name))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColY - 1, msg34, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                            }
                            // colAA_so_nha_ngo_nha
                            string colAA_so_nha_ngo_nha = arrColKeyValues[20];
                            if (khong_rong_toan_bo)
                            {
                                if (string.IsNullOrEmpty(colAA_so_nha_ngo_nha))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColZ - 1, msg35, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                            }

                            // colAB_so_dien_thoai
                            string colAB_so_dien_thoai = arrColKeyValues[21];
                            // Position 21 is always required and is marked in AA. A filled value
                            // must pass CheckMaSoThueCCCD (msg37) and, with hyphens removed, must
                            // differ from TTinChung.mst (msg61).
                            if (string.IsNullOrEmpty(colAB_so_dien_thoai))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColAA - 1, msg36, 0);
                                levelWarningCurrentSheet = 2;
                            }
                            else
                            {
                                if (!ValidateBase.CheckMaSoThueCCCD(colAB_so_dien_thoai))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColAA - 1, msg37, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                                else if (colAB_so_dien_thoai.Replace("-", "").Equals(TTinChung.mst))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColAA - 1, msg61, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                            }

                            // colAL_Chi_tu_thang
                            string colAL_tu_thang = arrColKeyValues[32];
                            // AL and AM hold month/year text; prefixing 01/ turns MM/yyyy into a
                            // full dd/MM/yyyy date for parsing. So 05/2024 becomes 01/05/2024,
                            // while 13/2024 fails with msg66. AL is required only when K4 is
                            // ticked.
                            if (string.IsNullOrEmpty(colAL_tu_thang))
                            {
                                if (khong_rong_toan_bo)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColAL - 1, msg65, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                            }
                            else
                            {
                                if (!HTKKFormater.IsDateTime("01/" + colAL_tu_thang, "dd/MM/yyyy", out DateTime t1))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColAL - 1, msg66, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                            }

                            // colAM_Chi_den_thang

                            string colAM_den_thang = arrColKeyValues[33];
                            // AM may be empty; only a filled value is parsed, and a failure gives
                            // msg67.
                            if (string.IsNullOrEmpty(colAM_den_thang))
                            {
                            }
                            else
                            {
                                if (!HTKKFormater.IsDateTime("01/" + colAM_den_thang, "dd/MM/yyyy", out DateTime t3))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColAM - 1, msg67, 0);
                                    levelWarningCurrentSheet = 2;
                                }
                            }
                            // Both months are parsed again here, and the range test runs only when
                            // both parse. It compares year, then month: AL 05/2024 with AM 03/2024
                            // marks both cells with msg68, while equal months pass.
                            if (!string.IsNullOrEmpty(colAL_tu_thang) && !string.IsNullOrEmpty(colAM_den_thang))
                            {
                                if (HTKKFormater.IsDateTime("01/" + colAL_tu_thang, "dd/MM/yyyy", out DateTime t1) && HTKKFormater.IsDateTime("01/" + colAM_den_thang, "dd/MM/yyyy", out DateTime t2))
                                {
                                    if (t1.Year > t2.Year || (t1.Year == t2.Year && t1.Month > t2.Month))
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColAL - 1, msg68, 0);
                                        HTKKFile.SetNodeBackGroundPink(sView, iStartRow + row, idxColAM - 1, msg68, 0);
                                        levelWarningCurrentSheet = 2;
                                    }
                                }
                            }
                        }
                    }
                }

                // Because this runs after the checks, rows with a KHAC choice are validated before
                // their paired cells are emptied in both the sheet and RowValues.
                removeMaKhac(sView, sheetInfo);

                // Level 2 gives a pink first tab, level 1 yellow, anything else white. The checks
                // above only ever set 2, so 1 can only come from levelWarning[0].
                if (levelWarningCurrentSheet == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (levelWarningCurrentSheet == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so callers see a normal return even if
                // validation stopped part way.
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// For every table, finds combo cells whose Controltype is "100" or "101". For each row
        /// whose combo value equals KHAC, it empties the paired column named by
        /// indexColumnSelectedValue, both on the sheet and in RowValues. Null tables are skipped.
        /// </summary>
        public void removeMaKhac(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo)
        {
            foreach (HTKKCMCTableInfo tbInfo in sInfo.Tables)
            {
                if (tbInfo == null)
                {
                    continue;
                }

                List<HTKKCMCTableCellInfo> tableCellInfos_TenTinh = tbInfo.RowsInfo.Cells.FindAll(x => (x.Controltype == "100"));
                if (tableCellInfos_TenTinh != null && tableCellInfos_TenTinh.Count > 0)
                {
                    foreach (HTKKCMCTableCellInfo cellTenTinh in tableCellInfos_TenTinh)
                    {
                        // FindIndex gives this cell's position in RowsInfo.Cells, which the code
                        // also uses as the position of its value in each RowValue array, so the
                        // two lists must stay in the same order.
                        int idxColumnGiaTriCbo = tbInfo.RowsInfo.Cells.FindIndex(x => (x.Controltype == "100" && x.CellTemplate.ColIndex == cellTenTinh.CellTemplate.ColIndex));
                        // indexColumnSelectedValue holds a column letter; the cell whose ColIndex
                        // matches that letter gives the position of the paired value in RowValue.
                        int idxColumnGiaTriKhac = tbInfo.RowsInfo.Cells.FindIndex(x => (x.CellTemplate.ColIndex == TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex(cellTenTinh.indexColumnSelectedValue)));

                        int iStartRow = tbInfo.Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < tbInfo.RowsValues.Count; i++)
                        {
                            string valueCot = tbInfo.RowsValues[i].RowValue[idxColumnGiaTriCbo];
                            if (valueCot == KHAC)
                            {
                                // iStartRow is 1-based here, so iStartRow + (i - 1) is the 0-based
                                // sheet row; with a start of 10, data row 0 is sheet row index 9.
                                sView.Cells[iStartRow + (i - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex(cellTenTinh.indexColumnSelectedValue) - 1].Text = "";
                                tbInfo.RowsValues[i].RowValue[idxColumnGiaTriKhac] = "";
                            }
                        }
                    }
                }

                // The "101" pass repeats the "100" pass for the second combo type; which of the
                // two cells is emptied first within a row does not change the result.
                List<HTKKCMCTableCellInfo> tableCellInfos_TenXa = tbInfo.RowsInfo.Cells.FindAll(x => (x.Controltype == "101"));
                if (tableCellInfos_TenXa != null && tableCellInfos_TenXa.Count > 0)
                {
                    foreach (HTKKCMCTableCellInfo cellTenXa in tableCellInfos_TenXa)
                    {
                        int idxColumnGiaTriCbo = tbInfo.RowsInfo.Cells.FindIndex(x => (x.Controltype == "101" && x.CellTemplate.ColIndex == cellTenXa.CellTemplate.ColIndex));
                        int idxColumnGiaTriKhac = tbInfo.RowsInfo.Cells.FindIndex(x => (x.CellTemplate.ColIndex == TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex(cellTenXa.indexColumnSelectedValue)));

                        int iStartRow = tbInfo.Location.DataLocationTemplateRowStart;
                        for (int i = 0; i < tbInfo.RowsValues.Count; i++)
                        {
                            string valueCot = tbInfo.RowsValues[i].RowValue[idxColumnGiaTriCbo];
                            if (valueCot == KHAC)
                            {
                                tbInfo.RowsValues[i].RowValue[idxColumnGiaTriKhac] = "";
                                sView.Cells[iStartRow + (i - 1), TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex(cellTenXa.indexColumnSelectedValue) - 1].Text = "";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles clicks on sheet 0. The cell at row 3, column 2 opens a template workbook. Clicks
        /// on the K4 or O4 cells flip the other checkbox and empty, lock or unlock columns C and D
        /// on the data rows. Errors are logged and rethrown to the caller.
        /// </summary>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // These coordinates are compared before the active-sheet test, so this click opens
                // the file whichever sheet is active.
                if (idxRow == 3 && idxCol == 2)
                {
                    ShowBangKe(@"Bang_Ke_20TH_DangKyCapMa.xls");
                    return;
                }

                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                    // Both checkbox values are read once, before this method changes any cell, so
                    // the branches below act on those readings even though the partner checkbox is
                    // rewritten on each row.
                    bool bool_lock_col_KhongRong = Convert.ToBoolean(sView.Cells[CellId_K4[1], CellId_K4[0]].Value);
                    bool bool_lock_col_Rong = Convert.ToBoolean(sView.Cells[CellId_O4[1], CellId_O4[0]].Value);
                    bool mutilSelectOption_bool = bool_lock_col_KhongRong ? true : bool_lock_col_Rong;
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    // Unlike the validation and bind loops, this loop does not stop at table 1, so
                    // the C and D changes also use table 1's start row and row count.
                    for (int d = 0; d < sheetInfo.Tables.Count; d++)
                    {
                        HTKKCMCTableInfo tableInfo = sheetInfo.Tables[d];
                        HTKKCMCDataLocation dataLocation = tableInfo.Location;
                        int iStartRow = dataLocation.DataLocationTemplateRowStart;
                        List<HTKKCMCRowValue> tableRowValues = tableInfo.RowsValues;
                        Dictionary<string, string> Key = new Dictionary<string, string>();
                        for (int row = 0; row < tableRowValues.Count; row++)
                        {
                            // 1- Mục a, trường hợp chọn ô không rỗng toàn bộ
                            if (idxRow == CellId_K4[1] && idxCol == CellId_K4[0])
                            {
                                if (!bool_lock_col_KhongRong)
                                {
                                    sView.Cells[CellId_O4[1], CellId_O4[0]].Value = true;
                                    sView.Cells[iStartRow + row - 1, idxColD - 1].Text = "";
                                    sView.Cells[iStartRow + row - 1, idxColD - 1].Locked = false;
                                }
                                else
                                {
                                    sView.Cells[CellId_O4[1], CellId_O4[0]].Value = false;
                                    sView.Cells[iStartRow + row - 1, idxColC - 1].Text = "";
                                    sView.Cells[iStartRow + row - 1, idxColC - 1].Locked = false;
                                    sView.Cells[iStartRow + row - 1, idxColD - 1].Text = "";
                                    sView.Cells[iStartRow + row - 1, idxColD - 1].Locked = true;
                                }
                            }
                            else if (idxRow == CellId_O4[1] && idxCol == CellId_O4[0])
                            {
                                if (!bool_lock_col_Rong)
                                {
                                    sView.Cells[CellId_K4[1], CellId_K4[0]].Value = true;
                                    sView.Cells[iStartRow + row - 1, idxColD - 1].Text = "";
                                    sView.Cells[iStartRow + row - 1, idxColD - 1].Locked = true;
                                }
                                else
                                {
                                    sView.Cells[CellId_K4[1], CellId_K4[0]].Value = false;
                                    sView.Cells[iStartRow + row - 1, idxColC - 1].Locked = true;
                                    sView.Cells[iStartRow + row - 1, idxColC - 1].Text = "";
                                    sView.Cells[iStartRow + row - 1, idxColD - 1].Locked = false;
                                    sView.Cells[iStartRow + row - 1, idxColD - 1].Text = "";
                                }
                            }
                        }
                        if (d == 0)
                        {
                            if (idxRow >= iStartRow - 1 && idxRow <= iStartRow + tableRowValues.Count - 1)
                            {
                                if (idxCol == idxColH)
                                {
                                    reloadGiayToTuyThan(winFpSpread, idxCol, idxRow, iStartRow - 1, iStartRow + tableRowValues.Count - 1);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }



        /// <summary>
        /// Opens a working copy of the template workbook named sFileName.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // The template under INTERFACE_TEMPLATES\excel is copied to the temp folder,
                // overwriting any earlier copy, and opened with the shell's default handler, so
                // the user works on the copy rather than the template.
                string sFilePath = Path.GetTempPath() + sFileName;
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, sFilePath, true);
                System.Diagnostics.Process.Start(sFilePath);
            }
            catch (Exception ex)
            {
                // Any failure, such as an absent template or no handler for the file type, is
                // logged and reported in a dialog with message code 0433; nothing is thrown.
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                frmMessage frmMsg = new frmMessage("0433", "3", "", "Thông báo");
                frmMsg.ShowDialog();
                return;
            }
        }
        #endregion
        #region "Public Function"

        #region "Called from Client"

        // Khởi tạo View
        public void PreBindData(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
        }

        // Bind dữ liệu dùng cho nghiệp vụ của "Hồ Sơ khai khách hàng"
        public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // Sets the K4/O4 pair and row locks after data is bound. K4's value decides the state
            // and O4 is written as its opposite; D is locked when K4 is ticked and C when it is
            // clear. These writes repeat for each row of table 0, so with an empty table neither
            // checkbox is written. Errors are logged and rethrown.
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                bool bool_lock_col_KhongRong = Convert.ToBoolean(sView.Cells[CellId_K4[1], CellId_K4[0]].Value);
                // O4's state is derived from K4 rather than read, so the two end up opposite even
                // if both were ticked when bound.
                bool bool_lock_col_Rong = !bool_lock_col_KhongRong;
                bool mutilSelectOption_bool = bool_lock_col_KhongRong ? true : bool_lock_col_Rong;
                for (int i = 0; i < sheetInfo.Tables.Count; i++)
                {
                    if (i == 1) // BHXH đã xuất
                    {
                        break;
                    }
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[i];
                    HTKKCMCDataLocation dataLocation = tableInfo.Location;
                    int iStartRow = dataLocation.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> tableRowValues = tableInfo.RowsValues;
                    Dictionary<string, string> Key = new Dictionary<string, string>();
                    for (int row = 0; row < tableRowValues.Count; row++)
                    {
                        // 1- Mục a, trường hợp chọn ô không rỗng toàn bộ
                        if (!bool_lock_col_KhongRong)
                        {
                            sView.Cells[CellId_O4[1], CellId_O4[0]].Value = true;
                        }
                        else
                        {
                            sView.Cells[CellId_O4[1], CellId_O4[0]].Value = false;
                            sView.Cells[iStartRow + row - 1, idxColD - 1].Locked = true;
                        }
                        if (!bool_lock_col_Rong)
                        {
                            sView.Cells[CellId_K4[1], CellId_K4[0]].Value = true;
                        }
                        else
                        {
                            sView.Cells[CellId_K4[1], CellId_K4[0]].Value = false;
                            sView.Cells[iStartRow + row - 1, idxColC - 1].Locked = true;
                        }
                    }
                }

                // This loop walks 1-based sheet rows from the table start, so row - start is the
                // RowValue index and row - 1 is the Cells index. O is unlocked first and may be
                // locked again below.
                for (int row = sheetInfo.Tables[0].Location.DataLocationTemplateRowStart; row < sheetInfo.Tables[0].Location.DataLocationTemplateRowStart + sheetInfo.Tables[0].RowsValues.Count; row++)
                {
                    sView.Cells[row - 1, idxColO - 1].Locked = false;
                    string colAB_ma_quoc_gia = sheetInfo.Tables[0].RowsValues[row - sheetInfo.Tables[0].Location.DataLocationTemplateRowStart].RowValue[idxTableColAB_I];
                    if (VIETNAM.Equals(colAB_ma_quoc_gia))
                    {
                        sView.Cells[row - 1, idxColI - 1].Locked = false;
                    }
                    else
                    {
                        sView.Cells[row - 1, idxColI - 1].Locked = true;
                    }
                    bool colI_cmcc = ConvertHelpers.ToBoolOrDefault(sheetInfo.Tables[0].RowsValues[row - sheetInfo.Tables[0].Location.DataLocationTemplateRowStart].RowValue[idxTableColI_I], false);
                    if (VIETNAM.Equals(colAB_ma_quoc_gia) && !colI_cmcc)
                    {
                        sView.Cells[row - 1, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("K") - 1].Locked = false;
                        sView.Cells[row - 1, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                        sView.Cells[row - 1, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                        sView.Cells[row - 1, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                    }
                    else
                    {
                        sView.Cells[row - 1, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("K") - 1].Locked = true;
                        sView.Cells[row - 1, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                        sView.Cells[row - 1, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                        sView.Cells[row - 1, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                    }
                }
                // Table 1 rows are hidden on every bind; FinishImportXML does the same after an
                // XML import.
                HTKKCMCTableInfo tableInfo_bhxh = sheetInfo.Tables[1];
                int iStartRow_bhxh = tableInfo_bhxh.Location.DataLocationTemplateRowStart - 1;
                for (int row = 0; row < tableInfo_bhxh.RowsValues.Count; row++)
                {
                    sView.Rows[iStartRow_bhxh + row].Visible = false;
                }
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        // Các sự sự kiện CellChange
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                var sView = winFpSpread.Sheets[0];
                var sheetInfo = ToKhaiInfo.SheetInfos[0];
                int iRow_csv = 1;
                iRow_csv = (int)iRow;
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                HTKKCMCDataLocation dataLocation = tableInfo.Location;
                int iStartRow = dataLocation.DataLocationTemplateRowStart;
                reloadGiayToTuyThan(winFpSpread, iCol, iRow, iStartRow, iStartRow + tableInfo.RowsValues.Count);
                if (iRow >= iStartRow && iRow <= iStartRow + tableInfo.RowsValues.Count)
                {
                    // isChangeByForm is only true after CellEditchange_0 has run. It stops
                    // reloadDiaChi from running when the change comes from code such as
                    // FinishImportExcel, since reloadDiaChi clears the flag again.
                    if (isChangeByForm && iCol == idxColH)
                    {
                        reloadDiaChi(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
                    }

                    if (iCol == idxColH)
                    {
                        string ma_quoc_gia = sView.Cells[iRow_csv - 1, idxColAB - 1].Text;
                        if (VIETNAM.Equals(ma_quoc_gia))
                        {
                            sView.Cells[iRow_csv - 1, idxColI - 1].Locked = false;
                            sView.Cells[iRow_csv - 1, idxColI - 1].Value = 0;
                        }
                        else
                        {
                            sView.Cells[iRow_csv - 1, idxColI - 1].Locked = true;
                            sView.Cells[iRow_csv - 1, idxColI - 1].Value = 0;
                        }
                    }

                    // These aliases name the address columns by role: Q, R, S and T belong to the
                    // first address group, U, V, W and X to the second, and AE to AG and AH to AJ
                    // are paired with them.
                    int idxColuTinhTP = idxColQ;
                    int idxColuTinhTP_Ma = idxColR;
                    int idxColuTinhTP_PXa = idxColS;
                    int idxColuTinhTP_KhacName = idxColT;
                    int idxColuTinhTP_KhacMa = idxColAE;
                    int idxColuTinhTP_KhacMa2 = idxColAF;
                    int idxColuTinhTP_KhacMa3 = idxColAG;

                    int idxColuQuanHuyen = idxColU;
                    int idxColuQuanHuyen_Ma = idxColV;
                    int idxColuXaPhuong = idxColW;
                    int idxColuXaPhuong_KhacName = idxColX;
                    int idxColuQuanHuyen_KhacMa = idxColAH;
                    int idxColuQuanHuyen_KhacMa2 = idxColAI;
                    int idxColuQuanHuyen_KhacMa3 = idxColAJ;

                    int idxColuSoNha = idxColO;
                    int idxColuQuanHuyen_KhacName = idxColAD;
                    int idxcolQuocGia_Ma = idxColAC;

                    //add map to value control to display Select and Text
                    string colQ_S_tinhtp_name = "";
                    string colU_quanhuyen_name = "";
                    string colR_S_tinhtp_ma = "";
                    string colW_phuong_name = "";
                    string colV_quanhuyen_ma = "";
                    string colS_tenxa_value = "";
                    string colX_S_quanhuyen_ma = "";
                    string colW_phuong_ma = "";
                    bool bool_lock_col_KhongRong = Convert.ToBoolean(sView.Cells[CellId_K4[1], CellId_K4[0]].Value);
                    if (iCol == idxColuTinhTP)
                    {
                        colQ_S_tinhtp_name = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        colU_quanhuyen_name = sView.Cells[(int)iRow - 1, idxColuTinhTP_KhacMa - 1].Text;
                        colR_S_tinhtp_ma = sView.Cells[(int)iRow - 1, idxColuTinhTP_Ma - 1].Text;
                        colW_phuong_name = sView.Cells[(int)iRow - 1, idxColuTinhTP_KhacMa2 - 1].Text;
                        colV_quanhuyen_ma = sView.Cells[(int)iRow - 1, idxColuTinhTP_PXa - 1].Text;
                        colS_tenxa_value = sView.Cells[(int)iRow - 1, idxColuTinhTP_KhacMa3 - 1].Text;
                    }
                    // When R changes and K4 is ticked, V gets a new district combo built from the
                    // list keyed by AE's text. The R, AF, S and AG values are then copied into V,
                    // AI, W and AJ. WinInsertCombox empties V, so the copy has to come after it.
                    // If the lookup throws, the outer catch logs it and the rest of this change is
                    // not applied.
                    if (iCol == idxColuTinhTP_Ma)
                    {
                        colR_S_tinhtp_ma = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        colW_phuong_name = sView.Cells[(int)iRow - 1, idxColuTinhTP_KhacMa2 - 1].Text;
                        colV_quanhuyen_ma = sView.Cells[(int)iRow - 1, idxColuTinhTP_PXa - 1].Text;
                        colS_tenxa_value = sView.Cells[(int)iRow - 1, idxColuTinhTP_KhacMa3 - 1].Text;
                        if (bool_lock_col_KhongRong)
                        {
                            colQ_S_tinhtp_name = sView.Cells[(int)iRow - 1, idxColuTinhTP - 1].Text;
                            colU_quanhuyen_name = sView.Cells[(int)iRow - 1, idxColuTinhTP_KhacMa - 1].Text;
                            WinInsertCombox(sView, (int)iRow, idxColuQuanHuyen_Ma, HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP[colU_quanhuyen_name]);
                            sView.Cells[(int)iRow - 1, idxColuQuanHuyen_Ma - 1].Text = colR_S_tinhtp_ma;
                            sView.Cells[(int)iRow - 1, idxColuQuanHuyen_KhacMa2 - 1].Text = colW_phuong_name;
                            sView.Cells[(int)iRow - 1, idxColuXaPhuong - 1].Text = colV_quanhuyen_ma;
                            sView.Cells[(int)iRow - 1, idxColuQuanHuyen_KhacMa3 - 1].Text = colS_tenxa_value;
                        }
                    }
                    // When S changes, W always gets a new ward combo keyed by AF's text, which
                    // empties W. Only with K4 ticked are S and AG copied into W and AJ, so with K4
                    // clear W is left empty.
                    if (iCol == idxColuTinhTP_PXa)
                    {
                        colR_S_tinhtp_ma = sView.Cells[(int)iRow - 1, idxColuTinhTP_Ma - 1].Text;
                        colW_phuong_name = sView.Cells[(int)iRow - 1, idxColuTinhTP_KhacMa2 - 1].Text;
                        WinInsertCombox(sView, (int)iRow, idxColuXaPhuong, HTKKWinDictionaryDiaDanh.dicPhuongXaByQuanHuyen[colW_phuong_name]);
                        colV_quanhuyen_ma = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        colS_tenxa_value = sView.Cells[(int)iRow - 1, idxColuTinhTP_KhacMa3 - 1].Text;
                        if (bool_lock_col_KhongRong)
                        {
                            sView.Cells[(int)iRow - 1, idxColuXaPhuong - 1].Text = colV_quanhuyen_ma;
                            sView.Cells[(int)iRow - 1, idxColuQuanHuyen_KhacMa3 - 1].Text = colS_tenxa_value;
                        }
                    }
                    // With K4 ticked, a change to T is copied into X.
                    if (iCol == idxColuTinhTP_KhacName)
                    {
                        colQ_S_tinhtp_name = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        if (bool_lock_col_KhongRong)
                        {
                            sView.Cells[(int)iRow - 1, idxColuXaPhuong_KhacName - 1].Text = colQ_S_tinhtp_name;
                        }
                    }

                    if (iCol == HTKKFile.ColumnLettersToIndex("H") || iCol == HTKKFile.ColumnLettersToIndex("I"))
                    {
                        string ma_quoc_gia = sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("AB") - 1].Text;
                        bool bool_quoc_tich_VN = ConvertHelpers.ToBoolOrDefault(sView.Cells[(int)iRow - 1, HTKKFile.ColumnLettersToIndex("I") - 1].Value, false);
                        if (VIETNAM.Equals(ma_quoc_gia) && !bool_quoc_tich_VN)
                        {
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Locked = false;
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Value = "";
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("M") - 1].Value = "";
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = true;
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("N") - 1].Value = "";
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Value = "";
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("AD") - 1].Locked = true;
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("AD") - 1].Value = "";
                        }
                        else
                        {
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Locked = true;
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Value = "";
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = false;
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("M") - 1].Value = "";
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("N") - 1].Locked = false;
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("N") - 1].Value = "";
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = false;
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("O") - 1].Value = "";
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("AD") - 1].Locked = false;
                            sView.Cells[iRow_csv - 1, HTKKFile.ColumnLettersToIndex("AD") - 1].Value = "";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }



        // Các sự sự kiện CellEditchange
        public void CellEditchange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Runs while a cell is being edited. It sets isChangeByForm before anything else, so
            // the flag is set even if the rest fails. The row range checked is that of table 1.
            // Editing N reloads the Q, R and S combos with their full lists. Then, from the
            // country code found for N's text, it either locks those three cells set to KHAC or
            // unlocks them empty; AC, AD and AE are emptied either way.
            try
            {
                // Xóa giá trị value cũ
                isChangeByForm = true;
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[1];
                HTKKCMCDataLocation dataLocation = tableInfo.Location;
                int iStartRow = dataLocation.DataLocationTemplateRowStart;
                if (iRow >= iStartRow && iRow <= iStartRow + tableInfo.RowsValues.Count)
                {
                    if (iCol == idxColN)
                    {
                        WinInsertCombox(sView, (int)iRow, idxColQ, HTKKWinDictionaryDiaDanh.TinhTP);
                        WinInsertCombox(sView, (int)iRow, idxColR, HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP["ALL"]);
                        WinInsertCombox(sView, (int)iRow, idxColS, HTKKWinDictionaryDiaDanh.dicPhuongXaByQuanHuyen["ALL"]);
                        string ma_quoc_gia = "";
                        string ten_quoc_gia = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        // The country code is the key of the first QuocGia entry whose value
                        // equals N's text. If none matches, the code stays empty, which counts as
                        // not VIETNAM and locks the address to KHAC.
                        foreach (KeyValuePair<string, string> kvp in HTKKWinDictionaryDiaDanh.QuocGia)
                        {
                            if (kvp.Value.Equals(ten_quoc_gia))
                            {
                                ma_quoc_gia = kvp.Key;
                                break;
                            }
                        }
                        if (ma_quoc_gia != VIETNAM)
                        {
                            sView.Cells[(int)iRow - 1, idxColQ - 1].Locked = true;
                            sView.Cells[(int)iRow - 1, idxColR - 1].Locked = true;
                            sView.Cells[(int)iRow - 1, idxColS - 1].Locked = true;
                            sView.Cells[(int)iRow - 1, idxColQ - 1].Value = KHAC;
                            sView.Cells[(int)iRow - 1, idxColR - 1].Value = KHAC;
                            sView.Cells[(int)iRow - 1, idxColS - 1].Value = KHAC;
                            sView.Cells[(int)iRow - 1, idxColAC - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColAD - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColAE - 1].Value = "";
                        }
                        else
                        {
                            sView.Cells[(int)iRow - 1, idxColQ - 1].Locked = false;
                            sView.Cells[(int)iRow - 1, idxColR - 1].Locked = false;
                            sView.Cells[(int)iRow - 1, idxColS - 1].Locked = false;
                            sView.Cells[(int)iRow - 1, idxColQ - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColR - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColS - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColAC - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColAD - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColAE - 1].Value = "";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// When H changes inside table 0's range and AB holds a non-empty code other than VIETNAM,
        /// empties the address cells Q to X and AE to AJ. An empty AB leaves them untouched.
        /// </summary>
        public void reloadDiaChi(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                var sView = winFpSpread.Sheets[0];
                var sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                HTKKCMCDataLocation dataLocation = tableInfo.Location;
                int iStartRow = dataLocation.DataLocationTemplateRowStart;

                if (iRow >= iStartRow && iRow <= iStartRow + tableInfo.RowsValues.Count)
                {
                    if (iCol == idxColH)
                    {
                        string colAB_ma_quoc_gia = sView.Cells[(int)iRow - 1, idxColAB - 1].Text;
                        if (!HTKKFormater.isNullString(colAB_ma_quoc_gia) && colAB_ma_quoc_gia != VIETNAM)
                        {
                            sView.Cells[(int)iRow - 1, idxColQ - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColR - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColS - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColT - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColU - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColV - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColW - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColX - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColAE - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColAF - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColAG - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColAH - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColAI - 1].Value = "";
                            sView.Cells[(int)iRow - 1, idxColAJ - 1].Value = "";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            // The reset sits after the try/catch, so the flag is cleared on every call, including
            // out-of-range rows, other columns and failures.
            isChangeByForm = false;
        }


        private void reloadGiayToTuyThan(FarPoint.Win.Spread.FpSpread winFpSpread, long iCol, long iRow, int tuRow, int denRow)
        {
        }

        public void FinishImportExcel(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                bool bool_lock_col_Rong = Convert.ToBoolean(sView.Cells[CellId_O4[1], CellId_O4[0]].Value);
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // CellChange_0 takes a 1-based row, hence start + i here, and start + i - 1
                    // for the direct Cells access below.
                    CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, tableInfo.Location.DataLocationTemplateRowStart + i, idxColO);
                    CellChange_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, tableInfo.Location.DataLocationTemplateRowStart + i, idxColK);
                    if (bool_lock_col_Rong)
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColC - 1].Text = "";
                    }
                    else
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColD - 1].Text = "";
                    }
                    // Xử lý trường hợp nghiệp vụ combine
                    string[] arrColKeyValues = tableInfo.RowsValues[i].RowValue.ToArray();
                    // Positions checked against KHAC map to cells as 11 to AE, 12 to AF, 13 to AG,
                    // 15 to AH, 16 to AI and 17 to AJ; each value is trimmed before the
                    // comparison.
                    string colS_dc_tinhtp_name = arrColKeyValues[13];
                    string colS_dc_tinhtp_name_text = arrColKeyValues[12];
                    string colQ_S_tinhtp_name = arrColKeyValues[11];
                    string colS_dc_tinhtp_ma = arrColKeyValues[17];
                    string colS_dc_tinhtp_ma_text = arrColKeyValues[16];
                    string colR_S_tinhtp_ma = arrColKeyValues[15];
                    if (colQ_S_tinhtp_name.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColAE - 1].Text = "";
                    }
                    if (colS_dc_tinhtp_name_text.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColAF - 1].Text = "";
                    }
                    if (colS_dc_tinhtp_name.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColAG - 1].Text = "";
                    }
                    if (colR_S_tinhtp_ma.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColAH - 1].Text = "";
                    }
                    if (colS_dc_tinhtp_ma_text.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColAI - 1].Text = "";
                    }
                    if (colS_dc_tinhtp_ma.Trim().Equals(KHAC))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColAJ - 1].Text = "";
                    }

                    string colAB_ma_quoc_gia = tableInfo.RowsValues[i].RowValue[idxTableColAB_I];
                    if (VIETNAM.Equals(colAB_ma_quoc_gia))
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColI - 1].Locked = false;
                    }
                    else
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColI - 1].Locked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// After an XML import, hides the rows of table 1. For each row of table 0 whose K cell has
        /// text, it empties M, so K is kept when both were imported. Errors are logged and
        /// rethrown.
        /// </summary>
        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo_bhxh = sheetInfo.Tables[1];
                int iStartRow_bhxh = tableInfo_bhxh.Location.DataLocationTemplateRowStart - 1;
                for (int row = 0; row < tableInfo_bhxh.RowsValues.Count; row++)
                {
                    sView.Rows[iStartRow_bhxh + row].Visible = false;
                }
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                // iStartRow is reduced by one so that iStartRow + row is a 0-based Cells row.
                int iStartRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                for (int row = 0; row < tableInfo.RowsValues.Count; row++)
                {
                    string colK = sView.Cells[iStartRow + row, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("K") - 1].Text;
                    if (!string.IsNullOrEmpty(colK))
                    {
                        sView.Cells[iStartRow + row, TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("M") - 1].Text = "";
                    }
                }
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Replaces the cell type at the 1-based row and column with a new combo whose items are
        /// Values, and empties its text. A row or column below 1 makes the call do nothing, and
        /// errors are only logged. Callers that need a value in the cell must write it after this
        /// call.
        /// </summary>
        private static void WinInsertCombox(FarPoint.Win.Spread.SheetView sView, int iRow, int iCol, string[] Values)
        {
            try
            {
                if (iCol >= 1 && iRow >= 1)
                {
                    FarPoint.Win.Spread.CellType.ComboBoxCellType combIndex = new FarPoint.Win.Spread.CellType.ComboBoxCellType();
                    combIndex.Items = Values;
                    sView.Cells[iRow - 1, iCol - 1].CellType = combIndex;
                    sView.Cells[iRow - 1, iCol - 1].Text = "";
                }
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // Phuong thuc ExportXML
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            // Patches the export XML in place. Under every DSachNPTDaCoMST node below a
            // CTieuTKhaiChinh node, an empty CT6/ct6_soGiayTo is filled with the soDinhDanh text
            // when that text is non-empty. Nodes lacking either child are left alone, and a filled
            // ct6_soGiayTo is never overwritten. Errors are logged and rethrown.
            try
            {
                // The leading // makes the search run from the document root, not only within
                // xmlNode's children.
                string xpath = "//CTieuTKhaiChinh/DSachNPTDaCoMST";
                string colI_cmcc = "CT6/ct6_soGiayTo";
                string colK_cmcc = "soDinhDanh";
                XmlNodeList nodeList = null;
                nodeList = xmlNode.SelectNodes(xpath);
                if (nodeList != null && nodeList.Count > 0)
                {
                    foreach (XmlNode subNode in nodeList)
                    {
                        if (subNode.SelectSingleNode(colI_cmcc) != null && subNode.SelectSingleNode(colK_cmcc) != null)
                        {
                            string soDinhdanh = subNode.SelectSingleNode(colK_cmcc).InnerText;
                            string soGiayTo = subNode.SelectSingleNode(colI_cmcc).InnerText;
                            // Example: an empty ct6_soGiayTo with soDinhDanh 012345678901 becomes
                            // 012345678901; if soDinhDanh is empty too, nothing changes.
                            if (string.IsNullOrEmpty(soGiayTo) && !string.IsNullOrEmpty(soDinhdanh))
                            {
                                subNode.SelectSingleNode(colI_cmcc).InnerText = soDinhdanh;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion


        #endregion
        #region "Variable and Property"

        /// <summary>
        /// Country code compared with column AB and with RowValue position 22; an empty code never
        /// equals it.
        /// </summary>
        private const string VIETNAM = "VN";
        private const string CMND = "1010";
        private const string CCCD = "2080";
        private const string ho_chieu = "1020";
        private const string TEN_VN = "Việt Nam";
        /// <summary>
        /// Combo value treated as a choice without a code. Validation skips the code checks for it,
        /// CellEditchange_0 writes it for non-VIETNAM countries, and removeMaKhac and
        /// FinishImportExcel empty the paired cells when it is chosen.
        /// </summary>
        private const string KHAC = "Khác";

        //Private
        private bool isChangeByForm = false;
        /// <summary>
        /// Cell IDs in letter_row form, converted by GeneralFunctions.ArrayCellId; callers index
        /// the result with [1] as the row and [0] as the column.
        /// </summary>
        private string CellID_K4 = "K_4";
        private string CellID_O4 = "O_4";
        private string CellID_G8 = "G_8";
        private string CellID_G10 = "G_10";

        // config editable col
        int idxColC = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("C");
        /// <summary>
        /// Column numbers from ColumnLettersToIndex, which the code treats as 1-based. Every Cells
        /// access subtracts one, while CellChange_0 compares them directly with the 1-based iCol.
        /// </summary>
        int idxColD = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("D");
        int idxColG = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("G");
        int idxColH = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("H");
        int idxColI = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("I");
        int idxColJ = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("J");
        int idxColK = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("K");
        int idxColM = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("M");
        int idxColL = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("L");
        int idxColN = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("N");
        int idxColO = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("O");
        int idxColQ = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("Q");
        int idxColR = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("R");
        int idxColS = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("S");
        int idxColT = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("T");
        int idxColU = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("U");
        int idxColV = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("V");
        int idxColW = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("W");
        int idxColX = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("X");
        int idxColY = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("Y");
        int idxColZ = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("Z");
        int idxColAA = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AA");
        int idxColAB = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AB");
        int idxColAC = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AC");
        int idxColAD = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AD");
        int idxColAE = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AE");
        int idxColAF = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AF");
        int idxColAG = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AG");
        int idxColAH = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AH");
        int idxColAI = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AI");
        int idxColAJ = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AJ");
        int idxColAL = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AL");
        int idxColAM = TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("AM");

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
        /// <summary>
        /// Each access parses the ID string again, so the returned row and column always follow the
        /// current CellID value.
        /// </summary>
        private int[] CellId_K4 { get { return GeneralFunctions.ArrayCellId(CellID_K4); } }
        private int[] CellId_O4 { get { return GeneralFunctions.ArrayCellId(CellID_O4); } }
        private int[] CellId_G8 { get { return GeneralFunctions.ArrayCellId(CellID_G8); } }
        private int[] CellId_G10 { get { return GeneralFunctions.ArrayCellId(CellID_G10); } }
        #endregion
    }
}
