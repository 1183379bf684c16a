using System;

namespace ZENLEREX.Win.UserControl
{
	/// <summary>
	/// 单据录入复选框。
	/// </summary>
	public class InputCheckBox : System.Windows.Forms.CheckBox
	{
	}
}
