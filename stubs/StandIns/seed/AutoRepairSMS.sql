-- Shop-system data for the SQL Server stand-in (the AutoRepairSMS database).
-- Portal orders side by side with the shop-system records that may match them.
CREATE TABLE RspMatchData (
    BigID TEXT, UserId TEXT, Status TEXT,
    RSPRODate DATETIME, SMSRODate DATETIME, RSPRepairOrder TEXT, SMSRONumber TEXT,
    RSPCategory TEXT, SMSCategory TEXT, RSPSubCategory TEXT, SMSSubCategory TEXT,
    RSPFirstname TEXT, SMSFirstname TEXT, RSPLastname TEXT, SMSLastname TEXT,
    RSPPhoneNumber TEXT, SMSMemberPhoneNumber TEXT, RSPEmail TEXT, SMSEmail TEXT,
    RSPYear TEXT, SMSYear TEXT, ACESYear TEXT, RSPMake TEXT, smsMake TEXT, ACESMake TEXT,
    RSPModel TEXT, SMSModel TEXT, ACESModel TEXT, RSPTrim TEXT, ACESTrim TEXT,
    RSPVin TEXT, SMSVin TEXT, RSPOdometer TEXT, SMSOdometer TEXT, VehLicenseST TEXT, VehLicenseNum TEXT,
    RSPDisc TEXT, SMSDisc TEXT, RSPTotal TEXT, SMSTotal TEXT, RSPMemberNumber TEXT, SMSMemberNumber TEXT);
INSERT INTO RspMatchData VALUES
    ('shop-001', 'https://rsp.shop-portal.example/app/orders/1001', 'In Progress',
     '2026-12-01', '2026-11-24', '', 'RO-4950', 'Brakes', 'Brakes', 'Pads', 'Pads',
     'Jane', 'Jane', 'Doe', 'Doe', '4045550101', '4045550101', 'jane.doe@example.com', 'jane.doe@example.com',
     '2019', '2019', '2019', 'Honda', 'Honda', 'Honda', 'Civic', 'Civic', 'Civic', '', 'LX',
     '', '2HGFC2F59KH000001', '', '47980', 'GA', 'ABC1234', '', '25.00', '', '120.00', '', ''),
    ('shop-001', 'https://rsp.shop-portal.example/app/orders/1001', 'In Progress',
     '2026-12-01', '2026-12-01', '', 'RO-5001', 'Brakes', 'Brakes', 'Pads', 'Pads',
     'Jane', 'Jane', 'Doe', 'Doe', '4045550101', '4045550101', 'jane.doe@example.com', 'jane.doe@example.com',
     '2019', '2019', '2019', 'Honda', 'Honda', 'Honda', 'Civic', 'Civic', 'Civic', '', 'LX',
     '', '2HGFC2F59KH000001', '', '48210', 'GA', 'ABC1234', '', '25.00', '', '410.50', '', ''),
    ('shop-001', 'https://rsp.shop-portal.example/app/orders/1002', 'In Progress',
     '2026-12-02', '2026-11-03', '', 'RO-5002', 'Engine', 'Engine', 'Oil Change', 'Oil Change',
     'Alan', 'Maria', 'Park', 'Lopez', '4045550199', '4045550142', 'alan.park@example.com', 'maria.lopez@example.com',
     '2021', '2016', '2016', 'Ford', 'Toyota', 'Toyota', 'F-150', 'Camry', 'Camry', '', 'SE',
     '', '4T1BF1FK0GU000002', '', '91020', 'GA', 'XYZ9876', '', '0', '', '89.99', '', '');

-- Orders the sync completed, as recorded by dbo.InsertRSPScrapUpdateMatchRecord.
CREATE TABLE RspScrapData (
    Id INTEGER PRIMARY KEY, BigId TEXT, UserId TEXT, MemberId TEXT, Date TEXT, MemberNumber TEXT,
    FirstName TEXT, LastName TEXT, Phone TEXT, Email TEXT, Year TEXT, Make TEXT, Model TEXT, Vin TEXT,
    Odometer TEXT, Trim TEXT, RoNumber TEXT, ServiceCategory TEXT, ServicesubCategory TEXT,
    InvoiceTotal TEXT, DORDAVIOMemberDiscount TEXT, Total TEXT, Status TEXT, Type TEXT);

-- Shop-system customers whose membership numbers are looked up.
CREATE TABLE MembersToScrape (
    BigId TEXT, MemberFirstname TEXT, MemberLastname TEXT, Address1 TEXT, Address2 TEXT, City TEXT, ST TEXT,
    Cust_Zip TEXT, Phone1 TEXT, Phone2 TEXT, Phone3 TEXT, EmailAddress TEXT);
INSERT INTO MembersToScrape VALUES
    ('shop-001', 'Jane', 'Doe', '12 Peachtree St', NULL, 'Atlanta', 'GA', '30301', '4045550101', NULL, NULL, 'jane.doe@example.com'),
    ('shop-001', 'Tom', 'Reed', '40 Pine Ave', NULL, 'Atlanta', 'GA', '30302', '4045550177', NULL, NULL, NULL),
    ('shop-002', 'Carla', 'Mendez', '7 Oak Rd', NULL, 'Decatur', 'GA', '30303', NULL, NULL, NULL, NULL);

CREATE TABLE MemNums (
    Id INTEGER PRIMARY KEY, MembershipNumber TEXT, MemberFirstname TEXT, MemberLastname TEXT,
    Phone1 TEXT, Phone2 TEXT, Phone3 TEXT, CUST_ADDRESS1 TEXT, CUST_ADDRESS2 TEXT, Cust_City TEXT,
    Cust_State TEXT, Cust_Zip TEXT, Cust_Email_Address TEXT, CreatedAt TEXT);

CREATE TABLE RspScrapLogs (
    Id INTEGER PRIMARY KEY, BigId TEXT, Error TEXT, InsertedDate TEXT, ErrorType TEXT,
    MethodName TEXT, ClassName TEXT, LineNumber TEXT, MemberId TEXT);

CREATE TABLE StandInProcedures (Name TEXT PRIMARY KEY, Body TEXT NOT NULL);
INSERT INTO StandInProcedures (Name, Body) VALUES
    ('InsertRSPScrapeData_MacAndIP', 'SELECT * FROM RspMatchData WHERE BigID = @BigID'),
    ('GetRSPScrapDataByBigId', 'SELECT * FROM RspScrapData WHERE BigId = @BigId'),
    ('InsertRSPScrapeData_v3_MacAndIP',
     'SELECT MemberFirstname, MemberLastname, Address1, Address2, City, ST, Cust_Zip, Phone1, Phone2, Phone3, EmailAddress
      FROM MembersToScrape WHERE BigId = @customerID'),
    ('InsertRSPScrapeAAAMember',
     'INSERT INTO RspScrapData (BigId, UserId, MemberId, MemberNumber, FirstName, LastName, RoNumber, Status, Type)
      VALUES (@BigId, @UserId, @MemberId, @MemberNumber, @FirstName, @LastName, @RoNumber, @Status, @Type)'),
    ('InsertRSPScrapUpdateMatchRecord',
     'INSERT INTO RspScrapData (BigId, UserId, MemberId, Date, MemberNumber, FirstName, LastName, Phone, Email, Year, Make, Model,
          Vin, Odometer, Trim, RoNumber, ServiceCategory, ServicesubCategory, InvoiceTotal, DORDAVIOMemberDiscount, Total, Status, Type)
      VALUES (@BigId, @UserId, @MemberId, @Date, @MemberNumber, @FirstName, @LastName, @Phone, @Email, @Year, @Make, @Model,
          @Vin, @Odometer, @Trim, @RoNumber, @ServiceCategory, @ServicesubCategory, @InvoiceTotal, @DORDAVIOMemberDiscount, @Total, @Status, @Type)');
