/*
 * Builds the request tables sent to the application server. CreatInDataSet makes an Operation
 * table with one row holding the operation code and the current user code. CreatQueryCondition
 * makes a QueryCondition table with one row per name/value pair.
 */
using System;
using System.Data;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 应用服务器请求数据集。
	/// </summary>
	public class AccessDataSet
	{
		/// <summary>
		/// 创建请求数据集,表Operation中为操作代码和操作员
		/// </summary>
		public DataSet CreatInDataSet(string operationCode)
		{
			DataSet inDataSet = new DataSet("InDataSet");
			DataTable operationTable = inDataSet.Tables.Add("Operation");
			operationTable.Columns.Add("OperationCode");
			operationTable.Columns.Add("UserCode");
			// OperationUserCode is read when the request is built, so it must be set by logon
			// first; before that it is the initial empty string.
			operationTable.Rows.Add(new object[] {operationCode, StaticVariable.OperationUserCode});
			return inDataSet;
		}
		/// <summary>
		/// 创建查询条件表,参数依次为条件名和条件值
		/// </summary>
		public DataTable CreatQueryCondition(params string[] nameValues)
		{
			DataTable conditionTable = new DataTable("QueryCondition");
			conditionTable.Columns.Add("Name");
			conditionTable.Columns.Add("Value");
			conditionTable.Columns.Add("FieldName");
			conditionTable.Columns.Add("DataType");
			conditionTable.Columns.Add("QueryConnectionType");
			// Arguments are taken in pairs: ("DevCode", "A1", "Flag", "True") gives two rows.
			// FieldName repeats the name, and DataType and QueryConnectionType are fixed at "0".
			// An odd argument count makes nameValues[i + 1] throw IndexOutOfRangeException.
			for(int i = 0; i < nameValues.Length; i += 2)
				conditionTable.Rows.Add(new object[] {nameValues[i], nameValues[i + 1], nameValues[i], "0", "0"});
			return conditionTable;
		}
	}
}
