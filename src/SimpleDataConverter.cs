using System;
using System.ComponentModel;
using System.Globalization;

namespace TalroRix
{
	/// <summary>
	/// IMPORTANT: The order that we typecast here is critical.
	/// It has been expreiemnted on to make sure our wires work smoothly.
	/// 
	/// Simple Data Type Converter converts between simple types (convertable to primitive) and 
	/// any other simple type without a loss of data.
	/// </summary>
	public class SimpleObjectConverter: TypeConverter
	{
		public SimpleObjectConverter()
		{
		}
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			// Any string source type is accepted here, because ConvertFrom decides what the text
			// becomes.
			if ( Type.GetTypeCode( sourceType ) == TypeCode.String )
				return true;
			return base.CanConvertFrom (context, sourceType);
		}
		
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object obj)
		{
			// The first conversion that succeeds wins: Int32, then Double, then the bool words,
			// then the string itself. Reordering changes the result type, for example "3" would
			// become a double 3.0 if Double came first.
			object Value = new object();
			try
			{				
				// Check if it is an Int32
				Value = Convert.ChangeType( obj, TypeCode.Int32, culture );
			}
			catch(Exception)
			{
				try
				{
					// Check if it is a Double
					Value = Convert.ChangeType( obj, TypeCode.Double, culture );
				}
				catch
				{
					// Reached only when neither number conversion worked. "TRUE" and "False" both
					// map to bools because the test is case-insensitive, and any other text is
					// returned unchanged.
					string strValue = (string)Convert.ChangeType( obj, TypeCode.String );
					if( strValue.ToLower() == "true" )
						Value = true;
					else if( strValue.ToLower() == "false" )
						Value = false;
					else
						Value = strValue;
				}
			}
			return Value;
		}
	}

	/// <summary>
	/// Numeric Input converter is used in properties of textboxes on the form.
	/// NumericInputConverter converts anything that comes in to a numeric value.
	/// It a string is used as input, it isn't changed to a number.
	/// </summary>
	public class NumericInputConverter: TypeConverter
	{
		public NumericInputConverter()
		{
		}
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if ( Type.GetTypeCode( sourceType ) == TypeCode.String )
				return true;
			return base.CanConvertFrom (context, sourceType);
		}
		
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object obj)
		{
			// A value that converts to Double always comes out as a double, even "5"; anything
			// else falls back to its ToString text.
			object Value = new object();
			try
			{				
				// Check if we can convert to a double						
				Value = Convert.ChangeType( obj, TypeCode.Double, culture );
			}
			catch(Exception)
			{				
				// It accepts any string. That's why no try catch block for strings.
				Value = obj.ToString();
			}
			return Value;
		}
	}
}
