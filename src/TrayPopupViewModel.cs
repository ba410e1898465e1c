/*
 * Keeps the tray popup's lists of audio output and input endpoints in step with Windows, and
 * exposes them and the current devices to WPF bindings through property-change notifications. The
 * constructor registers a NotificationClient with NAudio's MMDeviceEnumerator, loads localized
 * labels, then runs a first full scan. After that, state-change callbacks trigger rescans through
 * UpdateAllAudioDevices, and default-change callbacks re-resolve the current devices through
 * ChangedCurrentEndPoint. Bluetooth hands-free render endpoints are kept in a hidden list and
 * mapped to their visible sibling by container ID. SetDevice makes an endpoint the Windows
 * default, and SelectCaptureAutomatic picks an input that matches an output.
 */
using CaltaRen;
using NAudio.CoreAudioApi;
using Newtonsoft.Json.Linq;
using NotificationThread;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using log4net;
using System.Reflection;

namespace IxtaNix
{
    /// <summary>
    ///  Tray Popup Window
    /// </summary>
    public class TrayPopupViewModel : INotifyPropertyChanged, ITrayPopupVM
    {
        /// <summary>
        /// Internal speaker and mic text displayed 
        /// </summary>

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// ConnectedText and NotConnectedText are copied into each Device's ConnectStateText: the
        /// first when its state is Active, the second otherwise. They are set only in the
        /// constructor, so existing devices keep the text they were given.
        /// </summary>
        public string ConnectedText { get; private set; }

        public string NotConnectedText { get; private set; }

        /// <summary>
        /// These replace the friendly name of every render or capture device that
        /// Util.CheckDeviceType classifies as DeviceType.Normal. All built-in endpoints therefore
        /// show the same localized label instead of their driver name.
        /// </summary>
        public string InternalSpeakerText { get; private set; }

        public string InternalMicText { get; private set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public TrayPopupViewModel()
        {
            //Register the Notification Client
            enumerator = new MMDeviceEnumerator();
            // The callbacks are wired before registration so that no notification can arrive while
            // a delegate is still unset.
            notifyClientImpl = new NotificationClient();
            // Default-endpoint changes re-resolve CurrentRenderDevice or CurrentCaptureDevice, and
            // state changes rescan every endpoint.
            notifyClientImpl.ChangedEndPoint = ChangedCurrentEndPoint;
            notifyClientImpl.StateChanged = DeviceStateChange;

            enumerator.RegisterEndpointNotificationCallback(notifyClientImpl);

            //Read localized strings 
            JObject moduleContent = LocalizationHelper.GetModuleContent("TrayWindowContent_v5.0");
            // Each label falls back to its English default when the module content is null or the
            // key is missing or empty. The labels must be read before the first scan, because
            // AddRenderDevice and AddCaptureDevice copy ConnectedText, NotConnectedText,
            // ConnectText and the internal device names into each new Device.
            DesignedText = GetContent(moduleContent, "id_designed_hp_text", "Designed by");
            InputDevicesText = GetContent(moduleContent, "id_input_devices_text", "Input Devices");
            OutputDevicesText = GetContent(moduleContent, "id_output_devices_text", "Output Devices");
            ConnectText = GetContent(moduleContent, "id_connect_text", "Connect");
            ConnectedText = GetContent(moduleContent, "id_connected_text_active", "Connected");
            NotConnectedText = GetContent(moduleContent, "id_connected_text_unplugged", "Not Connected");
            InternalSpeakerText = GetContent(moduleContent, "id_internal_speaker", "Internal Speaker");
            InternalMicText = GetContent(moduleContent, "id_internal_mic", "Internal Microphone");

            // The collections must exist before UpdateAllAudioDevices, which reads their IDs to
            // work out which endpoints are new.
            RenderDevices = new ObservableCollection<Device>();
            CaptureDevices = new ObservableCollection<Device>();
            BTHFRenderDevices = new ObservableCollection<Device>();

            //Get the list of Audio Endpoints
            UpdateAllAudioDevices(true);

            //Check for AudioPath path
            AudioControlPath = Util.GetAudioControlPath();
            // SettingsText is set only when an audio control path was found, so it stays null
            // otherwise. The name from Util is preferred, and the localized "Audio Control" text
            // is the fallback when that name is empty.
            if (!string.IsNullOrEmpty(AudioControlPath))
            {
                SettingsText = Util.AudioControlName;
                if (string.IsNullOrEmpty(SettingsText))
                    SettingsText = GetContent(moduleContent, "id_settings_text", "Audio Control");
            }
            else
                log.Error("AudioControlPath is null or empty");

        }//public TrayPopupViewModel()


        /// <summary>
        /// internal properties
        /// </summary>
        /// 
        #region internal properties

        public string AudioControlPath { get; private set; }
        public string DesignedText { get; private set; }
        public string InputDevicesText { get; private set; }
        public string OutputDevicesText { get; private set; }
        public string SettingsText { get; private set; }

        private string _connectText;
        /// <summary>
        /// This is the only label that raises PropertyChanged when set. Devices copy its value when
        /// they are created, so a later change does not reach Device objects that already exist.
        /// </summary>
        public string ConnectText { get { return _connectText; } set { _connectText = value; NotifyPropertyChanged("ConnectText"); } }

        /// <summary>
        /// These back the current-device properties, whose setters compare against them to skip
        /// both notification and tracking when the same device is assigned again.
        /// </summary>
        private Device _currCapture = null;

        private Device _currRender = null;



        /// <summary>
        /// CaptureDevice Collection
        /// </summary>
        private ObservableCollection<Device> _CaptureDevices = null;


        /// <summary>
        /// RenderDevice Collection
        /// </summary>
        private ObservableCollection<Device> _RenderDevices = null;


        /// <summary>
        /// BTHF Device Collection
        /// </summary>
        private ObservableCollection<Device> _BTHFRenderDevices = null;

        #endregion

        #region Observable Field/properties
        /// <summary>
        /// Enumerates endpoints, resolves defaults and delivers callbacks to notifyClientImpl.
        /// Every scan in this class goes through this instance.
        /// </summary>
        public MMDeviceEnumerator enumerator { get; set; }
        public NAudio.CoreAudioApi.Interfaces.IMMNotificationClient notifyClient { get; set; }
        public NotificationClient notifyClientImpl { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }


        /// <summary>
        /// Om change of Set the Audio Endpoint for any changes from the Audio Device Module 
        /// </summary>
        public Device CurrentCaptureDevice
        {
            get
            {
                return _currCapture;
            }
            set
            {
                // Assigning the same device again does nothing: no notification and no tracking
                // event.
                if (_currCapture != value)
                {
                    _currCapture = value;
                    NotifyPropertyChanged("CurrentCaptureDevice");
                    if (_currCapture != null)
                    {
                        // AutomaticSelection is true only while SelectCaptureAutomatic runs. Picks
                        // made by the code are therefore not reported as user selections, and only
                        // other assignments send the "1" event.
                        if (!AutomaticSelection)
                            GASender.trackEvent("input_devices",
                                                    "Device",
                                                    "SelectInputDevice",
                                                    _currCapture.ToString(),
                                                    "1",
                                                    true,
                                                    false);
                    }
                }
            }
        }


        /// <summary>
        /// Makes the endpoint the Windows default for both the multimedia and the communications
        /// roles. A null device is ignored.
        /// </summary>
        public void SetDevice(Device device)
        {
            if (device == null)
                return;

            try
            {
                // The two roles are set one after the other. If the second call throws, the first
                // default change stays in place.
                SystemTrayApp.Audio.PolicyConfig.SetDefaultEndpoint(device.ID, CoreAudioApi.ERole.eMultimedia);
                SystemTrayApp.Audio.PolicyConfig.SetDefaultEndpoint(device.ID, CoreAudioApi.ERole.eCommunications);
                log.Info("Set complete for render device:" + device.ToString());
            }
            catch (Exception e)
            {
                // Failures are logged and reported with ErrorCode.Handled, not rethrown, so
                // callers such as the rescan continue.
                log.Error("Set Device failed", e);
                GASender.trackException("Exception-Set Device failed " + e.Message + "-" + ErrorCode.Handled,
                    "0");
            }
        }

        /// <summary>
        /// On change of Set the Audio Endpoint for any changed from the Audio Device module 
        /// </summary>
        public Device CurrentRenderDevice
        {
            get
            {
                return _currRender;
            }
            set
            {
                // Unlike the capture setter, this one sends the selection event for every non-null
                // change, whether the change came from the user or from code.
                if (_currRender != value)
                {
                    _currRender = value;
                    NotifyPropertyChanged("CurrentRenderDevice");
                    if (_currRender != null)
                    {
                        GASender.trackEvent("output_devices",
                                                        "Device",
                                                        "SelectOutputDevice",
                                                        _currRender.ToString(),
                                                        "1",
                                                        true,
                                                        false);
                    }
                }
            }
        }

        public ObservableCollection<Device> CaptureDevices
        {
            get
            {
                return _CaptureDevices;
            }
            set
            {
                _CaptureDevices = value;
                NotifyPropertyChanged("CaptureDevices");
            }
        }

        public ObservableCollection<Device> RenderDevices
        {
            get
            {
                return _RenderDevices;
            }
            set
            {
                _RenderDevices = value;
                NotifyPropertyChanged("RenderDevices");
            }
        }

        public ObservableCollection<Device> BTHFRenderDevices
        {
            get
            {
                return _BTHFRenderDevices;
            }
            set
            {
                _BTHFRenderDevices = value;
                NotifyPropertyChanged("BTHFRenderDevices");
            }
        }

        #endregion  Observable Fields/Properties



        /// <summary>
        /// Brings RenderDevices in line with the render endpoints that are currently Active or
        /// Unplugged. It adds endpoints whose IDs are not yet listed, removes listed devices whose
        /// IDs are no longer enumerated, then refreshes the state of the remaining ones. With
        /// initial false, a newly seen USB device is also made the system default. The constructor
        /// passes true, so devices already present at startup are not switched to.
        /// </summary>
        private void UpdateRenderDevicesCollection(bool initial)
        {
            MMDeviceCollection devices = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active | DeviceState.Unplugged);
            HashSet<string> oldIDs = new HashSet<string>(RenderDevices.Select(d => d.ID));
            // Deferred LINQ query: Count() walks the enumeration once, and the foreach runs the ID
            // comparison again.
            var inserted = devices.Where(vm => !oldIDs.Contains(vm.ID));
            if (inserted != null && inserted.Count() > 0)
            {
                foreach (MMDevice d in inserted)
                {
                    // AddRenderDevice returns null for Bluetooth hands-free endpoints, which it
                    // puts in the hidden list. Such endpoints are neither logged as added nor made
                    // default here.
                    Device addedDevice = AddRenderDevice(d);
                    if (addedDevice != null)
                    {
                        if (!initial && addedDevice.DeviceType == DeviceType.USB)
                            SetDevice(addedDevice);
                        log.Debug("Render Device :" + d.FriendlyName + " Added");
                    }
                }
            }
            // The ID set is rebuilt from the enumeration, so a listed device disappears when its
            // endpoint becomes Disabled or NotPresent, or leaves the system.
            oldIDs = new HashSet<string>(devices.Select(d => d.ID));

            log.Debug("oldIDs count:" + oldIDs.Count);

            var removed = RenderDevices.Where(vm => !oldIDs.Contains(vm.ID));
            log.Debug("RenderDevices count:" + RenderDevices.Count);
            if (removed != null)
            {
                // The query is copied to a list before removing items, because removing while the
                // query still enumerates RenderDevices would change the collection during
                // enumeration.
                List<Device> lstRemoveItems = removed.ToList();
                foreach (Device dev in lstRemoveItems)
                {
                    // Collection changes go through the WPF dispatcher because the bound
                    // ObservableCollection may only be changed on the UI thread, while this code
                    // can run on a notification callback thread.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        RenderDevices.Remove(dev);
                    }));
                    log.Debug("Render Device :" + dev.FriendlyName + " Removed: ");
                }
            }
            else
            {
                log.Debug("Nothing removed");
            }
            // This runs after the adds and removes, so new and surviving devices both get the
            // current state and the localized connection text.
            UpdateDeviceState(devices, RenderDevices);
        }

        /// <summary>
        /// Same add, remove and refresh cycle as for render devices, applied to capture endpoints.
        /// AddCaptureDevice never returns null, so every new endpoint is added to CaptureDevices.
        /// </summary>
        private void UpdateCaptureDevicesCollection(bool initial)
        {
            MMDeviceCollection devices = enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active | DeviceState.Unplugged);
            HashSet<string> oldIDs = new HashSet<string>(CaptureDevices.Select(d => d.ID));
            var inserted = devices.Where(vm => !oldIDs.Contains(vm.ID));
            if (inserted != null && inserted.Count() > 0)
            {
                foreach (MMDevice d in inserted)
                {
                    Device addedDevice = AddCaptureDevice(d);
                    //If Device Type is First party USB set as default
                    if (!initial && addedDevice != null && addedDevice.DeviceType == DeviceType.USB)
                        SetDevice(addedDevice);
                    log.Debug("Capture Device :" + d.FriendlyName + " Added");
                }
            }
            oldIDs = new HashSet<string>(devices.Select(d => d.ID));
            var removed = CaptureDevices.Where(vm => !oldIDs.Contains(vm.ID));
            // ToList takes a snapshot before the dispatcher removals change CaptureDevices.
            foreach (Device removedDevice in removed.ToList())
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    CaptureDevices.Remove(removedDevice);
                }));
                log.Debug("Capture Device :" + removedDevice.FriendlyName + " Removed");
            }
            UpdateDeviceState(devices, CaptureDevices);
        }

        /// <summary>
        /// Only devices already in the collection are updated. An endpoint with no listed match,
        /// such as a hidden hands-free one, is skipped. Any state other than Active gets
        /// NotConnectedText.
        /// </summary>
        private void UpdateDeviceState(MMDeviceCollection devices, ObservableCollection<Device> deviceCollection)
        {
            foreach (MMDevice device in devices)
            {
                Device listedDevice = deviceCollection.Where(v => v.ID == device.ID).FirstOrDefault();
                if (listedDevice != null)
                {
                    listedDevice.State = device.State;
                    listedDevice.ConnectStateText = device.State == DeviceState.Active ? ConnectedText : NotConnectedText;
                }
            }
        }

        /// <summary>
        /// Chooses an input device to match a render device, using CurrentRenderDevice when render
        /// is null. For a render device that is not Normal, it matches active inputs by name
        /// prefix. For example, with the render name "Alpha Beta Gamma", one active input starting
        /// with "Alpha" is taken. When several match, those starting with "Alpha Beta" are kept and
        /// the first of them is taken. When none of those match, the current input stays unchanged.
        /// The narrowing step runs only when the name has more than two words. A Normal render
        /// device leads to the built-in microphone.
        /// </summary>
        internal void SelectCaptureAutomatic(Device render)
        {
            // The flag stops the CurrentCaptureDevice setter from reporting these picks as user
            // selections. It is cleared after the try block, and because the catch absorbs the
            // exception, it is also cleared after a failure.
            AutomaticSelection = true;
            try
            {
                if (render == null)
                    render = CurrentRenderDevice;

                // When render is still null, render?.DeviceType is null, which is not equal to
                // Normal, so the name-matching branch runs. That branch then does nothing, because
                // of the null checks inside it.
                if (render?.DeviceType != DeviceType.Normal)
                {
                    string[] nameString = render?.FriendlyName.Split(' ');
                    List<Device> captureList = new List<Device>();
                    List<Device> captureList2 = new List<Device>();
                    if ((render != null) && (render.FriendlyName != null))
                    {
                        foreach (var captureItem in CaptureDevices)
                        {
                            // Only Active inputs are candidates, so an unplugged headset input is
                            // never chosen.
                            if (captureItem.State == DeviceState.Active)
                                if ((nameString != null) && (nameString.Length > 0))
                                    if (captureItem.FriendlyName.StartsWith(nameString[0]))
                                    {
                                        captureList.Add(captureItem);
                                    }
                        }
                        if (captureList.Count == 1)
                            CurrentCaptureDevice = captureList[0];
                        else
                            if ((nameString.Length > 2) && (captureList != null))
                        {
                            if (captureList.Count > 1)
                            {
                                foreach (var captureItem in captureList)
                                {
                                    if (captureItem.FriendlyName.StartsWith(String.Join(" ", nameString.Take(2))))
                                    {
                                        captureList2.Add(captureItem);
                                    }
                                }
                                if (captureList2.Count == 1)
                                    CurrentCaptureDevice = captureList2[0];
                                else
                                    if (captureList2.Count > 1)
                                {
                                    CurrentCaptureDevice = captureList2[0];
                                    log.Debug("Found more than 1 item for selecting default capture");
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The built-in microphone found earlier is reused without checking that it is
                    // still listed or active.
                    if (DefaultBuiltInMic != null)
                        CurrentCaptureDevice = DefaultBuiltInMic;
                    else
                    {
                        IEnumerable<Device> deviceLocalList =
                            CaptureDevices.Where(item => item.DeviceType == DeviceType.Normal && item.State == DeviceState.Active);
                        string Capture_ID = null;
                        // With several active Normal inputs, each ID has the endpoint prefix
                        // strings removed and is passed to Util.GetBuiltInMic. The first one it
                        // accepts is cached and selected. If none is accepted, nothing changes.
                        if (deviceLocalList.Count() > 1)
                        {
                            foreach (var item in deviceLocalList)
                            {
                                Capture_ID = item.ID.Replace("{0.0.0.00000000}.", "").Replace("{0.0.1.00000000}.", "");

                                if (Util.GetBuiltInMic(DataFlow.Capture, Capture_ID))
                                {
                                    DefaultBuiltInMic = item;
                                    CurrentCaptureDevice = item;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // With exactly one active Normal input, that input is selected and
                            // cached. With none, FirstOrDefault yields null and nothing is
                            // selected.
                            Device d = deviceLocalList.FirstOrDefault();
                            if (d != null)
                            {
                                CurrentCaptureDevice = d;
                                DefaultBuiltInMic = CurrentCaptureDevice;
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                // The failure is reported as the same selection event with the value "0", carrying
                // whichever input is current at that point.
                GASender.trackEvent("input_devices",
                    "Device",
                    "SelectInputDevice",
                    CurrentCaptureDevice?.ToString(),
                    "0",
                    true,
                    false);
                log.Error("Error while setting automatic capture device", e);
            }

            AutomaticSelection = false;
        }

        /// <summary>
        /// Returns the Windows default endpoint for the flow and role. It returns null when the
        /// lookup throws, for example when no endpoint of that flow exists, and callers treat null
        /// as "no default".
        /// </summary>
        public MMDevice GetCurrent(DataFlow flow, Role role)
        {
            try
            {
                return enumerator.GetDefaultAudioEndpoint(flow, role);
            }
            catch (Exception e)
            {
                log.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Replaces both collections with copies ordered by DeviceState, and each setter raises
        /// PropertyChanged so bindings pick up the new instances. In NAudio, Active has a lower
        /// value than Unplugged, so connected devices come first. OrderBy keeps the existing order
        /// among equal states, so an active built-in device inserted at index 0 stays at the top.
        /// </summary>
        private void SortRenderCapture()
        {
            var sortedList = RenderDevices.OrderBy(item => item.State);
            RenderDevices = new ObservableCollection<Device>(sortedList);

            var sortedCaptureList = CaptureDevices.OrderBy(item => item.State);
            CaptureDevices = new ObservableCollection<Device>(sortedCaptureList);
        }

        /// <summary>
        /// Update all the audio devices
        /// </summary>
        public void UpdateAllAudioDevices(bool initial)
        {
            // Order matters: both lists are reconciled before sorting, and EnsureDefaultDevice
            // runs last so that it searches the final collections.
            UpdateRenderDevicesCollection(initial);
            UpdateCaptureDevicesCollection(initial);
            SortRenderCapture();
            EnsureDefaultDevice();
        }

        /// <summary>
        /// Fills CurrentRenderDevice and CurrentCaptureDevice only when they are null, using the
        /// Windows multimedia default. A current device that is already set is kept even if the
        /// default has moved.
        /// </summary>
        private void EnsureDefaultDevice()
        {
            if (CurrentRenderDevice == null)
            {
                MMDevice dev = GetCurrent(DataFlow.Render, Role.Multimedia);
                if (dev != null)
                {
                    Device listedDevice = RenderDevices.Where(vm => vm.ID == dev.ID).FirstOrDefault();
                    if (listedDevice != null)
                    {
                        CurrentRenderDevice = listedDevice;
                    }
                    else if ((listedDevice = CheckinBTHFCollection(dev)) != null)
                    {
                        CurrentRenderDevice = listedDevice;
                    }
                }
            }
            else
                log.Debug("current render is :" + CurrentRenderDevice);
            if (CurrentCaptureDevice == null)
            {
                MMDevice dev = GetCurrent(DataFlow.Capture, Role.Multimedia);
                if (dev != null)
                {
                    Device listedDevice = CaptureDevices.Where(vm => vm.ID == dev.ID).FirstOrDefault();
                    if (listedDevice != null)
                    {
                        CurrentCaptureDevice = listedDevice;
                    }
                }
            }
            else
                log.Debug("current capture is :" + CurrentCaptureDevice);
        }


        /// <summary>
        /// Builds a Device for a render endpoint and adds it to RenderDevices unless the collection
        /// already contains it. An active Normal device goes to the top of the list, and any other
        /// device is appended. It returns the new instance, or null for a hands-free endpoint,
        /// which only goes into the hidden list.
        /// </summary>
        private Device AddRenderDevice(MMDevice device)
        {
            //Create a temp object
            Device renderDevice = new Device()
            {
                DeviceFriendlyName = device.FriendlyName,
                FriendlyName = Util.GetFreindlyName(device.FriendlyName),
                ID = device.ID,
                State = device.State,
                Flow = DataFlow.Render,
                ConnectStateText = device.State == DeviceState.Active ? ConnectedText : NotConnectedText,
                ConnectText = ConnectText,
            };

            // Util.CheckDeviceType is given the partly filled Device as well as the endpoint, so
            // the fields set above are available to it.
            renderDevice.DeviceType = Util.CheckDeviceType(device, renderDevice, DataFlow.Render);

            //Hide BTHF from UI
            if (renderDevice.DeviceType == DeviceType.BluetoothHandsFree)
            {
                if (!CollectionContains(BTHFRenderDevices, renderDevice))
                    BTHFRenderDevices.Add(renderDevice);
                return null;
            }
            renderDevice.BTDevice = Util.CheckIFBTDevice(device, renderDevice);

            // The friendly name set in the initializer is replaced here: Normal devices get the
            // localized internal speaker text, and other devices get the same Util name again.
            if (renderDevice.DeviceType == DeviceType.Normal)
            {
                renderDevice.FriendlyName = InternalSpeakerText;
            }
            else
                renderDevice.FriendlyName = Util.GetFreindlyName(device.FriendlyName);

            //Check if the render device already exists in Render Device collection
            if (!CollectionContains(RenderDevices, renderDevice))
            {
                if ((renderDevice.DeviceType == DeviceType.Normal) && (device.State == DeviceState.Active))
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        RenderDevices.Insert(0, renderDevice);
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        RenderDevices.Add(renderDevice);
                    }));
                }
            }
            return renderDevice;

        }

        /// <summary>
        /// Capture counterpart of AddRenderDevice, but with no hidden hands-free list. Every
        /// endpoint is added unless the collection already contains it, and the Device is always
        /// returned. An active Normal input is inserted at index 0, and any other input is
        /// appended.
        /// </summary>
        private Device AddCaptureDevice(MMDevice device)
        {
            //Create a temp object
            Device captureDevice = new Device()
            {
                DeviceFriendlyName = device.FriendlyName,
                ID = device.ID,
                State = device.State,
                Flow = DataFlow.Capture,
                ConnectStateText = device.State == DeviceState.Active ? ConnectedText : NotConnectedText,
                ConnectText = ConnectText,
            };

            // FriendlyName is not set in the initializer, so Util.CheckDeviceType and
            // Util.CheckIFBTDevice receive a Device whose FriendlyName is still unset.
            captureDevice.DeviceType = Util.CheckDeviceType(device, captureDevice, DataFlow.Capture);
            captureDevice.BTDevice = Util.CheckIFBTDevice(device, captureDevice);

            if (captureDevice.DeviceType == DeviceType.Normal)
            {
                captureDevice.FriendlyName = InternalMicText;
            }
            else
                captureDevice.FriendlyName = Util.GetFreindlyName(device.FriendlyName);
            if (!CollectionContains(CaptureDevices, captureDevice))
            {
                if ((captureDevice.DeviceType == DeviceType.Normal) && (device.State == DeviceState.Active))
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        CaptureDevices.Insert(0, captureDevice);
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        CaptureDevices.Add(captureDevice);
                    }));
                }
            }
            return captureDevice;
        }

        private bool CollectionContains(ObservableCollection<Device> coll, Device obj)
        {
            return coll.Contains(obj);
        }

        /// <summary>
        /// Both arguments are ignored: any state change causes a full rescan with initial false,
        /// which allows newly appearing USB devices to be made default.
        /// </summary>
        private void DeviceStateChange(string DeviceId, DeviceState NewState)
        {
            UpdateAllAudioDevices(false);
        }

        /// <summary>
        /// Returns the string value for contentKey. When the content is null, or the key is missing
        /// or empty, it returns defaultValue, so a blank translation never blanks a label.
        /// </summary>
        private string GetContent(JObject moduleContent, string contentKey, string defaultValue)
        {
            if (moduleContent != null)
            {
                if (!string.IsNullOrEmpty((string)moduleContent.GetValue(contentKey)))
                {
                    return (string)moduleContent.GetValue(contentKey);
                }
                else
                {
                    return defaultValue;
                }
            }
            else
                return defaultValue;
        }

        /// <summary>
        /// Read by the CurrentCaptureDevice setter, and set only inside SelectCaptureAutomatic.
        /// </summary>
        public bool AutomaticSelection { get; private set; }

        /// <summary>
        /// Maps a hidden hands-free endpoint to the visible render device that shares its
        /// ContainerID, which identifies the same physical device. It returns null when the
        /// endpoint is not in the hidden list or no listed render device shares its container.
        /// </summary>
        private Device CheckinBTHFCollection(MMDevice device)
        {
            Device found = BTHFRenderDevices.Where(vm => vm.ID == device.ID).FirstOrDefault();
            if (found != null)
            {
                Device returned = RenderDevices.Where(vm => vm.ContainerID == found.ContainerID).FirstOrDefault();
                return returned;
            }
            return null;
        }

        /// <summary>
        /// Handles a default-endpoint change by looking up the current multimedia default for the
        /// flow. defDevice is used only to log whether it matches that default, and the role
        /// argument is not used. When the default is not listed yet, the method waits 500 ms once
        /// and looks again, giving a rescan started by the state-change callback a chance to add
        /// it. It finishes with EnsureDefaultDevice.
        /// </summary>
        private void ChangedCurrentEndPoint(DataFlow df, Role role, string defDevice)
        {
            if (df == DataFlow.Render)
            {
                MMDevice curr_render = GetCurrent(DataFlow.Render, Role.Multimedia);
                // With no default render endpoint, the method returns here and EnsureDefaultDevice
                // is not run.
                if (curr_render == null)
                    return;

                if (defDevice == curr_render.ID)
                    log.Debug("Same RENDER");
                Device dev = RenderDevices.Where(vm => vm.ID == curr_render.ID).FirstOrDefault();
                if (dev == null)
                {
                    dev = CheckinBTHFCollection(curr_render);
                    if (dev == null)
                    {
                        log.Debug("Sleeping as render item:" + curr_render.FriendlyName + " is not updated in RenderDevices list yet");
                        // This blocks the notification thread. After the wait there is only one
                        // more lookup, so a device added later than this is picked up only by a
                        // later callback or rescan.
                        Thread.Sleep(500);
                        dev = RenderDevices.Where(vm => vm.ID == curr_render.ID).FirstOrDefault();
                        if (dev == null)
                        {
                            dev = CheckinBTHFCollection(curr_render);
                        }
                        if (dev == null)
                        {
                            log.Debug("Not updated in RenderDevices list yet");
                        }
                    }
                }
                // Only a found device that differs from the current one is assigned. When the
                // lookup fails, the current device is left as it was.
                if (dev != null && dev != CurrentRenderDevice)
                {
                    CurrentRenderDevice = dev;
                    log.Debug("CurrentRenderDevice Set to : " + CurrentRenderDevice);
                }
                else if (dev == CurrentRenderDevice)
                {
                    log.Debug("CurrentRenderDevice Not Set, ");
                }
            }
            else if (df == DataFlow.Capture)
            {
                MMDevice curr_capture = GetCurrent(DataFlow.Capture, Role.Multimedia);
                if (curr_capture == null)
                    return;

                if (defDevice == curr_capture.ID)
                    log.Debug("Same CAPTURE");
                Device dev = CaptureDevices.Where(vm => vm.ID == curr_capture.ID).FirstOrDefault();
                // The capture path has no hands-free fallback and goes straight to the delayed
                // second lookup.
                if (dev == null)
                {
                    log.Debug("Sleeping as capture item:" + curr_capture.FriendlyName + " is not updated in CaptureDevices list yet");
                    Thread.Sleep(500);
                    dev = CaptureDevices.Where(vm => vm.ID == curr_capture.ID).FirstOrDefault();
                    if (dev == null)
                    {
                        log.Debug("Not updated in CaptureDevices list yet");
                    }
                }
                if (dev != null && dev != CurrentCaptureDevice)
                {
                    CurrentCaptureDevice = dev;
                }
                else
                {
                    if (dev == CurrentCaptureDevice)
                    {
                        log.Debug("CurrentRenderDevice Not Set, SAME ");
                    }
                    log.Debug("CurrentCaptureDevice Not Set");
                }
            }
            // EnsureDefaultDevice runs after either branch, so a current device that is still null
            // is filled from the defaults in the updated collections.
            EnsureDefaultDevice();
        }

        /// <summary>
        /// Cached by SelectCaptureAutomatic the first time it identifies the built-in microphone,
        /// and returned on later calls without another search.
        /// </summary>
        public Device DefaultBuiltInMic { get; private set; }
    }

    /// <summary>
    /// View model of the tray popup.
    /// </summary>
    public interface ITrayPopupVM
    {
    }
}
