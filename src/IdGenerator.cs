/*
 * Hands out integer ids for one table key by reading a counter row in a shared id table and
 * advancing it with a compare-and-set update. Configure builds the select text and the
 * parameterized update once from the mapping parameters. Generate, locked per instance, runs both
 * in a retry loop on a separate MAIN connection and transaction until the update hits a row, then
 * commits and returns the new value. SqlCreateStrings and SqlDropString give the schema
 * statements, and GeneratorKey exposes the key.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using NHibernate.Id;
using NHibernate.SqlCommand;
using NHibernate.Type;
using NHibernate.Util;
using NHibernate.Engine;
using NHibernate.Dialect;
using System.Text;
using NHibernate.SqlTypes;
using NHibernate;
using NHibernate.Mapping;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace TrackIt.Core.DataAccess.NHibernateDataAccessImpl
{
	/// <summary>
	/// This class is based on the NHibernate TableGenerator class. It keeps the next id value
	/// of each table in one row of a shared id table.
	/// </summary>
    public class IdGenerator : IPersistentIdentifierGenerator, IConfigurable
	{
		/// <summary>
		/// Keys looked up in the parameter dictionary given to Configure; a missing key falls back
		/// to the default passed there, and a missing table name gives an empty key.
		/// </summary>
		public const string NextValueColumn = "nextvaluecolumn";
		public const string TableColumn = "tablecolumn";
		public const string IdTable = "idtable";
		public const string TableName = "tablename";
		public const string Schema = "schema";

		#region Configurable Members
        public virtual void Configure(IType type, IDictionary<string, string> parms, Dialect dialect)
		{
            idTableName = PropertiesHelper.GetString(IdTable, parms, "TI_IdGenerator");
            tableColumnName = PropertiesHelper.GetString(TableColumn, parms, "TableName");
            nextValueColumnName = PropertiesHelper.GetString(NextValueColumn, parms, "NextIdValue");

            // The key is upper-cased so the row inserted by SqlCreateStrings and the row matched
            // by both statements agree.
            tableName = PropertiesHelper.GetString(TableName, parms, "").ToUpper();

            string schemaName = PropertiesHelper.GetString(Schema, parms, null);
            // The schema is prefixed only when the name has no dot: schema dbo with Orders gives
            // DBO.ORDERS, while x.Orders stays X.ORDERS from the line above.
            if (schemaName != null && tableName.IndexOf('.') < 0)
			{
				tableName = schemaName + "." + tableName;
                tableName = tableName.ToUpper();
			}

            // The key is embedded as a SQL string literal, so single quotes are doubled, e.g. A'B
            // becomes A''B.
            string tableNameLiteral = tableName.Replace("'", "''");

            query = "select " + nextValueColumnName +
                  " from " + idTableName + " where " + tableColumnName + " = '" + tableNameLiteral + "'";

			// Two Int32 parameters for the two placeholders below: the new counter value first,
			// then the value expected to be stored.
			parameterTypes = new SqlType[] { SqlTypeFactory.Int32, SqlTypeFactory.Int32 };

			SqlStringBuilder builder = new SqlStringBuilder();
            // The update matches only while the counter still equals the value just read, so a
            // concurrent change makes it affect no rows and Generate retries.
            builder.Add("update " + idTableName + " set ")
				.Add(nextValueColumnName)
				.Add(" = ")
				.Add(Parameter.Placeholder)
				.Add(" where ")
				.Add(nextValueColumnName)
				.Add(" = ")
				.Add(Parameter.Placeholder)
                .Add(" and ")
                .Add(tableColumnName)
                .Add(" = '" + tableNameLiteral + "'");

			updateSql = builder.ToSqlString();
        }
        #endregion

		#region IPersistentIdentifierGenerator Members
        /// <summary>
        /// Synchronized locks this instance, so calls on one generator run one at a time; writers
        /// outside this lock are handled by the compare-and-set update.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public virtual object Generate(ISessionImplementor session, object obj)
		{
            SessionManager sessionManager = SessionManager.Instance();
            // The MAIN connection record taken here is handed back in the finally block on every
            // path.
            DBConnection dbConnection = sessionManager.GetConnection(DBConnectionType.MAIN);
            IDbConnection connection = sessionManager.GetConnection(DBConnectionType.MAIN, dbConnection.Connection);
            IDbTransaction transaction = null;

            try
            {
                int currentID;
                int result;

                // Use a different separate connection instead of session.Connection so that
                // we do not interfere with any of the caller's transactions.

                transaction = connection.BeginTransaction();

                // keep trying until lock/update succeeds
                do
                {
                    // A new command is created for each attempt and disposed in the finally block,
                    // with the reader closed first.
                    IDbCommand selfCreatedCommand = connection.CreateCommand();
                    IDataReader reader = null;

                    selfCreatedCommand.CommandText = query;
                    selfCreatedCommand.CommandType = CommandType.Text;
                    selfCreatedCommand.Transaction = transaction;

                    try
                    {
                        reader = selfCreatedCommand.ExecuteReader();
                        // A missing row for the key throws IdentifierGenerationException, which
                        // the catch below logs again and rethrows.
                        if (!reader.Read())
                        {
                            string msg = "Could not read value from Id Table: " + idTableName;
                            log.Error(msg);
                            throw new IdentifierGenerationException(msg);
                        }
                        currentID = Convert.ToInt32(reader[0]);
                    }
                    catch (Exception e)
                    {
                        log.Error("Could not read value from Id Table", e);
                        throw;
                    }
                    finally
                    {
                        // Close the reader and the command
                        if (reader != null)
                        {
                            reader.Close();
                        }
                        selfCreatedCommand.Dispose();
                    }

                    // The update command comes from the session factory's driver, so its
                    // parameters fit that driver; it is then attached to the separate connection
                    // and transaction.
                    IDbCommand idSourceUpdateCommand = session.Factory.ConnectionProvider.Driver.GenerateCommand(
                        CommandType.Text,
                        updateSql,
                        parameterTypes
                    );
                    idSourceUpdateCommand.Connection = connection;
                    idSourceUpdateCommand.Transaction = transaction;

                    try
                    {
                        ((IDataParameter)idSourceUpdateCommand.Parameters[0]).Value = currentID + 1;
                        ((IDataParameter)idSourceUpdateCommand.Parameters[1]).Value = currentID;
                        // Rows affected: 1 when the counter still held currentID, 0 when another
                        // writer moved it, which repeats the read.
                        result = idSourceUpdateCommand.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        log.Error("Could not update value in: " + idTableName, e);
                        throw;
                    }
                    finally
                    {
                        idSourceUpdateCommand.Dispose();
                    }
                } while (result == 0);

                // If an exception is thrown before this commit, disposing the transaction below
                // rolls it back before the connection goes back to the pool.
                transaction.Commit();

                if (log.IsDebugEnabled)
                {
                    log.Debug("Generated Id: " + tableName + ":" + currentID);
                }

                // Traced: the row holds 41, the update stores 42 and 42 is returned, so a row
                // starting at 1 first yields 2.
                return (currentID + 1);
            }
            finally
            {
                // Don't forget to release the persistent connection.
                if (transaction != null)
                {
                    transaction.Dispose();
                }
                sessionManager.ReturnConnection(DBConnectionType.MAIN, dbConnection);
            }
        }
        /// <summary>
        /// Runs the synchronous Generate on the calling thread, ignores the cancellation token and
        /// wraps the result in a completed task.
        /// </summary>
        public virtual System.Threading.Tasks.Task<object> GenerateAsync(ISessionImplementor session, object obj, System.Threading.CancellationToken cancellationToken) => System.Threading.Tasks.Task.FromResult(Generate(session, obj));
        #endregion

        #region ITableSupport Members
        /// <summary>
        /// The object_id check with type N'U' is SQL Server syntax; the key column uses the
        /// dialect's type for a 128-character string.
        /// </summary>
        public string[] SqlCreateStrings(Dialect dialect)
        {
            // The id table, shared by every generator, is created once; each generator adds the
            // row of its key, which starts at 1.
            return new string[]{
                             "if object_id(N'" + idTableName + "', N'U') is null create table " + idTableName + " ( " + tableColumnName + " " + dialect.GetTypeName(SqlTypeFactory.GetString(128)) + " not null primary key, " + nextValueColumnName + " " + dialect.GetTypeName(SqlTypeFactory.Int32) + " not null )", 
                             "insert into " + idTableName + " ( " + tableColumnName + ", " + nextValueColumnName + " ) values ( '" + tableName.Replace("'", "''") + "', 1 )" 
                         };
        }

        public string[] SqlDropString(Dialect dialect)
        {
            // Drops the whole shared table, including the rows of every other key.
            return new string[] { dialect.GetDropTableString(idTableName) };
        }
        #endregion

        #region IPersistentIdentifierGenerator Members

        public string GeneratorKey()
        {
            // The upper-cased key, schema-prefixed when Configure added a schema.
            return tableName;
        }
        #endregion

        /// <summary>
        /// All set by Configure, which must run before Generate or SqlCreateStrings.
        /// </summary>
        private string idTableName;
        private string tableColumnName;
		private string tableName;
		private string nextValueColumnName;
		private string query;
		private SqlString updateSql;
		private SqlType[] parameterTypes;

		/// <summary>
		/// The logger is named after NHibernate's TableGenerator type rather than this class.
		/// </summary>
		private static readonly log4net.ILog log = 
			log4net.LogManager.GetLogger(typeof (NHibernate.Id.TableGenerator));
	}
}
