-- Ellenia: baza danych programu (PostgreSQL), wersja 1.0.0.
-- Skrypt wykonuje DatabaseManager.Update na pustej bazie; nazwa pliku jest wersją bazy.

CREATE TABLE DatabaseVersion (
    Version varchar(20) NOT NULL,
    Created timestamp NOT NULL
);

CREATE TABLE Address (
    Id serial PRIMARY KEY,
    City varchar(100),
    Street varchar(100),
    Number varchar(30),
    PostCode varchar(10),
    Voivodoship varchar(50),
    County varchar(50),
    Commune varchar(50),
    PostOffice varchar(100)
);

CREATE TABLE Company (
    Id serial PRIMARY KEY,
    IsMain boolean NOT NULL DEFAULT false,
    Symbol varchar(20),
    Name varchar(250),
    Phone varchar(50),
    Email varchar(100),
    Nip varchar(20),
    Regon varchar(20),
    BankName varchar(100),
    BankAccount varchar(50),
    Hours varchar(100),
    VatPayer boolean NOT NULL DEFAULT false,
    Type int NOT NULL DEFAULT 0,
    TaxOffice varchar(250),
    TaxCode varchar(20),
    FirstName varchar(50),
    LastName varchar(50),
    Description1 varchar(500),
    Description2 varchar(500),
    ChangeMainData boolean NOT NULL DEFAULT false,
    IdAddress int NOT NULL REFERENCES Address,
    IdOwnerAddress int REFERENCES Address
);

CREATE TABLE Users (
    Id serial PRIMARY KEY,
    IdCompany int,
    Name varchar(100),
    Symbol varchar(20) NOT NULL UNIQUE,
    Internal boolean NOT NULL DEFAULT false,
    Permissions text,
    Password varchar(100)
);

CREATE TABLE PermissionProfile (
    Name varchar(100) PRIMARY KEY,
    Permissions text
);

CREATE TABLE Setting (
    Id int NOT NULL,
    IdCompany int NOT NULL DEFAULT 0,
    Kind varchar(100),
    Type int NOT NULL DEFAULT 0,
    CanEdit boolean NOT NULL DEFAULT true,
    Name varchar(250),
    Description varchar(1000),
    Parameters varchar(1000),
    Value varchar(1000),
    Unit varchar(20),
    Visible boolean NOT NULL DEFAULT true,
    SortBy int NOT NULL DEFAULT 0,
    GlobalOnly boolean NOT NULL DEFAULT false,
    PRIMARY KEY (Id, IdCompany)
);

CREATE TABLE EventsLog (
    Id serial PRIMARY KEY,
    IdCompany int NOT NULL DEFAULT 0,
    Date timestamp NOT NULL,
    UserSymbol varchar(20),
    Type int NOT NULL,
    Description varchar(1000),
    MachineName varchar(100)
);
CREATE INDEX IX_EventsLog_Date ON EventsLog (Date);

CREATE TABLE Scheme (
    Id serial PRIMARY KEY,
    IdCompany int NOT NULL DEFAULT 0,
    Name varchar(250),
    Type int NOT NULL,
    TypeDesc varchar(100),
    NumberPrefix varchar(20),
    NumberType int,
    IsDefault boolean NOT NULL DEFAULT false,
    IsReadonly boolean NOT NULL DEFAULT false,
    IsActive boolean NOT NULL DEFAULT true,
    Sort int NOT NULL DEFAULT 0
);

CREATE TABLE Template (
    Id serial PRIMARY KEY,
    IdScheme int NOT NULL REFERENCES Scheme,
    IsChecked boolean NOT NULL DEFAULT false,
    Name varchar(250),
    Copies int NOT NULL DEFAULT 1,
    CopyPageBreak boolean NOT NULL DEFAULT false,
    Save boolean NOT NULL DEFAULT false,
    Printer varchar(250)
);

-- Zdarzenia (operacje) programu; DeleteScheme odłącza je od usuwanego schematu.
CREATE TABLE Event (
    Id serial PRIMARY KEY,
    IdSchema int REFERENCES Scheme
);

CREATE TABLE Customer (
    Id serial PRIMARY KEY,
    Type int NOT NULL DEFAULT 1,
    Name varchar(250),
    FamilyName varchar(100),
    Pesel varchar(20),
    Nip varchar(20),
    DocType varchar(50),
    DocNumber varchar(50),
    Phone varchar(50),
    Info varchar(1000),
    Contact varchar(250),
    Status int NOT NULL DEFAULT 0,
    Email varchar(100),
    SkipIdsVerification boolean NOT NULL DEFAULT false,
    IdAddress int NOT NULL REFERENCES Address,
    IdMailingAddress int REFERENCES Address,
    BankAccount varchar(50),
    EmployerName varchar(250),
    EmployerAddress varchar(250),
    FormOfEmployment varchar(100),
    Salary varchar(50),
    DurationOfContract varchar(100),
    EmployerAdditionalInfo varchar(500),
    Parameter1 varchar(250),
    Parameter2 varchar(250),
    Parameter3 varchar(250),
    Parameter4 varchar(250),
    Parameter5 varchar(250)
);
CREATE INDEX IX_Customer_Name ON Customer (Name);

CREATE TABLE CustomerGiodo (
    Id serial PRIMARY KEY,
    IdCustomer int NOT NULL UNIQUE REFERENCES Customer,
    InputDate timestamp,
    InputUserSymbol varchar(20),
    ModifyDate timestamp,
    ModifyUserSymbol varchar(20),
    Description varchar(1000)
);

-- Lista klientów; HasLoans: umowy klienta prowadzi program lombardu, tu brak umów.
CREATE VIEW CustomerView AS
SELECT c.Id, c.Type, c.Name, c.FamilyName, c.Pesel, c.Nip, c.DocType, c.DocNumber, c.Phone, c.Email, c.Contact,
       c.Info, c.Status,
       concat_ws(' ', a.Street, a.Number, a.PostCode, a.City) AS Address,
       concat_ws(' ', m.Street, m.Number, m.PostCode, m.City) AS Address2,
       c.BankAccount, c.EmployerName, c.EmployerAddress, false AS HasLoans, c.EmployerAdditionalInfo,
       c.DurationOfContract, c.FormOfEmployment, c.Salary,
       c.Parameter1, c.Parameter2, c.Parameter3, c.Parameter4, c.Parameter5
FROM Customer c
JOIN Address a ON a.Id = c.IdAddress
LEFT JOIN Address m ON m.Id = c.IdMailingAddress;

CREATE VIEW EmployerView AS
SELECT DISTINCT EmployerName, coalesce(EmployerAddress, '') AS EmployerAddress
FROM Customer
WHERE coalesce(EmployerName, '') <> '';

-- Typy ustawień: 0 tekst, 1 liczba (Parameters: miejsca po przecinku), 2 logiczne (0/1),
-- 3 lista (Parameters: elementy rozdzielone ';', wartość to indeks od 0), 4 ścieżka pliku.
INSERT INTO Setting (Id, Kind, Type, CanEdit, Name, Description, Parameters, Value, Unit, Visible, SortBy, GlobalOnly) VALUES
(3, 'Klienci', 3, true, 'Autoryzacja dostępu do danych osobowych', 'Liczba kryteriów (nazwisko i imię, PESEL, numer dokumentu) wymaganych do podglądu danych klienta', 'bez kryteriów;jedno kryterium;dwa kryteria', '1', NULL, true, 10, true),
(17, 'Klienci', 0, true, 'Nazwy dodatkowych pól klienta', 'Nazwy pól Parametr 1-5 rozdzielone średnikiem', '250', '', NULL, true, 20, true),
(23, 'Klienci', 0, false, 'Prefiks adresu', 'Ostatnio użyty prefiks adresu', '20', 'ul.', NULL, false, 30, false),
(24, 'Klienci', 2, true, 'Ukryj źródło pochodzenia przychodu', 'Ukrycie pola Źródło pochodzenia przychodu w danych klienta', NULL, '0', NULL, true, 40, true),
(201, 'Ogólne', 2, true, 'Automatyczna kopia bazy danych', 'Kopia bazy danych przy wyjściu z programu (raz dziennie)', NULL, '1', NULL, true, 100, true),
(202, 'Ogólne', 2, true, 'Sprawdzaj aktualizacje', 'Sprawdzanie dostępności nowej wersji programu', NULL, '1', NULL, true, 110, true),
(203, 'Ogólne', 0, false, 'Schemat kolorystyczny', 'Ostatnio używany schemat kolorystyczny', '50', '', NULL, false, 120, false),
(204, 'Ogólne', 2, true, 'Automatyczne drukowanie', 'Okno wydruku po zapisaniu umowy', NULL, '1', NULL, true, 130, false),
(205, 'Ogólne', 0, false, 'Ostatnio zalogowany użytkownik', NULL, '20', '', NULL, false, 140, true),
(206, 'Ogólne', 2, true, 'Pytanie przy wyjściu z programu', NULL, NULL, '1', NULL, true, 150, false),
(207, 'Ogólne', 2, true, 'Zapamiętaj ostatniego użytkownika', 'Podpowiadanie symbolu ostatnio zalogowanego użytkownika', NULL, '1', NULL, true, 160, true),
(208, 'Ogólne', 2, true, 'Szczegóły w rejestrze', 'Pokazywanie szczegółów pod tabelą rejestru', NULL, '1', NULL, true, 170, false),
(209, 'Ogólne', 0, false, 'Ostatnio przeczytana lista zmian', NULL, '20', '', NULL, false, 180, false),
(210, 'Ogólne', 2, true, 'Automatyczne naliczanie opłat', NULL, NULL, '1', NULL, true, 190, false),
(211, 'Ogólne', 1, true, 'Maksymalna liczba kopii bazy danych', 'Starsze kopie w folderze kopii są usuwane; 0 - bez ograniczeń', '0', '10', 'szt.', true, 200, true),
(212, 'Ogólne', 4, true, 'Edytor schematów', 'Plik programu do edycji szablonów wydruków', '250', '', NULL, true, 210, false),
(213, 'Ogólne', 0, true, 'Parametry edytora schematów', NULL, '250', '', NULL, true, 220, false),
(214, 'Ogólne', 0, true, 'Drukarka etykiet', 'Drukarka etykiet edytora schematów', '250', '', NULL, true, 230, false),
(215, 'Ogólne', 3, true, 'Wielkość liter', 'Wielkość liter we wpisywanych danych', 'bez zmian;pierwsza wielka;wszystkie wielkie', '0', NULL, true, 240, true),
(217, 'Ogólne', 1, true, 'Automatyczne wylogowanie', 'Czas bezczynności do wylogowania; 0 - wyłączone', '0', '0', 'min', true, 250, false),
(301, 'Drukarka fiskalna', 2, true, 'Drukarka fiskalna', 'Podłączona drukarka fiskalna', NULL, '0', NULL, true, 300, false),
(302, 'Drukarka fiskalna', 3, true, 'Port drukarki fiskalnej', NULL, 'COM1;COM2;COM3;COM4;COM5;COM6;COM7;COM8;COM9;COM10', '0', NULL, false, 310, false),
(303, 'Drukarka fiskalna', 1, true, 'Prędkość transmisji', NULL, '0', '9600', NULL, false, 320, false),
(304, 'Drukarka fiskalna', 3, true, 'Protokół drukarki fiskalnej', NULL, 'POSNET Thermal;POSNET Posnet;Elzab', '0', NULL, false, 330, false),
(305, 'Drukarka fiskalna', 0, true, 'Symbol stawki zera technicznego', 'Symbol stawki PTU 0% używanej jako zero techniczne', '1', '', NULL, true, 340, false),
(308, 'Drukarka fiskalna', 1, true, 'Bity danych', NULL, '0', '8', NULL, false, 350, false),
(309, 'Drukarka fiskalna', 1, true, 'Bity stopu', NULL, '0', '1', NULL, false, 360, false),
(310, 'Drukarka fiskalna', 1, true, 'Parzystość', NULL, '0', '0', NULL, false, 370, false),
(311, 'Drukarka fiskalna', 1, true, 'Sterowanie przepływem', NULL, '0', '0', NULL, false, 380, false),
(313, 'Drukarka fiskalna', 2, true, 'Drukowanie logowania kasjera', NULL, NULL, '0', NULL, true, 390, false),
(314, 'Drukarka fiskalna', 3, true, 'Stawki PTU', 'Liczba stawek PTU zapisywanych w drukarce', 'A-F (G nieaktywna);A-G', '0', NULL, true, 400, false),
(403, 'Czytnik kodów kreskowych', 3, true, 'Port czytnika kodów kreskowych', NULL, 'COM1;COM2;COM3;COM4;COM5;COM6;COM7;COM8;COM9;COM10', '0', NULL, false, 500, false);

-- Firma główna i administrator programu (symbol Administrator, hasło admin).
INSERT INTO Address (City) VALUES (NULL);
INSERT INTO Company (IsMain, Symbol, Name, ChangeMainData, IdAddress) VALUES (true, 'FIRMA', 'Firma', true, lastval());
INSERT INTO Users (Name, Symbol, Internal, Permissions, Password) VALUES ('Administrator', 'Administrator', true,
    '100;101;110;120;125;130;140;144;400;410;420;430;440;500;510;515;520;529;530;539;540', '59Iw9TpaBzoL4Z1oCf5CFw==');

INSERT INTO DatabaseVersion (Version, Created) VALUES ('1.0.0', now());
