/*
 * A drop-down-list combo whose items come from an application-server operation. It shows the
 * result's second column and returns the first as SelectedValue.
 */
using System;
using System.Data;
using System.Windows.Forms;

using ZENLEREX.Win.Common;

namespace ZENLEREX.Win.UserControl
{
	/// <summary>
	/// 单据录入下拉框,SelectedValue为所选项的编码。
	/// </summary>
	public class InputComboBox : System.Windows.Forms.ComboBox
	{
		public InputComboBox()
		{
			// DropDownList allows no free typing, so only listed items can be chosen.
			this.DropDownStyle = ComboBoxStyle.DropDownList;
		}
		/// <summary>
		/// 由应用服务器操作取得下拉项:第一列为编码,第二列为名称
		/// </summary>
		public void DataOperation(string operationCode)
		{
			DataSet resultDataSet;
			// On failure the server's message is shown and the combo keeps whatever items it had,
			// which is none on first load.
			if(StaticVariable.sZENLEREXWebService.Execute(new AccessDataSet().CreatInDataSet(operationCode), out resultDataSet))
			{
				DataTable itemTable = resultDataSet.Tables["ReturnTable"];
				// The result needs at least two columns, with the code first and the name second.
				this.DisplayMember = itemTable.Columns[1].ColumnName;
				this.ValueMember = itemTable.Columns[0].ColumnName;
				this.DataSource = itemTable;
			}
			else
				MessageWindow.Show(resultDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
		}
	}
}
