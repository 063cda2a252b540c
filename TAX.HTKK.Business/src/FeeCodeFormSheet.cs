/*
 * Loads code-to-name lists from XML and drives one spreadsheet form: it fills and locks the
 * province and district cells of row 47 from the office codes in the period info, reacts to cell
 * edits, and checks the table rows. GetDMMucLePhiMonBaiCT22 and GetDMMucLePhiMonBaiCT23 fill two
 * per-instance cache dictionaries. FinishImportXML later reads those caches to turn codes in
 * column AO into names in column AA, so the lists must be loaded first on the same instance.
 * ThayDoiTinhTheoCQT and LockTheoCQT run as a pair after loading, after formula updates and when
 * R_28 changes. LockTheoCQT reads R_28, so that cell must hold its value before the pair runs.
 * Validate_0 marks bad cells pink and colors the first sheet tab from the resulting level.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using FarPoint.Win.Spread;
using Newtonsoft.Json;
using TAX.HTKK.Utilities;
using TAX.HTKK.Utilities.Core;
using TAX.HTKK.Utilities.Entity;

namespace TAX.HTKK.Business
{
    public class FeeCodeFormSheet
    {
        #region khai báo biến

        #region Cell toán tổng hợp

        /// <summary>
        /// Cell ids use the letters_row form. The two properties below parse them again on every
        /// read into an array indexed row-first in the Cells lookups (element 1 is the row, element
        /// 0 the column), both used directly as sheet indices.
        /// </summary>
        private string cellId_CT22_ct5 = "Y_47";

        private string cellId_CT22_ct6 = "AA_47";
        private int[] CellId_CT22_ct5
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_CT22_ct5);
            }
        }
        private int[] CellId_CT22_ct6
        {
            get
            {
                return GeneralFunctions.ArrayCellId(cellId_CT22_ct6);
            }
        }
        #endregion

        #region dữ liệu lưu vào dictionary
        private Dictionary<string, string[]> dicKSTmpMB22 = new Dictionary<string, string[]>();
        /// <summary>
        /// Cache of code-to-name pairs filled by GetDMMucLePhiMonBaiCT22 and read by
        /// FinishImportXML for the single AO_47 cell. Once it holds any entry it is returned
        /// without reloading.
        /// </summary>
        private Dictionary<string, string> resultDicMB22 = new Dictionary<string, string>();

        private Dictionary<string, string[]> dicKSTmpMB23 = new Dictionary<string, string[]>();
        /// <summary>
        /// Cache filled by GetDMMucLePhiMonBaiCT23 and read by FinishImportXML for every table row;
        /// same reuse rule as resultDicMB22.
        /// </summary>
        private Dictionary<string, string> resultDicMB23 = new Dictionary<string, string>();

        #endregion

        #region Cell chức năng
        //tên tỉnh
        private int[] cellTenTinh = GeneralFunctions.ArrayCellId("J_47");
        //mã tỉnh
        private int[] cellMaTinh = GeneralFunctions.ArrayCellId("AL_47");
        //quận huyện
        private int[] cellTenHuyen = GeneralFunctions.ArrayCellId("O_47");
        //mã huyện
        private int[] cellMaHuyen = GeneralFunctions.ArrayCellId("AM_47");

        private int[]cellKhaiNuaNam = GeneralFunctions.ArrayCellId("J_30");
        /// <summary>
        /// R_28 holds the boolean that AutoBindData_0 writes and LockTheoCQT reads to decide
        /// whether row 47 is locked. Of the row-47 cells below, only Y, AA and AD are unlocked
        /// again by LockTheoCQT.
        /// </summary>
        private int[] cellCt09 = GeneralFunctions.ArrayCellId("R_28");
        private int[] cellCt2_Bang1 = GeneralFunctions.ArrayCellId("C_47");
        private int[] cellCt4_Bang1 = GeneralFunctions.ArrayCellId("T_47");
        private int[] cellCt5_Bang1 = GeneralFunctions.ArrayCellId("Y_47");
        private int[] cellCt6_Bang1 = GeneralFunctions.ArrayCellId("AA_47");
        private int[] cellCt9_Bang1 = GeneralFunctions.ArrayCellId("AD_47");
        /// <summary>
        /// LockTheoCQT sets Z_33 to 1 when it locks row 47 and to 0 when it unlocks it, so the lock
        /// state is recorded in the sheet itself.
        /// </summary>
        private int[] cellKhoaBang1 = GeneralFunctions.ArrayCellId("Z_33");

        /// <summary>
        /// ColumnLettersToIndex is treated as one-based throughout, so these properties subtract 1
        /// to get the index the Cells indexer takes. CellChange_0 compares its one-based iCol with
        /// col5 + 1 for the same reason.
        /// </summary>
        private int idxCT23_ColT
        {
            get { return HTKKFile.ColumnLettersToIndex("T") - 1; }
        }
        private int col5
        {
            get { return HTKKFile.ColumnLettersToIndex("Y") - 1; }
        }
        private int idxCT23_ColAA
        {
            get { return HTKKFile.ColumnLettersToIndex("AA") - 1; }
        }
        #endregion

        #endregion
        #region hàm thêm
        /// <summary>
        /// Lấy danh mục mức lệ phí môn bài (mức từ 500000 trở lên)
        /// </summary>
        /// <param name="pathFile">Đường dẫn lưu data mức lệ phí môn bài</param>
        /// <returns> Dictionay<string, string> </returns>
        public Dictionary<string, string> GetDMMucLePhiMonBaiCT22(string pathFile)
        {
            try
            {
                // Returns the cache when it already has entries, whatever pathFile is. A missing
                // file returns null without caching. A file with no qualifying items leaves the
                // cache empty, so the next call parses again.
                if (resultDicMB22 != null && resultDicMB22.Count > 0) return resultDicMB22;
                string pathDMT = pathFile;
                XmlDocument xmldoc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities that the XML
                // refers to.
                xmldoc.XmlResolver = null;
                if (!File.Exists(pathDMT)) return null;
                xmldoc.Load(pathDMT);

                XmlNodeList xmlnodeList = xmldoc.GetElementsByTagName("Item");
                string value;
                string[] splitStr;
                string ma, ten;
                foreach (XmlNode xmlnode in xmlnodeList)
                {
                    // Each Item needs a Value attribute shaped code###name. A missing attribute, a
                    // value without ###, or a non-numeric code throws. The catch turns that into
                    // null but keeps the pairs already added, and since the cache is then
                    // non-empty, later calls return that partial set.
                    value = xmlnode.Attributes["Value"].Value;
                    splitStr = System.Text.RegularExpressions.Regex.Split(value, "###");
                    // Only codes that parse to 500000 or more are kept; for example, 1000000###A
                    // is added and 300000###B is skipped.
                    if (splitStr.Length > 0 && int.Parse(splitStr[0]) >= 500000)
                    {
                        ma = splitStr[0];
                        ten = splitStr[1];
                        // On duplicate codes the first Item wins.
                        if (!resultDicMB22.ContainsKey(ma)) resultDicMB22.Add(ma, ten);
                    }
                }
                return resultDicMB22;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        /// <summary>
        /// Lấy danh mục mức lệ phí môn bài
        /// </summary>
        /// <param name="pathFile">Đường dẫn lưu data mức lệ phí môn bài</param>
        /// <returns> Dictionay<string, string> </returns>
        public Dictionary<string, string> GetDMMucLePhiMonBaiCT23(string pathFile)
        {
            try
            {
                // Same caching, file and split rules as GetDMMucLePhiMonBaiCT22, but every code is
                // kept and none is parsed as a number, so a non-numeric code is stored as it is.
                if (resultDicMB23 != null && resultDicMB23.Count > 0) return resultDicMB23;
                string pathDMT = pathFile;
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                if (!File.Exists(pathDMT)) return null;
                xmldoc.Load(pathDMT);

                XmlNodeList xmlnodeList = xmldoc.GetElementsByTagName("Item");
                string value;
                string[] splitStr;
                string ma, ten;
                foreach (XmlNode xmlnode in xmlnodeList)
                {
                    value = xmlnode.Attributes["Value"].Value;
                    splitStr = System.Text.RegularExpressions.Regex.Split(value, "###");
                    if (splitStr.Length > 0)
                    {
                        ma = splitStr[0];
                        ten = splitStr[1];
                        if (!resultDicMB23.ContainsKey(ma)) resultDicMB23.Add(ma, ten);
                    }
                }
                return resultDicMB23;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return null;
            }
        }
        public void AutoBindData_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // The province fill and lock run first with the current R_28 value, so row 47 is
                // set even when the period carries no variables.
                ThayDoiTinhTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo, PeriodInfo);
                LockTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo);

                bool CoSoMoiThanhLap = false;
                string NgayThanhLap = "";
                // A non-empty dicVar must hold both CoSoMoiThanhLap and NgayThanhLap. A missing
                // key throws, and the catch only logs it, leaving the first pass in place.
                if (PeriodInfo.dicVar.Count > 0)
                {
                    CoSoMoiThanhLap = Convert.ToBoolean(PeriodInfo.dicVar["CoSoMoiThanhLap"]);
                    NgayThanhLap = (string)PeriodInfo.dicVar["NgayThanhLap"];
                    int[] indexCT09 = GeneralFunctions.ArrayCellId("R_28");
                    int[] indexNgayThanhLap = GeneralFunctions.ArrayCellId("AA_28");
                    // R_28 is written before the second pass because LockTheoCQT reads it to
                    // choose between locking and unlocking row 47. checkLockUnLockCells runs in
                    // between, so the pair runs after it and its locks are applied last.
                    winFpSpread.Sheets[0].Cells[indexCT09[1], indexCT09[0]].Value = CoSoMoiThanhLap;
                    winFpSpread.Sheets[0].Cells[indexNgayThanhLap[1], indexNgayThanhLap[0]].Text = NgayThanhLap;
                    GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                    ThayDoiTinhTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo, PeriodInfo);
                    LockTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo);
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion 

        #region sự kiện change
        /// <summary>
        /// Sự kiện worksheet_Change
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="iRow"></param>
        /// <param name="iCol"></param>
        public void CellChange_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung,  HTKKPeriodInfo PeriodInfo, long iRow, long iCol)
        {
            try
            {
                // These column numbers are one-based like iRow and iCol, so every cell access
                // below subtracts 1.
                int idxCT2_ColAD = HTKKFile.ColumnLettersToIndex("AD");
                int idxCT2_ColAN = HTKKFile.ColumnLettersToIndex("AN");
                int idxCT2_ColAA = HTKKFile.ColumnLettersToIndex("AA");
                int idxCT2_ColAO = HTKKFile.ColumnLettersToIndex("AO");
                int idxCT2_ColAC = HTKKFile.ColumnLettersToIndex("AC");
                int idxCT2_ColC = HTKKFile.ColumnLettersToIndex("C");
                int idxCT2_ColJ = HTKKFile.ColumnLettersToIndex("J");
                int idxCT2_ColAL = HTKKFile.ColumnLettersToIndex("AL");
                List<int> lstCol = new List<int>();
                // AC is the only column locked by the edits on AD, Y and AA handled below.
                lstCol.Add(idxCT2_ColAC);                       

                int idxSheet = winFpSpread.ActiveSheetIndex;
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                HTKKCMCTableInfo tableInfo = sheetInfo.Tables[0];
                HTKKCMCDataLocation dataLocation = tableInfo.Location;
                int DataLocationRowStart = dataLocation.DataLocationTemplateRowStart;
                var rowsValues = tableInfo.RowsValues;

                // Only edits on the first sheet are handled; other sheets pass through without
                // changes.
                if (idxSheet == 0)
                {
                    FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];

                    // Clearing AD on a row also clears AN on that row, so the AN test below then
                    // takes the empty branch.
                    if (string.IsNullOrEmpty(sViewTK.Cells[(int)iRow - 1, idxCT2_ColAD - 1].Text))
                        sViewTK.Cells[(int)iRow - 1, idxCT2_ColAN - 1].Text = "";
                    // An edit on the R_28 row reapplies the general lock rules, then the province
                    // fill and lock, because LockTheoCQT depends on R_28.
                    if (iRow == cellCt09[1] + 1)
                    {

                        GeneralFunctions.checkLockUnLockCells(ToKhaiInfo, winFpSpread, -1, -1);
                        ThayDoiTinhTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo, PeriodInfo);
                        LockTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo);
                    }
                    // After an edit in AD, Y (col5 + 1) or AA, column AC on that row is locked. It
                    // gets the AO value when AN has text, and 0 otherwise; both branches pass the
                    // same lock arguments.
                    if (iCol == idxCT2_ColAD || iCol == col5 + 1 || iCol == idxCT2_ColAA)
                    {
                        string ctAN = sViewTK.Cells[(int)iRow - 1, idxCT2_ColAN - 1].Text.Trim();
                        if (!string.IsNullOrEmpty(ctAN))
                        {
                            GeneralFunctions.LockUnLockCols(sViewTK, (int)iRow, lstCol, true, false);

                            sViewTK.Cells[(int)iRow - 1, idxCT2_ColAC - 1].Value = sViewTK.Cells[(int)iRow - 1, idxCT2_ColAO - 1].Value;
                        }
                        else
                        {
                            GeneralFunctions.LockUnLockCols(sViewTK, (int)iRow, lstCol, true, false);
                            sViewTK.Cells[(int)iRow - 1, idxCT2_ColAC - 1].Value = 0;
                        }
                    }

                    // Filling C looks up the province whose code equals the first three characters
                    // of maCQTCapCuc, then writes its name into J and the code into AL. With no
                    // match, J and AL keep their text. A maCQTCapCuc shorter than three characters
                    // throws and is logged.
                    if (iCol == idxCT2_ColC)
                    {
                        string valueC = sViewTK.Cells[(int)iRow - 1, idxCT2_ColC - 1].Text;
                        if (!string.IsNullOrEmpty(valueC))
                        {
                            Dictionary<string, string> dicQiIDV = HTKKWinDictionaryDiaDanh.dicTinhTP;
                            foreach (KeyValuePair<string, string> item in dicQiIDV)
                            {
                                if (item.Value.Equals(PeriodInfo.maCQTCapCuc.Substring(0, 3)))
                                {
                                    sViewTK.Cells[(int)iRow - 1, idxCT2_ColJ - 1].Text = item.Key;
                                    sViewTK.Cells[(int)iRow - 1, idxCT2_ColAL - 1].Text = PeriodInfo.maCQTCapCuc.Substring(0, 3);
                                    break;
                                }
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region sự kiện btnClick
        public void ButtonClick_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<string, int> DicSheet)
        {
            try
            {
                int iCol = winFpSpread.ActiveSheet.ActiveColumnIndex;
                int iRow = winFpSpread.ActiveSheet.ActiveRowIndex;
                int idxSheet = winFpSpread.ActiveSheetIndex;
                FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region hàm bắt lỗi Validate
        /// <summary>
        /// Validate bảng kê
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        public bool isValidDuLieuTK(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, HTKKHeaderInfo HeaderInfo,Dictionary<int, int> levelWarning)
        {
            try
            {
                // Exceptions from Validate_0 are logged there and not rethrown, so this
                // catch receives only failures raised before that call.
                Validate_0(winFpSpread, ToKhaiInfo, TTinChung, PeriodInfo, levelWarning);
                // The result is true whenever Validate_0 returns, whether or not it marked errors;
                // errors show only as pink cells and the tab color.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Validate cho tờ khai
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        /// <param name="levelWarning"></param>
        public void Validate_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo, Dictionary<int, int> levelWarning)
        {
            try
            {                
                FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];
                HTKKCMCSheetInfo sheetInfo = ToKhaiInfo.SheetInfos[0];
                Color corBad = Color.Pink;
                Color corWarning = Color.Yellow;
                Color corGood = Color.White;
                // level starts from levelWarning[0], or 0 when that key is absent, and row errors
                // raise it to 2. Its final value picks the tab color: 2 is pink, 1 is yellow,
                // anything else is white.
                int level = 0;
                levelWarning.TryGetValue(0, out level);
                int[] indexCT09 = GeneralFunctions.ArrayCellId("R_28");
                int idxCT2_ColC = HTKKFile.ColumnLettersToIndex("C");
                int idxCT2_ColAA = HTKKFile.ColumnLettersToIndex("AA");
                int idxCT2_ColAO = HTKKFile.ColumnLettersToIndex("AO");
                int[] tenTinh = GeneralFunctions.ArrayCellId("J_47");
                int[] tenHuyen = GeneralFunctions.ArrayCellId("O_47");
                int idxCT2_ColJ = HTKKFile.ColumnLettersToIndex("J");
                int idxCT2_ColAL = HTKKFile.ColumnLettersToIndex("AL");
                int idxCT2_ColO = HTKKFile.ColumnLettersToIndex("O");
                int idxCT2_ColAM = HTKKFile.ColumnLettersToIndex("AM");

                #region message ra
                // Message texts come from column E cells of the sheet itself, so changing those
                // cells changes what the pink marks say.
                string skhBangKeNoXau = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_15"));
                string skhGTBangKe1 = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_17"));
                string skhGTBangKe2 = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_18"));
                string skhBangTinhTienPhat1 = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_26"));
                string skhBangTinhTienPhat2 = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_27"));
                string skhBangTinhTienPhat3 = HTKKFile.GetMessage(sViewTK, GeneralFunctions.ArrayCellId("E_28"));

                #endregion

                #region CT22
                double valCT22_ct5 = ConvertHelpers.ConvertToDouble1(sViewTK.Cells[CellId_CT22_ct5[1], CellId_CT22_ct5[0]].Value);
                double valCT22_ct6 = ConvertHelpers.ConvertToDouble1(sViewTK.Cells[CellId_CT22_ct6[1], CellId_CT22_ct6[0]].Value);
                bool CoSoMoiThanhLap = ConvertHelpers.ConvertToBool(sViewTK.Cells[indexCT09[1], indexCT09[0]].Value);

                #endregion


                #region CT23 & Bảng kê 1
                HTKKCMCTableInfo ct23_tableInfo = sheetInfo.Tables[0];
                // DataLocationTemplateRowStart is one-based, so subtracting 1 gives the sheet row
                // of the first table row; row j of RowsValues sits at that row plus j.
                int DataLocationRowStart_ct23 = ct23_tableInfo.Location.DataLocationTemplateRowStart - 1;

                HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);
                // With no maCQTCapCuc, validation stops before any row check and the tab keeps its
                // previous color. A code shorter than three characters makes Substring throw,
                // which is logged.
                if(string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc)) return;
                // maTinhMB60 is the first three characters of maCQTCapCuc when dicTinhTP has that
                // value, and empty otherwise. For example, 10100 gives 101 if 101 is a listed
                // value.
                string maTinhMB60 = HTKKWinDictionaryDiaDanh.dicTinhTP.ContainsValue(PeriodInfo.maCQTCapCuc.Substring(0, 3)) ? PeriodInfo.maCQTCapCuc.Substring(0, 3) : "";

                #region Kiểm tra từng dòng

                for (int j = 0; j < ct23_tableInfo.RowsValues.Count; j++)
                {
                    string tmpCT23_ColT = sViewTK.Cells[DataLocationRowStart_ct23 + j, idxCT23_ColT].Text;
                    string tmpCT23_ColC = sViewTK.Cells[DataLocationRowStart_ct23 + j, idxCT2_ColC - 1].Text;
                    double tmpCT23_Col5 = Convert.ToDouble(sViewTK.Cells[DataLocationRowStart_ct23 + j, col5].Value);
                    double tmpCT2_ColAO = Convert.ToDouble(sViewTK.Cells[DataLocationRowStart_ct23 + j, idxCT2_ColAO - 1].Value);
                    // Column T is checked in this order. If it is empty while C has text, the E_15
                    // message is used. A value not five characters long must pass CheckMaSoThue,
                    // and a five-character value must pass CheckMaSoThue5So; both failures use the
                    // E_18 message. A row that passes has its T mark removed.
                    if (!string.IsNullOrEmpty(tmpCT23_ColC) && string.IsNullOrEmpty(tmpCT23_ColT))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, DataLocationRowStart_ct23 + j, idxCT23_ColT, skhBangKeNoXau, 0);
                        level = 2;
                    }
                    else if (!string.IsNullOrEmpty(tmpCT23_ColT) && tmpCT23_ColT.Length != 5 && !ValidateBase.CheckMaSoThue(tmpCT23_ColT))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, DataLocationRowStart_ct23 + j, idxCT23_ColT, skhGTBangKe2, 0);
                        level = 2;
                    }
                    else if (!string.IsNullOrEmpty(tmpCT23_ColT) && tmpCT23_ColT.Length == 5 && !ValidateBase.CheckMaSoThue5So(tmpCT23_ColT))
                    {
                        HTKKFile.SetNodeBackGroundPink(sViewTK, DataLocationRowStart_ct23 + j, idxCT23_ColT, skhGTBangKe2, 0);
                        level = 2;
                    }
                    else HTKKFile.RemoveValidate(sViewTK, DataLocationRowStart_ct23 + j, idxCT23_ColT, false);

                    // Nếu ko phải Tỉnh
                    if (PeriodInfo.maCQTCapCuc != "82500")
                    {
                        // When maCQTQuanLy is set and differs from maCQTCapCuc, a row whose AL
                        // code differs from maTinhMB60 gets a pink J with the E_26 message; the
                        // other branch uses E_28. In both branches J is left as it was when
                        // maTinhMB60 or the row's AL is empty.
                        if (!string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy) && !string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc) && PeriodInfo.maCQTQuanLy != PeriodInfo.maCQTCapCuc)
                        {
                            string maHuyenMB60 = HTKKWinDictionaryDiaDanh.dicQuanHuyen.ContainsKey(PeriodInfo.maCQTQuanLy) ? PeriodInfo.maCQTQuanLy : "";
                            string maTinhQcm1 = sViewTK.Cells[DataLocationRowStart_ct23 + j, idxCT2_ColAL - 1].Text.Trim();
                            string maHuyenQcm1 = sViewTK.Cells[DataLocationRowStart_ct23 + j, idxCT2_ColAM - 1].Text.Trim();
                            if (!string.IsNullOrEmpty(maTinhMB60) && !string.IsNullOrEmpty(maTinhQcm1))
                            {
                                KeyValuePair<string, string> tenTinhMB60 = HTKKWinDictionaryDiaDanh.dicTinhTP.FirstOrDefault(x => x.Value == maTinhMB60);
                                if (!string.IsNullOrEmpty(maTinhQcm1) && maTinhQcm1 != maTinhMB60)
                                {
                                    HTKKFile.SetNodeBackGroundPink(sViewTK, DataLocationRowStart_ct23 + j, idxCT2_ColJ - 1, skhBangTinhTienPhat1, 0);
                                    level = 2;
                                }
                                else
                                {
                                    HTKKFile.RemoveValidate(sViewTK, DataLocationRowStart_ct23 + j, idxCT2_ColJ - 1, false);
                                }
                            }
                        }

                        else // ko phải CCT nào
                        {
                            if (!string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc))
                            {
                                string maTinhQcm1 = sViewTK.Cells[DataLocationRowStart_ct23 + j, idxCT2_ColAL - 1].Text.Trim();
                                if (!string.IsNullOrEmpty(maTinhMB60) && !string.IsNullOrEmpty(maTinhQcm1))
                                {
                                    KeyValuePair<string, string> tenTinhMB60 = HTKKWinDictionaryDiaDanh.dicTinhTP.FirstOrDefault(x => x.Value == maTinhMB60);
                                    if (!string.IsNullOrEmpty(maTinhQcm1) && maTinhQcm1 != maTinhMB60)
                                    {
                                        HTKKFile.SetNodeBackGroundPink(sViewTK, DataLocationRowStart_ct23 + j, idxCT2_ColJ - 1, skhBangTinhTienPhat3, 0);
                                        level = 2;
                                    }
                                    else HTKKFile.RemoveValidate(sViewTK, DataLocationRowStart_ct23 + j, idxCT2_ColJ - 1, false);
                                }



                            }
                        }
                    }
                }
                #endregion

                #endregion

 // A caught exception skips this step, so the tab keeps its previous color.
 if (level == 2)
                    winFpSpread.TabStrip[0].BackColor = corBad;
                else if (level == 1)
                    winFpSpread.TabStrip[0].BackColor = corWarning;
                else winFpSpread.TabStrip[0].BackColor = corGood;
             }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region -------------Hàm riêng---------------
        /// <summary>
        /// Xử lý CT22 Cột ct6
        /// </summary>
        /// <param name="sViewTK"></param>
        /// <param name="iRow"></param>
        private void XuLyCT22_ct5(FarPoint.Win.Spread.SheetView sViewTK, int iRow)
        {
            try
            {
                // Works on the given sheet row, reading Y and writing AA. Rows after 46 get
                // 1000000 in AA only when AA is 0, which keeps a value already entered. Rows up to
                // 46 get 3000000 when Y exceeds 10000000000 and 2000000 otherwise; for example, Y
                // = 12000000000 gives 3000000. Non-numeric Y throws and is logged, leaving AA
                // unchanged.
                double valueT = Convert.ToDouble(sViewTK.Cells[iRow, CellId_CT22_ct5[0]].Value);
                double maxValue = 10000000000;
                if(iRow > 46)
                {
                    if (ConvertHelpers.ConvertToDouble1(sViewTK.Cells[iRow, CellId_CT22_ct6[0]].Value) == 0)
                        sViewTK.Cells[iRow, CellId_CT22_ct6[0]].Value = 1000000;
                }
                else
                {
                    if (valueT > maxValue)
                        sViewTK.Cells[iRow, CellId_CT22_ct6[0]].Value = 3000000;
                    else
                        sViewTK.Cells[iRow, CellId_CT22_ct6[0]].Value = 2000000;
                }
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        

        /// <summary>
        /// xử lý sau khi import file XML
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        public void FinishImportXML(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            try
            {
                // Both lookups need resultDicMB23 and resultDicMB22 filled by the
                // GetDMMucLePhiMonBai methods on this instance. A code not found, or a list never
                // loaded, writes an empty string into AA.
                int[] indexCt22T1 = GeneralFunctions.ArrayCellId("AA_47");
                int[] indexCt22T2 = GeneralFunctions.ArrayCellId("AO_47");
                int idxCT22_ColAA = HTKKFile.ColumnLettersToIndex("AA");
                int idxCT22_ColAO = HTKKFile.ColumnLettersToIndex("AO");
                FarPoint.Win.Spread.SheetView sViewTK = winFpSpread.Sheets[0];

                
                HTKKCMCTableInfo ct23_tableInfo;
                int DataLocationRowStart_ct23 = 0;
                if (ToKhaiInfo.SheetInfos[0].Tables.Count > 0)
                {
                    ct23_tableInfo = ToKhaiInfo.SheetInfos[0].Tables[0];
                    DataLocationRowStart_ct23 = ct23_tableInfo.Location.DataLocationTemplateRowStart;
                    // Each table row maps its AO code to a name in AA through resultDicMB23. It
                    // uses the same one-based start minus 1 as Validate_0.
                    for (int i = 0; i < ct23_tableInfo.RowsValues.Count; i++)
                    {
                        // A null cell value is read as an empty code.
                        string tmp_ctb5 = Convert.ToString(sViewTK.Cells[DataLocationRowStart_ct23 + i - 1, idxCT22_ColAO - 1].Value).Trim();
                        string tmp_tmp = resultDicMB23.ContainsKey(tmp_ctb5) ? resultDicMB23[tmp_ctb5] : "";
                        sViewTK.Cells[DataLocationRowStart_ct23 + i - 1, idxCT22_ColAA - 1].Value = tmp_tmp;
                    }
                }
                // AO_47 is then looked up in resultDicMB22 and written to AA_47. If the table's
                // first row is sheet row 47, this replaces what the loop wrote there.
                string ma22 = Convert.ToString(sViewTK.Cells[indexCt22T2[1], indexCt22T2[0]].Value).Trim();
                string tmp22 = resultDicMB22.ContainsKey(ma22) ? resultDicMB22[ma22] : "";
                sViewTK.Cells[indexCt22T1[1], indexCt22T1[0]].Value = tmp22;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                // The error is logged and then rethrown, so the caller sees import failures.
                throw ex;
            }
        }

        /// <summary>
        /// Hàm khoá theo CQT
        /// </summary>
        /// <param name="sView"></param>
        /// <param name="TTinChung"></param>
        /// <param name="ToKhaiInfo"></param>
        public void LockTheoCQT(FarPoint.Win.Spread.SheetView sView, HTKKCMCTTinChungInfo TTinChung, HTKKCMCToKhaiInfo ToKhaiInfo)
        {
            // Row 47 is locked when TTinChung.maCQTQuanLy is set and differs from the header's
            // code, or when the two codes are equal and R_28 is true. Otherwise it is unlocked,
            // which includes an empty TTinChung code that differs from the header's. For example,
            // 10100 on both sides with R_28 checked locks the row, and unchecked unlocks it. There
            // is no catch here, so failures reach the caller.
            HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);            
            bool cocoso = Convert.ToBoolean(sView.Cells[cellCt09[1], cellCt09[0]].Value);
            if (!((string.IsNullOrEmpty(TTinChung.maCQTQuanLy) || headerInfo.maCQTQuanLy == TTinChung.maCQTQuanLy) && (headerInfo.maCQTQuanLy != TTinChung.maCQTQuanLy || !cocoso)))
            {
                // Template rows are one-based, hence cellTenTinh[1] + 1. Each static cell on row
                // 47 gets its DefaultValue back before being locked, so any value typed or filled
                // on that row is replaced.
                foreach (HTKKCMCCellInfo cellInfo in ToKhaiInfo.SheetInfos[0].StaticCells)
                {
                    HTKKCMCCellInfo tmpCellInfo = cellInfo;
                    if (tmpCellInfo.CellTemplate.RowIndex.Equals(cellTenTinh[1] + 1))
                    {
                        sView.Cells[cellTenTinh[1], tmpCellInfo.CellTemplate.ColIndex - 1].Value = tmpCellInfo.DefaultValue;
                        GeneralFunctions.LockUnLockCol(sView, cellTenTinh[1] + 1, tmpCellInfo.CellTemplate.ColIndex, true, true);
                    }
                }
                sView.Cells[cellKhoaBang1[1], cellKhoaBang1[0]].Value = 1;
            }
            else
            {
                // Unlocking touches only the static cells of row 47 in columns Y, AA and AD. Other
                // row-47 cells keep their lock state, and no values are reset.
                foreach (HTKKCMCCellInfo cellInfo in ToKhaiInfo.SheetInfos[0].StaticCells)
                {
                    HTKKCMCCellInfo tmpCellInfo = cellInfo;
                    if (tmpCellInfo.CellTemplate.RowIndex.Equals(cellTenTinh[1] + 1))
                    {
                        if(tmpCellInfo.CellTemplate.ColIndex == cellCt5_Bang1[0] + 1 || tmpCellInfo.CellTemplate.ColIndex == cellCt6_Bang1[0] + 1 || tmpCellInfo.CellTemplate.ColIndex == cellCt9_Bang1[0] + 1)
                            GeneralFunctions.LockUnLockCol(sView, cellTenTinh[1] + 1, tmpCellInfo.CellTemplate.ColIndex, false, false);
                    }
                }
                sView.Cells[cellKhoaBang1[1], cellKhoaBang1[0]].Value = 0;

            }
        }
        /// <summary>
        /// Update công thức
        /// </summary>
        /// <param name="winFpSpread"></param>
        /// <param name="ToKhaiInfo"></param>
        /// <param name="TTinChung"></param>
        /// <param name="PeriodInfo"></param>
        public bool UpdateFormula_0(FpSpread winFpSpread, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKCMCTTinChungInfo TTinChung, HTKKPeriodInfo PeriodInfo)
        {
            try
            {
                // Order matters: in the lock case, LockTheoCQT writes default values over the
                // row-47 static cells that ThayDoiTinhTheoCQT has just filled. Any failure in
                // either call is logged and reported as false.
                ThayDoiTinhTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo, PeriodInfo);
                LockTheoCQT(winFpSpread.Sheets[0], TTinChung, ToKhaiInfo);
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        /// <summary>
        /// Fills the province and district cells of row 47 from maCQTCapCuc and maCQTQuanLy and
        /// sets their locks. It has no catch, so lookup failures reach the caller.
        /// </summary>
        public void ThayDoiTinhTheoCQT(FarPoint.Win.Spread.SheetView sView, HTKKCMCTTinChungInfo TTinChung, HTKKCMCToKhaiInfo ToKhaiInfo, HTKKPeriodInfo PeriodInfo)
        {
            int idxCT2_ColJ = HTKKFile.ColumnLettersToIndex("J");
            int idxCT2_ColAL = HTKKFile.ColumnLettersToIndex("AL");
            int idxCT2_ColO = HTKKFile.ColumnLettersToIndex("O");
            int idxCT2_ColAM = HTKKFile.ColumnLettersToIndex("AM");

            HTKKCMCTTinChungInfo headerInfo = GeneralFunctions.GetHeaderInfo(TTinChung.mst, true);

            // For maCQTCapCuc 82500 the province and district name cells are unlocked and nothing
            // is written.
            if (PeriodInfo.maCQTCapCuc == "82500")
            {
                GeneralFunctions.LockUnLockCol(sView, cellTenTinh[1] + 1, cellTenTinh[0] + 1, false, false);
                GeneralFunctions.LockUnLockCol(sView, cellTenHuyen[1] + 1, cellTenHuyen[0] + 1, false, false);
            }
            else
            {
                // An empty maCQTCapCuc leaves row 47 unchanged, and a code shorter than three
                // characters throws.
                if(string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc)) return;
                string maTinhMB60 = HTKKWinDictionaryDiaDanh.dicTinhTP.ContainsValue(PeriodInfo.maCQTCapCuc.Substring(0, 3)) ? PeriodInfo.maCQTCapCuc.Substring(0, 3) : "";
                // When maCQTQuanLy is set and differs from maCQTCapCuc, both codes must be found:
                // maCQTQuanLy as a key of dicQuanHuyen and maTinhMB60 as a province. Row 47 then
                // gets the province name and code in J and AL and the district name and code in O
                // and AM, and both name cells are locked. If either lookup fails, nothing changes.
                if (!string.IsNullOrEmpty(PeriodInfo.maCQTQuanLy) && !string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc) && PeriodInfo.maCQTQuanLy != PeriodInfo.maCQTCapCuc)
                {
                    string maHuyenMB60 = HTKKWinDictionaryDiaDanh.dicQuanHuyen.ContainsKey(PeriodInfo.maCQTQuanLy) ? PeriodInfo.maCQTQuanLy : "";
                    if (!string.IsNullOrEmpty(maHuyenMB60) && !string.IsNullOrEmpty(maTinhMB60))
                    {
                        KeyValuePair<string, string> tenTinhMB60 = HTKKWinDictionaryDiaDanh.dicTinhTP.FirstOrDefault(x => x.Value == maTinhMB60);

                        sView.Cells[cellTenTinh[1], cellTenTinh[0]].Text = tenTinhMB60.Key;
                        sView.Cells[cellMaTinh[1], cellMaTinh[0]].Text = maTinhMB60;
                        sView.Cells[cellTenHuyen[1], cellTenHuyen[0]].Text = HTKKWinDictionaryDiaDanh.dicQuanHuyen[maHuyenMB60];
                        sView.Cells[cellMaHuyen[1], cellMaHuyen[0]].Text = maHuyenMB60;
                        GeneralFunctions.LockUnLockCol(sView, cellTenTinh[1] + 1, cellTenTinh[0] + 1, true, false);
                        GeneralFunctions.LockUnLockCol(sView, cellTenHuyen[1] + 1, cellTenHuyen[0] + 1, true, false);
                    }
                }
                else
                {
                    // Otherwise only the province is filled and locked, and the district name cell
                    // is unlocked for typing. When maTinhMB60 is empty, FirstOrDefault yields a
                    // pair with a null key, so J gets null and AL an empty string.
                    if (!string.IsNullOrEmpty(PeriodInfo.maCQTCapCuc))
                    {
                        KeyValuePair<string, string> tenTinhMB60 = HTKKWinDictionaryDiaDanh.dicTinhTP.FirstOrDefault(x => x.Value == maTinhMB60);
                        sView.Cells[cellTenTinh[1], cellTenTinh[0]].Text = tenTinhMB60.Key;
                        sView.Cells[cellMaTinh[1], cellMaTinh[0]].Text = maTinhMB60;
                        GeneralFunctions.LockUnLockCol(sView, cellTenTinh[1] + 1, cellTenTinh[0] + 1, true, false);
                        GeneralFunctions.LockUnLockCol(sView, cellTenHuyen[1] + 1, cellTenHuyen[0] + 1, false, false);
                    }
                }
            }
        }
        #endregion -------------Hàm riêng---------------
    }
}
