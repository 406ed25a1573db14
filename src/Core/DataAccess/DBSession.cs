using System;
using System.Collections.Generic;

using Microsoft.Data.Sqlite;

using TrackIt.Core.Credential;
using TrackIt.Utility.Common.Logging;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// A unit of work over one SQLite connection. Connect and Dispose open and release the
    /// connection (counted); the session itself stays open until Close.
    /// </summary>
    public class DBSession : IDisposable
    {
        #region Fields

        private readonly SecurityCredentials _credentials;
        private readonly List<KeyValuePair<object, Action<DBSession>>> _pendingWrites = new List<KeyValuePair<object, Action<DBSession>>>();
        private SqliteConnection _connection;
        private SqliteTransaction _transaction;
        private int _connectionCount;
        private bool _isOpen = true;
        private DBCommandType? _autoLogCommandType;

        #endregion

        #region Constructors

        private DBSession(SecurityCredentials credentials)
        {
            _credentials = credentials;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the credentials the session works for.
        /// </summary>
        public SecurityCredentials Credentials
        {
            get
            {
                return _credentials;
            }
        }

        /// <summary>
        /// Gets whether the session is open, that is not yet closed.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return _isOpen;
            }
        }

        /// <summary>
        /// Gets the open transaction, or null when there is none.
        /// </summary>
        public SqliteTransaction CurrentTransaction
        {
            get
            {
                return _transaction;
            }
        }

        #endregion

        #region Session Methods

        /// <summary>
        /// Opens a new session for the credentials.
        /// </summary>
        public static DBSession OpenNew(SecurityCredentials credentials)
        {
            return new DBSession(credentials);
        }

        /// <summary>
        /// Opens the connection, or counts one more use of it, and returns this session. Dispose
        /// releases it.
        /// </summary>
        public DBSession Connect()
        {
            if (!_isOpen)
            {
                throw new InvalidOperationException("The database session is closed.");
            }

            if (_connectionCount == 0)
            {
                _connection = new SqliteConnection(DataAccess.ConfigurationManager.ConnectionInformationConfiguration.Default.ConnectionString);
                _connection.Open();
            }

            _connectionCount++;

            return this;
        }

        /// <summary>
        /// Releases one use of the connection and closes it at the last; an open transaction is
        /// then rolled back.
        /// </summary>
        public void Dispose()
        {
            if (_connectionCount > 0 && --_connectionCount == 0)
            {
                _transaction?.Dispose();
                _transaction = null;
                _connection.Dispose();
                _connection = null;
            }
        }

        /// <summary>
        /// Ends the session: the connection is closed and pending writes are dropped.
        /// </summary>
        public void Close()
        {
            while (_connectionCount > 0)
            {
                Dispose();
            }

            _pendingWrites.Clear();
            _isOpen = false;
        }

        /// <summary>
        /// Begins a transaction on the connection.
        /// </summary>
        public void BeginTransaction()
        {
            _transaction = _connection.BeginTransaction();
        }

        /// <summary>
        /// Commits the current transaction.
        /// </summary>
        public void CommitTransaction()
        {
            _transaction.Commit();
            _transaction.Dispose();
            _transaction = null;
        }

        /// <summary>
        /// Rolls the current transaction back.
        /// </summary>
        public void RollbackTransaction()
        {
            if (_transaction != null)
            {
                _transaction.Rollback();
                _transaction.Dispose();
                _transaction = null;
            }
        }

        /// <summary>
        /// Writes each later command of the given type to the log, until EndAutoLogActivity.
        /// </summary>
        public void BeginAutoLogActivity(DBCommandType commandType)
        {
            _autoLogCommandType = commandType;
        }

        /// <summary>
        /// Stops writing commands to the log.
        /// </summary>
        public void EndAutoLogActivity()
        {
            _autoLogCommandType = null;
        }

        #endregion

        #region Unit Of Work Methods

        /// <summary>
        /// Registers a pending write of the item, run by SaveChanges.
        /// </summary>
        public void Persist(object item, Action<DBSession> write)
        {
            _pendingWrites.Add(new KeyValuePair<object, Action<DBSession>>(item, write));
        }

        /// <summary>
        /// Drops the item's pending writes.
        /// </summary>
        public void Detach(object item)
        {
            _pendingWrites.RemoveAll(pendingWrite => ReferenceEquals(pendingWrite.Key, item));
        }

        /// <summary>
        /// Runs the pending writes in order, in one transaction unless one is already open.
        /// </summary>
        public void SaveChanges()
        {
            using (Connect())
            {
                bool ownsTransaction = _transaction == null;

                if (ownsTransaction)
                {
                    BeginTransaction();
                }

                try
                {
                    while (_pendingWrites.Count > 0)
                    {
                        Action<DBSession> write = _pendingWrites[0].Value;
                        _pendingWrites.RemoveAt(0);
                        write(this);
                    }

                    if (ownsTransaction)
                    {
                        CommitTransaction();
                    }
                }
                catch (Exception)
                {
                    if (ownsTransaction)
                    {
                        RollbackTransaction();
                    }

                    throw;
                }
            }
        }

        #endregion

        #region Command Methods

        /// <summary>
        /// Runs a write command with values bound as @p0, @p1, … and returns the rows affected.
        /// </summary>
        public int Execute(string sql, params object[] values)
        {
            using (Connect())
            using (SqliteCommand command = CreateCommand(DBCommandType.Write, sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs a command and returns the first column of its first row, or null.
        /// </summary>
        public object ExecuteScalar(DBCommandType commandType, string sql, params object[] values)
        {
            using (Connect())
            using (SqliteCommand command = CreateCommand(commandType, sql, values))
            {
                object result = command.ExecuteScalar();

                return result == DBNull.Value ? null : result;
            }
        }

        /// <summary>
        /// Runs a query and returns its rows, each by column name (case ignored), with database
        /// nulls as null.
        /// </summary>
        public List<Dictionary<string, object>> Query(string sql, params object[] values)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();

            using (Connect())
            using (SqliteCommand command = CreateCommand(DBCommandType.Read, sql, values))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }

                    rows.Add(row);
                }
            }

            return rows;
        }

        private SqliteCommand CreateCommand(DBCommandType commandType, string sql, object[] values)
        {
            if (_autoLogCommandType == commandType)
            {
                Log.Info("{0}: {1}", commandType, sql);
            }

            SqliteCommand command = _connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = _transaction;

            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }

            return command;
        }

        #endregion
    }
}
