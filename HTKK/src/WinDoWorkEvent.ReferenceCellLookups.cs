/*
 * Copies a related value into a spreadsheet cell after the user picks a code or name in another
 * cell. It uses lookup dictionaries from WinSpreadProcess and HTKKWinDictionaryDiaDanh, and the
 * control-type string decides which dictionary applies. The first two methods and the last two
 * work on a whole HTKKCMCRowValue and find cells by index. The other three work on a single
 * HTKKCMCCellInfo. Several cases build a parent code from a child code in the same way: they take
 * the first three characters and, for type "9" (and type "8" in some places), append "00". The
 * first three methods log an exception and rethrow it; the last four log it and carry on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace HTKK
{
    public partial class WinDoWorkEvent
    {
        /// <summary>
        /// Event handler :  get value from selected combobox 
        /// </summary>
        public static void GetValueFromSelectedCell(HTKKCMCRowValue tableCellRowValue, string strControltype, int idxValue, int idxSelectedValue)
        {
            // Chooses a branch by strControltype, reads the source code or text from
            // RowValue[idxSelectedValue], and writes the looked-up result into RowValue[idxValue].
            // If nothing matches, or the type has no branch, the target cell is left as it was.
            try
            {
                string name;

                if (strControltype == "8")
                {
                    // Tax-office names are skipped when NopTheoTinhCQT is "3". They are also
                    // skipped when MenuID is found anywhere in the list text: this is a plain
                    // string.Contains substring test, not a split on commas.
                    if (WinSettings.ToKhaiInfo.NopTheoTinhCQT == "3" || "D1,N8,G9,H2,H4,T8,E8,L8,L7,N2,G2,D2,Q5,Q6,U6,Y6,Z8,Z5,Z8".Contains(WinSettings.MenuID))
                        return;
                    // The second argument is true only when FolderName, lowercased, equals
                    // "header".
                    name = HTKKWinDictionaryDiaDanh.GetTenCoQuanThueCapCuc(tableCellRowValue.RowValue[idxSelectedValue], (WinSettings.ToKhaiInfo.FolderName.ToLower() == "header"));
                    // A lookup that comes back empty does not overwrite text already in the cell.
                    if (!ConvertHelpers.IsNulOrEmpty(name)) tableCellRowValue.RowValue[idxValue] = name;
                }
                else if (strControltype == "9")
                {
                    if (WinSettings.ToKhaiInfo.NopTheoTinhCQT == "3" || "D1,N8,G9,H2,H4,T8,E8,L8,L7,N2,G2,D2,Q5,Q6,U6,Y6,Z8,Z5,Z8".Contains(WinSettings.MenuID))
                        return;

                    // Same guards and write rule as type "8", but the name comes from
                    // GetTenCoQuanThueQuanLy and there is no header flag.
                    name = HTKKWinDictionaryDiaDanh.GetTenCoQuanThueQuanLy(tableCellRowValue.RowValue[idxSelectedValue]);
                    if (!ConvertHelpers.IsNulOrEmpty(name)) tableCellRowValue.RowValue[idxValue] = name;
                }
                else if (strControltype == "35")
                {
                    Dictionary<string, string> dicThueKhac = WinSpreadProcess.GetDanhMuc("GetDMThueBVMT");
                    // ContainsKey throws ArgumentNullException on a null cell value; the catch
                    // block logs it and rethrows. Dictionary keys are unique, so the scan that
                    // follows writes at most once, even though it does not break out early.
                    if (dicThueKhac.ContainsKey(tableCellRowValue.RowValue[idxSelectedValue]))
                        foreach (KeyValuePair<string, string> item in dicThueKhac)
                        {
                            if (item.Key.Equals(tableCellRowValue.RowValue[idxSelectedValue]))
                                tableCellRowValue.RowValue[idxValue] = item.Value;
                        }
                }

                else if (strControltype == "28")
                {
                    // Null or empty dictionaries are skipped. Empty selected values are also
                    // skipped, so the indexer below is reached only for a key known to exist.
                    Dictionary<string, string> ghichuTemRuou = WinSpreadProcess.DMGhiChuTemRuou();
                    if (ghichuTemRuou != null && ghichuTemRuou.Keys.Count > 0)
                    {
                        string mathang = tableCellRowValue.RowValue[idxSelectedValue];
                        if (!string.IsNullOrEmpty(mathang) && ghichuTemRuou.ContainsKey(mathang))
                        {
                            tableCellRowValue.RowValue[idxValue] = ghichuTemRuou[mathang];
                        }
                    }
                }

                else if (strControltype == "73")
                {
                    // Same guarded direct-index pattern as type "28", with a different dictionary.
                    // The same holds for types "80", "72", "81" and "82" below.
                    Dictionary<string, string> dict = WinSpreadProcess.DMLoaiTienTe();
                    if (dict != null && dict.Keys.Count > 0)
                    {
                        string mathang = tableCellRowValue.RowValue[idxSelectedValue];
                        if (!string.IsNullOrEmpty(mathang) && dict.ContainsKey(mathang))
                        {
                            tableCellRowValue.RowValue[idxValue] = dict[mathang];
                        }
                    }
                }

                else if (strControltype == "80")
                {
                    Dictionary<string, string> dict = WinSpreadProcess.DMThueSuat();
                    if (dict != null && dict.Keys.Count > 0)
                    {
                        string mathang = tableCellRowValue.RowValue[idxSelectedValue];
                        if (!string.IsNullOrEmpty(mathang) && dict.ContainsKey(mathang))
                        {
                            tableCellRowValue.RowValue[idxValue] = dict[mathang];
                        }
                    }
                }

                else if (strControltype == "72")
                {
                    Dictionary<string, string> dict = WinSpreadProcess.DMMo();
                    if (dict != null && dict.Keys.Count > 0)
                    {
                        string mathang = tableCellRowValue.RowValue[idxSelectedValue];
                        if (!string.IsNullOrEmpty(mathang) && dict.ContainsKey(mathang))
                        {
                            tableCellRowValue.RowValue[idxValue] = dict[mathang];
                        }
                    }
                }

                else if (strControltype == "81")
                {
                    Dictionary<string, string> dict = WinSpreadProcess.DMLoaiDat();
                    if (dict != null && dict.Keys.Count > 0)
                    {
                        string mathang = tableCellRowValue.RowValue[idxSelectedValue];
                        if (!string.IsNullOrEmpty(mathang) && dict.ContainsKey(mathang))
                        {
                            tableCellRowValue.RowValue[idxValue] = dict[mathang];
                        }
                    }
                }

                else if (strControltype == "82")
                {
                    Dictionary<string, string> dict = WinSpreadProcess.DMHangDat();
                    if (dict != null && dict.Keys.Count > 0)
                    {
                        string mathang = tableCellRowValue.RowValue[idxSelectedValue];
                        if (!string.IsNullOrEmpty(mathang) && dict.ContainsKey(mathang))
                        {
                            tableCellRowValue.RowValue[idxValue] = dict[mathang];
                        }
                    }
                }

                else if (strControltype == "22")
                {
                    // Linear scan with string ==, which compares by value. A null cell value
                    // matches no key and does not throw here. The first matching entry is written
                    // and the loop stops.
                    foreach (KeyValuePair<string, string> dicItem in WinSpreadProcess.DMPhiLephi())
                    {
                        if (dicItem.Key == tableCellRowValue.RowValue[idxSelectedValue])
                        {
                            tableCellRowValue.RowValue[idxValue] = dicItem.Value;
                            break;
                        }
                    }
                }

                else if (strControltype == "88")
                {
                    foreach (KeyValuePair<string, string> dicItem in WinSpreadProcess.DMPhiLephiTt63())
                    {
                        if (dicItem.Key == tableCellRowValue.RowValue[idxSelectedValue])
                        {
                            tableCellRowValue.RowValue[idxValue] = dicItem.Value;
                            break;
                        }
                    }
                }

                else if (strControltype == "43")
                {
                    // GetDanhMuc takes the list name as a string. Types "58", "20", "62", "39" and
                    // "42" use the same call with their own names.
                    foreach (KeyValuePair<string, string> dicItem in WinSpreadProcess.GetDanhMuc("GetDMLoaiThongTinThayDoi"))
                    {
                        if (dicItem.Key == tableCellRowValue.RowValue[idxSelectedValue])
                        {
                            tableCellRowValue.RowValue[idxValue] = dicItem.Value;
                            break;
                        }
                    }
                }

                else if (strControltype == "58")
                {
                    foreach (KeyValuePair<string, string> dicItem in WinSpreadProcess.GetDanhMuc("GetDMLoaiThongTinThayDoiBLP"))
                    {
                        if (dicItem.Key == tableCellRowValue.RowValue[idxSelectedValue])
                        {
                            tableCellRowValue.RowValue[idxValue] = dicItem.Value;
                            break;
                        }
                    }
                }

                else if (strControltype == "20")
                {
                    foreach (KeyValuePair<string, string> dicItem in WinSpreadProcess.GetDanhMuc("GetDMKhoangSan"))
                    {
                        if (dicItem.Key == tableCellRowValue.RowValue[idxSelectedValue])
                        {
                            tableCellRowValue.RowValue[idxValue] = dicItem.Value;
                            break;
                        }
                    }
                }
                else if (strControltype == "62")
                {
                    foreach (KeyValuePair<string, string> dicItem in WinSpreadProcess.GetDanhMuc("GetDMKSBVMT"))
                    {
                        if (dicItem.Key == tableCellRowValue.RowValue[idxSelectedValue])
                        {
                            tableCellRowValue.RowValue[idxValue] = dicItem.Value;
                            break;
                        }
                    }
                }
                else if (strControltype == "53")
                {
                    foreach (KeyValuePair<string, string> dicItem in WinSpreadProcess.GetDMYKienKiemToan())
                    {
                        if (dicItem.Key == tableCellRowValue.RowValue[idxSelectedValue])
                        {
                            tableCellRowValue.RowValue[idxValue] = dicItem.Value;
                            break;
                        }
                    }
                }

                else if (strControltype == "90")
                {
                    foreach (KeyValuePair<string, string> dicItem in WinSpreadProcess.GetMaTieuMuc())
                    {
                        if (dicItem.Key == tableCellRowValue.RowValue[idxSelectedValue])
                        {
                            tableCellRowValue.RowValue[idxValue] = dicItem.Value;
                            break;
                        }
                    }
                }

                else if (strControltype == "110")
                {
                    foreach (KeyValuePair<string, string> dicItem in WinSpreadProcess.GetMaTieuMucGep())
                    {
                        if (dicItem.Key == tableCellRowValue.RowValue[idxSelectedValue])
                        {
                            tableCellRowValue.RowValue[idxValue] = dicItem.Value;
                            break;
                        }
                    }
                }

                else if (strControltype == "91")
                {
                    foreach (KeyValuePair<string, string> dicItem in WinSpreadProcess.GetDMNganhCoThuNhapCap())
                    {
                        if (dicItem.Key == tableCellRowValue.RowValue[idxSelectedValue])
                        {
                            tableCellRowValue.RowValue[idxValue] = dicItem.Value;
                            break;
                        }
                    }
                }

                else if (strControltype == "92")
                {
                    foreach (KeyValuePair<string, string> dicItem in WinSpreadProcess.GetDMChuong())
                    {
                        if (dicItem.Key == tableCellRowValue.RowValue[idxSelectedValue])
                        {
                            tableCellRowValue.RowValue[idxValue] = dicItem.Value;
                            break;
                        }
                    }
                }

                else if (strControltype == "93")
                {
                    foreach (KeyValuePair<string, string> dicItem in WinSpreadProcess.GetDMNganHang())
                    {
                        if (dicItem.Key == tableCellRowValue.RowValue[idxSelectedValue])
                        {
                            tableCellRowValue.RowValue[idxValue] = dicItem.Value;
                            break;
                        }
                    }
                }
                else if (strControltype == "106")
                {
                    // GetDMDynamic is given an XML file name, and the scan runs over what it
                    // returns. Types "107" and "108" work the same way with other files.
                    foreach (KeyValuePair<string, string> dicItem in WinSpreadProcess.GetDMDynamic(@"DM_NganHang_Moi.xml"))
                    {
                        if (dicItem.Key == tableCellRowValue.RowValue[idxSelectedValue])
                        {
                            tableCellRowValue.RowValue[idxValue] = dicItem.Value;
                            break;
                        }
                    }
                }
                else if (strControltype == "107")
                {
                    foreach (KeyValuePair<string, string> dicItem in WinSpreadProcess.GetDMDynamic(@"DM_Kho_Bac.xml"))
                    {
                        if (dicItem.Key == tableCellRowValue.RowValue[idxSelectedValue])
                        {
                            tableCellRowValue.RowValue[idxValue] = dicItem.Value;
                            break;
                        }
                    }
                }
                else if (strControltype == "108")
                {
                    foreach (KeyValuePair<string, string> dicItem in WinSpreadProcess.GetDMDynamic(@"DM_CQHQ.xml"))
                    {
                        if (dicItem.Key == tableCellRowValue.RowValue[idxSelectedValue])
                        {
                            tableCellRowValue.RowValue[idxValue] = dicItem.Value;
                            break;
                        }
                    }
                }

                else if (strControltype == "98")
                {
                    foreach (KeyValuePair<string, string> dicItem in WinSpreadProcess.GetDMNganHangKBNN())
                    {
                        if (dicItem.Key == tableCellRowValue.RowValue[idxSelectedValue])
                        {
                            tableCellRowValue.RowValue[idxValue] = dicItem.Value;
                            break;
                        }
                    }
                }

                else if (strControltype == "51")
                {
                    // This branch reads a static dictionary property instead of calling a loader
                    // method.
                    foreach (KeyValuePair<string, string> dicItem in HTKKWinDictionaryDiaDanh.KyPhatSinhHoanThue)
                    {
                        if (dicItem.Key == tableCellRowValue.RowValue[idxSelectedValue])
                        {
                            tableCellRowValue.RowValue[idxValue] = dicItem.Value;
                            break;
                        }
                    }
                }

                else if (strControltype == "39")
                {
                    foreach (KeyValuePair<string, string> dicItem in WinSpreadProcess.GetDanhMuc("GetDMThueTieuThuDB"))
                    {
                        if (dicItem.Key == tableCellRowValue.RowValue[idxSelectedValue])
                        {
                            tableCellRowValue.RowValue[idxValue] = dicItem.Value;
                            break;
                        }
                    }
                }

                else if (strControltype == "42")
                {
                    foreach (KeyValuePair<string, string> dicItem in WinSpreadProcess.GetDanhMuc("GetDichVuThueTieuThuDB"))
                    {
                        if (dicItem.Key == tableCellRowValue.RowValue[idxSelectedValue])
                        {
                            tableCellRowValue.RowValue[idxValue] = dicItem.Value;
                            break;
                        }
                    }
                }

                else if (strControltype == "36")
                {
                    // Same pattern as type "35": check the key first, then scan and copy the value
                    // for that key.
                    Dictionary<string, string> dicThan = WinSpreadProcess.GetDanhMuc("GetDMThan");
                    if (dicThan.ContainsKey(tableCellRowValue.RowValue[idxSelectedValue]))
                        foreach (KeyValuePair<string, string> item in dicThan)
                        {
                            if (item.Key.Equals(tableCellRowValue.RowValue[idxSelectedValue]))
                                tableCellRowValue.RowValue[idxValue] = item.Value;
                        }
                }

                else if (strControltype == "71")
                {
                    Dictionary<string, string> dicXangDau = WinSpreadProcess.GetDanhMuc("GetDMXangDau");
                    if (dicXangDau.ContainsKey(tableCellRowValue.RowValue[idxSelectedValue]))
                        foreach (KeyValuePair<string, string> item in dicXangDau)
                        {
                            if (item.Key.Equals(tableCellRowValue.RowValue[idxSelectedValue]))
                                tableCellRowValue.RowValue[idxValue] = item.Value;
                        }
                }

                else if (strControltype == "3")
                {
                    // Reverse lookup: the selected cell holds a dictionary value, and the matching
                    // key is written. Values can repeat, so the break means the first key met in
                    // enumeration order wins.
                    Dictionary<string, string> dicQuanHe = HTKKWinDictionaryDiaDanh.QuanHe;
                    if (dicQuanHe.ContainsValue(tableCellRowValue.RowValue[idxSelectedValue]))
                        foreach (KeyValuePair<string, string> item in dicQuanHe)
                        {
                            if (item.Value.Equals(tableCellRowValue.RowValue[idxSelectedValue]))
                            {
                                tableCellRowValue.RowValue[idxValue] = item.Key;
                                break;
                            }
                        }
                }

                else if (strControltype == "4")
                {
                    Dictionary<string, string> dicQuocGia = HTKKWinDictionaryDiaDanh.QuocTich;
                    if (dicQuocGia.ContainsValue(tableCellRowValue.RowValue[idxSelectedValue]))
                        foreach (KeyValuePair<string, string> item in dicQuocGia)
                        {
                            if (item.Value.Equals(tableCellRowValue.RowValue[idxSelectedValue]))
                            {
                                tableCellRowValue.RowValue[idxValue] = item.Key;
                                break;
                            }
                        }
                }

                else if (strControltype == "5")
                {
                    // Same reverse lookup as type "3". Types "103" and "100" follow it with their
                    // own dictionaries.
                    Dictionary<string, string> dicTinhTphanh = HTKKWinDictionaryDiaDanh.dicTinhTP;
                    if (dicTinhTphanh.ContainsValue(tableCellRowValue.RowValue[idxSelectedValue]))
                        foreach (KeyValuePair<string, string> item in dicTinhTphanh)
                        {
                            if (item.Value.Equals(tableCellRowValue.RowValue[idxSelectedValue]))
                            {
                                tableCellRowValue.RowValue[idxValue] = item.Key;
                                break;
                            }
                        }
                }
                else if (strControltype == "103")
                {
                    Dictionary<string, string> dicTinhTphanh = HTKKWinDictionaryDiaDanh.dicThueTinh;
                    if (dicTinhTphanh.ContainsValue(tableCellRowValue.RowValue[idxSelectedValue]))
                        foreach (KeyValuePair<string, string> item in dicTinhTphanh)
                        {
                            if (item.Value.Equals(tableCellRowValue.RowValue[idxSelectedValue]))
                            {
                                tableCellRowValue.RowValue[idxValue] = item.Key;
                                break;
                            }
                        }
                }
                else if (strControltype == "100")
                {
                    Dictionary<string, string> dicTinhTphanh = HTKKWinDictionaryDiaDanh.dicTinhTPMoi;
                    if (dicTinhTphanh.ContainsValue(tableCellRowValue.RowValue[idxSelectedValue]))
                        foreach (KeyValuePair<string, string> item in dicTinhTphanh)
                        {
                            if (item.Value.Equals(tableCellRowValue.RowValue[idxSelectedValue]))
                            {
                                tableCellRowValue.RowValue[idxValue] = item.Key;
                                break;
                            }
                        }
                }

                else if (strControltype == "6")
                {
                    // Forward lookup by key, like type "35". Type "7" uses the same logic on
                    // dicPhuongXa.
                    Dictionary<string, string> dicQuanhuyen = HTKKWinDictionaryDiaDanh.dicQuanHuyen;
                    if (dicQuanhuyen.ContainsKey(tableCellRowValue.RowValue[idxSelectedValue]))
                        foreach (KeyValuePair<string, string> item in dicQuanhuyen)
                        {
                            if (item.Key.Equals(tableCellRowValue.RowValue[idxSelectedValue]))
                                tableCellRowValue.RowValue[idxValue] = item.Value;
                        }
                }

                else if (strControltype == "7")
                {
                    Dictionary<string, string> dicPhuongxa = HTKKWinDictionaryDiaDanh.dicPhuongXa;
                    if (dicPhuongxa.ContainsKey(tableCellRowValue.RowValue[idxSelectedValue]))
                        foreach (KeyValuePair<string, string> item in dicPhuongxa)
                        {

                            if (item.Key.Equals(tableCellRowValue.RowValue[idxSelectedValue]))
                                tableCellRowValue.RowValue[idxValue] = item.Value;
                        }
                }

                else if (strControltype != null && strControltype.Length > 3 && strControltype.Substring(0, 3) == "DC_")
                {
                    // Reached only for types longer than three characters that start with "DC_",
                    // so "DC_" by itself falls through with no effect. The full type string, for
                    // example "DC_ABC", is passed to GetDMDungChung.
                    Dictionary<string, string> dicDungChung = WinSpreadProcess.GetDMDungChung(strControltype);
                    // Only idxSelectedValue is checked against RowValue.Count. idxValue is used
                    // without a check.
                    if (tableCellRowValue.RowValue.Count > idxSelectedValue)
                    {
                        if (dicDungChung.ContainsKey(tableCellRowValue.RowValue[idxSelectedValue]))
                            foreach (KeyValuePair<string, string> item in dicDungChung)
                            {
                                if (item.Key.Equals(tableCellRowValue.RowValue[idxSelectedValue]))
                                    tableCellRowValue.RowValue[idxValue] = item.Value;
                            }
                    }
                    else
                    {
                        // An out-of-range source index is logged, and the row is not changed.
                        HTKKFile.Log("kiem tra lai " + strControltype + " idxSelectedValue " + idxSelectedValue);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with this method's name and then rethrown to the caller.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Event handler :  get value from child cell 
        /// </summary>
        public static void GetValueFromChildCell(HTKKCMCRowValue tableCellRowValue, string strControltype, int idxCell, int idxChildCell, int idxSelectedCell)
        {
            // Fills RowValue[idxCell] from the child cell RowValue[idxChildCell]. Type "8" can
            // also write RowValue[idxSelectedCell]. Other types do nothing, and exceptions are
            // logged and rethrown.
            string maCQTCapCuc;
            try
            {
                switch (strControltype)
                {
                    // A plain copy from the child cell with no dictionary lookup.
                    case "25":
                        {
                            tableCellRowValue.RowValue[idxCell] = tableCellRowValue.RowValue[idxChildCell];
                            break;
                        }

                    case "8":
                        // An empty child cell leaves the row unchanged.
                        if (!ConvertHelpers.IsNulOrEmpty(tableCellRowValue.RowValue[idxChildCell]))
                        {
                            // Finds the entry whose value equals the child text. When none is
                            // found, the default pair has a null Key and control moves to the else
                            // branch. When more than one entry has that value, SingleOrDefault
                            // throws InvalidOperationException, which is logged and rethrown.
                            maCQTCapCuc = HTKKWinDictionaryDiaDanh.CoQuanThueQuanLy.SingleOrDefault(s => s.Value == tableCellRowValue.RowValue[idxChildCell]).Key;
                            if (maCQTCapCuc != null)
                            {
                                // A key such as "12345" becomes "12300" before the name lookup.
                                // Keys of three characters or fewer write nothing.
                                if (maCQTCapCuc.Length > 3)
                                    tableCellRowValue.RowValue[idxCell] = HTKKWinDictionaryDiaDanh.GetTenCoQuanThueCapCuc(
                                        (maCQTCapCuc.Substring(0, 3) + "00"), (WinSettings.ToKhaiInfo.FolderName.ToLower() == "header"));
                            }
                            else
                            {
                                // Fallback for when the child text is not a value in
                                // CoQuanThueQuanLy. The text is then used as a name to find a code
                                // through getMaCqtMoiByTenCqt.
                                string maCQTQL = tableCellRowValue.RowValue[idxChildCell];
                                if (!string.IsNullOrEmpty(maCQTQL))
                                {
                                    string maMoiTmp = HTKKWinDictionaryDiaDanh.getMaCqtMoiByTenCqt(maCQTQL);
                                    if (!string.IsNullOrEmpty(maMoiTmp))
                                    {
                                        // Substring(0, 3) throws if the returned code is shorter
                                        // than three characters, and that exception reaches the
                                        // catch.
                                        string maMoiCapCap = maMoiTmp.Substring(0, 3) + "00";
                                        {
                                            tableCellRowValue.RowValue[idxCell] = HTKKWinDictionaryDiaDanh.getTenCqtMoiByMaCqt(maMoiCapCap);
                                            // Unlike the branch above, this one also writes the
                                            // derived parent code into the selected cell.
                                            tableCellRowValue.RowValue[idxSelectedCell] = maMoiCapCap;
                                        }
                                    }

                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Single-cell overload. For type "8" it sets cellinfo.Value from childValue; for other
        /// types it does nothing. Exceptions are logged and rethrown.
        /// </summary>
        public static void GetValueFromChildCell(HTKKCMCCellInfo cellinfo, string strControltype, string childValue)
        {
            try
            {
                string tempValue = string.Empty;
                switch (strControltype)
                {
                    case "8":

                        // Here the header folder, not NopTheoTinhCQT, triggers the early return,
                        // along with the same substring test on MenuID.
                        if (WinSettings.ToKhaiInfo.FolderName.ToLower() == "header" || "D1,N8,G9,H2,H4,T8,E8,L8,L7,N2,G2,D2,Q5,Q6,U6,Y6,Z8,Z5,Z8".Contains(WinSettings.MenuID))
                            return;

                        // "12345" becomes "12300". A value under three characters becomes empty,
                        // and a null childValue throws NullReferenceException.
                        childValue = childValue.Length >= 3 ? childValue.Substring(0, 3) + "00" : string.Empty;
                        // What is stored is the matched key, which is a code. When there is no
                        // match, the default Key is null and cellinfo.Value is overwritten with
                        // null.
                        tempValue = HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc.FirstOrDefault(s => s.Key == childValue).Key;
                        cellinfo.Value = tempValue;
                        break;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Fills cellinfo.Value with a parent code made from childValue, but only when the cell is
        /// null or empty, so an existing value is never replaced. Exceptions are logged and not
        /// rethrown.
        /// </summary>
        public static void GetParentCodeFromChildCell(HTKKCMCCellInfo cellinfo, string strControltype, string childValue)
        {
            try
            {
                switch (strControltype)
                {
                    case "9":
                        // "12345" gives "12300". A shorter child gives an empty string, and an
                        // empty cell stays empty.
                        childValue = childValue.Length >= 3 ? childValue.Substring(0, 3) + "00" : string.Empty;
                        if (string.IsNullOrEmpty(cellinfo.Value))
                            cellinfo.Value = childValue;
                        break;
                    case "6":
                        // Type "6" keeps only the three-character prefix, so "12345" gives "123",
                        // with no "00" added.
                        childValue = childValue.Length >= 3 ? childValue.Substring(0, 3) : string.Empty;
                        if (string.IsNullOrEmpty(cellinfo.Value))
                            cellinfo.Value = childValue;
                        break;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Writes the parent for code into cellinfo.Value only when the cell is empty. Exceptions
        /// are logged and swallowed.
        /// </summary>
        public static void GetParentNameFromChildCell(HTKKCMCCellInfo cellinfo, string strControltype, string code)
        {
            string tempValue;

            try
            {

                tempValue = "";
                switch (strControltype)
                {
                    case "9":
                        // This works as an existence test: tempValue is null or empty unless code
                        // is already a key in CoQuanThueCapCuc.
                        tempValue = HTKKWinDictionaryDiaDanh.CoQuanThueCapCuc.FirstOrDefault(s => s.Key == code).Key;
                        if (!string.IsNullOrEmpty(tempValue))
                        {
                            // The name is looked up from the matched key, the same way case "8"
                            // of GetValueFromSelectedCell does.
                            tempValue = HTKKWinDictionaryDiaDanh.GetTenCoQuanThueCapCuc(tempValue, (WinSettings.ToKhaiInfo.FolderName.ToLower() == "header"));
                            // Fills only an empty cell, and only with a non-empty name.
                            if (!string.IsNullOrEmpty(tempValue) && string.IsNullOrEmpty(cellinfo.Value))
                                cellinfo.Value = tempValue;
                        }
                        break;
                    case "6":
                        // Truncates to three characters, so "12345" becomes "123"; anything
                        // shorter becomes empty and then matches no key.
                        code = code.Length >= 3 ? code.Substring(0, 3) : string.Empty;
                        // The matched key itself, the three-character code, is what gets stored,
                        // not the dictionary's value.
                        tempValue = HTKKWinDictionaryDiaDanh.dicTinhTP.FirstOrDefault(s => s.Key == code).Key;
                        if (!string.IsNullOrEmpty(tempValue))
                        {
                            if (string.IsNullOrEmpty(cellinfo.Value))
                                cellinfo.Value = tempValue;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Row version of GetParentCodeFromChildCell with the same prefix rules. It also skips when
        /// the derived prefix is empty, and it writes only into an empty RowValue[idxValue].
        /// Exceptions are logged and swallowed.
        /// </summary>
        public static void GetParentCodeFromChildCellInTable(HTKKCMCRowValue tableCellRowValue, string strControltype, int idxValue, string childenCode)
        {
            string temp = string.Empty;
            try
            {
                switch (strControltype)
                {
                    case "9":
                        temp = childenCode.Length >= 3 ? childenCode.Substring(0, 3) + "00" : string.Empty;
                        if (!ConvertHelpers.IsNulOrEmpty(temp) && string.IsNullOrEmpty(tableCellRowValue.RowValue[idxValue]))
                            tableCellRowValue.RowValue[idxValue] = temp;
                        break;
                    case "6":
                        temp = childenCode.Length >= 3 ? childenCode.Substring(0, 3) : string.Empty;
                        if (!ConvertHelpers.IsNulOrEmpty(temp) && string.IsNullOrEmpty(tableCellRowValue.RowValue[idxValue]))
                            tableCellRowValue.RowValue[idxValue] = temp;

                        break;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Handles type "6" only. Unlike GetParentNameFromChildCell, it overwrites
        /// RowValue[idxValue] without checking whether the cell already has text. It stores the
        /// matched three-character key, and on no match the cell is unchanged. Exceptions are
        /// logged and swallowed.
        /// </summary>
        public static void GetParentNameFromChildCellInTable(HTKKCMCRowValue tableCellRowValue, string strControltype, int idxValue, string parentCode)
        {
            string tempValue;

            try
            {

                tempValue = "";
                switch (strControltype)
                {
                    case "6":
                        // A null parentCode throws here, and the catch below only logs it.
                        parentCode = parentCode.Length >= 3 ? parentCode.Substring(0, 3) : string.Empty;
                        tempValue = HTKKWinDictionaryDiaDanh.dicTinhTP.FirstOrDefault(s => s.Key == parentCode).Key;
                        if (!string.IsNullOrEmpty(tempValue))
                        {
                            tableCellRowValue.RowValue[idxValue] = tempValue;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }


    }
}
