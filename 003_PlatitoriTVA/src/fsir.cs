/*
 * Static, stateless helpers for text, numbers and dates. They extract text between markers, center
 * and reverse strings, test validity by attempting a parse, convert dates between text layouts,
 * and measure drawn text width. Some date helpers use the current culture (dtos, StrToDate,
 * IsDateTime), while others fix ro-RO (EsteOkData, DateRoToUs) or the invariant culture (stod).
 */
using System;
using System.Linq;
using System.Windows;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;

namespace PlatitoriTVA {
    public static class fsir {
        /// <summary>
        /// Searches case-insensitively but returns the original casing. Returns "" when the start
        /// marker is missing or the end marker does not follow it, and returns the remainder when
        /// CuvEnd is empty. Example: ("Err (abc): x", "(", "):") finds "(" at 4, starts at 5, finds
        /// "):" at 8 and returns "abc".
        /// </summary>
        public static string BucataSir(string CareSir, string CuvStart, string CuvEnd) {
            CuvStart = CuvStart.ToLower();
            CuvEnd = CuvEnd.ToLower();
            int k1 = -1, k2 = -1;
            k1 = CareSir.ToLower().IndexOf(CuvStart);
            if (k1 == -1) return "";
            k1 = k1 + CuvStart.Length;
            if (string.IsNullOrEmpty(CuvEnd)) {
                return CareSir.Substring(k1);
            }
            k2 = CareSir.ToLower().IndexOf(CuvEnd, k1);
            if (k2 == -1) return "";
            return CareSir.Substring(k1, k2 - k1);
        }
        /// <summary>
        /// Left padding reaches half the free space plus the text length, then right padding fills
        /// to NrCaractere, so an odd leftover goes to the right. Example: "ab", 7, '*' gives
        /// (5/2)+2 = 4, producing "**ab" and then "**ab***".
        /// </summary>
        public static string CentrareText(string TextDeCentrat, int NrCaractere, char ChrUmplere) {
            return TextDeCentrat.PadLeft((NrCaractere - TextDeCentrat.Length) / 2 + TextDeCentrat.Length, ChrUmplere).PadRight(NrCaractere, ChrUmplere);
        }

        /// <summary>
        /// True for null, empty or whitespace-only text.
        /// </summary>
        public static bool vid(string Sir) {
            return (string.IsNullOrEmpty(Sir) || string.IsNullOrWhiteSpace(Sir));
        }
        public static bool IsChar(string Sir) {
            if (string.IsNullOrEmpty(Sir)) return false;
            for (int i = 0; i < Sir.Length; i++) {
                if (!char.IsLetter(Sir[i]) && !char.IsNumber(Sir[i])) return false;
            }
            return true;
        }
        public static bool IsSpace(string Sir) {
            for (int i = 0; i < Sir.Length; i++) {
                if (char.IsWhiteSpace(Sir[i])) return true;
            }
            return false;
        }
        /// <summary>
        /// xIsNumber, IsNumber and IsNumeric accept the same inputs as int under the current
        /// culture. IsNumber detects failure by catching the exception, and the other two use
        /// TryParse.
        /// </summary>
        public static bool xIsNumber(string Sir) {
            int x;
            return (int.TryParse(Sir, out x));
        }
        public static bool IsNumber(string Sir) {
            try {
                int.Parse(Sir);
            } catch (Exception) {
                return false;
            }
            return true;
        }
        public static bool IsNumeric(string Sir) {
            int i;
            return int.TryParse(Sir, out i);
        }
        public static bool IsDuble(string Sir) {
            try {
                double.Parse(Sir);
            } catch (Exception) {
                return false;
            }
            return true;
        }
        public static bool IsDateTime(string Sirdata) {
            try {
                DateTime.Parse(Sirdata);
            } catch (Exception) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads day from positions 0-1, a three-letter English month name from 3-5 and a two-digit
        /// year from 7-8. Years 20-99 get the prefix "19" and 00-19 get "20", so "98" becomes 1998
        /// and "05" becomes 2005. An unrecognised month name leaves the month part empty.
        /// </summary>
        public static string DataChrToData(string datachr) {
            if (datachr.Length < 3) return "01.01.9999";
            string zi = datachr.Substring(0, 2);
            string luna = datachr.Substring(3, 3).ToUpper();
            string an = datachr.Substring(7, 2);
            string an4 = (fsir.Between(int.Parse(an), 20, 99) ? "19" : "20") + an;
            string lns = "";
            switch (luna) {
                case "JAN": lns = "01"; break;
                case "FEB": lns = "02"; break;
                case "MAR": lns = "03"; break;
                case "APR": lns = "04"; break;
                case "MAY": lns = "05"; break;
                case "JUN": lns = "06"; break;
                case "JUL": lns = "07"; break;
                case "AUG": lns = "08"; break;
                case "SEP": lns = "09"; break;
                case "OCT": lns = "10"; break;
                case "NOV": lns = "11"; break;
                case "DEC": lns = "12"; break;
            }
            return zi + "." + lns + "." + an4;
        }

        /// <summary>
        /// Counts non-overlapping matches because the search resumes after each match, so "aaaa"
        /// contains "aa" twice.
        /// </summary>
        public static int Occurs(string TextDeCautat, string CautGrupCar) {
            int k = 0, poz = 0;
            while ((poz = TextDeCautat.IndexOf(CautGrupCar, poz)) != -1) {
                poz += CautGrupCar.Length;
                k++;
            }
            return k;
        }
        public static int PozChar(string Sir, char car) {
            for (int i = 0; i < Sir.Length; i++) {
                if (car == Sir[i]) return i;
            }
            return -1;
        }

        public static DateTime StrToDate(string Sir) {
            return DateTime.ParseExact(Sir, "d", null);
        }
        /// <summary>
        /// Takes yyyyMMdd text, inserts slashes to get yyyy/MM/dd, reverses the parts into
        /// dd/MM/yyyy, and parses that with the invariant culture, whose separator is a literal
        /// slash. Blank input gives DateTime's default value.
        /// </summary>
        public static DateTime stod(string DataPrimita) {
            string DateFormat = @"dd/MM/yyyy";
            if (vid(DataPrimita)) return new DateTime();
            DataPrimita = DataPrimita.Trim().Insert(4, "/").Insert(7, "/");
            string[] wordsr = DataPrimita.Split('/'); Array.Reverse(wordsr);
            string dd = wordsr[0] + "/" + wordsr[1] + "/" + wordsr[2];
            return DateTime.ParseExact(dd, DateFormat, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Splits the current culture's short date on "/" or "." and reverses the parts. The result
        /// is yyyyMMdd when that pattern is day, month, year (for example dd.MM.yyyy), which
        /// matches what stod reads.
        /// </summary>
        public static string dtos(DateTime DataPrimita) {            
            string data = DataPrimita.ToShortDateString();
            string[] wordsr = data.Split(data.Contains('/') ? '/' : '.'); Array.Reverse(wordsr);
            return wordsr[0] + wordsr[1] + wordsr[2];
        }
        public static string DateToStr(DateTime Data) {
            return Data.ToString();
        }
        /// <summary>
        /// Masked empty dates containing "/  /" or ".  ." set datatara to "NULL" and return "". A
        /// valid date is rewritten in place as yyyy-MM-dd (dataRo) or MM/dd/yyyy, where "/" is the
        /// current culture's date separator. An invalid date returns the EsteOkData message, also
        /// stored in meserr, and leaves datatara unchanged.
        /// </summary>
        public static string DateRoToUs(ref string datatara, bool dataRo, ref string meserr) {
            if (datatara.Trim().Contains("/  /") || datatara.Trim().Contains(".  .")) {
                datatara = "NULL"; return "";
            }
            meserr = EsteOkData(datatara);
            if (!fsir.vid(meserr)) return meserr;
            string Formato = "yyyy-MM-dd"; if (!dataRo) Formato = "MM/dd/yyyy";
            DateTime dtDate = DateTime.ParseExact(datatara, "dd/MM/yyyy", new CultureInfo("ro-RO"));
            datatara = dtDate.ToString(Formato);
            return "";
        }
        /// <summary>
        /// Returns "" when valid, so callers test the result with vid. In the pattern, "/" stands
        /// for the ro-RO date separator rather than a literal slash.
        /// </summary>
        public static string EsteOkData(string StringData) {// "dd/MM/yyyy"
            DateTime DateValue;
            return DateTime.TryParseExact(StringData, "dd/MM/yyyy", new CultureInfo("ro-RO"), DateTimeStyles.None, out DateValue) ? "" : "Dată incorectă!";
        }

        /// <summary>
        /// Blank or non-integer input returns 0, the same value as a real "0".
        /// </summary>
        public static int StrToInt(string Sir) {
            int valconv = 0;
            if (!vid(Sir)) {
                if (xIsNumber(Sir)) {
                    valconv = int.Parse(Sir);
                }
            }
            return valconv;
        }
        public static string IntToStr(int Intreg) {
            return Intreg.ToString();
        }

        public static double StrToFloat(string Sir) {
            double valconv = 0;
            try { valconv = Convert.ToDouble(Sir); } catch (Exception) { return valconv; }

            return valconv;
        }
        public static string FloatToStr(float Real) {
            return Real.ToString();
        }

        public static string Replicate(string SirA, int Nr) {
            string Sir = "";
            for (int i = 0; i < Nr; i++) {
                Sir = Sir + SirA;
            }
            return Sir;
        }

        public static string StrTran(string SirA, char chrA, char chrB) {
            string sirnou = "";
            for (int i = 0; i < SirA.Length; i++) {
                if (SirA[i] == chrA) sirnou += chrB.ToString(); else sirnou += SirA[i].ToString();
            }
            return sirnou;
        }

        /// <summary>
        /// Extension method that is inclusive by default: 20.Between(20, 99) is true and
        /// 20.Between(20, 99, false) is false.
        /// </summary>
        public static Boolean Between(this int num, int min, int max, bool inclusive = true) {
            return inclusive
              ? min <= num && num <= max
              : min < num && num < max;
        }
        public static Boolean BetweenD(this double num, double min, double max, bool inclusive = true) {
            return inclusive
              ? min <= num && num <= max
              : min < num && num < max;
        }

        public static string Inversat(string Sir) {
            string sirl = "";
            for (int i = Sir.Length - 1; i >= 0; i--) {
                sirl = sirl + Sir[i].ToString();
            }
            return sirl;
        }

        /// <summary>
        /// Matches exact, case-sensitive items with no trimming, so "b" is found in "a,b" but not
        /// in "a, b".
        /// </summary>
        public static bool inlist(string SirCautat, string ListaDeCautare) {// v1,v2,v3
            string[] tokens = ListaDeCautare.Split(new[] { ',' });
            foreach (string subs in tokens) {
                if (SirCautat == subs) {
                    return true;
                }
            }
            return false;
        }

        public static string ReadCimp(string Cimp, string Valori) {
            return "";
        }

        public static String Virgula(string expresie, string caracter) {
            if (!fsir.vid(expresie)) return caracter;
            return "";
        }

        /// <summary>
        /// Reverses the trimmed text, so " ab " becomes "ba"; Inversat reverses without trimming.
        /// </summary>
        public static string InversareChr(string CEEXPR) {
            int LenEXPR = CEEXPR.Trim().Length;
            string sirinv = "";
            for (int i = 1; i <= LenEXPR; i++) {
                sirinv = sirinv + CEEXPR.Trim().Substring(LenEXPR - i, 1);
            }
            return sirinv;
        }

        /// <summary>
        /// Begins with MeasureString's width t, then draws the text followed by a "|" so it ends
        /// near the right edge of a 32x1 bitmap, shifted up half a font height. Scanning columns
        /// from the right, it decrements t once per column, including the first non-white one, and
        /// returns the adjusted width.
        /// </summary>
        public static int MasorLungimeSir(Graphics graphics, string text, Font font) {
            using Bitmap bmp = new Bitmap(32, 1, graphics);
            SizeF textSize = graphics.MeasureString(text, font);
            using Graphics gb = Graphics.FromImage(bmp);
            int t = (int)textSize.Width;
            if (gb != null) {
                gb.Clear(Color.White);
                gb.DrawString(text + "|", font, Brushes.Black, 32 - t, -font.Height / 2);
                for (int i = 31; i >= 0; i--) {
                    t--;
                    if (bmp.GetPixel(i, 0).R != 255) break;
                }
            }
            return t;
        }

        public static Size MasorLungimeTxt(string text, Font font) {
            return TextRenderer.MeasureText(text, font);
        }

        /// <summary>
        /// True only when MailAddress accepts the input and its Address equals the whole input, so
        /// input with a display name around the address is rejected.
        /// </summary>
        public static bool EmailValabil(string inputEmail) {
            try {
                var addr = new System.Net.Mail.MailAddress(inputEmail);
                return addr.Address == inputEmail;                
            }
            catch {return false;}            
        }
    }
}
