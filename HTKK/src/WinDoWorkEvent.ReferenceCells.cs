/*
 * Fills cells of a form sheet from the cells they reference. ProcessSelectedCell turns the code
 * held in a referenced cell into a value for the cell that points at it. ProcessParentCell derives
 * a parent cell's code, then its name, from a child cell's selected code. Both walk the same
 * structures in the same order: the sheet's static cells, then each table's header cells, row
 * values and footer cells. They log exceptions through HTKKFile.Log and never rethrow them. The
 * two GetValueFromSelectedCell overloads map a code by control type, through place-name lookups or
 * a reverse catalogue lookup; the second overload writes only into an empty target.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using HTKK;
using System.Xml.XPath;
using TAX.HTKK.Utilities.Entity;

using TAX.HTKK.Utilities.Core;

using TAX.HTKK.Utilities;
namespace HTKK
{
    /// <summary>
    /// CHỨA LỚP CÁC HÀM XỬ LÝ TRONG SỰ KIỆN
    /// </summary>
    public partial class WinDoWorkEvent
    {

        #region Hàm xử lý ô tham chiếu
        /// <summary>
        /// Hàm xử lý ô tham chiếu
        /// </summary>
        /// <param name="sInfo"></param>
        public static void ProcessSelectedCell(HTKKCMCSheetInfo sInfo)
        {
            // Any exception that reaches this outer catch ends the whole pass, including the table
            // steps below. Only the per-column try in the header scan recovers locally.
            try
            {
                // Each cell with a selected value points at another static cell by order number,
                // and it is filled from that cell's value.
                List<HTKKCMCCellInfo> lstCbxCell = sInfo.StaticCells.FindAll(
                    cell => cell.CellSelectedValue != null);

                for (int k = 0; k < lstCbxCell.Count; k++)
                {
                    // The selected value is converted and parsed with int.Parse, then matched
                    // against IntOrder. Text that does not parse throws, and the outer catch ends
                    // the method. If no cell has that order, StaticCell is null and the copy is
                    // skipped.
                    HTKKCMCCellInfo StaticCell = sInfo.StaticCells.Find(_cell => _cell.IntOrder == int.Parse(HTKKFile.ConvertTemplateSoluong2ErrSolCode(lstCbxCell[k].CellSelectedValue)));
                    // This overload writes the mapped value over the target whatever the target
                    // already holds.
                    if (StaticCell != null)
                        GetValueFromSelectedCell(lstCbxCell[k], StaticCell);
                    // ParentCell is the position of the parent cell. The parent is filled only
                    // when both the parent cell and the referenced code cell exist.
                    if (lstCbxCell[k].ParentCell != null)
                    {
                        // The parent is found by comparing CellTemplate with ParentCell, not by
                        // order number. It is filled using its own control type and the referenced
                        // cell's value.
                        HTKKCMCCellInfo staticCellChildent = sInfo.StaticCells.Find(_cell => _cell.CellTemplate.Equals(lstCbxCell[k].ParentCell));
                        if (staticCellChildent != null && StaticCell != null)
                            GetValueFromChildCell(staticCellChildent, staticCellChildent.Controltype, StaticCell.Value);

                    }
                }

                // Tables are skipped only when both large-data flags of this sheet equal "1". If
                // either flag is unset, the tables are processed. The flags are read from
                // WinSettings at sInfo.SheetIndex.
                if (WinSettings.ToKhaiInfo.SheetInfos[sInfo.SheetIndex].TaiDuLieuLon != "1" || WinSettings.ToKhaiInfo.SheetInfos[sInfo.SheetIndex].TaiDuLieuRatLon != "1")
                {
                    for (int i = 0; i < sInfo.Tables.Count; i++)
                    {
                        HTKKCMCTableInfo tbinf = sInfo.Tables[i];
                        // Header cells are mapped in place before the rows, each using its own
                        // selected value.
                        for (int util_index = 0; util_index < tbinf.Header.StaticCells.Count; util_index++)
                        {
                            if (tbinf.Header.StaticCells[util_index].CellSelectedValue != null)
                            {
                                GetValueFromSelectedCell(tbinf.Header.StaticCells[util_index], tbinf.Header.StaticCells[util_index].CellSelectedValue);
                            }
                        }

                        // Maps a column's position in RowsInfo.Cells to three numbers. [0] is the
                        // numeric control type, 0 for DC_ types. [1] is the position of the column
                        // named by indexColumnSelectedValue. [2] is the position of the column
                        // named by ChildValue. Each position is -1 when not found. The map is
                        // built once per table and reused for every row.
                        Dictionary<int, int[]> headerRowCells = new Dictionary<int, int[]>();
                        int[] maCtSelected;
                        for (int j1 = 0; j1 < tbinf.RowsInfo.Cells.Count; j1++)
                        {
                            HTKKCMCTableCellInfo headerRow = tbinf.RowsInfo.Cells[j1];
                            try
                            {
                                // Only columns with at least one reference letter get a map entry.
                                // Columns without an entry are skipped in the row loop.
                                if (!string.IsNullOrEmpty(headerRow.indexColumnSelectedValue) || !string.IsNullOrEmpty(headerRow.ChildValue))
                                {
                                    maCtSelected = new int[] { 0, -1, -1 };
                                    // Both DC_ branches give 0, with or without _M_, so the DC_
                                    // type reaches the row loop only through Controltype itself.
                                    if (headerRow.Controltype != null && headerRow.Controltype.Length >= 3 && headerRow.Controltype.Substring(0, 3) == "DC_" && headerRow.Controltype.IndexOf("_M_") < 0)
                                    {
                                        maCtSelected[0] = 0;
                                    }
                                    else if (headerRow.Controltype != null && headerRow.Controltype.Length >= 3 && headerRow.Controltype.Substring(0, 3) == "DC_" && headerRow.Controltype.IndexOf("_M_") >= 0)
                                    {
                                        maCtSelected[0] = 0;
                                    }
                                    else
                                    {
                                        // A null Controltype gives 0 from Convert.ToInt32. Text
                                        // that is not a number throws, the catch below logs the
                                        // column's path and type, and the column gets no map
                                        // entry.
                                        maCtSelected[0] = Convert.ToInt32(headerRow.Controltype);
                                    }

                                    bool flagIndexColumn = false;
                                    bool flagChild = false;
                                    // Finds the positions whose ColIndex equals the index of the
                                    // given column letters. Once a match sets its flag, that slot
                                    // stops changing; until then each miss resets it to -1. The
                                    // slot therefore ends as the first match or -1. Example: if
                                    // the letters resolve to the ColIndex of the cell at position
                                    // 3, [1] becomes 3.
                                    for (int row_index = 0; row_index < tbinf.RowsInfo.Cells.Count; row_index++)
                                    {
                                        if (!flagIndexColumn && !string.IsNullOrEmpty(headerRow.indexColumnSelectedValue))
                                            if (tbinf.RowsInfo.Cells[row_index].CellTemplate.ColIndex == HTKKFile.ColumnLettersToIndex(headerRow.indexColumnSelectedValue))
                                            {
                                                maCtSelected[1] = row_index;
                                                flagIndexColumn = true;
                                            }
                                            else
                                                maCtSelected[1] = -1;

                                        if (!flagChild && !string.IsNullOrEmpty(headerRow.ChildValue))
                                            if (tbinf.RowsInfo.Cells[row_index].CellTemplate.ColIndex == HTKKFile.ColumnLettersToIndex(headerRow.ChildValue))
                                            {
                                                maCtSelected[2] = row_index;
                                                flagChild = true;
                                            }
                                            else
                                                maCtSelected[2] = -1;

                                        // The scan stops early only when both letters were given
                                        // and both were found. With a single letter it runs
                                        // through every column.
                                        if (flagIndexColumn && flagChild)
                                        {
                                            break;
                                        }
                                    }

                                    headerRowCells.Add(j1, maCtSelected);
                                }
                            }
                            catch (Exception ex)
                            {
                                HTKKFile.Log(MethodBase.GetCurrentMethod().Name + " path " + headerRow.Path + " Controltype " + headerRow.Controltype, ex);
                            }
                        }

                        // Every row is filled column by column from the precomputed map. Slots [1]
                        // and [2] are used as positions into each row's RowValue.
                        for (int j = 0; j < tbinf.RowsValues.Count; j++)
                        {
                            for (int j1 = 0; j1 < tbinf.RowsInfo.Cells.Count; j1++)
                            {
                                if (headerRowCells.ContainsKey(j1))
                                {
                                    HTKKCMCTableCellInfo headerRow = tbinf.RowsInfo.Cells[j1];
                                    maCtSelected = headerRowCells[j1];
                                    if (maCtSelected[1] != -1)
                                    {
                                        // A null control type takes the parsed number, which is 0
                                        // for that column.
                                        if (headerRow != null && headerRow.Controltype != null && headerRow.Controltype.IndexOf("DC_") >= 0)
                                        {
                                            // DC_ columns pass their full control type text. Other
                                            // columns pass the number from slot [0], and a null
                                            // type passes "0".
                                            GetValueFromSelectedCell(tbinf.RowsValues[j], headerRow.Controltype, j1, maCtSelected[1]);
                                        }
                                        else
                                        {
                                            GetValueFromSelectedCell(tbinf.RowsValues[j], maCtSelected[0].ToString(), j1, maCtSelected[1]);
                                        }

                                        //Gan gia tri cho truong cha
                                        if (ConvertHelpers.IsNulOrEmpty(tbinf.RowsValues[j].RowValue[maCtSelected[1]]) && maCtSelected[2] != -1)
                                        {
                                            // Runs only when the source column [1] is still empty
                                            // in this row after the lookup above and a child
                                            // column was found. For DC_ columns the type passed
                                            // here is "0", taken from slot [0].
                                            GetValueFromChildCell(tbinf.RowsValues[j], maCtSelected[0].ToString(), j1, maCtSelected[2], maCtSelected[1]);
                                        }
                                    }
                                    //Vì chỉ cần lấy giá trị ParentValue cho control
                                    else if (maCtSelected[2] != -1)
                                        GetValueFromChildCell(tbinf.RowsValues[j], maCtSelected[0].ToString(), j1, maCtSelected[2], maCtSelected[1]);
                                }
                            }
                        }

                        // Footer cells are mapped after all rows, the same way as the header
                        // cells.
                        for (int util_index = 0; util_index < tbinf.Footer.StaticCells.Count; util_index++)
                        {
                            if (tbinf.Footer.StaticCells[util_index].CellSelectedValue != null)
                            {
                                GetValueFromSelectedCell(tbinf.Footer.StaticCells[util_index], tbinf.Footer.StaticCells[util_index].CellSelectedValue);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Hàm xử lý ô cha

        /// <summary>
        /// Hàm xử lý ô cha
        /// </summary>
        /// <param name="sInfo"></param>
        public static void ProcessParentCell(HTKKCMCSheetInfo sInfo)
        {
            // Each cell and each row has its own try below, so one failure is logged and the loop
            // continues. This outer catch only covers errors outside those loops.
            try
            {
                #region Xử lý ô cha vùng tĩnh
                // Static pass: each cell that names a parent by template supplies the parent's
                // code, taken from the cell its selected value points to. The parent's name is
                // then derived from the parent's value.
                List<HTKKCMCCellInfo> lstStaticCell = sInfo.StaticCells.Where(cell => cell.ParentCell != null).ToList();
                foreach (HTKKCMCCellInfo childentNameCell in lstStaticCell)
                {
                    try
                    {
                        if (childentNameCell.ParentCell == null)
                        {
                            continue;
                        }
                        //lay cell cha
                        HTKKCMCCellInfo parentCell = sInfo.StaticCells.FirstOrDefault(
                           cell => cell.CellTemplate.Equals(childentNameCell.ParentCell));
                        //luu gia tri cell
                        if (parentCell != null && childentNameCell.CellSelectedValue != null)
                        {
                            //lay gia tri cell
                            HTKKCMCCellInfo childentCodeCell = sInfo.StaticCells.FirstOrDefault(
                                    cell => cell.IntOrder.ToString()== HTKKFile.ConvertTemplateSoluong2ErrSolCode(childentNameCell.CellSelectedValue));
                            // The match above compares IntOrder as text, not with int.Parse. The
                            // converted value must equal the decimal form exactly: order 7 matches
                            // "7" but not "07", and non-numeric text finds nothing instead of
                            // throwing.
                            if(childentCodeCell != null)
                            {
                                // The parent code is written only while the parent still equals
                                // its default value and the referenced code is not empty. A parent
                                // whose value differs from its default is left unchanged.
                                if( parentCell.Value == parentCell.DefaultValue &&!string.IsNullOrEmpty(childentCodeCell.Value))
                                {
                                    GetParentCodeFromChildCell(parentCell, childentNameCell.Controltype, childentCodeCell.Value);
                                }
                            }
                            
                        }
                        // The name lookup uses the same position as parentCell, so parentNameCell
                        // is the same cell. Its name is derived from the value that was just set.
                        if (parentCell != null && childentNameCell.ParentCell != null)
                        {
                            HTKKCMCCellInfo parentNameCell = sInfo.StaticCells.FirstOrDefault(
                                cell => cell.CellTemplate.Equals(childentNameCell.ParentCell));
                            // The name step does not depend on the code step. It runs whenever the
                            // parent exists and holds a value, so a parent that already had a code
                            // also gets its name derived.
                            if (parentNameCell != null && !string.IsNullOrEmpty(parentCell.Value))
                            {
                                GetParentNameFromChildCell(parentNameCell, childentNameCell.Controltype, parentCell.Value);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing cell is logged, and the loop moves on to the next child cell.
                        HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                    }
                }
                #endregion

                #region Xử lý ô cha vùng động
                // Table pass: for each table the header, the rows and the footer go through the
                // same code-then-name steps as the static pass.
                for (int tbNum = 0; tbNum < sInfo.Tables.Count; tbNum++)
                {
                    HTKKCMCTableInfo tbinf = sInfo.Tables[tbNum];
                    List<HTKKCMCCellInfo>  lstHeaderCell = tbinf.Header.StaticCells.Where(cell => cell.ParentCell != null).ToList();
                    foreach (HTKKCMCCellInfo childentNameCell in lstHeaderCell)
                    {
                        try
                        {
                            if (childentNameCell.ParentCell == null)
                            {
                                continue;
                            }
                            //lay cell cha
                            HTKKCMCCellInfo parentCell = tbinf.Header.StaticCells.FirstOrDefault(
                               cell => cell.CellTemplate.Equals(childentNameCell.ParentCell));
                            //luu gia tri cell
                            if (parentCell != null && childentNameCell.CellSelectedValue != null)
                            {
                                //lay gia tri cell
                                HTKKCMCCellInfo childentCodeCell = tbinf.Header.StaticCells.FirstOrDefault(
                                        cell => cell.IntOrder.ToString() == HTKKFile.ConvertTemplateSoluong2ErrSolCode(childentNameCell.CellSelectedValue));
                                if (childentCodeCell != null)
                                {
                                    // Unlike the static and footer passes, this header pass writes
                                    // the parent code without requiring the referenced code to be
                                    // non-empty.
                                    if (parentCell.Value == parentCell.DefaultValue)
                                    {
                                        GetParentCodeFromChildCell(parentCell, childentNameCell.Controltype, childentCodeCell.Value);
                                    }
                                }

                            }
                            if (parentCell != null && childentNameCell.ParentCell != null)
                            {
                                HTKKCMCCellInfo parentNameCell = tbinf.Header.StaticCells.FirstOrDefault(
                                    cell => cell.CellTemplate.Equals(childentNameCell.ParentCell));
                                // Here the name is also derived without checking that the parent
                                // value is non-empty.
                                if (parentNameCell != null)
                                {
                                    GetParentNameFromChildCell(parentNameCell, childentNameCell.Controltype, parentCell.Value);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                        }
                    }

                    // For each row, the columns with a ParentValue are processed. ParentValue and
                    // indexColumnSelectedValue are matched against column FieldName, and the
                    // results are positions into RowValue.
                    for (int j = 0; j < tbinf.RowsValues.Count; j++)
                    {
                        try
                        {
                            // A null ParentValue is filtered out here, and an empty one is skipped
                            // just below.
                            List<HTKKCMCTableCellInfo> lstTableCell = tbinf.RowsInfo.Cells.Where(x => x.ParentValue != null).ToList();
                            foreach (HTKKCMCTableCellInfo childentNameCell in lstTableCell)
                            {
                                if (string.IsNullOrEmpty(childentNameCell.ParentValue))
                                {
                                    continue;
                                }
                                //lay cell cha
                                int parentCell = tbinf.RowsInfo.Cells.FindIndex(cell => cell.FieldName == childentNameCell.ParentValue);
                                // Reset for each column, so the name step below uses only a code
                                // read from this row and this column.
                                string childentCodeCellValue = "";
                                //luu gia tri cell
                                if (parentCell >= 0 && !string.IsNullOrEmpty(childentNameCell.indexColumnSelectedValue))
                                {
                                    //lay gia tri cell
                                    int childentCodeCell =
                                        tbinf.RowsInfo.Cells.FindIndex(cell => cell.FieldName == childentNameCell.indexColumnSelectedValue);
                                    // Only a non-empty code in this row writes the parent code.
                                    // There is no default-value check, so the parent column is
                                    // written every time a code is present. An empty code leaves
                                    // childentCodeCellValue empty and so also suppresses the name
                                    // step.
                                    if (childentCodeCell >= 0 && !string.IsNullOrEmpty(tbinf.RowsValues[j].RowValue[childentCodeCell]))
                                    {
                                        childentCodeCellValue = tbinf.RowsValues[j].RowValue[childentCodeCell];
                                        GetParentCodeFromChildCellInTable(tbinf.RowsValues[j], childentNameCell.Controltype, parentCell, tbinf.RowsValues[j].RowValue[childentCodeCell]);
                                    }
                                }
                                //lấy tên Cell theo mã giá trị.
                                if (parentCell >= 0 && childentNameCell.ParentValue != null)
                                {
                                    // This repeats the lookup used for parentCell, so it gives the
                                    // same position.
                                    int parentNameCell = tbinf.RowsInfo.Cells.FindIndex(cell => cell.FieldName == childentNameCell.ParentValue);
                                    if (parentNameCell >= 0 && !string.IsNullOrEmpty(childentCodeCellValue))
                                    {
                                        GetParentNameFromChildCellInTable(tbinf.RowsValues[j], childentNameCell.Controltype, parentNameCell, childentCodeCellValue);
                                    }
                                }


                            }

                        }
                        catch (Exception ex)
                        {
                            // An exception abandons the remaining columns of this row only; the
                            // next row is still processed.
                            HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                        }

                    }
                    // The footer pass matches the static pass, including the non-empty checks on
                    // the referenced code and on the parent value.
                    List<HTKKCMCCellInfo> lstFooterCell = tbinf.Footer.StaticCells.Where(cell => cell.ParentCell != null).ToList();
                    foreach (HTKKCMCCellInfo childentNameCell in lstFooterCell)
                    {
                        try
                        {
                            if (childentNameCell.ParentCell == null)
                            {
                                continue;
                            }
                            //lay cell cha
                            HTKKCMCCellInfo parentCell = tbinf.Footer.StaticCells.FirstOrDefault(
                               cell => cell.CellTemplate.Equals(childentNameCell.ParentCell));
                            //luu gia tri cell
                            if (parentCell != null && childentNameCell.CellSelectedValue != null)
                            {
                                //lay gia tri cell
                                HTKKCMCCellInfo childentCodeCell = tbinf.Footer.StaticCells.FirstOrDefault(
                                        cell => cell.IntOrder.ToString() == HTKKFile.ConvertTemplateSoluong2ErrSolCode(childentNameCell.CellSelectedValue));
                                if (childentCodeCell != null)
                                {
                                    if (parentCell != null && parentCell.Value == parentCell.DefaultValue  && !string.IsNullOrEmpty(childentCodeCell.Value))
                                    {
                                        GetParentCodeFromChildCell(parentCell, childentNameCell.Controltype, childentCodeCell.Value);
                                    }
                                }

                            }
                            if (parentCell != null && childentNameCell.ParentCell != null)
                            {
                                HTKKCMCCellInfo parentNameCell = tbinf.Footer.StaticCells.FirstOrDefault(
                                    cell => cell.CellTemplate.Equals(childentNameCell.ParentCell));
                                if (parentNameCell != null && !string.IsNullOrEmpty(parentCell.Value))
                                {
                                    GetParentNameFromChildCell(parentNameCell, childentNameCell.Controltype, parentCell.Value);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Hàm lấy giá trị động thay đổi
        /// <summary>
        /// Hàm lấy giá trị động từ ô tham chiếu (dropdown list, iolookup, ...)
        /// </summary>
        /// <param name="StaticCell"></param>
        /// <param name="ChildCell"></param>
        public static void GetValueFromSelectedCell(HTKKCMCCellInfo StaticCell, HTKKCMCCellInfo ChildCell)
        {
            string SC_Value = StaticCell.Value;
            // The target StaticCell changes only for control types 8, 9, 35 and 29. Any other
            // type, including 11 and 25, leaves it as it was. This overload writes whatever the
            // target already holds.
            string CC_Value = ChildCell.Value;
            try
            {
                //Nếu là điều khiển tra cứu iolookup
                if (StaticCell.Controltype == "8")//Tĩnh
                {
                    // The menu test is String.Contains on the whole text, so any MenuID that
                    // occurs in it as a substring returns early, for example "N8" or "L7". The
                    // "header" folder also returns early.
                    if (WinSettings.ToKhaiInfo.FolderName.ToLower() == "header" || "D1,N8,G9,H2,H4,T8,E8,L8,L7,N2,G2,D2,Q5,Q6,U6,Y6,Z8,Z5,Z8".Contains(WinSettings.MenuID)) //Riêa cho bản KBVPPL TT156, G1_VAT
                        return;
                    // The return above already covers the "header" folder, so the flag passed here
                    // is always false on this path.
                    StaticCell.Value = HTKKWinDictionaryDiaDanh.GetTenCoQuanThueCapCuc(CC_Value, WinSettings.ToKhaiInfo.FolderName.ToLower() == "header");
                }
                else if (StaticCell.Controltype == "9")//Tĩnh
                {
                    if (WinSettings.ToKhaiInfo.FolderName.ToLower() == "header" || "D1,N8,G9,H2,H4,T8,E8,L8,L7,N2,G2,D2,Q5,Q6,U6,Y6,Z8,Z5,Z8".Contains(WinSettings.MenuID)) //Riêa cho bản KBVPPL TT156, G1_VAT
                        return;
                    StaticCell.Value = HTKKWinDictionaryDiaDanh.GetTenCoQuanThueQuanLy(CC_Value);
                }
                //Xử lý Dropdown list
                else if (StaticCell.Controltype == "35")//Thuế BVMT
                {
                    // Reverse lookup: the target receives the first key, in the dictionary's
                    // enumeration order, whose value equals the referenced code under
                    // case-sensitive Equals. Example: with an entry "K1" -> "V1" and CC_Value
                    // "V1", the target becomes "K1". If no value matches, the target stays
                    // unchanged.
                    Dictionary<string, string> dsThueBvmt = WinSpreadProcess.GetDanhMuc("GetDMThueBVMT");
                    if (dsThueBvmt.ContainsValue(CC_Value))
                    {
                        foreach (KeyValuePair<string, string> item in dsThueBvmt)
                        {
                            if (item.Value.Equals(CC_Value))
                            {
                                StaticCell.Value = item.Key;
                                break;
                            }
                        }
                    }
                }
                else if (StaticCell.Controltype == "11")//Dự án đầu tư
                {

                }
                else if (StaticCell.Controltype == "29")//TT 16
                {
                    // Same reverse lookup, over the dictionary read from the named catalogue file.
                    Dictionary<string, string> dsGiahan = Functions.getDictionary("Catalogue_DM_Lydo_GH_TT16.xml");
                    if (dsGiahan.ContainsValue(CC_Value))
                    {
                        foreach (KeyValuePair<string, string> item in dsGiahan)
                        {
                            if (item.Value.Equals(CC_Value))
                            {
                                StaticCell.Value = item.Key;
                                break;
                            }
                        }
                    }
                }
                else if (StaticCell.Controltype == "25")
                {

                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Hàm lấy giá trị động từ ô tham chiếu (dropdown list, iolookup, ...)
        /// </summary>
        /// <param name="StaticCell"></param>
        /// <param name="ChildCell"></param>
        public static void GetValueFromSelectedCell(HTKKCMCCellInfo StaticCell, HTKKCMCCellBasicInfo ChildCell)
        {
            string SC_Value = StaticCell.Value;
            // This overload acts only when exactly one side is empty. If both hold values, or both
            // are empty, nothing changes, so an existing target value is never overwritten.
            string CC_Value = ChildCell.Value;
            try
            {
                // Target filled and source empty: none of the listed control types changes
                // anything.
                if (ConvertHelpers.IsNulOrEmpty(CC_Value) && !ConvertHelpers.IsNulOrEmpty(SC_Value))
                {
                    //Nếu là điều khiển tra cứu IOMoneyCtrl
                    if (StaticCell.Controltype == "56")//Số Tiền
                    {
                    }
                    else if (StaticCell.Controltype == "4"
                              || StaticCell.Controltype == "67"//Mã Số thuế  có hậu tố
                              || StaticCell.Controltype == "3"
                              || StaticCell.Controltype == "5"
                              || StaticCell.Controltype == "6"
                              || StaticCell.Controltype == "7"//Ngày quyết định, thông báo, đề:
                        )
                    {
                    }
                }
                else if (!ConvertHelpers.IsNulOrEmpty(CC_Value) && ConvertHelpers.IsNulOrEmpty(SC_Value))
                {
                    //Nếu là điều khiển tra cứu iolookup
                    if (StaticCell.Controltype == "8")//Tĩnh
                    {
                        // Source filled and target empty: the same mapping and the same menu and
                        // folder guard as the other overload.
                        if (WinSettings.ToKhaiInfo.FolderName.ToLower() == "header" || "D1,N8,G9,H2,H4,T8,E8,L8,L7,N2,G2,D2,Q5,Q6,U6,Y6,Z8,Z5,Z8".Contains(WinSettings.MenuID)) //Riêa cho bản KBVPPL TT156, G1_VAT
                            return;
                        // As in the other overload, the "header" folder has already returned, so
                        // this flag is false here.
                        StaticCell.Value =
                            HTKKWinDictionaryDiaDanh.GetTenCoQuanThueCapCuc(CC_Value,
                                WinSettings.ToKhaiInfo.FolderName.ToLower() == "header");
                    }
                    else if (StaticCell.Controltype == "9")//Tĩnh
                    {
                        if (WinSettings.ToKhaiInfo.FolderName.ToLower() == "header" || "D1,N8,G9,H2,H4,T8,E8,L8,L7,N2,G2,D2,Q5,Q6,U6,Y6,Z8,Z5,Z8".Contains(WinSettings.MenuID)) //Riêa cho bản KBVPPL TT156, G1_VAT
                            return;
                        StaticCell.Value = HTKKWinDictionaryDiaDanh.GetTenCoQuanThueQuanLy(CC_Value);
                    }
                    //Xử lý Dropdown list
                    else if (StaticCell.Controltype == "35")//Thuế BVMT
                    {
                        // Reverse lookup from catalogue value to key; the first match in
                        // enumeration order wins, and no match leaves the target empty.
                        Dictionary<string, string> dsThueBvmt = WinSpreadProcess.GetDanhMuc("GetDMThueBVMT");
                        if (dsThueBvmt.ContainsValue(CC_Value))
                        {
                            foreach (KeyValuePair<string, string> item in dsThueBvmt)
                            {
                                if (item.Value.Equals(CC_Value))
                                {
                                    StaticCell.Value = item.Key;
                                    break;
                                }
                            }
                        }
                    }
                    else if (StaticCell.Controltype == "11")//Dự án đầu tư
                    {

                    }
                    else if (StaticCell.Controltype == "29")//Lý do gia hạn
                    {
                        // Same reverse lookup over the catalogue file's dictionary.
                        Dictionary<string, string> dsGiahan = Functions.getDictionary("Catalogue_DM_Lydo_GH_TT16.xml");
                        if (dsGiahan.ContainsValue(CC_Value))
                        {
                            foreach (KeyValuePair<string, string> item in dsGiahan)
                            {
                                if (item.Value.Equals(CC_Value))
                                {
                                    StaticCell.Value = item.Key;
                                    break;
                                }
                            }
                        }
                    }
                    else if (StaticCell.Controltype == "25")//Check box
                    {

                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion
    }
}
