/*
 * Updates saved declaration XML when administrative area codes change. Old commune, province or
 * tax office codes in linked name and code cells are swapped for new ones and their names
 * refreshed, or district values are blanked; renameFileDiaBan swaps the province code inside a
 * file path. Each rewrite has a "Dinamic" form and a "Static" form. The Dinamic form edits
 * '###'-separated RowData rows, using column positions that timViTriTraCon reads from the
 * section's RowInfo cells. The Static form edits attributes of Cells and Header cells, where a
 * name cell's SelectedValue holds the CellID of its code cell. The entry points edit the passed
 * XmlDocument in place, only ever set the ref flag dataChange to true (never back to false), and
 * return null after logging if anything throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using Ionic.Zip;
using TAX.HTKK.Business;
using System.Reflection;
using TAX.HTKK.ComputeHash;
using TAX.HTKK.Utilities.Core;
using System.Data.SqlTypes;
using System.Xml.Linq;
using System.Management;
using System.Diagnostics.Eventing.Reader;

namespace HTKK
{
    public partial class WinFnProcess
    {


        /// <summary>
        /// Maps the province code written after "TINH" in one '_'-separated part of the path.
        /// Example: "A_TINH01_B" with a single mapping MaCu "01" to MaMoi "79" gives "A_TINH79_B".
        /// A path with no "TINH", or with no part whose code is mapped, comes back unchanged.
        /// </summary>
        public static string renameFileDiaBan(List<MapDiaBan> mapDiaBan, string path)
        {

            // Early exit: with no "TINH" anywhere, there is no part that could hold a province
            // code.
            if (path.IndexOf("TINH") < 0) return path;
            string[] partsPath = path.Split('_');
            string maMoi = "";
            string maTinhCu = "";
            foreach (var item in partsPath)
            {
                // Only parts containing "TINH" are tried. The old code is the part with every
                // "TINH" removed, so a last part such as "TINH01.xml" is looked up as "01.xml".
                if (item.IndexOf("TINH") < 0) continue;
                else maTinhCu = item.Replace("TINH", "");
                // The first part whose code has a mapping wins and stops the scan; an unmatched
                // part leaves maMoi empty and the loop goes on.
                var obj = mapDiaBan.Find(map => map.MaCu == maTinhCu);
                if (obj != null)
                {
                    maMoi = obj.MaMoi;
                    break;
                }
            }

            // maMoi is set only on a match, so the maTinhCu left over from an unmatched part never
            // drives a replacement.
            if (!string.IsNullOrEmpty(maMoi))
            {
                // String.Replace changes every occurrence of "TINH" plus the old code in the whole
                // path, not just the part that matched.
                path = path.Replace("TINH" + maTinhCu, "TINH" + maMoi);
            }

            return path;
        }

        /// <summary>
        /// For each section, finds the name and code column positions with timViTriTraCon, then
        /// lets thayTheDuLieuXa rewrite the RowData rows; sections lacking either column are
        /// skipped. On an exception the log gets the message and null is returned, but edits
        /// already made stay in doc.
        /// </summary>
        public static XmlDocument ThayDoiMaTenDiaBanXaDinamic(XmlDocument doc, List<MapDiaBan> mapDiaBan, List<DiaBanXa> diaBan, string controltypeNew, ref bool dataChange)
        {

            try
            {
                // The absolute path means only Section elements directly under the root Sections
                // element are processed.
                string partIdSections = "/Sections/Section";
                string partIdCells = ".//RowInfo/Cell";
                XmlNodeList sections = doc.SelectNodes(partIdSections);
                foreach (XmlNode section in sections)
                {
                    // RowInfo cells describe the row layout; their order is what the indexes into
                    // each "###"-split RowData text refer to.
                    XmlNodeList cells = section.SelectNodes(partIdCells);
                    int indexTen = -1;
                    int indexMa = -1;

                    // Both indexes start at -1 so that a false result means one of the two columns
                    // is missing from this section.
                    bool kq = timViTriTraCon(cells, controltypeNew, ref indexTen, ref indexMa);
                    if (!kq) continue;
                    thayTheDuLieuXa(section, mapDiaBan, diaBan, ref dataChange, indexTen, indexMa);
                }


                return doc;
            }
            catch (Exception ex)
            {
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Same section walk as the commune version, but only the tax office name column is
        /// refreshed, using the code column as the key into the tax office list.
        /// </summary>
        public static XmlDocument ThayDoiTenCqtDinamic(XmlDocument doc, string controltypeNew, ref bool dataChange)
        {

            try
            {
                string partIdSections = "/Sections/Section";
                string partIdCells = ".//RowInfo/Cell";
                XmlNodeList sections = doc.SelectNodes(partIdSections);
                foreach (XmlNode section in sections)
                {
                    XmlNodeList cells = section.SelectNodes(partIdCells);
                    int indexTen = -1;
                    int indexMa = -1;

                    bool kq = timViTriTraCon(cells, controltypeNew, ref indexTen, ref indexMa);
                    if (!kq) continue;
                    thayTheDuLieuCqt(section, ref dataChange, indexTen, indexMa);
                }


                return doc;
            }
            catch (Exception ex)
            {
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, ex.Message);
                return null;
            }
        }



        /// <summary>
        /// Each RowData text is split on "###" into values whose positions follow the RowInfo cell
        /// order found by timViTriTraCon. When a row's code matches a MaCQT in
        /// HTKKWinDictionaryDiaDanh._cqtDiaBan, the name value is replaced by TenCQT and the row
        /// text is joined back with "###"; the code itself is not changed.
        /// </summary>
        public static XmlNode thayTheDuLieuCqt(XmlNode section, ref bool dataChange, int indexTenCu, int indexMaCu)
        {
            string partIdRightSection = ".//RowData";
            XmlNodeList rowdatas = section.SelectNodes(partIdRightSection);
            foreach (XmlNode rowdata in rowdatas)
            {
                List<string> cellDatas = GeneralFunctions.SplitString2(rowdata.InnerText, "###");
                // Rows with too few values for either index are skipped instead of throwing.
                if (cellDatas.Count <= indexTenCu || cellDatas.Count <= indexMaCu) continue;
                string tenCu = cellDatas[indexTenCu];
                string maCu = cellDatas[indexMaCu];
                // An empty code has nothing to look up, so the row is kept as is.
                if (string.IsNullOrEmpty(maCu)) continue;
                var obj = HTKKWinDictionaryDiaDanh._cqtDiaBan.Find(diaPhuong => diaPhuong.MaCQT == maCu);
                if (obj == null) continue;
                string tenMoi = obj.TenCQT;
                // Rows whose name is already current are skipped, so dataChange stays untouched
                // when nothing really changes.
                if (cellDatas[indexTenCu] == tenMoi) continue;
                cellDatas[indexTenCu] = tenMoi;
                rowdata.InnerText = GeneralFunctions.ListToString(cellDatas, "###");
                dataChange = true;
            }
            return section;
        }
        /// <summary>
        /// In static sections, name and code sit in separate cell elements. The name cell has
        /// Controltype equal to controltype, and its SelectedValue holds the CellID of the code
        /// cell. Body cells (Cells/Cell) and header cells (Header/Cell) are handled in two passes,
        /// and each pass looks for the code cell only within its own group in the same section.
        /// </summary>
        public static XmlDocument ThayDoiTenCqtStatic(XmlDocument doc, string controltype, ref bool dataChange)
        {

            try
            {
                string attrValue = "Value";
                string attrSelect = "SelectedValue";
                string partIdSections = "/Sections/Section";
                string partIdCells = ".//Cells/Cell";
                string partIdHeaders = ".//Header/Cell";

                XmlNodeList sections = doc.SelectNodes(partIdSections);
        


                foreach (XmlNode section in sections)
                {
                    // controltype is placed into the XPath string literal as it stands, inside
                    // single quotes.
                    XmlNodeList cells = section.SelectNodes(partIdCells + "[@Controltype='" + controltype + "']");
                    XmlNode cellData;
                    foreach (var item in cells)
                    {
                        cellData = (XmlNode)item;

                        // Value and SelectedValue are read without a null check; a cell missing
                        // either throws, and the catch below then returns null for the whole
                        // document.
                        string tenCu = cellData.Attributes[attrValue].Value;
                        string idMaDb = cellData.Attributes[attrSelect].Value;
                        if (string.IsNullOrEmpty(idMaDb)) continue;
                        // The lookup is scoped to the current section, so cells with the same
                        // CellID in other sections are not considered.
                        XmlNodeList lstMa = section.SelectNodes(partIdCells + "[@CellID='" + idMaDb + "']");
                        
                        

                        // No code cell, or several cells with that CellID, leaves the link
                        // unresolved, so the name is left as is.
                        if (lstMa == null || lstMa.Count != 1) continue;
                        string maCu = lstMa[0].Attributes[attrValue].Value;
                        if (string.IsNullOrEmpty(maCu)) continue;
                        var obj = HTKKWinDictionaryDiaDanh._cqtDiaBan.Find(diaPhuong => diaPhuong.MaCQT == maCu);
                        if (obj == null) continue;
                        // No write and no dataChange when the name already equals TenCQT.
                        if (cellData.Attributes[attrValue].Value == obj.TenCQT) continue;
                        cellData.Attributes[attrValue].Value = obj.TenCQT;
                        dataChange = true;
                    }

                    // Header pass: same steps as the body pass, but the code cell is searched
                    // among header cells only.
                    cells = section.SelectNodes(partIdHeaders + "[@Controltype='" + controltype + "']");
                    foreach (var item in cells)
                    {
                        cellData = (XmlNode)item;

                        string tenCu = cellData.Attributes[attrValue].Value;
                        string idMaDb = cellData.Attributes[attrSelect].Value;
                        if (string.IsNullOrEmpty(idMaDb)) continue;
                        XmlNodeList lstMa = section.SelectNodes(partIdHeaders + "[@CellID='" + idMaDb + "']");
     

                        if (lstMa == null || lstMa.Count != 1) continue;
                        string maCu = lstMa[0].Attributes[attrValue].Value;
                        if (string.IsNullOrEmpty(maCu)) continue;
                        var obj = HTKKWinDictionaryDiaDanh._cqtDiaBan.Find(diaPhuong => diaPhuong.MaCQT == maCu);
                        if (obj == null) continue;
                        if (cellData.Attributes[attrValue].Value == obj.TenCQT) continue;
                        cellData.Attributes[attrValue].Value = obj.TenCQT;
                        dataChange = true;
                    }

                }


                return doc;
            }
            catch (Exception ex)
            {
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Province counterpart of the commune walk: column positions come from timViTriTraCon, and
        /// thayTheDuLieuTinh takes new names from diaBanMoi, whose keys are names and whose values
        /// are codes.
        /// </summary>
        public static XmlDocument ThayDoiMaTenDiaBanTinhDinamic(XmlDocument doc, List<MapDiaBan> mapDiaBan, Dictionary<string, string> diaBanMoi, string controltypeNew, ref bool dataChange)
        {
            try
            {
                string partIdSections = "/Sections/Section";
                string partIdCells = ".//RowInfo/Cell";
                XmlNodeList sections = doc.SelectNodes(partIdSections);
                foreach (XmlNode section in sections)
                {
                    XmlNodeList cells = section.SelectNodes(partIdCells);
                    int indexTen = -1;
                    int indexMa = -1;

                    bool kq = timViTriTraCon(cells, controltypeNew, ref indexTen, ref indexMa);
                    if (!kq) continue;
                    thayTheDuLieuTinh(section, mapDiaBan, diaBanMoi, ref dataChange, indexTen, indexMa);

                }

                return doc;
            }
            catch (Exception ex)
            {
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Clears both the name and the code value in every RowData row of each section where the
        /// column pair is found.
        /// </summary>
        public static XmlDocument XoaHuyenDinamic(XmlDocument doc, string controltypeNew, ref bool dataChange)
        {
            try
            {
                string partIdSections = "/Sections/Section";
                string partIdCells = ".//RowInfo/Cell";
                XmlNodeList sections = doc.SelectNodes(partIdSections);
                foreach (XmlNode section in sections)
                {
                    XmlNodeList cells = section.SelectNodes(partIdCells);
                    int indexTen = -1;
                    int indexMa = -1;

                    bool kq = timViTriTraCon(cells, controltypeNew, ref indexTen, ref indexMa);
                    if (!kq) continue;
                    string partIdRightSection = ".//RowData";
                    XmlNodeList rowdatas = section.SelectNodes(partIdRightSection);
                    foreach (XmlNode rowdata in rowdatas)
                    {
                        List<string> cellDatas = GeneralFunctions.SplitString2(rowdata.InnerText, "###");
                        if (cellDatas.Count <= indexTen || cellDatas.Count <= indexMa) continue;
                        // Rows that are already empty are rewritten too, so dataChange becomes
                        // true for any matched section that has at least one row long enough.
                        cellDatas[indexMa] = "";
                        cellDatas[indexTen] = "";
                        rowdata.InnerText = GeneralFunctions.ListToString(cellDatas, "###");
                        dataChange = true;
                    }

                }
                return doc;
            }
            catch (Exception ex)
            {
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// thay dia bàn xã cũ thành xã mới - TH bình thường 1 dòng trên tổng số nhiều dòng - 143
        /// </summary>
        public static XmlNode thayTheDuLieuXa(XmlNode section, List<MapDiaBan> mapDiaBan, List<DiaBanXa> diaBan, ref bool dataChange, int indexTen, int indexMa)
        {
            // Each row's old code is mapped through mapDiaBan. When the new code has an entry in
            // diaBan, both the code and the name (TenXa) are replaced. Example: row "x###01###Old"
            // with indexMa 1, indexTen 2 and a single mapping "01" to "27" becomes "x###27###"
            // followed by the TenXa of the entry for "27".
            string partIdRightSection = ".//RowData";
            XmlNodeList rowdatas = section.SelectNodes(partIdRightSection);
            foreach (XmlNode rowdata in rowdatas)
            {
                List<string> cellDatas = GeneralFunctions.SplitString2(rowdata.InnerText, "###");
                if (cellDatas.Count <= indexTen || cellDatas.Count <= indexMa) continue;
                string tenCu = cellDatas[indexTen];
                string maCu = cellDatas[indexMa];
                if (string.IsNullOrEmpty(maCu)) continue;
                // FindAll rather than Find: an old code with two or more mappings is ambiguous, so
                // such rows are left alone.
                List<MapDiaBan> obj = mapDiaBan.FindAll(map => map.MaCu == maCu);
                if (obj == null || obj.Count != 1) continue;
                string maMoi = obj[0].MaMoi;
                // The new code is matched against DiaBanXa.MaTinh. With no entry the row is kept,
                // so a code is never written without its name.
                DiaBanXa objDiaBan = diaBan.Find(diaPhuong => diaPhuong.MaTinh == maMoi);
                // A code already equal to the new one means the row is done; a second run over the
                // same data therefore leaves dataChange untouched.
                if (objDiaBan == null || cellDatas[indexMa] == maMoi) continue;
               
                    cellDatas[indexMa] = maMoi;
                    cellDatas[indexTen] = objDiaBan.TenXa;
                    rowdata.InnerText = GeneralFunctions.ListToString(cellDatas, "###");
                    dataChange = true;
                
               
            }
            return section;
        }
        /// <summary>
        /// Same code mapping as thayTheDuLieuXa, but the new name comes from diaBanMoi. Its values
        /// are codes and its keys are names, so the name is found by scanning for the first entry
        /// whose value equals the new code.
        /// </summary>
        public static XmlNode thayTheDuLieuTinh(XmlNode section, List<MapDiaBan> mapDiaBan, Dictionary<string, string> diaBanMoi, ref bool dataChange, int indexTen, int indexMa)
        {
            string partIdRightSection = ".//RowData";
            XmlNodeList rowdatas = section.SelectNodes(partIdRightSection);
            foreach (XmlNode rowdata in rowdatas)
            {
                List<string> cellDatas = GeneralFunctions.SplitString2(rowdata.InnerText, "###");
                if (cellDatas.Count <= indexTen || cellDatas.Count <= indexMa) continue;
                string tenCu = cellDatas[indexTen];
                string maCu = cellDatas[indexMa];
                if (string.IsNullOrEmpty(maCu)) continue;
                List<MapDiaBan> obj = mapDiaBan.FindAll(map => map.MaCu == maCu);
                if (obj == null || obj.Count != 1) continue;
                string maMoi = obj[0].MaMoi;
                // The reverse lookup scans the whole dictionary. With no matching entry,
                // FirstOrDefault returns the default pair, so item.Key is null and that null is
                // what gets written as the name.
                var item = diaBanMoi.FirstOrDefault(kvp => kvp.Value == maMoi);
                // Only an already-new code skips the row; whether a name was found plays no part
                // here, unlike in the commune version.
                if (cellDatas[indexMa] == maMoi) continue;
                
                    cellDatas[indexMa] = maMoi;
                    cellDatas[indexTen] = item.Key;
                    rowdata.InnerText = GeneralFunctions.ListToString(cellDatas, "###");
                    dataChange = true;
                
            }
            return section;
        }

        /// <summary>
        /// Walks the cells in order. A cell whose Controltype equals controltypeNew marks the name
        /// column, and its SelectedValue gives the CellID of the code cell; a later cell with that
        /// CellID marks the code column. Because the CellID is only known after the name cell is
        /// passed, a code cell placed before its name cell is not found, and with several matches
        /// the last one wins. Example: cells [A (Controltype T, SelectedValue "C2"), B, C2] with T
        /// give indexTen 0, indexMa 2 and true.
        /// </summary>
        public static bool timViTriTraCon(XmlNodeList cellNodes, string controltypeNew, ref int indexTen, ref int indexMa)
        {
            string attrSelect = "SelectedValue";
            string attrId = "CellID";
            string attrControlType = "Controltype";
            string idMapCu = "";
            for (int i = 0; i < cellNodes.Count; i++)
            {
                XmlNode cellData = cellNodes[i];
                // Missing CellID or Controltype attributes read as "", so such cells simply fail
                // to match.
                string id = cellData.Attributes[attrId] != null ? cellData.Attributes[attrId].Value : "";
                string controlType = cellData.Attributes[attrControlType] != null ? cellData.Attributes[attrControlType].Value : "";
                if (controlType == controltypeNew)
                {

                    indexTen = i;
                    idMapCu = cellData.Attributes[attrSelect] != null ? cellData.Attributes[attrSelect].Value : "";
                }
                else if (!string.IsNullOrEmpty(idMapCu) && id == idMapCu)
                {
                    indexMa = i;
                }

            }

            // True only when both positions were set; this test relies on the caller passing
            // negative starting values, as every caller here passes -1.
            if (indexTen < 0 || indexMa < 0)
                return false;

            return true;
        }

        /// <summary>
        /// Blanks the Value of each name cell with the given Controltype and of its linked code
        /// cell, first in body cells and then in header cells of every section.
        /// </summary>
        public static XmlDocument XoaHuyenStatic(XmlDocument doc, string controltype, ref bool dataChange)
        {

            try
            {
                string attrValue = "Value";
                string attrSelect = "SelectedValue";
                string partIdSections = "/Sections/Section";
                string partIdCells = ".//Cells/Cell";
                string partIdHeaders = ".//Header/Cell";

                XmlNodeList sections = doc.SelectNodes(partIdSections);
         

                foreach (XmlNode section in sections)
                {
                    XmlNodeList cells = section.SelectNodes(partIdCells + "[@Controltype='" + controltype + "']");
                    XmlNode cellData;
                    foreach (var item in cells)
                    {
                        cellData = (XmlNode)item;

                        // The name is cleared before any check, so it is blanked even when the
                        // link is missing or ambiguous, and that alone does not set dataChange.
                        cellData.Attributes[attrValue].Value = "";
                        string idMaDb = cellData.Attributes[attrSelect].Value;
                        if (string.IsNullOrEmpty(idMaDb)) continue;
                        XmlNodeList lstMa = section.SelectNodes(partIdCells + "[@CellID='" + idMaDb + "']");
        

                        if (lstMa == null || lstMa.Count != 1) continue;
                        string maCu = lstMa[0].Attributes[attrValue].Value;
                        // dataChange is set only when a non-empty code cell gets cleared.
                        if (string.IsNullOrEmpty(maCu)) continue;                       
                        lstMa[0].Attributes[attrValue].Value = "";
                        dataChange = true;
                    }

                    cells = section.SelectNodes(partIdHeaders + "[@Controltype='" + controltype + "']");
                    foreach (var item in cells)
                    {
                        cellData = (XmlNode)item;
                        // Header pass: the name is again cleared first, and the code cell is
                        // searched among header cells only.
                        cellData.Attributes[attrValue].Value = "";
                        string idMaDb = cellData.Attributes[attrSelect].Value;
                        if (string.IsNullOrEmpty(idMaDb)) continue;
                        XmlNodeList lstMa = section.SelectNodes(partIdHeaders + "[@CellID='" + idMaDb + "']");
      

                        if (lstMa == null || lstMa.Count != 1) continue;
                        string maCu = lstMa[0].Attributes[attrValue].Value;
                        if (string.IsNullOrEmpty(maCu)) continue;
         
                        lstMa[0].Attributes[attrValue].Value = "";
                        dataChange = true;
                    }

                }


                return doc;
            }
            catch (Exception ex)
            {
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Static-cell counterpart of thayTheDuLieuXa. The code cell linked by SelectedValue is
        /// mapped through mapDiaBan. When exactly one mapping exists and diaBan has an entry whose
        /// MaTinh is the new code, the code cell gets MaMoi and the name cell gets TenXa.
        /// </summary>
        public static XmlDocument ThayDoiMaTenDiaBanXaStatic(XmlDocument doc, List<MapDiaBan> mapDiaBan, List<DiaBanXa> diaBan, string controltype, ref bool dataChange)
        {
            
            try
            {
                string attrValue = "Value";
                string attrSelect = "SelectedValue";
                string partIdSections = "/Sections/Section";
                string partIdCells = ".//Cells/Cell";
                string partIdHeaders = ".//Header/Cell";

                XmlNodeList sections = doc.SelectNodes(partIdSections);
               


                foreach (XmlNode section in sections)
                {
                    XmlNodeList cells = section.SelectNodes(partIdCells + "[@Controltype='" + controltype + "']");
                    XmlNode cellData;
                    foreach (var item in cells)
                    {
                        cellData = (XmlNode)item;
                        string tenCu = cellData.Attributes[attrValue].Value;
                        string idMaDb = cellData.Attributes[attrSelect].Value;
                        if (string.IsNullOrEmpty(idMaDb)) continue;
                        XmlNodeList lstMa = section.SelectNodes(partIdCells + "[@CellID='" + idMaDb + "']");
              

                        if (lstMa == null || lstMa.Count != 1) continue;
                        string maCu = lstMa[0].Attributes[attrValue].Value;
                        if (string.IsNullOrEmpty(maCu)) continue;
                        // Ambiguous old codes, with more than one mapping, are skipped just as in
                        // the row-based version.
                        List<MapDiaBan> obj = mapDiaBan.FindAll(map => map.MaCu == maCu);
                        if (obj == null || obj.Count != 1) continue;
                        string maMoi = obj[0].MaMoi;
                        DiaBanXa objDiaBan = diaBan.Find(diaPhuong => diaPhuong.MaTinh == maMoi);
                        // With no DiaBanXa entry, both cells stay unchanged; a code already equal
                        // to MaMoi means there is nothing to do.
                        if (objDiaBan == null || lstMa[0].Attributes[attrValue].Value == obj[0].MaMoi) continue;
                        lstMa[0].Attributes[attrValue].Value = obj[0].MaMoi;
                        cellData.Attributes[attrValue].Value = objDiaBan.TenXa;
                        dataChange = true;
                    }

                    // Header pass repeats the body steps, with the code cell searched among header
                    // cells only.
                    cells = section.SelectNodes(partIdHeaders + "[@Controltype='" + controltype + "']");
                    foreach (var item in cells)
                    {
                        cellData = (XmlNode)item;
                        
                        string tenCu = cellData.Attributes[attrValue].Value;
                        string idMaDb = cellData.Attributes[attrSelect].Value;
                        if (string.IsNullOrEmpty(idMaDb)) continue;
                        XmlNodeList lstMa = section.SelectNodes(partIdHeaders + "[@CellID='" + idMaDb + "']");
    

                        if (lstMa == null || lstMa.Count != 1) continue;
                        string maCu = lstMa[0].Attributes[attrValue].Value;
                        if (string.IsNullOrEmpty(maCu)) continue;
                        List<MapDiaBan> obj = mapDiaBan.FindAll(map => map.MaCu == maCu);
                        if (obj == null || obj.Count != 1) continue;
                        string maMoi = obj[0].MaMoi;
                        DiaBanXa objDiaBan = diaBan.Find(diaPhuong => diaPhuong.MaTinh == maMoi);
                        if (objDiaBan == null || lstMa[0].Attributes[attrValue].Value == obj[0].MaMoi) continue;
                        lstMa[0].Attributes[attrValue].Value = obj[0].MaMoi;
                        cellData.Attributes[attrValue].Value = objDiaBan.TenXa;
                        dataChange = true;
                    }

                }


                return doc;
            }
            catch (Exception ex)
            {
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Static-cell counterpart of thayTheDuLieuTinh: the linked code cell gets the mapped new
        /// code, and the name cell gets the diaBanMoi key whose value is that code.
        /// </summary>
        public static XmlDocument ThayDoiMaTenDiaBanTinhStatic(XmlDocument doc, List<MapDiaBan> mapDiaBan, Dictionary<string, string> diaBanMoi, string controltype, ref bool dataChange)
        {
       
            try
            {
                string attrValue = "Value";
                string attrSelect = "SelectedValue";
                string partIdSections = "/Sections/Section";
                string partIdCells = ".//Cells/Cell";
                string partIdHeaders = ".//Header/Cell";

                XmlNodeList sections = doc.SelectNodes(partIdSections);
              


                foreach (XmlNode section in sections)
                {
                    XmlNodeList cells = section.SelectNodes(partIdCells + "[@Controltype='" + controltype + "']");
                    XmlNode cellData;
                    foreach (var item in cells)
                    {
                        cellData = (XmlNode)item;
                        string tenCu = cellData.Attributes[attrValue].Value;
                        string idMaDb = cellData.Attributes[attrSelect].Value;
                        if (string.IsNullOrEmpty(idMaDb)) continue;
                        XmlNodeList lstMa = section.SelectNodes(partIdCells + "[@CellID='" + idMaDb + "']");
               

                        if (lstMa == null || lstMa.Count != 1) continue;
                        string maCu = lstMa[0].Attributes[attrValue].Value;
                        if (string.IsNullOrEmpty(maCu)) continue;
                        List<MapDiaBan> obj = mapDiaBan.FindAll(map => map.MaCu == maCu);
                        if (obj == null || obj.Count != 1) continue;
                        string maMoi = obj[0].MaMoi;
                        // With no dictionary entry for maMoi, item1 is the default pair, so
                        // item1.Key is null and that null is assigned as the name cell's Value.
                        var item1 = diaBanMoi.FirstOrDefault(kvp => kvp.Value == maMoi);
                        if (lstMa[0].Attributes[attrValue].Value == obj[0].MaMoi) continue;
                        lstMa[0].Attributes[attrValue].Value = obj[0].MaMoi;
                        cellData.Attributes[attrValue].Value = item1.Key;
                        dataChange = true;
                    }

                     // Header pass: same steps, with the code cell searched among header cells
                     // only.
                     cells = section.SelectNodes(partIdHeaders + "[@Controltype='" + controltype + "']");
                    foreach (var item in cells)
                    {
                        cellData = (XmlNode)item;
                        
                        string tenCu = cellData.Attributes[attrValue].Value;
                        string idMaDb = cellData.Attributes[attrSelect].Value;
                        if (string.IsNullOrEmpty(idMaDb)) continue;
                        XmlNodeList lstMa = section.SelectNodes(partIdHeaders + "[@CellID='" + idMaDb + "']");
        

                        if (lstMa == null || lstMa.Count != 1) continue;
                        string maCu = lstMa[0].Attributes[attrValue].Value;
                        if (string.IsNullOrEmpty(maCu)) continue;
                        List<MapDiaBan> obj = mapDiaBan.FindAll(map => map.MaCu == maCu);
                        if (obj == null || obj.Count != 1) continue;
                        string maMoi = obj[0].MaMoi;
                        var item1 = diaBanMoi.FirstOrDefault(kvp => kvp.Value == maMoi);
                        if (lstMa[0].Attributes[attrValue].Value == obj[0].MaMoi) continue;
                        lstMa[0].Attributes[attrValue].Value = obj[0].MaMoi;
                        cellData.Attributes[attrValue].Value = item1.Key;
                        dataChange = true;
                    }

                }


                return doc;
            }
            catch (Exception ex)
            {
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Builds the old-to-new code list from every Item element anywhere in the file; each Item
        /// needs both a MaCu and a MaMoi attribute. A missing file, malformed XML or an Item
        /// lacking either attribute is logged with the full file path and yields null rather than
        /// an empty list.
        /// </summary>
        public static List<MapDiaBan> getMapDiaBan(string pathFileMap)
        {
            // The file name is joined to HTKKConfig.INTERFACE_INI with a backslash.
            string file = string.Format("{0}\\{1}", HTKKConfig.INTERFACE_INI, pathFileMap);
            try
            {
                XDocument xDoc = XDocument.Load(file);
                return (from item in xDoc.Descendants("Item")
                        select new MapDiaBan()
                        {
                            MaCu = item.Attribute("MaCu").Value,
                            MaMoi = item.Attribute("MaMoi").Value
                        }).ToList();


            }
            catch (Exception)
            {
                HTKKFile.LogRun(MethodBase.GetCurrentMethod().Name, "Loi conver TK: " + file);
                return null;
            }
        }

        /// <summary>
        /// mới thêm vào 08/02/2022 để fix trường hợp thêm dòng động
        ///  hỗ trợ lấy cell column 
        /// </summary>
  
        public static void FixRowStatic(XmlDocument xmlTemplate, ref XmlDocument xmlDataFile)
        {
            // If a dynamic section in the data file holds more RowData rows than its RowDisplay
            // count, the row part of CellID and CellID2 is pushed down by that surplus in the
            // cells of every later static section. The shift is applied both to the data cell and
            // to the template cell with the same Path. Both documents are edited in place, and
            // nothing here is caught, so a missing Location node, a missing CellID2 or a
            // non-numeric row part throws to the caller.
            if (xmlTemplate == null || xmlDataFile == null) return;
            XmlNodeList sections = xmlDataFile.SelectNodes("/Sections/Section");

            // The loop stops before the last section, because a dynamic section with nothing after
            // it has no later section to shift.
            for (int i = 0; i < sections.Count - 1; i++)
            {
                XmlNode section = sections[i];
                if (section.Attributes["Dynamic"] != null && section.Attributes["Dynamic"].Value == "1")
                {
                    // Only RowData elements directly under the section count as rows.
                    XmlNodeList rowdatas = section.SelectNodes("RowData");
                    XmlNodeList startTemps = section.SelectNodes("Location/DataLocationTemplateRowStart");
                    // The template and report grids have their own start rows, so CellID is
                    // compared with the template start and CellID2 with the report start below.
                    int lastRowTemps = System.Convert.ToInt32(startTemps[0].InnerText);
                    XmlNodeList startReports = section.SelectNodes("Location/DataLocationReportRowStart");
                    int lastRowReports = System.Convert.ToInt32(startReports[0].InnerText);
                    int defautDisplay = 1;
          
                    
                    // With no RowData, or no RowDisplay attribute on the first one, the displayed
                    // row count defaults to 1.
                    if (rowdatas.Count > 0) defautDisplay = rowdatas[0].Attributes["RowDisplay"] != null ? System.Convert.ToInt32(rowdatas[0].Attributes["RowDisplay"].Value) : 1;

                    // Example: 5 RowData rows with RowDisplay 2 give offset 3; 2 or fewer rows
                    // give 0 or less, and the section causes no shift.
                    int offset = rowdatas.Count - defautDisplay;
                    if (offset <= 0)
                    {
                        continue;
                    }

                
                    // phai cap nhat ca sections ben duoi neu >0
                    
                        if (offset > 0)
                        {
                            // ap dung cho TH có từ  1 dòng động trở lên
                            for (int s = i + 1; s < sections.Count; s++)
                            {
                                // Every later section whose Dynamic is "0" is shifted, not just
                                // the next one; sections with Dynamic "1" or no Dynamic attribute
                                // are left alone.
                                XmlNode section2 = sections[s];
                                if (section2.Attributes["Dynamic"] != null && section2.Attributes["Dynamic"].Value == "0")
                                {

                                    foreach (XmlNode childNodeRightSections in section2.ChildNodes)
                                    {

                                        // Cells are taken two levels below the section: each child
                                        // of the section, then each of that child's children.
                                        foreach (XmlNode childNodeCells in childNodeRightSections.ChildNodes)
                                        {
                                            // Path ties a data cell to its template cell; a cell
                                            // without a Path is not shifted.
                                            string path = childNodeCells.Attributes["Path"] != null ? childNodeCells.Attributes["Path"].Value : "";
                                            if (string.IsNullOrEmpty(path)) continue;
                                            // tìm cell có path bằng path trên
                                            XmlNodeList cellsTemp = xmlTemplate.SelectNodes("/Sections/Section/Cells/Cell");
                                            // The template cell list is read again for each data
                                            // cell. Because template cells are edited below, later
                                            // lookups see ids that have already been shifted.
                                            if (cellsTemp == null || cellsTemp.Count == 0) continue;
                                            // The first template cell with the same Path is taken;
                                            // any other template cell sharing that Path is not
                                            // updated.
                                            XmlNode cell = cellsTemp.Cast<XmlNode>().FirstOrDefault(c=>c.Attributes["Path"] != null && c.Attributes["Path"].Value==path);
                                            if (cell != null)
                                            {
                                                string idCell = cell.Attributes["CellID"].Value;
                                                string[] parts = idCell.Split('_');
                                                // An id without '_' has no row part and keeps its
                                                // CellID; CellID2 is still processed.
                                                if (parts.Count() > 1)
                                                {
                                                    int intPartsOld = System.Convert.ToInt32(parts[1]);
                                                    int intParts = intPartsOld + offset;
                                                    // Rows before the template start row lie above the
                                                    // added rows, so they keep their number. Example:
                                                    // offset 3 and start row 12 turn "A_20" into "A_23"
                                                    // but leave "A_10" as it is.
                                                    if (intPartsOld < lastRowTemps)
                                                    {
                                                        intParts = intPartsOld;// neu row offset là truoc 
                                                    }
                                                    // Only the first two parts are rebuilt, so any text
                                                    // after a second '_' is dropped.
                                                    string newPartsId = parts[0] + "_" + intParts;
                                                    // phai update xml file data luon
                                                    cell.Attributes["CellID"].Value = newPartsId;
                                                    // The data cell gets exactly the template cell's new
                                                    // id, which keeps the two aligned.
                                                    childNodeCells.Attributes["CellID"].Value = newPartsId;
                                                }
                                                // cập nhật cái celLId2 cho nếu có
                                                // record chuỷen cần offset row y truong cell2
                                                string idCell2Row = cell.Attributes["CellID2"].Value;
                                                // CellID2 is read from the template cell without a
                                                // null check. Its row is shifted like CellID's, but
                                                // measured against the report start row.
                                                parts = idCell2Row.Split('_');
                                                if (parts.Count() > 1)
                                                {
                                                    int intPartsOld = System.Convert.ToInt32(parts[1]);
                                                    int intParts = intPartsOld + offset;
                                                    // Example: offset 3 and report start row 8 turn
                                                    // "R_9" into "R_12" and leave "R_5" unchanged.
                                                    if (intPartsOld < lastRowReports)
                                                    {
                                                        intParts = intPartsOld;// neu row offset là truoc 
                                                    }
                                                    string newPartsId = parts[0] + "_" + intParts;
                                                    // phai update xml file data luon
                                                    cell.Attributes["CellID2"].Value = newPartsId;
                                                    childNodeCells.Attributes["CellID2"].Value = newPartsId;
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            // end update

                        }
                    
                    }
                }
            }

        /// <summary>
        /// check xem có bị thêm dòng ở section static xuống hoặc ko bằng cách so sánh từng cell id cũ và mới
        /// </summary>
        public static int TinhOffset(XmlNode itemNew, XmlNode itemOld)
        {
            // Gives how far a cell's row moved: the number after the first '_' in the old CellID
            // minus that in the new one. Example: new "A_15" and old "A_18" give 3. A null node or
            // an empty CellID gives 0. An id without '_' or with a non-numeric row part is logged
            // and also gives 0, so a 0 result cannot tell "unchanged" from "unreadable".
            try
            {
                int offset = 0;
                if (itemOld != null && itemNew != null)
                {
                    string cellNewAttrValue = itemNew.Attributes["CellID"] == null ? "" : itemNew.Attributes["CellID"].Value;
                    string cellOldAttrValue = itemOld.Attributes["CellID"] == null ? "" : itemOld.Attributes["CellID"].Value;
                    if (!string.IsNullOrEmpty(cellNewAttrValue) && !string.IsNullOrEmpty(cellOldAttrValue))
                    {
                        string[] cells1 = cellNewAttrValue.Split('_');
                        string[] cells2 = cellOldAttrValue.Split('_');

                            // phải dùng cách này do ở file cấu hình tại file initcell đã tạo sẵn cell id cho file xml 
                            offset = System.Convert.ToInt32(cells2[1]) - System.Convert.ToInt32(cells1[1]);
                     
                     
                    }
                }
                return offset;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return 0;
            }

        }

        /// <summary>
        /// For any attribute whose name contains "CellID" (so CellID2 as well), adds offset to the
        /// number after the first '_'. Example: "B_7" with offset -2 gives "B_5". Other attributes
        /// come back unchanged, and any text after a second '_' is dropped. A value without a
        /// numeric row part is logged and returned as it was.
        /// </summary>
        public static string SetOffsetForCellIdOld(string attrValue, string attrName, int offset)
        {
            try
            {
                    if (attrName.IndexOf("CellID") >= 0)
                    {
                        
                            string[] parts = attrValue.Split('_');
                        int partOld = System.Convert.ToInt32(parts[1]);
                            partOld += offset;
                            return parts[0] + "_" + partOld;
                      

                    }

                    return attrValue;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodBase.GetCurrentMethod().Name, ex);
                return attrValue;
            }
        }



    }
}
