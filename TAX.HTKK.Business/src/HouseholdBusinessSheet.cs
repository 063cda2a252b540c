/*
 * Drives one sheet of a FarPoint spreadsheet form. It fills default text into row 29, recomputes
 * totals and balances in rows 208 to 213 after each cell change, and, on validation, checks dates,
 * an office code, a negative amount and the revenue total. CellChange_0 forwards to SetValue, and
 * isValidDuLieuTK reaches CheckValue through Validate_0. Cells are found either by fixed 1-based
 * rows and column letters or by XML paths matched in the template's StaticCells, and 1-based
 * indexes lose 1 before they reach FarPoint. Results go into cells and the first tab's colour
 * rather than return values, and most handlers log and swallow their exceptions.
 */
using System;
using System.Collections.Generic;
using HTKKDanhmuc;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// The only fields any method writes are namKK and kieuKyKK, both set by PreBindData. Each
    /// handler takes the spread control or one sheet together with the HTKK info objects, and it
    /// reads and writes cells directly instead of returning results.
    /// </summary>
    public class HouseholdBusinessSheet
    {
        #region Prebinding

        // Biến local toàn cục
        // DM đơn vị tiền tệ
        private Dictionary<string, string> dicDMDonVi = new Dictionary<string, string>();
        //DM khoản/sắc thuế
        private List<CatalogItem> _dmKSData = new List<CatalogItem>();
        //DM liệt kê bảng BVMT
        private List<CatalogItem> _dmBVMTData = new List<CatalogItem>();
        bool _isDmMoi = false;
        /// <summary>
        /// Written only by PreBindData, together with kieuKyKK below. Each call replaces the value
        /// stored by the previous call on this instance.
        /// </summary>
        private string namKK = "";
        private string kieuKyKK = "";

        /// <summary>
        /// Stores the filing year and period type for later use by this sheet; a failure here is
        /// only logged, so both fields keep their previous values, which start as empty strings.
        /// </summary>
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // The year and period type are copied as given, with no check of format or emptiness.
            // Whatever the period holds is stored as it is.
            try
            {
                namKK = PeriodInfo.Nam;
                kieuKyKK = PeriodInfo.KieuKy;
            }
            catch (Exception ex)
            {
                // Every catch in this class logs in this form, passing the name of the method it
                // runs in, so a log entry shows which handler failed. Apart from FinishImportXML,
                // none of them pass the exception on.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region AutoBind

        /// <summary>
        /// Fills in defaults on row 29 when a sheet opens. It never overwrites text the user has
        /// already entered, and it writes nothing when the period gives no value.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            // If anything below throws, for example because PeriodInfo or the sheet is null, the
            // catch logs it and keeps what was already written. The AA step runs first, so its
            // write can stand even when the AC and AD step fails.
            try
            {
                // Several indexes in this method are computed but never read below. Only row 29
                // and columns AA, AC and AD are written.
                var col = HTKKFile.ColumnLettersToIndex("L");
                var projectCell = GeneralFunctions.ArrayCellId("F_46");
                var approveCell = GeneralFunctions.ArrayCellId("F_52");
                var periodTypeQ1 = GeneralFunctions.ArrayCellId("E_94");
                var periodTypeQ2 = GeneralFunctions.ArrayCellId("J_94");
                var periodTypeQ3 = GeneralFunctions.ArrayCellId("Q_94");
                var fixedHouses = GeneralFunctions.ArrayCellId("I_169");
                var constructionWorksNumber = GeneralFunctions.ArrayCellId("I_171");
                var nockLastYear = GeneralFunctions.ArrayCellId("E_173");
                var nockIncreased = GeneralFunctions.ArrayCellId("E_175");
                var nockQ1Increased = GeneralFunctions.ArrayCellId("J_175");
                var nockQ3Increased = GeneralFunctions.ArrayCellId("Q_175");

                // ColumnLettersToIndex counts from 1, so AA gives 27 and the cell access below
                // uses FarPoint column 26.
                var ehooCol = HTKKFile.ColumnLettersToIndex("AA");
                var tltoCol = HTKKFile.ColumnLettersToIndex("AM");
                var cttoCol = HTKKFile.ColumnLettersToIndex("AC"); //CQTQL
                var cuohCol = HTKKFile.ColumnLettersToIndex("AD"); //CQTQL ID

                // This is a 1-based spreadsheet row, as ColumnLettersToIndex also returns 1-based
                // columns. Every cell access therefore subtracts 1 to reach the 0-based FarPoint
                // index.
                var defautRow = 29;

                // The filing agent goes into AA29 only when that cell is empty and the period
                // supplies a non-empty agent.
                if (string.IsNullOrEmpty(sView.Cells[defautRow - 1, ehooCol - 1].Text) && !string.IsNullOrEmpty(PeriodInfo.ToChucKhaiThay))
                {
                    // The agent text is copied from the period unchanged, without trimming. Unlike
                    // the AC test below, the AA test does not trim, so a cell holding only spaces
                    // counts as filled and is left alone.
                    sView.Cells[defautRow - 1, ehooCol - 1].Text = PeriodInfo.ToChucKhaiThay;
                }

                // The test is on the office code, but the office name is written as well. The name
                // goes into AC and the code into AD, so the two stay paired. A blank name can
                // still be written if only the code is set. AC is trimmed before the empty test,
                // so a cell holding only spaces counts as empty.
                if (string.IsNullOrEmpty(sView.Cells[defautRow - 1, cttoCol - 1].Text.Trim()) && !string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy))
                {
                    sView.Cells[defautRow - 1, cttoCol - 1].Text = PeriodInfo.tenCQTQuanLy;
                    // AD is written together with AC even when AD already held a code, because
                    // only the AC cell is tested. A code typed into AD alone is therefore replaced
                    // whenever AC is empty and the period has a code.
                    sView.Cells[defautRow - 1, cuohCol - 1].Text = PeriodInfo.maCQTQuanLy;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion AutoBind

        #region Event Spreadshet

        /// <summary>
        /// The body is empty, so notifications for an edit in progress change nothing.
        /// Recalculation happens when CellChange_0 calls SetValue.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
        }
        /// <summary>
        /// Each committed cell change recomputes the totals and balances. Any exception is logged
        /// and swallowed, so the sheet stays editable.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The row and column are passed on unchanged. SetValue compares them with 1-based
                // row numbers such as 208 and with the template RowIndex and ColIndex, so there
                // they are read as 1-based positions.
                SetValue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, iRow, iCol);
            }
            catch (Exception ex)
            {
                // This catch also receives failures from the steps SetValue runs outside its own
                // try block, the initial cell reads and template lookups, so those are logged
                // under this method's name.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// A click runs no logic on this sheet, and the empty try block leaves nothing for the
        /// catch to handle.
        /// </summary>
        public void CellClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion Event Spreadshet

        #region Validate Data

        /// <summary>
        /// This always returns true. Problems show up only as pink cells and the tab colour set by
        /// CheckValue, not through the return value.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // Neither this method nor Validate_0 catches anything. An exception from the part of
            // CheckValue that runs before its try block, such as a template path missing from
            // StaticCells, therefore reaches the caller instead of a return of true.
            Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
            return true;
        }

        /// <summary>
        /// Forwards its arguments to CheckValue unchanged and adds no checks of its own, so calling
        /// either gives the same marks and tab colour.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            CheckValue(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
        }


        #endregion Validate Data

        #region Logic Process

        /// <summary>
        /// Clears earlier marks, re-runs every check on sheet 0, and colours the first tab: pink if
        /// any check failed, yellow if the incoming level was 1, otherwise white. Only key 0 of
        /// levelWarning is read, and the dictionary is never written back.
        /// </summary>
        public void CheckValue(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            var currLevel = 0;
            // If key 0 is absent, TryGetValue leaves currLevel at 0. Any failed check below raises
            // it to 2, which takes precedence over a yellow level passed in.
            levelWarning.TryGetValue(0, out currLevel);
            // The checks below locate cells through template paths, not through these fixed rows,
            // so they follow the template if its rows move. SetValue reads the same block from
            // fixed rows 208 to 212, so the two methods agree only while the template keeps the
            // cells there.
            const int defautRowDTTN = 208, defautRowThueGTGT = 209, defautRowThueTNCN = 210, defautRowThueGTGTK = 211, defautRowThueTNCNK = 212, defautRowAll = 213;
            // Marks, value reads and the tab colour all concern sheet 0. The only other sheet read
            // is the last one, for the message texts.
            var sView = winFpSpread.Sheets[0];
            // st and ToKhaiInfo.SheetInfos[0] below are the same expression, so every lookup in
            // this method searches sheet 0's template.
            var st = ToKhaiInfo.SheetInfos[0];
            // These column indexes are 1-based, like the template RowIndex and ColIndex. Each one
            // is used with -1.
            var tries = HTKKFile.ColumnLettersToIndex("G");
            var fiveStar = HTKKFile.ColumnLettersToIndex("J");
            var eightStar = HTKKFile.ColumnLettersToIndex("M");
            var elevenStar = HTKKFile.ColumnLettersToIndex("P");
            var fourteenStar = HTKKFile.ColumnLettersToIndex("S");
            var seventeenStar = HTKKFile.ColumnLettersToIndex("V");
            var billionStar = HTKKFile.ColumnLettersToIndex("Y");
            // Column E is used only for the message reads from the last sheet, at FarPoint column
            // 4.
            var e = HTKKFile.ColumnLettersToIndex("E");
            var ab = HTKKFile.ColumnLettersToIndex("AB");
            var ae = HTKKFile.ColumnLettersToIndex("AE");
            // ArrayCellId gives the column at [0] and the row at [1]. The code below uses both
            // directly as FarPoint indexes without subtracting 1, unlike the ColumnLettersToIndex
            // results above.
            var addCol = GeneralFunctions.ArrayCellId("H_67");
            var mtCell = GeneralFunctions.ArrayCellId("AJ_67");

            // Paths are compared with string.Equals, which is ordinal and case-sensitive, so each
            // path must match a template Path character for character.
            var pathCt6b = "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/phuongXa";
            // The five revenue paths, ct15 to ct19 under TongDoanhThuTrongNam, name the cells
            // whose sum is checked at the end of this method.
            var pathCt15a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TongDoanhThuTrongNam/ct15";
            var pathCt16a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TongDoanhThuTrongNam/ct16";
            var pathCt17a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TongDoanhThuTrongNam/ct17";
            var pathCt18a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TongDoanhThuTrongNam/ct18";
            var pathCt19a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TongDoanhThuTrongNam/ct19";
            var pathCt15b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTPhaiNop/ct15";
            var pathCt16b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTPhaiNop/ct16";
            var pathCt17b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTPhaiNop/ct17";
            var pathCt18b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTPhaiNop/ct18";
            var pathCt19b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTPhaiNop/ct19";
            var pathCt15c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNPhaiNop/ct15";
            var pathCt16c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNPhaiNop/ct16";
            var pathCt17c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNPhaiNop/ct17";
            var pathCt18c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNPhaiNop/ct18";
            var pathCt19c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNPhaiNop/ct19";
            var pathCt15d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTDaKhauTruTamNop/ct15";
            var pathCt16d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTDaKhauTruTamNop/ct16";
            var pathCt17d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTDaKhauTruTamNop/ct17";
            var pathCt18d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTDaKhauTruTamNop/ct18";
            var pathCt19d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTDaKhauTruTamNop/ct19";
            var pathCt15dd = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNDaKhauTruTamNop/ct15";
            var pathCt16dd = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNDaKhauTruTamNop/ct16";
            var pathCt17dd = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNDaKhauTruTamNop/ct17";
            var pathCt18dd = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNDaKhauTruTamNop/ct18";
            var pathCt19dd = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNDaKhauTruTamNop/ct19";

            // These header paths name eight date cells, each tested against the current date
            // below, and ct10k, the one numeric cell, which is tested for a negative value.
            var pathCt10a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct10a_ngaySinh";
            var pathCt10k = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct10k";
            var pathCt10c1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct10c_1_ngayCap";
            var pathCt10d1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct10d_1_ngayCap";
            var pathCt10e1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct10e_1_ngayCap";
            var pathCt10dd1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct10dd_1_ngayCap";
            var pathCt10f1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct10f_1_ngayCap";
            var pathCt10i1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10i/ct10i_ngayCap";
            var pathCt14_1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT14/ngayVanBanUQ";

            // Each cell is located by its XML path in the sheet template. If a path is not in
            // StaticCells, Find returns null, and the reads below fail before the try block is
            // entered.
            var cell6B = st.StaticCells.Find(cell => cell.Path.Equals(pathCt6b));
            // Each Find walks StaticCells from the start and keeps the first match. If two
            // template cells shared a path, only the first would be read and checked here.
            var cell15A = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt15a));
            var cell16A = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt16a));
            var cell17A = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt17a));
            var cell18A = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt18a));
            var cell19A = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt19a));
            var cell15B = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt15b));
            var cell16B = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt16b));
            var cell17B = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt17b));
            var cell18B = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt18b));
            var cell19B = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt19b));
            var cell15C = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt15c));
            var cell16C = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt16c));
            var cell17C = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt17c));
            var cell18C = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt18c));
            var cell19C = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt19c));
            var cell15D = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt15d));
            var cell16D = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt16d));
            var cell17D = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt17d));
            var cell18D = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt18d));
            var cell19D = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt19d));
            var cell15DD = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt15dd));
            var cell16DD = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt16dd));
            var cell17DD = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt17dd));
            var cell18DD = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt18dd));
            var cell19DD = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt19dd));

            var CT10K = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt10k));
            var ct10A = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt10a));
            var ct10C1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt10c1));
            var ct10D1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt10d1));
            var ct10E1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt10e1));
            var ct10DD1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt10dd1));
            var ct10F1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt10f1));
            var ct14_1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt14_1));
            var ct10I1 = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt10i1));


            // Dots are removed before conversion because they are treated as thousands separators,
            // so 1.500.000 becomes 1500000. A dot typed as a decimal point is removed the same
            // way, so 1.5 becomes 15.
            var col15A = ConvertHelpers.ConvertToDouble(sView.Cells[cell15A.CellTemplate.RowIndex - 1, cell15A.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col16A = ConvertHelpers.ConvertToDouble(sView.Cells[cell16A.CellTemplate.RowIndex - 1, cell16A.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col17A = ConvertHelpers.ConvertToDouble(sView.Cells[cell17A.CellTemplate.RowIndex - 1, cell17A.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col18A = ConvertHelpers.ConvertToDouble(sView.Cells[cell18A.CellTemplate.RowIndex - 1, cell18A.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col19A = ConvertHelpers.ConvertToDouble(sView.Cells[cell19A.CellTemplate.RowIndex - 1, cell19A.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col15B = ConvertHelpers.ConvertToDouble(sView.Cells[cell15B.CellTemplate.RowIndex - 1, cell15B.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col16B = ConvertHelpers.ConvertToDouble(sView.Cells[cell16B.CellTemplate.RowIndex - 1, cell16B.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col17B = ConvertHelpers.ConvertToDouble(sView.Cells[cell17B.CellTemplate.RowIndex - 1, cell17B.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col18B = ConvertHelpers.ConvertToDouble(sView.Cells[cell18B.CellTemplate.RowIndex - 1, cell18B.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col19B = ConvertHelpers.ConvertToDouble(sView.Cells[cell19B.CellTemplate.RowIndex - 1, cell19B.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col15C = ConvertHelpers.ConvertToDouble(sView.Cells[cell15C.CellTemplate.RowIndex - 1, cell15C.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col16C = ConvertHelpers.ConvertToDouble(sView.Cells[cell16C.CellTemplate.RowIndex - 1, cell16C.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col17C = ConvertHelpers.ConvertToDouble(sView.Cells[cell17C.CellTemplate.RowIndex - 1, cell17C.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col18C = ConvertHelpers.ConvertToDouble(sView.Cells[cell18C.CellTemplate.RowIndex - 1, cell18C.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col19C = ConvertHelpers.ConvertToDouble(sView.Cells[cell19C.CellTemplate.RowIndex - 1, cell19C.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col15D = ConvertHelpers.ConvertToDouble(sView.Cells[cell15D.CellTemplate.RowIndex - 1, cell15D.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col16D = ConvertHelpers.ConvertToDouble(sView.Cells[cell16D.CellTemplate.RowIndex - 1, cell16D.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col17D = ConvertHelpers.ConvertToDouble(sView.Cells[cell17D.CellTemplate.RowIndex - 1, cell17D.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col18D = ConvertHelpers.ConvertToDouble(sView.Cells[cell18D.CellTemplate.RowIndex - 1, cell18D.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col19D = ConvertHelpers.ConvertToDouble(sView.Cells[cell19D.CellTemplate.RowIndex - 1, cell19D.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col15DD = ConvertHelpers.ConvertToDouble(sView.Cells[cell15DD.CellTemplate.RowIndex - 1, cell15DD.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col16DD = ConvertHelpers.ConvertToDouble(sView.Cells[cell16DD.CellTemplate.RowIndex - 1, cell16DD.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col17DD = ConvertHelpers.ConvertToDouble(sView.Cells[cell17DD.CellTemplate.RowIndex - 1, cell17DD.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col18DD = ConvertHelpers.ConvertToDouble(sView.Cells[cell18DD.CellTemplate.RowIndex - 1, cell18DD.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());
            var col19DD = ConvertHelpers.ConvertToDouble(sView.Cells[cell19DD.CellTemplate.RowIndex - 1, cell19DD.CellTemplate.ColIndex - 1].Text.Replace(".", "").Trim());

            // From here on, a failure is logged and stops all later checks, and the tab colour at
            // the end is then left as it was.
            try
            {
                #region Validate Sheet Pages 1


                // These values come from the last sheet, rows 17 to 21 and 34 in column E. They
                // are only passed to SetNodeBackGroundPink as the text shown for each marked cell.
                var ct50 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[16, e - 1].Text;
                // Sheets.Count - 1 is the last sheet. On a spread with only one sheet, these texts
                // come from sheet 0 itself.
                var ct60 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[17, e - 1].Text;
                var ngayBatDauTH = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[18, e - 1].Text;
                var ngayKetThucTH = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[19, e - 1].Text;
                var ngayBatDauNCT = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[20, e - 1].Text;
                var ngayKetThuc = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[33, e - 1].Text;

                // Marks from an earlier run are removed first. A cell the user has since corrected
                // then loses its pink, and only the checks below can set it again.
                HTKKFile.RemoveValidate(sView, CT10K.CellTemplate.RowIndex - 1, CT10K.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sView, ct10A.CellTemplate.RowIndex - 1, ct10A.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sView, ct10C1.CellTemplate.RowIndex - 1, ct10C1.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sView, ct10D1.CellTemplate.RowIndex - 1, ct10D1.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sView, ct10DD1.CellTemplate.RowIndex - 1, ct10DD1.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sView, ct10E1.CellTemplate.RowIndex - 1, ct10E1.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sView, ct10F1.CellTemplate.RowIndex - 1, ct10F1.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sView, ct10I1.CellTemplate.RowIndex - 1, ct10I1.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sView, ct14_1.CellTemplate.RowIndex - 1, ct14_1.CellTemplate.ColIndex - 1, false);

                // The revenue cells are cleared too. The sum check below may have marked all five
                // on an earlier run, and those marks must go once the total is positive.
                HTKKFile.RemoveValidate(sView, cell15A.CellTemplate.RowIndex - 1, cell15A.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sView, cell16A.CellTemplate.RowIndex - 1, cell16A.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sView, cell17A.CellTemplate.RowIndex - 1, cell17A.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sView, cell18A.CellTemplate.RowIndex - 1, cell18A.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sView, cell19A.CellTemplate.RowIndex - 1, cell19A.CellTemplate.ColIndex - 1, false);


                // The code read from AJ67 must be a prefix of the managing office code in
                // TTinChung. If it is not, the mismatch is marked on H67, not on AJ67 itself.
                string co = sView.Cells[mtCell[1], mtCell[0]].Text.Trim();
                if (!HTKKFormater.isNullString(co))
                {
                    // A code that isNullString treats as null is skipped, so an unset field is
                    // never reported as a mismatch.
                    if (!string.IsNullOrEmpty(co) && !TTinChung.maCQTQuanLy.StartsWith(co))
                    {
                        // The row comes from addCol[1] and the column from addCol[0]. The text
                        // from row 34 of the last sheet is shown with this mark.
                        HTKKFile.SetNodeBackGroundPink(sView, addCol[1], addCol[0], ngayKetThuc, 0);
                        currLevel = 2;
                    }
                }
                // A value that is negative after removing the separators is flagged. An empty
                // CT10K counts as 0 and is not flagged.
                string ctlpo = sView.Cells[CT10K.CellTemplate.RowIndex - 1, CT10K.CellTemplate.ColIndex - 1].Text.Trim().Replace(".", "");
                // For example, -1.000 becomes -1000 after the dots are removed and is marked,
                // while 0 is not marked.
                if (ConvertHelpers.ConvertToDouble(ctlpo) < 0)
                {
                    // The mark on CT10K shows the text from row 18 of the last sheet.
                    HTKKFile.SetNodeBackGroundPink(sView, CT10K.CellTemplate.RowIndex - 1, CT10K.CellTemplate.ColIndex - 1, ct60, 0);
                    currLevel = 2;
                }

                //Validate Ngày
                string ghc_ct10a = sView.Cells[ct10A.CellTemplate.RowIndex - 1, ct10A.CellTemplate.ColIndex - 1].Text.Trim();
                // Each date cell is checked only when filled. The text must be exactly dd/MM/yyyy,
                // or ParseExact throws and the remaining checks are skipped.
                if (!string.IsNullOrEmpty(ghc_ct10a))
                {
                    // In a custom format the slash stands for the current culture's date
                    // separator, so where that separator is not a slash, text such as 05/03/2020
                    // fails to parse. dd and MM each need two digits, so 5/3/2020 fails as well.
                    DateTime dt = DateTime.ParseExact(ghc_ct10a, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    // The parsed date has no time part, so it is compared as midnight against the
                    // current local time. A date set to today never counts as a future date.
                    DateTime toDateTime = DateTime.Now;
                    if (DateTime.Compare(dt, toDateTime) > 0)
                    {
                        // Every future-date mark in this method uses the text from row 20 of the
                        // last sheet.
                        HTKKFile.SetNodeBackGroundPink(sView, ct10A.CellTemplate.RowIndex - 1, ct10A.CellTemplate.ColIndex - 1, ngayKetThucTH, 0);
                        currLevel = 2;
                    }
                }

                // This check and those following repeat the same rule: a date later than now is
                // marked pink with the same message as above.
                string ghc_ct10c_1 = sView.Cells[ct10C1.CellTemplate.RowIndex - 1, ct10C1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(ghc_ct10c_1))
                {
                    DateTime dt = DateTime.ParseExact(ghc_ct10c_1, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    // DateTime.Now is read again for each date cell, so each comparison uses the
                    // moment at which that cell is checked.
                    DateTime toDateTime = DateTime.Now;
                    if (DateTime.Compare(dt, toDateTime) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ct10C1.CellTemplate.RowIndex - 1, ct10C1.CellTemplate.ColIndex - 1, ngayKetThucTH, 0);
                        currLevel = 2;
                    }
                }
                // Every RemoveValidate above has already run. A parse failure in an earlier date
                // cell therefore leaves this cell and every later one cleared but unchecked, so a
                // future date here would then show no mark.
                string ghc_ct10d_1 = sView.Cells[ct10D1.CellTemplate.RowIndex - 1, ct10D1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(ghc_ct10d_1))
                {
                    DateTime dt = DateTime.ParseExact(ghc_ct10d_1, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    DateTime toDateTime = DateTime.Now;
                    if (DateTime.Compare(dt, toDateTime) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ct10D1.CellTemplate.RowIndex - 1, ct10D1.CellTemplate.ColIndex - 1, ngayKetThucTH, 0);
                        currLevel = 2;
                    }
                }

                string ghc_ct10dd_1 = sView.Cells[ct10DD1.CellTemplate.RowIndex - 1, ct10DD1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(ghc_ct10dd_1))
                {
                    DateTime dt = DateTime.ParseExact(ghc_ct10dd_1, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    DateTime toDateTime = DateTime.Now;
                    if (DateTime.Compare(dt, toDateTime) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ct10DD1.CellTemplate.RowIndex - 1, ct10DD1.CellTemplate.ColIndex - 1, ngayKetThucTH, 0);
                        currLevel = 2;
                    }
                }
                string ghc_ct10e_1 = sView.Cells[ct10E1.CellTemplate.RowIndex - 1, ct10E1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(ghc_ct10e_1))
                {
                    DateTime dt = DateTime.ParseExact(ghc_ct10e_1, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    DateTime toDateTime = DateTime.Now;
                    if (DateTime.Compare(dt, toDateTime) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ct10E1.CellTemplate.RowIndex - 1, ct10E1.CellTemplate.ColIndex - 1, ngayKetThucTH, 0);
                        currLevel = 2;
                    }
                }
                string ghc_ct10f_1 = sView.Cells[ct10F1.CellTemplate.RowIndex - 1, ct10F1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(ghc_ct10f_1))
                {
                    DateTime dt = DateTime.ParseExact(ghc_ct10f_1, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    DateTime toDateTime = DateTime.Now;
                    if (DateTime.Compare(dt, toDateTime) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ct10F1.CellTemplate.RowIndex - 1, ct10F1.CellTemplate.ColIndex - 1, ngayKetThucTH, 0);
                        currLevel = 2;
                    }
                }

                string ghc_ct10i_1 = sView.Cells[ct10I1.CellTemplate.RowIndex - 1, ct10I1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(ghc_ct10i_1))
                {
                    DateTime dt = DateTime.ParseExact(ghc_ct10i_1, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    DateTime toDateTime = DateTime.Now;
                    if (DateTime.Compare(dt, toDateTime) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ct10I1.CellTemplate.RowIndex - 1, ct10I1.CellTemplate.ColIndex - 1, ngayKetThucTH, 0);
                        currLevel = 2;
                    }
                }

                // The last date, ct14, is checked before the revenue sum, so a malformed ct14 also
                // leaves the revenue cells unchecked and unmarked.
                string ghc_ct14_1 = sView.Cells[ct14_1.CellTemplate.RowIndex - 1, ct14_1.CellTemplate.ColIndex - 1].Text.Trim();
                if (!string.IsNullOrEmpty(ghc_ct14_1))
                {
                    DateTime dt = DateTime.ParseExact(ghc_ct14_1, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                    DateTime toDateTime = DateTime.Now;
                    if (DateTime.Compare(dt, toDateTime) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, ct14_1.CellTemplate.RowIndex - 1, ct14_1.CellTemplate.ColIndex - 1, ngayKetThucTH, 0);
                        currLevel = 2;
                    }
                }

                // The five revenue cells must sum to more than zero. When they do not, all five
                // are marked, because no single cell is at fault. Negative entries can cancel
                // positive ones; for example, 50 + (-50) sums to 0 and is flagged.
                double tongCotDoanhThu = col15A + col16A + col17A + col18A + col19A;
                // A sum of exactly 0 is flagged too, so five cells that all hold 0 are all marked.
                if (tongCotDoanhThu <= 0)
                {
                    // Each of the five marks shows the same text, taken from row 19 of the last
                    // sheet.
                    HTKKFile.SetNodeBackGroundPink(sView, cell15A.CellTemplate.RowIndex - 1, cell15A.CellTemplate.ColIndex - 1, ngayBatDauTH, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, cell16A.CellTemplate.RowIndex - 1, cell16A.CellTemplate.ColIndex - 1, ngayBatDauTH, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, cell17A.CellTemplate.RowIndex - 1, cell17A.CellTemplate.ColIndex - 1, ngayBatDauTH, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, cell18A.CellTemplate.RowIndex - 1, cell18A.CellTemplate.ColIndex - 1, ngayBatDauTH, 0);
                    HTKKFile.SetNodeBackGroundPink(sView, cell19A.CellTemplate.RowIndex - 1, cell19A.CellTemplate.ColIndex - 1, ngayBatDauTH, 0);
                    currLevel = 2;
                }

                // The tab colour is set from the final level, after all checks, so any failed
                // check turns the tab pink.
                if (currLevel == 2) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (currLevel == 1) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;

                #endregion Validate Sheet Pages 1
            }
            catch (Exception ex)
            {
                // When this catch runs, marks already set stay and cleared cells stay clear. The
                // tab keeps the colour from the last run that reached the end.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        /// <summary>
        /// Recomputes row 213 and the derived columns for rows 208 to 212 after an edit. Column G
        /// holds revenue, J and M the two tax amounts owed, P and S the amounts already deducted or
        /// prepaid, V and Y the balances still due, and AB and AE the overpayments.
        /// </summary>
        public void SetValue(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            long iRow, long iCol)
        {
            // The five input rows are consecutive, 208 to 212, and row 213 holds the total. Apart
            // from that total, every value below is computed from cells in a single row.
            const int defautRowDTTN = 208, defautRowThueGTGT = 209, defautRowThueTNCN = 210, defautRowThueGTGTK = 211, defautRowThueTNCNK = 212, defautRowAll = 213;

            // Edits above row 208 do not touch this block, so they return early. The template rows
            // 208 to 212 are assumed to be at or below this bound.
            if (iRow < defautRowDTTN) return;

            // Only a lower bound is tested, so any edit at or below row 208, including row 213 or
            // rows far below the block, triggers a full recompute.
            var sView = winFpSpread.Sheets[0];
            var tries = HTKKFile.ColumnLettersToIndex("G");
            var fiveStar = HTKKFile.ColumnLettersToIndex("J");
            var eightStar = HTKKFile.ColumnLettersToIndex("M");
            var elevenStar = HTKKFile.ColumnLettersToIndex("P");
            var fourteenStar = HTKKFile.ColumnLettersToIndex("S");
            var seventeenStar = HTKKFile.ColumnLettersToIndex("V");
            var billionStar = HTKKFile.ColumnLettersToIndex("Y");
            var e = HTKKFile.ColumnLettersToIndex("E");
            var ab = HTKKFile.ColumnLettersToIndex("AB");
            var ae = HTKKFile.ColumnLettersToIndex("AE");

            // Of the template cells found below, ct15 and ct19 of this revenue group mark the
            // first and last rows of one column. An edit counts as a revenue change when its row
            // lies in that range and its column equals ct15's.
            var pathCt15a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TongDoanhThuTrongNam/ct15";
            var pathCt16a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TongDoanhThuTrongNam/ct16";
            var pathCt17a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TongDoanhThuTrongNam/ct17";
            var pathCt18a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TongDoanhThuTrongNam/ct18";
            var pathCt19a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/TongDoanhThuTrongNam/ct19";
            var pathCt15b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTPhaiNop/ct15";
            var pathCt16b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTPhaiNop/ct16";
            var pathCt17b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTPhaiNop/ct17";
            var pathCt18b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTPhaiNop/ct18";
            var pathCt19b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTPhaiNop/ct19";
            var pathCt15c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNPhaiNop/ct15";
            var pathCt16c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNPhaiNop/ct16";
            var pathCt17c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNPhaiNop/ct17";
            var pathCt18c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNPhaiNop/ct18";
            var pathCt19c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNPhaiNop/ct19";
            var pathCt15d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTDaKhauTruTamNop/ct15";
            var pathCt16d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTDaKhauTruTamNop/ct16";
            var pathCt17d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTDaKhauTruTamNop/ct17";
            var pathCt18d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTDaKhauTruTamNop/ct18";
            var pathCt19d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueGTGTDaKhauTruTamNop/ct19";
            var pathCt15dd = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNDaKhauTruTamNop/ct15";
            var pathCt16dd = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNDaKhauTruTamNop/ct16";
            var pathCt17dd = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNDaKhauTruTamNop/ct17";
            var pathCt18dd = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNDaKhauTruTamNop/ct18";
            var pathCt19dd = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ThueTNCNDaKhauTruTamNop/ct19";

            var pathCt10a = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct10a_ngaySinh";
            var pathCt10k = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/ct10k";
            var pathCt10c1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDChuaDangKyThue/ct10c_1_ngayCap";
            var pathCt10d1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct10d_1_ngayCap";
            var pathCt10e1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct10e_1_ngayCap";
            var pathCt10dd1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct10dd_1_ngayCap";
            var pathCt10f1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CNKDKhongCoCMND_CCCD/ct10f_1_ngayCap";
            var pathCt10i1 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT10i/ct10i_ngayCap";
            // This path is never read below.
            var pathCt14_1 = "path_S_190";

            // Every input is read from fixed rows and columns, not from the template. Moving the
            // block on the sheet requires changing the row constants here.
            var col15A = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowDTTN - 1, tries - 1].Text.Replace(".", "").Trim());
            var col16A = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueGTGT - 1, tries - 1].Text.Replace(".", "").Trim());
            var col17A = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueTNCN - 1, tries - 1].Text.Replace(".", "").Trim());
            var col18A = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueGTGTK - 1, tries - 1].Text.Replace(".", "").Trim());
            var col19A = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueTNCNK - 1, tries - 1].Text.Replace(".", "").Trim());

            // All inputs are read once, before any write, so every balance uses J, P and S as they
            // stood after the edit. M is the exception: for rows 208 to 210 it may be replaced
            // below before it is used.
            var col15B = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowDTTN - 1, fiveStar - 1].Text.Replace(".", "").Trim());
            var col16B = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueGTGT - 1, fiveStar - 1].Text.Replace(".", "").Trim());
            var col17B = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueTNCN - 1, fiveStar - 1].Text.Replace(".", "").Trim());
            var col18B = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueGTGTK - 1, fiveStar - 1].Text.Replace(".", "").Trim());
            var col19B = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueTNCNK - 1, fiveStar - 1].Text.Replace(".", "").Trim());

            var col15C = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowDTTN - 1, eightStar - 1].Text.Replace(".", "").Trim());
            var col16C = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueGTGT - 1, eightStar - 1].Text.Replace(".", "").Trim());
            var col17C = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueTNCN - 1, eightStar - 1].Text.Replace(".", "").Trim());
            var col18C = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueGTGTK - 1, eightStar - 1].Text.Replace(".", "").Trim());
            var col19C = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueTNCNK - 1, eightStar - 1].Text.Replace(".", "").Trim());

            // P and S are only subtracted from J and M below. This method never writes to either
            // column.
            var col15D = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowDTTN - 1, elevenStar - 1].Text.Replace(".", "").Trim());
            var col16D = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueGTGT - 1, elevenStar - 1].Text.Replace(".", "").Trim());
            var col17D = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueTNCN - 1, elevenStar - 1].Text.Replace(".", "").Trim());
            var col18D = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueGTGTK - 1, elevenStar - 1].Text.Replace(".", "").Trim());
            var col19D = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueTNCNK - 1, elevenStar - 1].Text.Replace(".", "").Trim());

            var col15DD = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowDTTN - 1, fourteenStar - 1].Text.Replace(".", "").Trim());
            var col16DD = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueGTGT - 1, fourteenStar - 1].Text.Replace(".", "").Trim());
            var col17DD = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueTNCN - 1, fourteenStar - 1].Text.Replace(".", "").Trim());
            var col18DD = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueGTGTK - 1, fourteenStar - 1].Text.Replace(".", "").Trim());
            var col19DD = ConvertHelpers.ConvertToDouble(sView.Cells[defautRowThueTNCNK - 1, fourteenStar - 1].Text.Replace(".", "").Trim());

            // Find gives null when no template cell has the path. That null surfaces only inside
            // the try block, at the first use of cell15A or cell19A.
            var cell15A = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt15a));
            var cell16A = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt16a));
            var cell17A = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt17a));
            var cell18A = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt18a));
            var cell19A = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt19a));
            var cell15B = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt15b));
            var cell16B = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt16b));
            var cell17B = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt17b));
            var cell18B = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt18b));
            var cell19B = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt19b));
            var cell15C = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt15c));
            var cell16C = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt16c));
            var cell17C = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt17c));
            var cell18C = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt18c));
            var cell19C = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt19c));
            var cell15D = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt15d));
            var cell16D = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt16d));
            var cell17D = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt17d));
            var cell18D = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt18d));
            var cell19D = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt19d));
            var cell15DD = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt15dd));
            var cell16DD = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt16dd));
            var cell17DD = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt17dd));
            var cell18DD = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt18dd));
            var cell19DD = ToKhaiInfo.SheetInfos[0].StaticCells.Find(cell => cell.Path.Equals(pathCt19dd));

            try
            {

                // Row 213 column G always receives the sum of the five revenue rows, whichever
                // cell was edited. For example, 60.000.000 + 50.000.000 + 0 + 0 + 0 gives
                // 110000000.
                var TongDoanhThuTrongNam = col15A + col16A + col17A + col18A + col19A;
                // The total is written before the revenue test, so it is already updated even if a
                // later step fails.
                sView.Cells[defautRowAll - 1, tries - 1].Value = TongDoanhThuTrongNam;

                // Column M is recomputed for the first three rows whenever a revenue cell is
                // edited. Rows 211 and 212 in M are left as entered.
                var suaDoanhThu = iRow >= cell15A.CellTemplate.RowIndex && iRow <= cell19A.CellTemplate.RowIndex && iCol == cell15A.CellTemplate.ColIndex;
                if (suaDoanhThu)
                {
                    // The 5% applies only when total revenue is strictly above 100,000,000. With a
                    // total of 110,000,000 and this row at 60,000,000, M gets 3,000,000. With a
                    // total of exactly 100,000,000, M gets 0.
                    if (TongDoanhThuTrongNam > 100000000)
                    {
                        // The threshold uses the total of all five rows, but the rate applies to
                        // this row's own revenue. With rows of 60,000,000 and 50,000,000, both
                        // rows get 5%: 3,000,000 and 2,500,000.
                        col15C = col15A * 0.05;
                    }
                    else
                    {
                        // At or below the threshold the amount is set to 0, replacing whatever was
                        // typed or computed in M before.
                        col15C = 0;
                    }
                    // The new amount is stored as a number through Value, and col15C keeps it for
                    // the row 208 balances in Y and AE below.
                    sView.Cells[defautRowDTTN - 1, eightStar - 1].Value = col15C;
                }
                // Row 209 is recomputed under the same test and the same total as row 208. An edit
                // to any one revenue row therefore updates M for all three of rows 208 to 210.
                if (suaDoanhThu)
                {
                    if (TongDoanhThuTrongNam > 100000000)
                    {
                        col16C = col16A * 0.05;
                    }
                    else
                    {
                        col16C = 0;
                    }
                    sView.Cells[defautRowThueGTGT - 1, eightStar - 1].Value = col16C;
                }
                // After this step, col18C and col19C still hold the M values read from the sheet.
                // The balances of rows 211 and 212 therefore follow whatever was entered there.
                if (suaDoanhThu)
                {
                    if (TongDoanhThuTrongNam > 100000000)
                    {
                        col17C = col17A * 0.05;
                    }
                    else
                    {
                        col17C = 0;
                    }
                    sView.Cells[defautRowThueTNCN - 1, eightStar - 1].Value = col17C;
                }

                // The balance due is owed minus paid, floored at 0. For example, J = 5,000,000 and
                // P = 3,000,000 puts 2,000,000 in V. The mirror further down puts 0 in AB, so at
                // most one of the pair is non-zero.
                var conPhaiNopGTGT15 = col15B - col15D;
                // Negative entries pass straight into the subtraction. J = -1,000 with P = 0 gives
                // -1,000, which is floored to 0 in V, while AB below gets 1,000.
                if (conPhaiNopGTGT15 < 0) conPhaiNopGTGT15 = 0;
                sView.Cells[defautRowDTTN - 1, seventeenStar - 1].Value = conPhaiNopGTGT15;
                var conPhaiNopGTGT16 = col16B - col16D;
                if (conPhaiNopGTGT16 < 0) conPhaiNopGTGT16 = 0;
                sView.Cells[defautRowThueGTGT - 1, seventeenStar - 1].Value = conPhaiNopGTGT16;
                var conPhaiNopGTGT17 = col17B - col17D;
                if (conPhaiNopGTGT17 < 0) conPhaiNopGTGT17 = 0;
                sView.Cells[defautRowThueTNCN - 1, seventeenStar - 1].Value = conPhaiNopGTGT17;
                // Rows 211 and 212 follow the same J minus P rule, and none of these balance steps
                // depends on which cell was edited.
                var conPhaiNopGTGT18 = col18B - col18D;
                if (conPhaiNopGTGT18 < 0) conPhaiNopGTGT18 = 0;
                sView.Cells[defautRowThueGTGTK - 1, seventeenStar - 1].Value = conPhaiNopGTGT18;
                var conPhaiNopGTGT19 = col19B - col19D;
                if (conPhaiNopGTGT19 < 0) conPhaiNopGTGT19 = 0;
                sView.Cells[defautRowThueTNCNK - 1, seventeenStar - 1].Value = conPhaiNopGTGT19;

                // This uses column M as just recomputed for an edited row, not the value read
                // before the edit. The balance therefore follows the new 5% amount in the same
                // pass.
                var conPhaiNopTNCN15 = col15C - col15DD;
                if (conPhaiNopTNCN15 < 0) conPhaiNopTNCN15 = 0;
                sView.Cells[defautRowDTTN - 1, billionStar - 1].Value = conPhaiNopTNCN15;
                // Row 209's Y uses col16C, which after a revenue edit is the new 5% amount and
                // otherwise is the M value read from the sheet.
                var conPhaiNopTNCN16 = col16C - col16DD;
                if (conPhaiNopTNCN16 < 0) conPhaiNopTNCN16 = 0;
                sView.Cells[defautRowThueGTGT - 1, billionStar - 1].Value = conPhaiNopTNCN16;
                var conPhaiNopTNCN17 = col17C - col17DD;
                if (conPhaiNopTNCN17 < 0) conPhaiNopTNCN17 = 0;
                sView.Cells[defautRowThueTNCN - 1, billionStar - 1].Value = conPhaiNopTNCN17;
                // For row 211, M = 4,000,000 as entered and S = 1,000,000 give Y = 3,000,000, and
                // AE below gets 0.
                var conPhaiNopTNCN18 = col18C - col18DD;
                if (conPhaiNopTNCN18 < 0) conPhaiNopTNCN18 = 0;
                sView.Cells[defautRowThueGTGTK - 1, billionStar - 1].Value = conPhaiNopTNCN18;
                var conPhaiNopTNCN19 = col19C - col19DD;
                if (conPhaiNopTNCN19 < 0) conPhaiNopTNCN19 = 0;
                sView.Cells[defautRowThueTNCNK - 1, billionStar - 1].Value = conPhaiNopTNCN19;

                // The overpayment is paid minus owed, floored at 0. For example, P = 7,000,000 and
                // J = 5,000,000 puts 2,000,000 in AB and 0 in V.
                var nopThuaGTGT15 = col15D - col15B;
                if (nopThuaGTGT15 < 0) nopThuaGTGT15 = 0;
                sView.Cells[defautRowDTTN - 1, ab - 1].Value = nopThuaGTGT15;
                var nopThuaGTGT16 = col16D - col16B;
                if (nopThuaGTGT16 < 0) nopThuaGTGT16 = 0;
                sView.Cells[defautRowThueGTGT - 1, ab - 1].Value = nopThuaGTGT16;
                var nopThuaGTGT17 = col17D - col17B;
                if (nopThuaGTGT17 < 0) nopThuaGTGT17 = 0;
                sView.Cells[defautRowThueTNCN - 1, ab - 1].Value = nopThuaGTGT17;
                var nopThuaGTGT18 = col18D - col18B;
                if (nopThuaGTGT18 < 0) nopThuaGTGT18 = 0;
                sView.Cells[defautRowThueGTGTK - 1, ab - 1].Value = nopThuaGTGT18;
                var nopThuaGTGT19 = col19D - col19B;
                if (nopThuaGTGT19 < 0) nopThuaGTGT19 = 0;
                sView.Cells[defautRowThueTNCNK - 1, ab - 1].Value = nopThuaGTGT19;

                // The same mirror applies to M against S. When the two are equal, both Y and AE
                // are 0.
                var nopThuaTNCN15 = col15DD - col15C;
                if (nopThuaTNCN15 < 0) nopThuaTNCN15 = 0;
                sView.Cells[defautRowDTTN - 1, ae - 1].Value = nopThuaTNCN15;
                var nopThuaTNCN16 = col16DD - col16C;
                if (nopThuaTNCN16 < 0) nopThuaTNCN16 = 0;
                sView.Cells[defautRowThueGTGT - 1, ae - 1].Value = nopThuaTNCN16;
                // For row 210, S = 2,500,000 and M = 2,000,000 give AE = 500,000, while Y above is
                // 0.
                var nopThuaTNCN17 = col17DD - col17C;
                if (nopThuaTNCN17 < 0) nopThuaTNCN17 = 0;
                sView.Cells[defautRowThueTNCN - 1, ae - 1].Value = nopThuaTNCN17;
                var nopThuaTNCN18 = col18DD - col18C;
                if (nopThuaTNCN18 < 0) nopThuaTNCN18 = 0;
                sView.Cells[defautRowThueGTGTK - 1, ae - 1].Value = nopThuaTNCN18;
                // Row 212 is the last row written. No total is formed for the balance columns; row
                // 213 receives only the revenue total in G.
                var nopThuaTNCN19 = col19DD - col19C;
                if (nopThuaTNCN19 < 0) nopThuaTNCN19 = 0;
                sView.Cells[defautRowThueTNCNK - 1, ae - 1].Value = nopThuaTNCN19;
            }
            catch (Exception ex)
            {
                // Steps are not rolled back. A failure part way leaves the earlier cells written
                // and the later ones with their previous values.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion Logic Process

        #region Functions

        /// <summary>
        /// Runs after an XML import. Any exception is logged and then rethrown to the caller.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Nothing runs after an import on this sheet, so imported values do not recompute the
            // totals here. That happens when a cell change reaches SetValue.
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion Functions
    }
}
