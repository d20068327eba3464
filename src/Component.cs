/*
 * Base class for dataflow blocks that keep named pins in a hashtable and run when their inputs are
 * ready. Setting a wired input property calls PropertySet, which dispatches on the pin type to a
 * DataReceivedOn handler. That handler marks the pin valid and calls Pretrigger, which calls
 * Trigger once every input pin is valid. Trigger raises PreRunBlock, calls the subclass's
 * RunBlock, raises PostRunBlock and then publishes outputs through UpdateBlockOutputs, whose
 * events mark output pin groups valid. Validity changes from outside arrive through
 * ITalroRix.SetPropertyValid and are ignored while a ValidateGroup handler is running.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;


using Microsoft.Win32;
using System.Reflection;
using System.Windows.Forms;

namespace TalroRix
{
	[DefaultEvent("PostRunBlock")]
	public abstract class Component : System.ComponentModel.Component, ITalroRix
	{
		private License m_license = null;

		/// <summary>
		/// When true, ReportError rethrows the exception after raising ErrorOccurred; otherwise
		/// errors are only reported.
		/// </summary>
		private bool m_bAllowThrowExceptions;

		protected string m_strHelpFile;
		protected string m_strHelpUrl;
		/// <summary>
		/// Set only while ValidateGroup handlers run, so that setPropertyValid ignores validity
		/// changes they cause instead of re-entering the pin logic.
		/// </summary>
		private bool m_bBusyValidating;

		protected string m_status;

		/// <summary>
		/// Maps each pin name to its TalroRixPin; names must be unique, since AddPin rejects
		/// duplicates.
		/// </summary>
		private Hashtable   m_pinList;

		/// <summary>
		/// Both flags are set by incoming data and cleared at the end of each top-level Trigger, so
		/// each run needs fresh input.
		/// </summary>
		private bool   m_bControlInReceived;
		private bool   m_bDataReceived;
		private object m_controlIn;
		private bool   m_bCancelBlock;

		/// <summary>
		/// Depth of nested Trigger calls; only depth 1 runs the block, and the invalidation
		/// handlers use it to skip work while a run is in progress.
		/// </summary>
		private long   m_recursionCount;

		protected ExceptionNotification m_exceptionNotification;

		protected Component()
		{
			// The control input starts out holding true.
			this.m_controlIn = true;

			m_strFormName = "";
			m_strControlName = "";

			m_strHelpFile = null;
			m_strHelpUrl = null;

			m_bIsWired = false;
			m_bControlInConnected = false;

			m_bCancelBlock = false;
			m_bBusyValidating = false;

			m_bControlInReceived = false;
			m_bDataReceived = false;

			m_status = "No Errors.";

			m_bAllowThrowExceptions = false;

			m_exceptionNotification = new ExceptionNotification();

			Wire.AddTalroRixControl( this );

			// The pin list has to exist before the AddPin calls below, which insert into it.
			m_pinList = new Hashtable();
			m_ciPin = AddPin( PinNames.ControlIn, PinType.ControlIn,	PinGroup.None );
			m_coPin = AddPin( PinNames.ControlOut, PinType.ControlOut,	PinGroup.ControlOut );
		}


		protected void CheckLicense()
		{
		}


		[Browsable(false)]
		public object ControlIn
		{
			get
			{
				return m_controlIn;
			}
			set
			{
				this.m_controlIn = value;
				// Storing the value first means handlers reached through PropertySet already see
				// the new control value.
				PropertySet( PinNames.ControlIn );
			}
		}

		[Browsable(false)]
		public bool CancelBlock
		{
			get
			{
				return m_bCancelBlock;
			}
			set
			{
				// PreRunBlock or PostRunBlock handlers, or YieldBlock, can set this to stop the
				// run; Trigger resets it to false before each run.
				this.m_bCancelBlock = value;
			}
		}

		[Browsable(false)]
		public string Status
		{
			get
			{
				return this.m_status;
			}
		}

		#region ITalroRix Members

		private string m_strNamespace;
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string Namespace
		{
			get
			{
				return m_strNamespace;
			}
			set
			{
				m_strNamespace = value;
			}
		}

		/// <summary>
		/// The explicit interface members share their backing fields with the public properties, so
		/// both views always agree.
		/// </summary>
		string ITalroRix.Namespace
		{
			get
			{
				return m_strNamespace;
			}
			set
			{
				m_strNamespace = value;
			}
		}

		private string m_strFormName;
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string FormName
		{
			get
			{
				return m_strFormName;
			}
			set
			{
				m_strFormName = value;
			}
		}

		string ITalroRix.FormName
		{
			get
			{
				return m_strFormName;
			}
			set
			{
				m_strFormName = value;
			}
		}

		private string m_strControlName;
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string ControlName
		{
			get
			{
				return m_strControlName;
			}
			set
			{
				m_strControlName = value;
			}
		}

		string ITalroRix.ControlName
		{
			get
			{
				return m_strControlName;
			}
			set
			{
				m_strControlName = value;
			}
		}

		private bool m_diagramInitiated;

		bool ITalroRix.GetDiagramInitiated()
		{
			return m_diagramInitiated;
		}

		void ITalroRix.SetDiagramInitiated(bool value)
		{
			m_diagramInitiated = value;
		}

		private bool m_bIsWired;
		bool ITalroRix.GetIsWired()
		{
			return m_bIsWired;
		}

		void ITalroRix.SetIsWired(bool value)
		{
			m_bIsWired = value;
		}

		private bool m_bControlInConnected;
		bool ITalroRix.GetControlInConnected()
		{
			return m_bControlInConnected;
		}

		void ITalroRix.SetControlInConnected(bool value)
		{
			m_bControlInConnected = value;
		}

		bool ITalroRix.GetPropertyValid(string propName)
		{
			return getPropertyValid ( propName );
		}

		void ITalroRix.SetPropertyValid(string propName, bool bValid)
		{
			setPropertyValid( propName, bValid );
		}

		void ITalroRix.ShowHelp()
		{
			ShowHelp();
		}

		void ITalroRix.QuickHelp()
		{
			QuickHelp();
		}

		bool ITalroRix.ShowPropertyPages()
		{
			return ShowPropertyPages();
		}

		private object m_tagData;
		object ITalroRix.Tag
		{
			[EditorBrowsable(EditorBrowsableState.Never)]
			get
			{
				return m_tagData;
			}
			[EditorBrowsable(EditorBrowsableState.Never)]
			set
			{
				m_tagData = value;
			}
		}

		PinType ITalroRix.GetPinType(string propName)
		{
			TalroRixPin pin = GetPin(propName);
			// A name with no registered pin reports PinType.Unknown rather than failing.
			if (pin != null) return pin.Type;
			else return PinType.Unknown;
		}

		#endregion

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public object TalroRix_Tag
		{
			get
			{
				return m_tagData;
			}
			set
			{
				m_tagData = value;
			}
		}

		#region protected pin management methods
		private TalroRixPin m_ciPin;
		private TalroRixPin m_coPin;
		#endregion

		[Browsable(true)]
		public bool AllowThrowExceptions
		{
			get
			{
				return m_bAllowThrowExceptions;
			}
			set
			{
				m_bAllowThrowExceptions = value;
			}
		}

		#region protected virtual methods

		protected virtual void RunBlock()
		{
		}

		protected virtual void GenerateDataEvents()
		{
		}

		protected virtual void InvokePendingActions()
		{
		}

		protected virtual void QuickHelp()
		{
			// By default quick help opens the same help topic as full help.
			ShowHelp();
		}

		protected virtual bool ShowPropertyPages()
		{
			return false;
		}

		protected virtual void ShowHelp()
		{
			// Any failure, including a missing registry key, is swallowed, so asking for help
			// never throws.
			try
			{
				// With no topic URL set, nothing is shown.
				if ( m_strHelpUrl != null )
				{
					// The help file path is looked up once and cached in m_strHelpFile for later
					// calls.
					if ( m_strHelpFile == null )
					{
						RegistryKey key = Registry.LocalMachine;
						RegistryKey key3;
						try
						{
							// If the first key is missing, OpenSubKey returns null and GetValue
							// throws, so the catch falls back to the second key.
							using ( key3 = key.OpenSubKey( "SoftWARE\\TalroRix Technology\\TalroRix for Visual Studio.Net" ) )
								m_strHelpFile =  key3.GetValue( "Path" ).ToString() + "TalroRix.chm";
						}
						catch
						{
							using ( key3 = key.OpenSubKey( "SoftWARE\\TalroRix Technology\\TalroRix Component Suite" ) )
								m_strHelpFile =  key3.GetValue( "Path" ).ToString() + "Components.chm";
						}
					}
					Form frm = new Form();
					Help.ShowHelp(frm, m_strHelpFile, m_strHelpUrl);
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion

		/// <summary>
		/// Public entry point that runs the block directly, without the input-validity checks that
		/// Pretrigger performs.
		/// </summary>
		public void Operate()
		{
			Diagram.ShowTrialVersionInfoOnce();
			Trigger();
		}

		#region Pin Management Methods

		protected void InvalidateAllOutputPins()
		{
			// Listeners are told that every group is invalid before the DataOut and ControlOut
			// pins themselves are marked invalid.
			RaiseValidateGroup( PinGroup.All, false );
			foreach ( TalroRixPin pin in m_pinList.Values )
			{
				if (pin.Type == PinType.DataOut || pin.Type == PinType.ControlOut)
				{
					pin.Valid = false;
				}
			}
		}

		protected void ValidateAllOutputPins()
		{
			RaiseValidateGroup( PinGroup.All, true );
			foreach ( TalroRixPin pin in m_pinList.Values )
			{
				if (pin.Type == PinType.DataOut || pin.Type == PinType.ControlOut)
				{
					pin.Valid = true;
				}
			}
		}

		protected TalroRixPin AddPin( string name, PinType type, int groupNumber)
		{
			// A name that is already present, or a null name, makes Hashtable.Add throw an
			// ArgumentException, so AddPin returns null in those cases.
			TalroRixPin p = new TalroRixPin(name, type, true, groupNumber);
			try
			{
				m_pinList.Add( name, p );
				return p;
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		void DataReceivedOnDI(TalroRixPin diPin)
		{
			if (diPin != null)
			{
				diPin.Valid = true;
				// Data input counts as received data, which is one of the conditions Pretrigger
				// checks before calling Trigger.
				m_bDataReceived = true;
				Pretrigger();
			}
		}

		void InvalidateDI(TalroRixPin diPin)
		{
			if (diPin != null)
			{
				diPin.Valid = false;
				// Outputs are invalidated only outside a nested run (depth 0 or 1) and only when
				// no control input is connected.
				if (m_recursionCount <= 1 && !m_bControlInConnected)
				{
					InvalidateAllOutputPins();
				}
			}
		}

		void ValidateDI(TalroRixPin diPin)
		{
			if (diPin != null)
			{
				diPin.Valid = true;
				Pretrigger();
			}
		}

		void DataReceivedOnSI(TalroRixPin siPin)
		{
			if (siPin != null)
			{
				siPin.Valid = true;
				Pretrigger();
			}
		}

		void InvalidateSI(TalroRixPin siPin)
		{
			if (siPin != null)
			{
				siPin.Valid = false;
			}
		}

		void ValidateSI(TalroRixPin siPin)
		{
			if (siPin != null)
			{
				siPin.Valid = true;
				Pretrigger();
			}
		}

		void DataReceivedOnCI(TalroRixPin ciPin)
		{
			if (ciPin != null)
			{
				ciPin.Valid = true;
				m_bDataReceived = true;
				m_bControlInReceived = true;
				Pretrigger();
			}
		}

		void InvalidateCI(TalroRixPin ciPin)
		{
			if (ciPin != null)
			{
				ciPin.Valid = false;
				// Unlike the data-input case, invalidating the control input invalidates the
				// outputs whether or not control is connected.
				if (m_recursionCount <= 1)
				{
					InvalidateAllOutputPins();
				}
			}
		}

		void ValidateCI(TalroRixPin ciPin)
		{
			if (ciPin != null)
			{
				ciPin.Valid = true;
				Pretrigger();
			}
		}

		void DataReceivedOnAI(TalroRixPin aiPin)
		{
			if (aiPin != null)
			{
				// Action inputs do not mark the pin valid; they only flag a pending action, which
				// InvokePendingActions can read through ActionPending.
				aiPin.ActionPending = true;
				Pretrigger();
			}
		}

		void InvalidateAI(TalroRixPin aiPin)
		{
		}

		void ValidateAI(TalroRixPin aiPin)
		{
			if (aiPin != null)
			{
				Pretrigger();
			}
		}

		void DataReceivedOnRI(TalroRixPin riPin)
		{
		}

		void InvalidateRI(TalroRixPin riPin)
		{
		}

		void ValidateRI(TalroRixPin riPin)
		{
		}

		private bool AllInputPinsAreValid()
		{
			// With no input pins at all, the result is true.
			bool bIsValid = true;
			foreach ( TalroRixPin pin in m_pinList.Values )
			{
				if ( pin.IsInputPin() && !pin.Valid )
				{
					bIsValid = false;
					break;
				}
			}
			return bIsValid;
		}

		protected void PropertySet( string propName)
		{
			// Once the diagram reports that it should terminate, property sets are ignored.
			if (!Diagram.ShouldTerminate())
			{
				if (m_bIsWired)
				{
					TalroRixPin p = GetPin( propName );
					if (p != null)
					{
						switch(p.Type)
						{
							case PinType.ControlIn:
								DataReceivedOnCI(p);
								break;
							case PinType.DataIn:
								DataReceivedOnDI(p);
								break;
							case PinType.StatusIn:
								DataReceivedOnSI(p);
								break;
							case PinType.ActionIn:
								DataReceivedOnAI(p);
								break;
							case PinType.ReferenceIn:
								DataReceivedOnRI(p);
								break;
						}
					}
				}
				else
				{
					TalroRixPin p = GetPin( propName );
					// On an unwired block, only action pins react, and they do so immediately: the
					// action is flagged, the action list runs, and the flag is cleared again.
					if ( p != null && p.Type == PinType.ActionIn)
					{
						p.ActionPending = true;
						InvokeActionList();
						p.ActionPending = false;
					}

				}

			}
			else return;
		}

		private void setPropertyValid( string propName, bool valid )
		{
			// Calls made while ValidateGroup handlers run are dropped; see RaiseValidateGroup.
			if ( !m_bBusyValidating )
			{
				TalroRixPin p = GetPin( propName );
				if (p != null)
				{
					switch( p.Type )
					{
						case PinType.ControlIn:
							if (valid) ValidateCI(p);
							else InvalidateCI(p);
							break;
						case PinType.DataIn:
							if (valid) ValidateDI(p);
							else InvalidateDI(p);
							break;
						case PinType.StatusIn:
							if (valid) ValidateSI(p);
							else InvalidateSI(p);
							break;
						case PinType.ActionIn:
							if (valid) ValidateAI(p);
							else InvalidateAI(p);
							break;
						case PinType.ReferenceIn:
							if (valid) ValidateRI(p);
							else InvalidateRI(p);
							break;
					}
				}
			}
		}

		private void Pretrigger()
		{
			if ( AllInputPinsAreValid() )
			{
				// Example: with control connected, a data arrival runs only after control has also
				// arrived; until then the outputs are just marked valid.
				if (m_bDataReceived && ( !m_bControlInConnected || m_bControlInReceived ))
				{
					Trigger();
				}
				else
				{
					ValidateAllOutputPins();
				}
				// Pending actions are processed and cleared each time the inputs are all valid,
				// whether or not the block ran.
				InvokeActionList();
			}
		}

		protected void InvokeActionList()
		{
			InvokePendingActions();
			foreach (TalroRixPin p in m_pinList.Values)
			{
				if (p.Type == PinType.ActionIn)
				{
					// Every action pin is cleared after InvokePendingActions, so each action is
					// handled at most once per call.
					p.ActionPending = false;
				}
			}
		}
		private void Trigger()
		{
			m_recursionCount ++;
			try
			{
				// A nested Trigger, for example from an output handler that feeds back into this
				// block, only adjusts the counter and does nothing else.
				if (m_recursionCount == 1)
				{
					m_bCancelBlock = false;
					RaisePreRunBlock();
					if ( !m_bCancelBlock )
					{
						RunBlock();
						RaisePostRunBlock();
						// A cancel set by a PostRunBlock handler keeps the outputs from being
						// published, but they are still marked valid.
						if (!m_bCancelBlock) UpdateBlockOutputs();
						else ValidateAllOutputPins();
					}
					else
					{
						ValidateAllOutputPins();
					}
					m_bDataReceived = false;
					m_bControlInReceived = false;
				}
			}
			catch(Exception e)
			{
				ReportError(e);
			}
			finally
			{
				// The finally block restores the depth even when ReportError rethrows.
				m_recursionCount --;
			}
		}

		protected virtual void UpdateBlockOutputs()
		{
			// ControlOut is raised last, so by the time it fires, the data and status pins are
			// already marked valid.
			GenerateDataEvents();
			RaiseStatusReady();
			ValidateRemainingOutputs();
			RaiseControlOut();
		}

		private bool getPropertyValid( string propName )
		{
			// An unknown pin name reads as invalid.
			TalroRixPin pin = (TalroRixPin) m_pinList[propName];
			if (pin != null) return pin.Valid;
			else return false;
		}

		[Conditional("DEBUG")]
		protected void TestOutputPinStates()
		{
			bool bTraced = false;
			ArrayList traceList = new ArrayList();
			foreach ( TalroRixPin p in m_pinList.Values )
			{
				if (p.Type == PinType.DataOut && !p.Valid)
				{
					bTraced = true;
					traceList.Add( p.Name );
				}
			}

			if ( bTraced )
			{
				foreach (string s in traceList)
				{
				}
			}
		}

		/// <summary>
		/// just a way to make sure the cpu can get to the user's event handler
		/// </summary>
		protected void YieldBlock()
		{
			// Pumps pending window messages so handlers can run during a long RunBlock; if
			// termination is requested, CancelBlock is set and Trigger then skips publishing the
			// outputs.
			Application.DoEvents();
			if ( Diagram.ShouldTerminate() )
			{
				m_bCancelBlock = true;
			}
		}

		protected void RaiseEvent( EventHandler outputEvent, int groupNumber )
		{
			// Every pin in the group is marked valid before the handler runs, so the receiver sees
			// the outputs as valid.
			foreach ( TalroRixPin pin in m_pinList.Values )
			{
				if ( pin.GroupNumber == groupNumber )
				{
					pin.Valid = true;
				}
			}

			if (outputEvent != null)
			{
				System.EventArgs e = new System.EventArgs();
				outputEvent( this, e );	//invoke the output receiver
			}
		}

		protected void ValidateRemainingOutputs()
		{
			// Example: DataOut pins A and B are invalid in group 2 and C is valid in group 3; A
			// and B become valid, and ValidateGroup is raised once, for group 2.
			ArrayList lstGroups = new ArrayList();
			foreach ( TalroRixPin p in m_pinList.Values )
			{
				if (p.Type == PinType.DataOut && !p.Valid)
				{
					p.Valid = true;
					if ( !lstGroups.Contains( p.GroupNumber ) )
					{
						lstGroups.Add( p.GroupNumber );
					}
				}
			}
			//now Raise the relevant ValidateGroup for the data pins
			if ( lstGroups.Count > 0 )
			{
				foreach ( int groupNumber in lstGroups )
				{
					RaiseValidateGroup( groupNumber, true );
				}
			}
		}

		#endregion

		private TalroRixPin GetPin( string name )
		{
			return (TalroRixPin) m_pinList[name];
		}

		protected bool ActionPending( string name )
		{
			// An unknown name makes the indexer return null, and reading ActionPending then throws
			// a NullReferenceException.
			TalroRixPin p = (TalroRixPin) m_pinList[name];
			return p.ActionPending;
		}

		protected void ReportError( Exception e )
		{
			// The ErrorOccurred handlers and the ErrorManager are both notified before any
			// rethrow.
			RaiseErrorOccurred( e );
			ErrorManager.ThrowError( this, e );
			if ( m_bAllowThrowExceptions ) throw e;
		}

		#region Events
		public event EventHandler PreRunBlock;
		protected void RaisePreRunBlock()
		{
			// Without subscribers this does nothing, so RunBlock runs unless something else has
			// set CancelBlock.
			if (PreRunBlock != null)
			{
				System.EventArgs e = new System.EventArgs();
				PreRunBlock( this, e );
			}
		}

		public event EventHandler PostRunBlock;
		protected void RaisePostRunBlock()
		{
			if (PostRunBlock != null)
			{
				System.EventArgs e = new System.EventArgs();
				PostRunBlock( this, e );
			}
		}

		public event EventHandler ControlOut;
		protected void RaiseControlOut()
		{
			RaiseEvent( ControlOut, PinGroup.ControlOut );
		}

		public event EventHandler StatusReady;
		protected void RaiseStatusReady()
		{
			RaiseEvent( StatusReady, PinGroup.Status );
		}

		public event ValidateGroupEventHandler ValidateGroup;
		protected void RaiseValidateGroup( int nGroupNumber, bool bValid )
		{
			// The event args are built only when someone is subscribed.
			if (ValidateGroup != null)
			{
				ValidateGroupEventArgs e = new ValidateGroupEventArgs( nGroupNumber, bValid );
				if (e != null)
				{
					// The flag makes setPropertyValid ignore calls that come from inside the
					// handlers, and the finally block clears it even if a handler throws.
					m_bBusyValidating = true;
					try
					{
						ValidateGroup( this, e );
					}
					finally
					{
						m_bBusyValidating = false;
					}
				}
			}
		}

		public event ErrorOccurredEventHandler ErrorOccurred;
		protected void RaiseErrorOccurred( Exception e )
		{
			if (ErrorOccurred != null)
			{
				ErrorOccurredEventArgs args = new ErrorOccurredEventArgs( e );
				if (args != null)
				{
					ErrorOccurred( this, args );
				}
			}
		}
		#endregion

		[Conditional( "DEBUG" )]
		protected void VerifyKeyName(string pinName, ref bool bVerify)
		{
			Type classType = this.GetType();
			string strMsg = string.Empty;
			// In DEBUG builds only, bVerify becomes true when the class has an instance property,
			// event or method with this name, public or not; otherwise it becomes false.
			PropertyInfo pInfo = classType.GetProperty( pinName, BindingFlags.Instance | BindingFlags.Public );
			PropertyInfo pInfo2 = classType.GetProperty( pinName, BindingFlags.NonPublic | BindingFlags.Instance );
			if ( pInfo != null || pInfo2 != null ) bVerify = true;
			else
			{
				EventInfo evInfo = classType.GetEvent( pinName, BindingFlags.Instance | BindingFlags.Public );
				EventInfo evInfo2 = classType.GetEvent( pinName, BindingFlags.NonPublic | BindingFlags.Instance );
				if ( evInfo != null || evInfo2 != null ) bVerify = true;
				else
				{
					MethodInfo mInfo = classType.GetMethod( pinName, BindingFlags.Instance | BindingFlags.Public );
					MethodInfo mInfo2 = classType.GetMethod( pinName, BindingFlags.NonPublic | BindingFlags.Instance );
					if ( mInfo != null || mInfo2 != null ) bVerify = true;
					else
					{
						bVerify = false;
						strMsg = string.Format( "*** {0} is not a Property, Event or Method of {1}. ***" , pinName, ToString() );
					}
				}
			}
		}

		[Conditional( "DEBUG" )]
		protected void CheckPinRedundancy(string pinName, ref bool bVerify)
		{
			string strMsg = string.Empty;
			// bVerify is set to false when the name is already in the pin list and is left
			// unchanged otherwise; the call is compiled out of non-DEBUG builds.
			TalroRixPin pin = (TalroRixPin) m_pinList[pinName];
			if ( pin != null )
			{
				bVerify = false;
				strMsg = string.Format( "*** {0} is already contained in the {1} pin list. ***" , pinName, ToString() );
			}
		}

		[Conditional( "DEBUG" )]
		protected void AssertPin(object ob)
		{
			// In DEBUG builds only, breaks into the debugger when given null.
			if ( ob == null) Debugger.Break();
		}
	}
}
