/*
 * Checks each data row of the sheet at index 5 of a spreadsheet form and marks bad cells. Each row
 * gives fifteen cells; their earlier marks are cleared, then they are checked for required values,
 * a tax code, two amount caps tied to one total, and a date that must not be in the future. A
 * failing cell turns pink with a message looked up by code, and the sheet's tab is coloured by the
 * final warning level. The row layout comes from the sheet's table metadata, and levelWarning
 * supplies the starting level for this sheet.
 */
using System;
using System.Collections.Generic;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using Newtonsoft.Json;

namespace TAX.HTKK.Business
{
    public partial class DirectRefundForm
    {
        #region Sheet5
        /// <summary>
        /// Reads, checks and marks the sheet in place and returns nothing. TTinChung and PeriodInfo
        /// play no part in the checks. The resulting level is used only to colour the tab and is
        /// not written back into levelWarning.
        /// </summary>
        public void Validate_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Warning level for the sheet: 0 means none, 1 colours the tab yellow, 2 colours
                // it pink. Only 2 is ever assigned inside the loop.
                int levelWar = 0;

                // Index 5 is used in the same way for Sheets, SheetInfos and TabStrip, so all
                // three must describe the same sheet.
                SheetView shDataInput = winFpSpread.Sheets[5];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[5];
                // Returning here skips the tab colouring, so the tab keeps whatever colour it
                // already had.
                if (sheetInfo == null) return;
                // When key 5 is absent, TryGetValue sets levelWar to 0, so the sheet starts with
                // no warning.
                levelWarning.TryGetValue(5, out levelWar);

                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                // Subtracting one turns the template start row into a zero-based grid row. For
                // example, a start of 10 makes the first data row index 9. The loop runs once per
                // entry in RowsValues, not once per filled grid row.
                int iRow = tableInfo.Location.DataLocationTemplateRowStart - 1;
                for (int i = 0; i < tableInfo.RowsValues.Count; i++)
                {
                    // Each column letter is turned into a number, and one is subtracted to get the
                    // grid column. Empty cells read as "" through the default.
                    string strXK = ConvertHelpers.ToStringOrDefault(shDataInput.Cells[iRow + i, HTKKFile.ColumnLettersToIndex("G") - 1].Value, "");
                    string strNK = ConvertHelpers.ToStringOrDefault(shDataInput.Cells[iRow + i, HTKKFile.ColumnLettersToIndex("J") - 1].Value, "");
                    string strMK = ConvertHelpers.ToStringOrDefault(shDataInput.Cells[iRow + i, HTKKFile.ColumnLettersToIndex("M") - 1].Value, "");
                    string strHH = ConvertHelpers.ToStringOrDefault(shDataInput.Cells[iRow + i, HTKKFile.ColumnLettersToIndex("P") - 1].Value, "");
                    string strST = ConvertHelpers.ToStringOrDefault(shDataInput.Cells[iRow + i, HTKKFile.ColumnLettersToIndex("S") - 1].Value, "");
                    string strLC = ConvertHelpers.ToStringOrDefault(shDataInput.Cells[iRow + i, HTKKFile.ColumnLettersToIndex("V") - 1].Value, "");
                    string strLTSG = ConvertHelpers.ToStringOrDefault(shDataInput.Cells[iRow + i, HTKKFile.ColumnLettersToIndex("Y") - 1].Value, "");

                    // Text is the cell's displayed string, not its raw Value. The AC date is
                    // parsed from this text later, so what the cell shows must match dd/MM/yyyy.
                    string strNKY = shDataInput.Cells[iRow + i, HTKKFile.ColumnLettersToIndex("AC") - 1].Text;
                    string strNVDK = shDataInput.Cells[iRow + i, HTKKFile.ColumnLettersToIndex("AE") - 1].Text;
                    // Convert.ToInt64 turns a null Value into 0, so an empty amount cell reads as
                    // zero. A fractional number is rounded to the nearest whole number. A value
                    // that cannot be converted throws and ends validation in the catch block.
                    long decTYHS = Convert.ToInt64(shDataInput.Cells[iRow + i, HTKKFile.ColumnLettersToIndex("AH") - 1].Value);
                    long decDTHT = Convert.ToInt64(shDataInput.Cells[iRow + i, HTKKFile.ColumnLettersToIndex("AK") - 1].Value);
                    string strND = shDataInput.Cells[iRow + i, HTKKFile.ColumnLettersToIndex("AN") - 1].Text;
                    string strKCD = shDataInput.Cells[iRow + i, HTKKFile.ColumnLettersToIndex("AQ") - 1].Text;
                    long decHTK = Convert.ToInt64(shDataInput.Cells[iRow + i, HTKKFile.ColumnLettersToIndex("AT") - 1].Value);
                    long decTTCN = Convert.ToInt64(shDataInput.Cells[iRow + i, HTKKFile.ColumnLettersToIndex("AW") - 1].Value);

                    //Remove Validate
                    HTKKFile.RemoveValidate(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("G") - 1, false);
                    // Every checked cell is cleared before any check runs. Without this, a cell
                    // the user has since fixed would stay pink from an earlier pass.
                    HTKKFile.RemoveValidate(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("J") - 1, false);
                    HTKKFile.RemoveValidate(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("M") - 1, false);
                    HTKKFile.RemoveValidate(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("P") - 1, false);
                    HTKKFile.RemoveValidate(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("S") - 1, false);
                    HTKKFile.RemoveValidate(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("V") - 1, false);
                    HTKKFile.RemoveValidate(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("Y") - 1, false);
                    HTKKFile.RemoveValidate(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AC") - 1, false);
                    HTKKFile.RemoveValidate(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AE") - 1, false);
                    HTKKFile.RemoveValidate(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AH") - 1, false);
                    HTKKFile.RemoveValidate(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AK") - 1, false);
                    HTKKFile.RemoveValidate(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AN") - 1, false);
                    HTKKFile.RemoveValidate(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AQ") - 1, false);
                    HTKKFile.RemoveValidate(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AT") - 1, false);
                    HTKKFile.RemoveValidate(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AW") - 1, false);
                    #region Rang buoc

                    // All the required-field checks use message E_70 and set the level to 2. They
                    // run independently, so every empty cell in a row is flagged, not just the
                    // first one.
                    if (ConvertHelpers.IsNulOrEmpty(strXK))
                    {
                        HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("G") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_70")), 0);
                        levelWar = 2;
                    }


                    if (ConvertHelpers.IsNulOrEmpty(strNK))
                    {
                        HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("J") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_70")), 0);
                        levelWar = 2;
                    }


                    if (ConvertHelpers.IsNulOrEmpty(strMK))
                    {
                        HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("M") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_70")), 0);
                        levelWar = 2;
                    }


                    if (ConvertHelpers.IsNulOrEmpty(strHH))
                    {
                        HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("P") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_70")), 0);
                        levelWar = 2;
                    }


                    if (ConvertHelpers.IsNulOrEmpty(strST))
                    {
                        HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("S") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_70")), 0);
                        levelWar = 2;
                    }

                    if (ConvertHelpers.IsNulOrEmpty(strLC))
                    {
                        HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("V") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_70")), 0);
                        levelWar = 2;
                    }

                    if (ConvertHelpers.IsNulOrEmpty(strLTSG))
                    {
                        HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("Y") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_70")), 0);
                        levelWar = 2;
                    }

                    if (ConvertHelpers.IsNulOrEmpty(strNKY))
                    {
                        HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AC") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_70")), 0);
                        levelWar = 2;
                    }

                    if (ConvertHelpers.IsNulOrEmpty(strNVDK))
                    {
                        HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AE") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_70")), 0);
                        levelWar = 2;
                    }
                    // For the four amount columns, "required" means nonzero. A cell holding 0 is
                    // flagged the same way as an empty one.
                    if (decTYHS == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AH") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_70")), 0);
                        levelWar = 2;
                    }

                    if (decDTHT == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AK") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_70")), 0);
                        levelWar = 2;
                    }

                    if (ConvertHelpers.IsNulOrEmpty(strND))
                    {
                        HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AN") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_70")), 0);
                        levelWar = 2;
                    }

                    if (ConvertHelpers.IsNulOrEmpty(strKCD))
                    {
                        HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AQ") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_70")), 0);
                        levelWar = 2;
                    }

                    if (decHTK == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AT") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_70")), 0);
                        levelWar = 2;
                    }

                    if (decTTCN == 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AW") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_70")), 0);
                        levelWar = 2;
                    }

                    //Bắt lỗi mã số thuế cho ô ST
                    if (!ConvertHelpers.IsNulOrEmpty(strST))
                    {
                        // The tax-code check runs only when the cell has a value, so an empty S
                        // cell gets just the E_70 mark.
                        if (!ValidateBase.CheckMaSoThue(strST))
                        {
                            HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("S") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_44")), 0);
                            levelWar = 2;
                        }
                    }
                    //Bắt lỗi cho ô DTHT (<=TYHS)-----------
                    if (decDTHT > decTYHS)
                    {
                        // AK must not exceed AH, and equal values pass. For example, AH 1,000 with
                        // AK 1,200 flags AK with E_80.
                        HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AK") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_80")), 0);
                        levelWar = 2;
                    }
                    //Bắt lỗi cho ô HTK (<=85% DTHT)-------------
                    if (decHTK > Convert.ToInt64(decDTHT * 0.85))
                    {
                        // The cap is 85% of the AK amount, rounded to a whole number. With AK
                        // 1,000 the cap is 850, so 851 is flagged and 850 passes. With AK 1,003,
                        // 852.55 rounds to 853. When AK is 0, any positive AT is flagged.
                        HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AT") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_81")), 0);
                        levelWar = 2;
                    }

                    //Bắt lỗi cho ô TTCN (<=15% DTHT)----------
                    if (decTTCN > Convert.ToInt64(decDTHT * 0.15))
                    {
                        // The cap is 15% of the same AK amount. With AK 1,000 the limit is 150,
                        // and with AK 1,003, 150.45 rounds to 150. The AT and AW checks are
                        // separate, so together the two can reach the full AK amount.
                        HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AW") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_82")), 0);
                        levelWar = 2;
                    }
                    //Kiểm tra ngày NKY không lớn hơn ngày hiện tại---
                    if (!ConvertHelpers.IsNulOrEmpty(strNKY))
                    {
                        // The parsed date has no time of day, while Now includes the current time,
                        // so today's date passes and only a later date fails.
                        DateTime now = DateTime.Now;
                        // The null provider means the current culture is used. Text that does not
                        // match dd/MM/yyyy throws FormatException, which skips the remaining rows
                        // and the tab colouring.
                        DateTime dtNKY = DateTime.ParseExact(strNKY, "dd/MM/yyyy", null);
                        if (dtNKY > now)
                        {
                            HTKKFile.SetNodeBackGroundPink(shDataInput, iRow + i, HTKKFile.ColumnLettersToIndex("AC") - 1, HTKKFile.GetMessage(shDataInput, GeneralFunctions.ArrayCellId("E_73")), 0);
                            // A date after today is marked with E_73.
                            levelWar = 2;
                        }
                    }
                    #endregion
                }


                // A level of 2 from any row, or a starting value of 2, makes the tab pink. Yellow
                // can only appear when the starting value was 1 and no row raised an error,
                // because the loop never assigns 1.
                if (levelWar == 2) winFpSpread.TabStrip[5].BackColor = System.Drawing.Color.Pink;
                else if (levelWar == 1) winFpSpread.TabStrip[5].BackColor = System.Drawing.Color.Yellow;
                else winFpSpread.TabStrip[5].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                // The failure is logged under this method's name and then rethrown, so the caller
                // still receives it. The tab colour is left as it was, because it is set only
                // after the loop.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
