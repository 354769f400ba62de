// Stand-in for the Visual FoxPro OLE DB provider (see OleDb.cs): the FoxPro SQL that the programs
// send. SELECT (*, columns, expressions AS alias, MAX, SUM) FROM one table [WHERE] [GROUP BY]
// [ORDER BY .. ASC|DESC]; INSERT INTO t (columns) VALUES (..); DELETE FROM t [WHERE];
// UPDATE t SET column = expression [, ..] [WHERE]; the session
// commands "set ..." and "flock()" are accepted. Deleted records are not returned.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace System.Data.OleDb
{
    internal class FoxSql
    {
        readonly string folder, text;
        readonly List<string> atomi = new List<string>();
        int poz;
        DbfTabel tabel;

        public FoxSql(string folder, string text)
        {
            this.folder = folder;
            this.text = text ?? "";
            Imparte();
        }

        // ---- atomi ----
        void Imparte()
        {
            string s = text;
            for (int i = 0; i < s.Length;)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                int j = i + 1;
                if (c == '\'' || c == '"')
                {
                    j = s.IndexOf(c, i + 1);
                    while (j > 0 && j + 1 < s.Length && s[j + 1] == c) j = s.IndexOf(c, j + 2);
                    if (j < 0) Eroare("Missing " + c + ".");
                    j++;
                }
                else if (c == '{')
                {
                    j = s.IndexOf('}', i);
                    if (j < 0) Eroare("Missing }.");
                    j++;
                }
                else if (char.IsLetter(c) || c == '_')
                    while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_')) j++;
                else if (char.IsDigit(c) || (c == '.' && j < s.Length && char.IsDigit(s[j])))
                    while (j < s.Length && (char.IsDigit(s[j]) || s[j] == '.')) j++;
                else if (c == '.' && j + 1 < s.Length && s[j + 1] == '.')
                    j += 2;
                else if ((c == '<' || c == '>' || c == '!' || c == '=') && j < s.Length && (s[j] == '=' || (c == '<' && s[j] == '>')))
                    j++;
                atomi.Add(s.Substring(i, j - i));
                i = j;
            }
        }

        string Urm { get { return poz < atomi.Count ? atomi[poz] : ""; } }
        bool Este(string a) { if (Urm.Equals(a, StringComparison.OrdinalIgnoreCase)) { poz++; return true; } return false; }
        void Cere(string a) { if (!Este(a)) Eroare("Expected " + a + " near '" + Urm + "'."); }
        string Nume()
        {
            string n = Urm;
            if (n == "" || !(char.IsLetter(n[0]) || n[0] == '_')) Eroare("Expected a name near '" + n + "'.");
            poz++;
            return n;
        }
        void Eroare(string m) { throw new OleDbException(OleDbException.Sintaxa, "Syntax error. " + m + " [" + text.Trim() + "]"); }

        // ---- comenzi ----
        public int Executa()
        {
            // Any command that begins with SET is accepted and does nothing, so SET EXACT ON still
            // leaves string = comparing by prefix, and FLOCK() locks nothing. Visual FoxPro
            // applies the setting and tries to lock the table.
            if (Este("set") || (Este("flock") && Este("(") && Este(")") && Urm == "")) return 0;
            poz = 0;
            if (Este("insert")) return Insereaza();
            if (Este("delete")) return StergeInreg();
            if (Este("update")) return Actualizeaza();
            // A SELECT run through ExecuteNonQuery returns its row count here, and SET returns 0.
            // OleDbCommand.ExecuteNonQuery returns -1 for statements other than INSERT, UPDATE and
            // DELETE.
            if (Este("select")) return Selecteaza().Rows.Count;
            Eroare("Command not recognized.");
            return 0;
        }

        int Insereaza()
        {
            Cere("into");
            tabel = DbfTabel.Deschide(folder, Nume(), true);
            List<DbfCamp> campuri = new List<DbfCamp>();
            Cere("(");
            do campuri.Add(tabel.Camp(Nume())); while (Este(","));
            Cere(")");
            Cere("values");
            Cere("(");
            Dictionary<DbfCamp, object> valori = new Dictionary<DbfCamp, object>();
            int k = 0;
            do
            {
                if (k >= campuri.Count) Eroare("Too many values.");
                object v = Expresie().Ev(null);
                valori[campuri[k++]] = v == DBNull.Value ? null : v;
            } while (Este(","));
            Cere(")");
            if (k != campuri.Count || Urm != "") Eroare("Values do not match the columns.");
            tabel.Adauga(valori);
            return 1;
        }

        int StergeInreg()
        {
            Cere("from");
            tabel = DbfTabel.Deschide(folder, Nume(), true);
            Ex cond = Este("where") ? Expresie() : null;
            if (Urm != "") Eroare("Unexpected '" + Urm + "'.");
            List<int> sterse = new List<int>();
            foreach (int i in Inregistrari(cond)) sterse.Add(i);
            tabel.Sterge(sterse);
            return sterse.Count;
        }

        int Actualizeaza()
        {
            tabel = DbfTabel.Deschide(folder, Nume(), true);
            Cere("set");
            List<KeyValuePair<DbfCamp, Ex>> atribuiri = new List<KeyValuePair<DbfCamp, Ex>>();
            do
            {
                DbfCamp c = tabel.Camp(Nume());
                Cere("=");
                atribuiri.Add(new KeyValuePair<DbfCamp, Ex>(c, Expresie()));
            } while (Este(","));
            Ex cond = Este("where") ? Expresie() : null;
            if (Urm != "") Eroare("Unexpected '" + Urm + "'.");
            Dictionary<int, Dictionary<DbfCamp, object>> noi = new Dictionary<int, Dictionary<DbfCamp, object>>();
            foreach (int i in Inregistrari(cond))
                noi[i] = atribuiri.ToDictionary(a => a.Key, a => { object v = a.Value.Ev(new Ctx { Inreg = i }); return v == DBNull.Value ? null : v; });
            tabel.Modifica(noi);
            return noi.Count;
        }

        IEnumerable<int> Inregistrari(Ex cond)
        {
            for (int i = 0; i < tabel.NrInregistrari; i++)
                if (!tabel.EsteSters(i) && (cond == null || Adevarat(cond.Ev(new Ctx { Inreg = i }))))
                    yield return i;
        }

        static bool Adevarat(object v) { return v is bool && (bool)v; }

        public DataTable Selecteaza()
        {
            poz = 0;
            Cere("select");
            List<Ex> exp = new List<Ex>();
            List<string> nume = new List<string>();
            bool toate = Este("*");
            int prima = poz, adanc = 0, from = poz;
            for (; from < atomi.Count; from++)
            {
                adanc += atomi[from] == "(" ? 1 : atomi[from] == ")" ? -1 : 0;
                if (adanc == 0 && atomi[from].Equals("from", StringComparison.OrdinalIgnoreCase)) break;
            }
            poz = from;
            Cere("from");
            tabel = DbfTabel.Deschide(folder, Nume(), false);
            int dupaFrom = poz;
            if (toate)
                foreach (DbfCamp c in tabel.Campuri) { exp.Add(new Col { C = c, T = tabel }); nume.Add(c.Nume); }
            else
            {
                poz = prima;
                do
                {
                    Ex e = Expresie();
                    exp.Add(e);
                    nume.Add(Este("as") ? Nume() : e is Col ? ((Col)e).C.Nume : "exp_" + exp.Count);
                } while (Este(","));
                if (poz != from) Eroare("Unexpected '" + Urm + "'.");
            }
            poz = dupaFrom;
            Ex cond = Este("where") ? Expresie() : null;
            List<Ex> grup = new List<Ex>();
            if (Este("group")) { Cere("by"); do grup.Add(Expresie()); while (Este(",")); }
            List<KeyValuePair<int, bool>> ordine = new List<KeyValuePair<int, bool>>();
            if (Este("order"))
            {
                Cere("by");
                do
                {
                    string n = Urm;
                    poz++;
                    int k;
                    if (!int.TryParse(n, out k))
                        k = nume.FindIndex(x => x.Equals(n, StringComparison.OrdinalIgnoreCase)) + 1;
                    if (k < 1 || k > nume.Count) Eroare("ORDER BY column '" + n + "' is not in the select list.");
                    bool desc = Este("desc");
                    if (!desc) Este("asc");
                    ordine.Add(new KeyValuePair<int, bool>(k - 1, desc));
                } while (Este(","));
            }
            if (Urm != "") Eroare("Unexpected '" + Urm + "'.");

            DataTable dt = new DataTable(tabel.Nume);
            for (int k = 0; k < exp.Count; k++) dt.Columns.Add(nume[k], exp[k].Tip);
            List<int> inreg = Inregistrari(cond).ToList();
            List<object[]> randuri = new List<object[]>();
            if (grup.Count > 0 || exp.Any(e => e.EsteAgregat))
            {
                IEnumerable<List<int>> grupuri = grup.Count == 0 ? new[] { inreg }
                    : inreg.GroupBy(i => string.Join("\u0001", grup.Select(g => Convert.ToString(g.Ev(new Ctx { Inreg = i }), CultureInfo.InvariantCulture)))).Select(g => g.ToList());
                foreach (List<int> g in grupuri)
                {
                    Ctx ctx = new Ctx { Inreg = g.Count > 0 ? g[0] : -1, Grup = g };
                    randuri.Add(exp.Select(e => e.Ev(ctx)).ToArray());
                }
            }
            else
                foreach (int i in inreg) randuri.Add(exp.Select(e => e.Ev(new Ctx { Inreg = i })).ToArray());
            if (ordine.Count > 0)
                randuri.Sort((a, b) =>
                {
                    foreach (KeyValuePair<int, bool> o in ordine)
                    {
                        int r = Compara(a[o.Key], b[o.Key]);
                        if (r != 0) return o.Value ? -r : r;
                    }
                    return 0;
                });
            foreach (object[] r in randuri) dt.Rows.Add(r);
            dt.AcceptChanges();
            return dt;
        }

        static int Compara(object a, object b)
        {
            if (a == DBNull.Value || a == null) return b == DBNull.Value || b == null ? 0 : -1;
            if (b == DBNull.Value || b == null) return 1;
            if (a is string && b is string) return string.CompareOrdinal((string)a, (string)b);
            if (a.GetType() != b.GetType() && !(EsteNumar(a) && EsteNumar(b)))
                throw new OleDbException(OleDbException.Sintaxa, "Operator/operand type mismatch.");
            if (EsteNumar(a)) return Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b));
            return ((IComparable)a).CompareTo(b);
        }

        static bool EsteNumar(object v) { return v is decimal || v is int; }

        // ---- expresii: OR < AND < NOT < comparatii < termeni ----
        Ex Expresie()
        {
            Ex e = Si();
            while (Este("or")) e = new Bin { Op = "or", A = e, B = Si() };
            return e;
        }

        Ex Si()
        {
            Ex e = Nu();
            while (Este("and")) e = new Bin { Op = "and", A = e, B = Nu() };
            return e;
        }

        Ex Nu()
        {
            if (Este("not") || Este("!")) return new Fn { Nume = "not", Arg = new List<Ex> { Nu() } };
            Ex e = Termen();
            string[] op = { "==", "=", "<>", "!=", "#", "<=", ">=", "<", ">", "$" };
            if (op.Contains(Urm)) { string o = Urm; poz++; e = new Bin { Op = o, A = e, B = Termen() }; }
            return e;
        }

        Ex Termen()
        {
            string a = Urm;
            if (a == "") Eroare("Unexpected end of command.");
            poz++;
            if (a == "(") { Ex e = Expresie(); Cere(")"); return e; }
            if (a[0] == '\'' || a[0] == '"') return new Lit(a.Substring(1, a.Length - 2).Replace(new string(a[0], 2), a[0].ToString()));
            if (a[0] == '{')
            {
                string d = a.Trim('{', '}', '^', ' ');
                if (d == "") return new Lit(DBNull.Value, typeof(DateTime));
                DateTime dv;
                // Only date literals are accepted, so a datetime literal such as {^2020-01-01
                // 10:00} fails here with an invalid date error, while Visual FoxPro reads it as a
                // DateTime.
                if (!DateTime.TryParseExact(d, new[] { "yyyy.MM.dd", "yyyy-MM-dd", "yyyy/MM/dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out dv))
                    Eroare("Invalid date " + a + ".");
                return new Lit(dv);
            }
            if (a == "-" && Urm.Length > 0 && (char.IsDigit(Urm[0]) || Urm[0] == '.')) { a = "-" + Urm; poz++; }
            decimal n;
            if (decimal.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out n)) return new Lit(n);
            string u = a.ToUpper();
            if (u == ".T." || u == ".F.") return new Lit(u == ".T.");
            if (u == ".NULL.") return new Lit(DBNull.Value, typeof(string));
            if (!(char.IsLetter(a[0]) || a[0] == '_')) Eroare("Unexpected '" + a + "'.");
            if (Este("("))
            {
                Fn f = u == "MAX" || u == "SUM" ? new Agregat() : new Fn();
                f.Nume = u.ToLower();
                f.Arg = new List<Ex>();
                if (!Este(")")) { do f.Arg.Add(Expresie()); while (Este(",")); Cere(")"); }
                f.Verifica(this);
                return f;
            }
            return new Col { C = tabel.Camp(a), T = tabel };
        }

        // ---- noduri ----
        internal class Ctx { public int Inreg; public List<int> Grup; }

        internal abstract class Ex
        {
            public abstract object Ev(Ctx c);
            public abstract Type Tip { get; }
            public virtual bool EsteAgregat { get { return false; } }
        }

        class Lit : Ex
        {
            readonly object v; readonly Type t;
            public Lit(object v, Type t = null) { this.v = v; this.t = t ?? v.GetType(); }
            public override object Ev(Ctx c) { return v; }
            public override Type Tip { get { return t; } }
        }

        class Col : Ex
        {
            public DbfCamp C; public DbfTabel T;
            public override object Ev(Ctx c) { return c == null || c.Inreg < 0 ? (object)DBNull.Value : T.Valoare(c.Inreg, C); }
            public override Type Tip { get { return C.TipNet; } }
        }

        class Bin : Ex
        {
            public string Op; public Ex A, B;
            public override bool EsteAgregat { get { return A.EsteAgregat || B.EsteAgregat; } }
            public override Type Tip { get { return typeof(bool); } }
            public override object Ev(Ctx c)
            {
                object a = A.Ev(c);
                if (Op == "and") return Adevarat(a) && Adevarat(B.Ev(c));
                if (Op == "or") return Adevarat(a) || Adevarat(B.Ev(c));
                object b = B.Ev(c);
                if (a == DBNull.Value || b == DBNull.Value) return DBNull.Value;
                if (Op == "$")
                {
                    if (!(a is string && b is string)) throw new OleDbException(OleDbException.Sintaxa, "Operator/operand type mismatch.");
                    return ((string)b).Contains((string)a);
                }
                if (a is string && b is string && Op != "<" && Op != ">" && Op != "<=" && Op != ">=")
                {
                    string x = (string)a, y = (string)b;
                    bool egal;
                    if (Op == "==") egal = x.TrimEnd() == y.TrimEnd();
                    else egal = x.PadRight(y.Length).Substring(0, y.Length) == y; // SET EXACT OFF
                    return Op == "==" || Op == "=" ? egal : !egal;
                }
                int r = Compara(a, b);
                switch (Op)
                {
                    case "=": case "==": return r == 0;
                    case "<": return r < 0;
                    case ">": return r > 0;
                    case "<=": return r <= 0;
                    case ">=": return r >= 0;
                    default: return r != 0;
                }
            }
        }

        class Fn : Ex
        {
            public string Nume; public List<Ex> Arg;
            public override bool EsteAgregat { get { return Arg.Any(a => a.EsteAgregat); } }

            public void Verifica(FoxSql sql)
            {
                // PADR must have exactly two arguments here, while Visual FoxPro also takes an
                // optional third argument for the pad character.
                int n = Nume == "padr" ? 2 : Nume == "deleted" ? 0 : 1;
                // Only these nine names are known. Other FoxPro SQL functions, such as COUNT, MIN,
                // AVG or SUBSTR, fail here with the not-supported error, while the Visual FoxPro
                // provider evaluates them.
                if (!new[] { "upper", "alltrim", "padr", "year", "empty", "deleted", "not", "max", "sum" }.Contains(Nume))
                    sql.Eroare("Function " + Nume.ToUpper() + " is not supported.");
                if (Arg.Count != n) sql.Eroare("Function argument count is invalid: " + Nume.ToUpper() + ".");
            }

            public override Type Tip
            {
                get
                {
                    switch (Nume)
                    {
                        case "upper": case "alltrim": case "padr": return typeof(string);
                        case "year": return typeof(int);
                        default: return typeof(bool);
                    }
                }
            }

            public override object Ev(Ctx c)
            {
                // DELETED() is always false here, while Visual FoxPro gives true for a record
                // marked for deletion. Records reach Ev only through Inregistrari, which skips
                // deleted ones.
                if (Nume == "deleted") return false;
                object a = Arg[0].Ev(c);
                if (Nume == "empty")
                    return a == DBNull.Value || (a is string && ((string)a).Trim() == "") || (EsteNumar(a) && Convert.ToDecimal(a) == 0) || (a is bool && !(bool)a);
                if (a == DBNull.Value) return DBNull.Value;
                switch (Nume)
                {
                    case "not": return !Adevarat(a);
                    case "year":
                        if (!(a is DateTime)) break;
                        return ((DateTime)a).Year;
                    case "padr":
                        if (!(a is string)) break;
                        int n = Convert.ToInt32(Arg[1].Ev(c));
                        string s = (string)a;
                        return s.Length > n ? s.Substring(0, n) : s.PadRight(n);
                    default:
                        if (!(a is string)) break;
                        return Nume == "upper" ? ((string)a).ToUpper() : ((string)a).Trim();
                }
                throw new OleDbException(OleDbException.Sintaxa, "Function argument value, type, or count is invalid.");
            }
        }

        class Agregat : Fn
        {
            public override bool EsteAgregat { get { return true; } }
            public override Type Tip { get { return Nume == "sum" ? typeof(decimal) : Arg[0].Tip; } }

            public override object Ev(Ctx c)
            {
                object rez = DBNull.Value;
                foreach (int i in c.Grup)
                {
                    object v = Arg[0].Ev(new Ctx { Inreg = i });
                    if (v == DBNull.Value) continue;
                    if (Nume == "sum") rez = (rez == DBNull.Value ? 0m : (decimal)rez) + Convert.ToDecimal(v);
                    else if (rez == DBNull.Value || Compara(v, rez) > 0) rez = v;
                }
                return rez;
            }
        }
    }
}
