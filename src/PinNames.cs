/*
 * Fixed pin names used as keys in a control's pin table; ControlIn matches the name that the
 * ControlIn property setter passes to PropertySet, so that call finds the pin.
 */
namespace TalroRix {
using System.Runtime.CompilerServices;
using System.Windows.Forms;

//----------------------------------
// Class : PinNames
//----------------------------------
public class PinNames {
	
    private const string m_controlIn = "ControlIn";
    private const string m_controlOut = "ControlOut";
        
    public static string ControlIn {
        get { return m_controlIn; }
    }

    public static string ControlOut {
        get { return m_controlOut; }
    }
}
}
