using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TalroRix
{
	[ToolboxBitmap(typeof(Wire))]
	public class Wire : System.ComponentModel.Component, ITalroRix
	{
		/// <summary>
		/// MessageBeep is called with -1 (0xFFFFFFFF) in Run to play the simple system beep when
		/// Beep is set.
		/// </summary>
		[DllImport("user32.dll")]
		
		public static extern int MessageBeep (int nSound) ;
		//fields
		private Wire     m_wireFork;
		private bool     m_bValidPath;
		private int      m_nRecursionLevel;
		private bool     m_bAllowThrowExceptions;
		private string   m_strTriggerEvent;
		private int      m_nSourceGroup;
		private string   m_strSourceProperty;
		private string   m_strSinkProperty;
		private Type	 m_typeSink;
		private string   m_strSource;
		private string   m_strSink;
		private object	 m_source;
		private object	 m_sink;
		private object   m_value;
		private bool     m_bCancelBlock;
		private bool     m_bEnable;
		private bool	 m_bOneShotEnable;
		private bool	 m_bBeep;
		private	bool	 m_bDiagramInitiated;
		private bool	 m_bIsWired;
		private bool	 m_bControlInConnected;
		
		//events
		public event EventHandler RunBlock;
		public event	EventHandler	ControlOut;

		//private collections - used for static binding
		private static ArrayList s_newWires = null; //array of Wire objects
		private static ArrayList s_apStartBlocks = null; //array of start blocks
		private static ArrayList s_oldWires = new ArrayList(); //array of Wire objects
		private static ArrayList s_newBlocks = null; //array of all controls
		private static ArrayList s_oldBlocks = new ArrayList(); //array of all controls
		
		private	static bool		s_bStarted = false;

		public Wire() 
			: base()
		{
			// A wire that points to itself has no fork. validate walks this ring until it comes
			// back to this wire, so the link must never be null.
			m_wireFork = this;
			m_bValidPath = true;
			m_nRecursionLevel = 0;
			m_bEnable = true;
			m_bAllowThrowExceptions = false;
			m_strNamespace = "";
			m_strFormName = "";
			m_strControlName = "";

			// Constructor called
			AddTalroRixWire(this);
			
			// Set the sink data type			
			updateSinkType();
		}

		/// <summary>
		/// Just encapsulates the updating of m_typeSink. 
		/// </summary>
		void updateSinkType()
		{
			// If we haven't been passed a type, check the sink control's property type
			m_typeSink = null;
			// If the sink or property can't be resolved, m_typeSink stays null and Run then skips
			// the type conversion.
			try
			{
				if ( ( m_sink != null ) && ( m_strSinkProperty != null ))
				{					
					PropertyDescriptor pd = TypeDescriptor.GetProperties( m_sink )[ m_strSinkProperty ];
					if ( pd != null )
					{
						m_typeSink = pd.PropertyType;
						if ( m_typeSink == null )
							m_typeSink = pd.GetValue( m_sink ).GetType();
					}
				}
			}
			catch (Exception)
			{
			}
		}
		
		[Browsable(true)]
		public bool AllowThrowExceptions
		{
			get { return m_bAllowThrowExceptions; }
			set { m_bAllowThrowExceptions = value; }
		}

		/// <summary>
		/// Every error is sent to the ErrorManager first. It is rethrown only when
		/// AllowThrowExceptions is set, otherwise the wire goes on running.
		/// </summary>
		private void ReportException(object sender, Exception e)
		{
			// No location (not in a code block)
			ErrorManager.ThrowError(sender, e);
			if (m_bAllowThrowExceptions)
				throw e;
		}
		
		// This function encapsulates a single statement that is used in numerous functions below
		// Abstraction in overkill, but the method might later change with a better implementation
		private static bool isMatch(object obj, string strNamespace, string strFormName, string strControlName, int iIndex)
		{
			// A direct cast, so an object in the lists that doesn't implement ITalroRix throws
			// InvalidCastException here instead of returning false. The index argument is ignored
			// in the comparison.
			ITalroRix talroRix = (ITalroRix)obj;
			if ((( talroRix != null ) && (String.Equals(strControlName, talroRix.ControlName))) &&		
				 (String.Equals(strFormName, talroRix.FormName)))				//optional clauses after
				if ((strNamespace.Length == 0) || (String.Equals(strNamespace, talroRix.Namespace)))
					return true;
			return false;
		}
		
		private object LocateControl(string strName)
		{
			// When this function is changed to perform a binding upon loading, uses (this.SourceName="Generator.Output") should
			// be replaced so that the location of the controls is done only once.
			if ((null != strName) && (!strName.Equals(string.Empty)))
			{
				string strCurNamespace = "";
				string strCurFormName = "";
				string strCurControlName = "";
				int iIndex = -1;
				string[] strData;
				// Names are read from the right: "Ns.Form.Ctrl", "Form.Ctrl" or "Ctrl". A missing
				// form name or namespace is taken from this wire, and a trailing "(n)" becomes
				// iIndex, for example "Gen(12)" gives Gen and 12.
				strData = strName.Split('.');
				if (strData.Length > 0)
				{
					strCurControlName = strData[strData.Length - 1];
					if (strData.Length > 1)
					{
						strCurFormName = strData[strData.Length - 2];
						if (strData.Length > 2)
							strCurNamespace = strData[strData.Length - 3];
						else 
							strCurNamespace = m_strNamespace;
					}
					else 
						strCurFormName = m_strFormName;
					strData = strCurControlName.Split('(');
					if (strData.Length > 1)
					{
						strCurControlName = strData[0];
						string strNumeral = strData[1];
						int iCurIndex = 0;
						//skip chars prior to numeral - should be none
						while (iCurIndex < strNumeral.Length && 
							!('0' <= strNumeral[iCurIndex] && '9' >= strNumeral[iCurIndex]))
							iCurIndex++;
						iIndex = 0;
						while (iCurIndex < strNumeral.Length && 
							('0' <= strNumeral[iCurIndex] && '9' >= strNumeral[iCurIndex]))
							iIndex = iIndex * 10 + (strNumeral[iCurIndex++] - '0');
					}
					//trim whitespace on all strings
					strCurNamespace = strCurNamespace.Trim();
					strCurFormName = strCurFormName.Trim();
					strCurControlName = strCurControlName.Trim();
					//new blocks
					if (null != s_newBlocks)
						foreach (object obj in s_newBlocks)	
							if (isMatch(obj, strCurNamespace, strCurFormName, strCurControlName, iIndex)) 
								return obj;									
					//new wires
					if (null != s_newWires)
						foreach (object obj in s_newWires)	
							if (isMatch(obj, strCurNamespace, strCurFormName, strCurControlName, iIndex)) 
								return obj;														
					//old blocks
					if (null != s_oldBlocks)
						foreach (object obj in s_oldBlocks)										
							if (isMatch(obj, strCurNamespace, strCurFormName, strCurControlName, iIndex)) 
								return obj;						
					//old wires
					if (null != s_oldWires)
						foreach (object obj in s_oldWires)
							if (isMatch(obj, strCurNamespace, strCurFormName, strCurControlName, iIndex)) 
								return obj;		
				} 
			} 
			return null;
		}

		public string TriggerEvent
		{
			get { return  m_strTriggerEvent; }
			set { m_strTriggerEvent = value; }
		}
								
		public int SourceGroup
		{
			get { return m_nSourceGroup; }
			set { m_nSourceGroup = value; }
		}

		public string SourceProperty
		{
			get { return  m_strSourceProperty; }
			set { m_strSourceProperty = value; }
		}

		public string SinkProperty
		{
			get { return m_strSinkProperty; }
			set
			{
				m_strSinkProperty = value;
				updateSinkType();				
			}
		}

		public string Source
		{
			get { return m_strSource; }
			set
			{
				m_strSource = value;
				m_source = null;
			}
		}
		
		public string Sink
		{
			get { return m_strSink; }
			set
			{
				m_strSink = value;
				m_sink = null;
			}
		}

		private object SourceControl
		{
			get
			{
				if (null == m_source) 
					m_source = LocateControl(m_strSource);
				return m_source;
			} 
		}

		private object SinkControl
		{
			get
			{
				if (null == m_sink)
				{
					m_sink = LocateControl(m_strSink);
					updateSinkType();
				}

				return m_sink;
			} 
		}

		public object Value
		{
			get { return m_value; }
			set { m_value = value; }
		}

		public bool CancelBlock
		{
			get { return m_bCancelBlock; }
			set { m_bCancelBlock = value; }
		}

		public bool Enable
		{
			get { return m_bEnable; }
			set { m_bEnable = value; }
		}

		public bool OneShotEnable
		{
			get { return  m_bOneShotEnable; }
			set { m_bOneShotEnable = value; }
		}

		public bool Beep
		{
			get { return  m_bBeep; }
			set { m_bBeep = value; }
		}        

		public void RaiseRunBlock()
		{			
			EventArgs evtArg = new EventArgs();
			if (RunBlock != null) RunBlock(this, evtArg);
		}
		
		// This event occurs right after the blocks it is connected to run
		public void RaiseControlOut()
		{			
			EventArgs evtArg = new EventArgs();
			if (ControlOut != null) ControlOut(this, evtArg);
		}

		private bool hasSameSourceAs(Wire wire)
		{
			// A group number of 0 on the other wire means no grouping, so wires only join a fork
			// when they share both a source and a non-zero group.
			if (( SourceControl != null ) && ( SourceControl == wire.SourceControl ) && ( wire.m_nSourceGroup != 0 ) && (m_nSourceGroup == wire.m_nSourceGroup))
				return true;
			else
				return false;
		}

		public static void Initialize()
		{	
			try
			{
				Diagram.ShowTrialVersionInfoOnce();				
				if (!IsInitialized())
				{
					// for each new wire - see if it duplicates an older wire
					if (s_newWires != null)
					{
						foreach (Wire newWire in s_newWires)
							newWire.m_wireFork = newWire;

						// Swapping the m_wireFork links joins two rings into one, like linked-list
						// splicing, so every wire with the same source and group ends up in a
						// single cycle.
						foreach (Wire newWire in s_newWires)
						{
							if (newWire.m_wireFork == newWire)
							{
								foreach (Wire compWire in s_newWires)
								{
									if (newWire != compWire)
									{
										if (newWire.hasSameSourceAs(compWire))
										{
											Wire temp = newWire.m_wireFork;
											newWire.m_wireFork = compWire.m_wireFork;
											compWire.m_wireFork = temp;
											break;
										}
									}
								}
							}

							if (newWire.m_wireFork == newWire)
							{
								foreach (Wire compWire in s_oldWires)
								{
									if (newWire != compWire)
									{
										if (newWire.hasSameSourceAs(compWire))
										{
											Wire temp = newWire.m_wireFork;
											newWire.m_wireFork = compWire.m_wireFork;
											compWire.m_wireFork = temp;
											break;
										}
									}
								}
							}
						}

						foreach (Wire newWire in s_newWires)
							if (newWire != null) 
								newWire.sinkTriggerEvent();
					}
					
					if (s_newBlocks != null)
						foreach (object objBlock in s_newBlocks)
							ErrorManager.AddErrorCatcher(objBlock);
					
					if (s_newWires != null)
						foreach (Wire newWire in s_newWires)
						{
							if(newWire.SourceControl != null)
							{
								ITalroRix obj = (ITalroRix)newWire.SourceControl;	
								if(obj != null)
									obj.SetIsWired(true);
							}
							if(newWire.SinkControl != null)
							{
								ITalroRix obj = (ITalroRix)newWire.SinkControl;
								if(obj != null)
								{
									obj.SetIsWired(true);

									//if it is on an edit box - this wire has control in connected
									//boolean is to disable this edit box
									if(obj.GetPinType(newWire.m_strSinkProperty) == PinType.ControlIn)
										obj.SetControlInConnected(true);
								}
							}
						}

					//check for presence of start blocks and store them

					s_apStartBlocks = new ArrayList();					
					if (s_newBlocks != null)
					{					
						foreach (object obj in s_newBlocks)
						{
							if(obj is IStartBlock)
								s_apStartBlocks.Add(obj);								
						}					
					}

					//commit all changes					
					if (s_newWires != null)
					{
						s_oldWires.AddRange(s_newWires);
						s_newWires = null;
					}
				
					if (s_newBlocks != null)
					{
						s_oldBlocks.AddRange(s_newBlocks);
						s_newBlocks = null;
					}
				
				}
			}			
			catch (Exception e)
			{
				ErrorManager.ThrowError(null, e);
			}
		}
		
		public static bool IsInitialized()
		{
			// Adding any new wire or control after Initialize makes this false again, so the next
			// Initialize call binds only the newcomers.
			return ((s_newBlocks == null) && (s_newWires == null));
		}

		public static void TriggerStartBlocks()
		{
			s_bStarted = true;
			
			if(s_apStartBlocks != null)
			{
				if(s_apStartBlocks.Count > 0)
				{
					foreach (IStartBlock obj in s_apStartBlocks)
					{
						obj.Invalidate();
						obj.Start();
					}
				}
			}
		}

		public static bool Started()
		{
			return s_bStarted;
		}

		//Raises the "Changed" event on the Source object.
		private void sinkTriggerEvent()
		{
			try
			{
				if (SourceControl != null)
				{
					// triggering event:

					// surprisingly difficult to get event from a non-delegeted type
					// in non-deleated type, it resembles a private member, we need to get the publc one
					Type eventType = m_source.GetType();
					// A trigger event the source doesn't have is skipped without any error, so a
					// misspelled TriggerEvent just leaves the wire inert.
					EventInfo eventInfo = eventType.GetEvent(m_strTriggerEvent);
					if (eventInfo != null)
						eventInfo.AddEventHandler(m_source, new EventHandler(runWire));						
					
					// add confirmation event
					EventInfo groupEventInfo = eventType.GetEvent("ValidateGroup");
					if (groupEventInfo != null)
						groupEventInfo.AddEventHandler(m_source, new ValidateGroupEventHandler(validateGroup));						
				}
			}
			catch (Exception e)
			{
				ReportException(this, e);
			}
		}

		// This variable controls the execution of the code below. When multiple functions are hooked
		// up to the same control.

		// Run is called when the actual function in attatched to the control

		// evtSource is the object sent from the main body - spec
		// wireSource is the object the function is attached to - control class

		protected void runWire(object evtSource, EventArgs evtArgs)
		{
			Run();
		}

		protected void Run()
		{
			// The counter stops re-entry: if writing to the sink raises the trigger again, the
			// nested Run does nothing and the counter still drops in finally.
			m_nRecursionLevel ++;
			try
			{
				// note that other code calls this function to propagate the signal

				if (m_nRecursionLevel == 1)
				{
					if (m_bEnable || m_bOneShotEnable)
					{
						// A one-shot enable is used up on the first run, even if reading or
						// writing then fails.
						m_bOneShotEnable = false;
						validate(PinGroup.All, false);

						if (m_bBeep)
							MessageBeep(unchecked((int)0xFFFFFFFF)); 
				
						//updates the value based on the properties of the source
						if (SourceControl != null)
						{
							// An empty SourceProperty means the wire carries only a signal and
							// sends the value 0; a null one goes down the reflection path and
							// reports an error.
							if (m_strSourceProperty == "")//no property - just pull out signalling function
								m_value = 0;
							else
							{							
								try
								{                                    
									try
									{
										m_value = TypeDescriptor.GetProperties( m_source )[ m_strSourceProperty ].GetValue( m_source );
									}
									catch(Exception)
									{   
										// get data from property
										Type typeSource = m_source.GetType();
										PropertyInfo piSource = typeSource.GetProperty(m_strSourceProperty);
										m_value = piSource.GetValue(m_source, null);
									}
								}
								catch (Exception e)
								{                                    
									WireException wireException = new WireException( m_strFormName + "." + m_strControlName + " could not read property " + m_strSource + "." + m_strSourceProperty, e );
									ReportException(m_source, wireException );
									return;
								}
							}
						}

						// Try to cast the object into the proper data type

						try
						{
							if ( m_typeSink != null )
							{
								// An enum value that is not defined is passed on unchanged, and
								// any conversion failure is swallowed, so the sink setter is what
								// reports the bad type.
								if ( m_typeSink.IsEnum )
								{
									if ( Enum.IsDefined( m_typeSink, m_value ) )
										m_value = Enum.Parse( m_typeSink, m_value.ToString(), true );
								}
								else if ( !m_typeSink.Equals( m_value.GetType() ) )
								{
									m_value = System.Convert.ChangeType(m_value, m_typeSink);
								}
							}
						}
						catch(Exception)
						{
						}

						// CancelBlock is reset before each RunBlock so that handlers can veto this
						// run only; a veto also skips ControlOut.
						m_bCancelBlock = false;
						RaiseRunBlock();
						
						if (!m_bCancelBlock)
						{														
							//update the sink

							if (SinkControl != null)
							{								
								try
								{
									// check if the property is there - this is an efficency and the code before could be replaced
									try
									{
										TypeDescriptor.GetProperties( m_sink )[ m_strSinkProperty ].SetValue( m_sink, m_value );
									}
									catch(Exception)
									{
										// get data from property
										Type typeSink = m_sink.GetType();
										PropertyInfo piSink = typeSink.GetProperty(m_strSinkProperty);
										piSink.SetValue(m_sink, m_value, null);
									}
								}
								catch(Exception outerError)
								{	
									WireException newError = new WireException("Invalid data type for " + m_strSink, m_strSink, m_strSinkProperty, outerError);
									ReportException(m_sink, newError);
								}
							}

							RaiseControlOut();
							m_bValidPath = true;
						}
					}
				}
			}
			catch (Exception e)
			{
				ReportException(this, e);
			}
			finally
			{
				m_nRecursionLevel --;
			}
							
		}

		protected void validateGroup(object evtSource, ValidateGroupEventArgs evtArgs)
		{
			validate(evtArgs.GroupNumber, evtArgs.Valid);
		}

		private void validate(int nGroupNumber, bool bValid)
		{
			if ((nGroupNumber == PinGroup.All) || (nGroupNumber == m_nSourceGroup))
			{
				if (m_bValidPath != bValid)
				{
					m_bValidPath = bValid;
					// The walk goes round the fork ring until it is back at this wire. Each wire
					// updates m_bValidPath before it recurses, so the matching check stops the
					// recursion from running forever.
					for (Wire wireCur = m_wireFork; !wireCur.Equals(this); wireCur = wireCur.m_wireFork)
						wireCur.validate(PinGroup.All, bValid);
					if (null != SinkControl)
					{
						ITalroRix talroRix = (ITalroRix)m_sink; 
						if (null != talroRix)
							talroRix.SetPropertyValid(m_strSinkProperty, bValid);
					}
				}
			}
		}
		//provout -  quickhelp
		private void ShowHelp()
		{
			try 
			{       
				string strPage = "Controls\\Data Acquisition\\Wire_control.html";
				if( strPage != null )
				{
					Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine;
					Microsoft.Win32.RegistryKey subKey = key.OpenSubKey(@"SoftWARE\TalroRix Technology\TalroRix for Visual Studio.Net");
					// Throws when the registry key or the "Path" value is missing; the empty catch
					// then just skips opening help.
					string basepath;
					using (subKey)
						basepath = subKey.GetValue("Path").ToString();
					Form form = new Form();
					Help.ShowHelp(form, basepath + "TalroRix.chm", strPage);
				}
			} 
			catch( Exception ) 
			{}
		}

		protected virtual void QuickHelp()
		{
			ShowHelp();
		}

		protected virtual bool ShowPropertyPages()
		{
			return false;
		}

		#region ITalroRix Members

		// There is no need to implement ITalroRix for the Wire since it isn't a ManagedObject
		// however ITalroRix is used withing the specGenerator for an easier implementation.
		private string m_strNamespace;
		private string m_strFormName;
		private string m_strControlName;
		Object m_tagData;

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string Namespace
		{
			get { return m_strNamespace; }
			set { m_strNamespace = value; }
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string FormName
		{
			get { return m_strFormName; }
			set { m_strFormName = value; }
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public string ControlName
		{
			get { return m_strControlName; }
			set { m_strControlName = value; }
		}

		string ITalroRix.Namespace
		{
			get { return m_strNamespace; }
			set { m_strNamespace = value; }
		}

		string ITalroRix.FormName
		{
			get { return m_strFormName; }
			set { m_strFormName = value; }
		}

		string ITalroRix.ControlName
		{
			get { return m_strControlName; }
			set { m_strControlName = value; }
		}

		object ITalroRix.Tag
		{
			get { return m_tagData; }
			set { m_tagData = value; }
		}

		bool ITalroRix.GetDiagramInitiated()
		{
			return m_bDiagramInitiated;
		}

		void ITalroRix.SetDiagramInitiated(bool value)
		{
			m_bDiagramInitiated = value;
		}

		bool ITalroRix.GetIsWired()
		{
			return m_bIsWired;
		}

		void ITalroRix.SetIsWired(bool value)
		{
			m_bIsWired = value;
		}

		bool ITalroRix.GetControlInConnected()
		{
			return m_bControlInConnected;
		}

		void ITalroRix.SetControlInConnected(bool value)
		{
			m_bControlInConnected = value;
		}

		/// <summary>
		/// Wire has no per-property validity: it always reports valid and ignores SetPropertyValid.
		/// </summary>
		bool ITalroRix.GetPropertyValid(string propName)
		{
			return true;
		}

		void ITalroRix.SetPropertyValid(string propName, bool bValid)
		{}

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

		PinType ITalroRix.GetPinType(string propName)
		{
			return PinType.Data;
		}
	
		#endregion	

		#region Static binding 
		
		private static void AddTalroRixWire(object newWire)
		{
            if ( s_newWires == null )
                s_newWires = new ArrayList();
			s_newWires.Add(newWire);
		}

		private static void RemoveTalroRixWire(object oldWire)
		{
			// Only the committed list is searched, so a wire still waiting for Initialize stays
			// registered.
			s_oldWires.Remove(oldWire);
		}

		public static void AddTalroRixControl(object newControl)
		{
            if ( s_newBlocks == null )
                s_newBlocks = new ArrayList();
			s_newBlocks.Add(newControl);		
		}

		public static void RemoveTalroRixControl(object oldControl)
		{
			if ( s_newBlocks != null )
				s_newBlocks.Remove(oldControl);
			s_oldBlocks.Remove(oldControl);
		}
	    
		#endregion 
	}
}
