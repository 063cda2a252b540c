namespace TAX.HTKK.Utilities.Entity
{
    /// <summary>
    /// Class thông tin về người nộp thuế
    /// </summary>
    public class NNTInfo
    {
        /// <summary>
        /// Each field is set only through its property; the constructor assigns through the
        /// properties too. Logic added to a setter therefore also runs for the initial empty
        /// values.
        /// </summary>
        private string _mst;
        private string _tenNNT;
        private string _dchiNNT;
        private string _phuongXa;
        /// <summary>
        /// The district and province each come as a code and a name pair. Nothing here keeps the
        /// two in step, so whoever sets the code must also set the matching name.
        /// </summary>
        private string _maHuyenNNT;
        private string _tenHuyenNNT;
        private string _maTinhNNT;
        private string _tenTinhNNT;
        private string _dthoaiNNT;
        private string _faxNNT;
        private string _emailNNT;

        /// <summary>
        /// Mã số thuế
        /// </summary>
        public string Mst
        {
            get { return _mst; }
            set { _mst = value; }
        }

        /// <summary>
        /// Tên người nộp thuế
        /// </summary>
        public string TenNNT
        {
            get { return _tenNNT; }
            set { _tenNNT = value; }
        }

        /// <summary>
        /// Địa chỉ nộp thuế
        /// </summary>
        public string DchiNNT
        {
            get { return _dchiNNT; }
            set { _dchiNNT = value; }
        }

        /// <summary>
        /// Phường xã
        /// </summary>
        public string PhuongXa
        {
            get { return _phuongXa; }
            set { _phuongXa = value; }
        }

        /// <summary>
        /// Mã huyện của người nộp thuế
        /// </summary>
        public string MaHuyenNNT
        {
            get { return _maHuyenNNT; }
            set { _maHuyenNNT = value; }
        }

        /// <summary>
        /// Tên huyện của người nộp thuế
        /// </summary>
        public string TenHuyenNNT
        {
            get { return _tenHuyenNNT; }
            set { _tenHuyenNNT = value; }
        }

        /// <summary>
        /// Mã tỉnh nộp thuế
        /// </summary>
        public string MaTinhNNT
        {
            get { return _maTinhNNT; }
            set { _maTinhNNT = value; }
        }

        /// <summary>
        /// Tên tỉnh nộp thuế
        /// </summary>
        public string TenTinhNNT
        {
            get { return _tenTinhNNT; }
            set { _tenTinhNNT = value; }
        }

        /// <summary>
        /// Điện thoại nộp thuế
        /// </summary>
        public string DthoaiNNT
        {
            get { return _dthoaiNNT; }
            set { _dthoaiNNT = value; }
        }

        /// <summary>
        /// Fax nộp thuế
        /// </summary>
        public string FaxNNT
        {
            get { return _faxNNT; }
            set { _faxNNT = value; }
        }

        /// <summary>
        /// Email nộp thuế
        /// </summary>
        public string EmailNNT
        {
            get { return _emailNNT; }
            set { _emailNNT = value; }
        }
        /// <summary>
        /// Every property starts as an empty string rather than null, so callers can read or
        /// concatenate any field of a new instance without a null check. A property is null only if
        /// a caller assigns null.
        /// </summary>
        public NNTInfo()
        {
            Mst = string.Empty;
            TenNNT = string.Empty;
            DchiNNT = string.Empty;
            PhuongXa = string.Empty;
            MaHuyenNNT = string.Empty;
            TenHuyenNNT = string.Empty;
            MaTinhNNT = string.Empty;
            TenTinhNNT = string.Empty;
            DthoaiNNT = string.Empty;
            FaxNNT = string.Empty;
            EmailNNT = string.Empty;

        }
    }
}
