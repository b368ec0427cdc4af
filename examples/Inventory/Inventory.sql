-- The example's table and its IdGenerator row (IdGenerator upper-cases the key). Run after src/DataAccessSchema.sql.
create table InventoryItem (Id int not null primary key, Name nvarchar(100) not null, Quantity int null, LockedBy nvarchar(50) null)
GO
insert into TI_IdGenerator (TableName, NextIdValue) values ('INVENTORYITEM', 0)
GO
