// Part of the stand-in for the FarPoint spreadsheet control: the flags of FpSpread.OpenExcel and
// FpSpread.SaveExcel (namespace FarPoint.Excel).
using System;

namespace FarPoint.Excel
{
    [Flags]
    public enum ExcelOpenFlags
    {
        NoFlagsSet = 0,
        DataOnly = 1
    }

    [Flags]
    public enum ExcelSaveFlags
    {
        NoFlagsSet = 0,
        DataOnly = 1,
        SaveAsViewed = 2,
        SaveCustomRowHeaders = 4
    }
}
