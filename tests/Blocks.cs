/*
 * Test blocks built on the library's Component and UserControl. Source emits an arbitrary Value
 * through Changed whenever it is operated, and Starter adds the start-block calls. Adder logs
 * every hook and event of a run into Log so tests can assert their exact order, and it has
 * switches to cancel, throw or yield. Catcher also records the errors passed to it. Display
 * renders a wired double, and Sink has plain properties that a wire writes. Connect builds a Wire
 * from positional arguments.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TalroRix.Tests
{
	/// <summary>
	/// The blocks a caller derives, as the tests' forms use them.
	/// </summary>
	public class Source : TalroRix.Component
	{
		public object Value { get; set; }
		public event EventHandler Changed;

		protected override void GenerateDataEvents()
		{
			RaiseEvent( Changed, 1 );
		}
	}

	public class Starter : Source, IStartBlock
	{
		public readonly List<string> Log = new List<string>();
		public Action OnStart;

		public void Invalidate()
		{
			Log.Add( "Invalidate" );
		}

		public void Start()
		{
			Log.Add( "Start" );
			// OnStart must be set before the diagram starts; DiagramTests uses it to close the
			// form.
			OnStart();
		}
	}

	/// <summary>
	/// Adds its inputs A and B, and logs each step of a run.
	/// </summary>
	public class Adder : TalroRix.Component
	{
		private double m_a;
		private double m_b;
		public readonly List<string> Log = new List<string>();
		public bool CancelInPreRun;
		public bool ThrowInRun;
		public bool YieldInRun;
		public event EventHandler SumReady;

		public Adder()
		{
			// QuickHelp builds the help topic from this value, as LibraryTests expects Adder.htm
			// in the help path.
			m_strHelpUrl = "Adder.htm";
			AddPin( "A", PinType.DataIn, 2 );
			AddPin( "B", PinType.DataIn, 3 );
			AddPin( "Reset", PinType.ActionIn, 4 );
			AddPin( "SumReady", PinType.DataOut, 5 );
			// Setting CancelBlock here stops the run after Pre, so the log holds only Pre.
			PreRunBlock += delegate { Log.Add( "Pre" ); CancelBlock = CancelInPreRun; };
			PostRunBlock += delegate { Log.Add( "Post" ); };
			SumReady += delegate { Log.Add( "Sum" ); };
			StatusReady += delegate { Log.Add( "Status" ); };
			ControlOut += delegate { Log.Add( "ControlOut" ); };
		}

		public double A
		{
			get { return m_a; }
			set { m_a = value; PropertySet( "A" ); }
		}

		public double B
		{
			get { return m_b; }
			set { m_b = value; PropertySet( "B" ); }
		}

		public bool Reset
		{
			set { PropertySet( "Reset" ); }
		}

		public string Note
		{
			set { PropertySet( "Note" ); }
		}

		public double Sum { get; private set; }

		protected override void RunBlock()
		{
			Log.Add( "Run" );
			// The exception carries ControlName, which is how the error tests match it to Bad.
			if ( ThrowInRun ) throw new DivideByZeroExeption( ControlName, "B" );
			if ( YieldInRun ) YieldBlock();
			if ( CancelBlock ) return;
			Sum = m_a + m_b;
		}

		protected override void GenerateDataEvents()
		{
			RaiseEvent( SumReady, 5 );
		}

		protected override void InvokePendingActions()
		{
			// Reset stores no value; setting it only marks an action pending, which this logs, as
			// the unwired Reset check shows.
			if ( ActionPending( "Reset" ) ) Log.Add( "Reset" );
		}
	}

	public class Catcher : Adder, ITalroRixErrorCatcher
	{
		public readonly List<Exception> Caught = new List<Exception>();

		public void ProcessErrorCode(string strControl, int nStatusCode, string strMessage)
		{
		}

		public void ProcessException(object objSender, Exception exception)
		{
			Caught.Add( exception );
		}
	}

	/// <summary>
	/// Shows its input on a label.
	/// </summary>
	public class Display : TalroRix.UserControl
	{
		private readonly Label m_label = new Label();
		private double m_value;
		/// <summary>
		/// Counts ControlOut events, one for each completed wired run.
		/// </summary>
		public int ControlOuts;

		public Display()
		{
			Controls.Add( m_label );
			AddPin( "Value", PinType.DataIn, 2 );
			ControlOut += delegate { ControlOuts++; };
		}

		public double Value
		{
			get { return m_value; }
			set { m_value = value; PropertySet( "Value" ); }
		}

		public string Shown
		{
			get { return m_label.Text; }
		}

		public string Caption
		{
			set { m_label.Text = value; PropertySet( "Caption" ); }
		}

		protected override void RunBlock()
		{
			m_label.Text = m_value.ToString();
		}
	}

	public class Sink : TalroRix.Component
	{
		public int Number { get; set; }
		public DayOfWeek Day { get; set; }
		public object Signal { get; set; }
	}

	static class Wiring
	{
		public static Wire Connect(string form, string source, string trigger, string sourceProperty, string sink, string sinkProperty, int group = 0)
		{
			// SourceGroup defaults to 0; tests pass a shared group when several wires from one
			// source must reach a sink together.
			return new Wire { FormName = form, Source = source, TriggerEvent = trigger, SourceProperty = sourceProperty,
				Sink = sink, SinkProperty = sinkProperty, SourceGroup = group };
		}
	}
}
