/*
 * Binds the tax-office location cells when the declaration grid is created, and validates a fixed
 * set of cells on sheet 0. Each failing cell is marked pink with a message, and tab 0 is coloured
 * from the level found. AutoBindData_0 loads header information for the taxpayer's tax code and
 * passes the coordinates of the cells in rows 69 to 75 to a shared helper. isValidDuLieuTK runs
 * Validate_0, then colours every other tab from the caller's warning levels. Validate_0 clears
 * earlier marks, then checks required cells, two dates and a tax code, raising its local level to
 * 2 on any failure.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;


namespace TAX.HTKK.Business
{
    public class CorporateTaxDeclaration80
    {
        /// <summary>
        /// Spreadsheet-style ids of name and code pairs in rows 69, 71 and 73 and a single cell in
        /// row 75. The properties below parse them again on every access.
        /// </summary>
        private string cellId_ct09d = "I_69";
        private string cellId_ct09dMa = "BL_69";

        private string cellId_ct09c = "I_71";
        private string cellId_ct09cMa = "BL_71";

        private string cellId_ct09b = "I_73";
        private string cellId_ct09bMa = "BL_73";

        private string cellId_ct09a = "P_75";

        private int[] CellId_ct09d
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct09d); }
        }

        private int[] CellId_ct09dMa
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct09dMa); }
        }

        private int[] CellId_ct09c
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct09c); }
        }

        private int[] CellId_ct09cMa
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct09cMa); }
        }

        private int[] CellId_ct09b
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct09b); }
        }

        private int[] CellId_ct09bMa
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct09bMa); }
        }

        private int[] CellId_ct09a
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct09a); }
        }

        /// <summary>
        /// Bind dữ liệu khi khởi tạo tờ khai
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Header info is fetched again by the tax code in TTinChung, and its two
                // tax-office codes are what gets passed on to the helper.
                HTKKCMCTTinChungInfo ttinchung = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);

                // Any exception here, including one caused by a null header record, is logged and
                // not rethrown.
                GeneralFunctions.ThayDoiTinhTheoCQT2Cap(ttinchung.maCQTCapCuc, ttinchung.maCQTNoiNop, sView, PeriodInfo, CellId_ct09d, CellId_ct09dMa,
                    CellId_ct09c, CellId_ct09cMa, CellId_ct09b, CellId_ct09bMa, CellId_ct09a, null, null, false);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm sử lý sự kiện khi thay đổi giá trị của một cell trên văn bản
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
             
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Hàm thực hiện validate dữ liệu
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 logs its own exceptions, so one raised there never reaches the catch
                // below.
                this.Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // Tab colouring follows the same rule as the older version. Validate_0 writes
                // its result only to tab 0, not back into levelWarning, so this loop uses the
                // levels the caller passed in and leaves tab 0 as Validate_0 coloured it.
                int sheetIndex, levelsheet;
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    sheetIndex = item.Key;
                    levelsheet = item.Value;
                    if (sheetIndex == 0)
                        continue;

                    if (levelsheet == 2)
                        winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Pink;
                    else if (levelsheet == 1 && winFpSpread.TabStrip[sheetIndex].BackColor == System.Drawing.Color.White)
                        winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.Yellow;
                    else if (levelsheet != 1)
                        winFpSpread.TabStrip[sheetIndex].BackColor = System.Drawing.Color.White;
                }

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Logs and rethrows, so callers see an exception instead of a false result.
                throw ex;
            }
        }
    
        /// <summary>
        /// Validate dữ liệu tờ khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                int levelSheet = 0;
                // levelSheet starts at the caller's level for sheet 0, or 0 if absent, and is only
                // ever raised to 2 below. So a level 1 passed in still gives a yellow tab when no
                // check fails.
                levelWarning.TryGetValue(0, out levelSheet);
                #region Tờ khai
                int[] id29 = GeneralFunctions.ArrayCellId("V_46");
                int[] id22 = GeneralFunctions.ArrayCellId("AP_48");
                int[] id24 = GeneralFunctions.ArrayCellId("I_52");
                int[] id25 = GeneralFunctions.ArrayCellId("I_54");
                int[] id26 = GeneralFunctions.ArrayCellId("I_56");
                int[] id27 = GeneralFunctions.ArrayCellId("I_58");
                int[] id28 = GeneralFunctions.ArrayCellId("I_71");
                int[] id31 = GeneralFunctions.ArrayCellId("I_73");
                int[] id4 = GeneralFunctions.ArrayCellId("P_75");
                int[] id39 = GeneralFunctions.ArrayCellId("U_77");
                int[] id40 = GeneralFunctions.ArrayCellId("AC_77");
                int[] id41 = GeneralFunctions.ArrayCellId("AC_79");

                // Message texts are read from column E cells of the sheet itself: E_22 is used for
                // empty values, E_23 for a failed tax-code check, E_34 for a future date and E_35
                // for a wrong tax-code length.
                string messageValue = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                string messageItem1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_17"));
                string itemValue7 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));
                string messageNgayCap = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34"));
                string messageDoDaiMst = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35"));

                //Xoa validate
                HTKKFile.RemoveValidate(sView, id22[1], id22[0], false);
                // Marks on the tax-code and date cells are cleared first. The clearing must come
                // before the checks, or the marks set below would be removed.
                HTKKFile.RemoveValidate(sView, id40[1], id40[0], false);
                HTKKFile.RemoveValidate(sView, id41[1], id41[0], false);

                // Required cells: each is cleared, then marked with the E_22 message if its
                // trimmed text is empty.
                string listCellValidate = "V_46~I_52~I_56~I_58~I_73~P_75~U_77";
                string[] arrCellValidate = listCellValidate.Split('~');
                int j;
                int[] cord;

                // string.Split always returns at least one element, so this guard and the one
                // below are always true.
                if (arrCellValidate.Length > 0)
                {
                    for (j = 0; j < arrCellValidate.Length; j++)
                    {
                        cord = GeneralFunctions.ArrayCellId(arrCellValidate[j]);
                        HTKKFile.RemoveValidate(sView, cord[1], cord[0], false);
                    }
                }

                // có giá trị
                string value;
                if (arrCellValidate.Length > 0)
                {
                    for (j = 0; j < arrCellValidate.Length; j++)
                    {
                        cord = GeneralFunctions.ArrayCellId(arrCellValidate[j]);
                        // Cell Text is checked rather than Value, so a cell showing only spaces
                        // counts as empty after Trim.
                        value = sView.Cells[cord[1], cord[0]].Text.Trim();
                        if (String.IsNullOrEmpty(value) == true)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cord[1], cord[0], messageValue, 0);
                            levelSheet = 2;
                        }
                    }
                }

                // Nv1.1 Ngày trả
                DateTime now = DateTime.Now;
                // Both dates follow the same rules. Empty gives the E_22 message, text not
                // matching dd/MM/yyyy gives message 0071, and a date later than now gives the E_34
                // message. A date equal to today parses to midnight, which is not later than
                // DateTime.Now, so it passes.
                string value40 = sView.Cells[id40[1], id40[0]].Text.Trim();
                if (String.IsNullOrEmpty(value40) == false)
                {
                    DateTime outDateTime;
                    if (HTKKFormater.IsDateTime(value40, "dd/MM/yyyy", out outDateTime) == false)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, id40[1], id40[0], HTKKFile.GetMessage("0071"), 0);
                        levelSheet = 2;
                    }
                    else if (DateTime.Compare(outDateTime, now) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, id40[1], id40[0], messageNgayCap, 0);
                        levelSheet = 2;
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sView, id40[1], id40[0], messageValue, 0);
                    levelSheet = 2;
                }

                // Nv1.2 Ngày cấp
                string value41 = sView.Cells[id41[1], id41[0]].Text.Trim();
                if (String.IsNullOrEmpty(value41) == false)
                {
                    DateTime outDateTime;
                    if (HTKKFormater.IsDateTime(value41, "dd/MM/yyyy", out outDateTime) == false)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, id41[1], id41[0], HTKKFile.GetMessage("0071"), 0);
                        levelSheet = 2;
                    }
                    else if (DateTime.Compare(outDateTime, now) > 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, id41[1], id41[0], messageNgayCap, 0);
                        levelSheet = 2;
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sView, id41[1], id41[0], messageValue, 0);
                    levelSheet = 2;
                }

                // Nv3 ct22 phải đúng định dạng mã số thuế
                string value22 = sView.Cells[id22[1], id22[0]].Text.Trim();
                // Tax-code rules go by trimmed length: 10 or 13 characters must pass
                // CheckMaSoThue, 9 or 12 are accepted with no further test, and any other length
                // gets the E_35 message. For example, an 11-character value is marked for length,
                // while a 12-character one is not checked further.
                if (String.IsNullOrEmpty(value22) == false)
                {
                    if (value22.Length == 10 || value22.Length == 13)
                    {
                        //Kiem tra ma so thue
                        if (ValidateBase.CheckMaSoThue(value22) == false)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, id22[1], id22[0], itemValue7, 0);
                            levelSheet = 2;
                        }
                    }
                    else if (value22.Length != 9 && value22.Length != 12)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, id22[1], id22[0], messageDoDaiMst, 0);
                        levelSheet = 2;
                    }
                }
                else
                {
                    HTKKFile.SetNodeBackGroundPink(sView, id22[1], id22[0], messageValue, 0);
                    levelSheet = 2;
                }

                // Set lại màu tab
                if (levelSheet == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (levelSheet == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
