/*
 * Drives a two-sheet FarPoint Spread form, with the main declaration on sheet 0 and an appendix
 * table on sheet 1. The AutoBindData methods copy period and shared info into cells and set number
 * formats from the currency code. CellChange_0, CellChange_1 and ButtonClick_0 react to edits and
 * clicks on the active sheet: they keep tick-box pairs consistent, rebuild the AV64 rounding
 * formula and copy appendix AV formulas into AB through tinhCt5. isValidDuLieuTK runs Validate_0
 * and then Validate_1, which mark failing cells pink with messages read from the sheets and colour
 * the tabs. Cells are named as column letters plus row and resolved through
 * GeneralFunctions.ArrayCellId.
 */
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Holds no state besides the cell-name strings below. Each method gets the spread control and
    /// the form info it needs as arguments. Sheet index 0 is paired with SheetInfos[0] and sheet
    /// index 1 with SheetInfos[1].
    /// </summary>
    public class TaxForm01Sheet
    {
        #region Variable & Property

        #region sheet 1 // TT80 Nckt

        /// <summary>
        /// Each cell is named as column letters, an underscore and a 1-based row. The property
        /// parses the name again on every read through ArrayCellId. The pair it returns is used as
        /// Cells[id[1], id[0]]: index 0 is the 0-based column and index 1 the 0-based row.
        /// </summary>
        private string cellId_O30 = "O_30";
        private int[] CellId_O30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_O30); }
        }

        private string cellId_P30 = "P_30";
        private int[] CellId_P30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_P30); }
        }
        private string cellId_Q30 = "Q_30";
        private int[] CellId_Q30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_Q30); }
        }
        private string cellId_W31 = "W_31";
        private int[] CellId_W31
        {
            get { return GeneralFunctions.ArrayCellId(cellId_W31); }
        }

        private string cellId_O31 = "O_31";
        private int[] CellId_O31
        {
            get { return GeneralFunctions.ArrayCellId(cellId_O31); }
        }

        /// <summary>
        /// Receives the code text that AutoBindData_0 writes for the chosen accounting sub-item.
        /// </summary>
        private int[] CellId_X31
        {
            get { return GeneralFunctions.ArrayCellId("X_31"); }
        }

        private string cellId_AF23 = "AF_23";
        private int[] CellId_AF23
        {
            get { return GeneralFunctions.ArrayCellId(cellId_AF23); }
        }

        private string cellId_R30 = "R_30";
        private int[] CellId_R30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_R30); }
        }


        private string cellId_W30 = "W_30";
        private int[] CellId_W30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_W30); }
        }

        /// <summary>
        /// ct08 (Y28) and ct09 (AS28) form a pair of tick boxes. The click handler keeps them
        /// opposite, and Validate_0 requires exactly one of them to be ticked.
        /// </summary>
        private string cellId_ct08 = "Y_28";
        private int[] CellId_ct08
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct08); }
        }

        private string cellId_ct09 = "AS_28";
        private int[] CellId_ct09
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct09); }
        }

        /// <summary>
        /// The ct20 options are Q49 for the unit and Y49 for the agent. At most one may be ticked,
        /// and when an agent tax id is present exactly one must be.
        /// </summary>
        private string cellId_ct20_donvi = "Q_49";
        private int[] CellId_ct20_donvi
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct20_donvi); }
        }

        private string cellId_ct20_daily = "Y_49";
        private int[] CellId_ct20_daily
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct20_daily); }
        }


        /// <summary>
        /// ct10 (AM29) is a date cell that is unlocked only while ct09 is ticked. Validate_0 then
        /// requires it in dd/MM/yyyy form.
        /// </summary>
        private string cellId_ct10 = "AM_29";
        private int[] CellId_ct10
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct10); }
        }
        private string cellId_ct30 = "AV_58";
        private int[] CellId_ct30
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct30); }
        }

        private string cellId_ct30a = "AV_59";
        private int[] CellId_ct30a
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct30a); }
        }

        private string cellId_ct30b = "AV_60";
        private int[] CellId_ct30b
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct30b); }
        }

        /// <summary>
        /// ct34 is the AV64 amount cell. CellChange_0 writes its formula, and Validate_0 compares
        /// its value with BG64.
        /// </summary>
        private string cellId_ct34 = "AV_64";
        private int[] CellId_ct34
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct34); }
        }

        /// <summary>
        /// BG64 holds the expected amount. Validate_0 uses it as the reference for AV64 and as the
        /// base of the tolerance.
        /// </summary>
        private int[] CellId_ct34_CThuc
        {
            get { return GeneralFunctions.ArrayCellId("BG_64"); }
        }

        /// <summary>
        /// P54 shows the currency name and BG54 its code. The code text decides the number formats,
        /// the AV64 rounding and the validation tolerance, and only the exact text "VND" takes the
        /// 0-decimal path with the 100000 cap.
        /// </summary>
        private int[] CellId_LoaiTien
        {
            get { return GeneralFunctions.ArrayCellId("P_54"); }
        }
        private int[] CellId_MaLoaiTien
        {
            get { return GeneralFunctions.ArrayCellId("BG_54"); }
        }
        #endregion

        #region sheet 2 // PL1

        /// <summary>
        /// K19 on the appendix sheet holds the figure that the allocated amount total must equal in
        /// Validate_1. Its number format also follows the currency.
        /// </summary>
        private string cellId_PL1_ct9 = "K_19";
        private int[] CellId_PL1_ct9
        {
            get { return GeneralFunctions.ArrayCellId(cellId_PL1_ct9); }
        }
        /// <summary>
        /// These are 0-based appendix column indices; one is subtracted because
        /// ColumnLettersToIndex counts from 1. They index Cells directly, and the handlers add 1
        /// back when comparing them with the 1-based event column.
        /// </summary>
        private int idxPL1_ColD { get { return HTKKFile.ColumnLettersToIndex("D") - 1; } }
        private int idxPL1_ColL { get { return HTKKFile.ColumnLettersToIndex("L") - 1; } }
        private int idxPL1_ColU { get { return HTKKFile.ColumnLettersToIndex("U") - 1; } }
        private int idxPL1_ColAB { get { return HTKKFile.ColumnLettersToIndex("AB") - 1; } }
        private int idxPL1_ColAV { get { return HTKKFile.ColumnLettersToIndex("AV") - 1; } }
        private int idxPL1_ColAL { get { return HTKKFile.ColumnLettersToIndex("AL") - 1; } }
        #endregion

        #region colId If Validate
        /// <summary>
        /// The message text lives in these column E cells. Validate_0 reads E19, E22, E25, E29, E31
        /// and E32 from sheet 0, while Validate_1 reads E13, E19, E28 and E30 from the appendix
        /// sheet and E31 and E32 from sheet 0.
        /// </summary>
        private int[] CellId_E13
        {
            get { return GeneralFunctions.ArrayCellId("E_13"); }
        }

        private int[] CellId_E19
        {
            get { return GeneralFunctions.ArrayCellId("E_19"); }
        }
        private int[] CellId_E22
        {
            get { return GeneralFunctions.ArrayCellId("E_22"); }
        }
        private int[] CellId_E25
        {
            get { return GeneralFunctions.ArrayCellId("E_25"); }
        }
        private int[] CellId_E28
        {
            get { return GeneralFunctions.ArrayCellId("E_28"); }
        }

        private int[] CellId_E29
        {
            get { return GeneralFunctions.ArrayCellId("E_29"); }
        }

        private int[] CellId_E30
        {
            get { return GeneralFunctions.ArrayCellId("E_30"); }
        }
        private int[] CellId_E31
        {
            get { return GeneralFunctions.ArrayCellId("E_31"); }
        }
        private int[] CellId_E32
        {
            get { return GeneralFunctions.ArrayCellId("E_32"); }
        }


        #endregion

        #endregion
        #region auto BindData

        /// <summary>
        /// Fills sheet 0 from PeriodInfo and TTinChung: the accounting sub-item ticks, the issue
        /// number, the ct10 lock state, the ct20 defaults, and the currency cells with their number
        /// formats. It then saves the cell types of the sheet. Exceptions are logged and rethrown.
        /// </summary>
        public  void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Sheet 0 of the control and SheetInfos[0] describe the same main sheet, and the
                // save at the end pairs them again.
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];


                // Each accounting sub-item value ticks exactly one of O30, P30 and Q30 and writes
                // its code into X31. Values other than "1", "2" and "3" leave these cells
                // untouched.
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            // Tick-box cells take bool values. Note that value 2 ticks Q30 and
                            // value 3 ticks P30, so the cell order does not follow the value
                            // order.
                            sheetView.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            sheetView.Cells[CellId_P30[1], CellId_P30[0]].Value = false;
                            sheetView.Cells[CellId_Q30[1], CellId_Q30[0]].Value = false;     

                            sheetView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3751";
                            break;
                        case "2":
                            sheetView.Cells[CellId_O30[1], CellId_O30[0]].Value = false;
                            sheetView.Cells[CellId_P30[1], CellId_P30[0]].Value = false;
                            sheetView.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;

                            sheetView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3801";
                            break;
                        case "3":
                            sheetView.Cells[CellId_O30[1], CellId_O30[0]].Value = false;
                            sheetView.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            sheetView.Cells[CellId_Q30[1], CellId_Q30[0]].Value = false;

                            sheetView.Cells[CellId_X31[1], CellId_X31[0]].Text = "3951";
                            break;
                    }
                }



                // The issue number is shown only for periods of type "D".
                if (PeriodInfo.KieuKy == "D")
                {
                    sheetView.Cells[CellId_AF23[1], CellId_AF23[0]].Text = PeriodInfo.LanXuatBan;
                }

                bool check = false;

                // Convert.ToBoolean turns an empty (null) cell into false, so tick boxes that were
                // never set count as unticked.
                bool ctime8 = Convert.ToBoolean(sheetView.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                check = Convert.ToBoolean(sheetView.Cells[CellId_ct09[1], CellId_ct09[0]].Value);

                // ct10 is locked when neither ct08 nor ct09 is ticked and unlocked when only ct09
                // is. When ct08 is ticked, ct10 goes through ChangeValueCell.
                if (!ctime8 && !check)
                {
                    sheetView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                }
                else if (ctime8)
                {
                    GeneralFunctions.ChangeValueCell(sheetView, CellId_ct10[1], CellId_ct10[0], true, "", "");
                }
                else
                {
                    sheetView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                }


                // Without an agent tax id, both ct20 options are cleared.
                // Otherwise a form that was not read from a file defaults to the agent option.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sheetView, CellId_ct20_donvi[1], CellId_ct20_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheetView, CellId_ct20_daily[1], CellId_ct20_daily[0], true, "", false);
                }
                else
                {
                    if (!sheetInfo.IsReadDataFile)
                    {
                        sheetView.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = true;
                        sheetView.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                    }
                }


                // The period supplies both the currency code (BG54) and its name (P54). The name
                // cell is locked against editing.
                sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text = PeriodInfo.DonViTinhMa;
                sheetView.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Text = PeriodInfo.DonViTinhTen;
                sheetView.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                // Both AV62 and AV64 get their number format from the currency code.
                string _arrAV56 = "AV_62###AV_64";
                // Read back from BG54, which now holds DonViTinhMa. changFormatCell takes a
                // "###"-separated list of cell names together with the code.
                string _maLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;

                GeneralFunctions.changFormatCell(sheetView, _arrAV56, _maLoaiTien);

                //if to khai bo sung
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sheetView.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }

                // Stores the cell types of sheet 0 so the changes made above persist.
                GeneralFunctions.SaveAllCellTypeOfSheet(sheetView, sheetInfo, 0);

            }
            catch (Exception ex)
            {
                // Logs the exception under this method's name, then rethrows it so the caller
                // still sees the failure.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Applies the currency number format to the appendix: column AB of every data row in its
        /// first table, the AB cell of the total row found by path, and K19. Does nothing if the
        /// appendix sheet info is null.
        /// </summary>
        public  void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                SheetView sheetVIewPL1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfoPL1 = ToKhaiInfo.SheetInfos[1];

                if (sheetInfoPL1 != null)
                {
                    #region Cap nhat theo loai tien - moi 
                    // Only the first table of the appendix is formatted.
                    HTKKCMCTableInfo _tabPhuLuc = sheetInfoPL1.Tables[0];
                    // DataLocationTemplateRowStart is used as a 1-based row in the cell names.
                    // Example: a start of 20 with three rows builds "AB_20###AB_21###AB_22###",
                    // which is trimmed to "AB_20###AB_21###AB_22".
                    int _iRowIdx = _tabPhuLuc.Location.DataLocationTemplateRowStart;
                    string _arrColVND = "";
                    for (int i = 0; i < _tabPhuLuc.RowsValues.Count; i++)
                    {
                        _arrColVND += "AB_" + (_iRowIdx + i) + "###";
                    }
                    // Drops the trailing "###" separator. An empty table leaves the string empty,
                    // and no format is applied.
                    if (_arrColVND.Length >= 3)
                        _arrColVND = _arrColVND.Substring(0, _arrColVND.Length - 3);

                    string _unitName = PeriodInfo.DonViTinhMa;
                    // Here the code comes straight from PeriodInfo, whereas CellChange_0 reads it
                    // back from BG54.
                    GeneralFunctions.changFormatCell(sheetVIewPL1, _arrColVND, _unitName);

                    _arrColVND = "";

                    // Assumes the total cell is defined for this sheet. Find returns null
                    // otherwise, and the next line would throw.
                    HTKKCMCCellInfo _cell = sheetInfoPL1.StaticCells.Find(cell => cell.Path == "PLuc_01_DK/tongCong");
                    // The total row is taken from the static cell template row index, used as it
                    // stands in the cell name.
                    _arrColVND = "AB_" + _cell.CellTemplate.RowIndex;
                    GeneralFunctions.changFormatCell(sheetVIewPL1, _arrColVND, _unitName);

                    _arrColVND = "K_19";
                    GeneralFunctions.changFormatCell(sheetVIewPL1, _arrColVND, _unitName);
                    // Saves the appendix cell types under sheet index 1 after the formats have
                    // changed.
                    GeneralFunctions.SaveAllCellTypeOfSheet(sheetVIewPL1, sheetInfoPL1, 1);
                    #endregion
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion




        #region cell change

        /// <summary>
        /// Handles an edit on sheet 0, where iRow and iCol are 1-based. A currency change reformats
        /// both sheets and resets AV64. An edit of AV62 or AV63 rebuilds the AV64 formula, and an
        /// edit of AV62 to AV64 recopies the appendix formulas. Sheet 0 cell types are saved even
        /// when another sheet is active.
        /// </summary>
        public  void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int _activeSheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];


                if (_activeSheetIndex == 0)
                {
                    SheetView sheetView = winFpSpread.Sheets[0];
                    #region CT1 to CT5
                    // Amount rule for AV64: the AV62 * AV63 / 100 product is rounded and any
                    // result of zero or below becomes 0. The default keeps 2 decimals, and VND
                    // below switches it to 0 decimals.
                    string _cthuc = "IF(ROUND(AV62*AV63/100,2)>0,ROUND(AV62*AV63/100,2),0)";
                    // Event coordinates are 1-based while the cell ids are 0-based, hence the + 1.
                    // A currency change reformats the amounts and resets the AV64 formula on both
                    // sheets.
                    if (CellId_LoaiTien[1] + 1 == iRow && CellId_LoaiTien[0] + 1 == iCol)
                    {
                        string _arrAV56 = "AV_62###AV_64";
                        string _maLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;

                        GeneralFunctions.changFormatCell(sheetView, _arrAV56, _maLoaiTien);

                        if (_maLoaiTien == "VND")
                        {
                            _cthuc = "IF(ROUND(AV62*AV63/100,0)>0,ROUND(AV62*AV63/100,0),0)";
                        }
                        sheetView.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = _cthuc;

                        #region sheet pl1
                        // The appendix follows the same currency code, read from BG54 rather than
                        // from PeriodInfo.
                        SheetView sheetViewPL1 = winFpSpread.Sheets[1];
                        HTKKCMCSheetInfo sheetInfoPL1 = ToKhaiInfo.SheetInfos[1];
                        if (sheetInfoPL1 != null)
                        {
                            HTKKCMCTableInfo _tabPhuLuc = sheetInfoPL1.Tables[0];
                            int _iRowIdx = _tabPhuLuc.Location.DataLocationTemplateRowStart;
                            string _arrColVND = "";
                            for (int i = 0; i < _tabPhuLuc.RowsValues.Count; i++)
                            {
                                _arrColVND += "AB_" + (_iRowIdx + i) + "###";
                            }
                            // Drops the trailing "###". With no table rows, no format is applied.
                            if (_arrColVND.Length >= 3)
                                _arrColVND = _arrColVND.Substring(0, _arrColVND.Length - 3);

                            // Builds the same list of cell names as AutoBindData_1: AB of each
                            // data row, then the total row, then K19.
                            GeneralFunctions.changFormatCell(sheetViewPL1, _arrColVND, _maLoaiTien);

                            _arrColVND = "";

                            HTKKCMCCellInfo _cell = sheetInfoPL1.StaticCells.Find(cell => cell.Path == "PLuc_01_DK/tongCong");
                            _arrColVND = "AB_" + _cell.CellTemplate.RowIndex;
                            GeneralFunctions.changFormatCell(sheetViewPL1, _arrColVND, _maLoaiTien);

                            _arrColVND = "K_19";
                            GeneralFunctions.changFormatCell(sheetViewPL1, _arrColVND, _maLoaiTien);

                            // The formats are applied before tinhCt5 copies the AV formulas into
                            // AB.
                            tinhCt5(winFpSpread, ToKhaiInfo);
                        }

                        #endregion
                    }

                    // iRow and iCol are 1-based, so rows 62 to 63 are the AV62 and AV63 inputs.
                    // The formula is rebuilt so that its rounding follows the current currency.
                    if (iRow >= 62 && iRow <= 63 && CellId_ct34[0] + 1 == iCol)
                    {
                        // Example: AV resolves to 0-based column 47, so iCol 48 with iRow 62 means
                        // AV62 was edited. The currency code is read again here because this
                        // branch can run without the currency branch above.
                        string _maLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                        if (_maLoaiTien == "VND")
                        {
                            _cthuc = "IF(ROUND(AV62*AV63/100,0)>0,ROUND(AV62*AV63/100,0),0)";
                        }
                        sheetView.Cells[CellId_ct34[1], CellId_ct34[0]].Formula = _cthuc;
                    }

                    // Editing AV62, AV63 or AV64 recopies the appendix amount formulas.
                    if (iRow >= 62 && iRow <= 64 && CellId_ct34[0] + 1 == iCol)
                    {
                        // Runs after the formula rebuild, so an edit of AV62 or AV63 first
                        // refreshes the AV64 formula and only then recopies the appendix formulas.
                        tinhCt5(winFpSpread, ToKhaiInfo);
                    }
                    #endregion
                }

                // Lưu thông tin của sheet
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], sheetInfo, 0);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }



        /// <summary>
        /// Handles an edit on the appendix sheet. Only a change in column U while sheet 1 is active
        /// has any effect, but the appendix cell types are saved in every case.
        /// </summary>
        public  void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int _activeSheetIndex = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                #region ct5 PL1
                if (_activeSheetIndex == 1)
                {
                    SheetView sheetView = winFpSpread.Sheets[1];

                    // A change in column U recopies the AV formula into AB for the same row. iRow
                    // is 1-based, hence iRow - 1.
                    if (idxPL1_ColU + 1 == iCol)
                    {
                        // Only the edited row gets the copy. tinhCt5 does the same copy for all
                        // data rows at once.
                        sheetView.Cells[((int)iRow - 1), idxPL1_ColAB].Formula = sheetView.Cells[((int)iRow - 1), idxPL1_ColAV].Formula;
                    }
                }
                #endregion


                // Lưu thông tin của sheet
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region  _Button_Click
        /// <summary>
        /// Change data in Cell when user click in sheet 1
        /// </summary>
        /// <param name="winFpSpread">fpsSpread</param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="idxRow">index row clicked</param>
        /// <param name="idxCol">index col clciked</param>
        public  void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // idxRow and idxCol are compared directly with the 0-based cell ids, unlike the
                // 1-based coordinates that the change handlers receive. Clicks on any other sheet
                // do nothing.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sheetView = winFpSpread.Sheets[0];

                    // Branches on the values read at entry to this handler.
                    bool ctime8 = Convert.ToBoolean(sheetView.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                    bool check = Convert.ToBoolean(sheetView.Cells[CellId_ct09[1], CellId_ct09[0]].Value);
                    bool check2 = (ctime8 == true) ? true : check;
                    // Clicking ct08 sets ct09 to the opposite value. Locking ct10 when ct08 was
                    // already ticked also clears its date.
                    if (idxRow == CellId_ct08[1] && idxCol == CellId_ct08[0])
                    {
                        if (!ctime8)
                        {
                            sheetView.Cells[CellId_ct09[1], CellId_ct09[0]].Value = true;
                            sheetView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                        }
                        else
                        {
                            sheetView.Cells[CellId_ct09[1], CellId_ct09[0]].Value = false;
                            sheetView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                            sheetView.Cells[CellId_ct10[1], CellId_ct10[0]].Value = "";
                        }
                    }
                    else if (idxRow == CellId_ct09[1] && idxCol == CellId_ct09[0])
                    {
                        if (!check)
                        {
                            sheetView.Cells[CellId_ct08[1], CellId_ct08[0]].Value = true;
                            sheetView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = true;
                        }
                        else
                        {
                            sheetView.Cells[CellId_ct08[1], CellId_ct08[0]].Value = false;
                            sheetView.Cells[CellId_ct10[1], CellId_ct10[0]].Locked = false;
                        }
                    }

                    // radio button cách tính thuế
                    if (idxRow == CellId_ct20_daily[1] && idxCol == CellId_ct20_daily[0])
                    {
                        // The ct20 boxes act like radio buttons: if the clicked box reads as
                        // ticked, the other one is cleared. An unticked result leaves both as they
                        // are, and the handler returns right after.
                        bool isCheckDaiLy = Convert.ToBoolean(sheetView.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);
                        if (isCheckDaiLy) sheetView.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value = false;
                        return;
                    }
                    if (idxRow == CellId_ct20_donvi[1] && idxCol == CellId_ct20_donvi[0])
                    {
                        bool isCheckDonVi = Convert.ToBoolean(sheetView.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                        if (isCheckDonVi) sheetView.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value = false;
                        return;
                    }

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region ct5 PL1


        /// <summary>
        /// Copies each row's AV formula into AB so the appendix amounts are recalculated.
        /// DataLocationTemplateRowStart is 1-based, hence the - 1.
        /// </summary>
        private void tinhCt5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sheetViewPL1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfoPL1 = ToKhaiInfo.SheetInfos[1];
                if (sheetInfoPL1 != null)
                {
                    // Only the first table is processed, and only for as many rows as RowsValues
                    // holds.
                    HTKKCMCTableInfo _tabPhuLuc = sheetInfoPL1.Tables[0];

                    // Example: a template start of 20 gives index 19, so rows 19, 20 and onward
                    // receive the copies.
                    int _iRowIdx = _tabPhuLuc.Location.DataLocationTemplateRowStart - 1;

                    for (int i = 0; i < _tabPhuLuc.RowsValues.Count; i++)
                    {
                        // AB receives the formula text of AV in the same row. Validate_1 later
                        // checks that the two values agree within the tolerance.
                        sheetViewPL1.Cells[(_iRowIdx + i), idxPL1_ColAB].Formula = sheetViewPL1.Cells[(_iRowIdx + i), idxPL1_ColAV].Formula;
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }

        }
        #endregion

        #region validate

        /// <summary>
        /// Runs both sheet validations, then recolours tabs from levelWarning. A value of 2 makes a
        /// tab pink, 1 turns a white tab yellow, and any other value resets it to white. The form is
        /// valid only when neither tab 0 nor tab 1 ends up pink.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Both validators set the colours of tabs 0 and 1 themselves. The levelWarning
                // loop runs after them and can override those colours.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);
                Validate_1(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo);

                int _sheet;
                int _typeSheet;

                foreach (KeyValuePair<int, int> _level in levelWarning)
                {
                    _sheet = _level.Key;
                    _typeSheet = _level.Value;

                    // A level of 1 does not downgrade a pink tab, but a level other than 1 or 2
                    // resets the tab to white even after a validation error. Example: an entry of
                    // 0 for key 0 whitens a tab 0 that Validate_0 made pink, and the method can
                    // then return true.
                    if (_typeSheet == 2 && winFpSpread.TabStrip[_sheet].BackColor != System.Drawing.Color.Pink)
                        winFpSpread.TabStrip[_sheet].BackColor = System.Drawing.Color.Pink;
                    else if (_typeSheet == 1 && winFpSpread.TabStrip[_sheet].BackColor == System.Drawing.Color.White)
                        winFpSpread.TabStrip[_sheet].BackColor = System.Drawing.Color.Yellow;
                    else if (_typeSheet != 1 && _typeSheet != 2)
                        winFpSpread.TabStrip[_sheet].BackColor = System.Drawing.Color.White;
                }

                // Only tabs 0 and 1 decide the result, whatever other keys levelWarning holds.
                if (winFpSpread.TabStrip[0].BackColor == System.Drawing.Color.Pink ||
                    winFpSpread.TabStrip[1].BackColor == System.Drawing.Color.Pink)
                    return false;

                return true;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks sheet 0: exactly one of ct08 and ct09 ticked, a dd/MM/yyyy date in ct10 when ct09
        /// is ticked, the ct20 choice, AV64 against BG64 within tolerance, and non-empty revenue
        /// cells AN58 to AN61. Each failing cell is marked pink with a message and each passing
        /// cell is cleared. Tab 0 ends pink or white.
        /// </summary>
        public  void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheetView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];

                // 2 means an error and turns the tab pink. No check in this method sets 1.
                int _validateLevel = 0;
                // The messages are read from cells of the sheet itself, except the date message,
                // which uses a message code.
                string _msgValidateRequied = HTKKFile.GetMessage(sheetView, CellId_E19);
                string _msgValidateNumeric11 = HTKKFile.GetMessage(sheetView, CellId_E22);
                string _msgValidateDate = HTKKFile.GetMessage("0071");
                string _msgValidateListHTKK = HTKKFile.GetMessage(sheetView, CellId_E25);
                string _msgValidateDialyDonVi = HTKKFile.GetMessage(sheetView, CellId_E29);
                string _msgValidateTotal = HTKKFile.GetMessage(sheetView, CellId_E31);
                string _msgValidateTotalVND = HTKKFile.GetMessage(sheetView, CellId_E32);

                #region validate control

                // CheckPL1 is the ct08 box and CheckTK the ct09 box. Empty cells read as false.
                bool CheckPL1 = Convert.ToBoolean(sheetView.Cells[CellId_ct08[1], CellId_ct08[0]].Value);
                bool CheckTK = Convert.ToBoolean(sheetView.Cells[CellId_ct09[1], CellId_ct09[0]].Value);
                bool isCheckDonVi = Convert.ToBoolean(sheetView.Cells[CellId_ct20_donvi[1], CellId_ct20_donvi[0]].Value);
                bool isCheckDaiLy = Convert.ToBoolean(sheetView.Cells[CellId_ct20_daily[1], CellId_ct20_daily[0]].Value);

                // validate  check ảnh hưởng Có/Không
                if (!CheckPL1 && !CheckTK)
                {
                    // When neither box is ticked, both cells get the required-field message.
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct08[1], CellId_ct08[0], _msgValidateRequied, 0);
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct09[1], CellId_ct09[0], _msgValidateRequied, 0);
                    _validateLevel = 2;
                }
                else if (CheckPL1 && CheckTK)
                {
                    // When both boxes are ticked, both cells get the message read from E22.
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct08[1], CellId_ct08[0], _msgValidateNumeric11, 0);
                    HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct09[1], CellId_ct09[0], _msgValidateNumeric11, 0);
                    _validateLevel = 2;
                }
                else
                {
                    // When exactly one box is ticked, any earlier marks on both cells are cleared.
                    HTKKFile.RemoveValidate(sheetView, CellId_ct08[1], CellId_ct08[0], false);
                    HTKKFile.RemoveValidate(sheetView, CellId_ct09[1], CellId_ct09[0], false);
                }


                // The old mark is cleared first, so ct10 is only checked again while ct09 is
                // ticked. The date must be non-empty and in dd/MM/yyyy form.
                HTKKFile.RemoveValidate(sheetView, CellId_ct10[1], CellId_ct10[0], false);
                if (CheckTK)
                {
                    //TK ngayba
                    string _dayba = sheetView.Cells[CellId_ct10[1], CellId_ct10[0]].Text;

                    // An empty date gets the required-field message. A non-empty date that does
                    // not parse as dd/MM/yyyy gets the date message instead.
                    if (string.IsNullOrEmpty(_dayba))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct10[1], CellId_ct10[0], _msgValidateRequied, 0);
                        _validateLevel = 2;
                    }
                    else if (!HTKKFormater.IsDateTime(_dayba, "dd/MM/yyyy", out DateTime d))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct10[1], CellId_ct10[0], _msgValidateDate, 0);
                        _validateLevel = 2;
                    }
                }

                // With an agent tax id, exactly one ct20 option is required. Without one, only
                // ticking both is an error.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (isCheckDaiLy && isCheckDonVi)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct20_daily[1], CellId_ct20_daily[0], _msgValidateListHTKK, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct20_donvi[1], CellId_ct20_donvi[0], _msgValidateListHTKK, 0);
                        _validateLevel = 2;
                    }
                    else if (!isCheckDaiLy && !isCheckDonVi)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct20_daily[1], CellId_ct20_daily[0], _msgValidateRequied, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct20_donvi[1], CellId_ct20_donvi[0], _msgValidateRequied, 0);
                        _validateLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, CellId_ct20_daily[1], CellId_ct20_daily[0], false);
                        HTKKFile.RemoveValidate(sheetView, CellId_ct20_donvi[1], CellId_ct20_donvi[0], false);
                    }
                }
                else
                {
                    if (isCheckDaiLy && isCheckDonVi)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct20_daily[1], CellId_ct20_daily[0], _msgValidateDialyDonVi, 0);
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct20_donvi[1], CellId_ct20_donvi[0], _msgValidateDialyDonVi, 0);
                        _validateLevel = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sheetView, CellId_ct20_daily[1], CellId_ct20_daily[0], false);
                        HTKKFile.RemoveValidate(sheetView, CellId_ct20_donvi[1], CellId_ct20_donvi[0], false);
                    }
                }

                #endregion

                // The currency code in BG54 selects the tolerance cap and which of the two total
                // messages is shown.
                string maLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // BG64 gives the expected amount and AV64 the amount being checked. ConvertHelpers
                // turns both cell values into numbers.
                double _cthuc = ConvertHelpers.ConvertToDouble(sheetView.Cells[CellId_ct34_CThuc[1], CellId_ct34_CThuc[0]].Value);
                double _ct30 = ConvertHelpers.ConvertToDouble(sheetView.Cells[CellId_ct34[1], CellId_ct34[0]].Value);

                double _min = 0;

                // The tolerance is 0.1% of the expected amount. An expected 0 therefore gives a
                // tolerance of 0, and AV64 must then be exactly 0.
                if (maLoaiTien != "VND")
                {
                    _min = Math.Abs(_cthuc) * 0.001 < 5 ? Math.Abs(_cthuc) * 0.001 : 5;
                }
                else
                {
                    _min = Math.Abs(_cthuc) * 0.001 < 100000 ? Math.Abs(_cthuc) * 0.001 : 100000;
                }

                // Any earlier background mark on AV64 is removed before the new comparison, so a
                // corrected value is no longer shown pink.
                HTKKFile.RemoveValidateBackGround(sheetView, CellId_ct34[1], CellId_ct34[0]);


                // AV64 must match the expected amount in BG64 within a tolerance of 0.1% of that
                // amount. The tolerance is capped at 5 for foreign currency and at 100000 for VND.
                // Example: an expected 2,000,000 VND gives a tolerance of 2,000, so 1,998,000 to
                // 2,002,000 passes. An expected 500,000,000 VND would give 500,000, which is
                // capped at 100,000.
                if (Math.Abs(_ct30) > Math.Abs(_cthuc) + _min || Math.Abs(_ct30) < Math.Abs(_cthuc) - _min)
                {
                    // The comparison uses absolute values, so a negative AV64 of the right size
                    // passes. For example, an expected 2,000,000 with AV64 at -2,000,000 passes.
                    if (maLoaiTien != "VND")
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct34[1], CellId_ct34[0], _msgValidateTotal, 0);
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, CellId_ct34[1], CellId_ct34[0], _msgValidateTotalVND, 0);
                    }

                    _validateLevel = 2;
                }

                // Revenue cells AN58 to AN61 are all required.
                int[] _cellChiTiet = { 58, 59, 60, 61 };
                for (int i = 0; i < _cellChiTiet.Length; i++)
                {
                    int[] _idrow = GeneralFunctions.ArrayCellId("AN_" + _cellChiTiet[i]);
                    // Old marks are removed from each cell before the emptiness test, so only
                    // cells that are still empty end up pink.
                    HTKKFile.RemoveValidate(sheetView, _idrow[1], _idrow[0], false);
                    string _DoanhSo = sheetView.Cells[_idrow[1], _idrow[0]].Text;
                    if (string.IsNullOrEmpty(_DoanhSo))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetView, _idrow[1], _idrow[0], _msgValidateRequied, 0);
                        _validateLevel = 2;
                    }
                }

                // No check in this method sets level 1, so tab 0 ends either pink or white.
                if (_validateLevel == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (_validateLevel == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks the appendix row by row: each data row that needs validation must have a valid
        /// tax id in column D and an AB value within tolerance of AV. After the rows, the
        /// allocation percentage total must be 100 and the amount total must equal K19. Tab 1 ends
        /// pink or white unless the appendix sheet info is null.
        /// </summary>
        public  void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Sheet 0 is needed for the currency code in BG54 and for the two total messages.
                SheetView sheetView = winFpSpread.Sheets[0];
                SheetView sheetViewPL1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sheetInfoPL1 = ToKhaiInfo.SheetInfos[1];
                // No appendix sheet means there is nothing to check, and tab 1 keeps its colour.
                if (sheetInfoPL1 == null) return;
                int _validateLevel = 0;
                string _msgValidateListHTKK = HTKKFile.GetMessage(sheetViewPL1, CellId_E19);
                string _msgValidateDRALAVO = HTKKFile.GetMessage(sheetViewPL1, CellId_E13);
                string _msgValidatePerTax = HTKKFile.GetMessage(sheetViewPL1, CellId_E28);
                string _msgValidateTotalRow = HTKKFile.GetMessage(sheetViewPL1, CellId_E30);

                string _msgValidateTotal = HTKKFile.GetMessage(sheetView, CellId_E31);
                string _msgValidateTotalVND = HTKKFile.GetMessage(sheetView, CellId_E32);


                // hTableInfo is null when the appendix has no tables. All row and total checks are
                // then skipped, and tab 1 turns white.
                HTKKCMCTableInfo hTableInfo = (sheetInfoPL1 != null && sheetInfoPL1.Tables != null && sheetInfoPL1.Tables.Count > 0) ? sheetInfoPL1.Tables[0] : null;
                //Tổng tỉ lệ phân bổ%
                HTKKCMCCellInfo _cellId_ct8 = sheetInfoPL1.StaticCells.Find(cell => cell.Path == "pathU29");
                //Tổng tỉ lệ phân bổ vnd 
                HTKKCMCCellInfo _cellId_ct10 = sheetInfoPL1.StaticCells.Find(cell => cell.Path == "PLuc_01_DK/tongCong");

                // Becomes true once any row needs validation. The two total checks apply only
                // then.
                bool _coValue = false;

                if (hTableInfo != null)
                {
                    // Table rows are 1-based in the template, hence the - 1.
                    int _iRowIdx = hTableInfo.Location.DataLocationTemplateRowStart - 1;

                    // Slot 3 is never filled and stays null when HaveToValidateRow receives the
                    // array.
                    string[] _cellIds_ColCMND = new string[hTableInfo.RowsInfo.Cells.Count];
                    for (int iRow = 0; iRow < hTableInfo.RowsValues.Count; iRow++)
                    {
                        #region Validate
                        // Slots 0, 1, 2 and 4 receive the texts of columns D, L, U and AL for the
                        // current row, overwriting the previous row's texts.
                        _cellIds_ColCMND[0] = sheetViewPL1.Cells[(_iRowIdx + iRow), idxPL1_ColD].Text;
                        _cellIds_ColCMND[1] = sheetViewPL1.Cells[(_iRowIdx + iRow), idxPL1_ColL].Text;
                        _cellIds_ColCMND[2] = sheetViewPL1.Cells[(_iRowIdx + iRow), idxPL1_ColU].Text;
                        _cellIds_ColCMND[4] = sheetViewPL1.Cells[(_iRowIdx + iRow), idxPL1_ColAL].Text;

                        // Example: with D, L and AL empty and U showing "0,0000", the
                        // concatenation is "0,0000", and the row counts as empty.
                        string _chkRong = _cellIds_ColCMND[0] + _cellIds_ColCMND[1] + _cellIds_ColCMND[2] + _cellIds_ColCMND[4];
                        // A row whose key texts are all empty, or that shows only a zero
                        // percentage, ends the row checks of the appendix. Later rows are then
                        // left as they were.
                        if (string.IsNullOrEmpty(_chkRong) || _chkRong.Equals("0,0000"))
                        {
                            // Before stopping, the marks on D and L of this row and on both total
                            // cells are cleared. The totals are evaluated again after the loop.
                            HTKKFile.RemoveValidate(sheetViewPL1, (_iRowIdx + iRow), idxPL1_ColD, false);
                            HTKKFile.RemoveValidate(sheetViewPL1, (_iRowIdx + iRow), idxPL1_ColL, false);

                            //Tổng tỉ lệ phân bổ%
                            HTKKFile.RemoveValidateBackGround(sheetViewPL1, _cellId_ct8.CellTemplate.RowIndex - 1, _cellId_ct8.CellTemplate.ColIndex - 1);
                            //Tổng tỉ lệ phân bổ vnd 
                            HTKKFile.RemoveValidateBackGround(sheetViewPL1, _cellId_ct10.CellTemplate.RowIndex - 1, _cellId_ct10.CellTemplate.ColIndex - 1);

                            break;
                        }

                        // GeneralFunctions.HaveToValidateRow uses the row description and the
                        // collected texts to decide whether this row is checked.
                        bool _isCheckCol = GeneralFunctions.HaveToValidateRow(hTableInfo.RowsInfo, _cellIds_ColCMND);
                        if (_isCheckCol) _coValue = true;

                        if (!_isCheckCol)
                        {
                            // A row that needs no check loses its D and L marks, and the total
                            // marks are cleared until the final total checks run.
                            HTKKFile.RemoveValidate(sheetViewPL1, (_iRowIdx + iRow), idxPL1_ColD, false);
                            HTKKFile.RemoveValidate(sheetViewPL1, (_iRowIdx + iRow), idxPL1_ColL, false);
                            //Tổng tỉ lệ phân bổ%
                            HTKKFile.RemoveValidateBackGround(sheetViewPL1, _cellId_ct8.CellTemplate.RowIndex - 1, _cellId_ct8.CellTemplate.ColIndex - 1);
                            //Tổng tỉ lệ phân bổ vnd 
                            HTKKFile.RemoveValidateBackGround(sheetViewPL1, _cellId_ct10.CellTemplate.RowIndex - 1, _cellId_ct10.CellTemplate.ColIndex - 1);
                        }
                        else
                        {
                            #region Validate mã sô thuế
                            // Column D must hold a valid tax id.
                            if (!ValidateBase.CheckMaSoThue(_cellIds_ColCMND[0]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sheetViewPL1, (_iRowIdx + iRow), idxPL1_ColD, _msgValidateDRALAVO, 0);
                                _validateLevel = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sheetViewPL1, (_iRowIdx + iRow), idxPL1_ColD, false);
                            #endregion

                            #region Kiểm tra điều kiện số thuế

                            // The currency code is read from sheet 0 again for every validated
                            // row.
                            string maLoaiTien = sheetView.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                            // ArrayCellId takes a 1-based row number, hence the + 1 on the 0-based
                            // index.
                            int[] _cellId_AB = GeneralFunctions.ArrayCellId("AB_" + (_iRowIdx + iRow + 1));
                            int[] _cellId_AV = GeneralFunctions.ArrayCellId("AV_" + (_iRowIdx + iRow + 1));
                            // AV supplies the reference amount and AB the amount being checked.
                            // tinhCt5 and CellChange_1 normally give AB the formula of AV.
                            double _ctTT = ConvertHelpers.ConvertToDouble(sheetViewPL1.Cells[_cellId_AV[1], _cellId_AV[0]].Value);
                            double _ct5 = ConvertHelpers.ConvertToDouble(sheetViewPL1.Cells[_cellId_AB[1], _cellId_AB[0]].Value);
                            double _min = 0;

                            // The AB mark is cleared first, so a corrected row loses it.
                            HTKKFile.RemoveValidateBackGround(sheetViewPL1, _cellId_AB[1], _cellId_AB[0]);

                            // Example for a foreign currency: AV 3,000 gives a tolerance of 3. AV
                            // 8,000 gives 8, which is capped at 5, so AB must lie between 7,995
                            // and 8,005.
                            if (maLoaiTien != "VND")
                            {
                                _min = Math.Abs(_ctTT) * 0.001 < 5 ? Math.Abs(_ctTT) * 0.001 : 5;
                            }
                            else
                            {
                                _min = Math.Abs(_ctTT) * 0.001 < 100000 ? Math.Abs(_ctTT) * 0.001 : 100000;
                            }

                            // Same tolerance rule as the main sheet. The AB value of the row must
                            // be within 0.1% of AV (capped at 5, or at 100000 for VND), otherwise
                            // AB turns pink.
                            if (Math.Abs(_ct5) > Math.Abs(_ctTT) + _min || Math.Abs(_ct5) < Math.Abs(_ctTT) - _min)
                            {
                                if (maLoaiTien != "VND")
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetViewPL1, _cellId_AB[1], _cellId_AB[0], _msgValidateTotal, 0);
                                }
                                else
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheetViewPL1, _cellId_AB[1], _cellId_AB[0], _msgValidateTotalVND, 0);
                                }

                                _validateLevel = 2;
                            }


                            #endregion
                        }
                        #endregion
                    }

                    // Static cell template indices are 1-based, hence the - 1.
                    double _tongTyLePB = Convert.ToDouble(sheetViewPL1.Cells[_cellId_ct8.CellTemplate.RowIndex - 1, _cellId_ct8.CellTemplate.ColIndex - 1].Value);
                    double _tongTyLePBVND = Convert.ToDouble(sheetViewPL1.Cells[_cellId_ct10.CellTemplate.RowIndex - 1, _cellId_ct10.CellTemplate.ColIndex - 1].Value);
                    double _tongPL1 = Convert.ToDouble(sheetViewPL1.Cells[CellId_PL1_ct9[1], CellId_PL1_ct9[0]].Value);

                    // The allocation percentages must total exactly 100. This is checked only when
                    // at least one row needed validation.
                    if (_tongTyLePB == 100 || !_coValue)
                    {
                        HTKKFile.RemoveValidateBackGround(sheetViewPL1, _cellId_ct8.CellTemplate.RowIndex - 1, _cellId_ct8.CellTemplate.ColIndex - 1);
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetViewPL1, _cellId_ct8.CellTemplate.RowIndex - 1, _cellId_ct8.CellTemplate.ColIndex - 1, _msgValidatePerTax, 0);
                        _validateLevel = 2;
                    }

                    // The allocated amount total must equal K19 exactly, with no rounding
                    // tolerance. It too is checked only when some row was validated.
                    if (_tongTyLePBVND == _tongPL1 || !_coValue)
                    {
                        HTKKFile.RemoveValidateBackGround(sheetViewPL1, _cellId_ct10.CellTemplate.RowIndex - 1, _cellId_ct10.CellTemplate.ColIndex - 1);
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sheetViewPL1, _cellId_ct10.CellTemplate.RowIndex - 1, _cellId_ct10.CellTemplate.ColIndex - 1, _msgValidateTotalRow, 0);
                        _validateLevel = 2;
                    }
                }

                // As in Validate_0, no check here sets level 1, so tab 1 ends either pink or
                // white.
                if (_validateLevel == 2)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (_validateLevel == 1)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

    }
}
