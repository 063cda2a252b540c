/*
 * Validates the first sheet of a refund request spread and marks each bad cell pink with a message
 * looked up by code. It reads the starting warning level for the sheet from levelWarning, and
 * every failed check raises a local level to 2. The investment project block is checked only when
 * the period carries a project code; otherwise the highlights on those cells are cleared. Header
 * fields, the first grid's column V and every row of the second grid are checked next. The final
 * level then sets the sheet tab's color.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Drawing;
using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    partial class DirectRefundForm
    {
        /// <summary>
        /// Each check clears a cell's old highlight before testing it again, so a corrected cell
        /// loses its pink mark on the next run. The final level only colors the tab and is not
        /// written back into levelWarning.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // The cell id arrays hold the column at index 0 and the row at index 1, which is
                // why every Cells lookup below passes [1] before [0].
                SheetView sheetView = winFpSpread.Sheets[0];
                // The first sheet info supplies the two table layouts and the static cells used
                // further down.
                HTKKCMCSheetInfo tKhai = ToKhaiInfo.SheetInfos[0];
                int wwid = 0;
                // If levelWarning has no entry for sheet 0, TryGetValue leaves the level at 0.
                // Because no check in this method sets 1, the tab turns yellow only when the
                // caller passes in 1 and no check here fails.
                levelWarning.TryGetValue(0, out wwid);

                // A non-empty project code means the declaration is for an investment project, so
                // the seven project cells must be filled in.
                if (!PeriodInfo.MaHSDuAnDT.Equals(""))
                {
                    // The project's own tax code, compared later with the declarer's tax code
                    // taken from TTinChung.
                    string mst = sheetView.Cells[(CellId_MSTDADT[1]), (CellId_MSTDADT[0])].Text;
                    string tenChu = sheetView.Cells[(CellId_TenChuDADT[1]), (CellId_TenChuDADT[0])].Text;
                    string tenDADT = sheetView.Cells[(CellId_TenDADT[1]), (CellId_TenDADT[0])].Text;
                    string diaChi = sheetView.Cells[(CellId_DiaChiDADT[1]), (CellId_DiaChiDADT[0])].Text;
                    string soDADT = sheetView.Cells[(CellId_SoDADT[1]), (CellId_SoDADT[0])].Text;
                    string ngayDADT = sheetView.Cells[(CellId_NgayDADT[1]), (CellId_NgayDADT[0])].Text;
                    string coQuanBH = sheetView.Cells[(CellId_CoQuanBHDADT[1]), (CellId_CoQuanBHDADT[0])].Text;
                    // The declarer's tax code decides whether the owner name is required and
                    // whether the project tax code must share its first ten characters.
                    string mstChaCuaDADT = TTinChung.mst;
                    // validate tenDADT ^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
                    if (tenDADT.Trim().Equals(""))
                    {
                        // Empty or whitespace-only text fails with E_37, the same message used for
                        // the other required project fields below.
                        HTKKFile.SetNodeBackGroundPink(sheetView, (CellId_TenDADT[1]), (CellId_TenDADT[0]), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")));
                        wwid = 2;
                    }
                    else
                    {
                        // Clears any pink mark left by an earlier run once the field is filled.
                        HTKKFile.RemoveValidateBackGround1(sheetView, (CellId_TenDADT[1]), (CellId_TenDADT[0]));
                    }
                    // validate diaChi ^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
                    if (diaChi.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, (CellId_DiaChiDADT[1]), (CellId_DiaChiDADT[0]), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")));
                        wwid = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround1(sheetView, (CellId_DiaChiDADT[1]), (CellId_DiaChiDADT[0]));
                    }
                    // validate soDADT ^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
                    if (soDADT.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, (CellId_SoDADT[1]), (CellId_SoDADT[0]), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")));
                        wwid = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround1(sheetView, (CellId_SoDADT[1]), (CellId_SoDADT[0]));
                    }
                    // validate ngayDADT ^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
                    if (ngayDADT.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, (CellId_NgayDADT[1]), (CellId_NgayDADT[0]), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")));
                        wwid = 2;
                    }
                    else
                    {
                        // The date must parse exactly as dd/MM/yyyy. The code treats
                        // DateTime.MinValue as a failed parse, so a filled but unparseable date
                        // gets E_52 rather than E_37.
                        if (ConvertHelpers.ConvertToDateTime(ngayDADT, "dd/MM/yyyy") != DateTime.MinValue)
                        {
                            HTKKFile.RemoveValidateBackGround1(sheetView, (CellId_NgayDADT[1]), (CellId_NgayDADT[0]));
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, (CellId_NgayDADT[1]), (CellId_NgayDADT[0]), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_52")));
                            wwid = 2;
                        }
                    }
                    // validate coQuanBH ^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
                    if (coQuanBH.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, (CellId_CoQuanBHDADT[1]), (CellId_CoQuanBHDADT[0]), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")));
                        wwid = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidateBackGround1(sheetView, (CellId_CoQuanBHDADT[1]), (CellId_CoQuanBHDADT[0]));
                    }
                    // validate mst ^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
                    if (mst.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, (CellId_MSTDADT[1]), (CellId_MSTDADT[0]), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_37")));
                        wwid = 2;
                    }
                    else
                    {
                        // The format is checked first. The prefix comparison below only runs on a
                        // code that passes this check.
                        if (!ValidateBase.CheckMaSoThue(mst.Trim()))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, (CellId_MSTDADT[1]), (CellId_MSTDADT[0]), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_49")));
                            wwid = 2;
                        }
                        else
                        {
                            // The ten-character prefix rule applies only when the declarer's code
                            // is 13 or 14 characters long. For any other length the project code
                            // is accepted once its format passes.
                            if (mstChaCuaDADT.Length == 13 || mstChaCuaDADT.Length == 14)
                            {
                                // For example, a declarer code "0101234567001" and a project code
                                // "0101234567-002" share "0101234567" and pass, while
                                // "0109999999-001" fails with E_50.
                                if (!mstChaCuaDADT.Substring(0, 10).Equals(mst.Substring(0, 10)))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetView, (CellId_MSTDADT[1]), (CellId_MSTDADT[0]), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_50")));
                                    wwid = 2;
                                }
                                else
                                    HTKKFile.RemoveValidateBackGround1(sheetView, (CellId_MSTDADT[1]), (CellId_MSTDADT[0]));
                            }
                            else
                                HTKKFile.RemoveValidateBackGround1(sheetView, (CellId_MSTDADT[1]), (CellId_MSTDADT[0]));
                        }
                    }
                    // validate tenChu ^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^                    
                    if (mstChaCuaDADT.Trim().Equals(mst.Trim()) || mstChaCuaDADT.Trim().Equals(mst.Trim().Replace("-", "")))
                    {
                        // bỏ qua validate tenChu
                    }
                    else
                    {
                        // This runs only when the project tax code differs from the declarer's,
                        // compared both as typed and with hyphens removed; "0101234567-001"
                        // against "0101234567001" skips the check. Unlike the fields above, the
                        // name is tested without trimming, so text of only spaces counts as
                        // filled.
                        if (tenChu.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, (CellId_TenChuDADT[1]), (CellId_TenChuDADT[0]), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_51")));
                            wwid = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidateBackGround1(sheetView, (CellId_TenChuDADT[1]), (CellId_TenChuDADT[0]));
                        }
                    }
                }
                else
                {
                    // With no project code, these cells are not checked, so stale pink marks from
                    // a run that did have a project are cleared here.
                    HTKKFile.RemoveValidateBackGround1(sheetView, (CellId_MSTDADT[1]), (CellId_MSTDADT[0]));
                    HTKKFile.RemoveValidateBackGround1(sheetView, (CellId_TenChuDADT[1]), (CellId_TenChuDADT[0]));
                    HTKKFile.RemoveValidateBackGround1(sheetView, (CellId_TenDADT[1]), (CellId_TenDADT[0]));
                    HTKKFile.RemoveValidateBackGround1(sheetView, (CellId_DiaChiDADT[1]), (CellId_DiaChiDADT[0]));
                    HTKKFile.RemoveValidateBackGround1(sheetView, (CellId_SoDADT[1]), (CellId_SoDADT[0]));
                    HTKKFile.RemoveValidateBackGround1(sheetView, (CellId_NgayDADT[1]), (CellId_NgayDADT[0]));
                    HTKKFile.RemoveValidateBackGround1(sheetView, (CellId_CoQuanBHDADT[1]), (CellId_CoQuanBHDADT[0]));
                }

                // Validate số đề nghị hoàn
                string soDN = sheetView.Cells[CellId_SoDeNghiHoan[1], CellId_SoDeNghiHoan[0]].Text;
                // The four header fields below are required no matter what the project code holds.
                // Each is cleared first and then flagged with E_18 if it is null or empty.
                HTKKFile.RemoveValidate(sheetView, CellId_SoDeNghiHoan[1], CellId_SoDeNghiHoan[0]);
                if (string.IsNullOrEmpty(soDN))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_SoDeNghiHoan[1], CellId_SoDeNghiHoan[0], HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                    wwid = 2;
                }
                //Validate loại hoàn thuế
                string loaiHT = sheetView.Cells[(CellId_LoaiHT[1]), (CellId_LoaiHT[0])].Text;
                HTKKFile.RemoveValidate(sheetView, (CellId_LoaiHT[1]), (CellId_LoaiHT[0]));
                if (string.IsNullOrEmpty(loaiHT))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, (CellId_LoaiHT[1]), (CellId_LoaiHT[0]), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                    wwid = 2;
                }

                //Validate CQT chi cục giải quyết HT
                string cqt = sheetView.Cells[(CellId_CQTChiCuc[1]), (CellId_CQTChiCuc[0])].Text;
                HTKKFile.RemoveValidate(sheetView, (CellId_CQTChiCuc[1]), (CellId_CQTChiCuc[0]));
                if (string.IsNullOrEmpty(cqt))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, (CellId_CQTChiCuc[1]), (CellId_CQTChiCuc[0]), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                    wwid = 2;
                }
                //Validate lý do hoàn thuế
                string lydoHT = sheetView.Cells[(CellId_LyDoHT[1]), (CellId_LyDoHT[0])].Text;
                HTKKFile.RemoveValidate(sheetView, (CellId_LyDoHT[1]), (CellId_LyDoHT[0]));
                if (string.IsNullOrEmpty(lydoHT))
                {
                    HTKKFile.SetNodeBackGroundPink(sheetView, (CellId_LyDoHT[1]), (CellId_LyDoHT[0]), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                    wwid = 2;
                }

                // Validate cột V
                #region [Validate Lưới]
                HTKKCMCTableInfo tb = tKhai.Tables[0];
                // The template's start row is reduced by one to give the spread's zero-based row,
                // as ColumnLettersToIndex results are reduced by one for columns.
                int row = tb.Location.DataLocationTemplateRowStart - 1;
                for (int r = 0; r < tb.RowsValues.Count; r++)
                {
                    // Column V is read as a number for each row of the first table.
                    double numV = ConvertHelpers.ConvertToDouble(sheetView.Cells[row + r, HTKKFile.ColumnLettersToIndex("V") - 1].Value);
                    // The refund type code sits in a fixed cell, so it has the same value on every
                    // pass of the loop.
                    string codeOption = sheetView.Cells[(CellId_MaLoaiHT[1]), (CellId_MaLoaiHT[0])].Text;
                    HTKKFile.RemoveValidate(sheetView, row + r, HTKKFile.ColumnLettersToIndex("V") - 1);
                    // A row's V value below 300,000,000 fails with E_17, but only for refund type
                    // codes "0002" and "0039"; any other code puts no minimum on column V.
                    if (numV < 300000000
                        && (codeOption.Equals("0002") || codeOption.Equals("0039")))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, row + r, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_17")));
                        wwid = 2;
                    }
                }
                // Validate bảng thứ hai
                HTKKCMCTableInfo tb1 = tKhai.Tables[1];
                // The second table reuses row, rebased to its own start row.
                row = tb1.Location.DataLocationTemplateRowStart - 1;
                for (int r = 0; r < tb1.RowsValues.Count; r++)
                {
                    string iD = sheetView.Cells[(row + r), (HTKKFile.ColumnLettersToIndex("D") - 1)].Text;
                    string iJ = sheetView.Cells[(row + r), (HTKKFile.ColumnLettersToIndex("J") - 1)].Text;
                    string iQ = sheetView.Cells[(row + r), (HTKKFile.ColumnLettersToIndex("Q") - 1)].Text;
                    string iW = sheetView.Cells[(row + r), (HTKKFile.ColumnLettersToIndex("W") - 1)].Text;
                    string iAC = sheetView.Cells[(row + r), (HTKKFile.ColumnLettersToIndex("AC") - 1)].Text;
                    string iAH = sheetView.Cells[(row + r), (HTKKFile.ColumnLettersToIndex("AH") - 1)].Text;
                    string iAM = sheetView.Cells[(row + r), (HTKKFile.ColumnLettersToIndex("AM") - 1)].Text;
                    double iAP = ConvertHelpers.ConvertToDouble(sheetView.Cells[(row + r), (HTKKFile.ColumnLettersToIndex("AP") - 1)].Value);
                    string iAU = sheetView.Cells[(row + r), (HTKKFile.ColumnLettersToIndex("AU") - 1)].Text;

                    // All nine checked columns are cleared before the row is judged again, so a
                    // row that is now empty ends up with no marks.
                    HTKKFile.RemoveValidate(sheetView, (row + r), (HTKKFile.ColumnLettersToIndex("D") - 1));
                    HTKKFile.RemoveValidate(sheetView, (row + r), (HTKKFile.ColumnLettersToIndex("J") - 1));
                    HTKKFile.RemoveValidate(sheetView, (row + r), (HTKKFile.ColumnLettersToIndex("Q") - 1));
                    HTKKFile.RemoveValidate(sheetView, (row + r), (HTKKFile.ColumnLettersToIndex("W") - 1));
                    HTKKFile.RemoveValidate(sheetView, (row + r), (HTKKFile.ColumnLettersToIndex("AC") - 1));
                    HTKKFile.RemoveValidate(sheetView, (row + r), (HTKKFile.ColumnLettersToIndex("AH") - 1));
                    HTKKFile.RemoveValidate(sheetView, (row + r), (HTKKFile.ColumnLettersToIndex("AM") - 1));
                    HTKKFile.RemoveValidate(sheetView, (row + r), (HTKKFile.ColumnLettersToIndex("AP") - 1));
                    HTKKFile.RemoveValidate(sheetView, (row + r), (HTKKFile.ColumnLettersToIndex("AU") - 1));

                    // A row counts as in use when any of the nine columns is non-empty or AP is
                    // non-zero. J and AU only decide whether the row is in use and are never
                    // required. A row holding only AP = 5 gets D, Q, W, AC, AH and AM flagged.
                    if (!string.IsNullOrEmpty(iD)
                        || !string.IsNullOrEmpty(iJ)
                        || !string.IsNullOrEmpty(iQ)
                        || !string.IsNullOrEmpty(iW)
                        || !string.IsNullOrEmpty(iAC)
                        || !string.IsNullOrEmpty(iAH)
                        || !string.IsNullOrEmpty(iAM)
                        || iAP != 0
                        || !string.IsNullOrEmpty(iAU))
                    {
                        // D must be present (E_18) and, when present, must pass the tax code check
                        // (E_49).
                        if (string.IsNullOrEmpty(iD))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, row + r, (HTKKFile.ColumnLettersToIndex("D") - 1), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                            wwid = 2;
                        }
                        else
                        {
                            if (!ValidateBase.CheckMaSoThue(iD.Trim()))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, row + r, (HTKKFile.ColumnLettersToIndex("D") - 1), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_49")));
                                wwid = 2;
                            }
                        }
                        // Q, W, AC, AH and AM are each required in a row that is in use and fail
                        // with E_18 when empty.
                        if (string.IsNullOrEmpty(iQ))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, row + r, (HTKKFile.ColumnLettersToIndex("Q") - 1), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                            wwid = 2;
                        }
                        if (string.IsNullOrEmpty(iW))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, row + r, (HTKKFile.ColumnLettersToIndex("W") - 1), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                            wwid = 2;
                        }
                        if (string.IsNullOrEmpty(iAC))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, row + r, (HTKKFile.ColumnLettersToIndex("AC") - 1), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                            wwid = 2;
                        }
                        if (string.IsNullOrEmpty(iAH))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, row + r, (HTKKFile.ColumnLettersToIndex("AH") - 1), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                            wwid = 2;
                        }
                        if (string.IsNullOrEmpty(iAM))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, row + r, (HTKKFile.ColumnLettersToIndex("AM") - 1), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                            wwid = 2;
                        }
                        // AP must be strictly positive, so both zero and negative amounts fail
                        // with E_18.
                        if (iAP <= 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, row + r, (HTKKFile.ColumnLettersToIndex("AP") - 1), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_18")));
                            wwid = 2;
                        }
                    }
                    // validate tongCot7 ^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
                    HTKKCMCCellInfo cell213 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => { return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/HThucDNHT/BuTruChoKhoanPNop/tongCot7"); });
                    // Both totals come from static cells found by their path on the first sheet;
                    // the one compared against is the tongCot6 total.
                    HTKKCMCCellInfo cell212 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => { return cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/NoiDungDNHT/TTinDNHT/tongCot6"); });
                    // ConvertToDouble turns both cell values into numbers before they are
                    // compared.
                    double denght = ConvertHelpers.ConvertToDouble(cell213.Value);
                    double hoanth = ConvertHelpers.ConvertToDouble(cell212.Value);
                    // This cell is cleared with RemoveValidateBackGround, not with RemoveValidate
                    // as the grid cells are. Its row and column are also one-based template
                    // indexes reduced by one.
                    HTKKFile.RemoveValidateBackGround(sheetView, cell213.CellTemplate.RowIndex - 1, cell213.CellTemplate.ColIndex - 1);
                    // The tongCot7 total may not exceed tongCot6; equal totals pass. The check
                    // sits inside the row loop, so it repeats once for each row of the second
                    // table and does not run when that table has no rows.
                    if (denght > hoanth)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, cell213.CellTemplate.RowIndex - 1, cell213.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_54")));
                        wwid = 2;
                    }

                    // validate day exist ^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
                    string iAM_ = sheetView.Cells[(row + r), (HTKKFile.ColumnLettersToIndex("AM") - 1)].Text;
                    // AM is checked as a date only when it has text; an empty AM in a row in use
                    // has already been flagged with E_18 above.
                    if (!string.IsNullOrEmpty(iAM_))
                    {
                        // Column BA gives the period type of the same row and selects how AM is
                        // parsed: M for a month, D for a full date, Q for a quarter. Any other
                        // value skips the date check.
                        string loaiTMien = sheetView.Cells[(row + r), (HTKKFile.ColumnLettersToIndex("BA") - 1)].Text;
                        HTKKFile.RemoveValidate(sheetView, row + r, (HTKKFile.ColumnLettersToIndex("AM") - 1));
                        // A month value such as "07/2023" gets the first day prepended to make
                        // "01/07/2023" before it is parsed.
                        if (loaiTMien == "M")
                        {
                            // A month that does not form a valid dd/MM/yyyy date after the prefix
                            // is added fails with E_52.
                            if (ConvertHelpers.ConvertToDateTime("01/" + iAM_, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, row + r, (HTKKFile.ColumnLettersToIndex("AM") - 1), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_52")));
                                wwid = 2;
                            }
                        }
                        else if (loaiTMien == "D")
                        {
                            // A D-type value must already be a complete dd/MM/yyyy date, such as
                            // "15/03/2023".
                            if (ConvertHelpers.ConvertToDateTime(iAM_, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, row + r, (HTKKFile.ColumnLettersToIndex("AM") - 1), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_52")));
                                wwid = 2;
                            }
                        }
                        else if (loaiTMien == "Q")
                        {
                            // A quarter is turned into its first month as 3n - 2, padded to two
                            // digits. For example, "Q3/2023" becomes "01/07/2023". An unreadable
                            // quarter number falls back to 0 and gives month "-2", which does not
                            // parse and is flagged. A value with no '/' keeps its whole text as
                            // the year, which does not parse either and is flagged the same way.
                            string ngaytn = "01/" + (((ConvertHelpers.ConvertToInt(iAM_.Split('/')[0].Replace("Q", ""), 0) * 3) - 2).ToString().PadLeft(2, '0')) + "/" + iAM_.Substring(iAM_.IndexOf('/') + 1);
                            // The built first day of the quarter is parsed with the same
                            // dd/MM/yyyy pattern as the other period types.
                            if (ConvertHelpers.ConvertToDateTime(ngaytn, "dd/MM/yyyy") == DateTime.MinValue)
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetView, row + r, (HTKKFile.ColumnLettersToIndex("AM") - 1), HTKKFile.GetMessage(sheetView, GeneralFunctions.ArrayCellId("E_52")));
                                wwid = 2;
                            }
                        }
                    }
                }
                #endregion
                // Level 2 from any failed check overrides whatever level came in. Level 1 can only
                // come from the starting value.
                if (wwid == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (wwid == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception exception)
            {
                // The error is logged under this method's name and then thrown again, so the
                // caller still sees the failure and the tab color is not changed.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, exception);
                throw exception;
            }
        }

    }
}
