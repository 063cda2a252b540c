/*
 * Fills in cells of two sheets of a spreadsheet form from period and general info. AutoBindData_0
 * works on sheet 0: it ticks a period option and writes its code, sets the agent checkboxes,
 * writes the currency code and name, and formats currency cells. AutoBindData_1 applies the same
 * currency formatting to the appendix table on sheet 1. Cell positions come from private
 * properties that turn ids such as "AV_76" into index pairs through GeneralFunctions.ArrayCellId;
 * element 1 is used as the row and element 0 as the column. Each bind method calls
 * SaveAllCellTypeOfSheet for its sheet after its edits, and logs then rethrows any exception.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

namespace TAX.HTKK.Business
{
    public partial class PlGdlkCellChangeHandler
    {
        /// <summary>
        /// The pair is rebuilt by ArrayCellId on every read. This property takes its id from the
        /// cellId_O30 field, so the position follows whatever that field holds.
        /// </summary>
        private int[] CellId_O30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_O30);
            }
        }
        private int[] CellId_P30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_P30);
            }
        }
        private int[] CellId_Q30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_Q30);
            }
        }
        /// <summary>
        /// Unlike the field-backed properties, this one uses a fixed literal id, so moving the cell
        /// on the template means editing this string.
        /// </summary>
        private int[] CellId_X31
        {
            get
            {
                return GeneralFunctions.ArrayCellId("X_31");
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
        /// The ct27 to ct40 pairs share a pattern: the AV id and its BG twin sit on the same row
        /// number, for example AV_76 and BG_76.
        /// </summary>
        private int[] CellId_ct27
        {
            get
            {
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
        private int[] CellId_ct41
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct41);
            }
        }
        /// <summary>
        /// P_69 receives the currency name and BG_69 the currency code. AutoBindData_0 reads the
        /// code back from BG_69 to choose the number format.
        /// </summary>
        private int[] CellId_LoaiTien
        {
            get
            {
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
        private int[] CellId_PL1_ct9
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_PL1_ct9);
            }
        }
        /// <summary>
        /// Each index is one less than what HTKKFile.ColumnLettersToIndex returns for the letters,
        /// recomputed on every read.
        /// </summary>
        private int idxPL1_ColD
        {
            get
            {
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
        private int[] CellId_E13
        {
            get
            {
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

        /// <summary>
        /// Runs only against sheet 0 and SheetInfos[0]. The steps end with SaveAllCellTypeOfSheet
        /// so that the cell types it records include the locks and formats set above.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                #region -- Lập 03/TNDN --
                SheetView sheet = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[0];

                //Tạm nộp theo Quý: [30]
                if(PeriodInfo.TieuMucHachToanVal != null)
                {
                    string inputVal = PeriodInfo.TieuMucHachToanVal;
                    // Each known value ticks exactly one of the three checkboxes and writes its
                    // own code into X_31. Any other value, like a null one, leaves both the
                    // checkboxes and X_31 untouched.
                    switch (inputVal)
                    {
                        case "1":
                            sheet.Cells[CellId_O30[1], CellId_O30[0]].Value = true;
                            sheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3752";
                            break;
                        case "2":
                            sheet.Cells[CellId_Q30[1], CellId_Q30[0]].Value = true;
                            sheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3802";
                            break;
                        case "3":
                            sheet.Cells[CellId_P30[1], CellId_P30[0]].Value = true;
                            sheet.Cells[CellId_X31[1], CellId_X31[0]].Text = "3952";
                            break;
                    }
                }                

                //Đại lý thuế
                if (TTinChung.tenDLyThue == null || TTinChung.tenDLyThue == "" || TTinChung.mstDLyThue == null || TTinChung.mstDLyThue == "")
                {
                    // With no agent, both ct16 cells are cleared to an empty value through
                    // ChangeValueCell, whatever was there before.
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct16_donvi[1], CellId_ct16_donvi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(sheet, CellId_ct16_daily[1], CellId_ct16_daily[0], true, "", false);                                                           
                }
                else
                {
                    // The agent checkbox is ticked only for a sheet not loaded from a data file,
                    // so a value read from a saved file is not overwritten.
                    if (!SheetInfo.IsReadDataFile) sheet.Cells[CellId_ct16_daily[1], CellId_ct16_daily[0]].Value = true;
                }

                //Đơn vị tiền tệ
                sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text = PeriodInfo.DonViTinhMa;
                // The name cell is locked right after it is filled, so the user cannot retype the
                // currency name while the code cell stays as written.
                sheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Text = PeriodInfo.DonViTinhTen;
                sheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;

                //Format ô có nhiều đơn vị tiền
                string range = "AV_74###AV_75###AV_76###AV_77###AV_78###AV_79###AV_80###AV_81###AV_82###AV_83###AV_86###AV_89###AV_90###AV_91###AV_92###AV_93";
                // The code is read back from the sheet cell rather than taken from PeriodInfo, so
                // the format matches what BG_69 now shows.
                string dvCode = sheet.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                GeneralFunctions.changFormatCell(sheet, range, dvCode);

                //Nếu là tk bổ sung thì khóa đvi tiền lại
                if (PeriodInfo.LoaiToKhai == "B")
                {
                    sheet.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }

                //[14], [15]
                if (PeriodInfo.MaQuyetToan != null && PeriodInfo.MaQuyetToan != "")
                {
                    sheet.Cells[cellTenTHQT_TK[1], cellTenTHQT_TK[0]].Value = PeriodInfo.TenQuyetToan;
                    sheet.Cells[cellMaTHQT_TK[1], cellMaTHQT_TK[0]].Value = PeriodInfo.MaQuyetToan;
                }

                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], 0);
            }
            #endregion
            catch (Exception ex)
            {
                // The log entry is tagged with this method's name before the exception is passed
                // on to the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Works on sheet 1 and SheetInfos[1], and does nothing when that sheet info is null. The
        /// currency code here comes straight from PeriodInfo, not from the sheet.
        /// </summary>
        public void AutoBindData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                SheetView sheet1 = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[1];

                if (SheetInfo != null)
                {
                    #region -- 01-1 --
                    // Only the first table of the sheet is formatted. Its rows are assumed to run
                    // contiguously down from the template start row.
                    HTKKCMCTableInfo Table = SheetInfo.Tables[0];

                    int DataLocationTemplateRowStart_01 = Table.Location.DataLocationTemplateRowStart;
                    string range = "";

                    //Format ô có nhiều đơn vị tiền
                    for (int i = 0; i < Table.RowsValues.Count; i++)
                    {
                        range += "AB_" + (DataLocationTemplateRowStart_01 + i) + "###";
                    }
                    // When RowsValues is empty, range is still "" here, so Substring is called
                    // with a negative length and throws; the catch logs and rethrows it.
                    range = range.Substring(0, range.Length - 3);
                    string dvCode = PeriodInfo.DonViTinhMa;
                    GeneralFunctions.changFormatCell(sheet1, range, dvCode);


                    //[TỔNG CỘNG]
                    range = "";
                    // The total row is located by its XML path rather than a fixed row, because it
                    // sits below a table whose length varies. Find returns null if no static cell
                    // has that path, and the next line then throws.
                    HTKKCMCCellInfo TongCong = SheetInfo.StaticCells.Find(cell => cell.Path == "PLuc_01_DK/tongCong");
                    range = "AB_" + TongCong.CellTemplate.RowIndex;
                    GeneralFunctions.changFormatCell(sheet1, range, dvCode);

                    //[31.2]
                    range = "K_19";
                    GeneralFunctions.changFormatCell(sheet1, range, dvCode);                    

                    // Called after all three format changes, so the saved cell types of sheet 1
                    // include them.
                    GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[1], ToKhaiInfo.SheetInfos[1], 1);               

                    #endregion
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
