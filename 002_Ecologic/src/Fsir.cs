/*
 * General string, number and date helpers for the rest of the program; the class is static and
 * keeps no state. The parse checks report success as a bool or as "" instead of throwing. The date
 * helpers convert between day/month/year text, compact year-month-day text and DateTime, some with
 * the current culture and some with fixed ro-RO or invariant settings. Also here are range-check
 * extensions used by the date code, a separator helper for building comma lists, a diacritic
 * remover and two text-width measurements.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace Ecologic {
    public static class Fsir {
        /// <summary>
        /// Markers are searched case-insensitively in a lowercased copy, but the slice is cut from
        /// the original text, so its case is kept. The result is the text after CuvStart up to the
        /// next CuvEnd, or the rest of the text if CuvEnd is blank, or "" when a marker is missing;
        /// ("Err (X1): y", "(", "):") gives "X1".
        /// </summary>
        public static string BucataSir(string CareSir, string CuvStart, string CuvEnd) {
            CuvStart = CuvStart.ToLower();
            CuvEnd = CuvEnd.ToLower();
            int IndStart = CareSir.ToLower().IndexOf(CuvStart);
            if (IndStart == -1) {
                return "";
            }
            IndStart += CuvStart.Length;
            if (Fsir.IsEmpty(CuvEnd)) {
                return CareSir.Substring(IndStart);
            }
            int IndEnd = CareSir.ToLower().IndexOf(CuvEnd, IndStart);
            if (IndEnd == -1) {
                return "";
            }
            return CareSir.Substring(IndStart, IndEnd - IndStart);
        }
        public static bool IsEmpty(string Sir) {
            // True for null, empty or whitespace-only text.
            return string.IsNullOrEmpty(Sir) || string.IsNullOrWhiteSpace(Sir);
        }
        public static bool IsChar(String Sir) {
            if (Sir == null || Sir == "")
                return false;
            for (int i = 0; i < Sir.Length; i++) {
                if (!char.IsLetter(Sir[i]) && !char.IsNumber(Sir[i])) {
                    return false;
                }
            }
            return true;
        }
        public static bool IsSpace(string Sir) {
            for (int i = 0; i < Sir.Length; i++) {
                if (char.IsWhiteSpace(Sir[i])) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// XIsNumber and IsNumber give the same answer for int text in the current culture; one
        /// uses TryParse and the other catches the Parse exception.
        /// </summary>
        public static bool XIsNumber(String Sir) {
            int Peste;
            return Int32.TryParse(Sir, out Peste);
        }
        public static bool IsNumber(string Sir) {
            try {
                int.Parse(Sir);
                return true;
            }
            catch (Exception) {
                return false;
            }
        }
        public static bool IsNumeric(string Sir) {
            decimal Peste;
            return Decimal.TryParse(Sir, out Peste);
        }
        public static bool IsDuble(string Sir) {
            try {
                double.Parse(Sir);
                return true;
            }
            catch (Exception) {
                return false;
            }
        }
        public static bool IsDateTime(string Sirdata) {
            try {
                DateTime.Parse(Sirdata);
                return true;
            }
            catch (Exception) {
                return false;
            }
        }
        /// <summary>
        /// Reads the day at positions 0-1, a month abbreviation at 3-5 and a two-digit year at 7-8;
        /// the characters at 2 and 6 are not checked. Year digits 20 to 99 get the prefix 19 and
        /// all others get 20. An unknown abbreviation leaves the month part empty, and text shorter
        /// than 3 characters returns a fixed fallback value.
        /// </summary>
        public static string DataChrToData(string datachr) {
            if (datachr.Length < 3) {
                return "01.01.9999";
            }
            string zz = datachr.Substring(0, 2);
            string ll = datachr.Substring(3, 3).ToUpper();
            string aa = datachr.Substring(7, 2);
            aa = (int.Parse(aa).Between(20, 99) ? "19" : "20") + aa;
            string Ll = "";
            switch (ll) {
                case "JAN":
                    Ll = "01";
                    break;
                case "FEB":
                    Ll = "02";
                    break;
                case "MAR":
                    Ll = "03";
                    break;
                case "APR":
                    Ll = "04";
                    break;
                case "MAY":
                    Ll = "05";
                    break;
                case "JUN":
                    Ll = "06";
                    break;
                case "JUL":
                    Ll = "07";
                    break;
                case "AUG":
                    Ll = "08";
                    break;
                case "SEP":
                    Ll = "09";
                    break;
                case "OCT":
                    Ll = "10";
                    break;
                case "NOV":
                    Ll = "11";
                    break;
                case "DEC":
                    Ll = "12";
                    break;
            }
            return zz + "." + Ll + "." + aa;
        }
        /// <summary>
        /// Counts non-overlapping matches, because the search resumes after each hit: "aaaa" holds
        /// "aa" twice.
        /// </summary>
        public static int Occurs(string TextDeCautat, string CautGrupCar) {
            int Nr = 0;
            int Index = 0;
            while ((Index = TextDeCautat.IndexOf(CautGrupCar, Index)) != -1) {
                Index += CautGrupCar.Length;
                Nr++;
            }
            return Nr;
        }
        /// <summary>
        /// A miss returns -1.
        /// </summary>
        public static int PozChar(string Sir, Char car) {
            for (int i = 0; i < Sir.Length; i++) {
                if (car == Sir[i])
                    return i;
            }
            return -1;
        }
        public static DateTime StrToDate(string Sir) {
            // "d" is the short date pattern of the current culture, which the null provider
            // selects.
            return DateTime.ParseExact(Sir, "d", null);
        }
        /// <summary>
        /// Inverse of Dtos: takes yyyyMMdd text, inserts slashes at positions 4 and 7 to get
        /// yyyy/MM/dd, then reverses the parts into dd/MM/yyyy for an invariant exact parse. Blank
        /// text gives default(DateTime).
        /// </summary>
        public static DateTime Stod(string DataPrimita) {
            const string DateFormat = "dd/MM/yyyy";
            if (Fsir.IsEmpty(DataPrimita)) {
                return default(DateTime);
            }
            DataPrimita = DataPrimita.Trim().Insert(4, "/").Insert(7, "/");
            var parts = DataPrimita.Split('/');
            Array.Reverse(parts);
            string newDate = parts[0] + "/" + parts[1] + "/" + parts[2];

            return DateTime.ParseExact(newDate, DateFormat, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Splits the current culture's short date on '/' or '.', reverses the parts and joins them
        /// with no separator, so a day.month.year pattern yields yyyyMMdd, the form Stod reads.
        /// </summary>
        public static string Dtos(DateTime DataPrimita) {

            string data = DataPrimita.ToShortDateString();
            var sep = data.Contains('/') ? '/' : '.';
            var parts = data.Split(sep);
            Array.Reverse(parts);
            return parts[0] + parts[1] + parts[2];
        }
        public static string DateToStr(DateTime Data) {
            return Data.ToString();
        }
        public static string DateRoToUs(ref string datatara, bool dataRo, ref string meserr) {
            // A masked date holding only separators and spaces becomes the text NULL and counts as
            // valid.
            if (datatara.Trim().Contains("/  /") || datatara.Trim().Contains(".  .")) {
                datatara = "NULL";
                return "";
            }
            // The same error text is both returned and written to meserr.
            meserr = EsteOkData(datatara);
            if (!Fsir.IsEmpty(meserr)) {
                return meserr;
            }
            string datatip;
            if (!dataRo) { //American
                datatip = "MM/dd/yyyy";
            }
            else {  //RO
                datatip = "yyyy-MM-dd";
            }
            // Whatever dataRo is, the input is always read as day/month/year; only the output
            // pattern changes.
            DateTime dt = DateTime.ParseExact(datatara, "dd/MM/yyyy", new System.Globalization.CultureInfo("ro-RO"));
            datatara = dt.ToString(datatip);
            return "";
        }
        public static string EsteOkData(string StringData) {
            DateTime rez;
            // "" means valid; in a custom pattern the slash stands for the culture's date
            // separator.
            return DateTime.TryParseExact(StringData, "dd/MM/yyyy", new System.Globalization.CultureInfo("ro-RO"), System.Globalization.DateTimeStyles.None, out rez) ? "" : "Dată incorectă!";
        }
        /// <summary>
        /// Null, empty or non-int text gives 0, the same result as the text "0".
        /// </summary>
        public static int Val(string Sir) {
            int a = 0;
            if (!string.IsNullOrEmpty(Sir) && XIsNumber(Sir)) {
                a = int.Parse(Sir);
            }
            return a;
        }
        public static string IntToStr(int Intreg) {
            return Intreg.ToString();
        }
        public static double StrToFloat(string Sir) {
            double bani = 0;
            try {
                bani = Convert.ToDouble(Sir);
            }
            catch (Exception) {
                return bani;
            }
            return bani;
        }
        public static string FloatToStr(float Real) {
            return Real.ToString();
        }
        public static string Replicate(String SirA, int Nr) {
            string Sir = "";
            for (int i = 0; i < Nr; i++) {
                Sir += SirA;
            }
            return Sir;
        }
        public static string StrTran(string SirA, char chrA, char chrB) {
            string Sir = "";
            for (int i = 0; i < SirA.Length; i++) {
                if (SirA[i] == chrA)
                    Sir += chrB.ToString();
                else
                    Sir += SirA[i].ToString();
            }
            return Sir;
        }

        /// <summary>
        /// Inclusive by default: 5.Between(1, 5) is true, and it is false when inclusive is false.
        /// </summary>
        public static bool Between(this int num, int min, int max, bool inclusive = true) {
            return inclusive
                ? min <= num && num <= max
                : min < num && num < max;
        }
        public static bool BetweenD(this double num, double min, double max, bool inclusive = true) {
            return inclusive
                ? min <= num && num <= max
                : min < num && num < max;
        }
        public static string Inversat(string Sir) {
            string SirRev = "";
            for (int i = Sir.Length - 1; i >= 0; i--) {
                SirRev += Sir[i].ToString();
            }
            return SirRev;
        }
        /// <summary>
        /// Exact, case-sensitive match against each untrimmed comma-separated item: "b" is found in
        /// "a,b" but not in "a, b".
        /// </summary>
        public static bool Inlist(string SirCautat, string ListaDeCautare) {
            string[] ListaCuvCheie = ListaDeCautare.Split(',');

            foreach (string CuvAmCautat in ListaCuvCheie) {
                if (SirCautat == CuvAmCautat) {
                    return true;
                }
            }
            return false;
        }
        public static string ReadCimp(string Cimp, string Valori) {
            return "";
        }

        /// <summary>
        /// Gives the separator only when the list built so far is non-blank, so the first item gets
        /// none: starting from "", adding "a" gives "a", and then adding "b" gives "a,b".
        /// </summary>
        public static string Virgula(string expresie, string caracter) {
            if (!Fsir.IsEmpty(expresie)) {
                return caracter;
            }
            return "";
        }
        /// <summary>
        /// Unlike Inversat, it trims the text before reversing it.
        /// </summary>
        public static string InversareChr(string CEEXPR) {
            int len = CEEXPR.Trim().Length;
            string Y = "";
            for (int i = 1; i <= len; i++) {
                Y = Y + CEEXPR.Trim().Substring(len - i, 1);
            }
            return Y;
        }
        public static string FaraDiacritice(string cuvCuDiacritice) {
            // CA and CB are parallel: a character found in CA is replaced by the character at the
            // same position in CB, so both strings must keep equal length and order. Characters
            // not in CA pass through unchanged.
            string CA = "âăáäĂÂÁÄčČďĎéÉîíÎÍĺľĹĽňóôöőÓÔÖŐŕŔšŠşŞťţŤŢúüűÚÜŰýÝžŽ";
            string CB = "aaaaAAAAcCdDeEiiIIllLLnooooOOOOrRsSsSttTTuuuUUUyYzZ";

            string cuvFaraDiacritice = "";
            for (int i = 0; i < cuvCuDiacritice.Length; i++) {
                int poz = CA.IndexOf(cuvCuDiacritice[i]);
                if (poz >= 0)
                    cuvFaraDiacritice += CB[poz].ToString();
                else
                    cuvFaraDiacritice += cuvCuDiacritice[i].ToString();
            }
            return cuvFaraDiacritice;
        }

        /// <summary>
        /// Refines the MeasureString width. It draws the text plus "|" right-aligned into a
        /// 32-pixel strip, with row 0 crossing the middle of the glyphs, then scans from the right
        /// edge leftwards and subtracts one for each column up to and including the first non-white
        /// pixel. With a measured width of 40 and the first dark pixel at column 29, columns 31, 30
        /// and 29 are scanned and the result is 37.
        /// </summary>
        public static int MasorLungimeSir(Graphics graphics, string text, Font font) {
            using Bitmap MyBmap = new Bitmap(32, 1, graphics);
            SizeF MySize = graphics.MeasureString(text, font);
            using Graphics oGraphics = Graphics.FromImage(MyBmap);
            int lungTxt = (int)MySize.Width;
            if (oGraphics != null) {
                oGraphics.Clear(Color.White);
                oGraphics.DrawString(text + "|", font, Brushes.Black, 32 - lungTxt, -font.Height / 2);
                for (int i = 31; i >= 0; i--) {
                    lungTxt--;
                    if (MyBmap.GetPixel(i, 0).R != byte.MaxValue) {
                        break;
                    }
                }
            }
            return lungTxt;
        }

        public static Size MasorLungimeTxt(string text, Font font) {
            // Measures through TextRenderer using GDI, which can give a different width than the
            // Graphics-based measurement above.
            return TextRenderer.MeasureText(text, font);
        }
    }
}
