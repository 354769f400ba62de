/*
 * Two small helpers: LaMine tells whether the working directory path contains "DEBUG" in any
 * letter case, and MKFiscal reduces a code to its digits.
 */
using System;
using System.Windows.Forms;
using System.ServiceProcess;
using System.Data.OleDb;
using System.Data.SqlClient;
using Microsoft.Win32;

namespace Ecologic {
    public class Ftest {

        public static bool LaMine() {
            try {
                if (System.IO.Directory.GetCurrentDirectory().ToUpper().Contains("DEBUG")) {
                    return true;
                }
                else {
                    return false;

                }
            }
            catch (Exception) {
                throw;
            }
        }
        /// <summary>
        /// The code is trimmed first. Blank input gives "" when CH is true and "0" otherwise; any
        /// other input keeps only its digits in order, so "AB12C3" gives "123".
        /// </summary>
        public static string MKFiscal(string FACCODF, bool CH) {
            string FCod = FACCODF.Trim();
            try {
                string retour = "";
                if (string.IsNullOrEmpty(FCod) || string.IsNullOrWhiteSpace(FCod)) {
                    if (CH)
                        return "";
                    else
                        return "0";
                }
                for (int i = 0; i < FCod.Length; i++) {
                    if (char.IsNumber(FCod[i])) {
                        retour += FCod[i].ToString();
                    }
                }
                return retour;
            }
            catch (Exception) {
                throw;
            }
        }



    }
}
