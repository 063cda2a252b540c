/*
 * Writes a declaration's sheet, cell and table values into a FarPoint export spread in two passes:
 * one before an Excel export, and one afterwards that leaves the sheets protected. It also reads a
 * menu's sheet list from VersionToKhai.XML, converts older data files taken from a zip archive,
 * and builds the export file name. Form-specific hooks are found by name through GetMethod and
 * invoked on WinSettings.InstanceClass. Most methods read shared state from WinSettings
 * (ToKhaiInfo, TTPeriodInfo, TTinChung, HTKKHeaderInfo), so that state must be set before they
 * run. Where a method catches exceptions, it logs them with HTKKFile.Log and returns normally or
 * returns a default value instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using System.IO;
using Ionic.Zip;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;

namespace HTKK
{
    public partial class WinDoWorkEvent
    {
        /// <summary>
        /// Fills winFpExp from the model, where sheet i of the spread matches sheetInfos[i] and a
        /// null entry leaves that sheet untouched; winFpForm is not read here. Each sheet is
        /// written in a fixed order: static cells, then for each table its header, its data rows
        /// and its footer. After all sheets are done, the form's SetFPSpreadExp hook runs if
        /// GetMethod finds one.
        /// </summary>
        public static void SetFPSpreadExpExcel(FpSpread winFpForm, FpSpread winFpExp, List<HTKKCMCSheetInfo> sheetInfos)
        {
            try
            {
                for (int sheetIndex = 0; sheetIndex < sheetInfos.Count; sheetIndex++)
                {
                    if (sheetInfos[sheetIndex] != null)
                    {
                        // Sheets are taken by list position, so the export spread needs at least
                        // as many sheets as sheetInfos has entries.
                        SheetView sView = winFpExp.Sheets[sheetIndex];
                        sView.Protect = false; // Must have to set cell data on formula

                        //Binding for static cells
                        List<HTKKCMCCellInfo> staticCells = sheetInfos[sheetIndex].StaticCells;
                        for (int i = 0; i < staticCells.Count; i++)
                        {
                            // Static cells are placed at their stored template row and column,
                            // with no table offset applied.
                            SetCellExportExcel(sView, staticCells[i].CellTemplate.RowIndex, staticCells[i].CellTemplate.ColIndex, staticCells[i].Controltype, staticCells[i].Value, staticCells[i].DefaultValue);
                        }

                        //Binding for Table info
                        List<HTKKCMCTableInfo> sheetTables = sheetInfos[sheetIndex].Tables;
                        // Layout and recalculation are held off only around the table loop, so
                        // formulas are not recomputed after every table cell; the static cells
                        // above are written with calculation still on.
                        sView.FpSpread.SuspendLayout();
                        sView.AutoCalculation = false;
                        for (int tableIndex = 0; tableIndex < sheetTables.Count; tableIndex++)
                        {
                            //Binding for table header info
                            for (int i = 0; i < sheetTables[tableIndex].Header.StaticCells.Count; i++)
                            {
                                SetCellExportExcel(sView, sheetTables[tableIndex].Header.StaticCells[i].CellTemplate.RowIndex, sheetTables[tableIndex].Header.StaticCells[i].CellTemplate.ColIndex, sheetTables[tableIndex].Header.StaticCells[i].Controltype, sheetTables[tableIndex].Header.StaticCells[i].Value, sheetTables[tableIndex].Header.StaticCells[i].DefaultValue);
                            }

                            //Binding for tables data
                            HTKKCMCSheetInfo htkkSheetInfo = sheetInfos[sheetIndex];
                            // A sheet goes to BindDataLargeExport when SheetName followed by the
                            // current MenuID is in this fixed ';' list, or when its entry in
                            // WinSettings.ToKhaiInfo.SheetInfos has TaiDuLieuLon "1". For example,
                            // SheetName "05-DS-TNCN" with MenuID "39" forms "05-DS-TNCN39", which
                            // is listed. That entry is looked up by htkkSheetInfo.SheetIndex, not
                            // by the loop index.
                            if ("05-1BK-QTT-TNCN33;05-2BK-QTT-TNCN33;05-3BK-QTT-TNCN33;05-DS-TNCN39;BC26/AC68;02TH95;01-1/BK-XSBHĐC31"
                                    .Split(';').Contains(htkkSheetInfo.SheetName + WinSettings.ToKhaiInfo.MenuID) || 
                                    WinSettings.ToKhaiInfo.SheetInfos[htkkSheetInfo.SheetIndex].TaiDuLieuLon == "1")
                            {
                                WinSpreadProcess.BindDataLargeExport(sView, htkkSheetInfo, tableIndex,null);
                            }
                            else
                            {
                                // Data row i goes to DataLocationTemplateRowStart + i, and column
                                // j takes RowsInfo.Cells[j]'s template column together with
                                // RowValue[j]. For example, a start row of 10 and three rows fill
                                // rows 10, 11 and 12. Each RowValue needs at least
                                // RowsInfo.Cells.Count entries.
                                for (int i = 0; i < sheetTables[tableIndex].RowsValues.Count; i++)
                                {
                                    for (int j = 0; j < sheetTables[tableIndex].RowsInfo.Cells.Count; j++)
                                    {
                                        SetCellExportExcel(sView, sheetTables[tableIndex].Location.DataLocationTemplateRowStart + i, sheetTables[tableIndex].RowsInfo.Cells[j].CellTemplate.ColIndex, sheetTables[tableIndex].RowsInfo.Cells[j].Controltype, sheetTables[tableIndex].RowsValues[i].RowValue[j], sheetTables[tableIndex].RowsInfo.Cells[j].DefaultValue);
                                    }
                                }                               
                            }

                            //Binding for tables footer info
                            for (int i = 0; i < sheetTables[tableIndex].Footer.StaticCells.Count; i++)
                            {
                                // Footer cells keep their stored template rows; nothing here
                                // shifts them by the number of data rows written above.
                                SetCellExportExcel(sView, sheetTables[tableIndex].Footer.StaticCells[i].CellTemplate.RowIndex, sheetTables[tableIndex].Footer.StaticCells[i].CellTemplate.ColIndex, sheetTables[tableIndex].Footer.StaticCells[i].Controltype, sheetTables[tableIndex].Footer.StaticCells[i].Value, sheetTables[tableIndex].Footer.StaticCells[i].DefaultValue);
                            }
                        }
                        sView.FpSpread.ResumeLayout();
                        // Turning calculation back on lets the spread recompute formulas over all
                        // the values just written to this sheet.
                        sView.AutoCalculation = true;
                    }
                }
				
				//Call SetFPSpreadExp of ToKhai
                System.Reflection.MethodInfo setFPSpreadExp = GetMethod("SetFPSpreadExp");
                // The hook is looked up by name on every call, and the step is skipped when the
                // form class has none. Invoke passes these six values by position, so the hook's
                // parameters must be in this order.
                if (setFPSpreadExp != null) setFPSpreadExp.Invoke(WinSettings.InstanceClass, new object[] { winFpExp, sheetInfos, WinSettings.TTPeriodInfo, WinSettings.ToKhaiInfo, WinSettings.TTinChung, WinSettings.HTKKHeaderInfo });
            }
            catch (Exception ex)
            {
                // The error is logged under this method's name and not rethrown, so sheets already
                // filled keep the values written before the failure.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Walks the sheets in the same order as SetFPSpreadExpExcel, but writes through
        /// SetCellAfterExportExcel and BindDataLargeAfterExport and marks each visited sheet as
        /// protected. Here layout and calculation are suspended before the static cells, so every
        /// write on a sheet happens with calculation off. It ends by calling the same
        /// SetFPSpreadExp hook with the same arguments.
        /// </summary>
        public static void SetFPSpreadExpExcelAfterExport(FpSpread winFpForm, FpSpread winFpExp, List<HTKKCMCSheetInfo> sheetInfos)
        {
            try
            {
                for (int sheetIndex = 0; sheetIndex < sheetInfos.Count; sheetIndex++)
                {
                    if (sheetInfos[sheetIndex] != null)
                    {
                        SheetView sView = winFpExp.Sheets[sheetIndex];
                        // Only sheets with a non-null entry are set to protected; sheets skipped
                        // as null keep whatever protection they already had.
                        sView.Protect = true;
                        sView.FpSpread.SuspendLayout();
                        sView.AutoCalculation = false;
                        //Binding for static cells
                        List<HTKKCMCCellInfo> staticCells = sheetInfos[sheetIndex].StaticCells;
                        for (int i = 0; i < staticCells.Count; i++)
                        {
                            SetCellAfterExportExcel(sView, staticCells[i].CellTemplate.RowIndex, staticCells[i].CellTemplate.ColIndex, staticCells[i].Controltype, staticCells[i].Value, staticCells[i].DefaultValue);
                        }

                        //Binding for Table info
                        List<HTKKCMCTableInfo> sheetTables = sheetInfos[sheetIndex].Tables;
                        for (int tableIndex = 0; tableIndex < sheetTables.Count; tableIndex++)
                        {
                            //Binding for table header info
                            for (int i = 0; i < sheetTables[tableIndex].Header.StaticCells.Count; i++)
                            {
                                SetCellAfterExportExcel(sView, sheetTables[tableIndex].Header.StaticCells[i].CellTemplate.RowIndex, sheetTables[tableIndex].Header.StaticCells[i].CellTemplate.ColIndex, sheetTables[tableIndex].Header.StaticCells[i].Controltype, sheetTables[tableIndex].Header.StaticCells[i].Value, sheetTables[tableIndex].Header.StaticCells[i].DefaultValue);
                            }

                            //Binding for tables data
                            HTKKCMCSheetInfo htkkSheetInfo = sheetInfos[sheetIndex];
                            // Uses the same large-data test as the export pass, so both passes
                            // choose the same kind of binder for a given sheet.
                            if ("05-1BK-QTT-TNCN33;05-2BK-QTT-TNCN33;05-3BK-QTT-TNCN33;05-DS-TNCN39;BC26/AC68;02TH95;01-1/BK-XSBHĐC31"
                                .Split(';').Contains(htkkSheetInfo.SheetName + WinSettings.ToKhaiInfo.MenuID) ||
                                WinSettings.ToKhaiInfo.SheetInfos[htkkSheetInfo.SheetIndex].TaiDuLieuLon == "1")
                            {
                                WinSpreadProcess.BindDataLargeAfterExport(sView, htkkSheetInfo, tableIndex, null);
                            }
                            else
                            {
                                for (int i = 0; i < sheetTables[tableIndex].RowsValues.Count; i++)
                                {
                                    for (int j = 0; j < sheetTables[tableIndex].RowsInfo.Cells.Count; j++)
                                    {
                                        // Uses the same row mapping as the export pass:
                                        // DataLocationTemplateRowStart plus the row position, with
                                        // the column taken from each cell template.
                                        SetCellAfterExportExcel(sView, sheetTables[tableIndex].Location.DataLocationTemplateRowStart + i, sheetTables[tableIndex].RowsInfo.Cells[j].CellTemplate.ColIndex, sheetTables[tableIndex].RowsInfo.Cells[j].Controltype, sheetTables[tableIndex].RowsValues[i].RowValue[j], sheetTables[tableIndex].RowsInfo.Cells[j].DefaultValue);
                                    }
                                }
                            }

                            //Binding for tables footer info
                            for (int i = 0; i < sheetTables[tableIndex].Footer.StaticCells.Count; i++)
                            {
                                SetCellAfterExportExcel(sView, sheetTables[tableIndex].Footer.StaticCells[i].CellTemplate.RowIndex, sheetTables[tableIndex].Footer.StaticCells[i].CellTemplate.ColIndex, sheetTables[tableIndex].Footer.StaticCells[i].Controltype, sheetTables[tableIndex].Footer.StaticCells[i].Value, sheetTables[tableIndex].Footer.StaticCells[i].DefaultValue);
                            }
                        }
                        sView.FpSpread.ResumeLayout();
                        sView.AutoCalculation = true;
                    }
                }

                //Call SetFPSpreadExp of ToKhai
                System.Reflection.MethodInfo setFPSpreadExp = GetMethod("SetFPSpreadExp");
                // Runs the same form hook as the export pass, after all sheets have been written
                // and protected.
                if (setFPSpreadExp != null) setFPSpreadExp.Invoke(WinSettings.InstanceClass, new object[] { winFpExp, sheetInfos, WinSettings.TTPeriodInfo, WinSettings.ToKhaiInfo, WinSettings.TTinChung, WinSettings.HTKKHeaderInfo });
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// lay tat ca cac sheet trong 1 menu
        /// </summary>
        /// <param name="nodeSheet"></param>
        /// <returns></returns>
        public static List<HTKKSheetInMenu> getAllSheetInMenu(XmlNodeList nodeSheet)
        {
            // Adds one entry per node in document order, with stt set to the node's zero-based
            // position. A missing attribute becomes an empty string rather than null.
            List<HTKKSheetInMenu> list = new List<HTKKSheetInMenu>();
            for (int i = 0; i < nodeSheet.Count; i++)
            {
                HTKKSheetInMenu sheetInMenu = new HTKKSheetInMenu();
                sheetInMenu.stt = i;
                sheetInMenu.dataFile = nodeSheet[i].Attributes["ID"] == null ? "" : nodeSheet[i].Attributes["ID"].Value;
                sheetInMenu.sheetName = nodeSheet[i].Attributes["SheetName"] == null ? "" : nodeSheet[i].Attributes["SheetName"].Value;
                sheetInMenu.Active = nodeSheet[i].Attributes["Active"] == null ? "" : nodeSheet[i].Attributes["Active"].Value;
                // This assignment comes after the ID one, so dataFile ends up holding the DataFile
                // attribute, or "" when that attribute is absent.
                sheetInMenu.dataFile = nodeSheet[i].Attributes["DataFile"] == null ? "" : nodeSheet[i].Attributes["DataFile"].Value;
                // The version is read from the parent element, so every sheet under the same Menu
                // element gets the same VersionXML value.
                sheetInMenu.version = nodeSheet[i].ParentNode.Attributes["VersionXML"] == null ? "" : nodeSheet[i].ParentNode.Attributes["VersionXML"].Value;
                list.Add(sheetInMenu);
            }
            return list;
        }

        /// <summary>
        /// Calls a per-sheet hook named CreateButton_ plus the sheet index; for example, sheet 2
        /// looks up CreateButton_2. Nothing happens when no such method exists.
        /// </summary>
        public static void CreateButton(FpSpread winFpSpread, int sheetIndex)
        {
            try
            {
                System.Reflection.MethodInfo mi = GetMethod("CreateButton_" + sheetIndex.ToString());
                if (mi != null)
                {
                    // Arguments are matched to the hook's parameters by name, not by position, so
                    // a hook can declare any subset of these names in any order. A parameter whose
                    // name is not in the switch is passed as null.
                    var pars = mi.GetParameters();
                    var parValues = new object[pars.Length];
                    for (int j = 0; j < pars.Length; j++)
                    {
                        switch (pars[j].Name)
                        {
                            case "winFpSpread": 
                                parValues[j] = winFpSpread;
                                break;
                            case "sView":
                                // sView is the sheet at sheetIndex, the same index used to build
                                // the hook's name.
                                parValues[j] = winFpSpread.Sheets[sheetIndex];
                                break;
                            case "ToKhaiInfo":
                                parValues[j] = WinSettings.ToKhaiInfo; 
                                break;
                            case "TTinChung":
                                parValues[j] = WinSettings.TTinChung; 
                                break;
                            case "PeriodInfo":
                                parValues[j] = WinSettings.TTPeriodInfo; 
                                break;
                            case "HeaderInfo":
                                parValues[j] = WinSettings.HTKKHeaderInfo;
                                break;
                        }
                    }
                    mi.Invoke(WinSettings.InstanceClass, parValues);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs the hook named by strFunction with the spread and the four control lists, and
        /// returns the hook's bool result.
        /// </summary>
        public static bool event_Leave(FpSpread axfpsPhuLuc, List<CheckBox> listCheckBox, List<MaskedTextBox> listMaskedTextBox, List<ComboBox> listCombobox, List<RadioButton> listRadioButton, string strFunction)
        {
            bool result = false;
            try
            {
                System.Reflection.MethodInfo mi = GetMethod(strFunction);
                // The result is cast straight to bool, so a hook that returns null or a non-bool
                // value throws here, and the catch below turns that into false.
                if (mi != null)                
                    result = (bool)mi.Invoke(WinSettings.InstanceClass, new object[] { axfpsPhuLuc, listCheckBox, listMaskedTextBox, listCombobox, listRadioButton });                
                else return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                result = false;
            }
            return result;
        }

        public static XmlNodeList getMenuNode(string strMenuID)
        {
            // The relative file name is resolved against the process's current directory, so that
            // directory must contain VersionToKhai.XML.
            string strUrlVersion = "VersionToKhai.XML";
            XmlDataDocument reader = new XmlDataDocument();
            // With no resolver, external DTDs and entities that the file refers to are not fetched
            // while it loads.
            reader.XmlResolver = null;
            FileStream fStream = new FileStream(strUrlVersion, FileMode.Open, FileAccess.Read);
            reader.Load(fStream);
            // Returns every Menu element directly under Root whose ID attribute equals strMenuID;
            // the list is empty when none match.
            XmlNodeList nodeMenu = reader.SelectNodes("/Root/Menu[@ID='" + strMenuID + "']");
            return nodeMenu;
        }

        /// <summary>
        /// Unpacks the archive at pathFile into DATAFILES + "Old" and converts each .xml file in
        /// the subfolder named after the current mst using WinFnProcess.ConverDataVb6. It then
        /// saves any conversion messages to log_convert.txt, removes the Old folder and shows one
        /// result message. pathFile is reused to hold the path of each extracted file.
        /// </summary>
        public static void WinDoWorkConvert(string pathFile)
        {
            try
            {
                using (ZipFile zip = ZipFile.Read(pathFile))
                {
                    // The Old folder is cleared and recreated first, so files left from an earlier
                    // run are not converted again.
                    HTKKFile.Delete_Folder(HTKKConfig.DATAFILES + "Old");
                    HTKKFile.Create_Folder(HTKKConfig.DATAFILES + "Old");

                    string extractFolder = HTKKConfig.DATAFILES + "Old";
                    // The root is made absolute and given a trailing separator so that the prefix
                    // test in IsInsideFolder does not accept a sibling folder such as OldX.
                    string extractRoot = Path.GetFullPath(extractFolder);
                    if (!extractRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        extractRoot += Path.DirectorySeparatorChar;
                    foreach (ZipEntry entry in zip)
                    {
                        // Entries whose resolved path falls outside the root, such as one named
                        // ..\a.xml, are skipped. Entries with an empty name are also skipped.
                        if (!IsInsideFolder(extractRoot, entry.FileName)) continue;
                        entry.Extract(extractFolder, ExtractExistingFileAction.OverwriteSilently);
                    }

                    DirectoryInfo dir = new DirectoryInfo(HTKKConfig.DATAFILES + "Old");

                    // Only the top-level folders of the extracted tree are searched; deeper
                    // folders are not visited.
                    DirectoryInfo[] listDIr = dir.GetDirectories();
                    bool bl = true;
                    string strlog = "";
                    string log_file = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst + "\\log_convert.txt";
                    //Xoa log
                    HTKKFile.DeleteFile(log_file);

                    foreach (DirectoryInfo dirEach in listDIr)
                    {
                        // Only the folder whose name equals the current mst exactly, using a
                        // case-sensitive comparison, is converted; other extracted folders are
                        // ignored.
                        if (dirEach.Name != WinSettings.HTKKHeaderInfo.mst) continue;
                        // Only .xml files directly inside that folder are converted, in the order
                        // GetFiles returns them.
                        FileInfo[] listFile = dirEach.GetFiles("*.xml");

                        foreach (FileInfo fileInfo in listFile)
                        {
                            pathFile = fileInfo.FullName;

                            #region update file xml
                            //convert tu du lieu cu
                            try
                            {
                                string log_return = "";
                                // Each file is converted at its own path, and any non-empty
                                // message is added to the log as its own line.
                                WinFnProcess.ConverDataVb6(pathFile, out log_return);
                                if (!HTKKFormater.isNullString(log_return))
                                    strlog = strlog + log_return + "\r\n";
                            }
                            catch (Exception)
                            {
                                // The first file whose conversion throws stops the loop over that
                                // folder's files and marks the whole run as failed. Files
                                // converted before it keep their changes.
                                bl = false;
                                break;
                            }
                            #endregion update file xml
                        }
                    }
                    // The log is written only when at least one conversion returned text. Because
                    // the old log was deleted above, the File.Exists check below reflects only
                    // this run.
                    if (!HTKKFormater.isNullString(strlog))
                        HTKKFile.saveFile(HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst, "log_convert.txt", strlog);
                    //xoa duong dan tam thoi update
                    HTKKFile.Delete_Folder(HTKKConfig.DATAFILES + "Old");

                    // A failed run shows message 0439. A successful run with a log shows 0457 and
                    // opens the log in Notepad if the user answers yes; a successful run without a
                    // log shows 0440.
                    if (bl == false)
                    {
                        frmMessage fm = new frmMessage("0439", "3", "1", "Thông báo");
                        fm.ShowDialog();
                    }
                    else
                    {
                        if (File.Exists(log_file))
                        {
                            frmMessage fm = new frmMessage("0457", "2", "2", "Thông báo");
                            fm.ShowDialog();
                            if (fm.Yes)
                            {
                                System.Diagnostics.Process.Start("notepad.exe", log_file);
                            }
                        }
                        else
                        {
                            frmMessage fm = new frmMessage("0440", "3", "1", "Thông báo");
                            fm.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors such as an unreadable archive or a missing folder are logged, and no
                // message is shown to the user.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Resolves entryName against the root and accepts it only if the full path still starts
        /// with the root, compared case-insensitively. For example, root C:\d\Old\ with a\b.xml
        /// resolves to C:\d\Old\a\b.xml and is accepted, while ..\b.xml resolves to C:\d\b.xml and
        /// is rejected.
        /// </summary>
        private static bool IsInsideFolder(string rootWithSeparator, string entryName)
        {
            if (string.IsNullOrEmpty(entryName)) return false;
            string target = Path.GetFullPath(Path.Combine(rootWithSeparator, entryName));
            return target.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Lay ten file de xuat ra
        /// </summary>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <returns></returns>
        public static string getFileName(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // The name is built as a three-character TenCQT prefix, the MST, the form code, a
            // period part and a revision part, joined by '-'. The final Substring(4) then removes
            // the prefix and its dash, so the returned name starts at the MST.
            try
            {
                string MST, strMaFile, TenCQT, strLanBoSungNn;
                string strResult = "";

                TenCQT = HeaderInfo.tenCQTCapCuc;
                MST = HeaderInfo.mst;
                MST = MST.Trim();
                string strSoLan = PeriodInfo.SoLan;
                string strKyKeKhai = GetKyKeKhai(PeriodInfo);

                // Slashes are removed from the period text so it can be used in a file name.
                strKyKeKhai = strKyKeKhai.Replace("/", "");

                // A 10-character MST is padded with 000 to 13 characters, and a 14-character one
                // has its hyphens removed; for example, 0123456789-001 becomes 0123456789001. MSTs
                // of other lengths are used as they are.
                if (MST.Length == 10)
                {
                    MST = MST + "000";
                }
                else if (MST.Length == 14)
                {
                    MST = MST.Replace("-", "");
                }
                strMaFile = ToKhaiInfo.MaFile;

                // SoLan values from 1 to 9 give L0 plus the original text and 10 or above give L
                // plus the text, so 3 becomes L03 and 12 becomes L12. Any value that ConvertToInt
                // maps to 0 or less gives L00.
                if (ConvertHelpers.ConvertToInt(PeriodInfo.SoLan, 0) > 0)
                {
                    if (ConvertHelpers.ConvertToInt(PeriodInfo.SoLan, 0) < 10)
                    {
                        strLanBoSungNn = "L0" + strSoLan;
                    }
                    else
                    {
                        strLanBoSungNn = "L" + strSoLan;
                    }
                }
                else
                {
                    strLanBoSungNn = "L00";
                }

                //Luu y voi file doi luot
                if ((ToKhaiInfo.MenuID.Equals("G4") || ToKhaiInfo.MenuID.Equals("N5")
                        || ToKhaiInfo.MenuID.Equals("H5") || ToKhaiInfo.MenuID.Equals("O7") || ToKhaiInfo.MenuID.Equals("P5")
                        || ToKhaiInfo.MenuID.Equals("U6") || "U8~".Contains(ToKhaiInfo.MenuID)) && PeriodInfo.LoaiToKhai.Equals("T"))
                {
                    string soLan = ToKhaiInfo.SheetInfos[0].StaticCells[1].Value;
                    if (ConvertHelpers.ConvertToInt(soLan, 0) < 10)
                    {
                        strLanBoSungNn = "L0" + soLan;
                    }
                    else
                    {
                        strLanBoSungNn = "L" + soLan;
                    }
                }


                // Menu 95 forces the code 02TH and pads SoLan to three digits by its length, so 5
                // gives L005, 12 gives L012 and 123 gives L123. The period part is Y plus the
                // year.
                if (ToKhaiInfo.MenuID.Equals("95"))
                {
                    strMaFile = "02TH";
                    if (PeriodInfo.SoLan.Length == 1)
                    {
                        strLanBoSungNn = "L00" + PeriodInfo.SoLan;
                    }
                    else if(PeriodInfo.SoLan.Length == 2)
                    {
                        strLanBoSungNn = "L0" + PeriodInfo.SoLan;
                    }
                    else
                    {
                        strLanBoSungNn = "L" + PeriodInfo.SoLan;
                    }
                    strResult = TenCQT.Substring(0, 3) + "-" + MST + "-" + strMaFile + "-Y" + PeriodInfo.Nam + "-" + strLanBoSungNn;
                }
                else if (ToKhaiInfo.MenuID.Equals("29"))
                {
                    // Menu 29 uses the same shape as the default branch: period type, then the
                    // period with slashes removed.
                    strResult = TenCQT.Substring(0, 3) + "-" + MST + "-" + strMaFile + "-" + PeriodInfo.KieuKy + strKyKeKhai + "-" + strLanBoSungNn;
                }
                else if (ToKhaiInfo.MenuID.Equals("39"))
                {
                    //bo so lan
                    strResult = TenCQT.Substring(0, 3) + "-" + MST + "-" + strMaFile + "-" + PeriodInfo.TuThang.Replace("/", "") + PeriodInfo.DenThang.Replace("/", "") ;
                }
                //Tờ khai 33
                else if (ToKhaiInfo.MenuID.Equals("33"))
                {
                    // Menus 33 and 37 join TuThang and DenThang with their slashes removed as the
                    // period; unlike 39, they keep the revision part.
                    strResult = TenCQT.Substring(0, 3) + "-" + MST + "-" + strMaFile + "-" + PeriodInfo.TuThang.Replace("/", "") + PeriodInfo.DenThang.Replace("/", "") + "-" + strLanBoSungNn;
                }
                else if (ToKhaiInfo.MenuID.Equals("37"))
                {
                    strResult = TenCQT.Substring(0, 3) + "-" + MST + "-" + strMaFile + "-" + PeriodInfo.TuThang.Replace("/", "") + PeriodInfo.DenThang.Replace("/", "") + "-" + strLanBoSungNn;
                }
                else if ("57,52".Contains(ToKhaiInfo.MenuID))
                {
                    // This is a substring test on the text "57,52", so 57 and 52 take this branch
                    // and use TuNgay and DenNgay with their slashes removed.
                    strResult = TenCQT.Substring(0, 3) + "-" + MST + "-" + strMaFile + "-" + PeriodInfo.TuNgay.Replace("/", "") + PeriodInfo.DenNgay.Replace("/", "") + "-" + strLanBoSungNn;
                }
                else if (ToKhaiInfo.MenuID.Equals("66") || ToKhaiInfo.MenuID.Equals("61") || ToKhaiInfo.MenuID.Equals("67") || ToKhaiInfo.MenuID.Equals("G2"))
                {
                    // These menus use D plus the start date only; the end date is not used.
                    strResult = TenCQT.Substring(0, 3) + "-" + MST + "-" + strMaFile + "-D" + PeriodInfo.TuNgay.Replace("/", "") + "-" + strLanBoSungNn;
                }
                else if (ToKhaiInfo.MenuID.Equals("78"))
                {
                    // Menu 78 uses the fixed code 200_BCTC instead of MaFile and adds DonViTinhMa
                    // after the date range; U9 and 53 below follow the same pattern with their own
                    // fixed codes.
                    strResult = TenCQT.Substring(0, 3) + "-" + MST + "-200_BCTC-" + PeriodInfo.TuNgay.Replace("/", "") + "_" + PeriodInfo.DenNgay.Replace("/", "") + "_" + PeriodInfo.DonViTinhMa + "-" + strLanBoSungNn;
                }
                else if (ToKhaiInfo.MenuID.Equals("U9"))
                {
                    strResult = TenCQT.Substring(0, 3) + "-" + MST + "-99_BCTC-" + PeriodInfo.TuNgay.Replace("/", "") + "_" + PeriodInfo.DenNgay.Replace("/", "") + "_" + PeriodInfo.DonViTinhMa + "-" + strLanBoSungNn;
                }

                else if (ToKhaiInfo.MenuID.Equals("A1") || ToKhaiInfo.MenuID.Equals("A3")
                    || ToKhaiInfo.MenuID.Equals("X2")
                    || "X1".Equals(WinSettings.TTPeriodInfo.menuID))
                {
                    strResult = TenCQT.Substring(0, 3) + "-" + MST + "-" + strMaFile + "-" + "Q0" + PeriodInfo.Quy + PeriodInfo.Nam + "-" + strLanBoSungNn;
                }
                else if (ToKhaiInfo.MenuID.Equals("53"))
                {
                    strResult = TenCQT.Substring(0, 3) + "-" + MST + "-49_BCTC-" + PeriodInfo.TuNgay.Replace("/", "") + "_" + PeriodInfo.DenNgay.Replace("/", "") + "-" + strLanBoSungNn;
                }
                else if (ToKhaiInfo.MenuID.Equals("10"))
                {
                    string ngayTB1;
                    // Menu 10 takes its date from the shared NgayTB03BLP variable, and uses
                    // today's date in ddMMyyyy form when that value is empty or absent.
                    GeneralFunctions.dicVar.TryGetValue("NgayTB03BLP",out ngayTB1);
                    if (HTKKFormater.isNullString(ngayTB1)) ngayTB1 = DateTime.Now.ToString("ddMMyyyy");
                    strResult = TenCQT.Substring(0, 3) + "-" + MST + "-03_TBAC_BLP-D" + ngayTB1.Replace("/", "") + "-" + strLanBoSungNn;
                }
                else if (ToKhaiInfo.MenuID.Equals("30") && PeriodInfo.KieuKy.Equals("Q"))
                {
                    // Menu 30 reaches this branch only when KieuKy is Q; it uses K plus the start
                    // and end dates joined by an underscore. Other period types fall through to
                    // the default branch.
                    strResult = TenCQT.Substring(0, 3) + "-" + MST + "-" + strMaFile + "-K" + PeriodInfo.TuNgay.Replace("/", "") + "_" + PeriodInfo.DenNgay.Replace("/", "") + "-" + strLanBoSungNn;
                }
                else if (ToKhaiInfo.MenuID.Equals("U8"))
                {
                    //BCĐK03-TS
                    strResult = TenCQT.Substring(0, 3) + "-" + MST + "-" + strMaFile + "-" + PeriodInfo.KieuKy + strKyKeKhai + "-F" + PeriodInfo.LanXuatBan + "-" + PeriodInfo.LoaiToKhai;
                }
                //File mới KQHĐKD
                else if ("~K2~K3~J7~E6~E7~D7~R6~X5~R9~E9~W4~".Contains(ToKhaiInfo.MenuID))
                {
                    // R9 also adds LXB plus LanXuatBan with forward and back slashes removed; the
                    // other listed menus put DonViTinhMa right before the period.
                    if (ToKhaiInfo.MenuID == "R9")
                    {
                        //la to khai sua,khac to khai quyet toan 
                        strResult = TenCQT.Substring(0, 3) + "-" + MST + "-" + strMaFile + "-" + PeriodInfo.DonViTinhMa + "-LXB" + PeriodInfo.LanXuatBan.Replace("/", "").Replace("\\", "") + "-" + PeriodInfo.KieuKy + strKyKeKhai + "-" + strLanBoSungNn;
                    }
                    else
                    {
                        //la to khai sua,khac to khai quyet toan 
                        strResult = TenCQT.Substring(0, 3) + "-" + MST + "-" + strMaFile + "-" + PeriodInfo.DonViTinhMa + "-" + PeriodInfo.KieuKy + strKyKeKhai + "-" + strLanBoSungNn;
                    }
                }
                else
                {
                    strResult = TenCQT.Substring(0, 3) + "-" + MST + "-" + strMaFile + "-" + PeriodInfo.KieuKy + strKyKeKhai + "-" + strLanBoSungNn;
                }
                // Dropping four characters removes the TenCQT prefix and its dash. A result of
                // five characters or fewer is returned without removing them.
                if (strResult.Length > 5) strResult = strResult.Substring(4);
                return strResult;
            }
            catch (Exception ex)
            {
                // An exception, such as a TenCQT shorter than three characters or a null MST, is
                // logged and an empty name is returned.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return "";
            }
        }        
    }
}
