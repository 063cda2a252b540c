/*
 * Binds, checks and recalculates one tax declaration form shown in a FarPoint spreadsheet.
 * AutoBindData_0 fills the opening cells. It pulls a prior-period value through
 * GetPreperiod_CT32Value from a saved XML file into a helper cell that the CT_40 formula reads,
 * and shows or hides the project rows by year. isValidDuLieuTK runs checkTKChinh, which marks
 * failing cells pink for errors or yellow for warnings and colours the first tab by the worst
 * level found. StartImportXML_0 resets values in an imported XML table to template defaults, and
 * CellChange_1 recomputes a day count on the second-to-last sheet when one of two cells is edited.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds only fixed cell addresses, column positions and one settable number, so each method
    /// works from the sheet and info objects passed in plus static helpers.
    /// </summary>
    public class VatForm02Controller
    {
        /// <summary>
        /// Addresses are "COLUMN_ROW" text. Each CellId_ property parses its string with
        /// GeneralFunctions.ArrayCellId on every read, and callers index the result as [0] for the
        /// column and [1] for the row, as in Cells[id[1], id[0]]. Changing one string here moves
        /// every read, write and validation mark of that item together.
        /// </summary>
        private string cellId_ct21 = "CT_40";
        private string cellId_ct21a = "CT_41";
        private string cellId_ct22 = "BW_43";
        private string cellId_ct23 = "CT_43";
        private string cellId_ct24 = "BW_45";
        private string cellId_ct25 = "CT_45";
        private string cellId_ct26 = "BW_46";
        private string cellId_ct27 = "CT_46";
        private string cellId_ct28 = "CT_47";
        private string cellId_ct28a = "CT_48";
        private string cellId_ct29 = "CT_49";
        private string cellId_ct30a = "CT_51";
        private string cellId_ct30 = "CT_52";
        private string cellId_ct31 = "CT_53";
        private string cellId_ct32 = "CT_54";

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_ct21 { get { return GeneralFunctions.ArrayCellId(cellId_ct21); } }

        // ReSharper disable once UnusedMember.Local
        private int[] CellId_ct21a { get { return GeneralFunctions.ArrayCellId(cellId_ct21a); } }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_ct22 { get { return GeneralFunctions.ArrayCellId(cellId_ct22); } }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_ct23 { get { return GeneralFunctions.ArrayCellId(cellId_ct23); } }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_ct24 { get { return GeneralFunctions.ArrayCellId(cellId_ct24); } }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_ct25 { get { return GeneralFunctions.ArrayCellId(cellId_ct25); } }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_ct26 { get { return GeneralFunctions.ArrayCellId(cellId_ct26); } }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_ct27 { get { return GeneralFunctions.ArrayCellId(cellId_ct27); } }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_ct28 { get { return GeneralFunctions.ArrayCellId(cellId_ct28); } }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_ct28a { get { return GeneralFunctions.ArrayCellId(cellId_ct28a); } }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_ct29 { get { return GeneralFunctions.ArrayCellId(cellId_ct29); } }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_ct30a { get { return GeneralFunctions.ArrayCellId(cellId_ct30a); } }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_ct30 { get { return GeneralFunctions.ArrayCellId(cellId_ct30); } }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_ct31 { get { return GeneralFunctions.ArrayCellId(cellId_ct31); } }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_ct32 { get { return GeneralFunctions.ArrayCellId(cellId_ct32); } }
        private double cellValue_CT32;

        public double CellValue_CT32
        {
            get { return cellValue_CT32; }
            set { cellValue_CT32 = value; }
        }

        /// <summary>
        /// Column positions are resolved once per instance from their letters. Elsewhere in this
        /// class a ColumnLettersToIndex result has 1 subtracted before it is used as a Cells
        /// column, and these fields hold the result without that adjustment.
        /// </summary>
        private int odrColC = HTKKFile.ColumnLettersToIndex("C");
        private int odrColD = HTKKFile.ColumnLettersToIndex("D");
        private int odrColE = HTKKFile.ColumnLettersToIndex("E");
        private int odrColF = HTKKFile.ColumnLettersToIndex("F");
        // ReSharper disable once InconsistentNaming
        private int odrColL = HTKKFile.ColumnLettersToIndex("L");
        private int odrColG = HTKKFile.ColumnLettersToIndex("G");
        private int odrColH = HTKKFile.ColumnLettersToIndex("H");
        private int odrColI = HTKKFile.ColumnLettersToIndex("I");
        private int odrColJ = HTKKFile.ColumnLettersToIndex("J");
        private int odrColK = HTKKFile.ColumnLettersToIndex("K");
        private int odrColM = HTKKFile.ColumnLettersToIndex("M");
        private int odrColN = HTKKFile.ColumnLettersToIndex("N");

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_K52 { get { return GeneralFunctions.ArrayCellId(cellId_K52); } }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_L52 { get { return GeneralFunctions.ArrayCellId(cellId_L52); } }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_O52 { get { return GeneralFunctions.ArrayCellId(cellId_O52); } }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_B18 { get { return GeneralFunctions.ArrayCellId(cellId_B18); } }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_N52 { get { return GeneralFunctions.ArrayCellId(cellId_N52); } }

        /// <summary>
        /// tên dự án đầu tư
        /// </summary>
        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_TenDADT { get { return GeneralFunctions.ArrayCellId(cellId_TenDADT); } }

        /// <summary>
        /// mã số dự án
        /// </summary>
        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_MSTDADT { get { return GeneralFunctions.ArrayCellId(cellId_MSTDADT); } }

        /// <summary>
        /// tên chủ dự án đầu tư
        /// </summary>
        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_TenChuDADT { get { return GeneralFunctions.ArrayCellId(cellId_TenChuDADT); } }

        /// <summary>
        /// số
        /// </summary>
        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_SoDADT { get { return GeneralFunctions.ArrayCellId(cellId_SoDADT); } }

        /// <summary>
        /// ngày
        /// </summary>
        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_NgayDADT { get { return GeneralFunctions.ArrayCellId(cellId_NgayDADT); } }

        /// <summary>
        /// cơ quan ban hành
        /// </summary>
        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        private int[] CellId_CoQuanBHDADT { get { return GeneralFunctions.ArrayCellId(cellId_CoQuanBHDADT); } }       

        /// <summary>
        /// Field initialisers all run before the constructor body, so these strings are set before
        /// any CellId_ property above can read them, even though they are declared later in the
        /// file.
        /// </summary>
        private string cellId_K52 = "K_52";
        private string cellId_L52 = "L_52";
        private string cellId_O52 = "O_52";
        private string cellId_B18 = "B_18";
        private string cellId_N52 = "N_52";

        /// <summary>
        /// Project detail cells that are required from year 2021 on; the MSTDADT and TenChuDADT
        /// cells also drive the owner-name rule in checkTKChinh.
        /// </summary>
        private string cellId_TenDADT = "W_21";
        private string cellId_MSTDADT = "W_32";
        private string cellId_TenChuDADT = "W_31";
        private string cellId_SoDADT = "W_34";
        private string cellId_NgayDADT = "W_35";
        private string cellId_CoQuanBHDADT = "W_36";

        #region AutoBindData

        /// <summary>
        /// Binds the opening values. Any exception is logged and swallowed, so a failure part-way
        /// leaves the earlier writes in place and the later steps undone.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                #region Autobind du lieu dau ky

                // W_19 receives the project dossier code and DO_19 a fixed text value; both use
                // the same [column, row] layout as the CellId_ properties.
                int[] _arr_TrachNhiem = GeneralFunctions.ArrayCellId("W_19");
                int[] _dt_luykeKy = GeneralFunctions.ArrayCellId("DO_19");
                // Row 39 and column DO minus one address, zero-based, the cell that A1 notation
                // calls DO40, which is the reference the CT_40 formula below uses; moving either
                // side alone breaks that link.
                int rowCT32PreYear = 39;
                int colCT32PreYear = HTKKFile.ColumnLettersToIndex("DO") - 1;


                // The lookup returns null unless the declaration type is "C" and a matching
                // earlier file holds a value. Null is written as 0, so the helper cell gets a
                // number whenever this step completes.
                var cellValue = GetPreperiod_CT32Value(PeriodInfo, ToKhaiInfo, HeaderInfo);
                sView.Cells[rowCT32PreYear, colCT32PreYear].Value = cellValue ?? 0;
                // When the sheet data came from a file or the type is "B", the formula is removed
                // so CT_40 is no longer computed from the helper cell; otherwise CT_40 is tied to
                // the helper cell written just above.
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile || (PeriodInfo.LoaiToKhai == "B"))
                {
                    sView.Cells[CellId_ct21[1], CellId_ct21[0]].ResetFormula();
                }
                else
                {
                    sView.Cells[CellId_ct21[1], CellId_ct21[0]].Formula = "DO40";
                }
                

                // Nam is converted with a fallback of 0, so a missing or non-numeric year takes
                // the pre-2021 branch, which clears W_19 and hides the project rows. Example:
                // "2021" shows rows 17 to 25 and 30 to 35, while "2020" or "" hides them.
                if (PeriodInfo.Nam.ConvertToInt(0) >= 2021)
                {                                  
                    sView.Cells[_arr_TrachNhiem[1], _arr_TrachNhiem[0]].Text = PeriodInfo.MaHSDuAnDT;
                    for (int i = 17; i < 26; i++)
                    {
                        sView.SetRowVisible(i, true);
                    }
                    for (int i = 30; i < 36; i++)
                    {
                        sView.SetRowVisible(i, true);
                    }
                }
                else
                {
                    sView.Cells[_arr_TrachNhiem[1], _arr_TrachNhiem[0]].Text = "";
                    for (int i = 17; i < 26; i++)
                    {
                        sView.SetRowVisible(i, false);
                    }
                    for (int i = 30; i < 36; i++)
                    {
                        sView.SetRowVisible(i, false);
                    }
                }
                // The same constant text is written on every call, whatever the period or year.
                sView.Cells[_dt_luykeKy[1], _dt_luykeKy[0]].Value = "82500";
                #endregion
            }
            catch (Exception ex)
            {
                // The exception is only logged, so the caller gets no signal that binding failed.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region CheckValidate

        /// <summary>
        /// Always returns true, so a caller cannot stop on it. The outcome shows only as the cell
        /// and tab colours set by checkTKChinh, and only Sheets[0] is checked.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread,
                                    HTKKCMCToKhaiInfo ToKhaiInfo,
                                    HTKKCMCTTinChungInfo TTinChung,
                                    HTKKPeriodInfo PeriodInfo,
                                    HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo,  HeaderInfo, levelWarning);  
            return true;
        }

        private void checkTKChinh(SheetView sView,
                                  HTKKCMCToKhaiInfo ToKhaiInfo,
                                  HTKKCMCTTinChungInfo TTinChung,
                                  HTKKPeriodInfo PeriodInfo,
                                  HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {

            try
            {
                int levelmax = 0;

                // The starting level comes from key 0 of levelWarning, or stays 0 if that key is
                // absent; the dictionary is only read here, never updated.
                levelWarning.TryGetValue(0, out levelmax);
                var ct30 = Convert.ToDouble(sView.Cells[CellId_ct30[1], CellId_ct30[0]].Value);
                var ct31 = Convert.ToDouble(sView.Cells[CellId_ct31[1], CellId_ct31[0]].Value);
                var ct32 = Convert.ToDouble(sView.Cells[CellId_ct32[1], CellId_ct32[0]].Value);
                var ct29 = Convert.ToDouble(sView.Cells[CellId_ct29[1], CellId_ct29[0]].Value);
                var ct30a = Convert.ToDouble(sView.Cells[CellId_ct30a[1], CellId_ct30a[0]].Value);
                var ct28a = Convert.ToDouble(sView.Cells[CellId_ct28a[1], CellId_ct28a[0]].Value);
                var ct28 = Convert.ToDouble(sView.Cells[CellId_ct28[1], CellId_ct28[0]].Value);

                var ct15 = Convert.ToDouble(sView.Cells[CellId_ct21[1], CellId_ct21[0]].Value);
                var ct15a = Convert.ToDouble(sView.Cells[CellId_ct21a[1], CellId_ct21a[0]].Value);
                int[] _dt1 = GeneralFunctions.ArrayCellId("W_23");
                int[] _dt2 = GeneralFunctions.ArrayCellId("W_24");
                int[] _dt3 = GeneralFunctions.ArrayCellId("W_25");
                int[] _dt4 = GeneralFunctions.ArrayCellId("W_26");
                int[] _lk1 = GeneralFunctions.ArrayCellId("DO_23");
                int[] _lk2 = GeneralFunctions.ArrayCellId("DO_24");
                int[] _lk3 = GeneralFunctions.ArrayCellId("DO_25");

                // Error rule: CT_52 may not exceed CT_49 minus CT_51. Example: CT_49 = 500 and
                // CT_51 = 100 give a limit of 400. A value of 450 turns the cell pink with the
                // message taken via E_25 and sets the level to 2, while 400 passes.
                if (ct30 > (ct29 - ct30a))
                {
                    // set background and  message to mouse over cell
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct30[1], CellId_ct30[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")));
                    levelmax = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, CellId_ct30[1], CellId_ct30[0]);
                    // Once the error rule passes, a positive value below 300000000 is only a
                    // warning: the cell turns yellow with the E_39 message. Zero, negative values
                    // and values from 300000000 up clear the mark.
                    if (ct30 < 300000000 && ct30 > 0)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, CellId_ct30[1], CellId_ct30[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_39")));
                        // Checking for 0 first keeps a level of 2, from an earlier check or from
                        // levelWarning, from being lowered to 1.
                        if (levelmax == 0) levelmax = 1;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, CellId_ct30[1], CellId_ct30[0]);
                }

                // CT_53 may not exceed CT_49; unlike CT_52, this cell has no warning band.
                if (ct31 > ct29)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct31[1], CellId_ct31[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")));
                    levelmax = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, CellId_ct31[1], CellId_ct31[0]);
                }

                #region kiểm tra 2021 trở đi

                // From year 2021 on, every project detail cell must be filled. For earlier years
                // all six marks are cleared instead, so switching the period back removes pink
                // marks left by an earlier check.
                if (PeriodInfo.Nam.ConvertToInt(0) >= 2021)
                {
                    string _maSoDuAn = sView.Cells[CellId_MSTDADT[1], CellId_MSTDADT[0]].Text;
                    string _tenChuDuAn = sView.Cells[CellId_TenChuDADT[1], CellId_TenChuDADT[0]].Text;
                    string _tenDuAn = sView.Cells[CellId_TenDADT[1], CellId_TenDADT[0]].Text;
                    string _soQuyetDinh = sView.Cells[CellId_SoDADT[1], CellId_SoDADT[0]].Text;
                    string _ngayQuyetDinh = sView.Cells[CellId_NgayDADT[1], CellId_NgayDADT[0]].Text;
                    string _coQuanBanHanh = sView.Cells[CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0]].Text;

                    // The taxpayer code comes from the header, not the sheet, and is compared with
                    // the project code below.
                    string _htkkmst = HeaderInfo.mst;

                    // Text that is blank or all spaces fails. The four detail cells checked here
                    // share the E_37 message.
                    if (_tenDuAn.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_TenDADT[1], CellId_TenDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")));
                        levelmax = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, CellId_TenDADT[1], CellId_TenDADT[0]);
                    }

                    if (_soQuyetDinh.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_SoDADT[1], CellId_SoDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")));
                        levelmax = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, CellId_SoDADT[1], CellId_SoDADT[0]);
                    }

                    if (_ngayQuyetDinh.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_NgayDADT[1], CellId_NgayDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")));
                        levelmax = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, CellId_NgayDADT[1], CellId_NgayDADT[0]);
                    }

                    if (_coQuanBanHanh.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")));
                        levelmax = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0]);
                    }

                    // The project code rules stop at the first failure. A blank code gives E_37,
                    // and a code that ValidateBase.CheckMaSoThue rejects gives E_21. When the
                    // taxpayer code has 13 or 14 characters, its first 10 must match the project
                    // code's first 10, or the cell gets E_18.
                    if (_maSoDuAn.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_MSTDADT[1], CellId_MSTDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")));
                        levelmax = 2;
                    }
                    else if (!ValidateBase.CheckMaSoThue(_maSoDuAn.Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_MSTDADT[1], CellId_MSTDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21")));
                        levelmax = 2;
                    }
                    else if ((_htkkmst.Length == 13 || _htkkmst.Length == 14) && !_htkkmst.Substring(0, 10).Equals(_maSoDuAn.Substring(0, 10)))
                    {
                        // Example: a 13-character taxpayer code whose first 10 characters differ
                        // from the project code's first 10 turns the cell pink. A 10-character
                        // taxpayer code skips this comparison entirely.
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_MSTDADT[1], CellId_MSTDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18")));
                        levelmax = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, CellId_MSTDADT[1], CellId_MSTDADT[0]);
                    }

                    // tên chủ dự án chỉ được bỏ trống khi mã số dự án trùng mã số thuế người nộp
                    bool _trungMst = _htkkmst.Trim().Equals(_maSoDuAn.Trim()) || _htkkmst.Trim().Equals(_maSoDuAn.Trim().Replace("-", ""));
                    bool _thieuTenChu = _tenChuDuAn.Equals("");
                    // The owner name must be empty exactly when the project code equals the
                    // taxpayer code. The codes are compared after trimming, and again with hyphens
                    // removed from the project code. Example: equal codes with a name filled in,
                    // or different codes with no name, both get E_19, while equal codes with no
                    // name pass. The name is not trimmed, so only truly empty text counts as
                    // missing.
                    if ((_trungMst && !_thieuTenChu) || (!_trungMst && _thieuTenChu))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_TenChuDADT[1], CellId_TenChuDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")));
                        levelmax = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, CellId_TenChuDADT[1], CellId_TenChuDADT[0]);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, CellId_MSTDADT[1], CellId_MSTDADT[0]);
                    HTKKFile.RemoveValidate(sView, CellId_TenChuDADT[1], CellId_TenChuDADT[0]);
                    HTKKFile.RemoveValidate(sView, CellId_TenDADT[1], CellId_TenDADT[0]);
                    HTKKFile.RemoveValidate(sView, CellId_SoDADT[1], CellId_SoDADT[0]);
                    HTKKFile.RemoveValidate(sView, CellId_NgayDADT[1], CellId_NgayDADT[0]);
                    HTKKFile.RemoveValidate(sView, CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0]);
                }
                #endregion
                // Applies the final level to the first tab of the whole spread: pink for 2, yellow
                // for 1, and white for anything else, including a value above 2 carried in from
                // levelWarning.
                if (levelmax == 2) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (levelmax == 1) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region SupportImportXML

        /// <summary>
        /// Edits an imported XML document in place. For table 4 of sheet 1, it sets the default and
        /// first-row display flags to "0" and overwrites each matching cell node with its template
        /// default. Errors are logged and then rethrown to the caller.
        /// </summary>
        public void StartImportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, XmlNode xmlNode)
        {
            try
            {
                // A null sheet or table ends the method quietly, but an index past the end of the
                // collection throws, and that error is logged and rethrown.
                var _sheetInfo = ToKhaiInfo.SheetInfos[1];
                if (_sheetInfo == null) return;

                var _table = _sheetInfo.Tables[4];
                if (_table == null) return;

                _table.RowsInfo.RowDefaultDisplay = "0";
                _table.RowsValues[0].RowDisplay = "0";

                // The table path is used without its first segment, since xmlNode is already that
                // root node; a path with no '/' is used whole because IndexOf returns -1.
                XmlNodeList _lstTableNodes = xmlNode.SelectNodes(_table.TablePath.Remove(0, _table.TablePath.IndexOf('/')+1));
                // Each node matching the table path is one data row. Within it, every template
                // cell path is looked up relative to that row, and cells absent from the XML are
                // left alone. Example: 3 row nodes and 5 cell templates reset up to 15 nodes.
                for (int i = 0; i < _lstTableNodes.Count; i++)
                {
                    for (int j = 0; j < _table.RowsInfo.Cells.Count; j++)
                    {
                        XmlNode _node = _lstTableNodes[i].SelectSingleNode(_table.RowsInfo.Cells[j].Path);

                        if (_node != null)
                            _node.InnerText = _table.RowsInfo.Cells[j].DefaultValue;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion


        /// <summary>
        /// Reads the local system clock, so the result follows the machine's date and time zone.
        /// </summary>
        public int GetDefaultYear()
        {
            return DateTime.Now.Year;
        }

        /// <summary>
        /// Reads CT_54 from an earlier saved declaration, only for declaration type "C". It
        /// searches the folder named by the header's mst under DATAFILES, trying name patterns in
        /// the order GetPreperiodFileName_ThangQuy returns them. The first pattern with any
        /// matching file wins, and within that pattern the first matching file in GetFiles order.
        /// Returns null when nothing matches or the matched file has no value; errors are logged
        /// and rethrown.
        /// </summary>
        private double? GetPreperiod_CT32Value(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo)
        {
            try
            {
                double? value = null;
                List<string> fileNamePatterns = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);
                var folder = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                var directoryInfo = new DirectoryInfo(folder);
                var isCorrectionSupplement = periodInfo.LoaiToKhai.Equals("C");
                // All three conditions must hold. Any other declaration type, a missing folder or
                // an empty pattern list returns null without listing any files.
                if (directoryInfo.Exists && isCorrectionSupplement && fileNamePatterns.Count > 0)
                {
                    var fileInfos = directoryInfo.GetFiles();
                    if (fileInfos.Length > 0)
                    {
                        bool isFound = false;
                        foreach (var fileNamePattern in fileNamePatterns)
                        {
                            foreach (FileInfo fileInfo in fileInfos)
                            {
                                // Contains is a case-sensitive substring match on the file name,
                                // so one pattern can match several files; only the first one found
                                // is read.
                                if (fileInfo.Name.Contains(fileNamePattern))
                                {
                                    string val = GeneralFunctions.GetValueInXml(folder + "\\" + fileInfo.Name, cellId_ct32);
                                    // An empty value in the first matching file returns null at
                                    // once, without trying other files or patterns.
                                    if (string.IsNullOrEmpty(val))
                                    {
                                        return null;
                                    }
                                    value = Convert.ToDouble(val);
                                    isFound = true;
                                    break;
                                }
                            }
                            if (isFound)
                            {
                                break;
                            }
                        }
                    }
                }
                return value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Recomputes a day count on the second-to-last sheet when the edited cell at iRow and iCol
        /// is either the date cell or the soTienTraNSNN cell, both found by XML path in that
        /// sheet's static cells. The match uses the template indexes as they are, while the sheet
        /// reads subtract 1 from them, so iRow and iCol must use the template's numbering. Any
        /// failure, such as a date not in d/M/yyyy form, is logged and swallowed.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread,HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The sheet is chosen by its position from the end, so adding or removing a
                // trailing sheet changes which sheet is used; the same index also selects the
                // matching SheetInfos entry.
                var odrSheet02NCKT270 = winFpSpread.Sheets.Count - 2;
                #region tính số ngày chậm hoàn

                // The end date is read from row index 4 of column BG, with the same minus-one
                // column adjustment used elsewhere.
                var sessionEndDateStr = winFpSpread.Sheets[odrSheet02NCKT270].Cells[4, HTKKFile.ColumnLettersToIndex("BG") - 1].Text; //ngày nhập LHT
                var sessionEndDate = default(DateTime);
                // Empty text leaves DateTime's default value, but the count below runs only when
                // both dates are present.
                if (!string.IsNullOrEmpty(sessionEndDateStr))
                    sessionEndDate = DateTime.ParseExact(sessionEndDateStr, "d/M/yyyy", null); //ngày nhận đủ hồ sơ hoàn thuế

                var pathNgayLenhHoan = "PL01_KHBS/NOIDUNGGIAITHICH/ngay";
                var pathSoNgayNhanDuocHoanThue = "PL01_KHBS/NOIDUNGGIAITHICH/soNgayNhanDuocTienHoan";
                var pathSoTienChamHoan = "PL01_KHBS/NOIDUNGGIAITHICH/soTienChamNop";
                var pathSoTienTraNSNN = "PL01_KHBS/NOIDUNGGIAITHICH/soTienTraNSNN";

                var ngayLenhHoanCell = ToKhaiInfo.SheetInfos[odrSheet02NCKT270].StaticCells.Find(cell => cell.Path.Equals(pathNgayLenhHoan));
                var soNgayNhanDuocHoanThueCell = ToKhaiInfo.SheetInfos[odrSheet02NCKT270].StaticCells.Find(cell => cell.Path.Equals(pathSoNgayNhanDuocHoanThue));
                var soTienChamHoanCell = ToKhaiInfo.SheetInfos[odrSheet02NCKT270].StaticCells.Find(cell => cell.Path.Equals(pathSoTienChamHoan));
                var soTienTraNSNNCell = ToKhaiInfo.SheetInfos[odrSheet02NCKT270].StaticCells.Find(cell => cell.Path.Equals(pathSoTienTraNSNN));

                // kiểm tra ô NNLHT
                if ((ngayLenhHoanCell.CellTemplate.RowIndex == iRow && ngayLenhHoanCell.CellTemplate.ColIndex == iCol) || (soTienTraNSNNCell.CellTemplate.RowIndex == iRow && soTienTraNSNNCell.CellTemplate.ColIndex == iCol))
                {
                    var hoanThueNgay = winFpSpread.Sheets[odrSheet02NCKT270].Cells[ngayLenhHoanCell.CellTemplate.RowIndex - 1, ngayLenhHoanCell.CellTemplate.ColIndex-1].Text;
                    var hoanThueNgayDateTime = default(DateTime);
                    if (!string.IsNullOrEmpty(hoanThueNgay)) hoanThueNgayDateTime = DateTime.ParseExact(hoanThueNgay, "d/M/yyyy", null);

                    // Example: an end date five days after the order date gives 5; an end date
                    // three days before it gives -3, which is stored as 0.
                    if (!string.IsNullOrEmpty(sessionEndDateStr) && !string.IsNullOrEmpty(hoanThueNgay))
                    {
                        // Both dates parse to midnight, so the difference is whole days and
                        // TimeSpan.Days gives the exact count.
                        var duration = sessionEndDate - hoanThueNgayDateTime; // tính số ngày chậm nộp

                        var number = duration.Days;
                        if (number < 0) number = 0;

                        winFpSpread.Sheets[odrSheet02NCKT270].Cells[soNgayNhanDuocHoanThueCell.CellTemplate.RowIndex - 1,
                                                                soNgayNhanDuocHoanThueCell.CellTemplate.ColIndex - 1].Value = number;

                        // After the day count is written, the amount cell is pointed at cell BE5,
                        // so the spreadsheet computes the amount instead of this code.
                        winFpSpread.Sheets[odrSheet02NCKT270].Cells[soTienChamHoanCell.CellTemplate.RowIndex - 1, soTienChamHoanCell.CellTemplate.ColIndex - 1].Formula = "BE5"; // công thức tính
                    }
                }
                

                #endregion
            }
            catch (Exception ex)
            {
                // The exception is only logged, so an edit that fails here leaves whatever was
                // written before the failure and no further change.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
