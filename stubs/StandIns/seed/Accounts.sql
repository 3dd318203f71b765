-- Shop accounts for the SQL Server stand-in (the Accounts database).
CREATE TABLE Locations (
    ID INTEGER PRIMARY KEY, BigId TEXT NOT NULL, ClubCode TEXT, FacilityName TEXT, FacilityState TEXT,
    AutoRunRspSync INTEGER, AutoMatchRecord INTEGER, Sensitivity INTEGER,
    AutoUpdateAfterRODateInProgress INTEGER NOT NULL DEFAULT 0,
    AutoUpdateAfterRODateInbound INTEGER NOT NULL DEFAULT 0,
    AutoUpdateAfterRODateReferred INTEGER NOT NULL DEFAULT 0);
INSERT INTO Locations (ID, BigId, ClubCode, FacilityName, FacilityState, AutoRunRspSync, AutoMatchRecord, Sensitivity) VALUES
    (1, 'shop-001', '057', 'Main Street Auto', 'GA', 1, 1, 6),
    (2, 'shop-002', '057', 'Harbor Garage', 'GA', 0, 1, 0);

CREATE TABLE StandInProcedures (Name TEXT PRIMARY KEY, Body TEXT NOT NULL);
INSERT INTO StandInProcedures (Name, Body) VALUES
    ('RSP_List_Locations_Logins', 'SELECT * FROM Locations ORDER BY ID');
