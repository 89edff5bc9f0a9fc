/*
 * Builds DataTable schemas from compact column specs and adds the tables to a DataSet.
 */
using System;
using System.Data;

namespace Publisher
{
	/// <summary>
	/// 在代码中建立类型化数据集的表结构。
	/// </summary>
	internal sealed class StuInfoSchema
	{
		private StuInfoSchema()
		{
		}

		/// <summary>
		/// 按“列名[:类型]”的逗号分隔列表为表加列（类型缺省为 String），并把表加入数据集。
		/// </summary>
		public static DataTable AddTable(DataSet dataSet, DataTable table, string columns)
		{
			foreach (string column in columns.Split(','))
			{
				string[] parts = column.Split(':');
				// A type suffix is resolved as a System type name, so "TermID:Int32" gives
				// System.Int32 and a bare "Name" gives string.
				table.Columns.Add(parts[0], parts.Length > 1 ? Type.GetType("System." + parts[1]) : typeof(string));
			}
			dataSet.Tables.Add(table);
			return table;
		}

		/// <summary>
		/// 代码表：id 与 text 两列。
		/// </summary>
		public static DataTable AddLookup(DataSet dataSet, string tableName)
		{
			return AddTable(dataSet, new DataTable(tableName), "id:Int32,text");
		}
	}
}
