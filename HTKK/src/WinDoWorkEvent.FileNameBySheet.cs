/*
 * Builds the full path of the XML file for a declaration from a folder, a base file name, the
 * period descriptor and an XML version string. GetFileNameBySheet first hands menus in one fixed
 * list to GetFileNameBySheetNew. It then strips dots from the version and returns early for a
 * second small menu set. Other requests pick a layout by LoaiToKhai ("C" is official; any other
 * value gets a "bs"+SoLan+"_" prefix), then by KieuKy, then by menuID, and join period parts,
 * sub-item codes and the optional GetNameNopTheoTinhCQT text before "_"+version+".xml". Static
 * WinSettings values are read alongside periodInfor, and any exception is logged and rethrown.
 */
using System;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using Ionic.Zip;
using System.Runtime.InteropServices;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Web.Services.Protocols;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities;
namespace HTKK
{   
    public partial class WinDoWorkEvent
    {
        /// <summary>
        /// The result is sFolder + optional supplementary prefix + dataFile + branch-specific
        /// segments. sFolder is joined exactly as given, so it must already end with a separator if
        /// the caller wants one. periodInfor must be non-null, and every string field that the
        /// chosen branch calls Equals or Replace on must be non-null. Otherwise the
        /// NullReferenceException goes through the catch at the end, which logs it and rethrows it.
        /// </summary>
        public static string GetFileNameBySheet(TAX.HTKK.Utilities.Entity.HTKKPeriodInfo periodInfor, string dataFile, string sFolder, string versionXML)
        {
            // The whole computation sits in one try block. Any failure, whether a null field, a
            // failed Convert.ToBoolean or an invalid cast from dicVar, is passed to HTKKFile.Log
            // before it propagates to the caller.
            try
            {
                // The delegation test reads the global WinSettings.MenuID, not periodInfor.menuID.
                // It looks for the bare menu code in the tilde-separated text with IndexOf.
                // Matching menus skip every rule below, including the dot stripping on versionXML
                // a few steps down. GetFileNameBySheetNew receives the version exactly as the
                // caller passed it.
                if ("N7~M1~M2~C6~C7~T5~H4~O1~O2~O3~O4~O5~O6~Q4~P7~U1~U8~X5~E9~R9~Y3~Y4~Z1~W1~W4~S5~Z3~S9~S1~S6~W3~".IndexOf(WinSettings.MenuID) >= 0)
                {

                     return WinDoWorkEvent.GetFileNameBySheetNew(periodInfor, dataFile, sFolder, versionXML, true);
                }
                // Every path through the branches below assigns FileName, because each level of
                // the if/else chains ends in a plain else. The empty starting value is therefore
                // never what the method returns. Menus 63 and L1 build the name in two steps
                // instead of one expression.
                string FileName = "";
                // Short sub-item tag derived from TieuMucHachToanVal. It is set only when menuID
                // is in SheetNameList and the value is one of "1" to "6". In every other case it
                // stays empty, and branches that insert it write nothing between the surrounding
                // underscores.
                string tentieumuc = "";
                //Những màn hình phải nhập tên tờ khai!
                string SheetNameList = "~~98~92~08~40~42~44~M8~M9~K2~K3~J9~J8~J7~E2~E3~E4~E5~E6~E7~E9~D7~D8~D9~R9~R6~S1~S2~S3~S4~S5~S6~W3~S9~";
                //Những màn hình không lắp ngày trong key
                string sheetNotIncludeDate = "~J3~Q7~Q5~Q6~W1~";

                // Dots are removed so the version reads as one token; for example, "1.2.3" becomes
                // "123". For a declaration with LoaiToKhai "B" whose dataFile starts with KHBS,
                // the value comes from WinSettings.ToKhaiInfo.VersionKBSXML instead of the
                // argument. Every name built below ends with this normalised value.
                versionXML = (periodInfor.LoaiToKhai == "B" && dataFile.StartsWith("KHBS")
                        ? WinSettings.ToKhaiInfo.VersionKBSXML.ToString().Replace(".", "")
                        : versionXML.Replace(".", ""));

                // CoSoMoiThanhLap and NgayThanhLap are shared by the yearly 63 and L1 branches in
                // both the official and the supplementary blocks. Each of those four uses resets
                // both locals before reading dicVar, so the locals carry nothing from outside that
                // branch.
                bool CoSoMoiThanhLap;
                string NgayThanhLap;

                // Second early exit, again a substring test on the global WinSettings.MenuID, this
                // time against a semicolon list. It runs before the official/supplementary split.
                // These menus therefore get only dataFile and the version, with no period,
                // sub-item or "bs" prefix. For example, dataFile "F" and version "201" give
                // sFolder + "F_201.xml".
                if ("66;67;09;10;60;61;G2;".IndexOf(WinSettings.MenuID) > -1)
                {
                    FileName = sFolder + dataFile + "_" + versionXML + ".xml";
                    return FileName;
                }

                // The leading "~~" in SheetNameList puts the first real code at index 1, so the ">
                // 0" test still finds every listed code. Wrapping menuID in tildes keeps one
                // two-character code from matching across the boundary of two neighbours. The same
                // membership test recurs throughout and decides where tentieumuc and DonViTinhMa
                // enter the name.
                if (SheetNameList.IndexOf("~" + periodInfor.menuID + "~") > 0)
                {
                    // Maps the sub-item value to its tag: "1" DT, "2" KTN, "3" CD, "4" KDDT, "5"
                    // KDKTN, "6" KDCD. Any other value leaves tentieumuc empty. Equals is called
                    // on TieuMucHachToanVal itself, so for listed menus that field must be
                    // non-null.
                    if (periodInfor.TieuMucHachToanVal.Equals("1"))
                        tentieumuc = "DT";
                    else if (periodInfor.TieuMucHachToanVal.Equals("2"))
                        tentieumuc = "KTN";
                    else if (periodInfor.TieuMucHachToanVal.Equals("3"))
                        tentieumuc = "CD";
                    else if (periodInfor.TieuMucHachToanVal.Equals("4"))
                        tentieumuc = "KDDT";
                    else if (periodInfor.TieuMucHachToanVal.Equals("5"))
                        tentieumuc = "KDKTN";
                    else if (periodInfor.TieuMucHachToanVal.Equals("6"))
                        tentieumuc = "KDCD";
                }
                #region Một số tờ khai chính thức!
                // Only an exact "C" takes the official layouts. Every other LoaiToKhai, including
                // "B", falls to the supplementary block, whose names start with "bs" and SoLan.
                // Inside each block KieuKy chooses the date part: M, Q, Y, D, D_D or K. These are
                // exact, case-sensitive comparisons, and an unmatched value reaches the final else
                // of the block.
                if (periodInfor.LoaiToKhai.Equals("C"))
                {
                    #region Một số tờ khai tháng!
                    // Monthly names end with Thang followed directly by Nam, with no separator.
                    // For example, Thang "03" and Nam "2023" give "_032023". Order matters here:
                    // the SheetNameList test runs first and claims any listed menu before the
                    // menu-specific checks below are reached.
                    if (periodInfor.KieuKy == "M")
                    {
                        if (SheetNameList.IndexOf("~" + periodInfor.menuID + "~") > 0)
                        {
                            if (periodInfor.menuID == "R9")
                            {
                                // Example: with DonViTinhMa empty, dataFile "F", tentieumuc "DT",
                                // LanXuatBan "2", Thang "03", Nam "2023" and version "201", this
                                // gives sFolder + "F_DT_L2_032023_201.xml". DonViTinhMa adds its
                                // own underscore only when non-empty.
                                FileName = sFolder + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "")
                                    + "_" + tentieumuc + "_L" + periodInfor.LanXuatBan + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            else if (periodInfor.menuID == "R6")
                            {
                                // R6 puts "_LHD" plus ToChucCNDNVonChuyenNhuong in the slot where
                                // R9 puts "_L" plus LanXuatBan. All other parts keep the same
                                // order.
                                FileName = sFolder + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "")
                                    + "_" + tentieumuc + "_LHD" + periodInfor.ToChucCNDNVonChuyenNhuong + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                // Other listed menus get the optional DonViTinhMa and the sub-item
                                // tag before the month. This branch never adds the
                                // GetNameNopTheoTinhCQT text.
                                FileName = sFolder + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "")
                                    + "_" + tentieumuc + "_" + periodInfor.Thang
                                    + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                        }
                        #region Tờ khai Hoàn Thuế GTGT!
                        else if (periodInfor.menuID == "A4")
                        {
                            // A4 chooses its layout by whether MaHSDuAnDT is empty. Because
                            // Equals("") is called on the field itself, a null MaHSDuAnDT throws
                            // instead of taking either branch.
                            if (periodInfor.MaHSDuAnDT.Equals(""))
                            {
                                // Month bounds come from TuThang and DenThang with slashes
                                // removed, so "01/2023" becomes "012023". The
                                // GetNameNopTheoTinhCQT text gets a leading underscore only when
                                // non-empty. It is fetched by two separate calls, one for the test
                                // and one for the text. This pattern repeats in most branches
                                // below.
                                FileName = sFolder + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TuThang.Replace("/", "")
                                    + "_" + periodInfor.DenThang.Replace("/", "")
                                    + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                // Same layout as the previous branch, with MaHSDuAnDT and its
                                // underscore inserted after the optional tax-office text and
                                // before the month range.
                                FileName = sFolder + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.MaHSDuAnDT + "_" + periodInfor.TuThang.Replace("/", "")
                                    + "_" + periodInfor.DenThang.Replace("/", "")
                                    + "_" + versionXML + ".xml";
                            }
                        }
                        #endregion
                        #region Tờ khai thuế TNCN!
                        else if (periodInfor.menuID == "99" || periodInfor.menuID == "H6")
                        {
                            if (periodInfor.MaHSDuAnDT.Equals(""))
                            {
                                // The text from GetNameTheoKieuKyHoanThue(KieuKyHoanThue) is added
                                // when non-empty. PadLeft(6, '0') keeps each bound at six
                                // characters: "1/2023" loses its slash to "12023" and becomes
                                // "012023", while "01/2023" stays "012023".
                                FileName = sFolder + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + (!string.IsNullOrEmpty(GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue)) ? "_" + GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue) : "") + periodInfor.TuThang.Replace("/", "").PadLeft(6, '0')
                                    + "_" + periodInfor.DenThang.Replace("/", "").PadLeft(6, '0')
                                    + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                // With MaHSDuAnDT present, the project code comes right after the
                                // tax-office text. The month bounds are not padded in this branch,
                                // so "1/2023" stays "12023" here.
                                FileName = sFolder + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.MaHSDuAnDT
                                    + (!string.IsNullOrEmpty(GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue)) ? "_" + GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue) : "")
                                    + periodInfor.TuThang.Replace("/", "")
                                    + "_" + periodInfor.DenThang.Replace("/", "")
                                    + "_" + versionXML + ".xml";
                            }
                        }
                        #endregion
                        #region Tờ khai Thu hộ BHXH nộp hàng tháng!
                        else if (periodInfor.menuID == "01" || periodInfor.menuID == "I5")
                        {
                            // Menus 01 and I5 use a second layout once Nam converts to an integer
                            // of 2021 or more; ConvertToInt receives 0 as its second argument. Any
                            // converted value below the cutoff uses the older layout.
                            if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                            {
                                // The raw TieuMucHachToanVal is used, not the tentieumuc tag, so a
                                // value of "2" appears as "_2_" in the name.
                                FileName = sFolder + dataFile
                                 + "_" + periodInfor.TieuMucHachToanVal
                                 + "_" + periodInfor.Thang +
                                 periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                // Older layout: only the month and year follow dataFile, with no
                                // tax-office text and no sub-item value.
                                FileName = sFolder + dataFile
                                 + "_" + periodInfor.Thang +
                                 periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                        }
                        #endregion
                        #region Tờ khai thu hộ BHXH nộp hàng tháng (Điều chỉnh)!
                        else if (periodInfor.menuID == "D1" || WinSettings.MenuID.Equals("Z5"))
                        {
                            // D1 is tested on periodInfor.menuID, but Z5 is tested on the global
                            // WinSettings.MenuID. The branch is therefore taken whenever the
                            // global menu is Z5, whatever menuID the period carries. The same
                            // pairing appears in the quarterly and supplementary blocks.
                            FileName = sFolder + dataFile
                                + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                + "_" + periodInfor.TieuMucHachToanVal
                                + "_" + periodInfor.Thang +
                                periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                        #endregion
                        #region Tờ khai thu hộ BHXH nộp theo quý!
                        else if (periodInfor.menuID == "02" || periodInfor.menuID == "D2")
                        {
                            // For 02 and D2 from the cutoff year on, the tax-office text is
                            // optional but MaHSDuAnDT is always inserted with its underscore, even
                            // when empty. Earlier years use only the month and year.
                            if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                            {
                                FileName = sFolder + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                     + "_" + periodInfor.MaHSDuAnDT
                                     + "_" + periodInfor.Thang +
                                     periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                FileName = sFolder + dataFile
                                     + "_" + periodInfor.Thang +
                                     periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                        }
                        #endregion
                        #region Tờ khai 64!  
                        else if (periodInfor.menuID == "71" || periodInfor.menuID == "D4")
                        {
                            // The 64 layout adds ThuHo only when both conditions hold: the year
                            // reaches the cutoff and ThuHo is non-empty. Otherwise the name has
                            // just the optional tax-office text and the month. ThuHo must be
                            // non-null because Equals is called on it.
                            if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021 && !periodInfor.ThuHo.Equals(""))
                            {
                                FileName = sFolder + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.ThuHo
                                    + "_" + periodInfor.Thang + periodInfor.Nam
                                    + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                FileName = sFolder + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_" + periodInfor.Thang + periodInfor.Nam
                                    + "_" + versionXML + ".xml";
                            }
                        }
                        #endregion
                        #region Tờ khai lệ phí môn bài, phí, lệ phí!
                        else if (periodInfor.menuID == "M4" || periodInfor.menuID == "G3")
                        {
                            // M4 and G3 put "_L" plus LanXuatBan before the tax-office text. Most
                            // other branches place the tax-office text directly after dataFile.
                            FileName = sFolder + dataFile
                                + "_L" + periodInfor.LanXuatBan + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                + "_" + periodInfor.Thang
                                + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID == "R5")
                        {
                            // R5 inserts the raw TieuMucHachToanVal after the optional tax-office
                            // text and before the month.
                            FileName = sFolder + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_"+ periodInfor.TieuMucHachToanVal  
                                    + "_" + periodInfor.Thang
                                    + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                        #endregion
                        #region Các tờ khai tháng còn lại (không bao gồm tên tiểu mục)!
                        else
                        {
                            // Any monthly menu outside SheetNameList with no branch of its own
                            // gets dataFile, the optional tax-office text and the month.
                            FileName = sFolder + dataFile
                                + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                + "_" + periodInfor.Thang
                                + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                        #endregion
                    }
                    #endregion
                    #region Một số tờ khai Quý!
                    else if (periodInfor.KieuKy == "Q")
                    {
                        // Quarterly names format Quy and Nam as one string padded to six
                        // characters: Quy "1" and Nam "2023" give "12023", padded to "012023",
                        // giving "_Q012023". When TuThang and DenThang both pass
                        // HTKKFormater.isNullString, the inner chain below also appends the month
                        // range.
                        if (!HTKKFormater.isNullString(periodInfor.TuThang) && !HTKKFormater.isNullString(periodInfor.DenThang))
                        {
                            if (periodInfor.menuID.Equals("42") || (SheetNameList.IndexOf("~" + periodInfor.menuID + "~") > 0))
                            {
                                // Sub-item menus with a month range get the tag, the padded
                                // quarter and both months. Neither DonViTinhMa nor the tax-office
                                // text appears in this branch.
                                FileName = sFolder + dataFile + "_" + tentieumuc + "_Q"
                                    + string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0') + "_"
                                    + periodInfor.TuThang.Replace("/", "") + "_"
                                    + periodInfor.DenThang.Replace("/", "")
                                    + "_" + versionXML + ".xml";
                            }
                            #region Tờ khai hoàn thuế TNCN Quý, tờ khai thuế xây dựng vãng lai, thuế TNCN từ chuyển nhượng BĐS
                            else if (periodInfor.menuID.Equals("A4"))
                            {
                                if (periodInfor.MaHSDuAnDT.Equals(""))
                                {
                                    // A4 in a quarter writes a literal "0" after "_Q" and after
                                    // the next underscore instead of using PadLeft. For example,
                                    // TuThang "1/2023" gives "_Q012023".
                                    FileName = sFolder + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_Q0" + periodInfor.TuThang.Replace("/", "")
                                    + "_0" + periodInfor.DenThang.Replace("/", "")
                                    + "_" + versionXML + ".xml";
                                }
                                else
                                {
                                    // Same as the previous A4 layout, with MaHSDuAnDT placed
                                    // between the tax-office text and the quarter part.
                                    FileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_" + periodInfor.MaHSDuAnDT
                                    + "_Q0" + periodInfor.TuThang.Replace("/", "")
                                    + "_0" + periodInfor.DenThang.Replace("/", "")
                                    + "_" + versionXML + ".xml";
                                }
                            }
                            #endregion
                            #region Tờ khai TNCN Quý, Thu hộ BH hàng Quý, HĐ YHTN, YHNT
                            else if (periodInfor.menuID.Equals("99") || periodInfor.menuID.Equals("H6"))
                            {
                                if (periodInfor.MaHSDuAnDT.Equals(""))
                                {
                                    // 99 and H6 reuse the monthly refund layout, with padded
                                    // bounds in both of their branches. No "_Q" marker is written,
                                    // so the quarter shows only through the month range.
                                    FileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + (!string.IsNullOrEmpty(GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue)) ? "_" + GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue) : "")
                                    + periodInfor.TuThang.Replace("/", "").PadLeft(6, '0')
                                    + "_" + periodInfor.DenThang.Replace("/", "").PadLeft(6, '0')
                                    + "_" + versionXML + ".xml";
                                }
                                else
                                {
                                    FileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_" + periodInfor.MaHSDuAnDT
                                    + (!string.IsNullOrEmpty(GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue)) ? "_" + GetNameTheoKieuKyHoanThue(periodInfor.KieuKyHoanThue) : "")
                                    + periodInfor.TuThang.Replace("/", "").PadLeft(6, '0')
                                    + "_" + periodInfor.DenThang.Replace("/", "").PadLeft(6, '0')
                                    + "_" + versionXML + ".xml";
                                }
                            }
                            #endregion
                            #region Tờ khai Quý TTĐB, Tài nguyên và tờ khai tháng quý hỗn hợp
                            else
                            {
                                // Remaining quarterly menus with a month range get the optional
                                // tax-office text, the padded quarter, and both months with
                                // slashes removed.
                                FileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_Q"
                                    + string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0') + "_"
                                    + periodInfor.TuThang.Replace("/", "") + "_"
                                    + periodInfor.DenThang.Replace("/", "")
                                    + "_" + versionXML + ".xml";
                            }
                            #endregion
                        }
                        #region Các tờ khai quý có tiểu mục hạch toán!
                        else if (SheetNameList.IndexOf("~" + periodInfor.menuID + "~") > 0)
                        {
                            // Sub-item menus without a month range get only the tag and the padded
                            // quarter before the version.
                            FileName = sFolder + dataFile + "_" + tentieumuc + "_Q"
                                    + string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0') + "_"
                                    + versionXML + ".xml";
                        }
                        #region Các tờ khai quý không có tiểu mục hạch toán, ngày!
                        else if (("A1,H1,A3,H3,A8,H8,A9,H9,B5,Q1,Q3".Contains(periodInfor.menuID))
                        || (periodInfor.menuID.Equals("X2")) || "X1".Equals(WinSettings.TTPeriodInfo.menuID))
                        {
                            // Contains on the comma list matches the menu code anywhere in that
                            // text. X2, or a global WinSettings.TTPeriodInfo menu of X1, also
                            // lands here. These names carry TuNgay and DenNgay, with slashes
                            // removed, after the padded quarter.
                            FileName = sFolder + dataFile + "_Q"
                                + string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0') + "_"
                                + periodInfor.TuNgay.Replace("/", "") + "_"
                                + periodInfor.DenNgay.Replace("/", "")
                                + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("30"))
                        {
                            // Menu 30 uses only the day range. It has no quarter marker, year
                            // segment or tax-office text.
                            FileName = sFolder + dataFile + "_"
                                    + periodInfor.TuNgay.Replace("/", "") + "_"
                                    + periodInfor.DenNgay.Replace("/", "")
                                    + "_" + versionXML + ".xml";
                        }
                        #region Tờ khai loại thu khác (Đặc biệt lắp mã tiểu mục vào!)
                        else if (periodInfor.menuID.Equals("01") || periodInfor.menuID.Equals("I5"))
                        {
                            if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                            {
                                // Same cutoff rule as the monthly 01/I5 branch. After the cutoff,
                                // the raw TieuMucHachToanVal comes before the "_Q" part.
                                FileName = sFolder + dataFile
                                + "_" + periodInfor.TieuMucHachToanVal + "_Q"
                                    + string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0')
                                + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                FileName = sFolder + dataFile + "_Q"
                               + string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0')
                               + "_" + versionXML + ".xml";
                            }
                        }
                        #endregion
                        #region Tờ khai Quý Bảo Hiểm (Điều chỉnh)
                        else if (periodInfor.menuID.Equals("D1") || WinSettings.MenuID.Equals("Z5"))
                        {
                            // As in the monthly block, the global WinSettings.MenuID decides the
                            // Z5 case. The raw TieuMucHachToanVal follows the optional tax-office
                            // text.
                            FileName = sFolder + dataFile
                                + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                + "_" + periodInfor.TieuMucHachToanVal + "_Q"
                                    + string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0')
                                + "_" + versionXML + ".xml";
                        }
                        #endregion
                        #region Tờ khai Bảo Hiểm theo quý
                        else if (periodInfor.menuID.Equals("02") || periodInfor.menuID.Equals("D2"))
                        {
                            if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                            {
                                // From the cutoff year on, 02 and D2 add the optional tax-office
                                // text and MaHSDuAnDT before the quarter. Earlier years use only
                                // the padded quarter.
                                FileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                + "_" + periodInfor.MaHSDuAnDT
                                + "_Q"
                                + string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0')
                                + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                FileName = sFolder + dataFile
                                + "_Q"
                                + string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0')
                                + "_" + versionXML + ".xml";
                            }
                        }
                        #endregion
                        #region Tờ khai 64 Quý!
                        else if (periodInfor.menuID.Equals("71") || periodInfor.menuID.Equals("D4"))
                        {
                            if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021 && !periodInfor.ThuHo.Equals(""))
                            {
                                // ThuHo is added only when the year reaches the cutoff and ThuHo
                                // is non-empty. Both branches keep the optional tax-office text.
                                FileName = sFolder + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.ThuHo +
                                    "_Q" + string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0')
                                + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                FileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_Q" + string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0')
                                + "_" + versionXML + ".xml";
                            }
                        }
                        #endregion
                        #region Tờ khai Môn bài theo quý
                        else if (periodInfor.menuID.Equals("M4"))
                        {
                            // Quarterly M4 keeps LanXuatBan ahead of the tax-office text. G3 has
                            // no quarterly branch of its own and takes the generic layout below.
                            FileName = sFolder + dataFile + "_L" + periodInfor.LanXuatBan
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_Q" + string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0')
                                + "_" + versionXML + ".xml";
                        }
                        #endregion
                        #region Các tờ khai quý khác!
                        else
                        {
                            // Fallback for quarterly menus that have no month range and no
                            // dedicated branch: optional tax-office text, then the padded quarter.
                            FileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                + "_Q" + string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0')
                                + "_" + versionXML + ".xml";
                        }
                        #endregion
                        #endregion
                        #endregion
                    }
                    #endregion
                    #region Một số tờ khai năm!
                    else if (periodInfor.KieuKy == "Y")
                    {
                        #region Tờ khai GTGT, HHĐV vãng lai năm; HD HH - BĐS từ 01/01/2016 năm!
                        // Yearly names with a month range, for menus other than 42, 44 and the
                        // SheetNameList codes: optional tax-office text, Nam, then both months.
                        // For example, TuThang "01/2023" and DenThang "12/2023" give
                        // "_2023_012023_122023".
                        if (!HTKKFormater.isNullString(periodInfor.TuThang) && !HTKKFormater.isNullString(periodInfor.DenThang)
                            && !periodInfor.menuID.Equals("42") && !periodInfor.menuID.Equals("44") && (SheetNameList.IndexOf("~" + periodInfor.menuID + "~") <= 0))
                        {
                            FileName = sFolder + dataFile
                                + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam
                                + "_" + periodInfor.TuThang.Replace("/", "")
                                + "_" + periodInfor.DenThang.Replace("/", "")
                                + "_" + versionXML + ".xml";
                        }
                        #endregion
                        #region Các tờ khai có tiểu mục hạch toán!
                        else if (periodInfor.menuID.Equals("93") || periodInfor.menuID.Equals("89") || periodInfor.menuID.Equals("44")
                            || periodInfor.menuID.Equals("42") || (SheetNameList.IndexOf("~" + periodInfor.menuID + "~") > 0))
                        {
                            // 93, 89, 42, 44 and listed menus get the optional DonViTinhMa and the
                            // sub-item tag. Replace is called on TuThang and DenThang here without
                            // a null check, so a null bound throws and reaches the catch.
                            FileName = sFolder + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "")
                                + "_" + tentieumuc + "_" + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "")
                                + "_" + periodInfor.DenThang.Replace("/", "") + "_" +
                                versionXML + ".xml";
                        }
                        #endregion
                        #region Một số tờ khai không có tiểu mục hạch toán, có từ, đến ngày!
                        else if (periodInfor.menuID.Equals("95"))
                        {
                            // 95 uses SoLan after "_L", followed by the year, with no date range.
                            FileName = sFolder + dataFile + "_L" + periodInfor.SoLan + "_" + periodInfor.Nam + "_" +
                            versionXML + ".xml";
                        }
                        else if (("78,58").Contains(periodInfor.menuID) || "U9".Equals(periodInfor.menuID))
                        {

                            // The test on "78,58" is a substring check on the comma text. These
                            // names put DonViTinhMa after the day range, and it is written there
                            // with its underscores even when empty.
                            FileName = sFolder + dataFile + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "")
                            + "_" + periodInfor.DenNgay.Replace("/", "") + "_" + periodInfor.DonViTinhMa + "_" +
                            versionXML + ".xml";
                        }
                        else if (("A2,A5,A6,A7,B3,B4").Contains(periodInfor.menuID))
                        {
                            // Layout is Nam followed by the day range. TuNgay and DenNgay lose
                            // their slashes, so each keeps its digits in the same order.
                            FileName = sFolder + dataFile + "_" + periodInfor.Nam + "_"
                            + periodInfor.TuNgay.Replace("/", "") + "_"
                            + periodInfor.DenNgay.Replace("/", "") + "_" +
                            versionXML + ".xml";
                        }
                        else if (("C1,C2,C3,C4,C5,P8,P9,Q2,U3,U4,X3,X4").Contains(periodInfor.menuID))
                        {
                            // Same Nam-plus-day-range layout as the previous branch, for another
                            // comma list tested with Contains.
                            FileName = sFolder + dataFile + "_" + periodInfor.Nam + "_"
                            + periodInfor.TuNgay.Replace("/", "") + "_"
                            + periodInfor.DenNgay.Replace("/", "")
                            + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("K8") || periodInfor.menuID.Equals("03") || periodInfor.menuID.Equals("83")
                            || periodInfor.menuID.Equals("N8") || sheetNotIncludeDate.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                        {
                            // sheetNotIncludeDate starts with "~J3~" at index 0, so this test
                            // needs ">= 0", whereas the SheetNameList tests use "> 0". Matched
                            // menus get Nam and the day range.
                            FileName = sFolder + dataFile + "_" + periodInfor.Nam + "_"
                            + periodInfor.TuNgay.Replace("/", "") + "_"
                            + periodInfor.DenNgay.Replace("/", "") + "_" +
                            versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("E8"))
                        {
                            // E8 inserts the raw TieuMucHachToanVal before Nam and the day range.
                            FileName = sFolder + dataFile + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Nam + "_" + periodInfor.TuNgay.Replace("/", "")
                                + "_" + periodInfor.DenNgay.Replace("/", "") +
                            "_" + versionXML + ".xml";
                        }
                        else if (("53,54").Contains(periodInfor.menuID))
                        {
                            // 53 and 54 share the Nam-plus-day-range layout.
                            FileName = sFolder + dataFile + "_" + periodInfor.Nam + "_"
                            + periodInfor.TuNgay.Replace("/", "") + "_"
                            + periodInfor.DenNgay.Replace("/", "") + "_" + versionXML
                            + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("63"))
                        {
                            // For 63 the base name is built first and then extended in place: an
                            // optional "_CSM_" part, then the version, so the version always stays
                            // last.
                            FileName = sFolder + dataFile + "_" + periodInfor.Nam;

                            #region "Ngay thanh lap"
                            CoSoMoiThanhLap = false;
                            NgayThanhLap = "";
                            // dicVar is read only when it holds entries. An empty dicVar leaves
                            // both locals at their reset values and adds no CSM part. When it is
                            // non-empty, the code reads both keys without checking that they
                            // exist.
                            if (periodInfor.dicVar.Count > 0)
                            {
                                // Convert.ToBoolean accepts a bool, or the strings "True" and
                                // "False" in any case. A null entry gives false, and any other
                                // text throws FormatException.
                                CoSoMoiThanhLap = Convert.ToBoolean(periodInfor.dicVar["CoSoMoiThanhLap"]);
                                // The direct cast requires the stored object to be a string or
                                // null. If it is null while CoSoMoiThanhLap is true, the Replace
                                // on the next line throws.
                                NgayThanhLap = (string)periodInfor.dicVar["NgayThanhLap"];
                                if (CoSoMoiThanhLap)
                                    FileName += "_CSM_" + NgayThanhLap.Replace("/", "");
                            }
                            #endregion

                            FileName += "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("L1"))
                        {
                            // L1 follows the same two-step build as 63 but adds the optional
                            // tax-office text before Nam.
                            FileName = sFolder + dataFile
                                + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam;

                            #region "Ngay thanh lap"
                            CoSoMoiThanhLap = false;
                            NgayThanhLap = "";
                            if (periodInfor.dicVar.Count > 0)
                            {
                                CoSoMoiThanhLap = Convert.ToBoolean(periodInfor.dicVar["CoSoMoiThanhLap"]);
                                NgayThanhLap = (string)periodInfor.dicVar["NgayThanhLap"];
                                if (CoSoMoiThanhLap)
                                    FileName += "_CSM_" + NgayThanhLap.Replace("/", "");
                            }
                            #endregion

                            FileName += "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("I2") || periodInfor.menuID.Equals("L9") || periodInfor.menuID.Equals("I1"))
                        {
                            // I2, L9 and I1 put "_L" plus LanXuatBan before the tax-office text
                            // and the year.
                            FileName = sFolder + dataFile
                               + "_L" + periodInfor.LanXuatBan
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam
                            + "_" +
                            versionXML + ".xml";
                        }
                        else
                        {
                            // All other yearly menus get only the optional tax-office text and
                            // Nam.
                            FileName = sFolder + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam
                            + "_" +
                            versionXML + ".xml";
                        }
                        #endregion
                    }
                    #endregion
                    #region Một số tờ khai ngày!
                    else if (periodInfor.KieuKy == "D")
                    {
                        #region Các tờ khai ngày có nhập mã ĐVT, số lần xuất bản và nhóm!
                        // The first two day layouts also require a non-empty tentieumuc, which
                        // stays empty outside SheetNameList. With LanXuatBan set, the name carries
                        // DonViTinhMa, the tax-office text, the tag, "_L" plus LanXuatBan, and
                        // then Ngay, Thang and Nam run together with no separator.
                        if (!HTKKFormater.isNullString(periodInfor.LanXuatBan) && !HTKKFormater.isNullString(periodInfor.TieuMucHachToanVal) && !HTKKFormater.isNullString(tentieumuc))
                        {
                            FileName = sFolder + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "")
                                + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                + "_" + tentieumuc + "_L" + periodInfor.LanXuatBan + "_" +
                            periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" +
                            versionXML + ".xml";
                        }
                        #endregion
                        #region
                        else if (HTKKFormater.isNullString(periodInfor.LanXuatBan) && !HTKKFormater.isNullString(periodInfor.TieuMucHachToanVal) && !HTKKFormater.isNullString(tentieumuc))
                        {
                            // Without LanXuatBan, R6 takes the "_LHD" segment and other tagged
                            // menus take just the tag. Neither of these two layouts includes the
                            // tax-office text.
                            if (periodInfor.menuID.Equals("R6"))
                            {
                                FileName = sFolder + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "")
                                    + "_" + tentieumuc + "_LHD" + periodInfor.ToChucCNDNVonChuyenNhuong + "_" + periodInfor.Ngay +
                                periodInfor.Thang + periodInfor.Nam
                                + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                FileName = sFolder + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "")
                                    + "_" + tentieumuc + "_" + periodInfor.Ngay +
                                periodInfor.Thang + periodInfor.Nam
                                + "_" + versionXML + ".xml";
                            }
                        }
                        #endregion
                        #region Các tờ khai ngày không có nhập mã ĐVT, số lần xuất bản và nhóm!
                        else
                        {
                            // Untagged day menus are chosen by menuID. 09 gets no date at all,
                            // only dataFile and the version.
                            if (periodInfor.menuID.Equals("09"))
                            {
                                FileName = sFolder + dataFile + "_" + versionXML + ".xml";
                            }
                            else if (periodInfor.menuID.Equals("47") || periodInfor.menuID.Equals("K7"))
                            {
                                // 47 and K7 end with CTDC when the CTDC flag equals true and LNDC
                                // in every other case. That part sits after the day and before the
                                // version.
                                FileName = sFolder + dataFile + "_"
                                   + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_"
                                   + (periodInfor.CTDC == true ? "CTDC" : "LNDC") + "_" + versionXML + ".xml";
                            }
                            #region Tờ khai 64-TM Ngày!
                            else if (periodInfor.menuID.Equals("71") || periodInfor.menuID.Equals("D4"))
                            {
                                if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021 && !periodInfor.ThuHo.Equals(""))
                                {
                                    // Day-based 64 layout: ThuHo enters only from the cutoff year
                                    // on and only when ThuHo is non-empty.
                                    FileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.ThuHo
                                   + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";

                                }
                                else
                                {
                                    FileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                   + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                                }

                            }
                            #endregion
                            #region Tờ khai Thuế TTĐB Vàng
                            else if (periodInfor.menuID.Equals("M5"))
                            {
                                FileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Ngay
                                + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            #endregion
                            #region Tờ khai Nhn sinh
                            else if (periodInfor.menuID.Equals("T6") || periodInfor.menuID.Equals("U2"))
                            {
                                // T6 and U2 prefix the raw TieuMucHachToanVal with "_CN" before
                                // the day.
                                FileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_CN" + periodInfor.TieuMucHachToanVal
                                    + "_" + periodInfor.Ngay
                                    + periodInfor.Thang + periodInfor.Nam
                                    + "_" + versionXML + ".xml";
                            }
                            #endregion
                            #region Bảo Hiểm 
                            else if (periodInfor.menuID.Equals("Y5"))
                            {    
                                // Y5 is the T6 layout with TuNgay, slashes removed, inserted
                                // between the "_CN" part and the day.
                                FileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") 
                                    + "_CN" + periodInfor.TieuMucHachToanVal
                                    + "_" + periodInfor.TuNgay.Replace("/", "")
                                    + "_" + periodInfor.Ngay
                                    + periodInfor.Thang + periodInfor.Nam
                                    + "_" + versionXML + ".xml";
                            }
                            #endregion
                            #region Tờ khai 03-LPMB ngày
                            else if (periodInfor.menuID.Equals("G3"))
                            {
                                // Day-based G3 puts the tax-office text before "_L" plus
                                // LanXuatBan, the opposite order from the monthly G3 branch.
                                FileName = sFolder + dataFile
                                   + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_L" + periodInfor.LanXuatBan + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" +
                               versionXML + ".xml";
                            }
                            #endregion
                            #region Tờ khai 03-LPMB ngày
                            else if (periodInfor.menuID.Equals("P6") || periodInfor.menuID.Equals("P1") || periodInfor.menuID.Equals("X7") || periodInfor.menuID.Equals("Y9"))
                            {
                                // P6, P1, X7 and Y9 add "_L" plus LanXuatBan and then MaHSDuAnDT,
                                // each with its own underscore, before the day.
                                FileName = sFolder + dataFile
                                   + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_L" + periodInfor.LanXuatBan + "_" + periodInfor.MaHSDuAnDT + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" +
                               versionXML + ".xml";
                            }
                            #endregion
                            #region Tờ khai Nộp theo tỉnh ngày
                            else if (periodInfor.menuID.Equals("R5"))
                            {
                                // R5 per day inserts the raw TieuMucHachToanVal after the optional
                                // tax-office text.
                                FileName = sFolder + dataFile
                                        + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                        + "_"+ periodInfor.TieuMucHachToanVal  
                                        + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" +
                                    versionXML + ".xml";

                            }

                            #endregion
                            #region Các tờ khai ngày còn lại!
                            else
                            {
                                // Fallback for day menus: optional tax-office text, then Ngay,
                                // Thang and Nam joined.
                                FileName = sFolder + dataFile
                                + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Ngay
                                + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            #endregion
                        }
                        #endregion
                    }
                    #endregion
                    #region Một số tờ khai đến ngày!
                    else if (periodInfor.KieuKy == "D_D")
                    {
                        // D_D names carry the whole TuNgay-to-DenNgay range with slashes removed.
                        // They have no separate Nam segment.
                        FileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TuNgay.Replace("/", "")

                                + "_" + periodInfor.DenNgay.Replace("/", "")
                                + "_" + versionXML + ".xml";
                    }
                    #endregion
                    #region Một số tờ khai kỳ tính thuế ( 45, 69, T7)
                    else if (periodInfor.KieuKy == "K")
                    {
                        // K uses the same six-character Quy+Nam block as quarters but marks it
                        // "_K". For example, Quy "1" and Nam "2023" give "_K012023".
                        FileName = sFolder + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_K" + string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0')
                        + "_" + versionXML + ".xml";
                    }
                    #endregion
                    #region Tờ khai trường hợp khác!
                    else
                    {
                        // An unrecognised KieuKy returns just sFolder and dataFile, with no
                        // version and no ".xml" extension.
                        FileName = sFolder + dataFile;
                    }

                    #endregion
                }
                #endregion
                #region Một số tờ khai bổ sung!
                else
                {
                    #region Tờ khai tháng bổ sung!
                    // Supplementary names begin with "bs", SoLan and an underscore before
                    // dataFile, so SoLan "2" and dataFile "F" start as "bs2_F". This monthly block
                    // has fewer menu branches than the official one. A4, 99, H6, M4 and G3
                    // therefore reach the generic else at the end.
                    if (periodInfor.KieuKy == "M")
                    {
                        // This if has no braces. Its body is the whole R9/R6/else chain. Because
                        // every inner if already has its else, the else if for 01/I5 further down
                        // attaches to this SheetNameList test. Adding an unmatched inner if would
                        // change that binding.
                        if (SheetNameList.IndexOf("~" + periodInfor.menuID + "~") > 0)
                            if (periodInfor.menuID == "R9")
                            {
                                // Same R9 layout as the official one, placed behind the "bs"+SoLan
                                // prefix.
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "")
                                    + "_" + tentieumuc + "_L" + periodInfor.LanXuatBan + "_"
                                    + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            else if (periodInfor.menuID == "R6")
                            {
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "")
                                    + "_" + tentieumuc + "_LHD" + periodInfor.ToChucCNDNVonChuyenNhuong + "_"
                                    + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "")
                                    + "_" + tentieumuc + "_" +
                                periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                        #region Tờ khai loại thu khác!
                        else if (periodInfor.menuID.Equals("01") || periodInfor.menuID.Equals("I5"))
                        {
                            if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                            {
                                // Same cutoff rule as the official 01/I5 branch. The raw
                                // TieuMucHachToanVal is added only from the cutoff year on.
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + "_"
                                + periodInfor.TieuMucHachToanVal
                                + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + "_"
                                + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                        }
                        #endregion
                        #region Thu hộ BHXH nộp hàng tháng (Điều chỉnh)!
                        else if (periodInfor.menuID.Equals("D1") || WinSettings.MenuID.Equals("Z5"))
                        {
                            // The Z5 case is again decided by the global WinSettings.MenuID.
                            FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile
                            + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                            + "_" + periodInfor.TieuMucHachToanVal
                                     + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                        #endregion
                        #region Thu hộ BHXH nộp hàng tháng!
                        else if (periodInfor.menuID.Equals("02") || periodInfor.menuID.Equals("D2"))
                        {
                            if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                            {
                                // From the cutoff year on, MaHSDuAnDT is always inserted with its
                                // underscore, even when empty.
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                + "_" + periodInfor.MaHSDuAnDT
                                    + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile
                                    + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                        }
                        #endregion
                        #region Tờ khai 64!  
                        else if (periodInfor.menuID.Equals("71") || periodInfor.menuID.Equals("D4"))
                        {
                            if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021 && !periodInfor.ThuHo.Equals(""))
                            {
                                // ThuHo is added only from the cutoff year on and only when
                                // non-empty.
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.ThuHo
                                    + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                        }
                        #endregion
                        #region Tờ khai nộp tháng theo tỉnh
                        else if (periodInfor.menuID.Equals("R5"))
                        {
                            // Supplementary R5 keeps the raw TieuMucHachToanVal after the optional
                            // tax-office text.
                            FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_" + periodInfor.TieuMucHachToanVal
                                    + "_" + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                        #endregion
                        else
                        {
                            // Generic supplementary monthly layout: optional tax-office text, then
                            // the month.
                            FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile
                                + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                            + "_" + periodInfor.Thang
                            + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                    }
                    #endregion
                    #region Tờ khai Quý bổ sung!
                    else if (periodInfor.KieuKy == "Q")
                    {
                        // Supplementary quarters write "_Q0" followed directly by Quy and Nam,
                        // instead of using PadLeft. For a one-digit Quy and a four-digit Nam this
                        // matches the official padded form; for example, Quy "2" and Nam "2023"
                        // give "_Q022023".
                        if (!HTKKFormater.isNullString(periodInfor.TuThang) && !HTKKFormater.isNullString(periodInfor.DenThang))
                        {
                            if (periodInfor.menuID.Equals("42") || (SheetNameList.IndexOf("~" + periodInfor.menuID + "~") > 0))
                            {
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + "_"
                                    + tentieumuc + "_Q0"
                                    + periodInfor.Quy + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "")
                                    + "_" + periodInfor.DenThang.Replace("/", "") + "_" + versionXML + ".xml";
                            }
                            #region Tờ khai Quý TTĐB, KH Nguồn Vốn Ngoài Nhà Nước bổ sung!
                            else
                            {
                                // Quarterly menus with a month range that are not in SheetNameList
                                // get the optional tax-office text before the quarter.
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_Q0"
                                    + periodInfor.Quy + periodInfor.Nam + "_" + periodInfor.TuThang.Replace("/", "")
                                    + "_" + periodInfor.DenThang.Replace("/", "")
                                    + "_" + versionXML + ".xml";
                            }
                            #endregion
                        }
                        #region Các tờ khai quý có lắp mã tiểu mục hạch toán!
                        else if (SheetNameList.IndexOf("~" + periodInfor.menuID + "~") > 0)
                        {
                            // Tagged quarterly menus without a month range get the tag and the
                            // quarter only.
                            FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + "_"
                                    + tentieumuc + "_Q0"
                                    + periodInfor.Quy + periodInfor.Nam + "_"
                                    + versionXML + ".xml";
                        }
                        #region Các tờ khai quý không có lắp tiểu mục hạch toán, ngày!

                        else if (periodInfor.menuID.Equals("A1") || periodInfor.menuID.Equals("A3") || periodInfor.menuID.Equals("X2") || "X1".Equals(WinSettings.TTPeriodInfo.menuID))
                        {
                            // Only A1, A3, X2 or a global X1 reach this branch. The other codes in
                            // the official quarterly list, such as H1 or B5, are not tested here
                            // and go to the generic else.
                            FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile
                                    + "_Q0"
                                    + periodInfor.Quy + periodInfor.Nam
                                    + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("30"))
                        {
                            // Menu 30 keeps only the day range, behind the "bs" prefix.
                            FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + "_"
                                + periodInfor.TuNgay.Replace("/", "") + "_"
                                + periodInfor.DenNgay.Replace("/", "")
                                + "_" + versionXML + ".xml";
                        }
                        #region Tờ khai loại thu khác!  
                        else if (periodInfor.menuID.Equals("01") || periodInfor.menuID.Equals("I5"))
                        {
                            if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                            {
                                // The raw TieuMucHachToanVal is added before "_Q0" only from the
                                // cutoff year on.
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + "_"
                                + periodInfor.TieuMucHachToanVal + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                        }
                        #endregion
                        #region Tờ khai thu hộ bổ sung - Điều chỉnh!
                        else if (periodInfor.menuID.Equals("D1") || WinSettings.MenuID.Equals("Z5"))
                        {
                            // The Z5 case is decided by the global WinSettings.MenuID, as in the
                            // other blocks.
                            FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_" + periodInfor.TieuMucHachToanVal + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionXML + ".xml";
                        }
                        #endregion
                        #region Tờ khai thu hộ bổ sung!
                        else if (periodInfor.menuID.Equals("02") || periodInfor.menuID.Equals("D2"))
                        {
                            if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021)
                            {
                                // From the cutoff year on, MaHSDuAnDT is always inserted, even
                                // when empty.
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_" + periodInfor.MaHSDuAnDT + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                        }
                        #endregion
                        #region Tờ khai 64 quý bổ sung!
                        else if (periodInfor.menuID.Equals("71") || periodInfor.menuID.Equals("D4"))
                        {
                            if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021 && !periodInfor.ThuHo.Equals(""))
                            {
                                // ThuHo is added only from the cutoff year on and only when
                                // non-empty.
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.ThuHo
                                    + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                            else
                            {
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_" + versionXML + ".xml";
                            }
                        }
                        #endregion
                        #region Các tờ khai quý còn lại!
                        else
                        {
                            // Generic supplementary quarter layout: optional tax-office text, then
                            // "_Q0", Quy and Nam.
                            FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                            + "_Q0" + periodInfor.Quy + periodInfor.Nam + "_"
                            + versionXML + ".xml";
                        }
                        #endregion
                        #endregion
                        #endregion
                    }
                    #endregion
                    #region Một số tờ khai bổ sung năm!
                    else if (periodInfor.KieuKy == "Y")
                    {
                        #region Tờ khai GTGT vãng lai, hoạt động xây dựng vãng lai, hoạt động mua bán, TĐN, khi đã xác định được số thuế chính thức của năm bổ sung!
                        if (!HTKKFormater.isNullString(periodInfor.TuThang) && !HTKKFormater.isNullString(periodInfor.DenThang)
                            && !periodInfor.menuID.Equals("42") && !periodInfor.menuID.Equals("44") && (SheetNameList.IndexOf("~" + periodInfor.menuID + "~") <= 0))
                        {
                            // Same month-range rule as the official yearly block, behind the
                            // "bs"+SoLan prefix.
                            FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam
                                + "_" + periodInfor.TuThang.Replace("/", "")
                                + "_" + periodInfor.DenThang.Replace("/", "")
                                + "_" + versionXML + ".xml";
                        }
                        #endregion
                        #region Các tờ khai không lắp mã tiểu mục, KVĐC, NV và PL, có tiểu mục hạch toán, NV và PL bổ sung!
                        else if (periodInfor.menuID.Equals("93") || periodInfor.menuID.Equals("89") || periodInfor.menuID.Equals("44")
                            || periodInfor.menuID.Equals("42") || (SheetNameList.IndexOf("~" + periodInfor.menuID + "~") > 0))
                        {
                            // The sub-item tag and optional DonViTinhMa are used. Replace on
                            // TuThang and DenThang is again called without a null check.
                            FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "")
                            + "_" + tentieumuc + "_" + periodInfor.Nam
                            + "_" + periodInfor.TuThang.Replace("/", "")
                            + "_" + periodInfor.DenThang.Replace("/", "")
                            + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("95"))
                        {
                            // SoLan appears twice: once in the "bs" prefix and again after "_L".
                            FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + "_L" + periodInfor.SoLan + "_" + periodInfor.Nam + "_" +
                            versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("78") || periodInfor.menuID.Equals("U9"))
                        {
                            // Only 78 and U9 are tested here. DonViTinhMa follows the day range
                            // with its underscores even when empty.
                            FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + "_" + periodInfor.Nam + "_"
                            + periodInfor.TuNgay.Replace("/", "") + "_"
                            + periodInfor.DenNgay.Replace("/", "") + "_" + periodInfor.DonViTinhMa + "_" +
                            versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("K8") || periodInfor.menuID.Equals("03") || periodInfor.menuID.Equals("83")
                            || periodInfor.menuID.Equals("N8") || sheetNotIncludeDate.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                        {
                            // Same ">= 0" test as the official branch, because "~J3~" sits at
                            // index 0 of sheetNotIncludeDate.
                            FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + "_"
                                + periodInfor.Nam + "_"
                                + periodInfor.TuNgay.Replace("/", "") + "_"
                                + periodInfor.DenNgay.Replace("/", "")
                                + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("E8"))
                        {
                            // E8 inserts the raw TieuMucHachToanVal before Nam.
                            FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + "_" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Nam
                                    + "_" + periodInfor.TuNgay.Replace("/", "") + "_"
                                    + periodInfor.DenNgay.Replace("/", "")
                                    + "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("53"))
                        {
                            // Only 53 is tested here. 54 reaches the final else of this block.
                            FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + "_" + periodInfor.Nam + "_"
                            + periodInfor.TuNgay.Replace("/", "") + "_"
                            + periodInfor.DenNgay.Replace("/", "") + "_" + versionXML
                            + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("63"))
                        {
                            // Same two-step build as the official 63 branch, behind the "bs"+SoLan
                            // prefix.
                            FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + "_" + periodInfor.Nam;

                            #region "Ngay thanh lap"
                            CoSoMoiThanhLap = false;
                            NgayThanhLap = "";
                            if (periodInfor.dicVar.Count > 0)
                            {
                                CoSoMoiThanhLap = Convert.ToBoolean(periodInfor.dicVar["CoSoMoiThanhLap"]);
                                NgayThanhLap = (string)periodInfor.dicVar["NgayThanhLap"];
                                if (CoSoMoiThanhLap)
                                    FileName += "_CSM_" + NgayThanhLap.Replace("/", "");
                            }
                            #endregion

                            FileName += "_" + versionXML + ".xml";
                        }
                        else if (periodInfor.menuID.Equals("L1"))
                        {
                            // Same two-step build as the official L1 branch, including the
                            // optional tax-office text before Nam.
                            FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile
                                + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam;

                            #region "Ngay thanh lap"
                            CoSoMoiThanhLap = false;
                            NgayThanhLap = "";
                            if (periodInfor.dicVar.Count > 0)
                            {
                                CoSoMoiThanhLap = Convert.ToBoolean(periodInfor.dicVar["CoSoMoiThanhLap"]);
                                NgayThanhLap = (string)periodInfor.dicVar["NgayThanhLap"];
                                if (CoSoMoiThanhLap)
                                    FileName += "_CSM_" + NgayThanhLap.Replace("/", "");
                            }
                            #endregion

                            FileName += "_" + versionXML + ".xml";
                        }
                        else
                        {


                            if (periodInfor.menuID.Equals("I1") || periodInfor.menuID.Equals("L9") || periodInfor.menuID.Equals("I2"))
                            {
                                // I1, L9 and I2 keep "_L" plus LanXuatBan ahead of the tax-office
                                // text.
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + "_L" + periodInfor.LanXuatBan + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam
                               + "_" +
                               versionXML + ".xml";
                            }
                            else
                            {
                                // Generic supplementary yearly layout: optional tax-office text,
                                // then Nam.
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile
                                    + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.Nam
                                + "_" +
                                versionXML + ".xml";
                            }
                        }
                        #endregion
                    }
                    #endregion
                    #region Một số tờ khai bổ sung ngày!
                    else if (periodInfor.KieuKy == "D")
                    {
                        #region Các tờ khai ngày bổ sung có lắp mã tiểu mục vào key!
                        if (periodInfor.menuID.Equals("G4") || periodInfor.menuID.Equals("N5") || periodInfor.menuID.Equals("H5")
                            || periodInfor.menuID.Equals("O7") || periodInfor.menuID.Equals("P5") || periodInfor.menuID.Equals("U6") || "U8~".Contains(periodInfor.menuID))
                        {
                            // These menus take a fixed "bs_" prefix with no SoLan, followed by
                            // dataFile and the day. The Contains on "U8~" is a substring test on
                            // that text.
                            FileName = sFolder + "bs_" + dataFile + "_"
                            + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_"
                            + versionXML + ".xml";
                        }

                        #endregion
                        else
                        {
                            #region Các tờ khai ngày có nhập mã ĐVT, Số lần xuất bản và nhóm!
                            if (!HTKKFormater.isNullString(periodInfor.LanXuatBan) && !HTKKFormater.isNullString(periodInfor.TieuMucHachToanVal) && !HTKKFormater.isNullString(tentieumuc))
                            {
                                // Same parts as the official tagged day layout with LanXuatBan,
                                // behind the "bs"+SoLan prefix.
                                FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + tentieumuc + "_L" + periodInfor.LanXuatBan + "_" +
                            periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" +
                            versionXML + ".xml";
                            }
                            #endregion
                            #region
                            else if (HTKKFormater.isNullString(periodInfor.LanXuatBan) && !HTKKFormater.isNullString(periodInfor.TieuMucHachToanVal) && !HTKKFormater.isNullString(tentieumuc))
                            {
                                if (periodInfor.menuID.Equals("R6"))
                                {
                                    // R6 without LanXuatBan keeps the "_LHD" segment and leaves
                                    // out the tax-office text.
                                    FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + "_" + tentieumuc + "_LHD" + periodInfor.ToChucCNDNVonChuyenNhuong + "_"
                                    + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam
                                    + "_" + versionXML + ".xml";
                                }
                                else
                                {
                                    FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(periodInfor.DonViTinhMa) ? "_" + periodInfor.DonViTinhMa : "") + "_" + tentieumuc + "_"
                                    + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam
                                    + "_" + versionXML + ".xml";
                                }
                            }
                            #endregion
                            #region Các tờ khai ngày không nhập ĐVT, Số lần xuất bản và nhóm!
                            else
                            {
                                if (periodInfor.menuID.Equals("47") || periodInfor.menuID.Equals("K7"))
                                {
                                    // CTDC when the flag equals true; LNDC in every other case.
                                    FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + "_"
                                       + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_"
                                       + (periodInfor.CTDC == true ? "CTDC" : "LNDC") + "_" + versionXML + ".xml";
                                }
                                #region Tờ khai 03-TM
                                else if (periodInfor.menuID.Equals("T6") || periodInfor.menuID.Equals("U2"))
                                {
                                    // "_CN" plus the raw TieuMucHachToanVal comes before the day,
                                    // as in the official T6 branch.
                                    FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_CN" + periodInfor.TieuMucHachToanVal + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";

                                }
                                #endregion
                                #region Bảo Hiểm
                                else if (periodInfor.menuID.Equals("Y5"))
                                {
                                    // Y5 inserts TuNgay, slashes removed, between the "_CN" part
                                    // and the day.
                                    FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                        + "_CN" + periodInfor.TieuMucHachToanVal
                                        + "_" + periodInfor.TuNgay.Replace("/", "")
                                        + "_" + periodInfor.Ngay
                                        + periodInfor.Thang + periodInfor.Nam
                                        + "_" + versionXML + ".xml";
                                }
                                #endregion
                                #region Tờ khai 64 bổ sung ngày
                                else if (periodInfor.menuID.Equals("71") || periodInfor.menuID.Equals("D4"))
                                {
                                    if (TAX.HTKK.Utilities.Core.ConvertHelpers.ConvertToInt(periodInfor.Nam, 0) >= 2021 && !periodInfor.ThuHo.Equals(""))
                                    {
                                        // ThuHo is added only from the cutoff year on and only
                                        // when non-empty.
                                        FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                       + "_" + periodInfor.ThuHo
                                       + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                                    }
                                    else
                                    {
                                        FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                       + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                                    }
                                }
                                #endregion
                                #region Tờ khai NT
                                else if (periodInfor.menuID.Equals("R5"))
                                {
                                    // R5 keeps the raw TieuMucHachToanVal after the optional
                                    // tax-office text.
                                    FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                                + "_" + periodInfor.TieuMucHachToanVal
                                       + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";

                                }

                                #endregion

                                #region Các tờ khai ngày bổ sung còn lại!
                                else
                                {
                                    // Generic supplementary day layout: optional tax-office text,
                                    // then the day.
                                    FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "")
                                    + "_" + periodInfor.Ngay + periodInfor.Thang + periodInfor.Nam + "_" + versionXML + ".xml";
                                }
                                #endregion
                            }
                            #endregion
                        }
                    }

                    #endregion
                    #region Một số tờ khai bổ sung đến ngày!
                    else if (periodInfor.KieuKy == "D_D")
                    {
                        // Supplementary date-range names use TuNgay and DenNgay with slashes
                        // removed and no separate Nam segment.
                        FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_" + periodInfor.TuNgay.Replace("/", "")
                                + "_" + periodInfor.DenNgay.Replace("/", "")
                                + "_" + versionXML + ".xml";
                    }
                    #endregion
                    #region Một số tờ khai bổ sung Kỳ tính thuế ( 45, 69)
                    else if (periodInfor.KieuKy == "K")
                    {
                        // Supplementary K names use the padded Quy+Nam block marked "_K".
                        FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile + (!string.IsNullOrEmpty(GetNameNopTheoTinhCQT()) ? "_" + GetNameNopTheoTinhCQT() : "") + "_K" + string.Format("{0}{1}", periodInfor.Quy, periodInfor.Nam).PadLeft(6, '0')
                        + "_" + versionXML + ".xml";
                    }
                    #endregion
                    #region Tờ khai bổ sung trường hợp khác
                    else
                    {
                        // An unrecognised KieuKy gives only sFolder, the "bs"+SoLan prefix and
                        // dataFile, with no version or extension.
                        FileName = sFolder + "bs" + periodInfor.SoLan + "_" + dataFile;
                    }
                    #endregion
                }
                #endregion

                // The normalised version and the chosen layout are fully applied by this point.
                return FileName;
            }
            catch (Exception ex)
            {
                // The current method's name is obtained by reflection for the log entry. The
                // exception is then rethrown, so callers see the failure and receive no partial
                // name.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
    }
}
