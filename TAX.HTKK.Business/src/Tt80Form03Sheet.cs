/*
 * Event handlers for the first sheet of a FarPoint Spread declaration form. They fill in starting
 * values, rewrite formulas when the currency or certain cells change, keep two checkboxes
 * exclusive, and validate the sheet. Every handler finds its cells through
 * GeneralFunctions.ArrayCellId and uses index 1 of the result as the row and index 0 as the
 * column. The currency code cell BG_58 drives most of the logic: AutoBindData_0 and CellChange_0
 * choose number formats from it, CellChange_0 points each AV amount cell at column BG or BH by it,
 * and Validate_0 compares the AV values against that same column. isValidDuLieuTK runs Validate_0
 * first and then merges caller-supplied warning levels into the tab colours.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Keeps no state besides the cell-address fields at the end of the class. Each handler
    /// receives the spread control and form data as arguments, and all cell reads and writes go to
    /// Sheets[0].
    /// </summary>
    public class Tt80Form03Sheet
    {
        /// <summary>
        /// Checkbox ticked when the accounting sub-item value is "1". Its pair is ct03, and
        /// AutoBindData_0 always sets the two opposite to each other.
        /// </summary>
        private int[] CellId_ct01Val
        {
            get
            {
                // Parses the stored address string on every read, so a change to the field takes
                // effect at the next access.
                return GeneralFunctions.ArrayCellId(cellId_ct01Val);
            }
        }

        /// <summary>
        /// Ticked by AutoBindData_0 for the sub-item value "3", which also clears ct01.
        /// </summary>
        private int[] CellId_ct03Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct03Val);
            }
        }

        /// <summary>
        /// Filer checkbox of item 16. It is kept exclusive with the agent checkbox by
        /// ButtonClick_0 and checked for that by Validate_0.
        /// </summary>
        private int[] CellId_ct16_donvi
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct16_donvi);
            }
        }

        /// <summary>
        /// Agent checkbox of item 16. AutoBindData_0 ticks it when an agent tax code is present and
        /// the form was not read from a data file.
        /// </summary>
        private int[] CellId_ct16_daily
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct16_daily);
            }
        }

        /// <summary>
        /// Currency picker cell. CellChange_0 compares its row and column plus one against the
        /// 1-based event coordinates.
        /// </summary>
        private int[] CellId_LoaiTien
        {
            get
            {
                return GeneralFunctions.ArrayCellId("P_58");
            }
        }

        /// <summary>
        /// Currency code cell beside the picker. CellChange_0 and Validate_0 compare its text with
        /// "VND" to choose between the BG and BH columns.
        /// </summary>
        private int[] CellId_MaLoaiTien
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_58");
            }
        }

        /// <summary>
        /// AutoBindData_0 writes a code text here, chosen by the sub-item value. Any other value
        /// leaves the cell as it was.
        /// </summary>
        private int[] CellId_X31
        {
            get
            {
                return GeneralFunctions.ArrayCellId("X_31");
            }
        }

        /// <summary>
        /// ct32 to ct59 all sit in column AV. Their row keys must match the strCol defaults and VND
        /// overrides in CellChange_0, the tableCol list in Validate_0 and cellFormat, so adding or
        /// moving one means editing all four places.
        /// </summary>
        private int[] CellId_ct32
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_82");
            }
        }

        private int[] CellId_ct33
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_83");
            }
        }

        private int[] CellId_ct34
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_84");
            }
        }

        private int[] CellId_ct35
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_87");
            }
        }

        private int[] CellId_ct36
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_88");
            }
        }

        private int[] CellId_ct37
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_89");
            }
        }

        private int[] CellId_ct38
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_90");
            }
        }

        private int[] CellId_ct39
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_91");
            }
        }

        private int[] CellId_ct40
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_94");
            }
        }

        private int[] CellId_ct41
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_95");
            }
        }

        private int[] CellId_ct42
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_96");
            }
        }

        private int[] CellId_ct43
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_97");
            }
        }

        private int[] CellId_ct44
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_98");
            }
        }

        private int[] CellId_ct45
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_101");
            }
        }

        private int[] CellId_ct46
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_102");
            }
        }

        private int[] CellId_ct47
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_103");
            }
        }

        private int[] CellId_ct48
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_104");
            }
        }

        private int[] CellId_ct49
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_105");
            }
        }

        private int[] CellId_ct50
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_108");
            }
        }

        private int[] CellId_ct51
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_109");
            }
        }

        private int[] CellId_ct52
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_110");
            }
        }

        private int[] CellId_ct53
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_111");
            }
        }

        /// <summary>
        /// ct58a and ct59 jump to keys 117 and 118. Keys 112 to 116 appear in cellFormat but have
        /// no property, formula or check in this class.
        /// </summary>
        private int[] CellId_ct58a
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_117");
            }
        }

        private int[] CellId_ct59
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_118");
            }
        }

        /// <summary>
        /// Message-source cells read by Validate_0: E19 for no filer choice, E25 for both
        /// choices, E32 for a non-VND mismatch and E33 for a VND mismatch.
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

        /// <summary>
        /// Sets the starting state of sheet 0: the sub-item checkboxes and code text, the filer and
        /// agent boxes, the settlement name and code, number formats for the amount cells by
        /// currency, and the picker lock. The cell-type save is called last, after every write.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView s = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Receives the currency code text read further down.
                String strCellMonthOrQ;
                //ten, ma tieu muc
                switch (PeriodInfo.TieuMucHachToanVal)
                {
                    // Values other than "1" and "3" match no case, so both checkboxes and X_31
                    // keep whatever the sheet already holds.
                    case "1":
                        s.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = true;
                        s.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                        s.Cells[CellId_X31[1], CellId_X31[0]].Text = "3756";
                        break;
                    case "3":
                        s.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                        s.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = true;
                        s.Cells[CellId_X31[1], CellId_X31[0]].Text = "3956";
                        break;
                }


                //ten doi ly, noi nhan bao cao, ma co quan thu 
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    // With no agent tax code, both filer and agent boxes are reset through
                    // ChangeValueCell. This avoids leaving a stale agent tick from earlier data.
                    GeneralFunctions.ChangeValueCell(s, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(s, CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);
                }
                else
                {
                    // When the form was loaded from a data file, the stored tick is kept.
                    // Otherwise a present agent tax code ticks the agent box, and the filer box is
                    // not cleared here as ButtonClick_0 would clear it.
                    if (!sheetInfo.IsReadDataFile)
                        s.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }

                //ten thu tuc quyet toan
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    // Only a non-empty settlement code triggers these writes. An empty code leaves
                    // both cells untouched even when a name exists.
                    s.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    s.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }

                //format cell bang tien
                strCellMonthOrQ = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // Applies a number format chosen by the currency code to every cell in cellFormat.
                // CellChange_0 makes the same call when the picker changes.
                GeneralFunctions.changFormatCell(s, cellFormat, strCellMonthOrQ);
                // Declaration type "B" locks the currency picker. Any other type leaves its Locked
                // flag unchanged.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    s.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }

                // Runs after every write above. CellChange_0 ends with the same call.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                // Logs under the method's name and then rethrows, so callers still see the
                // failure. The other handlers catch in the same way.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reacts to a changed cell. iRow and iCol are 1-based, which is why each check adds one to
        /// the 0-based cell ids. A picker change reformats the amount cells and rewrites all 24 AV
        /// formulas. A change in one of the listed rows of an AV cell's column rewrites only that
        /// group's formulas. Each formula is a plain reference to the BG cell with the same row
        /// key, or to the BH cell when the code is "VND".
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Formula updates run only when sheet 0 is active. The save at the end runs for
                // any active sheet.
                int sheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                if (sheetIndex == 0)
                {
                    SheetView s = winFpSpread.Sheets[0];
                    // Each AV cell points at column BG by default, and the VND branches swap in
                    // column BH with the same row key. Example: ct32 (AV_82) gets the formula
                    // BG82, or BH82 for VND.
                    String strCol32 = "BG82";
                    String strCol33 = "BG83";
                    String strCol34 = "BG84";
                    String strCol35 = "BG87";
                    String strCol36 = "BG88";
                    String strCol37 = "BG89";
                    String strCol38 = "BG90";
                    String strCol39 = "BG91";
                    String strCol40 = "BG94";
                    String strCol41 = "BG95";
                    String strCol42 = "BG96";
                    String strCol43 = "BG97";
                    String strCol44 = "BG98";
                    String strCol45 = "BG101";
                    String strCol46 = "BG102";
                    String strCol47 = "BG103";
                    String strCol48 = "BG104";
                    String strCol49 = "BG105";
                    String strCol50 = "BG108";
                    String strCol51 = "BG109";
                    String strCol52 = "BG110";
                    String strCol53 = "BG111";
                    String strCol58a = "BG117";
                    String strCol59 = "BG118";
                    String strCurrency;
                    // Matches only the picker cell P_58 itself, comparing its 0-based ids raised
                    // by one with the event coordinates.
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {

                        //Chi tiet bang tien
                        strCurrency = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        // Reapplies the formats from the code cell's current text before the
                        // formulas are rewritten.
                        GeneralFunctions.changFormatCell(s, cellFormat, strCurrency);

                        //set quy tinh
                        if (strCurrency == "VND")
                        {
                            // For VND every strCol value moves from column BG to column BH,
                            // keeping its row key.
                            strCol32 = "BH82";
                            strCol33 = "BH83";
                            strCol34 = "BH84";
                            strCol35 = "BH87";
                            strCol36 = "BH88";
                            strCol37 = "BH89";
                            strCol38 = "BH90";
                            strCol39 = "BH91";
                            strCol40 = "BH94";
                            strCol41 = "BH95";
                            strCol42 = "BH96";
                            strCol43 = "BH97";
                            strCol44 = "BH98";
                            strCol45 = "BH101";
                            strCol46 = "BH102";
                            strCol47 = "BH103";
                            strCol48 = "BH104";
                            strCol49 = "BH105";
                            strCol50 = "BH108";
                            strCol51 = "BH109";
                            strCol52 = "BH110";
                            strCol53 = "BH111";
                            strCol58a = "BH117";
                            strCol59 = "BH118";
                        }

                        // Each write targets a separate AV cell, so the order of these 24
                        // assignments does not matter.
                        s.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = strCol32;
                        s.Cells[CellId_ct33[1], CellId_ct33[0]].Formula = strCol33;
                        s.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = strCol34;
                        s.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = strCol35;
                        s.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = strCol36;
                        s.Cells[CellId_ct37[1], CellId_ct37[0]].Formula = strCol37;
                        s.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = strCol38;
                        s.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = strCol39;
                        s.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = strCol40;
                        s.Cells[CellId_ct41[1], CellId_ct41[0]].Formula = strCol41;
                        s.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = strCol42;
                        s.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = strCol43;
                        s.Cells[CellId_ct44[1], CellId_ct44[0]].Formula = strCol44;
                        s.Cells[CellId_ct45[1], CellId_ct45[0]].Formula = strCol45;
                        s.Cells[CellId_ct46[1], CellId_ct46[0]].Formula = strCol46;
                        s.Cells[CellId_ct47[1], CellId_ct47[0]].Formula = strCol47;
                        s.Cells[CellId_ct48[1], CellId_ct48[0]].Formula = strCol48;
                        s.Cells[CellId_ct49[1], CellId_ct49[0]].Formula = strCol49;
                        s.Cells[CellId_ct50[1], CellId_ct50[0]].Formula = strCol50;
                        s.Cells[CellId_ct51[1], CellId_ct51[0]].Formula = strCol51;
                        s.Cells[CellId_ct52[1], CellId_ct52[0]].Formula = strCol52;
                        s.Cells[CellId_ct53[1], CellId_ct53[0]].Formula = strCol53;
                        s.Cells[CellId_ct58a[1], CellId_ct58a[0]].Formula = strCol58a;
                        s.Cells[CellId_ct59[1], CellId_ct59[0]].Formula = strCol59;
                    }

                    //hopLy
                    if ((iRow == 71 || iRow == 73 || iRow == 78) && CellId_ct34[0] + 1 == iCol)
                    {
                        // Edits in rows 71, 73 or 78 of ct34's column reset ct34 to ct36. Each
                        // group block rereads the currency code and keeps its BG default unless
                        // the code is "VND".
                        strCurrency = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strCurrency == "VND")
                        {
                            strCol34 = "BH84";
                            strCol35 = "BH87";
                            strCol36 = "BH88";
                        }

                        s.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = strCol34;
                        s.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = strCol35;
                        s.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = strCol36;
                    }

                    //Muon
                    if ((iRow == 71 || iRow == 73 || iRow == 78 || iRow == 87 || iRow == 88) && CellId_ct37[0] + 1 == iCol)
                    {
                        // Rows 71, 73, 78, 87 and 88 of ct37's column reset ct37 alone.
                        strCurrency = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strCurrency == "VND")
                        {
                            strCol37 = "BH89";
                        }

                        s.Cells[CellId_ct37[1], CellId_ct37[0]].Formula = strCol37;
                    }

                    //Gop
                    if ((iRow == 71 || iRow == 73 || iRow == 78 || iRow == 83 || iRow == 87 || iRow == 88 || iRow == 89) && CellId_ct33[0] + 1 == iCol)
                    {
                        // Rows 71, 73, 78, 83 and 87 to 89 of ct33's column reset ct33.
                        strCurrency = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strCurrency == "VND")
                        {
                            strCol33 = "BH83";
                        }

                        s.Cells[CellId_ct33[1], CellId_ct33[0]].Formula = strCol33;
                    }

                    //goc nop cham
                    if ((iRow == 71 || iRow == 74 || iRow == 79) && CellId_ct39[0] + 1 == iCol)
                    {
                        // Rows 71, 74 and 79 of ct39's column reset ct39 to ct41.
                        strCurrency = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strCurrency == "VND")
                        {
                            strCol39 = "BH91";
                            strCol40 = "BH94";
                            strCol41 = "BH95";
                        }

                        s.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = strCol39;
                        s.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = strCol40;
                        s.Cells[CellId_ct41[1], CellId_ct41[0]].Formula = strCol41;
                    }

                    //mien gop
                    if ((iRow == 71 || iRow == 74 || iRow == 79 || iRow == 94 || iRow == 95) && CellId_ct42[0] + 1 == iCol)
                    {
                        // Rows 71, 74, 79, 94 and 95 of ct42's column reset ct42.
                        strCurrency = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strCurrency == "VND")
                        {
                            strCol42 = "BH96";
                        }

                        s.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = strCol42;
                    }

                    //goi nop cham
                    if ((iRow == 71 || iRow == 74 || iRow == 79 || iRow == 91 || iRow == 94 || iRow == 95 || iRow == 96) && CellId_ct38[0] + 1 == iCol)
                    {
                        // Rows 71, 74, 79, 91 and 94 to 96 of ct38's column reset ct38.
                        strCurrency = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strCurrency == "VND")
                        {
                            strCol38 = "BH90";
                        }

                        s.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = strCol38;
                    }

                    //Phat nop cham
                    if ((iRow == 71 || iRow == 75 || iRow == 80) && CellId_ct44[0] + 1 == iCol)
                    {
                        // Rows 71, 75 and 80 of ct44's column reset ct44 to ct46.
                        strCurrency = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strCurrency == "VND")
                        {
                            strCol44 = "BH98";
                            strCol45 = "BH101";
                            strCol46 = "BH102";
                        }

                        s.Cells[CellId_ct44[1], CellId_ct44[0]].Formula = strCol44;
                        s.Cells[CellId_ct45[1], CellId_ct45[0]].Formula = strCol45;
                        s.Cells[CellId_ct46[1], CellId_ct46[0]].Formula = strCol46;
                    }

                    //mien phat nop cham
                    if ((iRow == 71 || iRow == 75 || iRow == 80 || iRow == 101 || iRow == 102) && CellId_ct47[0] + 1 == iCol)
                    {
                        // Rows 71, 75, 80, 101 and 102 of ct47's column reset ct47.
                        strCurrency = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strCurrency == "VND")
                        {
                            strCol47 = "BH103";
                        }

                        s.Cells[CellId_ct47[1], CellId_ct47[0]].Formula = strCol47;
                    }

                    //goi phat nop cham
                    if ((iRow == 71 || iRow == 75 || iRow == 80 || iRow == 98 || iRow == 101 || iRow == 102 || iRow == 103) && CellId_ct43[0] + 1 == iCol)
                    {
                        // Rows 71, 75, 80, 98 and 101 to 103 of ct43's column reset ct43.
                        strCurrency = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strCurrency == "VND")
                        {
                            strCol43 = "BH97";
                        }

                        s.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = strCol43;
                    }

                    //THUE TAI XUAT
                    if ((iRow == 71 || iRow == 76 || iRow == 81) && CellId_ct49[0] + 1 == iCol)
                    {
                        // Rows 71, 76 and 81 of ct49's column reset ct49 to ct51.
                        strCurrency = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strCurrency == "VND")
                        {
                            strCol49 = "BH105";
                            strCol50 = "BH108";
                            strCol51 = "BH109";
                        }

                        s.Cells[CellId_ct49[1], CellId_ct49[0]].Formula = strCol49;
                        s.Cells[CellId_ct50[1], CellId_ct50[0]].Formula = strCol50;
                        s.Cells[CellId_ct51[1], CellId_ct51[0]].Formula = strCol51;
                    }

                    //NGUYEN LIEU CHUA DUA VAO SD
                    if ((iRow == 71 || iRow == 76 || iRow == 81 || iRow == 108 || iRow == 109) && CellId_ct52[0] + 1 == iCol)
                    {
                        // Rows 71, 76, 81, 108 and 109 of ct52's column reset ct52.
                        strCurrency = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strCurrency == "VND")
                        {
                            strCol52 = "BH110";
                        }

                        s.Cells[CellId_ct52[1], CellId_ct52[0]].Formula = strCol52;
                    }

                    //NGUYEN LIEU CO
                    if ((iRow == 71 || iRow == 76 || iRow == 81 || iRow == 105 || iRow == 108 || iRow == 109 || iRow == 110) && CellId_ct52[0] + 1 == iCol)
                    {
                        strCurrency = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strCurrency == "VND")
                        {
                            strCol48 = "BH104";
                        }

                        s.Cells[CellId_ct48[1], CellId_ct48[0]].Formula = strCol48;
                    }

                    //CO THU
                    if ((iRow == 71 || iRow == 76 || iRow == 81 || iRow == 105 || iRow == 108 || iRow == 109 || iRow == 110) && CellId_ct43[0] + 1 == iCol)
                    {
                        strCurrency = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strCurrency == "VND")
                        {
                            strCol43 = "BH97";
                        }

                        s.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = strCol43;
                    }

                    //Tien thue
                    if ((iRow == 71 || iRow == 76 || iRow == 81 || iRow == 83 || iRow == 90 || iRow == 97 || iRow == 104 || iRow == 105 || iRow == 108 || iRow == 109 || iRow == 110) && CellId_ct32[0] + 1 == iCol)
                    {
                        // Eleven listed rows of ct32's column, from 71 to 110, reset ct32.
                        strCurrency = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strCurrency == "VND")
                        {
                            strCol32 = "BH82";
                        }

                        s.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = strCol32;
                    }

                    //Chuyen giao trong ban ql
                    if ((iRow == 112 || iRow == 113 || iRow == 114 || iRow == 115) && CellId_ct53[0] + 1 == iCol)
                    {
                        // Rows 112 to 115 of ct53's column reset ct53. This is the only group
                        // whose rows do not include 71.
                        strCurrency = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strCurrency == "VND")
                        {
                            strCol53 = "BH111";
                        }

                        s.Cells[CellId_ct53[1], CellId_ct53[0]].Formula = strCol53;
                    }

                    //TN TINH THUE KHAU TRU
                    if ((iRow == 71 || iRow == 76 || ((iRow >= 81 && iRow <= 83) || iRow == 90 || iRow == 97 || iRow == 104 || iRow == 105 || (iRow >= 108 && iRow <= 115))) && CellId_ct58a[0] + 1 == iCol)
                    {
                        // Rows 71, 76, 81 to 83, 90, 97, 104, 105 and 108 to 115 of ct58a's column
                        // reset ct58a.
                        strCurrency = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strCurrency == "VND")
                        {
                            strCol58a = "BH117";
                        }

                        s.Cells[CellId_ct58a[1], CellId_ct58a[0]].Formula = strCol58a;
                    }

                    //số thuế phải nộp trong kỳ
                    if ((iRow == 71 || iRow == 76 || ((iRow >= 81 && iRow <= 83) || iRow == 90 || iRow == 97 || iRow == 104 || iRow == 105 || (iRow >= 108 && iRow <= 116))) && CellId_ct59[0] + 1 == iCol)
                    {
                        // Same rows as the ct58a block plus row 116, checked against ct59's
                        // column.
                        strCurrency = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (strCurrency == "VND")
                        {
                            strCol59 = "BH118";
                        }

                        s.Cells[CellId_ct59[1], CellId_ct59[0]].Formula = strCol59;
                    }
                }

                // Runs whether or not any formula changed, and even when another sheet is active.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Keeps the filer and agent checkboxes exclusive. idxRow and idxCol are 0-based here,
        /// unlike in CellChange_0. Ticking one box clears the other, and unticking a box
        /// changes nothing, so both can end up unticked; Validate_0 flags that case.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Clicks on any other sheet are ignored.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView s = winFpSpread.Sheets[0];
                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        // Reads the box's value after the click. Convert.ToBoolean turns a null
                        // value into false, so an empty box counts as unticked.
                        Boolean tmp = System.Convert.ToBoolean(s.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        if (tmp)
                            s.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                    }
                    else if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        Boolean tmp = System.Convert.ToBoolean(s.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (tmp)
                            s.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }

        // Tra ket qua validate khi xuat XML
        public Boolean isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 sets tab 0's colour first, and the loop below may then change it.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                // Each entry pairs a tab index with a warning level. An entry for tab 0 can
                // overwrite the colour Validate_0 just set; for example, level 0 turns a pink tab
                // 0 white.
                int sheetIdx, levelWarn;
                foreach (KeyValuePair<int, int> entry in levelWarning)
                {
                    sheetIdx = entry.Key;
                    levelWarn = entry.Value;
                    // Level 2 paints the tab pink unless it is pink already. Level 1 paints it
                    // yellow only when it is white. Every other level sets the tab to white.
                    if (levelWarn == 2 && winFpSpread.TabStrip[sheetIdx].BackColor != Color.Pink)
                        winFpSpread.TabStrip[sheetIdx].BackColor = Color.Pink;
                    else if (levelWarn == 1 && winFpSpread.TabStrip[sheetIdx].BackColor == Color.White)
                        winFpSpread.TabStrip[sheetIdx].BackColor = Color.Yellow;
                    else if (levelWarn != 1 && levelWarn != 2) winFpSpread.TabStrip[sheetIdx].BackColor = Color.White;
                }

                // Only tabs 0 and 1 decide the result, so the tab strip needs at least two tabs.
                // Pink on either tab means invalid, while yellow still returns true.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Marks errors on sheet 0 and colours tab 0 pink if any check fails, white otherwise. When
        /// an agent tax code exists, exactly one of the filer and agent boxes must be ticked. Each
        /// AV amount must also match its BG or BH counterpart within a tolerance. Failing cells are
        /// marked pink with a message text read from the sheet's own E cells.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView s = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // Raised only to 2 in this method, and a failure in either check leaves it at 2.
                Int32 maxLevelWarning = 0;
                String strMsg1 = HTKKFile.GetMessage(s, CellId_E19);
                String strMsg2 = HTKKFile.GetMessage(s, CellId_E25);
                String strMsg3 = HTKKFile.GetMessage(s, CellId_E32);
                String strMsg4 = HTKKFile.GetMessage(s, CellId_E33);
                Boolean isChecked1 = System.Convert.ToBoolean(s.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value),
                 isChecked2 = System.Convert.ToBoolean(s.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);

                // Without an agent tax code, both boxes have their marks removed with no check,
                // whatever their state.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    // Both boxes ticked gets the E25 message and neither ticked gets the E19 one.
                    // Exactly one ticked removes earlier marks from both.
                    if (isChecked1 && isChecked2)
                    {
                        HTKKFile.SetNodeBackGroundPink(s, CellId_ct16_daily[1], CellId_ct16_daily[0], strMsg2, 0);
                        HTKKFile.SetNodeBackGroundPink(s, CellId_ct16_donvi[1], CellId_ct16_donvi[0], strMsg2, 0);
                        maxLevelWarning = 2;
                    }
                    else
                    if (!isChecked1 && !isChecked2)
                    {
                        HTKKFile.SetNodeBackGroundPink(s, CellId_ct16_daily[1], CellId_ct16_daily[0], strMsg1, 0);
                        HTKKFile.SetNodeBackGroundPink(s, CellId_ct16_donvi[1], CellId_ct16_donvi[0], strMsg1, 0);
                        maxLevelWarning = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(s, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                        HTKKFile.RemoveValidate(s, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(s, CellId_ct16_daily[1], CellId_ct16_daily[0], false);
                    HTKKFile.RemoveValidate(s, CellId_ct16_donvi[1], CellId_ct16_donvi[0], false);
                }

                // Read once for the whole loop. It picks both the comparison column and the
                // tolerance cap.
                string strMoney = s.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                string strCol;
                double valUSD, valVND, percentage;
                //Bang tien (USD)
                int[] tableCol = { 82, 83, 84, 87, 88, 89, 90, 91, 94, 95, 96, 97, 98, 101, 102, 103, 104, 105, 108, 109, 110, 111, 117, 118 };
                // Walks the 24 row keys of ct32 to ct59, pairing each AV cell with the BG or BH
                // cell that CellChange_0 links to it by formula.
                for (int i = 0; i < tableCol.Length; i++)
                {
                    int[] arrIdhoSo = GeneralFunctions.ArrayCellId("AV_" + tableCol[i]);
                    int[] arrID = GeneralFunctions.ArrayCellId("BG_" + tableCol[i]);
                    if (strMoney == "VND")
                    {
                        arrID = GeneralFunctions.ArrayCellId("BH_" + tableCol[i]);
                    }
                    // valUSD holds the BG or BH source value and valVND the AV value, whatever the
                    // currency.
                    valUSD = ConvertHelpers.ConvertToDouble(s.Cells[arrID[1], arrID[0]].Value);
                    valVND = ConvertHelpers.ConvertToDouble(s.Cells[arrIdhoSo[1], arrIdhoSo[0]].Value);
                    percentage = 0;
                    // Removes any earlier mark from the AV cell first, so a cell that now matches
                    // ends up unmarked.
                    HTKKFile.RemoveValidateBackGround(s, arrIdhoSo[1], arrIdhoSo[0]);
                    if (strMoney != "VND")
                    {
                        // For non-VND the tolerance is 0.1% of the source value, capped at 5.
                        // Example: 1,000 gives 1, while 20,000 gives 20 and is capped to 5.
                        percentage = Math.Abs(valUSD) * 0.001 < 5 ? Math.Abs(valUSD) * 0.001 : 5;
                    }
                    else
                    {
                        // For VND the cap is 100,000. Example: 50,000,000 gives 50,000, while
                        // 300,000,000 gives 300,000 and is capped to 100,000.
                        percentage = Math.Abs(valUSD) * 0.001 < 100000 ? Math.Abs(valUSD) * 0.001 : 100000;
                    }
                    // Compares absolute values, so the sign is ignored. Example: source 1,000
                    // gives the band 999 to 1,001, so an AV value of -1,000.5 passes. A value
                    // exactly on an edge of the band also passes.
                    if (Math.Abs(valVND) > Math.Abs(valUSD) + percentage || Math.Abs(valVND) < Math.Abs(valUSD) - percentage)//Tien thue
                    {
                        if (strMoney != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(s, arrIdhoSo[1], arrIdhoSo[0], strMsg3, 0);
                        }
                        else
                        {
                            HTKKFile.SetNodeBackGroundPink(s, arrIdhoSo[1], arrIdhoSo[0], strMsg4, 0);
                        }
                        maxLevelWarning = 2;
                    }
                }
                // Colours tab 0 from this method's checks alone. isValidDuLieuTK may recolour it
                // afterwards.
                if (maxLevelWarning == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (maxLevelWarning == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Addresses kept as text and parsed by ArrayCellId on every property read. The two int[]
        /// fields below are parsed once, when the object is built.
        /// </summary>
        private String cellId_ct01Val = "O_30";
        private String cellId_ct03Val = "Q_30";
        private String cellId_ct16_donvi = "Q_47";
        private String cellId_ct16_daily = "Y_47";
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_30");
        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("I_30");
        /// <summary>
        /// Cells whose number format changFormatCell sets, separated by "###". The list holds 29
        /// cells from AV_82 to AV_118, including AV_112 to AV_116, which get no formula or check in
        /// this class.
        /// </summary>
        private String cellFormat = "AV_82###AV_83###AV_84###AV_87###AV_88###AV_89###AV_90###AV_91###AV_94###AV_95###AV_96###AV_97###AV_98###AV_101###AV_102###AV_103###AV_104###AV_105###AV_108###AV_109###AV_110###AV_111###AV_112###AV_113###AV_114###AV_115###AV_116###AV_117###AV_118";
    }
}
