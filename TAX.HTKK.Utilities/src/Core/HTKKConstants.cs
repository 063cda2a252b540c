namespace TAX.HTKK.Utilities.Core
{
    /// <summary>Positions in the {column, row} pair that a cell id such as "E_12" is turned into.</summary>
    public static class HTKKConst
    {
        public const int CONST_COL_ID_TEMPLATE = 0;
        public const int CONST_ROW_ID_TEMPLATE = 1;
    }

    public static class HTKKConstant
    {
        /// <summary>The row label passed when a mark is logged without one.</summary>
        public const int INDEX_0 = 0;

        /// <summary>Validation result of a sheet: its tab is white, yellow or pink.</summary>
        public enum HTKKEnuValidateStatus
        {
            Success = 0,
            Warning = 1,
            Error = 2
        }

        /// <summary>Why a form's XML is being loaded in part.</summary>
        public enum enumPartialLoadXML
        {
            valdationXML
        }
    }

    public static class HTKKEnum
    {
        /// <summary>Sheet check level: a failed required item (pink tab) or a warning (yellow tab).</summary>
        public enum LEVEL
        {
            CANH_BAO = 1,
            CHI_TIEU_DIEU_KIEN = 2
        }
    }

    public static class HTKKEnums
    {
        /// <summary>Sheet indexes of form 01 (TT40) with its first appendix.</summary>
        public enum SheetPL01_TT40_NCKT_274
        {
            TO_KHAI = 0,
            PHU_LUC_1 = 1
        }
    }
}
