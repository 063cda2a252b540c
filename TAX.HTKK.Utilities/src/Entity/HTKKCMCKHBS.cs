namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// An indicator of a supplementary declaration (KHBS): the cell it is read from, its code and
    /// caption, and whether a correction of it counts as an increase.
    /// </summary>
    public class HTKKCMCKHBS
    {
        public HTKKCMCKHBS()
        {
            Cell = new HTKKCMCCellBasicInfo();
        }

        public HTKKCMCCellBasicInfo Cell { get; set; }
        public string MaChiTieu { get; set; }
        public string TenChiTieu { get; set; }
        public string DieuChinhTang { get; set; }
    }
}
