/*
 * Process-wide state filled by Program.Logon: the user's code, name and rights, and the
 * application-server object that the requests in this program go through.
 */
using System;
using System.Collections;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 系统全局变量。
	/// </summary>
	public class StaticVariable
	{
		public static string MessageBoxTitle = "系统提示";
		//操作员编码、姓名
		public static string OperationUserCode = "";
		public static string OperationUserName = "";
		//操作员拥有的权限
		public static ArrayList OperationUserRights = new ArrayList();
		//应用服务器
		public static ZENLEREXWebService sZENLEREXWebService;

		/// <summary>
		/// 当前日期时间
		/// </summary>
		public static DateTime NewDateTime
		{
			// Read anew on each access, so the value is the time of the call, not of startup.
			get { return DateTime.Now; }
		}
	}
}
