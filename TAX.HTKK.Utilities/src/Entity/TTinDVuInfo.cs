/*
 * Carries four independent string values, each in a private field behind a plain get/set property
 * with no checks or conversion.
 */
using System.Xml.Serialization;

namespace TAX.HTKK.Utilities.Entity
{
    public class TTinDVuInfo
    {
        private string ma_dvu;

        public string MaDVu
        {
            get { return ma_dvu; }
            set { ma_dvu = value; }
        }
        private string ten_dvu;

        public string TenDVu
        {
            get { return ten_dvu; }
            set { ten_dvu = value; }
        }
        private string phienban_dvu;

        public string PbanDVu
        {
            get { return phienban_dvu; }
            set { phienban_dvu = value; }
        }
        private string ttin_nha_ccap_dvu;

        public string TtinNhaCCapDVu
        {
            get { return ttin_nha_ccap_dvu; }
            set { ttin_nha_ccap_dvu = value; }
        }
        /// <summary>
        /// ham khoi tao
        /// </summary>
        public TTinDVuInfo()
        {
            // All four fields start as empty strings, so a property that was never set returns an
            // empty string instead of null.
            ma_dvu = "";
            ten_dvu = "";
            phienban_dvu = "";
            ttin_nha_ccap_dvu = "";
        }
    }
}
