/*
 * Drives a three-sheet declaration form in a FarPoint Spread grid. Click handlers open Excel
 * templates and keep the two row-13 checkboxes on sheet 0 consistent. Edit handlers copy values
 * from an invoice catalogue into each row and normalise what the user types. Validators colour bad
 * cells and sheet tabs, and a new sheet 0 is pre-filled from the previous period's saved XML. The
 * catalogue map is filled only by GetDMHoaDon and read by the edit, change and validate handlers.
 * Until it is loaded, the indexer lookups throw for any non-empty code, and the TryGetValue
 * lookups leave the category empty. Handler row and column arguments are one-based, and every
 * Cells access subtracts one.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml;
using FarPoint.Win.Spread;
using System.Reflection;
using FarPoint.Win.Spread.CellType;
using System.Diagnostics;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using System.Drawing;
using System.Globalization;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds per-instance caches: the catalogue maps, the form map and the carried-forward rows.
    /// GetDMHoaDon must run on the same instance that later receives the cell events, or every
    /// catalogue lookup sees an empty map.
    /// </summary>
    public class Bc26ReportSheet
    {
        /// <summary>
        /// Maps each catalogue key (the second "###" field of an Item) to all of that Item's
        /// fields. GetDMHoaDon replaces the whole map in one assignment and never edits it in
        /// place, so a reader sees either the old catalogue or the new one.
        /// </summary>
        private Dictionary<string, string[]> dicDMThueBVMT = new Dictionary<string, string[]>();
        /// <summary>
        /// Cache for GetHTHoaDon. It is empty until the first call and holds three entries
        /// afterwards.
        /// </summary>
        private Dictionary<string, string> dicHTHoaDon = new Dictionary<string, string>();
        /// <summary>
        /// Maps each catalogue key to itself. GetDMHoaDon treats a non-zero Count as the sign that
        /// the catalogue is already loaded.
        /// </summary>
        private Dictionary<string, string> dicDMThueBVMTTmp = new Dictionary<string, string>();
        /// <summary>
        /// Set to true in LayGiaTriTonKyTruoc once a previous-period file is found. Nothing in this
        /// class sets it back to false, so it stays true for the life of the instance.
        /// </summary>
        private bool isExistsDlKyTruoc = false;
        /// <summary>
        /// Rows read by the last LayGiaTriTonKyTruoc call. Each dictionary is keyed by the XML path
        /// names listed there.
        /// </summary>
        private List<Dictionary<string, string>> rowValues;
        /// <summary>
        /// These three paths are compared for exact equality with each static cell's Path in
        /// Validate_0 to find the representative, report date and preparer cells.
        /// </summary>
        private string pathCellNguoiDaiDien = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiDaiDien";
        private string pathCellNgayBaoCao = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayBCao";
        private string pathCellNguoiLapBieu = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiLapBieu";

        /// <summary>
        /// Handles clicks on the sheet 0 declaration row. Cell (4,1) opens the report template. The
        /// checkboxes in B and G of zero-based row 13 are kept mutually exclusive.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Like the other sheet handlers, exceptions are logged under the method name and
            // rethrown, so the calling form still sees the failure.
            try
            {
                //Nut "CLICK VAO DAY DE NHAP DU LIEU": Thong bao bao cao
                if (idxRow == 4 && idxCol == 1)
                {
                    // ShowBangKe catches its own errors and shows a message, so a missing or
                    // locked template never reaches the catch block here.
                    ShowBangKe("Bao_Cao_BC26_AC.xls");
                }

                // While sheet 2 is visible, the user can pick either box. Clicking G always leaves
                // G checked, and clicking B clears G.
                if (winFpSpread.Sheets[2].Visible)
                {
                    // Traced by branch: clicking B while G is ticked puts B back to false and
                    // keeps G true, so the click is undone. Clicking B while G is clear falls to
                    // the next branch. Clicking G is handled in the third branch.
                    if (idxCol == HTKKFile.ColumnLettersToIndex("B") - 1 && idxRow == 13
                        && ConvertHelpers.ToBoolOrDefault(winFpSpread.Sheets[0].Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Value, false))
                    {
                        // This reverses the checkbox toggle that the click itself made on B, so G
                        // stays the selected option.
                        winFpSpread.Sheets[0].Cells[13, HTKKFile.ColumnLettersToIndex("B") - 1].Value = false;
                        winFpSpread.Sheets[0].Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Value = true;                        
                    }
                    else if (idxCol == HTKKFile.ColumnLettersToIndex("B") - 1 && idxRow == 13)
                    {
                        // G is already false or non-boolean here, so this only writes an explicit
                        // false into G. B keeps whatever the click gave it, checked or unchecked.
                        winFpSpread.Sheets[0].Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Value = false;
                    }
                    else if (idxCol == HTKKFile.ColumnLettersToIndex("G") - 1 && idxRow == 13)
                    {
                        // If the click has just unticked G, G is ticked again, so G cannot be
                        // cleared by clicking it. B is cleared in every case.
                        if (ConvertHelpers.ToBoolOrDefault(winFpSpread.Sheets[0].Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Value, false) == false)
                            winFpSpread.Sheets[0].Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Value = true;                        
                        winFpSpread.Sheets[0].Cells[13, HTKKFile.ColumnLettersToIndex("B") - 1].Value = false;
                    }
                }
                else
                {
                    // While sheet 2 is hidden, the choice is forced by which cell was clicked: B
                    // gives B checked, and any other cell gives G checked.
                    if (idxCol == HTKKFile.ColumnLettersToIndex("B") - 1 && idxRow == 13)
                    {
                        // The B click always ends with B ticked, even if the toggle had just
                        // unticked it.
                        winFpSpread.Sheets[0].Cells[13, HTKKFile.ColumnLettersToIndex("B") - 1].Value = true;
                        winFpSpread.Sheets[0].Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Value = false;
                    }
                    else
                    {
                        // This branch runs for every other click on sheet 0, including the
                        // template button at (4,1) and cells outside row 13. While sheet 2 is
                        // hidden, any such click therefore resets the row to G ticked and B clear.
                        winFpSpread.Sheets[0].Cells[13, HTKKFile.ColumnLettersToIndex("B") - 1].Value = false;
                        winFpSpread.Sheets[0].Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Value = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged here and then rethrown, so the same exception may be logged again by the
                // caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Cell (1,1) of this sheet opens the Bangke_BC26_Mau_3_10 template.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            // Handler for sheet 2. The sheet-2 template is opened from the same button position,
            // (1,1), as on sheet 1.
            try
            {
                //Nut "CLICK VAO DAY DE NHAP DU LIEU": Thong bao bao cao
                if (idxRow == 1 && idxCol == 1)
                {
                    // ShowBangKe looks the name up under the interface templates' excel folder.
                    ShowBangKe("Bangke_BC26_Mau_3_10.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Cell (1,1) of this sheet opens the Bangke_BC26_Mau_3_12 template.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                //Nut "CLICK VAO DAY DE NHAP DU LIEU": Thong bao bao cao
                if (idxRow == 1 && idxCol == 1)
                {
                    // Same button position as on sheet 2, but a different template file.
                    ShowBangKe("Bangke_BC26_Mau_3_12.xls");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies the template to the temp folder, overwriting any earlier copy, and opens it there
        /// so the bundled file is never edited. A failure shows a message and is not rethrown.
        /// </summary>
        private void ShowBangKe(string sFileName)
        {
            try
            {
                // Path.GetTempPath returns a path that ends in a directory separator, so plain
                // concatenation gives a full file path.
                string bangke = Path.GetTempPath() + sFileName;
                // With overwrite set to true, a copy left from an earlier click is replaced. If
                // that copy is still open and locked by another program, the copy throws and the
                // message below is shown instead.
                File.Copy(HTKKConfig.INTERFACE_TEMPLATES + @"\excel\" + sFileName, bangke, true);
                // Process.Start on a document path opens it with the program associated with .xls
                // files. It does not wait for that program to close.
                Process.Start(bangke);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The message code and type are passed straight to frmMessage. ShowDialog blocks
                // the handler until the user closes the dialog.
                frmMessage frm = new frmMessage("0433", "3", "", "Thông báo");
                frm.ShowDialog();
            }
        }

        /// <summary>
        /// Unlocks both checkboxes and sets defaults. For a new sheet 1, B is checked. For a new
        /// sheet 2, G is checked. For sheets read from a file, a default is applied only when
        /// neither box is ticked. A new sheet 0 then gets the previous period's stock.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // SheetInfos[1] is null when the declaration does not include sheet 1, and the
                // block below is then skipped. The list is still indexed at 1 and 2, so it must
                // have at least three entries.
                HTKKCMCSheetInfo sheetInfoView = ToKhaiInfo.SheetInfos[1];
                // Both boxes are unlocked first, so whichever default is set below stays editable
                // by the user. Refresh_1 and Refresh_2 can lock them again later.
                sView.Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Locked = false;
                sView.Cells[13, HTKKFile.ColumnLettersToIndex("B") - 1].Locked = false;
                
                // Only the B/G row on this sheet is touched here. Nothing on sheet 1 itself is
                // bound.
                if (sheetInfoView != null)                
                {                
                    //new to khai
                    if (ToKhaiInfo.SheetInfos[1].IsReadDataFile == false)
                    {                        
                        // For a new sheet 1 only B is written. G keeps its template value until
                        // the sheet 2 block below runs.
                        sView.Cells[13, HTKKFile.ColumnLettersToIndex("B") - 1].Value = true;
                    }
                    //read from file
                    else
                    {
                        // A saved choice is left as loaded when either box is ticked. Only an
                        // all-clear row gets the default.
                        if (ConvertHelpers.ToBoolOrDefault(sView.Cells[13, HTKKFile.ColumnLettersToIndex("B") - 1].Value, false) == false
                            && ConvertHelpers.ToBoolOrDefault(sView.Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Value, false) == false)
                        {
                            sView.Cells[13, HTKKFile.ColumnLettersToIndex("B") - 1].Value = true;
                            sView.Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Value = false;                            
                        }
                    }                    
                }

                // Sheet 2 is handled after sheet 1, so its setting is the one applied last to the
                // shared row.
                sheetInfoView = ToKhaiInfo.SheetInfos[2];

                // When both sheets are new, the sheet 1 block sets B to true and then this block
                // sets B false and G true, so G wins.
                if (sheetInfoView != null)
                {
                    //new to khai
                    if (ToKhaiInfo.SheetInfos[2].IsReadDataFile == false)
                    {
                        // This overwrites whatever the sheet 1 block wrote, including a B choice.
                        sView.Cells[13, HTKKFile.ColumnLettersToIndex("B") - 1].Value = false;
                        sView.Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Value = true;                       
                    }
                    //read from file
                    else
                    {
                        // When both sheets were read from file with neither box ticked, the sheet
                        // 1 block has already ticked B. This test then sees B ticked and does
                        // nothing, so B wins in that case.
                        if (ConvertHelpers.ToBoolOrDefault(sView.Cells[13, HTKKFile.ColumnLettersToIndex("B") - 1].Value, false) == false
                            && ConvertHelpers.ToBoolOrDefault(sView.Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Value, false) == false)
                        {
                            sView.Cells[13, HTKKFile.ColumnLettersToIndex("B") - 1].Value = false;
                            sView.Cells[13, HTKKFile.ColumnLettersToIndex("G") - 1].Value = true;
                        }
                    }
                }

                // Sheet 0 info is indexed without a null check, so a declaration without sheet 0
                // throws here and the exception is logged and rethrown.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo table = sheetInfo.Tables[0];
                // A sheet read from a file keeps its saved rows. Only a newly created sheet 0 gets
                // the carried-forward stock rows inserted.
                if (!sheetInfo.IsReadDataFile)
                {
                    // Neu la to khai moi thi tu dong dien chi tieu ton ky truoc
                    LayGiaTriTonKyTruoc(sView, PeriodInfo, HeaderInfo, ToKhaiInfo);
                }
            }
            catch (Exception ex)
            {
                // This also rethrows failures from LayGiaTriTonKyTruoc, such as a missing taxpayer
                // folder, to the caller of AutoBindData_0.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Makes no change to sheet 1. The try block is empty, so nothing is ever logged.
        /// </summary>
        public void AutoBindData_1(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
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
        /// Makes no change to sheet 2. The try block is empty, so nothing is ever logged.
        /// </summary>
        public void AutoBindData_2(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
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
        /// When the sample-code column (C) changes, copies the catalogue entry's symbol and form
        /// into the row and sets the symbol cell's length limit. A code missing from the catalogue
        /// makes the dictionary indexer throw, and the exception is logged and rethrown.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            // Runs after an edit in the sheet 0 grid. Because it uses the dictionary indexer, it
            // needs GetDMHoaDon to have loaded the catalogue.
            try
            {
                // Sheet 0 is read directly from the spread rather than from the sheet that raised
                // the event.
                SheetView sView = winFpSpread.Sheets[0];
                // These column numbers are one-based. Cell access below subtracts one, and iCol is
                // compared with them unchanged.
                int colKyHieuMauHoaDon = HTKKFile.ColumnLettersToIndex("C");
                int colHinhThucHoaDon = HTKKFile.ColumnLettersToIndex("D");
                int colKiHieuHoaDon = HTKKFile.ColumnLettersToIndex("E");
                // Edits in any other column leave the row untouched.
                if (iCol == colKyHieuMauHoaDon)
                {
                    // Despite its name, oldValue reads the same cell that was just edited, so it
                    // holds the current untrimmed text rather than an earlier value.
                    string oldValue = sView.Cells[(int)iRow - 1, colKyHieuMauHoaDon - 1].Text;
                    // The key is the trimmed text, while the category lookup below uses the
                    // untrimmed text. Surrounding spaces can therefore make one lookup succeed and
                    // the other fail.
                    string[] arrMaDmThueBvmt = dicDMThueBVMT[sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    // An entry with only two fields has no form value, so the form cell is cleared
                    // instead of keeping the previous row's form.
                    if (arrMaDmThueBvmt.Length >= 3)
                    {
                        // Element [1] is also the catalogue key, so the symbol column receives the
                        // same text as the looked-up code. For fields p###q###r, E gets q and D
                        // gets r.
                        sView.Cells[(int)iRow - 1, colKiHieuHoaDon - 1].Text = arrMaDmThueBvmt[1];
                        sView.Cells[(int)iRow - 1, colHinhThucHoaDon - 1].Text = arrMaDmThueBvmt[2];
                    }
                    else if (arrMaDmThueBvmt.Length == 2)
                    {
                        // GetDMHoaDon requires at least two fields per Item, so these two branches
                        // cover every entry in the map.
                        sView.Cells[(int)iRow - 1, colKiHieuHoaDon - 1].Text = arrMaDmThueBvmt[1];
                        sView.Cells[(int)iRow - 1, colHinhThucHoaDon - 1].Text = "";
                    }

                    // The category starts empty, so an empty code cell skips the lookup and ends
                    // in the 20-character branch.
                    string maHtectChuaBV = "";
                    if (!string.IsNullOrEmpty(oldValue))
                        maHtectChuaBV = dicDMThueBVMT[oldValue][0];
                    // Category codes "0" and "4" limit the symbol cell to 13 characters, and all
                    // other codes allow 20. An empty cell gives category "" and falls into the 20
                    // branch.
                    if (maHtectChuaBV.Equals("0") || maHtectChuaBV.Equals("4"))
                    {
                        // A new TextCellType is created for each edit, so any other settings on
                        // the cell's previous type are replaced by the defaults plus these two
                        // properties.
                        TextCellType textCellType = new TextCellType();
                        textCellType.WordWrap = true;
                        textCellType.MaxLength = 13;
                        sView.Cells[(int)iRow - 1, colKiHieuHoaDon - 1].CellType = textCellType;
                    }
                    else
                    {
                        TextCellType textCellType = new TextCellType();
                        textCellType.WordWrap = true;
                        textCellType.MaxLength = 20;
                        sView.Cells[(int)iRow - 1, colKiHieuHoaDon - 1].CellType = textCellType;
                    }
                }
            }
            catch (Exception ex)
            {
                // A code that is not in the catalogue ends up here as a KeyNotFoundException from
                // the indexer.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same sample-code handling as sheet 0, but on this sheet the symbol sits in column O.
        /// </summary>
        public void CellEditchange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Same flow as CellEditchange_0, but on sheet 1.
                SheetView sView = winFpSpread.Sheets[1];
                int colKyHieuMauHoaDon = HTKKFile.ColumnLettersToIndex("C");
                int colHinhThucHoaDon = HTKKFile.ColumnLettersToIndex("D");
                // On sheets 1 and 2 the symbol column is O. The sample code in C and the form in D
                // are the same columns as on sheet 0.
                int colKiHieuHoaDon = HTKKFile.ColumnLettersToIndex("O");
                if (iCol == colKyHieuMauHoaDon)
                {
                    // As on sheet 0, this reads the edited cell itself, untrimmed.
                    string oldValue = sView.Cells[(int)iRow - 1, colKyHieuMauHoaDon - 1].Text;
                    string[] arrMaDmThueBvmt = dicDMThueBVMT[sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    if (arrMaDmThueBvmt.Length >= 3)
                    {
                        sView.Cells[(int)iRow - 1, colKiHieuHoaDon - 1].Text = arrMaDmThueBvmt[1];
                        sView.Cells[(int)iRow - 1, colHinhThucHoaDon - 1].Text = arrMaDmThueBvmt[2];
                    }
                    else if (arrMaDmThueBvmt.Length == 2)
                    {
                        sView.Cells[(int)iRow - 1, colKiHieuHoaDon - 1].Text = arrMaDmThueBvmt[1];
                        sView.Cells[(int)iRow - 1, colHinhThucHoaDon - 1].Text = "";
                    }

                    string maHtectChuaBV = "";
                    if (!string.IsNullOrEmpty(oldValue))
                        maHtectChuaBV = dicDMThueBVMT[oldValue][0];
                    if (maHtectChuaBV.Equals("0") || maHtectChuaBV.Equals("4"))
                    {
                        TextCellType textCellType = new TextCellType();
                        textCellType.WordWrap = true;
                        textCellType.MaxLength = 13;
                        sView.Cells[(int)iRow - 1, colKiHieuHoaDon - 1].CellType = textCellType;
                    }
                    else
                    {
                        TextCellType textCellType = new TextCellType();
                        textCellType.WordWrap = true;
                        textCellType.MaxLength = 20;
                        sView.Cells[(int)iRow - 1, colKiHieuHoaDon - 1].CellType = textCellType;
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
        /// Same sample-code handling as sheet 1, applied to sheet 2.
        /// </summary>
        public void CellEditchange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Identical to CellEditchange_1 apart from the sheet index.
                SheetView sView = winFpSpread.Sheets[2];
                int colKyHieuMauHoaDon = HTKKFile.ColumnLettersToIndex("C");
                int colHinhThucHoaDon = HTKKFile.ColumnLettersToIndex("D");
                int colKiHieuHoaDon = HTKKFile.ColumnLettersToIndex("O");
                if (iCol == colKyHieuMauHoaDon)
                {
                    string oldValue = sView.Cells[(int)iRow - 1, colKyHieuMauHoaDon - 1].Text;
                    string[] arrMaDmThueBvmt = dicDMThueBVMT[sView.Cells[(int)iRow - 1, (int)iCol - 1].Text.Trim()];
                    if (arrMaDmThueBvmt.Length >= 3)
                    {
                        sView.Cells[(int)iRow - 1, colKiHieuHoaDon - 1].Text = arrMaDmThueBvmt[1];
                        sView.Cells[(int)iRow - 1, colHinhThucHoaDon - 1].Text = arrMaDmThueBvmt[2];
                    }
                    else if (arrMaDmThueBvmt.Length == 2)
                    {
                        sView.Cells[(int)iRow - 1, colKiHieuHoaDon - 1].Text = arrMaDmThueBvmt[1];
                        sView.Cells[(int)iRow - 1, colHinhThucHoaDon - 1].Text = "";
                    }

                    string maHtectChuaBV = "";
                    if (!string.IsNullOrEmpty(oldValue))
                        maHtectChuaBV = dicDMThueBVMT[oldValue][0];
                    if (maHtectChuaBV.Equals("0") || maHtectChuaBV.Equals("4"))
                    {
                        TextCellType textCellType = new TextCellType();
                        textCellType.WordWrap = true;
                        textCellType.MaxLength = 13;
                        sView.Cells[(int)iRow - 1, colKiHieuHoaDon - 1].CellType = textCellType;
                    }
                    else
                    {
                        TextCellType textCellType = new TextCellType();
                        textCellType.WordWrap = true;
                        textCellType.MaxLength = 20;
                        sView.Cells[(int)iRow - 1, colKiHieuHoaDon - 1].CellType = textCellType;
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
        /// Upper-cases the invoice symbol in column E after an edit, unless the row's catalogue
        /// category is "3". For that category the symbol keeps the case the user typed.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Called after a cell on sheet 0 changes. Only column E is acted on.
                SheetView sView = winFpSpread.Sheets[0];
                int colKyHieuHoaDon = HTKKFile.ColumnLettersToIndex("E");
                int colKyHieuMauHoaDon = HTKKFile.ColumnLettersToIndex("C");
                string maHtectCoBV = "";
                // Only a change in the symbol column E triggers the case rule.
                if (iCol == colKyHieuHoaDon)
                {
                    string colVal_KyHieuHoaDon;
                    // The catalogue key is read from C without trimming. If C holds a code with
                    // surrounding spaces, the indexer throws and the symbol is not upper-cased.
                    string colVal_KyHieuMau = sView.Cells[(int)iRow - 1, colKyHieuMauHoaDon - 1].Text;
                    if (!string.IsNullOrEmpty(colVal_KyHieuMau))
                        maHtectCoBV = dicDMThueBVMT[colVal_KyHieuMau][0];
                    // An empty C leaves the category empty, so the symbol is upper-cased.
                    if (!maHtectCoBV.Equals("3"))
                    {
                        colVal_KyHieuHoaDon = sView.Cells[(int)iRow - 1, colKyHieuHoaDon - 1].Text;
                        // ToUpper uses the current culture. The text is written back even when it
                        // was already upper-case.
                        sView.Cells[(int)iRow - 1, colKyHieuHoaDon - 1].Text = colVal_KyHieuHoaDon.ToUpper();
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
        /// Normalises edits on sheet 1. From/to numbers are formatted and the invoice count is
        /// recomputed, the invoice number is formatted, and the symbol is upper-cased unless the
        /// category is "3".
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Runs for one changed cell. Each if block below handles one column, and at most
                // one of them matches a given iCol.
                SheetView sView = winFpSpread.Sheets[1];
                // On this sheet the variable names are reversed: colKyHieuHoaDon is C, which holds
                // the catalogue key, and colKyHieuMauHoaDon is O, which holds the symbol. S is the
                // invoice number, V and Y are the from/to numbers, and AA is the count.
                int colKyHieuHoaDon = HTKKFile.ColumnLettersToIndex("C");
                int colKyHieuMauHoaDon = HTKKFile.ColumnLettersToIndex("O");
                int colSoHoaDon = HTKKFile.ColumnLettersToIndex("S");
                int colSoHoaDonTuSo = HTKKFile.ColumnLettersToIndex("V");
                int colSoHoaDonDenSo = HTKKFile.ColumnLettersToIndex("Y");
                int colSoLuongHoaDon = HTKKFile.ColumnLettersToIndex("AA");
                string colVal = "";
                string maHtectCoBV = "";
                
                // Either end of the range triggers both the formatting and the count.
                if (iCol == colSoHoaDonTuSo || iCol == colSoHoaDonDenSo)
                {
                    // Only the edited end is formatted. The other end keeps the text it already
                    // had.
                    colVal = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                    // The edited number is formatted first, so the count below reads the
                    // already-formatted from and to values.
                    sView.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatSoHD(colVal);

                    //Kiem tra ma so hoa don
                    string mahdon_tu = sView.Cells[(int)iRow - 1, colSoHoaDonTuSo - 1].Text;
                    // The opposite end is read back from the sheet, so the count always uses both
                    // current cell texts.
                    string mahdon_den = sView.Cells[(int)iRow - 1, colSoHoaDonDenSo - 1].Text;
                    // Both ends must be non-empty strings. A cell holding only spaces counts as
                    // non-empty and converts to 0.
                    if (!string.IsNullOrEmpty(mahdon_tu) && !string.IsNullOrEmpty(mahdon_den))
                    {
                        // The count is inclusive. From 0000101 to 0000150 gives 150 - 101 + 1 =
                        // 50. Non-numeric text counts as 0.
                        int soluonghd = (ConvertHelpers.ConvertToInt(mahdon_den, 0) - ConvertHelpers.ConvertToInt(mahdon_tu, 0)) + 1;
                        // No range check happens here. From 150 to 101 writes 101 - 150... that
                        // is, 101 - 150 + 1 = -48, and Validate_1 marks that range instead.
                        sView.Cells[(int)iRow - 1, colSoLuongHoaDon - 1].Text = soluonghd.ToString();
                    }
                    else
                    {
                        // While either end of the range is empty, the count shows 0 rather than a
                        // partial result.
                        sView.Cells[(int)iRow - 1, colSoLuongHoaDon - 1].Text = "0";
                    }
                }
                // The invoice number in S is passed through GeneralFunctions.FormatKyHieu and
                // written back.
                if (iCol == colSoHoaDon)
                {
                    colVal = sView.Cells[(int)iRow - 1, colSoHoaDon - 1].Text;
                    sView.Cells[(int)iRow - 1, colSoHoaDon - 1].Text = GeneralFunctions.FormatKyHieu(colVal);
                }
                // O is the symbol column on this sheet. Its case depends on the category of the
                // code in C.
                if (iCol == colKyHieuMauHoaDon)
                {
                    string colVal_KyHieuMau;
                    // An untrimmed or unknown code in C makes the indexer below throw, and the
                    // exception is logged and rethrown.
                    string colVal_KyHieuHoaDon = sView.Cells[(int)iRow - 1, colKyHieuHoaDon - 1].Text;
                    // Here column C holds the catalogue key even though the variable is named for
                    // the symbol. Its category decides whether column O is upper-cased.
                    if (!string.IsNullOrEmpty(colVal_KyHieuHoaDon))                    
                        maHtectCoBV = dicDMThueBVMT[colVal_KyHieuHoaDon][0];
                    // Category "3" keeps the typed case. Every other category, including empty,
                    // upper-cases the symbol.
                    if (!maHtectCoBV.Equals("3"))
                    {
                        colVal_KyHieuMau = sView.Cells[(int)iRow - 1, colKyHieuMauHoaDon - 1].Text;
                        // The symbol is re-read here rather than reused, because only O is
                        // rewritten.
                        sView.Cells[(int)iRow - 1, colKyHieuMauHoaDon - 1].Text = colVal_KyHieuMau.ToUpper();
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
        /// Same normalisation as sheet 1, applied to sheet 2.
        /// </summary>
        public void CellChange_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {                
                // Same logic as CellChange_1, on sheet 2, with the same column letters.
                SheetView sView = winFpSpread.Sheets[2];
                int colKyHieuHoaDon = HTKKFile.ColumnLettersToIndex("C");
                int colKyHieuMauHoaDon = HTKKFile.ColumnLettersToIndex("O");
                int colSoHoaDon = HTKKFile.ColumnLettersToIndex("S");
                int colSoHoaDonTuSo = HTKKFile.ColumnLettersToIndex("V");
                int colSoHoaDonDenSo = HTKKFile.ColumnLettersToIndex("Y");
                int colSoLuongHoaDon = HTKKFile.ColumnLettersToIndex("AA");
                string colVal = "";
                string maHtectCoBV = "";

                if (iCol == colSoHoaDonTuSo || iCol == colSoHoaDonDenSo)
                {
                    colVal = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                    sView.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatSoHD(colVal);

                    //Kiem tra ma so hoa don
                    string mahdon_tu = sView.Cells[(int)iRow - 1, colSoHoaDonTuSo - 1].Text;
                    string mahdon_den = sView.Cells[(int)iRow - 1, colSoHoaDonDenSo - 1].Text;
                    if (!string.IsNullOrEmpty(mahdon_tu) && !string.IsNullOrEmpty(mahdon_den))
                    {
                        int soluonghd = (ConvertHelpers.ConvertToInt(mahdon_den, 0) - ConvertHelpers.ConvertToInt(mahdon_tu, 0)) + 1;
                        sView.Cells[(int)iRow - 1, colSoLuongHoaDon - 1].Text = soluonghd.ToString();
                    }
                    else
                    {
                        sView.Cells[(int)iRow - 1, colSoLuongHoaDon - 1].Text = "0";
                    }
                }
                if (iCol == colSoHoaDon)
                {
                    colVal = sView.Cells[(int)iRow - 1, colSoHoaDon - 1].Text;
                    sView.Cells[(int)iRow - 1, colSoHoaDon - 1].Text = GeneralFunctions.FormatKyHieu(colVal);
                }
                if (iCol == colKyHieuMauHoaDon)
                {
                    string colVal_KyHieuMau;
                    string colVal_KyHieuHoaDon = sView.Cells[(int)iRow - 1, colKyHieuHoaDon - 1].Text;
                    if (!string.IsNullOrEmpty(colVal_KyHieuHoaDon))
                        maHtectCoBV = dicDMThueBVMT[colVal_KyHieuHoaDon][0];
                    if (!maHtectCoBV.Equals("3"))
                    {
                        colVal_KyHieuMau = sView.Cells[(int)iRow - 1, colKyHieuMauHoaDon - 1].Text;
                        sView.Cells[(int)iRow - 1, colKyHieuMauHoaDon - 1].Text = colVal_KyHieuMau.ToUpper();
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
        /// Clicks on sheet 0 cells make no change. The try block is empty.
        /// </summary>
        public void CellClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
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
        /// Runs all three sheet checks. Problems are reported only as cell colours and tab colours,
        /// and the method always returns true.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // The sheets are checked in order. Validate_0 and Validate_1 rethrow their exceptions,
            // so a failure there stops the later sheets from being checked.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            // The caller learns of problems only from the cell colours and the tab colours left by
            // the three validators.
            return true;
        }

        /// <summary>
        /// Checks every row of the sheet 0 table, the report date and the two signer cells. The tab
        /// turns pink on any blocking error, turns yellow only when levelWarning already held 1 for
        /// this sheet, and is white otherwise.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // levelViolent ends at 2 for any blocking error. It is 1 only when the caller passed 1
            // for this sheet, and 0 otherwise.
            int levelViolent = 0;
            // The starting level comes from the caller's map for sheet 0. A missing key leaves it
            // at 0.
            levelWarning.TryGetValue(0, out levelViolent);
            // Message texts are read from column E of the last sheet. The row numbers select which
            // message each marked cell shows.
            string colBB = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            // Message texts by row of the last sheet: 16 for a bad symbol format, 17 for error
            // code "2" without an E number, 52 for the electronic-invoice warning, and 55 for a
            // negative prior stock. These reads sit outside the try block, so a failure here is
            // not logged by this method.
            string colTB = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string colTC = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string colCanhBao = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string col4 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[55, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            try
            {
                // The indexRow below is one-based, so each data row is addressed as indexRow + i -
                // 1 in Cells.
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                HTKKCMCDataLocation location = tableInfo.Location;
                // The first table's template start row is where the data rows begin.
                // LayGiaTriTonKyTruoc fills carried rows from this same row.
                int indexRow = location.DataLocationTemplateRowStart;
                // The number of rows checked comes from the table model, not from the sheet.
                // LayGiaTriTonKyTruoc adds one model row for each inserted sheet row to keep them
                // in step.
                List<HTKKCMCRowValue> rowsValues = tableInfo.RowsValues;
                // Each problem adds 1 for a blocking error or 0 for a warning. Only the 1 entries
                // change the tab colour.
                List<int> lstSheetChange = new List<int>();
                for (int i = 0; i < rowsValues.Count; i++)
                {

                    int colKyHieuMauHoaDon = HTKKFile.ColumnLettersToIndex("C");
                    int colHinhThucHoaDon = HTKKFile.ColumnLettersToIndex("D");
                    int colKyHieuHoaDon = HTKKFile.ColumnLettersToIndex("E");
                    int colSoHoaDon = HTKKFile.ColumnLettersToIndex("F");
                    int colSoHoaDonTuSo = HTKKFile.ColumnLettersToIndex("G");
                    int colSoHoaDonDenSo = HTKKFile.ColumnLettersToIndex("H");
                    int colSanLuongSD = HTKKFile.ColumnLettersToIndex("I");
                    int colSanLuongHuy = HTKKFile.ColumnLettersToIndex("J");
                    int colSanLuongMatXoaHoiHong = HTKKFile.ColumnLettersToIndex("K");
                    int colSanLuongKhac = HTKKFile.ColumnLettersToIndex("L");
                    int colTongSanLuong = HTKKFile.ColumnLettersToIndex("M");
                    int colTonKyTruoc = HTKKFile.ColumnLettersToIndex("N");
                    int colTonCuoiKy = HTKKFile.ColumnLettersToIndex("P");
                    string colKyHieuMau = sView.Cells[indexRow + i - 1, colKyHieuMauHoaDon - 1].Text;
                    string colHinhThuc = sView.Cells[indexRow + i - 1, colHinhThucHoaDon - 1].Text;
                    string colKyHieu = sView.Cells[indexRow + i - 1, colKyHieuHoaDon - 1].Text;
                    string colSoHD = sView.Cells[indexRow + i - 1, colSoHoaDon - 1].Text;
                    // GetValueCustom is given the one-based row and column, without the minus one
                    // used for Cells elsewhere in this loop.
                    string den = GeneralFunctions.GetValueCustom(sView, indexRow + i, colSoHoaDonDenSo, "16");
                    string value1 = GeneralFunctions.GetValueCustom(sView, indexRow + i, colSanLuongSD, "16");
                    string value2 = GeneralFunctions.GetValueCustom(sView, indexRow + i, colSanLuongHuy, "16");
                    string value3 = GeneralFunctions.GetValueCustom(sView, indexRow + i, colSanLuongMatXoaHoiHong, "16");
                    string value4 = GeneralFunctions.GetValueCustom(sView, indexRow + i, colSanLuongKhac, "16");
                    // N is read only for the negative-stock check. It is not part of the test that
                    // decides whether the row has been entered, so a row with only N filled is
                    // skipped entirely.
                    string value5 = GeneralFunctions.GetValueCustom(sView, indexRow + i, colTonKyTruoc, "16");
                    // Category of this row's code. It stays empty when the code is not in the
                    // catalogue, and it is reset for every row.
                    string maToKhai = "";

                    // Marks from an earlier run are cleared first, so a corrected cell does not
                    // stay coloured.
                    HTKKFile.RemoveValidate(sView, indexRow + i - 1, colKyHieuMauHoaDon - 1, false);
                    HTKKFile.RemoveValidate(sView, indexRow + i - 1, colHinhThucHoaDon - 1, false);
                    HTKKFile.RemoveValidate(sView, indexRow + i - 1, colKyHieuHoaDon - 1, false);
                    HTKKFile.RemoveValidate(sView, indexRow + i - 1, colSoHoaDon - 1, false);
                    HTKKFile.RemoveValidate(sView, indexRow + i - 1, colSoHoaDonTuSo - 1, false);
                    HTKKFile.RemoveValidate(sView, indexRow + i - 1, colSoHoaDonDenSo - 1, false);
                    HTKKFile.RemoveValidate(sView, indexRow + i - 1, colSanLuongSD - 1, false);
                    HTKKFile.RemoveValidate(sView, indexRow + i - 1, colSanLuongHuy - 1, false);
                    HTKKFile.RemoveValidate(sView, indexRow + i - 1, colSanLuongMatXoaHoiHong - 1, false);
                    HTKKFile.RemoveValidate(sView, indexRow + i - 1, colSanLuongKhac - 1, false);
                    // M and N only have their background reset, with no validation mark to clear.
                    HTKKFile.RemoveValidateBackGround(sView, indexRow + i - 1, colTongSanLuong - 1);
                    HTKKFile.RemoveValidateBackGround(sView, indexRow + i - 1, colTonKyTruoc - 1);
                    HTKKFile.RemoveValidate(sView, indexRow + i - 1, colTonCuoiKy - 1, false);

                    //TH nhập đủ hàng
                    if (!HTKKFormater.isNullString(colKyHieuMau)
                        || !HTKKFormater.isNullString(colHinhThuc)
                        || !HTKKFormater.isNullString(colKyHieu)
                        || !HTKKFormater.isNullString(colSoHD)
                        || ConvertHelpers.ConvertToDouble(den) != 0
                        || ConvertHelpers.ConvertToDouble(value1) != 0
                        || ConvertHelpers.ConvertToDouble(value2) != 0
                        || ConvertHelpers.ConvertToDouble(value3) != 0
                        || ConvertHelpers.ConvertToDouble(value4) != 0)
                    {
                        // This shared field is set before the checks below, so they see this row's
                        // sample code.
                        GeneralFunctions.strMauSoHD_01GTKT = colKyHieuMau;

                        // Reached only when at least one of C, D, E or F is non-blank, or one of
                        // H, I, J, K or L is non-zero. G alone, or N alone, does not make a row
                        // count as entered.
                        if (string.IsNullOrEmpty(colKyHieuMau))
                        {
                            // Every required-field error on this sheet uses the row-12 message.
                            HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colKyHieuMauHoaDon - 1, colBB, 0);
                            lstSheetChange.Add(1);
                        }
                        if (string.IsNullOrEmpty(colHinhThuc))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colHinhThucHoaDon - 1, colBB, 0);
                            lstSheetChange.Add(1);
                        }

                        // The lookup uses the untrimmed C text, the same way the edit handlers do.
                        string[] arrMaDmThueBvmt = null;
                        // TryGetValue is used so an unknown sample code leaves maToKhai empty
                        // instead of throwing.
                        dicDMThueBVMT.TryGetValue(colKyHieuMau, out arrMaDmThueBvmt);
                        if (arrMaDmThueBvmt != null && arrMaDmThueBvmt.Length > 0)
                            maToKhai = arrMaDmThueBvmt[0];

                        //KY_HIEU_HOA_DON
                        if (string.IsNullOrEmpty(colKyHieu))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colKyHieuHoaDon - 1, colBB, 0);
                            lstSheetChange.Add(1);
                        }
                        else
                        {
                            // Three outcomes follow. "1" is a format error on the symbol, "2"
                            // requires the electronic-invoice path, and any other result only
                            // allows a warning.
                            string err = GeneralFunctions.CheckMauSoHD(colKyHieu, maToKhai, colKyHieuMau);
                            if (err.Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colKyHieuHoaDon - 1, colTB, 0);
                                lstSheetChange.Add(1);
                            }
                            else if (err.Equals("2"))
                            {
                                // On sheet 0 the invoice-number cell must be exactly "E" after
                                // trimming before the electronic-invoice check runs. The other
                                // sheets test only the last character.
                                if (colSoHD.Trim().Equals("E"))
                                {
                                    // Only result "3" from the electronic-invoice check produces a
                                    // mark, and it is a yellow warning, not an error.
                                    if (GeneralFunctions.CheckSoLienHDDT(colKyHieu, maToKhai, colKyHieuMau, colSoHD).Equals("3"))
                                    {
                                        HTKKFile.SetNodeBackGroundYellow(sView, indexRow + i - 1, colKyHieuHoaDon - 1, colCanhBao);
                                        // A 0 entry records a warning. Only 1 entries raise the
                                        // tab to pink in the loop at the end.
                                        lstSheetChange.Add(0);
                                    }
                                }
                                else
                                {
                                    // With error code "2", any number other than a bare "E",
                                    // including an empty one, marks the symbol pink with the
                                    // row-17 message.
                                    HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colKyHieuHoaDon - 1, colTC, 0);
                                    lstSheetChange.Add(1);
                                }
                            }
                            else
                            {
                                // With no symbol error, a number of exactly "E" can still raise
                                // the warning. Any other number leaves the symbol unmarked.
                                if (colSoHD.Length > 0)
                                {
                                    if (colSoHD.Trim().Equals("E"))
                                    {
                                        if (GeneralFunctions.CheckSoLienHDDT(colKyHieu, maToKhai, colKyHieuMau, colSoHD).Equals("3"))
                                        {
                                            HTKKFile.SetNodeBackGroundYellow(sView, indexRow + i - 1, colKyHieuHoaDon - 1, colCanhBao);
                                            lstSheetChange.Add(0);
                                        }
                                    }
                                }
                            }
                        }
                        //KY_HIEU_HOA_DON

                        //SO_HOA_DON
                        if (string.IsNullOrEmpty(colSoHD))
                        {
                            // The number is required but its format is not checked on sheet 0,
                            // unlike sheets 1 and 2.
                            HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colSoHoaDon - 1, colBB, 0);
                            lstSheetChange.Add(1);
                        }//SO_HOA_DON

                        //SAN_LUONG
                        if (ConvertHelpers.ConvertToInt(value5, 0) < 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colSoHoaDonTuSo - 1, col4, 0);
                            HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colSoHoaDonDenSo - 1, col4, 0);
                            HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colSanLuongSD - 1, col4, 0);
                            HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colSanLuongHuy - 1, col4, 0);
                            HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colSanLuongMatXoaHoiHong - 1, col4, 0);
                            HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colSanLuongKhac - 1, col4, 0);
                            lstSheetChange.Add(1);
                        }//SAN_LUONG
                    }// End Check nhap du 1 hang 
                }

                //cell Ngay bao cao
                List<HTKKCMCCellInfo> lstCellInfo = sheetInfo.StaticCells;
                // The date cell is found by exact match on its Path. Its sheet position comes from
                // the cell template, which IncrementStaticCell may have shifted.
                HTKKCMCCellInfo cellNgayBaoCao = lstCellInfo.Find(cell1 => cell1.Path.Equals(pathCellNgayBaoCao));
                // The report date is required. It may not be later than today, and it may not be
                // earlier than the period's start date (TuNgay, dd/MM/yyyy).
                string ngayBaoCao = sView.Cells[cellNgayBaoCao.CellTemplate.RowIndex - 1, cellNgayBaoCao.CellTemplate.ColIndex - 1].Text.Trim();
                if (string.IsNullOrEmpty(ngayBaoCao))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellNgayBaoCao.CellTemplate.RowIndex - 1, cellNgayBaoCao.CellTemplate.ColIndex - 1, colBB, 0);
                    lstSheetChange.Add(1);
                }
                else
                {
                    // dngayBC starts as DateTime.MinValue. The comparisons below use whatever
                    // value IsDateTime leaves in it.
                    DateTime dngayBC = new DateTime();
                    // Parsed as day/month/year, the same format used for the period start below.
                    HTKKFormater.IsDateTime(ngayBaoCao, "dd/MM/yyyy", out dngayBC);
                    // DateTime.Now includes the time of day, while the parsed report date is at
                    // midnight. A date of today therefore compares as earlier and passes.
                    if (DateTime.Compare(dngayBC, DateTime.Now) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellNgayBaoCao.CellTemplate.RowIndex - 1, cellNgayBaoCao.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")), 0);
                        lstSheetChange.Add(1);
                    }
                    else if (DateTime.Compare(dngayBC, DateTime.ParseExact(PeriodInfo.TuNgay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture)) < 0)
                    {
                        // TuNgay is parsed with ParseExact. A value not in dd/MM/yyyy throws, and
                        // the exception is logged and rethrown below.
                        HTKKFile.SetNodeBackGroundPink(sView, cellNgayBaoCao.CellTemplate.RowIndex - 1, cellNgayBaoCao.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_52")), 0);
                        lstSheetChange.Add(1);
                    }
                    else
                    {
                        // Old marks are removed only on a valid date. The two error branches
                        // simply recolour the cell.
                        HTKKFile.RemoveValidate(sView, cellNgayBaoCao.CellTemplate.RowIndex - 1, cellNgayBaoCao.CellTemplate.ColIndex - 1, false);
                    }
                }

                //cell nguoi dai dien
                HTKKCMCCellInfo cellNguoiDaiDien = lstCellInfo.Find(cell1 => cell1.Path.Equals(pathCellNguoiDaiDien));
                // If the template has no representative cell, the check is skipped and no error is
                // raised.
                if (cellNguoiDaiDien != null)
                {
                    // Text is trimmed first, so a name of only spaces counts as missing.
                    string nguoiDaiDien = sView.Cells[cellNguoiDaiDien.CellTemplate.RowIndex - 1, cellNguoiDaiDien.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(nguoiDaiDien))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellNguoiDaiDien.CellTemplate.RowIndex - 1, cellNguoiDaiDien.CellTemplate.ColIndex - 1, colBB, 0);
                        // A missing signer name makes the sheet pink directly, without adding an
                        // entry to lstSheetChange.
                        levelViolent = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, cellNguoiDaiDien.CellTemplate.RowIndex - 1, cellNguoiDaiDien.CellTemplate.ColIndex - 1, false);
                }
                // Same check for the preparer cell. It is likewise skipped when the template has
                // no such path.
                HTKKCMCCellInfo cellNguoiLapBieu = lstCellInfo.Find(cell1 => cell1.Path.Equals(pathCellNguoiLapBieu));
                if (cellNguoiLapBieu != null)
                {
                    string nguoiLapBieu = sView.Cells[cellNguoiLapBieu.CellTemplate.RowIndex - 1, cellNguoiLapBieu.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(nguoiLapBieu))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellNguoiLapBieu.CellTemplate.RowIndex - 1, cellNguoiLapBieu.CellTemplate.ColIndex - 1, colBB, 0);
                        // As with the representative, this forces the sheet to pink directly.
                        levelViolent = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, cellNguoiLapBieu.CellTemplate.RowIndex - 1, cellNguoiLapBieu.CellTemplate.ColIndex - 1, false);
                }

                // A single blocking error among the recorded entries is enough to make the sheet
                // pink.
                for (int k = 0; k < lstSheetChange.Count; k++)
                {
                    // Warnings recorded as 0 never change levelViolent. A yellow tab can therefore
                    // only come from the caller's levelWarning.
                    if (lstSheetChange[k] == 1)
                    {
                        levelViolent = 2;
                        break;
                    }
                }

                // TabStrip entry 0 is the tab for sheet 0. The colour is recalculated on every
                // run, so a clean run turns the tab back to white.
                if (levelViolent == 2)
                {
                    winFpSpread.Sheets[0].FpSpread.TabStrip[0].BackColor = Color.Pink;
                }
                else if (levelViolent == 1)
                {
                    winFpSpread.Sheets[0].FpSpread.TabStrip[0].BackColor = Color.Yellow;
                }
                else
                {
                    winFpSpread.Sheets[0].FpSpread.TabStrip[0].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks the sheet 1 tables. Each entered row must have a sample code, a form, a symbol,
        /// an invoice number and a valid from/to range, and the range may not overlap another row's
        /// range.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // Starts from the caller's level for sheet 1. A missing key leaves it at 0.
            int levelViolent = 0;
            levelWarning.TryGetValue(1, out levelViolent);
            // Message rows in column E of the last sheet: 17 for error code "2" without an E
            // number, 31 for symbol format, 32 and 35 for number errors "1" and "2", 36 for a bad
            // range, 37 for a required field, 40 for an overlap, 53 for the warning.
            string colBB = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string col1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[31, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string col2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string col4 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[35, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string col5 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[36, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string col6 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string col7 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string col8 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                // With no sheet 1 in the declaration, the method returns before touching any cell
                // or the tab colour.
                if (sheetInfo == null)
                    return;

                List<int> lstSheetChange = new List<int>();

                // Only the first table supplies the start row passed to the overlap helper.
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                HTKKCMCDataLocation location = tableInfo.Location;
                // The helper receives a zero-based row, one less than the template start row.
                int indexRow = location.DataLocationTemplateRowStart - 1;
                // Overlapping rows are computed once for the whole sheet from the first table's
                // start row, before any per-row checks run.
                string[] indexs = GeneralFunctions.checkTrung_01(winFpSpread, indexRow, "V", "Y", "B", "D", "O", "S", "", false, 2, "bb");
                // The category is declared outside both loops and updated only when C is
                // non-empty. A row with empty C therefore reuses the previous row's category. For
                // example, if row 1's code has category "0" and row 2's C is blank, row 2 is
                // checked with "0".
                string lhHHoa = "";

                // Every table on the sheet is checked. Each table has its own start row and row
                // count.
                for (int j = 0; j < sheetInfo.Tables.Count; j++)
                {
                    tableInfo = sheetInfo.Tables[j];
                    location = tableInfo.Location;
                    // index1 is one-based, so each row is addressed as index1 + i - 1.
                    int index1 = location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rowsValues = tableInfo.RowsValues;
                    for (int i = 0; i < rowsValues.Count; i++)
                    {
                        int colKyHieuMauHoaDon = HTKKFile.ColumnLettersToIndex("C");
                        int colHinhThucHoaDon = HTKKFile.ColumnLettersToIndex("D");
                        int colKyHieuHoaDon = HTKKFile.ColumnLettersToIndex("O");
                        int colSoHoaDon = HTKKFile.ColumnLettersToIndex("S");
                        int colSoHoaDonTuSo = HTKKFile.ColumnLettersToIndex("V");
                        int colSoHoaDonDenSo = HTKKFile.ColumnLettersToIndex("Y");
                        string colKyHieuMau = sView.Cells[index1 + i - 1, colKyHieuMauHoaDon - 1].Text;
                        string colHinhThuc = sView.Cells[index1 + i - 1, colHinhThucHoaDon - 1].Text;
                        string colKyHieu = sView.Cells[index1 + i - 1, colKyHieuHoaDon - 1].Text;
                        string colSoHD = sView.Cells[index1 + i - 1, colSoHoaDon - 1].Text;
                        string tu = sView.Cells[index1 + i - 1, colSoHoaDonTuSo - 1].Text;
                        string den = sView.Cells[index1 + i - 1, colSoHoaDonDenSo - 1].Text;
                        string err = "";

                        HTKKFile.RemoveValidate(sView, index1 + i - 1, colKyHieuMauHoaDon - 1, false);
                        HTKKFile.RemoveValidate(sView, index1 + i - 1, colHinhThucHoaDon - 1, false);
                        HTKKFile.RemoveValidate(sView, index1 + i - 1, colKyHieuHoaDon - 1, false);
                        HTKKFile.RemoveValidate(sView, index1 + i - 1, colSoHoaDon - 1, false);
                        HTKKFile.RemoveValidate(sView, index1 + i - 1, colSoHoaDonTuSo - 1, false);
                        HTKKFile.RemoveValidate(sView, index1 + i - 1, colSoHoaDonDenSo - 1, false);

                        // A row counts as entered if C, D, O or S is non-blank, or V or Y is
                        // non-zero.
                        if (!HTKKFormater.isNullString(colKyHieuMau)
                        || !HTKKFormater.isNullString(colHinhThuc)
                        || !HTKKFormater.isNullString(colKyHieu)
                        || !HTKKFormater.isNullString(colSoHD)
                        || ConvertHelpers.ConvertToDouble(tu) != 0
                        || ConvertHelpers.ConvertToDouble(den) != 0)
                        {
                            // This shared field is assigned before the helper checks below run for
                            // this row.
                            GeneralFunctions.strMauSoHD_01GTKT = colKyHieuMau;
                            if (string.IsNullOrEmpty(colKyHieuMau))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, index1 + i - 1, colKyHieuMauHoaDon - 1, col6, 0);
                                lstSheetChange.Add(1);
                            }
                            if (string.IsNullOrEmpty(colHinhThuc))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, index1 + i - 1, colHinhThucHoaDon - 1, col6, 0);
                                lstSheetChange.Add(1);
                            }
                            // The category lookup is skipped when C is blank, which leaves lhHHoa
                            // as it was for the previous row.
                            if (!string.IsNullOrEmpty(colKyHieuMau))
                            {
                                string[] arrMaDmThueBvmt = null;
                                dicDMThueBVMT.TryGetValue(colKyHieuMau, out arrMaDmThueBvmt);
                                lhHHoa = (arrMaDmThueBvmt != null && arrMaDmThueBvmt.Length > 0) ? arrMaDmThueBvmt[0] : "";
                            }
                            if (string.IsNullOrEmpty(colKyHieu))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, index1 + i - 1, colKyHieuHoaDon - 1, col6, 0);
                                lstSheetChange.Add(1);
                            }
                            else
                            {
                                // The symbol is checked against this row's code and its category,
                                // which may come from an earlier row.
                                err = GeneralFunctions.CheckMauSoHD(colKyHieu, lhHHoa, colKyHieuMau);
                                if (err.Equals("1"))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, index1 + i - 1, colKyHieuHoaDon - 1, col1, 0);
                                    lstSheetChange.Add(1);
                                }
                                else if (err.Equals("2"))
                                {
                                    // When the symbol check returns "2", the cell is only a
                                    // warning if the invoice number ends in E and the
                                    // electronic-invoice check returns "3". Any other number,
                                    // including an empty one, is pink.
                                    if (colSoHD.Length > 0)
                                    {
                                        // The comparison is case-sensitive. A number ending in
                                        // lower-case "e" goes to the pink branch below.
                                        if (colSoHD.Substring(colSoHD.Length - 1).Equals("E"))
                                        {
                                            if (GeneralFunctions.CheckSoLienHDDT(colKyHieu, lhHHoa, colKyHieuMau, colSoHD).Equals("3"))
                                            {
                                                HTKKFile.SetNodeBackGroundYellow(sView, index1 + i - 1, colKyHieuHoaDon - 1, col8);
                                                lstSheetChange.Add(0);
                                            }
                                        }
                                        else
                                        {
                                            // Error code "2" with a number not ending in E is
                                            // blocking. The message used is the row-17 text.
                                            HTKKFile.SetNodeBackGroundPink(sView, index1 + i - 1, colKyHieuHoaDon - 1, colBB, 0);
                                            lstSheetChange.Add(1);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, index1 + i - 1, colKyHieuHoaDon - 1, colBB, 0);
                                        lstSheetChange.Add(1);
                                    }
                                }
                                else
                                {
                                    // Without a symbol error, a number ending in E can still add a
                                    // warning. Any other number leaves the symbol unmarked.
                                    if (colSoHD.Length > 0)
                                    {
                                        if (colSoHD.Substring(colSoHD.Length - 1).Equals("E"))
                                        {
                                            if (GeneralFunctions.CheckSoLienHDDT(colKyHieu, lhHHoa, colKyHieuMau, colSoHD).Equals("3"))
                                            {
                                                HTKKFile.SetNodeBackGroundYellow(sView, index1 + i - 1, colKyHieuHoaDon - 1, col8);
                                                lstSheetChange.Add(0);
                                            }
                                        }
                                    }
                                }
                            }

                            //SO_HOA_DON
                            if (string.IsNullOrEmpty(colSoHD))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, index1 + i - 1, colSoHoaDon - 1, col6, 0);
                                lstSheetChange.Add(1);
                            }
                            else
                            {
                                // CheckSoHD returns "1" or "2" for the two error messages. Any
                                // other result leaves the number unmarked.
                                err = GeneralFunctions.CheckSoHD(colSoHD, lhHHoa);
                                if (err.Equals("1"))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, index1 + i - 1, colSoHoaDon - 1, col2, 0);
                                    lstSheetChange.Add(1);
                                }
                                else if (err.Equals("2"))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, index1 + i - 1, colSoHoaDon - 1, col4, 0);
                                    lstSheetChange.Add(1);
                                }
                            }

                            //TU_SO_DEN_SO
                            if (string.IsNullOrEmpty(tu) && string.IsNullOrEmpty(den))
                            {
                                // When both ends are empty, both cells are marked. When only one
                                // end is empty, only that end is marked.
                                HTKKFile.SetNodeBackGroundPink(sView, index1 + i - 1, colSoHoaDonTuSo - 1, col6, 0);
                                HTKKFile.SetNodeBackGroundPink(sView, index1 + i - 1, colSoHoaDonDenSo - 1, col6, 0);
                                lstSheetChange.Add(1);
                            }
                            else if (!string.IsNullOrEmpty(tu) && string.IsNullOrEmpty(den))
                            {
                                // A row is checked only when something is entered, so a missing
                                // end here always counts as an error.
                                HTKKFile.SetNodeBackGroundPink(sView, index1 + i - 1, colSoHoaDonDenSo - 1, col6, 0);
                                lstSheetChange.Add(1);
                            }
                            else if (string.IsNullOrEmpty(tu) && !string.IsNullOrEmpty(den))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, index1 + i - 1, colSoHoaDonTuSo - 1, col6, 0);
                                lstSheetChange.Add(1);
                            }
                            else
                            {
                                // The range is accepted when to >= from and to > 0, or when both
                                // are 0. From 10 to 5 is marked, and so is from 5 to 0.
                                if ((ConvertHelpers.ConvertToInt(den, 0) >= ConvertHelpers.ConvertToInt(tu, 0) && ConvertHelpers.ConvertToInt(den, 0) > 0) || (ConvertHelpers.ConvertToInt(den, 0) == 0 && ConvertHelpers.ConvertToInt(tu, 0) == 0))
                                {
                                }
                                else
                                {
                                    // ConvertToInt returns 0 for non-numeric text. Text in both
                                    // ends therefore reads as 0 and 0 and passes.
                                    HTKKFile.SetNodeBackGroundPink(sView, index1 + i - 1, colSoHoaDonTuSo - 1, col5, 0);
                                    HTKKFile.SetNodeBackGroundPink(sView, index1 + i - 1, colSoHoaDonDenSo - 1, col5, 0);
                                    lstSheetChange.Add(1);
                                }
                            }

                            //TRUNG_KHOANG_HOA_DON
                            if (!HTKKFormater.isNullString(tu) && !HTKKFormater.isNullString(den))
                            {
                                // Overlap marks apply only when the helper returned more than one
                                // row index, and only to rows that have both ends filled.
                                if (indexs.Length > 1)
                                {
                                    // The overlap helper returns row indexes as strings. A result
                                    // with one element or none marks nothing.
                                    for (int k = 0; k < indexs.Length; k++)
                                    {
                                        // The returned indexes are zero-based sheet rows. They are
                                        // compared with index1 + i - 1 and converted with
                                        // Convert.ToInt32.
                                        if (index1 + i - 1 == Convert.ToInt32(indexs[k]))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, index1 + i - 1, colSoHoaDonTuSo - 1, col7, 0);
                                            HTKKFile.SetNodeBackGroundPink(sView, index1 + i - 1, colSoHoaDonDenSo - 1, col7, 0);
                                            lstSheetChange.Add(1);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // As on sheet 0, only blocking errors raise the tab. Warnings leave the tab colour
                // to the caller's level.
                for (int k = 0; k < lstSheetChange.Count; k++)
                {
                    if (lstSheetChange[k] == 1)
                    {
                        levelViolent = 2;
                        break;
                    }
                }
                // TabStrip entry 1 is the tab for sheet 1. A clean run resets it to white.
                if (levelViolent == 2)
                {
                    winFpSpread.Sheets[1].FpSpread.TabStrip[1].BackColor = Color.Pink;
                }
                else if (levelViolent == 1)
                {
                    winFpSpread.Sheets[1].FpSpread.TabStrip[1].BackColor = Color.Yellow;
                }
                else
                {
                    winFpSpread.Sheets[1].FpSpread.TabStrip[1].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Same checks as sheet 1, applied to sheet 2. Overlaps are computed per table. Unlike the
        /// other two sheet checks, an exception here is logged and not rethrown.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // The level starts from the caller's value for sheet 2.
            int levelViolent = 0;
            levelWarning.TryGetValue(2, out levelViolent);
            string colBB = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string col1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[31, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string col2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string col4 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[35, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string col5 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[36, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string col6 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string col7 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[40, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            // Same message rows as sheet 1, except that the warning text comes from row 54 instead
            // of row 53.
            string col9 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[54, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            try
            {
                SheetView sView = winFpSpread.Sheets[2];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                // With no sheet 2, the method returns and leaves the tab colour unchanged.
                if (sheetInfo == null)
                    return;

                List<int> lstSheetChange = new List<int>();

                // Unlike Validate_1, the overlap rows are fetched inside this loop, once for each
                // table.
                for (int j = 0; j < sheetInfo.Tables.Count; j++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[j];
                    HTKKCMCDataLocation location = tableInfo.Location;
                    int indexRow = location.DataLocationTemplateRowStart;
                    List<HTKKCMCRowValue> rowsValues = tableInfo.RowsValues;
                    // The helper is called with this table's zero-based start row. It uses
                    // checkTrung rather than the checkTrung_01 used on sheet 1.
                    string[] indexs = GeneralFunctions.checkTrung(winFpSpread, indexRow - 1, "V", "Y", "B", "D", "O", "S", "", false, 3);

                    for (int i = 0; i < rowsValues.Count; i++)
                    {
                        int colKyHieuMauHoaDon = HTKKFile.ColumnLettersToIndex("C");
                        int colHinhThucHoaDon = HTKKFile.ColumnLettersToIndex("D");
                        int colKyHieuHoaDon = HTKKFile.ColumnLettersToIndex("O");
                        int colSoHoaDon = HTKKFile.ColumnLettersToIndex("S");
                        int colSoHoaDonTuSo = HTKKFile.ColumnLettersToIndex("V");
                        int colSoHoaDonDenSo = HTKKFile.ColumnLettersToIndex("Y");

                        string colKyHieuMau = sView.Cells[indexRow + i - 1, colKyHieuMauHoaDon - 1].Text;
                        string colHinhThuc = sView.Cells[indexRow + i - 1, colHinhThucHoaDon - 1].Text;
                        string colKyHieu = sView.Cells[indexRow + i - 1, colKyHieuHoaDon - 1].Text;
                        string colSoHD = sView.Cells[indexRow + i - 1, colSoHoaDon - 1].Text;
                        string tu = sView.Cells[indexRow + i - 1, colSoHoaDonTuSo - 1].Text;
                        string den = sView.Cells[indexRow + i - 1, colSoHoaDonDenSo - 1].Text;
                        string err = "";
                        // Here the category is reset for every row. An unknown or blank code never
                        // carries over from an earlier row.
                        string maHtect = "";

                        HTKKFile.RemoveValidate(sView, indexRow + i - 1, colKyHieuMauHoaDon - 1, false);
                        HTKKFile.RemoveValidate(sView, indexRow + i - 1, colHinhThucHoaDon - 1, false);
                        HTKKFile.RemoveValidate(sView, indexRow + i - 1, colKyHieuHoaDon - 1, false);
                        HTKKFile.RemoveValidate(sView, indexRow + i - 1, colSoHoaDon - 1, false);
                        HTKKFile.RemoveValidate(sView, indexRow + i - 1, colSoHoaDonTuSo - 1, false);
                        HTKKFile.RemoveValidate(sView, indexRow + i - 1, colSoHoaDonDenSo - 1, false);

                        if (!HTKKFormater.isNullString(colKyHieuMau)
                        || !HTKKFormater.isNullString(colHinhThuc)
                        || !HTKKFormater.isNullString(colKyHieu)
                        || !HTKKFormater.isNullString(colSoHD)
                        || ConvertHelpers.ConvertToDouble(tu) != 0
                        || ConvertHelpers.ConvertToDouble(den) != 0)
                        {
                            GeneralFunctions.strMauSoHD_01GTKT = colKyHieuMau;
                            if (string.IsNullOrEmpty(colKyHieuMau))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colKyHieuMauHoaDon - 1, col6, 0);
                                lstSheetChange.Add(1);
                            }
                            if (string.IsNullOrEmpty(colHinhThuc))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colHinhThucHoaDon - 1, col6, 0);
                                lstSheetChange.Add(1);
                            }
                            // The category lookup sits inside the non-empty-symbol branch. A row
                            // with a blank symbol passes an empty category to CheckSoHD below.
                            if (string.IsNullOrEmpty(colKyHieu))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colKyHieuHoaDon - 1, col6, 0);
                                lstSheetChange.Add(1);
                            }
                            else
                            {
                                // The untrimmed C text is the lookup key, as in the other
                                // handlers.
                                string[] arrMaDmThueBvmt = null;
                                // TryGetValue keeps an unknown sample code from throwing. The
                                // category then stays empty for the symbol and number checks.
                                dicDMThueBVMT.TryGetValue(colKyHieuMau, out arrMaDmThueBvmt);
                                if (arrMaDmThueBvmt != null && arrMaDmThueBvmt.Length > 0)
                                    maHtect = arrMaDmThueBvmt[0];
                                // The outcomes match sheet 1: "1" is a format error, and "2" needs
                                // an invoice number ending in upper-case E.
                                err = GeneralFunctions.CheckMauSoHD(colKyHieu, maHtect, colKyHieuMau);
                                if (err.Equals("1"))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colKyHieuHoaDon - 1, col1, 0);
                                    lstSheetChange.Add(1);
                                }
                                else if (err.Equals("2"))
                                {
                                    // An empty number with error code "2" is blocking. It is
                                    // marked with the row-17 message.
                                    if (colSoHD.Length > 0)
                                    {
                                        if (colSoHD.Substring(colSoHD.Length - 1).Equals("E"))
                                        {
                                            if (GeneralFunctions.CheckSoLienHDDT(colKyHieu, maHtect, colKyHieuMau, colSoHD).Equals("3"))
                                            {
                                                HTKKFile.SetNodeBackGroundYellow(sView, indexRow + i - 1, colKyHieuHoaDon - 1, col9);
                                                lstSheetChange.Add(0);
                                            }
                                        }
                                        else
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colKyHieuHoaDon - 1, colBB, 0);
                                            lstSheetChange.Add(1);
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colKyHieuHoaDon - 1, colBB, 0);
                                        lstSheetChange.Add(1);
                                    }
                                }
                                else
                                {
                                    if (colSoHD.Length > 0)
                                    {
                                        if (colSoHD.Substring(colSoHD.Length - 1).Equals("E"))
                                        {
                                            if (GeneralFunctions.CheckSoLienHDDT(colKyHieu, maHtect, colKyHieuMau, colSoHD).Equals("3"))
                                            {
                                                HTKKFile.SetNodeBackGroundYellow(sView, indexRow + i - 1, colKyHieuHoaDon - 1, col9);
                                                lstSheetChange.Add(0);
                                            }
                                        }
                                    }
                                }
                            }
                            // This check runs even when the symbol is empty, using the empty
                            // category in that case.
                            if (string.IsNullOrEmpty(colSoHD))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colSoHoaDon - 1, col6, 0);
                                lstSheetChange.Add(1);
                            }
                            else
                            {
                                // Error "1" is marked with the row-32 message and error "2" with
                                // the row-35 message. Any other result leaves the number unmarked.
                                err = GeneralFunctions.CheckSoHD(colSoHD, maHtect);
                                if (err.Equals("1"))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colSoHoaDon - 1, col2, 0);
                                    lstSheetChange.Add(1);
                                }
                                else if (err.Equals("2"))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colSoHoaDon - 1, col4, 0);
                                    lstSheetChange.Add(1);
                                }
                            }
                            // The missing-end rules are the same as on sheet 1. Only the empty end
                            // or ends are marked.
                            if (string.IsNullOrEmpty(tu) && string.IsNullOrEmpty(den))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colSoHoaDonTuSo - 1, col6, 0);
                                HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colSoHoaDonDenSo - 1, col6, 0);
                                lstSheetChange.Add(1);
                            }
                            else if (!string.IsNullOrEmpty(tu) && string.IsNullOrEmpty(den))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colSoHoaDonDenSo - 1, col6, 0);
                                lstSheetChange.Add(1);
                            }
                            else if (string.IsNullOrEmpty(tu) && !string.IsNullOrEmpty(den))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colSoHoaDonTuSo - 1, col6, 0);
                                lstSheetChange.Add(1);
                            }
                            else
                            {
                                // The range is accepted when to >= from and to > 0, or when both
                                // are 0. From 7 to 3 is marked, and so is from 4 to 0.
                                if ((ConvertHelpers.ConvertToInt(den, 0) >= ConvertHelpers.ConvertToInt(tu, 0) && ConvertHelpers.ConvertToInt(den, 0) > 0) || (ConvertHelpers.ConvertToInt(den, 0) == 0 && ConvertHelpers.ConvertToInt(tu, 0) == 0))
                                {
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colSoHoaDonTuSo - 1, col5, 0);
                                    HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colSoHoaDonDenSo - 1, col5, 0);
                                    lstSheetChange.Add(1);
                                }
                            }
                            // Only rows with both ends present are compared with the overlap
                            // result of their own table.
                            if (!HTKKFormater.isNullString(tu) && !HTKKFormater.isNullString(den))
                            {
                                if (indexs.Length > 1)
                                {
                                    for (int k = 0; k < indexs.Length; k++)
                                    {
                                        if (indexRow + i - 1 == Convert.ToInt32(indexs[k]))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colSoHoaDonTuSo - 1, col7, 0);
                                            HTKKFile.SetNodeBackGroundPink(sView, indexRow + i - 1, colSoHoaDonDenSo - 1, col7, 0);
                                            lstSheetChange.Add(1);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // As on the other sheets, only blocking errors set the level to 2.
                for (int k = 0; k < lstSheetChange.Count; k++)
                {
                    if (lstSheetChange[k] == 1)
                    {
                        levelViolent = 2;
                        break;
                    }
                }
                // TabStrip entry 2 is the tab for sheet 2.
                if (levelViolent == 2)
                {
                    winFpSpread.Sheets[2].FpSpread.TabStrip[2].BackColor = Color.Pink;
                }
                else if (levelViolent == 1)
                {
                    winFpSpread.Sheets[2].FpSpread.TabStrip[2].BackColor = Color.Yellow;
                }
                else
                {
                    winFpSpread.Sheets[2].FpSpread.TabStrip[2].BackColor = Color.White;
                }
            }

            catch (Exception ex)
            {
                // The exception is logged but not rethrown, so isValidDuLieuTK still returns true
                // after a failure here.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Loads the invoice catalogue once and caches it. Each Item's Value is split on "###". The
        /// second field is the key, and the whole array is kept for later lookups. As used in this
        /// class, [0] is the category code, [1] is the value copied into the symbol column, and [2]
        /// is the form column value.
        /// </summary>
        public Dictionary<string, string> GetDMHoaDon(string pathFile)
        {
            // Any failure while loading returns null and leaves both maps untouched.
            try
            {
                // A non-empty cache is returned without rereading the file, so a later call with a
                // different path still gets the first catalogue.
                if (dicDMThueBVMTTmp.Count>0)
                    return dicDMThueBVMTTmp;
                
                // Both maps are built in locals first, so a half-read file never becomes visible
                // to the handlers.
                Dictionary<string, string[]> dicDMThueBVMT1 = new Dictionary<string, string[]>();
                Dictionary<string, string> dicDMThueBVMTTmp1 = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();//Danh muc hoa don
                // With XmlResolver set to null, the document is loaded without resolving external
                // resources such as DTDs.
                doc.XmlResolver = null;
                doc.Load(pathFile);
                // GetElementsByTagName finds Item elements at any depth in the document.
                XmlNodeList list = doc.GetElementsByTagName("Item");
                foreach (XmlNode node in list)
                {
                    // An Item without a Value attribute makes this line throw a
                    // NullReferenceException, so the whole load returns null.
                    string value = node.Attributes["Value"].Value;
                    // "###" has no special meaning in a regular expression, so this splits on the
                    // literal text.
                    string[] arr = Regex.Split(value, "###");
                    // The second field is required. A Value with no "###" has a single field and
                    // throws IndexOutOfRangeException. For p###q###r, both ma and ten are q.
                    string ma = arr[1];
                    string ten = arr[1];

                    // Add throws on a repeated key, so a catalogue listing the same second field
                    // twice fails to load.
                    dicDMThueBVMTTmp1.Add(ma, ten);
                    dicDMThueBVMT1.Add(ma, arr);
                }
                // Both maps are built in locals and assigned only after every Item parses. A
                // duplicate key or a short Value throws before this point, which leaves the
                // previous maps in place and returns null.
                dicDMThueBVMT = dicDMThueBVMT1;
                dicDMThueBVMTTmp = dicDMThueBVMTTmp1;
                // The key-to-key map is returned. Callers that need the other fields go through
                // dicDMThueBVMT instead.
                return dicDMThueBVMTTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // After a failed first load the cache is still empty, so the next call tries the
                // file again.
                return null;
            }
        }

        /// <summary>
        /// Fixed, cached map from form number to its letter: 1 to T, 2 to P, 3 to E.
        /// </summary>
        public Dictionary<string, string> GetHTHoaDon()
        {
            try
            {
                // The cached instance itself is returned, so a caller that changes the returned
                // dictionary changes the cache.
                if (dicHTHoaDon.Count > 0)
                    return dicHTHoaDon;

                Dictionary<string, string> dicHTHoaDon1 = new Dictionary<string, string>();
                //Hinh thuc hoa don
                dicHTHoaDon1.Add("1", "T");
                dicHTHoaDon1.Add("2", "P");
                dicHTHoaDon1.Add("3", "E");
                // The field is assigned only after all three entries are added.
                dicHTHoaDon = dicHTHoaDon1;
                return dicHTHoaDon1;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Applies the same normalisation as a manual edit to imported cells on sheets 1 and 2.
        /// Sheet 0 is not processed here.
        /// </summary>
        public void CellFormatImport(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int sheetIndex, long iRow, long iCol)
        {
            try
            {               
                // The row and column are one-based, as in the edit events. Sheet indexes other
                // than 1 and 2 do nothing.
                if (sheetIndex == 1)
                {
                    this.CellChange_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
                }
                if (sheetIndex == 2)
                {
                    this.CellChange_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
                }
            }
            catch (Exception ex)
            {
                // CellChange_1 and CellChange_2 log and rethrow, so one failure is logged there
                // and again here. It is not passed on to the caller of CellFormatImport.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// actionType 2 clears and locks both row-14 boxes. actionType 1 defaults to B and unlocks
        /// both. Other values change nothing.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                //sheet1                
                int col1 = HTKKFile.ColumnLettersToIndex("B");
                int col2 = HTKKFile.ColumnLettersToIndex("G");
                // Row 14 is one-based, the same row that other methods address as index 13.
                int row1 = 14;
                // Both boxes are cleared and then locked, so the user cannot pick either one until
                // a later call unlocks them.
                if (actionType == 2)
                {
                    winFpSpread.Sheets[0].Cells[row1 - 1, col1 - 1].Value = false;
                    winFpSpread.Sheets[0].Cells[row1 - 1, col2 - 1].Value = false;
                    winFpSpread.Sheets[0].Cells[row1 - 1, col1 - 1].Locked = true;
                    winFpSpread.Sheets[0].Cells[row1 - 1, col2 - 1].Locked = true;
                }
                else if (actionType == 1)
                {
                    // G is cleared before B is set, so the two boxes are never ticked together at
                    // the end of this branch.
                    winFpSpread.Sheets[0].Cells[row1 - 1, col2 - 1].Value = false;
                    winFpSpread.Sheets[0].Cells[row1 - 1, col1 - 1].Value = true;
                    winFpSpread.Sheets[0].Cells[row1 - 1, col1 - 1].Locked = false;
                    winFpSpread.Sheets[0].Cells[row1 - 1, col2 - 1].Locked = false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// actionType 2 clears both boxes and actionType 1 checks G. In every case, including other
        /// values, both boxes end up locked.
        /// </summary>
        public void Refresh_2(FpSpread winFpSpread, int actionType)
        {
            try
            {
                //sheet1                
                int col1 = HTKKFile.ColumnLettersToIndex("B");
                int col2 = HTKKFile.ColumnLettersToIndex("G");
                int row1 = 14;
                // Only the values depend on actionType. The locking after this if/else always
                // runs.
                if (actionType == 2)
                {
                    winFpSpread.Sheets[0].Cells[row1 - 1, col2 - 1].Value = false;
                    winFpSpread.Sheets[0].Cells[row1 - 1, col1 - 1].Value = false;
                }
                else if (actionType == 1)
                {
                    winFpSpread.Sheets[0].Cells[row1 - 1, col2 - 1].Value = true;
                    winFpSpread.Sheets[0].Cells[row1 - 1, col1 - 1].Value = false;
                }
                // Because both boxes are locked here, the user cannot change them. AutoBindData_0
                // and Refresh_1 with actionType 1 unlock them again.
                winFpSpread.Sheets[0].Cells[row1 - 1, col1 - 1].Locked = true;
                winFpSpread.Sheets[0].Cells[row1 - 1, col2 - 1].Locked = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Pre-fills sheet 0 of a new declaration with each invoice type's closing stock
        /// (tonCuoiKy) from the previous period's saved file. It returns without change when no
        /// previous-period name is produced or no matching file exists under the taxpayer's folder.
        /// </summary>
        private void LayGiaTriTonKyTruoc(SheetView sViewTK, HTKKPeriodInfo periodInfo, HTKKHeaderInfo headerInfo, HTKKCMCToKhaiInfo tokhaiInfo)
        {
            try
            {
                // The previous period's file name comes from the period and the declaration info.
                // An empty result means no previous period is looked for.
                string fileName = GeneralFunctions.GetPreperiodFileName_Quy(periodInfo, tokhaiInfo);
                if (string.IsNullOrEmpty(fileName))
                    return;

                // The search folder is the data-files folder joined with the taxpayer's mst.
                string path = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                DirectoryInfo dirInfo = new DirectoryInfo(path);
                bool isExistsDocumentXml = false;

                // GetFiles throws when the taxpayer folder does not exist. That exception is
                // logged, rethrown, and rethrown again by AutoBindData_0.
                FileInfo[] fileInfos = dirInfo.GetFiles();
                if (fileInfos.Length > 0)
                {
                    foreach (FileInfo f in fileInfos)
                    {
                        // The match is a substring of the file name, and the first file found
                        // wins. The XML actually loaded below is always "<fileName>.xml" in the
                        // same folder.
                        if (f.Name.Contains(fileName))
                        {
                            isExistsDocumentXml = true;
                            break;
                        }
                    }
                }
                //thay doi de lay data tu file tk
                if (!isExistsDocumentXml)
                    return;

                //lay ton ky truoc
                isExistsDlKyTruoc = true;
                // Carried rows always go into the first table of sheet 0.
                HTKKCMCSheetInfo sheetInfo = tokhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo sTableInfo = sheetInfo.Tables[0];
                // These five paths select the XML columns to read. GetRowDataValueInXml removes
                // paths from this list as it finds them, so the list is not reused after the call.
                List<string> sLstStrCellPath = new List<string>()
                { "maHoaDon",
                   "kHieuMauHDon",
                   "tenHDon", 
                   "hinhThucHDon",
                   "tonCuoiKy"
                };

                // If the exact .xml file is missing, for example when only a differently named
                // file contained fileName, loading fails inside GetRowDataValueInXml. It then
                // returns an empty list and no rows are inserted.
                rowValues = GetRowDataValueInXml(string.Format("{0}\\{1}.xml", path, fileName), sTableInfo, sLstStrCellPath);
                int rowLength = rowValues.Count;
                // rowCount is the one-based template row. As a zero-based index it points at the
                // row just below the template.
                int rowCount = sTableInfo.Location.DataLocationTemplateRowStart;
                for (int j = 0; j < rowLength; j++)
                {
                    // Each carried row is inserted at the template start row and copies the
                    // formatting of the row above it. The table model gets a matching default row,
                    // so sheet rows and RowsValues stay the same length.
                    sViewTK.Rows.Add(rowCount, 1);
                    // With -1 as the column arguments, whole rows are copied: one row from
                    // zero-based rowCount - 1 (the template) to rowCount. Every inserted row is
                    // therefore a copy of the template row.
                    sViewTK.CopyRange(rowCount - 1, -1, rowCount, -1, 1, -1, false);
                    // One default model row is added for each inserted sheet row, so Validate_0
                    // reads the same number of rows as the sheet shows.
                    sTableInfo.addNewDefaultRow(j + 1);
                }
                // Static cells below the table (report date, signer names) move down by the number
                // of inserted rows. Without this step, the path lookups in Validate_0 would
                // read the wrong cells.
                sheetInfo.IncrementStaticCell(rowCount, rowLength);
                // Data filling starts on the template row itself. With a template at one-based row
                // 20 and 2 carried rows, data goes to zero-based rows 19 and 20, and row 21 is
                // left empty with B set to 3.
                int idxRow = rowCount - 1;

                for (int i = 0; i < rowValues.Count; i++)
                {
                    // Rows are numbered from 1 in column B. After the loop, the row that follows
                    // the inserted block gets the next number. With 3 carried rows, B reads 1, 2,
                    // 3 and then 4.
                    sViewTK.Cells[idxRow + i, HTKKFile.ColumnLettersToIndex("B") - 1].Text = (i + 1).ToString();
                    sViewTK.Cells[idxRow + i, HTKKFile.ColumnLettersToIndex("C") - 1].Text = rowValues[i]["maHoaDon"];
                    sViewTK.Cells[idxRow + i, HTKKFile.ColumnLettersToIndex("D") - 1].Text = rowValues[i]["tenHDon"];
                    sViewTK.Cells[idxRow + i, HTKKFile.ColumnLettersToIndex("E") - 1].Text = rowValues[i]["kHieuMauHDon"];
                    sViewTK.Cells[idxRow + i, HTKKFile.ColumnLettersToIndex("F") - 1].Text = rowValues[i]["hinhThucHDon"];
                    // The carried closing stock goes into G as a number via Value. The other
                    // columns are set as text.
                    sViewTK.Cells[idxRow + i, HTKKFile.ColumnLettersToIndex("G") - 1].Value = ConvertHelpers.ConvertToDouble(rowValues[i]["tonCuoiKy"]);

                    Row row = sViewTK.Rows[idxRow + i];
                    // Preferred height is the height the row's content needs. A row of 30 with a
                    // preferred height of 33 is kept, while a preferred height of 40 resizes it to
                    // 40.
                    float height = row.GetPreferredHeight();
                    // The height is reset only when it differs from the preferred height by more
                    // than 5 points. This avoids resizing rows that are already close enough.
                    if ((row.Height < (height - 5)) || (row.Height > (height + 5)))
                        row.Height = height;
                }

                // The empty row after the carried block is numbered so that new entries continue
                // the sequence.
                sViewTK.Cells[idxRow + rowValues.Count, HTKKFile.ColumnLettersToIndex("B") - 1].Text = (rowValues.Count + 1).ToString();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The exception is logged and rethrown to AutoBindData_0, which logs and rethrows
                // it again.
                throw ex;
            }
        }
        /// <summary>
        /// Reads the previous period's declaration XML and returns one dictionary per data row of
        /// the section whose TableName matches, holding only the requested paths. Rows whose
        /// tonCuoiKy is exactly "0" are dropped, so only invoice types with stock left over are
        /// carried forward. Any failure is logged and whatever rows were collected so far are
        /// returned.
        /// </summary>
        private List<Dictionary<string, string>> GetRowDataValueInXml(string filename, HTKKCMCTableInfo tableInfo, List<string> lstCellPath)
        {
            // The list is created before the try block, so the catch can return the rows already
            // added.
            List<Dictionary<string, string>> rowDatas = new List<Dictionary<string, string>>();
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                // With XmlResolver null, external resources referenced by the file are not
                // resolved.
                xmlDoc.Load(filename);
                // Only the first Section whose TableName matches is used. If none matches, xNode
                // is null, the next line throws, and an empty list is returned.
                XmlNode xNode = xmlDoc.SelectSingleNode("Sections/Section[@TableName='" + tableInfo.TableName + "']");
                // Cells are taken in document order, and that order fixes each field's position.
                XmlNodeList cellInfos = xNode.SelectNodes("RowInfo/Cell");
                // Maps each field position to the path name it carries, only for the wanted paths.
                Dictionary<int, string> dicPos = new Dictionary<int, string>();
                // RowInfo lists the columns in the same order as the "###"-separated fields of
                // each RowData. The position of a Cell here is therefore the index of its value in
                // every row. For example, Paths (x, maHoaDon, y) give dicPos {1: "maHoaDon"}.
                for (int i = 0; i < cellInfos.Count; i++)
                {
                    // A Cell without a Path attribute throws here, and the rows collected so far
                    // (none at this point) are returned.
                    string path = cellInfos[i].Attributes["Path"].Value;
                    if (lstCellPath.Contains(path))
                    {
                        // Positions come from the loop index, so each one is added at most once.
                        dicPos.Add(i, path);
                    }
                    // The caller's list is consumed as paths are found, so the scan can stop once
                    // every wanted path has been located. A caller that reuses the list afterwards
                    // will find it shorter or empty.
                    lstCellPath.Remove(path);
                    // The scan stops early once all wanted paths are found. Cells after that point
                    // are never looked at.
                    if (lstCellPath.Count == 0)
                    {
                        break;
                    }
                }

                //Khong tim thay Path tuong ung nao trong RowInfo
                if (dicPos.Count == 0)
                    return rowDatas;

                // Each RowData element holds one row as "###"-separated text in the same column
                // order as RowInfo.
                XmlNodeList rowDatasNode = xNode.SelectNodes("RowData");
                //Thuc hien khoi tao ban ghi
                for (int i = 0; i < rowDatasNode.Count; i++)
                {
                    //Tao rowData
                    Dictionary<string, string> row = new Dictionary<string, string>();
                    //Tac phan cach du lieu
                    string Delimiter = "###";
                    //Tach cac tri cah rowData thanh mang
                    string[] rowData = ConvertHelpers.ConvertToString(rowDatasNode[i].InnerXml).Split(new string[] { Delimiter }, StringSplitOptions.None);
                    // Fields at positions not in dicPos are skipped. A RowData with fewer fields
                    // than a wanted position simply lacks that key.
                    for (int index = 0; index < rowData.Length; index++)
                    {
                        if (dicPos.ContainsKey(index))
                            row.Add(dicPos[index], rowData[index]);
                    }
                    // A row without a tonCuoiKy field throws KeyNotFoundException, which ends the
                    // read and returns the earlier rows. Only the exact text "0" is dropped, so
                    // "0.0" or " 0" is kept.
                    if(!row["tonCuoiKy"].Equals("0"))
                        rowDatas.Add(row);
                }
                // The rows are returned in RowData document order, which is the order they are
                // inserted into sheet 0.
                return rowDatas;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // On any failure, the rows added before the error are returned rather than an
                // empty list.
                return rowDatas;
            }
        }
    }
}
