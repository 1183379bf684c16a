/*
 * Drives the repair note bill form through its real startup path and checks both the screen and
 * the saved XML data. Each test gets its own temporary copy of Data.xml, logs on through
 * Program.Logon and opens a fresh Dev_RepairNoteBill. Tool buttons and keys are fired through the
 * protected WinForms handlers. A Windows Forms timer answers modal dialogs while they block the
 * test and records their text. Reopening the form or reading the data file again shows what was
 * actually saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

using ZENLEREX.Win.UserControl;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZENLEREX.Client.Dev.Tests
{
	/// <summary>
	/// 检修记录单:按程序的启动方式(Program.Logon、窗体)操作,工具按钮、按键和录入控件如用户所做,
	/// 消息窗口由定时器如用户一样回答。
	/// </summary>
	public class RepairNoteBillTests : IDisposable
	{
		private Dev_RepairNoteBill form;
		/// <summary>
		/// A temporary copy of Data.xml, so saves never touch the shipped file. Dispose deletes it.
		/// </summary>
		private string dataFile;
		//出现的消息窗口文字;对模态窗口的回答
		private List<string> messages = new List<string>();
		/// <summary>
		/// Consumed in order, one answer per modal dialog. When it is empty, a dialog is closed
		/// with OK.
		/// </summary>
		private Queue<Action<Form>> answers = new Queue<Action<Form>>();
		/// <summary>
		/// A WinForms timer fires on the UI thread, and a modal dialog's own message loop keeps
		/// pumping it. This lets dialogs be answered while ShowDialog blocks the button click that
		/// opened them.
		/// </summary>
		private Timer answerTimer = new Timer();

		public RepairNoteBillTests()
		{
			// Started before Open, so any dialog shown during logon or form load is also answered.
			dataFile = Path.GetTempFileName();
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data.xml"), dataFile, true);
			answerTimer.Interval = 50;
			answerTimer.Tick += delegate { Answer(); };
			answerTimer.Start();
			Open("admin");
		}
		public void Dispose()
		{
			answerTimer.Stop();
			// ExitClosesWindow has already disposed the form by this point.
			if(!form.IsDisposed)
				form.Dispose();
			File.Delete(dataFile);
		}
		private void Open(string userCode)
		{
			// Reopening disposes the old form, so the new one loads only what the data file holds;
			// tests use this to check that saves persisted.
			if(form != null && !form.IsDisposed)
				form.Dispose();
			Program.Logon(dataFile, userCode);
			form = new Dev_RepairNoteBill();
			form.Show();
			form.Activate();
			Application.DoEvents();
		}
		private void Answer()
		{
			// Handles at most one modal form per tick. The text is read from the private
			// msgbox_text field, so dialogs without that field are answered but not recorded in
			// messages.
			foreach(Form open in Application.OpenForms)
				if(open.Modal && open.Visible)
				{
					FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
					if(text != null)
						messages.Add((string)text.GetValue(open));
					if(answers.Count > 0)
						answers.Dequeue()(open);
					else
						open.DialogResult = DialogResult.OK;
					return;
				}
		}
		private ToolBarButton Button(string tag)
		{
			// The toolbar is the private toolBarBase field declared on FrmBill, read from the form
			// instance. Returns null when no button has the tag.
			ToolBar toolBar = (ToolBar)typeof(ZENLEREX.Win.Frm.FrmBill).GetField("toolBarBase", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
			foreach(ToolBarButton button in toolBar.Buttons)
				if((string)button.Tag == tag)
					return button;
			return null;
		}
		private void Click(string tag)
		{
			ToolBarButton button = Button(tag);
			// Calls the protected ToolBar.OnButtonClick so the ButtonClick event runs as for a
			// user click; DoEvents then lets queued UI work finish.
			typeof(ToolBar).GetMethod("OnButtonClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button.Parent, new object[] {new ToolBarButtonClickEventArgs(button)});
			Application.DoEvents();
		}
		private void Key(Keys key)
		{
			// OnKeyDown is virtual, so the form's own key handling for shortcuts such as F5, F6
			// and F3 runs.
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] {new KeyEventArgs(key)});
		}
		private string Text(string name)
		{
			return form.FindControl(name).Text;
		}
		private void Type(string name, string text)
		{
			form.FindControl(name).Text = text;
		}
		//在明细表格中如用户一样录入单元格
		private void TypeCell(int row, string columnName, string text)
		{
			// Controls[0] of the GridInput is its DataGridView; SumText reads Controls[1], the
			// summary text.
			DataGridView grid = (DataGridView)form.FindControl("gridRepairNote").Controls[0];
			grid.Focus();
			grid.CurrentCell = grid.Rows[row].Cells[columnName];
			// Opening the editor and committing with EndEdit lets the grid's own edit and
			// validation events fire, so name lookup and totals are recalculated.
			grid.BeginEdit(true);
			grid.EditingControl.Text = text;
			grid.EndEdit();
			Application.DoEvents();
		}
		private string SumText()
		{
			return form.FindControl("gridRepairNote").Controls[1].Text;
		}
		//数据文件中的检修记录单
		private DataRow[] StoredNotes()
		{
			// Reads the file afresh on each call, so it only sees what was saved. It returns an
			// empty array when no note table exists yet.
			DataSet data = new DataSet();
			data.ReadXml(dataFile);
			return data.Tables.Contains("Dev_RepairNoteMain") ? data.Tables["Dev_RepairNoteMain"].Select() : new DataRow[0];
		}
		private void AddNote(string devCode)
		{
			Click("AddButton");
			Type("DevCode", devCode);
			Type("RepairManHaur", "2");
			Click("SaveButton");
		}

		[Fact]
		public void OpenShowsEmptyFormThenLastStoredNote()
		{
			Assert.Equal("", Text("RepairNoteMainID"));
			Assert.Equal(2, form.OperationState);
			Assert.True(Button("AddButton").Enabled);
			Assert.False(Button("SaveButton").Enabled);
			AddNote("SB-001");
			AddNote("SB-002");
			Open("admin");
			// With two notes saved, a reopened form shows the last one, ID 2, read-only.
			Assert.Equal("2", Text("RepairNoteMainID"));
			Assert.Equal("SB-002", Text("DevCode"));
			Assert.True(((MyInputText)form.FindControl("DevCode")).ReadOnly);
		}
		[Fact]
		public void AddAndSaveStoresNote()
		{
			Key(Keys.F5);
			Assert.Equal(0, form.OperationState);
			Assert.False(Button("AddButton").Enabled);
			Assert.True(Button("SaveButton").Enabled);
			Assert.Equal("1", Text("RepairNoteMainID"));
			// The expected code is the fixed prefix, company "01", the current yyyyMM and a
			// four-digit sequence starting at 0001. The second new note ends in 0002.
			Assert.Equal("2307" + "01" + DateTime.Now.ToString("yyyyMM") + "0001", Text("RepairNoteCode"));
			Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), Text("RepairTimeEnd"));
			Type("DevCode", "SB-009");
			Type("RepairManHaur", "3");
			Key(Keys.F6);
			Assert.Equal(2, form.OperationState);
			Assert.True(Button("CheckButton").Enabled);
			Assert.False(Button("AbandonCheckButton").Enabled);
			DataRow note = Assert.Single(StoredNotes());
			Assert.Equal("SB-009", note["DevCode"]);
			Assert.Equal("01", note["CompanyID"]);
			Assert.Equal("3", note["RepairManHaur"]);
			Click("AddButton");
			Assert.Equal("2", Text("RepairNoteMainID"));
			Assert.EndsWith("0002", Text("RepairNoteCode"));
		}
		[Fact]
		public void EditAndSaveUpdatesNote()
		{
			AddNote("SB-001");
			Key(Keys.F3);
			Assert.Equal(1, form.OperationState);
			Type("DevCode", "SB-077");
			Click("SaveButton");
			Assert.Equal(2, form.OperationState);
			Assert.Equal("SB-077", Assert.Single(StoredNotes())["DevCode"]);
		}
		[Fact]
		public void CancelReloadsStoredNoteOrEmptiesForm()
		{
			Click("AddButton");
			Click("QuitButton");
			Assert.Equal(2, form.OperationState);
			Assert.Equal("", Text("RepairNoteCode"));
			AddNote("SB-001");
			Click("UpdateButton");
			Type("DevCode", "SB-099");
			Click("QuitButton");
			Assert.Equal("SB-001", Text("DevCode"));
			Assert.True(Button("UpdateButton").Enabled);
		}
		[Fact]
		public void DeleteAsksThenShowsNextNote()
		{
			AddNote("SB-001");
			AddNote("SB-002");
			Click("HeadRowButton");
			// The first answer, No, keeps both notes. messages[1] is the prompt from the second
			// Delete, which is answered Yes. After note 1 is removed, note 2 is shown.
			answers.Enqueue(delegate(Form message) { message.DialogResult = DialogResult.No; });
			Click("DelButton");
			Assert.Equal(2, StoredNotes().Length);
			answers.Enqueue(delegate(Form message) { message.DialogResult = DialogResult.Yes; });
			Click("DelButton");
			Assert.Equal("是否删除当前单据？", messages[1]);
			Assert.Equal("2", Assert.Single(StoredNotes())["RepairNoteMainID"]);
			Assert.Equal("SB-002", Text("DevCode"));
		}
		[Fact]
		public void ApproveAndUnapprove()
		{
			AddNote("SB-001");
			Click("CheckButton");
			Assert.Equal("admin", Text("Checker"));
			Assert.Equal("系统管理员", Text("CheckerName"));
			// Approval is written straight to the file, not only to the screen.
			Assert.Equal("admin", StoredNotes()[0]["Checker"]);
			Assert.False(Button("CheckButton").Enabled);
			Assert.True(Button("AbandonCheckButton").Enabled);
			Open("admin");
			Assert.Equal("系统管理员", Text("CheckerName"));
			Click("AbandonCheckButton");
			Assert.Equal("", Text("Checker"));
			Assert.Equal("", Text("CheckDate"));
			Assert.Equal("", StoredNotes()[0]["Checker"]);
			Assert.True(Button("CheckButton").Enabled);
		}
		[Fact]
		public void ReferencePlanFillsNoteAndLines()
		{
			Click("AddButton");
			string code = Text("RepairNoteCode");
			// Cancelling the reference dialog leaves the plan code empty.
			answers.Enqueue(delegate(Form dialog) { dialog.DialogResult = DialogResult.Cancel; });
			Click("QuoteButton");
			Assert.Equal("", Text("RepairPlanCode"));
			answers.Enqueue(delegate(Form dialog)
			{
				// Types "SB" into control 1 and clicks button 2, expecting one matching row in
				// grid 3. Clicking button 4 then takes that row.
				dialog.Controls[1].Text = "SB";
				((Button)dialog.Controls[2]).PerformClick();
				Assert.Equal(1, ((DataGridView)dialog.Controls[3]).Rows.Count);
				((Button)dialog.Controls[4]).PerformClick();
			});
			Click("QuoteButton");
			Assert.Equal("JH001", Text("RepairPlanCode"));
			Assert.Equal("SB-001", Text("DevCode"));
			Assert.Equal("02", ((InputComboBox)form.FindControl("CompanyID")).SelectedValue);
			Assert.False(form.FindControl("CompanyID").Enabled);
			// Referencing a plan keeps the note code already issued and locks the company box to
			// the plan's company.
			Assert.Equal(code, Text("RepairNoteCode"));
			Assert.Contains("金额: 70.00", SumText());
		}
		[Fact]
		public void MoveBetweenNotes()
		{
			AddNote("SB-001");
			AddNote("SB-002");
			AddNote("SB-003");
			Click("HeadRowButton");
			Assert.Equal("SB-001", Text("DevCode"));
			// Starting from the first note, TopRowButton stays at SB-001. DownRowButton stays at
			// the last note. From SB-003, TopRowButton steps back to SB-002.
			Click("TopRowButton");
			Assert.Equal("SB-001", Text("DevCode"));
			Click("DownRowButton");
			Assert.Equal("SB-002", Text("DevCode"));
			Click("EndRowButton");
			Assert.Equal("SB-003", Text("DevCode"));
			Click("DownRowButton");
			Assert.Equal("SB-003", Text("DevCode"));
			Click("TopRowButton");
			Assert.Equal("SB-002", Text("DevCode"));
		}
		[Fact]
		public void MaterialLineTotals()
		{
			Click("AddButton");
			TypeCell(0, "MaterialCode", "M001");
			Assert.Equal("轴承", ((GridInput)form.FindControl("gridRepairNote"))[0, "MaterialName"]);
			Assert.Null(((GridInput)form.FindControl("gridRepairNote"))[0, "TotalMoney"]);
			TypeCell(0, "ReplaceQuantity", "3");
			// Quantity 3 of M001 gives 37.50, so its unit price is 12.50.
			Assert.Equal("37.50", ((GridInput)form.FindControl("gridRepairNote"))[0, "TotalMoney"].ToString());
			Assert.Contains("金额: 37.50", SumText());
			TypeCell(0, "MaterialCode", "M004");
			// M004 has no price, so its Price and TotalMoney stay empty.
			Assert.Null(((GridInput)form.FindControl("gridRepairNote"))[0, "Price"]);
			Assert.Null(((GridInput)form.FindControl("gridRepairNote"))[0, "TotalMoney"]);
			TypeCell(1, "MaterialCode", "M002");
			TypeCell(1, "ReplaceQuantity", "2");
			((DataGridView)form.FindControl("gridRepairNote").Controls[0]).Rows.RemoveAt(0);
			Assert.Contains("更换数量: 2    金额: 6.40", SumText());
			Type("DevCode", "SB-001");
			Click("SaveButton");
			Open("admin");
			Assert.Equal("6.40", ((GridInput)form.FindControl("gridRepairNote"))[0, "TotalMoney"]);
		}
		[Fact]
		public void OperatorWithoutRightIsRefused()
		{
			AddNote("SB-001");
			// User zhang's approval is refused with exactly one message, and nothing is stored.
			Open("zhang");
			Click("CheckButton");
			Assert.Equal("您没有此操作的权限！", Assert.Single(messages));
			Assert.Equal("", Text("Checker"));
			Assert.Equal("", StoredNotes()[0]["Checker"]);
		}
		[Fact]
		public void HelpListsButtons()
		{
			Click("SysHelpButton");
			Assert.Contains("新增    新增一张单据(F5)", Assert.Single(messages));
		}
		[Fact]
		public void ExitClosesWindow()
		{
			Click("ExitButton");
			Assert.True(form.IsDisposed);
		}
		[Fact]
		public void SaveRefusedByItsRules()
		{
			Click("AddButton");
			Type("RepairManHaur", "2");
			Click("SaveButton");
			Assert.Equal("\"设备编码\"不能为空！", messages[0]);
			Type("DevCode", "SB-001");
			Type("RepairTimeBegin", "2026-12-02");
			Type("RepairTimeEnd", "2026-12-01");
			Click("SaveButton");
			Assert.Equal("\"完工时间\"不能小于\"开工时间\"！", messages[1]);
			Type("RepairManHaur", "0");
			Type("RepairTimeEnd", "2026-12-02");
			((CheckBox)form.FindControl("RepairOverFlag")).Checked = true;
			Click("SaveButton");
			Assert.Equal("检修完成,\"实际工时\"不能为空！", messages[2]);
			Assert.Empty(StoredNotes());
			((CheckBox)form.FindControl("RepairOverFlag")).Checked = false;
			Click("SaveButton");
			Assert.Equal(3, messages.Count);
			Assert.Single(StoredNotes());
		}
		[Fact]
		public void SaveRefusedForFinishedPlan()
		{
			// Both rounds confirm the reference dialog without filtering and save with completion
			// set. Only the second is refused, and it leaves the form in state 0 with one note
			// stored.
			for(int i = 0; i < 2; i++)
			{
				Click("AddButton");
				answers.Enqueue(delegate(Form dialog) { ((Button)dialog.Controls[4]).PerformClick(); });
				Click("QuoteButton");
				Type("RepairManHaur", "5");
				((CheckBox)form.FindControl("RepairOverFlag")).Checked = true;
				Click("SaveButton");
			}
			Assert.Equal("本检修计划已检修完成,不能再做检修记录！", Assert.Single(messages));
			Assert.Single(StoredNotes());
			Assert.Equal(0, form.OperationState);
		}
		[Fact]
		public void EditAndDeleteRefusedWithoutNoteOrWhenApproved()
		{
			// With no note, edit and delete are refused. After approval, both are refused with
			// other messages. The state stays 2 and the single note remains.
			Click("UpdateButton");
			Click("DelButton");
			AddNote("SB-001");
			Click("CheckButton");
			Click("UpdateButton");
			Click("DelButton");
			Assert.Equal(new string[] {"当前无可操作的单据！", "当前无可操作的单据！", "当前单据已审核,不能修改！", "当前单据已审核,不能删除！"}, messages.ToArray());
			Assert.Equal(2, form.OperationState);
			Assert.Single(StoredNotes());
		}
	}
}
