/*
 * Holds three strings, two doubles and a deletion flag, all public and mutable.
 */
namespace TAX.HTKK.Utilities.Core
{
    public struct HOA_DON
    {
        public string tenHD;
        public string mauSoHD;
        public string kyHieuHD;
        public double tuSo;
        public double denso;
        public bool isDelete;
    }
}
