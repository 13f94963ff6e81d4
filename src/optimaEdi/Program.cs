using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using DokumentLibrary;
using DokumentLibraryCore;

namespace optimaEdi;

// symbol z kolektora i kod towaru, na który wskazuje
public class MapaSymbolu
{
    public string Symbol { get; set; }
    public string Kod { get; set; }
}

// ustawienia dodatku, zapisywane w pliku Ustawienia.xml
public class Ustawienia
{
    public static readonly string Katalog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OptimaExt");
    public string PolaczenieSql { get; set; } = "Server=localhost;Database=optima;User Id=postgres;Password=postgres";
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
    public static Ustawienia Ustawienia;
    public static dynamic Login;
    public static Erp ERP;

    static string Plik { get { return Path.Combine(Ustawienia.Katalog, "Ustawienia.xml"); } }

    // wczytuje ustawienia; przy braku pliku najpierw zapisuje domyślne
    public static void checkConfig()
    {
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
        Directory.CreateDirectory(Ustawienia.Katalog);
        using (FileStream f = File.Create(Plik))
            new XmlSerializer(typeof(Ustawienia)).Serialize(f, Ustawienia);
    }
}

public static class OptimaErp
{
    // początek każdego zadania: ustawienia, login operatora, połączenie z bazą firmy
    public static void initLib(dynamic login)
    {
        Program.checkConfig();
        Program.Login = login;
        Program.ERP = new Erp(Program.Ustawienia.PolaczenieSql);
    }
}

public class UstawieniaForm : Form
{
    public UstawieniaForm()
    {
        Text = "Ustawienia";
        Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = Program.Ustawienia });
        Controls.Add(new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK });
        FormClosed += ZapiszPoOk;
    }

    // OK zapisuje ustawienia
    public static void ZapiszPoOk(object forma, FormClosedEventArgs e)
    {
        if (((Form)forma).DialogResult == DialogResult.OK)
            Program.zapiszConfig();
    }
}

// mapa symboli kolektora na kody towarów
public class SymbolMapForm : dokForm
{
    public SymbolMapForm()
    {
        Text = "Mapowanie symboli";
        siatka.DataSource = new BindingList<MapaSymbolu>(Program.Ustawienia.MapaSymboli);
        FormClosed += UstawieniaForm.ZapiszPoOk;
    }
}
