/*
 * Sets up and checks the main sheet of a spreadsheet-based tax form. AutoBindData_0 runs after
 * data binding: it opens the previous period's data file, reads its Q_41 value and carries a
 * negative balance forward into cell U36. Depending on period and form type, it then either zeroes
 * and locks Q36, links it to U36 by formula, or leaves it as a plain value. isValidDuLieuTK uses a
 * warning level to colour the first sheet's tab. The CellId_ properties turn the cell-name strings
 * below into int[] addresses through GeneralFunctions.ArrayCellId.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.IO;

namespace TAX.HTKK.Business
{
    public class Gtgt03Nckt206
    {
        #region "Parameter class"


        /// <summary>
        /// A value of type Double ...
        /// </summary>
        Double giatriQ41;

        #endregion
        #region "ID, Name, Value for control"
        /// <summary>
        /// Each CellId_ property passes its matching cellId_ string (column letters, an underscore
        /// and a row number, e.g. Q_36) to GeneralFunctions.ArrayCellId, and recomputes the array
        /// on every read.
        /// </summary>
        int[] CellId_ct21
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct21);
            }
        }
        int[] CellId_ct22
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct22);
            }
        }
        int[] CellId_ct23
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct23);
            }
        }
        int[] CellId_ct24
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct24);
            }
        }
        int[] CellId_ct25
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct25);
            }
        }
        int[] CellId_ct26
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct26);
            }
        }
        int[] CellId_ct27
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct27);
            }
        }
        int[] CellId_ct28
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct28);
            }
        }
        int[] CellId_ct29
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct29);
            }
        }
        int[] CellId_ct30
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct30);
            }
        }
        int[] CellId_ct31
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct31);
            }
        }
        int[] CellId_ct32
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct32);
            }
        }
        int[] CellId_ct33
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct33);
            }
        }
        int[] CellId_ct34
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct34);
            }
        }
        int[] CellId_ct39
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct39);
            }
        }
        int[] CellId_ct40a
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct40a);
            }
        }
        int[] CellId_ct40b
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct40b);
            }
        }
        int[] CellId_ct40
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct40);
            }
        }
        int[] CellId_ct41
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct41);
            }
        }
        int[] CellId_ct42
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct42);
            }
        }
        int[] CellId_ct43
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct43);
            }
        }
        int[] CellId_K52
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_K52);
            }
        }
        int[] CellId_L52
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_L52);
            }
        }
        int[] CellId_O52
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_O52);
            }
        }
        int[] CellId_Q36
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_Q36);
            }
        }
        int[] CellId_Q41
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_Q41);
            }
        }
        /// <summary>
        /// A plain get/set over giatriQ41; nothing in this class computes or reads the stored
        /// value.
        /// </summary>
        public Double CellValue_Q41
        {
            get { return giatriQ41; }
            set { giatriQ41 = value; }
        }
        int[] CellId_B18
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_B18);
            }
        }
        int[] CellId_N52
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_N52);
            }
        }

        /// <summary>
        /// cellId_ct21 and cellId_Q36 both hold Q_36, so CellId_ct21 and CellId_Q36 address the
        /// same cell, Q36, which AutoBindData_0 writes at zero-based row 35.
        /// </summary>
        string cellId_ct21 = "Q_36";
        string cellId_ct22 = "L_24";
        string cellId_ct23 = "J_27";
        string cellId_ct24 = "L_27";
        string cellId_ct25 = "L_28";
        string cellId_ct26 = "J_30";
        string cellId_ct27 = "J_31";
        string cellId_ct28 = "L_31";
        string cellId_ct29 = "J_32";
        string cellId_ct30 = "J_33";
        string cellId_ct31 = "L_33";
        string cellId_ct32 = "J_34";
        string cellId_ct33 = "L_34";
        string cellId_ct34 = "J_35";
        string cellId_ct39 = "L_40";
        string cellId_ct40a = "L_42";
        string cellId_ct40b = "L_43";
        string cellId_ct40 = "L_44";
        string cellId_ct41 = "L_45";
        string cellId_ct42 = "L_46";
        string cellId_ct43 = "L_47";
        string cellId_K52 = "K_52";
        string cellId_L52 = "L_52";
        string cellId_O52 = "O_52";
        string cellId_Q36 = "Q_36";
        string cellId_Q41 = "Q_41";
        string cellId_B18 = "B_18";
        string cellId_N52 = "N_52";
        /// <summary>
        /// These column indexes are stored exactly as ColumnLettersToIndex returns them, unlike
        /// uPosition and qPosition in AutoBindData_0, which subtract one.
        /// </summary>
        int odrColC = HTKKFile.ColumnLettersToIndex("C");
        int odrColD = HTKKFile.ColumnLettersToIndex("D");
        int odrColE = HTKKFile.ColumnLettersToIndex("E");
        int odrColF = HTKKFile.ColumnLettersToIndex("F");
        int odrColL = HTKKFile.ColumnLettersToIndex("L");
        int odrColG = HTKKFile.ColumnLettersToIndex("G");
        int odrColH = HTKKFile.ColumnLettersToIndex("H");
        int odrColI = HTKKFile.ColumnLettersToIndex("I");
        int odrColJ = HTKKFile.ColumnLettersToIndex("J");
        int odrColK = HTKKFile.ColumnLettersToIndex("K");
        int odrColM = HTKKFile.ColumnLettersToIndex("M");
        int odrColN = HTKKFile.ColumnLettersToIndex("N");

        #endregion
        #region "Load Data, Set value, gan su kien sau khi bind du lieu"
        /// <summary>
        /// Bind data
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
            , HTKKHeaderInfo HeaderInfo, Dictionary<String, int> DicSheet)
        {
            // Any exception, including one passed on from GetPreperiod_CT26Value, is logged and
            // not rethrown; if the lookup fails, no cell has been changed yet.
            try
            {
                // khai bao bien tam
                int rowPositon = 35;
                // Subtracting one gives the zero-based column index that sView.Cells expects; with
                // zero-based row 35 these address U36 and Q36.
                int uPosition = HTKKFile.ColumnLettersToIndex("U") - 1;
                int qPosition = HTKKFile.ColumnLettersToIndex("Q") - 1;
                // The previous period's Q_41 value, or 0 when no matching data file is found or
                // the form type is not "C".
                double tmpValue = GetPreperiod_CT26Value(PeriodInfo, ToKhaiInfo, HeaderInfo);               
                // Only a negative carry-over is kept, as its magnitude: -1500 writes 1500 to U36,
                // while 200 or 0 writes 0.
                if (tmpValue < 0)
                    sView.Cells[rowPositon, uPosition].Value = tmpValue *(-1);
                else
                    sView.Cells[rowPositon, uPosition].Value = 0;
                // PadLeft turns "1" into "01". In the first month or first quarter there is
                // nothing to carry over, so U36 and Q36 are zeroed and Q36 is locked against
                // editing.
                if (PeriodInfo.Thang.PadLeft(2, '0') == "01" || PeriodInfo.Quy.PadLeft(2, '0') == "01")
                {
                    // The formula is cleared first so that the 0 written next is not replaced by a
                    // formula result.
                    sView.Cells[rowPositon, qPosition].ResetFormula();
                    sView.Cells[rowPositon, uPosition].Value = 0;
                    sView.Cells[rowPositon, qPosition].Value = 0;
                    sView.Cells[rowPositon, qPosition].Locked = true;
                }
                else
                {
                    // When the sheet was loaded from a data file, or the form type is "B", Q36
                    // becomes a plain value cell and keeps whatever value it already has.
                    if (ToKhaiInfo.SheetInfos[0].IsReadDataFile || PeriodInfo.LoaiToKhai == "B")
                    {
                        sView.Cells[rowPositon, qPosition].ResetFormula();
                    }
                    else
                    {
                        // Otherwise Q36 mirrors U36, so the amount carried over in U36 also shows
                        // in Q36.
                        sView.Cells[rowPositon, qPosition].Formula = "U36";
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region "Check ToKhai"

        /// <summary>
        /// Check tat ca to khai
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning, out object outPut)
        {
            // outPut is always 1 and the method always returns true; its only effect is the tab
            // colour set by checkTKChinh.
            outPut = 1;
            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            return true;
        }

        /// <summary>
        /// check to khai chính
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                #region "Fill color label to khai tab để thu hồi phiếu bàn giao"
                // set mau cho label to khai
                int levelWarningSheet1;
                // A missing key 0 leaves levelWarningSheet1 at 0, which gives a white tab; 2 gives
                // pink and 1 gives yellow.
                levelWarning.TryGetValue(0, out levelWarningSheet1);
                if (levelWarningSheet1 == 2)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (levelWarningSheet1 == 1)
                    sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Utility
        /// <summary>
        /// Lay nam mac dinh trong combobox 
        /// </summary>
        public int GetDefaultYear()
        {
            // Taken from the local machine clock.
            return DateTime.Now.Year;
        }

        /// <summary>
        /// Hàm lấy ra giá trị CT26 ở cột U của kì trước
        /// </summary>
        private double GetPreperiod_CT26Value(HTKKPeriodInfo periodInfo,HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo)
        {
            try
            {
                // Stays 0 unless a matching file is found and read.
                double value = 0;
                List<string> fileNames = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);
                // Data files for a taxpayer are looked up in a folder named after headerInfo.mst
                // under HTKKConfig.DATAFILES.
                string dataFileFolder = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                DirectoryInfo dataFolder = new DirectoryInfo(dataFileFolder);
                // The lookup runs only for form type "C"; a null LoaiToKhai makes Equals throw,
                // and the exception reaches the catch below.
                bool isConditionOfPeriod = periodInfo.LoaiToKhai.Equals("C");
                if (dataFolder.Exists && isConditionOfPeriod && fileNames.Count > 0)
                {
                    FileInfo[] fileInfos = dataFolder.GetFiles();
                    if (fileInfos.Length > 0)
                    {
                        bool isExistedFile = false;
                        // File names are tried in list order, and for each name the first
                        // directory entry whose name contains it is used. If the list is [a, b]
                        // and only b matches, b's file is read; if both match, a's is read.
                        foreach (string fileName in fileNames)
                        {
                            foreach (FileInfo fileInfo in fileInfos)
                            {
                                if (fileInfo.Name.Contains(fileName))
                                {
                                    string valueTemp = GeneralFunctions.GetValueInXml(dataFileFolder + "\\" + fileInfo.Name, "Q_41");
                                    value = Convert.ToDouble(valueTemp);
                                    isExistedFile = true;
                                    break;

                                }
                            }
                            if (isExistedFile)
                            {
                                break;
                            }
                        }
                    }
                }
                return value;
            }
            catch (Exception ex)
            {
                // Passes the exception to the caller; AutoBindData_0 catches and logs it.
                throw ex;
            }
        }

        #endregion
    }
}
