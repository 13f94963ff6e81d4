-- Tabele dodatku: schematy importu, etykiety Zebra, plan produkcji
CREATE TABLE ImportSchematy (
  Isc_Id INT PRIMARY KEY,
  Isc_Name VARCHAR(100) NOT NULL,
  Isc_Rodzaj INT NOT NULL DEFAULT 0,
  Isc_Polaczenie VARCHAR(500),
  Isc_Zapytanie VARCHAR(4000) NOT NULL,
  Isc_Tabela VARCHAR(100),
  Isc_Procedura VARCHAR(4000),
  Isc_Blokada INT NOT NULL DEFAULT 0
);
CREATE TABLE ZebraSchematy (
  ZpI_IscId INT PRIMARY KEY REFERENCES ImportSchematy (Isc_Id),
  ZpI_IleKopii INT NOT NULL DEFAULT 1,
  ZpI_Szablon VARCHAR(4000) NOT NULL,
  ZpI_Drukarka VARCHAR(500) NOT NULL
);
CREATE TABLE PlanProdukcji (
  PlP_TwrId INT NOT NULL,
  PlP_Ilosc DECIMAL(15,4) NOT NULL,
  PlP_Data DATE NOT NULL
);
