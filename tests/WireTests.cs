/*
 * Drives wires end to end by setting a Source's Value and operating it. Covers name binding with
 * form and namespace prefixes, and type conversion into int, enum and object sinks. Also covers
 * cancelling from a RunBlock handler, Enable and OneShotEnable, conversion errors reaching a
 * catcher, and Beep.
 */
using System;
using System.Linq;
using Xunit;
using static TalroRix.Tests.Wiring;

namespace TalroRix.Tests
{
	public class WireTests
	{
		[Fact]
		public void WireBindsByNameConvertsAndObeysCancelAndEnable()
		{
			var text = new Source { FormName = "W3", ControlName = "Text" };
			var day = new Source { FormName = "W3", ControlName = "Day" };
			var sink = new Sink { FormName = "W3", ControlName = "Snk", Namespace = "Ns" };
			var catcher = new Catcher { FormName = "W3", ControlName = "Cat" };
			Wire toNumber = Connect( "W3", "Text", "Changed", "Value", "Snk", "Number" );
			// Source and sink names may carry the form name and the sink's namespace as prefixes.
			Connect( "W3", "W3.Day", "Changed", "Value", "Ns.W3.Snk", "Day" );
			Connect( "W3", "Day", "Changed", "", "W3.Snk", "Signal" );
			int controlOuts = 0;
			toNumber.ControlOut += delegate { controlOuts++; };
			toNumber.RunBlock += delegate { toNumber.CancelBlock = ( (string)text.Value ) == "13"; };
			Diagram.Initialize( null );
			Assert.True( Wire.IsInitialized() );

			Send( text, "42" );
			Assert.Equal( 42, sink.Number );
			Assert.Equal( 1, controlOuts );
			Send( day, "Friday" );
			Assert.Equal( DayOfWeek.Friday, sink.Day );
			// A wire with no SourceProperty still writes 0 into Signal.
			Assert.Equal( 0, sink.Signal );
			Send( day, 1 );
			// The integer 1 converts to the enum value Monday.
			Assert.Equal( DayOfWeek.Monday, sink.Day );

			Send( text, "13" );
			toNumber.Enable = false;
			Send( text, "7" );
			// The 13 was cancelled by the RunBlock handler and the 7 was blocked by Enable, so 42
			// remains and no ControlOut was raised.
			Assert.Equal( 42, sink.Number );
			Assert.Equal( 1, controlOuts );
			toNumber.OneShotEnable = true;
			Send( text, "8" );
			Send( text, "9" );
			// OneShotEnable lets a single value through a disabled wire: 8 arrives and 9 does not.
			Assert.Equal( 8, sink.Number );

			toNumber.Enable = true;
			Send( text, "abc" );
			var error = Assert.IsType<WireException>( catcher.Caught.Single() );
			Assert.Equal( "Snk", error.ComponentName );
			Assert.Equal( "Number", error.PropertyName );
		}

		[Fact]
		public void BeepingWireStillCarriesItsValue()
		{
			var src = new Source { FormName = "W5", ControlName = "Src" };
			var sink = new Sink { FormName = "W5", ControlName = "Snk" };
			var catcher = new Catcher { FormName = "W5", ControlName = "Cat" };
			Connect( "W5", "Src", "Changed", "Value", "Snk", "Number" ).Beep = true;
			Diagram.Initialize( null );

			Send( src, 5 );
			Assert.Equal( 5, sink.Number );
			Assert.Empty( catcher.Caught );
		}

		static void Send(Source source, object value)
		{
			source.Value = value;
			source.Operate();
		}
	}
}
