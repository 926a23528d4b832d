/*
 * Wraps a single MySQL connection, held in the public conn field, and gives synchronous methods
 * that insert, update and query schemes, devices, metrics, journal records, barcodes, dev rows,
 * operators, action log rows in main, and statistics. Connect must run first to create and open
 * conn. Most methods then build a MySqlCommand on that shared connection and either return true
 * only when exactly one row is affected, or map the first row read into a result.
 * setEmulateConnection turns on a mode where most methods return a fixed value without touching
 * the database. The operator id in userInfo is stamped onto every addToMain row, and StatisticSave
 * uses StatisticGet to pick between inserting and updating today's stat row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;

using MySql.Data.MySqlClient;

namespace DBHelper
{
  /// <summary>
  /// Each instance owns one connection and one UserInfo, and every member works on those two
  /// objects. The class holds no locks, so callers must not run two commands on it at the same
  /// moment.
  /// </summary>
  public class DBHelper
  {

#pragma warning disable CA1707 // Идентификаторы не должны содержать символы подчеркивания
    /// <summary>
    /// These are public, static and not readonly, so a reassignment by any caller changes the label
    /// for every instance.
    /// </summary>
    public static string OK_STR =   "УСПЕШНО";
    public static string ERR_STR =  "ОТКАЗ";
#pragma warning restore CA1707 // Идентификаторы не должны содержать символы подчеркивания

    /// <summary>
    /// Device type id written by addDevice and added to every lookup of dev by Serial, so the same
    /// serial under another type is never matched.
    /// </summary>
    const int ID_DEVTYPE_LYUTIK = 10;

    /// <summary>
    /// Null until Connect runs. Connect assigns a new object on every call. Methods that
    /// dereference it without a null check throw if Connect was never called, which includes
    /// emulation mode, where Connect returns before creating it.
    /// </summary>
    public MySqlConnection conn = null;
    /// <summary>
    /// Exposed through User. addToMain reads its ID_OPER, and turning on emulation writes a
    /// placeholder name into it.
    /// </summary>
    private UserInfo userInfo = new UserInfo();

    public UserInfo User
    {
      get { return userInfo; }
    }
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// When true, most public methods return early with a fixed result. The ones with no such check
    /// still run SQL on conn.
    /// </summary>
    private bool isEmulate = false;

    /// <summary>
    /// Turning emulation on overwrites the user's display name. Turning it off leaves whatever name
    /// is already there.
    /// </summary>
    public void setEmulateConnection(bool val)
    {
      isEmulate = val;

      if (isEmulate)
      {
        userInfo.SurnameAndName = "User Name";
      }
    }

    /// <summary>
    /// Returns true in emulation without building a connection. Otherwise it reports only whether
    /// Open succeeded. The exception detail is discarded, so a caller cannot tell a wrong password
    /// from an unreachable host.
    /// </summary>
    public bool Connect(string host, int port, string database, string login, string password)
    {
      if (this.isEmulate)
        return true;

      // Each value is concatenated straight into the connection string, so a value that contains
      // ';' adds or changes keywords in it.
      string connStr = "Server=" + host + ";Database=" + database
        + ";port=" + port
        + ";User Id=" + login + ";password=" + password+";";

      conn = new MySqlConnection(connStr);
      try
      {
        conn.Open();
      }
#pragma warning disable CS0168 // Переменная "ex" объявлена, но ни разу не использована.
      catch (Exception ex)
#pragma warning restore CS0168 // Переменная "ex" объявлена, но ни разу не использована.
      {
        // Disconnect closes and disposes the failed connection but leaves conn pointing at it.
        // IsConnect then reports false because of its state, not because the field is null.
        Disconnect();
        return false;
      }

      return true;
    }

    /// <summary>
    /// The row is located by Guid and only Name changes. The method returns true only when the
    /// server reports exactly one affected row, so an unknown Guid gives false. A server error
    /// propagates as an exception.
    /// </summary>
    public bool updateScheme(Guid guid, string name)
    {
      if (this.isEmulate)
        return true;

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;

      // A closed connection is not reopened here. The method fails quietly, unlike FindScheme and
      // FindMetric, which call Open themselves.
      if (conn.State != ConnectionState.Open)
        return false;

      cmd.CommandText = "update schemes set Name=@Name where Guid=@guid";
      cmd.Parameters.Add("@Guid", MySqlDbType.Guid).Value = guid;
      cmd.Parameters.Add("@Name", MySqlDbType.String).Value = name;

      int result = cmd.ExecuteNonQuery();

      return result == 1;
    }

    /// <summary>
    /// Unlike updateScheme, this inserts a new row. A server rejection, such as a duplicate key if
    /// the schema has one, surfaces as an exception, not as false.
    /// </summary>
    public bool addScheme(Guid guid, string name)
    {
      if (this.isEmulate)
        return true;

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;

      if (conn.State != ConnectionState.Open)
        return false;

      cmd.CommandText = "INSERT INTO schemes(Guid, Name) VALUES(@Guid, @Name);";
      cmd.Parameters.Add("@Guid", MySqlDbType.Guid).Value = guid;
      cmd.Parameters.Add("@Name", MySqlDbType.String).Value = name;

      int result = cmd.ExecuteNonQuery();

      return result == 1;
    }

    public bool addDevice(Guid guid, string name, string comment, Guid guidScheme)
    {
      if (this.isEmulate)
        return true;

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;

      if (conn.State != ConnectionState.Open)
        return false;

      // The scheme's numeric Id is resolved on the server by subquery. If no scheme has that Guid,
      // the subquery yields NULL for schemeId instead of an error from this code.
      if(guidScheme != Guid.Empty)
        cmd.CommandText = "INSERT INTO devices(Guid, Name, Comment, schemeId) VALUES(@Guid, @Name, @Comment, (select Id from schemes where schemes.Guid = @guideScheme));";
      else
        cmd.CommandText = "INSERT INTO devices(Guid, Name, Comment) VALUES(@Guid, @Name, @Comment);";

      cmd.Parameters.Add("@Guid", MySqlDbType.Guid).Value = guid;
      cmd.Parameters.Add("@Name", MySqlDbType.String).Value = name;
      cmd.Parameters.Add("@Comment", MySqlDbType.String).Value = comment;
      if (guidScheme != Guid.Empty)
        cmd.Parameters.Add("@guideScheme", MySqlDbType.Guid).Value = guidScheme;

      int result = cmd.ExecuteNonQuery();

      return result == 1;
    }

    /// <summary>
    /// DevRef is resolved from the device Guid by subquery. An unknown guiddev gives NULL there,
    /// and whether the insert then succeeds depends on the column definition.
    /// </summary>
    public bool addMetric(Guid guid, string name, string units, Guid guiddev, string comment)
    {
      if (this.isEmulate)
        return true;

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;

      if (conn.State != ConnectionState.Open)
        return false;


      cmd.CommandText = "INSERT INTO metrics(Guid, Name,Units, DevRef, Comment) VALUES(@Guid, @Name, @Units, (select Id from devices where devices.guid = @GuidDev), @Comment);";
      cmd.Parameters.Add("@Guid", MySqlDbType.Guid).Value = guid;
      cmd.Parameters.Add("@Name", MySqlDbType.String).Value = name;
      cmd.Parameters.Add("@Units", MySqlDbType.String).Value = units;
      cmd.Parameters.Add("@GuidDev", MySqlDbType.Guid).Value = guiddev;
      cmd.Parameters.Add("@Comment", MySqlDbType.String).Value = comment;

      int result = cmd.ExecuteNonQuery();

      return result == 1;
    }

    /// <summary>
    /// Inner join through WHERE: metrics whose device is missing or has no scheme are left out. The
    /// connection is closed afterwards by Fill only if it was not open before the call.
    /// </summary>
    public DataSet getMetricList()
    {
      DataSet ds = new DataSet();
      // The m, d and s alias prefixes keep the three tables' columns apart in the result table.
      // metrics.Id is returned twice, as Id and as mId.
      MySqlDataAdapter adapter = new MySqlDataAdapter("SELECT metrics.Id, metrics.Guid as mGuid, metrics.Comment as mComment, metrics.Id as mId, metrics.Units as mUnits, metrics.DevRef mDevRef, metrics.Name as mName," +
        "devices.Id as dId,devices.Guid as dGuid,devices.Name as dName, devices.Comment as dComment, devices.schemeId as dSchemeRef," +
        "schemes.Name as sName,schemes.Guid as sGuid,schemes.Id as sId FROM metrics, devices, schemes where devices.Id = metrics.DevRef and devices.schemeId = schemes.Id ", conn);
      adapter.Fill(ds);

      return ds;
    }


    /// <summary>
    /// Both bounds are exclusive. With start=100 and end=200, rows with TimeStamp 101 to 199 are
    /// returned, newest Id first. Names come from correlated subqueries, so a journal row with a
    /// missing device or metric still appears, with a NULL name, unlike the join in getMetricList.
    /// </summary>
    public DataSet getJournal(long start, long end)
    {
      DataSet ds = new DataSet();
      MySqlDataAdapter adapter = new MySqlDataAdapter("SELECT "
                + "MetricRef as mId, "
                + "Id,"
                + "DevRef, "
                + "(select Name from devices where devices.Id = DevRef) as dName,"
                + "(select Name from schemes where schemes.Id = (select schemeId from devices where devices.Id = DevRef))  as sName, "
                + "(select Name from metrics where metrics.Id = MetricRef) as mName, "
                + "DataValue as mValue, "
                + "`TimeStamp`, "
                + "Id, "
                + "Reason "
                + " FROM journal where (journal.TimeStamp > "
                + start.ToString() + " and journal.TimeStamp < " + end.ToString() + ") " +
                " order by Id DESC ", conn);
      
      // Fill closes the connection afterwards only if it was not open before, the same as in getMetricList.
      adapter.Fill(ds);

      return ds;
    }

    /// <summary>
    /// Returns every journal row with no filter.
    /// </summary>
    public DataTable getJournalTable()
    {
      DataSet ds = new DataSet();
      MySqlDataAdapter Adapter = new MySqlDataAdapter("SELECT  * FROM journal", conn);
      DataTable dt = new DataTable();
      Adapter.Fill(dt);
      // Closes the shared connection after the fill. Later methods that only check for an Open
      // state, such as the add methods and FindDevice, then return false until something reopens
      // conn.
      conn.Close();

      return dt;
    }


    /// <summary>
    /// The value is rounded to three decimals before anything else. For example, 2.71828 becomes
    /// 2.718.
    /// </summary>
    public bool addRecord(Guid guidDev, Guid guidAOS, string name, double DataValue, long Timestamp, byte Reason)
    {

      // Convert.ToDecimal throws for NaN, infinities and magnitudes outside the decimal range, and
      // those inputs return false. This check runs before the emulation test, so such values fail
      // even in emulation.
      decimal value = 0;
      try {
         value = Math.Round(Convert.ToDecimal(DataValue), 3);
      }
      catch {
        return false;
      }


      if (this.isEmulate)
        return true;

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;

      if (conn.State != ConnectionState.Open)
        return false;


      // Both Guids are written into the SQL as text in their default hyphenated form, and the
      // server turns them into row ids. An unknown Guid makes the subquery yield NULL.
      cmd.CommandText = "INSERT INTO journal(DevRef, MetricRef, DataValue, Timestamp, id, Reason) VALUES(" +
                        "(SELECT Id FROM devices WHERE Guid=\"" + guidDev.ToString() + "\"), (SELECT Id FROM metrics WHERE Guid=\"" + guidAOS.ToString()  + "\"), @DataValue, @Timestamp, @Id, @Reason);";
      cmd.Parameters.Add("@DataValue", MySqlDbType.Decimal).Value = value;
      cmd.Parameters.Add("@Timestamp", MySqlDbType.Int64).Value = Timestamp;
      // 0 is sent for id. If id is an AUTO_INCREMENT column, MySQL assigns the next value, unless
      // NO_AUTO_VALUE_ON_ZERO mode is set.
      cmd.Parameters.Add("@Id", MySqlDbType.Int64).Value = 0;
      cmd.Parameters.Add("@Reason", MySqlDbType.Byte).Value = Reason;

      int result = cmd.ExecuteNonQuery();

      return result == 1;
    }

    /// <summary>
    /// Returns true when a metric with this Guid exists, and first pushes the given name, units and
    /// comment to it when any of them differ. Not found, emulation and any exception all return
    /// false. Callers therefore cannot tell a missing metric from a failed query.
    /// </summary>
    public bool FindMetric(Guid guid, string name, string units, Guid guiddev, string comment)
    {
      if (this.isEmulate)
        return false;

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "SELECT Id, Name, Comment, Units, Guid FROM metrics WHERE Guid=\"" + guid.ToString() + "\";";

      try
      {
        // The connection is opened on demand here, so this method works after getJournalTable has
        // closed it.
        if (conn.State != ConnectionState.Open)
          conn.Open();

        using (DbDataReader reader = cmd.ExecuteReader())
        {
          if (reader.HasRows)
          {
            if (reader.Read())
            {
              String sName = reader["Name"] as String;
              String sComment = reader["Comment"] as String;
              String sUnits = reader["Units"] as String;
              Guid sGuid = reader["Guid"] != DBNull.Value ? (Guid)reader["Guid"] : Guid.Empty;

              bool change = false;
              if (sName != name || sComment != comment || sUnits != units || sGuid != guid)
                change = true;

              // The reader must be closed before UpdateMetric runs. A MySQL connection allows only
              // one open reader, so a second command on the same connection would fail while this
              // one is still open.
              reader.Close();

              if (change)
                this.UpdateMetric(guid, name, units, guiddev, comment);

              return true;
            }
          }
        }
      }
#pragma warning disable CS0168 // Переменная "ex" объявлена, но ни разу не использована.
      catch(Exception ex) { }
#pragma warning restore CS0168 // Переменная "ex" объявлена, но ни разу не использована.

      return false;
    }

    /// <summary>
    /// Matches and sets Guid with the same parameter, so the Guid never changes. Only Name, Units
    /// and Comment are rewritten. The guiddev argument is not used in the statement. Errors are
    /// printed to the console and rethrown, and FindMetric's catch turns them into false.
    /// </summary>
    private void UpdateMetric(Guid guid, string name, string units, Guid guiddev, string comment)
    {
      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText =
        @"UPDATE metrics 
                              SET Name = @name, 
                                  Units = @units, 
                                  Guid = @guid, 
                                  Comment = @comment 
                              WHERE Guid = @guid";

      cmd.Parameters.AddWithValue("@name", name);
      cmd.Parameters.AddWithValue("@units", units);
      cmd.Parameters.AddWithValue("@comment", comment);
      cmd.Parameters.AddWithValue("@guid", guid);

      try
      {
        cmd.ExecuteNonQuery();
      }
      catch(Exception ex)
      {
        Console.WriteLine("Error updating metric: " + ex.Message);
        throw;
      }
    }

    /// <summary>
    /// Matches only when both the Guid and the exact Name exist on one row. A null name is compared
    /// as an empty string.
    /// </summary>
    public bool FindScheme(Guid guid, string _name)
    {
      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "SELECT Id FROM schemes WHERE Guid=\"" + guid.ToString() + "\" and Name=@Name;";
      cmd.Parameters.Add("@Name", MySqlDbType.String).Value = _name ?? "";

      if (conn.State != ConnectionState.Open)
      {
        // A failed open returns false. Errors raised later by ExecuteReader are not caught and
        // reach the caller.
        try
        {
          conn.Open();
        }
#pragma warning disable CS0168 // Переменная "ex" объявлена, но ни разу не использована.
        catch (Exception ex)
#pragma warning restore CS0168 // Переменная "ex" объявлена, но ни разу не использована.
        {
          return false;
        }
      }

      using (DbDataReader reader = cmd.ExecuteReader())
      {
        if (reader.HasRows)
        {
          if (reader.Read())
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Same lookup as the overload above, but with no condition on Name.
    /// </summary>
    public bool FindScheme(Guid guid)
    {
      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "SELECT Id FROM schemes WHERE Guid=\"" + guid.ToString() + "\";";

      if (conn.State != ConnectionState.Open)
      {
        try
        {
          conn.Open();
        }
#pragma warning disable CS0168 // Переменная "ex" объявлена, но ни разу не использована.
        catch (Exception ex)
#pragma warning restore CS0168 // Переменная "ex" объявлена, но ни разу не использована.
        {
          return false;
        }
      }

      using (DbDataReader reader = cmd.ExecuteReader())
      {
        if (reader.HasRows)
        {
          if (reader.Read())
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Queries the devices table used by addDevice(Guid, ...), not the dev table used by the
    /// serial-number methods. Unlike FindScheme, it does not reopen a closed connection and returns
    /// false instead.
    /// </summary>
    public bool FindDevice(Guid guid)
    {
      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "SELECT Id FROM devices WHERE Guid=\"" + guid.ToString() + "\";";

      if (conn.State != ConnectionState.Open)
        return false;

      using (DbDataReader reader = cmd.ExecuteReader())
      {
        if (reader.HasRows)
        {
          if (reader.Read())
          {
            return true;
          }
        }
      }
      return false;
    }



    /// <summary>
    /// False both before any Connect and after a failed or closed connection.
    /// </summary>
    public bool IsConnect() 
    {
      if (conn == null)
        return false;

      return conn.State == System.Data.ConnectionState.Open; 
    }

    /// <summary>
    /// Leaves conn set to the disposed object. Calling it before Connect, or in emulation, does
    /// nothing.
    /// </summary>
    public void Disconnect()
    {
      if (conn != null)
      {
        conn.Close();
        conn.Dispose();
      }
    }

    /// <summary>
    /// Fills the passed object, not the userInfo field, from the oper row whose Login matches. A
    /// null Login is searched as an empty string. It returns false when no row matches. A NULL
    /// Surname, Name, ID_OPER or ID_Dep makes the typed getters throw.
    /// </summary>
    private bool fillUserInfo(UserInfo userInfo)
    {
      if (this.isEmulate)
        return true;

      bool result = false;

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "SELECT ID_OPER, Surname, Name, ID_Dep FROM oper WHERE Login=@Login;";
      cmd.Parameters.Add("@Login", MySqlDbType.String).Value = userInfo.Login ?? "";
      using (DbDataReader reader = cmd.ExecuteReader())
      {
        if (reader.HasRows)
        {
          if (reader.Read())
          {
            userInfo.SurnameAndName = reader.GetString(reader.GetOrdinal("Surname")) + " " +
                reader.GetString(reader.GetOrdinal("Name"));
            userInfo.ID_OPER = reader.GetInt32(reader.GetOrdinal("ID_OPER"));
            userInfo.ID_DEP = reader.GetInt32(reader.GetOrdinal("ID_Dep"));

            result = true;
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Returns null both in emulation and when no oper row has this id. Login, Surname, Name and
    /// ID_Dep must be non-NULL, or the typed getters throw.
    /// </summary>
    public UserInfo GetUserInfoById(int id_oper)
    {
      if (this.isEmulate)
        return null;

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "SELECT * FROM oper WHERE ID_OPER=" + id_oper.ToString() + ";";
      UserInfo userInfo = null;

      using (DbDataReader reader = cmd.ExecuteReader())
      {
        if (reader.HasRows)
        {
          if (reader.Read())
          {
            userInfo = new UserInfo();
            userInfo.ID_OPER = id_oper;
            userInfo.Login = reader.GetString(reader.GetOrdinal("Login"));
            userInfo.SurnameAndName = reader.GetString(reader.GetOrdinal("Surname")) + " " +
                  reader.GetString(reader.GetOrdinal("Name"));
            userInfo.ID_DEP = reader.GetInt32(reader.GetOrdinal("ID_Dep"));
          }
        }
      }
      return userInfo;
    }

    /// <summary>
    /// In emulation, the local machine clock stands in for the server clock. When utc is false, the
    /// result is the server's local time as NOW() reports it, with no time zone attached.
    /// </summary>
    public DateTime getServerDateTime(bool utc)
    {
      if (this.isEmulate)
      {
        if (utc)
          return DateTime.UtcNow;
        else
          return DateTime.Now;
      }

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      if (utc)
        cmd.CommandText = "SELECT UTC_TIMESTAMP() FROM DUAL;";
      else
        cmd.CommandText = "SELECT NOW() FROM DUAL;";

      // Stays at tick 0 (DateTime.MinValue) only if the query returns no row.
      DateTime dt = new DateTime(0);
      using (DbDataReader reader = cmd.ExecuteReader())
      {
        if (reader.HasRows)
        {
          if (reader.Read())
          {
            dt = reader.GetDateTime(0);
          }
        }
      }

      return dt;
    }

    /// <summary>
    /// Finds the smallest free serial just above an existing one. Only existing serials above 10 of
    /// this device type count. For example, with serials 11, 12 and 14, the candidates are 12
    /// (taken), 13 and 15, so the result is 13.
    /// </summary>
    public uint getFreeSerialNum()
    {
      // 0 doubles as the emulation result and the answer when no candidate exists, for instance
      // when no serial above 10 is stored yet.
      if (this.isEmulate)
        return 0;

      uint newSerialNum = 0;
      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "SELECT (Serial + 1) as NewSerial FROM dev WHERE ID_DEVTYPE=" + ID_DEVTYPE_LYUTIK.ToString() +
          " AND (Serial + 1) not in (SELECT Serial FROM dev WHERE ID_DEVTYPE=" + ID_DEVTYPE_LYUTIK.ToString() + ") AND (serial>10) Order by NewSerial limit 1;";

      using (DbDataReader reader = cmd.ExecuteReader())
      {
        if (reader.HasRows)
        {
          if (reader.Read())
          {
            if (!reader.IsDBNull(0))
            {
              // The 64-bit value is cast to uint without a range check.
              newSerialNum = (uint)reader.GetInt64(0);
            }
          }
        }
      }
      return newSerialNum;
    }

    /// <summary>
    /// Returns the blob of the row with the greatest Version for the chosen file type, and writes
    /// that row's Version and DateTime into the ref arguments. With no row, it returns null and
    /// leaves both ref arguments untouched. Any fileType other than the two tested names maps to
    /// "LYUTIK".
    /// </summary>
    public byte[] getFile(FileType fileType, ref string fileVersion, ref DateTime fileDate)
    {
      if (this.isEmulate)
      {
        return null;
      }

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      string fileTypeStr = "LYUTIK";
      if (fileType == FileType.LYUTIK_BOOTLOADER)
        fileTypeStr = "LYUTIK_BOOTLOADER";
      else if (fileType == FileType.LYUTIK_CONFIG)
        fileTypeStr = "LYUTIK_CONFIG";

      // ORDER BY Version follows the column's type. If Version is text, "9" sorts above "10".
      cmd.CommandText = "SELECT DateTime, File, Version FROM files WHERE FileType=\"" + fileTypeStr + "\" ORDER BY Version DESC LIMIT 1;";
      byte[] objArray = null;
      using (DbDataReader reader = cmd.ExecuteReader())
      {
        const int CHUNK_SIZE = 512 * 1024;
        byte[] buffer = new byte[CHUNK_SIZE];
        long bytesRead = 0;

        if (reader.HasRows)
        {
          if (reader.Read())
          {
            fileVersion = reader.GetString(reader.GetOrdinal("Version"));
            fileDate = reader.GetDateTime(reader.GetOrdinal("DateTime"));
            // A single GetBytes call copies at most CHUNK_SIZE (524288) bytes. The returned array
            // is sized to the count actually copied, so a smaller file gives a smaller array and
            // nothing beyond CHUNK_SIZE is read.
            bytesRead = reader.GetBytes(reader.GetOrdinal("File"), 0, buffer, 0, CHUNK_SIZE);
            objArray = new byte[bytesRead];
            Array.Copy(buffer, objArray, objArray.Length);
          }
        }
      }

      return objArray;
    }

    /// <summary>
    /// The result of getBarcodeState. NOT_FOUND also covers barcodes whose rows all name an
    /// unrecognised relation table.
    /// </summary>
    public enum BAR_CODE_STATE
    {
      NOT_FOUND = 0,
      FREE = 1,
      DEVICE = 2
    }

    /// <summary>
    /// Scans every barcode row with this value. A row with "dev" in relationtable and a non-NULL
    /// relationid returns DEVICE at once. A row with either column NULL, or with an empty
    /// relationtable, sets FREE. Rows naming any other table change nothing. So a single row
    /// ("other", 3) gives NOT_FOUND, while (NULL, NULL) gives FREE.
    /// </summary>
    public BAR_CODE_STATE getBarcodeState(string barCode)
    {
      if (this.isEmulate)
        return BAR_CODE_STATE.FREE;

      BAR_CODE_STATE result = BAR_CODE_STATE.NOT_FOUND;
      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "SELECT * FROM barcodes WHERE codevalue=@codevalue;";
      cmd.Parameters.Add("@codevalue", MySqlDbType.String).Value = barCode ?? "";
      using (DbDataReader reader = cmd.ExecuteReader())
      {
        // The ordinals are taken before HasRows is checked, so the result must contain these
        // columns even when no row matches.
        int columnIndex_relation_table = reader.GetOrdinal("relationtable");
        int columnIndex_relation_id = reader.GetOrdinal("relationid");

        if (reader.HasRows)
        {
          while (reader.Read())
          {
            if(!(reader.IsDBNull(columnIndex_relation_table)) && !(reader.IsDBNull(columnIndex_relation_id)))
            { 
              if (reader.GetString(columnIndex_relation_table) == "dev")
              {
                result = BAR_CODE_STATE.DEVICE;
                break;
              }
              else if (reader.GetString(columnIndex_relation_table) == "")
                result = BAR_CODE_STATE.FREE;
            }
            else
              result = BAR_CODE_STATE.FREE;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Creates the dev row on first use, with an empty firmware version and the current time as
    /// production date. The result of that insert is ignored. The link is then written only when
    /// the barcode is unassigned, or is a dev link with no id. A barcode already linked to any
    /// device, including this one, gives false.
    /// </summary>
    public bool linkBarcodeWithDevice(string barCode, string serialNum)
    {
      if (this.isEmulate)
        return true;


      if (!isDevicePresent(serialNum))
        this.addDevice(serialNum, "", System.DateTime.Now);


      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      // relationid is resolved from the serial by subquery on the server, restricted to this
      // device type.
      cmd.CommandText = "UPDATE barcodes SET relationtable=\"dev\", relationid=(SELECT ID_DEV FROM dev WHERE ID_DEVTYPE=" + ID_DEVTYPE_LYUTIK.ToString() +
          " AND Serial=@Serial) where codevalue=@codevalue " + 
          "AND ((relationtable is Null OR relationtable=\"\") OR (relationtable=\"dev\" AND relationid is Null));";
      cmd.Parameters.Add("@Serial", MySqlDbType.String).Value = serialNum ?? "";
      cmd.Parameters.Add("@codevalue", MySqlDbType.String).Value = barCode ?? "";
      int result = cmd.ExecuteNonQuery();
      return result == 1;
    }

    /// <summary>
    /// Inherits getDeviceInfo's behaviour, so it is false in emulation and throws where
    /// getDeviceInfo throws.
    /// </summary>
    public bool isDevicePresent(string serialNum)
    {
      if (getDeviceInfo(serialNum) != null)
        return true;
      else
        return false;
    }

    /// <summary>
    /// Returns "" in emulation but null when nothing is linked, so callers should test for both.
    /// MySQL raises an error if the barcode value matches more than one dev-linked row, because the
    /// subquery must return at most one row.
    /// </summary>
    public string getSerialByBarcode(string barCode)
    {
      if (this.isEmulate)
        return "";

      string result = null;
      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "SELECT Serial FROM dev WHERE ID_DEV=(SELECT relationid FROM barcodes WHERE codevalue =@codevalue" +
        " AND relationtable=\"dev\")";
      cmd.Parameters.Add("@codevalue", MySqlDbType.String).Value = barCode ?? "";
      using (DbDataReader reader = cmd.ExecuteReader())
      {
        if (reader.HasRows)
        {
          if (reader.Read())
          {
            result = reader.GetString(reader.GetOrdinal("Serial"));
          }
        }
      }
      return result;
    }

    /// <summary>
    /// When several barcodes point at the same device, the one with the highest id wins. The result
    /// is null when none exists and "" in emulation.
    /// </summary>
    public string getBarcodeBySerial(string serialNum)
    {
      if (this.isEmulate)
        return "";

      string result = null;
      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "SELECT * FROM barcodes WHERE relationtable=\"dev\" and relationid=" +
          "(SELECT ID_DEV FROM dev WHERE ID_DEVTYPE=" + ID_DEVTYPE_LYUTIK.ToString() + " and Serial=@Serial) order by id DESC;";
      cmd.Parameters.Add("@Serial", MySqlDbType.String).Value = serialNum ?? "";
      using (DbDataReader reader = cmd.ExecuteReader())
      {
        if (reader.HasRows)
        {
          if (reader.Read())
          {
            result = reader.GetString(reader.GetOrdinal("codevalue"));
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Maps only the first dev row of this type with the given serial. It returns null when there
    /// is none. A NULL ROM or Date makes the typed getter throw.
    /// </summary>
    public DeviceInfo getDeviceInfo(string serialNum)
    {
      if (this.isEmulate)
        return null;

      DeviceInfo devInfo = null;
      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "SELECT * FROM dev WHERE Serial=@Serial and ID_DEVTYPE=" + ID_DEVTYPE_LYUTIK.ToString() + ";";
      cmd.Parameters.Add("@Serial", MySqlDbType.String).Value = serialNum ?? "";
      using (DbDataReader reader = cmd.ExecuteReader())
      {
        if (reader.HasRows)
        {
          if (reader.Read())
          {
            devInfo = new DeviceInfo();
            devInfo.Id = reader.GetInt32(reader.GetOrdinal("ID_DEV"));
            devInfo.SoftwareVersion = reader.GetString(reader.GetOrdinal("ROM"));
            devInfo.ProductionDate = reader.GetDateTime(reader.GetOrdinal("Date"));
          }
        }
      }

      return devInfo;
    }

    /// <summary>
    /// Overload for the dev table, distinct from addDevice(Guid, ...), which writes to devices.
    /// ROMDate is stamped with the local time of the call, and Info is always the fixed text
    /// "Lyutik".
    /// </summary>
    public bool addDevice(string serialNum, string firmwareVersion, DateTime productDateTime)
    {
      if (this.isEmulate)
        return true;

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "INSERT INTO dev(ID_DEVTYPE, Serial, ROM, ROMDate, Date, Info) VALUES(@ID_DEVTYPE, @Serial, @ROM, @ROMDate, @Date, @Info);";
      cmd.Parameters.Add("@ID_DEVTYPE", MySqlDbType.Int32).Value = ID_DEVTYPE_LYUTIK;
      cmd.Parameters.Add("@Serial", MySqlDbType.String).Value = serialNum;
      cmd.Parameters.Add("@ROM", MySqlDbType.String).Value = firmwareVersion;
      cmd.Parameters.Add("@ROMDate", MySqlDbType.DateTime).Value = System.DateTime.Now;
      cmd.Parameters.Add("@Date", MySqlDbType.DateTime).Value = productDateTime;
      cmd.Parameters.Add("@Info", MySqlDbType.String).Value = "Lyutik";
      int result = cmd.ExecuteNonQuery();
      return result == 1;
    }

    /// <summary>
    /// Changes only ROM and ROMDate. It returns false both when no row has this serial and type and
    /// when several do.
    /// </summary>
    public bool updateDevice(string serialNum, string firmwareVersion, DateTime firmwareDateTime)
    {
      if (this.isEmulate)
        return true;

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "UPDATE dev SET ROM=@ROM, ROMDate=@ROMDATE where Serial=@Serial and ID_DEVTYPE=@ID_DEVTYPE;";
      cmd.Parameters.Add("@ID_DEVTYPE", MySqlDbType.Int32).Value = ID_DEVTYPE_LYUTIK;
      cmd.Parameters.Add("@Serial", MySqlDbType.String).Value = serialNum;
      cmd.Parameters.Add("@ROM", MySqlDbType.String).Value = firmwareVersion;
      cmd.Parameters.Add("@ROMDate", MySqlDbType.DateTime).Value = firmwareDateTime; 
      int result = cmd.ExecuteNonQuery();
      return result == 1;
    }

    /// <summary>
    /// Pairs each UserAction with the exact Named text that checkDb expects in table act under the
    /// same numeric ID_ACT. Adding an enum member without an entry here leaves it unchecked.
    /// </summary>
    private static
      Dictionary<UserAction, string> userActionDic = new Dictionary<UserAction, string>() {
        {UserAction.WRITE_SERIAL_NUM, "Запись серийного номера"},
        {UserAction.WRITE_BOOTLOADER, "Запись bootloader"},
        {UserAction.WRITE_FIRMWARE, "Запись прошивки"},
        {UserAction.SELF_DIAG, "Самодиагностика устройства"},
        {UserAction.ANALOG_COEFF, "Запись коэф. смещения и приведения"},
        {UserAction.BINARY_INPUT, "Дискретные входы проверены"},
        {UserAction.BINARY_OUTPUT, "Дискретные выходы проверены"},
        {UserAction.CAN, "CAN-интерфейс проверен"},
        {UserAction.RS485, "Порты RS485 проверены"},
        {UserAction.USB, "Проверка USB"},
        {UserAction.POWER_SUPPLY, "Проверка блока питания"},
        {UserAction.WD, "Проверка WD"},
        {UserAction.LED, "Светодиоды проверены"},
        {UserAction.BLINKER, "Проверка блинкеров"},
        {UserAction.KEYBOARD, "Проверка клавиатуры"},
        {UserAction.SETTING, "Настройка устройства"},
        {UserAction.FINISH, "Успешное прохождение СКП"},
		{UserAction.MEGGER, "Проверка сопротивления изоляции"}
      };

    /// <summary>
    /// param, value and comment must not be null, because their Length is read before any null
    /// handling. Each is cut to fit: a 25-character param keeps its first 20 characters, and
    /// comment keeps at most 255. The truncation happens before the emulation check.
    /// </summary>
    public bool addToMain(UserAction userAction, string serialNum, System.DateTime dateTime, string comment = "", string param = "", string value = "")
    {


      if (param.Length > 20)
        param = param.Substring(0, 20);
      if (value.Length > 20)
        value = value.Substring(0, 20);
      if (comment.Length > 255)
        comment = comment.Substring(0, 255);

      if (this.isEmulate)
        return true;

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      // The action id, the formatted date and time, and the operator id from userInfo are written
      // into the SQL text. The device is resolved on the server from serial and type. The date and
      // time go into two separate columns, which the test-result queries later rejoin.
      cmd.CommandText = "INSERT INTO main(ID_ACT, ID_DEV, Date, Time, ID_Oper, PARAM, VALUE, Comments) VALUES(" +
        ((int)userAction).ToString() + ",(SELECT ID_DEV FROM dev WHERE Serial=@Serial AND ID_DEVTYPE=" + ID_DEVTYPE_LYUTIK.ToString() + "), \"" + dateTime.ToString("yyyy-MM-dd") +
        "\", \"" + dateTime.ToString("HH:mm:ss") + "\", " + this.userInfo.ID_OPER.ToString() + ", @Param, @Value, @Comment);";
      cmd.Parameters.Add("@Serial", MySqlDbType.String).Value = serialNum ?? "";
      cmd.Parameters.Add("@Param", MySqlDbType.String).Value = param;
      cmd.Parameters.Add("@Value", MySqlDbType.String).Value = value;
      cmd.Parameters.Add("@Comment", MySqlDbType.String).Value = comment;
      int result = 0;
      try
      {
        result = cmd.ExecuteNonQuery();
      }
      catch (Exception ex)
      {
        Debug.WriteLine(ex.Message);
      }

      return result == 1;
    }

    /// <summary>
    /// Runs every check even after one fails, and returns false if any required row is missing. The
    /// checks are two file types, the device type row, and one act row per userActionDic entry with
    /// a matching id and name. It needs an open connection and does not open one.
    /// </summary>
    public bool checkDb()
    {
      if (this.isEmulate)
        return true;

      bool result = true;

      MySqlCommand cmd = new MySqlCommand();
      // One command object is reused by changing CommandText. Each reader is disposed before the
      // next ExecuteReader, because the connection allows only one open reader.
      cmd.Connection = conn;

      cmd.CommandText = "SELECT * FROM files WHERE FileType=\"LYUTIK_BOOTLOADER\";";
      using (DbDataReader reader = cmd.ExecuteReader())
      {
        if (!reader.HasRows)
          result = false;
      }

      cmd.CommandText = "SELECT * FROM files WHERE FileType=\"LYUTIK\";";
      using (DbDataReader reader = cmd.ExecuteReader())
      {
        if (!reader.HasRows)
          result = false;
      }

      cmd.CommandText = "SELECT * FROM devtype WHERE Named=\"ЛЮТИК\";";
      using (DbDataReader reader = cmd.ExecuteReader())
      {
        if (!reader.HasRows)
          result = false;
      }

      foreach (var record in DBHelper.userActionDic)
      {
        cmd.CommandText = "SELECT * FROM act WHERE Named=\"" + record.Value + "\" and ID_ACT=" + ((int)record.Key).ToString() + ";";
        using (DbDataReader reader = cmd.ExecuteReader())
        {
          if (!reader.HasRows)
            result = false;
        }
      }
      return result;
    }

    /// <summary>
    /// Returns an empty list when Connect was never called or was skipped by emulation. A closed
    /// connection is not checked, and ExecuteReader then throws.
    /// </summary>
    public List<string> GetListUserLogins()
    {
      List<string> resultList = new List<string>();
      if (conn == null)
        return resultList;

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "SELECT login FROM oper;";
      using (DbDataReader reader = cmd.ExecuteReader())
      {
        while (reader.Read())
        {
          resultList.Add(reader.GetString(reader.GetOrdinal("login")));
        }
      }
      return resultList;
    }

    public List<UserInfo> GetListUserInfo()
    {
      List<UserInfo> resultList = new List<UserInfo>();

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      // The null test runs after the command is built, which is harmless here because nothing has
      // run yet.
      if (conn == null)
        return resultList;

      cmd.CommandText = "SELECT * FROM oper;";
      using (DbDataReader reader = cmd.ExecuteReader())
      {
        while (reader.Read())
        {
          UserInfo user = new UserInfo();
          user.ID_OPER = reader.GetInt32(reader.GetOrdinal("ID_OPER"));
          user.Login = reader.GetString(reader.GetOrdinal("login"));
          user.ID_DEP = reader.GetInt32(reader.GetOrdinal("ID_Dep"));
          // A NULL Name gives just the surname with no trailing space. Surname, login, ID_OPER and
          // ID_Dep must be non-NULL.
          user.SurnameAndName = reader.GetString(reader.GetOrdinal("Surname"));
          if (!reader.IsDBNull(reader.GetOrdinal("Name")))
            user.SurnameAndName += " " + reader.GetString(reader.GetOrdinal("Name"));

          resultList.Add(user);
        }
      }
      return resultList;
    }

    /// <summary>
    /// stop_dt is the local time at insert, not a value passed by the caller. In emulation, it
    /// reports success without writing anything.
    /// </summary>
    private bool StatisticInsert(int id_oper, System.DateTime startTime, int total_seconds, int idle_seconds,
      int cnt_test, int cnt_err_test, STATISTIC_TYPE statType)
    {
      if (this.isEmulate)
        return true;

      DateTime stopTime = System.DateTime.Now;

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "INSERT INTO stat(ID_OPER, start_dt, stop_dt, s_all, s_idle, cnt_test, cnt_err_test, type) " +
          "VALUES(@ID_OPER, @start_dt, @stop_dt, @s_all, @s_idle, @cnt_test, @cnt_err_test, @type);";
      cmd.Parameters.Add("@ID_OPER", MySqlDbType.Int32).Value = id_oper;
      cmd.Parameters.Add("@start_dt", MySqlDbType.DateTime).Value = startTime;
      cmd.Parameters.Add("@stop_dt", MySqlDbType.DateTime).Value = stopTime;
      cmd.Parameters.Add("@s_all", MySqlDbType.Int32).Value = total_seconds;
      cmd.Parameters.Add("@s_idle", MySqlDbType.Int32).Value = idle_seconds;
      cmd.Parameters.Add("@cnt_test", MySqlDbType.Int32).Value = cnt_test;
      cmd.Parameters.Add("@cnt_err_test", MySqlDbType.Int32).Value = cnt_err_test;
      cmd.Parameters.Add("@type", MySqlDbType.Int32).Value = (int)statType;
      int result = cmd.ExecuteNonQuery();
      return result == 1;
    }

    /// <summary>
    /// Updates the stat rows of this operator and type whose start_dt falls on the calendar day of
    /// newDt, from 00:00:00 to 23:59:59. It sets their totals to the given values, so it expects
    /// already-accumulated numbers. It returns true only when exactly one row matches.
    /// </summary>
    private bool StatisticUpdate(int id_oper, System.DateTime newDt, int total_seconds, int idle_seconds, int cnt_test,
        int cnt_err_test, STATISTIC_TYPE statType)
    {
      if (this.isEmulate)
        return true;

      DateTime startDt = new DateTime(newDt.Year, newDt.Month, newDt.Day, 0, 0, 0);
      DateTime stopDt = new DateTime(newDt.Year, newDt.Month, newDt.Day, 23, 59, 59);

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "UPDATE stat SET stop_dt=@newDt, s_all=@s_all, s_idle=@s_idle, cnt_test=@cnt_test, cnt_err_test=@cnt_err_test " +
          "WHERE ID_OPER=@ID_OPER AND (start_dt between @startDt and @stopDt) AND type=@statType;";
      cmd.Parameters.Add("@newDt", MySqlDbType.DateTime).Value = newDt;
      cmd.Parameters.Add("@s_all", MySqlDbType.Int32).Value = total_seconds;
      cmd.Parameters.Add("@s_idle", MySqlDbType.Int32).Value = idle_seconds;
      cmd.Parameters.Add("@cnt_test", MySqlDbType.Int32).Value = cnt_test;
      cmd.Parameters.Add("@cnt_err_test", MySqlDbType.Int32).Value = cnt_err_test;
      cmd.Parameters.Add("@ID_OPER", MySqlDbType.Int32).Value = id_oper;
      cmd.Parameters.Add("@startDt", MySqlDbType.DateTime).Value = startDt;
      cmd.Parameters.Add("@stopDt", MySqlDbType.DateTime).Value = stopDt;
      cmd.Parameters.Add("@statType", MySqlDbType.Int32).Value = (int)statType;
      int result = cmd.ExecuteNonQuery();
      return result == 1;
    }

    /// <summary>
    /// Adds one session's figures to today's totals. For example, if today's rows sum to s_all 3600
    /// and total_seconds is 600, the update writes 4200. With no stat row today, it inserts a new
    /// row that starts at startTime. In emulation, StatisticGet returns null and StatisticInsert
    /// returns true.
    /// </summary>
    public bool StatisticSave(int id_oper, System.DateTime startTime, int total_seconds, int idle_seconds,
        int cnt_test, int cnt_err_test, STATISTIC_TYPE statType)
    {
      bool result;

      // "Today" is the local clock at save time, so a session saved just after midnight is counted
      // on the new day.
      DateTime actual_time = System.DateTime.Now;
      DateTime startDt = new DateTime(actual_time.Year, actual_time.Month, actual_time.Day, 0, 0, 0);
      DateTime stopDt = new DateTime(actual_time.Year, actual_time.Month, actual_time.Day, 23, 59, 59);

      UserStatistic userStat = StatisticGet(id_oper, startDt, stopDt, statType);
      if (userStat != null)
        result = StatisticUpdate(id_oper, actual_time, userStat.seconds_total + total_seconds,
            userStat.seconds_idle + idle_seconds, userStat.cnt_test + cnt_test, userStat.cnt_err_test + cnt_err_test, statType);
      else
        result = StatisticInsert(id_oper, startTime, total_seconds, idle_seconds, cnt_test, cnt_err_test, statType);
      return result;
    }
    /// <summary>
    /// Returns null in emulation or when no stat row matches the operator, type and start_dt range.
    /// Otherwise it returns the sums of those rows plus cnt_device. cnt_device counts distinct
    /// devices on which the operator logged, within the Date range, an act whose ID_ACTTYPE is 6.
    /// </summary>
    public UserStatistic StatisticGet(int id_oper, DateTime startDt, DateTime stopDt, STATISTIC_TYPE statType)
    {
      if (this.isEmulate)
        return null;

      UserStatistic userStat = null;

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText =
        "select (select count(distinct ID_DEV) from (select ID_ACT from act WHERE ID_ACTTYPE=6) t1 " +
        "inner join  (select distinct ID_ACT, ID_DEV from main WHERE ID_OPER=@id_oper" +
        " and (Date between @start_dt and @stop_dt)) t2 on t1.ID_ACT = t2.ID_ACT) as cnt_dev, " +
        "stat.id_oper as id_oper, sum(s_all) as s_all, " +
        "sum(s_idle) as s_idle, sum(cnt_test) as cnt_test, sum(cnt_err_test) as cnt_err_test " +
        "from stat where id_oper=@id_oper and type=@type and (start_dt between @start_dt and @stop_dt);";
      cmd.Parameters.Add("@id_oper", MySqlDbType.Int32).Value = id_oper;
      cmd.Parameters.Add("@type", MySqlDbType.Int32).Value = (int)statType;
      cmd.Parameters.Add("@start_dt", MySqlDbType.DateTime).Value = startDt;
      cmd.Parameters.Add("@stop_dt", MySqlDbType.DateTime).Value = stopDt;
      using (DbDataReader reader = cmd.ExecuteReader())
      {
        if (reader.HasRows)
        {
          if (reader.Read())
          {
            // The aggregate query always yields one row. When no stat rows match, SUM gives NULL,
            // so a NULL s_all means "nothing recorded" and the method returns null.
            if (!reader.IsDBNull(reader.GetOrdinal("s_all")))
            {
              userStat = new UserStatistic();
              if (!reader.IsDBNull(reader.GetOrdinal("s_all")))
                userStat.seconds_total = reader.GetInt32(reader.GetOrdinal("s_all"));
              if (!reader.IsDBNull(reader.GetOrdinal("s_idle")))
                userStat.seconds_idle = reader.GetInt32(reader.GetOrdinal("s_idle"));
              if (!reader.IsDBNull(reader.GetOrdinal("cnt_test")))
                userStat.cnt_test = reader.GetInt32(reader.GetOrdinal("cnt_test"));
              if (!reader.IsDBNull(reader.GetOrdinal("cnt_err_test")))
                userStat.cnt_err_test = reader.GetInt32(reader.GetOrdinal("cnt_err_test"));
              if (!reader.IsDBNull(reader.GetOrdinal("cnt_dev")))
                userStat.cnt_device = reader.GetInt32(reader.GetOrdinal("cnt_dev"));
            }
          }
        }
      }
      return userStat;
    }

    /// <summary>
    /// Feeds each result row to parserFunc and ignores the callback's return value. It returns true
    /// when any row matched. The window includes startDateTime but excludes stopDateTime. Rows are
    /// limited to one operator and one device, and MEGGER actions are excluded. NULL fields reach
    /// the callback as 0 or "".
    /// </summary>
    public bool GetDeviceTestResultFiltered(string deviceSerialNum, int user_id, System.DateTime startDateTime, System.DateTime stopDateTime,
                        Func<int, string, string, string, bool> parserFunc)
    {
      if (this.isEmulate)
        return true;

      bool result = false;

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      // The derived table orders by id descending, and the outer GROUP BY returns one row per
      // ID_ACT and PARAM pair. Date and Time are rejoined with TIMESTAMP so the window can compare
      // full instants.
      cmd.CommandText = "select * from " +
                        "   (select id, ID_ACT, ID_DEV, TIMESTAMP(Date,Time) as DT, ID_OPER, Comments, PARAM, VALUE from main " +
                        "    where ID_OPER=" + user_id.ToString() + " AND TIMESTAMP(Date,Time)>=@start_dt AND TIMESTAMP(Date,Time)<@stop_dt AND ID_ACT<>"  + ((int) UserAction.MEGGER).ToString() +
                        " AND ID_DEV=(SELECT ID_DEV FROM dev WHERE Serial=@Serial" +
                        " AND ID_DEVTYPE=" +ID_DEVTYPE_LYUTIK.ToString() + ") order by id desc) t group by ID_ACT,PARAM;";
      cmd.Parameters.Add("@start_dt", MySqlDbType.DateTime).Value = startDateTime;
      cmd.Parameters.Add("@stop_dt", MySqlDbType.DateTime).Value = stopDateTime;
      cmd.Parameters.Add("@Serial", MySqlDbType.String).Value = deviceSerialNum ?? "";

      using (DbDataReader reader = cmd.ExecuteReader())
      {
        result = reader.HasRows;
        while (reader.Read())
        {
          int id_act = 0;
          string comments = "";
          string param = "";
          string val = "";
          if (!reader.IsDBNull(reader.GetOrdinal("ID_ACT")))
            id_act = reader.GetInt32(reader.GetOrdinal("ID_ACT"));
          if (!reader.IsDBNull(reader.GetOrdinal("Comments")))
            comments = reader.GetString(reader.GetOrdinal("Comments"));
          if (!reader.IsDBNull(reader.GetOrdinal("PARAM")))
            param = reader.GetString(reader.GetOrdinal("PARAM"));
          if (!reader.IsDBNull(reader.GetOrdinal("VALUE")))
            val = reader.GetString(reader.GetOrdinal("VALUE"));

          parserFunc(id_act, comments, param, val);
        }
      }

      return result;
    }

    /// <summary>
    /// Same flow as GetDeviceTestResultFiltered, but only MEGGER action rows are kept.
    /// </summary>
    public bool GetDeviceTestResultFilteredIsolation(string deviceSerialNum, int user_id, System.DateTime startDateTime, System.DateTime stopDateTime,
                      Func<int, string, string, string, bool> parserFunc)
    {
      if (this.isEmulate)
        return true;

      bool result = false;

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "select * from " +
                        "   (select id, ID_ACT, ID_DEV, TIMESTAMP(Date,Time) as DT, ID_OPER, Comments, PARAM, VALUE from main " +
                        "    where ID_OPER=" + user_id.ToString() + " AND TIMESTAMP(Date,Time)>=@start_dt AND TIMESTAMP(Date,Time)<@stop_dt AND ID_ACT = " + ((int)UserAction.MEGGER).ToString() +
                        " AND ID_DEV=(SELECT ID_DEV FROM dev WHERE Serial=@Serial" +
                        " AND ID_DEVTYPE=" + ID_DEVTYPE_LYUTIK.ToString() + ") order by id desc) t group by ID_ACT,PARAM;";
      cmd.Parameters.Add("@start_dt", MySqlDbType.DateTime).Value = startDateTime;
      cmd.Parameters.Add("@stop_dt", MySqlDbType.DateTime).Value = stopDateTime;
      cmd.Parameters.Add("@Serial", MySqlDbType.String).Value = deviceSerialNum ?? "";

      using (DbDataReader reader = cmd.ExecuteReader())
      {
        result = reader.HasRows;
        while (reader.Read())
        {
          int id_act = 0;
          string comments = "";
          string param = "";
          string val = "";
          if (!reader.IsDBNull(reader.GetOrdinal("ID_ACT")))
            id_act = reader.GetInt32(reader.GetOrdinal("ID_ACT"));
          if (!reader.IsDBNull(reader.GetOrdinal("Comments")))
            comments = reader.GetString(reader.GetOrdinal("Comments"));
          if (!reader.IsDBNull(reader.GetOrdinal("PARAM")))
            param = reader.GetString(reader.GetOrdinal("PARAM"));
          if (!reader.IsDBNull(reader.GetOrdinal("VALUE")))
            val = reader.GetString(reader.GetOrdinal("VALUE"));

          parserFunc(id_act, comments, param, val);
        }
      }

      return result;
    }

    /// <summary>
    /// Has no operator or time filter. user_id receives the ID_OPER of the first row after the Date
    /// DESC, Time DESC ordering, or 0 if that is NULL. dateTime only ever moves later, so a caller
    /// wanting the latest record time should pass DateTime.MinValue. Rows are passed to parserFunc
    /// as in the filtered variant.
    /// </summary>
    public bool GetDeviceLastTestResult(string deviceSerialNum, ref int user_id, ref System.DateTime dateTime, Func<int, string, string, string, bool> parserFunc)
    {
      if (this.isEmulate)
        return true;

      bool result = false;

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "select * from " +
                        "   (select id, ID_ACT, ID_DEV, Date, Time, ID_OPER, Comments, PARAM, VALUE from main " +
                        "    where ID_ACT<>" + ((int)UserAction.MEGGER).ToString() +
                        " AND ID_DEV=(SELECT ID_DEV FROM dev WHERE Serial=@Serial" +
                        " AND ID_DEVTYPE=" + ID_DEVTYPE_LYUTIK.ToString() + ") order by id desc) t group by ID_ACT,PARAM order by Date DESC, Time DESC;";
      cmd.Parameters.Add("@Serial", MySqlDbType.String).Value = deviceSerialNum ?? "";

      using (DbDataReader reader = cmd.ExecuteReader())
      {
        result = reader.HasRows;
        Boolean isFirstRow = true;
        while (reader.Read())
        {
          if (isFirstRow)
          {
            int id_oper = 0;
            if (!reader.IsDBNull(reader.GetOrdinal("ID_OPER")))
              id_oper = reader.GetInt32(reader.GetOrdinal("ID_OPER"));
            user_id = id_oper;
            isFirstRow = false;
          }

          System.DateTime dt = new System.DateTime(0);
          if (!reader.IsDBNull(reader.GetOrdinal("Date")))
            dt = reader.GetDateTime(reader.GetOrdinal("Date"));
          if (!reader.IsDBNull(reader.GetOrdinal("Time")))
          {
            System.TimeSpan ts = new System.TimeSpan(0);
            // If the text does not parse, TryParse leaves ts at zero, so the row counts at
            // midnight of its Date.
            System.TimeSpan.TryParse(reader.GetString(reader.GetOrdinal("Time")), out ts);
            dt += ts;
          }
          // Keeps the latest timestamp seen across all rows, starting from the caller's value, not
          // from the first row.
          if (dt > dateTime)
            dateTime = dt;

          int id_act = 0;
          string comments = "";
          string param = "";
          string val = "";
          if (!reader.IsDBNull(reader.GetOrdinal("ID_ACT")))
            id_act = reader.GetInt32(reader.GetOrdinal("ID_ACT"));
          if (!reader.IsDBNull(reader.GetOrdinal("Comments")))
            comments = reader.GetString(reader.GetOrdinal("Comments"));
          if (!reader.IsDBNull(reader.GetOrdinal("PARAM")))
            param = reader.GetString(reader.GetOrdinal("PARAM"));
          if (!reader.IsDBNull(reader.GetOrdinal("VALUE")))
            val = reader.GetString(reader.GetOrdinal("VALUE"));

          parserFunc(id_act, comments, param, val);
        }
      }

      return result;
    }


    /// <summary>
    /// Turns the device's logged actions, from WRITE_SERIAL_NUM to FINISH by numeric enum value,
    /// into sessions. Each session holds the operator's id, the operator's full name and the time
    /// of its first row. The query sets no ORDER BY, so rows are grouped in the order the server
    /// returns them.
    /// </summary>
    public List<TestSession> GetDeviceTestSessions(string deviceSerialNum)
    {
      List<TestSession> result = new List<TestSession>();

      if (this.isEmulate)
        return result;

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "select * from (select id, ID_ACT, ID_DEV, Date, Time, ID_OPER from main " +
                        " where " + (int)UserAction.WRITE_SERIAL_NUM + " <= ID_ACT AND ID_ACT <= " + ((int)UserAction.FINISH).ToString() +
                        " AND ID_DEV=(SELECT ID_DEV FROM dev WHERE Serial=@Serial AND ID_DEVTYPE=" + ID_DEVTYPE_LYUTIK.ToString() + ")) t1 " +
                        " left join (select ID_OPER, Surname, Name from oper) t2 on t1.ID_OPER=t2.ID_OPER;";
      cmd.Parameters.Add("@Serial", MySqlDbType.String).Value = deviceSerialNum ?? "";
      int prevActId = 0;
      int prevActOper = -1;
      using (DbDataReader reader = cmd.ExecuteReader())
      {
        while (reader.Read())
        {
          int act = reader.GetInt32(reader.GetOrdinal("ID_ACT"));
          // ID_ACT and ID_OPER must be non-NULL, or GetInt32 throws.
          int oper = reader.GetInt32(reader.GetOrdinal("ID_OPER"));
          // A row is folded into the current session when its act is greater than the session's
          // first act and the operator is the same. prev is not updated on a skip. With rows
          // (1,5), (2,5), (3,5), (1,5), (2,7), the result is three sessions: (1,5), the second
          // (1,5), and (2,7).
          if ((act > prevActId) && (oper == prevActOper))
          {
            continue;
          }
          prevActId = act;
          prevActOper = oper;

          DateTime dt = new System.DateTime(0);
          if (!reader.IsDBNull(reader.GetOrdinal("Date")))
            dt = reader.GetDateTime(reader.GetOrdinal("Date"));
          if (!reader.IsDBNull(reader.GetOrdinal("Time")))
          {
            System.TimeSpan ts = new System.TimeSpan(0);
            System.TimeSpan.TryParse(reader.GetString(reader.GetOrdinal("Time")), out ts);
            dt += ts;
          }

          // The left join gives NULL Surname and Name when the operator row is missing, and
          // GetString then throws.
          string user_name = reader.GetString(reader.GetOrdinal("Surname")) + " " + reader.GetString(reader.GetOrdinal("Name"));
          result.Add(new TestSession(oper, user_name, dt));
        }
      }
      return result;
    }

    /// <summary>
    /// Same flow as GetDeviceTestSessions, limited to MEGGER rows.
    /// </summary>
    public List<TestSession> GetDeviceTestSessionsIsolation(string deviceSerialNum)
    {
      List<TestSession> result = new List<TestSession>();

      if (this.isEmulate)
        return result;

      MySqlCommand cmd = new MySqlCommand();
      cmd.Connection = conn;
      cmd.CommandText = "select * from (select id, ID_ACT, ID_DEV, Date, Time, ID_OPER from main " +
                        " where " + (int)UserAction.MEGGER + " = ID_ACT AND ID_DEV=(SELECT ID_DEV FROM dev WHERE Serial=@Serial AND ID_DEVTYPE=" + ID_DEVTYPE_LYUTIK.ToString() + ")) t1 " +
                        " left join (select ID_OPER, Surname, Name from oper) t2 on t1.ID_OPER=t2.ID_OPER;";
      cmd.Parameters.Add("@Serial", MySqlDbType.String).Value = deviceSerialNum ?? "";
      int prevActId = 0;
      int prevActOper = -1;
      using (DbDataReader reader = cmd.ExecuteReader())
      {
        while (reader.Read())
        {
          int act = reader.GetInt32(reader.GetOrdinal("ID_ACT"));
          int oper = reader.GetInt32(reader.GetOrdinal("ID_OPER"));
          // All rows share one ID_ACT here, so act > prevActId holds only for the first row. Every
          // MEGGER row therefore becomes its own session.
          if ((act > prevActId) && (oper == prevActOper))
          {
            continue;
          }
          prevActId = act;
          prevActOper = oper;

          DateTime dt = new System.DateTime(0);
          if (!reader.IsDBNull(reader.GetOrdinal("Date")))
            dt = reader.GetDateTime(reader.GetOrdinal("Date"));
          if (!reader.IsDBNull(reader.GetOrdinal("Time")))
          {
            System.TimeSpan ts = new System.TimeSpan(0);
            System.TimeSpan.TryParse(reader.GetString(reader.GetOrdinal("Time")), out ts);
            dt += ts;
          }

          string user_name = reader.GetString(reader.GetOrdinal("Surname")) + " " + reader.GetString(reader.GetOrdinal("Name"));
          result.Add(new TestSession(oper, user_name, dt));
        }
      }
      return result;
    }

  }
}
