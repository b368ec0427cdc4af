create table TestItem (Id int not null primary key, Version int not null, Name nvarchar(100) not null, Amount int null, Budget int null, Created datetime null, LockedBy nvarchar(50) null)
GO
create table TestNote (Id int not null primary key, Text nvarchar(200) null, ItemId int null)
GO
insert into TI_IdGenerator (TableName, NextIdValue) values ('TESTITEM', 0)
GO
insert into TI_IdGenerator (TableName, NextIdValue) values ('TESTNOTE', 0)
GO
-- QueryTests: rows matching @Pattern, their count (Out), @Total plus the count (InOut), and 100 plus the count (Return).
CREATE PROCEDURE QueryTestsItems
    @Pattern nvarchar(100),
    @Count int OUTPUT,
    @Total int OUTPUT
AS
    SELECT Name, Amount FROM TestItem WHERE Name LIKE @Pattern ORDER BY Amount;
    SELECT @Count = COUNT(*) FROM TestItem WHERE Name LIKE @Pattern;
    SET @Total = @Total + @Count;
    RETURN 100 + @Count;
GO
