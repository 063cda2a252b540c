/*
 * Fills and checks one sheet of a FarPoint Spread tax form that describes an investment project.
 * AutoBindData_0 first seeds a carried-forward amount from the taxpayer's earlier saved return,
 * through GetPreperiod_CT32Value. It then copies the project's details from a per-taxpayer XML
 * registry into fixed cells, through getTTDuAnDT. isValidDuLieuTK later runs checkTKChinh, which
 * reads those cells back, marks each empty or invalid one pink with a message and colours the
 * first sheet tab by the worst result. Both data files are looked up under HTKKConfig.DATAFILES in
 * a folder named after the header tax code.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Xml;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities;
using System.Linq.Expressions;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds only fixed cell ids that no shown method changes, so one instance can serve repeated
    /// bind and validate calls.
    /// </summary>
    public class ProjectVatSheet02
    {
        #region Properties
        /// <summary>
        /// Cell ids are written as column letters, an underscore and a row number. The properties
        /// below parse each id into an int[] that this class indexes as [1] for the row and [0] for
        /// the column of sView.Cells.
        /// </summary>
        private string cellId_ct21 = "CT_70";
        private string cellId_ct21a = "CT_71";
        private string cellId_ct22 = "BW_73";
        private string cellId_ct23 = "CT_73";
        private string cellId_ct24 = "BW_76";
        private string cellId_ct25 = "CT_76";
        private string cellId_ct26 = "BW_77";
        private string cellId_ct27 = "CT_77";
        private string cellId_ct28 = "CT_78";
        private string cellId_ct28a = "CT_79";
        private string cellId_ct29 = "CT_81";
        private string cellId_ct30 = "CT_82";
        private string cellId_ct31 = "CT_83";
        /// <summary>
        /// Also passed as a raw string to GetValueInXml to read this cell's stored value out of an
        /// earlier saved file, so the id must match how that file names the cell.
        /// </summary>
        private string cellId_ct32 = "CT_84";

        /// <summary>
        /// Project-detail cells are filled by AutoBindData_0 and checked by checkTKChinh. The
        /// district cells are only given a cell type and checked; no registry field is written to
        /// them.
        /// </summary>
        private string cellId_MaHSDADT = "AS_9";
        private string cellId_TenDADT = "W_20";
        private string cellId_DiaChiDADT = "AG_28";
        private string cellId_TinhDADT = "W_24";
        private string cellId_MaTinhDADT = "DO_24";
        private string cellId_HuyenDADT = "BP_24";
        private string cellId_MaHuyenDADT = "DP_24";
        private string cellId_XaDADT = "W_26";
        private string cellId_MaXaDADT = "DO_26";
        private string cellId_SoDADT = "AG_31";
        private string cellId_NgayDADT = "BL_31";
        private string cellId_CoQuanBHDADT = "CB_31";
        private string cellId_MSTDADT = "AG_35";
        private string cellId_TenChuDADT = "AG_33";


        #region CellID Ct21
        /// <summary>
        /// Parsed again on every read, so each use in a method makes a fresh ArrayCellId call;
        /// every property in this region follows the same pattern.
        /// </summary>
        private int[] CellId_ct21
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct21);
            }
        }
        #endregion

        #region CellID Ct21a
        private int[] CellId_ct21a
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct21a);
            }
        }
        #endregion

        #region CellID Ct22
        private int[] CellId_ct22
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct22);
            }
        }
        #endregion

        #region CellID Ct23
        private int[] CellId_ct23
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct23);
            }
        }
        #endregion

        #region CellID Ct24
        private int[] CellId_ct24
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct24);
            }
        }
        #endregion

        #region CellID Ct25
        private int[] CellId_ct25
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct25);
            }
        }
        #endregion

        #region CellID Ct26
        private int[] CellId_ct26
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct26);
            }
        }
        #endregion

        #region CellID Ct27
        private int[] CellId_ct27
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct27);
            }
        }
        #endregion

        #region CellID Ct28
        private int[] CellId_ct28
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct28);
            }
        }
        #endregion

        #region CellID Ct28a
        private int[] CellId_ct28a
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct28a);
            }
        }
        #endregion

        #region CellID Ct29
        private int[] CellId_ct29
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct29);
            }
        }
        #endregion

        #region CellID Ct30
        private int[] CellId_ct30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct30);
            }
        }
        #endregion

        #region CellID Ct31
        private int[] CellId_ct31
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct31);
            }
        }
        #endregion

        #region CellID Ct32
        private int[] CellId_ct32
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct32);
            }
        }
        #endregion

        #region CellId_MaHSDADT
        private int[] CellId_MaHSDADT { get { return GeneralFunctions.ArrayCellId(cellId_MaHSDADT); } }
        #endregion

        #region CellId_TenDADT
        private int[] CellId_TenDADT { get { return GeneralFunctions.ArrayCellId(cellId_TenDADT); } }
        #endregion

        #region CellId_DiaChiDADT
        private int[] CellId_DiaChiDADT { get { return GeneralFunctions.ArrayCellId(cellId_DiaChiDADT); } }
        #endregion

        #region CellId_TinhDADT
        private int[] CellId_TinhDADT { get { return GeneralFunctions.ArrayCellId(cellId_TinhDADT); } }
        #endregion

        #region CellId_MaTinhDADT
        private int[] CellId_MaTinhDADT { get { return GeneralFunctions.ArrayCellId(cellId_MaTinhDADT); } }
        #endregion

        #region CellId_HuyenDADT
        private int[] CellId_HuyenDADT { get { return GeneralFunctions.ArrayCellId(cellId_HuyenDADT); } }
        #endregion

        #region CellId_MaHuyenDADT
        private int[] CellId_MaHuyenDADT { get { return GeneralFunctions.ArrayCellId(cellId_MaHuyenDADT); } }
        #endregion

        #region CellId_XaDADT
        private int[] CellId_XaDADT { get { return GeneralFunctions.ArrayCellId(cellId_XaDADT); } }
        #endregion

        #region CellId_MaXaDADT
        private int[] CellId_MaXaDADT { get { return GeneralFunctions.ArrayCellId(cellId_MaXaDADT); } }
        #endregion

        #region CellId_SoDADT
        private int[] CellId_SoDADT { get { return GeneralFunctions.ArrayCellId(cellId_SoDADT); } }
        #endregion

        #region CellId_NgayDADT
        private int[] CellId_NgayDADT { get { return GeneralFunctions.ArrayCellId(cellId_NgayDADT); } }
        #endregion

        #region CellId_CoQuanBHDADT
        private int[] CellId_CoQuanBHDADT { get { return GeneralFunctions.ArrayCellId(cellId_CoQuanBHDADT); } }
        #endregion

        #region CellId_MSTDADT
        private int[] CellId_MSTDADT { get { return GeneralFunctions.ArrayCellId(cellId_MSTDADT); } }
        #endregion

        #region CellId_TenChuDADT
        private int[] CellId_TenChuDADT { get { return GeneralFunctions.ArrayCellId(cellId_TenChuDADT); } }
        #endregion

        #endregion

        #region Event and Function
        #region AutoBindDatach08HDSD
        /// <summary>
        /// TTinChung and DicSheet are not read here. Any exception, including those the two helpers
        /// rethrow after logging, is logged and swallowed. Cells set before the failure keep their
        /// new values, and the rest stay as they were.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {

            try
            {
                // Kỳ này kê khai
                int r = 69;
                // With the -1 on the column, zero-based row 69 targets the cell that the DO70
                // formula below refers to in A1 notation.
                int c = HTKKFile.ColumnLettersToIndex("DO") - 1;

                // A null result comes when the return is not of type C, no earlier file matches,
                // or the stored value is empty. It is written as 0 so the cell is never left
                // blank.
                double? value = GetPreperiod_CT32Value(PeriodInfo, ToKhaiInfo, HeaderInfo);
                if (value != null)
                {
                    sView.Cells[r, c].Value = value;
                }
                else
                {
                    sView.Cells[r, c].Value = 0d;
                }
                // When data was read from a file, or the return type is B, the formula is removed
                // so the loaded or typed value stands. Otherwise CT_70 mirrors DO70. For type B
                // the helper returns null, so DO70 holds 0.
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile || PeriodInfo.LoaiToKhai == "B")
                {
                    sView.Cells[CellId_ct21[1], CellId_ct21[0]].ResetFormula();
                }
                else
                {
                    sView.Cells[CellId_ct21[1], CellId_ct21[0]].Formula = "DO70";
                }

                // Bind mã của dự án

                sView.Cells[CellId_MaHSDADT[1], CellId_MaHSDADT[0]].Text = PeriodInfo.MaHSDuAnDT;
                
                // One TextCellType instance is shared by the province, district and commune cells,
                // so changing its settings later would change all three.
                TextCellType dralavoMltp = new TextCellType();
                dralavoMltp.WordWrap = true;
                dralavoMltp.Multiline = true;
                sView.Cells[CellId_TinhDADT[1], CellId_TinhDADT[0]].CellType = dralavoMltp;
                sView.Cells[CellId_HuyenDADT[1], CellId_HuyenDADT[0]].CellType = dralavoMltp;
                sView.Cells[CellId_XaDADT[1], CellId_XaDADT[0]].CellType = dralavoMltp;

                // Bind thông tin của dự án theo mã dự án
                string[] rowDi = getTTDuAnDT(PeriodInfo.MaHSDuAnDT, HeaderInfo);
                // getTTDuAnDT gives null when the registry file is missing or no record matches
                // the code, and then the project cells are left untouched. A matching record must
                // have at least 22 fields, since indexes up to 21 are read. A shorter one throws
                // IndexOutOfRangeException, which the outer catch logs after the earlier cells are
                // already set.
                if (rowDi != null && rowDi.Length > 0)
                {
                    sView.Cells[CellId_TenDADT[1], CellId_TenDADT[0]].Text = rowDi[3];

                    // Fields 5 to 8 fill the province and commune name and code cells in pairs.
                    // Field 20 is passed through FormatStringToDate before display.
                    sView.Cells[CellId_TinhDADT[1], CellId_TinhDADT[0]].Text = rowDi[5];
                    sView.Cells[CellId_MaTinhDADT[1], CellId_MaTinhDADT[0]].Text = rowDi[6];
                    sView.Cells[CellId_XaDADT[1], CellId_XaDADT[0]].Text = rowDi[7];
                    sView.Cells[CellId_MaXaDADT[1], CellId_MaXaDADT[0]].Text = rowDi[8];

                    // Địa chỉ
                    sView.Cells[CellId_DiaChiDADT[1], CellId_DiaChiDADT[0]].Text = rowDi[4];

                    // Tên chủ dự án
                    sView.Cells[CellId_TenChuDADT[1], CellId_TenChuDADT[0]].Text = rowDi[9];
                    // MST
                    sView.Cells[CellId_MSTDADT[1], CellId_MSTDADT[0]].Text = rowDi[10];
                    // QD
                    sView.Cells[CellId_SoDADT[1], CellId_SoDADT[0]].Text = rowDi[19];
                    // NGay ky
                    sView.Cells[CellId_NgayDADT[1], CellId_NgayDADT[0]].Text = HTKKFormater.FormatStringToDate(rowDi[20]);
                    // Co quan ban hanh
                    sView.Cells[CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0]].Text = rowDi[21];
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Event ValidateData

        /// <summary>
        /// Always returns true. The outcome shows only through cell backgrounds and the tab colour
        /// set by checkTKChinh, which works on Sheets[0] alone.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            return true;
        }

        #region Event Kiem Tra To Khai Chinh

        /// <summary>
        /// Each check first clears its cell's mark and then, on failure, sets it pink with a
        /// message and raises isExit to 2. Checks do not stop early, so every bad cell is marked in
        /// one pass. Exceptions are logged and swallowed, which leaves the tab colour unchanged.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int isExit = 0;
                // Starts from the level stored under key 0, or from 0 when that key is absent. The
                // local value changes below but is not written back to levelWarning. Only a stored
                // 1 with no failed check gives the yellow tab.
                levelWarning.TryGetValue(0, out isExit);

                // Values are read once, up front, as displayed text, so the checks below test what
                // each cell shows rather than its underlying value.
                string tenDADT = sView.Cells[CellId_TenDADT[1], CellId_TenDADT[0]].Text;
                string tinhDADT = sView.Cells[CellId_TinhDADT[1], CellId_TinhDADT[0]].Text;
                string xaDADT = sView.Cells[CellId_XaDADT[1], CellId_XaDADT[0]].Text;
                string diaChiDADT = sView.Cells[CellId_DiaChiDADT[1], CellId_DiaChiDADT[0]].Text;
                string soDADT = sView.Cells[CellId_SoDADT[1], CellId_SoDADT[0]].Text;
                string ngayDADT = sView.Cells[CellId_NgayDADT[1], CellId_NgayDADT[0]].Text;
                string coQuanBHDADT = sView.Cells[CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0]].Text;
                string mstDADT = sView.Cells[CellId_MSTDADT[1], CellId_MSTDADT[0]].Text;
                string mst = HeaderInfo.mst;



                #region Check Ten_DADT
                HTKKFile.RemoveValidateBackGround1(sView, CellId_TenDADT[1], CellId_TenDADT[0]);
                if (string.IsNullOrEmpty(tenDADT))
                {
                    // Every empty-field check in this method uses the same E_37 message, while
                    // format and range failures use E_21, E_45, E_18 or message 0071.
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_TenDADT[1], CellId_TenDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")), 0);
                    isExit = 2;
                }
                #endregion

                #region Check Tỉnh/Huyện/Xã
                // Reloads header info by the tax code in TTinChung. Its two tax office codes go to
                // the call below, whose true result is treated as a failure.
                HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                if (GeneralFunctions.CheckTinhTheoCQTDbhc(headerInfo.maCQTCapCuc, headerInfo.maCQTNoiNop, sView, PeriodInfo, CellId_TinhDADT, CellId_MaTinhDADT, CellId_HuyenDADT, CellId_MaHuyenDADT, CellId_XaDADT, CellId_MaXaDADT, null, null, null, true, true))
                {
                    isExit = 2;
                }

                #endregion


                #region Check Dia_Chi_DADT
                HTKKFile.RemoveValidateBackGround1(sView, CellId_DiaChiDADT[1], CellId_DiaChiDADT[0]);
                if (string.IsNullOrEmpty(diaChiDADT))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_DiaChiDADT[1], CellId_DiaChiDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")), 0);
                    isExit = 2;
                }
                #endregion

                #region Check Tinh_DADT
                // Runs after the administrative-unit check above and resets the province, district
                // and commune cells again. An isExit of 2 set by that check is not undone.
                HTKKFile.RemoveValidateBackGround1(sView, CellId_TinhDADT[1], CellId_TinhDADT[0]);
                HTKKFile.RemoveValidateBackGround1(sView, CellId_HuyenDADT[1], CellId_HuyenDADT[0]);
                HTKKFile.RemoveValidateBackGround1(sView, CellId_XaDADT[1], CellId_XaDADT[0]);
                if (string.IsNullOrEmpty(tinhDADT))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_TinhDADT[1], CellId_TinhDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")), 0);
                    isExit = 2;
                }
                // Only the province and commune names must be non-empty here; the district name
                // has no emptiness check in this block.
                if (string.IsNullOrEmpty(xaDADT))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_XaDADT[1], CellId_XaDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")), 0);
                    isExit = 2;
                }
                #endregion

                #region Check So_DADT

                HTKKFile.RemoveValidateBackGround1(sView, CellId_SoDADT[1], CellId_SoDADT[0]);
                if (string.IsNullOrEmpty(soDADT))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_SoDADT[1], CellId_SoDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")), 0);
                    isExit = 2;
                }
                #endregion

                #region Check Ngay_DADT
                HTKKFile.RemoveValidateBackGround1(sView, CellId_NgayDADT[1], CellId_NgayDADT[0]);
                if (string.IsNullOrEmpty(ngayDADT))
                {

                    HTKKFile.SetNodeBackGroundPink(sView, CellId_NgayDADT[1], CellId_NgayDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")), 0);
                    isExit = 2;
                }
                else
                {
                    DateTime temp;
                    // The text must parse as dd/MM/yyyy; otherwise message 0071 is used. A parsed
                    // date equal to today passes, while tomorrow's date fails with E_45.
                    if (!HTKKFormater.IsDateTime(ngayDADT, "dd/MM/yyyy", out temp))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_NgayDADT[1], CellId_NgayDADT[0], HTKKFile.GetMessage("0071"), 0);
                        isExit = 2;
                    }
                    else if (temp.CompareTo(DateTime.Today) > 0)
                    {
                        // Kiem tra ngay cua du an dau tu phải nho hon hoac bang ngay hien tai
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_NgayDADT[1], CellId_NgayDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_45")), 0);
                        isExit = 2;
                    }
                }


                #endregion


                #region Check CoQuanBH_DADT
                HTKKFile.RemoveValidateBackGround1(sView, CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0]);
                if (string.IsNullOrEmpty(coQuanBHDADT))
                {

                    HTKKFile.SetNodeBackGroundPink(sView, CellId_CoQuanBHDADT[1], CellId_CoQuanBHDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")), 0);
                    isExit = 2;
                }
                #endregion

                #region Check MST_DADT
                HTKKFile.RemoveValidateBackGround1(sView, CellId_MSTDADT[1], CellId_MSTDADT[0]);
                if (string.IsNullOrEmpty(mstDADT))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_MSTDADT[1], CellId_MSTDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")), 0);
                    isExit = 2;
                }
                else
                {
                    // The code is trimmed only for this format check; the prefix comparison below
                    // uses the untrimmed text.
                    if (!ValidateBase.CheckMaSoThue(mstDADT.Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_MSTDADT[1], CellId_MSTDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21")), 0);
                        isExit = 2;

                    }
                    else
                    {
                        // With a 13- or 14-character header code, the first 10 characters of both
                        // codes must match. For example, a header code of ten digits, a dash and
                        // three digits passes only when the project code starts with the same ten
                        // digits. Header codes of other lengths skip this comparison.
                        if (mst.Length == 13 || mst.Length == 14)
                        {
                            if (!mst.Substring(0, 10).Equals(mstDADT.Substring(0, 10)))
                            {
                                // Kiểm tra mã số thuế của Dự án đầu tư nằm trong chính chủ sở hữu
                                HTKKFile.SetNodeBackGroundPink(sView, CellId_MSTDADT[1], CellId_MSTDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18")), 0);
                                isExit = 2;
                            }
                        }
                    }

                }
                #endregion


                // Change back Color
                if (isExit == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (isExit == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #endregion


        #endregion
        #endregion

        #region Controls

        /// <summary>
        /// Current year from the local system clock, not taken from the period being declared.
        /// </summary>
        public int GetDefaultYear()
        {
            return DateTime.Now.Year;
        }

        /// <summary>
        /// Reads the stored CT_84 value from an earlier return of the same taxpayer. Only returns
        /// of type C search; other types, a missing folder, an empty candidate list or no matching
        /// file all give null. Errors are logged and rethrown to the caller.
        /// </summary>
        private double? GetPreperiod_CT32Value(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo)
        {
            try
            {
                double? result = null;

                // Candidate name fragments are tried in list order, so an earlier entry wins when
                // files for several of them exist.
                List<string> prePeriodFileName = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);
                string dirPath = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                DirectoryInfo di = new DirectoryInfo(dirPath);

                // Equals throws on a null LoaiToKhai, which the catch logs and rethrows.
                bool isChinhThuc = periodInfo.LoaiToKhai.Equals("C");
                if (di.Exists && isChinhThuc && prePeriodFileName.Count > 0)
                {
                    FileInfo[] fileInfos = di.GetFiles();

                    if (fileInfos.Length > 0)
                    {
                        bool isFind = false;
                        string temp;
                        foreach (string fileName in prePeriodFileName)
                        {
                            foreach (var file in fileInfos)
                            {
                                // Matching is by substring of the file name, and files are scanned
                                // in the order GetFiles returns them; the first hit for a fragment
                                // is used.
                                if (file.Name.Contains(fileName))
                                {
                                    // The cell id string names the value to read inside the saved
                                    // file, so the amount carried forward is the earlier return's
                                    // CT_84.
                                    temp = GeneralFunctions.GetValueInXml(dirPath + "\\" + file.Name, cellId_ct32);
                                    // An empty stored value ends the whole search with null, even
                                    // if a later fragment would match another file; AutoBindData_0
                                    // then writes 0.
                                    if (string.IsNullOrEmpty(temp))
                                    {
                                        return null;
                                    }
                                    // A non-numeric value throws FormatException here. It is
                                    // logged and rethrown, and AutoBindData_0 then logs it again.
                                    result = Convert.ToDouble(temp);
                                    isFind = true;
                                    break;
                                }
                            }

                            // Leaves the outer loop as soon as one file has been read, so at most
                            // one file is parsed per call.
                            if (isFind)
                            {
                                break;
                            }
                        }
                    }
                }

                return result;
            }
            catch (Exception e)
            {

                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, e);
                throw e;
            }
        }

        /// <summary>
        /// Finds a project record in the taxpayer's DK_Ma_du_an_DT_100.xml registry. Each RowData
        /// element's text is one record with fields separated by ###. The first record whose field
        /// 1 equals maDADT is returned whole, and callers index its fields by position. Gives null
        /// when the file is absent or nothing matches; errors are logged and rethrown.
        /// </summary>
        private String[] getTTDuAnDT(string maDADT, HTKKHeaderInfo headerInfo)
        {
            try
            {
                string dirPath = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                string csvPath = dirPath + "\\DK_Ma_du_an_DT_100.xml";

                if (File.Exists(csvPath))
                {
                    XmlDataDocument xmldoc = new XmlDataDocument();
                    // With no resolver, external resources such as a DTD named in the file are not
                    // fetched while loading.
                    xmldoc.XmlResolver = null;
                    using (FileStream fs = new FileStream(csvPath, FileMode.Open,
                                                                    FileAccess.Read))
                    {
                        // The stream is closed right after loading; the parsed document stays in
                        // memory for the search.
                        xmldoc.Load(fs);
                    }


                    XmlNodeList myData = xmldoc.GetElementsByTagName("RowData");

                    // Tach cac truong = ###
                    foreach (XmlNode node in myData)
                    {
                        // InnerText joins the text of all child nodes, so field positions after
                        // the split depend on the ### separators appearing in that joined text.
                        string line = node.InnerText;
                        string[] dataTofind = Regex.Split(line, "###");
                        // A record without ### splits into one field and throws here, which is
                        // logged and rethrown. The comparison is exact and case-sensitive, with no
                        // trimming.
                        if (dataTofind[1] == maDADT)
                        {
                            return dataTofind;
                        }
                    }
                }

                return null;
            }
            catch (Exception e)
            {

                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, e);
                throw e;
            }
        }

        #endregion

    }
}
