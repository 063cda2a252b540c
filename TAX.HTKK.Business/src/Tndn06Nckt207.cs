/*
 * Keeps two dependent amounts on sheet 0 of a declaration form in step with the amounts above
 * them, and checks the form's information fields. XuLyGiaTri_Ct33 and XuLyGiaTri_Ct35 read AW_70
 * and AW_72. When the amount is zero or less, they set AW_71 or AW_73 to 0 with ChangeValueCell's
 * flag true; otherwise they restore the value held in a StaticCells node with the flag false.
 * AutoBindData_0 runs both on bind, and CellChange_0 reruns them when an AW cell on a related row
 * is edited. isValidDuLieuTK colors tabs from levelWarning, marks empty or malformed fields pink,
 * and returns false when tab 0 ends pink.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;

using FarPoint.Win.Spread;
using Newtonsoft.Json.Linq;

using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Business
{
    public class Tndn06Nckt207
    {
        /// <summary>
        /// Accepts either a lone 0 or one or more numbers from 1 to 99, with no leading zeros,
        /// separated by semicolons, such as "3;12;45".
        /// </summary>
        private Regex regexCt32a_mulVal = new Regex(@"^0$|^([1-9][0-9]?)(;[1-9][0-9]?)*$");
        private string cellId_ct12 = "V_34";
        /// <summary>
        /// Each CellId_ property reparses its address on every read and returns a fresh
        /// column-then-row array.
        /// </summary>
        private int[] CellId_ct12 { get { return GeneralFunctions.ArrayCellId(cellId_ct12); } }

        private string cellId_ct13 = "AL_36";
        private int[] CellId_ct13 { get { return GeneralFunctions.ArrayCellId(cellId_ct13); } }

        private string cellId_ct14 = "I_40";
        private int[] CellId_ct14 { get { return GeneralFunctions.ArrayCellId(cellId_ct14); } }

        private string cellId_ct15_so = "X_42";
        private int[] CellId_ct15_so { get { return GeneralFunctions.ArrayCellId(cellId_ct15_so); } }

        private string cellId_ct15_ngay = "AC_42";
        private int[] CellId_ct15_ngay { get { return GeneralFunctions.ArrayCellId(cellId_ct15_ngay); } }

        private string cellId_ct15_phuongxa = "AH_44";
        private int[] CellId_ct15_phuongxa { get { return GeneralFunctions.ArrayCellId(cellId_ct15_phuongxa); } }

        private string cellId_ct25 = "AW_61";
        private int[] CellId_ct25 { get { return GeneralFunctions.ArrayCellId(cellId_ct25); } }
        private string cellId_ct26 = "AW_62";
        private int[] CellId_ct26 { get { return GeneralFunctions.ArrayCellId(cellId_ct26); } }
        private string cellId_ct27 = "AW_64";
        private int[] CellId_ct27 { get { return GeneralFunctions.ArrayCellId(cellId_ct27); } }
        private string cellId_ct28 = "AW_65";
        private int[] CellId_ct28 { get { return GeneralFunctions.ArrayCellId(cellId_ct28); } }
        private string cellId_ct29 = "AW_66";
        private int[] CellId_ct29 { get { return GeneralFunctions.ArrayCellId(cellId_ct29); } }
        private string cellId_ct30 = "AW_67";
        private int[] CellId_ct30 { get { return GeneralFunctions.ArrayCellId(cellId_ct30); } }
        private string cellId_ct31 = "AW_68";
        private int[] CellId_ct31 { get { return GeneralFunctions.ArrayCellId(cellId_ct31); } }
        private string cellId_ct32 = "AW_69";
        private int[] CellId_ct32 { get { return GeneralFunctions.ArrayCellId(cellId_ct32); } }
        private string cellId_ct33 = "AW_70";
        private int[] CellId_ct33 { get { return GeneralFunctions.ArrayCellId(cellId_ct33); } }
        private string pathCt33 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct33";
        /// <summary>
        /// Holds the zero-based rows of AW_61, AW_62 and AW_64 through AW_69. A new list is built
        /// on every read.
        /// </summary>
        private List<int> lstIdxRowsRelate_Ct33
        {
            get
            {
                return new List<int>() {
                    CellId_ct25[1]
                    ,CellId_ct26[1]
                    ,CellId_ct27[1]
                    ,CellId_ct28[1]
                    ,CellId_ct29[1]
                    ,CellId_ct30[1]
                    ,CellId_ct31[1]
                    ,CellId_ct32[1]
                };
            }
        }
        private string cellId_ct34 = "AW_71";
        private int[] CellId_ct34 { get { return GeneralFunctions.ArrayCellId(cellId_ct34); } }
        /// <summary>
        /// The StaticCells node at this path supplies the value restored into AW_71 when AW_70 is
        /// positive.
        /// </summary>
        private string pathCt34 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct34";
        private string cellId_ct35 = "AW_72";
        private int[] CellId_ct35 { get { return GeneralFunctions.ArrayCellId(cellId_ct35); } }
        /// <summary>
        /// The StaticCells node at this path supplies the value restored into AW_73 when AW_72 is
        /// positive.
        /// </summary>
        private string pathCt36 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct36";
        private List<int> lstIdxRowsRelate_Ct35
        {
            get
            {
                // Adding AW_71's row is harmless because lstIdxRowsRelate_Ct33 returns a new list
                // on each read.
                var lstIdxRows33 = lstIdxRowsRelate_Ct33;
                lstIdxRows33.Add(CellId_ct34[1]);
                return lstIdxRows33;
            }
        }
        private static string cellId_ct36 = "AW_73";
        private static int[] CellId_ct36 { get { return GeneralFunctions.ArrayCellId(cellId_ct36); } }
        private static string cellId_ct37 = "AW_74";
        private static int[] CellId_ct37 { get { return GeneralFunctions.ArrayCellId(cellId_ct37); } }
        private string pathCt37 = "HSoThueDTu/HSoKhaiThue/CTieuTKhaiChinh/ct37";

        public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                XuLyGiaTri_Ct33(sView, ToKhaiInfo.SheetInfos[0]);
                XuLyGiaTri_Ct35(sView, ToKhaiInfo.SheetInfos[0]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // iCol is compared unchanged with the one-based ColumnLettersToIndex result, while
                // iRow is reduced by one to match the zero-based rows in the lists.
                int col_AW_VAL = HTKKFile.ColumnLettersToIndex("AW");
                // The getter returns a new list, so the Add below leaves the list tested in the
                // first condition unchanged.
                var lstIdxRows35 = lstIdxRowsRelate_Ct33;
                lstIdxRows35.Add(CellId_ct34[1]);
                //Neu thay doi so lieu truong ngoai doanh thu, tien cho thue lai
                if (col_AW_VAL == iCol && (lstIdxRowsRelate_Ct33.Contains(Convert.ToInt32(iRow) - 1)))
                {
                    XuLyGiaTri_Ct33(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0]);
                }

                //Neu thay doi so lieu truong hợp giảm số lỗ
                if (col_AW_VAL == iCol && lstIdxRows35.Contains(Convert.ToInt32(iRow) - 1))
                {
                    // Example: an edit to AW_66 matches both lists and reruns both methods. An
                    // edit to AW_71 matches only this list, so only AW_73 is recomputed.
                    XuLyGiaTri_Ct35(winFpSpread.Sheets[0], ToKhaiInfo.SheetInfos[0]);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            try
            {
                // Each tab is colored from levelWarning first. Tab 0's color is then replaced by
                // the checks below, which start from 0 and never write back to levelWarning.
                foreach (var levelwarn in levelWarning)
                {
                    int index = levelwarn.Key, level = levelwarn.Value;
                    // Yellow is applied only over a white tab, so a pink tab at level 1 stays
                    // pink.
                    if (level == 2 && winFpSpread.TabStrip[index].BackColor != Color.Pink) { winFpSpread.TabStrip[index].BackColor = Color.Pink; }
                    else if (level == 1 && winFpSpread.TabStrip[index].BackColor == Color.White) { winFpSpread.TabStrip[index].BackColor = Color.Yellow; }
                    else if (level != 1 && level != 2) { winFpSpread.TabStrip[index].BackColor = Color.White; }
                }

                int warningLevel = 0;

                #region Khu vực kiểm tra ở phần Thông tin TK
                SheetView sView = winFpSpread.Sheets[0];
                // V_34, I_40 and X_42 are required and get the message GetMessage reads at E_31.
                // Text is not trimmed, so spaces alone pass. A filled cell has any earlier mark
                // removed.
                if (string.IsNullOrEmpty(sView.Cells[CellId_ct12[1], CellId_ct12[0]].Text))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct12[1], CellId_ct12[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31")));
                    warningLevel = 2;
                }
                else HTKKFile.RemoveValidate(sView, CellId_ct12[1], CellId_ct12[0], false);

                if (string.IsNullOrEmpty(sView.Cells[CellId_ct14[1], CellId_ct14[0]].Text))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct14[1], CellId_ct14[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31")));
                    warningLevel = 2;
                }
                else HTKKFile.RemoveValidate(sView, CellId_ct14[1], CellId_ct14[0], false);

                if (string.IsNullOrEmpty(sView.Cells[CellId_ct15_so[1], CellId_ct15_so[0]].Text))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct15_so[1], CellId_ct15_so[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31")));
                    warningLevel = 2;
                }
                else HTKKFile.RemoveValidate(sView, CellId_ct15_so[1], CellId_ct15_so[0], false);

                // AC_42 is required and must parse as dd/MM/yyyy. An empty cell gets the E_31
                // message, and a malformed one gets the fixed invalid-date text.
                if (string.IsNullOrEmpty(sView.Cells[CellId_ct15_ngay[1], CellId_ct15_ngay[0]].Text))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct15_ngay[1], CellId_ct15_ngay[0], HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_31")));
                    warningLevel = 2;
                }
                else if (!ValidateBase.ValidateFullDate(sView.Cells[CellId_ct15_ngay[1], CellId_ct15_ngay[0]].Text, "dd/MM/yyyy"))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct15_ngay[1], CellId_ct15_ngay[0], "Ngày không hợp lệ");
                    warningLevel = 2;
                }
                else HTKKFile.RemoveValidate(sView, CellId_ct15_ngay[1], CellId_ct15_ngay[0], false);

                // AH_44 is optional: an empty cell just has its mark cleared, but a filled value
                // must still be a dd/MM/yyyy date.
                if (string.IsNullOrEmpty(sView.Cells[CellId_ct15_phuongxa[1], CellId_ct15_phuongxa[0]].Text))
                {
                    HTKKFile.RemoveValidate(sView, CellId_ct15_phuongxa[1], CellId_ct15_phuongxa[0], false);
                }
                else if (!ValidateBase.ValidateFullDate(sView.Cells[CellId_ct15_phuongxa[1], CellId_ct15_phuongxa[0]].Text, "dd/MM/yyyy"))
                {
                    HTKKFile.SetNodeBackGroundPink(sView, CellId_ct15_phuongxa[1], CellId_ct15_phuongxa[0], "Ngày không hợp lệ");
                    warningLevel = 2;
                }
                else HTKKFile.RemoveValidate(sView, CellId_ct15_phuongxa[1], CellId_ct15_phuongxa[0], false);
                #endregion Khu vực kiểm tra ở phần Thông tin TK

                if (warningLevel == 2) winFpSpread.TabStrip[0].BackColor = Color.Pink;
                else if (warningLevel == 1) winFpSpread.TabStrip[0].BackColor = Color.Yellow;
                else winFpSpread.TabStrip[0].BackColor = Color.White;

                // The level is only ever 0 or 2 here, so this returns false exactly when a check
                // above failed.
                if (winFpSpread.TabStrip[0].BackColor == Color.Pink) return false;

                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // The exception is logged and rethrown, so the caller decides how a failed check
                // run is handled.
                throw ex;
            }
        }

        private void XuLyGiaTri_Ct33(SheetView sView, HTKKCMCSheetInfo SheetInfoTK)
        {
            try
            {
                // List.Find returns null when no node has pathCt34. The positive branch then
                // throws on node33.Value; the catch logs it, and AW_71 is left unchanged.
                var node33 = SheetInfoTK.StaticCells.Find(cell => { return cell.Path == pathCt34; });
                var val33 = Convert.ToDouble(sView.Cells[CellId_ct33[1], CellId_ct33[0]].Value);
                if (val33 <= 0)
                {
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct34[1], CellId_ct34[0], true, "", 0);
                }
                else
                {
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct34[1], CellId_ct34[0], false, "", Convert.ToDouble(node33.Value));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        private void XuLyGiaTri_Ct35(SheetView sView, HTKKCMCSheetInfo SheetInfoTK)
        {
            try
            {
                // The same rule lets AW_72 drive AW_73 from the pathCt36 node, passing the same
                // flag and value pattern as XuLyGiaTri_Ct33.
                var node36 = SheetInfoTK.StaticCells.Find(cell => { return cell.Path == pathCt36; });
                var val35 = Convert.ToDouble(sView.Cells[CellId_ct35[1], CellId_ct35[0]].Value);
                if (val35 <= 0)
                {
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct36[1], CellId_ct36[0], true, "", 0);
                }
                else
                {
                    GeneralFunctions.ChangeValueCell(sView, CellId_ct36[1], CellId_ct36[0], false, "", Convert.ToDouble(node36.Value));
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
