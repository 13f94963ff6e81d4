using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace DokumentLibraryCore
{
    public class dsSchematyImportu
    {
        public const string selectQuery = "SELECT s.*, z.* FROM ImportSchematy s LEFT JOIN ZebraSchematy z ON z.ZpI_IscId = s.Isc_Id";

        public class ImportSchematRow
        {
            public int Isc_Id, Isc_Rodzaj, Isc_Blokada, ZpI_IleKopii;
            public string Isc_Name, Isc_Polaczenie, Isc_Zapytanie, Isc_Tabela, Isc_Procedura, ZpI_Szablon, ZpI_Drukarka;

            // pola z wiersza zapytania; NULL zostaje jako 0 albo null
            public ImportSchematRow(DataRow r)
            {
                foreach (FieldInfo f in GetType().GetFields())
                    if (r[f.Name] != DBNull.Value)
                        f.SetValue(this, f.FieldType == typeof(int) ? (object)Convert.ToInt32(r[f.Name]) : r[f.Name].ToString());
            }

            public override string ToString()
            {
                return Isc_Id + " " + Isc_Name;
            }
        }

        public static ImportSchematRow getSchemat(int id)
        {
            List<ImportSchematRow> lista = Schematy(" WHERE s.Isc_Id = @p0", id);
            return lista.Count == 0 ? null : lista[0];
        }

        // 0 = wszystkie schematy, inaczej tylko danego rodzaju
        public static List<ImportSchematRow> getSchematy(int rodzaj)
        {
            return Schematy(" WHERE @p0 = 0 OR s.Isc_Rodzaj = @p0 ORDER BY s.Isc_Id", rodzaj);
        }

        static List<ImportSchematRow> Schematy(string warunek, int p)
        {
            List<ImportSchematRow> lista = new List<ImportSchematRow>();
            foreach (DataRow r in Erp.ERP.Pobierz(selectQuery + warunek, p).Rows)
                lista.Add(new ImportSchematRow(r));
            return lista;
        }
    }

    public static class ZebraProcesor
    {
        public static int ileKopi;
        public static string user;

        // etykieta z szablonu ZPL: pola {kolumna} i {user}, liczba kopii ^PQ, dopisana do drukarki
        public static void Drukuj(dsSchematyImportu.ImportSchematRow row, DataRow wiersz)
        {
            string etykieta = Regex.Replace(row.ZpI_Szablon, Regex.Escape("{user}"), m => user ?? "", RegexOptions.IgnoreCase);
            foreach (DataColumn k in wiersz.Table.Columns)
                etykieta = Regex.Replace(etykieta, Regex.Escape("{" + k.ColumnName + "}"), m => wiersz[k].ToString(), RegexOptions.IgnoreCase);
            etykieta = etykieta.Replace("^XZ", "^PQ" + (ileKopi > 0 ? ileKopi : row.ZpI_IleKopii) + "^XZ");
            File.AppendAllText(row.ZpI_Drukarka, etykieta + Environment.NewLine);
        }
    }
}
