/*
 * Adjusts a four-sheet FarPoint spread and its exported XML for a form whose layout depends on
 * PeriodInfo.DoanhNghiepHoatDongLienTuc ("LT" or "KL") and on whether DonViTinhMa is "NT".
 * AutoBindData sets numeric cell types and hides the row block that does not apply. SetFPSpreadExp
 * and ExportXML_0 do the same for the export spread and the XML. A button or edit handler calls
 * getSoKyTruoc, which reads an XML file named for the year before PeriodInfo.Nam into tKhaiInfoOld
 * and copies its values into the sheet. The Validate methods compare cells with that stored data,
 * and isValidDuLieuTK folds their tab colours with caller warnings into one result.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Reflection;

using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.IO;

namespace TAX.HTKK.Business
 {
    /// <summary>
    /// An instance holds tKhaiInfoOld and the row-range fields. The same instance must serve both
    /// getSoKyTruoc and the Validate calls, or the comparison finds no loaded data. The static
    /// CellChange handlers use none of this state.
    /// </summary>
    public class Tt200FinancialStatement
    {
        #region ExportXML
        /// <summary>
        /// Change element giong bo quy dinh cho export
        /// </summary>
        /// <param name="PeriodInfo"></param>
        /// <param name="xmlNode"></param>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            // Every method here has this shape: an exception is logged under the method's name
            // through HTKKFile.Log and then thrown again to the caller.
            try
            {
                // Only the exact string "LT" takes this branch. "KL", any other value, and null
                // all go to the else branch, which keeps the CDKT_HoatDongKhongLienTuc section.
                if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                {
                    // Paths are relative to xmlNode. Both CDKT sections and both flag nodes must
                    // exist, or the call ends in a logged, rethrown exception. A blank tyGiaQuyDoi
                    // is written as "1".
                    if (HTKKFormater.isNullString(xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc/tyGiaQuyDoi").InnerText))
                        xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc/tyGiaQuyDoi").InnerText = "1";

                    // The two flag nodes always receive opposite texts, "true" and "false", so
                    // exactly one section is marked.
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongLienTuc").InnerText = "true";
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongKhongLienTuc").InnerText = "false";

                    // The section that does not match the flag is removed from CTieuTKhaiChinh, so
                    // only the matching section is exported.
                    XmlNode x = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc");
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh").RemoveChild(x);
                }
                else
                {
                    // This applies the same "1" default to tyGiaQuyDoi, here in the section that
                    // is kept for non-"LT" values.
                    if (HTKKFormater.isNullString(xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc/tyGiaQuyDoi").InnerText))
                        xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc/tyGiaQuyDoi").InnerText = "1";

                    // The flags are reversed compared with the "LT" branch.
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongLienTuc").InnerText = "false";
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongKhongLienTuc").InnerText = "true";

                    XmlNode x = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc");
                    // CDKT_HoatDongLienTuc is dropped here, so the exported form holds only the
                    // other section.
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh").RemoveChild(x);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Change ngay ky ve dung theo quy dinh
        /// </summary>
        /// <param name="PeriodInfo"></param>
        /// <param name="xmlNode"></param>
        public void ExportXML_1(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // When the PL_KQHDSXKD element or its ngayLap is absent, node is null and the XML
                // is left unchanged.
                XmlNode node = xmlNode.SelectSingleNode("PL_KQHDSXKD/PhanKy/ngayLap");
                if (node != null)
                {
                    string strValue = node.InnerText;
                    // Text shorter than eight characters, including an empty ngayLap, is kept as
                    // it is.
                    if (strValue.Length >= 8)
                    {
                        // A day/month/year text is split on '/' and joined as year-month-day, the
                        // month and day padded to two digits. Other text uses characters 4 to 7,
                        // then the single characters at index 2 and 0, each padded the same way.
                        string[] parts = strValue.Split('/');
                        // For example, the parts "7", "9" and "abcd" give "abcd-09-07". The text
                        // "01234567", which has no slash, gives "4567-02-00". A split into two or
                        // four parts also takes the second form.
                        node.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : strValue.Substring(4, 4) + "-" + strValue.Substring(2, 1).PadLeft(2, '0') + "-" + strValue.Substring(0, 1).PadLeft(2, '0');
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
        /// Change ngay ky ve dung theo quy dinh
        /// </summary>
        /// <param name="PeriodInfo"></param>
        /// <param name="xmlNode"></param>
        public void ExportXML_2(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // This uses the same reformatting as ExportXML_1, applied to the
                // direct cash-flow appendix.
                XmlNode node = xmlNode.SelectSingleNode("PL_LCTTTT/PhanKy/ngayLap");
                // A missing PL_LCTTTT or ngayLap node leaves the XML unchanged.
                if (node != null)
                {
                    string strValue = node.InnerText;
                    // As in ExportXML_1, text under eight characters is not touched.
                    if (strValue.Length >= 8)
                    {
                        string[] parts = strValue.Split('/');
                        // Three slash-separated parts are reordered to year-month-day with
                        // two-digit month and day. Any other text takes the fixed-position form.
                        node.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : strValue.Substring(4, 4) + "-" + strValue.Substring(2, 1).PadLeft(2, '0') + "-" + strValue.Substring(0, 1).PadLeft(2, '0');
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
        /// Change ngay ky ve dung theo quy dinh
        /// </summary>
        /// <param name="PeriodInfo"></param>
        /// <param name="xmlNode"></param>
        public void ExportXML_3(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // This uses the same reformatting as ExportXML_1, applied to the
                // indirect cash-flow appendix.
                XmlNode node = xmlNode.SelectSingleNode("PL_LCTTGT/PhanKy/ngayLap");
                // A missing PL_LCTTGT or ngayLap node leaves the XML unchanged.
                if (node != null)
                {
                    string strValue = node.InnerText;
                    // Text under eight characters is kept unchanged.
                    if (strValue.Length >= 8)
                    {
                        string[] parts = strValue.Split('/');
                        // The output is the same year-month-day text that ExportXML_1 produces for
                        // the same input.
                        node.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : strValue.Substring(4, 4) + "-" + strValue.Substring(2, 1).PadLeft(2, '0') + "-" + strValue.Substring(0, 1).PadLeft(2, '0');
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
        /// An cac dong theo trang thai hoat dong lien tuc cho ban xuat
        /// </summary>
        /// <param name="PeriodInfo"></param>
        public void SetFPSpreadExp(FpSpread winFpExp, List<HTKKCMCSheetInfo> sheetInfos, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKHeaderInfo HTKKHeaderInfo)
        {
            try
            {
                int sheetIndex = 0;
                // The loop covers every sheet except the last. sheetInfos is indexed in step, so
                // it needs at least Sheets.Count - 1 entries or the call throws.
                for (sheetIndex = 0; sheetIndex < winFpExp.Sheets.Count - 1; sheetIndex++)
                {
                    SheetView sheetView = winFpExp.Sheets[sheetIndex];
                    HTKKCMCSheetInfo sheetInfo = sheetInfos[sheetIndex];

                    // Only sheet 0 has a case. Every other visited sheet is left as it is.
                    switch (sheetIndex)
                    {
                        case 0:
                            // With "LT", setHindenRow gets rowBeginKLTExp and rowEndKLTExp - 1
                            // (173 and 248), and zero-based row 22 is hidden. With "KL", it gets
                            // 54 and 171, and row 21 is hidden. Any other value hides nothing.
                            if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                            {
                                GeneralFunctions.setHindenRow(sheetView, rowBeginKLTExp, rowEndKLTExp - 1);

                                sheetView.Rows[22].Visible = false;
                            }
                            else if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "KL")
                            {
                                GeneralFunctions.setHindenRow(sheetView, rowBeginLTExp, rowEndLTExp - 1);

                                sheetView.Rows[21].Visible = false;
                            }
                            break;
                    }
                }
                // The first sheet is made active again after the loop.
                winFpExp.ActiveSheetIndex = 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region AutoBind
        /// <summary>
        /// Autobind control spread
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Sheet 0 is paired with SheetInfos[0]. Template RowIndex and ColIndex are treated
                // as one-based, so 1 is subtracted from each when addressing cells.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sheetView = winFpSpread.Sheets[0];

                // With "NT", each template cell strictly between rowBeginLT and rowEndKLT gets two
                // decimal places. That range is template rows 54 to 248. Other units give the same
                // rows whole numbers.
                if (PeriodInfo.DonViTinhMa == "NT")//Don vi tinh ngoai te
                {
                    for (int i = 0; i < sheetInfo.StaticCells.Count; i++)
                    {
                        if (sheetInfo.StaticCells[i].CellTemplate.RowIndex > rowBeginLT && sheetInfo.StaticCells[i].CellTemplate.RowIndex < rowEndKLT)
                        {
                            NumberCellType numberCell = new NumberCellType();
                            numberCell.Separator = ".";
                            numberCell.DecimalSeparator = ",";
                            numberCell.DecimalPlaces = 2;
                            numberCell.ShowSeparator = true;
                            numberCell.NegativeFormat = FarPoint.Win.Spread.CellType.NegativeFormat.UseRegional;
                            // Each cell's limits come from its own template's Validate.MaxValue
                            // and Validate.MinValue through GeneralFunctions.
                            numberCell.MaximumValue = GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[i].Validate.MaxValue);
                            numberCell.MinimumValue = GeneralFunctions.getMinNumber(sheetInfo.StaticCells[i].Validate.MinValue);
                            sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[i].CellTemplate.ColIndex - 1].CellType = numberCell;
                        }
                    }
                    // The cell at zero-based row 37, column O gets a whole-number type from 0 to
                    // 999999999999999 (fifteen nines), and only under "NT".
                    NumberCellType numberCell1 = new NumberCellType();
                    numberCell1.Separator = ".";
                    numberCell1.DecimalSeparator = ",";
                    numberCell1.DecimalPlaces = 0;
                    numberCell1.MinimumValue = 0;
                    numberCell1.ShowSeparator = true;
                    numberCell1.MaximumValue = 999999999999999;
                    sheetView.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].CellType = numberCell1;
                }
                else
                {
                    // Without "NT", that column O cell is set to 0 and painted the same grey for
                    // foreground, background and border, so its value does not show. It is then
                    // locked. The column L cell on that row is cleared.
                    sheetView.Cells[37, HTKKFile.ColumnLettersToIndex("L") - 1].Text = "";
                    sheetView.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].Value = 0;
                    System.Drawing.Color bg = new System.Drawing.Color();
                    bg = System.Drawing.Color.FromArgb(240, 240, 240);
                    sheetView.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].BackColor = bg;
                    sheetView.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].ForeColor = bg;
                    sheetView.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].Border = new FarPoint.Win.BevelBorder(FarPoint.Win.BevelBorderType.Raised, bg, bg);
                    sheetView.Cells[37, HTKKFile.ColumnLettersToIndex("O") - 1].Locked = true;

                    for (int i = 0; i < sheetInfo.StaticCells.Count; i++)
                    {
                        // This uses the same range as the "NT" loop. Only the decimal places
                        // differ.
                        if (sheetInfo.StaticCells[i].CellTemplate.RowIndex > rowBeginLT && sheetInfo.StaticCells[i].CellTemplate.RowIndex < rowEndKLT)
                        {
                            NumberCellType numberCell = new NumberCellType();
                            numberCell.DecimalPlaces = 0;
                            numberCell.NegativeFormat = FarPoint.Win.Spread.CellType.NegativeFormat.UseRegional;
                            numberCell.Separator = ".";
                            numberCell.DecimalSeparator = ",";
                            numberCell.MaximumValue = GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[i].Validate.MaxValue);
                            numberCell.MinimumValue = GeneralFunctions.getMinNumber(sheetInfo.StaticCells[i].Validate.MinValue);
                            numberCell.ShowSeparator = true;
                            sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[i].CellTemplate.ColIndex - 1].CellType = numberCell;
                        }
                    }
                }

                // Sheet 0 is made active before the hiding below, because those loops go through
                // winFpSpread.ActiveSheet, not sheetView.
                winFpSpread.ActiveSheetIndex = 0;

                // With "LT", zero-based row 44 gets "1" in K and "0" in L. Zero-based rows 173 to
                // 248 (rowBeginKLT up to rowEndKLT) are hidden, along with row 2.
                if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                {
                    sheetView.Cells[44, HTKKFile.ColumnLettersToIndex("K") - 1].Text = "1";
                    sheetView.Cells[44, HTKKFile.ColumnLettersToIndex("L") - 1].Text = "0";
                    for (int i = rowBeginKLT; i < rowEndKLT; i++)
                    {
                        Row row = winFpSpread.ActiveSheet.Rows[i];
                        row.Visible = false;
                    }
                    winFpSpread.ActiveSheet.Rows[2].Visible = false;
                }
                else if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "KL")
                {
                    // With "KL", the texts become "" and "1", and rows 53 to 171 (rowBeginLT up to
                    // rowEndLT) are hidden, along with row 1. Any value other than "LT" or "KL"
                    // leaves every row and both cells unchanged.
                    sheetView.Cells[44, HTKKFile.ColumnLettersToIndex("K") - 1].Text = "";
                    sheetView.Cells[44, HTKKFile.ColumnLettersToIndex("L") - 1].Text = "1";
                    for (int i = rowBeginLT; i < rowEndLT; i++)
                    {
                        Row row = winFpSpread.ActiveSheet.Rows[i];
                        row.Visible = false;                        
                    }
                    winFpSpread.ActiveSheet.Rows[1].Visible = false;
                }

                //Check so lieu ky nay bang 0
                int colSLieukỳnayde = HTKKFile.ColumnLettersToIndex("R") - 1;
                int colSLieuky1Nam = HTKKFile.ColumnLettersToIndex("W") - 1;
                // The component rows are one-based: 152 and 153 for "LT", and 232 and 233 for any
                // other value. Their total sits one row above, at zero-based rowIndex[0] - 2. For
                // example, 150 is R151.
                int[] rowIndex = new int[2];
                if (PeriodInfo.DoanhNghiepHoatDongLienTuc.ToString() == "LT")
                {
                    rowIndex[0] = 152;
                    rowIndex[1] = 153;
                }
                else
                {
                    rowIndex[0] = 232;
                    rowIndex[1] = 233;
                }
                // Both component cells must hold a value whose text parses as a number. A null
                // Value or text that does not parse ends in a logged, rethrown exception.
                double a = Double.Parse(sheetView.Cells[rowIndex[0] - 1, colSLieukỳnayde].Value.ToString());
                double b = Double.Parse(sheetView.Cells[rowIndex[1] - 1, colSLieukỳnayde].Value.ToString());
                // If both components are zero, the total row above is unlocked so it can be typed
                // in directly. Otherwise it keeps whatever lock state the template gave it.
                // CellChange_0 applies the same rule while the user edits.
                if (a + b == 0)
                {
                    // For example, R152 = 0 and R153 = 0 unlock R151 so it can be typed in
                    // directly.
                    sheetView.Cells[rowIndex[0] - 2, colSLieukỳnayde].Locked = false;
                }
                // Column W is checked on its own. R151 can be unlocked while W151 keeps its lock,
                // for example when W152 holds 5.
                double c = Double.Parse(sheetView.Cells[rowIndex[0] - 1, colSLieuky1Nam].Value.ToString());
                double d = Double.Parse(sheetView.Cells[rowIndex[1] - 1, colSLieuky1Nam].Value.ToString());
                if (c + d == 0)
                {
                    sheetView.Cells[rowIndex[0] - 2, colSLieuky1Nam].Locked = false;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Autobind control spread
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // This is the same pattern as the template loop in AutoBindData_0, for sheet 1 and
                // template rows 22 to 41 inclusive. Cells outside that range keep their existing
                // type.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                SheetView sheetView = winFpSpread.Sheets[1];

                if (PeriodInfo.DonViTinhMa == "NT")//Don vi tinh ngoai te
                {
                    for (int i = 0; i < sheetInfo.StaticCells.Count; i++)
                    {
                        if (sheetInfo.StaticCells[i].CellTemplate.RowIndex >= 22 && sheetInfo.StaticCells[i].CellTemplate.RowIndex <= 41)
                        {
                            NumberCellType numberCell = new NumberCellType();
                            numberCell.Separator = ".";
                            numberCell.DecimalSeparator = ",";
                            numberCell.DecimalPlaces = 2;
                            numberCell.ShowSeparator = true;
                            numberCell.NegativeFormat = FarPoint.Win.Spread.CellType.NegativeFormat.UseRegional;
                            numberCell.MaximumValue = GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[i].Validate.MaxValue);
                            numberCell.MinimumValue = GeneralFunctions.getMinNumber(sheetInfo.StaticCells[i].Validate.MinValue);
                            sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[i].CellTemplate.ColIndex - 1].CellType = numberCell;
                        }
                    }
                }
                else
                {
                    // Both branches cover the same rows. They differ only in decimal places: two
                    // for "NT" and zero otherwise.
                    for (int i = 0; i < sheetInfo.StaticCells.Count; i++)
                    {
                        if (sheetInfo.StaticCells[i].CellTemplate.RowIndex >= 22 && sheetInfo.StaticCells[i].CellTemplate.RowIndex <= 41)
                        {
                            NumberCellType numberCell = new NumberCellType();
                            numberCell.DecimalPlaces = 0;
                            numberCell.NegativeFormat = FarPoint.Win.Spread.CellType.NegativeFormat.UseRegional;
                            numberCell.Separator = ".";
                            numberCell.DecimalSeparator = ",";
                            numberCell.MaximumValue = GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[i].Validate.MaxValue);
                            numberCell.MinimumValue = GeneralFunctions.getMinNumber(sheetInfo.StaticCells[i].Validate.MinValue);
                            numberCell.ShowSeparator = true;
                            sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[i].CellTemplate.ColIndex - 1].CellType = numberCell;
                        }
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
        /// Autobind control spread
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Sheet 2 uses template rows 44 to 72 inclusive. No rows are hidden on this sheet.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                SheetView sheetView = winFpSpread.Sheets[2];

                if (PeriodInfo.DonViTinhMa == "NT")//Don vi tinh ngoai te
                {
                    for (int i = 0; i < sheetInfo.StaticCells.Count; i++)
                    {
                        // Row bounds here are inclusive, unlike the strict bounds on sheet 0.
                        if (sheetInfo.StaticCells[i].CellTemplate.RowIndex >= 44 && sheetInfo.StaticCells[i].CellTemplate.RowIndex <= 72)
                        {
                            NumberCellType numberCell = new NumberCellType();
                            numberCell.Separator = ".";
                            numberCell.DecimalSeparator = ",";
                            numberCell.DecimalPlaces = 2;
                            numberCell.ShowSeparator = true;
                            numberCell.NegativeFormat = FarPoint.Win.Spread.CellType.NegativeFormat.UseRegional;
                            numberCell.MaximumValue = GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[i].Validate.MaxValue);
                            numberCell.MinimumValue = GeneralFunctions.getMinNumber(sheetInfo.StaticCells[i].Validate.MinValue);
                            sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[i].CellTemplate.ColIndex - 1].CellType = numberCell;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < sheetInfo.StaticCells.Count; i++)
                    {
                        if (sheetInfo.StaticCells[i].CellTemplate.RowIndex >= 44 && sheetInfo.StaticCells[i].CellTemplate.RowIndex <= 72)
                        {
                            NumberCellType numberCell = new NumberCellType();
                            numberCell.DecimalPlaces = 0;
                            numberCell.NegativeFormat = FarPoint.Win.Spread.CellType.NegativeFormat.UseRegional;
                            numberCell.Separator = ".";
                            numberCell.DecimalSeparator = ",";
                            numberCell.MaximumValue = GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[i].Validate.MaxValue);
                            numberCell.MinimumValue = GeneralFunctions.getMinNumber(sheetInfo.StaticCells[i].Validate.MinValue);
                            numberCell.ShowSeparator = true;
                            sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[i].CellTemplate.ColIndex - 1].CellType = numberCell;
                        }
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
        /// Autobind control spread
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Sheet 3 uses template rows 48 to 87 inclusive.
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[3];
                SheetView sheetView = winFpSpread.Sheets[3];

                if (PeriodInfo.DonViTinhMa == "NT")//Don vi tinh ngoai te
                {
                    for (int i = 0; i < sheetInfo.StaticCells.Count; i++)
                    {
                        // The range check compares the template's one-based RowIndex before the -
                        // 1 used for the cell.
                        if (sheetInfo.StaticCells[i].CellTemplate.RowIndex >= 48 && sheetInfo.StaticCells[i].CellTemplate.RowIndex <= 87)
                        {
                            NumberCellType numberCell = new NumberCellType();
                            numberCell.Separator = ".";
                            numberCell.DecimalSeparator = ",";
                            numberCell.DecimalPlaces = 2;
                            numberCell.ShowSeparator = true;
                            numberCell.NegativeFormat = FarPoint.Win.Spread.CellType.NegativeFormat.UseRegional;
                            numberCell.MaximumValue = GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[i].Validate.MaxValue);
                            numberCell.MinimumValue = GeneralFunctions.getMinNumber(sheetInfo.StaticCells[i].Validate.MinValue);
                            sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[i].CellTemplate.ColIndex - 1].CellType = numberCell;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < sheetInfo.StaticCells.Count; i++)
                    {
                        if (sheetInfo.StaticCells[i].CellTemplate.RowIndex >= 48 && sheetInfo.StaticCells[i].CellTemplate.RowIndex <= 87)
                        {
                            NumberCellType numberCell = new NumberCellType();
                            numberCell.DecimalPlaces = 0;
                            numberCell.NegativeFormat = FarPoint.Win.Spread.CellType.NegativeFormat.UseRegional;
                            numberCell.Separator = ".";
                            numberCell.DecimalSeparator = ",";
                            numberCell.MaximumValue = GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[i].Validate.MaxValue);
                            numberCell.MinimumValue = GeneralFunctions.getMinNumber(sheetInfo.StaticCells[i].Validate.MinValue);
                            numberCell.ShowSeparator = true;
                            sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[i].CellTemplate.ColIndex - 1].CellType = numberCell;
                        }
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

        #region Validate
        /// <summary>
        /// Validate data
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public Boolean isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // The result starts true and can only be turned false below. Nothing sets it back
                // to true.
                Boolean isValidate = true;

                // Validate_0 runs for every year. Validate_1 to Validate_3 run only when Nam
                // converts to a number above 2015. Each validator rewrites its own tab colour, so
                // they must run before the tab checks below read those colours.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);

                if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) > 2015)
                {
                    Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                    Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                    Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                }

                // The result becomes false only when all four tabs are non-white. One white tab is
                // enough to pass this check.
                if (winFpSpread.TabStrip[0].BackColor != System.Drawing.Color.White && winFpSpread.TabStrip[1].BackColor != System.Drawing.Color.White && winFpSpread.TabStrip[2].BackColor != System.Drawing.Color.White && winFpSpread.TabStrip[3].BackColor != System.Drawing.Color.White)
                    isValidate = false;

                int key;
                int value;
                // levelWarning maps a tab index to a warning level. Level 2 paints the tab pink.
                // Level 1 paints it yellow only if the tab is still white. Every other case marks
                // the result not valid, and any other level resets the tab to white.
                foreach (KeyValuePair<int, int> pair in levelWarning)
                {
                    key = pair.Key;
                    value = pair.Value;
                    // For example, {1: 2} with tab 1 white turns the tab pink and leaves the
                    // result unchanged. {1: 1} with tab 1 white turns it yellow and makes the
                    // result false. {1: 1} with tab 1 already yellow makes the result false and
                    // changes no colour. Every key must be a valid tab index.
                    if (value == 2 && winFpSpread.TabStrip[key].BackColor != System.Drawing.Color.Pink)
                    {
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.Pink;
                    }
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == System.Drawing.Color.White)
                    {
                        isValidate = false;
                        winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.Yellow;
                    }
                    else
                    {
                        isValidate = false;
                        if (value != 1 && value != 2) winFpSpread.TabStrip[key].BackColor = System.Drawing.Color.White;
                    }
                }

                return isValidate;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validate tab1
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 0;
                // This works on sheet 0 only. Column numbers stay one-based when passed to
                // GetValueCustom. Cell access and the HTKKFile marking helpers get the value minus
                // 1.
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                int level = 0;
                int colSoKyTruoc = HTKKFile.ColumnLettersToIndex("AC");
                int colSo1Nam = HTKKFile.ColumnLettersToIndex("W");
                int colSoKyQuy = HTKKFile.ColumnLettersToIndex("O");
                int i = 38;
                // mess is the text at zero-based row 44, column E of the last sheet. It becomes
                // the note on each flagged cell.
                string mess = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // Row 38, column O is read for every unit, but its value is used only under "NT".
                String strValue = GeneralFunctions.GetValueCustom(sheetView, i, colSoKyQuy, "NumberCellType");
                // Under "NT", a zero in that cell turns it pink with the message looked up for
                // cell id E_39 and raises level to 2. A non-zero value removes the mark. Other
                // units leave the cell untouched.
                if (PeriodInfo.DonViTinhMa.Equals("NT"))
                {
                    if (ConvertHelpers.ConvertToDouble(strValue) == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, i - 1, colSoKyQuy - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_39")), 0);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, i - 1, colSoKyQuy - 1, false);
                    }
                }

                // The comparison needs Nam above 2015 and an earlier getSoKyTruoc call. Before
                // that call SheetInfos is empty and this block is skipped. A sheet that was never
                // loaded holds null in its slot.
                if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) > 2015)
                {
                    if (tKhaiInfoOld.SheetInfos.Count > 0)
                    {
                        if (tKhaiInfoOld.SheetInfos[sheetIndex] != null)
                        {
                            HTKKCMCSheetInfo sheetInfo = tKhaiInfoOld.SheetInfos[sheetIndex];
                            // Entry 0 is skipped, as in getSoKyTruoc. Only stored entries whose
                            // column is W are compared, each against column W on its own template
                            // row.
                            for (int k = 1; k < sheetInfo.StaticCells.Count; k++)
                            {
                                if (sheetInfo.StaticCells[k].CellTemplate.ColIndex == colSo1Nam)
                                {
                                    // The colour before any marking is saved, so it can be
                                    // restored when the cell is cleared or holds a formula.
                                    Color bg = sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].BackColor;
                                    String strFomular = sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].Formula;
                                    String strValSoCu = GeneralFunctions.GetValueCustom(sheetView, sheetInfo.StaticCells[k].CellTemplate.RowIndex, colSo1Nam, "NumberCellType");

                                    // A cell is flagged when its text differs from the stored
                                    // Value and is not blank. For example, stored "100" against
                                    // sheet "120" is flagged. A blank sheet cell clears the mark.
                                    if (strValSoCu != sheetInfo.StaticCells[k].Value && !HTKKFormater.isNullString(strValSoCu))
                                    {
                                        // A cell that is already pink keeps its mark and does not
                                        // raise the level.
                                        if (sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].BackColor != Color.Pink)
                                        {
                                            if (string.IsNullOrEmpty(strFomular))
                                            {
                                                level = 1;
                                                // A cell without a formula turns yellow with mess as
                                                // its note and raises level to 1.
                                                HTKKFile.SetNodeBackGroundYellow(sheetView, sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1, mess);
                                            }
                                            else
                                            {
                                                // A formula cell gets only the note and keeps its
                                                // earlier colour, so it does not raise the level.
                                                sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].Note = mess;
                                                sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].BackColor = bg;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The mark is removed and the saved colour is put back.
                                        // This covers matching cells and blank cells alike.
                                        HTKKFile.RemoveValidate(sheetView, sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1, false);
                                        sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].BackColor = bg;
                                    }
                                }
                            }
                        }
                    }
                }

                // Level 2 paints this sheet's tab pink and level 1 paints it yellow. Level 0
                // always resets the tab to white.
                if (level == 2)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validate tab2
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 1;
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                int level = 0;
                int colSoKyTruoc = HTKKFile.ColumnLettersToIndex("AC");
                int colSo1Nam = HTKKFile.ColumnLettersToIndex("W");
                string mess = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // This check is the same as the prior-year check in Validate_0, applied to
                // sheet 1. See that method for the rules.
                if (tKhaiInfoOld.SheetInfos.Count > 0)
                {
                    // The slot exists once getSoKyTruoc has padded SheetInfos to the sheet count
                    // of ToKhaiInfo.
                    if (tKhaiInfoOld.SheetInfos[sheetIndex] != null)
                    {
                        HTKKCMCSheetInfo sheetInfo = tKhaiInfoOld.SheetInfos[sheetIndex];
                        for (int k = 1; k < sheetInfo.StaticCells.Count; k++)
                        {
                            if (sheetInfo.StaticCells[k].CellTemplate.ColIndex == colSo1Nam)
                            {
                                Color bg = sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].BackColor;
                                String strFomular = sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].Formula;
                                String strValSoCu = GeneralFunctions.GetValueCustom(sheetView, sheetInfo.StaticCells[k].CellTemplate.RowIndex, colSo1Nam, "NumberCellType");

                                if (strValSoCu != sheetInfo.StaticCells[k].Value && !HTKKFormater.isNullString(strValSoCu))
                                {
                                    if (sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].BackColor != Color.Pink)
                                    {
                                        if (string.IsNullOrEmpty(strFomular))
                                        {
                                            level = 1;
                                            HTKKFile.SetNodeBackGroundYellow(sheetView, sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1, mess);
                                        }
                                        else
                                        {
                                            sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].Note = mess;
                                            sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].BackColor = bg;
                                        }
                                    }
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheetView, sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1, false);
                                    sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].BackColor = bg;
                                }
                            }
                        }
                    }
                }

                // level is only ever set to 1 in this method. The tab therefore ends yellow when
                // any cell was flagged and white otherwise, which also clears a colour left by an
                // earlier run.
                if (level == 2 && winFpSpread.TabStrip[0].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validate tab3
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 2;
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                int level = 0;
                int colSoKyTruoc = HTKKFile.ColumnLettersToIndex("AC");
                int colSo1Nam = HTKKFile.ColumnLettersToIndex("W");
                string mess = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // This check is the same as the prior-year check in Validate_0, applied to
                // sheet 2.
                if (tKhaiInfoOld.SheetInfos.Count > 0)
                {
                    // This reads the slot that getSoKyTruoc filled for sheet 2. If that sheet was
                    // never loaded the slot is null.
                    if (tKhaiInfoOld.SheetInfos[sheetIndex] != null)
                    {
                        HTKKCMCSheetInfo sheetInfo = tKhaiInfoOld.SheetInfos[sheetIndex];
                        for (int k = 1; k < sheetInfo.StaticCells.Count; k++)
                        {
                            if (sheetInfo.StaticCells[k].CellTemplate.ColIndex == colSo1Nam)
                            {
                                Color bg = sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].BackColor;
                                String strFomular = sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].Formula;
                                String strValSoCu = GeneralFunctions.GetValueCustom(sheetView, sheetInfo.StaticCells[k].CellTemplate.RowIndex, colSo1Nam, "NumberCellType");

                                if (strValSoCu != sheetInfo.StaticCells[k].Value && !HTKKFormater.isNullString(strValSoCu))
                                {
                                    if (sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].BackColor != Color.Pink)
                                    {
                                        if (string.IsNullOrEmpty(strFomular))
                                        {
                                            level = 1;
                                            HTKKFile.SetNodeBackGroundYellow(sheetView, sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1, mess);
                                        }
                                        else
                                        {
                                            sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].Note = mess;
                                            sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].BackColor = bg;
                                        }
                                    }
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheetView, sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1, false);
                                    sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].BackColor = bg;
                                }
                            }
                        }
                    }
                }

                // As in Validate_1, the tab ends yellow or white.
                if (level == 2 && winFpSpread.TabStrip[0].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validate tab4
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 3;
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                int level = 0;
                int colSoKyTruoc = HTKKFile.ColumnLettersToIndex("AC");
                int colSo1Nam = HTKKFile.ColumnLettersToIndex("W");
                string mess = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[44, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                // This check is the same as the prior-year check in Validate_0, applied to
                // sheet 3.
                if (tKhaiInfoOld.SheetInfos.Count > 0)
                {
                    // This reads the slot that getSoKyTruoc filled for sheet 3.
                    if (tKhaiInfoOld.SheetInfos[sheetIndex] != null)
                    {
                        HTKKCMCSheetInfo sheetInfo = tKhaiInfoOld.SheetInfos[sheetIndex];
                        for (int k = 1; k < sheetInfo.StaticCells.Count; k++)
                        {
                            if (sheetInfo.StaticCells[k].CellTemplate.ColIndex == colSo1Nam)
                            {
                                Color bg = sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].BackColor;
                                String strFomular = sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].Formula;
                                String strValSoCu = GeneralFunctions.GetValueCustom(sheetView, sheetInfo.StaticCells[k].CellTemplate.RowIndex, colSo1Nam, "NumberCellType");

                                if (strValSoCu != sheetInfo.StaticCells[k].Value && !HTKKFormater.isNullString(strValSoCu))
                                {
                                    if (sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].BackColor != Color.Pink)
                                    {
                                        if (string.IsNullOrEmpty(strFomular))
                                        {
                                            level = 1;
                                            HTKKFile.SetNodeBackGroundYellow(sheetView, sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1, mess);
                                        }
                                        else
                                        {
                                            sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].Note = mess;
                                            sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].BackColor = bg;
                                        }
                                    }
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sheetView, sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1, false);
                                    sheetView.Cells[sheetInfo.StaticCells[k].CellTemplate.RowIndex - 1, colSo1Nam - 1].BackColor = bg;
                                }
                            }
                        }
                    }
                }

                // As in Validate_1, the tab ends yellow or white.
                if (level == 2 && winFpSpread.TabStrip[0].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Control Handler
        /// <summary>
        /// Click button pick So Ky Truoc
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
                // The click position is compared zero-based: column D minus 1, row 51. A click on
                // any other cell of sheet 0 does nothing.
                SheetView sheetView = winFpSpread.Sheets[0];
                int colValue = HTKKFile.ColumnLettersToIndex("D") - 1;
                int rowValue = 51;
                if (idxCol == colValue && idxRow == rowValue)
                {
                    // The cell's Value is read as a boolean, with false when it does not convert.
                    // Only true makes getSoKyTruoc load data. Unchecking leaves previously copied
                    // values in place.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, 0, ConvertHelpers.ToBoolOrDefault(sheetView.Cells[rowValue, colValue].Value, false));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Click button pick So Ky Truoc
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
                // Sheet 1's trigger is column B at zero-based row 16.
                SheetView sheetView = winFpSpread.Sheets[1];
                int colValue = HTKKFile.ColumnLettersToIndex("B") - 1;
                int rowValue = 16;
                if (idxCol == colValue && idxRow == rowValue)
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, 1, ConvertHelpers.ToBoolOrDefault(sheetView.Cells[rowValue, colValue].Value, false));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Click button pick So Ky Truoc
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
                // Sheet 2's trigger is column C at zero-based row 38.
                SheetView sheetView = winFpSpread.Sheets[2];
                int colValue = HTKKFile.ColumnLettersToIndex("C") - 1;
                int rowValue = 38;
                if (idxCol == colValue && idxRow == rowValue)
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, 2, ConvertHelpers.ToBoolOrDefault(sheetView.Cells[rowValue, colValue].Value, false));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Click button pick So Ky Truoc
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long idxRow, long idxCol)
        {
            try
            {
                // Sheet 3's trigger is column C at zero-based row 42.
                SheetView sheetView = winFpSpread.Sheets[3];
                int colValue = HTKKFile.ColumnLettersToIndex("C") - 1;
                int rowValue = 42;
                if (idxCol == colValue && idxRow == rowValue)
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, 3, ConvertHelpers.ToBoolOrDefault(sheetView.Cells[rowValue, colValue].Value, false));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Control Event Handler
        /// <summary>
        /// This method is static, so it uses no instance fields. Its row numbers are literals that
        /// match the ones in AutoBindData_0.
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                int colSLieukỳnayde = HTKKFile.ColumnLettersToIndex("R") - 1;
                int colSLieuky1Nam = HTKKFile.ColumnLettersToIndex("W") - 1;
                int[] rowIndex = new int[2];
                // Any value other than "LT" selects rows 232 and 233.
                if (PeriodInfo.DoanhNghiepHoatDongLienTuc.ToString() == "LT")
                {
                    rowIndex[0] = 152;
                    rowIndex[1] = 153;
                }
                else
                {
                    rowIndex[0] = 232;
                    rowIndex[1] = 233;
                }

                // cellid is built from the active cell, not from iRow and iCol, as column letters
                // plus the one-based row, for example "R152".
                string cellid = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) +
                                (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1);
                if (cellid == "R" + rowIndex[0] || cellid == "R" + rowIndex[1])
                {
                    // ConvertToDouble1 reads the displayed Text of both component cells, not their
                    // Value.
                    double a = ConvertHelpers.ConvertToDouble1(sheetView.Cells[rowIndex[0] - 1, colSLieukỳnayde].Text);
                    double b = ConvertHelpers.ConvertToDouble1(sheetView.Cells[rowIndex[1] - 1, colSLieukỳnayde].Text);

                    // When either component row has a value, the total row above becomes a locked
                    // formula that adds the two rows. When both are zero, it is unlocked for
                    // direct entry again. AutoBindData_0 sets the same initial state.
                    if (a + b != 0)
                    {
                        // For example, R152 = 300 and R153 = 0 sum to 300, so R151 is locked and
                        // given the formula R152+R153. Setting both back to 0 unlocks R151 but
                        // leaves its formula set.
                        if (rowIndex[0] == 152)
                        {
                            sheetView.Cells[rowIndex[0] - 2, colSLieukỳnayde].Locked = true;
                            sheetView.Cells[rowIndex[0] - 2, colSLieukỳnayde].Formula = "R152+R153";
                        }
                        else
                        {
                            sheetView.Cells[rowIndex[0] - 2, colSLieukỳnayde].Locked = true;
                            sheetView.Cells[rowIndex[0] - 2, colSLieukỳnayde].Formula = "R232+R233";
                        }
                    }
                    else
                    {
                        sheetView.Cells[rowIndex[0] - 2, colSLieukỳnayde].Locked = false;
                    }
                }

                // Column W follows the same rule with W152+W153 or W232+W233. It reacts only to
                // edits in column W.
                if (cellid == "W" + rowIndex[0] || cellid == "W" + rowIndex[1])
                {
                    double c = ConvertHelpers.ConvertToDouble1(sheetView.Cells[rowIndex[0] - 1, colSLieuky1Nam].Text);
                    double d = ConvertHelpers.ConvertToDouble1(sheetView.Cells[rowIndex[1] - 1, colSLieuky1Nam].Text);

                    if (c + d != 0)
                    {
                        if (rowIndex[0] == 152)
                        {
                            sheetView.Cells[rowIndex[0] - 2, colSLieuky1Nam].Locked = true;
                            sheetView.Cells[rowIndex[0] - 2, colSLieuky1Nam].Formula = "W152+W153";
                            sheetView.Cells[rowIndex[0] - 2, colSLieuky1Nam].Locked = true;
                        }
                        else
                        {
                            sheetView.Cells[rowIndex[0] - 2, colSLieuky1Nam].Locked = true;
                            sheetView.Cells[rowIndex[0] - 2, colSLieuky1Nam].Formula = "W232+W233";
                            sheetView.Cells[rowIndex[0] - 2, colSLieuky1Nam].Locked = true;
                        }
                    }
                    else
                    {
                        sheetView.Cells[rowIndex[0] - 2, colSLieuky1Nam].Locked = false;
                    }
                }
                // Cells are listed as column letter, "_", and 1-based row. The match is on a
                // whole entry of this list.
                String strCellNotNegativeNum = "R_62;W_62;R_71;W_71;R_75;W_75;R_90;W_90;R_94;W_94;R_97;W_97;R_100;W_100;R_103;W_103;R_111;W_111;R_157;W_157;R_237;W_237";
                String strCellNotNegativeNum1 = "I_40;J_40;I_41;J_41";

                String strCell;
                // The sign rule runs only while sheet 0 is active. iCol and iRow are one-based
                // here: the key is the column letters for iCol, "_" and iRow, and the cell read is
                // at iRow - 1, iCol - 1.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    strCell = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow;
                    // Semicolons are added around both the list and the key, so "R_62" cannot
                    // match inside "R_620".
                    if ((";" + strCellNotNegativeNum + ";").IndexOf(";" + strCell + ";") >= 0)
                    {
                        // A positive value is negated in place, so 500 in R62 becomes -500. Zero
                        // and negative values are left alone.
                        if (ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                        {
                            winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * (-1);
                        }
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
                String strCellNotNegativeNum = "R_62;W_62;R_71;W_71;R_75;W_75;R_90;W_90;R_94;W_94;R_97;W_97;R_100;W_100;R_103;W_103;R_111;W_111;R_157;W_157";
                String strCellNotNegativeNum1 = "I_40;J_40;I_41;J_41";

                // Only sheet 1 applies this rule, and only to I_40, J_40, I_41 and J_41. For
                // example, 20 entered in J41 becomes -20.
                if (winFpSpread.ActiveSheetIndex == 1)
                {
                    String strCell = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow;
                    if ((";" + strCellNotNegativeNum1 + ";").IndexOf(";" + strCell + ";") >= 0)
                    {
                        if (ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                        {
                            winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * (-1);
                        }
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
                SheetView sheetView = winFpSpread.Sheets[0];
                // This handler compares iCol and iRow without the "- 1" used in
                // ButtonClick_0. It expects a column index from ColumnLettersToIndex and
                // row 52.
                int colValue = HTKKFile.ColumnLettersToIndex("D");
                int rowValue = 52;
                // If the position does not match, nothing happens.
                if (iCol == colValue && iRow == rowValue)
                {
                    // The boolean comes from the cell at the same rowValue and colValue used in
                    // the comparison. Sheet 0's prior-year data is then loaded only when it is
                    // true.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, 0, ConvertHelpers.ToBoolOrDefault(sheetView.Cells[rowValue, colValue].Value, false));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region funtion
        /// <summary>
        /// Holds the sheet data read from files, one slot per sheet. getSoKyTruoc fills it and
        /// Validate_0 to Validate_3 read it. It lives as long as this instance, and each load
        /// replaces only its own sheet's slot.
        /// </summary>
        private HTKKCMCToKhaiInfo tKhaiInfoOld = new HTKKCMCToKhaiInfo();

        private bool getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int sheetIndex, bool isChecked)
        {
            try
            {
                // An unchecked state returns false at once, before any path is built or file
                // looked up.
                if (!isChecked) return false;
                // On the first load this gets one empty entry per sheet of ToKhaiInfo, so only
                // sheets loaded below are compared.
                if (tKhaiInfoOld.SheetInfos.Count == 0) for (int s = 0; s < ToKhaiInfo.SheetInfos.Count; s++) tKhaiInfoOld.SheetInfos.Add(null);
                // The path starts from HTKKConfig.DATAFILES, then a folder named by TTinChung.mst,
                // then the sheet's DataFile name. A suffix is added to it below.
                String sOldKeyPath = HTKKConfig.DATAFILES + @"\" + TTinChung.mst + @"\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;

                // Nam must parse as an integer or int.Parse throws. With Nam parsed as N and P = N
                // - 1, the name gains _P_0101P_3112P.
                int itempNam = int.Parse(PeriodInfo.Nam) - 1;
                sOldKeyPath += "_" + itempNam.ToString() + "_" + "0101" + itempNam.ToString() + "_" + "3112" + itempNam.ToString() + "";
                // The unit tag is "_NT" for "NT" and "_VND" for every other DonViTinhMa.
                if (PeriodInfo.DonViTinhMa == "NT")
                    sOldKeyPath += "_NT";
                else
                    sOldKeyPath += "_VND";
                // VersionXML loses its dots and underscores, so "a.b_c" becomes "abc", and ".xml"
                // closes the name.
                sOldKeyPath += "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";

                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                int colNo = 0;
                int colCo = 0;
                int colSoKyTruoc = HTKKFile.ColumnLettersToIndex("AC");
                switch (sheetIndex)
                {
                    case 0: case 2: case 3:
                        {
                            colNo = HTKKFile.ColumnLettersToIndex("W");
                            colCo = HTKKFile.ColumnLettersToIndex("R");
                            break;
                        }
                    case 1:
                        {
                            colNo = HTKKFile.ColumnLettersToIndex("J");
                            colCo = HTKKFile.ColumnLettersToIndex("I");
                            break;
                        }
                }
                //Doc file xml so lieu nam truoc vao bang
                if (File.Exists(sOldKeyPath))
                {
                    // The new sheet info replaces only this sheet's slot. When no file exists, the
                    // slot keeps its earlier content and the method returns false.
                    HTKKCMCSheetInfo sheetInfo = new HTKKCMCSheetInfo();
                    sheetInfo.GetDetailSheetInfo(sOldKeyPath);
                    tKhaiInfoOld.SheetInfos[sheetIndex] = sheetInfo;

                    // Entry 0 is skipped. Each entry stored under colCo is converted to a number
                    // and written to colNo and to column AC on its template row. For example, an R
                    // entry on template row 60 sets W60 and AC60.
                    for (int i = 1; i < sheetInfo.StaticCells.Count; i++)
                    {
                        if (sheetInfo.StaticCells[i].CellTemplate.ColIndex == colCo)
                        {
                            sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colNo - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfo.StaticCells[i].Value);
                            sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colSoKyTruoc - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfo.StaticCells[i].Value);
                        }
                    }
                    // Returns true once the file has been read, even if no entry matched colCo.
                    return true;
                }

                // A missing file copies nothing and changes no cell.
                return false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// AutoBindData_0 gives number types to template rows strictly between rowBeginLT and
        /// rowEndKLT. For "KL" it hides zero-based rows from rowBeginLT up to rowEndLT - 1.
        /// </summary>
        private int rowBeginLT = 53;
        private int rowEndLT = 172;

        /// <summary>
        /// For "LT", zero-based rows 173 to 248 are hidden on screen.
        /// </summary>
        private int rowBeginKLT = 173;
        private int rowEndKLT = 249;

        /// <summary>
        /// SetFPSpreadExp passes these bounds to GeneralFunctions.setHindenRow after taking 1 off
        /// each end value. The export range starts at 54, where the on-screen range starts at 53.
        /// </summary>
        private int rowBeginLTExp = 54;
        private int rowEndLTExp = 172;

        /// <summary>
        /// With "LT", the export hides the range from 173, passed with end value 248.
        /// </summary>
        private int rowBeginKLTExp = 173;
        private int rowEndKLTExp = 249;
        #endregion
    }
}
