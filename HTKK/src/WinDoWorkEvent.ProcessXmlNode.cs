/*
 * Loads the values stored in an XML sheet node into a sheet model. Static cells come first, then
 * tables that are rebuilt section by section and row by row from the matching XML nodes. Each cell
 * or table path is resolved against sheetNode after its first segment is stripped, and a value
 * passes through ReChangeValue first when the cell has a control type. The row counts found are
 * used to push later tables, footers and static cells down through Increment, IncrementFooter and
 * IncrementStaticCell. Many steps branch on WinSettings.MenuID and on the sheet's ID or name, and
 * the rebuilt sections replace sInfo.Tables at the end.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities;

namespace HTKK
{
    public partial class WinDoWorkEvent
    {
        /// <summary>
        /// Fills sInfo from sheetNode and changes sInfo.Tables in place. sheetNode must be the
        /// element named by the first segment of every cell and table path. When checkKHBS is true,
        /// the cell at address BI5 takes the value of the cell just before it in StaticCells.
        /// </summary>
        public static void ProcessXMLNode(HTKKCMCSheetInfo sInfo, XmlNode sheetNode, bool checkKHBS)
        {
            try
            {
                int lIdxChiTieuTT = 0;
                for (int iCell = 0; iCell < sInfo.StaticCells.Count; iCell++)
                {
                    if (sInfo.StaticCells[iCell].Path != null)
                    {
                        if (sInfo.StaticCells[iCell].Path == "PL_01_ND20/Muc_IV/IV_3/Dong_1a/ct06") {
                            lIdxChiTieuTT = iCell;
                        }
                        // A cell with an empty path is skipped, like a null one, and keeps its
                        // current value.
                        if (sInfo.StaticCells[iCell].Path.Length > 0)
                        {
                            if (sInfo.StaticCells[iCell].CellTemplate != null)
                            {
                                #region [x]
                                // IndexOf > 0 resets the index only when "giamDoc" appears after
                                // the first character. A path that starts with "giamDoc" does not
                                // reset it.
                                if (sInfo.StaticCells[iCell].Path.IndexOf("giamDoc") > 0) lIdxChiTieuTT = 0;
                                // When the period is marked "LT", cells under the non-continuous
                                // branch are skipped. When it is "KL", the continuous branch is
                                // skipped (next test). A skipped cell keeps whatever value it had
                                // before this call.
                                if (sInfo.StaticCells[iCell].Path.IndexOf("CDKT_HoatDongKhongLienTuc") >= 0 &&
                                    WinSettings.TTPeriodInfo.DoanhNghiepHoatDongLienTuc == "LT")
                                {
                                    continue;
                                }
                                if (sInfo.StaticCells[iCell].Path.IndexOf("CDKT_HoatDongLienTuc") >= 0 &&
                                    WinSettings.TTPeriodInfo.DoanhNghiepHoatDongLienTuc == "KL")
                                {
                                    continue;
                                }
                                #endregion

                                // Strips the first path segment because sheetNode already is that
                                // element. For example "PL_01_ND20/Muc_IV/IV_3/Dong_1a/ct06"
                                // becomes "Muc_IV/IV_3/Dong_1a/ct06". A path with no '/' gives
                                // IndexOf -1, so Remove(0, 0) leaves it whole.
                                XmlNode XNode = sheetNode.SelectSingleNode(sInfo.StaticCells[iCell].Path.Remove(0, sInfo.StaticCells[iCell].Path.IndexOf('/') + 1));
                                // If the node is missing, the cell keeps its earlier value and is
                                // not cleared.
                                if (XNode != null)
                                {
                                    // ReChangeValue runs on the node before it is read, so the
                                    // stored value reflects anything it changed in that node.
                                    if (sInfo.StaticCells[iCell].Controltype != null)
                                        ReChangeValue(XNode, sInfo.StaticCells[iCell].Controltype);
                                    // InnerXml keeps child markup and entity escapes as text. Row
                                    // cells further down use InnerText instead.
                                    sInfo.StaticCells[iCell].Value = XNode.InnerXml;
                                }

                                // The address is built from the column letters plus the row
                                // number, e.g. column BI and row 5 give "BI5". This step
                                // overwrites any value just read from XML for that cell.
                                if (checkKHBS && string.Concat(HTKKFile.ColumnIndexToLetters(
                                    sInfo.StaticCells[iCell].CellTemplate.ColIndex),
                                    sInfo.StaticCells[iCell].CellTemplate.RowIndex) == "BI5" && 
                                    sInfo.StaticCells[iCell].CellTemplate.RowIndex == 5)
                                    sInfo.StaticCells[iCell].Value = sInfo.StaticCells[iCell - 1].Value;
                            }
                        }
                    }

                }

                // Walks backwards so that removing an entry does not shift the entries still to be
                // visited. Only tables whose TableID is "1" remain, and more than one may remain.
                for (int iTable = (sInfo.Tables.Count - 1); iTable >= 0; iTable--)
                {
                    if (sInfo.Tables[iTable].TableID != "1")
                    {
                        sInfo.Tables.Remove(sInfo.Tables[iTable]);
                    }
                }
                // Collects one rebuilt table object per section. This list becomes sInfo.Tables at
                // the end.
                List<HTKKCMCTableInfo> TablesValues = new List<HTKKCMCTableInfo>();
                // The count is taken after the filtering above. Every index below refers to the
                // filtered list.
                int TableCount = sInfo.Tables.Count;
                // iRow is the running row offset of the current section within its table. iFor
                // gathers extra rows from first sections on some menus. checkMultiNNT marks a
                // table that has more than one section. All three are reset for each table.
                int iRow = 0;
                int iFor = 0;
                bool checkMultiNNT = false;
                for (int iTable = 0; iTable < TableCount; iTable++)
                {
                    iRow = 0;
                    iFor = 0;
                    checkMultiNNT = false;
                    sInfo.Tables[iTable].RowsValues.Clear();
                    // Same first-segment stripping as for static cells. Every node that matches
                    // becomes a candidate section.
                    XmlNodeList XTableNodes = sheetNode.SelectNodes(sInfo.Tables[iTable].TablePath.Remove(0, sInfo.Tables[iTable].TablePath.IndexOf('/') + 1));
                    int iLen = 0;
                    // Without a RowPath there is exactly one section, whatever number of nodes
                    // matched. If nothing matched, XTableNodes[0] is null, because the XmlNodeList
                    // indexer returns null past the end. This is why the section node is checked
                    // for null below.
                    if (sInfo.Tables[iTable].RowsInfo.RowPath != null) iLen = XTableNodes.Count;
                    else iLen = 1;
                    if (iLen > 1) checkMultiNNT = true;
                    int lCountLocation = 0;
                    for (int iTableSection = 0; iTableSection < iLen; iTableSection++)
                    {
                        // Each section is a new table object built from the template table, so
                        // sections do not share row lists with the template.
                        HTKKCMCTableInfo tInfo = new HTKKCMCTableInfo(sInfo.Tables[iTable], 2);
                        tInfo.RowsValues.Clear();
                        // Sections are numbered from 1. The number is used as the section's
                        // TableID and as its STT cell value.
                        tInfo.TableID = (iTableSection + 1).ToString();
                        if (tInfo.CellTableSTT != null)
                            tInfo.CellTableSTT.Value = (iTableSection + 1).ToString();
                        // Header cells are read relative to this section's own node. If the node
                        // is not found, a cell in the STT column gets the section number. A header
                        // cell with a null Path is also numbered when it sits in the STT column
                        // (see the trailing else).
                        for (int iCell = 0; iCell < tInfo.Header.StaticCells.Count; iCell++)
                        {
                            if (tInfo.Header.StaticCells[iCell].Path != null)
                            {
                                if (tInfo.Header.StaticCells[iCell].Path.Length > 0)
                                {
                                    if (tInfo.Header.StaticCells[iCell].CellTemplate != null)
                                    {
                                        string path = tInfo.Header.StaticCells[iCell].Path;
                                        // Header paths are used as written, with no segment
                                        // stripped, because they are relative to the section node.
                                        XmlNode XNode = XTableNodes[iTableSection] != null ? XTableNodes[iTableSection].SelectSingleNode(path) : null;
                                        if (XNode != null)
                                        {
                                            if (tInfo.Header.StaticCells[iCell].Controltype != null)
                                                ReChangeValue(XNode, tInfo.Header.StaticCells[iCell].Controltype);
                                            tInfo.Header.StaticCells[iCell].Value = XNode.InnerXml;
                                        }
                                        else if (tInfo.Header.StaticCells[iCell].CellTemplate.ColIndex == tInfo.iColumnSTT)
                                        {
                                            tInfo.Header.StaticCells[iCell].Value = (iTableSection + 1).ToString();
                                            tInfo.CellTableSTT.Value = (iTableSection + 1).ToString();
                                        }
                                        else if (WinSettings.MenuID == "N8" && sInfo.SheetID == "03-3D")
                                        {
                                            
                                            string abd = "congNghe_sanPham/ten";
                                            if (path.Contains(abd) && XTableNodes[iTableSection] != null) {
                                                // For menu N8 on sheet 03-3D, the last character of
                                                // the path picks which congNghe_sanPham/ten node to
                                                // read. A non-digit gives 0. An index past the end
                                                // of the node list throws; the catch logs it and
                                                // passes it on.
                                                XmlNode XNode2 = XTableNodes[iTableSection].SelectNodes(abd)[ConvertHelpers.ConvertToInt(path.Substring(path.Length-1,1),0)];
                                                if (XNode2 != null) {
                                                    if (tInfo.Header.StaticCells[iCell].Controltype != null)
                                                        ReChangeValue(XNode2, tInfo.Header.StaticCells[iCell].Controltype);
                                                    tInfo.Header.StaticCells[iCell].Value = XNode2.InnerXml;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (tInfo.Header.StaticCells[iCell].CellTemplate.ColIndex == tInfo.iColumnSTT)
                                tInfo.Header.StaticCells[iCell].Value = (iTableSection + 1).ToString();
                        }
                        // Holds the XML nodes that become data rows of this section. It stays null
                        // when no rows can be found.
                        XmlNodeList XNodeList = null;
                        // With a RowPath, the rows are the nodes under the section node that
                        // RowPath selects. An empty RowPath yields no rows at all.
                        if (sInfo.Tables[iTable].RowsInfo.RowPath != null)
                        {
                            if (sInfo.Tables[iTable].RowsInfo.RowPath.Length > 0)
                                XNodeList = XTableNodes[iTableSection].SelectNodes(tInfo.RowsInfo.RowPath);
                            else
                                XNodeList = null;
                        }
                        else
                        {
                            // Without a RowPath, rows are looked up beside the section node, under
                            // its parent. If the section node is missing, no rows are read.
                            if (XTableNodes[iTableSection] != null)
                            {

                                // Menus B2 and O9 take their rows from the DSachCNDangkyMST
                                // children of the parent instead.
                                if (WinSettings.MenuID == "B2" || WinSettings.MenuID == "O9")
                                {
                                    XNodeList = XTableNodes[iTableSection].ParentNode.SelectNodes("DSachCNDangkyMST");
                                }
                                else if (WinSettings.MenuID == "M6" || WinSettings.MenuID == "O8"
                                    || "~T9~T8~L4~L3~H2~N3~D1~B9~N8~N7~01~03~94~96~97~J2~99~Q9~R7~Y7~Z5~W1~".IndexOf("~" + WinSettings.MenuID + "~") > -1)
                                {
                                    if (sInfo.Tables[iTable].TablePath != null)
                                    {
                                        // The last segment of TablePath is selected under the
                                        // parent, so every sibling with the section's element name
                                        // becomes a row. For example "A/B/C" selects the C
                                        // children of the matched node's parent.
                                        string[] akDs = sInfo.Tables[iTable].TablePath.Split('/');
                                        XNodeList = XTableNodes[iTableSection].ParentNode.SelectNodes(akDs[akDs.Length - 1]);
                                    }
                                    else
                                    {
                                        XNodeList = XTableNodes[iTableSection].ParentNode.ChildNodes;
                                    }
                                }
                                else if (sInfo.SheetID == "01-KHBS" || sInfo.SheetID == "01-1-KHBS")
                                {
                                    if (sInfo.Tables[iTable].TablePath != null)
                                    {
                                        string[] akDs = sInfo.Tables[iTable].TablePath.Split('/');
                                        XNodeList = XTableNodes[iTableSection].ParentNode.SelectNodes(akDs[akDs.Length - 1]);
                                    }
                                    else
                                    {
                                        XNodeList = XTableNodes[iTableSection].ParentNode.ChildNodes;
                                    }
                                }
                                else if (WinSettings.MenuID == "G5")
                                {
                                    if (sInfo.Tables[iTable].TablePath != null)
                                    {
                                        string[] akDs = sInfo.Tables[iTable].TablePath.Split('/');
                                        XNodeList = XTableNodes[iTableSection].ParentNode.SelectNodes(akDs[akDs.Length - 1]);
                                    }
                                    else
                                    {
                                        XNodeList = XTableNodes[iTableSection].ParentNode.ChildNodes;
                                    }
                                }
                                else
                                {
                                    if (sInfo.Tables[iTable].TablePath != null)
                                    {
                                        string[] akDs = sInfo.Tables[iTable].TablePath.Split('/');
                                        XNodeList = XTableNodes[iTableSection].ParentNode.SelectNodes(akDs[akDs.Length - 1]);
                                    }
                                    else
                                    {
                                        XNodeList = XTableNodes[iTableSection].ParentNode.ChildNodes;
                                    }
                                }
                            }
                        }
                        // jIndex is the 1-based row number within the section. It is combined with
                        // the section number for STT values, e.g. the second row of section 1 gets
                        // "1.2".
                        int jIndex = 0;
                        if (XNodeList != null)
                        {
                            foreach (XmlNode XRowNode in XNodeList)
                            {
                                jIndex += 1;
                                HTKKCMCRowValue rVal = new HTKKCMCRowValue();
                                // Each row cell adds one entry: the node text, an STT number, or
                                // the cell's DefaultValue. This keeps RowValue aligned by index
                                // with RowsInfo.Cells.
                                for (int jcell = 0; jcell < tInfo.RowsInfo.Cells.Count; jcell++)
                                {
                                    if (tInfo.RowsInfo.Cells[jcell].Path != null)
                                        if (tInfo.RowsInfo.Cells[jcell].Path.Length > 0)
                                        {
                                            XmlNode XNode = XRowNode.SelectSingleNode(tInfo.RowsInfo.Cells[jcell].Path);
                                            if (XNode != null)
                                            {
                                                if (tInfo.RowsInfo.Cells[jcell].Controltype != null)
                                                    ReChangeValue(XNode, tInfo.RowsInfo.Cells[jcell].Controltype);
                                                // Rows store InnerText, so any child markup inside a
                                                // row cell is flattened to plain text.
                                                rVal.RowValue.Add(XNode.InnerText);
                                            }
                                            else if (tInfo.RowsInfo.Cells[jcell].CellTemplate.ColIndex == tInfo.iColumnSTT)
                                                rVal.RowValue.Add((iTableSection + 1).ToString() + "." + jIndex.ToString());
                                            else
                                                rVal.RowValue.Add(tInfo.RowsInfo.Cells[jcell].DefaultValue);
                                        }
                                        else
                                            rVal.RowValue.Add(tInfo.RowsInfo.Cells[jcell].DefaultValue);
                                    else if (tInfo.RowsInfo.Cells[jcell].CellTemplate.ColIndex == tInfo.iColumnSTT)
                                        rVal.RowValue.Add((iTableSection + 1).ToString() + "." + jIndex.ToString());
                                    else
                                        rVal.RowValue.Add(tInfo.RowsInfo.Cells[jcell].DefaultValue);
                                }
                                // A row whose values all equal the template defaults, as judged by
                                // the template table's IsEqualDefaultValue, is dropped.
                                if (rVal.RowValue.Count == tInfo.RowsInfo.Cells.Count)
                                    if (!sInfo.Tables[iTable].IsEqualDefaultValue(rVal))
                                        tInfo.RowsValues.Add(rVal);
                            }
                        }
                        // A section that found no usable rows still shows one default row,
                        // provided the table has row cells.
                        if (tInfo.RowsValues.Count == 0 && tInfo.RowsInfo.Cells.Count > 0)
                        {
                            tInfo.RowsValues.Add(tInfo.getDefaultRowValue());
                        }
                        // The template holds one data row, so the footer moves down by the number
                        // of rows beyond the first. For example, 4 rows move it down 3.
                        if (tInfo.RowsValues.Count - 1 > 0)
                        {
                            tInfo.IncrementFooter(tInfo.RowsValues.Count - 1);
                        }

                        // Footer cells are read after the footer shift and, like header cells,
                        // relative to the section node. A missing node leaves the template value
                        // in place.
                        for (int iCell = 0; iCell < tInfo.Footer.StaticCells.Count; iCell++)
                        {
                            if (tInfo.Footer.StaticCells[iCell].Path != null)
                            {
                                if (tInfo.Footer.StaticCells[iCell].Path.Length > 0)
                                {
                                    if (tInfo.Footer.StaticCells[iCell].CellTemplate != null)
                                    {
                                        string path = tInfo.Footer.StaticCells[iCell].Path;
                                        XmlNode XNode = XTableNodes[iTableSection] != null ? XTableNodes[iTableSection].SelectSingleNode(path) : null;
                                        if (XNode != null)
                                        {
                                            if (tInfo.Footer.StaticCells[iCell].Controltype != null)
                                                ReChangeValue(XNode, tInfo.Footer.StaticCells[iCell].Controltype);
                                            tInfo.Footer.StaticCells[iCell].Value = XNode.InnerXml;
                                        }
                                    }
                                }
                            }
                        }
                        // Every later table in sInfo.Tables is moved down by the rows this section
                        // added.
                        if (iTable < TableCount - 1)
                        {
                            for (int jTable = iTable + 1; jTable < TableCount; jTable++)
                            {
                                // On H2, G9 and H4 the first section shifts later tables by
                                // Count-1 and each later section by Count+1. A null RowPath also
                                // passes the test below, since only the empty string fails it.
                                if (WinSettings.MenuID == "H2" || WinSettings.MenuID == "G9" || WinSettings.MenuID == "H4")
                                {
                                    if (tInfo.RowsInfo != null && tInfo.RowsInfo.RowPath != "")
                                    {
                                        if (iTableSection == 0)
                                        {
                                            sInfo.Tables[jTable].Increment(tInfo.RowsValues.Count - 1);
                                            sInfo.Tables[jTable].IncrementFooter(tInfo.RowsValues.Count - 1);
                                            // iFor keeps the first section's extra rows. For a
                                            // multi-section table, it is added back when the
                                            // static cells are shifted.
                                            iFor += tInfo.RowsValues.Count - 1;
                                        }
                                        else
                                        {
                                            sInfo.Tables[jTable].Increment(tInfo.RowsValues.Count + 1);
                                            sInfo.Tables[jTable].IncrementFooter(tInfo.RowsValues.Count + 1);

                                        }
                                    }
                                    else {
                                        sInfo.Tables[jTable].Increment(tInfo.RowsValues.Count - 1);
                                        sInfo.Tables[jTable].IncrementFooter(tInfo.RowsValues.Count - 1);
                                    }

                                }
                                else
                                {
                                    // KHBS sheets use the same first and later section split, but
                                    // only the table body is moved, not its footer.
                                    if (sInfo.SheetID == "01-KHBS" || sInfo.SheetID == "01-1-KHBS") {
                                        if (iTableSection == 0)
                                        {
                                            sInfo.Tables[jTable].Increment(tInfo.RowsValues.Count - 1);
                                            iFor += tInfo.RowsValues.Count - 1;
                                        }
                                        else
                                        {
                                            sInfo.Tables[jTable].Increment(tInfo.RowsValues.Count + 1);
                                        }
                                    }
                                    else
                                    {
                                        // On other menus and sheets, each section shifts later
                                        // tables by its rows beyond the first.
                                        sInfo.Tables[jTable].Increment(tInfo.RowsValues.Count - 1);
                                    }
                                }
                            }
                        }

                        // Sections after the first also skip the table's TableLength. For example,
                        // with TableLength 5 and two sections of 3 rows, the first section shifts
                        // 0 and leaves iRow at 3. The second then shifts by 8 and leaves iRow at
                        // 11.
                        if (iTableSection != 0) iRow += tInfo.TableLength;
                        tInfo.Increment(iRow);
                        tInfo.IncrementFooter(iRow);
                        TablesValues.Add(tInfo);
                        // With TableLength 0, only rows beyond the first add to the offset, and a
                        // table with no row cells takes off one more.
                        if (tInfo.RowsValues.Count > 0)
                        {
                            if (tInfo.TableLength > 0)
                                iRow += tInfo.RowsValues.Count;
                            else iRow += tInfo.RowsValues.Count - 1;
                            if (tInfo.RowsInfo.Cells.Count == 0) iRow--;

                            // Each section whose rows were all added to iRow above (TableLength > 0) is
                            // counted, and the shift of the static cells below is later reduced by
                            // this count.
                            if (tInfo.TableLength > 0) lCountLocation++;
                        }
                    }
                    // Once all sections are placed, the static cells below the table's template
                    // start row are shifted. KHBS type "3" on these two sheet names follows its
                    // own rule.
                    if (WinSettings.ToKhaiInfo.KieuKHBS == "3" && (sInfo.SheetName == "01-1/KHBS" || sInfo.SheetName == "01-KHBS"))
                    {
                        // The offset test below reduces iRow by lCountLocation, but the shift
                        // passed to IncrementStaticCell uses iRow itself.
                        if (lCountLocation > 1) lCountLocation--;
                        if (iRow - lCountLocation != 0)
                            if ("I7,I4,C7,I8,C8,S1,S5,S6,S9,W3".Contains(WinSettings.MenuID))
                            {
                                sInfo.IncrementStaticCell(sInfo.Tables[iTable].Location.DataLocationTemplateRowStart, iRow);
                            }
                            else
                            {
                                // Sheet 01-KHBS shifts by iRow and sheet 01-1/KHBS by iRow - 1.
                                if (sInfo.SheetName == "01-KHBS")
                                {
                                    sInfo.IncrementStaticCell(sInfo.Tables[iTable].Location.DataLocationTemplateRowStart, iRow);
                                }
                                else sInfo.IncrementStaticCell(sInfo.Tables[iTable].Location.DataLocationTemplateRowStart, iRow - 1);
                            }
                    }
                    else
                    {
                        /*D1 and Z5 so dong bug khi cap nhat menu D1, Z5< dựa vào TableLength, TableLength 
                         chỉ sử dụng cho D1 và Z5, vì tại các menu khác sẽ bị sai lệch*/
                        if (WinSettings.MenuID == "H2" || WinSettings.MenuID == "G9" || WinSettings.MenuID == "H4" || WinSettings.MenuID == "N8")
                        {
                            // For a multi-section table, iFor adds back the first section's extra
                            // rows that were counted for later tables.
                            if (checkMultiNNT) {
                                if (lCountLocation > 1) lCountLocation--;
                                sInfo.IncrementStaticCell(sInfo.Tables[iTable].Location.DataLocationTemplateRowStart, iRow - lCountLocation + iFor);
                            }
                            else {
                                if (lCountLocation > 1) lCountLocation--;
                                sInfo.IncrementStaticCell(sInfo.Tables[iTable].Location.DataLocationTemplateRowStart, iRow - lCountLocation);
                            }
                         
                        }
                        else if (WinSettings.MenuID == "D1" || WinSettings.MenuID.Equals("Z5"))
                        {
                            // For D1 and Z5 the table's TableLength is also subtracted. For
                            // example, lCountLocation 3 and TableLength 2 give 0, so the shift is
                            // iRow.
                            if (lCountLocation > 1)
                            {
                                lCountLocation -= sInfo.Tables[iTable].TableLength;
                                lCountLocation--;
                            }
                            sInfo.IncrementStaticCell(sInfo.Tables[iTable].Location.DataLocationTemplateRowStart, iRow - lCountLocation);
                        }
                        else
                        {
                            // Other menus subtract the section count, less one when it is above 1,
                            // from iRow.
                            if (lCountLocation > 1) lCountLocation--;
                            sInfo.IncrementStaticCell(sInfo.Tables[iTable].Location.DataLocationTemplateRowStart, iRow - lCountLocation);
                        }
                    }
                }
                // The rebuilt sections replace the table list. If an exception is thrown, it is
                // logged and passed on, so the import fails instead of showing a half-rebuilt sheet.
                sInfo.Tables = TablesValues;
            }
            catch (Exception ex)
            {
                // The entry is logged under this method's name, obtained through reflection.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw;
            }
        }
    }
}
