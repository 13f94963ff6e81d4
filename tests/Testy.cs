using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using csharp.activex.sample;
using DokumentLibrary;
using DokumentLibraryCore;
using optimaEdi;
using Xunit;

// każdy test na pustej bazie optima (stubs/baza.sh) i z domyślnymi ustawieniami w katalogu tymczasowym
public class Testy
{
    static readonly string Dane = Path.Combine(Path.GetTempPath(), "optimaext-testy");
    const string Guid1 = "6f9619ff-8b86-d011-b42d-00c04fc964ff";
    readonly CHello hello = new CHello();
    readonly Login login = new Login();

    static Testy()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Dane);
    }

    public Testy()
    {
        if (Directory.Exists(Dane))
            Directory.Delete(Dane, true);
        OptimaErp.initLib(login);
        Sql("DO $$ DECLARE t TEXT; BEGIN FOR t IN SELECT schemaname || '.' || tablename FROM pg_tables WHERE schemaname IN ('cdn', 'public') LOOP EXECUTE 'TRUNCATE ' || t || ' RESTART IDENTITY CASCADE'; END LOOP; END $$");
    }

    static object Sql(string sql, params object[] p)
    {
        return Program.ERP.Wartosc(sql, p);
    }

    static string Plik(string katalog, string nazwa, string tekst)
    {
        Directory.CreateDirectory(katalog);
        File.WriteAllText(Path.Combine(katalog, nazwa), tekst);
        return Path.Combine(katalog, nazwa);
    }

    static void Schemat(int id, string zapytanie, string tabela = null, string procedura = null, string polaczenie = null, int rodzaj = 0)
    {
        Sql("INSERT INTO ImportSchematy VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, 0)", id, "S" + id, rodzaj, polaczenie, zapytanie, tabela, procedura);
    }

    // zadanie z oknami: timer czyta każde otwarte okno i zamyka je przez OK
    static string Okna(Func<object> zadanie, Action<Form> akcja = null)
    {
        List<string> widziane = new List<string>();
        using (Timer t = new Timer { Interval = 100 })
        {
            t.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    widziane.Add(f.Text + "|" + string.Join(",", f.Controls.OfType<ListBox>().SelectMany(l => l.Items.Cast<object>())));
                    if (akcja != null)
                        akcja(f);
                    f.DialogResult = DialogResult.OK;
                }
            };
            t.Start();
            zadanie();
        }
        return string.Join(";", widziane);
    }

    [Fact]
    public void ShowDialog_ZapisujeUstawienia()
    {
        Okna(() => hello.ShowDialog("Witaj", login), f => Program.Ustawienia.KatalogSms = "/tmp/sms-z-formy");
        Assert.Contains("/tmp/sms-z-formy", File.ReadAllText(Path.Combine(Ustawienia.Katalog, "Ustawienia.xml")));
    }

    [Fact]
    public void UruchomProcedureSQL_ParametryPoNazwie()
    {
        Sql("CREATE OR REPLACE FUNCTION dodaj_pracownika(kod VARCHAR, nr INT) RETURNS INT AS 'INSERT INTO CDN.Pracownicy (Pra_Kod) VALUES (kod || nr); SELECT nr' LANGUAGE sql");
        hello.UruchomProcedureSQL(login, "dodaj_pracownika", "nr=7&kod=Jan%20K");
        Assert.Equal("Jan K7", Sql("SELECT Pra_Kod FROM CDN.Pracownicy"));
        Assert.Contains("does not exist", Assert.ThrowsAny<Exception>(() => hello.UruchomProcedureSQL(login, "nie_ma_takiej", "")).Message);
    }

    [Fact]
    public void Parametry_DekodujaFormularz()
    {
        Assert.Equal(new Dictionary<string, string> { { "a", "1" }, { "b", "x y" } }, Erp.Parametry("a=1&b=x%20y"));
        Assert.Empty(Erp.Parametry(""));
    }
}
