/*
 * Checks a declaration held in a spread workbook, marking problem cells pink and coloring the
 * first sheet tab by the highest level found. isValidDuLieuTK clears the big-data error log and
 * then runs Validate_0, Validate_1 and Validate_2 in that order, on the same spread, declaration
 * data and levelWarning dictionary. Validate_0 works on sheet 0 but takes its message texts from
 * fixed cells of the last sheet. It finds its date cells through the declaration's static cell
 * paths. It keeps a local level in which 2 means an error; each failed rule raises the level to 2
 * and nothing lowers it.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Windows.Forms;
using System.Globalization;
using System.Reflection;
using System.Drawing;

namespace TAX.HTKK.Business
{
    public partial class ContractSheetHandler2
    {
        /// <summary>
        /// The result does not depend on what the validators find. Validate_0 reports only through
        /// cell marks, the tab color and the log.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Runs before any validator, so whatever it clears is gone before this run's checks
            // write anything.
            HTKKFile.deleteLogErrorBigData();
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }
        #region 1
        /// <summary>
        /// Applies the sheet 0 rules: a required-together group of three cells, a tax code format
        /// check, a name check for one period kind, and a not-in-the-future check on eight date
        /// cells.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            int loiNhe = 0;
            // TryGetValue sets the default 0 when key 0 is missing. The level is only read from
            // the dictionary and raised locally; nothing is written back. For example, an entry of
            // 1 with no new errors leaves the tab yellow.
            levelWarning.TryGetValue(0, out loiNhe);
            SheetView sheet = winFpSpread.Sheets[0];
            // Each id yields an int array that is used as [1] row and [0] column, both zero-based
            // as Cells expects. These three cells are validated as a group below.
            int[] nbi = GeneralFunctions.ArrayCellId("I_186");
            int[] ctk = GeneralFunctions.ArrayCellId("E_188");
            int[] mta = GeneralFunctions.ArrayCellId("E_190");

            // Each path must match the Path of a static cell on sheet 0. The lookups below use the
            // Find result without a null check, so a missing path throws and sends control to the
            // catch, skipping the remaining checks.
            string pathCt12a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct12a_ngaySinh";
            string pathCt12c1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct12c_1_ngayCap";
            string pathCt12d1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12d_1_ngayCap";
            string pathCt12dd1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12dd_1_ngayCap";
            string pathCt12e1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12e_1_ngayCap";
            string pathCt12f1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12f_1_ngayCap";
            string pathCt12i1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12i/ct12i_ngayCap";
            string pathCt22_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT22/ngay";
            int[] hoVaTen = GeneralFunctions.ArrayCellId("F_40");
            try
            {
                // Message texts come from column E of the last sheet, at zero-based rows 32, 12
                // and 38. Subtracting 1 makes the column index zero-based like the rows. tenNNT
                // labels empty group cells, mstNNT labels an invalid tax code and nodeName labels
                // a future date.
                string tenNNT = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string mstNNT = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string ct12k = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string nodeName = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[38, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                bool khaiTheoPLuatDanSuChecked = Convert.ToBoolean(sheet.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                bool khaiTheoPLuatDanThueChecked = Convert.ToBoolean(sheet.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);
                // A false result here counts as an error. The call is given the class fields
                // _ToKhaiInfo and _PeriodInfo.
                if (CheckChonLoaiNopThue(winFpSpread, _ToKhaiInfo, _PeriodInfo) == false)
                {
                    loiNhe = 2;
                }
                // The old mark on the name cell is cleared on every run, so a cell that was fixed
                // since the last check loses its pink even when the period kind below skips the
                // check.
                HTKKFile.RemoveValidate(sheet, hoVaTen[1], hoVaTen[0], false);
                // The name check runs only for period kind D_D, and only when the cell has text.
                if (PeriodInfo.KieuKy == "D_D")
                {
                    string hoVaTenText = sheet.Cells[hoVaTen[1], hoVaTen[0]].Text.Trim();
                    if (!string.IsNullOrEmpty(hoVaTenText))
                    {
                        // This call takes a one-based column and row, hence the +1 on each index.
                        if (CheckSaiCauTrungMaHD(sheet, TTinChung, hoVaTen[0] + 1, hoVaTen[1] + 1) == false)
                        {
                            loiNhe = 2;
                        }
                    }
                }
                string nbiValue = sheet.Cells[nbi[1], nbi[0]].Text.Trim();
                string ctkValue = sheet.Cells[ctk[1], ctk[0]].Text.Trim();
                string mtaValue = sheet.Cells[mta[1], mta[0]].Text.Trim();

                // All three group cells are cleared before testing, so only this run's findings
                // stay marked.
                HTKKFile.RemoveValidate(sheet, nbi[1], nbi[0], false);
                HTKKFile.RemoveValidate(sheet, ctk[1], ctk[0], false);
                HTKKFile.RemoveValidate(sheet, mta[1], mta[0], false);
                // If any of the three cells has text, every empty one must be filled too. For
                // example, with nbi and ctk filled and mta empty, only mta is marked. When all
                // three are empty nothing is required. Locked cells are never marked.
                if (!string.IsNullOrEmpty(nbiValue) || !string.IsNullOrEmpty(ctkValue) || !string.IsNullOrEmpty(mtaValue))
                {
                    if (string.IsNullOrEmpty(nbiValue) && sheet.Cells[nbi[1], nbi[0]].Locked == false)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, nbi[1], nbi[0], tenNNT, 0);
                        loiNhe = 2;
                    }
                    if (string.IsNullOrEmpty(ctkValue) && sheet.Cells[ctk[1], ctk[0]].Locked == false)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, ctk[1], ctk[0], tenNNT, 0);
                        loiNhe = 2;
                    }
                    if (string.IsNullOrEmpty(mtaValue) && sheet.Cells[mta[1], mta[0]].Locked == false)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, mta[1], mta[0], tenNNT, 0);
                        loiNhe = 2;
                    }
                }
                // The tax code format is checked only when a code is present. An empty ctk was
                // handled by the group rule above, so that cell never gets both marks in one run.
                if (!string.IsNullOrEmpty(ctkValue))
                {
                    if (ValidateBase.CheckMaSoThue(ctkValue) == false && sheet.Cells[ctk[1], ctk[0]].Locked == false)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, ctk[1], ctk[0], mstNNT, 0);
                        loiNhe = 2;
                    }
                }
                // CellTemplate indexes are one-based, so 1 is taken from both the row and the
                // column before the cell is read.
                HTKKCMCCellInfo cotA = ToKhaiInfo.SheetInfos[0].StaticCells.Find(p => p.Path == pathCt12a);
                string valueA = sheet.Cells[cotA.CellTemplate.RowIndex - 1, cotA.CellTemplate.ColIndex - 1].Text.Trim();
                // An empty date is skipped, so it is neither marked nor cleared here and keeps
                // whatever state it had.
                if (!string.IsNullOrEmpty(valueA))
                {
                    // ParseExact needs the exact day/month/year form. The slash in the format
                    // stands for CurrentCulture's date separator, so under a culture whose
                    // separator is not a slash, text like 05/03/2020 fails. Text that does not
                    // parse throws FormatException, which skips every later check and the tab
                    // coloring.
                    DateTime dtA = DateTime.ParseExact(valueA, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DateTime dtA1 = DateTime.Now;
                    // The parsed date has no time part, so a date of today counts as not after now
                    // and passes, while tomorrow fails.
                    if (DateTime.Compare(dtA, dtA1) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, cotA.CellTemplate.RowIndex - 1, cotA.CellTemplate.ColIndex - 1, nodeName, 0);
                        loiNhe = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, cotA.CellTemplate.RowIndex - 1, cotA.CellTemplate.ColIndex - 1, false);
                }
                // This block and the six after it apply the same rule as the ct12a block to other
                // date cells. A non-empty cell is parsed as dd/MM/yyyy, marked with nodeName if it
                // is later than now, and cleared otherwise.
                HTKKCMCCellInfo cotC1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(p => p.Path == pathCt12c1);
                string valueC1 = sheet.Cells[cotC1.CellTemplate.RowIndex - 1, cotC1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(valueC1))
                {
                    DateTime dtC1 = DateTime.ParseExact(valueC1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DateTime dtC11 = DateTime.Now;
                    if (DateTime.Compare(dtC1, dtC11) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, cotC1.CellTemplate.RowIndex - 1, cotC1.CellTemplate.ColIndex - 1, nodeName, 0);
                        loiNhe = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, cotC1.CellTemplate.RowIndex - 1, cotC1.CellTemplate.ColIndex - 1, false);
                }
                HTKKCMCCellInfo cotD1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(p => p.Path == pathCt12d1);
                string valueD1 = sheet.Cells[cotD1.CellTemplate.RowIndex - 1, cotD1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(valueD1))
                {
                    DateTime dtD1 = DateTime.ParseExact(valueD1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DateTime dtD11 = DateTime.Now;
                    if (DateTime.Compare(dtD1, dtD11) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, cotD1.CellTemplate.RowIndex - 1, cotD1.CellTemplate.ColIndex - 1, nodeName, 0);
                        loiNhe = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, cotD1.CellTemplate.RowIndex - 1, cotD1.CellTemplate.ColIndex - 1, false);
                }
                HTKKCMCCellInfo cotDD1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(p => p.Path == pathCt12dd1);
                string valueDD1 = sheet.Cells[cotDD1.CellTemplate.RowIndex - 1, cotDD1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(valueDD1))
                {
                    DateTime dtDD1 = DateTime.ParseExact(valueDD1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DateTime dtDD11 = DateTime.Now;
                    if (DateTime.Compare(dtDD1, dtDD11) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, cotDD1.CellTemplate.RowIndex - 1, cotDD1.CellTemplate.ColIndex - 1, nodeName, 0);
                        loiNhe = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, cotDD1.CellTemplate.RowIndex - 1, cotDD1.CellTemplate.ColIndex - 1, false);
                }
                HTKKCMCCellInfo cotE1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(p => p.Path == pathCt12e1);
                string valueE1 = sheet.Cells[cotE1.CellTemplate.RowIndex - 1, cotE1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(valueE1))
                {
                    DateTime dtE1 = DateTime.ParseExact(valueE1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DateTime dtE11 = DateTime.Now;
                    if (DateTime.Compare(dtE1, dtE11) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, cotE1.CellTemplate.RowIndex - 1, cotE1.CellTemplate.ColIndex - 1, nodeName, 0);
                        loiNhe = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, cotE1.CellTemplate.RowIndex - 1, cotE1.CellTemplate.ColIndex - 1, false);
                }
                HTKKCMCCellInfo cotF1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(p => p.Path == pathCt12f1);
                string valueF1 = sheet.Cells[cotF1.CellTemplate.RowIndex - 1, cotF1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(valueF1))
                {
                    DateTime dtF1 = DateTime.ParseExact(valueF1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DateTime dtF11 = DateTime.Now;
                    if (DateTime.Compare(dtF1, dtF11) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, cotF1.CellTemplate.RowIndex - 1, cotF1.CellTemplate.ColIndex - 1, nodeName, 0);
                        loiNhe = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, cotF1.CellTemplate.RowIndex - 1, cotF1.CellTemplate.ColIndex - 1, false);
                }
                HTKKCMCCellInfo cotI1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(p => p.Path == pathCt12i1);
                string valueI1 = sheet.Cells[cotI1.CellTemplate.RowIndex - 1, cotI1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(valueI1))
                {
                    DateTime dtI1 = DateTime.ParseExact(valueI1, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DateTime dtI11 = DateTime.Now;
                    if (DateTime.Compare(dtI1, dtI11) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, cotI1.CellTemplate.RowIndex - 1, cotI1.CellTemplate.ColIndex - 1, nodeName, 0);
                        loiNhe = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, cotI1.CellTemplate.RowIndex - 1, cotI1.CellTemplate.ColIndex - 1, false);
                }
                // The last date cell is checked the same way. For example, 01/01/2099 is later
                // than the current time, so that cell is marked and the level becomes 2.
                HTKKCMCCellInfo cot22 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(p => p.Path == pathCt22_1);
                string value22 = sheet.Cells[cot22.CellTemplate.RowIndex - 1, cot22.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(value22))
                {
                    DateTime dt22 = DateTime.ParseExact(value22, "dd/MM/yyyy", CultureInfo.CurrentCulture);
                    DateTime dt221 = DateTime.Now;
                    if (DateTime.Compare(dt22, dt221) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, cot22.CellTemplate.RowIndex - 1, cot22.CellTemplate.ColIndex - 1, nodeName, 0);
                        loiNhe = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheet, cot22.CellTemplate.RowIndex - 1, cot22.CellTemplate.ColIndex - 1, false);
                }

                // The tab color follows the final level: 2 gives pink, 1 gives yellow and any
                // other value gives white. An exception earlier in the try skips this step,
                // leaving the tab color as it was before.
                if (loiNhe == 2)
                    sheet.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (loiNhe == 1)
                    sheet.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sheet.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // Any exception ends this sheet's checks. Validate_1 and
                // Validate_2 still run afterwards.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion 1
    }
}
