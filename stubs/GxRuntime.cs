// Stand-in for the GeneXus .NET runtime (GxClasses), which no registry here serves: only the members
// that this project's procedures call, written from those callers. SQL Server is stood in for by SQLite.
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Data.NTier.ADO;
using GeneXus.Utils;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace GeneXus.Application
{
   public interface IGxContext
   {
      short Gx_err { get; set; }
      LocalUtil localUtil { get; }
      void SetDefaultTheme(string theme);
      string GetPhysicalPath();
      void SetSubmitInitialConfig(IGxContext caller);
      IGxDataStore GetDataStore(string name);
      void CommitDataStores(string callerName);
      void RollbackDataStores(string callerName);
      void CloseConnections();
      GxWebSession GetSession();
   }

   public class GxContext : IGxContext
   {
      // The signed-in user's web session: the web server is not rebuilt, one session stands for it per process.
      static readonly GxWebSession session = new GxWebSession();
      internal string connectionString = Environment.GetEnvironmentVariable("GX_CONNECTION_DEFAULT");
      GxDataStore dataStore;

      public short Gx_err { get; set; }
      public LocalUtil localUtil { get; } = new LocalUtil();
      public void SetDefaultTheme(string theme) { } // no pages are drawn here
      public string GetPhysicalPath() => Directory.GetCurrentDirectory();
      public void SetSubmitInitialConfig(IGxContext caller) => connectionString = ((GxContext)caller).connectionString;
      /// <summary>
      /// The name is ignored in this stub, so every name gives the one SQLite store, whereas
      /// GeneXus looks the data store up by that name.
      /// </summary>
      public IGxDataStore GetDataStore(string name) => dataStore ??= new GxDataStore(this);
      public void CommitDataStores(string callerName) => dataStore?.Commit();
      public void RollbackDataStores(string callerName) => dataStore?.Rollback();
      public void CloseConnections() => dataStore?.Close();
      public GxWebSession GetSession() => session;
   }

   public class GxWebSession
   {
      readonly ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>();
      public string Get(string key) => values.TryGetValue(key, out string value) ? value : "";
      public void Set(string key, string value) => values[key] = value;
   }
}

namespace GeneXus.Procedure
{
   public abstract class GXProcedure
   {
      public IGxContext context;
      protected bool IsMain;
      public virtual void initialize() { }
      public void exitApplication() { }
   }
}

namespace GeneXus.Data
{
   public interface IGxDataStore
   {
      SqliteCommand Command(string sql);
   }
}

namespace GeneXus.Data.NTier.ADO
{
   // The data store "Default" on SQLite: its connection opens on first use, a transaction starts with the first statement.
   public class GxDataStore : IGxDataStore
   {
      readonly GxContext context;
      SqliteConnection connection;
      SqliteTransaction transaction;

      public GxDataStore(GxContext context) { this.context = context; }

      public SqliteCommand Command(string sql)
      {
         if (connection == null)
         {
            connection = new SqliteConnection(context.connectionString);
            connection.Open();
            new SqliteCommand("PRAGMA foreign_keys = ON", connection).ExecuteNonQuery();
         }
         transaction ??= connection.BeginTransaction();
         sql = sql.Replace(" WITH (NOLOCK)", "").Replace("SCOPE_IDENTITY()", "last_insert_rowid()");
         return new SqliteCommand(sql, connection, transaction);
      }

      public void Commit() { transaction?.Commit(); transaction = null; }
      public void Rollback() { transaction?.Rollback(); transaction = null; }
      public void Close()
      {
         Rollback();
         connection?.Close();
         connection = null;
      }
   }
}

namespace GeneXus.Data.NTier
{
   [Flags]
   public enum GxErrorMask { GX_NOMASK = 0, GX_MASKLOOPLOCK = 1 }
   public enum GxCacheFrequency { OFF }

   public static class DataStoreUtil
   {
      public static void LoadDataStores(IGxContext context) => context.GetDataStore("Default");
   }

   public interface IDataStoreHelper
   {
      ICursor[] getCursors();
      void getResults(int cursor, IFieldGetter rslt, Object[] buf);
      void setParameters(int cursor, IFieldSetter stmt, Object[] parms);
   }

   public abstract class DataStoreHelperBase { }

   public interface IFieldGetter
   {
      short getShort(int column);
      long getLong(int column);
      string getVarchar(int column);
      bool wasNull(int column);
   }

   public interface IFieldSetter
   {
      void SetParameter(int index, object value);
   }

   public class CursorDef
   {
      internal readonly string statement;
      internal readonly Object[] parameters;
      public CursorDef(string name, string statement, bool hasNested, GxErrorMask errorMask, bool hold, IDataStoreHelper parent,
         Object[] parameters, int fetchSize, GxCacheFrequency cacheFrequency, bool readOnly, bool oneRow)
      {
         this.statement = statement;
         this.parameters = parameters;
      }
      public CursorDef(string name, string statement, GxErrorMask errorMask, Object[] parameters) : this(name, statement, false, errorMask, false, null, parameters, 0, GxCacheFrequency.OFF, false, false) { }
   }

   public interface ICursor { }

   // A cursor binds its parameters by the names of its CursorDef and reads the current row of its reader, columns from 1.
   public abstract class Cursor : ICursor, IFieldGetter, IFieldSetter
   {
      internal readonly CursorDef def;
      internal SqliteCommand command;
      internal SqliteDataReader reader;
      internal short status;

      protected Cursor(CursorDef def) { this.def = def; }

      public void SetParameter(int index, object value) => command.Parameters.AddWithValue((string)((Object[])def.parameters[index - 1])[0], value ?? DBNull.Value);
      public bool wasNull(int column) => reader.IsDBNull(column - 1);
      public short getShort(int column) => wasNull(column) ? (short)0 : reader.GetInt16(column - 1);
      public long getLong(int column) => wasNull(column) ? 0 : reader.GetInt64(column - 1);
      public string getVarchar(int column) => wasNull(column) ? "" : reader.GetString(column - 1);
   }

   public class ForEachCursor : Cursor { public ForEachCursor(CursorDef def) : base(def) { } }
   public class UpdateCursor : Cursor { public UpdateCursor(CursorDef def) : base(def) { } }

   public interface IDataStoreProvider
   {
      void execute(int cursor, Object[] parms);
      short getStatus(int cursor);
      void readNext(int cursor);
      void close(int cursor);
   }

   public class DataStoreProvider : IDataStoreProvider
   {
      readonly IGxContext context;
      readonly IDataStoreHelper helper;
      readonly ICursor[] cursors;
      readonly Object[][] buffers;

      public DataStoreProvider(IGxContext context, IDataStoreHelper helper, Object[][] buffers)
      {
         this.context = context;
         this.helper = helper;
         this.buffers = buffers;
         cursors = helper.getCursors();
      }

      public void execute(int cursor, Object[] parms)
      {
         Cursor c = (Cursor)cursors[cursor];
         c.command = context.GetDataStore("Default").Command(c.def.statement);
         helper.setParameters(cursor, c, parms);
         if (c is ForEachCursor)
         {
            c.reader = c.command.ExecuteReader();
            readNext(cursor);
         }
         else
            c.command.ExecuteNonQuery();
      }

      public short getStatus(int cursor) => ((Cursor)cursors[cursor]).status;

      public void readNext(int cursor)
      {
         Cursor c = (Cursor)cursors[cursor];
         c.status = (short)(c.reader.Read() ? 0 : 101);
         if (c.status == 0)
            helper.getResults(cursor, c, buffers[cursor]);
      }

      public void close(int cursor)
      {
         Cursor c = (Cursor)cursors[cursor];
         c.reader?.Dispose();
         c.reader = null;
      }
   }
}

namespace GeneXus.Utils
{
   public static class StringUtil
   {
      public static string Trim(string s) => s.Trim();
      public static string RTrim(string s) => s.TrimEnd();
      public static string PadR(string s, int length, string fill) => s.PadRight(length, fill[0]);
      public static int StrCmp(string a, string b) => string.CompareOrdinal(RTrim(a), RTrim(b));
      public static string StringReplace(string s, string from, string to) => s.Replace(from, to);
      public static string Upper(string s) => s.ToUpperInvariant();
   }

   public static class NumberUtil
   {
      /// <summary>
      /// decimalPoint is ignored in this stub, which always reads a period as the separator,
      /// whereas in GeneXus that argument names the separator.
      /// </summary>
      public static decimal Val(string s, string decimalPoint) => decimal.TryParse(s.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value) ? value : 0;
   }

   public static class GXUtil
   {
      public static void SaveToEventLog(string source, Exception e) => Console.Error.WriteLine(source + ": " + e);
   }

   public class LocalUtil
   {
      // Date format 2 is day/month/year; empty or unreadable text gives the empty date-time.
      public DateTime CToT(string text, int dateFormat) =>
         DateTime.TryParseExact(text.Trim(), "d/M/yyyy H:m:s", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value) ? value : DateTime.MinValue;
   }

   public class SdtMessages_Message
   {
      public string gxTpr_Description { get; set; }
   }

   // GeneXus collections are 1-based; Add(item, 0) appends.
   public class GXBaseCollection<T> : List<T>
   {
      public int ItemCount => Count;
      public T Item(int index) => this[index - 1];
      public void Add(T item, int index) => Insert(index == 0 ? Count : index - 1, item);
   }

   public class GxDirectoryCollection : GXBaseCollection<GxDirectory> { }
   public class GxFileCollection : GXBaseCollection<GxFile> { }

   public class GxDirectory
   {
      readonly string basePath;
      string path = "";
      public GxDirectory(string basePath) { this.basePath = basePath; }
      public string Source { set => path = Path.Combine(basePath, value); }
      public bool Exists() => Directory.Exists(path);
      public string GetName() => Path.GetFileName(path);
      public void Delete() => Directory.Delete(path);

      public GxDirectoryCollection GetDirectories()
      {
         GxDirectoryCollection directories = new GxDirectoryCollection();
         directories.AddRange(Directory.GetDirectories(path).OrderBy(d => d, StringComparer.OrdinalIgnoreCase).Select(d => new GxDirectory(basePath) { Source = d }));
         return directories;
      }

      public GxFileCollection GetFiles(string filter)
      {
         GxFileCollection files = new GxFileCollection();
         EnumerationOptions options = new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive };
         files.AddRange(Directory.GetFiles(path, filter == "" ? "*" : filter, options).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).Select(f => new GxFile(basePath) { Source = f }));
         return files;
      }
   }

   public class GxFile
   {
      readonly string basePath;
      string path = "";
      public GxFile(string basePath) { this.basePath = basePath; }
      public string Source { set => path = Path.Combine(basePath, value); }
      public string GetName() => Path.GetFileName(path);
      public string GetAbsoluteName() => Path.GetFullPath(path);
      public void Delete() => File.Delete(path);
   }
}
