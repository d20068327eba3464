/*
 * Provides an abstract Windows Forms base for blocks in a wired diagram, where each control keeps
 * a table of named pins. Setting a property sends its name through PropertySet to a handler for
 * that pin type, which marks the input valid and calls Pretrigger. Once every input pin is valid
 * and data has arrived (plus a Control In value when Control In is connected), Trigger raises
 * PreRunBlock, runs RunBlock, raises PostRunBlock, then UpdateBlockOutputs validates outputs and
 * raises the events that feed later blocks. Outside code sets wiring flags and pin validity
 * through ITalroRix. ErrorManager passes reported exceptions to registered catchers.
 */
namespace TalroRix {

using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;

using Microsoft.Win32;

/// <summary>
/// The Windows Forms designer selects PostRunBlock as the default event for this control.
/// </summary>
[DefaultEvent("PostRunBlock")]
public abstract class UserControl : System.Windows.Forms.UserControl, ITalroRix {
		
	//---------------------
	// Member Variables
	//---------------------
    private System.ComponentModel.License m_license = null;
    /// <summary>
    /// When true, ReportError rethrows after notifying listeners; with the default false, errors go
    /// only through ErrorOccurred and ErrorManager.
    /// </summary>
    private bool m_bAllowThrowExceptions = false;
    /// <summary>
    /// Help file path; while null, ShowHelp fills it from the registry, and later calls reuse the
    /// stored path.
    /// </summary>
    protected string m_strHelpFile = null;
    /// <summary>
    /// Help topic passed to Help.ShowHelp; while it is null, ShowHelp does nothing.
    /// </summary>
    protected string m_strHelpUrl = null;
    /// <summary>
    /// Set while ValidateGroup handlers run, so any setPropertyValid call made from inside those
    /// handlers is ignored instead of re-entering the pin handlers.
    /// </summary>
    private bool m_bBusyValidating = false;

	protected string m_status = "No Errors.";
	/// <summary>
	/// Pins keyed by name; AddPin refuses duplicate names, and a lookup by an unknown name returns
	/// null.
	/// </summary>
	private Hashtable m_pinList;
    /// <summary>
    /// Set when a value arrives on Control In; together with m_bControlInConnected it decides in
    /// Pretrigger whether to run, and it is cleared after each top-level run.
    /// </summary>
    private bool m_bControlInReceived = false;
    /// <summary>
    /// Set when data arrives on a data pin or on Control In; Pretrigger runs the block only while
    /// this is true, and Trigger clears it.
    /// </summary>
    private bool m_bDataReceived = false;
	private object m_controlIn = true;
    /// <summary>
    /// Can be set by PreRunBlock or PostRunBlock handlers, or by YieldBlock; reset to false at the
    /// start of each top-level Trigger.
    /// </summary>
    private bool m_bCancelBlock = false;
    /// <summary>
    /// Depth of nested Trigger calls; only depth 1 runs the block, and invalidations that arrive
    /// deeper than depth 1 do not reset outputs.
    /// </summary>
    private long m_recursionCount = 0;
    private string m_strNamespace;
    private string m_strFormName = "";
    private string m_strControlName = "";
    private bool m_diagramInitiated = false;
    /// <summary>
    /// Set through ITalroRix.SetIsWired; while false, PropertySet ignores every pin except ActionIn
    /// pins, which it runs at once.
    /// </summary>
    private bool m_bIsWired = false;
    /// <summary>
    /// When true, data alone does not start a run because a Control In value must also arrive, and
    /// invalidating a data pin no longer resets outputs.
    /// </summary>
    private bool m_bControlInConnected = false;
    private object m_tagData = null;
    private TalroRixPin m_ciPin = null;
    private TalroRixPin m_coPin = null;

    protected ExceptionNotification m_exceptionNotification = new ExceptionNotification();

	//---------------------
	// Constructor
	//---------------------
	protected UserControl() : base() {

		// The control registers itself before the pin table is created, so m_pinList is still null
		// during this call.
		Wire.AddTalroRixControl(this);

        // Create the pin list and initialize Control In and Control Out
		m_pinList = new Hashtable();
        // Control In is in no group, so RaiseEvent never marks it; Control Out is in the
        // ControlOut group, which RaiseControlOut validates.
        m_ciPin = AddPin(PinNames.ControlIn, PinType.ControlIn, PinGroup.None);
        m_coPin = AddPin(PinNames.ControlOut, PinType.ControlOut, PinGroup.ControlOut);
    }

	//---------------------
	// Licensing
	//---------------------
	protected void CheckLicense() {
	}

	//---------------------
	// Control In Property
	//---------------------
	[System.ComponentModel.Browsable(false)]
	public object ControlIn {
        get { return m_controlIn; }
        // Assigning ControlIn feeds the Control In pin through PropertySet, the same path any
        // other input property takes.
        set { m_controlIn = value; PropertySet(PinNames.ControlIn); }
	}
	
	//------------------------
	// Cancel Block Property
	//------------------------
    [System.ComponentModel.Browsable(false)]
	public bool CancelBlock {
        get { return m_bCancelBlock; }
        set { m_bCancelBlock = value; }
	}

	//---------------------
	// Status Property
	//---------------------
    [System.ComponentModel.Browsable(false)]
	public string Status {
        get { return m_status; }
	}

	//---------------------------
	// Namespace Property
	//---------------------------
    [System.ComponentModel.Browsable(false)]
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public string Namespace {
		get { return m_strNamespace; }
		set { m_strNamespace = value; }
	}

	//---------------------------
	// FormName Property
	//---------------------------
    [System.ComponentModel.Browsable(false)]
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public string FormName {
		get { return m_strFormName; }
		set { m_strFormName = value; }
	}

	//---------------------------
	// ControlName Property
	//---------------------------
    [System.ComponentModel.Browsable(false)]
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
	public string ControlName {
		get { return m_strControlName; }
		set { m_strControlName = value; }
	}

	//---------------------------
	// Tag Property
	//---------------------------
    [System.ComponentModel.Browsable(false)]
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    public object TalroRix_Tag {
		get { return m_tagData; }
		set { m_tagData = value; }
    }

    /// <summary>
    /// Shown in the property grid, unlike the diagram bookkeeping properties above, which are
    /// hidden from the designer.
    /// </summary>
    [System.ComponentModel.Browsable(true)]
    public bool AllowThrowExceptions {
        get { return m_bAllowThrowExceptions; }
        set { m_bAllowThrowExceptions = value; }
    }

    //----------------------------
	// Control Execution Method
	//----------------------------
    protected virtual void RunBlock() {
    }

    //----------------------------
	// Generate Data Events
	//----------------------------
    protected virtual void GenerateDataEvents() {
    }
    
    /// <summary>
    /// Called by InvokeActionList before the ActionPending flags are cleared, so overrides can call
    /// ActionPending(name) to see which action inputs fired.
    /// </summary>
    protected virtual void InvokePendingActions() {
    }
    
	//----------------------------
	// QuickHelp
	//----------------------------
    protected virtual void QuickHelp() {
        ShowHelp();
    }
    
	//----------------------------
	// PropertiesHelp
	//----------------------------
    protected virtual bool ShowPropertyPages() {
        return false;
    }
    
	//----------------------------
	// ShowHelp
	//----------------------------
    protected virtual void ShowHelp() {
        // Any failure, including a missing registry key or help file, is swallowed, so ShowHelp
        // never throws to its caller.
        try {
            // Only show help if help has been specified
            if (m_strHelpUrl != null) {
        
                // Look for help file specified in control
                if (m_strHelpFile == null) {

                    // Look for help file in registry
                    RegistryKey rk = Registry.LocalMachine;
            
                    // Try to get the path for the TalroRix for .Net help file
                    try {
                        // If this key is missing, OpenSubKey returns null and the dereference
                        // throws, so the second key is tried. If that also fails, the outer catch
                        // swallows the error and the path stays null for the next attempt.
                        using (RegistryKey rkey = rk.OpenSubKey(@"SoftWARE\TalroRix Technology\TalroRix for Visual Studio.Net"))
                            m_strHelpFile = rkey.GetValue("Path").ToString() + @"TalroRix.chm";
                    }

                    // Try to return the path for the TalroRix Component Suite help file
                    catch {
                        using (RegistryKey rkey = rk.OpenSubKey(@"SoftWARE\TalroRix Technology\TalroRix Component Suite"))
                            m_strHelpFile = rkey.GetValue("Path").ToString() + @"Components.chm";
                    }
                }
                
                // A new Form is passed as the parent window that Help.ShowHelp requires.
                Form dummyForm = new Form();
                Help.ShowHelp(dummyForm, m_strHelpFile, m_strHelpUrl);
            }
        }
        catch (Exception) {}
    }
    
	//------------------------------------
	// Method : Operate
	//------------------------------------
    public void Operate() {
        // Runs the block directly through Trigger and skips the input-validity checks in
        // Pretrigger.
        Diagram.ShowTrialVersionInfoOnce();
        Trigger();
    }

	//------------------------------------
	// Method : InvalidateAllOutputPins
	//------------------------------------
    protected void InvalidateAllOutputPins() {
        // Listeners are first told that group All (0) is invalid, then each output pin is flagged.
        // Any setPropertyValid calls those listeners make are ignored while m_bBusyValidating is
        // set.
        RaiseValidateGroup(PinGroup.All, false);
        
        foreach (TalroRixPin item in m_pinList.Values) {
            // Only DataOut and ControlOut pins change here. Input pins keep their state.
            if ((item.Type == PinType.DataOut) || (item.Type == PinType.ControlOut))
                item.Valid = false;
		}
    }

	//------------------------------------
	// Method : ValidateAllOutputPins
	//------------------------------------
    protected void ValidateAllOutputPins() {
        // Mirror of InvalidateAllOutputPins: group All is announced valid first, then every
        // DataOut and ControlOut pin is marked valid.
        RaiseValidateGroup(PinGroup.All, true);
        
        foreach (TalroRixPin item in m_pinList.Values) {
            if ((item.Type == PinType.DataOut) || (item.Type == PinType.ControlOut))
                item.Valid = true;
		}
    }
    
	//------------------------------------
	// Method : AddPin
	//------------------------------------
    protected TalroRixPin AddPin(string name, PinType type, int groupNumber) {

        TalroRixPin pin = new TalroRixPin(name, type, true, groupNumber);
        try {
            // Hashtable.Add throws ArgumentException for a duplicate name, and the derived
            // ArgumentNullException for a null name. Both are swallowed, null is returned, and any
            // existing pin stays in place.
            m_pinList.Add(name, pin);
            return pin;
        } 
        catch (ArgumentException) {
        }
        return null;
    }

	//--------------------------------------------------
	// Method : DataReceivedOnDI (Data input pin)
	//--------------------------------------------------
    private void DataReceivedOnDI(TalroRixPin diPin) {
        // Records that data arrived and then lets Pretrigger decide whether to run.
        if (diPin != null) {    
            diPin.Valid = true;
            m_bDataReceived = true;
            Pretrigger();
        }
    }

	//--------------------------------------------------
	// Method : InvalidateDI (Data input pin)
	//--------------------------------------------------
    private void InvalidateDI(TalroRixPin diPin) {
        if (diPin != null) {    
            diPin.Valid = false;

            // Outputs are reset only when not nested inside Trigger and only when Control In is
            // not connected; with Control In connected, InvalidateCI resets them instead.
            if (m_recursionCount <= 1 && !m_bControlInConnected)
            	InvalidateAllOutputPins();
        }
    }

	//--------------------------------------------------
	// Method : ValidateDI (Data input pin)
	//--------------------------------------------------
    private void ValidateDI(TalroRixPin diPin) {
        // Validation does not set m_bDataReceived, so unless data has already arrived, Pretrigger
        // validates outputs without running the block.
        if (diPin != null) {    
            diPin.Valid = true;
            Pretrigger();
        }
    }
    
	//-------------------------------------------------
	// Method : DataReceivedOnSI (Status input pin)
	//-------------------------------------------------
    private void DataReceivedOnSI(TalroRixPin siPin) {
        if (siPin != null) {    
            siPin.Valid = true;
            Pretrigger();
        }
    }

	//-------------------------------------------------
	// Method : InvalidateSI (Status input pin)
	//-------------------------------------------------
    private void InvalidateSI(TalroRixPin siPin) {
        // Unlike data and Control In pins, invalidating a status input leaves the outputs as they
        // are.
        if (siPin != null) {    
            siPin.Valid = false;
		}
    }

	//-------------------------------------------------
	// Method : ValidateSI (Status input pin)
	//-------------------------------------------------
    private void ValidateSI(TalroRixPin siPin) {
        if (siPin != null) {    
            siPin.Valid = true;
            Pretrigger();
        }
    }

	//-------------------------------------------------
	// Method : DataReceivedOnCI (Control input pin)
	//-------------------------------------------------
    private void DataReceivedOnCI(TalroRixPin ciPin) {
        if (ciPin != null) {    
            ciPin.Valid = true;
            m_bDataReceived = true;
            // Both flags are set, so one Control In value counts as data and also meets the
            // Control In condition.
            m_bControlInReceived = true;
            Pretrigger();
        }
    }

	//-------------------------------------------------
	// Method : InvalidateCI (Control input pin)
	//-------------------------------------------------
    private void InvalidateCI(TalroRixPin ciPin) {
        if (ciPin != null) {    
            ciPin.Valid = false;
            // Resets outputs unless nested inside Trigger, whether or not Control In is connected.
            if (m_recursionCount <= 1)
                InvalidateAllOutputPins();
        }
    }

	//-------------------------------------------------
	// Method : ValidateCI (Control input pin)
	//-------------------------------------------------
    private void ValidateCI(TalroRixPin ciPin) {
        if (ciPin != null) {    
            ciPin.Valid = true;
            Pretrigger();
        }
    }

	//---------------------------------------------
	// Method : DataReceivedOnAI (Action Input Pin)
	//---------------------------------------------
    private void DataReceivedOnAI(TalroRixPin aiPin) {
        if (aiPin != null) {    
            // The pending flag lets InvokePendingActions see which action fired; it is cleared
            // only when Pretrigger finds every input valid and calls InvokeActionList.
            aiPin.ActionPending = true;
            Pretrigger();
        }
    }

	//---------------------------------------------
	// Method : InvalidateAI (Action Input Pin)
	//---------------------------------------------
    private void InvalidateAI(TalroRixPin aiPin) {        
    }

	//---------------------------------------------
	// Method : ValidateAI (Action Input Pin)
	//---------------------------------------------
    private void ValidateAI(TalroRixPin aiPin) {
        // This method keeps no validity state for action pins; validating one only gives
        // Pretrigger another chance to run.
        if (aiPin != null)
            Pretrigger();
    }

	//------------------------------------------------
	// Method : DataReceivedOnRI (Reference Input Pin)
	//------------------------------------------------
    private void DataReceivedOnRI(TalroRixPin riPin) {
    }

	//------------------------------------------------
	// Method : InvalidateRI (Reference Input Pin)
	//------------------------------------------------
    private void InvalidateRI(TalroRixPin riPin) {
    }

	//------------------------------------------------
	// Method : ValidateRI (Reference Input Pin)
	//------------------------------------------------
    private void ValidateRI(TalroRixPin riPin) {
    }

	//------------------------------------------------
	// Method : AllInputPinsAreValid
	//------------------------------------------------
    private bool AllInputPinsAreValid() {
		// Only pins whose IsInputPin returns true are checked, so a table with no input pins
		// counts as valid. Example: if one DataIn pin is valid and one StatusIn pin is invalid,
		// the loop stops at the status pin and returns false.
		bool bAreValid = true;
		
		// Test for all input pins
        foreach (TalroRixPin pin in m_pinList.Values) {
			if (pin.IsInputPin() && !pin.Valid) {
				bAreValid = false;
				break;
			}
		}

		return bAreValid;
    }

	//----------------------------------------
	// Method : PropertySet
	//----------------------------------------
    protected void PropertySet(string propName) {

        // Set the value
        if (!Diagram.ShouldTerminate()) {
            // Wired controls send each input type to its DataReceived handler; unwired controls
            // react only to ActionIn pins.
            if (m_bIsWired) {

                // Property names that have no pin are ignored.
                TalroRixPin pin = GetPin(propName);
                if (pin != null) { 
                    switch (pin.Type) {
                        case PinType.ControlIn: DataReceivedOnCI(pin); break;
                        case PinType.DataIn: DataReceivedOnDI(pin); break;
                        case PinType.StatusIn: DataReceivedOnSI(pin); break;
                        case PinType.ActionIn: DataReceivedOnAI(pin); break;
                        case PinType.ReferenceIn: DataReceivedOnRI(pin); break;
                    }
                }
            }
            else {
                
                // Run the control
                TalroRixPin pin = GetPin(propName);
                // Unwired controls run the action list at once, with the pin's pending flag set
                // only for the length of that call.
                if (pin != null && pin.Type == PinType.ActionIn) {
                    pin.ActionPending = true; 
                    InvokeActionList();
                    pin.ActionPending = false; 
                }
            }
        }
    }

	//---------------------------------------------
	// Method : setPropertyValid
	//---------------------------------------------
    private void setPropertyValid(string propName, bool valid) {
        // Ignored while ValidateGroup handlers run, so group validation raised by this control
        // cannot loop back into its own pins.
        if (!m_bBusyValidating) {
            TalroRixPin pin = GetPin(propName);
            if (pin != null) { 
                switch (pin.Type) {
                    case PinType.ControlIn: if (valid) ValidateCI(pin); else InvalidateCI(pin); break;
                    case PinType.DataIn: if (valid) ValidateDI(pin); else InvalidateDI(pin); break;
                    case PinType.StatusIn: if (valid) ValidateSI(pin); else InvalidateSI(pin); break;
                    case PinType.ActionIn: if (valid) ValidateAI(pin); else InvalidateAI(pin); break;
                    case PinType.ReferenceIn: if (valid) ValidateRI(pin); else InvalidateRI(pin); break;
                }
            }
        }
    }
    
    //----------------------------------------
    // Method : Pretrigger
    //----------------------------------------
    private void Pretrigger() {
        // Test conditions for triggering the control
        if (AllInputPinsAreValid()) {
        
            // Runs the block when data has arrived and either Control In is unconnected or a
            // Control In value arrived; otherwise it only marks outputs valid. Example: Control In
            // connected, data arrived, no Control In value yet, so the block does not run and
            // outputs are validated.
            if (m_bDataReceived && (!m_bControlInConnected || m_bControlInReceived))
                Trigger();
            else
                ValidateAllOutputPins();

            // Action inputs are processed after the trigger decision, whichever branch was taken.
            InvokeActionList();
        }
    }
        
    //----------------------------------------
    // Method : InvokeActionList
    //----------------------------------------
    protected void InvokeActionList() {
        // Pending actions run first, then every ActionIn flag is cleared so each action is handled
        // once.
        InvokePendingActions();
        foreach (TalroRixPin pin in m_pinList.Values) {
            if (pin.Type == PinType.ActionIn) {
                pin.ActionPending = false;
            }
        }
    }
    
    //----------------------------------------
    // Method : Trigger
    //----------------------------------------
    private void Trigger() {
        // The count is raised before the check and lowered in finally. A Trigger re-entered from
        // RunBlock or an event handler therefore does nothing, and the count stays balanced even
        // when ReportError rethrows.
        m_recursionCount++;

        try {
            if (m_recursionCount == 1) {

                // A PreRunBlock handler can set CancelBlock to skip RunBlock. RunBlock (through
                // YieldBlock) or a PostRunBlock handler can set it to skip the output events.
                m_bCancelBlock = false;
                RaisePreRunBlock();
                if (!m_bCancelBlock) {

                    RunBlock();
                    RaisePostRunBlock();

                    // A cancelled run still marks its outputs valid but does not raise StatusReady
                    // or ControlOut.
                    if (!m_bCancelBlock)
                        UpdateBlockOutputs();
                    else
                        ValidateAllOutputPins();
                }
                else
                    ValidateAllOutputPins();

                // Both arrival flags are cleared after every top-level attempt, cancelled or not,
                // so the next run needs new data. An exception skips this reset and leaves the
                // flags set.
                m_bDataReceived = false;
                m_bControlInReceived = false;
            }
        }
        catch (Exception exception) {
            // Errors from the run and its handlers are reported and not passed on, unless
            // AllowThrowExceptions is set.
            ReportError(exception);            
        }
        finally {
            m_recursionCount--;
        }
    }

    //-------------------------------------------
    // Method : UpdateBlockOutputs
    //-------------------------------------------
    protected virtual void UpdateBlockOutputs() {
        // Data events come first, then the status group, then any data output still invalid, and
        // Control Out last. Downstream blocks therefore see data and status valid before the
        // control pulse.
        GenerateDataEvents();
        RaiseStatusReady();
        ValidateRemainingOutputs();
        RaiseControlOut();
    }

	//----------------------------------------
	// Method : getPropertyValid
	//----------------------------------------
    private bool getPropertyValid(string propName) {
        // A name with no pin reads as not valid instead of throwing.
        TalroRixPin pin = (TalroRixPin)m_pinList[propName];
		if (pin != null)
			return pin.Valid;
		else
			return false;
    }

    //-----------------------------------------
    // Method : YieldBlock
    //-----------------------------------------
    protected void YieldBlock() {
        // Pumps the Windows message queue so a long RunBlock keeps the UI responsive. If
        // Diagram.ShouldTerminate returns true, CancelBlock is set so output events are skipped
        // after RunBlock returns.
        Application.DoEvents();
        if (Diagram.ShouldTerminate())
            m_bCancelBlock = true;
    }
    
    //-----------------------------------------
    // Event Methods
    //-----------------------------------------
    public event EventHandler PreRunBlock;
    protected void RaisePreRunBlock() {        
        if (PreRunBlock != null) {
            EventArgs e = new EventArgs();
            PreRunBlock(this, e);
        }
    }

    public event EventHandler PostRunBlock;
    protected void RaisePostRunBlock() {        
        if (PostRunBlock != null) {
            EventArgs e = new EventArgs();
            PostRunBlock(this, e);
        }
    }

    // Add the control data event handler and declaration in the calling control after this method.
    public event EventHandler ControlOut;
    protected void RaiseControlOut() {
        // Marks every pin in group ControlOut (999), including the Control Out pin, valid before
        // raising the event.
        RaiseEvent(ControlOut, PinGroup.ControlOut);
    }
    
    // Add the status data event handler and declaration in the calling control after this method.
    public event EventHandler StatusReady;
    protected void RaiseStatusReady() {
        // Marks every pin in group Status (998) valid, then raises StatusReady.
        RaiseEvent(StatusReady, PinGroup.Status);
    }
    
	//------------------------------------
	// Method : RaiseEvent
	//------------------------------------
	protected void RaiseEvent(EventHandler outputEvent, int groupNumber) {
        
        // Pins are marked valid before the handlers run, so the handlers already see the group as
        // valid.
        foreach (TalroRixPin pin in m_pinList.Values) {
            if (pin.GroupNumber == groupNumber)
                pin.Valid = true;
        }

		if (outputEvent != null) {
            EventArgs e = new EventArgs();
			outputEvent(this, e);
        }
    }

    public event ValidateGroupEventHandler ValidateGroup;
    protected void RaiseValidateGroup(int nGroupNumber, bool bValid) {
        if (ValidateGroup != null) {
            ValidateGroupEventArgs e = new ValidateGroupEventArgs(nGroupNumber, bValid);
            if (e != null) {
                // The flag is cleared in finally, so a handler that throws cannot leave
                // setPropertyValid switched off.
                m_bBusyValidating = true;
                try {
                    ValidateGroup(this, e);
                }
                finally {
                    m_bBusyValidating = false;
                }
            }
        }
    }
    
    public event ErrorOccurredEventHandler ErrorOccurred;
    protected void RaiseErrorOccurred(Exception e) {
        if (ErrorOccurred != null) {
            ErrorOccurredEventArgs args = new ErrorOccurredEventArgs(e);
            if (args != null)
                ErrorOccurred(this, args);
        }
    }
    
	//------------------------------------
	// Method : ValidateRemainingOutputs
	//------------------------------------
    protected void ValidateRemainingOutputs() {
        // Check for any non validated outputs that are not shared
        ArrayList groupsIInvalidated = new ArrayList();
        foreach (TalroRixPin item in m_pinList.Values) {
            // Data outputs that no group event validated during the run are validated here.
            if ((item.Type == PinType.DataOut) && !item.Valid) {
                item.Valid = true;

                // Add unique groups to the list
                if (!groupsIInvalidated.Contains(item.GroupNumber))
                    groupsIInvalidated.Add(item.GroupNumber);
            }
        }
        
        // Validate all groups
        if (groupsIInvalidated.Count > 0) {
            foreach (int groupNumber in groupsIInvalidated) {
                RaiseValidateGroup(groupNumber, true);
            }
        }
    }
    
	//------------------------------------
	// Method : GetPin
	//------------------------------------
	private TalroRixPin GetPin(string name) {
        return (TalroRixPin)m_pinList[name];
    }

    //------------------------------------
	// Method : ActionPending
	//------------------------------------
    protected bool ActionPending(string name) {
        TalroRixPin result = (TalroRixPin)m_pinList[name];
        // Unlike GetPin, an unknown name throws NullReferenceException here.
        return result.ActionPending;
    }

	//------------------------------------
	// Method : ReportError
	//------------------------------------
	protected void ReportError(Exception e) {
        // ErrorOccurred listeners are notified first, then every registered error catcher. Only
        // after that is the exception rethrown, if AllowThrowExceptions is true.
        RaiseErrorOccurred(e);
		ErrorManager.ThrowError(this, e);
        if (m_bAllowThrowExceptions)
		    throw e;
	}

	//-------------------------------
	// ITalroRix Interface Methods
	//-------------------------------
    string ITalroRix.Namespace {
		// The explicit interface members share the same fields as the public properties, so both
		// views always hold the same values.
		get { return m_strNamespace; }
		set { m_strNamespace = value; }
    }

    string ITalroRix.FormName {
		get { return m_strFormName; }
		set { m_strFormName = value; }
    }

    string ITalroRix.ControlName {
		get { return m_strControlName; }
		set { m_strControlName = value; }
    }

    object ITalroRix.Tag {
		get { return m_tagData; }
		set { m_tagData = value; }
    }

    bool ITalroRix.GetDiagramInitiated() {
        return m_diagramInitiated;
    }
    
    void ITalroRix.SetDiagramInitiated(bool value) {
        m_diagramInitiated = value;
    }

    bool ITalroRix.GetIsWired() {
        return m_bIsWired;
    }

    void ITalroRix.SetIsWired(bool value) {
        m_bIsWired = value;
    }

    bool ITalroRix.GetControlInConnected() {
        return m_bControlInConnected;
    }

    void ITalroRix.SetControlInConnected(bool value) {
        m_bControlInConnected = value;
    }

    bool ITalroRix.GetPropertyValid(string propName) {
        return getPropertyValid(propName);
    }

    void ITalroRix.SetPropertyValid(string propName, bool bValid) {   
        setPropertyValid(propName, bValid);
    }

    void ITalroRix.ShowHelp() {
        ShowHelp();
    }
    
    void ITalroRix.QuickHelp() {
        QuickHelp();
    }
    
    bool ITalroRix.ShowPropertyPages() {
        return ShowPropertyPages();
    }
    
    /// <summary>
    /// An unknown name returns PinType.Unknown instead of throwing.
    /// </summary>
    PinType ITalroRix.GetPinType(string propName) {        
        TalroRixPin pin = GetPin(propName);
        if (pin != null)
            return pin.Type;
        else
            return PinType.Unknown;
    }

    /// <summary>
    /// Compiled only with DEBUG; collects the names of data output pins that are still invalid.
    /// </summary>
    [Conditional("DEBUG")]
    protected void TestOutputPinStates() {
        // Scan all pins
        bool bFoundSomeInvalidPins = false;
        ArrayList unvalidatedPins = new ArrayList();

        foreach (TalroRixPin item in m_pinList.Values) {
            if ((item.Type == PinType.DataOut) && !item.Valid) {
                bFoundSomeInvalidPins = true;
                unvalidatedPins.Add(item.Name);
            }
        }

        if (bFoundSomeInvalidPins) {
            foreach (string item in unvalidatedPins) {
            }
        }
    }

    [Conditional("DEBUG")]
    protected void VerifyKeyName(string pinName, ref bool bVerify) {
        // Test for a key pair in the control class
        Type classType = this.GetType();
        string s = string.Empty;        
        
        // Checks for a public or non-public instance property, then an event, then a method with
        // the pin's name, and sets bVerify true at the first match. An overloaded method name
        // makes GetMethod throw AmbiguousMatchException.
        PropertyInfo prop1 = classType.GetProperty(pinName, BindingFlags.Instance | BindingFlags.Public);
        PropertyInfo prop2 = classType.GetProperty(pinName, BindingFlags.Instance | BindingFlags.NonPublic);
        
        if (prop1 != null || prop2 != null)
            bVerify = true;
        else {
                
            EventInfo event1 = classType.GetEvent(pinName, BindingFlags.Instance | BindingFlags.Public);
            EventInfo event2 = classType.GetEvent(pinName, BindingFlags.Instance | BindingFlags.NonPublic);
            
            if (event1 != null || event2 != null)
                bVerify = true;
            else {
                    
                MethodInfo method1 = classType.GetMethod(pinName, BindingFlags.Instance | BindingFlags.Public);
                MethodInfo method2 = classType.GetMethod(pinName, BindingFlags.Instance | BindingFlags.NonPublic);
                
                if (method1 != null || method2 != null)
                    bVerify = true;
                else {
                    bVerify = false;
                    s = String.Format("*** {0} is not a Property, Event or Method of {1}. ***", pinName, this.ToString());
                }
            }
        }
    }
    
    [Conditional("DEBUG")]
    protected void CheckPinRedundancy(string pinName, ref bool bVerify) {                
        // Look for duplicate pins
        string s = string.Empty;
        // Only ever sets bVerify to false; when the name is new, the caller's value stays as it
        // was passed in.
        TalroRixPin pin = (TalroRixPin)m_pinList[pinName];
        if (pin != null) {
            bVerify = false;
            s = String.Format("*** {0} is already contained in the {1} pin list. ***", pinName, this.ToString());
        }                
    }

    [Conditional("DEBUG")]
    protected void AssertPin(object ob) {
        // Breaks into the debugger when the object is null.
        if (ob == null)
            Debugger.Break();
    }
}

//----------------------------------
// Class : ErrorManager
//----------------------------------
public class ErrorManager {
	
	// Register an object as the error handler. 
	// The object should contain an event called "ProcessException", which handles an exception being thrown into the application.

    private static ArrayList s_apErrorCatchers = new ArrayList();

    // Handle a newly registered error catcher
    public static void AddErrorCatcher(object objErrorCatcher) {
        // The static list is shared by all controls. A catcher stays registered until
        // RemoveErrorCatcher, and adding the same object twice gives two entries.
        try {
            // Objects that do not implement ITalroRixErrorCatcher are ignored without notice.
            if (objErrorCatcher is ITalroRixErrorCatcher)
                s_apErrorCatchers.Add(objErrorCatcher);
        }
        catch {
        }
    }

    // Handle a error catcher that needs removed
    public static void RemoveErrorCatcher(object objErrorCatcher) {        
        // Removes only the first entry for the object; an object not in the list is ignored.
        s_apErrorCatchers.Remove(objErrorCatcher);
    }

    // Report the occurance of an exception
    public static void ThrowError(object objSender, Exception exception) {
        // Catchers run in registration order. If one throws, the rest are skipped and the
        // exception is swallowed.
        try {
            // Notify all error catchers of the exception
            foreach (ITalroRixErrorCatcher errorCatcher in s_apErrorCatchers) {
                if (errorCatcher != null)
                    errorCatcher.ProcessException(objSender, exception);
            }
        }
        catch (Exception) {
        }
    }
}
			
/// <summary>
/// Carries the group number and new validity sent to ValidateGroup handlers, for example group 0
/// (All) with false from InvalidateAllOutputPins.
/// </summary>
public class ValidateGroupEventArgs : EventArgs {

    public ValidateGroupEventArgs(int nGroupNumber, bool bValid) {
        m_nGroupNumber = nGroupNumber;
        m_bValid = bValid;
    }

    private int m_nGroupNumber;
    public int GroupNumber {
        get { return m_nGroupNumber; }
    }

    private bool m_bValid;
    public bool Valid {
        get { return m_bValid; }
    }
}

public class ErrorOccurredEventArgs : EventArgs {
    
    /// <summary>
    /// Holds the exception raised through ErrorOccurred so handlers can read it from the Exception
    /// property.
    /// </summary>
    public ErrorOccurredEventArgs(Exception e) {
        m_exception = e;
    }

    private Exception m_exception;
    public Exception Exception {
        get { return m_exception; }
    }
}

//--------------------------------------
// Class : TalroRixLicense
//--------------------------------------
public class TalroRixLicense : License {
    
    public TalroRixLicense() {}

    /// <summary>
    /// Returns the same constant string for every instance.
    /// </summary>
    public override string LicenseKey {
		get { return "Copyright (c) 1999-2002 TalroRix Technology, Inc."; }
	}

    public override void Dispose() {
    }
}

//--------------------------------------
// Class : TalroRixLicenseProvider
//--------------------------------------
public class TalroRixLicenseProvider : LicenseProvider {
	    
    private static bool TalroRixIsLicensed = false;
    private static bool SWComp1IsLicensed = false;
    
    public TalroRixLicenseProvider() {
    }

    /// <summary>
    /// Returns a new license for every request, whatever the context, type or instance.
    /// </summary>
    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
        return new TalroRixLicense();
    }

    //----------------------------------
    // Method : GetPathFromRegistry
    //----------------------------------
    private string GetPathFromRegistry() {
    
        // Look for TalroRix in the registry
        string file = "";        
        // Reads the Path value from the first of two HKLM keys that exists. A missing key or value
        // throws inside the try blocks, and if both fail the result is an empty string.
        RegistryKey rk = Registry.LocalMachine;
        
        // Try to get the path for the TalroRix for .Net help file
        try {
            RegistryKey rkey = rk.OpenSubKey(@"SoftWARE\TalroRix Technology\TalroRix for Visual Studio.Net");
            file = rkey.GetValue("Path").ToString();
        }

        // Try to return the path for the TalroRix Component Suite help file
        catch (Exception) {
            try {
                RegistryKey rkey = rk.OpenSubKey(@"SoftWARE\TalroRix Technology\TalroRix Component Suite");
                file = rkey.GetValue("Path").ToString();
            }
            catch (Exception) {
            }            
        }

        return file;
    }
    
    //----------------------------------
    // Method : IsTalroRixRunning
    //----------------------------------
    //
    // Return: True if at least one TalroRix instance have been launched.
    //
    private bool IsTalroRixRunning() {
        
        // Return state based on read registry information
        try {
            // Reads from HKCU, unlike the HKLM path lookups; a missing key returns false.
            RegistryKey rkey = Registry.CurrentUser;
            RegistryKey appKey = rkey.OpenSubKey(@"SoftWARE\TalroRix Technology\TalroRix for Visual Studio.Net");

            // Return if the key does not exist (TalroRix has not been launched)
            if (appKey == null)
                return false;

            // Read the status value
            Object obj = appKey.GetValue("Status").ToString();
            
            // Return true if the value indicates TalroRix has been launched
            if (obj == null || obj.ToString() == "0")
                return false;
            else
                return true;
        }
        catch {
            return false;    
        }
    }

    //--------------------
    // Method : nag
    //--------------------

    private void nag() {
        // Shows a modal message box and blocks the calling thread until the user closes it.
        MessageBox.Show("The licensing for this TalroRix control has expired.\n\nTo purchase and register TalroRix for this machine,\nselect the 'How To Register' button on the TalroRix\nFunction tab and follow the instructions provided.\n\nNote: This warning will appear once for each\nTalroRix control in this application.", "TalroRix License Information");
    }
    
    //----------------------------------
    // Method : Check_DisplayLicense
    //----------------------------------
    //
    // Return: True if a nag message should be displayed
    //
    protected bool Check_DisplayLicense() {
        return true;
    }
}
}
