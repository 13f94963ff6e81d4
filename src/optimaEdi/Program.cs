/*
 * Keeps the add-on's settings in an XML file under the local application data folder and opens the
 * ERP database from them. Ustawienia holds folder paths, the SQL connection string, the service
 * operators and the symbol map, and is serialized whole by XmlSerializer. Program holds the loaded
 * settings, the login and the Erp object as static fields for other code to read.
 * OptimaErp.initLib must run first: it loads or creates the file, then builds Erp from the
 * connection string. Two forms edit the settings and write the file only when closed with OK.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using DokumentLibrary;
using DokumentLibraryCore;

namespace optimaEdi;

// symbol z kolektora i kod towaru, na który wskazuje
public class MapaSymbolu
{
    public string Symbol, Kod;
}

// ustawienia dodatku, zapisywane w pliku Ustawienia.xml
public class Ustawienia
{
    /// <summary>
    /// Static, so XmlSerializer never writes it and the file's folder cannot be moved by the file
    /// itself; it is computed once, when the type is first used.
    /// </summary>
    public static readonly string Katalog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OptimaExt");
    public string PolaczenieSql { get; set; } = "Server=localhost;Database=optima;User Id=postgres;Password=postgres";
    /// <summary>
    /// Defaults only: being serialized properties, the saved file can point each folder elsewhere.
    /// </summary>
    public string KatalogEdi { get; set; } = Path.Combine(Katalog, "Edi");
    public string KatalogKolektora { get; set; } = Path.Combine(Katalog, "Kolektor");
    public string KatalogPlanow { get; set; } = Path.Combine(Katalog, "Plany");
    public string KatalogZlecen { get; set; } = Path.Combine(Katalog, "Zlecenia");
    public string KatalogSms { get; set; } = Path.Combine(Katalog, "Sms");
    public string KatalogWydrukow { get; set; } = Path.Combine(Katalog, "Wydruki");
    // operatorzy serwisu po przecinku, pusto = wszyscy
    public string OperatorzySerwisu { get; set; } = "";
    public List<MapaSymbolu> MapaSymboli { get; set; } = new List<MapaSymbolu>();
}

public static class Program
{
    /// <summary>
    /// Null until checkConfig runs; each load replaces the object rather than updating it.
    /// </summary>
    public static Ustawienia Ustawienia;
    public static dynamic Login;
    public static Erp ERP;

    /// <summary>
    /// Ustawienia.Katalog here resolves to the static field of the type, so the path is known
    /// before any settings are loaded.
    /// </summary>
    static string Plik { get { return Path.Combine(Ustawienia.Katalog, "Ustawienia.xml"); } }

    // wczytuje ustawienia; przy braku pliku najpierw zapisuje domyślne
    public static void checkConfig()
    {
        // On first run the defaults are written and then read back, so both branches end with an
        // object taken from the file; a malformed file makes Deserialize throw, and nothing here
        // catches it.
        if (!File.Exists(Plik))
        {
            Ustawienia = new Ustawienia();
            zapiszConfig();
        }
        using (FileStream f = File.OpenRead(Plik))
            Ustawienia = (Ustawienia)new XmlSerializer(typeof(Ustawienia)).Deserialize(f);
    }

    public static void zapiszConfig()
    {
        // Needed on first run before File.Create; it does nothing when the folder exists, and
        // File.Create then overwrites the old file.
        Directory.CreateDirectory(Ustawienia.Katalog);
        using (FileStream f = File.Create(Plik))
            new XmlSerializer(typeof(Ustawienia)).Serialize(f, Ustawienia);
    }
}

public static class OptimaErp
{
    // początek każdego zadania: ustawienia, login, baza firmy
    public static void initLib(dynamic login)
    {
        // Settings must load before Erp is built, since Erp takes its connection string; each call
        // rereads the file.
        Program.checkConfig();
        Program.Login = login;
        Program.ERP = new Erp(Program.Ustawienia.PolaczenieSql);
    }
}

// ustawienia dodatku; OK zapisuje plik
public class UstawieniaForm : Form
{
    public UstawieniaForm()
    {
        Text = "Ustawienia";
        // The grid edits the live settings object, so changes stay in memory even after Cancel;
        // only writing the file depends on OK.
        Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = Program.Ustawienia });
        Controls.Add(new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK });
        FormClosed += delegate
        {
            if (DialogResult == DialogResult.OK)
                Program.zapiszConfig();
        };
    }
}

// mapa symboli kolektora na kody towarów; OK zapisuje ustawienia
public class SymbolMapForm : dokForm
{
    public SymbolMapForm()
    {
        Text = "Mapowanie symboli";
        // A copy of the map, so closing without OK leaves the settings untouched; five blank rows
        // give room for new entries.
        DataTable mapa = new DataTable();
        mapa.Columns.Add("Symbol");
        mapa.Columns.Add("Kod");
        foreach (MapaSymbolu m in Program.Ustawienia.MapaSymboli)
            mapa.Rows.Add(m.Symbol, m.Kod);
        for (int i = 0; i < 5; i++)
            mapa.Rows.Add();
        siatka.DataSource = mapa;
        FormClosed += delegate
        {
            if (DialogResult != DialogResult.OK)
                return;
            // On OK the map is rebuilt from the table: rows whose Symbol is empty or null are
            // dropped, duplicate symbols are all kept, and a null Kod becomes an empty string.
            // Example: (S1, B) plus the five blank rows gives one entry.
            Program.Ustawienia.MapaSymboli.Clear();
            foreach (DataRow r in mapa.Select("Symbol <> ''"))
                Program.Ustawienia.MapaSymboli.Add(new MapaSymbolu { Symbol = r[0].ToString(), Kod = r[1].ToString() });
            Program.zapiszConfig();
        };
    }
}
