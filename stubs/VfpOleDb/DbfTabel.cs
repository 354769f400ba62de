// Stand-in for the Visual FoxPro OLE DB provider (see OleDb.cs): one FoxPro/dBase table file.
// Header, field descriptors (C, N, F, D, L, I), deleted flag, Windows-1250 text; appending a record
// updates the record count in the header, DELETE marks a record with '*', UPDATE rewrites fields in place.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace System.Data.OleDb
{
    internal class DbfCamp
    {
        public string Nume;
        public char Tip;
        public int Deplasare, Lungime, Zecimale;

        public Type TipNet
        {
            // Every field type other than C, D, L and I, including memo, currency and datetime, is
            // treated as a number here, while the Visual FoxPro provider reads each as its own
            // type.
            get { return Tip == 'C' ? typeof(string) : Tip == 'D' ? typeof(DateTime) : Tip == 'L' ? typeof(bool) : Tip == 'I' ? typeof(int) : typeof(decimal); }
        }

        // OLE DB type codes, as the provider reports them in GetSchema(Columns).
        public int CodOleDb
        {
            get { return Tip == 'C' ? 129 : Tip == 'D' ? 133 : Tip == 'L' ? 11 : Tip == 'I' ? 3 : 131; }
        }
    }

    internal class DbfTabel
    {
        /// <summary>
        /// Text is always decoded as Windows-1250, whatever code page the table header names. The
        /// provider follows the table's code page.
        /// </summary>
        static readonly Encoding Cod = Encoding.GetEncoding(1250);
        public string Nume, Fisier;
        public List<DbfCamp> Campuri = new List<DbfCamp>();
        int nrInreg, lungAntet, lungInreg;
        byte[] date;

        public static DbfTabel Deschide(string folder, string nume, bool scriere)
        {
            string fisier = null;
            foreach (string f in Directory.GetFiles(folder))
                if (Path.GetFileName(f).Equals(nume + ".dbf", StringComparison.OrdinalIgnoreCase))
                    fisier = f;
            if (fisier == null)
                throw new OleDbException(OleDbException.Eroare, "File '" + nume.ToLower() + ".dbf' does not exist.");
            DbfTabel t = new DbfTabel { Nume = nume.ToLower(), Fisier = fisier };
            try
            {
                using (FileStream fs = new FileStream(fisier, FileMode.Open, scriere ? FileAccess.ReadWrite : FileAccess.Read, FileShare.Read))
                {
                    t.date = new byte[fs.Length];
                    fs.Read(t.date, 0, t.date.Length);
                }
            }
            catch (UnauthorizedAccessException)
            {
                throw new OleDbException(OleDbException.NuSePoateDeschide, "Cannot open file " + t.Nume + ".dbf.");
            }
            catch (IOException)
            {
                throw new OleDbException(OleDbException.Eroare, "File is in use by another user.");
            }
            t.nrInreg = BitConverter.ToInt32(t.date, 4);
            t.lungAntet = BitConverter.ToUInt16(t.date, 8);
            t.lungInreg = BitConverter.ToUInt16(t.date, 10);
            int depl = 1;
            for (int p = 32; p < t.lungAntet && t.date[p] != 0x0D; p += 32)
            {
                DbfCamp c = new DbfCamp
                {
                    Nume = Encoding.ASCII.GetString(t.date, p, 11).TrimEnd('\0', ' ').ToLower(),
                    Tip = (char)t.date[p + 11],
                    Deplasare = depl,
                    Lungime = t.date[p + 16],
                    Zecimale = t.date[p + 17]
                };
                depl += c.Lungime;
                t.Campuri.Add(c);
            }
            return t;
        }

        public int NrInregistrari { get { return nrInreg; } }

        public bool EsteSters(int i) { return date[lungAntet + i * lungInreg] == '*'; }

        public object Valoare(int i, DbfCamp c)
        {
            int p = lungAntet + i * lungInreg + c.Deplasare;
            if (c.Tip == 'I') return BitConverter.ToInt32(date, p);
            string s = Cod.GetString(date, p, c.Lungime);
            switch (c.Tip)
            {
                case 'C': return s;
                case 'L': return "TtYy".IndexOf(s[0]) >= 0;
                case 'D':
                    if (s.Trim() == "") return DBNull.Value;
                    return DateTime.ParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture);
                default:
                    decimal v;
                    return decimal.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0m;
            }
        }

        public DbfCamp Camp(string nume)
        {
            foreach (DbfCamp c in Campuri)
                if (c.Nume.Equals(nume, StringComparison.OrdinalIgnoreCase)) return c;
            throw new OleDbException(OleDbException.Sintaxa, "Column '" + nume + "' is not found.");
        }

        // Appends one record; the fields not given stay blank.
        public void Adauga(Dictionary<DbfCamp, object> valori)
        {
            byte[] inreg = new byte[lungInreg];
            for (int k = 0; k < inreg.Length; k++) inreg[k] = (byte)' ';
            foreach (KeyValuePair<DbfCamp, object> kv in valori)
            {
                byte[] b = Codifica(kv.Key, kv.Value);
                Array.Copy(b, 0, inreg, kv.Key.Deplasare, b.Length);
            }
            // Only the record count in the header is updated. The last-update date and any index
            // file are left untouched, whereas Visual FoxPro updates both when it appends a
            // record.
            using (FileStream fs = Scrie())
            {
                fs.Position = lungAntet + (long)nrInreg * lungInreg;
                fs.Write(inreg, 0, inreg.Length);
                fs.WriteByte(0x1A);
                nrInreg++;
                fs.Position = 4;
                fs.Write(BitConverter.GetBytes(nrInreg), 0, 4);
            }
        }

        // Rewrites the given fields of the given records; all values are encoded before anything is written.
        public void Modifica(Dictionary<int, Dictionary<DbfCamp, object>> valori)
        {
            List<KeyValuePair<long, byte[]>> scrieri = new List<KeyValuePair<long, byte[]>>();
            foreach (KeyValuePair<int, Dictionary<DbfCamp, object>> inreg in valori)
                foreach (KeyValuePair<DbfCamp, object> kv in inreg.Value)
                    scrieri.Add(new KeyValuePair<long, byte[]>(lungAntet + (long)inreg.Key * lungInreg + kv.Key.Deplasare, Codifica(kv.Key, kv.Value)));
            using (FileStream fs = Scrie())
                foreach (KeyValuePair<long, byte[]> s in scrieri)
                {
                    fs.Position = s.Key;
                    fs.Write(s.Value, 0, s.Value.Length);
                }
        }

        public void Sterge(List<int> inregistrari)
        {
            using (FileStream fs = Scrie())
                foreach (int i in inregistrari)
                {
                    fs.Position = lungAntet + (long)i * lungInreg;
                    fs.WriteByte((byte)'*');
                }
        }

        FileStream Scrie()
        {
            try { return new FileStream(Fisier, FileMode.Open, FileAccess.ReadWrite, FileShare.Read); }
            catch (UnauthorizedAccessException) { throw new OleDbException(OleDbException.NuSePoateDeschide, "Cannot open file " + Nume + ".dbf."); }
            catch (IOException) { throw new OleDbException(OleDbException.Eroare, "File is in use by another user."); }
        }

        static byte[] Codifica(DbfCamp c, object v)
        {
            if (c.Tip == 'I') return BitConverter.GetBytes(v == null ? 0 : Convert.ToInt32(v, CultureInfo.InvariantCulture));
            string s;
            switch (c.Tip)
            {
                case 'C':
                    s = Convert.ToString(v, CultureInfo.InvariantCulture) ?? "";
                    s = s.Length > c.Lungime ? s.Substring(0, c.Lungime) : s.PadRight(c.Lungime);
                    break;
                case 'L': s = v is bool && (bool)v ? "T" : "F"; break;
                case 'D': s = v is DateTime ? ((DateTime)v).ToString("yyyyMMdd", CultureInfo.InvariantCulture) : new string(' ', 8); break;
                default:
                    if (v == null) { s = new string(' ', c.Lungime); break; }
                    decimal d;
                    if (v is bool || v is DateTime || !decimal.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                        throw new OleDbException(OleDbException.Sintaxa, "Data type mismatch.");
                    s = Math.Round(d, c.Zecimale).ToString("F" + c.Zecimale, CultureInfo.InvariantCulture).PadLeft(c.Lungime);
                    if (s.Length > c.Lungime) throw new OleDbException(OleDbException.Sintaxa, "Numeric overflow. Data was lost.");
                    break;
            }
            return Cod.GetBytes(s);
        }
    }
}
