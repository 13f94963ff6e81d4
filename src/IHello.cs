/*
 * Declares the COM contract that the ActiveX sample exposes as a dual interface, so script and
 * late-bound hosts call members through IDispatch by DispId while early-bound clients call through
 * the vtable. Every member except ShowDialog takes the login object as its first argument and
 * returns a string. ShowDialog takes login second and returns an int.
 */
using System;
using System.Runtime.InteropServices;

namespace csharp.activex.sample
{
    /// <summary>
    /// The GUID is the interface identifier that registered type libraries and compiled clients
    /// refer to, so changing it makes existing callers unable to find the interface.
    /// </summary>
    [Guid("E86A9038-368D-4e8f-B389-FDEF38935B2F")]
    [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IHello
    {

        /// <summary>
        /// Because the interface is dual, vtable slots follow declaration order, so new members
        /// should be appended rather than inserted or reordered to keep early-bound callers
        /// working.
        /// </summary>
        [DispId(1)]
        string Hello(object login);
        /// <summary>
        /// Unlike every other member, this one takes login as the second argument, so positional
        /// callers must not assume the usual order.
        /// </summary>
        [DispId(2)]
        int ShowDialog(string msg, object login);
        /// <summary>
        /// Under default interop marshaling, parameters typed object cross COM as VARIANTs, so a
        /// host can pass whatever value its runtime holds.
        /// </summary>
        [DispId(3)]
        string ImportKolektor(object login, int KntId);
        /// <summary>
        /// DispIds are not sequential: 33 comes after 3 and 40 to 44 follow 30. Late-bound callers
        /// bind by these numbers, so existing values must stay fixed when members are added.
        /// </summary>
        [DispId(33)]
        string ImportKolektorObject(object login, object Sesja, object dokument);
        [DispId(4)]
        string EksportKolektor(object login, int MagId, int PriceId, int GroupId, int PackageSize, int rotated);
        [DispId(5)]
        string EksportDokPCM(object login, int TrnId, int PriceId, int showWind, string katalog, string Zaznaczenia);
        [DispId(6)]
        string PlanProdukcji(object login);
        [DispId(7)]
        string ZlecenieSewisowe(object login, int ZlecId, string Zaznaczenia);
        [DispId(8)]
        string UprawnieniaSewisowe(object login);
        [DispId(9)]
        string ImportZodleglejBazy(object login);
        /// <summary>
        /// Under default COM marshaling, the bool parameter crosses as a VARIANT_BOOL, so script
        /// callers pass true or false.
        /// </summary>
        [DispId(10)]
        string WyslijSms(object login, int ZlecId, bool potwierdzenie);
        [DispId(11)]
        string ImportujDekrety(object login);
        [DispId(12)]
        string ImportujRejestrVat(object login);
        [DispId(13)]
        string KonfiguracjaMapowania(object login);
        [DispId(14)]
        string SzybkiImportPlanow(object login);
        [DispId(15)]
        string ImportZodleglejBazyId(object login, int schematId);
        [DispId(16)]
        string RealizujZamKorekta(object login, int zamId, bool Zatwierdz);
        [DispId(17)]
        string PobierzRealizujZamKorekta(object login);
        [DispId(18)]
        string UruchomSchematForm(object login);
        [DispId(19)]
        string UruchomSchematFunkcja(object login, int schematId, bool pokazform, bool pokazEkran, bool import, bool procedura);
        [DispId(20)]
        string UruchomZebraPrint(object login, int schematId, int ileKopii, string parms);
        [DispId(21)]
        string UruchomSchematParms(object login, int schematId, string parms);
        [DispId(22)]
        string PrzygotujWydrukPA(object login, int rok);
        [DispId(23)]
        string UruchomProcedureSQL(object login, string proc, string parms);
        [DispId(24)]
        string UruchomZestawieniaKsi(object login);
        [DispId(25)]
        string ImportDelegacji(object login, string FileName);
        [DispId(26)]
        string ImportUmowyZlecenia(object login, string plik, int Miesiac);
        [DispId(27)]
        string UruchomSchematy(object login, string schematy);
        [DispId(28)]
        string ImportDodatkow(object login, string plik, int LpId, int DodId);
        [DispId(29)]
        string RozliczenieProdukcji(object login, int DokumentId);
        [DispId(30)]
        string ZmianyKompletacji(object login);

        /// <summary>
        /// No member here uses DispIds 31, 32 or 34 to 39, so new members can take those numbers
        /// without disturbing existing ones.
        /// </summary>
        [DispId(40)]
        string DodajTestowyTowar(object login);
        [DispId(41)]
        string SynchronizujDokumentyZlecen(object login, int ZlecId, string Zaznaczenia);
        [DispId(42)]
        string ImportZlecenSerwisowych(object login);
        [DispId(43)]
        string UruchomSchematDokument(object login, int schematId, int trnId);
        /// <summary>
        /// String is the same type as string, so dokumenty marshals like the other string
        /// parameters, as a BSTR by default.
        /// </summary>
        [DispId(44)]
        string UruchomSchematDokumenty(object login, int schematId, String dokumenty);
    }
}
