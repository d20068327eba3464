/*
 * Checks when components run. A DataIn setter on a wired component runs a full cycle at once,
 * while an unwired one only stores. Two wires in one source group fire their sink once, and a
 * wired ControlIn holds a run until it is triggered. An exception from RunBlock reaches
 * ErrorOccurred and the form's catchers, and it escapes Operate only when AllowThrowExceptions is
 * set.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static TalroRix.Tests.Wiring;

namespace TalroRix.Tests
{
	public class BlockTests
	{
		[Fact]
		public void WiredComponentRunsWhenAnInputIsSetAndUnwiredOnlyStores()
		{
			var src = new Source { FormName = "F1", ControlName = "Src" };
			var add = new Adder { FormName = "F1", ControlName = "Add" };
			var loose = new Adder();
			Connect( "F1", "Src", "Changed", "Value", "Add", "A" );
			Diagram.Initialize( null );

			// B has no wire, yet because Add has one wire the setter runs the whole cycle and logs
			// each hook in order.
			add.B = 1;
			Assert.Equal( "Pre Run Post Sum Status ControlOut", string.Join( " ", add.Log ) );
			src.Value = 2.0;
			src.Operate();
			// The wire set A to 2 and B is still 1, so Sum is 3.
			Assert.Equal( 3.0, add.Sum );

			add.Log.Clear();
			add.CancelInPreRun = true;
			add.B = 5;
			// Cancelling in PreRunBlock stops before RunBlock, so B is stored but Sum keeps 3.
			Assert.Equal( "Pre", string.Join( " ", add.Log ) );
			add.CancelInPreRun = false;
			add.Operate();
			// A still holds 2, so the explicit Operate gives 2 + 5 = 7.
			Assert.Equal( 7.0, add.Sum );

			loose.A = 4;
			loose.Note = "a plain property";
			Assert.Empty( loose.Log );
			loose.Reset = true;
			// An action input on an unwired component still invokes its pending action, without
			// the Pre and Run steps.
			Assert.Equal( "Reset", string.Join( " ", loose.Log ) );
		}

		[Fact]
		public void UserControlOnAFormRunsFromItsWire()
		{
			var form = new Form();
			var src = new Source { FormName = "F2", ControlName = "Src" };
			var display = new Display { FormName = "F2", ControlName = "Show" };
			form.Controls.Add( display );
			new Display().Caption = "unwired";
			Connect( "F2", "Src", "Changed", "Value", "Show", "Value" );
			Diagram.Initialize( form );

			src.Value = "2.5";
			src.Operate();
			Assert.Equal( 2.5.ToString(), display.Shown );
			Assert.Equal( 1, display.ControlOuts );
		}

		[Fact]
		public void ForkRunsADiamondOnceAndWiredControlInGatesTheRun()
		{
			var src = new Source { FormName = "F4", ControlName = "Src" };
			var go = new Source { FormName = "F4", ControlName = "Go" };
			var add = new Adder { FormName = "F4", ControlName = "Add" };
			var gated = new Adder { FormName = "F4", ControlName = "Gated" };
			Connect( "F4", "Src", "Changed", "Value", "Add", "A", 1 );
			Connect( "F4", "Src", "Changed", "Value", "Add", "B", 1 );
			Connect( "F4", "Src", "Changed", "Value", "Gated", "A" );
			Connect( "F4", "Go", "Changed", "", "Gated", "ControlIn" );
			Diagram.Initialize( null );

			src.Value = 3;
			src.Operate();
			Assert.Equal( 1, add.Log.Count( s => s == "Run" ) );
			// Both wires share source group 1, so A and B are both 3 before the single run: 3 + 3
			// = 6.
			Assert.Equal( 6.0, add.Sum );
			Assert.DoesNotContain( "Run", gated.Log );

			go.Operate();
			Assert.Equal( 1, gated.Log.Count( s => s == "Run" ) );
			// Gated stored A as 3 when Src fired, and Go's trigger runs it with B still 0.
			Assert.Equal( 3.0, gated.Sum );

			// A ValidateGroup handler that throws once leaves the block's validity working.
			bool fail = true;
			add.ValidateGroup += delegate { if ( fail ) { fail = false; throw new System.InvalidOperationException(); } };
			Assert.Throws<System.InvalidOperationException>( () => ( (ITalroRix)add ).SetPropertyValid( "A", false ) );
			src.Value = 4;
			src.Operate();
			Assert.Equal( 2, add.Log.Count( s => s == "Run" ) );
			Assert.Equal( 8.0, add.Sum );
		}

		[Fact]
		public void ErrorInARunReachesEventAndCatchersAndIsRethrownOnlyWhenAllowed()
		{
			var bad = new Adder { FormName = "F6", ControlName = "Bad", ThrowInRun = true };
			var catcher = new Catcher { FormName = "F6", ControlName = "Cat" };
			Diagram.Initialize( null );
			Assert.True( Wire.IsInitialized() );
			System.Exception raised = null;
			bad.ErrorOccurred += ( s, e ) => raised = e.Exception;

			bad.Operate();
			var error = Assert.IsType<DivideByZeroExeption>( raised );
			Assert.Equal( "Bad", error.ComponentName );
			Assert.Same( error, catcher.Caught.Single() );

			ErrorManager.RemoveErrorCatcher( catcher );
			bad.Operate();
			Assert.Single( catcher.Caught );

			ErrorManager.AddErrorCatcher( catcher );
			bad.AllowThrowExceptions = true;
			Assert.Throws<DivideByZeroExeption>( () => bad.Operate() );
			// The catcher still receives the error before it is rethrown, so its count reaches 2.
			Assert.Equal( 2, catcher.Caught.Count );
		}
	}
}
