/*
 * Checks how ImportDBF turns provider errors into messages, using a fresh copy of stubs/Firma.
 * xUnit builds a new instance, and so a new copy, for each test. The cases are a missing table, a
 * file held open without sharing, and an unknown column.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace Teste
{
    /// <summary>Erorile FoxPro ale importului, prin ImportDBF din Ecologic, pe o copie a firmei din stubs/Firma.</summary>
    public class ImportDBFTests
    {
        readonly string firma = Comun.CopieFolder(Path.Combine(Comun.Radacina, "stubs/Firma"));

        static DataTable Import(string folder, string sql) { return Ecologic.ImportDBF.Import(folder, sql); }

        [Fact]
        public void TratezEroare_explica_tabelul_lipsa_si_fisierul_blocat()
        {
            string lipsa = Assert.ThrowsAny<Exception>(() => Import(firma, "select * from lipsa")).Message;
            Assert.StartsWith("Campul [] nu accepta valori nule!", lipsa);
            Assert.Contains("(0x80004005): File 'lipsa.dbf' does not exist.", lipsa);

            // FileShare.None keeps the file locked until the using block ends. The condition .F.
            // asks for no rows, so only the open itself can fail.
            using (new FileStream(firma + "gest/fact2026.dbf", FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.Equal("Fisierul este folosit de alt utilizator!", Assert.ThrowsAny<Exception>(() => Import(firma + "gest/", "Select * from fact2026 where .F.")).Message);

            Assert.StartsWith("Eroare tehnica!\r", Assert.ThrowsAny<Exception>(() => Import(firma, "select nimic from client")).Message);
        }
    }
}
