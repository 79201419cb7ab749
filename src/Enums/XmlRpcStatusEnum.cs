/*
 * Result codes in an XML-RPC response's Status member: 0 failed, 1 succeeded.
 */
namespace Welveno.Enums
{
	public enum XmlRpcStatusEnum
	{
		FAILED=0,
		SUCCESSFUL=1
	}
}
