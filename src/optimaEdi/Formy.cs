using System.ComponentModel;
using System.Windows.Forms;
using DokumentLibrary;

namespace optimaEdi
{
    // ustawienia dodatku; OK zapisuje plik
    public class UstawieniaForm : Form
    {
        public UstawieniaForm()
        {
            Text = "Ustawienia";
            Width = 600;
            Height = 450;
            Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = Program.Ustawienia });
            Controls.Add(new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK });
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
                Program.zapiszConfig();
            base.OnFormClosed(e);
        }
    }

    // mapa symboli kolektora na kody towarów; OK zapisuje ustawienia
    public class SymbolMapForm : dokForm
    {
        public SymbolMapForm()
        {
            Text = "Mapowanie symboli";
            siatka.DataSource = new BindingList<MapaSymbolu>(Program.Ustawienia.MapaSymboli);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
                Program.zapiszConfig();
            base.OnFormClosed(e);
        }
    }
}
