namespace TalroRix
{
	/// <summary>
	/// Wire looks up a "ValidateGroup" event by name through reflection and attaches a handler of
	/// this exact delegate type.
	/// </summary>
	public delegate void ValidateGroupEventHandler(object sender, ValidateGroupEventArgs e);
	
	public delegate void ErrorOccurredEventHandler(object sender, ErrorOccurredEventArgs e);

	/// <summary>
	/// Blocks and wires implement this, so that Wire can bind them by name and pass validity
	/// between them.
	/// </summary>
	public interface ITalroRix
	{
		string Namespace { get; set; }
		string FormName { get; set; }
		string ControlName { get; set; }
		object Tag { get; set; }

		bool GetDiagramInitiated();
		void SetDiagramInitiated(bool value);
		bool GetIsWired();
		void SetIsWired(bool value);
		bool GetControlInConnected();
		void SetControlInConnected(bool value);
		bool GetPropertyValid(string propName);
		void SetPropertyValid(string propName, bool bValid);

		void ShowHelp();
		void QuickHelp();
		bool ShowPropertyPages();
		PinType GetPinType(string propName);
	}

	/// <summary>
	/// A block that starts the diagram. Wire.TriggerStartBlocks calls Invalidate, then Start, at
	/// the main form's first activation.
	/// </summary>
	public interface IStartBlock
	{
		void Invalidate();
		void Start();
	}
}
