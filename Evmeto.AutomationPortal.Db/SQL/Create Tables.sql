-- Portal schema at release 4.6.3: the 29 tables of AppDbContext (Evmeto.AutomationPortal.Common) with
-- its table and column names. @CEK is replaced by the column encryption key name before this runs.

CREATE TABLE [dbo].[ConfigSettings] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [CurrencySymbol] nvarchar(100) NULL,
    [DashboardRefreshInterval] int NOT NULL,
    [EnableRejectReason] bit NOT NULL,
    [EnableWiki] bit NOT NULL,
    [License] nvarchar(max) NULL,
    [PortalDescription] nvarchar(512) NULL,
    [PortalName] nvarchar(100) NULL,
    [QueryTimeout] int NOT NULL,
    [StayOnRequest] bit NOT NULL,
    [SupportLink] nvarchar(max) NULL,
    [Version] nvarchar(100) NULL,
    [WikiName] nvarchar(100) NULL,
    [MaxRequestAttachmentMB] int NOT NULL,
    [CustomThemes] nvarchar(max) NULL,
    [EnableCustomThemes] bit NOT NULL,
    [ProxyUrl] nvarchar(max) NULL,
    [ProxyUsername] nvarchar(100) NULL,
    [ProxyPassword] nvarchar(512) NULL,
    [ProxyCredentialsDefault] bit NOT NULL DEFAULT 0,
    [ProxyBypassList] nvarchar(max) NULL,
    [AdminGroup] nvarchar(200) NULL,
    [OperatorGroup] nvarchar(200) NULL,
    [ReportingGroup] nvarchar(200) NULL,
    [DevGroup] nvarchar(200) NULL
);

CREATE TABLE [dbo].[DatabaseConnection] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Created] datetime NOT NULL,
    [Updated] datetime NOT NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid(),
    [Name] nvarchar(256) NULL,
    [Description] nvarchar(512) NULL,
    [AuthenticationType] int NOT NULL,
    [Deleted] bit NOT NULL,
    [DataSource] nvarchar(512) NULL,
    [InitialCatalog] nvarchar(512) NULL,
    [Owner] nvarchar(512) NULL,
    [Password] nvarchar(max) NULL,
    [UserId] nvarchar(512) NULL,
    [TrustServerCert] bit NOT NULL,
    [ColumnEncryption] bit NOT NULL
);

CREATE TABLE [dbo].[Favourite] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [ResourceId] int NOT NULL,
    [ResourceType] nvarchar(max) NULL,
    [User] nvarchar(max) NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid()
);

CREATE TABLE [dbo].[Feedback] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Created] datetime NOT NULL,
    [User] nvarchar(max) NULL,
    [Url] nvarchar(max) NULL,
    [Text] nvarchar(max) NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid()
);

CREATE TABLE [dbo].[FileContent] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] nvarchar(max) NULL,
    [FileName] nvarchar(max) NULL,
    [Content] varbinary(max) NULL,
    [ContentType] nvarchar(max) NULL
);

CREATE TABLE [dbo].[Log] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Created] datetime NOT NULL,
    [LogMessage] nvarchar(max) NULL,
    [LogLevel] int NOT NULL,
    [EventId] int NOT NULL,
    [StackTrace] nvarchar(max) NULL,
    [Category] nvarchar(max) NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid()
);

CREATE TABLE [dbo].[Service] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Created] datetime NOT NULL,
    [Updated] datetime NOT NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid(),
    [Name] nvarchar(256) NULL,
    [Description] nvarchar(512) NULL,
    [Color] nvarchar(128) NULL,
    [Active] bit NOT NULL,
    [Deleted] bit NOT NULL,
    [Icon] nvarchar(128) NULL,
    [Owner] nvarchar(512) NULL
);

CREATE TABLE [dbo].[Offering] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Created] datetime NOT NULL,
    [Updated] datetime NOT NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid(),
    [Name] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [Active] bit NOT NULL,
    [AdSecurityGroup] nvarchar(max) NULL,
    [AdApprovalGroup] nvarchar(max) NULL,
    [AdTeamGroup] nvarchar(max) NULL,
    [Color] nvarchar(max) NULL,
    [CostSaved] decimal(18,2) NOT NULL,
    [Deleted] bit NOT NULL,
    [Icon] nvarchar(max) NULL,
    [ItemParentID] int NULL REFERENCES [dbo].[Offering] ([ID]),
    [MobileActive] bit NULL,
    [OfferingType] int NULL,
    [Owner] nvarchar(max) NULL,
    [RequiresExternalId] bit NOT NULL,
    [ServiceID] int NOT NULL REFERENCES [dbo].[Service] ([ID]),
    [Tag] nvarchar(max) NULL,
    [TimeSaved] int NOT NULL
);

CREATE TABLE [dbo].[OfferingMarkdown] (
    [OfferingID] int NOT NULL PRIMARY KEY REFERENCES [dbo].[Offering] ([ID]),
    [Title] nvarchar(max) NULL,
    [Text] nvarchar(max) NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid()
);

CREATE TABLE [dbo].[List] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Created] datetime NOT NULL,
    [Updated] datetime NOT NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid(),
    [Name] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [Deleted] bit NOT NULL,
    [Owner] nvarchar(max) NULL
);

CREATE TABLE [dbo].[ListValue] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Created] datetime NOT NULL,
    [Updated] datetime NOT NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid(),
    [Value] nvarchar(max) NULL,
    [Description] nvarchar(max) NULL,
    [Deleted] bit NOT NULL,
    [ListId] int NOT NULL REFERENCES [dbo].[List] ([ID]),
    [Order] int NOT NULL
);

CREATE TABLE [dbo].[Query] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Created] datetime NOT NULL,
    [Updated] datetime NOT NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid(),
    [CommandText] nvarchar(max) NULL,
    [CommandType] int NOT NULL,
    [ConnectionID] int NOT NULL REFERENCES [dbo].[DatabaseConnection] ([ID]),
    [Name] nvarchar(max) NULL,
    [Deleted] bit NOT NULL,
    [Description] nvarchar(max) NULL,
    [Owner] nvarchar(max) NULL
);

CREATE TABLE [dbo].[QueryOutput] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [QueryID] int NOT NULL REFERENCES [dbo].[Query] ([ID]),
    [ColumnName] nvarchar(max) NULL,
    [Deleted] bit NOT NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid()
);

CREATE TABLE [dbo].[QueryParameter] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [QueryID] int NOT NULL REFERENCES [dbo].[Query] ([ID]),
    [ParameterName] nvarchar(max) NULL,
    [Deleted] bit NOT NULL,
    [QueryOutputID] int NOT NULL REFERENCES [dbo].[QueryOutput] ([ID]),
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid()
);

CREATE TABLE [dbo].[FieldParameter] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [QueryID] int NOT NULL REFERENCES [dbo].[Query] ([ID]),
    [ParameterName] nvarchar(max) NULL,
    [Deleted] bit NOT NULL,
    [FieldName] nvarchar(max) NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid()
);

CREATE TABLE [dbo].[Field] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Created] datetime NOT NULL,
    [Updated] datetime NOT NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid(),
    [Name] nvarchar(max) NULL,
    [ConfirmPassword] bit NOT NULL,
    [DefaultValue] nvarchar(max) NULL,
    [Deleted] bit NOT NULL,
    [HelpText] nvarchar(max) NULL,
    [IsQueryInput] bit NOT NULL,
    [ListID] int NULL REFERENCES [dbo].[List] ([ID]),
    [Masked] bit NOT NULL,
    [OfferingID] int NOT NULL REFERENCES [dbo].[Offering] ([ID]),
    [Order] int NOT NULL,
    [QueryID] int NULL REFERENCES [dbo].[Query] ([ID]),
    [RegEx] nvarchar(max) NULL,
    [RegExFlags] nvarchar(max) NULL,
    [ReadOnly] bit NOT NULL,
    [Required] bit NOT NULL,
    [Type] int NOT NULL,
    [Value] nvarchar(max) NULL
);

CREATE TABLE [dbo].[RequestState] (
    [Value] nvarchar(128) NOT NULL PRIMARY KEY
);

CREATE TABLE [dbo].[Request] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Created] datetime NOT NULL,
    [Updated] datetime NOT NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid(),
    [CostSaved] decimal(18,2) NOT NULL,
    [Data] nvarchar(max) NULL,
    [Deleted] bit NOT NULL,
    [ExternalId] nvarchar(max) NULL,
    [Message] nvarchar(max) NULL,
    [OfferingID] int NOT NULL REFERENCES [dbo].[Offering] ([ID]),
    [OfferingName] nvarchar(max) NULL,
    [RequestedBy] nvarchar(max) NULL,
    [RunbookOwner] nvarchar(max) NULL,
    [ServiceID] int NOT NULL,
    [ServiceName] nvarchar(max) NULL,
    [State] nvarchar(128) NULL REFERENCES [dbo].[RequestState] ([Value]),
    [StateReason] nvarchar(max) NULL,
    [Tag] nvarchar(max) NULL,
    [TimeSaved] int NOT NULL
);

CREATE TABLE [dbo].[RequestSlaReport] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RequestID] int NOT NULL REFERENCES [dbo].[Request] ([ID]),
    [CompletionSLA] decimal(18,2) NOT NULL
);

-- The request's history is a table: the API and the Monitor add rows to it.
CREATE TABLE [dbo].[RequestHistory] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Created] datetime NOT NULL,
    [Description] nvarchar(512) NULL,
    [User] nvarchar(512) NULL,
    [Action] nvarchar(512) NULL,
    [ActionType] int NOT NULL,
    [RequestID] int NOT NULL REFERENCES [dbo].[Request] ([ID]),
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid(),
    [RequestState] nvarchar(128) NULL
);

CREATE TABLE [dbo].[RequestAttachment] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [FieldID] int NOT NULL,
    [RequestID] int NOT NULL REFERENCES [dbo].[Request] ([ID]),
    [Content] varbinary(max) NULL,
    [ContentType] nvarchar(max) NULL,
    [Created] datetime NOT NULL,
    [Name] nvarchar(max) NULL
);

CREATE TABLE [dbo].[SecureRequestData] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [RequestID] int NOT NULL REFERENCES [dbo].[Request] ([ID]),
    [FieldID] int NOT NULL,
    [Value] nvarchar(max) ENCRYPTED WITH (COLUMN_ENCRYPTION_KEY = [@CEK], ENCRYPTION_TYPE = RANDOMIZED, ALGORITHM = 'AEAD_AES_256_CBC_HMAC_SHA_256') NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid()
);

CREATE TABLE [dbo].[WebhookIntegration] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Created] datetime NOT NULL,
    [Updated] datetime NOT NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid(),
    [Name] nvarchar(256) NULL,
    [Description] nvarchar(512) NULL,
    [Deleted] bit NOT NULL,
    [Endpoint] nvarchar(max) NULL,
    [IncludeRequestData] bit NOT NULL,
    [Owner] nvarchar(512) NULL
);

CREATE TABLE [dbo].[WebhookIntegrationHeader] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Created] datetime NOT NULL,
    [Updated] datetime NOT NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid(),
    [WebhookIntegrationID] int NOT NULL REFERENCES [dbo].[WebhookIntegration] ([ID]),
    [HeaderName] nvarchar(256) NULL,
    [HeaderValue] nvarchar(512) NULL,
    [Deleted] bit NOT NULL
);

CREATE TABLE [dbo].[RootIntegrationTrigger] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Created] datetime NOT NULL,
    [Updated] datetime NOT NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid(),
    [IntegrationID] int NOT NULL REFERENCES [dbo].[WebhookIntegration] ([ID]),
    [IntegrationType] int NOT NULL,
    [RequestState] nvarchar(128) NULL,
    [Active] bit NOT NULL
);

CREATE TABLE [dbo].[ServiceIntegrationTrigger] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Created] datetime NOT NULL,
    [Updated] datetime NOT NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid(),
    [IntegrationID] int NOT NULL REFERENCES [dbo].[WebhookIntegration] ([ID]),
    [IntegrationType] int NOT NULL,
    [RequestState] nvarchar(128) NULL,
    [Active] bit NOT NULL,
    [ServiceID] int NOT NULL REFERENCES [dbo].[Service] ([ID])
);

CREATE TABLE [dbo].[OfferingIntegrationTrigger] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Created] datetime NOT NULL,
    [Updated] datetime NOT NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid(),
    [IntegrationID] int NOT NULL REFERENCES [dbo].[WebhookIntegration] ([ID]),
    [IntegrationType] int NOT NULL,
    [RequestState] nvarchar(128) NULL,
    [Active] bit NOT NULL,
    [OfferingID] int NOT NULL REFERENCES [dbo].[Offering] ([ID])
);

CREATE TABLE [dbo].[IntegrationTask] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Created] datetime NOT NULL,
    [Updated] datetime NOT NULL,
    [Owner] nvarchar(512) NULL,
    [RequestID] int NOT NULL,
    [RequestHistoryID] int NOT NULL,
    [IntegrationID] int NOT NULL,
    [IntegrationType] int NOT NULL,
    [IntegrationStatus] nvarchar(128) NULL,
    [IntegrationStatusDetail] nvarchar(4000) NULL
);

-- One task per history event and integration: a Monitor claims a task by inserting its row, and a
-- second insert fails on this index (error 2601).
CREATE UNIQUE INDEX [IX_IntegrationTask_RequestID_RequestHistoryID_IntegrationID_IntegrationType]
    ON [dbo].[IntegrationTask] ([RequestID], [RequestHistoryID], [IntegrationID], [IntegrationType]);

CREATE TABLE [dbo].[WikiItem] (
    [ID] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Created] datetime NOT NULL,
    [Updated] datetime NOT NULL,
    [UniqueID] uniqueidentifier NOT NULL DEFAULT newid(),
    [Active] bit NOT NULL,
    [AdSecurityGroup] nvarchar(max) NULL,
    [Deleted] bit NOT NULL,
    [Description] nvarchar(512) NULL,
    [ItemParentID] int NULL REFERENCES [dbo].[WikiItem] ([ID]),
    [Name] nvarchar(256) NULL,
    [Owner] nvarchar(512) NULL,
    [Text] nvarchar(max) NULL,
    [WikiItemType] int NOT NULL
);

-- The one settings row, at the release this schema belongs to.
INSERT INTO [dbo].[ConfigSettings]
    ([CurrencySymbol], [DashboardRefreshInterval], [EnableRejectReason], [EnableWiki], [PortalName], [QueryTimeout],
     [StayOnRequest], [Version], [MaxRequestAttachmentMB], [EnableCustomThemes], [ProxyCredentialsDefault])
VALUES ('$', 5, 0, 1, 'Automation Portal', 30, 0, '4.6.3', 10, 0, 0);

INSERT INTO [dbo].[RequestState] ([Value])
VALUES ('New'), ('In Progress'), ('Pending Approval'), ('Approved'), ('Rejected'), ('Closed'), ('Complete'), ('Failed');

-- The logos; their content is filled from SQL/Data/<Name>.* after this script.
INSERT INTO [dbo].[FileContent] ([Name], [FileName], [ContentType])
VALUES ('logo1', 'logo1.png', 'image/png'), ('logo2', 'logo2.png', 'image/png'), ('logo3', 'logo3.png', 'image/png');
