/*
 * xUnit tests that drive the CHello object against the PostgreSQL database reached through
 * Program.ERP. The constructor points the settings folder at a scratch directory, empties every
 * table in the cdn and public schemas with identities restarted, and seeds fixed rows, so each
 * test starts from the same ids. Okna runs calls that open modal windows, reading their list boxes
 * and closing them with OK from a timer. Results are checked as strings built from query rows by
 * Wiersze, or from files the add-on writes.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using csharp.activex.sample;
using DokumentLibraryCore;
using optimaEdi;
using Xunit;

// baza z towarami A, B, kontrahentami K1, K2, pracownikiem P1, zaznaczeniem G (1, 2)
public class Testy
{
    /// <summary>
    /// Dok is appended to a select list to join document headers to their items.
    /// </summary>
    const string Dane = "/tmp/optimaext-testy", Dok = " FROM CDN.TraNag JOIN CDN.TraElem ON TrE_TrNId = TrN_TrNId";
    const string G = "6f9619ff-8b86-d011-b42d-00c04fc964ff";
    readonly CHello hello = new CHello();
    readonly Login login = new Login();

    public Testy()
    {
        // On Linux LocalApplicationData follows XDG_DATA_HOME; Ustawienia.Katalog is read once per
        // process, so this must be set before the first initLib.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Dane);
        if (Directory.Exists(Dane))
            Directory.Delete(Dane, true);
        OptimaErp.initLib(login);
        // RESTART IDENTITY lets the seed rows get ids from 1 in insert order: A=1, B=2, K1=1,
        // K2=2. G goes in as @p0, so records 1 and 2 are selected under it.
        Sql("DO $$ DECLARE t TEXT; BEGIN FOR t IN SELECT schemaname || '.' || tablename FROM pg_tables WHERE schemaname IN ('cdn', 'public') LOOP EXECUTE 'TRUNCATE ' || t || ' RESTART IDENTITY'; END LOOP; END $$;" +
            "INSERT INTO CDN.Towary (Twr_Kod, Twr_EAN, Twr_Grupa) VALUES ('A', '590', 1), ('B', NULL, 2); INSERT INTO CDN.Kontrahenci (Knt_Kod, Knt_Telefon) VALUES ('K1', '600'), ('K2', NULL);" +
            "INSERT INTO CDN.Pracownicy (Pra_Kod) VALUES ('P1'); INSERT INTO CDN.RptZaznaczenia2 VALUES (@p0, 1), (@p0, 2)", G);
    }

    static void Sql(string sql, params object[] p)
    {
        Program.ERP.Wykonaj(sql, p);
    }

    // wiersze zapytania: pola po ":", wiersze po ","
    static string Wiersze(string sql)
    {
        // Example: rows (1, 2) and (3, NULL) give "1:2,3:", as a null field prints empty; numeric
        // columns keep their scale, as in 2.0000.
        return string.Join(",", Program.ERP.Pobierz(sql).Rows.Cast<DataRow>().Select(r => string.Join(":", r.ItemArray)));
    }

    static string Plik(string katalog, string tekst)
    {
        // Always the same a.txt, so a second call in one folder overwrites the file left there.
        Directory.CreateDirectory(katalog);
        File.WriteAllText(katalog + "/a.txt", tekst);
        return katalog + "/a.txt";
    }

    static void Schemat(int id, string zapytanie, string tabela = null, string procedura = null, string polaczenie = null, int rodzaj = 0)
    {
        // The name is "S" plus the id, which is how a schema shows in the lists, as in "1 S1".
        Sql("INSERT INTO ImportSchematy VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, 0)", id, "S" + id, rodzaj, polaczenie, zapytanie, tabela, procedura);
    }

    // timer czyta listy każdego otwartego okna i zamyka je przez OK
    static string Okna(Action zadanie, Action<Form> akcja = null)
    {
        string widziane = "";
        // A WinForms timer ticks only while a message loop runs, here the one of a modal dialog
        // opened by zadanie; each window seen adds "|" and its list items, so "|" is one window
        // with empty lists and "" means none opened.
        using (Timer t = new Timer { Interval = 100 })
        {
            t.Tick += delegate
            {
                // Copied first, since closing forms changes OpenForms; akcja runs before OK is
                // set, so its edits are the ones OK saves.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    widziane += "|" + string.Join(",", f.Controls.OfType<ListBox>().SelectMany(l => l.Items.Cast<object>()));
                    akcja?.Invoke(f);
                    f.DialogResult = DialogResult.OK;
                }
            };
            t.Start();
            zadanie();
        }
        return widziane;
    }

    [Fact]
    public void UstawieniaIProcedura()
    {
        // akcja changes the live settings while the dialog is open; the file then holds that value
        // only if OK wrote it.
        Okna(() => hello.ShowDialog("Witaj", login), f => Program.Ustawienia.KatalogSms = "sms2");
        Assert.Contains("sms2", File.ReadAllText(Ustawienia.Katalog + "/Ustawienia.xml"));
        Sql("CREATE OR REPLACE FUNCTION dodaj(kod VARCHAR, nr INT) RETURNS INT AS 'INSERT INTO CDN.Pracownicy (Pra_Kod) VALUES (kod || nr); SELECT nr' LANGUAGE sql");
        // Arguments come URL-encoded and out of order: kod "Jan K", nr 7 give the row "Jan K7"
        // after P1.
        hello.UruchomProcedureSQL(login, "dodaj", "nr=7&kod=Jan%20K");
        Assert.Equal("P1,Jan K7", Wiersze("SELECT Pra_Kod FROM CDN.Pracownicy"));
    }

    [Fact]
    public void SchematDokumenty()
    {
        Schemat(1, "SELECT CAST(TrE_Cena AS INT) AS Del_PraId FROM CDN.TraElem WHERE TrE_TrNId = @TrnId", "CDN.Delegacje");
        Sql("INSERT INTO CDN.TraElem (TrE_TrNId, TrE_Cena) VALUES (1, 7), (2, NULL)");
        // Item prices become Del_PraId: document 1 (price 7) succeeds, document 2 (price NULL)
        // gives an error line.
        Assert.StartsWith("7: OK\r\nBŁĄD  Dokument 2: ", hello.UruchomSchematDokumenty(login, 1, G));
        Assert.Equal("7: OKBrak schematu o Id 9", hello.UruchomSchematDokument(login, 1, 1) + hello.UruchomSchematDokumenty(login, 9, "1"));
        Sql("UPDATE ImportSchematy SET Isc_Zapytanie = 'x'");
        Assert.StartsWith("Błąd: ", hello.UruchomSchematDokumenty(login, 1, "1"));
        // Two Delegacje rows (document 1 run twice, document 2 failing) times one schema row gives
        // a count of 2; the lock column is back to 0 after the failed query.
        Assert.Equal("0:2", Wiersze("SELECT MAX(Isc_Blokada), COUNT(*) FROM ImportSchematy, CDN.Delegacje"));
        Sql("UPDATE ImportSchematy SET Isc_Blokada = 1");
        Assert.Contains("jest właśnie uruchomiony", hello.UruchomSchematDokumenty(login, 1, "1"));
    }

    [Fact]
    public void Schematy()
    {
        Schemat(3, "SELECT Twr_Kod AS Pra_Kod FROM CDN.Towary WHERE Twr_Grupa = @grupa", "CDN.Pracownicy");
        Schemat(4, "SELECT current_database() AS Pra_Kod", "CDN.Pracownicy", "UPDATE CDN.Pracownicy SET Pra_Kod = Pra_Kod || '!'", "Server=localhost;Database=postgres;User Id=postgres;Password=postgres");
        // Only B is in group 2, so one result named B is expected.
        hello.UruchomSchematParms(login, 3, "grupa=2");
        Assert.Equal("B", Erp.ERP.ResultsList.Results.Single().ObjectName);
        hello.UruchomSchematy(login, "4,4");
        hello.UruchomSchematFunkcja(login, 4, false, false, true, false);
        // Schema 4 reads current_database() over its own connection and inserts into the main one,
        // then its procedure appends "!" to every row. Two runs give P1!!, postgres!!, postgres!;
        // the third run, with these flags, inserts without the procedure.
        Assert.Equal("P1!!,postgres!!,postgres!,postgres", Wiersze("SELECT Pra_Kod FROM CDN.Pracownicy"));
        Schemat(5, "SELECT Twr_Kod FROM CDN.Towary WHERE Twr_Grupa = 1");
        // The placeholder spelled twr_KOD must still match the column; the expected lines show the
        // count, from the table (2) or the argument (3), put as ^PQ before ^XZ.
        Sql("INSERT INTO ZebraSchematy VALUES (5, 2, '{twr_KOD} {user}^XZ', @p0)", Dane + "/z");
        Okna(() => Assert.Equal("ADMIN", hello.UruchomZebraPrint(login, 5, 0, "")));
        Okna(() => hello.UruchomZebraPrint(login, 5, 3, ""));
        Assert.Equal(new[] { "A ADMIN^PQ2^XZ", "A ADMIN^PQ3^XZ" }, File.ReadAllLines(Dane + "/z"));
    }

    [Fact]
    public void EkranImportu()
    {
        Schemat(1, "SELECT 1", rodzaj: 1);
        Schemat(2, "SELECT 1", rodzaj: 2);
        // Each "|" part is one dialog's list: both schemas, both, only S2 (id 2), only kind 2,
        // only kind 1.
        Assert.Equal("|1 S1,2 S2|1 S1,2 S2|2 S2|2 S2|1 S1", Okna(() => hello.ImportZodleglejBazy(login)) + Okna(() => hello.UruchomSchematForm(login)) + Okna(() => hello.ImportZodleglejBazyId(login, 2))
            + Okna(() => hello.ImportujRejestrVat(login)) + Okna(() => hello.ImportujDekrety(login)));
    }

    [Fact]
    public void ImportEdi()
    {
        // Lines name contractor, product code or EAN, quantity and price; EAN 590 resolves to A,
        // so both items get product 1 under K2.
        string plik = Plik(Program.Ustawienia.KatalogEdi, "K2;A;2;10.5\nK2;590;1;3");
        Okna(() => hello.Hello(login));
        Plik(Program.Ustawienia.KatalogEdi, "K1;ZZ;1;1");
        Assert.Equal("Nieznany towar: ZZ", Assert.Throws<Exception>(() => hello.Hello(login)).Message);
        // The imported file is expected renamed with .imp, while the failed one stays.
        Assert.True(File.Exists(plik + ".imp") && File.Exists(plik));
        Assert.Equal("1:2:1:2.0000:10.50,1:2:1:1.0000:3.00", Wiersze("SELECT TrN_Typ, TrN_PodId, TrE_TwrId, TrE_Ilosc, TrE_Cena" + Dok));
    }

    [Fact]
    public void Kolektor()
    {
        // Maps S1 to B before import, so "S1;2" lands on product 2 and "A;1.5" on product 1, under
        // the header id 9 given.
        Okna(() => hello.KonfiguracjaMapowania(login), f => ((DataTable)f.Controls.OfType<DataGridView>().First().DataSource).Rows.Add("S1", "B"));
        Plik(Program.Ustawienia.KatalogKolektora, "S1;2\nA;1.5");
        Okna(() => hello.ImportKolektor(login, 9));
        Assert.Equal("2:9:2:2.0000,2:9:1:1.5000", Wiersze("SELECT TrN_Typ, TrN_PodId, TrE_TwrId, TrE_Ilosc" + Dok));
        // The file was consumed by the first import, so a second import finds nothing.
        Assert.Equal("Brak danych z kolektora", Assert.Throws<Exception>(() => hello.ImportKolektor(login, 9)).Message);
        Plik(Program.Ustawienia.KatalogKolektora, "S1;4");
        Sesja sesja = new Sesja();
        Okna(() => hello.ImportKolektorObject(login, sesja, sesja.Dokument));
        Assert.Equal(4m, sesja.Dokument.Elementy.Single(e => e.TowarID == 2).Ilosc);
    }

    [Fact]
    public void Eksporty()
    {
        Sql("INSERT INTO CDN.TwrCeny VALUES (1, 2, 9.5); INSERT INTO CDN.TwrIlosci VALUES (1, 1, 5); INSERT INTO CDN.TraElem (TrE_TrNId, TrE_TwrId, TrE_Ilosc) VALUES (2, 1, 3)");
        Okna(() => hello.EksportKolektor(login, 1, 2, 1, 0, 1));
        string towary = File.ReadAllText(Program.Ustawienia.KatalogKolektora + "/towary1.csv");
        Okna(() => hello.EksportKolektor(login, 1, 2, 0, 1, 0));
        // B has no price or stock, so its line ends with zeros.
        Assert.Equal("A;590;;9.50;5.0000B;;;0;0", towary.Trim() + File.ReadAllText(Program.Ustawienia.KatalogKolektora + "/towary2.csv").Trim());
        // One window with no list items.
        Assert.Equal("|", Okna(() => hello.EksportDokPCM(login, 0, 2, 1, Dane, G)));
        Assert.Equal("A;590;3.0000;9.50", File.ReadAllText(Dane + "/dok2.csv").Trim());
    }

    [Fact]
    public void KorektyITowarTestowy()
    {
        Sql("INSERT INTO CDN.TraNag (TrN_Typ, TrN_PodId) VALUES (3, 4), (1, 4), (3, 5); INSERT INTO CDN.TraElem (TrE_TrNId, TrE_TwrId, TrE_Ilosc) VALUES (1, 7, 2); INSERT INTO CDN.Towary (Twr_Kod) VALUES ('TEST1')");
        hello.RealizujZamKorekta(login, 1, false);
        Assert.Throws<Exception>(() => hello.RealizujZamKorekta(login, 1, true));
        Assert.Throws<Exception>(() => hello.RealizujZamKorekta(login, 2, true));
        hello.PobierzRealizujZamKorekta(login);
        hello.DodajTestowyTowar(login);
        // Expected: a correction of order 1 with PodId 4, ZrdId 1, Bufor 1 and quantity -2; one of
        // order 3 (PodId 5, Bufor 0) with no items; and TEST2 as the highest code after TEST1.
        Assert.Equal("4:1:1:-2.0000,5:3:0:,TEST2:::", Wiersze("SELECT CAST(TrN_PodId AS TEXT), TrN_ZrdId, TrN_Bufor, TrE_Ilosc FROM CDN.TraNag LEFT JOIN CDN.TraElem ON TrE_TrNId = TrN_TrNId WHERE TrN_Typ = 4 UNION ALL SELECT MAX(Twr_Kod), NULL, NULL, NULL FROM CDN.Towary"));
    }

    [Fact]
    public void Serwis()
    {
        Sql("INSERT INTO CDN.SrsZlecenia (SrZ_PodId) VALUES (1), (2)");
        hello.WyslijSms(login, 1, false);
        Assert.Equal(new[] { "600", "Zlecenie serwisowe nr 1 jest gotowe do odbioru." }, File.ReadAllLines(Directory.GetFiles(Program.Ustawienia.KatalogSms).Single()));
        // K2 has no phone.
        Assert.Throws<Exception>(() => hello.WyslijSms(login, 2, true));
        hello.ZlecenieSewisowe(login, 1, G);
        Assert.Equal("Zlecenie 1: RW 1, części: 2", hello.SynchronizujDokumentyZlecen(login, 1, ""));
        Assert.Equal("Zlecenie 1: brak zmian\r\nZlecenie 2: brak zmian", hello.SynchronizujDokumentyZlecen(login, 0, G));
        string plik = Plik(Program.Ustawienia.KatalogZlecen, "K1;naprawa\nK9;nieznany");
        // K9 is unknown, so only the K1 line counts.
        Assert.Equal("Zaimportowano zleceń: 1", hello.ImportZlecenSerwisowych(login));
        Assert.True(File.Exists(plik + ".imp"));
        Okna(() => hello.UprawnieniaSewisowe(login), f => ((DataTable)f.Controls.OfType<DataGridView>().First().DataSource).Rows.Add("JAN"));
        // With JAN as the only service operator, ADMIN is refused; an empty list allows all.
        Assert.Contains("ADMIN", Assert.Throws<Exception>(() => hello.ZlecenieSewisowe(login, 1, G)).Message);
    }

    [Fact]
    public void Produkcja()
    {
        Sql("INSERT INTO CDN.TraNag (TrN_Typ, TrN_Bufor) VALUES (1, 1), (1, 0), (5, 1); INSERT INTO CDN.TraElem (TrE_TrNId, TrE_TwrId, TrE_Ilosc) VALUES (1, 1, 10), (1, 2, 1), (2, 1, 50), (3, 1, 3);" +
            "INSERT INTO CDN.TwrIlosci VALUES (1, 1, 2), (2, 1, 1), (1, 2, 1); INSERT INTO CDN.Receptury VALUES (1, 2, 2), (1, 3, 1); INSERT INTO CDN.TwrCeny VALUES (2, 1, 3), (3, 1, 4), (3, 2, 100)");
        hello.PlanProdukcji(login);
        hello.PlanProdukcji(login);
        Plik(Program.Ustawienia.KatalogPlanow, "A;5;2026-01-02\nZZ;1;2026-01-02");
        hello.SzybkiImportPlanow(login);
        // Two plan runs must leave a single A row for today with 7; the imported row keeps its own
        // date, and ZZ is skipped.
        Assert.Equal("1:7.0000:True,1:5.0000:False", Wiersze("SELECT PlP_TwrId, PlP_Ilosc, PlP_Data = CURRENT_DATE FROM PlanProdukcji"));
        hello.RozliczenieProdukcji(login, 3);
        Assert.Throws<Exception>(() => hello.RozliczenieProdukcji(login, 1));
        hello.ZmianyKompletacji(login);
        hello.ZmianyKompletacji(login);
        var m = typeof(IHello).GetMethods();
        // No two IHello methods share the first argument of their single attribute.
        Assert.Equal(m.Length, m.Select(x => x.CustomAttributes.Single().ConstructorArguments[0].Value).Distinct().Count());
        Assert.Equal("5::10.00,6:3:6.0000,6:3:3.0000", Wiersze("SELECT TrN_Typ, TrN_ZrdId, CASE WHEN TrN_Typ = 6 THEN TrE_Ilosc ELSE TrE_Cena END" + Dok + " WHERE TrN_Typ > 1 ORDER BY TrN_Typ, TrE_TwrId"));
    }

    [Fact]
    public void KadryIKsiegowosc()
    {
        // XX is unknown, so only the P1 line is imported.
        Okna(() => hello.ImportDelegacji(login, Plik(Dane, "P1;Kraków;2026-03-01;2026-03-02;120.50\nXX;Gdańsk;2026-03-01;2026-03-02;10")));
        hello.ImportUmowyZlecenia(login, Plik(Dane, "P1;900;montaż"), 3);
        hello.ImportDodatkow(login, Plik(Dane, "P1;50\nXX;60"), 11, 12);
        // Each table holds one row, so the cross join has one row and the sums equal the single
        // values: 11 + 12 = 23.
        Assert.Equal("Kraków:120.50:3:900.00:23:50.00", Wiersze("SELECT MAX(Del_Cel), SUM(Del_Kwota), MAX(Umw_Miesiac), MAX(Umw_Kwota), SUM(WDo_LplId + WDo_DodId), SUM(WDo_Kwota) FROM CDN.Delegacje, CDN.UmowyZlecenia, CDN.WypDodatki"));
        Sql("INSERT INTO CDN.DekretyElem (DeE_KontoWn, DeE_KontoMa, DeE_Kwota) VALUES ('100', '200', 5); INSERT INTO CDN.TraNag (TrN_Typ, TrN_Data) VALUES (2, '2020-05-01'), (1, '2021-01-01'); INSERT INTO CDN.TraElem (TrE_TrNId, TrE_TwrId, TrE_Ilosc, TrE_Cena) VALUES (1, 1, 2, 3), (2, 1, 1, 9)");
        DataTable obroty = null;
        Okna(() => hello.UruchomZestawieniaKsi(login), f => obroty = (DataTable)f.Controls.OfType<DataGridView>().First().DataSource);
        // Row 1 is account 200: 0 debit, 5.00 credit.
        Assert.Equal("200:0:5.00", string.Join(":", obroty.Rows[1].ItemArray));
        hello.PrzygotujWydrukPA(login, 2020);
        // Only document 1 is dated in 2020: 2 × 3 = 6.
        Assert.Equal(new[] { "1;2;2020-05-01;6.000000", "Razem: 6.000000" }, File.ReadAllLines(Program.Ustawienia.KatalogWydrukow + "/PA_2020.txt"));
    }
}
