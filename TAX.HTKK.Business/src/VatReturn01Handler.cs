/*
 * Manages a multi-sheet FarPoint Spread workbook for one return form: sheet 0 holds the main
 * figures, sheets 1 to 5 hold tables that feed or mirror it, and sheet 6 receives values built
 * from the main sheet and a previous declaration. AutoBindData_0 prepares sheet 0 after data is
 * loaded. The CellChange_*, ButtonClick_0, Refresh_1 and ClearData_1 methods keep dependent cells,
 * locks and formulas in step when a cell changes or is clicked. isValidDuLieuTK runs one check per
 * sheet; each check marks cells through HTKKFile.SetNodeBackGroundPink or SetNodeBackGroundYellow
 * and colours that sheet's tab pink, yellow or white. Cell positions come either from fixed
 * strings turned by GeneralFunctions.ArrayCellId into zero-based [column,row] pairs, or from
 * one-based template indices in the HTKKCMC* descriptions, which is why most lookups subtract 1.
 * Most methods log and swallow exceptions, so a failing step only cuts short the rest of that
 * method.
 */
using FarPoint.Win.Spread;
using System;
using System.Collections.Generic;
using System.IO;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;
using System.Xml;
using System.Windows.Forms;
using System.Linq;
using TAX.HTKK.Utilities.Control;
using System.Drawing;

namespace TAX.HTKK.Business
{
	public class VatReturn01Handler
	{
		private string cellId_maTieuMuc = "L_14";
		/// <summary>
		/// Like every CellId_* property below, this re-parses its string on each read; element 0 is
		/// used as the zero-based column and element 1 as the zero-based row, as in Cells[id[1],
		/// id[0]].
		/// </summary>
		private int[] CellId_maTieuMuc
		{
			get
			{
				return GeneralFunctions.ArrayCellId(this.cellId_maTieuMuc);
			}
		}

		/// <summary>
		/// Checkbox cell read as a bool by AutoBindData_0 and checkTKChinh and matched against the
		/// active cell in ButtonClick_0; its state decides whether the cbbGiaHan cell can be
		/// edited.
		/// </summary>
		private string cellId_ckbGiaHan = "B_18";
		private int[] CellId_ckbGiaHan
		{
			get
			{
				return GeneralFunctions.ArrayCellId(this.cellId_ckbGiaHan);
			}
		}

		/// <summary>
		/// Stays locked unless the ckbGiaHan box is ticked; checkTKChinh marks it pink with message
		/// E_64 when the box is ticked but this cell's text is empty.
		/// </summary>
		private string cellId_cbbGiaHan = "D_20";
		private int[] CellId_cbbGiaHan
		{
			get
			{
				return GeneralFunctions.ArrayCellId(this.cellId_cbbGiaHan);
			}
		}

		/// <summary>
		/// Set to null by ButtonClick_0 when the ckbGiaHan box is unticked, together with a reset
		/// of the cbbGiaHan cell, so no value survives an untick.
		/// </summary>
		private string cellId_maGiaHan = "P_20";
		private int[] CellId_maGiaHan
		{
			get
			{
				return GeneralFunctions.ArrayCellId(this.cellId_maGiaHan);
			}
		}

		/// <summary>
		/// Checkbox cell: ticking it runs XuLyCheckboxCt21, which zeroes and locks ten cells of
		/// sheet 0, and while it stays ticked ConfirmAddAppendix1 and ConfirmAddAppendix3 both
		/// refuse.
		/// </summary>
		private string cellId_ct21 = "I_23";
		private int[] CellId_ct21
		{
			get
			{
				return GeneralFunctions.ArrayCellId(this.cellId_ct21);
			}
		}

		/// <summary>
		/// When CellChange_0 sees this cell edited and left with empty text, it writes 0 back, so
		/// the cell never stays blank after an edit.
		/// </summary>
		private string cellId_ct22 = "L_24";
		private int[] CellId_ct22
		{
			get
			{
				return GeneralFunctions.ArrayCellId(this.cellId_ct22);
			}
		}

		/// <summary>
		/// Together with ct29, ct30, ct32 and ct32a, a change in column J on this cell's row makes
		/// CellChange_0 copy ct34 into sheet 2 while that sheet is visible.
		/// </summary>
		private string cellId_ct26 = "J_30";
		private int[] CellId_ct26
		{
			get
			{
				return GeneralFunctions.ArrayCellId(this.cellId_ct26);
			}
		}

		private string cellId_ct29 = "J_32";
		private int[] CellId_ct29
		{
			get
			{
				return GeneralFunctions.ArrayCellId(this.cellId_ct29);
			}
		}

		/// <summary>
		/// Editing this cell makes CellChange_0 give ct31 the formula ROUND(J33*5/100,0), J33 being
		/// the address this field spells as J_33; checkTKChinh later warns when ct31 drifts from 5%
		/// of it.
		/// </summary>
		private string cellId_ct30 = "J_33";
		private int[] CellId_ct30
		{
			get
			{
				return GeneralFunctions.ArrayCellId(this.cellId_ct30);
			}
		}

		private string cellId_ct31 = "L_33";
		private int[] CellId_ct31
		{
			get
			{
				return GeneralFunctions.ArrayCellId(this.cellId_ct31);
			}
		}

		/// <summary>
		/// Editing this cell makes CellChange_0 give ct33 the formula ROUND(J34*10/100,0);
		/// checkTKChinh warns when ct33 drifts from 10% of this value.
		/// </summary>
		private string cellId_ct32 = "J_34";
		private int[] CellId_ct32
		{
			get
			{
				return GeneralFunctions.ArrayCellId(this.cellId_ct32);
			}
		}

		private string cellId_ct33 = "L_34";
		private int[] CellId_ct33
		{
			get
			{
				return GeneralFunctions.ArrayCellId(this.cellId_ct33);
			}
		}

		private string cellId_ct32a = "J_35";
		private int[] CellId_ct32a
		{
			get
			{
				return GeneralFunctions.ArrayCellId(this.cellId_ct32a);
			}
		}

		/// <summary>
		/// Its value is copied by CellChange_0 into sheet 2's static cell 6, and AutoBindData_0
		/// points sheet 2's G_14 cell at it through the formula reference J36.
		/// </summary>
		private string cellId_ct34 = "J_36";
		private int[] CellId_ct34
		{
			get
			{
				return GeneralFunctions.ArrayCellId(this.cellId_ct34);
			}
		}

		/// <summary>
		/// Depending on the path, this cell gets the formula M54 (strCellId_01_5_tong6), a stored
		/// value for LoaiToKhai "B" while sheet 1 is visible, or a reset to 0 in ClearData_1 and in
		/// Refresh_1 for action types other than 1.
		/// </summary>
		private string cellId_ct39 = "L_41";
		private int[] CellId_ct39
		{
			get
			{
				return GeneralFunctions.ArrayCellId(this.cellId_ct39);
			}
		}

		/// <summary>
		/// Kept in plain A1 form, without the underscore, because it is written straight into
		/// Formula properties rather than parsed by ArrayCellId.
		/// </summary>
		private string strCellId_01_5_tong6 = "M54";

		/// <summary>
		/// One-based column numbers: cell indexing subtracts 1 from them, while CellChange_0
		/// compares odrColJ directly with the one-based iCol it receives.
		/// </summary>
		private int odrColC = HTKKFile.ColumnLettersToIndex("C");
		private int odrColD = HTKKFile.ColumnLettersToIndex("D");
		private int odrColE = HTKKFile.ColumnLettersToIndex("E");
		private int odrColF = HTKKFile.ColumnLettersToIndex("F");
		private int odrColL = HTKKFile.ColumnLettersToIndex("L");
		private int odrColG = HTKKFile.ColumnLettersToIndex("G");
		private int odrColH = HTKKFile.ColumnLettersToIndex("H");
		private int odrColI = HTKKFile.ColumnLettersToIndex("I");
		private int odrColJ = HTKKFile.ColumnLettersToIndex("J");
		private int odrColK = HTKKFile.ColumnLettersToIndex("K");
		private int odrColM = HTKKFile.ColumnLettersToIndex("M");
		private int odrColP = HTKKFile.ColumnLettersToIndex("P");

		/// <summary>
		/// For the ct40 and ct43 entries of KHBS_LanTruoc, takes the number now shown at that
		/// entry's template cell on sheet 0 as the _truoc value and the entry's stored Value as the
		/// _sau value, then writes _sau, _truoc and _truoc minus _sau into the ct4, ct5 and ct6
		/// cells of sheet 6 located through sKHBSInfo. Example: sheet 0 shows 1,500 for ct40 and
		/// the stored Value is 1,200, so ct4 gets 1,200, ct5 gets 1,500 and ct6 gets 300.
		/// </summary>
		public void SummarizeTaxPayableAdjustment(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCSheetInfo KHBS_LanTruoc, HTKKCMCSheetInfo sKHBSInfo)
        {
            try
            {
				SheetView sView = winFpSpread.Sheets[6];
				SheetView svCurrent = winFpSpread.Sheets[0];
				double? _so_ct40_truoc = null;
				double? _so_ct40_sau = null;
				double? _so_ct43_truoc = null;
				double? _so_ct43_sau = null;

				for (int i = 0; i < KHBS_LanTruoc.StaticCells.Count; i++)
				{
					if (KHBS_LanTruoc.StaticCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct40")
					{
						// Template indices are one-based, hence the -1. The direct (double) cast
						// throws when the cell holds null or a non-double, and the catch then logs
						// it before sheet 6 has been touched.
						_so_ct40_truoc = (double)svCurrent.Cells[KHBS_LanTruoc.StaticCells[i].CellTemplate.RowIndex - 1, KHBS_LanTruoc.StaticCells[i].CellTemplate.ColIndex - 1].Value;
						// double.Parse uses the current culture and throws on a null or empty
						// Value, which also ends the method through the catch.
						_so_ct40_sau = double.Parse(KHBS_LanTruoc.StaticCells[i].Value);
					}
					else if (KHBS_LanTruoc.StaticCells[i].Path == "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct43")
					{
						_so_ct43_truoc = (double)svCurrent.Cells[KHBS_LanTruoc.StaticCells[i].CellTemplate.RowIndex - 1, KHBS_LanTruoc.StaticCells[i].CellTemplate.ColIndex - 1].Value;
						_so_ct43_sau = double.Parse(KHBS_LanTruoc.StaticCells[i].Value);
					}
				}
				// Each block runs only when its path was found in KHBS_LanTruoc; without a ct40
				// entry the three ct40 cells of sheet 6 keep whatever they held.
				if (_so_ct40_truoc != null)
				{
					for (int i = 0; i < sKHBSInfo.StaticCells.Count; i++)
					{
						if (sKHBSInfo.StaticCells[i].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct40/ct4")
						{
							sView.Cells[sKHBSInfo.StaticCells[i].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[i].CellTemplate.ColIndex - 1].Value = _so_ct40_sau;
						}
						else if (sKHBSInfo.StaticCells[i].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct40/ct5")
						{
							sView.Cells[sKHBSInfo.StaticCells[i].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[i].CellTemplate.ColIndex - 1].Value = _so_ct40_truoc;
						}
						else if (sKHBSInfo.StaticCells[i].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct40/ct6")
						{
							// Both nullables were set in the same branch, so this subtraction
							// never yields null here.
							sView.Cells[sKHBSInfo.StaticCells[i].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[i].CellTemplate.ColIndex - 1].Value = _so_ct40_truoc - _so_ct40_sau;
						}
					}
				}
				if (_so_ct43_truoc != null)
				{
					for (int i = 0; i < sKHBSInfo.StaticCells.Count; i++)
					{
						if (sKHBSInfo.StaticCells[i].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct43/ct4")
						{
							sView.Cells[sKHBSInfo.StaticCells[i].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[i].CellTemplate.ColIndex - 1].Value = _so_ct43_sau;
						}
						else if (sKHBSInfo.StaticCells[i].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct43/ct5")
						{
							sView.Cells[sKHBSInfo.StaticCells[i].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[i].CellTemplate.ColIndex - 1].Value = _so_ct43_truoc;
						}
						else if (sKHBSInfo.StaticCells[i].Path == "PL01_KHBS/NDUNGKHAIBOSUNGDIEUCHINH/TongHopDCTangGiamPNop/ct43/ct6")
						{
							sView.Cells[sKHBSInfo.StaticCells[i].CellTemplate.RowIndex - 1, sKHBSInfo.StaticCells[i].CellTemplate.ColIndex - 1].Value = _so_ct43_truoc - _so_ct43_sau;
						}
					}
				}
			}
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

		/// <summary>
		/// The // XPath searches the whole document that xmlNode belongs to and takes the first
		/// tieuMucHachToan element; when none exists, or the period value is null or empty, the XML
		/// keeps its current text.
		/// </summary>
		public void ExportXML_0(HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode tieuMucHachToan_Node = xmlNode.SelectSingleNode("//tieuMucHachToan");
                if ((tieuMucHachToan_Node != null) && !string.IsNullOrEmpty(PeriodInfo.TieuMucHachToanVal))
                {
                    tieuMucHachToan_Node.InnerText = PeriodInfo.TieuMucHachToanVal;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Returns string.Empty on every path, which callers receive as no error message.
        /// </summary>
        public string CheckPeriod(HTKKPeriodInfo PeriodInfo, XmlNode TTinChungNode)
        {
            string errorXmlMessage = string.Empty;
            try
            {
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                errorXmlMessage = string.Empty;
            }
            return errorXmlMessage;
        }

        /// <summary>
        /// Prepares sheet 0 after data is bound: sets the cbbGiaHan lock from the ckbGiaHan box,
        /// writes the K_53 flag and L_14 text from PeriodInfo, reapplies the ct21 checkbox effects
        /// without prompting, loads the previous period value into P24, wires ct39 and two sheet 2
        /// formulas, applies the L45/L47 rule, and for LoaiToKhai "B" may replace ct39 by a stored
        /// value. All steps share one try, so a failure in any of them, such as
        /// GetPreperiod_CT43Value rethrowing, skips every step after it.
        /// </summary>
        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                bool checkGiaHan = false;
                try
                {
                    // The cast throws when the cell holds null or a non-bool; the inner catch logs
                    // it and checkGiaHan stays false, so the combo cell ends up locked.
                    checkGiaHan = (bool)sView.Cells[CellId_ckbGiaHan[1], CellId_ckbGiaHan[0]].Value;
                }
                catch (Exception ex)
                {
                    HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                }
                if (checkGiaHan)
                    sView.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Locked = false;
                else
                    sView.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Locked = true;
                
                // Writes 1 when LoaiToKhai is exactly "C" and 0 for any other value, including
                // "B".
                sView.Cells[GeneralFunctions.ArrayCellId("K_53")[1], GeneralFunctions.ArrayCellId("K_53")[0]].Value = PeriodInfo.LoaiToKhai == "C" ? 1 : 0;

                sView.Cells[GeneralFunctions.ArrayCellId("L_14")[1], GeneralFunctions.ArrayCellId("L_14")[0]].Text = PeriodInfo.TieuMucHachToanVal;

                // Passing isBindData true skips the confirmation dialog, so a ticked box loaded
                // from data re-zeroes its cells silently.
                XuLyCheckboxCt21(sView.FpSpread, true, ToKhaiInfo, TTinChung.mst, DicSheet);

                // Zero-based row 23 is A1 row 24, so with columns L and P these indices address
                // L24 and P24, matching the P24 text of the formula set below.
                int rowIndex = 23;
                int columIndex = odrColL - 1;
                int columnCT43 = odrColP - 1;

                // Null, meaning the return is not of type "C" or no earlier file matched, becomes
                // 0 here.
                double _val_ct43 = GetPreperiod_CT43Value(PeriodInfo, ToKhaiInfo, HeaderInfo) ?? 0;
                sView.Cells[rowIndex, columnCT43].Value = _val_ct43;

                // When values come from a data file or the type is "B", L24 keeps a plain value
                // instead of following P24.
                if (ToKhaiInfo.SheetInfos[0].IsReadDataFile || PeriodInfo.LoaiToKhai == "B")
                {
                    //Reset Formula
                    sView.Cells[rowIndex, columIndex].ResetFormula();
                }
                else
                {
                    sView.Cells[rowIndex, columIndex].Formula = "P24";
                }
                // ct39 follows M54 only when sheet 1's description exists; for "B" the cell is
                // locked as well, and any other combination leaves it as it was.
                if ((ToKhaiInfo.SheetInfos[1] != null) && (PeriodInfo.LoaiToKhai == "C"))
                {
                    sView.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = strCellId_01_5_tong6;
                }
                else if (PeriodInfo.LoaiToKhai == "B")
                {
                    if (ToKhaiInfo.SheetInfos[1] != null)
                    {
                        sView.Cells[CellId_ct39[1], CellId_ct39[0]].Formula = strCellId_01_5_tong6;
                    }
                    sView.Cells[CellId_ct39[1], CellId_ct39[0]].Locked = true;
                }
                // The quoted sheet name keeps the cross-sheet reference valid when the name
                // contains spaces; sheet 2's G_12 mirrors L45 of this sheet and G_14 mirrors J36.
                sView.FpSpread.Sheets[2].Cells[GeneralFunctions.ArrayCellId("G_12")[1], GeneralFunctions.ArrayCellId("G_12")[0]].Formula = "'" + sView.SheetName + "'!L45";
                sView.FpSpread.Sheets[2].Cells[GeneralFunctions.ArrayCellId("G_14")[1], GeneralFunctions.ArrayCellId("G_14")[0]].Formula = "'" + sView.SheetName + "'!J36";

                XuLyChiTieu40(sView, ToKhaiInfo.SheetInfos[0], true);

                if (PeriodInfo.LoaiToKhai == "B")
                {
                    if (sView.FpSpread.Sheets[1].Visible)
                    {
                        // The stored value at static cell index 20 replaces the M54 formula set
                        // above, and ResetFormula runs first so recalculation cannot overwrite
                        // that number. An empty stored value makes double.Parse throw into the
                        // outer catch.
                        double ct39_value = double.Parse(ToKhaiInfo.SheetInfos[0].StaticCells[20].Value);
                        sView.Cells[CellId_ct39[1], CellId_ct39[0]].ResetFormula();
                        sView.Cells[CellId_ct39[1], CellId_ct39[0]].Value = ct39_value;
                    }
                    else
                    {
                        sView.Cells[CellId_ct39[1], CellId_ct39[0]].Locked = true;
                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// After an XML import, ticks the B_18 checkbox when static cell 37 of sheet 0's
        /// description has a non-empty value and unticks it otherwise; unlike most methods here it
        /// rethrows after logging.
        /// </summary>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                SheetView sView = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[0];
                sView.Cells[GeneralFunctions.ArrayCellId("B_18")[1], GeneralFunctions.ArrayCellId("B_18")[0]].Value = (!string.IsNullOrEmpty(sInfo.StaticCells[37].Value));


            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Passes sheet n of the workbook to the check for sheet n, from 0 to 5. Each check catches
        /// its own exceptions and colours its own tab, so when the method completes it returns true
        /// and the verdict shows only through cell and tab colours. The levelWarning entries seed
        /// each check's starting level and are never written back.
        /// </summary>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {

            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);

            checkPL1_5(winFpSpread.Sheets[1], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            checkPL1_6(winFpSpread.Sheets[2], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            checkPL1_7(winFpSpread.Sheets[3], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            checkPL1_1TD(winFpSpread.Sheets[4], ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);

            checkPL1_2TD(winFpSpread.Sheets[5], ToKhaiInfo, TTinChung, PeriodInfo, HeaderInfo, levelWarning);

            return true;
        }

        /// <summary>
        /// Returns true as soon as one row of sheet 1's first table has text that
        /// HTKKFormater.isNullString treats as empty in the column of row cell 3, false when every
        /// row is filled or there are no rows, and true when anything throws.
        /// </summary>
        public bool SetActivePrintSheet_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                bool enabled = false;
                SheetView sOldView = winFpSpread.Sheets[1];
                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                // DataLocationTemplateRowStart is one-based, so rowStart is the zero-based Spread
                // row of the first data row, and row i of RowsValues sits at rowStart + i.
                int rowStart = tInfo.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rInfo = tInfo.RowsInfo;

                string valueCell = "";
                int c1 = rInfo.Cells[3].CellTemplate.ColIndex - 1;

                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    valueCell = sOldView.Cells[rowStart + i, c1].Text;
                    if (HTKKFormater.isNullString(valueCell))
                    {
                        enabled = true;
                        break;
                    }

                }

                return enabled;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return true;
            }
        }


        /// <summary>
        /// Validates sheet 0: an error when the ckbGiaHan box is ticked but cbbGiaHan is empty, and
        /// warnings when L33 is not close to 5% of J33 or L34 not close to 10% of J34. The highest
        /// level reached colours tab 0.
        /// </summary>
        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                //0 là không có gì
                //1 là có cảnh báo
                //2 là có lỗi
                int level = 0;

                // TryGetValue leaves level at 0 when key 0 is missing; a caller-supplied 1 or 2
                // keeps the tab coloured even when every check here passes.
                levelWarning.TryGetValue(0, out level);


                // These locals hide the fields of the same names and already have 1 subtracted, so
                // they index cells directly.
                int odrColI = HTKKFile.ColumnLettersToIndex("I") - 1;
                int odrColJ = HTKKFile.ColumnLettersToIndex("J") - 1;
                int odrColL = HTKKFile.ColumnLettersToIndex("L") - 1;
                int odrColK = HTKKFile.ColumnLettersToIndex("K") - 1;


                // Zero-based rows 32 and 33 are A1 rows 33 and 34, so T, V, T17 and V17 read J33,
                // L33, J34 and L34, the cells that CellChange_0 ties together with the 5% and 10%
                // formulas.
                int rowI = 23;
                int rowJ = 32;
                int rowK = 32;
                int rowL = 33;
                int rowM = 33;
                int rowPK = 50;

                double T = Convert.ToDouble(sView.Cells[rowJ, odrColJ].Value);
                double V = Convert.ToDouble(sView.Cells[rowK, odrColL].Value);
                double T17 = Convert.ToDouble(sView.Cells[rowL, odrColJ].Value);
                double V17 = Convert.ToDouble(sView.Cells[rowM, odrColL].Value);
                string ma_pk_ke_khai = sView.Cells[rowPK, odrColK].Text;

                bool checkGiaHan = false;
                try
                {
                    checkGiaHan = (bool)sView.Cells[CellId_ckbGiaHan[1], CellId_ckbGiaHan[0]].Value;
                }
                catch (Exception ex)
                {
                    HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                }
                string cbbGH = sView.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Text;
                // The error needs both a ticked box and an empty combo text; every other
                // combination clears any earlier mark on the combo cell.
                if (checkGiaHan && string.IsNullOrEmpty(cbbGH))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_cbbGiaHan[1], CellId_cbbGiaHan[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_64")));
                    level = 2;
                }
                else
                    HTKKFile.RemoveValidate(sView, CellId_cbbGiaHan[1], CellId_cbbGiaHan[0], false);

                // Tolerance is 0.01% of |T| capped at 100,000. Example: T = 1,000,000 gives a
                // tolerance of 100, so |V| must lie between 49,900 and 50,100; T = 2,000,000,000
                // gives 200,000, capped to 100,000. With T = 0 the tolerance is 0 and any non-zero
                // V is flagged.
                double tolerance = Math.Abs(T) * 0.0001 < 100000 ? Math.Abs(T) * 0.0001 : 100000;
                // Absolute values are compared, so the signs of V and T do not matter; a mismatch
                // is only a warning and never lowers a level of 2.
                if (Math.Abs(V) > Math.Abs(T) * 0.05 + tolerance || Math.Abs(V) < Math.Abs(T) * 0.05 - tolerance)
                {
                    HTKKFile.SetNodeBackGroundYellow(sView, rowK, odrColL, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_15")));
                    if (level == 0)
                        level = 1;
                }
                else
                    HTKKFile.RemoveValidate(sView, rowK, odrColL, false);

                // Same rule at 10%: T17 = 300,000 gives a tolerance of 30 and accepts |V17| from
                // 29,970 to 30,030.
                tolerance = Math.Abs(T17) * 0.0001 < 100000 ? Math.Abs(T17) * 0.0001 : 100000;
                if (Math.Abs(V17) > Math.Abs(T17) * 0.1 + tolerance || Math.Abs(V17) < Math.Abs(T17) * 0.1 - tolerance)
                {
                    HTKKFile.SetNodeBackGroundYellow(sView, rowM, odrColL, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_16")));

                    if (level == 0)
                        level = 1;
                }
                else
                    HTKKFile.RemoveValidate(sView, rowM, odrColL, false);

                // Pink wins over yellow; white appears only when neither the checks here nor the
                // incoming level raised it.
                if (level == 2)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[0].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[0].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates each row of sheet 1's first table. Rows that need no checks lose their marks;
        /// other rows need values in row cells 0, 2, 3 and 4, a number above 0 in row cell 6, and a
        /// date in row cell 1 that parses with a full year and is not after today.
        /// </summary>
        private void checkPL1_5(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                //0 là không có gì
                //1 là có cảnh báo
                //2 là có lỗi
                int level = 0;

                levelWarning.TryGetValue(1, out level);

                // The level was read before this test, but a hidden sheet returns here with its
                // marks and tab colour as they were.
                if (!sView.FpSpread.Sheets[1].Visible)
                    return;

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[1];
                HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                int rowStart = tInfo.Location.DataLocationTemplateRowStart - 1;
                HTKKCMCRowInfo rInfo = tInfo.RowsInfo;

                int c_1 = rInfo.Cells[0].CellTemplate.ColIndex - 1;
                int c_2 = rInfo.Cells[1].CellTemplate.ColIndex - 1;
                int c_3 = rInfo.Cells[2].CellTemplate.ColIndex - 1;
                int c_4 = rInfo.Cells[3].CellTemplate.ColIndex - 1;
                int c_5 = rInfo.Cells[4].CellTemplate.ColIndex - 1;
                int c_6 = rInfo.Cells[5].CellTemplate.ColIndex - 1;
                int c_7 = rInfo.Cells[6].CellTemplate.ColIndex - 1;
                int c_8 = rInfo.Cells[7].CellTemplate.ColIndex - 1;

                string[] cW = new string[8];
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    cW[0] = sView.Cells[rowStart + i, c_1].Text;
                    cW[1] = sView.Cells[rowStart + i, c_2].Text;
                    cW[2] = sView.Cells[rowStart + i, c_3].Text;
                    cW[3] = sView.Cells[rowStart + i, c_4].Text;
                    cW[4] = sView.Cells[rowStart + i, c_5].Text;
                    cW[5] = sView.Cells[rowStart + i, c_6].Text;
                    cW[6] = sView.Cells[rowStart + i, c_7].Text;
                    cW[7] = sView.Cells[rowStart + i, c_8].Text;
                    // HaveToValidateRow receives the row description and the eight texts in
                    // template order; false means the row needs no checks.
                    bool flagNotNullRow = GeneralFunctions.HaveToValidateRow(rInfo, cW);

                    // A skipped row clears six of the eight columns; the columns of row cells 5
                    // and 7 keep any earlier marks.
                    if (!flagNotNullRow)
                    {
                        HTKKFile.RemoveValidate(sView, rowStart + i, c_1, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, c_2, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, c_3, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, c_4, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, c_5, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, c_7, false);
                        continue;
                    }

                    // Row cells 0 and 2 are tested with HTKKFormater.isNullString on the texts
                    // read above, while row cells 3 and 4 below use string.IsNullOrEmpty on the
                    // live cell text.
                    if (HTKKFormater.isNullString(cW[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, c_1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, rowStart + i, c_1, false);
                    }

                    if (HTKKFormater.isNullString(cW[2]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, c_3, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, rowStart + i, c_3, false);
                    }


                    if (string.IsNullOrEmpty(sView.Cells[rowStart + i, c_4].Text))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, c_4, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, rowStart + i, c_4, false);

                    if (string.IsNullOrEmpty(sView.Cells[rowStart + i, c_5].Text))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, c_5, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, rowStart + i, c_5, false);

                    double vw = Convert.ToDouble(sView.Cells[rowStart + i, c_7].Value);
                    if (vw > 0)
                        HTKKFile.RemoveValidate(sView, rowStart + i, c_7, false);
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, c_7, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                        level = 2;
                    }

                    string strNgay = sView.Cells[rowStart + i, c_2].Text;
                    if (!string.IsNullOrEmpty(strNgay))
                    {
                        bool isYYYYEnough = false;
                        // isYYYYEnough false gives message 0071; a date later than today's date
                        // gives E_55, so today itself passes.
                        DateTime dNgayLapTK = HTKKFormater.ConvertToDateTime(strNgay, out isYYYYEnough);
                        if (!isYYYYEnough)
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, c_2, HTKKFile.GetMessage("0071"));
                            level = 2;
                        }
                        else
                        {
                            if (dNgayLapTK > DateTime.Now.Date)
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, c_2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_55")));
                                level = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, rowStart + i, c_2, false);
                        }
                    }
                    else
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, c_2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                        level = 2;
                    }

                }

                if (level == 2)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[1].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[1].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates sheet 2. In each row that needs checks, columns C, E and F are required and a
        /// non-empty D must pass ValidateBase.CheckMaSoThue; afterwards, when sheet 0's L45 text is
        /// "0", static cells ct16 and ct18 must be zero.
        /// </summary>
        private void checkPL1_6(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                //0 là không có gì
                //1 là có cảnh báo
                //2 là có lỗi
                int level = 0;

                levelWarning.TryGetValue(2, out level);

                if (!sView.FpSpread.Sheets[2].Visible)
                    return;

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[2];

                HTKKCMCTableInfo tInfo = sInfo.Tables[0];

                int rowStart = tInfo.Location.DataLocationTemplateRowStart - 1;

                // Eleven texts in the order C, D, E, F, L, G, H, I, J, K, M, which is the order
                // HaveToValidateRow receives them in alongside the row description.
                string[] cW = new string[11];
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    cW[0] = sView.Cells[rowStart + i, odrColC-1].Text;
                    cW[1] = sView.Cells[rowStart + i, odrColD-1].Text;
                    cW[2] = sView.Cells[rowStart + i, odrColE-1].Text;
                    cW[3] = sView.Cells[rowStart + i, odrColF-1].Text;
                    cW[4] = sView.Cells[rowStart + i, odrColL-1].Text;
                    cW[5] = sView.Cells[rowStart + i, odrColG-1].Text;
                    cW[6] = sView.Cells[rowStart + i, odrColH-1].Text;
                    cW[7] = sView.Cells[rowStart + i, odrColI-1].Text;
                    cW[8] = sView.Cells[rowStart + i, odrColJ-1].Text;
                    cW[9] = sView.Cells[rowStart + i, odrColK-1].Text;
                    cW[10] = sView.Cells[rowStart + i, odrColM-1].Text;
                    bool flagNotNullRow = GeneralFunctions.HaveToValidateRow(tInfo.RowsInfo, cW);
                    // A skipped row clears only columns C and D; marks on E and F stay as they
                    // were.
                    if (!flagNotNullRow)
                    {
                        HTKKFile.RemoveValidate(sView, rowStart + i, odrColC-1, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, odrColD-1, false);
                    }
                    else
                    {
                        //C
                        if (string.IsNullOrEmpty(cW[0]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, odrColC-1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                            level = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, rowStart + i, odrColC-1, false);

                        //D
                        if (!string.IsNullOrEmpty(cW[1]))
                        {
                            // An empty D is allowed and clears the mark; only a filled D is
                            // checked.
                            if (!ValidateBase.CheckMaSoThue(cW[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, odrColD-1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82")));
                                level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + i, odrColD-1, false);
                            }

                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, rowStart + i, odrColD - 1, false);
                        }

                        //E
                        if (string.IsNullOrEmpty(cW[2]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, odrColE-1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                            level = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, rowStart + i, odrColE-1, false);

                        //F
                        if (string.IsNullOrEmpty(cW[3]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, odrColF-1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_57")));
                            level = 2;
                        }
                        else
                            HTKKFile.RemoveValidate(sView, rowStart + i, odrColF-1, false);
                    }
                }

                // Compared as text, so only the exact display "0" counts as zero here, while
                // checkPL1_7 and checkPL1_2TD read the same L45 cell as a number.
                string t1_0 = sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_45")[1], GeneralFunctions.ArrayCellId("L_45")[0]].Text;
                // Find returns null when no static cell has the path, and the later .Value then
                // throws into the catch, leaving the tab colour unchanged.
                HTKKCMCCellInfo t1_0_16_cell = sInfo.StaticCells.Find(cell => cell.Path.Equals("PL01_6_GTGT/PBoGTGTKhongHTKT/ct16"));
                HTKKCMCCellInfo t1_0_18_cell = sInfo.StaticCells.Find(cell => cell.Path.Equals("PL01_6_GTGT/PBoGTGTKhongHTKT/ct18"));
                if (t1_0 == "0")
                {
                    // ct16 is compared as a string with "0", so an empty Value is flagged as well,
                    // while ct18 below goes through ToIntOrDefault.
                    if (t1_0_16_cell.Value != "0")
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, t1_0_16_cell.CellTemplate.RowIndex - 1, t1_0_16_cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_96")));
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, t1_0_16_cell.CellTemplate.RowIndex - 1, t1_0_16_cell.CellTemplate.ColIndex - 1, true);
                    }

                    // A non-zero ct18 is an error; when it is zero the mark is removed only if the
                    // last sheet's B_47 text is "1", and otherwise an earlier mark stays.
                    if (ConvertHelpers.ToIntOrDefault(t1_0_18_cell.Value) != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, t1_0_18_cell.CellTemplate.RowIndex - 1, t1_0_18_cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_97")));
                        level = 2;
                    }
                    else if (sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[GeneralFunctions.ArrayCellId("B_47")[1], GeneralFunctions.ArrayCellId("B_47")[0]].Text == "1")
                    {
                        HTKKFile.RemoveValidate(sView, t1_0_18_cell.CellTemplate.RowIndex - 1, t1_0_18_cell.CellTemplate.ColIndex - 1, true);
                    }
                }
                else
                {
                    // With L45 not "0", the ct16 mark is always removed, and the ct18 mark is
                    // removed under the same B_47 condition.
                    HTKKFile.RemoveValidate(sView, t1_0_16_cell.CellTemplate.RowIndex - 1, t1_0_16_cell.CellTemplate.ColIndex - 1, true);

                    if (sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[GeneralFunctions.ArrayCellId("B_47")[1], GeneralFunctions.ArrayCellId("B_47")[0]].Text == "1")
                    {
                        HTKKFile.RemoveValidate(sView, t1_0_18_cell.CellTemplate.RowIndex - 1, t1_0_18_cell.CellTemplate.ColIndex - 1, true);
                    }

                }

                if (level == 2)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[2].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[2].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates sheet 3: column C is required in each row that needs checks, and when sheet
        /// 0's L45 value is 0 the tongCong static cell must be 0 as well, or it is marked with
        /// message E_98.
        /// </summary>
        private void checkPL1_7(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                //0 là không có gì
                //1 là có cảnh báo
                //2 là có lỗi
                int level = 0;

                levelWarning.TryGetValue(3, out level);
                if (!sView.FpSpread.Sheets[3].Visible)
                    return;

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[3];

                HTKKCMCTableInfo tInfo = sInfo.Tables[0];
                int rowStart = tInfo.Location.DataLocationTemplateRowStart - 1;
                string[] cW = new string[8];
                // Slot 6 of the row texts always carries this template default rather than what
                // the cell holds.
                string defaultVal6 = tInfo.RowsInfo.Cells[6].DefaultValue;
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    cW[0] = sView.Cells[rowStart + i, odrColC-1].Text;
                    cW[1] = sView.Cells[rowStart + i, odrColD-1].Text;
                    cW[2] = sView.Cells[rowStart + i, odrColE-1].Text;
                    cW[3] = sView.Cells[rowStart + i, odrColF-1].Text;
                    cW[4] = sView.Cells[rowStart + i, odrColI-1].Text;
                    // Value + string.Empty gives "" for a null value and the value's ToString
                    // otherwise, so column G is judged by its value rather than its formatted
                    // text.
                    cW[5] = sView.Cells[rowStart + i, odrColG-1].Value + string.Empty;
                    cW[6] = defaultVal6;
                    cW[7] = sView.Cells[rowStart + i, odrColJ-1].Text;
                    bool flagNotNullRow = GeneralFunctions.HaveToValidateRow(tInfo.RowsInfo, cW);
                    // A skipped row clears only column C.
                    if (!flagNotNullRow)
                    {
                        HTKKFile.RemoveValidate(sView, rowStart + i, odrColC-1, false);
                        continue;
                    }

                    if (string.IsNullOrEmpty(cW[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, odrColC-1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")));
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, rowStart + i, odrColC-1, false);
                }

                // Read as a number through ToIntOrDefault, unlike the text comparison checkPL1_6
                // uses on the same cell.
                int t1_0 = ConvertHelpers.ToIntOrDefault(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_45")[1], GeneralFunctions.ArrayCellId("L_45")[0]].Value);
                HTKKCMCCellInfo t1_0_11_cell = sInfo.StaticCells.Find(cell => cell.Path.Equals("PL01_7_GTGT/tongCong"));
                if (t1_0 == 0)
                {
                    if (ConvertHelpers.ToIntOrDefault(t1_0_11_cell.Value) != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, t1_0_11_cell.CellTemplate.RowIndex - 1, t1_0_11_cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_98")));
                        level = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, t1_0_11_cell.CellTemplate.RowIndex - 1, t1_0_11_cell.CellTemplate.ColIndex - 1, true);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, t1_0_11_cell.CellTemplate.RowIndex - 1, t1_0_11_cell.CellTemplate.ColIndex - 1, true);
                }

                if (level == 2)
                    sView.FpSpread.TabStrip[3].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[3].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[3].BackColor = Color.White;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates sheet 4: each row that needs checks must have column C, and a non-empty value
        /// in the column of row cell 1 must pass ValidateBase.CheckMaSoThue.
        /// </summary>
        private void checkPL1_1TD(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                //0 là không có gì
                //1 là có cảnh báo
                //2 là có lỗi
                int level = 0;

                levelWarning.TryGetValue(4, out level);

                if (!sView.FpSpread.Sheets[4].Visible)
                    return;

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[4];

                HTKKCMCTableInfo tInfo = sInfo.Tables[0];

                int rowStart = tInfo.Location.DataLocationTemplateRowStart - 1;
                int c_2 = tInfo.RowsInfo.Cells[1].CellTemplate.ColIndex - 1;
                int c_5 = tInfo.RowsInfo.Cells[4].CellTemplate.ColIndex - 1;
                int rowCount = 0;
                string[] cW = new string[5];
                // Slot 4 of the row texts is row cell 4's template default, not the cell's text.
                string defaultVal1 = tInfo.RowsInfo.Cells[4].DefaultValue;
                for (int i = 0; i < tInfo.RowsValues.Count; i++)
                {
                    cW[0] = sView.Cells[rowStart + i, odrColC-1].Text;
                    cW[1] = sView.Cells[rowStart + i, c_2].Text;
                    cW[2] = sView.Cells[rowStart + i, odrColF-1].Text;
                    cW[3] = sView.Cells[rowStart + i, odrColH-1].Text;
                    cW[4] = defaultVal1;
                    bool flagNotNullRow = GeneralFunctions.HaveToValidateRow(tInfo.RowsInfo, cW);
                    // A skipped row clears column C and the column of row cell 1.
                    if (!flagNotNullRow)
                    {
                        HTKKFile.RemoveValidate(sView, rowStart + i, odrColC-1, false);
                        HTKKFile.RemoveValidate(sView, rowStart + i, c_2, false);
                        continue;
                    }

                    if (string.IsNullOrEmpty(cW[0]))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, odrColC-1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")));
                        level = 2;
                    }
                    else
                        HTKKFile.RemoveValidate(sView, rowStart + i, odrColC - 1, false);

                    if (!string.IsNullOrEmpty(cW[1]))
                    {
                        if (!ValidateBase.CheckMaSoThue(cW[1]))
                        {
                            HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, c_2, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82")));
                            level = 2;
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, rowStart + i, c_2, false);
                        }
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, rowStart + i, c_2, false);
                    }
                    rowCount++;
                }

                if (level == 2)
                    sView.FpSpread.TabStrip[4].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[4].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[4].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates sheet 5, which holds one or more tables, each made of a header block and data
        /// rows. For each table it checks the visible rows that need checks, requires the row cell
        /// 4 values of all rows to total exactly 100 whenever the table has content, and checks
        /// header cells 1, 2 and 5; at the end, when sheet 0's L45 is 0, the tongCong static cell
        /// must be 0.
        /// </summary>
        public void checkPL1_2TD(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                //0 là không có gì
                //1 là có cảnh báo
                //2 là có lỗi
                int level = 0;

                levelWarning.TryGetValue(5, out level);


                if (!sView.FpSpread.Sheets[5].Visible)
                    return;

                HTKKCMCSheetInfo sInfo = ToKhaiInfo.SheetInfos[5];

                List<HTKKCMCTableInfo> tInfos = sInfo.Tables;

                int t1_0 = ConvertHelpers.ToIntOrDefault(sView.FpSpread.Sheets[0].Cells[GeneralFunctions.ArrayCellId("L_45")[1], GeneralFunctions.ArrayCellId("L_45")[0]].Value);
                HTKKCMCCellInfo t1_0_11_cell = sInfo.StaticCells.Find(cell => cell.Path.Equals("PL_01_2_TD_GTGT/tongCong"));
                // With no tables only the final tongCong check runs.
                if (tInfos.Count > 0)
                {
                    HTKKCMCStaticOfTable hInfo = tInfos[0].Header;
                    string[] cW = new string[8];
                    // Header slots 0, 3, 6 and 7 and row slots 0 and 7 are template defaults taken
                    // from the first table and reused for every table; the other slots are
                    // refilled from the sheet in the loops.
                    string defaultVal0 = tInfos[0].Header.StaticCells[0].DefaultValue;
                    string defaultVal3 = tInfos[0].Header.StaticCells[3].DefaultValue;
                    string defaultVal6 = tInfos[0].Header.StaticCells[6].DefaultValue;
                    string defaultVal7 = tInfos[0].Header.StaticCells[7].DefaultValue;
                    cW[0] = defaultVal0;
                    cW[3] = defaultVal3;
                    cW[6] = defaultVal6;
                    cW[7] = defaultVal7;

                    string[] cW2 = new string[8];
                    string defaultVal_RowInfo_0 = tInfos[0].RowsInfo.Cells[0].DefaultValue;
                    string defaultVal_RowInfo_6 = tInfos[0].RowsInfo.Cells[6].DefaultValue;
                    string defaultVal_RowInfo_7 = tInfos[0].RowsInfo.Cells[7].DefaultValue;
                    cW2[0] = defaultVal_RowInfo_0;

                    // Slot 6 starts as the default but is overwritten from the cell when the first
                    // row is read below.
                    cW2[6] = defaultVal_RowInfo_6;
                    cW2[7] = defaultVal_RowInfo_7;
                    HTKKCMCRowInfo rInfo = new HTKKCMCRowInfo();
                    int rowStart = 0;
                    for (int j = 0; j < tInfos.Count; j++)
                    {
                        hInfo = tInfos[j].Header;
                        rInfo = tInfos[j].RowsInfo;
                        rowStart = tInfos[j].Location.DataLocationTemplateRowStart - 1;

                        cW[1] = ConvertHelpers.ConvertToString(sView.Cells[hInfo.StaticCells[1].CellTemplate.RowIndex - 1, hInfo.StaticCells[1].CellTemplate.ColIndex - 1].Value);
                        cW[2] = ConvertHelpers.ConvertToString(sView.Cells[hInfo.StaticCells[2].CellTemplate.RowIndex - 1, hInfo.StaticCells[2].CellTemplate.ColIndex - 1].Value);
                        cW[4] = ConvertHelpers.ConvertToString(sView.Cells[hInfo.StaticCells[4].CellTemplate.RowIndex - 1, hInfo.StaticCells[4].CellTemplate.ColIndex - 1].Value);
                        cW[5] = ConvertHelpers.ConvertToString(sView.Cells[hInfo.StaticCells[5].CellTemplate.RowIndex - 1, hInfo.StaticCells[5].CellTemplate.ColIndex - 1].Value);
                        // Judged against the first table's header description for every table,
                        // with this table's header values; true means the header block needs
                        // checks.
                        bool flaghaveCount = GeneralFunctions.HaveToValidateHeaderRow(tInfos[0].Header, cW);
                        
                        bool flagNotNullRow = false;

                        decimal sPERCENT = 0;

                        for (int i = 0; i < tInfos[j].RowsValues.Count; i++)
                        {
                            cW2[1] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, rInfo.Cells[1].CellTemplate.ColIndex - 1].Value);
                            cW2[2] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, rInfo.Cells[2].CellTemplate.ColIndex - 1].Value);
                            cW2[3] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, rInfo.Cells[3].CellTemplate.ColIndex - 1].Value);
                            cW2[4] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, rInfo.Cells[4].CellTemplate.ColIndex - 1].Value);
                            cW2[5] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, rInfo.Cells[5].CellTemplate.ColIndex - 1].Value);
                            cW2[6] = ConvertHelpers.ConvertToString(sView.Cells[rowStart + i, rInfo.Cells[6].CellTemplate.ColIndex - 1].Value);
                            bool isVisible = sView.Cells[rowStart + i, rInfo.Cells[1].CellTemplate.ColIndex - 1].Row.Visible;
                            // Only visible rows that need checks are validated. In a table whose
                            // header needs checks, any other row is cleared and then still checked
                            // below; in a table whose header does not, it is cleared and skipped.
                            if (GeneralFunctions.HaveToValidateRow(rInfo, cW2) && isVisible)
                            {
                                flagNotNullRow = true;

                            }
                            else if (flaghaveCount)
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + i, rInfo.Cells[1].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, rowStart + i, rInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, rowStart + i, rInfo.Cells[3].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, rowStart + i, rInfo.Cells[4].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidateBackGround(sView, rowStart + i, rInfo.Cells[5].CellTemplate.ColIndex - 1);
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + i, rInfo.Cells[1].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, rowStart + i, rInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, rowStart + i, rInfo.Cells[3].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidate(sView, rowStart + i, rInfo.Cells[4].CellTemplate.ColIndex - 1, false);
                                HTKKFile.RemoveValidateBackGround(sView, rowStart + i, rInfo.Cells[5].CellTemplate.ColIndex - 1);

                                continue;
                            }

                            if (!string.IsNullOrEmpty(cW2[2]))
                            {
                                if (!ValidateBase.CheckMaSoThue(cW2[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, rInfo.Cells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82")));
                                    level = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, rowStart + i, rInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + i, rInfo.Cells[2].CellTemplate.ColIndex - 1, false);
                            }


                            if (string.IsNullOrEmpty(cW2[3]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, rInfo.Cells[3].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")));
                                level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, rowStart + i, rInfo.Cells[3].CellTemplate.ColIndex - 1, false);
                            }


                            // Each value is converted to decimal before adding, so 33.33, 33.33
                            // and 33.34 total exactly 100 instead of missing by a binary
                            // floating-point error.
                            sPERCENT += (decimal)ConvertHelpers.ConvertToDouble(cW2[4]);


                            // A zero in row cell 5 is an error only while L45 is non-zero.
                            if ((ConvertHelpers.ConvertToDouble(cW2[5]) == 0) && (t1_0 != 0))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, rInfo.Cells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")));
                                level = 2;
                            }
                            else
                            {
                                HTKKFile.RemoveValidateBackGround(sView, rowStart + i, rInfo.Cells[5].CellTemplate.ColIndex - 1);
                            }
                        }

                        // Runs when any row was validated or the header needs checks; otherwise
                        // only the header marks are cleared.
                        if (flagNotNullRow || flaghaveCount)
                        {
                            // Any total other than 100 marks the row cell 4 column of every row in
                            // the table, hidden and skipped rows included. Example: rows of 60 and
                            // 30 total 90 and all are marked E_94; 60 and 40 clear them all.
                            if (sPERCENT != 100)
                                for (int i = 0; i < tInfos[j].RowsValues.Count; i++)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, rowStart + i, rInfo.Cells[4].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_94")));
                                    level = 2;
                                }
                            else
                                for (int i = 0; i < tInfos[j].RowsValues.Count; i++)
                                {
                                    HTKKFile.RemoveValidate(sView, rowStart + i, rInfo.Cells[4].CellTemplate.ColIndex - 1, false);
                                }

                            if (string.IsNullOrEmpty(cW[1]))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, hInfo.StaticCells[1].CellTemplate.RowIndex - 1, hInfo.StaticCells[1].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")));
                                level = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, hInfo.StaticCells[1].CellTemplate.RowIndex - 1, hInfo.StaticCells[1].CellTemplate.ColIndex - 1, false);

                            if (!string.IsNullOrEmpty(cW[2]))
                            {
                                if (!ValidateBase.CheckMaSoThue(cW[2]))
                                {
                                    HTKKFile.SetNodeBackGroundPink(sView, hInfo.StaticCells[2].CellTemplate.RowIndex - 1, hInfo.StaticCells[2].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_82")));
                                    level = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sView, hInfo.StaticCells[2].CellTemplate.RowIndex - 1, hInfo.StaticCells[2].CellTemplate.ColIndex - 1, false);
                                }
                            }
                            else
                            {
                                HTKKFile.RemoveValidate(sView, hInfo.StaticCells[2].CellTemplate.RowIndex - 1, hInfo.StaticCells[2].CellTemplate.ColIndex - 1, false);
                            }

                            if ((ConvertHelpers.ConvertToDouble(cW[5]) == 0) && (t1_0 != 0))
                            {
                                HTKKFile.SetNodeBackGroundPink(sView, hInfo.StaticCells[5].CellTemplate.RowIndex - 1, hInfo.StaticCells[5].CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_81")));
                                level = 2;
                            }
                            else
                                HTKKFile.RemoveValidate(sView, hInfo.StaticCells[5].CellTemplate.RowIndex - 1, hInfo.StaticCells[5].CellTemplate.ColIndex - 1, false);
                        }
                        else
                        {
                            HTKKFile.RemoveValidate(sView, hInfo.StaticCells[1].CellTemplate.RowIndex - 1, hInfo.StaticCells[1].CellTemplate.ColIndex - 1, false);
                            HTKKFile.RemoveValidate(sView, hInfo.StaticCells[2].CellTemplate.RowIndex - 1, hInfo.StaticCells[2].CellTemplate.ColIndex - 1, false);
                            HTKKFile.RemoveValidate(sView, hInfo.StaticCells[5].CellTemplate.RowIndex - 1, hInfo.StaticCells[5].CellTemplate.ColIndex - 1, false);
                        }
                    }
                }

                // Same tongCong rule as in checkPL1_7, but a zero total clears the mark only when
                // the last sheet's B_87 text is "1".
                if (t1_0 == 0)
                {
                    if (ConvertHelpers.ToIntOrDefault(t1_0_11_cell.Value) != 0)
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, t1_0_11_cell.CellTemplate.RowIndex - 1, t1_0_11_cell.CellTemplate.ColIndex - 1, HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_99")));
                        level = 2;
                    }
                    else if (sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[GeneralFunctions.ArrayCellId("B_87")[1], GeneralFunctions.ArrayCellId("B_87")[0]].Text == "1")
                    {
                        HTKKFile.RemoveValidate(sView, t1_0_11_cell.CellTemplate.RowIndex - 1, t1_0_11_cell.CellTemplate.ColIndex - 1, true);
                    }
                }
                else
                {
                    if (sView.FpSpread.Sheets[sView.FpSpread.Sheets.Count - 1].Cells[GeneralFunctions.ArrayCellId("B_87")[1], GeneralFunctions.ArrayCellId("B_87")[0]].Text == "1")
                    {
                        HTKKFile.RemoveValidate(sView, t1_0_11_cell.CellTemplate.RowIndex - 1, t1_0_11_cell.CellTemplate.ColIndex - 1, true);
                    }
                }

                if (level == 2)
                    sView.FpSpread.TabStrip[5].BackColor = Color.Pink;
                else if (level == 1)
                    sView.FpSpread.TabStrip[5].BackColor = Color.Yellow;
                else
                    sView.FpSpread.TabStrip[5].BackColor = Color.White;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Refuses after showing message 01GTGT0009 in a modal frmMessage while the ct21 box on
        /// sheet 0 is ticked, and returns true otherwise. A null or non-bool box value makes the
        /// cast throw, and that exception is logged and rethrown.
        /// </summary>
        public bool ConfirmAddAppendix1(FpSpread winFpSpread, SheetView sView)
        {
            try
            {
                bool blAdd = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if (blAdd)
                {
                    frmMessage arlFrm = new frmMessage("01GTGT0009", "", "3", "Cảnh báo");
                    arlFrm.ShowDialog();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same rule as ConfirmAddAppendix1, shown with message 01GTGT0010.
        /// </summary>
        public bool ConfirmAddAppendix3(FpSpread winFpSpread, SheetView sView)
        {
            try
            {
                bool blAdd = (bool)winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value;
                if (blAdd)
                {
                    frmMessage arlFrm = new frmMessage("01GTGT0010", "", "3", "Cảnh báo");
                    arlFrm.ShowDialog();
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// For actionType 1, links M54 to sheet 1's I9 rounded to a whole number and points ct39 at
        /// M54; for any other actionType, ct39 becomes a plain 0, locked for LoaiToKhai "B".
        /// </summary>
        public void Refresh_1(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                int[] CellId_M54 = GeneralFunctions.ArrayCellId("M_54");
                if (actionType == 1)
                {
                    string strFormula = "ROUND('" + winFpSpread.Sheets[1].SheetName + "'!I9,0)";
                    winFpSpread.Sheets[0].Cells[CellId_M54[1], CellId_M54[0]].Formula = strFormula;

                    // The cast throws when M54 does not hold a double, and the catch then skips
                    // the two ct39 lines below.
                    double t1_0_13 = (double)winFpSpread.Sheets[0].Cells[CellId_M54[1], CellId_M54[0]].Value;

                    winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].ResetFormula();
                    winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].Formula = "M54";
                }
                else
                {
                    winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].ResetFormula();
                    winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].Value = 0;
                    if (PeriodInfo.LoaiToKhai == "B")
                    {
                        winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].Locked = true;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Ignores actionType: ct39 always loses its formula and becomes 0, and its lock state is
        /// left as it was.
        /// </summary>
        public void ClearData_1(FpSpread winFpSpread, int actionType, HTKKPeriodInfo PeriodInfo, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].ResetFormula();
                winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].Value = 0;

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Compares the active cell, by zero-based indices, with the ckbGiaHan and ct21 cells. Obj
        /// stays false unless the ct21 path returns true, which happens only when the user
        /// confirmed zeroing the cells.
        /// </summary>
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet, out bool Obj)
        {
            Obj = false;
            try
            {
                int columnIndex = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int rowIndex = winFpSpread.ActiveSheet.ActiveRowIndex;

                if ((columnIndex == CellId_ckbGiaHan[0]) && (rowIndex == CellId_ckbGiaHan[1]))
                {
                    // Reads the active cell of sheet 0, while the locks below go to the active
                    // sheet; the two match when sheet 0 is the active sheet.
                    bool checkGiaHan = (bool)winFpSpread.Sheets[0].ActiveCell.Value;
                    if (checkGiaHan)
                        winFpSpread.ActiveSheet.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Locked = false;
                    else
                    {
                        // Unticking clears the P_20 value and resets the combo before locking it,
                        // so no earlier choice remains.
                        winFpSpread.ActiveSheet.Cells[CellId_maGiaHan[1], CellId_maGiaHan[0]].Value = null;
                        winFpSpread.ActiveSheet.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].ResetValue();
                        winFpSpread.ActiveSheet.Cells[CellId_cbbGiaHan[1], CellId_cbbGiaHan[0]].Locked = true;
                    }

                }
                else if ((columnIndex == CellId_ct21[0]) && (rowIndex == CellId_ct21[1]))
                {
                    Obj = XuLyCheckboxCt21(winFpSpread, false, ToKhaiInfo, TTinChung.mst, DicSheet);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// iRow and iCol arrive one-based, which is why they are compared as iRow - 1 and iCol - 1
        /// with the zero-based cell ids. The L45/L47 rule runs on every call, whichever sheet
        /// changed; the rest runs only while sheet 0 is active.
        /// </summary>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                XuLyChiTieu40(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], false);

                if (winFpSpread.ActiveSheetIndex == 0)
                {
                    if (((iRow - 1 == CellId_ct22[1]) && (iCol - 1 == CellId_ct22[0])))
                    {
                        if (winFpSpread.Sheets[0].Cells[CellId_ct22[1], CellId_ct22[0]].Text == "")
                            winFpSpread.Sheets[0].Cells[CellId_ct22[1], CellId_ct22[0]].Value = 0;
                    }

                    if (winFpSpread.Sheets[2].Visible)
                    {
                        // iCol is compared unadjusted with the one-based odrColJ, so any change in
                        // column J on the rows of ct26, ct29, ct30, ct32 or ct32a copies ct34 into
                        // sheet 2.
                        if (iCol == odrColJ && ((iRow - 1 == CellId_ct26[1] || iRow - 1 == CellId_ct29[1]
                        || iRow - 1 == CellId_ct30[1] || iRow - 1 == CellId_ct32[1]
                            || iRow - 1 == CellId_ct32a[1])))
                        {
                            double CheckDoanhThuBanHang = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[0].Cells[CellId_ct34[1], CellId_ct34[0]].Value);

                            // Static cell 6 of sheet 2's description locates the target; its
                            // one-based template indices are converted to Spread indices here.
                            HTKKCMCCellInfo tInfo = ToKhaiInfo.SheetInfos[2].StaticCells[6];
                            int c_61 = tInfo.CellTemplate.ColIndex - 1;
                            int r61 = tInfo.CellTemplate.RowIndex - 1;

                            winFpSpread.Sheets[2].Cells[r61, c_61].Value = CheckDoanhThuBanHang;
                        }
                    }

                    if (((iRow - 1 == CellId_ct32[1]) && (iCol - 1 == CellId_ct32[0])))
                    {
                        // Set again on every edit of ct32: with J34 = 1,234,567 the formula gives
                        // ROUND(123,456.7) = 123,457.
                        winFpSpread.Sheets[0].Cells[CellId_ct33[1], CellId_ct33[0]].Formula = "ROUND(J34*10/100,0)";
                    }

                    if (((iRow - 1 == CellId_ct30[1]) && (iCol - 1 == CellId_ct30[0])))
                    {
                        // With J33 = 1,234,567 the formula gives ROUND(61,728.35) = 61,728.
                        winFpSpread.Sheets[0].Cells[CellId_ct31[1], CellId_ct31[0]].Formula = "ROUND(J33*5/100,0)";
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_1(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                int rowStartIndex05 = ToKhaiInfo.SheetInfos[1].Tables[0].Location.DataLocationTemplateRowStart;

                if (winFpSpread.ActiveSheetIndex == 1 && iRow >= rowStartIndex05 && iCol == odrColI)
                {

                    XuLyChiTieu40(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0], false);

                    winFpSpread.Sheets[0].Cells[CellId_ct39[1], CellId_ct39[0]].Formula = strCellId_01_5_tong6;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Keeps totals and per-row amounts of the active sheet's tables in step. A change in
        /// column U on a table's header row totals every header's stored cell 5 value into the
        /// tongCong static cell and recomputes U for each row of that table as the header amount
        /// times the row's R percentage; a change in column R recomputes U for that row only and
        /// writes the table's R total into its header row.
        /// </summary>
        public void CellChange_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                //Cột DoanhThu                
                if (iCol == HTKKFile.ColumnLettersToIndex("U"))
                {
                    double sSum = 0;
                    bool flag = false;
                    int tInfoIndex = -1;
                    HTKKCMCTableInfo tInfo;
                    for (int j = 0; j < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; j++)
                    {
                        tInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[j];
                        // iRow and the template RowIndex are both one-based here.
                        if (iRow == tInfo.Header.StaticCells[5].CellTemplate.RowIndex)
                        {
                            tInfoIndex = j;
                            flag = true;
                        }
                        // Header amounts come from the stored Value, not the sheet, with every '.'
                        // removed before conversion: "1.500.000" and "2.000.000" add to 3,500,000.
                        sSum += ConvertHelpers.ConvertToDouble(tInfo.Header.StaticCells[5].Value.Replace(".", ""));

                    }
                    if (flag)
                    {
                        //chỉ tiêu [41]
                        HTKKCMCCellInfo sInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_01_2_TD_GTGT/tongCong"));
                        // Find returns null when the path is absent, and this line then throws
                        // into the catch before any row is updated.
                        winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[sInfo.CellTemplate.RowIndex - 1, sInfo.CellTemplate.ColIndex - 1].Value = sSum;

                        tInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[tInfoIndex];
                        // Example: a table starting at row 20 with the next one at row 30 gives
                        // toIndex 29, so rows 20 to 28 are updated; a last table starting at row
                        // 20 with 5 rows gives 25, so rows 20 to 24.
                        int toIndex = (ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > tInfoIndex) ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[tInfoIndex + 1].Location.DataLocationTemplateRowStart - 1 : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[tInfoIndex].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[tInfoIndex].RowsValues.Count;

                        for (int i = tInfo.Location.DataLocationTemplateRowStart; i < toIndex; i++)
                        {
                            // Comma decimals become dots before conversion; with a header amount
                            // of 1,500,000 and R text "12,5" the row's U becomes 187,500.
                            double sumPercent = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[i - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double pt = ConvertHelpers.ConvertToDouble(tInfo.Header.StaticCells[5].Value.Replace(".", ""));
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[i - 1, HTKKFile.ColumnLettersToIndex("U") - 1].Value = pt * (sumPercent / 100);
                        }
                    }
                }
                //Cột Tỷ lệ
                else if (iCol == HTKKFile.ColumnLettersToIndex("R"))
                {
                    HTKKCMCTableInfo tInfo;

                    for (int k = 0; k < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; k++)
                    {

                        // Every table is summed, but only the table containing iRow writes its
                        // total.
                        double sumPercent = 0;
                        int tInfoIndex = -1;

                        tInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k];
                        // As in the column-U branch above, the range for a table that is not last
                        // ends one row before the next table's start row.
                        int toIndex = (ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count - 1 > k) ? ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k + 1].Location.DataLocationTemplateRowStart - 1 : ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k].Location.DataLocationTemplateRowStart + ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[k].RowsValues.Count;

                        for (int i = tInfo.Location.DataLocationTemplateRowStart; i < toIndex; i++)
                        {
                            double sPercent = ConvertHelpers.ConvertToDouble(winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[i - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Text.Replace(",", "."));
                            double pt = ConvertHelpers.ConvertToDouble(tInfo.Header.StaticCells[5].Value.Replace(".", ""));
                            sumPercent += sPercent;
                            if (iRow == i)
                            {
                                tInfoIndex = k;
                                // Only the edited row's U is rewritten; other rows keep their
                                // amounts.
                                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[((int)iRow - 1), HTKKFile.ColumnLettersToIndex("U") - 1].Value = pt * (sPercent / 100);
                            }

                        }
                        // The R total goes to the row of header static cell 4: rows of 40, 35 and
                        // 25 write 100.
                        if (tInfoIndex > -1)
                            winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[tInfoIndex].Header.StaticCells[4].CellTemplate.RowIndex - 1, HTKKFile.ColumnLettersToIndex("R") - 1].Value = sumPercent;

                    }
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Recomputes the tongCong static cell of the active sheet as the sum of every table
        /// header's stored cell 5 value, the same total CellChange_5 writes after a column U
        /// change, without touching row amounts.
        /// </summary>
        public void UpdateFormula_5(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                double sSum = 0;
                HTKKCMCTableInfo tInfo;
                for (int j = 0; j < ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables.Count; j++)
                {
                    tInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].Tables[j];

                    sSum += ConvertHelpers.ConvertToDouble(tInfo.Header.StaticCells[5].Value.Replace(".", ""));

                }
                //chỉ tiêu [41]
                HTKKCMCCellInfo sInfo = ToKhaiInfo.SheetInfos[winFpSpread.ActiveSheetIndex].StaticCells.Find(cell => cell.Path.Equals("PL_01_2_TD_GTGT/tongCong"));
                winFpSpread.Sheets[winFpSpread.ActiveSheetIndex].Cells[sInfo.CellTemplate.RowIndex - 1, sInfo.CellTemplate.ColIndex - 1].Value = sSum;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Acts only for loaiTKhai "B": when the changed cell, compared one-based, is the
        /// soNgayNhanDuocTienHoan cell of sheet 6, it gives the soTienChamNop cell a formula built
        /// from that cell's day count and a BH cell whose row depends on the size of sheet 6's
        /// first two tables.
        /// </summary>
        public void CellChange_6(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                if ((TTinChung.loaiTKhai == "B"))
                {
                    HTKKCMCCellInfo soNgayNhanDuocTienHoanSInfo;
                    HTKKCMCCellInfo tienPhatSInfo;

                    soNgayNhanDuocTienHoanSInfo = ToKhaiInfo.SheetInfos[6].StaticCells.Find(cell => cell.Path.Equals("PL01_KHBS/NOIDUNGGIAITHICH/soNgayNhanDuocTienHoan"));
                    if (iRow == soNgayNhanDuocTienHoanSInfo.CellTemplate.RowIndex && iCol == soNgayNhanDuocTienHoanSInfo.CellTemplate.ColIndex)
                    {
                        tienPhatSInfo = ToKhaiInfo.SheetInfos[6].StaticCells.Find(cell => cell.Path.Equals("PL01_KHBS/NOIDUNGGIAITHICH/soTienChamNop"));
                        // The BH row is 15 plus the row count of each of the first two tables, an
                        // empty or null table counting as 1: 3 rows and an empty table give BH19.
                        // Once any table exists, at least two must exist.
                        int tuH = 17;
                        int totalRow = tuH - 2;
                        if (ToKhaiInfo.SheetInfos[6].Tables.Count > 0)
                        {
                            totalRow += (ToKhaiInfo.SheetInfos[6].Tables[0].RowsValues == null || ToKhaiInfo.SheetInfos[6].Tables[0].RowsValues.Count == 0)
                                           ? 1 : ToKhaiInfo.SheetInfos[6].Tables[0].RowsValues.Count;
                            totalRow += (ToKhaiInfo.SheetInfos[6].Tables[1].RowsValues == null || ToKhaiInfo.SheetInfos[6].Tables[1].RowsValues.Count == 0)
                                           ? 1 : ToKhaiInfo.SheetInfos[6].Tables[1].RowsValues.Count;

                        }
                        // The day count is read from the sheet cell, not from the stored
                        // description.
                        int row01_7_res = ConvertHelpers.ConvertToInt(winFpSpread.Sheets[6].Cells[soNgayNhanDuocTienHoanSInfo.CellTemplate.RowIndex - 1, soNgayNhanDuocTienHoanSInfo.CellTemplate.ColIndex - 1].Value);
                        string strFml = GetFormulaTienPNC(0, 0, "BH" + totalRow, row01_7_res, PeriodInfo);
                        winFpSpread.Sheets[6].Cells[tienPhatSInfo.CellTemplate.RowIndex - 1, tienPhatSInfo.CellTemplate.ColIndex - 1].Formula = strFml;
                    }
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Builds spreadsheet formula text that spreads soNgay days over periods bounded by four
        /// fixed cut-off dates, called first to fourth in time order here. Each period's day count
        /// is multiplied by the strColRow cell and that period's rate, and the sum is wrapped as
        /// IF(x&gt;0,ROUND(x,d),0). The branch depends on where the date from GetHanNopToKhai falls
        /// relative to the cut-offs.
        /// </summary>
        public static string GetFormulaTienPNC(int countRowDyn, double soTien, string strColRow, int soNgayNC, HTKKPeriodInfo periodInfor)
        {
            try
            {
                int soNgay = soNgayNC;
                string strFormula = string.Empty;
                // Tilde-delimited list of menu ids; the lookup wraps the id in tildes as well, so
                // "08" matches while "8" or "108" do not.
                string strCSP = "~08~44~21~40~42~98~99~93~92~89~";
                #region
                DateTime hanNop = GeneralFunctions.GetHanNopToKhai(periodInfor);
                if (!periodInfor.NgayLapKHBS.Equals(""))
                {
                    DateTime ngayNop = ConvertHelpers.ConvertToDateTime(periodInfor.NgayLapKHBS, "d/M/yyyy");
                }

                DateTime pl0170_01_13 = new DateTime(2013, 7, 1);
                DateTime pl0170_09_30_13 = new DateTime(2013, 9, 28);
                DateTime pl0170_12_31_14 = new DateTime(2014, 12, 31);
                DateTime pl0170_6_30_2016 = new DateTime(2016, 6, 30);
                // hanNop before the first cut-off: segments run from hanNop to the second cut-off,
                // then to the third, then to the fourth, and the remainder after that; only as
                // many segments as soNgay reaches appear in the formula.
                if (DateTime.Compare(hanNop, pl0170_01_13) < 0)
                {
                    int countAgen20_en9_13 = GetSoNgay(hanNop, pl0170_09_30_13);
                    int countAgen8_en12_14 = GetSoNgay(pl0170_09_30_13, pl0170_12_31_14);
                    int countAfter2016 = GetSoNgay(pl0170_12_31_14, pl0170_6_30_2016);
                    if (soNgay > GetSoNgay(hanNop, pl0170_6_30_2016))
                    {
                        strFormula = countAgen20_en9_13 + "*" + strColRow + "*0.05/100 + " +
                            countAgen8_en12_14 + "*" + strColRow + "*0.07/100 + " +
                            countAfter2016 + "*" + strColRow + "*0.05/100 + " +
                            (soNgay - countAgen20_en9_13 - countAgen8_en12_14 - countAfter2016) + "*" + strColRow + "*0.03/100";
                    }
                    else if (soNgay <= GetSoNgay(hanNop, pl0170_6_30_2016) && soNgay > GetSoNgay(hanNop, pl0170_12_31_14))
                    {
                        strFormula = countAgen20_en9_13 + "*" + strColRow + "*0.05/100 + " +
                            countAgen8_en12_14 + "*" + strColRow + "*0.07/100 + " +
                            (soNgay - countAgen20_en9_13 - countAgen8_en12_14) + "*" + strColRow + "*0.05/100";
                    }
                    else if (soNgay <= GetSoNgay(hanNop, pl0170_12_31_14) && soNgay > GetSoNgay(hanNop, pl0170_09_30_13))
                    {
                        strFormula = countAgen20_en9_13 + "*" + strColRow + "*0.05/100 + " +
                            (soNgay - countAgen20_en9_13) + "*" + strColRow + "*0.07/100";
                    }
                    else
                    {
                        strFormula = soNgay + "*" + strColRow + "*0.05/100";
                    }
                }
                else if (DateTime.Compare(hanNop, pl0170_01_13) >= 0 && DateTime.Compare(hanNop, pl0170_12_31_14) <= 0)
                {
                    // hanNop from the first through the third cut-off: past the second cut-off the
                    // first segment is empty and the second runs from hanNop to the third;
                    // otherwise the first runs to the second cut-off plus one day.
                    int countAgen20_en9_13 = 0;
                    int countAgen8_en12_14 = 0;
                    if (DateTime.Compare(hanNop, pl0170_09_30_13) > 0)
                    {
                        countAgen20_en9_13 = 0;
                        countAgen8_en12_14 = GetSoNgay(hanNop, pl0170_12_31_14);
                    }
                    else
                    {
                        countAgen20_en9_13 = GetSoNgay(hanNop, pl0170_09_30_13) + 1;
                        countAgen8_en12_14 = GetSoNgay(pl0170_09_30_13, pl0170_12_31_14);
                    }
                    int countAfter2016 = GetSoNgay(pl0170_12_31_14, pl0170_6_30_2016);
                    if (soNgay > GetSoNgay(hanNop, pl0170_6_30_2016))
                    {
                        strFormula = countAgen20_en9_13 + "*" + strColRow + "*0.07/100 + " +
                            countAgen8_en12_14 + "*" + strColRow + "*0.07/100 + " +
                            countAfter2016 + "*" + strColRow + "*0.05/100 + " +
                            (soNgay - countAgen20_en9_13 - countAgen8_en12_14 - countAfter2016) + "*" + strColRow + "*0.03/100";
                    }
                    else if (soNgay <= GetSoNgay(hanNop, pl0170_6_30_2016) && soNgay > GetSoNgay(hanNop, pl0170_12_31_14))
                    {
                        strFormula = countAgen20_en9_13 + "*" + strColRow + "*0.07/100 + " +
                            countAgen8_en12_14 + "*" + strColRow + "*0.07/100 + " +
                            (soNgay - countAgen20_en9_13 - countAgen8_en12_14) + "*" + strColRow + "*0.05/100";
                    }
                    else if (soNgay <= GetSoNgay(hanNop, pl0170_12_31_14) && soNgay > GetSoNgay(hanNop, pl0170_09_30_13))
                    {
                        // In this middle case, more than 90 days puts both segments at 0.07/100,
                        // and 90 or fewer at 0.05/100.
                        if (soNgay > 90)
                        {
                            strFormula = countAgen20_en9_13 + "*" + strColRow + "*0.07/100 + " +
                                (soNgay - countAgen20_en9_13) + "*" + strColRow + "*0.07/100";
                        }
                        else
                        {
                            strFormula = countAgen20_en9_13 + "*" + strColRow + "*0.05/100 + " +
                                (soNgay - countAgen20_en9_13) + "*" + strColRow + "*0.05/100";
                        }
                    }
                    else
                    {
                        strFormula = soNgay + "*" + strColRow + "*0.05/100";
                    }
                }
                else if (DateTime.Compare(hanNop, pl0170_12_31_14) > 0 && DateTime.Compare(hanNop, pl0170_6_30_2016) <= 0)
                {
                    // hanNop after the third through the fourth cut-off. Example: with 100 days
                    // left to the fourth cut-off, soNgay = 130 and strColRow "BH19", the text is
                    // 100*BH19*0.05/100 + 30*BH19*0.03/100.
                    int countAfter2016 = GetSoNgay(hanNop, pl0170_6_30_2016);
                    if (soNgay > GetSoNgay(hanNop, pl0170_6_30_2016))
                    {
                        strFormula = countAfter2016 + "*" + strColRow + "*0.05/100 + " +
                            (soNgay - countAfter2016) + "*" + strColRow + "*0.03/100";
                    }
                    else
                    {
                        strFormula = soNgay + "*" + strColRow + "*0.05/100";
                    }
                }
                else
                {
                    // hanNop after the fourth cut-off: one segment at 0.03/100, such as
                    // 10*BH19*0.03/100.
                    strFormula = soNgay + "*" + strColRow + "*0.03/100";
                }
                #endregion
                // Listed menu ids round to 2 decimals and all others to whole numbers, and a sum
                // of zero or less yields 0. Example:
                // IF(10*BH19*0.03/100>0,ROUND(10*BH19*0.03/100,0),0).
                if (strCSP.IndexOf("~" + periodInfor.menuID + "~") >= 0)
                {
                    strFormula = "IF(" + strFormula + ">0,ROUND(" + strFormula + ",2),0)";
                }
                else
                {
                    strFormula = "IF(" + strFormula + ">0,ROUND(" + strFormula + ",0),0)";
                }
                return strFormula;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Whole days from fromDate to toDate: TimeSpan.Days drops the partial day, so 47 hours
        /// gives 1, and an earlier toDate gives a negative count.
        /// </summary>
        public static int GetSoNgay(DateTime fromDate, DateTime toDate)
        {
            try
            {
                TimeSpan span = toDate - fromDate;
                return span.Days;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return -1;
            }
        }

        /// <summary>
        /// Applies the ct21 checkbox to sheet 0. Ticked: after a Yes, asked only when not binding,
        /// ten input cells are set to 0 and locked; after a No the box is unticked again. Unticked:
        /// the same cells are unlocked and keep their values. Returns true only for a confirmed
        /// tick outside binding, and rethrows any exception to the caller.
        /// </summary>
        private bool XuLyCheckboxCt21(FpSpread winFpSpread, bool isBindData, HTKKCMCToKhaiInfo ToKhaiInfo, string mstNNT, Dictionary<string, int> DicSheet)
        {
            try
            {
                int odrCol_I = HTKKFile.ColumnLettersToIndex("I") - 1;
                int odrCol_J = HTKKFile.ColumnLettersToIndex("J") - 1;
                int odrCol_L = HTKKFile.ColumnLettersToIndex("L") - 1;

                bool verifyCheck20 = ConvertHelpers.ConvertToBool(winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value);

                // Zero-based rows 26, 27, 29, 31, 32, 33 and 34 are A1 rows 27, 28, 30, 32, 33, 34
                // and 35, so the cells handled below are J27, L27, L28, J30, J32, J33, L33, J34,
                // L34 and J35.
                int row24 = 26;
                int row25 = 27;
                int row27 = 29;
                int row29 = 31;
                int row30 = 32;
                int row31 = 33;
                int row32 = 34;

                // Locked only blocks typing while the sheet is protected, so protection is
                // switched on before any lock is changed.
                winFpSpread.Sheets[0].Protect = true;

                if (bool.Parse(verifyCheck20.ToString()))
                {
                    DialogResult enWarring = DialogResult.Yes;
                    // Binding starts from DialogResult.Yes, so a ticked box loaded from data
                    // re-zeroes the cells without asking.
                    if (!isBindData)
                        enWarring = MessageBox.Show("Các số liệu đã có trong các chỉ tiêu phát sinh trong kỳ sẽ bị xóa bằng 0. Bạn có đồng ý không?", "Thong bao", MessageBoxButtons.YesNo);

                    if (enWarring == DialogResult.Yes)
                    {

                        //Xóa value
                        ResetValueCell_Zero(winFpSpread.Sheets[0], row24, odrCol_J);
                        ChangeLockedCell(winFpSpread.Sheets[0],row24, odrCol_J, true);

                        ResetValueCell_Zero(winFpSpread.Sheets[0], row24, odrCol_L);
						ChangeLockedCell(winFpSpread.Sheets[0],row24, odrCol_L, true);


						ResetValueCell_Zero(winFpSpread.Sheets[0], row25, odrCol_L);
						ChangeLockedCell(winFpSpread.Sheets[0],row25, odrCol_L, true);

						ResetValueCell_Zero(winFpSpread.Sheets[0],row27, odrCol_J);
						ChangeLockedCell(winFpSpread.Sheets[0],row27, odrCol_J, true);


						ResetValueCell_Zero(winFpSpread.Sheets[0],row29, odrCol_J);
						ChangeLockedCell(winFpSpread.Sheets[0],row29, odrCol_J, true);

						ResetValueCell_Zero(winFpSpread.Sheets[0],row30, odrCol_J);
						ChangeLockedCell(winFpSpread.Sheets[0], row30, odrCol_J, true);

						ResetValueCell_Zero(winFpSpread.Sheets[0], row30, odrCol_L);
						ChangeLockedCell(winFpSpread.Sheets[0],row30, odrCol_L, true);

						ResetValueCell_Zero(winFpSpread.Sheets[0],row31, odrCol_J);
						ChangeLockedCell(winFpSpread.Sheets[0],row31, odrCol_J, true);

						ResetValueCell_Zero(winFpSpread.Sheets[0],row31, odrCol_L);
						ChangeLockedCell(winFpSpread.Sheets[0],row31, odrCol_L, true);

						ResetValueCell_Zero(winFpSpread.Sheets[0],row32, odrCol_J);
						ChangeLockedCell(winFpSpread.Sheets[0],row32, odrCol_J, true);

						// During binding control goes on to return false even after zeroing the
						// cells.
						if (!isBindData)
                        {
                            return true;
                        }
                    }
                    else
                        winFpSpread.Sheets[0].Cells[CellId_ct21[1], CellId_ct21[0]].Value = false;
                }
                else
                {
                    ChangeLockedCell(winFpSpread.Sheets[0], row24, odrCol_J, false);
                    ChangeLockedCell(winFpSpread.Sheets[0],row24, odrCol_L, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], row25, odrCol_L, false);
                    ChangeLockedCell(winFpSpread.Sheets[0],row27, odrCol_J, false);
                    ChangeLockedCell(winFpSpread.Sheets[0],row29, odrCol_J, false);
                    ChangeLockedCell(winFpSpread.Sheets[0],row30, odrCol_J, false);
                    ChangeLockedCell(winFpSpread.Sheets[0],row30, odrCol_L, false);
                    ChangeLockedCell(winFpSpread.Sheets[0],row31, odrCol_J, false);
                    ChangeLockedCell(winFpSpread.Sheets[0],row31, odrCol_L, false);
                    ChangeLockedCell(winFpSpread.Sheets[0], row32, odrCol_J, false);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return false;
        }

        /// <summary>
        /// Zero-based rows 44 and 46 in column L are L45 and L47: a non-zero L45 forces L47 to 0
        /// and locks it, so L45 = 5,000,000 leaves L47 = 0; an L45 of 0 unlocks L47 without
        /// changing its value.
        /// </summary>
        private void XuLyChiTieu40(SheetView sView, HTKKCMCSheetInfo sInfoTK, bool isBindData)
        {
            try
            {
                double rowChiTieu44 = 0;
                int rowIndexVal40 = 44;
                int rowIndexVal40_1 = 46;
                int columnIndex = HTKKFile.ColumnLettersToIndex("L") - 1;

                rowChiTieu44 = ConvertHelpers.ConvertToDouble(sView.Cells[rowIndexVal40, columnIndex].Value);

                if (rowChiTieu44 != 0)
                {
                    sView.Cells[rowIndexVal40_1, columnIndex].Value = 0;
                    sView.Cells[rowIndexVal40_1, columnIndex].Locked = true;
                }
                else
                    sView.Cells[rowIndexVal40_1, columnIndex].Locked = false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sets one cell to 0, logging any exception instead of passing it on, so XuLyCheckboxCt21
        /// carries on with the next cell.
        /// </summary>
        public void ResetValueCell_Zero(SheetView sView, int rowIndex, int columnIndex)
        {
            try
            {
                sView.Cells[rowIndex, columnIndex].Value = 0;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Sets one cell's Locked flag, which only takes effect while the sheet is protected;
        /// exceptions are logged, not passed on.
        /// </summary>
        public void ChangeLockedCell(SheetView sView, int rowIndex, int columnIndex, bool valueChange)
        {
            try
            {
                sView.Cells[rowIndex, columnIndex].Locked = valueChange;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Lấy về chỉ tiêu 43 trên bảng kê trước đó
        /// </summary>
        private double? GetPreperiod_CT43Value(HTKKPeriodInfo periodInfo, HTKKCMCToKhaiInfo toKhaiInfo, HTKKHeaderInfo headerInfo)
        {
            try
            {
                double? ct43_prePeriod = null;
                // Candidate name fragments are tried in list order, and the first fragment that
                // matches any file wins.
                List<string> preFilenameList = GeneralFunctions.GetPreperiodFileName_ThangQuy(periodInfo, toKhaiInfo);
                string path = HTKKConfig.DATAFILES + @"\" + headerInfo.mst;
                DirectoryInfo di = new DirectoryInfo(path);
                // Only LoaiToKhai "C" looks for an earlier file; any other type, a missing
                // DATAFILES\mst folder or an empty candidate list returns null, which
                // AutoBindData_0 turns into 0.
                bool isBoSung = periodInfo.LoaiToKhai.Equals("C");
                if ((di.Exists) && (isBoSung != false) && (preFilenameList.Count > 0))
                {
                    FileInfo[] afile = di.GetFiles();
                    if (afile.Length > 0)
                    {
                        bool flag = false;
                        foreach (string preFilename in preFilenameList)
                        {
                            foreach (FileInfo f in afile)
                            {
                                // Contains is a substring test, so the fragment may appear
                                // anywhere in the file name; among several matching files the
                                // first in GetFiles order is used, and the file system does not
                                // guarantee that order.
                                if (f.Name.Contains(preFilename))
                                {
                                    string value = GeneralFunctions.GetValueInXml(path + @"\" + f.Name, "L_48");
                                    ct43_prePeriod = Convert.ToDouble(value);
                                    flag = true;
                                    break;
                                }
                            }
                            if (flag)
                            {
                                break;
                            }
                        }
                    }
                }
                return ct43_prePeriod;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses the local clock of the machine running the program.
        /// </summary>
        public int GetDefaultYear()
        {
            return DateTime.Now.Year;
        }
	}
}
