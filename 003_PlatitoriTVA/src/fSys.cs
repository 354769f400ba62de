/*
 * Compares the current culture with ro-RO and with fixed short date, short time, decimal, group
 * and list separator values. If they differ, writes those values under the current user's
 * International registry key. SetariRegionale runs TestSetari before and after the write. When the
 * second check still finds a mismatch, it calls mbx.Afirm and returns false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using System.Threading;
using System.Globalization;

namespace PlatitoriTVA {
    public class fsys {
        /// <summary>
        /// Rebuilt by each TestSetari call, with one line appended per mismatched setting.
        /// </summary>
        private static StringBuilder eroriSetariRegionale = new StringBuilder();
        public static bool SetariRegionale() {
            if (!TestSetari()) {
                //Windows 7 https://msdn.microsoft.com/en-us/library/windows/desktop/dd374073(v=vs.85).aspx
                string pathreg = @"HKEY_CURRENT_USER\Control Panel\International";

                Registry.SetValue(pathreg, "LocaleName", "ro-RO");
                Registry.SetValue(pathreg, "sCountry", "Romania");
                Registry.SetValue(pathreg, "sShortDate", "dd.MM.yyyy");
                Registry.SetValue(pathreg, "sShortTime", "HH:mm");
                Registry.SetValue(pathreg, "sDecimal", ".");
                Registry.SetValue(pathreg, "sThousand", ",");
                Registry.SetValue(pathreg, "sList", ",");
            }
            // The body returns at once, so this loop runs at most once and acts as an if.
            while (!TestSetari()) {
                mbx.Afirm("Programul repornește automat pt. setări regionale noi!");
                return false;
            }
            return true;
        }

        private static bool TestSetari() {
            string CurentCulture = Thread.CurrentThread.CurrentCulture.ToString();
            string ListSeparator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            string ShortDatePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            string ShortTimePattern = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
            string NumberDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            string NumberGroupSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;

            eroriSetariRegionale = new StringBuilder();

            if (CurentCulture != "ro-RO") eroriSetariRegionale.AppendLine("Trebuie setată 'Romania' !");
            if (ShortDatePattern != "dd.MM.yyyy") eroriSetariRegionale.AppendLine("Format data = 'dd.MM.yyyy' !");
            if (ShortTimePattern != "HH:mm") eroriSetariRegionale.AppendLine("Format ora = 'HH:mm' !");
            if (NumberDecimalSeparator != ".") eroriSetariRegionale.AppendLine("Decimal separator = '.' (punctul)!");
            if (NumberGroupSeparator != ",") eroriSetariRegionale.AppendLine("Grup separator = ',' (virgula)!");
            if (ListSeparator != ",") eroriSetariRegionale.AppendLine("List separator = ',' (virgula)!");
            // True only when no check appended a line; for example, a "," decimal separator adds
            // one line and gives false.
            return (eroriSetariRegionale.Length > 0 ? false : true);
        }

    }
}
