/*
 * Builds a demo window that stacks the library's controls in a Frame and wires them to two
 * in-memory lists and to console output. Main first prints what the console-only helpers produce
 * for fixed inputs, then shows the form. The label chooser reads and changes labels and objects
 * only through its event handlers, so every change it makes ends up in the two lists held by the
 * form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using brirolio.cron2.jcp;
using brirolio.lib;
using brirolio.lib.schedule;
using brirolio.lib.wf.controls;

namespace brirolio.example
{
    /// <summary>
    /// The library's controls in a Frame; the classes without a face write to the console.
    /// </summary>
    public class ExampleForm : Form
    {
        /// <summary>
        /// Label source for the chooser: GetLabels returns this list itself, and createLabel
        /// appends to it, so later calls to GetLabels include new labels.
        /// </summary>
        private List<string> labels = new List<string> { "family", "holiday", "work" };
        /// <summary>
        /// The Labels of these objects are replaced by markObjectByLabel, so this list always holds
        /// the current labelling.
        /// </summary>
        private List<LabeledObject> objects = new List<LabeledObject>
        {
            new LabeledObject("photo.jpg", new[] { "family", "holiday" }),
            new LabeledObject("notes.txt", new[] { "holiday", "work" })
        };

        public ExampleForm()
        {
            Text = "brirolio example";
            ClientSize = new Size(320, 280);

            Frame frame = new Frame();
            frame.labelCaption.Text = "Library controls";
            frame.MaxVisibleControls = 10;
            frame.Location = new Point(10, 10);
            frame.Width = 300;
            Controls.Add(frame);

            TextBoxS name = new TextBoxS();
            name.ShowText = "Your name";
            frame.Add(name);

            // A 16x16 image with three 2x2 black squares on row 11, used as the folder button's
            // picture; the using disposes only the Graphics, not the bitmap handed to the button.
            Bitmap dots = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(dots))
            {
                g.FillRectangle(Brushes.Black, 2, 11, 2, 2);
                g.FillRectangle(Brushes.Black, 7, 11, 2, 2);
                g.FillRectangle(Brushes.Black, 12, 11, 2, 2);
            }
            TextBoxWithButton folder = new TextBoxWithButton();
            folder.ShowText = "Folder";
            folder.ButtonImage = dots;
            // The button fills the text with the current working directory and opens no picker.
            folder.ButtonClick += (s, e) => { folder.TextProp = Environment.CurrentDirectory; };
            frame.Add(folder);

            FlatButton hello = new FlatButton();
            hello.Text = "Say hello";
            // name.Text is read at click time, so the greeting uses whatever has been typed by
            // then.
            hello.Click += (s, e) => { Console.WriteLine("Hello, " + name.Text); };
            frame.Add(hello);

            frame.Add(new FlatRadioButton() { Text = "Daily", Checked = true });
            frame.Add(new FlatRadioButton() { Text = "Weekly" });

            ChooseLabelsControl chooser = new ChooseLabelsControl();
            chooser.AllowCreateLabel = true;
            chooser.GetLabels += () => { return labels; };
            chooser.GetLabeledObjects += () => { return objects; };
            chooser.createLabel += l => { labels.Add(l); };
            // First throws if no object matches. With state true the labels are unioned in without
            // duplicates, and with false they are removed: photo.jpg with ["family","holiday"] and
            // ls ["work"] becomes ["family","holiday","work"], and with ["holiday"] and false it
            // becomes ["family"].
            chooser.markObjectByLabel += (obj, ls, state) =>
            {
                LabeledObject lo = objects.First(o => o.Obj.Equals(obj));
                lo.Labels = state ? lo.Labels.Union(ls).ToList() : lo.Labels.Except(ls).ToList();
            };
            chooser.ButtonClick += (s, e) => { Console.WriteLine("Labels button: " + e.button_name); };
            frame.Add(chooser);
            // Called only after every handler is attached and the chooser is in the frame.
            chooser.showCheckedLabels();

            DialogButton close = new DialogButton();
            close.Text = "Close";
            close.Click += (s, e) => { Close(); };
            frame.Add(close);
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            MacroParser mp = new MacroParser();
            mp.RegisterParameter("LastWriteTime", new DateTime(2024, 3, 5, 14, 7, 0));
            Console.WriteLine("Macros: " + mp.ExpandMacros("{MyPictures}/{fYYYY}/{fMM}-{fDD}"));
            Console.WriteLine("Masks: " + string.Join(" ", new Masks("*.jpg,*.png").SelectMatched(new[] { "a.jpg", "b.txt", "c.PNG" })));
            Console.WriteLine("CronHours 22-2,9-17/4: " + new CronHours("22-2,9-17/4"));

            // Comes before the form is constructed, so its controls are created with visual
            // styles.
            Application.EnableVisualStyles();
            Application.Run(new ExampleForm());
        }
    }
}
