namespace BelbeVo
{
	/// <summary>
	/// How a callback call reaches the user: on the mobile (GSM), the landline (Phone) or this
	/// PC. MulitButton steps through them in this order.
	/// </summary>
	public enum CallbackState
	{
		GSM,
		Phone,
		PC
	}
}
