/*
 * NUnit tests give brirolio.lib's parsers, settings helpers and Windows Forms controls fixed
 * inputs and assert the exact strings, lists, check states and sizes that come back. The macro,
 * mask, cron and screening tests need nothing but the object under test. The control tests place
 * the control on a real, shown form through Show, so clicks, layout and data binding take effect.
 * Every form opened that way goes into one list, which TearDown disposes after each test. The two
 * settings tests each build their own LibraryTestSettings, whose three user-scoped values start at
 * False, 1 and "a".
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using brirolio.cron2.jcp;
using brirolio.lib;
using brirolio.lib.schedule;
using brirolio.lib.wf.controls;
using NUnit.Framework;

namespace tests
{
    /// <summary>
    /// Gives Tools.ParseCommandLine and Tools.RevertSettingsToDefault a bool, an int and a string
    /// to work on; the getters are read-only, so the tests write values through the settings
    /// indexer.
    /// </summary>
    public class LibraryTestSettings : ApplicationSettingsBase
    {
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool Flag { get { return (bool)this["Flag"]; } }

        [UserScopedSetting, DefaultSettingValue("1")]
        public int Count { get { return (int)this["Count"]; } }

        [UserScopedSetting, DefaultSettingValue("a")]
        public string Word { get { return (string)this["Word"]; } }
    }

    /// <summary>
    /// A plain binding source for TextBoxWithButton: it raises no change events, so values reach it
    /// only from the control's side of the binding.
    /// </summary>
    public class LibraryTestFolder
    {
        public string Path { get; set; }
    }

    /// <summary>
    /// Windows Forms controls and forms expect a single-threaded apartment, so the whole fixture
    /// runs on an STA thread.
    /// </summary>
    [TestFixture, Apartment(System.Threading.ApartmentState.STA)]
    public class LibraryTests
    {
        /// <summary>
        /// Forms opened by Show, kept so that CloseForms can dispose them, and the controls added
        /// to them, after each test.
        /// </summary>
        private List<Form> forms = new List<Form>();

        [TearDown]
        public void CloseForms()
        {
            forms.ForEach(f => f.Dispose());
            forms.Clear();
        }

        /// <summary>
        /// Hosts a control on a shown form: Button.PerformClick does nothing unless the button can
        /// be selected, which needs it and its parents visible, and data binding needs the binding
        /// context that a form supplies.
        /// </summary>
        private void Show(Control c)
        {
            Form f = new Form();
            f.Controls.Add(c);
            f.Show();
            forms.Add(f);
        }

        [Test]
        public void MacroParserExpandsFileTimeParameterAndEnvironment()
        {
            // Macros with the f prefix read the LastWriteTime parameter; per the expected string,
            // {fYMD} gives 2024-03-05 and {fhh}.{fms} gives 14.7 for 14:07:00.700. Spaces inside {
            // dev } are ignored, an environment variable expands like a parameter, and a name that
            // is neither stays as written, braces included. The variable is set for the whole
            // process and is not cleared afterwards.
            MacroParser mp = new MacroParser();
            mp.RegisterParameter("LastWriteTime", new DateTime(2024, 3, 5, 14, 7, 0, 700));
            mp.RegisterParameter("dev", "phone");
            Environment.SetEnvironmentVariable("BRIROLIO_TEST", "env");
            // No CreationTime parameter: the c* macro expands to "".
            Assert.AreEqual("2024-03-05 14.7/phone/env/{nothing}/", mp.ExpandMacros("{fYMD} {fhh}.{fms}/{ dev }/{BRIROLIO_TEST}/{nothing}/{cY}"));
        }

        [Test]
        public void MasksSelectByWildcardsOrRegex()
        {
            // Wildcards match case-insensitively (a.JPG passes *.jpg), ? stands for exactly one
            // character (so bb.png fails ?.png), and jpg, having no dot, fails *.jpg; SelectExept
            // returns the rest in input order.
            string[] files = { "a.JPG", "b.png", "bb.png", "jpg" };
            Masks wc = new Masks("*.jpg,?.png");
            CollectionAssert.AreEqual(new[] { "a.JPG", "b.png" }, wc.SelectMatched(files));
            CollectionAssert.AreEqual(new[] { "bb.png", "jpg" }, wc.SelectExept(files));

            // A mask between slashes is a regular expression: ^b+\. selects b.png and bb.png and
            // jpg$ selects jpg but not a.JPG, so this match is case-sensitive.
            Masks rx = new Masks("/^b+\\.|jpg$/");
            CollectionAssert.AreEqual(new[] { "b.png", "bb.png", "jpg" }, rx.SelectMatched(files));
            CollectionAssert.AreEqual(new[] { "a.JPG" }, rx.SelectExept(files));
            // An empty mask selects everything by returning the very same array, not a copy.
            Assert.AreSame(files, new Masks("").SelectMatched(files));
        }

        [Test]
        public void CronHoursParsesAndSteps()
        {
            // 22-1 wraps past midnight to 22,23,0,1 and 8-12/2 steps to 8,10,12; ToString lists
            // all the hours sorted.
            CronHours h = new CronHours("22-1,6,8-12/2");
            Assert.AreEqual("0,1,6,8,10,12,22,23", h.ToString());
            // Next moves n to the next listed hour after it (6 becomes 8) and returns true only
            // when it wraps into the next day, as when 23 becomes 0.
            int n = 6;
            Assert.IsFalse(h.Next(ref n));
            Assert.AreEqual(8, n);
            n = 23;
            Assert.IsTrue(h.Next(ref n));
            Assert.AreEqual(0, n);
            // Hour 24 is out of range, x is not a number, and a step of 13 is refused; each throws
            // CronFieldException.
            Assert.Throws<CronFieldException>(() => new CronHours("24"));
            Assert.Throws<CronFieldException>(() => new CronHours("1,x"));
            Assert.Throws<CronFieldException>(() => new CronHours("*/13"));
        }

        [Test]
        public void ChooseLabelsControlShowsSearchesAndApplies()
        {
            // Object 1 has labels a and b, object 2 only a, so of a, b and c the drop-down shows a
            // checked, b indeterminate and c unchecked, and the button shows only a, the label
            // every object has.
            List<LabeledObject> objs = new List<LabeledObject>
            {
                new LabeledObject(1, new[] { "a", "b" }),
                new LabeledObject(2, new[] { "a" })
            };
            ChooseLabelsControl c = new ChooseLabelsControl();
            c.GetLabels += () => new[] { "a", "b", "c" };
            c.GetLabeledObjects += () => objs;
            // Stands in for the owner's storage: with true the chosen labels are added to the
            // object, with false they are removed.
            c.markObjectByLabel += (o, ls, on) =>
            {
                LabeledObject lo = objs.First(x => x.Obj.Equals(o));
                lo.Labels = on ? lo.Labels.Union(ls).ToList() : lo.Labels.Except(ls).ToList();
            };
            List<string> clicked = new List<string>();
            c.ButtonClick += (s, e) => clicked.Add(e.button_name);
            Show(c);
            c.showCheckedLabels();
            // The labels button is the control's first child, and its text lists the labels shared
            // by all objects.
            Button labels = (Button)c.Controls[0];
            Assert.AreEqual("a", labels.Text);

            labels.PerformClick();
            ChooseLabelsDropDown dd = Application.OpenForms.OfType<ChooseLabelsDropDown>().Single();
            Func<CheckBox[]> boxes = () => dd.Controls[0].Controls.OfType<CheckBox>().ToArray();
            Func<string, Button> button = tag => dd.Controls[0].Controls.OfType<Button>().FirstOrDefault(b => tag.Equals(b.Tag));
            CollectionAssert.AreEqual(new[] { CheckState.Checked, CheckState.Indeterminate, CheckState.Unchecked }, boxes().Select(b => b.CheckState));
            // No Apply button exists until a box changes, and Manage only reports its name through
            // ButtonClick.
            Assert.IsNull(button("Apply"));
            button("Manage").PerformClick();
            CollectionAssert.AreEqual(new[] { "Manage" }, clicked);

            // The search text leaves only the box for label b.
            dd.tbSearch.Text = "b";
            Assert.AreEqual("b", boxes().Single().Text);
            // Checking b and pressing Apply calls markObjectByLabel with true, which adds b to
            // object 2; the button then shows a,b and the drop-down closes.
            boxes()[0].CheckState = CheckState.Checked;
            button("Apply").PerformClick();

            CollectionAssert.AreEquivalent(new[] { "a", "b" }, objs[1].Labels);
            Assert.AreEqual("a,b", labels.Text);
            Assert.IsFalse(Application.OpenForms.OfType<ChooseLabelsDropDown>().Any());
        }

        [Test]
        public void FrameAddsRemovesAndCollapses()
        {
            Frame f = new Frame();
            f.MaxVisibleControls = 5;
            Show(f);
            f.Add(new TextBox() { Name = "t" });
            f.Add(new TextBox() { Name = "t" });
            f.Add(new Label() { Name = "l" });
            // With three controls and room for five, the frame grows past its caption by more than
            // 3 × 20 pixels.
            int height = f.Height;
            Assert.Greater(height, f.labelCaption.Height + 3 * 20);

            // Both controls named t are removed, leaving only the label.
            f.Remove("t");
            CollectionAssert.AreEqual(new[] { "l" }, f.mainPanel.Controls.Cast<Control>().Select(c => c.Name));

            // The toggle button in the frame's first child collapses the frame to its caption, and
            // a second click restores the height it had before.
            Button toggle = f.Controls[0].Controls.OfType<Button>().Single();
            toggle.PerformClick();
            Assert.AreEqual(f.labelCaption.Height, f.Height);
            toggle.PerformClick();
            Assert.AreEqual(height, f.Height);
        }

        [Test]
        public void TextBoxSShowsHintWhileEmpty()
        {
            // TextBoxS hides the base Text property: read through TextBoxS it gives the real text,
            // read through TextBox it gives what is displayed, which is the gray hint while the
            // text is empty.
            TextBoxS t = new TextBoxS();
            t.ShowText = "hint";
            Assert.AreEqual("", t.Text);
            Assert.AreEqual("hint", ((TextBox)t).Text);
            Assert.AreEqual(Color.Gray, t.ForeColor);
            t.Text = "x";
            Assert.AreEqual("x", ((TextBox)t).Text);
            Assert.AreEqual(Color.Black, t.ForeColor);
            // Null counts as empty, so the hint returns.
            t.Text = null;
            Assert.AreEqual("hint", ((TextBox)t).Text);
        }

        [Test]
        public void TextBoxWithButtonWritesBoundTextBack()
        {
            LibraryTestFolder folder = new LibraryTestFolder() { Path = "start" };
            TextBoxWithButton t = new TextBoxWithButton();
            t.ShowText = "hint";
            // With formatting on and OnPropertyChanged, each change of TextProp is written to
            // folder.Path at once.
            t.DataBindings.Add(new Binding("TextProp", folder, "Path", true, DataSourceUpdateMode.OnPropertyChanged));
            Show(t);
            Assert.AreEqual("start", t.textBox.Text);
            t.textBox.Text = "/tmp";
            Assert.AreEqual("/tmp", folder.Path);
            // An empty TextProp writes an empty path back, while the inner box, which may be
            // showing the hint, still reports itself empty through TextIsEmpty.
            t.TextProp = "";
            Assert.AreEqual("", folder.Path);
            Assert.IsTrue(t.textBox.TextIsEmpty());
        }

        [Test]
        public void ToolsScreenRoundTripsAtTwoLevels()
        {
            // Two levels: each field is screened against commas and joined with commas, then each
            // record is screened against semicolons and joined with semicolons, so a split at
            // either level cuts only at the separators added here.
            char[] comma = { ',' };
            char[] semi = { ';' };
            string[] fields = { "a,b", "c;d%2C", null, "" };
            string record = string.Join(",", fields.Select(f => Tools.ScreenChars(f, comma)));
            string stored = string.Join(";", new[] { record, "x" }.Select(r => Tools.ScreenChars(r, semi)));

            // Unpacking runs in reverse order; the null field comes back as an empty string and
            // the literal %2C in the input survives unchanged.
            string[] records = stored.Split(';').Select(r => Tools.DescreenChars(r, semi)).ToArray();
            Assert.AreEqual(2, records.Length);
            CollectionAssert.AreEqual(new[] { "a,b", "c;d%2C", "", "" }, records[0].Split(',').Select(f => Tools.DescreenChars(f, comma)));
        }

        [Test]
        public void ToolsParseCommandLineSetsKnownSettings()
        {
            LibraryTestSettings s = new LibraryTestSettings();
            // Per the asserts: /flag sets a bool to true, names match case-insensitively after a /
            // or - prefix, Word=x=y splits at the first =, Count=abc and a bare /Word leave the
            // earlier values, and the unknown nothing=1 is skipped without an exception.
            Tools.ParseCommandLine(new[] { "/flag", "-COUNT=5", "Word=x=y", "Count=abc", "/Word", "nothing=1" }, s);
            Assert.IsTrue(s.Flag);
            Assert.AreEqual(5, s.Count);
            Assert.AreEqual("x=y", s.Word);
        }

        [Test]
        public void ToolsRevertKeepsChangedSettings()
        {
            LibraryTestSettings s = new LibraryTestSettings();
            // Count now differs from its default of 1, while Word equals its default; after the
            // revert both still hold what was set here.
            s["Count"] = 7;
            s["Word"] = "a";
            Tools.RevertSettingsToDefault(s);
            Assert.AreEqual(7, s.Count);
            Assert.AreEqual("a", s.Word);
        }
    }
}
