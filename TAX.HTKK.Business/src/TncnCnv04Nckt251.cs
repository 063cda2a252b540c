/*
 * Runs a personal income tax form in a FarPoint spreadsheet. It keeps three checkboxes
 * (cellDanhThue2Lan, cellChuyenNhuongVonGop, cellChuyenNhuongChungKhoan) mutually exclusive, locks
 * or unlocks the cells and the first table that depend on them, fills or blanks items 12–19, and
 * colours sheet tabs by warning level. AutoBindData_0 must run first, because it stores the header
 * and declaration objects that the fill, clear and refresh paths read later. CellChange_0 and
 * ButtonClick_0 react to edits and clicks through LockUnlockDanhThue2Lan, ThayDoiHinhThucKhaiThay
 * and LockTable, while Validate_0 and Validate_1 mark cells pink and set tab colours. Cells below
 * the growable table 0 are shifted by its extra row count.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Threading;

namespace TAX.HTKK.Business
{
    /// <summary>
    /// Each cell field is an int pair read as [1] for the zero-based row and [0] for the column,
    /// matching sView.Cells[row, column] everywhere below.
    /// </summary>
    public class TncnCnv04Nckt251
    {
        // Ô Đánh thuế 2 lần
        private int[] cellDanhThue2Lan = GeneralFunctions.ArrayCellId("C_22");
        // Ô Chuyển nhượng vốn góp
        private int[] cellChuyenNhuongVonGop = GeneralFunctions.ArrayCellId("C_24");
        // Ô Chuyển nhượng chứng khoán
        private int[] cellChuyenNhuongChungKhoan = GeneralFunctions.ArrayCellId("C_26");

        // Thông tin khai thay
        private int[] cellCt12 = GeneralFunctions.ArrayCellId("L_66");
        /// <summary>
        /// Item 13 is also the test in AutoBindData_0: only when it is blank, and the period kind
        /// is not "D", are items 12–19 refilled or cleared on load.
        /// </summary>
        private int[] cellCt13 = GeneralFunctions.ArrayCellId("H_68");
        private int[] cellCt14 = GeneralFunctions.ArrayCellId("H_74");
        private int[] cellCt15 = GeneralFunctions.ArrayCellId("H_72");
        private int[] cellCt16 = GeneralFunctions.ArrayCellId("H_70");
        private int[] cellCt17 = GeneralFunctions.ArrayCellId("F_76");
        private int[] cellCt18 = GeneralFunctions.ArrayCellId("L_76");
        private int[] cellCt19 = GeneralFunctions.ArrayCellId("S_76");
        
        // CSLĐ Đánh thuế 2 lần
        private int[] cellCt42 = GeneralFunctions.ArrayCellId("U_135");
        
        // Tổng điều chỉnh tăng tổng thu nhập tính thuế phát sinh trong kỳ  
        private int[] cellCt44 = GeneralFunctions.ArrayCellId("U_138");
        
        // Tổng thu nhập tính thuế phát sinh trong kỳ – Phần dự tính
        private int[] cellCt45 = GeneralFunctions.ArrayCellId("U_139");
        /// <summary>
        /// This AI-column cell holds the computed value that CellChange_0 copies into item 45.
        /// </summary>
        private int[] cellCt45Formular = GeneralFunctions.ArrayCellId("AI_139");

        // TỔNG THU NHẬP CHỊU THUẾ
        private int[] cellCt37 = GeneralFunctions.ArrayCellId("U_130");
        // TỔNG THU NHẬP MIỄN THUẾ
        private int[] cellCt39 = GeneralFunctions.ArrayCellId("U_132");
        // TỔNG CÁC KHOẢN ĐÓNG BẢO HIỂM
        private int[] cellCt41 = GeneralFunctions.ArrayCellId("U_134");
        /// <summary>
        /// This AI-column cell holds the computed value that CellChange_0 copies into item 41.
        /// </summary>
        private int[] cellCt41Formular = GeneralFunctions.ArrayCellId("AI_134");

        // CSLĐ Chuyển nhượng vốn góp, chứng khoán
        private int[] cellCt46 = GeneralFunctions.ArrayCellId("U_140");

        // Ô đánh dấu có phụ lục
        private int[] cellTemPhuLuc = GeneralFunctions.ArrayCellId("AI_24");

        /// <summary>
        /// _HeaderInfo and _ToKhaiInfo are set only by AutoBindData_0. ThayDoiHinhThucKhaiThay,
        /// ClearData_1 and Refresh_1 read them, so AutoBindData_0 must run first.
        /// </summary>
        private HTKKHeaderInfo _HeaderInfo = null;
        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;

        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo)
        {
            try
            {

                // Stored before any other step, because ThayDoiHinhThucKhaiThay below dereferences
                // _HeaderInfo when a transfer box is checked.
                this._HeaderInfo = HeaderInfo;
                this._ToKhaiInfo = ToKhaiInfo;

                // Check lai cac o tinh thu nhap
                LockUnlockDanhThue2Lan(sView, ToKhaiInfo);

                #region Hinh thuc khai thay
                // A file that already holds a tax code in item 13 keeps its entered items 12–19,
                // because isDefault is false and ThayDoiHinhThucKhaiThay then writes nothing.
                bool isDefault = PeriodInfo.KieuKy != "D" && string.IsNullOrEmpty(sView.Cells[cellCt13[1], cellCt13[0]].Text.Trim());
                // Thay đổi hình thức khai thay;
                ThayDoiHinhThucKhaiThay(sView, PeriodInfo, isDefault);

                // Khóa lại nếu là khai lần đầu
                GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, sView.FpSpread, -1, -1);
                #endregion
                // The flag cell is 1 when the declaration has a second sheet (SheetInfos[1] not
                // null) and 0 otherwise; ClearData_1 and Refresh_1 set the same flag.
                sView.Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
                // Check lai bang khi chon chuyen nhuong
                bool isCheckChuyenNhuongVonGop = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sView.Cells[cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0]].Value);
                bool isCheckChuyenNhuongChungKhoan = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sView.Cells[cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0]].Value);
                #region [Check bang phu luc]
                // Either transfer box checked locks table 0 and trims it to one default row. With
                // neither checked, only the first row is unlocked, and its values are kept.
                if (isCheckChuyenNhuongVonGop || isCheckChuyenNhuongChungKhoan)
                {
                    // Khóa bảng phần dự tính thu nhập
                    LockTable(sView, ToKhaiInfo, true);

                }
                else
                {
                    // Mở khóa bảng phần dự tinh thu nhập
                    LockTable(sView, ToKhaiInfo, false);

                }
                #endregion
            }
            catch (Exception Ex)
            {
                // A failure is logged and swallowed, so the form still opens with whatever state
                // was set before the exception.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, Ex);
            }
        }
        #region [Hàm CellChane]
        /// <summary>
        /// iRow is compared with zero-based row + 1, so it is treated as one-based, and iCol is not
        /// read. For example, a change on the row of cellDanhThue2Lan arrives as
        /// cellDanhThue2Lan[1] + 1.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Only sheet 0 is handled. An edit on the rows of items 37 through 39 copies item
                // 41 from its AI-column cell; these positions are not shifted by lastRow, unlike
                // items 42 to 46.
                SheetView sView = winFpSpread.Sheets[0];
                // Trường hợp check ô đánh thuế 2 lần
                if (iRow == cellDanhThue2Lan[1] + 1 || iRow == cellChuyenNhuongVonGop[1] + 1 || iRow == cellChuyenNhuongChungKhoan[1] + 1)
                {
                    // Runs before the boxes below are cleared. The changed box keeps its own
                    // value, so the "any box checked" test gives the same answer before and after
                    // the clearing.
                    LockUnlockDanhThue2Lan(sView, ToKhaiInfo);
                }
                #region [Lock phu luc]
                // Bắn event khóa bỏ khóa bảng 02-1
                bool hasChuyenNhuongVonGop = Convert.ToBoolean(sView.Cells[cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0]].Value);
                bool hasChuyenNhuongChungKhoan = Convert.ToBoolean(sView.Cells[cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0]].Value);

                bool hasDanhThue2Lan = Convert.ToBoolean(sView.Cells[cellDanhThue2Lan[1], cellDanhThue2Lan[0]].Value);

                // Checking one box clears the other two, so at most one of the three stays checked
                // after a change on any of them. Unchecking a box changes nothing else.
                if ((iRow == cellDanhThue2Lan[1] + 1) && hasDanhThue2Lan)
                {
                    // Table 0 is unlocked when a transfer box was on, because both transfer boxes
                    // are cleared next. Without this, the table would stay locked with no transfer
                    // selected.
                    if (hasChuyenNhuongVonGop || hasChuyenNhuongChungKhoan) LockTable(sView, ToKhaiInfo, false);
                    sView.Cells[cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0]].Value = false;
                    sView.Cells[cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0]].Value = false;
                }
                if ((iRow == cellChuyenNhuongVonGop[1] + 1) && hasChuyenNhuongVonGop)
                {
                    sView.Cells[cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0]].Value = false;
                    sView.Cells[cellDanhThue2Lan[1], cellDanhThue2Lan[0]].Value = false;
                }
                if ((iRow == cellChuyenNhuongChungKhoan[1] + 1) && hasChuyenNhuongChungKhoan)
                {
                    sView.Cells[cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0]].Value = false;
                    sView.Cells[cellDanhThue2Lan[1], cellDanhThue2Lan[0]].Value = false;
                }
                // Any change on one of the three rows calls ThayDoiHinhThucKhaiThay with isDefault
                // true. This overwrites items 12–19 with header data or blanks, then reapplies
                // checkLockUnLockCells with -1, -1 as in AutoBindData_0.
                if (
                    (iRow == cellDanhThue2Lan[1] + 1) ||
                    (iRow == cellChuyenNhuongVonGop[1] + 1) ||
                    (iRow == cellChuyenNhuongChungKhoan[1] + 1)
                    )
                {
                    // Thay đổi hình thức khai thay;
                    ThayDoiHinhThucKhaiThay(sView, PeriodInfo, true);
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                }
                #endregion

                // Chi tiêu 45
                int lastRow = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
                // Items 44 and 45 sit below table 0, so their rows shift by lastRow, the number of
                // rows beyond the first. Example: with 3 table rows, lastRow is 2, the trigger row
                // is cellCt44[1] + 3 (one-based), and item 45 is written at zero-based row
                // cellCt45[1] + 2.
                if (iRow == cellCt44[1] + lastRow + 1)
                {
                    // Thay đổi giá trị cho cell chỉ tiêu 45
                    sView.Cells[cellCt45[1] + lastRow, cellCt45[0]].Value = sView.Cells[cellCt45Formular[1] + lastRow, cellCt45Formular[0]].Value;
                }
                // Chi tiêu 41
                if (iRow >= cellCt37[1]+1 && iRow <= cellCt39[1]+1)
                {
                    // Thay đổi giá trị cho cell chỉ tiêu 41
                    sView.Cells[cellCt41[1], cellCt41[0]].Value = sView.Cells[cellCt41Formular[1], cellCt41Formular[0]].Value;
                }
            }
            catch (Exception Ex)
            {
                // Errors are logged and swallowed, and any writes made before the failure stay in
                // place.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, Ex);
            }
        }
        #endregion

        #region [Tab Du lieu kiem tra bang to khai]
        /// <summary>
        /// Ham nay chua cac func can check du lieu cho to khai truoc khi xuat excel
        /// Neu ham tra ve false thi to khai se khong duoc xuat excel
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            // levelWarning is passed through and only read. The return value does not depend on
            // which cells Validate_0 marks.
            try
            {
                // Hàm validate bên sheet 0 (tờ khai chính)
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);


                // Validate_0 catches its own exceptions, so this point is reached whenever
                // no exception occurs before it.
                return true;
            }
            catch (Exception Ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, Ex);
                // Logs the exception, then rethrows it to the caller.
                throw Ex;
            }
        }
        /// <summary>
        /// Marks both transfer boxes pink with a message, or removes their marks, then colours tab
        /// 0. A transfer box on with no second sheet gives errorMsg2, and on with a second sheet
        /// clears the marks. With none on, a period kind other than "D" gives errorMsg1; kind "D"
        /// with a second sheet gives the E_38 text, and otherwise the marks are cleared.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo ToKhaiInfo_0 = ToKhaiInfo.SheetInfos[0];
                int hasWarning = 0;
                // hasWarning starts at the level stored under key 0, or 0 when the key is missing.
                // This method only ever raises it to 2 and does not write it back into
                // levelWarning.
                levelWarning.TryGetValue(0, out hasWarning);
                // The message texts are read from sheet cells at these positions through
                // HTKKFile.GetMessage.
                string SheetName = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38"));
                string errorMsg1 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_39"));
                string errorMsg2 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_60"));

                bool hasChuyenNhuongVonGop = Convert.ToBoolean(winFpSpread.Sheets[0].Cells[cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0]].Value);
                bool hasChuyenNhuongChungKhoan = Convert.ToBoolean(winFpSpread.Sheets[0].Cells[cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0]].Value);
                // Both boxes always get the same treatment in every branch, so they show the same
                // mark whichever one is checked.
                if (hasChuyenNhuongVonGop || hasChuyenNhuongChungKhoan)
                {
                    if (ToKhaiInfo.SheetInfos[1] == null)// Có chọn ô chuyển nhượng vốn góp, điều này xảy ra khi mở file lên
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0], errorMsg2, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0], errorMsg2, 0);
                        hasWarning = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0], false);
                        HTKKFile.RemoveValidate(sView, cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0], false);
                    }
                }
                else
                {
                    // The period kind here comes from TTinChung.kieuKy, while AutoBindData_0 reads
                    // PeriodInfo.KieuKy.
                    if (TTinChung.kieuKy != "D")
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0], errorMsg1, 0);
                        HTKKFile.SetNodeBackGroundPink(sView, cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0], errorMsg1, 0);
                        hasWarning = 2;
                    }
                    else
                    {
                        // With period kind "D" and no transfer chosen, an existing second sheet is
                        // itself flagged, using the E_38 text held in SheetName.
                        if(ToKhaiInfo.SheetInfos[1] != null)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0], SheetName, 0);
                            HTKKFile.SetNodeBackGroundPink(sView, cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0], SheetName, 0);
                            hasWarning = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0], false);
                            HTKKFile.RemoveValidate(sView, cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0], false);
                        }
                    }
                }
                #region "hiển thị màu cột"
                // Level 2 gives pink, 1 gives yellow, and anything else gives white. Level 1 can
                // only come from the value already in levelWarning, since this method sets only 2.
                if (hasWarning == 2)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (hasWarning == 1)
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                #endregion "end hiển thị màu cột"
            }
            catch (Exception Ex)
            {
                // After a failure the tab colour is left unchanged, and the caller is not told,
                // because the exception is swallowed.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, Ex);
            }
        }
        /// <summary>
        /// Works on sheet 1 and SheetInfos[1], whose Tables must hold at least two entries; if they
        /// don't, the exception is logged before the tab is coloured. Tab 1 is coloured from the
        /// level stored under key 1 of levelWarning, which defaults to 0 (white).
        /// </summary>
        public void Validate_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo ToKhaiInfo_0 = ToKhaiInfo.SheetInfos[1];
                int hasWarning = 0;
                levelWarning.TryGetValue(1, out hasWarning);
                int MaCQT_Col = HTKKFile.ColumnLettersToIndex("E");
                int MaDanhThu_Col = HTKKFile.ColumnLettersToIndex("F");
                int SoThue_Col = HTKKFile.ColumnLettersToIndex("I");
                int NoPhatSinhTrongKy_Col = HTKKFile.ColumnLettersToIndex("J");


                #region Khởi tạo chân cell 
                int[] MaTinh_20 = GeneralFunctions.ArrayCellId("Q_36");
                int[] MaHuyen_20 = GeneralFunctions.ArrayCellId("R_36");
                int[] MaXa_20 = GeneralFunctions.ArrayCellId("S_36");


                int[] MaCQT_23 = GeneralFunctions.ArrayCellId("O_56");
                int[] MaDanhThu_23 = GeneralFunctions.ArrayCellId("P_56");
                int[] SoThue_23 = GeneralFunctions.ArrayCellId("Q_56");

                int[] SoThue_37 = GeneralFunctions.ArrayCellId("U_104");
                int[] SoThue_38 = GeneralFunctions.ArrayCellId("U_105");
                int[] SoThue_39 = GeneralFunctions.ArrayCellId("U_106");
                int[] SoThue_42 = GeneralFunctions.ArrayCellId("U_109");
                int[] SoThue_43 = GeneralFunctions.ArrayCellId("U_110");
                int[] SoThue_44 = GeneralFunctions.ArrayCellId("U_111");

                #endregion
                #region "Khoi tao messages"

                string errorMsg11_20 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_22"));
                string errorMsg12_20 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_13"));
                string errorMsg11_23 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_21"));
                string errorMsg12_23 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_23"));

                string errorMsg13_23 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_27"));

                string errorMsg20 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_32"));
                string errorMsg21 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_33"));
                string errorMsg22 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_34"));
                string errorMsg23 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_35"));
                string errorMsg24 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_36"));
                string errorMsg25 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_37"));
                string errorMsg26 = HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_38"));
                #endregion
                // Bảng 02-1 (Bảng phân bổ số thuế TNCN phải nộp của hoạt động chuyển nhượng vốn theo 03/CNV-TNCN)
                HTKKCMCTableInfo bang02_1 = ToKhaiInfo_0.Tables[0];
                int bang02_1_DataLocationTemplateRowStart = bang02_1.Location.DataLocationTemplateRowStart;
                int bang02_1_row_Count = 0;
                // After the loop, bang02_1_row_Count equals bang02_1.RowsValues.Count; the loop
                // for table 02-2 below works the same way.
                for (int r = 0; r < bang02_1.RowsValues.Count; r++)
                {
                    bang02_1_row_Count++;
                }
                // Bảng 02-2 (Bảng phân bổ số thuế TNCN phải nộp của hoạt động chuyển nhượng chứng khoán theo 03/CNC-TNCN)
                HTKKCMCTableInfo bang02_2 = ToKhaiInfo_0.Tables[1];
                int bang02_2_DataLocationTemplateRowStart = bang02_2.Location.DataLocationTemplateRowStart;
                int bang02_2_row_Count = 0;
                for (int r = 0; r < bang02_2.RowsValues.Count; r++)
                {
                    bang02_2_row_Count++;
                }
                // Only the stored key-1 level decides the colour here; nothing earlier in this
                // method changes hasWarning.
                if (hasWarning == 2)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Pink;
                else if (hasWarning == 1)
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.Yellow;
                else
                    winFpSpread.TabStrip[1].BackColor = System.Drawing.Color.White;

            }
            catch (Exception Ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, Ex);
            }
        }
        #endregion

        #region [Hàm Lock Unlock]
        // Khi check vào ô đánh thuế 2 lần thì col 42, 46 mở và ngược lại 
        public void LockUnlockDanhThue2Lan(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Items 42 and 46 lie below table 0, so lastRow shifts their rows. The extra +1 on row
            // and column passes positions one higher than the zero-based indexes used with
            // sView.Cells.
            HTKKCMCSheetInfo ToKhaiInfo_0 = ToKhaiInfo.SheetInfos[0];
            int lastRow = ToKhaiInfo_0.Tables[0].RowsValues.Count - 1;

            bool isCheckChuyenNhuongVonGop = Convert.ToBoolean(sView.Cells[cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0]].Value);
            bool isCheckChuyenNhuongChungKhoan = Convert.ToBoolean(sView.Cells[cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0]].Value);

            bool isCheckDanhThue2Lan = Convert.ToBoolean(sView.Cells[cellDanhThue2Lan[1], cellDanhThue2Lan[0]].Value);
            // With any of the three boxes on, LockUnLockCol is called with false for both items.
            // With none on, it is called with true, and both items are also set to 0, so no amount
            // remains once no box applies.
            if (isCheckDanhThue2Lan || isCheckChuyenNhuongVonGop || isCheckChuyenNhuongChungKhoan)
            {
                GeneralFunctions.LockUnLockCol(sView, cellCt42[1] + lastRow + 1, cellCt42[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sView, cellCt46[1] + lastRow + 1, cellCt46[0] + 1, false, false);
            }
            else
            {
                GeneralFunctions.LockUnLockCol(sView, cellCt42[1] + lastRow + 1, cellCt42[0] + 1, true, false);
                GeneralFunctions.LockUnLockCol(sView, cellCt46[1] + lastRow + 1, cellCt46[0] + 1, true, false);
                sView.Cells[cellCt42[1] + lastRow, cellCt42[0]].Value = 0;
                sView.Cells[cellCt46[1] + lastRow, cellCt46[0]].Value = 0;
            }
        }
        // Khi check vào ô chuyển nhượng vốn góp thì thay đổi cai thông tin tiếp nhận chuyển nhượng vốn
        public void ThayDoiHinhThucKhaiThay(SheetView sView, HTKKPeriodInfo PeriodInfo, bool isDefault)
        {
            // When isDefault is false, nothing is written, whatever the boxes hold. With a
            // transfer box on, items 12–19 are copied from _HeaderInfo (name, tax code, address,
            // district, province, phone, fax, email); with neither on, they are set to empty
            // strings.
            bool isCheckChuyenNhuongVonGop = Convert.ToBoolean(sView.Cells[cellChuyenNhuongVonGop[1], cellChuyenNhuongVonGop[0]].Value);
            bool isCheckChuyenNhuongChungKhoan = Convert.ToBoolean(sView.Cells[cellChuyenNhuongChungKhoan[1], cellChuyenNhuongChungKhoan[0]].Value);
            if (isCheckChuyenNhuongVonGop || isCheckChuyenNhuongChungKhoan)
            { 
                if(isDefault)
                {
                    // _HeaderInfo must already be set by AutoBindData_0.
                    sView.Cells[cellCt12[1], cellCt12[0]].Value = this._HeaderInfo.tenNNT;
                    sView.Cells[cellCt13[1], cellCt13[0]].Value = this._HeaderInfo.mst;
                    sView.Cells[cellCt14[1], cellCt14[0]].Value = this._HeaderInfo.dchiNNT;
                    sView.Cells[cellCt15[1], cellCt15[0]].Value = this._HeaderInfo.tenHuyenNNT;
                    sView.Cells[cellCt16[1], cellCt16[0]].Value = this._HeaderInfo.tenTinhNNT;
                    sView.Cells[cellCt17[1], cellCt17[0]].Value = this._HeaderInfo.dthoaiNNT;
                    sView.Cells[cellCt18[1], cellCt18[0]].Value = this._HeaderInfo.faxNNT;
                    sView.Cells[cellCt19[1], cellCt19[0]].Value = this._HeaderInfo.emailNNT;
                }
            }
            else
            {
                if (isDefault)
                {
                    sView.Cells[cellCt12[1], cellCt12[0]].Value = "";
                    sView.Cells[cellCt13[1], cellCt13[0]].Value = "";
                    sView.Cells[cellCt14[1], cellCt14[0]].Value = "";
                    sView.Cells[cellCt15[1], cellCt15[0]].Value = "";
                    sView.Cells[cellCt16[1], cellCt16[0]].Value = "";
                    sView.Cells[cellCt17[1], cellCt17[0]].Value = "";
                    sView.Cells[cellCt18[1], cellCt18[0]].Value = "";
                    sView.Cells[cellCt19[1], cellCt19[0]].Value = "";
                }
            }
        }
        #endregion

        #region [Hàm khác]
        /// <summary>
        /// The appendix flag comes from the ToKhaiInfo argument, but the lock check uses
        /// _ToKhaiInfo from AutoBindData_0. They act on the same declaration only when the caller
        /// passes the bound object.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
                // Khóa lại nếu là khai lần đầu
                GeneralFunctions.checkLockUnLockCells(_ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception Ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, Ex);
            }
        }
        /// <summary>
        /// Follows the same steps as ClearData_1, but both steps read _ToKhaiInfo, and actionType
        /// is not read. If AutoBindData_0 has not run, the null dereference is caught and logged.
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[cellTemPhuLuc[1], cellTemPhuLuc[0]].Value = _ToKhaiInfo.SheetInfos[1] != null ? 1 : 0;
                // Khóa lại nếu là khai lần đầu
                GeneralFunctions.checkLockUnLockCells(_ToKhaiInfo, winFpSpread, -1, -1);
            }
            catch (Exception Ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, Ex);
            }
        }
        #endregion



        #region [Hàm Lock table]
        /// <summary>
        /// When locking, resets the first row of table 0 on the main sheet to its default values;
        /// it sets its lock state to isLock. The "stt" column is skipped.
        /// </summary>
        private void LockTable(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, bool isLock)
        {
            try
            {
                // td_TemplateRow is treated as one-based: the first data row is written at
                // td_TemplateRow - 1, and CellTemplate.ColIndex - 1 likewise gives the zero-based
                // column.
                HTKKCMCSheetInfo ToKhaiInfo_0 = ToKhaiInfo.SheetInfos[0];
                int lastRow = ToKhaiInfo_0.Tables[0].RowsValues.Count - 1;
                int td_TemplateRow = ToKhaiInfo_0.Tables[0].Location.DataLocationTemplateRowStart;
                HTKKCMCTableCellInfo cell;
                // Locking with more than one row first removes the extra rows, so only one row
                // receives the defaults. Example: with 3 rows, lastRow is 2, and RemoveDataRows
                // gets sheet 0, row td_TemplateRow - 1 and the count argument 2 (RowsValues.Count
                // - 1).
                if (lastRow > 0 && isLock)
                {

                    // Kiểm tra nếu có nhiều hơn 1 dòng thì xóa đi những dòng đó rồi set default
                    if (ToKhaiInfo_0.Tables[0].RowsValues.Count > 1)
                        GeneralFunctions.RemoveDataRows(sView, 0, (td_TemplateRow - 1), ToKhaiInfo_0.Tables[0].RowsValues.Count - 1, ToKhaiInfo_0);
                    // Gán giá trị default và khóa các ô trong dòng
                    foreach (HTKKCMCTableCellInfo cellTmp in ToKhaiInfo_0.Tables[0].RowsInfo.Cells)
                    {
                        // Only locking sets the defaults. Unlocking keeps the values in the first
                        // row.
                        cell = cellTmp;
                        if (cell.Path == "stt") continue;
                        sView.Cells[td_TemplateRow - 1, cell.CellTemplate.ColIndex - 1].Value = cell.DefaultValue;
                        sView.Cells[td_TemplateRow - 1, cell.CellTemplate.ColIndex - 1].Locked = isLock;
                    }
                }
                else
                {
                    // Gán giá trị default và khóa các ô trong dòng
                    foreach (HTKKCMCTableCellInfo cellTmp in ToKhaiInfo_0.Tables[0].RowsInfo.Cells)
                    {
                        cell = cellTmp;
                        if (cell.Path == "stt") continue;
                        // With a single row, or when unlocking, no rows are removed. Values are
                        // reset only when locking, so unlocking keeps what the user entered in the
                        // first row.
                        if (isLock) sView.Cells[td_TemplateRow - 1, cell.CellTemplate.ColIndex - 1].Value = cell.DefaultValue;
                        sView.Cells[td_TemplateRow - 1, cell.CellTemplate.ColIndex - 1].Locked = isLock;
                    }
                }

            }
            catch (Exception Ex)
            {
                // A failure is logged and swallowed, which can leave the row partly reset or
                // partly locked.
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, Ex);
            }
        }

        #endregion
        #region [Hàm button]
        /// <summary>
        /// idxRow and idxCol are compared with the zero-based field positions directly, unlike the
        /// one-based iRow of CellChange_0. Only the clicked box's own value is passed to LockTable,
        /// so unchecking one transfer box unlocks the table even if the other is still on.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                if(
                     (idxRow == cellChuyenNhuongVonGop[1] && idxCol == cellChuyenNhuongVonGop[0]) ||
                     (idxRow == cellChuyenNhuongChungKhoan[1] && idxCol == cellChuyenNhuongChungKhoan[0])
                    )
                {
                    bool isCheckChuyenNhuongVonGop = TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToBool(sView.Cells[idxRow, idxCol].Value);
                    LockTable(sView, ToKhaiInfo, isCheckChuyenNhuongVonGop);
                }
            }
            catch (Exception Ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, Ex);
                // Unlike most handlers here, this one logs the exception and then rethrows it to
                // the caller.
                throw Ex;
            }
        }
        #endregion
    }
}
