/*
 * Fills derived columns of a contract appendix sheet and copies period totals onto the declaration
 * sheet. Contract groups arrive as a dictionary whose lists hold 1-based row numbers: element 0 is
 * the group's root row and the rest are its child rows. TongDoanhThuPhatSinhTrongNam writes yearly
 * totals that CaNhanPhaiNopThue reads to set the must-pay flag. DoanhThuTinhTheTrongKy reads that
 * flag to fill taxable revenue, and the two declaration methods sum the appendix columns into one
 * cell each. The methods share the _ToKhaiInfo and _nhapTuExcel fields, and every method except
 * KeyPress logs and swallows its exceptions.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using System.Reflection;
using System.Globalization;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using Newtonsoft.Json;

namespace TAX.HTKK.Business
{
    public partial class Appendix01Handler2
    {
        /// <summary>
        /// Works in two passes over the child rows of every group. The first pass adds each row's
        /// contract value (colTongGiaTriHD) into a dictionary under a tax-code-and-year key. The
        /// second pass writes each row's key total into colTongDoanhThuPhatSinhTrongNam. For
        /// example, one person with rows of 60,000,000 and 50,000,000 in the same year, even in
        /// different groups, gets 110000000 on both rows.
        /// </summary>
        public void TongDoanhThuPhatSinhTrongNam(
            SheetView sView,
            Dictionary<string, List<int>> cacHopDong,
            int colNamTinhThue,
            int colTongGiaTriHD,
            int colTongDoanhThuPhatSinhTrongNam,
            int colSTT,
            int colMST)
        {
            try
            {

                // The dictionary is complete before any cell is written, so each row shows the
                // full total whatever its position in the groups.
                Dictionary<string, double> tongDoanhTheoNam = new Dictionary<string, double>();
                foreach (KeyValuePair<string, List<int>> item in cacHopDong)
                {
                    // Row and column arguments are 1-based, hence every "- 1". The tax code comes
                    // from the root row and is shared by all of its children.
                    int rootRow = item.Value[0];
                    // A colMST of zero or below means there is no tax code column, so the key
                    // falls back to the year alone.
                    string mstCN = colMST > 0 ? sView.Cells[rootRow - 1, colMST - 1].Text.Trim() : "";
                    for (int idxRow = 1; idxRow < item.Value.Count; idxRow++)
                    {
                        int selRowIndex = item.Value[idxRow];
                        string namtinhthue = sView.Cells[selRowIndex - 1, colNamTinhThue - 1].Text.Trim();
                        if (string.IsNullOrEmpty(namtinhthue))
                            continue;
                        double tongtienhd = Convert.ToDouble(sView.Cells[selRowIndex - 1, colTongGiaTriHD - 1].Value);
                        // Zero-value rows add nothing and create no key. In the second pass they
                        // get "0", or the shared total when other rows have the same key.
                        if (tongtienhd == 0)
                            continue;
                        // Totals are keyed by tax code plus tax year, so one person's contracts in
                        // the same year are summed across every group. Without a tax code, the key
                        // is the contract group plus year, or the year alone when there is no tax
                        // code column.
                        string key = !string.IsNullOrEmpty(mstCN) ? GeneralFunctions.FormatKey(mstCN, namtinhthue) : colMST > 0 ? GeneralFunctions.FormatKey(item.Key, namtinhthue) : namtinhthue;
                        if (tongDoanhTheoNam.ContainsKey(key))
                            tongDoanhTheoNam[key] = tongDoanhTheoNam[key] + tongtienhd;
                        else
                            tongDoanhTheoNam.Add(key, tongtienhd);
                    }
                }
                // The second pass also runs when no row contributed, so earlier totals are
                // reset to "0".
                if (cacHopDong.Count > 0)
                {
                    // This pass must build the key exactly as the first pass does. If the two
                    // expressions drift apart, the lookup fails and rows show "0".
                    foreach (KeyValuePair<string, List<int>> item in cacHopDong)
                    {
                        int rootRow = item.Value[0];
                        string mstCN = colMST > 0 ? sView.Cells[rootRow - 1, colMST - 1].Text.Trim() : "";
                        for (int idxRow = 1; idxRow < item.Value.Count; idxRow++)
                        {
                            int selRowIndex = item.Value[idxRow];
                            string namtinhthue = sView.Cells[selRowIndex - 1, colNamTinhThue - 1].Text.Trim();
                            if (string.IsNullOrEmpty(namtinhthue))
                            {
                                // Rows with a blank year are not part of any total, so their cell
                                // is cleared to "0".
                                sView.Cells[selRowIndex - 1, colTongDoanhThuPhatSinhTrongNam - 1].Text = "0";
                                continue;
                            }
                            string key = !string.IsNullOrEmpty(mstCN) ? GeneralFunctions.FormatKey(mstCN, namtinhthue) : colMST > 0 ? GeneralFunctions.FormatKey(item.Key, namtinhthue) : namtinhthue;
                            if (tongDoanhTheoNam.ContainsKey(key))
                                sView.Cells[selRowIndex - 1, colTongDoanhThuPhatSinhTrongNam - 1].Text = tongDoanhTheoNam[key].ToString();
                            else
                                sView.Cells[selRowIndex - 1, colTongDoanhThuPhatSinhTrongNam - 1].Text = "0";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Cells written before a failure keep their new values, and later rows keep their
                // old ones.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets the must-pay flag (colCaNhanThuocDienPhaiNopThue) on the child rows of every group,
        /// using the yearly totals written by TongDoanhThuPhatSinhTrongNam. It then raises the flag
        /// on the row above each run of rows marked "1" in colTemVatNam when the whole run is
        /// flagged. Finally it hands each child row to Neu1Trong2DongVatNamTichThiDongTrenAnTheo.
        /// </summary>
        public void CaNhanPhaiNopThue(
            SheetView sView,
            Dictionary<string, List<int>> cacHopDong,
            HTKKPeriodInfo PeriodInfo,
            int colMaHD,
            int colDoanhThuBinhQuanThang,
            int colTongDoanhThuPhatSinhTrongNam,
            int colSTT,
            int colCaNhanThuocDienPhaiNopThue,
            int colTuNgay,
            int colDenNgay,
            int colTemVatNam)
        {
            try
            {
                Dictionary<string, double> tongDoanhTheoNam = new Dictionary<string, double>();
                foreach (KeyValuePair<string, List<int>> item in cacHopDong)
                {
                    int rootRow = item.Value[0];
                    for (int idxRow = 1; idxRow < item.Value.Count; idxRow++)
                    {
                        int selRowIndex = item.Value[idxRow];
                        string mahd = sView.Cells[selRowIndex - 1, colMaHD - 1].Text.Trim();
                        if (string.IsNullOrEmpty(mahd))
                            continue;

                        string vatNam = sView.Cells[selRowIndex - 1, colTemVatNam - 1].Text.Trim();
                        // Rows whose code equals MA_HOP_DONG skip the flag calculation but still
                        // go through the VAT-run block below.
                        if (mahd != MA_HOP_DONG)
                        {
                            double doanhthubinhquan = Convert.ToDouble(sView.Cells[selRowIndex - 1, colDoanhThuBinhQuanThang - 1].Value);
                            double tongdoanhthu = Convert.ToDouble(sView.Cells[selRowIndex - 1, colTongDoanhThuPhatSinhTrongNam - 1].Value);
                            // A zero average or a zero total leaves the existing flag untouched,
                            // because continue also skips the VAT-run block for this row.
                            if (doanhthubinhquan == 0 || tongdoanhthu == 0)
                                continue;
                            string tungay = sView.Cells[selRowIndex - 1, colTuNgay - 1].Text.Trim();
                            string denngay = sView.Cells[selRowIndex - 1, colDenNgay - 1].Text.Trim();
                            // The dates must be in exactly dd/MM/yyyy form. Blank or other text
                            // throws, and processing stops for every remaining row.
                            DateTime parsedDateTuNgay = DateTime.ParseExact(tungay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);
                            DateTime parsedDateDenNgay = DateTime.ParseExact(denngay, "dd/MM/yyyy", System.Globalization.CultureInfo.CurrentCulture);

                            DateTime lastDayOfPreviousYear = new DateTime(parsedDateDenNgay.Year, 1, 1).AddDays(-1);

                            // The threshold is strict: a total of exactly 100000000 does not force
                            // the flag on.
                            if (tongdoanhthu > 100000000)
                                sView.Cells[selRowIndex - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
                            else
                                sView.Cells[selRowIndex - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = _nhapTuExcel ? Convert.ToBoolean(sView.Cells[rootRow - 1, colCaNhanThuocDienPhaiNopThue - 1].Value) : false;
                        }

                        // From a row marked "1", the code walks up to the first unmarked row, then
                        // scans down the run. Example: row 10 is "0" and rows 11 and 12 are "1";
                        // starting at 12 gives beginVatRow 10, then rows 11 and 12 are checked.
                        // The comparison uses untrimmed text, so the cell must hold exactly "1".
                        if (vatNam == "1")
                        {
                            int endVatRow = selRowIndex;
                            int beginVatRow = 0;
                            // The result stays true only if every row in the run has its flag set.
                            bool coTinhVat = true;
                            while (sView.Cells[endVatRow - 1, colTemVatNam - 1].Text == "1")
                                endVatRow--;
                            beginVatRow = endVatRow;
                            endVatRow++;
                            while (sView.Cells[endVatRow - 1, colTemVatNam - 1].Text == "1")
                            {
                                if (Convert.ToBoolean(sView.Cells[endVatRow - 1, colCaNhanThuocDienPhaiNopThue - 1].Value) == false)
                                    coTinhVat = false;
                                endVatRow++;
                            }
                            // This step can only switch the upper row's flag on, never off.
                            if (mahd != MA_HOP_DONG && coTinhVat == true)
                            {
                                sView.Cells[beginVatRow - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
                            }
                        }
                    }
                }
                // This runs as a separate loop, so the helper sees the flags after all groups have
                // been processed.
                foreach (var item in cacHopDong)
                {
                    for (int idxRow = 1; idxRow < item.Value.Count; idxRow++)
                    {
                        int selRowIndex = item.Value[idxRow];
                        Neu1Trong2DongVatNamTichThiDongTrenAnTheo(sView, colSTT, colTemVatNam, selRowIndex, colCaNhanThuocDienPhaiNopThue, colTuNgay, colDenNgay);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets the must-pay flag for one group's child rows that have a code other than
        /// MA_HOP_DONG. A row is flagged when its per-individual yearly total is above 100000000;
        /// otherwise it copies the root row's flag.
        /// </summary>
        public void CaNhanPhaiNopThueNeuTichHD(
            SheetView sView,
            List<int> hopDong,
            int colMaHD,
            int colSTT,
            int colCaNhanThuocDienPhaiNopThue,
            int colTongDoanhThuPhatSinhTrongNamTungCN,
            int colTemVatNam,
            int colTuNgay,
            int colDenNgay)
        {
            try
            {
                int rootRow = hopDong[0];
                // The root flag is read once before the loop, so every child row gets the value it
                // held when the method was called.
                bool flag = Convert.ToBoolean(sView.Cells[rootRow - 1, colCaNhanThuocDienPhaiNopThue - 1].Value);
                int stt = 0;
                for (int idxRow = 1; idxRow < hopDong.Count; idxRow++)
                {
                    int selRowIndex = hopDong[idxRow];
                    string mahd = sView.Cells[selRowIndex - 1, colMaHD - 1].Text.Trim();
                    // Rows with a blank contract code keep their flag.
                    if (string.IsNullOrEmpty(mahd))
                        continue;
                    string[] arrSTT = sView.Cells[selRowIndex - 1, colSTT - 1].Text.Trim().Split('.');
                    if (mahd != MA_HOP_DONG)
                    {
                        // This threshold is strict (>), like in CaNhanPhaiNopThue and
                        // CheckDongConCaNhanPhaiNopThue.
                        if (Convert.ToDouble(sView.Cells[selRowIndex - 1, colTongDoanhThuPhatSinhTrongNamTungCN - 1].Value) > 100000000)
                            sView.Cells[selRowIndex - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = true;
                        else
                            sView.Cells[selRowIndex - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = flag;
                    }
                    stt++;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Fills colDoanhThuTinhThueTrongKy for every group. A flagged child row whose code is not
        /// MA_HOP_DONG gets its contract value, and other rows get 0. The root row gets the sum of
        /// the flagged values whose two date cells agree in splitDay part 2. Example: flagged
        /// children of 30,000,000 (parts agree) and 20,000,000 (parts differ) both show their
        /// values, but the root shows 30000000.
        /// </summary>
        public void DoanhThuTinhTheTrongKy(
            SheetView sView,
            Dictionary<string, List<int>> cacHopDong,
            int colMaHD,
            int colSTT,
            int colCaNhanThuocDienPhaiNopThue,
            int colDoanhThuTinhThueTrongKy,
            int colTongGiaTriHopDong,
            int colTuNgay,
            int colDenNgay)
        {
            try
            {
                foreach (KeyValuePair<string, List<int>> itemHopDong in cacHopDong)
                {
                    int rootRow = itemHopDong.Value[0];
                    // The root is zeroed first, so a failure inside the loop leaves it at 0 rather
                    // than at a stale sum.
                    sView.Cells[rootRow - 1, colDoanhThuTinhThueTrongKy - 1].Value = 0;
                    double sumDoanhThu = 0;
                    for (int idxRow = 1; idxRow < itemHopDong.Value.Count; idxRow++)
                    {
                        int selRowIndex = itemHopDong.Value[idxRow];
                        string mahd = sView.Cells[selRowIndex - 1, colMaHD - 1].Text.Trim();
                        if (string.IsNullOrEmpty(mahd))
                            continue;
                        bool caNhanThuocDienPhaiNopThue = Convert.ToBoolean(sView.Cells[selRowIndex - 1, colCaNhanThuocDienPhaiNopThue - 1].Value);
                        double tongGiaTriHopDong = Convert.ToDouble(sView.Cells[selRowIndex - 1, colTongGiaTriHopDong - 1].Value);
                        string tuNgay = sView.Cells[selRowIndex - 1, colTuNgay - 1].Text.Trim();
                        string denNgay = sView.Cells[selRowIndex - 1, colDenNgay - 1].Text.Trim();
                        if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay))
                            continue;
                        if (mahd != MA_HOP_DONG && caNhanThuocDienPhaiNopThue)
                        {
                            sView.Cells[selRowIndex - 1, colDoanhThuTinhThueTrongKy - 1].Value = tongGiaTriHopDong;
                            if (!string.IsNullOrEmpty(tuNgay) && !string.IsNullOrEmpty(denNgay) && splitDay(tuNgay)[2] == splitDay(denNgay)[2])
                                sumDoanhThu += tongGiaTriHopDong;
                        }
                        else
                            sView.Cells[selRowIndex - 1, colDoanhThuTinhThueTrongKy - 1].Value = 0;
                    }
                    sView.Cells[rootRow - 1, colDoanhThuTinhThueTrongKy - 1].Value = sumDoanhThu;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recomputes only the root total of one group from the child cells already filled. It adds
        /// rows whose two dates agree in splitDay part 2, without looking at the code or flag as
        /// DoanhThuTinhTheTrongKy does. Child cells are left unchanged.
        /// </summary>
        public void SumDoanhThuTinhTheTrongKy(
            SheetView sView,
            List<int> hopDong,
            int colDoanhThuTinhThueTrongKy,
            int colTuNgay,
            int colDenNgay)
        {
            try
            {
                double sumDoanhThu = 0;
                for (int idxRow = 1; idxRow < hopDong.Count; idxRow++)
                {
                    int selRowIndex = hopDong[idxRow];
                    string tuNgay = sView.Cells[selRowIndex - 1, colTuNgay - 1].Text.Trim();
                    string denNgay = sView.Cells[selRowIndex - 1, colDenNgay - 1].Text.Trim();
                    if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay))
                        continue;
                    if (!string.IsNullOrEmpty(tuNgay) && !string.IsNullOrEmpty(denNgay) && splitDay(tuNgay)[2] == splitDay(denNgay)[2])
                        sumDoanhThu += Convert.ToDouble(sView.Cells[selRowIndex - 1, colDoanhThuTinhThueTrongKy - 1].Value);
                }
                // With an empty list, the loop does nothing and hopDong[0] throws, which the catch
                // logs.
                sView.Cells[hopDong[0] - 1, colDoanhThuTinhThueTrongKy - 1].Value = sumDoanhThu;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Builds a contract code for a single row, but only when its status equals
        /// MA_HOP_DONG_KHAI_LAN_DAU. The code joins the authority code, the tax code (padded with
        /// "000" when it is 10 characters), the start date without slashes, and the first STT
        /// segment padded to two digits. For example, STT "3.1" and a start date of DD/MM/YYYY give
        /// C_M000_DDMMYYYY_03.
        /// </summary>
        public void TinhMaHopDong(
            SheetView sView,
            HTKKCMCTTinChungInfo TTinChung,
            int colTuNgay,
            int colMaHD1,
            int colSTT,
            int colMaTrangThaiHD,
            int colMaHopDong2,
            int row,
            HTKKCMCTableInfo table)
        {
            try
            {
                // Only the part before the first '.' is used. A one-character part gets a leading
                // "0".
                string[] arrStt = sView.Cells[row - 1, colSTT - 1].Text.Split('.');
                string matthd = sView.Cells[row - 1, colMaTrangThaiHD - 1].Text.Trim();
                // A blank status or blank start date leaves the existing code cell unchanged.
                // Other statuses also write nothing.
                if (string.IsNullOrEmpty(matthd)) return;
                string tungay = sView.Cells[row - 1, colTuNgay - 1].Text.Replace("/", "");
                if (string.IsNullOrEmpty(tungay)) return;
                if (matthd == MA_HOP_DONG_KHAI_LAN_DAU)
                {
                    string maHD = TTinChung.maCQTNoiNop + "_" + (TTinChung.mst.Length == 10 ? TTinChung.mst + "000_" : TTinChung.mst + "_") + tungay + "_" + (arrStt[0].Length == 1 ? "0" + arrStt[0] : arrStt[0]);
                    sView.Cells[row - 1, colMaHopDong2 - 1].Text = maHD;
                    // Row height is adjusted after writing, since the generated code can be longer
                    // than the previous cell text.
                    GeneralFunctions.SetRowHeight(sView, row);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sums contract values into the declaration cell given by rowCellCt23ToKhai. It counts
        /// rows from every group, root rows included, that are not marked "1" in colTemVatNam. Each
        /// counted row must have a code other than MA_HOP_DONG, both dates filled and a nonzero
        /// value, and its dates must match the period. Yearly periods match splitDay part 2 with
        /// Nam, and date-range periods need an exact text match of both dates.
        /// </summary>
        public void TongDoanhThuPhatSinhTrongKyCuaToKhai(
            SheetView sViewToKhai,
            SheetView sViewPL,
            HTKKPeriodInfo PeriodInfo,
            HTKKCMCCellInfo rowCellCt23ToKhai,
            Dictionary<string, List<int>> cacHopDong,
            int colTemVatNam,
            int colTongGiaTriHopDong,
            int colTuNgay,
            int colDenNgay,
            int colMaHD)
        {
            try
            {
                double sumDoanhThu = 0;
                // Sheet 1 is summed only for yearly or date-range periods. Sheet 2 is summed for
                // the other period types, and for these only when sheet 1 is absent.
                if (_ToKhaiInfo.SheetInfos[1] != null && (PeriodInfo.KieuKy == "Y" || PeriodInfo.KieuKy == "D_D"))
                {
                    foreach (var item in cacHopDong)
                    {
                        // Unlike the appendix methods, this loop starts at element 0, so root rows
                        // that pass the filters are counted too.
                        foreach (var x in item.Value)
                        {
                            int selRowIndex = x;
                            string temVat = sViewPL.Cells[selRowIndex - 1, colTemVatNam - 1].Text.Trim();
                            if (temVat == "1")
                                continue;
                            string tuNgay = sViewPL.Cells[selRowIndex - 1, colTuNgay - 1].Text.Trim();
                            string denNgay = sViewPL.Cells[selRowIndex - 1, colDenNgay - 1].Text.Trim();
                            string mahd = sViewPL.Cells[selRowIndex - 1, colMaHD - 1].Text.Trim();
                            double tongGiaTriHopDong = Convert.ToDouble(sViewPL.Cells[selRowIndex - 1, colTongGiaTriHopDong - 1].Value);
                            if (string.IsNullOrEmpty(mahd) || string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay) || mahd == MA_HOP_DONG || tongGiaTriHopDong == 0)
                                continue;
                            // This branch is entered only for "Y" and "D_D" periods, so it needs
                            // no monthly or quarterly cases.
                            if (!string.IsNullOrEmpty(tuNgay) && PeriodInfo.KieuKy == "Y" && PeriodInfo.Nam == splitDay(tuNgay)[2])
                            {
                                sumDoanhThu += tongGiaTriHopDong;
                            }
                            else if (PeriodInfo.KieuKy == "D_D" && PeriodInfo.TuNgay == tuNgay && PeriodInfo.DenNgay == denNgay)
                                sumDoanhThu += tongGiaTriHopDong;
                        }
                    }
                }
                if (_ToKhaiInfo.SheetInfos[2] != null && !(_ToKhaiInfo.SheetInfos[1] != null && (PeriodInfo.KieuKy == "Y" || PeriodInfo.KieuKy == "D_D")))
                {
                    foreach (var item in cacHopDong)
                    {
                        foreach (var x in item.Value)
                        {
                            int selRowIndex = x;
                            string temVat = sViewPL.Cells[selRowIndex - 1, colTemVatNam - 1].Text.Trim();
                            if (temVat == "1")
                                continue;
                            string tuNgay = sViewPL.Cells[selRowIndex - 1, colTuNgay - 1].Text.Trim();
                            string denNgay = sViewPL.Cells[selRowIndex - 1, colDenNgay - 1].Text.Trim();
                            string mahd = sViewPL.Cells[selRowIndex - 1, colMaHD - 1].Text.Trim();
                            double tongGiaTriHopDong = Convert.ToDouble(sViewPL.Cells[selRowIndex - 1, colTongGiaTriHopDong - 1].Value);
                            if (string.IsNullOrEmpty(mahd) || string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay) || mahd == MA_HOP_DONG || tongGiaTriHopDong == 0)
                                continue;
                            // The quarter list is built for every row, whatever the period type. A
                            // non-numeric date part makes int.Parse throw, which aborts the whole
                            // sum. Only its first element is compared, with PeriodInfo.Quy, and
                            // only for "Q" periods.
                            List<string> qByNamTC = GeneralFunctions.GetQuyByNamTC(int.Parse(splitDay(tuNgay)[1]), int.Parse(splitDay(tuNgay)[2]), "01/01");
                            if (PeriodInfo.KieuKy == "Y" && PeriodInfo.Nam == splitDay(tuNgay)[2])
                                sumDoanhThu += tongGiaTriHopDong;
                            else if (PeriodInfo.KieuKy == "M" && PeriodInfo.Thang == splitDay(tuNgay)[1] && PeriodInfo.Nam == splitDay(tuNgay)[2])
                                sumDoanhThu += tongGiaTriHopDong;
                            else if (PeriodInfo.KieuKy == "Q" && PeriodInfo.Nam == splitDay(tuNgay)[2] && int.Parse(PeriodInfo.Quy) == int.Parse(qByNamTC[0]))
                                sumDoanhThu += tongGiaTriHopDong;
                            else if (PeriodInfo.KieuKy == "D_D" && PeriodInfo.TuNgay == tuNgay && PeriodInfo.DenNgay == denNgay)
                                sumDoanhThu += tongGiaTriHopDong;
                        }
                    }
                }
                // The cell is written even when no branch ran, so it then holds 0.
                sViewToKhai.Cells[rowCellCt23ToKhai.CellTemplate.RowIndex - 1, rowCellCt23ToKhai.CellTemplate.ColIndex - 1].Value = sumDoanhThu;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Updates must-pay flags after one row is edited. When the row is "0" and its dates differ
        /// in splitDay part 2, it is treated as a root: each "1" row below gets true if its own
        /// total is above 100000000 or the root is flagged. Otherwise the code walks up to the
        /// nearest non-"1" row and scans the run of "1" rows below it. That root's flag becomes
        /// true only if every row in the run is flagged.
        /// </summary>
        public void CheckDongConCaNhanPhaiNopThue(
            SheetView sView,
            int colSTT,
            int row,
            int colCaNhanThuocDienPhaiNopThue,
            int colVatNam,
            int colTuNgay,
            int colDenNgay,
            int colTongDoanhThuPhatSinhTrongNamTungCaNhan)
        {
            try
            {
                string tuNgay = sView.Cells[row - 1, colTuNgay - 1].Text.Trim();
                string denNgay = sView.Cells[row - 1, colDenNgay - 1].Text.Trim();
                // Rows with a blank from-date or to-date are ignored.
                if (string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay)) return;
                int rootRow = 0;
                int stt = 0;
                string vatNam = sView.Cells[row - 1, colVatNam - 1].Text.Trim();
                if (vatNam == "0" && splitDay(tuNgay)[2] != splitDay(denNgay)[2])
                {
                    rootRow = row;
                    stt = rootRow + 1;
                    vatNam = sView.Cells[stt - 1, colVatNam - 1].Text.Trim();
                    while (vatNam == "1")
                    {
                        sView.Cells[stt - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = Convert.ToDouble(sView.Cells[stt - 1, colTongDoanhThuPhatSinhTrongNamTungCaNhan - 1].Value) > 100000000 || Convert.ToBoolean(sView.Cells[rootRow - 1, colCaNhanThuocDienPhaiNopThue - 1].Value);
                        stt += 1;
                        vatNam = sView.Cells[stt - 1, colVatNam - 1].Text.Trim();
                    }
                }
                else
                {
                    stt = row;
                    bool coTinhThue = true;
                    int soDongVAT = 0;
                    // If the edited row is not "1", this loop does not move and the row itself
                    // becomes the root. Example: root 20 with rows 21 and 22 marked "1"; editing
                    // row 22 walks up to 20, and an unflagged row 22 makes row 20 false.
                    while (vatNam == "1")
                    {
                        stt--;
                        vatNam = sView.Cells[stt - 1, colVatNam - 1].Text.Trim();
                    }
                    rootRow = stt;
                    stt = rootRow + 1;
                    vatNam = sView.Cells[stt - 1, colVatNam - 1].Text.Trim();
                    while (vatNam == "1")
                    {
                        if (Convert.ToBoolean(sView.Cells[stt - 1, colCaNhanThuocDienPhaiNopThue - 1].Value) == false)
                        {
                            coTinhThue = false;
                        }
                        soDongVAT++;
                        stt += 1;
                        vatNam = sView.Cells[stt - 1, colVatNam - 1].Text.Trim();
                    }
                    // When no "1" rows follow the root, its flag is left alone rather than set to
                    // true.
                    if (soDongVAT > 0)
                    {
                        sView.Cells[rootRow - 1, colCaNhanThuocDienPhaiNopThue - 1].Value = coTinhThue;
                    }

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Applies the same row filters, period matching and sheet choice as
        /// TongDoanhThuPhatSinhTrongKyCuaToKhai, but over colDoanhThuTinhTheTrongKy. It writes the
        /// sum into the cell given by rowCellCt24ToKhai.
        /// </summary>
        public void TongDoanhThuTinhThueCuaToKhai(
            SheetView sViewToKhai,
            SheetView sViewPL,
            HTKKPeriodInfo PeriodInfo,
            HTKKCMCCellInfo rowCellCt24ToKhai,
            Dictionary<string, List<int>> cacHopDong,
            int colTemVatNam,
            int colDoanhThuTinhTheTrongKy,
            int colTuNgay,
            int colDenNgay,
            int colMaHD)
        {
            try
            {
                double sumDoanhThuTinhThue = 0;
                if (_ToKhaiInfo.SheetInfos[1] != null && (PeriodInfo.KieuKy == "Y" || PeriodInfo.KieuKy == "D_D"))
                {
                    foreach (var item in cacHopDong)
                    {
                        foreach (var x in item.Value)
                        {
                            int selRowIndex = x;
                            string temVat = sViewPL.Cells[selRowIndex - 1, colTemVatNam - 1].Text.Trim();
                            if (temVat == "1")
                                continue;
                            string tuNgay = sViewPL.Cells[selRowIndex - 1, colTuNgay - 1].Text.Trim();
                            string denNgay = sViewPL.Cells[selRowIndex - 1, colDenNgay - 1].Text.Trim();
                            string mahd = sViewPL.Cells[selRowIndex - 1, colMaHD - 1].Text.Trim();
                            double doanhthutinhthue = Convert.ToDouble(sViewPL.Cells[selRowIndex - 1, colDoanhThuTinhTheTrongKy - 1].Value);
                            if (string.IsNullOrEmpty(mahd) || string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay) || mahd == MA_HOP_DONG || doanhthutinhthue == 0)
                                continue;
                            if (!string.IsNullOrEmpty(tuNgay) && PeriodInfo.KieuKy == "Y" && PeriodInfo.Nam == splitDay(tuNgay)[2])
                                sumDoanhThuTinhThue += doanhthutinhthue;
                            else if (PeriodInfo.KieuKy == "D_D" && PeriodInfo.TuNgay == tuNgay && PeriodInfo.DenNgay == denNgay)
                                sumDoanhThuTinhThue += doanhthutinhthue;
                        }
                    }
                }
                if (_ToKhaiInfo.SheetInfos[2] != null && !(_ToKhaiInfo.SheetInfos[1] != null && (PeriodInfo.KieuKy == "Y" || PeriodInfo.KieuKy == "D_D")))
                {
                    foreach (var item in cacHopDong)
                    {
                        foreach (var x in item.Value)
                        {
                            int selRowIndex = x;
                            string temVat = sViewPL.Cells[selRowIndex - 1, colTemVatNam - 1].Text.Trim();
                            if (temVat == "1")
                                continue;
                            string tuNgay = sViewPL.Cells[selRowIndex - 1, colTuNgay - 1].Text.Trim();
                            string denNgay = sViewPL.Cells[selRowIndex - 1, colDenNgay - 1].Text.Trim();
                            string mahd = sViewPL.Cells[selRowIndex - 1, colMaHD - 1].Text.Trim();
                            double doanhthutinhthue = Convert.ToDouble(sViewPL.Cells[selRowIndex - 1, colDoanhThuTinhTheTrongKy - 1].Value);
                            if (string.IsNullOrEmpty(mahd) || string.IsNullOrEmpty(tuNgay) || string.IsNullOrEmpty(denNgay) || mahd == MA_HOP_DONG || doanhthutinhthue == 0)
                                continue;
                            List<string> qByNamTC = GeneralFunctions.GetQuyByNamTC(int.Parse(splitDay(tuNgay)[1]), int.Parse(splitDay(tuNgay)[2]), "01/01");
                            // The branches test different KieuKy values, so their order does not
                            // change the sum.
                            if (PeriodInfo.KieuKy == "Y" && PeriodInfo.Nam == splitDay(tuNgay)[2])
                                sumDoanhThuTinhThue += doanhthutinhthue;
                            else if (PeriodInfo.KieuKy == "D_D" && PeriodInfo.TuNgay == tuNgay && PeriodInfo.DenNgay == denNgay)
                                sumDoanhThuTinhThue += doanhthutinhthue;
                            else if (PeriodInfo.KieuKy == "M" && PeriodInfo.Thang == splitDay(tuNgay)[1] && PeriodInfo.Nam == splitDay(tuNgay)[2])
                                sumDoanhThuTinhThue += doanhthutinhthue;
                            else if (PeriodInfo.KieuKy == "Q" && PeriodInfo.Nam == splitDay(tuNgay)[2] && int.Parse(PeriodInfo.Quy) == int.Parse(qByNamTC[0]))
                                sumDoanhThuTinhThue += doanhthutinhthue;
                        }
                    }
                }
                sViewToKhai.Cells[rowCellCt24ToKhai.CellTemplate.RowIndex - 1, rowCellCt24ToKhai.CellTemplate.ColIndex - 1].Value = sumDoanhThuTinhThue;
                // These two run only after the new value is in the cell, and both are skipped if
                // anything earlier throws.
                TinhChiTieu25_TK(sViewToKhai.FpSpread, _ToKhaiInfo);
                TinhChiTieu26_TK(sViewToKhai.FpSpread);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles only F6. It passes idxRow minus one and the index of column "F" to the handler
        /// for sheet 1 or sheet 2, and does nothing for other sheets. There is no catch here, so a
        /// handler's exception reaches the caller.
        /// </summary>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e, Keys keyData)
        {
            if (keyData == Keys.F6)
            {
                idxRow--;
                int iColSTT = HTKKFile.ColumnLettersToIndex("F");
                if (idxSheet == 1)
                    KeyPressF6_Pl01_1(winFpSpread, ToKhaiInfo, idxSheet, idxRow, iColSTT, e, keyData);

                if (idxSheet == 2)
                    KeyPressF6_Pl01_2(winFpSpread, ToKhaiInfo, idxSheet, idxRow, iColSTT, e, keyData);
            }
        }
    }
}
