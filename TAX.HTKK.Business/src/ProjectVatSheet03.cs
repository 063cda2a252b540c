/*
 * Prefills a carried-forward amount from a previous period's saved return and sets the first tab's
 * colour during validation. AutoBindData_0 calls GetPreperiod_CT26Value, which searches the
 * taxpayer's data folder for a previous-period file and reads Q_41 from it. The amount goes into
 * U36, and Q36 is then either bound to U36 by a formula or left as a plain value. isValidDuLieuTK
 * checks no cells; it only passes the caller's warning level to checkTKChinh, which turns that
 * level into a tab colour.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using Newtonsoft.Json.Linq;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win;

using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities;
using System.Linq.Expressions;

namespace TAX.HTKK.Business
{
    public class ProjectVatSheet03
    {
        #region Properties
        private string cellId_ct21 = "Q_36";


        #region CellID Ct21
        /// <summary>
        /// Each read parses the id again through ArrayCellId. In ProjectVatSheet02, element 1 of
        /// such an array is used as the row and element 0 as the column.
        /// </summary>
        private int[] CellId_ct21
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct21);
            }
        }
        #endregion

        #endregion

        #region Event and Function
        #region AutoBindDatach08HDSD
        /// <summary>
        /// Prefills this period from the previous period's Q_41 value. Only a negative value is
        /// carried forward, and it is written as a positive amount.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {

            try
            {
                // Kỳ này kê khai
                int r = 35;
                // The zero-based row 35 and these columns address cells U36 and Q36. Q36 is the
                // CT_21 cell named above.
                int c = HTKKFile.ColumnLettersToIndex("U") - 1;
                int c2 = HTKKFile.ColumnLettersToIndex("Q") - 1;

                // The getter returns a plain double, not a nullable one. A missing folder, a
                // return type other than "C" or no matching file all give 0, and 0 is written to
                // U36. If the getter throws, the catch below only logs, and U36 and Q36 stay as
                // they were.
                double value = GetPreperiod_CT26Value(PeriodInfo, ToKhaiInfo, HeaderInfo);
                // For example, a previous value of -1500 is written as 1500. A value of 0 or more
                // is written as 0.
                if (value < 0)
                {
                    sView.Cells[r, c].Value = value * -1;
                }
                else
                {
                    sView.Cells[r, c].Value = 0;
                }
                // Reading from a file, or a return of type "B", keeps Q36 as a plain value.
                // Otherwise Q36 follows U36.
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile || PeriodInfo.LoaiToKhai == "B")
                {
                    sView.Cells[r, c2].ResetFormula();
                }
                else
                {
                    sView.Cells[r, c2].Formula = "U36";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
        #region Event ValidateData

        /// <summary>
        /// outPut is always 1 and the result is always true. No cell here is checked, so only the
        /// tab colour from levelWarning changes.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning, out object outPut )
        {
            outPut = 1;
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            return true;
        }

        #region Event Kiem Tra To Khai Chinh

        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int isExit = 0;
                // The colour depends only on the caller's entry for key 0. If that key is absent,
                // isExit stays 0 and the tab turns white.
                levelWarning.TryGetValue(0, out isExit);
                // Change back Color
                if (isExit == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (isExit == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #endregion


        #endregion
        #endregion

        #region Controls

        /// <summary>
        /// Uses the local clock, so the result changes at midnight on 31 December.
        /// </summary>
        public int GetDefaultYear()
        {
            return DateTime.Now.Year;
        }
        #endregion

        /// <summary>
        /// Follows the same search as GetPreperiod_CT32Value in ProjectVatSheet02, but reads Q_41
        /// and falls back to 0 instead of null.
        /// </summary>
        private double GetPreperiod_CT26Value(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo)
        {
            try
            {
                double result = 0;

                // Saved returns sit in one folder per taxpayer code under DATAFILES. The name
                // fragments decide which earlier period's file is used.
                List<string> prePeriodFileName = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);
                string dirPath = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                DirectoryInfo di = new DirectoryInfo(dirPath);

                // The lookup only runs for a return of type "C".
                bool isChinhThuc = periodInfo.LoaiToKhai.Equals("C");
                if (di.Exists && isChinhThuc && prePeriodFileName.Count > 0)
                {
                    FileInfo[] fileInfos = di.GetFiles();

                    if (fileInfos.Length > 0)
                    {
                        bool isFind = false;
                        string temp;
                        // Fragments are tried in list order, and the first file whose name
                        // contains one wins. Within one fragment, the order is whatever GetFiles
                        // returns.
                        foreach (string fileName in prePeriodFileName)
                        {
                            foreach (var file in fileInfos)
                            {
                                if (file.Name.Contains(fileName))
                                {
                                    temp = GeneralFunctions.GetValueInXml(dirPath + "\\" + file.Name, "Q_41");
                                    result = Convert.ToDouble(temp);
                                    isFind = true;
                                    break;
                                }
                            }

                            if (isFind)
                            {
                                break;
                            }
                        }
                    }

                }

                return result;
            }
            catch (Exception e)
            {

                // Nothing is logged here, unlike in ProjectVatSheet02. The rethrown exception
                // reaches AutoBindData_0, which logs it.
                throw e;
            }
        }
    }
}
