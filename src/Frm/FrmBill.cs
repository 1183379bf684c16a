/*
 * Base form for a bill screen. On load it reads an XML style from an embedded resource and builds
 * one labelled input control per Field element, three per row, with a GridInput for the detail
 * lines below. An operation state (0 add, 1 edit, 2 browse) decides which controls are editable. A
 * list of bill IDs and a current index are shared by the navigation methods, QueryCondition and
 * the save and delete requests. The navigation methods only move the index; QueryOperation then
 * fetches that bill and BillBrowseData shows it. Every server request is built through Execute.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.Xml;

using ZENLEREX.Win.Common;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Win.Frm
{
	/// <summary>
	/// 单据基础窗体:按单据样式生成录入控件,管理操作状态、单据定位和应用服务器请求。
	/// </summary>
	public class FrmBill : System.Windows.Forms.Form
	{
		protected System.Windows.Forms.ImageList imageListBase;
		protected System.Windows.Forms.ToolBar toolBarBase;

		public string BillCodeObjectCode { get; set; }					//单据编号录入项
		public string BillIdNumberCode { get; set; }					//单据类型号
		public string BillIDObjectCode { get; set; }					//流水号录入项
		public string CheckObjectCode { get; set; }						//审核人录入项
		public string GetKyYearPeriodDateObjectCode { get; set; }		//生成单据编号所用的日期录入项
		public string InputTextStylesCode { get; set; }					//单据样式
		public string QueryConditionObjectCode { get; set; }			//查询条件录入项
		public string ServerAbandonCheckOperationObjectCode { get; set; }
		public string ServerCheckOperationObjectCode { get; set; }
		public string ServerDelOperationObjectCode { get; set; }
		public string ServerInsertOperationObjectCode { get; set; }
		public string ServerQueryOperationObjectCode { get; set; }
		public string ServerUpdateOperationObjectCode { get; set; }
		/// <summary>
		/// When true, OnLoad asks the server for the bill ID list; otherwise the list starts empty.
		/// </summary>
		public bool NotBillList { get; set; }							//窗体自行取得单据列表
		public bool Copy { get; set; }									//其他功能复制的数据
		/// <summary>
		/// Set from the style's MainTableName attribute in OnLoad. It names the main table in
		/// GetBillData and the table that SaveOperation sends.
		/// </summary>
		public string MainTableName { get; private set; }
		public string GridInputName { get; private set; }

		/// <summary>
		/// 操作状态改变
		/// </summary>
		public event EventHandler OperationStateChange;
		/// <summary>
		/// 明细表格单元格编辑完成
		/// </summary>
		public event GridInput.RowChangeEventHandler InputGridCellEditChange;

		//操作状态:0增加,1修改,2浏览
		private int operationState = 2;
		//单据样式中的录入项
		private ArrayList fields = new ArrayList();
		private GridInput gridInput;
		//单据流水号列表及当前单据位置
		private ArrayList billIDList = new ArrayList();
		/// <summary>
		/// This is -1 while the list is empty; otherwise it indexes billIDList, and QueryCondition
		/// turns it into the current bill's query.
		/// </summary>
		private int billIndex = -1;

		public FrmBill()
		{
			this.imageListBase = new System.Windows.Forms.ImageList();
			this.toolBarBase = new System.Windows.Forms.ToolBar();
			this.toolBarBase.ImageList = this.imageListBase;
			this.toolBarBase.ShowToolTips = true;
			this.Controls.Add(this.toolBarBase);
			// KeyPreview lets the form see F1 in OnKeyDown before the focused control does.
			this.KeyPreview = true;
		}

		protected override void OnLoad(EventArgs e)
		{
			//无工具按钮图片时按钮只显示文字,加大以显示全文字
			if(imageListBase.Images.Count == 0)
				toolBarBase.ButtonSize = new System.Drawing.Size(40, 40);
			//按单据样式生成录入控件,每行三项
			XmlDocument billStyle = new XmlDocument();
			// The resource name is InputTextStylesCode + ".xml", looked up in the assembly of the
			// runtime type. If it is missing, the stream is null and Load throws.
			billStyle.Load(GetType().Assembly.GetManifestResourceStream(InputTextStylesCode + ".xml"));
			MainTableName = billStyle.DocumentElement.GetAttribute("MainTableName");
			int top = toolBarBase.Height + 8;
			foreach(XmlElement field in billStyle.DocumentElement.SelectNodes("Field"))
			{
				Label caption = new Label();
				caption.Text = field.GetAttribute("Caption");
				// With n = fields.Count before this field is added, the column is n % 3 and the
				// row is n / 3. The fifth field (n = 4) lands in column 1, row 1, with its label
				// at x = 232, y = top + 31.
				caption.SetBounds(8 + fields.Count % 3 * 224, top + fields.Count / 3 * 28 + 3, 72, 20);
				Control input;
				// Kind "combo" and "check" get their own controls; any other kind, including date
				// and number, becomes a text box.
				if(field.GetAttribute("Kind") == "combo")
					input = new InputComboBox();
				else if(field.GetAttribute("Kind") == "check")
					input = new InputCheckBox();
				else
					input = new MyInputText();
				input.Name = field.GetAttribute("Name");
				input.SetBounds(80 + fields.Count % 3 * 224, top + fields.Count / 3 * 28, 140, 22);
				this.Controls.Add(caption);
				this.Controls.Add(input);
				// Each combo fetches its items from the server here, so every combo field costs
				// one request at load.
				if(input is InputComboBox)
					((InputComboBox)input).DataOperation(field.GetAttribute("Operation"));
				// fields keeps the XML elements, not the controls; other methods find each control
				// by its Name attribute through FindControl.
				fields.Add(field);
			}
			gridInput = new GridInput();
			gridInput.SetStyle((XmlElement)billStyle.DocumentElement.SelectSingleNode("Grid"));
			GridInputName = gridInput.Name;
			// (n + 2) / 3 rounds up to whole rows: 7 fields make 3 rows, so the grid starts 84 + 4
			// pixels further down.
			top += (fields.Count + 2) / 3 * 28 + 4;
			gridInput.SetBounds(8, top, ClientSize.Width - 16, ClientSize.Height - top - 8);
			gridInput.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			gridInput.RowChange += new GridInput.RowChangeEventHandler(gridInput_RowChange);
			this.Controls.Add(gridInput);
			//取得单据流水号列表,定位末张
			DataSet resultDataSet;
			// The server is asked for the column named by BillIDObjectCode in table MainTableName.
			// A failed request leaves the list empty without a message.
			if(NotBillList && Execute("Sys_BillIDList", out resultDataSet, new AccessDataSet().CreatQueryCondition("TableName", MainTableName, "FieldName", BillIDObjectCode)))
				foreach(DataRow row in resultDataSet.Tables["ReturnTable"].Rows)
					billIDList.Add(row["ID"].ToString());
			// Points at the last ID, or at -1 when the list is empty.
			billIndex = billIDList.Count - 1;
			// SetInputState reads fields and gridInput, so it must run after both are built.
			SetInputState();
			base.OnLoad(e);
		}
		/// <summary>
		/// F1:系统帮助,列出工具按钮及其说明
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			if(e.KeyCode == Keys.F1)
			{
				string helpText = "工具按钮:";
				// Only buttons that carry a Tag are listed.
				foreach(ToolBarButton button in toolBarBase.Buttons)
					if(button.Tag != null)
						helpText += "\n" + button.Text + "    " + button.ToolTipText;
				MessageWindow.Show(helpText, "系统帮助", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			base.OnKeyDown(e);
		}
		/// <summary>
		/// 操作状态:0增加,1修改,2浏览;设置后准备录入控件并触发OperationStateChange
		/// </summary>
		public int OperationState
		{
			get { return operationState; }
			set
			{
				// Stored first because SetInputState reads the field.
				operationState = value;
				if(value == 0)	//新增:清空录入控件,可编辑项取默认值
				{
					// A new bill starts from blank controls and an empty grid. Fields not marked
					// ReadOnly then get defaults: today as yyyy-MM-dd for dates, 0 for numbers,
					// and the first item for combos. ReadOnly fields stay blank.
					BillInputControlResume();
					foreach(XmlElement field in fields)
						if(field.GetAttribute("ReadOnly") != "1")
							switch(field.GetAttribute("Kind"))
							{
								case "date":
									SetValue(field.GetAttribute("Name"), StaticVariable.NewDateTime.ToString("yyyy-MM-dd"));
									break;
								case "number":
									SetValue(field.GetAttribute("Name"), "0");
									break;
								case "combo":
									// A combo with no items keeps the -1 index left by the reset.
									if(((InputComboBox)FindControl(field.GetAttribute("Name"))).Items.Count > 0)
										((InputComboBox)FindControl(field.GetAttribute("Name"))).SelectedIndex = 0;
									break;
							}
				}
				SetInputState();
				// The event is raised on every set, even when the value is unchanged.
				if(OperationStateChange != null)
					OperationStateChange(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// 当前单据的查询条件,无当前单据时为null
		/// </summary>
		public DataTable QueryCondition
		{
			get
			{
				if(billIndex < 0)
					return null;
				// Builds a fresh table on each read: one row named by QueryConditionObjectCode,
				// with the current bill ID as its value.
				return new AccessDataSet().CreatQueryCondition(QueryConditionObjectCode, billIDList[billIndex].ToString());
			}
		}
		/// <summary>
		/// 录入控件的值组成的单据数据:主表一行,明细表为表格各行
		/// </summary>
		public DataSet GetBillData
		{
			get
			{
				DataSet billData = new DataSet();
				// The main table's columns follow the style's field order and all hold strings:
				// combos give SelectedValue, check boxes give 1 or 0.
				DataTable mainTable = billData.Tables.Add(MainTableName);
				foreach(XmlElement field in fields)
					mainTable.Columns.Add(field.GetAttribute("Name"));
				DataRow mainRow = mainTable.NewRow();
				foreach(XmlElement field in fields)
					mainRow[field.GetAttribute("Name")] = GetValue(field.GetAttribute("Name"));
				mainTable.Rows.Add(mainRow);
				// The grid rows are added as a table named by the grid's TableName, which is where
				// SaveOperation looks for them.
				billData.Tables.Add(gridInput.GetData());
				return billData;
			}
		}
		public Control FindControl(string name)
		{
			// Searches child controls recursively by Name and returns the first match, or null
			// when there is none.
			Control[] found = this.Controls.Find(name, true);
			return found.Length > 0 ? found[0] : null;
		}
		#region 单据定位
		/// <summary>
		/// These methods only move billIndex and return whether it moved; fetching and showing the
		/// bill is up to the caller.
		/// </summary>
		public bool HeadPage()
		{
			if(billIDList.Count == 0)
				return false;
			billIndex = 0;
			return true;
		}
		public bool EndPage()
		{
			if(billIDList.Count == 0)
				return false;
			billIndex = billIDList.Count - 1;
			return true;
		}
		/// <summary>
		/// Moves to the previous bill; returns false at the first bill or when the list is empty
		/// (index -1).
		/// </summary>
		public bool TopPage()
		{
			if(billIndex <= 0)
				return false;
			billIndex--;
			return true;
		}
		/// <summary>
		/// Moves to the next bill; returns false at the last bill or when the list is empty.
		/// </summary>
		public bool DownPage()
		{
			if(billIndex < 0 || billIndex >= billIDList.Count - 1)
				return false;
			billIndex++;
			return true;
		}
		#endregion
		#region 应用服务器请求
		public bool QueryOperation(string operationCode, out DataSet resultDataSet)
		{
			// resultDataSet stays null when there is no current bill.
			resultDataSet = null;
			if(QueryCondition == null)
				return false;
			return Execute(operationCode, out resultDataSet, QueryCondition);
		}
		public bool SaveOperation(string operationCode, DataSet billData, out DataSet resultDataSet)
		{
			// billData must hold both tables under these names, as GetBillData builds them.
			if(!Execute(operationCode, out resultDataSet, billData.Tables[MainTableName], billData.Tables[gridInput.TableName]))
				return false;
			// Only a save in add state appends an ID. The ID is read from the BillIDObjectCode
			// control, so that control must already hold the new ID, for example from
			// GetBillIdCode. The operation state itself is not changed here.
			if(operationState == 0)	//新增的单据成为当前单据
			{
				billIDList.Add(FindControl(BillIDObjectCode).Text);
				billIndex = billIDList.Count - 1;
			}
			return true;
		}
		public bool DeleteOperation(string operationCode, out DataSet resultDataSet)
		{
			// Needs a current bill (billIndex >= 0), because the request carries QueryCondition.
			if(!Execute(operationCode, out resultDataSet, QueryCondition))
				return false;
			//下一张成为当前单据,否则上一张
			billIDList.RemoveAt(billIndex);
			// Deleting index 2 of 5 leaves index 2 on what was the fourth bill. Deleting index 4
			// of 5 leaves Count 4, so the index drops to 3. Deleting the only bill gives -1.
			if(billIndex == billIDList.Count)
				billIndex--;
			return true;
		}
		public bool CheckOperation(string operationCode, DataTable checkDataTable, out DataSet resultDataSet)
		{
			return Execute(operationCode, out resultDataSet, checkDataTable);
		}
		/// <summary>
		/// 取得新单据的流水号和单据编号
		/// </summary>
		public bool GetBillIdCode(string companyID, string billIdNumberCode, string date, string other, bool flag, out string billID, out string billCode)
		{
			DataSet resultDataSet;
			billID = billCode = "";
			// flag is sent as its ToString, "True" or "False". On failure the server's message is
			// shown and both outputs stay empty.
			if(!Execute("Sys_GetBillIdCode", out resultDataSet, new AccessDataSet().CreatQueryCondition("CompanyID", companyID, "BillIdNumberCode", billIdNumberCode, "Date", date, "Other", other, "Flag", flag.ToString())))
			{
				MessageWindow.Show(resultDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				return false;
			}
			// Both values come from the first row of ReturnTable.
			billID = resultDataSet.Tables["ReturnTable"].Rows[0]["ID"].ToString();
			billCode = resultDataSet.Tables["ReturnTable"].Rows[0]["Code"].ToString();
			return true;
		}
		private bool Execute(string operationCode, out DataSet resultDataSet, params DataTable[] tables)
		{
			// Each table is copied because a DataTable can belong to only one DataSet; adding the
			// caller's own table, such as one inside billData, would throw.
			DataSet inDataSet = new AccessDataSet().CreatInDataSet(operationCode);
			foreach(DataTable table in tables)
				inDataSet.Tables.Add(table.Copy());
			return StaticVariable.sZENLEREXWebService.Execute(inDataSet, out resultDataSet);
		}
		#endregion
		#region 录入控件
		/// <summary>
		/// 显示单据数据;引用数据(reference为true)只填写数据中有的项
		/// </summary>
		public void BillBrowseData(DataSet billData, bool reference)
		{
			DataTable mainTable = billData.Tables[MainTableName];
			// Main values come from row 0 only. With reference false, fields missing from the data
			// are blanked; with reference true they keep their current value, so referenced data
			// fills only part of a bill.
			if(mainTable != null && mainTable.Rows.Count > 0)
				foreach(XmlElement field in fields)
					if(mainTable.Columns.Contains(field.GetAttribute("Name")))
						SetValue(field.GetAttribute("Name"), mainTable.Rows[0][field.GetAttribute("Name")].ToString());
					else if(!reference)
						SetValue(field.GetAttribute("Name"), "");
			// With reference false the grid is always reset, and a missing detail table (null)
			// clears it. With reference true the grid changes only if the data has the detail
			// table.
			if(billData.Tables.Contains(gridInput.TableName) || !reference)
				gridInput.SetData(billData.Tables[gridInput.TableName]);
		}
		/// <summary>
		/// 清空录入控件和表格
		/// </summary>
		public void BillInputControlResume()
		{
			foreach(XmlElement field in fields)
				SetValue(field.GetAttribute("Name"), "");
			gridInput.SetData(null);
		}
		/// <summary>
		/// 数据合法性检查:必录项不能为空,日期和数字项格式正确
		/// </summary>
		public bool BillDataValidity()
		{
			foreach(XmlElement field in fields)
			{
				string value = GetValue(field.GetAttribute("Name")).Trim();
				string message = null;
				DateTime dateValue;
				decimal numberValue;
				// Checks run in style order and stop at the first failing field, which gets focus.
				// The value is trimmed, so spaces alone count as empty, and blank optional fields
				// skip the format checks. Parsing uses the current culture.
				if(field.GetAttribute("Required") == "1" && value == "")
					message = "\"" + field.GetAttribute("Caption") + "\"不能为空！";
				else if(value != "" && field.GetAttribute("Kind") == "date" && !DateTime.TryParse(value, out dateValue))
					message = "\"" + field.GetAttribute("Caption") + "\"不是正确的日期！";
				else if(value != "" && field.GetAttribute("Kind") == "number" && !Decimal.TryParse(value, out numberValue))
					message = "\"" + field.GetAttribute("Caption") + "\"不是正确的数字！";
				if(message != null)
				{
					MessageWindow.Show(message,StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
					FindControl(field.GetAttribute("Name")).Focus();
					return false;
				}
			}
			return true;
		}
		//浏览时只读,新增和修改时样式中非只读的项可编辑
		private void SetInputState()
		{
			foreach(XmlElement field in fields)
			{
				Control input = FindControl(field.GetAttribute("Name"));
				// A field is editable only outside browse state and when the style does not mark
				// it ReadOnly="1". Text boxes become read-only; other controls are disabled.
				bool editable = operationState != 2 && field.GetAttribute("ReadOnly") != "1";
				if(input is MyInputText)
					((MyInputText)input).ReadOnly = !editable;
				else
					input.Enabled = editable;
			}
			gridInput.ReadOnly = operationState == 2;
		}
		private string GetValue(string name)
		{
			Control input = FindControl(name);
			// A combo with no selection gives ""; otherwise it gives the code from its ValueMember
			// column.
			if(input is InputComboBox)
				return ((InputComboBox)input).SelectedValue == null ? "" : ((InputComboBox)input).SelectedValue.ToString();
			if(input is InputCheckBox)
				return ((InputCheckBox)input).Checked ? "1" : "0";
			return input.Text;
		}
		private void SetValue(string name, string value)
		{
			Control input = FindControl(name);
			if(input is InputComboBox)
			{
				((InputComboBox)input).SelectedIndex = -1;
				// An empty value leaves the combo with no selection. A check box is ticked only by
				// "1".
				if(value != "")
					((InputComboBox)input).SelectedValue = value;
			}
			else if(input is InputCheckBox)
				((InputCheckBox)input).Checked = value == "1";
			else
				input.Text = value;
		}
		private void gridInput_RowChange(object sender, GridInput.RowChangeEventArgs e)
		{
			// Forwards the grid's edit event with the grid itself as sender.
			if(InputGridCellEditChange != null)
				InputGridCellEditChange(sender, e);
		}
		#endregion
	}
}
