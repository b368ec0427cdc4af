-- Database objects the TrackIt data-access component reads and writes.
-- Run against the component's database (SQL Server, or the stand-in: stubs/SqlServer --script this file).
-- It can be run again: tables are created only when missing, procedures are replaced.

-- Next id per table key, used by IdGenerator and GetNextGeneratedId.
IF OBJECT_ID(N'TI_IdGenerator', N'U') IS NULL
    CREATE TABLE TI_IdGenerator
    (
        TableName nvarchar(128) NOT NULL PRIMARY KEY,
        NextIdValue int NOT NULL
    );
GO

-- Security context of each connection, keyed by its session id (@@SPID).
IF OBJECT_ID(N'TI_SecurityContext', N'U') IS NULL
    CREATE TABLE TI_SecurityContext
    (
        Spid int NOT NULL PRIMARY KEY,
        CredentialKey nvarchar(4000) NULL,
        ActivitySystemResourceId int NULL,
        DbChangeLogTransactionId int NULL,
        SetTime datetime NOT NULL
    );
GO

-- Change-log transactions: one row per audited activity.
IF OBJECT_ID(N'TI_DbChangeLogTransaction', N'U') IS NULL
    CREATE TABLE TI_DbChangeLogTransaction
    (
        DbChangeLogTransactionId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
        ActivitySystemResourceId int NULL,
        PrincipalName nvarchar(256) NULL,
        StartTime datetime NOT NULL,
        EndTime datetime NULL
    );
GO

DROP PROCEDURE IF EXISTS SetSecurityContext;
GO
-- Records the credential token and activity for the current connection.
CREATE PROCEDURE SetSecurityContext
    @CredentialKey nvarchar(4000),
    @DbChangeLogTransactionId int OUTPUT,
    @ActivitySystemResourceId int
AS
    DELETE FROM TI_SecurityContext WHERE Spid = @@SPID;
    INSERT INTO TI_SecurityContext (Spid, CredentialKey, ActivitySystemResourceId, DbChangeLogTransactionId, SetTime)
    VALUES (@@SPID, @CredentialKey, @ActivitySystemResourceId, @DbChangeLogTransactionId, GETUTCDATE());
GO

DROP PROCEDURE IF EXISTS DropSecurityContext;
GO
-- Clears the current connection's security context.
CREATE PROCEDURE DropSecurityContext
AS
    DELETE FROM TI_SecurityContext WHERE Spid = @@SPID;
GO

DROP PROCEDURE IF EXISTS BeginAutoLogActivity;
GO
-- Starts a change-log transaction when the id passed in is 0 (or null) and returns its id; keeps a non-zero id.
CREATE PROCEDURE BeginAutoLogActivity
    @DbChangeLogTransactionId int OUTPUT,
    @ActivitySystemResourceId int,
    @PrincipalName nvarchar(256) = NULL
AS
    IF ISNULL(@DbChangeLogTransactionId, 0) = 0
    BEGIN
        INSERT INTO TI_DbChangeLogTransaction (ActivitySystemResourceId, PrincipalName, StartTime)
        VALUES (@ActivitySystemResourceId, @PrincipalName, GETUTCDATE());
        SET @DbChangeLogTransactionId = SCOPE_IDENTITY();
    END
GO

DROP PROCEDURE IF EXISTS EndAutoLogActivity;
GO
-- Marks a change-log transaction ended.
CREATE PROCEDURE EndAutoLogActivity
    @DbChangeLogTransactionId int
AS
    UPDATE TI_DbChangeLogTransaction
    SET EndTime = GETUTCDATE()
    WHERE DbChangeLogTransactionId = @DbChangeLogTransactionId;
GO
