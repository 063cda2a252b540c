/*
 * Builds a code-to-display-name catalogue from XML catalogue files and keeps it in two shared
 * fields, and adjusts which cells are locked and what values and formulas they hold on a FarPoint
 * Spread declaration form. The two loaders share the fields dicDMThueDB and dicDMThueDBTmp:
 * whichever runs first with a non-empty result fills them, and later calls to either one return
 * that cached map. The AutoBind and Refresh methods take row ranges and cell positions from the
 * ToKhaiInfo sheet and table descriptions. They address grid cells with 0-based indices, which
 * they get by subtracting 1 from the template rows and columns. Every public method catches its
 * own exceptions and logs them, so a failure part-way leaves earlier cell edits in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using FarPoint.Win.Spread;
using HTKKDanhmuc;
using HTKKSerializer;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
	public partial class CatalogueLoader
	{
		/// <summary>
		/// Reads one XML file and maps each code to a display name of the form "name (rate%)". It
		/// also builds a second map from that display name to the whole split row. Returns null if
		/// the file is missing or any step throws.
		/// </summary>
		public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
		{
			Dictionary<string, string> catalogue;
			try
			{
				string path = pathFile;
				// An empty cached map counts as not loaded, so a catalogue that produced no
				// entries is read again on every call.
				if (this.dicDMThueDBTmp.Count > 0)
				{
					catalogue = this.dicDMThueDBTmp;
				}
				else
				{
					Dictionary<string, string[]> rowsByName = new Dictionary<string, string[]>();
					Dictionary<string, string> namesByCode = new Dictionary<string, string>();
					XmlDocument xmlDocument = new XmlDocument();
					if (!File.Exists(path))
					{
						// Nothing is cached on this path, so a later call tries the file again.
						catalogue = null;
					}
					else
					{
						xmlDocument.Load(path);
						XmlNodeList elementsByTagName = xmlDocument.GetElementsByTagName("Cell");
						foreach (object cellEntry in elementsByTagName)
						{
							XmlNode xmlNode = (XmlNode)cellEntry;
							string value = xmlNode.Attributes["Value"].Value;
							// Example: the Value "a###101###N###u###10" splits into five parts,
							// giving code "101" and display name "N (10%)".
							string[] parts = Regex.Split(value, "###");
							// Fewer than five parts means there is no rate at index 4, so the cell
							// is skipped.
							if (parts.Length > 4)
							{
								string code = parts[1];
								string displayName = parts[2].Trim() + " (" + parts[4].Trim() + "%)";
								// The first cell wins for each code and for each display name;
								// later duplicates are dropped, not overwritten.
								if (!namesByCode.ContainsKey(code))
								{
									namesByCode.Add(code, displayName);
								}
								if (!rowsByName.ContainsKey(displayName))
								{
									rowsByName.Add(displayName, parts);
								}
							}
						}
						// Both maps are stored only after the whole file has been read, so a
						// failure mid-file leaves the fields as they were.
						this.dicDMThueDB = rowsByName;
						this.dicDMThueDBTmp = namesByCode;
						catalogue = namesByCode;
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				catalogue = null;
			}
			return catalogue;
		}

		/// <summary>
		/// Builds the same two maps as GetDMThueTieuThuDB from a list of catalogue sources. Each
		/// source is read either as a new-format pair of serialized files or as an old-format Cell
		/// XML file. The new-format branch adds a space before "%" in display names, so names
		/// differ from the single-file loader's.
		/// </summary>
		public Dictionary<string, string> GetDMThueTieuThuDBNew(List<HTKKDanhmuc.PathDm> pathDms)
		{
			Dictionary<string, string> catalogue;
			try
			{
				Dictionary<string, string> result = null;
				// This is the same cache the single-file loader fills, so a map built by that
				// loader is returned here unchanged.
				if (this.dicDMThueDBTmp.Count > 0)
				{
					catalogue = this.dicDMThueDBTmp;
				}
				else
				{
					CatalogItem item = null;
					Dictionary<string, string[]> rowsByName = new Dictionary<string, string[]>();
					Dictionary<string, string> namesByCode = new Dictionary<string, string>();
					Serializer serializer = new Serializer();
					// A null or empty list returns null, and the cache is not touched.
					if (pathDms == null || pathDms.Count == 0)
					{
						catalogue = result;
					}
					else
					{
						foreach (HTKKDanhmuc.PathDm pathDm in pathDms)
						{
							bool isPresent = pathDm != null;
							if (!isPresent)
							{
								continue;
							}
							bool isNewFormat = pathDm.dmNew;
							if (isNewFormat)
							{
								// If either path is missing, this source adds nothing and no error
								// is raised.
								bool missingPaths = HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt);
								if (!missingPaths)
								{
									// The saved data file is preferred, and pathSaveInt is the
									// fallback when it does not exist.
									string path = pathDm.pathSaveDataFile;
									bool savedFileMissing = !File.Exists(path);
									if (savedFileMissing)
									{
										path = pathDm.pathSaveInt;
									}
									string xml = File.ReadAllText(path);
									dmconfig dmconfig = serializer.Deserialize<dmconfig>(xml);
									xml = File.ReadAllText(pathDm.pathDataDm);
									HTKKDanhmuc.danhmuc danhmuc = serializer.Deserialize<HTKKDanhmuc.danhmuc>(xml);
									bool hasItemsAndConfig = danhmuc != null && danhmuc.items.Count > 0 && dmconfig != null && dmconfig.dmcfs.Count > 0;
									if (hasItemsAndConfig)
									{
										List<CatalogItem> items = danhmuc.items;
										CatalogConfigEntry dmcf = null;
										// Only the first config entry whose type equals the
										// catalogue's type is used.
										foreach (CatalogConfigEntry configEntry in dmconfig.dmcfs)
										{
											bool typeMatches = !HTKKFormater.isNullString(configEntry.type) && configEntry.type.Equals(danhmuc.type);
											if (typeMatches)
											{
												dmcf = configEntry;
												break;
											}
										}
										bool noConfigCells = dmcf == null || dmcf.cells == null || dmcf.cells.Count == 0;
										if (noConfigCells)
										{
											// This returns from the whole method, so entries
											// gathered from earlier sources are discarded and
											// nothing is cached.
											return null;
										}
										for (int i = 0; i < items.Count; i++)
										{
											CatalogItem catalogItem = items[i];
											item = catalogItem;
											// With an empty active list, an item is taken on its
											// own check flag. Otherwise it must also be listed in
											// dmcf.active.
											bool noActiveList = HTKKFormater.isNullString(dmcf.active);
											if (noActiveList)
											{
												// Convert.ToBoolean accepts "true" or "false" in any
												// letter case. Any other non-empty text throws, and
												// the catch turns that into a null result for the
												// whole call.
												bool isChecked = !HTKKFormater.isNullString(catalogItem.check) && Convert.ToBoolean(catalogItem.check);
												if (isChecked)
												{
													bool codeStartsWith1 = catalogItem.ma.StartsWith("1");
													if (codeStartsWith1)
													{
														// The row keeps the split-cell layout: code at index
														// 1, name at 2, rate at 4, and "1" as the last
														// element, which is the value the old-format filter
														// tests.
														string[] parts = new string[]
														{
															catalogItem.id,
															catalogItem.ma,
															catalogItem.ten,
															catalogItem.dvt,
															catalogItem.thuesuat,
															"0",
															"1"
														};
														string code = parts[1];
														string displayName = parts[2];
														bool hasRate = !string.IsNullOrEmpty(catalogItem.thuesuat);
														if (hasRate)
														{
															// Example: name "N" with rate "10" becomes "N (10
															// %)"; with an empty rate it stays "N".
															displayName = displayName + " (" + catalogItem.thuesuat + " %)";
														}
														// The helper gets both maps by reference before this
														// item's own entry is added. Any entry it adds under
														// the same code or name therefore takes precedence
														// over the item's.
														GeneralFunctions.GetParentDanhMuc(ref namesByCode, ref rowsByName, catalogItem.macha, danhmuc.items);
														bool codeIsNew = !namesByCode.ContainsKey(code);
														if (codeIsNew)
														{
															namesByCode.Add(code, displayName);
														}
														bool nameIsNew = !rowsByName.ContainsKey(displayName);
														if (nameIsNew)
														{
															rowsByName.Add(displayName, parts);
														}
													}
												}
											}
											else
											{
												// The id is wrapped in tildes, so "~12~" matches id
												// 12 but not 123.
												bool isActive = dmcf.active.IndexOf("~" + catalogItem.id + "~") > -1;
												if (isActive)
												{
													// Unlike the branch above, this compares check with
													// exactly "true", so "True" is rejected here.
													bool checkedWithCode1 = catalogItem.ma.StartsWith("1") && "true".Equals(catalogItem.check);
													if (checkedWithCode1)
													{
														string[] parts = new string[]
														{
															catalogItem.id,
															catalogItem.ma,
															catalogItem.ten,
															catalogItem.dvt,
															catalogItem.thuesuat,
															"0",
															"1"
														};
														string code = parts[1];
														string displayName = parts[2];
														bool hasRate = !string.IsNullOrEmpty(catalogItem.thuesuat);
														if (hasRate)
														{
															displayName = displayName + " (" + catalogItem.thuesuat + " %)";
														}
														GeneralFunctions.GetParentDanhMuc(ref namesByCode, ref rowsByName, catalogItem.macha, danhmuc.items);
														bool codeIsNew = !namesByCode.ContainsKey(code);
														if (codeIsNew)
														{
															namesByCode.Add(code, displayName);
														}
														bool nameIsNew = !rowsByName.ContainsKey(displayName);
														if (nameIsNew)
														{
															rowsByName.Add(displayName, parts);
														}
													}
												}
											}
										}
									}
								}
							}
							else
							{
								// The old-format source uses the same saved-file-first fallback,
								// but with the *Old paths.
								string path = pathDm.pathSaveDataFileOld;
								bool savedFileMissing = !File.Exists(path);
								if (savedFileMissing)
								{
									path = pathDm.pathSaveIntOld;
								}
								XmlDocument xmlDocument = new XmlDocument();
								xmlDocument.Load(path);
								XmlNodeList elementsByTagName = xmlDocument.GetElementsByTagName("Cell");
								foreach (object cellEntry in elementsByTagName)
								{
									XmlNode xmlNode = (XmlNode)cellEntry;
									string value = xmlNode.Attributes["Value"].Value;
									string[] parts = Regex.Split(value, "###");
									bool hasThreeParts = parts.Length > 2;
									if (hasThreeParts)
									{
										// Example: "a###105###N###u###10###1" passes because the
										// code starts with "1" and the last part is "1", and it
										// becomes "N (10 %)" under code "105".
										bool activeWithCode1 = parts[1].StartsWith("1") && parts[parts.Length - 1] == "1";
										if (activeWithCode1)
										{
											string code = parts[1];
											string displayName = parts[2].Trim();
											string rate = parts[4].Trim();
											bool hasRate = !string.IsNullOrEmpty(rate);
											if (hasRate)
											{
												displayName = displayName + " (" + rate + " %)";
											}
											// As in the new-format branch, the first source and
											// item wins for each key across all sources in list
											// order.
											bool codeIsNew = !namesByCode.ContainsKey(code);
											if (codeIsNew)
											{
												namesByCode.Add(code, displayName);
											}
											bool nameIsNew = !rowsByName.ContainsKey(displayName);
											if (nameIsNew)
											{
												rowsByName.Add(displayName, parts);
											}
										}
									}
								}
							}
						}
						// The maps are stored only if every source was read without an exception.
						this.dicDMThueDB = rowsByName;
						this.dicDMThueDBTmp = namesByCode;
						catalogue = namesByCode;
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				catalogue = null;
			}
			return catalogue;
		}

		/// <summary>
		/// Locks or unlocks and zeroes columns K, M, N and O on each row of the first table of
		/// sheet info 1. For a yearly period this depends on that row's H value scaled to the
		/// number of declared months. Then, for periods at or after a cut-off, it forces M and P to
		/// "0" and locks M.
		/// </summary>
		public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
			try
			{
				// ColumnLettersToIndex results are used with -1 when writing cells, so they are
				// treated as 1-based.
				int idxColG = HTKKFile.ColumnLettersToIndex("G");
				int idxColU = HTKKFile.ColumnLettersToIndex("U");
				int idxColN = HTKKFile.ColumnLettersToIndex("N");
				int idxColO = HTKKFile.ColumnLettersToIndex("O");
				int idxColH = HTKKFile.ColumnLettersToIndex("H");
				int idxColK = HTKKFile.ColumnLettersToIndex("K");
				int idxColM = HTKKFile.ColumnLettersToIndex("M");
				int idxColNN = HTKKFile.ColumnLettersToIndex("N");
				int idxColOO = HTKKFile.ColumnLettersToIndex("O");
				int idxColP = HTKKFile.ColumnLettersToIndex("P");
				int idxColR = HTKKFile.ColumnLettersToIndex("R");
				int idxColT = HTKKFile.ColumnLettersToIndex("T");
				int idxColUU = HTKKFile.ColumnLettersToIndex("U");
				int idxColV = HTKKFile.ColumnLettersToIndex("V");
				bool isYearly = PeriodInfo.KieuKy == "Y";
				if (isYearly)
				{
					// Counts declared months inclusively. Example: 03/2020 to 02/2021 gives
					// (2021-2020)*12 + 2 - 3 + 1 = 12.
					double monthCount = (ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Year - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Year) * 12.0 + ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Month - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Month + 1.0;
					HTKKCMCTableInfo tableInfo = ToKhaiInfo.SheetInfos[1].Tables[0];
					for (int i = 0; i < tableInfo.RowsValues.Count; i++)
					{
						// The read gets the row and column without the -1 adjustment that the
						// writes below use.
						string revenueText = GeneralFunctions.GetValueCustom(sView, tableInfo.Location.DataLocationTemplateRowStart + i, idxColH, "NumberCellType");
						// Example: H = 8,000,000 over 12 months gives 96,000,000, which is below
						// 100,000,000, so the four cells are zeroed and locked.
						bool belowThreshold = ConvertHelpers.ConvertToDouble(revenueText) * monthCount < 1E+08;
						if (belowThreshold)
						{
							sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColK - 1].Value = 0;
							sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColK - 1].Locked = true;
							sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColM - 1].Value = 0;
							sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColM - 1].Locked = true;
							sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColNN - 1].Value = 0;
							sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColNN - 1].Locked = true;
							sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColOO - 1].Value = 0;
							sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColOO - 1].Locked = true;
						}
						else
						{
							// Above the threshold only the lock is released; existing values are
							// left as they are.
							sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColK - 1].Locked = false;
							sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColM - 1].Locked = false;
							sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColNN - 1].Locked = false;
							sView.Cells[tableInfo.Location.DataLocationTemplateRowStart + i - 1, idxColOO - 1].Locked = false;
						}
					}
				}
				string nam = PeriodInfo.Nam;
				string thang = PeriodInfo.Thang;
				string quy = PeriodInfo.Quy;
				string kieuKy = PeriodInfo.KieuKy;
				int count = ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count;
				// This second pass runs after the first, so for a yearly period after 2018 it
				// re-locks M even where the first pass unlocked it.
				for (int i = 0; i < count; i++)
				{
					int rowIndex = ToKhaiInfo.SheetInfos[1].Tables[0].Location.DataLocationTemplateRowStart + i - 1;
					bool yearlyPeriod = kieuKy.Equals("Y");
					if (yearlyPeriod)
					{
						// ConvertToInt falls back to 0, so a year that cannot be parsed never
						// triggers the reset.
						bool resetApplies = ConvertHelpers.ConvertToInt(nam, 0) > 2018;
						if (resetApplies)
						{
							// M and P are set to the string "0", not the number 0 that the first
							// pass writes, and only M is locked.
							sView.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Value = "0";
							sView.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
							sView.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("P") - 1].Value = "0";
						}
					}
					else
					{
						bool quarterlyPeriod = kieuKy.Equals("Q");
						if (quarterlyPeriod)
						{
							// Quarterly periods reset from quarter 4 of 2018 onward.
							bool resetApplies = ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(quy, 0) == 4);
							if (resetApplies)
							{
								sView.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Value = "0";
								sView.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								sView.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("P") - 1].Value = "0";
							}
						}
						else
						{
							bool monthlyOrDailyPeriod = kieuKy.Equals("M") || kieuKy.Equals("D");
							if (monthlyOrDailyPeriod)
							{
								// Monthly and daily periods reset from month 8 of 2018 onward. Any
								// other period type leaves the rows alone.
								bool resetApplies = ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(thang, 0) >= 8);
								if (resetApplies)
								{
									sView.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Value = "0";
									sView.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
									sView.Cells[rowIndex, HTKKFile.ColumnLettersToIndex("P") - 1].Value = "0";
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// When sheet info 2 exists, unlocks the ct30 to ct33 b and d cells and column idxCol_W of
		/// the middle tables on the first grid sheet. It then locks the two tongCong total cells.
		/// </summary>
		public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
			try
			{
				// Indexing SheetInfos[2] throws if the list has fewer than three entries, and the
				// catch then skips all changes.
				HTKKCMCSheetInfo thirdSheetInfo = ToKhaiInfo.SheetInfos[2];
				bool hasThirdSheet = thirdSheetInfo != null;
				if (hasThirdSheet)
				{
					SheetView sheetView = winFpSpread.Sheets[0];
					HTKKCMCSheetInfo mainSheetInfo = ToKhaiInfo.SheetInfos[0];
					// Each colXX array holds the column at index 0 and the row at index 1, already
					// 0-based, since no -1 is applied.
					sheetView.Cells[col30b[1], col30b[0]].Locked = false;
					sheetView.Cells[col31b[1], col31b[0]].Locked = false;
					sheetView.Cells[col32b[1], col32b[0]].Locked = false;
					sheetView.Cells[col33b[1], col33b[0]].Locked = false;
					sheetView.Cells[col30d[1], col30d[0]].Locked = false;
					sheetView.Cells[col31d[1], col31d[0]].Locked = false;
					sheetView.Cells[col32d[1], col32d[0]].Locked = false;
					sheetView.Cells[col33d[1], col33d[0]].Locked = false;
					// The loop skips the first and the last table of sheet info 0.
					for (int i = 1; i < mainSheetInfo.Tables.Count - 1; i++)
					{
						HTKKCMCTableInfo tableInfo = mainSheetInfo.Tables[i];
						int firstDataRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
						for (int j = 0; j < tableInfo.RowsValues.Count; j++)
						{
							// idxCol_W is used as a 0-based column without adjustment.
							sheetView.Cells[firstDataRow + j, this.idxCol_W].Locked = false;
						}
					}
					string pathTAIN = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueTaiNguyen/tongCong";
					// A cell is matched when its path contains the fixed path (ignoring case) and
					// its template code ends with the given suffix; Find returns the first such
					// cell.
					HTKKCMCCellInfo resourceTaxTotalCell = mainSheetInfo.StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path.IndexOf(pathTAIN, StringComparison.OrdinalIgnoreCase) > -1 && cellItem.CellTemplate.Code.EndsWith("012"));
					string pathBVMT = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueBVMT/tongCong";
					HTKKCMCCellInfo envTaxTotalCell = mainSheetInfo.StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path.IndexOf(pathBVMT, StringComparison.OrdinalIgnoreCase) > -1 && cellItem.CellTemplate.Code.EndsWith("013"));
					// If either Find returned null, this throws after the unlocking above has
					// already been applied.
					sheetView.Cells[envTaxTotalCell.CellTemplate.RowIndex - 1, envTaxTotalCell.CellTemplate.ColIndex - 1].Locked = true;
					sheetView.Cells[resourceTaxTotalCell.CellTemplate.RowIndex - 1, resourceTaxTotalCell.CellTemplate.ColIndex - 1].Locked = true;
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// actionType 2 clears formulas and zeroes the ct30 to ct35 cells on the first grid sheet.
		/// actionType 1 restores formulas through setListActionType_Cnkd01, and any other value
		/// does nothing.
		/// </summary>
		public void Refresh_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
		{
			try
			{
				// sheetView is the appendix sheet, but every write below goes through
				// sheetView.FpSpread.Sheets[0], the first sheet.
				SheetView sheetView = winFpSpread.Sheets[1];
				bool clearRequested = actionType == 2;
				if (clearRequested)
				{
					string pathSheetMaster = "PLuc_01_1_BK_CNKD/ct19";
					string path30a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct30";
					string path30c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct30";
					string path31a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct31";
					string path31c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct31";
					string path32a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct32";
					string path32c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct32";
					string path33a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueGTGT/ct33";
					string path33c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKThueGTGT_TNCN/DoanhThuThueTNCN/ct33";
					string pathTK35 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/XDinhNVuThue/ct35";
					// The nine static cells are found by path substring and code suffixes "001"
					// through "009". A missing one throws at its first use, leaving earlier edits
					// applied.
					HTKKCMCCellInfo cell30a = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path.IndexOf(path30a, StringComparison.OrdinalIgnoreCase) > -1 && cellItem.CellTemplate.Code.EndsWith("001"));
					HTKKCMCCellInfo cell30c = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path.IndexOf(path30c, StringComparison.OrdinalIgnoreCase) > -1 && cellItem.CellTemplate.Code.EndsWith("002"));
					HTKKCMCCellInfo cell31a = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path.IndexOf(path31a, StringComparison.OrdinalIgnoreCase) > -1 && cellItem.CellTemplate.Code.EndsWith("003"));
					HTKKCMCCellInfo cell31c = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path.IndexOf(path31c, StringComparison.OrdinalIgnoreCase) > -1 && cellItem.CellTemplate.Code.EndsWith("004"));
					HTKKCMCCellInfo cell32a = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path.IndexOf(path32a, StringComparison.OrdinalIgnoreCase) > -1 && cellItem.CellTemplate.Code.EndsWith("005"));
					HTKKCMCCellInfo cell32c = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path.IndexOf(path32c, StringComparison.OrdinalIgnoreCase) > -1 && cellItem.CellTemplate.Code.EndsWith("006"));
					HTKKCMCCellInfo cell33a = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path.IndexOf(path33a, StringComparison.OrdinalIgnoreCase) > -1 && cellItem.CellTemplate.Code.EndsWith("007"));
					HTKKCMCCellInfo cell33c = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path.IndexOf(path33c, StringComparison.OrdinalIgnoreCase) > -1 && cellItem.CellTemplate.Code.EndsWith("008"));
					HTKKCMCCellInfo cellTK35 = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo cellItem) => cellItem.Path.IndexOf(pathTK35, StringComparison.OrdinalIgnoreCase) > -1 && cellItem.CellTemplate.Code.EndsWith("009"));
					// Formulas are cleared before the zeros are written, so a recalculation does
					// not replace the zero with a computed result.
					sheetView.FpSpread.Sheets[0].Cells[cell30a.CellTemplate.RowIndex - 1, cell30a.CellTemplate.ColIndex - 1].Formula = "";
					sheetView.FpSpread.Sheets[0].Cells[cell30c.CellTemplate.RowIndex - 1, cell30c.CellTemplate.ColIndex - 1].Formula = "";
					sheetView.FpSpread.Sheets[0].Cells[cell31a.CellTemplate.RowIndex - 1, cell31a.CellTemplate.ColIndex - 1].Formula = "";
					sheetView.FpSpread.Sheets[0].Cells[cell31c.CellTemplate.RowIndex - 1, cell31c.CellTemplate.ColIndex - 1].Formula = "";
					sheetView.FpSpread.Sheets[0].Cells[cell32a.CellTemplate.RowIndex - 1, cell32a.CellTemplate.ColIndex - 1].Formula = "";
					sheetView.FpSpread.Sheets[0].Cells[cell32c.CellTemplate.RowIndex - 1, cell32c.CellTemplate.ColIndex - 1].Formula = "";
					sheetView.FpSpread.Sheets[0].Cells[cell33a.CellTemplate.RowIndex - 1, cell33a.CellTemplate.ColIndex - 1].Formula = "";
					sheetView.FpSpread.Sheets[0].Cells[cell33c.CellTemplate.RowIndex - 1, cell33c.CellTemplate.ColIndex - 1].Formula = "";
					sheetView.FpSpread.Sheets[0].Cells[cellTK35.CellTemplate.RowIndex - 1, cellTK35.CellTemplate.ColIndex - 1].Formula = "";
					sheetView.FpSpread.Sheets[0].Cells[cell30a.CellTemplate.RowIndex - 1, cell30a.CellTemplate.ColIndex - 1].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[cell30c.CellTemplate.RowIndex - 1, cell30c.CellTemplate.ColIndex - 1].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[cell31a.CellTemplate.RowIndex - 1, cell31a.CellTemplate.ColIndex - 1].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[cell31c.CellTemplate.RowIndex - 1, cell31c.CellTemplate.ColIndex - 1].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[cell32a.CellTemplate.RowIndex - 1, cell32a.CellTemplate.ColIndex - 1].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[cell32c.CellTemplate.RowIndex - 1, cell32c.CellTemplate.ColIndex - 1].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[cell33a.CellTemplate.RowIndex - 1, cell33a.CellTemplate.ColIndex - 1].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[cell33c.CellTemplate.RowIndex - 1, cell33c.CellTemplate.ColIndex - 1].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[cellTK35.CellTemplate.RowIndex - 1, cellTK35.CellTemplate.ColIndex - 1].Value = 0;
					// These ten cells are addressed through the colXX arrays, with column at index
					// 0 and row at index 1.
					sheetView.FpSpread.Sheets[0].Cells[col30b[1], col30b[0]].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[col30d[1], col30d[0]].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[col31b[1], col31b[0]].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[col31d[1], col31d[0]].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[col32b[1], col32b[0]].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[col32d[1], col32d[0]].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[col33b[1], col33b[0]].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[col33d[1], col33d[0]].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[col34b[1], col34b[0]].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[col34d[1], col34d[0]].Value = 0;
				}
				else
				{
					bool restoreRequested = actionType == 1;
					if (restoreRequested)
					{
						this.setListActionType_Cnkd01(winFpSpread);
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// actionType 1 of Refresh_1: puts back on the first sheet the formulas
		/// that the appendix (index 1) feeds, as its cell change sets them: the ct34 totals of
		/// rows 92 to 99 and the tax of the category chosen in U18 of the appendix.
		/// </summary>
		private void setListActionType_Cnkd01(FpSpread winFpSpread)
		{
			SheetView sheetView = winFpSpread.Sheets[0];
			// These ct34 totals are set on every call, whatever category is chosen.
			sheetView.Cells[col34b[1], col34b[0]].Formula = "SUM(P92:P99)";
			sheetView.Cells[col34d[1], col34d[0]].Formula = "SUM(X92:X99)";
			// Row index 17 and column U minus 1 are the 0-based position of U18. Matching is on
			// the cell's display text.
			switch (winFpSpread.Sheets[1].Cells[17, HTKKFile.ColumnLettersToIndex("U") - 1].Text)
			{
				case "01":
					// Only the pair for the chosen category gets a formula, and text outside "01"
					// to "04" sets none. Example: for "01", L92 = 1,234,560 gives ROUND(12,345.6,
					// 0) = 12,346.
					sheetView.Cells[col30b[1], col30b[0]].Formula = "ROUND(L92*0.01,0)";
					sheetView.Cells[col30d[1], col30d[0]].Formula = "ROUND(T92*0.005,0)";
					break;
				case "02":
					sheetView.Cells[col31b[1], col31b[0]].Formula = "ROUND(L94*0.05,0)";
					sheetView.Cells[col31d[1], col31d[0]].Formula = "ROUND(T94*0.02,0)";
					break;
				case "03":
					sheetView.Cells[col32b[1], col32b[0]].Formula = "ROUND(L96*0.03,0)";
					sheetView.Cells[col32d[1], col32d[0]].Formula = "ROUND(T96*0.015,0)";
					break;
				case "04":
					sheetView.Cells[col33b[1], col33b[0]].Formula = "ROUND(L98*0.02,0)";
					sheetView.Cells[col33d[1], col33d[0]].Formula = "ROUND(T98*0.01,0)";
					break;
			}
		}
	}
}
