namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// The 1-based sheet rows where a table starts (its first header row) and where its data rows
    /// start, on the entry sheet (Template), on the print layout (Report), and in an imported list
    /// (TaiBangKe). Read from the section's Location element.
    /// </summary>
    public class HTKKCMCDataLocation
    {
        public int TableTemplateRowStart { get; set; }
        public int TableReportRowStart { get; set; }
        public int DataLocationTemplateRowStart { get; set; }
        public int DataLocationReportRowStart { get; set; }
        public int DataLocationTaiBangKeRowStart { get; set; }
    }
}
