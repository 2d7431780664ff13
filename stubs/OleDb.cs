// Stand-in for Access (Microsoft.ACE.OLEDB.12.0, Data.mdb) and System.Data.OleDb, which Mono does not implement.
// Only what DBConnection calls, handed on to SQLite through Mono.Data.Sqlite; the Data Source is the SQLite file.
// It does what Access does with DBConnection's SQL: '?' markers bound in order, #...# date literals, and dates
// written into the SQL text in the current culture, kept as yyyy-MM-dd HH:mm:ss so that they read back as DateTime.
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb {
  public class OleDbConnection {
    internal SqliteConnection Conn;

    public OleDbConnection(string sConn) {
      var csb = new DbConnectionStringBuilder { ConnectionString = sConn };
      Conn = new SqliteConnection("Data Source=" + csb["Data Source"]);
    }

    public void Open() {
      Conn.Open();
    }
  }

  public class OleDbParameterCollection {
    internal SqliteCommand Cmd;

    // Mono.Data.Sqlite binds '?' only as unnamed parameters, in the order they are added
    public void AddWithValue(string sName, object value) {
      Cmd.Parameters.Add(new SqliteParameter { Value = value });
    }
  }

  public class OleDbCommand {
    internal SqliteCommand Cmd;
    public OleDbParameterCollection Parameters;

    public OleDbCommand(string sSql, OleDbConnection conn) {
      sSql = Regex.Replace(sSql, "[#']([^#']*)[#']", m => {
        DateTime dt;
        if (DateTime.TryParse(m.Groups[1].Value, CultureInfo.CurrentCulture, DateTimeStyles.None, out dt)) {
          return "'" + dt.ToString("yyyy-MM-dd HH:mm:ss") + "'";
        }
        return m.Value;
      });
      Cmd = new SqliteCommand(sSql, conn.Conn);
      Parameters = new OleDbParameterCollection { Cmd = Cmd };
    }

    public object ExecuteScalar() {
      return Cmd.ExecuteScalar();
    }

    public int ExecuteNonQuery() {
      return Cmd.ExecuteNonQuery();
    }
  }

  public class OleDbDataAdapter {
    public OleDbCommand SelectCommand;

    public OleDbDataAdapter(string sSql, OleDbConnection conn) {
      SelectCommand = new OleDbCommand(sSql, conn);
    }

    public int Fill(DataSet ds) {
      return new SqliteDataAdapter(SelectCommand.Cmd).Fill(ds);
    }
  }
}
