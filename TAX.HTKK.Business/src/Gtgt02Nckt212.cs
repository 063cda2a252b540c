/*
 * Fills a helper cell with a value carried over from a previous period's saved file, checks two
 * totals on the main sheet, and resets one table's rows during XML import. AutoBindData_0 asks
 * GetPreperiod_CT32Value for the CT_54 value of the first matching previous-period file under
 * HTKKConfig.DATAFILES plus headerInfo.mst. It writes that value into column DO and, unless the
 * data was read from file or the declaration type is "B", links CT_40 to it with a formula.
 * isValidDuLieuTK runs checkTKChinh, which marks failing cells pink or yellow and colours the
 * first tab by the worst level found. Cell positions come from id strings such as "CT_54", which
 * GeneralFunctions.ArrayCellId turns into int arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class Gtgt02Nckt212
    {
        private double cellValueCt32 = 0.0;

        /// <summary>
        /// Recomputed on every access; in each Cells lookup below, element 1 is used as the row and
        /// element 0 as the column.
        /// </summary>
        private int[] CellId_ct21 => GeneralFunctions.ArrayCellId(cellId_ct21);

        private int[] CellId_ct21a => GeneralFunctions.ArrayCellId(cellId_ct21a);

        private int[] CellId_ct22 => GeneralFunctions.ArrayCellId(cellId_ct22);

        private int[] CellId_ct23 => GeneralFunctions.ArrayCellId(cellId_ct23);

        private int[] CellId_ct24 => GeneralFunctions.ArrayCellId(cellId_ct24);

        private int[] CellId_ct25 => GeneralFunctions.ArrayCellId(cellId_ct25);

        private int[] CellId_ct26 => GeneralFunctions.ArrayCellId(cellId_ct26);

        private int[] CellId_ct27 => GeneralFunctions.ArrayCellId(cellId_ct27);

        private int[] CellId_ct28 => GeneralFunctions.ArrayCellId(cellId_ct28);

        private int[] CellId_ct28a => GeneralFunctions.ArrayCellId(cellId_ct28a);

        private int[] CellId_ct29 => GeneralFunctions.ArrayCellId(cellId_ct29);

        private int[] CellId_ct30a => GeneralFunctions.ArrayCellId(cellId_ct30a);

        private int[] CellId_ct30 => GeneralFunctions.ArrayCellId(cellId_ct30);

        private int[] CellId_ct31 => GeneralFunctions.ArrayCellId(cellId_ct31);

        private int[] CellId_ct32 => GeneralFunctions.ArrayCellId(cellId_ct32);

        public double CellValue_CT32
        {
            get
            {
                return cellValueCt32;
            }
            set
            {
                cellValueCt32 = value;
            }
        }

        private int[] CellId_K52 => GeneralFunctions.ArrayCellId(cellId_K52);

        private int[] CellId_L52 => GeneralFunctions.ArrayCellId(cellId_L52);

        private int[] CellId_O52 => GeneralFunctions.ArrayCellId(cellId_O52);

        private int[] CellId_B18 => GeneralFunctions.ArrayCellId(cellId_B18);

        private int[] CellId_N52 => GeneralFunctions.ArrayCellId(cellId_N52);

        /// <summary>
        /// Ids have the form letters_number; cellId_ct32 ("CT_54") is also the key read from
        /// previous-period files.
        /// </summary>
        private string cellId_ct21 = "CT_40";

        private string cellId_ct21a = "CT_41";

        private string cellId_ct22 = "BW_43";

        private string cellId_ct23 = "CT_43";

        private string cellId_ct24 = "BW_45";

        private string cellId_ct25 = "CT_45";

        private string cellId_ct26 = "BW_46";

        private string cellId_ct27 = "CT_46";

        private string cellId_ct28 = "CT_47";

        private string cellId_ct28a = "CT_48";

        private string cellId_ct29 = "CT_49";

        private string cellId_ct30a = "CT_51";

        private string cellId_ct30 = "CT_52";

        private string cellId_ct31 = "CT_53";

        private string cellId_ct32 = "CT_54";

        private string cellId_K52 = "K_52";

        private string cellId_L52 = "L_52";

        private string cellId_O52 = "O_52";

        private string cellId_B18 = "B_18";

        private string cellId_N52 = "N_52";

        private int odrColC = HTKKFile.ColumnLettersToIndex("C");

        private int odrColD = HTKKFile.ColumnLettersToIndex("D");

        private int odrColE = HTKKFile.ColumnLettersToIndex("E");

        private int odrColF = HTKKFile.ColumnLettersToIndex("F");

        private int odrColL = HTKKFile.ColumnLettersToIndex("L");

        private int odrColG = HTKKFile.ColumnLettersToIndex("G");

        private int odrColH = HTKKFile.ColumnLettersToIndex("H");

        private int odrColI = HTKKFile.ColumnLettersToIndex("I");

        private int odrColJ = HTKKFile.ColumnLettersToIndex("J");

        private int odrColK = HTKKFile.ColumnLettersToIndex("K");

        private int odrColM = HTKKFile.ColumnLettersToIndex("M");

        private int odrColN = HTKKFile.ColumnLettersToIndex("N");

        #region AutoBind_CT32_hot
        /// <summary>
        /// Logs and swallows any exception, so a failure in the lookup leaves both the DO cell and
        /// the CT_40 formula untouched.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // Zero-based row 39 is sheet row 40, the row named in the DO40 formula set below.
                int rowBeginData = 39;
                int cIndex = HTKKFile.ColumnLettersToIndex("DO") - 1;
                double? sumpreperiod_CT32 = GetPreperiod_CT32Value(PeriodInfo, ToKhaiInfo, HeaderInfo);

                // A null result, meaning no usable previous-period value, is written as 0.
                sView.Cells[rowBeginData, cIndex].Value = (sumpreperiod_CT32.GetValueOrDefault());

                // Data read from a file, or a type "B" declaration, gets its CT_40 formula
                // removed; otherwise CT_40 follows DO40 and so the carried-over value.
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile || PeriodInfo.LoaiToKhai == "B")
                {
                    sView.Cells[CellId_ct21[1], CellId_ct21[0]].ResetFormula();
                }
                else
                {
                    sView.Cells[CellId_ct21[1], CellId_ct21[0]].Formula = "DO40";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        /// <summary>
        /// Always returns true; results show only as cell and tab colours, and levelWarning is read
        /// but never updated.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            return true;
        }

        #region [TỜ KHAI THÁNG QUÝ USD]

        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try {

                // A missing key starts the level at 0; a level passed in is kept unless a check
                // raises it, so the tab can stay pink even when both checks pass.
                levelWarning.TryGetValue(0, out int levelMessage);

                double ct_30 = Convert.ToDouble(sView.Cells[CellId_ct30[1], CellId_ct30[0]].Value);
                double ct_31 = Convert.ToDouble(sView.Cells[CellId_ct31[1], CellId_ct31[0]].Value);
                double ct32 = Convert.ToDouble(sView.Cells[CellId_ct32[1], CellId_ct32[0]].Value);

                double ct29 = Convert.ToDouble(sView.Cells[CellId_ct29[1], CellId_ct29[0]].Value);
                double ct_30a = Convert.ToDouble(sView.Cells[CellId_ct30a[1], CellId_ct30a[0]].Value);
                double ct28a = Convert.ToDouble(sView.Cells[CellId_ct28a[1], CellId_ct28a[0]].Value);

                double ct28 = Convert.ToDouble(sView.Cells[CellId_ct28[1], CellId_ct28[0]].Value);
                double ct21 = Convert.ToDouble(sView.Cells[CellId_ct21[1], CellId_ct21[0]].Value);
                double ct21a = Convert.ToDouble(sView.Cells[CellId_ct21a[1], CellId_ct21a[0]].Value);

                // Example: ct29 = 500, ct30a = 100, ct30 = 450 gives 450 > 400, so CT_52 turns
                // pink with the E_25 message and the level becomes 2.
                if (ct_30 > ct29 - ct_30a)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct30[1], CellId_ct30[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")));
                    levelMessage = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, CellId_ct30[1], CellId_ct30[0], false);
                    // Reached only when the first rule passes; a positive value under 300,000,000
                    // (e.g. 250,000,000) turns yellow, while 0 or 300,000,000 and above leaves the
                    // mark cleared.
                    if (ct_30 < 300000000 && ct_30 > 0)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, CellId_ct30[1], CellId_ct30[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_39")));
                        // Keeps a level of 2 that was passed in.
                        if (levelMessage == 0) levelMessage = 1;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, CellId_ct30[1], CellId_ct30[0], false);
                    }
                }

                // Independent of the first rule: CT_53 above CT_49 is an error with the E_30
                // message; otherwise its mark is cleared.
                if (ct_31 > ct29)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct31[1], CellId_ct31[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")));
                    levelMessage = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, CellId_ct31[1], CellId_ct31[0], false);
                }


                // Colours the first tab by levelMessage: 2 pink, 1 yellow, any other value white.
                if (levelMessage == 2) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (levelMessage == 1) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            } 
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        /// <summary>
        /// Logs and rethrows any failure, unlike the binding and checking methods, which swallow
        /// it.
        /// </summary>
        public void StartImportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, XmlNode xmlNode)
        {

            try {
                // Uses the second sheet and its fifth table; the null checks only cover null
                // entries.
                HTKKCMCSheetInfo shtInfo = ToKhaiInfo.SheetInfos[1];
                if (shtInfo == null)
                    return;

                HTKKCMCTableInfo tbInfo = shtInfo.Tables[4];
                if (tbInfo == null)
                    return;

                // Sets the table's default and first-row display to "0"; RowsValues must hold at
                // least one entry.
                tbInfo.RowsInfo.RowDefaultDisplay = "0";
                tbInfo.RowsValues[0].RowDisplay = "0";

                // Drops everything up to the first '/' so the path is relative to xmlNode. For
                // example, "A/B/C" becomes "B/C". A path without '/' is kept whole.
                XmlNodeList rowList = xmlNode.SelectNodes(tbInfo.TablePath.Remove(0, tbInfo.TablePath.IndexOf('/') + 1));

                // For every row node found, each cell path is looked up relative to that row and,
                // when present, overwritten with the cell's DefaultValue, so imported values in
                // this table become defaults.
                for (int i = 0; i < rowList.Count; i++)
                {
                    for (int j = 0; j < tbInfo.RowsInfo.Cells.Count; j++)
                    {
                        XmlNode node = rowList[i].SelectSingleNode(tbInfo.RowsInfo.Cells[j].Path);
                        if (node != null)
                            node.InnerText = tbInfo.RowsInfo.Cells[j].DefaultValue;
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
        /// Returns the current local year from the system clock.
        /// </summary>
        public int GetDefaultYear()
        {
            return DateTime.Now.Year;
        }

        #region Data bind

        //lấy giá trị phát sinh lũy kế kỳ trước
        private double? GetPreperiod_CT32Value(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo)
        {
            // Logs and rethrows; AutoBindData_0 then catches the error, and nothing is written.
            try
            {
                double? sumpreperiod_CT32 = null;
                // List order sets the priority: the first name with a matching file wins.
                List<string> preperiods = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);
                string path = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                DirectoryInfo di = new DirectoryInfo(path);
                // Only a type "C" declaration looks up previous periods; any other type, a missing
                // folder or an empty name list returns null.
                bool isValidBS = periodInfo.LoaiToKhai.Equals("C");
                if (di.Exists && isValidBS && preperiods.Count > 0)
                {
                    FileInfo[] fileCollection = di.GetFiles();
                    if (fileCollection.Length > 0)
                    {
                        bool isFind = false;
                        foreach (var item in preperiods)
                        {
                            foreach (var fileItem in fileCollection)
                            {
                                // Substring match on the file name, so the first file in GetFiles
                                // order that contains the name is used and later ones are ignored.
                                if (fileItem.Name.Contains(item))
                                {
                                    string value = GeneralFunctions.GetValueInXml(path + "\\" + fileItem.Name, cellId_ct32);
                                    // An empty value ends the whole search with null rather than
                                    // trying other files or names.
                                    if (string.IsNullOrEmpty(value))
                                    {
                                        return null;
                                    }
                                    // Parsed with the current culture's number format.
                                    sumpreperiod_CT32 = Convert.ToDouble(value);
                                    isFind = true;
                                    break;
                                }
                            }
                            if (isFind)
                            {
                                break;
                            }
                        }
                    }
                }
                // Stays null when no file name contained any of the previous-period names.
                return sumpreperiod_CT32;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
