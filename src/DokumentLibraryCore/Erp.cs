/*
 * Database access and the import-schema engine. Each constructed Erp publishes itself in the
 * static ERP field. All instances share one static SqlConnection, which is reopened on demand.
 * Pobierz, Wykonaj and Wartosc bind their values as @p0, @p1 and so on. uruchomSchemat locks a
 * schema row, reads its source query, optionally lets the user review the rows, inserts them and
 * prints labels through ZebraProcesor. It then runs the follow-up command, shows the results and
 * releases the lock. dsSchematyImportu turns schema query rows into ImportSchematRow objects, and
 * Log appends to daily files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DokumentLibrary;
using Microsoft.Data.SqlClient;

namespace DokumentLibraryCore;

public class Erp
{
    /// <summary>
    /// The last Erp constructed replaces this field, and static code elsewhere reaches the database
    /// through it.
    /// </summary>
    public static Erp ERP;
    public static SqlConnection conn;
    public ResultsList ResultsList;
    readonly string polaczenie;

    public Erp(string polaczenie)
    {
        this.polaczenie = polaczenie;
        ERP = this;
    }

    // połączenie z bazą firmy, nowe przy zmianie ustawień
    public bool PolaczSql()
    {
        try
        {
            // The open connection is reused while its connection string still matches this
            // instance's string.
            if (conn == null || conn.ConnectionString != polaczenie)
                conn = new SqlConnection(polaczenie);
            if (conn.State != ConnectionState.Open)
                conn.Open();
            return true;
        }
        catch (Exception ex)
        {
            // Failures are logged at level 4 and reported as false. Polecenie does not check the
            // result, so a connection failure shows up later, when the command executes.
            Log.LogAdd("PolaczSql: " + ex.Message, 4, "Erp", 0);
            return false;
        }
    }

    // polecenie z wartościami jako @p0, @p1 ...
    SqlCommand Polecenie(string sql, object[] p)
    {
        PolaczSql();
        SqlCommand cmd = new SqlCommand(sql, conn);
        // Values bind by position, and null becomes DBNull. For example, Wykonaj("... @p0 ...
        // @p1", 5, null) binds @p0 = 5 and @p1 = NULL.
        for (int i = 0; i < p.Length; i++)
            cmd.Parameters.AddWithValue("@p" + i, p[i] ?? DBNull.Value);
        return cmd;
    }

    static DataTable Tabela(SqlCommand cmd)
    {
        DataTable dane = new DataTable();
        using (cmd)
            new SqlDataAdapter(cmd).Fill(dane);
        return dane;
    }

    /// <summary>
    /// Returns the complete result set as a DataTable. Wykonaj returns the number of affected rows,
    /// and Wartosc returns the first column of the first row.
    /// </summary>
    public DataTable Pobierz(string sql, params object[] p)
    {
        return Tabela(Polecenie(sql, p));
    }

    public int Wykonaj(string sql, params object[] p)
    {
        using (SqlCommand cmd = Polecenie(sql, p))
            return cmd.ExecuteNonQuery();
    }

    public object Wartosc(string sql, params object[] p)
    {
        using (SqlCommand cmd = Polecenie(sql, p))
            return cmd.ExecuteScalar();
    }

    // parametry w postaci formularza: nazwa=wartość&nazwa2=wartość2
    public static Dictionary<string, string> Parametry(string parms)
    {
        Dictionary<string, string> wynik = new Dictionary<string, string>();
        // Null or empty input gives an empty dictionary. Each pair splits at its first '=' only,
        // and a repeated name keeps its last value. For example, "a=1&b=x%20y&c&f=p=q" gives
        // a:"1", b:"x y", c:"" and f:"p=q".
        foreach (string para in (parms ?? "").Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
        {
            string[] nw = para.Split(new char[] { '=' }, 2);
            wynik[WebUtility.UrlDecode(nw[0])] = nw.Length > 1 ? WebUtility.UrlDecode(nw[1]) : "";
        }
        return wynik;
    }

    // polecenie schematu: @TrnId i parametry wywołania
    static SqlCommand Polecenie(SqlConnection c, string sql, Dictionary<string, string> parametry, int trnId)
    {
        SqlCommand cmd = new SqlCommand(sql, c);
        // @TrnId is always bound. Every call parameter is added as a string named after its key,
        // so the schema SQL can refer to @a for a=1.
        cmd.Parameters.AddWithValue("@TrnId", trnId);
        foreach (KeyValuePair<string, string> p in parametry)
            cmd.Parameters.AddWithValue("@" + p.Key, p.Value);
        return cmd;
    }

    public int uruchomSchemat(dsSchematyImportu.ImportSchematRow row, dokForm forma, ImportZdalnyForm ekran, bool pokazform, bool pokazEkran, bool import, bool procedura, string parms, int trnId)
    {
        // blokada: schemat uruchomiony przez inny proces nie rusza
        if (Wykonaj("UPDATE ImportSchematy SET Isc_Blokada = 1 WHERE Isc_Id = @p0 AND Isc_Blokada = 0", row.Isc_Id) == 0)
            return -1;
        try
        {
            ResultsList = new ResultsList();
            Dictionary<string, string> parametry = Parametry(parms);
            DataTable dane;
            // źródło: odległa baza schematu albo baza firmy
            if (string.IsNullOrEmpty(row.Isc_Polaczenie))
                dane = Tabela(Polecenie(conn, row.Isc_Zapytanie, parametry, trnId));
            else
                using (SqlConnection zrodlo = new SqlConnection(row.Isc_Polaczenie))
                {
                    zrodlo.Open();
                    dane = Tabela(Polecenie(zrodlo, row.Isc_Zapytanie, parametry, trnId));
                }
            // Cancelling the review returns 0 and still unlocks. After OK, edits made in the grid
            // are what gets inserted.
            if (pokazform && forma.Pokaz(dane, row.Isc_Name) != DialogResult.OK)
                return 0;

            // wiersz trafia do tabeli docelowej kolumna w kolumnę
            string kolumny = "", wartosci = "";
            // Column names are copied from the result, and each placeholder number is the column
            // ordinal, so the @pN values line up with ItemArray. For columns Kod and Ilosc,
            // Substring(2) strips the leading ", " and leaves "Kod, Ilosc" and "@p0, @p1".
            foreach (DataColumn k in dane.Columns)
            {
                kolumny += ", " + k.ColumnName;
                wartosci += ", @p" + k.Ordinal;
            }
            int zrobione = 0;
            foreach (DataRow wiersz in dane.Rows)
            {
                // Each row has its own try block. A failure records Error 1 with the exception
                // message and moves on to the next row. Only successful rows count toward
                // zrobione. Results are keyed by the row's first column.
                try
                {
                    if (import && !string.IsNullOrEmpty(row.Isc_Tabela))
                        Wykonaj("INSERT INTO " + row.Isc_Tabela + " (" + kolumny.Substring(2) + ") VALUES (" + wartosci.Substring(2) + ")", wiersz.ItemArray);
                    // Labels print whenever a template exists, whether or not the import flag is
                    // set.
                    if (!string.IsNullOrEmpty(row.ZpI_Szablon))
                        ZebraProcesor.Drukuj(row, wiersz);
                    ResultsList.Add(wiersz[0].ToString(), 0, "OK");
                    zrobione++;
                }
                catch (Exception ex)
                {
                    ResultsList.Add(wiersz[0].ToString(), 1, ex.Message);
                }
            }
            if (procedura && !string.IsNullOrEmpty(row.Isc_Procedura))
                using (SqlCommand cmd = Polecenie(conn, row.Isc_Procedura, parametry, trnId))
                    cmd.ExecuteNonQuery();
            if (pokazEkran)
                ekran.PokazWyniki(ResultsList);
            return zrobione;
        }
        finally
        {
            // Runs after success, cancel or exception, so the schema can be run again.
            Wykonaj("UPDATE ImportSchematy SET Isc_Blokada = 0 WHERE Isc_Id = @p0", row.Isc_Id);
        }
    }
}

public static class Log
{
    // jedna linia dziennika dnia; błąd zapisu jest pomijany
    public static void LogAdd(string tekst, int poziom, string obiekt, int id)
    {
        // Lines go to Logs\log-yyyyMMdd.log under the settings folder. For example, LogAdd("x", 4,
        // "Erp", 0) at 14:05:09 writes "14:05:09 4 Erp 0 x".
        try
        {
            string dir = Path.Combine(optimaEdi.Ustawienia.Katalog, "Logs");
            Directory.CreateDirectory(dir);
            File.AppendAllText(Path.Combine(dir, "log-" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                DateTime.Now.ToString("HH:mm:ss") + " " + poziom + " " + obiekt + " " + id + " " + tekst + Environment.NewLine);
        }
        catch { }
    }
}

public class ResultLine
{
    public string ObjectName;
    /// <summary>
    /// uruchomSchemat writes 0 for success and 1 for failure. PokazWyniki marks any nonzero value
    /// as an error.
    /// </summary>
    public int Error;
    public string Resoult;
}

public class ResultsList
{
    public List<ResultLine> Results = new List<ResultLine>();

    public void Add(string obiekt, int blad, string tekst)
    {
        Results.Add(new ResultLine { ObjectName = obiekt, Error = blad, Resoult = tekst });
    }
}

public class dsSchematyImportu
{
    /// <summary>
    /// The LEFT JOIN keeps schemas without a label definition, whose ZpI_ fields stay null. A
    /// schema with several label rows appears once per row, and getSchemat takes the first.
    /// </summary>
    public const string selectQuery = "SELECT s.*, z.* FROM ImportSchematy s LEFT JOIN ZebraSchematy z ON z.ZpI_IscId = s.Isc_Id";

    public class ImportSchematRow
    {
        public int Isc_Id, Isc_Rodzaj, Isc_Blokada, ZpI_IleKopii;
        public string Isc_Name, Isc_Polaczenie, Isc_Zapytanie, Isc_Tabela, Isc_Procedura, ZpI_Szablon, ZpI_Drukarka;

        // pola z wiersza zapytania; NULL zostaje jako 0 albo null
        public ImportSchematRow(DataRow r)
        {
            // Every public field must exist as a column, or the indexer throws. int fields go
            // through Convert.ToInt32, and all other fields take ToString of the value.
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
        // @p0 = 0 matches every row. For example, rodzaj 2 keeps only schemas with Isc_Rodzaj 2.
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
    /// <summary>
    /// These values are shared by every print. A positive ileKopi overrides the schema's copy
    /// count, and user fills {user}.
    /// </summary>
    public static int ileKopi;
    public static string user;

    // etykieta ZPL z polami wiersza i {user}, kopie ^PQ, dopisana do drukarki
    public static void Drukuj(dsSchematyImportu.ImportSchematRow row, DataRow wiersz)
    {
        string etykieta = row.ZpI_Szablon.Replace("{user}", user);
        // {user} is replaced case-sensitively, and column placeholders such as {kod} or {KOD} are
        // replaced case-insensitively. The evaluator lambda inserts the value literally, so a '$'
        // in the data is not read as a substitution pattern.
        foreach (DataColumn k in wiersz.Table.Columns)
            etykieta = Regex.Replace(etykieta, Regex.Escape("{" + k.ColumnName + "}"), m => wiersz[k].ToString(), RegexOptions.IgnoreCase);
        // A ^PQ copy count goes before each ^XZ. For example, with ileKopi 0 and ZpI_IleKopii 3,
        // "...^XZ" becomes "...^PQ3^XZ".
        etykieta = etykieta.Replace("^XZ", "^PQ" + (ileKopi > 0 ? ileKopi : row.ZpI_IleKopii) + "^XZ");
        // The label is appended as text to the path held in ZpI_Drukarka.
        File.AppendAllText(row.ZpI_Drukarka, etykieta + Environment.NewLine);
    }
}
