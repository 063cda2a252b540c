namespace TAX.HTKK.Utilities.Core
{
    /// <summary>
    /// Paths and product settings. The folders are relative to the working folder, which is the
    /// install's Project folder: the data, catalogue and template folders sit beside it under the
    /// install root (callers append "\\&lt;tax code&gt;", "\\excel\\..." and the like).
    /// </summary>
    public static class HTKKConfig
    {
        public static string DATAFILES = @"..\DataFiles";
        public static string INTERFACE_INI = @"..\InterfaceIni";
        public static string INTERFACE_TEMPLATES = @"..\InterfaceTemplates";
        public static string REPORT_TEMPLATES = @"..\ReportTemplates";
        public static string XMLSCHEMA = @"..\InterfaceTemplates\xsd";
        public static string LOGPATH = @"..\Log";
        public static string PATH_TEMP = @"..\Temp";

        public static string PRODUCT_NAME = "HTKK";
        public static string VERSION = "1.0.0";
        public static string MA_DICH_VU = "HTKK";
        public static string TEN_DICH_VU = "HTKK";
        public static string THONG_TIN_NHA_CUNG_CAP = "";

        /// <summary>"1" turns on the log line written when an HTKKException is built.</summary>
        public static string ENABLE_LOGGING = "1";
    }
}
