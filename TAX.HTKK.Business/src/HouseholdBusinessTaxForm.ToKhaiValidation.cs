/*
 * Checks the first sheet of a household business tax declaration grid and colours cells that break
 * its rules. A single method first resets every cell it may mark, then runs the checks in order
 * and records the worst result in a local level (0 none, 1 yellow, 2 pink). That level sets the
 * first tab's colour at the end. Cell positions come from two sources: template locations in the
 * declaration info, and cell-id arrays, where the shift of cells below the first table depends on
 * that table's row count. Lookups use the _dmKSData list and the mineralEnvTaxCatalog dictionary
 * held by the partial class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TAX.HTKK.Utilities.Core;
using System.Windows.Forms;
using TAX.HTKK.Utilities.Entity;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using System.Drawing;

namespace TAX.HTKK.Business
{
    public partial class HouseholdBusinessTaxForm
    {
        /// <summary>
        /// Validates sheet 0 in place and returns nothing. The only visible results are cell marks
        /// and the colour of tab 0. PeriodInfo is used only by
        /// CheckChonPhuLucVaHinhThucKhongThoaMan, and TTinChung only for the ct12d/ct12dd code
        /// comparisons.
        /// </summary>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            // The level starts from the dictionary entry for key 0, or 0 when that key is absent.
            // Checks only raise it, and the final colour is taken from it.
            int levelwarning = 0;
            levelWarning.TryGetValue(0, out levelwarning);
            // The column indexes here are used with 1 subtracted wherever they address sheet cells
            // directly.
            int idxC = HTKKFile.ColumnLettersToIndex("C"); 
            int idxF = HTKKFile.ColumnLettersToIndex("F");
            int idxQ = HTKKFile.ColumnLettersToIndex("Q"); 
            string pathCt12b = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12b_soNha";
            string pathCt12c = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12c_tenPhuong";
            string pathCt12d = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_tenQuan";
            string pathCt12dd = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_tenTinh";
            string pathCt12ddMaTinh = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_maTinh";
            string pathCt12dMaQuan = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/Header/CT12/ct12d_maQuan";

             
            var colL212 = GeneralFunctions.ArrayCellId("L_212");
            var colL214 = GeneralFunctions.ArrayCellId("L_214");
            var colL216 = GeneralFunctions.ArrayCellId("L_216");
            var colL218 = GeneralFunctions.ArrayCellId("L_218");
            var colT212 = GeneralFunctions.ArrayCellId("T_212");
            var colT214 = GeneralFunctions.ArrayCellId("T_214");
            var colT216 = GeneralFunctions.ArrayCellId("T_216");
            var colT218 = GeneralFunctions.ArrayCellId("T_218");
            var idxAB = HTKKFile.ColumnLettersToIndex("AB");
            // This shifts every cell that sits below table 0 by the rows that table holds beyond
            // its first. With 3 rows the offset is 2, so each such cell is read two rows below its
            // array coordinate. Cell-id arrays hold the column at [0] and the row at [1].
            int dmqgOffset = ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count - 1;
            try
            {
                FarPoint.Win.Spread.SheetView sheet = winFpSpread.Sheets[0];
                // The texts passed to SetNodeBackGroundPink are read from column E of the last
                // sheet, at fixed zero-based rows (23, 21, 43, 45–48, 66, 67, 76). Each pair of
                // L/T cells gets its own text.
                String colorPinkD1 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[23, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String colorPinkA = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[21, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String colorPinkB2 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[43, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String colorPinkL212 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[45, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String colorPinkL214 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[46, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String colorPinkL216 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[47, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String colorPinkL218 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[48, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String colorPinkB3 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[66, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String colorPinkB4 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[67, HTKKFile.ColumnLettersToIndex("E") - 1].Text;
                String colorPinkB6 = winFpSpread.Sheets[winFpSpread.Sheets.Count - 1].Cells[76, HTKKFile.ColumnLettersToIndex("E") - 1].Text;

                String PinkB1 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_78"));
                String YellowB2 = HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_85"));
                
                // If a path has no static cell, Find returns null. The first CellTemplate access
                // then throws, the catch logs it, and validation stops before the tab colour is
                // set.
                HTKKCMCCellInfo cq_ct12b = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path == pathCt12b; });
                HTKKCMCCellInfo creqreport_ct12c = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path == pathCt12c; });
                HTKKCMCCellInfo cq_ct12d = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path == pathCt12d; });
                HTKKCMCCellInfo cq_ct12dd = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path == pathCt12dd; });
                HTKKCMCCellInfo cq_ct12dd_matinh = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path == pathCt12ddMaTinh; });
                HTKKCMCCellInfo cq_ct12d_maquan = ToKhaiInfo.SheetInfos[0].StaticCells.Find(delegate (HTKKCMCCellInfo cell) { return cell.Path == pathCt12dMaQuan; });
                // RemoveValidate runs on every fixed cell that later checks may mark, before any
                // check starts. Each run therefore begins from these cells without marks left by
                // an earlier run.
                HTKKFile.RemoveValidate(sheet, FirstDataLineCell[1], FirstDataLineCell[0], false);
                HTKKFile.RemoveValidate(sheet, SecondDataLineCell[1] + dmqgOffset, SecondDataLineCell[0], false);
                // Template row and column indexes both have 1 subtracted before they address the
                // sheet.
                HTKKFile.RemoveValidate(sheet, cq_ct12dd.CellTemplate.RowIndex - 1, cq_ct12dd.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sheet, cq_ct12d.CellTemplate.RowIndex - 1, cq_ct12d.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sheet, creqreport_ct12c.CellTemplate.RowIndex - 1, creqreport_ct12c.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sheet, cq_ct12b.CellTemplate.RowIndex - 1, cq_ct12b.CellTemplate.ColIndex - 1, false);
                HTKKFile.RemoveValidate(sheet, ContactNameCell[1] + dmqgOffset, ContactNameCell[0], false);
                HTKKFile.RemoveValidate(sheet, ContactTaxCodeCell[1] + dmqgOffset, ContactTaxCodeCell[0], false);
                HTKKFile.RemoveValidate(sheet, AddressCell[1] + dmqgOffset, AddressCell[0], false);
                HTKKFile.RemoveValidate(sheet, colL212[1] + dmqgOffset, colL212[0], false);
                HTKKFile.RemoveValidate(sheet, colL214[1] + dmqgOffset, colL214[0], false);
                HTKKFile.RemoveValidate(sheet, colL216[1] + dmqgOffset, colL216[0], false);
                HTKKFile.RemoveValidate(sheet, colL218[1] + dmqgOffset, colL218[0], false);
                HTKKFile.RemoveValidate(sheet, colT212[1] + dmqgOffset, colT212[0], false);
                HTKKFile.RemoveValidate(sheet, colT214[1] + dmqgOffset, colT214[0], false);
                HTKKFile.RemoveValidate(sheet, colT216[1] + dmqgOffset, colT216[0], false);
                HTKKFile.RemoveValidate(sheet, colT218[1] + dmqgOffset, colT218[0], false);
                #region k2

                String ct05TitleText = sheet.Cells[FirstDataLineCell[1], FirstDataLineCell[0]].Text.Trim();
                // Locked cells are never flagged even when they are empty. Only editable blanks
                // raise the level to 2.
                if (string.IsNullOrEmpty(ct05TitleText) && !sheet.Cells[FirstDataLineCell[1], FirstDataLineCell[0]].Locked) { HTKKFile.SetNodeBackGroundPink(sheet, FirstDataLineCell[1], FirstDataLineCell[0], colorPinkD1); levelwarning = 2; }

                // Column F of every row in table 0 is reset in a separate first loop. The second
                // loop then flags each unlocked row whose F text is blank after trimming.
                var crOffset = ToKhaiInfo.SheetInfos[0].Tables[0].Location.DataLocationTemplateRowStart;
                for (int cr = 0; cr < ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; cr++)
                {
                    HTKKFile.RemoveValidate(sheet, crOffset + cr - 1, idxF - 1, false);
                }

                for (int cr = 0; cr < ToKhaiInfo.SheetInfos[0].Tables[0].RowsValues.Count; cr++)
                {
                    if (!sheet.Cells[crOffset + cr - 1, idxF - 1].Locked && string.IsNullOrEmpty(sheet.Cells[crOffset + cr - 1, idxF - 1].Text.Trim()))
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, crOffset + cr - 1, idxF - 1, colorPinkD1);
                        levelwarning = 2;
                    }
                }

                double tongct09 = Convert.ToDouble(sheet.Cells[SecondDataLineCell[1] + dmqgOffset, SecondDataLineCell[0]].Value);
                if (tongct09 == 0 && !sheet.Cells[SecondDataLineCell[1] + dmqgOffset, SecondDataLineCell[0]].Locked) { HTKKFile.SetNodeBackGroundPink(sheet, SecondDataLineCell[1] + dmqgOffset, SecondDataLineCell[0], colorPinkD1); levelwarning = 2; }
                 
                double colL212Val = Convert.ToDouble(sheet.Cells[colL212[1] + dmqgOffset, colL212[0]].Value);
                double colL214Val = Convert.ToDouble(sheet.Cells[colL214[1] + dmqgOffset, colL214[0]].Value);
                double colL216Val = Convert.ToDouble(sheet.Cells[colL216[1] + dmqgOffset, colL216[0]].Value);
                double colL218Val = Convert.ToDouble(sheet.Cells[colL218[1] + dmqgOffset, colL218[0]].Value);
                double colT212Val = Convert.ToDouble(sheet.Cells[colT212[1] + dmqgOffset, colT212[0]].Value);
                double colT214Val = Convert.ToDouble(sheet.Cells[colT214[1] + dmqgOffset, colT214[0]].Value);
                double colT216Val = Convert.ToDouble(sheet.Cells[colT216[1] + dmqgOffset, colT216[0]].Value);
                double colT218Val = Convert.ToDouble(sheet.Cells[colT218[1] + dmqgOffset, colT218[0]].Value);
                // Each T value must not be below its paired L value. For example, L_212 = 500 and
                // T_212 = 300 marks both cells with the L_212 text. Equal values pass.
                if (colT212Val < colL212Val) { HTKKFile.SetNodeBackGroundPink(sheet, colL212[1] + dmqgOffset, colL212[0], colorPinkL212, 0); HTKKFile.SetNodeBackGroundPink(sheet, colT212[1] + dmqgOffset, colT212[0], colorPinkL212, 0); levelwarning = 2; }
                if (colT214Val < colL214Val) { HTKKFile.SetNodeBackGroundPink(sheet, colL214[1] + dmqgOffset, colL214[0], colorPinkL214, 0); HTKKFile.SetNodeBackGroundPink(sheet, colT214[1] + dmqgOffset, colT214[0], colorPinkL214, 0); levelwarning = 2; }
                if (colT216Val < colL216Val) { HTKKFile.SetNodeBackGroundPink(sheet, colL216[1] + dmqgOffset, colL216[0], colorPinkL216, 0); HTKKFile.SetNodeBackGroundPink(sheet, colT216[1] + dmqgOffset, colT216[0], colorPinkL216, 0); levelwarning = 2; }
                if (colT218Val < colL218Val) { HTKKFile.SetNodeBackGroundPink(sheet, colL218[1] + dmqgOffset, colL218[0], colorPinkL218, 0); HTKKFile.SetNodeBackGroundPink(sheet, colT218[1] + dmqgOffset, colT218[0], colorPinkL218, 0); levelwarning = 2; }

                // The address and contact checks run only when at least one of the three cells
                // holds true. Convert.ToBoolean treats a null value as false.
                if (Convert.ToBoolean(sheet.Cells[HKD_CNKDNopThueKhoan[1], HKD_CNKDNopThueKhoan[0]].Value) ||
                    Convert.ToBoolean(sheet.Cells[CNKDNopPs[1], CNKDNopPs[0]].Value) ||
                    Convert.ToBoolean(sheet.Cells[declaredPaymentCell[1], declaredPaymentCell[0]].Value))
                {

                    var valCt12b = sheet.Cells[cq_ct12b.CellTemplate.RowIndex - 1, cq_ct12b.CellTemplate.ColIndex - 1].Text.Trim();
                    // HTKKFormater.isNullString decides emptiness here. Unlocked blanks among
                    // ct12b, ct12c, ct12d and ct12dd are flagged with the same text.
                    if (HTKKFormater.isNullString(valCt12b) && !sheet.Cells[cq_ct12b.CellTemplate.RowIndex - 1, cq_ct12b.CellTemplate.ColIndex - 1].Locked) { HTKKFile.SetNodeBackGroundPink(sheet, cq_ct12b.CellTemplate.RowIndex - 1, cq_ct12b.CellTemplate.ColIndex - 1, colorPinkD1); levelwarning = 2; }

                    var valCt12c = sheet.Cells[creqreport_ct12c.CellTemplate.RowIndex - 1, creqreport_ct12c.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(valCt12c) && !sheet.Cells[creqreport_ct12c.CellTemplate.RowIndex - 1, creqreport_ct12c.CellTemplate.ColIndex - 1].Locked) { HTKKFile.SetNodeBackGroundPink(sheet, creqreport_ct12c.CellTemplate.RowIndex - 1, creqreport_ct12c.CellTemplate.ColIndex - 1, colorPinkD1); levelwarning = 2; }

                    string valCt12d = sheet.Cells[cq_ct12d.CellTemplate.RowIndex - 1, cq_ct12d.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(valCt12d) && !sheet.Cells[cq_ct12d.CellTemplate.RowIndex - 1, cq_ct12d.CellTemplate.ColIndex - 1].Locked) { HTKKFile.SetNodeBackGroundPink(sheet, cq_ct12d.CellTemplate.RowIndex - 1, cq_ct12d.CellTemplate.ColIndex - 1, colorPinkD1); levelwarning = 2; }

                    string valCt12dd = sheet.Cells[cq_ct12dd.CellTemplate.RowIndex - 1, cq_ct12dd.CellTemplate.ColIndex - 1].Text.Trim();
                    if (HTKKFormater.isNullString(valCt12dd) && !sheet.Cells[cq_ct12dd.CellTemplate.RowIndex - 1, cq_ct12dd.CellTemplate.ColIndex - 1].Locked) { HTKKFile.SetNodeBackGroundPink(sheet, cq_ct12dd.CellTemplate.RowIndex - 1, cq_ct12dd.CellTemplate.ColIndex - 1, colorPinkD1); levelwarning = 2; }

                    // Only one of the two code checks can run. The ct12d/maQuan check runs when
                    // ct12d is filled and unlocked and the two TTinChung codes differ. The else
                    // branch checks ct12dd/maTinh, and only when those codes are equal and ct12dd
                    // is filled and unlocked.
                    if (!HTKKFormater.isNullString(valCt12d) && !sheet.Cells[cq_ct12d.CellTemplate.RowIndex - 1, cq_ct12d.CellTemplate.ColIndex - 1].Locked && TTinChung.maCQTQuanLy != TTinChung.maCQTCapCuc )
                    {
                        string valCt12dQuan = sheet.Cells[cq_ct12d_maquan.CellTemplate.RowIndex - 1, cq_ct12d_maquan.CellTemplate.ColIndex - 1].Text.Trim();
                        // The entered code must be a prefix of maCQTQuanLy. For example, "101"
                        // passes against "10105" and "102" is flagged. An empty maQuan cell skips
                        // the check.
                        if (!string.IsNullOrEmpty(valCt12dQuan) && !TTinChung.maCQTQuanLy.StartsWith(valCt12dQuan))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, cq_ct12d.CellTemplate.RowIndex - 1, cq_ct12d.CellTemplate.ColIndex - 1, colorPinkB4);
                            levelwarning = 2;
                        }
                    } else

                    if (!HTKKFormater.isNullString(valCt12dd) && !sheet.Cells[cq_ct12dd.CellTemplate.RowIndex - 1, cq_ct12dd.CellTemplate.ColIndex - 1].Locked && TTinChung.maCQTQuanLy==TTinChung.maCQTCapCuc)
                    {
                        string valCt12dTinh = sheet.Cells[cq_ct12dd_matinh.CellTemplate.RowIndex - 1, cq_ct12dd_matinh.CellTemplate.ColIndex - 1].Text.Trim();

                        // In the same way, a non-empty maTinh value must be a prefix of
                        // maCQTCapCuc, or ct12dd is flagged with the B3 text.
                        if (!string.IsNullOrEmpty(valCt12dTinh) && !TTinChung.maCQTCapCuc.StartsWith(valCt12dTinh))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, cq_ct12dd.CellTemplate.RowIndex - 1, cq_ct12dd.CellTemplate.ColIndex - 1, colorPinkB3);
                            levelwarning = 2;
                        }
                    }
 

                    string val212 = sheet.Cells[ContactNameCell[1] + dmqgOffset, ContactNameCell[0]].Text.Trim();
                    string val214 = sheet.Cells[ContactTaxCodeCell[1] + dmqgOffset, ContactTaxCodeCell[0]].Text.Trim();
                    string val216 = sheet.Cells[AddressCell[1] + dmqgOffset, AddressCell[0]].Text.Trim();
                    // The three contact fields are all-or-nothing. If any one is filled, each
                    // empty one is flagged. If all three are blank, nothing is flagged.
                    if (!string.IsNullOrEmpty(val212) || !string.IsNullOrEmpty(val214) || !string.IsNullOrEmpty(val216))
                    {
                        if (string.IsNullOrEmpty(val212)) { HTKKFile.SetNodeBackGroundPink(sheet, ContactNameCell[1] + dmqgOffset, ContactNameCell[0], colorPinkD1); levelwarning = 2; }
                        if (string.IsNullOrEmpty(val214)) { HTKKFile.SetNodeBackGroundPink(sheet, ContactTaxCodeCell[1] + dmqgOffset, ContactTaxCodeCell[0], colorPinkD1); levelwarning = 2; }
                        if (string.IsNullOrEmpty(val216)) { HTKKFile.SetNodeBackGroundPink(sheet, AddressCell[1] + dmqgOffset, AddressCell[0], colorPinkD1); levelwarning = 2; }
                    }
                    // A filled tax code is also checked by ValidateBase.CheckMaSoThue. A failure
                    // marks the same cell with a different text, colorPinkA.
                    if (!string.IsNullOrEmpty(val214) )
                    {
                        if (!ValidateBase.CheckMaSoThue(val214))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, ContactTaxCodeCell[1] + dmqgOffset, ContactTaxCodeCell[0], colorPinkA);
                            levelwarning = 2;
                        }
                    } 
                }

                #endregion
                #region k3a  

                // table0 refers to Tables[1], not Tables[0]. The loop below resets columns C and Q
                // in every table from index 1 onward.
                HTKKCMCTableInfo table0 = ToKhaiInfo.SheetInfos[0].Tables[1];
                for (int k = 1; k < ToKhaiInfo.SheetInfos[0].Tables.Count; k++)
                {
                    var crTemOffset = ToKhaiInfo.SheetInfos[0].Tables[k].Location.DataLocationTemplateRowStart;
                    for (int cr = 0; cr < ToKhaiInfo.SheetInfos[0].Tables[k].RowsValues.Count; cr++)
                    {
                        HTKKFile.RemoveValidate(sheet, crTemOffset + cr - 1, idxC - 1, false);
                        HTKKFile.RemoveValidate(sheet, crTemOffset + cr - 1, idxQ - 1, false);
                    }
                }
                var cr_start = table0.Location.DataLocationTemplateRowStart;
                // The loop starts at cr = 1, so the first row of table0 is never flagged as a
                // duplicate. A row is marked when GetRowIndexInSViewByCompare finds more than one
                // row with the same C text. Two rows with equal codes both get marked.
                for (int cr = 1; cr < table0.RowsValues.Count; cr++)
                {
                    var valColMa = sheet.Cells[cr_start + cr - 1, idxC - 1].Text.Trim();
                    List<int> lstRowWasSaved = GeneralFunctions.GetRowIndexInSViewByCompare(sheet, table0, idxC, valColMa);
                    if (lstRowWasSaved.Count > 1)
                    {
                        HTKKFile.SetNodeBackGroundPink(sheet, cr_start + cr - 1, idxC - 1, colorPinkB2);
                        levelwarning = 2;
                    }
                }

                // Tables from index 2 onward are checked for duplicate C+Q pairs. Q is passed as
                // the string of its double value, so the pairs are compared as text.
                for (int k = 2; k < ToKhaiInfo.SheetInfos[0].Tables.Count; k++)
                {
                    var crTemOffset = ToKhaiInfo.SheetInfos[0].Tables[k].Location.DataLocationTemplateRowStart;
                    for (int cr = 1; cr < ToKhaiInfo.SheetInfos[0].Tables[k].RowsValues.Count; cr++)
                    {
                        var valColMa = sheet.Cells[crTemOffset + cr - 1, idxC - 1].Text.Trim();
                        var valCol36 = Convert.ToDouble(sheet.Cells[crTemOffset + cr - 1, idxQ - 1].Value);
                        List<int> lstCols = new List<int>();
                        lstCols.Add(idxC);
                        lstCols.Add(idxQ);
                        List<string> lstVals = new List<string>();
                        lstVals.Add(valColMa);
                        lstVals.Add(valCol36.ToString());
                        List<int> lstRowWasSaved = GeneralFunctions.GetRowIndexInSViewByCompares(sheet, ToKhaiInfo.SheetInfos[0].Tables[k], lstCols, lstVals);
                        if (lstRowWasSaved.Count > 1)
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, crTemOffset + cr - 1, idxC - 1, colorPinkB6);
                            HTKKFile.SetNodeBackGroundPink(sheet, crTemOffset + cr - 1, idxQ - 1, colorPinkB6);
                            levelwarning = 2;
                        }
                    }
                }

                // When this check returns false, tab 0 turns pink at once. The level is also set
                // to 2, so the final block keeps it pink.
                if (!CheckChonPhuLucVaHinhThucKhongThoaMan(sheet, PeriodInfo, ToKhaiInfo))
                {
                    sheet.FpSpread.TabStrip[0].BackColor = Color.Pink;
                    levelwarning = 2;
                }

                var cr_start3 = ToKhaiInfo.SheetInfos[0].Tables[2].Location.DataLocationTemplateRowStart;
                // The zero-based row used with GetValueCustom is source_crStart + cr. The marks
                // below use source_crStart + cr - 1 with uncorrected column letters, so these
                // calls must keep their own indexing when edited.
                var source_crStart = ConvertHelpers.ConvertToInt(cr_start3, 0);
                for (var cr = 0; cr < ToKhaiInfo.SheetInfos[0].Tables[2].RowsValues.Count; cr++)
                {
                    var valColMa = GeneralFunctions.GetValueCustom(sheet, source_crStart + cr, HTKKFile.ColumnLettersToIndex("AB"), "TextCellType");
                    var str_val36 = GeneralFunctions.GetValueCustom(sheet, source_crStart + cr, HTKKFile.ColumnLettersToIndex("Q"), "NumberCellType");

                    // The lookup runs only when column AB has a code and _dmKSData has entries. A
                    // matching entry whose thuesuat is empty or converts to 0 marks column C with
                    // the E_36 message.
                    if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0)
                    {
                        var dmks = _dmKSData.Find(x => x.masothue == valColMa);
                        if (dmks != null && (HTKKFormater.isNullString(dmks.thuesuat) || ConvertHelpers.ConvertToInt(dmks.thuesuat, 0) == 0))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, source_crStart + cr - 1, HTKKFile.ColumnLettersToIndex("C") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_36")));
                            levelwarning = 2;
                        }
                    }
                    // The price checks are skipped when Q converts to 0, so an empty amount is
                    // never compared.
                    if (!HTKKFormater.isNullString(valColMa) && _dmKSData != null && _dmKSData.Count > 0 && ConvertHelpers.ToNumber(str_val36, ".") != 0)
                    {
                        var checkCompare36 = true;
                        var dmks = _dmKSData.Find(x => x.masothue == valColMa);
                        if (dmks != null)
                        {
                            // A positive cqtgia replaces giatoithieu as the lower bound. For
                            // example, cqtgia 200 with Q 150 marks Q with E_35. With cqtgia 0,
                            // giatoithieu 100 and Q 80, Q is marked with E_34.
                            if (ConvertHelpers.ToNumber(dmks.cqtgia, ".") > 0)
                            {
                                checkCompare36 = false;
                                if (ConvertHelpers.ToNumber(str_val36, ".") < ConvertHelpers.ToNumber(dmks.cqtgia, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, source_crStart + cr - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_35")));
                                    levelwarning = 2;
                                }
                            }
                            if (checkCompare36 == true)
                            {
                                if (ConvertHelpers.ToNumber(str_val36, ".") < ConvertHelpers.ToNumber(dmks.giatoithieu, "."))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sheet, source_crStart + cr - 1, HTKKFile.ColumnLettersToIndex("Q") - 1, HTKKFile.GetMessage(sheet, GeneralFunctions.ArrayCellId("E_34")));
                                    levelwarning = 2;
                                }
                            }
                        }
                    }
                }

                foreach (var table in ToKhaiInfo.SheetInfos[0].Tables)
                {
                    var str_offset = table.Location.DataLocationTemplateRowStart;
                    for (int cr = 0; cr < table.RowsValues.Count; cr++)
                    {
                        var strValColMa = sheet.Cells[str_offset + cr - 1, idxC - 1].Text.Trim();
                        // Any code that starts with three dashes is flagged, in every table. The
                        // longer five-dash prefix is covered by the same test.
                        if (strValColMa.StartsWith("-----") || strValColMa.StartsWith("---"))
                        {
                            HTKKFile.SetNodeBackGroundPink(sheet, str_offset + cr - 1, idxC - 1, PinkB1);

                            levelwarning = 2;
                            
                        }
                    }
                }

                // Only the last table is range-checked. The AB code is matched against element 6
                // of each catalog row, and the first match wins.
                var tableLast = ToKhaiInfo.SheetInfos[0].Tables[ToKhaiInfo.SheetInfos[0].Tables.Count-1];
                var tableLastOffset= tableLast.Location.DataLocationTemplateRowStart;
                for (int cr = 0; cr < tableLast.RowsValues.Count; cr++)
                {
                    var valMaLoaiKhoangSan = sheet.Cells[tableLastOffset + cr - 1, idxAB - 1].Text.Trim();

                    var tn = sheet.Cells[tableLastOffset + cr - 1, idxQ - 1].Value;
                    if (!string.IsNullOrEmpty(valMaLoaiKhoangSan))
                    {
                        var valKS = mineralEnvTaxCatalog.Values.FirstOrDefault((r) =>
                        {
                            return r[6].ToString() == valMaLoaiKhoangSan;
                        });
                        // The match is used only when the row has more than 9 elements. Elements 8
                        // and 9 then serve as the lower and upper bounds, and the check is skipped
                        // unless both are positive.
                        if (valKS != null && valKS.Count() > 9)
                        {
                            // A Q value outside the inclusive range is marked yellow. For example,
                            // with bounds 10 and 50, Q = 60 is flagged. An empty Q converts to 0
                            // and so also falls below a positive lower bound.
                            if (ConvertHelpers.ConvertToDouble(valKS[8]) > 0 && ConvertHelpers.ConvertToDouble(valKS[9]) > 0 &&
                                (Convert.ToDouble(tn) > ConvertHelpers.ConvertToDouble(valKS[9]) || Convert.ToDouble(tn) < ConvertHelpers.ConvertToDouble(valKS[8])))
                            {
                                HTKKFile.SetNodeBackGroundYellow(sheet, tableLastOffset + cr - 1, idxQ - 1, YellowB2);
                                // A yellow result lowers nothing. It raises the level to 1 only
                                // when no pink mark has already set it to 2.
                                if (levelwarning != 2) levelwarning = 1;
                            }
                        }
                    }
                }
                // Tab 0 shows only the worst level reached: pink for 2, yellow for 1, and white
                // otherwise. A white tab also clears an earlier colour.
                if (levelwarning == 2) sheet.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (levelwarning == 1) sheet.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else sheet.FpSpread.TabStrip[0].BackColor = Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception is logged under this method's name. Cells marked before the
                // failure keep their marks, and the tab colour is left unchanged.
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
