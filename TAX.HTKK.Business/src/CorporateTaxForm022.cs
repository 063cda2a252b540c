/*
 * Drives sheet 0 of a form held in a FarPoint spread. AutoBindData_0 fills defaults from the
 * period and shared filer info, CellChange_0 and ButtonClick_0 react to edits and checkbox clicks,
 * and isValidDuLieuTK runs Validate_0 and then colours the tab strip. Cells are addressed by
 * string ids that GeneralFunctions.ArrayCellId turns into int pairs, with element 1 used as the
 * row and element 0 as the column. The class holds only fixed cell ids, so the handlers share data
 * through cell values such as the currency code at BH_92 and the filer checkboxes at P_65 and
 * AC_65. Each public method logs any exception under its own name and rethrows it.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities;
using System.Drawing;
using System.Windows.Forms;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using System.Xml.Serialization;

namespace TAX.HTKK.Business
{
    public class CorporateTaxForm022
    {
        /// <summary>
        /// Three option cells on one row that AutoBindData_0 sets from
        /// PeriodInfo.TieuMucHachToanVal, ticking exactly one of them.
        /// </summary>
        private string cellId_ct01Val = "O_30";
        private string cellId_ct02Val = "P_30";
        private string cellId_ct03Val = "Q_30";
        /// <summary>
        /// The two filer checkboxes. ButtonClick_0 clears one when the other is ticked, and
        /// Validate_0 requires exactly one ticked when an agent tax code is present.
        /// </summary>
        private string cellId_ct16_donvi = "P_65";
        private string cellId_ct16_daily = "AC_65";
        /// <summary>
        /// Unlike the properties below, these two pairs are parsed once when the object is built;
        /// AutoBindData_0 writes the settlement name and code into them.
        /// </summary>
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_30");
        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("I_30");
        /// <summary>
        /// Cell ids joined by "###" and passed as one string to changFormatCell together with the
        /// currency code. It covers the five checked totals plus AV_99, AV_100, AV_105 and AV_109.
        /// </summary>
        private string cellFormat = "AV_99###AV_100###AV_101###AV_103###AV_105###AV_107###AV_108###AV_109###AV_110";
        //Hạch toán
        private int[] CellId_ct01Val
        {
            // Each access parses the id string again; nothing is cached, so reading [1] and then
            // [0] parses it twice.
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct01Val);
            }
        }

        private int[] CellId_ct02Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct02Val);
            }
        }

        private int[] CellId_ct03Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct03Val);
            }
        }

        private int[] CellId_ct16_donvi
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct16_donvi);
            }
        }

        private int[] CellId_ct16_daily
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct16_daily);
            }
        }

        /// <summary>
        /// Receives one of the fixed text values that AutoBindData_0 picks in the same switch case
        /// as the option cells.
        /// </summary>
        private int[] CellId_X31
        {
            get
            {
                return GeneralFunctions.ArrayCellId("X_31");
            }
        }

        /// <summary>
        /// The currency cell that users edit. CellChange_0 watches it, and AutoBindData_0 locks it
        /// for form type "B". The code the rest of the class reads comes from BH_92 instead.
        /// </summary>
        private int[] CellId_LoaiTien
        {
            get
            {
                return GeneralFunctions.ArrayCellId("N_92");
            }
        }

        private int[] CellId_MaLoaiTien
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BH_92");
            }
        }

        /// <summary>
        /// The five total cells whose formulas CellChange_0 rewrites and whose values Validate_0
        /// checks. They match the rows 101, 103, 107, 108 and 110 in Validate_0's loop.
        /// </summary>
        private int[] CellId_ct28
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_101");
            }
        }

        private int[] CellId_ct30
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_103");
            }
        }

        private int[] CellId_ct33
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_107");
            }
        }

        private int[] CellId_ct34
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_108");
            }
        }

        private int[] CellId_ct36
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_110");
            }
        }

        #region => KHAI TỰ ĐỘNG <=

        /// <summary>
        /// Cells holding message text. Validate_0 reads E19, E25, E31 and E32 through
        /// HTKKFile.GetMessage and attaches that text to cells it marks pink.
        /// </summary>
        private int[] CellId_E13
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_13");
            }
        }

        private int[] CellId_E19
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_19");
            }
        }

        private int[] CellId_E25
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_25");
            }
        }

        private int[] CellId_E26
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_26");
            }
        }

        private int[] CellId_E27
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_27");
            }
        }

        private int[] CellId_E28
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_28");
            }
        }

        private int[] CellId_E31
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_31");
            }
        }

        private int[] CellId_E32
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_32");
            }
        }

        private int[] CellId_E33
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_33");
            }
        }

        #endregion

        /// <summary>
        /// Fills the default state of sheet 0 in this order: option cells, filer boxes, settlement
        /// name and code, number formats for the current currency, and the currency lock. The cell
        /// types are then saved for sheet 0.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetView1 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Any value other than "1", "2" or "3" leaves the option cells and X_31 unchanged.
                // For "2" the third option cell is ticked, and for "3" the second.
                switch (PeriodInfo.TieuMucHachToanVal)
                {
                    case "1":
                        {
                            sheetView1.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = true;
                            sheetView1.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = false;
                            sheetView1.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                            sheetView1.Cells[CellId_X31[1], CellId_X31[0]].Text = "3752";
                            break;
                        }
                    case "2":
                        {
                            sheetView1.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                            sheetView1.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = false;
                            sheetView1.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = true;
                            sheetView1.Cells[CellId_X31[1], CellId_X31[0]].Text = "3802";
                            break;
                        }
                    case "3":
                        {
                            sheetView1.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                            sheetView1.Cells[CellId_ct02Val[1], CellId_ct02Val[0]].Value = true;
                            sheetView1.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                            sheetView1.Cells[CellId_X31[1], CellId_X31[0]].Text = "3952";
                            break;
                        }
                }


                // When the agent's tax code is missing, both filer boxes are cleared, so
                // neither the unit nor the agent is preselected.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    //XoaBoChonValidate
                    GeneralFunctions.ChangeValueCell(sheetView1, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheetView1, CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);
                    
                }
                else
                {
                    // With an agent code present, the agent box is ticked only when the sheet was
                    // not read from a data file, so a loaded form keeps the values from its file.
                    // The unit box is not touched here.
                    if (!sheetInfo.IsReadDataFile)
                        sheetView1.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }

                // The name and code are written only together and only when a code exists. An
                // empty code leaves whatever these cells held before.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sheetView1.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    sheetView1.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }
                //Đổi chuỗi cho format phù hợp
                var maLoaiTien = sheetView1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // Reads the currency code already in BH_92 so the listed cells get the format for
                // that currency before the user edits anything.
                GeneralFunctions.changFormatCell(sheetView1, cellFormat, maLoaiTien);

                // For form type "B" the currency cell is locked and can no longer be changed;
                // CellChange_0 then never sees a currency edit on such a form.
                if(PeriodInfo.LoaiToKhai=="B")
                {
                    sheetView1.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked=true;
                }
                // Called after every edit above, so it sees the sheet in its final state for this
                // pass.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                // The error is logged under this method's name and then passed on to the caller
                // unchanged in type.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reacts to an edit on sheet 0. A currency change reformats the cells and rewires all five
        /// total formulas, while an edit inside a total's input row range rewires only that total's
        /// formula. Each formula is a plain cell reference to column BH or BI of the matching row.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Only the active sheet index is tested. Edits on other sheets fall through to the
                // save at the end without changing any cell.
                int indexSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                if (indexSheet == 0)
                {
                    SheetView sheetView1 = winFpSpread.Sheets[0];
                    // Default references point at column BH. Each branch below switches its own
                    // reference to BI only when the code in BH_92 is "VND".
                    string cot101viet = "BH101";
                    string cot103viet = "BH103";
                    string cot107viet = "BH107";
                    string cot108viet = "BH108";
                    string cot110viet = "BH110";

                    // iRow and iCol are compared with the cell ids plus one, so the event
                    // coordinates are one higher than the zero-based indexes used in Cells[row,
                    // col].
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        var maLoaiTien = sheetView1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        //Đổi chuỗi cho format phù hợp
                        GeneralFunctions.changFormatCell(sheetView1, cellFormat, maLoaiTien);
                        // Because the formatting above runs first, the cells already carry the new
                        // currency's format when their formulas are replaced.
                        if (maLoaiTien == "VND")
                        {
                            cot101viet = "BI101";
                            cot103viet = "BI103";
                            cot107viet = "BI107";
                            cot108viet = "BI108";
                            cot110viet = "BI110";
                        }
                        sheetView1.Cells[CellId_ct28[1], CellId_ct28[0]].Formula = cot101viet;
                        sheetView1.Cells[CellId_ct30[1], CellId_ct30[0]].Formula = cot103viet;
                        sheetView1.Cells[CellId_ct33[1], CellId_ct33[0]].Formula = cot107viet;
                        sheetView1.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = cot108viet;
                        sheetView1.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = cot110viet;
                    }

                    // Each block pairs one total column with the one-based rows whose edits can
                    // change it, for example rows 99 and 100 for AV_101 and rows 99 to 109 for
                    // AV_110.
                    if ((iRow == 99 || iRow == 100) && CellId_ct28[0] + 1 == iCol)
                    {
                        var maLoaiTien = sheetView1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cot101viet = "BI101";
                        }
                        sheetView1.Cells[CellId_ct28[1], CellId_ct28[0]].Formula = cot101viet;
                    }

                    if (iRow >= 99 && iRow <= 102 && CellId_ct30[0] + 1 == iCol)
                    {
                        var maLoaiTien = sheetView1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cot103viet = "BI103";
                        }
                        sheetView1.Cells[CellId_ct30[1], CellId_ct30[0]].Formula = cot103viet;
                    }

                    if (iRow >= 105 && iRow <= 106 && CellId_ct33[0] + 1 == iCol)
                    {
                        var maLoaiTien = sheetView1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cot107viet = "BI107";
                        }
                        sheetView1.Cells[CellId_ct33[1], CellId_ct33[0]].Formula = cot107viet;
                    }

                    // The ranges overlap, but each block also requires its own column. One edit
                    // can therefore fire a block for each total whose column matches; totals that
                    // share column AV all fire when the row is in range.
                    if (iRow >= 99 && iRow <= 107 && CellId_ct34[0] + 1 == iCol)
                    {
                        var maLoaiTien = sheetView1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cot108viet = "BI108";
                        }
                        sheetView1.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = cot108viet;
                    }

                    if (iRow >= 99 && iRow <= 109 && CellId_ct36[0] + 1 == iCol)
                    {
                        var maLoaiTien = sheetView1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (maLoaiTien == "VND")
                        {
                            cot110viet = "BI110";
                        }
                        sheetView1.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = cot110viet;
                    }
                }
                // Saves the cell types on every call, including calls that changed nothing.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Keeps the two filer checkboxes mutually exclusive. idxRow and idxCol are compared with
        /// the ids directly, without the +1 offset used in CellChange_0.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                //Kiểm tra mẫu tờ khai
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sheetView1 = winFpSpread.Sheets[0];

                    // Only the click that ticks a box clears the other one. Unticking a box leaves
                    // the other as it was, so both can end up empty, which Validate_0 then
                    // reports.
                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        // Convert.ToBoolean turns a null cell value into false, so an empty
                        // checkbox counts as unticked.
                        bool cellcheck = Convert.ToBoolean(sheetView1.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        if (cellcheck) sheetView1.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;

                    }
                    else if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        bool cellcheck = Convert.ToBoolean(sheetView1.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (cellcheck) sheetView1.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Runs Validate_0 and then recolours each tab from levelWarning, where 2 means error
        /// (pink) and 1 means warning (yellow). Returns false when tab 0 or tab 1 is pink, so the
        /// tab strip must have at least two tabs.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 sets tab 0's colour first, and the loop below can override it. For
                // example, an entry {0: 0} turns a pink tab 0 white again, and an entry {0: 1}
                // cannot lower a pink tab to yellow.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                int index = 0;
                int level = 0;
                foreach (var pair in levelWarning)
                {
                    index = pair.Key;
                    level = pair.Value;

                    // A level-1 entry turns a tab yellow only if it is currently white. A tab that
                    // is already yellow or pink keeps its colour; any other level turns it white.
                    if (level == 2 && winFpSpread.TabStrip[index].BackColor != Color.Pink)
                        winFpSpread.TabStrip[index].BackColor = Color.Pink;
                    else if (level == 1 && winFpSpread.TabStrip[index].BackColor == Color.White)
                        winFpSpread.TabStrip[index].BackColor = Color.Yellow;
                    else if (level != 1 && level != 2)
                        winFpSpread.TabStrip[index].BackColor = Color.White;
                }
                // The result depends only on tabs 0 and 1, whatever colours the other tabs end
                // with.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink) return false;
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Validates sheet 0 in two parts, the filer checkboxes and then five total cells against
        /// their reference cells, marking failures pink with a message. It then sets tab 0's colour
        /// from the worst level found.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetView1 = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int level = 0;
                var messageE19 = HTKKFile.GetMessage(sheetView1, CellId_E19);
                var messageE25 = HTKKFile.GetMessage(sheetView1, CellId_E25);
                var messageE31 = HTKKFile.GetMessage(sheetView1, CellId_E31);
                var messageE32 = HTKKFile.GetMessage(sheetView1, CellId_E32);

                // Both reads use Convert.ToBoolean, so a null value counts as unticked.
                bool chedoKtan_donvi = Convert.ToBoolean(sheetView1.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                bool chedoKtan_dailyInCung = Convert.ToBoolean(sheetView1.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);

                // The filer rule applies only when isNullString reports the agent tax code as
                // present. Otherwise any earlier marks on both boxes are removed without checking
                // them.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    // Both boxes ticked get message E25, and neither ticked gets E19. Exactly one
                    // ticked clears the marks on both boxes.
                    if (chedoKtan_donvi == true && chedoKtan_dailyInCung == true)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_ct16_daily[1], CellId_ct16_daily[0], messageE25, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_ct16_donvi[1], CellId_ct16_donvi[0], messageE25, 0);
                        level = 2;
                    }
                    else if (chedoKtan_donvi == false && chedoKtan_dailyInCung == false)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_ct16_daily[1], CellId_ct16_daily[0], messageE19, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_ct16_donvi[1], CellId_ct16_donvi[0], messageE19, 0);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView1, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                        HTKKFile.RemoveValidate(sheetView1, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sheetView1, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                    HTKKFile.RemoveValidate(sheetView1, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                }

                //Cấu trúc tiền đa loại
                var maLoaiTien = sheetView1.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;

                #region =>Check điều kiện<=
                // Rows of the five totals. Each AV cell is compared with the cell on the same row
                // in column BH for VND, or column BI for any other currency.
                int[] arr = new int[] { 101, 103, 107, 108, 110 };
                for (int i = 0; i < arr.Length; i++)
                {
                    //Chi phí hợp lý
                    int[] CellId_idx_AV = GeneralFunctions.ArrayCellId("AV_" + arr[i]);
                    int[] CellId_idx_BH = GeneralFunctions.ArrayCellId("BH_" + arr[i]);
                    //Xử lý trách ngoại tệ
                    if (maLoaiTien != "VND")
                    {
                        CellId_idx_BH = GeneralFunctions.ArrayCellId("BI_" + arr[i]);
                    }

                    double totalChiPhi = ConvertHelpers.ConvertToDouble(sheetView1.Cells[CellId_idx_BH[1], CellId_idx_BH[0]].Value);
                    double totalChiPhiHopLy = ConvertHelpers.ConvertToDouble(sheetView1.Cells[CellId_idx_AV[1], CellId_idx_AV[0]].Value);
                    double _5_hoac_100k = 0;

                    //Remove BackGround Red
                    HTKKFile.RemoveValidateBackGround(sheetView1, CellId_idx_AV[1], CellId_idx_AV[0]);

                    //Nếu tiền Việt thì điều kiện là < 100.000
                    if (maLoaiTien != "VND")
                    {
                        // The tolerance is 0.1 percent of the reference value, capped at 5 for a
                        // foreign currency and at 100000 for VND. A foreign reference of 2000
                        // gives a tolerance of 2, while 10000 gives 5. A VND reference of 50000000
                        // gives 50000, while 500000000 is capped at 100000.
                        _5_hoac_100k = Math.Abs(totalChiPhi) * 0.001 < 5 ? Math.Abs(totalChiPhi) * 0.001 : 5;
                    }
                    else
                    {
                        _5_hoac_100k = Math.Abs(totalChiPhi) * 0.001 < 100000 ? Math.Abs(totalChiPhi) * 0.001 : 100000;
                    }
                    // Both sides are compared as absolute values, and the bounds are inclusive.
                    // With a VND reference of 50000000, any AV from 49950000 to 50050000 passes,
                    // and so does -50000000, because only the magnitudes are compared.
                    if (Math.Abs(totalChiPhiHopLy) > Math.Abs(totalChiPhi) + _5_hoac_100k || Math.Abs(totalChiPhiHopLy) < Math.Abs(totalChiPhi) - _5_hoac_100k)
                    {
                        // A foreign-currency mismatch is marked with message E31 and a VND
                        // mismatch with E32.
                        if (maLoaiTien != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_idx_AV[1], CellId_idx_AV[0], messageE31, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView1, CellId_idx_AV[1], CellId_idx_AV[0], messageE32, 0);
                        }


                        // One failed row is enough to make tab 0 pink. The loop still runs to the
                        // end so every failing row gets its own mark.
                        level = 2;
                    }
                }

                #endregion => Check điều kiện
                //Đổi màu sheet nếu có validate
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                // The error is logged under this method's name and then rethrown, so
                // isValidDuLieuTK stops before it colours any tabs.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
