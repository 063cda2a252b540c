namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// A column of a table row (a Cell of RowInfo): CellTemplate.ColIndex is its column. Columns
    /// tied to it are named by column letters: the one receiving the code of the chosen item
    /// (indexColumnSelectedValue), the child list (ChildValue) and the parent (ParentValue).
    /// </summary>
    public class HTKKCMCTableCellInfo : HTKKCMCCell
    {
        public string indexColumnSelectedValue { get; set; }
        public string ChildValue { get; set; }
        public string ParentValue { get; set; }
        public string Name { get; set; }
        public string MapCategory { get; set; }
        public string MappingType { get; set; }
    }
}
