/*
 * Looks up two external dependencies in the registry. IsInstalledReportViewer checks for the
 * ReportViewer v10.0 key in the normal and Wow6432Node locations. IsInstalledVFPoledb checks a
 * TypeLib key. When that key is absent and mbx.Intreb returns true, it fetches an installer
 * through a DescNet dialog into the current directory, runs it, and waits for it to exit.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;
using System.IO;
using System.Data.OleDb;
using System.Diagnostics;

namespace PlatitoriTVA {
    public static class fsoft {
        public static bool IsInstalledReportViewer() {
            try {
                using RegistryKey localMachine = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, string.Empty);
                if (localMachine != null) {
                    using RegistryKey rv = localMachine.OpenSubKey(@"Software\Microsoft\ReportViewer\v10.0"), rw = rv == null ? localMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Microsoft\ReportViewer\v10.0") : null;
                    return rv != null
                           ||
                           rw != null;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString());
            }
            return false;
        }
        public static bool IsInstalledVFPoledb() {//Microsoft Visual FoxPro OLE DB {50BAEECA-ED25-11D2-B97B-000000000000} 
            try {
                RegistryKey rVFPoleDB = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(@"TypeLib\{50BAEECA-ED25-11D2-B97B-000000000000}");
                if (rVFPoleDB == null) {
                    if (!mbx.Intreb("Este necesar să instalaţi VFPOLEDB!\rDoriţi acum ?")) {
                        return false;
                    }
                    string NumeFisierDescNet = "VFPOLEDBSetup.msi";
                    string pathCurent = Directory.GetCurrentDirectory();

                    DescNet fdescnet = new DescNet("http://downloads.example", "/programe/", NumeFisierDescNet, pathCurent + @"\");
                    fdescnet.PassNuiNet = false;
                    fdescnet.PassDEsuat = false;
                    fdescnet.ShowDialog();

                    // Both flags are cleared before ShowDialog, so either flag being true
                    // afterwards reflects this download and ends with false.
                    if (fdescnet.PassNuiNet || fdescnet.PassDEsuat) {
                        return false;
                    }

                    if (!File.Exists(pathCurent + @"\" + NumeFisierDescNet)) {
                        mbx.Afirm("Nu s-a descărcat fişierul [VFPOLEDBSetup.msi] !");
                        return false;
                    }
                    // True is returned once the installer process exits; its exit code is not read
                    // and the TypeLib key is not checked again.
                    using (Process process = Process.Start(pathCurent + @"\" + NumeFisierDescNet)) {
                        process.WaitForExit();
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString());
                return false;
            }
            return true;
        }
    }    
}
