/*
 * Fills defaults and address fields into the first sheet of a tax declaration grid, keeps a
 * computed formula cell in step with edits, checks one tax code cell and adjusts tax code nodes on
 * XML export. AutoBindData_0 stores the declaration year in namKK, and both the ct23 default and
 * the bands in GetFormula29 switch to another schedule from 2026. CellChange_0 rebuilds the ct29
 * formula from ct28 when column R rows 75 to 82 change. ExportXML_0 swaps the current and previous
 * tax codes in the body and keeps one in mst, which ExportXML_1 and ExportXML_2 copy into the
 * header.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class PitForm02Circular80Revised
    {
        bool iflag;
        public bool IFlag()
        {
            return iflag;
        }
        /// <summary>
        /// Empty until ExportXML_0 finds a non-empty current code; it then holds the code that ends
        /// up in the body's mst node.
        /// </summary>
        String mst = "";
        /// <summary>
        /// Year of the declaration, set in AutoBindData_0. GetFormula29 reads it, so binding must
        /// run before any cell-change recalculation. Until then it stays 0, which selects the older
        /// schedule.
        /// </summary>
        int namKK = 0;
        static String cellId_ct23 = "R_78";
        static String cellId_ct28 = "R_83";
        static String cellId_ct29 = "R_84";
        /// <summary>
        /// Each access parses the address again; element 1 is used as the row index and element 0
        /// as the column index, as for the cells below.
        /// </summary>
        static int[] CellId_ct23
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct23); }
        }
        static int[] CellId_ct28
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct28); }
        }
        static int[] CellId_ct29
        {
            get { return GeneralFunctions.ArrayCellId(cellId_ct29); }
        }
        int[] cellTemSoThang = GeneralFunctions.ArrayCellId("AD_78");
        /// <summary>
        /// Province and ward name and code cells, refilled from TTinChung on every bind.
        /// </summary>
        int[] cellTinh = GeneralFunctions.ArrayCellId("I_18");
        int[] cellMaTinh = GeneralFunctions.ArrayCellId("AK_18");
        int[] cellXa = GeneralFunctions.ArrayCellId("I_22");
        int[] cellMaXa = GeneralFunctions.ArrayCellId("AK_22");

        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                int? tuThang = GetFirstNumber(PeriodInfo.TuThang);
                int? denThang = GetFirstNumber(PeriodInfo.DenThang);
                string quy = PeriodInfo.Quy;
                string nam = PeriodInfo.Nam;
                // Set before the ct23 defaults below because they depend on it; 0 is passed as the
                // fallback.
                namKK = ConvertHelpers.ConvertToInt(nam, 0);
                // "01/2024" to "03/2024" gives 3; a missing or malformed month gives 1.
                sView.Cells[cellTemSoThang[1], cellTemSoThang[0]].Value = (denThang != null && tuThang != null) ? denThang - tuThang + 1 : 1;
                // Defaults apply only when the declaration is not loaded from a data file.
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile == false)
                {
                    if (PeriodInfo.KieuKy == "Q")
                    {
                        string ct23 = sView.Cells[CellId_ct23[1], CellId_ct23[0]].Text;
                        // A non-zero ct23 is kept; an empty or "0" cell gets months times 15500000
                        // from 2026 on, otherwise months times 11000000, so 3 months in 2026 give
                        // 46500000.
                        if (tuThang != null && denThang != null && (string.IsNullOrEmpty(ct23) || ct23.Equals("0")))
                        {
                            sView.Cells[cellTemSoThang[1], cellTemSoThang[0]].Value = denThang - tuThang + 1;
                            if (namKK >= 2026)
                            {
                                sView.Cells[CellId_ct23[1], CellId_ct23[0]].Value = (denThang - tuThang + 1) * 15500000;
                            }
                            else
                            {
                                sView.Cells[CellId_ct23[1], CellId_ct23[0]].Value = (denThang - tuThang + 1) * 11000000;
                            }
                        }
                    }
                    else
                    {
                        // Any non-quarter kind counts as one month and overwrites ct23 whatever it
                        // holds.
                        sView.Cells[cellTemSoThang[1], cellTemSoThang[0]].Value = 1;
                        if (namKK >= 2026)
                        {
                            sView.Cells[CellId_ct23[1], CellId_ct23[0]].Value = 15500000;
                        }
                        else
                        {
                            sView.Cells[CellId_ct23[1], CellId_ct23[0]].Value = 11000000;
                        }
                    }

                }

                // Runs whether or not the declaration came from a file, so these four cells always
                // follow TTinChung; an exception earlier in the method skips them.
                sView.Cells[cellTinh[1], cellTinh[0]].Text = TTinChung.tenTinhNNT;
                sView.Cells[cellMaTinh[1], cellMaTinh[0]].Text = TTinChung.maTinhNNT;
                sView.Cells[cellXa[1], cellXa[0]].Text = TTinChung.tenXaPhuongNNT;
                sView.Cells[cellMaXa[1], cellMaXa[0]].Text = TTinChung.maXaPhuongNNT;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
   , long iRow, long iCol)
        {
            try
            {
                if (winFpSpread.ActiveSheetIndex != 0)
                    return;
                int colID = HTKKFile.ColumnLettersToIndex("R");
                // Only edits in column R rows 75 to 82 of the first sheet rebuild ct29;
                // recalculating first lets any formula in ct28 reflect the edit.
                if (colID == iCol && iRow >= 75L && iRow <= 82L)
                {
                    winFpSpread.Sheets[0].RecalculateAll();
                    int? tuThang = GetFirstNumber(PeriodInfo.TuThang);
                    int? denThang = GetFirstNumber(PeriodInfo.DenThang);
                    // Null when either month is missing and the kind is not "M"; GetFormula29 then
                    // throws on sothang.Value and the catch logs it without changing ct29.
                    int? sothang = (denThang - tuThang + 1);
                    if (PeriodInfo.KieuKy == "M")
                    {
                        sothang = 1;
                    }
                    double valueCT28 = Convert.ToDouble(winFpSpread.Sheets[0].Cells[CellId_ct28[1], CellId_ct28[0]].Value);
                    // ct28 is embedded as a constant, so ct29 follows it only when this handler
                    // runs again.
                    winFpSpread.Sheets[0].Cells[CellId_ct29[1], CellId_ct29[0]].Formula = GetFormula29(valueCT28, sothang);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            bool isValid = true;
            int warningLevel = 0;
            // Starts from the level already recorded under key 0, or 0 when there is none.
            levelWarning.TryGetValue(0, out warningLevel);
            // Both message texts come from the last sheet, rows 24 and 28, one column left of the
            // index returned for "E".
            string strMessageId_0137 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[24, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            string strMessageId_0138 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[28, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
            SheetView objsheetTNCN_KK02 = winFpSpread.Sheets[0];
            int[] arrMstnntcn = GeneralFunctions.ArrayCellId("T_17");
            string strMstnntcn = objsheetTNCN_KK02.Cells[arrMstnntcn[1], arrMstnntcn[0]].Text.Trim();
            HTKKFile.RemoveValidate(objsheetTNCN_KK02, arrMstnntcn[1], arrMstnntcn[0], false);
            // check nnt cn
            if (string.IsNullOrEmpty(strMstnntcn))
            {
                HTKKFile.SetNodeBackGroundPink(objsheetTNCN_KK02, arrMstnntcn[1], arrMstnntcn[0], strMessageId_0137);
                warningLevel = 2;
            }
            else if (!ValidateBase.CheckMaSoThueCCCD(strMstnntcn))
            {
                HTKKFile.SetNodeBackGroundPink(objsheetTNCN_KK02, arrMstnntcn[1], arrMstnntcn[0], strMessageId_0138);
                warningLevel = 2;
            }

            // Tab 0 turns pink for level 2, yellow for level 1 and white otherwise; level 1 can
            // only come in through levelWarning.
            if (warningLevel == 2)
                objsheetTNCN_KK02.FpSpread.TabStrip[0].BackColor = Color.Pink;
            else if (warningLevel == 1)
                objsheetTNCN_KK02.FpSpread.TabStrip[0].BackColor = Color.Yellow;
            else
                objsheetTNCN_KK02.FpSpread.TabStrip[0].BackColor = Color.White;
            // The result is true in every case; problems show only through SetNodeBackGroundPink
            // and the tab colour.
            return isValid;
        }

        private int? GetFirstNumber(string strInput)
        {
            string number;

            try
            {
                if (string.IsNullOrEmpty(strInput))
                    return null;

                number = strInput.Substring(0, strInput.IndexOf('/'));

                return int.Parse(number);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        string GetFormula29(double valueCT28, int? sothang)
        {
            string strFormulaCal = "0";
            double milion = 1000000;
            // The band is chosen from this per-month average, each band including its upper limit.
            double cal = valueCT28 / sothang.Value;
            string maHieu = valueCT28.ToString() + "/" + sothang.ToString();
            // From 2026 five bands apply. Example: ct28 120000000 over 3 months gives cal
            // 40000000, the third band, and "ROUND((10000000*5% + 20000000*10% +
            // (120000000/3-30000000)*20%)*3,0)", which evaluates to 13500000.
            if (namKK >= 2026)
            {
                if (cal <= 10 * milion)
                {
                    strFormulaCal = "R83*5%";
                }
                else if (cal > 10 * milion && cal <= 30 * milion)
                {
                    strFormulaCal = "10000000*5% + (R83-10000000)*10%";
                }
                else if (cal > 30 * milion && cal <= 60 * milion)
                {
                    strFormulaCal = "10000000*5% + 20000000*10% + (R83-30000000)*20%";
                }
                else if (cal > 60 * milion && cal <= 100 * milion)
                {
                    strFormulaCal = "10000000*5% + 20000000*10% + 30000000*20% + (R83-60000000)*30%";
                }
                else
                {
                    strFormulaCal = "10000000*5% + 20000000*10% + 30000000*20% + 40000000*30% + (R83-100000000)*35%";
                }
            }
            else
            {
                // Before 2026, including namKK 0 when binding has not run, seven bands with limits
                // of 5, 10, 18, 32, 52 and 80 million apply.
                if (cal <= 5 * milion)
                {
                    strFormulaCal = "R83*5%";
                }
                else if (cal > 5 * milion && cal <= 10 * milion)
                {
                    strFormulaCal = "5000000*5% + (R83-5000000)*10%";
                }
                else if (cal > 10 * milion && cal <= 18 * milion)
                {
                    strFormulaCal = "5000000*5% + 5000000*10% + (R83-10000000)*15%";
                }
                else if (cal > 18 * milion && cal <= 32 * milion)
                {
                    strFormulaCal = "5000000*5% + 5000000*10% + 8000000*15% + (R83-18000000)*20%";
                }
                else if (cal > 32 * milion && cal <= 52 * milion)
                {
                    strFormulaCal = "5000000*5% + 5000000*10% + 8000000*15% + 14000000*20% + (R83-32000000)*25%";
                }
                else if (cal > 52 * milion && cal <= 80 * milion)
                {
                    strFormulaCal = "5000000*5% + 5000000*10% + 8000000*15% + 14000000*20% + 20000000*25% + (R83-52000000)*30%";
                }
                else
                {
                    strFormulaCal = "5000000*5% + 5000000*10% + 8000000*15% + 14000000*20% + 20000000*25% + 28000000*30% + (R83-80000000)*35%";
                }
            }
            // R83 is replaced by "ct28/months", so the per-month value is taxed, then multiplied
            // back by the months and rounded to whole units.
            return "ROUND((" + strFormulaCal.Replace("R83", maHieu) + ")*" + sothang.ToString() + ",0)";
        }

        public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                // Returns without changes when the current code node is missing or empty, leaving
                // mst as it was.
                XmlNode node_10 = xmlNode.SelectSingleNode("HSoKhaiThue/TTinChung/TTinTKhaiThue/NNT/mst");

                if (node_10 == null || string.IsNullOrEmpty(node_10.InnerText))
                    return;

                string mst_hienTai = node_10.InnerText.Trim();

                XmlNode node_12 = xmlNode.SelectSingleNode("HSoKhaiThue/CTieuTKhaiChinh/mst_cu");
                // Example: mst "A" and mst_cu "B" end as mst "B" and mst_cu "A", with "B" kept for
                // the header; without mst_cu the body stays unchanged and the current code is
                // kept.
                string mst_bs = node_12 != null ? node_12.InnerText.Trim() : mst_hienTai;
                // ExportXML_1 and ExportXML_2 write this stored value. They
                // must run after the swap, otherwise the header receives an empty string.
                mst = mst_bs;
                if (node_12 != null)
                {
                    node_12.InnerText = mst_hienTai;
                }
                if (node_10 != null)
                {
                    node_10.InnerText = mst_bs;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Logs and rethrows, so the export caller sees the failure.
                throw ex;
            }
        }

        /// <summary>
        /// Writes the previous code saved by ExportXML_0 into Header/mst, and skips the write
        /// when that node is absent.
        /// </summary>
        public void ExportXML_1(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode node_2 = xmlNode.SelectSingleNode("Header/mst");
                if (node_2 != null)
                {
                    node_2.InnerText = mst;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Performs the same header write as ExportXML_1.
        /// </summary>
        public void ExportXML_2(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode node_2 = xmlNode.SelectSingleNode("Header/mst");
                if (node_2 != null)
                {
                    node_2.InnerText = mst;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        public void EnterCell_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo
               , long iRow, long iCol)
        {

            // The message file is read from a relative path on every cell entry.
            XMLMessage xmlMessage = new XMLMessage("../Project/Message.xml");
            int[] arrIndex_1 = GeneralFunctions.ArrayCellId("T_17");
            // Cleared on every entry, so the note shows only while T_17 is the cell entered.
            winFpSpread.Sheets[0].Cells[arrIndex_1[1], arrIndex_1[0]].Note = "";
            // iRow and iCol are compared with the cell's indexes plus one, so they are expected
            // offset by one from the sheet's indexes.
            if (iRow == arrIndex_1[1] + 01 && iCol == arrIndex_1[0] + 01)
            {
                winFpSpread.Sheets[0].Cells[arrIndex_1[1], arrIndex_1[0]].NoteStyle = FarPoint.Win.Spread.NoteStyle.PopupStickyNote;
                winFpSpread.Sheets[0].Cells[arrIndex_1[1], arrIndex_1[0]].Note = xmlMessage.GetMessage("0655");
            }
        }
    }
}
