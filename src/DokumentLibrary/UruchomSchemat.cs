using System;
using DokumentLibraryCore;
using optimaEdi;

namespace DokumentLibrary
{
    public class dsKsiegowosc
    {
        public enum RodzajImportu { Dekrety = 1, RejestrVat = 2 }
    }

    public static class UruchomSchemat
    {
        // ekran importu ze schematami danego rodzaju (0 = wszystkie)
        public static void UruchomSchematZFormularza(int rodzaj = 0)
        {
            new ImportZdalnyForm().Pokaz(dsSchematyImportu.getSchematy(rodzaj));
        }

        public static int FunkcjaUruchomSchemat(int id, bool pokazform, bool pokazEkran, bool import, bool procedura, dsDokumentOpt ds, string parms)
        {
            dsSchematyImportu.ImportSchematRow row = dsSchematyImportu.getSchemat(id);
            if (row == null)
                throw new Exception("Brak schematu o Id " + id);
            return Erp.ERP.uruchomSchemat(row, new dokForm(), new ImportZdalnyForm(), pokazform, pokazEkran, import, procedura, parms, 0);
        }
    }
}
