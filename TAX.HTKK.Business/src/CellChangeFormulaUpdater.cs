/*
 * Fills two sheets of an FpSpread declaration form from period info and shared form info. It sets
 * checkboxes, codes and currency text, and applies number formats that follow the currency code.
 * The private properties turn cell ids such as "AV_76" into int arrays through
 * GeneralFunctions.ArrayCellId. Some ids are fixed strings and others come from fields of the
 * class. Callers pass element 1 as the row and element 0 as the column. AutoBindData_0 works on
 * sheet 0 and AutoBindData_1 on sheet 1; each ends by calling SaveAllCellTypeOfSheet for its
 * sheet, and each logs and rethrows any exception.
 */
using FarPoint.Win;
using FarPoint.Win.Spread;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public partial class CellChangeFormulaUpdater
    {
        //Cac cell ct2
        private int[] CellId_O30
        {
            get
            {
                // The id string comes from a field of the class, and the array is rebuilt on every
                // read, so a change to that field shows up at the next access.
                return GeneralFunctions.ArrayCellId(this.cellId_O30);
            }
        }
        private int[] CellId_P30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_P30);
            }
        }
        private int[] CellId_Q30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_Q30);
            }
        }
        private int[] CellId_X31
        {
            get
            {
                // Unlike the three checkbox cells above, this target uses a fixed id;
                // AutoBindData_0 writes a code string here for each accepted TieuMucHachToanVal.
                return GeneralFunctions.ArrayCellId("X_31");
            }
        }

        //Cac cell ct-phuluc 16
        private int[] CellId_ct16_donvi
        {
            get
            {
                // Reads its id from a field; AutoBindData_0 changes this cell only when the tax
                // agent code is empty.
                return GeneralFunctions.ArrayCellId(this.cellId_ct16_donvi);
            }
        }

        private int[] CellId_ct16_daily
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct16_daily);
            }
        }

        // Cac cell ct-chitiet-27
        private int[] CellId_ct27
        {
            get
            {
                // Each numbered group below pairs an AV cell with a BG cell on the same row. AV_76
                // is also in the list that AutoBindData_0 formats by currency code.
                return GeneralFunctions.ArrayCellId("AV_76");
            }
        }
        private int[] CellId_ct27_CThuc
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_76");
            }
        }

        // Cac cell ct-chitiet-29
        private int[] CellId_ct29
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_80");
            }
        }
        private int[] CellId_ct29_CThuc
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_80");
            }
        }

        // Cac cell ct-chitiet-30
        private int[] CellId_ct30
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_81");
            }
        }
        private int[] CellId_ct30_CThuc
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_81");
            }
        }

        // Cac cell ct-chitiet-32
        private int[] CellId_ct32
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_83");
            }
        }
        private int[] CellId_ct32_CThuc
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_83");
            }
        }


        // Cac cell ct-chitiet-36
        private int[] CellId_ct36
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_89");
            }
        }
        private int[] CellId_ct36_CThuc
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_89");
            }
        }

        // Cac cell ct-chitiet-38
        private int[] CellId_ct38
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_91");
            }
        }
        private int[] CellId_ct38_CThuc
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_91");
            }
        }

        // Cac cell ct-chitiet-40
        private int[] CellId_ct40
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AV_93");
            }
        }
        private int[] CellId_ct40_CThuc
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_93");
            }
        }

        // Cac cell ct-chitiet-41
        private int[] CellId_ct41
        {
            get
            {
                // This item has only one cell, and its id is read from a field instead of a
                // literal.
                return GeneralFunctions.ArrayCellId(cellId_ct41);
            }
        }

        //cac cell don vi tinh
        private int[] CellId_LoaiTien
        {
            get
            {
                // P_69 gets the currency name and BG_69 gets the currency code, both from
                // PeriodInfo in AutoBindData_0.
                return GeneralFunctions.ArrayCellId("P_69");
            }
        }
        private int[] CellId_MaLoaiTien
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_69");
            }
        }

        // Cac cell ct-Phuluc-9
        private int[] CellId_PL1_ct9
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_PL1_ct9);
            }
        }
        private int idxPL1_ColD
        {
            get
            {
                // Subtracts one from what HTKKFile.ColumnLettersToIndex returns for the letter.
                // The same offset is used for L, U, AB, AV and AL below, so all six indexes stay
                // on one base.
                return HTKKFile.ColumnLettersToIndex("D") - 1;
            }
        }
        private int idxPL1_ColL
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("L") - 1;
            }
        }
        private int idxPL1_ColU
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("U") - 1;
            }
        }
        private int idxPL1_ColAB
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AB") - 1;
            }
        }
        private int idxPL1_ColAV
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AV") - 1;
            }
        }
        private int idxPL1_ColAL
        {
            get
            {
                return HTKKFile.ColumnLettersToIndex("AL") - 1;
            }
        }


        // Cac cell ct-Phuluc-4
        private int[] CellId_E13
        {
            get
            {
                // The ids for E13 through E31 are read from fields, while E_32 and E_33 further
                // down are fixed strings.
                return GeneralFunctions.ArrayCellId(cellId_E13);
            }
        }
        private int[] CellId_E19
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E19);
            }
        }

        // Cac cell ct-Phuluc-5
        private int[] CellId_E25
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E25);
            }
        }
        private int[] CellId_E28
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E28);
            }
        }
        private int[] CellId_E29
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E29);
            }
        }
        private int[] CellId_E31
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_E31);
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


        #region Thực hiện Autobind data theo chi tiêu
        /// <summary>
        /// Binds sheet 0 in a fixed order: the accounting checkbox and code, the tax agent
        /// checkbox, currency code and name with matching number formats, and the settlement name
        /// and code. It then saves the sheet's cell types.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                                          HTKKCMCTTinChungInfo TTinChung,
                                                          HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sp = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[0];
                // ========================== BIND DỮ LIỆU CỦA SHEET CHỈ TIÊU ===============
                #region "Tiêu mục hạch toán"
                if (PeriodInfo.TieuMucHachToanVal != null)
                {
                    // Only "1", "2" and "3" are handled; any other non-null value leaves all four
                    // cells as they are. Each case ticks one checkbox and writes a fixed code into
                    // X_31. Case "2" ticks the Q cell and case "3" ticks the P cell.
                    switch (PeriodInfo.TieuMucHachToanVal)
                    {
                        case "1":
                            sp.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            sp.Cells[CellId_X31[1], CellId_X31[0]].Text = "3752";
                            break;
                        case "2":
                            sp.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                            sp.Cells[CellId_X31[1], CellId_X31[0]].Text = "3802";
                            break;
                        case "3":
                            sp.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            sp.Cells[CellId_X31[1], CellId_X31[0]].Text = "3952";
                            break;
                    }
                }
                #endregion
                #region "Fill thông tin Đại lý thuế"
                // The tax agent is treated as absent if the tax code is empty;
                // both checkboxes are then cleared.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    GeneralFunctions.ChangeValueCell(sp, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sp, CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);
                }
                else
                {
                    // If a tax agent code is present and the sheet was not loaded from a file,
                    // only the agent checkbox is ticked; the other checkbox is left unchanged.
                    if (!shInfo.IsReadDataFile)//Khi đọc file, đã gán giá trị checkbox này khi đọc file rồi
                        sp.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }
                #endregion
                
                #region "Đơn vị tiền tệ"
                // The code is written before it is read back below, so the format step sees the
                // value from PeriodInfo. The name cell is locked so the user cannot edit the text.
                sp.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text = PeriodInfo.DonViTinhMa;
                sp.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Text = PeriodInfo.DonViTinhTen;
                sp.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;

                // Ids are joined with "###". They cover AV rows 74–83, 86 and 89–93, so rows 84,
                // 85, 87 and 88 keep their current format.
                string arrayCellIdNumeric = "AV_74###AV_75###AV_76###AV_77###AV_78###AV_79###AV_80###AV_81###AV_82###AV_83###AV_86###AV_89###AV_90###AV_91###AV_92###AV_93";
                // The code is read from the cell text instead of PeriodInfo, so the format follows
                // what the sheet shows.
                string loaiTien = sp.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(sp, arrayCellIdNumeric, loaiTien);

                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sp.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }
                #endregion

                #region "Quyết toán theo TNDN"
                // Skipped when MaQuyetToan is null or empty, which leaves both settlement cells
                // untouched. cellTenTHQT_TK and cellMaTHQT_TK are used directly as row-at-1,
                // column-at-0 arrays.
                if (!string.IsNullOrEmpty(PeriodInfo.MaQuyetToan))
                {
                    sp.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    sp.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }
                #endregion
                // Runs after every edit to sheet 0, with sheet index 0 matching SheetInfos[0].
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            catch (Exception ex)
            {
                // Logs under the current method's name and passes the exception on, so the caller
                // still sees the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Applies currency-based number formats to column AB of sheet 1: one AB cell for each data
        /// row of the first table, then the total row's AB cell, then K_19. It then saves the
        /// sheet's cell types. All formats use PeriodInfo.DonViTinhMa directly.
        /// </summary>
        public void AutoBindData_1(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo,
                                                                   HTKKCMCTTinChungInfo TTinChung,
                                                                   HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView spChiTieu = winFpSpread.Sheets[0];
                SheetView spPhuLuc = winFpSpread.Sheets[1];
                // ========================== BIND DỮ LIỆU CỦA SHEET PHỤ LỤC ===============
                HTKKCMCSheetInfo shInfo = ToKhaiInfo.SheetInfos[1];

                // If SheetInfos[1] is null, nothing is formatted or saved.
                if (shInfo != null)
                {
                    HTKKCMCTableInfo table0 = shInfo.Tables[0];
                    int startIndex = table0.Location.DataLocationTemplateRowStart;

                    string arrayCellIdNumeric = "";
                    // Builds one AB id per row value from the template start row. For example, a
                    // start of 20 with three rows gives "AB_20###AB_21###AB_22###".
                    for (int i = 0; i < table0.RowsValues.Count; i++)
                    {
                        arrayCellIdNumeric = arrayCellIdNumeric + "AB_" + (startIndex + i) + "###";
                    }

                    // Trims the last three characters. With zero rows the string is empty,
                    // Substring(0, -3) throws ArgumentOutOfRangeException, and the catch logs and
                    // rethrows it.
                    arrayCellIdNumeric = arrayCellIdNumeric.Substring(0, arrayCellIdNumeric.Length - 3); //Bỏ ### dư cuối chuỗi
                    string loaiDViTinh = PeriodInfo.DonViTinhMa;
                    GeneralFunctions.changFormatCell(spPhuLuc, arrayCellIdNumeric, loaiDViTinh);

                    arrayCellIdNumeric = "";
                    // Find returns null if no static cell has this path, and the next line then
                    // throws a NullReferenceException.
                    HTKKCMCCellInfo cell = shInfo.StaticCells.Find(p => p.Path == "PLuc_01_DK/tongCong");
                    // Targets the AB cell on the total row's template row, which is formatted on
                    // its own in the same way as the data rows.
                    arrayCellIdNumeric = "AB_" + cell.CellTemplate.RowIndex;
                    GeneralFunctions.changFormatCell(spPhuLuc, arrayCellIdNumeric, loaiDViTinh);

                    // K_19 is a fixed id on sheet 1 and is formatted with the same currency code.
                    arrayCellIdNumeric = "K_19";
                    GeneralFunctions.changFormatCell(spPhuLuc, arrayCellIdNumeric, loaiDViTinh);

                    // Called only inside the null check, with index 1 matching the sheet and
                    // SheetInfos[1].
                    GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
