/*
 * A collapsible captioned container for stacked child controls. Add places controls top-down in
 * mainPanel at the frame's width, grows the frame to fit, and records that height as the expanded
 * height. Once mainPanel already holds MaxVisibleControls items, it switches to a fixed-size
 * scrolling area. The caption button toggles between caption-only height and the last recorded
 * expanded height.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace brirolio.cron2.jcp {
    public partial class Frame : UserControl {
        /// <summary>
        /// Expanded height restored by the caption button; Add overwrites it each time the frame
        /// grows.
        /// </summary>
        int init_height;
        int init_width;

        private List<Control> otherControls = new List<Control>();

        public int MaxVisibleControls { get; set; }

        public Frame() {
            InitializeComponent();
            init_height = this.Height;
            init_width = this.Width;
        }

        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged(e);
            foreach (Control c in mainPanel.Controls) {
                c.Width = this.Width;
            }
        }

        private void buttonControl_Click(object sender, EventArgs e) {
            // Any height above the caption counts as expanded and collapses to the caption;
            // otherwise the recorded height is restored.
            if (this.Height > labelCaption.Height) {
                this.Height = labelCaption.Height;
            } else {
                this.Height = init_height;
            }
        }

        public void Add(Control cl) {
            cl.Margin = new Padding(0);
            cl.Width = init_width;

            // Equality, not greater-than: with MaxVisibleControls = 3 the fourth Add turns off
            // auto-size and enables scrolling. From then on mainPanel keeps its height, so the
            // frame stops growing. With the default of 0 this happens on the first Add.
            if (mainPanel.Controls.Count == MaxVisibleControls) {
                mainPanel.AutoSize = false;
                mainPanel.AutoScroll = true;
            }
            mainPanel.Controls.Add(cl);
            // The result is saved as the expanded height so a later expand returns to this size.
            this.Height = mainPanel.Height + labelCaption.Height + 5;
            init_height = this.Height;
        }

        public void Remove(String key) {
            // RemoveByKey removes one control per call, so the loop repeats until no control with
            // that name remains.
            while (mainPanel.Controls.ContainsKey(key)) {
                mainPanel.Controls.RemoveByKey(key);
            }
        }


        /// <summary>
        /// Fires for controls added to the frame itself, not to mainPanel. It widens the frame to
        /// its parent and makes that the width for later Add calls.
        /// </summary>
        private void Frame_ControlAdded(object sender, ControlEventArgs e) {
            this.Width = this.Parent.Width;
            init_width = this.Width;
        }
    }
}
