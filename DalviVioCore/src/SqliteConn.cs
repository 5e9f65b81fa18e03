using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Threading;
using DalviVio.Core.Class.Util;

namespace DalviVio.Core {
	/// <summary>
	/// Singleton that keeps one open connection per named database, each guarded by its own lock.
	/// The dictionaries are static, so every caller shares the same connections.
	/// </summary>
	public sealed class SqliteConn {

		static Dictionary<string, SQLiteConnection> connPool = new Dictionary<string, SQLiteConnection>();
		static Dictionary<string, ReaderWriterLock> rwl = new Dictionary<string, ReaderWriterLock>();
		private static readonly SqliteConn instance = new SqliteConn();
		bool m_disposed;

		static string DEFAULT_NAME = "NAVDATA";

		SqliteConn() {
			Connect();
		}

		void Reconnect() {
			// Connect uses Add, which throws on an existing key, so both dictionaries must be
			// emptied first.
			rwl.Clear();
			connPool.Clear();
			m_disposed = false;
			Connect();
		}

		void Connect() {
			rwl.Add("NAVDATA", new ReaderWriterLock());
			connPool.Add("NAVDATA", CreateConn("\\navdata.sqlite"));

			rwl.Add("SETTINGS", new ReaderWriterLock());
			connPool.Add("SETTINGS", CreateConn("\\skypad.sqlite"));

			rwl.Add("POIS", new ReaderWriterLock());
			connPool.Add("POIS", CreateConn("\\pois.sqlite"));

			rwl.Add("BUSHTRIPS", new ReaderWriterLock());
			connPool.Add("BUSHTRIPS", CreateConn("\\bushtrips.sqlite"));
		}

		/// <summary>
		/// Returns null when the file cannot be opened. GetConnection then returns null for that
		/// name. The name is appended to the program directory, so it carries its own leading
		/// separator.
		/// </summary>
		static SQLiteConnection CreateConn(string dbName) {
			SQLiteConnection conn = new SQLiteConnection();
			try {
				SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder();
				builder.DataSource = Program.GetDirectory() + dbName;
				conn.ConnectionString = builder.ToString();
				conn.Open();
				return conn;
			} catch (Exception) {
				return null;
			}
		}

		/// <summary>
		/// Closes connection and releases db object.
		/// Call this method on app exit
		/// </summary>
		public void Dispose() {
			Dispose(true);
			SQLiteConnection.ClearAllPools();
			GC.SuppressFinalize(this);
		}

		public void Dispose(bool disposing) {
			if (!m_disposed) {
				if (disposing) {
					CloseConn();
				}
				m_disposed = true;
			}
		}

		~SqliteConn() {
			Dispose(false);
		}

		/// <summary>
		/// Closes db connection
		/// </summary>
		public void CloseConn() {
			foreach (KeyValuePair<string, SQLiteConnection> kvp in connPool) {
				SQLiteConnection conn = kvp.Value;
				// Null entries from failed opens are skipped.
				if ((conn != null) && (conn.State != ConnectionState.Closed)) {
					try {
						conn.Close();
						conn.Dispose();
						conn = null;
						GC.Collect();
						GC.WaitForPendingFinalizers();
					} catch (Exception ex) {
						ex.ToString();
					} finally {
						conn = null;
					}
				}
			}
		}

		/// <summary>
		/// Closes  a connection by name
		/// </summary>
		public void CloseConn(string name) {
			foreach (KeyValuePair<string, SQLiteConnection> kvp in connPool) {
				if (kvp.Key == name) {
					SQLiteConnection conn = kvp.Value;
					try {
						if ((conn != null) && (conn.State != ConnectionState.Closed)) {
							try {
								conn.Close();
								conn.Dispose();
								conn = null;
							} catch (Exception ex) {
								ex.ToString();
							} finally {
								conn = null;
							}
						}
					} catch (ObjectDisposedException) {
						conn = null;
					}
				}
			}
		}

		/// <summary>
		/// Returns the instance
		/// </summary>
		public static SqliteConn GetInstance() {
			// After Dispose, the next call reopens all four databases.
			if (instance.m_disposed) {
				instance.Reconnect();
			}
			return instance;
		}

		/// <summary>
		/// Gets a db connection by name
		/// </summary>
		public SQLiteConnection GetConnection(string name) {
			// An unknown name throws KeyNotFoundException here, outside the try.
			SQLiteConnection conn = connPool[name];
			try {
				if (conn != null) {
					// The writer lock is exclusive, so reads are serialized too. After 3000 ms a
					// timeout throws ApplicationException and null is returned. Every non-null
					// result must be paired with ReleaseConn.
					rwl[name].AcquireWriterLock(3000);
					return conn;
				}
			} catch (System.ApplicationException) {
			}
			return null;
		}

		/// <summary>
		/// Releases the lock held on the named connection
		/// </summary>
		public void ReleaseConn(string name) {
			try {
				// ReleaseLock drops all of this thread's lock counts at once. It throws when the
				// thread holds no lock, which is swallowed.
				rwl[name].ReleaseLock();
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Gets the default connection from the connection pool
		/// </summary>
		public SQLiteConnection GetConnection() {
			return GetConnection(DEFAULT_NAME);
		}

		/// <summary>
		/// Releases the lock held on the default connection
		/// </summary>
		public void ReleaseConn() {
			ReleaseConn(DEFAULT_NAME);
		}

		/// <summary>
		/// Opens a database file connection. If the connection name
		/// already exists then it is replaced by the new connection
		/// </summary>
		/// <param name="name">the name of the connection</param>
		/// <param name="file">the database file to open</param>
		public static void OpenConn(string name, string file) {
			// The replaced connection is closed, and a new name gets its own lock.
			instance.CloseConn(name);
			if (!rwl.ContainsKey(name)) {
				rwl.Add(name, new ReaderWriterLock());
			}
			connPool[name] = CreateConn(file);
		}
	}
}
