/*
 * Defines the library's exception types, each carrying the name of the component and the property
 * where a problem arose. The base class stores both names and writes them into serialization data
 * under the keys ComponentName and PropertyName. Its serialization constructor reads them back, so
 * a round trip keeps them. Its Message adds the property name on a new line when one is set. Each
 * derived class passes a fixed message, or the caller's message, straight to the matching base
 * constructor.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows.Forms;

namespace TalroRix
{
    [Serializable()]
	public class TalroRixException : System.ApplicationException
	{
		// Fields
		private string m_componentName;
		private string m_propertyName;

		// Protected constructor
		protected TalroRixException(){}

		// Public constructors
		public TalroRixException(string message) : base(message)
		{
			// Both names start empty rather than null here, so Message adds nothing and
			// serialization writes empty strings.
			m_componentName = String.Empty;
			m_propertyName = String.Empty;
		}
		public TalroRixException(string message, string componentName) : base(message)
		{
			m_componentName = componentName;
			m_propertyName = String.Empty;
		}
		/// <summary>
		/// This overload sets neither name, so both stay null; Message still works because it tests
		/// with IsNullOrEmpty.
		/// </summary>
		public TalroRixException(string message, Exception inner) : base(message, inner){}
		public TalroRixException(string message, string componentName, string propertyName) : base(message)
		{
			m_componentName = componentName;
			m_propertyName = propertyName;
		}
		public TalroRixException(string message, string componentName, string propertyName, Exception inner) : base(message, inner)
		{
			m_componentName = componentName;
			m_propertyName = propertyName;
		}

		// Public serialization constructor (must be implemented to derive from Exception)
		public TalroRixException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The keys read here must match those written in GetObjectData, or deserializing a
			// saved exception fails.
			m_componentName = info.GetString("ComponentName");
			m_propertyName = info.GetString("PropertyName");
		}

		// Public properties
		public string ComponentName
		{
			get{ return m_componentName; }
		}
		public string PropertyName
		{
			get{ return m_propertyName; }
		}

		// Public Overrides

		public override void GetObjectData (SerializationInfo info, StreamingContext context)
		{
			// Calling the base first lets it write the message, inner exception and stack data
			// before the two names are added.
			base.GetObjectData(info, context);

			// Add values for serialization
			info.AddValue("ComponentName", this.m_componentName);
			info.AddValue("PropertyName", this.m_propertyName);
		}

		public override string Message
		{
			get
			{
				string message = base.Message;
				// Only the property name is appended; the component name is reachable solely
				// through ComponentName. For example, base message "Attempted to divide by zero"
				// with property "Rate" gives two lines, the second reading "Property Name: Rate".
				if(!String.IsNullOrEmpty(m_propertyName))
				{
					message = message + Environment.NewLine + String.Format("Property Name: {0}", m_propertyName);
				}
				return message;
			}
		}
	}

	[Serializable]
	public class NonNumericValueExeption: TalroRixException
	{
		private const string m_cMessage = "A non-numeric value was encountered where a numeric value was expected";
		public NonNumericValueExeption(string cName, string pName) : base(m_cMessage, cName, pName){}
		public NonNumericValueExeption(string cName, string pName, Exception inner) : base(m_cMessage, cName, pName, inner){}
        /// <summary>
        /// The derived serialization constructors restore both names through the base, so
        /// subclasses keep no state of their own.
        /// </summary>
        protected NonNumericValueExeption(SerializationInfo info, StreamingContext context) : base(info, context){}
	}

	[Serializable]
	public class DivideByZeroExeption: TalroRixException
	{
		private const string m_cMessage = "Attempted to divide by zero";
		public DivideByZeroExeption(string cName, string pName) : base(m_cMessage, cName, pName){}
		public DivideByZeroExeption(string cName, string pName, Exception inner) : base(m_cMessage, cName, pName, inner){}
        protected DivideByZeroExeption(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class ArgumentNullException: TalroRixException
	{
		private const string m_cMessage = "Input value is null";
		public ArgumentNullException(string cName, string pName) : base(m_cMessage, cName, pName){}
		public ArgumentNullException(string cName, string pName, Exception inner) : base(m_cMessage, cName, pName, inner){}
        protected ArgumentNullException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class NotAnArrayException: TalroRixException
	{
		private const string m_cMessage = "A singular value was encountered where an array was expected";
		public NotAnArrayException(string cName, string pName) : base(m_cMessage, cName, pName){}
		public NotAnArrayException(string cName, string pName, Exception inner) : base(m_cMessage, cName, pName, inner){}
        protected NotAnArrayException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class WireException: TalroRixException
	{
		/// <summary>
		/// Unlike its siblings, WireException takes its message from the caller; this overload
		/// leaves both names null.
		/// </summary>
		public WireException(string message, Exception inner) : base(message, inner){}
		public WireException(string message, string cName, string pName, Exception inner) : base(message, cName, pName, inner){}
        protected WireException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	/// <summary>
	/// Each block holds one; nothing is called on it.
	/// </summary>
	public class ExceptionNotification
	{
	}
}
