/*
 * Totals the numbers given on the command line and shows the running sum on a form. When the form
 * first activates, NumberSender emits each argument in turn. A wire carries it as text into
 * Summer.Number, whose setter runs Summer so the value is added to Sum. Summer's SumReady event
 * then drives a second wire into SumDisplay.Sum, which rewrites the label. The blocks and wires
 * find each other only through matching FormName and ControlName strings.
 */
using System;
using System.Windows.Forms;

namespace TalroRix.Example
{
	/// <summary>
	/// A start block: at the form's first activation it sends the numbers given on the command
	/// line, one after another.
	/// </summary>
	public class NumberSender : TalroRix.Component, IStartBlock
	{
		private readonly string[] m_numbers;
		public event EventHandler NumberReady;

		public NumberSender(string[] numbers)
		{
			m_numbers = numbers;
		}

		public string Number { get; private set; }

		public void Invalidate()
		{
			InvalidateAllOutputPins();
		}

		public void Start()
		{
			// With arguments 2 and 3, Summer receives 2 and then 3, so Sum goes to 2 and then 5
			// and the label ends at Sum: 5; with no arguments nothing is raised and the label
			// keeps Sum: 0.
			foreach ( string number in m_numbers )
			{
				Number = number;
				RaiseEvent( NumberReady, 1 );
			}
		}
	}

	/// <summary>
	/// Adds each number it receives to its sum.
	/// </summary>
	public class Summer : TalroRix.Component
	{
		private double m_number;
		public event EventHandler SumReady;

		public Summer()
		{
			AddPin( "Number", PinType.DataIn, 2 );
			AddPin( "SumReady", PinType.DataOut, 3 );
		}

		public double Number
		{
			get { return m_number; }
			set { m_number = value; PropertySet( "Number" ); }
		}

		public double Sum { get; private set; }

		protected override void RunBlock()
		{
			// Sum is never reset, so it accumulates across every number delivered.
			Sum += m_number;
		}

		protected override void GenerateDataEvents()
		{
			RaiseEvent( SumReady, 3 );
		}
	}

	/// <summary>
	/// Shows the sum on the form.
	/// </summary>
	public class SumDisplay : TalroRix.UserControl
	{
		private readonly Label m_label = new Label { Text = "Sum: 0", AutoSize = true };
		private double m_sum;

		public SumDisplay()
		{
			Controls.Add( m_label );
			AddPin( "Sum", PinType.DataIn, 2 );
		}

		public double Sum
		{
			get { return m_sum; }
			set { m_sum = value; PropertySet( "Sum" ); }
		}

		protected override void RunBlock()
		{
			m_label.Text = "Sum: " + m_sum;
		}
	}

	public class SumForm : Form
	{
		public SumForm(string[] numbers)
		{
			Text = "TalroRix example";
			new NumberSender( numbers ) { FormName = "SumForm", ControlName = "Numbers" };
			new Summer { FormName = "SumForm", ControlName = "Summer" };
			Controls.Add( new SumDisplay { FormName = "SumForm", ControlName = "Display", Dock = DockStyle.Fill } );
			new Wire { FormName = "SumForm", Source = "Numbers", TriggerEvent = "NumberReady", SourceProperty = "Number",
				Sink = "Summer", SinkProperty = "Number" };
			new Wire { FormName = "SumForm", Source = "Summer", TriggerEvent = "SumReady", SourceProperty = "Sum",
				Sink = "Display", SinkProperty = "Sum" };
			// Runs after every block and wire exists; a wire made later is bound only by another
			// Initialize call, as DiagramTests does.
			Diagram.Initialize( this );
		}

		[STAThread]
		static void Main(string[] args)
		{
			Application.Run( new TalroRixApplicationContext( new SumForm( args ) ) );
		}
	}
}
