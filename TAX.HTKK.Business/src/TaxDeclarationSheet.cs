/*
 * Fills defaults into sheet 0 of a FarPoint Spread tax declaration, rewires its amount formulas
 * when the currency or certain rows change, and checks those amounts before the declaration is
 * accepted. AutoBindData_0 seeds checkboxes, header text and number formats from the period and
 * shared info. CellChange_0 points each column AV amount cell at column BG, or at BH when the
 * currency code in BG_58 is "VND". ButtonClick_0 keeps the two declarant checkboxes exclusive.
 * isValidDuLieuTK runs Validate_0 and then merges per-tab warning levels into tab colours.
 */
using System;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using System.Collections.Generic;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using System.Drawing;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no per-declaration state. Every field is a fixed cell position or cell list, and all
    /// data comes from the spread and the info objects passed to each method.
    /// </summary>
    public class TaxDeclarationSheet
    {
        #region grid control
        /// <summary>
        /// Cell ids are "Column_Row" strings. GeneralFunctions.ArrayCellId turns them into an int
        /// array that every caller reads as [column, row], indexing Cells[id[1], id[0]].
        /// </summary>
        string cellId_ct01Val = "O_30";
        /// <summary>
        /// Converts the string id again on every read, so changing the string field moves every use
        /// of this cell.
        /// </summary>
        int[] CellId_ct01Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct01Val);
            }
        }
        string cellId_ct03Val = "Q_30";
        int[] CellId_ct03Val
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct03Val);
            }
        }
        string cellId_ct16_donvi = "Q_47";
        int[] CellId_ct16_donvi
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct16_donvi);
            }
        }
        string cellId_ct16_daily = "Y_47";
        int[] CellId_ct16_daily
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct16_daily);
            }
        }
        /// <summary>
        /// Unlike the property-backed ids above, these ids are parsed once when the instance is
        /// built.
        /// </summary>
        int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("H_30");
        int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("I_30");
        /// <summary>
        /// P_58 is the currency choice the user edits. BG_58 holds the currency code text that
        /// every method reads to decide between column BG and column BH.
        /// </summary>
        int[] CellId_LoaiTien = GeneralFunctions.ArrayCellId("P_58");
        int[] CellId_MaLoaiTien = GeneralFunctions.ArrayCellId("BG_58");
        /// <summary>
        /// This "###"-separated list names the AV amount cells whose format follows the currency
        /// code. It has the same rows as idxLine in Validate_0, plus rows 112–116.
        /// </summary>
        string cellFormat = "AV_82###AV_83###AV_84###AV_87###AV_88###AV_89###AV_90###AV_91###AV_94"
                    + "###AV_95###AV_96###AV_97###AV_98###AV_101###AV_102###AV_103###AV_104###AV_105###AV_108"
                    + "###AV_109###AV_110###AV_111###AV_112###AV_113###AV_114###AV_115###AV_116###AV_117###AV_118";
        /// <summary>
        /// Receives a fixed code text that depends on which tax sub-item was chosen for the period.
        /// </summary>
        int[] CellId_X31 = GeneralFunctions.ArrayCellId("X_31");

        /// <summary>
        /// The 24 column AV amount cells whose formulas CellChange_0 rewrites. Their rows match
        /// idxLine in Validate_0 one for one. All of them share column AV, so every column test in
        /// CellChange_0 compares against the same column.
        /// </summary>
        int[] CellId_ct32 = GeneralFunctions.ArrayCellId("AV_82");
        int[] CellId_ct33 = GeneralFunctions.ArrayCellId("AV_83");
        int[] CellId_ct34 = GeneralFunctions.ArrayCellId("AV_84");
        int[] CellId_ct35 = GeneralFunctions.ArrayCellId("AV_87");
        int[] CellId_ct36 = GeneralFunctions.ArrayCellId("AV_88");
        int[] CellId_ct37 = GeneralFunctions.ArrayCellId("AV_89");
        int[] CellId_ct38 = GeneralFunctions.ArrayCellId("AV_90");
        int[] CellId_ct39 = GeneralFunctions.ArrayCellId("AV_91");
        int[] CellId_ct40 = GeneralFunctions.ArrayCellId("AV_94");
        int[] CellId_ct41 = GeneralFunctions.ArrayCellId("AV_95");
        int[] CellId_ct42 = GeneralFunctions.ArrayCellId("AV_96");
        int[] CellId_ct43 = GeneralFunctions.ArrayCellId("AV_97");
        int[] CellId_ct44 = GeneralFunctions.ArrayCellId("AV_98");
        int[] CellId_ct45 = GeneralFunctions.ArrayCellId("AV_101");
        int[] CellId_ct46 = GeneralFunctions.ArrayCellId("AV_102");
        int[] CellId_ct47 = GeneralFunctions.ArrayCellId("AV_103");
        int[] CellId_ct48 = GeneralFunctions.ArrayCellId("AV_104");
        int[] CellId_ct49 = GeneralFunctions.ArrayCellId("AV_105");
        int[] CellId_ct50 = GeneralFunctions.ArrayCellId("AV_108");
        int[] CellId_ct51 = GeneralFunctions.ArrayCellId("AV_109");
        int[] CellId_ct52 = GeneralFunctions.ArrayCellId("AV_110");
        int[] CellId_ct53 = GeneralFunctions.ArrayCellId("AV_111");
        int[] CellId_ct58a = GeneralFunctions.ArrayCellId("AV_117");
        int[] CellId_ct59 = GeneralFunctions.ArrayCellId("AV_118");

        /// <summary>
        /// Of these column E cells, E_19, E_25, E_32 and E_33 supply the error message texts that
        /// Validate_0 attaches to pink cells.
        /// </summary>
        int[] CellId_E13 = GeneralFunctions.ArrayCellId("E_13");
        int[] CellId_E19 = GeneralFunctions.ArrayCellId("E_19");
        int[] CellId_E25 = GeneralFunctions.ArrayCellId("E_25");
        int[] CellId_E26 = GeneralFunctions.ArrayCellId("E_26");
        int[] CellId_E27 = GeneralFunctions.ArrayCellId("E_27");
        int[] CellId_E28 = GeneralFunctions.ArrayCellId("E_28");
        int[] CellId_E32 = GeneralFunctions.ArrayCellId("E_32");
        int[] CellId_E33 = GeneralFunctions.ArrayCellId("E_33");
        #endregion grid control
        #region tờ khai

        /// <summary>
        /// Writes the initial state of sheet 0. It always reads the first sheet and the first sheet
        /// info, whatever tab is active. The final SaveAllCellTypeOfSheet call comes after every
        /// edit, so it sees the sheet as this method leaves it.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // Only "1" and "3" change anything: each ticks one of the two checkbox cells,
                // clears the other, and writes its own code text into X_31. Any other value leaves
                // all three cells as they were.
                switch (PeriodInfo.TieuMucHachToanVal)
                {
                    case "1":
                        {
                            sheetView.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = true;
                            sheetView.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = false;
                            sheetView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3756";
                            break;
                        }
                    case "3":
                        {
                            sheetView.Cells[CellId_ct01Val[1], CellId_ct01Val[0]].Value = false;
                            sheetView.Cells[CellId_ct03Val[1], CellId_ct03Val[0]].Value = true;
                            sheetView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3956";
                            break;
                        }
                }

                // If the agent tax code is missing, both declarant checkboxes are changed through
                // ChangeValueCell.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sheetView, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true,
                                                                "", false);
                    GeneralFunctions.ChangeValueCell(sheetView, CellId_ct16_daily[1], CellId_ct16_daily[0], true,
                                                                "", false);
                }
                else
                {
                    // When there is an agent tax code, the agent checkbox is ticked by
                    // default, but only for a declaration not loaded from a data file, so loaded
                    // values are kept.
                    if (!sheetInfo.IsReadDataFile)
                        sheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }

                // The settlement name and code are copied only when a code exists. Otherwise the
                // cells keep whatever they already held.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sheetView.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    sheetView.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }

                // The currency code is read after the cells are filled, so the formats listed in
                // cellFormat match the code stored in the sheet.
                string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(sheetView, cellFormat, MaLoaiTien);

                // For declarations of type "B", the currency cell is locked so the currency, and
                // with it the BG/BH choice, cannot be changed.
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sheetView.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                // Logs under the current method name, then rethrows so the caller still receives
                // the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// iRow and iCol are compared with cell ids plus one, so they arrive one-based here. The
        /// formula work runs only while sheet 0 is active, but the cell types of sheet 0 are saved
        /// on every call.
        /// </summary>
        public void CellChange_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int idxSheet = winFpSpread.ActiveSheetIndex;

                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                if (idxSheet == 0)
                {
                    SheetView sheetView = winFpSpread.Sheets[0];

                    // Each local starts as a reference to the same row in column BG. A block below
                    // switches it to column BH only when the currency code is exactly "VND", so
                    // any other code, empty text included, keeps BG.
                    string ct32 = "BG82";
                    string ct33 = "BG83";
                    string ct34 = "BG84";
                    string ct35 = "BG87";
                    string ct36 = "BG88";
                    string ct37 = "BG89";
                    string ct38 = "BG90";
                    string ct39 = "BG91";
                    string ct40 = "BG94";
                    string ct41 = "BG95";
                    string ct42 = "BG96";
                    string ct43 = "BG97";
                    string ct44 = "BG98";
                    string ct45 = "BG101";
                    string ct46 = "BG102";
                    string ct47 = "BG103";
                    string ct48 = "BG104";
                    string ct49 = "BG105";
                    string ct50 = "BG108";
                    string ct51 = "BG109";
                    string ct52 = "BG110";
                    string ct53 = "BG111";
                    string ct58a = "BG117";
                    string ct59 = "BG118";

                    // Editing the currency cell reformats the amounts and rewrites all 24 AV
                    // formulas at once. Example: switching to "VND" makes AV_82 read BH82, and
                    // switching to any other code makes it read BG82 again.
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        GeneralFunctions.changFormatCell(sheetView, cellFormat, MaLoaiTien);
                        if (MaLoaiTien == "VND")
                        {
                            ct32 = "BH82";
                            ct33 = "BH83";
                            ct34 = "BH84";
                            ct35 = "BH87";
                            ct36 = "BH88";
                            ct37 = "BH89";
                            ct38 = "BH90";
                            ct39 = "BH91";
                            ct40 = "BH94";
                            ct41 = "BH95";
                            ct42 = "BH96";
                            ct43 = "BH97";
                            ct44 = "BH98";
                            ct45 = "BH101";
                            ct46 = "BH102";
                            ct47 = "BH103";
                            ct48 = "BH104";
                            ct49 = "BH105";
                            ct50 = "BH108";
                            ct51 = "BH109";
                            ct52 = "BH110";
                            ct53 = "BH111";
                            ct58a = "BH117";
                            ct59 = "BH118";
                        }
                        sheetView.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = ct32;
                        sheetView.Cells[CellId_ct33[1], CellId_ct33[0]].Formula = ct33;
                        sheetView.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = ct34;
                        sheetView.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = ct35;
                        sheetView.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = ct36;
                        sheetView.Cells[CellId_ct37[1], CellId_ct37[0]].Formula = ct37;
                        sheetView.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = ct38;
                        sheetView.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = ct39;
                        sheetView.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = ct40;
                        sheetView.Cells[CellId_ct41[1], CellId_ct41[0]].Formula = ct41;
                        sheetView.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = ct42;
                        sheetView.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = ct43;
                        sheetView.Cells[CellId_ct44[1], CellId_ct44[0]].Formula = ct44;
                        sheetView.Cells[CellId_ct45[1], CellId_ct45[0]].Formula = ct45;
                        sheetView.Cells[CellId_ct46[1], CellId_ct46[0]].Formula = ct46;
                        sheetView.Cells[CellId_ct47[1], CellId_ct47[0]].Formula = ct47;
                        sheetView.Cells[CellId_ct48[1], CellId_ct48[0]].Formula = ct48;
                        sheetView.Cells[CellId_ct49[1], CellId_ct49[0]].Formula = ct49;
                        sheetView.Cells[CellId_ct50[1], CellId_ct50[0]].Formula = ct50;
                        sheetView.Cells[CellId_ct51[1], CellId_ct51[0]].Formula = ct51;
                        sheetView.Cells[CellId_ct52[1], CellId_ct52[0]].Formula = ct52;
                        sheetView.Cells[CellId_ct53[1], CellId_ct53[0]].Formula = ct53;
                        sheetView.Cells[CellId_ct58a[1], CellId_ct58a[0]].Formula = ct58a;
                        sheetView.Cells[CellId_ct59[1], CellId_ct59[0]].Formula = ct59;

                    }
                    // Each block below handles an edit in column AV on one of the listed one-based
                    // rows and rewrites only its own formulas. Several blocks can match one edit:
                    // an edit in row 71 rewrites every AV formula except ct53, because row 71 is
                    // missing only from the row list at the 112–115 block.
                    if ((iRow == 71 || iRow == 73 || iRow == 78)
                        && CellId_ct34[0] + 1 == iCol)
                    {
                        // The currency code is read again in each block instead of once, so each
                        // block stands on its own when more than one fires.
                        string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (MaLoaiTien == "VND")
                        {
                            ct34 = "BH84";
                            ct35 = "BH87";
                            ct36 = "BH88";
                        }
                        sheetView.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = ct34;
                        sheetView.Cells[CellId_ct35[1], CellId_ct35[0]].Formula = ct35;
                        sheetView.Cells[CellId_ct36[1], CellId_ct36[0]].Formula = ct36;

                    }

                    if ((iRow == 71 || iRow == 73 || iRow == 78 || iRow == 87 || iRow == 88)
                        && CellId_ct37[0] + 1 == iCol)
                    {
                        string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (MaLoaiTien == "VND")
                        {
                            ct37 = "BH89";
                        }
                        sheetView.Cells[CellId_ct37[1], CellId_ct37[0]].Formula = ct37;
                    }
                    if ((iRow == 71 || iRow == 73 || iRow == 78 || iRow == 83 || iRow == 87 || iRow == 88 || iRow == 89)
                        && CellId_ct33[0] + 1 == iCol)
                    {
                        string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (MaLoaiTien == "VND")
                        {
                            ct33 = "BH83";
                        }
                        sheetView.Cells[CellId_ct33[1], CellId_ct33[0]].Formula = ct33;
                    }
                    if ((iRow == 71 || iRow == 74 || iRow == 79)
                        && CellId_ct39[0] + 1 == iCol)
                    {
                        string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (MaLoaiTien == "VND")
                        {
                            ct39 = "BH91";
                            ct40 = "BH94";
                            ct41 = "BH95";
                        }
                        sheetView.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = ct39;
                        sheetView.Cells[CellId_ct40[1], CellId_ct40[0]].Formula = ct40;
                        sheetView.Cells[CellId_ct41[1], CellId_ct41[0]].Formula = ct41;
                    }
                    if ((iRow == 71 || iRow == 74 || iRow == 79 || iRow == 94 || iRow == 95)
                        && CellId_ct42[0] + 1 == iCol)
                    {
                        string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (MaLoaiTien == "VND")
                        {
                            ct42 = "BH96";
                        }
                        sheetView.Cells[CellId_ct42[1], CellId_ct42[0]].Formula = ct42;
                    }
                    if ((iRow == 71 || iRow == 74 || iRow == 79 || iRow == 91 || iRow == 94 || iRow == 95 || iRow == 96)
                        && CellId_ct38[0] + 1 == iCol)
                    {
                        string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (MaLoaiTien == "VND")
                        {
                            ct38 = "BH90";
                        }
                        sheetView.Cells[CellId_ct38[1], CellId_ct38[0]].Formula = ct38;
                    }
                    if ((iRow == 71 || iRow == 75 || iRow == 80)
                        && CellId_ct44[0] + 1 == iCol)
                    {
                        string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (MaLoaiTien == "VND")
                        {
                            ct44 = "BH98";
                            ct45 = "BH101";
                            ct46 = "BH102";
                        }
                        sheetView.Cells[CellId_ct44[1], CellId_ct44[0]].Formula = ct44;
                        sheetView.Cells[CellId_ct45[1], CellId_ct45[0]].Formula = ct45;
                        sheetView.Cells[CellId_ct46[1], CellId_ct46[0]].Formula = ct46;
                    }
                    if ((iRow == 71 || iRow == 75 || iRow == 80 || iRow == 101 || iRow == 102)
                        && CellId_ct47[0] + 1 == iCol)
                    {
                        string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (MaLoaiTien == "VND")
                        {
                            ct47 = "BH103";
                        }
                        sheetView.Cells[CellId_ct47[1], CellId_ct47[0]].Formula = ct47;
                    }
                    if ((iRow == 71 || iRow == 75 || iRow == 80 || iRow == 98 || iRow == 101 || iRow == 102 || iRow == 103)
                        && CellId_ct43[0] + 1 == iCol)
                    {
                        string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (MaLoaiTien == "VND")
                        {
                            ct43 = "BH97";
                        }
                        sheetView.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = ct43;
                    }
                    if ((iRow == 71 || iRow == 76 || iRow == 81)
                        && CellId_ct49[0] + 1 == iCol)
                    {
                        string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (MaLoaiTien == "VND")
                        {
                            ct49 = "BH105";
                            ct50 = "BH108";
                            ct51 = "BH109";
                        }
                        sheetView.Cells[CellId_ct49[1], CellId_ct49[0]].Formula = ct49;
                        sheetView.Cells[CellId_ct50[1], CellId_ct50[0]].Formula = ct50;
                        sheetView.Cells[CellId_ct51[1], CellId_ct51[0]].Formula = ct51;
                    }
                    if ((iRow == 71 || iRow == 76 || iRow == 81 || iRow == 108 || iRow == 109)
                        && CellId_ct52[0] + 1 == iCol)
                    {
                        string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (MaLoaiTien == "VND")
                        {
                            ct52 = "BH110";
                        }
                        sheetView.Cells[CellId_ct52[1], CellId_ct52[0]].Formula = ct52;
                    }
                    // The row list is tested against the ct52 column, which is the same AV column
                    // as all the others, and the block rewrites the ct48 formula.
                    if ((iRow == 71 || iRow == 76 || iRow == 81 || iRow == 105 || iRow == 108 || iRow == 109 || iRow == 110)
                        && CellId_ct52[0] + 1 == iCol)
                    {
                        string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (MaLoaiTien == "VND")
                        {
                            ct48 = "BH104";
                        }
                        sheetView.Cells[CellId_ct48[1], CellId_ct48[0]].Formula = ct48;
                    }
                    // The ct43 formula can also be rewritten by the block above with a different
                    // row list. The result is the same, because both blocks pick BG97 or BH97 from
                    // the same currency code.
                    if ((iRow == 71 || iRow == 76 || iRow == 81 || iRow == 105 || iRow == 108 || iRow == 109 || iRow == 110)
                        && CellId_ct43[0] + 1 == iCol)
                    {
                        string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (MaLoaiTien == "VND")
                        {
                            ct43 = "BH97";
                        }
                        sheetView.Cells[CellId_ct43[1], CellId_ct43[0]].Formula = ct43;
                    }
                    if ((iRow == 71 || iRow == 76 || iRow == 81 || iRow == 83 || iRow == 90 || iRow == 97 || iRow == 104 || iRow == 105 || iRow == 108 || iRow == 109 || iRow == 110)
                        && CellId_ct32[0] + 1 == iCol)
                    {
                        string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (MaLoaiTien == "VND")
                        {
                            ct32 = "BH82";
                        }
                        sheetView.Cells[CellId_ct32[1], CellId_ct32[0]].Formula = ct32;
                    }

                    // Only edits in rows 112 to 115 rewrite ct53. These rows are in cellFormat but
                    // have no formula of their own here.
                    if ((iRow >= 112 && iRow <= 115)
                        && CellId_ct53[0] + 1 == iCol)
                    {
                        string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (MaLoaiTien == "VND")
                        {
                            ct53 = "BH111";
                        }
                        sheetView.Cells[CellId_ct53[1], CellId_ct53[0]].Formula = ct53;
                    }
                    // Rows 81–83 and 108–115 are ranges. The ct59 block below adds row 116 to the
                    // same list.
                    if ((iRow == 71 || iRow == 76 || (iRow >= 81 && iRow <= 83) || iRow == 90 || iRow == 97 || iRow == 104 || iRow == 105 || (iRow >= 108 && iRow <= 115))
                        && CellId_ct58a[0] + 1 == iCol)
                    {
                        string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (MaLoaiTien == "VND")
                        {
                            ct58a = "BH117";
                        }
                        sheetView.Cells[CellId_ct58a[1], CellId_ct58a[0]].Formula = ct58a;
                    }
                    if ((iRow == 71 || iRow == 76 || (iRow >= 81 && iRow <= 83) || iRow == 90 || iRow == 97 || iRow == 104 || iRow == 105 || (iRow >= 108 && iRow <= 116))
                        && CellId_ct59[0] + 1 == iCol)
                    {
                        string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (MaLoaiTien == "VND")
                        {
                            ct59 = "BH118";
                        }
                        sheetView.Cells[CellId_ct59[1], CellId_ct59[0]].Formula = ct59;
                    }

                }
                // Runs even when another sheet is active, so sheet 0 and its sheet info are saved
                // after every cell change.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// idxRow and idxCol are compared with cell ids directly, so they arrive zero-based, unlike
        /// iRow and iCol in CellChange_0. Nothing happens unless sheet 0 is active.
        /// </summary>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread,
                                            HTKKCMCToKhaiInfo ToKhaiInfo,
                                            HTKKCMCTTinChungInfo TTinChung,
                                            HTKKPeriodInfo PeriodInfo,
                                            int idxRow, int idxCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[0];

                    // Ticking one declarant checkbox clears the other. Unticking leaves both
                    // clear, which Validate_0 flags when an agent tax code exists.
                    if (idxRow == CellId_ct16_daily[1] && idxCol == CellId_ct16_daily[0])
                    {
                        // Convert.ToBoolean reads the value the click has just written to the
                        // checkbox.
                        bool ckDaily = Convert.ToBoolean(sheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);
                        if (ckDaily)
                            sheetView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value = false;
                    }
                    else if (idxRow == CellId_ct16_donvi[1] && idxCol == CellId_ct16_donvi[0])
                    {
                        bool ckDonVi = Convert.ToBoolean(sheetView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                        if (ckDonVi)
                            sheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = false;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion tờ khai
        #region validate function
        /// <summary>
        /// Returns false when tab 0 or tab 1 ends up pink, and true otherwise. levelWarning maps
        /// tab index to a level, and its entries can override the colour Validate_0 gave tab 0.
        /// Example: an entry {0: 0} turns tab 0 white even after Validate_0 turned it pink, and the
        /// method then returns true unless tab 1 is pink.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Validate_0 runs first and sets tab 0's colour. The loop below then reads and
                // may change that colour, so the two steps must stay in this order.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                foreach (KeyValuePair<int, int> item in levelWarning)
                {
                    int key = item.Key;
                    int value = item.Value;
                    // A value of 2 turns the tab pink unless it is already pink. A value of 1
                    // turns it yellow only when it is currently white. Every other value resets the
                    // tab to white.
                    if (value == 2 && winFpSpread.TabStrip[key].BackColor != Color.Pink)
                        winFpSpread.TabStrip[key].BackColor = Color.Pink;
                    else if (value == 1 && winFpSpread.TabStrip[key].BackColor == Color.White)
                        winFpSpread.TabStrip[key].BackColor = Color.Yellow;
                    else if (value != 1 && value != 2)
                        winFpSpread.TabStrip[key].BackColor = Color.White;
                }

                // Only tabs 0 and 1 decide the result. A yellow tab, or a pink tab at index 2 or
                // higher, does not make the declaration invalid.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink || winFpSpread.TabStrip[1].BackColor == Color.Pink)
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Marks invalid cells pink with a message, clears the marks of cells that now pass, and
        /// colours tab 0 from the worst result. level starts at 0 and becomes 2 on any error, so
        /// one failing check is enough to turn the tab pink.
        /// </summary>
        public void Validate_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                FarPoint.Win.Spread.SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                int level = 0;

                // Error texts are read from cells of the sheet, not from constants, so they follow
                // whatever the sheet template holds.
                string messErr_1_15 = HTKKFile.GetMessage(sheetView, CellId_E19);
                string messErr_2_1_3 = HTKKFile.GetMessage(sheetView, CellId_E25);
                string messErr_BC = HTKKFile.GetMessage(sheetView, CellId_E32);
                string messErr_BG = HTKKFile.GetMessage(sheetView, CellId_E33);

                bool checkDonvi = Convert.ToBoolean(sheetView.Cells[CellId_ct16_donvi[1], CellId_ct16_donvi[0]].Value);
                bool checkDaily = Convert.ToBoolean(sheetView.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value);

                // With an agent tax code, exactly one declarant checkbox must be ticked. Both
                // ticked shows the E25 message, neither ticked shows the E19 message, and exactly
                // one clears both marks. Without an agent code, the marks are always cleared.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (checkDonvi && checkDaily)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct16_daily[1], CellId_ct16_daily[0], messErr_2_1_3);
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct16_donvi[1], CellId_ct16_donvi[0], messErr_2_1_3);
                        level = 2;
                    }
                    else if (!checkDonvi && !checkDaily)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct16_daily[1], CellId_ct16_daily[0], messErr_1_15);
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct16_donvi[1], CellId_ct16_donvi[0], messErr_1_15);
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, CellId_ct16_daily[1], CellId_ct16_daily[0]);
                        HTKKFile.RemoveValidate(sheetView, CellId_ct16_donvi[1], CellId_ct16_donvi[0]);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sheetView, CellId_ct16_daily[1], CellId_ct16_daily[0]);
                    HTKKFile.RemoveValidate(sheetView, CellId_ct16_donvi[1], CellId_ct16_donvi[0]);
                }

                string MaLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;

                // These are the rows of the 24 AV amount cells, in the same order as the
                // CellId_ct32 to CellId_ct59 fields. Each AV cell is checked against the same row
                // in column BG, or in column BH for "VND".
                int[] idxLine = { 82, 83, 84, 87, 88, 89, 90, 91, 94, 95, 96, 97, 98, 101, 102, 103, 104, 105,
                                  108, 109, 110, 111, 117, 118 };
                for (int sl = 0; sl < idxLine.Length; ++sl)
                {
                    int[] CellId_BC = GeneralFunctions.ArrayCellId("AV_" + idxLine[sl].ToString());
                    int[] CellId_BG = GeneralFunctions.ArrayCellId("BG_" + idxLine[sl].ToString());

                    if (MaLoaiTien == "VND")
                    {
                        CellId_BG = GeneralFunctions.ArrayCellId("BH_" + idxLine[sl].ToString());
                    }

                    #region Nhom 1
                    double valueBG = ConvertHelpers.ConvertToDouble(sheetView.Cells[CellId_BG[1], CellId_BG[0]].Value);
                    double valueBC = ConvertHelpers.ConvertToDouble(sheetView.Cells[CellId_BC[1], CellId_BC[0]].Value);

                    double doDaiSai = 0;

                    // The old mark is cleared before the check, so a value that now matches loses
                    // its earlier pink background.
                    HTKKFile.RemoveValidateBackGround(sheetView, CellId_BC[1], CellId_BC[0]);

                    // The allowed difference is 0.1% of the reference value, capped at 5 for other
                    // currencies and at 100000 for "VND". Example: a reference of 2000 allows 2,
                    // so the AV value must lie between 1998 and 2002, while a reference of 10000
                    // would allow 10 and is capped at 5. For "VND", 500000000 would allow 500000
                    // and is capped at 100000.
                    if (MaLoaiTien != "VND")
                    {
                        doDaiSai = Math.Abs(valueBG) * 0.001 < 5 ? Math.Abs(valueBG) * 0.001 : 5;
                    }
                    else
                    {
                        doDaiSai = Math.Abs(valueBG) * 0.001 < 100000 ? Math.Abs(valueBG) * 0.001 : 100000;
                    }

                    // Both values are compared as absolute values, so -2000 against 2000 passes. A
                    // reference of 0 allows no difference at all.
                    if (Math.Abs(valueBC) > Math.Abs(valueBG) + doDaiSai || Math.Abs(valueBC) < Math.Abs(valueBG) - doDaiSai)
                    {
                        // The message depends on currency: the E32 text for other currencies and
                        // the E33 text for "VND".
                        if (MaLoaiTien != "VND")
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, CellId_BC[1], CellId_BC[0], messErr_BC);
                        } else
                        {
                            HTKKFile.SetNodeBackGroundPink(sheetView, CellId_BC[1], CellId_BC[0], messErr_BG);
                        }
                        level = 2;
                    }
                    #endregion nhom 1
                }

                // Tab 0's colour is set here and nowhere else in this method. isValidDuLieuTK
                // reads it afterwards and may change it.
                if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1)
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
        #endregion validate function
    }
}
