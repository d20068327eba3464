/*
 * Runs a real message loop to check three things. The application context invalidates and then
 * starts each start block on first activation, and closing the main form sets ShouldTerminate.
 * Diagram.Exit ends a loop the same way. ShouldTerminate is shared static state, so the test
 * clears it again.
 */
using System.Windows.Forms;
using Xunit;
using static TalroRix.Tests.Wiring;

namespace TalroRix.Tests
{
	public class DiagramTests
	{
		[Fact]
		public void FirstActivationStartsTheStartBlocksAndClosingTheMainFormTerminates()
		{
			var form = new Form();
			var start = new Starter { FormName = "F5", ControlName = "Go" };
			var add = new Adder { FormName = "F5", ControlName = "Add" };
			start.OnStart = () => form.BeginInvoke( (MethodInvoker)form.Close );
			// Closes the form after 20 seconds so a missing Start cannot hang the loop.
			var timeout = new Timer { Interval = 20000 };
			timeout.Tick += delegate { form.Close(); };
			timeout.Start();
			Diagram.Initialize( form );
			Assert.True( Wire.IsInitialized() );

			Application.Run( new TalroRixApplicationContext( form ) );
			timeout.Stop();
			Assert.Equal( "Invalidate Start", string.Join( " ", start.Log ) );
			Assert.True( Diagram.ShouldTerminate() );

			// Later, only new wires into blocks that are already bound.
			Connect( "F5", "Go", "Changed", "Value", "Add", "A" );
			Diagram.Initialize( null );
			Assert.True( Wire.IsInitialized() );
			start.Value = 4;
			start.Operate();
			// While ShouldTerminate is still set, operating the starter leaves Add untouched.
			Assert.Empty( add.Log );
			add.YieldInRun = true;
			add.Operate();
			Assert.Equal( "Pre Run Post", string.Join( " ", add.Log ) );
			Assert.Equal( 0.0, add.Sum );

			Diagram.ShouldTerminate( false );
			start.Operate();
			Assert.Equal( 4.0, add.Sum );

			var exit = new Timer { Interval = 10 };
			exit.Tick += delegate { exit.Stop(); Diagram.Exit(); };
			exit.Start();
			Application.Run( new Form() );
			Assert.True( Diagram.ShouldTerminate() );
			Diagram.ShouldTerminate( false );
		}
	}
}
