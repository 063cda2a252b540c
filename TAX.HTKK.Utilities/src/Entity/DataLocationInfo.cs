using System;
using System.Reflection;
using TAX.HTKK.Utilities.Core;

namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// Phần Mềm Khai Thuế HTKK.
    /// Class DataLocationInfo dùng cho đối tượng vị trí dữ liệu.
    /// </summary>
    public class DataLocationInfo
    {
        private String _colStart;
        private String _rowStart;
        private String _colEnd;

        /// <summary>
        /// Cột vị trí bắt đầu. 
        /// </summary>
        public String ColStart
        {
            get { return _colStart; }
            set { _colStart = value; }
        }

        /// <summary>
        /// Dòng vị trí bắt đầu. 
        /// </summary>
        public String RowStart
        {
            get { return _rowStart; }
            set { _rowStart = value; }
        }

        /// <summary>
        /// Cột vị trí kết thúc. 
        /// </summary>
        public String ColEnd
        {
            get { return _colEnd; }
            set { _colEnd = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DataLocationInfo()
        {
            this.ColStart = String.Empty;
            this.RowStart = String.Empty;
            this.ColEnd = String.Empty;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DataLocationInfo(String strDataLocation)
        {
            try
            {
                // This constructor does not chain to the parameterless one. Any property not
                // reached before an exception therefore stays null, not empty.
                String[] tmpStr1 = strDataLocation.Split('_');
                if (tmpStr1.Length > 1)
                {
                    this.ColStart = tmpStr1[0];
                }
                // Text without an underscore fails here when tmpStr1[1] is indexed. Text without a
                // colon fails on tmpStr2[1]. Both errors are logged and swallowed, leaving a
                // partly filled object with no signal to the caller. A null argument fails on
                // Split in the same way.
                String[] tmpStr2 = tmpStr1[1].Split(':');
                this.RowStart = tmpStr2[0];
                this.ColEnd = tmpStr2[1];
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }
    }
}
