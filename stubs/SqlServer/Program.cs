// Stand-in for Microsoft SQL Server, which cannot be had here: a small TDS 7.4 listener on
// 127.0.0.1 that hands each login and each SQL batch on to PostgreSQL (Npgsql), so that Ecologic's
// own code and Mono's System.Data.SqlClient run unchanged. Only the part of TDS that SqlClient uses
// for a login and a SqlDataAdapter.Fill: PRELOGIN (no encryption), LOGIN7, SQL batch, attention.
// The T-SQL is run as PostgreSQL SQL; "SELECT TOP n" becomes "LIMIT n", and schema.sql creates the
// functions PostgreSQL lacks (ISNULL, IIF, FORMAT, YEAR, SPACE) and the web application's tables.
// Start: dotnet SqlServer.dll <port> [PostgreSQL host, default 127.0.0.1] [default database, default postgres]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;

namespace SqlServer
{
    internal static class Program
    {
        static string hostPg, bazaImplicita;

        static void Main(string[] args)
        {
            hostPg = args.Length > 1 ? args[1] : "127.0.0.1";
            bazaImplicita = args.Length > 2 ? args[2] : "postgres";
            TcpListener server = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            server.Start();
            Console.WriteLine("SqlServer: asculta pe 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = server.AcceptTcpClient();
                new Thread(() => new Sesiune(client).Ruleaza()) { IsBackground = true }.Start();
            }
        }

        class Sesiune
        {
            const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Atentie = 0x06, Raspuns = 0x04;
            static readonly byte[] Colatie = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
            readonly TcpClient client;
            readonly NetworkStream ns;
            NpgsqlConnection pg;
            byte idPachet;

            public Sesiune(TcpClient client) { this.client = client; ns = client.GetStream(); }

            public void Ruleaza()
            {
                try
                {
                    byte tip;
                    byte[] date;
                    while ((date = CitestePachete(out tip)) != null)
                    {
                        if (tip == PreLogin) Trimite(PreLogin, RaspunsPreLogin());
                        else if (tip == Login7) Autentifica(date);
                        else if (tip == SqlBatch) Executa(date);
                        else if (tip == Atentie) Trimite(Raspuns, Done(0x0020, 0, 0));
                        else break;
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is SocketException) { }
                finally
                {
                    pg?.Dispose();
                    client.Close();
                }
            }

            // ---- pachete ----
            byte[] CitestePachete(out byte tip)
            {
                tip = 0;
                MemoryStream ms = new MemoryStream();
                byte[] antet = new byte[8];
                do
                {
                    if (!Citeste(antet, 8)) return null;
                    tip = antet[0];
                    byte[] corp = new byte[(antet[2] << 8 | antet[3]) - 8];
                    if (!Citeste(corp, corp.Length)) return null;
                    ms.Write(corp, 0, corp.Length);
                } while ((antet[1] & 0x01) == 0);
                return ms.ToArray();
            }

            bool Citeste(byte[] b, int n)
            {
                for (int k = 0; k < n;)
                {
                    int r = ns.Read(b, k, n - k);
                    if (r <= 0) return false;
                    k += r;
                }
                return true;
            }

            void Trimite(byte tip, byte[] date)
            {
                // Packets are always cut at 4096 bytes, and the login reports that size whatever
                // the client asked for. SQL Server uses the packet size the client requests.
                const int max = 4096 - 8;
                int p = 0;
                do
                {
                    int n = Math.Min(max, date.Length - p);
                    byte[] pachet = new byte[n + 8];
                    pachet[0] = tip;
                    pachet[1] = (byte)(p + n >= date.Length ? 0x01 : 0x00);
                    pachet[2] = (byte)((n + 8) >> 8);
                    pachet[3] = (byte)(n + 8);
                    pachet[6] = ++idPachet;
                    Array.Copy(date, p, pachet, 8, n);
                    ns.Write(pachet, 0, pachet.Length);
                    p += n;
                } while (p < date.Length);
            }

            static byte[] RaspunsPreLogin()
            {
                // VERSION, ENCRYPTION = not supported, INSTOPT, THREADID, MARS, terminator; then the data.
                byte[][] optiuni = { new byte[] { 11, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
                MemoryStream ms = new MemoryStream();
                int pozitie = optiuni.Length * 5 + 1;
                for (int i = 0; i < optiuni.Length; i++)
                {
                    ms.WriteByte((byte)i);
                    ms.WriteByte((byte)(pozitie >> 8)); ms.WriteByte((byte)pozitie);
                    ms.WriteByte(0); ms.WriteByte((byte)optiuni[i].Length);
                    pozitie += optiuni[i].Length;
                }
                ms.WriteByte(0xFF);
                foreach (byte[] o in optiuni) ms.Write(o, 0, o.Length);
                return ms.ToArray();
            }

            // ---- autentificare ----
            void Autentifica(byte[] d)
            {
                string Camp(int poz, bool parola = false)
                {
                    int o = BitConverter.ToUInt16(d, poz), n = BitConverter.ToUInt16(d, poz + 2) * 2;
                    byte[] b = new byte[n];
                    Array.Copy(d, o, b, 0, n);
                    if (parola)
                        for (int i = 0; i < n; i++) { int x = b[i] ^ 0xA5; b[i] = (byte)((x << 4 | x >> 4) & 0xFF); }
                    return Encoding.Unicode.GetString(b);
                }
                string user = Camp(40), parolaText = Camp(44, true), baza = Camp(68);
                if (baza == "") baza = bazaImplicita;
                try
                {
                    pg = new NpgsqlConnection(new NpgsqlConnectionStringBuilder { Host = hostPg, Username = user, Password = parolaText, Database = baza, Pooling = false }.ConnectionString);
                    pg.Open();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("SqlServer: login refuzat pentru " + user + ": " + ex.Message);
                    Trimite(Raspuns, Concat(Eroare(18456, 14, "Login failed for user '" + user + "'."), Done(0x0002, 0, 0)));
                    return;
                }
                MemoryStream ms = new MemoryStream();
                Scrie(ms, EnvChange(1, BVarchar(baza), BVarchar("master")));
                Scrie(ms, EnvChange(7, Concat(new byte[] { 5 }, Colatie), new byte[] { 0 }));
                Scrie(ms, EnvChange(4, BVarchar("4096"), BVarchar("4096")));
                byte[] ack = Concat(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 }, BVarchar("Microsoft SQL Server"), new byte[] { 11, 0, 0, 0 });
                Scrie(ms, Token(0xAD, ack));
                Scrie(ms, Done(0, 0, 0));
                Trimite(Raspuns, ms.ToArray());
            }

            // ---- comenzi ----
            void Executa(byte[] d)
            {
                int antete = BitConverter.ToInt32(d, 0);
                string sql = Encoding.Unicode.GetString(d, antete, d.Length - antete);
                // Only a TOP followed by a plain number at the very start of the batch is
                // rewritten. TOP (n), or TOP inside a subquery or a later statement, reaches
                // PostgreSQL unchanged, although SQL Server would accept all of them.
                Match top = Regex.Match(sql, @"^\s*select\s+top\s+(\d+)\s", RegexOptions.IgnoreCase);
                if (top.Success) sql = "SELECT " + sql.Substring(top.Length).TrimEnd().TrimEnd(';') + " LIMIT " + top.Groups[1].Value;
                MemoryStream ms = new MemoryStream();
                try
                {
                    using (NpgsqlCommand cmd = new NpgsqlCommand(sql, pg))
                    using (NpgsqlDataReader r = cmd.ExecuteReader())
                    {
                        do
                        {
                            if (r.FieldCount == 0) { Scrie(ms, Done(0x0010 | 0x0001, 0xC1, Math.Max(r.RecordsAffected, 0))); continue; }
                            Coloana[] col = Coloane(r);
                            List<object[]> randuri = new List<object[]>();
                            while (r.Read())
                            {
                                object[] v = new object[r.FieldCount];
                                r.GetValues(v);
                                randuri.Add(v);
                            }
                            Scrie(ms, ColMetadata(col));
                            foreach (object[] v in randuri) Scrie(ms, Rand(col, v));
                            Scrie(ms, Done(0x0010 | 0x0001, 0xC1, randuri.Count));
                        } while (r.NextResult());
                    }
                    // the last DONE of the batch has no DONE_MORE bit
                    byte[] rez = ms.ToArray();
                    if (rez.Length >= 13) rez[rez.Length - 12] &= 0xFE;
                    Trimite(Raspuns, rez.Length > 0 ? rez : Done(0, 0xC1, 0));
                }
                catch (Exception ex) when (ex is NpgsqlException || ex is InvalidOperationException || ex is NotSupportedException)
                {
                    string mesaj = ex is PostgresException pe ? pe.MessageText : ex.Message;
                    // Every failure is reported as error 50000 with severity 16 and PostgreSQL's
                    // message, not with the error number SQL Server would give.
                    Trimite(Raspuns, Concat(Eroare(50000, 16, mesaj), Done(0x0002, 0xC1, 0)));
                }
            }

            enum Tip { Int, Decimal, Text, Data, Bit, Real }

            class Coloana { public string Nume; public Tip Tip; public int Lung; public byte Precizie, Scala; }

            static Coloana[] Coloane(NpgsqlDataReader r)
            {
                var schema = r.GetColumnSchema();
                Coloana[] c = new Coloana[r.FieldCount];
                for (int i = 0; i < c.Length; i++)
                {
                    Type t = r.GetFieldType(i);
                    c[i] = new Coloana { Nume = r.GetName(i) };
                    if (t == typeof(short) || t == typeof(int) || t == typeof(long)) { c[i].Tip = Tip.Int; c[i].Lung = t == typeof(short) ? 2 : t == typeof(int) ? 4 : 8; }
                    else if (t == typeof(decimal))
                    {
                        c[i].Tip = Tip.Decimal;
                        c[i].Precizie = (byte)Math.Min(38, schema[i].NumericPrecision ?? 38);
                        c[i].Scala = (byte)(schema[i].NumericScale ?? 4);
                    }
                    else if (t == typeof(DateTime) || t == typeof(DateTimeOffset)) c[i].Tip = Tip.Data;
                    else if (t == typeof(bool)) c[i].Tip = Tip.Bit;
                    else if (t == typeof(double) || t == typeof(float)) c[i].Tip = Tip.Real;
                    else c[i].Tip = Tip.Text;
                }
                return c;
            }

            static byte[] ColMetadata(Coloana[] col)
            {
                MemoryStream ms = new MemoryStream();
                ms.WriteByte(0x81);
                Scrie(ms, BitConverter.GetBytes((ushort)col.Length));
                foreach (Coloana c in col)
                {
                    // Every column is flagged nullable, whatever the source column allows.
                    Scrie(ms, new byte[] { 0, 0, 0, 0, 0x01, 0x00 }); // user type, flags: nullable
                    switch (c.Tip)
                    {
                        case Tip.Int: Scrie(ms, new byte[] { 0x26, (byte)c.Lung }); break;
                        case Tip.Decimal: Scrie(ms, new byte[] { 0x6A, 17, c.Precizie, c.Scala }); break;
                        case Tip.Data: Scrie(ms, new byte[] { 0x6F, 8 }); break;
                        case Tip.Bit: Scrie(ms, new byte[] { 0x68, 1 }); break;
                        case Tip.Real: Scrie(ms, new byte[] { 0x6D, 8 }); break;
                        // Text and every other type not mapped above are sent as nvarchar(4000),
                        // and their values are cut to 4000 characters. SQL Server returns longer
                        // values whole.
                        default: Scrie(ms, Concat(new byte[] { 0xE7, 0x40, 0x1F }, Colatie)); break; // nvarchar(4000)
                    }
                    Scrie(ms, BVarchar(c.Nume));
                }
                return ms.ToArray();
            }

            static byte[] Rand(Coloana[] col, object[] v)
            {
                MemoryStream ms = new MemoryStream();
                ms.WriteByte(0xD1);
                for (int i = 0; i < col.Length; i++)
                {
                    if (v[i] == null || v[i] is DBNull)
                    {
                        Scrie(ms, col[i].Tip == Tip.Text ? new byte[] { 0xFF, 0xFF } : new byte[] { 0 });
                        continue;
                    }
                    switch (col[i].Tip)
                    {
                        case Tip.Int:
                            long n = Convert.ToInt64(v[i]);
                            ms.WriteByte((byte)col[i].Lung);
                            Scrie(ms, col[i].Lung == 2 ? BitConverter.GetBytes((short)n) : col[i].Lung == 4 ? BitConverter.GetBytes((int)n) : BitConverter.GetBytes(n));
                            break;
                        case Tip.Decimal:
                            decimal d = Math.Round((decimal)v[i], col[i].Scala);
                            BigInteger m = BigInteger.Abs(new BigInteger(d * (decimal)Math.Pow(10, col[i].Scala)));
                            byte[] b = new byte[16];
                            byte[] mb = m.ToByteArray();
                            Array.Copy(mb, b, Math.Min(16, mb.Length));
                            ms.WriteByte(17);
                            ms.WriteByte((byte)(d < 0 ? 0 : 1));
                            Scrie(ms, b);
                            break;
                        case Tip.Data:
                            DateTime dt = v[i] is DateTimeOffset o ? o.DateTime : (DateTime)v[i];
                            TimeSpan z = dt - new DateTime(1900, 1, 1);
                            ms.WriteByte(8);
                            Scrie(ms, BitConverter.GetBytes((int)Math.Floor(z.TotalDays)));
                            Scrie(ms, BitConverter.GetBytes((uint)Math.Round((z.TotalDays - Math.Floor(z.TotalDays)) * 86400 * 300)));
                            break;
                        case Tip.Bit: Scrie(ms, new byte[] { 1, (byte)((bool)v[i] ? 1 : 0) }); break;
                        case Tip.Real: ms.WriteByte(8); Scrie(ms, BitConverter.GetBytes(Convert.ToDouble(v[i]))); break;
                        default:
                            string s = v[i] is IFormattable f ? f.ToString(null, System.Globalization.CultureInfo.InvariantCulture) : v[i].ToString();
                            if (s.Length > 4000) s = s.Substring(0, 4000);
                            Scrie(ms, BitConverter.GetBytes((ushort)(s.Length * 2)));
                            Scrie(ms, Encoding.Unicode.GetBytes(s));
                            break;
                    }
                }
                return ms.ToArray();
            }

            // ---- jetoane ----
            static byte[] Token(byte tip, byte[] date) { return Concat(new[] { tip }, BitConverter.GetBytes((ushort)date.Length), date); }
            static byte[] EnvChange(byte tip, byte[] nou, byte[] vechi) { return Token(0xE3, Concat(new[] { tip }, nou, vechi)); }

            static byte[] Done(ushort stare, ushort comanda, long randuri)
            {
                return Concat(new byte[] { 0xFD }, BitConverter.GetBytes(stare), BitConverter.GetBytes(comanda), BitConverter.GetBytes(randuri));
            }

            static byte[] Eroare(int numar, byte clasa, string mesaj)
            {
                return Token(0xAA, Concat(BitConverter.GetBytes(numar), new byte[] { 1, clasa }, BitConverter.GetBytes((ushort)mesaj.Length), Encoding.Unicode.GetBytes(mesaj),
                    BVarchar("stubs-SqlServer"), BVarchar(""), BitConverter.GetBytes(1)));
            }

            static byte[] BVarchar(string s) { return Concat(new[] { (byte)s.Length }, Encoding.Unicode.GetBytes(s)); }
            static byte[] Concat(params byte[][] p) { return p.SelectMany(x => x).ToArray(); }
            static void Scrie(Stream s, byte[] b) { s.Write(b, 0, b.Length); }
        }
    }
}
