/*
 * Does the follow-up work on the declaration spreadsheet in this part of the class. After an XML
 * import it fills sub-item codes, it checks entered resource prices against the catalog, and it
 * rebuilds items 28 to 31 when appendix sheets change. It also locks, unlocks and prefills the
 * taxpayer and header fields according to the ticked filing-type box and the period type. Cell
 * positions come from two-element arrays read as [column, row] with zero-based indexes, while
 * column letters and template row numbers are one-based and lose 1 before use. Positions below the
 * first table of sheet 0 are shifted down by lRows, that table's row count minus one. The catalog
 * field _dmKSData is shared by the import, the price lookup and the validation.
 */
using System;
using HTKKDanhmuc;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Business;

namespace TAX.HTKK.Business
{
    public partial class BusinessForm01Tt40
    {
        #region Event
        #region PL_01_5.1_TT40_2015 Đoanh thu ngành SX trư
        /// <summary>
        /// Sets the flag cell of appendix 5 to 1 when sheet info 5 exists and to 0 when it is null,
        /// then rebuilds parts b and d of items 28 to 31. Errors are logged and swallowed, so a
        /// caller never sees a failure from here.
        /// </summary>
        public void ClearData_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // cellPhuLuc01_5 is addressed with no lRows shift.
                FarPoint.Win.Spread.Cell winCell = winFpSpread.Sheets[0].Cells[cellPhuLuc01_5[1], cellPhuLuc01_5[0]];
                winCell.Value = (ToKhaiInfo.SheetInfos[5] == null ? 0 : 1);
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// After an XML import, fills the sub-item code for every data row of tables 1 and up on
        /// the main sheet by looking up the goods code with the "TTDB" category. It then
        /// recalculates the rates of appendix sheet 4. Unlike ClearData_5, it rethrows
        /// after logging, so the import caller sees the failure.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView view = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // These column numbers are one-based, so every cell access below subtracts 1. AB
                // holds the goods code, AC the row's type, and AE receives the sub-item code.
                int MaHang = HTKKFile.ColumnLettersToIndex("AB");
                int MaTieuMuc = HTKKFile.ColumnLettersToIndex("AE");
                int LoaiHang = HTKKFile.ColumnLettersToIndex("AC");

                // Starts at j = 1, so the first table of the main sheet is never touched.
                for (int j = 1; j < sheetInfo.Tables.Count; j++)
                {
                    HTKKCMCTableInfo tableInfo = sheetInfo.Tables[j];
                    int start = tableInfo.Location.DataLocationTemplateRowStart;

                    for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                    {
                        // DataLocationTemplateRowStart is one-based, so row i of a table is at
                        // grid row start + i - 1. For start 15, the third row (i = 2) is read from
                        // grid row 16.
                        string mHH = view.Cells[start + i - 1, MaHang - 1].Text.Trim();
                        string mTieuMuc = "";
                        string loai = view.Cells[start + i - 1, LoaiHang - 1].Text.Trim();

                        // A blank goods code writes an empty sub-item code, which clears any value
                        // left from before the import. The code is looked up for the row's type
                        // in AC.
                        if (!string.IsNullOrEmpty(mHH))
                        {
                            // Types are compared case-sensitively after trimming. Any type other
                            // than bvmt, tain2 or tain1, including a blank one, falls back to the
                            // TTDB category.
                            if (loai == "bvmt")
                                mTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(mHH, "BVMT");
                            else if (loai == "tain2")
                                mTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(mHH, "PBVMT");
                            else if (loai == "tain1")
                            {
                                // For tain1 the goods code is matched against the catalog's ma
                                // field. When the catalog is null or has no match, the text
                                // already in AE is kept and written back unchanged.
                                CatalogItem itemKS = _dmKSData == null ? null : _dmKSData.Find(x => mHH.Equals(x.ma));
                                mTieuMuc = itemKS != null ? itemKS.matieumuc : view.Cells[start + i - 1, MaTieuMuc - 1].Text;
                            }
                            else
                                mTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(mHH, "TTDB");
                        }

                        view.Cells[start + i - 1, MaTieuMuc - 1].Value = mTieuMuc;
                    }
                }

                // Runs only after every row has been written, and it is skipped when any earlier
                // row throws.
                TinhLaiThueSuatPL01_4(winFpSpread.Sheets[4], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns the cqtgia price of the first catalog item whose id equals ma. It returns 0 when
        /// ma is blank per isNullString, when the catalog is null or empty, when no item matches,
        /// or when cqtgia does not convert to a positive number. This lookup matches on id, not on
        /// the ma field used by FinishImportXML. Example: an item whose cqtgia converts to 0 gives
        /// 0, the same as a missing item. Failures are logged and rethrown.
        /// </summary>
        public double getDonGia(string ma)
        {
            double dongia = 0;
            CatalogItem dm;
            try
            {
                if (!HTKKFormater.isNullString(ma) && _dmKSData != null && _dmKSData.Count > 0)
                {
                    dm = _dmKSData.Find(delegate(CatalogItem item) { return item.id == ma; });
                    if (dm != null)
                    {
                        if (ConvertHelpers.ToNumber(dm.cqtgia, ".") > 0)
                        {
                            dongia = ConvertHelpers.ConvertToDouble1(ConvertHelpers.ToNumber(dm.cqtgia, "."));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }

            return dongia;
        }
        /// <summary>
        /// Checks the price in column Q of the main sheet against the catalog item whose id is the
        /// code in column AB of the same row. The cell turns pink with a message when the price is
        /// too low. iRow and iCol are one-based: iCol is compared directly with a column number,
        /// and every cell write subtracts 1. Edits to any other column do nothing.
        /// </summary>
        public void validateTaiNguyen(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                if (iCol == HTKKFile.ColumnLettersToIndex("Q"))
                {
                    string valColMa = GeneralFunctions.GetValueCustom(sView, (int)iRow, HTKKFile.ColumnLettersToIndex("AB"), "TextCellType");
                    string valCol = GeneralFunctions.GetValueCustom(sView, (int)iRow, HTKKFile.ColumnLettersToIndex("Q"), "NumberCellType");
                    // Any earlier mark on the Q cell is removed before the checks. A corrected
                    // price therefore loses its old warning, and a value that now skips the checks
                    // is left unmarked.
                    HTKKFile.RemoveValidate(sView, (int)iRow -1, HTKKFile.ColumnLettersToIndex("Q") - 1, false);
                    // A blank code, a null or empty catalog, or a price of 0 ends the check with
                    // no mark. An unknown code also leaves no mark.
                    if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0
                        && ConvertHelpers.ToNumber(valCol, ".") != 0)
                    {
                        bool kc = true;
                        CatalogItem dm = _dmKSData.Find(delegate(CatalogItem item) { return item.id == valColMa; });
                        if (dm != null)
                        {
                            // A positive cqtgia takes precedence: the price is checked only
                            // against it with message E_35, and giatoithieu is ignored. Example:
                            // cqtgia 100 and giatoithieu 50 give E_35 for an entry of 80, while
                            // 120 passes.
                            if (ConvertHelpers.ToNumber(dm.cqtgia, ".") > 0)
                            {
                                //Kiem tra khi khai bao price da ton tai
                                kc = false;
                                if (ConvertHelpers.ToNumber(valCol, ".") < ConvertHelpers.ToNumber(dm.cqtgia, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, (int)iRow -1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")), 0);

                                }
                            }

                            // Reached only when cqtgia is not positive. The minimum giatoithieu
                            // then applies with message E_34. Example: cqtgia 0, giatoithieu 50
                            // and an entry of 40 give E_34.
                            if (kc)
                            {
                                //Kiem tra khi khai bao price chua ton tai
                                if (ConvertHelpers.ToNumber(valCol, ".") < ConvertHelpers.ToNumber(dm.giatoithieu, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")), 0);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
        #endregion

        #region Tab Tk Tinh Chỉnh

        #region Update

        /// <summary>
        /// Copies the column AJ value on the rows of items 28 to 31 into each item's a and c cells.
        /// It returns at once when sheet 1 or sheet info 1 is missing, which leaves a and c as they
        /// were.
        /// </summary>
        public void ThayDoiToKhai28Den31_a_c(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            SheetView wPhuLuc = winFpSpread.Sheets[1];
            if (wPhuLuc == null || ToKhaiInfo.SheetInfos[1] == null)
                return;
            SheetView wToKhai = winFpSpread.Sheets[0];
            // Every item cell lies below the first table and moves down by its extra rows. With 4
            // table rows, lRows is 3 and Cell28a is read 3 rows lower.
            int lRows = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

            // AJ is one-based, hence dietL - 1 in each read.
            int dietL = HTKKFile.ColumnLettersToIndex("AJ");

            // a
            wToKhai.Cells[Cell28a[1] + lRows, Cell28a[0]].Value = wToKhai.Cells[Cell28a[1] + lRows, dietL - 1].Value;
            // c
            wToKhai.Cells[Cell28c[1] + lRows, Cell28c[0]].Value = wToKhai.Cells[Cell28c[1] + lRows, dietL - 1].Value;

            // a
            wToKhai.Cells[Cell29a[1] + lRows, Cell29a[0]].Value = wToKhai.Cells[Cell29a[1] + lRows, dietL - 1].Value;
            // c
            wToKhai.Cells[Cell29c[1] + lRows, Cell29c[0]].Value = wToKhai.Cells[Cell29a[1] + lRows, dietL - 1].Value;

            wToKhai.Cells[Cell30a[1] + lRows, Cell30a[0]].Value = wToKhai.Cells[Cell30a[1] + lRows, dietL - 1].Value;
            wToKhai.Cells[Cell30c[1] + lRows, Cell30c[0]].Value = wToKhai.Cells[Cell30a[1] + lRows, dietL - 1].Value;

            wToKhai.Cells[Cell31a[1] + lRows, Cell31a[0]].Value = wToKhai.Cells[Cell31a[1] + lRows, dietL - 1].Value;
            wToKhai.Cells[Cell31c[1] + lRows, Cell31c[0]].Value = wToKhai.Cells[Cell31a[1] + lRows, dietL - 1].Value;
        }

        /// <summary>
        /// Zeroes parts a to d of items 28 to 31, using the same lRows shift as the other writers.
        /// The recalculations that run next therefore start from 0 rather than from earlier
        /// figures.
        /// </summary>
        public void ClearDataCt28DenCt31(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            int lRows = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
            SheetView wToKhai = winFpSpread.Sheets[0];
            wToKhai.Cells[Cell28a[1] + lRows, Cell28a[0]].Value = 0;
            wToKhai.Cells[Cell29a[1] + lRows, Cell29a[0]].Value = 0;
            wToKhai.Cells[Cell30a[1] + lRows, Cell30a[0]].Value = 0;
            wToKhai.Cells[Cell31a[1] + lRows, Cell31a[0]].Value = 0;

            wToKhai.Cells[Cell28b[1] + lRows, Cell28b[0]].Value = 0;
            wToKhai.Cells[Cell29b[1] + lRows, Cell29b[0]].Value = 0;
            wToKhai.Cells[Cell30b[1] + lRows, Cell30b[0]].Value = 0;
            wToKhai.Cells[Cell31b[1] + lRows, Cell31b[0]].Value = 0;

            wToKhai.Cells[Cell28c[1] + lRows, Cell28c[0]].Value = 0;
            wToKhai.Cells[Cell29c[1] + lRows, Cell29c[0]].Value = 0;
            wToKhai.Cells[Cell30c[1] + lRows, Cell30c[0]].Value = 0;
            wToKhai.Cells[Cell31c[1] + lRows, Cell31c[0]].Value = 0;

            wToKhai.Cells[Cell28d[1] + lRows, Cell28d[0]].Value = 0;
            wToKhai.Cells[Cell29d[1] + lRows, Cell29d[0]].Value = 0;
            wToKhai.Cells[Cell30d[1] + lRows, Cell30d[0]].Value = 0;
            wToKhai.Cells[Cell31d[1] + lRows, Cell31d[0]].Value = 0;
        }

        /// <summary>
        /// Định nghĩa lại công thức tính ở bảng kê Tờ khai
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // The order matters. Clearing first means that a and c stay at 0, not at old figures,
            // when sheet 1 is absent and the copy returns early. Parts b and d are rebuilt last.
            ClearDataCt28DenCt31(winFpSpread, ToKhaiInfo);
            ThayDoiToKhai28Den31_a_c(winFpSpread, ToKhaiInfo);
            
            TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            // Always reports true; there is no try block, so errors propagate as exceptions.
            return true;
        }

        /// <summary>
        /// Clears items 28 to 31 and rebuilds b and d. When sheet info 3 exists, the b and d
        /// calculation runs a second time. Always returns true.
        /// </summary>
        public bool UpdateFormula_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            ClearDataCt28DenCt31(winFpSpread, ToKhaiInfo);
            TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            
            HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[3];
            if (sInfo != null)
            {
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }

            return true;
        }

        /// <summary>
        /// Clears items 28 to 31 and rebuilds b and d only. Unlike UpdateFormula_1, it does not
        /// copy a and c from AJ. Always returns true.
        /// </summary>
        public bool UpdateFormula_4(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            ClearDataCt28DenCt31(winFpSpread, ToKhaiInfo);
            TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            
            return true;
        }

        /// <summary>
        /// Clears items 28 to 31, recalculates the rates on sheet 5, and then rebuilds b and d, in
        /// that order. Always returns true.
        /// </summary>
        public bool UpdateFormula_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            ClearDataCt28DenCt31(winFpSpread, ToKhaiInfo);
            TinhLaiThueSuatPL01_5(winFpSpread.Sheets[5], ToKhaiInfo);
            TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            
            return true;
        }

        #region ThayDoiCacHinhThucKeKhai
        /// <summary>
        /// Applies the ticked filing type to the main sheet. It calls LockAndDeleteNN and
        /// LockAndDeleteABC with flags that depend on the branch and locks or unlocks the static
        /// cells of the taxpayer section. When isDefault is true, it prefills one group of fields
        /// from _HeaderInfo and empties the other. Only the first matching branch runs. When no
        /// listed box is ticked, only the yearly lock and the final locks apply.
        /// </summary>
        public void ThayDoiCacHinhThucKeKhai(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, bool isDefault)
        {
            // lRows is recomputed in each branch before the section is addressed, and the final
            // locks use the last value.
            int lRows = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
            //Quan he pháp luật
            if (PeriodInfo.KieuKy == "Y")
            {
                // For yearly periods the header name, tax code, address, phone, fax and email
                // cells are locked, whichever box is ticked.
                sView.Cells[headerNameCell[1] + lRows, headerNameCell[0]].Locked = true;
                sView.Cells[headerTaxCodeCell[1] + lRows, headerTaxCodeCell[0]].Locked = true;
                sView.Cells[headerAddressCell[1] + lRows, headerAddressCell[0]].Locked = true;
                sView.Cells[headerPhoneCell[1] + lRows, headerPhoneCell[0]].Locked = true;
                sView.Cells[headerFaxCell[1] + lRows, headerFaxCell[0]].Locked = true;
                sView.Cells[headerEmailCell[1] + lRows, headerEmailCell[0]].Locked = true;
            }

            // Convert.ToBoolean turns a null checkbox value into false, so an unset box counts as
            // unticked.
            if (Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value))
            {
                //Xóa dữ liệu khi người dùng đã nhập trước đó & Disable khi chọn TCCNKhaiNopThayShow
                LockAndDeleteNN(sView, ToKhaiInfo, true, true);

                lRows = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                LockAndDeleteABC(sView, ToKhaiInfo, false, false);

                for (int i = 0; i < ToKhaiInfo.SheetInfos[0].StaticCells.Count; i++)
                {
                    int r = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.RowIndex;
                    int c = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.ColIndex;
                    string v = ToKhaiInfo.SheetInfos[0].StaticCells[i].DefaultValue;

                    // StaticCells rows are one-based, while the section cells hold zero-based
                    // rows, hence the + 1 and + 2. The range runs from the section start row
                    // through the section end row, shifted by lRows. Example: start 10, end 20 and
                    // lRows 2 cover one-based rows 11 to 23, which are grid rows 10 to 22.
                    if (r >= taxpayerSectionStartCell[1] + 1 && r < sectionEndCell[1] + 2 + lRows)
                    {
                        // Each static cell in range is reset to its template default and locked,
                        // which discards what the user typed.
                        sView.Cells[r - 1, c - 1].Value = v;
                        sView.Cells[r - 1, c - 1].Locked = true;
                    }
                }

                // item04Cell and taxCodeCell are addressed with no lRows shift, unlike phone, fax
                // and email. The header address is the three _HeaderInfo address parts joined by "
                // - ".
                if (isDefault)
                {
                    //clear giá trị textbox
                    sView.Cells[item04Cell[1], item04Cell[0]].Value = "";
                    sView.Cells[taxCodeCell[1], taxCodeCell[0]].Value = "";
                    sView.Cells[phoneCell[1] + lRows, phoneCell[0]].Value = "";
                    sView.Cells[faxCell[1] + lRows, faxCell[0]].Value = "";
                    sView.Cells[emailCell[1] + lRows, emailCell[0]].Value = "";

                    sView.Cells[headerNameCell[1] + lRows, headerNameCell[0]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[headerTaxCodeCell[1] + lRows, headerTaxCodeCell[0]].Value = _HeaderInfo.mst;
                    sView.Cells[headerAddressCell[1] + lRows, headerAddressCell[0]].Value = _HeaderInfo.dchiNNT + " - " + _HeaderInfo.tenHuyenNNT + " - " + _HeaderInfo.tenTinhNNT;
                    sView.Cells[headerPhoneCell[1] + lRows, headerPhoneCell[0]].Value = _HeaderInfo.dthoaiNNT;
                    sView.Cells[headerFaxCell[1] + lRows, headerFaxCell[0]].Value = _HeaderInfo.faxNNT;
                    sView.Cells[headerEmailCell[1] + lRows, headerEmailCell[0]].Value = _HeaderInfo.emailNNT;
                }

                // In this branch the header cells are locked whether or not defaults were written.
                sView.Cells[headerNameCell[1] + lRows, headerNameCell[0]].Locked = true;
                sView.Cells[headerTaxCodeCell[1] + lRows, headerTaxCodeCell[0]].Locked = true;
                sView.Cells[headerAddressCell[1] + lRows, headerAddressCell[0]].Locked = true;
                sView.Cells[headerPhoneCell[1] + lRows, headerPhoneCell[0]].Locked = true;
                sView.Cells[headerFaxCell[1] + lRows, headerFaxCell[0]].Locked = true;
                sView.Cells[headerEmailCell[1] + lRows, headerEmailCell[0]].Locked = true;
            }
            else if (Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value) &&
                Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value))
            {
                //Xóa dữ liệu khi người dùng đã nhập trước đó & Disable khi chọn HKDChuyenDoiPpTinhThueShow                
                LockAndDeleteNN(sView, ToKhaiInfo, false, false);

                // This branch needs both HKD_CNKDNopThueKhoan and HKDChuyenDoiPpTinhThue ticked.
                // It must be tested before the next branch, which matches HKD_CNKDNopThueKhoan
                // alone. Here the static cells in range are unlocked, LockAndDeleteABC gets true,
                // true, and defaults fill the taxpayer fields from _HeaderInfo while emptying the
                // header cells.
                lRows = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                for (int i = 0; i < ToKhaiInfo.SheetInfos[0].StaticCells.Count; i++)
                {
                    int r = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.RowIndex;
                    int c = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.ColIndex;

                    if (r >= taxpayerSectionStartCell[1] + 1 && r < sectionEndCell[1] + 2 + lRows)
                    {
                        sView.Cells[r - 1, c - 1].Locked = false;
                    }
                }

                //Lock and delete
                LockAndDeleteABC(sView, ToKhaiInfo, true, true);

                if (isDefault)
                {
                    //clear giá trị textbox
                    sView.Cells[item04Cell[1], item04Cell[0]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[taxCodeCell[1], taxCodeCell[0]].Value = _HeaderInfo.mst;                    
                    sView.Cells[phoneCell[1] + lRows, phoneCell[0]].Value =_HeaderInfo.dthoaiNNT;
                    sView.Cells[faxCell[1] + lRows, faxCell[0]].Value =_HeaderInfo.faxNNT;
                    sView.Cells[emailCell[1] + lRows, emailCell[0]].Value =_HeaderInfo.emailNNT;

                    sView.Cells[headerNameCell[1] + lRows, headerNameCell[0]].Value = "";
                    sView.Cells[headerTaxCodeCell[1] + lRows, headerTaxCodeCell[0]].Value = "";
                    sView.Cells[headerAddressCell[1] + lRows, headerAddressCell[0]].Value = "";
                    sView.Cells[headerPhoneCell[1] + lRows, headerPhoneCell[0]].Value = "";
                    sView.Cells[headerFaxCell[1] + lRows, headerFaxCell[0]].Value = "";
                    sView.Cells[headerEmailCell[1] + lRows, headerEmailCell[0]].Value = "";
                }
            }
            else if (Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value) ||
                Convert.ToBoolean(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value) ||
                Convert.ToBoolean(sView.Cells[householdFilingCell[1], householdFilingCell[0]].Value))
            {
                // Reached when HKD_CNKDNopThueKhoan, CNKDNopPs or the household filing box is
                // ticked without the previous combination. The static cells in range and the two
                // section cells are unlocked, both helpers get false, false, and defaults act as
                // in the previous branch.
                lRows = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                for (int i = 0; i < ToKhaiInfo.SheetInfos[0].StaticCells.Count; i++)
                {
                    int r = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.RowIndex;
                    int c = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.ColIndex;

                    if (r >= taxpayerSectionStartCell[1] + 1 && r < sectionEndCell[1] + 2 + lRows)
                    {
                        sView.Cells[r - 1, c - 1].Locked = false;
                    }
                }

                //lock & delete
                sView.Cells[taxpayerSectionStartCell[1], taxpayerSectionStartCell[0]].Locked = false;
                sView.Cells[taxpayerSectionFlagCell[1], taxpayerSectionFlagCell[0]].Locked = false;
                LockAndDeleteNN(sView, ToKhaiInfo, false, false);
                LockAndDeleteABC(sView, ToKhaiInfo, false, false);

                if (isDefault)
                {
                    //clear giá trị textbox
                    sView.Cells[item04Cell[1], item04Cell[0]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[taxCodeCell[1], taxCodeCell[0]].Value = _HeaderInfo.mst;
                    sView.Cells[phoneCell[1] + lRows, phoneCell[0]].Value = _HeaderInfo.dthoaiNNT;
                    sView.Cells[faxCell[1] + lRows, faxCell[0]].Value = _HeaderInfo.faxNNT;
                    sView.Cells[emailCell[1] + lRows, emailCell[0]].Value = _HeaderInfo.emailNNT;

                    sView.Cells[headerNameCell[1] + lRows, headerNameCell[0]].Value = "";
                    sView.Cells[headerTaxCodeCell[1] + lRows, headerTaxCodeCell[0]].Value = "";
                    sView.Cells[headerAddressCell[1] + lRows, headerAddressCell[0]].Value = "";
                    sView.Cells[headerPhoneCell[1] + lRows, headerPhoneCell[0]].Value = "";
                    sView.Cells[headerFaxCell[1] + lRows, headerFaxCell[0]].Value = "";
                    sView.Cells[headerEmailCell[1] + lRows, headerEmailCell[0]].Value = "";
                }
            }

            // These four cells end locked after every branch, even when no filing type is ticked.
            // Phone, fax and email use the lRows value from the last branch that ran.
            sView.Cells[taxCodeCell[1], taxCodeCell[0]].Locked = true;
            sView.Cells[phoneCell[1] + lRows, phoneCell[0]].Locked = true;
            sView.Cells[faxCell[1] + lRows, faxCell[0]].Locked = true;
            sView.Cells[emailCell[1] + lRows, emailCell[0]].Locked = true;
        }

        #endregion
        #region RangBuoc
        /// <summary>
        /// Sets which filing-type boxes may be edited for the period type. When isDefault is true,
        /// it resets their ticks first. Period types other than Y, M, Q and D change nothing. Both
        /// helpers take arguments in the order HKD_CNKDNopThueKhoan, CNKDNopPs, TCCNKhaiNopThay,
        /// household filing, household revenue, HKDChuyenDoiPpTinhThue.
        /// </summary>
        public void RangBuocKyTinhThueHinhThucKeKhai(SheetView sView, HTKKPeriodInfo PeriodInfo, bool isDefault)
        {
            if (PeriodInfo.KieuKy == "Y")
            {
                if (isDefault == true)
                {
                    // Yearly: only HKD_CNKDNopThueKhoan starts ticked, and because true means
                    // locked, only HKDChuyenDoiPpTinhThue stays editable.
                    SetHinhThucKeKhai(sView, true, false, false, false, false, false);
                }

                LockUnlockHinhThucKeKhai(sView, true, true, true, true, true, false);
            }

            if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q")
            {
                if (isDefault == true)
                {
                    // Monthly or quarterly: all boxes start unticked, and only TCCNKhaiNopThay and
                    // the household filing box stay editable.
                    SetHinhThucKeKhai(sView, false, false, false, false, false, false);
                }

                LockUnlockHinhThucKeKhai(sView, true, true, false, false, true, true);
            }

            if (PeriodInfo.KieuKy == "D")
            {
                if (isDefault == true)
                {
                    // Daily: all boxes start unticked, and only CNKDNopPs and TCCNKhaiNopThay stay
                    // editable.
                    SetHinhThucKeKhai(sView, false, false, false, false, false, false);
                }

                LockUnlockHinhThucKeKhai(sView, true, false, false, true, true, true);
            }
        }

        /// <summary>
        /// Reacts to a tick in one filing-type box by making it the only ticked box and resetting
        /// which boxes are editable. iRow is one-based and is compared with each cell's zero-based
        /// row + 1. Unticking a box, or ticking one with an unlisted period type, changes nothing.
        /// Example: on a monthly period, ticking TCCNKhaiNopThay clears the household filing tick
        /// and restores the monthly lock pattern.
        /// </summary>
        public void RangBuocGiuaHinhThucKeKhai(SheetView sView, HTKKPeriodInfo PeriodInfo, int iRow)
        {
            bool CNKDNopPsValue = Convert.ToBoolean(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value);
            bool TCCNKhaiNopThayValue = Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value);
            bool HKD_CNKDNopKeKhaiValue = Convert.ToBoolean(sView.Cells[householdFilingCell[1], householdFilingCell[0]].Value);

            // In this case TCCNKhaiNopThay, household filing and household revenue are left
            // editable.
            if (iRow == householdFilingCell[1] + 1 && HKD_CNKDNopKeKhaiValue == true && (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q"))
            {
                SetHinhThucKeKhai(sView, false, false, false, true, false, false);
                LockUnlockHinhThucKeKhai(sView, true, true, false, false, false, true);
            }

            if (iRow == TCCNKhaiNopThay[1] + 1 && TCCNKhaiNopThayValue == true && (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q"))
            {
                SetHinhThucKeKhai(sView, false, false, true, false, false, false);
                LockUnlockHinhThucKeKhai(sView, true, true, false, false, true, true);
            }

            // The daily cases reuse the daily lock pattern of RangBuocKyTinhThueHinhThucKeKhai.
            if (iRow == CNKDNopPs[1] + 1 && CNKDNopPsValue == true && PeriodInfo.KieuKy == "D")
            {
                SetHinhThucKeKhai(sView, false, true, false, false, false, false);
                LockUnlockHinhThucKeKhai(sView, true, false, false, true, true, true);
            }

            if (iRow == TCCNKhaiNopThay[1] + 1 && TCCNKhaiNopThayValue == true && PeriodInfo.KieuKy == "D")
            {
                SetHinhThucKeKhai(sView, false, false, true, false, false, false);
                LockUnlockHinhThucKeKhai(sView, true, false, false, true, true, true);
            }
        }

        /// <summary>
        /// Each argument is written straight into Locked, so true locks the box despite the Show
        /// names.
        /// </summary>
        public void LockUnlockHinhThucKeKhai(SheetView sView, bool HKD_CNKDNopThueKhoanShow, bool CNKDNopPsShow, bool TCCNKhaiNopThayShow, bool HKD_CNKDNopKeKhaiShow, bool HKD_CNKD_NNXDDoanhThuShow, bool HKDChuyenDoiPpTinhThueShow)
        {
            sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Locked = HKD_CNKDNopThueKhoanShow;
            sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Locked = CNKDNopPsShow;
            sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Locked = TCCNKhaiNopThayShow;
            sView.Cells[householdFilingCell[1], householdFilingCell[0]].Locked = HKD_CNKDNopKeKhaiShow;
            sView.Cells[householdRevenueCell[1], householdRevenueCell[0]].Locked = HKD_CNKD_NNXDDoanhThuShow;
            sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Locked = HKDChuyenDoiPpTinhThueShow;
        }

        /// <summary>
        /// Overwrites all six ticks in the same order as LockUnlockHinhThucKeKhai. Callers pass a
        /// single true to keep the options exclusive.
        /// </summary>
        public void SetHinhThucKeKhai(SheetView sView, bool valueHKD_CNKDNopThueKhoan, bool valueCNKDNopPs, bool valueTCCNKhaiNopThay, bool valueHKD_CNKDNopKeKhai, bool valueHKD_CNKD_NNXDDoanhThu, bool valueHKDChuyenDoiPpTinhThue)
        {
            sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value = valueHKD_CNKDNopThueKhoan;
            sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value = valueCNKDNopPs;
            sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value = valueTCCNKhaiNopThay;
            sView.Cells[householdFilingCell[1], householdFilingCell[0]].Value = valueHKD_CNKDNopKeKhai;
            sView.Cells[householdRevenueCell[1], householdRevenueCell[0]].Value = valueHKD_CNKD_NNXDDoanhThu;
            sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value = valueHKDChuyenDoiPpTinhThue;
        }
        #endregion
        #endregion

        #endregion
    }
}
