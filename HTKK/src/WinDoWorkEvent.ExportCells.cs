/*
 * Prepares FarPoint Spread cells for export and printing, and later puts back their editing cell
 * types. Each cell arrives with a string cellType code, a raw value, a defaultValue pattern, and
 * 1-based row and column numbers, which are shifted by one before indexing the sheet.
 * SetCellExport turns the value into display text, including grouped and parenthesised numbers,
 * and resizes the row. SetCellExportExcel flattens checkbox, date, time and button cells into
 * plain text, and SetCellAfterExportExcel restores checkbox, mask and button cell types for those
 * codes. All methods read shared static state from WinSettings (MenuID, TTPeriodInfo,
 * isActionPrint), and each logs and swallows its own exceptions.
 */
using System;
using System.Collections.Generic;
using FarPoint.Win.Spread;

using System.Windows.Forms;
using System.Drawing;
using FarPoint.Win.Spread.CellType;

using System.Web.Services;
using System.Xml.Linq;
using System.Reflection;
using System.Management;
using Ionic.Zip;

using TAX.HTKK.ComputeHash;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities;
using TAX.HTKK.Business;

namespace HTKK
{
    public partial class WinDoWorkEvent
    {
        /// <summary>
        /// Writes the formatted display text for one cell at a 1-based position and fits the row
        /// height, with rules that depend on the current WinSettings.MenuID.
        /// </summary>
        public static void SetCellExport(SheetView sview, int iRow, int iCol, string cellType, string value,
            string defaultValue, int sheetIndex = 0, HTKKCMCTableInfo tableSInfo = null)
        {
            try
            {
                #region [  Djich Tu 04.DTHTBS(04/KHBS) to 02.BKTHTBS(02_1/KHBS) ]

                // The three arguments are passed by ref, so this call may rewrite the type code,
                // value or pattern; it must run before s is copied from value.
                FormatReport_01_1_KHBS(sview, iRow, iCol, ref cellType, ref value, ref defaultValue, sheetIndex, tableSInfo);

                #endregion [  Djich Tu 04.DTHTBS(04/KHBS) to 02.BKTHTBS(02_1/KHBS) ]

                string s = value;
                // =======================
                // cho mau 892.1_2013/KHBS chi tiêu [48_24 - W48] bi la mau header dong hồ ptien gtgt
                int fixNull = 0;
                if (iRow == 48 && iCol == HTKKFile.ColumnLettersToIndex("W"))
                    fixNull = 1;
                // =======================
                TextCellType t = new TextCellType();
                t.WordWrap = true;
                t.MaxLength = 500;
                // Clearing the formula first stops an existing formula from recomputing over the
                // text written below.
                sview.Cells[iRow - 1, iCol - 1].Formula = "";
                sview.Cells[iRow - 1, iCol - 1].CellType = t;
                // Codes not listed here keep the raw value unchanged as text.
                switch (cellType)
                {
                    case "2": //checkbox
                        // Any of TRUE (in any case), 1 or x becomes a lowercase x, and everything
                        // else becomes an empty cell.
                        if (s.ToUpper() == "TRUE" || s == "1" || s.ToUpper() == "X")
                            s = "x";
                        else
                            s = "";
                        break;
                    case "14": //"DD/MM/YYYY"
                        s = HTKKFormater.toDateDDMMYYYY(s, false);
                        break;
                    case "96": //"HH:MM:SS"
                        s = HTKKFormater.toTimeHHMMSS(s, false);
                        break;
                    case "94": //"DD/MM/YYYY HH:MM:SS"
                        s = HTKKFormater.toDateAndTimeDDMMYYYYHHMMSS(s, false);
                        break;
                    case "19": //"MM/YYYY"
                        s = HTKKFormater.toDateMMYYYY(s, false);
                        break;
                    case "16": //so thauu phan
                        #region [ So le thap phan]
                        // A zero amount on screen leaves the cell blank and returns early, which
                        // also skips the MenuID 38 cleanup and the row resize; when printing, zero
                        // goes on to be formatted.
                        if (ConvertHelpers.ConvertToDouble(s) == 0)
                        {
                            if (!WinSettings.isActionPrint)
                            {
                                sview.Cells[iRow - 1, iCol - 1].Text = "";
                                return;
                            }
                        }
                        int FormatSove = 0;
                        string Formatstr = "";
                        //lam tron
                        if ((WinSettings.MenuID == "78" || "U9".Equals(WinSettings.MenuID)) && WinSettings.TTPeriodInfo.DonViTinhMa == "NT" && iRow != 38)
                        {
                            System.Globalization.CultureInfo info1 = System.Globalization.CultureInfo.CreateSpecificCulture("da-DK");
                            Formatstr = "{0:0,0.00}";
                            s = string.Format(info1, Formatstr,
                                ConvertHelpers.ConvertToDouble(s));

                            #region [ format chu so - added by 22/5/2017 ]
                            // A leading minus becomes accounting brackets, so -1234.5 becomes
                            // (1.234,50).
                            if (s.IndexOf("-") == 0)
                                s = "(" + s.Substring(1) + ")";
                            #endregion [ format chu so - added by 22/5/2017 ]
                        }
                        else
                        {
                            // With no decimal pattern (empty or "0"), the amount is shown as a
                            // whole number with el-GR dot grouping.
                            if (HTKKFormater.isNullString(defaultValue) || defaultValue == "0")
                            {
                                System.Globalization.CultureInfo info1 = System.Globalization.CultureInfo.CreateSpecificCulture("el-GR");
                                // An exact zero is written as the literal 0 and the method returns
                                // without resizing the row.
                                if (ConvertHelpers.ConvertToDouble1(s) == 0)
                                {
                                    #region [ Added by 01/6/2017 ]
                                    sview.Cells[iRow - 1, iCol - 1].Text = "0";
                                    #endregion [ Added by 01/6/2017 ]
                                    return;
                                }
                                // The value is rounded before grouping, and the 0,0 pattern always
                                // prints at least two integer digits, e.g. 5 gives 05.
                                s = Math.Round(ConvertHelpers.ConvertToDouble(s), 0).ToString();
                                s = string.Format(info1, "{0:0,0}",
                                  ConvertHelpers.ConvertToDouble1(s));
                                #region [ format chu so - added by 22/5/2017 ]
                                // This strips the padded zero from short results, so 05 becomes 5.
                                if (s.Length <= 2 && s.IndexOf("0") == 0)
                                    s = s.Substring(1);

                                // A short negative such as -5, formatted as -05, becomes (5).
                                if (s.Length <= 3 && (s.IndexOf("-0") == 0 || s.IndexOf("(0") == 0))
                                    s = "(" + s.Substring(2) + ")";

                                // A longer negative such as -1234, formatted as -1.234, becomes
                                // (1.234).
                                if (s.IndexOf("-") == 0)
                                    s = "(" + s.Substring(1) + ")";
                                #endregion [ format chu so - added by 22/5/2017 ]
                            }
                            else
                            {
                                // A dot in defaultValue marks a decimal pattern, and the digits
                                // after its last dot set the number of decimals.
                                if (defaultValue.IndexOf(".") > -1) //so le
                                {
                                    // A zero amount shows the pattern text itself, e.g. 0.00, and
                                    // returns.
                                    if (ConvertHelpers.ConvertToDouble1(s) == 0)
                                    {
                                        #region [ Added by 01/6/2017 ]
                                        sview.Cells[iRow - 1, iCol - 1].Text = defaultValue;
                                        #endregion [ Added by 01/6/2017 ]
                                        return;
                                    }

                                    // For example, a pattern of 0.000 gives 3, so the format
                                    // becomes {0:0,0.000} and 1234.5 prints as 1.234,500.
                                    FormatSove = defaultValue.Substring(defaultValue.LastIndexOf(".") + 1).Length;
                                    System.Globalization.CultureInfo info = System.Globalization.CultureInfo.CreateSpecificCulture("da-DK");
                                    Formatstr = "{0:0,0." + HTKKFile.GetStrByLengh("0", FormatSove) + "}";
                                    s = string.Format(info, Formatstr,
                                        ConvertHelpers.ConvertToDouble(s));

                                    #region [ format chu so - added by 22/5/2017 ]
                                    if (s.IndexOf("-") == 0)
                                        s = "(" + s.Substring(1) + ")";
                                    #endregion [ format chu so - added by 22/5/2017 ]
                                }
                                else if (defaultValue.IndexOf(",") > -1) //so tron
                                {
                                    // A comma pattern such as 0,00 is handled the same way, but
                                    // trailing zero decimals are then trimmed below.
                                    if (ConvertHelpers.ConvertToDouble1(s) == 0)
                                    {
                                        #region [ Added by 01/6/2017 ]
                                        sview.Cells[iRow - 1, iCol - 1].Text = defaultValue;
                                        #endregion [ Added by 01/6/2017 ]
                                        return;
                                    }
                                    // The count is the number of characters after the last comma
                                    // in the pattern.
                                    FormatSove = defaultValue.Substring(defaultValue.LastIndexOf(",") + 1).Length;
                                    System.Globalization.CultureInfo info = System.Globalization.CultureInfo.CreateSpecificCulture("da-DK");
                                    Formatstr = "{0:0,0." + HTKKFile.GetStrByLengh("0", FormatSove) + "}";
                                    s = string.Format(info, Formatstr,
                                        ConvertHelpers.ConvertToDouble(s));

                                    #region [ format chu so - added by 22/5/2017 ]
                                    // When the integer part is zero, it is rebuilt as a single 0
                                    // with the sign kept, so 00,50 becomes 0,50 and -00,50 becomes
                                    // -0,50.
                                    if (ConvertHelpers.ConvertToDouble(s.Split(',')[0].Replace(".", "")) == 0)
                                        s = (s.IndexOf("-") == 0 ? "-" : "") + "0," + s.Split(',')[1];
                                    else
                                        s = s.TrimStart('0').Replace("," + defaultValue.Split(',')[1], "");

                                    if (s.IndexOf("-") == 0)
                                        s = "(" + s.Substring(1) + ")";

                                    // This write is repeated with the same s after the switch.
                                    sview.Cells[iRow - 1, iCol - 1].Text = s;
                                    #endregion [ format chu so - added by 22/5/2017 ]
                                }
                            }
                        }
                        #endregion
                        break;
                    default:
                        break;
                }
                // === 

                #region [ sua lan 2 cho mau TKhai01: 01/GTGT ] - added by 21/02/2017
                if (!string.IsNullOrEmpty(s) && s.IndexOf(",") > 0 && WinSettings.MenuID == "38")
                {
                    if (ConvertHelpers.ConvertToInt(s.Split(',')[1].Replace(")", ""), 0) == 0)
                    {
                        s = s.Split(',')[0];
                        if (s.StartsWith("("))
                            s += ")";
                    }
                }
                #endregion [ sua lan 2 cho mau TKhai01: 01/GTGT ] - added by 21/02/2017


                // ====
                sview.Cells[iRow - 1, iCol - 1].Text = s;

                // The preferred height is the height the row's content asks for after the new text
                // is written.
                Row rowSpread = sview.Rows[iRow - 1];
                float h = rowSpread.GetPreferredHeight();
                // For MenuID 68, only text longer than 30 characters grows the row, by five times
                // the ratio of preferred to current height; e.g. preferred 40 over current 20
                // gives 40 plus 10, so 50.
                if (WinSettings.MenuID == "68")
                {
                    if (s.Length > 30)
                    {
                        var maxA = h / rowSpread.Height;
                        h += (maxA * 5);    // Nhay 1 cho kho to bi mat' 
                        rowSpread.Height = h;
                    }
                }
                else if (WinSettings.MenuID == "33" && (iRow == 61 || iRow == 62))
                {
                    // khong lay duoc do cao don vi horizontal
                    // --> su dung luon header duoc set ban dau
                }
                else if (WinSettings.MenuID == "N7")
                {
                    // For MenuID N7, the row only grows, and the extra margin is eight times the
                    // ratio, so preferred 30 over current 20 gives 30 plus 12, so 42.
                    if (rowSpread.Height < h)
                    {
                        var maxA = h / rowSpread.Height;
                        h += (maxA * 8);    // Nhay 1 cho kho to bi mat' 
                        rowSpread.Height = h;
                    }
                }
                else
                {
                    // chinh do cao dong header theo noi dung
                    rowSpread.Height = h;
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and swallowed, so the cell may keep the text cell type
                // and cleared formula without its new text.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Flattens one cell to plain text for Excel export: the checkbox, date and time codes get
        /// the same text conversion as SetCellExport, and code 16 and unknown codes keep their
        /// current cell type and value.
        /// </summary>
        public static void SetCellExportExcel(SheetView sview, int iRow, int iCol, string cellType, string value, string defaultValue)
        {
            #region

            try
            {
                string s = value;
                switch (cellType)
                {
                    case "2": //checkbox
                        if (s.ToUpper() == "TRUE" || s == "1" || s.ToUpper() == "X")
                            s = "x";
                        else
                            s = "";
                        // Each listed case replaces the cell's type with a plain TextCellType
                        // before writing the converted text.
                        sview.Cells[iRow - 1, iCol - 1].CellType = new TextCellType();
                        sview.Cells[iRow - 1, iCol - 1].Text = s;
                        break;
                    case "14": //"DD/MM/YYYY"
                        s = HTKKFormater.toDateDDMMYYYY(s, false);
                        sview.Cells[iRow - 1, iCol - 1].CellType = new TextCellType();
                        sview.Cells[iRow - 1, iCol - 1].Text = s;
                        break;
                    case "96": //"HH:MM:SS"
                        s = HTKKFormater.toTimeHHMMSS(s, false);
                        sview.Cells[iRow - 1, iCol - 1].CellType = new TextCellType();
                        sview.Cells[iRow - 1, iCol - 1].Text = s;
                        break;
                    case "94": //"DD/MM/YYYY HH:MM:SS"
                        s = HTKKFormater.toDateAndTimeDDMMYYYYHHMMSS(s, false);
                        sview.Cells[iRow - 1, iCol - 1].CellType = new TextCellType();
                        sview.Cells[iRow - 1, iCol - 1].Text = s;
                        break;
                    case "19": //"MM/YYYY"
                        s = HTKKFormater.toDateMMYYYY(s, false);
                        sview.Cells[iRow - 1, iCol - 1].CellType = new TextCellType();
                        sview.Cells[iRow - 1, iCol - 1].Text = s;
                        break;
                    // A button cell becomes an empty text cell, so no button caption goes into the
                    // export.
                    case "15": //button
                        sview.Cells[iRow - 1, iCol - 1].CellType = new TextCellType();
                        sview.Cells[iRow - 1, iCol - 1].Value = "";
                        break;
                    case "16":
                        break;
                    default:
                        break;
                }

                // === 
                Row rowSpread = sview.Rows[iRow - 1];
                float h = rowSpread.GetPreferredHeight();
                // The row is resized only when it is more than 5 off the preferred height; e.g. a
                // height of 20 stays when 23 is preferred but becomes 26 when 26 is preferred.
                if (rowSpread.Height < h - 5 || rowSpread.Height > h + 5)
                    rowSpread.Height = h;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

            #endregion
        }

        /// <summary>
        /// Restores editing cell types for one cell, mirroring the codes that SetCellExportExcel
        /// turns into text, and writes the raw value rather than a formatted one.
        /// </summary>
        public static void SetCellAfterExportExcel(SheetView sview, int iRow, int iCol, string cellType, string value, string defaultValue)
        {
            #region

            try
            {
                string s = value;
                switch (cellType)
                {
                    case "2":
                        sview.Cells[iRow - 1, iCol - 1].CellType = new CheckBoxCellType();
                        sview.Cells[iRow - 1, iCol - 1].Text = value;
                        break;
                    case "14":
                        // Each mask uses a dot as the placeholder for unfilled digits, and the
                        // digit layout matches the date or time format of its code.
                        MaskCellType maskType1 = new MaskCellType();
                        maskType1.Mask = "00/00/0000";
                        maskType1.MaskChar = '.';
                        sview.Cells[iRow - 1, iCol - 1].CellType = maskType1;
                        sview.Cells[iRow - 1, iCol - 1].Text = value;
                        break;
                    case "96":
                        MaskCellType maskType2 = new MaskCellType();
                        maskType2.Mask = "00:00:00";
                        maskType2.MaskChar = '.';
                        sview.Cells[iRow - 1, iCol - 1].CellType = maskType2;
                        sview.Cells[iRow - 1, iCol - 1].Text = value;
                        break;
                    case "94":
                        MaskCellType maskType3 = new MaskCellType();
                        maskType3.Mask = "00/00/0000 00:00:00";
                        maskType3.MaskChar = '.';
                        sview.Cells[iRow - 1, iCol - 1].CellType = maskType3;
                        sview.Cells[iRow - 1, iCol - 1].Text = value;
                        break;
                    case "19":
                        MaskCellType maskType4 = new MaskCellType();
                        maskType4.Mask = "00/0000";
                        maskType4.MaskChar = '.';
                        sview.Cells[iRow - 1, iCol - 1].CellType = maskType4;
                        sview.Cells[iRow - 1, iCol - 1].Text = value;
                        break;
                    // Code 109 has no counterpart in the export methods and gets a four-digit
                    // mask.
                    case "109":
                        MaskCellType maskType5 = new MaskCellType();
                        maskType5.Mask = "0000";
                        maskType5.MaskChar = '.';
                        sview.Cells[iRow - 1, iCol - 1].CellType = maskType5;
                        sview.Cells[iRow - 1, iCol - 1].Text = value;
                        break;
                    case "15"://button
                        // The button's caption comes from defaultValue, it is drawn flat with blue
                        // text, it does not toggle, and no cell text is set.
                        ButtonCellType buttonType1 = new ButtonCellType();
                        buttonType1.TwoState = false;
                        buttonType1.Text = defaultValue;
                        buttonType1.ShadowSize = 0;
                        buttonType1.TextColor = Color.Blue;
                        sview.Cells[iRow - 1, iCol - 1].CellType = buttonType1;
                        break;
                    default:
                        break;
                }

                // === 
                Row rowSpread = sview.Rows[iRow - 1];
                float h = rowSpread.GetPreferredHeight();
                // This uses the same 5-unit tolerance as SetCellExportExcel.
                if (rowSpread.Height < h - 5 || rowSpread.Height > h + 5)
                    rowSpread.Height = h;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

            #endregion
        }     

        /// <summary>
        /// Passes the export spread and sheet list to a SetFPSpreadExp method looked up by name,
        /// together with the period, declaration, general and header info held in WinSettings.
        /// </summary>
        public static void SetFPSpreadExp(FpSpread winFpExp, List<HTKKCMCSheetInfo> sheetInfos)
        {
            try
            {
                // The method is looked up by name at run time and invoked on
                // WinSettings.InstanceClass, so its signature must accept these six arguments in
                // this order.
                MethodInfo mInfo = GetMethod("SetFPSpreadExp");
                // If no such method is found, nothing happens and no error is logged.
                if (mInfo != null)
                    mInfo.Invoke(WinSettings.InstanceClass,
                        new Object[] { winFpExp, sheetInfos, 
                            WinSettings.TTPeriodInfo, WinSettings.ToKhaiInfo, 
                            WinSettings.TTinChung, WinSettings.HTKKHeaderInfo });
            }
            catch (Exception ex)
            {
                // Reflection wraps any exception thrown by the invoked method in a
                // TargetInvocationException, so the log records that wrapper.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }       
    }
}
