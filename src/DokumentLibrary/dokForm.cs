using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using DokumentLibraryCore;

namespace DokumentLibrary
{
    // formatka z siatką danych i przyciskiem OK
    public class dokForm : Form
    {
        protected DataGridView siatka = new DataGridView { Dock = DockStyle.Fill };

        public dokForm()
        {
            Width = 700;
            Height = 450;
            Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            Controls.Add(siatka);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        public DialogResult Pokaz(DataTable dane, string tytul)
        {
            Text = tytul;
            siatka.DataSource = dane;
            return ShowDialog();
        }

        // zmiany z siatki trafiają do danych przed zamknięciem
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            siatka.EndEdit();
            if (siatka.DataSource != null)
                BindingContext[siatka.DataSource].EndCurrentEdit();
            base.OnFormClosing(e);
        }
    }

    // ekran importu: lista schematów z przyciskiem Uruchom i wyniki ostatniego uruchomienia
    public class ImportZdalnyForm : Form
    {
        ListBox schematy = new ListBox { Dock = DockStyle.Left, Width = 250 };
        ListBox wyniki = new ListBox { Dock = DockStyle.Fill };

        public ImportZdalnyForm()
        {
            Text = "Import z odległej bazy";
            Width = 800;
            Height = 450;
            Button uruchom = new Button { Text = "Uruchom", Dock = DockStyle.Bottom };
            uruchom.Click += delegate
            {
                dsSchematyImportu.ImportSchematRow row = schematy.SelectedItem as dsSchematyImportu.ImportSchematRow;
                if (row != null)
                    Erp.ERP.uruchomSchemat(row, new dokForm(), this, true, true, true, true, "", 0);
            };
            Controls.Add(wyniki);
            Controls.Add(schematy);
            Controls.Add(uruchom);
        }

        public void Pokaz(List<dsSchematyImportu.ImportSchematRow> lista)
        {
            schematy.Items.AddRange(lista.ToArray());
            ShowDialog();
        }

        public void PokazWyniki(ResultsList lista)
        {
            wyniki.Items.Clear();
            foreach (ResultLine linia in lista.Results)
                wyniki.Items.Add((linia.Error != 0 ? "BŁĄD  " : "") + linia.ObjectName + ": " + linia.Resoult);
            if (!Visible)
                ShowDialog();
        }
    }
}
