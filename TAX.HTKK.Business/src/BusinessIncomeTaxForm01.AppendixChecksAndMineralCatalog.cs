/*
 * Validates two appendix sheets of a spreadsheet form and loads a code catalog from XML or
 * serialized files. Validate_1 and Validate_2 each read message texts from fixed cells of the last
 * sheet, mark failing data cells pink row by row, and record a 1 for every failed check. They then
 * colour their sheet's tab pink, yellow or white from those flags and the starting level stored
 * under key 1. GetDMKhoangSan, GetDMKSBVMT and GetDMKhoangSanNew all fill the same pair of catalog
 * dictionaries and return the cached one once it has entries, so whichever runs first decides what
 * later calls get. GetDMKhoangSanNew also fills the list returned by GetItemDm_GetDMKhoangSan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Reflection;
using System.IO;
using System.Windows.Forms;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

using HTKKDanhmuc;
using HTKKSerializer;

namespace TAX.HTKK.Business
{
    public partial class BusinessIncomeTaxForm01
    {

        #region 283 THEM KIEM TRA KHOANG SAN KHI MIEN THUE VA GĂN THÔNG TIN QD-CC
        /// <summary>
        /// Checks each data row of the first table on sheet 1 and colours tab 1 by the outcome.
        /// Markers on columns D, G, K and N are cleared for every row before any check runs, so a
        /// row corrected since the last run loses its pink mark.
        /// </summary>
        public void Validate_1(FarPoint.Win.Spread.FpSpread winFpSpread,
Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, Utilities.Entity.HTKKPeriodInfo PeriodInfo,
Dictionary<int, int> levelWarning)
        {
			int pLevel = 0;
            // TryGetValue leaves pLevel at 0 when key 1 is missing. A stored 1 shows as yellow
            // only when no check below fails, since any failure lifts the level to 2.
            levelWarning.TryGetValue(1, out pLevel);
            // Message texts come from column E of the last sheet, judged by where they are used:
            // row index 21 for an invalid ID, 23 for a blank or zero value, and 44 for a repeated
            // pair. Rows 73 and 74 are passed on to ValidateCombobox.
            string regex_mst = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text; //Image
            string regex_blank = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text; //Image
            string PinkHeader_block2_ds = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string PinkHeader_Combobox_block2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[74, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string PinkHeader_Combobox_block2_rowId = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[73, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            List<int> lstResult = new List<int>();


            // Sheet 1 is paired with SheetInfos[1] and TabStrip[1]; keep all three indices in step
            // when changing the target sheet.
            SheetView sheetView1 = winFpSpread.Sheets[1];
            HTKKCMCSheetInfo sheetInfo = null;
            try
            {
                sheetInfo = ToKhaiInfo.SheetInfos[1];
                // This return happens inside the try and exits before the colouring code, so the
                // tab keeps whatever colour it had before.
                if (sheetInfo == null) return;

                int colMaKS = HTKKFile.ColumnLettersToIndex("D");
                int colMST = HTKKFile.ColumnLettersToIndex("G");
                int colVanDe = HTKKFile.ColumnLettersToIndex("N");
                int colGPNK = HTKKFile.ColumnLettersToIndex("K");
                int colSoQD = HTKKFile.ColumnLettersToIndex("W");

                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                HTKKCMCDataLocation dataLoc = table.Location;
                // Every cell access uses r + i - 1 and the column minus one, so row i of
                // RowsValues maps to grid row r + i - 1. Example: r = 10 and i = 0 give row index
                // 9.
                int r = dataLoc.DataLocationTemplateRowStart;

                // Only as many grid rows as table.RowsValues holds are cleared and checked. Rows
                // beyond that count keep their old markers.
                for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    HTKKFile.RemoveValidate(sheetView1, r + i - 1, colMaKS - 1);
                    HTKKFile.RemoveValidate(sheetView1, r + i - 1, colMST - 1);
                    HTKKFile.RemoveValidate(sheetView1, r + i - 1, colGPNK - 1);
					HTKKFile.RemoveValidate(sheetView1, r + i - 1, colVanDe - 1); //A269 - Bo sung validate cot N
				}



				// Holds the combined ID/K keys already seen. A later row that repeats a pair is
				// marked on both G and K, while the first row with that pair stays unmarked.
				// Example: if rows 0 and 2 share the same pair, only row 2 turns pink.
				List<string> lstKetContent = new List<string>();
				#region A286 - Kiem tra khoang san
				for (int i = 0; i < table.RowsValues.Count; i++)
                {
                    string MaKS = sheetView1.Cells[r + i - 1, colMaKS - 1].Text;
                    string MaSo = sheetView1.Cells[r + i - 1, colMST - 1].Text;
                    string GPNK = sheetView1.Cells[r + i - 1, colGPNK - 1].Text;
					double pVanDe = Convert.ToDouble(sheetView1.Cells[r + i - 1, colVanDe - 1].Value);

                    string keyConbine = GeneralFunctions.FormatKey(MaSo, GPNK);
                    if (!lstKetContent.Contains(keyConbine))
                    {
                        lstKetContent.Add(keyConbine);
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, r + i - 1, colMST - 1, PinkHeader_block2_ds);
                        HTKKFile.SetNodeBackGroundPink(sheetView1, r + i - 1, colGPNK - 1, PinkHeader_block2_ds);

						lstResult.Add(1);
                    }




                    if (HTKKFormater.isNullString(MaKS))
                    {

                        HTKKFile.SetNodeBackGroundPink(sheetView1, r + i - 1, colMaKS - 1, regex_blank);
                        lstResult.Add(1);
                    }

                    if (HTKKFormater.isNullString(MaSo))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, r + i - 1, colMST - 1, regex_blank);
                        lstResult.Add(1);
                    }
                    else
                    {
                        // The ID format check runs only when G is not blank, so a blank ID gets
                        // the blank message and never the invalid-ID one.
                        if (!ValidateBase.CheckMaSoThueCCCD(MaSo))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, r + i - 1, colMST - 1, regex_mst);
                            lstResult.Add(1);
                        }
                    }

                    // Only exactly zero is rejected here; negative values in N pass this check.
                    if (pVanDe == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, r + i - 1, colVanDe - 1, regex_blank);
                        lstResult.Add(1);
                    }

                    if (HTKKFormater.isNullString(GPNK))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, r + i - 1, colGPNK - 1, regex_blank);
                        lstResult.Add(1);
                    }
                }
                #endregion


                List<int> dsIndex = new List<int>();
                dsIndex.Add(colGPNK);
                List<int> dsCol = new List<int>();
                dsCol.Add(colSoQD);

                // Runs once over the whole table, with K as the index column and W as the checked
                // column, plus the row-id and message texts read from the last sheet. Any positive
                // count it returns is recorded as a single failure.
                int combobox = GeneralFunctions.ValidateCombobox(sheetView1, table, dsIndex, dsCol, PinkHeader_Combobox_block2_rowId, PinkHeader_Combobox_block2, "");
                if (combobox > 0) lstResult.Add(1);

            }
            catch (Exception ex)
            {
                // Errors are only logged. Unlike Validate_2, the tab colour below is still set
                // from whatever was collected before the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }


            // One 1 anywhere in lstResult is enough to set level 2. This method adds only 1s, so
            // the list is non-empty exactly when a check failed.
            for (int i = 0; i < lstResult.Count; i++)
            {
                if (lstResult[i] == 1)
                {
					pLevel = 2; break;
                }
            }

            // A starting level other than 1 or 2 taken from levelWarning, such as 3, falls through
            // to white when no check failed.
            if (pLevel == 2)
                sheetView1.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink; // That bai
            else if (pLevel == 1)
                sheetView1.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow; // Canh bao
            else
                sheetView1.FpSpread.TabStrip[1].BackColor = System.Drawing.Color.White; // Thanh cong
        }
        #endregion

        #region 285 THEM KIEM TRA SAN PHAM THUE XUAT KHAU
        /// <summary>
        /// Checks every table of sheet 2 row by row and colours tab 2. Unlike Validate_1, each
        /// check clears its own cell when it passes instead of clearing columns up front. Passes
        /// are recorded as 0, so lstResult gets four entries per row.
        /// </summary>
        public void Validate_2(FarPoint.Win.Spread.FpSpread winFpSpread,
Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, Utilities.Entity.HTKKPeriodInfo PeriodInfo,
Dictionary<int, int> levelWarning)
        {
			int pLevel = 0;
            levelWarning.TryGetValue(1, out pLevel);
            // Same message cells as in Validate_1; row 49 holds the negative-amount message.
            string regex_blank = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text; //Image
            string pinkHt09F01 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[49, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            List<int> lstResult = new List<int>();


            // Sheet 2 is paired with SheetInfos[2] and TabStrip[2].
            SheetView sheetView1 = winFpSpread.Sheets[2];
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                // Returning here, or any exception further down, leaves tab 2's colour unchanged,
                // because the colouring code sits inside the try.
                if (sheetInfo == null) return;
                int colAD = HTKKFile.ColumnLettersToIndex("C");
                int colMST = HTKKFile.ColumnLettersToIndex("G");
                int colMaChiTieu = HTKKFile.ColumnLettersToIndex("H");
                int colMaSP = HTKKFile.ColumnLettersToIndex("I");
                int colDonGia = HTKKFile.ColumnLettersToIndex("L");
                int colTHD = HTKKFile.ColumnLettersToIndex("N");
                int colMienGiam = HTKKFile.ColumnLettersToIndex("O");
                int colSLXK = HTKKFile.ColumnLettersToIndex("Q");
                int colTTMienThue0 = HTKKFile.ColumnLettersToIndex("R");
                int colTTXK = HTKKFile.ColumnLettersToIndex("T");


                // Tables are walked in order, and each uses its own template start row r for its
                // row offsets.
                for (int k = 0; k < sheetInfo.Tables.Count; k++)
                {
                    HTKKCMCTableInfo table = sheetInfo.Tables[k];
                    HTKKCMCDataLocation dataLoc = table.Location;
                    int r = dataLoc.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> lstRowValues = table.RowsValues;


                    for (int i = 0; i < lstRowValues.Count; i++)
                    {
                        // Only the code, ID and the two amounts in R and T are checked. The other
                        // values read here are not used; the indicator and product codes are read
                        // as text, and a non-numeric value in any of the other amounts still
                        // throws and skips the rest of the sheet.
                        string pAD = sheetView1.Cells[r + i - 1, colAD - 1].Text.Trim();
                        string pMST = sheetView1.Cells[r + i - 1, colMST - 1].Text.Trim();
                        string pMaChiTieu = sheetView1.Cells[r + i - 1, colMaChiTieu - 1].Text.Trim();
                        string pMaSP = sheetView1.Cells[r + i - 1, colMaSP - 1].Text.Trim();
                        double pDonGia = Convert.ToDouble(sheetView1.Cells[r + i - 1, colDonGia - 1].Value);
                        double pTHD = Convert.ToDouble(sheetView1.Cells[r + i - 1, colTHD - 1].Value);
                        double pMienGiam = Convert.ToDouble(sheetView1.Cells[r + i - 1, colMienGiam - 1].Value);
                        double pSLXK = Convert.ToDouble(sheetView1.Cells[r + i - 1, colSLXK - 1].Value);
                        double pTTMienThue0 = Convert.ToDouble(sheetView1.Cells[r + i - 1, colTTMienThue0 - 1].Value);
                        double pTTXK = Convert.ToDouble(sheetView1.Cells[r + i - 1, colTTXK - 1].Value);

                        if (HTKKFormater.isNullString(pAD))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, r + i - 1, colAD - 1, regex_blank);
                            lstResult.Add(1);
                        }
                        else
                        {
							HTKKFile.RemoveValidate(sheetView1, r + i - 1, colAD - 1);
							lstResult.Add(0);
						}

						if (HTKKFormater.isNullString(pMST))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, r + i - 1, colMST - 1, regex_blank);
                            lstResult.Add(1);
                        }
						else
						{
							HTKKFile.RemoveValidate(sheetView1, r + i - 1, colMST - 1);
							lstResult.Add(0);
						}

						// A negative amount in R or T gets the message read from row 49. Zero and
						// positive amounts pass and clear the cell, and a null value converts to
						// 0, so it passes too.
						if (pTTMienThue0 < 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, r + i - 1, colTTMienThue0 - 1, pinkHt09F01);
                            lstResult.Add(1);
                        }
                        else
                        {
							HTKKFile.RemoveValidate(sheetView1, r + i - 1, colTTMienThue0 - 1);
							lstResult.Add(0);

						}

						if (pTTXK < 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, r + i - 1, colTTXK - 1, pinkHt09F01);
                            lstResult.Add(1);
                        }
						else
						{
							HTKKFile.RemoveValidate(sheetView1, r + i - 1, colTTXK - 1);
							lstResult.Add(0);
						}

					}
                }


                // Example: a row with C filled, G blank, R = -5 and T = 10 adds 0, 1, 1, 0. The
                // loop stops at the second entry and the tab turns pink.
                for (int i = 0; i < lstResult.Count; i++)
                {
                    if (lstResult[i] == 1)
                    {
						pLevel = 2; break;
					}
                }

                if (pLevel == 2)
                    sheetView1.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Pink; // That bai
                else if (pLevel == 1)
                    sheetView1.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.Yellow; // Canh bao
                else
                    sheetView1.FpSpread.TabStrip[2].BackColor = System.Drawing.Color.White; // Thanh cong
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion


        #region GET DANH MỤC CŨ-HTKD
        /// <summary>
        /// Loads an old-format catalog XML and returns a map from each cell's second "###" field to
        /// its third. Every Cell element needs a Value attribute with at least three parts. A
        /// missing attribute, too few parts, or a repeated second or third field throws; this is
        /// logged, null is returned and the cached fields are not changed.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSan(string pathFile)
        {
            try
            {
                // Once the shared cache holds entries from any of the three loaders, this returns
                // it without reading pathFile.
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;
                var dicDataTax = new Dictionary<string, string[]>();
                var dicDataTaxTmp = new Dictionary<string, string>();
                var xmlDoc = new XmlDocument();
                // With XmlResolver set to null, loading does not fetch external resources
                // referenced by the document, such as DTDs.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(pathFile);
                XmlNodeList listNode = xmlDoc.GetElementsByTagName("Cell");
                foreach (XmlNode xmlNode in listNode)
                {
                    var item = xmlNode.Attributes["Value"].Value;
                    // "#" has no special meaning in this pattern, so the split happens at each
                    // literal "###". Example: "1###A###B" gives ["1","A","B"], stored as A → B
                    // here and as B → the whole array in the full map.
                    var civa = Regex.Split(item, "###");
                    var noidung = civa[1];
                    var maso = civa[2];
                    dicDataTaxTmp.Add(noidung, maso);
                    dicDataTax.Add(maso, civa);
                }

                // Both maps are assigned together, and only after every node has parsed.
                dicDMKhoangSan = dicDataTax;
                dicDMKhoangSanTmp = dicDataTaxTmp;
                return dicDataTaxTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        #endregion

        #region GET DANH MỤC MỚI - HTKK

        /// <summary>
        /// Builds the catalog from a mix of old XML sources and new serialized sources, expands
        /// items with price rows, merges items that share a name, and stores the result under
        /// composite keys. It returns a map from composite key to display name and also fills the
        /// full-row map and _dmKSData.
        /// </summary>
        public Dictionary<string, string> GetDMKhoangSanNew(List<PathDm> pathDms, Utilities.Entity.HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // The flag is set before the cache check, so a call that returns data cached by an
                // old-format loader still marks the catalog as new.
                isNewCatalog = true;

                // _dmKSData is replaced only after this check, so a cached return keeps the item
                // list from the earlier build.
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;

                _dmKSData = new List<CatalogItem>();
                var lstItem = new List<CatalogItem>();

                var dicDataTax = new Dictionary<string, string[]>();
                var dicDataTaxTmp = new Dictionary<string, string>();


                Serializer serializer = new Serializer();



                if (pathDms == null || pathDms.Count == 0)
                {
                    // Null or empty input returns null after _dmKSData has already been reset to
                    // an empty list. The cached maps are left as they were.
                    return null;
                }

                foreach (PathDm pathDm in pathDms)
                {
                    if (pathDm == null) continue;
                    //Neu khong phai la dm moi
                    if (!pathDm.dmNew)
                    {
                        //getpath file int
                        string fileDmExtIntOld = pathDm.pathSaveDataFileOld;
                        // The saved data file is used when it exists; otherwise the int path is
                        // used.
                        if (!File.Exists(fileDmExtIntOld)) fileDmExtIntOld = pathDm.pathSaveIntOld;

                        //doc file dm
                        var xmlDoc = new XmlDocument();
                        xmlDoc.XmlResolver = null;
                        xmlDoc.Load(fileDmExtIntOld);
                        XmlNodeList listNode = xmlDoc.GetElementsByTagName("Cell");


                        foreach (XmlNode xmlNode in listNode)
                        {
                            var item = xmlNode.Attributes["Value"].Value;
                            var fields = Regex.Split(item, "###");


                            // Only rows whose last "###" field is exactly "1" are taken, and
                            // fields 0 to 4 fill id, ma, ten, dvt and thuesuat. A taken row with
                            // fewer than five fields throws, and the whole method then returns
                            // null.
                            if (fields[fields.Length - 1] == "1")
                            {
                                var itemTmp = new CatalogItem();

                                itemTmp.id = fields[0];
                                itemTmp.ma = fields[1];
                                itemTmp.ten = fields[2];
                                itemTmp.dvt = fields[3];
                                itemTmp.thuesuat = fields[4];


                                // When declarationYear is "2019" and declarationPeriodType is "Y",
                                // every item from old-format sources is skipped, so only
                                // new-format sources contribute items.
                                if (declarationYear.Equals("2019") && declarationPeriodType.Equals("Y"))
                                {
                                    continue;
                                }

                                lstItem.Add(itemTmp);
                            }
                        }
                    }
                    else
                    {
                        if (pathDm.pathDonGiaTinh != null && pathDm.pathDonGiaTinh.Count > 0)
                        {
                            // Price file paths from every new-format source are gathered into the
                            // shared pathDonGiaTinh list without repeats. This method never clears
                            // that list.
                            foreach (string itemDonGiaTinh in pathDm.pathDonGiaTinh)
                            {
                                string duplicateFile = pathDonGiaTinh.Find(p => p == itemDonGiaTinh);
                                if (!HTKKFormater.isNullString(duplicateFile)) continue;

                                pathDonGiaTinh.Add(itemDonGiaTinh);
                            }
                        }

                        // A source missing either the catalog data path or the saved config path
                        // still contributes its price paths above, but no items.
                        if (HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt))
                        {
                            continue;
                        }
                        string fileSaveTemp = pathDm.pathSaveDataFile;
                        if (!File.Exists(fileSaveTemp)) fileSaveTemp = pathDm.pathSaveInt;
                        string jsonSaveTemp = File.ReadAllText(fileSaveTemp);
                        // The config is read from pathSaveDataFile, or from pathSaveInt when that
                        // file does not exist. The catalog items are read from pathDataDm. Both go
                        // through Serializer.Deserialize.
                        dmconfig dmSaveTemp = serializer.Deserialize<dmconfig>(jsonSaveTemp);

                        string jsonDmMoi = File.ReadAllText(pathDm.pathDataDm);
                        danhmuc dmMoi = serializer.Deserialize<danhmuc>(jsonDmMoi);



                        if (dmMoi != null && dmMoi.items.Count > 0 && dmSaveTemp != null && dmSaveTemp.dmcfs.Count > 0)
                        {
                            List<CatalogItem> lstDanhMucMoi = dmMoi.items;
                            CatalogConfigEntry itemTemp = null;
                            //Lay item FiultureCofigs tu danh muc da luu
                            foreach (CatalogConfigEntry dmTemp in dmSaveTemp.dmcfs)
                            {
                                // The first config entry whose type equals the catalog's type
                                // decides which items are active.
                                if (!HTKKFormater.isNullString(dmTemp.type) && dmTemp.type.Equals(dmMoi.type))
                                {
                                    itemTemp = dmTemp;
                                    break;
                                }
                            }

                            // A missing entry, or one without cells, returns null from the whole
                            // method rather than skipping this source. Items gathered from earlier
                            // sources are dropped and no cache is written.
                            if (itemTemp == null || itemTemp.cells == null || itemTemp.cells.Count == 0) return null;

                            // A blank active string keeps every item. Otherwise an item is kept
                            // only when its id appears between tildes in active. Example: "~3~7~"
                            // keeps ids 3 and 7 but not 37.
                            for (int j = 0; j < lstDanhMucMoi.Count; j++)
                            {
                                CatalogItem itemDmMoi = lstDanhMucMoi[j];
                                
                                //Neu FiultureCofigs khong bat thi add item can thiet

                                
                                if (HTKKFormater.isNullString(itemTemp.active))
                                {
                                    lstItem.Add(itemDmMoi);
                                    continue;
                                }

                                

                                if (itemTemp.active.IndexOf("~" + itemDmMoi.id + "~") > -1)
                                {
                                    lstItem.Add(itemDmMoi);
                                    continue;
                                }


                            }
                        }
                    }
                }


                #region Xu ly lay gia tinh thue
                // lstItem is never null here. With no items this block is skipped and empty maps
                // are stored; because the cache check needs a count above zero, the next call
                // rebuilds.
                if (lstItem != null && lstItem.Count > 0)
                {
                    // getDmTaiNguyenForTinh returns price rows for the gathered paths and this
                    // period. Each item gets one copy per row whose id matches its own.
                    List<CatalogItem> lstItemOld = GeneralFunctions.getDmTaiNguyenForTinh(pathDonGiaTinh, PeriodInfo);


                    //Dua ra list mo rong nhung giu nguyen noi dung
                    List<CatalogItem> lstItemNew = HTKKSerializer.Serializer.DeepCopy(lstItem);
                    foreach (CatalogItem iT in lstItem)
                    {
                        List<CatalogItem> lstItemTinhs = lstItemOld.FindAll(p => p.id == iT.id);
                        if (lstItemTinhs != null && lstItemTinhs.Count > 0)
                        {
                            CatalogItem itemAny = lstItemNew.Find(p => p.id == iT.id);
                            // index is the item's first position in the working copy, taken before
                            // any removal, so the price copies go where the original stood.
                            int index = lstItemNew.FindIndex(p => p.id == iT.id);
                            if (itemAny != null)
                            {
                                if (PeriodInfo.KieuKy == "M")
                                {
                                    lstItemNew.Remove(itemAny);
                                }
                            }

                            // For KieuKy "M" the original is removed and replaced by its price
                            // copies; for other period types it stays after them. Example: [A, B]
                            // with two price rows for B gives [A, B1, B2] for "M" and [A, B1, B2,
                            // B] otherwise.
                            for (int i = 0; i < lstItemTinhs.Count; i++)
                            {
                                CatalogItem copyItem = HTKKSerializer.Serializer.DeepCopy(iT);
                                // Copies differ from the original only in cqtgia and isCqt, so
                                // they keep the same id and ten.
                                copyItem.cqtgia = lstItemTinhs[i].cqtgia; //dat noi dung cho so sanh
                                copyItem.isCqt = true;
                                lstItemNew.Insert(index + i, copyItem);
                            }
                            if (PeriodInfo.KieuKy == "M")
                                lstItemNew.Remove(itemAny);
                        }
                    }
                    lstItem = HTKKSerializer.Serializer.DeepCopy(lstItemNew);


                    //Nén lại cho Tax



                    List<CatalogItem> lstItemNenLai = new List<CatalogItem>();

                    foreach (CatalogItem i in lstItem)
                    {
                        CatalogItem iTmp = HTKKSerializer.Serializer.DeepCopy(i);
                        string TenLoc = iTmp.ten;

                        // Items are grouped by exact ten, before any indentation is added, and
                        // groups of more than one go through getTaiNguyenForCombobox. When that
                        // returns null, the original is still kept if its id equals the first
                        // group member's id, and that kept item gets no level indentation.
                        List<CatalogItem> lstNen = lstItem.FindAll(p => p.ten == TenLoc);
                        if (lstNen != null && lstNen.Count > 1)
                        {
                            iTmp = GeneralFunctions.getTaiNguyenForCombobox(iTmp, lstNen);
                            if (iTmp == null && i.id == lstNen[0].id)
                            {
                                lstItemNenLai.Add(HTKKSerializer.Serializer.DeepCopy(i));
                            }
                        }

                        if (iTmp != null)
                        {
                            //Them khoang trang vao TO KHAI
                            if (!HTKKFormater.isNullString(iTmp.level) && HTKKFormater.IsNumber(iTmp.level))
                            {
                                // A numeric level prefixes the name with addSpace of that level.
                                // These indented names become the values of the returned map.
                                iTmp.ten = HTKKFile.addSpace(ConvertHelpers.ConvertToInt(iTmp.level, 0)) + iTmp.ten;
                            }

                            lstItemNenLai.Add(iTmp);
                        }

                    }



                    //Them vao dic
                    for (int i = 0; i < lstItemNenLai.Count; i++)
                    {
                        CatalogItem item = HTKKSerializer.Serializer.DeepCopy(lstItemNenLai[i]);

                        // The key joins id, ma, thuesuat, giatoithieu and cqtgia with underscores,
                        // and null parts become empty strings. Example: id "5", ma "K1", thuesuat
                        // "10", no minimum and cqtgia "200" give "5_K1_10__200". Price copies of
                        // one item differ in cqtgia, so each gets its own key.
                        string maSo = item.id + "_" +
                                    item.ma + "_" +
                                    item.thuesuat + "_" +
                                    item.giatoithieu + "_" +
                                    item.cqtgia;


                        // Ten fields: key, ma, name, dvt, thuesuat, fixed "0" and "1", matieumuc,
                        // giatoithieu and giatoida. The name sits at index 2, the same position
                        // the old-format loaders read their map value from.
                        var civa = new[] {
                                    maSo,
                                    item.ma,
                                    item.ten,
                                    item.dvt,
                                    item.thuesuat,
                                    "0",
                                    "1",
                                    item.matieumuc,
                                    item.giatoithieu,
                                    item.giatoida
                            };



                        // The first item with a given key wins; later ones with that key are left
                        // out of both maps and of _dmKSData.
                        if (dicDataTax.ContainsKey(maSo))
                        {
                            //dong bi trung.
                        }
                        else
                        {
                            // The item's id is overwritten with the composite key before it goes
                            // into _dmKSData, so the list ids match the map keys.
                            item.id = maSo;
                            var noidung = civa[2];
                            dicDataTaxTmp.Add(maSo, noidung);
                            dicDataTax.Add(maSo, civa);
                            _dmKSData.Add(item);
                        }
                    }


                }
                #endregion

                dicDMKhoangSan = dicDataTax;
                dicDMKhoangSanTmp = dicDataTaxTmp;
                return dicDataTaxTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Returns the field list itself, not a copy. Only GetDMKhoangSanNew fills it; the two
        /// old-format loaders never touch it.
        /// </summary>
        public List<CatalogItem> GetItemDm_GetDMKhoangSan()
        {
            return _dmKSData;
        }

        /// <summary>
        /// Returns true only when the declaration period lies wholly inside the item's effective
        /// range from cqthltu to cqthlden, with both ends inclusive. A missing bound, or any text
        /// that fails to parse as dd/MM/yyyy, gives false.
        /// </summary>
        private bool kyKeKhaiTrongHL(CatalogItem itemTinh, HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo)
        {
            bool result = false;

            try
            {
                //A228 - Danh muc khoang san - Doc danh muc moi phai so sanh ky ke khai nam trong nam co hieu luc.
                DateTime dateTmp;
                DateTime[] dtHieuLuc = new DateTime[2];
                DateTime[] dtKyKHai = new DateTime[2];
                if (!HTKKFormater.isNullString(itemTinh.cqthltu))
                {
                    dtHieuLuc[0] = DateTime.ParseExact(itemTinh.cqthltu, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    return false;
                }

                if (!HTKKFormater.isNullString(itemTinh.cqthlden))
                {
                    dtHieuLuc[1] = DateTime.ParseExact(itemTinh.cqthlden, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    return false;
                }

                // The period start falls back from TuNgay to the first day of the TuThang month,
                // expected as MM/yyyy, and then to 1 January of Nam.
                string nam = PeriodInfo.Nam;
                string tmp = PeriodInfo.TuNgay;
                if (!HTKKFormater.isNullString(tmp))
                {
                    dateTmp = DateTime.ParseExact(tmp, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    tmp = PeriodInfo.TuThang;
                    if (!HTKKFormater.isNullString(tmp))
                    {
                        dateTmp = DateTime.ParseExact("01/" + tmp, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        dateTmp = DateTime.ParseExact("01/01/" + nam, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    }
                }
                dtKyKHai[0] = dateTmp;

                // The period end falls back from DenNgay to the last day of the DenThang month,
                // and then to 31 December of Nam. The last day is found as the first of the next
                // month minus one day; for February in a leap year, 1 March minus one day gives
                // the 29th.
                tmp = PeriodInfo.DenNgay;
                if (!HTKKFormater.isNullString(tmp))
                {
                    dateTmp = DateTime.ParseExact(tmp, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                }
                else
                {
                    tmp = PeriodInfo.DenThang;
                    if (!HTKKFormater.isNullString(tmp))
                    {
                        dateTmp = DateTime.ParseExact("01/" + tmp, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                        DateTime tmpCalDate = new DateTime(dateTmp.Year, dateTmp.Month, 1).AddMonths(1);
                        dateTmp = tmpCalDate.AddDays(-1);
                    }
                    else
                    {
                        dateTmp = DateTime.ParseExact("01/12/" + nam, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                        DateTime tmpCalDate = new DateTime(dateTmp.Year, dateTmp.Month, 1).AddMonths(1);
                        dateTmp = tmpCalDate.AddDays(-1);
                    }
                }
                dtKyKHai[1] = dateTmp;

                // Example: a period that starts one day before cqthltu fails the first comparison
                // and returns false, even if its end lies inside the range.
                if (dtKyKHai[0] >= dtHieuLuc[0] && dtKyKHai[1] <= dtHieuLuc[1])
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Parses exactly like GetDMKhoangSan and shares the same cache. Once either old-format
        /// loader or GetDMKhoangSanNew has filled the cache, this returns that data and ignores
        /// pathFile.
        /// </summary>
        public Dictionary<string, string> GetDMKSBVMT(string pathFile)
        {
            try
            {
                if (dicDMKhoangSanTmp.Count > 0) return dicDMKhoangSanTmp;
                var dicDataTax = new Dictionary<string, string[]>();
                var dicDataTaxTmp = new Dictionary<string, string>();
                var xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(pathFile);
                XmlNodeList listNode = xmlDoc.GetElementsByTagName("Cell");
                foreach (XmlNode xmlNode in listNode)
                {
                    var item = xmlNode.Attributes["Value"].Value;
                    var civa = Regex.Split(item, "###");
                    var noidung = civa[1];
                    var maso = civa[2];
                    dicDataTaxTmp.Add(noidung, maso);
                    dicDataTax.Add(maso, civa);
                }

                dicDMKhoangSan = dicDataTax;
                dicDMKhoangSanTmp = dicDataTaxTmp;
                return dicDataTaxTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
    }
}
