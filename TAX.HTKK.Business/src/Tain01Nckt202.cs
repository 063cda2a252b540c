/*
 * Drives one sheet of a tax declaration grid built on FarPoint Spread. It first loads a catalog
 * into shared dictionaries and a list of CatalogItem keyed by a composite id, either from a flat
 * XML file split on "###" or from serialized catalog and config files expanded by per-item price
 * lists. Cell event handlers then look up the text chosen in column G and fill or lock columns F,
 * P, V, AA and AD of the same row. Validate_0 and the validate helpers mark cells pink or yellow
 * with messages and recolor the sheet tab. Export fills empty table sections from a template XML
 * and rewrites composite ids to codes; import does the reverse, so a catalog loader must run on
 * the same instance before any of these.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using System.IO;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread.CellType;
using System.Xml;
using System.Text.RegularExpressions;
using HTKKDanhmuc;
using HTKKSerializer;
using System.Reflection;
using TAX.HTKK.Utilities.Control;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace  TAX.HTKK.Business
{
    /// <summary>
    /// Instances keep catalog state between calls, so the object that loaded the catalog must also
    /// receive the later grid events, export and import calls; only RemoveDataRows and
    /// fpSpReindexingTableTemplate are static and need no instance.
    /// </summary>
    public class Tain01Nckt202
    {
        /// <summary>
        /// Full field array per catalog key. Index 2 is compared with the column G text, index 3 is
        /// written to column P, index 4 to column AA, and indexes 1 and 5 decide whether AA stays
        /// editable. Each successful loader run replaces the whole dictionary.
        /// </summary>
        Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
        /// <summary>
        /// Cache for GetDMDonVi; once it has entries, later calls return it without reading any
        /// file, whatever path they pass.
        /// </summary>
        Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        /// <summary>
        /// Key-to-display-text map returned by both catalog loaders and used as their shared cache
        /// flag: once it holds entries, GetDMKhoangSan and GetDMKhoangSanNew return it unchanged,
        /// so a second load with other files has no effect on this instance.
        /// </summary>
        Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string>();
        /// <summary>
        /// Catalog items built by GetDMKhoangSanNew, each with its id replaced by the composite
        /// key; read by the validators, getDonGia and the id/code conversions. The flat-XML loader
        /// does not fill it.
        /// </summary>
        List<CatalogItem> _dmKSData = new List<CatalogItem>();
        /// <summary>
        /// Price-list paths gathered from every new-format PathDm across calls, kept without
        /// duplicates and handed to getDmTaiNguyenForTinh.
        /// </summary>
        List<string> pathDonGiaTinh = new List<string>();
        /// <summary>
        /// Set by GetDMKhoangSanNew, even when that call returns its cache; convertId2Ma and
        /// convertMa2Id return at once while it is false.
        /// </summary>
        bool _isDmMoi = false;

        static string fmlCt19 = "R40+AD40";
        static string fmlCt20 = "R41+AD41";
        static string fmlCt21 = "R42+AD42";
        static string fmlCt22 = "R43+AD43";
        static string fmlCt23 = "R44+AD44";
        static string fmlCt24 = "R46+AD46";
        static string fmlCt25 = "R47+AD47";
        static string fmlCt26 = "R48+AD48";
        static string fmlCt27 = "R49+AD49";
        static string fmlCt28 = "R50+AD50";
        static string fmlCt29 = "R52+AD52";
        static string fmlCt31 = "R54+AD54";
        static string fmlCt33 = "R57+AD57";
        static string fmlCt34 = "R58+AD58";
        static string fmlCt35 = "R59+AD59";
        static string fmlCt36 = "R60+AD60";
        static string fmlCt37 = "R61+AD61";

        /// <summary>
        /// Tự động binnding dữ liệu
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Only the first sheet is processed. Cells are only locked here, never unlocked,
                // so rows of the tables not selected below keep whatever lock state they already
                // had.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                if (sheetInfo.Tables.Count > 0)
                {
                    for (int idxTable = 0; idxTable < sheetInfo.Tables.Count; idxTable++)
                    {
                        // Period kind "M" locks table 2 and kind "D" locks tables 0 and 1; any
                        // other kind locks nothing. These are the same tables whose filled rows
                        // Validate_0 rejects with messages 0292 and 0293.
                        if (PeriodInfo.KieuKy == "M" && idxTable == 2
                            || PeriodInfo.KieuKy == "D" && idxTable < 2)
                        {
                            HTKKCMCTableInfo tableInfo = sheetInfo.Tables[idxTable];
                            // The template start row is 1-based: data row r sits at start + r and
                            // is addressed as start + r - 1 in Cells. For a start of 12 and three
                            // rows, 0-based grid rows 11, 12 and 13 are locked in every column
                            // listed in the row template.
                            int idxMax = ConvertHelpers.ConvertToInt(tableInfo.Location.DataLocationTemplateRowStart, 0);
                            List<HTKKCMCRowValue> rowValInternal = tableInfo.RowsValues;
                            List<HTKKCMCTableCellInfo> cellInfo = tableInfo.RowsInfo.Cells;
                            if (rowValInternal.Count > 0)
                            {
                                for (int row = 0; row < rowValInternal.Count; row++)
                                {
                                    int rIdx = idxMax + row;
                                    if (cellInfo.Count > 0)
                                    {
                                        for (int col = 0; col < cellInfo.Count; col++)
                                        {
                                            // Template column indexes are 1-based too, hence the -
                                            // 1 on both axes.
                                            sView.Cells[rIdx - 1, cellInfo[col].CellTemplate.ColIndex - 1].Locked = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        private void SetFormula(SheetView sView)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        private void ResetFormula(SheetView sViewTK)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Event CellEditChange
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                // Column positions are treated as 1-based throughout: every Cells access subtracts
                // 1, while GetValueCustom receives them unchanged. The variable suffixes differ
                // from the letters they hold: iCol_H is F, iCol_I is G, iCol_J is P, iCol_K is V,
                // iCol_L is AA and iCol_X is AD.
                int iCol_H = HTKKFile.ColumnLettersToIndex("F");
                int iCol_I = HTKKFile.ColumnLettersToIndex("G");
                int iCol_J = HTKKFile.ColumnLettersToIndex("P");
                int iCol_K = HTKKFile.ColumnLettersToIndex("V");
                int iCol_L = HTKKFile.ColumnLettersToIndex("AA");
                int iCol_X = HTKKFile.ColumnLettersToIndex("AD");

                #region 
                // Choosing an entry in column G: the tab is reset to white first so that only the
                // check below can turn it pink again, and any earlier message on the G cell is
                // cleared before the lookup.
                if (iCol == iCol_I)
                {
                    winFpSpread.TabStrip[0].BackColor = Color.White;
                    //Nếu Validate trên cột này trước đó thì remove đi
                    HTKKFile.RemoveValidate(sView, (int)iRow - 1, iCol_I - 1, false);

                    // With no catalog loaded the dictionary is empty and this branch changes
                    // nothing beyond the reset above.
                    foreach (KeyValuePair<string, string[]> item in dicDMKhoangSan)
                    {
                        string[] valsPara = item.Value;
                        if (valsPara.Length > 3)
                        {
                            // Entries are matched by trimmed display text, not by key, and the
                            // first match in dictionary order wins, so of two keys with the same
                            // text only the first is ever selected here. No match leaves F, P, AA
                            // and V untouched.
                            if (valsPara[2].Trim() == sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim())
                            {
                                // An entry whose index 4 value converts to integer 0 gets message
                                // E_26 on column G and turns the tab pink, but its values are
                                // still copied into the row below.
                                if (ConvertHelpers.ConvertToInt(valsPara[4], 0) == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, iCol_I - 1
                                    , HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26")), 0);
                                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                                }

                                // Column F receives the dictionary key, which for the new catalog
                                // is the composite key built in GetDMKhoangSanNew; Validate_0,
                                // validateTaiNguyen and getDonGia later look that text up in
                                // _dmKSData.
                                sView.Cells[(int)iRow - 1, iCol_H - 1].Text = item.Key;
                                sView.Cells[(int)iRow - 1, iCol_J - 1].Text = valsPara[3];
                                // A positive value already in column AD forces AA to "0";
                                // otherwise AA takes the catalog value at index 4. Example: AD = 5
                                // gives AA = "0", while AD = 0 gives AA the index 4 value.
                                if (ConvertHelpers.ConvertToDouble1(sView.Cells[(int)iRow - 1, iCol_X - 1].Text) > 0)
                                    sView.Cells[(int)iRow - 1, iCol_L - 1].Text = "0";
                                else sView.Cells[(int)iRow - 1, iCol_L - 1].Text = valsPara[4];

                                //sửa theo thông tư 19,/2021/tt-btc
                                if (valsPara[5] == "1" || valsPara[1] == "1101")
                                    sView.Cells[(int)iRow - 1, iCol_L - 1].Locked = false;
                                else sView.Cells[(int)iRow - 1, iCol_L - 1].Locked = true;
                                // Column P is made editable whenever an entry is chosen;
                                // CellClick_0 locks it again only when it is clicked while F is
                                // empty.
                                sView.Cells[(int)iRow - 1, iCol_J - 1].Locked = false;

                                // Column V is prefilled from getDonGia with the key just written
                                // to F; it becomes 0 when the matched item has no positive cqtgia.
                                // The break stops at the first matching entry.
                                double _dongia = getDonGia(item.Key);
                                sView.Cells[(int)iRow - 1, iCol_K - 1].Value = _dongia;
                                break;
                            }
                        }
                    }
                }

                // Editing column V toggles the lock on AD: a positive V locks it, zero or empty
                // unlocks it. UpdateFormula_0 and FinishImportXML apply the same rule.
                if (iCol == iCol_K)
                {
                    string valColK = GeneralFunctions.GetValueCustom(sView, (int)iRow, (int)iCol, "NumberCellType");
                    if (ConvertHelpers.ConvertToDouble(valColK) > 0)
                    {
                        sView.Cells[(int)iRow - 1, iCol_X - 1].Locked = true;
                    }
                    else sView.Cells[(int)iRow - 1, iCol_X - 1].Locked = false;
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// ValueChanged
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

                #region Declare
                SheetView sView = winFpSpread.Sheets[0];
                int iCol_H = HTKKFile.ColumnLettersToIndex("F");
                int iCol_I = HTKKFile.ColumnLettersToIndex("G");
                int iCol_J = HTKKFile.ColumnLettersToIndex("P");
                int iCol_K = HTKKFile.ColumnLettersToIndex("V");
                int iCol_L = HTKKFile.ColumnLettersToIndex("AA");
                int iCol_X = HTKKFile.ColumnLettersToIndex("AD");
                #endregion

                // A positive V resets AD to "0" and restores column AA from the catalog entry
                // whose display text matches column G, undoing a "0" written by CellEditchange_0
                // or by the AD branch below. A zero V leaves AD and AA as they are, but the value
                // check still runs.
                if (iCol == iCol_K)
                {
                    string valColK = GeneralFunctions.GetValueCustom(sView, (int)iRow, (int)iCol, "NumberCellType");
                    if (ConvertHelpers.ConvertToDouble(valColK) > 0)
                    {
                        sView.Cells[(int)iRow - 1, iCol_X - 1].Text = "0";
                        sView.Cells[(int)iRow - 1, iCol_X - 1].Locked = false;
                        foreach (KeyValuePair<string, string[]> item in dicDMKhoangSan)
                        {
                            string[] valsPara = item.Value;
                            if (valsPara.Length > 3)
                            {
                                if (valsPara[2].Trim() == sView.Cells[(int)iRow - 1, iCol_I - 1].Text.Trim())
                                {
                                    sView.Cells[(int)iRow - 1, iCol_L - 1].Text = valsPara[4];
                                    break;
                                }
                            }
                        }
                    }

                    //validate Trị giá giá tính thuế
                    validateTaiNguyen(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
                }

                // A positive AD clears both AA and V to "0"; a later positive entry in V then
                // restores AA through the branch above. AD of zero or below changes nothing.
                if (iCol == iCol_X)
                {
                    if (ConvertHelpers.ConvertToDouble(sView.Cells[(int)iRow - 1, iCol_X - 1].Value) > 0)
                    {
                        sView.Cells[(int)iRow - 1, iCol_L - 1].Text = "0";
                        sView.Cells[(int)iRow - 1, iCol_K - 1].Text = "0";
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
        /// Click
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                int iCol_H = HTKKFile.ColumnLettersToIndex("F");
                int iCol_I = HTKKFile.ColumnLettersToIndex("G");
                int iCol_J = HTKKFile.ColumnLettersToIndex("P");

                // Clicking column P on a row with an empty column F locks that P cell, so P can
                // only be typed into after an entry has been chosen in G.
                if (iCol == iCol_J)
                {
                    //lock tiep cac cell phía dưới
                    if (HTKKFormater.isNullString(sView.Cells[(int)iRow - 1, iCol_H - 1].Text))
                    {
                        sView.Cells[(int)iRow - 1, (int)iCol - 1].Locked = true;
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
        /// Xác nhận dữ liệu kê khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="levelWarning"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,
            Dictionary<int, int> levelWarning)
        {
            // Always returns true; problems are reported only through cell marks, messages and the
            // tab color set by Validate_0, and any exception from it reaches the caller.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }

        /// <summary>
        /// Rechecks every data row of every table on the first sheet and recomputes the tab color.
        /// Severity is tracked in valResult: 2 for an error shown pink, 1 for a warning shown
        /// yellow, 0 for none; a warning never lowers an existing error.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            Dictionary<int, int> levelWarning)
        {
            // The starting severity comes from key 0 of levelWarning, or 0 when that key is
            // absent; the dictionary is only read, so the result shows only through the tab color.
            int valResult = 0;
            levelWarning.TryGetValue(0, out valResult);
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                int iCol_E_MA_CQT = HTKKFile.ColumnLettersToIndex("E");
                int iCol_F_MAQ = HTKKFile.ColumnLettersToIndex("F");
                int iCol_G_TEN_TNG = HTKKFile.ColumnLettersToIndex("G");
                int iCol_P_DVT = HTKKFile.ColumnLettersToIndex("P");
                int iCol_S_GIA_THANH_TOAN = HTKKFile.ColumnLettersToIndex("S");
                int iCol_V_SL = HTKKFile.ColumnLettersToIndex("V");
                int iCol_AA_THUE_SUAT = HTKKFile.ColumnLettersToIndex("AA");
                int iCol_AD_SL_MIEN_GIAM = HTKKFile.ColumnLettersToIndex("AD");
                int iCol_AG_GIA_TINH_THUE = HTKKFile.ColumnLettersToIndex("AG");
                int iCol_AJ_TRG_KHAU_TRU = HTKKFile.ColumnLettersToIndex("AJ");
                // Maps a table index to the first row index in it whose column G is filled; only
                // membership is tested afterwards.
                Dictionary<int, int> dicTb5 = new Dictionary<int, int>();
                bool isCheckT3 = false;
                Dictionary<int, int[]> dicKiemTraTaiNguyenMoi = new Dictionary<int, int[]>();

                // Tables are visited in order, and the loop index tb is the key the period checks
                // after the loop test.
                List<HTKKCMCTableInfo> tablesTnk = ToKhaiInfo.SheetInfos[0].Tables;
                for (int tb = 0; tb < tablesTnk.Count; tb++)
                {

                    // Get row data table
                    int iStartTable = tablesTnk[tb].Location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rowValInlernal = tablesTnk[tb].RowsValues;
                    #region Check dữ liệu
                    for (int i = 0; i < rowValInlernal.Count; i++)
                    {
                        // Values are read with the 1-based row start + i, while marks and removals
                        // use start + i - 1, the 0-based Cells index of the same row. Example:
                        // start 20 and i 0 read row 20 and mark Cells row 19.
                        string valColMa = GeneralFunctions.GetValueCustom(sView, iStartTable + i, iCol_F_MAQ, "TextCellType");
                        string valColC = GeneralFunctions.GetValueCustom(sView, iStartTable + i, iCol_S_GIA_THANH_TOAN, "NumberCellType");
                        string valColD = GeneralFunctions.GetValueCustom(sView, iStartTable + i, iCol_V_SL, "NumberCellType");
                        string valColE = GeneralFunctions.GetValueCustom(sView, iStartTable + i, iCol_AA_THUE_SUAT, "NumberCellType");
                        string valColF = GeneralFunctions.GetValueCustom(sView, iStartTable + i, iCol_AD_SL_MIEN_GIAM, "NumberCellType");
                        string valColG = GeneralFunctions.GetValueCustom(sView, iStartTable + i, iCol_AJ_TRG_KHAU_TRU, "NumberCellType");
                        string valColH = GeneralFunctions.GetValueCustom(sView, iStartTable + i, iCol_AG_GIA_TINH_THUE, "NumberCellType");
                        string valColI = GeneralFunctions.GetValueCustom(sView, iStartTable + i, iCol_G_TEN_TNG, "0");

                        //Remove các Validate cũ (nếu có).
                        HTKKFile.RemoveValidate(sView, iStartTable + i - 1, iCol_G_TEN_TNG - 1, false);

                        //Nếu có mã tài nguyên và danh mục tài nguyên tồn tại
                        if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0)
                        {
                            // The item is the first whose id contains the F text, so F need only
                            // be a substring of an id; with a full composite key in F, its own
                            // entry matches. An empty or zero thuesuat on that item is error E_26
                            // on column G.
                            CatalogItem itemCheck = _dmKSData.Find(x => x.id.Contains(valColMa));
                            if (itemCheck != null)
                            {
                                if (HTKKFormater.isNullString(itemCheck.thuesuat) || ConvertHelpers.ConvertToInt(itemCheck.thuesuat, 0) == 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, iStartTable + i - 1, iCol_G_TEN_TNG - 1
                                    , HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26")), 0);
                                    valResult = 2;
                                }
                            }
                        }
                        //Nếu tên tài nguyên rỗng nhưng 1 trong các cột khác nhập liệu khác 0
                        if (string.IsNullOrEmpty(valColI)
                            && (ConvertHelpers.ConvertToDouble(valColC) > 0 || ConvertHelpers.ConvertToDouble(valColD) > 0
                            || ConvertHelpers.ConvertToDouble(valColE) > 0 || ConvertHelpers.ConvertToDouble(valColF) > 0
                            || ConvertHelpers.ConvertToDouble(valColG) > 0))
                        {
                            // A row with empty G but a positive value in any of columns S, V, AA,
                            // AD or AJ is error E_17 on G; zero or negative values do not trigger
                            // it.
                            HTKKFile.SetNodeBackGroundPink(sView, iStartTable + i - 1, iCol_G_TEN_TNG - 1
                                    , HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17")), 0);
                            valResult = 2;
                        }
                        // Trị giá khấu trừ > TNG, KT được khấu trừ
                        if (ConvertHelpers.ConvertToDouble(valColG) > ConvertHelpers.ConvertToDouble(valColH))
                        {
                            // AJ greater than AG is error E_15 on AJ; equal values pass, so AJ 100
                            // with AG 100 clears the mark.
                            HTKKFile.SetNodeBackGroundPink(sView, iStartTable + i - 1, iCol_AJ_TRG_KHAU_TRU - 1
                                , HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")), 0);
                            valResult = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, iStartTable + i - 1, iCol_AJ_TRG_KHAU_TRU - 1, false);
                        }

                        //Remove các Validate cũ (nếu có) đối với giá tính thuế
                        HTKKFile.RemoveValidate(sView, iStartTable + i - 1, iCol_V_SL - 1, false);
                        //Nếu có mã tài nguyên và danh mục tài nguyên tồn tại
                        if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0)
                        {
                            // The lower-bound check on column V applies only when AD is zero and V
                            // is non-zero; V = 0 skips it, so an empty V is never flagged here.
                            if (ConvertHelpers.ToNumber(valColF, ".") == 0 && ConvertHelpers.ToNumber(valColD, ".") != 0)
                            {

                                bool valTypeCheck = true;
                                CatalogItem itemCheck = _dmKSData.Find(x => x.id.Contains(valColMa));
                                if (itemCheck != null)
                                {
                                    //Nếu là danh mục mới
                                    if (ConvertHelpers.ToNumber(itemCheck.cqtgia, ".") > 0)
                                    {
                                        // A positive cqtgia replaces giatoithieu as the only lower
                                        // bound. Example: cqtgia 500 and V = 450 gives error E_25
                                        // without consulting giatoithieu; cqtgia 0, giatoithieu
                                        // 300 and V = 250 gives error E_24.
                                        valTypeCheck = false;
                                        if (ConvertHelpers.ToNumber(valColD, ".") < ConvertHelpers.ToNumber(itemCheck.cqtgia, "."))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, iStartTable + i - 1, iCol_V_SL - 1
                                            , HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), 0);
                                            valResult = 2;
                                        }
                                    }
                                    if (valTypeCheck)
                                    {
                                        if (ConvertHelpers.ToNumber(valColD, ".") < ConvertHelpers.ToNumber(itemCheck.giatoithieu, "."))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, iStartTable + i - 1, iCol_V_SL - 1
                                            , HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                                            valResult = 2;
                                        }
                                    }
                                }
                            }
                        }

                        //Check loại khi T3 có dữ liệu ở cột 14 thì không được có dữ liệu tại cột 17 và ngược lại
                        if (!HTKKFormater.isNullString(valColI))
                        {
                            // Only the first filled row of each table is recorded, since the
                            // period checks after the loop only ask whether a table has any.
                            if (!dicTb5.ContainsKey(tb))
                                dicTb5.Add(tb, i);
                        }

                        //check trường hợp xóa tên tài nguyên thuế suất mà có dữ liệu thì cũng báo lỗi
                        if (!string.IsNullOrEmpty(valColI) && ConvertHelpers.ConvertToDouble(valColC) == 0)
                        {
                            HTKKFile.SetNodeBackGroundYellow(sView, iStartTable + i - 1, iCol_S_GIA_THANH_TOAN - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")));
                            // A filled G with S converting to 0 is warning E_19 in yellow on S; it
                            // raises valResult to 1 only from 0, so an earlier error stays at 2.
                            if (valResult == 0)
                                valResult = 1;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, iStartTable + i - 1, iCol_S_GIA_THANH_TOAN - 1, false);
                        }
                    }
                    #endregion
                }

                // For period kind "M" any filled row in table 2 is an error shown in modal message
                // 0292; for "D" rows in table 0 or 1 give message 0293. Before each dialog the
                // grid layout is resumed and every running process named ProgressIndicatorTest is
                // killed. The tab color set afterwards reflects the final severity.
                if (PeriodInfo.KieuKy == "M" && dicTb5.ContainsKey(2))
                {
                    winFpSpread.ResumeLayout();
                    valResult = 2;
                    System.Diagnostics.Process[] prs1 = System.Diagnostics.Process.GetProcessesByName("ProgressIndicatorTest");
                    for (int i = 0; i < prs1.Length; i++)
                    {
                        Process pr1 = prs1[i];
                        pr1.Kill();
                    }
                    frmMessage frm = new frmMessage("0292", "3", "3", "Thông báo");
                    frm.ShowDialog();
                }

                if (PeriodInfo.KieuKy == "D" && (dicTb5.ContainsKey(1) || dicTb5.ContainsKey(0)))
                {
                    winFpSpread.ResumeLayout();
                    valResult = 2;
                    System.Diagnostics.Process[] prs1 = System.Diagnostics.Process.GetProcessesByName("ProgressIndicatorTest");
                    for (int i = 0; i < prs1.Length; i++)
                    {
                        Process pr1 = prs1[i];
                        pr1.Kill();
                    }
                    frmMessage frm = new frmMessage("0293", "3", "3", "Thông báo");
                    frm.ShowDialog();
                }
                //Change màu sheet
                if (valResult == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (valResult == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        /// <summary>
        /// Get data Khoảng sản
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                // Later calls return the cache whatever pathFile is; a file with no kept rows
                // leaves the cache empty, so the next call reads again.
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;
                Dictionary<string, string[]> dicDM = new Dictionary<string, string[]>();
                Dictionary<string, string> dic = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                // With XmlResolver null, external resources referenced by the document are not
                // loaded.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(pathFile);
                // Every Cell element anywhere in the document is read, and each must carry a Value
                // attribute; a missing one throws and ends the load.
                XmlNodeList xmlList = xmlDoc.GetElementsByTagName("Cell");
                foreach (XmlNode node in xmlList)
                {
                    string valsAtr = node.Attributes["Value"].Value;
                    //Ma---Ten---TN---Dvt---Vo nghia vi $$$
                    string[] vals = Regex.Split(valsAtr, "###");
                    // Index 1 becomes the key and index 2 the display text, and the whole split
                    // array is kept as the field array. Example: "x###k###t###u###r###f###1" gives
                    // key "k" with text "t".
                    string key = vals[1];
                    string value = vals[2];
                    // Only rows whose last field is "1" are kept. A repeated key makes Add throw,
                    // which the catch below turns into null with the shared dictionaries left as
                    // they were.
                    if (vals[vals.Length - 1] == "1")
                    {
                        dic.Add(key, value);
                        dicDM.Add(key, vals);
                    }
                }
                // The shared dictionaries are replaced only after the whole file has been read.
                dicDMKhoangSan = dicDM;
                dicDMKhoangSanTmp = dic;
                return dic;
            }
            catch (Exception ex)
            {
                // Failures are logged and give null rather than an exception, so callers must
                // handle a null dictionary.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Get dữ liệu mới
        /// </summary>
        /// <param name="pathDms"></param>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMKhoangSanNew(List<PathDm> pathDms, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Set before the cache check, so a repeated call still enables the id/code
                // conversions.
                _isDmMoi = true;
                if (dicDMKhoangSanTmp.Count > 0)
                    return dicDMKhoangSanTmp;
                // Emptied on every uncached call, including calls that then return null early.
                _dmKSData = new List<CatalogItem>();
                HTKKDanhmuc.CatalogItem itemdm;
                List<CatalogItem> data = new List<CatalogItem>();

                Dictionary<string, string[]> dicDM = new Dictionary<string, string[]>();
                Dictionary<string, string> dic = new Dictionary<string, string>();
                Serializer ser = new Serializer();

                // No paths gives null, with _dmKSData already emptied and the dictionaries
                // untouched.
                if (pathDms == null || pathDms.Count == 0)
                {
                    return null;
                }
                foreach (PathDm item in pathDms)
                {
                    if (item == null)
                        continue;
                    if (item.dmNew)
                    {
                        // Price-list paths are collected before the catalog paths are checked, so
                        // they are kept even for an entry skipped just below.
                        if (item.pathDonGiaTinh != null && item.pathDonGiaTinh.Count > 0)
                        {
                            foreach (var p in item.pathDonGiaTinh)
                            {
                                string o = pathDonGiaTinh.Find(q => q.Equals(p));
                                if (HTKKFormater.isNullString(o))
                                    pathDonGiaTinh.Add(p);
                            }
                        }
                        // An entry without a catalog data path or without pathSaveInt contributes
                        // nothing else.
                        if (HTKKFormater.isNullString(item.pathDataDm) || HTKKFormater.isNullString(item.pathSaveInt))
                        {
                            continue;
                        }

                        // The config comes from pathSaveDataFile when that file exists, otherwise
                        // from pathSaveInt; the catalog itself always comes from pathDataDm.
                        string pathSaveDataFile = item.pathSaveDataFile;
                        if (!File.Exists(pathSaveDataFile))
                            pathSaveDataFile = item.pathSaveInt;
                        string content = File.ReadAllText(pathSaveDataFile);
                        dmconfig config = ser.Deserialize<dmconfig>(content);
                        content = File.ReadAllText(item.pathDataDm);
                        danhmuc dm = ser.Deserialize<danhmuc>(content);
                        if (dm != null && dm.items.Count > 0
                            && config != null && config.dmcfs.Count > 0)
                        {
                            List<CatalogItem> dmItem = dm.items;
                            CatalogConfigEntry dmConfig = null;
                            // The first config entry whose type equals the catalog's type is used.
                            foreach (var item1 in config.dmcfs)
                            {
                                if (!HTKKFormater.isNullString(item1.type) && item1.type.Equals(dm.type))
                                {
                                    dmConfig = item1;
                                    break;
                                }
                            }
                            // A catalog without a matching config entry that has cells ends the
                            // whole call with null, discarding items gathered from earlier paths
                            // and leaving the shared dictionaries as they were.
                            if (dmConfig == null || dmConfig.cells == null || dmConfig.cells.Count == 0)
                                return null;
                            for (int r = 0; r < dmItem.Count; r++)
                            {
                                CatalogItem dmDtl = dmItem[r];
                                itemdm = dmDtl;
                                if (HTKKFormater.isNullString(dmConfig.active))
                                {
                                    data.Add(dmDtl);
                                }
                                else
                                {
                                    // A non-empty active string is a tilde-delimited id list: with
                                    // "~A~B~" items A and B are kept and item C is dropped, while
                                    // an empty string keeps every item.
                                    if (dmConfig.active.IndexOf("~" + dmDtl.id + "~") > -1)
                                    {
                                        data.Add(dmDtl);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Old-format entries use the flat XML layout that GetDMKhoangSan reads,
                        // loaded from pathSaveDataFileOld when it exists and otherwise from
                        // pathSaveIntOld.
                        string pathSave = item.pathSaveDataFileOld;
                        if (!File.Exists(pathSave))
                            pathSave = item.pathSaveIntOld;

                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(pathSave);
                        XmlNodeList xmlList = xmlDoc.GetElementsByTagName("Cell");
                        foreach (XmlNode node in xmlList)
                        {
                            string valsAtr = node.Attributes["Value"].Value;
                            //Ma---Ten---TN---Dvt---Vo nghia vi $$$
                            string[] vals = Regex.Split(valsAtr, "###");
                            // Kept rows map fields 0 to 4 to id, ma, ten, dvt and thuesuat;
                            // cqtgia, giatoithieu and level are not set here.
                            if (vals[vals.Length - 1] == "1")
                            {
                                itemdm = new CatalogItem();
                                itemdm.id = vals[0];
                                itemdm.ma = vals[1];
                                itemdm.ten = vals[2];
                                itemdm.dvt = vals[3];
                                itemdm.thuesuat = vals[4];
                                data.Add(itemdm);
                            }
                        }
                    }

                }
                if (data != null && data.Count > 0)
                {
                    // Price rows are fetched for all collected paths and the period. nData starts
                    // as a deep copy, so data can be enumerated while nData is rebuilt.
                    List<CatalogItem> lstDonGia = GeneralFunctions.getDmTaiNguyenForTinh(pathDonGiaTinh, PeriodInfo);
                    List<CatalogItem> nData = Serializer.DeepCopy<List<CatalogItem>>(data);
                    if (lstDonGia != null && lstDonGia.Count > 0)
                    {
                        foreach (var itItem in data)
                        {
                            var lsFound = lstDonGia.FindAll(obj => obj.id.Equals(itItem.id));
                            if (lsFound != null && lsFound.Count > 0)
                            {
                                var itF = nData.Find(obj => obj.id == itItem.id);
                                // The index is taken before the original is removed, so the copies
                                // land where it stood. Example: item A at index 2 with price rows
                                // 300 and 500 becomes two copies of A at indexes 2 and 3 with
                                // cqtgia 300 and 500.
                                var ind = nData.FindIndex(obj => obj.id == itItem.id);
                                if (itF != null)
                                {
                                    nData.Remove(itF);
                                }

                                for (int idx = 0; idx < lsFound.Count; idx++)
                                {
                                    CatalogItem itTmp = Serializer.DeepCopy<CatalogItem>(itItem);
                                    itTmp.cqtgia = lsFound[idx].cqtgia;
                                    nData.Insert(ind + idx, itTmp);
                                }
                            }
                        }
                        // data now holds the expanded list; items without price rows pass through
                        // unchanged.
                        data = Serializer.DeepCopy<List<CatalogItem>>(nData);
                    }
                    // Second pass collapses entries that share the same ten.
                    // getTaiNguyenForCombobox picks the replacement from all same-named entries;
                    // when it returns null, the entry is still kept unchanged if its id equals
                    // that of the first same-named entry, and dropped otherwise.
                    nData = new List<CatalogItem>();
                    foreach (var itemRemove in data)
                    {
                        var ten = itemRemove.ten;
                        var lsFound = data.FindAll(obj => obj.ten.Equals(ten));
                        var tmpFind = Serializer.DeepCopy<CatalogItem>(itemRemove);
                        if (lsFound != null && lsFound.Count > 1)
                        {
                            tmpFind = GeneralFunctions.getTaiNguyenForCombobox(tmpFind, lsFound);
                            if (tmpFind == null && itemRemove.id == lsFound[0].id)
                            {
                                //để xử lý việc loại bỏ > 1 Tài nguyên
                                nData.Add(Serializer.DeepCopy<CatalogItem>(itemRemove));
                            }
                        }
                        if (tmpFind != null)
                        {
                            // A numeric level prefixes ten with the result of addSpace for that
                            // level; a missing or non-numeric level leaves ten as is.
                            if (!HTKKFormater.isNullString(tmpFind.level) && HTKKFormater.IsNumber(tmpFind.level))
                            {
                                tmpFind.ten = HTKKFile.addSpace(ConvertHelpers.ConvertToInt(tmpFind.level, 0)) + tmpFind.ten;
                            }
                            nData.Add(tmpFind);
                        }
                    }


                    for (int idx = 0; idx < nData.Count; idx++)
                    {
                        var itemRemove = nData[idx];
                        var tmpFind = Serializer.DeepCopy<CatalogItem>(itemRemove);
                        // The composite key joins id, ma, thuesuat, giatoithieu and cqtgia with
                        // underscores. Example: id "A", ma "M", thuesuat "10", empty giatoithieu
                        // and cqtgia "500" give "A_M_10__500", so price variants of one item get
                        // distinct keys.
                        var keyMau = tmpFind.id + "_" + tmpFind.ma + "_" + tmpFind.thuesuat + "_" + tmpFind.giatoithieu + "_" + tmpFind.cqtgia;
                        // The field array follows the flat-XML layout at indexes 1 to 4, with "0"
                        // at index 5 and "1" last, so the grid handlers read both catalog kinds
                        // the same way; for entries built here the AA unlock test depends only on
                        // index 1.
                        string[] valsPara = new string[] { keyMau, tmpFind.ma, tmpFind.ten, tmpFind.dvt, tmpFind.thuesuat, "0", "1" };
                        tmpFind.id = keyMau;
                        // An exact repeat of a composite key is skipped, keeping the first, so the
                        // Add calls below cannot throw.
                        if (dicDM.ContainsKey(keyMau))
                        {
                            continue;
                        }
                        string value = valsPara[2];
                        dic.Add(keyMau, value);
                        dicDM.Add(keyMau, valsPara);

                        // The stored copy carries the composite key as its id, which getDonGia,
                        // the validators and convertId2Ma match against.
                        _dmKSData.Add(tmpFind);
                    }
                }
                // The shared dictionaries are replaced only on success; an exception is logged and
                // gives null, with _dmKSData possibly partly filled.
                dicDMKhoangSan = dicDM;
                dicDMKhoangSanTmp = dic;
                return dic;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }

        }

        /// get items danh muc den chuc nang kjhac
        public List<CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            // Returns the live list, not a copy, so changes made by the caller are seen by this
            // instance's validators and conversions.
            return _dmKSData;
        }

        /// <summary>
        /// Get dữ liệu danh mục đơn vị
        /// </summary>
        /// <param name="pathFile"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {
                // Cached after the first non-empty load; an empty file leaves the cache empty, so
                // the next call reads again.
                if (dicDMDonVi.Count > 0)
                    return dicDMDonVi;
                Dictionary<string, string> dic = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(pathFile);
                XmlNodeList xmlList = xmlDoc.GetElementsByTagName("Item");
                int i = 0;
                foreach (XmlNode node in xmlList)
                {
                    string value = node.Attributes["value"].Value;
                    i++;
                    // Keys are positions counted from 1 in document order: three Item elements
                    // give keys "1", "2" and "3". Each Item must have a value attribute.
                    dic.Add(i.ToString(), value);
                }

                dicDMDonVi = dic;
                return dic;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Xử lý logic remove nhiều Row
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="frRow"></param>
        /// <param name="rowCount"></param>
        /// <param name="sInfo"></param>
        public static void RemoveDataRows(SheetView sView, int frRow, int rowCount, HTKKCMCSheetInfo sInfo)
        {
            try
            {
                // frRow is 0-based. Tables whose 1-based start lies after frRow + 1 are shifted
                // with Increment(-rowCount), then static cells are shifted from frRow. Example:
                // removing 2 rows at frRow 9 (row 10) shifts a table starting at row 15 by -2,
                // while one starting at row 10 keeps its start.
                if (rowCount == 0)
                    return;
                sView.Rows.Remove(frRow, rowCount);
                foreach (HTKKCMCTableInfo table in sInfo.Tables)
                {
                    if (table.Location.DataLocationTemplateRowStart > frRow + 1)
                    {
                        table.Increment(rowCount * -1);
                    }
                }
                sInfo.IncrementStaticCell(frRow, rowCount * -1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm reindexing Lại cột STT
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="tableInfo"></param>
        public static void fpSpReindexingTableTemplate(SheetView sView, HTKKCMCTableInfo tableInfo)
        {
            try
            {
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // Numbers each data row from 1. With CellTableSTT set, its value is prefixed,
                    // so "2" gives "2.1", "2.2"; otherwise the text is plain "1", "2". Rows are
                    // addressed as the 1-based template start minus 1.
                    if (tableInfo.CellTableSTT != null)
                    {
                        sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, tableInfo.iColumnSTT - 1].Text = tableInfo.CellTableSTT.Value + "." + (i + 1);
                    }
                    else sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, tableInfo.iColumnSTT - 1].Text = (i + 1).ToString();
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Event Export XML 
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="xmlNode"></param>
        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                #region DmConfig
                // --------------------- Gendefault tài nguyên -------------------------
                XmlDocument xmlDoc = new XmlDocument();
                // The template path is InterfaceTemplateXml plus the first sheet's DataFile, then
                // "_xml_", the version with dots removed and ".xml"; version "2.0" gives a name
                // ending in "_xml_20.xml".
                string key = string.Format("{0}_xml_{1}.xml", ToKhaiInfo.InterfaceTemplateXml + ToKhaiInfo.SheetInfos[0].DataFile, ToKhaiInfo.VersionXML.Replace(".", ""));
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(key);
                // Each of the three sections must exist under the exported node, since their
                // InnerXml is read without a null check.
                XmlNode keInTnK = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/TaiNguyenKhaiThac");
                XmlNode keThuMuaGom = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/TaiNguyenThuMuaGom");
                XmlNode keTichThu = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/TaiNguyenTichThuGiaoBan");
                //Gen dữ liệu default xml cho 3 bảng
                XmlNode node1;
                // An empty section receives one default row from the template through
                // genDefaultXmlNull, which returns the row's parent so that its InnerXml is
                // exactly the row element.
                if (keInTnK.InnerXml == null || keInTnK.InnerXml == "")
                {
                    node1 = genDefaultXmlNull("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/TaiNguyenKhaiThac/ThueTaiNguyenKhaiThac", xmlDoc);
                    keInTnK.InnerXml = node1.InnerXml;
                }
                if (keThuMuaGom.InnerXml == null || keThuMuaGom.InnerXml == "")
                {
                    node1 = genDefaultXmlNull("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/TaiNguyenThuMuaGom/ThueTaiNguyenThuMuaGom", xmlDoc);
                    keThuMuaGom.InnerXml = node1.InnerXml;
                    // For the second and third sections every attribute of the default row except
                    // id is removed; the first section keeps all template attributes. ToList takes
                    // a snapshot so attributes can be removed while iterating.
                    if (keThuMuaGom.HasChildNodes)
                    {
                        node1 = keThuMuaGom.ChildNodes[0];
                        foreach (XmlAttribute attr in node1.Attributes.Cast<XmlAttribute>().ToList())
                        {
                            if (attr.Name != "id")
                                node1.Attributes.Remove(attr);
                        }
                    }
                }
                if (keTichThu.InnerXml == null || keTichThu.InnerXml == "")
                {
                    node1 = genDefaultXmlNull("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/TaiNguyenTichThuGiaoBan/ThueTaiNguyenTichThuGiaoBan", xmlDoc);
                    keTichThu.InnerXml = node1.InnerXml;
                    if (keTichThu.HasChildNodes)
                    {
                        node1 = keTichThu.ChildNodes[0];
                        foreach (XmlAttribute attr in node1.Attributes.Cast<XmlAttribute>().ToList())
                        {
                            if (attr.Name != "id")
                                node1.Attributes.Remove(attr);
                        }
                    }
                }

                //Convert Id to ma
                if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                {
                    // Each ct1 text is mapped from composite key to ma, only when the period
                    // variables contain IS_DM_MOI and GetDMKhoangSanNew has set _isDmMoi.
                    convertId2Ma(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/TaiNguyenKhaiThac/ThueTaiNguyenKhaiThac/ct1");
                    convertId2Ma(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/TaiNguyenThuMuaGom/ThueTaiNguyenThuMuaGom/ct1");
                    convertId2Ma(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/TaiNguyenTichThuGiaoBan/ThueTaiNguyenTichThuGiaoBan/ct1");
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Fills a template row with defaults: id becomes "ID_1" and children ct4 to ct10 get zero
        /// texts with the decimals shown, while other children keep their template text. The
        /// template document is changed in place.
        /// </summary>
        private XmlNode genDefaultXmlNull(string pathNode, XmlDocument reValues)
        {
            try
            {
                XmlNode node = reValues.SelectSingleNode(pathNode);
                node.Attributes["id"].Value = "ID_1";
                foreach (XmlNode child in node.ChildNodes)
                {
                    switch (child.Name)
                    {
                        case "ct4": child.InnerXml = "0.000"; break;
                        case "ct5": child.InnerXml = "0.00"; break;
                        case "ct6": child.InnerXml = "0.000"; break;
                        case "ct7": child.InnerXml = "0"; break;
                        case "ct8": child.InnerXml = "0"; break;
                        case "ct9": child.InnerXml = "0.00"; break;
                        case "ct10": child.InnerXml = "0"; break;
                    }
                }
                // Returning the parent lets the caller copy the row element itself through
                // InnerXml; any failure, such as a missing node, is logged and gives null.
                return node.ParentNode;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Event UpdateFormula
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                int iCol_A = HTKKFile.ColumnLettersToIndex("F");
                int iCol_B = HTKKFile.ColumnLettersToIndex("G");
                int iCol_C = HTKKFile.ColumnLettersToIndex("P");
                int iCol_D = HTKKFile.ColumnLettersToIndex("V");
                int iCol_E = HTKKFile.ColumnLettersToIndex("AA");
                int iCol_X = HTKKFile.ColumnLettersToIndex("AD");
                // ActiveRow.Index is 0-based, so iRowIndex is the 1-based active row;
                // GetValueCustom reads iRowIndex + 1 and Cells uses iRowIndex, both meaning the
                // row just below the active one. Example: active index 4 reads 1-based row 6 and
                // locks 0-based row 5.
                int iRowIndex = sView.ActiveRow.Index + 1;
                string valC = GeneralFunctions.GetValueCustom(sView, iRowIndex + 1, iCol_D, "NumberCellType");
                if (ConvertHelpers.ConvertToDouble(valC) > 0)
                {
                    sView.Cells[iRowIndex, iCol_X - 1].Locked = true;
                }
                else sView.Cells[iRowIndex, iCol_X - 1].Locked = false;
            }
            catch (Exception ex)
            {
                // Failures here are only logged, not rethrown.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm event sau khi import
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfoTN = ToKhaiInfo.SheetInfos[0];

                int iCol_A = HTKKFile.ColumnLettersToIndex("F");
                int iCol_B = HTKKFile.ColumnLettersToIndex("G");
                int iCol_C = HTKKFile.ColumnLettersToIndex("P");
                int iCol_D = HTKKFile.ColumnLettersToIndex("V");
                int iCol_E = HTKKFile.ColumnLettersToIndex("AA");
                int iCol_X = HTKKFile.ColumnLettersToIndex("AD");

                // After an import, brings every row of every table in line with the catalog: the
                // AD lock from V, and F, P and AA from the entry matching G, by the same rules as
                // CellEditchange_0 but without the E_26 mark or a price in V.
                for (int idxTable = 0; idxTable < sheetInfoTN.Tables.Count; idxTable++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfoTN.Tables[idxTable];

                    int iStartTable = tableInfo.Location.DataLocationTemplateRowStart;
                    for (int _rowIdx = 0; _rowIdx < tableInfo.RowsValues.Count; _rowIdx++)
                    {
                        #region 5.1_CT19_20_21_22_23_26_27_28_29_31
                        foreach (KeyValuePair<string, string[]> item in dicDMKhoangSan)
                        {
                            // V is read and the AD lock set once per catalog entry before the
                            // match test, giving the same result each time; with a non-empty
                            // catalog, rows whose G matches nothing still get their AD lock set.
                            string valColD = GeneralFunctions.GetValueCustom(sView, iStartTable + _rowIdx, iCol_D, "NumberCellType");
                            if (ConvertHelpers.ConvertToDouble(valColD) > 0)
                            {
                                sView.Cells[iStartTable + _rowIdx - 1, iCol_X - 1].Locked = true;
                            }
                            else sView.Cells[iStartTable + _rowIdx - 1, iCol_X - 1].Locked = false;

                            string[] valsPara = item.Value;
                            if (valsPara.Length > 3)
                            {
                                // The first entry whose trimmed display text equals G fills the
                                // row and ends the search for that row.
                                if (valsPara[2].Trim() == sView.Cells[iStartTable + _rowIdx - 1, iCol_B - 1].Text.Trim())
                                {
                                    sView.Cells[iStartTable + _rowIdx - 1, iCol_A - 1].Text = item.Key;
                                    sView.Cells[iStartTable + _rowIdx - 1, iCol_C - 1].Text = valsPara[3];
                                    if (ConvertHelpers.ConvertToDouble1(sView.Cells[iStartTable + _rowIdx - 1, iCol_X - 1].Text) > 0)
                                        sView.Cells[iStartTable + _rowIdx - 1, iCol_E - 1].Text = "0";
                                    else sView.Cells[iStartTable + _rowIdx - 1, iCol_E - 1].Text = valsPara[4];

                                    //sửa theo thông tư 19,/2021/tt-btc
                                    if (valsPara[5] == "1" || valsPara[1] == "1101")
                                        sView.Cells[iStartTable + _rowIdx - 1, iCol_E - 1].Locked = false;
                                    else sView.Cells[iStartTable + _rowIdx - 1, iCol_E - 1].Locked = true;

                                    sView.Cells[iStartTable + _rowIdx - 1, iCol_C - 1].Locked = false;
                                    break;
                                }
                            }
                        }
                        #endregion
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
        /// Used by CellEditchange_0 to prefill column V; returns 0 for an empty code or when
        /// _dmKSData is empty, as after the flat-XML loader.
        /// </summary>
        public double getDonGia(string ma)
        {
            double dd = 0;
            try
            {
                if (!HTKKFormater.isNullString(ma) && _dmKSData != null && _dmKSData.Count > 0)
                {
                    // An entry whose composite id equals the code is preferred; otherwise the
                    // first entry whose id contains it is used. The result is 0 when there is no
                    // authority price.
                    CatalogItem itemCheck = _dmKSData.Find(x => x.id == ma) ?? _dmKSData.Find(x => x.id.Contains(ma));
                    if (itemCheck != null)
                    {
                        if (ConvertHelpers.ToNumber(itemCheck.cqtgia, ".") > 0)
                        {
                            dd = ConvertHelpers.ConvertToDouble1((ConvertHelpers.ToNumber(itemCheck.cqtgia, ".")));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
            return dd;
        }

        /// <summary>
        /// Replaces each node text at path that exactly equals a catalog id with that item's ma;
        /// empty texts and texts matching no id stay unchanged. Does nothing before
        /// GetDMKhoangSanNew has run on this instance.
        /// </summary>
        public void convertId2Ma(System.Xml.XmlNode xmlNode, string path)
        {
            try
            {
                if (!_isDmMoi)
                    return;
                if (xmlNode == null)
                    return;
                XmlNodeList lst = null;
                lst = xmlNode.SelectNodes(path);
                if (lst != null && lst.Count > 0)
                {
                    if (_dmKSData != null && _dmKSData.Count > 0)
                    {
                        foreach (XmlNode node in lst)
                        {
                            string idTN = node.InnerText;
                            if (!HTKKFormater.isNullString(idTN))
                            {
                                // Exact match on the full composite id, so a node already holding
                                // a plain ma matches nothing and is kept.
                                var it = _dmKSData.Find(obj => obj.id.Equals(idTN));
                                if (it != null)
                                    node.InnerText = it.ma;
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
        /// Reverse of convertId2Ma for import: a node whose text equals some item's ma gets the id
        /// of the first such item. When one ma has several composite keys, as after price
        /// expansion, the first in _dmKSData order is chosen; unknown codes stay as they are.
        /// </summary>
        public void convertMa2Id(System.Xml.XmlNode xmlNode, string path, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                if (!_isDmMoi)
                    return;
                if (xmlNode == null)
                    return;
                XmlNodeList lst = null;

                lst = xmlNode.SelectNodes(path);
                if (lst != null && lst.Count > 0)
                {
                    if (_dmKSData != null && _dmKSData.Count > 0)
                    {
                        foreach (XmlNode node in lst)
                        {
                            string maTN = node.InnerText;
                            string[] vIdstmpPara = new string[2];
                            if (!HTKKFormater.isNullString(maTN))
                            {
                                var it = _dmKSData.FindAll(obj => obj.ma.Equals(maTN));
                                if (it != null && it.Count > 0)
                                {
                                    if (!HTKKFormater.isNullString(it[0].id))
                                        vIdstmpPara[0] = it[0].id;
                                }
                            }

                            if (!HTKKFormater.isNullString(vIdstmpPara[1]))
                                node.InnerText = vIdstmpPara[1];
                            else if (!HTKKFormater.isNullString(vIdstmpPara[0])) node.InnerText = vIdstmpPara[0];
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
        /// Turns codes back into composite keys in the three table sections before import, only
        /// when the period variables contain IS_DM_MOI; convertMa2Id also requires _isDmMoi.
        /// </summary>
        public void StartImportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                {
                    convertMa2Id(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/TaiNguyenKhaiThac/ThueTaiNguyenKhaiThac/ct1", PeriodInfo);
                    convertMa2Id(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/TaiNguyenThuMuaGom/ThueTaiNguyenThuMuaGom/ct1", PeriodInfo);
                    convertMa2Id(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/BangChiTietTNguyen/TaiNguyenTichThuGiaoBan/ThueTaiNguyenTichThuGiaoBan/ct1", PeriodInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Single-row form of the column V lower-bound check in Validate_0, called from
        /// CellChange_0 after V changes. It clears and may set the mark on the V cell but does not
        /// change the tab color or any severity.
        /// </summary>
        public void validateTaiNguyen(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

                #region Declare
                SheetView sView = winFpSpread.Sheets[0];
                int iCol_H = HTKKFile.ColumnLettersToIndex("F");
                int iCol_I = HTKKFile.ColumnLettersToIndex("V");
                int iCol_J = HTKKFile.ColumnLettersToIndex("AA");
                int iCol_K = HTKKFile.ColumnLettersToIndex("AD");
                #endregion

                if (iCol == iCol_I)
                {
                    //validate tài nguyên D003.XX.024
                    string valColMa = GeneralFunctions.GetValueCustom(sView, (int)iRow, iCol_H, "TextCellType");
                    string valColI = GeneralFunctions.GetValueCustom(sView, (int)iRow, iCol_I, "NumberCellType");
                    string valColJ = GeneralFunctions.GetValueCustom(sView, (int)iRow, iCol_J, "NumberCellType");
                    string valColK = GeneralFunctions.GetValueCustom(sView, (int)iRow, iCol_K, "NumberCellType");
                    HTKKFile.RemoveValidate(sView, (int)iRow - 1, iCol_I - 1, false);
                    // Requires a code in F, a loaded _dmKSData, AD equal to 0 and V not 0;
                    // otherwise the V cell is left without a mark.
                    if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0 && ConvertHelpers.ToNumber(valColK, ".") == 0
                        && ConvertHelpers.ToNumber(valColI, ".") != 0)
                    {
                        bool valTypeCheck = true;
                        CatalogItem itemCheck = _dmKSData.Find(x => x.id.Contains(valColMa));
                        if (itemCheck != null)
                        {
                            //Nếu là danh mục mới
                            if (ConvertHelpers.ToNumber(itemCheck.cqtgia, ".") > 0)
                            {
                                // As in Validate_0, a positive cqtgia is the only bound (E_25) and
                                // giatoithieu applies only without it (E_24).
                                valTypeCheck = false;
                                if (ConvertHelpers.ToNumber(valColI, ".") < ConvertHelpers.ToNumber(itemCheck.cqtgia, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, iCol_I - 1
                                    , HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), 0);
                                }

                            }
                            if (valTypeCheck)
                            {
                                if (ConvertHelpers.ToNumber(valColI, ".") < ConvertHelpers.ToNumber(itemCheck.giatoithieu, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, iCol_I - 1
                                    , HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                                }
                            }
                        }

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
        /// Runs the same V lower-bound check as validateTaiNguyen, but only when the edited column
        /// is G; the mark is still placed on column V of that row.
        /// </summary>
        public void validateThueSuat(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

                #region Declare
                SheetView sView = winFpSpread.Sheets[0];
                int iCol_H = HTKKFile.ColumnLettersToIndex("F");
                int iCol_I = HTKKFile.ColumnLettersToIndex("V");

                int iCol_J = HTKKFile.ColumnLettersToIndex("G");
                int iCol_K = HTKKFile.ColumnLettersToIndex("AA");
                int iCol_L = HTKKFile.ColumnLettersToIndex("AD");
                #endregion
                if (iCol == iCol_J)
                {
                    //validate Thưế suất D003.XX.025
                    string valColMa = GeneralFunctions.GetValueCustom(sView, (int)iRow, iCol_H, "TextCellType");
                    string valColI = GeneralFunctions.GetValueCustom(sView, (int)iRow, iCol_I, "NumberCellType");
                    string valColK = GeneralFunctions.GetValueCustom(sView, (int)iRow, iCol_K, "NumberCellType");
                    string valColE = GeneralFunctions.GetValueCustom(sView, (int)iRow, iCol_L, "NumberCellType");

                    // The mark on V is cleared first, so choosing a new entry in G also removes a
                    // mark left from the previous entry.
                    HTKKFile.RemoveValidate(sView, (int)iRow - 1, iCol_I - 1, false);
                    if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0 && ConvertHelpers.ToNumber(valColE, ".") == 0
                            && ConvertHelpers.ToNumber(valColI, ".") != 0)
                    {

                        bool valTypeCheck = true;
                        CatalogItem itemCheck = _dmKSData.Find(x => x.id.Contains(valColMa));
                        if (itemCheck != null)
                        {
                            //Nếu là danh mục mới
                            if (ConvertHelpers.ToNumber(itemCheck.cqtgia, ".") > 0)
                            {
                                valTypeCheck = false;
                                if (ConvertHelpers.ToNumber(valColI, ".") < ConvertHelpers.ToNumber(itemCheck.cqtgia, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, iCol_I - 1
                                    , HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")), 0);
                                }

                            }
                            if (valTypeCheck)
                            {
                                if (ConvertHelpers.ToNumber(valColI, ".") < ConvertHelpers.ToNumber(itemCheck.giatoithieu, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, iCol_I - 1
                                    , HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24")), 0);
                                }
                            }
                        }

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
