using System;
using System.ComponentModel;
using NAudio.CoreAudioApi;
using log4net;

namespace IxtaNix
{
    /// <summary>
    /// Bindable audio endpoint. Equality and hash use ID only, so two instances with the same ID
    /// compare equal even if their names or states differ.
    /// </summary>
    public class Device : INotifyPropertyChanged, IEquatable<Device>
    {
        #region variables
        private string _id;
        private string _friendlyName;
        private DeviceState _state;
        private string _connectSateText;
        private string _connectText;
        private DeviceType _type;
        private string _displayText;
        private bool _btdevice;
        private string _btName;
        #endregion variables

        #region constructor
        public Device()
        {

        }

        public Device(string ID, string FriendlyName, DeviceState state)
        {
            this.ID = ID;
            this.FriendlyName = FriendlyName;
            this.State = state;
        }
        #endregion constructor

        #region properties
        /// <summary>
        /// Every notifying setter raises PropertyChanged only when the value actually changes.
        /// </summary>
        public string ConnectStateText
        {
            get
            {
                return _connectSateText;
            }
            set
            {
                if (value != _connectSateText)
                {
                    _connectSateText = value;
                    NotifyPropertyChanged("ConnectStateText");
                }
            }
        }

        public string ConnectText
        {
            get
            {
                return _connectText;
            }
            set
            {
                if (value != _connectText)
                {
                    _connectText = value;
                    NotifyPropertyChanged("ConnectText");
                }
            }
        }

        public DeviceState State
        {
            get
            {
                return _state;
            }
            set
            {
                if (value != _state)
                {
                    _state = value;
                    NotifyPropertyChanged("State");
                }
            }
        }

        public DeviceType DeviceType
        {
            get
            {
                return _type;
            }
            set
            {
                if (value != _type)
                {
                    _type = value;
                    NotifyPropertyChanged("DeviceType");
                }
            }
        }

        public string DisplayText
        {
            get
            {
                return _displayText;
            }
            set
            {
                if (value != _displayText)
                {
                    _displayText = value;
                    NotifyPropertyChanged("DisplayText");
                }
            }
        }

        public string ID
        {
            get
            {
                return _id;
            }
            set
            {
                if (value != _id)
                {
                    _id = value;
                    NotifyPropertyChanged("ID");
                }
            }
        }

        public string FriendlyName
        {
            get
            {
                // The result depends on DeviceType, DisplayText and BTName. Changing those raises
                // no FriendlyName notification, even though the displayed name changes.
                if (this.DeviceType == DeviceType.Integrated || this.DeviceType == DeviceType.NotDetected)
                {
                    return DisplayText;
                }
                else if (this.DeviceType == DeviceType.Bluetooth || this.DeviceType == DeviceType.BluetoothHandsFree)
                {
                    if (BTName != null)
                    {
                        return BTName;
                    }
                    else
                    {
                        // Removal is case-sensitive and leaves surrounding spaces. For example,
                        // "Headset Stereo" becomes "Headset ".
                        return _friendlyName.Replace("Stereo", "").Replace("Hands-Free", "");
                    }
                }
                else return _friendlyName;

            }
            set
            {
                if (value != _friendlyName)
                {
                    // The raw name is stored, and the adjustments in the getter apply only on
                    // read.
                    _friendlyName = value;
                    NotifyPropertyChanged("FriendlyName");
                }
            }
        }

        public bool BTDevice
        {
            get { return _btdevice; }
            set
            {
                if (value != _btdevice)
                {
                    _btdevice = value;
                    NotifyPropertyChanged("BTDevice");
                }
            }
        }

        public String BTName
        {
            get { return _btName; }
            set
            {
                if (value != _btName)
                {
                    _btName = value;
                    NotifyPropertyChanged("BTName");
                }
            }
        }
        #endregion properties

        #region members
        /// <summary>
        /// These members do not raise PropertyChanged, so bindings will not see later changes to
        /// them.
        /// </summary>
        public string DeviceFriendlyName { get; internal set; }

        public DataFlow Flow { get; internal set; }

        public EndpointFormFactor FormFactor { get; internal set; }

        public Guid ContainerID { get; internal set; }
        #endregion members

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion INotifyPropertyChanged
        #region IEquatable
        public override string ToString()
        {
            // Returns the raw stored name, not the adjusted FriendlyName.
            return _friendlyName;
        }

        public override int GetHashCode()
        {
            // Hashes the ID, which matches Equals.
            return ID.GetHashCode();
        }

        public bool Equals(Device other)
        {
            return this.ID == other.ID;
        }

        public override bool Equals(object obj)
        {
            Device other = obj as Device;
            return other != null && Equals(other);
        }
        #endregion IEquatable


    }

    /// <summary>
    /// Kind of an audio endpoint: Normal is the computer's internal speaker or microphone,
    /// Integrated another jack or display output of the computer, NotDetected one whose form
    /// factor Windows does not know.
    /// </summary>
    public enum DeviceType
    {
        Normal,
        USB,
        Bluetooth,
        BluetoothHandsFree,
        Integrated,
        NotDetected
    }

    /// <summary>
    /// Windows' form factors of an audio endpoint.
    /// </summary>
    public enum EndpointFormFactor
    {
        RemoteNetworkDevice = 0,
        Speakers = 1,
        LineLevel = 2,
        Headphones = 3,
        Microphone = 4,
        Headset = 5,
        Handset = 6,
        UnknownDigitalPassthrough = 7,
        SPDIF = 8,
        DigitalAudioDisplayDevice = 9,
        UnknownFormFactor = 10
    }
}
