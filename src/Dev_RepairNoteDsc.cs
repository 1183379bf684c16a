/*
 * A picker dialog that lists repair plans from the application server, filtered by the device code
 * typed in the box, and hands back the chosen plan with its materials. A query runs on Load and on
 * the query button, which Enter also presses through AcceptButton; each successful query replaces
 * the grid data and planDetailTable. On OK, the current row and the detail rows sharing its
 * RepairPlanCode are copied into SelectData and the dialog closes with OK. Cancel leaves
 * SelectData null.
 */
using System;
using System.Data;
using System.Windows.Forms;

using ZENLEREX.Win.Common;

namespace ZENLEREX.Client.Dev
{
	/// <summary>
	/// 检修记录单引用检修计划窗体,可按设备编码查询。
	/// </summary>
	public class Dev_RepairNoteDsc : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox DevCodeText;
		private System.Windows.Forms.DataGridView PlanGrid;
		/// <summary>
		/// Holds the material rows returned by the last successful query; they are filtered by plan
		/// code only when OK is pressed.
		/// </summary>
		private DataTable planDetailTable;
		/// <summary>
		/// 选中的检修计划:第一张表为计划,第二张表为计划材料;未选择时为null
		/// </summary>
		public DataSet SelectData = null;

		public Dev_RepairNoteDsc()
		{
			Label devCodeLabel = new Label();
			devCodeLabel.Text = "设备编码";
			devCodeLabel.SetBounds(8, 11, 60, 20);
			this.DevCodeText = new TextBox();
			this.DevCodeText.SetBounds(70, 8, 150, 22);
			Button queryButton = new Button();
			queryButton.Text = "查询";
			queryButton.SetBounds(230, 7, 70, 24);
			queryButton.Click += new EventHandler(this.QueryButton_Click);
			this.PlanGrid = new DataGridView();
			this.PlanGrid.SetBounds(8, 38, 464, 220);
			this.PlanGrid.ReadOnly = true;
			this.PlanGrid.AllowUserToAddRows = false;
			this.PlanGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.PlanGrid.MultiSelect = false;
			Button okButton = new Button();
			okButton.Text = "确定";
			okButton.SetBounds(316, 266, 75, 26);
			okButton.Click += new EventHandler(this.OkButton_Click);
			Button cancelButton = new Button();
			cancelButton.Text = "取消";
			cancelButton.SetBounds(397, 266, 75, 26);
			cancelButton.DialogResult = DialogResult.Cancel;
			this.Controls.AddRange(new Control[] {devCodeLabel, this.DevCodeText, queryButton, this.PlanGrid, okButton, cancelButton});
			this.AcceptButton = queryButton;
			this.CancelButton = cancelButton;
			this.ClientSize = new System.Drawing.Size(480, 300);
			this.Text = "引用检修计划";
			this.StartPosition = FormStartPosition.CenterParent;
			// Load reuses the query handler, so the dialog opens with results for an empty device
			// code.
			this.Load += new EventHandler(this.QueryButton_Click);
		}
		//按设备编码查询检修计划
		private void QueryButton_Click(object sender, EventArgs e)
		{
			DataSet inDataSet = new AccessDataSet().CreatInDataSet("Dev_RepairPlan_Query");
			inDataSet.Tables.Add(new AccessDataSet().CreatQueryCondition("DevCode", DevCodeText.Text.Trim()));
			DataSet resultDataSet;
			if(StaticVariable.sZENLEREXWebService.Execute(inDataSet, out resultDataSet))
			{
				planDetailTable = resultDataSet.Tables["Dev_RepairPlanDetail"];
				// Binding replaces the grid columns. The headers are then renamed by position, so
				// the first four returned columns must be plan, name, company and device code, and
				// there must be at least four, or Columns[i] throws.
				PlanGrid.DataSource = resultDataSet.Tables["ReturnTable"];
				string[] captions = {"检修计划", "计划名称", "公司", "设备编码"};
				for(int i = 0; i < captions.Length; i++)
					PlanGrid.Columns[i].HeaderText = captions[i];
			}
			else
				MessageWindow.Show(resultDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
		}
		//取选中的计划及其材料
		private void OkButton_Click(object sender, EventArgs e)
		{
			// The grid allows no new row, so CurrentRow is null only when the grid is empty; OK
			// then does nothing and the dialog stays open.
			if(PlanGrid.CurrentRow == null)
				return;
			// The grid is bound to a DataTable, so each bound item is a DataRowView.
			DataRow planRow = ((DataRowView)PlanGrid.CurrentRow.DataBoundItem).Row;
			SelectData = new DataSet();
			// Clone copies only the schema and the table name; ImportRow then adds a copy of the
			// selected row.
			SelectData.Tables.Add(planRow.Table.Clone());
			SelectData.Tables[0].ImportRow(planRow);
			// ImportRow copies values by column name, so only these five columns are kept from
			// each detail row; a column the source lacks stays null.
			DataTable materialTable = SelectData.Tables.Add("Dev_RepairNoteDetail");
			foreach(string columnName in new string[] {"MaterialCode", "MaterialName", "Price", "ReplaceQuantity", "TotalMoney"})
				materialTable.Columns.Add(columnName);
			foreach(DataRow detailRow in planDetailTable.Rows)
				if(detailRow["RepairPlanCode"].ToString() == planRow["RepairPlanCode"].ToString())
					materialTable.ImportRow(detailRow);
			// Setting DialogResult closes the modal dialog; the caller then reads SelectData.
			this.DialogResult = DialogResult.OK;
		}
	}
}
