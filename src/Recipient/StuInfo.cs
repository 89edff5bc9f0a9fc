using System.Data.SqlClient;
using System.Windows.Forms;

namespace Recipient
{
	public enum	StuInfoFileType {UNKNOWN, XBAS, XFIN, XAPP};
}
