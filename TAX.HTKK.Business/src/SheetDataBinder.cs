/*
 * Fills, reacts to edits in, validates and exports a one-sheet Spread form. Cell addresses such as
 * "AO_8" are turned by GeneralFunctions.ArrayCellId into int arrays that are used as [1] for the
 * row and [0] for the column. AutoBindData_0 seeds header and computed cells, CellChange_0 copies
 * a formula result after certain inputs change, and ValidateSheet checks the date cell and reports
 * failure through levelWarning[0]. Errors are logged; isValidDuLieuTK and ExportXML_0 rethrow
 * them, while the other methods swallow them.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class SheetDataBinder
    {
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // AO_8 receives the period's LanXuatBan.
                int[] cellLanNop = GeneralFunctions.ArrayCellId("AO_8");
                sView.Cells[cellLanNop[1], cellLanNop[0]].Value = PeriodInfo.LanXuatBan;

                // Header data is loaded again by the tax code. Its maCQTCapCuc and maCQTNoiNop
                // drive the province and district cells named by the fields at the end of the
                // class.
                HTKKCMCTTinChungInfo ThTinChung = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                GeneralFunctions.ThayDoiTinhTheoCQT2Cap(ThTinChung.maCQTCapCuc, ThTinChung.maCQTNoiNop, sView, PeriodInfo,
                    cellTenTinh, cellMaTinh, cellTenHuyen, cellMaHuyen);

                // I_77 is filled from AO_77 only when it is blank after trimming, so a value
                // already typed there is kept.
                if (string.IsNullOrEmpty(sView.Cells[cellCt11[1], cellCt11[0]].Text.Trim()))
                    sView.Cells[cellCt11[1], cellCt11[0]].Value = sView.Cells[cellCt11Formular[1], cellCt11Formular[0]].Value;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        //event CellChange
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            long iRow, long iCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                int[] cellT11C121A = GeneralFunctions.ArrayCellId("P_149");
                int[] cellT11C122A = GeneralFunctions.ArrayCellId("P_151");
                int[] cellT11C123A = GeneralFunctions.ArrayCellId("P_153");
                int[] cellT11C124A = GeneralFunctions.ArrayCellId("P_155");
                int[] cellT11C125A = GeneralFunctions.ArrayCellId("P_159");
                int[] cellT11C12A = GeneralFunctions.ArrayCellId("P_161");
                int[] cellT11C12AFormular = GeneralFunctions.ArrayCellId("AO_161");

                // iRow and iCol are matched against each index plus one. The row test and the
                // column test are separate, so any listed row paired with any listed column
                // matches. For P_151, a change matches when iCol equals P's column index + 1 and
                // iRow equals row 151's index + 1.
                if ((iCol == cellT11C121A[0] + 1 || iCol == cellT11C122A[0] + 1 || iCol == cellT11C123A[0] + 1 ||
                    iCol == cellT11C124A[0] + 1 || iCol == cellT11C125A[0] + 1) && (iRow == cellT11C121A[1] + 1
                    || iRow == cellT11C122A[1] + 1 || iRow == cellT11C123A[1] + 1 || iRow == cellT11C124A[1] + 1 || iRow == cellT11C125A[1] + 1))
                {
                    // P_161 takes the current value of AO_161, so the total follows its inputs.
                    sView.Cells[cellT11C12A[1], cellT11C12A[0]].Value = sView.Cells[cellT11C12AFormular[1], cellT11C12AFormular[0]].Value;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns true whenever ValidateSheet returns. ValidateSheet catches its own exceptions,
        /// so the outcome is read from levelWarning and not from this result.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                ValidateSheet(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void ValidateSheet(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
           HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheet = ToKhaiInfo.SheetInfos[0];
                int minLevel = 0;
                // If key 0 is absent, TryGetValue leaves minLevel at 0.
                levelWarning.TryGetValue(0, out minLevel);
                int[] cellT99 = GeneralFunctions.ArrayCellId("M_9");
                string ngayLap = sView.Cells[cellT99[1], cellT99[0]].Text;
                if (string.IsNullOrEmpty(ngayLap))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, cellT99[1], cellT99[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_43")), 0);
                    // minLevel is a local copy; once raised to 2 it is stored back into the
                    // caller's levelWarning below.
                    minLevel = 2;
                }
                else
                {
                    // A parse failure comes back as DateTime.MinValue and is reported with its own
                    // message.
                    DateTime date = ConvertHelpers.ConvertToDateTime(ngayLap, "dd/MM/yyyy");
                    if (date == DateTime.MinValue)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellT99[1], cellT99[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_47")), 0);
                        minLevel = 2;
                    }
                    else if (date.CompareTo(DateTime.Today) > 0)
                    {
                        // Only dates after today are rejected; today itself passes because
                        // CompareTo returns 0.
                        HTKKFile.SetNodeBackGroundPink(sView, cellT99[1], cellT99[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_48")), 0);
                        minLevel = 2;
                    }
                }
                // The level is written only when a check failed, so a passing sheet leaves the
                // dictionary untouched and a missing key stays missing.
                if (minLevel == 2)
                    levelWarning[0] = minLevel;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // The export adds data to the given node in place; failures propagate to the
                // caller after logging.
                GeneralFunctions.FillDataMstCu(xmlNode);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #region properties
        /// <summary>
        /// Field initializers run at construction, so these addresses are ready before
        /// AutoBindData_0 uses them.
        /// </summary>
        int[] cellTenTinh = GeneralFunctions.ArrayCellId("G_103");
        int[] cellMaTinh = GeneralFunctions.ArrayCellId("AO_103");
        int[] cellTenHuyen = GeneralFunctions.ArrayCellId("G_105");
        int[] cellMaHuyen = GeneralFunctions.ArrayCellId("AO_105");
        int[] cellCt11 = GeneralFunctions.ArrayCellId("I_77");
        int[] cellCt11Formular = GeneralFunctions.ArrayCellId("AO_77");
        #endregion
    }
}
