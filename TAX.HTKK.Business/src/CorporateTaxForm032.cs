/*
 * Runs the cover sheet of a spreadsheet declaration form. When data is bound it sets the signer
 * and currency defaults. When rows change it copies currency-specific columns into column AW. It
 * keeps two signer checkboxes from both being ticked, colours bad cells and the sheet tab during
 * validation, and rewrites two boolean XML nodes on export. Every member works on sheet index 0
 * and finds cells through address strings such as "AW_78", which GeneralFunctions.ArrayCellId
 * turns into column/row pairs. Every public method logs an exception under its own name, and all
 * except Validate_0 then rethrow it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;


namespace TAX.HTKK.Business
{
    /// <summary>
    /// The only fields are cell address strings that are never changed. Every method gets the
    /// spread and the declaration objects as parameters, so one instance can serve repeated events.
    /// </summary>
    public class CorporateTaxForm032
    {
        /// <summary>
        /// Its single value is used in four places: as the sheet index in the spread, as the index
        /// into ToKhaiInfo.SheetInfos, as the tab index, and as the key into levelWarning.
        /// </summary>
        private enum FormIndex
        {
            Cover = 0
        }

        /// <summary>
        /// These are the severity codes held in levelExist. A level of 0, which has no member here,
        /// means no problem was found and leaves the tab white.
        /// </summary>
        private enum MessageTypes
        {
            Warning = 1,
            Error = 2
        }

        #region Khai báo các thuộc tính cho các chỉ tiêu, dùng chung trên form

        /// <summary>
        /// An address is a column in letters, an underscore and a row number, and the property
        /// below converts it on every read. Throughout the class, index 0 of the resulting array is
        /// used as the column and index 1 as the row.
        /// </summary>
        private string cellId_ct09_ngay = "AI_32";

        private int[] CellId_ct09_ngay
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct09_ngay);
            }
        }

        private string cellId_ct09_so = "P_32";

        private int[] CellId_ct09_so
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct09_so);
            }
        }

        /// <summary>
        /// The two CT14 checkboxes, donVi and daiLy, are handled as a pair. ButtonClick_0 stops
        /// both from staying ticked, and Validate_0 requires exactly one to be ticked when an agent
        /// tax ID exists.
        /// </summary>
        private string cellId_ct14_donVi = "AV_47";

        private int[] CellId_ct14_donVi
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct14_donVi);
            }
        }

        private string cellId_ct14_daiLy = "AB_47";

        private int[] CellId_ct14_daiLy
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct14_daiLy);
            }
        }

        /// <summary>
        /// Validate_0 compares the four codes ct06, ct12, ct15 and ct18 with one another to find
        /// duplicates, and it requires exactly one of ct06 and ct18 to be filled.
        /// </summary>
        private string cellId_ct06 = "P_26";

        private int[] CellId_ct06
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct06);
            }
        }

        private string cellId_ct12 = "Y_42";

        private int[] CellId_ct12
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct12);
            }
        }

        private string cellId_ct15 = "J_51";

        private int[] CellId_ct15
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct15);
            }
        }

        private string cellId_ct18 = "P_57";

        private int[] CellId_ct18
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ct18);
            }
        }

        private string cellId_ngayKy = "AP_98";

        private int[] CellId_ngayKy
        {
            get
            {
                return GeneralFunctions.ArrayCellId(this.cellId_ngayKy);
            }
        }

        /// <summary>
        /// Cells E_15 through E_26 hold the message texts that Validate_0 attaches to coloured
        /// cells. They are read again on each validation run.
        /// </summary>
        private int[] CellId_E16
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_16");
            }
        }

        private int[] CellId_E17
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_17");
            }
        }

        private int[] CellId_E18
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_18");
            }
        }

        private int[] CellId_E19
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_19");
            }
        }

        private int[] CellId_E20
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_20");
            }
        }

        private int[] CellId_E21
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_21");
            }
        }

        private int[] CellId_E22
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_22");
            }
        }

        private int[] CellId_E23
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_23");
            }
        }

        private int[] CellId_E24
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_24");
            }
        }

        private int[] CellId_E25
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_25");
            }
        }

        private int[] CellId_E26
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_26");
            }
        }

        /// <summary>
        /// This is the currency code cell. Its text decides which source column feeds AW and which
        /// tolerance Validate_0 allows, and any text other than "VND" is treated as a foreign
        /// currency.
        /// </summary>
        private int[] CellId_MaLoaiTien
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BF_64");
            }
        }

        private int[] CellId_LoaiTien
        {
            get
            {
                return GeneralFunctions.ArrayCellId("P_64");
            }
        }

        /// <summary>
        /// AW_78 and AW_80 hold the declared totals [25] and [27]. Column BF holds the
        /// foreign-currency computed values for the same rows and BG the VND ones, and Validate_0
        /// compares AW with whichever column matches the currency code.
        /// </summary>
        private int[] CellId_Ct25
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AW_78");
            }
        }

        private int[] CellId_Ct27
        {
            get
            {
                return GeneralFunctions.ArrayCellId("AW_80");
            }
        }

        private int[] CellId_Ct25_CThuc
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BF_78");
            }
        }

        private int[] CellId_Ct27_CThuc
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BF_80");
            }
        }

        private int[] CellId_Ct25_CThucVnd
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_78");
            }
        }

        private int[] CellId_Ct27_CThucVnd
        {
            get
            {
                return GeneralFunctions.ArrayCellId("BG_80");
            }
        }

        private int[] CellId_E15
        {
            get
            {
                return GeneralFunctions.ArrayCellId("E_15");
            }
        }

        #endregion

        #region Xủ lý tự động điền dữ liệu vào từ tờ khai XML
        /// <summary>
        /// Called when data is bound to the cover sheet. It sets the signer defaults from the agent
        /// tax ID and writes the currency name and code from PeriodInfo. It then formats the
        /// calculated cells for that code and locks the currency name for declaration type "B".
        /// SaveAllCellTypeOfSheet runs only after all of these changes.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                #region Bind data form MCTKhai1Vien file

                // The sheet and its sheet info share index 0. sheetInfo.IsReadDataFile tells
                // whether the values were loaded from a file.
                SheetView view = winFpSpread.Sheets[(int)FormIndex.Cover];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[(int)FormIndex.Cover];

                // If the agent tax ID is missing, both signer checkboxes
                // are cleared. Otherwise the agent box is ticked, but only when the data was not
                // read from a file, so loaded values are kept.
                if (string.IsNullOrEmpty(TTinChung.mstDLyThue))
                {
                    // ChangeValueCell is given the row (index 1) before the column (index 0), the
                    // same order as Cells[row, col].
                    GeneralFunctions.ChangeValueCell(view, CellId_ct14_donVi[1], CellId_ct14_donVi[0], true, "", false);
                    GeneralFunctions.ChangeValueCell(view, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], true, "", false);
                }
                else
                {
                    if (!sheetInfo.IsReadDataFile)
                        view.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value = true;
                }
                //Bind loại tiền
                view.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Text = PeriodInfo.DonViTinhTen;

                // The code is written as text and read back a few lines below, so the formatting
                // uses exactly what the cell now shows.
                view.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text = PeriodInfo.DonViTinhMa;
                
                //Chức năng mặc định những ô tự động tính toán
                string listCellCalculator = "AW_75###AW_76###AW_77###AW_78###AW_80";
                string maLoaiTienSheet = view.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                // The five calculated AW cells are passed as one string joined by "###", and all
                // of them get the number format for the currency code. A new calculated cell has
                // to be added to that list.
                GeneralFunctions.changFormatCell(view, listCellCalculator, maLoaiTienSheet);

                // Only declaration type "B" locks the currency name. For other types the lock
                // state is left unchanged.
                if(PeriodInfo.LoaiToKhai == "B") 
                {
                    view.Cells[CellId_LoaiTien[1], CellId_LoaiTien[0]].Locked = true;
                }
                #endregion
                // This runs only if every step above succeeds. An exception earlier skips it, is
                // logged under this method's name and is rethrown.
                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[(int)FormIndex.Cover], ToKhaiInfo.SheetInfos[(int) FormIndex.Cover], (int) FormIndex.Cover);
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Xủ lý sự kiện khi thay đổi dữ liệu
        /// <summary>
        /// Handles a cell change on the spread. Values are copied into column AW only when the
        /// cover sheet is active, but the cover sheet's cell types are saved after every change,
        /// whichever sheet is active.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int iSelectedSheet = winFpSpread.ActiveSheetIndex;// Delegate of this action is on Cover sheet only
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[(int)FormIndex.Cover];
                if (iSelectedSheet == (int)FormIndex.Cover) //Main sheet
                {
                    //Copy cac cot
                    #region
                    FarPoint.Win.Spread.SheetView view = winFpSpread.Sheets[(int)FormIndex.Cover];
                    // The column indexes from ColumnLettersToIndex and the listed row numbers are
                    // each reduced by 1 before use. The code therefore treats both as one-based,
                    // while Cells takes zero-based indexes.
                    int iColDong = HTKKFile.ColumnLettersToIndex("BF");
                    int iColAudi = HTKKFile.ColumnLettersToIndex("BG");
                    int iColDestVND = HTKKFile.ColumnLettersToIndex("AW");

                    // The currency code is read on every change, so a new code decides the source
                    // column on the next edit of a listed row. The code cell itself is not in
                    // arrayRows, so changing it copies nothing.
                    string currency = view.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;

                    //Copy du lieu cot bang dong Mỹ qua VND theo hệ số quy đổi
                    //Copy du lieu cot bang audi qua VND theo hệ số quy đổi
                    //Tong sổ Thu nhap chiu thue trong ky 
                    //Tổng số Thu nhâp tính thuế trong kỳ(...-... = ...)  
                    int[] arrayRows = new int[] { 75, 76, 77, 78, 79 };
                    
                    // Entry i lists the target rows refreshed when row arrayRows[i] changes. Rows
                    // 75 to 77 refresh both 78 and 80, and rows 78 and 79 refresh only 80. The two
                    // arrays must keep the same length and order.
                    int[][] arrayCols = new int[][] { 
                new int[] {78, 80},
                new int[] {78, 80},
                new int[] {78, 80},
                new int[] {80},
                new int[] {80}
            };
                    // Example: iRow 76 matches index 1, so rows 78 and 80 are refreshed. With the
                    // code "USD", AW_78 receives BF_78 and AW_80 receives BF_80. With "VND" they
                    // receive BG_78 and BG_80. iRow 79 refreshes only row 80.
                    for (int i = 0; i < arrayRows.Length; i++)
                    {
                        if (iRow == arrayRows[i])
                        {
                            int[] columns = arrayCols[i];
                            foreach (var c in columns)
                            {
                                // Despite their names, c and r hold a target row number, not a
                                // column.
                                int r = c;
                                // Every currency code other than "VND", including an empty cell,
                                // reads from the BF column. Only "VND" copies from the BG column
                                // into AW.
                                if (currency != "VND")
                                {
                                    view.Cells[r - 1, iColDestVND - 1].Value = view.Cells[r - 1, iColDong - 1].Value;
                                }
                                else
                                {
                                    view.Cells[r - 1, iColDestVND - 1].Value = view.Cells[r - 1, iColAudi - 1].Value;
                                }
                            }
                        }

                    }


                    #endregion
                }

                GeneralFunctions.SaveAllCellTypeOfSheet(winFpSpread.Sheets[(int)FormIndex.Cover], ToKhaiInfo.SheetInfos[(int)FormIndex.Cover], (int)FormIndex.Cover);
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion

        #region Xủ lý sự kiện khi kích vào button trên form
        /// <summary>
        /// Keeps the two CT14 checkboxes from both being ticked after a click. Ticking one clears
        /// the other, while unticking one leaves the other as it is. idxRow and idxCol are compared
        /// directly with the row and column taken from the cell address.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                /*them su kien checkbox don vi-dai ly*/
                if (winFpSpread.ActiveSheetIndex == (int)FormIndex.Cover)
                {
                    FarPoint.Win.Spread.SheetView view = winFpSpread.Sheets[(int)FormIndex.Cover];
                    if (idxRow == CellId_ct14_daiLy[1] && idxCol == CellId_ct14_daiLy[0])
                    {
                        // Convert.ToBoolean(object) returns false for null, so an empty cell
                        // counts as unticked.
                        bool isDaiLyThueChecked = Convert.ToBoolean(view.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value);
                        if (isDaiLyThueChecked)
                            view.Cells[CellId_ct14_donVi[1], CellId_ct14_donVi[0]].Value = false;
                        // Returning here skips the donVi test below, because the clicked position
                        // can match only one of the two cells.
                        return;
                    }

                    // This mirrors the case above for the donVi box.
                    if (idxRow == CellId_ct14_donVi[1] && idxCol == CellId_ct14_donVi[0])
                    {
                        bool isDonViChecked = Convert.ToBoolean(view.Cells[CellId_ct14_donVi[1], CellId_ct14_donVi[0]].Value);
                        if (isDonViChecked)
                            view.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value = false;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region Xử lý validate đối với các tờ khai HTKK xml/Tkhai từ file dữ liệu nhập vào
        /// <summary>
        /// This always returns true when Validate_0 returns. Problems are reported only through
        /// cell colours and the tab colour.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Any level already stored for sheet 0 in levelWarning becomes the starting level
                // inside Validate_0.
                this.Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo,  levelWarning);
                return true;
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Clears earlier marks on the checked cells, then runs the checks in a fixed order.
        /// Duplicate codes are marked yellow as a Warning. Tax-ID formats and matches, the ct09
        /// date, the CT14 signer pair, the ct06/ct18 choice and the tolerance checks on [25] and
        /// [27] are marked pink as an Error. The final level colours the tab. Exceptions are logged
        /// and not rethrown, so a failure midway leaves the tab colour as it was.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo,  Dictionary<int, int> levelWarning)
        {
            try
            {
                FarPoint.Win.Spread.SheetView view = winFpSpread.Sheets[(int)FormIndex.Cover];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[(int)FormIndex.Cover];
                int levelExist = 0;
                // If the dictionary has no entry for sheet 0, TryGetValue leaves 0. A stored level
                // carries over: a stored Error keeps the tab pink even when no check below fails,
                // and a duplicate found below replaces it with Warning. The dictionary itself is
                // only read.
                levelWarning.TryGetValue((int)FormIndex.Cover, out levelExist);

                // The texts are used as follows. E_15 marks a code that fails CheckMaSoThue, and
                // E_16 marks both signers being ticked. E_17 marks a missing required value, and
                // E_18 marks ct06 and ct18 both being filled. E_19 marks a date after the period
                // start and E_20 a duplicate code. E_21 and E_22 mark ct06 and ct18 differing from
                // the taxpayer ID. E_25 and E_26 mark a total outside tolerance for a foreign
                // currency and for VND.
                string strDinhDangSo = HTKKFile.GetMessage(winFpSpread, CellId_E15[1], CellId_E15[0]);
                string strRequiredTitleMain = HTKKFile.GetMessage(view, CellId_E17);
                string strRequiredSignTitleMain = HTKKFile.GetMessage(view, CellId_E16);
                string strValidNumberFormat = HTKKFile.GetMessage(winFpSpread, CellId_E18[1], CellId_E18[0]);
                string strValidateCheckDate = HTKKFile.GetMessage(winFpSpread, CellId_E19[1], CellId_E19[0]);
                string strFormatcheckDate = HTKKFile.GetMessage(winFpSpread, CellId_E20[1], CellId_E20[0]);
                string strNgayKhaiKHongDuocNhoHonNgaytrenBienLai = HTKKFile.GetMessage(winFpSpread, CellId_E21[1], CellId_E21[0]);
                string strMaSoThueNopHoKhongHopLe = HTKKFile.GetMessage(winFpSpread, CellId_E22[1], CellId_E22[0]);
                string strMasoThueKhaiBaoKhacMST = HTKKFile.GetMessage(winFpSpread, CellId_E23[1], CellId_E23[0]);
                string strMANOIDung = HTKKFile.GetMessage(winFpSpread, CellId_E24[1], CellId_E24[0]);
                string strPhairekbox = HTKKFile.GetMessage(winFpSpread, CellId_E25[1], CellId_E25[0]);
                string StrssaiDlTren0 = HTKKFile.GetMessage(winFpSpread, CellId_E26[1], CellId_E26[0]);

                //validate Các ô bắt buộc nhập, các ô bắt buộc phải nhập từ một trong 2 checkbox
                bool IsDonVi = Convert.ToBoolean(view.Cells[CellId_ct14_donVi[1], CellId_ct14_donVi[0]].Value);
                bool IsDaiLy = Convert.ToBoolean(view.Cells[CellId_ct14_daiLy[1], CellId_ct14_daiLy[0]].Value);

                string ct06 = view.Cells[CellId_ct06[1], CellId_ct06[0]].Text.Trim();
                string ct12 = view.Cells[CellId_ct12[1], CellId_ct12[0]].Text.Trim();
                string ct15 = view.Cells[CellId_ct15[1], CellId_ct15[0]].Text.Trim();
                string ct18 = view.Cells[CellId_ct18[1], CellId_ct18[0]].Text.Trim();
                string ct09So = view.Cells[CellId_ct09_so[1], CellId_ct09_so[0]].Text.Trim();
                string ct09Ngay = view.Cells[CellId_ct09_ngay[1], CellId_ct09_ngay[0]].Text.Trim();
                string tempctIds = "";
                // Marks from an earlier run are removed first, so a corrected value loses its
                // colour, because the checks below only add marks. ct15 is cleared through a
                // different helper.
                HTKKFile.RemoveValidate(view, CellId_ct06[1], CellId_ct06[0], false);
                HTKKFile.RemoveValidate(view, CellId_ct09_so[1], CellId_ct09_so[0], false);
                HTKKFile.RemoveValidate(view, CellId_ct09_ngay[1], CellId_ct09_ngay[0], false);
                HTKKFile.RemoveValidate(view, CellId_ct12[1], CellId_ct12[0], false);
                HTKKFile.RemoveValidateBackGround1(view, CellId_ct15[1], CellId_ct15[0]);
                HTKKFile.RemoveValidate(view, CellId_ct18[1], CellId_ct18[0], false);

                //Dữ liệu không được giống nhau trên 1 dòng của các ô cellId_ct06, cellId_ct012, cellId_ct15, ct18.
                tempctIds = "~" + ct12 + "~" + ct15 + "~" + ct18 + "~";
                // Each code is looked up in a "~"-delimited join of the other three, so only an
                // exact whole-value match counts. Example: with ct12 and ct15 empty and ct06 and
                // ct18 both "0101", the joined string is "~~~0101~", which contains "~0101~". Both
                // ct06 and, in the last block, ct18 then turn yellow. Empty codes are skipped, so
                // two empty cells are never treated as duplicates.
                if (string.IsNullOrEmpty(ct06) == false && tempctIds.IndexOf("~" + ct06 + "~") > -1)
                {
                    HTKKFile.SetNodeBackGroundYellow(view, CellId_ct06[1], CellId_ct06[0], strFormatcheckDate);
                    levelExist = (int)MessageTypes.Warning;
                }
                tempctIds = "~" + ct06 + "~" + ct15 + "~" + ct18 + "~";
                if (string.IsNullOrEmpty(ct12) == false && tempctIds.IndexOf("~" + ct12 + "~") > -1)
                {
                    HTKKFile.SetNodeBackGroundYellow(view, CellId_ct12[1], CellId_ct12[0], strFormatcheckDate);
                    levelExist = (int)MessageTypes.Warning;
                }
                tempctIds = "~" + ct12 + "~" + ct06 + "~" + ct18 + "~";
                if (string.IsNullOrEmpty(ct15) == false && tempctIds.IndexOf("~" + ct15 + "~") > -1)
                {
                    HTKKFile.SetNodeBackGroundYellow(view, CellId_ct15[1], CellId_ct15[0], strFormatcheckDate);
                    levelExist = (int)MessageTypes.Warning;
                }
                tempctIds = "~" + ct12 + "~" + ct06 + "~" + ct15 + "~";
                if (string.IsNullOrEmpty(ct18) == false && tempctIds.IndexOf("~" + ct18 + "~") > -1)
                {
                    HTKKFile.SetNodeBackGroundYellow(view, CellId_ct18[1], CellId_ct18[0], strFormatcheckDate);
                    levelExist = (int)MessageTypes.Warning;
                }

                // A filled ct06 must pass CheckMaSoThue. Only if it passes is it compared with
                // TTinChung.mst after its dashes are removed. A filled ct06 also makes both parts
                // of ct09 required.
                if (!string.IsNullOrEmpty(ct06))
                {
                    if (!ValidateBase.CheckMaSoThue(ct06))
                    {
                        HTKKFile.SetNodeBackGroundPink(view, CellId_ct06[1], CellId_ct06[0], strDinhDangSo);
                        levelExist = (int)MessageTypes.Error;
                    }
                    else if (ct06.Replace("-", "") != TTinChung.mst)
                    {
                        HTKKFile.SetNodeBackGroundPink(view, CellId_ct06[1], CellId_ct06[0], strNgayKhaiKHongDuocNhoHonNgaytrenBienLai);
                        levelExist = (int)MessageTypes.Error;
                    }
                    if (string.IsNullOrEmpty(ct09So))
                    {
                        HTKKFile.SetNodeBackGroundPink(view, CellId_ct09_so[1], CellId_ct09_so[0], strRequiredTitleMain);
                        levelExist = (int)MessageTypes.Error;
                    }

                    if (string.IsNullOrEmpty(ct09Ngay))
                    {
                        HTKKFile.SetNodeBackGroundPink(view, CellId_ct09_ngay[1], CellId_ct09_ngay[0], strRequiredTitleMain);
                        levelExist = (int)MessageTypes.Error;
                    }
                }
                 
                // The ct09 date is checked whenever it has text, whether or not ct06 is filled.
                if (!HTKKFormater.isNullString(ct09Ngay))
                {
                    // The period start is built from PeriodInfo's year, month and day. If any part
                    // converts to a value out of range, such as month 0, the DateTime constructor
                    // throws. The catch below then ends validation before the tab is coloured.
                    DateTime NgayBatDau = new DateTime(ConvertHelpers.ConvertToInt(PeriodInfo.Nam,0), ConvertHelpers.ConvertToInt(PeriodInfo.Thang, 0), ConvertHelpers.ConvertToInt(PeriodInfo.Ngay, 0));
                    bool checkParseDate = false;
                    DateTime ct09NgayDate = HTKKFormater.ConvertToDateTime(ct09Ngay, out checkParseDate);
                    if (checkParseDate)
                    {
                        // A date later than the period start is an error, and the same day or
                        // earlier passes.
                        if (DateTime.Compare(ct09NgayDate, NgayBatDau) > 0)
                        {
                            HTKKFile.SetNodeBackGroundPink(view, CellId_ct09_ngay[1], CellId_ct09_ngay[0], strValidateCheckDate);
                            levelExist = (int)MessageTypes.Error;
                        }
                    }
                    else
                    {
                        // Text that does not parse gets the message looked up by the key "0071"
                        // instead of the text from a sheet cell.
                        HTKKFile.SetNodeBackGroundPink(view, CellId_ct09_ngay[1], CellId_ct09_ngay[0], HTKKFile.GetMessage("0071"));
                        levelExist = (int)MessageTypes.Error;
                    }
                }

                // ct12 only has to pass the format check and is not compared with the taxpayer ID.
                // ct15 gets no check here apart from the duplicate test.
                if (!string.IsNullOrEmpty(ct12))
                {
                    if (!ValidateBase.CheckMaSoThue(ct12))
                    {
                        HTKKFile.SetNodeBackGroundPink(view, CellId_ct12[1], CellId_ct12[0], strDinhDangSo);
                        levelExist = (int)MessageTypes.Error;
                    }
                }
                if (!string.IsNullOrEmpty(ct18))
                {
                    if (!ValidateBase.CheckMaSoThue(ct18))
                    {
                        HTKKFile.SetNodeBackGroundPink(view, CellId_ct18[1], CellId_ct18[0], strDinhDangSo);
                        levelExist = (int)MessageTypes.Error;
                    }
                    else
                    {
                        // Here both sides drop their dashes and spaces, while the ct06 test above
                        // removes only dashes, and only from ct06. Example: a ct18 of "01234-567"
                        // matches an mst of "01234567".
                        if (ct18.Replace("-", "").Replace(" ", "") != TTinChung.mst.Replace("-", "").Replace(" ", ""))
                        {
                            HTKKFile.SetNodeBackGroundPink(view, CellId_ct18[1], CellId_ct18[0], strMaSoThueNopHoKhongHopLe);
                            levelExist = (int)MessageTypes.Error;
                        }
                    }
                }
                // The signer pair is enforced only when an agent tax ID exists, and then exactly
                // one box must be ticked. Both ticked gets the E_16 text, and neither ticked gets
                // the E_17 text. Without an agent ID, any earlier marks on the pair are removed.
                if (!HTKKFormater.isNullString(TTinChung.mstDLyThue))
                {
                    if (IsDonVi && IsDaiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(view, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], strRequiredSignTitleMain);
                        HTKKFile.SetNodeBackGroundPink(view, CellId_ct14_donVi[1], CellId_ct14_donVi[0], strRequiredSignTitleMain);
                        levelExist = (int)MessageTypes.Error;
                    }
                    else if (!IsDonVi && !IsDaiLy)
                    {
                        HTKKFile.SetNodeBackGroundPink(view, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], strRequiredTitleMain);
                        HTKKFile.SetNodeBackGroundPink(view, CellId_ct14_donVi[1], CellId_ct14_donVi[0], strRequiredTitleMain);
                        levelExist = (int)MessageTypes.Error;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(view, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], false);
                        HTKKFile.RemoveValidate(view, CellId_ct14_donVi[1], CellId_ct14_donVi[0], false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(view, CellId_ct14_daiLy[1], CellId_ct14_daiLy[0], false);
                    HTKKFile.RemoveValidate(view, CellId_ct14_donVi[1], CellId_ct14_donVi[0], false);
                }

                //validate ô Mã số thuế và Mã số thuế đối tượng: phải nhập đúng một trong hai.
                if (!string.IsNullOrEmpty(ct06) && !string.IsNullOrEmpty(ct18))
                {
                    // ct06 and ct18 are alternatives, so exactly one of them must be filled. Both
                    // filled gets the E_18 text, and both empty gets the required text on each
                    // cell.
                    HTKKFile.SetNodeBackGroundPink(view, CellId_ct06[1], CellId_ct06[0], strValidNumberFormat);
                    HTKKFile.SetNodeBackGroundPink(view, CellId_ct18[1], CellId_ct18[0], strValidNumberFormat);
                    levelExist = (int)MessageTypes.Error;
                }
                else if (string.IsNullOrEmpty(ct06) && string.IsNullOrEmpty(ct18))
                {
                    HTKKFile.SetNodeBackGroundPink(view, CellId_ct06[1], CellId_ct06[0], strRequiredTitleMain);
                    HTKKFile.SetNodeBackGroundPink(view, CellId_ct18[1], CellId_ct18[0], strRequiredTitleMain);
                    levelExist = (int)MessageTypes.Error;
                }

                //Check cong thuc :
                //MaLoaiTien
                string cot_MaLoaiTien = view.Cells[CellId_MaLoaiTien[1], CellId_MaLoaiTien[0]].Text;
                //Check cong thuc
                //[025] = [022] - [024]
                double cot_ValueInUSD25 = ConvertHelpers.ConvertToDouble(view.Cells[CellId_Ct25_CThuc[1], CellId_Ct25_CThuc[0]].Value);
                //[027] = [026] - [027]
                double cot_ValueInUSD27 = ConvertHelpers.ConvertToDouble(view.Cells[CellId_Ct27_CThuc[1], CellId_Ct27_CThuc[0]].Value);
                //Neu cot_VND thi nhan thay 
                if (cot_MaLoaiTien == "VND")
                {
                    // For "VND" the expected values come from BG instead of BF, although the
                    // variable names say USD in both cases.
                    cot_ValueInUSD25 = ConvertHelpers.ConvertToDouble(view.Cells[CellId_Ct25_CThucVnd[1], CellId_Ct25_CThucVnd[0]].Value);
                    cot_ValueInUSD27 = ConvertHelpers.ConvertToDouble(view.Cells[CellId_Ct27_CThucVnd[1], CellId_Ct27_CThucVnd[0]].Value);
                }
                //25, 27
                double tmpValue25 = ConvertHelpers.ConvertToDouble(view.Cells[CellId_Ct25[1], CellId_Ct25[0]].Value);
                double tmpValue27 = ConvertHelpers.ConvertToDouble(view.Cells[CellId_Ct27[1], CellId_Ct27[0]].Value);

                double tmpNhorePlusMinus25 = 0;
                double tmpNhorePlusMinus27 = 0;
                if (cot_MaLoaiTien != "VND")
                {
                    // The tolerance is 0.1% of the expected value's magnitude, capped at 5 for a
                    // foreign currency. Example: an expected 2000 gives 2, while an expected 10000
                    // gives 10, which is capped to 5.
                    tmpNhorePlusMinus25 = Math.Abs(cot_ValueInUSD25) * 0.001 < 5.0 ? Math.Abs(cot_ValueInUSD25) * 0.001 : 5.0;
                    tmpNhorePlusMinus27 = Math.Abs(cot_ValueInUSD27) * 0.001 < 5.0 ? Math.Abs(cot_ValueInUSD27) * 0.001 : 5.0;
                }
                else
                {
                    // For VND the cap is 100000. Example: an expected 50000000 gives 50000, while
                    // an expected 500000000 gives 500000, which is capped to 100000.
                    tmpNhorePlusMinus25 = Math.Abs(cot_ValueInUSD25) * 0.001 < 100000.0 ? Math.Abs(cot_ValueInUSD25) * 0.001 : 100000.0;
                    tmpNhorePlusMinus27 = Math.Abs(cot_ValueInUSD27) * 0.001 < 100000.0 ? Math.Abs(cot_ValueInUSD27) * 0.001 : 100000.0;
                }

                // Only [25] and [27] are cleared here, just before their own checks.
                HTKKFile.RemoveValidateBackGround(view, CellId_Ct25[1], CellId_Ct25[0]);
                HTKKFile.RemoveValidateBackGround(view, CellId_Ct27[1], CellId_Ct27[0]);
                //Nếu check không đúng
                //Nếu check không đúng
                //Chi tiêu [25] = [22] – [24]
                if (Math.Abs(tmpValue25) > Math.Abs(cot_ValueInUSD25) + tmpNhorePlusMinus25
                    || Math.Abs(tmpValue25) < (Math.Abs(cot_ValueInUSD25) - tmpNhorePlusMinus25))
                {
                    // The test compares magnitudes, so an entered -1000 against an expected 1000
                    // passes. Example in USD: with an expected 2000 and a tolerance of 2, any
                    // magnitude from 1998 to 2002 passes. An entered 2003 turns AW_78 pink with
                    // the E_25 text.
                    if (cot_MaLoaiTien != "VND")
                    {
                        HTKKFile.SetNodeBackGroundPink(view, CellId_Ct25[1], CellId_Ct25[0], strPhairekbox);
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(view, CellId_Ct25[1], CellId_Ct25[0], StrssaiDlTren0);
                    }
                    levelExist = (int)MessageTypes.Error;
                }

                // The same rule applies to [27], with its own expected value and tolerance.
                if (Math.Abs(tmpValue27) > Math.Abs(cot_ValueInUSD27) + tmpNhorePlusMinus27
                    || Math.Abs(tmpValue27) < (Math.Abs(cot_ValueInUSD27) - tmpNhorePlusMinus27))
                {
                    if (cot_MaLoaiTien != "VND")
                    {
                        HTKKFile.SetNodeBackGroundPink(view, CellId_Ct27[1], CellId_Ct27[0], strPhairekbox);
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(view, CellId_Ct27[1], CellId_Ct27[0], StrssaiDlTren0);
                    }
                    levelExist = (int)MessageTypes.Error;
                }
                // The final level colours tab 0: pink for Error, yellow for Warning, and white for
                // anything else.
                if (levelExist == (int)MessageTypes.Error)
                    winFpSpread.TabStrip[(int)FormIndex.Cover].BackColor = System.Drawing.Color.Pink;
                else if (levelExist == (int)MessageTypes.Warning)
                {
                    winFpSpread.TabStrip[(int)FormIndex.Cover].BackColor = System.Drawing.Color.Yellow;
                }
                else
                    winFpSpread.TabStrip[(int)FormIndex.Cover].BackColor = System.Drawing.Color.White;
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Hàm xử lý dữ liệu khi khi tạo file XML trước khi nghiệm thu
        /// <summary>
        /// Rewrites both CT14 flags as "true" or "false". An empty value, "0" or "false" becomes "false",
        /// and any other text becomes "true". A missing node is skipped.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // The paths are relative to xmlNode, so it must be the node that contains
                // HSoKhaiThue. Examples: "1" becomes "true" and "False " becomes "false". "0 "
                // with a trailing space becomes "true", because the "0" test does not trim.
                XmlNode xmlNodeTemp = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/Header/CT14/donViUyQuyen");
                if (xmlNodeTemp != null)
                {
                    if (HTKKFormater.isNullString(xmlNodeTemp.InnerText) || xmlNodeTemp.InnerText == "0" || xmlNodeTemp.InnerText.Trim().Equals("false", StringComparison.OrdinalIgnoreCase))
                    {
                        xmlNodeTemp.InnerText = "false";
                    }
                    else
                        xmlNodeTemp.InnerText = "true";
                }
                // The agent flag is rewritten the same way. An exception in either step is logged
                // and rethrown.
                xmlNodeTemp = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/Header/CT14/daiLyThue");
                if (xmlNodeTemp != null)
                {
                    if (HTKKFormater.isNullString(xmlNodeTemp.InnerText) || xmlNodeTemp.InnerText == "0" || xmlNodeTemp.InnerText.Trim().Equals("false", StringComparison.OrdinalIgnoreCase))
                        xmlNodeTemp.InnerText = "false";
                    else
                        xmlNodeTemp.InnerText = "true";
                }
            }
            catch (Exception ex)
            {
                TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        #endregion
    }
}
