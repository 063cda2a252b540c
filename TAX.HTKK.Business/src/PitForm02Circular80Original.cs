/*
 * Fills defaults into the first sheet of a tax declaration grid and keeps a computed formula cell
 * in step with edits. AutoBindData_0 turns the period's start and end months into a month count
 * and, for a new declaration, writes a per-month amount times that count into cell ct23. When
 * column R rows 75 to 82 change, CellChange_0 recalculates, reads ct28 and stores the banded
 * formula from GetFormula29 in ct29. GetFirstNumber supplies the month numbers to both paths.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class PitForm02Circular80Original
    {
        bool iflag;
        public bool IFlag()
        {
            return iflag;
        }
        static String cellId_ct23 = "R_78";
        static String cellId_ct28 = "R_83";
        static String cellId_ct29 = "R_84";
        /// <summary>
        /// Each access parses the address again; element 1 is used as the row index and element 0
        /// as the column index.
        /// </summary>
        static int[] CellId_ct23
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct23); }
        }
        static int[] CellId_ct28
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct28); }
        }
        static int[] CellId_ct29
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct29); }
        }
        int[] cellTemSoThang = GeneralFunctions.ArrayCellId("AD_78");

        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // A missing or malformed month gives null and the count falls back to 1; "01/2024"
                // to "03/2024" gives 3 - 1 + 1 = 3.
                int? tuThang = GetFirstNumber(PeriodInfo.TuThang);
                int? denThang = GetFirstNumber(PeriodInfo.DenThang);
                string quy = PeriodInfo.Quy;
                string nam = PeriodInfo.Nam;

                sView.Cells[cellTemSoThang[1], cellTemSoThang[0]].Value = (denThang != null && tuThang != null) ? denThang - tuThang + 1 : 1;
                // Defaults are written only when the declaration is not loaded from a data file.
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile == false)
                {
                    if (PeriodInfo.KieuKy == "Q")
                    {
                        string ct23 = sView.Cells[CellId_ct23[1], CellId_ct23[0]].Text;
                        if (tuThang != null && denThang != null && (string.IsNullOrEmpty(ct23) || ct23.Equals("0")))
                        {
                            sView.Cells[cellTemSoThang[1], cellTemSoThang[0]].Value = denThang - tuThang + 1;
                            sView.Cells[CellId_ct23[1], CellId_ct23[0]].Value = (denThang - tuThang + 1) * 11000000;
                        }
                    }
                    else
                    {
                        // Any other period kind counts as one month and ct23 is overwritten
                        // whatever it holds.
                        sView.Cells[cellTemSoThang[1], cellTemSoThang[0]].Value = 1;
                        sView.Cells[CellId_ct23[1], CellId_ct23[0]].Value = 11000000;
                    }

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
   , long iRow, long iCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex != 0)
                    return;
                int colID = HTKKFile.ColumnLettersToIndex("R");
                if (colID == iCol && iRow >= 75L && iRow <= 82L)
                {
                    // Recalculating first lets any formula in ct28 reflect the edit before its
                    // value is read.
                    winFpSpread.Sheets[0].RecalculateAll();
                    int? tuThang = GetFirstNumber(PeriodInfo.TuThang);
                    int? denThang = GetFirstNumber(PeriodInfo.DenThang);
                    // Null when either month is missing and the kind is not "M"; GetFormula29 then
                    // throws on sothang.Value and the catch logs it without setting ct29.
                    int? sothang = (denThang - tuThang + 1);
                    if (PeriodInfo.KieuKy == "M")
                    {
                        sothang = 1;
                    }
                    double valueCT28 = Convert.ToDouble(winFpSpread.Sheets[0].Cells[CellId_ct28[1], CellId_ct28[0]].Value);
                    // ct28 is embedded as a constant, so ct29 follows it only when this handler
                    // runs again.
                    winFpSpread.Sheets[0].Cells[CellId_ct29[1], CellId_ct29[0]].Formula = GetFormula29(valueCT28, sothang);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            bool isValid = true;
            return isValid;
        }

        /// <summary>
        /// Returns the integer before the first '/', e.g. "04/2024" gives 4; input without '/'
        /// makes Substring throw, and that or a parse failure is logged and gives null.
        /// </summary>
        private int? GetFirstNumber(string strInput)
        {
            string number;

            try
            {
                if (string.IsNullOrEmpty(strInput))
                    return null;

                number = strInput.Substring(0, strInput.IndexOf('/'));

                return int.Parse(number);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        /// <summary>
        /// The band comes from the per-month average cal, each band including its upper limit;
        /// lower bands are taxed in full and the excess at the next rate. Example: ct28 30000000
        /// over 3 months gives cal 10000000, the second band, and "ROUND((5000000*5% +
        /// (30000000/3-5000000)*10%)*3,0)", which evaluates to 2250000.
        /// </summary>
        string GetFormula29(double valueCT28, int? sothang)
        {
            string strFormulaCal = "0";
            double milion = 1000000;
            double cal = valueCT28 / sothang.Value;
            string maHieu = valueCT28.ToString() + "/" + sothang.ToString();

            if (cal <= 5 * milion)
            {
                strFormulaCal = "R83*5%";
            }
            else if (cal > 5 * milion && cal <= 10 * milion)
            {
                strFormulaCal = "5000000*5% + (R83-5000000)*10%";
            }
            else if (cal > 10 * milion && cal <= 18 * milion)
            {
                strFormulaCal = "5000000*5% + 5000000*10% + (R83-10000000)*15%";
            }
            else if (cal > 18 * milion && cal <= 32 * milion)
            {
                strFormulaCal = "5000000*5% + 5000000*10% + 8000000*15% + (R83-18000000)*20%";
            }
            else if (cal > 32 * milion && cal <= 52 * milion)
            {
                strFormulaCal = "5000000*5% + 5000000*10% + 8000000*15% + 14000000*20% + (R83-32000000)*25%";
            }
            else if (cal > 52 * milion && cal <= 80 * milion)
            {
                strFormulaCal = "5000000*5% + 5000000*10% + 8000000*15% + 14000000*20% + 20000000*25% + (R83-52000000)*30%";
            }
            else
            {
                strFormulaCal = "5000000*5% + 5000000*10% + 8000000*15% + 14000000*20% + 20000000*25% + 28000000*30% + (R83-80000000)*35%";
            }

            return "ROUND((" + strFormulaCal.Replace("R83", maHieu) + ")*" + sothang.ToString() + ",0)";
        }
    }
}
