namespace TAX.HTKK.Utilities.Core
{
    /// <summary>A ward (xã/phường) of the new administrative map, under its province.</summary>
    public class DiaBanXa
    {
        public string MaXa { get; set; }
        public string TenXa { get; set; }
        public string MaTinh { get; set; }
        public string ParentCode { get; set; }
    }

    /// <summary>A tax office with a ward of its area; MoTa is the upper-case name of the province it serves.</summary>
    public class CQTDiaBan
    {
        public string MaCQT { get; set; }
        public string TenCQT { get; set; }
        public string MaXa { get; set; }
        public string MoTa { get; set; }
    }

    /// <summary>One old code and the new code that replaces it (Catalogue_Dia_Ban_*_Map.xml).</summary>
    public class MapDiaBan
    {
        public string MaCu { get; set; }
        public string MaMoi { get; set; }
    }
}
