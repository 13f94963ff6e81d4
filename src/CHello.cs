/*
 * Exposes a COM-creatable class whose public methods are entry points a host process calls with
 * its own login object. Each method first passes that object to OptimaErp.initLib. It then hands
 * the work to OperacjeStarter, a form, or the DokumentLibrary schema runners, and returns a status
 * or result string. A static constructor lets dependent DLLs load from this assembly's own folder.
 * The schema and Zebra entry points open the SQL connection with Program.ERP.PolaczSql before
 * running anything, write progress to a daily log file, and, for schemas run on documents, gather
 * one result line per processed object into a single message.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using optimaEdi;


namespace csharp.activex.sample
{
    /// <summary>
    /// The fixed GUID and ProgId let COM clients create this class by name. ClassInterfaceType.None
    /// means no class interface is generated, so clients reach members only through the interfaces
    /// the class implements, with IHello as the default.
    /// </summary>
    [Guid("873355E1-2D0D-476f-9BEF-C7E645024C32")]
    [ProgId("csharpAx.CHello")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IHello))]
    [ComVisible(true)]
    public class CHello : IHello
    {
        /// <summary>
        /// Runs once, before the type is first used, and subscribes the resolver for the whole
        /// AppDomain. When hosted by another process, normal probing looks in the host's base
        /// directory, so assemblies placed next to this one would otherwise not be found.
        /// </summary>
        static CHello()
        {
            AppDomain.CurrentDomain.AssemblyResolve +=
                new ResolveEventHandler(ResolveFromOwnFolder);
        }

        /// <summary>
        /// Called only when normal binding fails. Returning null lets that failure surface as
        /// usual.
        /// </summary>
        private static Assembly ResolveFromOwnFolder(object sender, ResolveEventArgs args)
        {
            try
            {
                string folder = Path.GetDirectoryName(typeof(CHello).Assembly.Location);
                string name = new AssemblyName(args.Name).Name + ".dll";
                string path = Path.Combine(folder, name);
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            }
            catch
            {
                // Any exception is swallowed, so a failed lookup never throws out of the resolve
                // event and the runtime reports the original load failure instead.
                return null;
            }
        }

        public string DodajTestowyTowar(dynamic login)
        {
            // Every entry point in this class starts with this call, passing the host's login
            // object before doing any other work.
            OptimaErp.initLib(login);
            dsDokumentOpt.DodajTestowyTowar();
            return "Operacja Zakończona";
        }

        public string Hello(dynamic login)
        {
            OptimaErp.initLib(login);
            OperacjeStarter.ImportEdi();
            // Akronim is bound at run time through dynamic. If the login object lacks
            // OperatorParam or Akronim, a RuntimeBinderException is thrown after the import has
            // already run.
            System.Windows.Forms.MessageBox.Show("Operacja Zakończona. Login:  " + login.OperatorParam.Akronim, "");
            return "Operacja Zakończona";
        }

        /// <summary>
        /// Shows the given message, checks configuration, then blocks on the modal settings form.
        /// The return value is 0 whatever happens in the form.
        /// </summary>
        public int ShowDialog(string msg, dynamic login)
        {
            OptimaErp.initLib(login);
            System.Windows.Forms.MessageBox.Show(msg, "");
            // Configuration is checked before the settings form is built.
            Program.checkConfig();

            UstawieniaForm uf = new UstawieniaForm();
            uf.ShowDialog();

            return 0;
        }

        public string ImportKolektor(dynamic login, int KntId)
        {
            OptimaErp.initLib(login);


            OperacjeStarter.DokumentZKolektoraKnt(KntId);

            System.Windows.Forms.MessageBox.Show("Operacja Importu z kolektora Zakończona. Login:  " + login.OperatorParam.Akronim, "");
            return "Operacja Zakończona";
        }

        public string ImportKolektorObject(dynamic login, dynamic Sesja, dynamic dokument)
        {
            OptimaErp.initLib(login);


            // Sesja and dokument are host objects, forwarded untyped without any checks.
            OperacjeStarter.DokumentZKolektoraObjekt(Sesja, dokument);

            System.Windows.Forms.MessageBox.Show("Operacja Importu z kolektora Zakończona. Login:  " + login.OperatorParam.Akronim, "");
            return "Operacja Zakończona";
        }
        public string EksportKolektor(dynamic login, int MagId, int PriceId, int GroupId, int PackageSize, int rotated)
        {
            OptimaErp.initLib(login);

            // Any non-zero value counts as true: 1 and 2 both give true, and only 0 gives false.
            OperacjeStarter.EksportTowarow(MagId, PriceId, GroupId, PackageSize, rotated != 0);

            System.Windows.Forms.MessageBox.Show("Operacja Eksportu na kolektora Zakończona. Login:  " + login.OperatorParam.Akronim, "");
            return "Operacja Zakończona";
        }
        public string EksportDokPCM(dynamic login, int TrnId, int PriceId, int showWind, string katalog, string Zaznaczenia)
        {
            OptimaErp.initLib(login);

            // Unlike rotated above, only exactly 1 turns the window on: showWind=2 gives false.
            // The last argument is always true from this entry point.
            OperacjeStarter.EksportDokPCM(TrnId,PriceId,showWind==1,katalog,Zaznaczenia,true);

            return "Operacja Zakończona";
        }
         public string PlanProdukcji(dynamic login)
        {
            OptimaErp.initLib(login);

            OperacjeStarter.Planuj();

            return "Operacja Zakończona";
        }
        public string SzybkiImportPlanow(dynamic login)
        {
            OptimaErp.initLib(login);

            OperacjeStarter.SzybkiImportPlanow();

            return "Operacja Zakończona";
        }

        public string WyslijSms(dynamic login, int ZlecId, bool potwierdzenie)
        {
            OptimaErp.initLib(login);

            OperacjeStarter.WyslijSms(ZlecId, potwierdzenie);

            return "Operacja Zakończona";
        }

        public string ZlecenieSewisowe(dynamic login, int ZlecId, string Zaznaczenia)
        {
            OptimaErp.initLib(login);

            OperacjeStarter.ZlecenieSerwisowe(ZlecId, Zaznaczenia);

            return "Operacja Zakończona";
        }
        public string SynchronizujDokumentyZlecen(dynamic login, int ZlecId, string Zaznaczenia)
        {
            OptimaErp.initLib(login);

            // Returns the library's own message instead of the fixed status string.
            return OperacjeStarter.SynchronizujDokumentyZlecen(ZlecId, Zaznaczenia);

        }
        public string ImportZlecenSerwisowych(dynamic login)
        {
            OptimaErp.initLib(login);

            return OperacjeStarter.ImportZlecenSerwisowych();

        }
        public string UprawnieniaSewisowe(dynamic login)
        {
            OptimaErp.initLib(login);

            OperacjeStarter.UprawnieniaSerwisowe();

            return "Operacja Zakończona";

        }

        // stare wywołania dla zgodności - wszystkie schematy
        public string ImportZodleglejBazy(dynamic login)
        {
            OptimaErp.initLib(login);

            OperacjeStarter.UruchomImportZOdleglejBazy(0);

            return "Operacja Zakończona";
        }

        // wywołanie dla wszystkie schematy lub wskazany - jeden wywoała
        // zawsze pokazuje formę
        // jeden schemat
        public string ImportZodleglejBazyId(dynamic login, int schematId)
        {
            OptimaErp.initLib(login);

            OperacjeStarter.UruchomImportZOdleglejBazy(schematId);

            return "Operacja Zakończona";
        }


        // nowe wywołania dla zestawu różnych parametrów pola wyboru w formatce
        // przyjmuje wszystkie schematy
        // pokazuje formę na której występuje mechanizm importujący operację
        public string ImportujDekrety(dynamic login)
        {
            OptimaErp.initLib(login);

            // The accounting import entry points differ only in the RodzajImportu value they pass.
            OperacjeStarter.ImpotujKsiegowosc(DokumentLibrary.dsKsiegowosc.RodzajImportu.Dekrety);

            return "Operacja Zakończona";
        }

        // przyjmuje wszystkie schematy
        // pokazuje formę na której występuje mechanizm importujący operację
        public string ImportujRejestrVat(dynamic login)
        {
            OptimaErp.initLib(login);

            OperacjeStarter.ImpotujKsiegowosc(DokumentLibrary.dsKsiegowosc.RodzajImportu.RejestrVat);

            return "Operacja Zakończona";
        }

        // wywołanie konfigurowania map kol symboli wyposażenia
        public string KonfiguracjaMapowania(dynamic login)
        {
            OptimaErp.initLib(login);
            
            // Configuration is checked before the mapping form opens, the same order ShowDialog
            // uses.
            Program.checkConfig();
            SymbolMapForm smp = new SymbolMapForm();
            smp.ShowDialog();
            return "Operacja Zakończona";
        }
        
        public string RealizujZamKorekta(dynamic login, int zamId, bool zatwierdz)
        {
            OptimaErp.initLib(login);
            
            OperacjeStarter.realizujZamowienieNaKorekte(zamId, zatwierdz);
            return "Operacja Zakończona";
        }

        // wywołanie procedury na serwerze
        public string PobierzRealizujZamKorekta(dynamic login)
        {
            OptimaErp.initLib(login);
            OperacjeStarter.pobierzIrealizujZamowienieKorekta();
            return "Operacja Zakończona";
        }

        public string UruchomSchematForm(dynamic login)
        {
            // Passes schemaId 0, which takes the form branch below, so the four true flags have no
            // effect there.
            return UruchomSchematFunkcja(login, 0, true, true, true, true);
        }

        public string UruchomSchematFunkcja(dynamic login, int schematId, bool pokazform, bool pokazEkran, bool import, bool procedura)
        {
            OptimaErp.initLib(login);

            // The connection result is ignored here. UruchomZebraPrint and UruchomSchematy log it
            // instead.
            Program.ERP.PolaczSql();

            // Zero selects the interactive form. Any other id runs that schema directly with the
            // given flags, a fresh empty dsDokumentOpt, and empty parameters.
            if (schematId == 0)
                DokumentLibrary.UruchomSchemat.UruchomSchematZFormularza();
            else
            {
                DokumentLibrary.UruchomSchemat.FunkcjaUruchomSchemat(schematId, pokazform, pokazEkran, import, procedura,new optimaEdi.dsDokumentOpt(),"");
            }
            return "Operacja Zakończona";
        }

        // Schemat z parametrami OpKol*: PCM wypelnia parametry opkol
        // w POST i schemat drukuje na drukarce Zebra na serwerze.
        // ileKopii > 0 nadpisuje pole "Ile kopii" schematu (ZpI_IleKopii)
        public string UruchomZebraPrint(dynamic login, int schematId, int ileKopii, string parms)
        {
            try
            {
                // The whole call is logged to the Zebra file. On failure the exception is logged
                // in full and rethrown unchanged, so the COM caller still receives it.
                LogZebra("START schemat=" + schematId + " kopii=" + ileKopii + " parms=[" + parms + "]");
                OptimaErp.initLib(login);
                DiagnozaPolaczenia(Program.ERP.PolaczSql());
                // ileKopii goes into a static field unchanged, including 0 or negative values. As
                // statics, these values persist into later calls in the same process.
                DokumentLibraryCore.ZebraProcesor.ileKopi = ileKopii;
                // If the login object has no readable Akronim, the failure is ignored and user
                // keeps whatever value it already held.
                try { DokumentLibraryCore.ZebraProcesor.user = login.OperatorParam.Akronim; } catch { }
                DokumentLibrary.UruchomSchemat.FunkcjaUruchomSchemat(schematId, true, true, true, true, new optimaEdi.dsDokumentOpt(), parms);
                LogZebra("KONIEC OK");
                // Returns ZebraProcesor.user as it stands after the schema run, not the fixed
                // status string.
                return DokumentLibraryCore.ZebraProcesor.user;
            }
            catch (Exception ex)
            {
                LogZebra("BLAD: " + ex);
                throw;
            }
        }

        // diagnostyka połączenia SQL
        private static void DiagnozaPolaczenia(bool polaczono)
        {
            // Diagnostics only: every failure is caught and logged, so this method never stops the
            // caller.
            try
            {
                var conn = DokumentLibraryCore.Erp.conn;
                // A null connection is logged as "null". Otherwise its state, server and database
                // are logged.
                LogZebra("PolaczSql=" + polaczono + " conn=" + (conn == null ? "null" : conn.State.ToString()
                    + " serwer=" + conn.DataSource + " baza=" + conn.Database));
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                {
                    try
                    {
                        // The schema query is run and its rows are only counted, to prove the
                        // connection can read. The reader is disposed before returning, so the
                        // connection is free for the schema run that follows.
                        using (var cmd = new Microsoft.Data.SqlClient.SqlCommand(DokumentLibraryCore.dsSchematyImportu.selectQuery, conn))
                        using (var rd = cmd.ExecuteReader())
                        {
                            int n = 0;
                            while (rd.Read()) n++;
                            LogZebra("zapytanie schematow OK, wierszy=" + n);
                        }
                    }
                    catch (Exception ex) { LogZebra("zapytanie schematow BLAD: " + ex.Message); }
                }
            }
            catch (Exception ex) { LogZebra("DiagnozaPolaczenia BLAD: " + ex.Message); }
        }

        /// <summary>
        /// Appends one time-stamped line to a per-day file, zebra-&lt;yyyyMMdd&gt;.log, under
        /// LocalApplicationData\OptimaExt\Logs, using local time. CreateDirectory does nothing if
        /// the folder already exists. Any I/O error is swallowed so logging can never break an
        /// entry point.
        /// </summary>
        private static void LogZebra(string msg)
        {
            try
            {
                string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OptimaExt", "Logs");
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, "zebra-" + DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    DateTime.Now.ToString("HH:mm:ss.fff") + " " + msg + Environment.NewLine);
            }
            catch { }
        }

        // funkcja ustawia parametry i jest wywoływana z formy - z parametrami nastaw
        // uruchom schemat z parametrami nastaw
        public string UruchomSchematParms(dynamic login, int schematId, string parms)
        {
            OptimaErp.initLib(login);
            Program.ERP.PolaczSql();

            // The schema row is passed without a null check, unlike UruchomSchematDokumenty. The
            // four flags are false, parms is forwarded as given, and the document id is 0.
            DokumentLibraryCore.Erp.ERP.uruchomSchemat(DokumentLibraryCore.dsSchematyImportu.getSchemat(schematId),
                new DokumentLibrary.dokForm(), new DokumentLibrary.ImportZdalnyForm(), false, false, false, false, parms,0);

            return "Operacja Zakończona";
        }

        // funkcja wyłącznie do drukowania trwałego przy zamykaniu roku
        public string PrzygotujWydrukPA(dynamic login, int rok)
        {
            OptimaErp.initLib(login);

            OperacjeStarter.WydrukTrwale(rok);

            return "Operacja Zakończona";
        }

        public string UruchomProcedureSQL(dynamic login, string proc, string parms)
        {
            OptimaErp.initLib(login);

            // The procedure name and parameter string are forwarded exactly as received.
            OperacjeStarter.UruchomProcedure(proc, parms);

            return "Operacja Zakończona";
        }

        public string UruchomZestawieniaKsi(dynamic login)
        {
            OptimaErp.initLib(login);

            OperacjeStarter.ZestawieniaKsiegowe();

            return "Operacja Zakończona";
          
        }
        public string ImportDelegacji(dynamic login, string plik)
        {
            OptimaErp.initLib(login);
            OperacjeStarter.UruchomImportDelegacji(plik);

            // The message box appears only after the import returns, and it also reads Akronim
            // dynamically.
            System.Windows.Forms.MessageBox.Show("Operacja Zakończona. Login:  " + login.OperatorParam.Akronim, "");
            return "Operacja Zakończona";
        }
        public string ImportUmowyZlecenia(dynamic login, string plik, int Miesiac)
        {
            OptimaErp.initLib(login);
            // Miesiac is passed through without any range check.
            OperacjeStarter.UruchomImportUmowyZlecenia(plik, Miesiac);
            return "Operacja Zakończona";
        }

        public string RozliczenieProdukcji(dynamic login, int DokumentId)
        {
            OptimaErp.initLib(login);
            OperacjeStarter.UruchomRozliczenieProdukcji(DokumentId);
            return "Operacja Zakończona";
        }


        public string ImportDodatkow(dynamic login, string plik, int LpId, int DodId) 
        {
            OptimaErp.initLib(login);
            OperacjeStarter.UruchomImportDodatkow(plik, LpId, DodId);
            return "Operacja Zakończona";
        }

        public string ZmianyKompletacji(dynamic login) {
        OptimaErp.initLib(login);
            OperacjeStarter.UruchomOperacjeKompletacja();
            return "Operacja Zakończona";
        }

        // wywołanie dla wskazanych schematów jeden lub kilka
        // nie pokazuje formy i pobiera schematy od wskazanego wyżej
        public string UruchomSchematy(dynamic login, string schematy)
        {
            // Failures are logged and rethrown. Schemas that ran before the failure are not
            // undone.
            try
            {
                LogZebra("UruchomSchematy START schematy=[" + schematy + "]");
                OptimaErp.initLib(login);
                DiagnozaPolaczenia(Program.ERP.PolaczSql());

                // The string is trimmed as a whole and split on commas only. Int32.Parse accepts
                // surrounding spaces, so "3, 7" runs schema 3 and then 7. An empty entry, as in
                // "3,,7", throws FormatException after schema 3 has already run.
                foreach (string s in schematy.Trim().Split(','))
                {
                    Int32 schemat = Int32.Parse(s);

                    DokumentLibraryCore.Log.LogAdd("Uruchom schmemat :" + schemat, 0, "", 0);
                    LogZebra("schemat " + schemat + ": uruchamiam");
                    // Runs with flags false, false, true, true, no parameters and document id 0,
                    // so no form is shown.
                    DokumentLibraryCore.Erp.ERP.uruchomSchemat(DokumentLibraryCore.dsSchematyImportu.getSchemat(schemat),
                        new DokumentLibrary.dokForm(), new DokumentLibrary.ImportZdalnyForm(), false, false, true, true, "",0);
                    LogZebra("schemat " + schemat + ": koniec");
                }

                LogZebra("UruchomSchematy KONIEC OK");
                return "Operacja Zakończona";
            }
            catch (Exception ex)
            {
                LogZebra("UruchomSchematy BLAD: " + ex);
                throw;
            }
        }

        // Schemat uruchomiony na wskazanym dokumencie (Id nagłówka tabeli CDN.TraNag).
        public string UruchomSchematDokument(dynamic login, int schematId, int trnId)
        {
            // Wraps the single id as a one-item list. Zero or negative ids are filtered out later,
            // which yields "Nie wskazano dokumentów".
            return UruchomSchematDokumenty(login, schematId, trnId.ToString());
        }

        // Schemat uruchomiony na wskazanych dokumentach (Id nagłówków CDN.TraNag)
        // albo na zaznaczeniu z poziomu optima (guid,guid,...).
        // Zwraca komunikat z wynikiem przetwarzania wszystkich dokumentów.
        public string UruchomSchematDokumenty(dynamic login, int schematId, string dokumenty)
        {
            // Unlike UruchomSchematy, exceptions are logged and returned as text, so the caller
            // always gets a string.
            try
            {
                OptimaErp.initLib(login);
                Program.ERP.PolaczSql();

                DokumentLibraryCore.dsSchematyImportu.ImportSchematRow row = DokumentLibraryCore.dsSchematyImportu.getSchemat(schematId);
                // Returns before any document lookup when the schema id is unknown.
                if (row == null)
                    return "Brak schematu o Id " + schematId;

                // identyfikatory dokumentów: guid zaznaczenia albo lista Id przecinkiem
                List<int> ids = IdentyfikatoryDokumentow(dokumenty);
                if (ids.Count == 0)
                    return "Nie wskazano dokumentów";

                List<string> wyniki = new List<string>();
                foreach (int trnId in ids)
                {
                    // Cleared before each document so lines from the previous document are not
                    // reported again. If the run leaves it null, the document is treated as having
                    // no result lines.
                    DokumentLibraryCore.Erp.ERP.ResultsList = null;
                    int rozl = DokumentLibraryCore.Erp.ERP.uruchomSchemat(row, new DokumentLibrary.dokForm(),
                        new DokumentLibrary.ImportZdalnyForm(), false, false, true, true, "", trnId);
                    if (rozl < 0)
                    {
                        // schemat jest właśnie uruchomiony przez inny proces (np. Optima.Server)
                        wyniki.Add("Schemat „" + row.Isc_Name + "” jest właśnie uruchomiony (np. przez Optima.Server) — spróbuj za kilka minut.");
                        // Stops at the first busy result. Lines already gathered for earlier
                        // documents are still returned.
                        break;
                    }

                    List<DokumentLibraryCore.ResultLine> linie = DokumentLibraryCore.Erp.ERP.ResultsList == null
                        ? new List<DokumentLibraryCore.ResultLine>()
                        : DokumentLibraryCore.Erp.ERP.ResultsList.Results;
                    if (linie.Count == 0)
                        wyniki.Add("Dokument " + trnId + ": brak zmian");
                    foreach (DokumentLibraryCore.ResultLine linia in linie)
                    {
                        string nazwa = string.IsNullOrEmpty(linia.ObjectName) ? "Dokument " + trnId : linia.ObjectName;
                        // A non-zero Error adds a prefix. For example, Error=1 with an empty
                        // ObjectName for document 12 gives "BŁĄD  Dokument 12: " followed by the
                        // result text.
                        wyniki.Add((linia.Error != 0 ? "BŁĄD  " : "") + nazwa + ": " + linia.Resoult);
                    }
                }
                // One line per result, joined with CRLF. A document with no lines contributes its
                // "brak zmian" line.
                return string.Join("\r\n", wyniki);
            }
            catch (Exception ex)
            {
                DokumentLibraryCore.Log.LogAdd("UruchomSchematDokumenty: " + ex, 4, "", 0);
                return "Błąd: " + ex.Message;
            }
        }

        // dokumenty zaznaczone w programie optima (CDN.RptZaznaczenia2) albo lista Id
        private static List<int> IdentyfikatoryDokumentow(string dokumenty)
        {
            List<int> trnIds = new List<int>();
            // Null becomes empty text, which is not a GUID and contains no ids, so the result is
            // an empty list.
            string wejscie = (dokumenty ?? "").Trim();
            Guid guid;
            // For a GUID, the ids come from the selection rows stored under that GUID, read over
            // DokumentLibraryCore.Erp.conn. That connection must already be open, which is why
            // callers run PolaczSql first. Duplicates are not removed on this path.
            if (Guid.TryParse(wejscie, out guid))
            {
                using (Microsoft.Data.SqlClient.SqlCommand cmd = new Microsoft.Data.SqlClient.SqlCommand(
                    "SELECT RpZ2_GIDNumer FROM CDN.RptZaznaczenia2 WHERE RpZ2_GUID = @Guid", DokumentLibraryCore.Erp.conn))
                {
                    // The trimmed text is bound as a string parameter, not as the parsed Guid
                    // value.
                    cmd.Parameters.AddWithValue("@Guid", wejscie);
                    using (Microsoft.Data.SqlClient.SqlDataReader rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                            trnIds.Add(Convert.ToInt32(rd.GetValue(0)));
                    }
                }
                return trnIds;
            }
            // Splits on commas, semicolons and spaces, keeping the first occurrence of each
            // positive integer. For example, "12; 12,abc, -3 40" yields [12, 40]: the second 12 is
            // a duplicate, "abc" does not parse, and -3 is not positive.
            foreach (string id in wejscie.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int wartosc;
                if (Int32.TryParse(id, out wartosc) && wartosc > 0 && !trnIds.Contains(wartosc))
                    trnIds.Add(wartosc);
            }
            return trnIds;
        }
    }
}
