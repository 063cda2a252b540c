/*
 * Fills and refreshes a number column on the first sheet from that sheet's tables. PreBindData
 * writes column O of table 0 from each stored row. CellChange_0 does the same, but only when
 * column K is edited, and then copies table 0 into table 1 and rewrites table 1's column O. In
 * every case the number format depends on the text in the row's currency position: empty or "VND"
 * gives whole numbers, and any other text gives six decimals. Errors are logged and swallowed,
 * except in isValidDuLieuTK, which rethrows; AutoBindData_0 and Validate_0 have empty bodies.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Reflection;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class Lp01TT80Nckt250
    {
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {
                // Each stored row i of table 0 is written at the template start row plus i, so
                // with a start of 10 the third row (i = 2) goes to row 12.
                int iColO = HTKKFile.ColumnLettersToIndex("O");

                SheetView sView = winFpSpread.Sheets[0];

                HTKKCMCTableInfo tbl0 = ToKhaiInfo.SheetInfos[0].Tables[0];
                int rowIdx = tbl0.Location.DataLocationTemplateRowStart;

                // One cell is written per stored row. RowValue[3] is the number written and
                // RowValue[2] picks the format, so a row holding "USD" gets "0,000000", while ""
                // or "VND" gets "0". The validate rule always comes from cell 3 of the row
                // template.
                for (int i = 0; i < tbl0.RowsValues.Count; i++)
                {
                    string tigia001 = tbl0.RowsValues[i].RowValue[3];
                    string vt15 = tbl0.RowsValues[i].RowValue[2];

                    HTKKCMCValidate validate = tbl0.RowsInfo.Cells[3].Validate;
                    GeneralFunctions.InsertNumberCell(sView, rowIdx + i, iColO, tigia001, validate, vt15 == "" || vt15 == "VND" ? "0" : "0,000000");
                }
            }
            catch (Exception ex)
            {
                // A failure part way through, such as a row with fewer than four values, is
                // logged, and the cells already written stay as they are.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The body is empty, so nothing is bound here.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCTableInfo tbl0 = ToKhaiInfo.SheetInfos[0].Tables[0];
                int rowIdx = tbl0.Location.DataLocationTemplateRowStart;

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                int iColK = HTKKFile.ColumnLettersToIndex("K");
                int iColO = HTKKFile.ColumnLettersToIndex("O");
                
                int iColC = HTKKFile.ColumnLettersToIndex("C");
                int iColX = HTKKFile.ColumnLettersToIndex("O");
                 
                // Column O of table 0 is rebuilt only when the edited column is K. Edits to any
                // other column go straight to the copy below, which runs on every change.
                if (iCol == iColK)
                {
                    for (int i = 0; i < tbl0.RowsValues.Count; i++)
                    {
                        string tigia001 = tbl0.RowsValues[i].RowValue[3];
                        string vt15 = tbl0.RowsValues[i].RowValue[2];

                        HTKKCMCValidate validate = tbl0.RowsInfo.Cells[3].Validate;
                        GeneralFunctions.InsertNumberCell(sView, rowIdx + i, iColO, tigia001, validate, vt15 == "" || vt15 == "VND" ? "0" : "0,000000");
                    }
                }

                // Maps column O of table 0 onto column O of table 1 for the copy. K and C are
                // passed as the column arguments for both the source and the target table.
                Dictionary<int, int> dicRelationCell = new Dictionary<int, int>();
                dicRelationCell.Add(iColO, iColO);

                GeneralFunctions.CopyPaseTableToTable(sInfo.Tables[0], sInfo.Tables[1], sView, sView, dicRelationCell, iColK, iColC, iColK, iColC, "", sInfo, -1, "");

                int rowIdx2 = sInfo.Tables[1].Location.DataLocationTemplateRowStart;

                // Cells is zero-based, so the row and column are reduced by 1 here, while
                // InsertNumberCell gets the same positions without the subtraction. Each cell's
                // type is set to that of cell [0,0] before its value is read, and the value is
                // then rewritten with the format chosen from column C.
                for (int i = 0; i < sInfo.Tables[1].RowsValues.Count; i++)
                {
                    sView.Cells[rowIdx2 + i - 1, iColX - 1].CellType = sView.Cells[0, 0].CellType;
                    object value = sView.Cells[rowIdx2 + i - 1, iColX - 1].Value;
                    string vt15b = Convert.ToString(sView.Cells[rowIdx2 + i - 1, iColC - 1].Value);

                    HTKKCMCValidate validate = sInfo.Tables[1].RowsInfo.Cells[2].Validate;
                    // An empty cell's null Value is passed on as an empty string.
                    GeneralFunctions.InsertNumberCell(sView, rowIdx2 + i, iColX, Convert.ToString(value), validate, vt15b == "" || vt15b == "VND" ? "0" : "0,000000");
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {

                // Returns true for every input.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// The body is empty, so no entries are added to levelWarning.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
