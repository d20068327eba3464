/*
 * Covers library pieces outside the run cycle: exception messages and their binary serialization,
 * the text converters, help lookup through the registry, and the license provider. The help test
 * redirects the Mono registry and the help viewer to a temporary directory. It then reads what a
 * stub viewer wrote to a log.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace TalroRix.Tests
{
	public class LibraryTests
	{
		[Fact]
		public void ExceptionsNameTheirFiguresAndSurviveSerialization()
		{
			// Messages join their parts with the platform newline, so the expected strings are
			// built with it too.
			string nl = Environment.NewLine;
			var family = new TalroRixException[] {
				new NonNumericValueExeption( "Add", "A" ), new DivideByZeroExeption( "Add", "B" ),
				new ArgumentNullException( "Add", "A" ), new NotAnArrayException( "Add", "A" ),
				new WireException( "Invalid data type for Add", "Add", "A", new FormatException() ),
				new InvalidArrayDimensionException( "Add", "A", 2, 3 ), new MinimumArrayLengthException( "Add", "A", 2, 5 ) };
			Assert.Equal( "Attempted to divide by zero" + nl + "Property Name: B", family[1].Message );
			Assert.EndsWith( nl + "Actual Dimension: 2" + nl + "Expected Dimension: 3", family[5].Message );
			Assert.Equal( "Invalid array length" + nl + "Property Name: A" + nl + "Actual Length: 2" + nl + "Minimum Length: 5", family[6].Message );

			foreach ( TalroRixException e in family )
			{
				var stream = new MemoryStream();
				new BinaryFormatter().Serialize( stream, e );
				stream.Position = 0;
				// Each copy must keep its type, component, property and message, including the
				// subclasses' extra figures.
				var copy = (TalroRixException)new BinaryFormatter().Deserialize( stream );
				Assert.Equal( e.GetType(), copy.GetType() );
				Assert.Equal( "Add", copy.ComponentName );
				Assert.Equal( e.PropertyName, copy.PropertyName );
				Assert.Equal( e.Message, copy.Message );
			}
		}

		[Fact]
		public void ConvertersTurnTextIntoTheFirstTypeThatFits()
		{
			var simple = new SimpleObjectConverter();
			// Text becomes an int when it can, else a double, else a bool (matched
			// case-insensitively here), else it stays a string.
			Assert.Equal( 42, simple.ConvertFrom( "42" ) );
			Assert.Equal( 4.5, simple.ConvertFrom( 4.5.ToString() ) );
			Assert.Equal( true, simple.ConvertFrom( "TRUE" ) );
			Assert.Equal( "abc", simple.ConvertFrom( "abc" ) );
			var numeric = new NumericInputConverter();
			Assert.Equal( 5.0, numeric.ConvertFrom( "5" ) );
			Assert.Equal( "abc", numeric.ConvertFrom( "abc" ) );

			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// German culture uses a comma as the decimal separator, so parsing 4.5 shows the
			// invariant culture is used; the finally restores the thread's culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo( "de-DE" );
			try
			{
				Assert.Equal( 4.5, simple.ConvertFromInvariantString( "4.5" ) );
				Assert.Equal( 4.5, numeric.ConvertFromInvariantString( "4.5" ) );
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void QuickHelpOpensTheTopicInTheRegisteredHelpFile()
		{
			// The trailing slash lets file names be appended directly, as the expected help paths
			// show.
			string dir = Path.Combine( Path.GetTempPath(), "talrorix-help-" + Guid.NewGuid().ToString( "N" ) ) + "/";
			Directory.CreateDirectory( dir );
			Environment.SetEnvironmentVariable( "MONO_REGISTRY_PATH", dir + "registry" );
			string viewer = dir + "viewer", log = dir + "viewer.log";
			string stub = Path.GetFullPath( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/helpviewer" ) );
			// The script forwards its arguments to the stub and appends each reply to the log, one
			// line per help call.
			File.WriteAllText( viewer, "#!/bin/sh\n\"" + stub + "\" \"$@\" >> \"" + log + "\"\n" );
			Process.Start( "chmod", "+x " + viewer ).WaitForExit();
			Environment.SetEnvironmentVariable( "MONO_HELP_VIEWER", viewer );
			const string suite = @"SoftWARE\TalroRix Technology\";

			Registry.LocalMachine.CreateSubKey( suite + "TalroRix for Visual Studio.Net" ).SetValue( "Path", dir );
			( (ITalroRix)new Adder() ).QuickHelp();
			// The topic path is the install directory, then the help file name, then the block's
			// own topic.
			Assert.Equal( "help: " + dir + "TalroRix.chm::/Adder.htm", WaitForLine( log, 1 ) );
			( (ITalroRix)new Wire() ).QuickHelp();
			Assert.Equal( "help: " + dir + @"TalroRix.chm::/Controls\Data Acquisition\Wire_control.html", WaitForLine( log, 2 ) );

			Registry.LocalMachine.DeleteSubKeyTree( suite + "TalroRix for Visual Studio.Net" );
			Registry.LocalMachine.CreateSubKey( suite + "TalroRix Component Suite" ).SetValue( "Path", dir );
			( (ITalroRix)new Adder() ).QuickHelp();
			// With only the Component Suite key present, the same topic is looked up in
			// Components.chm.
			Assert.Equal( "help: " + dir + "Components.chm::/Adder.htm", WaitForLine( log, 3 ) );
			Registry.LocalMachine.DeleteSubKeyTree( @"SoftWARE\TalroRix Technology" );
			Directory.Delete( dir, true );
			Diagram.Initialize( null );
		}

		static string WaitForLine(string log, int count)
		{
			// Polls every 100 ms for about ten seconds until the log holds count lines, since the
			// viewer runs as a separate process.
			for ( int i = 0; i < 100 && ( !File.Exists( log ) || File.ReadAllLines( log ).Length < count ); i++ )
				Thread.Sleep( 100 );
			return File.Exists( log ) ? File.ReadAllLines( log )[count - 1] : null;
		}

		[LicenseProvider( typeof( TalroRixLicenseProvider ) )]
		class Licensed
		{
		}

		[Fact]
		public void LicenseProviderGrantsATalroRixLicense()
		{
			// With no instance passed, Validate still returns a license from the provider named on
			// Licensed.
			Assert.IsType<TalroRixLicense>( LicenseManager.Validate( typeof( Licensed ), null ) );
		}
	}
}
