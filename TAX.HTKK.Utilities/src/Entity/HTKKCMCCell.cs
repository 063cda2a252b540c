namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// What every template cell has, static or in a table row: its place on the sheet
    /// (CellTemplate), in the report (CellReport) and in an imported list (CellBangKe), the XPath
    /// of its value in the declaration (Path), its control type, default value and checks.
    /// </summary>
    public class HTKKCMCCell
    {
        public HTKKCMCCell()
        {
            Validate = new HTKKCMCValidate();
        }

        public HTKKCMCCellBasicInfo CellTemplate { get; set; }
        public HTKKCMCCellBasicInfo CellReport { get; set; }
        public HTKKCMCCellBasicInfo CellBangKe { get; set; }
        public string Path { get; set; }
        public string Controltype { get; set; }
        public string DefaultValue { get; set; }
        public string FieldName { get; set; }
        public HTKKCMCValidate Validate { get; set; }
    }
}
