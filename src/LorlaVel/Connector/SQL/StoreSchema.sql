-- The store database tables, as LorlaVel.DataConnector.SQL.Definitions.xml maps them.
CREATE TABLE [EntitySyncStatus] (
    [LocalId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] NVARCHAR(50) NULL,
    [InitializeDate] DATETIME NULL,
    [LastExport] DATETIME NULL,
    [LastImport] DATETIME NULL,
    [LastDeleteExport] DATETIME NULL,
    [LastImportTimeStamp] BIGINT NULL,
    [LastImportId] INT NULL
);
CREATE TABLE [CustomerInQueue] (
    [QueueEntryId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [QueueEntryStatus] INT NOT NULL DEFAULT 1,
    [QueueEntryCreated] DATETIME NOT NULL DEFAULT (GETDATE()),
    [Id] INT NULL,
    [AccountNumber] NVARCHAR(50) NULL,
    [SignupSource] INT NULL
);
CREATE TABLE [CustomerOutQueue] (
    [QueueEntryId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [QueueEntryStatus] INT NOT NULL DEFAULT 1,
    [QueueEntryCreated] DATETIME NOT NULL DEFAULT (GETDATE()),
    [Id] INT NULL,
    [AccountNumber] NVARCHAR(50) NULL,
    [SignupSource] INT NULL
);
CREATE TABLE [ProductDataInQueue] (
    [QueueEntryId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [QueueEntryStatus] INT NOT NULL DEFAULT 1,
    [QueueEntryCreated] DATETIME NOT NULL DEFAULT (GETDATE()),
    [Id] INT NULL,
    [LookupCode] NVARCHAR(50) NULL,
    [BasePrice] MONEY NULL,
    [CategoryCode] NVARCHAR(20) NULL,
    [Cost] MONEY NULL,
    [CustomCode1] NVARCHAR(50) NULL,
    [CustomCode2] NVARCHAR(50) NULL,
    [CustomCode3] NVARCHAR(50) NULL,
    [CustomCode4] NVARCHAR(50) NULL,
    [DepartmentCode] NVARCHAR(20) NULL,
    [MSRP] MONEY NULL,
    [NoDiscounts] BIT NULL,
    [PriceLevelA] MONEY NULL,
    [PriceLevelB] MONEY NULL,
    [PriceLevelC] MONEY NULL,
    [ReorderPoint] FLOAT NULL,
    [RestockDate] DATETIME NULL,
    [Status] INT NULL,
    [TaxClassCode] NVARCHAR(20) NULL,
    [TaxExempt] BIT NULL,
    [Type] INT NULL
);
CREATE TABLE [ProductDataOutQueue] (
    [QueueEntryId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [QueueEntryStatus] INT NOT NULL DEFAULT 1,
    [QueueEntryCreated] DATETIME NOT NULL DEFAULT (GETDATE()),
    [Id] INT NULL,
    [LookupCode] NVARCHAR(50) NULL,
    [BasePrice] MONEY NULL,
    [CategoryCode] NVARCHAR(20) NULL,
    [Cost] MONEY NULL,
    [CustomCode1] NVARCHAR(50) NULL,
    [CustomCode2] NVARCHAR(50) NULL,
    [CustomCode3] NVARCHAR(50) NULL,
    [CustomCode4] NVARCHAR(50) NULL,
    [DepartmentCode] NVARCHAR(20) NULL,
    [MSRP] MONEY NULL,
    [NoDiscounts] BIT NULL,
    [PriceLevelA] MONEY NULL,
    [PriceLevelB] MONEY NULL,
    [PriceLevelC] MONEY NULL,
    [ReorderPoint] FLOAT NULL,
    [RestockDate] DATETIME NULL,
    [Status] INT NULL,
    [TaxClassCode] NVARCHAR(20) NULL,
    [TaxExempt] BIT NULL,
    [Type] INT NULL
);
CREATE TABLE [ProductContentInQueue] (
    [QueueEntryId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [QueueEntryStatus] INT NOT NULL DEFAULT 1,
    [QueueEntryCreated] DATETIME NOT NULL DEFAULT (GETDATE()),
    [Id] INT NULL,
    [LookupCode] NVARCHAR(50) NULL,
    [Name] NVARCHAR(255) NULL,
    [Description] NVARCHAR(1000) NULL,
    [SubDescription1] NVARCHAR(255) NULL,
    [SubDescription2] NVARCHAR(255) NULL,
    [SubDescription3] NVARCHAR(255) NULL,
    [WebEnabled] BIT NULL,
    [Weight] FLOAT NULL
);
CREATE TABLE [ProductContentOutQueue] (
    [QueueEntryId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [QueueEntryStatus] INT NOT NULL DEFAULT 1,
    [QueueEntryCreated] DATETIME NOT NULL DEFAULT (GETDATE()),
    [Id] INT NULL,
    [LookupCode] NVARCHAR(50) NULL,
    [Name] NVARCHAR(255) NULL,
    [Description] NVARCHAR(1000) NULL,
    [SubDescription1] NVARCHAR(255) NULL,
    [SubDescription2] NVARCHAR(255) NULL,
    [SubDescription3] NVARCHAR(255) NULL,
    [WebEnabled] BIT NULL,
    [Weight] FLOAT NULL
);
CREATE TABLE [InventoryTransactionInQueue] (
    [QueueEntryId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [QueueEntryStatus] INT NOT NULL DEFAULT 1,
    [QueueEntryCreated] DATETIME NOT NULL DEFAULT (GETDATE()),
    [Id] INT NULL,
    [ExternalId] NVARCHAR(50) NULL,
    [SourceStoreId] INT NULL,
    [Movement] INT NULL,
    [LookupCode] NVARCHAR(50) NULL,
    [LocationCode] NVARCHAR(20) NULL,
    [Quantity] FLOAT NULL,
    [ReasonCode] NVARCHAR(20) NULL,
    [ReferenceNumber] NVARCHAR(50) NULL,
    [OrderId] INT NULL,
    [TransactionId] INT NULL,
    [TransactionDate] DATETIME NULL,
    [Created] DATETIME NULL,
    [Updated] DATETIME NULL,
    [InventoryTransactionType] INT NULL,
    [Area] INT NULL
);
CREATE TABLE [InventoryTransactionOutQueue] (
    [QueueEntryId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [QueueEntryStatus] INT NOT NULL DEFAULT 1,
    [QueueEntryCreated] DATETIME NOT NULL DEFAULT (GETDATE()),
    [Id] INT NULL,
    [ExternalId] NVARCHAR(50) NULL,
    [SourceStoreId] INT NULL,
    [Movement] INT NULL,
    [LookupCode] NVARCHAR(50) NULL,
    [LocationCode] NVARCHAR(20) NULL,
    [Quantity] FLOAT NULL,
    [ReasonCode] NVARCHAR(20) NULL,
    [ReferenceNumber] NVARCHAR(50) NULL,
    [OrderId] INT NULL,
    [TransactionId] INT NULL,
    [TransactionDate] DATETIME NULL,
    [Created] DATETIME NULL,
    [Updated] DATETIME NULL
);
CREATE TABLE [TransactionOutQueue] (
    [QueueEntryId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [QueueEntryStatus] INT NOT NULL DEFAULT 1,
    [QueueEntryCreated] DATETIME NOT NULL DEFAULT (GETDATE()),
    [Id] INT NULL,
    [StoreName] NVARCHAR(255) NULL
);
CREATE TABLE [TransactionPaymentOutQueue] (
    [QueueEntryId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [QueueEntryStatus] INT NOT NULL DEFAULT 1,
    [QueueEntryCreated] DATETIME NOT NULL DEFAULT (GETDATE()),
    [Id] INT NULL,
    [TransactionId] INT NULL
);
CREATE TABLE [TransactionFulfillmentOutQueue] (
    [QueueEntryId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [QueueEntryStatus] INT NOT NULL DEFAULT 1,
    [QueueEntryCreated] DATETIME NOT NULL DEFAULT (GETDATE()),
    [Id] INT NULL,
    [TransactionId] INT NULL,
    [FulfillmentNumber] INT NULL,
    [Status] INT NULL,
    [TrackingNumber] NVARCHAR(50) NULL
);
CREATE TABLE [TransactionLineOutQueue] (
    [QueueEntryId] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [QueueEntryStatus] INT NOT NULL DEFAULT 1,
    [QueueEntryCreated] DATETIME NOT NULL DEFAULT (GETDATE()),
    [Id] INT NULL,
    [TransactionId] INT NULL,
    [FulfillmentNumber] INT NULL
);
