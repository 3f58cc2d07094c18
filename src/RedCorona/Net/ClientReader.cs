/*
 * Declares enumerations for a client's direction, its message framing and its encryption mode.
 */
namespace RedCorona.Net
{
	public enum ClientDirection
	{
		In,
		Out,
		Left,
		Right,
		Both
	}
	
	public enum MessageType
	{
		Unmessaged,
		EndMarker,
		Length,
		CodeAndLength
	}
	
	public enum EncryptionType // client encryption
	{
		None,
		ServerKey,
		ServerRSAClientKey
	}
}
