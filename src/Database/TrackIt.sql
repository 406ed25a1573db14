-- Help desk schema (SQLite). Dates are stored as text, yyyy-MM-dd HH:mm:ss.FFFFFFF.

CREATE TABLE WorkOrderStatus (
    Id INTEGER PRIMARY KEY,
    Name TEXT NOT NULL UNIQUE,
    IsClosed INTEGER NOT NULL
);

INSERT INTO WorkOrderStatus (Id, Name, IsClosed) VALUES (1, 'Open', 0);
INSERT INTO WorkOrderStatus (Id, Name, IsClosed) VALUES (2, 'Closed', 1);

CREATE TABLE Technician (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL UNIQUE,
    FullName TEXT,
    EmailAddress TEXT,
    Password TEXT,
    CultureName TEXT
);

CREATE TABLE Users (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    WindowsAccount TEXT UNIQUE,
    EmailAddress TEXT,
    Password TEXT,
    CultureName TEXT
);

CREATE TABLE IntegrationAccount (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    LoginName TEXT NOT NULL UNIQUE,
    Password TEXT
);

CREATE TABLE ClientSession (
    Token TEXT PRIMARY KEY,
    PrincipalName TEXT NOT NULL,
    LoginType TEXT NOT NULL,
    ApplicationName TEXT,
    OpenedDate TEXT NOT NULL,
    ClosedDate TEXT
);

CREATE TABLE WorkOrder (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Kind TEXT NOT NULL,
    ParentIncidentId INTEGER REFERENCES WorkOrder (Id),
    StatusId INTEGER NOT NULL REFERENCES WorkOrderStatus (Id),
    Summary TEXT,
    Type TEXT,
    SubType TEXT,
    Category TEXT,
    Priority TEXT,
    AssignedTechnician TEXT,
    RequestorUserId INTEGER REFERENCES Users (Id),
    RequestorName TEXT,
    RequestorReplyBackAddress TEXT,
    RequestorPhoneNumber TEXT,
    RequestorPhoneExtension TEXT,
    RequestorEnteredDate TEXT,
    AssetId INTEGER,
    InvoiceDepartment TEXT,
    InvoiceDepartmentNumber TEXT,
    InvoiceLocation TEXT,
    PolicyDueDate TEXT,
    PolicyPendingDueAlarmDate TEXT,
    PolicyOverdueAlarmDate TEXT,
    ExpectedCompletionDate TEXT,
    ExpectedCompletionPendingDueAlarmDate TEXT,
    ExpectedCompletionOverdueAlarmDate TEXT,
    AssignedDate TEXT,
    EnteredCompletionDate TEXT,
    WorkOrderLifecyclePolicyName TEXT,
    SLAName TEXT,
    CreatedBy TEXT,
    CreatedDate TEXT,
    LastModifiedBy TEXT,
    LastModifiedDate TEXT,
    CompletedStatusBy TEXT,
    CompletedStatusDate TEXT,
    CompletedElapsedTimespan TEXT,
    NotificationCcAddress TEXT,
    LockToken TEXT,
    LockedBy TEXT
);

CREATE TABLE WorkOrderNote (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    WorkOrderId INTEGER NOT NULL REFERENCES WorkOrder (Id),
    Kind TEXT NOT NULL,
    Text TEXT,
    IsPrivate INTEGER NOT NULL,
    Category TEXT,
    CreatedBy TEXT,
    CreatedDate TEXT,
    LastModifiedBy TEXT,
    LastModifiedDate TEXT,
    State TEXT
);

CREATE TABLE WorkOrderAttachment (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    WorkOrderId INTEGER NOT NULL REFERENCES WorkOrder (Id),
    Name TEXT NOT NULL,
    Size INTEGER NOT NULL,
    CreatedBy TEXT,
    CreationDate TEXT,
    LastModifiedBy TEXT,
    LastModifiedDate TEXT
);

-- Value keeps the type it was written with: text, real or integer.
CREATE TABLE WorkOrderUserDefinedField (
    WorkOrderId INTEGER NOT NULL REFERENCES WorkOrder (Id),
    FieldType TEXT NOT NULL,
    Position INTEGER NOT NULL,
    Value,
    PRIMARY KEY (WorkOrderId, FieldType, Position)
);

CREATE TABLE Solution (
    Id INTEGER PRIMARY KEY AUTOINCREMENT
);

CREATE TABLE SolutionAttachment (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SolutionId INTEGER NOT NULL REFERENCES Solution (Id),
    Name TEXT NOT NULL,
    Size INTEGER NOT NULL
);

-- Empty criteria match any value.
CREATE TABLE Policy (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name TEXT NOT NULL,
    SLAName TEXT,
    Type TEXT,
    SubType TEXT,
    Category TEXT,
    Priority TEXT,
    DueHours REAL NOT NULL,
    PendingDueAlarmHours REAL NOT NULL,
    OverdueAlarmHours REAL NOT NULL
);

CREATE TABLE SkillRouting (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Requestor TEXT,
    Department TEXT,
    Location TEXT,
    Type TEXT,
    SubType TEXT,
    Category TEXT,
    Priority TEXT,
    Technician TEXT NOT NULL
);

CREATE TABLE EmailRequestPolicy (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ToAddress TEXT NOT NULL,
    Type TEXT,
    SubType TEXT,
    Category TEXT,
    Priority TEXT
);

-- Outgoing e-mail, queued for the mail sender.
CREATE TABLE Message (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    FromAddress TEXT,
    ToAddress TEXT NOT NULL,
    Subject TEXT,
    Body TEXT,
    CreateDate TEXT NOT NULL,
    Status TEXT NOT NULL
);

-- Parameters holds a JSON array of strings.
CREATE TABLE SystemLog (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Context TEXT NOT NULL,
    EventType TEXT NOT NULL,
    MessageMetadataId INTEGER NOT NULL,
    Parameters TEXT NOT NULL,
    Details TEXT,
    CreateDate TEXT NOT NULL
);

CREATE TABLE RequestForChange (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    WorkOrderId INTEGER NOT NULL REFERENCES WorkOrder (Id),
    Status TEXT NOT NULL
);

CREATE TABLE Decision (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    RequestForChangeId INTEGER NOT NULL REFERENCES RequestForChange (Id),
    State TEXT NOT NULL,
    UserId INTEGER,
    DecidedBy TEXT,
    DecisionDate TEXT,
    Note TEXT
);
