/*
 * Maps rows of SQLite tables to and from plain C# objects by reflection, matching each public
 * field to a column with the same name. Most reading methods build a SELECT string, run it through
 * a Sqlite instance, walk the QueryResult as a sequence of IDataReader rows, and hand each row to
 * BindRowToClass. They dispose the result in a finally block. Writing methods take the table name
 * from the runtime type name and the column list from the field order of GetFields, so CreateTable
 * and InsertRow must see the same field layout for the positional VALUES list to line up. SaveData
 * combines them by recreating the table and then inserting each item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using UnityEngine;


public class SqliteHelper
{
    /// <summary>
    /// A shared connection slot; the methods below take their Sqlite instance as a parameter and do
    /// not read this field.
    /// </summary>
    public static Sqlite gamedataDB;

    public SqliteHelper() { }

    public static string GetGamedataDBConnStr()
    {
        string dbName = "/GameData.db";
        // The leading slash in dbName supplies the separator between the persistent data folder
        // and the file name.
        return "URI=file:" + Application.persistentDataPath + dbName;
    }

    private static string EscapeSqlValue(object value)
    {
        // Doubles every single quote so the value can sit inside a '...' SQL literal, e.g. it's
        // becomes it''s; a null value becomes an empty string through Convert.ToString.
        return Convert.ToString(value).Replace("'", "''");
    }

    /// <summary>
    /// Creates a T and fills each public field whose name matches a column in the current reader
    /// row. Fields with no matching column keep their default value. The code expects integer
    /// columns as long, so bool and int fields are converted from long.
    /// </summary>
    public static T BindRowToClass<T>(IDataReader reader, bool convertContents = true) where T : new()
    {
        T target = new T();
        Type type = target.GetType();

        // 멤버의 정보를 가져옴
        FieldInfo[] mbs = type.GetFields();
        foreach (FieldInfo mb in mbs)
        {
            object value = null;
            // 먼저 검색을 해서 테이블에서 db에서 사용한 필드에만 사용
            try
            {
                // Any exception from this lookup is treated as a missing column, and the field is
                // skipped.
                value = reader[mb.Name];
            }
            catch (Exception) // 멤버가 테이블에 정의되지 않았음
            {
                continue;
            }

            try
            {
                // A bool field becomes false for 0 and true for any other integer, e.g. 2 gives
                // true.
                if (mb.FieldType == typeof(bool))
                    mb.SetValue(target, ((long)value != 0));
                else if (mb.FieldType == typeof(int))
                    mb.SetValue(target, (int)(long)value);
                else if (mb.FieldType == typeof(System.String))
                {
                    string resultstr = null;
                    if (convertContents)
                    {
                        // With convertContents, the two-character sequences backslash-n and
                        // backslash-t become a real newline and tab, and doubled quotes collapse
                        // to one, so a cell holding a\nb yields two lines.
                        resultstr = ((string)value).Replace("\\n", "\n");
                        resultstr = resultstr.Replace("\\t", "\t");
                        resultstr = resultstr.Replace("\'\'", "\'");
                    }
                    else
                    {
                        resultstr = (string)value;
                    }

					mb.SetValue(target, resultstr);
                }
                else
                    mb.SetValue(target, value);
            }
            catch (Exception e)
            {
                // A DBNull cell makes the cast throw InvalidCastException, which is swallowed so
                // the field keeps its default. ArgumentException, or a cast failure on a non-null
                // value, is logged with the type and field name and rethrown. Exceptions of other
                // types are swallowed as well.
                if (e is ArgumentException || (e is InvalidCastException && !(value is DBNull)))
                {
                    Debug.LogError(string.Format("invalid type. {0}.{1} is {2}. excel data is {3}", type.Name, mb.Name, mb.FieldType, value.GetType().Name));
                    throw e;
                }
            }
        }
        return target;
    }

    /// <summary>
    /// Returns null rather than an empty list when the table has no rows, because the list is only
    /// created on the first row read.
    /// </summary>
    public static List<T> GetTableToList<T>(Sqlite db, string tablename) where T : new()
    {
        if (db == null)
        {
            throw new ArgumentNullException("db connection lost");
        }
        if (String.IsNullOrEmpty(tablename))
        {
            throw new ArgumentException("invalid table name");
        }

        List<T> result = null;
        QueryResult qr = null;
        string sql = string.Format("select * from {0}", tablename);
        try
        {
            qr = db.ExecuteQuery(sql);
            foreach (IDataReader reader in qr)
            {
                if (result == null)
                {
                    result = new List<T>();
                }
                T target = BindRowToClass<T>(reader);
                result.Add(target);
            }
        }
        catch (Exception e)
        {
            throw e;
        }
        finally
        {
            if (qr != null)
            {
                qr.Dispose();
                qr = null;
            }
        }

        return result;
    }

    /// <summary>
    /// Builds a map from the keyColumnName cell of each row to the row bound as T2. Returns null
    /// when the table is empty. For a T1 other than int, the boxed column value must already be of
    /// type T1, because the (T1) cast does not convert.
    /// </summary>
    public static Dictionary<T1, T2> GetTableToDictionary<T1, T2>(Sqlite db, string tablename, string keyColumnName) where T2 : new()
    {
        if (db == null)
        {
            throw new ArgumentNullException("db connection lost");
        }
        if (String.IsNullOrEmpty(tablename))
        {
            throw new ArgumentException("invalid tablename");
        }
        if (String.IsNullOrEmpty(keyColumnName))
        {
            throw new ArgumentException("invalid keycolumnName");
        }

        Dictionary<T1, T2> resultData = null;
        QueryResult qr = null;
        string sql = string.Format("select * from {0}", tablename);
        try
        {
            qr = db.ExecuteQuery(sql);
            foreach (IDataReader reader in qr)
            {
                if (resultData == null)
                {
                    resultData = new Dictionary<T1, T2>();
                }
                T2 target = BindRowToClass<T2>(reader);
                object dataKey = reader[keyColumnName];
                // Rows whose key cell holds an empty string are skipped. The row has already been
                // bound at this point and is discarded.
                if (dataKey.Equals(string.Empty))
                {
                    continue;
                }
                if (typeof(T1) == typeof(int))
                {
                    // Lets an int key come from either an INTEGER or a numeric TEXT column, e.g. a
                    // stored long 7 or the text 7 both become 7.
                    dataKey = Convert.ToInt32(dataKey);
                }

                // A repeated key stops the load with an exception naming the table and the key.
                if (resultData.ContainsKey((T1)dataKey))
                {
                    throw new ArgumentException(
                        string.Format("An element with same key already exists in the dictionary. Table Name = {0} , key = {1}", tablename, dataKey)
                    );
                }
                resultData.Add((T1)dataKey, target);
            }
        }
        catch (Exception e)
        {
            throw e;
        }
        finally
        {
            if (qr != null)
            {
                qr.Dispose();
                qr = null;
            }
        }

        return resultData;
    }

    /// <summary>
    /// The value is always compared as a quoted text literal. The return inside the loop yields
    /// only the first matching row, and finally still disposes qr. default(T), which is null for
    /// classes, is returned when no row matches.
    /// </summary>
    public static T GetRow<T>(Sqlite db, string tablename, string columnname, object columnValue) where T : new()
    {
        T target = default(T);
        QueryResult qr = null;
        string sql = string.Format("select * from {0} where {1} = '{2}'", tablename, columnname, EscapeSqlValue(columnValue));
        try
        {
            qr = db.ExecuteQuery(sql);
            foreach (IDataReader reader in qr)
            {
                return BindRowToClass<T>(reader);
            }
        }
        catch (Exception e)
        {
            throw e;
        }
        finally
        {
            if (qr != null)
            {
                qr.Dispose();
                qr = null;
            }
        }

        return target;
    }

    /// <summary>
    /// Reads column rowValue from the first row matching the condition. An Int64 cell or a numeric
    /// string cell is converted to int, e.g. the text 42 gives 42. Any other cell type, such as
    /// DBNull or a REAL value, gives -1, and so does an empty result.
    /// </summary>
    public static int GetInt(Sqlite db, string tablename, string columnname, object columnValue, string rowValue)
    {
        QueryResult qr = null;
        string sql = string.Format("select * from {0} where {1} = '{2}'", tablename, columnname, EscapeSqlValue(columnValue));
        try
        {
            qr = db.ExecuteQuery(sql);
            foreach (IDataReader reader in qr)
            {
                if (reader[rowValue] is System.Int64)
                {
                    return Convert.ToInt32(reader[rowValue]);
                }
                else if (reader[rowValue] is System.String)
                {
                    return Convert.ToInt32(reader[rowValue]);
                }
                return -1;
            }
        }
        catch (Exception e)
        {
            throw e;
        }
        finally
        {
            if (qr != null)
            {
                qr.Dispose();
                qr = null;
            }
        }

        return -1;
    }

    /// <summary>
    /// Returns every row whose column equals the value, or null when none match.
    /// </summary>
    public static List<T> GetRows<T>(Sqlite db, string tablename, string columnname, object columnValue) where T : new()
    {
        List<T> result = null;
        QueryResult qr = null;
        string sql = string.Format("select * from {0} where {1} = '{2}'", tablename, columnname, EscapeSqlValue(columnValue));
        try
        {
            qr = db.ExecuteQuery(sql);
            foreach (IDataReader reader in qr)
            {
                if (result == null)
                {
                    result = new List<T>();
                }
                T target = BindRowToClass<T>(reader);
                result.Add(target);
            }
        }
        catch (Exception e)
        {
            throw e;
        }
        finally
        {
            if (qr != null)
            {
                qr.Dispose();
                qr = null;
            }
        }

        return result;
    }

    /// <summary>
    /// columnValue is used as a LIKE pattern as given, so the caller supplies the % or _ wildcards,
    /// e.g. ab% matches values starting with ab. Returns null when nothing matches.
    /// </summary>
    public static List<T> GetRowsByLike<T>(Sqlite db, string tablename, string columnname, object columnValue) where T : new()
    {
        List<T> result = null;
        QueryResult qr = null;
        string sql = string.Format("select * from {0} where {1} like '{2}'", tablename, columnname, EscapeSqlValue(columnValue));
        try
        {
            qr = db.ExecuteQuery(sql);
            foreach (IDataReader reader in qr)
            {
                if (result == null)
                {
                    result = new List<T>();
                }
                T target = BindRowToClass<T>(reader);
                result.Add(target);
            }
        }
        catch (Exception e)
        {
            throw e;
        }
        finally
        {
            if (qr != null)
            {
                qr.Dispose();
                qr = null;
            }
        }

        return result;
    }

    public static void DropTable(Sqlite sqlite, string tablename)
    {
        sqlite.ExecuteNonQuery(String.Format("drop table {0}", tablename));
    }

    /// <summary>
    /// Names the table after type.Name, with one column per public field in GetFields order. int
    /// and long map to INTEGER, string to TEXT, and float and double to REAL; every other field
    /// type, including bool, maps to BLOB. An existing table is left untouched unless forceCreate
    /// drops it first. For example, a class Item with public int id and public string name gives
    /// CREATE TABLE Item(id INTEGER,name TEXT);
    /// </summary>
    public static void CreateTable(Sqlite sqlite, System.Type type, bool forceCreate)
    {
        string tablename = type.Name;
        bool exist = checkTableExist(sqlite, tablename);
        if (exist)
        {
            if (forceCreate)
                DropTable(sqlite, tablename);
            else
                return;
        }

        string query = "CREATE TABLE " + tablename + "(";
        FieldInfo[] members = type.GetFields();
        bool isFirst = true;
        foreach (FieldInfo info in members)
        {
            if (!isFirst)
            {
                query += ",";
            }
            query += info.Name + " ";

            System.Type itemType = info.FieldType;
            if (itemType == typeof(int))
            {
                query += "INTEGER";
            }
            else if (itemType == typeof(string))
            {
                query += "TEXT";
            }
            else if (itemType == typeof(float))
            {
                query += "REAL";
            }
            else if (itemType == typeof(double))
            {
                query += "REAL";
            }
            else if (itemType == typeof(System.Int64))
            {
                query += "INTEGER";
            }
            else
            {
                query += "BLOB";
            }
            isFirst = false;
        }
        query += ");";
        sqlite.ExecuteNonQuery(query);
    }

    /// <summary>
    /// Writes a positional VALUES list with no column names, so the field order here must match the
    /// column order the table was created with. A null field becomes SQL null, and a string is
    /// quoted and escaped.
    /// </summary>
    public static void InsertRow(Sqlite sqlite, object someclass)
    {
        System.Type type = someclass.GetType();
        string tablename = type.Name;
        string query = "INSERT INTO " + tablename + " values(";
        FieldInfo[] members = type.GetFields();
        bool isFirst = true;
        foreach (FieldInfo info in members)
        {
            if (!isFirst)
            {
                query += ",";
            }
            System.Type itemType = info.FieldType;
            object value = info.GetValue(someclass);
            if (value == null)
            {
                query += "null";
            }
            else if (itemType == typeof(string))
            {
                query += "'" + EscapeSqlValue(value) + "'";
            }
            else
            {
                // The invariant culture keeps the decimal point, so 1.5f is written as 1.5 even
                // under a locale that uses a decimal comma.
                query += Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            isFirst = false;
        }
        query += ");";
        sqlite.ExecuteNonQuery(query);
    }

    /// <summary>
    /// Builds the same values list as InsertRow. SQLite replaces an existing row only when the new
    /// row conflicts with a PRIMARY KEY or UNIQUE constraint; otherwise this is a plain insert.
    /// </summary>
    public static void InsertOrReplace(Sqlite sqlite, object someclass)
    {
        System.Type type = someclass.GetType();
        string tablename = type.Name;
        string query = "insert or replace into " + tablename + " values(";
        FieldInfo[] members = type.GetFields();
        bool isFirst = true;
        foreach (FieldInfo info in members)
        {
            if (!isFirst)
            {
                query += ",";
            }
            System.Type itemType = info.FieldType;
            object value = info.GetValue(someclass);
            if (value == null)
            {
                query += "null";
            }
            else if (itemType == typeof(string))
            {
                query += "'" + EscapeSqlValue(value) + "'";
            }
            else
            {
                query += Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            isFirst = false;
        }
        query += ");";
        sqlite.ExecuteNonQuery(query);
    }

    public static bool checkTableExist(Sqlite sqlite, string tablename)
    {
        // Counts the sqlite_master entries of type table with this name. The tablename is escaped
        // because it sits inside a quoted literal.
        string query = string.Format("SELECT count(name) FROM sqlite_master WHERE type = 'table' AND name = '{0}';", EscapeSqlValue(tablename));
        QueryResult qr = sqlite.ExecuteQuery(query);
        // count() always returns exactly one row, so a single Read positions the reader on it. The
        // value comes back as Int64 and is unboxed before it is narrowed to int.
        qr.reader.Read();
        int count = (int)(Int64)qr.reader[0];
        qr.Dispose();
        return count != 0;
    }

    /// <summary>
    /// forceCreate is true, so any existing table of that type and its rows are dropped before the
    /// items are inserted in list order. An empty list leaves an empty table.
    /// </summary>
    public static void SaveData<T>(Sqlite sqlite, List<T> classList) where T : new()
    {
        CreateTable(sqlite, typeof(T), true);
        foreach (T item in classList)
        {
            InsertRow(sqlite, item);
        }
    }


    /// <summary>
    /// Unlike GetTableToList, this returns an empty list rather than null when there are no rows.
    /// The table name comes from typeof(T).Name, as in CreateTable.
    /// </summary>
    public static List<T> LoadData<T>(Sqlite sqlite) where T : new()
    {
        List<T> result = new List<T>();
        QueryResult qr = sqlite.ExecuteQuery(String.Format("select * from {0}", typeof(T).Name));
        try
        {
            foreach (IDataReader reader in qr)
            {
                T target = default(T);
                target = BindRowToClass<T>(reader);
                result.Add(target);
            }
        }
        finally
        {
            qr.Dispose();
        }
        return result;
    }

}
