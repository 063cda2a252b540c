/*
 * Drives a single-sheet spreadsheet form whose table rows each hold a receipt code, template,
 * series, number range, copy list and note. It fills default detection date and time fields,
 * tidies cells as the user edits them, works out quantities, converts between note codes and note
 * texts, and validates the rows and the fixed cells, colouring the first tab. The constructor
 * fills dicGhiChu first and then builds the note combo from it. dicBLP stays empty until
 * GetDMBienLaiPhi loads the catalogue, and CellEditchange_0 and Validate_0 both read it
 * afterwards. isValidDuLieuTK runs Validate_0 and then reads back the tab colour that Validate_0
 * set.
 */
using System;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread.CellType;
using System.Drawing;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace TAX.HTKK.Business
{
    public class BlpBc21Nckt210
    {
        /// <summary>
        /// Each of these three properties returns a two-element array from ArrayCellId. The callers
        /// in this class always use element 1 as the row and element 0 as the column when they
        /// index sView.Cells.
        /// </summary>
        private int[] CellId_NgayPhatHien
        {
            get { return GeneralFunctions.ArrayCellId("O_8"); }
        }
        private int[] CellId_GioPhatHien
        {
            get { return GeneralFunctions.ArrayCellId("K_8"); }
        }
        private int[] CellId_PhutPhatHien
        {
            get { return GeneralFunctions.ArrayCellId("M_8"); }
        }

        /// <summary>
        /// Each idxCol_ property is recomputed on every read. Subtracting one from
        /// ColumnLettersToIndex gives the column index passed straight to sView.Cells, the same
        /// adjustment the methods below make when they write "- 1" by hand.
        /// </summary>
        private int idxCol_MaBienLai
        {
            get { return HTKKFile.ColumnLettersToIndex("C") - 1; }
        }
        /// <summary>
        /// A copy of the receipt code is kept in this column whenever CellEditchange_0 sets or
        /// clears the visible code in column C.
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
        private int idxCol_SoLuong
        {
            get { return HTKKFile.ColumnLettersToIndex("AA") - 1; }
        }
        private int idxCol_LienBienLai
        {
            get { return HTKKFile.ColumnLettersToIndex("AB") - 1; }
        }
        private int idxCol_GhiChu
        {
            get { return HTKKFile.ColumnLettersToIndex("AC") - 1; }
        }
        private int idxCol_MaGhiChu
        {
            get { return HTKKFile.ColumnLettersToIndex("AL") - 1; }
        }

        /// <summary>
        /// Shared combo cell type that AutoBindData_0 assigns to every note cell. Its items are the
        /// display texts from dicGhiChu, in that dictionary's enumeration order.
        /// </summary>
        private ComboBoxCellType cbxGhiChu;
        /// <summary>
        /// source
        /// </summary>
        private Dictionary<string, string> dicBLPTmp = new Dictionary<string, string>();

        /// <summary>
        /// Maps a receipt code to the whole "###"-split catalogue record for that code. In this
        /// class, element 0 is read as the template and element 2 as the name. It is filled only by
        /// GetDMBienLaiPhi.
        /// </summary>
        private Dictionary<string, string[]> dicBLP = new Dictionary<string, string[]>();

        /// <summary>
        /// Maps a note code ("02", "03", "04") to its display text. The text is shown in column AC
        /// and the code is kept in column AL.
        /// </summary>
        private Dictionary<string, string> dicGhiChu = new Dictionary<string, string>();
        /// <summary>
        /// These paths are compared with HTKKCMCCellInfo.Path using Equals, so a static cell is
        /// found only when its path matches the whole string exactly.
        /// </summary>
        private string pathLyDoMat = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/lyDoMatChayBLai";
        private string pathDonViNhanBC = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/donViNhanBCao";
        private string pathCellNguoiDaiDien = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/nguoiDaiDien";
        private string pathCellNgayBaoCao = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ngayBCao";

        /// <summary>
        /// Both checks are true on every construction, because the dictionary field starts out new
        /// and empty and the combo field starts out null. The order matters: BindCbxGhiChu copies
        /// its items from dicGhiChu, so the note texts must be loaded first.
        /// </summary>
        public BlpBc21Nckt210()
        {
            if (dicGhiChu == null || dicGhiChu.Count == 0) LoadGhiChuToDic();
            if (cbxGhiChu == null) BindCbxGhiChu();
        }

        #region Class methods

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
        /// Function nay se bind tu dong du lieu khi import XML, 
        /// mo to khai cu, mo to khai tu giai trinh sang
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];

                int GIO_PH = HTKKFile.ColumnLettersToIndex("K");
                int PHUT_PH = HTKKFile.ColumnLettersToIndex("M");
                int NGAY_PH = HTKKFile.ColumnLettersToIndex("O");
                int ROW_PH = 8;
                int ROW_SEC = 10;

                // The default timestamp is filled in only when the hour, minute and date cells in
                // row 8 are all empty. Data that came from an import or from an older form is left
                // untouched.
                if (HTKKFormater.isNullString(sView.Cells[ROW_PH - 1, GIO_PH - 1].Text) &&
                    HTKKFormater.isNullString(sView.Cells[ROW_PH - 1, PHUT_PH - 1].Text) &&
                    HTKKFormater.isNullString(sView.Cells[ROW_PH - 1, NGAY_PH - 1].Text)
                   )
                {
                    // The current second goes into row 10, column S. The combined timestamp built
                    // below reads it back from there, so it must be written first.
                    sView.Cells[ROW_SEC - 1, HTKKFile.ColumnLettersToIndex("S") - 1].Text = DateTime.Now.Second.ToString();
                    sView.Cells[ROW_PH - 1, GIO_PH - 1].Text = DateTime.Now.Hour.ToString();
                    sView.Cells[ROW_PH - 1, PHUT_PH - 1].Text = DateTime.Now.Minute.ToString();
                    sView.Cells[ROW_PH - 1, NGAY_PH - 1].Text = DateTime.Now.Date.ToString("dd/MM/yyyy");

                    GIO_PH = HTKKFile.ColumnLettersToIndex("K");
                    PHUT_PH = HTKKFile.ColumnLettersToIndex("M");
                    NGAY_PH = HTKKFile.ColumnLettersToIndex("O");
                    int SECS = HTKKFile.ColumnLettersToIndex("S");

                    // The values just written are read back as cell text, so the same assembly
                    // code works here and in CellChange_0.
                    string NGAY_PH_Val = sView.Cells[ROW_PH - 1, NGAY_PH - 1].Text;
                    string GIO_PH_Val = sView.Cells[ROW_PH - 1, GIO_PH - 1].Text;
                    string PHUT_PH_Val = sView.Cells[ROW_PH - 1, PHUT_PH - 1].Text;
                    string SECS_Val = sView.Cells[ROW_SEC - 1, SECS - 1].Text;

                    // The date must contain a '/' after its first character, and both hour and
                    // minute must be present. Otherwise the combined timestamp cell is cleared.
                    if (NGAY_PH_Val.IndexOf("/") > 0 && !HTKKFormater.isNullString(GIO_PH_Val) && !HTKKFormater.isNullString(PHUT_PH_Val))
                    {
                        string[] arrDate = NGAY_PH_Val.Split('/');
                        // Splitting dd/MM/yyyy on '/' gives [dd, MM, yyyy]. The parts are put back
                        // together as yyyy-MM-dd, then "T", then hour:minute:second, each passed
                        // through GetStrByLengh with length 2, and finally a trailing "Z". The
                        // result is stored in row 10, column K.
                        sView.Cells[ROW_SEC - 1, GIO_PH - 1].Text = arrDate[2] + "-" + arrDate[1] + "-" + arrDate[0] + "T" + GeneralFunctions.GetStrByLengh(GIO_PH_Val, 2) + ":" + GeneralFunctions.GetStrByLengh(PHUT_PH_Val, 2) + ":" + GeneralFunctions.GetStrByLengh(SECS_Val, 2) + "Z";
                    }
                    else
                        sView.Cells[ROW_SEC - 1, GIO_PH - 1].Text = "";
                }

                // This table loop uses the zero-based first data row, DataLocationTemplateRowStart
                // minus one, and covers as many rows as RowsValues has entries.
                HTKKCMCTableInfo TableInfo = SheetInfo.Tables[0];
                int STT_Row = TableInfo.Location.DataLocationTemplateRowStart - 1;
                int lastRowValue = STT_Row + TableInfo.RowsValues.Count - 1;
                for (int i = STT_Row; i <= lastRowValue; i++)
                {
                    // Every data row gets the note combo. The note text is then taken from the
                    // stored code in column AL. A row whose code is not in dicGhiChu keeps
                    // whatever text its note cell already has.
                    sView.Cells[i, idxCol_GhiChu].CellType = cbxGhiChu;
                    if (dicGhiChu.ContainsKey(sView.Cells[i, idxCol_MaGhiChu].Text))
                        sView.Cells[i, idxCol_GhiChu].Text = dicGhiChu[sView.Cells[i, idxCol_MaGhiChu].Text];
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Bắt sự kiện keypress khi ngưởi dùng nhập liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="idxSheet"></param>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        /// <param name="e"></param>
        public void KeyPress(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e)
        {
            try
            {
                // Only the first sheet is handled. Key presses on any other sheet pass through
                // unfiltered.
                if (idxSheet == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                    HTKKCMCTableInfo TableInfo = SheetInfo.Tables[0];

                    int STT_Row = TableInfo.Location.DataLocationTemplateRowStart - 1;
                    int lastRowValue = STT_Row + TableInfo.RowsValues.Count - 1;
                    // idxRow is compared with the zero-based table range, so the keys are filtered
                    // only inside the data rows.
                    if (idxRow >= STT_Row && idxRow <= lastRowValue)
                    {
                        // The number range columns pass the event to CompareKeycode with mode 1,
                        // and the copy list column passes it with mode 2.
                        if (idxCol == idxCol_TuSo || idxCol == idxCol_DenSo)
                        {
                            GeneralFunctions.CompareKeycode(e, 1);
                        }
                        if (idxCol == idxCol_LienBienLai)
                        {
                            GeneralFunctions.CompareKeycode(e, 2);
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

        /// <summary>
        /// Hàm xử lý khi người dùng nhập liệu trên sheet
        /// </summary>
        /// <param name="iRow">reference row</param>
        /// <param name="iCol">reference column</param>
        public void CellEditchange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo TableInfo = SheetInfo.Tables[0];
                // Unlike the other handlers, STT_Row is not reduced by one here. iRow arrives
                // one-based, so it is compared with one-based bounds and turned back into a
                // zero-based index with "(int)iRow - 1" at each cell access.
                int STT_Row = TableInfo.Location.DataLocationTemplateRowStart;
                int lastRowValue = STT_Row + TableInfo.RowsValues.Count - 1;
                // khong can bat dang index tu 0
                if (iRow >= STT_Row && iRow <= lastRowValue)
                {
                    // iCol is also one-based, which is why one is subtracted before comparing it
                    // with the zero-based idxCol_ indexes.
                    if (iCol - 1 == idxCol_MaBienLai)
                    {
                        string KyHieu = sView.Cells[(int)iRow - 1, idxCol_MaBienLai].Text;
                        if (HTKKFormater.isNullString(KyHieu))
                        {
                            sView.Cells[(int)iRow - 1, idxCol_MaBienLai_hide].ResetValue();
                            sView.Cells[(int)iRow - 1, idxCol_TenBienLai].ResetValue();
                            sView.Cells[(int)iRow - 1, idxCol_KyHieuMau].ResetValue();
                        }
                        else
                        {
                            sView.Cells[(int)iRow - 1, idxCol_MaBienLai_hide].Text = KyHieu;
                            // The name is element 2 of the catalogue record for the chosen code,
                            // so GetDMBienLaiPhi must already have filled dicBLP. The template
                            // cell is then seeded with the code itself, which CellChange_0
                            // upper-cases and Validate_0 later checks against the catalogue
                            // template.
                            sView.Cells[(int)iRow - 1, idxCol_TenBienLai].Text = dicBLP[KyHieu][2];
                            sView.Cells[(int)iRow - 1, idxCol_KyHieuMau].Text = KyHieu;
                        }

                    }
                    else if (iCol - 1 == idxCol_GhiChu)
                    {
                        string ghiChu = sView.Cells[(int)iRow - 1, idxCol_GhiChu].Text;
                        // Clearing the note text also clears the stored code, so the hidden code
                        // column always follows the visible combo.
                        if (HTKKFormater.isNullString(ghiChu))
                        {
                            sView.Cells[(int)iRow - 1, idxCol_MaGhiChu].ResetValue();
                        }
                        else
                        {
                            string maGhiChu = "";
                            // This is a linear reverse lookup from display text to code, and it
                            // stops at the first match. For example, picking the text stored under
                            // "03" writes "03" into column AL.
                            foreach (KeyValuePair<string, string> itemGC in dicGhiChu)
                            {
                                if (itemGC.Value.Equals(ghiChu))
                                {
                                    maGhiChu = itemGC.Key;
                                    break;
                                }
                            }
                            // A text that matches no entry leaves maGhiChu as the empty string, so
                            // the code cell is blanked rather than left with an old code.
                            sView.Cells[(int)iRow - 1, idxCol_MaGhiChu].Text = maGhiChu;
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

        /// <summary>
        /// Hàm xử lý khi người dùng di chuyển ra khỏi cell
        /// </summary>
        /// <param name="iRow">reference row</param>
        /// <param name="iCol">reference column</param>
        /// <param name="iNewRow">new row</param>
        /// <param name="iNewCol">new column</param>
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
        /// Hàm xử lý khi có sự thay đổi dữ liệu trên sheet
        /// </summary>
        /// <param name="iRow">reference row</param>
        /// <param name="iCol">reference column</param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo TableInfo = SheetInfo.Tables[0];
                int STT_Row = TableInfo.Location.DataLocationTemplateRowStart - 1;
                int lastRowValue = STT_Row + TableInfo.RowsValues.Count - 1;

                int GIO_PH = HTKKFile.ColumnLettersToIndex("K");
                int PHUT_PH = HTKKFile.ColumnLettersToIndex("M");
                int NGAY_PH = HTKKFile.ColumnLettersToIndex("O");
                int SECS = HTKKFile.ColumnLettersToIndex("S");

                int ROW_PH = 8;
                int ROW_SEC = 10;

                // The combined timestamp in row 10, column K is rebuilt on every cell change,
                // before any column check. Edits to the hour, minute, date or second cells
                // therefore show up there at once, with the same format and fall-back rules as in
                // AutoBindData_0.
                string NGAY_PH_Val = sView.Cells[ROW_PH - 1, NGAY_PH - 1].Text;
                string GIO_PH_Val = sView.Cells[ROW_PH - 1, GIO_PH - 1].Text;
                string PHUT_PH_Val = sView.Cells[ROW_PH - 1, PHUT_PH - 1].Text;
                string SECS_Val = sView.Cells[ROW_SEC - 1, SECS - 1].Text;

                if (NGAY_PH_Val.IndexOf("/") > 0 && !HTKKFormater.isNullString(GIO_PH_Val) && !HTKKFormater.isNullString(PHUT_PH_Val))
                {
                    string[] arrDate = NGAY_PH_Val.Split('/');
                    sView.Cells[ROW_SEC - 1, GIO_PH - 1].Text = arrDate[2] + "-" + arrDate[1] + "-" + arrDate[0] + "T" + GeneralFunctions.GetStrByLengh(GIO_PH_Val, 2) + ":" + GeneralFunctions.GetStrByLengh(PHUT_PH_Val, 2) + ":" + GeneralFunctions.GetStrByLengh(SECS_Val, 2) + "Z";
                }
                else
                    sView.Cells[ROW_SEC - 1, GIO_PH - 1].Text = "";
                // iRow and iCol are one-based here. Subtracting one makes them comparable with the
                // zero-based table bounds and with the idxCol_ indexes.
                if (iRow - 1 >= STT_Row && iRow - 1 <= lastRowValue)
                {

                    if (iCol - 1 == idxCol_KyHieuBL)
                    {
                        //Format lai KyHieu
                        string KyHieuBliennn = sView.Cells[(int)iRow - 1, idxCol_KyHieuBL].Text;
                        // The series text is replaced with the result of
                        // GeneralFunctions.FormatKyHieuBLP. Changing the text from code may raise
                        // the change event again, and the same formatting is then applied to the
                        // new text.
                        sView.Cells[(int)iRow - 1, idxCol_KyHieuBL].Text = GeneralFunctions.FormatKyHieuBLP(KyHieuBliennn);
                    }
                    else if (iCol - 1 == idxCol_KyHieuMau)
                    {
                        //Format lai KyHieu
                        string KyHieuBl = sView.Cells[(int)iRow - 1, idxCol_KyHieuMau].Text;
                        // The template is upper-cased in place, so the value later compared by
                        // Validate_0 is always upper case.
                        sView.Cells[(int)iRow - 1, idxCol_KyHieuMau].Text= KyHieuBl.ToUpper();
                    }
                    else if (iCol - 1 == idxCol_TuSo || iCol - 1 == idxCol_DenSo)
                    {
                        //Format Tu so Den so
                        string KyHieuBl = sView.Cells[(int)iRow - 1, (int)iCol - 1].Text;
                        if (!HTKKFormater.isNullString(KyHieuBl))
                        {
                            // Only the edited one of the two number cells is reformatted. The
                            // quantity below is then worked out from both cells as they now read.
                            sView.Cells[(int)iRow - 1, (int)iCol - 1].Text = GeneralFunctions.FormatSoHD(KyHieuBl);
                        }

                        //Tinh So Luong
                        string TuSo = sView.Cells[(int)iRow - 1, idxCol_TuSo].Text;
                        string Denso = sView.Cells[(int)iRow - 1, idxCol_DenSo].Text;
                        // The quantity is recalculated only when both ends of the range have text.
                        // If both are empty, the quantity cell is cleared. If only one is filled,
                        // the quantity keeps its earlier value.
                        if (!HTKKFormater.isNullString(TuSo) && !HTKKFormater.isNullString(Denso))
                        {
                            int _TuSo = ConvertHelpers.ConvertToInt(TuSo, 0);
                            int _Denso = ConvertHelpers.ConvertToInt(Denso, 0);

                            // Any template formula in the quantity cell is removed first, so the
                            // value written next is not overwritten by a formula recalculation.
                            sView.Cells[(int)iRow - 1, idxCol_SoLuong].ResetFormula();
                            // Text that does not convert falls back to 0. Both ends 0 gives 0; a
                            // start of 0 gives the end value; otherwise the count is inclusive.
                            // For example, start 15 and end 20 give 20 - 15 + 1 = 6.
                            if (_TuSo == 0 && _Denso == 0)
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].Value = 0;
                            else if (_TuSo == 0 && _Denso != 0)
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].Value = _Denso;
                            else
                                sView.Cells[(int)iRow - 1, idxCol_SoLuong].Value = _Denso - _TuSo + 1;

                        }
                        else if (HTKKFormater.isNullString(TuSo) && HTKKFormater.isNullString(Denso))
                            sView.Cells[(int)iRow - 1, idxCol_SoLuong].ResetValue();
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
        /// Hàm xử lý khi chạy chức năng import xml, fill giá trị
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo TableInfo = SheetInfo.Tables[0];
                int STT_Row = TableInfo.Location.DataLocationTemplateRowStart - 1;
                List<HTKKCMCCellInfo> lstCell = SheetInfo.StaticCells;
                string day = string.Empty; string hours = string.Empty; string minute = string.Empty; string ChayhongBLP = string.Empty;
                // Only the first static cell whose path contains "ngayMatChayHongHD" is used, and
                // the loop stops there. If none is found, day stays empty and the date and time
                // cells are left as they are.
                foreach (HTKKCMCCellInfo cell in lstCell)
                {
                    if (cell.Path.Contains("ngayMatChayHongHD"))
                    {
                        // The imported value is read by fixed positions: characters 0–9 are the
                        // yyyy-MM-dd date, 11–12 the hour and 14–15 the minute. The value must
                        // therefore be at least 16 characters long and follow that layout.
                        day = cell.Value.Substring(0, 10);
                        hours = cell.Value.Substring(11, 2);
                        minute = cell.Value.Substring(14, 2);
                        ChayhongBLP = cell.Value;
                        break;
                    }
                }
                // The date is parsed with the exact format yyyy-MM-dd and the invariant culture,
                // then shown as dd/MM/yyyy. This is the format that CellChange_0 and Validate_0
                // expect in the date cell.
                if (!ConvertHelpers.IsNulOrEmpty(day))
                {
                    var DateTimeFinal = DateTime.ParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    winFpSpread.Sheets[0].Cells[CellId_NgayPhatHien[1], CellId_NgayPhatHien[0]].Value = DateTimeFinal.ToString("dd/MM/yyyy");
                    winFpSpread.Sheets[0].Cells[CellId_GioPhatHien[1], CellId_GioPhatHien[0]].Value = hours;
                    // The whole imported value is written two rows below the hour cell, the same
                    // row gap as between ROW_PH and ROW_SEC elsewhere in this class.
                    winFpSpread.Sheets[0].Cells[CellId_GioPhatHien[1] + 2, CellId_GioPhatHien[0]].Value = ChayhongBLP;
                    winFpSpread.Sheets[0].Cells[CellId_PhutPhatHien[1], CellId_PhutPhatHien[0]].Value = minute;
                }

                // rút gọn ký hiệu của BLP thành 5 kí tự
                string khhdon = "";
                string ghichu = string.Empty;
                int colKhhdon = HTKKFile.ColumnLettersToIndex("C");
                int colkyHieu = HTKKFile.ColumnLettersToIndex("O");
                int colGhichu = HTKKFile.ColumnLettersToIndex("AC");
                int colMagi = HTKKFile.ColumnLettersToIndex("AL");
                // Rows are addressed from the zero-based first data row, one for each entry in
                // RowsValues, the same range that AutoBindData_0 and Validate_0 walk.
                for (int ii = 0; ii < TableInfo.RowsValues.Count; ii++)
                {
                    khhdon = sView.Cells[STT_Row + ii, colkyHieu - 1].Text;
                    // When the template text in column O is longer than five characters, its first
                    // five characters are copied into the code column C. Shorter templates leave
                    // column C as it is.
                    if (khhdon.Length > 5)
                    {
                        sView.Cells[STT_Row + ii, colKhhdon - 1].Text = khhdon.Substring(0, 5);
                    }
                    // The imported note code in column AL is turned back into its display text in
                    // column AC. Empty or unknown codes leave the text cell unchanged.
                    ghichu = winFpSpread.Sheets[0].Cells[STT_Row + ii, colMagi - 1].Text;
                    if (!string.IsNullOrEmpty(ghichu) && dicGhiChu.ContainsKey(ghichu))
                    {
                        winFpSpread.Sheets[0].Cells[STT_Row + ii, colGhichu - 1].Text = dicGhiChu[ghichu];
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
        /// Phan validate tren form
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="HeaderInfo"></param>
        /// <param name="levelWarning"></param>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                bool resultIsValid = true;
                // Validate_0 sets the first tab's colour. The pink check below then reads that
                // colour as the result.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink)
                    resultIsValid = false;
                // Each entry maps a tab index to a level. Level 2 turns that tab pink, but
                // resultIsValid has already been fixed from tab 0 before this loop, so these
                // entries only change colours and never the return value.
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int sheetIndex = item.Key;
                    int valueLevel = item.Value;
                    if (valueLevel == 2 && winFpSpread.TabStrip[sheetIndex].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheetIndex].BackColor = Color.Pink;
                }

                return resultIsValid;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Hàm xử lý validate trên sheet
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];

                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];
                int levelWarning = 0; // 0 : ko co gi; 1: warning; 2: error

                // The message texts are read from column E, rows 14 to 30, of the sheet itself.
                // Editing those cells in the template changes what the user sees.
                string messageMaBL = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_14"));
                string messageMauBL = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15"));
                string messageSoBL = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16"));
                string messageTrungLap = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17"));
                string messageGhiChu = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18"));
                string messageSaiKitu = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19"));

                string messageGio = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_20"));
                string messageHLon = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
          
                string messageSaiDinhDang = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string messageHHonHT = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_24"));
                string messageTuGthoHDon = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25"));
                string messageTuLonHDon = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_26"));
                string messageSaiMaBLP = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27"));
                string messageNotChooseType = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_28"));
                string messageOverMax = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_29"));
                string messageToEndInspect = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30"));

                HTKKCMCTableInfo TableInfo = SheetInfo.Tables[0];
                int STT_Row = TableInfo.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo RowInfo = TableInfo.RowsInfo;

                // checkTrung looks at the table from STT_Row using columns V, Y, B, C, O and S.
                // Its result is compared with each absolute row index, STT_Row plus the loop
                // offset, to mark duplicate ranges.
                string[] kqCheckTrung = GeneralFunctions.checkTrung(winFpSpread, STT_Row, "V", "Y", "B", "C", "O", "S", "", false, 1);

                // kq is reused for every row, and its size comes from RowInfo.Cells.Count, which
                // therefore has to be at least 10. Only slots 0–5, 7 and 9 are filled here, and
                // these are the values passed to HaveToValidateRow.
                string[] kq = new string[RowInfo.Cells.Count];
                for (int i = 0; i < TableInfo.RowsValues.Count; i++)
                {
                    kq[0] = sView.Cells[STT_Row + i, idxCol_MaBienLai].Text.Trim();
                    kq[1] = sView.Cells[STT_Row + i, idxCol_TenBienLai].Text.Trim();
                    kq[2] = sView.Cells[STT_Row + i, idxCol_KyHieuMau].Text.Trim();
                    kq[3] = sView.Cells[STT_Row + i, idxCol_KyHieuBL].Text.Trim();
                    kq[4] = sView.Cells[STT_Row + i, idxCol_TuSo].Text.Trim();
                    kq[5] = sView.Cells[STT_Row + i, idxCol_DenSo].Text.Trim();
                    kq[7] = sView.Cells[STT_Row + i, idxCol_LienBienLai].Text.Trim();
                    kq[9] = sView.Cells[STT_Row + i, idxCol_GhiChu].Text.Trim();

                    // HaveToValidateRow decides from the row's values whether the row gets checked
                    // at all. When it says no, old marks are cleared from the row, apart from the
                    // copy list column.
                    bool isCheck = GeneralFunctions.HaveToValidateRow(RowInfo, kq);
                    if (!isCheck)
                    {
                        //ResetValue
                        HTKKFile.RemoveValidate(sView, STT_Row + i, idxCol_MaBienLai);
                        HTKKFile.RemoveValidate(sView, STT_Row + i, idxCol_KyHieuMau);
                        HTKKFile.RemoveValidate(sView, STT_Row + i, idxCol_GhiChu);
                        HTKKFile.RemoveValidate(sView, STT_Row + i, idxCol_TuSo);
                        HTKKFile.RemoveValidate(sView, STT_Row + i, idxCol_DenSo);
                        HTKKFile.RemoveValidate(sView, STT_Row + i, idxCol_TenBienLai);
                        HTKKFile.RemoveValidate(sView, STT_Row + i, idxCol_KyHieuBL);
                    }
                    else
                    {
                        //Reset
                        HTKKFile.RemoveValidate(sView, STT_Row + i, idxCol_MaBienLai);
                        HTKKFile.RemoveValidate(sView, STT_Row + i, idxCol_KyHieuMau);
                        HTKKFile.RemoveValidate(sView, STT_Row + i, idxCol_GhiChu);
                        HTKKFile.RemoveValidate(sView, STT_Row + i, idxCol_TuSo);
                        HTKKFile.RemoveValidate(sView, STT_Row + i, idxCol_DenSo);
                        HTKKFile.RemoveValidate(sView, STT_Row + i, idxCol_TenBienLai);
                        HTKKFile.RemoveValidate(sView, STT_Row + i, idxCol_KyHieuBL);
                        HTKKFile.RemoveValidate(sView, STT_Row + i, idxCol_LienBienLai);

                        #region Liên check

                        int SocuoiCungMau = 0;
                        // The digit used as the upper limit is the template character right after
                        // a prefix as long as the receipt code. For example, with a 5-character
                        // code and a 7-character template, the character at index 5 is parsed. A
                        // non-digit or a too-short template leaves the limit at 0.
                        if (kq[2].Length > kq[0].Length + 1)
                        {
                            SocuoiCungMau = ConvertHelpers.ConvertToInt(kq[2].Substring(kq[0].Length, 1), 0);
                        }
                        //Valid trường liên  bao gồm >9 hoặc <0
                        if (!string.IsNullOrEmpty(kq[7]))
                        {
                            // Entries are separated by ';'. A trailing separator such as "1;2;"
                            // yields an empty last entry, and that entry is flagged by the check
                            // below.
                            string[] arrLB = kq[7].Split(';');
                            if (arrLB != null)
                            {
                                for (int j = 0; j < arrLB.Length; j++)
                                {
                                    // An entry is flagged with message "0481" when it is empty,
                                    // converts above 9, or converts below 0. Text that does not
                                    // convert falls back to 0 and passes this range test.
                                    if (arrLB[j].Equals("") || ConvertHelpers.ConvertToInt(arrLB[j], 0) > 9 || ConvertHelpers.ConvertToInt(arrLB[j], 0) < 0)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_LienBienLai, HTKKFile.GetMessage("0481"));
                                        levelWarning = 2;
                                    }
                                    else
                                    {
                                        // An entry within 0–9 is still flagged when it is greater
                                        // than the template digit. For example, with digit 3, an
                                        // entry of "4" is marked.
                                        if (ConvertHelpers.ConvertToInt(arrLB[j], 0) > SocuoiCungMau)
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_LienBienLai, messageToEndInspect);
                                            levelWarning = 2;
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                        #region Check Ghi Chu Mã Biên Lai

                        //Kiểm tra Ghi Chú
                        var ghichu = kq[9];
                        // A note is required in every validated row.
                        if (HTKKFormater.isNullString(ghichu))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_GhiChu, messageHHonHT);
                            levelWarning = 2;
                        }
                        #endregion

                        // Empty or unconvertible text counts as 0 here. If both ends are 0, both
                        // cells get the required-field message. If only one is 0, that one is
                        // marked and the other is cleared.
                        if (ConvertHelpers.ToIntOrDefault(kq[4], 0) == 0 && ConvertHelpers.ToIntOrDefault(kq[5], 0) == 0)
                        {
                            // trường hợp cả hai bằng 0
                            HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_TuSo, messageGio);
                            HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_DenSo, messageGio);
                            levelWarning = 2;
                        }
                        else
                        {
                            // trường hợp từ số hóa đơn=0 hoặc đến số hóa đơn=0
                            if (ConvertHelpers.ToIntOrDefault(kq[4], 0) == 0)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_TuSo, messageGio);
                                HTKKFile.RemoveValidate(sView, STT_Row + i, idxCol_DenSo);
                                levelWarning = 2;
                            }
                            else if (ConvertHelpers.ToIntOrDefault(kq[5], 0) == 0)
                            {
                                HTKKFile.RemoveValidate(sView, STT_Row + i, idxCol_TuSo);
                                HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_DenSo, messageGio);
                                levelWarning = 2;
                            }
                            // từ số không được lớn hơn đến số
                            else
                            {
                                // Only when both ends are non-zero are they compared as doubles. A
                                // start greater than the end marks both cells.
                                double tuso = ConvertHelpers.ConvertToDouble(kq[4]);
                                double denso = ConvertHelpers.ConvertToDouble(kq[5]);
                                if (tuso > denso)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_TuSo, messageSaiKitu);
                                    HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_DenSo, messageSaiKitu);
                                    levelWarning = 2;
                                }
                            }
                        }

                        // Using -1 as the default separates text that converts to exactly 0 from
                        // text that falls back to the default. Only a real zero gets the E_32
                        // message, in addition to any mark set above.
                        if (ConvertHelpers.ToIntOrDefault(kq[4], -1) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_TuSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")));
                            levelWarning = 2;
                        }
                        if (ConvertHelpers.ToIntOrDefault(kq[5], -1) == 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_DenSo, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32")));
                            levelWarning = 2;
                        }
                        // Mã BLP là bắt buộc nhập
                        if (HTKKFormater.isNullString(kq[0]))
                        {
                            // The code cell is required. An empty code is marked here, and the
                            // catalogue test further down skips re-marking it.
                            HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_MaBienLai, messageGio);
                            levelWarning = 2;
                        }
                        //Check tên BLP là bắt buộc không được để trống
                        if (HTKKFormater.isNullString(kq[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_TenBienLai, messageGio);
                            levelWarning = 2;
                        }
                        // check mẫu BLP

                        if (HTKKFormater.isNullString(kq[2]))
                        {
                            // An empty template is marked as required, and the catalogue checks
                            // that follow in the else branches are then skipped for this row.
                            HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_KyHieuMau, messageGio);
                            levelWarning = 2;
                        }

                        else if (!dicBLP.ContainsKey(kq[0]))
                        {
                            // A code missing from the catalogue still counts as an error. The code
                            // cell gets the wrong-code message only when it actually has text,
                            // because an empty code was already marked above.
                            if (!HTKKFormater.isNullString(kq[0]))
                                HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_MaBienLai, messageSaiMaBLP);
                            levelWarning = 2;
                        }
                        else
                        {
                            // The catalogue's template entry for the receipt code is element 0 of
                            // its split record. A code that is missing from dicBLP is marked by the
                            // branch above instead.
                            string mau_no_bl = dicBLP[kq[0]][0];
                            // CheckMauSoBLP compares the entered template with the catalogue
                            // template for the code. Result "1" marks the template cell. Result
                            // "2" also requires the series, when present, to end in "E". Any other
                            // result only runs the copy-count check for series ending in "E".
                            string kq_so_mau_bl = GeneralFunctions.CheckMauSoBLP(kq[2], mau_no_bl, kq[0]);
                            if (kq_so_mau_bl.Equals("1"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_KyHieuMau, messageMaBL);
                                levelWarning = 2;
                            }
                            else if (kq_so_mau_bl.Equals("2"))
                            {
                                // An empty series skips these template-series checks. That series
                                // is then marked as required further down.
                                if (kq[3].Length > 0)
                                {
                                    if (kq[3].Substring(kq[3].Length - 1).Equals("E"))
                                    {
                                        if (GeneralFunctions.CheckSoLienBLPDT(kq[2], kq[0], kq[3]).Equals("3"))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_KyHieuMau, messageOverMax);
                                            levelWarning = 2;
                                        }
                                    }
                                    else
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_KyHieuMau, messageSoBL);
                                        levelWarning = 2;
                                    }
                                }
                            }
                            else 
                            {

                                // For any result other than "1" or "2", a series ending in "E" is
                                // still passed to CheckSoLienBLPDT. A result of "3" marks the
                                // template cell with the over-maximum message.
                                if (kq[3].Length > 0)
                                {
                                    if (kq[3].Substring(kq[3].Length - 1).Equals("E"))
                                    {
                                        if (GeneralFunctions.CheckSoLienBLPDT(kq[2], kq[0], kq[3]).Equals("3"))
                                        {
                                            HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_KyHieuMau, messageOverMax);
                                            levelWarning = 2;
                                        }
                                    }
                                }
                            }
                        }

                        // check ký hiệu biên lai
                        if (HTKKFormater.isNullString(kq[3]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_KyHieuBL, messageGio);
                            levelWarning = 2;
                        }
                        else
                        {
                            // The boolean argument is true when the declaration period is on or
                            // after the fixed date written in this line. kyKKhai must be in
                            // dd/MM/yyyy form, otherwise ParseExact throws, and the catch logs the
                            // error and rethrows it.
                            string kq_so_bl = GeneralFunctions.CheckSoBLP(kq[3], kq[0], DateTime.ParseExact(PeriodInfo.kyKKhai, "dd/MM/yyyy", CultureInfo.InvariantCulture) >= new DateTime(2017, 01, 01));


                            // A null or empty result, or the codes "1" and "2", all mark the
                            // series cell with the same message.
                            if (HTKKFormater.isNullString(kq_so_bl) || kq_so_bl.Equals("1") || kq_so_bl.Equals("2"))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_KyHieuBL, messageMauBL);
                                levelWarning = 2;
                            }
                        }

                        // check trùng (trường Từ số, Đến số)
                        if (kqCheckTrung != null && kqCheckTrung.Length > 1)
                        {
                            // The duplicate list is acted on only when it has more than one entry.
                            // Every entry that equals this row's absolute index marks both range
                            // cells.
                            for (int j1 = 0; j1 < kqCheckTrung.Length; j1++)
                            {
                                if (STT_Row + i == ConvertHelpers.ConvertToInt(kqCheckTrung[j1], 0))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_TuSo, messageTrungLap);
                                    HTKKFile.SetNodeBackGroundPink(sView, STT_Row + i, idxCol_DenSo, messageTrungLap);
                                    levelWarning = 2;
                                }
                            }
                        }
                    }

                }
                #region phần thời gian
                // kiểm tra giờ, phút phát hiện

                var hh = ConvertHelpers.ToIntOrDefault(sView.Cells[GeneralFunctions.ArrayCellId("K_8")[1], GeneralFunctions.ArrayCellId("K_8")[0]].Text, -1);
                // The hour is read from the cell Text and the minute from the cell Value, both
                // with -1 as the default. An empty or unconvertible entry therefore gets the
                // required-field message instead of the range message.
                var mm = ConvertHelpers.ToIntOrDefault(sView.Cells[GeneralFunctions.ArrayCellId("M_8")[1], GeneralFunctions.ArrayCellId("M_8")[0]].Value, -1);


                // Valid hours are 0–23 and valid minutes 0–59. For example, 24 or 60 gets the E_31
                // message, and any value in range has its mark cleared.
                if (hh < 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, GeneralFunctions.ArrayCellId("K_8")[1], GeneralFunctions.ArrayCellId("K_8")[0], messageGio);
                    levelWarning = 2;
                }
                else if (hh > 23)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, GeneralFunctions.ArrayCellId("K_8")[1], GeneralFunctions.ArrayCellId("K_8")[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31")));
                    levelWarning = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, GeneralFunctions.ArrayCellId("K_8")[1], GeneralFunctions.ArrayCellId("K_8")[0]);
                }

                if (mm < 0)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, GeneralFunctions.ArrayCellId("M_8")[1], GeneralFunctions.ArrayCellId("M_8")[0], messageGio);
                    levelWarning = 2;
                }
                else if (mm > 59)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, GeneralFunctions.ArrayCellId("M_8")[1], GeneralFunctions.ArrayCellId("M_8")[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31")));
                    levelWarning = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, GeneralFunctions.ArrayCellId("M_8")[1], GeneralFunctions.ArrayCellId("M_8")[0]);
                }

                //ngày phát hiện bị cháy
                List<HTKKCMCCellInfo> lstCell = SheetInfo.StaticCells;
                // The report date cell is located through its static cell path. CellTemplate
                // indexes are one-based, hence the "- 1" at each use below.
                HTKKCMCCellInfo currentCell = lstCell.Find((cell) =>
                {
                    return cell.Path.Equals(pathCellNgayBaoCao);
                });
                var ngayPhatHienCayHong = sView.Cells[CellId_NgayPhatHien[1], CellId_NgayPhatHien[0]].Text.Trim();
                var ngayBaoCao = sView.Cells[currentCell.CellTemplate.RowIndex - 1, currentCell.CellTemplate.ColIndex - 1].Text.Trim();

                // Both dates must be on or after this fixed start date.
                var ngayBatDau = new DateTime(2011, 01, 01);
                // checkError becomes false only when the detection date is present, parses, and is
                // not before the start date. Only then is it compared with the report date.
                bool checkError = true;

                if (HTKKFormater.isNullString(ngayPhatHienCayHong))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_NgayPhatHien[1], CellId_NgayPhatHien[0], messageGio);
                    levelWarning = 2;
                }
                else
                {
                    DateTime outdt;
                    // The detection date must parse as dd/MM/yyyy. Otherwise it gets message
                    // "0081", read from the Message.xml file under ../Project.
                    bool isDateTime = HTKKFormater.IsDateTime(ngayPhatHienCayHong, "dd/MM/yyyy", out outdt);
                    if (!isDateTime)
                    {
                        XMLMessage messageInfo = new XMLMessage("../Project/Message.xml");
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_NgayPhatHien[1], CellId_NgayPhatHien[0], messageInfo.GetMessage("0081"));
                        levelWarning = 2;
                    }
                    else
                    {
                        if (DateTime.Compare(outdt, ngayBatDau) < 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, CellId_NgayPhatHien[1], CellId_NgayPhatHien[0], messageTuGthoHDon);
                            levelWarning = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, CellId_NgayPhatHien[1], CellId_NgayPhatHien[0]);
                            checkError = false;
                        }

                    }

                }

                // Kiểm tra Ngày báo cáo cháy nổ
                if (HTKKFormater.isNullString(ngayBaoCao))
                {
                    // The report date is checked in the same order: required, parseable, not
                    // before the start date, and not after DateTime.Now.
                    HTKKFile.SetNodeBackGroundPink(sView, currentCell.CellTemplate.RowIndex - 1, currentCell.CellTemplate.ColIndex - 1, messageGio);
                    levelWarning = 2;
                }
                else
                {
                    DateTime outdt;
                    bool isDateTime = HTKKFormater.IsDateTime(ngayBaoCao, "dd/MM/yyyy", out outdt);
                    if (!isDateTime)
                    {
                        XMLMessage messageInfo = new XMLMessage("../Project/Message.xml");
                        HTKKFile.SetNodeBackGroundPink(sView, currentCell.CellTemplate.RowIndex - 1, currentCell.CellTemplate.ColIndex - 1, messageInfo.GetMessage("0081"));
                        levelWarning = 2;
                    }
                    else
                    {
                        if (DateTime.Compare(outdt, ngayBatDau) < 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, currentCell.CellTemplate.RowIndex - 1, currentCell.CellTemplate.ColIndex - 1, messageTuLonHDon);
                            levelWarning = 2;
                        }
                        else if (DateTime.Compare(outdt, DateTime.Now) > 0)
                        {
                            // The parsed report date has no time part, while DateTime.Now has one,
                            // so today's date compares as earlier and is accepted.
                            HTKKFile.SetNodeBackGroundPink(sView, currentCell.CellTemplate.RowIndex - 1, currentCell.CellTemplate.ColIndex - 1, messageHLon);
                            levelWarning = 2;
                        }
                        else
                        {
                            // Only after the report date passes are the two dates compared. A
                            // detection date later than the report date marks the detection cell;
                            // an equal or earlier one clears it.
                            HTKKFile.RemoveValidate(sView, currentCell.CellTemplate.RowIndex - 1, currentCell.CellTemplate.ColIndex - 1);

                            // ngày phát hiện không được lớn hơn ngày báo cáo
                            if (!checkError)
                            {
                                DateTime outdtPhatHien;
                                HTKKFormater.IsDateTime(ngayPhatHienCayHong, "dd/MM/yyyy", out outdtPhatHien);
                                if (DateTime.Compare(outdtPhatHien, outdt) > 0)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, CellId_NgayPhatHien[1], CellId_NgayPhatHien[0], messageSaiDinhDang);
                                    levelWarning = 2;
                                }
                                else
                                    HTKKFile.RemoveValidate(sView, CellId_NgayPhatHien[1], CellId_NgayPhatHien[0]);
                            }
                        }
                    }
                }
                #endregion

                #region check bắt buộc nhập
                List<HTKKCMCCellInfo> lstCellRemain = SheetInfo.StaticCells;
                HTKKCMCCellInfo lyDoMatCayBlp = lstCellRemain.Find((cell) =>
                {
                    return cell.Path.Equals(pathLyDoMat);
                });
                // These required static cells are checked only when a cell with the matching path
                // exists in StaticCells. If none is found, that check is skipped.
                if (lyDoMatCayBlp != null)
                {
                    var lyDoMat = sView.Cells[lyDoMatCayBlp.CellTemplate.RowIndex - 1, lyDoMatCayBlp.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(lyDoMat))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, lyDoMatCayBlp.CellTemplate.RowIndex - 1, lyDoMatCayBlp.CellTemplate.ColIndex - 1, messageGio);
                        levelWarning = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, lyDoMatCayBlp.CellTemplate.RowIndex - 1, lyDoMatCayBlp.CellTemplate.ColIndex - 1);
                }

                List<HTKKCMCCellInfo> lstCellRemain1 = SheetInfo.StaticCells;
                HTKKCMCCellInfo nguoiDaiDien = lstCellRemain1.Find((cell) =>
                {
                    return cell.Path.Equals(pathCellNguoiDaiDien);
                });
                // The representative cell follows the same rule as the reason cell above: empty
                // text is marked as required, and any other text clears the mark.
                if (nguoiDaiDien != null)
                {
                    var nguoiDaiDienValid = sView.Cells[nguoiDaiDien.CellTemplate.RowIndex - 1, nguoiDaiDien.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(nguoiDaiDienValid))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, nguoiDaiDien.CellTemplate.RowIndex - 1, nguoiDaiDien.CellTemplate.ColIndex - 1, messageGio);
                        levelWarning = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, nguoiDaiDien.CellTemplate.RowIndex - 1, nguoiDaiDien.CellTemplate.ColIndex - 1);
                }
                #endregion

                // Every failing check in this method sets levelWarning to 2. The first tab
                // therefore ends up pink when any check failed and white otherwise, and
                // isValidDuLieuTK reads this colour.
                if (levelWarning == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelWarning == 1)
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

        #endregion

        #region private methods

        // Tạo dic ghi chú
        private void LoadGhiChuToDic()
        {
            try
            {
                // The three note texts come from message codes through HTKKFile.GetMessage. Each
                // is stored under a fixed two-digit code, and that code is what column AL stores.
                string MA_75 = HTKKFile.GetMessage("0472");
                string MA_76 = HTKKFile.GetMessage("0473");
                string MA_77 = HTKKFile.GetMessage("0474");


                // Dictionary.Add throws on a duplicate key. This method is run only from the
                // constructor, while dicGhiChu is still empty.
                dicGhiChu.Add("02", MA_75);
                dicGhiChu.Add("03", MA_76);
                dicGhiChu.Add("04", MA_77);

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        private void BindCbxGhiChu()
        {
            try
            {
                // The combo lists only the display texts. CellEditchange_0 recovers the code by
                // reverse lookup, so every text must be unique.
                cbxGhiChu = new ComboBoxCellType();
                // The array is sized from dicGhiChu.Count and filled in enumeration order. The
                // combo shows the texts in the same order they were added to the dictionary.
                string[] arr = new string[dicGhiChu.Count];
                int i = 0;

                foreach (KeyValuePair<string, string> item in dicGhiChu)
                {
                    arr[i] = item.Value;
                    i++;
                }

                cbxGhiChu.Items = arr;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        #endregion

        #region [ GetListBienLaiPhi Dictionary<Key, Value> ]
        public Dictionary<string, string> GetDMBienLaiPhi(string pathFile, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // The loaded result is cached in the field. Once it has any entries, later calls
                // return it without reading pathFile again, even if a different path is passed. An
                // empty catalogue is not treated as cached.
                if (dicBLPTmp.Count > 0) return dicBLPTmp;
                Dictionary<string, string[]> _dicBLP = new Dictionary<string, string[]>();
                Dictionary<string, string> _dicBLPTmp = new Dictionary<string, string>();

                XmlDocument xDoc = new XmlDocument();
                // With XmlResolver set to null, XmlDocument does not resolve external resources
                // such as DTDs or external entities while loading the file.
                xDoc.XmlResolver = null;
                xDoc.Load(pathFile);

                // Every element named "Item", at any depth, is taken as one catalogue record.
                XmlNodeList nodeList = xDoc.GetElementsByTagName("Item");
                foreach (XmlNode xn in nodeList)
                {
                    // The Value attribute must exist and must split on "###" into at least two
                    // parts. Otherwise an exception is thrown and the catch below returns null.
                    string valuse = xn.Attributes["Value"].Value;
                    string[] valueArr = Regex.Split(valuse, "###");
                    // Element 1 is both the key and the value of the returned dictionary. For
                    // example, "a###b###c" gives the entry "b" → "b" here and "b" → {"a","b","c"}
                    // in dicBLP.
                    string key = valueArr[1];
                    string value = valueArr[1];

                    // When a key appears more than once, the first record is kept in both
                    // dictionaries and later ones are ignored.
                    if (!_dicBLPTmp.ContainsKey(key))
                    {
                        _dicBLPTmp.Add(key, value);
                    }
                    if (!_dicBLP.ContainsKey(key))
                    {
                        _dicBLP.Add(key, valueArr);
                    }
                }
                // Both fields are replaced only after the whole file has been read. A failure
                // part-way leaves the previous dictionaries in place.
                dicBLP = _dicBLP;
                dicBLPTmp = _dicBLPTmp;
                return _dicBLPTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // On any error, the exception is logged and null is returned rather than rethrown,
                // unlike the other methods of this class.
                return null;
            }

        }
        #endregion

    }
}
