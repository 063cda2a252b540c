/*
 * Drives a financial statement form held in a FarPoint FpSpread, where sheets 0 to 3 hold the
 * statements and the last sheet supplies message texts. The ExportXML_ methods rework the
 * declaration XML before saving. SetFPSpreadExp and the AutoBindData_ methods prepare the sheets:
 * they hide one of two row blocks on sheet 0, chosen by DoanhNghiepHoatDongLienTuc, and they
 * format number cells. ButtonClick_ and CellChange_ react to clicks and edits. getSoKyTruoc copies
 * prior-year values from a file found by getPathDataFileOld; checkSoNamTruoc, called from
 * Validate_, later compares them with the current column, so loading must run before validation.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no per-form state beyond fixed row bounds, so the same instance can serve any spread
    /// passed in. Every method receives the spread and the declaration objects as arguments and
    /// works on them directly. Sheet, row and column numbers are hard-wired to the form's layout.
    /// </summary>
    public class FinancialStatementSheets
    {
        /// <summary>
        /// Bounds of the two alternative row blocks on sheet 0, used by AutoBindData_0 as 0-based
        /// row indexes. The loops there stop before the end value, so the "LT" bounds hide rows 53
        /// to 171 and the "KLT" bounds hide rows 173 to 248.
        /// </summary>
        private int rowBeginLT = 53;
        private int rowEndLT = 172;
        private int rowBeginKLT = 173;
        private int rowEndKLT = 249;

        /// <summary>
        /// Row bounds for the export spread in SetFPSpreadExp. The LT block starts one row later
        /// than rowBeginLT, and each end value is passed to setHindenRow reduced by one.
        /// </summary>
        private int rowBeginLTExp = 54;
        private int rowEndLTExp = 172;
        private int rowBeginKLTExp = 173;
        private int rowEndKLTExp = 249;
        
        private HTKKCMCToKhaiInfo tKhaiInfoOld = new HTKKCMCToKhaiInfo();

        #region Export xml
        
        /// <summary>
        /// Keeps only one of the two balance sheet blocks in the XML. The kept block is the one
        /// whose flag matches DoanhNghiepHoatDongLienTuc. The signing date is copied from that
        /// block's ngayLap, the two boolean flags are written as text, and the other block is
        /// removed from CTieuTKhaiChinh.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, System.Xml.XmlNode xmlNode)
        {
            try
            {
                if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                {
                    // The signing date is read from the block that is about to be kept, so it is
                    // still present when read. If any of these paths is missing, SelectSingleNode
                    // returns null and the property access throws, which the catch logs and
                    // rethrows.
                    xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy").InnerText = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc/ngayLap").InnerText;

                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongLienTuc").InnerText = "true";
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongKhongLienTuc").InnerText = "false";

                    // Removing the unused block means the exported file carries a single CDKT_
                    // section, consistent with the two flags written just above.
                    XmlNode xmlKLTNode = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc");
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh").RemoveChild(xmlKLTNode);
                }
                else
                {
                    // This branch runs for every value other than "LT", not just "KL", so any
                    // other setting also keeps the CDKT_HoatDongKhongLienTuc block.
                    xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy").InnerText = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc/ngayLap").InnerText;

                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongLienTuc").InnerText = "false";
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongKhongLienTuc").InnerText = "true";

                    XmlNode xmlLTNode = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc");
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh").RemoveChild(xmlLTNode);
                }
            }
            catch (Exception ex)
            {
                // Logs the failure under the current method's name and rethrows it, so the export
                // caller still sees the error. The same pattern closes most public methods here.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Rewrites PL_KQHDSXKD/PhanKy/ngayLap in place into year-month-day order. If the node is
        /// absent, or its text is shorter than 8 characters, the node is left untouched.
        /// </summary>
        public void ExportXML_1(HTKKPeriodInfo PeriodInfo, System.Xml.XmlNode xmlNode)
        {
            try
            {
                XmlNode ngayLapNode = xmlNode.SelectSingleNode("PL_KQHDSXKD/PhanKy/ngayLap");
                if (ngayLapNode != null)
                {
                    string ngayLapValue = ngayLapNode.InnerText;
                    // Eight characters is the shortest input either branch below can handle:
                    // "d/m/yyyy" when split on slashes, or "ddmmyyyy" when read as fixed
                    // positions.
                    if (ngayLapValue.Length >= 8)
                    {
                        string[] parts = ngayLapValue.Split('/');
                        // For three slash-separated parts, the day and month are padded to two
                        // digits: "1/2/yyyy" becomes "yyyy-02-01". Text without slashes is read by
                        // position, so "ddmmyyyy" takes the year from characters 4 to 7, the month
                        // from 2 to 3 and the day from 0 to 1.
                        ngayLapNode.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : ngayLapValue.Substring(4, 4) + "-" + ngayLapValue.Substring(2, 2) + "-" + ngayLapValue.Substring(0, 2);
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
        /// Applies the same ngayLap conversion as ExportXML_1, but to the PL_LCTTTT appendix node.
        /// </summary>
        public void ExportXML_2(HTKKPeriodInfo PeriodInfo, System.Xml.XmlNode xmlNode)
        {
            try
            {
                XmlNode ngayLapNode = xmlNode.SelectSingleNode("PL_LCTTTT/PhanKy/ngayLap");
                if (ngayLapNode != null)
                {
                    string ngayLapValue = ngayLapNode.InnerText;
                    if (ngayLapValue.Length >= 8)
                    {
                        string[] parts = ngayLapValue.Split('/');
                        ngayLapNode.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : ngayLapValue.Substring(4, 4) + "-" + ngayLapValue.Substring(2, 2) + "-" + ngayLapValue.Substring(0, 2);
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
        /// Applies the same ngayLap conversion as ExportXML_1, but to the PL_LCTTGT appendix node.
        /// </summary>
        public void ExportXML_3(HTKKPeriodInfo PeriodInfo, System.Xml.XmlNode xmlNode)
        {
            try
            {
                XmlNode ngayLapNode = xmlNode.SelectSingleNode("PL_LCTTGT/PhanKy/ngayLap");
                if (ngayLapNode != null)
                {
                    string ngayLapValue = ngayLapNode.InnerText;
                    if (ngayLapValue.Length >= 8)
                    {
                        string[] parts = ngayLapValue.Split('/');
                        ngayLapNode.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : ngayLapValue.Substring(4, 4) + "-" + ngayLapValue.Substring(2, 2) + "-" + ngayLapValue.Substring(0, 2);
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
        /// Prepares the export copy of the form. On sheet 0 it hides the row block that does not
        /// apply, and when DoanhNghiepHoatDongLienTuc is "LT" it writes the form-number caption
        /// into a header cell of sheets 0 to 3. sheetInfos is indexed in step with the sheets, so
        /// it needs at least as many entries as the sheets the loop visits.
        /// </summary>
        public void SetFPSpreadExp(FpSpread winFpExp, List<HTKKCMCSheetInfo> sheetInfos, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKHeaderInfo HTKKHeaderInfo)
        {
            try
            {
                int sheetID;
                sheetID = 0;
                // The bound is Count - 1, so the last sheet, which holds message texts, is never
                // touched here.
                for (sheetID = 0; sheetID < winFpExp.Sheets.Count - 1; sheetID++)
                {
                    SheetView sheet = winFpExp.Sheets[sheetID];
                    HTKKCMCSheetInfo sheetInfo = sheetInfos[sheetID];
                    if (sheetID == 0)
                    {
                        if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                        {
                            // BC.NHOM2.13.594: Thay đổi cách ẩn hiện dòng:
                            GeneralFunctions.setHindenRow(sheet, rowBeginKLTExp, rowEndKLTExp - 1);
                            // Besides the block range, one single header row is hidden: row index
                            // 22 in the "LT" case and 21 in the "KL" case. Values other than these
                            // two leave every row visible.
                            sheet.Rows[22].Visible = false;
                        }
                        else if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "KL")
                        {
                            // BC.NHOM2.13.594: Thay đổi cách ẩn hiện dòng:
                            GeneralFunctions.setHindenRow(sheet, rowBeginLTExp, rowEndLTExp - 1);
                            sheet.Rows[21].Visible = false;
                        }
                    }

                    // Captions are written only for "LT"; for any other value the header cells
                    // keep their template text. Sheets 2 and 3 receive the same caption text,
                    // placed in column T of row 0.
                    if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                    {
                        if (sheetID == 0)
                        {
                            sheet.Cells[4, HTKKFile.ColumnLettersToIndex("T") - 1].Text = "Mẫu số B 01 - DN"; //B01
                        }
                        if (sheetID == 1)
                        {
                            sheet.Cells[0, HTKKFile.ColumnLettersToIndex("AA") - 1].Text = "Mẫu số B 02 - DN"; //B02
                        }
                        if (sheetID == 2)
                        {
                            sheet.Cells[0, HTKKFile.ColumnLettersToIndex("T") - 1].Text = "Mẫu số B 03 - DN"; //B03
                        }
                        if (sheetID == 3)
                        {
                            sheet.Cells[0, HTKKFile.ColumnLettersToIndex("T") - 1].Text = "Mẫu số B 03 - DN"; //B03
                        }
                    }
                }

                // Selects sheet 0 again so the export view opens on the balance sheet.
                winFpExp.ActiveSheetIndex = 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #region AutoBindData_X()
        /// <summary>
        /// Sets up sheet 0 after loading. It hides the row block that does not apply and marks
        /// which choice is active in cells K45 and L45. It unlocks the two subtotal cells when
        /// their parts sum to zero, and locks T51 to follow the D_51 checkbox. If the D_52 checkbox
        /// is set, it also loads prior-year values.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[0];
                SheetView sheet = winFpSpread.Sheets[0];

                // The hiding loops below go through winFpSpread.ActiveSheet, so sheet 0 must be
                // made active first. Otherwise the rows would be hidden on whichever sheet was
                // active before.
                winFpSpread.ActiveSheetIndex = 0;

                if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                {
                    // Cells K45 and L45 record the chosen mode as "1"/"0" for "LT" and ""/"1" for
                    // "KL". For any other value, neither cell is written and no rows are hidden.
                    sheet.Cells[44, HTKKFile.ColumnLettersToIndex("K") - 1].Text = "1";
                    sheet.Cells[44, HTKKFile.ColumnLettersToIndex("L") - 1].Text = "0";
                    // With rowBeginKLT = 173 and rowEndKLT = 249, rows 173 to 248 are hidden. Row
                    // index 2 is then hidden too, whereas the "KL" branch hides row index 1
                    // instead.
                    for (int rowIndex = rowBeginKLT; rowIndex < rowEndKLT; rowIndex++)
                    {
                        Row row = winFpSpread.ActiveSheet.Rows[rowIndex];
                        row.Visible = false;
                    }
                    winFpSpread.ActiveSheet.Rows[2].Visible = false;
                }
                else if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "KL")
                {
                    sheet.Cells[44, HTKKFile.ColumnLettersToIndex("K") - 1].Text = "";
                    sheet.Cells[44, HTKKFile.ColumnLettersToIndex("L") - 1].Text = "1";
                    for (int rowIndex = rowBeginLT; rowIndex < rowEndLT; rowIndex++)
                    {
                        Row row = winFpSpread.ActiveSheet.Rows[rowIndex];
                        row.Visible = false;
                    }
                    winFpSpread.ActiveSheet.Rows[1].Visible = false;
                }

                int colR = HTKKFile.ColumnLettersToIndex("R") - 1;
                int colW = HTKKFile.ColumnLettersToIndex("W") - 1;
                int[] arrRowLCTT = new int[2];
                // Holds the 1-based sheet rows of the two parts that add up to the subtotal: rows
                // 152 and 153 for "LT", otherwise rows 232 and 233. The subtotal sits one row
                // above, at 0-based index arrRowLCTT[0] - 2, that is row 151 or 231 on the sheet.
                if (PeriodInfo.DoanhNghiepHoatDongLienTuc.ToString() == "LT")
                {
                    arrRowLCTT[0] = 152;
                    arrRowLCTT[1] = 153;
                }
                else
                {
                    arrRowLCTT[0] = 232;
                    arrRowLCTT[1] = 233;
                }

                // The part cells are converted with ConvertToDouble, so an empty cell counts as 0.
                double v1 = ConvertHelpers.ConvertToDouble(sheet.Cells[arrRowLCTT[0] - 1, colR].Value);
                double v2 = ConvertHelpers.ConvertToDouble(sheet.Cells[arrRowLCTT[1] - 1, colR].Value);
                // On load, the total row above the two parts is unlocked only when both parts sum
                // to zero. CellChange_0 relocks it and sets a formula once a part becomes
                // non-zero.
                if (v1 + v2 == 0)
                {
                    sheet.Cells[arrRowLCTT[0] - 2, colR].Locked = false;
                }

                // Column W is handled the same way as column R. Example: if W152 and W153 are both
                // empty, they convert to 0, so the subtotal cell at row index 150 in column W is
                // unlocked.
                double v3 = ConvertHelpers.ConvertToDouble(sheet.Cells[arrRowLCTT[0] - 1, colW].Value);
                double v4 = ConvertHelpers.ConvertToDouble(sheet.Cells[arrRowLCTT[1] - 1, colW].Value);
                if (v3 + v4 == 0)
                {
                    sheet.Cells[arrRowLCTT[0] - 2, colW].Locked = false;
                }

                #region Open khoa cell D_51
                // ArrayCellId returns the column first and the row second, both 0-based;
                // ButtonClick_0 compares them with 0-based click indexes. Adding one gives the
                // 1-based coordinates that GetValueCustom takes here, as also seen in Validate_0.
                int[] arrCellD51 = GeneralFunctions.ArrayCellId("D_51");
                string valD_51 = GeneralFunctions.GetValueCustom(sheet, arrCellD51[1] + 1, arrCellD51[0] + 1, "2");
                // T51 can be edited only while the D_51 checkbox is true. Convert.ToBoolean needs
                // text it can parse as a boolean, such as "True" or "False".
                sheet.Cells[50, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = !Convert.ToBoolean(valD_51);
                #endregion

                #region SetValue cho số kỳ trước
                // When D_52 is already checked at load, prior-year values are filled in. Passing
                // IsReadDataFile keeps the current-period column unchanged for data read from a
                // file, and resetValue is false so the prior-year file is consulted.
                int[] arrCellD52 = GeneralFunctions.ArrayCellId("D_52");
                string valD52 = GeneralFunctions.GetValueCustom(sheet, arrCellD52[1] + 1, arrCellD52[0] + 1, "2");
                if (ConvertHelpers.ConvertToBool(valD52))
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, ToKhaiInfo.SheetInfos[0].IsReadDataFile, false);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Applies number formats to sheet 1 cells in template rows 22 to 41, every column except
        /// H. The D_52-style checkbox for this sheet is B_17; when set, prior-year values are
        /// loaded. Rows and columns in CellTemplate are 1-based, hence the -1 when indexing the
        /// grid.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[1];
                SheetView sheet = winFpSpread.Sheets[1];

                // When DonViTinhMa is "NT", amounts get two decimal places; any other unit gets
                // whole numbers. Both branches use "." to group thousands, "," for decimals and
                // parentheses for negative values.
                if (PeriodInfo.DonViTinhMa == "NT")
                {
                    // Dien truoc cho template
                    for (int cellIndex = 0; cellIndex < info.StaticCells.Count; cellIndex++)
                    {
                        if ((info.StaticCells[cellIndex].CellTemplate.RowIndex >= 22 && info.StaticCells[cellIndex].CellTemplate.RowIndex <= 41) && info.StaticCells[cellIndex].CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("H"))
                        {

                            NumberCellType cell = new NumberCellType();
                            cell.Separator = ".";
                            cell.DecimalSeparator = ",";
                            cell.DecimalPlaces = 2;
                            cell.ShowSeparator = true;
                            cell.NegativeFormat = NegativeFormat.Parentheses;
                            // Limits come from each cell's own Validate rule, so the grid rejects
                            // entries outside the declared range as soon as they are typed.
                            cell.MaximumValue = GeneralFunctions.getMaxNumber(info.StaticCells[cellIndex].Validate.MaxValue);
                            cell.MinimumValue = GeneralFunctions.getMinNumber(info.StaticCells[cellIndex].Validate.MinValue);
                            sheet.Cells[info.StaticCells[cellIndex].CellTemplate.RowIndex - 1, info.StaticCells[cellIndex].CellTemplate.ColIndex - 1].CellType = cell;
                        }

                    }
                }
                else
                {
                    // Dien truoc cho template
                    for (int cellIndex = 0; cellIndex < info.StaticCells.Count; cellIndex++)
                    {
                        if ((info.StaticCells[cellIndex].CellTemplate.RowIndex >= 22 && info.StaticCells[cellIndex].CellTemplate.RowIndex <= 41) && info.StaticCells[cellIndex].CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("H"))
                        {
                            NumberCellType cell = new NumberCellType();
                            cell.Separator = ".";
                            cell.DecimalSeparator = ",";
                            cell.DecimalPlaces = 0;
                            cell.NegativeFormat = NegativeFormat.Parentheses;
                            cell.MaximumValue = GeneralFunctions.getMaxNumber(info.StaticCells[cellIndex].Validate.MaxValue);
                            cell.MinimumValue = GeneralFunctions.getMinNumber(info.StaticCells[cellIndex].Validate.MinValue);
                            cell.ShowSeparator = true;
                            sheet.Cells[info.StaticCells[cellIndex].CellTemplate.RowIndex - 1, info.StaticCells[cellIndex].CellTemplate.ColIndex - 1].CellType = cell;
                        }
                    }
                }

                // B_17 is sheet 1's checkbox for prior-year values, read with the same 1-based
                // conversion as D_52 on sheet 0.
                int[] arrCellB17 = GeneralFunctions.ArrayCellId("B_17");
                string valB_17 = GeneralFunctions.GetValueCustom(sheet, arrCellB17[1] + 1, arrCellB17[0] + 1, "2");

                #region SetValue cho số kỳ trước
                if (ConvertHelpers.ConvertToBool(valB_17))
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, ToKhaiInfo.SheetInfos[1].IsReadDataFile, false);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same steps as AutoBindData_1, applied to sheet 2. Here the template rows are 44..72,
        /// column P is left as is, and the checkbox read is C_39.
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[2];
                SheetView sheet = winFpSpread.Sheets[2];

                if (PeriodInfo.DonViTinhMa == "NT")
                {
                    // Dien truoc cho template
                    for (int cellIndex = 0; cellIndex < info.StaticCells.Count; cellIndex++)
                    {
                        if ((info.StaticCells[cellIndex].CellTemplate.RowIndex >= 44 && info.StaticCells[cellIndex].CellTemplate.RowIndex <= 72) && info.StaticCells[cellIndex].CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("P"))
                        {
                            NumberCellType cell = new NumberCellType();
                            cell.Separator = ".";
                            cell.DecimalSeparator = ",";
                            cell.DecimalPlaces = 2;
                            cell.ShowSeparator = true;
                            cell.NegativeFormat = NegativeFormat.Parentheses;
                            cell.MaximumValue = GeneralFunctions.getMaxNumber(info.StaticCells[cellIndex].Validate.MaxValue);
                            cell.MinimumValue = GeneralFunctions.getMinNumber(info.StaticCells[cellIndex].Validate.MinValue);
                            sheet.Cells[info.StaticCells[cellIndex].CellTemplate.RowIndex - 1, info.StaticCells[cellIndex].CellTemplate.ColIndex - 1].CellType = cell;
                        }

                    }
                }
                else
                {
                    // Dien truoc cho template
                    for (int cellIndex = 0; cellIndex < info.StaticCells.Count; cellIndex++)
                    {
                        if ((info.StaticCells[cellIndex].CellTemplate.RowIndex >= 44 && info.StaticCells[cellIndex].CellTemplate.RowIndex <= 72) && info.StaticCells[cellIndex].CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("P"))
                        {
                            NumberCellType cell = new NumberCellType();
                            cell.Separator = ".";
                            cell.DecimalSeparator = ",";
                            cell.DecimalPlaces = 0;
                            cell.NegativeFormat = NegativeFormat.Parentheses;
                            cell.MaximumValue = GeneralFunctions.getMaxNumber(info.StaticCells[cellIndex].Validate.MaxValue);
                            cell.MinimumValue = GeneralFunctions.getMinNumber(info.StaticCells[cellIndex].Validate.MinValue);
                            cell.ShowSeparator = true;
                            sheet.Cells[info.StaticCells[cellIndex].CellTemplate.RowIndex - 1, info.StaticCells[cellIndex].CellTemplate.ColIndex - 1].CellType = cell;
                        }
                    }
                }

                int[] arrCellC_39 = GeneralFunctions.ArrayCellId("C_39");
                string valC_39 = GeneralFunctions.GetValueCustom(sheet, arrCellC_39[1] + 1, arrCellC_39[0] + 1, "2");

                #region SetValue cho số kỳ trước
                if (ConvertHelpers.ConvertToBool(valC_39))
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, ToKhaiInfo.SheetInfos[2].IsReadDataFile, false);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same steps as AutoBindData_1, applied to sheet 3. Here the template rows are 48..87,
        /// column P is left as is, and the checkbox read is C_43, even though the local variable
        /// names say C_39.
        /// </summary>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[3];
                SheetView sheet = winFpSpread.Sheets[3];

                if (PeriodInfo.DonViTinhMa == "NT")
                {
                    // Dien truoc cho template
                    for (int cellIndex = 0; cellIndex < info.StaticCells.Count; cellIndex++)
                    {
                        if ((info.StaticCells[cellIndex].CellTemplate.RowIndex >= 48 && info.StaticCells[cellIndex].CellTemplate.RowIndex <= 87) && info.StaticCells[cellIndex].CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("P"))
                        {
                            NumberCellType cell = new NumberCellType();
                            cell.Separator = ".";
                            cell.DecimalSeparator = ",";
                            cell.DecimalPlaces = 2;
                            cell.ShowSeparator = true;
                            cell.NegativeFormat = NegativeFormat.Parentheses;
                            cell.MaximumValue = GeneralFunctions.getMaxNumber(info.StaticCells[cellIndex].Validate.MaxValue);
                            cell.MinimumValue = GeneralFunctions.getMinNumber(info.StaticCells[cellIndex].Validate.MinValue);
                            sheet.Cells[info.StaticCells[cellIndex].CellTemplate.RowIndex - 1, info.StaticCells[cellIndex].CellTemplate.ColIndex - 1].CellType = cell;
                        }

                    }
                }
                else
                {
                    // Dien truoc cho template
                    for (int cellIndex = 0; cellIndex < info.StaticCells.Count; cellIndex++)
                    {
                        if ((info.StaticCells[cellIndex].CellTemplate.RowIndex >= 48 && info.StaticCells[cellIndex].CellTemplate.RowIndex <= 87) && info.StaticCells[cellIndex].CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("P"))
                        {
                            NumberCellType cell = new NumberCellType();
                            cell.Separator = ".";
                            cell.DecimalSeparator = ",";
                            cell.DecimalPlaces = 0;
                            cell.NegativeFormat = NegativeFormat.Parentheses;
                            cell.MaximumValue = GeneralFunctions.getMaxNumber(info.StaticCells[cellIndex].Validate.MaxValue);
                            cell.MinimumValue = GeneralFunctions.getMinNumber(info.StaticCells[cellIndex].Validate.MinValue);
                            cell.ShowSeparator = true;
                            sheet.Cells[info.StaticCells[cellIndex].CellTemplate.RowIndex - 1, info.StaticCells[cellIndex].CellTemplate.ColIndex - 1].CellType = cell;
                        }
                    }
                }

                int[] arrCellC_39 = GeneralFunctions.ArrayCellId("C_43");
                string valC_39 = GeneralFunctions.GetValueCustom(sheet, arrCellC_39[1] + 1, arrCellC_39[0] + 1, "2");

                #region SetValue cho số kỳ trước
                if (ConvertHelpers.ConvertToBool(valC_39))
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, ToKhaiInfo.SheetInfos[3].IsReadDataFile, false);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        /// <summary>
        /// Runs the per-sheet validations, flags the two cash-flow sheets when both are visible,
        /// and then applies the caller's warning levels to the tab colors. The indexing assumes
        /// ToKhaiInfo.SheetInfos has at least four entries, even when some of them are null.
        /// </summary>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                #region Validate
                // A null sheet info skips that sheet's validation, so its tab keeps whatever color
                // it already had before the levelWarning loop below.
                if (ToKhaiInfo.SheetInfos[0] != null)
                    Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[1] != null)
                    Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[2] != null)
                    Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[3] != null)
                    Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);

                // Sheets 2 and 3 are not meant to be filled together. When both are visible, both
                // tabs turn pink and message "0395" is shown modally, which blocks until the user
                // closes it.
                if (winFpSpread.Sheets[2].Visible && winFpSpread.Sheets[3].Visible)
                {
                    winFpSpread.TabStrip[2].BackColor = Color.Pink;
                    winFpSpread.TabStrip[3].BackColor = Color.Pink;
                    frmMessage mes = new frmMessage("0395", "3", "1", "Thông báo");
                    mes.ShowDialog();
                }
                #endregion
                //Refresh màu sắc cho ToKhaiTab = tổng kết quả validate
                foreach (KeyValuePair<int, int> kvp in levelWarning)
                {
                    // Each entry maps a sheet index to a level: 0 normal, 1 warning, 2 error.
                    // Level 2 makes the tab pink, level 1 turns a white tab yellow but leaves a
                    // pink tab alone, and level 0 forces white. Because this loop runs after the
                    // visibility check, an entry {2: 0} turns tab 2 white again.
                    var sheetID = kvp.Key;
                    var value = kvp.Value;
                    if (value == 2 && winFpSpread.TabStrip[sheetID].BackColor == Color.Pink)
                    {

                    }
                    else if (value == 1 && winFpSpread.TabStrip[sheetID].BackColor == Color.Yellow)
                    {
                        continue;
                    }
                    else if (value == 2 && winFpSpread.TabStrip[sheetID].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheetID].BackColor = Color.Pink;
                    else if (value == 1 && winFpSpread.TabStrip[sheetID].BackColor == Color.White)
                    {
                        winFpSpread.TabStrip[sheetID].BackColor = Color.Yellow;
                    }
                    else if (value == 0)
                    {
                        winFpSpread.TabStrip[sheetID].BackColor = Color.White;
                    }
                }
                //Kết thúc --------- Refresh màu sắc cho ToKhaiTab = tổng kết quả validate
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Checks sheet 0. The amount in O38 must be non-zero when DonViTinhMa is "NT", and T51
        /// must be filled while D51 is checked. It then runs the prior-year comparison and sets the
        /// tab color from its own error level.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetId = 0;
                SheetView sheet = winFpSpread.Sheets[sheetId];

                //BUG-#140 Bien check bao mau ten to khai
                int level = 0;

                //Validate ---------- Tương quan liên dòng các chỉ tiêu PL-01
                int colCheckGV_chiTieu = HTKKFile.ColumnLettersToIndex("AC");

                int colChiTieu = HTKKFile.ColumnLettersToIndex("W");

                int colCheckTK_chiTieu = HTKKFile.ColumnLettersToIndex("O");

                // O38 is read through GetValueCustom with 1-based coordinates, while the
                // validation helpers below take the 0-based cell (37, O - 1).
                int rowCheckTK_chiTieu = 38;

                String isLT_IFRS = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                String val_TK_chiTieu = GeneralFunctions.GetValueCustom(sheet, rowCheckTK_chiTieu, colCheckTK_chiTieu, "NumberCellType");

                // The check on O38 is done only for "NT"; for any other unit, no mark is set or
                // removed on that cell.
                if (PeriodInfo.DonViTinhMa.Equals("NT")) // VND - kiem tra don vi tinh theo loai tien
                {
                    if (ConvertHelpers.ConvertToDouble(val_TK_chiTieu) == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, rowCheckTK_chiTieu - 1, colCheckTK_chiTieu - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_39")), 0);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, rowCheckTK_chiTieu - 1, colCheckTK_chiTieu - 1, false);
                    }
                }

                // D51 acts as the switch and T51 as the dependent cell. Example: with D51 true and
                // T51 blank, T51 turns pink with the message held in cell E_40. When D51 is false,
                // any earlier mark on T51 is cleared.
                int rowCheck_chiTieu = 51;
                int colCheck_chiTieu = HTKKFile.ColumnLettersToIndex("T");


                int colBack_chiTieu = HTKKFile.ColumnLettersToIndex("D");
                if (ConvertHelpers.ConvertToBool(sheet.Cells[rowCheck_chiTieu - 1, colBack_chiTieu - 1].Value))
                {
                    if (string.IsNullOrEmpty(sheet.Cells[rowCheck_chiTieu - 1, colCheck_chiTieu - 1].Text))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, rowCheck_chiTieu - 1, colCheck_chiTieu - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_40")), 0);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheet, rowCheck_chiTieu - 1, colCheck_chiTieu - 1, false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sheet, rowCheck_chiTieu - 1, colCheck_chiTieu - 1, false);
                }

                int[] arrCellD52 = GeneralFunctions.ArrayCellId("D_52");
                string valD52 = GeneralFunctions.GetValueCustom(sheet, arrCellD52[1] + 1, arrCellD52[0] + 1, "2");
                // checkSoNamTruoc colors the tab first, setting yellow for warnings or white. The
                // block below then applies this method's level; its level-0 branch leaves a yellow
                // tab alone so that a warning is not wiped.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, Convert.ToBoolean(valD52));

                //Kết thúc ---------- Tương quan liên dòng các chỉ tiêu PL-01
                if (level == 2 && winFpSpread.TabStrip[sheetId].BackColor == Color.Pink)
                {
                }
                else if (level == 1 && winFpSpread.TabStrip[sheetId].BackColor == Color.Yellow)
                {
                    // Validate_0 itself sets level only to 0 or 2, so these level-1 branches are
                    // not reached from its own checks.
                    return;
                }
                else if (level == 2 && winFpSpread.TabStrip[sheetId].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetId].BackColor = Color.Pink;
                else if (level == 1 && winFpSpread.TabStrip[sheetId].BackColor == Color.White)
                {
                    winFpSpread.TabStrip[sheetId].BackColor = Color.Yellow;
                }
                else if (level == 0 && winFpSpread.TabStrip[sheetId].BackColor != Color.Yellow)
                {
                    winFpSpread.TabStrip[sheetId].BackColor = Color.White;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sheet 1 has no checks of its own; only the prior-year comparison runs, gated by the B_17
        /// checkbox.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetId = 1;
                SheetView sheet = winFpSpread.Sheets[sheetId];

                int[] arrCellD52 = GeneralFunctions.ArrayCellId("B_17");
                string valD52 = GeneralFunctions.GetValueCustom(sheet, arrCellD52[1] + 1, arrCellD52[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, Convert.ToBoolean(valD52));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sheet 2 runs only the prior-year comparison, gated by the C_39 checkbox.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetId = 2;
                SheetView sheet = winFpSpread.Sheets[sheetId];

                int[] arrCellD52 = GeneralFunctions.ArrayCellId("C_39");
                string valD52 = GeneralFunctions.GetValueCustom(sheet, arrCellD52[1] + 1, arrCellD52[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, Convert.ToBoolean(valD52));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sheet 3 runs only the prior-year comparison, gated by the C_43 checkbox.
        /// </summary>
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetId = 3;
                SheetView sheet = winFpSpread.Sheets[sheetId];

                int[] arrCellD52 = GeneralFunctions.ArrayCellId("C_43");
                string valD52 = GeneralFunctions.GetValueCustom(sheet, arrCellD52[1] + 1, arrCellD52[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, Convert.ToBoolean(valD52));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        
        #region Click()
        /// <summary>
        /// Handles clicks on sheet 0's two checkboxes. idxRow and idxCol are 0-based, matching the
        /// pair returned by ArrayCellId. Clicks anywhere else only read the checkbox values and
        /// change nothing.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];

                #region Mở khóa D_51:
                int[] arrCellD_51 = GeneralFunctions.ArrayCellId("D_51");
                string valD_51 = GeneralFunctions.GetValueCustom(sheet, arrCellD_51[1] + 1, arrCellD_51[0] + 1, "2");
                // Clicking D_51 locks or unlocks T51 to match the checkbox value read above.
                if (idxCol == arrCellD_51[0] && idxRow == arrCellD_51[1])
                {
                    sheet.Cells[50, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = !Convert.ToBoolean(valD_51);
                    // Unchecking also blanks T51, so a value left there cannot stay in the form
                    // once T51 is locked.
                    if (!Convert.ToBoolean(valD_51))
                        sheet.Cells[50, HTKKFile.ColumnLettersToIndex("T") - 1].Text = "";
                }
                #endregion

                #region Nạp số kỳ trước cho B_01: -D_52
                int[] arrCellD52 = GeneralFunctions.ArrayCellId("D_52");
                string valD52 = GeneralFunctions.GetValueCustom(sheet, arrCellD52[1] + 1, arrCellD52[0] + 1, "2");

                if (idxCol == arrCellD52[0] && idxRow == arrCellD52[1])
                {
                    // An unchecked D_52 passes resetValue true, which zeroes column W in every row
                    // that has a column R static cell. A checked D_52 loads the prior-year file.
                    // isReadDataFile is false, so column W is overwritten in either case.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, !Convert.ToBoolean(valD52));
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Clicking B_17 on sheet 1 loads prior-year values into columns J and N when checked, or
        /// zeroes column J when unchecked.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];
                #region Nạp số kỳ trước cho B_02: -B_17
                int[] arrCellB_17 = GeneralFunctions.ArrayCellId("B_17");

                string valB_17 = GeneralFunctions.GetValueCustom(sheet, arrCellB_17[1] + 1, arrCellB_17[0] + 1, "2");

                if (idxCol == arrCellB_17[0] && idxRow == arrCellB_17[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, !Convert.ToBoolean(valB_17));
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Clicking C_39 on sheet 2 loads or resets prior-year values in the same way as D_52 on
        /// sheet 0.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[2];
                #region Nạp số kỳ trước cho B_03: -C_39
                int[] arrCellC_39 = GeneralFunctions.ArrayCellId("C_39");

                string valC_39 = GeneralFunctions.GetValueCustom(sheet, arrCellC_39[1] + 1, arrCellC_39[0] + 1, "2");

                if (idxCol == arrCellC_39[0] && idxRow == arrCellC_39[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, !Convert.ToBoolean(valC_39));
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Clicking C_43 on sheet 3 loads or resets prior-year values in the same way as D_52 on
        /// sheet 0.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[3];
                #region Nạp số kỳ trước cho B_03: -C_43
                int[] arrCellC43 = GeneralFunctions.ArrayCellId("C_43");
                string valC43 = GeneralFunctions.GetValueCustom(sheet, arrCellC43[1] + 1, arrCellC43[0] + 1, "2");
                if ((idxCol == arrCellC43[0] && idxRow == arrCellC43[1]))
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, false, !Convert.ToBoolean(valC43));
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region CellChange()
        /// <summary>
        /// Reacts to an edit on sheet 0. It keeps the subtotal above rows 152/153 (or 232/233)
        /// locked to a sum formula while its parts are non-zero, and it flips positive entries to
        /// negative in listed cells. The subtotal check uses the spread's active cell, while the
        /// sign rule uses iRow and iCol as 1-based coordinates.
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];

                int colR = HTKKFile.ColumnLettersToIndex("R") - 1;
                int colW = HTKKFile.ColumnLettersToIndex("W") - 1;
                int[] arrRowLCTT = new int[2];
                if (PeriodInfo.DoanhNghiepHoatDongLienTuc.ToString() == "LT")
                {
                    arrRowLCTT[0] = 152;
                    arrRowLCTT[1] = 153;
                }
                else
                {
                    arrRowLCTT[0] = 232;
                    arrRowLCTT[1] = 233;
                }

                // Builds an A1-style address of the active cell from its 0-based indexes. Example:
                // column index 17 and row index 151 give "R152".
                string colRValue = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
                if (colRValue == "R" + arrRowLCTT[0] || colRValue == "R" + arrRowLCTT[1])
                {

                    double v1 = ConvertHelpers.ConvertToDouble1(sheet.Cells[arrRowLCTT[0] - 1, colR].Text);
                    double v2 = ConvertHelpers.ConvertToDouble1(sheet.Cells[arrRowLCTT[1] - 1, colR].Text);

                    // The part texts are parsed with ConvertToDouble1. Example: R152 = 300 and
                    // R153 = 0 sum to 300, so R151 is locked and given the formula R152+R153. It
                    // then follows any later change to either part.
                    if (v1 + v2 != 0)
                    {
                        if (arrRowLCTT[0] == 152)
                        {
                            sheet.Cells[arrRowLCTT[0] - 2, colR].Locked = true;
                            sheet.Cells[arrRowLCTT[0] - 2, colR].Formula = "R152+R153";
                        }
                        else
                        {
                            sheet.Cells[arrRowLCTT[0] - 2, colR].Locked = true;
                            sheet.Cells[arrRowLCTT[0] - 2, colR].Formula = "R232+R233";
                        }
                    }
                    else
                    {
                        // When both parts sum to zero, only the lock is lifted; a formula set
                        // earlier stays in the cell.
                        sheet.Cells[arrRowLCTT[0] - 2, colR].Locked = false;
                    }
                }


                string colWValue = colRValue;
                // Same rule for column W. The address is reused because it names the same active
                // cell.
                if (colWValue == "W" + arrRowLCTT[0] || colWValue == "W" + arrRowLCTT[1])
                {

                    double v1 = ConvertHelpers.ConvertToDouble1(sheet.Cells[arrRowLCTT[0] - 1, colW].Text);
                    double v2 = ConvertHelpers.ConvertToDouble1(sheet.Cells[arrRowLCTT[1] - 1, colW].Text);

                    if (v1 + v2 != 0)
                    {
                        if (arrRowLCTT[0] == 152)
                        {
                            sheet.Cells[arrRowLCTT[0] - 2, colW].Locked = true;
                            sheet.Cells[arrRowLCTT[0] - 2, colW].Formula = "W152+W153";
                            sheet.Cells[arrRowLCTT[0] - 2, colW].Locked = true;
                        }
                        else
                        {
                            sheet.Cells[arrRowLCTT[0] - 2, colW].Locked = true;
                            sheet.Cells[arrRowLCTT[0] - 2, colW].Formula = "W232+W233";
                            sheet.Cells[arrRowLCTT[0] - 2, colW].Locked = true;
                        }
                    }
                    else
                    {
                        sheet.Cells[arrRowLCTT[0] - 2, colW].Locked = false;
                    }
                }

                // Cells whose entries are stored as negatives, given as column_row with 1-based
                // sheet rows. A key must match a whole entry of this string.
                string lstCellAreNegative = "R_62;W_62;R_71;W_71;R_75;W_75;R_90;W_90;R_94;W_94;R_97;W_97;R_100;W_100;R_103;W_103;R_111;W_111;R_157;W_157;R_237;W_237";
                string lstCellDangChecker = "I_40;J_40;I_41;J_41";

                string cellContainlist;

                //Số âm
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    // Builds the lookup key from the 1-based column and row. Example: iCol = 18
                    // and iRow = 62 give "R_62". That key is listed, so an entry of 500 becomes
                    // -500; zero and negative entries are left as they are.
                    cellContainlist = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow;
                    // Wrapping both the list and the key in semicolons keeps a short key such as
                    // "R_6" from matching inside "R_62".
                    if ((";" + lstCellAreNegative + ";").IndexOf(";" + cellContainlist + ";") >= 0 &&
                        ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                    {
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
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
        /// Applies the sign rule of CellChange_0 to sheet 3. A positive value typed into R65 or W65
        /// is stored as its negative, but only while sheet 3 is the active sheet.
        /// </summary>
        public static void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string lstCellAreNegative = "R_65;W_65";
                string cellContainlist;

                //Số âm
                if (winFpSpread.ActiveSheetIndex == 3)
                {
                    cellContainlist = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow;
                    if ((";" + lstCellAreNegative + ";").IndexOf(";" + cellContainlist + ";") >= 0 &&
                        ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                    {
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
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

        #endregion

        /// <summary>
        /// Fills prior-year data for one sheet. If the prior-year file exists and resetValue is
        /// false, each value of that file's prior-year column is written to the comparison column
        /// at the same row, and also to the current column unless isReadDataFile is set. Otherwise,
        /// the current column is zeroed for those rows when isReadDataFile is false.
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool resetValue)
        {
            try
            {
                List<String> filePathNamTruoc = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string filePath = filePathNamTruoc[0];
                SheetView sheet = winFpSpread.Sheets[sheetIndex];

                int conlNamTruoc = 0;
                int conlkyChot = 0;
                int coliNamTruoc = 0;

                // Sheets 0, 2 and 3 read prior-year column R and write to columns W and AI; sheet
                // 1 uses I, J and N. These are 1-based letter indexes, so each grid access
                // subtracts one.
                if ((sheetIndex == 0 || sheetIndex == 2 || sheetIndex == 3))
                {
                    conlNamTruoc = HTKKFile.ColumnLettersToIndex("R");
                    conlkyChot = HTKKFile.ColumnLettersToIndex("W");
                    coliNamTruoc = HTKKFile.ColumnLettersToIndex("AI");
                }
                //B02: Chỉ số cột ngày 1/1 và 31/12: [9-Col.I, 10-Col.J, 14-Col.N]
                if (sheetIndex == 1)
                {
                    conlNamTruoc = HTKKFile.ColumnLettersToIndex("I");
                    conlkyChot = HTKKFile.ColumnLettersToIndex("J");
                    coliNamTruoc = HTKKFile.ColumnLettersToIndex("N");
                }

                // File.Exists returns false for an empty path, so when getPathDataFileOld fails
                // and returns "", the reset branch below runs.
                if (System.IO.File.Exists(filePath) && !resetValue)
                {
                    HTKKCMCSheetInfo sheetInfoKyTruoc = new HTKKCMCSheetInfo();
                    sheetInfoKyTruoc.GetDetailSheetInfo(filePath);

                    // The loop starts at index 1, so the first static cell of the file is never
                    // copied. Rows come from the prior-year file's templates, and they must line
                    // up with the current sheet.
                    for (int j = 1; j < sheetInfoKyTruoc.StaticCells.Count; j++)
                    {
                        if (sheetInfoKyTruoc.StaticCells[j].CellTemplate.ColIndex == conlNamTruoc)
                        {
                            sheet.Cells[sheetInfoKyTruoc.StaticCells[j].CellTemplate.RowIndex - 1, coliNamTruoc - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfoKyTruoc.StaticCells[j].Value);
                            // With isReadDataFile set, the values come from a saved data file, so
                            // the current column already holds them and only column AI is
                            // refreshed for the comparison.
                            if (!isReadDataFile)
                            {
                                sheet.Cells[sheetInfoKyTruoc.StaticCells[j].CellTemplate.RowIndex - 1, conlkyChot - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfoKyTruoc.StaticCells[j].Value);
                            }
                        }
                    }
                }
                else
                {
                    // Reached on reset, or when no prior-year file exists. Example: checking D_52
                    // with no file still sets column W to 0 in every row that has a column R
                    // static cell, while column AI keeps its earlier values.
                    for (int j = 1; j < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; j++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.ColIndex == conlNamTruoc)
                        {
                            if (!isReadDataFile)
                            {
                                sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.RowIndex - 1, conlkyChot - 1].Value = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged but not rethrown, so the binding or click that called this
                // method carries on with whatever values were already written.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Builds the path of the prior-year data file for a sheet. The result is a list holding
        /// one path: the bare base path when either period date is blank, the full name otherwise,
        /// and "" after an exception. Callers read element [0] directly.
        /// </summary>
        private List<String> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<String> filesPath = new List<string>();
            try
            {
                #region Tao filepath tu dong
                // Tao duong dan datafile
                string filePath = HTKKConfig.DATAFILES + '\\' + TTinChung.mst + '\\' + ToKhaiInfo.SheetInfos[sheetIndex].DataFile; //luu file rieng bt200
                string ngayDauNamTruoc = "";
                string ngayCuoiNamTruoc = "";
                string DonViTinhTruoc = "";

                // The unit suffix in the file name is "NT" for that unit and "VND" for any other
                // DonViTinhMa value.
                if (PeriodInfo.DonViTinhMa == "NT")
                    DonViTinhTruoc = "NT";
                else
                    DonViTinhTruoc = "VND";

                // With a blank period date, no year can be derived, so the base path without a
                // suffix is returned. Such a path does not end in ".xml".
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    filesPath.Add(filePath);
                    return filesPath;
                }


                // Drops the slashes and decrements the year. Example: TuNgay "01/01/Y" gives
                // "0101" followed by Y - 1. If the year is not a number, ConvertToInt falls back
                // to 0, so the text ends in "-1".
                ngayDauNamTruoc = (PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1));
                ngayCuoiNamTruoc = (PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1));

                // Example: Nam Y, period 01/01/Y to 31/12/Y, unit VND and VersionXML "2.0.1" give
                // DataFile_{Y-1}_0101{Y-1}_3112{Y-1}_VND_201.xml under DATAFILES\mst. A missing
                // PeriodInfo date part makes Split index past the end, which lands in the catch.
                filePath = filePath + "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1) + "_" + ngayDauNamTruoc + "_" + ngayCuoiNamTruoc + "_" + DonViTinhTruoc + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                filesPath.Add(filePath);
                #endregion
            }
            catch (Exception ex)
            {
                // Adding "" keeps element [0] present for callers even when the path could not be
                // built.
                filesPath.Add("");
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
            return filesPath;
        }

        /// <summary>
        /// Compares each unlocked current-period cell with the prior-year value held in the
        /// comparison column. When isCheck is set and the two differ, the cell is marked yellow
        /// with the warning text from the last sheet; otherwise any mark is removed. The tab color
        /// is then set from the result. Failures are logged and not rethrown.
        /// </summary>
        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
        {
            try
            {
                /*
                Mức độ lỗi:
                    0: bình thường
                    1: Canh bao
                    2: Bao lỗi
                */
                int level = 0;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];

                List<String> filePathNamTruoc = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);

                int conlNamTruoc = 0;
                int conlkyChot = 0;
                int coliNamTruoc = 0;

                if ((sheetIndex == 0 || sheetIndex == 2 || sheetIndex == 3))
                {
                    conlNamTruoc = HTKKFile.ColumnLettersToIndex("R");
                    conlkyChot = HTKKFile.ColumnLettersToIndex("W");
                    coliNamTruoc = HTKKFile.ColumnLettersToIndex("AI");

                    // Sheets 0, 2 and 3 return early when the prior-year file is missing, leaving
                    // cells and tab color unchanged. Sheet 1 has no early return: its loop skips
                    // every cell and the tab is set to white.
                    if (filePathNamTruoc == null || (filePathNamTruoc != null && !System.IO.File.Exists(filePathNamTruoc[0])))
                        return;
                }
                //B02: Chỉ số cột ngày 1/1 và 31/12: [9-Col.I, 10-Col.J, 14-Col.N]
                if (sheetIndex == 1)
                {
                    conlNamTruoc = HTKKFile.ColumnLettersToIndex("I");
                    conlkyChot = HTKKFile.ColumnLettersToIndex("J");
                    coliNamTruoc = HTKKFile.ColumnLettersToIndex("N");
                }
                // Both texts come from fixed cells in column E of the last sheet, at row indexes
                // 25 and 52.
                string msgCanhBao = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                string msgGhiChu = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[52, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[sheetIndex];
                for (int j = 1; j < info.StaticCells.Count; j++)
                {
                    if (System.IO.File.Exists(filePathNamTruoc[0]))
                    {
                        // Only cells in the current-period column take part, and only if they are
                        // unlocked. A locked cell, such as a subtotal driven by a formula, is
                        // neither marked nor cleared.
                        if ((info.StaticCells[j].CellTemplate.ColIndex == conlkyChot && sheet.Cells[info.StaticCells[j].CellTemplate.RowIndex - 1, conlkyChot - 1].Locked == false))
                        {
                            string val_conlky_chot = GeneralFunctions.GetValueCustom(sheet, info.StaticCells[j].CellTemplate.RowIndex, conlkyChot, "NumberCellType");
                            object val_coliNamTruoc = sheet.Cells[info.StaticCells[j].CellTemplate.RowIndex - 1, coliNamTruoc - 1].Value;
                            // Example: W = 1,000 and AI = 900 with the checkbox set raise a
                            // warning. With the checkbox clear, the same pair clears any earlier
                            // mark instead.
                            if (ConvertHelpers.ConvertToDouble(val_conlky_chot) != ConvertHelpers.ConvertToDouble(val_coliNamTruoc) && isCheck)
                            {
                                // A cell already pink from an error check is neither downgraded to
                                // yellow nor counted in the level, so its error stays visible.
                                if (sheet.Cells[info.StaticCells[j].CellTemplate.RowIndex - 1, conlkyChot - 1].BackColor != Color.Pink)
                                {
                                    level = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheet, info.StaticCells[j].CellTemplate.RowIndex - 1, conlkyChot - 1, msgCanhBao);
                                }

                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, info.StaticCells[j].CellTemplate.RowIndex - 1, conlkyChot - 1, false);
                            }
                        }
                    }
                }

                // This method can produce only level 0 or 1. Level 1 turns a white tab yellow and
                // leaves a pink one pink. Level 0 sets the tab white even if it was pink, and
                // Validate_0 re-applies its own errors afterwards.
                if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                {
                }
                else if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                {
                    return;
                }
                else if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                {
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                }
                else if (level == 0)
                {
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #region Bind thong tin chung co nhung chi tieu thay doi theo don vi tinh toan bo tieu muc Page 3.
        /// <summary>
        /// Copies the stored values of selected sheet 0 rows back into the grid as text. It takes
        /// only the static cells whose XML path belongs to the block chosen by
        /// DoanhNghiepHoatDongLienTuc, so the hidden block does not overwrite the visible one.
        /// </summary>
        public void UpdateThongTinChung(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[0];

                //251;253;255;257 dòng của các chỉ tiêu thay đổi theo kỳ hay theo tháng
                String lstRow = "251;253;255;257";
                // The bound is Count - 1, so the last static cell is not visited.
                for (int j = 0; j < info.StaticCells.Count - 1; j++)
                {
                    // The row filter is a text search of the row number within the semicolon list
                    // "251;253;255;257".
                    if (lstRow.IndexOf(info.StaticCells[j].CellTemplate.RowIndex.ToString()) > -1)
                    {
                        if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                        {
                            // "LT" selects cells whose path contains CDKT_HoatDongLienTuc; any
                            // other value selects CDKT_HoatDongKhongLienTuc.
                            if (info.StaticCells[j].Path.IndexOf("CDKT_HoatDongLienTuc") > -1)
                            {
                                sheet.Cells[info.StaticCells[j].CellTemplate.RowIndex - 1, info.StaticCells[j].CellTemplate.ColIndex - 1].Text = info.StaticCells[j].Value;
                            }
                        }
                        else
                        {
                            if (info.StaticCells[j].Path.IndexOf("CDKT_HoatDongKhongLienTuc") > -1)
                            {
                                sheet.Cells[info.StaticCells[j].CellTemplate.RowIndex - 1, info.StaticCells[j].CellTemplate.ColIndex - 1].Text = info.StaticCells[j].Value;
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
        #endregion

        /// <summary>
        /// After an XML import, re-displays the sheet 0 rows selected by UpdateThongTinChung.
        /// Errors are logged and not rethrown.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                UpdateThongTinChung(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// After an Excel import, does the same as FinishImportXML, refreshing the same sheet 0
        /// rows from the declaration data.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                UpdateThongTinChung(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
