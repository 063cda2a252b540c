/*
 * Drives a four-sheet FarPoint Spread form, plus a last sheet whose cells supply message text: it
 * shapes sheets for display and export, reacts to clicks and edits, checks data before saving, and
 * adjusts the XML on export. PeriodInfo.DoanhNghiepHoatDongLienTuc ("LT" or "KL") picks which row
 * block of sheet 0 and which XML branch survive, and PeriodInfo.DonViTinhMa ("NT" or not) picks
 * two or zero decimals. A boolean cell per sheet makes getSoKyTruoc copy values from a prior-year
 * data file, and checkSoNamTruoc later marks differing cells yellow. Outcomes show as pink, yellow
 * or white tab colors.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class ConsolidatedFinancialReportTt200
    {
        #region Properties

        /// <summary>
        /// Zero-based row bounds used by AutoBindData_0, whose loops hide from the begin index up
        /// to but excluding the end index. rowBeginLT/rowEndLT therefore cover one-based rows 54 to
        /// 174, hidden when the flag is "KL". rowBeginKLT/rowEndKLT cover rows 176 to 253, hidden
        /// when it is "LT".
        /// </summary>
        int rowBeginLT = 53;
        int rowEndLT = 174;
        int rowBeginKLT = 175;
        int rowEndKLT = 253;

        /// <summary>
        /// Bounds used only by SetFPSpreadExp, which passes the begin value and the end value minus
        /// one to GeneralFunctions.setHindenRow. The LT begin here is one higher than rowBeginLT
        /// above.
        /// </summary>
        int rowBeginLTExp = 54;
        int rowEndLTExp = 174;
        int rowBeginKLTExp = 175;
        int rowEndKLTExp = 253;

        HTKKCMCToKhaiInfo tKhaiInfoOld = new HTKKCMCToKhaiInfo();
        #endregion

        #region Export to XML

        /// <summary>
        /// Leaves exactly one of the two CDKT_ branches under CTieuTKhaiChinh. "LT" keeps
        /// CDKT_HoatDongLienTuc; any other value, "KL" and null included, keeps
        /// CDKT_HoatDongKhongLienTuc. The kept branch's ngayLap is copied into TKhaiThue/ngayKy,
        /// the two flag nodes get "true"/"false" text, and the other branch is removed. All paths
        /// are relative to xmlNode. If a node is missing, SelectSingleNode returns null and the
        /// member access throws.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                {

                    // The signing date takes the branch's ngayLap text unchanged; no reformatting
                    // happens here, unlike ExportXML_1 to ExportXML_3.
                    xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy").InnerText =
                         xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc/ngayLap").InnerText;
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongLienTuc").InnerText = "true";
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongKhongLienTuc").InnerText = "false";
                    XmlNode nodeHDKhongLienTuc = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc");
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh").RemoveChild(nodeHDKhongLienTuc);
                }
                else
                {
                    xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy").InnerText =
                            xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc/ngayLap").InnerText;
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongLienTuc").InnerText = "false";
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongKhongLienTuc").InnerText = "true";
                    // Mirror of the LT branch: here the CDKT_HoatDongLienTuc node is removed, so
                    // this path also covers a null or unexpected flag.
                    XmlNode nodeHDLientTuc = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc");
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh").RemoveChild(nodeHDLientTuc);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under the current method's name and rethrown to the caller;
                // the other public methods with this catch behave the same way.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Rewrites PL_KQHDSXKD/PhanKy/ngayLap as yyyy-mm-dd in place. A missing node, or text
        /// shorter than eight characters, is left untouched.
        /// </summary>
        public void ExportXML_1(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode nodeNgayLap = xmlNode.SelectSingleNode("PL_KQHDSXKD/PhanKy/ngayLap");
                if (nodeNgayLap != null)
                {
                    string ngayLap = nodeNgayLap.InnerText;

                    // The length guard keeps the fallback Substring(4, 4) below within range.
                    if (ngayLap.Length >= 8)
                    {
                        string[] parts = ngayLap.Split('/');
                        // With three "/"-separated parts, read as day, month and year, the day and
                        // month are zero-padded: a day of 5 and a month of 3 give yyyy-03-05.
                        // Without three parts, fixed positions are read: the year from characters
                        // 4 to 7, the month from character 2 and the day from character 0. So text
                        // laid out as "5-3-yyyy" also gives yyyy-03-05.
                        nodeNgayLap.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : ngayLap.Substring(4, 4) + "-" + ngayLap.Substring(2, 1).PadLeft(2, '0') + "-" + ngayLap.Substring(0, 1).PadLeft(2, '0');
                        //yyyy-mm-dd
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
        /// Same conversion as ExportXML_1, applied to PL_LCTTTT/PhanKy/ngayLap.
        /// </summary>
        public void ExportXML_2(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode nodeNgayLap = xmlNode.SelectSingleNode("PL_LCTTTT/PhanKy/ngayLap");
                if (nodeNgayLap != null)
                {
                    string ngayLap = nodeNgayLap.InnerText;

                    if (ngayLap.Length >= 8)
                    {
                        string[] parts = ngayLap.Split('/');
                        nodeNgayLap.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : ngayLap.Substring(4, 4) + "-" + ngayLap.Substring(2, 1).PadLeft(2, '0') + "-" + ngayLap.Substring(0, 1).PadLeft(2, '0');
                        //yyyy-mm-dd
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
        /// Same conversion as ExportXML_1, applied to PL_LCTTGT/PhanKy/ngayLap.
        /// </summary>
        public void ExportXML_3(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode nodeNgayLap = xmlNode.SelectSingleNode("PL_LCTTGT/PhanKy/ngayLap");
                if (nodeNgayLap != null)
                {
                    string ngayLap = nodeNgayLap.InnerText;

                    if (ngayLap.Length >= 8)
                    {
                        string[] parts = ngayLap.Split('/');
                        nodeNgayLap.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : ngayLap.Substring(4, 4) + "-" + ngayLap.Substring(2, 1).PadLeft(2, '0') + "-" + ngayLap.Substring(0, 1).PadLeft(2, '0');
                        //yyyy-mm-dd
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

        #region Import && Export Pdf, Excel

        /// <summary>
        /// Adjusts winFpExp sheet by sheet. On sheet 0 it hides the row block and the single row
        /// that the period flag does not use, and for "LT" it writes form-number labels into sheets
        /// 0 to 3. The loop stops before the last sheet, which is never touched. sheetInfos must
        /// hold an entry for each sheet visited. A flag other than "LT" or "KL" hides nothing and
        /// writes no labels.
        /// </summary>
        public void SetFPSpreadExp(FpSpread winFpExp,
                                  List<HTKKCMCSheetInfo> sheetInfos,
                                  HTKKPeriodInfo PeriodInfo,
                                  HTKKCMCToKhaiInfo ToKhaiInfo,
                                  HTKKCMCTTinChungInfo TTinChung,
                                  HTKKHeaderInfo HTKKHeaderInfo)
        {
            try
            {
                for (int i = 0; i < winFpExp.Sheets.Count - 1; i++)
                {
                    SheetView sheet = winFpExp.Sheets[i];
                    HTKKCMCSheetInfo sheetInfo = sheetInfos[i];

                    if (i == 0)
                    {
                        if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                        {
                            // For "LT", the KL block goes: setHindenRow receives 175 and 252, and
                            // zero-based row 22 (one-based 23) is hidden as well.
                            GeneralFunctions.setHindenRow(sheet, rowBeginKLTExp, rowEndKLTExp - 1);

                            sheet.Rows[22].Visible = false;
                        }
                        else if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "KL")
                        {
                            // For "KL", the LT block goes with bounds 54 and 173, plus zero-based
                            // row 21 (one-based 22).
                            GeneralFunctions.setHindenRow(sheet, rowBeginLTExp, rowEndLTExp - 1);

                            sheet.Rows[21].Visible = false;
                        }
                    }
                    // Cell addresses take ColumnLettersToIndex minus one as the zero-based column.
                    // Sheet 0 gets its label at row 5 - 1, that is one-based S5, and sheets 1 to 3
                    // get labels in Z1, T1 and T1.
                    if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                    {
                        if (i == 0)
                            sheet.Cells[5 - 1, HTKKFile.ColumnLettersToIndex("S") - 1].Text = "Mẫu số: B01 - DN-HN";
                        if (i == 1)
                            sheet.Cells[0, HTKKFile.ColumnLettersToIndex("Z") - 1].Text = "Mẫu số: B02 - DN-HN";
                        if (i == 2)
                            sheet.Cells[0, HTKKFile.ColumnLettersToIndex("T") - 1].Text = "Mẫu số: B03 - DN-HN";
                        if (i == 3)
                            sheet.Cells[0, HTKKFile.ColumnLettersToIndex("T") - 1].Text = "Mẫu số: B03 - DN-HN";
                    }
                }

                // Leaves sheet 0 selected after the loop has walked the other sheets.
                winFpExp.ActiveSheetIndex = 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region AutoBindData

        /// <summary>
        /// Sets up sheet 0 from the period flag. It marks K45/L45, hides the unused row block and
        /// one heading row, and unlocks a total cell when its two detail lines sum to zero. It
        /// locks T51 by the D51 flag and, when D52 is true, pulls prior-year values through
        /// getSoKyTruoc. Cells read with double.Parse must hold numbers: a null or non-numeric
        /// Value throws, and the catch logs and rethrows.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {

            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                SheetView sheet = winFpSpread.Sheets[0];


                // The hiding loops below go through ActiveSheet, so sheet 0 must be made active
                // first; otherwise rows of whatever sheet was active would be hidden.
                winFpSpread.ActiveSheetIndex = 0;
                // For "LT", K45 gets "1" and L45 "0"; for "KL", K45 is cleared and L45 gets "1".
                // Any other flag leaves both cells and all rows as they are.
                if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                {
                    //Check Mol
                    sheet.Cells[45 - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Text = "1";
                    sheet.Cells[45 - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Text = "0";

                    //Hidden nhung phan Chi tieu ko su dung
                    for (int irow = rowBeginKLT; irow < rowEndKLT; irow++)
                    {
                        // irow runs from zero-based 175 to 252, that is one-based rows 176 to 253.
                        Row r = winFpSpread.ActiveSheet.Rows[irow];
                        r.Visible = false;

                    }
                    // Zero-based row 2 (the third row) is hidden for "LT"; the "KL" branch hides
                    // the second row instead.
                    winFpSpread.ActiveSheet.Rows[3 - 1].Visible = false;
                }
                else if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "KL")
                {
                    //Check Mol
                    sheet.Cells[45 - 1, HTKKFile.ColumnLettersToIndex("K") - 1].Text = "";
                    sheet.Cells[45 - 1, HTKKFile.ColumnLettersToIndex("L") - 1].Text = "1";


                    //Hidden nhung phan Chi tieu ko su dung
                    for (int irow = rowBeginLT; irow < rowEndLT; irow++)
                    {
                        // Here the LT block goes: zero-based 53 to 173, one-based rows 54 to 174.
                        Row r = winFpSpread.ActiveSheet.Rows[irow];
                        r.Visible = false;

                    }
                    winFpSpread.ActiveSheet.Rows[2 - 1].Visible = false;
                }

                // Columns R and W are zero-based here, while the numbers in matchar are one-based
                // rows.
                int colBegin = HTKKFile.ColumnLettersToIndex("R") - 1;
                int colEnd = HTKKFile.ColumnLettersToIndex("W") - 1;
                int[] matchar = new int[2];
                // Any flag other than "LT" uses the rows 235 and 236, so an unexpected value is
                // handled like "KL" here, even though the hiding above did nothing for it.
                if (PeriodInfo.DoanhNghiepHoatDongLienTuc.ToString() == "LT")
                {
                    matchar[0] = 153;
                    matchar[1] = 154;
                }
                else
                {
                    matchar[0] = 235;
                    matchar[1] = 236;
                }

                // Value.ToString() and double.Parse need a non-null numeric value in R153 and R154
                // (R235 and R236 for "KL"). Parsing follows the current culture.
                double valueR_153 = double.Parse(sheet.Cells[matchar[0] - 1, colBegin].Value.ToString());
                double valueR_154 = double.Parse(sheet.Cells[matchar[1] - 1, colBegin].Value.ToString());

                // The total (one-based row 152 or 234) stays editable only while both detail lines
                // are zero. Otherwise it keeps its template lock; CellChange_0 sets
                // the formula later.
                if ((valueR_153 + valueR_154) == 0)
                {
                    sheet.Cells[matchar[0] - 2, colBegin].Locked = false;
                }

                // Column W gets the same test: if W153 and W154 are both 0, W152 becomes editable.
                double valueW_153 = double.Parse(sheet.Cells[matchar[0] - 1, colEnd].Value.ToString());
                double valueW_154 = double.Parse(sheet.Cells[matchar[1] - 1, colEnd].Value.ToString());

                if ((valueW_153 + valueW_154) == 0)
                {
                    sheet.Cells[matchar[0] - 2, colEnd].Locked = false;
                }

                //So bao cao ngan hang
                int[] arrCellDaBaoCao = GeneralFunctions.ArrayCellId("D_51");
                // ArrayCellId gives a {column, row} pair. The row is passed first to
                // GetValueCustom and both are raised by one, matching the one-based row and column
                // GetValueCustom takes elsewhere here (row 38 and column O in Validate_0).
                string valDaBaoCao = GeneralFunctions.GetValueCustom(sheet, arrCellDaBaoCao[1] + 1, arrCellDaBaoCao[0] + 1, "2");
                // T51 is editable only while D51 reads true. Convert.ToBoolean accepts only "True"
                // or "False" text in any case, returns false for a null string, and throws on
                // anything else.
                sheet.Cells[51 - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = !Convert.ToBoolean(valDaBaoCao);

                //Kiem tra so lieu da doi chieu hay chua
                int[] arrSoBaoCaoNgay = GeneralFunctions.ArrayCellId("D_52");
                string valSoBaoCaoNgay = GeneralFunctions.GetValueCustom(sheet, arrSoBaoCaoNgay[1] + 1, arrSoBaoCaoNgay[0] + 1, "2");
                // With D52 true, prior-year values are loaded without a reset. W is filled only
                // when the sheet's data was not read from a file; AI is filled either way.
                if (ConvertHelpers.ConvertToBool(valSoBaoCaoNgay)) this.getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, ToKhaiInfo.SheetInfos[0].IsReadDataFile, false);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Gives sheet 1 numeric cell types, then loads prior-year values when C17 is true. The
        /// cells affected are the static cells whose template row is 22 to 44 inclusive, except
        /// those in column H. Each gets a NumberCellType with "." as thousands separator, "," as
        /// decimal separator, a leading minus, and bounds from the cell's Validate settings.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {

            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                SheetView sheet = winFpSpread.Sheets[1];


                // The "NT" unit gets two decimal places; any other unit gets zero. The two
                // branches otherwise build the same cell type.
                if (PeriodInfo.DonViTinhMa == "NT")
                {
                    for (int i = 0; i < sheetInfo.StaticCells.Count; i++)
                    {
                        // Template row and column are one-based: the column is compared with
                        // ColumnLettersToIndex("H") unchanged, and both are reduced by one when
                        // the cell is addressed.
                        if (sheetInfo.StaticCells[i].CellTemplate.RowIndex >= 22 && sheetInfo.StaticCells[i].CellTemplate.RowIndex <= 44 && sheetInfo.StaticCells[i].CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("H"))
                        {
                            // A new cell type object is built for each cell, so no two cells share
                            // an instance.
                            FarPoint.Win.Spread.CellType.NumberCellType cellTypeNumber = new FarPoint.Win.Spread.CellType.NumberCellType();
                            cellTypeNumber.Separator = ".";
                            cellTypeNumber.DecimalSeparator = ",";
                            cellTypeNumber.DecimalPlaces = 2;
                            cellTypeNumber.ShowSeparator = true;
                            cellTypeNumber.NegativeFormat = FarPoint.Win.Spread.CellType.NegativeFormat.LeftMinus;
                            // The template's Validate.MaxValue and MinValue, passed through
                            // getMaxNumber and getMinNumber and cast to double, become the range
                            // the cell accepts.
                            cellTypeNumber.MaximumValue = (double)GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[i].Validate.MaxValue);
                            cellTypeNumber.MinimumValue = (double)GeneralFunctions.getMinNumber(sheetInfo.StaticCells[i].Validate.MinValue);

                            sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[i].CellTemplate.ColIndex - 1].CellType = cellTypeNumber;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < sheetInfo.StaticCells.Count; i++)
                    {
                        if (sheetInfo.StaticCells[i].CellTemplate.RowIndex >= 22 && sheetInfo.StaticCells[i].CellTemplate.RowIndex <= 44 && sheetInfo.StaticCells[i].CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("H"))
                        {
                            FarPoint.Win.Spread.CellType.NumberCellType cellTypeNumber = new FarPoint.Win.Spread.CellType.NumberCellType();
                            cellTypeNumber.DecimalPlaces = 0;
                            cellTypeNumber.NegativeFormat = FarPoint.Win.Spread.CellType.NegativeFormat.LeftMinus;
                            cellTypeNumber.Separator = ".";
                            cellTypeNumber.DecimalSeparator = ",";
                            cellTypeNumber.MaximumValue = (double)GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[i].Validate.MaxValue);
                            cellTypeNumber.MinimumValue = (double)GeneralFunctions.getMinNumber(sheetInfo.StaticCells[i].Validate.MinValue);
                            cellTypeNumber.ShowSeparator = true;

                            sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[i].CellTemplate.ColIndex - 1].CellType = cellTypeNumber;

                        }
                    }
                }

                //So bao cao ngan hang
                int[] arrSoBaoCaoNgay = GeneralFunctions.ArrayCellId("C_17");
                string valSoBaoCaoNgay = GeneralFunctions.GetValueCustom(sheet, arrSoBaoCaoNgay[1] + 1, arrSoBaoCaoNgay[0] + 1, "2");
                // When C17 reads true, getSoKyTruoc copies prior-year values for sheet 1, which
                // uses columns I, J and N in place of R, W and AI.
                if (ConvertHelpers.ConvertToBool(valSoBaoCaoNgay)) this.getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, ToKhaiInfo.SheetInfos[1].IsReadDataFile, false);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same cell-type setup as AutoBindData_1, for sheet 2 over template rows 44 to 72
        /// excluding column P. C39 decides whether prior-year values are loaded.
        /// </summary>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                SheetView sheet = winFpSpread.Sheets[2];

                if (PeriodInfo.DonViTinhMa == "NT")
                {
                    for (int i = 0; i < sheetInfo.StaticCells.Count; i++)
                    {
                        if (sheetInfo.StaticCells[i].CellTemplate.RowIndex >= 44 && sheetInfo.StaticCells[i].CellTemplate.RowIndex <= 72 && sheetInfo.StaticCells[i].CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("P"))
                        {
                            FarPoint.Win.Spread.CellType.NumberCellType cellTypeNumber = new FarPoint.Win.Spread.CellType.NumberCellType();
                            cellTypeNumber.Separator = ".";
                            cellTypeNumber.DecimalSeparator = ",";
                            cellTypeNumber.DecimalPlaces = 2;
                            cellTypeNumber.ShowSeparator = true;
                            cellTypeNumber.NegativeFormat = FarPoint.Win.Spread.CellType.NegativeFormat.LeftMinus;
                            cellTypeNumber.MaximumValue = (double)GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[i].Validate.MaxValue);
                            cellTypeNumber.MinimumValue = (double)GeneralFunctions.getMinNumber(sheetInfo.StaticCells[i].Validate.MinValue);

                            sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[i].CellTemplate.ColIndex - 1].CellType = cellTypeNumber;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < sheetInfo.StaticCells.Count; i++)
                    {
                        if (sheetInfo.StaticCells[i].CellTemplate.RowIndex >= 44 && sheetInfo.StaticCells[i].CellTemplate.RowIndex <= 72 && sheetInfo.StaticCells[i].CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("P"))
                        {
                            FarPoint.Win.Spread.CellType.NumberCellType cellTypeNumber = new FarPoint.Win.Spread.CellType.NumberCellType();
                            cellTypeNumber.DecimalPlaces = 0;
                            cellTypeNumber.NegativeFormat = FarPoint.Win.Spread.CellType.NegativeFormat.LeftMinus;
                            cellTypeNumber.Separator = ".";
                            cellTypeNumber.DecimalSeparator = ",";
                            cellTypeNumber.MaximumValue = (double)GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[i].Validate.MaxValue);
                            cellTypeNumber.MinimumValue = (double)GeneralFunctions.getMinNumber(sheetInfo.StaticCells[i].Validate.MinValue);
                            cellTypeNumber.ShowSeparator = true;

                            sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[i].CellTemplate.ColIndex - 1].CellType = cellTypeNumber;

                        }
                    }
                }
                //So bao cao ngan hang
                int[] arrSoBaoCaoNgay = GeneralFunctions.ArrayCellId("C_39");
                string valSoBaoCaoNgay = GeneralFunctions.GetValueCustom(sheet, arrSoBaoCaoNgay[1] + 1, arrSoBaoCaoNgay[0] + 1, "2");
                if (ConvertHelpers.ConvertToBool(valSoBaoCaoNgay)) this.getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, ToKhaiInfo.SheetInfos[1].IsReadDataFile, false);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same cell-type setup as AutoBindData_1, for sheet 3 over template rows 48 to 87
        /// excluding column P. C43 decides whether prior-year values are loaded.
        /// </summary>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[3];
                SheetView sheet = winFpSpread.Sheets[3];

                if (PeriodInfo.DonViTinhMa == "NT")
                {
                    for (int i = 0; i < sheetInfo.StaticCells.Count; i++)
                    {
                        if (sheetInfo.StaticCells[i].CellTemplate.RowIndex >= 48 && sheetInfo.StaticCells[i].CellTemplate.RowIndex <= 87 && sheetInfo.StaticCells[i].CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("P"))
                        {
                            FarPoint.Win.Spread.CellType.NumberCellType cellTypeNumber = new FarPoint.Win.Spread.CellType.NumberCellType();
                            cellTypeNumber.Separator = ".";
                            cellTypeNumber.DecimalSeparator = ",";
                            cellTypeNumber.DecimalPlaces = 2;
                            cellTypeNumber.ShowSeparator = true;
                            cellTypeNumber.NegativeFormat = FarPoint.Win.Spread.CellType.NegativeFormat.LeftMinus;
                            cellTypeNumber.MaximumValue = (double)GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[i].Validate.MaxValue);
                            cellTypeNumber.MinimumValue = (double)GeneralFunctions.getMinNumber(sheetInfo.StaticCells[i].Validate.MinValue);

                            sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[i].CellTemplate.ColIndex - 1].CellType = cellTypeNumber;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < sheetInfo.StaticCells.Count; i++)
                    {
                        if (sheetInfo.StaticCells[i].CellTemplate.RowIndex >= 48 && sheetInfo.StaticCells[i].CellTemplate.RowIndex <= 87 && sheetInfo.StaticCells[i].CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("P"))
                        {
                            FarPoint.Win.Spread.CellType.NumberCellType cellTypeNumber = new FarPoint.Win.Spread.CellType.NumberCellType();
                            cellTypeNumber.DecimalPlaces = 0;
                            cellTypeNumber.NegativeFormat = FarPoint.Win.Spread.CellType.NegativeFormat.LeftMinus;
                            cellTypeNumber.Separator = ".";
                            cellTypeNumber.DecimalSeparator = ",";
                            cellTypeNumber.MaximumValue = (double)GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[i].Validate.MaxValue);
                            cellTypeNumber.MinimumValue = (double)GeneralFunctions.getMinNumber(sheetInfo.StaticCells[i].Validate.MinValue);
                            cellTypeNumber.ShowSeparator = true;
                            sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[i].CellTemplate.ColIndex - 1].CellType = cellTypeNumber;

                        }
                    }
                }
                //So bao cao ngan hang
                int[] arrSoBaoCaoNgay = GeneralFunctions.ArrayCellId("C_43");
                string valSoBaoCaoNgay = GeneralFunctions.GetValueCustom(sheet, arrSoBaoCaoNgay[1] + 1, arrSoBaoCaoNgay[0] + 1, "2");
                if (ConvertHelpers.ConvertToBool(valSoBaoCaoNgay)) this.getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, ToKhaiInfo.SheetInfos[1].IsReadDataFile, false);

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
        /// Kiem tra du tieu chi can dien trong to khai truoc khi cho phep ghi file
        /// </summary>
        /// <returns></returns>
        /// 		
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {

            try
            {
                // SheetInfos must hold at least four entries. A null entry only skips that sheet's
                // checks, and each check may recolor its own tab.
                if (ToKhaiInfo.SheetInfos[0] != null) this.Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[1] != null) this.Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[2] != null) this.Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[3] != null) this.Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);

                // When sheets 2 and 3 are both visible, both tabs turn pink and message "0395" is
                // shown modally. A level-0 entry in levelWarning below can still turn these tabs
                // white.
                if (winFpSpread.Sheets[2].Visible && winFpSpread.Sheets[3].Visible)
                {
                    winFpSpread.TabStrip[2].BackColor = Color.Pink;
                    winFpSpread.TabStrip[3].BackColor = Color.Pink;
                    frmMessage frm = new frmMessage("0395", "3", "1", "Thông báo");
                    frm.ShowDialog();
                }



                // levelWarning maps a tab index to a level. Level 2 makes the tab pink, level 1
                // makes it yellow only if it is white, and level 0 makes it white whatever its
                // color. For example, an entry {1: 0} clears a yellow that checkSoNamTruoc set on
                // tab 1 just before. Other levels change nothing, and each key must be a valid tab
                // index.
                foreach (KeyValuePair<int, int> row in levelWarning)
                {
                    int key = row.Key;
                    int value = row.Value;

                    // Tabs that already have the color for their level are skipped.
                    if (value == 2 && winFpSpread.TabStrip[key].BackColor == Color.Pink)
                    {
                        continue;
                    }
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.Yellow)
                    {
                        continue;
                    }
                    else
                    {
                        //Neu = 2 & = null thì gắn màu pink & nguoc lại
                        if (value == 2 && winFpSpread.TabStrip[key].BackColor != Color.Pink)
                            winFpSpread.TabStrip[key].BackColor = Color.Pink;

                        //Neu muc do = 1 & = null thi gan mau vang & nguoc lai
                        else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                        {
                            winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                        }

                        //Neu muc do =1 & <> mau tra ve mau null & nguoc lai
                        else if (value == 0)
                        {
                            winFpSpread.TabStrip[key].BackColor = Color.White;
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
        /// Checks sheet 0 and sets its tab color. O38 must be non-zero when the unit is "NT", and
        /// T51 must be filled when D51 is true; a failed rule marks that cell pink and raises
        /// saveLevel to 2. After that, checkSoNamTruoc compares W with the prior-year column under
        /// the D52 flag.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 0;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];
                int saveLevel = 0;

                //38. Chỉ tiêu 59	
                int beginRowC38 = 38;
                int colRS = HTKKFile.ColumnLettersToIndex("W");
                int colO = HTKKFile.ColumnLettersToIndex("O");

                string note39 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[45 - 1, HTKKFile.ColumnLettersToIndex("E") - 1].Text.ToString();

                // GetValueCustom takes a one-based row and column here: row 38 and column O read
                // cell O38.
                string valSumD38 = GeneralFunctions.GetValueCustom(sheet, beginRowC38, colO, "NumberCellType");

                // Only the "NT" unit checks O38; for other units, any earlier mark on O38 is left
                // as it is.
                if (PeriodInfo.DonViTinhMa.Equals("NT"))
                {
                    if (ConvertHelpers.ConvertToDouble(valSumD38) == 0)
                    {
                        // The pink mark goes on zero-based O38 and carries the message that
                        // GetMessage returns for E_39.
                        HTKKFile.SetNodeBackGroundPink(sheet, beginRowC38 - 1, colO - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_39")), 0);
                        saveLevel = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, beginRowC38 - 1, colO - 1, false);
                }


                //51. Nếu đã kiểm tra danh sách đơn vị phụ thuộc được ngân hàng đối chiếu thì nhập số đơn vị phụ thuộc ngân hàng đã đối chiếu
                int beginRowC51 = 51;
                int colT = HTKKFile.ColumnLettersToIndex("T");
                int colD = HTKKFile.ColumnLettersToIndex("D");

                // T51 is required only while D51 is true; when D51 is false, any mark on T51 is
                // removed.
                if (ConvertHelpers.ConvertToBool(sheet.Cells[beginRowC51 - 1, colD - 1].Value))
                {
                    if (string.IsNullOrEmpty(sheet.Cells[beginRowC51 - 1, colT - 1].Text))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, beginRowC51 - 1, colT - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_40")), 0);
                        saveLevel = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, beginRowC51 - 1, colT - 1, false);
                }
                else
                    HTKKFile.RemoveValidate(sheet, beginRowC51 - 1, colT - 1, false);


                //Check du lieu dong so 32
                int[] arrSoBaoCaoNgay = GeneralFunctions.ArrayCellId("D_52");
                string valSoBaoCaoNgay = GeneralFunctions.GetValueCustom(sheet, arrSoBaoCaoNgay[1] + 1, arrSoBaoCaoNgay[0] + 1, "2");
                // checkSoNamTruoc sets this tab's color itself before the code below applies
                // saveLevel. A pink from this method therefore wins over its yellow. With
                // saveLevel 0, a yellow tab it left stays yellow, because the last branch skips
                // yellow tabs.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, Convert.ToBoolean(valSoBaoCaoNgay));

                // No change is needed when the tab already has the color for this level.
                if (saveLevel == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink) return;
                if (saveLevel == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow) return;

                //Neu = 2 & = null thì gắn màu pink & nguoc lại
                if (saveLevel == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;

                //Neu muc do = 1 & = null thi gan mau vang & nguoc lai
                else if (saveLevel == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;

                //Neu muc do =1 & <> mau tra ve mau null & nguoc lai
                else if (saveLevel == 0 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Yellow)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;

            }

            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Sheet 1 has no rules of its own; it only runs the prior-year comparison under the C17
        /// flag, and that call also sets the tab color.
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 1;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];

                //Check du lieu dong so 32
                int[] arrSoBaoCaoNgay = GeneralFunctions.ArrayCellId("C_17");
                string valSoBaoCaoNgay = GeneralFunctions.GetValueCustom(sheet, arrSoBaoCaoNgay[1] + 1, arrSoBaoCaoNgay[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, Convert.ToBoolean(valSoBaoCaoNgay));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Sheet 2 uses checkbox C39 here, as AutoBindData_2 and ButtonClick_2 do.
        /// </summary>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // As in Validate_1, only the prior-year comparison runs, and the tab color is left
                // to checkSoNamTruoc.
                int sheetIndex = 2;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];

                //Check du lieu dong so 32
                int[] arrSoBaoCaoNgay = GeneralFunctions.ArrayCellId("C_39");
                string valSoBaoCaoNgay = GeneralFunctions.GetValueCustom(sheet, arrSoBaoCaoNgay[1] + 1, arrSoBaoCaoNgay[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, Convert.ToBoolean(valSoBaoCaoNgay));

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Sheet 3 uses checkbox C43 here, as AutoBindData_3 and ButtonClick_3 do.
        /// </summary>
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // As in Validate_1, only the prior-year comparison runs, under the C43 flag.
                int sheetIndex = 3;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];

                //Check du lieu dong so 32
                int[] arrSoBaoCaoNgay = GeneralFunctions.ArrayCellId("C_43");
                string valSoBaoCaoNgay = GeneralFunctions.GetValueCustom(sheet, arrSoBaoCaoNgay[1] + 1, arrSoBaoCaoNgay[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, Convert.ToBoolean(valSoBaoCaoNgay));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region ButtonClick

        /// <summary>
        /// Handles a click at (idxRow, idxCol) on sheet 0. The position is compared directly with
        /// the {column, row} pairs from ArrayCellId for D51 and D52. Both flags are read on every
        /// call, but only a click on the matching cell acts.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];

                //So bao cao ngan hang
                int[] arrCellDaBaoCao = GeneralFunctions.ArrayCellId("D_51");
                string valDaBaoCao = GeneralFunctions.GetValueCustom(sheet, arrCellDaBaoCao[1] + 1, arrCellDaBaoCao[0] + 1, "2");
                if (idxCol == arrCellDaBaoCao[0] && idxRow == arrCellDaBaoCao[1])
                {
                    // A click on D51 locks T51 and clears its text when D51 is false, so no old
                    // count remains; when D51 is true, T51 becomes editable.
                    sheet.Cells[51 - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = !Convert.ToBoolean(valDaBaoCao);
                    if (!Convert.ToBoolean(valDaBaoCao)) sheet.Cells[51 - 1, HTKKFile.ColumnLettersToIndex("T") - 1].Text = "";
                }

                int[] arrSoBaoCaoNgay = GeneralFunctions.ArrayCellId("D_52");
                string valSoBaoCaoNgay = GeneralFunctions.GetValueCustom(sheet, arrSoBaoCaoNgay[1] + 1, arrSoBaoCaoNgay[0] + 1, "2");

                if (idxCol == arrSoBaoCaoNgay[0] && idxRow == arrSoBaoCaoNgay[1])
                {
                    // A click on D52 passes the negated flag as resetValue. A true flag copies
                    // prior-year values from the file into AI and W. A false flag writes 0 into W
                    // on each row that has a template cell in column R, without reading the file.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, !Convert.ToBoolean(valSoBaoCaoNgay));
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Sheet 1 counterpart of the D52 handling in ButtonClick_0, keyed on C17; values go to
        /// columns J and N.
        /// </summary>
        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[1];

                //So bao cao ngan hang
                int[] arrSoBaoCaoNgay = GeneralFunctions.ArrayCellId("C_17");
                string valSoBaoCaoNgay = GeneralFunctions.GetValueCustom(sheet, arrSoBaoCaoNgay[1] + 1, arrSoBaoCaoNgay[0] + 1, "2");
                if (idxCol == arrSoBaoCaoNgay[0] && idxRow == arrSoBaoCaoNgay[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, !Convert.ToBoolean(valSoBaoCaoNgay));
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sheet 2 counterpart of the D52 handling in ButtonClick_0, keyed on C39.
        /// </summary>
        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[2];

                //So bao cao ngan hang
                int[] arrSoBaoCaoNgay = GeneralFunctions.ArrayCellId("C_39");
                string valSoBaoCaoNgay = GeneralFunctions.GetValueCustom(sheet, arrSoBaoCaoNgay[1] + 1, arrSoBaoCaoNgay[0] + 1, "2");
                if (idxCol == arrSoBaoCaoNgay[0] && idxRow == arrSoBaoCaoNgay[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, !Convert.ToBoolean(valSoBaoCaoNgay));
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Sheet 3 counterpart of the D52 handling in ButtonClick_0, keyed on C43.
        /// </summary>
        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[3];

                //So bao cao ngan hang
                int[] arrSoBaoCaoNgay = GeneralFunctions.ArrayCellId("C_43");
                string valSoBaoCaoNgay = GeneralFunctions.GetValueCustom(sheet, arrSoBaoCaoNgay[1] + 1, arrSoBaoCaoNgay[0] + 1, "2");
                if (idxCol == arrSoBaoCaoNgay[0] && idxRow == arrSoBaoCaoNgay[1])
                {
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, false, !Convert.ToBoolean(valSoBaoCaoNgay));
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region CellChange

        /// <summary>
        /// Handles sheet 0 edits in two parts. The first keeps the total on row 152 (234 for a
        /// non-"LT" flag) tied to its two detail rows, finding the edited cell from ActiveCell. The
        /// second turns positive entries on the listed lines negative, using iRow and iCol, which
        /// the code treats as one-based. It is static and touches no instance state.
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                int colBegin = HTKKFile.ColumnLettersToIndex("R") - 1;
                int colEnd = HTKKFile.ColumnLettersToIndex("W") - 1;
                int[] matchar = new int[2];
                if (PeriodInfo.DoanhNghiepHoatDongLienTuc.ToString() == "LT")
                {
                    matchar[0] = 153;
                    matchar[1] = 154;
                }
                else
                {
                    matchar[0] = 235;
                    matchar[1] = 236;
                }

                // Builds an A1-style name from the zero-based active cell: column index 17 and row
                // index 152 give "R153".
                string cellActiveName = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1).ToString();
                double numberText;
                if (cellActiveName == ("R" + matchar[0]) || cellActiveName == ("R" + matchar[1]))
                {
                    numberText = ConvertHelpers.ConvertToDouble1(sheet.Cells[matchar[0] - 1, colBegin].Text);
                    double numberText1 = ConvertHelpers.ConvertToDouble1(sheet.Cells[matchar[1] - 1, colBegin].Text);

                    // Worked case for "LT": R153 = 0 and R154 = 0 unlock R152 for direct entry.
                    // R153 = 100 locks R152 and gives it the formula R153+R154, so it shows 100.
                    if ((numberText + numberText1) == 0)
                    {
                        sheet.Cells[matchar[0] - 2, colBegin].Locked = false;

                    }
                    else
                    {
                        if (matchar[0] == 153)
                        {
                            sheet.Cells[matchar[0] - 2, colBegin].Locked = true;
                            // While locked, R152 follows the formula and cannot be typed over.
                            sheet.Cells[matchar[0] - 2, colBegin].Formula = "R153+R154";
                        }
                        else
                        {

                            sheet.Cells[matchar[0] - 2, colBegin].Locked = true;
                            sheet.Cells[matchar[0] - 2, colBegin].Formula = "R235+R236";
                        }
                    }
                }

                // Column W follows the same rule: a non-zero W sum locks W152 (W234) under
                // W153+W154 (W235+W236).
                if (cellActiveName == ("W" + matchar[0]) || cellActiveName == ("W" + matchar[1]))
                {
                    double numberText1 = ConvertHelpers.ConvertToDouble1(sheet.Cells[matchar[0] - 1, colEnd].Text);
                    double numberText2 = ConvertHelpers.ConvertToDouble1(sheet.Cells[matchar[1] - 1, colEnd].Text);

                    if ((numberText1 + numberText2) == 0)
                    {
                        sheet.Cells[matchar[0] - 2, colEnd].Locked = false;

                    }
                    else
                    {

                        if (matchar[0] == 153)
                        {
                            sheet.Cells[matchar[0] - 2, colEnd].Locked = true;
                            sheet.Cells[matchar[0] - 2, colEnd].Formula = "W153+W154";
                            sheet.Cells[matchar[0] - 2, colEnd].Locked = true;
                        }
                        else
                        {

                            sheet.Cells[matchar[0] - 2, colEnd].Locked = true;
                            sheet.Cells[matchar[0] - 2, colEnd].Formula = "W235+W236";
                            sheet.Cells[matchar[0] - 2, colEnd].Locked = true;
                        }

                    }
                }


                // Lines whose values must be negative. A positive entry here is multiplied by -1,
                // so typing 500 in R62 stores -500. "Column_Row" must match a whole entry of
                // the list.
                string REPLACE = "R_62;W_62;R_71;W_71;R_75;W_75;R_90;W_90;R_94;W_94;R_97;W_97;R_100;W_100;R_103;W_103;R_111;W_111;R_158;W_158;R_240;W_240";
                string REPLACE_INVERT = "I_43;J_43;I_44;J_44";

                string nameActive;
                // Sign flipping applies only while sheet 0 is the active sheet.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    nameActive = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow.ToString();
                    // Wrapping both the list and the name in semicolons makes the match exact:
                    // "R_6" is looked up as ";R_6;" and does not hit ";R_62;". Zero and negative
                    // values are left as typed.
                    if ((";" + REPLACE + ";").IndexOf(";" + nameActive + ";") >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)(iRow - 1), (int)(iCol - 1)].Value) > 0)
                    {
                        // A later pass over the now-negative value makes no further change.
                        winFpSpread.ActiveSheet.Cells[(int)(iRow - 1), (int)(iCol - 1)].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)(iRow - 1), (int)(iCol - 1)].Value) * -1;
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
        /// Applies the same sign rule on sheet 3 to R65 and W65: a positive 250 typed into W65 is
        /// stored as -250, and only while sheet 3 is active.
        /// </summary>
        public static void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                string REPLACE_INVERT = "R_65;W_65";
                string nameActive;
                if (winFpSpread.ActiveSheetIndex == 3)
                {
                    nameActive = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow.ToString();
                    if ((";" + REPLACE_INVERT + ";").IndexOf(";" + nameActive + ";") >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)(iRow - 1), (int)(iCol - 1)].Value) > 0)
                    {
                        winFpSpread.ActiveSheet.Cells[(int)(iRow - 1), (int)(iCol - 1)].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)(iRow - 1), (int)(iCol - 1)].Value) * -1;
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

        #region CellEditchange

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

        #region Private Funtion

        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool resetValue)
        {
            try
            {
                List<string> listPath = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string pathFile = listPath[0];
                SheetView sheet = winFpSpread.Sheets[sheetIndex];

                // Column numbers are one-based, matching CellTemplate.ColIndex: sheets 0, 2 and 3
                // use R, W and AI, and sheet 1 uses I, J and N.
                int colBaoCaoNH = 0;
                int colOne = 0;
                int colUSD = 0;

                if (sheetIndex == 0 || sheetIndex == 2 || sheetIndex == 3)
                {
                    colBaoCaoNH = HTKKFile.ColumnLettersToIndex("R");
                    colOne = HTKKFile.ColumnLettersToIndex("W");
                    colUSD = HTKKFile.ColumnLettersToIndex("AI");

                }
                if (sheetIndex == 1)
                {
                    colBaoCaoNH = HTKKFile.ColumnLettersToIndex("I");
                    colOne = HTKKFile.ColumnLettersToIndex("J");
                    colUSD = HTKKFile.ColumnLettersToIndex("N");
                }


                if (File.Exists(pathFile) && !resetValue)
                {
                    HTKKCMCSheetInfo sheetInfoOld = new HTKKCMCSheetInfo();
                    sheetInfoOld.GetDetailSheetInfo(pathFile);

                    // The loop starts at 1, so entry 0 of StaticCells is not copied.
                    for (int i = 1; i < sheetInfoOld.StaticCells.Count; i++)
                    {
                        if (sheetInfoOld.StaticCells[i].CellTemplate.ColIndex == colBaoCaoNH)
                        {
                            // Example: a saved R60 of 1500 puts 1500 into AI60 and, when
                            // isReadDataFile is false, into W60 as well.
                            sheet.Cells[sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1, colUSD - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfoOld.StaticCells[i].Value);
                            if (!isReadDataFile)
                            {
                                sheet.Cells[sheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1, colOne - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfoOld.StaticCells[i].Value);
                            }

                        }
                    }
                }
                else
                {
                    // Without a usable file, or on reset, AI keeps its current values; only W is
                    // set to zero.
                    for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == colBaoCaoNH)
                        {
                            if (!isReadDataFile)
                            {
                                sheet.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, colOne - 1].Value = 0;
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
        /// Builds the path of the prior-year data file. It starts from
        /// DATAFILES\&lt;mst&gt;\&lt;DataFile&gt; and adds "_" + (Nam − 1), then "_" + TuNgay's
        /// day, month and year − 1, then "_" + the same for DenNgay. Last come "_" + "NT" or "VND",
        /// "_" + VersionXML with dots and underscores removed, and ".xml". The list always holds
        /// exactly one entry, so callers read [0].
        /// </summary>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> rs = new List<string>();
            try
            {
                // DataFile is taken from the sheet info at sheetIndex, so each sheet can point at
                // its own file.
                string sPath = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string tLenh = "";
                string dViTien = "";
                string strLoaiDVT = "";

                // Any unit other than "NT" is written as "VND" in the file name.
                if (PeriodInfo.DonViTinhMa == "NT") strLoaiDVT = "NT";
                else strLoaiDVT = "VND";

                // With TuNgay or DenNgay missing, the bare base path is returned, with no year
                // suffix or extension.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    rs.Add(sPath);
                    return rs;
                }

                //Tu ngay: dd/MM/yyyy
                tLenh = PeriodInfo.TuNgay.Split('/')[0]
                                         + PeriodInfo.TuNgay.Split('/')[1]
                                         + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString();

                // Each date is split on "/" as dd/MM/yyyy and becomes dd + MM + (yyyy − 1) with no
                // separators.
                dViTien = PeriodInfo.DenNgay.Split('/')[0]
                                         + PeriodInfo.DenNgay.Split('/')[1]
                                         + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1).ToString();

                sPath = sPath + "_"
                             + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString()
                             + "_"
                             + tLenh + "_" + dViTien + "_" + strLoaiDVT
                             + "_"
                             + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "")
                             + ".xml";

                rs.Add(sPath);
            }
            catch (Exception ex)
            {
                // On any error, such as a date with fewer than three parts, the single entry is
                // "", which File.Exists reports as missing.
                rs.Add("");
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

            return rs;
        }

        /// <summary>
        /// Compares the W column (J on sheet 1) with the prior-year value held in AI (N) and marks
        /// differing cells yellow, then sets the tab color from the result. Only unlocked cells
        /// that belong to a template entry in that column are compared. With isCheck false every
        /// compared cell is cleared instead, so turning the flag off removes earlier yellow marks.
        /// Errors are logged, not rethrown.
        /// </summary>
        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
        {
            try
            {
                int saveLevel = 0;
                SheetView sheet = winFpSpread.Sheets[sheetIndex];

                List<string> listPath = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                int colBaoCaoNH = 0;
                int colOne = 0;
                int colUSD = 0;

                if (sheetIndex == 0 || sheetIndex == 2 || sheetIndex == 3)
                {
                    colBaoCaoNH = HTKKFile.ColumnLettersToIndex("R");
                    colOne = HTKKFile.ColumnLettersToIndex("W");
                    colUSD = HTKKFile.ColumnLettersToIndex("AI");

                    // Sheets 0, 2 and 3 return here when no prior-year file exists, leaving their
                    // cell marks and tab color unchanged.
                    if (listPath == null || (listPath != null && !File.Exists(listPath[0]))) return;
                }
                // Sheet 1 has no early return: without a file the loop marks nothing, saveLevel
                // stays 0, and the tab is set white below.
                if (sheetIndex == 1)
                {
                    colBaoCaoNH = HTKKFile.ColumnLettersToIndex("I");
                    colOne = HTKKFile.ColumnLettersToIndex("J");
                    colUSD = HTKKFile.ColumnLettersToIndex("N");
                }

                // Text from E26 on the last sheet becomes the message on each yellow mark.
                string note = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[26 - 1, HTKKFile.ColumnLettersToIndex("E") - 1].Text.ToString();
                string note32 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[53 - 1, HTKKFile.ColumnLettersToIndex("E") - 1].Text.ToString();
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[sheetIndex];
                for (int i = 1; i < sheetInfo.StaticCells.Count; i++)
                {

                    if (File.Exists(listPath[0]))
                    {
                        // Locked cells are skipped, such as a total that CellChange_0 has put
                        // under a formula.
                        if (sheetInfo.StaticCells[i].CellTemplate.ColIndex == colOne && !sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colOne - 1].Locked)
                        {

                            // W is read through GetValueCustom with a one-based row and column,
                            // and AI straight from the cell's Value; both pass through
                            // ConvertToDouble before the comparison.
                            string valyearBefore = GeneralFunctions.GetValueCustom(sheet, sheetInfo.StaticCells[i].CellTemplate.RowIndex, colOne, "NumberCellType");
                            object valinputYear = sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colUSD - 1].Value;

                            // Example: W70 = 1000 and AI70 = 900 with isCheck true mark W70 yellow
                            // and set saveLevel to 1. Equal values, or isCheck false, clear any
                            // mark on W70.
                            if (ConvertHelpers.ConvertToDouble(valyearBefore) != ConvertHelpers.ConvertToDouble(valinputYear) && isCheck)
                            {
                                // A cell that is already pink keeps its pink mark; it neither
                                // raises saveLevel nor gets cleared.
                                if (sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colOne - 1].BackColor != Color.Pink)
                                {
                                    saveLevel = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheet, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colOne - 1, note);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sheet, sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, colOne - 1, false);
                            }

                        }
                    }
                }
                // At level 1, a white tab turns yellow and a pink tab stays pink. At level 0 the
                // tab turns white whatever its color, and Validate_0 may then turn it pink again
                // from its own checks.
                if (saveLevel == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink) return;
                if (saveLevel == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow) return;

                //Neu = 2 & = null thì gắn màu pink & nguoc lại
                if (saveLevel == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;

                //Neu muc do = 1 & = null thi gan mau vang & nguoc lai
                else if (saveLevel == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;

                //Neu muc do =1 & <> mau tra ve mau null & nguoc lai
                else if (saveLevel == 0)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Update Thong Tin Chung

        /// <summary>
        /// Writes stored values back into sheet 0 for template cells on rows 255, 257, 259 and 261.
        /// Only cells whose XML Path lies in the branch chosen by the flag are written: "LT" picks
        /// paths containing CDKT_HoatDongLienTuc, and any other value picks
        /// CDKT_HoatDongKhongLienTuc. Neither name contains the other, so each cell falls into at
        /// most one branch. Errors are logged, not rethrown.
        /// </summary>
        public void UpdateThongTinChung(FpSpread winFpSpread,
                                        HTKKCMCToKhaiInfo ToKhaiInfo,
                                        HTKKCMCTTinChungInfo TTinChung,
                                        HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                string x = "255;257;259;261";
                for (int i = 0; i < sheetInfo.StaticCells.Count - 1; i++)
                {
                    // The row test is a text search for the row number within the
                    // semicolon-separated list.
                    if (x.IndexOf(sheetInfo.StaticCells[i].CellTemplate.RowIndex.ToString()) > -1)
                    {
                        if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                        {
                            if (sheetInfo.StaticCells[i].Path.IndexOf("CDKT_HoatDongLienTuc") > -1)
                            {
                                // Text is set, so the stored string is written into the cell at
                                // its one-based template row and column, each reduced by one.
                                sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[i].CellTemplate.ColIndex - 1].Text = sheetInfo.StaticCells[i].Value;
                            }
                        }
                        else
                        {
                            if (sheetInfo.StaticCells[i].Path.IndexOf("CDKT_HoatDongKhongLienTuc") > -1)
                            {
                                sheet.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[i].CellTemplate.ColIndex - 1].Text = sheetInfo.StaticCells[i].Value;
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
        /// Refreshes the same sheet 0 rows through UpdateThongTinChung, logging any error without
        /// rethrowing it.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread,
                                        HTKKCMCToKhaiInfo ToKhaiInfo,
                                        HTKKCMCTTinChungInfo TTinChung,
                                        HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                UpdateThongTinChung(winFpSpread,
                                   ToKhaiInfo,
                                   TTinChung,
                                   PeriodInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs the same refresh as FinishImportXML.
        /// </summary>
        public void FinishImportExcel(FpSpread winFpSpread,
                                        HTKKCMCToKhaiInfo ToKhaiInfo,
                                        HTKKCMCTTinChungInfo TTinChung,
                                        HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                UpdateThongTinChung(winFpSpread,
                                   ToKhaiInfo,
                                   TTinChung,
                                   PeriodInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
    }
}
