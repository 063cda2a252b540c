/*
 * Runs one sheet of a tax declaration held in a FarPoint spreadsheet. AutoBindData_0 writes the
 * period's month count, a default for ct26 and four TTinChung text cells, then uses the boolean
 * cell C_67 to decide which of two column R input sections Lock leaves editable. ButtonClick_0
 * keeps C_67 and C_69 from both being true, clearing and relocking rows through Lock, and
 * CellChange_0 rebuilds the ct32 formula from ct31 after edits in column R. On XML export,
 * ExportXML_0 must run before ExportXML_1 and ExportXML_2, because the mst field it sets is what
 * they copy into the headers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using System.Xml;
using TAX.HTKK.Business;
using FarPoint.Win.Spread;
using System.Reflection;
using FarPoint.Win.Spread.CellType;
using System.Drawing;

namespace TAX.HTKK.Business
{
    public class PersonalIncomeTaxForm02
    {
        private bool iflag = false;
        public bool IFlag()
        {
            return iflag;
        }
        #region Khai báo biến
        /// <summary>
        /// Filled by ExportXML_0 with the old tax code from mst_cu; the header setters only
        /// write it when it is non-empty, so they must run after ExportXML_0.
        /// </summary>
        private string mst = "";
        /// <summary>
        /// Year of the period, parsed from PeriodInfo.Nam by AutoBindData_0.
        /// </summary>
        private int namKK = 0;
        #endregion

        #region Khai báo CELL DEFAULT
        /// <summary>
        /// Cell that holds the number of months in the period, written by AutoBindData_0.
        /// </summary>
        private int[] cellTemSoThang = GeneralFunctions.ArrayCellId("AD_78");
        /// <summary>
        /// Cells that AutoBindData_0 overwrites on every call with the TTinChung fields tenTinhNNT,
        /// maTinhNNT, tenXaPhuongNNT and maXaPhuongNNT.
        /// </summary>
        private int[] cellTinh = GeneralFunctions.ArrayCellId("I_21");
        private int[] cellMaTinh = GeneralFunctions.ArrayCellId("AK_21");
        private int[] cellXa = GeneralFunctions.ArrayCellId("I_25");
        private int[] cellMaXa = GeneralFunctions.ArrayCellId("AK_25");
        #endregion


        /// <summary>
        /// Vung modify
        /// </summary>
        #region Khai báo cell
        private static string cellId_MucI = "C_67";
        private static string cellId_MucII = "C_69";
        private static string cellId_ct26 = "R_84";
        private static string cellId_ct31 = "R_89";
        private static string cellId_ct32 = "R_90";
        #endregion

        #region Khai báo CellId Array
        /// <summary>
        /// Each getter parses its id string again on every access; index 1 of the result is used as
        /// the row and index 0 as the column in Cells[row, col].
        /// </summary>
        private static int[] CellId_MucI
        {
            get { return GeneralFunctions.ArrayCellId(cellId_MucI); }
        }
        private static int[] CellId_MucII
        {
            get { return GeneralFunctions.ArrayCellId(cellId_MucII); }
        }
        private static int[] CellId_ct26
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct26); }
        }
        private static int[] CellId_ct22
        {
            get { return GeneralFunctions.ArrayCellId("R_80"); }
        }
        private static int[] CellId_ct31
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct31); }
        }
        private static int[] CellId_ct32
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct32); }
        }
        #endregion
        /// <summary>
        /// Hàm tự động hiển thị dữ liệu (khi mở file hoặc nhập dữ liệu )
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                // GetFirstNumber takes the number before the first '/', so a TuThang of "04/..."
                // and a DenThang of "06/..." give 4 and 6, and the month count below is 6 - 4 + 1
                // = 3. If either one cannot be parsed, the count falls back to 1.
                Nullable<int> iTuThang = GetFirstNumber(PeriodInfo.TuThang);
                Nullable<int> iDenThang = GetFirstNumber(PeriodInfo.DenThang);
                string sQuy = PeriodInfo.Quy;
                string sNam = PeriodInfo.Nam;
                HTKKCMCSheetInfo info = ToKhaiInfo.SheetInfos[0];
                this.namKK = sNam.ToString().ConvertToInt(0);
                sView.Cells[cellTemSoThang[1], cellTemSoThang[0]].Value = (iDenThang != null && iTuThang != null) ? ((iDenThang - iTuThang) + 1) : 1;

                // Defaults are applied only when the sheet was not read from a data file, so
                // values loaded from a saved declaration are not overwritten.
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile == false)
                {
                    if (PeriodInfo.KieuKy == "Q")
                    {
                        string sKyHan = sView.Cells[CellId_ct26[1], CellId_ct26[0]].Text;
                        // ct26 gets a default only while it is empty or "0", which keeps a value
                        // the user has typed. For 3 months the default is 3 * 15,500,000 =
                        // 46,500,000.
                        if (iTuThang != null && iDenThang != null 
                            &&(string.IsNullOrEmpty(sKyHan) || sKyHan.Equals("0")))
                        {
                            sView.Cells[cellTemSoThang[1], cellTemSoThang[0]].Value = (iDenThang - iTuThang) + 1;
                            sView.Cells[CellId_ct26[1], CellId_ct26[0]].Value = ((iDenThang - iTuThang) + 1) * 15500000;
                        }
                    }
                    // The ct26 and ct25 static cells both take their default from the ct26 cell's
                    // current value. First throws when no static cell has the path; the catch then
                    // logs it and the remaining writes in this method are skipped.
                    var i26 = sheetInfo.StaticCells.Where(c => c.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanCuTru/ct26").First();
                    if (i26 != null)
                    {
                        i26.DefaultValue = sView.Cells[CellId_ct26[1], CellId_ct26[0]].Value.ToStringOrDefault("");
                    }
                    var i25 = sheetInfo.StaticCells.Where(c => c.Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/CaNhanCuTru/ct25").First();
                    if (i25 != null)
                    {
                        i25.DefaultValue = sView.Cells[CellId_ct26[1], CellId_ct26[0]].Value.ToStringOrDefault(""); ;
                    }
                }
                bool isLockI = Convert.ToBoolean(sView.Cells[CellId_MucI[1], CellId_MucI[0]].Value);
                Lock(sView, !isLockI, isLockI);
                sView.Cells[cellTinh[1], cellTinh[0]].Text = TTinChung.tenTinhNNT;
                sView.Cells[cellMaTinh[1], cellMaTinh[0]].Text = TTinChung.maTinhNNT;
                sView.Cells[cellXa[1], cellXa[0]].Text = TTinChung.tenXaPhuongNNT;
                sView.Cells[cellMaXa[1], cellMaXa[0]].Text = TTinChung.maXaPhuongNNT;
            }
            catch (Exception ex)
            {
                // Errors here are only logged, unlike in the export and button handlers, which log
                // and then rethrow.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Xử lý khi cell có sự thay đổi giá trị
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Int64 iRow, Int64 iCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex == 0)
                {

                    int clwc = HTKKFile.ColumnLettersToIndex("R");
                    SheetView sView = winFpSpread.Sheets[0];
                    HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                    // iCol is compared with the unadjusted column R index, which is one more than
                    // the index Lock uses. Only edits in column R with iRow from 78 to 95 rebuild
                    // ct32.
                    if (clwc == iCol && (iRow >= 78 && iRow <= 95))
                    {
                        // The sheet is recalculated first so that the ct31 value read below
                        // already reflects formulas that depend on the edited cell.
                        winFpSpread.Sheets[0].RecalculateAll();

                        Nullable<int> iTuThang = GetFirstNumber(PeriodInfo.TuThang);
                        Nullable<int> iDenThang = GetFirstNumber(PeriodInfo.DenThang);
                        // If either month is null, iSoThang is null and sothang.Value in
                        // GetFormula32 throws; the catch logs it and ct32 keeps its previous
                        // formula.
                        Nullable<int> iSoThang = (iDenThang - iTuThang) + 1;
                        double ct31 = Convert.ToDouble(winFpSpread.Sheets[0].Cells[CellId_ct31[1], CellId_ct31[0]].Value);
                        winFpSpread.Sheets[0].Cells[CellId_ct32[1], CellId_ct32[0]].Formula = GetFormula32(ct31, iSoThang);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #region Hàm kiểm tra hợp lệ dũ liệu

        /// <summary>
        /// Hàm kiểm tra dữ liệu trước khi đưa ra tờ khai XML 
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        /// <returns></returns>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            bool result = true;
            int levelNotSheetI = 0;
            // A missing key leaves levelNotSheetI at 0, so tab 0 turns white.
            levelWarning.TryGetValue(0, out levelNotSheetI);

            SheetView sView = winFpSpread.Sheets[0];
            if (levelNotSheetI == 2)
                sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
            else if (levelNotSheetI == 1)
                sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
            else
                sView.FpSpread.TabStrip[0].BackColor = Color.White;

            // Always returns true; this method only colours tab 0.
            return result;
        }

        #endregion

        #region Hàm dùng chung
        /// <summary>
        /// Hàm lấy con số đầu tiên nằm trong chuỗi;
        /// </summary>
        /// <param name="strInput"></param>
        /// <returns></returns>
        private Nullable<int> GetFirstNumber(string strInput)
        {
            try
            {
                if (string.IsNullOrEmpty(strInput))
                    return null;
                // For "07/2023" this parses "07" and returns 7. Input with no '/' makes IndexOf
                // return -1, and Substring then throws; non-numeric text makes Int32.Parse throw.
                // In both cases the catch logs the error and returns null.
                string strText = strInput.Substring(0, strInput.IndexOf('/'));
                Nullable<int> iNumber = Int32.Parse(strText);
                return iNumber;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }

        }
        /// <summary>
        /// Hàm khóa dữ liệu/Nhập dữ liệu
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="isLockI"></param>
        /// <param name="isLockII"></param>
        private void Lock(SheetView sView, bool isLockI = false, bool isLockII = false, bool isClearData = false)
        {
            string colorLock = "#e8f5ff";
            string colorNoLock = "#FFFFFF";
            // Row numbers are 1-based sheet rows of the column R input cells in each section. Each
            // one is reduced by 1 for the 0-based Cells indexer.
            int[] lockI = { 78, 79, 81, 82, 85, 86, 87, 88, 92 };
            int[] lockII = { 96, 98, 99, 103 };

            // Column R as used by Cells[], which is one less than the index compared against iCol
            // in CellChange_0.
            int clwc = HTKKFile.ColumnLettersToIndex("R") - 1;
            int sorviTri = 0;
            foreach (int viTri in lockI)
            {
                sorviTri = viTri;
                sView.Cells[sorviTri - 1, clwc].Locked = isLockI;
                if (isClearData) sView.Cells[sorviTri - 1, clwc].Value = 0;
                sView.Cells[sorviTri - 1, clwc].BackColor = isLockI ? ColorTranslator.FromHtml(colorLock) : ColorTranslator.FromHtml(colorNoLock);
            }

            if (isLockI)
            {
                sView.Cells[CellId_ct26[1], CellId_ct26[0]].Value = 0;
                sView.Cells[CellId_ct32[1], CellId_ct32[0]].ResetFormula();
                sView.Cells[CellId_ct32[1], CellId_ct32[0]].Value = 0;
                sView.Cells[99, clwc].Value = 20;
            }

            foreach (int viTri in lockII)
            {
                sorviTri = viTri;
                sView.Cells[sorviTri - 1, clwc].Locked = isLockII;
                // With isClearData, every listed row is zeroed whether or not it ends up locked,
                // so both sections are cleared when a button changes the mode.
                if (isClearData) sView.Cells[sorviTri - 1, clwc].Value = 0;
                sView.Cells[sorviTri - 1, clwc].BackColor = isLockII ? ColorTranslator.FromHtml(colorLock) : ColorTranslator.FromHtml(colorNoLock);
            }
            if (isLockII)
            {
                sView.Cells[99, clwc].Value = 0;
            }

        }

        /// <summary>
        /// Hàm công thức chỉ tiêu 32
        /// </summary>
        /// <param name="valueCT31"></param>
        /// <param name="sothang"></param>
        /// <returns></returns>
        private string GetFormula32(double valueCT31, Nullable<int> sothang)
        {
            string result = "0";
            var kp = (double)1000000;
            // The bracket is chosen from the monthly average, not from the total. For example,
            // ct31 = 45,000,000 over 3 months gives an average of 15,000,000, which falls in the
            // second bracket.
            double tong = (double)valueCT31 / sothang.Value;

            // This text, for example "45000000/3", replaces R89 in the bracket formula, so the
            // formula holds the average as a literal rather than a reference to the ct31 cell.
            string value = valueCT31.ToString() + "/" + sothang.ToString();

            if (tong <= 10 * kp)
            {
                result = "R89*5%";
            }
            else if (tong > 10 * kp && tong <= 30 * kp)
            {
                result = "10000000*5% + (R89-10000000)*10%";
            }
            else if (tong > 30 * kp && tong <= 60 * kp)
            {
                result = "10000000*5% + 20000000*10% + (R89-30000000)*20%";
            }
            else if (tong > 60 * kp && tong <= 100 * kp)
            {
                result = "10000000*5% + 20000000*10% + 30000000*20% + (R89-60000000)*30%";
            }
            else
            {
                result = "10000000*5% + 20000000*10% + 30000000*20% + 40000000*30% + (R89-100000000)*35%";
            }

            // Continuing the example: (10000000*5% + (45000000/3 - 10000000)*10%) * 3 = (500,000 +
            // 500,000) * 3, so ROUND gives 3,000,000.
            return "ROUND((" + result.Replace("R89", value) + ")*" + sothang.ToString() + ",0)";
        }
        #endregion

        #region Hàm dùng cho xuất XML
        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // Example: NNT/mst "A" and mst_cu "B" end with mst_cu rewritten to "A" and
                // this.mst set to "B", which ExportXML_1 and ExportXML_2 then put into Header/mst.
                XmlNode node_ravi3 = xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/mst");
                // On this early return, mst keeps whatever value an earlier call on the same
                // instance left in it.
                if (node_ravi3 == null || string.IsNullOrEmpty(node_ravi3.InnerText)) return;
                var mstNew = node_ravi3.InnerText.Trim();
                XmlNode nodemst01_row3 = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/mst_cu");
                // A declaration without mst_cu keeps its current code.
                var mstCu = nodemst01_row3 != null ? nodemst01_row3.InnerText.Trim() : mstNew;
                this.mst = mstCu;
                if (nodemst01_row3 != null)
                {
                    nodemst01_row3.InnerText = mstNew;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void ExportXML_1(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode node_soratohc = xmlNode.SelectSingleNode("Header/mst");
                // The header takes the stored code only when it is non-empty; otherwise the header
                // keeps its own mst.
                if (node_soratohc != null && !string.IsNullOrEmpty(this.mst))
                {
                    node_soratohc.InnerText = this.mst;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        public void ExportXML_2(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // This repeats ExportXML_1 for the node passed to this call, so both headers end
                // with the same code.
                XmlNode nodeMst2 = xmlNode.SelectSingleNode("Header/mst");
                if (nodeMst2 != null && !string.IsNullOrEmpty(this.mst))
                {
                    nodeMst2.InnerText = this.mst;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        public void EnterCell_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Int64 iRow, Int64 iCol)
        {

        }

        /// <summary>
        /// Xử lý Nhấn Button;
        /// </summary>
        /// <param name="idxRow"></param>
        /// <param name="idxCol"></param>
        public void ButtonClick_0(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                // Only sheet 0 is handled; a click is matched against the exact row and column of
                // C_67 or C_69.
                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    SheetView sView = winFpSpread.Sheets[0];
                    if (idxRow == CellId_MucI[1] && idxCol == CellId_MucI[0])
                    {
                        bool isLockI = Convert.ToBoolean(sView.Cells[CellId_MucI[1], CellId_MucI[0]].Value);
                        // Nothing happens when C_67 becomes false; the sections keep their current
                        // lock state.
                        if (isLockI)
                        {
                            Lock(sView, !isLockI, isLockI, true);
                            
                            sView.Cells[CellId_MucII[1], CellId_MucII[0]].Value = false;
                            Nullable<int> iTuThang = GetFirstNumber(PeriodInfo.TuThang);
                            Nullable<int> iDenThang = GetFirstNumber(PeriodInfo.DenThang);
                            // Mac dinh cua gia tang tru: 1 Thang : 15.500.000;
                            sView.Cells[CellId_ct26[1], CellId_ct26[0]].Value = ((iDenThang - iTuThang) + 1) * 15500000;
                        }
                        return;
                    }
                    if (idxRow == CellId_MucII[1] && idxCol == CellId_MucII[0])
                    {
                        bool isLockII = Convert.ToBoolean(sView.Cells[CellId_MucII[1], CellId_MucII[0]].Value);
                        if (isLockII)
                        {
                            Lock(sView, isLockII, !isLockII, true);
                            sView.Cells[CellId_MucI[1], CellId_MucI[0]].Value = false;                          
                        }
                        return;
                    }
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
