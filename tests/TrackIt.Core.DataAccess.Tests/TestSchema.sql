create table TestItem (Id int not null primary key, Version int not null, Name nvarchar(100) not null, Amount int null, Budget int null, Created datetime null, LockedBy nvarchar(50) null)
GO
create table TestNote (Id int not null primary key, Text nvarchar(200) null, ItemId int null)
GO
insert into TI_IdGenerator (TableName, NextIdValue) values ('TESTITEM', 0)
GO
insert into TI_IdGenerator (TableName, NextIdValue) values ('TESTNOTE', 0)
GO
