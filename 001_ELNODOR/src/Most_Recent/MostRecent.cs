/*
 * Keeps a most-recently-used file list for one form type, shows it as numbered items in a menu,
 * and stores it in the current user's registry. The constructor reads the limit and the saved
 * paths and then builds the menu. Add, MaxCount and menu clicks update the list, rebuild the menu
 * and write the list back. The menu items after FirstFilePos, apart from the last item, belong to
 * this class and are rebuilt each time, so the caller's own items must sit at or before that
 * index.
 */
using System;
using System.Collections.Specialized;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Most_Recent
{
    public class MostRecent
    {
        private const string SOFTWARE_KEY = "Software";
        private static string COMPANY_NAME = "SyvoTra Ltd";

        private ToolStripMenuItem ClientMnu;
        private FileToLoad Callback;
        private int FirstFilePos;
        private int mxCount;
        private StringCollection FileList;

        private string subKeyName;

        public MostRecent(ToolStripMenuItem mnu, FileToLoad cb, string formType) {

            if (mnu is null)
                throw new ArgumentNullException(nameof(mnu));
            if (cb is null)
                throw new ArgumentNullException(nameof(cb));
            if (formType is null)
                throw new ArgumentNullException(nameof(formType));

            ClientMnu = mnu;
            Callback = cb;
            mxCount = 4;

            // Taken from the menu as given. File items and their separator are always inserted
            // just before the last item; with [Open, Save, Sep, Exit], FirstFilePos is 2 and the
            // files go before Exit.
            FirstFilePos = ClientMnu.DropDownItems.Count - 2;
            FileList = new StringCollection();
            // Each form type gets its own subkey, so lists for different forms are kept apart.
            subKeyName = $"\\{formType}";
            // Read values from the Windows Registry.
            string AppKeyPath = $"{SOFTWARE_KEY}\\{COMPANY_NAME}\\{Application.ProductName}";
            using RegistryKey AppKey = Registry.CurrentUser.OpenSubKey(AppKeyPath);
            using RegistryKey AppRecent = Registry.CurrentUser.OpenSubKey(AppKeyPath + subKeyName);

            if (AppKey != null) {
                if (AppKey.GetValue("MaxCount") != null) {
                    // MaxCount is stored at the application key, so all form types share it;
                    // without a stored value it is 4.
                    mxCount = (int)AppKey.GetValue("MaxCount");
                    if (mxCount < 0) {
                        mxCount = 0;
                    }
                }
            }

            if (AppRecent != null) {

                if (AppRecent.GetValue("Current") != null) {

                    int mxCurrent = (int)AppRecent.GetValue("Current");
                    // Reads File0, File1 and so on up to Current, stopping at the first missing or
                    // empty entry and skipping repeats. The loaded list is not cut to MaxCount
                    // here.
                    for (int i = 0; i < mxCurrent; i++) {
                        string Item = string.Format("File{0}", i);
                        string RetrievedFile = (string)AppRecent.GetValue(Item);
                        if (RetrievedFile != null && RetrievedFile.Length > 0) {
                            if (!FileList.Contains(RetrievedFile)) {
                                FileList.Add(RetrievedFile);
                            }
                        } else {
                            break;
                        }
                    }
                }
            }

            UpdateMenu();
        }

        public int MaxCount {
            get => mxCount;
            set {
                mxCount = value;
                if (mxCount < 0) {
                    mxCount = 0;
                }
                UpdateMax();
            }
        }

        private void SaveCurrent() {
            // Save modifications to the Windows Registry.
            try {
                string AppKeyPath = $"{SOFTWARE_KEY}\\{COMPANY_NAME}\\{Application.ProductName}";
                using RegistryKey AppKey = Registry.CurrentUser.CreateSubKey(AppKeyPath);
                using RegistryKey AppRecent = Registry.CurrentUser.CreateSubKey($"{AppKeyPath}{subKeyName}");
                AppKey.SetValue("MaxCount", mxCount);
                AppRecent.SetValue("Current", FileList.Count);

                for (int i = 0; i < FileList.Count; ++i) {
                    string Item = $"File{i}";
                    try {
                        AppRecent.SetValue(Item, FileList[i]);
                    } catch {
                        // If one entry can't be written, Current is set to its index so a later
                        // read stops before the gap.
                        AppRecent.SetValue("Current", i);
                        break;
                    }
                }
            } catch {
            }
        }

        private static string GetFileName(string pth) {
            int lastBackSlash = pth.LastIndexOf("\\");
            int lastSlash = pth.LastIndexOf("/");
            lastBackSlash = Math.Max(lastBackSlash, lastSlash);
            int lastDot = pth.LastIndexOf(".");
            string File;
            if (lastDot > lastBackSlash) {
                File = pth.Substring(lastBackSlash + 1, lastDot - lastBackSlash - 1);
            } else {
                File = pth.Substring(lastBackSlash + 1);
            }
            return File;
        }
        public void Add(string filePath) {
            // The new path goes first and any later copy is removed, so the newest position wins:
            // [a, b, c] plus b becomes [b, a, c].
            FileList.Insert(0, filePath);
            for (int i = FileList.Count - 1; i > 0; --i) {
                for (int k = 0; k < i; ++k) {
                    if (FileList[i] == FileList[k]) {
                        FileList.RemoveAt(i);
                        break;
                    }
                }
            }
            TrimList();
            UpdateMenu();
            SaveCurrent();
        }

        public void UnHook() {
        }

        private void UpdateMenu() {
            // Removes the items from index Count-2 down to FirstFilePos+1, which are the previous
            // file items and their separator, and leaves the last item in place.
            int unwanted = ClientMnu.DropDownItems.Count - 2;
            for (; unwanted > FirstFilePos; --unwanted) {
                ClientMnu.DropDownItems.RemoveAt(unwanted);
            }

            for (int i = 0; i < FileList.Count; ++i) {
                ToolStripMenuItem Mnu = new() {
                    Text = "&" + (i + 1).ToString() + "  " + GetFileName(FileList[i])
                };
                Mnu.Click += new EventHandler(this.mnuCommand_Click);
                // The list index is kept in Tag so the click handler can look up the path.
                Mnu.Tag = i;
                ClientMnu.DropDownItems.Insert(ClientMnu.DropDownItems.Count - 1, Mnu);
            }
            if (FileList.Count > 0) {
                ToolStripSeparator Sep = new();
                ClientMnu.DropDownItems.Insert(ClientMnu.DropDownItems.Count - 1, Sep);
            }
        }

        private void TrimList() {
            // Keeps only the first mxCount entries; a count of 0 empties the list.
            for (int i = FileList.Count - 1; i > mxCount - 1; --i) {
                FileList.RemoveAt(i);
            }
        }

        private void UpdateMax() {
            TrimList();
            UpdateMenu();
            SaveCurrent();
        }

        private void mnuCommand_Click(object sender, EventArgs e) {
            int index = (int)(sender as ToolStripMenuItem).Tag;
            // Indexes outside the current list are ignored.
            if (index >= 0 && index < FileList.Count) {
                // The path goes to the owner's callback, and the list order stays as it is.
                Callback(FileList[index], true);
                SaveCurrent();
            }
        }

        public int ListCount => FileList is null ? 0 : FileList.Count;
    }
}
