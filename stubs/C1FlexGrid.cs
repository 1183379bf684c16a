// ComponentOne FlexGrid 的替身(stand-in):该控件无法从此处的软件源获得,
// 这里的 C1FlexGrid 就是框架自带的 DataGridView。
namespace C1.Win.C1FlexGrid
{
	public class C1FlexGrid : System.Windows.Forms.DataGridView
	{
	}
}
