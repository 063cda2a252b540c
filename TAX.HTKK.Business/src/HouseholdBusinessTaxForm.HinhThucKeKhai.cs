/*
 * Keeps sheet 0 of the declaration spreadsheet consistent with which of six form-of-declaration
 * checkboxes is ticked, and fills or checks cells that depend on the catalog in _dmKSData. After
 * an XML import, FinishImportXML fills column AE of the detail tables from the code in AB and the
 * row type in AC, then recalculates sheet 4. RangBuocKyTinhThueHinhThucKeKhai and
 * RangBuocGiuaHinhThucKeKhai set and lock the checkboxes through SetHinhThucKeKhai and
 * LockUnlockHinhThucKeKhai, by period type and by the row just edited. ThayDoiCacHinhThucKeKhai
 * then locks, fills or blanks header and contact cells to match, and
 * CheckChonPhuLucVaHinhThucKhongThoaMan tests the ticked combination against the sheet infos that
 * exist. Cell fields are [column, row] pairs, and most positions below the first table are shifted
 * by that table's row count minus one.
 */
using System;
using HTKKDanhmuc;
using System.Windows.Forms;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    public partial class HouseholdBusinessTaxForm
    {
        #region FinishImportXML
        /// <summary>
        /// Runs after an XML import. It walks every detail table of sheet 0 except table 0,
        /// handling one spreadsheet row for each RowsValues entry and writing a sub-item code into
        /// column AE of that row. It then recalculates sheet 4 through TinhLaiThueSuatPL01_4. Any
        /// exception is logged with the method name and rethrown, so the caller still sees the
        /// failure.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo si = ToKhaiInfo.SheetInfos[0];

                // The -1 on every cell access shows that these column numbers are 1-based, like
                // the template row start. The Cells indexer itself is zero-based.
                int colA = HTKKFile.ColumnLettersToIndex("AB");
                int colE = HTKKFile.ColumnLettersToIndex("AE");
                int colLoai = HTKKFile.ColumnLettersToIndex("AC");
                // The loop starts at 1, so table 0 is never rewritten here. Row j of table t sits
                // at zero-based sheet row RowDataStart + j - 1. For example, a RowDataStart of 20
                // puts j = 0 on sheet row 19 and j = 2 on sheet row 21.
                for (int i = 1; i < si.Tables.Count; i++)
                {
                    HTKKCMCTableInfo t = si.Tables[i];
                    int RowDataStart = t.Location.DataLocationTemplateRowStart;
                    for (int j = 0; j < t.RowsValues.Count; j++)
                    {
                        string strValue = sView.Cells[RowDataStart + j - 1, colA - 1].Text.Trim();
                        string strReturn = "";
                        string loai = sView.Cells[RowDataStart + j - 1, colLoai - 1].Text.Trim();
                        // An empty code in column AB writes an empty string into column AE, so a
                        // stale code from an earlier import is cleared rather than kept. The code
                        // is looked up for the row's type in AC.
                        if (!string.IsNullOrEmpty(strValue))
                        {
                            // Types bvmt and tain2 look the code up with the keys BVMT and PBVMT.
                            // Any other type, including an empty AC cell, falls through to the
                            // last branch, which uses TTDB.
                            if (loai == "bvmt")
                                strReturn = GeneralFunctions.GetMaTieuMucByMaHH(strValue, "BVMT");
                            else if (loai == "tain2")
                                strReturn = GeneralFunctions.GetMaTieuMucByMaHH(strValue, "PBVMT");
                            else if (loai == "tain1")
                            {
                                // tain1 codes are matched against the catalog's ma field. When no
                                // catalog is loaded or no item matches, the current AE text is
                                // written back, so an existing AE value survives instead of being
                                // blanked.
                                HTKKDanhmuc.CatalogItem itemKS = _dmKSData == null ? null : _dmKSData.Find(x => strValue.Equals(x.ma));
                                strReturn = itemKS != null ? itemKS.matieumuc : sView.Cells[RowDataStart + j - 1, colE - 1].Text;
                            }
                            else
                                strReturn = GeneralFunctions.GetMaTieuMucByMaHH(strValue, "TTDB");
                        }
                        // This write happens for every row. AE ends up holding the lookup result,
                        // the kept text for an unmatched tain1 code, or an empty string.
                        sView.Cells[RowDataStart + j - 1, colE - 1].Value = strReturn;

                    }
                }
                // Sheet 4 is recalculated once, after all tables are written, not once per row.
                TinhLaiThueSuatPL01_4(winFpSpread.Sheets[4], ToKhaiInfo);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }




        #endregion

        #region validateTaiNguyen
        /// <summary>
        /// Returns the catalog price cqtgia of the first item whose cqtma equals ma. It returns 0
        /// when ma fails isNullString, when the catalog is missing or empty, or when no item
        /// matches. It also returns 0 when the price parsed by ToNumber is not above zero. For
        /// example, a matching item with cqtgia of 0 still yields 0, so callers cannot tell "no
        /// item" from "zero price".
        /// </summary>
        public double getDonGia(string ma)
        {
            double donGia = 0;
            try
            {
                if (!HTKKFormater.isNullString(ma) && _dmKSData != null && _dmKSData.Count > 0)
                {
                    CatalogItem found = _dmKSData.Find(p => p.cqtma == ma);
                    if (found != null)
                    {
                        if (ConvertHelpers.ToNumber(found.cqtgia, ".") > 0)
                        {
                            donGia = ConvertHelpers.ConvertToDouble1(ConvertHelpers.ToNumber(found.cqtgia, "."));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
            return donGia;
        }
        /// <summary>
        /// Validates a quantity just edited in column Q of sheet 0 against the catalog entry for
        /// the same row's code in column AB. Edits in any other column do nothing. iRow and iCol
        /// are 1-based, which is why every cell write below uses iRow - 1 and the column index - 1.
        /// </summary>
        public void validateTaiNguyen(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];

                if (iCol == HTKKFile.ColumnLettersToIndex("Q"))
                {
                    string valColMa = GeneralFunctions.GetValueCustom(sView, (int)iRow, HTKKFile.ColumnLettersToIndex("AB"), "TextCellType");
                    string valColSoLuong = GeneralFunctions.GetValueCustom(sView, (int)iRow, HTKKFile.ColumnLettersToIndex("Q"), "NumberCellType");
                    // Any earlier mark on the Q cell is removed before the checks. A corrected
                    // value therefore loses its pink highlight even when the checks below are
                    // skipped because of an empty code, no catalog or a zero quantity.
                    HTKKFile.RemoveValidate(sView, (int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, false);
                    // A quantity of zero skips validation entirely, so zero is accepted even below
                    // the limits. A nonzero quantity, including a negative one, is checked.
                    if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0 && ConvertHelpers.ToNumber(valColSoLuong, ".") != 0)
                    {
                        // boolCheck chooses between two limits. When the item has a positive
                        // cqtgia, Q is compared with cqtgia and failure shows E_35. Otherwise Q is
                        // compared with giatoithieu and failure shows E_34. For example, cqtgia 0,
                        // giatoithieu 100 and Q = 50 mark the cell with E_34. With cqtgia 200 and
                        // Q = 150 the cell gets E_35, whatever giatoithieu is. An unmatched code
                        // is never marked.
                        bool boolCheck = true;
                        CatalogItem found = _dmKSData.Find(p => p.cqtma == valColMa);
                        if (found != null)
                        {
                            if (ConvertHelpers.ToNumber(found.cqtgia, ".") > 0)
                            {
                                boolCheck = false;
                                if (ConvertHelpers.ToNumber(valColSoLuong, ".") < ConvertHelpers.ToNumber(found.cqtgia, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")), 0);
                                }
                            }
                            if (boolCheck)
                            {
                                if (ConvertHelpers.ToNumber(valColSoLuong, ".") < ConvertHelpers.ToNumber(found.giatoithieu, "."))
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

        /// <summary>
        /// Gan gia tri chi tieu 28-31 muc A va muc C
        /// </summary>
        /// <param name="winFpSpread">spread cua to khai</param>   
        /// <param name="ToKhaiInfo">thong tin to khai</param>
        public void ThayDoiToKhai28Den31_a_c(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Returns without changing anything when sheet 1 or SheetInfos[1] is null.
            FarPoint.Win.Spread.SheetView sViewPL_5_1 = winFpSpread.Sheets[1];
            if ((sViewPL_5_1 == null) || (ToKhaiInfo.SheetInfos[1] == null))
                return;
            FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];
            // i is the row count of sheet 0's first table minus one, and the fixed Cell28A to
            // Cell31C positions sit below that table. With 3 table rows, each target is read and
            // written 2 rows below its template position.
            int i = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
            // ccCotR - 1 turns the 1-based AJ column number into the zero-based index used to read
            // the source values. The target columns come straight from the Cell fields.
            int ccCotR = HTKKFile.ColumnLettersToIndex("AJ");
            // Lay gia tri Thue Su phat sinh trong ky mục A
            sViewTK.Cells[Cell28A[1] + i, Cell28A[0]].Value = sViewTK.Cells[Cell28A[1] + i, ccCotR - 1].Value;
            // Lay gia tri Thue Su phat sinh trong ky mục C
            sViewTK.Cells[Cell28C[1] + i, Cell28C[0]].Value = sViewTK.Cells[Cell28C[1] + i, ccCotR - 1].Value;


            // Lay gia tri Thue HH phat sinh trong ky mục A
            sViewTK.Cells[Cell29A[1] + i, Cell29A[0]].Value = sViewTK.Cells[Cell29A[1] + i, ccCotR - 1].Value;
            // Lay gia tri Thue HH phat sinh trong ky mục C
            sViewTK.Cells[Cell29C[1] + i, Cell29C[0]].Value = sViewTK.Cells[Cell29A[1] + i, ccCotR - 1].Value;

            // Lay gia tri DV phat sinh trong ky mục A
            sViewTK.Cells[Cell30A[1] + i, Cell30A[0]].Value = sViewTK.Cells[Cell30A[1] + i, ccCotR - 1].Value;
            // Lay gia tri DV phat sinh trong ky mục C
            sViewTK.Cells[Cell30C[1] + i, Cell30C[0]].Value = sViewTK.Cells[Cell30A[1] + i, ccCotR - 1].Value;


            // Lay gia tri XD phat sinh trong ky mục A
            sViewTK.Cells[Cell31A[1] + i, Cell31A[0]].Value = sViewTK.Cells[Cell31A[1] + i, ccCotR - 1].Value;
            // Lay gia tri XD phat sinh trong ky mục C
            sViewTK.Cells[Cell31C[1] + i, Cell31C[0]].Value = sViewTK.Cells[Cell31A[1] + i, ccCotR - 1].Value;
        }

        #endregion

        #region ClearDataCt28DenCt31
        /// <summary>
        /// Sets all sixteen cells, items 28 to 31 in groups A to D, to 0. It uses the same row
        /// shift as ThayDoiToKhai28Den31_a_c. The shift is recomputed from the table size on every
        /// call, so it matches the table as it stands.
        /// </summary>
        public void ClearDataCt28DenCt31(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            #region
            int i = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
            FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];
            sView.Cells[Cell28A[1] + i, Cell28A[0]].Value = 0;
            sView.Cells[Cell29A[1] + i, Cell29A[0]].Value = 0;
            sView.Cells[Cell30A[1] + i, Cell30A[0]].Value = 0;
            sView.Cells[Cell31A[1] + i, Cell31A[0]].Value = 0;
            sView.Cells[Cell28B[1] + i, Cell28B[0]].Value = 0;
            sView.Cells[Cell29B[1] + i, Cell29B[0]].Value = 0;
            sView.Cells[Cell30B[1] + i, Cell30B[0]].Value = 0;
            sView.Cells[Cell31B[1] + i, Cell31B[0]].Value = 0;
            sView.Cells[Cell28C[1] + i, Cell28C[0]].Value = 0;
            sView.Cells[Cell29C[1] + i, Cell29C[0]].Value = 0;
            sView.Cells[Cell30C[1] + i, Cell30C[0]].Value = 0;
            sView.Cells[Cell31C[1] + i, Cell31C[0]].Value = 0;
            sView.Cells[Cell28D[1] + i, Cell28D[0]].Value = 0;
            sView.Cells[Cell29D[1] + i, Cell29D[0]].Value = 0;
            sView.Cells[Cell30D[1] + i, Cell30D[0]].Value = 0;
            sView.Cells[Cell31D[1] + i, Cell31D[0]].Value = 0;

            #endregion 
        }
        #endregion

        #region UpdateFormulas
        /// <summary>
        /// Always returns true and changes nothing; none of the parameters are read.
        /// </summary>
        public bool UpdateFormula_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            return true;
        }
        #endregion


        #region Thay doi cac hinh thuc ke khai
        /// <summary>
        /// Applies the ticked form of declaration to sheet 0's header and contact cells. The checks
        /// are tested in this order: TCCNKhaiNopThay first, then HKD_CNKDNopThueKhoan together with
        /// HKDChuyenDoiPpTinhThue, then any of HKD_CNKDNopThueKhoan, CNKDNopPs or
        /// declaredPaymentCell. Only the first match runs. isDefault decides whether values are
        /// overwritten from _HeaderInfo or blanked; the locking happens either way.
        /// </summary>
        public void ThayDoiCacHinhThucKeKhai(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, bool isDefault)
        {
            // lastRow shifts the phone, fax, email and contact cells below sheet 0's first table.
            // With a single table row it is 0, and the template positions are used as they are.
            int lastRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
            // For a Y period, the six contact cells are locked before any checkbox branch runs.
            // Their positions use the row count as it is on entry.
            if (PeriodInfo.KieuKy == "Y")
            {
                sView.Cells[ContactNameCell[1] + lastRow, ContactNameCell[0]].Locked = true;
                sView.Cells[ContactTaxCodeCell[1] + lastRow, ContactTaxCodeCell[0]].Locked = true;
                sView.Cells[AddressCell[1] + lastRow, AddressCell[0]].Locked = true;
                sView.Cells[ContactPhoneCell[1] + lastRow, ContactPhoneCell[0]].Locked = true;
                sView.Cells[ContactFaxCell[1] + lastRow, ContactFaxCell[0]].Locked = true;
                sView.Cells[ContactEmailCell[1] + lastRow, ContactEmailCell[0]].Locked = true;
            }
            // TCCNKhaiNopThay takes priority: when it is ticked, the later branches are not
            // considered even if other boxes are ticked too.
            if (Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value))
            {
                LockAndDeleteNN(sView, ToKhaiInfo, true, true);
                // lastRow is reread after LockAndDeleteNN, so the shifted positions below use the
                // row count as it stands after that call.
                lastRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                LockAndDeleteABC(sView, ToKhaiInfo, false, false);
                #region Uncheck ky tinh thue
                for (int i = 0; i < ToKhaiInfo.SheetInfos[0].StaticCells.Count; i++)
                {
                    int rowIndex = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.RowIndex;
                    int colIndex = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.ColIndex;
                    string defaultValue = ToKhaiInfo.SheetInfos[0].StaticCells[i].DefaultValue;
                    // FirstDataLineCell[1] is a zero-based row, so +1 compares it with the 1-based
                    // template row. With FirstDataLineCell row 10, LastDataLineCell row 12 and
                    // lastRow 2, static cells on template rows 11 to 15 are reset to their default
                    // and locked.
                    if (rowIndex >= FirstDataLineCell[1] + 1 && rowIndex < LastDataLineCell[1] + 2 + lastRow)
                    {
                        sView.Cells[rowIndex - 1, colIndex - 1].Value = defaultValue;
                        sView.Cells[rowIndex - 1, colIndex - 1].Locked = true;
                    }
                }

                #endregion             
                if (isDefault)
                {
                    sView.Cells[TaxpayerNameCell[1], TaxpayerNameCell[0]].Value = "";
                    sView.Cells[TaxCodeCell[1], TaxCodeCell[0]].Value = "";
                    sView.Cells[PhoneCell[1] + lastRow, PhoneCell[0]].Value = "";
                    sView.Cells[FaxCell[1] + lastRow, FaxCell[0]].Value = "";
                    sView.Cells[EmailCell[1] + lastRow, EmailCell[0]].Value = "";
                    // In this branch the taxpayer's own cells are blanked and the contact block is
                    // filled from _HeaderInfo. The address joins three header parts with " - ", so
                    // parts A, B and C give "A - B - C", and empty parts still leave their
                    // separators.
                    sView.Cells[ContactNameCell[1] + lastRow, ContactNameCell[0]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[ContactTaxCodeCell[1] + lastRow, ContactTaxCodeCell[0]].Value = _HeaderInfo.mst;
                    sView.Cells[AddressCell[1] + lastRow, AddressCell[0]].Value = _HeaderInfo.dchiNNT + " - " + _HeaderInfo.tenHuyenNNT + " - " + _HeaderInfo.tenTinhNNT;
                    sView.Cells[ContactPhoneCell[1] + lastRow, ContactPhoneCell[0]].Value = _HeaderInfo.dthoaiNNT;
                    sView.Cells[ContactFaxCell[1] + lastRow, ContactFaxCell[0]].Value = _HeaderInfo.faxNNT;
                    sView.Cells[ContactEmailCell[1] + lastRow, ContactEmailCell[0]].Value = _HeaderInfo.emailNNT;

                }//End check isdefault
                // The contact cells are locked whether or not isDefault is set, so the values just
                // taken from the header cannot be edited.
                sView.Cells[ContactNameCell[1] + lastRow, ContactNameCell[0]].Locked = true;
                sView.Cells[ContactTaxCodeCell[1] + lastRow, ContactTaxCodeCell[0]].Locked = true;
                sView.Cells[AddressCell[1] + lastRow, AddressCell[0]].Locked = true;
                sView.Cells[ContactPhoneCell[1] + lastRow, ContactPhoneCell[0]].Locked = true;
                sView.Cells[ContactFaxCell[1] + lastRow, ContactFaxCell[0]].Locked = true;
                sView.Cells[ContactEmailCell[1] + lastRow, ContactEmailCell[0]].Locked = true;
            }
            else if (Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value) &&
                     Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value))
            {//Nếu tích vào cả Hộ, cá nhân nộp thuế khoán và Hộ, Cá nhân chuyển đổi phương pháp tính thuế

                // This branch is reached only when TCCNKhaiNopThay is unticked and both
                // HKD_CNKDNopThueKhoan and HKDChuyenDoiPpTinhThue are ticked. Static cells in the
                // same row range as in the first branch are unlocked but keep their values. This
                // is the only call that passes true, true to LockAndDeleteABC.
                LockAndDeleteNN(sView, ToKhaiInfo, false, false);
                lastRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                for (int i = 0; i < ToKhaiInfo.SheetInfos[0].StaticCells.Count; i++)
                {
                    int rowIndex = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.RowIndex;
                    int colIndex = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.ColIndex;
                    if (rowIndex >= FirstDataLineCell[1] + 1 && rowIndex < LastDataLineCell[1] + 2 + lastRow)
                    {
                        sView.Cells[rowIndex - 1, colIndex - 1].Locked = false;
                    }
                }

                LockAndDeleteABC(sView, ToKhaiInfo, true, true);
                if (isDefault)
                {
                    // Mirrors the first branch: the taxpayer cells take _HeaderInfo values, and
                    // the contact block is blanked.
                    sView.Cells[TaxpayerNameCell[1], TaxpayerNameCell[0]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[TaxCodeCell[1], TaxCodeCell[0]].Value = _HeaderInfo.mst;
                    sView.Cells[PhoneCell[1] + lastRow, PhoneCell[0]].Value = _HeaderInfo.dthoaiNNT;
                    sView.Cells[FaxCell[1] + lastRow, FaxCell[0]].Value = _HeaderInfo.faxNNT;
                    sView.Cells[EmailCell[1] + lastRow, EmailCell[0]].Value = _HeaderInfo.emailNNT;
                    sView.Cells[ContactNameCell[1] + lastRow, ContactNameCell[0]].Value = "";
                    sView.Cells[ContactTaxCodeCell[1] + lastRow, ContactTaxCodeCell[0]].Value = "";
                    sView.Cells[AddressCell[1] + lastRow, AddressCell[0]].Value = "";
                    sView.Cells[ContactPhoneCell[1] + lastRow, ContactPhoneCell[0]].Value = "";
                    sView.Cells[ContactFaxCell[1] + lastRow, ContactFaxCell[0]].Value = "";
                    sView.Cells[ContactEmailCell[1] + lastRow, ContactEmailCell[0]].Value = "";

                }//End check isdefault
            }
            else if (Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value) ||
                     Convert.ToBoolean(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value) ||
                     Convert.ToBoolean(sView.Cells[declaredPaymentCell[1], declaredPaymentCell[0]].Value))
            {
                // This branch is also reached when HKD_CNKDNopThueKhoan alone is ticked, because
                // the previous branch needs HKDChuyenDoiPpTinhThue as well. Static cells in the
                // data-line range are unlocked, as in the previous branch.
                lastRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                for (int i = 0; i < ToKhaiInfo.SheetInfos[0].StaticCells.Count; i++)
                {
                    int rowIndex = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.RowIndex;
                    int colIndex = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.ColIndex;
                    if (rowIndex >= FirstDataLineCell[1] + 1 && rowIndex < LastDataLineCell[1] + 2 + lastRow)
                    {
                        sView.Cells[rowIndex - 1, colIndex - 1].Locked = false;
                    }
                }
                // The two data-line cells are unlocked directly at their own positions, separately
                // from the template loop.
                sView.Cells[FirstDataLineCell[1], FirstDataLineCell[0]].Locked = false;
                sView.Cells[SecondDataLineCell[1], SecondDataLineCell[0]].Locked = false;

                LockAndDeleteNN(sView, ToKhaiInfo, false, false);
                LockAndDeleteABC(sView, ToKhaiInfo, false, false);
                if (isDefault)
                {
                    sView.Cells[TaxpayerNameCell[1], TaxpayerNameCell[0]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[TaxCodeCell[1], TaxCodeCell[0]].Value = _HeaderInfo.mst;
                    sView.Cells[PhoneCell[1] + lastRow, PhoneCell[0]].Value = _HeaderInfo.dthoaiNNT;
                    sView.Cells[FaxCell[1] + lastRow, FaxCell[0]].Value = _HeaderInfo.faxNNT;
                    sView.Cells[EmailCell[1] + lastRow, EmailCell[0]].Value = _HeaderInfo.emailNNT;
                    sView.Cells[ContactNameCell[1] + lastRow, ContactNameCell[0]].Value = "";
                    sView.Cells[ContactTaxCodeCell[1] + lastRow, ContactTaxCodeCell[0]].Value = "";
                    sView.Cells[AddressCell[1] + lastRow, AddressCell[0]].Value = "";
                    sView.Cells[ContactPhoneCell[1] + lastRow, ContactPhoneCell[0]].Value = "";
                    sView.Cells[ContactFaxCell[1] + lastRow, ContactFaxCell[0]].Value = "";
                    sView.Cells[ContactEmailCell[1] + lastRow, ContactEmailCell[0]].Value = "";

                }//End check isdefault
            }

            // Runs after every branch, including when no box is ticked. The tax code cell and the
            // shifted phone, fax and email cells end up locked, at positions based on lastRow as
            // last set.
            sView.Cells[TaxCodeCell[1], TaxCodeCell[0]].Locked = true;
            sView.Cells[PhoneCell[1] + lastRow, PhoneCell[0]].Locked = true;
            sView.Cells[FaxCell[1] + lastRow, FaxCell[0]].Locked = true;
            sView.Cells[EmailCell[1] + lastRow, EmailCell[0]].Locked = true;
        }
        #endregion

        #region Rang buoc Ky tinh thue
        /// <summary>
        /// Sets which of the six checkboxes are locked for the period type in KieuKy: Y has one
        /// pattern, M and Q share one, and D has one. Any other value leaves the sheet unchanged.
        /// With isDefault the boxes are first set: for Y only HKD_CNKDNopThueKhoan is ticked, and
        /// for the other types all are cleared. For Y only HKDChuyenDoiPpTinhThue stays editable.
        /// For M or Q, TCCNKhaiNopThay and declaredPaymentCell stay editable, and for D, CNKDNopPs
        /// and TCCNKhaiNopThay do.
        /// </summary>
        public void RangBuocKyTinhThueHinhThucKeKhai(FarPoint.Win.Spread.SheetView sView, HTKKPeriodInfo PeriodInfo, bool isDefault)
        {
            if (PeriodInfo.KieuKy == "Y")
            {
                if (isDefault)
                {
                    SetHinhThucKeKhai(sView, true, false, false, false, false, false);
                }
                LockUnlockHinhThucKeKhai(sView, true, true, true, true, true, false);
            }
            if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q")
            {
                if (isDefault)
                {
                    SetHinhThucKeKhai(sView, false, false, false, false, false, false);
                }
                LockUnlockHinhThucKeKhai(sView, true, true, false, false, true, true);
            }
            if (PeriodInfo.KieuKy == "D")
            {
                if (isDefault)
                {
                    SetHinhThucKeKhai(sView, false, false, false, false, false, false);
                }
                LockUnlockHinhThucKeKhai(sView, true, false, false, true, true, true);
            }
        }
        #endregion

        #region Rang buoc hinh thuc ke khai
        /// <summary>
        /// Handles a click on one checkbox. iRow is 1-based, so a box counts as just edited when
        /// iRow equals its zero-based row + 1; only the row is compared. When a box is ticked, it
        /// becomes the only ticked box and the group is relocked. For example, ticking
        /// declaredPaymentCell in an M period clears the others and leaves TCCNKhaiNopThay,
        /// declaredPaymentCell and HKD_CNKD_NNXDDoanhThu editable. Unticking a box matches no case
        /// and changes nothing.
        /// </summary>
        public void RangBuocGiuaHinhThucKeKhai(FarPoint.Win.Spread.SheetView sView, HTKKPeriodInfo PeriodInfo, int iRow)
        {
            // Convert.ToBoolean returns false for a null cell value, so an unset checkbox reads as
            // unticked.
            bool HKD_CNKDNopThueKhoanValue = Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value);
            bool CNKDNopPsValue = Convert.ToBoolean(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value);
            bool TCCNKhaiNopThayValue = Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value);
            bool HKD_CNKDNopKeKhaiValue = Convert.ToBoolean(sView.Cells[declaredPaymentCell[1], declaredPaymentCell[0]].Value);
            bool HKD_CNKD_NNXDDoanhThuValue = Convert.ToBoolean(sView.Cells[HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0]].Value);
            bool HKDChuyenDoiPpTinhThueValue = Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value);
            if (iRow == declaredPaymentCell[1] + 1 && HKD_CNKDNopKeKhaiValue == true &&
                (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q"))
            {
                SetHinhThucKeKhai(sView, false, false, false, true, false, false);
                LockUnlockHinhThucKeKhai(sView, true, true, false, false, false, true);
            }
            if (iRow == TCCNKhaiNopThay[1] + 1 && TCCNKhaiNopThayValue == true &&
                (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q"))
            {
                SetHinhThucKeKhai(sView, false, false, true, false, false, false);
                LockUnlockHinhThucKeKhai(sView, true, true, false, false, true, true);
            }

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
        #endregion

        /// <summary>
        /// Each argument is written straight to the Locked flag: true locks the box, and false
        /// leaves it editable. The arguments follow the fixed order HKD_CNKDNopThueKhoan,
        /// CNKDNopPs, TCCNKhaiNopThay, declaredPaymentCell, HKD_CNKD_NNXDDoanhThu,
        /// HKDChuyenDoiPpTinhThue.
        /// </summary>
        public void LockUnlockHinhThucKeKhai(FarPoint.Win.Spread.SheetView sView, bool HKD_CNKDNopThueKhoanShow, bool CNKDNopPsShow, bool TCCNKhaiNopThayShow, bool HKD_CNKDNopKeKhaiShow, bool HKD_CNKD_NNXDDoanhThuShow, bool HKDChuyenDoiPpTinhThueShow)
        {
            sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Locked = HKD_CNKDNopThueKhoanShow;
            sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Locked = CNKDNopPsShow;
            sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Locked = TCCNKhaiNopThayShow;
            sView.Cells[declaredPaymentCell[1], declaredPaymentCell[0]].Locked = HKD_CNKDNopKeKhaiShow;
            sView.Cells[HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0]].Locked = HKD_CNKD_NNXDDoanhThuShow;
            sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Locked = HKDChuyenDoiPpTinhThueShow;
        }
        /// <summary>
        /// Writes the six checkbox values in the same order as LockUnlockHinhThucKeKhai. The calls
        /// in this file pass at most one true, so the boxes behave as a single choice.
        /// </summary>
        public void SetHinhThucKeKhai(FarPoint.Win.Spread.SheetView sView, bool valueHKD_CNKDNopThueKhoan, bool valueCNKDNopPs, bool valueTCCNKhaiNopThay, bool valueHKD_CNKDNopKeKhai, bool valueHKD_CNKD_NNXDDoanhThu, bool valueHKDChuyenDoiPpTinhThue)
        {

            sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value = valueHKD_CNKDNopThueKhoan;
            sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value = valueCNKDNopPs;
            sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value = valueTCCNKhaiNopThay;
            sView.Cells[declaredPaymentCell[1], declaredPaymentCell[0]].Value = valueHKD_CNKDNopKeKhai;
            sView.Cells[HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0]].Value = valueHKD_CNKD_NNXDDoanhThu;
            sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value = valueHKDChuyenDoiPpTinhThue;
        }

        /// <summary>
        /// Returns false at the first failing rule, after showing its message, and true when every
        /// rule passes. The first six flags passed to ThongBaoVeChonHinhThuc mark one box, in the
        /// usual order. The seventh flag is set instead for rules about the whole group or the
        /// sheet infos. Message texts come from _xmlMessage by code.
        /// </summary>
        public bool CheckChonPhuLucVaHinhThucKhongThoaMan(FarPoint.Win.Spread.SheetView sView, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            bool HKD_CNKDNopThueKhoanValue = Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value);
            bool CNKDNopPsValue = Convert.ToBoolean(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value);
            bool TCCNKhaiNopThayValue = Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value);
            bool HKD_CNKDNopKeKhaiValue = Convert.ToBoolean(sView.Cells[declaredPaymentCell[1], declaredPaymentCell[0]].Value);
            bool HKD_CNKD_NNXDDoanhThuValue = Convert.ToBoolean(sView.Cells[HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0]].Value);
            bool HKDChuyenDoiPpTinhThueValue = Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value);
            // Marks on all six boxes are removed first, so a check that passes leaves no stale
            // mark from an earlier failure.
            HTKKFile.RemoveValidate(sView, HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0], false);
            HTKKFile.RemoveValidate(sView, CNKDNopPs[1], CNKDNopPs[0], false);
            HTKKFile.RemoveValidate(sView, TCCNKhaiNopThay[1], TCCNKhaiNopThay[0], false);
            HTKKFile.RemoveValidate(sView, declaredPaymentCell[1], declaredPaymentCell[0], false);
            HTKKFile.RemoveValidate(sView, HKD_CNKD_NNXDDoanhThu[1], HKD_CNKD_NNXDDoanhThu[0], false);
            HTKKFile.RemoveValidate(sView, HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0], false);
            string messageResult;
            // Having both SheetInfos[1] and SheetInfos[2] present fails before any checkbox is
            // considered.
            if (ToKhaiInfo.SheetInfos[1] != null && ToKhaiInfo.SheetInfos[2] != null)
            {
                messageResult = _xmlMessage.GetMessage("0532");
                ThongBaoVeChonHinhThuc(sView, messageResult, false, false, false, false, false, false, true);
                return false;
            }
            //Nếu không chọn được hình thức kê khai
            if (!HKD_CNKDNopThueKhoanValue && !CNKDNopPsValue && !TCCNKhaiNopThayValue && !HKD_CNKDNopKeKhaiValue && !HKD_CNKD_NNXDDoanhThuValue && !HKDChuyenDoiPpTinhThueValue)
            {
                messageResult = _xmlMessage.GetMessage("0565");
                ThongBaoVeChonHinhThuc(sView, messageResult, false, false, false, false, false, false, true);
                return false;
            }
            //các điều kiện kiểm tra
            if (HKD_CNKD_NNXDDoanhThuValue &&
                !HKD_CNKDNopThueKhoanValue &&
                !CNKDNopPsValue &&
                !TCCNKhaiNopThayValue &&
                !HKD_CNKDNopKeKhaiValue &&
                !HKDChuyenDoiPpTinhThueValue)
            {
                // HKD_CNKD_NNXDDoanhThu ticked on its own fails, and so does
                // HKDChuyenDoiPpTinhThue on its own below. Each needs another box ticked with it.
                messageResult = _xmlMessage.GetMessage("0560");
                ThongBaoVeChonHinhThuc(sView, messageResult, false, false, false, false, true, false, false);
                return false;
            }
            if (HKDChuyenDoiPpTinhThueValue &&
                !HKD_CNKDNopThueKhoanValue &&
                !CNKDNopPsValue &&
                !TCCNKhaiNopThayValue &&
                !HKD_CNKDNopKeKhaiValue &&
                !HKD_CNKD_NNXDDoanhThuValue)
            {
                messageResult = _xmlMessage.GetMessage("0561");
                ThongBaoVeChonHinhThuc(sView, messageResult, false, false, false, false, false, true, false);
                return false;
            }
            if (TCCNKhaiNopThayValue)
            {
                // With TCCNKhaiNopThay ticked, SheetInfos[1] must exist and SheetInfos[4] must
                // not; otherwise the check falls through to true.
                if (ToKhaiInfo.SheetInfos[1] == null)
                {
                    messageResult = _xmlMessage.GetMessage("0562");
                    ThongBaoVeChonHinhThuc(sView, messageResult, false, false, true, false, false, false, false);
                    return false;
                }
                else if (ToKhaiInfo.SheetInfos[4] != null)
                {
                    messageResult = _xmlMessage.GetMessage("0636");
                    ThongBaoVeChonHinhThuc(sView, messageResult, false, false, true, false, false, false, false);
                    return false;
                }
            }
            else if ((HKD_CNKDNopThueKhoanValue || CNKDNopPsValue || TCCNKhaiNopThayValue || !HKD_CNKDNopKeKhaiValue || HKD_CNKD_NNXDDoanhThuValue
                || HKDChuyenDoiPpTinhThueValue) == false)
            {
                // Reached only when declaredPaymentCell is the sole ticked box. The OR is false
                // only if every term is false, which needs declaredPaymentCell ticked and all the
                // rest unticked. That choice requires SheetInfos[2].
                if (ToKhaiInfo.SheetInfos[2] == null)
                {
                    messageResult = _xmlMessage.GetMessage("0563");
                    ThongBaoVeChonHinhThuc(sView, messageResult, false, false, false, true, false, false, false);
                    return false;
                }
            }
            else if ((HKD_CNKDNopThueKhoanValue || CNKDNopPsValue || TCCNKhaiNopThayValue || !HKD_CNKDNopKeKhaiValue || !HKD_CNKD_NNXDDoanhThuValue
                || HKDChuyenDoiPpTinhThueValue) == true)
            {
                // The last test is true unless declaredPaymentCell and HKD_CNKD_NNXDDoanhThu are
                // the only boxes ticked. For example, HKD_CNKDNopThueKhoan ticked alone fails if
                // SheetInfos[1] or SheetInfos[2] is present. The pair declaredPaymentCell plus
                // HKD_CNKD_NNXDDoanhThu skips this test and returns true.
                if (ToKhaiInfo.SheetInfos[1] != null || ToKhaiInfo.SheetInfos[2] != null)
                {
                    messageResult = _xmlMessage.GetMessage("0564");
                    ThongBaoVeChonHinhThuc(sView, messageResult, false, false, false, false, false, false, true);
                    return false;
                }
            }
            return true;
        }
    }
}
