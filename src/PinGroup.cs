/*
 * Fixed integer group numbers for pins. None (-1) is for pins in no group and All (0) is sent when
 * every output group is validated or invalidated at once. RaiseStatusReady and RaiseControlOut
 * mark the reserved Status (998) and ControlOut (999) groups valid.
 */
namespace TalroRix {
using System.Runtime.CompilerServices;
using System.Windows.Forms;

//----------------------------------
// Class : PinGroup
//----------------------------------
public class PinGroup {
	
    private const int m_none = -1;
    private const int m_all = 0;
    private const int m_status = 998;
    private const int m_ctrlOut = 999;
    
    public static int None {
        get { return m_none; }
    }    

    public static int All {
        get { return m_all; }
    }

    public static int Status {
        get { return m_status; }
    }
    
    public static int ControlOut {
        get { return m_ctrlOut; }
    }
}
}
