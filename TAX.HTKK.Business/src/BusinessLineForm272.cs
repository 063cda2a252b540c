/*
 * Drives the first sheet of a FarPoint spreadsheet form. Binding sets the current year for a newly
 * created declaration and builds a notice cell from two checkbox cells. A click on either checkbox
 * rebuilds that notice, and shows a message when the second box is checked. Validation clears a
 * date cell, rechecks it against today and colours the first tab by warning level. A loader reads
 * Cell elements of an XML file into two dictionary fields, which act as a cache for the instance;
 * cells are addressed by named ids that GeneralFunctions.ArrayCellId turns into column and row
 * indices.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using System.Xml;
using System.IO;

using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;


namespace TAX.HTKK.Business
{
    public class BusinessLineForm272
    {
        /// <summary>
        /// Filled only by GetDMNganhNgheKD: maps each accepted entry's second field to the whole
        /// split array, e.g. "A###B###1" gives key "B" with value ["A","B","1"].
        /// </summary>
        private Dictionary<string, string[]> dicDMNganhNgheKD = new Dictionary<string, string[]>();
        /// <summary>
        /// Maps each accepted entry's first field to its second; once it has any entries,
        /// GetDMNganhNgheKD returns it without reading the file again.
        /// </summary>
        private Dictionary<string, string> dicDMNganhNgheKDTmp = new Dictionary<string, string>();

        

        private HTKKCMCToKhaiInfo _ToKhaiInfo = null;


        public void PreBindData(FpSpread winFpSpread, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Runs when the sheet is bound; it rebuilds the notice from the current checkbox values,
        /// so the text matches them whether the sheet is new or loaded.
        /// </summary>
        public void AutoBindData_0(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];
                int[] arrCell;
                // A sheet read from a saved data file keeps its stored year; only a new one gets
                // DateTime.Now.Year.
                if (!ToKhaiInfo.SheetInfos[0].IsReadDataFile) // Tạo mới
                {
                    //gán năm cho tờ khai
                    arrCell = GeneralFunctions.ArrayCellId("J_33"); // năm
                    sheet.Cells[arrCell[1], arrCell[0]].Value = DateTime.Now.Year;
                }
                //Thông báo
                int[] iGTGT = GeneralFunctions.ArrayCellId("I_26");
                int[] iTNCN = GeneralFunctions.ArrayCellId("I_28");
                int[] iThongBao = GeneralFunctions.ArrayCellId("C_32");
                // Cells are indexed as [arr[1], arr[0]], so index 0 of ArrayCellId's result is the
                // column and index 1 the row.
                bool isGTGT = ConvertHelpers.ConvertToBool(sheet.Cells[iGTGT[1], iGTGT[0]].Value);
                bool isTNCN = ConvertHelpers.ConvertToBool(sheet.Cells[iTNCN[1], iTNCN[0]].Value);
                string ThongBao = "Cơ sở chúng tôi đề nghị được áp dụng kỳ tính thuế: ";
                // The notice is the fixed prefix plus one or both labels; with neither box checked
                // the cell gets the prefix alone.
                if (isGTGT && isTNCN)
                {
                    ThongBao += "Giá trị gia tăng, Thu nhập cá nhân";
                }
                else if (isGTGT)
                {
                    ThongBao += "Giá trị gia tăng";
                }
                else if (isTNCN)
                {
                    ThongBao += "Thu nhập cá nhân";
                }
                sheet.Cells[iThongBao[1], iThongBao[0]].Text = ThongBao;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_0(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// So sánh ngày cấp và ngày hiện tại
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo,
            HTKKHeaderInfo HeaderInfo,
            Dictionary<int, int> levelWarning)
        {
            // On success this always returns true and reports problems only through cell marks and
            // the tab colour; any exception is logged and rethrown to the caller.
            try
            {
                int sWarningLevel = 0;
                // Starts from the level the caller stored under key 0, or 0 when that key is
                // absent; the level computed here is not written back into the dictionary.
                levelWarning.TryGetValue(0, out sWarningLevel);
                SheetView sheet = winFpSpread.Sheets[0];

                // Kiểm tra ngày cấp
                int[] iNgayCap = GeneralFunctions.ArrayCellId("T_56");
                string sNgayCap = sheet.Cells[iNgayCap[1], iNgayCap[0]].Text;
                // Clears any earlier mark on the date cell first, so a date corrected since the
                // last check loses its pink highlight; an empty date is then left unchecked.
                HTKKFile.RemoveValidate(sheet, iNgayCap[1], iNgayCap[0], false);
                if (!string.IsNullOrEmpty(sNgayCap))
                {
                    DateTime dtNgayCap = ConvertHelpers.ConvertToDateTime(sNgayCap, "dd/MM/yyyy");
                    // The comparison is strict against today's date at midnight: with today 10/05,
                    // a date of 11/05 is marked but 10/05 is not. A result equal to
                    // DateTime.MinValue is not marked.
                    if (dtNgayCap != DateTime.MinValue &&
                        dtNgayCap > DateTime.Now.Date)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, iNgayCap[1], iNgayCap[0], HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_17")), 0);
                        sWarningLevel = 2;
                    }
                }
                // Level 2 paints the first tab pink, 1 yellow, and any other value white.
                if (sWarningLevel == 2)
                    winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (sWarningLevel == 1)
                    winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    winFpSpread.TabStrip[0].BackColor = Color.White;
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;                
            }
        }

        public void ButtonClick_0(FpSpread winFpSpread,
            HTKKCMCToKhaiInfo ToKhaiInfo,
            HTKKCMCTTinChungInfo TTinChung,
            HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                SheetView sheet = winFpSpread.Sheets[0];

                //Thông báo
                int[] iGTGT = GeneralFunctions.ArrayCellId("I_26");
                int[] iTNCN = GeneralFunctions.ArrayCellId("I_28");
                int[] iThongBao = GeneralFunctions.ArrayCellId("C_32");
                bool isGTGT = ConvertHelpers.ConvertToBool(sheet.Cells[iGTGT[1], iGTGT[0]].Value);
                bool isTNCN = ConvertHelpers.ConvertToBool(sheet.Cells[iTNCN[1], iTNCN[0]].Value);
                string ThongBao = "Cơ sở chúng tôi đề nghị được áp dụng kỳ tính thuế: ";

                // Both checkbox cells are matched against I_26's column, so I_28 must sit in the
                // same column; a click anywhere else changes nothing.
                if ((idxCol == iGTGT[0]) && (idxRow == iGTGT[1] || idxRow == iTNCN[1]))
                {
                    if (isGTGT && isTNCN)
                    {
                        ThongBao += "Giá trị gia tăng, Thu nhập cá nhân";
                    }
                    else if (isGTGT)
                    {
                        ThongBao += "Giá trị gia tăng";
                    }
                    else if (isTNCN)
                    {
                        ThongBao += "Thu nhập cá nhân";
                    }
                    // The dialog is modal and opens before the notice is written, so the cell
                    // updates only after it closes; a click on the first box never shows it.
                    if ((idxRow == iTNCN[1]) && (isTNCN))
                    {
                        frmMessage objfrmMessage = new frmMessage("0639", "3", "1", "Thông báo");
                        objfrmMessage.ShowDialog();
                    }
                    sheet.Cells[iThongBao[1], iThongBao[0]].Text = ThongBao;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }


        /// <summary>
        /// Ham doc tu file dm sang dictionary
        /// </summary>
        /// <returns>dictionary</returns>
        public Dictionary<string, string> GetDMNganhNgheKD(string pathFile)
        {
            try
            {
                string path = pathFile;
                // Returns the cached map whenever it has entries, whatever pathFile is; a file
                // with no accepted entries leaves the cache empty, so the next call reads again.
                if (dicDMNganhNgheKDTmp.Count > 0)
                    return dicDMNganhNgheKDTmp;
                Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
                Dictionary<string, string> dicTmp = new Dictionary<string, string>();
                XmlDocument doc = new XmlDocument();
                if (!File.Exists(path))
                    return null;
                doc.Load(path);
                XmlNodeList _Index = doc.GetElementsByTagName("Cell");
                foreach (XmlNode _I in _Index)
                {
                    string sValue = _I.Attributes["Value"].Value;
                    string[] textDM = Regex.Split(sValue, "###");
                    // Keeps only entries with at least three fields whose third field is "1":
                    // "A###B###1" is kept, while "A###B###0" and "A###B" are skipped.
                    if (textDM.Length > 2 && textDM[2] == "1")
                    {
                        string Key = textDM[0];
                        string Value = textDM[1];

                        // A duplicate first field (or, on the next Add, a duplicate second field)
                        // throws, which reaches the catch and returns null without touching either
                        // field.
                        dicTmp.Add(Key, Value);

                        dic.Add(textDM[1], textDM);
                    }
                }
                // Both fields are replaced only after the whole file is read, so a failure part
                // way through never leaves a half-filled cache.
                dicDMNganhNgheKD = dic;
                dicDMNganhNgheKDTmp = dicTmp;
                return dicTmp;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Also reached when a Cell element has no Value attribute, since the attribute
                // lookup then gives null.
                return null;
            }
        }
    }
}
