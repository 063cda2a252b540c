/*
 * Rebuilds the dicTongCT20a totals from the second sheet of a spreadsheet control, and holds the
 * form's dictionaries and flags alongside it. GetDicCT20a walks each table described by the second
 * sheet info in two passes. The first pass scans the rows to pick a start and end date from rows
 * whose AA cell is blank. The second pass asks getValueCot20a for an amount over that range for
 * each row that has a value in AA, and merges a four-number entry into dicTongCT20a. Both totals
 * dictionaries are replaced before the first table, so after a call they hold only entries built
 * by that call, across all tables; any exception is logged under the method name and thrown again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using FarPoint.Win.Spread;

using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    public partial class CostAllocationForm
    {

        private Dictionary<string, string[]> dicDMHopDong = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string,string>();
        private Dictionary<string, string> dicDMHopDongTmp = new Dictionary<string,string>();

        private Dictionary<string, string[]> dicDMMucDich = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMMucDichTmp = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicDMTTHopDong = new Dictionary<string, string[]>();
        private Dictionary<string, string> dicDMTTHopDongTmp = new Dictionary<string, string>();

        private Dictionary<string, string> dicFormulaTK = new Dictionary<string, string>();

        /// <summary>
        /// Keyed by a row's STT text followed by the digits of its Y and Z dates; each value is
        /// filled by GetDicCT20a as four numbers: STT, AA amount, the getValueCot20a result and a
        /// zero.
        /// </summary>
        private Dictionary<string, double[]> dicTongCT20a = new Dictionary<string, double[]>();
        /// <summary>
        /// Replaced by a new empty dictionary together with dicTongCT20a when GetDicCT20a handles
        /// its first table.
        /// </summary>
        private Dictionary<string, double[]> dicTongCT20 = new Dictionary<string, double[]>();

        private Dictionary<string, string> dicHDXoa = new Dictionary<string, string>();

        bool isFirtLoad = true;
        int levelCall = 0;
        bool isLienTiep = false;
        bool isDataVB6 = false;

        #region "Clone ctCheckDupplicateCT20A_CT20"
        /// <summary>
        /// Reads sheet 1 of the spread using the table layout in ToKhaiInfo sheet 1 and refills
        /// dicTongCT20a; TTinChung and PeriodInfo are not read in this body.
        /// </summary>
        public void GetDicCT20a(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Both the sheet and its layout info are taken at index 1, so the spread and
                // ToKhaiInfo must each hold at least two sheets, or the indexer throws and the
                // catch logs and rethrows.
                SheetView shView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                List<int> lstCanBo = new List<int>();
                Dictionary<string, string> dicMaCanBo = new Dictionary<string, string>();

                // Each column letter is turned into an index once; the letter matches the suffix
                // of the variable that reads it, e.g. iGTTVB is column AA and feeds
                // ctCt20aAACheck, and iTo_KhaiVB is AI feeding ctCt20aAICODE.
                int iSTVB = HTKKFile.ColumnLettersToIndex("E");
                int iHDVB = HTKKFile.ColumnLettersToIndex("F");
                int iNLAVB = HTKKFile.ColumnLettersToIndex("G");
                int iNLVB = HTKKFile.ColumnLettersToIndex("H");
                int iTMVB = HTKKFile.ColumnLettersToIndex("I");
                int iBMVB = HTKKFile.ColumnLettersToIndex("J");
                int iSVB = HTKKFile.ColumnLettersToIndex("K");
                int iTHVB = HTKKFile.ColumnLettersToIndex("N");
                int iTTHVB = HTKKFile.ColumnLettersToIndex("P");
                int iDVBMVB = HTKKFile.ColumnLettersToIndex("S");
                int iCBMavB = HTKKFile.ColumnLettersToIndex("T");
                int iCBTenVB = HTKKFile.ColumnLettersToIndex("U");
                int iCBDiaChiVB = HTKKFile.ColumnLettersToIndex("V");
                int iCBMaSoThueVB = HTKKFile.ColumnLettersToIndex("W");
                int iNVB = HTKKFile.ColumnLettersToIndex("X");
                int iNTTVB = HTKKFile.ColumnLettersToIndex("Y");
                int iNTCHVB = HTKKFile.ColumnLettersToIndex("Z");
                int iGTTVB = HTKKFile.ColumnLettersToIndex("AA");
                int iGTCHVB = HTKKFile.ColumnLettersToIndex("AB");
                int iGTPBVB = HTKKFile.ColumnLettersToIndex("AC");
                int iGTPNVB = HTKKFile.ColumnLettersToIndex("AD");
                int iGTTNVB = HTKKFile.ColumnLettersToIndex("AE");
                int iGTCSDTCNVB = HTKKFile.ColumnLettersToIndex("AF");
                int iGTTNTTTVB = HTKKFile.ColumnLettersToIndex("AG");
                int iTo_KhaiVB = HTKKFile.ColumnLettersToIndex("AI");
                int iCTVB = HTKKFile.ColumnLettersToIndex("AJ");
                int iGTTDVB = HTKKFile.ColumnLettersToIndex("AL");

                DateTime dtDefault = new DateTime(1990, 10, 10);

                for (int ib = 0; ib < sheetInfo.Tables.Count; ib++)
                {

                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[ib];

                    #region Get vi tri du lieu bat dau de kiem tra
                    HTKKCMCDataLocation dataLocation = tableInfo.Location;
                    // Rows are addressed as this template start plus the position in RowsValues;
                    // RowsValues only supplies how many rows to visit, its contents are not read
                    // here.
                    int iStart = dataLocation.DataLocationTemplateRowStart;

                    List<HTKKCMCRowValue> rowValues = tableInfo.RowsValues;

                    Dictionary<string, string> dicKey = new Dictionary<string, string>();
                    #endregion

                    int indexStart = iStart;
                    indexStart = iStart;

                    // Start and end default to the current time for each table; if no row in the
                    // first pass qualifies, getValueCot20a receives these values as the range.
                    DateTime ctCt20aStart = DateTime.Now;
                    DateTime ctCt20aEnd = DateTime.Now;
                    // Receives the out value of each getValueCot20a call; it restarts at zero for
                    // every table and is not read after the calls.
                    double ctCt20aTongTien = 0;
                    // First pass: rows are scanned top to bottom, so when several rows have a
                    // blank AA and a G that does not convert to true, the last of them sets the
                    // range used by the second pass.
                    for (int ct = 0; ct < rowValues.Count; ct++)
                    {
                        // Cells is indexed from zero, so the row and column are each reduced by
                        // one here, while the GetValueCustom calls receive them unreduced.
                        string ctCt20aSTT = shView.Cells[iStart + ct - 1, iSTVB - 1].Text.Trim();

                        string ctCt20aFCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iHDVB, "0");
                        string ctCt20aGCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iNLAVB, "2");
                        string ctCt20aHCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iNLVB, "0");
                        string ctCt20aICheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iTMVB, "2");
                        string ctCt20aJCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iBMVB, "2");
                        string ctCt20aKCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iSVB, "0");
                        string ctCt20aNCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iTHVB, "14");
                        string ctCt20aPCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iTTHVB, "0");
                        string ctCt20aSCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iDVBMVB, "2");
                        string ctCt20aTCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iCBMavB, "0");
                        string ctCt20aUCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iCBTenVB, "NumberCellType");
                        string ctCt20aVCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iCBDiaChiVB, "NumberCellType");
                        string ctCt20aWCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iCBMaSoThueVB, "NumberCellType");
                        string ctCt20aXCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iNVB, "2");
                        string ctCt20aYCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iNTTVB, "14");
                        string ctCt20aZCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iNTCHVB, "14");
                        string ctCt20aAACheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iGTTVB, "NumberCellType");
                        string ctCt20aABCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iGTCHVB, "NumberCellType");
                        string ctCt20aACCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iGTPBVB, "NumberCellType");
                        string ctCt20aADCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iGTPNVB, "NumberCellType");
                        string ctCt20aAECheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iGTTNVB, "NumberCellType");
                        string ctCt20aAFCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iGTCSDTCNVB, "NumberCellType");
                        string ctCt20aAGCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iGTTNTTTVB, "NumberCellType");
                        string ctCt20aAICODE = GeneralFunctions.GetValueCustom(shView, iStart + ct, iTo_KhaiVB, "0");
                        string ctCt20aAJCODE = GeneralFunctions.GetValueCustom(shView, iStart + ct, iCTVB, "0");
                        string ctCt20aALCODE = GeneralFunctions.GetValueCustom(shView, iStart + ct, iGTTDVB, "0");
                        // A row with AA blank and G not true is a range row: its Y and Z texts are
                        // parsed as dd/MM/yyyy. For example, if rows 1 and 3 both qualify, row 3's
                        // dates are the ones kept.
                        if (HTKKFormater.isNullString(ctCt20aAACheck))
                        {
                            if (!ConvertHelpers.ConvertToBool(ctCt20aGCheck))
                            {
                                ctCt20aStart = ConvertHelpers.ConvertToDateTime(ctCt20aYCheck, "dd/MM/yyyy");
                                ctCt20aEnd = ConvertHelpers.ConvertToDateTime(ctCt20aZCheck, "dd/MM/yyyy");
                            }
                        }
                        string ctCt20aKEY = ctCt20aYCheck.Replace("/","") + ctCt20aZCheck.Replace("/","");
                        DateTime ctCt20aA = ConvertHelpers.ConvertToDateTime(ctCt20aYCheck, "dd/MM/yyyy");
                        DateTime ctCt20aR = ConvertHelpers.ConvertToDateTime(ctCt20aZCheck, "dd/MM/yyyy");
                    }

                    #region Process Check
                    // The totals are rebuilt once, before the first table, so after the outer loop
                    // every table's rows remain in dicTongCT20a and dicTongCT20.
                    if (ib == 0)
                    {
                        // New instances are assigned rather than calling Clear, so any reference
                        // held to the previous dictionaries keeps its old entries, and entries
                        // from tables after the first accumulate here.
                        dicTongCT20a = new Dictionary<string, double[]>();
                        dicTongCT20 = new Dictionary<string, double[]>();
                    }
                    // Second pass over the same rows, now using the range fixed by the first pass
                    // for this table.
                    for (int ct = 0; ct < rowValues.Count; ct++)
                    {
                        string ctCt20aSTT = shView.Cells[iStart + ct - 1, iSTVB - 1].Text.Trim();
                        string ctCt20aFCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iHDVB, "0");
                        string ctCt20aGCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iNLAVB, "2");
                        string ctCt20aHCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iNLVB, "0");
                        string ctCt20aICheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iTMVB, "2");
                        string ctCt20aJCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iBMVB, "2");
                        string ctCt20aKCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iSVB, "0");
                        string ctCt20aNCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iTHVB, "14");
                        string ctCt20aPCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iTTHVB, "0");
                        string ctCt20aSCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iDVBMVB, "2");
                        string ctCt20aTCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iCBMavB, "0");
                        string ctCt20aUCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iCBTenVB, "NumberCellType");
                        string ctCt20aVCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iCBDiaChiVB, "NumberCellType");
                        string ctCt20aWCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iCBMaSoThueVB, "NumberCellType");
                        string ctCt20aXCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iNVB, "2");
                        string ctCt20aYCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iNTTVB, "14");
                        string ctCt20aZCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iNTCHVB, "14");
                        string ctCt20aAACheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iGTTVB, "NumberCellType");
                        string ctCt20aABCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iGTCHVB, "NumberCellType");
                        string ctCt20aACCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iGTPBVB, "NumberCellType");
                        string ctCt20aADCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iGTPNVB, "NumberCellType");
                        string ctCt20aAECheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iGTTNVB, "NumberCellType");
                        string ctCt20aAFCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iGTCSDTCNVB, "NumberCellType");
                        string ctCt20aAGCheck = GeneralFunctions.GetValueCustom(shView, iStart + ct, iGTTNTTTVB, "NumberCellType");

                        string ctCt20aAICODE = GeneralFunctions.GetValueCustom(shView, iStart + ct, iTo_KhaiVB, "0");
                        string ctCt20aAJCODE = GeneralFunctions.GetValueCustom(shView, iStart + ct, iCTVB, "0");
                        string ctCt20aALCODE = GeneralFunctions.GetValueCustom(shView, iStart + ct, iGTTDVB, "0");
                        // Unlike the first pass, the key starts with the STT text. An STT of "2"
                        // with Y and Z written as dd/MM/yyyy gives "2" followed by the eight
                        // digits of Y and then of Z, 17 characters in all.
                        string ctCt20aKEY = ctCt20aSTT + ctCt20aYCheck.Replace("/", "") + ctCt20aZCheck.Replace("/", "");

                        // Only rows with AA filled produce an entry, so the blank-AA range rows
                        // from the first pass never appear in dicTongCT20a.
                        if (!HTKKFormater.isNullString(ctCt20aAACheck))
                        {
                            // Passes the row's own Y and Z dates, the table's range from the first
                            // pass, AB as a number and the AL code; the returned amount is what
                            // gets stored.
                            double ctCt20aTongTiens = getValueCot20a(ConvertHelpers.ConvertToDateTime(ctCt20aYCheck, "dd/MM/yyyy"),
                                                                    ConvertHelpers.ConvertToDateTime(ctCt20aZCheck, "dd/MM/yyyy"),
                                                                    ctCt20aStart,
                                                                    ctCt20aEnd,
                                                                    ConvertHelpers.ConvertToDouble(ctCt20aABCheck),
                                                                    ctCt20aALCODE, out ctCt20aTongTien);
                            // The array order is fixed: STT as a number, AA as a number, the
                            // computed amount, and 0 in the last slot.
                            double[] value20a = new double[] { ConvertHelpers.ConvertToDouble(ctCt20aSTT), ConvertHelpers.ConvertToDouble(ctCt20aAACheck), ctCt20aTongTiens, 0 };
                            // Goes through AddOrUpdateDicArr rather than Dictionary.Add, which
                            // would throw when a key is already present, so a key repeated by an
                            // earlier row or table is handed to that helper instead.
                            AddOrUpdateDicArr(dicTongCT20a, ctCt20aKEY, value20a);
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // The failure is logged under this method's name and then rethrown, so callers
                // still see the exception.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
