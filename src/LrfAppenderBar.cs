/*
 * A toolbar band for Explorer and the taskbar that saves the current browser document into an LRF
 * file through a plug-in assembly loaded by reflection. The constructor reads the assembly path
 * from the default value under REGISTRY_PATH, loads the assembly, creates a
 * BBeBinderPlugins.BBeBWriter and keeps its DefaultSaveAs method. The user picks a target file in
 * the combo box and types an id. Clicking "add to lrf!" passes Explorer.Document, the path, the id
 * and true to that method, retrying the load first if it had failed.
 */
using BandObjectsLib;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace LrfAppenderBar
{
    /// <summary>
    /// One combo box entry: FileName is what the list shows, FullPath is the file that is written
    /// and the key used to spot duplicates.
    /// </summary>
    public struct FilePathItem
    {
        public string FileName { get; set; }
        public string FullPath { get; set; }
    }

    [BandObject("Lrf Appender Bar", BandObjectStyle.Horizontal | BandObjectStyle.ExplorerToolbar | BandObjectStyle.TaskbarToolBar, HelpText = "Export current page to lrf file.")]
    [Guid("B97D225E-FB18-40AE-5E22-7DB918FBAE40")]
    public class LrfAppenderBar : BandObject
    {
        private const string REGISTRY_PATH = @"HKEY_CURRENT_USER\Software\lrfappender";

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox idTextBox;
        private System.Windows.Forms.ComboBox filePathComboBox;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.LinkLabel browseLink;
        private System.Windows.Forms.LinkLabel lrfLink;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;

        public LrfAppenderBar()
        {
            this.InitializeComponent();
            // Must match the FileName property name, so the list shows the bare file name rather
            // than the struct's ToString text.
            this.filePathComboBox.DisplayMember = "FileName";
            this.filePathComboBox.Items.Add(new FilePathItem
            {
                FileName = "default.lrf",
                FullPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\default.lrf"
            });
            // Keeps an item selected from the start; with DropDownList style it cannot be cleared,
            // so the handlers' casts of SelectedItem never see null.
            this.filePathComboBox.SelectedIndex = 0;
            LoadBBeBinder();
        }

        private string _bbeBinderPath;

        private object _bbebWriter;
        private void LoadBBeBinder()
        {
            try
            {
                // The empty value name reads the key's default value; a missing key gives null, an
                // absent value gives "", and both end here.
                _bbeBinderPath = (string)Registry.GetValue(REGISTRY_PATH, "", "");
                if (string.IsNullOrEmpty(_bbeBinderPath))
                {
                    MessageBox.Show(REGISTRY_PATH + @" entry does not exist.");
                    return;
                }

                var asm = Assembly.LoadFrom(_bbeBinderPath);
                var types = asm.GetTypes();
                // The type is matched by exact full name; a different assembly yields null, which
                // becomes the exception shown by the general catch.
                var bbebWriterType = types.Where(t => t.FullName == "BBeBinderPlugins.BBeBWriter").FirstOrDefault();
                if (bbebWriterType == null)
                {
                    throw new Exception("can't find BBeBWriter, wrong dll");
                }

                _bbebWriter = Activator.CreateInstance(bbebWriterType);
                // Any failure above leaves _defSaveAs null, which lrfLink_LinkClicked treats as
                // "plug-in not loaded".
                _defSaveAs = bbebWriterType.GetMethod("DefaultSaveAs");
            }
            catch (FileNotFoundException)
            {
                MessageBox.Show("BBeBinderPlugins.dll not found.");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private MethodInfo _defSaveAs;
        private void SaveAs(string fileName, string targetDivId)
        {
            // The argument order and count must match DefaultSaveAs; a mismatch throws from
            // Invoke.
            _defSaveAs.Invoke(_bbebWriter, new object[] { Explorer.Document, fileName, targetDivId, true });
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.idTextBox = new System.Windows.Forms.TextBox();
            this.filePathComboBox = new System.Windows.Forms.ComboBox();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.browseLink = new System.Windows.Forms.LinkLabel();
            this.lrfLink = new System.Windows.Forms.LinkLabel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(66, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(14, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "id";
            // 
            // idTextBox
            // 
            this.idTextBox.Location = new System.Drawing.Point(3, 10);
            this.idTextBox.Name = "idTextBox";
            this.idTextBox.Size = new System.Drawing.Size(57, 19);
            this.idTextBox.TabIndex = 3;
            // 
            // filePathComboBox
            // 
            this.filePathComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.filePathComboBox.FormattingEnabled = true;
            this.filePathComboBox.Location = new System.Drawing.Point(6, 9);
            this.filePathComboBox.Name = "filePathComboBox";
            this.filePathComboBox.Size = new System.Drawing.Size(121, 20);
            this.filePathComboBox.TabIndex = 4;
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.OverwritePrompt = false;
            // 
            // browseLink
            // 
            this.browseLink.AutoSize = true;
            this.browseLink.Location = new System.Drawing.Point(127, 12);
            this.browseLink.Name = "browseLink";
            this.browseLink.Size = new System.Drawing.Size(11, 12);
            this.browseLink.TabIndex = 5;
            this.browseLink.TabStop = true;
            this.browseLink.Text = "...";
            this.browseLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.browseLink_LinkClicked);
            // 
            // lrfLink
            // 
            this.lrfLink.AutoSize = true;
            this.lrfLink.Location = new System.Drawing.Point(247, 17);
            this.lrfLink.Name = "lrfLink";
            this.lrfLink.Size = new System.Drawing.Size(55, 12);
            this.lrfLink.TabIndex = 6;
            this.lrfLink.TabStop = true;
            this.lrfLink.Text = "add to lrf!";
            this.lrfLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lrfLink_LinkClicked);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.idTextBox);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(3, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(91, 34);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.filePathComboBox);
            this.groupBox2.Controls.Add(this.browseLink);
            this.groupBox2.Location = new System.Drawing.Point(97, 0);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(144, 34);
            this.groupBox2.TabIndex = 8;
            this.groupBox2.TabStop = false;
            // 
            // LrfAppenderBar
            // 
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.lrfLink);
            this.MinSize = new System.Drawing.Size(305, 40);
            this.Name = "LrfAppenderBar";
            this.Size = new System.Drawing.Size(305, 40);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void browseLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var selectedItem = (FilePathItem)this.filePathComboBox.SelectedItem;
            this.saveFileDialog1.InitialDirectory = Path.GetDirectoryName(selectedItem.FullPath);
            this.saveFileDialog1.FileName = selectedItem.FileName;
            this.saveFileDialog1.Filter = "BBeB/LRF Files (*.lrf)|*.lrf";
            if (this.saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var fullPath = this.saveFileDialog1.FileName;
                // Paths are compared with ordinal ==, so "C:\a.lrf" and "c:\A.lrf" become two
                // entries.
                foreach (FilePathItem item in this.filePathComboBox.Items)
                {
                    if (item.FullPath == fullPath)
                    {
                        this.filePathComboBox.SelectedItem = item;
                        return;
                    }
                }

                // A path not yet listed is appended and selected, so it stays available for the
                // rest of the session.
                var newItem = new FilePathItem { FileName = Path.GetFileName(fullPath), FullPath = fullPath };
                this.filePathComboBox.Items.Add(newItem);
                this.filePathComboBox.SelectedItem = newItem;
            }
        }

        private void lrfLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // A plug-in that failed to load is loaded again: a mended entry is taken, a missing one
            // is reported once more.
            if (_defSaveAs == null)
            {
                LoadBBeBinder();
                if (_defSaveAs == null) return;
            }

            var selectedItem = (FilePathItem)this.filePathComboBox.SelectedItem;
            // The save runs synchronously on the UI thread; if Invoke throws, the status stays
            // "saving..." and no "done!" appears.
            Explorer.StatusText = "saving...";
            this.SaveAs(selectedItem.FullPath, this.idTextBox.Text);
            Explorer.StatusText = "save lrf done.";
            MessageBox.Show("done!");
        }
    }
}
