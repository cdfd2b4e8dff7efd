// Part of the SQL Server stand-in: runs T-SQL on SQLite, stored procedures and query notifications included.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class Engine
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private readonly SqliteConnection _db;
        private readonly object _notifyLock = new object();
        private readonly List<string[]> _subscriptions = new List<string[]>(); // table, notifyId, service
        private readonly Dictionary<string, Queue<string>> _messages = new Dictionary<string, Queue<string>>(StringComparer.OrdinalIgnoreCase);

        public Engine(string file)
        {
            _db = new SqliteConnection("Data Source=" + file);
            _db.Open();
            // GETDATE here gives local time as text with milliseconds, where SQL Server returns a
            // datetime value.
            _db.CreateFunction("getdate", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture), false);
            // DB_ID always answers 1, whatever database is named, unlike SQL Server.
            _db.CreateFunction("db_id", () => 1L);
            // sys.databases holds one fixed row, the DorteLix database with its broker enabled,
            // while SQL Server lists every database with its real settings.
            Run("ATTACH ':memory:' AS sys", null, null);
            Run("CREATE TABLE sys.databases (database_id int, name nvarchar, is_broker_enabled bit)", null, null);
            Run("INSERT INTO sys.databases VALUES (1, 'DorteLix', 1)", null, null);
            Run("CREATE TABLE IF NOT EXISTS __procedures (name TEXT PRIMARY KEY COLLATE NOCASE, body TEXT)", null, null);
        }

        /// <summary>Runs a script of batches separated by GO lines.</summary>
        public void RunScript(string script)
        {
            foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                Exception error = Execute(batch, new Dictionary<string, object>(), null, new List<Result>());
                if (error != null)
                    throw error;
            }
        }

        public Exception ExecuteProcedure(string name, Dictionary<string, object> parameters, string[] notification, List<Result> results)
        {
            Result found = Run("SELECT body FROM __procedures WHERE name = @name", new Dictionary<string, object> { { "@name", name } }, null);
            if (found.Rows.Count == 0)
                return new Exception("Could not find stored procedure '" + name + "'.");
            return Execute((string)found.Rows[0][0], parameters, notification, results);
        }

        /// <summary>Runs one batch; returns the error that stopped it, if any.</summary>
        public Exception Execute(string sql, Dictionary<string, object> parameters, string[] notification, List<Result> results, Session session = null)
        {
            try
            {
                sql = sql.Trim();
                Match m = Regex.Match(sql, @"^CREATE\s+PROC(?:EDURE)?\s+(\[[^\]]+\]|[^\s(]+)(.*?)\bAS\b\s*(.*)$", Options);
                if (m.Success)
                {
                    // The procedure's parameter list is discarded, so the body later runs with the
                    // caller's parameters as sent, and declared defaults and types are never
                    // applied as in SQL Server.
                    string body = m.Groups[3].Value;
                    Match block = Regex.Match(body, @"^BEGIN\b(.*)\bEND\s*;?\s*$", Options);
                    Run("INSERT OR REPLACE INTO __procedures VALUES (@name, @body)", new Dictionary<string, object>
                        { { "@name", m.Groups[1].Value.Trim('[', ']') }, { "@body", block.Success ? block.Groups[1].Value : body } }, null);
                    return null;
                }
                // SqlDependency.Start: the dialog with its notification service
                m = Regex.Match(sql, @"BEGIN\s+DIALOG\s+(@\w+)", Options);
                if (m.Success)
                {
                    // No dialog is begun: the handle is only a fresh GUID, with no conversation
                    // behind it, unlike SQL Server's Service Broker.
                    parameters[m.Groups[1].Value] = Guid.NewGuid();
                    return null;
                }
                // SqlDependency.Stop: drops what Start made
                m = Regex.Match(sql, @"DROP\s+SERVICE\s+\[([^\]]+)\].*DROP\s+PROCEDURE\s+\[([^\]]+)\]", Options);
                if (m.Success)
                {
                    string service = m.Groups[1].Value;
                    Run("DELETE FROM __procedures WHERE name = @name", new Dictionary<string, object> { { "@name", m.Groups[2].Value } }, null);
                    lock (_notifyLock)
                    {
                        _messages.Remove(service);
                        _subscriptions.RemoveAll(s => s[2] == service);
                    }
                    return null;
                }
                // SqlDependency's listener: waits for a notification of its service
                m = Regex.Match(sql, @"WAITFOR\s*\(\s*RECEIVE.*\bfrom\s+\[([^\]]+)\]\s*\)\s*,\s*TIMEOUT\s+(@\w+)", Options);
                if (m.Success)
                {
                    results.Add(Receive(m.Groups[1].Value, Convert.ToInt32(parameters[m.Groups[2].Value]), session));
                    return null;
                }
                // Batches from all connections run one at a time here, where SQL Server runs them
                // concurrently.
                lock (_db) // one caller's batch or procedure runs whole before another's
                {
                    try
                    {
                        foreach (string statement in Split(sql))
                            results.Add(Run(Translate(statement), parameters, notification));
                    }
                    catch when (SQLitePCL.raw.sqlite3_get_autocommit(_db.Handle) == 0)
                    {
                        // Any failure rolls back an open transaction, while SQL Server with
                        // XACT_ABORT off leaves it open after most statement errors.
                        Run("ROLLBACK", null, null); // a batch that fails leaves no transaction open
                        throw;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        /// <summary>
        /// Statements are split only at semicolons outside single quotes; SQL Server needs no
        /// semicolons between statements.
        /// </summary>
        private static IEnumerable<string> Split(string sql)
        {
            int start = 0;
            bool quoted = false;
            for (int i = 0; i <= sql.Length; i++)
            {
                if (i < sql.Length && sql[i] == '\'')
                    quoted = !quoted;
                if (i == sql.Length || (sql[i] == ';' && !quoted))
                {
                    string statement = sql.Substring(start, i - start).Trim();
                    if (statement.Length > 0)
                        yield return statement;
                    start = i + 1;
                }
            }
        }

        /// <summary>The T-SQL that the library and the schema use, in SQLite's words.</summary>
        private string Translate(string s)
        {
            s = Regex.Replace(s, @"(\[?DorteLix\]?\.)?\[?dbo\]?\.", "", Options);
            // TOP is translated to LIMIT only at the very start of a statement; TOP elsewhere, as
            // in a subquery, reaches SQLite untranslated.
            Match top = Regex.Match(s, @"^select\s+top\s*\(?\s*(\d+)\s*\)?", Options);
            if (top.Success)
                s = "SELECT " + s.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
            s = Regex.Replace(s, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", Options);
            s = Regex.Replace(s, @"\(\s*max\s*\)", "", Options);
            if (Regex.IsMatch(s, @"^CREATE\s+TABLE", Options)) // text compares as the announced collation does: ignoring case
                s = Regex.Replace(s, @"\bnvarchar\b(\s*\(\s*\d+\s*\))?", "$0 COLLATE NOCASE", Options);
            s = Regex.Replace(s, @"SCOPE_IDENTITY\s*\(\s*\)", "last_insert_rowid()", Options);
            s = Regex.Replace(s, "@@ROWCOUNT", "changes()", Options);
            Match insert = Regex.Match(s, @"^insert\s+into\s+\[?(\w+)\]?\s+values\s*\(", Options);
            if (insert.Success)
            {
                // without a column list: every column but the IDENTITY one, in table order
                Result info = Run("PRAGMA table_info(" + insert.Groups[1].Value + ")", null, null);
                var columns = info.Rows.Where(c => Convert.ToInt64(c[5]) == 0).Select(c => "[" + c[1] + "]");
                s = "INSERT INTO [" + insert.Groups[1].Value + "] (" + string.Join(",", columns) + ") VALUES (" + s.Substring(insert.Length);
            }
            return s;
        }

        private Result Run(string sql, Dictionary<string, object> parameters, string[] notification)
        {
            var result = new Result();
            lock (_db)
            {
                using (SqliteCommand cmd = _db.CreateCommand())
                {
                    cmd.CommandText = sql;
                    foreach (var p in parameters ?? new Dictionary<string, object>())
                        cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
                    using (SqliteDataReader rd = cmd.ExecuteReader())
                    {
                        if (rd.FieldCount > 0)
                        {
                            result.Columns = Enumerable.Range(0, rd.FieldCount).Select(rd.GetName).ToArray();
                            result.Types = Enumerable.Range(0, rd.FieldCount).Select(i => TypeName(rd.GetDataTypeName(i))).ToArray();
                            while (rd.Read())
                            {
                                var row = new object[rd.FieldCount];
                                rd.GetValues(row);
                                result.Rows.Add(row);
                            }
                            result.Count = result.Rows.Count;
                        }
                        else
                            result.Count = rd.RecordsAffected;
                    }
                }
            }
            Match dml = Regex.Match(sql, @"^(insert\s+into|update|delete\s+from)\s+\[?(\w+)", Options);
            result.IsDml = dml.Success;
            lock (_notifyLock)
            {
                if (notification != null && result.Columns != null)
                    foreach (Match table in Regex.Matches(sql, @"\b(?:from|join)\s+\[?(\w+)", Options))
                        _subscriptions.Add(new[] { table.Groups[1].Value, notification[0], notification[1] });
                if (dml.Success && result.Count > 0)
                    Notify(dml.Groups[2].Value, dml.Groups[1].Value.Split(' ')[0].ToLowerInvariant());
            }
            return result;
        }

        private static string TypeName(string declared)
        {
            declared = declared.ToLowerInvariant();
            if (declared == "bigint" || declared == "bit" || declared == "datetime" || declared == "float")
                return declared;
            if (declared.Contains("int"))
                return "int";
            return declared == "real" ? "float" : "nvarchar";
        }

        /// <summary>A change to a table fires each subscription on it once.</summary>
        private void Notify(string table, string info)
        {
            foreach (string[] fired in _subscriptions.Where(s => s[0].Equals(table, StringComparison.OrdinalIgnoreCase)).ToList())
            {
                if (_subscriptions.RemoveAll(s => s[1] == fired[1]) == 0)
                    continue;
                Queue(fired[2]).Enqueue("<qn:QueryNotification xmlns:qn=\"http://schemas.microsoft.com/SQL/Notifications/QueryNotification\" id=\"1\" type=\"change\" source=\"data\" info=\""
                    + info + "\" database_id=\"1\"><qn:Message>" + SecurityElement.Escape(fired[1]) + "</qn:Message></qn:QueryNotification>");
            }
            Monitor.PulseAll(_notifyLock);
        }

        private Queue<string> Queue(string service)
        {
            Queue<string> queue;
            if (!_messages.TryGetValue(service, out queue))
                _messages[service] = queue = new Queue<string>();
            return queue;
        }

        private Result Receive(string service, int timeout, Session session)
        {
            var result = new Result
            {
                Columns = new[] { "message_type_name", "conversation_handle", "message_body" },
                Types = new[] { "nvarchar", "uniqueidentifier", "xml" }
            };
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeout);
            lock (_notifyLock)
            {
                Queue<string> queue = Queue(service);
                while (queue.Count == 0 && DateTime.UtcNow < deadline)
                {
                    if (session != null && session.HasIncoming)
                        return new Result { Attention = true };
                    Monitor.Wait(_notifyLock, 200);
                }
                if (queue.Count > 0)
                    result.Rows.Add(new object[] { "http://schemas.microsoft.com/SQL/Notifications/QueryNotification", Guid.NewGuid(), queue.Dequeue() });
            }
            result.Count = result.Rows.Count;
            return result;
        }
    }
}
