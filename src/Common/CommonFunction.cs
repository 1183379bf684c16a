/*
 * Shared helpers: a permission check against the logged-on user's rights that warns on refusal,
 * and rounding of money to two decimals.
 */
using System;
using System.Windows.Forms;

namespace ZENLEREX.Win.Common
{
	/// <summary>
	/// 系统公用函数。
	/// </summary>
	public class CommonFunction
	{
		/// <summary>
		/// 安全控制:操作员拥有该权限时返回true,否则提示并返回false
		/// </summary>
		public static bool Security(string rightCode)
		{
			// ArrayList.Contains compares each item with Equals, so a right code must match a
			// split entry exactly, including case and spaces.
			if(StaticVariable.OperationUserRights.Contains(rightCode))
				return true;
			MessageWindow.Show("您没有此操作的权限！",StaticVariable.MessageBoxTitle,MessageBoxButtons.OK,MessageBoxIcon.Warning);
			return false;
		}
		/// <summary>
		/// 金额保留两位小数
		/// </summary>
		public static decimal MoneyDeci(decimal money)
		{
			// AwayFromZero turns 2.345 into 2.35, where the default banker's rounding would give
			// 2.34.
			return Decimal.Round(money, 2, MidpointRounding.AwayFromZero) + 0.00m;
		}
	}
}
