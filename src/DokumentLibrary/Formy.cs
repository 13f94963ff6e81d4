/*
 * Windows Forms screens for import schemas. dokForm shows a DataTable in a grid, and its OK button
 * closes the modal dialog with DialogResult.OK. ImportZdalnyForm lists schema rows, runs the
 * selected one through Erp.ERP.uruchomSchemat and passes itself as the results screen, which
 * PokazWyniki fills. UruchomSchemat is the static entry point: it loads schemas through
 * dsSchematyImportu and opens the list, or it runs one schema by id with a fresh form pair. All
 * paths need Erp.ERP to be constructed first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using DokumentLibraryCore;
using optimaEdi;

namespace DokumentLibrary;

// formatka z siatką danych i przyciskiem OK
public class dokForm : Form
{
    // nowe wiersze dopisuje zadanie, puste na końcu tabeli
    protected DataGridView siatka = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false };

    public dokForm()
    {
        Controls.Add(siatka);
        Controls.Add(new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK });
    }

    /// <summary>
    /// The DataTable is bound directly, so grid edits change the caller's data. Closing the window
    /// any way other than OK returns a value other than OK, and callers treat that as cancel.
    /// </summary>
    public DialogResult Pokaz(DataTable dane, string tytul)
    {
        Text = tytul;
        siatka.DataSource = dane;
        return ShowDialog();
    }

    // zmiany z siatki trafiają do danych przed zamknięciem
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Clearing CurrentCell makes the grid commit the cell being typed in, and EndCurrentEdit
        // then pushes the pending row edit into the DataTable. Without these two steps, the last
        // edited value could be missing when the caller reads the table.
        siatka.CurrentCell = null;
        if (siatka.DataSource != null)
            BindingContext[siatka.DataSource].EndCurrentEdit();
        base.OnFormClosing(e);
    }
}

// ekran importu: schematy z przyciskiem Uruchom i wyniki
public class ImportZdalnyForm : Form
{
    ListBox schematy = new ListBox { Dock = DockStyle.Left, Width = 250 };
    ListBox wyniki = new ListBox { Dock = DockStyle.Fill };

    public ImportZdalnyForm()
    {
        Text = "Import z odległej bazy";
        Width = 700;
        Button uruchom = new Button { Text = "Uruchom", Dock = DockStyle.Bottom };
        uruchom.Click += delegate
        {
            // Without a selection a click does nothing. Otherwise every stage runs, with empty
            // parameters and TrnId 0, and each click gets a new review form.
            if (schematy.SelectedItem != null)
                Erp.ERP.uruchomSchemat((dsSchematyImportu.ImportSchematRow)schematy.SelectedItem, new dokForm(), this, true, true, true, true, "", 0);
        };
        Controls.Add(wyniki);
        Controls.Add(schematy);
        Controls.Add(uruchom);
    }

    public void Pokaz(List<dsSchematyImportu.ImportSchematRow> lista)
    {
        // Items show through ImportSchematRow.ToString, as "id name".
        schematy.Items.AddRange(lista.ToArray());
        ShowDialog();
    }

    public void PokazWyniki(ResultsList lista)
    {
        wyniki.Items.Clear();
        foreach (ResultLine linia in lista.Results)
            wyniki.Items.Add((linia.Error != 0 ? "BŁĄD  " : "") + linia.ObjectName + ": " + linia.Resoult);
        // When the run started from this window's own button, the form is already visible and only
        // the list is refreshed. A hidden form, such as the one made in FunkcjaUruchomSchemat,
        // opens modally to show the results.
        if (!Visible)
            ShowDialog();
    }
}

public class dsKsiegowosc
{
    /// <summary>
    /// The numbers are used as Isc_Rodzaj filters through ImpotujKsiegowosc.
    /// </summary>
    public enum RodzajImportu { Dekrety = 1, RejestrVat = 2 }
}

public static class UruchomSchemat
{
    // ekran importu ze schematami danego rodzaju (0 = wszystkie)
    public static void UruchomSchematZFormularza(int rodzaj = 0)
    {
        new ImportZdalnyForm().Pokaz(dsSchematyImportu.getSchematy(rodzaj));
    }

    /// <summary>
    /// Throws when no schema has that id. Otherwise it returns what uruchomSchemat returns: -1 if
    /// the schema is locked, 0 if the user cancels, or the number of rows processed.
    /// </summary>
    public static int FunkcjaUruchomSchemat(int id, bool pokazform, bool pokazEkran, bool import, bool procedura, dsDokumentOpt ds, string parms)
    {
        dsSchematyImportu.ImportSchematRow row = dsSchematyImportu.getSchemat(id);
        if (row == null)
            throw new Exception("Brak schematu o Id " + id);
        return Erp.ERP.uruchomSchemat(row, new dokForm(), new ImportZdalnyForm(), pokazform, pokazEkran, import, procedura, parms, 0);
    }
}
