/*
 * Starts the client: reads the data file path and user code from the app settings, logs on, then
 * runs the Dev_RepairNoteBill form. Logon creates the shared application-server object and fills
 * the user's code, name and rights in StaticVariable, which every later request and permission
 * check reads, so it must run before any form opens.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Windows.Forms;

using ZENLEREX.Win.Common;

namespace ZENLEREX.Client.Dev
{
	public class Program
	{
		[STAThread]
		static void Main()
		{
			Logon(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DataFile"]), ConfigurationManager.AppSettings["UserCode"]);
			Application.Run(new Dev_RepairNoteBill());
		}
		/// <summary>
		/// 连接应用服务器,取得操作员姓名和权限
		/// </summary>
		public static void Logon(string dataFile, string userCode)
		{
			StaticVariable.sZENLEREXWebService = new ZENLEREXWebService(dataFile);
			// Set before the user query because CreatInDataSet writes OperationUserCode into the
			// request.
			StaticVariable.OperationUserCode = userCode;
			DataSet userDataSet;
			StaticVariable.sZENLEREXWebService.Execute(new AccessDataSet().CreatInDataSet("Sys_User_Query"), out userDataSet);
			// The first ReturnTable row must exist; with no matching user this throws, and the
			// program stops before the form opens.
			DataRow userRow = userDataSet.Tables["ReturnTable"].Rows[0];
			StaticVariable.OperationUserName = userRow["UserName"].ToString();
			StaticVariable.OperationUserRights.Clear();
			// Rights is a comma-separated list and the parts are not trimmed. Clearing first keeps
			// a repeated logon from mixing in old rights.
			StaticVariable.OperationUserRights.AddRange(userRow["Rights"].ToString().Split(','));
		}
	}
}
