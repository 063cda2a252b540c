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
		/// Builds, from a single Cell-based XML catalogue, a map from goods code to display text
		/// "name (rate%)". The map is cached, and any later call returns the cached map without
		/// reading pathFile. It returns null when the file is missing or any read fails, and leaves
		/// the cache unchanged in that case.
		/// </summary>
		public Dictionary<string, string> GetDMThueTieuThuDB(string pathFile)
		{
			Dictionary<string, string> dictionary;
			try
			{
				string path = pathFile;
				if (this.dicDMThueDBTmp.Count > 0)
				{
					dictionary = this.dicDMThueDBTmp;
				}
				else
				{
					Dictionary<string, string[]> dictionary2 = new Dictionary<string, string[]>();
					Dictionary<string, string> dictionary3 = new Dictionary<string, string>();
					XmlDocument xmlDocument = new XmlDocument();
					if (!File.Exists(path))
					{
						dictionary = null;
					}
					else
					{
						xmlDocument.Load(path);
						XmlNodeList elementsByTagName = xmlDocument.GetElementsByTagName("Cell");
						foreach (object obj in elementsByTagName)
						{
							XmlNode xmlNode = (XmlNode)obj;
							string value = xmlNode.Attributes["Value"].Value;
							string[] array = Regex.Split(value, "###");
							// A Cell value is split on "###" and needs at least five parts: index
							// 1 is the code, 2 the name and 4 the rate. Shorter values are
							// skipped. On a duplicate code or a duplicate display text, the first
							// one wins.
							if (array.Length > 4)
							{
								string text = array[1];
								string text2 = array[2].Trim() + " (" + array[4].Trim() + "%)";
								if (!dictionary3.ContainsKey(text))
								{
									dictionary3.Add(text, text2);
								}
								if (!dictionary2.ContainsKey(text2))
								{
									dictionary2.Add(text2, array);
								}
							}
						}
						// dicDMThueDB is keyed by the display text and keeps the full split parts
						// for each entry. dicDMThueDBTmp is keyed by code and also serves as the
						// cache flag checked on entry.
						this.dicDMThueDB = dictionary2;
						this.dicDMThueDBTmp = dictionary3;
						dictionary = dictionary3;
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				dictionary = null;
			}
			return dictionary;
		}

		/// <summary>
		/// Merges several catalogue sources into the same two maps, and returns a cached result
		/// when one exists. Returns null for a null or empty list, on any exception, or when a
		/// new-format source has no config entry with cells for its catalogue type. In that last
		/// case the method returns early, and nothing from sources already read is cached.
		/// </summary>
		public Dictionary<string, string> GetDMThueTieuThuDBNew(List<HTKKDanhmuc.PathDm> pathDms)
		{
			Dictionary<string, string> dictionary;
			try
			{
				Dictionary<string, string> result = null;
				if (this.dicDMThueDBTmp.Count > 0)
				{
					dictionary = this.dicDMThueDBTmp;
				}
				else
				{
					CatalogItem item = null;
					Dictionary<string, string[]> dictionary2 = new Dictionary<string, string[]>();
					Dictionary<string, string> dictionary3 = new Dictionary<string, string>();
					Serializer serializer = new Serializer();
					if (pathDms == null || pathDms.Count == 0)
					{
						dictionary = result;
					}
					else
					{
						foreach (HTKKDanhmuc.PathDm pathDm in pathDms)
						{
							bool flag = pathDm != null;
							if (!flag)
							{
								continue;
							}
							bool flag2 = pathDm.dmNew;
							if (flag2)
							{
								// New-format sources need both a data path and a fallback config
								// path. The saved config file is preferred, and the fallback path
								// is used only when the saved file does not exist.
								bool flag3 = HTKKFormater.isNullString(pathDm.pathDataDm) || HTKKFormater.isNullString(pathDm.pathSaveInt);
								if (!flag3)
								{
									string path = pathDm.pathSaveDataFile;
									bool flag4 = !File.Exists(path);
									if (flag4)
									{
										path = pathDm.pathSaveInt;
									}
									string xml = File.ReadAllText(path);
									dmconfig dmconfig = serializer.Deserialize<dmconfig>(xml);
									xml = File.ReadAllText(pathDm.pathDataDm);
									HTKKDanhmuc.danhmuc danhmuc = serializer.Deserialize<HTKKDanhmuc.danhmuc>(xml);
									// A source whose catalogue or config has no items is silently
									// skipped, and its entries are simply absent from the result.
									bool flag5 = danhmuc != null && danhmuc.items.Count > 0 && dmconfig != null && dmconfig.dmcfs.Count > 0;
									if (flag5)
									{
										List<CatalogItem> items = danhmuc.items;
										CatalogConfigEntry dmcf = null;
										foreach (CatalogConfigEntry dmcf2 in dmconfig.dmcfs)
										{
											bool flag6 = !HTKKFormater.isNullString(dmcf2.type) && dmcf2.type.Equals(danhmuc.type);
											if (flag6)
											{
												dmcf = dmcf2;
												break;
											}
										}
										bool flag7 = dmcf == null || dmcf.cells == null || dmcf.cells.Count == 0;
										if (flag7)
										{
											return null;
										}
										for (int i = 0; i < items.Count; i++)
										{
											CatalogItem item2 = items[i];
											item = item2;
											// With no active list in the config, every checked
											// item whose code starts with "1" is taken. Otherwise
											// the item id must also appear in the active string
											// delimited by tildes, e.g. "~12~" within "~5~12~".
											// The check flag there must be exactly the lowercase
											// text "true".
											bool flag8 = HTKKFormater.isNullString(dmcf.active);
											if (flag8)
											{
												bool flag9 = !HTKKFormater.isNullString(item2.check) && Convert.ToBoolean(item2.check);
												if (flag9)
												{
													bool flag10 = item2.ma.StartsWith("1");
													if (flag10)
													{
														string[] array = new string[]
														{
															item2.id,
															item2.ma,
															item2.ten,
															item2.dvt,
															item2.thuesuat,
															"0",
															"1"
														};
														string text = array[1];
														string text2 = array[2];
														bool flag11 = !string.IsNullOrEmpty(item2.thuesuat);
														if (flag11)
														{
															text2 = text2 + " (" + item2.thuesuat + " %)";
														}
														// Parent entries are added before the item itself.
														// Because the first key wins, an item whose code was
														// already inserted as a parent keeps the parent's
														// text.
														GeneralFunctions.GetParentDanhMuc(ref dictionary3, ref dictionary2, item2.macha, danhmuc.items);
														bool flag12 = !dictionary3.ContainsKey(text);
														if (flag12)
														{
															dictionary3.Add(text, text2);
														}
														bool flag13 = !dictionary2.ContainsKey(text2);
														if (flag13)
														{
															dictionary2.Add(text2, array);
														}
													}
												}
											}
											else
											{
												bool flag14 = dmcf.active.IndexOf("~" + item2.id + "~") > -1;
												if (flag14)
												{
													bool flag15 = item2.ma.StartsWith("1") && "true".Equals(item2.check);
													if (flag15)
													{
														string[] array = new string[]
														{
															item2.id,
															item2.ma,
															item2.ten,
															item2.dvt,
															item2.thuesuat,
															"0",
															"1"
														};
														string text = array[1];
														string text2 = array[2];
														bool flag16 = !string.IsNullOrEmpty(item2.thuesuat);
														if (flag16)
														{
															text2 = text2 + " (" + item2.thuesuat + " %)";
														}
														GeneralFunctions.GetParentDanhMuc(ref dictionary3, ref dictionary2, item2.macha, danhmuc.items);
														bool flag17 = !dictionary3.ContainsKey(text);
														if (flag17)
														{
															dictionary3.Add(text, text2);
														}
														bool flag18 = !dictionary2.ContainsKey(text2);
														if (flag18)
														{
															dictionary2.Add(text2, array);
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
								string path = pathDm.pathSaveDataFileOld;
								bool flag19 = !File.Exists(path);
								if (flag19)
								{
									path = pathDm.pathSaveIntOld;
								}
								XmlDocument xmlDocument = new XmlDocument();
								xmlDocument.Load(path);
								XmlNodeList elementsByTagName = xmlDocument.GetElementsByTagName("Cell");
								foreach (object obj in elementsByTagName)
								{
									XmlNode xmlNode = (XmlNode)obj;
									string value = xmlNode.Attributes["Value"].Value;
									string[] array2 = Regex.Split(value, "###");
									// Old-format rows need at least three parts, yet index 4 is
									// read below. A row with three or four parts reaching that
									// point throws, and the whole load returns null. Rows are kept
									// only when the code starts with "1" and the last part is "1".
									bool flag20 = array2.Length > 2;
									if (flag20)
									{
										bool flag21 = array2[1].StartsWith("1") && array2[array2.Length - 1] == "1";
										if (flag21)
										{
											string text = array2[1];
											string text3 = array2[2].Trim();
											string text4 = array2[4].Trim();
											bool flag22 = !string.IsNullOrEmpty(text4);
											if (flag22)
											{
												text3 = text3 + " (" + text4 + " %)";
											}
											bool flag23 = !dictionary3.ContainsKey(text);
											if (flag23)
											{
												dictionary3.Add(text, text3);
											}
											bool flag24 = !dictionary2.ContainsKey(text3);
											if (flag24)
											{
												dictionary2.Add(text3, array2);
											}
										}
									}
								}
							}
						}
						this.dicDMThueDB = dictionary2;
						this.dicDMThueDBTmp = dictionary3;
						dictionary = dictionary3;
					}
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
				dictionary = null;
			}
			return dictionary;
		}

		public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
			try
			{
				int cI = HTKKFile.ColumnLettersToIndex("G");
				int cI2 = HTKKFile.ColumnLettersToIndex("U");
				int cI3 = HTKKFile.ColumnLettersToIndex("N");
				int cI4 = HTKKFile.ColumnLettersToIndex("O");
				int cI5 = HTKKFile.ColumnLettersToIndex("H");
				int cI6 = HTKKFile.ColumnLettersToIndex("K");
				int cI7 = HTKKFile.ColumnLettersToIndex("M");
				int cI8 = HTKKFile.ColumnLettersToIndex("N");
				int cI9 = HTKKFile.ColumnLettersToIndex("O");
				int cI10 = HTKKFile.ColumnLettersToIndex("P");
				int cI11 = HTKKFile.ColumnLettersToIndex("R");
				int cI12 = HTKKFile.ColumnLettersToIndex("T");
				int cI13 = HTKKFile.ColumnLettersToIndex("U");
				int cI14 = HTKKFile.ColumnLettersToIndex("V");
				bool flag = PeriodInfo.KieuKy == "Y";
				if (flag)
				{
					// Counts the months in the declared range inclusive of both ends, e.g. from
					// 03/2018 to 11/2018 gives (2018-2018)*12 + 11 - 3 + 1 = 9. Only the year and
					// month of the MM/yyyy values matter.
					double num = (ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Year - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Year) * 12.0 + ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiDenThang, "MM/yyyy").Month - ConvertHelpers.ConvertToDateTime(TTinChung.kyKKhaiTuThang, "MM/yyyy").Month + 1.0;
					HTKKCMCTableInfo hTKKCMCTableInfo = ToKhaiInfo.SheetInfos[1].Tables[0];
					for (int i = 0; i < hTKKCMCTableInfo.RowsValues.Count; i++)
					{
						// The read passes the one-based template row and column H unchanged, while
						// every write below subtracts one from both. This suggests GetValueCustom
						// takes one-based positions and SheetView.Cells takes zero-based ones.
						// Keep the two conventions apart when changing the offsets.
						string text = GeneralFunctions.GetValueCustom(sView, hTKKCMCTableInfo.Location.DataLocationTemplateRowStart + i, cI5, "NumberCellType");
						// Column H holds a per-month revenue that is scaled by the month count and
						// compared against 100,000,000. Rows below that threshold get columns K,
						// M, N and O zeroed and locked, and rows at or above it get them unlocked
						// again. So rerunning this after a revenue change reverses an earlier
						// lock.
						bool flag2 = ConvertHelpers.ConvertToDouble(text) * num < 1E+08;
						if (flag2)
						{
							sView.Cells[hTKKCMCTableInfo.Location.DataLocationTemplateRowStart + i - 1, cI6 - 1].Value = 0;
							sView.Cells[hTKKCMCTableInfo.Location.DataLocationTemplateRowStart + i - 1, cI6 - 1].Locked = true;
							sView.Cells[hTKKCMCTableInfo.Location.DataLocationTemplateRowStart + i - 1, cI7 - 1].Value = 0;
							sView.Cells[hTKKCMCTableInfo.Location.DataLocationTemplateRowStart + i - 1, cI7 - 1].Locked = true;
							sView.Cells[hTKKCMCTableInfo.Location.DataLocationTemplateRowStart + i - 1, cI8 - 1].Value = 0;
							sView.Cells[hTKKCMCTableInfo.Location.DataLocationTemplateRowStart + i - 1, cI8 - 1].Locked = true;
							sView.Cells[hTKKCMCTableInfo.Location.DataLocationTemplateRowStart + i - 1, cI9 - 1].Value = 0;
							sView.Cells[hTKKCMCTableInfo.Location.DataLocationTemplateRowStart + i - 1, cI9 - 1].Locked = true;
						}
						else
						{
							sView.Cells[hTKKCMCTableInfo.Location.DataLocationTemplateRowStart + i - 1, cI6 - 1].Locked = false;
							sView.Cells[hTKKCMCTableInfo.Location.DataLocationTemplateRowStart + i - 1, cI7 - 1].Locked = false;
							sView.Cells[hTKKCMCTableInfo.Location.DataLocationTemplateRowStart + i - 1, cI8 - 1].Locked = false;
							sView.Cells[hTKKCMCTableInfo.Location.DataLocationTemplateRowStart + i - 1, cI9 - 1].Locked = false;
						}
					}
				}
				string nam = PeriodInfo.Nam;
				string thang = PeriodInfo.Thang;
				string quy = PeriodInfo.Quy;
				string kieuKy = PeriodInfo.KieuKy;
				// This second pass runs for every filing type, including yearly ones already
				// handled above. For rows it reaches, column M is forced to zero and locked and
				// column P is zeroed. It runs after the revenue pass, so M stays locked even where
				// that pass unlocked it.
				int count = ToKhaiInfo.SheetInfos[1].Tables[0].RowsValues.Count;
				for (int i = 0; i < count; i++)
				{
					int num2 = ToKhaiInfo.SheetInfos[1].Tables[0].Location.DataLocationTemplateRowStart + i - 1;
					bool flag3 = kieuKy.Equals("Y");
					if (flag3)
					{
						// Yearly periods get the M/P reset only after 2018. Quarterly periods get
						// it from quarter 4 of 2018 on, and monthly or "D" periods from month 8 of
						// 2018 on. A year, quarter or month that fails to parse becomes 0 and so
						// never triggers the reset.
						bool flag4 = ConvertHelpers.ConvertToInt(nam, 0) > 2018;
						if (flag4)
						{
							sView.Cells[num2, HTKKFile.ColumnLettersToIndex("M") - 1].Value = "0";
							sView.Cells[num2, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
							sView.Cells[num2, HTKKFile.ColumnLettersToIndex("P") - 1].Value = "0";
						}
					}
					else
					{
						bool flag5 = kieuKy.Equals("Q");
						if (flag5)
						{
							bool flag6 = ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(quy, 0) == 4);
							if (flag6)
							{
								sView.Cells[num2, HTKKFile.ColumnLettersToIndex("M") - 1].Value = "0";
								sView.Cells[num2, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
								sView.Cells[num2, HTKKFile.ColumnLettersToIndex("P") - 1].Value = "0";
							}
						}
						else
						{
							bool flag7 = kieuKy.Equals("M") || kieuKy.Equals("D");
							if (flag7)
							{
								bool flag8 = ConvertHelpers.ConvertToInt(nam, 0) > 2018 || (ConvertHelpers.ConvertToInt(nam, 0) == 2018 && ConvertHelpers.ConvertToInt(thang, 0) >= 8);
								if (flag8)
								{
									sView.Cells[num2, HTKKFile.ColumnLettersToIndex("M") - 1].Value = "0";
									sView.Cells[num2, HTKKFile.ColumnLettersToIndex("M") - 1].Locked = true;
									sView.Cells[num2, HTKKFile.ColumnLettersToIndex("P") - 1].Value = "0";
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
		/// Unlocks the fixed input cells for items 30 to 33 and the column W cells of every table
		/// between the first and the last on the first sheet. It then locks the two total cells for
		/// the resource tax and the environmental tax. This only runs when a third sheet info
		/// exists, though only the first sheet's info is used.
		/// </summary>
		public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
		{
			try
			{
				HTKKCMCSheetInfo hmCmcsheetInfo = ToKhaiInfo.SheetInfos[2];
				bool flag = hmCmcsheetInfo != null;
				if (flag)
				{
					SheetView sheetView = winFpSpread.Sheets[0];
					HTKKCMCSheetInfo hmCmcsheetInfo2 = ToKhaiInfo.SheetInfos[0];
					sheetView.Cells[col30b[1], col30b[0]].Locked = false;
					sheetView.Cells[col31b[1], col31b[0]].Locked = false;
					sheetView.Cells[col32b[1], col32b[0]].Locked = false;
					sheetView.Cells[col33b[1], col33b[0]].Locked = false;
					sheetView.Cells[col30d[1], col30d[0]].Locked = false;
					sheetView.Cells[col31d[1], col31d[0]].Locked = false;
					sheetView.Cells[col32d[1], col32d[0]].Locked = false;
					sheetView.Cells[col33d[1], col33d[0]].Locked = false;
					// The loop starts at 1 and stops before Count - 1, so the first and the last
					// table are deliberately excluded from unlocking.
					for (int i = 1; i < hmCmcsheetInfo2.Tables.Count - 1; i++)
					{
						HTKKCMCTableInfo hmCmctableInfo = hmCmcsheetInfo2.Tables[i];
						int num = hmCmctableInfo.Location.DataLocationTemplateRowStart - 1;
						for (int j = 0; j < hmCmctableInfo.RowsValues.Count; j++)
						{
							sheetView.Cells[num + j, this.idxCol_W].Locked = false;
						}
					}
					string pathTAIN = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueTaiNguyen/tongCong";
					HTKKCMCCellInfo hmcmccellInfo = hmCmcsheetInfo2.StaticCells.Find((HTKKCMCCellInfo lnp) => lnp.Path.IndexOf(pathTAIN, StringComparison.OrdinalIgnoreCase) > -1 && lnp.CellTemplate.Code.EndsWith("012"));
					string pathBVMT = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/KKhaiTBVMT_TN/ThueBVMT/tongCong";
					HTKKCMCCellInfo hmcmccellInfo2 = hmCmcsheetInfo2.StaticCells.Find((HTKKCMCCellInfo lnp) => lnp.Path.IndexOf(pathBVMT, StringComparison.OrdinalIgnoreCase) > -1 && lnp.CellTemplate.Code.EndsWith("013"));
					// Find returns null when no static cell matches the path and code suffix. The
					// resulting exception is caught and logged, and the lock is then skipped.
					sheetView.Cells[hmcmccellInfo2.CellTemplate.RowIndex - 1, hmcmccellInfo2.CellTemplate.ColIndex - 1].Locked = true;
					sheetView.Cells[hmcmccellInfo.CellTemplate.RowIndex - 1, hmcmccellInfo.CellTemplate.ColIndex - 1].Locked = true;
				}
			}
			catch (Exception ex)
			{
				HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// actionType 2 clears the formulas and zeroes items 30 to 33 and 35 on the first sheet,
		/// then zeroes the fixed b/d cells for 30 to 34. actionType 1 delegates to
		/// setListActionType_Cnkd01, and any other value does nothing.
		/// </summary>
		public void Refresh_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int actionType)
		{
			try
			{
				SheetView sheetView = winFpSpread.Sheets[1];
				bool flag = actionType == 2;
				if (flag)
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
					// Each lookup matches on path substring and code suffix. If any lookup misses,
					// the first dereference throws and every reset after that point is skipped.
					HTKKCMCCellInfo hmcmccellInfo = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo lnp) => lnp.Path.IndexOf(path30a, StringComparison.OrdinalIgnoreCase) > -1 && lnp.CellTemplate.Code.EndsWith("001"));
					HTKKCMCCellInfo hmcmccellInfo2 = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo lnp) => lnp.Path.IndexOf(path30c, StringComparison.OrdinalIgnoreCase) > -1 && lnp.CellTemplate.Code.EndsWith("002"));
					HTKKCMCCellInfo hmcmccellInfo3 = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo lnp) => lnp.Path.IndexOf(path31a, StringComparison.OrdinalIgnoreCase) > -1 && lnp.CellTemplate.Code.EndsWith("003"));
					HTKKCMCCellInfo hmcmccellInfo4 = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo lnp) => lnp.Path.IndexOf(path31c, StringComparison.OrdinalIgnoreCase) > -1 && lnp.CellTemplate.Code.EndsWith("004"));
					HTKKCMCCellInfo hmcmccellInfo5 = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo lnp) => lnp.Path.IndexOf(path32a, StringComparison.OrdinalIgnoreCase) > -1 && lnp.CellTemplate.Code.EndsWith("005"));
					HTKKCMCCellInfo hmcmccellInfo6 = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo lnp) => lnp.Path.IndexOf(path32c, StringComparison.OrdinalIgnoreCase) > -1 && lnp.CellTemplate.Code.EndsWith("006"));
					HTKKCMCCellInfo hmcmccellInfo7 = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo lnp) => lnp.Path.IndexOf(path33a, StringComparison.OrdinalIgnoreCase) > -1 && lnp.CellTemplate.Code.EndsWith("007"));
					HTKKCMCCellInfo hmcmccellInfo8 = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo lnp) => lnp.Path.IndexOf(path33c, StringComparison.OrdinalIgnoreCase) > -1 && lnp.CellTemplate.Code.EndsWith("008"));
					HTKKCMCCellInfo hmcmccellInfo9 = ToKhaiInfo.SheetInfos[0].StaticCells.Find((HTKKCMCCellInfo lnp) => lnp.Path.IndexOf(pathTK35, StringComparison.OrdinalIgnoreCase) > -1 && lnp.CellTemplate.Code.EndsWith("009"));
					// Formulas are emptied before values are written. A remaining formula would
					// recalculate and overwrite the zero.
					sheetView.FpSpread.Sheets[0].Cells[hmcmccellInfo.CellTemplate.RowIndex - 1, hmcmccellInfo.CellTemplate.ColIndex - 1].Formula = "";
					sheetView.FpSpread.Sheets[0].Cells[hmcmccellInfo2.CellTemplate.RowIndex - 1, hmcmccellInfo2.CellTemplate.ColIndex - 1].Formula = "";
					sheetView.FpSpread.Sheets[0].Cells[hmcmccellInfo3.CellTemplate.RowIndex - 1, hmcmccellInfo3.CellTemplate.ColIndex - 1].Formula = "";
					sheetView.FpSpread.Sheets[0].Cells[hmcmccellInfo4.CellTemplate.RowIndex - 1, hmcmccellInfo4.CellTemplate.ColIndex - 1].Formula = "";
					sheetView.FpSpread.Sheets[0].Cells[hmcmccellInfo5.CellTemplate.RowIndex - 1, hmcmccellInfo5.CellTemplate.ColIndex - 1].Formula = "";
					sheetView.FpSpread.Sheets[0].Cells[hmcmccellInfo6.CellTemplate.RowIndex - 1, hmcmccellInfo6.CellTemplate.ColIndex - 1].Formula = "";
					sheetView.FpSpread.Sheets[0].Cells[hmcmccellInfo7.CellTemplate.RowIndex - 1, hmcmccellInfo7.CellTemplate.ColIndex - 1].Formula = "";
					sheetView.FpSpread.Sheets[0].Cells[hmcmccellInfo8.CellTemplate.RowIndex - 1, hmcmccellInfo8.CellTemplate.ColIndex - 1].Formula = "";
					sheetView.FpSpread.Sheets[0].Cells[hmcmccellInfo9.CellTemplate.RowIndex - 1, hmcmccellInfo9.CellTemplate.ColIndex - 1].Formula = "";
					sheetView.FpSpread.Sheets[0].Cells[hmcmccellInfo.CellTemplate.RowIndex - 1, hmcmccellInfo.CellTemplate.ColIndex - 1].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[hmcmccellInfo2.CellTemplate.RowIndex - 1, hmcmccellInfo2.CellTemplate.ColIndex - 1].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[hmcmccellInfo3.CellTemplate.RowIndex - 1, hmcmccellInfo3.CellTemplate.ColIndex - 1].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[hmcmccellInfo4.CellTemplate.RowIndex - 1, hmcmccellInfo4.CellTemplate.ColIndex - 1].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[hmcmccellInfo5.CellTemplate.RowIndex - 1, hmcmccellInfo5.CellTemplate.ColIndex - 1].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[hmcmccellInfo6.CellTemplate.RowIndex - 1, hmcmccellInfo6.CellTemplate.ColIndex - 1].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[hmcmccellInfo7.CellTemplate.RowIndex - 1, hmcmccellInfo7.CellTemplate.ColIndex - 1].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[hmcmccellInfo8.CellTemplate.RowIndex - 1, hmcmccellInfo8.CellTemplate.ColIndex - 1].Value = 0;
					sheetView.FpSpread.Sheets[0].Cells[hmcmccellInfo9.CellTemplate.RowIndex - 1, hmcmccellInfo9.CellTemplate.ColIndex - 1].Value = 0;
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
					bool flag2 = actionType == 1;
					if (flag2)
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
			sheetView.Cells[col34b[1], col34b[0]].Formula = "SUM(P92:P99)";
			sheetView.Cells[col34d[1], col34d[0]].Formula = "SUM(X92:X99)";
			switch (winFpSpread.Sheets[1].Cells[17, HTKKFile.ColumnLettersToIndex("U") - 1].Text)
			{
				case "01":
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
