/*
 * Builds the full path of a return's XML data file from a period record, the static WinSettings
 * menu state and a version string. The version is first stripped of dots, and a few menu ids
 * return a short name at once. For ids listed in menuIDVersions, a PrefixTieuMuc code is derived
 * from TieuMucHachToanVal. The method then branches on KieuKy (M, Q, Y, D, D_D, K) and, inside
 * each, on the menu id: the first matching branch joins sFolder, dataFile, optional segments and a
 * period stamp with underscores, and most branches end in _<version>.xml. Because WinSettings is
 * read alongside periodInfor, the same arguments can give different names depending on the current
 * menu.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Ionic.Zip;
using TAX.HTKK.ComputeHash;
using TAX.HTKK.Utilities.Core;
using System.Linq;
using Microsoft.Win32;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities;

namespace HTKK
{
    public partial class WinDoWorkEvent
    {
        //gets the File Name By Sheet with THAY THE PREFIX

        public static string GetFileNameBySheetNew(HTKKPeriodInfo periodInfor, string dataFile, string sFolder, string versionXML, bool isLoadSavedFile = true)
        {
            // The whole body sits in one try, so any failure while the name is being built goes to
            // the catch below and is logged and rethrown. A null string field reached through
            // Equals or Replace is one such failure.
            try
            {
                // Starts empty and is assigned by exactly one branch of the KieuKy chain below. If
                // KieuKy matches none of the listed values, the final else still gives it a value.
                string sFileName = "";
                // Stays empty unless the menu id is in menuIDVersions and TieuMucHachToanVal is
                // one of "1" to "9". Branches that concatenate it unconditionally then keep both
                // surrounding underscores with nothing between them.
                string PrefixTieuMuc = "";
                // Tilde-delimited id list. Each lookup wraps the id in tildes before calling
                // IndexOf, so "~08~" matches only that whole entry and not a two-character run
                // that spans two entries.
                string menuIDVersions = "~98~92~08~40~42~44~M8~M9~K2~K3~J9~J8~J7~E2~E3~E4~E5~E6~E7~E9~D7~D8~D9~R9~R6~S1~S2~S3~S4~S5~S6~W3~S9~";
                // Second tilde-delimited list, consulted only in the KieuKy "Y" branch together
                // with K8, 03, 83 and N8.
                string menuIDVersionsLDC = "~J3~Q7~Q5~Q6~W1~";
                // For a return with LoaiToKhai "B" whose dataFile starts with "KHBS", the caller's
                // versionXML is discarded. The version is taken from
                // WinSettings.ToKhaiInfo.VersionKBSXML instead.
                if (periodInfor.LoaiToKhai == "B" && dataFile.StartsWith("KHBS"))
                {
                    // Dots are removed so the version fits into the name as one token. For
                    // example, a version of 2.1.0 becomes "210" and ends the name as "_210.xml".
                    versionXML = WinSettings.ToKhaiInfo.VersionKBSXML.ToString().Replace(".", "");
                }
                else
                {
                    // Same dot stripping as above, applied to the caller-supplied version.
                    versionXML = versionXML.Replace(".", "");
                }
                // This test reads WinSettings.MenuID, not periodInfor.menuID, and runs before
                // KieuKy is considered. It is a plain substring search of the semicolon list, with
                // no delimiters added around the id.
                if ("66;67;09;10;60;61;G2;".IndexOf(WinSettings.MenuID) > -1)
                {
                    // Short form with no period stamp: the folder, dataFile and version only. For
                    // example, dataFile "TK" with version "20" gives sFolder + "TK_20.xml".
                    // sFolder is prepended as is, so it needs its own trailing separator.
                    sFileName = sFolder + dataFile + "_" + versionXML + ".xml";
                    // Returns straight away, so PrefixTieuMuc and every KieuKy branch are skipped
                    // for these menus.
                    return sFileName;
                }
                // PrefixTieuMuc is only ever derived for ids in menuIDVersions. Only the branches
                // that test the same list, plus the first two "D" branches, place it in the name.
                if (menuIDVersions.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                {
                    // Maps the digit codes "1" to "9" to fixed letter codes, for example "2" gives
                    // "KTN". Any other value, including empty, leaves the prefix empty. A null
                    // TieuMucHachToanVal throws here and goes to the catch.
                    if (periodInfor.TieuMucHachToanVal.Equals("1"))
                        PrefixTieuMuc = "DT";
                    else if (periodInfor.TieuMucHachToanVal.Equals("2"))
                        PrefixTieuMuc = "KTN";
                    else if (periodInfor.TieuMucHachToanVal.Equals("3"))
                        PrefixTieuMuc = "CD";
                    else if (periodInfor.TieuMucHachToanVal.Equals("4"))
                        PrefixTieuMuc = "KDDT";
                    else if (periodInfor.TieuMucHachToanVal.Equals("5"))
                        PrefixTieuMuc = "KDKTN";
                    else if (periodInfor.TieuMucHachToanVal.Equals("6"))
                        PrefixTieuMuc = "KDCD";
                    else if (periodInfor.TieuMucHachToanVal.Equals("7"))
                        PrefixTieuMuc = "LDLK";
                    else if (periodInfor.TieuMucHachToanVal.Equals("8"))
                        PrefixTieuMuc = "LCDLK";
                    else if (periodInfor.TieuMucHachToanVal.Equals("9"))
                        PrefixTieuMuc = "LKLK";
                }
                // KieuKy "M" branch: the period stamp is Thang followed directly by Nam, with no
                // separator between them. The else-if order matters, because an id in
                // menuIDVersions takes the first branch even if a later branch also names it.
                if (periodInfor.KieuKy == "M") //Theo thang
                {

                    // Same tilde lookup as above. Ids in menuIDVersions get the optional
                    // DonViTinhMa segment and the PrefixTieuMuc segment ahead of the stamp.
                    if (menuIDVersions.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                    {
                        // With DonViTinhMa empty, PrefixTieuMuc "DT", Thang "03", Nam "2023" and
                        // version "20", the name is sFolder + dataFile + "_DT_032023_20.xml". An
                        // empty prefix gives "__032023".
                        sFileName = sFolder + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa)
                            ? "_" + periodInfor.DonViTinhMa : "")
                                    + "_" + PrefixTieuMuc
                                    + "_" + periodInfor.Thang
                                    + periodInfor.Nam
                                    + "_" + versionXML + ".xml";
                    }

                    else if (periodInfor.menuID == "A4")
                    {
                        // MaHSDuAnDT is compared with Equals, so it must not be null here. An
                        // empty value selects the form without the id segment.
                        if (periodInfor.MaHSDuAnDT.Equals(""))
                        {
                            // The range is TuThang and DenThang with slashes removed, each after
                            // an underscore. For example, "01/2023" and "03/2023" give
                            // "_012023_032023". The GetNameNopTheoTinhCQT segment is added only
                            // when it returns a non-empty string, and the helper is called twice
                            // per use.
                            sFileName = sFolder + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_"
                                    + periodInfor.TuThang.Replace("/", "")
                                    + "_"
                                    + periodInfor.DenThang.Replace("/", "")
                                    + "_" + versionXML + ".xml";
                        }
                        else
                        {
                            // Same as the previous form, with the MaHSDuAnDT segment placed
                            // between the optional tinh segment and the range.
                            sFileName = sFolder + dataFile
                                        + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                        + "_"
                                        + periodInfor.MaHSDuAnDT
                                        + "_"
                                        + periodInfor.TuThang.Replace("/", "")
                                        + "_"
                                        + periodInfor.DenThang.Replace("/", "")
                                        + "_" + versionXML + ".xml";
                        }
                    }
                    else if (periodInfor.menuID == "99" || periodInfor.menuID == "H6")
                    {
                        // Branch for 99 and H6. The optional GetNameTheoKieuKyHoanThue segment is
                        // followed by TuThang with no underscore between them.
                        if (periodInfor.MaHSDuAnDT.Equals(""))
                        {
                            // Both range bounds are stripped of slashes and left-padded with zeros
                            // to six characters, so "1/2023" becomes "12023" and then "012023". If
                            // both helper segments are empty, the padded TuThang follows dataFile
                            // directly, without a separator.
                            sFileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                        + (!string.IsNullOrEmpty(GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue)) ? "_" + GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue) : "")
                                        + periodInfor.TuThang.Replace("/", "").PadLeft(6, '0')
                                        + "_"
                                        + periodInfor.DenThang.Replace("/", "").PadLeft(6, '0')
                                        + "_" + versionXML + ".xml";
                        }
                        else
                        {
                            // The id form adds "_" + MaHSDuAnDT before the
                            // GetNameTheoKieuKyHoanThue segment. Here TuThang and DenThang are
                            // only stripped of slashes, not padded.
                            sFileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                        + "_" + periodInfor.MaHSDuAnDT
                                        + (!string.IsNullOrEmpty(GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue)) ? "_" + GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue) : "")
                                        + periodInfor.TuThang.Replace("/", "")
                                        + "_"
                                        + periodInfor.DenThang.Replace("/", "")
                                        + "_" + versionXML + ".xml";
                        }
                    }
                    else if (periodInfor.menuID == "01" || periodInfor.menuID == "I5")
                    {
                        // Nam is converted with ConvertHelpers.ConvertToInt and compared with
                        // 2021. This year decides whether the TieuMucHachToanVal segment appears.
                        if (ConvertHelpers.ConvertToInt(periodInfor.Nam) >= 2021)
                        {
                            // For 2021 onward, the name carries TieuMucHachToanVal as its own
                            // segment. An empty value still leaves both underscores, as in "_" +
                            // "" + "_032023".
                            sFileName = sFolder + dataFile
                                    + "_"
                                    + periodInfor.TieuMucHachToanVal
                                    + "_" + periodInfor.Thang
                                    + periodInfor.Nam
                                    + "_" + versionXML + ".xml";
                        }
                        else
                        {
                            // Before 2021, the name is just dataFile, the stamp and the version.
                            sFileName = sFolder + dataFile
                                        + "_"
                                        + periodInfor.Thang
                                        + periodInfor.Nam
                                        + "_" + versionXML + ".xml";
                        }
                    }
                    else if (periodInfor.menuID == "D1" || WinSettings.MenuID.Equals("Z5"))
                    {
                        // This test mixes periodInfor.menuID "D1" with WinSettings.MenuID "Z5".
                        // Either one selects the form with the optional tinh segment and a
                        // TieuMucHachToanVal segment.
                        sFileName = sFolder + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_"
                                    + periodInfor.TieuMucHachToanVal
                                    + "_" + periodInfor.Thang
                                    + periodInfor.Nam
                                    + "_" + versionXML + ".xml";
                    }
                    else if (periodInfor.menuID == "02" || periodInfor.menuID == "D2")
                    {
                        // Same 2021 threshold on Nam as above. Here it decides whether the tinh
                        // and MaHSDuAnDT segments appear.
                        if (ConvertHelpers.ConvertToInt(periodInfor.Nam) >= 2021)
                        {
                            // MaHSDuAnDT is inserted unconditionally, so an empty value leaves two
                            // underscores in a row before the stamp.
                            sFileName = sFolder + dataFile
                                        + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                        + "_"
                                    + periodInfor.MaHSDuAnDT
                                        + "_" + periodInfor.Thang
                                        + periodInfor.Nam
                                        + "_" + versionXML + ".xml";
                        }
                        else
                        {
                            // The pre-2021 form for 02 and D2 omits the tinh segment as well as
                            // MaHSDuAnDT.
                            sFileName = sFolder + dataFile
                                        + "_"
                                        + periodInfor.Thang
                                        + periodInfor.Nam
                                        + "_" + versionXML + ".xml";
                        }

                    }

                    else if (periodInfor.menuID == "71" || periodInfor.menuID == "D4")
                    {
                        // ThuHo is included only when Nam is 2021 or later and ThuHo is not empty.
                        // Otherwise the else form is used, which still keeps the optional tinh
                        // segment.
                        if (ConvertHelpers.ConvertToInt(periodInfor.Nam) >= 2021 && !periodInfor.ThuHo.Equals(""))
                        {
                            // For example, with an empty tinh segment, ThuHo "X", Thang "03" and
                            // Nam "2023", the result is dataFile + "_X_032023_" + version +
                            // ".xml".
                            sFileName = sFolder + dataFile
                                        + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                        + "_"
                                        + periodInfor.ThuHo
                                        + "_" + periodInfor.Thang
                                        + periodInfor.Nam
                                        + "_" + versionXML + ".xml";
                        }
                        else
                        {
                            // Fallback for 71 and D4 without ThuHo, or before 2021.
                            sFileName = sFolder + dataFile
                                        + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                        + "_"
                                        + periodInfor.Thang
                                        + periodInfor.Nam
                                        + "_" + versionXML + ".xml";
                        }

                    }
                    else if (WinSettings.MenuID.Equals("Z3"))
                    {
                        // Z3 is read from WinSettings.MenuID. ThuHo is added with "_", and
                        // TieuMucHachToanVal with "_HD", each only when non-empty.
                        // GetSuffixByChuyenNhuong's result is appended with no separator of its
                        // own, so any underscore must come from that string.
                        sFileName = sFolder + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + (!string.IsNullOrEmpty(periodInfor.ThuHo) ? "_" + periodInfor.ThuHo : "")
                                    + (!string.IsNullOrEmpty(periodInfor.TieuMucHachToanVal) ? "_HD" + periodInfor.TieuMucHachToanVal : "")
                                    + GetSuffixByChuyenNhuong(periodInfor.ToChucCNDNVonChuyenNhuong)
                                    + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                    }
                    else if (periodInfor.menuID == "M4" || periodInfor.menuID == "G3")
                    {
                        // For M4 and G3, "_L" + LanXuatBan comes immediately after dataFile and
                        // before the optional tinh segment.
                        sFileName = sFolder + dataFile + "_L" + periodInfor.LanXuatBan
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_"
                                    + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";

                    }
                    else if ("U8~".Contains(periodInfor.menuID))
                    {
                        // The test is "U8~".Contains on the id. This form carries "_L" +
                        // LanXuatBan and no tinh segment.
                        sFileName = sFolder + dataFile +
                                    "_L" + periodInfor.LanXuatBan
                                    + "_"
                                    + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                    }

                    else
                    {
                        // Default monthly form: the optional tinh segment, then "_" + Thang + Nam
                        // and the version.
                        sFileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                    }

                }
                else if (periodInfor.KieuKy == "Q")
                {
                    // KieuKy "Q" branch. When TuThang and DenThang are both set, as judged by
                    // HTKKFormater.isNullString, the inner chain is used. That chain only singles
                    // out menuIDVersions/42, A4 and 99/H6; every other id takes its generic form.
                    if (!HTKKFormater.isNullString(periodInfor.TuThang) && !HTKKFormater.isNullString(periodInfor.DenThang))
                    {
                        // Quarter stamp: Quy and Nam are formatted together and left-padded to six
                        // characters. For example, Quy 1 with Nam 2023 gives "12023", which
                        // becomes "012023" and appears as "_Q012023".
                        if (periodInfor.menuID.Equals("42") || (menuIDVersions.IndexOf("~" + periodInfor.menuID + "~") >= 0))
                        {
                            // The name carries PrefixTieuMuc, the padded quarter, then both range
                            // bounds with slashes removed. This form has no DonViTinhMa and no
                            // tinh segment.
                            sFileName = sFolder + dataFile
                            + "_"
                            + PrefixTieuMuc
                            + "_Q" + (string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0'))
                            + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/", "")
                            + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("A4"))
                        {
                            // As in the monthly A4 case, an empty MaHSDuAnDT selects the form
                            // without the id. MaHSDuAnDT must not be null here.
                            if (periodInfor.MaHSDuAnDT.Equals(""))
                            {
                                // The literal "_Q0" is written before the stripped TuThang, and
                                // "0" before the stripped DenThang. For example, "1/2023" and
                                // "3/2023" give "_Q012023_032023".
                                sFileName = sFolder + dataFile
                                            + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                            + "_Q0"
                                            + periodInfor.TuThang.Replace("/", "")
                                            + "_"
                                            + "0" + periodInfor.DenThang.Replace("/", "")
                                            + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                // Same as the previous form, with "_" + MaHSDuAnDT placed before
                                // "_Q0".
                                sFileName = sFolder + dataFile
                                            + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                            + "_"
                                            + periodInfor.MaHSDuAnDT + "_Q0"
                                            + periodInfor.TuThang.Replace("/", "")
                                            + "_"
                                            + "0" + periodInfor.DenThang.Replace("/", "")
                                            + "_" + versionXML + ".xml";
                            }
                        }
                        else if (periodInfor.menuID.Equals("99") || periodInfor.menuID.Equals("H6"))
                        {
                            // For 99 and H6, the quarterly forms match the monthly ones, except
                            // that the padding is applied in both sub-cases.
                            if (periodInfor.MaHSDuAnDT.Equals(""))
                            {
                                // The optional GetNameTheoKieuKyHoanThue segment is followed
                                // directly by the TuThang padded to six characters, and no "_Q"
                                // stamp is used.
                                sFileName = sFolder + dataFile
                                            + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                            + (!string.IsNullOrEmpty(GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue)) ? "_" + GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue) : "")
                                            + periodInfor.TuThang.Replace("/", "").PadLeft(6, '0')
                                            + "_"
                                            + periodInfor.DenThang.Replace("/", "").PadLeft(6, '0')
                                            + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                // Adds "_" + MaHSDuAnDT before the optional
                                // GetNameTheoKieuKyHoanThue segment, and pads both bounds to six
                                // characters.
                                sFileName = sFolder + dataFile
                                            + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                            + "_"
                                            + periodInfor.MaHSDuAnDT
                                            + (!string.IsNullOrEmpty(GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue)) ? "_" + GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue) : "")
                                            + periodInfor.TuThang.Replace("/", "").PadLeft(6, '0')
                                            + "_"
                                            + periodInfor.DenThang.Replace("/", "").PadLeft(6, '0')
                                            + "_" + versionXML + ".xml";
                            }
                        }
                        else
                        {
                            // Generic quarterly form with a range: the optional tinh segment, then
                            // "_Q" with the padded quarter, then both stripped bounds.
                            sFileName = sFolder + dataFile
                                       + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                       + "_"
                                         + "Q" + (string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0'))
                                       + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/", "")
                                       + "_" + versionXML + ".xml";
                        }
                    }
                    else if (menuIDVersions.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                    {
                        // Reached only when a range bound is missing. Ids in menuIDVersions get
                        // the optional DonViTinhMa and PrefixTieuMuc segments with the padded
                        // quarter, and no range.
                        sFileName = sFolder + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa)
                            ? "_" + periodInfor.DonViTinhMa : "") + "_" + PrefixTieuMuc
                            + "_Q" + (string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0'))
                            + "_" + versionXML + ".xml";

                    }
                    else if ("A1,H1,A3,H3,A8,H8,A9,H9,B5".Contains(periodInfor.menuID) || periodInfor.menuID.Equals("X2") || "X1".Equals(WinSettings.TTPeriodInfo.menuID))
                    {
                        // The list is matched with Contains on a comma string, and X1 is checked
                        // against WinSettings.TTPeriodInfo.menuID rather than periodInfor.menuID.
                        // This form uses TuNgay and DenNgay, not TuThang and DenThang.
                        sFileName = sFolder + dataFile + "_Q" + (string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0')) + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "")
                                + "_" + versionXML + ".xml";
                    }
                    else if (periodInfor.menuID.Equals("30"))
                    {
                        // Menu 30 has no quarter stamp, only TuNgay and DenNgay with slashes
                        // removed.
                        sFileName = sFolder + dataFile + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "")
                            + "_" + versionXML + ".xml";
                    }
                    else if (periodInfor.menuID.Equals("01") || periodInfor.menuID.Equals("I5"))
                    {
                        // Same 2021 threshold on Nam as in the monthly branch, here deciding
                        // whether TieuMucHachToanVal appears.
                        if (ConvertHelpers.ConvertToInt(periodInfor.Nam) >= 2021)
                        {
                            // For 2021 onward, the TieuMucHachToanVal segment comes before the
                            // padded quarter stamp.
                            sFileName = sFolder + dataFile
                                + "_"
                                + periodInfor.TieuMucHachToanVal
                                + "_Q" + (string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0'))
                                + "_" + versionXML + ".xml";
                        }
                        else
                        {
                            // Before 2021, the name is only dataFile, the quarter stamp and the
                            // version.
                            sFileName = sFolder + dataFile
                                        + "_Q" + (string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0'))
                                       + "_" + versionXML + ".xml";
                        }
                    }
                    else if (periodInfor.menuID.Equals("D1") || WinSettings.MenuID.Equals("Z5"))
                    {
                        // D1, or WinSettings.MenuID Z5: the optional tinh segment, then the
                        // TieuMucHachToanVal segment, then the quarter stamp.
                        sFileName = sFolder + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_"
                                    + periodInfor.TieuMucHachToanVal
                                    + "_Q" + (string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0'))
                                    + "_" + versionXML + ".xml";

                    }
                    else if (periodInfor.menuID.Equals("02") || periodInfor.menuID.Equals("D2"))
                    {
                        // The 2021 threshold decides whether the tinh and MaHSDuAnDT segments
                        // appear.
                        if (ConvertHelpers.ConvertToInt(periodInfor.Nam) >= 2021)
                        {
                            // MaHSDuAnDT is inserted unconditionally, so an empty value leaves "_"
                            // directly before "_Q".
                            sFileName = sFolder + dataFile
                                        + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                        + "_"
                                        + periodInfor.MaHSDuAnDT
                                        + "_Q" + (string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0'))
                                        + "_" + versionXML + ".xml";
                        }
                        else
                        {

                            // The pre-2021 form has no tinh segment and no MaHSDuAnDT.
                            sFileName = sFolder + dataFile
                                       + "_Q" + (string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0'))
                                       + "_" + versionXML + ".xml";
                        }

                    }
                    else if (periodInfor.menuID.Equals("71") || periodInfor.menuID.Equals("D4"))
                    {
                        // ThuHo is included only when Nam is 2021 or later and ThuHo is not empty.
                        if (ConvertHelpers.ConvertToInt(periodInfor.Nam) >= 2021 && !periodInfor.ThuHo.Equals(""))
                        {
                            // The ThuHo segment sits between the optional tinh segment and the
                            // quarter stamp.
                            sFileName = sFolder + dataFile
                                        + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                        + "_"
                                        + periodInfor.ThuHo
                                        + "_Q" + (string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0'))
                                        + "_" + versionXML + ".xml";
                        }
                        else
                        {
                            // Fallback for 71 and D4: the optional tinh segment and the quarter
                            // stamp only.
                            sFileName = sFolder + dataFile
                                        + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                        + "_Q" + (string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0'))
                                        + "_" + versionXML + ".xml";
                        }

                    }
                    else if (WinSettings.MenuID.Equals("Z3"))
                    {
                        // Same segment rules as the monthly Z3 form, with the padded quarter stamp
                        // in place of Thang and Nam.
                        sFileName = sFolder + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + (!string.IsNullOrEmpty(periodInfor.ThuHo) ? "_" + periodInfor.ThuHo : "")
                                    + (!string.IsNullOrEmpty(periodInfor.TieuMucHachToanVal) ? "_HD" + periodInfor.TieuMucHachToanVal : "")
                                    + GetSuffixByChuyenNhuong(periodInfor.ToChucCNDNVonChuyenNhuong)
                                    + "_Q" + (string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0'))
                                    + "_" + versionXML + ".xml";
                    }
                    else if (periodInfor.menuID.Equals("M4"))
                    {
                        // Only M4 is handled here, unlike the monthly branch, which pairs it with
                        // G3. "_L" + LanXuatBan comes before the optional tinh segment.
                        sFileName = sFolder + dataFile + "_L" + periodInfor.LanXuatBan
                                        + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                        + "_"
                                        + "Q" + (string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0'))
                                        + "_" + versionXML + ".xml";
                    }
                    else
                    {
                        // Default quarterly form: the optional tinh segment, the padded quarter
                        // stamp and the version.
                        sFileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_Q" + (string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0')) + "_" + versionXML + ".xml";
                    }
                }
                else if (periodInfor.KieuKy == "Y") //Theo nam   
                {
                    // KieuKy "Y" branch. This first test takes any id with both TuThang and
                    // DenThang set, except 42, 44 and ids in menuIDVersions. Because it comes
                    // first, ids such as 93 or 89 with a range set take it instead of the branch
                    // below.
                    if (!HTKKFormater.isNullString(periodInfor.TuThang) && !HTKKFormater.isNullString(periodInfor.DenThang)
                        && !periodInfor.menuID.Equals("42") && !periodInfor.menuID.Equals("44")
                        && menuIDVersions.IndexOf("~" + periodInfor.menuID + "~") < 0)
                    {
                        // Q4 gets only the stripped range, without the Nam segment.
                        if (periodInfor.menuID == "Q4")
                        {
                            // For example, with an empty tinh segment, TuThang "01/2023" and
                            // DenThang "12/2023", the result is dataFile + "_012023_122023_" +
                            // version + ".xml".
                            sFileName = sFolder + dataFile
                                        + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                        + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/", "")
                                        + "_" + versionXML + ".xml";
                        }
                        else
                        {

                            // Other ids with a range put Nam first, for example
                            // "_2023_012023_122023".
                            sFileName = sFolder + dataFile
                                            + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                            + "_"
                                        + periodInfor.Nam
                                        + "_" + periodInfor.TuThang.Replace("/", "")
                                        + "_"
                                        + periodInfor.DenThang.Replace("/", "")
                                        + "_" + versionXML + ".xml";
                        }
                    }
                    else if (periodInfor.menuID.Equals("93") || periodInfor.menuID.Equals("89") || periodInfor.menuID.Equals("44") || periodInfor.menuID.Equals("42")
                        || (menuIDVersions.IndexOf("~" + periodInfor.menuID + "~") >= 0))
                    {
                        // The optional DonViTinhMa and PrefixTieuMuc segments are followed by Nam
                        // and the stripped TuThang and DenThang. An id reaching here without a
                        // range still gets "__" where each missing bound would be, since Replace
                        // leaves an empty string empty.
                        sFileName = sFolder + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa)
                            ? "_" + periodInfor.DonViTinhMa : "") + "_" + PrefixTieuMuc
                            + "_" + periodInfor.Nam
                            + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/", "")
                            + "_" + versionXML + ".xml";
                    }
                    else if (periodInfor.menuID.Equals("95"))
                    {
                        // Menu 95 uses SoLan after "_L", not LanXuatBan, and has no range.
                        sFileName = sFolder + dataFile
                            + "_L" + periodInfor.SoLan + "_" + periodInfor.Nam + "_" + versionXML + ".xml";
                    }
                    else if ("78,58".Contains(periodInfor.menuID) || "U9".Equals(periodInfor.menuID))
                    {
                        // The ids are matched by Contains on "78,58" or equality with U9.
                        // DonViTinhMa is appended after the TuNgay/DenNgay range with no emptiness
                        // check.
                        sFileName = sFolder + dataFile + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "")
                                    + "_"
                                    + periodInfor.DonViTinhMa
                                    + "_" + versionXML + ".xml";
                    }
                    else if ("A2,A5,A6,A7,B3,B4".Contains(periodInfor.menuID))
                    {
                        // Comma-list Contains test. This form has Nam plus the TuNgay/DenNgay
                        // range and no optional segments.
                        sFileName = sFolder + dataFile + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "")
                                    + "_" + versionXML + ".xml";
                    }
                    else if ("C1,C2,C3,C4,C5,X3,X4".Contains(periodInfor.menuID))
                    {
                        // Same layout as the previous branch, for a different id list.
                        sFileName = sFolder + dataFile + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "")
                                + "_" + versionXML + ".xml";
                    }
                    else if (periodInfor.menuID.Equals("K8") || periodInfor.menuID.Equals("03") || periodInfor.menuID.Equals("83") || periodInfor.menuID.Equals("N8") || menuIDVersionsLDC.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                    {
                        // This test combines four explicit ids with a tilde lookup in
                        // menuIDVersionsLDC. These ids get the optional tinh segment ahead of Nam
                        // and the TuNgay/DenNgay range.
                        sFileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                    + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "")
                    + "_" + versionXML + ".xml";
                    }
                    else if (periodInfor.menuID.Equals("E8"))
                    {
                        // E8 places TieuMucHachToanVal before Nam. An empty value still leaves
                        // both underscores.
                        sFileName = sFolder + dataFile
                                            + "_"
                                            + periodInfor.TieuMucHachToanVal
                                            + "_" + periodInfor.Nam
                                            + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "")
                                            + "_" + versionXML + ".xml";
                    }
                    else if ("53,54".Contains(periodInfor.menuID))
                    {
                        // Contains on "53,54" selects the plain Nam plus range form.
                        sFileName = sFolder + dataFile + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "")
                                + "_" + versionXML + ".xml";
                    }
                    else if (periodInfor.menuID.Equals("63"))
                    {
                        // The name is built in steps for menu 63: Nam first, an optional suffix
                        // next, and the version last.
                        sFileName = sFolder + dataFile + "_" + periodInfor.Nam;
                        // Defaults to false, so without dicVar entries no suffix is added.
                        var flag = false;
                        // Assigned only inside the next if block, and read only there.
                        string dDate;
                        // The two keys are read only when dicVar has at least one entry. An empty
                        // dicVar skips the suffix entirely.
                        if (periodInfor.dicVar.Count > 0)
                        {
                            // Convert.ToBoolean accepts a bool or a string such as "True". A value
                            // it cannot parse throws and goes to the catch.
                            flag = Convert.ToBoolean(periodInfor.dicVar["CoSoMoiThanhLap"]);
                            // Cast to string, so this entry must hold a string for the cast to
                            // succeed.
                            dDate = (string)periodInfor.dicVar["NgayThanhLap"];
                            // When the flag is set, "_CSM_" plus the date stripped of slashes is
                            // appended. For example, "05/03/2023" gives "_CSM_05032023".
                            if (flag) sFileName = sFileName + "_CSM_" + dDate.Replace("/", "");
                        }
                        // The version and the extension are added after the optional suffix, so
                        // the suffix sits between Nam and the version.
                        sFileName = sFileName + "_" + versionXML + ".xml";
                    }

                    else if (periodInfor.menuID.Equals("L1"))
                    {
                        // Same stepwise build as menu 63, with the optional tinh segment inserted
                        // before Nam.
                        sFileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam;
                        // Defaults to false, so without dicVar entries the name has no "_CSM_"
                        // suffix.
                        var flag = false;
                        // Assigned and read only inside the next block.
                        string dDate;
                        // The keys are read only when dicVar is non-empty, as in the 63 branch.
                        if (periodInfor.dicVar.Count > 0)
                        {
                            // Parsed the same way as in the 63 branch; an unparsable value throws
                            // into the catch.
                            flag = Convert.ToBoolean(periodInfor.dicVar["CoSoMoiThanhLap"]);
                            // Must hold a string for the cast to succeed.
                            dDate = (string)periodInfor.dicVar["NgayThanhLap"];
                            // Appends "_CSM_" and the date without slashes, only when the flag is
                            // true.
                            if (flag) sFileName = sFileName + "_CSM_" + dDate.Replace("/", "");
                        }
                        // The version goes last, after the optional suffix.
                        sFileName = sFileName + "_" + versionXML + ".xml";
                    }
                    else if (periodInfor.menuID.Equals("I2") || periodInfor.menuID.Equals("L9") || periodInfor.menuID.Equals("I1"))
                    {
                        // I2, L9 and I1 put "_L" + LanXuatBan right after dataFile, then the
                        // optional tinh segment and Nam.
                        sFileName = sFolder + dataFile
                                    + "_L" + periodInfor.LanXuatBan
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_"
                                    + periodInfor.Nam
                                    + "_" + versionXML + ".xml";
                    }
                    else if (("C6~C7~T5~H4~Y4".IndexOf(periodInfor.menuID) >= 0))
                    {
                        // IndexOf on "C6~C7~T5~H4~Y4" without tildes around the id. This form
                        // carries the optional tinh segment, Nam and the TuNgay/DenNgay range.
                        sFileName = sFolder + dataFile
                                        + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                        + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "")
                                        + "_" + versionXML + ".xml";
                    }
                    else
                    {
                        // Default yearly form: the optional tinh segment, then Nam and the
                        // version.
                        sFileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam + "_" + versionXML + ".xml";
                    }
                }
                else if (periodInfor.KieuKy == "D")
                {
                    // KieuKy "D" branch. The stamp is Ngay, Thang and Nam run together. The first
                    // two tests need a non-empty PrefixTieuMuc, which only ids in menuIDVersions
                    // with a TieuMucHachToanVal of "1" to "9" have; LanXuatBan then chooses
                    // between them.
                    if (!HTKKFormater.isNullString(periodInfor.LanXuatBan) && !HTKKFormater.isNullString(periodInfor.TieuMucHachToanVal) && !HTKKFormater.isNullString(PrefixTieuMuc))
                    {
                        // LanXuatBan passes through GeneralFunctions.removeKyTuDacBietFileName
                        // before going after "_L". For example, prefix "DT", Ngay "05", Thang "03"
                        // and Nam "2023" end as "_DT_L<value>_05032023_" + version + ".xml".
                        sFileName = sFolder + dataFile
                                + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "")
                                + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                + "_"
                                + PrefixTieuMuc
                                + "_L" + GeneralFunctions.removeKyTuDacBietFileName(periodInfor.LanXuatBan) + "_"
                                + periodInfor.Ngay
                                + periodInfor.Thang
                                + periodInfor.Nam + "_" + versionXML + ".xml";
                    }
                    else if (HTKKFormater.isNullString(periodInfor.LanXuatBan) && !HTKKFormater.isNullString(periodInfor.TieuMucHachToanVal) && !HTKKFormater.isNullString(PrefixTieuMuc))
                    {
                        // The form without LanXuatBan also has no tinh segment: optional
                        // DonViTinhMa, then the prefix, then the date stamp.
                        sFileName = sFolder + dataFile
                        + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "")
                        + "_"
                        + PrefixTieuMuc + "_"
                        + periodInfor.Ngay
                        + periodInfor.Thang
                        + periodInfor.Nam + "_" + versionXML + ".xml";
                    }
                    else if (periodInfor.menuID.Equals("09"))
                    {
                        // Menu 09 gets no date stamp, only dataFile and the version.
                        sFileName = sFolder + dataFile
                        + "_"
                        + versionXML + ".xml";
                    }
                    else if (periodInfor.menuID.Equals("47") || periodInfor.menuID.Equals("K7"))
                    {
                        // The CTDC flag appends the literal "CTDC" after the date stamp when true,
                        // and "LNDC" when false.
                        sFileName = sFolder + dataFile
                            + "_"
                            + periodInfor.Ngay
                            + periodInfor.Thang
                            + periodInfor.Nam + "_"
                            + (periodInfor.CTDC ? "CTDC" : "LNDC") + "_"
                            + versionXML + ".xml";
                    }
                    else if (periodInfor.menuID.Equals("71") || periodInfor.menuID.Equals("D4"))
                    {
                        // ThuHo is included only for Nam 2021 or later with a non-empty ThuHo, as
                        // in the other branches.
                        if (ConvertHelpers.ConvertToInt(periodInfor.Nam) >= 2021 && !periodInfor.ThuHo.Equals(""))
                        {
                            // ThuHo sits between the optional tinh segment and the date stamp.
                            sFileName = sFolder + dataFile
                                        + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                        + "_"
                                        + periodInfor.ThuHo
                                        + "_"
                                        + periodInfor.Ngay
                                        + periodInfor.Thang
                                        + periodInfor.Nam + "_"
                                        + versionXML + ".xml";
                        }
                        else
                        {

                            // Fallback for 71 and D4: the optional tinh segment and the date
                            // stamp.
                            sFileName = sFolder + dataFile
                                        + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                        + "_"
                                        + periodInfor.Ngay
                                        + periodInfor.Thang
                                        + periodInfor.Nam + "_"
                                        + versionXML + ".xml";
                        }

                    }
                    else if (WinSettings.MenuID.Equals("Z3"))
                    {
                        // Z3 from WinSettings.MenuID, with the same optional ThuHo, "_HD" and
                        // GetSuffixByChuyenNhuong segments as the other periods, followed by the
                        // date stamp.
                        sFileName = sFolder + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + (!string.IsNullOrEmpty(periodInfor.ThuHo) ? "_" + periodInfor.ThuHo : "")
                                    + (!string.IsNullOrEmpty(periodInfor.TieuMucHachToanVal) ? "_HD" + periodInfor.TieuMucHachToanVal : "")
                                    + GetSuffixByChuyenNhuong(periodInfor.ToChucCNDNVonChuyenNhuong)
                                    + "_"
                                    + periodInfor.Ngay
                                    + periodInfor.Thang
                                    + periodInfor.Nam + "_"
                                    + versionXML + ".xml";
                    }

                    else if (periodInfor.menuID.Equals("M5"))
                    {
                        // M5 gets the optional tinh segment and the date stamp only.
                        sFileName = sFolder + dataFile
                                   + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                + "_" + periodInfor.Ngay
                                + periodInfor.Thang
                                + periodInfor.Nam + "_"
                                + versionXML + ".xml";
                    }
                    else if (periodInfor.menuID.Equals("T6") || periodInfor.menuID.Equals("U2"))
                    {
                        // T6 and U2 write "_CN" + TieuMucHachToanVal with no emptiness check, so
                        // an empty value leaves "_CN" on its own.
                        sFileName = sFolder + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_CN"
                                    + periodInfor.TieuMucHachToanVal
                                    + "_"
                                    + periodInfor.Ngay
                                    + periodInfor.Thang
                                    + periodInfor.Nam + "_"
                                    + versionXML + ".xml";
                    }

                    else if (periodInfor.menuID.Equals("Y5"))
                    {
                        // Y5 adds the stripped TuNgay before the stamp. For example, "01/03/2023"
                        // gives "_CN<val>_01032023_" + Ngay + Thang + Nam.
                        sFileName = sFolder + dataFile
                            + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                            + "_CN"
                            + periodInfor.TieuMucHachToanVal
                            + "_"
                            + periodInfor.TuNgay.Replace("/", "")
                            + "_" + periodInfor.Ngay
                            + periodInfor.Thang
                            + periodInfor.Nam + "_"
                            + versionXML + ".xml";
                    }
                    else if (periodInfor.menuID.Equals("G3"))
                    {
                        // G3 has "_L" + LanXuatBan after the optional tinh segment, whereas in the
                        // monthly branch it came before it.
                        sFileName = sFolder + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_L" + periodInfor.LanXuatBan + "_"
                                    + periodInfor.Ngay
                                    + periodInfor.Thang
                                    + periodInfor.Nam + "_"
                                    + versionXML + ".xml";
                    }
                    else if (periodInfor.menuID.Equals("P6") || periodInfor.menuID.Equals("P1") || periodInfor.menuID.Equals("X7") || periodInfor.menuID.Equals("Y9"))
                    {
                        // These four ids write both "_L" + LanXuatBan and "_" + MaHSDuAnDT
                        // unconditionally, so empty values leave bare separators.
                        sFileName = sFolder + dataFile
                                   + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                   + "_L" + periodInfor.LanXuatBan
                                   + "_"
                                   + periodInfor.MaHSDuAnDT
                                   + "_"
                                   + periodInfor.Ngay
                                   + periodInfor.Thang
                                   + periodInfor.Nam + "_"
                                   + versionXML + ".xml";
                    }
                    else if ("~O1~O2~O3~O4~O5~".IndexOf("~" + periodInfor.menuID + "~") >= 0)
                    {
                        // MaHSDuAnDT is trimmed and added only when something remains after
                        // trimming.
                        sFileName = sFolder + dataFile
                                   + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                   + (!string.IsNullOrEmpty(periodInfor.MaHSDuAnDT.Trim()) ? "_" + periodInfor.MaHSDuAnDT.Trim() : "")
                                   + "_"
                                   + periodInfor.Ngay
                                   + periodInfor.Thang
                                   + periodInfor.Nam + "_"
                                   + versionXML + ".xml";
                    }
                    else if (periodInfor.menuID == "U1" || periodInfor.menuID == "Y3")
                    {
                        // "_NN" + TieuMucHachToanVal and "_L" + ToChucCNDNVonChuyenNhuong are both
                        // written unconditionally ahead of the date stamp.
                        sFileName = sFolder + dataFile 
                            + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                   + "_NN" + periodInfor.TieuMucHachToanVal
                                   + "_L" + periodInfor.ToChucCNDNVonChuyenNhuong
                                   + "_"
                                   + periodInfor.Ngay
                                   + periodInfor.Thang
                                   + periodInfor.Nam + "_"
                                   + versionXML + ".xml";
                    }
                    else if ("~K2~K3~J7~E6~E7~D7~R6~X5~R9~E9~W4~".Contains(periodInfor.menuID))
                    {
                        // Several of these ids are also in menuIDVersions. They reach this branch
                        // only when the first two "D" tests were skipped, that is when
                        // PrefixTieuMuc or TieuMucHachToanVal is empty. DonViTinhMa is added with
                        // no emptiness check.
                        sFileName = sFolder + dataFile
                                     + "_" + periodInfor.DonViTinhMa
                                   + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                   + "_"
                                   + periodInfor.Ngay
                                   + periodInfor.Thang
                                   + periodInfor.Nam + "_"
                                   + versionXML + ".xml";
                    }
                    else
                    {
                        // Default day form. neuCoNganhNgheKD()'s result is inserted with no
                        // separator of its own, between the optional tinh segment and the date
                        // stamp.
                        sFileName = sFolder + dataFile
                                     + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                     + neuCoNganhNgheKD()
                                   + "_"
                                   + periodInfor.Ngay
                                   + periodInfor.Thang
                                   + periodInfor.Nam + "_"
                                   + versionXML + ".xml";

                    }
                    // Runs after whichever "D" branch built the name. For P7 it removes "_" + Ngay
                    // + Thang + Nam from the name, and Replace removes every occurrence of that
                    // text, not only the stamp.
                    if (periodInfor.menuID == "P7") //ko co ngay thang nam
                        sFileName = sFileName.Replace("_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam, "");
                }
                else if (periodInfor.KieuKy == "D_D")
                {
                    // KieuKy "D_D": the optional tinh segment and the TuNgay/DenNgay range
                    // stripped of slashes, with no menu-id branching.
                    sFileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionXML + ".xml";
                }

                else if (periodInfor.KieuKy == "K")
                {
                    // KieuKy "K" uses the same padded Quy and Nam stamp as the quarterly forms,
                    // with the "_K" marker in place of "_Q". For example, Quy 2 with Nam 2023
                    // gives "_K022023".
                    sFileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_K" + (string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0')) + "_" + versionXML + ".xml";
                }
                else
                {
                    // An unrecognised KieuKy, including null, yields only sFolder + dataFile,
                    // without the version or the ".xml" extension.
                    sFileName = sFolder + dataFile;
                }
                // Returns the path built by the single branch taken. No check is made that the
                // file exists.
                return sFileName;
            }
            catch (Exception ex)
            {
                // Logs under the method's own name, obtained through reflection, before
                // rethrowing.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Rethrows, so callers get the exception rather than an empty or partial name.
                throw ex;
            }
        }
    }
}
