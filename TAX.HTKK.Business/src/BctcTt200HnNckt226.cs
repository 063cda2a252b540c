using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.IO;
using System.Xml;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Row numbers written as literals in this class are mostly 1-based spreadsheet rows, and
    /// column numbers come from HTKKFile.ColumnLettersToIndex, which is treated as 1-based. Both
    /// are reduced by 1 before they are used with the zero-based Cells and Rows indexers, so R152
    /// is read as Cells[151, 17].
    /// </summary>
    public class BctcTt200HnNckt226
    {
        /// <summary>
        /// Row bounds of the continuous (LT) and non-continuous (KLT) blocks on sheet 0.
        /// AutoBindData_0 uses the plain bounds as zero-based indexes in half-open loops, so with
        /// rowBeginKLT 173 and rowEndKLT 249 it touches indexes 173 to 248. The Exp bounds are
        /// given to SetFPSpreadExp, which passes end - 1. The LT start differs by one between the
        /// two sets (53 against 54).
        /// </summary>
        private int rowBeginLT = 53, rowEndLT = 172, rowBeginKLT = 173, rowEndKLT = 249, rowBeginLTExp = 54, rowEndLTExp = 172, rowBeginKLTExp = 173, rowEndKLTExp = 249;
        private HTKKCMCToKhaiInfo tKhaiInfoOld = new HTKKCMCToKhaiInfo();
        /// <summary>
        /// - Check hoat dong lien tuc hoac ko lien tuc
        /// </summary>
        /// <returns>
        ///  - PeriodInfo : Thong tin ky ke khai.
        ///  - xmlNode    : Phan xml tu tinh nang export xml
        /// </returns>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // Only the exact string "LT" selects the continuous branch, and any other value,
                // including "KL" or an empty one, takes the non-continuous branch. The kept
                // section supplies the signing date, both flags are set as literal "true"/"false"
                // text, and the other section's node is removed. The exported XML therefore
                // carries exactly one of the two balance sheet sections.
                if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                {
                    // The declaration's signing date (ngayKy) is copied from the creation date of
                    // the section being kept, so the ngayLap node must already exist under
                    // CDKT_HoatDongLienTuc. If SelectSingleNode returns null here, the resulting
                    // exception goes to the catch block.
                    xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy").InnerText = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc/ngayLap").InnerText;
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongLienTuc").InnerText = "true";
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongKhongLienTuc").InnerText = "false";
                    XmlNode xmlDel = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc");
                    // RemoveChild runs after the date has been copied. If
                    // CDKT_HoatDongKhongLienTuc is absent, xmlDel is null, and RemoveChild throws,
                    // so the exception is logged and the export stops.
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh").RemoveChild(xmlDel);
                }
                else
                {
                    // Mirror of the continuous branch: the date comes from
                    // CDKT_HoatDongKhongLienTuc, and CDKT_HoatDongLienTuc is the section dropped
                    // below.
                    xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/ngayKy").InnerText = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongKhongLienTuc/ngayLap").InnerText;
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongLienTuc").InnerText = "false";
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/hoatDongKhongLienTuc").InnerText = "true";
                    XmlNode xmlDel = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/CDKT_HoatDongLienTuc");
                    xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh").RemoveChild(xmlDel);
                }
            }
            catch (Exception ex)
            {
                // Every public method that ends this way logs under its own name through
                // HTKKFile.Log and then rethrows, so the caller still sees the failure. The
                // private helpers and the Finish/Update methods further down only log, and return
                // normally.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        /// <summary>
        /// - Xu ly dinh dang ngay tren to khai xuat tu image.
        /// </summary>
        /// <returns>
        ///  - PeriodInfo : Thong tin ky ke khai.
        ///  - xmlNode    : Phan xml tu tinh nang export xml
        /// </returns>
        public void ExportXML_1(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                //ngayLap
                XmlNode xmlNgayLap = xmlNode.SelectSingleNode("PL_KQHDSXKD/PhanKy/ngayLap");
                // The node is optional, and when the appendix has no PhanKy/ngayLap the method
                // leaves the XML untouched.
                if (xmlNgayLap != null)
                {
                    string ngayInKhong = xmlNgayLap.InnerText;
                    // Values shorter than 8 characters are left as they are. That includes an
                    // empty string and short forms such as "1/2/23".
                    if (ngayInKhong.Length >= 8)
                    {
                        string[] parts = ngayInKhong.Split('/');
                        // A day/month/year value with two slashes is turned around into
                        // year-month-day with the day and month padded to two digits, for example
                        // "5/3/2023" becomes "2023-03-05" and "15/10/2023" becomes "2023-10-15". A
                        // value of 8 or more characters that does not split into three parts goes
                        // through the fixed-position Substring branch instead.
                        xmlNgayLap.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : ngayInKhong.Substring(4, 4) + "-" + ngayInKhong.Substring(2, 1).PadLeft(2, '0') + "-" + ngayInKhong.Substring(0, 1).PadLeft(2, '0');
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// This does the same date rewrite as ExportXML_1, but for the signing
        /// part of the direct cash flow report (PL_LCTTTT).
        /// </summary>
        public void ExportXML_2(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                //ngayLap
                XmlNode xmlNgayLap = xmlNode.SelectSingleNode("PL_LCTTTT/PhanKy/ngayLap");
                if (xmlNgayLap != null)
                {
                    string ngayInKhong = xmlNgayLap.InnerText;
                    if (ngayInKhong.Length >= 8)
                    {
                        string[] parts = ngayInKhong.Split('/');
                        // Same conversion as in ExportXML_1: "5/3/2023" becomes "2023-03-05", and
                        // text shorter than 8 characters or a missing node leaves the XML as it
                        // was.
                        xmlNgayLap.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : ngayInKhong.Substring(4, 4) + "-" + ngayInKhong.Substring(2, 1).PadLeft(2, '0') + "-" + ngayInKhong.Substring(0, 1).PadLeft(2, '0');
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Applies the same ngayLap date rewrite to the signing part of PL_LCTTGT, the indirect
        /// cash flow appendix. It has the same rules on a missing node and short text as
        /// ExportXML_1.
        /// </summary>
        public void ExportXML_3(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                //ngayLap
                XmlNode xmlNgayLap = xmlNode.SelectSingleNode("PL_LCTTGT/PhanKy/ngayLap");
                if (xmlNgayLap != null)
                {
                    string ngayInKhong = xmlNgayLap.InnerText;
                    if (ngayInKhong.Length >= 8)
                    {
                        string[] parts = ngayInKhong.Split('/');
                        xmlNgayLap.InnerText = parts.Length == 3 ? parts[2] + "-" + parts[1].PadLeft(2, '0') + "-" + parts[0].PadLeft(2, '0') : ngayInKhong.Substring(4, 4) + "-" + ngayInKhong.Substring(2, 1).PadLeft(2, '0') + "-" + ngayInKhong.Substring(0, 1).PadLeft(2, '0');
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>- Nhung lai file excel de lam viec tiep
        /// </summary>
        /// <returns></returns>
        public void SetFPSpreadExp(FpSpread winFpExp, List<HTKKCMCSheetInfo> sheetInfos, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKHeaderInfo HTKKHeaderInfo)
        {
            try
            {
                // The loop stops before the last sheet, so the final sheet of winFpExp is never
                // touched here. The other methods in this class also read the last sheet (see
                // checkSoNamTruoc) rather than treating it as a form page.
                for (int index = 0; index < winFpExp.Sheets.Count - 1; index++)
                {
                    SheetView sheetView = winFpExp.Sheets[index];

                    //hidden rows sheet1
                    if (index == 0)
                    {
                        // On the first sheet, the block belonging to the other mode is handed to
                        // setHindenRow with the Exp bounds. In LT mode that is zero-based rows 173
                        // to 248, because rowEndKLTExp - 1 is passed. When the mode is neither
                        // "LT" nor "KL", no rows are changed.
                        if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                        {
                            GeneralFunctions.setHindenRow(sheetView, rowBeginKLTExp, rowEndKLTExp - 1);
                            // Zero-based rows 21 and 22 are a pair, and each mode hides the row of
                            // the other one: LT hides index 22 and KL hides index 21.
                            sheetView.Rows[22].Visible = false;
                        }
                        else
                            if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "KL")
                            {
                                GeneralFunctions.setHindenRow(sheetView, rowBeginLTExp, rowEndLTExp - 1);
                                sheetView.Rows[21].Visible = false;
                            }


                    }

                    // Form numbers are written only in LT mode. The Cells index is row 4 on the
                    // first sheet and row 0 on the others. Sheets 2 and 3 both receive the same B
                    // 03 text, and in KL mode the cells keep whatever the template holds.
                    if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                    {
                        //so mau trinh bay
                        if (index == 0) sheetView.Cells[4, HTKKFile.ColumnLettersToIndex("T") - 1].Text = "Mẫu số B 01 - DN";
                        // Sheet 1 carries its form number in column AA, while the other sheets use
                        // column T.
                        if (index == 1) sheetView.Cells[0, HTKKFile.ColumnLettersToIndex("AA") - 1].Text = "Mẫu số B 02 - DN";
                        if (index == 2) sheetView.Cells[0, HTKKFile.ColumnLettersToIndex("T") - 1].Text = "Mẫu số B 03 - DN";
                        if (index == 3) sheetView.Cells[0, HTKKFile.ColumnLettersToIndex("T") - 1].Text = "Mẫu số B 03 - DN";
                    }
                }
                // Returns the user to the first sheet once the layout has been applied to each
                // form sheet.
                winFpExp.ActiveSheetIndex = 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary> So sanh file xml voi excel(đường dẫn file dữ liệu kỳ trước)
        /// </summary>
        /// <returns></returns>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                winFpSpread.ActiveSheetIndex = 0;
                // As in SetFPSpreadExp, only "LT" and "KL" change the layout. Any other value
                // skips both branches but still reaches the row 152/153 (or 232/233) logic below,
                // and that logic treats every non-"LT" value as the non-continuous case.
                if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                {
                    //set gia tri phan cong ty doanh nghiep hoat dong lien tuc
                    sheetView.Cells[44, HTKKFile.ColumnLettersToIndex("K") - 1].Text = "1";
                    // Zero-based row 44 holds the mode markers in columns K and L: LT writes K =
                    // "1", L = "0", and KL writes K = "", L = "1".
                    sheetView.Cells[44, HTKKFile.ColumnLettersToIndex("L") - 1].Text = "0";

                    // The loop covers zero-based rows 173 to 248 because the upper bound is
                    // exclusive. Rows are hidden through winFpSpread.ActiveSheet, which is sheet 0
                    // only because ActiveSheetIndex was set to 0 just above.
                    for (int index = rowBeginKLT; index < rowEndKLT; index++)
                    {
                        Row rowKLT = winFpSpread.ActiveSheet.Rows[index];
                        rowKLT.Visible = false;
                    }
                    // LT hides zero-based row 2 and KL hides row 1. These are the header rows of
                    // the other mode.
                    winFpSpread.ActiveSheet.Rows[2].Visible = false;
                }
                else
                    if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "KL")
                    {
                        //set gia tri phan cong ty doanh nghiep hoat dong khong lien tuc
                        sheetView.Cells[44, HTKKFile.ColumnLettersToIndex("K") - 1].Text = "";
                        sheetView.Cells[44, HTKKFile.ColumnLettersToIndex("L") - 1].Text = "1";

                        // Hides zero-based rows 53 to 171 of the continuous block for a
                        // non-continuous company, because the upper bound rowEndLT is excluded.
                        for (int index = rowBeginLT; index < rowEndLT; index++)
                        {
                            Row rowLT = winFpSpread.ActiveSheet.Rows[index];
                            rowLT.Visible = false;
                        }
                        // Hides the header row of the continuous block, the counterpart of the row
                        // 2 hidden in the LT branch.
                        winFpSpread.ActiveSheet.Rows[1].Visible = false;
                    }

                int cSS1 = HTKKFile.ColumnLettersToIndex("R") - 1;
                int cS1 = HTKKFile.ColumnLettersToIndex("W") - 1;

                // The two detail rows, kept as 1-based numbers, are 152/153 in the continuous
                // block and 232/233 in the non-continuous block. Their total sits one row above
                // the first, at zero-based index rowArrayS1[0] - 2. With 152 that is index 150,
                // which is sheet row 151.
                int[] rowArrayS1 = new int[2];
                if (PeriodInfo.DoanhNghiepHoatDongLienTuc.ToString() == "LT")
                {
                    rowArrayS1[0] = 152; rowArrayS1[1] = 153;
                }
                else
                {
                    rowArrayS1[0] = 232; rowArrayS1[1] = 233;
                }
                // số năm nay
                double value_SS1_152 = double.Parse(sheetView.Cells[rowArrayS1[0] - 1, cSS1].Value.ToString());
                double value_SS1_153 = double.Parse(sheetView.Cells[rowArrayS1[1] - 1, cSS1].Value.ToString());
                // The total above rows 152/153 is left editable only while both detail rows are
                // zero. CellChange_0 locks it and turns it into a sum formula once
                // either row is nonzero.
                if (value_SS1_152 + value_SS1_153 == 0)
                {
                    // Only the unlocking direction happens here. When the sum of the two rows is
                    // nonzero, the cell keeps whatever locked state the template gave it.
                    sheetView.Cells[rowArrayS1[0] - 2, cSS1].Locked = false;
                }

                double value_S1_152 = double.Parse(sheetView.Cells[rowArrayS1[0] - 1, cS1].Value.ToString());
                double value_S1_153 = double.Parse(sheetView.Cells[rowArrayS1[1] - 1, cS1].Value.ToString());
                if (value_S1_152 + value_S1_153 == 0)
                {
                    sheetView.Cells[rowArrayS1[0] - 2, cS1].Locked = false;
                }

                //set default gia trị cho D51 + D52
                int[] D_51 = GeneralFunctions.ArrayCellId("D_51");
                string val_D_51 = GeneralFunctions.GetValueCustom(sheetView, D_51[1] + 1, D_51[0] + 1, "2");
                // The T51 cell (zero-based [50, T]) can be edited only while the D_51 checkbox is
                // ticked. ArrayCellId returns the zero-based column in [0] and row in [1], which
                // become 1-based when passed to GetValueCustom. Convert.ToBoolean needs the
                // returned text to be "True"/"False" in some casing, or it throws.
                sheetView.Cells[50, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = !Convert.ToBoolean(val_D_51);
                int[] D_52 = GeneralFunctions.ArrayCellId("D_52");
                string val_D_52 = GeneralFunctions.GetValueCustom(sheetView, D_52[1] + 1, D_52[0] + 1, "2");
                // When the sheet 0 prior-year checkbox (D_52) is ticked on load, prior-year values
                // are fetched with resetValue false. The sheet's IsReadDataFile flag is passed
                // through, so when it is true only the comparison column is filled and column W
                // keeps its loaded values.
                if (ConvertHelpers.ConvertToBool(val_D_52)) getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, ToKhaiInfo.SheetInfos[0].IsReadDataFile, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary> So sanh file xml voi excel(đường dẫn file dữ liệu kỳ trước)
        /// </summary>
        /// <returns></returns>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[1];
                SheetView sheetView = winFpSpread.Sheets[1];

                //Qui doi don vi tinh
                if (PeriodInfo.DonViTinhMa == "NT")
                {
                    // Every static cell of sheet 1 in template rows 22 to 41, except column H,
                    // gets a new numeric cell type. Foreign currency ("NT") allows two decimals,
                    // and any other unit allows none. Both variants use "." as the thousands
                    // separator and "," as the decimal separator, and show negatives in
                    // parentheses.
                    for (int index = 0; index < sheetInfo.StaticCells.Count; index++)
                    {
                        if (sheetInfo.StaticCells[index].CellTemplate.RowIndex >= 22 && sheetInfo.StaticCells[index].CellTemplate.RowIndex <= 41 && sheetInfo.StaticCells[index].CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("H"))
                        {
                            NumberCellType numberCellType = new NumberCellType();
                            numberCellType.Separator = ".";
                            numberCellType.DecimalSeparator = ",";
                            numberCellType.DecimalPlaces = 2;
                            numberCellType.ShowSeparator = true;
                            numberCellType.NegativeFormat = NegativeFormat.Parentheses;
                            // The bounds come from each cell's own Validate.MaxValue and MinValue
                            // through getMaxNumber/getMinNumber and are cast to double. Each cell
                            // therefore keeps its own range while its format changes.
                            numberCellType.MaximumValue = (double)GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[index].Validate.MaxValue);
                            numberCellType.MinimumValue = (double)GeneralFunctions.getMinNumber(sheetInfo.StaticCells[index].Validate.MinValue);
                            sheetView.Cells[sheetInfo.StaticCells[index].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[index].CellTemplate.ColIndex - 1].CellType = numberCellType;
                        }
                    }
                }
                else
                {
                    for (int index = 0; index < sheetInfo.StaticCells.Count; index++)
                    {
                        if (sheetInfo.StaticCells[index].CellTemplate.RowIndex >= 22 && sheetInfo.StaticCells[index].CellTemplate.RowIndex <= 41 && sheetInfo.StaticCells[index].CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("H"))
                        {
                            NumberCellType numberCellType = new NumberCellType();
                            // Whole units only: with DecimalPlaces 0 a value such as 1234,5 cannot
                            // be kept with its fraction in these cells.
                            numberCellType.DecimalPlaces = 0;
                            numberCellType.NegativeFormat = NegativeFormat.Parentheses;
                            numberCellType.Separator = ".";
                            numberCellType.DecimalSeparator = ",";
                            numberCellType.MaximumValue = (double)GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[index].Validate.MaxValue);
                            numberCellType.MinimumValue = (double)GeneralFunctions.getMinNumber(sheetInfo.StaticCells[index].Validate.MinValue);
                            numberCellType.ShowSeparator = true;
                            sheetView.Cells[sheetInfo.StaticCells[index].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[index].CellTemplate.ColIndex - 1].CellType = numberCellType;
                        }
                    }
                }

                //Thong tin cho phep sửa chỉ tiêu số kỳ trước:
                int[] B_17 = GeneralFunctions.ArrayCellId("B_17");
                string val_B_17 = GeneralFunctions.GetValueCustom(sheetView, B_17[1] + 1, B_17[0] + 1, "2");
                // Same prior-year fetch as on sheet 0, driven by the B_17 checkbox. For sheet 1,
                // getSoKyTruoc uses columns I, J and N instead of R, W and AI.
                if (ConvertHelpers.ConvertToBool(val_B_17)) getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, ToKhaiInfo.SheetInfos[1].IsReadDataFile, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary> So sanh file xml voi excel(đường dẫn file dữ liệu kỳ trước)
        /// </summary>
        /// <returns></returns>
        public void AutoBindData_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[2];
                SheetView sheetView = winFpSpread.Sheets[2];

                //Qui đổi đơn vị tiền tệ
                if (PeriodInfo.DonViTinhMa == "NT")
                {
                    for (int index = 0; index < sheetInfo.StaticCells.Count; index++)
                    {
                        // The cash flow report on sheet 2 applies formats to template rows 44 to
                        // 72 and skips column P. The currency rule is the same as on sheet 1: two
                        // decimals for "NT", otherwise none.
                        if (sheetInfo.StaticCells[index].CellTemplate.RowIndex >= 44 && sheetInfo.StaticCells[index].CellTemplate.RowIndex <= 72 && sheetInfo.StaticCells[index].CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("P"))
                        {
                            NumberCellType numberCellType = new NumberCellType();
                            numberCellType.Separator = ".";
                            numberCellType.DecimalSeparator = ",";
                            numberCellType.DecimalPlaces = 2;
                            numberCellType.ShowSeparator = true;
                            numberCellType.NegativeFormat = NegativeFormat.Parentheses;
                            numberCellType.MaximumValue = (double)GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[index].Validate.MaxValue);
                            numberCellType.MinimumValue = (double)GeneralFunctions.getMinNumber(sheetInfo.StaticCells[index].Validate.MinValue);
                            sheetView.Cells[sheetInfo.StaticCells[index].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[index].CellTemplate.ColIndex - 1].CellType = numberCellType;
                        }
                    }
                }
                else
                {
                    for (int index = 0; index < sheetInfo.StaticCells.Count; index++)
                    {
                        if (sheetInfo.StaticCells[index].CellTemplate.RowIndex >= 44 && sheetInfo.StaticCells[index].CellTemplate.RowIndex <= 72 && sheetInfo.StaticCells[index].CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("P"))
                        {
                            NumberCellType numberCellType = new NumberCellType();
                            numberCellType.DecimalPlaces = 0;
                            numberCellType.NegativeFormat = NegativeFormat.Parentheses;
                            numberCellType.Separator = ".";
                            numberCellType.DecimalSeparator = ",";
                            numberCellType.MaximumValue = (double)GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[index].Validate.MaxValue);
                            numberCellType.MinimumValue = (double)GeneralFunctions.getMinNumber(sheetInfo.StaticCells[index].Validate.MinValue);
                            numberCellType.ShowSeparator = true;
                            sheetView.Cells[sheetInfo.StaticCells[index].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[index].CellTemplate.ColIndex - 1].CellType = numberCellType;
                        }
                    }
                }

                //Thong tin cho phep sửa chỉ tiêu số kỳ trước:
                int[] C_39 = GeneralFunctions.ArrayCellId("C_39");
                string val_C_39 = GeneralFunctions.GetValueCustom(sheetView, C_39[1] + 1, C_39[0] + 1, "2");
                // C_39 is the prior-year edit checkbox of sheet 2. The isReadDataFile flag passed
                // here is taken from SheetInfos[1].
                if (ConvertHelpers.ConvertToBool(val_C_39)) getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, ToKhaiInfo.SheetInfos[1].IsReadDataFile, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary> So sanh file xml voi excel(đường dẫn file dữ liệu kỳ trước)
        /// </summary>
        /// <returns></returns>
        public void AutoBindData_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[3];
                SheetView sheetView = winFpSpread.Sheets[3];

                //Qui đổi đơn vị tiền tệ
                if (PeriodInfo.DonViTinhMa == "NT")
                {
                    for (int index = 0; index < sheetInfo.StaticCells.Count; index++)
                    {
                        // Sheet 3 formats template rows 48 to 87 and skips column P, with the same
                        // two-decimal or zero-decimal choice by currency unit.
                        if (sheetInfo.StaticCells[index].CellTemplate.RowIndex >= 48 && sheetInfo.StaticCells[index].CellTemplate.RowIndex <= 87 && sheetInfo.StaticCells[index].CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("P"))
                        {
                            NumberCellType numberCellType = new NumberCellType();
                            numberCellType.Separator = ".";
                            numberCellType.DecimalSeparator = ",";
                            numberCellType.DecimalPlaces = 2;
                            numberCellType.ShowSeparator = true;
                            numberCellType.NegativeFormat = NegativeFormat.Parentheses;
                            numberCellType.MaximumValue = (double)GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[index].Validate.MaxValue);
                            numberCellType.MinimumValue = (double)GeneralFunctions.getMinNumber(sheetInfo.StaticCells[index].Validate.MinValue);
                            sheetView.Cells[sheetInfo.StaticCells[index].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[index].CellTemplate.ColIndex - 1].CellType = numberCellType;
                        }
                    }
                }
                else
                {
                    for (int index = 0; index < sheetInfo.StaticCells.Count; index++)
                    {
                        if (sheetInfo.StaticCells[index].CellTemplate.RowIndex >= 48 && sheetInfo.StaticCells[index].CellTemplate.RowIndex <= 87 && sheetInfo.StaticCells[index].CellTemplate.ColIndex != HTKKFile.ColumnLettersToIndex("P"))
                        {
                            NumberCellType numberCellType = new NumberCellType();
                            numberCellType.DecimalPlaces = 0;
                            numberCellType.NegativeFormat = NegativeFormat.Parentheses;
                            numberCellType.Separator = ".";
                            numberCellType.DecimalSeparator = ",";
                            numberCellType.MaximumValue = (double)GeneralFunctions.getMaxNumber(sheetInfo.StaticCells[index].Validate.MaxValue);
                            numberCellType.MinimumValue = (double)GeneralFunctions.getMinNumber(sheetInfo.StaticCells[index].Validate.MinValue);
                            numberCellType.ShowSeparator = true;
                            sheetView.Cells[sheetInfo.StaticCells[index].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[index].CellTemplate.ColIndex - 1].CellType = numberCellType;
                        }
                    }
                }

                //Thong tin cho phep sửa chỉ tiêu số kỳ trước:
                int[] C_43 = GeneralFunctions.ArrayCellId("C_43");
                string val_C_43 = GeneralFunctions.GetValueCustom(sheetView, C_43[1] + 1, C_43[0] + 1, "2");
                // C_43 is the prior-year edit checkbox of sheet 3.
                if (ConvertHelpers.ConvertToBool(val_C_43)) getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, ToKhaiInfo.SheetInfos[1].IsReadDataFile, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary> Kiểm tra tính hợp lệ của tờ khai
        /// </summary>
        /// <returns></returns>
        public void isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Each sheet is validated only if its SheetInfos entry is non-null. The order is 0
                // to 3, so by the time the loop below runs, each Validate_n has already set its
                // tab colour.
                if (ToKhaiInfo.SheetInfos[0] != null) //Check thông tin từ sheet 0
                    Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[1] != null) //Check thông tin từ sheet 1
                    Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[2] != null) //Check thông tin từ sheet 2
                    Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                if (ToKhaiInfo.SheetInfos[3] != null) //Check thông tin từ sheet 3
                    Validate_3(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo);
                // When sheets 2 and 3 are both visible, both tabs are turned pink and message code
                // "0395" is shown in a modal dialog. Any later entry in levelWarning for those
                // sheets then meets a pink tab: level 2 skips it, level 1 finds it not white, and
                // only level 0 turns it back to white.
                if (winFpSpread.Sheets[2].Visible && winFpSpread.Sheets[3].Visible)
                {
                    winFpSpread.TabStrip[2].BackColor = Color.Pink;
                    winFpSpread.TabStrip[3].BackColor = Color.Pink;
                    frmMessage frmMessage = new frmMessage("0395", "3", "1", "Thông báo");
                    frmMessage.ShowDialog();
                }
                int sheetIndex, level;
                foreach (KeyValuePair<int, int> kvp in levelWarning)
                {
                    // levelWarning maps a tab index to a severity: 0 means none, 1 means yellow
                    // (warning) and 2 means pink (error). Pink takes priority over yellow. Level 1
                    // recolours only a white tab, so a pink tab stays pink. Level 0 always resets
                    // to white, whatever colour the tab has.
                    sheetIndex = kvp.Key;
                    level = kvp.Value;
                    // Có lỗi đỏ, không ghi đè vàng
                    if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                    { continue; }
                    //Chưa có lỗi vàng thì mới check vàng 
                    if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                    { continue; }
                    //Độ ưu tiên của đỏ cao nhất --> tô đỏ
                    if (level == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                    //Độ ưu tiên thứ 2 --> tô vàng
                    else if (level == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    { winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow; }
                    // Số phát hiện lỗi = 0 -> sheet check màu trắng
                    else if (level == 0)
                    { winFpSpread.TabStrip[sheetIndex].BackColor = Color.White; }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary> Kiểm tra tính hợp lệ của tờ khai
        /// </summary>
        /// <returns></returns>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 0;
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                int flagMessage = 0;

                //O38 phải >0
                int columnMO_38 = HTKKFile.ColumnLettersToIndex("O");
                // Row 38 and column O are passed in 1-based form, because GetValueCustom receives
                // 1-based coordinates here and only the SetNodeBackGroundPink/RemoveValidate calls
                // subtract 1.
                int rowMO_38 = 38;
                string O_38 = GeneralFunctions.GetValueCustom(sheetView, rowMO_38, columnMO_38, "NumberCellType");
                if (PeriodInfo.DonViTinhMa.Equals("NT"))
                {
                    // Only foreign currency declarations must have a nonzero O38. A zero or empty
                    // value turns the cell pink with the message text read from the E_39 cell, and
                    // it sets flagMessage to 2 (error). In the VND case the cell is neither
                    // checked nor cleared.
                    if (ConvertHelpers.ConvertToDouble(O_38) == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowMO_38 - 1, columnMO_38 - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_39")), 0);
                        flagMessage = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, rowMO_38 - 1, columnMO_38 - 1, false);
                    }
                }

                int rowI_50 = 51;
                int colI_50 = HTKKFile.ColumnLettersToIndex("T");//Chi tiêu tên người thay mặt công ty kiểm toán
                int colISignAr = HTKKFile.ColumnLettersToIndex("D");
                // When the D51 checkbox is ticked, the auditor representative name in T51 must be
                // non-empty. When it is unticked, any earlier pink mark on T51 is removed, which
                // matches ButtonClick_0 clearing and locking T51 at the same moment.
                if (ConvertHelpers.ConvertToBool(sheetView.Cells[rowI_50 - 1, colISignAr - 1].Value))
                {
                    if (string.IsNullOrEmpty(sheetView.Cells[rowI_50 - 1, colI_50 - 1].Text))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, rowI_50 - 1, colI_50 - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_40")), 0);
                        flagMessage = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, rowI_50 - 1, colI_50 - 1, false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sheetView, rowI_50 - 1, colI_50 - 1, false);
                }

                //Check chi tiêu cho phép sửa số liệu kỳ trước
                int[] D_52 = GeneralFunctions.ArrayCellId("D_52");
                string val_D_52 = GeneralFunctions.GetValueCustom(sheetView, D_52[1] + 1, D_52[0] + 1, "2");
                // The prior-year comparison runs after the mandatory cell checks, and it can
                // colour the tab itself. The final colouring below keeps a yellow it set when
                // flagMessage is 0.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(val_D_52));

                // Resolves the tab colour from this method's own flag. Pink from an error is never
                // downgraded, and yellow is applied only to a white tab. The final branch keeps a
                // yellow tab yellow when flagMessage is 0, because checkSoNamTruoc may have just
                // set it.
                if (flagMessage == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                    return;
                if (flagMessage == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                    return;
                //Độ ưu tiên của đỏ cao nhất --> tô đỏ
                if (flagMessage == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                //Độ ưu tiên thứ 2 --> tô vàng
                else if (flagMessage == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                // Số phát hiện lỗi = 0 -> sheet check màu trắng
                else if (flagMessage == 0 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Yellow)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary> Kiểm tra tính hợp lệ của tờ khai
        /// </summary>
        /// <returns></returns>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 1;
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                int[] B_17 = GeneralFunctions.ArrayCellId("B_17");
                string val_B_17 = GeneralFunctions.GetValueCustom(sheetView, B_17[1] + 1, B_17[0] + 1, "2");
                // Sheets 1 to 3 have no mandatory-cell checks of their own, so each Validate_n
                // only reads its prior-year checkbox and runs the year-on-year comparison.
                // Convert.ToBoolean throws if the checkbox text is not a boolean literal.
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(val_B_17));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary> Kiểm tra tính hợp lệ của tờ khai
        /// </summary>
        /// <returns></returns>
        public void Validate_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 2;
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                int[] C_39 = GeneralFunctions.ArrayCellId("C_39");
                string val_C_39 = GeneralFunctions.GetValueCustom(sheetView, C_39[1] + 1, C_39[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(val_C_39));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary> Kiểm tra tính hợp lệ của tờ khai
        /// </summary>
        /// <returns></returns>
        public void Validate_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                int sheetIndex = 3;
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                int[] C_43 = GeneralFunctions.ArrayCellId("C_43");
                string val_C_43 = GeneralFunctions.GetValueCustom(sheetView, C_43[1] + 1, C_43[0] + 1, "2");
                checkSoNamTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex, Convert.ToBoolean(val_C_43));
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// -Xử lý sự kiện khi click 1 nút trên tờ khai
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];

                int[] D_51 = GeneralFunctions.ArrayCellId("D_51");
                string val_D_51 = GeneralFunctions.GetValueCustom(sheetView, D_51[1] + 1, D_51[0] + 1, "2");
                // idxRow and idxCol are compared directly with the ArrayCellId result, so they
                // arrive in the same zero-based form. The checkbox value is read after the click
                // and therefore already reflects the new state: unticking D_51 locks T51 and
                // empties it.
                if (idxCol == D_51[0] && idxRow == D_51[1])
                {
                    sheetView.Cells[50, HTKKFile.ColumnLettersToIndex("T") - 1].Locked = !Convert.ToBoolean(val_D_51);
                    if (!Convert.ToBoolean(val_D_51)) sheetView.Cells[50, HTKKFile.ColumnLettersToIndex("T") - 1].Text = "";
                }

                int[] D_52 = GeneralFunctions.ArrayCellId("D_52");
                string val_D_52 = GeneralFunctions.GetValueCustom(sheetView, D_52[1] + 1, D_52[0] + 1, "2");
                if (idxCol == D_52[0] && idxRow == D_52[1])
                {
                    // Ticking the D_52 checkbox loads prior-year values with isReadDataFile false,
                    // so both W and AI receive them. Unticking it passes resetValue true, which
                    // skips the file and sets W to 0 for each R-column static cell.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 0, false, !Convert.ToBoolean(val_D_52));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[1];

                int[] B_17 = GeneralFunctions.ArrayCellId("B_17");
                string val_B_17 = GeneralFunctions.GetValueCustom(sheetView, B_17[1] + 1, B_17[0] + 1, "2");
                if (idxCol == B_17[0] && idxRow == B_17[1])
                {
                    // Same tick/untick behaviour for sheet 1's B_17 checkbox: ticking fills J and
                    // N from the prior-year file, and unticking sets J to 0.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 1, false, !Convert.ToBoolean(val_B_17));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_2(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[2];

                int[] C_39 = GeneralFunctions.ArrayCellId("C_39");
                string val_C_39 = GeneralFunctions.GetValueCustom(sheetView, C_39[1] + 1, C_39[0] + 1, "2");
                if (idxCol == C_39[0] && idxRow == C_39[1])
                {
                    // Same for sheet 2's C_39 checkbox: ticking loads prior-year values into W and
                    // AI, and unticking sets W to 0.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 2, false, !Convert.ToBoolean(val_C_39));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[3];

                int[] C_43 = GeneralFunctions.ArrayCellId("C_43");
                string val_C_43 = GeneralFunctions.GetValueCustom(sheetView, C_43[1] + 1, C_43[0] + 1, "2");
                if (idxCol == C_43[0] && idxRow == C_43[1])
                {
                    // Same for sheet 3's C_43 checkbox.
                    getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, 3, false, !Convert.ToBoolean(val_C_43));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #region - Xử lý sự kiện khi thay đổi dữ liệu trong Spreadsheet -
        /// <summary>Xử lý sự kiện thay đổi dữ liệu trong Spreadsheet
        /// </summary>
        public static void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //Thiết lập giá trị mặc định cho cột giá trị năm trước, cột năm trước
                SheetView sheetView = winFpSpread.Sheets[0];

                // Converts the R and W columns to zero-based indexes. The row pair 152/153 or
                // 232/233 is chosen exactly as in AutoBindData_0, so the two methods must agree on
                // these numbers.
                int cSS1 = HTKKFile.ColumnLettersToIndex("R") - 1;
                int cS1 = HTKKFile.ColumnLettersToIndex("W") - 1;

                int[] rowArrayS1 = new int[2];
                if (PeriodInfo.DoanhNghiepHoatDongLienTuc.ToString() == "LT")
                {
                    rowArrayS1[0] = 152; rowArrayS1[1] = 153;
                }
                else
                {
                    rowArrayS1[0] = 232; rowArrayS1[1] = 233;
                }
                // Builds a 1-based reference such as "R152" from the active cell. The subtotal
                // logic below runs only when that cell is one of the two detail rows in column R
                // or W.
                string cellAC = HTKKFile.ColumnIndexToLetters(winFpSpread.ActiveSheet.ActiveCell.Column.Index + 1) + (winFpSpread.ActiveSheet.ActiveCell.Row.Index + 1);
                double value_SS1_152, value_SS1_153, value_S1_152, value_S1_153;
                // When either detail row in column R is nonzero, the total cell above them is
                // locked and becomes a formula. For example, R152 = 300 and R153 = 0 make R151
                // "R152+R153", which shows 300. When both are zero it is unlocked again for direct
                // entry. Its Formula is not cleared in that case.
                if (cellAC == "R" + rowArrayS1[0] || cellAC == "R" + rowArrayS1[1])
                {
                    value_SS1_152 = ConvertHelpers.ConvertToDouble1(sheetView.Cells[rowArrayS1[0] - 1, cSS1].Text);
                    value_SS1_153 = ConvertHelpers.ConvertToDouble1(sheetView.Cells[rowArrayS1[1] - 1, cSS1].Text);
                    if (value_SS1_152 + value_SS1_153 != 0)
                    {
                        if (rowArrayS1[0] == 152)
                        {
                            sheetView.Cells[rowArrayS1[0] - 2, cSS1].Locked = true;
                            sheetView.Cells[rowArrayS1[0] - 2, cSS1].Formula = "R152+R153";
                        }
                        else
                        {
                            sheetView.Cells[rowArrayS1[0] - 2, cSS1].Locked = true;
                            sheetView.Cells[rowArrayS1[0] - 2, cSS1].Formula = "R232+R233";
                        }
                    }
                    else
                    {
                        // Reverses the lock so the total can be typed by hand while both detail
                        // rows are zero. This matches the initial state set in AutoBindData_0.
                        sheetView.Cells[rowArrayS1[0] - 2, cSS1].Locked = false;
                    }
                }

                if (cellAC == "W" + rowArrayS1[0] || cellAC == "W" + rowArrayS1[1])
                {
                    // Same rule for the prior-year column W: a nonzero W152 or W153 (or W232/W233)
                    // locks the total one row above and sets it to the sum formula.
                    value_S1_152 = ConvertHelpers.ConvertToDouble1(sheetView.Cells[rowArrayS1[0] - 1, cS1].Text);
                    value_S1_153 = ConvertHelpers.ConvertToDouble1(sheetView.Cells[rowArrayS1[1] - 1, cS1].Text);
                    if (value_S1_152 + value_S1_153 != 0)
                    {
                        if (rowArrayS1[0] == 152)
                        {
                            sheetView.Cells[rowArrayS1[0] - 2, cS1].Locked = true;
                            sheetView.Cells[rowArrayS1[0] - 2, cS1].Formula = "W152+W153";
                            sheetView.Cells[rowArrayS1[0] - 2, cS1].Locked = true;
                        }
                        else
                        {
                            sheetView.Cells[rowArrayS1[0] - 2, cS1].Locked = true;
                            sheetView.Cells[rowArrayS1[0] - 2, cS1].Formula = "W232+W233";
                            sheetView.Cells[rowArrayS1[0] - 2, cS1].Locked = true;
                        }
                    }
                    else
                    {
                        sheetView.Cells[rowArrayS1[0] - 2, cS1].Locked = false;
                    }
                }

                // Cells on sheet 0 whose entries must be negative. Each entry is "column_row" in
                // 1-based form, and the list mixes rows of the continuous block (62 to 157) with
                // row 237 of the non-continuous block.
                string KHOANMUC = "R_62;W_62;R_71;W_71;R_75;W_75;R_90;W_90;R_94;W_94;R_97;W_97;R_100;W_100;R_103;W_103;R_111;W_111;R_157;W_157;R_237;W_237";
                string paramId;
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    // paramId has the form "R_62", built from the 1-based column and row of the
                    // changed cell, and must match a whole entry of KHOANMUC.
                    paramId = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow;
                    // Wrapping both the list and paramId in semicolons forces a whole-entry match,
                    // so "R_6" does not match inside "R_62". iRow and iCol are 1-based, as the -1
                    // in the Cells indexer shows.
                    if ((";" + KHOANMUC + ";").IndexOf(";" + paramId + ";") >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                    {
                        // A positive entry is flipped, for example 500 typed into R62 becomes
                        // -500. Zero and negative values are left alone, and writing the negated
                        // value raises no further flip because it is not greater than 0.
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>Xử lý sự kiện thay đổi dữ liệu trong Spreadsheet
        /// </summary>
        public static void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
           HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        #endregion

        //Tự động chuyển số dương thành số âm
        public static void CellChange_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
           HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The only cells handled on sheet 3 are R65 and W65. They use the same whole-entry
                // semicolon match and sign flip as CellChange_0.
                string KHOANMUCNOPNS = "R_65;W_65";
                string paramId;

                // The method reacts only while sheet 3 is active, because the cell is read from
                // and written to winFpSpread.ActiveSheet.
                if (winFpSpread.ActiveSheetIndex == 3)
                {
                    paramId = HTKKFile.ColumnIndexToLetters((int)iCol) + "_" + iRow;
                    if ((";" + KHOANMUCNOPNS + ";").IndexOf(";" + paramId + ";") >= 0 && ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) > 0)
                    {
                        winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value = ConvertHelpers.ConvertToDouble(winFpSpread.ActiveSheet.Cells[(int)iRow - 1, (int)iCol - 1].Value) * -1;
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #region - Xử lý sự kiện khi thay đổi dữ liệu trong Spreadsheet -
        /// <summary>Xử lý sự kiện thay đổi dữ liệu trong Spreadsheet
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
             HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        #endregion

        #region - Xử lý checkbox khi năm trước - 

        /// <summary>
        /// Two flags steer this method. resetValue true always skips the file and zeroes the
        /// prior-year column. isReadDataFile true keeps the prior-year column as it is and writes
        /// only the comparison column, or nothing when no file is read. Exceptions are only logged,
        /// so a failed load leaves the sheet partly updated and the caller carries on.
        /// </summary>
        private void getSoKyTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isReadDataFile, bool resetValue)
        {
            try
            {
                //Đường dẫn file kì trước như sau: %DATAFILESDIR%\\%MST%\\%DataFile%_%NamTruoc%_%tuNgayTruoc%_%denNgayTruoc%_%DVT%_%PhienBan%.xml
                List<string> pathXML = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                // getPathDataFileOld always returns a one-element list, so [0] is safe. The
                // element is an empty string after an internal failure, and File.Exists("") is
                // false.
                string filePath = pathXML[0];
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                int firstColIndex = 0, secondColIndex = 0, sColIndex = 0;
                if (sheetIndex == 0 || sheetIndex == 2 || sheetIndex == 3)
                {
                    firstColIndex = HTKKFile.ColumnLettersToIndex("R");
                    secondColIndex = HTKKFile.ColumnLettersToIndex("W");
                    sColIndex = HTKKFile.ColumnLettersToIndex("AI");
                }
                if (sheetIndex == 1)
                {
                    firstColIndex = HTKKFile.ColumnLettersToIndex("I");
                    secondColIndex = HTKKFile.ColumnLettersToIndex("J");
                    sColIndex = HTKKFile.ColumnLettersToIndex("N");
                }

                //load TK file xml , so sanh data cua N-1 voi N-0  
                if (File.Exists(filePath) && !resetValue)
                {
                    #region - Tạo thông tin tờ khai sheetN-1 từ file dataOld -

                    // The prior-year declaration is read into a fresh sheet info object by
                    // GetDetailSheetInfo, and nothing is written back to ToKhaiInfo.
                    HTKKCMCSheetInfo sheetInfoN_1 = new HTKKCMCSheetInfo();
                    sheetInfoN_1.GetDetailSheetInfo(filePath);

                    // The loop starts at the second static cell (j = 1) and picks only cells whose
                    // template column is the current-year column of the old file. Those values
                    // become this year's prior-year figures on the same row.
                    for (int j = 1; j < sheetInfoN_1.StaticCells.Count; j++)
                    {
                        if (sheetInfoN_1.StaticCells[j].CellTemplate.ColIndex == firstColIndex)
                        {
                            // The comparison column is always refreshed. checkSoNamTruoc later
                            // compares W against it, so a W value edited after loading is flagged
                            // as differing from the file.
                            sheetView.Cells[sheetInfoN_1.StaticCells[j].CellTemplate.RowIndex - 1, sColIndex - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfoN_1.StaticCells[j].Value);
                            if (!isReadDataFile)
                            {
                                sheetView.Cells[sheetInfoN_1.StaticCells[j].CellTemplate.RowIndex - 1, secondColIndex - 1].Value = ConvertHelpers.ConvertToDouble(sheetInfoN_1.StaticCells[j].Value);
                            }
                        }
                    }

                    #endregion
                }
                else
                {
                    //Trường hợp không lấy được file kì trước
                    for (int j = 1; j < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; j++)
                    {
                        // Runs when no old file exists, when the path is empty, or when resetValue
                        // is true. For each static cell in the current-year column, the prior-year
                        // cell on the same row becomes 0, unless the data was read from a file.
                        // The comparison column is never touched in this branch.
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.ColIndex == firstColIndex)
                        {
                            if (!isReadDataFile)
                            {
                                sheetView.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[j].CellTemplate.RowIndex - 1, secondColIndex - 1].Value = 0;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Lấy đường dẫn file dữ liệu kỳ trước
        /// </summary>
        /// <param name="ToKhaiInfo">Thông tin tờ khai</param>
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Thông tin kỳ kê khai</param>
        /// <param name="HeaderInfo"></param>
        /// <param name="sheetIndex"></param>
        /// <returns>Đường dẫn file</returns>
        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            // Builds the path of last period's data file. With DATAFILES "D:\Data", mst "<mst>",
            // DataFile "BCTC", TuNgay "01/01/2023", DenNgay "31/12/2023", Nam "2023", VND and
            // VersionXML "2.0.1", the result is
            // D:\Data\<mst>\BCTC_2022_01012022_31122022_VND_201.xml.
            List<string> listPathDataFile = new List<string>();
            try
            {
                string pathDataFile;
                string startDateOld;
                string endDateOld;
                string currencyType;


                // This is the base path without the period suffix. It is returned unchanged when
                // either period date is missing, so the existence check in the callers then looks
                // for a file named after DataFile alone.
                pathDataFile = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;

                startDateOld = "";
                endDateOld = "";
                currencyType = "";

                if (PeriodInfo.DonViTinhMa == "NT") currencyType = "NT";
                else currencyType = "VND";

                // The dates must be in dd/MM/yyyy form with at least three slash-separated parts.
                // Fewer parts throw, and the catch then returns the list holding an empty path.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    listPathDataFile.Add(pathDataFile);
                    return listPathDataFile;
                }

                // The day and month are joined without separators and the year is lowered by one,
                // so "01/04/2023" gives "01042022". A year that does not parse becomes 0 - 1 = -1.
                startDateOld = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString();
                endDateOld = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1).ToString();

                // The suffix is the previous Nam, both shifted dates, "NT" or "VND", and the XML
                // version with dots and underscores removed. Nam "2023" gives "2022", and a
                // non-numeric Nam gives "-1".
                pathDataFile += "_" + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() + "_" + startDateOld + "_" + endDateOld + "_" + currencyType + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                listPathDataFile.Add(pathDataFile);
            }
            catch (Exception ex)
            {
                // Adds an empty path on failure, so callers still get exactly one element and
                // File.Exists reports false.
                listPathDataFile.Add("");
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return listPathDataFile;

        }

        /// <summary>
        /// Compares each editable prior-year cell (W, or J on sheet 1) against the comparison
        /// column (AI, or N) that getSoKyTruoc filled, and marks differences yellow only when
        /// isCheck is true. flagMessage never reaches 2 in this method, so it only produces white
        /// or yellow.
        /// </summary>
        private void checkSoNamTruoc(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheck)
        {
            try
            {
                int flagMessage = 0;
                SheetView sheetView = winFpSpread.Sheets[sheetIndex];
                List<string> filePath = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                int secondColIndex = 0, sColIndex = 0;

                if (sheetIndex == 0 || sheetIndex == 2 || sheetIndex == 3)
                {
                    secondColIndex = HTKKFile.ColumnLettersToIndex("W");
                    sColIndex = HTKKFile.ColumnLettersToIndex("AI");
                    // On sheets 0, 2 and 3 a missing old file returns before any cell or tab is
                    // touched, so earlier yellow marks and the tab colour stay as they were.
                    if (filePath == null || (filePath != null && !File.Exists(filePath[0])))
                    {
                        return;
                    }
                }
                // Sheet 1 has no early return. A missing file makes the per-cell File.Exists check
                // skip every cell, flagMessage stays 0, and the tab is then set to white.
                if (sheetIndex == 1)
                {
                    secondColIndex = HTKKFile.ColumnLettersToIndex("J");
                    sColIndex = HTKKFile.ColumnLettersToIndex("N");
                }

                // The text of cell E26 on the last sheet (zero-based [25, E]) becomes the message
                // attached to each yellow prior-year difference.
                string mauTrungKyTruoC = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[25, HTKKFile.ColumnLettersToIndex("E") - 1].Text;



                #region - Kiểm tra giá trị của cột  số năm nay <> giá trị  cột số năm trước
                HTKKCMCSheetInfo sheetInfoN_1 = ToKhaiInfo.SheetInfos[sheetIndex];
                for (int j = 1; j < sheetInfoN_1.StaticCells.Count; j++)
                {
                    // The file check is repeated for each static cell. It gates the comparison, so
                    // the file's existence matters, not its contents.
                    if (File.Exists(filePath[0]))
                    {
                        // Only cells in the prior-year column that are not locked are compared.
                        // Totals locked by CellChange_0 or by the template are never marked.
                        if (sheetInfoN_1.StaticCells[j].CellTemplate.ColIndex == secondColIndex && !sheetView.Cells[sheetInfoN_1.StaticCells[j].CellTemplate.RowIndex - 1, secondColIndex - 1].Locked)
                        {
                            string val_S_Current = GeneralFunctions.GetValueCustom(sheetView, sheetInfoN_1.StaticCells[j].CellTemplate.RowIndex, secondColIndex, "NumberCellType");
                            object val_SS1_Old = sheetView.Cells[sheetInfoN_1.StaticCells[j].CellTemplate.RowIndex - 1, sColIndex - 1].Value;

                            // Values are compared as doubles after conversion, so "1.000" and 1000
                            // count as equal when ConvertToDouble reads them alike. Unticking the
                            // checkbox (isCheck false) sends every cell to RemoveValidate, which
                            // clears yellow marks left by an earlier check.
                            if (ConvertHelpers.ConvertToDouble(val_S_Current) != ConvertHelpers.ConvertToDouble(val_SS1_Old) && isCheck)
                            {
                                // A cell that is already pink keeps its error mark and does not
                                // raise flagMessage. A sheet whose only differences sit in pink
                                // cells therefore ends with a white tab.
                                if (sheetView.Cells[sheetInfoN_1.StaticCells[j].CellTemplate.RowIndex - 1, secondColIndex - 1].BackColor != Color.Pink)
                                {
                                    flagMessage = 1;
                                    HTKKFile.SetNodeBackGroundYellow(sheetView, sheetInfoN_1.StaticCells[j].CellTemplate.RowIndex - 1, secondColIndex - 1, mauTrungKyTruoC);
                                }
                            }
                            else
                            {
                                // Equal values, or the check being off, clear the cell's
                                // validation mark through RemoveValidate with false as the last
                                // argument, the same call the other checks use to clear their
                                // marks.
                                HTKKFile.RemoveValidate(sheetView, sheetInfoN_1.StaticCells[j].CellTemplate.RowIndex - 1, secondColIndex - 1, false);
                            }
                        }
                    }
                }
                #endregion


                // Unlike Validate_0, flag 0 here always resets the tab to white. Validate_0 calls
                // this method before its own colouring, and that colouring does not reset a yellow
                // tab, so the yellow set here survives when no mandatory check failed.
                if (flagMessage == 2 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Pink)
                    return;
                if (flagMessage == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.Yellow)
                    return;
                //Độ ưu tiên của đỏ cao nhất --> tô đỏ
                if (flagMessage == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                //Độ ưu tiên thứ 2 --> tô vàng
                else if (flagMessage == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == Color.White)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.Yellow;
                // Số phát hiện lỗi = 0 -> sheet check màu trắng
                else if (flagMessage == 0)
                    winFpSpread.TabStrip[sheetIndex].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
        #region KHỞI TẠO DATA
        #region GÁN THÔNG TIN CHUNG
        public void UpdateThongTinChung(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Semicolon-separated list of sheet 0 rows whose static cells are copied back
                // after an import. The test below is a plain IndexOf text search on this string,
                // not a split into entries.
                string arrayRow = "251;253;255;257";

                // The loop stops before the last static cell because of the Count - 1 bound.
                for (int i = 0; i < sheetInfo.StaticCells.Count - 1; i++)
                {
                    if (arrayRow.IndexOf(sheetInfo.StaticCells[i].CellTemplate.RowIndex.ToString()) > -1)
                    {
                        // The rows listed are shared by both sections, so a cell's XML path
                        // decides whether it belongs to the mode in use. In "LT" mode only cells
                        // under CDKT_HoatDongLienTuc are written, and in any other mode only those
                        // under CDKT_HoatDongKhongLienTuc. The Value text is assigned through
                        // Text.
                        if (PeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                        {
                            if (sheetInfo.StaticCells[i].Path.IndexOf("CDKT_HoatDongLienTuc") > -1)
                            {
                                sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[i].CellTemplate.ColIndex - 1].Text
                                    = sheetInfo.StaticCells[i].Value;

                            }
                        }
                        else
                        {
                            if (sheetInfo.StaticCells[i].Path.IndexOf("CDKT_HoatDongKhongLienTuc") > -1)
                            {
                                sheetView.Cells[sheetInfo.StaticCells[i].CellTemplate.RowIndex - 1, sheetInfo.StaticCells[i].CellTemplate.ColIndex - 1].Text
                                    = sheetInfo.StaticCells[i].Value;
                            }
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region FinishImportXML
        /// <summary>
        /// Hoàn thiện lối đọc XML
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
             HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                #region UPDATE VALUE SHEET0
                // After an XML import, the common information rows on sheet 0 are rewritten for
                // the active mode. Errors are logged, both here and inside UpdateThongTinChung,
                // and never reach the caller.
                UpdateThongTinChung(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region FinishImportExcel
        /// <summary>
        /// Hoàn thiện lối đọc Excel
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void FinishImportExcel(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
             HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                #region UPDATE VALUE SHEET0
                // An Excel import ends with the same rewrite of the sheet 0 information rows as an
                // XML import, so both import paths leave those rows identical.
                UpdateThongTinChung(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #endregion
    }
}
