/*
 * Keeps column T of an edited row in step with column AB and mirrors table 0 of the first sheet
 * into table 1. CellChange_0 reads the edited row's L, O, T and AB values, copies AB into T when L
 * or O was the edited column, and then always copies table 0 to table 1 with T mapped onto T.
 * Errors in CellChange_0 are logged and swallowed. isValidDuLieuTK always returns true, and the
 * other hooks have empty bodies.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FarPoint.Win.Spread;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class Ph01TT80Nckt250
    {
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
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                int iColI = HTKKFile.ColumnLettersToIndex("I");
                int iColL = HTKKFile.ColumnLettersToIndex("L");
                int iColO = HTKKFile.ColumnLettersToIndex("O");
                int iColT = HTKKFile.ColumnLettersToIndex("T");
                int iColAB = HTKKFile.ColumnLettersToIndex("AB");
                
                int iColC = HTKKFile.ColumnLettersToIndex("C");
                int iColX = HTKKFile.ColumnLettersToIndex("T");

                SheetView sView = winFpSpread.Sheets[0];

                double valL = Convert.ToDouble(sView.Cells[(int)iRow - 1, iColL - 1].Value);
                double valO = Convert.ToDouble(sView.Cells[(int)iRow - 1, iColO - 1].Value);
                double valT = Convert.ToDouble(sView.Cells[(int)iRow - 1, iColT - 1].Value);
                double valAB = Convert.ToDouble(sView.Cells[(int)iRow - 1, iColAB - 1].Value);

                // For example, editing L on a row where AB holds 150 writes 150 into T on that
                // row. Edits to any other column leave T unchanged.
                if (iCol == iColL || iCol == iColO)
                {
                    sView.Cells[(int)iRow - 1, iColT - 1].Value = valAB;
                }

                Dictionary<int, int> dicRelationCell = new Dictionary<int, int>();
                dicRelationCell.Add(iColT, iColT);

                GeneralFunctions.CopyPaseTableToTable(sInfo.Tables[0], sInfo.Tables[1], sView, sView, dicRelationCell, iColI, iColC, iColI, iColC, "", sInfo, -1, "");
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
                // Returns true for every input, so the caller never gets a failure from this
                // check.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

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
