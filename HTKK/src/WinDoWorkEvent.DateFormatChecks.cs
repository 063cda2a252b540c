using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Reflection;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Entity;
using HTKKFile = TAX.HTKK.Utilities.Core.HTKKFile;
using XmlNode = System.Xml.XmlNode;
namespace HTKK
{
    public partial class WinDoWorkEvent
    {
        /// <summary>
        /// Checks a cell holding day/month/year text such as "5/3/24" and returns it as
        /// "05/03/2024". The day must be 1 to 31, the month 1 to 12 and the year 0 to 9999; years 0
        /// to 999 are moved up by 2000, anything then below 1900 is rejected, and the rebuilt text
        /// must finally parse as a real calendar date. colSttOnSViewOfTable is a 1-based column
        /// number whose cell text goes along with the error mark.
        /// </summary>
        public static string CheckFormatDdmmyyyy(FpSpread winFpSpread, int activeSheet, int iRow, int iCol, Dictionary<int, int> levelWarning, int colSttOnSViewOfTable = -1)
        {
            string cellText = winFpSpread.Sheets[activeSheet].Cells[iRow, iCol].Text;
            // Starts as the raw text so that every early return before the rebuild hands the
            // caller the text exactly as typed.
            string result = cellText;

            try
            {
                // giaTriStt stays empty when colSttOnSViewOfTable is left at -1 or set to 0, or
                // when that column's cell has no text; the column number is shifted down by one to
                // get the zero-based cell index.
                var giaTriStt = "";
                if (colSttOnSViewOfTable > 0 && !string.IsNullOrEmpty(winFpSpread.Sheets[activeSheet].Cells[iRow, colSttOnSViewOfTable - 1].Text))
                    giaTriStt = winFpSpread.Sheets[activeSheet].Cells[iRow, colSttOnSViewOfTable - 1].Text;
                // Empty or whitespace-only text is not a format error; it goes to the else branch,
                // which only clears an earlier date mark.
                if (!cellText.Trim().Equals("") || cellText.Trim().Length > 0)
                {
                    // Text with fewer than three slash-separated parts makes the indexing below
                    // throw; the catch at the end logs it and the raw text is returned with no
                    // mark on the cell. Parts beyond the third are ignored.
                    string[] dateParts = cellText.Split('/');
                    string day = dateParts[0];
                    string month = dateParts[1];
                    // Dots are removed from the year part only, so "5/3/2.024" yields year "2024";
                    // dots in the day or month parts stay and are left to ConvertToInt.
                    string year = dateParts[2].Replace(".", "");
                    // The day is only range-checked here; whether it exists in the given month, as
                    // with 31/04 or 29/02 of a non-leap year, is settled later by TryParseExact.
                    if (ConvertHelpers.ConvertToInt(day, 0) >= 1 && ConvertHelpers.ConvertToInt(day, 0) <= 31)
                    {
                        // Padding gives the two-digit day that the "dd" part of the exact parse
                        // below requires.
                        day = day.PadLeft(2, '0');
                    }
                    else
                    {
                        // Every failure in this method marks the cell through
                        // SetNodeBackGroundPink2 with message 0403 and giaTriStt, clears the
                        // sheet's isValidData flag and records 2 for the sheet in levelWarning
                        // before returning.
                        HTKKFile.SetNodeBackGroundPink2(winFpSpread.Sheets[activeSheet], iRow, iCol, HTKKFile.GetMessage("0403"),giaTriStt);
                        WinSettings.ToKhaiInfo.SheetInfos[activeSheet].isValidData = false;
                        // Overwrites any level already stored for this sheet, so the sheet ends at
                        // 2 after any failure whatever was there before; a plain Add would throw
                        // on a duplicate key.
                        if (levelWarning.TryGetValue(activeSheet, out _))
                        {
                            levelWarning[activeSheet] = 2;
                        }
                        else
                        {
                            levelWarning.Add(activeSheet, 2);
                        }
                        return result;
                    }
                    // A month outside 1 to 12 gets the same 0403 mark as a bad day; this method
                    // has no separate month message.
                    if (ConvertHelpers.ConvertToInt(month, 0) >= 1 && ConvertHelpers.ConvertToInt(month, 0) <= 12)
                    {
                        month = month.PadLeft(2, '0');
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink2(winFpSpread.Sheets[activeSheet], iRow, iCol, HTKKFile.GetMessage("0403"),giaTriStt);
                        WinSettings.ToKhaiInfo.SheetInfos[activeSheet].isValidData = false;
                        if (levelWarning.TryGetValue(activeSheet, out _))
                        {
                            levelWarning[activeSheet] = 2;
                        }
                        else
                        {
                            levelWarning.Add(activeSheet, 2);
                        }
                        return result;
                    }
                    // Year parts outside 0 to 9999, including negative numbers, fail at once
                    // through the else branch.
                    if (ConvertHelpers.ConvertToInt(year, 0) >= 0 && ConvertHelpers.ConvertToInt(year, 0) <= 9999)
                    {
                        if (ConvertHelpers.ConvertToInt(year, 0) >= 0 && ConvertHelpers.ConvertToInt(year, 0) <= 999)
                        {
                            // Years 0 to 999 are read as offsets from 2000: "24" becomes "2024",
                            // "7" becomes "2007" and "999" becomes "2999".
                            year = ConvertHelpers.ConvertToString(2000 + ConvertHelpers.ConvertToInt(year, 0));
                        }
                        // Shifted years are at least 2000, so only typed years from 1000 to 1899
                        // land here: "1899" is rejected, "1900" passes.
                        if (ConvertHelpers.ConvertToInt(year, 0) < 1900)
                        {
                            HTKKFile.SetNodeBackGroundPink2(winFpSpread.Sheets[activeSheet], iRow, iCol, HTKKFile.GetMessage("0403"),giaTriStt);
                            WinSettings.ToKhaiInfo.SheetInfos[activeSheet].isValidData = false;
                            if (levelWarning.TryGetValue(activeSheet, out _))
                            {
                                levelWarning[activeSheet] = 2;
                            }
                            else
                            {
                                levelWarning.Add(activeSheet, 2);
                            }
                            return result;
                        }
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink2(winFpSpread.Sheets[activeSheet], iRow, iCol, HTKKFile.GetMessage("0403"),giaTriStt);
                        WinSettings.ToKhaiInfo.SheetInfos[activeSheet].isValidData = false;
                        if (levelWarning.TryGetValue(activeSheet, out _))
                        {
                            levelWarning[activeSheet] = 2;
                        }
                        else
                        {
                            levelWarning.Add(activeSheet, 2);
                        }
                        return result;
                    }
                    // The rebuilt text is kept as the result even if the parse below fails, so
                    // that one failure path returns the padded form rather than the raw text.
                    result = day + "/" + month + "/" + year;
                    var parsedDate = DateTime.MinValue;
                    // The parse catches day and month pairs the range checks let through, such as
                    // "31/04/2024" or "29/02/2023", while "29/02/2024" passes.
                    DateTime.TryParseExact(result, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out parsedDate);
                    // TryParseExact leaves its output at DateTime.MinValue when it fails, so this
                    // comparison stands in for its return value; years below 1900 never get here,
                    // so a real date cannot equal MinValue.
                    if (parsedDate == DateTime.MinValue)
                    {
                        HTKKFile.SetNodeBackGroundPink2(winFpSpread.Sheets[activeSheet], iRow, iCol, HTKKFile.GetMessage("0403"), giaTriStt);
                        WinSettings.ToKhaiInfo.SheetInfos[activeSheet].isValidData = false;
                        if (levelWarning.TryGetValue(activeSheet, out _))
                        {
                            levelWarning[activeSheet] = 2;
                        }
                        else
                        {
                            levelWarning.Add(activeSheet, 2);
                        }
                        return result;
                    }
                    // Clears any earlier mark on the cell once the date has passed every check.
                    HTKKFile.RemoveValidate(winFpSpread.Sheets[activeSheet], iRow, iCol, false);
                }
                else
                {
                    // Only a note equal to message 0403 is cleared, so emptying the cell removes a
                    // mark left by this check but keeps notes set by other checks.
                    if (winFpSpread.Sheets[activeSheet].Cells[iRow, iCol].Note.Equals(HTKKFile.GetMessage("0403"))) HTKKFile.RemoveValidate(winFpSpread.Sheets[activeSheet], iRow, iCol, false);
                }
            }
            catch (Exception err)
            {
                // Errors are only logged; the method then returns whatever result holds, which is
                // the raw text unless the rebuild had already run.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, err);
            }

            return result;
        }

        /// <summary>
        /// Checks day/month text such as "5/3" and returns "05/03" with no year. A dot anywhere
        /// fails with message 0660, a bad month with 0451 and the other failures with 0403, all
        /// marked through SetNodeBackGroundPink with 0 as its last argument. Unlike
        /// CheckFormatDdmmyyyy it passes no giaTriStt value.
        /// </summary>
        public static string CheckFormatDdmm(FpSpread winFpSpread, int activeSheet, int iRow, int iCol, Dictionary<int, int> levelWarning)
        {
            string cellText = winFpSpread.Sheets[activeSheet].Cells[iRow, iCol].Text;
            string result = cellText;

            try
            {
                if (!cellText.Trim().Equals("") || cellText.Trim().Length > 0)
                {
                    // Tested before the split, so "5.3" or "5/3." fails here and never reaches the
                    // range checks.
                    if (cellText.IndexOf(".") >= 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[activeSheet], iRow, iCol, HTKKFile.GetMessage("0660"), 0);
                        WinSettings.ToKhaiInfo.SheetInfos[activeSheet].isValidData = false;
                        if (levelWarning.TryGetValue(activeSheet, out _))
                        {
                            levelWarning[activeSheet] = 2;
                        }
                        else
                        {
                            levelWarning.Add(activeSheet, 2);
                        }
                        return result;
                    }
                    // Text with no slash gives a single part, the dateParts[1] read throws and the
                    // catch logs it, returning the raw text with no mark. Only the first two parts
                    // are used, so "5/3/2024" passes and comes back as "05/03".
                    string[] dateParts = cellText.Split('/');
                    string day = dateParts[0];
                    string month = dateParts[1];
                    if (ConvertHelpers.ConvertToInt(day, 0) >= 1 && ConvertHelpers.ConvertToInt(day, 0) <= 31)
                    {
                        day = day.PadLeft(2, '0');
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[activeSheet], iRow, iCol, HTKKFile.GetMessage("0403"), 0);
                        WinSettings.ToKhaiInfo.SheetInfos[activeSheet].isValidData = false;
                        if (levelWarning.TryGetValue(activeSheet, out _))
                        {
                            levelWarning[activeSheet] = 2;
                        }
                        else
                        {
                            levelWarning.Add(activeSheet, 2);
                        }
                        return result;
                    }
                    if (ConvertHelpers.ConvertToInt(month, 0) >= 1 && ConvertHelpers.ConvertToInt(month, 0) <= 12)
                    {
                        month = month.PadLeft(2, '0');
                    }
                    else
                    {
                        // The one range failure in this method that uses message 0451 instead of
                        // 0403.
                        HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[activeSheet], iRow, iCol, HTKKFile.GetMessage("0451"), 0);
                        WinSettings.ToKhaiInfo.SheetInfos[activeSheet].isValidData = false;
                        if (levelWarning.TryGetValue(activeSheet, out _))
                        {
                            levelWarning[activeSheet] = 2;
                        }
                        else
                        {
                            levelWarning.Add(activeSheet, 2);
                        }
                        return result;
                    }
                    // February days are capped at 29 because there is no year to test, so "29/2"
                    // is accepted while "30/2" fails.
                    if (ConvertHelpers.ConvertToInt(month, 0) == 2 && ConvertHelpers.ConvertToInt(day, 0) > 29)
                    {
                        HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[activeSheet], iRow, iCol, HTKKFile.GetMessage("0403"), 0);
                        WinSettings.ToKhaiInfo.SheetInfos[activeSheet].isValidData = false;
                        if (levelWarning.TryGetValue(activeSheet, out _))
                        {
                            levelWarning[activeSheet] = 2;
                        }
                        else
                        {
                            levelWarning.Add(activeSheet, 2);
                        }
                        return result;
                    }
                    // February skips the parse below: built with the current year, "29/02" would
                    // fail in any non-leap year even though the line above has already accepted
                    // it.
                    if (ConvertHelpers.ConvertToInt(month, 0) != 2)
                    {
                        // Other months are checked against the current year, which rejects days
                        // such as "31/04" or "31/6"; for these months the day count does not
                        // depend on the year.
                        string dateInCurrentYear = day + "/" + month + "/" + DateTime.Now.Year;
                        var parsedDate = DateTime.MinValue;
                        DateTime.TryParseExact(dateInCurrentYear, "dd/MM/yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out parsedDate);
                        if (parsedDate == DateTime.MinValue)
                        {
                            HTKKFile.SetNodeBackGroundPink(winFpSpread.Sheets[activeSheet], iRow, iCol, HTKKFile.GetMessage("0403"), 0);
                            WinSettings.ToKhaiInfo.SheetInfos[activeSheet].isValidData = false;
                            if (levelWarning.TryGetValue(activeSheet, out _))
                            {
                                levelWarning[activeSheet] = 2;
                            }
                            else
                            {
                                levelWarning.Add(activeSheet, 2);
                            }
                            return result;
                        }
                    }
                    // The result is rebuilt only after every check passes, so each failure above
                    // returns the raw text.
                    result = day + "/" + month;
                    HTKKFile.RemoveValidate(winFpSpread.Sheets[activeSheet], iRow, iCol, false);
                }
                else
                {
                    if (winFpSpread.Sheets[activeSheet].Cells[iRow, iCol].Note.Equals(HTKKFile.GetMessage("0403"))) HTKKFile.RemoveValidate(winFpSpread.Sheets[activeSheet], iRow, iCol, false);
                }
            }
            catch (Exception err)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, err);
            }
            return result;
        }

        /// <summary>
        /// Checks month/year text such as "3/24" while focus leaves a cell and returns "03/2024".
        /// Every failure shows a modal frmMessage with message 0451, sets e.Cancel and makes the
        /// same cell active again, and also clears isValidData and records 2 in levelWarning. The
        /// cell itself is never marked or cleared here, and empty text is returned as it is.
        /// </summary>
        public static string CheckFormatMMyyyy(FpSpread winFpSpread, int activeSheet, LeaveCellEventArgs e, Dictionary<int, int> levelWarning)
        {
            string cellText = winFpSpread.Sheets[activeSheet].Cells[e.Row, e.Column].Text;
            string result = cellText;
            
            try
            {
                if (!cellText.Trim().Equals("") || cellText.Trim().Length > 0)
                {
                    // Text without a slash makes the dateParts[1] read throw; the catch logs it
                    // and returns the raw text with no dialog shown.
                    string[] dateParts = cellText.Split('/');
                    string month = dateParts[0];
                    // As in CheckFormatDdmmyyyy, dots are removed from the year part only.
                    string year = dateParts[1].Replace(".", "");
                    if (ConvertHelpers.ConvertToInt(month, 0) >= 1 && ConvertHelpers.ConvertToInt(month, 0) <= 12)
                    {
                        month = month.PadLeft(2, '0');
                    }
                    else
                    {
                        // ShowDialog blocks until the user closes the message, and the using block
                        // disposes the form afterwards.
                        using (frmMessage frmMessage = new frmMessage("0451", "3", "1", "Thông báo"))
                        {
                            frmMessage.ShowDialog();
                        }
                        e.Cancel = true;
                        // Both the cancel flag and SetActiveCell point back at e.Row and e.Column,
                        // the cell being left.
                        winFpSpread.Sheets[activeSheet].SetActiveCell(e.Row, e.Column);
                        WinSettings.ToKhaiInfo.SheetInfos[activeSheet].isValidData = false;
                        if (levelWarning.TryGetValue(activeSheet, out _))
                        {
                            levelWarning[activeSheet] = 2;
                        }
                        else
                        {
                            levelWarning.Add(activeSheet, 2);
                        }
                        return result;
                    }
                    // Same year rules as CheckFormatDdmmyyyy: 0 to 999 is moved up by 2000, and
                    // anything then below 1900 or outside 0 to 9999 fails. No calendar parse
                    // follows, since the two range checks cover every month and year pair.
                    if (ConvertHelpers.ConvertToInt(year, 0) >= 0 && ConvertHelpers.ConvertToInt(year, 0) <= 9999)
                    {
                        if (ConvertHelpers.ConvertToInt(year, 0) >= 0 && ConvertHelpers.ConvertToInt(year, 0) <= 999)
                        {
                            year = ConvertHelpers.ConvertToString(2000 + ConvertHelpers.ConvertToInt(year, 0));
                        }
                        if (ConvertHelpers.ConvertToInt(year, 0) < 1900)
                        {
                            using (frmMessage frmMessage = new frmMessage("0451", "3", "1", "Thông báo"))
                            {
                                frmMessage.ShowDialog();
                            }
                            e.Cancel = true;
                            winFpSpread.Sheets[activeSheet].SetActiveCell(e.Row, e.Column);
                            WinSettings.ToKhaiInfo.SheetInfos[activeSheet].isValidData = false;
                            if (levelWarning.TryGetValue(activeSheet, out _))
                            {
                                levelWarning[activeSheet] = 2;
                            }
                            else
                            {
                                levelWarning.Add(activeSheet, 2);
                            }
                            return result;
                        }
                    }
                    else
                    {
                        using (frmMessage frmMessage = new frmMessage("0451", "3", "1", "Thông báo"))
                        {
                            frmMessage.ShowDialog();
                        }
                        e.Cancel = true;
                        winFpSpread.Sheets[activeSheet].SetActiveCell(e.Row, e.Column);
                        WinSettings.ToKhaiInfo.SheetInfos[activeSheet].isValidData = false;
                        if (levelWarning.TryGetValue(activeSheet, out _))
                        {
                            levelWarning[activeSheet] = 2;
                        }
                        else
                        {
                            levelWarning.Add(activeSheet, 2);
                        }
                        return result;
                    }
                    // The padded month and four-digit year make the result, e.g. "12/5" becomes
                    // "12/2005".
                    result = (month + "/" + year);
                }
            }
            catch (Exception err)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, err);
            }
            return result;
        }

        /// <summary>
        /// Checks a cell holding only a year and returns it in four digits, e.g. "24" becomes
        /// "2024". Failures show the same modal 0451 message as CheckFormatMMyyyy but cancel
        /// nothing and do not move the active cell; they clear isValidData and record 2 in
        /// levelWarning.
        /// </summary>
        public static string CheckFormatYyyy(FpSpread winFpSpread, int activeSheet, int iRow, int iCol, Dictionary<int, int> levelWarning)
        {
            string cellText = winFpSpread.Sheets[activeSheet].Cells[iRow, iCol].Text;
            string result = cellText;

            try
            {
                string year = "";
                
                if (!cellText.Trim().Equals("") || cellText.Trim().Length > 0)
                {
                    // The whole text is taken as the year; unlike the other checks, dots are not
                    // removed here.
                    year = cellText;
                    // Negative values and values above 9999 fail; 0 to 999 are moved up by 2000,
                    // and typed values from 1000 to 1899 fail on the next test.
                    if (ConvertHelpers.ConvertToInt(year, 0) >= 0 && ConvertHelpers.ConvertToInt(year, 0) <= 9999)
                    {
                        if (ConvertHelpers.ConvertToInt(year, 0) >= 0 && ConvertHelpers.ConvertToInt(year, 0) <= 999)
                        {
                            year = ConvertHelpers.ConvertToString(2000 + ConvertHelpers.ConvertToInt(year, 0));
                        }
                        if (ConvertHelpers.ConvertToInt(year, 0) < 1900)
                        {
                            using (frmMessage frmMessage = new frmMessage("0451", "3", "1", "Thông báo"))
                            {
                                frmMessage.ShowDialog();
                            }
                            WinSettings.ToKhaiInfo.SheetInfos[activeSheet].isValidData = false;
                            if (levelWarning.TryGetValue(activeSheet, out _))
                            {
                                levelWarning[activeSheet] = 2;
                            }
                            else
                            {
                                levelWarning.Add(activeSheet, 2);
                            }
                            return result;
                        }
                    }
                    else
                    {
                        using (frmMessage frmMessage = new frmMessage("0451", "3", "1", "Thông báo"))
                        {
                            frmMessage.ShowDialog();
                        }
                        WinSettings.ToKhaiInfo.SheetInfos[activeSheet].isValidData = false;
                        if (levelWarning.TryGetValue(activeSheet, out _))
                        {
                            levelWarning[activeSheet] = 2;
                        }
                        else
                        {
                            levelWarning.Add(activeSheet, 2);
                        }
                        return result;
                    }
                    // Reached only when every check passes, so each failure returns the raw text.
                    result = year;
                }
            }
            catch (Exception err)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, err);
            }
            return result;
        }

        /// <summary>
        /// Splits strPrintBarcode into nearly equal chunks and puts strHeaderBarcode in front of
        /// each one, returning them in order. Any exception, such as one caused by a null
        /// strPrintBarcode, is logged and the list built so far is returned, which is empty in that
        /// case.
        /// </summary>
        public static List<string> getListBarcode(string strPrintBarcode, string strHeaderBarcode)
        {
            List<string> barcodes = new List<string>();
            try
            {
                // One chunk per started block of 200 characters, with an exact multiple starting a
                // new one: 199 characters give 1 chunk, 200 give 2 of 100, and empty text gives a
                // single empty chunk, so the result holds just the header. The length is always
                // below 200 times chunkCount, so no chunk exceeds 200 characters: 399 characters
                // give chunks of 200 and 199.
                int chunkCount = strPrintBarcode.Length / 200 + 1;
                // Spreads the text evenly over chunkCount chunks. chunkLength is the base chunk length and the
                // first longChunkCount chunks take one extra character. For 401 characters, chunkCount is 3, chunkLength
                // is 133 and longChunkCount is 2, so the chunks are 134, 134 and 133 long.
                int chunkLength = strPrintBarcode.Length / chunkCount;
                int longChunkCount = strPrintBarcode.Length - chunkCount * chunkLength;
                // longChunkCount is the remainder of the length divided by chunkCount, so it is
                // below chunkCount and at least one base-length chunk always follows these; each
                // of these chunks starts at a multiple of chunkLength + 1.
                for (int i = 0; i < longChunkCount; i++)
                {
                    barcodes.Add(strHeaderBarcode + strPrintBarcode.Substring(i * (chunkLength + 1), chunkLength + 1));
                }
                for (int i = longChunkCount; i < chunkCount; i++)
                {
                    // Later chunks start after the longChunkCount longer ones, so the chunks joined in order
                    // give back strPrintBarcode exactly.
                    barcodes.Add(strHeaderBarcode + strPrintBarcode.Substring(longChunkCount * (chunkLength + 1) + (i - longChunkCount) * chunkLength, chunkLength));
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }

            return barcodes;
        }

        /// <summary>
        /// Lay muc luc ngan sach theo menuid
        /// </summary>
        public static string[] getMucLucNganSach()
        {
            // Reads menuID and TieuMucHachToanVal from WinSettings.TTPeriodInfo and returns the
            // Message.xml texts listed for that pair. Most lists open with message 0127; those for
            // menus 59 and 47 do not. A menu or sub-value that no branch lists leaves result null.
            try
            {
                string menuId = WinSettings.TTPeriodInfo.menuID;
                string tieuMucHachToan = WinSettings.TTPeriodInfo.TieuMucHachToanVal;
                string[] result = null;
                // A new XMLMessage is built on each call, and every lookup below goes through it.
                XMLMessage xmlmessage = new XMLMessage("../Project/Message.xml");
                // Branches compare menuId as exact strings, so "4" does not match "04"; a null
                // menuId throws, and the error is logged and rethrown.
                if (menuId.Equals("15") || menuId.Equals("16"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0178")
                    };
                }
                else if (menuId.Equals("37"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0128")
                    };
                }
                else if (menuId.Equals("48") || menuId.Equals("49"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0190")
                    };
                }
                else if (menuId.Equals("50") || menuId.Equals("51"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0179"),
                        xmlmessage.GetMessage("0180"),
                        xmlmessage.GetMessage("0181"),
                        xmlmessage.GetMessage("0182"),
                        xmlmessage.GetMessage("0287")
                    };
                }
                else if (menuId.Equals("36") || menuId.Equals("35"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0134")
                    };
                }
                else if (menuId.Equals("31"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0366"),
                        xmlmessage.GetMessage("0367")
                    };
                }
                else if (menuId.Equals("70"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0191"),
                        xmlmessage.GetMessage("0192")
                    };
                }
                else if (menuId.Equals("81"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0258")
                    };
                }
                else if (menuId.Equals("82"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0289")
                    };
                }
                else if (menuId.Equals("04"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0193")
                    };
                }
                else if ((menuId.Equals("05") || menuId.Equals("79")) && !tieuMucHachToan.Equals("0"))
                {
                    // Reached for menu 05 or 79 only when the sub-value is not "0". Menu 79 also
                    // needs a value other than "0000", while menu 05 gets the same list even with
                    // "0000"; menu 79 with "0000" returns null.
                    if (!WinSettings.TTPeriodInfo.TieuMucHachToanVal.Equals("0000") && menuId.Equals("79"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0194")
                        };
                    }
                    else if (!menuId.Equals("79"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0194")
                        };
                    }
                }
                else if (menuId.Equals("11"))
                {
                    // For menus 11, 12 and 03 only the sub-values 1052, 1056 and 1057 give a list;
                    // any other value returns null.
                    if (tieuMucHachToan.Equals("1052"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0195")
                        };
                    }
                    else if (tieuMucHachToan.Equals("1056"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0196")
                        };
                    }
                    else if (tieuMucHachToan.Equals("1057"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0197")
                        };
                    }
                }
                else if (menuId.Equals("12"))
                {
                    if (tieuMucHachToan.Equals("1052"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0198")
                        };
                    }
                    else if (tieuMucHachToan.Equals("1056"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0199")
                        };
                    }
                    else if (tieuMucHachToan.Equals("1057"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0200")
                        };
                    }
                }
                else if (menuId.Equals("03"))
                {
                    if (tieuMucHachToan.Equals("1052"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0249")
                        };
                    }
                    else if (tieuMucHachToan.Equals("1056"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0250")
                        };
                    }
                    else if (tieuMucHachToan.Equals("1057"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0251")
                        };
                    }
                }
                else if (menuId.Equals("01"))
                {
                    // Among the branches that test the sub-value, menu 01 is the only one with a
                    // final else, so it always yields a list; its sub-value is matched against
                    // both four-digit and two-digit codes.
                    if (tieuMucHachToan.Equals("1704") || tieuMucHachToan.Equals("05") || tieuMucHachToan.Equals("08"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0202")
                        };
                    }
                    else if (tieuMucHachToan.Equals("1705") || tieuMucHachToan.Equals("01") || tieuMucHachToan.Equals("09"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0203")
                        };
                    }
                    else
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0201")
                        };
                    }
                }
                else if (menuId.Equals("73"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0348")
                    };
                }
                else if (menuId.Equals("56"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0355")
                    };
                }
                else if (menuId.Equals("59"))
                {
                    // Menu 59's list does not open with message 0127.
                    result = new[]
                    {
                        xmlmessage.GetMessage("0231"),
                        xmlmessage.GetMessage("0232"),
                        xmlmessage.GetMessage("0233"),
                        xmlmessage.GetMessage("0234"),
                        xmlmessage.GetMessage("0232")
                    };
                }
                else if (menuId.Equals("98"))
                {
                    // For menus 98, 08, 92, 40, 93, 44, 89 and 42 the sub-value must be "1", "2"
                    // or "3"; any other value returns null.
                    if (tieuMucHachToan.Equals("1"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0300")
                        };
                    }
                    else if (tieuMucHachToan.Equals("2"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0302")
                        };
                    }
                    else if (tieuMucHachToan.Equals("3"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0301")
                        };
                    }
                }
                else if (menuId.Equals("08"))
                {
                    if (tieuMucHachToan.Equals("1"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0420")
                        };
                    }
                    else if (tieuMucHachToan.Equals("2"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0422")
                        };
                    }
                    else if (tieuMucHachToan.Equals("3"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0421")
                        };
                    }
                }
                else if (menuId.Equals("92") || menuId.Equals("40"))
                {
                    if (tieuMucHachToan.Equals("1"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0303")
                        };
                    }
                    else if (tieuMucHachToan.Equals("2"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0305")
                        };
                    }
                    else if (tieuMucHachToan.Equals("3"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0304")
                        };
                    }
                }
                else if (menuId.Equals("93"))
                {
                    if (tieuMucHachToan.Equals("1"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0326")
                        };
                    }
                    else if (tieuMucHachToan.Equals("2"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0328")
                        };
                    }
                    else if (tieuMucHachToan.Equals("3"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0327")
                        };
                    }
                }
                else if (menuId.Equals("44"))
                {
                    if (tieuMucHachToan.Equals("1"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0417")
                        };
                    }
                    else if (tieuMucHachToan.Equals("2"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0419")
                        };
                    }
                    else if (tieuMucHachToan.Equals("3"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0418")
                        };
                    }
                }
                else if (menuId.Equals("89") || menuId.Equals("42"))
                {
                    if (tieuMucHachToan.Equals("1"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0329")
                        };
                    }
                    else if (tieuMucHachToan.Equals("2"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0331")
                        };
                    }
                    else if (tieuMucHachToan.Equals("3"))
                    {
                        result = new[]
                        {
                            xmlmessage.GetMessage("0127"),
                            xmlmessage.GetMessage("0330")
                        };
                    }
                }
                else if (menuId.Equals("32"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0359")
                    };
                }
                else if (menuId.Equals("34"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0360"),
                        xmlmessage.GetMessage("0496"),
                        xmlmessage.GetMessage("0361"),
                        xmlmessage.GetMessage("0362"),
                        xmlmessage.GetMessage("0363"),
                        xmlmessage.GetMessage("0495")
                    };
                }
                else if (menuId.Equals("96"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0308")
                    };
                }
                else if (menuId.Equals("25"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0322"),
                        xmlmessage.GetMessage("0323")
                    };
                }
                else if (menuId.Equals("26"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0320"),
                        xmlmessage.GetMessage("0321")
                    };
                }
                else if (menuId.Equals("80"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0333"),
                        xmlmessage.GetMessage("0334")
                    };
                }
                else if (menuId.Equals("29"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0374")
                    };
                }
                else if (menuId.Equals("21"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0444")
                    };
                }
                else if (menuId.Equals("47"))
                {
                    // Menu 47 returns a single entry, with no 0127 before it.
                    result = new[]
                    {
                        xmlmessage.GetMessage("0448")
                    };
                }
                else if (menuId.Equals("94"))
                {
                    // Menu 94 gives the same two messages as menu 04.
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0193")
                    };
                }
                else if (menuId.Equals("97"))
                {
                    result = new[]
                    {
                        xmlmessage.GetMessage("0127"),
                        xmlmessage.GetMessage("0455")
                    };
                }
                // Null when no branch or sub-branch matched, so callers get null rather than an
                // empty array.
                return result;
            }
            catch (Exception ex)
            {
                // Unlike the other methods here, the error is rethrown after logging, so callers
                // see the failure.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Calls the method named "ExportXML_" followed by index, found through GetMethod, on
        /// WinSettings.InstanceClass. Arguments are picked by parameter name rather than by
        /// position, so the target can declare any subset of the five known names in any order; an
        /// index with no such method does nothing.
        /// </summary>
        public static void ExportXML(XmlNode xmlNode, int index)
        {
            try
            {
                // For index 3 the name looked up is "ExportXML_3".
                MethodInfo method = GetMethod("ExportXML_" + index);
                if (method == null)
                    return;
                ParameterInfo[] parameters = method.GetParameters();
                // Slots whose parameter name matches no case below stay null, and those nulls are
                // passed to the target as they are.
                object[] args = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    string name;
                    if ((name = parameters[i].Name) != null)
                    {
                        // The switch compares names exactly and with case, so a parameter named
                        // "xmlnode" or "toKhaiInfo" would receive null.
                        switch (name)
                        {
                            case "ToKhaiInfo":
                                args[i] = WinSettings.ToKhaiInfo;
                                break;
                            case "TTinChung":
                                args[i] = WinSettings.TTinChung;
                                break;
                            case "PeriodInfo":
                                args[i] = WinSettings.TTPeriodInfo;
                                break;
                            case "xmlNode":
                                args[i] = xmlNode;
                                break;
                            case "header":
                                args[i] = WinSettings.HTKKHeaderInfo;
                                break;
                        }
                    }
                }
                // The args array is sized from GetParameters, so its length always matches what
                // Invoke needs. An exception thrown inside the target reaches the catch below
                // wrapped by reflection.
                method.Invoke(WinSettings.InstanceClass, args);
            }
            catch (Exception err)
            {
                // Failures here, including those of the invoked export method, are only logged and
                // not passed on to the caller.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, err);
            }
        }
    }
}
