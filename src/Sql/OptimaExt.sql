-- Tabele dodatku: schematy importu, etykiety Zebra, plan produkcji
CREATE TABLE ImportSchematy (
  Isc_Id INT PRIMARY KEY,
  Isc_Name VARCHAR(100),
  Isc_Rodzaj INT DEFAULT 0,
  Isc_Polaczenie VARCHAR(500),
  Isc_Zapytanie VARCHAR(4000),
  Isc_Tabela VARCHAR(100),
  Isc_Procedura VARCHAR(4000),
  Isc_Blokada INT DEFAULT 0
);
CREATE TABLE ZebraSchematy (
  ZpI_IscId INT PRIMARY KEY,
  ZpI_IleKopii INT DEFAULT 1,
  ZpI_Szablon VARCHAR(4000),
  ZpI_Drukarka VARCHAR(500)
);
CREATE TABLE PlanProdukcji (
  PlP_TwrId INT,
  PlP_Ilosc DECIMAL(15,4),
  PlP_Data DATE
);
