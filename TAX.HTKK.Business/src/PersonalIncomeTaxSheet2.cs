/*
 * Checks two single cells on the first sheet of the personal income tax form and colours its tab.
 * isValidDuLieuTK takes the starting level from key 0 of levelWarning (0 if the dictionary is
 * empty) and passes it to checkTKChinh. checkTKChinh reads cells N_11 and N_13, marks a non-empty
 * value containing a space pink, and clears the mark otherwise. It then sets tab 0 to pink, yellow
 * or white by the resulting level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;


namespace TAX.HTKK.Business
{
    public class PersonalIncomeTaxSheet2
    {
        #region Cot Column
        /// <summary>
        /// Cell ids are stored as strings and converted by GeneralFunctions.ArrayCellId on each
        /// read. The result is used as Cells[id[1], id[0]], with element 1 the row and element 0
        /// the column.
        /// </summary>
        private string cellId_ct10 = "N_11";
        private int[] CellId_ct10
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct10);
            }
        }

        private string cellId_ct11 = "N_13";
        private int[] CellId_ct11
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct11);
            }
        }

        private string cellId_ct22d = "V_57";
        private int[] CellId_ct22d
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct22d);
            }
        }

        private string cellId_ct23d = "V_58";
        private int[] CellId_ct23d
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct23d);
            }
        }

        private string cellId_ct24d = "V_59";
        private int[] CellId_ct24d
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct24d);
            }
        }

        private string cellId_ct25d = "V_60";
        private int[] CellId_ct25d
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_ct25d);
            }
        }
        #endregion

        /// <summary>
        /// Returns true unless reading levelWarning throws, because checkTKChinh logs its own
        /// errors instead of passing them on. Results show only as cell and tab colours.
        /// </summary>
        public bool isValidDuLieuTK(FarPoint.Win.Spread.FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            int iwarningColor = levelWarning.Count>0 ? levelWarning[0]:0;

            checkTKChinh(winFpSpread.Sheets[0], ToKhaiInfo, TTinChung, PeriodInfo, iwarningColor);
            return true;
         }

        private void checkTKChinh(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int levelWarning)
        {
            try
            {
                int iwarningColor = levelWarning;

                #region Ho ten nguoi phu thuoc
                // Both cells are read as their stored Value and cast to string. An empty or null
                // value skips the space check and only has its mark cleared.
                string sNguoiPhuThuoc = (string)sView.Cells[CellId_ct10[1], CellId_ct10[0]].Value;
                string sCanCuNguoiPhuThuoc = (string)sView.Cells[CellId_ct11[1], CellId_ct11[0]].Value;

                if (!string.IsNullOrEmpty(sNguoiPhuThuoc))
                {
                    // Any space in N_11 marks it with the message for E_18 and sets the level to
                    // 2; a value without spaces has its mark cleared.
                    if (sNguoiPhuThuoc.Contains(" "))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct10[1], CellId_ct10[0],
                            HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_18")), 0);

                        iwarningColor = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, CellId_ct10[1], CellId_ct10[0], false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, CellId_ct10[1], CellId_ct10[0], false);
                }
                #endregion
                #region Can cu xac dinh NPT
                if (!string.IsNullOrEmpty(sCanCuNguoiPhuThuoc))
                {
                    // N_13 follows the same rule as N_11 but uses the message for E_19.
                    if (sCanCuNguoiPhuThuoc.Contains(" "))
                    {
                        HTKKFile.SetNodeBackGroundPink(sView, CellId_ct11[1], CellId_ct11[0],
                            HTKKFile.GetMessage(sView, GeneralFunctions.ArrayCellId("E_19")), 0);

                        iwarningColor = 2;
                    }
                    else
                    {
                        HTKKFile.RemoveValidate(sView, CellId_ct11[1], CellId_ct11[0], false);
                    }
                }
                else
                {
                    HTKKFile.RemoveValidate(sView, CellId_ct11[1], CellId_ct11[0], false);
                }
                #endregion
                #region TabStrip
                if (iwarningColor == 2) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
                else if (iwarningColor == 1) sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.Yellow;
                else sView.FpSpread.TabStrip[0].BackColor = System.Drawing.Color.White;
                #endregion
            }
            catch (Exception ex)
            {
                // Errors are only logged here, so after a failure the tab keeps its previous
                // colour and the caller still gets true.
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
