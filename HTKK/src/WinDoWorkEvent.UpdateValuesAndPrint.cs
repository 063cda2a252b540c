/*
 * Reads the values entered in a tax-form spreadsheet back into the declaration model, reformats
 * date cells, and works out which sheets hold data. It then builds the barcode strings and opens
 * the print-options form. UpdateObjectValue walks every sheet, copying cell text into the static
 * cells and table rows of WinSettings.ToKhaiInfo. It resets and then sets each sheet's CoDuLieu
 * flag, and deletes untouched table rows and tables from both the model and the grid.
 * WinDoWorkPrint reads those CoDuLieu flags to choose which sheet barcodes go into the per-sheet
 * dictionary. CheckFormatDateOnChange normalises a typed dd/MM/yyyy string and shows a message
 * dialog when the date is not valid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Business;
using System.Reflection;
using System.Windows.Forms;

namespace HTKK
{
    public partial class WinDoWorkEvent
    {
        /// <summary>
        /// Update Objectvalue
        /// </summary>
        /// <param name="winFpSpread"></param>
        public static void UpdateObjectValue(FpSpread winFpSpread, Dictionary<int, int> levelWarning)
        {
            // Sheet index i is used for both WinSettings.ToKhaiInfo.SheetInfos and
            // winFpSpread.Sheets, so the two lists must line up one to one. Any exception ends the
            // whole pass and is only logged, so sheets already processed keep their updated values
            // and flags.
            try
            {
                // Each sheet is handled fully, static cells first and then its tables, before the
                // next sheet starts.
                for (int i = 0; i < WinSettings.ToKhaiInfo.SheetInfos.Count; i++)
                {
                    HTKKCMCSheetInfo sheetInfo = WinSettings.ToKhaiInfo.SheetInfos[i];
                    if (sheetInfo != null)
                    {
                        // The flag is cleared first and set back to true only when some cell below
                        // differs from its default, so it describes the current grid content and
                        // not an earlier run.
                        WinSettings.ToKhaiInfo.SheetInfos[i].CoDuLieu = false;
                        List<HTKKCMCCellInfo> lstCellInfo = sheetInfo.StaticCells;
                        for (int m = 0; m < lstCellInfo.Count; m++)
                        {
                            HTKKCMCCellInfo cell = lstCellInfo[m];
                            // RowIndex and ColIndex in the template are 1-based, which is why
                            // every grid access below subtracts 1. Cells beyond the used area of
                            // the sheet are skipped entirely: they keep their old Value and are
                            // not checked in the switch that copies shared fields.
                            if (cell.CellTemplate.RowIndex <= winFpSpread.Sheets[i].NonEmptyRowCount && cell.CellTemplate.ColIndex <= winFpSpread.Sheets[i].NonEmptyColumnCount)
                            {
                                // Date cells of control types 14, 104 and 109 are reformatted and
                                // written back before the value is read, so cell.Value gets the
                                // reformatted text. This runs whether or not the row is visible.
                                if (cell.Controltype == "14")
                                {
                                    string value14 = CheckFormatDdmmyyyy(winFpSpread, i, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1, levelWarning, -1);
                                    winFpSpread.Sheets[i].Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Text = value14;
                                }
                                if (cell.Controltype == "104")
                                {
                                    string value104 = CheckFormatDdmm(winFpSpread, i, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1, levelWarning);
                                    winFpSpread.Sheets[i].Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Text = value104;
                                }
                                if (cell.Controltype == "109")
                                {
                                    string value109 = CheckFormatYyyy(winFpSpread, i, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1, levelWarning);
                                    winFpSpread.Sheets[i].Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Text = value109;
                                }
                                // The value is read after the date reformatting above, so date
                                // cells store the text those checks wrote back into the grid.
                                cell.Value = ConvertHelpers.ConvertCellValueToText(winFpSpread.Sheets[i], cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1);
                                // Only cells on visible rows can mark the sheet as having data;
                                // hidden rows still get their Value refreshed above.
                                if (winFpSpread.Sheets[i].Rows[cell.CellTemplate.RowIndex - 1].Visible)
                                {
                                    //Case 0415D, 0415m
                                    if (
                                         cell.Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct2" ||
                                         cell.Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct40/ct2" ||
                                         cell.Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct43/ct2" ||
                                         cell.Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct43/ct3" ||
                                         cell.Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct3"
                                       )
                                    {
                                    }
                                    else if (cell.Controltype == "16")
                                    {
                                        // Numeric cells count as data only when strictly positive,
                                        // so a value of -5 or 0 does not set the flag here, unlike
                                        // table header cells below, which use a non-zero test.
                                        if (ConvertHelpers.ConvertToDouble(cell.Value) > 0)
                                            WinSettings.ToKhaiInfo.SheetInfos[i].CoDuLieu = true;
                                    }
                                    else if (cell.Controltype == "2")
                                    {
                                        //Case 0415D Chỉ Float Encode=0 
                                        //Mặc định là True cho Encode=0
                                        if ((WinSettings.MenuID == "44" || WinSettings.MenuID == "42") && cell.Encode == "0")
                                        {
                                        }
                                        else
                                        {
                                            // A checkbox counts as data when its boolean state
                                            // differs from its default, or, with no default, when
                                            // it is checked. For example, default "True" and an
                                            // unchecked cell sets the flag.
                                            if ((!HTKKFormater.isNullString(cell.DefaultValue) && ConvertHelpers.ConvertToBool(cell.DefaultValue) != ConvertHelpers.ConvertToBool(cell.Value))
                                                || (HTKKFormater.isNullString(cell.DefaultValue) && ConvertHelpers.ConvertToBool(cell.Value)))
                                                WinSettings.ToKhaiInfo.SheetInfos[i].CoDuLieu = true;
                                        }
                                    }
                                    else if (cell.Controltype == "14")
                                    {
                                        // In this visible-row chain, date cells of types 14, 104
                                        // and 109 are formatted a second time and never set
                                        // CoDuLieu. Type 15 cells are likewise never treated as
                                        // data.
                                        string value14 = CheckFormatDdmmyyyy(winFpSpread, i, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1, levelWarning, -1);
                                        winFpSpread.Sheets[i].Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Text = value14;
                                    }
                                    else if (cell.Controltype == "104")
                                    {
                                        string value104 = CheckFormatDdmm(winFpSpread, i, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1, levelWarning);
                                        winFpSpread.Sheets[i].Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Text = value104;
                                    }
                                    else if (cell.Controltype == "109")
                                    {
                                        string value109 = CheckFormatYyyy(winFpSpread, i, cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1, levelWarning);
                                        winFpSpread.Sheets[i].Cells[cell.CellTemplate.RowIndex - 1, cell.CellTemplate.ColIndex - 1].Text = value109;
                                    }
                                    else if (cell.Controltype != "15")
                                    {
                                        //Case 03 - 03_2A_TNDN & 03_2B_TNDN
                                        if (WinSettings.MenuID == "03" && cell.CellTemplate.ColIndex == 3 && "03_2A_TNDN;03_2B_TNDN".IndexOf(WinSettings.ToKhaiInfo.SheetInfos[i].DataFile) > -1)
                                        {
                                            //Neu Sheet 03_2A_TNDN, 03_2B_TNDN  hien thi co so thue GTGT do thu phi nop 
                                            //thi dieu kiện cập nhật lại #counter != 0 --> CoDuLieu != True
                                            continue;
                                        }
                                        else if ((!HTKKFormater.isNullString(cell.DefaultValue) && !cell.DefaultValue.Equals(cell.Value))
                                            || (HTKKFormater.isNullString(cell.DefaultValue) && !HTKKFormater.isNullString(cell.Value)))
                                        {
                                            // Any other cell counts as data when its text differs
                                            // from a non-empty default, or when it is non-empty
                                            // and has no default. Under menu 03, column 3 of the
                                            // sheets whose DataFile is found in
                                            // "03_2A_TNDN;03_2B_TNDN" jumps to the next cell
                                            // through continue, so that cell also skips the
                                            // shared-field switch below.
                                            WinSettings.ToKhaiInfo.SheetInfos[i].CoDuLieu = true;
                                        }
                                    }
                                }

                                // Copies signer, tax agent and taxpayer contact fields into the
                                // shared WinSettings.TTinChung object, which other code can read
                                // after this pass. Paths that match no case are ignored.
                                switch (cell.Path)
                                {
                                    // Two paths, with and without the TKhaiThue segment, both feed
                                    // ngayKy (and likewise nguoiKy below). If a form has both, the
                                    // one met later in StaticCells wins.
                                    case "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy":
                                        WinSettings.TTinChung.ngayKy = cell.Value;
                                        break;
                                    case "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/nguoiKy":
                                        WinSettings.TTinChung.nguoiKy = cell.Value;
                                        break;
                                    case "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/tenNVienDLyThue":
                                        WinSettings.TTinChung.tenNVienDLyThue = cell.Value;
                                        break;
                                    case "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/DLyThue/NVienDLy/cchiHNghe":
                                        WinSettings.TTinChung.cchiHNghe = cell.Value;
                                        break;
                                    case "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/ngayKy":
                                        WinSettings.TTinChung.ngayKy = cell.Value;
                                        break;
                                    case "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/nguoiKy":
                                        WinSettings.TTinChung.nguoiKy = cell.Value;
                                        break;
                                    case "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/phuongXa":
                                        WinSettings.TTinChung.phuongXa = cell.Value;
                                        break;
                                    case "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/dchiNNT":
                                        WinSettings.TTinChung.dchiNNT = cell.Value;
                                        break;
                                    case "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/maHuyenNNT":
                                        WinSettings.TTinChung.maHuyenNNT = cell.Value;
                                        break;
                                    case "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/tenHuyenNNT":
                                        WinSettings.TTinChung.tenHuyenNNT = cell.Value;
                                        break;
                                    case "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/maTinhNNT":
                                        WinSettings.TTinChung.maTinhNNT = cell.Value;
                                        break;
                                    case "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/tenTinhNNT":
                                        WinSettings.TTinChung.tenTinhNNT = cell.Value;
                                        break;
                                    case "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/dthoaiNNT":
                                        WinSettings.TTinChung.dthoaiNNT = cell.Value;
                                        break;
                                    case "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/faxNNT":
                                        WinSettings.TTinChung.faxNNT = cell.Value;
                                        break;
                                    case "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/emailNNT":
                                        WinSettings.TTinChung.emailNNT = cell.Value;
                                        break;
                                }
                            }
                        }
                        // The list is processed in place: tables and rows removed below are taken
                        // out of this same list.
                        List<HTKKCMCTableInfo> tables = sheetInfo.Tables;
                    // Jumping back to this label restarts the table loop at m = 0. This is needed
                    // because RemoveTable shifts the indexes of the tables after the removed one.
                    ReStartBidding:
                        for (int m = 0; m < tables.Count; m++)
                        {
                            // Stays true only while no header or footer cell of this table differs
                            // from its default. It is one of the conditions for deleting the whole
                            // table below.
                            bool BoHDHT = true;
                            HTKKCMCTableInfo table = tables[m];
                            // Header cells are read using their control type, and the result is
                            // stored in each static cell's Value before the data checks run.
                            if (table.Header.Length > 0)
                            {
                                for (int j = 0; j < table.Header.StaticCells.Count; j++)
                                {
                                    table.Header.StaticCells[j].Value = ConvertHelpers.ConvertCellValueToTextWithControlType(winFpSpread.Sheets[i], table.Header.StaticCells[j].CellTemplate.RowIndex - 1, table.Header.StaticCells[j].CellTemplate.ColIndex - 1, table.Header.StaticCells[j].Controltype);
                                    if (table.Header.StaticCells[j].CellTemplate.ColIndex == 2)
                                    {
                                        //ignore Column STT
                                    }
                                    else if (table.Header.StaticCells[j].Controltype == "16")
                                    {
                                        // Header numbers count as data when non-zero, so negative
                                        // amounts also mark the sheet.
                                        if (ConvertHelpers.ConvertToDouble(table.Header.StaticCells[j].Value) != 0)
                                        {
                                            WinSettings.ToKhaiInfo.SheetInfos[i].CoDuLieu = true;
                                            BoHDHT = false;
                                        }
                                    }
                                    else if (table.Header.StaticCells[j].Controltype == "2")
                                    {
                                        // Same checkbox rule as for the sheet's static cells:
                                        // differs from the default, or is checked when there is no
                                        // default.
                                        if ((!HTKKFormater.isNullString(table.Header.StaticCells[j].DefaultValue) && ConvertHelpers.ConvertToBool(table.Header.StaticCells[j].DefaultValue) != ConvertHelpers.ConvertToBool(table.Header.StaticCells[j].Value))
                                            || (HTKKFormater.isNullString(table.Header.StaticCells[j].DefaultValue) && ConvertHelpers.ConvertToBool(table.Header.StaticCells[j].Value)))
                                        {
                                            WinSettings.ToKhaiInfo.SheetInfos[i].CoDuLieu = true;
                                            BoHDHT = false;
                                        }
                                    }
                                    else if (table.Header.StaticCells[j].Controltype == "14")
                                    {
                                        string value14 = CheckFormatDdmmyyyy(winFpSpread, i, table.Header.StaticCells[j].CellTemplate.RowIndex - 1, table.Header.StaticCells[j].CellTemplate.ColIndex - 1, levelWarning, -1);
                                        winFpSpread.Sheets[i].Cells[table.Header.StaticCells[j].CellTemplate.RowIndex - 1, table.Header.StaticCells[j].CellTemplate.ColIndex - 1].Text = value14;

                                        // After reformatting, a header date counts as data under
                                        // the plain text-versus-default rule, just like the
                                        // generic branch at the end of this chain.
                                        if ((!HTKKFormater.isNullString(table.Header.StaticCells[j].DefaultValue) && !table.Header.StaticCells[j].DefaultValue.Equals(table.Header.StaticCells[j].Value))
                                            || (HTKKFormater.isNullString(table.Header.StaticCells[j].DefaultValue) && !HTKKFormater.isNullString(table.Header.StaticCells[j].Value)))
                                        {
                                            WinSettings.ToKhaiInfo.SheetInfos[i].CoDuLieu = true;
                                            BoHDHT = false;
                                        }


                                    }
                                    else if (table.Header.StaticCells[j].Controltype == "104")
                                    {
                                        string value104 = CheckFormatDdmm(winFpSpread, i, table.Header.StaticCells[j].CellTemplate.RowIndex - 1, table.Header.StaticCells[j].CellTemplate.ColIndex - 1, levelWarning);
                                        winFpSpread.Sheets[i].Cells[table.Header.StaticCells[j].CellTemplate.RowIndex - 1, table.Header.StaticCells[j].CellTemplate.ColIndex - 1].Text = value104;

                                        if ((!HTKKFormater.isNullString(table.Header.StaticCells[j].DefaultValue) && !table.Header.StaticCells[j].DefaultValue.Equals(table.Header.StaticCells[j].Value))
                                            || (HTKKFormater.isNullString(table.Header.StaticCells[j].DefaultValue) && !HTKKFormater.isNullString(table.Header.StaticCells[j].Value)))
                                        {
                                            WinSettings.ToKhaiInfo.SheetInfos[i].CoDuLieu = true;
                                            BoHDHT = false;
                                        }
                                    }
                                    else if (table.Header.StaticCells[j].Controltype == "109")
                                    {
                                        string value109 = CheckFormatYyyy(winFpSpread, i, table.Header.StaticCells[j].CellTemplate.RowIndex - 1, table.Header.StaticCells[j].CellTemplate.ColIndex - 1, levelWarning);
                                        winFpSpread.Sheets[i].Cells[table.Header.StaticCells[j].CellTemplate.RowIndex - 1, table.Header.StaticCells[j].CellTemplate.ColIndex - 1].Text = value109;

                                        if ((!HTKKFormater.isNullString(table.Header.StaticCells[j].DefaultValue) && !table.Header.StaticCells[j].DefaultValue.Equals(table.Header.StaticCells[j].Value))
                                            || (HTKKFormater.isNullString(table.Header.StaticCells[j].DefaultValue) && !HTKKFormater.isNullString(table.Header.StaticCells[j].Value)))
                                        {
                                            WinSettings.ToKhaiInfo.SheetInfos[i].CoDuLieu = true;
                                            BoHDHT = false;
                                        }
                                    }
                                    else if ((!HTKKFormater.isNullString(table.Header.StaticCells[j].DefaultValue) && !table.Header.StaticCells[j].DefaultValue.Equals(table.Header.StaticCells[j].Value))
                                        || (HTKKFormater.isNullString(table.Header.StaticCells[j].DefaultValue) && !HTKKFormater.isNullString(table.Header.StaticCells[j].Value)))
                                    {
                                        WinSettings.ToKhaiInfo.SheetInfos[i].CoDuLieu = true;
                                        BoHDHT = false;
                                    }
                                }
                            }
                            // Footer cells apply the generic text rule to every control type,
                            // including numbers and checkboxes, and do not skip column 2 as the
                            // header does.
                            if (table.Footer.Length > 0)
                            {
                                for (int j = 0; j < table.Footer.StaticCells.Count; j++)
                                {
                                    // The value is read before the date reformatting just below
                                    // it, so a footer date's stored Value is the text as it was
                                    // before the check rewrote the grid.
                                    table.Footer.StaticCells[j].Value = ConvertHelpers.ConvertCellValueToTextWithControlType(winFpSpread.Sheets[i], table.Footer.StaticCells[j].CellTemplate.RowIndex - 1, table.Footer.StaticCells[j].CellTemplate.ColIndex - 1, table.Footer.StaticCells[j].Controltype);
                                    if (table.Footer.StaticCells[j].Controltype == "14")
                                    {
                                        string value14 = CheckFormatDdmmyyyy(winFpSpread, i, table.Footer.StaticCells[j].CellTemplate.RowIndex - 1, table.Footer.StaticCells[j].CellTemplate.ColIndex - 1, levelWarning, -1);
                                        winFpSpread.Sheets[i].Cells[table.Footer.StaticCells[j].CellTemplate.RowIndex - 1, table.Footer.StaticCells[j].CellTemplate.ColIndex - 1].Text = value14;
                                    }
                                    if (table.Footer.StaticCells[j].Controltype == "104")
                                    {
                                        string value104 = CheckFormatDdmm(winFpSpread, i, table.Footer.StaticCells[j].CellTemplate.RowIndex - 1, table.Footer.StaticCells[j].CellTemplate.ColIndex - 1, levelWarning);
                                        winFpSpread.Sheets[i].Cells[table.Footer.StaticCells[j].CellTemplate.RowIndex - 1, table.Footer.StaticCells[j].CellTemplate.ColIndex - 1].Text = value104;
                                    }
                                    if (table.Footer.StaticCells[j].Controltype == "109")
                                    {
                                        string value109 = CheckFormatYyyy(winFpSpread, i, table.Footer.StaticCells[j].CellTemplate.RowIndex - 1, table.Footer.StaticCells[j].CellTemplate.ColIndex - 1, levelWarning);
                                        winFpSpread.Sheets[i].Cells[table.Footer.StaticCells[j].CellTemplate.RowIndex - 1, table.Footer.StaticCells[j].CellTemplate.ColIndex - 1].Text = value109;
                                    }

                                    if ((!HTKKFormater.isNullString(table.Footer.StaticCells[j].DefaultValue) && !table.Footer.StaticCells[j].DefaultValue.Equals(table.Footer.StaticCells[j].Value))
                                        || (HTKKFormater.isNullString(table.Footer.StaticCells[j].DefaultValue) && !HTKKFormater.isNullString(table.Footer.StaticCells[j].Value)))
                                    {
                                        WinSettings.ToKhaiInfo.SheetInfos[i].CoDuLieu = true;
                                        BoHDHT = false;
                                    }
                                }
                            }

                            // A table with header cells but no row-cell definitions is deleted
                            // from the grid and the model when nothing in its header or footer was
                            // changed. Table "1" is never removed. After reindexing the sheet
                            // template, the scan starts again from the first table.
                            if (table.Header.StaticCells.Count > 0 && table.RowsInfo.Cells.Count == 0 && BoHDHT == true && tables[m].TableID != "1")               //delete table header
                            {
                                WinSpreadProcess.RemoveTable(winFpSpread.Sheets[i], m, sheetInfo);
                                WinSpreadProcess.fpSpReindexingSheetTemplate(winFpSpread.Sheets[i], sheetInfo);
                                goto ReStartBidding;
                            }

                            HTKKCMCRowInfo rowsInfo = table.RowsInfo;
                            Cell cell = null;
                            // Each entry of RowsValues maps to grid row
                            // DataLocationTemplateRowStart + j - 1 (0-based). For example, start
                            // 10 and j = 2 give grid row 11.
                            for (int j = 0; j < table.RowsValues.Count; j++)
                            {
                                bool ignore = true;
                                HTKKCMCRowValue currRow = table.RowsValues[j];
                                // The count is taken once per row. Positions past the number of
                                // cell definitions in RowsInfo are skipped, so extra stored values
                                // are left untouched.
                                int currRowCount = currRow.RowValue.Count;
                                for (int k = 0; k < currRowCount; k++)
                                {
                                    List<string> cells = currRow.RowValue;
                                    int countCells = table.RowsInfo.Cells.Count;
                                    if (k >= countCells)
                                        continue;

                                    // Positions past the used area of the grid are skipped and
                                    // keep their previous stored text.
                                    if (table.Location.DataLocationTemplateRowStart + j - 1 > winFpSpread.Sheets[i].NonEmptyRowCount || table.RowsInfo.Cells[k].CellTemplate.ColIndex - 1 > winFpSpread.Sheets[i].NonEmptyColumnCount)
                                        continue;
                                    // cells is the row's own RowValue list, so this assignment
                                    // updates the model directly. It is read before any date
                                    // reformatting below, so it keeps the pre-format text.
                                    cells[k] = ConvertHelpers.ConvertCellValueToText(winFpSpread.Sheets[i], table.Location.DataLocationTemplateRowStart + j - 1, table.RowsInfo.Cells[k].CellTemplate.ColIndex - 1);

                                    cell = winFpSpread.Sheets[i].Cells[table.Location.DataLocationTemplateRowStart + j - 1, table.RowsInfo.Cells[k].CellTemplate.ColIndex - 1];
                                    // The cell type is recognised by its ToString() name and then
                                    // cast. Mask cells with the full date mask are checked with
                                    // the table's STT column index passed along; types 104 and 109
                                    // are checked by control type.
                                    if (cell.CellType.ToString() == "MaskCellType")
                                    {
                                        ICellType cellType = cell.CellType;
                                        MaskCellType inputCellType = (MaskCellType)cellType;
                                        if (inputCellType.Mask == "00/00/0000")
                                        {
                                            string valueDMY = CheckFormatDdmmyyyy(winFpSpread, i, table.Location.DataLocationTemplateRowStart + j - 1, table.RowsInfo.Cells[k].CellTemplate.ColIndex - 1, levelWarning, table.iColumnSTT);
                                            cell.Text = valueDMY;
                                        }

                                        if (rowsInfo.Cells[k].Controltype == "104")
                                        {
                                            string value104 = CheckFormatDdmm(winFpSpread, i, table.Location.DataLocationTemplateRowStart + j - 1, table.RowsInfo.Cells[k].CellTemplate.ColIndex - 1, levelWarning);
                                            cell.Text = value104;
                                        }

                                        if (rowsInfo.Cells[k].Controltype == "109")
                                        {
                                            string value109 = CheckFormatYyyy(winFpSpread, i, table.Location.DataLocationTemplateRowStart + j - 1, table.RowsInfo.Cells[k].CellTemplate.ColIndex - 1, levelWarning);
                                            cell.Text = value109;
                                        }
                                    }

                                    // The cell's default is normalised so that it can be compared
                                    // as text with the value just read.
                                    string dataDefault = ConvertHelpers.ConvertToString(rowsInfo.Cells[k].DefaultValue);
                                    if (k < cells.Count)
                                    {
                                        // A default of "NA" switches the comparison off, so such a
                                        // cell never marks its row as containing data.
                                        if (!dataDefault.Equals("NA"))
                                        {
                                            if (rowsInfo.Cells[k].Controltype == "16")
                                            {
                                                // Numeric defaults are round-tripped through double,
                                                // so a default such as "0.0" compares as "0" against
                                                // the cell text.
                                                dataDefault = ConvertHelpers.ConvertToDouble(rowsInfo.Cells[k].DefaultValue).ToString();
                                            }
                                            else if (rowsInfo.Cells[k].Controltype == "2")
                                            {
                                                // Boolean defaults become "True" or "False" so that
                                                // they match the text form of a checkbox cell.
                                                dataDefault = (ConvertHelpers.ConvertToBool(dataDefault) ? "True" : "False");
                                            }
                                            // Column 2 is excluded, so a filled-in row number
                                            // alone never keeps a row. Empty cells never count
                                            // either, even when the default is non-empty.
                                            if (!string.IsNullOrEmpty(cells[k]) && dataDefault != null && dataDefault != cells[k] && rowsInfo.Cells[k].CellTemplate.ColIndex != 2)
                                            {
                                                ignore = false;
                                                WinSettings.ToKhaiInfo.SheetInfos[i].CoDuLieu = true;
                                            }
                                        }
                                    }
                                }
                                // A row with no cell that differs from its default is removed. The
                                // grid position is computed before the removal, while j still
                                // refers to this row.
                                if (ignore)
                                {
                                    int rowPos = tables[m].Location.DataLocationTemplateRowStart - 1 + j;
                                    // The last remaining row is never removed on its own, so a
                                    // table keeps at least one data row unless the whole table is
                                    // removed below.
                                    if (tables[m].RowsValues.Count > 1)
                                    {
                                        tables[m].RowsValues.RemoveAt(j);
                                        WinSpreadProcess.RemoveDataRows(winFpSpread.Sheets[i], rowPos, 1, sheetInfo);
                                        WinSpreadProcess.fpSpReindexingTableTemplate(winFpSpread.Sheets[i], tables[m]);
                                        // Stepping back keeps j on the row that slid into the
                                        // removed row's slot, so the row that follows is checked
                                        // next.
                                        j--;
                                    }
                                    // When only one row is left and HaveToValidateRow returns
                                    // false for its values, the whole table (unless it is table
                                    // "1") is removed. This happens only if the table has row-cell
                                    // definitions and its header and footer were untouched. The
                                    // scan then restarts from the first table, so tables already
                                    // seen are checked again.
                                    if (
                                          tables[m].TableID != "1" &&
                                          tables[m].RowsValues.Count == 1 &&
                                          GeneralFunctions.HaveToValidateRow(tables[m].RowsInfo, tables[m].RowsValues[0].RowValue.ToArray()) == false &&
                                          tables[m].RowsInfo.Cells.Count != 0 &&
                                          BoHDHT == true
                                       )
                                    {
                                        WinSpreadProcess.RemoveTable(winFpSpread.Sheets[i], m, sheetInfo);
                                        WinSpreadProcess.fpSpReindexingSheetTemplate(winFpSpread.Sheets[i], sheetInfo);
                                        goto ReStartBidding;
                                    }
                                }
                                else
                                {
                                    // A row that holds data keeps the sheet marked as having data,
                                    // whichever cell made it so.
                                    WinSettings.ToKhaiInfo.SheetInfos[i].CoDuLieu = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with this method's name and not rethrown, so callers
                // cannot tell a partial update from a complete one.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }



        /// <summary>
        /// In tờ khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        public static void WinDoWorkPrint(FpSpread winFpSpread, HTKKPeriodInfo periodInfo)
        {
            // i records the index of the last sheet added to the barcode loop below.
            int i = 0;
            string prefix = "";
            try
            {
                List<string> lstBarcode = new List<string>();
                // The first entry in lstBarcode is the GetPrefix result; the second, added after
                // the loop, is the full concatenated barcode.
                lstBarcode.Add(GetPrefix(WinSettings.ToKhaiInfo, periodInfo, WinSettings.HTKKHeaderInfo));

                // This prefix is placed only in front of sheet 0's barcode, both in the combined
                // string and in the dictionary entry under key "0".
                prefix = GetPrefixFirstBarcode(WinSettings.ToKhaiInfo, periodInfo, WinSettings.HTKKHeaderInfo);

                Dictionary<string, string> dicSheetBarCode = new Dictionary<string, string>();
                int j = 1;
                // Sheet 0 is always included. If SheetInfos or Sheets is empty, indexing here
                // throws, the error is logged and no print form is opened.
                string strBarcode = prefix + WinDoWorkGetBarcodeFromSheet(winFpSpread.Sheets[0], WinSettings.ToKhaiInfo.SheetInfos[0]);
                // Dictionary entries are converted one at a time through UNICODETOTCVN, while the
                // combined string is converted once after the loop.
                dicSheetBarCode.Add("0", ConvertHelpers.UNICODETOTCVN(strBarcode));
                // Under menu 33 only the first sheet is used; none of the other sheets are added
                // to the barcode or the dictionary.
                if (periodInfo.menuID != "33")
                {
                    // For menu 37 a sheet is included when its CoDuLieu flag is set. For other
                    // menus it is included when WinSettings.DicSheet contains its SheetName. The
                    // CoDuLieu flags read here are the ones UpdateObjectValue recomputes.
                    for (short k = 1; k < WinSettings.ToKhaiInfo.SheetInfos.Count; k++)
                    {
                        if (WinSettings.ToKhaiInfo.SheetInfos[k] != null)
                        {
                            //in them bao cao me
                            // #Counter Neu In Sheet hoac sheet me, hoac sheet con xl11 bang HTKK  
                            // #Neu In Sheet Co du lieu
                            if (
                                 (periodInfo.menuID != "37" && WinSettings.DicSheet.ContainsKey(WinSettings.ToKhaiInfo.SheetInfos[k].SheetName))
                                 || (periodInfo.menuID == "37" && WinSettings.ToKhaiInfo.SheetInfos[k].CoDuLieu)
                               )
                            {
                                string tempBarcode = string.Empty;
                                i = k;
                                // Every included sheet adds its barcode to the combined string,
                                // even when it holds no data.
                                tempBarcode = WinDoWorkGetBarcodeFromSheet(winFpSpread.Sheets[k], WinSettings.ToKhaiInfo.SheetInfos[k]);
                                strBarcode += tempBarcode;
                                tempBarcode = ConvertHelpers.UNICODETOTCVN(tempBarcode);
                                // Only sheets marked as holding data get their own dictionary
                                // entry.
                                if (WinSettings.ToKhaiInfo.SheetInfos[k].CoDuLieu)
                                {
                                    // Keys are consecutive counters, not sheet indexes. For
                                    // example, if sheets 1, 2 and 3 are included but only 1 and 3
                                    // have data, they are stored under "1" and "2".
                                    dicSheetBarCode.Add(j.ToString(), tempBarcode);
                                    j++;
                                }
                            }
                        }
                    }
                }
                // The combined string is also logged before it is handed to the print form.
                strBarcode = ConvertHelpers.UNICODETOTCVN(strBarcode);
                HTKKFile.Log("BACODE: " + strBarcode);
                lstBarcode.Add(strBarcode);

                // The print-options form gets the prefix and combined barcodes, the grid and the
                // per-sheet dictionary. It is then hosted in the child panel of the current
                // declaration window.
                frmHTKKPrintOption frmpo = new frmHTKKPrintOption(lstBarcode.ToArray(), winFpSpread, dicSheetBarCode);
                FormProcess.AddControl(frmpo, WinSettings.myWinToKhai.panelChild);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Check DateFormat
        /// </summary>
        /// <param name="sDate"></param>
        /// <returns></returns>
        public static string CheckFormatDateOnChange(string sDate)
        {
            // Returns the normalised dd/MM/yyyy text when the date is valid. It returns "" after
            // showing a message when the date is not valid, and returns the input unchanged when
            // it is blank.
            string rs = sDate;//dd/MM/yyyy

            bool isValid = true;

            try
            {
                // Blank or whitespace-only input skips every check, so isValid stays true and the
                // original text is returned. A null input throws on Trim and is caught below, so
                // null is returned.
                if (!sDate.Trim().Equals("") || sDate.Trim().Length > 0)
                {
                    // Text with fewer than two slashes makes the indexing below throw. The error
                    // is only logged and the untouched input is returned without a message.
                    string[] arrDate = sDate.Split('/');
                    string DD = arrDate[0];
                    string MM = arrDate[1];
                    // Dots are removed from the year part, so "20.24" is read as 2024.
                    string yyyy = arrDate[2].Replace(".", "");


                    // Day and month are only range-checked and zero-padded here, for example "5/3"
                    // becomes "05/03". Whether the day exists in that month is left to the parse
                    // below.
                    if (ConvertHelpers.ConvertToInt(DD, 0) >= 1 && ConvertHelpers.ConvertToInt(DD, 0) <= 31)
                    {
                        DD = DD.PadLeft(2, '0');
                    }
                    else
                    {
                        isValid = false;
                    }

                    if (ConvertHelpers.ConvertToInt(MM, 0) >= 1 && ConvertHelpers.ConvertToInt(MM, 0) <= 12)
                    {
                        MM = MM.PadLeft(2, '0');
                    }
                    else
                    {
                        isValid = false;
                    }

                    // Years outside 0 to 9999 are invalid.
                    if (ConvertHelpers.ConvertToInt(yyyy, 0) >= 0 && ConvertHelpers.ConvertToInt(yyyy, 0) <= 9999)
                    {
                        if (ConvertHelpers.ConvertToInt(yyyy, 0) >= 0 && ConvertHelpers.ConvertToInt(yyyy, 0) <= 999)
                        {
                            // A year of up to three digits is taken as an offset from 2000, so
                            // "24" becomes 2024, "5" becomes 2005 and "999" becomes 2999.
                            yyyy = ConvertHelpers.ConvertToString(2000 + ConvertHelpers.ConvertToInt(yyyy, 0));
                        }

                        // Any full year before 1900, such as 1899, is rejected; short years can
                        // never reach this, since they were moved to 2000 or later.
                        if (ConvertHelpers.ConvertToInt(yyyy, 0) < 1900)
                        {
                            isValid = false;
                        }
                    }
                    else
                    {
                        isValid = false;
                    }
                    // The rebuilt text is produced even when a part was already found invalid, but
                    // in that case it is replaced by "" below.
                    rs = DD + "/" + MM + "/" + yyyy;

                    DateTime iDate = DateTime.MinValue;
                    // The "/" in the format is read with the invariant culture, so it matches a slash.
                    // Impossible dates such as 31/02 fail here and leave iDate at MinValue.
                    DateTime.TryParseExact(rs, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out iDate);

                    // MinValue marks a failed parse. A date that really is 01/01/0001 cannot reach
                    // this point, because its year was rejected earlier.
                    if (iDate == DateTime.MinValue)
                    {
                        isValid = false;
                    }
                }

                // A single message covers every kind of invalid date, and the cleared result lets
                // the caller empty the cell.
                if (!isValid)
                {
                    // The dialog is modal, so the method returns only after the user closes it.
                    frmMessage f = new frmMessage("0403", "3", "1", "Thông báo");
                    f.ShowDialog();
                    rs = "";
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown. rs then holds whatever it held when the
                // error occurred, which for the split and null cases is the original input.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

            // The result is the normalised date, "" for an invalid date, or the input itself for
            // blank input or input that could not be split.
            return rs;
        }
    }
}
