/*
 * Turns service data sets (tables of keyed rows of text cells) into grid rows, and turns such rows
 * into objects of types emitted at run time so bindings can use property paths.
 * GenerateGridDataTable and GenerateGridDataTables choose the tables, and FromTable copies the
 * rows in key order, optionally collecting columns. OrderByKey gives both the table and the row
 * order. DataSourceCreator keeps a static cache of emitted types, keyed by property-name list and
 * guarded by a lock. It shares one dynamic module, created the first time a type is needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace IxtaVel.Common
{
    #region Grid data

    /// <summary>A column of a grid table.</summary>
    public class GridDataColumn
    {
        public string ColumnName { get; set; }
    }

    /// <summary>A service table as rows of column-name/value pairs, in row-key order.</summary>
    public class GridDataTable
    {
        /// <summary>Columns in order of first appearance (filled when asked for).</summary>
        public List<GridDataColumn> lstGridDataColumns = new List<GridDataColumn>();
        /// <summary>
        /// Each row maps a column name to its cell text, stored as object, and the rows follow
        /// OrderByKey over the row keys.
        /// </summary>
        public List<Dictionary<string, object>> lstGridDataRows = new List<Dictionary<string, object>>();

        /// <summary>The grid of table "0" (else the first table); null when the set has none.</summary>
        public static GridDataTable GenerateGridDataTable(SLDataSet objDataSet, bool bGenerateColumns)
        {
            // A null set or a set with no tables gives null rather than an empty grid, so callers
            // must check.
            if (objDataSet == null || objDataSet.Tables.Count == 0)
                return null;
            SLDataTable objTable;
            // Without a "0" table the numerically lowest key wins, e.g. tables "2" and "1" give
            // table "1".
            return FromTable(objDataSet.Tables.TryGetValue("0", out objTable) ? objTable : OrderByKey(objDataSet.Tables).First().Value, bGenerateColumns);
        }

        /// <summary>One grid (with columns) per table, in table-key order.</summary>
        public static GridDataTable[] GenerateGridDataTables(SLDataSet objDataSet)
        {
            // A null set gives an empty array, never null, and columns are always generated here.
            return objDataSet == null ? new GridDataTable[0] : OrderByKey(objDataSet.Tables).Select(p => FromTable(p.Value, true)).ToArray();
        }

        private static GridDataTable FromTable(SLDataTable objTable, bool bGenerateColumns)
        {
            GridDataTable objGrid = new GridDataTable();
            // A null table gives an empty grid; row keys "2", "10", "1" are visited as 1, 2, 10.
            foreach (KeyValuePair<string, SLDataRow> objRow in OrderByKey(objTable == null ? new Dictionary<string, SLDataRow>() : objTable.Rows))
            {
                Dictionary<string, object> dRow = new Dictionary<string, object>();
                // A null row still adds an empty dictionary, so the row count matches the table's.
                foreach (KeyValuePair<string, string> objCell in objRow.Value ?? new SLDataRow())
                {
                    dRow[objCell.Key] = objCell.Value;
                    // Columns collect in first-seen order across rows, e.g. row {A,B} then row
                    // {B,C} gives A, B, C.
                    if (bGenerateColumns && !objGrid.lstGridDataColumns.Any(c => c.ColumnName == objCell.Key))
                        objGrid.lstGridDataColumns.Add(new GridDataColumn() { ColumnName = objCell.Key });
                }
                objGrid.lstGridDataRows.Add(dRow);
            }
            return objGrid;
        }

        /// <summary>"0","1",...,"10" numerically, other keys after them.</summary>
        private static IEnumerable<KeyValuePair<string, T>> OrderByKey<T>(Dictionary<string, T> dItems)
        {
            // Integer keys sort by value; others get int.MaxValue and then sort ordinally, e.g.
            // "10","x","2","-1" becomes "-1","2","10","x".
            return dItems.OrderBy(p => { int i; return int.TryParse(p.Key, out i) ? i : int.MaxValue; }).ThenBy(p => p.Key, StringComparer.Ordinal);
        }
    }

    #endregion

    #region DataSourceCreator

    /// <summary>
    /// Makes bindable objects (one string property per column, e.g. DisplayMemberPath="sSecretQuestion") from dictionary
    /// rows; one type is emitted per column set. Characters other than letters, digits and '_' become '_' in property names.
    /// </summary>
    public static class DataSourceCreator
    {
        /// <summary>
        /// Cached types are shared by all callers and read and written only inside the lock in
        /// GetRowType.
        /// </summary>
        private static readonly Dictionary<string, Type> dTypes = new Dictionary<string, Type>();
        private static ModuleBuilder objModule;

        /// <summary>Converts rows to objects carrying the row values as text.</summary>
        public static IEnumerable ToDataSource(IEnumerable<IDictionary<string, object>> lstRows)
        {
            // The rows are materialized once because they are enumerated twice.
            List<IDictionary<string, object>> lstSource = (lstRows ?? new IDictionary<string, object>[0]).ToList();
            // The property set is the union of all rows' columns in first-seen order, so a row
            // lacking a column leaves it null. "a b" and "a-b" both map to "a_b" and share a
            // property. The same columns in another order give a different key and a new type.
            Type objType = GetRowType(lstSource.SelectMany(d => d.Keys).Select(ToPropertyName).Distinct().ToList());
            List<object> lstResult = new List<object>();
            foreach (IDictionary<string, object> dRow in lstSource)
            {
                object objItem = Activator.CreateInstance(objType);
                foreach (KeyValuePair<string, object> objCell in dRow)
                    objType.GetProperty(ToPropertyName(objCell.Key)).SetValue(objItem, objCell.Value == null ? null : Convert.ToString(objCell.Value));
                lstResult.Add(objItem);
            }
            return lstResult;
        }

        /// <summary>Property name of a column on the made objects.</summary>
        public static string ToPropertyName(string strColumn)
        {
            // For example, "Sec Question" becomes "Sec_Question".
            string strName = new string(strColumn.Select(c => char.IsLetterOrDigit(c) || c == '_' ? c : '_').ToArray());
            // A leading digit or an empty name gets an underscore prefix, e.g. "1st" becomes
            // "_1st" and "" becomes "_".
            return strName.Length == 0 || char.IsDigit(strName[0]) ? "_" + strName : strName;
        }

        private static Type GetRowType(List<string> lstNames)
        {
            lock (dTypes)
            {
                Type objType;
                // '|' cannot occur in a property name, since ToPropertyName replaces it, so the
                // joined key is unambiguous.
                string strKey = string.Join("|", lstNames);
                if (dTypes.TryGetValue(strKey, out objType))
                    return objType;
                // The module is created lazily, once, under the lock, with Run access only.
                objModule = objModule ?? AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("IxtaVelDataSource"), AssemblyBuilderAccess.Run).DefineDynamicModule("IxtaVelDataSource");
                // Numbering by the cache count gives each emitted type a distinct name.
                TypeBuilder objBuilder = objModule.DefineType("IxtaVel.Common.DataSourceRow" + dTypes.Count, TypeAttributes.Public | TypeAttributes.Class);
                MethodAttributes eAccessor = MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig;
                foreach (string strName in lstNames)
                {
                    FieldBuilder objField = objBuilder.DefineField("_" + strName, typeof(string), FieldAttributes.Private);
                    MethodBuilder objGet = objBuilder.DefineMethod("get_" + strName, eAccessor, typeof(string), Type.EmptyTypes);
                    ILGenerator il = objGet.GetILGenerator();
                    // The getter loads the backing field of this instance.
                    il.Emit(OpCodes.Ldarg_0); il.Emit(OpCodes.Ldfld, objField); il.Emit(OpCodes.Ret);
                    MethodBuilder objSet = objBuilder.DefineMethod("set_" + strName, eAccessor, null, new Type[] { typeof(string) });
                    il = objSet.GetILGenerator();
                    // The setter stores its argument in the backing field.
                    il.Emit(OpCodes.Ldarg_0); il.Emit(OpCodes.Ldarg_1); il.Emit(OpCodes.Stfld, objField); il.Emit(OpCodes.Ret);
                    PropertyBuilder objProperty = objBuilder.DefineProperty(strName, PropertyAttributes.None, typeof(string), null);
                    objProperty.SetGetMethod(objGet);
                    objProperty.SetSetMethod(objSet);
                }
                // The type is cached before it is returned, so later calls with the same names
                // reuse it.
                return dTypes[strKey] = objBuilder.CreateType();
            }
        }
    }

    #endregion
}
