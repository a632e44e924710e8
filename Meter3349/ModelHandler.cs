/*
 * Builds a DataTable from a list by reflection, reading T's property list once so that the columns
 * and each row's cells follow the same order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Meter3349
{
    /// <summary>
    /// 实体列表转DataTable: a column per public property of T, in declaration order, and a row per
    /// item.
    /// </summary>
    public class ModelHandler<T>
    {
        public DataTable FillDataTable(List<T> modelList)
        {
            PropertyInfo[] properties = typeof(T).GetProperties();
            DataTable dt = new DataTable(typeof(T).Name);
            foreach (PropertyInfo property in properties)
            {
                dt.Columns.Add(property.Name, property.PropertyType);
            }
            // An empty list gives a table with all the columns but no rows.
            foreach (T model in modelList)
            {
                DataRow row = dt.NewRow();
                foreach (PropertyInfo property in properties)
                {
                    // A null property value is stored as DBNull.Value, because a DataRow does not
                    // accept null.
                    row[property.Name] = property.GetValue(model, null) ?? DBNull.Value;
                }
                dt.Rows.Add(row);
            }
            return dt;
        }
    }
}
