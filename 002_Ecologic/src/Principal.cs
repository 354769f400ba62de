/*
 * Copies clients, invoices, invoice lines and payments from a server database, queried in T-SQL
 * through SqlTableLoader, into xBase DBF tables that are read and written through ImportDBF. A
 * one-shot timer started in the constructor runs BEco_Click, which the button also triggers.
 * BEco_Click opens the connection, checks that the local invoice, invoice-line and payment files
 * exist with their key columns, and loads the service articles that supply line codes, accounts
 * and VAT rates. It then runs the client, invoice and payment phases selected by the first three
 * characters of Vpb.bifaCliFaPla. Each phase finds new rows with MkDifer, numbers them after the
 * largest number already stored, and writes them with InsertIntoDBF in batches of 100 statements.
 * A missing file or column shows a message and exits, an exception shows its text in an
 * auto-closing box and exits, and a complete run ends with a 10-second notice and exits as well.
 */
using System;
using System.IO;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Ecologic
{
    public partial class Principal : Form
    {
        /// <summary>
        /// One-shot timer that starts the import without a click: the constructor arms it and its
        /// Tick handler stops it before running the import.
        /// </summary>
        readonly Timer startImport = new Timer();

        public Principal()
        {
            InitializeComponent();
            // Fires about one second after construction. A WinForms Timer ticks on the UI thread,
            // so the handler and the import it runs can update the progress bar directly.
            startImport.Interval = 1000;
            startImport.Tick += StartImport_Tick;
            startImport.Start();
        }

        private void Principal_Load(object sender, EventArgs e)
        {
            // The bar is also reset at the start of every import run, so a click after a finished
            // phase starts again from zero.
            progressBar.Value = 0;
        }

        private void StartImport_Tick(object sender, EventArgs e)
        {
            // Stopped before the import runs, because the import runs on the UI thread and its
            // message boxes pump messages, so a still-running timer would start the import again
            // on a later tick.
            startImport.Stop();
            // Passing nulls is enough because BEco_Click reads neither argument.
            BEco_Click(null, null);
        }

        /// <summary>
        /// Returns the rows of dt1 whose nameCol value, compared as text, has a match in dt2
        /// (egalitate true) or has none (egalitate false). The order and duplicates of dt1 are
        /// kept, and a key that matches several dt2 rows still yields its dt1 row once. When
        /// nothing qualifies, the result is an empty table with the columns of dt1.
        /// </summary>
        DataTable MkDifer(DataTable dt1, DataTable dt2, string nameCol, bool egalitate)
        {
            // Clone copies only the column layout, so this empty table is what comes back when no
            // row qualifies.
            var dtIncre = dt1.Clone();
            // GroupJoin pairs each dt1 row with the group of dt2 rows whose nameCol text is equal
            // under the default ordinal, case-sensitive string comparison. Trailing blanks
            // therefore count: a code of three characters and the same code padded to five do not
            // match, which is why callers pad client codes to a common width on both sides.
            var randuriDin1 = from a in dt1.AsEnumerable()
                .GroupJoin(dt2.AsEnumerable(), a => a[nameCol].ToString(), b => b[nameCol].ToString(),
                    (a, g) => new { a, g })
                .Where(a => egalitate ? a.g.Count() > 0 : a.g.Count() == 0)
                              select a.a;

            if (randuriDin1 != null)
            {
                if (randuriDin1.Any())
                {
                    // CopyToDataTable throws on an empty sequence, hence the Any check. The rows
                    // come from dt1, so the copy carries dt1's columns.
                    dtIncre = randuriDin1.CopyToDataTable();
                }
            }
            return dtIncre;
        }

        /// <summary>
        /// Returns dt sorted by the date in colData, dd.MM.yyyy text, compared as yyyyMMdd, then by
        /// the further sort keys in dupa (e.g. ",nrfact").
        /// </summary>
        DataTable SortezDupaData(DataTable dt, string colData, string dupa)
        {
            // SUBSTRING in a DataColumn expression is 1-based, so for a value in dd.MM.yyyy form
            // positions 7 to 10 give the year, 4 and 5 the month and 1 and 2 the day. The joined
            // yyyyMMdd text then sorts as plain text in date order.
            dt.Columns.Add("datasort", typeof(string), "SUBSTRING(" + colData + ",7,4)+SUBSTRING(" + colData + ",4,2)+SUBSTRING(" + colData + ",1,2)");
            // dupa is appended directly after the column name, so it must be empty or begin with a
            // comma. For example, ",nrfact" gives the sort "datasort,nrfact": by date, then by
            // invoice number within a day.
            dt.DefaultView.Sort = "datasort" + dupa;
            // ToTable returns a new table in view order. The helper column is removed from that
            // copy, and the copy is what the method returns.
            dt = dt.DefaultView.ToTable();
            dt.Columns.Remove("datasort");
            return dt;
        }

        private void BEco_Click(object sender, EventArgs e)
        {
            // Each run starts the bar at zero, and each phase moves it forward as it finishes its
            // steps.
            progressBar.Value = 0;

            try
            {
                // The connection is kept in Vpb.ConexiuneEcologic and passed to every
                // SqlTableLoader call below. When ConectareBaza reports false, the form closes
                // without showing a message.
                Vpb.ConexiuneEcologic = Fconect.CreezConexiuneBaza();
                if (!Fbaze.ConectareBaza(Vpb.ConexiuneEcologic))
                {
                    Close();
                    // Close only closes the form and returns, so return is needed to keep the rest
                    // of the import from running.
                    return;
                }
            }
            catch (Exception ex)
            {
                AtentionareCuIesire(ex.ToString());
                return;
            }

            // These four names are matched as substrings against divven.numeart to find the
            // service articles: slot 1 to slot 4, in this order.
            string numeServCa = "Legii 31/2019";
            string numeServCaList = "servicii administrare";
            string numeServAv1 = "Avans prestari servicii";
            string numeServAv1s = "Storno avans";
            // Defaults that stay in place when no article matches a slot: code "0", empty revenue
            // accounts and a VAT rate of 21.
            string codart1 = "0", codart2 = "0", codart3 = "0", codart4 = "0";
            string ct_art1 = "", ana_art1 = "", ct_art2 = "", ana_art2 = "", ct_art3 = "", ana_art3 = "", ct_art4 = "", ana_art4 = "";
            string cotaTvaServ1 = "21", cotaTvaServ2 = "21", cotaTvaServ3 = "21", cotaTvaServ4 = "21";

            try
            {
                // Invoice and invoice-line files live in the gest subfolder of Vpb.AdresaFirma,
                // and the payment file sits directly in it. Every file name ends with Vpb.WAN.
                string numeFullFile = Vpb.AdresaFirma + @"gest\fact" + Vpb.WAN + ".dbf";
                if (!File.Exists(numeFullFile))
                {
                    MessageBox.Show("Nu exista fisierul de facturi [fact" + Vpb.WAN + ".dbf]");
                    Application.Exit();
                    // Application.Exit returns to its caller, so each exit path below is followed
                    // by return to stop the later phases from running.
                    return;
                }

                // .F. is the xBase false literal, so the query returns no rows but the full column
                // layout, which is enough to check the key columns. DataColumnCollection.Contains
                // ignores case, so ID_FACT in the file also satisfies "Id_fact".
                DataTable dtFT = ImportDBF.Import(Vpb.AdresaFirma + @"gest\", "Select * from fact" + Vpb.WAN + " where .F.");
                if (!dtFT.Columns.Contains("Id_fact"))
                {
                    MessageBox.Show("Din fisierul de facturi [fact" + Vpb.WAN + ".dbf] lipseste campul [id_fact]");
                    Application.Exit();
                    return;
                }
                if (!dtFT.Columns.Contains("Id_fini"))
                {
                    MessageBox.Show("Din fisierul de facturi [fact" + Vpb.WAN + ".dbf] lipseste campul [id_fini]");
                    Application.Exit();
                    return;
                }

                string numeFullFileL = Vpb.AdresaFirma + @"gest\lfac" + Vpb.WAN + ".dbf";
                if (!File.Exists(numeFullFileL))
                {
                    MessageBox.Show("Nu exista fisierul cu linii de facturi [lfac" + Vpb.WAN + ".dbf]");
                    Application.Exit();
                    return;
                }

                DataTable dtLFT = ImportDBF.Import(Vpb.AdresaFirma + @"gest\", "Select * from lfac" + Vpb.WAN + " where .F.");
                if (!dtLFT.Columns.Contains("Id_fact"))
                {
                    MessageBox.Show("Din fisierul linii facturi [lfac" + Vpb.WAN + ".dbf] lipseste campul [id_fact]");
                    Application.Exit();
                    return;
                }

                // In xBase, 'a' $ b is true when a occurs inside b. Wrapping both sides in UPPER
                // makes the match ignore case, so any article whose name contains one of the four
                // service names is read.
                string cmdSelA = "Select coddiv,numeart,c_venit,a_venit,cotatva from divven where (UPPER('" + numeServCa + "') $ UPPER(numeart)) OR (UPPER('" + numeServCaList + "') $ UPPER(numeart)) OR (UPPER('" + numeServAv1 + "') $ UPPER(numeart)) OR (UPPER('" + numeServAv1s + "') $ UPPER(numeart))";
                DataTable dtAR= ImportDBF.Import(Vpb.AdresaFirma +  @"gest\", cmdSelA);
                // At least two matching articles are required. With fewer, the run stops and asks
                // the user to set up the base services first.
                if (dtAR.Rows.Count < 2)
                {
                    MessageBox.Show("Trebuie sa editati serviciile de baza in VBcount");
                    Application.Exit();
                    return;
                }

                //se scaneaza fiecare inregistrare gasita
                foreach (DataRow rowCli in dtAR.Rows)
                {
                    // A row can fill several slots, and a later row overwrites an earlier one in
                    // the same slot, so with several matches for one name the last row read wins.
                    string numeMatCli = rowCli["numeart"].ToString();
                    if (numeMatCli.ToUpper().Contains(numeServCa.ToUpper()))
                    {
                        codart1 = rowCli["coddiv"].ToString();
                        ct_art1 = rowCli["c_venit"].ToString();
                        ana_art1 = rowCli["a_venit"].ToString();
                        cotaTvaServ1 = rowCli["cotatva"].ToString();
                    }
                    if (numeMatCli.ToUpper().Contains(numeServCaList.ToUpper()))
                    {
                        codart2 = rowCli["coddiv"].ToString();
                        ct_art2 = rowCli["c_venit"].ToString();
                        ana_art2 = rowCli["a_venit"].ToString();
                        cotaTvaServ2 = rowCli["cotatva"].ToString();
                    }
                    // Names containing STORNO are left out of slot 3 so that a name such as
                    // "Storno avans prestari servicii" fills only slot 4.
                    if (numeMatCli.ToUpper().Contains(numeServAv1.ToUpper()) && !numeMatCli.ToUpper().Contains("STORNO"))
                    {
                        codart3 = rowCli["coddiv"].ToString();
                        ct_art3 = rowCli["c_venit"].ToString();
                        ana_art3 = rowCli["a_venit"].ToString();
                        cotaTvaServ3 = rowCli["cotatva"].ToString();
                    }
                    if (numeMatCli.ToUpper().Contains(numeServAv1s.ToUpper()))
                    {
                        codart4 = rowCli["coddiv"].ToString();
                        ct_art4 = rowCli["c_venit"].ToString();
                        ana_art4 = rowCli["a_venit"].ToString();
                        cotaTvaServ4 = rowCli["cotatva"].ToString();
                    }
                }
            }
            catch (Exception exsv)
            {
                AtentionareCuIesire(exsv.ToString());
                return;
            }

            //se citeste fisierul de incasari
            try
            {
                // The payment file is checked here, before any phase runs, even though only the
                // payment phase writes to it.
                string numeFullFile = Vpb.AdresaFirma + "inca" + Vpb.WAN + ".dbf";
                if (!File.Exists(numeFullFile))
                {
                    MessageBox.Show("Nu exista fisierul cu incasari [inca" + Vpb.WAN + ".dbf]");
                    Application.Exit();
                    return;
                }

                // Same schema-only read as for invoices. Both keys are required because the
                // payment phase matches rows by Id_incas.
                DataTable dtINC = ImportDBF.Import(Vpb.AdresaFirma, "Select * from inca" + Vpb.WAN + " where .F.");
                if (!dtINC.Columns.Contains("Id_fact"))
                {
                    MessageBox.Show("Din fisierul incasari [inca" + Vpb.WAN + ".dbf] lipseste campul [id_fact]");
                    Application.Exit();
                    return;
                }
                if (!dtINC.Columns.Contains("Id_incas"))
                {
                    MessageBox.Show("Din fisierul incasari [inca" + Vpb.WAN + ".dbf] lipseste campul [Id_incas]");
                    Application.Exit();
                    return;
                }
            }
            catch (Exception exvv)
            {
                AtentionareCuIesire(exvv.ToString());
                return;
            }

            //******************************CITESC CLIENTII DIN WEB*********************************************

            if (Vpb.bifaCliFaPla[0] == '1')
            {
                // This phase runs only when the first character of Vpb.bifaCliFaPla is '1'. The
                // second and third characters gate the invoice and payment phases.
                progressBar.Value = 5;
                try
                {
                    // The code is trimmed and cast to nchar(5), which pads it to five characters,
                    // and text fields are cut to the widths used locally. The joins climb four
                    // ParinteId levels from the billing locality, taking the third level's
                    // description as judet and the fifth level's code as codTara. Because all
                    // joins are inner, a client lacking a bank or any level of that chain is not
                    // returned.
                    string mySelT = @"SELECT DISTINCT Cast(rtrim(ltrim(c.cod)) as nchar(5)) as codcli,
                    LEFT(c.Descriere,50) as dencli,
                    LEFT(c.cui,15) as codfisc,LEFT(c.RegistruComert,30) as regcomcl,
                    upper(LEFT(loc_f.Descriere,30)) as localit,LEFT(c.ContBancar,40) as contul, 
                    LEFT(b.Descriere,30) as banca,LEFT(c.AdresaFacturare,50) as adresa, 
                    upper(LEFT(j_f.Descriere,20)) as judet,LEFT(c.CodPostal,6) as codpostcli, 
                    LEFT(c.Email,60) as cemail,left(c.AdresaExpeditie,50) as adrlivcli,
                    left(CAST(t_f.Cod as varchar),2) as codTara
                    from gstn_Client as c
                    inner join gstn_N_Banca b on b.Id = c.BancaId
                    inner join gstn_N_Siruta loc_f on loc_f.Id = c.LocalitateFacturareId
                    inner join gstn_N_Siruta uat_f on uat_f.Id = loc_f.ParinteId
                    inner join gstn_N_Siruta j_f on j_f.Id = uat_f.ParinteId
                    inner join gstn_N_Siruta reg_f on reg_f.Id = j_f.ParinteId
                    inner join gstn_N_Siruta t_f on t_f.Id = reg_f.ParinteId
                    ORDER BY dencli";

                    // padr(alltrim(...),5) pads local codes to the same five characters as the
                    // server's nchar(5), so MkDifer's exact text comparison can match them.
                    string mySelL = @"Select padr(alltrim(codcli),5) as codcli from client order by codcli";
                    // Only the codes are read, since they are used only to decide which server
                    // clients are new.
                    DataTable dtlocC = ImportDBF.Import(Vpb.AdresaFirma, mySelL);
                    progressBar.Value = 6;

                    DataTable dtClient = SqlTableLoader.MkDataTable(mySelT, Vpb.ConexiuneEcologic);
                    progressBar.Value = 7;

                    //gasire comuna localitate din VBcount
                    DataTable dtLocal = ImportDBF.Import(Vpb.AdresaFirma + @"gest\", "Select * from localit");
                    progressBar.Value = 8;

                    DataTable dtJude = ImportDBF.Import(Vpb.AdresaFirma + @"gest\", "Select * from judete");
                    progressBar.Value = 9;

                    //se preia cea mai mare valoare
                    int maxvallocalit = Convert.ToInt32(dtLocal.AsEnumerable().Max(row => row["codlocal"]));
                    //se verifica care clienti trebuiesc importati
                    DataTable dtNoiClienti = MkDifer(dtClient, dtlocC, "codcli", false);
                    // The bar moves to 10 even when no client is new.
                    progressBar.Value = 10;

                    //se lucreaza clientii noi
                    if (dtNoiClienti.Rows.Count > 0)
                    {
                        // Sorting by code makes the new clients go into the DBF in code order.
                        dtNoiClienti.DefaultView.Sort = "codcli";
                        dtNoiClienti = dtNoiClienti.DefaultView.ToTable();

                        // Extra columns for values computed below. Every column of this table must
                        // exist in client.dbf, or InsertIntoDBF throws.
                        dtNoiClienti.Columns.Add("nofisc", typeof(int));
                        dtNoiClienti.Columns.Add("nrunic", typeof(int));
                        dtNoiClienti.Columns.Add("codlocal", typeof(int));
                        dtNoiClienti.Columns.Add("codjudet", typeof(int));

                        foreach (DataRow rclient in dtNoiClienti.Rows)
                        {
                            // The tax code is run through Ftest.MKFiscal, and its result is stored
                            // in nofisc.
                            rclient["nofisc"] = Ftest.MKFiscal(rclient["codfisc"].ToString(), false);
                            // The code text is assigned to an int column, and the assignment
                            // converts it, so a non-numeric code throws here and ends the phase
                            // through the catch below.
                            rclient["nrunic"] = rclient["codcli"].ToString();
                            // The locality is run through Fsir.FaraDiacritice before the lookup,
                            // so the text compared is the converted one.
                            rclient["localit"] = Fsir.FaraDiacritice(rclient["localit"].ToString());
                            // Sector names of the capital are matched by their sector alone. For
                            // example, "BUCURESTI SECTORUL 3" becomes "SECTOR 3".
                            if (rclient["localit"].ToString().Contains("BUCURESTI") && rclient["localit"].ToString().Contains("SECTOR"))
                            {
                                rclient["localit"] = rclient["localit"].ToString().Replace("BUCURESTI", "").Trim();
                                rclient["localit"] = rclient["localit"].ToString().Replace("SECTORUL", "SECTOR").Trim();
                            }
                            // Apostrophes are doubled for the Select filter syntax. The first
                            // matching locality is used. With no match codlocal stays 0 until the
                            // locality is added below.
                            DataRow[] foundRowsll = dtLocal.Select("trim(numelocal) = '" + rclient["localit"].ToString().Trim().Replace("'", "''") + "'");
                            rclient["codlocal"] = 0;
                            if (foundRowsll.Any()) rclient["codlocal"] = foundRowsll[0]["codlocal"];
                            rclient["judet"] = Fsir.FaraDiacritice(rclient["judet"].ToString());
                            // Any county text containing BUCU is replaced with BUCURESTI before
                            // the lookup. With no match, codjudet stays 0.
                            if (rclient["judet"].ToString().Contains("BUCU")) rclient["judet"] = "BUCURESTI";
                            DataRow[] foundRowsjj = dtJude.Select("trim(numejudet) = '" + rclient["judet"].ToString().Trim().Replace("'", "''") + "'");
                            rclient["codjudet"] = 0;
                            if (foundRowsjj.Any()) rclient["codjudet"] = foundRowsjj[0]["codjudet"];
                        }
                        progressBar.Value = 11;

                        // Select returns rows of dtNoiClienti itself, so the codlocal values set
                        // on them below change the table that is inserted later.
                        DataRow[] faraloc1 = dtNoiClienti.Select("codlocal = 0");
                        if (faraloc1.Any())
                        {
                            // CopyToDataTable makes a separate table, used only to build the list
                            // of new locality names.
                            DataTable dtNoipLoc = faraloc1.CopyToDataTable();
                            dtNoipLoc.DefaultView.Sort = "localit";
                            // ToTable(true, "localit") keeps one row for each distinct name. The
                            // column is then renamed numelocal, the column name in localit.dbf,
                            // because InsertIntoDBF requires every column to exist in the target.
                            dtNoipLoc = dtNoipLoc.DefaultView.ToTable(true, "localit");
                            dtNoipLoc.Columns["localit"].ColumnName = "numelocal";

                            dtNoipLoc.Columns.Add("codlocal", typeof(int));
                            foreach (DataRow rnoiploc in dtNoipLoc.Rows)
                            {
                                // Example: if the largest code is 250 and there are two new names,
                                // they get 251 and 252 in name order, and every client with that
                                // name gets the same code.
                                maxvallocalit++;
                                rnoiploc["codlocal"] = maxvallocalit;
                                // The clients of the new locality take its code.
                                foreach (DataRow rcl in faraloc1.Where(r => r["localit"].ToString() == rnoiploc["numelocal"].ToString())) rcl["codlocal"] = maxvallocalit;
                            }

                            // Localities are written before clients, so every codlocal a new
                            // client carries already exists in localit.dbf.
                            InsertIntoDBF(dtNoipLoc, "localit", "Select * from localit where .f.", Vpb.AdresaFirma + @"gest\");
                            progressBar.Value = 12;
                        }

                        // The progress values reached inside this phase run from 5 to 20.
                        InsertIntoDBF(dtNoiClienti, "client", "Select * from client where .f.", Vpb.AdresaFirma);
                        progressBar.Value = 20;
                    }
                }
                catch (Exception exce)
                {
                    AtentionareCuIesire(exce.ToString());
                    return;
                }
            }
            //*************************************************************************************************************

            progressBar.Value = 20;

            // This phase runs when the second character of Vpb.bifaCliFaPla is '1'. It writes
            // invoice headers first and then the lines of the invoices it inserted.
            if (Vpb.bifaCliFaPla[1] == '1')
            {
                try
                {
                    // Quoted codes for the first query's IN list. SQL Server ignores trailing
                    // blanks when comparing strings with =, so the padding does not affect the
                    // match.
                    string exceptiCli = "'2117 ','2340 ','3457 ','346  ','366  ','3706 ','3896 ','3958 ','4008 ','667  ','823  '";
                    // Reads earlier-year invoices of types 1 and 3 with a nonzero net value for
                    // the listed clients, newest first. TOP 102 limits the rows before the sort
                    // below. The raw datafactura column is kept only for that sort.
                    string mySelTf1 = @"SELECT top 102 left(ff.Id,36) as Id_fact,isnull(left(ff.FacturaInitialaId,36), '') as Id_fini,
                                           Cast(rtrim(ltrim(c.cod)) as nchar(5)) as codcli,000 as codgesglo,
                                           LEFT(ff.SerieFactura, 6) as serie, CAST(ff.NrFactura as int) as nrfact,FORMAT(ff.DataFactura, 'dd.MM.yyyy') as datafact,
                                           ff.TotalFaraTva as Valoare,ff.TotalTva as tvadedus,ff.TotalCuTva as Totfact,ff.ValoareDeAchitat as RestPlat,'SOLD' as tipdoc,ff.datafactura
                                           FROM fact_Factura as ff,gstn_Cl_RaportareLunara as rl, gstn_Cl_EstimareAnuala as ea, gstn_Client as c
                                           where ff.TipFactura in (1,3) and YEAR(ff.DataFactura)<" + Vpb.WAN + @" 
                                           and ff.TotalFaraTva<>0 and rl.Id = ff.RaportareLunaraId and ea.Id = rl.EstimareAnualaId and c.Id = ea.ClientId and c.cod in (" + exceptiCli + ") order by ff.DataFactura desc";

                    DataTable dtfactf11 = SqlTableLoader.MkDataTable(mySelTf1, Vpb.ConexiuneEcologic);
                    // Sorting by client, then newest date, lets the loop below take each client's
                    // latest invoice. The raw date column is removed afterwards so the columns
                    // match the other two sets.
                    dtfactf11.DefaultView.Sort = "codcli asc,DataFactura desc";
                    dtfactf11 = dtfactf11.DefaultView.ToTable();
                    dtfactf11.Columns.Remove("DataFactura");

                    // Reads earlier-year invoices of types 1, 3 and 5 that are the initial invoice
                    // of a type 2 or 6 invoice whose year equals Vpb.WAN.
                    string mySelTf2 = @"SELECT DISTINCT left(ff.Id,36) as Id_fact,isnull(left(ff.FacturaInitialaId,36), '') as Id_fini,
                                           Cast(rtrim(ltrim(c.cod)) as nchar(5)) as codcli,000 as codgesglo,
                                           LEFT(ff.SerieFactura, 6) as serie, CAST(ff.NrFactura as int) as nrfact,FORMAT(ff.DataFactura, 'dd.MM.yyyy') as datafact,
                                           ff.TotalFaraTva as Valoare,ff.TotalTva as tvadedus,ff.TotalCuTva as Totfact,ff.ValoareDeAchitat as RestPlat,'SOLD' as tipdoc
                                           FROM fact_Factura as ff,
                                           (
                                           Select f.Id,f.FacturaInitialaId as Id_Fretur
                                           FROM fact_Factura as f
                                           where YEAR(f.DataFactura)=" + Vpb.WAN + @" and f.tipfactura IN (2,6)
                                           ) as fr, 
                                           gstn_Cl_RaportareLunara as rl, gstn_Cl_EstimareAnuala as ea, gstn_Client as c
                                           where ff.TipFactura in (1,3,5) and ff.Id = fr.Id_Fretur and YEAR(ff.DataFactura)<" + Vpb.WAN + @" 
                                           and ff.TotalFaraTva<>0 and rl.Id = ff.RaportareLunaraId and ea.Id = rl.EstimareAnualaId and c.Id = ea.ClientId 
                                           order by id_fact";

                    DataTable dtfactf21 = SqlTableLoader.MkDataTable(mySelTf2, Vpb.ConexiuneEcologic);

                    //DESCARCAT FACT PROFO PE CONSUMAT AL E PER CONTRACT
                    string mySelTfp = @"SELECT DISTINCT left(ff.Id,36) as Id_fact,isnull(left(ff.FacturaInitialaId,36), '') as Id_fini,
                                           Cast(rtrim(ltrim(c.cod)) as nchar(5)) as codcli,000 as codgesglo,
                                           LEFT(ff.SerieFactura, 6) as serie, CAST(ff.NrFactura as int) as nrfact,FORMAT(ff.DataFactura, 'dd.MM.yyyy') as datafact,
                                           ff.TotalFaraTva as Valoare,ff.TotalTva as tvadedus,ff.TotalCuTva as Totfact,ff.ValoareDeAchitat as RestPlat,'SOLD' as tipdoc
                                           FROM fact_Factura as ff,
                                           (
                                           Select f.Id as Id_prof 
                                           FROM fact_Plata as p,fact_Plata_La_Factura as fapla,fact_Factura as f
                                           where YEAR(p.DataPlata)=" + Vpb.WAN + @" and p.Id = fapla.plataId and fapla.proformaId = f.Id 
                                           ) as fp, 
                                           gstn_Cl_RaportareLunara as rl, gstn_Cl_EstimareAnuala as ea, gstn_Client as c
                                           where ff.TipFactura in (1,3,5) and ff.proformaId = fp.Id_prof and YEAR(ff.DataFactura)<" + Vpb.WAN + @" 
                                           and ff.TotalFaraTva<>0 and rl.Id = ff.RaportareLunaraId and ea.Id = rl.EstimareAnualaId and c.Id = ea.ClientId 
                                           order by id_fact";

                    // Holds earlier-year invoices whose proforma received a payment in the year
                    // Vpb.WAN. The other two sets are appended to this table below.
                    DataTable dtfactfp = SqlTableLoader.MkDataTable(mySelTfp, Vpb.ConexiuneEcologic);
                    //se concateneaza facturile rulate si provizii rulatele
                    if (dtfactf11.Rows.Count > 0)
                    {
                        // The starting values are shorter than any five-character code, so the
                        // first row is always taken. After that, only the first row of each run of
                        // equal codes is imported, which is the client's newest invoice.
                        string codAnterior = "xyz";
                        string codCurent = "hhsskk";
                        foreach (DataRow rf1 in dtfactf11.Rows)
                        {
                            codCurent = rf1["codcli"].ToString();
                            if (codCurent != codAnterior)
                            {
                                // ImportRow copies the values by column name into dtfactfp, the
                                // combined list of earlier-year invoices.
                                dtfactfp.ImportRow(rf1);
                            }
                            codAnterior = codCurent;
                        }
                    }

                    if (dtfactf21.Rows.Count > 0)
                    {
                        foreach (DataRow rf1 in dtfactf21.Rows)
                        {
                            dtfactfp.ImportRow(rf1);
                        }
                    }

                    //se citesc facturile din contab
                    string cmdSelS = "SELECT Id_fact,datafact,nrfact from fact" + Vpb.WAN + " where year(datafact)<"+Vpb.WAN+" and !empty(Id_fact) order by Id_fact";
                    // Local earlier-year invoices that already have a server Id_fact. These are
                    // the ones that are not imported again.
                    DataTable dtfacvb = ImportDBF.Import(Vpb.AdresaFirma + @"gest\", cmdSelS);
                    DataTable dtNRFvb = ImportDBF.Import(Vpb.AdresaFirma+@"gest\", "Select max(coddoc) as coddoc from fact" + Vpb.WAN );
                    int codfact = 0;
                    // Numbering continues after the largest local coddoc. An empty file or a null
                    // maximum gives 0, so the first new invoice gets 1. The same counter goes on
                    // through the current-year invoices below.
                    if(dtNRFvb.Rows.Count>0 && dtNRFvb.Rows[0]["coddoc"]!=System.DBNull.Value) codfact=Convert.ToInt32(dtNRFvb.Rows[0]["coddoc"]);
                    // New invoices are the server rows whose Id_fact text is not found among the
                    // local ones.
                    DataTable dtlocfD = MkDifer(dtfactfp, dtfacvb, "Id_fact", false);
                    progressBar.Value = 30;

                    if (dtlocfD.Rows.Count > 0)
                    {
                        // The invoices are numbered in the order of their date.
                        dtlocfD = SortezDupaData(dtlocfD, "datafact", ",nrfact");
                        // Columns that the local invoice table expects. They are filled for each
                        // row in the loop below.
                        dtlocfD.Columns.Add("coddoc", typeof(int));
                        dtlocfD.Columns.Add("platit", typeof(decimal));
                        dtlocfD.Columns.Add("codjtva", typeof(int));
                        dtlocfD.Columns.Add("nrunic", typeof(int));
                        dtlocfD.Columns.Add("valfur", typeof(decimal));
                        dtlocfD.Columns.Add("anulat", typeof(string));
                        dtlocfD.Columns.Add("retur", typeof(string));
                        dtlocfD.Columns.Add("achitat", typeof(string));
                        dtlocfD.Columns.Add("baza2", typeof(decimal));
                        dtlocfD.Columns.Add("tva2", typeof(decimal));
                        dtlocfD.Columns.Add("baza1", typeof(decimal));
                        dtlocfD.Columns.Add("tva1", typeof(decimal));
                        dtlocfD.Columns.Add("baza3", typeof(decimal));
                        dtlocfD.Columns.Add("tva3", typeof(decimal));

                        foreach (DataRow cfm in dtlocfD.Rows)
                        {
                            codfact++;
                            cfm["coddoc"] = codfact;
                            cfm["nrunic"] = codfact;
                            cfm["codjtva"] = 1;
                            // The 000 placeholder from the query only fixes the column, and every
                            // imported invoice gets 1.
                            cfm["codgesglo"] = 1;
                            cfm["valfur"] = cfm["valoare"];
                            cfm["anulat"] = "N";
                            cfm["retur"] = "N";
                            decimal restap = Convert.ToDecimal(cfm["restplat"]);
                            decimal for_tot = Convert.ToDecimal(cfm["totfact"]);
                            // Example: with totfact 121 and restplat 21, achitat is "N" and platit
                            // is 100. With restplat 0, achitat is "D" and platit is the full 121.
                            cfm["achitat"] = restap == 0 ? "D" : "N";
                            cfm["platit"] = restap == 0 ? for_tot : (for_tot - restap);
                            cfm["baza1"] = 0;
                            cfm["tva1"] = 0;
                            // The whole net value and VAT go into the second base/VAT pair, and
                            // pairs 1 and 3 are written as zero.
                            cfm["baza2"] = cfm["valoare"];
                            cfm["tva2"] = cfm["tvadedus"];
                            cfm["baza3"] = 0;
                            cfm["tva3"] = 0;
                        }
                        // The earlier-year invoices are inserted before the current-year ones, so
                        // they get the lower coddoc numbers.
                        InsertIntoDBF(dtlocfD, "fact" + Vpb.WAN, "Select * from fact" + Vpb.WAN + " where .f.", Vpb.AdresaFirma + @"gest\");
                    }

                    //se descarca facturile
                    string mySelTfD = @"SELECT distinct left(f.Id,36) as Id_fact,isnull(left(f.FacturaInitialaId,36), '') as Id_fini,f.TipFactura,
                                           Cast(rtrim(ltrim(c.cod)) as nchar(5)) as codcli,000 as codgesglo,
                                           LEFT(f.SerieFactura, 6) as serie, CAST(f.NrFactura as int) as nrfact,FORMAT(f.DataFactura, 'dd.MM.yyyy') as datafact,
                                           f.TotalFaraTva as Valoare,f.TotalTva as tvadedus,f.TotalCuTva as Totfact,f.ValoareDeAchitat as RestPlat,iif(f.tipfactura IN (2,6),'FDR','FDT') as tipdoc
                                           FROM fact_Factura as f,gstn_Cl_RaportareLunara as rl,gstn_Cl_EstimareAnuala as ea,gstn_Client as c
                                           Where year(f.DataFactura)=" + Vpb.WAN + @"  and tipfactura in (1,2,3,5,6) and TotalFaraTva<>0
                                           and rl.Id = f.RaportareLunaraId and ea.Id = rl.EstimareAnualaId and c.Id = ea.ClientId 
                                           order by id_fact";

                    // Current-year invoices of types 1, 2, 3, 5 and 6 with a nonzero net value.
                    // tipdoc is FDR for types 2 and 6 and FDT for the rest, and TipFactura is kept
                    // for the loop below.
                    DataTable dtlocF = SqlTableLoader.MkDataTable(mySelTfD, Vpb.ConexiuneEcologic);

                    //se citesc facturile din contab
                    string cmdSelD = "SELECT Id_fact,datafact,nrfact from fact" + Vpb.WAN + " where year(datafact)=" + Vpb.WAN + " and !empty(Id_fact) order by Id_fact";
                    // Local current-year invoices with an Id_fact, used to skip invoices already
                    // imported.
                    DataTable dtfacD = ImportDBF.Import(Vpb.AdresaFirma + @"gest\", cmdSelD);
                    DataTable dtlocfF = MkDifer(dtlocF, dtfacD, "Id_fact", false);
                    progressBar.Value = 40;

                    if (dtlocfF.Rows.Count > 0)
                    {
                        // The invoices are numbered in the order of their date.
                        dtlocfF = SortezDupaData(dtlocfF, "datafact", ",nrfact");
                        dtlocfF.Columns.Add("coddoc", typeof(int));
                        dtlocfF.Columns.Add("platit", typeof(decimal));
                        dtlocfF.Columns.Add("codjtva", typeof(int));
                        dtlocfF.Columns.Add("nrunic", typeof(int));
                        dtlocfF.Columns.Add("valfur", typeof(decimal));
                        dtlocfF.Columns.Add("anulat", typeof(string));
                        dtlocfF.Columns.Add("retur", typeof(string));
                        dtlocfF.Columns.Add("achitat", typeof(string));
                        dtlocfF.Columns.Add("baza2", typeof(decimal));
                        dtlocfF.Columns.Add("tva2", typeof(decimal));
                        dtlocfF.Columns.Add("baza1", typeof(decimal));
                        dtlocfF.Columns.Add("tva1", typeof(decimal));
                        dtlocfF.Columns.Add("baza3", typeof(decimal));
                        dtlocfF.Columns.Add("tva3", typeof(decimal));
                        foreach (DataRow cfmm in dtlocfF.Rows)
                        {
                            codfact++;
                            cfmm["coddoc"] = codfact;
                            cfmm["nrunic"] = codfact;
                            cfmm["codgesglo"] = 1;
                            cfmm["codjtva"] = 1;
                            cfmm["valfur"] = cfmm["valoare"];
                            cfmm["anulat"] = "N";
                            cfmm["retur"] = "N";
                            decimal restap = Convert.ToDecimal(cfmm["restplat"]);
                            decimal for_tot = Convert.ToDecimal(cfmm["totfact"]);
                            cfmm["achitat"] = restap == 0 ? "D" : "N";
                            cfmm["platit"] = restap == 0 ? for_tot : (for_tot - restap);
                            // Types 2 and 6 are marked as returns and are always recorded as
                            // unpaid with platit 0, whatever restplat says.
                            if (Convert.ToInt16(cfmm["TipFactura"]) == 2 || Convert.ToInt16(cfmm["TipFactura"]) == 6)
                            {
                                cfmm["retur"] = "D";
                                cfmm["achitat"] = "N";
                                cfmm["platit"] = 0;
                            }
                            cfmm["baza1"] = 0;
                            cfmm["tva1"] = 0;
                            cfmm["baza2"] = cfmm["valoare"];
                            cfmm["tva2"] = cfmm["tvadedus"];
                            cfmm["baza3"] = 0;
                            cfmm["tva3"] = 0;
                        }
                        // TipFactura was needed only for the return check, so it is removed before
                        // InsertIntoDBF.
                        dtlocfF.Columns.Remove("TipFactura");
                        InsertIntoDBF(dtlocfF, "fact" + Vpb.WAN, "Select * from fact" + Vpb.WAN + " where .f.", Vpb.AdresaFirma + @"gest\");
                    }

                    // The lines below are read only for the invoices inserted in this run.
                    progressBar.Value = 50;

                    //Se descarca liniile de facturi

                    string mySelTf1d = @"Select Id_fact,DenumireProdusServiciu,0000000 as coddiv,space(50) as obsart,00 as cotatva,0000000 as nrunic,
                                           0 as codartint,cant,pretvanz,valoare,tvadedus,space(4) as contvenit,space(5) as anlvenit,TipFacturaDetaliu,000 as codgest
                                           from 
                                           ( 
                                               Select Id_fact,DenumireProdusServiciu,UnitateMasura as um,cantitate as cant,
                                               pretunitate as pretvanz,isnull(fd.ValoareFaraTva, 0) as valoare, isnull(fd.ValoareTva, 0) as tvadedus, TipFacturaDetaliu
                                               from fact_FacturaDetalii as fd,
                                               (
                                                   SELECT distinct left(Id,36) as Id_fact
                                                   FROM fact_Factura
                                                   where year(DataFactura) = " + Vpb.WAN + @" and tipfactura in (1,2,3,5,6) and TotalFaraTva <> 0
                                               ) as f
                                               where fd.facturaId = f.Id_fact
                                           ) as fff";

                    // Reads every line of the current-year invoices. Literal columns such as
                    // 0000000 as coddiv or space(50) as obsart only create columns with a width,
                    // and the loop below fills them. TipFacturaDetaliu chooses the service slot.
                    DataTable dtlocLF = SqlTableLoader.MkDataTable(mySelTf1d, Vpb.ConexiuneEcologic);
                    // Keeps only lines whose Id_fact is among the invoices just inserted. When
                    // none were new, dtlocfF is an empty table and no line is written, so lines of
                    // invoices that are already local are not duplicated.
                    DataTable dtLiniiNoi = MkDifer(dtlocLF, dtlocfF,"Id_fact",true);
                    if (dtLiniiNoi.Rows.Count > 0)
                    {
                        DataTable dtNRLvb = ImportDBF.Import(Vpb.AdresaFirma+@"gest\", "Select max(nrunic) as nrunic from lfac" + Vpb.WAN );
                        int nrunic = 0;
                        // Line numbers continue after the largest nrunic in the line file,
                        // starting at 1 when it is empty.
                        if(dtNRLvb.Rows.Count>0 && dtNRLvb.Rows[0]["nrunic"]!=System.DBNull.Value) nrunic=Convert.ToInt32(dtNRLvb.Rows[0]["nrunic"]);
                        foreach (DataRow rlinie in dtLiniiNoi.Rows)
                        {
                            nrunic++;
                            string coddiv = "0";
                            string dencontf = "";
                            // Contains is case-sensitive, so only descriptions with AVANS or
                            // STORNO in capitals skip the contract parsing and keep an empty
                            // obsart.
                            if (!rlinie["DenumireProdusServiciu"].ToString().Contains("AVANS") && !rlinie["DenumireProdusServiciu"].ToString().Contains("STORNO"))
                            {
                                int pozctr1 = 0;
                                int pozctr2 = 0;
                                int pozctr3 = 0;
                                int pozctr4 = 0;
                                string cttctr = "";
                                string untctr;
                                string lunctr = "";
                                string anden = "";

                                untctr = rlinie["DenumireProdusServiciu"].ToString().Trim();

                                if (((rlinie["TipFacturaDetaliu"].ToString() == "1") || (rlinie["TipFacturaDetaliu"].ToString() == "3")) && untctr.Contains("contract seria "))
                                {
                                    // The description is expected to read like 'Tarif contract
                                    // seria AB12 pentru luna martie'. 15 and 12 are the lengths of
                                    // 'contract seria ' and 'pentru luna '. The series and the
                                    // month each run to the next space or to the end. That example
                                    // yields obsart 'ctr. seria AB12 pentru martie'. A text without
                                    // 'contract seria ' keeps an empty obsart.
                                    pozctr1 = (untctr.IndexOf("contract seria ") + 15);
                                    pozctr2 = (untctr.IndexOf(" ", pozctr1 + 1));
                                    cttctr = pozctr2 < 0 ? untctr.Substring(pozctr1) : untctr.Substring(pozctr1, pozctr2 - pozctr1);
                                    pozctr3 = (untctr.IndexOf("pentru luna ") + 12);
                                    pozctr2 = (untctr.IndexOf(" ", pozctr3 + 1));
                                    if (pozctr2 < 0)
                                    {
                                        lunctr = untctr.Substring(pozctr3);
                                    }
                                    else
                                    {
                                        lunctr = untctr.Substring(pozctr3, (pozctr2 - pozctr3));
                                    }
                                    // The year part is optional. The check > 0 skips both a
                                    // missing phrase (-1) and one at position 0. When found, the
                                    // word after "pe anul " is added as "/" plus that word.
                                    pozctr4 = untctr.IndexOf("pe anul ");
                                    if (pozctr4 > 0)
                                    {
                                        pozctr4 = pozctr4 + 8;
                                        pozctr2 = (untctr.IndexOf(" ", pozctr4 + 1));
                                        if (pozctr2 < 0)
                                        {
                                            anden = untctr.Substring(pozctr4);
                                        }
                                        else
                                        {
                                            anden = untctr.Substring(pozctr4, (pozctr2 - pozctr4));
                                        }
                                    }
                                    dencontf = "ctr. seria " + cttctr;
                                    dencontf = dencontf + " pentru " + lunctr;
                                    if (!string.IsNullOrEmpty(anden))
                                    {
                                        dencontf = dencontf + "/" + anden;
                                    }
                                }
                            }
                            // Defaults to 21 and is replaced for types 1, 3, 4 and 5, which map to
                            // slots 1, 2, 3 and 4. Any other type keeps coddiv "0" and the blank
                            // placeholders from the query for the revenue accounts.
                            rlinie["cotatva"] = 21;
                            if (rlinie["TipFacturaDetaliu"].ToString() == "1")
                            {
                                coddiv = codart1;
                                rlinie["contvenit"] = ct_art1;
                                rlinie["anlvenit"] = ana_art1;
                                rlinie["cotatva"] = cotaTvaServ1;
                            }
                            if (rlinie["TipFacturaDetaliu"].ToString() == "3")
                            {
                                coddiv = codart2;
                                rlinie["contvenit"] = ct_art2;
                                rlinie["anlvenit"] = ana_art2;
                                rlinie["cotatva"] = cotaTvaServ2;
                            }
                            if (rlinie["TipFacturaDetaliu"].ToString() == "4")
                            {
                                coddiv = codart3;
                                rlinie["contvenit"] = ct_art3;
                                rlinie["anlvenit"] = ana_art3;
                                rlinie["cotatva"] = cotaTvaServ3;
                            }
                            if (rlinie["TipFacturaDetaliu"].ToString() == "5")
                            {
                                coddiv = codart4;
                                rlinie["contvenit"] = ct_art4;
                                rlinie["anlvenit"] = ana_art4;
                                rlinie["cotatva"] = cotaTvaServ4;
                            }
                            // Every imported line gets store 1.
                            rlinie["codgest"] = 1;
                            rlinie["coddiv"] = coddiv;
                            rlinie["obsart"] = dencontf;
                            rlinie["nrunic"] = nrunic;
                        }
                        // These two columns served only to build obsart and choose the slot, so
                        // they are removed before the insert.
                        dtLiniiNoi.Columns.Remove("DenumireProdusServiciu");
                        dtLiniiNoi.Columns.Remove("TipFacturaDetaliu");
                        InsertIntoDBF(dtLiniiNoi, "lfac" + Vpb.WAN, "Select * from lfac" + Vpb.WAN + " where .f.", Vpb.AdresaFirma + @"gest\");
                    }
                }
                catch (Exception exf)
                {
                    AtentionareCuIesire(exf.ToString());
                    return;
                }
            }
            //*********************************************************************************
            //*******************CITESC INCASARI - PLATI CLIENTI DIN WEB***********************

            if (Vpb.bifaCliFaPla[2] == '1')
            {
                // Runs when the third character of Vpb.bifaCliFaPla is '1'. It removes changed or
                // vanished local payments, then imports invoice links and unallocated payment
                // rest.
                try
                {
                    // Reads earlier-year payments linked through a proforma to invoices dated in
                    // the year Vpb.WAN. There is one row for each payment-invoice link: valoare is
                    // the linked amount, totincas the payment total and IncaInPlus the payment's
                    // remaining value.
                    string mySelTi1 = @"SELECT distinct fp.Id_incas,left(ff.Id, 36) as Id_fact,ff.NrFactura as nrfact, 'OP' AS codplat,
                                            fp.Valoare,fp.totincas,fp.IncaInPlus,00 as pozitii,fp.nrdocpl,fp.dataplat,0000000 as nrunic,space(5) as contban, space(5) as codclinc
                                            FROM fact_Factura as ff,
                                            (
                                            Select left(p.Id, 36) as id_incas, f.Id as Id_prof, left(p.NrExtras, 10) as nrdocpl, fapla.valoare,p.valoare as totincas,
                                            FORMAT(p.Dataplata, 'dd.MM.yyyy') as dataplat,p.ValoareRamasa as IncaInPlus
                                            FROM fact_Plata as p,fact_Plata_La_Factura as fapla,fact_Factura as f
                                            where YEAR(p.DataPlata) < " + Vpb.WAN + @" and p.Id = fapla.plataId and fapla.proformaId = f.Id
                                            ) as fp
                                            where ff.proformaId = fp.Id_prof AND YEAR(ff.datafactura) = " + Vpb.WAN + @" order by fp.dataplat";

                    DataTable dtfactinc = SqlTableLoader.MkDataTable(mySelTi1, Vpb.ConexiuneEcologic);

                    // Reads every payment of the year with its client code, with a blank Id_fact
                    // and nrfact 0. These whole-payment rows are both the reference for changes
                    // and the source of advance-payment rows.
                    string mySelTi2 = @"Select DISTINCT left(p.Id, 36) as id_incas,space(36) as Id_fact,0000000000 as nrfact, 'OP' AS codplat, 
                                            p.valoare,0 as totincas,0 as IncaInPlus,00 as pozitii,left(p.NrExtras,10) as nrdocpl,
                                            FORMAT(p.Dataplata, 'dd.MM.yyyy') as dataplat,0000000 as nrunic,space(5) as contban, Cast(rtrim(ltrim(c.cod)) as nchar(5)) as codclinc
                                            FROM fact_Plata as p, gstn_Client as c 
                                            where YEAR(p.DataPlata) = " + Vpb.WAN + @" and c.id = p.clientid order by dataplat";

                    DataTable dtfactpf = SqlTableLoader.MkDataTable(mySelTi2, Vpb.ConexiuneEcologic);

                    // Reads payments of the year linked through a proforma to invoices of any
                    // year, with the same columns as the earlier-year link query so the two can be
                    // combined.
                    string mySelTi3 = @"SELECT distinct fp.Id_incas, left(ff.Id,36) as Id_fact, ff.NrFactura as nrfact, 'OP' AS codplat,
                                           fp.Valoare, fp.totincas, fp.IncaInPlus, 00 as pozitii, fp.nrdocpl, fp.dataplat, 0000000 as nrunic, space(5) as contban, space(5) as codclinc
                                           FROM fact_Factura as ff,
                                           (
                                           Select left(p.Id,36) as id_incas,f.Id as Id_prof,left(p.NrExtras,10) as nrdocpl,fapla.valoare,p.valoare as totincas,
                                           FORMAT(p.Dataplata,'dd.MM.yyyy') as dataplat,p.ValoareRamasa as IncaInPlus
                                           FROM fact_Plata as p,fact_Plata_La_Factura as fapla,fact_Factura as f
                                           where YEAR(p.DataPlata)=" + Vpb.WAN + @" and p.Id = fapla.plataId and fapla.proformaId = f.Id 
                                           ) as fp
                                           where ff.proformaId = fp.Id_prof order by fp.dataplat";

                    DataTable dtfactpfn = SqlTableLoader.MkDataTable(mySelTi3, Vpb.ConexiuneEcologic);

                    //se concateneaza pentru achitari si platpr
                    if (dtfactinc.Rows.Count > 0)
                    {
                        // The earlier-year links are appended after the current-year ones, so
                        // dtfactpfn holds every link that may need importing.
                        foreach (DataRow rw in dtfactinc.Rows)
                        {
                            dtfactpfn.ImportRow(rw);
                        }
                    }

                    //***********SE ELIMINA DIN NE IMPORTURILE CELEA CE SE GASESC IN BAZA DE DATE*************

                    //se citesc incasarile din DBF
                    string cmdSelIn = "SELECT Id_incas, sum(valoare) as valoare from inca" + Vpb.WAN + " where !empty(Id_incas) AND !DELETED() group by id_incas order by Id_incas";
                    // Sums the local value of each payment, leaving out deleted records. The query
                    // is run again after the deletions below.
                    DataTable dtIncRD = ImportDBF.Import(Vpb.AdresaFirma, cmdSelIn);
                    DataView dviw = new DataView(dtfactpf);
                    // Distinct (id_incas, Valoare) pairs from the server, in the same shape as the
                    // local sums.
                    DataTable dtIncRM = dviw.ToTable(true, "id_incas", "Valoare");

                    //se verifica ce inregistrari trebuie sa mai fie adaugate
                    DataTable dtIncDif = MkDifer(dtIncRM, dtIncRD, "Id_incas", true);
                    // DataRowComparer.Default compares rows field by field, so this keeps server
                    // pairs whose id exists locally but whose value differs from the local sum.
                    // Those payments' local rows are deleted so they are imported again.
                    var georDev = dtIncDif.AsEnumerable().Except(dtIncRD.AsEnumerable(), DataRowComparer.Default);
                    if (georDev.Count() > 0)
                    {
                        StringBuilder querysb = new StringBuilder();
                        int count = 0;
                        foreach (DataRow rdd in georDev)
                        {
                            count++;
                            string idIncas = rdd["id_incas"].ToString();
                            // One delete per line, sent through ImportDBF.Export in batches of
                            // 100, with the remainder sent after the loop.
                            querysb.AppendLine(" Delete from inca" + Vpb.WAN + " where id_incas = '" + idIncas + "'");
                            if (count >= 100)
                            {
                                ImportDBF.Export(Vpb.AdresaFirma, querysb.ToString());
                                count = 0;
                                querysb = new StringBuilder();
                            }
                        }
                        if (count > 0) ImportDBF.Export(Vpb.AdresaFirma, querysb.ToString());
                    }

                    // Local payments with no equal pair among the matched server rows are deleted
                    // as well. This covers payments that are gone from the server this year and
                    // payments whose value changed. Earlier-year payments still on the server
                    // (dtfactinc) are kept.
                    var georExt = MkDifer(dtIncRD, dtfactinc, "Id_incas", false).AsEnumerable().Except(dtIncDif.AsEnumerable(), DataRowComparer.Default);
                    if (georExt.Count() > 0)
                    {
                        StringBuilder querysb = new StringBuilder();
                        int count = 0;
                        foreach (DataRow rdd in georExt)
                        {
                            count++;
                            string idIncas = rdd["id_incas"].ToString();
                            querysb.AppendLine(" Delete from inca" + Vpb.WAN + " where id_incas = '" + idIncas + "'");
                            if (count >= 100)
                            {
                                ImportDBF.Export(Vpb.AdresaFirma, querysb.ToString());
                                count = 0;
                                querysb = new StringBuilder();
                            }
                        }
                        if (count > 0) ImportDBF.Export(Vpb.AdresaFirma, querysb.ToString());
                    }

                    //******************SE VERIFICA SUMA ACHITATA DIN FACTURI********************************

                    //se verifica care incasari trebuiesc importate, fata de incasarile ramase dupa stergeri
                    dtIncRD = ImportDBF.Import(Vpb.AdresaFirma, cmdSelIn);
                    // Whole payments of the year that are not in the local file.
                    DataTable dtpfNoi = MkDifer(dtfactpf, dtIncRD, "Id_incas", false);

                    //se adauga incasari
                    DataTable dtDcarCli = MkDifer(dtfactpfn, dtIncRD, "Id_incas", false);

                    // retrieving total number of each group
                    var georCou = from b in dtDcarCli.AsEnumerable().Where(b => b.Field<Decimal>("IncaInPlus") != 0)
                                  group b by b.Field<string>("id_incas")
                                  into g
                                  let count = g.Count()
                                  select new
                                  {
                                      g,
                                      count
                                  };

                    // Counts, for each payment, its link rows with a nonzero IncaInPlus. The query
                    // is deferred, so the grouping runs again on each First call below.
                    var vac = from a in georCou select new { a.g.Key, a.count };

                    // Invoice links and advance payments are written when either table has rows.
                    if (dtDcarCli.Rows.Count > 0 || dtpfNoi.Rows.Count > 0)
                    {
                        // Payment numbers continue after the largest local nrunic, shared by link
                        // rows and advance rows.
                        DataTable dtNRLvb = ImportDBF.Import(Vpb.AdresaFirma, "Select max(nrunic) as nrunic from inca" + Vpb.WAN);
                        int nrunic = 0;
                        if (dtNRLvb.Rows.Count > 0 && dtNRLvb.Rows[0]["nrunic"] != System.DBNull.Value) nrunic = Convert.ToInt32(dtNRLvb.Rows[0]["nrunic"]);
                        String id_incas = "xyz";
                        String id_last = "xyz";
                        decimal incarem;
                        decimal incapplus;
                        incarem = 0.0m;
                        incapplus = 0.0m;
                        int nrpoz = 0;
                        // The two tables go into one DataSet so a relation can connect each link
                        // row (parent) to its whole-payment row (child) by id_incas.
                        DataSet ds = new DataSet();
                        ds.Tables.Add(dtDcarCli);
                        ds.Tables.Add(dtpfNoi);
                        //relations between the two tables
                        string relationName = "Incasari";
                        DataRelation relnew = new DataRelation(relationName,
                        //one value on parent table
                        dtDcarCli.Columns["id_incas"],
                        //many values on child table
                        dtpfNoi.Columns["id_incas"],
                        //true creates the constraints of the relation
                        true);
                        // Turned off before the relation is added, because a payment with several
                        // links repeats its id_incas in the parent column, which the relation's
                        // unique constraint would otherwise reject.
                        ds.EnforceConstraints = false;
                        ds.Relations.Add(relnew);

                        //iterate through the relations of the table we want
                        foreach (DataRelation relClient in dtDcarCli.ChildRelations)
                        {
                            //iterate through all the rows of the table
                            foreach (DataRow rrcli in dtDcarCli.Rows)
                            {
                                nrunic++;
                                // Every imported payment row gets contban "5" and the next nrunic.
                                rrcli["contban"] = "5";
                                rrcli["nrunic"] = nrunic;
                                id_incas = rrcli["id_incas"].ToString();
                                //se verifica daca trece la alta incasare
                                if (id_incas != id_last) nrpoz = 0;
                                //IncaInPlus
                                incapplus = Convert.ToDecimal(rrcli["IncaInPlus"]);
                                //se verifica daca exista valoare in plus
                                if (incapplus != 0)
                                {
                                    //se actualizeaza campurile:
                                    nrpoz++;

                                    // The surplus goes to the payment's last link row. nrpoz
                                    // restarts at 0 whenever id_incas differs from the previous
                                    // row, so this relies on a payment's rows being adjacent.
                                    // Example: links 300 and 200 with IncaInPlus 50 give the
                                    // second row 250.
                                    int positions = vac.First(x => x.Key == id_incas).count;
                                    if (nrpoz == positions)
                                    {
                                        //se actualizeaza campul incarem
                                        incarem = Convert.ToDecimal(rrcli["valoare"]);
                                        rrcli["valoare"] = incarem + incapplus;
                                    }
                                }
                                //se citesc liniile din mater
                                DataRow[] childRows;
                                childRows = rrcli.GetChildRows(relClient);
                                //se verifica daca are linii facturate
                                if (childRows.Any())
                                {
                                    // Each link's value, including any surplus, is subtracted from
                                    // the whole-payment row. Example: a payment of 550 with links
                                    // 300 and 250 leaves 0. A payment of 500 with one link of 300
                                    // and no surplus leaves 200 as an advance.
                                    childRows[0]["valoare"] = Convert.ToDecimal(childRows[0]["valoare"]) - Convert.ToDecimal(rrcli["valoare"]);
                                }
                                id_last = id_incas;
                            }
                        }

                        //se adauga platile in avans
                        DataRow[] foundRowspac = dtpfNoi.Select("valoare <> 0");
                        if (foundRowspac.Any())
                        {
                            // CopyToDataTable makes copies, so the numbers set below go onto the
                            // copies that ImportRow adds to dtDcarCli.
                            DataTable dtpfNoiRs = foundRowspac.CopyToDataTable();
                            foreach (DataRow rrcli in dtpfNoiRs.Rows)
                            {
                                nrunic++;
                                rrcli["contban"] = "5";
                                rrcli["nrunic"] = nrunic;
                                dtDcarCli.ImportRow(rrcli);
                            }
                        }

                        // These working columns were used only for the computation above, so they
                        // are removed before the insert.
                        dtDcarCli.Columns.Remove("IncaInPlus");
                        dtDcarCli.Columns.Remove("totincas");
                        dtDcarCli.Columns.Remove("pozitii");

                        // The payments are inserted in the order of their date.
                        dtDcarCli = SortezDupaData(dtDcarCli, "dataplat", "");
                        // Link rows and advance rows go in together, sorted by payment date.
                        InsertIntoDBF(dtDcarCli, "inca" + Vpb.WAN, "Select * from inca" + Vpb.WAN + " where .f.", Vpb.AdresaFirma);
                    }
                }
                catch (Exception exh)
                {
                    AtentionareCuIesire(exh.ToString());
                    return;
                }
            }
            //****************************************************************
            progressBar.Value = 100;
            // The notice closes itself after 10 seconds, then the application exits.
            AutoClosingMessageBox.Show("Operatiune import terminata!", "Gata", 10000);
            Application.Exit();
        }

        #region [ Functii ]

        /// <summary>
        /// Builds xBase insert statements for every row of tb and sends them in batches of 100.
        /// Values are formatted by the target column's type, read from the schema that cmdSelect
        /// returns.
        /// </summary>
        public void InsertIntoDBF(DataTable tb, string nameDBF, string cmdSelect, string pathDBF)
        {
            // cmdSelect is expected to be a "where .f." query, so only the target's column layout
            // comes back.
            DataTable dtt = ImportDBF.Import(pathDBF, cmdSelect);
            DataColumnCollection mList = dtt.Columns;
            string columns = "";
            string records = "";

            foreach (DataColumn nc in tb.Columns)
            {
                columns = columns + Fsir.Virgula(columns, ",") + nc.ColumnName;
                // Every column of tb must exist in the target. A missing one throws "Lipsa
                // campul", which ends the calling phase through its catch.
                if (!mList.Contains(nc.ColumnName))
                {
                    throw new Exception("Lipsa campul " + nc.ColumnName);
                }
            }

            StringBuilder sb = new StringBuilder();
            int count = 0;
            foreach (DataRow row in tb.Rows)
            {
                foreach (DataColumn nc in tb.Columns)
                {
                    string cval = row[nc.ColumnName].ToString();
                    // The type comes from the DBF column, not from tb, so a text date in tb is
                    // still written as a date literal.
                    string tipColoana = dtt.Columns[nc.ColumnName].DataType.ToString().Replace("System.", "");
                    // Apostrophes are doubled before the switch, so quoted text keeps them as
                    // literal characters.
                    if (cval.Contains("'")) cval = cval.Replace("'", "''");
                    switch (tipColoana)
                    {
                        case "DateTime":
                            // Dates become xBase date literals with a caret, built from the
                            // converted value.
                            cval = "{^" + Convert.ToDateTime(row[nc]).ToString("yyyy.MM.dd") + "}";
                            break;

                        case "String":
                            cval = "'" + cval + "'";
                            break;

                        case "Boolean":
                            // Uses the first letter of the value's text, so "True" becomes .T. and
                            // "False" becomes .F.
                            cval = "." + cval.Substring(0, 1) + ".";
                            break;
                    }
                    // Other types, such as numbers, are written as their text without quotes.
                    records = records + Fsir.Virgula(records, ",") + cval;
                }
                count++;
                // Each statement takes its own line, and the same column list is used for every
                // row.
                sb.AppendLine("Insert into " + nameDBF + " (" + columns + ") values (" + records + ")");
                if (count >= 100)
                {
                    ImportDBF.Export(pathDBF, sb.ToString());
                    count = 0;
                    sb = new StringBuilder();
                }
                records = "";
            }
            // Sends the last batch of fewer than 100 statements.
            if (count > 0) ImportDBF.Export(pathDBF, sb.ToString());
        }

        public void AtentionareCuIesire(string meserr)
        {
            // The error box closes itself after 20 seconds, and then the application exits.
            // Callers return right after this call because Exit returns to them.
            AutoClosingMessageBox.Show(meserr,
            "Eroare", 20000);
            Application.Exit();
        }

        /// <summary>
        /// Builds one SQL Server style INSERT per row of dtOne, taking column j's type from the
        /// TYPE field of row j of dtColumn. Values are therefore matched to types by position.
        /// </summary>
        public void SaveToDb(DataTable dtOne, string TableName, DataTable dtColumn)
        {
            if (dtOne.Rows.Count > 0)
            {
                for (int i = 0; i < dtOne.Rows.Count; i++)
                {
                    string strQuery = "INSERT INTO [" + TableName + "] VALUES(";
                    for (int j = 0; j < dtColumn.Rows.Count; j++)
                    {
                        // After the last column's value, the literal 'true' is added as one more
                        // value before the closing parenthesis.
                        if (j == dtColumn.Rows.Count - 1)
                        {
                            if (dtColumn.Rows[j]["TYPE"].ToString().ToLower() == "boolean" || dtColumn.Rows[j]["TYPE"].ToString().ToLower() == "logical")
                            {
                                // Empty or blank values get a default by type: 'False' for
                                // logical, '' for text, '0' for byte, null for dates and 0 for
                                // anything else. Text values have their apostrophes removed.
                                if (string.IsNullOrWhiteSpace(dtOne.Rows[i][j].ToString()))
                                    strQuery = strQuery + "'False','true')";
                                else
                                    strQuery = strQuery + "'" + dtOne.Rows[i][j].ToString() + "','true')";
                            }
                            else if (dtColumn.Rows[j]["TYPE"].ToString().ToLower() == "string")
                            {
                                if (string.IsNullOrWhiteSpace(dtOne.Rows[i][j].ToString()))
                                    strQuery = strQuery + "'','true')";
                                else
                                    strQuery = strQuery + "'" + dtOne.Rows[i][j].ToString().Replace("'", "") + "','true')";
                            }
                            else if (dtColumn.Rows[j]["TYPE"].ToString().ToLower() == "byte")
                            {
                                if (string.IsNullOrWhiteSpace(dtOne.Rows[i][j].ToString()))
                                    strQuery = strQuery + "'0','true')";
                                else
                                    strQuery = strQuery + "'" + System.Text.Encoding.ASCII.GetBytes(dtOne.Rows[i][j].ToString()) + "','true')";
                            }
                            else if (dtColumn.Rows[j]["TYPE"].ToString().ToLower() == "character")
                            {
                                if (string.IsNullOrWhiteSpace(dtOne.Rows[i][j].ToString()))
                                    strQuery = strQuery + "'','true')";
                                else
                                    strQuery = strQuery + "'" + dtOne.Rows[i][j].ToString().Replace("'", "") + "','true')";
                            }
                            else if (dtColumn.Rows[j]["TYPE"].ToString().ToLower() == "datetime" || dtColumn.Rows[j]["TYPE"].ToString().ToLower() == "date")
                            {
                                // Dates are parsed and written back in the current culture's text
                                // form, inside quotes.
                                if (string.IsNullOrWhiteSpace(dtOne.Rows[i][j].ToString()))
                                    strQuery = strQuery + "null,'true')";
                                else
                                    strQuery = strQuery + "'" + DateTime.Parse(dtOne.Rows[i][j].ToString()) + "','true')";
                            }
                            else
                            {
                                if (string.IsNullOrWhiteSpace(dtOne.Rows[i][j].ToString()))
                                    strQuery = strQuery + "0,'true')";
                                else
                                    strQuery = strQuery + dtOne.Rows[i][j].ToString() + ",'true')";
                            }
                        }
                        else
                        {
                            if (dtColumn.Rows[j]["TYPE"].ToString().ToLower() == "boolean"
                                    || dtColumn.Rows[j]["TYPE"].ToString().ToLower() == "logical")
                            {
                                if (string.IsNullOrWhiteSpace(dtOne.Rows[i][j].ToString()))
                                    strQuery = strQuery + "'False',";
                                else
                                    strQuery = strQuery + "'" + dtOne.Rows[i][j].ToString() + "',";
                            }
                            else if (dtColumn.Rows[j]["TYPE"].ToString().ToLower() == "string")
                            {
                                if (string.IsNullOrWhiteSpace(dtOne.Rows[i][j].ToString()))
                                    strQuery = strQuery + "'',";
                                else
                                    strQuery = strQuery + "'" + dtOne.Rows[i][j].ToString().Replace("'", "") + "',";
                            }
                            else if (dtColumn.Rows[j]["TYPE"].ToString().ToLower() == "byte")
                            {
                                if (string.IsNullOrWhiteSpace(dtOne.Rows[i][j].ToString()))
                                    strQuery = strQuery + "'0',";
                                else
                                    strQuery = strQuery + "'" + System.Text.Encoding.ASCII.GetBytes(dtOne.Rows[i][j].ToString()) + "',";
                            }
                            else if (dtColumn.Rows[j]["TYPE"].ToString().ToLower() == "character")
                            {
                                if (string.IsNullOrWhiteSpace(dtOne.Rows[i][j].ToString()))
                                    strQuery = strQuery + "'',";
                                else
                                    strQuery = strQuery + "'" + dtOne.Rows[i][j].ToString().Replace("'", "") + "',";
                            }
                            else if (dtColumn.Rows[j]["TYPE"].ToString().ToLower() == "datetime" || dtColumn.Rows[j]["TYPE"].ToString().ToLower() == "date")
                            {
                                if (string.IsNullOrWhiteSpace(dtOne.Rows[i][j].ToString()))
                                    strQuery = strQuery + "null,";
                                else
                                    strQuery = strQuery + "'" + DateTime.Parse(dtOne.Rows[i][j].ToString()) + "',";
                            }
                            else
                            {
                                if (string.IsNullOrWhiteSpace(dtOne.Rows[i][j].ToString()))
                                    strQuery = strQuery + "0,";
                                else
                                    strQuery = strQuery + dtOne.Rows[i][j].ToString() + ",";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds comma-separated text: a header of column names, then one line per row.
        /// </summary>
        public void ConvertDataTableToCsvFile(DataTable dtData, string fisalv)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < dtData.Columns.Count; i++)
            {
                // Commas inside names and values are replaced with semicolons so they cannot split
                // a field.
                if (i == dtData.Columns.Count - 1)
                    sb.Append(dtData.Columns[i].ColumnName.ToString().Replace(",", ";"));
                else
                    sb.Append(dtData.Columns[i].ColumnName.ToString().Replace(",", ";") + ',');
            }

            sb.Append(Environment.NewLine);
            for (int i = 0; i < dtData.Rows.Count; i++)
            {
                for (int j = 0; j < dtData.Columns.Count; j++)
                {
                    if (j == dtData.Columns.Count - 1)
                        sb.Append(dtData.Rows[i][j].ToString().Replace(",", ";"));
                    else
                        sb.Append(dtData.Rows[i][j].ToString().Replace(",", ";") + ',');
                }
                // No line break follows the last row.
                if (i != dtData.Rows.Count - 1)
                    sb.Append(Environment.NewLine);
            }
        }

        public void SaveData(StringBuilder data, string filePath)
        {
            // false overwrites any existing file. Encoding.UTF8 writes a byte-order mark, and
            // WriteLine adds a final line break after the data.
            using (StreamWriter file = new StreamWriter(filePath, false, Encoding.UTF8))
            {
                file.WriteLine(data);
            }
        }
        #endregion
    }

}
