// 应用服务器的替身(stand-in)。
// 真实的应用服务器是在 ERP 数据库上执行各项操作的 Web 服务,此处无法获得。
// 本类按请求数据集中的操作代码,在数据文件(DataSet XML,路径见 App.config)上完成同样的操作,
// 修改后写回数据文件;成功时结果在表 ReturnTable 中(单据查询为主表和明细表),失败时结果的第一张表为 Exception(列 Message)。
using System;
using System.Data;

namespace ZENLEREX.Win.Common
{
	public class ZENLEREXWebService
	{
		private const string MainTable = "Dev_RepairNoteMain";
		private const string DetailTable = "Dev_RepairNoteDetail";
		private const string NoteID = "RepairNoteMainID";
		private string dataFile;
		private DataSet data = new DataSet("Data");

		public ZENLEREXWebService(string dataFile)
		{
			this.dataFile = dataFile;
			data.ReadXml(dataFile);
			data.AcceptChanges();
		}

		public bool Execute(DataSet request, out DataSet result)
		{
			result = new DataSet("OutDataSet");
			try
			{
				string operationCode = request.Tables["Operation"].Rows[0]["OperationCode"].ToString();
				string noteID = Condition(request, NoteID);
				DataTable returnTable = new DataTable();
				switch(operationCode)
				{
					case "Sys_User_Query":			//操作员姓名和权限
						returnTable = Select("User", "UserCode", request.Tables["Operation"].Rows[0]["UserCode"].ToString());
						break;
					case "Sys_Company_Query":
						returnTable = Select("Company", null, null);
						break;
					case "Sys_Material_Query":
						returnTable = Select("Material", null, null);
						break;
					case "Dev_RepairPlan_Query":	//检修计划(按设备编码过滤)及计划材料
						returnTable = Select("Dev_RepairPlan", null, null);
						foreach(DataRow plan in returnTable.Select())
							if(plan["DevCode"].ToString().IndexOf(Condition(request, "DevCode")) < 0)
								plan.Delete();
						returnTable.AcceptChanges();
						result.Tables.Add(Select("Dev_RepairPlanDetail", null, null));
						break;
					case "Sys_BillIDList":			//单据流水号列表,按流水号排序
						returnTable.Columns.Add("ID", typeof(long));
						foreach(DataRow row in Select(Condition(request, "TableName"), null, null).Rows)
							returnTable.Rows.Add(new object[] {row[Condition(request, "FieldName")]});
						returnTable.DefaultView.Sort = "ID";
						returnTable = returnTable.DefaultView.ToTable();
						break;
					case "Sys_GetBillIdCode":		//流水号和单据编号:单据类型+公司+年月+序号
						string prefix = Condition(request, "BillIdNumberCode") + Condition(request, "CompanyID") + DateTime.Parse(Condition(request, "Date")).ToString("yyyyMM");
						returnTable.Columns.Add("ID");
						returnTable.Columns.Add("Code");
						returnTable.Rows.Add(new object[] {NextNumber("BillID").ToString(), prefix + NextNumber(prefix).ToString("0000")});
						break;
					case "Dev_RepairNote_QueryOne":
						returnTable = Select(MainTable, NoteID, FindNote(noteID)[NoteID].ToString());
						if(!returnTable.Columns.Contains("CheckerName"))
							returnTable.Columns.Add("CheckerName");
						DataTable checker = Select("User", "UserCode", returnTable.Rows[0]["Checker"].ToString());
						returnTable.Rows[0]["CheckerName"] = checker.Rows.Count > 0 ? checker.Rows[0]["UserName"] : "";
						result.Tables.Add(returnTable);
						result.Tables.Add(Select(DetailTable, NoteID, noteID));
						returnTable = null;
						break;
					case "Dev_RepairNote_Insert":
						Store(request);
						break;
					case "Dev_RepairNote_Update":
						noteID = request.Tables[MainTable].Rows[0][NoteID].ToString();
						DeleteNote(FindNote(noteID), "修改");
						Store(request);
						break;
					case "Dev_RepairNote_Delete":
						DeleteNote(FindNote(noteID), "删除");
						break;
					case "Dev_RepairNote_Check":		//审核人、审核日期来自条件表,弃审时清空
					case "Dev_RepairNote_AbandonCheck":
						DataRow note = FindNote(noteID);
						note["Checker"] = Condition(request, "Checker");
						note["CheckDate"] = Condition(request, "CheckDate");
						break;
					case "Dev_RepairNote_RepairOver":	//同一检修计划、同一设备已完成的检修记录
						returnTable = Select(MainTable, "RepairPlanCode", Condition(request, "RepairPlanCode"));
						foreach(DataRow row in returnTable.Select())
							if(row["RepairPlanCode"].ToString() == "" || row["DevCode"].ToString() != Condition(request, "DevCode") || row["RepairOverFlag"].ToString() != "1")
								row.Delete();
						returnTable.AcceptChanges();
						break;
					default:
						throw new Exception("应用服务器不支持此操作：" + operationCode);
				}
				if(data.HasChanges())
				{
					data.AcceptChanges();
					data.WriteXml(dataFile);
				}
				if(returnTable != null)		//单据查询的结果为单据主表和明细表
				{
					returnTable.TableName = "ReturnTable";
					result.Tables.Add(returnTable);
				}
				return true;
			}
			catch(Exception ex)
			{
				data.RejectChanges();
				result = new DataSet("OutDataSet");
				result.Tables.Add("Exception").Columns.Add("Message");
				result.Tables["Exception"].Rows.Add(new object[] {ex.Message});
				return false;
			}
		}
		//请求中名为name的查询条件值
		private string Condition(DataSet request, string name)
		{
			if(request.Tables.Contains("QueryCondition"))
				foreach(DataRow row in request.Tables["QueryCondition"].Rows)
					if(row["Name"].ToString() == name)
						return row["Value"].ToString();
			return "";
		}
		//表tableName中字段field等于value的行(field为null时全部)
		private DataTable Select(string tableName, string field, string value)
		{
			if(!data.Tables.Contains(tableName))
				return new DataTable(tableName);
			DataTable table = data.Tables[tableName].Clone();
			foreach(DataRow row in data.Tables[tableName].Rows)
				if(field == null || (row.Table.Columns.Contains(field) && row[field].ToString() == value))
					table.ImportRow(row);
			return table;
		}
		private DataRow FindNote(string noteID)
		{
			if(data.Tables.Contains(MainTable))
				foreach(DataRow row in data.Tables[MainTable].Rows)
					if(row[NoteID].ToString() == noteID)
						return row;
			throw new Exception("单据不存在或已被删除！");
		}
		//删除单据及其材料,已审核的单据不能修改或删除
		private void DeleteNote(DataRow note, string operation)
		{
			if(note["Checker"].ToString() != "")
				throw new Exception("单据已审核,不能" + operation + "！");
			if(data.Tables.Contains(DetailTable))
				foreach(DataRow row in data.Tables[DetailTable].Select())
					if(row[NoteID].ToString() == note[NoteID].ToString())
						row.Delete();
			note.Delete();
		}
		//保存单据主表和材料,材料行记入单据流水号
		private void Store(DataSet request)
		{
			DataTable detail = request.Tables[DetailTable];
			if(!detail.Columns.Contains(NoteID))
				detail.Columns.Add(NoteID);
			foreach(DataRow row in detail.Rows)
				row[NoteID] = request.Tables[MainTable].Rows[0][NoteID];
			data.Merge(request.Tables[MainTable], false, MissingSchemaAction.Add);
			data.Merge(detail, false, MissingSchemaAction.Add);
		}
		//计数器name的下一个号
		private int NextNumber(string name)
		{
			DataTable numberTable = data.Tables["BillNumber"];
			foreach(DataRow row in numberTable.Rows)
				if(row["Name"].ToString() == name)
				{
					row["Value"] = (int.Parse(row["Value"].ToString()) + 1).ToString();
					return int.Parse(row["Value"].ToString());
				}
			numberTable.Rows.Add(new object[] {name, "1"});
			return 1;
		}
	}
}
