/*
 * Operations run on the company database through Program.ERP, with positional @pN parameters, and
 * configured through Program.Ustawienia. Folder imports read non-blank *.txt lines split on ';',
 * write each line through a parameterised statement or into new documents, and rename the finished
 * file to .imp. Documents are created with a TraNag header from NowyDokument, followed by TraElem
 * rows from Element or INSERT…SELECT. Export and report methods write ';'-joined rows to settings
 * folders. Service methods check operator rights first. The last two methods open the
 * import-schema screen.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using DokumentLibrary;
using DokumentLibraryCore;
using Microsoft.Data.SqlClient;

namespace optimaEdi;

public class dsDokumentOpt : DataSet
{
    // towar TEST<n> z pierwszym wolnym n
    public static string DodajTestowyTowar()
    {
        // Probes TEST1, TEST2 and so on until one is unused. With TEST1 and TEST2 present, it
        // creates and returns TEST3, using the code as the name too.
        int n = 1;
        while (Convert.ToInt32(Program.ERP.Wartosc("SELECT COUNT(*) FROM CDN.Towary WHERE Twr_Kod = @p0", "TEST" + n)) > 0)
            n++;
        Program.ERP.Wykonaj("INSERT INTO CDN.Towary (Twr_Kod, Twr_Nazwa) VALUES (@p0, @p0)", "TEST" + n);
        return "TEST" + n;
    }
}

public static class OperacjeStarter
{
    // rodzaje dokumentów (TrN_Typ)
    public const int ZS = 1, WZ = 2, ZK = 3, KOR = 4, PW = 5, RW = 6;
    const string NowaPozycja = "INSERT INTO CDN.TraElem (TrE_TrNId, TrE_TwrId, TrE_Ilosc, TrE_Cena) ";
    /// <summary>
    /// Expects the outer header to be aliased n. It drops headers that any other document names as
    /// its source in TrN_ZrdId.
    /// </summary>
    const string Niezrealizowane = " AND NOT EXISTS (SELECT 1 FROM CDN.TraNag k WHERE k.TrN_ZrdId = n.TrN_TrNId)";

    static Erp Baza { get { return Program.ERP; } }
    static Ustawienia Ustawienia { get { return Program.Ustawienia; } }

    // plik w katalogu, który powstaje przy pierwszym użyciu
    static string Sciezka(string katalog, string nazwa)
    {
        Directory.CreateDirectory(katalog);
        return Path.Combine(katalog, nazwa);
    }

    static string[] Pliki(string katalog)
    {
        // Passing an empty name makes Sciezka create the folder and return the folder itself.
        return Directory.GetFiles(Sciezka(katalog, ""), "*.txt");
    }

    static List<string[]> Linie(string plik)
    {
        List<string[]> linie = new List<string[]>();
        // Blank lines are skipped. Each line is trimmed on the outside only and split on ';' with
        // no quoting, so " A;1 ;2 " gives "A", "1 " and "2".
        foreach (string l in File.ReadAllLines(plik))
            if (l.Trim() != "")
                linie.Add(l.Trim().Split(';'));
        return linie;
    }

    static void Oznacz(string plik)
    {
        // Deleting an existing .imp first stops the Move from failing when a file with the same
        // name was processed before.
        File.Delete(plik + ".imp");
        File.Move(plik, plik + ".imp");
    }

    // najpierw stałe, potem pola linii; liczy linie, które zmieniły wiersz
    static int ImportPliku(string plik, string sql, params object[] stale)
    {
        int ile = 0;
        foreach (string[] pola in Linie(plik))
        {
            // For UruchomImportUmowyZlecenia, month 3 and the line "K1;100.00;x" give @p0=3,
            // @p1="K1", @p2="100.00" and @p3="x". The statements are INSERT…SELECT from a lookup,
            // so an unknown code inserts nothing and the line is logged as skipped.
            List<object> p = new List<object>(stale);
            p.AddRange(pola);
            if (Baza.Wykonaj(sql, p.ToArray()) > 0)
                ile++;
            else
                Log.LogAdd("Pominięta linia: " + string.Join(";", pola), 1, plik, 0);
        }
        return ile;
    }

    static int ImportKatalogu(string katalog, string sql)
    {
        int ile = 0;
        foreach (string plik in Pliki(katalog))
        {
            // An exception from a line propagates. Lines before it stay inserted, and that file
            // keeps its .txt name.
            ile += ImportPliku(plik, sql);
            Oznacz(plik);
        }
        return ile;
    }

    static int NowyDokument(int typ, int kntId, int magId, int zrdId, bool bufor)
    {
        Baza.Wykonaj("INSERT INTO CDN.TraNag (TrN_Typ, TrN_PodId, TrN_MagId, TrN_Data, TrN_Bufor, TrN_ZrdId) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", typ, kntId, magId, DateTime.Today, bufor ? 1 : 0, zrdId);
        // The new id is read back as the highest TrN_TrNId.
        return Convert.ToInt32(Baza.Wartosc("SELECT MAX(TrN_TrNId) FROM CDN.TraNag"));
    }

    static void Element(int trnId, object twrId, object ilosc, object cena)
    {
        // File fields arrive as strings and are cast by SQL Server, so quantities and prices use a
        // dot, as in "2.5".
        Baza.Wykonaj(NowaPozycja + "VALUES (@p0, @p1, CAST(@p2 AS DECIMAL(15,4)), CAST(@p3 AS DECIMAL(15,2)))", trnId, twrId, ilosc, cena);
    }

    static int Szukaj(string sql, string kod, string brak)
    {
        object id = Baza.Wartosc(sql, kod);
        // MIN returns one NULL row when nothing matches, hence the DBNull check. The message is
        // brak followed by the code, e.g. "Nieznany towar: ABC".
        if (id == null || id is DBNull)
            throw new Exception(brak + kod);
        return Convert.ToInt32(id);
    }

    // symbol przez mapę symboli na kod, potem towar wg kodu albo EAN
    static int TowarId(string symbol)
    {
        // Every map entry is checked in order against the current value, so entries chain. With
        // A→B followed by B→C, the symbol A ends as C. The lookup then matches code or EAN and
        // takes the lowest id.
        foreach (MapaSymbolu m in Ustawienia.MapaSymboli)
            if (m.Symbol == symbol)
                symbol = m.Kod;
        return Szukaj("SELECT MIN(Twr_TwrId) FROM CDN.Towary WHERE Twr_Kod = @p0 OR Twr_EAN = @p0", symbol, "Nieznany towar: ");
    }

    static List<int> Zaznaczone(string guid)
    {
        List<int> ids = new List<int>();
        foreach (DataRow r in Baza.Pobierz("SELECT RpZ2_GIDNumer FROM CDN.RptZaznaczenia2 WHERE RpZ2_GUID = @p0", guid).Rows)
            ids.Add(Convert.ToInt32(r[0]));
        return ids;
    }

    static List<int> Dokumenty(int id, string zaznaczenia)
    {
        // A nonzero id selects only that document. Otherwise the ids marked under the selection
        // GUID are used.
        return id != 0 ? new List<int> { id } : Zaznaczone(zaznaczenia);
    }

    static void SprawdzUprawnienia()
    {
        string op = Program.Login.OperatorParam.Akronim;
        // An empty list allows everyone. Otherwise the acronym must equal one comma-separated
        // entry exactly, case and spaces included. UprawnieniaSerwisowe stores the entries
        // trimmed.
        if (Ustawienia.OperatorzySerwisu.Trim() != "" && Array.IndexOf(Ustawienia.OperatorzySerwisu.Split(','), op) < 0)
            throw new Exception("Operator " + op + " nie ma uprawnień serwisowych");
    }

    static List<string> Csv(DataTable dane)
    {
        List<string> linie = new List<string>();
        foreach (DataRow r in dane.Rows)
            linie.Add(string.Join(";", r.ItemArray));
        return linie;
    }

    // plik = jedno ZS, linie kontrahent;symbol;ilość;cena
    public static int ImportEdi()
    {
        string[] pliki = Pliki(Ustawienia.KatalogEdi);
        foreach (string plik in pliki)
        {
            List<string[]> linie = Linie(plik);
            // All symbols are resolved before the header is created, so an unknown product throws
            // before anything is written. The customer code comes from the first field of the
            // first line only.
            foreach (string[] l in linie)
                TowarId(l[1]);
            if (linie.Count > 0)
            {
                int trnId = NowyDokument(ZS, Szukaj("SELECT MIN(Knt_KntId) FROM CDN.Kontrahenci WHERE Knt_Kod = @p0", linie[0][0], "Nieznany kontrahent: "), 1, 0, true);
                foreach (string[] l in linie)
                    Element(trnId, TowarId(l[1]), l[2], l[3]);
            }
            // A file with no lines creates no document but is still renamed, and it still counts
            // in the returned number of files.
            Oznacz(plik);
        }
        return pliki.Length;
    }

    // linie symbol;ilość wszystkich plików kolektora
    static List<object[]> Kolektor(out string[] pliki)
    {
        pliki = Pliki(Ustawienia.KatalogKolektora);
        List<object[]> pozycje = new List<object[]>();
        foreach (string plik in pliki)
            foreach (string[] l in Linie(plik))
                pozycje.Add(new object[] { TowarId(l[0]), decimal.Parse(l[1], CultureInfo.InvariantCulture) });
        if (pozycje.Count == 0)
            throw new Exception("Brak danych z kolektora");
        return pozycje;
    }

    public static int DokumentZKolektoraKnt(int kntId)
    {
        string[] pliki;
        List<object[]> pozycje = Kolektor(out pliki);
        // The new WZ goes to warehouse 1 in the buffer, and positions get price 0. Returns the new
        // header id.
        int trnId = NowyDokument(WZ, kntId, 1, 0, true);
        foreach (object[] p in pozycje)
            Element(trnId, p[0], p[1], 0);
        Array.ForEach(pliki, Oznacz);
        return trnId;
    }

    // pozycje kolektora do dokumentu otwartego w programie
    public static int DokumentZKolektoraObjekt(dynamic sesja, dynamic dokument)
    {
        string[] pliki;
        List<object[]> pozycje = Kolektor(out pliki);
        foreach (object[] p in pozycje)
        {
            // The dynamic objects need Elementy.AddNew(), an int TowarID, a decimal Ilosc and
            // Save(), as the host's Sesja, Dokument and Element types provide.
            dynamic element = dokument.Elementy.AddNew();
            element.TowarID = (int)p[0];
            element.Ilosc = (decimal)p[1];
        }
        sesja.Save();
        Array.ForEach(pliki, Oznacz);
        return pozycje.Count;
    }

    // kod;ean;nazwa;cena;stan do towary<n>.csv po paczka linii
    public static int EksportTowarow(int magId, int cenaNr, int grupaId, int paczka, bool rotowane)
    {
        // Price comes from list cenaNr and stock from warehouse magId. A grupaId of 0 takes every
        // group. With rotowane, only items whose stock in that warehouse is above 0 are kept, so
        // items with no stock row drop out.
        List<string> linie = Csv(Baza.Pobierz("SELECT t.Twr_Kod, t.Twr_EAN, t.Twr_Nazwa, COALESCE(c.TwC_Wartosc, 0) AS Cena, COALESCE(i.TwI_Ilosc, 0) AS Stan FROM CDN.Towary t LEFT JOIN CDN.TwrCeny c ON c.TwC_TwrId = t.Twr_TwrId AND c.TwC_Numer = @p1 LEFT JOIN CDN.TwrIlosci i ON i.TwI_TwrId = t.Twr_TwrId AND i.TwI_MagId = @p0 WHERE (@p2 = 0 OR t.Twr_Grupa = @p2) AND (@p3 = 0 OR i.TwI_Ilosc > 0) ORDER BY t.Twr_Kod", magId, cenaNr, grupaId, rotowane ? 1 : 0));
        // For example, 250 lines with paczka 100 write towary1 and towary2 with 100 lines each and
        // towary3 with 50, and the method returns 3. A paczka of 0 writes one file. No lines
        // writes no file and returns 0.
        int n = paczka > 0 ? paczka : linie.Count, nr = 0;
        for (int i = 0; i < linie.Count; i += n)
            File.WriteAllLines(Sciezka(Ustawienia.KatalogKolektora, "towary" + ++nr + ".csv"), linie.GetRange(i, Math.Min(n, linie.Count - i)));
        return nr;
    }

    // pozycje dokumentu albo zaznaczenia z cenami cennika cenaNr
    public static int EksportDokPCM(int trnId, int cenaNr, bool pokazOkno, string katalog, string zaznaczenia, bool nadpisz)
    {
        List<string> zapisane = new List<string>();
        foreach (int id in Dokumenty(trnId, zaznaczenia))
        {
            string plik = Sciezka(katalog, "dok" + id + ".csv");
            // An existing dok<id>.csv is skipped unless nadpisz is set. Skipped files are neither
            // counted nor listed.
            if (File.Exists(plik) && !nadpisz)
                continue;
            File.WriteAllLines(plik, Csv(Baza.Pobierz("SELECT t.Twr_Kod, t.Twr_EAN, e.TrE_Ilosc, COALESCE(c.TwC_Wartosc, 0) AS Cena FROM CDN.TraElem e JOIN CDN.Towary t ON t.Twr_TwrId = e.TrE_TwrId LEFT JOIN CDN.TwrCeny c ON c.TwC_TwrId = e.TrE_TwrId AND c.TwC_Numer = @p1 WHERE e.TrE_TrNId = @p0 ORDER BY e.TrE_TrEId", id, cenaNr)));
            zapisane.Add(plik);
        }
        if (pokazOkno)
            MessageBox.Show(string.Join(Environment.NewLine, zapisane), "Eksport PCM");
        return zapisane.Count;
    }

    // plan na dziś od nowa: zamówione w ZS w buforze minus stan
    public static int Planuj()
    {
        // Today's rows are deleted first, so a rerun replaces the plan instead of adding to it.
        Baza.Wykonaj("DELETE FROM PlanProdukcji WHERE PlP_Data = @p0", DateTime.Today);
        // Ordered quantity is summed over buffered ZS documents, and stock is summed over all
        // warehouses. Only shortfalls are kept: ordered 10 with stock 4 gives 6, and stock 12
        // gives no row.
        return Baza.Wykonaj("INSERT INTO PlanProdukcji (PlP_TwrId, PlP_Ilosc, PlP_Data) SELECT z.TwrId, z.Ilosc - COALESCE(s.Stan, 0), @p1 FROM (SELECT e.TrE_TwrId AS TwrId, SUM(e.TrE_Ilosc) AS Ilosc FROM CDN.TraElem e JOIN CDN.TraNag n ON n.TrN_TrNId = e.TrE_TrNId WHERE n.TrN_Typ = @p0 AND n.TrN_Bufor = 1 GROUP BY e.TrE_TwrId) z LEFT JOIN (SELECT TwI_TwrId, SUM(TwI_Ilosc) AS Stan FROM CDN.TwrIlosci GROUP BY TwI_TwrId) s ON s.TwI_TwrId = z.TwrId WHERE z.Ilosc > COALESCE(s.Stan, 0)", ZS, DateTime.Today);
    }

    // linie kod;ilość;data
    public static int SzybkiImportPlanow()
    {
        // Rows are added without clearing, and lines with an unknown code are logged as skipped.
        return ImportKatalogu(Ustawienia.KatalogPlanow, "INSERT INTO PlanProdukcji (PlP_TwrId, PlP_Ilosc, PlP_Data) SELECT Twr_TwrId, CAST(@p1 AS DECIMAL(15,4)), CAST(@p2 AS DATE) FROM CDN.Towary WHERE Twr_Kod = @p0");
    }

    // plik SMS dla bramki: telefon, potem tekst
    public static string WyslijSms(int zlecId, bool potwierdzenie)
    {
        SprawdzUprawnienia();
        string telefon = Convert.ToString(Baza.Wartosc("SELECT k.Knt_Telefon FROM CDN.SrsZlecenia z JOIN CDN.Kontrahenci k ON k.Knt_KntId = z.SrZ_PodId WHERE z.SrZ_SrZId = @p0", zlecId)).Trim();
        // A missing order or a null phone converts to "" and throws.
        if (telefon == "")
            throw new Exception("Brak telefonu do zlecenia " + zlecId);
        // Ticks in the name keep repeated messages for one order in separate files.
        string plik = Sciezka(Ustawienia.KatalogSms, "sms-" + zlecId + "-" + DateTime.Now.Ticks + ".txt");
        File.WriteAllText(plik, telefon + Environment.NewLine + "Zlecenie serwisowe nr " + zlecId + (potwierdzenie ? " zostało przyjęte." : " jest gotowe do odbioru."));
        return plik;
    }

    // towary zaznaczenia jako części zlecenia
    public static int ZlecenieSerwisowe(int zlecId, string zaznaczenia)
    {
        SprawdzUprawnienia();
        // Each selected id becomes a part with quantity 1. Returns the number of rows inserted.
        return Baza.Wykonaj("INSERT INTO CDN.SrsCzesci (SrC_SrZId, SrC_TwrId, SrC_Ilosc) SELECT @p0, RpZ2_GIDNumer, 1 FROM CDN.RptZaznaczenia2 WHERE RpZ2_GUID = @p1", zlecId, zaznaczenia);
    }

    // części bez dokumentu na nowe RW, linia wyniku na zlecenie
    public static string SynchronizujDokumentyZlecen(int zlecId, string zaznaczenia)
    {
        SprawdzUprawnienia();
        List<string> wyniki = new List<string>();
        foreach (int id in Dokumenty(zlecId, zaznaczenia))
        {
            // Only parts not yet tied to a document are read, where SrC_TrNId is NULL or 0.
            DataTable czesci = Baza.Pobierz("SELECT c.SrC_TwrId, c.SrC_Ilosc, z.SrZ_PodId FROM CDN.SrsCzesci c JOIN CDN.SrsZlecenia z ON z.SrZ_SrZId = c.SrC_SrZId WHERE c.SrC_SrZId = @p0 AND COALESCE(c.SrC_TrNId, 0) = 0", id);
            if (czesci.Rows.Count == 0)
            {
                wyniki.Add("Zlecenie " + id + ": brak zmian");
                continue;
            }
            int trnId = NowyDokument(RW, Convert.ToInt32(czesci.Rows[0][2]), 1, 0, true);
            foreach (DataRow c in czesci.Rows)
                Element(trnId, c[0], c[1], 0);
            // The parts are tied to the new RW, so the next run reports "brak zmian" for this
            // order. A line reads like "Zlecenie 7: RW 120, części: 3".
            Baza.Wykonaj("UPDATE CDN.SrsCzesci SET SrC_TrNId = @p0 WHERE SrC_SrZId = @p1 AND COALESCE(SrC_TrNId, 0) = 0", trnId, id);
            wyniki.Add("Zlecenie " + id + ": RW " + trnId + ", części: " + czesci.Rows.Count);
        }
        return string.Join("\r\n", wyniki);
    }

    // linie kontrahent;opis
    public static string ImportZlecenSerwisowych()
    {
        SprawdzUprawnienia();
        return "Zaimportowano zleceń: " + ImportKatalogu(Ustawienia.KatalogZlecen, "INSERT INTO CDN.SrsZlecenia (SrZ_PodId, SrZ_Opis) SELECT Knt_KntId, @p1 FROM CDN.Kontrahenci WHERE Knt_Kod = @p0");
    }

    // operatorzy serwisu, jeden w wierszu
    public static void UprawnieniaSerwisowe()
    {
        DataTable operatorzy = new DataTable();
        operatorzy.Columns.Add("Operator");
        // The grid cannot add rows, so the five extra commas provide blank rows for new names. For
        // example, "A,B" shows A, B and five empty rows.
        foreach (string o in (Ustawienia.OperatorzySerwisu + ",,,,,").Split(','))
            operatorzy.Rows.Add(o);
        if (new dokForm().Pokaz(operatorzy, "Uprawnienia serwisowe") != DialogResult.OK)
            return;
        List<string> lista = new List<string>();
        // Blank rows are dropped and entries are trimmed before saving. Cancel leaves the settings
        // unchanged.
        foreach (DataRow r in operatorzy.Select("Operator <> ''"))
            lista.Add(r[0].ToString().Trim());
        Ustawienia.OperatorzySerwisu = string.Join(",", lista);
        Program.zapiszConfig();
    }

    // niezrealizowane ZK na KOR z ilościami ze znakiem minus
    public static int realizujZamowienieNaKorekte(int zamId, bool zatwierdz)
    {
        // Only a ZK that is not yet the source of any document is accepted.
        DataTable zam = Baza.Pobierz("SELECT COALESCE(TrN_PodId, 0) AS KntId, COALESCE(TrN_MagId, 0) AS MagId FROM CDN.TraNag n WHERE TrN_TrNId = @p0 AND TrN_Typ = @p1" + Niezrealizowane, zamId, ZK);
        if (zam.Rows.Count == 0)
            throw new Exception("Dokument " + zamId + " nie jest niezrealizowanym ZK");
        // The KOR's source is the order, so the order no longer counts as unrealized. zatwierdz
        // takes the correction out of the buffer.
        int korId = NowyDokument(KOR, Convert.ToInt32(zam.Rows[0][0]), Convert.ToInt32(zam.Rows[0][1]), zamId, !zatwierdz);
        // Positions are copied with negated quantities and the same prices, in element order.
        Baza.Wykonaj(NowaPozycja + "SELECT @p0, TrE_TwrId, -TrE_Ilosc, TrE_Cena FROM CDN.TraElem WHERE TrE_TrNId = @p1 ORDER BY TrE_TrEId", korId, zamId);
        return korId;
    }

    public static int pobierzIrealizujZamowienieKorekta()
    {
        // Every unrealized ZK found is corrected and confirmed. Returns how many were found.
        DataTable zam = Baza.Pobierz("SELECT TrN_TrNId FROM CDN.TraNag n WHERE TrN_Typ = @p0" + Niezrealizowane, ZK);
        foreach (DataRow r in zam.Rows)
            realizujZamowienieNaKorekte(Convert.ToInt32(r[0]), true);
        return zam.Rows.Count;
    }

    // dokumenty roku z wartościami i suma
    public static string WydrukTrwale(int rok)
    {
        // Covers dates from 1 January of rok up to, but not including, 1 January of the next year.
        // A document with no elements has value 0.
        DataTable dok = Baza.Pobierz("SELECT n.TrN_TrNId, n.TrN_Typ, CAST(n.TrN_Data AS VARCHAR(10)), COALESCE(SUM(e.TrE_Ilosc * e.TrE_Cena), 0) AS Wartosc FROM CDN.TraNag n LEFT JOIN CDN.TraElem e ON e.TrE_TrNId = n.TrN_TrNId WHERE n.TrN_Data >= @p0 AND n.TrN_Data < @p1 GROUP BY n.TrN_TrNId, n.TrN_Typ, n.TrN_Data ORDER BY n.TrN_Data, n.TrN_TrNId", new DateTime(rok, 1, 1), new DateTime(rok + 1, 1, 1));
        List<string> linie = Csv(dok);
        // On an empty table the sum is DBNull, so the line reads "Razem: " with nothing after it.
        linie.Add("Razem: " + dok.Compute("SUM(Wartosc)", ""));
        // PA_<rok>.txt is overwritten on every run.
        string plik = Sciezka(Ustawienia.KatalogWydrukow, "PA_" + rok + ".txt");
        File.WriteAllLines(plik, linie);
        return plik;
    }

    // procedura składowana z parametrami nazwa=wartość&...
    public static object UruchomProcedure(string proc, string parms)
    {
        Baza.PolaczSql();
        using (SqlCommand cmd = new SqlCommand(proc, Erp.conn))
        {
            // All parameters are passed as strings. Returns the first column of the first row and
            // logs it at level 0.
            cmd.CommandType = CommandType.StoredProcedure;
            foreach (KeyValuePair<string, string> p in Erp.Parametry(parms))
                cmd.Parameters.AddWithValue("@" + p.Key, p.Value);
            object wynik = cmd.ExecuteScalar();
            Log.LogAdd("Procedura " + proc + ": " + wynik, 0, "", 0);
            return wynik;
        }
    }

    // obroty Wn i Ma kont z dekretów
    public static void ZestawieniaKsiegowe()
    {
        // Each entry adds its amount to the Wn of its debit account and to the Ma of its credit
        // account. One entry of 100 from 201 to 401 gives 201 Wn 100 and 401 Ma 100. Null accounts
        // are dropped.
        new dokForm().Pokaz(Baza.Pobierz("SELECT Konto, SUM(Wn) AS Wn, SUM(Ma) AS Ma FROM (SELECT DeE_KontoWn AS Konto, DeE_Kwota AS Wn, 0 AS Ma FROM CDN.DekretyElem UNION ALL SELECT DeE_KontoMa, 0, DeE_Kwota FROM CDN.DekretyElem) o WHERE Konto IS NOT NULL GROUP BY Konto ORDER BY Konto"), "Obroty kont");
    }

    // linie pracownik;cel;od;do;kwota
    public static int UruchomImportDelegacji(string plik)
    {
        // Line fields map in order to @p0 through @p4, and an unknown employee code skips the
        // line.
        return ImportPliku(plik, "INSERT INTO CDN.Delegacje (Del_PraId, Del_Cel, Del_DataOd, Del_DataDo, Del_Kwota) SELECT Pra_PraId, @p1, CAST(@p2 AS DATE), CAST(@p3 AS DATE), CAST(@p4 AS DECIMAL(15,2)) FROM CDN.Pracownicy WHERE Pra_Kod = @p0");
    }

    // linie pracownik;kwota;opis
    public static int UruchomImportUmowyZlecenia(string plik, int miesiac)
    {
        // miesiac takes @p0, so the line fields shift to @p1 through @p3.
        return ImportPliku(plik, "INSERT INTO CDN.UmowyZlecenia (Umw_PraId, Umw_Miesiac, Umw_Kwota, Umw_Opis) SELECT Pra_PraId, @p0, CAST(@p2 AS DECIMAL(15,2)), @p3 FROM CDN.Pracownicy WHERE Pra_Kod = @p1", miesiac);
    }

    // cena PW = suma ilości z receptury razy ceny składników z cennika 1
    public static int UruchomRozliczenieProdukcji(int dokumentId)
    {
        if (Convert.ToInt32(Baza.Wartosc("SELECT COUNT(*) FROM CDN.TraNag WHERE TrN_TrNId = @p0 AND TrN_Typ = @p1", dokumentId, PW)) == 0)
            throw new Exception("Dokument " + dokumentId + " nie jest PW");
        // Each element's price becomes the sum of recipe quantity times the component's list-1
        // price. For example, 2×5.00 + 3×1.50 = 14.50. Components with no price add nothing, and a
        // product with no recipe gets 0.
        return Baza.Wykonaj("UPDATE CDN.TraElem SET TrE_Cena = (SELECT COALESCE(SUM(r.Rec_Ilosc * c.TwC_Wartosc), 0) FROM CDN.Receptury r LEFT JOIN CDN.TwrCeny c ON c.TwC_TwrId = r.Rec_SkladnikId AND c.TwC_Numer = 1 WHERE r.Rec_TwrId = TrE_TwrId) WHERE TrE_TrNId = @p0", dokumentId);
    }

    // linie pracownik;kwota
    public static int UruchomImportDodatkow(string plik, int lpId, int dodId)
    {
        // lpId and dodId take @p0 and @p1, and the line's code and amount follow as @p2 and @p3.
        return ImportPliku(plik, "INSERT INTO CDN.WypDodatki (WDo_LplId, WDo_DodId, WDo_PraId, WDo_Kwota) SELECT @p0, @p1, Pra_PraId, CAST(@p3 AS DECIMAL(15,2)) FROM CDN.Pracownicy WHERE Pra_Kod = @p2", lpId, dodId);
    }

    // RW każdego PW w buforze od nowa ze składników receptur
    public static int UruchomOperacjeKompletacja()
    {
        DataTable pw = Baza.Pobierz("SELECT TrN_TrNId, COALESCE(TrN_PodId, 0) AS KntId, COALESCE(TrN_MagId, 0) AS MagId FROM CDN.TraNag WHERE TrN_Typ = @p0 AND TrN_Bufor = 1", PW);
        foreach (DataRow r in pw.Rows)
        {
            int pwId = Convert.ToInt32(r[0]);
            // Elements are deleted before headers, because the subquery finds them through their
            // RW headers.
            Baza.Wykonaj("DELETE FROM CDN.TraElem WHERE TrE_TrNId IN (SELECT TrN_TrNId FROM CDN.TraNag WHERE TrN_Typ = @p0 AND TrN_ZrdId = @p1)", RW, pwId);
            Baza.Wykonaj("DELETE FROM CDN.TraNag WHERE TrN_Typ = @p0 AND TrN_ZrdId = @p1", RW, pwId);
            // NowyDokument runs as an argument, so the header exists before the insert. Each
            // component gets recipe quantity times PW quantity at price 0: a PW of 10 X with
            // recipe X = 2 Y gives RW Y 20.
            Baza.Wykonaj(NowaPozycja + "SELECT @p0, r.Rec_SkladnikId, SUM(r.Rec_Ilosc * e.TrE_Ilosc), 0 FROM CDN.TraElem e JOIN CDN.Receptury r ON r.Rec_TwrId = e.TrE_TwrId WHERE e.TrE_TrNId = @p1 GROUP BY r.Rec_SkladnikId", NowyDokument(RW, Convert.ToInt32(r[1]), Convert.ToInt32(r[2]), pwId, true), pwId);
        }
        return pw.Rows.Count;
    }

    public static void ImpotujKsiegowosc(dsKsiegowosc.RodzajImportu r)
    {
        // The enum value becomes the Isc_Rodzaj filter: 1 for Dekrety and 2 for RejestrVat.
        UruchomSchemat.UruchomSchematZFormularza((int)r);
    }

    // 0 = wszystkie schematy na ekranie importu, inaczej ten jeden
    public static void UruchomImportZOdleglejBazy(int id)
    {
        // Loads every schema and then filters. An unknown id opens an empty list.
        new ImportZdalnyForm().Pokaz(dsSchematyImportu.getSchematy(0).FindAll(s => id == 0 || s.Isc_Id == id));
    }
}
