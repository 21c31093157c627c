using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
    public class FormsPresenter : HwndHostPresenter
    {
        // <summary>
        // Defines the panel that will be hosted
        // </summary>
        private TableLayoutPanel hostedPanel;

        // <summary>
        // Defines the inner table layout
        // </summary>
        private TableLayoutPanel innerPanel;

        // <summary>
        // Defines the disconnect image for the camera
        // </summary>
        private SvgGraphic disconnectWarning;

        // <summary>
        // Defines the video panel collection
        // </summary>
        private Dictionary<CameraInfo, Panel> videoPanels;

        // <summary>
        // Defines the event handler for mouse activity
        // </summary>
        private EventHandler EvtMouseMoving;
        public event EventHandler EvtMouseEnterPanel
        {
            add { EvtMouseMoving += value; }
            remove { EvtMouseMoving -= value; }
        }

        // <summary>
        // Defines the event handler for mouse activity
        // </summary>
        private EventHandler EvtMouseLeave;
        public event EventHandler EvtMouseLeavePanel
        {
            add { EvtMouseLeave += value; }
            remove { EvtMouseLeave -= value; }
        }

        // <summary>
        // Initializes a new instance
        // </summary>
        public FormsPresenter()
            : base()
        {
            var host = new WindowsFormsHost();
            hostedPanel = new TableLayoutPanel();
            hostedPanel.MouseEnter += HandleMouseMoving;
            hostedPanel.MouseMove += HandleMouseMoving;
            // The panel and every video panel forward mouse movement, while only the outer panel
            // reports leaving.
            hostedPanel.MouseLeave += HandleMouseLeave;

            // Divide the screen into 2x2 grids
            for (var x = 0; x < 2; ++x)
            {
                // Two 50 percent rows and two 50 percent columns give a grid of up to four video
                // panels.
                hostedPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
                hostedPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
            }
            hostedPanel.RowCount = 2;
            hostedPanel.ColumnCount = 2;

            // Side column for the zoom layout: one column of three equal rows holding up to three
            // panels beside the enlarged one.
            innerPanel = new TableLayoutPanel();
            {
                innerPanel.Dock = DockStyle.Fill;

                // Divide the panel into 1x3 grids
                innerPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                for (var x = 0; x < 3; ++x)
                {
                    innerPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                }
                innerPanel.RowCount = 3;
                innerPanel.ColumnCount = 1;
            }

            host.Child = hostedPanel;

            videoPanels = new Dictionary<CameraInfo, Panel>();

            HwndHost = host;

            disconnectWarning = new SvgGraphic(new MemoryStream(Properties.Resources.VideoControl_Disconnect));

            InitializeShutdown();
        }

        // <summary>
        // Initializes a panel for each camera info
        // </summary>
        public void Initialize(Dictionary<CameraInfo, string> cameras)
        {
            // Remove all the panels
            foreach (var panel in videoPanels.Values)
            {
                // Old panels are taken out of the table and disposed before new ones are made, so
                // handles from GetPanelHandles go stale after each call.
                hostedPanel.Controls.Remove(panel);
                panel.Dispose();
            }
            videoPanels.Clear();

            // Add all the panels
            foreach (var item in cameras)
            {
                var panel = new Panel();
                panel.MouseEnter += HandleMouseMoving;
                panel.MouseMove += HandleMouseMoving;
                panel.Dock = DockStyle.Fill;

                // Each camera gets a new panel; panel order follows the dictionary's enumeration
                // order.
                videoPanels.Add(item.Key, panel);
            }

            // Perform the initial layout
            SetUniformLayout();
        }

        // <summary>
        // Changes the connection display of the video control
        // </summary>
        public void ChangeConnectionDisplay(CameraInfo camera, bool connected)
        {
            if (videoPanels.ContainsKey(camera))
            {
                if (connected)
                {
                    // On reconnect the warning bitmap is disposed and taken off the panel.
                    videoPanels[camera].BackgroundImage?.Dispose();
                    videoPanels[camera].BackgroundImage = null;
                    return;
                }
                else
                {
                    videoPanels[camera].BackgroundImage?.Dispose();
                    videoPanels[camera].BackgroundImageLayout = ImageLayout.Stretch;
                }
                videoPanels[camera].BackgroundImage = disconnectWarning.GetBitmap(videoPanels[camera].Width, videoPanels[camera].Height);
            }
        }

        // <summary>
        // Set the panels to a uniform grid layout
        // </summary>
        public void SetUniformLayout()
        {
            // Remove all the controls in the panels, the zoom layout's side column included
            foreach (var panel in videoPanels.Values)
            {
                if (innerPanel.Controls.Contains(panel))
                {
                    innerPanel.Controls.Remove(panel);
                }

                if (hostedPanel.Controls.Contains(panel))
                {
                    hostedPanel.Controls.Remove(panel);
                }
            }

            if (hostedPanel.Controls.Contains(innerPanel))
            {
                hostedPanel.Controls.Remove(innerPanel);
            }

            // Undo the zoom layout's single row and 70 percent first column
            hostedPanel.RowCount = 2;
            hostedPanel.ColumnStyles[0].Width = 50;

            // Compute the distribution of the panels
            var maxDim = (int)Math.Ceiling(Math.Sqrt(videoPanels.Count));

            // Set the layout
            if (videoPanels.Count < 3)
            {
                // With one or two panels the second row collapses to zero height so the panels
                // fill the full height.
                hostedPanel.RowStyles[1].Height = 0;
            }
            else
            {
                hostedPanel.RowStyles[1].Height = 50;
            }

            if (videoPanels.Count == 1)
            {
                // With one panel the second column collapses so it fills the full width.
                hostedPanel.ColumnStyles[1].Width = 0;
            }
            else
            {
                hostedPanel.ColumnStyles[1].Width = 50;
            }

            // Add the panels into the table
            var index = 0;
            foreach (var panel in videoPanels)
            {
                // Places panels row by row: with side 2, index 2 goes to column 0, row 1.
                hostedPanel.Controls.Add(panel.Value, index % maxDim, index / maxDim);
                ++index;
            }
        }

        // <summary>
        // Set the panels to a zoomed-in layout
        // </summary>
        public void SetZoomLayout(CameraInfo zoomedCamera)
        {
            var numPanels = videoPanels.Count;

            // With one panel, start from the uniform layout
            if (numPanels == 1)
            {
                // With one panel the uniform layout is applied first to reset row and column
                // sizes.
                SetUniformLayout();
            }

            // Remove all the controls in the panels
            foreach (var panel in videoPanels.Values)
            {
                if (innerPanel.Controls.Contains(panel))
                {
                    innerPanel.Controls.Remove(panel);
                }

                if (hostedPanel.Controls.Contains(panel))
                {
                    hostedPanel.Controls.Remove(panel);
                }
            }

            if(hostedPanel.Controls.Contains(innerPanel))
            {
                hostedPanel.Controls.Remove(innerPanel);
            }

            // Redo the panel layout
            hostedPanel.RowCount = 1;
            hostedPanel.ColumnCount = 2;

            hostedPanel.ColumnStyles[0].SizeType = SizeType.Percent;
            hostedPanel.ColumnStyles[0].Width = 70;
            hostedPanel.ColumnStyles[1].SizeType = SizeType.Percent;
            hostedPanel.ColumnStyles[1].Width = 30;

            // Throws KeyNotFoundException if the zoomed camera has no panel.
            hostedPanel.Controls.Add(videoPanels[zoomedCamera], 0, 0);
            hostedPanel.Controls.Add(innerPanel, 1, 0);

            // Rows beyond the side panels collapse: with 3 panels, two go beside the enlarged one
            // and row 2 gets height 0. The rows in use are set back to full height, so a later zoom
            // with more panels shows them all.
            for (var row = 0; row < 3; ++row)
            {
                innerPanel.RowStyles[row].Height = row < numPanels - 1 ? 100 : 0;
            }

            // Place the remaining panels
            var sidePanelIndex = 0;
            foreach (var panel in videoPanels)
            {
                // Every camera other than the zoomed one fills the side column from the top in
                // dictionary order.
                if (panel.Key != zoomedCamera)
                {
                    innerPanel.Controls.Add(panel.Value, 0, sidePanelIndex);
                    ++sidePanelIndex;
                }
            }
        }

        // <summary>
        // Responds to the mouse leave event
        // </summary>
        private void HandleMouseLeave(object sender, EventArgs e)
        {
            EvtMouseLeave?.Invoke(this, new EventArgs());
        }

        // <summary>
        // Responds to the mouse moving event
        // </summary>
        private void HandleMouseMoving(object sender, EventArgs e)
        {
            EvtMouseMoving?.Invoke(this, new EventArgs());
        }

        // <summary>
        // Gets the panel handle
        // </summary>
        public Dictionary<CameraInfo, IntPtr> GetPanelHandles()
        {
            // Reading Handle creates the window handle of a panel that has none yet.
            return videoPanels.ToDictionary(e => e.Key, e => e.Value.Handle);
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
            base.Dispose();
        }

        // <summary>
        // Performs the object cleanup
        // </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var panel in videoPanels.Values)
                {
                    panel.MouseEnter -= HandleMouseMoving;
                    panel.MouseMove -= HandleMouseMoving;
                    panel.Dispose();
                }

                hostedPanel.Dispose();
            }
            HwndHost?.Dispose();
        }
    }
}
