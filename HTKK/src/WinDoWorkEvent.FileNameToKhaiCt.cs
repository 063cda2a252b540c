/*
 * Builds the full path of the XML file for a declaration from the period data in HTKKPeriodInfo, a
 * folder, a base file name and a version string. Menus found in the first code list (tested
 * against WinSettings.MenuID) are handed to GetFileNameBySheetNew. Every other case is assembled
 * here by concatenation. The period type in KieuKy chooses the date part, and the menu code adds
 * segments such as a DT code, a tax-office name from GetNameNopTheoTinhCQT, or a project, issue or
 * collection code. The shared WinSettings values also steer some branches. Any exception is logged
 * and then rethrown to the caller.
 */
using System;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Management;
using Ionic.Zip;
using System.Windows.Forms.VisualStyles;

namespace HTKK
{
    public partial class WinDoWorkEvent
    {
        /// <summary>
        /// Returns sFolder + dataFile plus period segments and "_" + versionXML + ".xml", except in
        /// the final fallback, which returns only sFolder + dataFile. sFolder is concatenated as
        /// given, so it must already end with a path separator for the result to be a file inside
        /// that folder.
        /// </summary>
        public static string GetFileNameToKhaiCt(HTKKPeriodInfo periodInfor, string dataFile, string sFolder, string versionXML)
        {
            try
            {
                // This list reads WinSettings.MenuID, not periodInfor.menuID. The code is matched
                // as a plain substring with no surrounding "~", so any text that occurs anywhere
                // inside the list string counts as a hit.
                if ("N7~M1~M2~C6~C7~T5~H4~O1~O2~O3~O4~O5~O6~Q4~P7~U1~U8~X5~E9~R9~Y3~Y4~Z1~W1~W4~S5~Z3~S9~S1~S6~W3~".IndexOf(WinSettings.MenuID) >= 0)
                {
                    // The version string is passed on unchanged, because the dot removal further
                    // down only runs in the else branch.
                    return GetFileNameBySheetNew(periodInfor, dataFile, sFolder, versionXML, false);
                }
                else
                {
                    string path = "";
                    // DT stays empty unless the menu is in lstMenu and TieuMucHachToanVal is one
                    // of "1" to "6". The "D" branch relies on this to decide whether its first two
                    // layouts apply.
                    string DT = "";
                    // Each code is enclosed by "~" on both sides, so the lookup "~" + menuID + "~"
                    // only matches whole two-character codes and never part of a neighbouring one.
                    string lstMenu = "~98~92~08~40~42~44~M8~M9~K2~K3~J9~J8~J7~E2~E3~E4~E5~E6~E7~E9~D7~D8~D9~R9~R6~S1~S2~S3~S4~S5~S6~W3~S9~";
                    // Dots are stripped so the version can form a file-name segment. For example,
                    // "2.0.1" becomes "201" and ends the name as "_201.xml".
                    versionXML = versionXML.Replace(".", "");
                    // Only menus in lstMenu get a DT code. Any TieuMucHachToanVal outside "1" to
                    // "6" leaves DT empty, and the name then carries an empty segment between two
                    // underscores. A null TieuMucHachToanVal would throw on Equals, and the catch
                    // below logs and rethrows that exception.
                    if (lstMenu.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                    {
                        if (periodInfor.TieuMucHachToanVal.Equals("1"))
                        {
                            DT = "DT";
                        }
                        else if (periodInfor.TieuMucHachToanVal.Equals("2"))
                        {
                            DT = "KTN";
                        }
                        else if (periodInfor.TieuMucHachToanVal.Equals("3"))
                        {
                            DT = "CD";
                        }
                        else if (periodInfor.TieuMucHachToanVal.Equals("4"))
                        {
                            DT = "KDDT";
                        }
                        else if (periodInfor.TieuMucHachToanVal.Equals("5"))
                        {
                            DT = "KDKTN";
                        }
                        else if (periodInfor.TieuMucHachToanVal.Equals("6"))
                        {
                            DT = "KDCD";
                        }
                    }
                    // KieuKy selects the date layout: "M" is month+year, "Q" is quarter, "Y" is
                    // year, "D" is day+month+year and "D_D" is a from/to day range. Any other
                    // value falls to the bare sFolder + dataFile at the end.
                    if (periodInfor.KieuKy == "M")
                    {
                        // This unbraced if wraps a complete if/else-if/else chain. The following
                        // "else if" therefore pairs with this outer lstMenu test, so every later
                        // monthly case covers only menus outside lstMenu.
                        if (lstMenu.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                            if (periodInfor.menuID == "R9")
                            {
                                // Example: dataFile "ABC", empty DonViTinhMa, DT "DT", LanXuatBan
                                // "2", Thang "03", Nam "2022" and version "201" give sFolder +
                                // "ABC_DT_L2_032022_201.xml". A non-empty DonViTinhMa is inserted
                                // as "_" + value right after dataFile.
                                path = sFolder + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + "_" + DT + "_L" + periodInfor.LanXuatBan + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            else if (periodInfor.menuID == "R6")
                            {
                                // R6 uses "_LHD" followed by ToChucCNDNVonChuyenNhuong where R9
                                // uses "_L" followed by LanXuatBan. The rest of the layout is the
                                // same.
                                path = sFolder + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + "_" + DT + "_LHD" + periodInfor.ToChucCNDNVonChuyenNhuong + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                // Other lstMenu menus have no issue or contract segment: the
                                // optional DonViTinhMa, then DT, then month+year and version.
                                path = sFolder + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + "_" + DT + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }

                        else if (periodInfor.menuID.Equals("01") || periodInfor.menuID.Equals("I5"))
                        {
                            string maTM = "";
                            // A Nam that ConvertToInt turns into 2021 or later adds
                            // TieuMucHachToanVal between underscores. Example: "1" in March 2022
                            // gives "ABC_1_032022_201.xml", while a 2020 period gives
                            // "ABC_032020_201.xml".
                            if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                            {
                                maTM = "_" + periodInfor.TieuMucHachToanVal + "_";
                            }
                            else
                            {
                                maTM = "_";
                            }
                            path = sFolder + dataFile + maTM + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("D1") || WinSettings.MenuID.Equals("Z5"))
                        {
                            // The D1 test reads periodInfor.menuID but the Z5 test reads
                            // WinSettings.MenuID, so either source can select this layout.
                            // GetNameNopTheoTinhCQT() adds "_" + its result only when that result
                            // is non-empty.
                            path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("02") || periodInfor.menuID.Equals("D2"))
                        {
                            string maTM = "";
                            // From 2021, MaHSDuAnDT goes between underscores and the tax-office
                            // segment is also included. Before 2021, both are left out.
                            if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                            {
                                maTM = "_" + periodInfor.MaHSDuAnDT + "_";
                                // With an empty MaHSDuAnDT, maTM is "__", so the name has two
                                // underscores in a row before the month.
                                path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + maTM + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                maTM = "_";
                                path = sFolder + dataFile + maTM + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                        }
                        else if (periodInfor.menuID.Equals("71") || periodInfor.menuID.Equals("D4"))
                        {
                            string maTM = "";
                            // For periods before 2021, or when ThuHo is empty, maTM is a single
                            // "_". In every case the tax-office segment is added when present, so
                            // only ThuHo depends on the year here.
                            if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                            {
                                // ThuHo is compared with "" by calling its Equals, so a null ThuHo
                                // would throw and reach the catch below.
                                if (!periodInfor.ThuHo.Equals(""))
                                {
                                    maTM = "_" + periodInfor.ThuHo + "_";
                                }
                                else
                                {
                                    maTM = "_";
                                }

                            }
                            else
                            {
                                maTM = "_";
                            }
                            path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + maTM + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("R5"))
                        {
                            // R5 uses the same shape as D1: the optional tax-office segment, then
                            // TieuMucHachToanVal, then month+year.
                            path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                        else
                        {
                            // This is the default monthly name: the optional tax-office segment,
                            // then month+year and version.
                            path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                    }
                    else if (periodInfor.KieuKy == "Q")
                    {
                        // Quarterly periods that have both TuThang and DenThang add the month
                        // range after the quarter. Slashes are removed, so "01/2022" becomes
                        // "012022". isNullString decides which inputs count as missing.
                        if (!HTKKFormater.isNullString(periodInfor.TuThang) && !HTKKFormater.isNullString(periodInfor.DenThang))
                        {
                            if (periodInfor.menuID.Equals("42") || lstMenu.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                            {
                                // Quarter and year are joined and then padded to six characters.
                                // Example: Quy "1", Nam "2022" gives "12022", then "012022", so
                                // the segment is "_Q012022".
                                path = sFolder + dataFile + "_" + DT + "_Q" + (periodInfor.Quy + periodInfor.Nam).PadLeft(6, '0') + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/", "") + "_" + versionXML + ".xml";
                            }
                            else if (periodInfor.menuID.Equals("A4"))
                            {
                                // A4 takes no Quy value. It writes "_Q0" followed by the
                                // slash-free TuThang, then "_0" followed by the slash-free
                                // DenThang. With TuThang "01/2022" the segment reads "_Q0012022".
                                // MaHSDuAnDT is inserted only when it is not empty.
                                if (periodInfor.MaHSDuAnDT.Equals(""))
                                {
                                    path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_Q0" + periodInfor.TuThang.Replace("/", "") + "_0" + periodInfor.DenThang.Replace("/", "") + "_" + versionXML + ".xml";
                                }
                                else
                                {
                                    path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.MaHSDuAnDT + "_Q0" + periodInfor.TuThang.Replace("/", "") + "_0" + periodInfor.DenThang.Replace("/", "") + "_" + versionXML + ".xml";
                                }
                            }
                            else if (periodInfor.menuID.Equals("99") || periodInfor.menuID.Equals("H6"))
                            {
                                if (periodInfor.MaHSDuAnDT.Equals(""))
                                {
                                    // Each month bound is padded to six characters after its
                                    // slashes are removed. For example, "1/2022" becomes "12022",
                                    // then "012022". The KieuKyHoanThue segment comes before the
                                    // first bound without its own trailing underscore.
                                    path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + (!string.IsNullOrEmpty(GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue)) ? "_" + GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue) : "") + periodInfor.TuThang.Replace("/", "").PadLeft(6, '0') + "_" + periodInfor.DenThang.Replace("/", "").PadLeft(6, '0') + "_" + versionXML + ".xml";
                                }
                                else
                                {
                                    path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.MaHSDuAnDT + (!string.IsNullOrEmpty(GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue)) ? "_" + GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue) : "") + periodInfor.TuThang.Replace("/", "").PadLeft(6, '0') + "_" + periodInfor.DenThang.Replace("/", "").PadLeft(6, '0') + "_" + versionXML + ".xml";
                                }
                            }
                            else
                            {
                                // Other quarterly menus with a range use the optional tax-office
                                // segment, the padded quarter and the two bounds, without DT.
                                path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_Q" + (periodInfor.Quy + periodInfor.Nam).PadLeft(6, '0') + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/", "") + "_" + versionXML + ".xml";
                            }
                        }
                        else if (lstMenu.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                        {
                            // This layout is for lstMenu menus when the range is missing. It uses
                            // DT and the padded quarter, for example "ABC_DT_Q012022_201.xml".
                            path = sFolder + dataFile + "_" + DT + "_Q" + (periodInfor.Quy + periodInfor.Nam).PadLeft(6, '0') + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("A1") || periodInfor.menuID.Equals("A3") || periodInfor.menuID.Equals("X2") || "X1".Equals(WinSettings.TTPeriodInfo.menuID))
                        {
                            path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_Q" + (periodInfor.Quy + periodInfor.Nam).PadLeft(6, '0') + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("01") || periodInfor.menuID.Equals("I5"))
                        {
                            string maTM = "";
                            // This mirrors the monthly 01/I5 rule with a quarter in place of the
                            // month. From 2021 it gives "ABC_1_Q012022_201.xml", and before 2021
                            // it gives "ABC_Q012020_201.xml".
                            if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                            {
                                maTM = "_" + periodInfor.TieuMucHachToanVal + "_";
                                path = sFolder + dataFile + maTM + "Q" + (periodInfor.Quy + periodInfor.Nam).PadLeft(6, '0') + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                maTM = "_";
                                path = sFolder + dataFile + maTM + "Q" + (periodInfor.Quy + periodInfor.Nam).PadLeft(6, '0') + "_" + versionXML + ".xml";
                            }
                        }
                        else if (periodInfor.menuID.Equals("D1") || WinSettings.MenuID.Equals("Z5"))
                        {
                            // As in the monthly D1 case, Z5 is tested on WinSettings.MenuID rather
                            // than on periodInfor.menuID.
                            path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TieuMucHachToanVal + "_Q" + (periodInfor.Quy + periodInfor.Nam).PadLeft(6, '0') + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("02") || periodInfor.menuID.Equals("D2"))
                        {
                            string maTM = "";
                            // From 2021, the tax-office segment and MaHSDuAnDT between underscores
                            // come before "Q". Before 2021, the name is just dataFile + "_Q" +
                            // padded quarter.
                            if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                            {
                                maTM = "_" + periodInfor.MaHSDuAnDT + "_";

                                path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + maTM + "Q" + (periodInfor.Quy + periodInfor.Nam).PadLeft(6, '0') + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                maTM = "_";
                                path = sFolder + dataFile + maTM + "Q" + (periodInfor.Quy + periodInfor.Nam).PadLeft(6, '0') + "_" + versionXML + ".xml";
                            }
                        }
                        else if (periodInfor.menuID.Equals("71") || periodInfor.menuID.Equals("D4"))
                        {
                            string maTM = "";
                            // The two year branches differ only in maTM. Before 2021 ThuHo is
                            // ignored, but the tax-office segment is still added in both branches.
                            if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                            {
                                if (!periodInfor.ThuHo.Equals(""))
                                {
                                    maTM = "_" + periodInfor.ThuHo + "_";
                                }
                                else
                                {
                                    maTM = "_";
                                }
                                path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + maTM + "Q" + (periodInfor.Quy + periodInfor.Nam).PadLeft(6, '0') + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                maTM = "_";
                                path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + maTM + "Q" + (periodInfor.Quy + periodInfor.Nam).PadLeft(6, '0') + "_" + versionXML + ".xml";
                            }
                        }
                        else
                        {
                            // This is the default quarterly name: the optional tax-office segment,
                            // the padded quarter and the version.
                            path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_Q" + (periodInfor.Quy + periodInfor.Nam).PadLeft(6, '0') + "_" + versionXML + ".xml";
                        }
                    }
                    else if (periodInfor.KieuKy == "Y")
                    {
                        // WinSettings.KieuKy "12" is tested before any menu code. While that
                        // shared value is set, every yearly menu gets year plus TuThang/DenThang
                        // with the tax-office segment, and the menu-specific branches below are
                        // skipped.
                        if (WinSettings.KieuKy.Equals("12"))
                        {
                            path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/", "") + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("93") || periodInfor.menuID.Equals("89") || periodInfor.menuID.Equals("44") || periodInfor.menuID.Equals("42") || lstMenu.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                        {
                            // These menus use the optional DonViTinhMa and DT (empty for 93 and
                            // 89, which are not in lstMenu), followed by the year and the
                            // slash-free month bounds.
                            path = sFolder + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + "_" + DT + "_" + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/", "") + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("95"))
                        {
                            // Menu 95 puts "_L" + SoLan in place of any range. Example: SoLan "1",
                            // Nam "2022" gives "ABC_L1_2022_201.xml".
                            path = sFolder + dataFile + "_L" + periodInfor.SoLan + "_" + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("G5"))
                        {
                            path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/", "") + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("63"))
                        {
                            // The path is built in steps, because the "_CSM_" date segment is only
                            // added after the flags in dicVar have been read.
                            path = sFolder + dataFile + "_" + periodInfor.Nam;
                            bool isCSM = false;
                            string ngay = "";
                            // The two keys are read only when dicVar has at least one entry.
                            // Otherwise isCSM stays false and the name is just
                            // dataFile_Nam_version.
                            if (periodInfor.dicVar.Count > 0)
                            {
                                isCSM = Convert.ToBoolean(periodInfor.dicVar["CoSoMoiThanhLap"]);
                                ngay = (string)periodInfor.dicVar["NgayThanhLap"];
                                // Example: CoSoMoiThanhLap true and NgayThanhLap "15/03/2022" add
                                // "_CSM_15032022" before the version. When the flag is false, the
                                // date is read but not used.
                                if (isCSM)
                                    path += "_CSM_" + ngay.Replace("/", ""); ;
                            }
                            path += "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("L1"))
                        {
                            // This is the same construction as menu 63, with the optional
                            // tax-office segment added after dataFile.
                            path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam;
                            bool isCSM = false;
                            string ngay = "";
                            if (periodInfor.dicVar.Count > 0)
                            {
                                isCSM = Convert.ToBoolean(periodInfor.dicVar["CoSoMoiThanhLap"]);
                                ngay = (string)periodInfor.dicVar["NgayThanhLap"];
                                if (isCSM)
                                    path += "_CSM_" + ngay.Replace("/", ""); ;
                            }
                            path += "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("K8") || periodInfor.menuID.Equals("03") || periodInfor.menuID.Equals("N8") || periodInfor.menuID.Equals("J3") || periodInfor.menuID.Equals("Q6") || periodInfor.menuID.Equals("Q5"))
                        {
                            // These menus use day bounds (TuNgay/DenNgay) rather than month
                            // bounds, and they have no tax-office segment.
                            path = sFolder + dataFile + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionXML + ".xml";
                        }
                        else if (!("C6~C7~T5~H4~Y4".IndexOf(periodInfor.menuID) < 0))
                        {
                            path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionXML + ".xml";
                        }
                        else
                        {
                            if (periodInfor.menuID.Equals("78") || periodInfor.menuID.Equals("U9"))
                            {
                                // For 78 and U9, DonViTinhMa is always added after the day range,
                                // even when it is empty, which leaves a "__" before the version.
                                path = sFolder + dataFile + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + periodInfor.DonViTinhMa + "_" + versionXML + ".xml";
                            }
                            else if (periodInfor.menuID.Equals("53"))
                            {
                                path = sFolder + dataFile + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionXML + ".xml";
                            }
                            else if (periodInfor.menuID.Equals("83"))
                            {
                                path = sFolder + dataFile + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionXML + ".xml";
                            }
                            else if (periodInfor.menuID.Equals("E8"))
                            {
                                // E8 puts TieuMucHachToanVal directly after dataFile, then the
                                // year and the day range.
                                path = sFolder + dataFile + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionXML + ".xml";
                            }
                            else if (periodInfor.menuID.Equals("I1") || periodInfor.menuID.Equals("L9") || periodInfor.menuID.Equals("I2"))
                            {
                                // Here "_L" + LanXuatBan comes before the optional tax-office
                                // segment, followed only by the year.
                                path = sFolder + dataFile + "_L" + periodInfor.LanXuatBan + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                // This is the default yearly name: the optional tax-office
                                // segment, the year and the version.
                                path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                        }
                    }
                    else if (periodInfor.KieuKy == "D")
                    {
                        // This layout applies only when LanXuatBan, TieuMucHachToanVal and DT are
                        // all present. DT can be non-empty only for lstMenu menus with a
                        // TieuMucHachToanVal from "1" to "6". The date is day+month+year, for
                        // example "ABC_DT_L2_15032022_201.xml".
                        if (!HTKKFormater.isNullString(periodInfor.LanXuatBan) && !HTKKFormater.isNullString(periodInfor.TieuMucHachToanVal) && !HTKKFormater.isNullString(DT))
                        {
                            path = sFolder + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + "_" + DT + "_L" + periodInfor.LanXuatBan + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                        else if (HTKKFormater.isNullString(periodInfor.LanXuatBan) && !HTKKFormater.isNullString(periodInfor.TieuMucHachToanVal) && !HTKKFormater.isNullString(DT))
                            if (periodInfor.menuID.Equals("R6"))
                            {
                                path = sFolder + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + "_" + DT + "_LHD" + periodInfor.ToChucCNDNVonChuyenNhuong + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                path = sFolder + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + "_" + DT + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                        else if (periodInfor.menuID.Equals("47") || periodInfor.menuID.Equals("K7"))
                        {
                            // The CTDC flag chooses the suffix: true adds "CTDC" and false adds
                            // "LNDC". The suffix goes after the date, for example
                            // "ABC_15032022_CTDC_201.xml".
                            path = sFolder + dataFile + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + (periodInfor.CTDC ? "CTDC" : "LNDC") + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("71") || periodInfor.menuID.Equals("D4"))
                        {
                            string maTM = "";
                            // This is the daily version of the 71/D4 rule. ThuHo is included only
                            // from 2021 and only when it is not empty, and the tax-office segment
                            // is added in both year branches.
                            if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                            {
                                if (!periodInfor.ThuHo.Equals(""))
                                {
                                    maTM = "_" + periodInfor.ThuHo + "_";
                                }
                                else
                                {
                                    maTM = "_";
                                }
                                path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + maTM + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                maTM = "_";
                                path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + maTM + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                        }
                        else if (periodInfor.menuID.Equals("T6") || periodInfor.menuID.Equals("U2"))
                        {
                            // T6 and U2 add "_CN" + TieuMucHachToanVal. Example: value "2" on
                            // 15/03/2022 gives "..._CN2_15032022_201.xml".
                            path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_CN" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("Y5"))
                        {
                            // Y5 adds the slash-free TuNgay ahead of the day+month+year of the
                            // period itself, so the name carries two dates.
                            path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_CN" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                        else if (!("~O1~O2~O3~O4~O5~".IndexOf("~" + periodInfor.menuID + "~") < 0))
                        {
                            path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + (!string.IsNullOrEmpty(periodInfor.MaHSDuAnDT.Trim()) ? "_" + periodInfor.MaHSDuAnDT.Trim() : "") + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("R5"))
                        {
                            path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID == "U1" || periodInfor.menuID == "Y3")
                        {
                            // U1 and Y3 add "_NN" + TieuMucHachToanVal, then "_L" +
                            // ToChucCNDNVonChuyenNhuong, before the date.
                            path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_NN" + periodInfor.TieuMucHachToanVal + "_L" + periodInfor.ToChucCNDNVonChuyenNhuong + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                        else
                        {
                            // This is the default daily name: the optional tax-office segment,
                            // day+month+year and the version.
                            path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                    }
                    else if (periodInfor.KieuKy == "D_D")
                    {
                        // Date-range periods use only the slash-free TuNgay and DenNgay. They have
                        // no menu-specific segments.
                        path = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionXML + ".xml";
                    }
                    else
                        path = sFolder + dataFile;
                    return path;
                }

            }
            catch (Exception ex)
            {
                // The name of the current method is logged together with the exception. The
                // exception is then rethrown, so callers still see the failure and receive no
                // path.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
