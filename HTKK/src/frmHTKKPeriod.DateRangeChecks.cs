/*
 * Normalizes and validates the reporting-period inputs of frmHTKKPeriod. The Leave handlers
 * rewrite what was typed into the date, month and quarter masked boxes into a fixed shape, adjust
 * cbMaHSDNHT_DADT, and then reload the appendix grid through LoadPhuLucSpread. The three Check
 * methods each return a bool. They read the same boxes plus menuID, mskYear and WinSettings, and
 * apply rules chosen by menuID. At the first rule that fails they show a frmMessage built from a
 * message code, move focus to a box and return false, so the order of the rules decides which
 * message the user sees. Exceptions in every method are caught and written with HTKKFile.Log.
 */
using System;
using System.Windows.Forms;
using TAX.HTKK.Business;
using TAX.HTKK.Utilities.Core;
using InputLanguage = System.Windows.Forms.InputLanguage;
using System.Linq;
using TAX.HTKK.Utilities.Control;
using System.Reflection;

namespace HTKK
{
    public partial class frmHTKKPeriod : Form
    {
        /// <summary>
        /// On leaving the to-date box, text that parses as a date is rewritten by
        /// HTKKFormater.FormatDdmmyyyy. The appendix grid is reloaded only when its panel is
        /// visible and the new text differs from WinSettings.TTPeriodInfo.DenNgay, so leaving an
        /// unchanged date does not rebuild the grid.
        /// </summary>
        private void mskDenNgay_Leave(object sender, EventArgs e)
        {
            try
            {
                bool isDate;
                // tmpDate itself is not used; only the isDate flag decides whether the text is
                // rewritten.
                DateTime tmpDate = HTKKFormater.ConvertToDateTime(mskDenNgay.Text, out isDate);
                if (isDate)
                {
                    mskDenNgay.Text = HTKKFormater.FormatDdmmyyyy(mskDenNgay.Text);

                    if (pnVT2_PhuLucKeKhai.Visible)
                    {
                        if (!mskDenNgay.Text.Equals(WinSettings.TTPeriodInfo.DenNgay))
                        {
                            LoadPhuLucSpread();
                        }
                    }
                }
                
                // UpdatePeriodByVerSion runs whether or not the text parsed, so it also runs after
                // an invalid or empty to-date.
                UpdatePeriodByVerSion();
            }
            catch (Exception ex)
            {
                // Errors are only logged; the user gets no message and focus leaves normally.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// On leaving the from-month box, the text is completed to a full date on day 01,
        /// formatted, and cut back to the shape the current period type needs. The appendix grid is
        /// then reloaded and CheckNextDenThangTheoQuyetToan is called.
        /// </summary>
        private void mskTuThang_Leave(object sender, EventArgs e)
        {
            try
            {
                string ngayThangNam="";
                // For menu Q4 the box holds only a year, so the current month is inserted with a
                // leading zero: in March, a box holding 2024 is passed on as 01/03/2024.
                if(menuID=="Q4")
                    ngayThangNam=HTKKFormater.FormatDdmmyyyy("01/"+ (DateTime.Now.Month.ToString().Length == 1 ? "0" + DateTime.Now.Month.ToString() : DateTime.Now.Month.ToString()) +"/" + mskTuThang.Text);
                else
                    ngayThangNam = HTKKFormater.FormatDdmmyyyy("01/" + mskTuThang.Text);
                string kieuKyBK;
                // Only a ten-character dd/MM/yyyy result is cut up, which keeps the Substring
                // calls inside the string; any other result leaves the box with what the user
                // typed.
                if (ngayThangNam.Length == 10)
                {
                    if (menuID == "99" || menuID == "H6" || menuID == "Q4")
                    {
                        // cboKieuKy needs a selected value here, because ToString is called on it
                        // directly and any exception ends in the catch below.
                        kieuKyBK = cboKieuKy.SelectedValue.ToString();
                        if (kieuKyBK == "5")
                        {
                            // With kieuKyBK 5 only the year is kept, so 01/03/2024 becomes 2024.
                            // The following if chain has no branch for 5, so this value stays.
                            mskTuThang.Text = ngayThangNam.Substring(6, 4);
                        }
                        if (kieuKyBK == "1")
                        {
                            // Substring(3, 7) keeps month and year, so 01/03/2024 becomes 03/2024.
                            mskTuThang.Text = ngayThangNam.Substring(3, 7);
                        }
                        else if (kieuKyBK == "2")
                        {
                            // Substring(4, 6) also drops the first digit of the month, so
                            // 01/01/2024 becomes 1/2024: one digit followed by the year.
                            mskTuThang.Text = ngayThangNam.Substring(4, 6);
                        }
                        else if (kieuKyBK == "3")
                        {
                            mskTuThang.Text = ngayThangNam.Substring(3, 7);
                        }
                        else if (kieuKyBK == "4")
                        {
                            mskTuThang.Text = ngayThangNam.Substring(4, 6);
                        }
                        
                    }
                    else
                    {
                        // Outside menus 99, H6 and Q4 only chkTuQuyDenQuy decides the shape.
                        // Checked gives the one-digit form such as 1/2024; unchecked gives MM/yyyy
                        // such as 03/2024.
                        if (chkTuQuyDenQuy.Checked)
                            mskTuThang.Text = ngayThangNam.Substring(4, 6);
                        else
                            mskTuThang.Text = ngayThangNam.Substring(3, 7);
                    }
                    
                }

                // For menus A4 and 99, cbMaHSDNHT_DADT is enabled only when cboNganhKD has 0039
                // selected and the year after the first '/' is 2021 or later. Every other case
                // disables it and clears its text.
                if (menuID == "A4" || menuID== "99")
                {
                    // The year is read from mskDenThang.Text. A text with no '/' splits into a
                    // single part and leaves the combo box unchanged.
                    string[] dateSplit = mskDenThang.Text.Split('/');
                    if (dateSplit != null && dateSplit.Length > 1)
                    {
                        if (cboNganhKD.SelectedValue.Equals("0039"))
                        {                            
                            // Example: a to-month of 05/2021 splits into 05 and 2021, so the combo
                            // box is enabled; 12/2020 gives 2020 and disables it.
                            if (ConvertHelpers.ConvertToInt(dateSplit[1], 0) >= 2021)
                            {
                                cbMaHSDNHT_DADT.Enabled = true;
                            }
                            else
                            {
                                cbMaHSDNHT_DADT.Enabled = false;
                                cbMaHSDNHT_DADT.Text = "";
                            }
                        }
                        else
                        {
                            cbMaHSDNHT_DADT.Enabled = false;
                            cbMaHSDNHT_DADT.Text = "";
                        }
                       
                    }                    
                }

                // The grid reload and CheckNextDenThangTheoQuyetToan run after any rewriting
                // above, and also when the text could not be formatted.
                LoadPhuLucSpread();
                CheckNextDenThangTheoQuyetToan();
            }
            catch(Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex); 
            }            
        }

        /// <summary>
        /// Handles the to-month box the same way as the from-month handler: the text is completed
        /// with 01/, the same ten-character guard applies, and the same cbMaHSDNHT_DADT rule
        /// follows. It ends with LoadPhuLucSpread only.
        /// </summary>
        private void mskDenThang_Leave(object sender, EventArgs e)
        {
            try
            {
                string ngayThangNam = "";
                if (menuID == "Q4")
                    ngayThangNam = HTKKFormater.FormatDdmmyyyy("01/" + (DateTime.Now.Month.ToString().Length == 1 ? "0" + DateTime.Now.Month.ToString() : DateTime.Now.Month.ToString()) + "/" + mskDenThang.Text);
                else
                    ngayThangNam = HTKKFormater.FormatDdmmyyyy("01/" + mskDenThang.Text);
                string kieuKyBK;               

                if (ngayThangNam.Length == 10)
                {
                    if (menuID == "99" || menuID=="H6" || menuID == "Q4")
                    {
                        kieuKyBK = cboKieuKy.SelectedValue.ToString();
                        // kieuKyBK 5 keeps only the year. In this box, types 1 and 4 keep MM/yyyy,
                        // and types 2 and 3 keep the one-digit form followed by the year.
                        if (kieuKyBK == "5")
                        {
                            mskDenThang.Text = ngayThangNam.Substring(6, 4);
                        }
                        if (kieuKyBK == "1")
                        {
                            mskDenThang.Text = ngayThangNam.Substring(3, 7);
                        }
                        else if (kieuKyBK == "2")
                        {
                            mskDenThang.Text = ngayThangNam.Substring(4, 6);
                        }
                        else if (kieuKyBK == "3")
                        {
                            mskDenThang.Text = ngayThangNam.Substring(4, 6);
                        }
                        else if (kieuKyBK == "4")
                        {
                            mskDenThang.Text = ngayThangNam.Substring(3, 7);
                        }
                    }
                    else
                    {
                        if (chkTuQuyDenQuy.Checked)
                            mskDenThang.Text = ngayThangNam.Substring(4, 6);
                        else
                            mskDenThang.Text = ngayThangNam.Substring(3, 7);
                    }
                }

                if (menuID == "A4" || menuID == "99")
                {
                    // Here the year for the cbMaHSDNHT_DADT rule comes from this box's own
                    // rewritten text, so 03/2021 enables the combo box when 0039 is selected.
                    string[] dateSplit = mskDenThang.Text.Split('/');
                    if (dateSplit != null && dateSplit.Length > 1)
                    {
                        if (cboNganhKD.SelectedValue.Equals("0039"))
                        {
                            if (ConvertHelpers.ConvertToInt(dateSplit[1], 0) >= 2021)
                            {
                                cbMaHSDNHT_DADT.Enabled = true;
                            }
                            else
                            {
                                cbMaHSDNHT_DADT.Enabled = false;
                                cbMaHSDNHT_DADT.Text = "";
                            }
                        }
                        else
                        {
                            cbMaHSDNHT_DADT.Enabled = false;
                            cbMaHSDNHT_DADT.Text = "";
                        }
                    }
                }

                LoadPhuLucSpread();
            }            
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// On leaving mskNgayLapKHBS, the mask characters '/' and '_' are stripped only to test
        /// whether anything was typed. A blank mask is left untouched; any entry is rewritten in
        /// place by FormatDdmmyyyy.
        /// </summary>
        private void mskNgayLapKHBS_Leave(object sender, EventArgs e)
        {
            try
            {
                if (!HTKKFormater.isNullString(mskNgayLapKHBS.Text.Replace("/", "").Replace("_", "")))
                {
                    string ngayThangNam = HTKKFormater.FormatDdmmyyyy(mskNgayLapKHBS.Text);
                    mskNgayLapKHBS.Text = ngayThangNam;
                }

            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Validates the from-date and to-date pair, returning true when it passes or when either
        /// panel is hidden. Rules run in a fixed order: both dates parse, from is not after to, the
        /// span limit, the declared-year rule, from is not after now, quarter or month containment,
        /// and the to-month limit. The first failure shows its message, focuses a box and returns
        /// false.
        /// </summary>
        private bool CheckTuNgayDenNgay()
        {
            bool ret = true;
            try
            {
                // KieuKy is read once here and used only by the containment checks further down,
                // where Q selects the quarter rule and M the month rule.
                string sKyThue = WinSettings.TTPeriodInfo.KieuKy;

                // The single & evaluates both Visible properties; since both are plain bool reads,
                // the result equals that of &&.
                if (pnTuNgay.Visible & pnDenNgay.Visible)
                {
                    #region Kiểm tra giá trị tu ngay
                    // The out flag of ConvertToDateTime is stored in ret, so a failed parse is
                    // returned as false directly.
                    DateTime tuNgay = HTKKFormater.ConvertToDateTime(mskTuNgay.Text, out ret);
                    if (!ret)
                    {
                        frmMessage frmMessage = new frmMessage("0071", "3", "1","Thông báo");
                        frmMessage.ShowDialog();
                        mskTuNgay.Focus();
                        return ret;
                    }
                    #endregion Kiểm tra tu ngay

                    #region Kiểm tra giá trị den ngay 
                    DateTime denNgay = HTKKFormater.ConvertToDateTime(mskDenNgay.Text, out ret);
                    if (!ret)
                    {
                        frmMessage frmMessage = new frmMessage("0071", "3", "1", "Thông báo");
                        frmMessage.ShowDialog();
                        mskDenNgay.Focus();
                        return ret;
                    }
                    #endregion Kiểm tra den ngay

                    #region Kiem tra tu ngay den ngay
                    //+Tu ngay phai nho hon hoac bang den ngay
                    if (tuNgay > denNgay)
                    {
                        frmMessage frmMessage = new frmMessage("0069", "3", "1", "Thông báo");
                        frmMessage.ShowDialog();
                        mskDenNgay.Focus();
                        ret = false;
                        return ret;
                    }
                    //+Sau khi kiem tra tu ngay den ngay phai khong qua 15 thang
                    string[] tuNgayArray = mskTuNgay.Text.Split('/');
                    string[] denNgayArray = mskDenNgay.Text.Split('/');
                    // Months are padded and joined with the year, so 5/3/2024 and 20/6/2025 become
                    // 032024 and 062025. GetSoThang's result plus one must not exceed 15, unless
                    // menuID is one of the listed codes or WinSettings.MenuID is X9.
                    if ((DateUtils.GetSoThang(tuNgayArray[1].PadLeft(2, '0') + tuNgayArray[2], denNgayArray[1].PadLeft(2, '0') + denNgayArray[2]) + 1) > 15 && menuID != "30" && menuID != "82" && menuID != "80" && menuID != "G7" && menuID != "C9" && menuID != "D6" && menuID!= "Q4" && WinSettings.MenuID != "X9" && menuID != "Y1")
                    {
                        frmMessage frmMessage = new frmMessage("0068", "3", "1", "Thông báo");
                        frmMessage.ShowDialog();
                        mskDenNgay.Focus();
                        ret = false;
                        return ret;
                    }
                    #endregion

                    #region Kiporra trong cung 1 thang
                    // For menus 03 and 83, the year in mskYear must lie between the years of the
                    // two dates, inclusive. A range of 15/11/2023 to 10/02/2024 accepts 2023 and
                    // 2024 and refuses 2025.
                    if (menuID.Equals("03") || menuID.Equals("83"))
                    {
                        if (ConvertHelpers.ConvertToInt(mskYear.Text, 0) < ConvertHelpers.ConvertToInt(tuNgayArray[2], 0)
                            || ConvertHelpers.ConvertToInt(mskYear.Text, 0) > ConvertHelpers.ConvertToInt(denNgayArray[2], 0))
                        {                            
                            frmMessage frmMessage = new frmMessage("0480", "3", "1", "Thông báo");
                            frmMessage.ShowDialog();
                            mskDenNgay.Focus();
                            ret = false;
                            return ret;
                        }
                    }
                    #endregion

                    #region Ngay lap bang ke so sanh <= hien tai
                    // A from-date later than the current moment is refused, except for menu G7,
                    // whose empty branch lets the checks continue.
                    if (tuNgay > DateTime.Now)
                    {
                        if(menuID == "G7")
                        {

                        }
                        else
                        {
                            frmMessage frmMessage = new frmMessage("0401", "3", "1", "Thông báo");
                            frmMessage.ShowDialog();
                            mskDenNgay.Focus();
                            ret = false;
                            return ret;
                        }                        
                    }
                    #endregion
                                       
                    #region Kiem tra ky tinh thue
                    // Containment rules apply only to these menus, and to menu 65 only while
                    // cbbQuy is shown.
                    if (menuID.Equals("68") || menuID.Equals("14") || menuID.Equals("13") || (menuID.Equals("65") && cbbQuy.Visible) || menuID.Equals("18") || menuID.Equals("38") || menuID.Equals("62"))
                    {
                        #region Ky thue: Quy
                        if (sKyThue.Equals("Q"))
                        {
                            if (mskTuNgay.Visible && mskDenNgay.Visible)
                            {
                                #region Ngay phai bao gom trong quy
                                // The dates are parsed again with the fixed dd/MM/yyyy pattern
                                // before being compared with the quarter bounds.
                                tuNgay = ConvertHelpers.ConvertToDateTime(mskTuNgay.Text, "dd/MM/yyyy");
                                denNgay = ConvertHelpers.ConvertToDateTime(mskDenNgay.Text, "dd/MM/yyyy");
                                // Quarter bounds come from cbbQuy and mskYear through
                                // GeneralFunctions. The to-date is checked against the last day
                                // before the from-date is checked against the first.
                                DateTime ngayDauQuy = GeneralFunctions.GetNgayDauQuy(ConvertHelpers.ConvertToInt(cbbQuy.Text, 0), ConvertHelpers.ConvertToInt(mskYear.Text, 0), 1, 1);
                                DateTime ngayCuoiQuy = GeneralFunctions.GetNgayCuoiQuy(ConvertHelpers.ConvertToInt(cbbQuy.Text, 0), ConvertHelpers.ConvertToInt(mskYear.Text, 0), 1, 1);
                                if (DateTime.Compare(denNgay, ngayCuoiQuy) > 0)
                                {
                                    frmMessage frmMessage = new frmMessage("0255", "3", "1", "Thông báo");
                                    frmMessage.ShowDialog();
                                    mskDenNgay.Focus();
                                    ret = false;
                                    return ret;
                                }
                                if (DateTime.Compare(tuNgay, ngayDauQuy) < 0)
                                {
                                    frmMessage frmMessage = new frmMessage("0256", "3", "1", "Thông báo");
                                    frmMessage.ShowDialog();
                                    mskTuNgay.Focus();
                                    ret = false;
                                    return ret;
                                }
                                #endregion

                                #region Ngay nho hon 01/01/2011
                                // Menu 62 takes 1 January 2014 as the earliest from-date; the
                                // other menus in this block take 1 January 2011.
                                if (menuID.Equals("62"))
                                {
                                    if (DateTime.Compare(tuNgay, new DateTime(2014, 1, 1)) < 0)
                                    {
                                        frmMessage frmMessage = new frmMessage("0416", "3", "1", "Thông báo");
                                        frmMessage.ShowDialog();
                                        mskTuNgay.Focus();
                                        ret = false;
                                        return ret;
                                    }
                                }
                                else
                                {
                                    if (DateTime.Compare(tuNgay, new DateTime(2011, 1, 1)) < 0)
                                    {
                                        frmMessage frmMessage = new frmMessage("0257", "3", "1", "Thông báo");
                                        frmMessage.ShowDialog();
                                        mskTuNgay.Focus();
                                        ret = false;
                                        return ret;
                                    }
                                }
                                
                                #endregion
                            }
                        }
                        #endregion

                        #region Ky thue: Thang
                        if (sKyThue.Equals("M"))
                        {
                            if (mskTuNgay.Visible && mskDenNgay.Visible)
                            {
                                tuNgay = ConvertHelpers.ConvertToDateTime(mskTuNgay.Text, "dd/MM/yyyy");
                                denNgay = ConvertHelpers.ConvertToDateTime(mskDenNgay.Text, "dd/MM/yyyy");
                                // The month is built from mskMonth and mskYear. A month outside 1
                                // to 12 makes the DateTime constructor throw, which ends in the
                                // catch and returns false with no message.
                                DateTime ngayDauThang = new DateTime(ConvertHelpers.ConvertToInt(mskYear.Text, 0), ConvertHelpers.ConvertToInt(mskMonth.Text, 0), 1);
                                // Last day of month, for 02/2024: 01/02/2024 plus one month is
                                // 01/03/2024, and minus one day is 29/02/2024.
                                DateTime ngayCuoiThang = ngayDauThang.AddMonths(1);
                                ngayCuoiThang = ngayCuoiThang.AddDays(-1);

                                #region Ngay phai bao gom trong thang
                                if (DateTime.Compare(denNgay, ngayCuoiThang) > 0)
                                {
                                    frmMessage frmMessage = new frmMessage("0319", "3", "1", "Thông báo");
                                    frmMessage.ShowDialog();
                                    mskDenNgay.Focus();
                                    ret = false;
                                    return ret;
                                }
                                if (DateTime.Compare(tuNgay, ngayDauThang) < 0)
                                {
                                    frmMessage frmMessage = new frmMessage("0318", "3", "1", "Thông báo");
                                    frmMessage.ShowDialog();
                                    mskDenNgay.Focus();
                                    ret = false;
                                    return ret;
                                } 
                                #endregion
                            }
                        }
                        #endregion
                    }
                    #endregion

                    #region Kiem tra ki lap bang ke >= hien tai
                    // For these menus the month of the to-date may not be after the current month.
                    // Both sides are cut to day 1, so with today 15/05/2024 a to-date of
                    // 31/05/2024 passes and 01/06/2024 is refused.
                    if (menuID.Equals("80") || menuID.Equals("82") || menuID.Equals("03") || menuID.Equals("83") || menuID.Equals("C9") || menuID.Equals("D6") || menuID.Equals("X9") || menuID.Equals("Y1"))
                    {
                        DateTime ngayDauThang = new DateTime(denNgay.Year, denNgay.Month, 1);
                        DateTime ngayKhaiBao = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                        if (DateTime.Compare(ngayKhaiBao, ngayDauThang) < 0)
                        {
                            frmMessage frmMessage = new frmMessage("0247", "3", "1", "Thông báo");
                            frmMessage.ShowDialog();
                            mskDenNgay.Focus();
                            ret = false;
                            return ret;
                        }
                    }
                    #endregion
                }

                // Reached with ret still true from the last successful parse, or with its initial
                // true when the panels are hidden.
                return ret;
            }
            catch (Exception ex)
            {
                // The exception is logged without any message to the user, and false is returned.
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Validates the from-month and to-month pair in MM/yyyy form. It runs only when both
        /// panels are visible, chkTuQuyDenQuy is unchecked and menuID is not 99, H6 or Q4;
        /// otherwise it returns true.
        /// </summary>
        private bool CheckTuThangDenThang()
        {
            bool ret = true;

            try
            {
                if (pnTuThang.Visible && pnDenThang.Visible && !chkTuQuyDenQuy.Checked && menuID != "99" && menuID!="H6" && menuID!="Q4")
                {
                    #region Kiem tra kieu cac gia tri
                    // Each month becomes a date on day 1, so 03/2024 is read as 01/03/2024.
                    DateTime tuThang = HTKKFormater.ConvertToDateTime("01/" + mskTuThang.Text, out ret);
                    frmMessage messageBox;
                    if (!ret)
                    {
                        messageBox = new frmMessage("0018", "3", "1", "Thông báo");
                        messageBox.ShowDialog();
                        mskTuThang.Focus();
                        return ret;
                    }
                    DateTime denThang = HTKKFormater.ConvertToDateTime("01/" + mskDenThang.Text, out ret);
                    if (!ret)
                    {
                        messageBox = new frmMessage("0018", "3", "1", "Thông báo");
                        messageBox.ShowDialog();
                        mskDenThang.Focus();
                        return ret;
                    }
                    #endregion

                    #region Tu thang phai <= Den thang
                    if (tuThang > denThang)
                    {
                        messageBox = new frmMessage("0097", "3", "1", "Thông báo");
                        messageBox.ShowDialog();
                        mskDenThang.Focus();
                        ret = false;
                        return ret;
                    }
                    #endregion

                    #region Kiem tra khai theo phu luc to khai 17, 17a
                    // Menu 44 first checks that the from text contains the year of mskYear as a
                    // substring. It then counts months inclusively: 01/2024 to 03/2025 gives (2025
                    // - 2024) * 12 + 3 - 1 + 1 = 15 and passes, while 04/2025 gives 16 and is
                    // refused.
                    if (menuID == "44")
                    {
                        //1. Kiểm tra thời gian nhập thì tháng bắt đầu là tháng của Năm kê khai
                        string sTuGiaiDoan = mskTuThang.Text;
                        string sDenGiaiDoan = mskDenThang.Text;
                        string sYear = mskYear.Text;

                        if(!sTuGiaiDoan.Contains(sYear))
                        {
                            messageBox = new frmMessage("0336", "3", "1", "Thông báo");
                            messageBox.ShowDialog();
                            mskTuThang.Focus();
                            return false;
                        }

                        //2. Thời hạn giai đoạn báo cáo không vượt quá 15 tháng
                        int numberMonth = ((ConvertHelpers.ConvertToDateTime(sDenGiaiDoan, "MM/yyyy").Year - ConvertHelpers.ConvertToDateTime(sTuGiaiDoan, "MM/yyyy").Year) * 12) +
                                          ConvertHelpers.ConvertToDateTime(sDenGiaiDoan, "MM/yyyy").Month -
                                          ConvertHelpers.ConvertToDateTime(sTuGiaiDoan, "MM/yyyy").Month + 1;
                        if (numberMonth > 15)
                        {
                            messageBox = new frmMessage("0335", "3", "1", "Thông báo");
                            messageBox.ShowDialog();
                            mskDenThang.Focus();
                            return false;
                        }
                    }
                    #endregion

                    #region Kiem tra tu thang den thang
                    // Contains is a substring test on the comma-joined text, so menuID matches
                    // when its characters appear anywhere in it. These menus allow at most 12
                    // months and require the from-year to equal mskYear exactly.
                    if ("52,57,95,39,33,37,29".Contains(menuID))
                    {
                        //Kiem tra khi tre hon 12 thang thi ko hop le
                        if (DateUtils.GetSoThang(mskTuThang.Text.Replace("/", ""), mskDenThang.Text.Replace("/", "")) + 1 > 12)
                        {
                            messageBox = new frmMessage("0339", "3", "1", "Thông báo");
                            messageBox.ShowDialog();
                            mskDenThang.Focus();
                            ret = false;
                            return ret;
                        }
                        // A from text without exactly one '/' skips the year comparison.
                        string[] tuThangArr = mskTuThang.Text.Split('/');
                        if (tuThangArr.Length == 2)
                        {
                            if (!tuThangArr[1].Equals(mskYear.Text))
                            {
                                messageBox = new frmMessage("0336", "3", "1", "Thông báo");
                                messageBox.ShowDialog();
                                mskTuThang.Focus();
                                ret = false;
                                return ret;
                            }
                        }
                        // Menu 33 also requires the year of the parsed to-month to equal the
                        // mskYear text.
                        if (menuID == "33")
                        {
                            if (!denThang.Year.ToString().Equals(mskYear.Text))
                            {
                                messageBox = new frmMessage("0435", "3", "1", "Thông báo");
                                messageBox.ShowDialog();
                                mskTuThang.Focus();
                                ret = false;
                                return ret;
                            }
                        }
                    }
                    else
                    {
                        if (mskTuThang.Visible && mskDenThang.Visible)
                        {
                            // Menu 35 requires the whole month range to fall inside the quarter
                            // given by cbbQuy and mskYear.
                            if (menuID.Equals("35"))
                            {
                                #region Tu thang - den thang phai bao gom trong quy
                                DateTime ngayDauQuy = GeneralFunctions.GetNgayDauQuy(ConvertHelpers.ConvertToInt(cbbQuy.Text, 0), ConvertHelpers.ConvertToInt(mskYear.Text, 0), 1, 1);
                                DateTime ngayCuoiQuy = GeneralFunctions.GetNgayCuoiQuy(ConvertHelpers.ConvertToInt(cbbQuy.Text, 0), ConvertHelpers.ConvertToInt(mskYear.Text, 0), 1, 1);
                                DateTime newTuThang = ConvertHelpers.ConvertToDateTime("01/" + mskTuThang.Text, "dd/MM/yyyy");
                                DateTime newDenThang = ConvertHelpers.ConvertToDateTime("01/" + mskDenThang.Text, "dd/MM/yyyy");
                                // The to-month is stretched to its last day so it can be compared
                                // with the quarter's last day: 03/2024 becomes 31/03/2024.
                                newDenThang = newDenThang.AddMonths(1);
                                newDenThang = newDenThang.AddDays(-1);
                                if (DateTime.Compare(newTuThang, ngayDauQuy) < 0 || DateTime.Compare(newDenThang, ngayCuoiQuy) > 0)
                                {
                                    messageBox = new frmMessage("0365", "3", "1", "Thông báo");
                                    messageBox.ShowDialog();
                                    mskDenThang.Focus();
                                    ret = false;
                                    return ret;
                                }
                                #endregion

                            }
                            else
                            {
                                // The remaining menus, except A4, allow at most 15 months, counted
                                // as GetSoThang plus one on the MMyyyy texts with slashes removed.
                                if (menuID != "A4" &&  menuID != "99" && menuID != "H6" && menuID != "Q4")
                                {
                                    //Kiem tra khi tre hon 15 thang thi ko hop le
                                    if (DateUtils.GetSoThang(mskTuThang.Text.Replace("/", ""), mskDenThang.Text.Replace("/", "")) + 1 > 15)
                                    {
                                        messageBox = new frmMessage("0335", "3", "1", "Thông báo");
                                        messageBox.ShowDialog();
                                        mskDenThang.Focus();
                                        ret = false;
                                        return ret;
                                    }

                                    string[] tuThangArr = mskTuThang.Text.Split('/');
                                    if (tuThangArr.Length == 2)
                                    {
                                        // The year match is enforced only when ConvertToInt
                                        // returns a value above zero for mskYear.
                                        if (ConvertHelpers.ConvertToInt(mskYear.Text, 0) > 0)
                                            if (!tuThangArr[1].Equals(mskYear.Text))
                                            {
                                                messageBox = new frmMessage("0336", "3", "1", "Thông báo");
                                                messageBox.ShowDialog();
                                                mskTuThang.Focus();
                                                ret = false;
                                                return ret;
                                            }
                                    }
                                }
                            }                            
                        }
                    }
                    #endregion

                    #region Tu thang, Den thang phai nho hon hoac bang thang hien tai
                    // Both dates are the first day of their month, so the current month passes
                    // against DateTime.Today and only a later month is refused.
                    if (tuThang > DateTime.Today)
                    {
                        messageBox = new frmMessage("0470", "3", "1", "Thông báo");
                        messageBox.ShowDialog();
                        mskTuThang.Focus();
                        ret = false;
                        return ret;
                    }

                    if (denThang > DateTime.Today)
                    {
                        // Menus 28, G5 and G7 may have a to-month after today.
                        if (menuID != "28" && menuID!= "G5" && menuID != "G7")
                        {
                            messageBox = new frmMessage("0471", "3", "1", "Thông báo");
                            messageBox.ShowDialog();
                            mskDenThang.Focus();
                            ret = false; return ret;
                        }
                    }
                    #endregion
                    return ret;
                }
                // Reached when the condition at the top is not met, so a hidden or skipped pair
                // counts as valid.
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                // The catch returns ret as it stood when the exception occurred, which can still
                // be true.
                return ret;
            }
        }

        /// <summary>
        /// Validates the day, month and year boxes, returning true without reading them when none
        /// of pnNgay, pnThang and pnNam is visible.
        /// </summary>
        private bool CheckNgayThangNam()
        {
            bool ret = true;
            try
            {
                DateTime tmp;
                string day = "01";
                string month = "01";
                if (!pnNgay.Visible & !pnThang.Visible & !pnNam.Visible) return true;
                // The year is tested first: a value below 2000 is refused, and the month check in
                // the else branch runs only after that.
                if (ConvertHelpers.ConvertToInt(mskYear.Text, 0) < 2000)
                {
                    frmMessage messageBox = new frmMessage("0067", "3", "3","Thông báo");
                    messageBox.ShowDialog();
                    mskYear.Focus();
                    return false;
                }
                else
                {
                    // An empty or hidden month box skips the IsMonth test.
                    if (mskMonth.Text.Trim().Length > 0 && mskMonth.Visible)
                    {
                        if (!HTKKFormater.IsMonth(mskMonth.Text))
                        {
                            frmMessage messageBox = new frmMessage("0062", "3", "3", "Thông báo");
                            messageBox.ShowDialog();
                            mskMonth.Focus();
                            return false;
                        }
                    }
                }

                // An empty or hidden year box skips the IsYear test.
                if (mskYear.Text.Trim().Length > 0 && mskYear.Visible)
                {
                    if (!HTKKFormater.IsYear(mskYear.Text))
                    {
                        frmMessage messageBox = new frmMessage("0062", "3", "3", "Thông báo");
                        messageBox.ShowDialog();
                        mskYear.Focus();
                        return false;
                    }
                }

                // Hidden day or month panels fall back to 01. With only the year shown, 2024 is
                // tested as 01/01/2024; with day 30 and month 02 shown, 30/02/2024 fails to parse.
                if (pnNgay.Visible) day = mskDay.Text;
                if (pnThang.Visible) month = mskMonth.Text;
                tmp = HTKKFormater.ConvertToDateTime(day + '/' + month + '/' + mskYear.Text, out ret);
                if (!ret)
                {
                    // On a failed parse, focus goes to mskDay whichever box held the bad value.
                    frmMessage messageBox = new frmMessage("0071", "3", "1","Thông báo");
                    messageBox.ShowDialog();
                    mskDay.Focus();
                    return ret;
                }
                return ret;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(MethodInfo.GetCurrentMethod().Name, ex);
                return ret;
            }
        }
    }
}
