/*
 * Defines an exception that carries an actual and an expected array dimension along with the class
 * and property names passed to the base TalroRixException. It keeps both integers through
 * serialization and adds them to the message text. The serialization constructor reads the same
 * two keys that GetObjectData writes, so the key strings must stay in step.
 */
namespace TalroRix {
	
	using System;
	using System.Runtime.Serialization;

	//---------------------------------------------------------------------------
	// Class: InvalidArrayDimensionException
	//---------------------------------------------------------------------------
	[Serializable]
	public class InvalidArrayDimensionException : TalroRixException {
		
		/// <summary>
		/// Base message passed by both public constructors; the serialization constructor restores
		/// the base state from the stream instead.
		/// </summary>
		private const string m_cMessage = "Invalid array dimension";

		private int m_actualDimension;
		private int m_expectedDimension;

		//---------------------------------------------------------------------------
		// Constructors
		//---------------------------------------------------------------------------
			
		public InvalidArrayDimensionException(string cName, string pName, int arrDim, int exArrDim) : base(m_cMessage, cName, pName) {
			m_actualDimension = arrDim;
			m_expectedDimension = exArrDim;
		}

		/// <summary>
		/// Same as the constructor above, but it passes the causing exception to the base so that
		/// it appears as InnerException.
		/// </summary>
		public InvalidArrayDimensionException(string cName, string pName, int arrDim, int exArrDim, Exception inner)
			: base(m_cMessage, cName, pName, inner) {
			m_actualDimension = arrDim;
			m_expectedDimension = exArrDim;
		}

		protected InvalidArrayDimensionException(SerializationInfo info, StreamingContext context) : base(info, context) {
			// These key names must match the ones written in GetObjectData; if a key is missing,
			// GetInt32 throws SerializationException during deserialization.
			m_actualDimension = info.GetInt32("ActualDimension");
			m_expectedDimension = info.GetInt32("ExpectedDimension");
		}

		//---------------------------------------------------------------------------
		// ActualDimension Property
		//---------------------------------------------------------------------------
		public int ActualDimension {
			get { return m_actualDimension; }
		}

		//---------------------------------------------------------------------------
		// ExpectedDimension Property
		//---------------------------------------------------------------------------
		public int ExpectedDimension {
			get { return m_expectedDimension; }
		}

		//---------------------------------------------------------------------------
		// Descendant Interface
		//---------------------------------------------------------------------------

		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			
			// Get the parent properties
			base.GetObjectData(info, context);	
		
			// Save the private data
			info.AddValue("ActualDimension", m_actualDimension);
			info.AddValue("ExpectedDimension", m_expectedDimension);
		}

        public override string Message {
            get {
			    string strActual = string.Format("Actual Dimension: {0}", m_actualDimension);
			    string strExpected = string.Format("Expected Dimension: {0}", m_expectedDimension);
			
                // Example: with actual 2 and expected 3, the result is the base message followed
                // by "Actual Dimension: 2" and "Expected Dimension: 3", each on its own line.
                return base.Message + Environment.NewLine + strActual + Environment.NewLine + strExpected;
            }
        }
	}
}
