/*
 * Lays out the sheets of an FpSpread workbook, either as data-entry templates or as printable
 * reports, driven by sheet-info lists and the shared WinSettings state. fpSpDisplayTemplate sends
 * each sheet except the last through ProcessSheet, or hides it. It then hides a trailing "header"
 * sheet and, for declaration type "B", fills or hides the second-to-last "khbs" sheet.
 * fpSpDisplayReport renders report sheets. For MenuID "57" it first calls
 * fpSpDisplayReportHoTroIn05QTT, which builds one sheet per flagged row and resizes the workbook
 * to match. These methods both read and overwrite WinSettings fields such as
 * ToKhaiInfo.SheetInfos, DicSheet and TTPeriodInfo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using TAX.HTKK.Utilities;

namespace HTKK
{
    public partial class WinSpreadProcess
    {
        /// <summary>
        /// Precondition: sheetInfos needs an entry at every index below Sheets.Count - 1, or the
        /// indexing in the loop throws; the last sheet is never rendered here, only checked by
        /// name.
        /// </summary>
        public static void fpSpDisplayTemplate(FpSpread winFpSpread, List<HTKKCMCSheetInfo> sheetInfos)
        {
            try
            {
                WinDoWorkEvent.PreBindData(winFpSpread);
                // The bound stops one short of the last sheet, so with five sheets indices 0 to 3
                // are visited and index 4 is left to the "header" check below.
                for (short i = 0; i < winFpSpread.Sheets.Count - 1; i++)
                {
                    // A sheet with no info, or whose name IsWorking rejects, stays in the workbook
                    // but is hidden rather than removed, so sheet indices keep matching the
                    // sheetInfos positions.
                    if (sheetInfos[i] != null)
                    {
                        if (WinFnProcess.IsWorking(sheetInfos[i].SheetName))
                        {
                            ProcessSheet(i, winFpSpread, sheetInfos);
                        }
                        else winFpSpread.Sheets[i].Visible = false;
                    } else winFpSpread.Sheets[i].Visible = false;
                }

                // The name is lower-cased before comparing, so "Header" or "HEADER" is hidden as
                // well.
                if (winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].SheetName.ToLower() == "header")
                    winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Visible = false;

                // For a type "B" declaration with an empty KieuKHBS, the second-to-last sheet is
                // hidden when its name is "khbs" in any letter case.
                if (WinSettings.TTPeriodInfo.LoaiToKhai.Equals("B") && WinSettings.ToKhaiInfo.KieuKHBS.Equals("") && winFpSpread.Sheets[winFpSpread.Sheets.Count - 2].SheetName.ToLower() == "khbs")
                    winFpSpread.Sheets[winFpSpread.Sheets.Count - 2].Visible = false;
                // When KieuKHBS is set, the first sheet is renamed and the khbs sheet is filled;
                // the non-"3" path below writes to fixed cell positions, while the "3" path looks
                // its cells up by XML path.
                if (WinSettings.TTPeriodInfo.LoaiToKhai.Equals("B") && !WinSettings.ToKhaiInfo.KieuKHBS.Equals(""))
                {
                    winFpSpread.Sheets[0].SheetName = "Tờ khai điều chỉnh";
                    if (WinSettings.ToKhaiInfo.KieuKHBS != "3")
                    {
                        if (WinSettings.MenuID == "21")
                        {
                            // ArrayCellId yields a pair used as [row = index 1, column = index 0],
                            // so P_53 addresses a single cell on the first sheet; its text is
                            // compared with the taxpayer's mst.
                            if (winFpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("P_53")[1], GeneralFunctions.ArrayCellId("P_53")[0]].Text == WinSettings.TTinChung.mst)
                            {
                                // The late days equal kyKKhai plus six months minus DenNgay,
                                // truncated to whole days by the cast; a DenNgay ten days before
                                // the six-month mark gives 10. ParseExact throws on text not in
                                // dd/MM/yyyy, which the outer catch logs and rethrows.
                                WinSettings.TTPeriodInfo.SoNgayNopChamKHBS = (int)(DateTime
                                                                                                 .ParseExact(WinSettings.TTPeriodInfo.kyKKhai, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None).AddMonths(6) - DateTime
                                                                                                 .ParseExact(WinSettings.TTPeriodInfo.DenNgay, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None)).TotalDays;
                            }
                            else
                            {
                                WinSettings.TTPeriodInfo.SoNgayNopChamKHBS = 10;
                            }
                        }
                        // ColumnLettersToIndex is treated as 1-based, hence the - 1; row index 4
                        // is the fifth row, so the lodging date lands in cell BG5.
                        winFpSpread.Sheets[winFpSpread.Sheets.Count - 2].Cells[4, HTKKFile.ColumnLettersToIndex("BG") - 1].Value = WinSettings.TTPeriodInfo.NgayLapKHBS;
                        // A khbs sheet that was neither read from a data file nor loaded from XML
                        // is filled by SetUpDataKhbs; one read from a file keeps its data and only
                        // has its late-day count recomputed.
                        if (WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.Sheets.Count - 2] != null && !WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.Sheets.Count - 2].IsReadDataFile && !WinSettings.isReadDataXML)
                        {
                            WinDoWorkEvent.SetUpDataKhbs(winFpSpread, WinSettings.TTPeriodInfo, true, null);
                        }
                        else if (WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.Sheets.Count - 2].IsReadDataFile)
                        {
                            // The count goes to BD5 as text and, as a number, to the cell mapped
                            // to the soNgayNopCham path.
                            var soNgayNopCham = GeneralFunctions.SoNgayNopCham(WinSettings.TTPeriodInfo, null);
                            winFpSpread.Sheets[winFpSpread.Sheets.Count - 2].Cells[4, HTKKFile.ColumnLettersToIndex("BD") - 1].Value = soNgayNopCham.ToString();

                            // Find returns null when no static cell has this path, and the next
                            // line then throws, which the outer catch logs and rethrows.
                            var cellinfor = WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.Sheets.Count - 2].StaticCells.Find(cell => cell.Path.Equals("PL01_KHBS/PhatChamNop/soNgayNopCham"));

                            // The formula is cleared first so that recalculation cannot overwrite
                            // the value written on the next line.
                            winFpSpread.Sheets[winFpSpread.Sheets.Count - 2].Cells[cellinfor.CellTemplate.RowIndex - 1, cellinfor.CellTemplate.ColIndex - 1].ResetFormula();
                            winFpSpread.Sheets[winFpSpread.Sheets.Count - 2].Cells[cellinfor.CellTemplate.RowIndex - 1, cellinfor.CellTemplate.ColIndex - 1].Value = soNgayNopCham;
                        }
                    }
                    else
                    {
                        // This index comes from SheetInfos.Count rather than Sheets.Count; both
                        // point at the same khbs sheet only while the two counts are equal.
                        var indexSheet = WinSettings.ToKhaiInfo.SheetInfos.Count - 2;
                        // Here soNgayNopCham is a cell address, AA_36, not a day count; it is read
                        // from after setup below.
                        var soNgayNopCham = GeneralFunctions.ArrayCellId("AA_36");
                        var ngayKyCell =
                            WinSettings.ToKhaiInfo.SheetInfos[indexSheet].StaticCells.Find(
                                cell => cell.Path.Equals("PL01_KHBS/Muc_A/Muc_I/Muc_3/ct3a_1"));
                        var soNgayNopChamCell =
                            WinSettings.ToKhaiInfo.SheetInfos[indexSheet].StaticCells.Find(
                                cell => cell.Path.Equals("PL01_KHBS/Muc_A/Muc_I/Muc_3/ct3a_2"));
                        var tempSheetInfo = WinSettings.ToKhaiInfo.SheetInfos[indexSheet];

                        // The date is written only when set, so a blank setting does not clear a
                        // date already in the sheet.
                        if (!string.IsNullOrEmpty(WinSettings.TTPeriodInfo.NgayLapKHBS))
                        {
                            // CellTemplate row and column indexes are 1-based, hence the - 1 on
                            // each.
                            winFpSpread.Sheets[indexSheet].Cells[ngayKyCell.CellTemplate.RowIndex - 1, ngayKyCell.CellTemplate.ColIndex - 1].Value =
                                WinSettings.TTPeriodInfo.NgayLapKHBS;
                        }

                        // The copy from AA36 into the ct3a_2 cell runs after SetUpDataKhbs, so it
                        // reads whatever value the sheet holds once setup is done.
                        if (WinSettings.ToKhaiInfo.SheetInfos[indexSheet] != null && !WinSettings.ToKhaiInfo.SheetInfos[indexSheet].IsReadDataFile && !WinSettings.isReadDataXML)
                        {
                            WinDoWorkEvent.SetUpDataKhbs(winFpSpread, WinSettings.TTPeriodInfo, true, WinSettings.HTKKHeaderInfo);

                            winFpSpread.Sheets[indexSheet].Cells[soNgayNopChamCell.CellTemplate.RowIndex - 1, soNgayNopChamCell.CellTemplate.ColIndex - 1].Value = winFpSpread.Sheets[indexSheet].Cells[soNgayNopCham[1], soNgayNopCham[0]].Value;
                        }
                        else if (WinSettings.ToKhaiInfo.SheetInfos[indexSheet].IsReadDataFile)
                        {
                            // For a sheet read from a file the flow reverses: the date in the
                            // sheet is trimmed and, when not blank, written back into
                            // TTPeriodInfo.NgayLapKHBS.
                            var ngayKy = winFpSpread.Sheets[indexSheet].Cells[ngayKyCell.CellTemplate.RowIndex - 1, ngayKyCell.CellTemplate.ColIndex - 1].Text.Trim();
                            if (!string.IsNullOrEmpty(ngayKy)) WinSettings.TTPeriodInfo.NgayLapKHBS = ngayKy;
                        }
                    }
                }

                // Workbook-wide setup runs only after every sheet has been processed; the tab
                // strip's insert-sheet tab is then switched off.
                WinSetupSpread(winFpSpread);
                winFpSpread.TabStripInsertTab = false;
            }
            catch (Exception ex)
            {
                // The log keeps the original exception; throw ex restarts the stack trace at this
                // method for callers.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Phan tap tờ khai
        /// </summary>
        public static void ProcessSheet(int sheetIndex, FpSpread winFpSpread, List<HTKKCMCSheetInfo> sheetInfos)
        {
            try
            {
                // Both large-data flags are looked up from MenuID again on every call, that is,
                // once for each processed sheet.
                WinSettings.ToKhaiInfo.TaiDuLieuRatLon = WinDoWorkEvent.checkTaiDuLieuLon(WinSettings.MenuID, "TaiDuLieuRatLon");
                WinSettings.ToKhaiInfo.TaiDuLieuLon = WinDoWorkEvent.checkTaiDuLieuLon(WinSettings.MenuID, "TaiDuLieuLon");

                // Automatic calculation and layout stay off while the sheet is built; the finally
                // block turns both back on, but only on the control's own thread.
                SheetView viewSheetK_a = winFpSpread.Sheets[sheetIndex];
                viewSheetK_a.AutoCalculation = false;
                winFpSpread.SuspendLayout();
                // MenuID "G9" uses the New rendering variant; every other menu uses the standard
                // one.
                if (WinSettings.MenuID != "G9")
                    fpSpViewDisplayTemplate(viewSheetK_a, sheetInfos[sheetIndex]);
                else
                    fpSpViewDisplayTemplateNew(viewSheetK_a, sheetInfos[sheetIndex]);
                // The order is render, sheet setup, then binding; binding relies on the cells that
                // rendering has laid out.
                WinSetupSpreadSheet(winFpSpread.Sheets[sheetIndex]);
                fpSpBindDataTemplate(winFpSpread.Sheets[sheetIndex], sheetInfos[sheetIndex]);
                // For very large data, the list entry is replaced with the object from
                // GetDataFromDatafileLarge, so setSpread_WH and the caller's list both see the
                // replacement.
                if (sheetInfos[sheetIndex].TaiDuLieuRatLon == "1")
                {
                    sheetInfos[sheetIndex] = WinFnProcess.GetDataFromDatafileLarge(sheetIndex, false);
                }

                WinDoWorkEvent.AutoBindData(winFpSpread, sheetIndex);

                setSpread_WH(winFpSpread.Sheets[sheetIndex], sheetInfos[sheetIndex]);

                HTKKFile.LogRun("TaiDK", "Start calculation");
                // For MenuID "73" the formula in AW73 of the first sheet points to BF73 while
                // sheet 1 is processed and to BF82 while sheet 2 is, so the sheet processed last
                // decides the target.
                if (WinSettings.MenuID == "73")
                {
                    if (sheetIndex == 1)
                    {
                        winFpSpread.Sheets[0].Cells[72, HTKKFile.ColumnLettersToIndex("AW") - 1].Formula = "BF73";
                    }

                    if (sheetIndex == 2)
                    {
                        winFpSpread.Sheets[0].Cells[72, HTKKFile.ColumnLettersToIndex("AW") - 1].Formula = "BF82";
                    }
                }

                HTKKFile.LogRun("TaiDK", "End calculation");
            }
            catch (Exception ex)
            {
                // A garbage collection is forced before the failure is logged and rethrown; the
                // finally block still runs afterwards.
                GC.Collect();
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
            finally
            {
                if (!winFpSpread.InvokeRequired)
                {
                    winFpSpread.ResumeLayout();
                    winFpSpread.Sheets[sheetIndex].AutoCalculation = true;
                }
            }
        }

        public static void fpSpDisplayReport(FpSpread winFpSpread, List<HTKKCMCSheetInfo> SheetInfos)
        {
            try
            {
                winFpSpread.SuspendLayout();
                // MenuID "57" replaces the sheet-info list through the helper; SheetInfosTemp then
                // refers to the rebuilt list, while the SheetInfos parameter still holds the
                // original one.
                if (WinSettings.MenuID == "57")
                {
                    var SheetInfosTemp = SheetInfos;
                    fpSpDisplayReportHoTroIn05QTT(winFpSpread, ref SheetInfosTemp);
                    for (short i = 0; i < winFpSpread.Sheets.Count; i++)
                    {
                        // The count check skips sheets without info, such as the guide sheet the
                        // helper places last when the workbook has one more sheet than infos.
                        if (SheetInfosTemp.Count > i && SheetInfosTemp[i] != null)
                        {
                            // Auto-calculation is off while each sheet is bound, then one
                            // RecalculateAll runs before it is switched back on; the other branch
                            // recalculates without changing this setting.
                            winFpSpread.Sheets[i].AutoCalculation = false;
                            fpSpViewDisplayReport(winFpSpread.Sheets[i], SheetInfosTemp[i]);
                            WinSetupSpreadReportSheet(winFpSpread.Sheets[i]);
                            fpSpBindDataReport(winFpSpread.Sheets[i], SheetInfosTemp[i]);
                            winFpSpread.Sheets[i].RecalculateAll();
                            winFpSpread.Sheets[i].AutoCalculation = true;
                        }
                    }

                    // The first sheet is made active before workbook setup and export receive the
                    // rebuilt list.
                    winFpSpread.ActiveSheetIndex = 0;
                    WinSetupSpread(winFpSpread);
                    WinDoWorkEvent.SetFPSpreadExp(winFpSpread, SheetInfosTemp);
                }
                else
                {
                    for (short i = 0; i < winFpSpread.Sheets.Count; i++)
                    {
                        if (SheetInfos.Count > i && SheetInfos[i] != null)
                        {
                            fpSpViewDisplayReport(winFpSpread.Sheets[i], SheetInfos[i]);
                            WinSetupSpreadReportSheet(winFpSpread.Sheets[i]);
                            fpSpBindDataReport(winFpSpread.Sheets[i], SheetInfos[i]);
                            winFpSpread.Sheets[i].RecalculateAll();
                        }
                    }

                    winFpSpread.ActiveSheetIndex = 0;
                    WinSetupSpread(winFpSpread);
                    WinDoWorkEvent.SetFPSpreadExp(winFpSpread, SheetInfos);
                }
            }
            catch (Exception ex)
            {
                winFpSpread.ResumeLayout();
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public static void fpSpDisplayReportHoTroIn05QTT(FpSpread winFpSpread, ref List<HTKKCMCSheetInfo> SheetInfos)
        {
            try
            {
                // DicSheet is recreated on every call; each generated sheet name is added once,
                // and Add throws if two names repeat.
                WinSettings.DicSheet = new Dictionary<string, int>();
                int totalMonths = (ConvertHelpers.ConvertToDateTime(WinSettings.TTinChung.kyKKhaiDenThang, "MM/yyyy").Year - ConvertHelpers.ConvertToDateTime(WinSettings.TTinChung.kyKKhaiTuThang, "MM/yyyy").Year) * 12 + ConvertHelpers.ConvertToDateTime(WinSettings.TTinChung.kyKKhaiDenThang, "MM/yyyy").Month - ConvertHelpers.ConvertToDateTime(WinSettings.TTinChung.kyKKhaiTuThang, "MM/yyyy").Month + 1;
                int soQTT = 0;
                List<HTKKCMCSheetInfo> listSheets = SheetInfos;
                SheetInfos = new List<HTKKCMCSheetInfo>();
                // Each row of the first table whose column 0 converts to true becomes one printed
                // sheet, numbered by soQTT.
                HTKKCMCTableInfo bangKeHo = listSheets[0].Tables[0];
                for (int a = 0; a < bangKeHo.RowsValues.Count; a++)
                {
                    var arrValueHtIn = bangKeHo.RowsValues[a].RowValue;
                    if (ConvertHelpers.ConvertToBool(arrValueHtIn[0]))
                    {
                        soQTT = soQTT + 1;
                        HTKKCMCSheetInfo sheetInfo = new HTKKCMCSheetInfo();
                        HTKKCMCSheetInfo xmlSheetInfo = new HTKKCMCSheetInfo();

                        // The template and the saved XML data file are loaded again for every
                        // selected row, so each sheet starts from fresh template values.
                        string templateFile = WinSettings.ToKhaiInfo.InterfaceTemplateXml + "05_MAP_02_QTT_TNCN_216.xml";
                        string xmlFile = GeneralFunctions.GetXMLFileName(HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst,
                            String.Format("05_1_QTT_TNCN_{0}_{1}_{2}", WinSettings.TTPeriodInfo.Nam, WinSettings.TTPeriodInfo.TuThang.Replace("/", ""), WinSettings.TTPeriodInfo.DenThang.Replace("/", "")), "242", "xml");

                        sheetInfo.GetDetailSheetInfo(templateFile);
                        xmlSheetInfo.GetDetailSheetInfo(xmlFile);
                        // XML rows match when the date in column 3 and the values in columns 1, 2,
                        // 13 and 14 are equal; only the first match is taken, and with no match
                        // the sheet keeps its template values.
                        var temp = xmlSheetInfo.Tables[0].RowsValues.Where(x => ConvertHelpers.ConvertToDateTime(x.RowValue[3], "dd/MM/yyyy") == ConvertHelpers.ConvertToDateTime(arrValueHtIn[3], "dd/MM/yyyy")
                                && x.RowValue[1].Equals(arrValueHtIn[1]) && x.RowValue[2].Equals(arrValueHtIn[2])
                                && x.RowValue[13].Equals(arrValueHtIn[13]) && x.RowValue[14].Equals(arrValueHtIn[14])).ToList();

                        if (temp != null && temp.Count > 0)
                        {
                            var arrayIn = temp[0].RowValue;
                            var value = ConvertHelpers.ConvertToDouble1(arrValueHtIn[6]);
                            for (int i = 0; i < sheetInfo.StaticCells.Count; i++)
                            {
                                // The key is the cell's column letters, an underscore and its row
                                // number, so a cell in column W, row 45 gives "W_45".
                                switch (HTKKFile.ColumnIndexToLetters(sheetInfo.StaticCells[i].CellReport.ColIndex) + "_" + sheetInfo.StaticCells[i].CellReport.RowIndex)
                                {
                                    case "D_6":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[1];
                                        break;
                                    case "E_6":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[2];
                                        break;
                                    // W_42 and W_43 both take column 4, W_56 and W_57 both take
                                    // column 15, and W_66 and W_67 both take column 18.
                                    case "W_42":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[4];
                                        break;
                                    case "W_43":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[4];
                                        break;
                                    case "W_44":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[5];
                                        break;
                                    case "W_45":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[6];
                                        break;
                                    case "W_47":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[7];
                                        break;
                                    case "W_48":
                                        // W_48 is the sum of columns 8 to 12; values 100, 20, 0, 5
                                        // and 0 give 125.
                                        sheetInfo.StaticCells[i].Value = ConvertHelpers.ConvertToString(ConvertHelpers.ConvertToDouble1(arrValueHtIn[8])
                                                                        + ConvertHelpers.ConvertToDouble(arrValueHtIn[9])
                                                                        + ConvertHelpers.ConvertToDouble(arrValueHtIn[10])
                                                                        + ConvertHelpers.ConvertToDouble(arrValueHtIn[11])
                                                                        + ConvertHelpers.ConvertToDouble(arrValueHtIn[12]));
                                        break;
                                    case "W_49":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[8];
                                        break;
                                    case "W_50":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[9];
                                        break;
                                    case "W_51":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[10];
                                        break;
                                    case "W_52":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[11];
                                        break;
                                    case "W_53":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[12];
                                        break;
                                    case "W_54":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[13];
                                        break;
                                    case "W_55":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[14];
                                        break;
                                    case "W_56":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[15];
                                        break;
                                    case "W_57":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[15];
                                        break;
                                    // W_61 and W_65 keep their template values, while every
                                    // unlisted cell is blanked by default.
                                    case "W_61":
                                        break;
                                    case "W_62":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[16];
                                        break;
                                    case "W_64":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[17];
                                        break;
                                    case "W_65":
                                        break;
                                    case "W_66":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[18];
                                        break;
                                    case "W_67":
                                        sheetInfo.StaticCells[i].Value = arrValueHtIn[18];
                                        break;
                                    default:
                                        sheetInfo.StaticCells[i].Value = "";
                                        break;
                                }
                            }
                        }
                        // Names are the first sheet's name plus the running count, so with three
                        // selected rows a first sheet named X yields X1, X2 and X3.
                        sheetInfo.SheetName = winFpSpread.Sheets[0].SheetName + soQTT;
                        WinSettings.DicSheet.Add(sheetInfo.SheetName, 1);
                        SheetInfos.Add(sheetInfo);
                    }
                }

                // The shared sheet-info list is replaced before the workbook is resized, so later
                // readers see one entry per printed sheet.
                WinSettings.ToKhaiInfo.SheetInfos = SheetInfos;

                var SheetPhuLuc = winFpSpread.Sheets[0].Clone();
                // The guide sheet is cloned before the count is changed, because shrinking the
                // count can drop it; with no selected rows only sheet 0 remains and the guide is
                // not added back.
                var SheetHuongdan = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Clone();

                // This leaves one sheet per selected household plus the guide sheet at the end. If
                // no household is selected, SheetInfos is empty and the first sheet keeps its name.
                winFpSpread.Sheets.Count = SheetInfos.Count + 1;
                if (SheetInfos.Count > 0)
                    winFpSpread.Sheets[0].SheetName = SheetInfos[0].SheetName;
                var arrayNam = GeneralFunctions.ArrayCellId("R_13");
                // Indices 1 to Count - 1 get renamed copies of sheet 0 and the last index gets the
                // guide; three rows give sheets 0 to 2 for the households and sheet 3 for the
                // guide.
                for (int a = 1; a <= SheetInfos.Count; a++)
                {
                    SheetView SheetTemp = winFpSpread.Sheets[0].Clone();
                    if (a < SheetInfos.Count)
                    {
                        SheetTemp.SheetName = SheetInfos[a].SheetName;
                        winFpSpread.Sheets[a] = SheetTemp;
                        // The formula is cleared before the year text is written, so recalculation
                        // cannot replace the year.
                        winFpSpread.Sheets[a].Cells[arrayNam[1], arrayNam[0]].Formula = "";
                        winFpSpread.Sheets[a].Cells[arrayNam[1], arrayNam[0]].Text = WinSettings.TTPeriodInfo.Nam;
                    } else
                    {
                        winFpSpread.Sheets[a] = SheetHuongdan;
                    }
                }

                // Sheet 0 gets its year last, after it has served as the source of every copy.
                winFpSpread.Sheets[0].Cells[arrayNam[1], arrayNam[0]].Formula = "";
                winFpSpread.Sheets[0].Cells[arrayNam[1], arrayNam[0]].Text = WinSettings.TTPeriodInfo.Nam;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
