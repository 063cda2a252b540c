/*
 * Routes spreadsheet, export and validation events to handler methods found by name on the object
 * held in WinSettings.InstanceClass. Each dispatcher builds a method name from an event prefix,
 * usually followed by a sheet or table index. It fetches the method with GetMethod and fills an
 * argument array by matching each handler parameter's name against a fixed set of values: the
 * spread, the event's row and column, and shared WinSettings state such as ToKhaiInfo, TTinChung,
 * TTPeriodInfo, DicSheet and HTKKHeaderInfo. It then invokes the method on that same object. A
 * missing handler makes the step a no-op, or a pass for most Boolean checks, so handlers are
 * optional and can declare only the parameters they need. Errors are logged through HTKKFile.Log
 * instead of being thrown, and the Boolean dispatchers turn them into false.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;

using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Business;
using TAX.HTKK.ComputeHash;

using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System.Net.Security;
using Ionic.Zip;




namespace HTKK
{
    public partial class WinDoWorkEvent
    {
        // Call Log khi export xml header
        public static void ExportHeaderXML(XmlNode xmlNode, int index)
        {
            // Passes the xmlNode being exported to the handler chosen by index, so index 2 calls
            // ExportHeaderXML_2. The handler's return value is ignored, so any result has to be
            // written into the node or into the shared WinSettings objects.
            try
            {
                MethodInfo myMethodInfo = GetMethod("ExportHeaderXML_" + index);
                // With no handler for this index the header is exported without a form-specific
                // step, and nothing is logged.
                if (myMethodInfo == null) return;

                ParameterInfo[] parameters = myMethodInfo.GetParameters();
                // Slots whose parameter names match no case below stay null. Invoke passes a null
                // to a reference-type parameter as null and to a value-type parameter as its
                // default value, such as 0 or false.
                object[] args = new object[parameters.Length];

                for (int i = 0; i < parameters.Length; i++)
                {
                    // Matching is by exact, case-sensitive parameter name rather than by position,
                    // so a handler may declare any subset of these names in any order.
                    switch (parameters[i].Name)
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
                    }
                }
                // Invoke wraps any exception raised inside the handler in a
                // TargetInvocationException, which the catch below logs. An argument whose type
                // does not fit its parameter makes Invoke throw an ArgumentException, which is
                // logged the same way.
                myMethodInfo.Invoke(WinSettings.InstanceClass, args);
            }
            catch (Exception ex)
            {
                // The error is logged under this dispatcher's name and swallowed, so the caller
                // sees a normal return.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // Call Log khi export xml table
        public static void ExportTableF7XML(FpSpread winFpSpread, XmlNode xmlNode, int index)
        {
            // Follows the same pattern as the header export, but the handler name carries the
            // table index (index 0 calls ExportTableF7XML_0), and the handler can also receive the
            // spread through a winFpSpread parameter.
            try
            {
                MethodInfo myMethodInfo = GetMethod("ExportTableF7XML_" + index);
                if (myMethodInfo == null) return;

                ParameterInfo[] parameters = myMethodInfo.GetParameters();
                object[] args = new object[parameters.Length];

                for (int i = 0; i < parameters.Length; i++)
                {
                    switch (parameters[i].Name)
                    {
                        case "winFpSpread":
                            args[i] = winFpSpread;
                            break;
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
                    }
                }
                // As with the header export, the handler's return value is dropped.
                myMethodInfo.Invoke(WinSettings.InstanceClass, args);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        
        public static void ButtonClick(FarPoint.Win.Spread.FpSpread winFpSpread, int idxRow, int idxCol)
        {
            // The handler is chosen by the active sheet, not by the clicked cell. A click on the
            // third sheet (ActiveSheetIndex 2) runs ButtonClick_2 with the clicked idxRow and
            // idxCol.
            try
            {
                MethodInfo myMethodInfo = GetMethod("ButtonClick_" + winFpSpread.ActiveSheetIndex.ToString());
                // When the active sheet has no button handler, the spread's layout is resumed here
                // before returning.
                if (myMethodInfo == null)
                {
                    winFpSpread.ResumeLayout();
                    return;
                }

                ParameterInfo[] parameters = myMethodInfo.GetParameters();
                object[] args = new object[parameters.Length];

                for (int i = 0; i < parameters.Length; i++)
                {
                    switch (parameters[i].Name)
                    {
                        case "winFpSpread":
                            args[i] = winFpSpread;
                            break;
                        case "ToKhaiInfo":
                            args[i] = WinSettings.ToKhaiInfo;
                            break;
                        case "TTinChung":
                            args[i] = WinSettings.TTinChung;
                            break;
                        case "PeriodInfo":
                            args[i] = WinSettings.TTPeriodInfo;
                            break;
                        case "DicSheet":
                            args[i] = WinSettings.DicSheet;
                            break;
                        case "HeaderInfo":
                            args[i] = WinSettings.HTKKHeaderInfo;
                            break;
                        case "idxRow":
                            args[i] = idxRow;
                            break;
                        case "idxCol":
                            args[i] = idxCol;
                            break;
                        // Obj starts as null and is the slot through which a handler can hand back
                        // a result. The post-processing below reads the last argument whatever its
                        // name, so a handler returning a result must declare it as its final ref
                        // or out parameter.
                        case "Obj":
                            args[i] = null;
                            break;
                    }
                }

                // For ref and out parameters, Invoke copies the values the handler assigned back
                // into args, which is how the result reaches the checks below.
                myMethodInfo.Invoke(WinSettings.InstanceClass, args);

                if (WinSettings.MenuID == "95")// Phụ lục 01-1/BK bảng kê thu nhập cá nhân
                {
                    // Menu 95 expects the last argument to be a List<HTKKCMCRowValue> of rows to
                    // add. Any other type makes the cast throw, which is logged, and a handler
                    // with no parameters makes the index -1 throw in the same way.
                    List<HTKKCMCRowValue> newRowDetail = (List<HTKKCMCRowValue>)args[parameters.Length - 1];
                    // A null or empty list means the handler produced no rows, and the sheet is
                    // left as it is.
                    if (newRowDetail != null && newRowDetail.Count > 0)
                    {
                        // New rows always go into the first sheet, laid out from the first
                        // SheetInfo, whichever sheet was clicked.
                        WinSpreadProcess.InserRowTKDkNPT(winFpSpread.Sheets[0], WinSettings.ToKhaiInfo.SheetInfos[0], newRowDetail);
                        // After the insertion, every table of that first SheetInfo is reindexed on
                        // the active sheet, so the table templates follow the rows that were
                        // shifted.
                        for (int i = 0; i < WinSettings.ToKhaiInfo.SheetInfos[0].Tables.Count; i++)
                            WinSpreadProcess.fpSpReindexingTableTemplate(winFpSpread.ActiveSheet, WinSettings.ToKhaiInfo.SheetInfos[0].Tables[i]);
                    }
                }
                else if ((WinSettings.MenuID == "01" || WinSettings.MenuID == "I5") && (winFpSpread.ActiveSheetIndex == 0))
                {
                    // For menus 01 and I5 on the first sheet, the last argument is read as a
                    // change flag through ConvertToBool.
                    bool isChange = ConvertHelpers.ConvertToBool(args[parameters.Length - 1]);
                    if (isChange)
                    {
                        // When the flag is set, the data on sheets 1 and 3 is cleared, but only on
                        // sheets that are currently visible. A spread with fewer than four sheets
                        // makes the Sheets[3] lookup throw, which is logged.
                        if (winFpSpread.Sheets[1].Visible) WinSpreadProcess.ClearData(winFpSpread, 1, false);
                        if (winFpSpread.Sheets[3].Visible) WinSpreadProcess.ClearData(winFpSpread, 3, false);
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public static void CellChange(FarPoint.Win.Spread.FpSpread winFpSpread, int sheetIndex, long iRow, long iCol)
        {
            // Dispatches a cell change to CellChange_<sheetIndex>. The sheet index comes from the
            // caller, not from ActiveSheetIndex. Row and column are passed as long, and reflection
            // does not narrow values, so a handler's iRow and iCol parameters must accept a long.
            try
            {
                MethodInfo myMethodInfo = GetMethod("CellChange_" + sheetIndex.ToString());
                if (myMethodInfo == null) return;

                ParameterInfo[] parameters = myMethodInfo.GetParameters();
                object[] args = new object[parameters.Length];

                for (int i = 0; i < parameters.Length; i++)
                {
                    switch (parameters[i].Name)
                    {
                        case "winFpSpread":
                            args[i] = winFpSpread;
                            break;
                        case "ToKhaiInfo":
                            args[i] = WinSettings.ToKhaiInfo;
                            break;
                        case "TTinChung":
                            args[i] = WinSettings.TTinChung;
                            break;
                        case "PeriodInfo":
                            args[i] = WinSettings.TTPeriodInfo;
                            break;
                        case "iRow":
                            args[i] = iRow;
                            break;
                        case "iCol":
                            args[i] = iCol;
                            break;
                    }
                }
                myMethodInfo.Invoke(WinSettings.InstanceClass, args);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public static void CellChangeBeforClickTab(FarPoint.Win.Spread.FpSpread winFpSpread, int sheetIndex, long iRow, long iCol)
        {
            try
            {
                // Only menu 33 replays the change handler here, and for every other menu this call
                // does nothing. CellChange logs its own errors, so those never reach this catch.
                if (WinSettings.MenuID != "33") return;
                CellChange(winFpSpread, sheetIndex, iRow, iCol);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // Call Log cell change
        public static void CellEditchange(FarPoint.Win.Spread.FpSpread winFpSpread, int sheetIndex, long iRow, long iCol)
        {
            try
            {
                // The handler name uses the exact casing CellEditchange_<sheetIndex>, for example
                // CellEditchange_0. Type.GetMethod compares names case-sensitively, so a method
                // spelled CellEditChange_0 is not found.
                MethodInfo myMethodInfo = GetMethod("CellEditchange_" + sheetIndex);
                if (myMethodInfo == null) return;

                ParameterInfo[] parameters = myMethodInfo.GetParameters();
                object[] args = new object[parameters.Length];

                for (int i = 0; i < parameters.Length; i++)
                {
                    switch (parameters[i].Name)
                    {
                        case "winFpSpread":
                            args[i] = winFpSpread;
                            break;
                        case "ToKhaiInfo":
                            args[i] = WinSettings.ToKhaiInfo;
                            break;
                        case "TTinChung":
                            args[i] = WinSettings.TTinChung;
                            break;
                        case "PeriodInfo":
                            args[i] = WinSettings.TTPeriodInfo;
                            break;
                        case "iRow":
                            args[i] = iRow;
                            break;
                        case "iCol":
                            args[i] = iCol;
                            break;
                    }
                }
                myMethodInfo.Invoke(WinSettings.InstanceClass, args);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public static void CellClick(FarPoint.Win.Spread.FpSpread winFpSpread, int sheetIndex, long iRow, long iCol)
        {
            try
            {
                // Dispatches a cell click to CellClick_<sheetIndex> with the clicked row and
                // column, using the same name-matched arguments as CellChange.
                MethodInfo myMethodInfo = GetMethod("CellClick_" + sheetIndex.ToString());
                if (myMethodInfo == null) return;

                ParameterInfo[] parameters = myMethodInfo.GetParameters();
                object[] args = new object[parameters.Length];

                for (int i = 0; i < parameters.Length; i++)
                {
                    switch (parameters[i].Name)
                    {
                        case "winFpSpread":
                            args[i] = winFpSpread;
                            break;
                        case "ToKhaiInfo":
                            args[i] = WinSettings.ToKhaiInfo;
                            break;
                        case "TTinChung":
                            args[i] = WinSettings.TTinChung;
                            break;
                        case "PeriodInfo":
                            args[i] = WinSettings.TTPeriodInfo;
                            break;
                        case "iRow":
                            args[i] = iRow;
                            break;
                        case "iCol":
                            args[i] = iCol;
                            break;
                    }
                }
                myMethodInfo.Invoke(WinSettings.InstanceClass, args);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // Call Log leave cell
        public static void LeaveCell(FarPoint.Win.Spread.FpSpread winFpSpread, int sheetIndex, long iRow, long iCol, long iNewRow, long iNewCol)
        {
            try
            {
                // Offers both the cell being left (iRow, iCol) and the destination (iNewRow,
                // iNewCol). A handler that declares only the first pair still runs, because values
                // are supplied only for the names it asks for.
                MethodInfo myMethodInfo = GetMethod("LeaveCell_" + sheetIndex.ToString());
                if (myMethodInfo == null) return;

                ParameterInfo[] parameters = myMethodInfo.GetParameters();
                object[] args = new object[parameters.Length];

                for (int i = 0; i < parameters.Length; i++)
                {
                    switch (parameters[i].Name)
                    {
                        case "winFpSpread":
                            args[i] = winFpSpread;
                            break;
                        case "ToKhaiInfo":
                            args[i] = WinSettings.ToKhaiInfo;
                            break;
                        case "TTinChung":
                            args[i] = WinSettings.TTinChung;
                            break;
                        case "PeriodInfo":
                            args[i] = WinSettings.TTPeriodInfo;
                            break;
                        case "iRow":
                            args[i] = iRow;
                            break;
                        case "iCol":
                            args[i] = iCol;
                            break;
                        case "iNewRow":
                            args[i] = iNewRow;
                            break;
                        case "iNewCol":
                            args[i] = iNewCol;
                            break;
                    }
                }
                myMethodInfo.Invoke(WinSettings.InstanceClass, args);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // Call Log enter cell
        public static void EnterCell(FarPoint.Win.Spread.FpSpread winFpSpread, int sheetIndex, long iRow, long iCol)
        {
            try
            {
                // Routes to EnterCell_<sheetIndex> with the entered cell. Unlike LeaveCell, no
                // other position is offered.
                MethodInfo myMethodInfo = GetMethod("EnterCell_" + sheetIndex.ToString());
                if (myMethodInfo == null) return;

                ParameterInfo[] parameters = myMethodInfo.GetParameters();
                object[] args = new object[parameters.Length];

                for (int i = 0; i < parameters.Length; i++)
                {
                    switch (parameters[i].Name)
                    {
                        case "winFpSpread":
                            args[i] = winFpSpread;
                            break;
                        case "ToKhaiInfo":
                            args[i] = WinSettings.ToKhaiInfo;
                            break;
                        case "TTinChung":
                            args[i] = WinSettings.TTinChung;
                            break;
                        case "PeriodInfo":
                            args[i] = WinSettings.TTPeriodInfo;
                            break;
                        case "iRow":
                            args[i] = iRow;
                            break;
                        case "iCol":
                            args[i] = iCol;
                            break;
                    }
                }
                myMethodInfo.Invoke(WinSettings.InstanceClass, args);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // Call Log Trước khi print
        public static bool SetActivePrintSheet(FarPoint.Win.Spread.FpSpread winFpSpread, int sheetIndex)
        {
            try
            {
                // Returns true when the sheet at sheetIndex may be printed and false when it is
                // held back.
                MethodInfo myMethodInfo = GetMethod("SetActivePrintSheet_" + sheetIndex.ToString());
                if (myMethodInfo == null) return true;

                ParameterInfo[] parameters = myMethodInfo.GetParameters();
                object[] args = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    switch (parameters[i].Name)
                    {
                        case "winFpSpread":
                            args[i] = winFpSpread;
                            break;
                        case "ToKhaiInfo":
                            args[i] = WinSettings.ToKhaiInfo;
                            break;
                        case "TTinChung":
                            args[i] = WinSettings.TTinChung;
                            break;
                        case "PeriodInfo":
                            args[i] = WinSettings.TTPeriodInfo;
                            break;
                        // output starts as null and is meant to be filled by a ref or out handler
                        // parameter, whose value Invoke writes back into args.
                        case "output":
                            args[i] = null;
                            break;
                    }
                }
                // For a void handler the value returned here is null, and only the written-back
                // arguments matter. For a bool handler, a result of true becomes false below, so
                // that sheet is not printed, and a result of false becomes true.
                object hideInPrint = myMethodInfo.Invoke(WinSettings.InstanceClass, args);
                // A handler written as a bool function (the forms' SetActivePrintSheet_1) answers
                // whether the sheet is kept out of the printing (its hideInPrint).
                if (myMethodInfo.ReturnType == typeof(bool)) return !(bool)hideInPrint;
                // Otherwise the print decision is taken from the last argument, whatever its name,
                // so a handler's "output" ref/out parameter must come last. A missing handler
                // allows printing, while any exception blocks it by returning false.
                return ConvertHelpers.ConvertToBool(args[args.Length - 1]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        public static void KeyPress(FarPoint.Win.Spread.FpSpread winFpSpread, int idxSheet, int idxRow, int idxCol, KeyPressEventArgs e, Keys keyData = Keys.None)
        {
            try
            {
                // One KeyPress handler serves all sheets and receives the sheet as idxSheet
                // instead of having it in its name. keyData stays Keys.None when the caller has no
                // key code. e is the caller's own object, so a change the handler makes to it,
                // such as setting Handled, is visible to the caller.
                MethodInfo myMethodInfo = GetMethod("KeyPress");
                if (myMethodInfo == null) return;

                ParameterInfo[] parameters = myMethodInfo.GetParameters();
                object[] args = new object[parameters.Length];

                for (int i = 0; i < parameters.Length; i++)
                {
                    switch (parameters[i].Name)
                    {
                        case "winFpSpread":
                            args[i] = winFpSpread;
                            break;
                        case "ToKhaiInfo":
                            args[i] = WinSettings.ToKhaiInfo;
                            break;
                        case "TTinChung":
                            args[i] = WinSettings.TTinChung;
                            break;
                        case "PeriodInfo":
                            args[i] = WinSettings.TTPeriodInfo;
                            break;
                        case "HeaderInfo":
                            args[i] = WinSettings.HTKKHeaderInfo;
                            break;
                        case "idxSheet":
                            args[i] = idxSheet;
                            break;
                        case "idxRow":
                            args[i] = idxRow;
                            break;
                        case "idxCol":
                            args[i] = idxCol;
                            break;
                        case "e":
                            args[i] = e;
                            break;
                        case "keyData":
                            args[i] = keyData;
                            break;
                    }
                }
                myMethodInfo.Invoke(WinSettings.InstanceClass, args);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // Call Log tạo id trên bảng
        public static void AutoBindData(FarPoint.Win.Spread.FpSpread winFpSpread, int sheetIndex)
        {
            try
            {
                // Runs AutoBindData_<sheetIndex>. It can hand the handler the sheet itself as
                // sView, taken from Sheets[sheetIndex] rather than the active sheet. An index past
                // the spread's sheet count throws only when the handler asks for sView, and that
                // error is logged.
                MethodInfo myMethodInfo = GetMethod("AutoBindData_" + sheetIndex.ToString());
                if (myMethodInfo == null) return;

                ParameterInfo[] parameters = myMethodInfo.GetParameters();
                object[] args = new object[parameters.Length];

                for (int i = 0; i < parameters.Length; i++)
                {
                    switch (parameters[i].Name)
                    {
                        case "winFpSpread":
                            args[i] = winFpSpread;
                            break;
                        case "ToKhaiInfo":
                            args[i] = WinSettings.ToKhaiInfo;
                            break;
                        case "TTinChung":
                            args[i] = WinSettings.TTinChung;
                            break;
                        case "PeriodInfo":
                            args[i] = WinSettings.TTPeriodInfo;
                            break;
                        case "HeaderInfo":
                            args[i] = WinSettings.HTKKHeaderInfo;
                            break;
                        case "DicSheet":
                            args[i] = WinSettings.DicSheet;
                            break;
                        case "sView":
                            args[i] = winFpSpread.Sheets[sheetIndex];
                            break;
                    }
                }
                myMethodInfo.Invoke(WinSettings.InstanceClass, args);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // Call Log Trước khi tạo bảng và lấy data
        public static void PreBindData(FarPoint.Win.Spread.FpSpread winFpSpread)
        {
            try
            {
                // A single handler serves the whole form, with no sheet index. It can receive the
                // spread, the shared settings and the header info, but no row, column or sheet.
                MethodInfo myMethodInfo = GetMethod("PreBindData");
                if (myMethodInfo == null) return;

                ParameterInfo[] parameters = myMethodInfo.GetParameters();
                object[] args = new object[parameters.Length];

                for (int i = 0; i < parameters.Length; i++)
                {
                    switch (parameters[i].Name)
                    {
                        case "winFpSpread":
                            args[i] = winFpSpread;
                            break;
                        case "ToKhaiInfo":
                            args[i] = WinSettings.ToKhaiInfo;
                            break;
                        case "TTinChung":
                            args[i] = WinSettings.TTinChung;
                            break;
                        case "PeriodInfo":
                            args[i] = WinSettings.TTPeriodInfo;
                            break;
                        case "HeaderInfo":
                            args[i] = WinSettings.HTKKHeaderInfo;
                            break;
                    }
                }
                myMethodInfo.Invoke(WinSettings.InstanceClass, args);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        // Call Log Sau khi tạo bảng và lấy data
        public static void UpdateFormula(FarPoint.Win.Spread.FpSpread winFpSpread, int sheetIndex)
        {
            try
            {
                // Runs UpdateFormula_<sheetIndex>. This is the only dispatcher here that can pass
                // WinSettings.KHBS to a handler.
                if (GetMethod("UpdateFormula_" + sheetIndex.ToString()) == null) return;

                MethodInfo myMethodInfo = GetMethod("UpdateFormula_" + sheetIndex.ToString());
                ParameterInfo[] parameters = myMethodInfo.GetParameters();
                object[] args = new object[parameters.Length];

                for (int i = 0; i < parameters.Length; i++)
                {
                    switch (parameters[i].Name)
                    {
                        case "winFpSpread":
                            args[i] = winFpSpread;
                            break;
                        case "ToKhaiInfo":
                            args[i] = WinSettings.ToKhaiInfo;
                            break;
                        case "TTinChung":
                            args[i] = WinSettings.TTinChung;
                            break;
                        case "PeriodInfo":
                            args[i] = WinSettings.TTPeriodInfo;
                            break;
                        case "KHBS":
                            args[i] = WinSettings.KHBS;
                            break;
                    }
                }
                myMethodInfo.Invoke(WinSettings.InstanceClass, args);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public static MethodInfo GetMethod(string strMethod)
        {
            try
            {
                // Looks up methods on the runtime type of the current handler object. A null
                // InstanceClass throws here, which is logged, and the caller gets null as if no
                // handler existed.
                Type _type = WinSettings.InstanceClass.GetType();
                // Creating an instance needs a public parameterless constructor. Without one,
                // CreateInstance throws and every lookup on this type returns null.
                object o = Activator.CreateInstance(_type);
                // Type.GetMethod(string) finds only public methods and matches the name exactly,
                // so handlers must be public. If two public overloads share the name, it throws
                // AmbiguousMatchException, and null is returned here too.
                return _type.GetMethod(strMethod);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public static MethodInfo[] GetMethods()
        {
            try
            {
                // Returns every public method of the handler type, including those inherited from
                // object. On the same failures as GetMethod, callers get null rather than an empty
                // array.
                Type _type = WinSettings.InstanceClass.GetType();
                object o = Activator.CreateInstance(_type);
                return _type.GetMethods();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public static object GetInstance(string strClassName)
        {
            try
            {
                // Maps a form code to a class name by stripping hyphens, underscores and dots. For
                // example, "A-1_B.2" becomes "A1B2", and the type TAX.HTKK.Business.A1B2 is then
                // loaded from the TAX.HTKK.Business assembly. All other characters are kept, so
                // the code must otherwise match the class name exactly.
                strClassName = strClassName.Replace("-", ""); //00-x
                strClassName = strClassName.Replace("_", "");
                strClassName = strClassName.Replace(".", "");
                // Type.GetType returns null when no such class exists. CreateInstance then throws,
                // which is logged and turned into a null result.
                Type _type = Type.GetType("TAX.HTKK.Business." + strClassName + ",TAX.HTKK.Business");
                return Activator.CreateInstance(_type);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public static string GetDefaultYear()
        {
            try
            {
                // No check for a missing handler is made first. With no GetDefaultYear method, or
                // one that returns null, the call throws, the error is logged, and the caller
                // receives null. Null is passed as the argument list, so the handler must take no
                // parameters.
                MethodInfo myMethodInfo = GetMethod("GetDefaultYear");
                return myMethodInfo.Invoke(WinSettings.InstanceClass, null).ToString();
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }

        public static bool ValidatePeriod_mskYear()
        {
            bool output = false;
            try
            {
                // Arguments here are given by position, not by name. The handler must take exactly
                // one parameter, which receives WinSettings.TTPeriodInfo.
                MethodInfo myMethodInfo = GetMethod("ValidatePeriod_mskYear");
                if (myMethodInfo != null)
                {
                    object[] args = new object[1];
                    
                    args[0] = WinSettings.TTPeriodInfo;
                    // A missing handler accepts the period. A parameter-count mismatch, an
                    // exception inside the handler, or a result that is not a bool all end in
                    // false through the catch.
                    output = (bool)myMethodInfo.Invoke(WinSettings.InstanceClass, args);
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                output = false;
            }
            return output;
        }

        public static bool ValidatePeriod_axfpsPhuLuc(FpSpread winFpSpread)
        {
            bool output = false;
            try
            {
                // Arguments are matched by name, like the event dispatchers. ToKhaiInfo is not
                // among the offered names, so a handler parameter with that name receives null.
                // The handler's bool is returned as it is: true when there is no handler and false
                // on any error.
                MethodInfo myMethodInfo = GetMethod("ValidatePeriod_axfpsPhuLuc");
                if (myMethodInfo != null)
                {
                    ParameterInfo[] parameters = myMethodInfo.GetParameters();
                    object[] args = new object[parameters.Length];

                    for (int i = 0; i < parameters.Length; i++)
                    {
                        switch (parameters[i].Name)
                        {
                            case "winFpSpread":
                                args[i] = winFpSpread;
                                break;
                            case "TTinChung":
                                args[i] = WinSettings.TTinChung;
                                break;
                            case "PeriodInfo":
                                args[i] = WinSettings.TTPeriodInfo;
                                break;
                            case "HeaderInfo":
                                args[i] = WinSettings.HTKKHeaderInfo;
                                break;
                        }
                    }
                    output = (bool)myMethodInfo.Invoke(WinSettings.InstanceClass, args);
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                output = false;
            }
            return output;
        }

        public static bool ValidatePeriod_ALL()
        {
            bool output = false;
            try
            {
                // Follows the same rules, but here DicSheet is offered and the spread is not, so a
                // parameter named winFpSpread receives null.
                MethodInfo myMethodInfo = GetMethod("ValidatePeriod_ALL");
                if (myMethodInfo == null) return true;

                ParameterInfo[] parameters = myMethodInfo.GetParameters();
                object[] args = new object[parameters.Length];

                for (int i = 0; i < parameters.Length; i++)
                {
                    switch (parameters[i].Name)
                    {
                        case "DicSheet":
                            args[i] = WinSettings.DicSheet;
                            break;
                        case "TTinChung":
                            args[i] = WinSettings.TTinChung;
                            break;
                        case "PeriodInfo":
                            args[i] = WinSettings.TTPeriodInfo;
                            break;
                        case "HeaderInfo":
                            args[i] = WinSettings.HTKKHeaderInfo;
                            break;
                    }
                }
                output = (bool)myMethodInfo.Invoke(WinSettings.InstanceClass, args);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                output = false;
            }
            return output;
        }

        public static bool CheckThangQuyTuNgayDenNgay(string fullNameDataFileToKhaiChinh, string strFileNameExtend, ref string returnMess)
        {
            try
            {
                bool output = false;
                // Returns the handler's verdict and copies its message into returnMess. With no
                // handler the check passes without touching returnMess.
                MethodInfo myMethodInfo = GetMethod("CheckThangQuyTuNgayDenNgay");
                if (myMethodInfo != null)
                {
                    ParameterInfo[] parameters = myMethodInfo.GetParameters();
                    object[] args = new object[parameters.Length];
                    // indexOut records where errorMess sits, so its written-back value can be
                    // copied to returnMess after the call. A value of -1 means the handler
                    // declares no message parameter.
                    int indexOut = -1;
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        switch (parameters[i].Name)
                        {
                            case "fullNameDataFileToKhaiChinh":
                                args[i] = fullNameDataFileToKhaiChinh;
                                break;
                            case "strFileNameExtend":
                                args[i] = strFileNameExtend;
                                break;
                            // This dispatcher matches the lowercase name periodInfo, not the
                            // PeriodInfo used elsewhere, so a handler declaring PeriodInfo here
                            // receives null.
                            case "periodInfo":
                                args[i] = WinSettings.TTPeriodInfo;
                                break;
                            case "errorMess":
                                // returnMess seeds the slot, so a handler taking errorMess by ref
                                // starts from the caller's current text.
                                args[i] = returnMess;
                                indexOut = i;
                                break;
                        }
                    }
                    // If the handler leaves errorMess null, the ToString call below throws. The
                    // error is then logged, false is returned, and returnMess keeps the value it
                    // had before the call.
                    output = (bool)myMethodInfo.Invoke(WinSettings.InstanceClass, args);
                    //Nếu có output thì return message
                    if (indexOut != -1) returnMess = args[indexOut].ToString();
                    return output;
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        public static bool CheckDuplicateMonInYear(string fileName, string afterName)
        {
            bool output = false;
            try
            {
                // Arguments are positional, as in ValidatePeriod_mskYear. The handler must take
                // exactly two parameters, with fileName first and afterName second.
                MethodInfo myMethodInfo = GetMethod("CheckDuplicateMonInYear");
                if (myMethodInfo != null)
                {
                    object[] args = new object[2];
                    args[0] = fileName;
                    args[1] = afterName;
                    // No handler counts as passing the check. A count or type mismatch, a handler
                    // exception or a result that is not a bool returns false.
                    output = (bool)myMethodInfo.Invoke(WinSettings.InstanceClass, args);
                }
                else
                    output = true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                output = false;
            }
            return output;
        }
    }
}
