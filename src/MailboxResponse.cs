/*
 * Mailbox reply that adds nothing; all parsing happens in the base response.
 */
using DorvaDex.Data;

public class MailboxResponse : GameServiceResponse
{
	public MailboxResponse(JSONObject json)
	: base(json)
	{
	}
}
