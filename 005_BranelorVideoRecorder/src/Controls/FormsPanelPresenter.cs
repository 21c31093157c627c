using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using HwndExtensions.Host;
using Branelor.VideoControl.Settings;
using Branelor.VideoRecorder.Properties;
using Svg;
using Panel = System.Windows.Forms.Panel;
using Application = System.Windows.Application;

namespace Branelor.VideoRecorder.Controls
{
    // <summary>
    // Defines the hosted forms panel
    // </summary>
    public class FormsPanelPresenter : HwndHostPresenter
    {
        // <summary>
        // Defines the panel that will be hosted
        // </summary>
        private Panel hostedPanel;

        // <summary>
        // Defines the disconnect image for the camera
        // </summary>
        private SvgGraphic disconnectWarning;

        // <summary>
        // Defines the event handler for mouse down
        // </summary>
        private EventHandler EvtMouseDown;
        public event EventHandler EvtClick
        {
            // Exposes the panel's click as this presenter's event, with the presenter as sender.
            add { EvtMouseDown += value; }
            remove { EvtMouseDown -= value; }
        }

        // <summary>
        // Defines the event handler for mouse down
        // </summary>
        private EventHandler EvtDoubleMouseDown;
        public event EventHandler EvtDoubleClick
        {
            add { EvtDoubleMouseDown += value; }
            remove { EvtDoubleMouseDown -= value; }
        }

        // <summary>
        // Initializes a new instance
        // </summary>
        public FormsPanelPresenter()
            : base()
        {
            hostedPanel = new Panel();
            hostedPanel.Click += HandleMouseDown;
            hostedPanel.DoubleClick += HandleDoubleMouseDown;

            var host = new WindowsFormsHost();
            host.Child = hostedPanel;

            HwndHost = host;

            // The warning graphic is loaded once and rendered to a bitmap at the panel's size
            // whenever a disconnect is shown.
            disconnectWarning = new SvgGraphic(new MemoryStream(Properties.Resources.VideoControl_Disconnect));

            // Hooks disposal to dispatcher shutdown, so Application.Current must exist when this
            // is constructed.
            InitializeShutdown();
        }

        // <summary>
        // Gets the panel handle
        // </summary>
        public IntPtr GetPanelHandle()
        {
            return hostedPanel.Handle;
        }

        // <summary>
        // Initializes the application dispatcher shutdown event
        // </summary>
        private void InitializeShutdown()
        {
            var dispatcher = Application.Current.Dispatcher;
            dispatcher.ShutdownStarted += HandleDestroyed;
        }

        // <summary>
        // Responds to the form destroyed event
        // </summary>
        private void HandleDestroyed(object sender, EventArgs e)
        {
            // Runs the base Dispose, which reaches the Dispose(bool) override below, so the host
            // is released when the application shuts down.
            base.Dispose();
        }

        // <summary>
        // Performs the object cleanup
        // </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                hostedPanel.Dispose();
            }
            // The host is disposed whether or not disposing is true.
            HwndHost?.Dispose();
        }

        // <summary>
        // Changes the connection display of the video control
        // </summary>
        public void ChangeConnectionDisplay(bool connected)
        {
            if (connected)
            {
                // On reconnect the old warning bitmap is disposed and taken off the panel.
                hostedPanel.BackgroundImage?.Dispose();
                hostedPanel.BackgroundImage = null;
                return;
            }
            else
            {
                hostedPanel.BackgroundImage?.Dispose();
                hostedPanel.BackgroundImageLayout = ImageLayout.Stretch;
            }
            // The bitmap is rendered at the panel's current size and is not redrawn when the panel
            // is resized.
            hostedPanel.BackgroundImage = disconnectWarning.GetBitmap(hostedPanel.Width, hostedPanel.Height);
        }

        // <summary>
        // Handles the mouse down event
        // </summary>
        private void HandleMouseDown(object sender, EventArgs e)
        {
            EvtMouseDown?.Invoke(this, e);
        }

        // <summary>
        // Handles the double mouse down event
        // </summary>
        private void HandleDoubleMouseDown(object sender, EventArgs e)
        {
            EvtDoubleMouseDown?.Invoke(this, e);
        }
    }
}
