/*
 * Edits one equipment repair note in a bill form. Toolbar clicks and shortcut keys move the base
 * form between state 0 (add), 1 (edit) and 2 (browse) through base.OperationState. The
 * state-change handler then re-enables buttons with ToolState and narrows the approval buttons
 * with ToolStateData. Loading, saving, deleting, approving and un-approving each call the base
 * class with the server operation codes set in InitializeComponent, and show any returned
 * exception message. Grid edits recompute each line's total. New notes are refused when the server
 * reports that their repair plan is already completed.
 */
using System;
using System.Data;
using System.Windows.Forms;

using C1.Win.C1FlexGrid;

using ZENLEREX.Win.Common;
using ZENLEREX.Win.UserControl;

namespace ZENLEREX.Client.Dev
{
	/// <summary>
	/// 检修记录单据窗体。
	/// </summary>
	public class Dev_RepairNoteBill : ZENLEREX.Win.Frm.FrmBill
	{
		/// <summary>
		/// Each button's Tag string is the key that toolBarBase_ButtonClick and SecurityOperation
		/// switch on, so a renamed Tag must also be renamed in both switches; the four separator
		/// buttons carry no Tag.
		/// </summary>
		private System.Windows.Forms.ToolBarButton AddButton;
		private System.Windows.Forms.ToolBarButton UpdateButton;
		private System.Windows.Forms.ToolBarButton DelButton;
		private System.Windows.Forms.ToolBarButton SaveButton;
		private System.Windows.Forms.ToolBarButton QuitButton;
		private System.Windows.Forms.ToolBarButton toolBarButton1;
		private System.Windows.Forms.ToolBarButton HeadRowButton;
		private System.Windows.Forms.ToolBarButton TopRowButton;
		private System.Windows.Forms.ToolBarButton DownRowButton;
		private System.Windows.Forms.ToolBarButton EndRowButton;
		private System.Windows.Forms.ToolBarButton toolBarButton2;
		private System.Windows.Forms.ToolBarButton ExitButton;
		private System.Windows.Forms.ToolBarButton toolBarButton3;
		private System.Windows.Forms.ToolBarButton AbandonCheckButton;
		private System.Windows.Forms.ToolBarButton CheckButton;
		private System.Windows.Forms.ToolBarButton SysHelpButton;
		private System.Windows.Forms.ToolBarButton QuoteButton;
		private System.Windows.Forms.ToolBarButton toolBarButton4;
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public Dev_RepairNoteBill()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 窗体设计器生成的代码
		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Dev_RepairNoteBill));
			this.AddButton = new System.Windows.Forms.ToolBarButton();
			this.UpdateButton = new System.Windows.Forms.ToolBarButton();
			this.DelButton = new System.Windows.Forms.ToolBarButton();
			this.SaveButton = new System.Windows.Forms.ToolBarButton();
			this.QuitButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton1 = new System.Windows.Forms.ToolBarButton();
			this.HeadRowButton = new System.Windows.Forms.ToolBarButton();
			this.TopRowButton = new System.Windows.Forms.ToolBarButton();
			this.DownRowButton = new System.Windows.Forms.ToolBarButton();
			this.EndRowButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton2 = new System.Windows.Forms.ToolBarButton();
			this.ExitButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton3 = new System.Windows.Forms.ToolBarButton();
			this.AbandonCheckButton = new System.Windows.Forms.ToolBarButton();
			this.CheckButton = new System.Windows.Forms.ToolBarButton();
			this.SysHelpButton = new System.Windows.Forms.ToolBarButton();
			this.QuoteButton = new System.Windows.Forms.ToolBarButton();
			this.toolBarButton4 = new System.Windows.Forms.ToolBarButton();
			// 
			// imageListBase
			// 
			this.imageListBase.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListBase.ImageStream")));
			// 
			// toolBarBase
			// 
			this.toolBarBase.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																							this.AddButton,
																							this.UpdateButton,
																							this.DelButton,
																							this.SaveButton,
																							this.QuitButton,
																							this.toolBarButton3,
																							this.QuoteButton,
																							this.toolBarButton4,
																							this.CheckButton,
																							this.AbandonCheckButton,
																							this.toolBarButton1,
																							this.HeadRowButton,
																							this.TopRowButton,
																							this.DownRowButton,
																							this.EndRowButton,
																							this.toolBarButton2,
																							this.SysHelpButton,
																							this.ExitButton});
			this.toolBarBase.ButtonSize = new System.Drawing.Size(27, 26);
			this.toolBarBase.Name = "toolBarBase";
			this.toolBarBase.Size = new System.Drawing.Size(678, 43);
			this.toolBarBase.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarBase_ButtonClick);
			// 
			// AddButton
			// 
			this.AddButton.ImageIndex = 0;
			this.AddButton.Tag = "AddButton";
			this.AddButton.Text = "新增";
			this.AddButton.ToolTipText = "新增一张单据(F5)";
			// 
			// UpdateButton
			// 
			this.UpdateButton.ImageIndex = 1;
			this.UpdateButton.Tag = "UpdateButton";
			this.UpdateButton.Text = "修改";
			this.UpdateButton.ToolTipText = "修改当前单据(F3)";
			// 
			// DelButton
			// 
			this.DelButton.ImageIndex = 3;
			this.DelButton.Tag = "DelButton";
			this.DelButton.Text = "删除";
			// 
			// SaveButton
			// 
			this.SaveButton.ImageIndex = 2;
			this.SaveButton.Tag = "SaveButton";
			this.SaveButton.Text = "保存";
			this.SaveButton.ToolTipText = "保存单据(F6)";
			// 
			// QuitButton
			// 
			this.QuitButton.ImageIndex = 4;
			this.QuitButton.Tag = "QuitButton";
			this.QuitButton.Text = "放弃";
			// 
			// toolBarButton1
			// 
			this.toolBarButton1.Pushed = true;
			this.toolBarButton1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// HeadRowButton
			// 
			this.HeadRowButton.ImageIndex = 8;
			this.HeadRowButton.Tag = "HeadRowButton";
			this.HeadRowButton.Text = "首张";
			this.HeadRowButton.ToolTipText = "定位首张单据(Ctrl+Home)";
			// 
			// TopRowButton
			// 
			this.TopRowButton.ImageIndex = 9;
			this.TopRowButton.Tag = "TopRowButton";
			this.TopRowButton.Text = "上张";
			this.TopRowButton.ToolTipText = "定位上张单据(Ctrl+PageUp)";
			// 
			// DownRowButton
			// 
			this.DownRowButton.ImageIndex = 10;
			this.DownRowButton.Tag = "DownRowButton";
			this.DownRowButton.Text = "下张";
			this.DownRowButton.ToolTipText = "定位下张单据(Ctrl+PageDown)";
			// 
			// EndRowButton
			// 
			this.EndRowButton.ImageIndex = 11;
			this.EndRowButton.Tag = "EndRowButton";
			this.EndRowButton.Text = "末张";
			this.EndRowButton.ToolTipText = "定位末张单据(Ctrl+End)";
			// 
			// toolBarButton2
			// 
			this.toolBarButton2.Pushed = true;
			this.toolBarButton2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// ExitButton
			// 
			this.ExitButton.ImageIndex = 13;
			this.ExitButton.Tag = "ExitButton";
			this.ExitButton.Text = "退出";
			// 
			// toolBarButton3
			// 
			this.toolBarButton3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// AbandonCheckButton
			// 
			this.AbandonCheckButton.ImageIndex = 6;
			this.AbandonCheckButton.Tag = "AbandonCheckButton";
			this.AbandonCheckButton.Text = "弃审";
			// 
			// CheckButton
			// 
			this.CheckButton.ImageIndex = 5;
			this.CheckButton.Tag = "CheckButton";
			this.CheckButton.Text = "审核";
			// 
			// SysHelpButton
			// 
			this.SysHelpButton.ImageIndex = 12;
			this.SysHelpButton.Tag = "SysHelpButton";
			this.SysHelpButton.Text = "帮助";
			this.SysHelpButton.ToolTipText = "系统帮助信息(F1)";
			// 
			// QuoteButton
			// 
			this.QuoteButton.ImageIndex = 16;
			this.QuoteButton.Tag = "QuoteButton";
			this.QuoteButton.Text = "引用";
			// 
			// toolBarButton4
			// 
			this.toolBarButton4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// Dev_RepairNoteBill
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.BillCodeObjectCode = "RepairNoteCode";
			this.BillIdNumberCode = "2307";
			this.BillIDObjectCode = "RepairNoteMainID";
			this.CheckObjectCode = "Checker";
			this.ClientSize = new System.Drawing.Size(680, 403);
			this.GetKyYearPeriodDateObjectCode = "RepairTimeEnd";
			this.InputTextStylesCode = "Dev_RepairNoteBill";
			this.Name = "Dev_RepairNoteBill";
			this.QueryConditionObjectCode = "RepairNoteMainID";
			this.ServerAbandonCheckOperationObjectCode = "Dev_RepairNote_AbandonCheck";
			this.ServerCheckOperationObjectCode = "Dev_RepairNote_Check";
			this.ServerDelOperationObjectCode = "Dev_RepairNote_Delete";
			this.ServerInsertOperationObjectCode = "Dev_RepairNote_Insert";
			this.ServerQueryOperationObjectCode = "Dev_RepairNote_QueryOne";
			this.ServerUpdateOperationObjectCode = "Dev_RepairNote_Update";
			this.Text = "FrmBill---新增";
			this.InputGridCellEditChange += new ZENLEREX.Win.UserControl.GridInput.RowChangeEventHandler(this.Dev_RepairNoteBill_InputGridCellEditChange);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Dev_RepairNoteBill_KeyDown);
			this.OperationStateChange += new System.EventHandler(this.Dev_RepairNoteBill_OperationStateChange);
			this.Load += new System.EventHandler(this.Dev_RepairNoteBill_Load);
			this.NotBillList = true;
		}
		#endregion

		/// <summary>
		/// Sets the managed buttons from base.OperationState. States 0 and 1 allow only Save, Quit
		/// and Quote among them. State 2 enables the rest and disables those three. Any other value
		/// leaves the buttons unchanged; Help and Exit are never touched here.
		/// </summary>
		private void ToolState()
		{
			switch(base.OperationState)
			{
				case 0://增加
					AddButton.Enabled = false;
					UpdateButton.Enabled = false;
					DelButton.Enabled = false;
					SaveButton.Enabled = true;
					QuitButton.Enabled = true;
					HeadRowButton.Enabled = false;	//首张不能定位
					TopRowButton.Enabled = false;	//上张不能定位
					DownRowButton.Enabled = false;	//下张不能定位
					EndRowButton.Enabled = false;	//末张不能定位
					//审核
					CheckButton.Enabled = false;
					AbandonCheckButton.Enabled = false;
					//引用
					QuoteButton.Enabled = true;
					break;
				case 1://修改
					AddButton.Enabled = false;
					UpdateButton.Enabled = false;
					DelButton.Enabled = false;
					SaveButton.Enabled = true;
					QuitButton.Enabled = true;
					HeadRowButton.Enabled = false;	//首张不能定位
					TopRowButton.Enabled = false;	//上张不能定位
					DownRowButton.Enabled = false;	//下张不能定位
					EndRowButton.Enabled = false;	//末张不能定位
					//审核
					CheckButton.Enabled = false;
					AbandonCheckButton.Enabled = false;
					//引用
					QuoteButton.Enabled = true;
					break;
				case 2://初始

					AddButton.Enabled = true;
					UpdateButton.Enabled = true;
					DelButton.Enabled = true;
					SaveButton.Enabled = false;
					QuitButton.Enabled = false;
					HeadRowButton.Enabled = true;
					TopRowButton.Enabled = true;
					DownRowButton.Enabled = true;
					EndRowButton.Enabled = true;
					//需根据审核状态确定工具按钮状态
					CheckButton.Enabled = true;
					// Both approval buttons are enabled here; ToolStateData, called afterwards by
					// the state-change handler and by BrowseOperation, disables whichever one does
					// not fit the bill's approval status.
					AbandonCheckButton.Enabled = true;
					//引用
					QuoteButton.Enabled = false;
					break;			
			}			
		}
		/// <summary>
		/// 根据审核状态控制工具按钮状态
		/// </summary>
		private void ToolStateData()
		{
			// A bill counts as approved when the checker control's trimmed text is neither empty
			// nor the literal "null"; edit and delete refuse a bill on the same test.
			if( (base.FindControl(base.CheckObjectCode).Text.Trim() != "") && (base.FindControl(base.CheckObjectCode).Text.Trim()!="null") )
			{
				CheckButton.Enabled = false;
				AbandonCheckButton.Enabled = true;
			}
			else
			{
				CheckButton.Enabled = true;
				AbandonCheckButton.Enabled = false;
			}
		}
		//浏览
		private void BrowseOperation()
		{
			//数据集对象
			DataSet exceptionDataSet;
			// Loads the bill selected by the base class's current query condition, using the
			// server query operation, and binds the result to the form's controls.
			if(base.QueryOperation(base.ServerQueryOperationObjectCode,out exceptionDataSet))   //没有异常
			{
                base.BillBrowseData(exceptionDataSet,false);
				// While base.Copy is set the approval-based button state is skipped; Load clears
				// Copy right after its browse.
				if(base.Copy == false)
				    ToolStateData();	//设置审核后功能按钮状态
			}
			else            //有异常
			{
				if( base.OperationState == 2 )		//单据明细录入前动作异常,恢复录入控件
					base.BillInputControlResume();
				// The exception data set may be null on failure, in which case nothing is shown.
				if(exceptionDataSet != null)
					MessageWindow.Show(exceptionDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}
        //保存
        private void SaveButtonOperation()
        {
            //数据合法性检查
            if (!base.BillDataValidity())
                return;
            // Only a new note is checked against its repair plan; RepairOver shows its own message
            // and returns true when the plan is already complete, which stops the save.
            if (base.OperationState == 0 && RepairOver())
                return;
            // Both fields must hold text DateTime.Parse accepts; an end earlier than the begin is
            // rejected, while equal times pass because the test is strictly less-than.
            if (DateTime.Parse(base.FindControl("RepairTimeEnd").Text.Trim())
                <
                DateTime.Parse(base.FindControl("RepairTimeBegin").Text.Trim()))
            {
                MessageWindow.Show("\"完工时间\"不能小于\"开工时间\"！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                base.FindControl("RepairTimeEnd").Focus();
                // Sends a space keystroke to the field that just received focus.
                SendKeys.Send(" ");
                return;
            }

            InputCheckBox repairOverFlag = (InputCheckBox)base.FindControl("RepairOverFlag");
            // Hours are compared as trimmed text, so this message appears only when the completion
            // box is ticked and the field reads exactly "0".
            if (repairOverFlag.Checked && base.FindControl("RepairManHaur").Text.Trim() == "0")
            {
                MessageWindow.Show("检修完成,\"实际工时\"不能为空！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                base.FindControl("RepairManHaur").Focus();
                SendKeys.Send(" ");
                return;
            }

            //返回结果数据集
            DataSet saveResultDataSet;
            //获取数据
            DataSet saveData = base.GetBillData;

            // A successful insert or update returns the form to state 2; any other state falls to
            // default and nothing is sent.
            switch (base.OperationState)
            {
                case 0: //增加
                    if (base.SaveOperation(base.ServerInsertOperationObjectCode, saveData, out saveResultDataSet))
                        base.OperationState = 2;
                    else
                        MessageWindow.Show(saveResultDataSet.Tables[0].Rows[0]["Message"].ToString(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case 1: //修改
                    if (base.SaveOperation(base.ServerUpdateOperationObjectCode, saveData, out saveResultDataSet))
                        base.OperationState = 2;
                    else
                        MessageWindow.Show(saveResultDataSet.Tables[0].Rows[0]["Message"].ToString(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                default:
                    break;
            }
        }

        //删除
        private void DelButtonOperation()
		{
			DataSet deleteExceptionDataSet;
			// Checks run in order: a bill id must be present, the bill must be unapproved, the
			// base must hold a query condition, and the user must confirm.
			if(base.FindControl(base.QueryConditionObjectCode).Text.Trim()=="")
				MessageWindow.Show("当前无可操作的单据！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			else if( (base.FindControl(base.CheckObjectCode).Text.Trim() != "") && (base.FindControl(base.CheckObjectCode).Text.Trim()!="null") )
				MessageWindow.Show("当前单据已审核,不能删除！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			else
			{
				if(base.QueryCondition == null)	//当前无记录
					return;
				if( MessageWindow.Show("是否删除当前单据？",StaticVariable.MessageBoxTitle,MessageBoxButtons.YesNo,MessageBoxIcon.Question) == DialogResult.No)
					return;
				//执行删除

				if( base.DeleteOperation(base.ServerDelOperationObjectCode, out deleteExceptionDataSet) )	//删除成功
				{
					// After deleting, the input controls are restored, and another bill is loaded
					// only if the base still holds a query condition.
					base.BillInputControlResume();
					if( base.QueryCondition != null)
						BrowseOperation();
				}
				else		//有异常
					MessageWindow.Show(deleteExceptionDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}		
		}
		/// <summary>
		/// Entering state 1 is refused for an empty bill id or an approved bill; otherwise the
		/// CompanyID lock is refreshed from RepairPlanCode.
		/// </summary>
		private void UpdateButtonOperation()
		{
			if(base.FindControl(base.QueryConditionObjectCode).Text.Trim() == "") 	//流水号不能为空,无记录
				MessageWindow.Show("当前无可操作的单据！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			else if( (base.FindControl(base.CheckObjectCode).Text.Trim() != "") && (base.FindControl(base.CheckObjectCode).Text.Trim()!="null") )
				MessageWindow.Show("当前单据已审核,不能修改！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			else
			{
				base.OperationState = 1;
				UpdateInputControlStateData();
			}
		}
		//放弃
		private void QuitButtonOperation()
		{
			// Abandons an add or edit: the form returns to state 2, the controls are restored, and
			// the current bill is reloaded so the shown values come from the server again.
			base.OperationState = 2;
			//恢复控件
			base.BillInputControlResume();
			
			if(base.QueryCondition != null)
				BrowseOperation();
		}
		//审核
		private void CheckButtonOperation()
		{
			if(base.FindControl(base.QueryConditionObjectCode).Text.Trim() == "") //流水号不能为空,无记录
				MessageWindow.Show("当前无可操作的单据！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			else
			{
				//将审核数据附加到查询条件上
				DataTable queryAndCheckDataTable = base.QueryCondition.Copy();
				//增加审核人和审核日期
				DataRow saveRow;
				// The copy leaves the base query condition untouched; two Name/Value rows, Checker
				// with the user code and CheckDate with the current time, are appended for the
				// server check operation.
				saveRow = queryAndCheckDataTable.NewRow();
				saveRow["Name"]  = "Checker";
				saveRow["Value"] = StaticVariable.OperationUserCode;
				queryAndCheckDataTable.Rows.Add(saveRow); 
				//CheckDate
				saveRow = queryAndCheckDataTable.NewRow();
				saveRow["Name"]  = "CheckDate";
				saveRow["Value"] = StaticVariable.NewDateTime.ToString();
				queryAndCheckDataTable.Rows.Add(saveRow);

				DataSet exceptionDataSet;
				if(base.CheckOperation(ServerCheckOperationObjectCode,queryAndCheckDataTable,out exceptionDataSet))	//审核成功
				{
					//设置审核人、审核日期框
					base.FindControl(base.CheckObjectCode).Text = StaticVariable.OperationUserCode;
					// On success the fields are filled locally rather than by reloading the bill,
					// so ToolStateData then sees a non-empty checker and disables Check.
					base.FindControl("CheckerName").Text = StaticVariable.OperationUserName;
					base.FindControl("CheckDate").Text = StaticVariable.NewDateTime.ToString();
					ToolStateData();		//设置审核后功能按钮状态
				}
				else	//审核失败
					MessageWindow.Show(exceptionDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}
		//弃审
		private void AbandonCheckButtonOperation()
		{
			if(base.FindControl(base.QueryConditionObjectCode).Text.Trim() == "") //流水号不能为空,无记录
				MessageWindow.Show("当前无可操作的单据！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
			else
			{
				// Un-approving sends the copied query condition alone, with no checker rows.
				DataTable queryAndCheckDataTable = base.QueryCondition.Copy();
				DataSet exceptionDataSet;
				if(base.CheckOperation(ServerAbandonCheckOperationObjectCode,queryAndCheckDataTable,out exceptionDataSet))	//弃审成功
				{
					//设置审核人、审核日期框
					base.FindControl(base.CheckObjectCode).Text = "";
					// With the checker cleared, ToolStateData treats the bill as unapproved and
					// enables Check again.
					base.FindControl("CheckerName").Text = "";
					base.FindControl("CheckDate").Text = "";
					ToolStateData();		//设置审核后功能按钮状态
				}
				else	//弃审失败
					MessageWindow.Show(exceptionDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(),StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Error);
				if(exceptionDataSet != null)
					exceptionDataSet.Dispose();
			}
		}
		//引用
		private void QuoteButtonOperation()
		{
			//引用模块的弹出窗口(模块中可按条件引用)
			Dev_RepairNoteDsc dscFrm = new Dev_RepairNoteDsc();
			// ShowDialog blocks until the picker closes; a null SelectData leaves the bill
			// unchanged.
			dscFrm.ShowDialog();
			if(dscFrm.SelectData != null)
			{
				//定义Grid对象
				GridInput girRepairNote = (GridInput)base.FindControl(GridInputName);
				// ReferenceDataOperation stays set until the returned data, its first table renamed
				// to the main table name, has been bound to the bill.
				girRepairNote.ReferenceDataOperation = true;
				//将引用模块传回的数据集赋给单据
				dscFrm.SelectData.Tables[0].TableName = base.MainTableName;
                base.BillBrowseData(dscFrm.SelectData,true);
				girRepairNote.ReferenceDataOperation = false;
				//根据引用数据修改输入控件状态
				UpdateInputControlStateData();
				// Totals are recomputed once, after all the quoted rows are bound.
				girRepairNote.SumOperation();
			}
			dscFrm.Dispose();
		}
		private void UpdateInputControlStateData()
		{
			//根据值控制录入框Enabled状态
			// A note taken from a repair plan keeps the plan's company, so CompanyID is locked
			// while RepairPlanCode holds a value other than "" or "null".
			if( base.FindControl("RepairPlanCode").Text != ""  &&  base.FindControl("RepairPlanCode").Text != "null" )
			{
                base.FindControl("CompanyID").Enabled = false;
            }
			else
			{
				base.FindControl("CompanyID").Enabled = true;
			}
		}
		private void HeadRowButtonOperation()
		{
			if(base.HeadPage())
				BrowseOperation();
		}
		private void EndRowButtonOperation()
		{
			if(base.EndPage())
				BrowseOperation();
		}
		private void TopRowButtonOperation()
		{
			// When TopPage returns false, the first bill is loaded instead; DownRowButtonOperation
			// falls back to the last bill the same way.
			if(base.TopPage())
				BrowseOperation();
			else if(base.HeadPage())	//已经是首张,再定位到首张
				BrowseOperation();
		}
		private void DownRowButtonOperation()
		{
			if(base.DownPage())
				BrowseOperation();
			else if(base.EndPage())	//已经是末张,再定位到末张
				BrowseOperation();
		}
		//获取单据编码
		private void GetBillIdCodeOperation()
		{	
			// Numbering uses the selected company, BillIdNumberCode and the RepairTimeEnd text as
			// the period date; the returned code and id go into the RepairNoteCode and
			// RepairNoteMainID controls.
			InputComboBox inpComb = (InputComboBox)base.FindControl("CompanyID");
			string strID, strCode;
            if (base.GetBillIdCode(inpComb.SelectedValue.ToString(), base.BillIdNumberCode, base.FindControl(base.GetKyYearPeriodDateObjectCode).Text, "", false, out strID, out strCode))
            {
                base.FindControl(base.BillCodeObjectCode).Text = strCode;
                base.FindControl(base.BillIDObjectCode).Text = strID;
            }
		}
		/// <summary>
		/// 工具按钮事件执行的操作
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void toolBarBase_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			// Separators have no Tag and are ignored; every other click must pass
			// SecurityOperation before the switch runs.
			if(e.Button.Tag == null)	return;
            if (!SecurityOperation(sender, e.Button.Tag.ToString())) return;

			switch(e.Button.Tag.ToString())
			{
				case "AddButton"://增加
                    // Add only sets state 0 and refreshes the CompanyID lock; the bill number is
                    // requested in Dev_RepairNoteBill_OperationStateChange when it sees state 0.
                    base.OperationState = 0;
				    UpdateInputControlStateData();
					break;
				case "UpdateButton"://修改
					UpdateButtonOperation();
					break;
				case "QuitButton"://放弃
					QuitButtonOperation();
					break;
				case "SaveButton"://保存
					SaveButtonOperation();
					break;
				case "DelButton"://删除
					DelButtonOperation();
					break;
				case "CheckButton"://审核
					CheckButtonOperation();
					break;
				case "AbandonCheckButton"://弃审
					AbandonCheckButtonOperation();
					break;
				case "HeadRowButton"://首页
					HeadRowButtonOperation();
					break;
				case "EndRowButton"://末页
					EndRowButtonOperation();
					break;
				case "TopRowButton"://上页
					TopRowButtonOperation();
					break;
				case "DownRowButton"://下页
					DownRowButtonOperation();
					break;
				case "SysHelpButton"://系统帮助
					// Mono's SendKeys delivers {F1} as the P key, so F1 goes straight to the form's key handling.
					base.OnKeyDown(new KeyEventArgs(Keys.F1));
					break;
				case "ExitButton"://退出
					base.Close();
					break;
				case "QuoteButton":	//引用
					QuoteButtonOperation();
					break;
			}
		}
		private void Dev_RepairNoteBill_Load(object sender, System.EventArgs e)
		{
			//根据模块的操作状态设置工具按钮
			ToolState();

            // A bill is shown when the form opens in browse state, or when it opens with Copy set;
            // Copy is cleared after that first load.
            if (base.OperationState == 2 || base.Copy)  //如果是浏览或者其他功能复制，那么显示数据
			{
				BrowseOperation();
				base.Copy = false;
			}	
		}
		private void Dev_RepairNoteBill_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch(e.KeyCode)
			{
				case System.Windows.Forms.Keys.F5 ://增加
					// Shortcuts act only when the matching toolbar button is enabled, so keys
					// follow the same state rules as ToolState; F5 and F3 also repeat the
					// toolbar's security check.
					if(AddButton.Enabled == true)
					{
						if(!SecurityOperation(sender, AddButton.Tag.ToString())) return;
						base.OperationState = 0;
					}
					break;
				case System.Windows.Forms.Keys.F3 ://修改
					if(UpdateButton.Enabled == true)
					{
						if(!SecurityOperation(sender, UpdateButton.Tag.ToString())) return;
						UpdateButtonOperation();
					}
					break;
				case System.Windows.Forms.Keys.F6 ://保存
					if(SaveButton.Enabled == true)
						SaveButtonOperation();
					break;
				case System.Windows.Forms.Keys.PageDown ://下张定位
					// Navigation keys act only with Ctrl held, matching the tooltips.
					if((Control.ModifierKeys & Keys.Control) == Keys.Control &&
						DownRowButton.Enabled == true)
						DownRowButtonOperation();
					break;
				case System.Windows.Forms.Keys.PageUp ://上张定位
					if((Control.ModifierKeys & Keys.Control) == Keys.Control &&
						TopRowButton.Enabled == true)
						TopRowButtonOperation();
					break;
				case System.Windows.Forms.Keys.Home ://首张定位
					if((Control.ModifierKeys & Keys.Control) == Keys.Control &&
						HeadRowButton.Enabled == true)
						HeadRowButtonOperation();
					break;
				case System.Windows.Forms.Keys.End ://末张定位
					if((Control.ModifierKeys & Keys.Control) == Keys.Control &&
						EndRowButton.Enabled == true)
						EndRowButtonOperation();
					break;
				// F4 is caught and ignored.
				case System.Windows.Forms.Keys.F4 :
					break;
			}
		}
		/// <summary>
		/// 安全控制
		/// </summary>
		/// <param name="KeyString"></param>
		/// <returns></returns>
		private bool SecurityOperation(object sender, string KeyString)
		{
            if (KeyString.Trim() == "")
                return true;

            string editSecurity = "Dev_RepairNote_Edit";               //编辑权限
			string checkSecurity = "Dev_RepairNote_Check";				//审核权限
			// Only add, edit, delete, approve and un-approve need a right, split between the edit
			// and check rights; save, quit, quote, navigation, help and exit, and an empty key,
			// always return true.
			switch(KeyString)
			{
				case "AddButton":
				case "UpdateButton":
				case "DelButton":
					return CommonFunction.Security(editSecurity);
				case "CheckButton":
				case "AbandonCheckButton":
					return CommonFunction.Security(checkSecurity);
			}
			return true;
		}
		private void Dev_RepairNoteBill_OperationStateChange(object sender, System.EventArgs e)
		{
			// ToolState must run first; in state 2 ToolStateData then narrows Check and
			// AbandonCheck by approval status, so reversing the order would leave both enabled.
			ToolState();
			if(base.OperationState == 0)	//增加操作过程中,获取单据编码
                GetBillIdCodeOperation();
			if(base.OperationState == 2)
				ToolStateData();
		}

		#region Grid自定义的事件执行的函数
		private void Dev_RepairNoteBill_InputGridCellEditChange(object sender, ZENLEREX.Win.UserControl.GridInput.RowChangeEventArgs e)
		{
			GridInput _GridInput = (GridInput)sender;
            // Editing quantity or material recalculates that row's total.
            if (e.ColumnName == "ReplaceQuantity")
                ComputeWholeMoney(_GridInput, e.Row, e.ColumnName);
            if (e.ColumnName == "MaterialCode")
                ComputeWholeMoney(_GridInput, e.Row, e.ColumnName);

		}
		private void ComputeWholeMoney(GridInput _GridInput, int iRow, string sColumnName)
        {
            // Null cells count as zero. Example: quantity 3 and price 2.5 give 7.5, which passes
            // through CommonFunction.MoneyDeci into TotalMoney. Quantity 4 with an empty price
            // gives 0, so TotalMoney is cleared to null instead of being set to zero.
            decimal ReplaceQuantity = 0;
            decimal Price = 0;

            if (_GridInput[iRow, "ReplaceQuantity"] != null)           
                ReplaceQuantity = System.Decimal.Parse(_GridInput[iRow, "ReplaceQuantity"].ToString().Trim());
            if (_GridInput[iRow, "Price"] != null)
                Price = System.Decimal.Parse(_GridInput[iRow, "Price"].ToString().Trim());                
            // After a material change a zero price is blanked instead of shown as 0.
            if (Price == 0 && sColumnName == "MaterialCode")
                _GridInput[iRow, "Price"] = null;
            if (ReplaceQuantity * Price == 0)
                _GridInput[iRow, "TotalMoney"] = null;
            else
                _GridInput[iRow, "TotalMoney"] = CommonFunction.MoneyDeci(ReplaceQuantity * Price);
		}


		#endregion

        private bool RepairOver()
        {
            DataRow saveRow;
            // Builds a query-condition table with a RepairPlanCode row and a DevCode row, both
            // taken from the form, for the server's completion lookup.
            DataTable queryConditionDataTable = new DataTable("QueryCondition");
            queryConditionDataTable.Columns.Add("Name");
            queryConditionDataTable.Columns.Add("Value");
            queryConditionDataTable.Columns.Add("FieldName");
            queryConditionDataTable.Columns.Add("DataType");
            queryConditionDataTable.Columns.Add("QueryConnectionType");
            //RepairPlanCode
            saveRow = queryConditionDataTable.NewRow();
            saveRow["Name"] = "RepairPlanCode";
            saveRow["Value"] = base.FindControl("RepairPlanCode").Text.Trim();
            saveRow["FieldName"] = "RepairPlanCode";
            saveRow["DataType"] = "0";
            saveRow["QueryConnectionType"] = "0";
            queryConditionDataTable.Rows.Add(saveRow);
            //DevCode
            saveRow = queryConditionDataTable.NewRow();
            saveRow["Name"] = "DevCode";
            saveRow["Value"] = base.FindControl("DevCode").Text.Trim();
            saveRow["FieldName"] = "DevCode";
            saveRow["DataType"] = "0";
            saveRow["QueryConnectionType"] = "0";
            queryConditionDataTable.Rows.Add(saveRow);



            //===========================================
            //准备数据，由webservice执行sql返回合法性信息
            AccessDataSet t_AccessDataSet = new AccessDataSet();
            // The in data set names the server operation, and the condition table is added to it
            // under the name QueryCondition.
            DataSet inDataSet = t_AccessDataSet.CreatInDataSet("Dev_RepairNote_RepairOver");
            inDataSet.Tables.Add(queryConditionDataTable);
            DataSet resultDataSet;
            //==========================================
            //调用webservice
            if (StaticVariable.sZENLEREXWebService.Execute(inDataSet, out resultDataSet))  //没有异常
            {
                // Any row in ReturnTable counts as a completed plan and blocks the save; an empty
                // table lets it continue.
                if (resultDataSet.Tables["ReturnTable"].Rows.Count > 0)
                {
                    MessageWindow.Show("本检修计划已检修完成,不能再做检修记录！", StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return true;
                }
                else
                    return false;
            }
            else            //有异常
            {
                // A server error is shown, but false is returned, so SaveButtonOperation carries
                // on with its remaining checks and the save.
                MessageWindow.Show(resultDataSet.Tables["Exception"].Rows[0]["Message"].ToString().Trim(), StaticVariable.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
	}
}
