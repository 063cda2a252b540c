/*
 * Drives the first sheet of a FarPoint spreadsheet. It rewrites row formulas in columns Q and Y
 * when certain columns change, marks rows whose column C is blank, and loads catalogue entries
 * from XML or serialized files into cached dictionaries. GetDMKhoangSanNew builds a list of items
 * keyed by a composite id and sets a flag. With that flag set, the import and export hooks swap
 * codes for those ids in the XML and back again. PreBindData stores the year that decides whether
 * legacy entries load, so it should run before GetDMKhoangSanNew.
 */
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using System.Reflection;
using FarPoint.Win.Spread.CellType;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using HTKKSerializer;
using HTKKDanhmuc;
using System.IO;
using System.Text.RegularExpressions;

namespace TAX.HTKK.Business
{
    #region bvmt02_nckt205_m02

    public class MineralResourceBinder
    {
        /// <summary>
        /// Maps each catalogue key to its full field array and is replaced together with
        /// dicDMKhoangSanTmp whenever a loader finishes without error.
        /// </summary>
        Dictionary<string, string[]> dicDMKhoangSan = new Dictionary<string, string[]>();
        /// <summary>
        /// Maps each key to its display text. Both GetDMKhoangSan and GetDMKhoangSanNew return this
        /// dictionary as soon as it is non-empty, so whichever loader fills it first decides what
        /// every later call returns.
        /// </summary>
        Dictionary<string, string> dicDMKhoangSanTmp = new Dictionary<string, string>();
        /// <summary>
        /// Cache for GetDMDonVi, filled once and then returned unchanged.
        /// </summary>
        Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        /// <summary>
        /// Year copied from PeriodInfo.Nam by PreBindData; when it equals "2019", GetDMKhoangSanNew
        /// skips every legacy-format entry.
        /// </summary>
        String namKK = "";
        /// <summary>
        /// Catalogue items whose id has been rewritten to the composite key; the convert methods
        /// search this list and GetItemDm_GetDMKhoangSan hands it out.
        /// </summary>
        List<CatalogItem> _dmKSData = new List<CatalogItem>();
        /// <summary>
        /// Set only by GetDMKhoangSanNew; while false, convertId2Ma and convertMa2Id return without
        /// touching the XML.
        /// </summary>
        bool _isDmMoi = false;

        #region Public variable
        /// <summary>
        /// Each property recomputes its index on every read; CellChange_0 also subtracts one from
        /// the incoming column before comparing, so both sides use the same counting.
        /// </summary>
        private int idxCol_C { get { return TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("C") - 1;} }
        private int idxCol_H { get { return TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("H") - 1; } }
        private int idxCol_J { get { return TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("J") - 1; } }
        private int idxCol_N { get { return TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("N") - 1; } }
        private int idxCol_Q { get { return TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("Q") - 1; } }
        private int idxCol_V { get { return TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("V") - 1; } }
        private int idxCol_Y { get { return TAX.HTKK.Utilities.Core.HTKKFile.ColumnLettersToIndex("Y") - 1; } }
        #endregion
        #region Common
        
        public void PreBindData(FpSpread winFpSpread,
           HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
           HTKKPeriodInfo PeriodInfo,HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // A null PeriodInfo throws here and is only logged, leaving namKK empty so the
                // 2019 filter never applies.
                namKK = PeriodInfo.Nam;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region BindData

        public void AutoBindData_0(SheetView sView,
            HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region CellChange

       
        /// <summary>
        /// Treats iRow and iCol as counted from one: the formula text uses iRow directly as the
        /// sheet row number, while the Cells indexer is given iRow - 1.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView mSheetView = winFpSpread.Sheets[0];
                HTKKCMCTableInfo Table1Info = ToKhaiInfo.SheetInfos[0].Tables[0];
                int tbl1Start = Table1Info.Location.DataLocationTemplateRowStart;
                // A table whose data starts at row 10 with 3 rows covers rows 10 to 12, both
                // inclusive.
                int tbl1End = tbl1Start + Table1Info.RowsValues.Count - 1;
                string qFormula = "ROUND(J{0}*N{0},0)";
                HTKKCMCTableInfo Table2Info = ToKhaiInfo.SheetInfos[0].Tables[1];
                int tbl2Start = Table2Info.Location.DataLocationTemplateRowStart;
                int tbl2End = tbl2Start + Table2Info.RowsValues.Count - 1;
                // Only rows inside one of the first two tables get formulas; edits anywhere else
                // are ignored.
                if ((iRow >= tbl1Start && iRow <= tbl1End) || (iRow >= tbl2Start && iRow <= tbl2End))
                {
                    if ((iCol - 1==idxCol_J) || (iCol - 1 == idxCol_N))
                    {
                        // For row 12 this writes ROUND(J12*N12,0) into Q and Q12-V12 into Y, so Y
                        // follows the new Q. The outer Format call changes nothing, because the
                        // inner result has no placeholder left.
                        mSheetView.Cells[(int)iRow - 1, idxCol_Q].Formula = string.Format(string.Format(qFormula, iRow), iRow.ToString());
                        mSheetView.Cells[(int)iRow - 1, idxCol_Y].Formula = string.Format(string.Format("Q{0}-V{0}", iRow), iRow.ToString());
                    }
                    else if ((iCol - 1 == idxCol_Q) || (iCol - 1 == idxCol_V))
                    {
                        // An edit to Q or V leaves Q's own content alone and only rewrites the
                        // difference in Y.
                        mSheetView.Cells[(int)iRow - 1, idxCol_Y].Formula = string.Format(string.Format("Q{0}-V{0}", iRow), iRow.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The exception is rethrown after logging, so the caller sees the failure, unlike
                // the empty hooks.
                throw ex;
            }
        }


        #endregion
        #region CellEditChange

        public void CellEditchange_0(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        
        #endregion
        #region Validate
        public bool isValidDuLieuTK(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Always returns true; the outcome reaches the user only through cell colouring and
            // the tab colour set by Validate_0.
            Validate_0(winFpSpread,ToKhaiInfo,TTinChung,PeriodInfo,HeaderInfo, levelWarning);
            return true;
        }
        /// <summary>
        /// 0: normal
        /// 1: cảnh báo
        /// 2: không cho ghi nếu có lỗi
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="levelWarning"></param>
        public void Validate_0(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int maxWaring = 0;
                // The starting level comes from key 0 if present, otherwise 0; this method can
                // only raise it to 2, so yellow appears only when the caller passed 1. The
                // dictionary itself is never written back.
                levelWarning.TryGetValue(0, out maxWaring);
                // fetch information
                SheetView sView = winFpSpread.Sheets[0];
                string message = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15"));
                HTKKCMCSheetInfo SheetInfo1 = ToKhaiInfo.SheetInfos[0];
                for (int m = 0; m < SheetInfo1.Tables.Count; m++)
                {
                    HTKKCMCTableInfo mTableInfo = SheetInfo1.Tables[m];
                    // The array is sized from the row template and seven slots are filled below; a
                    // template with fewer cells throws, and the catch turns the tab pink.
                    string[] RowInfo = new string[mTableInfo.RowsInfo.Cells.Count];
                    // Minus one turns the template start into the zero-based row the Cells indexer
                    // expects.
                    int DataLocationTemplateRowStart = mTableInfo.Location.DataLocationTemplateRowStart - 1;
                    HTKKCMCRowInfo mRowInfo = mTableInfo.RowsInfo;
                    for (int i = 0; i < mTableInfo.RowsValues.Count; i++)
                    {
                        RowInfo[0] = ConvertHelpers.ConvertToString(sView.Cells[DataLocationTemplateRowStart + i, this.idxCol_C].Value);
                        RowInfo[1] = ConvertHelpers.ConvertToString(sView.Cells[DataLocationTemplateRowStart + i, this.idxCol_H].Value);
                        RowInfo[2] = ConvertHelpers.ConvertToString(sView.Cells[DataLocationTemplateRowStart + i, this.idxCol_J].Value);
                        RowInfo[3] = ConvertHelpers.ConvertToString(sView.Cells[DataLocationTemplateRowStart + i, this.idxCol_N].Value);
                        RowInfo[4] = ConvertHelpers.ConvertToString(sView.Cells[DataLocationTemplateRowStart + i, this.idxCol_Q].Value);
                        RowInfo[5] = ConvertHelpers.ConvertToString(sView.Cells[DataLocationTemplateRowStart + i, this.idxCol_V].Value);
                        RowInfo[6] = ConvertHelpers.ConvertToString(sView.Cells[DataLocationTemplateRowStart + i, this.idxCol_Y].Value);
                        // Rows the shared helper reports as not needing checks have any earlier
                        // marker on column C cleared, so stale pink does not linger.
                        bool h = GeneralFunctions.HaveToValidateRow(mRowInfo, RowInfo);
                        if (!h)
                        {
                            HTKKFile.RemoveValidate(sView, DataLocationTemplateRowStart + i, this.idxCol_C, false);
                            continue;
                        }
                        else
                        {
                            // C is the only required column; a blank C on any checked row in any
                            // table sets the level to 2.
                            if (string.IsNullOrEmpty(RowInfo[0]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, DataLocationTemplateRowStart + i, this.idxCol_C, message,0);
                                maxWaring = 2;
                            }
                            else
                            {
                                // Clearing here undoes a marker from an earlier run once C has
                                // been filled.
                                HTKKFile.RemoveValidate(sView, DataLocationTemplateRowStart + i, this.idxCol_C, false);
                            }
                        }
                    }
                }
                
                // Sét tab hiển thị mức lỗi
                if (maxWaring == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (maxWaring == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Any failure, for example a missing table, is shown as the error colour rather
                // than left white.
                winFpSpread.TabStrip[0].BackColor = Color.Pink;
            }
        }

        #endregion
        #region Import-export XML
        #region get dms khay san
        /// <summary>
        /// Lấy danh mục khoáng sản từ file xml
        /// </summary>
        /// <param name="pathFile">  </param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
           
            try
            {
                // Returns the shared cache, which GetDMKhoangSanNew may already have filled with
                // composite keys instead of codes.
                if (this.dicDMKhoangSanTmp.Count > 0) return this.dicDMKhoangSanTmp;

                Dictionary<string, string[]> dicTmp = new Dictionary<string, string[]>();
                Dictionary<string,string> dicTmpMoi = new Dictionary<string,string>();
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities are not fetched while loading.
                doc.XmlResolver = null;
                doc.Load(pathFile);
               
                XmlNodeList xNodeLst = doc.GetElementsByTagName("Cell");
                foreach (XmlNode xNode in xNodeLst)
                {
                    // loc ma so
                    string strValCell = xNode.Attributes["Value"].Value;
                    // Each Value attribute holds fields separated by "###"; a value with fewer
                    // than three fields, or a Cell element without Value, throws and the method
                    // returns null.
                    string[] valCells = Regex.Split(strValCell, "###");
                    string maKSan0 = valCells[1];
                    string maKSan1 = valCells[2];
                    // Only entries whose last field is "1" are kept.
                    if (valCells[valCells.Length - 1] == "1")
                    {
                        // Field 1 maps to field 2 here, while field 2 keys the full array. A
                        // repeated code or name makes Add throw, so the method returns null and
                        // leaves the caches unchanged.
                        dicTmpMoi.Add(maKSan0, maKSan1);
                        dicTmp.Add(maKSan1, valCells);
                    }
                }
                this.dicDMKhoangSan = dicTmp;
                this.dicDMKhoangSanTmp = dicTmpMoi;
                return dicTmpMoi;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Callers must handle null, which also means the cache stays empty and the next
                // call loads again.
                return null;
            }
        }
        /// <summary>
        /// Lấy danh mục khoáng sản (dm mới hoặc dm cũ - chuyển về đúng định dạng dm mới)
        /// </summary>
        /// <param name="pathDms"></param>
        /// <returns></returns>
        public Dictionary<string, string> GetDMKhoangSanNew(List<PathDm> pathDms)
        {
            CatalogItem item;
            try
            {
                // The flag is set before every early return, so the convert methods become active
                // even when this call returns the cache or null.
                _isDmMoi = true;
                if (this.dicDMKhoangSanTmp.Count > 0) return this.dicDMKhoangSanTmp;
                List<CatalogItem> dmKS = new List<CatalogItem>();
                // The list is reset only after the cache check; a cached return keeps the previous
                // list.
                _dmKSData = new List<CatalogItem>();
                Dictionary<string, string[]> dicTmp = new Dictionary<string, string[]>();
                Dictionary<string,string> dicTmpMoi = new Dictionary<string,string>();
                Serializer serializer = new Serializer();
                if (pathDms == null || pathDms.Count == 0)
                {
                    // Returning here leaves _dmKSData as the empty list just created.
                    return null;
                }
                foreach (PathDm pathDm in pathDms)
                {
                    if (pathDm == null) { continue; }
                    if (pathDm.dmNew)//data DM 172 - new
                    {
                        // Entries in the new format need both a data path and a fallback config
                        // path, otherwise they are skipped.
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }
                        string pathNgNghe = pathDm.pathSaveDataFile;
                        // The saved config file takes priority; the fallback path is read only
                        // when the saved one does not exist.
                        if (!File.Exists(pathNgNghe)) pathNgNghe = pathDm.pathSaveInt;
                        string configNn = File.ReadAllText(pathNgNghe);
                        dmconfig nnConfi = serializer.Deserialize<dmconfig>(configNn);
                        configNn = File.ReadAllText(pathDm.pathDataDm);
                        danhmuc nganhNghes = serializer.Deserialize<danhmuc>(configNn);
                        // A catalogue with no items or a config with no entries contributes
                        // nothing, but processing continues with the next path.
                        if (nganhNghes != null && (nganhNghes.items.Count > 0) && (nnConfi != null) && (nnConfi.dmcfs.Count > 0))
                        {
                            List<CatalogItem> lst = nganhNghes.items;
                            CatalogConfigEntry dmNgNghe = null;
                            foreach (CatalogConfigEntry dmNNghe in nnConfi.dmcfs)
                            {
                                // The first config entry whose type equals the catalogue's type is
                                // used.
                                if (!HTKKFormater.isNullString(dmNNghe.type) && dmNNghe.type.Equals(nganhNghes.type))
                                {
                                    dmNgNghe = dmNNghe;
                                    break;
                                }
                            }

                            // A missing or cell-less config entry aborts the whole call with null,
                            // discarding anything gathered from earlier paths.
                            if (dmNgNghe == null || dmNgNghe.cells == null || dmNgNghe.cells.Count == 0) return null;
                            for (int j = 0; j < lst.Count; j++)
                            {
                                CatalogItem ngNghe = lst[j];
                                if (HTKKFormater.isNullString(dmNgNghe.active))
                                {
                                    // With no active list, an item is kept when its check text
                                    // converts to true; text that is not a boolean throws, and the
                                    // method returns null.
                                    if (!HTKKFormater.isNullString(ngNghe.check) && Convert.ToBoolean(ngNghe.check))
                                    {
                                        dmKS.Add(ngNghe);
                                    }
                                }
                                else
                                {
                                    // The active list is searched with tildes on both sides, so
                                    // "~3~7~" keeps ids 3 and 7 but not 37.
                                    if (dmNgNghe.active.IndexOf("~" + ngNghe.id + "~") > -1)
                                    {
                                        dmKS.Add(ngNghe);
                                    }
                                }
                            }
                        }
                        
                        
                    }
                    else//data DM 172 - old
                    {
                        string pathNgNghe = pathDm.pathSaveDataFileOld;
                        // Legacy files use the same saved-then-fallback choice, read as XML Cell
                        // elements.
                        if (!File.Exists(pathNgNghe)) pathNgNghe = pathDm.pathSaveIntOld;
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(pathNgNghe);
                        XmlNodeList xNodeLst = doc.GetElementsByTagName("Cell");
                        foreach (XmlNode xNode in xNodeLst)
                        {
                            // loc ma so
                            string strValCell = xNode.Attributes["Value"].Value;
                            string[] valCells = Regex.Split(strValCell, "###");
                            CatalogItem ngNghe = new CatalogItem();
                            // Fields 0 to 4 map in order to id, code, name, unit and rate; fewer
                            // than five fields throws.
                            ngNghe.id = valCells[0];
                            ngNghe.ma = valCells[1];
                            ngNghe.ten = valCells[2];
                            ngNghe.dvt = valCells[3];
                            ngNghe.thuesuat = valCells[4];
                            // For the year 2019, legacy entries are read but neither list receives
                            // them.
                            if (namKK.Equals("2019"))
                            {
                            }
                            else
                            {
                                dmKS.Add(ngNghe);
                                _dmKSData.Add(ngNghe);
                            }
                        }
                    }
                }
                if(dmKS != null && dmKS.Count > 0)
                {
                    foreach (CatalogItem item1 in dmKS)
                    {
                        item = item1;
                        string ten = item.ten;
                        // Names are compared across all gathered items; a null name throws here.
                        var n = dmKS.FindAll(obj => obj.ten.Equals(ten));
                        if(n != null && n.Count > 1)
                        {
                            // Two items both named X with codes A1 and A2 are shown as "X( A1 )"
                            // and "X( A2 )".
                            ten = ten + "( " + item.ma + " )";
                        }

                        // The key joins id, code, rate, minimum price and cqtgia with underscores;
                        // id 5, code K01, rate 10 and two empty values give "5_K01_10__".
                        string[] item2 = new string[] { item.id + "_" + item.ma + "_" + item.thuesuat + "_" + item.giatoithieu + "_" + item.cqtgia, item.ma, ten, item.dvt, item.thuesuat, "0", "1" };
                        // The item's own id is overwritten with that key, so the convert methods
                        // later match against the composite key, not the raw id.
                        item.id = item.id + "_" + item.ma + "_" + item.thuesuat + "_" + item.giatoithieu + "_" + item.cqtgia;
                        // When two items produce the same key, the first one is kept and later
                        // ones are skipped.
                        if (dicTmp.ContainsKey(item.id))
                        {
                            continue;
                        }
                        string ten1 = item2[2];
                        dicTmpMoi.Add(item.id, ten1);
                        dicTmp.Add(item.id, item2);
                        _dmKSData.Add(item);
                    }
                }
                
                // Both caches are replaced together only on success; any exception above leaves
                // the previous contents in place.
                this.dicDMKhoangSan = dicTmp;
                this.dicDMKhoangSanTmp = dicTmpMoi;
                return dicTmpMoi;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        public List<CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            
            // Returns the live list rather than a copy, so changes made by a caller affect later
            // id and code conversions.
            return _dmKSData;
        }
        #endregion
        public Dictionary<string, string> GetDMDonVi(string pathFile)
        {
            try
            {
                // Cached after the first successful load; the path argument is ignored from then
                // on.
                if (this.dicDMDonVi.Count > 0) return this.dicDMDonVi;
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(pathFile);
                
                // Reads the lowercase value attribute of every Item element; an Item without it
                // throws and the method returns null.
                XmlNodeList xNodeLst = doc.GetElementsByTagName("Item");
                int i = 0;
                foreach (XmlNode xNode in xNodeLst)
                {
                    // loc ma so
                    string strValCell = xNode.Attributes["value"].Value;
                    i++;
                    // Keys are positions counted from one in document order, so the third Item
                    // gets key "3".
                    dicTmp.Add(i.ToString(), strValCell);
                    
                }
                this.dicDMDonVi = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
       
        #region convert ma - id

        /// <summary>
        /// convert id ( dm mới ) sang mã
        /// </summary>
        /// <param name="xmlNode"></param>
        public void convertId2Ma(XmlNode xmlNode, string path)
        {
            try
            {
                // Does nothing until GetDMKhoangSanNew has run, because only that method sets the
                // flag and fills the list used below.
                if (!_isDmMoi) return;
                if (xmlNode == null) return;
                XmlNodeList nodeLst = null;
                // The path is evaluated relative to xmlNode; a path matching nothing yields an
                // empty list and no changes.
                nodeLst = xmlNode.SelectNodes(path);
                if (nodeLst != null && nodeLst.Count > 0 && _dmKSData != null && _dmKSData.Count > 0)
                {
                    CatalogItem result;
                    foreach (XmlNode node in nodeLst)
                    {
                        String idTN = node.InnerText;
                        if (!HTKKFormater.isNullString(idTN))
                        {
                            // Matches the composite key built in GetDMKhoangSanNew and writes back
                            // the first matching item's code; text that matches no item is left as
                            // it is.
                            result = _dmKSData.Find(obj => obj.id.Equals(idTN));
                            if (result != null) node.InnerText = result.ma;
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Rethrown after logging, so a failed conversion stops the export in the caller.
                throw ex;
            }

        }

        /// <summary>
        /// convert mã sang id ( dm mới )
        /// </summary>
        /// <param name="xmlNode"></param>
        public void convertMa2Id(XmlNode xmlNode, string path, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Needs the same earlier GetDMKhoangSanNew call as convertId2Ma; PeriodInfo is
                // accepted but not read.
                if (!_isDmMoi) return;
                if (xmlNode == null) return;
                XmlNodeList nodeLst = null;
                nodeLst = xmlNode.SelectNodes(path);
                List<CatalogItem> tmp;
                if (nodeLst != null && nodeLst.Count > 0 && _dmKSData != null && _dmKSData.Count > 0)
                {
                    foreach (XmlNode node in nodeLst)
                    {
                        String maTN = node.InnerText;
                        
                        string[] ids = new string[]  {"",""};
                        if (!HTKKFormater.isNullString(maTN))
                        {
                            // A code can belong to several items, for instance with different
                            // rates; the first one in list order decides the id written back.
                            tmp = _dmKSData.FindAll(obj => obj.ma.Equals(maTN));
                            if (tmp != null && tmp.Count > 0)
                            {
                                if(!HTKKFormater.isNullString(tmp[0].id)) ids[0] = tmp[0].id;
                            }
                        }
                        // ids[1] is never assigned, so this writes ids[0], the first matching
                        // item's id; a blank code or one that matches nothing stays as it was.
                        if (!HTKKFormater.isNullString(ids[1])) node.InnerText = ids[1];
                        else if (!HTKKFormater.isNullString(ids[0])) node.InnerText = ids[0];
                    }
                }
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        #endregion
        /// <summary>
        /// Thi hành trước khi import xml - trường hợp đặc biệt
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="xmlNode"></param>
        public void StartImportXML_0(
           HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
           HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {

            try
            {
                // xac dinh dm mới
                if(PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                {
                    // Imported ma codes are turned into catalogue ids only when IS_DM_MOI is
                    // present; ExportXML_0 reverses this with the same paths.
                    convertMa2Id(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/KSCSTuKhaiThac/CTietKSCSTuKhaiThac/ct1", PeriodInfo);
                    // Converts the second detail list in the same way; both conversions run only
                    // when the IS_DM_MOI key is present.
                    convertMa2Id(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/KSCSThuMua/CTietKSCSThuMua/ct1", PeriodInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Rethrown so the import does not continue with unconverted codes.
                throw ex;
            }
        }
        /// <summary>
        /// Thi hành trước khi export xml - trường hợp đặc biệt
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="xmlNode"></param>
        public void ExportXML_0(
           HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
           HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // xac dinh dm mới
                if (PeriodInfo.dicVar != null && PeriodInfo.dicVar.Count > 0 && PeriodInfo.dicVar.ContainsKey("IS_DM_MOI"))
                {
                    // Turns composite keys back into codes on the same two paths StartImportXML_0
                    // converts, so a file that was imported and then exported again carries codes
                    // in those nodes.
                    convertId2Ma(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/KSCSTuKhaiThac/CTietKSCSTuKhaiThac/ct1");
                    convertId2Ma(xmlNode, "HSoKhaiThue/CTieuTKhaiChinh/KSCSThuMua/CTietKSCSThuMua/ct1");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // Rethrown after logging, so the caller can stop the export.
                throw ex;
            }
        }
        #endregion

        

    }

#endregion
    
}
