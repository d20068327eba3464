using System;
using System.Runtime.Serialization;

namespace TalroRix
{
	/// <summary>
	/// Summary description for MinimumArrayLengthException.
	/// </summary>
	[Serializable]
	public class MinimumArrayLengthException : TalroRixException
	{
		//
		// Error messages
		private const string m_cMessage = "Invalid array length";

		// The array length
		private int m_actualLength;

		// The expected minimum length
		private int m_minimumLength;

		/// <summary>
		/// Constructor for the MinimumArrayLengthException class
		/// </summary>
		/// <param name="cName">The name of the class causing the exception</param>
		/// <param name="pName">The name of the property causing the exception</param>
		/// <param name="actualLength">The actual length of the array</param>
		/// <param name="minimumLength">The expected minimum length of the array</param>
		public MinimumArrayLengthException(string cName, string pName, int actualLength, int minimumLength) 
			: base(MinimumArrayLengthException.m_cMessage, cName, pName)
		{
			// The constructor stores the lengths as given and never checks that actualLength is
			// below minimumLength; the caller decides that the array is too short.
			m_actualLength = actualLength;
			m_minimumLength = minimumLength;
		}

		/// <summary>
		/// Constructor for the MinimumArrayLengthException class with
		/// a wrapped inner exception.
		/// </summary>
		/// <param name="cName">The name of the class causing the exception</param>
		/// <param name="pName">The name of the property causing the exception</param>
		/// <param name="actualLength">The actual length of the array</param>
		/// <param name="minimumLength">The expected minimum length of the array</param>
		/// <param name="inner">The inner exception that was the cause for this exception.</param>
		public MinimumArrayLengthException(string cName, string pName, int actualLength, int minimumLength, Exception inner) 
			: base(MinimumArrayLengthException.m_cMessage, cName, pName, inner)
		{
			m_actualLength = actualLength;
			m_minimumLength = minimumLength;
		}

		/// <summary>
		/// This constructor is needed for serialization.
		/// </summary>
		/// <param name="info">A serialized information object.</param>
		/// <param name="context">A streaming context object.</param>
		public MinimumArrayLengthException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The key names must match the ones written in GetObjectData, or deserialization
			// throws for a missing entry.
			m_actualLength = info.GetInt32("ActualLength");
			m_minimumLength = info.GetInt32("MinimumLength");
		}

		public int ActualLength
		{
			get { return m_actualLength; }
		}

		public int MinimumLength
		{
			get { return m_minimumLength; }
		}

		/// <summary>
		/// Gives a description of the serialize info object.
		/// </summary>
		/// <param name="info">A serialized information object.</param>
		/// <param name="context">A streaming context object.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base data goes in first so the class and property names survive a round trip
			// together with the two lengths.
			base.GetObjectData (info, context);
			info.AddValue("ActualLength", m_actualLength);
			info.AddValue("MinimumLength", m_minimumLength);
		}

		public override string Message
		{
			get 
			{
				string actLen = string.Format("Actual Length: {0}", m_actualLength);
				string minLen = string.Format("Minimum Length: {0}", m_minimumLength);
				// The message takes three lines, for example "Invalid array length", "Actual
				// Length: 2", "Minimum Length: 5", so a log shows both numbers without reading the
				// properties.
				return base.Message + System.Environment.NewLine + 
									  actLen + System.Environment.NewLine + minLen;

			}
		}
	}
}
