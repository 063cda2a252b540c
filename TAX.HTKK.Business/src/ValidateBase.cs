using System;
using System.Windows.Forms;
using FarPoint.Win.Spread;
using TAX.HTKK.Utilities;
using FarPoint.Win;
using System.Data;
using System.Text.RegularExpressions;
using TAX.HTKK.Utilities.Entity;
using Newtonsoft.Json;
using TAX.HTKK.Utilities.Core;
using System.Linq;
using System.Collections.Generic;

namespace TAX.HTKK.Business
{
    public class ValidateBase
    {
        // Levels of a sheet's check, as the program colours its tab: pink, yellow, white.
        public const int LEVEL_ERROR = 2;
        public const int LEVEL_WARNING = 1;
        public const int LEVEL_SUCCESS = 0;

        #region Method
        /// <summary>
        /// Đánh giá chuỗi biểu thức toán học
        /// </summary>
        /// <param name="expression">Chuỗi biểu thức toán học</param>
        /// <returns>Kết quả của phép toán</returns>
        private static double Evaluate(string expression)
        {
            try
            {
                DataTable table = new DataTable();
                // The string-typed expression column makes DataTable compute the formula, so range
                // can be arithmetic over numbers such as "100+200*2". The result is read back as
                // text and parsed with the current culture.
                table.Columns.Add("expression", typeof(string), expression);
                DataRow row = table.NewRow();
                table.Rows.Add(row);
                return double.Parse((string)row["expression"]);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // Any failure, including a malformed formula, yields -1, so callers cannot tell a
                // failed evaluation from a formula that really evaluates to -1.
                return -1;
            }
        }

        /// <summary>
        /// Kiểm tra giá trị có bằng giá trị gốc ban đầu
        /// </summary>
        /// <param name="strValidate">Giá trị kiểm tra</param>
        /// <param name="range">Giá trị gốc</param>
        /// <returns>true: giá trị bằng nhau, false: giá trị không bằng nhau</returns>
        public static bool ValidateFormula(string strValidate, string range)
        {
            try
            {
                // range is treated as a formula, not a literal. "1000-250" is evaluated to 750
                // before strValidate is compared against it.
                double result = ValidateBase.Evaluate(range);
                if (double.Parse(strValidate) == result)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        /// <summary>
        /// Kiểm tra giá trị có nhỏ hơn giá trị gốc ban đầu
        /// </summary>
        /// <param name="strValidate">Giá trị kiểm tra</param>
        /// <param name="range">Giá trị gốc</param>
        /// <returns>true: giá trị nhỏ hơn hoặc bằng, false: giá trị không nhỏ hơn hoặc bằng</returns>
        public static bool NhoHonHoacBangCellLocation(string strValidate, string range)
        {
            try
            {
                // range is evaluated as a formula here too. With range "500+500" the check passes
                // for any strValidate up to 1000.
                double result = ValidateBase.Evaluate(range);
                if (double.Parse(strValidate) <= result)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        /// <summary>
        /// Kiểm tra xâu có phải dạng email
        /// </summary>
        /// <param name="strValidate">Giá trị kiểm tra</param>
        /// <returns>true: Email, false: Không phải email</returns>
        public static bool ValidateEmail(string strValidate, string range)
        {
            try
            {
                // Accepts one address or a comma-separated list, with non-word characters allowed
                // around each comma and at both ends. The top-level domain must be 2 to 4 letters.
                // The range argument is not read.
                Regex rExpr = new Regex(@"^[\W]*([\w+\-.%]+@[\w\-.]+\.[A-Za-z]{2,4}[\W]*,{1}[\W]*)*([\w+\-.%]+@[\w\-.]+\.[A-Za-z]{2,4})[\W]*$");
                return rExpr.IsMatch(strValidate);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        /// <summary>
        /// Kiểm tra xâu có phải là số nguyên
        /// </summary>
        /// <param name="strValidate">Giá trị kiểm tra</param>
        /// <returns>true: Số nguyên, false: Không phải số nguyên</returns>
        public static bool ValidateInt(string strValidate)
        {
            try
            {
                // The whole string must consist of digits, so "1abc" and "" fail.
                Regex rExpr = new Regex(@"^[0-9]+$");
                return rExpr.IsMatch(strValidate);
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        /// <summary>
        /// Kiểm tra xâu có phải là số thực
        /// </summary>
        /// <param name="strValidate">Giá trị kiểm tra</param>
        /// <returns>true: Số thực, false: Không phải là số thực</returns>
        public static bool ValidateDouble(string strValidate)
        {
            try
            {
                // Four accepted shapes: a number with thousands commas ("-1,234.5"), the same in
                // parentheses ("(1,234.5)"), a plain number ("-1234.5"), and a plain number in
                // parentheses ("(1234.5)"). Exponents and leading "+" are rejected.
                Regex rExpr = new Regex(@"^-?[0-9]{1,3}(,[0-9]{3})*(\.[0-9]+)?$|^\([0-9]{1,3}(,[0-9]{3})*(\.[0-9]+)?\)$|^-?[0-9]+(\.[0-9]+)?$|^\([0-9]+(\.[0-9]+)?\)$");
                bool x = rExpr.IsMatch(strValidate);
                return x;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        /// <summary>
        /// Kiểm tra Số nguyên với khoảng giá trị
        /// </summary>
        /// <param name="strValidate">Giá trị kiểm tra</param>
        /// <param name="range">Khoản giá trị (Giá trị min,giá trị max) VD: 100,200</param>
        /// <returns>true: Thuộc khoản giá trị, false: Không thuộc khoản giá trị</returns>
        public static bool ValidateNumberBetween(string strValidate, string range)
        {
            try
            {
                bool isSuccess = false;
                if (!ValidateBase.ValidateDouble(strValidate))
                    isSuccess = false;
                else
                {
                    // range must be "min,max", with both bounds inclusive. A range with no comma
                    // makes collectRange[1] throw, which is caught and reported as false.
                    string[] collectRange = range.Split(',');
                    double from = double.Parse(collectRange[0]);
                    double to = double.Parse(collectRange[1]);
                    // Parentheses and thousands commas pass ValidateDouble but depend on
                    // double.Parse's culture rules here. Any parse exception ends in false.
                    double value = double.Parse(strValidate);
                    if (value >= from && value <= to) isSuccess = true;
                }
                return isSuccess;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        /// <summary>
        /// Kiểm tra xâu có lớn hơn số ký tự cho phép
        /// </summary>
        /// <param name="strValidate">Giá trị kiểm tra</param>
        /// <param name="strDoDai">Số ký tự cho phép của xâu</param>
        /// <returns>true: Xâu nhỏ hơn hoặc bằng số lượng ký tự cho phép, false: Xâu lớn hơn số lượng ký tự cho phép</returns>
        public static bool ValidateMaxLen(string strValidate, string strDoDai)
        {
            try
            {
                // Length counts UTF-16 chars. A non-numeric strDoDai or a null strValidate is
                // caught and returns false.
                if (strValidate.Length <= Int32.Parse(strDoDai)) return true;
                return false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        public static bool ValidateMaSoThue(string strValidate, string range)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        public static bool ValidateCMTND(string strValidate, string range)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        /// <summary>
        /// Giá trị bằng nhau
        /// </summary>
        /// <param name="strValidate">Giá trị kiểm tra</param>
        /// <param name="range">Giá trị gốc</param>
        /// <returns>true: Giá trị bằng nhau, false: Giá trị không bằng nhau</returns>
        public static bool ValidateBangNhau(string strValidate, string range)
        {
            try
            {
                // Both sides are parsed as plain numbers, not formulas. A value that fails to
                // parse on either side returns false rather than throwing.
                if (double.Parse(strValidate) == double.Parse(range))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        public static bool ValidateLonHon(string strValidate, string range)
        {
            try
            {
                if (double.Parse(strValidate) > double.Parse(range))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        public static bool ValidateNhoHon(string strValidate, string range)
        {
            try
            {
                if (double.Parse(strValidate) < double.Parse(range))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        public static bool ValidateNhoHonHoacBang(string strValidate, string range)
        {
            try
            {
                if (double.Parse(strValidate) <= double.Parse(range))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        public static bool ValidateMinValue(string strValidate, string range)
        {
            try
            {
                // The bound is inclusive, so a value equal to range passes.
                if (double.Parse(strValidate) >= double.Parse(range))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        /// <summary>
        /// Kiểm tra định dạng ngày tháng
        /// </summary>
        /// <param name="strValidate"></param>
        /// <param name="format">dd/MM/yyyy</param>
        /// <returns></returns>
        public static bool ValidateFullDate(string strValidate, string format)
        {
            try
            {
                // The whole string must match format exactly under the invariant culture. For
                // "dd/MM/yyyy", "1/2/2020" is rejected because each part needs two digits.
                DateTime date = DateTime.ParseExact(strValidate, format, System.Globalization.CultureInfo.InvariantCulture);

                // Dates earlier than 1 January 1900 are rejected even when they parse.
                if (DateTime.Compare(date, new DateTime(1900, 1, 1)) < 0)
                    return false;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Kiểm tra xâu trùng
        /// </summary>
        /// <param name="listCheckDuplicate">Danh sách cần kiểm tra</param>
        /// <returns>Danh sách các phần tử bị trùng</returns>
        public static List<ReturnMessageInfo> ValidateDuplicate(List<ReturnMessageInfo> listCheckDuplicate)
        {
            try
            {
                //check bao nhieu code trung nhau => tra ve list
                Dictionary<string, ReturnMessageInfo> dic = new Dictionary<string, ReturnMessageInfo>();
                List<ReturnMessageInfo> ret = new List<ReturnMessageInfo>();
                // Every repeat is reported, and the first occurrence is added once, right after
                // the first repeat. For keys A, B, A, A the result is A(2nd), A(1st), A(3rd). A
                // list without repeats gives an empty list.
                foreach (ReturnMessageInfo item in listCheckDuplicate)
                {
                    if (!dic.ContainsKey(item.ValueCellIndex))
                    {
                        dic.Add(item.ValueCellIndex, item);
                    }
                    else
                    {
                        ret.Add(item);
                        // Contains uses ReturnMessageInfo's equality. This guard keeps the first
                        // occurrence from being added again on a third or later repeat.
                        if (!ret.Contains(dic[item.ValueCellIndex]))
                        {
                            ret.Add(dic[item.ValueCellIndex]);
                        }
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                // A null list or a null key ends here, so callers receive null rather than an
                // empty list.
                return null;
            }
        }

        /// <summary>
        /// Kiểm tra mã số thuế
        /// </summary>
        /// <param name="strMST">Mã số thuế cần kiểm tra</param>
        /// <returns>true: Mã số thuế hợp lệ, false: Mã số thuế sai</returns>
        public static bool CheckMaSoThue(string strMST)
        {
            try
            {
                bool bIsSuccess = false;
                // Only 10 digits, 13 digits, or 10 digits plus an optional hyphen and 3 digits (14
                // chars) are accepted. Every other length fails before any regex runs.
                if (strMST.Length != 10 && strMST.Length != 14 && strMST.Length != 13)
                {
                    bIsSuccess = false;
                    return bIsSuccess;
                }
                Regex rRexpr;
                if (strMST.Length == 10)
                {
                    rRexpr = new Regex(@"^\d{10}$|^\d{10}$");
                    bIsSuccess = rRexpr.IsMatch(strMST);
                    if (!bIsSuccess) return false;
                }
                else if (strMST.Length == 13)
                {
                    // At length 13, only the second alternative can match, which means 13 digits
                    // with no separator.
                    rRexpr = new Regex(@"^\d{10}$|^\d{10}?\d{3}$");
                    bIsSuccess = rRexpr.IsMatch(strMST);
                    if (!bIsSuccess) return false;
                }
                else
                {
                    // At length 14, the match succeeds only as 10 digits, "-", and 3 digits,
                    // because 14 plain digits do not fit either alternative.
                    rRexpr = new Regex(@"^\d{10}$|^\d{10}-?\d{3}$");
                    bIsSuccess = rRexpr.IsMatch(strMST);
                    if (!bIsSuccess) return false;
                }
                int[] arrInt = new int[strMST.Length];
                // Only the first 10 characters carry the check. The 3-digit suffix and the hyphen
                // are validated only by the regex.
                for (int i = 0; i < 10; i++)
                {
                    arrInt[i] = Convert.ToInt32(strMST.Substring(i, 1));
                }
                // Weighted sum over the first nine digits. For "0100109106": 29·1 + 17·1 + 7·9 +
                // 5·1 = 114, and 114 % 11 = 4.
                int iTong = (31 * arrInt[0]) + (29 * arrInt[1]) + (23 * arrInt[2])
                + (19 * arrInt[3]) + (17 * arrInt[4]) + (13 * arrInt[5])
                + (7 * arrInt[6]) + (5 * arrInt[7]) + (3 * arrInt[8]);

                int iSoDu = iTong % 11;
                // The tenth digit must equal 10 minus the remainder. In the example, 10 − 4 = 6
                // matches the last digit 6, so the code is accepted.
                if (arrInt[9] == (10 - iSoDu)) bIsSuccess = true;
                else bIsSuccess = false;
                return bIsSuccess;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }

        }

        public static bool CheckMaSoThue5So(string strMST)
        {
            // Requires exactly five decimal digits with no checksum. Evaluation short-circuits on
            // the digit check first, and a null strMST throws because this method has no catch.
            if (CheckStringIsNumber(strMST) && strMST.Length == 5)
                return true;
            else return false;
        }

        public static bool CheckStringIsNumber(string text)
        {
            // char.IsDigit accepts any Unicode decimal digit, not only 0 to 9, and an empty string
            // returns true.
            return text.All(char.IsDigit);
        }

        public static bool CheckMaSoThueCCCD(string strMST)
        {
            try
            {
                bool bIsSuccess = false;
                // Same rules as CheckMaSoThue, with one extra allowed length of 12.
                if (strMST.Length != 10 && strMST.Length != 14 && strMST.Length != 13 && strMST.Length != 12)
                {
                    bIsSuccess = false;
                    return bIsSuccess;
                }
                Regex rRexpr;
                // A 12-character value needs only to be all ASCII digits. It returns here without
                // the weighted check-digit test applied to the 10-digit forms.
                if (strMST.Length == 12)
                {
                    bIsSuccess = true;
                    rRexpr = new Regex(@"^\d{12}$|^\d{12}$");
                    bIsSuccess = rRexpr.IsMatch(strMST);
                    return bIsSuccess;

                }
                if (strMST.Length == 10)
                {
                    rRexpr = new Regex(@"^\d{10}$|^\d{10}$");
                    bIsSuccess = rRexpr.IsMatch(strMST);
                    if (!bIsSuccess) return false;
                }
                else if (strMST.Length == 13)
                {
                    rRexpr = new Regex(@"^\d{10}$|^\d{10}?\d{3}$");
                    bIsSuccess = rRexpr.IsMatch(strMST);
                    if (!bIsSuccess) return false;
                }
                else
                {
                    rRexpr = new Regex(@"^\d{10}$|^\d{10}-?\d{3}$");
                    bIsSuccess = rRexpr.IsMatch(strMST);
                    if (!bIsSuccess) return false;
                }
                // From here on this method repeats CheckMaSoThue, so any change to the weights or
                // the check rule has to be made in both places.
                int[] arrInt = new int[strMST.Length];
                for (int i = 0; i < 10; i++)
                {
                    arrInt[i] = Convert.ToInt32(strMST.Substring(i, 1));
                }
                int iTong = (31 * arrInt[0]) + (29 * arrInt[1]) + (23 * arrInt[2])
                + (19 * arrInt[3]) + (17 * arrInt[4]) + (13 * arrInt[5])
                + (7 * arrInt[6]) + (5 * arrInt[7]) + (3 * arrInt[8]);

                int iSoDu = iTong % 11;
                if (arrInt[9] == (10 - iSoDu)) bIsSuccess = true;
                else bIsSuccess = false;
                return bIsSuccess;
            }
            catch (Exception ex)
            {
                HTKKFile.Log(System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }

        }
        #endregion
    }
}
