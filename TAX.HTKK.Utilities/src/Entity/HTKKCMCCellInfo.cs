namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// A static cell (a Cell of a Dynamic="0" section, or of a table's Header or Footer) with its
    /// value and the cells tied to it: the child list it fills (ChildCell), the cell receiving the
    /// code of the chosen item (CellSelectedValue) and the parent it depends on (ParentCell).
    /// </summary>
    public partial class HTKKCMCCellInfo : HTKKCMCCell
    {
        public string Value { get; set; }
        public HTKKCMCCellBasicInfo ChildCell { get; set; }
        public HTKKCMCCellBasicInfo CellSelectedValue { get; set; }
        public HTKKCMCCellBasicInfo ParentCell { get; set; }
        /// <summary>The cell's number by its template position (see HTKKFile.ConvertTemplateSoluong2ErrSolCode).</summary>
        public int IntOrder
        {
            get { return CellTemplate == null ? 0 : int.Parse(Core.HTKKFile.ConvertTemplateSoluong2ErrSolCode(CellTemplate)); }
        }
        public string Encode { get; set; }
        public string StaticCss { get; set; }
        public string CellName { get; set; }

        /// <summary>
        /// A copy whose positions can be moved without moving this cell's.
        /// </summary>
        internal HTKKCMCCellInfo Copy()
        {
            HTKKCMCCellInfo cell = (HTKKCMCCellInfo)MemberwiseClone();
            cell.CellTemplate = HTKKCMCCellBasicInfo.Copy(CellTemplate);
            cell.ChildCell = HTKKCMCCellBasicInfo.Copy(ChildCell);
            cell.CellSelectedValue = HTKKCMCCellBasicInfo.Copy(CellSelectedValue);
            cell.ParentCell = HTKKCMCCellBasicInfo.Copy(ParentCell);
            return cell;
        }

        /// <summary>
        /// Moves by delta rows each sheet position of the cell lying below fromRow (1-based): the
        /// cell itself and the cells tied to it. The report position stays.
        /// </summary>
        internal void IncrementRow(long fromRow, int delta)
        {
            foreach (HTKKCMCCellBasicInfo position in new HTKKCMCCellBasicInfo[] { CellTemplate, ChildCell, CellSelectedValue, ParentCell })
            {
                if (position != null && position.RowIndex > fromRow)
                    position.RowIndex += delta;
            }
        }
    }
}
