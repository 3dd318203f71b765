-- Field-name aliases for the SQL Server stand-in (the CSI database).
CREATE TABLE RspFieldMapping (ID INTEGER PRIMARY KEY, Field TEXT NOT NULL, Source TEXT NOT NULL, Target TEXT NOT NULL, IsEnabled INTEGER NOT NULL);
INSERT INTO RspFieldMapping (ID, Field, Source, Target, IsEnabled) VALUES
    (1, 'FirstName', 'Bob', 'Robert', 1),
    (2, 'FirstName', 'Bill', 'William', 1),
    (3, 'LastName', 'Smyth', 'Smith', 0);
