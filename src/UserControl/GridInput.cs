/*
 * A detail-entry grid with a totals label docked below it. SetStyle builds the columns from the
 * style's Column elements and records which columns are summed and which single column drives a
 * lookup. SetData and GetData move rows between DataTables and the grid. After each cell edit,
 * handled one message later, the lookup column fills its sibling columns from a server table
 * fetched once; then RowChange is raised and the totals are recomputed.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.Xml;

using C1.Win.C1FlexGrid;

using ZENLEREX.Win.Common;

namespace ZENLEREX.Win.UserControl
{
	/// <summary>
	/// 单据明细录入表格,下方为合计行。
	/// </summary>
	public class GridInput : System.Windows.Forms.UserControl
	{
		public delegate void RowChangeEventHandler(object sender, RowChangeEventArgs e);
		/// <summary>
		/// 单元格编辑完成事件参数
		/// </summary>
		public class RowChangeEventArgs : EventArgs
		{
			public string ColumnName;
			public int Row;
			public RowChangeEventArgs(string columnName, int row)
			{
				ColumnName = columnName;
				Row = row;
			}
		}
		/// <summary>
		/// 单元格编辑完成
		/// </summary>
		public event RowChangeEventHandler RowChange;
		/// <summary>
		/// 引用数据过程中不触发编辑事件
		/// </summary>
		public bool ReferenceDataOperation = false;
		//明细数据表名
		public string TableName;
		private C1FlexGrid gridData = new C1FlexGrid();
		private Label sumLabel = new Label();
		//合计列
		private ArrayList sumColumns = new ArrayList();
		//参照列及其参照数据
		private string lookupColumn, lookupOperation;
		/// <summary>
		/// Only one lookup column is kept; if several columns carry Lookup, the last one wins. The
		/// table is fetched on the first edit of that column and kept for the control's life, so
		/// later server changes are not seen.
		/// </summary>
		private DataTable lookupTable;

		public GridInput()
		{
			gridData.Dock = DockStyle.Fill;
			gridData.CellEndEdit += new DataGridViewCellEventHandler(gridData_CellEndEdit);
			gridData.RowsRemoved += new DataGridViewRowsRemovedEventHandler(gridData_RowsRemoved);
			sumLabel.Dock = DockStyle.Bottom;
			this.Controls.Add(gridData);
			this.Controls.Add(sumLabel);
		}
		/// <summary>
		/// 按单据样式设置表格:表名、列标题、只读列、参照列和合计列
		/// </summary>
		public void SetStyle(XmlElement gridStyle)
		{
			this.Name = gridStyle.GetAttribute("Name");
			TableName = gridStyle.GetAttribute("TableName");
			foreach(XmlElement column in gridStyle.SelectNodes("Column"))
			{
				string columnName = column.GetAttribute("Name");
				// Columns are added untyped, by name and caption.
				gridData.Columns.Add(columnName, column.GetAttribute("Caption"));
				gridData.Columns[columnName].ReadOnly = column.GetAttribute("ReadOnly") == "1";
				if(column.GetAttribute("Sum") == "1")
					sumColumns.Add(columnName);
				if(column.GetAttribute("Lookup") != "")
				{
					lookupColumn = columnName;
					lookupOperation = column.GetAttribute("Lookup");
				}
			}
			// Shows the label with zero sums before any rows exist.
			SumOperation();
		}
		/// <summary>
		/// 单元格的值,空单元格为null
		/// </summary>
		public object this[int row, string columnName]
		{
			get
			{
				object cellValue = gridData.Rows[row].Cells[columnName].Value;
				// Null, DBNull and empty strings all read as null, so callers need only one test
				// for an empty cell.
				if(cellValue == null || cellValue == DBNull.Value || cellValue.ToString() == "")
					return null;
				return cellValue;
			}
			// The setter stores the value as given, including null or DBNull.
			set { gridData.Rows[row].Cells[columnName].Value = value; }
		}
		/// <summary>
		/// 浏览时只读,新增和修改时可增删改明细行
		/// </summary>
		public bool ReadOnly
		{
			get { return gridData.ReadOnly; }
			set
			{
				gridData.ReadOnly = value;
				// Adding and deleting rows follow the read-only state, so browse mode shows no
				// new-row placeholder.
				gridData.AllowUserToAddRows = !value;
				gridData.AllowUserToDeleteRows = !value;
			}
		}
		/// <summary>
		/// 明细数据,不含空行
		/// </summary>
		public DataTable GetData()
		{
			DataTable gridTable = new DataTable(TableName);
			foreach(DataGridViewColumn column in gridData.Columns)
				gridTable.Columns.Add(column.Name);
			foreach(DataGridViewRow row in gridData.Rows)
			{
				DataRow dataRow = gridTable.NewRow();
				bool empty = true;
				// The new-row placeholder is skipped, and a row with every cell empty is dropped.
				// With columns A and B, a row holding only B = 5 becomes a data row with A null
				// and B 5.
				foreach(DataGridViewColumn column in gridData.Columns)
					if(this[row.Index, column.Name] != null && !row.IsNewRow)
					{
						dataRow[column.Name] = this[row.Index, column.Name];
						empty = false;
					}
				if(!empty)
					gridTable.Rows.Add(dataRow);
			}
			return gridTable;
		}
		/// <summary>
		/// 以数据表填充明细行(null时清空),并合计
		/// </summary>
		public void SetData(DataTable gridTable)
		{
			gridData.Rows.Clear();
			if(gridTable != null)
				foreach(DataRow dataRow in gridTable.Rows)
				{
					int row = gridData.Rows.Add();
					// Only columns present in both the grid and the table are filled. Setting
					// Value in code does not end a cell edit, so no lookup or RowChange runs while
					// filling.
					foreach(DataGridViewColumn column in gridData.Columns)
						if(gridTable.Columns.Contains(column.Name))
							this[row, column.Name] = dataRow[column.Name];
				}
			SumOperation();
		}
		/// <summary>
		/// 合计
		/// </summary>
		public void SumOperation()
		{
			string sumText = "合计";
			foreach(string columnName in sumColumns)
			{
				decimal sum = 0;
				foreach(DataGridViewRow row in gridData.Rows)
					if(this[row.Index, columnName] != null && !row.IsNewRow)
						sum += Decimal.Parse(this[row.Index, columnName].ToString());
				// Every filled cell must parse as a decimal in the current culture, or
				// Decimal.Parse throws. Cells 2.5 and 3 add to 5.5, shown after the column
				// caption.
				sumText += "    " + gridData.Columns[columnName].HeaderText + ": " + sum.ToString();
			}
			sumLabel.Text = sumText;
		}
		//删除明细行后重新合计(释放表格时除外)
		private void gridData_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
		{
			if(!Disposing)
				SumOperation();
		}
		/// <summary>
		/// BeginInvoke queues CellEditChange on the UI thread, so it runs after this event returns.
		/// </summary>
		private void gridData_CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			//新行的编辑值在本事件之后才提交,提交后再处理
			BeginInvoke(new DataGridViewCellEventHandler(CellEditChange), new object[] {sender, e});
		}
		private void CellEditChange(object sender, DataGridViewCellEventArgs e)
		{
			// ReferenceDataOperation being true skips the lookup fill, RowChange and the new
			// totals.
			if(ReferenceDataOperation)
				return;
			string columnName = gridData.Columns[e.ColumnIndex].Name;
			//参照列:带出参照数据中同名列的值,无此编码时清空
			if(columnName == lookupColumn)
			{
				if(lookupTable == null)
				{
					DataSet resultDataSet;
					// The lookup data is ReturnTable from the operation named in the style's
					// Lookup attribute.
					StaticVariable.sZENLEREXWebService.Execute(new AccessDataSet().CreatInDataSet(lookupOperation), out resultDataSet);
					lookupTable = resultDataSet.Tables["ReturnTable"];
				}
				DataRow lookupRow = null;
				// The last row whose lookup-column value equals the trimmed cell text wins; an
				// empty cell matches nothing.
				foreach(DataRow dataRow in lookupTable.Rows)
					if(this[e.RowIndex, columnName] != null && dataRow[columnName].ToString() == this[e.RowIndex, columnName].ToString().Trim())
						lookupRow = dataRow;
				// Copies every other lookup column that the grid also has into this row, or nulls
				// it when nothing matched. With lookup columns Code, Name and Price and grid
				// columns Code, Name and Qty, a found code sets only Name.
				foreach(DataColumn column in lookupTable.Columns)
					if(column.ColumnName != columnName && gridData.Columns.Contains(column.ColumnName))
						this[e.RowIndex, column.ColumnName] = lookupRow == null ? null : lookupRow[column];
			}
			// Raised after the lookup fill, so handlers see the filled cells; totals are
			// recomputed last, after any changes the handlers make.
			if(RowChange != null)
				RowChange(this, new RowChangeEventArgs(columnName, e.RowIndex));
			SumOperation();
		}
	}
}
