/*
 * Validates the declaration header on the first sheet of a FarPoint spread and marks bad cells
 * pink through HTKKFile helpers. It pulls reference texts from the last sheet and uses them as the
 * text argument when marking a cell. It runs several checks in turn: payment-type selection, the
 * cell at F_40 for period type "D_D", a fill-together rule for three related cells, a tax-code
 * check on one cell, and that none of eight header dates lies after the current time. Every failed
 * check raises a shared severity value to 2, and at the end that value sets the colour of the
 * first tab.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using System.Drawing;
using System.Globalization;

namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler
    {
        /// <summary>
        /// Returns nothing; the result is the cell marks and the tab colour. levelWarning supplies
        /// the starting severity under key 0, so an earlier 1 can still show yellow when no check
        /// here fails.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // TryGetValue writes 0 when key 0 is absent, so a missing entry starts at "no
            // warning". Checks below only ever set 2, never lower it.
            int valueAttribute = 0;
            levelWarning.TryGetValue(0, out valueAttribute);

            // Only the first sheet is validated and coloured; the last sheet is only read for
            // texts.
            var fpSheetView = winFpSpread.Sheets[0];

            // Each cell id array is used as [0] = column and [1] = row, both zero-based, as the
            // Cells[row, col] calls below show.
            int[] mstNguoiNopThayIndex = GeneralFunctions.ArrayCellId("I_186");
            int[] hoTenIndex = GeneralFunctions.ArrayCellId("E_188");
            int[] mstIndex = GeneralFunctions.ArrayCellId("E_190");

            // Paths are matched exactly against StaticCells of the first sheet to find each date
            // cell's template position.
            var pathCt12a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct12a_ngaySinh";
            var pathCt12c1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct12c_1_ngayCap";
            var pathCt12d1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12d_1_ngayCap";
            var pathCt12dd1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12dd_1_ngayCap";
            var pathCt12e1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12e_1_ngayCap";
            var pathCt12f1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12f_1_ngayCap";
            var pathCt12i1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12i/ct12i_ngayCap";
            var pathCt22_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT22/ngay";


            int[] indexNameNNTCheck1 = GeneralFunctions.ArrayCellId("F_40");

            try
            {


                // Rows 32, 12 and 38 of column E on the last sheet are read here.
                // ColumnLettersToIndex is treated as one-based, hence the - 1.
                var nguoiNopThueTen = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim(); //ten nguoi nop thue
                var nguoiNopThueMST = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim(); //MST Nguoi Nop Thue

                // This text is the one passed with every date mark below.
                var tgNhan = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[38, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                // Convert.ToBoolean gives false for a null cell value but throws on text it cannot
                // parse, which ends the method through the catch.
                var khaiTheoPLuatDS = Convert.ToBoolean(fpSheetView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                var khaiTheoPLuatThue = Convert.ToBoolean(fpSheetView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);

                //KiemTra ChonLoaiNop
                if (!CheckChonLoaiNopThue(winFpSpread, _ToKhaiInfo, _PeriodInfo))
                {
                    valueAttribute = 2;
                }

                // The mark is cleared first, so a cell fixed since the last run loses its pink. It
                // is set again only if the check below fails.
                HTKKFile.RemoveValidate(fpSheetView, indexNameNNTCheck1[1], indexNameNNTCheck1[0], false);
                if (PeriodInfo.KieuKy == "D_D")
                {
                    var lanDauSuaDoi = fpSheetView.Cells[indexNameNNTCheck1[1], indexNameNNTCheck1[0]].Text.Trim();
                    if (string.IsNullOrEmpty(lanDauSuaDoi) == false)
                    {
                        // This call is given the column first, then the row, both converted to
                        // one-based by the + 1.
                        var resultCheck = CheckSaiCauTrungMaHD(fpSheetView, TTinChung, indexNameNNTCheck1[0] + 1, indexNameNNTCheck1[1] + 1);
                        if (resultCheck == false) { valueAttribute = 2; }
                    }
                }

                //Kiểm tra Mã số NNTDaiDien -> Họ và tên -> MST
                var mstNguoiNop = fpSheetView.Cells[mstNguoiNopThayIndex[1], mstNguoiNopThayIndex[0]].Text.Trim();
                var tenNguoiNop = fpSheetView.Cells[hoTenIndex[1], hoTenIndex[0]].Text.Trim();
                var mstDaiDienNguoiNop = fpSheetView.Cells[mstIndex[1], mstIndex[0]].Text.Trim();



                // All three marks are cleared before the group rule runs. Without this, a cell
                // fixed since the last run would stay pink.
                HTKKFile.RemoveValidate(fpSheetView, mstNguoiNopThayIndex[1], mstNguoiNopThayIndex[0], false);
                HTKKFile.RemoveValidate(fpSheetView, hoTenIndex[1], hoTenIndex[0], false);
                HTKKFile.RemoveValidate(fpSheetView, mstIndex[1], mstIndex[0], false);


                // The three cells are filled together or not at all. For example, if only the
                // E_188 cell is filled, the I_186 and E_190 cells are marked when they are
                // unlocked. If all are empty, nothing is marked.
                if (string.IsNullOrEmpty(mstNguoiNop) == false || string.IsNullOrEmpty(tenNguoiNop) == false || string.IsNullOrEmpty(mstDaiDienNguoiNop) == false)
                {
                    // Locked cells are skipped, since the user cannot edit them.
                    if (string.IsNullOrEmpty(mstNguoiNop) && fpSheetView.Cells[mstNguoiNopThayIndex[1], mstNguoiNopThayIndex[0]].Locked == false)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, mstNguoiNopThayIndex[1], mstNguoiNopThayIndex[0], nguoiNopThueTen);
                        valueAttribute = 2;
                    }

                    if (string.IsNullOrEmpty(tenNguoiNop) && fpSheetView.Cells[hoTenIndex[1], hoTenIndex[0]].Locked == false)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, hoTenIndex[1], hoTenIndex[0], nguoiNopThueTen);
                        valueAttribute = 2;
                    }

                    if (string.IsNullOrEmpty(mstDaiDienNguoiNop) && fpSheetView.Cells[mstIndex[1], mstIndex[0]].Locked == false)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, mstIndex[1], mstIndex[0], nguoiNopThueTen);
                        valueAttribute = 2;
                    }
                }

                // The non-empty E_188 text is put through ValidateBase.CheckMaSoThue. On failure
                // the cell is marked, with the last sheet's row 12 text, after any mark from the
                // group rule above.
                if (string.IsNullOrEmpty(tenNguoiNop) == false && ValidateBase.CheckMaSoThue(tenNguoiNop) == false && fpSheetView.Cells[hoTenIndex[1], hoTenIndex[0]].Locked == false)
                {
                    HTKKFile.SetNodeBackGroundPink(fpSheetView, hoTenIndex[1], hoTenIndex[0], nguoiNopThueMST);
                    valueAttribute = 2;
                }

                // A StaticCells entry that is not found gives null, and the next line then throws
                // into the catch. That skips all later checks and the tab colour update. The
                // template indices are one-based, hence the - 1.
                var cCa12a = ToKhaiInfo.SheetInfos[0].StaticCells.Find(f => f.Path == pathCt12a);
                var valuectCa12a = fpSheetView.Cells[cCa12a.CellTemplate.RowIndex - 1, cCa12a.CellTemplate.ColIndex - 1].Text.Trim();
                // An empty date cell is left untouched, so a pink mark it got earlier is not
                // cleared here.
                if (!string.IsNullOrEmpty(valuectCa12a))
                {
                    // ParseExact accepts only two-digit day and month with a four-digit year, such
                    // as 05/03/2024. Text such as 5/3/2024 throws, the catch only logs it, and the
                    // remaining checks and the tab colour are skipped.
                    var dateSetup = DateTime.ParseExact(valuectCa12a, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    var CurrentDate = DateTime.Now;

                    // The parsed date is midnight while DateTime.Now carries the time of day. So
                    // today's date passes, and tomorrow's is marked.
                    if (DateTime.Compare(dateSetup, CurrentDate) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, cCa12a.CellTemplate.RowIndex - 1, cCa12a.CellTemplate.ColIndex - 1, tgNhan);
                        valueAttribute = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(fpSheetView, cCa12a.CellTemplate.RowIndex - 1, cCa12a.CellTemplate.ColIndex - 1, false);
                }

                // The same future-date rule is applied to the ct12c_1 issue date.
                var cCa12c1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(f => f.Path == pathCt12c1);
                var valuectCa12c1 = fpSheetView.Cells[cCa12c1.CellTemplate.RowIndex - 1, cCa12c1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(valuectCa12c1))
                {
                    var dateSetup = DateTime.ParseExact(valuectCa12c1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    var CurrentDate = DateTime.Now;

                    if (DateTime.Compare(dateSetup, CurrentDate) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, cCa12c1.CellTemplate.RowIndex - 1, cCa12c1.CellTemplate.ColIndex - 1, tgNhan);
                        valueAttribute = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(fpSheetView, cCa12c1.CellTemplate.RowIndex - 1, cCa12c1.CellTemplate.ColIndex - 1, false);
                }

                // The same rule is applied to the ct12d_1 issue date.
                var cCa12d1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(f => f.Path == pathCt12d1);
                var valuectCa12d1 = fpSheetView.Cells[cCa12d1.CellTemplate.RowIndex - 1, cCa12d1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(valuectCa12d1))
                {
                    var dateSetup = DateTime.ParseExact(valuectCa12d1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    var CurrentDate = DateTime.Now;

                    if (DateTime.Compare(dateSetup, CurrentDate) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, cCa12d1.CellTemplate.RowIndex - 1, cCa12d1.CellTemplate.ColIndex - 1, tgNhan);
                        valueAttribute = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(fpSheetView, cCa12d1.CellTemplate.RowIndex - 1, cCa12d1.CellTemplate.ColIndex - 1, false);
                }

                // The same rule is applied to the ct12dd_1 issue date.
                var cCa12dd1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(f => f.Path == pathCt12dd1);
                var valuectCa12dd1 = fpSheetView.Cells[cCa12dd1.CellTemplate.RowIndex - 1, cCa12dd1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(valuectCa12dd1))
                {
                    var dateSetup = DateTime.ParseExact(valuectCa12dd1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    var CurrentDate = DateTime.Now;

                    if (DateTime.Compare(dateSetup, CurrentDate) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, cCa12dd1.CellTemplate.RowIndex - 1, cCa12dd1.CellTemplate.ColIndex - 1, tgNhan);
                        valueAttribute = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(fpSheetView, cCa12dd1.CellTemplate.RowIndex - 1, cCa12dd1.CellTemplate.ColIndex - 1, false);
                }


                // The same rule is applied to the ct12e_1 issue date.
                var cCa12e1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(f => f.Path == pathCt12e1);
                var valuectCa12e1 = fpSheetView.Cells[cCa12e1.CellTemplate.RowIndex - 1, cCa12e1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(valuectCa12e1))
                {
                    var dateSetup = DateTime.ParseExact(valuectCa12e1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    var CurrentDate = DateTime.Now;

                    if (DateTime.Compare(dateSetup, CurrentDate) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, cCa12e1.CellTemplate.RowIndex - 1, cCa12e1.CellTemplate.ColIndex - 1, tgNhan);
                        valueAttribute = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(fpSheetView, cCa12e1.CellTemplate.RowIndex - 1, cCa12e1.CellTemplate.ColIndex - 1, false);
                }

                // The same rule is applied to the ct12f_1 issue date.
                var cCa12f1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(f => f.Path == pathCt12f1);
                var valuectCa12f1 = fpSheetView.Cells[cCa12f1.CellTemplate.RowIndex - 1, cCa12f1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(valuectCa12f1))
                {
                    var dateSetup = DateTime.ParseExact(valuectCa12f1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    var CurrentDate = DateTime.Now;

                    if (DateTime.Compare(dateSetup, CurrentDate) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, cCa12f1.CellTemplate.RowIndex - 1, cCa12f1.CellTemplate.ColIndex - 1, tgNhan);
                        valueAttribute = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(fpSheetView, cCa12f1.CellTemplate.RowIndex - 1, cCa12f1.CellTemplate.ColIndex - 1, false);
                }

                // The same rule is applied to the CT12i issue date.
                var cct12i1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(f => f.Path == pathCt12i1);
                var valuect12i1 = fpSheetView.Cells[cct12i1.CellTemplate.RowIndex - 1, cct12i1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(valuect12i1))
                {
                    var dateSetup = DateTime.ParseExact(valuect12i1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    var CurrentDate = DateTime.Now;

                    if (DateTime.Compare(dateSetup, CurrentDate) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, cct12i1.CellTemplate.RowIndex - 1, cct12i1.CellTemplate.ColIndex - 1, tgNhan);
                        valueAttribute = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(fpSheetView, cct12i1.CellTemplate.RowIndex - 1, cct12i1.CellTemplate.ColIndex - 1, false);
                }

                // The same rule is applied to the CT22 date.
                var cct22_1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(f => f.Path == pathCt22_1);
                var valuect22_1 = fpSheetView.Cells[cct22_1.CellTemplate.RowIndex - 1, cct22_1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(valuect22_1))
                {
                    var dateSetup = DateTime.ParseExact(valuect22_1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    var CurrentDate = DateTime.Now;

                    if (DateTime.Compare(dateSetup, CurrentDate) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(fpSheetView, cct22_1.CellTemplate.RowIndex - 1, cct22_1.CellTemplate.ColIndex - 1, tgNhan);
                        valueAttribute = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(fpSheetView, cct22_1.CellTemplate.RowIndex - 1, cct22_1.CellTemplate.ColIndex - 1, false);
                }

                // The tab shows the worst severity: 2 is pink, 1 is yellow (only possible from
                // levelWarning), and anything else is white. After an exception this line is not
                // reached, so the tab keeps its previous colour.
                if (valueAttribute == 2) fpSheetView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (valueAttribute == 1) fpSheetView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else fpSheetView.FpSpread.TabStrip[0].BackColor = Color.White;

            }
            catch (Exception ex)
            {

                // The exception is logged under this method's name and not rethrown. The caller
                // sees no failure, and marks already made stay in place.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
