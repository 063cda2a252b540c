using System.Collections.Generic;
using System.Xml;
using TAX.HTKK.Utilities.Entity;

namespace HTKK
{
    /// <summary>
    /// The state of the running program, shared by every window: the form picked in the menu, the
    /// taxpayer, the period entered, the declaration open and its business class. The menu click
    /// sets MenuID, xmlMenuNode and KieuKy; the period dialog fills TTPeriodInfo and DicSheet;
    /// opening a declaration fills ToKhaiInfo, TTinChung and InstanceClass.
    /// </summary>
    public static class WinSettings
    {
        // Chức năng (Menu@ID) đang làm việc
        public static string MenuID = "";
        // Nút <Menu> được chọn trong Menu.xml và toàn bộ Menu.xml
        public static XmlNode xmlMenuNode;
        public static XmlDataDocument xmlDocMenu;
        // Mã kiểu kỳ của màn hình chọn kỳ ("0", "12", "22", "35", ...)
        public static string KieuKy = "";
        // Phiên bản ứng dụng, ghi vào thuộc tính Version của file dữ liệu
        public static string VersionApp = "";

        public static HTKKPeriodInfo TTPeriodInfo = new HTKKPeriodInfo();
        public static HTKKCMCToKhaiInfo ToKhaiInfo = new HTKKCMCToKhaiInfo();
        public static HTKKCMCTTinChungInfo TTinChung = new HTKKCMCTTinChungInfo();
        public static HTKKHeaderInfo HTKKHeaderInfo = new HTKKHeaderInfo();
        // Đối tượng nghiệp vụ của tờ khai (TAX.HTKK.Business.<Class>)
        public static object InstanceClass;
        // Các sheet (tờ khai, phụ lục) đang làm việc, theo tên sheet
        public static Dictionary<string, int> DicSheet = new Dictionary<string, int>();
        // Mã chỉ tiêu của tờ khai bổ sung (MapMCT.xml)
        public static List<HTKKCMCKHBS> KHBS = new List<HTKKCMCKHBS>();
        // Phần XML các phụ lục dựng sẵn khi kết xuất
        public static string ExportingData = "";
        public static bool isReadDataXML;
        public static bool isActionPrint;

        public static frmWinToKhai myWinToKhai;
        public static frmHTKKSystems myHTKKSystems;
    }
}
