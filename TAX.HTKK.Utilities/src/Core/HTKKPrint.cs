/*
 * Holds a sheet name and three page numbers in plain get/set properties with no checks, so nothing
 * keeps pageStart and pageEnd inside pageCount or in order; callers set and read each value
 * themselves.
 */
using System.Windows.Forms;

namespace TAX.HTKK.Utilities.Core
{
    public class HTKKPrint
    {
        private string sheetName;
        private int pageCountValue;
        private int pageStartValue;
        private int pageEndValue;

        public string SheetName
        {
            get { return sheetName; }
            set { sheetName = value; }
        }

        public int pageCount
        {
            get { return pageCountValue; }
            set { pageCountValue = value; }
        }

        public int pageStart
        {
            get { return pageStartValue; }
            set { pageStartValue = value; }
        }

        public int pageEnd
        {
            get { return pageEndValue; }
            set { pageEndValue = value; }
        }
    }
}
