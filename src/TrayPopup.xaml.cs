using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using NAudio.CoreAudioApi;
using log4net;

namespace IxtaNix
{
    /// <summary>
    /// The popup that lists the outputs and inputs of TrayPopupViewModel, its DataContext.
    /// </summary>
    public partial class TrayPopup : Window
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public TrayPopup()
        {
            InitializeComponent();
        }

        private TrayPopupViewModel ViewModel
        {
            get { return (TrayPopupViewModel)DataContext; }
        }

        /// <summary>
        /// Makes the row's device the default; for an output the matching microphone follows.
        /// </summary>
        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            Device device = (Device)((FrameworkElement)sender).DataContext;
            ViewModel.SetDevice(device);
            if (device.Flow == DataFlow.Render)
            {
                ViewModel.SelectCaptureAutomatic(device);
                ViewModel.SetDevice(ViewModel.CurrentCaptureDevice);
            }
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(ViewModel.AudioControlPath);
        }

        /// <summary>
        /// Places the popup at the end of the taskbar, beside the notification area. Where the
        /// taskbar can't be read, the window keeps its default place.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Taskbar taskbar;
            try
            {
                taskbar = new Taskbar();
            }
            catch (InvalidOperationException ex)
            {
                log.Error("Taskbar position not found", ex);
                return;
            }

            // The taskbar's bounds are in device pixels, the window's place in device-independent
            // units.
            Matrix fromDevice = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            Point topLeft = fromDevice.Transform(new Point(taskbar.Bounds.Left, taskbar.Bounds.Top));
            Point bottomRight = fromDevice.Transform(new Point(taskbar.Bounds.Right, taskbar.Bounds.Bottom));
            switch (taskbar.Position)
            {
                case TaskbarPosition.Left:
                    Left = bottomRight.X;
                    Top = bottomRight.Y - ActualHeight;
                    break;
                case TaskbarPosition.Top:
                    Left = bottomRight.X - ActualWidth;
                    Top = bottomRight.Y;
                    break;
                case TaskbarPosition.Right:
                    Left = topLeft.X - ActualWidth;
                    Top = bottomRight.Y - ActualHeight;
                    break;
                default:
                    Left = bottomRight.X - ActualWidth;
                    Top = topLeft.Y - ActualHeight;
                    break;
            }
        }
    }
}
