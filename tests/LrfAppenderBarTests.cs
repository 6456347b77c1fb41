/*
 * Each test writes the registry entry that names the plug-in, then builds the bar inside
 * AnswerMessage, so any message box the constructor opens is answered and its text kept in
 * _message. A test sites the bar in a Browser holding a parsed HtmlDocument and clicks its links
 * by reflection. It checks the outcome in the target file, the browser's status text or the
 * captured message. Dispose puts back the registry value read when the instance was made and
 * deletes the temporary folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BandObjectsLib;
using Microsoft.Win32;
using Xunit;

namespace LrfAppenderBar
{
    // Drives the bar as its host does: registry entry, browser site, link clicks. A timer answers
    // each modal window it opens, late enough for Mono's file dialog to have listed its folder
    // (closing it sooner can deadlock); Mono's message box keeps its text in msgbox_text.
    public class LrfAppenderBarTests : IDisposable
    {
        private const string Key = @"HKEY_CURRENT_USER\Software\lrfappender";
        /// <summary>
        /// Read before any test changes it; null means there was no entry, so Dispose deletes the
        /// subkey instead of restoring a value.
        /// </summary>
        private readonly object _savedEntry = Registry.GetValue(Key, "", null);
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own empty random folder.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private string _message;

        public void Dispose()
        {
            // The false argument keeps DeleteSubKey from throwing when the key is already gone.
            if (_savedEntry == null) Registry.CurrentUser.DeleteSubKey(@"Software\lrfappender", false);
            else Registry.SetValue(Key, "", _savedEntry);
            Directory.Delete(_dir, true);
        }

        private void Answer(Action action, Action<Form> answer)
        {
            // The Windows Forms timer ticks on the UI thread, and the modal loop run by the action
            // keeps pumping its ticks.
            var timer = new Timer { Interval = 1500 };
            timer.Tick += (sender, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (dialog == null) return;
                // Stopping before answering makes one Answer reply to a single dialog; if the
                // action opens none, the timer is just disposed.
                timer.Stop();
                answer(dialog);
            };
            timer.Start();
            try { action(); }
            finally { timer.Dispose(); }
        }

        private void AnswerMessage(Action action)
        {
            // Reset so a call that opens no message box leaves _message null rather than the
            // previous text.
            _message = null;
            Answer(action, dialog =>
            {
                _message = (string)dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                dialog.Close();
            });
        }

        private LrfAppenderBar CreateBar(object entry)
        {
            if (entry == null) Registry.CurrentUser.DeleteSubKey(@"Software\lrfappender", false);
            else Registry.SetValue(Key, "", entry);
            LrfAppenderBar bar = null;
            AnswerMessage(() => bar = new LrfAppenderBar());
            return bar;
        }

        private static void Click(Control bar, string linkName)
        {
            var link = (LinkLabel)bar.Controls.Find(linkName, true)[0];
            // OnLinkClicked raises LinkClicked as a mouse click would; Find throws if no control
            // has that name.
            typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
        }

        [Fact]
        public void AddToLrfAppendsTheElementWithTheTypedIdOrTheWholePage()
        {
            var bar = CreateBar(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BBeBinderPlugins.dll"));
            var page = new HtmlAgilityPack.HtmlDocument();
            page.LoadHtml("<html><body><h1>Title</h1><div id='story'>Once upon a time</div></body></html>");
            var browser = new Browser { Document = page };
            bar.SetSite(browser);
            var book = Path.Combine(_dir, "book.lrf");
            var filePathComboBox = (ComboBox)bar.Controls.Find("filePathComboBox", true)[0];
            // Add returns the new index, so the added file becomes the selected one.
            filePathComboBox.SelectedIndex = filePathComboBox.Items.Add(new FilePathItem { FileName = "book.lrf", FullPath = book });
            var idTextBox = bar.Controls.Find("idTextBox", true)[0];
            // A key typed into the file box (WM_CHAR) leaves the chosen file selected.
            typeof(ComboBox).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(filePathComboBox, new object[] { Message.Create(filePathComboBox.Handle, 0x102, (IntPtr)'x', IntPtr.Zero) });

            var story = "Once upon a time" + Environment.NewLine;
            idTextBox.Text = "story";
            AnswerMessage(() => Click(bar, "lrfLink"));
            Assert.Equal("done!", _message);
            // The second click adds the same text again and does not overwrite it, so the file
            // holds the story twice.
            AnswerMessage(() => Click(bar, "lrfLink"));
            Assert.Equal(story + story, File.ReadAllText(book));

            idTextBox.Text = "";
            AnswerMessage(() => Click(bar, "lrfLink"));
            // With no id the whole page's InnerText is added: "Title" joined to "Once upon a
            // time", then a newline.
            Assert.Equal(story + story + "Title" + story, File.ReadAllText(book));
            Assert.Equal("save lrf done.", browser.StatusText);
        }

        [Fact]
        public void BrowseAddsANewPathOnceAndReselectsAListedOne()
        {
            var bar = CreateBar(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BBeBinderPlugins.dll"));
            var filePathComboBox = (ComboBox)bar.Controls.Find("filePathComboBox", true)[0];
            var chosen = Path.Combine(_dir, "chosen.lrf");
            Action<Form> choose = dialog =>
            {
                // The value goes into whichever control has focus in the file dialog, and the
                // accept button then confirms it.
                dialog.ActiveControl.Text = chosen;
                dialog.AcceptButton.PerformClick();
            };

            Answer(() => Click(bar, "browseLink"), choose);
            Assert.Equal(2, filePathComboBox.Items.Count);
            Assert.Equal(new FilePathItem { FileName = "chosen.lrf", FullPath = chosen }, filePathComboBox.SelectedItem);

            filePathComboBox.SelectedIndex = 0;
            // Choosing a path already in the list adds nothing and selects the listed item again
            // at index 1.
            Answer(() => Click(bar, "browseLink"), choose);
            Assert.Equal(2, filePathComboBox.Items.Count);
            Assert.Equal(1, filePathComboBox.SelectedIndex);
        }

        [Fact]
        public void LoadingThePlugInReportsEachMissingPart()
        {
            var bar = CreateBar(null);
            Assert.Equal(Key + " entry does not exist.", _message);
            // With no entry, clicking the link repeats the same message.
            AnswerMessage(() => Click(bar, "lrfLink"));
            Assert.Equal(Key + " entry does not exist.", _message);

            // The path points into the empty temporary folder, so no file exists there.
            CreateBar(Path.Combine(_dir, "BBeBinderPlugins.dll"));
            Assert.Equal("BBeBinderPlugins.dll not found.", _message);

            // This assembly exists but holds no BBeBWriter type.
            CreateBar(typeof(BandObject).Assembly.Location);
            Assert.Equal("can't find BBeBWriter, wrong dll", _message);
        }
    }
}
