namespace TAX.HTKK.Business
{
    using System;
    using System.Reflection;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;

    public partial class CellChangeFormulaUpdater
    {
        /// <summary>
        /// Thong tin cau hinh chung, de mapping cell.
        /// </summary>
        private int idxPL03_01GDLK_ND132 = 2;
        /// <summary>
        /// Thong tin cau hinh chung, de mapping cell.
        /// </summary>
        private int idxPL03_02GDLK_ND132 = 3;
        /// <summary>
        /// Thong tin cau hinh chung, de mapping cell.
        /// </summary>
        private int idxPL03_03GDLK_ND132 = 4;
        /// <summary>
        /// Thong tin cau hinh chung, de mapping cell.
        /// </summary>
        private int idxPL03_04GDLK_ND132 = 5;
        /// <summary>
        /// Thong tin cau hinh chung, de mapping cell.
        /// </summary>
        private string cellId_O30 = "O_30";
        /// <summary>
        /// Thong tin cau hinh chung, de mapping cell.
        /// </summary>
        private string cellId_P30 = "P_30";
        /// <summary>
        /// Thong tin cau hinh chung, de mapping cell.
        /// </summary>
        private string cellId_Q30 = "Q_30";
        /// <summary>
        /// Thong tin cau hinh chung, de mapping cell.
        /// </summary>
        private int[] cellTenTHQT_TK = GeneralFunctions.ArrayCellId("U_30");
        /// <summary>
        /// Thong tin cau hinh chung, de mapping cell.
        /// </summary>
        private int[] cellMaTHQT_TK = GeneralFunctions.ArrayCellId("T_30");
        /// <summary>
        /// Thong tin cau hinh chung, de mapping cell.
        /// </summary>
        private string cellId_ct16_donvi = "Q_55";
        /// <summary>
        /// Thong tin cau hinh chung, de mapping cell.
        /// </summary>
        private string cellId_ct16_daily = "Y_55";
        /// <summary>
        /// Thong tin cau hinh chung, de mapping cell.
        /// </summary>
        private string cellId_ct41 = "AV_94";
        /// <summary>
        /// Thong tin cau hinh chung, de mapping cell.
        /// </summary>
        private string cellId_PL1_ct9 = "K_19";
        /// <summary>
        /// Thong tin cau hinh chung, de mapping cell.
        /// </summary>
        private string cellId_E13 = "E_13";
        /// <summary>
        /// Thong tin cau hinh chung, de mapping cell.
        /// </summary>
        private string cellId_E19 = "E_19";
        /// <summary>
        /// Thong tin cau hinh chung, de mapping cell.
        /// </summary>
        private string cellId_E25 = "E_25";
        /// <summary>
        /// Thong tin cau hinh chung, de mapping cell.
        /// </summary>
        private string cellId_E28 = "E_28";
        /// <summary>
        /// Thong tin cau hinh chung, de mapping cell.
        /// </summary>
        private string cellId_E29 = "E_29";
        /// <summary>
        /// Thong tin cau hinh chung, de mapping cell.
        /// </summary>
        private string cellId_E31 = "E_31";

        /// <summary>
        /// Method Validate chi tieu [06] 6 tieu mtc IV dong 1 P1-P3
        /// </summary>
        /// <param name="iwarningColor">Ket qua validate</param>
        /// <returns>Ma validate</returns>
        private static int CheckTongCot6MucIVP1P3_ND132(int iwarningColor, FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sheetInfo)
        {
            try
            {
                // Each lookup returns null when no static cell has that exact path, and the later
                // RowIndex access then throws, which the catch below only logs.
                var cellCTieu06_13a = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06");
                });
                // cellCTieu06_13a and cellCTieu06_13b are looked up here but are not read anywhere
                // in this method.
                var cellCTieu06_13b = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06");
                });
                // This path is the same as the one for cellCTieu06_13a, so both lookups return the
                // same cell.
                var cellCTieu06_14 = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_1/ct06");
                });
                var cellCTieu06_15a = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_4/ct06");
                });
                var cellCTieu06_15b = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_6/ct06");
                });
                var cellCTieu06_16a = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_7/ct06");
                });
                var cellCTieu06_16b = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_1/Dong_9/ct06");
                });
                // This path is the same as the one for cellCTieu06_13b.
                var cellCTieu06_16c = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_1/ct06");
                });
                var cellCTieu06_16d = sheetInfo.StaticCells.Find(delegate (HTKKCMCCellInfo cell)
                {
                    return cell.Path.Equals("PL_GDLK2-01/Muc_IV/IV_3/Dong_2/ct06");
                });
                bool isCheckKPXinWarning2 = false;
                // The check passes if any one of the seven linked rows has a number above zero in
                // column V; zero, negative or empty in all seven triggers the warning. Row and
                // column indexes from CellTemplate are 1-based, so each is reduced by one for the
                // 0-based sheet view, e.g. RowIndex 40 and column V (22) read cell [39, 21].
                if (ConvertHelpers.ToNumber(sView.Cells[cellCTieu06_14.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value) > 0 ||
                    ConvertHelpers.ToNumber(sView.Cells[cellCTieu06_15a.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value) > 0 ||
                    ConvertHelpers.ToNumber(sView.Cells[cellCTieu06_15b.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value) > 0 ||
                    ConvertHelpers.ToNumber(sView.Cells[cellCTieu06_16a.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value) > 0 ||
                    ConvertHelpers.ToNumber(sView.Cells[cellCTieu06_16b.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value) > 0 ||
                    ConvertHelpers.ToNumber(sView.Cells[cellCTieu06_16c.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value) > 0 ||
                    ConvertHelpers.ToNumber(sView.Cells[cellCTieu06_16d.CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("V") - 1].Value) > 0)
                {
                    isCheckKPXinWarning2 = true;
                }

                // The seven cells are cleared or marked together, so one amount in any linked row
                // clears the warning on all of them.
                if (isCheckKPXinWarning2)
                {
                    // [06]
                    HTKKFile.RemoveValidate(sView, cellCTieu06_14.CellTemplate.RowIndex - 1, cellCTieu06_14.CellTemplate.ColIndex - 1);
                    // Each RemoveValidate call uses the cell's own column from CellTemplate, not
                    // column V, so the mark is removed from the column-6 entry itself.
                    HTKKFile.RemoveValidate(sView, cellCTieu06_15a.CellTemplate.RowIndex - 1, cellCTieu06_15a.CellTemplate.ColIndex - 1);
                    HTKKFile.RemoveValidate(sView, cellCTieu06_15b.CellTemplate.RowIndex - 1, cellCTieu06_15b.CellTemplate.ColIndex - 1);
                    HTKKFile.RemoveValidate(sView, cellCTieu06_16a.CellTemplate.RowIndex - 1, cellCTieu06_16a.CellTemplate.ColIndex - 1);
                    HTKKFile.RemoveValidate(sView, cellCTieu06_16b.CellTemplate.RowIndex - 1, cellCTieu06_16b.CellTemplate.ColIndex - 1);
                    HTKKFile.RemoveValidate(sView, cellCTieu06_16c.CellTemplate.RowIndex - 1, cellCTieu06_16c.CellTemplate.ColIndex - 1);
                    HTKKFile.RemoveValidate(sView, cellCTieu06_16d.CellTemplate.RowIndex - 1, cellCTieu06_16d.CellTemplate.ColIndex - 1);
                }
                else
                {
                    // [06]
                    HTKKFile.SetNodeBackGroundPink(sView, cellCTieu06_14.CellTemplate.RowIndex - 1, cellCTieu06_14.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44")));
                    // Every marked cell gets the same message, read from sheet cell E_44.
                    HTKKFile.SetNodeBackGroundPink(sView, cellCTieu06_15a.CellTemplate.RowIndex - 1, cellCTieu06_15a.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44")));
                    HTKKFile.SetNodeBackGroundPink(sView, cellCTieu06_15b.CellTemplate.RowIndex - 1, cellCTieu06_15b.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44")));
                    HTKKFile.SetNodeBackGroundPink(sView, cellCTieu06_16a.CellTemplate.RowIndex - 1, cellCTieu06_16a.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44")));
                    HTKKFile.SetNodeBackGroundPink(sView, cellCTieu06_16b.CellTemplate.RowIndex - 1, cellCTieu06_16b.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44")));
                    HTKKFile.SetNodeBackGroundPink(sView, cellCTieu06_16c.CellTemplate.RowIndex - 1, cellCTieu06_16c.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44")));
                    HTKKFile.SetNodeBackGroundPink(sView, cellCTieu06_16d.CellTemplate.RowIndex - 1, cellCTieu06_16d.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_44")));
                    // The warning code is set only in this branch; the clearing branch leaves the
                    // value passed in unchanged, so an earlier warning from the caller is kept.
                    iwarningColor = 2;
                }
            }
            catch (Exception ex)
            {
                // An exception here is only logged, so cells already cleared or marked before the
                // failure stay as they are, and the method returns the value passed in.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

            // The result is 2 when the warning was set, otherwise the value passed in.
            return iwarningColor;
        }
    }
}
