/*
 * Turns the text a user picks in a drop-down cell of the form's FarPoint grid into the code stored
 * beside it, and refills the drop-downs that depend on that choice. cellChange first drops empty
 * or unchanged text, using selectValueOld to remember each cell's last text. It then asks whether
 * the cell is a static cell of the active sheet. Static cells map text to a code by Controltype
 * and write it to their CellSelectedValue cell. Table cells map into a lettered column of the same
 * row, reject duplicates for some types and then fit the row height. The members maTinhTP,
 * maQuanHuyen and _tenDai carry values between calls, and any exception is logged and swallowed.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Business;
using TAX.HTKK.ComputeHash;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Control;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Security.Authentication;
namespace HTKK
{
    public partial class frmWinToKhai : Form
    {
         /// <summary>
         /// Handles one edited cell, given by the zero-based row and column that ActiveSheet.Cells
         /// uses. Nothing is returned. All results are writes into the active sheet, into combo
         /// lists and into the members selectValueOld, maTinhTP, maQuanHuyen and _tenDai. The cell
         /// descriptions from WinSettings hold one-based positions, so every read of them is
         /// shifted by one against iRow and iCol.
         /// </summary>
         private void cellChange(int iRow, int iCol)
        {
            #region Khi chọn combobox thì edit thông tin liên quan

            // Empty or null text ends the call before anything is remembered. Clearing a cell
            // therefore neither updates selectValueOld nor blanks the code cells linked to it; the
            // old codes stay where they are.
            if (String.IsNullOrEmpty(winFpSpread.ActiveSheet.Cells[iRow, iCol].Text)) return;
            // The try covers every lookup below. Catalogue indexers, Enumerable.First and member
            // reads on lookup results can fail, and the catch at the end turns any such failure
            // into a log entry instead of an error for the caller.
            try
            {
                // Starts empty but is overwritten by TryGetValue, which leaves it null when no
                // text has been stored for this cell yet.
                string selectValueOldIsSame = "";
                // The key joins the row and column numbers as text, e.g. row 4, column 7 gives
                // "4_7". The out value is null when the key has never been stored.
                selectValueOld.TryGetValue(iRow.ToString() + "_" + iCol.ToString(), out selectValueOldIsSame);
                // A repeated selection is skipped, so lookups and combo refills run only when the
                // text really changed. The six menu IDs read from TTPeriodInfo are exempt and
                // reprocess even identical text. The first change of a cell always passes, because
                // a missing key leaves the stored text null while the cell text is known to be
                // non-empty here.
                if (selectValueOldIsSame == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text
                    && WinSettings.TTPeriodInfo.menuID != "91"
                    && WinSettings.TTPeriodInfo.menuID != "79"
                    && WinSettings.TTPeriodInfo.menuID != "G1"
                    && WinSettings.TTPeriodInfo.menuID != "G4"
                    && WinSettings.TTPeriodInfo.menuID != "71"
                    && WinSettings.TTPeriodInfo.menuID != "01")
                {

                    // Leaving here also skips the row height fit that ends the table branch.
                    return;
                }

                // The new text is stored before any lookup runs. If a later step throws, the
                // failed text still counts as this cell's last value, and for non-exempt menus the
                // same text entered again is ignored.
                HTKKFile.AddOrUpdateDicStr(selectValueOld, iRow.ToString() + "_" + iCol.ToString(), winFpSpread.ActiveSheet.Cells[iRow, iCol].Text);
                // A non-null result means the cell is one of the fixed cells listed in StaticCells
                // of the sheet description at ActiveSheetIndex. Null sends the cell to the table
                // branch, where it is looked up as a table column instead. Sheet descriptions and
                // grid sheets must therefore share the same order.
                HTKKCMCCellInfo cellInfo = WinFnProcess.GetStaticCell(iRow, iCol, WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells);
                if (cellInfo != null)
                {//Cell tĩnh
                    // Holds the code that is written to the CellSelectedValue cell at the end of
                    // this branch. It stays empty when no entry matches. A static cell whose text
                    // has no code, or whose Controltype has no branch below, therefore gets its
                    // code cell cleared.
                    string selectedValues = string.Empty;
                    // Type 8 is the upper-level tax department. Choosing it refills the managing
                    // office combo in ChildCell, and its code is the value CoQuanThueCapCuc stores
                    // for the chosen name.
                    if (cellInfo.Controltype == "8")
                    {
                        var sheetInfo = WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex];
                        // Header sheets and the listed menu IDs return before any write, so
                        // neither the child combo nor the code cell changes. The menu test is
                        // String.Contains on one comma-joined text, which matches by substring
                        // rather than by whole list item.
                        if (sheetInfo.DataFile.ToLower() == "Header".ToLower()
                            || "D1,N8,G9,H2,H4,T8,E8,L8,L7,N2,G2,D2,Q5,Q6,U6,Y6,Z8,Z5,Z8".Contains(WinSettings.MenuID))
                        {
                            return;// Trường hợp báo cáo theo kỳ tính thuế
                        }
                        // Only a name that is a key of CoQuanThueCapCuc is handled. Any other text
                        // leaves selectedValues empty, and the code cell is still cleared at the
                        // end.
                        if (HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc.ContainsKey(winFpSpread.ActiveSheet.Cells[iRow, iCol].Text))
                        {
                            selectedValues = HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc[winFpSpread.ActiveSheet.Cells[iRow, iCol].Text];

                            // Without a ChildCell there is no dependent combo, and only the code
                            // cell is set.
                            if (cellInfo.ChildCell != null)
                            {
                                // 3. Cơ quan thuế quản lý
                                WinSpreadProcess.WinInsertCombox(winFpSpread.ActiveSheet, cellInfo.ChildCell.RowIndex, cellInfo.ChildCell.ColIndex, HTKKWinDictionaryDiaDanh.getCoQuanThueQuanLybyMaCoQuanThueCapCuc(selectedValues), "", true);
                                // ChildCell positions are one-based. They go unchanged to
                                // WinInsertCombox but are reduced by one for Cells. Example: a
                                // ChildCell at row 15, column 6 gets its list at (15, 6) and has
                                // sheet cell [14, 5] cleared, so an office picked under the
                                // previous department is not kept.
                                winFpSpread.ActiveSheet.Cells[cellInfo.ChildCell.RowIndex - 1, cellInfo.ChildCell.ColIndex - 1].Text = "";
                            }
                        }
                    }
                    else if (cellInfo.Controltype == "9") // Cơ quan thuế quản lý lấy theo mã cơ quan thuế cấp cục
                    {
                        // Type 9 is the managing office. Its code depends on this cell's text and
                        // on the department chosen in the parent cell, because
                        // getMaCoQuanThueQuanLy receives both the value stored for the parent's
                        // text and the office name.
                        var sheetInfo = WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex];
                        if (sheetInfo.DataFile.ToLower() == "Header".ToLower()
                            || "D1,N8,G9,H2,H4,T8,E8,L8,L7,N2,G2,D2,Q5,Q6,U6,Y6,Z8,Z5,Z8".Contains(WinSettings.MenuID))
                        {
                            return;// Trường hợp báo cáo theo kỳ tính thuế
                        }
                        // ParentCell is one-based like ChildCell, so the parent text is read one
                        // row up and one column left of its stored position. The lookup runs only
                        // when that text is a key of CoQuanThueCapCuc; otherwise the code stays
                        // empty.
                        if (cellInfo.ParentCell != null
                            && HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc.ContainsKey(winFpSpread.ActiveSheet.Cells[cellInfo.ParentCell.RowIndex - 1, cellInfo.ParentCell.ColIndex - 1].Text))
                        {
                            // Focus on the edited cell is turned off around the office lookup and
                            // turned back on once the code has been obtained.
                            winFpSpread.ActiveSheet.Cells[iRow, iCol].CanFocus = false;
                            string tmpTencoQuanThueCapCuc = HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc[winFpSpread.ActiveSheet.Cells[cellInfo.ParentCell.RowIndex - 1, cellInfo.ParentCell.ColIndex - 1].Text];
                            selectedValues = HTKKWinDictionaryDiaDanh.getMaCoQuanThueQuanLy(tmpTencoQuanThueCapCuc, winFpSpread.ActiveSheet.Cells[iRow, iCol].Text);
                            winFpSpread.ActiveSheet.Cells[iRow, iCol].CanFocus = true;
                        }
                        #region list HM_01_KH-BS-DNT

                        // For menu 100_1 the department is read from the parent's row but from
                        // this cell's own column, not the parent's column. When that text is
                        // found, its office code replaces anything the general lookup above
                        // produced.
                        if (WinSettings.MenuID == "100_1")
                        {
                            if (cellInfo.ParentCell != null
                            && HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc.ContainsKey(winFpSpread.ActiveSheet.Cells[cellInfo.ParentCell.RowIndex - 1, iCol].Text))
                            {
                                winFpSpread.ActiveSheet.Cells[iRow, iCol].CanFocus = false;
                                string tmpTencoQuanThueCapCuc = HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc[winFpSpread.ActiveSheet.Cells[cellInfo.ParentCell.RowIndex - 1, iCol].Text];
                                selectedValues = HTKKWinDictionaryDiaDanh.getMaCoQuanThueQuanLy(tmpTencoQuanThueCapCuc, winFpSpread.ActiveSheet.Cells[iRow, iCol].Text);
                                winFpSpread.ActiveSheet.Cells[iRow, iCol].CanFocus = true;
                            }
                        }
                        #endregion
                    }
                    else if (cellInfo.Controltype == "29")
                    {
                        // Type 29 loads its catalogue from the named XML file on every change and
                        // indexes it directly by the shown text, so the text is expected to be one
                        // of its keys.
                        var Catalogues = Functions.getDictionary("Catalogue_DM_Lydo_GH_TT16.xml");
                        selectedValues = Catalogues[winFpSpread.ActiveSheet.Cells[iRow, iCol].Text];
                    }
                    else if (cellInfo.Controltype == "11")
                    {
                        // Type 11 searches by value: the cell shows the entry's value, and the
                        // code is the key of the first entry whose value equals the text. Most
                        // types in this chain use the same reverse search, and no match leaves
                        // selectedValues empty.
                        foreach (var kvp in HTKKWinDictionaryDiaDanh.DMNganhNgheCoDoanhThuCaoNhat)
                        {
                            if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                            {
                                selectedValues = kvp.Key;
                                break;
                            }
                        }
                    }
                    else if (cellInfo.Controltype == "98") // Ngân hàng KBNN
                    {
                        // The bank list is fetched from GetDMNganHangKBNN on each change and
                        // searched by displayed value, stopping at the first match.
                        foreach (var kvp in WinSpreadProcess.GetDMNganHangKBNN())
                        {
                            if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                            {
                                selectedValues = kvp.Key;
                                break;
                            }
                        }
                    }
                    else if (cellInfo.Controltype == "23") // Tài nguyên, khoáng sản
                    {
                        // The resource catalogue from DMTaiNguyen is mapped the same way, from
                        // shown value back to key.
                        foreach (var kvp in WinSpreadProcess.DMTaiNguyen())
                        {
                            if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                            {
                                selectedValues = kvp.Key;
                                break;
                            }
                        }
                    }
                    else if (cellInfo.Controltype == "10")
                    {
                        // Type 10 searches in the other direction: the text is compared with each
                        // key, and the matching value becomes the code. Types 54, 55, 64 and 61 in
                        // this branch also go from key to value, so their dictionaries are keyed
                        // by the displayed text.
                        foreach (var kvp in HTKKWinDictionaryDiaDanh.LyDoGiaHan)
                        {
                            if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Key)
                            {
                                selectedValues = kvp.Value;
                                break;
                            }
                        }
                    }

                    // A new if chain starts here, separate from the one for types 8 to 10.
                    // Controltype holds a single value, so at most one branch of the two chains
                    // matches. Type 5 further down is still reached as an else branch of this
                    // chain.
                    if (cellInfo.Controltype == "59")
                    {
                        string giatri = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                        // The catalogue named GetDMMucLePhiMonBaiCT22 is fetched twice, once for
                        // the ContainsValue test and again for the search. The code is set only
                        // when the shown value exists in it.
                        if (WinSpreadProcess.GetDanhMuc("GetDMMucLePhiMonBaiCT22").ContainsValue(giatri))
                        {
                            foreach (var kvp in WinSpreadProcess.GetDanhMuc("GetDMMucLePhiMonBaiCT22"))
                            {
                                if (kvp.Value.Equals(giatri))
                                {
                                    selectedValues = kvp.Key;
                                    break;
                                }
                            }
                        }
                    }
                    #region list HN-KH TT130/TT156
                    else if (cellInfo.Controltype == "54")
                    {
                        // Gender is looked up with the text as key and the dictionary value as
                        // code.
                        foreach (var kvp in HTKKWinDictionaryDiaDanh.GioiTinh)
                        {
                            if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Key)
                            {
                                selectedValues = kvp.Value;
                                break;
                            }
                        }
                    } else if (cellInfo.Controltype == "37")
            {
                // The business line catalogue is fetched by name through GetDanhMuc and mapped
                // from shown value back to key.
                foreach (var kvp in WinSpreadProcess.GetDanhMuc("GetDMNganhNgheKD"))
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "55")
            {
                // Identity paper types are keyed by the shown text, and the value is taken as the
                // code.
                foreach (var kvp in HTKKWinDictionaryDiaDanh.LoaiGiayToTuyThan)
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Key)
                    {
                        selectedValues = kvp.Value;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "64")
            {
                // The field of activity is matched on the key, and the value is returned as the
                // code.
                foreach (var kvp in HTKKWinDictionaryDiaDanh.LinhVucHD)
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Key)
                    {
                        selectedValues = kvp.Value;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "61")
            {
                // The issuing place is matched on the key, and its value becomes the code.
                foreach (var kvp in HTKKWinDictionaryDiaDanh.NoiCap)
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Key)
                    {
                        selectedValues = kvp.Value;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "70")
            {
                // The neighbouring-country nationality list is searched by value, and the key
                // becomes the code.
                foreach (var kvp in HTKKWinDictionaryDiaDanh.QuocTichLangGieng)
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "74")
            {
                // The location type list from GetDMLoaiDiaDiem is searched by shown value.
                foreach (var kvp in WinSpreadProcess.GetDMLoaiDiaDiem())
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "75")
            {
                // The exemption list from GetDMMienPhiMonBai is searched by shown value.
                foreach (var kvp in WinSpreadProcess.GetDMMienPhiMonBai())
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "79")
            {
                // The indicator list from GetDMMaChiTieuKHBS is searched by value, and the
                // matching key is stored.
                foreach (var kvp in WinSpreadProcess.GetDMMaChiTieuKHBS())
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "77")
            {
                // The declaration and appendix list from GetDMToKhaiPhuLucKHBS is searched by
                // value.
                foreach (var kvp in WinSpreadProcess.GetDMToKhaiPhuLucKHBS())
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "78")
            {
                // This catalogue is built from the spread control itself, which is passed in,
                // rather than from a fixed list.
                foreach (var kvp in WinSpreadProcess.GetDMTieuMucKHBS(winFpSpread))
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "53")
            {
                // The audit opinion list is searched by shown value.
                foreach (var kvp in WinSpreadProcess.GetDMYKienKiemToan())
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "56")
            {
                // Countries from GetDMQuocGia are searched by shown value, and the key is the
                // code.
                foreach (var kvp in WinSpreadProcess.GetDMQuocGia())
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "4")// quốc gia TK khai thuế TNCN TT92
            {
                // Type 4 uses the country list returned by GetDMQuocGiaVietNamKhac, matched by
                // shown value.
                foreach (var kvp in WinSpreadProcess.GetDMQuocGiaVietNamKhac())
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "67") // quốc gia TK khai thuế TNCN TT92 (hiển thị full)
            {
                // Type 67 uses the full nationality list from GetDMQuocTichFull, matched by shown
                // value.
                foreach (var kvp in WinSpreadProcess.GetDMQuocTichFull())
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "57") //HN-KH TT130/TT156  phương pháp tính khấu trừ
            {
                // The deduction method list from GetDMPPLK is mapped from value to key.
                foreach (var kvp in WinSpreadProcess.GetDMPPLK())
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "65") //HN-KH TT130/TT156  phương pháp tính khấu trừ
            {
                // Type 65 uses GetDMPPLKND132, a separate list from type 57, with the same
                // value-to-key search.
                foreach (var kvp in WinSpreadProcess.GetDMPPLKND132())
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "66") //Trạng thái HN-KH TT156/TT130
            {
                // The status list from GetDMTM is mapped from shown value to key.
                foreach (var kvp in WinSpreadProcess.GetDMTM())
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "83") //Danh mục tờ khai hàng hóa, dịch vụ bán ra TT200
            {
                // The goods and services list from GetDMHangHoaGTGT is mapped from shown value to
                // key.
                foreach (var kvp in WinSpreadProcess.GetDMHangHoaGTGT())
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "84")
            {
                // Types 84 and 85 call the same rate catalogue function, with the argument 71 here
                // and 01 for type 85, so the argument decides which list the text is searched in.
                foreach (var kvp in WinSpreadProcess.GetDMThueSuatGTGT("71"))
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "85")
            {
                foreach (var kvp in WinSpreadProcess.GetDMThueSuatGTGT("01"))
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "89") //Đồng tiền kê khai
            {
                // The declared currency list from DMLoaiTienDk is searched by shown value.
                foreach (var kvp in WinSpreadProcess.DMLoaiTienDk())
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype != null && cellInfo.Controltype.Length > 3
               && cellInfo.Controltype.Substring(0, 3) == "DC_") // Danh mục dùng chung
            {
                // Any Controltype longer than three characters that begins with DC_ names a shared
                // catalogue, and the whole type text, prefix included, is passed to
                // GetDMDungChung. Example: type DC_X searches the catalogue for DC_X, while the
                // bare text DC_ fails the length test and matches no branch.
                foreach (var kvp in WinSpreadProcess.GetDMDungChung(cellInfo.Controltype))
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "49")// lý do hoàn
            {
                // The refund reason list is searched by value, and the key becomes the code.
                foreach (var kvp in HTKKWinDictionaryDiaDanh.LyDoHoanThue)
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "48")// loại hoàn    M6_TK
            {
                // The refund type list is searched by value, and the key becomes the code.
                foreach (var kvp in HTKKWinDictionaryDiaDanh.LoaiHoanThue)
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "91")// 91 - loai doanh nghiep 
            {
                // Type 91 uses GetDMNganhCoThuNhapCap, matched by shown value.
                foreach (var kvp in WinSpreadProcess.GetDMNganhCoThuNhapCap())
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            else if (cellInfo.Controltype == "92")// 92 - Chuong 
            {
                // Type 92 uses the chapter list from GetDMChuong, matched by shown value.
                foreach (var kvp in WinSpreadProcess.GetDMChuong())
                {
                    if (winFpSpread.ActiveSheet.Cells[iRow, iCol].Text == kvp.Value)
                    {
                        selectedValues = kvp.Key;
                        break;
                    }
                }
            }
            #endregion


                    else if (cellInfo.Controltype == "5")
                    {// Tỉnh/TP
                        // Type 5 is the province. dicTinhTP maps the shown name to its code, and
                        // an unknown name leaves the code empty.
                        if (HTKKWinDictionaryDiaDanh.dicTinhTP.ContainsKey(winFpSpread.ActiveSheet.Cells[iRow, iCol].Text))
                        {
                            selectedValues = HTKKWinDictionaryDiaDanh.dicTinhTP[winFpSpread.ActiveSheet.Cells[iRow, iCol].Text];
                        }

                        // Picking a province refills the district combo in ChildCell with the list
                        // stored in dicQuanHuyenByTinhTP under the province code. The district
                        // text is then cleared, so a district of the earlier province does not
                        // remain.
                        if (cellInfo.ChildCell != null)
                        {
                            WinSpreadProcess.WinInsertCombox(winFpSpread.ActiveSheet, cellInfo.ChildCell.RowIndex, cellInfo.ChildCell.ColIndex, HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP[selectedValues]);
                            winFpSpread.ActiveSheet.Cells[cellInfo.ChildCell.RowIndex - 1, cellInfo.ChildCell.ColIndex - 1].Text = "";
                            // A static cell is then looked up with the child's row reduced by one
                            // and its column as given. The cell named by its CellSelectedValue is
                            // blanked, so that linked code is cleared together with the district
                            // text.
                            HTKKCMCCellInfo cellXa = WinFnProcess.GetStaticCell(cellInfo.ChildCell.RowIndex - 1, cellInfo.ChildCell.ColIndex, WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells);
                            if (cellXa != null)
                            {// Clear giá trị phường xã khi thay đổi Tỉnh/TP
                                winFpSpread.ActiveSheet.Cells[cellXa.CellSelectedValue.RowIndex - 1, cellXa.CellSelectedValue.ColIndex - 1].Text = "";

                            }

                        }
                    }
                    #region list HN-KH TT156/TT09
                    // Type 100 takes the province from the newer list. Its code comes from
                    // dicTinhTPMoi, and the child combo gets the wards that getDanhMucPhuongXaMoi
                    // returns for that code, with no district step in between.
                    if (cellInfo.Controltype == "100")// Tỉnh/Thành phố mới - HN-KH TT156/TT09
                    {
                        if (HTKKWinDictionaryDiaDanh.dicTinhTPMoi.ContainsKey(winFpSpread.ActiveSheet.Cells[iRow, iCol].Text))
                        {
                            selectedValues = HTKKWinDictionaryDiaDanh.dicTinhTPMoi[winFpSpread.ActiveSheet.Cells[iRow, iCol].Text];
                        }

                        if (cellInfo.ChildCell != null)
                        {
                            WinSpreadProcess.WinInsertCombox(winFpSpread.ActiveSheet, cellInfo.ChildCell.RowIndex, cellInfo.ChildCell.ColIndex, HTKKWinDictionaryDiaDanh.getDanhMucPhuongXaMoi(selectedValues));
                            winFpSpread.ActiveSheet.Cells[cellInfo.ChildCell.RowIndex - 1, cellInfo.ChildCell.ColIndex - 1].Text = "";
                            // Here the static cell is looked up with the child's row and column
                            // both reduced by one. Both it and its CellSelectedValue are checked
                            // for null before the linked code cell is cleared.
                            HTKKCMCCellInfo cellXa = WinFnProcess.GetStaticCell(cellInfo.ChildCell.RowIndex - 1, cellInfo.ChildCell.ColIndex - 1, WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells);
                            if (cellXa != null && cellXa.CellSelectedValue != null)
                            {// Clear giá trị phường xã khi thay đổi Tỉnh/TP
                                winFpSpread.ActiveSheet.Cells[cellXa.CellSelectedValue.RowIndex - 1, cellXa.CellSelectedValue.ColIndex - 1].Text = "";

                            }

                        }
                    }
                    #endregion
                    // Type 103 is a province-level tax unit. The code from dicThueTinh decides
                    // which names fill the child combo.
                    if (cellInfo.Controltype == "103")//Thue tinh - HN-KH TT156/TT09
                    {
                        if (HTKKWinDictionaryDiaDanh.dicThueTinh.ContainsKey(winFpSpread.ActiveSheet.Cells[iRow, iCol].Text))
                        {
                            selectedValues = HTKKWinDictionaryDiaDanh.dicThueTinh[winFpSpread.ActiveSheet.Cells[iRow, iCol].Text];
                        }

                        if (cellInfo.ChildCell != null)
                        {
                            // Menu Y9 lists the names in coQuanThus whose ThueTinhId equals the
                            // selected code. Every other menu lists names from thueTinhs filtered
                            // the same way. When no code was found, the filter compares each
                            // ThueTinhId with an empty string.
                            if (WinSettings.MenuID.Equals("Y9"))
                            {
                                string[] cellValues = HTKKWinDictionaryDiaDanh.coQuanThus.Where(x => x.ThueTinhId.Equals(selectedValues)).Select(x => x.Ten).ToArray();
                                WinSpreadProcess.WinInsertCombox(winFpSpread.ActiveSheet, cellInfo.ChildCell.RowIndex, cellInfo.ChildCell.ColIndex, cellValues);
                            }
                            else
                            {
                                string[] cellValues = HTKKWinDictionaryDiaDanh.thueTinhs.Where(x => x.ThueTinhId.Equals(selectedValues)).Select(x => x.Ten).ToArray();
                                WinSpreadProcess.WinInsertCombox(winFpSpread.ActiveSheet, cellInfo.ChildCell.RowIndex, cellInfo.ChildCell.ColIndex, cellValues);

                            }

                            // After the refill, the child's text is cleared. So is the code cell
                            // of the static cell found one row above the child's position, so no
                            // office chosen under the earlier unit survives.
                            winFpSpread.ActiveSheet.Cells[cellInfo.ChildCell.RowIndex - 1, cellInfo.ChildCell.ColIndex - 1].Text = "";
                            HTKKCMCCellInfo cellCQT = WinFnProcess.GetStaticCell(cellInfo.ChildCell.RowIndex - 1, cellInfo.ChildCell.ColIndex, WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells);
                            if (cellCQT != null && cellCQT.CellSelectedValue != null)
                            {
                                winFpSpread.ActiveSheet.Cells[cellCQT.CellSelectedValue.RowIndex - 1, cellCQT.CellSelectedValue.ColIndex - 1].Text = "";
                            }

                        }
                    }
                    // Type 6 is the district. maTinhTP is a member, not a local. When ParentCell
                    // is null, the province value left by an earlier call is used. When ParentCell
                    // is set, the member is overwritten with the parent's text and keeps it for
                    // later calls.
                    if (cellInfo.Controltype == "6")// 6 - QUẬN/ huyện
                    {
                        if (cellInfo.ParentCell != null)
                        {
                            maTinhTP = winFpSpread.ActiveSheet.Cells[cellInfo.ParentCell.RowIndex - 1, cellInfo.ParentCell.ColIndex - 1].Text;
                        }

                        // The district code is looked up from the district name together with that
                        // province value.
                        selectedValues = HTKKWinDictionaryDiaDanh.getMaQuanHuyen(winFpSpread.ActiveSheet.Cells[iRow, iCol].Text, maTinhTP);

                        if (cellInfo.ChildCell != null) //cell phương xã
                        {
                            // The ward combo is refilled from the province value and district
                            // name, and its text is cleared so a ward of the earlier district is
                            // dropped. Unlike the province case, no ward code cell is touched
                            // here.
                            WinSpreadProcess.WinInsertCombox(winFpSpread.ActiveSheet,
                                cellInfo.ChildCell.RowIndex,
                                cellInfo.ChildCell.ColIndex,
                                HTKKWinDictionaryDiaDanh.getPhuongXa(maTinhTP, winFpSpread.ActiveSheet.Cells[iRow, iCol].Text));
                            winFpSpread.ActiveSheet.Cells[cellInfo.ChildCell.RowIndex - 1, cellInfo.ChildCell.ColIndex - 1].Text = "";

                        }
                    }
                    // Type 7 is the ward. maQuanHuyen, also a member, is refreshed from the parent
                    // cell when one exists and otherwise keeps its earlier value. The ward code is
                    // looked up from the ward name and that district value.
                    if (cellInfo.Controltype == "7")// 7 - Phương/xã
                    {
                        if (cellInfo.ParentCell != null)
                        {
                            maQuanHuyen = winFpSpread.ActiveSheet.Cells[cellInfo.ParentCell.RowIndex - 1, cellInfo.ParentCell.ColIndex - 1].Text;
                        }

                        selectedValues = HTKKWinDictionaryDiaDanh.getMaPhuongXa(winFpSpread.ActiveSheet.Cells[iRow, iCol].Text, maQuanHuyen);
                    }

                    #region list HN-KH TT156/TT09
                    // Type 101 is a ward from the newer list, and its parent is the province
                    // itself. The ward code comes from getMaPhuongXaMoi with the ward name and
                    // maTinhTP, which is refreshed from the parent cell when there is one.
                    if (cellInfo.Controltype == "101")// Phường/xã mới - HN-KH TT156/TT09
                    {
                        if (cellInfo.ParentCell != null)
                        {
                            maTinhTP = winFpSpread.ActiveSheet.Cells[cellInfo.ParentCell.RowIndex - 1, cellInfo.ParentCell.ColIndex - 1].Text;
                        }

                        selectedValues = HTKKWinDictionaryDiaDanh.getMaPhuongXaMoi(winFpSpread.ActiveSheet.Cells[iRow, iCol].Text, maTinhTP);

                        // Thực hiện set giá trị cho CQT quản lý nếu có
                        var sheetInfo = WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex];
                        // For the listed menus, the upper-level tax department cell is set from
                        // the ward code. The menu test is the same substring check used above.
                        if ("D1,N8,G9,H2,H4,T8,E8,L8,L7,N2,G2,D2,Q5,Q6,U6,Y6,Z8,Z5,Z8".Contains(WinSettings.MenuID))
                            GeneralFunctions.setSviewCqtCapCucTheoMaXa_Static(winFpSpread.ActiveSheet, sheetInfo, selectedValues);
                        // On a Header sheet the same update runs only when the ward cell's
                        // template row is at or above that of the sheet's type 8 cell. A Header
                        // sheet without a type 8 cell skips it, and a Header sheet in a listed
                        // menu gets the update twice.
                        if (sheetInfo.DataFile.ToLower() == "Header".ToLower()) {
                            var cellCqtCapCuc = sheetInfo.StaticCells.Find(x => x.Controltype == "8");
                            if(cellCqtCapCuc != null) {
                                if(cellInfo.CellTemplate.RowIndex <= cellCqtCapCuc.CellTemplate.RowIndex)
                                    GeneralFunctions.setSviewCqtCapCucTheoMaXa_Static(winFpSpread.ActiveSheet, sheetInfo, selectedValues);
                            }
                        }
                    }
                    #endregion
                    else if (cellInfo.Controltype == "102")//Cơ quan thu - HN-KH TT156/TT09
                    {
                        // This branch belongs to the if for type 101. The code is the Ma of the
                        // first collection office whose name equals the shown text.
                        selectedValues = HTKKWinDictionaryDiaDanh.coQuanThus.FirstOrDefault(x => x.Ten.Equals(winFpSpread.ActiveSheet.Cells[iRow, iCol].Text)).Ma;
                    }

                    
                    // Any static-cell path that reaches this point writes selectedValues, empty or
                    // not, into the cell named by CellSelectedValue, shifted to zero-based.
                    // Example: CellSelectedValue at row 12, column 5 receives the code in
                    // Cells[11, 4]. Static cells without CellSelectedValue keep only the side
                    // effects above.
                    if (cellInfo.CellSelectedValue != null)
                        winFpSpread.ActiveSheet.Cells[cellInfo.CellSelectedValue.RowIndex - 1, cellInfo.CellSelectedValue.ColIndex - 1].Text = selectedValues;
                }
                else
                {
                    #region Xử lý ClasssStaticCell
                    // Cells that are not static are looked up as table columns. The sheet
                    // description takes one-based positions, hence the added one. Example: sheet
                    // cell [19, 3] is asked for as row 20, column 4.
                    var staticCell = WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].GetTableCellInfo(iRow + 1, iCol + 1);
                    // A negative table index means the cell lies in no known table, and tableInfo
                    // stays null. The blocks that read tableInfo need the cell to be inside a
                    // table. They are type 100 for N2 and Q4, types 8 and 9 with a child column,
                    // and the shared catalogues on N8 or sheets 0, 5 and 6.
                    int tableIndex = WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].GetTableIndex(iRow + 1, iCol + 1);
                    HTKKCMCTableInfo tableInfo = null;
                    if (tableIndex >= 0)
                        tableInfo = WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[tableIndex];
                    // Each block below is a separate if on staticCell.Controltype. A type that
                    // appears twice runs both blocks in order, and the later write to the same
                    // cell wins.
                    if (staticCell.Controltype == "3")// Quan hệ nhân thân 
                    {
                        // indexColumnSelectedValue is the letter name of the column that receives
                        // the code. It is converted to a column number and reduced by one for the
                        // zero-based sheet, and the write goes to the active cell's row.
                        if (staticCell.indexColumnSelectedValue != null)
                        {
                            // QuanHe is indexed directly with the shown text, so the text is
                            // expected to be one of its keys.
                            var giatri = HTKKWinDictionaryDiaDanh.QuanHe[winFpSpread.ActiveSheet.Cells[iRow, iCol].Text];
                            winFpSpread.ActiveSheet.Cells[winFpSpread.ActiveSheet.ActiveCell.Row.Index,
                                     HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue)
                                         -
                                         1].Text = giatri;
                        }
                    }
                    if (staticCell.Controltype == "4")// Quoc tich
                    {
                        string isView = "";
                        // A true QuocTich flag in GeneralFunctions.dicVar ends the whole call
                        // here. Neither the code nor the row height fit is applied, because the
                        // full nationality list is handled elsewhere.
                        GeneralFunctions.dicVar.TryGetValue("QuocTich", out isView);
                        if (ConvertHelpers.ConvertToBool(isView)) { return; }//Trường hợp có các quốc tịch full
                        if (staticCell.indexColumnSelectedValue != null)
                        {
                            // QuocTich is indexed by the shown text, and its value is written as
                            // the nationality code.
                            var giatri = HTKKWinDictionaryDiaDanh.QuocTich[winFpSpread.ActiveSheet.Cells[iRow, iCol].Text];
                            winFpSpread.ActiveSheet.Cells[winFpSpread.ActiveSheet.ActiveCell.Row.Index,
                                     HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue)
                                         -
                                         1].Text = giatri;
                            if (staticCell.ChildValue != null)
                            {
                                // With a child column configured, the province combo of the same
                                // row gets the entries getTinhTP returns for the nationality code.
                                // iRow + 1 is the one-based form of the edited row.
                                WinSpreadProcess.WinInsertComboxKey(winFpSpread.ActiveSheet, iRow + 1, HTKKFile.ColumnLettersToIndex(staticCell.ChildValue), HTKKWinDictionaryDiaDanh.getTinhTP(giatri));
                            }
                            // For menus 37 and 95, code 02 fills the address columns with fixed
                            // entries. The ChildValue column number is used as is, as a zero-based
                            // index, for the first text. The combos two and four columns further
                            // on get the district list stored under ALL and the ward list
                            // getPhuongXa returns for 999 and Khác.
                            if (WinSettings.MenuID == "37"
                                || WinSettings.MenuID == "95")
                            {
                                if (giatri == "02")
                                {
                                    //Thực hiện tạo Quốc tịch là nước ngoài
                                    winFpSpread.ActiveSheet.Cells[winFpSpread.ActiveSheet.ActiveCell.Row.Index,
                                         HTKKFile.ColumnLettersToIndex(staticCell.ChildValue)]
                                             .Text = "99999"; //Hien thi thanh ngoai
                                                              //Tỉnh/thành phố = Tất cả
                                    WinSpreadProcess.WinInsertCombox(winFpSpread.ActiveSheet, iRow + 1,
                                        HTKKFile.ColumnLettersToIndex(staticCell.ChildValue) + 2,
                                        HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP["ALL"]);
                                    winFpSpread.ActiveSheet.Cells[winFpSpread.ActiveSheet.ActiveCell.Row.Index,
                                       HTKKFile.ColumnLettersToIndex(staticCell.ChildValue) + 2]
                                    .Text = "9999999";

                                    //Quận/Huyện = Khác
                                    WinSpreadProcess.WinInsertCombox(winFpSpread.ActiveSheet, iRow + 1,
                                        HTKKFile.ColumnLettersToIndex(staticCell.ChildValue) + 4,
                                        HTKKWinDictionaryDiaDanh.getPhuongXa("999", "Khác"));


                                }
                            }
                        }
                    }
                    // Type 56 is handled here by a reverse search in QuocGia, writing to the
                    // active row. The type 56 block further down runs after this one, searches
                    // GetDMQuocGia and writes to row iRow only when a code is found.
                    if (staticCell.Controltype == "56")// Quoc Gia
                    {
                        string isView = "";
                        GeneralFunctions.dicVar.TryGetValue("QuocTich", out isView);
                        if (ConvertHelpers.ConvertToBool(isView)) { return; }//Trường hợp có các quốc tịch full
                        if (staticCell.indexColumnSelectedValue != null)
                        {
                            // The code is the key of the first QuocGia entry whose value equals
                            // the shown text.
                            var giatri = HTKKWinDictionaryDiaDanh.QuocGia.FirstOrDefault(x => x.Value == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text).Key;
                            winFpSpread.ActiveSheet.Cells[winFpSpread.ActiveSheet.ActiveCell.Row.Index,
                                     HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue)
                                         -
                                         1].Text = giatri;
                            if (staticCell.ChildValue != null)
                            {
                                WinSpreadProcess.WinInsertComboxKey(winFpSpread.ActiveSheet, iRow + 1, HTKKFile.ColumnLettersToIndex(staticCell.ChildValue), HTKKWinDictionaryDiaDanh.getTinhTP(giatri));
                            }
                        }
                    }
                    // Type 67 follows the same pattern with QuocTichFull. It is handled a second
                    // time further down, with GetDMQuocTichFull.
                    if (staticCell.Controltype == "67") // Quoc Tich TT156/TT09 - co 1 danh sach mac dinh la Viet Nam.
                    {
                        string isView = "";
                        GeneralFunctions.dicVar.TryGetValue("QuocTich", out isView);
                        if (ConvertHelpers.ConvertToBool(isView)) { return; }//Trường hợp có các quốc tịch full
                        if (staticCell.indexColumnSelectedValue != null)
                        {
                            var giatri = HTKKWinDictionaryDiaDanh.QuocTichFull.FirstOrDefault(x => x.Value == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text).Key;
                            winFpSpread.ActiveSheet.Cells[winFpSpread.ActiveSheet.ActiveCell.Row.Index,
                                     HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue)
                                         -
                                         1].Text = giatri;
                            if (staticCell.ChildValue != null)
                            {
                                WinSpreadProcess.WinInsertComboxKey(winFpSpread.ActiveSheet, iRow + 1, HTKKFile.ColumnLettersToIndex(staticCell.ChildValue), HTKKWinDictionaryDiaDanh.getTinhTP(giatri));
                            }
                        }
                    }
                    // In a table row the province name must be a key of dicTinhTP. Its code is
                    // kept in the member maTinhTP, so a district picked later in a row without a
                    // ParentValue column uses this province.
                    if (staticCell.Controltype == "5") // Tỉnh/TP
                    {
                        maTinhTP = HTKKWinDictionaryDiaDanh.dicTinhTP[winFpSpread.ActiveSheet.Cells[iRow, iCol].Text];
                        if (staticCell.indexColumnSelectedValue != null)
                        {
                            winFpSpread.ActiveSheet.Cells[winFpSpread.ActiveSheet.ActiveCell.Row.Index, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = maTinhTP;
                        }
                        if (staticCell.ChildValue != null)
                        {
                            // The district combo of the same row is refilled for the new province
                            // code. Unlike static cells, the district text and code already in the
                            // row are left as they are.
                            WinSpreadProcess.WinInsertCombox(winFpSpread.ActiveSheet, iRow + 1, HTKKFile.ColumnLettersToIndex(staticCell.ChildValue), HTKKWinDictionaryDiaDanh.dicQuanHuyenByTinhTP[maTinhTP]);
                        }
                    }
                    if (staticCell.Controltype == "100") // Tỉnh/Thành phố mới - HN-KH TT156/TT09
                    {
                        // Type 100 does the same with the newer province list, and its child combo
                        // gets wards directly from getDanhMucPhuongXaMoi.
                        maTinhTP = HTKKWinDictionaryDiaDanh.dicTinhTPMoi[winFpSpread.ActiveSheet.Cells[iRow, iCol].Text];
                        if (staticCell.indexColumnSelectedValue != null)
                        {
                            winFpSpread.ActiveSheet.Cells[winFpSpread.ActiveSheet.ActiveCell.Row.Index, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = maTinhTP;
                        }
                        if (staticCell.ChildValue != null)
                        {
                            WinSpreadProcess.WinInsertCombox(winFpSpread.ActiveSheet, iRow + 1, HTKKFile.ColumnLettersToIndex(staticCell.ChildValue), HTKKWinDictionaryDiaDanh.getDanhMucPhuongXaMoi(maTinhTP));
                        }
                        // For menus N2 and Q4, the row's treasury column, the table column of type
                        // 107, is refilled from DM_Kho_Bac.xml with the entries whose parent is
                        // the province code. This reads tableInfo, which is null when the cell
                        // lies outside every table.
                        if (WinSettings.MenuID == "N2" || WinSettings.MenuID == "Q4")
                        {// Danh sách kho bạc theo Tỉnh/TP
                            HTKKCMCTableCellInfo cellKhoBac = tableInfo.RowsInfo.Cells.Find(x => x.Controltype == "107");
                            if (cellKhoBac != null)
                            {
                                WinSpreadProcess.WinInsertCombox(winFpSpread.ActiveSheet, iRow + 1, cellKhoBac.CellTemplate.ColIndex, WinSpreadProcess.GetDMDynamicByParent(maTinhTP, "DM_Kho_Bac.xml"), "", true);
                            }
                        }
                    }
                    // Type 6 reads the province from the ParentValue column of the active row when
                    // one is configured, and otherwise keeps the maTinhTP left by earlier calls.
                    // The district code found is stored in the member maQuanHuyen for a later ward
                    // choice.
                    if (staticCell.Controltype == "6") // Quận/huyện
                    {
                        if (staticCell.ParentValue != null)
                        {
                            maTinhTP = winFpSpread.ActiveSheet.Cells[winFpSpread.ActiveSheet.ActiveCell.Row.Index, HTKKFile.ColumnLettersToIndex(staticCell.ParentValue) - 1].Text;
                        }
                        maQuanHuyen = HTKKWinDictionaryDiaDanh.getMaQuanHuyen(winFpSpread.ActiveSheet.Cells[iRow, iCol].Text, maTinhTP);
                        if (staticCell.indexColumnSelectedValue != null)
                        {
                            winFpSpread.ActiveSheet.Cells[winFpSpread.ActiveSheet.ActiveCell.Row.Index, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = maQuanHuyen;
                        }
                        // When a ward column is configured, its combo is refilled for the province
                        // and district name, and a ward code cell is blanked so it cannot belong
                        // to the earlier district.
                        if (staticCell.ChildValue != null && !staticCell.ChildValue.Equals(""))
                        {
                            WinSpreadProcess.WinInsertCombox(winFpSpread.ActiveSheet, iRow + 1, HTKKFile.ColumnLettersToIndex(staticCell.ChildValue), HTKKWinDictionaryDiaDanh.getPhuongXa(maTinhTP, winFpSpread.ActiveSheet.Cells[iRow, iCol].Text));
                            // Menus M6 and O8 find the ward code column from the ward column's own
                            // table description. Other menus clear the column two to the left of
                            // the ChildValue number. Example: if ChildValue converts to 10, the
                            // combo is sheet column 9 and column 8 is cleared.
                            if (WinSettings.MenuID == "M6" || WinSettings.MenuID == "O8")
                            {
                                HTKKCMCTableCellInfo cellPhuongXa = WinSettings.ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].GetTableCellInfo(iRow + 1, HTKKFile.ColumnLettersToIndex(staticCell.ChildValue));
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(cellPhuongXa.indexColumnSelectedValue) - 1].Text = "";
                            }
                            else
                            {
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.ChildValue) - 2].Text = "";
                            }
                        }
                    }
                    // Type 7 takes the text of the ParentValue column as the district value, or
                    // keeps the earlier maQuanHuyen. It writes the ward code found with that
                    // value.
                    if (staticCell.Controltype == "7") // Phường/xã
                    {
                        if (staticCell.ParentValue != null)
                        {
                            maQuanHuyen = winFpSpread.ActiveSheet.Cells[winFpSpread.ActiveSheet.ActiveCell.Row.Index, HTKKFile.ColumnLettersToIndex(staticCell.ParentValue) - 1].Text;
                        }
                        string maPhuongXa = HTKKWinDictionaryDiaDanh.getMaPhuongXa(winFpSpread.ActiveSheet.Cells[iRow, iCol].Text, maQuanHuyen);
                        if (staticCell.indexColumnSelectedValue != null)
                        {
                            winFpSpread.ActiveSheet.Cells[winFpSpread.ActiveSheet.ActiveCell.Row.Index, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = maPhuongXa;
                        }
                    }
                    // Type 101 takes the province from the ParentValue column, or keeps the
                    // earlier maTinhTP, and writes the ward code from the newer list.
                    if (staticCell.Controltype == "101") // Phường/xã mới - HN-KH TT156/TT09
                    {
                        if (staticCell.ParentValue != null)
                        {
                            maTinhTP = winFpSpread.ActiveSheet.Cells[winFpSpread.ActiveSheet.ActiveCell.Row.Index, HTKKFile.ColumnLettersToIndex(staticCell.ParentValue) - 1].Text;
                        }
                        string maPhuongXa = HTKKWinDictionaryDiaDanh.getMaPhuongXaMoi(winFpSpread.ActiveSheet.Cells[iRow, iCol].Text, maTinhTP);
                        if (staticCell.indexColumnSelectedValue != null)
                        {
                            winFpSpread.ActiveSheet.Cells[winFpSpread.ActiveSheet.ActiveCell.Row.Index, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = maPhuongXa;
                        }
                    }
                    if (staticCell.Controltype == "102") // Cơ quan thu - HN-KH TT156/TT09
                    {
                        // The ParentValue column supplies the value that is compared with MaCQT of
                        // each collection office.
                        if (staticCell.ParentValue != null)
                        {
                            maTinhTP = winFpSpread.ActiveSheet.Cells[winFpSpread.ActiveSheet.ActiveCell.Row.Index, HTKKFile.ColumnLettersToIndex(staticCell.ParentValue) - 1].Text;
                        }
                        // The collection office is picked as the first entry whose MaCQT equals
                        // the parent value and whose name equals the chosen text. No match makes
                        // .Ma throw.
                        string maCoQuanThu = HTKKWinDictionaryDiaDanh.coQuanThus.FirstOrDefault(x => x.MaCQT == maTinhTP && x.Ten == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text).Ma;
                        // The code column receives the Ma of the office found above.
                        if (staticCell.indexColumnSelectedValue != null)
                        {
                            winFpSpread.ActiveSheet.Cells[winFpSpread.ActiveSheet.ActiveCell.Row.Index, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = maCoQuanThu;
                        }
                    }
                    if (staticCell.Controltype == "8") // Cơ quan thuế cấp cục
                    {
                        // Type 8 in a table returns before any write when NopTheoTinhCQT is 3 or
                        // the menu is in the comma-joined list. That return also skips the row
                        // height fit.
                        if (WinSettings.ToKhaiInfo.NopTheoTinhCQT == "3"
                            || "D1,N8,G9,H2,H4,T8,E8,L8,L7,N2,G2,D2,Q5,Q6,U6,Y6,Z8,Z5,Z8".Contains(WinSettings.MenuID))
                        {
                            return;
                        }
                        // The department names and codes are read back from the combo in this
                        // cell, not from a fixed catalogue. GetDMFromCombobox takes the one-based
                        // position.
                        Dictionary<string, string> dmCqt = GeneralFunctions.GetDMFromCombobox(winFpSpread.ActiveSheet, iRow + 1, iCol + 1);
                        string tenCqt = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                        // Choosing the prompt entry ends the call without any writes.
                        if (tenCqt == "Chọn chi cục thuế khu vực") return;
                        // Enumerable.First throws when no entry has the shown name. The catch then
                        // logs it, and nothing further is written.
                        string maCqt = dmCqt.First(x => x.Value == tenCqt).Key;
                        if (staticCell.indexColumnSelectedValue != null)
                        {
                            winFpSpread.ActiveSheet.Cells[winFpSpread.ActiveSheet.ActiveCell.Row.Index, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = maCqt;
                        }
                        // With a child column configured, the managing office entries of the same
                        // row are rebuilt for the department code from the table's row
                        // description, so tableInfo must be set here.
                        if (staticCell.ChildValue != null)
                        {
                            GeneralFunctions.setSviewCqtCapChiCucTheoMaCqtCuc_Dinamic(winFpSpread.ActiveSheet, iRow + 1, tableInfo.RowsInfo, maCqt);
                        }
                    }
                    if (staticCell.Controltype == "9") // Cơ quan thuế quản lý
                    {
                        if (WinSettings.ToKhaiInfo.NopTheoTinhCQT == "3"
                            || "D1,N8,G9,H2,H4,T8,E8,L8,L7,N2,G2,D2,Q5,Q6,U6,Y6,Z8,Z5,Z8".Contains(WinSettings.MenuID))
                        {
                            return;
                        }
                        // Type 9 scans the whole CoQuanThueQuanLy list without stopping. If
                        // several entries share the shown name, the code of the last one is what
                        // remains in the cell.
                        foreach (var kvp in HTKKWinDictionaryDiaDanh.CoQuanThueQuanLy)
                        {
                            if (kvp.Value == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text)
                            {
                                string giatri = kvp.Key;
                                if (staticCell.indexColumnSelectedValue != null)
                                {
                                    winFpSpread.ActiveSheet.Cells[winFpSpread.ActiveSheet.ActiveCell.Row.Index, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                                }
                            }
                        }
                    }
                    if (staticCell.Controltype == "20") // Danh mục khoáng sản
                    {
                        string giatri = "";
                        string maHienThi = "";
                        // Type 20 finds the mineral key by displayed value and keeps the first
                        // matching key.
                        foreach (var kvp in WinSpreadProcess.DMKhoangSan("GetDMKhoangSan"))
                        {
                            if (kvp.Value == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text)
                            {
                                giatri = kvp.Key;
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue) && !string.IsNullOrEmpty(giatri))
                        {
                            maHienThi = giatri;
                            // Keys with more than three underscore-separated parts show only the
                            // third part as the code. Example: key a_b_c_d gives c, while key
                            // a_b_c has exactly three parts and is written whole.
                            if (giatri.Split(new char[] { '_' }).Length > 3)
                            {
                                maHienThi = giatri.Split(new char[] { '_' })[2];
                            }
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = maHienThi;
                        }
                        // When a unit column is configured and the key is known to the unit list,
                        // the unit name for the key is copied into that column. DMKhoangSanDonVi
                        // is called once for the check and again to read the name.
                        if (!string.IsNullOrEmpty(giatri) && !string.IsNullOrEmpty(staticCell.ChildValue))
                        {
                            Dictionary<string, string> dmDonVi = new Dictionary<string, string>();
                            Dictionary<string, string> donVi = WinSpreadProcess.DMKhoangSanDonVi(ref dmDonVi, "GetDMKhoangSan");
                            if (donVi != null && donVi.ContainsKey(giatri))
                            {
                                string tenDonVi = WinSpreadProcess.DMKhoangSanDonVi(ref dmDonVi, "GetDMKhoangSan")[giatri];
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.ChildValue) - 1].Text = tenDonVi;
                            }
                        }
                    }
                    // Type 62 follows type 20 with the GetDMKSBVMT catalogue. It writes the full
                    // key as the code and reads the unit by indexing the unit list with that key.
                    if (staticCell.Controltype == "62") // Danh mục khoáng sản thuế BVMT
                    {
                        string giatri = "";
                        foreach (var kvp in WinSpreadProcess.DMKhoangSan("GetDMKSBVMT"))
                        {
                            if (kvp.Value == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text)
                            {
                                giatri = kvp.Key;
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue) && !string.IsNullOrEmpty(giatri))
                        {
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                        }
                        if (!string.IsNullOrEmpty(giatri) && !string.IsNullOrEmpty(staticCell.ChildValue))
                        {
                            Dictionary<string, string> dmDonVi = new Dictionary<string, string>();
                            string tenDonVi = WinSpreadProcess.DMKhoangSanDonVi(ref dmDonVi, "GetDMKSBVMT")[giatri];
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.ChildValue) - 1].Text = tenDonVi;
                        }
                    }
                    // The audit opinion key is written only when a match was found and a code
                    // column is configured.
                    if (staticCell.Controltype == "53") // Ý kiến kiểm toán
                    {
                        string giatri = "";
                        foreach (var kvp in WinSpreadProcess.GetDMYKienKiemToan())
                        {
                            if (kvp.Value == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text)
                            {
                                giatri = kvp.Key;
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue) && !string.IsNullOrEmpty(giatri))
                        {
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                        }
                    }
                    // Types 80, 72, 81, 82, 87 and 89 share one pattern: the code is written only
                    // when the shown value exists in the catalogue. Unknown text therefore leaves
                    // the previous code in the row, unlike static cells, where the code cell is
                    // cleared. Each catalogue is fetched once for the test and again for the
                    // search.
                    if (staticCell.Controltype == "80") //Mã thuế suất
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (WinSpreadProcess.DMThueSuat().ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.DMThueSuat())
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "72") //Mã mỏ khoáng sản - CT21
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (WinSpreadProcess.DMMo().ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.DMMo())
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "81") //Loại đất - CT21
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (WinSpreadProcess.DMLoaiDat().ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.DMLoaiDat())
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "82") //Hàng khai thác - CT21
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (WinSpreadProcess.DMHangDat().ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.DMHangDat())
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "87") //Ngành nghề sản xuất kinh doanh ở việt nam - CT26,CT24
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (WinSpreadProcess.DMNnkdNtnn().ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.DMNnkdNtnn())
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "89") //Danh mục đồng tiền kê khai
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (WinSpreadProcess.DMLoaiTienDk().ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.DMLoaiTienDk())
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    // This is the first of three blocks for DC_ types. The last of them, further
                    // down, runs after it and either writes the code or clears the cell, so it
                    // decides what stays.
                    if (staticCell.Controltype != null && staticCell.Controltype.Length > 3
                        && staticCell.Controltype.Substring(0, 3) == "DC_") // Danh mục dùng chung
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (WinSpreadProcess.DMLoaiTienDk().ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.GetDMDungChung(staticCell.Controltype))
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    // This is the second block for type 56 in tables. It runs after the first one,
                    // writes to row iRow and only when a code was found.
                    if (staticCell.Controltype == "56") // Quốc gia
                    {
                        string giatri = "";
                        foreach (var kvp in WinSpreadProcess.GetDMQuocGia())
                        {
                            if (kvp.Value == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text)
                            {
                                giatri = kvp.Key;
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue) && !string.IsNullOrEmpty(giatri))
                        {
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                        }
                    }
                    // This is the second block for type 67. It uses GetDMQuocTichFull and writes
                    // to row iRow only when a key matches.
                    if (staticCell.Controltype == "67") // Quốc tịch (hiển thị full)
                    {
                        string giatri = "";
                        foreach (var kvp in WinSpreadProcess.GetDMQuocTichFull())
                        {
                            if (kvp.Value == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text)
                            {
                                giatri = kvp.Key;
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue) && !string.IsNullOrEmpty(giatri))
                        {
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                        }
                    }
                    // Types 57, 65, 66, 83, 84, 85 and 23 each use one reverse search. They write
                    // the code only when it is non-empty and a code column is configured, so
                    // unknown text changes nothing.
                    if (staticCell.Controltype == "57")// Phuong phap khau tru - HN-KH TT130/TT156
                    {
                        string giatri = "";
                        foreach (var kvp in WinSpreadProcess.GetDMPPLK())
                        {
                            if (kvp.Value == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text)
                            {
                                giatri = kvp.Key;
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue) && !string.IsNullOrEmpty(giatri))
                        {
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                        }
                    }
                    if (staticCell.Controltype == "65")// Phuong phap khau tru ND 132- HN-KH TT130/TT156
                    {
                        string giatri = "";
                        foreach (var kvp in WinSpreadProcess.GetDMPPLKND132())
                        {
                            if (kvp.Value == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text)
                            {
                                giatri = kvp.Key;
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue) && !string.IsNullOrEmpty(giatri))
                        {
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                        }
                    }
                    if (staticCell.Controltype == "66")// Trang thai - HN-KH TT130/TT156
                    {
                        string giatri = "";
                        foreach (var kvp in WinSpreadProcess.GetDMTM())
                        {
                            if (kvp.Value == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text)
                            {
                                giatri = kvp.Key;
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue) && !string.IsNullOrEmpty(giatri))
                        {
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                        }
                    }
                    if (staticCell.Controltype == "83") // Danh sach Danh mục tờ khai hàng hóa, dịch vụ bán ra TT200
                    {
                        string giatri = "";
                        foreach (var kvp in WinSpreadProcess.GetDMHangHoaGTGT())
                        {
                            if (kvp.Value == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text)
                            {
                                giatri = kvp.Key;
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue) && !string.IsNullOrEmpty(giatri))
                        {
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                        }
                    }
                    if (staticCell.Controltype == "84") // Danh sach thuế suất hàng xuất khẩu TT200
                    {
                        string giatri = "";
                        // The argument 71 picks the rate list for type 84, while type 85 passes 01
                        // to the same function.
                        foreach (var kvp in WinSpreadProcess.GetDMThueSuatGTGT("71"))
                        {
                            if (kvp.Value == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text)
                            {
                                giatri = kvp.Key;
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue) && !string.IsNullOrEmpty(giatri))
                        {
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                        }
                    }
                    if (staticCell.Controltype == "85") // Danh sach tờ khai HHDV bán ra_Thuế suất  - TT200
                    {
                        string giatri = "";
                        foreach (var kvp in WinSpreadProcess.GetDMThueSuatGTGT("01"))
                        {
                            if (kvp.Value == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text)
                            {
                                giatri = kvp.Key;
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue) && !string.IsNullOrEmpty(giatri))
                        {
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                        }
                    }
                    if (staticCell.Controltype == "23") // Danh mục Tài nguyên CT21
                    {
                        string giatri = "";
                        foreach (var kvp in WinSpreadProcess.DMTaiNguyen())
                        {
                            if (kvp.Value == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text)
                            {
                                giatri = kvp.Key;
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue) && !string.IsNullOrEmpty(giatri))
                        {
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                        }
                    }

                    // Type 22 maps the fee name to its code in the same way and then fills the
                    // sub-item column.
                    if (staticCell.Controltype == "22") // Danh muc phí, lệ phí - tt28
                    {
                        string giatri = "";
                        foreach (var kvp in WinSpreadProcess.DMPhiLephi())
                        {
                            if (kvp.Value == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text)
                            {
                                giatri = kvp.Key;
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue) && !string.IsNullOrEmpty(giatri))
                        {
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                        }
                        // After a fee code is found, the ChildValue column receives the sub-item
                        // that DMPhiLephi_TieuMuc stores under that code, indexed directly by the
                        // code.
                        if (!String.IsNullOrEmpty(giatri)&& !String.IsNullOrEmpty(staticCell.ChildValue))
                        {
                            //Tự động điền tiểu mục
                            string TieuMuc = WinSpreadProcess.DMPhiLephi_TieuMuc()[giatri];
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.ChildValue) - 1].Text = TieuMuc;
                        }
                    }
                    // Type 88 repeats type 22 with the DMPhiLephiTt63 lists, including the
                    // sub-item fill from DMPhiLephiTt63_TieuMuc.
                    if (staticCell.Controltype == "88") // Danh muc phí, lệ phí TT63/17 - tt28
                    {
                        string giatri = "";
                        foreach (var kvp in WinSpreadProcess.DMPhiLephiTt63())
                        {
                            if (kvp.Value == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text)
                            {
                                giatri = kvp.Key;
                                break;
                            }
                        }
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue) && !string.IsNullOrEmpty(giatri))
                        {
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                        }
                        if (!String.IsNullOrEmpty(giatri) && !String.IsNullOrEmpty(staticCell.ChildValue))
                        {
                            //Tự động điền tiểu mục
                            string TieuMuc = WinSpreadProcess.DMPhiLephiTt63_TieuMuc()[giatri];
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.ChildValue) - 1].Text = TieuMuc;
                        }
                    }
                    // Type 86 loads its list with an empty argument, then fetches the full
                    // catalogue item by the key it found. The code column gets the item's ma and
                    // the child column its matieumuc, not the key itself.
                    if (staticCell.Controltype == "86") // Danh muc phương pháp lưu giữ TT42 - CT23/27
                    {
                        string giatri = "";
                        Dictionary<string, string> PHLPNG = WinSpreadProcess.DMPHLPNG("");

                        foreach (var kvp in PHLPNG)
                        {
                            if (kvp.Value == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text)
                            {
                                giatri = kvp.Key;
                                break;
                            }
                        }

                        // The item is fetched even when no key was found, but it is only read
                        // inside the two blocks that require giatri to be non-empty.
                        HTKKDanhmuc.CatalogItem itemTemp = WinSpreadProcess.GetItemDMPHLPNGById(giatri);


                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue) && !string.IsNullOrEmpty(giatri))
                        {
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = itemTemp.ma;
                        }
                        if (!String.IsNullOrEmpty(giatri) && !String.IsNullOrEmpty(staticCell.ChildValue))
                        {
                            //Tự động điền tiểu mục
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.ChildValue) - 1].Text = itemTemp.matieumuc;
                        }
                    }
                    // Type 25 looks up the shown text as a key of DMLoaiTemRuou and writes the
                    // stored value as the code. The ChildValue column gets a copy of the shown
                    // text whether or not it was found.
                    if (staticCell.Controltype == "25") //Loại tem rượu
                    {
                        string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                        if (WinSpreadProcess.DMLoaiTemRuou().ContainsKey(gt_hienthi))
                        {
                            if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue) && !string.IsNullOrEmpty(gt_hienthi))
                            {
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = WinSpreadProcess.DMLoaiTemRuou()[gt_hienthi];
                            }
                        }
                        if (!string.IsNullOrEmpty(staticCell.ChildValue))
                        {
                            winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.ChildValue) - 1].Text = gt_hienthi;
                        }
                    }
                    // The stamp note list is searched by value, and the matching key is written
                    // only when the text is present in the list.
                    if (staticCell.Controltype == "28") //Ghi chú tem rượu
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (WinSpreadProcess.DMGhiChuTemRuou().ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.DMGhiChuTemRuou())
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    // The currency list from DMLoaiTienTe follows the same guarded reverse search.
                    if (staticCell.Controltype == "73") //Loại tiền tệ - CT21
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (WinSpreadProcess.DMLoaiTienTe().ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.DMLoaiTienTe())
                                {
                                    if(kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    // The blocks for types 80, 72, 81, 82, 87 and 89 from here on repeat the
                    // earlier ones with the same catalogues and target columns. Each such change
                    // therefore performs its lookup and write twice with the same result.
                    if (staticCell.Controltype == "80") //Mã thuế suất TT10 -CT17
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (WinSpreadProcess.DMThueSuat().ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.DMThueSuat())
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "72") //Mã mỏ khoáng sản - CT21
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (WinSpreadProcess.DMMo().ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.DMMo())
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "81") //Loại đất - CT21
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (WinSpreadProcess.DMLoaiDat().ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.DMLoaiDat())
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "82") //Hàng khai thác - CT21
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (WinSpreadProcess.DMHangDat().ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.DMHangDat())
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "87") //Ngành nghề sản xuất kinh doanh ở việt nam - CT26,CT24
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (WinSpreadProcess.DMNnkdNtnn().ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.DMNnkdNtnn())
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "89") //Danh mục đồng tiền kê khai
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (WinSpreadProcess.DMLoaiTienDk().ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.DMLoaiTienDk())
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    // This second DC_ block runs between the first and the last. Whatever it
                    // writes is replaced or confirmed by the final DC_ block further down.
                    if (staticCell.Controltype != null && staticCell.Controltype.Length > 3
                        && staticCell.Controltype.Substring(0, 3) == "DC_") // Danh mục dùng chung
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (WinSpreadProcess.GetDMDungChung(staticCell.Controltype).ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.DMLoaiTienDk())
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    // Types 35, 36 and 71 name their catalogue through GetDanhMuc by a fixed name,
                    // and each is fetched once for the test and again for the search.
                    if (staticCell.Controltype == "35") //Thuế bảo vệ môi trường
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi0 = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (WinSpreadProcess.GetDanhMuc("GetDMThueBVMT").ContainsValue(gt_hienthi0))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.GetDanhMuc("GetDMThueBVMT"))
                                {
                                    if (kvp.Value.Equals(gt_hienthi0))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "36") //Than
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi0 = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (WinSpreadProcess.GetDanhMuc("GetDMThan").ContainsValue(gt_hienthi0))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.GetDanhMuc("GetDMThan"))
                                {
                                    if (kvp.Value.Equals(gt_hienthi0))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "71") //Xăng dầu
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi0 = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (WinSpreadProcess.GetDanhMuc("GetDMXangDau").ContainsValue(gt_hienthi0))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.GetDanhMuc("GetDMXangDau"))
                                {
                                    if (kvp.Value.Equals(gt_hienthi0))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    // In tables GioiTinh is searched by value and its key becomes the code. This
                    // is the reverse of the static-cell branch for type 54, which matches on the
                    // key. Types 55, 64 and 61 below reverse in the same way.
                    if (staticCell.Controltype == "54") //Giới tính
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi0 = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (HTKKWinDictionaryDiaDanh.GioiTinh.ContainsValue(gt_hienthi0))
                            {
                                string giatri = "";
                                foreach (var kvp in HTKKWinDictionaryDiaDanh.GioiTinh)
                                {
                                    if (kvp.Value.Equals(gt_hienthi0))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "55") //Loại giấy tờ tùy thân
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (HTKKWinDictionaryDiaDanh.LoaiGiayToTuyThan.ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in HTKKWinDictionaryDiaDanh.LoaiGiayToTuyThan)
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "64") //Lĩnh vực hoạt động
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (HTKKWinDictionaryDiaDanh.LinhVucHD.ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in HTKKWinDictionaryDiaDanh.LinhVucHD)
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "61") //Nơi cấp
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            if (HTKKWinDictionaryDiaDanh.NoiCap.ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in HTKKWinDictionaryDiaDanh.NoiCap)
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    // Types 50 and 51 copy their refund dictionaries from HTKKWinDictionaryDiaDanh
                    // into a local, so the test and the search read the same dictionary.
                    if (staticCell.Controltype == "50") //Khoản nộp NSNN hoàn thuế
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;

                            Dictionary<string, string> KhoanNopNSSH = HTKKWinDictionaryDiaDanh.KhoanNopNSSHoanThue;

                            if (KhoanNopNSSH.ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in KhoanNopNSSH)
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "51") //Kỳ phát sinh hoàn thuế
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;

                            Dictionary<string, string> DicKyPhatSinhHT = HTKKWinDictionaryDiaDanh.KyPhatSinhHoanThue;

                            if (DicKyPhatSinhHT.ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in DicKyPhatSinhHT)
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    // Types 90 and 110 map through GetMaTieuMuc and GetMaTieuMucGep. Types 75, 79,
                    // 74, 37, 77 and 78 that follow use their own catalogues, and all of them
                    // write only when the shown value is listed.
                    if (staticCell.Controltype == "90") //Tiểu mục gốc - CT23/27
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;

                            Dictionary<string, string> DicTieuMucGoc = WinSpreadProcess.GetMaTieuMuc();

                            if (DicTieuMucGoc.ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in DicTieuMucGoc)
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "110") //Tiểu mục gốc gộp - CT23/27
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;

                            Dictionary<string, string> DicTieuMucGoc = WinSpreadProcess.GetMaTieuMucGep();

                            if (DicTieuMucGoc.ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in DicTieuMucGoc)
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "75") //Miễn lệ phí môn bài
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;

                            Dictionary<string, string> DMMienPhieuMonBai = WinSpreadProcess.GetDMMienPhiMonBai();

                            if (DMMienPhieuMonBai.ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in DMMienPhieuMonBai)
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "79") //Chỉ tiêu ở Danh sách lựa chọn KHBS
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;

                            Dictionary<string, string> dicChiTieu = WinSpreadProcess.GetDMMaChiTieuKHBS();

                            if (dicChiTieu.ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in dicChiTieu)
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "74") //Loại địa điểm
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;

                            Dictionary<string, string> LoaiDiaDiem = WinSpreadProcess.GetDMLoaiDiaDiem();

                            if (LoaiDiaDiem.ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in LoaiDiaDiem)
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "37") // Danh mục ngành nghề kinh doanh
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;

                            Dictionary<string, string> DicNganhNgheKD = WinSpreadProcess.GetDanhMuc("GetDMNganhNgheKD");

                            if (DicNganhNgheKD.ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in DicNganhNgheKD)
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "77") //Tờ khai phụ lục ở Danh sách lựa chọn KHBS
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;

                            Dictionary<string, string> DanhMucTKPLKHBS = WinSpreadProcess.GetDMToKhaiPhuLucKHBS();

                            if (DanhMucTKPLKHBS.ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in DanhMucTKPLKHBS)
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "78") //Tiểu mục theo Tờ khai ở Danh sách lựa chọn KHBS
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;

                            // For type 78 the catalogue is built from the spread control passed in
                            // and is fetched once into a local.
                            Dictionary<string, string> dataWinDic = WinSpreadProcess.GetDMTieuMucKHBS(winFpSpread);

                            if (dataWinDic.ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in dataWinDic)
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    // Type 43 rejects a value already chosen in another row of the same column. It
                    // checks Sheets[0] and the first table of the first sheet description,
                    // whichever sheet is active.
                    if (staticCell.Controltype == "43") // Không cho chọn trùng loại thuế trên các dòng
                    {
                        HTKKCMCToKhaiInfo toKhai = WinSettings.ToKhaiInfo;
                        FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                        // The chosen entry is read through Value.ToString() and the other rows
                        // through Text, so both must render the same way for a duplicate to be
                        // found.
                        string LoaiThueK1 = sheet.Cells[iRow, iCol].Value.ToString();

                        HTKKCMCSheetInfo sheetInfo = toKhai.SheetInfos[0];
                        HTKKCMCTableInfo table = sheetInfo.Tables[0];
                        int rowStart = table.Location.DataLocationTemplateRowStart;
                        // Template rows are one-based, and RowsValues.Count gives the number of
                        // data rows. Example: start 20 with 3 rows checks template rows 20 to 22,
                        // which are sheet rows 19 to 21, and the edited row itself is skipped.
                        int rowEnd = rowStart + table.RowsValues.Count - 1;

                        string TmpLoaiThue = string.Empty; // lưu ý nghĩa 1 dòng dữ liệu
                        for (int i = rowStart; i <= rowEnd; i++)
                        {
                            TmpLoaiThue = sheet.Cells[i - 1, iCol].Text;
                            // On the first other row with the same text, message 0445 is shown
                            // modally. The edited cell, its code column and column AA are then
                            // emptied, and the scan stops.
                            if (TmpLoaiThue.Equals(LoaiThueK1) && (i - 1) != iRow)
                            {
                                frmMessage frmMessage = new frmMessage("0445", "3", "1", "Thông báo");
                                frmMessage.ShowDialog();
                                sheet.Cells[iRow, iCol].Text = "";
                                sheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = "";
                                sheet.Cells[iRow, HTKKFile.ColumnLettersToIndex("AA") - 1].Text = "";
                                break;
                            }
                        }
                    }
                    // Type 58 repeats the type 43 check exactly, with the same message and the
                    // same cleared cells.
                    if (staticCell.Controltype == "58") // Không cho chọn trùng loại thuế trên các dòng
                    {
                        HTKKCMCToKhaiInfo toKhai = WinSettings.ToKhaiInfo;
                        FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                        string LoaiThueK1 = sheet.Cells[iRow, iCol].Value.ToString();

                        HTKKCMCSheetInfo sheetInfo = toKhai.SheetInfos[0];
                        HTKKCMCTableInfo table = sheetInfo.Tables[0];
                        int rowStart = table.Location.DataLocationTemplateRowStart;
                        int rowEnd = rowStart + table.RowsValues.Count - 1;

                        string TmpLoaiThue = string.Empty; // lưu ý nghĩa 1 dòng dữ liệu
                        for (int i = rowStart; i <= rowEnd; i++)
                        {
                            TmpLoaiThue = sheet.Cells[i - 1, iCol].Text;
                            if (TmpLoaiThue.Equals(LoaiThueK1) && (i - 1) != iRow)
                            {
                                frmMessage frmMessage = new frmMessage("0445", "3", "1", "Thông báo");
                                frmMessage.ShowDialog();
                                sheet.Cells[iRow, iCol].Text = "";
                                sheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = "";
                                sheet.Cells[iRow, HTKKFile.ColumnLettersToIndex("AA") - 1].Text = "";
                                break;
                            }
                        }
                    }
                    if (staticCell.Controltype == "59")//Mục lệ phí môn bài -- CT22
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;

                            if (WinSpreadProcess.GetDanhMuc("GetDMMucLePhiMonBaiCT22").ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.GetDanhMuc("GetDMMucLePhiMonBaiCT22"))
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    if (staticCell.Controltype == "60")//Mục lệ phí môn bài -- CT23
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;

                            if (WinSpreadProcess.GetDanhMuc("GetDMMucLePhiMonBaiCT23").ContainsValue(gt_hienthi))
                            {
                                string giatri = "";
                                foreach (var kvp in WinSpreadProcess.GetDanhMuc("GetDMMucLePhiMonBaiCT23"))
                                {
                                    if (kvp.Value.Equals(gt_hienthi))
                                    {
                                        giatri = kvp.Key;
                                        break;
                                    }
                                }
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    // Type 42 checks duplicates only inside the table named 01_TTDB_II of the
                    // first sheet description. It checks only when iRow, compared as it is, lies
                    // between that table's start and end rows.
                    if (staticCell.Controltype == "42") // Không cho chọn trùng trong bảng
                    {
                        FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                        string giaTriChon = sheet.Cells[iRow, iCol].Value.ToString();
                        string[] tableNames = new string[] { "01_TTDB_II" };
                        foreach (string tableName in tableNames)
                        {
                            HTKKCMCToKhaiInfo toKhai = WinSettings.ToKhaiInfo;
                            HTKKCMCSheetInfo sheetInfo = toKhai.SheetInfos[0];
                            // The table is found by name, and its bounds come from the template
                            // start row and the current row count, as in type 43.
                            HTKKCMCTableInfo table = sheetInfo.Tables.Find(x => x.TableName == tableName);
                            int rowStart = table.Location.DataLocationTemplateRowStart;
                            int rowEnd = rowStart + table.RowsValues.Count - 1;
                            string giaTriDong = string.Empty;
                            for (int i = rowStart; i <= rowEnd; i++)
                            {
                                giaTriDong = sheet.Cells[i - 1, iCol].Text;
                                if (giaTriDong.Equals(giaTriChon) && (i - 1) != iRow && iRow >= rowStart && iRow <= rowEnd)
                                {
                                    // A duplicate shows message 0261, clears the cell and its code
                                    // column and stops the scan. Column AA is not touched here.
                                    frmMessage frmMessage = new frmMessage("0261", "3", "1", "Thông báo");
                                    frmMessage.ShowDialog();
                                    sheet.Cells[iRow, iCol].Text = "";
                                    sheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = "";
                                    break;
                                }
                            }
                        }
                    }
                    // For menus B2 and O9, sheet column 21 from sheet row 42 down holds either a
                    // country or a province, chosen by the code in column R of the same row.
                    if ((WinSettings.MenuID == "B2" || WinSettings.MenuID == "O9") && iCol == 21 && iRow >= 42)
                    {
                        FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                        string maChiTieu = sheet.Cells[iRow, HTKKFile.ColumnLettersToIndex("R") - 1].Text;
                        // When column R holds 1020, the text is searched in GetDMQuocGia and the
                        // country key is written. Any other code treats the text as a province
                        // name, which must be a key of dicTinhTP, and also overwrites the member
                        // maTinhTP.
                        if (maChiTieu == "1020")
                        {// Quốc gia
                            string giatri = "";
                            foreach (var kvp in WinSpreadProcess.GetDMQuocGia())
                            {
                                if (kvp.Value == winFpSpread.ActiveSheet.Cells[iRow, iCol].Text)
                                {
                                    giatri = kvp.Key;
                                    break;
                                }
                            }
                            if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue) && !string.IsNullOrEmpty(giatri))
                            {
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                        else
                        {// Tỉnh/TP
                            maTinhTP = HTKKWinDictionaryDiaDanh.dicTinhTP[winFpSpread.ActiveSheet.Cells[iRow, iCol].Text];
                            if (staticCell.indexColumnSelectedValue != null)
                            {
                                winFpSpread.ActiveSheet.Cells[winFpSpread.ActiveSheet.ActiveCell.Row.Index, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = maTinhTP;
                            }
                        }
                    }
                    #region Danh mục bổ sung tháng 11/2022_TT40
                    // This is the last of the DC_ blocks, so its result is the one that stays in
                    // the row.
                    if (staticCell.Controltype != null && staticCell.Controltype.Length > 3
                        && staticCell.Controltype.Substring(0, 3) == "DC_")
                    {
                        if (!string.IsNullOrEmpty(staticCell.indexColumnSelectedValue))
                        {
                            Dictionary<string, string> Dic = new Dictionary<string, string>();
                            // For menu N8, or for sheets at index 0, 5 or 6, the list is read back
                            // from the combo in the table's first data row at this column rather
                            // than from GetDMDungChung. That path reads tableInfo, so the cell
                            // must lie in a table there.
                            if (WinSettings.MenuID != "N8" && winFpSpread.ActiveSheetIndex != 0 && winFpSpread.ActiveSheetIndex != 5 && winFpSpread.ActiveSheetIndex != 6)
                            {
                                Dic = WinSpreadProcess.GetDMDungChung(staticCell.Controltype);
                            }
                            else
                            {
                                int rowStart = tableInfo.Location.DataLocationTemplateRowStart;
                                Dic = GeneralFunctions.GetDMFromCombobox(winFpSpread.ActiveSheet, rowStart, staticCell.CellTemplate.ColIndex);
                            }
                            string gt_hienthi = winFpSpread.ActiveSheet.Cells[iRow, iCol].Text;
                            // Text longer than 300 characters is kept in the member _tenDai, and
                            // shorter text resets it to empty, so _tenDai only holds the latest
                            // long entry.
                            if (gt_hienthi.Length > 300)
                            {
                                _tenDai = gt_hienthi;
                            }
                            else _tenDai = "";
                            string giatri = "";
                            foreach (var kvp in Dic)
                            {
                                if (kvp.Value.Equals(gt_hienthi))
                                {
                                    giatri = kvp.Key;
                                    break;
                                }
                            }
                            // Text not found in the list is wiped from the cell itself, while a
                            // found key goes to the code column. A value outside the list
                            // therefore cannot stay shown.
                            if (string.IsNullOrEmpty(giatri))
                                winFpSpread.ActiveSheet.Cells[iRow, iCol].Text = "";
                            else
                            {
                                winFpSpread.ActiveSheet.Cells[iRow, HTKKFile.ColumnLettersToIndex(staticCell.indexColumnSelectedValue) - 1].Text = giatri;
                            }
                        }
                    }
                    #endregion

                    // Điều chỉnh chiều cao dòng theo nội dung
                    FarPoint.Win.Spread.Row activeRow = winFpSpread.ActiveSheet.Rows[iRow];
                    // The row is resized only when its height differs from the preferred height
                    // for its content by more than 5. Example: with preferred 30, height 20 is
                    // below 25 and becomes 30, while height 27 stays. This runs only for table
                    // cells and is skipped by every early return above.
                    float preferredHeight = activeRow.GetPreferredHeight();
                    if (activeRow.Height < preferredHeight - 5f || activeRow.Height > preferredHeight + 5f)
                        activeRow.Height = preferredHeight;

                    #endregion
                }

            }
            catch (Exception ex)
            {
                // Every exception in the body ends here. It is logged under the method name and
                // not rethrown, so writes made before the failure stay on the sheet and the caller
                // sees a normal return.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }

            #endregion
        }
    }
}
