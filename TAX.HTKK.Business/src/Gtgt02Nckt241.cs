/*
 * Drives one tax-return sheet in a FarPoint Spread workbook. When the sheet is bound, it takes
 * indicator [32] from a matching earlier-period data file and feeds it into [21]. It also shows or
 * hides the investment-project block depending on the year. On validation it marks cells and the
 * first tab pink for errors or yellow for warnings. Cell positions are kept as text ids such as
 * "CT_54" and are turned into column/row pairs by the getters on every read, so no other state is
 * shared between calls. Binding, validation and cell-change handlers log and swallow their
 * exceptions, while the XML import and the earlier-period lookup log and rethrow.
 */
namespace TAX.HTKK.Business
{
    using FarPoint.Win.Spread;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Reflection;
    using System.Xml;
    using TAX.HTKK.Utilities;
    using TAX.HTKK.Utilities.Core;
    using TAX.HTKK.Utilities.Entity;

    /// <summary>
    /// Holds the text ids of the cells this form reads and marks, plus the handlers that fill,
    /// check, import and react to edits; every Cells lookup below uses index 0 of a parsed id as
    /// the column and index 1 as the row.
    /// </summary>
    public class Gtgt02Nckt241
    {
        /// <summary>
        /// Giá trị chỉ tiêu [32]
        /// </summary>
        private double cellValue_CT32;
        /// <summary>
        /// CT40 CHỈ TIÊU 21
        /// </summary>
        private string cellId_ct21 = "CT_40";
        /// <summary>
        /// [21a] CT41
        /// </summary>
        private string cellId_ct21a = "CT_41";
        /// <summary>
        /// [22]
        /// </summary>
        private string cellId_ct22 = "BW_43";
        /// <summary>
        /// [23]
        /// </summary>
        private string cellId_ct23 = "CT_43";
        /// <summary>
        /// [24]
        /// </summary>
        private string cellId_ct24 = "BW_45";
        /// <summary>
        /// [25]
        /// </summary>
        private string cellId_ct25 = "CT_45";
        /// <summary>
        /// [26]
        /// </summary>
        private string cellId_ct26 = "BW_46";
        /// <summary>
        /// [27]
        /// </summary>
        private string cellId_ct27 = "CT_46";
        /// <summary>
        /// [28]
        /// </summary>
        private string cellId_ct28 = "CT_47";
        /// <summary>
        /// [28a]
        /// </summary>
        private string cellId_ct28a = "CT_48";
        /// <summary>
        /// [29]
        /// </summary>
        private string cellId_ct29 = "CT_49";
        /// <summary>
        /// [30a]
        /// </summary>
        private string cellId_ct30a = "CT_51";
        /// <summary>
        /// [30]
        /// </summary>
        private string cellId_ct30 = "CT_52";
        /// <summary>
        /// [31]
        /// </summary>
        private string cellId_ct31 = "CT_53";
        /// <summary>
        /// [32]
        /// </summary>
        private string cellId_ct32 = "CT_54";
        /// <summary>
        /// K52
        /// </summary>
        private string cellId_K52 = "K_52";
        /// <summary>
        /// L52
        /// </summary>
        private string cellId_L52 = "L_52";
        /// <summary>
        /// O52
        /// </summary>
        private string cellId_O52 = "O_52";
        /// <summary>
        /// B18
        /// </summary>
        private string cellId_B18 = "B_18";
        /// <summary>
        /// N52
        /// </summary>
        private string cellId_N52 = "N_52";
        /// <summary>
        /// W29
        /// </summary>
        private string cellId_TenDADT = "W_29";
        /// <summary>
        /// W30
        /// </summary>
        private string cellId_DiaChiDADT = "W_30";
        /// <summary>
        /// W32
        /// </summary>
        private string cellId_MSTDADT = "W_32";
        /// <summary>
        /// W31
        /// </summary>
        private string cellId_TenChuDADT = "W_31";
        /// <summary>
        /// W34
        /// </summary>
        private string cellId_SoDADT = "W_34";
        /// <summary>
        /// W35
        /// </summary>
        private string cellId_NgayDADT = "W_35";
        /// <summary>
        /// W36
        /// </summary>
        private string cellId_CoQuanBHDADT = "W_36";
        /// <summary>
        /// Index of Column C
        /// </summary>
        private int odrColC = HTKKFile.ColumnLettersToIndex("C");
        /// <summary>
        /// Index of Column D
        /// </summary>
        private int odrColD = HTKKFile.ColumnLettersToIndex("D");
        /// <summary>
        /// Index of Column E
        /// </summary>
        private int odrColE = HTKKFile.ColumnLettersToIndex("E");
        /// <summary>
        /// Index of Column F
        /// </summary>
        private int odrColF = HTKKFile.ColumnLettersToIndex("F");
        /// <summary>
        /// Index of Column L
        /// </summary>
        private int odrColL = HTKKFile.ColumnLettersToIndex("L");
        /// <summary>
        /// Index of Column G
        /// </summary>
        private int odrColG = HTKKFile.ColumnLettersToIndex("G");
        /// <summary>
        /// Index of Column H
        /// </summary>
        private int odrColH = HTKKFile.ColumnLettersToIndex("H");
        /// <summary>
        /// Index of Column I
        /// </summary>
        private int odrColI = HTKKFile.ColumnLettersToIndex("I");
        /// <summary>
        /// Index of Column J
        /// </summary>
        private int odrColJ = HTKKFile.ColumnLettersToIndex("J");
        /// <summary>
        /// Index of Column K
        /// </summary>
        private int odrColK = HTKKFile.ColumnLettersToIndex("K");
        /// <summary>
        /// Index of Column M
        /// </summary>
        private int odrColM = HTKKFile.ColumnLettersToIndex("M");
        /// <summary>
        /// Index of Column N
        /// </summary>
        private int odrColN = HTKKFile.ColumnLettersToIndex("N");

        // Getters
        #region getter

        /// <summary>
        /// CT21
        /// </summary>
        private int[] CellId_ct21
        {
            // ArrayCellId runs on every read of these properties, so each access parses the id
            // string again; all the getters in this region follow the same pattern for their own
            // field.
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct21); }
        }

        /// <summary>
        /// CT21a
        /// </summary>
        private int[] CellId_ct21a
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct21a); }
        }

        /// <summary>
        /// CT22
        /// </summary>
        private int[] CellId_ct22
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct22); }
        }

        /// <summary>
        /// CT23
        /// </summary>
        private int[] CellId_ct23
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct23); }
        }

        /// <summary>
        /// CT24
        /// </summary>
        private int[] CellId_ct24
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct24); }
        }

        /// <summary>
        /// CT25
        /// </summary>
        private int[] CellId_ct25
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct25); }
        }

        /// <summary>
        /// CT26
        /// </summary>
        private int[] CellId_ct26
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct26); }
        }

        /// <summary>
        /// CT27
        /// </summary>
        private int[] CellId_ct27
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct27); }
        }

        /// <summary>
        /// CT28
        /// </summary>
        private int[] CellId_ct28
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct28); }
        }

        /// <summary>
        /// CT28a
        /// </summary>
        private int[] CellId_ct28a
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct28a); }
        }

        /// <summary>
        /// CT29
        /// </summary>
        private int[] CellId_ct29
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct29); }
        }

        /// <summary>
        /// CT30a
        /// </summary>
        private int[] CellId_ct30a
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct30a); }
        }

        /// <summary>
        /// CT30
        /// </summary>
        private int[] CellId_ct30
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct30); }
        }

        /// <summary>
        /// CT31
        /// </summary>
        private int[] CellId_ct31
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct31); }
        }

        /// <summary>
        /// CT32
        /// </summary>
        private int[] CellId_ct32
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_ct32); }
        }

        /// <summary>
        /// CT32
        /// </summary>
        public double CellValue_CT32
        {
            get { return this.cellValue_CT32; }
            // Plain storage for a [32] value; none of the other members read or write it.
            set { this.cellValue_CT32 = value; }
        }
      
        /// <summary>
        /// ID ô K52
        /// </summary>
        private int[] CellId_K52
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_K52); }
        }

        /// <summary>
        /// ID ô L52
        /// </summary>
        private int[] CellId_L52
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_L52); }
        }
        /// <summary>
        /// ID ô O52
        /// </summary>
        private int[] CellId_O52
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_O52); }
        }
        /// <summary>
        /// CellId_B18
        /// </summary>
        private int[] CellId_B18
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_B18); }
        }
        /// <summary>
        /// ID ô N52
        /// </summary>
        private int[] CellId_N52
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_N52); }
        }

        /// <summary>
        /// ID ô W29
        /// </summary>
        private int[] CellId_TenDADT
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_TenDADT); }
        }

        /// <summary>
        /// ID ô W30
        /// </summary>
        private int[] CellId_DiaChiDADT
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_DiaChiDADT); }
        }

        /// <summary>
        /// ID ô W32
        /// </summary>
        private int[] CellId_MSTDADT
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_MSTDADT); }
        }

        /// <summary>
        /// ID ô W31
        /// </summary>
        private int[] CellId_TenChuDADT
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_TenChuDADT); }
        }

        /// <summary>
        /// ID ô W34
        /// </summary>
        private int[] CellId_SoDADT
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_SoDADT); }
        }

        /// <summary>
        /// ID ô W35
        /// </summary>
        private int[] CellId_NgayDADT
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_NgayDADT); }
        }

        /// <summary>
        /// ID ô W36
        /// </summary>
        private int[] CellId_CoQuanBHDADT
        {
            get { return GeneralFunctions.ArrayCellId(this.cellId_CoQuanBHDADT); }
        }
        #endregion

        /// <summary>
        /// Prepares the sheet when it is bound: it stores the earlier-period [32] value in a helper
        /// cell, decides whether [21] follows that cell or keeps its own value, and shows or hides
        /// the investment-project rows by year.
        /// </summary>
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                // Row index 39 with the DO column index minus one addresses the cell that formula
                // notation calls DO40; column letters are turned into a one-based index here and
                // shifted to the zero-based index Cells expects.
                int iR = 39;
                int ic = HTKKFile.ColumnLettersToIndex("DO") - 1;
                // A null result (not a type "C" declaration, no data folder, no matching file, or
                // an empty value in it) is stored as 0, so [21] shows zero rather than an empty
                // cell.
                double? ct101 = this.GetPreperiod_CT32Value(PeriodInfo, ToKhaiInfo, HeaderInfo);
                sView.Cells[iR, ic].Value = ct101 ?? 0;
                // When data was read from a file, or the declaration type is "B", the formula on
                // [21] is removed so the loaded or typed value stays. Otherwise [21] is tied to
                // DO40 and tracks the earlier-period value stored just above.
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile || PeriodInfo.LoaiToKhai == "B")
                {
                    sView.Cells[this.CellId_ct21[1], this.CellId_ct21[0]].ResetFormula();
                }
                else
                {
                    sView.Cells[this.CellId_ct21[1], this.CellId_ct21[0]].Formula = "DO40";
                }

                // From 2021 on, row 25 of column W gets the project record code from the period
                // info, and the twelve rows with indexes 24 to 35 are shown.
                if(ConvertHelpers.ConvertToInt(PeriodInfo.Nam,0) >= 2021)
                {
                    sView.Cells[25, HTKKFile.ColumnLettersToIndex("W") - 1].Text = PeriodInfo.MaHSDuAnDT;
                    //Hiện dự án đầu tư
                    for (int i = 24; i < 36; i++)
                    {
                        sView.SetRowVisible(i, true);
                    }
                }
                else
                {
                    // For earlier years the code cell is emptied and the same twelve rows are
                    // hidden, which matches checkTKChinh skipping the project checks for those
                    // years.
                    sView.Cells[25, HTKKFile.ColumnLettersToIndex("W") - 1].Text = "";
                    //Ẩn dự án đầu tư
                    for (int i = 24; i < 36; i++)
                    {
                        sView.SetRowVisible(i, false);
                    }

                }
            }
            catch(Exception ex)
            {
                // Any failure, including a FormatException rethrown by the earlier-period lookup,
                // is only logged, so binding stops at that step without notice to the user.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs the main-sheet checks on the first sheet and returns true in every case; the
        /// outcome is shown only through cell marks and the tab colour set by checkTKChinh.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            this.checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);
            return true;
        }

        /// <summary>
        /// Thuế giá trị gia tăng phải nộp trong kỳ
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, 
            HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
           
            try
            {
                // Color starts from whatever levelWarning holds under key 0, or from 0 when the
                // key is missing. A level recorded there by other code can therefore keep the tab
                // pink or yellow even when every check here passes. Values are 0 for none, 1 for a
                // warning and 2 for an error.
                int Color = 0;
                levelWarning.TryGetValue(0, out Color);

                double ct30 = Convert.ToDouble(sView.Cells[this.CellId_ct30[1], this.CellId_ct30[0]].Value);

                //[31]
                double ct31 = Convert.ToDouble(sView.Cells[this.CellId_ct31[1], this.CellId_ct31[0]].Value);
                //[32]
                double ct32 = Convert.ToDouble(sView.Cells[this.CellId_ct32[1], this.CellId_ct32[0]].Value);

                //29
                double ct29 = Convert.ToDouble(sView.Cells[this.CellId_ct29[1], this.CellId_ct29[0]].Value);

                //30a
                double ct30a = Convert.ToDouble(sView.Cells[this.CellId_ct30a[1], this.CellId_ct30a[0]].Value);


                //[28a]
                double ct28a = Convert.ToDouble(sView.Cells[this.CellId_ct28a[1], this.CellId_ct28a[0]].Value);
                //[28]
                double ct28 = Convert.ToDouble(sView.Cells[this.CellId_ct28[1], this.CellId_ct28[0]].Value);
                //[21]
                double ct21a = Convert.ToDouble(sView.Cells[this.CellId_ct21[1], this.CellId_ct21[0]].Value);
                //[21a]
                double ct21aa = Convert.ToDouble(sView.Cells[this.CellId_ct21a[1], this.CellId_ct21a[0]].Value);

                // Trường hợp tờ ở kỳ hiện tại [30] > [29] - [30a]
                if (ct30 > ct29 - ct30a)
                {
                    // Error when [30] exceeds [29] minus [30a], with the message text taken from
                    // sheet cell E_25. Example: [29] = 500,000,000 and [30a] = 100,000,000 give a
                    // limit of 400,000,000, so a [30] of 450,000,000 is marked pink.
                    HTKKFile.SetNodeBackGroundPink(sView, this.CellId_ct30[1], this.CellId_ct30[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_25")),0);
                    Color = 2;
                }
                else
                {
                    // The earlier mark is cleared first, so a cell fixed since the last check
                    // loses its pink colour before the warning test runs.
                    HTKKFile.RemoveValidate(sView, this.CellId_ct30[1], this.CellId_ct30[0],false);
                    // A [30] strictly between 0 and 300,000,000 gets a yellow warning (message
                    // from E_39). Color is only raised to 1 from 0, so an error already found is
                    // not lowered. Example: [30] = 200,000,000 with the 400,000,000 limit above
                    // passes the error test but still gets the warning.
                    if(ct30 < 300000000 && ct30>0)
                    {
                        HTKKFile.SetNodeBackGroundYellow(sView, this.CellId_ct30[1], this.CellId_ct30[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_39")));
                        if(Color==0) Color = 1;
                    }else HTKKFile.RemoveValidate(sView, this.CellId_ct30[1], this.CellId_ct30[0],false);
                }

                // Error when [31] exceeds [29]; message from E_30. The else branch clears a mark
                // left by an earlier run.
                if (ct31 > ct29)
                {
                    HTKKFile.SetNodeBackGroundPink(sView, this.CellId_ct31[1], this.CellId_ct31[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_30")),0);
                    Color = 2;
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, this.CellId_ct31[1], this.CellId_ct31[0],false);
                }

               

                // Trường hợp năm >=2021 thì bắt buộc nhập dự án đầu tư
                if (ConvertHelpers.ConvertToInt(PeriodInfo.Nam, 0) >= 2021)
                {
                    // Project fields are read as displayed text, and the main taxpayer code comes
                    // from the header rather than from the sheet.
                    string mst = sView.Cells[this.CellId_MSTDADT[1], this.CellId_MSTDADT[0]].Text;
                    string tenct = sView.Cells[this.CellId_TenChuDADT[1], this.CellId_TenChuDADT[0]].Text;
                    string tenda = sView.Cells[this.CellId_TenDADT[1], this.CellId_TenDADT[0]].Text;
                    string diachida = sView.Cells[this.CellId_DiaChiDADT[1], this.CellId_DiaChiDADT[0]].Text;
                    string soda = sView.Cells[this.CellId_SoDADT[1], this.CellId_SoDADT[0]].Text;
                    string ngayda = sView.Cells[this.CellId_NgayDADT[1], this.CellId_NgayDADT[0]].Text;
                    string cqda = sView.Cells[this.CellId_CoQuanBHDADT[1], this.CellId_CoQuanBHDADT[0]].Text;
                    string mstChinh = HeaderInfo.mst;

                    // Name, address, number, date and issuing-body cells are each required: a
                    // value that is empty after trimming gets the E_37 message, and a filled one
                    // has its mark cleared.
                    if (tenda.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, this.CellId_TenDADT[1], this.CellId_TenDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")), 0);
                        Color = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, this.CellId_TenDADT[1], this.CellId_TenDADT[0], false);
                    }

                    if (diachida.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, this.CellId_DiaChiDADT[1], this.CellId_DiaChiDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")), 0);
                        Color = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, this.CellId_DiaChiDADT[1], this.CellId_DiaChiDADT[0], false);
                    }

                    if (soda.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, this.CellId_SoDADT[1], this.CellId_SoDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")), 0);
                        Color = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, this.CellId_SoDADT[1], this.CellId_SoDADT[0], false);
                    }

                    if (ngayda.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, this.CellId_NgayDADT[1], this.CellId_NgayDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")), 0);
                        Color = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, this.CellId_NgayDADT[1], this.CellId_NgayDADT[0], false);
                    }

                    if (cqda.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, this.CellId_CoQuanBHDADT[1], this.CellId_CoQuanBHDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")), 0);
                        Color = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, this.CellId_CoQuanBHDADT[1], this.CellId_CoQuanBHDADT[0], false);
                    }


                    // The project tax code is checked in steps. An empty value gets E_37 and a
                    // malformed one gets E_21. A well-formed value is then compared with the
                    // header code, and only the first failing step marks the cell.
                    if (mst.Trim().Equals(""))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, this.CellId_MSTDADT[1], this.CellId_MSTDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37")), 0);
                        Color = 2;
                    }
                    else
                    {
                        if (!ValidateBase.CheckMaSoThue(mst.Trim()))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, this.CellId_MSTDADT[1], this.CellId_MSTDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21")), 0);
                            Color = 2;
                        }
                        else
                        {
                            // Only when the header code has 13 or 14 characters must its first 10
                            // characters equal the first 10 of the project code (else E_18). A
                            // header code of any other length skips this comparison and clears the
                            // mark.
                            if (mstChinh.Length == 13 || mstChinh.Length == 14)
                            {
                                if (!mstChinh.Substring(0, 10).Equals(mst.Substring(0, 10)))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, this.CellId_MSTDADT[1], this.CellId_MSTDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18")), 0);
                                    Color = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, this.CellId_MSTDADT[1], this.CellId_MSTDADT[0], false);
                                }
                            }
                            else HTKKFile.RemoveValidate(sView, this.CellId_MSTDADT[1], this.CellId_MSTDADT[0], false);
                        }
                    }
                    // Owner-name rule. When the project code equals the header code, either as
                    // typed or with its hyphens removed, the owner name must be empty; otherwise
                    // it must be filled. Both failures use E_19. A project code typed with a
                    // hyphen therefore still matches a header code stored without one. The owner
                    // name is compared untrimmed, so a value of only spaces counts as filled.
                    if (mstChinh.Trim().Equals(mst.Trim()) || mstChinh.Trim().Equals(mst.Trim().Replace("-", "")))
                    {
                        if (!tenct.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, this.CellId_TenChuDADT[1], this.CellId_TenChuDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")), 0);
                            Color = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, this.CellId_TenChuDADT[1], this.CellId_TenChuDADT[0], false);
                        }
                    }
                    else
                    {
                        if (tenct.Equals(""))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, this.CellId_TenChuDADT[1], this.CellId_TenChuDADT[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")), 0);
                            Color = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, this.CellId_TenChuDADT[1], this.CellId_TenChuDADT[0], false);
                        }
                    }
                }
                else
                {
                    // Before 2021 the project block is hidden, so marks left on its seven cells
                    // from an earlier check are cleared here.
                    HTKKFile.RemoveValidate(sView, this.CellId_MSTDADT[1], this.CellId_MSTDADT[0], false);
                    HTKKFile.RemoveValidate(sView, this.CellId_TenChuDADT[1], this.CellId_TenChuDADT[0], false);
                    HTKKFile.RemoveValidate(sView, this.CellId_TenDADT[1], this.CellId_TenDADT[0], false);
                    HTKKFile.RemoveValidate(sView, this.CellId_DiaChiDADT[1], this.CellId_DiaChiDADT[0], false);
                    HTKKFile.RemoveValidate(sView, this.CellId_SoDADT[1], this.CellId_SoDADT[0], false);
                    HTKKFile.RemoveValidate(sView, this.CellId_NgayDADT[1], this.CellId_NgayDADT[0], false);
                    HTKKFile.RemoveValidate(sView, this.CellId_CoQuanBHDADT[1], this.CellId_CoQuanBHDADT[0], false);
                }

                // The first tab takes the worst level found: pink for errors, yellow for warnings,
                // white when both levelWarning and the checks gave 0.
                if (Color == 2) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;//Lỗi
                else if (Color == 1) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;//Cảnh báo
                else sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
              
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failed check leaves whatever marks
                // were set before the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs on import of an XML declaration and overwrites the imported content of table 4 on
        /// sheet 1 with template defaults before the data reaches the sheet.
        /// </summary>
        public void StartImportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, XmlNode xmlNode)
        {
            try
            {
                // A null sheet or table ends the method quietly with the XML left unchanged.
                HTKKCMCSheetInfo SheetInfo = ToKhaiInfo.SheetInfos[1];

                if (SheetInfo == null)
                {
                    return;
                }

                HTKKCMCTableInfo TableInfo = SheetInfo.Tables[4];

                if (TableInfo == null)
                {
                    return;
                }

                // Both the default row display and the first row's display are set to "0" for this
                // table.
                TableInfo.RowsInfo.RowDefaultDisplay = "0";
                TableInfo.RowsValues[0].RowDisplay = "0";

                // The first path segment up to and including the first '/' is removed, so the path
                // is resolved relative to xmlNode; for "A/B/C" the query is "B/C". A path with no
                // '/' gives IndexOf -1, so Remove(0, 0) keeps it whole.
                XmlNodeList rows = xmlNode.SelectNodes(TableInfo.TablePath.Remove(0, TableInfo.TablePath.IndexOf('/') + 1));

                for (int j = 0; j < rows.Count; j++)
                {
                    for (int i = 0; i < TableInfo.RowsInfo.Cells.Count; i++)
                    {
                        XmlNode xmlCell = rows[j].SelectSingleNode(TableInfo.RowsInfo.Cells[i].Path);

                        if (xmlCell != null)
                        {
                            // Only cells present in the XML are overwritten with the template
                            // default value; missing ones are not created.
                            xmlCell.InnerText = TableInfo.RowsInfo.Cells[i].DefaultValue;
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Logged and thrown again, so the caller's import stops on any failure here.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }


        /// <summary>
        /// default year
        /// </summary>
        /// <returns></returns>
        public int GetDefaultYear()
        {
            // Uses the local clock's current year.
            return DateTime.Now.Year;
        }

        /// <summary>
        /// Returns indicator [32] from the data file of the nearest earlier period that has one, or
        /// null when none applies. Errors are logged and rethrown, so AutoBindData_0 receives them.
        /// </summary>
        private double? GetPreperiod_CT32Value(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo)
        {
            try
            {
                double? ct32Value = null;
                // The list order decides priority: each name fragment is tried in turn against
                // every file in the folder.
                List<string> preperiods = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);
                // Data files are looked for in a folder named after the taxpayer code under the
                // configured data root.
                string dir = HTKKConfig.DATAFILES + "\\" + headerInfo.mst;
                System.IO.DirectoryInfo dirKHBS = new System.IO.DirectoryInfo(dir);
                // Only declarations of type "C" look up an earlier period; any other type returns
                // null straight away.
                bool isKHBS = periodInfo.LoaiToKhai.Equals("C");
                if (dirKHBS.Exists && isKHBS && preperiods.Count > 0)
                {
                    // When several files contain the same fragment, the one GetFiles lists first
                    // wins, and .NET does not guarantee that order.
                    System.IO.FileInfo[] preFileArray = dirKHBS.GetFiles();
                    if (preFileArray.Length > 0)
                    {
                        bool breaking = false;
                        foreach (string pre in preperiods)
                        {
                            foreach (System.IO.FileInfo prefile in preFileArray)
                            {
                                // A plain substring match on the file name, so a fragment that
                                // also appears inside a longer name can match that file as well.
                                if (prefile.Name.Contains(pre))
                                {
                                    //Kỳ liền trước
                                    string NDThanhToan = GeneralFunctions.GetValueInXml(dir + "\\" + prefile.Name, cellId_ct32);
                                    // The value is read from the cell id text "CT_54" inside the
                                    // file. An empty value returns null at once, without trying
                                    // later periods or other files.
                                    if (string.IsNullOrEmpty(NDThanhToan))
                                    {
                                        return null;
                                    }
                                    ct32Value = Convert.ToDouble(NDThanhToan);
                                    breaking = true;
                                    break;
                                }
                            }

                            if (breaking)
                            {
                                break;
                            }
                        }
                    }
                }

                // Still null when the folder is missing, no period fragments exist, the folder is
                // empty or no file name matches.
                return ct32Value;
            }
            catch (Exception e)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, e);
                throw;
            }
        }

        /// <summary>
        /// Runs after a cell edit. When the edited cell is the refund-order date cell or the
        /// state-budget amount cell, it recomputes the days between that date and the date in BG5
        /// of the second-to-last sheet.
        /// </summary>
        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // The handler always works on the second-to-last sheet; the cell positions below
                // are looked up in that sheet's info.
                int sheetIdx = winFpSpread.Sheets.Count - 2;
                int cntDay = 0;
                // BG5 holds the reference date. Both dates must be in d/M/yyyy form; any other
                // text throws FormatException, which the catch only logs, so nothing is written.
                string lastDay = winFpSpread.Sheets[sheetIdx].Cells[4, HTKKFile.ColumnLettersToIndex("BG") - 1].Text;
                DateTime last = new DateTime();
                if (!string.IsNullOrEmpty(lastDay))
                    last = DateTime.ParseExact(lastDay, "d/M/yyyy", null);

                string currDay = "";
                string pathNgayLenhHoan = "PL01_KHBS/NOIDUNGGIAITHICH/ngay";
                string pathSoNgayNhanDuocHoanThue = "PL01_KHBS/NOIDUNGGIAITHICH/soNgayNhanDuocTienHoan";
                string pathSoTienChamHoan = "PL01_KHBS/NOIDUNGGIAITHICH/soTienChamNop";
                string pathSoTienTraNSNN = "PL01_KHBS/NOIDUNGGIAITHICH/soTienTraNSNN";
                // Cells are found by their XML path in the sheet's static cell list. If a path is
                // missing, Find returns null and the property access below throws, which is caught
                // and logged.
                HTKKCMCCellInfo ngayLenhHoanCell = ToKhaiInfo.SheetInfos[sheetIdx].StaticCells.Find(cell => cell.Path.Equals(pathNgayLenhHoan));
                HTKKCMCCellInfo soNgayNhanDuocHoanThueCell = ToKhaiInfo.SheetInfos[sheetIdx].StaticCells.Find(cell => cell.Path.Equals(pathSoNgayNhanDuocHoanThue));
                HTKKCMCCellInfo soTienChamHoanCell = ToKhaiInfo.SheetInfos[sheetIdx].StaticCells.Find(cell => cell.Path.Equals(pathSoTienChamHoan));
                HTKKCMCCellInfo soTienTraNSNNCell = ToKhaiInfo.SheetInfos[sheetIdx].StaticCells.Find(cell => cell.Path.Equals(pathSoTienTraNSNN));
                // Template positions are compared with the edited row and column as given, but the
                // sheet is accessed at each position minus one, so these positions and iRow/iCol
                // are one-based.
                if ((ngayLenhHoanCell.CellTemplate.RowIndex == iRow &&
                   ngayLenhHoanCell.CellTemplate.ColIndex == iCol) ||
                   (soTienTraNSNNCell.CellTemplate.RowIndex == iRow &&
                   soTienTraNSNNCell.CellTemplate.ColIndex == iCol))
                {
                    // The date is read only after the match, so edits to other cells never trigger
                    // parsing.
                    currDay = winFpSpread.Sheets[sheetIdx].Cells[ngayLenhHoanCell.CellTemplate.RowIndex - 1, ngayLenhHoanCell.CellTemplate.ColIndex - 1].Text;
                    DateTime current = new DateTime();
                    if (!string.IsNullOrEmpty(currDay))
                        current = DateTime.ParseExact(currDay, "d/M/yyyy", null);


                    // Nothing changes until both dates are present; clearing either one leaves the
                    // earlier day count and formula in place.
                    if (!string.IsNullOrEmpty(lastDay) && !string.IsNullOrEmpty(currDay))
                    {
                        // The BG5 date minus the order date, in whole days; both parsed dates fall
                        // at midnight, so Days is exact. Example: an order date five days before
                        // the BG5 date gives 5, and a later order date gives a negative span
                        // clamped to 0.
                        TimeSpan difference = last - current;
                        cntDay = difference.Days;
                        if (cntDay < 0)
                            cntDay = 0;
                        winFpSpread.Sheets[sheetIdx].Cells[soNgayNhanDuocHoanThueCell.CellTemplate.RowIndex - 1, soNgayNhanDuocHoanThueCell.CellTemplate.ColIndex - 1].Value = cntDay;

                        // The amount cell is tied to BE5 by formula, so it follows that cell from
                        // now on instead of holding a typed value.
                        winFpSpread.Sheets[sheetIdx].Cells[soTienChamHoanCell.CellTemplate.RowIndex - 1, soTienChamHoanCell.CellTemplate.ColIndex - 1].Formula = "BE5";
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, leaving the day count and formula as they were.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
