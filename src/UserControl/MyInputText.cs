using System;

namespace ZENLEREX.Win.UserControl
{
	/// <summary>
	/// 单据录入文本框。
	/// </summary>
	public class MyInputText : System.Windows.Forms.TextBox
	{
	}
}
