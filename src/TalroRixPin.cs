using System;

namespace TalroRix
{
    /// <summary>
    /// The kinds of pin. The files name some kinds in more than one word; those words are one
    /// value, so that each part sees the same pin.
    /// </summary>
    public enum PinType
    {
        Empty,
        Data,
        Unknown,
        NoPin = Unknown,
        ControlIn,
        Control = ControlIn,
        Start = ControlIn,
        DataIn,
        Value = DataIn,
        StatusIn,
        StateIn = StatusIn,
        Time = StatusIn,
        ActionIn,
        Continue = ActionIn,
        ReferenceIn,
        RemoteEventIn = ReferenceIn,
        DataOut,
        StatusOut = DataOut,
        OutputValue = DataOut,
        ControlOut,
        OutputComplete = ControlOut
    }

    /// <summary>
    /// This class describes a single pin on a component.
    /// </summary>
    public class TalroRixPin 
    {
        private string      m_name;             //!< The name of the pin.
        private PinType     m_type;             //!< The type of this pin.
        private bool        m_bValid;           //!< Whether the value of this pin is valid.
        private int         m_groupNumber;      //!< The group of this pin. An input group, for example, contains a value pin and a time pin.
        private bool        m_bActionPending;   //!< Whether this pin has an action that needs to be run on it.
    
        /// <summary>
        /// The Default constructor. Constructs a pin with no name, of type empty.
        /// </summary>
        public TalroRixPin()
        {
            // A default pin has type Empty, so both IsInputPin and IsOutputPin return false for
            // it.
            m_name = "";
            m_type = PinType.Empty;
            m_bValid = false;
            m_groupNumber = 0;
            m_bActionPending = false;
        }

        /// <summary>
        /// Constructs a pin with the given name, type, validity and group.
        /// </summary>
        /// <param name="name">The name of the pin.</param>
        /// <param name="type">The type of the pin.</param>
        /// <param name="valid">Whether the value of the pin is valid.</param>
        /// <param name="groupNumber">The group of the pin.</param>
        public TalroRixPin(string name, PinType type, bool valid, int groupNumber)
        {
            m_name = name;
            m_type = type;
            m_bValid = valid;
            m_groupNumber = groupNumber;
            // A new pin never starts with an action pending; only the ActionPending setter changes
            // that.
            m_bActionPending = false;
        }

        /// <summary>
        /// Name, Type and GroupNumber are fixed once constructed; only Valid and ActionPending can
        /// change.
        /// </summary>
        public String Name
        {
            get
            {
                return m_name;
            }
        }

        public PinType Type
        {
            get
            {
                return m_type;
            }
        }

        public bool Valid
        {
            get
            {
                return m_bValid;
            }
            set
            {
                m_bValid = value;
            }
        }

        public int GroupNumber
        {
            get
            {   
                return m_groupNumber;
            }
        }

        public bool ActionPending
        {
            get
            {
                return m_bActionPending;
            }
            set
            {
                m_bActionPending = value;
            }
        }

        /// <summary>
        /// Returns an indication of whether the pin is an input pin or not.
        /// </summary>
        public bool IsInputPin()
        {
            // Empty, and any type not listed here, is neither input nor output, so a false result
            // does not mean the pin is an output pin.
            if ((m_type == PinType.Value)||(m_type == PinType.Time)||(m_type == PinType.Start) || (m_type == PinType.Continue))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns an indication of whether the pin is an output pin or not.
        /// </summary>
        public bool IsOutputPin()
        {
            // The two lists do not overlap, so no pin is both input and output.
            if ((m_type == PinType.OutputValue)||(m_type == PinType.OutputComplete))
                return true;
            else
                return false;
        }
    }
}
