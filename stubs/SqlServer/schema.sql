-- SQL Server stand-in (stubs/SqlServer): what PostgreSQL lacks for the T-SQL of Ecologic's
-- Principal.cs, and the web application's tables with the columns those queries read.
DROP TABLE IF EXISTS gstn_N_Siruta, gstn_N_Banca, gstn_Client, gstn_Cl_EstimareAnuala, gstn_Cl_RaportareLunara,
    fact_Factura, fact_FacturaDetalii, fact_Plata, fact_Plata_La_Factura;

CREATE OR REPLACE FUNCTION isnull(text, text) RETURNS text AS 'SELECT coalesce($1, $2)' LANGUAGE sql IMMUTABLE;
CREATE OR REPLACE FUNCTION isnull(numeric, numeric) RETURNS numeric AS 'SELECT coalesce($1, $2)' LANGUAGE sql IMMUTABLE;
CREATE OR REPLACE FUNCTION iif(boolean, text, text) RETURNS text AS 'SELECT CASE WHEN $1 THEN $2 ELSE $3 END' LANGUAGE sql IMMUTABLE;
CREATE OR REPLACE FUNCTION format(timestamp, text) RETURNS text
    AS $$SELECT to_char($1, replace(replace($2, 'dd', 'DD'), 'yyyy', 'YYYY'))$$ LANGUAGE sql IMMUTABLE;
CREATE OR REPLACE FUNCTION year(timestamp) RETURNS int AS 'SELECT extract(year FROM $1)::int' LANGUAGE sql IMMUTABLE;
CREATE OR REPLACE FUNCTION space(int) RETURNS text AS $$SELECT repeat(' ', $1)$$ LANGUAGE sql IMMUTABLE;

CREATE TABLE gstn_N_Siruta (Id int PRIMARY KEY, Descriere varchar(100), ParinteId int, Cod varchar(10));
CREATE TABLE gstn_N_Banca (Id int PRIMARY KEY, Descriere varchar(100));
CREATE TABLE gstn_Client (Id varchar(36) PRIMARY KEY, Cod char(10), Descriere varchar(200), Cui varchar(20),
    RegistruComert varchar(30), LocalitateFacturareId int, ContBancar varchar(40), BancaId int,
    AdresaFacturare varchar(200), CodPostal varchar(10), Email varchar(100), AdresaExpeditie varchar(200));
CREATE TABLE gstn_Cl_EstimareAnuala (Id varchar(36) PRIMARY KEY, ClientId varchar(36));
CREATE TABLE gstn_Cl_RaportareLunara (Id varchar(36) PRIMARY KEY, EstimareAnualaId varchar(36));
CREATE TABLE fact_Factura (Id varchar(36) PRIMARY KEY, FacturaInitialaId varchar(36), ProformaId varchar(36),
    RaportareLunaraId varchar(36), TipFactura int, SerieFactura varchar(10), NrFactura numeric(10), DataFactura timestamp,
    TotalFaraTva numeric(18,2), TotalTva numeric(18,2), TotalCuTva numeric(18,2), ValoareDeAchitat numeric(18,2));
CREATE TABLE fact_FacturaDetalii (Id serial PRIMARY KEY, FacturaId varchar(36), DenumireProdusServiciu varchar(250),
    UnitateMasura varchar(10), Cantitate numeric(18,3), PretUnitate numeric(18,4), ValoareFaraTva numeric(18,2),
    ValoareTva numeric(18,2), TipFacturaDetaliu int);
CREATE TABLE fact_Plata (Id varchar(36) PRIMARY KEY, ClientId varchar(36), NrExtras varchar(20), DataPlata timestamp,
    Valoare numeric(18,2), ValoareRamasa numeric(18,2));
CREATE TABLE fact_Plata_La_Factura (Id serial PRIMARY KEY, PlataId varchar(36), ProformaId varchar(36), Valoare numeric(18,2));
