using System;

namespace TalroRix
{
    /// <summary>
    /// The kinds of pin.
    /// </summary>
    public enum PinType
    {
        Empty,
        Data,
        Unknown,
        ControlIn,
        DataIn,
        StatusIn,
        ActionIn,
        ReferenceIn,
        DataOut,
        ControlOut
    }

    /// <summary>
    /// This class describes a single pin on a component.
    /// </summary>
    public class TalroRixPin 
    {
        private string      m_name;             //!< The name of the pin.
        private PinType     m_type;             //!< The type of this pin.
        private bool        m_bValid;           //!< Whether the value of this pin is valid.
        private int         m_groupNumber;      //!< The group of this pin. An input group, for example, contains a data pin and a status pin.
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
            if ((m_type == PinType.DataIn)||(m_type == PinType.StatusIn)||(m_type == PinType.ControlIn) || (m_type == PinType.ActionIn))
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
            if ((m_type == PinType.DataOut)||(m_type == PinType.ControlOut))
                return true;
            else
                return false;
        }
    }
}
