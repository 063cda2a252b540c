/*
 * Handles the checkbox cells on four sheets of a financial statement. ButtonClick_0 to
 * ButtonClick_3 each serve the sheet whose index matches their suffix. A click on cell D_23 copies
 * prior-period figures from a saved XML file into comparison columns, or zeroes those columns. A
 * click on cell D_29 locks or unlocks column P over a fixed row range. getPathDataFileOld builds
 * the prior-period file path that getSoKyTruoc reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

namespace TAX.HTKK.Business
{
    public class BctcB01CtqGndTt125Nckt290
    {
        /// <summary>
        /// The method body is empty, so nothing is bound when the form opens.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread
            , HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo
            , HTKKHeaderInfo HeaderInfo
            , Dictionary<string, int> DicSheet)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ButtonClick_0(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo,
            long idxRow, long idxCol)
        {
            int nSheet = 0;
            // Both checkbox values are read on every click, before the code checks which cell was
            // clicked.
            SheetView sh = winFpSpread.Sheets[nSheet];
            int[] posCHeckLayDuLieu = GeneralFunctions.ArrayCellId("D_23");
            // GetValueCustom is given the zero-based ArrayCellId position plus one. Its string
            // result goes to Convert.ToBoolean with no try block here, so text other than True or
            // False throws to the caller.
            string isCheck = GeneralFunctions.GetValueCustom(sh, posCHeckLayDuLieu[1] + 1, posCHeckLayDuLieu[0] + 1, "2");
            // The event coordinates are compared with the zero-based ids, so they are zero-based
            // here.
            if (idxCol == posCHeckLayDuLieu[0] && idxRow == posCHeckLayDuLieu[1])
            {
                getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, nSheet, Convert.ToBoolean(isCheck));
            }

            int[] posCHeckCol20 = GeneralFunctions.ArrayCellId("D_29");
            string isCheckCol0 = GeneralFunctions.GetValueCustom(sh, posCHeckCol20[1] + 1, posCHeckCol20[0] + 1, "2");
            if (idxCol == posCHeckCol20[0] && idxRow == posCHeckCol20[1])
            {
                // The excluded rows are one-based while i is zero-based, hence the i + 1 test. The
                // loop covers rows 49 to 136 and skips row 98.
                List<int> rowExit = new List<int>() { 98 };
                for (int i = 48; i <= 135; i++)
                {
                    if (rowExit.Contains(i + 1))
                    {
                        continue;
                    }
                    // Column P is locked while the box is unchecked and unlocked while it is
                    // checked.
                    sh.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(isCheckCol0);
                }
            }
        }

        public void ButtonClick_2(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo,
            long idxRow, long idxCol)
        {
            int nSheet = 2;
            SheetView sh = winFpSpread.Sheets[nSheet];
            int[] posCHeckLayDuLieu = GeneralFunctions.ArrayCellId("D_23");
            string isCheck = GeneralFunctions.GetValueCustom(sh, posCHeckLayDuLieu[1] + 1, posCHeckLayDuLieu[0] + 1, "2");
            if (idxCol == posCHeckLayDuLieu[0] && idxRow == posCHeckLayDuLieu[1])
            {
                getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, nSheet, Convert.ToBoolean(isCheck));
            }

            int[] posCHeckCol20 = GeneralFunctions.ArrayCellId("D_29");
            string isCheckCol0 = GeneralFunctions.GetValueCustom(sh, posCHeckCol20[1] + 1, posCHeckCol20[0] + 1, "2");
            if (idxCol == posCHeckCol20[0] && idxRow == posCHeckCol20[1])
            {
                // The loop covers one-based rows 52 to 81 and skips rows 60 and 69.
                List<int> lRowExit = new List<int>() { 60, 69 };
                for (int i = 51; i <= 80; i++)
                {
                    if (lRowExit.Contains(i + 1))
                    {
                        continue;
                    }
                    sh.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(isCheckCol0);
                }
            }
        }

        public void ButtonClick_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            int nSheet = 1;
            SheetView sh = winFpSpread.Sheets[nSheet];
            int[] posCHeckLayDuLieu = GeneralFunctions.ArrayCellId("D_23");
            string isCheck = GeneralFunctions.GetValueCustom(sh, posCHeckLayDuLieu[1] + 1, posCHeckLayDuLieu[0] + 1, "2");
            if (idxCol == posCHeckLayDuLieu[0] && idxRow == posCHeckLayDuLieu[1])
            {
                getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, nSheet, Convert.ToBoolean(isCheck));
            }

            int[] posCHeckCol20 = GeneralFunctions.ArrayCellId("D_29");
            string isCheckCol0 = GeneralFunctions.GetValueCustom(sh, posCHeckCol20[1] + 1, posCHeckCol20[0] + 1, "2");
            if (idxCol == posCHeckCol20[0] && idxRow == posCHeckCol20[1])
            {
                // The loop covers one-based rows 50 to 67 with no exclusions.
                for (int i = 49; i <= 66; i++)
                {
                    sh.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(isCheckCol0);
                }
            }
        }

        public void ButtonClick_3(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, long idxRow, long idxCol)
        {
            int nSheet = 3;
            SheetView sh = winFpSpread.Sheets[nSheet];
            int[] posCHeckLayDuLieu = GeneralFunctions.ArrayCellId("D_23");
            string isCheck = GeneralFunctions.GetValueCustom(sh, posCHeckLayDuLieu[1] + 1, posCHeckLayDuLieu[0] + 1, "2");
            if (idxCol == posCHeckLayDuLieu[0] && idxRow == posCHeckLayDuLieu[1])
            {
                getSoKyTruoc(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, nSheet, Convert.ToBoolean(isCheck));
            }
            int[] posCHeckCol20 = GeneralFunctions.ArrayCellId("D_29");
            string isCheckCol0 = GeneralFunctions.GetValueCustom(sh, posCHeckCol20[1] + 1, posCHeckCol20[0] + 1, "2");
            if (idxCol == posCHeckCol20[0] && idxRow == posCHeckCol20[1])
            {
                // The loop covers one-based rows 52 to 90 and skips rows 69 and 78.
                List<int> rowExit = new List<int>() { 69, 78 };
                for (int i = 51; i <= 89; i++)
                {
                    if (rowExit.Contains(i + 1))
                    {
                        continue;
                    }
                    sh.Cells[i, HTKKFile.ColumnLettersToIndex("P") - 1].Locked = !Convert.ToBoolean(isCheckCol0);
                }
            }
        }

        private void getSoKyTruoc(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo, int sheetIndex, bool isCheckLayDl)
        {
            try
            {
                // Only the first path is used. If getPathDataFileOld fails and returns an empty
                // list, the index throws and the catch below logs it.
                List<string> xmlPaths = getPathDataFileOld(ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, sheetIndex);
                string pathFileXmlOld = xmlPaths[0];

                SheetView sh = winFpSpread.Sheets[sheetIndex];

                int colSrc = 0;
                int colDes = 0;
                int col2Src = 0;
                int col2Des = 0;
                // Sheet 0 copies only R into W. For that sheet col2Src and col2Des stay 0.
                if (sheetIndex == 0)
                {
                    colSrc = HTKKFile.ColumnLettersToIndex("R");
                    colDes = HTKKFile.ColumnLettersToIndex("W");
                }
                else
                {
                    colSrc = HTKKFile.ColumnLettersToIndex("R");
                    colDes = HTKKFile.ColumnLettersToIndex("W");
                    col2Src = HTKKFile.ColumnLettersToIndex("AB");
                    col2Des = HTKKFile.ColumnLettersToIndex("AG");
                }

                // Figures are copied only when the file exists and the box is checked. In every
                // other case, including unchecking, the destination cells are set to zero.
                if (File.Exists(pathFileXmlOld) && isCheckLayDl == true)
                {
                    HTKKCMCSheetInfo SheetInfoOld = new HTKKCMCSheetInfo();
                    SheetInfoOld.GetDetailSheetInfo(pathFileXmlOld);
                    // The loop starts at index 1, so the first static cell is skipped in both
                    // branches.
                    for (int i = 1; i < SheetInfoOld.StaticCells.Count; i++)
                    {
                        if (SheetInfoOld.StaticCells[i].CellTemplate.ColIndex == colSrc)
                        {
                            // The value stays on the source cell's row, which is converted from
                            // one-based, and is written as a double into the destination column.
                            sh.Cells[SheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1, colDes - 1].Value = ConvertHelpers.ConvertToDouble(SheetInfoOld.StaticCells[i].Value);
                        }
                        else if (SheetInfoOld.StaticCells[i].CellTemplate.ColIndex == col2Src)
                        {
                            sh.Cells[SheetInfoOld.StaticCells[i].CellTemplate.RowIndex - 1, col2Des - 1].Value = ConvertHelpers.ConvertToDouble(SheetInfoOld.StaticCells[i].Value);
                        }
                    }
                }
                else
                {
                    // When zeroing, the current sheet's own template cells supply the rows to
                    // clear.
                    for (int i = 1; i < ToKhaiInfo.SheetInfos[sheetIndex].StaticCells.Count; i++)
                    {
                        if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == colSrc)
                        {
                            sh.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, colDes - 1].Value = 0;
                        }
                        else if (ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.ColIndex == col2Src)
                        {
                            sh.Cells[ToKhaiInfo.SheetInfos[sheetIndex].StaticCells[i].CellTemplate.RowIndex - 1, col2Des - 1].Value = 0;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // The exception is only logged and not rethrown, so the click handler carries on.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        private List<string> getPathDataFileOld(HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo, int sheetIndex)
        {
            List<string> l = new List<string>();
            try
            {
                // The base path is DATAFILES, then the taxpayer code, then the sheet's data-file
                // name.
                string pathFileXmlOld = HTKKConfig.DATAFILES + "\\" + TTinChung.mst + "\\" + ToKhaiInfo.SheetInfos[sheetIndex].DataFile;
                string nTuNgay = "";
                string nDenNgay = "";
                // If either period date is empty, the base path is returned without the period
                // suffix.
                if (HTKKFormater.isNullString(PeriodInfo.TuNgay) || HTKKFormater.isNullString(PeriodInfo.DenNgay))
                {
                    l.Add(pathFileXmlOld);
                    return l;
                }
                // The date is split on '/', and the first two parts are joined with the year minus
                // one. For example, 01/01/2024 gives 01012023. A year that fails to parse becomes
                // 0, giving -1.
                nTuNgay = PeriodInfo.TuNgay.Split('/')[0] + PeriodInfo.TuNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.TuNgay.Split('/')[2], 0) - 1).ToString();
                nDenNgay = PeriodInfo.DenNgay.Split('/')[0] + PeriodInfo.DenNgay.Split('/')[1] + (ConvertHelpers.ConvertToInt(PeriodInfo.DenNgay.Split('/')[2], 0) - 1).ToString();

                // For example, quarter 1 of 2024 running from 01/01/2024 to 31/03/2024 gives the
                // suffix _Q012023_01012023_31032023_ followed by the XML version with every dot
                // and underscore removed, and then .xml.
                pathFileXmlOld =
                    pathFileXmlOld + "_Q0" + PeriodInfo.Quy + (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) - 1).ToString() +
                    "_" + nTuNgay + "_" + nDenNgay + "_" + ToKhaiInfo.VersionXML.Replace(".", "").Replace("_", "") + ".xml";
                l.Add(pathFileXmlOld);
            }
            catch (Exception ex) { HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex); }
            // On an exception the list may be empty, and this method leaves it to the caller to
            // deal with that.
            return l;
        }

    }
}
