-- Stand-in for the host ERP's company database (schema CDN): only the tables the add-on uses, PostgreSQL dialect.
CREATE SCHEMA CDN;
CREATE TABLE CDN.Towary (Twr_TwrId SERIAL, Twr_Kod TEXT, Twr_Nazwa TEXT, Twr_EAN TEXT, Twr_Grupa INT DEFAULT 0);
CREATE TABLE CDN.TwrCeny (TwC_TwrId INT, TwC_Numer INT, TwC_Wartosc DECIMAL(15,2));
CREATE TABLE CDN.TwrIlosci (TwI_TwrId INT, TwI_MagId INT, TwI_Ilosc DECIMAL(15,4));
CREATE TABLE CDN.Kontrahenci (Knt_KntId SERIAL, Knt_Kod TEXT, Knt_Telefon TEXT);
CREATE TABLE CDN.TraNag (TrN_TrNId SERIAL, TrN_Typ INT, TrN_PodId INT, TrN_MagId INT, TrN_Data DATE, TrN_Bufor INT DEFAULT 1, TrN_ZrdId INT);
CREATE TABLE CDN.TraElem (TrE_TrEId SERIAL, TrE_TrNId INT, TrE_TwrId INT, TrE_Ilosc DECIMAL(15,4), TrE_Cena DECIMAL(15,2));
CREATE TABLE CDN.RptZaznaczenia2 (RpZ2_GUID TEXT, RpZ2_GIDNumer INT);
CREATE TABLE CDN.SrsZlecenia (SrZ_SrZId SERIAL, SrZ_PodId INT, SrZ_Opis TEXT);
CREATE TABLE CDN.SrsCzesci (SrC_SrCId SERIAL, SrC_SrZId INT, SrC_TwrId INT, SrC_Ilosc DECIMAL(15,4), SrC_TrNId INT);
CREATE TABLE CDN.Receptury (Rec_TwrId INT, Rec_SkladnikId INT, Rec_Ilosc DECIMAL(15,4));
CREATE TABLE CDN.Pracownicy (Pra_PraId SERIAL, Pra_Kod TEXT);
CREATE TABLE CDN.Delegacje (Del_DelId SERIAL, Del_PraId INT NOT NULL, Del_Cel TEXT, Del_DataOd DATE, Del_DataDo DATE, Del_Kwota DECIMAL(15,2));
CREATE TABLE CDN.UmowyZlecenia (Umw_UmwId SERIAL, Umw_PraId INT, Umw_Miesiac INT, Umw_Kwota DECIMAL(15,2), Umw_Opis TEXT);
CREATE TABLE CDN.WypDodatki (WDo_WDoId SERIAL, WDo_LplId INT, WDo_DodId INT, WDo_PraId INT, WDo_Kwota DECIMAL(15,2));
CREATE TABLE CDN.DekretyElem (DeE_DeEId SERIAL, DeE_KontoWn TEXT, DeE_KontoMa TEXT, DeE_Kwota DECIMAL(15,2), DeE_Opis TEXT);
CREATE TABLE CDN.RejestrVat (RVa_RVaId SERIAL, RVa_Dokument TEXT, RVa_Netto DECIMAL(15,2), RVa_Vat DECIMAL(15,2));
