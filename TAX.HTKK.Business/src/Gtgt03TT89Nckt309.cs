/*
 * Prepares and colours the main sheet of this return. On binding, it looks for the first
 * earlier-period data file for the same tax code that matches a name fragment, reads its Q_51
 * value, and writes that value into column U of row 46 as a positive amount when it was negative.
 * It then decides whether column Q of that row follows U by formula. GetPreperiod_CT26Value does
 * the file search and is called only from AutoBindData_0, whose catch logs any failure and skips
 * the remaining steps. Validation only recolours the first tab from warning level 0 and always
 * reports success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Data.SqlTypes;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Reflection;
using System.IO;
using FarPoint.Win.Spread.CellType;
using FarPoint.Win.Spread;
using System.Windows.Forms;

namespace TAX.HTKK.Business
{
    public class Gtgt03TT89Nckt309
    {
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // Zero-based row index, so 45 is row 46 in A1 terms, the row that the U46 formula
                // below refers to.
                int row = 45;

                int col_Q = HTKKFile.ColumnLettersToIndex("U") - 1;
                int col_O = HTKKFile.ColumnLettersToIndex("Q") - 1;

                // Only a negative earlier value is carried, turned positive: -1500 becomes 1500,
                // while 0 or 250 both become 0.
                double ct26 = GetPreperiod_CT26Value(PeriodInfo, ToKhaiInfo, HeaderInfo);

                if (ct26 < 0)
                    sView.Cells[row, col_Q].Value = ct26 * -1;
                else
                    sView.Cells[row, col_Q].Value = 0;
            
                // PadLeft lets "1" match "01". In a first month or first quarter nothing is
                // carried, so both cells are zeroed and Q is locked. A null Thang or Quy throws
                // here and is logged by the catch.
                if (PeriodInfo.Thang.PadLeft(2, '0') == "01" || PeriodInfo.Quy.PadLeft(2, '0') == "01")
                {
                    sView.Cells[row, col_O].ResetFormula();
                    sView.Cells[row, col_Q].Value = 0;
                    sView.Cells[row, col_O].Value = 0;
                    sView.Cells[row, col_O].Locked = true;
                }
                
                //toi khai doc du lieu file thì không thuc hien
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile || PeriodInfo.LoaiToKhai == "B")
                {
                    sView.Cells[row, col_O].ResetFormula();
                }
                else
                {
                    // Otherwise Q mirrors U on the same row, so in a first period it recomputes to
                    // the 0 written above.
                    sView.Cells[row, col_O].Formula = "U46";
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

        }
        
        private int[] CellId_ct21
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct21); }
        }        
        /// <summary>
        /// Cell reference in column_row form, parsed by ArrayCellId on every read of CellId_ct21.
        /// </summary>
        private string cellId_ct21 = "Q_46";
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning, out object outPut)
        {
            // outPut is always 1 and the method always returns true; the only work done is tab
            // colouring.
            outPut = 1;

            #region Tờ khai chính

            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);

            #endregion

            return true;
        }

        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                int valueLevel = 0;
                // If key 0 is missing, valueLevel stays 0 and the tab falls through to white.
                levelWarning.TryGetValue(0, out valueLevel);

                if (valueLevel == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (valueLevel == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public int GetDefaultYear()
        {
            return DateTime.Now.Year;
        }

        private double GetPreperiod_CT26Value(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo)
        {
            try
            {
                double ct26 = 0;

                List<string> lstPreFileNames = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);
                string datafile = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                DirectoryInfo di = new DirectoryInfo(datafile);

                // Only returns of type C look up an earlier period; any other type gets 0.
                bool ct34Check = periodInfo.LoaiToKhai.Equals("C") ? true : false;

                if (di.Exists && ct34Check && lstPreFileNames.Count > 0)
                {
                    FileInfo[] FileList = di.GetFiles();
                    if (FileList.Length > 0)
                    {
                        bool Exist = false;

                        // Fragments are tried in list order, and for each one the files in
                        // directory order. The first file whose name contains a fragment wins, and
                        // the Exist flag stops the outer loop as well.
                        foreach (string filename in lstPreFileNames)
                        {
                            foreach (FileInfo fi in FileList)
                            {
                                if (fi.Name.Contains(filename))
                                {
                                    string Locked = GeneralFunctions.GetValueInXml(datafile + "\\" + fi.Name, "Q_51");
                                    // A non-numeric value throws here and is rethrown to
                                    // AutoBindData_0.
                                    ct26 = Convert.ToDouble(Locked);
                                    Exist = true;
                                    break;
                                }
                            }

                            if (Exist) { break; }                            
                        }


                    }
                }

                // Stays 0 when the folder is missing, the name list or folder is empty, or no file
                // name matched.
                return ct26;

            }
            catch (Exception ex)
            {
                // Passed up so that AutoBindData_0 logs it and skips its remaining steps.
                throw ex;
            }

        }
    }
}
