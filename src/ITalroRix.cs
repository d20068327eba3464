namespace TalroRix
{
	/// <summary>
	/// Wire looks up a "ValidateGroup" event by name through reflection and attaches a handler of
	/// this exact delegate type.
	/// </summary>
	public delegate void ValidateGroupEventHandler(object sender, ValidateGroupEventArgs e);
	
	public delegate void ErrorOccurredEventHandler(object sender, ErrorOccurredEventArgs e);
}
