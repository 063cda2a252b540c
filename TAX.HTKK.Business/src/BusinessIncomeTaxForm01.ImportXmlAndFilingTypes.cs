/*
 * Fills in and validates parts of a tax declaration held in FarPoint spreadsheet sheets, using
 * layout metadata from HTKKCMCToKhaiInfo. Cell positions come from coordinate arrays whose index 0
 * is the column and index 1 the row, both zero-based. Rows that lie below the first dynamic table
 * of sheet 0 are shifted by that table's row count minus one. After an XML import, FinishImportXML
 * writes sub-item codes and recalculates sheet 4, and the UpdateFormula_N methods zero cells 28 to
 * 31 before rebuilding them. The filing-type methods keep six checkbox cells on sheet 0 consistent
 * with PeriodInfo.KieuKy and lock or unlock dependent cells, reading the shared _dmKSData catalog
 * and _HeaderInfo.
 */
using System;
using System.Windows.Forms;

using Newtonsoft.Json;

using FarPoint.Win.Spread;

using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    public partial class BusinessIncomeTaxForm01
    {
        /// <summary>
        /// For every dynamic table of sheet 0 except table 0, writes a sub-item code into column AE
        /// of each data row, then recalculates sheet 4 through TinhLaiThueSuatPL01_4. Any exception
        /// is logged under this method's name and rethrown to the caller.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread,
                                               HTKKCMCToKhaiInfo ToKhaiInfo,
                                               HTKKCMCTTinChungInfo TTinChung,
                                               HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                #region PL01-1-1 - 11. Nhap thong tin Thue tieu thu dac biet vao danh muc kinh doanh

                FarPoint.Win.Spread.SheetView sView_PL01_1 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo ToKhai_sheet01Info = ToKhaiInfo.SheetInfos[0];

                // ColumnLettersToIndex results are used as 1-based throughout: each one is reduced
                // by one before it indexes Cells.
                int iTTDBIdxCol = HTKKFile.ColumnLettersToIndex("AB");
                int iMaTieuMucTTDBIdxCol = HTKKFile.ColumnLettersToIndex("AE");
                int iLoaiIdxCol = HTKKFile.ColumnLettersToIndex("AC");
                // The loop starts at 1, so table 0 is never touched here; each later table
                // supplies its own template start row.
                for (int i = 1; i < ToKhai_sheet01Info.Tables.Count; i++)
                {
                    HTKKCMCTableInfo tbInfo = ToKhai_sheet01Info.Tables[i];

                    // The start row is treated as 1-based, hence the -1 when indexing. With a
                    // start of 20, r = 0 reads Cells[19, ...] and r = 2 reads Cells[21, ...].
                    int iStartRowIdx = tbInfo.Location.DataLocationTemplateRowStart;
                    // One sheet row is processed per RowsValues entry, so the sheet rows are
                    // assumed to line up with the table metadata.
                    for (int r = 0; r < tbInfo.RowsValues.Count; r++)
                    {
                        string hhTTDB = sView_PL01_1.Cells[(iStartRowIdx + r) - 1, iTTDBIdxCol - 1].Text.Trim();

                        string maTieuMuc = "";
                        // The type text is compared exactly and case-sensitively below. Any value
                        // other than the three listed, including an empty one, falls through to
                        // the TTDB lookup.
                        string loai = sView_PL01_1.Cells[(iStartRowIdx + r) - 1, iLoaiIdxCol - 1].Text.Trim();

                        if (!String.IsNullOrEmpty(hhTTDB))
                        {
                            // The lookup is skipped for a blank commodity, so the result stays an
                            // empty string. The code is looked up for the row's type in AC.
                            if (loai == "bvmt")
                                maTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(hhTTDB, "BVMT");
                            else if (loai == "tain2")
                                maTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(hhTTDB, "PBVMT");
                            else if (loai == "tain1")
                            {
                                // This uses an exact match on ma, unlike the substring match on id
                                // in getDonGia. With no catalog loaded, the item is null.
                                HTKKDanhmuc.CatalogItem itemKS = _dmKSData == null ? null : _dmKSData.Find(x => hhTTDB.Equals(x.ma));
                                // Without a catalog match, the current AE text is kept, so the
                                // write below leaves that cell unchanged.
                                maTieuMuc = itemKS != null ? itemKS.matieumuc : sView_PL01_1.Cells[(iStartRowIdx + r) - 1, iMaTieuMucTTDBIdxCol - 1].Text;
                            }
                            else
                                maTieuMuc = GeneralFunctions.GetMaTieuMucByMaHH(hhTTDB, "TTDB");
                        }

                        // The write happens for every row, so a blank AB cell clears AE to an
                        // empty string.
                        sView_PL01_1.Cells[(iStartRowIdx + r) - 1, iMaTieuMucTTDBIdxCol - 1].Value = maTieuMuc;
                    }

                }

                #endregion

                #region Cot28 - Cot31

                // Runs only after every table has been filled; sheet index 4 is passed directly.
                TinhLaiThueSuatPL01_4(winFpSpread.Sheets[4], ToKhaiInfo);
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }     

        /// <summary>
        /// Returns the cqtgia price of the first catalog item, in list order, whose id contains ma
        /// as a substring, so ma "12" also matches an id such as "5120". Returns 0 when ma is empty
        /// according to isNullString, when the catalog is null or empty, when nothing matches, or
        /// when cqtgia converts to 0 or less.
        /// </summary>
        public double getDonGia(string ma)
        {
            double donGia = 0;
            try
            {                
                // The filter object carries the code into a predicate that List.Find can call;
                // Find returns the first matching item or null.
                IdContainsFilter vdv = new IdContainsFilter();
                vdv.Code = ma;
                HTKKDanhmuc.CatalogItem itemNhom7 = null;

                if (!HTKKFormater.isNullString(vdv.Code) && _dmKSData != null && _dmKSData.Count > 0)
                {
                    itemNhom7 = _dmKSData.Find(vdv.ContainsItemCode);

                    if (itemNhom7 != null)
                    {
                        // A non-positive price leaves the result at 0, so a caller cannot tell a
                        // zero price from a missing item.
                        if (ConvertHelpers.ToNumber(itemNhom7.cqtgia, ".") > 0)
                        {
                            donGia = ConvertHelpers.ConvertToDouble1(ConvertHelpers.ToNumber(itemNhom7.cqtgia, "."));
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
            return donGia;
        }        
        
        /// <summary>
        /// Validates the column Q value of an edited row on sheet 0 against catalog prices; edits
        /// in any other column do nothing. iRow and iCol are 1-based, as shown by the comparison
        /// with ColumnLettersToIndex and the -1 applied before Cells access.
        /// </summary>
        public void validateTaiNguyen(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                if (iCol == HTKKFile.ColumnLettersToIndex("Q"))
                {
                    IdColumnFilter vdw = new IdColumnFilter();
                    // Reads the commodity code from AB in the same row; GetValueCustom receives
                    // the 1-based row and column directly.
                    vdw.valColMa = GeneralFunctions.GetValueCustom(sView, (int)iRow, HTKKFile.ColumnLettersToIndex("AB"), "TextCellType");

                    string valColGiaBQ = GeneralFunctions.GetValueCustom(sView, (int)iRow, HTKKFile.ColumnLettersToIndex("Q"), "NumberCellType");

                    // The old mark is cleared first, so a corrected value loses its highlight even
                    // when none of the checks below runs.
                    HTKKFile.RemoveValidate(sView, (int)iRow - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, false);

                    // The checks are skipped when the code is blank, the catalog is empty, or Q is
                    // zero; in that case the cell stays unmarked.
                    if (!HTKKFormater.isNullString(vdw.valColMa) && _dmKSData != null && _dmKSData.Count > 0 && ConvertHelpers.ToNumber(valColGiaBQ, ".") != 0)
                    {
                        bool flag = true;
                        // This is a substring match on id, returning the first match in list
                        // order.
                        HTKKDanhmuc.CatalogItem item1 = _dmKSData.Find(vdw.ContainsCodeValue);
                        if (item1 != null)
                        {
                            // A positive cqtgia takes precedence: flag becomes false and
                            // giatoithieu is never checked. For example, with cqtgia 500, a Q of
                            // 400 gets the E_35 mark, while a Q of 600 gets no mark even if
                            // giatoithieu is 700.
                            if (ConvertHelpers.ToNumber(item1.cqtgia, ".") > 0)
                            {
                                flag = false;
                                if (ConvertHelpers.ToNumber(valColGiaBQ, ".") < ConvertHelpers.ToNumber(item1.cqtgia, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1,
                                        HTKKFile.ColumnLettersToIndex("Q") - 1,
                                         HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35")), 0);
                                }
                            }
                            // Reached only when there is no positive cqtgia. For example, with
                            // giatoithieu 450, a Q of 400 gets the E_34 mark.
                            if (flag)
                            {
                                if (ConvertHelpers.ToNumber(valColGiaBQ, ".") < ConvertHelpers.ToNumber(item1.giatoithieu, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, (int)iRow - 1,
                                        HTKKFile.ColumnLettersToIndex("Q") - 1,
                                         HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34")), 0);
                                }
                            }
                        }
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
        /// Copies values from column AJ of sheet 0 into the a and c cells of 28 to 31. Nothing is
        /// written when sheet 1 or its metadata is null.
        /// </summary>
        public void ThayDoiToKhai28Den31_a_c(FpSpread winFpSpread,
                                                        HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            FarPoint.Win.Spread.SheetView sPL01_1_1_View = winFpSpread.Sheets[1];

            if (sPL01_1_1_View == null || ToKhaiInfo.SheetInfos[1] == null) return;


            FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];

            // This is the row offset for cells below table 0: its row count minus one. With 3
            // rows, a coordinate row of 40 becomes 42; with an empty table, the offset is -1.
            int iStaticCellLastRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

            //Bien danh cho ToKhai 28
            int iToKhai28MaColIdx = HTKKFile.ColumnLettersToIndex("K");
            int iToKhai28AC_ThueGtgtColIdx = HTKKFile.ColumnLettersToIndex("N");
            int iToKhai28AC_ThueVatDacBietColIdx = HTKKFile.ColumnLettersToIndex("O");
            int iToKhai28AC_TTDBColIdx = HTKKFile.ColumnLettersToIndex("P");
            int iToKhai28T_TongDoanhThu_PL011_Col = HTKKFile.ColumnLettersToIndex("R");
            int iToKhai28XN_ToKhaiXuatNhapKhau_Col = HTKKFile.ColumnLettersToIndex("W");
            int iToKhai28T_DoanhThuPL011_Col = HTKKFile.ColumnLettersToIndex("AJ");
            int iToKhai28T_NgungKinhDoanh_Col = HTKKFile.ColumnLettersToIndex("AI");

            // The cell Value objects are copied as they are, without any numeric conversion.
            sView.Cells[cell28ACoordinates[1] + iStaticCellLastRow, cell28ACoordinates[0]].Value = sView.Cells[cell28ACoordinates[1] + iStaticCellLastRow, iToKhai28T_DoanhThuPL011_Col - 1].Value;
            sView.Cells[cell28CCoordinates[1] + iStaticCellLastRow, cell28CCoordinates[0]].Value = sView.Cells[cell28CCoordinates[1] + iStaticCellLastRow, iToKhai28T_DoanhThuPL011_Col - 1].Value;

            sView.Cells[cell29ACoordinates[1] + iStaticCellLastRow, cell29ACoordinates[0]].Value = sView.Cells[cell29ACoordinates[1] + iStaticCellLastRow, iToKhai28T_DoanhThuPL011_Col - 1].Value;
            sView.Cells[cell29CCoordinates[1] + iStaticCellLastRow, cell29CCoordinates[0]].Value = sView.Cells[cell29ACoordinates[1] + iStaticCellLastRow, iToKhai28T_DoanhThuPL011_Col - 1].Value;

            sView.Cells[cell30ACoordinates[1] + iStaticCellLastRow, cell30ACoordinates[0]].Value = sView.Cells[cell30ACoordinates[1] + iStaticCellLastRow, iToKhai28T_DoanhThuPL011_Col - 1].Value;
            sView.Cells[cell30CCoordinates[1] + iStaticCellLastRow, cell30CCoordinates[0]].Value = sView.Cells[cell30ACoordinates[1] + iStaticCellLastRow, iToKhai28T_DoanhThuPL011_Col - 1].Value;

            sView.Cells[cell31ACoordinates[1] + iStaticCellLastRow, cell31ACoordinates[0]].Value = sView.Cells[cell31ACoordinates[1] + iStaticCellLastRow, iToKhai28T_DoanhThuPL011_Col - 1].Value;
            sView.Cells[cell31CCoordinates[1] + iStaticCellLastRow, cell31CCoordinates[0]].Value = sView.Cells[cell31ACoordinates[1] + iStaticCellLastRow, iToKhai28T_DoanhThuPL011_Col - 1].Value;

        }


        /// <summary>
        /// Zeroes the a to d cells of 28 to 31 on sheet 0 using the same shifted-row rule. Every
        /// UpdateFormula_N here calls it first, so recalculation starts from zero rather than from
        /// leftover values.
        /// </summary>
        public void ClearDataCt28DenCt31(FarPoint.Win.Spread.FpSpread winFpSpread,
                                                   HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            int iStaticCellLastRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

            FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[0];

            sView.Cells[cell28ACoordinates[1] + iStaticCellLastRow, cell28ACoordinates[0]].Value = 0;
            sView.Cells[cell29ACoordinates[1] + iStaticCellLastRow, cell29ACoordinates[0]].Value = 0;
            sView.Cells[cell30ACoordinates[1] + iStaticCellLastRow, cell30ACoordinates[0]].Value = 0;
            sView.Cells[cell31ACoordinates[1] + iStaticCellLastRow, cell31ACoordinates[0]].Value = 0;

            sView.Cells[cell28BCoordinates[1] + iStaticCellLastRow, cell28BCoordinates[0]].Value = 0;
            sView.Cells[cell29BCoordinates[1] + iStaticCellLastRow, cell29BCoordinates[0]].Value = 0;
            sView.Cells[cell30BCoordinates[1] + iStaticCellLastRow, cell30BCoordinates[0]].Value = 0;
            sView.Cells[cell31BCoordinates[1] + iStaticCellLastRow, cell31BCoordinates[0]].Value = 0;

            sView.Cells[cell28CCoordinates[1] + iStaticCellLastRow, cell28CCoordinates[0]].Value = 0;
            sView.Cells[cell29CCoordinates[1] + iStaticCellLastRow, cell29CCoordinates[0]].Value = 0;
            sView.Cells[cell30CCoordinates[1] + iStaticCellLastRow, cell30CCoordinates[0]].Value = 0;
            sView.Cells[cell31CCoordinates[1] + iStaticCellLastRow, cell31CCoordinates[0]].Value = 0;

            sView.Cells[cell28DCoordinates[1] + iStaticCellLastRow, cell28DCoordinates[0]].Value = 0;
            sView.Cells[cell29DCoordinates[1] + iStaticCellLastRow, cell29DCoordinates[0]].Value = 0;
            sView.Cells[cell30DCoordinates[1] + iStaticCellLastRow, cell30DCoordinates[0]].Value = 0;
            sView.Cells[cell31DCoordinates[1] + iStaticCellLastRow, cell31DCoordinates[0]].Value = 0;
        }

        /// <summary>
        /// The order matters: clear, copy a and c from AJ, then call TinhBenToKhaiCot28Den31_b_d.
        /// Running the copy before the clear would erase the copied values.
        /// </summary>
        public bool UpdateFormula_1(FarPoint.Win.Spread.FpSpread winFpSpread,
                                    HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo)
        {
            ClearDataCt28DenCt31(winFpSpread, ToKhaiInfo);
            ThayDoiToKhai28Den31_a_c(winFpSpread, ToKhaiInfo);
            TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);

            return true;
        }

        /// <summary>
        /// Clears 28 to 31 and then calls TinhBenToKhaiCot28Den31_b_d, without the AJ copy step
        /// that UpdateFormula_1 performs.
        /// </summary>
        public bool UpdateFormula_3(FarPoint.Win.Spread.FpSpread winFpSpread,
                                    HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo)
        {
            ClearDataCt28DenCt31(winFpSpread, ToKhaiInfo);

            TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);

            FarPoint.Win.Spread.SheetView sView = winFpSpread.Sheets[3];

            HTKKCMCSheetInfo Sheet04Info = ToKhaiInfo.SheetInfos[3];

            if (Sheet04Info != null)
            {
                TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);
            }            

            return true;
        }

        /// <summary>
        /// Clears 28 to 31 and then calls TinhBenToKhaiCot28Den31_b_d, with no copy from AJ.
        /// </summary>
        public bool UpdateFormula_4(FarPoint.Win.Spread.FpSpread winFpSpread,
                                    HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo)
        {
            ClearDataCt28DenCt31(winFpSpread, ToKhaiInfo);

            TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);

            return true;
        }

        /// <summary>
        /// Recalculates sheet 5 through TinhLaiThueSuatPL01_5 between the clear step and the b/d
        /// step.
        /// </summary>
        public bool UpdateFormula_5(FarPoint.Win.Spread.FpSpread winFpSpread,
                                    HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo)
        {
            ClearDataCt28DenCt31(winFpSpread, ToKhaiInfo);
            TinhLaiThueSuatPL01_5(winFpSpread.Sheets[5], ToKhaiInfo);
            TinhBenToKhaiCot28Den31_b_d(winFpSpread, ToKhaiInfo);

            return true;
        }
        

        /// <summary>
        /// Applies the filing-type checkboxes to sheet 0, deciding which identity block receives
        /// header data and which static cells are locked. The two blocks are TypeSelectionCell with
        /// 07 and 14 to 16, and SecondaryTypeCell with 23 to 27. The branches form an else-if chain
        /// in this priority: TCCNKhaiNopThay first, then HKD_CNKDNopThueKhoan together with
        /// HKDChuyenDoiPpTinhThue, then any of HKD_CNKDNopThueKhoan, CNKDNopPs or
        /// declarationFilingCellPosition. If none is checked, only the final locks run. isDefault
        /// decides whether cell values are overwritten.
        /// </summary>
        public void ThayDoiCacHinhThucKeKhai(FarPoint.Win.Spread.SheetView sView,
                                                     HTKKCMCToKhaiInfo ToKhaiInfo,
                                                     HTKKPeriodInfo PeriodInfo,
                                                     bool isDefault)
        {
            int iQ = HTKKFile.ColumnLettersToIndex("F");

            int iStaticCellLastRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;           

            #region Voi kieu ky nam thi khoa thong tin dai ly thue
            // For "Y", the secondary block is locked before any branch runs.
            if (PeriodInfo.KieuKy == "Y")
            {
                sView.Cells[SecondaryTypeCell[1] + iStaticCellLastRow, SecondaryTypeCell[0]].Locked = true;
                sView.Cells[criterion23Cells[1] + iStaticCellLastRow, criterion23Cells[0]].Locked = true;
                sView.Cells[criterion24Cells[1] + iStaticCellLastRow, criterion24Cells[0]].Locked = true;
                sView.Cells[criterion25Cells[1] + iStaticCellLastRow, criterion25Cells[0]].Locked = true;
                sView.Cells[criterion26Cells[1] + iStaticCellLastRow, criterion26Cells[0]].Locked = true;
                sView.Cells[criterion27Cells[1] + iStaticCellLastRow, criterion27Cells[0]].Locked = true;
            }
            #endregion

            #region CNKDKhaiThay
            // Convert.ToBoolean returns false for a null cell value, so an unset checkbox counts
            // as unchecked.
            if (Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value))
            {
                LockAndDeleteNN(sView, ToKhaiInfo, true, true);
                // The offset is recomputed after LockAndDeleteNN so that it matches table 0's
                // current row count before any shifted cell is addressed.
                iStaticCellLastRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

                LockAndDeleteABC(sView, ToKhaiInfo, false, false);

                // StaticCells template indices are 1-based, hence the -1. The range runs from
                // ct05's row to ct17One's shifted row, inclusive. For example, with
                // criterion05Cells[1] 9, criterion17OneCells[1] 30 and an offset of 2, rows 10
                // through 33 are reset to their defaults and locked.
                for (int i = 0; i < ToKhaiInfo.SheetInfos[0].StaticCells.Count; i++)
                {
                    int iRow = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.RowIndex;
                    int iCol = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.ColIndex;
                    string DefaultValue = ToKhaiInfo.SheetInfos[0].StaticCells[i].DefaultValue;

                    if (iRow >= (criterion05Cells[1] + 1) && iRow < (criterion17OneCells[1] + 2 + iStaticCellLastRow))
                    {
                        sView.Cells[iRow - 1, iCol - 1].Value = DefaultValue;
                        sView.Cells[iRow - 1, iCol - 1].Locked = true;
                    }
                }
                // The primary block is cleared and the secondary block is filled from _HeaderInfo.
                // The address cell joins dchiNNT, tenHuyenNNT and tenTinhNNT with " - ". When
                // isDefault is false, entered values stay as they are.
                if (isDefault)
                {
                    sView.Cells[TypeSelectionCell[1], TypeSelectionCell[0]].Value = "";
                    sView.Cells[criterion07Cells[1], criterion07Cells[0]].Value = "";
                    sView.Cells[criterion14Cells[1] + iStaticCellLastRow, criterion14Cells[0]].Value = "";
                    sView.Cells[criterion15Cells[1] + iStaticCellLastRow, criterion15Cells[0]].Value = "";
                    sView.Cells[criterion16Cells[1] + iStaticCellLastRow, criterion16Cells[0]].Value = "";
                    sView.Cells[SecondaryTypeCell[1] + iStaticCellLastRow, SecondaryTypeCell[0]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[criterion23Cells[1] + iStaticCellLastRow, criterion23Cells[0]].Value = _HeaderInfo.mst;
                    sView.Cells[criterion24Cells[1] + iStaticCellLastRow, criterion24Cells[0]].Value = _HeaderInfo.dchiNNT + " - " + _HeaderInfo.tenHuyenNNT + " - " + _HeaderInfo.tenTinhNNT;
                    sView.Cells[criterion25Cells[1] + iStaticCellLastRow, criterion25Cells[0]].Value = _HeaderInfo.dthoaiNNT;
                    sView.Cells[criterion26Cells[1] + iStaticCellLastRow, criterion26Cells[0]].Value = _HeaderInfo.faxNNT;
                    sView.Cells[criterion27Cells[1] + iStaticCellLastRow, criterion27Cells[0]].Value = _HeaderInfo.emailNNT;
                }
                // These cells are locked whatever isDefault is, so the secondary block is
                // read-only in this mode.
                sView.Cells[SecondaryTypeCell[1] + iStaticCellLastRow, SecondaryTypeCell[0]].Locked = true;
                sView.Cells[criterion23Cells[1] + iStaticCellLastRow, criterion23Cells[0]].Locked = true;
                sView.Cells[criterion24Cells[1] + iStaticCellLastRow, criterion24Cells[0]].Locked = true;
                sView.Cells[criterion25Cells[1] + iStaticCellLastRow, criterion25Cells[0]].Locked = true;
                sView.Cells[criterion26Cells[1] + iStaticCellLastRow, criterion26Cells[0]].Locked = true;
                sView.Cells[criterion27Cells[1] + iStaticCellLastRow, criterion27Cells[0]].Locked = true;
            }
            #endregion

            #region HKD_CNKD_NopThueKhoan
            else if (Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value)
                    && Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value))
            {
                // Covers the same static-cell range as the first branch, but the cells are
                // unlocked and their values kept.
                LockAndDeleteNN(sView, ToKhaiInfo, false, false);
                iStaticCellLastRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

                for (int i = 0; i < ToKhaiInfo.SheetInfos[0].StaticCells.Count; i++)
                {
                    int iRow = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.RowIndex;
                    int iCol = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.ColIndex;
                    string DefaultValue = ToKhaiInfo.SheetInfos[0].StaticCells[i].DefaultValue;

                    if (iRow >= (criterion05Cells[1] + 1) && iRow < (criterion17OneCells[1] + 2 + iStaticCellLastRow))
                    {
                        sView.Cells[iRow - 1, iCol - 1].Locked = false;
                    }
                }

                LockAndDeleteABC(sView, ToKhaiInfo, true, true);
                // The reverse of the first branch: header data goes into the primary block and the
                // secondary block is cleared.
                if (isDefault)
                {
                    sView.Cells[TypeSelectionCell[1], TypeSelectionCell[0]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[criterion07Cells[1], criterion07Cells[0]].Value = _HeaderInfo.mst;
                    sView.Cells[criterion14Cells[1] + iStaticCellLastRow, criterion14Cells[0]].Value = _HeaderInfo.dthoaiNNT;
                    sView.Cells[criterion15Cells[1] + iStaticCellLastRow, criterion15Cells[0]].Value = _HeaderInfo.faxNNT;
                    sView.Cells[criterion16Cells[1] + iStaticCellLastRow, criterion16Cells[0]].Value = _HeaderInfo.emailNNT;
                    sView.Cells[SecondaryTypeCell[1] + iStaticCellLastRow, SecondaryTypeCell[0]].Value = "";
                    sView.Cells[criterion23Cells[1] + iStaticCellLastRow, criterion23Cells[0]].Value = "";
                    sView.Cells[criterion24Cells[1] + iStaticCellLastRow, criterion24Cells[0]].Value = "";
                    sView.Cells[criterion25Cells[1] + iStaticCellLastRow, criterion25Cells[0]].Value = "";
                    sView.Cells[criterion26Cells[1] + iStaticCellLastRow, criterion26Cells[0]].Value = "";
                    sView.Cells[criterion27Cells[1] + iStaticCellLastRow, criterion27Cells[0]].Value = "";
                }
            }
            #endregion

            #region Truong hop 3 hinh thuc ke khai: ThueKhoan, Ps, KeKhai
            else if (Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value) ||
                     Convert.ToBoolean(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value) ||
                     Convert.ToBoolean(sView.Cells[declarationFilingCellPosition[1], declarationFilingCellPosition[0]].Value))
            {
                iStaticCellLastRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;

                for (int i = 0; i < ToKhaiInfo.SheetInfos[0].StaticCells.Count; i++)
                {
                    int iRow = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.RowIndex;
                    int iCol = ToKhaiInfo.SheetInfos[0].StaticCells[i].CellTemplate.ColIndex;
                    string DefaultValue = ToKhaiInfo.SheetInfos[0].StaticCells[i].DefaultValue;             

                    if (iRow >= (criterion05Cells[1] + 1) && iRow < (criterion17OneCells[1] + 2 + iStaticCellLastRow))
                    {
                        sView.Cells[iRow - 1, iCol - 1].Locked = false;
                    }
                }

                //Mo khoa ct05, ct09
                sView.Cells[criterion05Cells[1], criterion05Cells[0]].Locked = false;
                sView.Cells[criterion09Cells[1], criterion09Cells[0]].Locked = false;

                LockAndDeleteNN(sView, ToKhaiInfo, false, false);

                LockAndDeleteABC(sView, ToKhaiInfo, false, false);


                if (isDefault)
                {
                    sView.Cells[TypeSelectionCell[1], TypeSelectionCell[0]].Value = _HeaderInfo.tenNNT;
                    sView.Cells[criterion07Cells[1], criterion07Cells[0]].Value = _HeaderInfo.mst;
                    sView.Cells[criterion14Cells[1] + iStaticCellLastRow, criterion14Cells[0]].Value = _HeaderInfo.dthoaiNNT;
                    sView.Cells[criterion15Cells[1] + iStaticCellLastRow, criterion15Cells[0]].Value = _HeaderInfo.faxNNT;
                    sView.Cells[criterion16Cells[1] + iStaticCellLastRow, criterion16Cells[0]].Value = _HeaderInfo.emailNNT;
                    sView.Cells[SecondaryTypeCell[1] + iStaticCellLastRow, SecondaryTypeCell[0]].Value = "";
                    sView.Cells[criterion23Cells[1] + iStaticCellLastRow, criterion23Cells[0]].Value = "";
                    sView.Cells[criterion24Cells[1] + iStaticCellLastRow, criterion24Cells[0]].Value = "";
                    sView.Cells[criterion25Cells[1] + iStaticCellLastRow, criterion25Cells[0]].Value = "";
                    sView.Cells[criterion26Cells[1] + iStaticCellLastRow, criterion26Cells[0]].Value = "";
                    sView.Cells[criterion27Cells[1] + iStaticCellLastRow, criterion27Cells[0]].Value = "";
                }
            }
            #endregion            

            // These locks run after every branch, and also when no branch matched. 07, 14 to 16,
            // H_76 and H_88 always end locked, using the latest offset.
            sView.Cells[criterion07Cells[1], criterion07Cells[0]].Locked = true;
            sView.Cells[criterion14Cells[1] + iStaticCellLastRow, criterion14Cells[0]].Locked = true;
            sView.Cells[criterion15Cells[1] + iStaticCellLastRow, criterion15Cells[0]].Locked = true;
            sView.Cells[criterion16Cells[1] + iStaticCellLastRow, criterion16Cells[0]].Locked = true;

            int[] arr_H_76 = GeneralFunctions.ArrayCellId("H_76");
            int[] arr_H_88 = GeneralFunctions.ArrayCellId("H_88");

            sView.Cells[arr_H_76[1] + iStaticCellLastRow, arr_H_76[0]].Locked = true;
            sView.Cells[arr_H_88[1] + iStaticCellLastRow, arr_H_88[0]].Locked = true;
        }


        /// <summary>
        /// Sets default checkbox values and the lock pattern for the six filing-type cells
        /// according to PeriodInfo.KieuKy, compared exactly. Values other than "Y", "M", "Q" and
        /// "D" change nothing, and defaults are written only when isDefault is true.
        /// </summary>
        public void RangBuocKyTinhThueHinhThucKeKhai(FarPoint.Win.Spread.SheetView sView,
                                                     HTKKPeriodInfo PeriodInfo,
                                                     bool isDefault)
        {          
            if (PeriodInfo.KieuKy == "Y")
            {
                if (isDefault)
                {
                    // For "Y", the default checks only HKD_CNKDNopThueKhoan and locks every
                    // checkbox except HKDChuyenDoiPpTinhThue.
                    SetHinhThucKeKhai(sView, true, false, false, false, false, false);
                }
             
                LockUnlockHinhThucKeKhai(sView,
                    true, true, true, true, true, false);

            }
            if (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q")
            {
                if (isDefault)
                {
                    SetHinhThucKeKhai(sView, false, false, false, false, false, false);
                }
               
                // For "M" or "Q", only TCCNKhaiNopThay and declarationFilingCellPosition stay
                // editable.
                LockUnlockHinhThucKeKhai(sView,
                    true, true, false, false, true, true);
            }
            if (PeriodInfo.KieuKy == "D")
            {
                if (isDefault)
                {
                    SetHinhThucKeKhai(sView, false, false, false, false, false, false);
                }
               
                // For "D", only CNKDNopPs and TCCNKhaiNopThay stay editable.
                LockUnlockHinhThucKeKhai(sView,
                    true, false, false, true, true, true);
            }
        }


        /// <summary>
        /// Handles a checkbox change. iRow is the 1-based row of the edited cell, compared against
        /// coordinate row + 1. When the edited checkbox is now checked and the period type fits, it
        /// becomes the only checked box and the lock pattern is reset. Unchecking, or any row and
        /// period combination not listed, changes nothing.
        /// </summary>
        public void RangBuocGiuaHinhThucKeKhai(FarPoint.Win.Spread.SheetView sView,                                                                                           
                                                     HTKKPeriodInfo PeriodInfo,
                                                     int iRow)
        {
            bool hkdThueKhoan = Convert.ToBoolean(sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value);            
            bool hkdPhatSinh = Convert.ToBoolean(sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value);            
            bool hkdKhaiNopThay = Convert.ToBoolean(sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value);            
            bool hkdKeKhai = Convert.ToBoolean(sView.Cells[declarationFilingCellPosition[1], declarationFilingCellPosition[0]].Value);            
            bool hkdNNXDDoanhThu = Convert.ToBoolean(sView.Cells[contractorRevenueOption[1], contractorRevenueOption[0]].Value);            
            bool hkdChuyenDoiThuetoKhai = Convert.ToBoolean(sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value);

            
            // For example, checking declarationFilingCellPosition under "M" clears the other five
            // boxes. TCCNKhaiNopThay, declarationFilingCellPosition and contractorRevenueOption
            // then stay editable.
            if (iRow == declarationFilingCellPosition[1] + 1 && hkdKeKhai != false && (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q"))
            {
                SetHinhThucKeKhai(sView,false, false, false, true, false, false);
                LockUnlockHinhThucKeKhai(sView,
                    true, true, false, false, false, true);
            }

            // This lock pattern is the same as the M/Q default in
            // RangBuocKyTinhThueHinhThucKeKhai; only the checked value differs.
            if (iRow == TCCNKhaiNopThay[1] + 1 && hkdKhaiNopThay != false && (PeriodInfo.KieuKy == "M" || PeriodInfo.KieuKy == "Q"))
            {
                SetHinhThucKeKhai(sView, false, false, true, false, false, false);
                LockUnlockHinhThucKeKhai(sView,
                    true, true, false, false, true, true);
            }

            // For "D", the locks match its default pattern, with CNKDNopPs left checked.
            if (iRow == CNKDNopPs[1] + 1 && hkdPhatSinh != false && PeriodInfo.KieuKy == "D")
            {
                SetHinhThucKeKhai(sView, false, true, false, false, false, false);
                LockUnlockHinhThucKeKhai(sView,
                    true, false, false, true, true, true);
            }

            // This is disjoint from the TCCNKhaiNopThay case above through KieuKy, so at most one
            // of the two runs.
            if (iRow == TCCNKhaiNopThay[1] + 1 && hkdKhaiNopThay != false && PeriodInfo.KieuKy == "D")
            {
                SetHinhThucKeKhai(sView, false, false, true, false, false, false);
                LockUnlockHinhThucKeKhai(sView,
                    true, false, false, true, true, true);
            }

        }

        /// <summary>
        /// Each "Show" argument is written straight to Locked, so true makes that checkbox
        /// read-only and false makes it editable.
        /// </summary>
        public void LockUnlockHinhThucKeKhai(FarPoint.Win.Spread.SheetView sView,
                                             bool HKD_CNKDNopThueKhoanShow, bool CNKDNopPsShow, bool TCCNKhaiNopThayShow,
                                             bool HKD_CNKDNopKeKhaiShow, bool HKD_CNKD_NNXDDoanhThuShow, bool HKDChuyenDoiPpTinhThueShow)
        {
            sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Locked = HKD_CNKDNopThueKhoanShow; //L12
            sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Locked = CNKDNopPsShow; //L13
            sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Locked = TCCNKhaiNopThayShow; //L14
            sView.Cells[declarationFilingCellPosition[1], declarationFilingCellPosition[0]].Locked = HKD_CNKDNopKeKhaiShow; //L15
            sView.Cells[contractorRevenueOption[1], contractorRevenueOption[0]].Locked = HKD_CNKD_NNXDDoanhThuShow; //L16
            sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Locked = HKDChuyenDoiPpTinhThueShow; //L17
        }

        /// <summary>
        /// Writes booleans into the six checkboxes, in the same argument order as
        /// LockUnlockHinhThucKeKhai; other methods read them back through Convert.ToBoolean.
        /// </summary>
        public void SetHinhThucKeKhai(FarPoint.Win.Spread.SheetView sView,
                                      bool valueHKD_CNKDNopThueKhoan, bool valueCNKDNopPs, bool valueTCCNKhaiNopThay,
                                      bool valueHKD_CNKDNopKeKhai, bool valueHKD_CNKD_NNXDDoanhThu, bool valueHKDChuyenDoiPpTinhThue)
        {

            sView.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value = valueHKD_CNKDNopThueKhoan; //L12
            sView.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value = valueCNKDNopPs; //L13
            sView.Cells[TCCNKhaiNopThay[1], TCCNKhaiNopThay[0]].Value = valueTCCNKhaiNopThay; //L14
            sView.Cells[declarationFilingCellPosition[1], declarationFilingCellPosition[0]].Value = valueHKD_CNKDNopKeKhai; //L15
            sView.Cells[contractorRevenueOption[1], contractorRevenueOption[0]].Value = valueHKD_CNKD_NNXDDoanhThu; //L16
            sView.Cells[HKDChuyenDoiPpTinhThue[1], HKDChuyenDoiPpTinhThue[0]].Value = valueHKDChuyenDoiPpTinhThue; //L17

        }

        /// <summary>
        /// Predicate holder for List.Find in getDonGia. Code must be set before Find runs, and
        /// matching is a substring test on id rather than equality.
        /// </summary>
        private sealed class IdContainsFilter
        {
            public string Code;

            public bool ContainsItemCode(HTKKDanhmuc.CatalogItem x)
            {
                // String.Contains throws when Code is null.
                return x.id.Contains(Code);
            }
        }

        /// <summary>
        /// The same substring predicate, used by validateTaiNguyen and keyed by valColMa, which
        /// must be set before Find runs.
        /// </summary>
        private sealed class IdColumnFilter
        {
            public string valColMa;

            public bool ContainsCodeValue(HTKKDanhmuc.CatalogItem x)
            {
                return x.id.Contains(valColMa);
            }
        }
    }
}
