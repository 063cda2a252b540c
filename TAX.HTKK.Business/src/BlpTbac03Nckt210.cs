/*
 * Backs a spreadsheet form on sheet 0 of a FarPoint FpSpread. The form has a table of receipt rows
 * (code, name, form symbol, series, from/to numbers, quantity), a notice time in row 8, and
 * signer, preparer, signing-date and method cells. GetDMBienLaiPhi loads a catalogue from XML into
 * dicBLP and dicBLPTmp. CellEditchange_0, Validate_0 and FinishImportXML look codes up in that
 * catalogue, so it must be loaded before they run. AutoBindData_0 and CellChange_0 fill and
 * normalise cells, work out quantities and rebuild a timestamp in cell O_9. Validate_0 marks bad
 * cells pink and colours tab 0, and isValidDuLieuTK then adds warnings from other sheets. The
 * notice date is also written to GeneralFunctions.dicVar under "NgayTB03BLP" by AutoBindData_0,
 * CellChange_0 and Validate_0.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class BlpTbac03Nckt210
    {
        /// <summary>
        /// Maps each catalogue code to itself; it is the value GetDMBienLaiPhi returns. Once it is
        /// non-empty, it also tells GetDMBienLaiPhi that the catalogue is already loaded.
        /// </summary>
        private Dictionary<string, string> dicBLPTmp = new Dictionary<string, string>();
        /// <summary>
        /// Maps each catalogue code to every "###"-separated part of its XML item. Part [2] is
        /// compared with the receipt name, and part [0] is passed to CheckMauSoBLP.
        /// </summary>
        private Dictionary<string, string[]> dicBLP = new Dictionary<string, string[]>();

        /// <summary>
        /// Static cells are found by matching these strings against HTKKCMCCellInfo.Path.
        /// Validate_0 needs the cell for pathNgayKy to exist; the signer and preparer cells are
        /// checked only when they are found.
        /// </summary>
        private string pathNguoiKy = "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/nguoiKy";
        private string pathNgayKy = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayKy";
        private string pathNguoiLapBieu = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiLapBieu";

        /// <summary>
        /// Each call parses the cell id again. Element [0] is used as the column and element [1] as
        /// the row, as in Cells[id[1], id[0]].
        /// </summary>
        private int[] CellId_KinhGui { get { return GeneralFunctions.ArrayCellId("J_2"); } }
        private int[] CellId_PhuongPhapHuy { get { return GeneralFunctions.ArrayCellId("K_6"); } }
        private int[] CellId_ThoiGianTB_Gio { get { return GeneralFunctions.ArrayCellId("L_8"); } }
        private int[] CellId_ThoiGianTB_Phut { get { return GeneralFunctions.ArrayCellId("N_8"); } }
        private int[] CellId_ThoiGianTB_Ngay { get { return GeneralFunctions.ArrayCellId("O_8"); } }

        /// <summary>
        /// Each column property subtracts 1 from ColumnLettersToIndex, so the result indexes
        /// sView.Cells directly. Handlers compare it with their iCol - 1.
        /// </summary>
        private int idxCol_MaBienLai
        {
            get { return HTKKFile.ColumnLettersToIndex("C") - 1; }
        }
        /// <summary>
        /// Hidden copy of the receipt code, kept in step with column C by CellEditchange_0.
        /// </summary>
        private int idxCol_MaBienLai_hide
        {
            get { return HTKKFile.ColumnLettersToIndex("AI") - 1; }
        }
        private int idxCol_TenBienLai
        {
            get { return HTKKFile.ColumnLettersToIndex("E") - 1; }
        }
        private int idxCol_KyHieuMau
        {
            get { return HTKKFile.ColumnLettersToIndex("O") - 1; }
        }
        private int idxCol_KyHieuBL
        {
            get { return HTKKFile.ColumnLettersToIndex("S") - 1; }
        }
        private int idxCol_TuSo
        {
            get { return HTKKFile.ColumnLettersToIndex("V") - 1; }
        }
        private int idxCol_DenSo
        {
            get { return HTKKFile.ColumnLettersToIndex("Y") - 1; }
        }

        /// <summary>
        /// Quantity column, written by CellChange_0 from the from/to numbers.
        /// </summary>
        private int idxCol_SoLuong
        {
            get { return HTKKFile.ColumnLettersToIndex("AA") - 1; }
        }

        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs when the sheet is bound. It fills the row-8 time with the current time if every
        /// part is blank, builds the O_9 timestamp, publishes the notice date, and fills the
        /// recipient on new declarations.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                /*
             * Ngay ky, gio ky
             * Neu gio rong hoac 0
            va phut rong hoac 0
            va ngay rong thi gan lai bang thoi gian he thong
            */
                int iColGio = HTKKFile.ColumnLettersToIndex("L");
                int iColPhut = HTKKFile.ColumnLettersToIndex("N");
                int iColNgay = HTKKFile.ColumnLettersToIndex("O");
                int iRowNgayKy = 8;

                // The fill happens only when all three parts look unset. For example, hour "0",
                // minute blank and date blank are all replaced. Hour "9" with a blank date leaves
                // every cell untouched.
                if ((HTKKFormater.isNullString(sView.Cells[iRowNgayKy - 1, iColGio - 1].Text)
                    || sView.Cells[iRowNgayKy - 1, iColGio - 1].Text == "0") && (HTKKFormater.isNullString(sView.Cells[iRowNgayKy - 1, iColPhut - 1].Text)
                    || sView.Cells[iRowNgayKy - 1, iColPhut - 1].Text == "0") && HTKKFormater.isNullString(sView.Cells[iRowNgayKy - 1, iColNgay - 1].Text))
                {
                    // Writes hour and minute without padding, and the date as dd/MM/yyyy, the
                    // format the split below expects.
                    sView.Cells[iRowNgayKy - 1, iColGio - 1].Text = DateTime.Now.Hour.ToString();
                    sView.Cells[iRowNgayKy - 1, iColPhut - 1].Text = DateTime.Now.Minute.ToString();
                    sView.Cells[iRowNgayKy - 1, iColNgay - 1].Text = DateTime.Now.Date.ToString("dd/MM/yyyy");
                    int idxCol_Gio10 = HTKKFile.ColumnLettersToIndex("L");
                    int idxCol_Phut10 = HTKKFile.ColumnLettersToIndex("N");
                    int idxCol_Ngay10 = HTKKFile.ColumnLettersToIndex("O");
                    string strDataNgayKy = sView.Cells[iRowNgayKy - 1, idxCol_Ngay10 - 1].Text;
                    string strDataGio10 = sView.Cells[iRowNgayKy - 1, idxCol_Gio10 - 1].Text;
                    string strDataPhut10 = sView.Cells[iRowNgayKy - 1, idxCol_Phut10 - 1].Text;
                    // Seconds are always "00" because the sheet has no seconds cell.
                    string strGiayTemp10 = "00";
                    if (strDataNgayKy.IndexOf("/") > 0 && !HTKKFormater.isNullString(strDataGio10) && !HTKKFormater.isNullString(strDataPhut10))
                    {
                        string[] _NgayKy = strDataNgayKy.Split('/');
                        // Reverses the dd/MM/yyyy parts into year-month-day. It then appends "T",
                        // hour, minute and seconds, each passed through GetStrByLengh with length
                        // 2, and a trailing "Z". The date must contain "/" after its first
                        // character, or O_9 is cleared.
                        sView.Cells[GeneralFunctions.ArrayCellId("O_9")[1], GeneralFunctions.ArrayCellId("O_9")[0]].Text = _NgayKy[2] + "-" + _NgayKy[1] + "-" + _NgayKy[0] + "T" + GeneralFunctions.GetStrByLengh(strDataGio10, 2) + ":" + GeneralFunctions.GetStrByLengh(strDataPhut10, 2) + ":" + GeneralFunctions.GetStrByLengh(strGiayTemp10, 2) + "Z";
                    }
                    else
                        sView.Cells[GeneralFunctions.ArrayCellId("O_9")[1], GeneralFunctions.ArrayCellId("O_9")[0]].Text = "";
                }

                HTKKCMCCellInfo cot = sheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals(pathNgayKy);
                });
                //Get thong tin phan minh chung
                string strNgayTB = sView.Cells[CellId_ThoiGianTB_Ngay[1], CellId_ThoiGianTB_Ngay[0]].Text.Trim();
                // Other code reads the notice date under the key "NgayTB03BLP". The key must match
                // the one written in CellChange_0 and Validate_0.
                HTKKFile.AddOrUpdateDicStr(GeneralFunctions.dicVar, "NgayTB03BLP", strNgayTB);

                // Only new declarations get the recipient name from TTinChung.tenCQTNoiNop. Sheets
                // read from a data file keep the value they were loaded with.
                if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile)
                {
                    //Kinh gui
                    sView.Cells[CellId_KinhGui[1], CellId_KinhGui[0]].Text = TTinChung.tenCQTNoiNop;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// idxRow and idxCol are zero-based here, unlike in CellEditchange_0 and CellChange_0. The
        /// method always returns false.
        /// </summary>
        public bool KeyPress(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, Int32 idxSheet, Int32 idxRow, Int32 idxCol, KeyPressEventArgs e)
        {
            try
            {
                if (idxSheet == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo tb = sheetInfo.Tables[0];
                    // The table spans RowsValues.Count rows starting at the template start row,
                    // shifted by 1 to match the zero-based idxRow.
                    int iTempBL_ROW_START = tb.Location.DataLocationTemplateRowStart - 1;
                    int iTempBL_ROW_END = iTempBL_ROW_START + tb.RowsValues.Count - 1;
                    if (idxRow >= iTempBL_ROW_START && idxRow <= iTempBL_ROW_END)
                    {
                        // Only the from-number and to-number columns of table rows pass the key
                        // press to CompareKeycode. Every other cell and sheet is left alone.
                        if (idxCol == idxCol_TuSo || idxCol == idxCol_DenSo)
                        {
                            GeneralFunctions.CompareKeycode(e, 1);
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// iRow and iCol are one-based, so each cell access subtracts 1. Only edits to the code
        /// column in the table change anything.
        /// </summary>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Int64 iRow, Int64 iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tb = sheetInfo.Tables[0];
                // The bounds stay one-based here because they are compared with the one-based
                // iRow.
                int iTempBL_ROW_START = tb.Location.DataLocationTemplateRowStart;
                int iTempBL_ROW_END = iTempBL_ROW_START + tb.RowsValues.Count - 1;
                //Table pro_12
                if (iRow >= iTempBL_ROW_START && iRow <= iTempBL_ROW_END)
                {
                    //Ma bien lai
                    if (iCol - 1 == idxCol_MaBienLai)
                    {
                        // Clearing the code also clears its hidden copy, the name and the form
                        // symbol, so no stale catalogue data stays on the row.
                        string strMaBienLai = sView.Cells[(int)iRow - 1, idxCol_MaBienLai].Text;
                        if (HTKKFormater.isNullString(strMaBienLai))
                        {
                            sView.Cells[(int)iRow - 1, idxCol_MaBienLai_hide].ResetValue();
                            sView.Cells[(int)iRow - 1, idxCol_TenBienLai].ResetValue();
                            sView.Cells[(int)iRow - 1, idxCol_KyHieuMau].ResetValue();
                        }
                        else
                        {
                            // The hidden column AI mirrors the visible code.
                            sView.Cells[(int)iRow - 1, idxCol_MaBienLai_hide].Text = strMaBienLai;
                            // Expects the code to be a key of dicBLP, loaded earlier by
                            // GetDMBienLaiPhi. Otherwise the lookup throws, and the catch logs and
                            // rethrows.
                            sView.Cells[(int)iRow - 1, idxCol_TenBienLai].Text = dicBLP[strMaBienLai][2];
                            // The form symbol column starts out as the code itself. CellChange_0
                            // uppercases it once it is edited.
                            sView.Cells[(int)iRow - 1, idxCol_KyHieuMau].Text = strMaBienLai;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void LeaveCell_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, long iRow, long iCol, long iNewRow, long iNewCol)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// iRow and iCol are one-based. Table edits are normalised per column, and edits to the
        /// row-8 time cells rebuild the O_9 timestamp and the published notice date.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tb = sheetInfo.Tables[0];
                // The bounds are zero-based, matching iRow - 1 in the test below.
                int iTempBL_ROW_START = tb.Location.DataLocationTemplateRowStart - 1;
                int iTempBL_ROW_END = iTempBL_ROW_START + tb.RowsValues.Count - 1;
                if (iRow - 1 >= iTempBL_ROW_START && iRow - 1 <= iTempBL_ROW_END)
                {
                    //Ky hieu bien lai
                    if (iCol - 1 == idxCol_KyHieuBL)
                    {
                        // The series column is rewritten through FormatKyHieuBLP every time it
                        // changes.
                        string strKHBL = sView.Cells[(int)iRow - 1, idxCol_KyHieuBL].Text;
                        sView.Cells[(int)iRow - 1, idxCol_KyHieuBL].Text = GeneralFunctions.FormatKyHieuBLP(strKHBL);
                    }
                    else if (iCol - 1 == idxCol_KyHieuMau)
                    {
                        // The form symbol is uppercased in place. Because the handler writes back
                        // to the same cell, the second change event sees text that is already
                        // uppercase.
                        string strKHBL = sView.Cells[(int)iRow - 1, idxCol_KyHieuMau].Text;
                        sView.Cells[(int)iRow - 1, idxCol_KyHieuMau].Text = strKHBL.ToUpper();
                    }
                    else if (iCol - 1 == idxCol_TuSo || iCol - 1 == idxCol_DenSo)
                    {
                        // Only the edited number cell is reformatted with FormatSoHD. The quantity
                        // is then worked out from the values now in both columns.
                        string strSoHDTu = sView.Cells[((int)iRow - 1), (int)iCol - 1].Text;
                        if (!HTKKFormater.isNullString(strSoHDTu))
                        {
                            sView.Cells[((int)iRow - 1), (int)iCol - 1].Text = GeneralFunctions.FormatSoHD(strSoHDTu);
                        }
                        string strTuSo = sView.Cells[(int)iRow - 1, idxCol_TuSo].Text;
                        string strDenSo = sView.Cells[(int)iRow - 1, idxCol_DenSo].Text;

                        //So luong = so đến so - so tu + 1
                        if (!HTKKFormater.isNullString(strTuSo) && !HTKKFormater.isNullString(strDenSo))
                        {
                            // Quantity is to - from + 1. For example, from 101 to 150 gives 50.
                            // When from is 0, the to value is used as is: from 0 to 25 gives 25.
                            // Both 0 gives 0.
                            double dTuSo = ConvertHelpers.ConvertToDouble(strTuSo);
                            double dDenSo = ConvertHelpers.ConvertToDouble(strDenSo);
                            // Removes any formula in the quantity cell, so the plain value set
                            // next is what the cell shows.
                            sView.Cells[(int)iRow - 1, idxCol_SoLuong].ResetFormula();
                            // When only one of the two numbers is filled, neither branch runs and
                            // the quantity keeps its previous value.
                            if (dTuSo == 0 && dDenSo == 0)
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].Value = 0;
                            else if (dTuSo == 0 && dDenSo != 0)
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].Value = dDenSo;
                            else
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].Value = dDenSo - dTuSo + 1;
                        }
                        else if (HTKKFormater.isNullString(strTuSo) && HTKKFormater.isNullString(strDenSo))
                            sView.Cells[(int)iRow - 1, idxCol_SoLuong].ResetValue();
                    }
                }

                SheetView spd = winFpSpread.Sheets[0];
                int iColGio = HTKKFile.ColumnLettersToIndex("L");
                int iColPhut = HTKKFile.ColumnLettersToIndex("N");
                int iColNgay = HTKKFile.ColumnLettersToIndex("O");
                int iRowNgayKy = 8;
                // Row 8 is one-based here. The test fires only for the hour (L), minute (N) or
                // date (O) cell.
                if ((int)iRow == iRowNgayKy && ((int)iCol == iColGio || (int)iCol == iColPhut || (int)iCol == iColNgay))
                {
                    int idxCol_Gio10 = HTKKFile.ColumnLettersToIndex("L");
                    int idxCol_Phut10 = HTKKFile.ColumnLettersToIndex("N");
                    int idxCol_Ngay10 = HTKKFile.ColumnLettersToIndex("O");
                    string strDataNgayKy = spd.Cells[iRowNgayKy - 1, idxCol_Ngay10 - 1].Text;
                    string strDataGio10 = spd.Cells[iRowNgayKy - 1, idxCol_Gio10 - 1].Text;
                    string strDataPhut10 = spd.Cells[iRowNgayKy - 1, idxCol_Phut10 - 1].Text;
                    string strGiayTemp10 = "00";
                    // A blank hour or minute is treated as "0", so a date on its own still gives a
                    // timestamp.
                    if (HTKKFormater.isNullString(strDataGio10))
                        strDataGio10 = "0";
                    if (HTKKFormater.isNullString(strDataPhut10))
                        strDataPhut10 = "0";
                    // With no date, the method returns at once. O_9 keeps its old text and
                    // "NgayTB03BLP" is not refreshed.
                    if (HTKKFormater.isNullString(strDataNgayKy))
                        return;

                    // Builds the O_9 timestamp the same way as AutoBindData_0. A date without "/"
                    // after its first character clears O_9.
                    if (strDataNgayKy.IndexOf("/") > 0 && !HTKKFormater.isNullString(strDataGio10) && !HTKKFormater.isNullString(strDataPhut10))
                    {
                        string[] _NgayKy = strDataNgayKy.Split('/');
                        spd.Cells[GeneralFunctions.ArrayCellId("O_9")[1], GeneralFunctions.ArrayCellId("O_9")[0]].Text = _NgayKy[2] + "-" + _NgayKy[1] + "-" + _NgayKy[0] + "T" + GeneralFunctions.GetStrByLengh(strDataGio10, 2) + ":" + GeneralFunctions.GetStrByLengh(strDataPhut10, 2) + ":" + GeneralFunctions.GetStrByLengh(strGiayTemp10, 2) + "Z";
                    }
                    else
                        spd.Cells[GeneralFunctions.ArrayCellId("O_9")[1], GeneralFunctions.ArrayCellId("O_9")[0]].Text = "";

                    HTKKCMCCellInfo cot = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                    {
                        return cell.Path.Equals(pathNgayKy);
                    });

                    // Publishes the trimmed notice-date cell under the same dictionary key used by
                    // AutoBindData_0 and Validate_0.
                    string strNgayTB = spd.Cells[CellId_ThoiGianTB_Ngay[1], CellId_ThoiGianTB_Ngay[0]].Text.Trim();
                    HTKKFile.AddOrUpdateDicStr(GeneralFunctions.dicVar, "NgayTB03BLP", strNgayTB);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validates sheet 0, then turns pink any tab whose entry in levelWarning is 2. This runs
        /// after Validate_0, so that method can recolor tab 0 before other sheets' warnings
        /// are applied.
        /// </summary>
        public void isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 sets tab 0 to pink, yellow or white before the loop below runs.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                /*Bo sung*Xu ly tren tung sheet, neu dung return 2 se tinh ra mau tren tab
                 * Neu return 0 thi khong xu ly de neu sheet khac tra ve 2 thi khong danh dau len Tab
                 * Giai quyet tinh huong truong hop file dieu chinh them ve sau
                 */
                int sheetNumber;
                int levelWarningSheet;
                // The loop can only turn a tab pink. A tab whose entry is not 2 keeps whatever
                // colour it already has, including one just set by Validate_0.
                foreach (KeyValuePair<int, int> entry in levelWarning)
                {
                    sheetNumber = entry.Key;
                    levelWarningSheet = entry.Value;
                    if ((levelWarningSheet == 2) && (winFpSpread.TabStrip[sheetNumber].BackColor != Color.Pink))
                        winFpSpread.TabStrip[sheetNumber].BackColor = Color.Pink;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks every table row and each fixed header cell. Each bad cell is marked pink with a
        /// message read from the sheet, and each good one is cleared. Any failure makes tab 0 pink;
        /// otherwise tab 0 turns white.
        /// </summary>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                //To khai bao
                SheetView spd = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // Raised to 2 by any failed check. The tab colour is chosen from it at the end.
                int toKhaiBao = 0;

                //Lay message
                string msgRow = HTKKFile.GetMessage(spd, GeneralFunctions.ArrayCellId("E_14"));
                string msgRow2 = HTKKFile.GetMessage(spd, GeneralFunctions.ArrayCellId("E_15"));
                string msgRow3 = HTKKFile.GetMessage(spd, GeneralFunctions.ArrayCellId("E_16"));
                string msgRow4 = HTKKFile.GetMessage(spd, GeneralFunctions.ArrayCellId("E_17"));

                string msgCol = HTKKFile.GetMessage(spd, GeneralFunctions.ArrayCellId("E_18"));
                string msgCol2 = HTKKFile.GetMessage(spd, GeneralFunctions.ArrayCellId("E_19"));

                string msgValid = HTKKFile.GetMessage(spd, GeneralFunctions.ArrayCellId("E_20"));
                string msgValid2 = HTKKFile.GetMessage(spd, GeneralFunctions.ArrayCellId("E_21"));
                string msgValid3 = HTKKFile.GetMessage(spd, GeneralFunctions.ArrayCellId("E_22"));
                string msgValid4 = HTKKFile.GetMessage(spd, GeneralFunctions.ArrayCellId("E_23"));
                string msgValid5 = HTKKFile.GetMessage(spd, GeneralFunctions.ArrayCellId("E_27"));
                string msgValid6 = HTKKFile.GetMessage(spd, GeneralFunctions.ArrayCellId("E_28"));
                string msgValid7 = HTKKFile.GetMessage(spd, GeneralFunctions.ArrayCellId("E_29"));

                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                //Tâng chung; template_start -1 => Valid sai dong
                int hStartPos = tableInfo.Location.DataLocationTemplateRowStart - 1;

                HTKKCMCRowInfo rCellInfo = tableInfo.RowsInfo;

                // arrReturn holds row numbers, each compared below with the zero-based row
                // hStartPos + i, for rows that checkTrung reports over the number columns V and Y
                // with B, E, O and S.
                string[] arrReturn = GeneralFunctions.checkTrung(winFpSpread, hStartPos, "V", "Y", "B", "E", "O", "S", "", false, 1);
                // Only the first six slots are filled per row. The array is sized to the row
                // template's cell count for HaveToValidateRow.
                string[] strValue = new string[rCellInfo.Cells.Count];

                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // Slot order is code, name, form symbol, series, from number, to number; the
                    // checks below rely on these slots.
                    strValue[0] = spd.Cells[hStartPos + i, idxCol_MaBienLai].Text.Trim();
                    strValue[1] = spd.Cells[hStartPos + i, idxCol_TenBienLai].Text.Trim();
                    strValue[2] = spd.Cells[hStartPos + i, idxCol_KyHieuMau].Text.Trim();
                    strValue[3] = spd.Cells[hStartPos + i, idxCol_KyHieuBL].Text.Trim();
                    strValue[4] = spd.Cells[hStartPos + i, idxCol_TuSo].Text.Trim();
                    strValue[5] = spd.Cells[hStartPos + i, idxCol_DenSo].Text.Trim();

                    // Rows that HaveToValidateRow rejects only have their old marks cleared, so
                    // blank template rows never show errors.
                    bool isNewRow = GeneralFunctions.HaveToValidateRow(rCellInfo, strValue);
                    if (!isNewRow)
                    {
                        HTKKFile.RemoveValidate(spd, hStartPos + i, idxCol_MaBienLai, false);
                        HTKKFile.RemoveValidate(spd, hStartPos + i, idxCol_KyHieuMau, false);
                        HTKKFile.RemoveValidate(spd, hStartPos + i, idxCol_TuSo, false);
                        HTKKFile.RemoveValidate(spd, hStartPos + i, idxCol_DenSo, false);
                        HTKKFile.RemoveValidate(spd, hStartPos + i, idxCol_TenBienLai, false);
                        HTKKFile.RemoveValidate(spd, hStartPos + i, idxCol_KyHieuBL, false);
                    }
                    else
                    {
                        // Marks are cleared first so each pass shows only the current errors. The
                        // series column may be cleared again later.
                        HTKKFile.RemoveValidate(spd, hStartPos + i, idxCol_MaBienLai, false);
                        HTKKFile.RemoveValidate(spd, hStartPos + i, idxCol_KyHieuMau, false);
                        HTKKFile.RemoveValidate(spd, hStartPos + i, idxCol_TuSo, false);
                        HTKKFile.RemoveValidate(spd, hStartPos + i, idxCol_DenSo, false);
                        HTKKFile.RemoveValidate(spd, hStartPos + i, idxCol_TenBienLai, false);
                        HTKKFile.RemoveValidate(spd, hStartPos + i, idxCol_KyHieuBL, false);
                        //CAC CHI TIEU USERINPUT
                        if (HTKKFormater.isNullString(strValue[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(spd, hStartPos + i, idxCol_MaBienLai, msgValid, 0);
                            toKhaiBao = 2;
                        }
                        //CAC CHI TIEU USERINPUT
                        if (HTKKFormater.isNullString(strValue[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(spd, hStartPos + i, idxCol_TenBienLai, msgValid, 0);
                            toKhaiBao = 2;
                        }
                        //CAC CHI TIEU USERINPUT
                        if (HTKKFormater.isNullString(strValue[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(spd, hStartPos + i, idxCol_KyHieuMau, msgValid, 0);
                            toKhaiBao = 2;
                        }
                        else
                        {
                            // The catalogue's part [0] for the code is passed to CheckMauSoBLP, or
                            // "" when the code is blank. A code missing from dicBLP makes the
                            // lookup throw.
                            string _strMa = HTKKFormater.isNullString(strValue[0]) ? "" : dicBLP[strValue[0]][0];
                            // A result of "1" marks the symbol with msgRow. "2" and any other
                            // result lead to series checks that differ only in the case where the
                            // series ends in something other than "E".
                            string _strMauSoBLP = GeneralFunctions.CheckMauSoBLP(strValue[2], _strMa, strValue[0]);
                            if (_strMauSoBLP.Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(spd, hStartPos + i, idxCol_KyHieuMau, msgRow, 0);
                                toKhaiBao = 2;
                            }
                            else if (_strMauSoBLP.Equals("2"))
                            {
                                // An empty series is skipped here; the required-field check for
                                // the series below reports it.
                                if (strValue[3].Length > 0)
                                {
                                    // A series ending in "E" is passed to CheckSoLienBLPDT, and a
                                    // result of "3" marks the symbol with msgValid7. A series with
                                    // any other last character gets msgRow3.
                                    if (strValue[3].Substring(strValue[3].Length - 1).Equals("E"))
                                    {
                                        if (GeneralFunctions.CheckSoLienBLPDT(strValue[2], strValue[0], strValue[3]).Equals("3"))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(spd, hStartPos + i, idxCol_KyHieuMau, msgValid7, 0);
                                            toKhaiBao = 2;
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(spd, hStartPos + i, idxCol_KyHieuMau, msgRow3, 0);
                                        toKhaiBao = 2;
                                    }
                                }
                            }
                            else
                            {
                                // In this branch, only a series ending in "E" is checked. Any
                                // other ending passes.
                                if (strValue[3].Length > 0)
                                {
                                    if (strValue[3].Substring(strValue[3].Length - 1).Equals("E"))
                                    {
                                        if (GeneralFunctions.CheckSoLienBLPDT(strValue[2], strValue[0], strValue[3]).Equals("3"))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(spd, hStartPos + i, idxCol_KyHieuMau, msgValid7, 0);
                                            toKhaiBao = 2;
                                        }
                                    }
                                }
                            }
                        }
                        //CAC CHI TIEU USERINPUT
                        if (HTKKFormater.isNullString(strValue[3]))
                        {
                            HTKKFile.SetNodeBackGroundPink(spd, hStartPos + i, idxCol_KyHieuBL, msgValid, 0);
                            toKhaiBao = 2;
                        }
                        else
                        {
                            // kyKKhai must be in dd/MM/yyyy, or ParseExact throws and the catch
                            // logs and rethrows. The flag tells CheckSoBLP whether the period is
                            // on or after a fixed cutoff.
                            string _checkBLP = GeneralFunctions.CheckSoBLP(strValue[3], strValue[0], (DateTime.ParseExact(PeriodInfo.kyKKhai, "dd/MM/yyyy", CultureInfo.InvariantCulture) >= new DateTime(2017, 1, 1)));
                            // A blank result, "1" or "2" all mean the series is rejected with
                            // msgRow2.
                            if (HTKKFormater.isNullString(_checkBLP) || _checkBLP.Equals("1") || _checkBLP.Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(spd, hStartPos + i, idxCol_KyHieuBL, msgRow2, 0);
                                toKhaiBao = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(spd, hStartPos + i, idxCol_KyHieuBL, false);

                        }

                        // Set when a from/to error is shown, so the duplicate check below does not
                        // put a second message over it.
                        bool needValid = false;
                        //CAC CHI TIEU USERINPUT
                        if (HTKKFormater.isNullString(strValue[4]) && HTKKFormater.isNullString(strValue[5]))
                        {
                            HTKKFile.SetNodeBackGroundPink(spd, hStartPos + i, idxCol_TuSo, msgValid, 0);
                            HTKKFile.SetNodeBackGroundPink(spd, hStartPos + i, idxCol_DenSo, msgValid, 0);
                            toKhaiBao = 2;
                            needValid = true;
                        }
                        else
                        {
                            // With one number blank, only that cell is marked and the other is
                            // cleared.
                            if (HTKKFormater.isNullString(strValue[4]))
                            {
                                HTKKFile.SetNodeBackGroundPink(spd, hStartPos + i, idxCol_TuSo, msgValid, 0);
                                HTKKFile.RemoveValidate(spd, hStartPos + i, idxCol_DenSo, false);
                                toKhaiBao = 2;
                                needValid = true;
                            }
                            else if (HTKKFormater.isNullString(strValue[5]))
                            {
                                HTKKFile.RemoveValidate(spd, hStartPos + i, idxCol_TuSo, false);
                                HTKKFile.SetNodeBackGroundPink(spd, hStartPos + i, idxCol_DenSo, msgValid, 0);
                                toKhaiBao = 2;
                                needValid = true;
                            }
                            else
                            {
                                // A reversed range, such as from 200 to 150, marks both cells with
                                // msgCol2. Equal numbers pass.
                                double iGiaTriTuSo = ConvertHelpers.ConvertToDouble(strValue[4]);
                                double iGiaTriDenSo = ConvertHelpers.ConvertToDouble(strValue[5]);
                                //Kiem tra tu so den so
                                if (iGiaTriTuSo > iGiaTriDenSo)
                                {
                                    HTKKFile.SetNodeBackGroundPink(spd, hStartPos + i, idxCol_TuSo, msgCol2, 0);
                                    HTKKFile.SetNodeBackGroundPink(spd, hStartPos + i, idxCol_DenSo, msgCol2, 0);
                                    toKhaiBao = 2;
                                    needValid = true;
                                }
                            }
                        }

                        //Kiem tra bien lai trung nhau
                        if (!needValid && arrReturn != null && arrReturn.Length > 1)
                        {
                            // A row listed in arrReturn gets msgRow4 on both number cells. This is
                            // only checked when checkTrung returned more than one entry.
                            for (int j = 0; j < arrReturn.Length; j++)
                            {
                                if ((hStartPos + i) == ConvertHelpers.ConvertToInt(arrReturn[j], 0))
                                {
                                    HTKKFile.SetNodeBackGroundPink(spd, hStartPos + i, idxCol_TuSo, msgRow4, 0);
                                    HTKKFile.SetNodeBackGroundPink(spd, hStartPos + i, idxCol_DenSo, msgRow4, 0);
                                    toKhaiBao = 2;
                                }
                            }
                        }
                    }
                }



                //Chỉ tiêu ngày ký
                HTKKCMCCellInfo cota = sheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals(pathNgayKy);
                });
                // The notice date comes from cell O_8. The signing date comes from the cell whose
                // template matches pathNgayKy; its one-based indexes are shifted down by 1.
                string strNgayTB = spd.Cells[CellId_ThoiGianTB_Ngay[1], CellId_ThoiGianTB_Ngay[0]].Text.Trim();
                string strNgayKy = spd.Cells[cota.CellTemplate.RowIndex - 1, cota.CellTemplate.ColIndex - 1].Text.Trim();
                // Lower bound for the notice date. An earlier date is rejected with msgValid5.
                DateTime iDate = new DateTime(2011, 1, 1);
                DateTime NgayTB;
                // Stays true unless the notice date passes every check. The signing-date
                // comparison with it runs only when it is false.
                bool isInvalidNgayTB = true;
                if (HTKKFormater.isNullString(strNgayTB))
                {
                    HTKKFile.SetNodeBackGroundPink(spd, CellId_ThoiGianTB_Ngay[1], CellId_ThoiGianTB_Ngay[0], msgValid, 0); //Hiển thị thông báo lỗi & to màu chỗ thiếu
                    toKhaiBao = 2;
                }
                else
                {
                    ///check định dạng ngày hợp lệ
                    bool result = HTKKFormater.IsDateTime(strNgayTB, "dd/MM/yyyy", out NgayTB);
                    // A text that does not parse as dd/MM/yyyy gets the shared message "0403"
                    // rather than one read from the sheet.
                    if (!result)
                    {
                        HTKKFile.SetNodeBackGroundPink(spd, CellId_ThoiGianTB_Ngay[1], CellId_ThoiGianTB_Ngay[0], HTKKFile.GetMessage("0403"), 0);
                        toKhaiBao = 2;
                    }
                    else if (DateTime.Compare(NgayTB, iDate) < 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(spd, CellId_ThoiGianTB_Ngay[1], CellId_ThoiGianTB_Ngay[0], msgValid5, 0);
                        toKhaiBao = 2;
                    }
                    else if (DateTime.Compare(NgayTB, DateTime.Now) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(spd, CellId_ThoiGianTB_Ngay[1], CellId_ThoiGianTB_Ngay[0], msgValid2, 0);
                        toKhaiBao = 2;
                    }
                    else
                    {
                        // Passing needs a parsed date that is not before the lower bound and not
                        // after the current moment; a date with no time parses as midnight, so
                        // today passes.
                        HTKKFile.RemoveValidate(spd, CellId_ThoiGianTB_Ngay[1], CellId_ThoiGianTB_Ngay[0], false);
                        isInvalidNgayTB = false;
                    }
                }

                //Kiem tra ngay ky
                if (HTKKFormater.isNullString(strNgayKy))
                {
                    // A blank signing date is marked with the generic required-field message.
                    HTKKFile.SetNodeBackGroundPink(spd, cota.CellTemplate.RowIndex - 1, cota.CellTemplate.ColIndex - 1, msgValid, 0);
                    toKhaiBao = 2;
                }
                else
                {
                    DateTime ngayKy;
                    // The signing date must be a valid date. It must not be in the
                    // future or before a valid notice date.
                    bool isNgayKy = HTKKFormater.IsDateTime(strNgayKy, "dd/MM/yyyy", out ngayKy);

                    // The checks run in order: parse, then not in the future (msgValid3), then not
                    // before the notice date (msgValid6). Only the first failure is shown.
                    if (!isNgayKy)
                    {
                        HTKKFile.SetNodeBackGroundPink(spd, cota.CellTemplate.RowIndex - 1, cota.CellTemplate.ColIndex - 1, HTKKFile.GetMessage("0403"), 0);
                        toKhaiBao = 2;
                    }
                    else if (DateTime.Compare(ngayKy, DateTime.Now) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(spd, cota.CellTemplate.RowIndex - 1, cota.CellTemplate.ColIndex - 1, msgValid3, 0);
                        toKhaiBao = 2;
                    }
                    else
                    {
                        // When the notice date is invalid, the signing date is cleared without
                        // comparing, so only the notice cell shows an error.
                        if (!isInvalidNgayTB)
                        {
                            // Parses the notice date again because NgayTB was last assigned in the
                            // branch above. The result is ignored, since this path runs only after
                            // that parse succeeded.
                            HTKKFormater.IsDateTime(strNgayTB, "dd/MM/yyyy", out NgayTB);
                            if (DateTime.Compare(ngayKy, NgayTB) < 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(spd, cota.CellTemplate.RowIndex - 1, cota.CellTemplate.ColIndex - 1, msgValid6, 0);
                                toKhaiBao = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(spd, cota.CellTemplate.RowIndex - 1, cota.CellTemplate.ColIndex - 1, false);
                        }
                        else
                            HTKKFile.RemoveValidate(spd, cota.CellTemplate.RowIndex - 1, cota.CellTemplate.ColIndex - 1, false);
                    }
                }

                //Kiem tra nguoi ky
                HTKKCMCCellInfo cMST = sheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals(pathNguoiKy);
                });
                // The signer cell is required only when the sheet defines a static cell at
                // pathNguoiKy.
                if (cMST != null)
                {

                    string _MST = spd.Cells[cMST.CellTemplate.RowIndex - 1, cMST.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(_MST))
                    {
                        HTKKFile.SetNodeBackGroundPink(spd, cMST.CellTemplate.RowIndex - 1, cMST.CellTemplate.ColIndex - 1, msgValid, 0);
                        toKhaiBao = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(spd, cMST.CellTemplate.RowIndex - 1, cMST.CellTemplate.ColIndex - 1, false);

                }
                //Kiem tra nguoi lap bieu khong la gia tri rong
                HTKKCMCCellInfo cNLB = sheetInfo.StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals(pathNguoiLapBieu);
                });
                // The preparer cell likewise is checked only when it exists.
                if (cNLB != null)
                {
                    string _NLB = spd.Cells[cNLB.CellTemplate.RowIndex - 1, cNLB.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(_NLB))
                    {
                        HTKKFile.SetNodeBackGroundPink(spd, cNLB.CellTemplate.RowIndex - 1, cNLB.CellTemplate.ColIndex - 1, msgValid, 0);
                        toKhaiBao = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(spd, cNLB.CellTemplate.RowIndex - 1, cNLB.CellTemplate.ColIndex - 1, false);

                }

                // The method cell K_6 must not be blank.
                string _PhuongPhap = spd.Cells[CellId_PhuongPhapHuy[1], CellId_PhuongPhapHuy[0]].Text.Trim();
                if (HTKKFormater.isNullString(_PhuongPhap))
                {
                    HTKKFile.SetNodeBackGroundPink(spd, CellId_PhuongPhapHuy[1], CellId_PhuongPhapHuy[0], msgValid, 0);
                    toKhaiBao = 2;
                }
                else
                    HTKKFile.RemoveValidate(spd, CellId_PhuongPhapHuy[1], CellId_PhuongPhapHuy[0], false);

                // Publishes the notice date even when it failed validation. The tab then turns
                // pink on any error and white otherwise.
                HTKKFile.AddOrUpdateDicStr(GeneralFunctions.dicVar, "NgayTB03BLP", strNgayTB);

                //Chang mau tab
                if (toKhaiBao == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (toKhaiBao == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// tra ve dic bien lai phi
        /// </summary>
        public Dictionary<string, string> GetDMBienLaiPhi(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Once loaded, the cached map is returned and pathFile is not read again, even if
                // a different path is passed.
                if(dicBLPTmp.Count > 0)
                {
                    return dicBLPTmp;
                }

                // Builds into local maps so the fields are replaced only after the whole file has
                // been read. A failure leaves the previous catalogue in place.
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();

                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                XmlDocument xmlDoc = new XmlDocument();
                // Setting XmlResolver to null stops XmlDocument from resolving external DTDs or
                // entities while loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(pathFile);
                XmlNodeList itemNodeList = xmlDoc.GetElementsByTagName("Item");
                foreach (XmlNode child in itemNodeList)
                {
                    // Every Item element needs a Value attribute with at least two "###"-separated
                    // parts, or an exception ends the load.
                    string strValue = child.Attributes["Value"].Value;
                    // For example, "a###b###c" gives key "b", dicTmp["b"] = "b" and dicBLP["b"] =
                    // {"a","b","c"}.
                    string[] arrKey = System.Text.RegularExpressions.Regex.Split(strValue, "###");
                    string _strValue0 = "", _strValue1 = "";
                    _strValue0 = arrKey[1];
                    _strValue1 = arrKey[1];

                    // When a key repeats, the first item wins in both maps.
                    if (!dicTmp.ContainsKey(_strValue0))
                        dicTmp.Add(_strValue0, _strValue1);
                    if (!dic.ContainsKey(_strValue0))
                        dic.Add(_strValue0, arrKey);
                }

                // dicBLP is the map CellEditchange_0, Validate_0 and FinishImportXML index into.
                dicBLP = dic;
                dicBLPTmp = dicTmp;

                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // On failure, callers get null instead of an exception, and the caches keep their
                // earlier contents.
                return null;
            }
        }

        /// <summary>
        /// Runs after an XML import. It writes catalogue codes into the code column from the
        /// imported names, then restores the row-8 date, hour and minute from the stored cancel
        /// timestamp.
        /// </summary>
        public void FinishImportXML(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                int idxCol_Gio10 = HTKKFile.ColumnLettersToIndex("L");
                int idxCol_Phut10 = HTKKFile.ColumnLettersToIndex("N");
                int idxCol_Ngay10 = HTKKFile.ColumnLettersToIndex("O");
                // Column and row of the O_9 timestamp cell, used as Cells[iTime[1], iTime[0]].
                int[] iTime = GeneralFunctions.ArrayCellId("O_9");
                SheetView spd = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int iStartRow = sheetInfo.Tables[0].Location.DataLocationTemplateRowStart;
                //Cot ma bien lai => lay ma BLP theo ten bien lai
                int idxCol_TenBienLai = HTKKFile.ColumnLettersToIndex("C");
                // Rows whose imported value [1] is blank are skipped. The others get the code of
                // the first dicBLP entry whose part [2] equals that value, or "" if none matches.
                // The local idxCol_TenBienLai used below points at column C.
                for (int i = 0; i < sheetInfo.Tables[0].RowsValues.Count; i++)
                {
                    string[] strRow = sheetInfo.Tables[0].RowsValues[i].RowValue.ToArray();
                    if (strRow == null || HTKKFormater.isNullString(strRow[1]))
                        continue;
                    //Lay ma BLP
                    string strMaBLP = "";
                    foreach (KeyValuePair<string, string[]> item in dicBLP)
                    {
                        if (item.Value.Length <= 0)
                            continue;
                        if (item.Value[2] == strRow[1])
                        {
                            strMaBLP = item.Key;
                            break;
                        }
                    }
                    // iStartRow is one-based, so iStartRow + i - 1 is the zero-based row of table
                    // row i.
                    winFpSpread.Sheets[0].Cells[iStartRow + i - 1, idxCol_TenBienLai - 1].Text = strMaBLP;
                }
                //Ngay huy bien lai
                HTKKCMCCellInfo cNgayTN = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    // The path is compared with a null guard, so static cells without a Path are
                    // skipped.
                    return cell.Path != null && cell.Path.Equals("HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayHuyBienLai");
                });

                string strValue = "";
                if (cNgayTN != null)
                    strValue = cNgayTN.Value;
                if (!HTKKFormater.isNullString(strValue))
                {
                    // The raw timestamp is copied into O_9 whether or not the split below
                    // succeeds.
                    winFpSpread.Sheets[0].Cells[iTime[1], iTime[0]].Text = strValue;
                    string _gio10 = "", _phut10 = "", _giay10 = "", _ngay10 = "";
                    // Only text containing both "T" and ":" is split. It is read as yyyy-MM-dd,
                    // then "T", then HH:mm:ss. Seconds must have at least two characters, or
                    // Substring throws.
                    if (strValue.IndexOf("T") > -1 && strValue.IndexOf(":") > -1)
                    {
                        string[] sValue = strValue.Split('T');
                        string _NgayThu = sValue[0].Replace("-", "");
                        // After the dashes are removed, the date reads yyyyMMdd. Characters 6–7
                        // give the day, 4–5 the month and 0–3 the year, which are rejoined as
                        // dd/MM/yyyy for the date cell.
                        _ngay10 = _NgayThu.Substring(6, 2) + "/" + _NgayThu.Substring(4, 2) + "/" + _NgayThu.Substring(0, 4);
                        _gio10 = sValue[1].Split(':')[0];
                        _phut10 = sValue[1].Split(':')[1];
                        _giay10 = sValue[1].Split(':')[2].Substring(0, 2);

                        // Zero-based row 7 is row 8 of the sheet, the same cells AutoBindData_0
                        // and CellChange_0 read.
                        winFpSpread.Sheets[0].Cells[7, idxCol_Ngay10 - 1].Text = _ngay10;
                        winFpSpread.Sheets[0].Cells[7, idxCol_Gio10 - 1].Text = _gio10;
                        winFpSpread.Sheets[0].Cells[7, idxCol_Phut10 - 1].Text = _phut10;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Copies one static cell value into the three period nodes under xmlNode.
        /// </summary>
        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // Looks up the static cell whose Path equals "path2". If no such cell exists,
                // reading curdate.Value throws, and the catch logs and rethrows.
                HTKKCMCCellInfo curdate = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate(HTKKCMCCellInfo cell)
                {
                    return cell.Path != null && cell.Path.Equals("path2");
                });
                // The period, its start and its end all receive the same value.
                xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhai").InnerText = curdate.Value;
                xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhaiTuNgay").InnerText = curdate.Value;
                xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/KyKKhaiThue/kyKKhaiDenNgay").InnerText = curdate.Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
