/*
 * Provides static helpers that turn the current declaration settings, a transfer type and a
 * refund-period type code into short text fragments for file names. Only GetNameNopTheoTinhCQT
 * reads shared state, from WinSettings.ToKhaiInfo and WinSettings.TTPeriodInfo, so its result
 * depends on what was loaded there beforehand. Every helper returns an empty string when its input
 * matches no case.
 */
using System;
using System.Windows;
using System.Windows.Forms;


using TAX.HTKK.Business;


namespace HTKK
{
    /// <summary>
    /// Chứa các hàm hỗ trợ cho WInDoWork được gọi ở nhiều nơi trong ứng dụng.
    /// </summary>
    public partial class WinDoWorkEvent
    {

        public static string GetNameNopTheoTinhCQT()
        {
            if (!String.IsNullOrEmpty(WinSettings.ToKhaiInfo.NopTheoTinhCQT))
            {
                if (WinSettings.ToKhaiInfo.NopTheoTinhCQT == "1")
                {
                    // In mode "1" the province code takes priority, so MaTinh "01" yields
                    // "TINH01". maCQTQuanLy is used only when MaTinh is empty.
                    if (!String.IsNullOrEmpty(WinSettings.TTPeriodInfo.MaTinh))
                        return "TINH" + WinSettings.TTPeriodInfo.MaTinh;
                    else if (!String.IsNullOrEmpty(WinSettings.TTPeriodInfo.maCQTQuanLy))
                        return "CQTQL" + WinSettings.TTPeriodInfo.maCQTQuanLy;
                }
                else if (WinSettings.ToKhaiInfo.NopTheoTinhCQT == "2")
                {
                    // Modes "2" and "3" ignore MaTinh and build the prefix only from maCQTQuanLy.
                    if (!String.IsNullOrEmpty(WinSettings.TTPeriodInfo.maCQTQuanLy))
                        return "CQTQL" + WinSettings.TTPeriodInfo.maCQTQuanLy;
                }
                else if (WinSettings.ToKhaiInfo.NopTheoTinhCQT == "3")
                {
                    if (!String.IsNullOrEmpty(WinSettings.TTPeriodInfo.maCQTQuanLy))
                        return "CQTQL" + WinSettings.TTPeriodInfo.maCQTQuanLy;
                }
            }
            // This is reached for an empty flag, a flag outside "1" to "3", or an empty required
            // code.
            return "";
        }

        public static string GetSuffixByChuyenNhuong(int toChucCNDNVonChuyenNhuong)
        {
            switch (toChucCNDNVonChuyenNhuong)
            {
                case 1:
                    return "_BDS";
                
                case 2:
                    return "_TSK";
                
                // Case 3 yields the case 1 and case 2 suffixes joined together.
                case 3:
                    return "_BDSTSK";
                
                // Zero, negative and other values add no suffix.
                default:
                    return string.Empty;

            } 
        }

        public static string GetNameTheoKieuKyHoanThue(string kieuKyHT)
        {
            string nameTheoKKHT = "";

            // The comparison is an exact string match, so null, " 1" or "01" falls through and
            // returns "".
            if (kieuKyHT == "1")
            {
                nameTheoKKHT = "TT";
            }
            else if (kieuKyHT == "3")
            {
                nameTheoKKHT = "TQ";
            }
            else if (kieuKyHT == "4")
            {
                nameTheoKKHT = "QT";
            }
            else if (kieuKyHT == "2")
            {
                nameTheoKKHT = "QQ";
            }

            return nameTheoKKHT;
        }
    }
}
