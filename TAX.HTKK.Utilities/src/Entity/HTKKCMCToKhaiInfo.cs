/*
 * Holds what is known about one declaration form as plain settable properties with no logic of
 * their own. Only the sheet list gets a value on construction; every string stays null until a
 * caller sets it.
 */
using System.Collections.Generic;

namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// A declaration form as the menu describes it (Menu, Validity and Sheet elements), with the
    /// paths of its templates and one HTKKCMCSheetInfo per Sheet (null for a sheet not in use).
    /// </summary>
    public class HTKKCMCToKhaiInfo
    {
        public HTKKCMCToKhaiInfo()
        {
            // SheetInfos starts empty, not null, so sheets can be added without first checking for
            // a list. A setter can still replace it, with null too.
            SheetInfos = new List<HTKKCMCSheetInfo>();
        }

        public List<HTKKCMCSheetInfo> SheetInfos { get; set; }
        public string MenuID { get; set; }
        public string ParentID { get; set; }
        public string Caption { get; set; }
        public string TenToKhai { get; set; }
        public string MoTaBieuMau { get; set; }
        public string MaFile { get; set; }
        public string MaToKhai { get; set; }
        public string SignNode { get; set; }
        public string NopTheoTinhCQT { get; set; }
        public string UseDate { get; set; }
        public string KieuKHBS { get; set; }
        public string Version { get; set; }
        public string VersionXML { get; set; }
        public string VersionXMLOld { get; set; }
        public string VersionKBSXML { get; set; }
        public string FolderName { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        /// <summary>
        /// HTKKCMCSheetInfo has TaiDuLieuLon and TaiDuLieuRatLon under the same names, and each
        /// sheet holds its own. Nothing here copies the form's values to its sheets or back.
        /// </summary>
        public string TaiDuLieuLon { get; set; }
        public string TaiDuLieuRatLon { get; set; }
        public string DataFileNameSaveExtend { get; set; }
        public string FileNameExport { get; set; }
        public string InterfaceIni { get; set; }
        public string InterfaceTemplateExcel { get; set; }
        public string InterfaceTemplateValidate { get; set; }
        public string InterfaceTemplateXml { get; set; }
        public string InterfaceTemplateKBSXml { get; set; }
        public string ReportTemplates { get; set; }
        public string XsdFileName { get; set; }
    }
}
