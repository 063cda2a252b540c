namespace TAX.HTKK.Business
{
	public partial class CorporateTaxFormBinder
	{
		/// <summary>
		/// iRow and iCol are compared directly with CellTemplate.RowIndex and ColIndex, and
		/// view.Cells is addressed with those values minus one, so both arguments follow the same
		/// 1-based numbering as the templates. ToKhaiInfo must hold its sheet information at index
		/// 20, matching sheet 20 of the spread, because the cell paths are read from one and the
		/// formulas are written into the other. The method returns nothing; its only effect is the
		/// Formula property it sets on the matching cells.
		/// </summary>
		public void CellChange_20(FarPoint.Win.Spread.FpSpread winFpSpread, TAX.HTKK.Utilities.Entity.HTKKCMCToKhaiInfo ToKhaiInfo, TAX.HTKK.Utilities.Entity.HTKKCMCTTinChungInfo TTinChung, TAX.HTKK.Utilities.Entity.HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
		{
			// Any exception thrown by a lookup or a write ends the method at the catch below, so
			// formulas set before the failure stay as written and the later ones are skipped.
			try
			{
				// Index 20 is used both for the spread view and for ToKhaiInfo.SheetInfos, so the
				// two lists must stay aligned by position.
				FarPoint.Win.Spread.SheetView view = winFpSpread.Sheets[20];
				// This sheet information supplies the cell paths and the table layout, meaning
				// start rows and row counts, that every step below depends on.
				TAX.HTKK.Utilities.Entity.HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[20];
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo totalA = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12a"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo totalB = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12b"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo totalC = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12c"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo totalD = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II/ct12d"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec1A = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12a"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec1B = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12b"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec1C = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12c"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec1D = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1/ct12d"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec11A = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12a"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec11B = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12b"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec11C = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12c"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec11D = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.1/ct12d"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec12A = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12a"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec12B = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12b"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec12C = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12c"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec12D = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_1_1.2/ct12d"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec2A = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12a"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec2B = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12b"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec2C = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12c"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec2D = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2/ct12d"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec21A = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12a"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec21B = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12b"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec21C = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12c"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec21D = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.1/ct12d"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec22A = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12a"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec22B = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12b"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec22C = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12c"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec22D = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.2/ct12d"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec23A = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12a"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec23B = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12b"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec23C = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12c"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec23D = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.3/ct12d"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec24A = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12a"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec24B = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12b"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec24C = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12c"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec24D = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4/ct12d"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec241A = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12a"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec241B = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12b"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec241C = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12c"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec241D = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.1/ct12d"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec242A = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12a"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec242B = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12b"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec242C = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12c"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec242D = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.4_2.4.2/ct12d"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec25A = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12a"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec25B = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12b"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec25C = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12c"));
				TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo sec25D = sheetInfo.StaticCells.Find((TAX.HTKK.Utilities.Entity.HTKKCMCCellInfo cell) => cell.Path.Equals("PL_GDLK2-01/Muc_III/Dong_II_2_2.5/ct12d"));
				if (iRow == sec1A.CellTemplate.RowIndex || iRow == sec2A.CellTemplate.RowIndex)
				{
					// Each column test compares iCol with the matching cell's ColIndex, so only
					// the edited column gets a formula. The letters AG, AH, AI and AJ, which are
					// columns 33 to 36 in A1 notation, are fixed in the strings rather than
					// derived from iCol, so they must name the same columns as the a to d
					// templates.
					if (iCol == sec1A.CellTemplate.ColIndex)
					{
						// RowIndex is 1-based: the cell is addressed with RowIndex - 1, while the
						// A1 formula uses the value as it is. With totalA on row 14, sec1A on row
						// 15 and sec2A on row 20, this sets cell [13, iCol - 1] to AG15+AG20.
						view.Cells[totalA.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", sec1A.CellTemplate.RowIndex, sec2A.CellTemplate.RowIndex);
					}
					if (iCol == sec1B.CellTemplate.ColIndex)
					{
						view.Cells[totalB.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", sec1B.CellTemplate.RowIndex, sec2B.CellTemplate.RowIndex);
					}
					if (iCol == sec1C.CellTemplate.ColIndex)
					{
						view.Cells[totalC.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", sec1C.CellTemplate.RowIndex, sec2C.CellTemplate.RowIndex);
					}
					if (iCol == sec1D.CellTemplate.ColIndex)
					{
						view.Cells[totalD.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", sec1D.CellTemplate.RowIndex, sec2D.CellTemplate.RowIndex);
					}
				}
				else if (iRow == sec11A.CellTemplate.RowIndex || iRow == sec12A.CellTemplate.RowIndex)
				{
					if (iCol == sec11A.CellTemplate.ColIndex)
					{
						view.Cells[totalA.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", sec1A.CellTemplate.RowIndex, sec2A.CellTemplate.RowIndex);
						view.Cells[sec1A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", sec11A.CellTemplate.RowIndex, sec12A.CellTemplate.RowIndex);
					}
					if (iCol == sec11B.CellTemplate.ColIndex)
					{
						view.Cells[totalB.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", sec1B.CellTemplate.RowIndex, sec2B.CellTemplate.RowIndex);
						view.Cells[sec1B.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", sec11B.CellTemplate.RowIndex, sec12B.CellTemplate.RowIndex);
					}
					if (iCol == sec11C.CellTemplate.ColIndex)
					{
						view.Cells[totalC.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", sec1C.CellTemplate.RowIndex, sec2C.CellTemplate.RowIndex);
						view.Cells[sec1C.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", sec11C.CellTemplate.RowIndex, sec12C.CellTemplate.RowIndex);
					}
					if (iCol == sec11D.CellTemplate.ColIndex)
					{
						view.Cells[totalD.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", sec1D.CellTemplate.RowIndex, sec2D.CellTemplate.RowIndex);
						view.Cells[sec1D.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", sec11D.CellTemplate.RowIndex, sec12D.CellTemplate.RowIndex);
					}
				}
				else if (iRow == sec21A.CellTemplate.RowIndex || iRow == sec22A.CellTemplate.RowIndex || iRow == sec23A.CellTemplate.RowIndex || iRow == sec24A.CellTemplate.RowIndex || iRow == sec25A.CellTemplate.RowIndex)
				{
					if (iCol == sec21A.CellTemplate.ColIndex)
					{
						view.Cells[totalA.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", sec1A.CellTemplate.RowIndex, sec2A.CellTemplate.RowIndex);
						view.Cells[sec2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", sec21A.CellTemplate.RowIndex, sec22A.CellTemplate.RowIndex, sec23A.CellTemplate.RowIndex, sec24A.CellTemplate.RowIndex, sec25A.CellTemplate.RowIndex);
					}
					if (iCol == sec21B.CellTemplate.ColIndex)
					{
						view.Cells[totalB.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", sec1B.CellTemplate.RowIndex, sec2B.CellTemplate.RowIndex);
						view.Cells[sec2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", sec21A.CellTemplate.RowIndex, sec22A.CellTemplate.RowIndex, sec23A.CellTemplate.RowIndex, sec24A.CellTemplate.RowIndex, sec25A.CellTemplate.RowIndex);
					}
					if (iCol == sec21C.CellTemplate.ColIndex)
					{
						view.Cells[totalC.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", sec1C.CellTemplate.RowIndex, sec2C.CellTemplate.RowIndex);
						view.Cells[sec2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", sec21A.CellTemplate.RowIndex, sec22A.CellTemplate.RowIndex, sec23A.CellTemplate.RowIndex, sec24A.CellTemplate.RowIndex, sec25A.CellTemplate.RowIndex);
					}
					if (iCol == sec21D.CellTemplate.ColIndex)
					{
						view.Cells[totalD.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", sec1D.CellTemplate.RowIndex, sec2D.CellTemplate.RowIndex);
						view.Cells[sec2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", sec21A.CellTemplate.RowIndex, sec22A.CellTemplate.RowIndex, sec23A.CellTemplate.RowIndex, sec24A.CellTemplate.RowIndex, sec25A.CellTemplate.RowIndex);
					}
				}
				else if (iRow == sec241A.CellTemplate.RowIndex || iRow == sec242A.CellTemplate.RowIndex)
				{
					if (iCol == sec242A.CellTemplate.ColIndex)
					{
						view.Cells[totalA.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", sec1A.CellTemplate.RowIndex, sec2A.CellTemplate.RowIndex);
						view.Cells[sec2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", sec21A.CellTemplate.RowIndex, sec22A.CellTemplate.RowIndex, sec23A.CellTemplate.RowIndex, sec24A.CellTemplate.RowIndex, sec25A.CellTemplate.RowIndex);
						view.Cells[sec24A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", sec241A.CellTemplate.RowIndex, sec242A.CellTemplate.RowIndex);
					}
					if (iCol == sec242B.CellTemplate.ColIndex)
					{
						view.Cells[totalB.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", sec1B.CellTemplate.RowIndex, sec2B.CellTemplate.RowIndex);
						view.Cells[sec2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", sec21A.CellTemplate.RowIndex, sec22A.CellTemplate.RowIndex, sec23A.CellTemplate.RowIndex, sec24A.CellTemplate.RowIndex, sec25A.CellTemplate.RowIndex);
						view.Cells[sec24B.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", sec241B.CellTemplate.RowIndex, sec242B.CellTemplate.RowIndex);
					}
					if (iCol == sec242C.CellTemplate.ColIndex)
					{
						view.Cells[totalC.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", sec1C.CellTemplate.RowIndex, sec2C.CellTemplate.RowIndex);
						view.Cells[sec2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", sec21A.CellTemplate.RowIndex, sec22A.CellTemplate.RowIndex, sec23A.CellTemplate.RowIndex, sec24A.CellTemplate.RowIndex, sec25A.CellTemplate.RowIndex);
						view.Cells[sec24C.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", sec241C.CellTemplate.RowIndex, sec242C.CellTemplate.RowIndex);
					}
					if (iCol == sec242D.CellTemplate.ColIndex)
					{
						view.Cells[totalD.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", sec1D.CellTemplate.RowIndex, sec2D.CellTemplate.RowIndex);
						view.Cells[sec2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", sec21A.CellTemplate.RowIndex, sec22A.CellTemplate.RowIndex, sec23A.CellTemplate.RowIndex, sec24A.CellTemplate.RowIndex, sec25A.CellTemplate.RowIndex);
						view.Cells[sec24D.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", sec241D.CellTemplate.RowIndex, sec242D.CellTemplate.RowIndex);
					}
				}
				// Tables 1 to 8 are scanned after the branches above, on every call, and entry 0
				// is not visited. The loop does not stop at the first match, so a row that falls
				// inside several tables' ranges updates each of them.
				for (int index_ = 1; index_ < 9; index_++)
				{
					// The range check is inclusive at both ends. With DataLocationTemplateRowStart
					// 50 and three entries in RowsValues, rows 50 to 53 count as inside the table.
					if (iRow >= sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart && iRow <= sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart + sheetInfo.Tables[index_].RowsValues.Count)
					{
						if (index_ == 1 || index_ == 2)
						{
							if (iCol == sec11A.CellTemplate.ColIndex)
							{
								view.Cells[totalA.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", sec1A.CellTemplate.RowIndex, sec2A.CellTemplate.RowIndex);
								view.Cells[sec1A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", sec11A.CellTemplate.RowIndex, sec12A.CellTemplate.RowIndex);
								// The table sum goes to zero-based row start - 3, which is row
								// start - 2 in A1 terms, and covers rows start - 1 through start +
								// count. With start 50 and three rows this sets cell [47, iCol -
								// 1] to SUM(AG49:AG53), and the range widens as RowsValues grows.
								view.Cells[sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart + sheetInfo.Tables[index_].RowsValues.Count);
							}
							if (iCol == sec11B.CellTemplate.ColIndex)
							{
								view.Cells[totalB.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", sec1B.CellTemplate.RowIndex, sec2B.CellTemplate.RowIndex);
								view.Cells[sec1B.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", sec11B.CellTemplate.RowIndex, sec12B.CellTemplate.RowIndex);
								view.Cells[sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart + sheetInfo.Tables[index_].RowsValues.Count);
							}
							if (iCol == sec11C.CellTemplate.ColIndex)
							{
								view.Cells[totalC.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", sec1C.CellTemplate.RowIndex, sec2C.CellTemplate.RowIndex);
								view.Cells[sec1C.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", sec11C.CellTemplate.RowIndex, sec12C.CellTemplate.RowIndex);
								view.Cells[sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart + sheetInfo.Tables[index_].RowsValues.Count);
							}
							if (iCol == sec11D.CellTemplate.ColIndex)
							{
								view.Cells[totalD.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", sec1D.CellTemplate.RowIndex, sec2D.CellTemplate.RowIndex);
								view.Cells[sec1D.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", sec11D.CellTemplate.RowIndex, sec12D.CellTemplate.RowIndex);
								view.Cells[sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AJ{0}:AJ{1})", sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart + sheetInfo.Tables[index_].RowsValues.Count);
							}
						}
						else if (index_ == 3 || index_ == 4 || index_ == 5 || index_ == 8)
						{
							if (iCol == sec21A.CellTemplate.ColIndex)
							{
								view.Cells[totalA.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", sec1A.CellTemplate.RowIndex, sec2A.CellTemplate.RowIndex);
								view.Cells[sec2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", sec21A.CellTemplate.RowIndex, sec22A.CellTemplate.RowIndex, sec23A.CellTemplate.RowIndex, sec24A.CellTemplate.RowIndex, sec25A.CellTemplate.RowIndex);
								view.Cells[sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart + sheetInfo.Tables[index_].RowsValues.Count);
							}
							if (iCol == sec21B.CellTemplate.ColIndex)
							{
								view.Cells[totalB.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", sec1B.CellTemplate.RowIndex, sec2B.CellTemplate.RowIndex);
								view.Cells[sec2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", sec21A.CellTemplate.RowIndex, sec22A.CellTemplate.RowIndex, sec23A.CellTemplate.RowIndex, sec24A.CellTemplate.RowIndex, sec25A.CellTemplate.RowIndex);
								view.Cells[sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart + sheetInfo.Tables[index_].RowsValues.Count);
							}
							if (iCol == sec21C.CellTemplate.ColIndex)
							{
								view.Cells[totalC.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", sec1C.CellTemplate.RowIndex, sec2C.CellTemplate.RowIndex);
								view.Cells[sec2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", sec21A.CellTemplate.RowIndex, sec22A.CellTemplate.RowIndex, sec23A.CellTemplate.RowIndex, sec24A.CellTemplate.RowIndex, sec25A.CellTemplate.RowIndex);
								view.Cells[sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart + sheetInfo.Tables[index_].RowsValues.Count);
							}
							if (iCol == sec21D.CellTemplate.ColIndex)
							{
								view.Cells[totalD.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", sec1D.CellTemplate.RowIndex, sec2D.CellTemplate.RowIndex);
								view.Cells[sec2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", sec21A.CellTemplate.RowIndex, sec22A.CellTemplate.RowIndex, sec23A.CellTemplate.RowIndex, sec24A.CellTemplate.RowIndex, sec25A.CellTemplate.RowIndex);
								view.Cells[sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AJ{0}:AJ{1})", sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart + sheetInfo.Tables[index_].RowsValues.Count);
							}
						}
						else if (index_ == 6 || index_ == 7)
						{
							if (iCol == sec242A.CellTemplate.ColIndex)
							{
								view.Cells[totalA.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", sec1A.CellTemplate.RowIndex, sec2A.CellTemplate.RowIndex);
								view.Cells[sec2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}+AG{2}+AG{3}+AG{4}", sec21A.CellTemplate.RowIndex, sec22A.CellTemplate.RowIndex, sec23A.CellTemplate.RowIndex, sec24A.CellTemplate.RowIndex, sec25A.CellTemplate.RowIndex);
								view.Cells[sec24A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AG{0}+AG{1}", sec241A.CellTemplate.RowIndex, sec242A.CellTemplate.RowIndex);
								// For a table starting at row 70 with two entries, this sets cell
								// [67, iCol - 1] to SUM(AG69:AG72).
								view.Cells[sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AG{0}:AG{1})", sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart + sheetInfo.Tables[index_].RowsValues.Count);
							}
							if (iCol == sec242B.CellTemplate.ColIndex)
							{
								view.Cells[totalB.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", sec1B.CellTemplate.RowIndex, sec2B.CellTemplate.RowIndex);
								view.Cells[sec2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}+AH{2}+AH{3}+AH{4}", sec21A.CellTemplate.RowIndex, sec22A.CellTemplate.RowIndex, sec23A.CellTemplate.RowIndex, sec24A.CellTemplate.RowIndex, sec25A.CellTemplate.RowIndex);
								view.Cells[sec24B.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AH{0}+AH{1}", sec241B.CellTemplate.RowIndex, sec242B.CellTemplate.RowIndex);
								view.Cells[sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AH{0}:AH{1})", sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart + sheetInfo.Tables[index_].RowsValues.Count);
							}
							if (iCol == sec242C.CellTemplate.ColIndex)
							{
								view.Cells[totalC.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", sec1C.CellTemplate.RowIndex, sec2C.CellTemplate.RowIndex);
								view.Cells[sec2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}+AI{2}+AI{3}+AI{4}", sec21A.CellTemplate.RowIndex, sec22A.CellTemplate.RowIndex, sec23A.CellTemplate.RowIndex, sec24A.CellTemplate.RowIndex, sec25A.CellTemplate.RowIndex);
								view.Cells[sec24C.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AI{0}+AI{1}", sec241C.CellTemplate.RowIndex, sec242C.CellTemplate.RowIndex);
								view.Cells[sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AI{0}:AI{1})", sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart + sheetInfo.Tables[index_].RowsValues.Count);
							}
							if (iCol == sec242D.CellTemplate.ColIndex)
							{
								view.Cells[totalD.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", sec1D.CellTemplate.RowIndex, sec2D.CellTemplate.RowIndex);
								view.Cells[sec2A.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}+AJ{2}+AJ{3}+AJ{4}", sec21A.CellTemplate.RowIndex, sec22A.CellTemplate.RowIndex, sec23A.CellTemplate.RowIndex, sec24A.CellTemplate.RowIndex, sec25A.CellTemplate.RowIndex);
								view.Cells[sec24D.CellTemplate.RowIndex - 1, (int)iCol - 1].Formula = string.Format("AJ{0}+AJ{1}", sec241D.CellTemplate.RowIndex, sec242D.CellTemplate.RowIndex);
								view.Cells[sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 3, (int)iCol - 1].Formula = string.Format("SUM(AJ{0}:AJ{1})", sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart - 1, sheetInfo.Tables[index_].Location.DataLocationTemplateRowStart + sheetInfo.Tables[index_].RowsValues.Count);
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				// The exception is logged under the method's name and not rethrown, so the caller
				// gets no signal and the sheet keeps whatever formulas were set before the
				// failure.
				TAX.HTKK.Utilities.Core.HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
			}
		}
	}
}
