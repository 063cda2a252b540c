/*
 * Drives a two-table spreadsheet declaration of an environmental fee on minerals. As cells change
 * it recalculates each row's amount in column U and rewrites the total in words, and it flags
 * filled rows that lack column C. After an XML import it copies the tax office name and code onto
 * the second-to-last sheet. It also loads the mineral catalog, either from a plain XML list or
 * from a serialized catalog filtered by its config, and caches the result in fields that later
 * calls read. On export the catalog keys built by GetDMKhoangSanNew are swapped for plain mineral
 * codes, and on import they are swapped back, so GetDMKhoangSanNew must run first on the same
 * instance or both conversions do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using System.Xml;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using HTKKDanhmuc;
using HTKKSerializer;
using Microsoft.Win32;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The catalog caches and the flag that enables conversions live on the instance, so the import
    /// and export conversions only see data loaded through this same object.
    /// </summary>
    public class EnvironmentFeeMineralForm
    {	
    	#region Dictionary
        /// <summary>
        /// Both catalog loaders overwrite this with a full value array per entry once a load
        /// completes.
        /// </summary>
        Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
        /// <summary>
        /// Acts as the shared cache for both loaders: while it holds any entry, either loader
        /// returns it as-is, so whichever loader fills it first decides the catalog's shape.
        /// </summary>
        Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string>();
        Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        /// <summary>
        /// Holds the catalog items whose ids were rewritten to composite keys; convertId2Ma and
        /// convertMa2Id search this list.
        /// </summary>
        List<CatalogItem> _dmKSData = new List<CatalogItem>();
        /// <summary>
        /// Set by GetDMKhoangSanNew and never cleared; until it is true, both conversion methods
        /// return without touching the XML.
        /// </summary>
        bool _isDmMoi = false;
        #endregion
       
        /// <summary>
        /// {0} gets the one-based sheet row, so row 12 yields ROUND((L12*Q12),0): column U becomes
        /// L times Q rounded to a whole number.
        /// </summary>
        string formulaCol6 = "ROUND((L{0}*Q{0}),0)";
        /// <summary>
        /// Static cells are looked up by their Path. This one holds the total fee whose value is
        /// turned into words.
        /// </summary>
        string pathTongSo = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/PhiBVMT/tongPhiPNop";
        /// <summary>
        /// Static cell that receives the total fee written out in words.
        /// </summary>
        string pathTongChu = "PathB55";
        /// <summary>
        /// Path of the tax office code cell, looked up among the static cells of the second-to-last
        /// sheet.
        /// </summary>
        string pathMaCQT = "PL01_KHBS/NOIDUNGGIAITHICH/coQuanThue";
        /// <summary>
        /// Each column letter becomes a zero-based index for Cells[row, col]; event handlers
        /// compare it with their one-based column after subtracting one.
        /// </summary>
        int idxCol_C
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("C") - 1;
            }
        }
        int idxCol_J
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("J") - 1;
            }
        }
        int idxCol_L
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("L") - 1;
            }
        }
        int idxCol_Q
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("Q") - 1;
            }
        }
        int idxCol_U
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("U") - 1;
            }
        }
        /// <summary>
        /// Index 1 is used as the row and index 0 as the column when writing the sheet; BE33
        /// receives the office name and BI33 its code.
        /// </summary>
        int[] KHBS_CellId_BE33
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BE_33");
            }
        }
        int[] KHBS_CellId_BI33
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BI_33");
            }
        }
        /// <summary>
        /// Validate_0 reads the warning text from this cell and attaches it to rows that are
        /// missing column C.
        /// </summary>
        int[] CellId_E15
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_15");
            }
        }
        /// <summary>
        /// Empty: nothing is bound automatically for this form.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
        }
        /// <summary>
        /// Handles a committed cell change. iRow and iCol are one-based, as the subtractions before
        /// each Cells access show. An edit to L or Q rewrites that row's U formula, and an edit to
        /// U keeps the typed value. Either way the total in words is rebuilt from the current total
        /// cell.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCTableInfo table_I = ToKhaiInfo.SheetInfos[0].Tables[0];
                int startColumnIndex_I = table_I.Location.DataLocationTemplateRowStart;
                int endColumnIndex_I = startColumnIndex_I + table_I.RowsValues.Count - 1;

                HTKKCMCTableInfo table_II = ToKhaiInfo.SheetInfos[0].Tables[1];
                int startColumnIndex_II = table_II.Location.DataLocationTemplateRowStart;
                int endColumnIndex_II = startColumnIndex_II + table_II.RowsValues.Count - 1;

                //Tạo khoản nộp thêm
                HTKKCMCCellInfo cellNopThem = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals(pathTongChu);
                });
                //Lưu giá trị cho cell tổng số
                HTKKCMCCellInfo cellTongSo = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals(pathTongSo);
                });
                // Only edits inside the rows of either table trigger a recalculation; edits
                // elsewhere leave U and the words untouched.
                if ((iRow >= startColumnIndex_I && iRow <= endColumnIndex_I) || (iRow >= startColumnIndex_II && iRow <= endColumnIndex_II) )
                {
                    // Editing L or Q puts back the formula that CellEditchange_0 removes when U is
                    // typed over, so the row is calculated again.
                    if (iCol - 1 == idxCol_L || iCol - 1 == idxCol_Q)
                    {
                        // The row index is made zero-based for Cells, while the formula keeps the
                        // one-based row, because A1-style references count from 1.
                        sView.Cells[(int)iRow - 1, idxCol_U].Formula = String.Format(formulaCol6, iRow.ToString());
                        //Lấy giá trị của tổng số
                        string tongSo = ConvertHelpers.ConvertToString(sView.Cells[cellTongSo.CellTemplate.RowIndex - 1, cellTongSo.CellTemplate.ColIndex - 1].Value);

                        //Tạo khoản nộp thêm
                        sView.Cells[cellNopThem.CellTemplate.RowIndex - 1, cellNopThem.CellTemplate.ColIndex - 1].Text = MoneyHelpers.MoneyToText(tongSo);
                    }
                    else if (iCol - 1 == idxCol_U)
                    {
                        //Lấy giá trị của tổng số
                        string tongSo = ConvertHelpers.ConvertToString(sView.Cells[cellTongSo.CellTemplate.RowIndex - 1, cellTongSo.CellTemplate.ColIndex - 1].Value);

                        //Tạo khoản nộp thêm
                        sView.Cells[cellNopThem.CellTemplate.RowIndex - 1, cellNopThem.CellTemplate.ColIndex - 1].Text = MoneyHelpers.MoneyToText(tongSo);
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
        /// Sets no formula; it only rewrites the total in words from the current value of the total
        /// cell, using the same two static-cell lookups as CellChange_0.
        /// </summary>
        public void UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCTableInfo table_I = ToKhaiInfo.SheetInfos[0].Tables[0];
                int startColumnIndex_I = table_I.Location.DataLocationTemplateRowStart;
                int endColumnIndex_I = startColumnIndex_I + table_I.RowsValues.Count - 1;

                HTKKCMCTableInfo table_II = ToKhaiInfo.SheetInfos[0].Tables[1];
                int startColumnIndex_II = table_II.Location.DataLocationTemplateRowStart;
                int endColumnIndex_II = startColumnIndex_II + table_II.RowsValues.Count - 1;

                //Tạo khoản nộp thêm
                HTKKCMCCellInfo cellNopThem = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals(pathTongChu);
                });
                //Lưu giá trị cho cell tổng số
                HTKKCMCCellInfo cellTongSo = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals(pathTongSo);
                });
                //Lấy giá trị của tổng số
                string tongSo = ConvertHelpers.ConvertToString(sView.Cells[cellTongSo.CellTemplate.RowIndex - 1, cellTongSo.CellTemplate.ColIndex - 1].Value);

                //Tạo khoản nộp thêm
                sView.Cells[cellNopThem.CellTemplate.RowIndex - 1, cellNopThem.CellTemplate.ColIndex - 1].Text = MoneyHelpers.MoneyToText(tongSo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        /// <summary>
        /// After an XML import, rebuilds the total in words. Then, if the second-to-last sheet is
        /// visible, it looks up the tax office whose code shares the first three characters with
        /// the imported office code and writes that office's name and code into BE33 and BI33.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung)
        {
            try
            {
                //Lấy cell TongChu
                HTKKCMCCellInfo cellNopThem = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals(pathTongChu);
                });
                //Lưu giá trị cho cell tổng số
                HTKKCMCCellInfo cellTongSo = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals(pathTongSo);
                });
                //Lấy giá trị của tổng số
                string tongSo = ConvertHelpers.ConvertToString(winFpSpread.Sheets[0].Cells[cellTongSo.CellTemplate.RowIndex - 1, cellTongSo.CellTemplate.ColIndex - 1].Value);

                //Tạo khoản nộp thêm
                winFpSpread.Sheets[0].Cells[cellNopThem.CellTemplate.RowIndex - 1, cellNopThem.CellTemplate.ColIndex - 1].Text = MoneyHelpers.MoneyToText(tongSo);

                SheetView peView = winFpSpread.Sheets[0];
                // The second-to-last sheet: with sheets 0 to 3 this is index 2. The same index is
                // used into SheetInfos, so both lists must line up, and a spread with fewer than
                // two sheets gives a negative index.
                int peicount = winFpSpread.Sheets.Count-2;

                SheetView peisView = winFpSpread.Sheets[peicount];
                // A hidden sheet is left alone and no office lookup is made.
                if (peisView!=null&&peisView.Visible)
                {
                    //Lấy mã CQT
                    HTKKCMCCellInfo cellMaCQT = ToKhaiInfo.SheetInfos[peicount].StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                    {
                        return cell.Path.Equals(pathMaCQT);
                    });


                    Dictionary<string, string> dic = HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc;
                    string strMaCQT = cellMaCQT.Value;
                    string value = "";
                    string name = "";
                    // An empty office code skips the lookup, so BE33 and BI33 keep their earlier
                    // contents.
                    if (!string.IsNullOrEmpty(strMaCQT))
                    {
                        foreach (string key in dic.Keys)
                        {
                            value = dic[key];
                            name = key;
                            // Matching uses only the first three characters: code 70123 matches an
                            // entry whose value starts with 701. The loop does not stop at a
                            // match, so the last matching entry wins. A value or code shorter than
                            // three characters makes Substring throw, and the error is logged and
                            // rethrown.
                            if (value.Substring(0, 3) == strMaCQT.Substring(0, 3))
                            {
                                // The office name is stored as the cell Value, while its code is
                                // set through Text.
                                peisView.Cells[KHBS_CellId_BE33[1], KHBS_CellId_BE33[0]].Value = name;
                                peisView.Cells[KHBS_CellId_BI33[1], KHBS_CellId_BI33[0]].Text = value;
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
        /// Runs while a cell is being typed into. Errors are logged but not rethrown, so a failure
        /// here never interrupts editing.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try 
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCTableInfo table_I = ToKhaiInfo.SheetInfos[0].Tables[0];
                int startColumnIndex_I = table_I.Location.DataLocationTemplateRowStart;
                int endColumnIndex_I = startColumnIndex_I + table_I.RowsValues.Count - 1;

                HTKKCMCTableInfo table_II = ToKhaiInfo.SheetInfos[0].Tables[1];
                int startColumnIndex_II = table_II.Location.DataLocationTemplateRowStart;
                int endColumnIndex_II = startColumnIndex_II + table_II.RowsValues.Count - 1;
                if ((iRow >= startColumnIndex_I && iRow <= endColumnIndex_I) || (iRow >= startColumnIndex_II && iRow <= endColumnIndex_II))
                {
                    // Typing into U drops its formula so the typed amount is kept; CellChange_0
                    // puts the formula back once L or Q is edited.
                    if (iCol - 1 == idxCol_U)
                    {
                        sView.Cells[(int)iRow - 1, idxCol_U].ResetFormula();
                    }
                }
            }
            catch (Exception ex) 
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns true whenever Validate_0 completes and never returns false; the results show up
        /// as cell and tab colours, and failures reach the caller as rethrown exceptions.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }      
        /// <summary>
        /// Checks every row of every table on the first sheet: a row with data but an empty column
        /// C is marked pink with the E15 message, and all other rows have their mark removed.
        /// Afterwards the first tab is coloured by the resulting warning level.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Starts from the caller's level for key 0, or 0 if that key is absent. The level
                // is only kept locally; the dictionary is not updated.
                int levelWarning0 = 0;
                levelWarning.TryGetValue(0, out levelWarning0);
                SheetView sView = winFpSpread.Sheets[0];
                String message = HTKKFile.GetMessage(sView, CellId_E15);
                HTKKCMCSheetInfo asheet = ToKhaiInfo.SheetInfos[0];
                for (int i = 0; i < asheet.Tables.Count; i++)
                { 
                     HTKKCMCTableInfo tbinfos =asheet.Tables[i];
                     // The array is sized by the row template's cell count, but slots 0 to 4 are
                     // always filled, so a template with fewer than five cells throws here.
                     String[] szValues = new String[tbinfos.RowsInfo.Cells.Count];
                     int startRow = tbinfos.Location.DataLocationTemplateRowStart - 1;
                     HTKKCMCRowInfo rowinfo =tbinfos.RowsInfo;
                     for (int r = 0; r < tbinfos.RowsValues.Count; r++)
                     {
                        szValues[0] = ConvertHelpers.ConvertToString(sView.Cells[startRow + r, idxCol_C].Value);
                        szValues[1] = ConvertHelpers.ConvertToString(sView.Cells[startRow + r, idxCol_J].Value);
                        szValues[2] = ConvertHelpers.ConvertToString(sView.Cells[startRow + r, idxCol_L].Value);
                        szValues[3] = ConvertHelpers.ConvertToString(sView.Cells[startRow + r, idxCol_Q].Value);
                        szValues[4] = ConvertHelpers.ConvertToString(sView.Cells[startRow + r, idxCol_U].Value);
                        // HaveToValidateRow decides from the template and the five values whether
                        // the row counts as filled; rows that do not count lose any earlier pink
                        // mark.
                        bool hasData = GeneralFunctions.HaveToValidateRow(rowinfo, szValues);
                        if (!hasData)
                        {
                            HTKKFile.RemoveValidate(sView, startRow + r, idxCol_C, false);
                        }
                        else if (String.IsNullOrEmpty(szValues[0]))
                        {
                            // Only a filled row with an empty column C is flagged, and it raises
                            // the level to 2.
                            HTKKFile.SetNodeBackGroundPink(sView, startRow + r, idxCol_C, message, 0);
                            levelWarning0 = 2;
                        }
                        else HTKKFile.RemoveValidate(sView, startRow + r, idxCol_C, false);
                    }
                }
                
                // Level 2 colours the tab pink and level 1 yellow, otherwise white. The loop only
                // ever sets 2, so yellow can only come from the caller's incoming level.
                if (levelWarning0 == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (levelWarning0 == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Loads the plain catalog from the "Cell" elements of an XML file. It maps part 1 of each
        /// "###"-separated Value to part 2, keeping only entries whose last part is "1". The result
        /// is cached, and a load error returns null.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicSec = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                // With no resolver, the document's external DTDs and entities are not fetched
                // while loading.
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList nodes = doc.GetElementsByTagName("Cell");
                string strValue = "";
                string[] arrValue;
                string v, k;

                foreach (XmlNode node in nodes)
                {
                    strValue = node.Attributes["Value"].Value;
                    // "a###b###c###1" splits into ["a","b","c","1"], which gives dicSec["b"] = "c"
                    // and dic["c"] = the whole array. A Value with fewer than three parts throws
                    // and the method returns null.
                    arrValue = Regex.Split(strValue, "###");
                    v = arrValue[1];
                    k = arrValue[2];
                    if(arrValue[arrValue.Length-1] == "1")
                    {
                        // A repeated part 1 or part 2 makes Add throw, so the whole load returns
                        // null and both caches stay as they were.
                        dicSec.Add(v, k);
                        dic.Add(k, arrValue);
                    }
                }
                // The caches are replaced only after a full pass. An empty result leaves the cache
                // empty, so the next call reads the file again.
                dicDMKhoangSan = dic;
                dicDMKhoangSanTmp = dicSec;
                return dicSec;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the catalog from every entry in pathDms. New-style catalogs are deserialized and
        /// filtered by their config entry; old-style ones are read from XML. Each item then gets a
        /// composite key, and the method returns key to display name while _dmKSData keeps the
        /// rewritten items.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanNew(List<PathDm> pathDms)
        {
            try
            {
                // The flag is set before the cache check, so even a call answered from the cache
                // turns on the import and export conversions.
                _isDmMoi = true;
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;
                // The item list is reset before the paths are checked, so a null or empty pathDms
                // returns null and leaves _dmKSData empty.
                _dmKSData = new List<CatalogItem>();
                CatalogItem itemTmp;
                List<CatalogItem> lstItem = new List<CatalogItem>();
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicSec = new Dictionary<string, string>();
                HTKKSerializer.Serializer ser = new Serializer();
                if (pathDms == null || pathDms.Count == 0) { return null; }
                foreach (var pathDm in pathDms)
                {
                    if (pathDm == null)
                    {
                        continue;
                    }
                    if (pathDm.dmNew)
                    {
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        { continue; } 
                        string pathDataCf;
                        // A saved data file is preferred when it exists; otherwise pathSaveInt is
                        // read as the config.
                        if (File.Exists(pathDm.pathSaveDataFile)) pathDataCf = pathDm.pathSaveDataFile;
                        else pathDataCf = pathDm.pathSaveInt;
                        string contents = System.IO.File.ReadAllText(pathDataCf);
                        dmconfig dmcf = ser.Deserialize<dmconfig>(contents);
                        contents = System.IO.File.ReadAllText(pathDm.pathDataDm);
                        danhmuc dm = ser.Deserialize<danhmuc>(contents);

                        if (dm != null && dm.items.Count > 0)
                        {
                            if (dmcf != null && dmcf.dmcfs.Count > 0)
                            {
                                List<CatalogItem> items = dm.items;
                                //Lấy đúng tham số của loại cần lấy
                                CatalogConfigEntry dmitem = null;
                                // Uses the first config entry whose type equals the catalog's
                                // type.
                                foreach (CatalogConfigEntry item in dmcf.dmcfs)
                                {
                                    if (!HTKKFormater.isNullString(item.type)
                                        && item.type.Equals(dm.type))
                                    {
                                        dmitem = item;
                                        break;
                                    }
                                }
                                // A missing entry, or one without cells, aborts the whole load
                                // with null, dropping items gathered from earlier paths and
                                // leaving the caches unchanged.
                                if (dmitem == null || dmitem.cells == null || dmitem.cells.Count == 0) return null;
                                for (int y = 0; y < items.Count; y++)
                                {
                                    CatalogItem itemTmpNew = items[y];
                                    itemTmp = itemTmpNew;
                                    // With no active list, an item is kept only when its check
                                    // text converts to true. Convert.ToBoolean accepts "true" or
                                    // "false" in any case, and any other text throws, which makes
                                    // the method return null.
                                    if (HTKKFormater.isNullString(dmitem.active))
                                    {
                                        if (!HTKKFormater.isNullString(itemTmpNew.check) && Convert.ToBoolean(itemTmpNew.check))
                                        {
                                            lstItem.Add(itemTmpNew);
                                        }
                                    }
                                    else
                                    {
                                        // The active list is delimited by tildes: "~3~7~" keeps
                                        // ids 3 and 7 but not 37, because the search includes both
                                        // surrounding tildes.
                                        if (dmitem.active.IndexOf("~" + itemTmpNew.id + "~") > -1)
                                        {
                                            lstItem.Add(itemTmpNew);
                                        }
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        // Old-style catalogs keep every Cell entry with no active filter, taking
                        // parts 0 to 4 as id, code, name, unit and rate. A Value with fewer than
                        // five parts throws and the load returns null.
                        string pathDataCf;
                        if (File.Exists(pathDm.pathSaveDataFileOld)) pathDataCf = pathDm.pathSaveDataFileOld;
                        else pathDataCf = pathDm.pathSaveIntOld;
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(pathDataCf);
                        XmlNodeList nodes = doc.GetElementsByTagName("Cell");
                        string strValue = "";
                        string[] arrValue;
                        foreach (XmlNode node in nodes)
                        {
                            strValue = node.Attributes["Value"].Value;
                            arrValue = Regex.Split(strValue, "###");
                            CatalogItem itemTmpOld = new CatalogItem();
                            itemTmpOld.id = arrValue[0];
                            itemTmpOld.ma = arrValue[1];
                            itemTmpOld.ten = arrValue[2];
                            itemTmpOld.dvt = arrValue[3];
                            itemTmpOld.thuesuat = arrValue[4];
                            lstItem.Add(itemTmpOld);
                        }

                    }

                }

                // Items from all paths are merged here in collection order.
                if (lstItem != null && lstItem.Count > 0)
                {
                    foreach (var itemTmpNew in lstItem)
                    {
                        itemTmp = itemTmpNew;
                        string strTenFind = itemTmp.ten;
                        // Names are compared across the whole collected list, so two items called
                        // Sand become Sand( K01 ) and Sand( K02 ) and can be told apart in the
                        // display names.
                        List<CatalogItem> iLstItemFilter = lstItem.FindAll(obj => obj.ten.Equals(strTenFind));
                        if (iLstItemFilter != null && iLstItemFilter.Count > 1)
                        {
                            strTenFind = strTenFind + "( " + itemTmp.ma + " )";
                        }
                        // Concatenated, the key reads id_code_rate_minimum_cqtgia, e.g.
                        // "5_K01_10_2_X". string.Concat treats null parts as empty, so old-style
                        // items, which leave the last two fields unset, still get a key.
                        string[] key = new string[]{itemTmp.id, "_" ,itemTmp.ma, "_", itemTmp.thuesuat , "_", itemTmp.giatoithieu, "_", itemTmp.cqtgia };
                        // Layout: key, code, display name, unit, rate, then "0" and "1".
                        string[] val = new string[]{key[0], itemTmp.ma, strTenFind, itemTmp.dvt, itemTmp.thuesuat ,"0", "1"};
                        string keyTmp = string.Concat(key);
                        val[0] = keyTmp;
                        // The item's own id is overwritten with the composite key, and the
                        // conversions match on that key. The overwrite happens even when the key
                        // turns out to be a duplicate.
                        itemTmp.id = keyTmp;
                        // When several items build the same key, only the first is kept in both
                        // dictionaries and in _dmKSData.
                        if (!dic.ContainsKey(keyTmp))
                        {
                            string v = val[2];
                            dicSec.Add(keyTmp, v);
                            dic.Add(keyTmp, val);
                            _dmKSData.Add(itemTmp);
                        }
                    }
                }
                dicDMKhoangSan = dic;
                dicDMKhoangSanTmp = dicSec;
                return dicSec;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Returns the field itself rather than a copy, so changes made by a caller also affect the
        /// conversions.
        /// </summary>
        public List<HTKKDanhmuc.CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            return _dmKSData;
        }
        /// <summary>
        /// Reads the units list: each "Item" element's value attribute is stored under its
        /// one-based position as text, so the third item gets key "3". A non-empty result is
        /// cached, and an element without a value attribute makes the method return null.
        /// </summary>
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {
                if (dicDMDonVi.Count > 0) return dicDMDonVi;
                Dictionary<string, string>  dic = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(pathFile);
                XmlNodeList nodes = doc.GetElementsByTagName("Item");
                int i = 0;
                string v;
                foreach (XmlNode node in nodes)
                {
                    v = node.Attributes["value"].Value;
                    i++;
                    dic.Add(i.ToString(), v);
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
        /// For every node selected by path relative to xmlNode, replaces a composite catalog key
        /// with that item's plain code. Empty or unknown keys are left as they are, and nothing
        /// happens before GetDMKhoangSanNew has run or while its item list is empty.
        /// </summary>
        public void convertId2Ma(XmlNode xmlNode, string path)
        {
            try
            {
                if (!_isDmMoi) return;
                if (xmlNode == null) return;
                XmlNodeList iXmlNodeFiles = null;
                iXmlNodeFiles = xmlNode.SelectNodes(path);
                if (iXmlNodeFiles != null && iXmlNodeFiles.Count > 0 && _dmKSData != null && _dmKSData.Count > 0)
                {
                    CatalogItem itemTmp;
                    foreach (XmlNode iXmlNodeFile in iXmlNodeFiles)
                    {
                        string idTN = iXmlNodeFile.InnerText;
                        if (!HTKKFormater.isNullString(idTN))
                        {
                            itemTmp = _dmKSData.Find(obj => obj.id.Equals(idTN));
                            if (itemTmp != null)
                                iXmlNodeFile.InnerText = itemTmp.ma;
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
        /// Reverses convertId2Ma by replacing each plain code with the key of the first _dmKSData
        /// item that has that code. When one code appears with two rates, the first item in list
        /// order wins, so the key can differ from the one that was exported.
        /// </summary>
        public void convertMa2Id(XmlNode xmlNode, string path, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                if (!_isDmMoi) return;
                if (xmlNode == null) return;
                XmlNodeList iXmlNodeFiles = null;
                iXmlNodeFiles = xmlNode.SelectNodes(path);
                if (iXmlNodeFiles != null && iXmlNodeFiles.Count > 0 && _dmKSData != null && _dmKSData.Count > 0)
                {
                    string[] val;
                    List<CatalogItem> itemTmp;
                    foreach (XmlNode iXmlNodeFile in iXmlNodeFiles)
                    {
                        string maTN = iXmlNodeFile.InnerText;
                        // val[1] is never filled, so the node receives val[0]. An empty code, or
                        // one with no match, leaves the node as it was.
                        val = new string[2];
                        if (!HTKKFormater.isNullString(maTN))
                        {
                            itemTmp = _dmKSData.FindAll(obj => obj.ma.Equals(maTN));
                            if (itemTmp != null && itemTmp.Count > 0)
                            {
                                if (!HTKKFormater.isNullString(itemTmp[0].id))
                                    val[0] = itemTmp[0].id;
                            }
                        }
                        if(!HTKKFormater.isNullString(val[1])) iXmlNodeFile.InnerText = val[1];
                        else if (!HTKKFormater.isNullString(val[0])) iXmlNodeFile.InnerText = val[0];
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
        /// Before import, turns the mineral codes of both tables back into catalog keys. Only the
        /// presence of IS_DM_MOI in dicVar matters, not its value, and the paths are resolved
        /// relative to xmlNode.
        /// </summary>
        public void StartImportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, System.Xml.XmlNode xmlNode)
        {
            try
            {

                if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                {
                   
                    convertMa2Id(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/PhiBVMT/KSCSoTuKhaiThac/TTinKhoangSan/KhoangSan/maKhoangSan", PeriodInfo);
                    convertMa2Id(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/PhiBVMT/KSanCoSoThuMuaNopThay/TTinKhoangSan/KhoangSan/maKhoangSan", PeriodInfo);
                   
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Before the XML is written, replaces the catalog keys in both tables' mineral code nodes
        /// with plain codes, under the same IS_DM_MOI condition used on import.
        /// </summary>
        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, System.Xml.XmlNode xmlNode)
        {
            try
            {
                
                // Must mirror StartImportXML_0, so that codes written out are turned back into keys
                // on import.
                if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                {
                    convertId2Ma(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/PhiBVMT/KSCSoTuKhaiThac/TTinKhoangSan/KhoangSan/maKhoangSan");
                    convertId2Ma(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/PhiBVMT/KSanCoSoThuMuaNopThay/TTinKhoangSan/KhoangSan/maKhoangSan");
                    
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
