/*
 * Builds the full path of the XML data file to load for one return period. It concatenates
 * sFolder, sDataFile and optional segments such as DonViTinhMa, GetNameNopTheoTinhCQT(), tmhtFile
 * and menu-specific fields with a period segment and the version without dots; the period segment
 * depends on whether KieuKy is month, quarter, year, day or day range. Most branches first form a
 * current-revision name prefixed "bs" + SoLan + "_" and use it only when isLoadSavedFile is true
 * and File.Exists finds it. Otherwise they fall back to the unprefixed name for revision "1", or
 * to the "bs" + solanStr + "_" name. solanStr is SoLan minus one unless sDataFile contains "KHBS";
 * a KHBS file also takes its version from WinSettings.ToKhaiInfo.VersionKBSXML. The result is only
 * a path, possibly empty, and any exception is logged and rethrown.
 */
using System;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Core;
using System.Reflection;
using TAX.HTKK.Utilities.Entity;
using System.IO;

namespace HTKK
{
    public partial class WinDoWorkEvent
    {

        /// <summary>
        /// sFolder is prepended as it stands, so it must end with a directory separator or its last
        /// folder name runs into the file name. sDataFile is the name stem, and a "KHBS" substring
        /// in it changes both the version and the revision fallback. isLoadSavedFile decides
        /// whether an existing current-revision file may be returned. Most paths test only
        /// File.Exists and never open the file; only the day-period branch for a fixed menu list
        /// also lists directory contents.
        /// </summary>
        public static string GetFileNameLoadKhbs(HTKKPeriodInfo periodInfor, string sDataFile, string sFolder, bool isLoadSavedFile)
        {
            // Every failure below is handled by the catch, which logs it and rethrows it. Examples
            // are Replace or Equals on a null period field, or GetFiles on a missing directory.
            try
            {
                // Starts as the period's XML version and is replaced by the KHBS version when
                // sDataFile asks for it. It is stripped of dots before any name is built.
                string versionKhai = periodInfor.VersionXML;
                // '~'-delimited menu list. Membership is tested with "~" + menuID + "~", so a code
                // matches only as a whole entry: "R9" is found, while "R" is not. Because the list
                // opens with "~~", an empty menuID also matches.
                string lstLH1nam = "~~98~92~08~40~42~44~M8~M9~K2~K3~J9~J8~J7~E2~E3~E4~E5~E6~E7~E9~D7~D8~D9~R9~R6~S1~S2~S3~S4~S5~S6~W3~S9~";
                // Second '~'-delimited menu list, tested the same way as lstLH1nam. It is read
                // only in the yearly branch, where its menus share the name shape of K8, 03, 83
                // and N8.
                string lstLHQD    ="~J3~Q7~Q5~Q6~W1~";
                // Stays empty unless the menu is in lstLH1nam and TieuMucHachToanVal is "1" to
                // "6". An empty value still leaves its surrounding underscores in names, giving
                // "__".
                string tmhtFile = "";
                // Returned unchanged when no branch assigns it, so callers can receive "". That
                // happens for yearly menu "95" and for the day-period directory search when no
                // file is listed.
                string fileSource = "";

                // The numeric revision is used only to produce solanStr. The names that look for
                // the current revision use the SoLan string as it stands.
                int solan = ConvertHelpers.ConvertToInt(periodInfor.SoLan, 0);

                // String.Contains is an ordinal, case-sensitive substring test, so "xKHBSy" counts
                // and "khbs" does not. For a KHBS file solan is not decremented.
                if (sDataFile.Contains("KHBS"))
                {
                    // For KHBS files the version comes from global settings rather than from
                    // periodInfor. The two kinds of data file can therefore carry different
                    // version segments for the same period.
                    versionKhai = WinSettings.ToKhaiInfo.VersionKBSXML;
                }
                else
                {
                    // Ordinary data files fall back to the previous revision. For example, SoLan
                    // "3" gives solan 2, so the fallback name starts "bs2_" while the
                    // current-revision check still uses "bs3_".
                    solan = solan - 1;
                }
                // solanStr feeds every later-revision fallback. For KHBS files it equals SoLan, so
                // those fallbacks name the same revision that the current-revision check names.
                string solanStr = ConvertHelpers.ConvertToString(solan);
                // Dots are removed so the version forms one name segment. For example, "2.1.0"
                // becomes "210", and a name then ends in "_210.xml".
                versionKhai = versionKhai.Replace(".", "");

                // Only lstLH1nam menus get a tmhtFile segment. All other menus keep tmhtFile
                // empty, and it is used only in the lstLH1nam, 42, 93 and 89 branches and in
                // day-period names.
                if (lstLH1nam.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                {
                    // TieuMucHachToanVal must be non-null for these menus, since Equals is called
                    // on it. Any value other than "1" to "6" leaves tmhtFile empty, so the name
                    // then shows "__" where the code would be.
                    if (periodInfor.TieuMucHachToanVal.Equals("1")) tmhtFile = "DT";
                    else if (periodInfor.TieuMucHachToanVal.Equals("2")) tmhtFile = "KTN";
                    else if (periodInfor.TieuMucHachToanVal.Equals("3")) tmhtFile = "CD";
                    else if (periodInfor.TieuMucHachToanVal.Equals("4")) tmhtFile = "KDDT";
                    else if (periodInfor.TieuMucHachToanVal.Equals("5")) tmhtFile = "KDKTN";
                    else if (periodInfor.TieuMucHachToanVal.Equals("6")) tmhtFile = "KDCD";
                }

                #region Load KHBS Thang

                // Monthly names end with Thang immediately followed by Nam. For example, Thang
                // "05" and Nam "2023" give "_052023_" before the version.
                if (periodInfor.KieuKy == "M")
                {
                    // For lstLH1nam menus the monthly path is chosen from SoLan alone. Neither
                    // File.Exists nor isLoadSavedFile is consulted, so a saved current-revision
                    // file is never preferred here.
                    if (lstLH1nam.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                    {
                        // R9 adds "_L" + LanXuatBan after tmhtFile. DonViTinhMa is added only when
                        // it is non-empty.
                        if (periodInfor.menuID == "R9")
                        {
                            if (periodInfor.SoLan == "1")
                            {
                                // Worked example with DonViTinhMa empty, tmhtFile "DT", LanXuatBan
                                // "2", Thang "05", Nam "2023" and version "210": sFolder +
                                // sDataFile + "_DT_L2_052023_210.xml".
                                fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + "_" + tmhtFile + "_L" + periodInfor.LanXuatBan + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                            }
                            else
                            {
                                // For later revisions the same name gets the "bs" + solanStr + "_"
                                // prefix. With SoLan "2" on a non-KHBS file, that prefix is
                                // "bs1_".
                                fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + "_" + tmhtFile + "_L" + periodInfor.LanXuatBan + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                            }
                        }
                        else if (periodInfor.menuID == "R6")
                        {
                            // R6 adds "_LHD" + ToChucCNDNVonChuyenNhuong in place of R9's
                            // LanXuatBan segment. The value is inserted as it stands.
                            if (periodInfor.SoLan == "1")
                            {
                                fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + "_" + tmhtFile + "_LHD" + periodInfor.ToChucCNDNVonChuyenNhuong + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                            }
                            else
                            {
                                fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + "_" + tmhtFile + "_LHD" + periodInfor.ToChucCNDNVonChuyenNhuong + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                            }
                        }
                        else
                        {
                            // The remaining lstLH1nam menus have neither an "_L" nor an "_LHD"
                            // segment. Example: sDataFile + "_KTN_052023_210.xml" when
                            // TieuMucHachToanVal is "2".
                            if (periodInfor.SoLan == "1")
                            {
                                fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + "_" + tmhtFile + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                            }
                            else
                            {
                                fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + "_" + tmhtFile + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                            }
                        }
                    }
                    else
                    {
                        // Every other monthly menu first builds the current-revision name with
                        // "bs" + SoLan + "_". It then picks between that name and a fallback of
                        // the same shape.
                        string fileCheck = "";

                        // For 01 and I5 the name never carries the GetNameNopTheoTinhCQT segment.
                        // From 2021 it carries TieuMucHachToanVal instead.
                        if (periodInfor.menuID.Equals("01") || periodInfor.menuID.Equals("I5"))
                        {
                            // Nam is converted to an int and compared with 2021. "2021" takes the
                            // TieuMucHachToanVal shape, and "2020" takes the shorter shape without
                            // it.
                            if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                            {
                                fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                            }
                            else
                            {
                                fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                            }
                        }
                        else if (periodInfor.menuID.Equals("D1") || WinSettings.MenuID.Equals("Z5"))
                        {
                            // GetNameNopTheoTinhCQT() is called twice per name: once to test for
                            // emptiness and once for the text. The "_" + value segment appears
                            // only when the first call returns non-empty.
                            fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("02") || periodInfor.menuID.Equals("D2"))
                        {
                            // From 2021, 02 and D2 add the GetNameNopTheoTinhCQT segment and
                            // MaHSDuAnDT. Before 2021 they have neither, unlike the generic
                            // monthly shape, which always tries the province call.
                            if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                            {
                                fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.MaHSDuAnDT + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                            }
                            else
                            {
                                fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                            }
                        }
                        else if (periodInfor.menuID.Equals("71") || periodInfor.menuID.Equals("D4"))
                        {
                            // The ThuHo segment needs both Nam of at least 2021 and a non-empty
                            // ThuHo. ThuHo must be non-null because Equals is called on it.
                            // Otherwise only the GetNameNopTheoTinhCQT segment is kept.
                            if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021 && !periodInfor.ThuHo.Equals(""))
                            {
                                fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.ThuHo + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                            }
                            else
                            {
                                fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                            }
                        }
                        else if (periodInfor.menuID.Equals("R5"))
                        {
                            fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                        }
                        else
                        {
                            fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                        }

                        // SoLan is compared as text, so only exactly "1" counts as the first
                        // revision. A value such as "01" takes the later-revision path.
                        if (periodInfor.SoLan == "1")
                        {
                            // File.Exists runs first, so the disk is checked even when
                            // isLoadSavedFile is false. Its result is then ignored and the
                            // fallback is used.
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                // A saved file for this revision takes priority over every
                                // fallback below.
                                fileSource = fileCheck;

                            }
                            else
                            {
                                // Each fallback repeats the shape of the fileCheck built above but
                                // drops the "bs" prefix. Tests on menu and year must stay aligned
                                // with those above, or check and fallback will name different
                                // files.
                                if (periodInfor.menuID.Equals("01") || periodInfor.menuID.Equals("I5"))
                                {
                                    if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                                    {
                                        // Example for Nam "2023", TieuMucHachToanVal "1", Thang
                                        // "05" and version "210": sFolder + sDataFile +
                                        // "_1_052023_210.xml".
                                        fileSource = sFolder + sDataFile + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                    else
                                    {
                                        fileSource = sFolder + sDataFile + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                }
                                else if (periodInfor.menuID.Equals("D1") || WinSettings.MenuID.Equals("Z5"))
                                {
                                    // D1 and Z5 add TieuMucHachToanVal in every year, with no 2021
                                    // split.
                                    fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }
                                else if (periodInfor.menuID.Equals("02") || periodInfor.menuID.Equals("D2"))
                                {
                                    if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                                    {
                                        // From 2021 the name also has MaHSDuAnDT, which is
                                        // inserted even when empty and then leaves "__" before the
                                        // month.
                                        fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.MaHSDuAnDT + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                    else
                                    {
                                        fileSource = sFolder + sDataFile + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                }
                                else if (periodInfor.menuID.Equals("71") || periodInfor.menuID.Equals("D4"))
                                {
                                    // As in the check name, ThuHo is used only from 2021 and only
                                    // when non-empty.
                                    if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021 && !periodInfor.ThuHo.Equals(""))
                                    {
                                        fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.ThuHo + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                    else
                                    {
                                        fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                }
                                else if (periodInfor.menuID.Equals("R5"))
                                {
                                    // This fallback has the same segments as the R5 check name,
                                    // without the "bs" + SoLan + "_" prefix.
                                    fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }
                                else
                                {
                                    // Generic first-revision monthly fallback.
                                    fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }
                            }
                        }
                        else
                        {
                            // Worked example for later revisions. With SoLan "2" on a non-KHBS
                            // file, "bs2_…" is returned when it exists and isLoadSavedFile is
                            // true; otherwise "bs1_…" is returned. For a KHBS file both names are
                            // "bs2_…".
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;

                            }
                            else
                            {
                                // The later-revision fallbacks mirror the first-revision ones,
                                // with "bs" + solanStr + "_" in front of sDataFile.
                                if (periodInfor.menuID.Equals("01") || periodInfor.menuID.Equals("I5"))
                                {
                                    if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                                    {
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                    else
                                    {
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                }
                                else if (periodInfor.menuID.Equals("D1")|| WinSettings.MenuID.Equals("Z5"))
                                {
                                    fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT())? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }
                                else if (periodInfor.menuID.Equals("02") || periodInfor.menuID.Equals("D2"))
                                {
                                    if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                                    {
                                        // From 2021 this name includes both the
                                        // GetNameNopTheoTinhCQT segment and MaHSDuAnDT.
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.MaHSDuAnDT + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                    else
                                    {
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                }
                                else if (periodInfor.menuID.Equals("71") || periodInfor.menuID.Equals("D4"))
                                {
                                    if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021 && !periodInfor.ThuHo.Equals(""))
                                    {
                                        // This name gets the ThuHo segment under the same year and
                                        // non-empty rule as the check name.
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.ThuHo + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                    else
                                    {
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }

                                    
                                }
                                else if (periodInfor.menuID.Equals("R5"))
                                {
                                    // R5 later-revision fallback, with TieuMucHachToanVal after
                                    // the GetNameNopTheoTinhCQT segment.
                                    fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }
                                else
                                {
                                    // Generic later-revision monthly fallback.
                                    fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }
                            }
                        }

                    }
                }
                #endregion

                #region Load KHBS Quy

                else if (periodInfor.KieuKy == "Q")
                {
                    // The quarterly path branches first on whether both TuThang and DenThang are
                    // filled according to HTKKFormater.isNullString. Only when both are filled do
                    // those two values appear in the name.
                    if (!HTKKFormater.isNullString(periodInfor.TuThang) && !HTKKFormater.isNullString(periodInfor.DenThang))
                    {
                        // Menu 42 is named explicitly and is also in lstLH1nam; both take this
                        // tmhtFile shape.
                        if (periodInfor.menuID.Equals("42") ||lstLH1nam.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                        {
                            // Worked example: Quy "2", Nam "2023", TuThang "04/2023", DenThang
                            // "06/2023", tmhtFile "DT", SoLan "1", version "210". The result is
                            // "bs1_" + sDataFile + "_DT_Q022023_042023_062023_210.xml".
                            string fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + "_" + tmhtFile + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/","") + "_" + versionKhai + ".xml";

                            if (periodInfor.SoLan == "1")
                            {
                                if (File.Exists(fileCheck) && isLoadSavedFile)
                                {
                                    fileSource = fileCheck;
                                }
                                else
                                {
                                    // First-revision fallback: the same name without the "bs1_"
                                    // prefix.
                                    fileSource = sFolder + sDataFile + "_" + tmhtFile + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/", "") + "_" + versionKhai + ".xml";
                                }
                            }
                            else
                            {
                                if (File.Exists(fileCheck) && isLoadSavedFile)
                                {
                                    fileSource = fileCheck;
                                }
                                else
                                {
                                    // Later-revision fallback, with the solanStr prefix in front
                                    // of the same name.
                                    fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + "_" + tmhtFile + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/", "") + "_" + versionKhai + ".xml";
                                }
                            }
                        }

                        else   if (periodInfor.menuID.Equals("A4") || periodInfor.menuID.Equals("99") || periodInfor.menuID.Equals("H6"))
                        {
                            string fileCheck = "";
                            // MaHSDuAnDT must be non-null here. An empty value drops its segment,
                            // and a set value goes right after sDataFile.
                            if (periodInfor.MaHSDuAnDT.Equals(""))
                            {
                                fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + "_Q0" + periodInfor.TuThang.Replace("/", "") + "_0" + periodInfor.DenThang.Replace("/","") + "_" + versionKhai + ".xml";
                            }
                            else
                            {
                                fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + "_" + periodInfor.MaHSDuAnDT + "_Q0" + periodInfor.TuThang.Replace("/", "") + "_0" + periodInfor.DenThang.Replace("/", "") + "_" + versionKhai + ".xml";
                            }

                            if (periodInfor.SoLan == "1")
                            {
                                if (File.Exists(fileCheck) && isLoadSavedFile)
                                {
                                    fileSource = fileCheck;
                                }
                                else
                                {
                                    if (periodInfor.MaHSDuAnDT.Equals(""))
                                    {
                                        // First-revision fallback without MaHSDuAnDT, matching the
                                        // empty-MaHSDuAnDT check name.
                                        fileSource = sFolder + sDataFile + "_Q0" + periodInfor.TuThang.Replace("/", "") +  "_0" + periodInfor.DenThang.Replace("/", "") + "_" + versionKhai + ".xml";
                                    }
                                    else
                                    {
                                        // First-revision fallback with MaHSDuAnDT, matching the
                                        // check name that includes it.
                                        fileSource = sFolder + sDataFile + "_" + periodInfor.MaHSDuAnDT + "_Q0" + periodInfor.TuThang.Replace("/", "") +  "_0" + periodInfor.DenThang.Replace("/", "") + "_" + versionKhai + ".xml";
                                    }
                                }

                            }
                            else
                            {
                                if (File.Exists(fileCheck) && isLoadSavedFile)
                                {
                                    fileSource = fileCheck;
                                }
                                else
                                {
                                    // The later-revision fallback has no MaHSDuAnDT segment,
                                    // whether or not MaHSDuAnDT is set.
                                    fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + "_Q0" + periodInfor.TuThang.Replace("/", "") + "_0" + periodInfor.DenThang.Replace("/", "") + "_" + versionKhai + ".xml";
                                }
                            }
                        }
                        else
                        {
                            // Menu 35 at revision "1" is handled before the general first-revision
                            // case. Its "bs1_" name is tried whether or not isLoadSavedFile is
                            // set.
                            if (periodInfor.SoLan == "1" && periodInfor.menuID == "35")
                            {
                                // Unlike the other quarterly menus, this name has no
                                // GetNameNopTheoTinhCQT segment.
                                fileSource = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/", "") + "_" + versionKhai + ".xml";
                                // The first-revision file is used only when the "bs1_" file is
                                // missing.
                                if (!File.Exists(fileSource))
                                {
                                    fileSource = sFolder + sDataFile + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_"  + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/","") + "_" + versionKhai + ".xml";
                                }
                            }
                            else if (periodInfor.SoLan == "1") 
                            {
                                // Other quarterly menus at revision "1" get the
                                // GetNameNopTheoTinhCQT segment before the quarter and month
                                // range.
                                string fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/","") + "_" + versionKhai + ".xml";

                                if (File.Exists(fileCheck) && isLoadSavedFile)
                                {
                                    fileSource = fileCheck;

                                }
                                else
                                {
                                    // Same name as the check, without the "bs1_" prefix.
                                    fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/", "") + "_" + versionKhai + ".xml";
                                }
                            }
                            else
                            {
                                // Later revisions, including menu 35, share this shape. The check
                                // name uses the SoLan text and the fallback uses solanStr.
                                string fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/", "") + "_" + versionKhai + ".xml";
                                if (File.Exists(fileCheck) && isLoadSavedFile)
                                {
                                    fileSource = fileCheck;

                                }
                                else
                                {
                                    // Example for SoLan "3" on a non-KHBS file: this fallback
                                    // starts "bs2_", while the check above starts "bs3_".
                                    fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/","") + "_" + versionKhai + ".xml";
                                }
                            }
                        }
                    }
                    else if (lstLH1nam.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                    {
                        string fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + "_" + tmhtFile + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";

                        // Revision "1" falls back to the unprefixed name, and later revisions fall
                        // back to the solanStr prefix.
                        if (periodInfor.SoLan == "1")
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;
                            }
                            else
                            {
                                fileSource = sFolder + sDataFile + "_" + tmhtFile + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                            }
                        }
                        else
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;
                            }
                            else
                            {
                                fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + "_" + tmhtFile + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                            }
                        }
                    }
                    else if (periodInfor.menuID == "30")
                    {
                        string fileCheck = fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionKhai + ".xml";


                        // As in the other branches, SoLan "1" falls back to the plain name and
                        // later revisions to the "bs{solanStr}_" name.
                        if (periodInfor.SoLan == "1")
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;
                            }
                            else
                            {
                                fileSource = sFolder + sDataFile + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionKhai + ".xml";

                            }
                        }
                        else
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;
                            }
                            else
                            {
                                fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/","") + "_" + versionKhai + ".xml";
                            }
                        }
                    }
                    else if (periodInfor.menuID == "01" || periodInfor.menuID == "I5")
                    {
                        // For quarterly 01 and I5, names from 2021 carry TieuMucHachToanVal before
                        // the quarter. Earlier years carry only the quarter.
                        string fileCheck = "";
                        if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                        {
                            // Example for Nam "2023", Quy "1" and TieuMucHachToanVal "1": "bs1_" +
                            // sDataFile + "_1_Q012023_210.xml" at SoLan "1".
                            fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + "_" + periodInfor.TieuMucHachToanVal + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                        }
                        else
                        {
                            fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                        }

                        if (periodInfor.SoLan == "1")
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;
                            }
                            else
                            {
                                if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                                {
                                    // Like fileCheck and the later-revision fallback, the
                                    // revision-1 fallback has no province segment.
                                    fileSource = sFolder + sDataFile + "_" + periodInfor.TieuMucHachToanVal + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }
                                else
                                {
                                    fileSource = sFolder + sDataFile + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }
                            }

                        }
                        else
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;
                            }
                            else
                            {
                                if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                                {
                                    // Later-revision fallback of the 2021 shape, with the solanStr
                                    // prefix.
                                    fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + "_" + periodInfor.TieuMucHachToanVal + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }
                                else
                                {
                                    fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }
                            }

                        }
                    }
                    else if (periodInfor.menuID == "D1" || WinSettings.MenuID.Equals("Z5"))
                    {
                        string fileCheck = "";
                        

                        // The D1 and Z5 quarterly name puts the optional GetNameNopTheoTinhCQT
                        // segment and then TieuMucHachToanVal before the quarter, in every year.
                        fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TieuMucHachToanVal + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                        if (periodInfor.SoLan == "1")
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;
                            }
                            else
                            {
                                // First-revision fallback of the same shape, without the prefix.
                                fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TieuMucHachToanVal + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                            }

                        }
                        else
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;
                            }
                            else
                            {
                                // Later-revision fallback of the same shape, with the "bs" +
                                // solanStr + "_" prefix.
                                fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TieuMucHachToanVal + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                            }

                        }
                    }
                    else if (periodInfor.menuID == "02" || periodInfor.menuID == "D2")
                    {
                        string fileCheck = "";
                        // 02/D2 add the province and MaHSDuAnDT from 2021 only. Before 2021
                        // neither fileCheck nor the fallbacks have a province segment.
                        if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                        {
                            fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.MaHSDuAnDT + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                        }
                        else
                        {
                            fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                        }


                        if (periodInfor.SoLan == "1")
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;
                            }
                            else
                            {
                                if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                                {
                                    // The 2021 shape with an empty MaHSDuAnDT still yields "__"
                                    // before "Q0".
                                    fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.MaHSDuAnDT + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }
                                else
                                {
                                    fileSource = sFolder + sDataFile + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }
                            }
                        }
                        else
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;

                            }
                            else
                            {
                                if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                                {
                                    // Later-revision 2021 shape; the solanStr prefix differs from
                                    // the check name only for non-KHBS files.
                                    fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.MaHSDuAnDT + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }
                                else
                                {
                                    fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }
                            }

                        }
                    }
                    else if (periodInfor.menuID == "71" || periodInfor.menuID == "D4")
                    {
                        // For quarterly 71 and D4, the ThuHo segment again needs Nam of at least
                        // 2021 and a non-empty, non-null ThuHo.
                        string fileCheck = "";
                        
                        if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021 && !periodInfor.ThuHo.Equals(""))
                        {
                            // Example for ThuHo "X", Quy "3", Nam "2023" and an empty
                            // GetNameNopTheoTinhCQT(): "bs1_" + sDataFile + "_X_Q032023_210.xml".
                            fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.ThuHo + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                        }
                        else
                        {
                            fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                        }

                        if (periodInfor.SoLan == "1")
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;
                            }
                            else
                            {
                                // The fallback repeats the check's condition, so the check and the
                                // fallback agree on whether ThuHo appears.
                                if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021 && !periodInfor.ThuHo.Equals(""))
                                {
                                    fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.ThuHo + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }
                                else
                                {
                                    fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }
                                
                            }

                        }
                        else
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;
                            }
                            else
                            {
                                // The later-revision fallback uses the same ThuHo rule with the
                                // solanStr prefix.
                                if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021 && !periodInfor.ThuHo.Equals(""))
                                {
                                    fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.ThuHo + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }
                                else
                                {
                                    fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }

                            }
                        }
                    }
                    else
                    {

                        // Default quarterly shape: optional GetNameNopTheoTinhCQT segment, then
                        // "_Q0" + Quy + Nam.
                        string fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";


                        if (periodInfor.SoLan == "1")
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;
                            }
                            else
                            {
                                // First-revision fallback of the default quarterly shape.
                                fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                            }

                        }
                        else
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;
                            }
                            else
                            {
                                // Later-revision fallback of the default quarterly shape.
                                fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionKhai + ".xml";
                            }

                        }
                    }
                }
                #endregion

                #region Load KHBS Nam

                else if (periodInfor.KieuKy == "Y")
                {
                    // The yearly path first tests the global WinSettings.KieuKy, not periodInfor.
                    // When it is "12" or "35", this shape wins over every menu test below. TuThang
                    // and DenThang must then be non-null for Replace.
                    if (WinSettings.KieuKy.Equals("12") || WinSettings.KieuKy.Equals("35"))
                    {
                        // Example for Nam "2023", TuThang "01/2023" and DenThang "12/2023": "bs1_"
                        // + sDataFile + "_2023_012023_122023_210.xml" when GetNameNopTheoTinhCQT()
                        // is empty.
                        string fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/","") + "_" + versionKhai + ".xml";

                        if (periodInfor.SoLan == "1")
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;
                            }
                            else
                            {
                                fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/", "") + "_" + versionKhai + ".xml";
                            }
                        }
                        else
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;

                            }
                            else
                            {
                                fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/", "") + "_" + versionKhai + ".xml";
                            }
                        }
                    }
                    else if (periodInfor.menuID.Equals("93") || periodInfor.menuID.Equals("89") || periodInfor.menuID.Equals("44") || periodInfor.menuID.Equals("42") || lstLH1nam.IndexOf("~" + periodInfor.menuID + "~")>=0)
                    {
                        // fileCheck and both fallbacks add the province segment after
                        // DonViTinhMa.
                        string fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_"+ tmhtFile + "_" + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/","") + "_" + versionKhai + ".xml";

                        // Menus 93 and 89 are not in lstLH1nam, so tmhtFile is empty for them and
                        // their names read "__" + Nam. Menus 42 and 44 get a tmhtFile code.
                        if (periodInfor.SoLan == "1")
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;
                            }
                            else
                            {
                                fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + tmhtFile + "_" + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/", "") + "_" + versionKhai + ".xml";
                            }
                        }
                        else
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;

                            }
                            else
                            {
                                fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + tmhtFile + "_" + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "") + "_" + periodInfor.DenThang.Replace("/", "") + "_" + versionKhai + ".xml";
                            }
                        }
                    }
                    else if (periodInfor.menuID.Equals("63"))
                    {
                        // Menus 63 and L1 build the current-revision name once and derive the
                        // fallback by text replacement, not by rebuilding it.
                        fileSource = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + "_" + periodInfor.Nam;
                        bool CoSoMoiThanhLap = false;
                        string NgayThanhLap = "";
                        // When dicVar has any entry, both "CoSoMoiThanhLap" and "NgayThanhLap" are
                        // read, so both keys must be present. NgayThanhLap must hold a string.
                        if (periodInfor.dicVar.Count > 0)
                        {
                            CoSoMoiThanhLap = Convert.ToBoolean(periodInfor.dicVar["CoSoMoiThanhLap"]);
                            NgayThanhLap = (string)(periodInfor.dicVar["NgayThanhLap"]);
                            // Example: CoSoMoiThanhLap true and NgayThanhLap "01/03/2023" append
                            // "_CSM_01032023" before the version.
                            if (CoSoMoiThanhLap) fileSource = fileSource + "_CSM_" + NgayThanhLap.Replace("/", "");
                        }
                        fileSource = fileSource + "_" + versionKhai + ".xml";
                        if (periodInfor.SoLan == "1")
                        {
                            // Revision "1" removes the "bs1_" prefix when the file is missing or
                            // saved files are not to be loaded. Replace removes every occurrence
                            // in the whole path, so sFolder and sDataFile must not contain that
                            // text.
                            if (!File.Exists(fileSource) || !isLoadSavedFile)
                            {
                                fileSource = fileSource.Replace("bs" + periodInfor.SoLan + "_", "");
                            }
                        }
                        else
                        {
                            if (!File.Exists(fileSource) || !isLoadSavedFile)
                            {
                                // Example: SoLan "2" on a non-KHBS file turns "bs2_" + sDataFile +
                                // "_2023_210.xml" into "bs1_" + sDataFile + "_2023_210.xml". For a
                                // KHBS file the text is unchanged.
                                fileSource = fileSource.Replace("bs" + periodInfor.SoLan + "_", "bs" + solanStr + "_");
                            }
                        }
                    }
                    else if (periodInfor.menuID.Equals("L1"))
                    {
                        // L1 differs from 63 only by the optional GetNameNopTheoTinhCQT segment
                        // after sDataFile. The "_CSM_" suffix and the replacement work the same
                        // way.
                        fileSource = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam;
                        bool CoSoMoiThanhLap = false;
                        string NgayThanhLap = "";
                        if (periodInfor.dicVar.Count > 0)
                        {
                            CoSoMoiThanhLap = Convert.ToBoolean(periodInfor.dicVar["CoSoMoiThanhLap"]);
                            NgayThanhLap = (string)(periodInfor.dicVar["NgayThanhLap"]);
                            if (CoSoMoiThanhLap) fileSource = fileSource + "_CSM_" + NgayThanhLap.Replace("/", "");
                        }
                        fileSource = fileSource + "_" + versionKhai + ".xml";
                        if (periodInfor.SoLan == "1")
                        {
                            if (!File.Exists(fileSource) || !isLoadSavedFile)
                            {
                                fileSource = fileSource.Replace("bs" + periodInfor.SoLan + "_", "");
                            }
                        }
                        else
                        {
                            if (!File.Exists(fileSource) || !isLoadSavedFile)
                            {
                                // Later-revision fallback by replacing the SoLan prefix with the
                                // solanStr prefix, for example "bs3_" becoming "bs2_".
                                fileSource = fileSource.Replace("bs" + periodInfor.SoLan + "_", "bs" + solanStr + "_");
                            }
                        }
                    }
                    else if (!periodInfor.menuID.Equals("95"))
                    {
                        string fileCheck = "";
                        // The yearly check name has four shapes: a TuNgay–DenNgay range for K8,
                        // 03, 83, N8 and lstLHQD menus; TieuMucHachToanVal plus the range for E8;
                        // "_L" + LanXuatBan for I1, L9 and I2; or Nam only.
                        if (periodInfor.menuID.Equals("K8") || periodInfor.menuID.Equals("03") || periodInfor.menuID.Equals("83") || periodInfor.menuID.Equals("N8") || lstLHQD.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                        {
                            fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionKhai + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("E8"))
                        {
                            fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionKhai + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("I1") || periodInfor.menuID.Equals("L9") || periodInfor.menuID.Equals("I2"))
                        {
                            // Here "_L" + LanXuatBan comes before the GetNameNopTheoTinhCQT
                            // segment, the reverse of the order used by R9 and day names.
                            fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + "_L" + periodInfor.LanXuatBan + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam + "_" + versionKhai + ".xml";
                        }
                        else
                        {
                            // Default yearly check: optional GetNameNopTheoTinhCQT segment and
                            // Nam, with no date range.
                            fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam + "_" + versionKhai + ".xml";                            
                        }

                        if (periodInfor.SoLan == "1")
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;
                            }
                            else
                            {
                                // The fallback is chosen by the global WinSettings.MenuID through
                                // String.Contains on a comma-separated list. This is a substring
                                // test: "K9" is found, and so is any fragment of the list, such as
                                // "K".
                                if (! "30,I5,K9,K1,M7,K6,K8,73,55,71,31,P2".Contains(WinSettings.MenuID))
                                {
                                    if (periodInfor.menuID.Equals("K8") || periodInfor.menuID.Equals("03") || periodInfor.menuID.Equals("83") || periodInfor.menuID.Equals("N8") || lstLHQD.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                                    {
                                        fileSource = sFolder + sDataFile + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionKhai + ".xml";
                                    }
                                    else if (periodInfor.menuID.Equals("E8"))
                                    {
                                        fileSource = sFolder + sDataFile + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionKhai + ".xml";
                                    }
                                    else if (periodInfor.menuID.Equals("I1") || periodInfor.menuID.Equals("L9") || periodInfor.menuID.Equals("I2"))
                                    {
                                        fileSource = sFolder + sDataFile + "_L" + periodInfor.LanXuatBan + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                    else if (!"30,I5,K9,K1,M7,K6,K8,73,55,71,31,P2".Contains(WinSettings.MenuID))
                                    {
                                        fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                }
                                else
                                {
                                    // When the global menu is in the list, periodInfor.menuID "55"
                                    // gets a bare Nam name. Every other menu gets the
                                    // GetNameNopTheoTinhCQT segment and the TuNgay–DenNgay range,
                                    // even if its check name had a different shape.
                                    if (periodInfor.menuID.Equals("55"))
                                    {
                                        fileSource = sFolder + sDataFile + "_" + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                    else
                                    {
                                        fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionKhai + ".xml";
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (File.Exists(fileCheck) && isLoadSavedFile)
                            {
                                fileSource = fileCheck;
                            }
                            else
                            {
                                if (!"30,I5,K9,K1,M7,K6,K8,73,55,71,31,P2".Contains(WinSettings.MenuID))
                                {
                                    // Menu 83 is matched here before the K8 group below, which
                                    // would build the same name for it.
                                    if (periodInfor.menuID.Equals("83"))
                                    {
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionKhai + ".xml";

                                    }
                                    else if (periodInfor.menuID.Equals("E8"))
                                    {
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionKhai + ".xml";
                                    }
                                    else if (periodInfor.menuID.Equals("K8") || periodInfor.menuID.Equals("03") || periodInfor.menuID.Equals("83") || periodInfor.menuID.Equals("N8") || lstLHQD.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                                    {
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionKhai + ".xml";
                                    }
                                    else if (periodInfor.menuID.Equals("I1") || periodInfor.menuID.Equals("L9") || periodInfor.menuID.Equals("I2"))
                                    {
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + "_L" + periodInfor.LanXuatBan + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                    else
                                    {
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                }
                                else
                                {
                                    // Later-revision counterpart of the "55" case: Nam only, with
                                    // the solanStr prefix.
                                    if (periodInfor.menuID.Equals("55"))
                                    {
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + "_" + periodInfor.Nam + "_" + versionKhai + ".xml";

                                    }
                                    else
                                    {
                                        // Later-revision listed-menu fallback with the
                                        // GetNameNopTheoTinhCQT segment and the TuNgay–DenNgay
                                        // range.
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionKhai + ".xml";
                                    }
                                    
                                }
                            }
                        }
                    }
                }
                #endregion

                #region Load KHBS Ngày

                else if (periodInfor.KieuKy == "D")
                {
                    // Day periods for a fixed menu set reuse the nearest earlier saved file by
                    // date. "U8~".Contains(menuID) is a substring test, so both "U8" and "U"
                    // match.
                    if (periodInfor.menuID.Equals("G4") || periodInfor.menuID.Equals("N5") || periodInfor.menuID.Equals("H5") || periodInfor.menuID.Equals("O7") || periodInfor.menuID.Equals("P5") || periodInfor.menuID.Equals("U6") || "U8~".Contains(periodInfor.menuID))
                    {
                        // Unlike other branches, this check uses the prefix "bs_" with no revision
                        // number. The date is Ngay + Thang + Nam; for example, "15", "03" and
                        // "2023" give "15032023".
                        string fileCheck = sFolder + "bs_" + sDataFile + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                        if (File.Exists(fileCheck) && isLoadSavedFile)
                        {
                            fileSource = fileCheck;
                        }
                        else
                        {
                            bool flag = true;
                            // The search runs in HTKKConfig.DATAFILES plus the taxpayer's mst
                            // folder, not in sFolder. If that directory does not exist, GetFiles
                            // throws and the catch rethrows the error.
                            DirectoryInfo directoryfileInfo = new DirectoryInfo(HTKKConfig.DATAFILES + "\\" + WinSettings.HTKKHeaderInfo.mst);
                            FileInfo[] hoSoList_temp = directoryfileInfo.GetFiles("bs_" + sDataFile + "*.xml");
                            // The loop only detects whether any "bs_" file exists. The flag ends
                            // false after the first match.
                            foreach (FileInfo fileInfo in hoSoList_temp)
                            {
                                flag = false;
                                break;
                            }
                            if (flag)
                            {
                                // Without "bs_" files, the last entry GetFiles returns for
                                // sDataFile + "*.xml" is taken, since each iteration overwrites
                                // fileSource. With no match, fileSource stays "".
                                hoSoList_temp = directoryfileInfo.GetFiles(sDataFile + "*.xml");
                                foreach (FileInfo fileInfo in hoSoList_temp)
                                {
                                    fileSource = fileInfo.FullName;
                                }
                            }
                            else
                            {
                                string day = "";

                                // The target date is built as yyyyMMdd, for example "2023" + "03"
                                // + "20" = "20230320", so it compares numerically with dates taken
                                // from file names.
                                string ngayFile1 = periodInfor.Nam + periodInfor.Thang + periodInfor.Ngay;

                                hoSoList_temp = directoryfileInfo.GetFiles("bs_" + sDataFile + "*.xml");
                                double currday = 0;
                                foreach (FileInfo fileInfo in hoSoList_temp)
                                {
                                    string name = fileInfo.Name;
                                    string ngayFile2 = "";
                                    // Only names that split into exactly six '_' parts, with an
                                    // eight-character fifth part, yield a file date.
                                    string[] arr = name.Split('_');
                                    if (arr.Length == 6)
                                    {
                                        if (arr[4].Length == 8)
                                        {
                                            // The fifth part is read as ddMMyyyy and reordered to
                                            // yyyyMMdd; for example, "15032023" becomes
                                            // "20230315".
                                            ngayFile2 = arr[4].Substring(4, 4) + arr[4].Substring(2, 2) + arr[4].Substring(0, 2);
                                        }
                                    }
                                    // The code keeps the latest file date strictly before the
                                    // target. With target 20230320 and files dated 20230315 and
                                    // 20230318, the second wins. A file dated 20230320 itself is
                                    // skipped.
                                    if(ConvertHelpers.ConvertToDouble(ngayFile1) > ConvertHelpers.ConvertToDouble(ngayFile2))
                                    {
                                        if (currday < ConvertHelpers.ConvertToDouble(ngayFile2))
                                        {
                                            currday = ConvertHelpers.ConvertToDouble(ngayFile2);
                                            fileSource = fileInfo.FullName;
                                        }
                                    }
                                    
                                }
                            }                           

                        }
                    }
                    else
                    {
                        // Other day-period names take one of three shapes, chosen by whether
                        // HTKKFormater.isNullString reports LanXuatBan, TieuMucHachToanVal and
                        // tmhtFile as filled. tmhtFile is set only for lstLH1nam menus.
                        if (!HTKKFormater.isNullString(periodInfor.LanXuatBan) && !HTKKFormater.isNullString(periodInfor.TieuMucHachToanVal) && !HTKKFormater.isNullString(tmhtFile))
                        {
                            // Order of segments: DonViTinhMa, the GetNameNopTheoTinhCQT segment,
                            // tmhtFile, "_L" + LanXuatBan, then Ngay + Thang + Nam and the
                            // version.
                            string fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + tmhtFile + "_L" + periodInfor.LanXuatBan + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";

                            if (periodInfor.SoLan == "1")
                            {
                                if (File.Exists(fileCheck) && isLoadSavedFile)
                                {
                                    fileSource = fileCheck;
                                }
                                else
                                {
                                    // First-revision fallback of the same shape, without the "bs"
                                    // prefix.
                                    fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + tmhtFile + "_L" + periodInfor.LanXuatBan + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }
                            }
                            else
                            {
                                if (File.Exists(fileCheck) && isLoadSavedFile)
                                {
                                    fileSource = fileCheck;
                                }
                                else
                                {
                                    // Later-revision fallback of the same shape, with the solanStr
                                    // prefix.
                                    fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + tmhtFile + "_L" + periodInfor.LanXuatBan + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                }
                            }
                        }
                        else if (HTKKFormater.isNullString(periodInfor.LanXuatBan) && !HTKKFormater.isNullString(periodInfor.TieuMucHachToanVal) && !HTKKFormater.isNullString(tmhtFile))
                        {
                            // Without LanXuatBan, R6 uses "_LHD" + ToChucCNDNVonChuyenNhuong where
                            // the other menus have nothing.
                            if (periodInfor.menuID.Equals("R6"))
                            {
                                string fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + tmhtFile + "_LHD" + periodInfor.ToChucCNDNVonChuyenNhuong + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";

                                if (periodInfor.SoLan == "1")
                                {
                                    if (File.Exists(fileCheck) && isLoadSavedFile)
                                    {
                                        fileSource = fileCheck;
                                    }
                                    else
                                    {
                                        // R6 first-revision fallback with the "_LHD" segment and
                                        // no prefix.
                                        fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + tmhtFile + "_LHD" + periodInfor.ToChucCNDNVonChuyenNhuong + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                }
                                else
                                {
                                    if (File.Exists(fileCheck) && isLoadSavedFile)
                                    {
                                        fileSource = fileCheck;
                                    }
                                    else
                                    {
                                        // R6 later-revision fallback with the "_LHD" segment and
                                        // the solanStr prefix.
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + tmhtFile + "_LHD" + periodInfor.ToChucCNDNVonChuyenNhuong + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                }
                            }
                            else 
                            {
                                // Other menus in this case name the file with tmhtFile and the
                                // date only.
                                string fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + tmhtFile + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";

                                if (periodInfor.SoLan == "1")
                                {
                                    if (File.Exists(fileCheck) && isLoadSavedFile)
                                    {
                                        fileSource = fileCheck;
                                    }
                                    else
                                    {
                                        // First-revision fallback of the tmhtFile-and-date shape.
                                        fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + tmhtFile + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                }
                                else
                                {
                                    if (File.Exists(fileCheck) && isLoadSavedFile)
                                    {
                                        fileSource = fileCheck;
                                    }
                                    else
                                    {
                                        // Later-revision fallback of the tmhtFile-and-date shape.
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + tmhtFile + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                }
                            }
                        }
                        else
                        {

                            // Generic day check name, which is replaced below for 47, K7 and R5.
                            // Other menus with special fallbacks, such as T6, U2, Y5, 71 and D4,
                            // still check this generic name.
                            string fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";

                            if (periodInfor.menuID.Equals("47") || periodInfor.menuID.Equals("K7"))
                            {
                                // 47 and K7 drop the GetNameNopTheoTinhCQT segment. They put
                                // "CTDC" or "LNDC", chosen by the periodInfor.CTDC flag, after the
                                // date.
                                fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + (periodInfor.CTDC ? "CTDC" : "LNDC") + "_" + versionKhai + ".xml";
                            }

                            if (periodInfor.menuID.Equals("R5"))
                            {
                                // R5 inserts TieuMucHachToanVal after the GetNameNopTheoTinhCQT
                                // segment, as in its monthly name.
                                fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                            }

                            if (periodInfor.SoLan == "1")
                            {
                                if (File.Exists(fileCheck) && isLoadSavedFile)
                                {
                                    fileSource = fileCheck;
                                }
                                else
                                {
                                    if (periodInfor.menuID.Equals("47") || periodInfor.menuID.Equals("K7"))
                                    {
                                        // Fallback with the CTDC or LNDC suffix, matching the 47
                                        // and K7 check name without the prefix.
                                        fileSource = sFolder + sDataFile + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + (periodInfor.CTDC ? "CTDC" : "LNDC") + "_" + versionKhai + ".xml";
                                    }
                                    else if (periodInfor.menuID.Equals("71") || periodInfor.menuID.Equals("D4"))
                                    {
                                        // The ThuHo rule matches the monthly and quarterly one:
                                        // Nam of at least 2021 and a non-empty ThuHo.
                                        if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021 && !periodInfor.ThuHo.Equals(""))
                                        {
                                            fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.ThuHo + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                        }
                                        else
                                        {
                                            fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                        }

                                    }
                                    else if (periodInfor.menuID.Equals("T6") || periodInfor.menuID.Equals("U2"))
                                    {
                                        // T6 and U2 fallbacks carry "_CN" + TieuMucHachToanVal, a
                                        // segment their check name lacks.
                                        fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_CN" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                    else if (periodInfor.menuID.Equals("Y5"))
                                    {
                                        // Y5 additionally puts TuNgay without slashes before the
                                        // day date; for example, "01/03/2023" gives "_01032023_"
                                        // ahead of Ngay + Thang + Nam.
                                        fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_CN" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                    else if (periodInfor.menuID.Equals("R5"))
                                    {
                                        fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                    else
                                    {
                                        // Generic first-revision day fallback.
                                        fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                }
                            }
                            else
                            {
                                if (File.Exists(fileCheck) && isLoadSavedFile)
                                {
                                    fileSource = fileCheck;
                                }
                                else
                                {
                                    if (periodInfor.menuID.Equals("47") || periodInfor.menuID.Equals("K7"))
                                    {
                                        // Later-revision fallback with the CTDC or LNDC suffix.
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + (periodInfor.CTDC ? "CTDC" : "LNDC") + "_" + versionKhai + ".xml";
                                    }
                                    else if (periodInfor.menuID.Equals("71") || periodInfor.menuID.Equals("D4"))
                                    {
                                        if (ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021 && !periodInfor.ThuHo.Equals(""))
                                        {
                                            fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.ThuHo + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                        }
                                        else
                                        {
                                            fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                        }
                                    }
                                    else if (periodInfor.menuID.Equals("T6") || periodInfor.menuID.Equals("U2"))
                                    {
                                        // Later-revision T6 and U2 fallback with the "_CN"
                                        // segment.
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_CN" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                    else if (periodInfor.menuID.Equals("Y5"))
                                    {
                                        // Later-revision Y5 fallback with "_CN" and TuNgay.
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_CN" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                    else if (periodInfor.menuID.Equals("R5"))
                                    {
                                        // Later-revision R5 fallback with TieuMucHachToanVal after
                                        // the GetNameNopTheoTinhCQT segment.
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                    else
                                    {
                                        // Generic later-revision day fallback.
                                        fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionKhai + ".xml";
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                #region Load KHBS Ngày Ngày
                else if (periodInfor.KieuKy == "D_D")
                {
                    // A day-range period names the file by TuNgay and DenNgay without slashes.
                    // Example: "bs1_" + sDataFile + "_01032023_15032023_210.xml".
                    string fileCheck = sFolder + "bs" + periodInfor.SoLan + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionKhai + ".xml";

                    if (periodInfor.SoLan == "1")
                    {
                        if (File.Exists(fileCheck) && isLoadSavedFile)
                        {
                            fileSource = fileCheck;
                        }
                        else
                        {
                            // First-revision fallback of the day-range name, without the prefix.
                            fileSource = sFolder + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionKhai + ".xml";
                        }
                    }
                    else
                    {
                        if (File.Exists(fileCheck) && isLoadSavedFile)
                        {
                            fileSource = fileCheck;
                        }
                        else
                        {
                            // Later-revision fallback of the day-range name, with the solanStr
                            // prefix.
                            fileSource = sFolder + "bs" + solanStr + "_" + sDataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TuNgay.Replace("/", "") + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + versionKhai + ".xml";
                        }
                    }
                }
                #endregion

                else
                {
                    // An unrecognised KieuKy gets only the solanStr prefix and sDataFile, with no
                    // period, version or ".xml" extension, and no existence check.
                    fileSource = sFolder + "bs" + solanStr + "_" + sDataFile;
                }
                // The path is returned whether or not the file exists; only the branches shown
                // above consulted the disk.
                return fileSource;
            }
            catch (Exception ex)
            {
                // The exception is logged under this method's name, found by reflection, before it
                // propagates.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The same exception object is rethrown, so callers still see the failure after it
                // has been logged.
                throw ex;
            }
        }
    }
}
