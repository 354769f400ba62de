/*
 * Runtime helpers. One reports whether the current directory path contains "DEBUG", two read free
 * memory and CPU load from performance counters, and two validate CIF and CNP codes by check
 * digit. On a failed CIF check, TestCIF can ask through mbx.Intreb and returns true if the user
 * continues, while vercnp just returns false.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.IO;

namespace PlatitoriTVA {
    public class ftest {

        public static bool LaMine() {
            if (Directory.GetCurrentDirectory().ToUpper().Contains("DEBUG")) return true;
            return false;
        }

        public static string TestMemorie() {
            using var contor = new PerformanceCounter("Memory", "Available MBytes", true);
            return Convert.ToInt32(contor.NextValue()).ToString() + " Mb";
        }

        public static string TestCPU() {
            using var contor = new PerformanceCounter("Processor", "% Processor Time", "_Total", true);
            // The first NextValue of this rate counter gives no usable reading, so it is sampled
            // once and read again one second later; the call blocks for that second.
            contor.NextValue(); System.Threading.Thread.Sleep(1000);
            return @"CPU Usage: " + Convert.ToInt32(contor.NextValue()).ToString() + "%";
        }

        public static bool TestCIF(string CodulFiscal, bool FaraIntrebare, bool CuAnunt) {
            if (fsir.vid(CodulFiscal)) return false;
            // Non-digit characters are dropped, then the digits are left-padded to ten. The last
            // digit is the check digit and the other nine are weighted.
            string CIF = new string(CodulFiscal.Where(c => char.IsDigit(c)).ToArray());

            if (CIF.Trim().Length > 10) {
                if (!FaraIntrebare) {
                    if (!mbx.Intreb("CIF eronat: are mai mult de 10 cifre!\rContinuati?")) return false;
                } else {
                    return false;
                }
            }
            string iftest = "753217532", iftestInv = fsir.InversareChr(iftest);
            string CodTest = CIF.PadLeft(10, '0');
            int DigitVerif = int.Parse(CodTest.Substring(CodTest.Length - 1, 1));
            string t0 = CodTest.Substring(0, 9); string t1 = fsir.InversareChr(t0);
            int CalcCif = 0, tts, tti, mm;
            // Reversing both strings keeps each digit paired with the weight at the same position
            // in "753217532".
            for (int i = 0; i <= 8; i++) {
                tts = int.Parse(t1.Substring(i, 1));
                tti = int.Parse(iftestInv.Substring(i, 1));
                CalcCif += tts * tti;
            }
            // mm is (sum × 10) mod 11, with 10 mapped to 0. Example: CIF "19" pads to 0000000019
            // with check digit 9; only the last of the nine digits is non-zero, giving 1 × 2 = 2,
            // and 20 mod 11 = 9, so it passes.
            mm = CalcCif * 10 % 11;
            if (mm == 10) mm = 0;
            if (DigitVerif != mm) {
                if (!FaraIntrebare) {
                    if (!mbx.Intreb("CIF eronat: (structura eronatã)!\rContinuati?")) return false;
                } else {
                    if (CuAnunt) mbx.Afirm("Cod fiscal eronat !");
                    return false;
                }

            }
            return true;
        }

        public static bool vercnp(string CODCNP) {
            if (fsir.vid(CODCNP)) return false; //"CNP incorect."
            if (!(CODCNP.Trim().Length == 13)) return false;    //"CNP incorect."
            CODCNP = CODCNP.Trim(); if (CODCNP.Any(c => c < '0' || c > '9')) return false;    //"CNP incorect."

            int[] w = new int[13];
            for (int j = 0; j <= 12; j++) {
                w[j] = Convert.ToInt32(CODCNP.Substring(j, 1));
            }
            // Twelve weighted digits summed mod 11 must equal the thirteenth digit, except that a
            // remainder of 10 requires a thirteenth digit of 1.
            int suma = (w[0] * 2 + w[1] * 7 + w[2] * 9 + w[3] + w[4] * 4 + w[5] * 6 + w[6] * 3 + w[7] * 5 + w[8] * 8 + w[9] * 2 + w[10] * 7 + w[11] * 9) % 11;
            if ((suma == 10) && (w[12] == 1))
                return true;//"CNP corect."
            else if (suma == w[12])
                return true;//"CNP corect."
            else {
                return false;
            }
        }
    }

}
