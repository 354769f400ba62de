using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Teste
{
    /// <summary>Interogarile FoxPro ale importului, prin ImportDBF din Ecologic, pe o copie a firmei din stubs/Firma.</summary>
    public class ImportDBFTests
    {
        readonly string firma = Comun.CopieFolder(Path.Combine(Comun.Radacina, "stubs/Firma"));

        static DataTable Import(string folder, string sql) { return Ecologic.ImportDBF.Import(folder, sql); }

        [Fact]
        public void Interogarile_importului()
        {
            DataTable t = Import(firma + "gest/", "Select * from fact2026 where .F.");
            Assert.Empty(t.Rows);
            Assert.True(t.Columns.Contains("Id_fact") && t.Columns.Contains("Id_fini"));
            Assert.Equal(typeof(DateTime), t.Columns["datafact"].DataType);

            DataTable max = Import(firma + "gest/", "Select max(coddoc) as coddoc from fact2026");
            Assert.Equal(DBNull.Value, max.Rows.Cast<DataRow>().Single()["coddoc"]);

            DataTable art = Import(firma + "gest/", "Select coddiv,numeart from divven where (UPPER('Legii 31/2019') $ UPPER(numeart)) OR (UPPER('servicii administrare') $ UPPER(numeart))");
            Assert.Equal(new[] { 101m, 102m }, art.Rows.Cast<DataRow>().Select(r => (decimal)r["coddiv"]));
            Assert.Equal("Tarif Legii 31/2019".PadRight(50), art.Rows[0]["numeart"]);

            Assert.True(Ecologic.ImportDBF.Export(firma, "Insert into inca2026 (id_incas,valoare,dataplat,codplat) values ('x1',600.50,{^2026.02.03},'OP')\n"
                + "Insert into inca2026 (id_incas,valoare,dataplat,codplat) values ('x1',399.50,{^2026.02.04},'OP')\nInsert into inca2026 (id_incas,valoare) values ('x2',-5)"));
            string suma = "SELECT Id_incas, sum(valoare) as valoare from inca2026 where !empty(Id_incas) AND !DELETED() group by id_incas order by Id_incas";
            Assert.Equal("a0000000-0000-0000-0000-000000000003=650.00;a0000000-0000-0000-0000-000000000009=100.00;x1=1000.00;x2=-5.00",
                string.Join(";", Import(firma, suma).Rows.Cast<DataRow>().Select(r => r[0].ToString().Trim() + "=" + r[1])));

            Ecologic.ImportDBF.Export(firma, " Delete from inca2026 where id_incas = 'x1'");
            Assert.Equal("a0000000-0000-0000-0000-000000000003;a0000000-0000-0000-0000-000000000009;x2",
                string.Join(";", Import(firma, suma).Rows.Cast<DataRow>().Select(r => r[0].ToString().Trim())));
            Assert.Equal(new DateTime(2026, 2, 15), Import(firma, "select dataplat from inca2026 where year(dataplat) = 2026 and codplat == 'OP' order by dataplat desc").Rows[0][0]);
        }

        [Fact]
        public void TratezEroare_explica_tabelul_lipsa_si_fisierul_blocat()
        {
            string lipsa = Assert.ThrowsAny<Exception>(() => Import(firma, "select * from lipsa")).Message;
            Assert.StartsWith("Campul [] nu accepta valori nule!", lipsa);
            Assert.Contains("(0x80004005): File 'lipsa.dbf' does not exist.", lipsa);

            using (new FileStream(firma + "gest/fact2026.dbf", FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.Equal("Fisierul este folosit de alt utilizator!", Assert.ThrowsAny<Exception>(() => Import(firma + "gest/", "Select * from fact2026 where .F.")).Message);

            Assert.StartsWith("Eroare tehnica!\r", Assert.ThrowsAny<Exception>(() => Import(firma, "select nimic from client")).Message);
        }
    }
}
