/*
 * Exports a spreadsheet that the caller passes in to a file the user picks, either as XML or as
 * Excel, according to the radio buttons. btnExport_Click closes this dialog first and then does
 * all the work on the caller's grid. The Excel branch makes sheet names fit for the file, prepares
 * the grid through WinDoWorkEvent, saves it, and then undoes both steps. The XML branch takes
 * either a large-data path or a normal path and shows a numbered message for success or failure;
 * editNode and UpdateXmlValueByPath then edit single values in the saved XML for some menu IDs.
 * The static PathSave carries the chosen XML path to the DoWork handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using System.Xml;
using FarPoint.Win.Spread;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Entity;

namespace HTKK
{
    public partial class frmWinSelectExport : Form
    {
        /// <summary>
        /// The caller's grid; every export reads and temporarily changes this instance, not the
        /// hidden fpSpreadExp on the form.
        /// </summary>
        FarPoint.Win.Spread.FpSpread winFpSpread = null;
        //============================================================================================
        public frmWinSelectExport(FpSpread _winFpSpread)
        {
            InitializeComponent();
            winFpSpread = _winFpSpread;
            // Layout is resumed here; btnExport_Click suspends it again while exporting and
            // resumes it on each way out.
            winFpSpread.ResumeLayout();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Worker handler in the ProgressForm signature: makes sure the temp folder exists, then
        /// saves the shared grid to PathSave as data-only Excel, logging any exception instead of
        /// passing it on.
        /// </summary>
        void form_DoWorkExportExcel(ProgressForm sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The argument must be a bool; the cast sits outside the try, so a null or other type
            // throws without being logged here.
            bool obj = (bool)e.Argument;
            try
            {
                if (!System.IO.Directory.Exists(HTKKConfig.PATH_TEMP))
                {
                    System.IO.Directory.CreateDirectory(HTKKConfig.PATH_TEMP);
                }
                winFpSpread.SaveExcel(PathSave, FarPoint.Excel.ExcelSaveFlags.DataOnly);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// XML counterpart of the Excel handler: same folder check, then writes the grid to
        /// PathSave through WinDoWorkEvent.WinDoWorkExportXML.
        /// </summary>
        void form_DoWorkExportXML(ProgressForm sender, System.ComponentModel.DoWorkEventArgs e)
        {
            bool obj = (bool)e.Argument;
            try
            {
                if (!System.IO.Directory.Exists(HTKKConfig.PATH_TEMP))
                {
                    System.IO.Directory.CreateDirectory(HTKKConfig.PATH_TEMP);
                }
                string s = WinDoWorkEvent.WinDoWorkExportXML(winFpSpread, PathSave);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Static, so the value outlives this dialog; the XML branch sets it before exporting.
        /// </summary>
        private static string PathSave = string.Empty;
        private void btnExport_Click(object sender, EventArgs e)
        {
            try
            {
                winFpSpread.SuspendLayout();
                // Close runs before the save dialog, so FormClosed fires and the parent panel is
                // notified first; the radio buttons are still read afterwards.
                this.Close();
                System.Windows.Forms.SaveFileDialog saveFileDialog1 = new SaveFileDialog();

                saveFileDialog1.AddExtension = true;
                saveFileDialog1.RestoreDirectory = true;
                // If the temp folder cannot be created, the error is logged and the dialog still
                // opens with InitialDirectory set to that path.
                if (!System.IO.Directory.Exists(HTKKConfig.PATH_TEMP))
                {
                    try
                    {
                    System.IO.Directory.CreateDirectory(HTKKConfig.PATH_TEMP);
                    }
                    catch (Exception ex)
                    {
                        HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                    }
                }
                saveFileDialog1.InitialDirectory = HTKKConfig.PATH_TEMP;
                frmMessage msgForm;
                if (radKetXuatExcel.Checked)
                {
                    saveFileDialog1.Title = "Tệp Excel kết xuất tới thư mục " + HTKKConfig.PATH_TEMP;
                    saveFileDialog1.FileName = WinDoWorkEvent.GetFileNameExcel(WinSettings.ToKhaiInfo, WinSettings.TTPeriodInfo, WinSettings.HTKKHeaderInfo);
                    saveFileDialog1.DefaultExt = "xlsx";
                    // The .xlsx filter comes first, so it is the one preselected.
                    saveFileDialog1.Filter = "(*.xlsx)|*.xlsx|(*.xls)|*.xls";
                    if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // True only between preparing the grid and restoring it, so the catch
                        // block knows whether it must undo the preparation.
                        bool expPrepared = false;
                        try
                        {
                            // Sheet names have "/" replaced by "__" before saving, for example
                            // "A/B" becomes "A__B". The loop runs over SheetInfos.Count, so the
                            // grid must have at least that many sheets.
                            for (int i = 0; i < WinSettings.ToKhaiInfo.SheetInfos.Count; i++)
                            {
                                if (winFpSpread.Sheets[i].SheetName.Contains("/"))
                                {
                                    winFpSpread.Sheets[i].SheetName = winFpSpread.Sheets[i].SheetName.Replace("/", "__");
                                }
                            }
                            winFpSpread.SuspendLayout();
                            HTKKFile.LogRun("Export Excel", "Start Process data");
                            // The same grid is passed as both source and target, so the
                            // preparation changes the visible grid until the restore call below.
                            WinDoWorkEvent.SetFPSpreadExpExcel(winFpSpread, winFpSpread, WinSettings.ToKhaiInfo.SheetInfos);
                            expPrepared = true;
                            HTKKFile.LogRun("Export Excel", "Start save data");
                            // The format depends on whether the name contains ".xlsx": "a.xlsx" is
                            // saved with SaveAsViewed, and "a.xls" with SaveCustomRowHeaders.
                            if (saveFileDialog1.FileName.Contains(".xlsx"))
                                winFpSpread.SaveExcel(saveFileDialog1.FileName, FarPoint.Excel.ExcelSaveFlags.SaveAsViewed);
                            else
                            winFpSpread.SaveExcel(saveFileDialog1.FileName, FarPoint.Excel.ExcelSaveFlags.SaveCustomRowHeaders);
                            HTKKFile.LogRun("Export Excel", "Start Restore data");
                            // Undoes the preparation; expPrepared is cleared right after, so a
                            // later failure does not restore the grid twice.
                            WinDoWorkEvent.SetFPSpreadExpExcelAfterExport(winFpSpread, winFpSpread, WinSettings.ToKhaiInfo.SheetInfos);
                            expPrepared = false;
                            HTKKFile.LogRun("Export Excel", "End");
                            // Puts the "/" back in the sheet names, so "A__B" becomes "A/B" again.
                            for (int i = 0; i < WinSettings.ToKhaiInfo.SheetInfos.Count; i++)
                            {
                                if (winFpSpread.Sheets[i].SheetName.Contains("__"))
                                {
                                    winFpSpread.Sheets[i].SheetName = winFpSpread.Sheets[i].SheetName.Replace("__", "/");
                                }
                            }
                            winFpSpread.ResumeLayout();
                            msgForm = new frmMessage("0153", "3", "1", "Thông báo");
                            msgForm.ShowDialog();
                        }
                        catch (Exception ex)
                        {
                            // Logs the error, restores the grid only if the preparation had run,
                            // and puts sheet names back. Errors during this restore are logged
                            // separately, so ResumeLayout below still runs.
                            HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                            try
                            {
                                if (expPrepared)
                                    WinDoWorkEvent.SetFPSpreadExpExcelAfterExport(winFpSpread, winFpSpread, WinSettings.ToKhaiInfo.SheetInfos);
                                for (int i = 0; i < WinSettings.ToKhaiInfo.SheetInfos.Count; i++)
                                {
                                    if (winFpSpread.Sheets[i].SheetName.Contains("__"))
                                    {
                                        winFpSpread.Sheets[i].SheetName = winFpSpread.Sheets[i].SheetName.Replace("__", "/");
                                    }
                                }
                            }
                            catch (Exception exRestore)
                            {
                                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, exRestore);
                            }
                            winFpSpread.ResumeLayout();
                        }
                    }
                    // The dialog is released here. The XML branch below cannot also run, because
                    // both radio buttons sit in panel1 and only one can be checked.
                    saveFileDialog1.Dispose();
                    saveFileDialog1 = null;
                }
                if (radKetXuatXML.Checked)
                {
                    saveFileDialog1.Title = "Tệp XML kết xuất tới thư mục " + HTKKConfig.PATH_TEMP;
                    saveFileDialog1.FileName = WinDoWorkEvent.getFileName(WinSettings.ToKhaiInfo, WinSettings.TTPeriodInfo, WinSettings.HTKKHeaderInfo);
                    saveFileDialog1.Filter = "Xml file (*.xml)|*.xml";
                    if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Saved in the static field for the DoWork handlers and for the steps
                        // below.
                        PathSave = saveFileDialog1.FileName;
                        winFpSpread.SuspendLayout();
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        // With the large-data flag "1", any existing target file is deleted first.
                        // The XML is written to DATAFILES\<mst>\tmpExport.xml, then
                        // removeNilAttrIfValueOk produces the final file at PathSave.
                        if (WinSettings.ToKhaiInfo.TaiDuLieuRatLon=="1")
                        {
                            if (System.IO.File.Exists(PathSave))
                                System.IO.File.Delete(PathSave);
                            string xPeriodPathNode = "tmpExport.xml";
                            string xFilePath = HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst;
                            string PathFullXMLOut = xFilePath + "\\" + xPeriodPathNode;
                            string s = WinDoWorkEvent.WinDoWorkExportXML_Large(winFpSpread, WinSettings.ToKhaiInfo.SheetInfos, PathFullXMLOut);
                            // A non-empty string from the large export means failure and shows
                            // message 0279.
                            if (!string.IsNullOrEmpty(s))
                            {
                                msgForm = new frmMessage("0279", "3", "1", "Thông báo");
                                msgForm.ShowDialog();
                            }
                            else
                            {
                                WinDoWorkEvent.removeNilAttrIfValueOk(PathFullXMLOut, PathSave);
                                // Success is accepted when no XSD is named, or when one is named
                                // and validation of PathSave against it returns true.
                                if (string.IsNullOrEmpty(WinSettings.ToKhaiInfo.XsdFileName) || (!string.IsNullOrEmpty(WinSettings.ToKhaiInfo.XsdFileName) & WinDoWorkEvent.ValidateXmlAgainstXsd(PathSave, WinSettings.ToKhaiInfo.XsdFileName)))
                                {
                                    // For menu U8 only, the soLan element of the validated file is
                                    // set to "0" before the success message.
                                    if (WinSettings.MenuID=="U8") UpdateXmlValueByPath(PathSave, "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/soLan", "0");
                                    msgForm = new frmMessage("0280", "3", "1", "Thông báo");
                                    msgForm.ShowDialog();
                                }
                                else
                                {
                                    // When validation fails, the failure message is shown and the
                                    // output file is deleted, so no unvalidated file is left.
                                    msgForm = new frmMessage("0279", "3", "1", "Thông báo");
                                    msgForm.ShowDialog();
                                    if (System.IO.File.Exists(PathSave))
                                        System.IO.File.Delete(PathSave);
                                }
                            }
                            winFpSpread.ResumeLayout();
                            // The second check covers the case where the first ResumeLayout still
                            // leaves layout suspended; return then skips the normal XML path.
                            if (winFpSpread.IsLayoutSuspended) winFpSpread.ResumeLayout();
                            return;
                        }
                        string strError = string.Empty;
                        // An empty or null result means success; any other text is treated as an
                        // error.
                        strError = WinDoWorkEvent.WinDoWorkExportXML(winFpSpread, PathSave);
                        winFpSpread.ResumeLayout();
                        if (string.IsNullOrEmpty(strError))
                        {
                            msgForm = new frmMessage("0280", "3", "1", "Thông báo");
                            msgForm.ShowDialog();
                            // Runs after the success message and edits the saved file in place.
                            editNode(PathSave);
                        }
                        else
                        {
                            // Picks which failure message to show: the first row of the first
                            // table of the first sheet is checked with HaveToValidateRow, except
                            // for menus Q5 and Q6. If that returns false and loaiTKhai is not "B",
                            // message 0460 is shown, otherwise 0279.
                            bool isError = false;
                            
                            HTKKCMCSheetInfo xSheetInfo = WinSettings.ToKhaiInfo.SheetInfos.Count > 0 ? WinSettings.ToKhaiInfo.SheetInfos[0] : null;
                            if (xSheetInfo != null && WinSettings.MenuID != "Q5" && WinSettings.MenuID != "Q6")
                            {
                                HTKKCMCTableInfo xTableInfo = xSheetInfo.Tables.Count > 0 ? xSheetInfo.Tables[0] : null;
                                if (xTableInfo != null)
                                {
                                    HTKKCMCRowValue xRowValue = xTableInfo.RowsValues.Count > 0 ? xTableInfo.RowsValues[0] : null;
                                    if (xRowValue != null)
                                    {
                                        if (!TAX.HTKK.Business.GeneralFunctions.HaveToValidateRow(xTableInfo.RowsInfo, xRowValue.RowValue.ToArray()))
                                        {
                                            isError = true;
                                        }
                                    }
                                }
                            }
                            
                            if (isError && WinSettings.TTinChung.loaiTKhai != "B")
                            {
                                msgForm = new frmMessage("0460", "3", "1", "Thông báo");
                                msgForm.ShowDialog();
                            }
                            else
                            {
                                msgForm = new frmMessage("0279", "3", "1", "Thông báo");
                                msgForm.ShowDialog();
                            }
                        }
                    }
                }
                // Also covers a cancelled save dialog, since layout was suspended before it
                // opened.
                if (winFpSpread.IsLayoutSuspended) winFpSpread.ResumeLayout();
            }
            catch (Exception ex)
            {
                // Any error that escapes is logged and Close is called again.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                Close();
            }
        }
        /// <summary>
        /// Only for menu I7 with at least one sheet: walks the namespaced path from the root and
        /// strips hyphens from every ma_LoaiLePhi_TT63 value it finds, so "12-34" becomes "1234",
        /// then saves the file over itself. Errors are logged.
        /// </summary>
        public void editNode(string file)
        {
            try
            {
                HTKKCMCSheetInfo xSheetInfo = WinSettings.ToKhaiInfo.SheetInfos.Count > 0 ? WinSettings.ToKhaiInfo.SheetInfos[0] : null;
                if (xSheetInfo != null && WinSettings.MenuID == "I7")
                {
                    string nodePath = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDung01LP_TT63/ChiTietLePhiTT63/ma_LoaiLePhi_TT63";
                    var doc = System.Xml.Linq.XDocument.Load(file);
                    var ns = (System.Xml.Linq.XNamespace)"http://kekhaithue.gdt.gov.vn/TKhaiThue";
                    
                    var parts = nodePath.Split('/');
                    var nodes = new System.Collections.Generic.List<System.Xml.Linq.XElement> { doc.Root };
                    
                    // Starts at 1 because parts[0] stands for the root element, whose name is not
                    // checked.
                    for (int i = 1; i < parts.Length; i++)
                    {
                        var nodeName = parts[i];
                        // SelectMany keeps every match at each level, so each repeated
                        // ChiTietLePhiTT63 entry gets edited. If a level matches nothing, the
                        // method returns before saving.
                        nodes = nodes.SelectMany(x => x.Elements(ns + nodeName)).ToList();
                        if (nodes.Count == 0)
                        {
                            HTKKFile.Log("Không tìm thấy path: " + nodeName);
                            return;
                        }
                    }
                    
                    foreach (var node in nodes)
                    {
                        node.Value = node.Value.Replace("-", "");
                    }
                    
                    doc.Save(file);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        private void frmWinSelectExport_Load(object sender, EventArgs e)
        {
            
        }

        private static System.Xml.XmlDocument xmlExportContent;

        /// <summary>
        /// Tells FormProcess that this child of the main declaration window has closed, passing
        /// that window's child panel. Errors are logged, not thrown.
        /// </summary>
        private void frmWinSelectExport_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                FormProcess.ChildFormClosed(WinSettings.myWinToKhai, WinSettings.myWinToKhai.panelChild);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets the text of one element found by a slash path that ignores namespaces. At each
        /// level it takes the first child whose local name matches. It returns false for a blank
        /// argument, a missing file, no root, a step that is not found, or an exception.
        /// </summary>
        public static bool UpdateXmlValueByPath(string filePath, string xmlPath, string newValue)
        {
            try
            {
                if (string.IsNullOrEmpty(filePath) || filePath.Trim().Length == 0 ||
                    string.IsNullOrEmpty(xmlPath) || xmlPath.Trim().Length == 0 ||
                    !System.IO.File.Exists(filePath))
                {
                    return false;
                }

                var doc = System.Xml.Linq.XDocument.Load(filePath, System.Xml.Linq.LoadOptions.PreserveWhitespace);
                if (doc.Root == null) return false;

                var pathParts = xmlPath.Split(new[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);
                if (pathParts.Length == 0) return false;

                var currentElement = doc.Root;
                // The path may name the root or skip it. With root "HSoThueDTu" and path
                // "HSoThueDTu/A/B", the walk starts at index 1 and looks for A, then B; with
                // "A/B", it starts at 0.
                int startIndex = string.Equals(pathParts[0], currentElement.Name.LocalName, System.StringComparison.Ordinal) ? 1 : 0;

                for (int i = startIndex; i < pathParts.Length; i++)
                {
                    currentElement = currentElement.Elements()
                        .FirstOrDefault(element => string.Equals(element.Name.LocalName, pathParts[i], System.StringComparison.Ordinal));

                    if (currentElement == null) return false;
                }

                // A null value is written as an empty string. Setting Value replaces all of the
                // element's child content with that text.
                currentElement.Value = newValue ?? string.Empty;
                // Loading with PreserveWhitespace and saving with DisableFormatting keep the rest
                // of the file's whitespace as it was.
                doc.Save(filePath, System.Xml.Linq.SaveOptions.DisableFormatting);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
    }
}
