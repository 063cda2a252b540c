/*
 * Drives one sheet of a FarPoint Spread declaration grid: it locks and unlocks row blocks by the
 * code in PeriodInfo.TieuMucHachToanVal, fills or clears address cells, copies values when certain
 * rows are edited, and patches the exported XML. Cell positions are fixed ids that
 * GeneralFunctions.ArrayCellId splits into arrays read as Cells[id[1], id[0]], so index 0 is the
 * column and index 1 the row. AutoBindData_0 sets the starting state through anHienMuc and
 * setTinhXaPhuongTheoNNKD. CellChange_0 reruns the address logic when the row of G_75 is edited.
 * Both methods branch on whether G_75 is empty and on whether the code is "01".
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;

namespace TAX.HTKK.Business
{
    public class PersonalIncomeTaxSheet
    {
        int[] cellCt15 = GeneralFunctions.ArrayCellId("G_75");
        int[] cellCt17TenXa = GeneralFunctions.ArrayCellId("V_87");
        int[] cellCt17MaXa = GeneralFunctions.ArrayCellId("AM_87");
        int[] cellCt18TenTinh = GeneralFunctions.ArrayCellId("G_87");
        int[] cellCt18MaTinh = GeneralFunctions.ArrayCellId("AL_87");
        /// <summary>
        /// Column index of AN; CellChange_0 reads the cell at colCongThuc - 1 in each target row.
        /// </summary>
        int colCongThuc = HTKKFile.ColumnLettersToIndex("AN");
        /// <summary>
        /// These form pairs (U_129 to U_130, U_137 to U_138, U_145 to U_146, U_153 to U_154): an
        /// edit on the first row of a pair refreshes the second cell from the colCongThuc - 1
        /// column.
        /// </summary>
        int[] cellCt31 = GeneralFunctions.ArrayCellId("U_129");
        int[] cellCt32 = GeneralFunctions.ArrayCellId("U_130");
        int[] cellCt35 = GeneralFunctions.ArrayCellId("U_137");
        int[] cellCt36 = GeneralFunctions.ArrayCellId("U_138");
        int[] cellCt39 = GeneralFunctions.ArrayCellId("U_145");
        int[] cellCt40 = GeneralFunctions.ArrayCellId("U_146");
        int[] cellCt43 = GeneralFunctions.ArrayCellId("U_153");
        int[] cellCt44 = GeneralFunctions.ArrayCellId("U_154");

        /// <summary>
        /// Output cells: AL_20 and AM_20 are set by AutoBindData_0, and the four row-31 cells
        /// receive PeriodInfo.TenTinh, TenXa, MaTinh and MaXa from setTinhXaPhuongTheoNNKD.
        /// </summary>
        int[] cellTenLoaiTN = GeneralFunctions.ArrayCellId("AL_20");
        int[] cellMaLoaiTN = GeneralFunctions.ArrayCellId("AM_20");
        int[] cellTenTinh_NNT = GeneralFunctions.ArrayCellId("AL_31");
        int[] cellTenXa_NNT = GeneralFunctions.ArrayCellId("AM_31");
        int[] cellMaTinh_NNT = GeneralFunctions.ArrayCellId("AN_31");
        int[] cellMaXa_NNT = GeneralFunctions.ArrayCellId("AO_31");

        //TAB Ke khai
        public void AutoBindData_0(FarPoint.Win.Spread.SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            // Any exception is logged and swallowed, so a failure part way leaves the sheet partly
            // bound.
            try
            {
                //Khoa UnLock theo tieu muc hach toan
                String sTieuMuc = PeriodInfo.TieuMucHachToanVal;
                // anHienMuc receives TieuMucHachToanVal, not NganhNgheKinhDoanh, as its
                // nganhNgheKD code.
                anHienMuc(sView, PeriodInfo, ToKhaiInfo.SheetInfos[0], sTieuMuc);
                sView.Cells[cellTenLoaiTN[1], cellTenLoaiTN[0]].Text = PeriodInfo.NganhNgheKinhDoanh;
                sView.Cells[cellMaLoaiTN[1], cellMaLoaiTN[0]].Text = sTieuMuc;

                //set Tinh Xa Phuong theo chi tieu 15
                string ctText = sView.Cells[cellCt15[1], cellCt15[0]].Text;
                // Empty G_75 fills the row-31 cells (only for code "01") and unlocks row 87;
                // filled G_75 clears them and locks row 87. Start and end both come from row-87
                // ids, so the range is that single row.
                if (string.IsNullOrEmpty(ctText))
                {
                    setTinhXaPhuongTheoNNKD(sView, PeriodInfo, PeriodInfo.TieuMucHachToanVal, true);
                    //unlock 17,18 TinhXaPhuong theo ct15
                    GeneralFunctions.lockUnlockMultiCellsStatic(sView, ToKhaiInfo.SheetInfos[0], cellCt18TenTinh[1] + 1, cellCt17TenXa[1] + 1, false, false);
                }
                else
                {
                    setTinhXaPhuongTheoNNKD(sView, PeriodInfo, PeriodInfo.TieuMucHachToanVal, false);
                    //lock 17,18 TinhXaPhuong theo ct15
                    GeneralFunctions.lockUnlockMultiCellsStatic(sView, ToKhaiInfo.SheetInfos[0], cellCt18TenTinh[1] + 1, cellCt17TenXa[1] + 1, true, false);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// iRow is compared with a cell id's row plus one, so it counts one higher than the ids'
        /// row index. Exceptions are logged and swallowed.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Ghi dulieu nguoi dung nhap vao ket qua
                var winSView = winFpSpread.Sheets[0];
                // Example: an edit on U_129's row copies the value at (row of U_130, colCongThuc -
                // 1) into U_130; the other three pairs work the same way.
                if (iRow == cellCt31[1] + 1)
                {
                    winSView.Cells[cellCt32[1], cellCt32[0]].Value = winSView.Cells[cellCt32[1], colCongThuc - 1].Value;
                }
                if (iRow == cellCt35[1] + 1)
                {
                    winSView.Cells[cellCt36[1], cellCt36[0]].Value = winSView.Cells[cellCt36[1], colCongThuc - 1].Value;
                }
                if (iRow == cellCt39[1] + 1)
                {
                    winSView.Cells[cellCt40[1], cellCt40[0]].Value = winSView.Cells[cellCt40[1], colCongThuc - 1].Value;
                }
                if (iRow == cellCt43[1] + 1)
                {
                    winSView.Cells[cellCt44[1], cellCt44[0]].Value = winSView.Cells[cellCt44[1], colCongThuc - 1].Value;
                }

                string ctText = winSView.Cells[cellCt15[1], cellCt15[0]].Text;
                if (iRow == cellCt15[1] + 1)
                {
                    // Emptied G_75 unlocks row 87 without clearing it, so text written there
                    // earlier stays. Filled G_75 clears the row-31 cells and, for code "01" only,
                    // copies PeriodInfo's address into row 87 and locks it; for other codes row
                    // 87's lock state is left as it was.
                    if (string.IsNullOrEmpty(ctText))
                    {
                        setTinhXaPhuongTheoNNKD(winSView, PeriodInfo, PeriodInfo.TieuMucHachToanVal, true);
                        setTinhXaPhuong17_18Theo15(winSView, ToKhaiInfo.SheetInfos[0], PeriodInfo, false, false);
                    }
                    else
                    {
                        setTinhXaPhuongTheoNNKD(winSView, PeriodInfo, PeriodInfo.TieuMucHachToanVal, false);
                        if(PeriodInfo.TieuMucHachToanVal=="01")//Kinh doanh - set 15 vao 17,18
                            setTinhXaPhuong17_18Theo15(winSView, ToKhaiInfo.SheetInfos[0], PeriodInfo, true, true);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns true for any input, so this check never blocks the declaration; the catch only
        /// logs and rethrows.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Makes one block within rows 109–163 editable and locks the rest, chosen by nganhNgheKD.
        /// Whole-row ranges pass literal row numbers to lockUnlockMultiCellsStatic, while single
        /// cells go through LockUnLockCol with their row and column ids plus one.
        /// </summary>
        public void anHienMuc(SheetView sView, HTKKPeriodInfo PeriodInfo, HTKKCMCSheetInfo sInfo, String nganhNgheKD)
        {
	        int int109 = 109;//Kinh doanh
	        int int115 = 115;
	        int int121 = 121;
	        int int123 = 123;
	        int int129 = 129;
	        int int131 = 131;
	        int int137 = 137;
	        int int139 = 139;
	        int int145 = 145;
	        int int147 = 147;
	        int int153 = 153;
	        int int155 = 155;
	        int int161 = 161;
	        int int163 = 163;
	        int[] cellMaTieuMuc = GeneralFunctions.ArrayCellId("U_109");
	        int[] cellTenTieuMuc = GeneralFunctions.ArrayCellId("C_111");
	        int[] cellThueGTGT = GeneralFunctions.ArrayCellId("U_113");
	        int[] cellKQNghe = GeneralFunctions.ArrayCellId("C_115");
	        int[] cellKQLai = GeneralFunctions.ArrayCellId("U_121");
	        int[] cellLaiDenNgay = GeneralFunctions.ArrayCellId("U_123");
	        int[] cellCol161 = GeneralFunctions.ArrayCellId("U_161");
	        int[] cellCol163 = GeneralFunctions.ArrayCellId("U_163");
 
            
	        // "01" unlocks U_109, C_111, U_113 and C_115 and locks rows 121–163; "02" unlocks
	        // U_121 and U_123 and locks 109–115 and 129–163.
	        if (nganhNgheKD == "01") {
		        GeneralFunctions.LockUnLockCol(sView, cellMaTieuMuc[1] + 1, cellMaTieuMuc[0] + 1, false, false);
		        GeneralFunctions.LockUnLockCol(sView, cellThueGTGT[1] + 1, cellThueGTGT[0] + 1, false, false);
		        GeneralFunctions.LockUnLockCol(sView, cellTenTieuMuc[1] + 1, cellTenTieuMuc[0] + 1, false, false);
		        GeneralFunctions.LockUnLockCol(sView, cellKQNghe[1] + 1, cellKQNghe[0] + 1, false, false);
		 
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, int121,int163,true,true); 
	        } else if (nganhNgheKD == "02") {
		        GeneralFunctions.LockUnLockCol(sView, cellKQLai[1] + 1, cellKQLai[0] + 1, false, false);
		        GeneralFunctions.LockUnLockCol(sView, cellLaiDenNgay[1] + 1, cellLaiDenNgay[0] + 1, false, false);
		     
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, int109, int115, true, true); 
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, int129, int163, true, true); 
	        } else if (nganhNgheKD == "03") {
                // Codes "03" to "06" share one pattern: unlock the code's own block (129–131,
                // 137–139, 145–147, 153–155), lock from 109 through the end of the previous block,
                // and lock from the next block to 163. Example for "04": unlock 137–139, lock
                // 109–131 and 145–163.
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, int129, int131, false, false); 
		        GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, int109, int123, true, true); 
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, int137, int163, true, true); 
	        } else if (nganhNgheKD == "04") {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, int137, int139, false, false); 
		        GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, int109, int131, true, true); 
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, int145, int163, true, true); 
	        } else if (nganhNgheKD == "05") {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, int145, int147, false, false); 
		        GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, int109, int139, true, true); 
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, int153, int163, true, true); 
	        } else if (nganhNgheKD == "06") {
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, int153, int155, false, false); 
		        GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, int109, int147, true, true); 
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, int161, int163, true, true); 
	        } else { //Khac
		        GeneralFunctions.LockUnLockCol(sView, cellCol161[1] + 1, cellCol161[0] + 1, false, false);
		        GeneralFunctions.LockUnLockCol(sView, cellCol163[1] + 1, cellCol163[0] + 1, false, false);
		     
                GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, int109, int155, true, true); 
	        }
        }

        /// <summary>
        /// Only code "01" with setTinhXa true copies PeriodInfo.TenTinh, TenXa, MaTinh and MaXa
        /// into AL_31..AO_31. Every other combination blanks all four; for example, code "02" with
        /// true still clears them.
        /// </summary>
        public void setTinhXaPhuongTheoNNKD(SheetView sView, HTKKPeriodInfo PeriodInfo, string nganhNgheKD, bool setTinhXa)
        {
            //Ke khai kinh doanh (01)
            if (nganhNgheKD == "01" && setTinhXa)
            {
                //noi nha o cua NNT
                sView.Cells[cellTenTinh_NNT[1], cellTenTinh_NNT[0]].Text = PeriodInfo.TenTinh;
                sView.Cells[cellTenXa_NNT[1], cellTenXa_NNT[0]].Text = PeriodInfo.TenXa;
                sView.Cells[cellMaTinh_NNT[1], cellMaTinh_NNT[0]].Text = PeriodInfo.MaTinh;
                sView.Cells[cellMaXa_NNT[1], cellMaXa_NNT[0]].Text = PeriodInfo.MaXa;
            }
            else
            {
                //noi nha o cua NNT
                sView.Cells[cellTenTinh_NNT[1], cellTenTinh_NNT[0]].Text = "";
                sView.Cells[cellTenXa_NNT[1], cellTenXa_NNT[0]].Text = "";
                sView.Cells[cellMaTinh_NNT[1], cellMaTinh_NNT[0]].Text = "";
                sView.Cells[cellMaXa_NNT[1], cellMaXa_NNT[0]].Text = "";
            }
        }

        /// <summary>
        /// Writes TenTinh and MaTinh into G_87 and AL_87, and TenXa and MaXa into V_87 and AM_87,
        /// only when setTinhXa is true. isLock is always applied to row 87, so callers can change
        /// the lock without touching the text.
        /// </summary>
        public void setTinhXaPhuong17_18Theo15(FarPoint.Win.Spread.SheetView sView, HTKKCMCSheetInfo sInfo, HTKKPeriodInfo PeriodInfo, bool setTinhXa, bool isLock)
        {
            if (setTinhXa)
            {
                //noi hoat dong kinh doanh theo chi tieu 15
                sView.Cells[cellCt18TenTinh[1], cellCt18TenTinh[0]].Text = PeriodInfo.TenTinh;
                sView.Cells[cellCt18MaTinh[1], cellCt18MaTinh[0]].Text = PeriodInfo.MaTinh;
                sView.Cells[cellCt17TenXa[1], cellCt17TenXa[0]].Text = PeriodInfo.TenXa;
                sView.Cells[cellCt17MaXa[1], cellCt17MaXa[0]].Text = PeriodInfo.MaXa;
            }

            GeneralFunctions.lockUnlockMultiCellsStatic(sView, sInfo, cellCt18TenTinh[1] + 1, cellCt17TenXa[1] + 1, isLock, false);
        }

        /// <summary>
        /// Copies the trimmed NNT/mst text into CTieuTKhaiChinh/mst_cu. A missing or empty source
        /// returns with no change, and a missing mst_cu node is skipped. Whitespace-only text
        /// passes the empty check and writes an empty string. Errors are logged and then rethrown
        /// to the caller.
        /// </summary>
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode node = xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/mst");
                if (node == null || string.IsNullOrEmpty(node.InnerText)) return;
                string mst = node.InnerText.Trim();
                XmlNode node1 = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/mst_cu");
                if (node1 != null)
                {
                    node1.InnerText = mst;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
