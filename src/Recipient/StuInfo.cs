/*
 * Declares a four-value file type enumeration whose default, zero value is UNKNOWN.
 */
namespace Recipient
{
	public enum	StuInfoFileType {UNKNOWN, XBAS, XFIN, XAPP};
}
