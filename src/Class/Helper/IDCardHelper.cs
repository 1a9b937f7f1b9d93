/*
 * Validates an 18-character resident identity number by its format, check character and birth
 * date. On success it extracts the six-digit division code, the birth date and the gender into an
 * IDCardInfo. Any failed step returns an IDCardInfo with IsVerify false and the other fields null.
 */
using System.Globalization;

namespace sysaRen.Mobile.Class.Helper
{
    /// <summary>
    /// 身份证帮助类
    /// </summary>
    public static class IDCardHelper
    {
        public static bool IsIDNumber(this string idNumber)
        {
            return GetIDCardInfo(idNumber).IsVerify;
        }
        public static IDCardInfo GetIDCardInfo(this string idNumber)
        {
            IDCardInfo info = new IDCardInfo();
            //检验身份证号的长度。
            if (string.IsNullOrEmpty(idNumber) || idNumber.Length != 18)
            {
                return info;
            }
            // The pattern only limits the day digits to 00–31, so impossible dates such as
            // February 30 pass here and are rejected by the TryParseExact check below.
            if (!VerifyHelper.IsVerify(idNumber, @"^(1[1-5]|2[1-3]|[3-6]\d|71|81|82)\d{4}(19|20)\d{2}(0[1-9]|1[0-2])([0-2]\d|3[01])\d{3}[0-9Xx]$"))
            {
                return info;
            }
            if (GetValidateCode(idNumber) != char.ToUpperInvariant(char.Parse(idNumber.Substring(17, 1))))
            {
                return info;
            }
            string divisionCode = idNumber.Substring(0, 6);
            if (!DateTime.TryParseExact(idNumber.Substring(6, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            {
                return info;
            }
            DateTime dateOfBirth = new DateTime(int.Parse(idNumber.Substring(6, 4)), int.Parse(idNumber.Substring(10, 2)), int.Parse(idNumber.Substring(12, 2)));
            // Digits 15–17 form a sequence number; odd maps to gender 1 and even to 2, so 123
            // gives 1 and 124 gives 2.
            int gender = int.Parse(idNumber.Substring(14, 3)) % 2 == 1 ? 1 : 2;
            // Birth dates later than now or earlier than 1949-10-01 are rejected.
            if (dateOfBirth > DateTime.Now || dateOfBirth < DateTime.Parse("1949/10/1"))
            {
                return info;
            }
            info.DivisionCode = divisionCode;
            info.DateOfBirth = dateOfBirth;
            info.Gender = gender;
            info.IsVerify = true;
            return info;
        }
        private static char GetValidateCode(string idNumber)
        {
            idNumber = idNumber.Substring(0, 17);
            int[] weight = new int[] { 7, 9, 10, 5, 8, 4, 2, 1, 6, 3, 7, 9, 10, 5, 8, 4, 2 };
            char[] validate = new char[] { '1', '0', 'X', '9', '8', '7', '6', '5', '4', '3', '2' };
            int sum = 0;
            for (int i = 0; i < idNumber.Length; i++)
            {
                sum += int.Parse(idNumber.Substring(i, 1)) * weight[i];
            }
            // Each of the first 17 digits is multiplied by its weight, and the sum modulo 11 picks
            // the expected last character; a sum of 189 gives 189 % 11 = 2, which selects 'X'.
            return validate[sum % 11];
        }
        public class IDCardInfo
        {
            public bool IsVerify { get; set; }
            public string? DivisionCode { get; set; }
            public int? Gender { get; set; }
            public DateTime? DateOfBirth { get; set; }
        }
    }
}
