/*
 * Drives the data-access component through one pass of its calls against a database and prints
 * each result to the console. Main initialises and registers the component first, then runs the
 * object and query calls through one session s opened with the same credentials. Values from early
 * calls feed later ones: nutId and nut feed the transactional update, and boltId feeds the locked
 * retrieve. The session is closed before the component is disposed.
 */
using System;
using System.Collections;
using System.Data;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.DataAccess.NHibernateDataAccessImpl;
using TrackIt.Utility.Filter;

namespace TrackIt.Examples.Inventory
{
    /// <summary>
    /// Plays the data-access component's caller against the SQL Server stand-in (started by
    /// examples/run.sh) and prints what each call returns.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            var credentials = new ComponentCredentials("inventory-example");
            var dal = new DataAccessLocal();
            // The component is initialised and registered before any session is opened, and the
            // same credentials object is then passed to OpenSession.
            dal.OnInit(credentials);
            dal.OnRegister();
            Console.WriteLine("OnInit and OnRegister: component ready");

            DBSession s = dal.OpenSession(credentials);
            Console.WriteLine($"OpenSession: {s.SessionKey}, open {dal.IsSessionOpen(s)}");

            // CreateObject returns each new row's identifier as object, and these ids are reused
            // below to read the Nut and lock the Bolt.
            object boltId = dal.CreateObject(s, new InventoryItem { Name = "Bolt", Quantity = 120 });
            object nutId = dal.CreateObject(s, new InventoryItem { Name = "Nut", Quantity = 40 });
            Console.WriteLine($"CreateObject: Bolt id {boltId}, Nut id {nutId}");
            // Write the inserts and forget the session's copies, so the reads below come from the database.
            dal.Flush(s);
            dal.Clear(s);

            // RetrieveObject returns object, so it is cast; this nut instance is the one changed
            // again inside the transaction further down.
            var nut = (InventoryItem)dal.RetrieveObject(s, typeof(InventoryItem), nutId);
            Console.WriteLine($"RetrieveObject({nutId}): {nut.Name}, quantity {nut.Quantity}");

            // Filters and orders are untyped lists. With Bolt at 120 and Nut at 40, both created
            // rows pass Quantity > 10, and Nut comes before Bolt.
            var filter = new ArrayList { new GreaterThanParameter("Quantity", 10) };
            var orders = new ArrayList { new Order("Quantity", "Ascending") };
            Console.Write("RetrieveObjects(Quantity > 10, by Quantity ascending):");
            foreach (InventoryItem item in dal.RetrieveObjects(s, typeof(InventoryItem), filter, orders))
            {
                Console.Write($" {item.Id} {item.Name} ({item.Quantity})");
            }
            Console.WriteLine();

            // The nut's quantity changes and UpdateObject runs after the transaction begins and
            // before CommitTransaction receives t.
            DBTransaction t = dal.BeginTransaction(s);
            nut.Quantity = 35;
            dal.UpdateObject(s, nut);
            dal.CommitTransaction(t);
            Console.WriteLine("UpdateObject in a transaction: Nut quantity 35, committed");

            // The fourth argument is the lock identifier; LockedBy and WasLocked are read from the
            // returned object.
            var bolt = (InventoryItem)dal.RetrieveObject(s, typeof(InventoryItem), boltId, "clerk-7");
            Console.WriteLine($"RetrieveObject({boltId}, lock \"clerk-7\"): LockedBy {bolt.LockedBy}, WasLocked {bolt.WasLocked}");
            dal.UnlockObject(s, typeof(InventoryItem), boltId);
            // UnlockObject leaves the change for the session's next flush.
            dal.Flush(s);
            // The ?? prints (none) when bolt.LockedBy is null.
            Console.WriteLine($"UnlockObject({boltId}): LockedBy {bolt.LockedBy ?? "(none)"}");

            Console.WriteLine($"GetNextGeneratedId(INVENTORYITEM): {dal.GetNextGeneratedId(s, "INVENTORYITEM")}");

            DataSet ds = dal.ExecuteSQLQueryAsDataSet(s, "select Id, Name, Quantity, LockedBy from InventoryItem order by Id", "Items");
            Console.WriteLine($"ExecuteSQLQueryAsDataSet: table {ds.Tables[0].TableName}, {ds.Tables[0].Rows.Count} rows");
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // A SQL NULL in a DataRow is DBNull.Value rather than null, hence the explicit
                // comparison.
                Console.WriteLine($"  {row["Id"]} {row["Name"]} {row["Quantity"]} LockedBy {(row["LockedBy"] == DBNull.Value ? "NULL" : row["LockedBy"])}");
            }

            Console.WriteLine($"GetCurrentServerTime: {dal.GetCurrentServerTime(false):yyyy-MM-dd HH:mm:ss} UTC");

            foreach (DBSessionPoolStatus status in dal.GetDBSessionPoolStatuses())
            {
                // Any pool type other than Transactional is printed as Report.
                string pool = status.Type == DBConnectionType.Transactional ? "Transactional" : "Report";
                Console.WriteLine($"GetDBSessionPoolStatuses: {pool} pool, {status.SessionCount} sessions, {status.UnusedSessionCount} unused");
            }

            dal.CloseSession(s);
            Console.WriteLine($"CloseSession: open {dal.IsSessionOpen(s)}");

            dal.OnDispose();
            Console.WriteLine("OnDispose: done");
            // Exit code 0 is reached only if every call above completed without throwing.
            return 0;
        }
    }
}
