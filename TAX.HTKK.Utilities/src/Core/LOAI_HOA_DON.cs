/*
 * Pairs a string with an array of HOA_DON values, which stays null until assigned.
 */
namespace TAX.HTKK.Utilities.Core
{
    public struct LOAI_HOA_DON
    {
        public string loaiHD;
        public HOA_DON[] hoaDon;
    }
}
