/*
 * Checks a tax declaration's period and the header cells on the first sheet of its spreadsheet.
 * ValidatePeriod_ALL turns the chosen month or quarter into one running count from year one. It
 * rejects future periods, showing a message dialog and returning false. isValidDuLieuTK clears the
 * big-data error log and then runs Validate_0, Validate_1 and Validate_2 in that order. Validate_0
 * clears and re-sets pink marks on sheet 0 cells, raises a local level to 2 on any failure, and
 * colors the first tab from that level. ValidatePeriod_ALL and Validate_0 log any exception
 * instead of throwing it.
 */
using System;
using System.Windows;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Control;
using System.Globalization;
using FarPoint.Win.Spread.Model;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Class validate tờ khai
    /// </summary>
    public partial class Appendix01Handler2
    {
        //Method
        /// <summary>
        /// Check ngày kê khai
        /// </summary>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public bool ValidatePeriod_ALL(HTKKPeriodInfo PeriodInfo)
        {
            // If Nam, Thang or Quy cannot be parsed, the exception ends up in the catch below,
            // which returns false without showing a message.
            try
            {
                // Counting months from year one lets a year and month compare as one integer:
                // month 5 of year 10 gives (9*12)+5 = 113, and month 1 of year 11 gives 121, which
                // sorts after it.
                int currentMonth = ((DateTime.Now.Year - 1) * 12) + DateTime.Now.Month;
                // Quarters are counted the same way, four per year. The current month is rounded
                // up to its quarter using integer division.
                int currentQuarter = ((DateTime.Now.Year - 1) * 4) + ((DateTime.Now.Month + 2) / 3);

                // Nam is parsed before the period type is tested, so a non-numeric year fails
                // every period type, including ones neither branch checks.
                int selectedYear = int.Parse(PeriodInfo.Nam);

                // Only "M" and "Q" are checked here; any other KieuKy goes straight to return
                // true.
                if (PeriodInfo.KieuKy == "M")
                {
                    // Uses the same month count as currentMonth, so a later month of this year, or
                    // any month of a later year, comes out larger.
                    int selectedMonth = ((selectedYear - 1) * 12) + int.Parse(PeriodInfo.Thang);

                    // A count of zero or less, such as month 0 of year 1, is rejected with no
                    // message.
                    if (selectedMonth > 0)
                    {
                        if (selectedMonth > currentMonth)
                        {
                            // The dialog is modal, so the method returns false only after the user
                            // closes it.
                            frmMessage frm = new frmMessage("0062", "3", "", "Thông báo");
                            frm.ShowDialog();
                            return false;
                        }
                    }
                    else
                        return false;
                }
                else if (PeriodInfo.KieuKy == "Q")
                {
                    // Quy is added unchanged, so quarter 4 of year 10 gives (9*4)+4 = 40, which
                    // matches the rounding used for currentQuarter.
                    int selectedQuarter = ((selectedYear - 1) * 4) + int.Parse(PeriodInfo.Quy);
                    // A future quarter gets message "0045" and returns here, so the lower bound
                    // below is never tested for it.
                    if (selectedQuarter > currentQuarter)
                    {
                        frmMessage frm = new frmMessage("0045", "3", "", "Thông báo");
                        frm.ShowDialog();
                        return false;
                    }

                    // Quarter counts below the fixed floor 8059 are rejected with their own
                    // message; monthly periods have no such floor.
                    if (selectedQuarter < 8059)
                    {
                        frmMessage frm = new frmMessage("01XSBHDC0007", "3", "", "Thông báo");
                        frm.ShowDialog();
                        return false;
                    }
                }

                // Reached for an accepted month, an accepted quarter, or a KieuKy other than "M"
                // or "Q".
                return true;
            }
            catch (Exception ex)
            {
                // The log entry carries the method's own name, while the caller sees only false.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Thực hiện kiểm tra toàn bộ tờ khai 
        /// </summary>
        /// <param name="winFpSpread">Tờ khai hiển thị trên FpreadView</param>
        /// <param name="ToKhaiInfo">Thông tin về tờ khai </param>        
        /// <param name="TTinChung">Thông tin chung</param>
        /// <param name="PeriodInfo">Thông tin kỳ khai tờ khai </param>
        /// <param name="HeaderInfo">Thông tin Header </param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // The big-data error log is cleared before any check runs, so entries from an earlier
            // run do not mix with this one.
            HTKKFile.deleteLogErrorBigData();

            // The three validators share levelWarning and run in this fixed order; Validate_0
            // reads entry 0 of it.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            Validate_2(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            // Returns true whatever the validators found; their results reach the user only
            // through cell marks and tab colors.
            return true;
        }

        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // When levelWarning has no entry 0, TryGetValue leaves level at 0; otherwise the
            // stored value is the starting level, and the checks below can only raise it to 2.
            int level = 0;
            levelWarning.TryGetValue(0, out level);

            SheetView sheetView = winFpSpread.Sheets[0];
            // ArrayCellId results are used as [column, row] throughout, as in Cells[id[1], id[0]].
            int[] iCt12k = GeneralFunctions.ArrayCellId("I_186"); // 12k
            int[] iCt12d1 = GeneralFunctions.ArrayCellId("E_188"); //12d_1
            int[] iCt12f1 = GeneralFunctions.ArrayCellId("E_190"); //12f_1

            int iNDonXYKSanNganh_Column = HTKKFile.ColumnLettersToIndex("G");
            int iNDonXYKVungKinhTeMoi_Column = HTKKFile.ColumnLettersToIndex("J");
            int iNDonXYKDoiBan_Column = HTKKFile.ColumnLettersToIndex("M");
            int iTTinQuetHanh_Column = HTKKFile.ColumnLettersToIndex("P");
            int iTTinXuatBanKkiemToan_Column = HTKKFile.ColumnLettersToIndex("S");
            int iTTinDauHoChungKhoan_Column = HTKKFile.ColumnLettersToIndex("V");
            int iTTinUBoChungKhoanNN_Column = HTKKFile.ColumnLettersToIndex("Y");

            int iTuyBoTinh_Column = HTKKFile.ColumnLettersToIndex("E");
            int iSTThu_Column = HTKKFile.ColumnLettersToIndex("AB");
            int iHanTK_Column = HTKKFile.ColumnLettersToIndex("AE");

            string tenNNT = "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/tenNNT";
            string msnNNT = "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/mst";
            string ct12k = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct12k";
            string pathCt12a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct12a_ngaySinh";
            string pathCt12c1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct12c_1_ngayCap";
            string pathCt12d1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12d_1_ngayCap";
            string pathCt12dd1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12dd_1_ngayCap";
            string pathCt12e1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12e_1_ngayCap";
            string pathCt12f1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct12f_1_ngayCap";
            string pathCt12i1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12i/ct12i_ngayCap";
            string pathCt22_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT22/ngay";

            // The invoice-code cell uses the same [column, row] layout.
            int[] iMaHoaDon = GeneralFunctions.ArrayCellId("F_40");

            try
            {
                // These four texts come from column E of the last sheet, at zero-based rows 32,
                // 12, 37 and 38. One is subtracted from ColumnLettersToIndex, so it is treated as
                // one-based. Three of them become the text of pink marks: the envelope text for
                // missing group fields, the full-name text for the CCCD check and the detail text
                // for the date checks.
                string sheetEnvelopeName = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[32, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string sheetFullName = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[12, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string sheetCode = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[37, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();
                string sheetCtiet = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[38, HTKKFile.ColumnLettersToIndex("E") - 1].Text.Trim();

                // Convert.ToBoolean throws on text that is not a boolean. Control then jumps to
                // the catch, which skips every later check and the tab coloring.
                bool khaiTheoPLuatDS = Convert.ToBoolean(sheetView.Cells[khaiTheoPLuatDanSu[1], khaiTheoPLuatDanSu[0]].Value);
                bool khaiTheoPLuatThue = Convert.ToBoolean(sheetView.Cells[khaiTheoPLuatDanThue[1], khaiTheoPLuatDanThue[0]].Value);

                // Passes the handler's _ToKhaiInfo and _PeriodInfo fields, not the arguments. A
                // false result only raises level; no cell is marked here.
                if (!CheckChonLoaiNopThue(winFpSpread, _ToKhaiInfo, _PeriodInfo))
                    level = 2;

                // The mark is cleared before the period test, so an old mark goes away even when
                // the period is not "D_D" or the cell is empty.
                HTKKFile.RemoveValidate(sheetView, iMaHoaDon[1], iMaHoaDon[0]);
                if (PeriodInfo.KieuKy == "D_D")
                {
                    string dataCell = sheetView.Cells[iMaHoaDon[1], iMaHoaDon[0]].Text.Trim();
                    if (!String.IsNullOrEmpty(dataCell))
                    {
                        // CheckSaiCauTrungMaHD receives column and row plus one, as one-based
                        // positions.
                        if (!CheckSaiCauTrungMaHD(sheetView, TTinChung, iMaHoaDon[0] + 1, iMaHoaDon[1] + 1))
                            level = 2;
                    }
                }

                string iNDonXYKSanNganh = sheetView.Cells[iCt12k[1], iCt12k[0]].Text.Trim();
                string iNDonXYKVungKinhTeMoi = sheetView.Cells[iCt12d1[1], iCt12d1[0]].Text.Trim();
                string iNDonXYKDoiBan = sheetView.Cells[iCt12f1[1], iCt12f1[0]].Text.Trim();

                // All three cells are cleared first, so only their current contents decide the
                // marks set below.
                HTKKFile.RemoveValidate(sheetView, iCt12k[1], iCt12k[0]);
                HTKKFile.RemoveValidate(sheetView, iCt12d1[1], iCt12d1[0]);
                HTKKFile.RemoveValidate(sheetView, iCt12f1[1], iCt12f1[0]);

                // The three fields are all-or-nothing. Once any one holds text, each empty
                // unlocked one is marked. Example: with only I_186 filled, E_188 and E_190 turn
                // pink if unlocked; with all three empty, none is marked.
                if (!String.IsNullOrEmpty(iNDonXYKSanNganh) ||
                    !String.IsNullOrEmpty(iNDonXYKVungKinhTeMoi) ||
                    !String.IsNullOrEmpty(iNDonXYKDoiBan))
					{
						// A locked cell is skipped, so a locked empty field neither turns pink nor
						// raises level.
						if (string.IsNullOrEmpty(iNDonXYKSanNganh) && !sheetView.Cells[iCt12k[1], iCt12k[0]].Locked) {
							HTKKFile.SetNodeBackGroundPink(sheetView, iCt12k[1], iCt12k[0], sheetEnvelopeName);
							level = 2;
						}
						if (string.IsNullOrEmpty(iNDonXYKVungKinhTeMoi) && !sheetView.Cells[iCt12d1[1], iCt12d1[0]].Locked) {
							HTKKFile.SetNodeBackGroundPink(sheetView, iCt12d1[1], iCt12d1[0], sheetEnvelopeName);
							level = 2;
						}
						if (string.IsNullOrEmpty(iNDonXYKDoiBan) && !sheetView.Cells[iCt12f1[1], iCt12f1[0]].Locked) {
							HTKKFile.SetNodeBackGroundPink(sheetView, iCt12f1[1], iCt12f1[0], sheetEnvelopeName);
							level = 2;
						}
					}

                // Text in E_188 goes to ValidateBase.CheckMaSoThueCCCD apart from the group rule;
                // an empty E_188 was already handled above.
                if (!String.IsNullOrEmpty(iNDonXYKVungKinhTeMoi))
					{
						if (!ValidateBase.CheckMaSoThueCCCD(iNDonXYKVungKinhTeMoi))
						{							
							if (!sheetView.Cells[iCt12d1[1], iCt12d1[0]].Locked) {
								// This mark uses sheetFullName as its text, unlike the group rule,
								// which uses sheetEnvelopeName.
								HTKKFile.SetNodeBackGroundPink(sheetView, iCt12d1[1], iCt12d1[0], sheetFullName);
								level = 2;
							}
						}
					}


                //Check ngay ct12a_ngaySinh
                HTKKCMCCellInfo ct12a = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo n)
                {
                    // Exact, case-sensitive path match; List.Find returns the first template that
                    // matches.
                    return n.Path.Equals(pathCt12a);
                });

                // Find returns null when no template matches, and this access then throws into the
                // catch, skipping every later date. RowIndex and ColIndex are one-based, hence the
                // minus one.
                string ct12aStr = sheetView.Cells[ct12a.CellTemplate.RowIndex - 1, ct12a.CellTemplate.ColIndex - 1].Text.Trim();
                // An empty cell skips both branches, so any mark it already carries is neither
                // cleared nor set.
                if (!String.IsNullOrEmpty(ct12aStr))
                {
                    // Text that is not exactly dd/MM/yyyy marks the cell as an error, and the
                    // later dates are still checked.
                    DateTime dateCt12a;
                    // Under the invariant culture, "dd/MM/yyyy" needs a two-digit day and month
                    // and a four-digit year. A single-digit day such as 5 fails, and so does day
                    // 31 in month 02.
                    bool parsed = DateTime.TryParseExact(ct12aStr, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateCt12a);
                    DateTime today = DateTime.Now;
                    // The parsed date has a midnight time and is compared with the current time.
                    // Today's date therefore passes, and only a later day is marked.
                    if (!parsed || DateTime.Compare(dateCt12a, today) > 0)
                    {
                        // Date failures carry sheetCtiet as their mark text; a passing date has
                        // its old mark removed in the else branch.
                        HTKKFile.SetNodeBackGroundPink(sheetView, ct12a.CellTemplate.RowIndex - 1, ct12a.CellTemplate.ColIndex - 1, sheetCtiet);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheetView, ct12a.CellTemplate.RowIndex - 1, ct12a.CellTemplate.ColIndex - 1);
                }

                //Check ngay ct12c_1_ngayCap
                HTKKCMCCellInfo ct12c_1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo n)
                {
                    return n.Path.Equals(pathCt12c1);
                });

                // Repeats the ct12a steps for the pathCt12c1 cell: mark on bad format or a later
                // day, clear when valid, leave alone when empty.
                string ct12c_1Str = sheetView.Cells[ct12c_1.CellTemplate.RowIndex - 1, ct12c_1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!String.IsNullOrEmpty(ct12c_1Str))
                {
                    DateTime dateCt12c_1;
                    bool parsed = DateTime.TryParseExact(ct12c_1Str, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateCt12c_1);
                    DateTime today = DateTime.Now;
                    if (!parsed || DateTime.Compare(dateCt12c_1, today) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, ct12c_1.CellTemplate.RowIndex - 1, ct12c_1.CellTemplate.ColIndex - 1, sheetCtiet);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheetView, ct12c_1.CellTemplate.RowIndex - 1, ct12c_1.CellTemplate.ColIndex - 1);
                }

                //Check ngay ct12d_1_ngayCap
                HTKKCMCCellInfo ct12d_1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo n)
                {
                    // The pathCt12d1 template is found through StaticCells, separately from the
                    // E_188 position used by the group rule above.
                    return n.Path.Equals(pathCt12d1);
                });

                // Same format and not-after-today rule as the earlier dates.
                string ct12d_1Str = sheetView.Cells[ct12d_1.CellTemplate.RowIndex - 1, ct12d_1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!String.IsNullOrEmpty(ct12d_1Str))
                {
                    DateTime dateCt12d_1;
                    bool parsed = DateTime.TryParseExact(ct12d_1Str, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateCt12d_1);
                    DateTime today = DateTime.Now;
                    if (!parsed || DateTime.Compare(dateCt12d_1, today) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, ct12d_1.CellTemplate.RowIndex - 1, ct12d_1.CellTemplate.ColIndex - 1, sheetCtiet);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheetView, ct12d_1.CellTemplate.RowIndex - 1, ct12d_1.CellTemplate.ColIndex - 1);
                }

                //Check ngay ct12dd_1_ngayCap
                HTKKCMCCellInfo ct12dd_1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo n)
                {
                    return n.Path.Equals(pathCt12dd1);
                });

                // Repeats the date rule for the pathCt12dd1 cell; if its template is missing,
                // ct12e_1, ct12f_1, ct12i_1 and ct22_1 are skipped.
                string ct12dd_1Str = sheetView.Cells[ct12dd_1.CellTemplate.RowIndex - 1, ct12dd_1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!String.IsNullOrEmpty(ct12dd_1Str))
                {
                    DateTime dateCt12dd_1;
                    bool parsed = DateTime.TryParseExact(ct12dd_1Str, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateCt12dd_1);
                    DateTime today = DateTime.Now;
                    if (!parsed || DateTime.Compare(dateCt12dd_1, today) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, ct12dd_1.CellTemplate.RowIndex - 1, ct12dd_1.CellTemplate.ColIndex - 1, sheetCtiet);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheetView, ct12dd_1.CellTemplate.RowIndex - 1, ct12dd_1.CellTemplate.ColIndex - 1);
                }

                //Check ngay ct12e_1_ngayCap
                HTKKCMCCellInfo ct12e_1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo n)
                {
                    return n.Path.Equals(pathCt12e1);
                });

                // Repeats the date rule for the pathCt12e1 cell.
                string ct12e_1Str = sheetView.Cells[ct12e_1.CellTemplate.RowIndex - 1, ct12e_1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!String.IsNullOrEmpty(ct12e_1Str))
                {
                    DateTime dateCt12e_1;
                    bool parsed = DateTime.TryParseExact(ct12e_1Str, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateCt12e_1);
                    DateTime today = DateTime.Now;
                    if (!parsed || DateTime.Compare(dateCt12e_1, today) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, ct12e_1.CellTemplate.RowIndex - 1, ct12e_1.CellTemplate.ColIndex - 1, sheetCtiet);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheetView, ct12e_1.CellTemplate.RowIndex - 1, ct12e_1.CellTemplate.ColIndex - 1);
                }

                //Check ngay ct12f_1_ngayCap
                HTKKCMCCellInfo ct12f_1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo n)
                {
                    return n.Path.Equals(pathCt12f1);
                });

                // Repeats the date rule for the pathCt12f1 cell.
                string ct12f_1Str = sheetView.Cells[ct12f_1.CellTemplate.RowIndex - 1, ct12f_1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!String.IsNullOrEmpty(ct12f_1Str))
                {
                    DateTime dateCt12f_1;
                    bool parsed = DateTime.TryParseExact(ct12f_1Str, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateCt12f_1);
                    DateTime today = DateTime.Now;
                    if (!parsed || DateTime.Compare(dateCt12f_1, today) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, ct12f_1.CellTemplate.RowIndex - 1, ct12f_1.CellTemplate.ColIndex - 1, sheetCtiet);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheetView, ct12f_1.CellTemplate.RowIndex - 1, ct12f_1.CellTemplate.ColIndex - 1);
                }

                //Check ngay ct12i_ngayCap
                HTKKCMCCellInfo ct12i_1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo n)
                {
                    return n.Path.Equals(pathCt12i1);
                });

                // Repeats the date rule for the pathCt12i1 cell, whose path is under CT12i.
                string ct12i_1Str = sheetView.Cells[ct12i_1.CellTemplate.RowIndex - 1, ct12i_1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!String.IsNullOrEmpty(ct12i_1Str))
                {
                    DateTime dateCt12i_1;
                    bool parsed = DateTime.TryParseExact(ct12i_1Str, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateCt12i_1);
                    DateTime today = DateTime.Now;
                    if (!parsed || DateTime.Compare(dateCt12i_1, today) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, ct12i_1.CellTemplate.RowIndex - 1, ct12i_1.CellTemplate.ColIndex - 1, sheetCtiet);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheetView, ct12i_1.CellTemplate.RowIndex - 1, ct12i_1.CellTemplate.ColIndex - 1);
                }

                //Check ngay ct22_1
                HTKKCMCCellInfo ct22_1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo n)
                {
                    return n.Path.Equals(pathCt22_1);
                });

                // The last date check, for the ngay node under CT22; the same format and
                // not-after-today rules apply.
                string ct22_1Str = sheetView.Cells[ct22_1.CellTemplate.RowIndex - 1, ct22_1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!String.IsNullOrEmpty(ct22_1Str))
                {
                    DateTime dateCt22_1;
                    bool parsed = DateTime.TryParseExact(ct22_1Str, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out dateCt22_1);
                    DateTime today = DateTime.Now;
                    if (!parsed || DateTime.Compare(dateCt22_1, today) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, ct22_1.CellTemplate.RowIndex - 1, ct22_1.CellTemplate.ColIndex - 1, sheetCtiet);
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sheetView, ct22_1.CellTemplate.RowIndex - 1, ct22_1.CellTemplate.ColIndex - 1);
                }


                // Every check in this method sets level to 2, so level 1 can only come from entry
                // 0 of levelWarning. Example: entry 0 set to 1 and no failures gives a yellow tab;
                // a missing entry and no failures gives white.
                if (level == 2)
                    sheetView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1)
                    sheetView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sheetView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // Logs and returns normally. Marks set before the failure stay, and the first tab
                // keeps its previous color.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

        }
    }
    // end Class
}
// end Namespace
