/*
 * Serves a form whose first sheet shows the managing tax office's name and code, plus an amount in
 * D_51 that is repeated in words and as text in other cells. AutoBindData_0 writes the office name
 * and code from PeriodInfo into G_4 and AO_4. CellChange_0 refreshes the copies of the amount when
 * D_51 is edited. ExportXML_0 copies the office name and code held in the declaration's static
 * cells into the export XML. Exceptions are logged, and those from export and import are also
 * rethrown.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.IO;

using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

using FarPoint.Win.Spread;

namespace TAX.HTKK.Business
{
    public class Mtcn01Nckt250
    {
        #region Custom functions

        // prebind
        public void PreBindData(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
               
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        // Auto bind Data
         public void AutoBindData_0(SheetView sView, HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Element 0 is used as the column and element 1 as the row; the office name goes
                // to G_4 and its code to AO_4.
                int[] arrCoQuanThue = GeneralFunctions.ArrayCellId("G_4");
                int[] arrMaCoQuanThue = GeneralFunctions.ArrayCellId("AO_4");

                sView.Cells[arrCoQuanThue[1], arrCoQuanThue[0]].Text = PeriodInfo.tenCQTQuanLy;
                sView.Cells[arrMaCoQuanThue[1], arrMaCoQuanThue[0]].Text = PeriodInfo.maCQTQuanLy;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        // Button click
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, int idxRow, int idxCol)
        {
            try
            {
                
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        //Cell Change
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // Only edits on the first sheet are handled.
                if (winFpSpread.ActiveSheetIndex != 0)
                    return;

                SheetView sView = winFpSpread.Sheets[0];

                int[] arrChiTieu = GeneralFunctions.ArrayCellId("D_51");
                // iRow and iCol are one above the zero-based indices that ArrayCellId returns,
                // hence the - 1 before comparing with D_51.
                if (iRow - 1 == arrChiTieu[1] && iCol - 1 == arrChiTieu[0])
                {
                    string cViewIndex = GeneralFunctions.GetValue(winFpSpread.Sheets[0], "D_51");
                    int[] arrChuViet = GeneralFunctions.ArrayCellId("AD_51");
                    int[] arrChuIndex = GeneralFunctions.ArrayCellId("AO_51");

                    // AD_51 gets the amount in words from MoneyHelpers.MoneyToText, and AO_51 gets
                    // a copy of D_51's displayed text; both are refreshed on every edit of D_51.
                    string cView = MoneyHelpers.MoneyToText(cViewIndex);
                    string cIndex = "";
                    sView.Cells[arrChuViet[1], arrChuViet[0]].Text = cView;

                    cIndex = sView.Cells[arrChiTieu[1], arrChiTieu[0]].Text;

                    sView.Cells[arrChuIndex[1], arrChuIndex[0]].Text = cIndex;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
        }


        // Kiểm tra dữ liệu hợp lệ
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, 
            HTKKHeaderInfo HeaderInfo, Dictionary<int, int> levelWarning)
        {
            bool isValid = true;

            return isValid;
        }

        // Validate nghiệp vụ
        private void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo
            , HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                winFpSpread.TabStrip[0].BackColor = System.Drawing.Color.Pink;
            }
        }


        // Export XML
        public void ExportXML_0(HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung
            , HTKKPeriodInfo PeriodInfo, XmlNode xmlNode)
        {
            try
            {
                XmlNode pNode = null;

                string tenCQT = string.Empty;
                string maCQT = string.Empty;

                // Scans every static cell of the first sheet. If a path occurs more than once, the
                // last match's value is kept, and a path with no match leaves an empty string.
                List<HTKKCMCCellInfo> staticCells = ToKhaiInfo.SheetInfos[0].StaticCells;
                for (int iStatic = 0; iStatic < staticCells.Count; iStatic++)
                {
                    HTKKCMCCellInfo sCell = staticCells[iStatic];
                    if (sCell.Path == pathCQTNop)
                    {
                        tenCQT = sCell.Value;
                    }

                    if (sCell.Path == pathMaCQTNop)
                    {
                        maCQT = sCell.Value;
                    }
                }

                // Node paths start at HSoKhaiThue and are resolved relative to xmlNode, so xmlNode
                // must be the element holding HSoKhaiThue; a node that is not found is left
                // unchanged.
                pNode = xmlNode.SelectSingleNode(pathNodeTenCQT);
                if (pNode != null)
                {
                    // InnerXml parses its input as markup, so the value is escaped first: 'A & B'
                    // is stored as 'A &amp; B' and reads back as 'A & B'.
                    pNode.InnerXml = System.Security.SecurityElement.Escape(tenCQT);
                }

                pNode = xmlNode.SelectSingleNode(pathNodeMaCQT);
                if (pNode != null)
                {
                    pNode.InnerXml = System.Security.SecurityElement.Escape(maCQT);
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                // Rethrown after logging so the caller sees the export failure.
                throw ex;
            }
        }

        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
               
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Static-cell paths include the HSoThueDTu root; the two node paths below name the same
        /// fields without it, for use relative to the export node.
        /// </summary>
        string pathCQTNop = "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/tenCQTNoiNop";
        string pathMaCQTNop = "HSoThueDTu/HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/maCQTNoiNop";
        string pathNodeTenCQT = "HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/tenCQTNoiNop";
        string pathNodeMaCQT = "HSoKhaiThue/TTinChung/TTinTKhaiThue/TKhaiThue/maCQTNoiNop";

        #endregion
    }
}
