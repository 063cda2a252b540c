using System;
using System.Data;
using System.Xml.Serialization;

namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// Lấy thông tin parse được từ ngôn ngữ javascrip file HTKK_ToKhai.xml
    /// </summary>
    public class ValidateInfo
    {
        /// <summary>
        /// Each validation rule is kept as raw strings; ListCellRange and Range are not split or
        /// converted here, so whoever reads them must do the parsing.
        /// </summary>
        private string cellIndex;

        /// <summary>
        /// Tên cell sử lý sự kiện parse
        /// </summary>
        public string CellIndex
        {
            get { return cellIndex; }
            set { cellIndex = value; }
        }
        private string typeValidate;

        /// <summary>
        /// Tên biến check (VD: CheckRequiedDual)
        /// lấy trong file HTKK_ToKhai.xml mục Rule
        /// </summary>
        public string TypeValidate
        {
            get { return typeValidate; }
            set { typeValidate = value; }
        }
        private string listCellRange;

        /// <summary>
        /// Danh sách các cell check tương ứng
        /// (VD:[D6,C11,C13,C17,C15]) với case requied 2 cell
        /// </summary>
        public string ListCellRange
        {
            get { return listCellRange; }
            set { listCellRange = value; }
        }
        private string range;

        /// <summary>
        /// Khoảng cách cell (1,2,3,4)
        /// </summary>
        public string Range
        {
            get { return range; }
            set { range = value; }
        }
        private string messageError;

        /// <summary>
        /// thông tin thông báo lỗi đi lấy từ
        /// file HTKK_Message.xml
        /// </summary>
        public string MessageError
        {
            get { return messageError; }
            set { messageError = value; }
        }


        /// <summary>
        /// Khởi tạo phương thức
        /// </summary>
        public ValidateInfo()
        {
            // All members start as empty strings, so an unfilled rule reads as empty text, not
            // null.
            cellIndex = "";
            typeValidate = "";
            listCellRange = "";
            range = "";
            messageError = "";
        }
    }
}
