/*
 * Indexes the images in one download folder and keeps a record of their pixel-data digests so
 * duplicate downloads can be found, and manages a per-user registry key plus a script file that
 * hook a browser context-menu entry. Each index run is a background task: it waits its turn in
 * initIdx, loads the saved index file, then hashes any remaining files and hands each result to
 * the UI thread through Disp. The three collections ordinalFiles, digestFiles and sortedFiles hold
 * the same entries keyed three ways. Background code changes them only while holding the lock on
 * shutdown, and navigation tasks take that same lock before invoking onto the UI thread. Closing
 * first ends the watcher and raises the shutdown flag, which every running task checks between
 * steps.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Diagnostics;

namespace DUIapp
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Key under HKEY_CURRENT_USER that holds the context-menu entry and this program's
        /// settings. Whether it exists is treated as whether the extension is enabled.
        /// </summary>
        const string DUIsubkey = @"Software\Microsoft\Internet Explorer\MenuExt\Download Unique Image";
        /// <summary>
        /// Named values stored under DUIsubkey as strings copied from the text boxes.
        /// </summary>
        const string minWidthValue = "Min Width";
        const string minHeightValue = "Min Height";
        const string downloadFolderValue = "Download Folder";

        /// <summary>
        /// The script runs inside the browser page when the context entry is chosen: it stores the
        /// clicked image's src in a cookie that expires one minute later, with path=/. The cookie
        /// name comes from imageCookieName, which the watcher reads too, so both sides change with it.
        /// </summary>
        const string JSblob =
                "<script language=\"JavaScript\">\n" +
                " var img = external.menuArguments.event.srcElement;\n" +
                " //clipboardData.setData(\"Text\",img.src);\n" +
                " var dt = new Date();\n" +
                " dt.setMinutes(dt.getMinutes() + 1);\n" +
                " var val = img.src + \"; expires=\" + dt.toUTCString() + \"; path=/\";\n" +
                " document.cookie=\"" + imageCookieName + "=" + "\" + val;\n" +
                "</script>\n";

        /// <summary>
        /// Cookie name shared by JSblob and the cookie watcher, so a change here reaches both
        /// sides.
        /// </summary>
        internal const string imageCookieName = "zjqxkImageUri";
        /// <summary>
        /// Index file written into each download folder by saveIndex and read back by
        /// IndexInitializer.
        /// </summary>
        internal const string indexFileName = "zjqxkImgIdx.bin";

        /// <summary>
        /// Gates registry writes from the size boxes. It stays false while the constructor and
        /// InitializeComponent set their text, so those TextChanged events write nothing back.
        /// </summary>
        static bool numbersToReg = false;
        /// <summary>
        /// Next ordinal to hand out. Ordinals are never reused after a removal, so the ordinal keys
        /// can have gaps that navigation must step over.
        /// </summary>
        static int idx = 0;
        /// <summary>
        /// Ordinal to file name, giving the display order that the track bar and the arrow buttons
        /// walk through.
        /// </summary>
        static SortedList<int, string> ordinalFiles = new SortedList<int, string>();
        /// <summary>
        /// Pixel digest to file name. The 16-byte comparer makes array contents the key rather than
        /// array identity, which matches the MD5 digest size.
        /// </summary>
        internal static Dictionary<byte[], string> digestFiles
                             = new Dictionary<byte[], string>(new MyComparer.Comparer16Bytes());
        /// <summary>
        /// Lower-cased file name to (ordinal, digest), so lookups ignore case and a removal can
        /// find the entries in the other two maps.
        /// </summary>
        internal static SortedList<string, Tuple<int, byte[]>> sortedFiles
                             = new SortedList<string, Tuple<int, byte[]>>();
        /// <summary>
        /// Ids of index tasks in start order. The head is the one allowed to run, and a head that
        /// sees others queued behind it gives way.
        /// </summary>
        internal static Queue<int?> initIdx = new Queue<int?>();
        /// <summary>
        /// Per-folder flag set when the in-memory index changes and cleared once saveIfDirty has
        /// written it. It doubles as its own lock object.
        /// </summary>
        internal static Dictionary<string, bool> dirtyFlag = new Dictionary<string, bool>();
        /// <summary>
        /// Starts signalled. The pause button resets it, which blocks the index loops at their next
        /// WaitOne.
        /// </summary>
        static ManualResetEvent pauseGo = new ManualResetEvent(true);
        /// <summary>
        /// Set once the form starts closing. It is also the lock that guards the collections and
        /// initIdx.
        /// </summary>
        internal static BoolObj shutdown = new BoolObj(false);
        internal static BoolObj newImgFolder = new BoolObj(true);
        /// <summary>
        /// Dispatcher of the UI thread, captured in the constructor so background tasks can Invoke
        /// form methods there.
        /// </summary>
        internal static System.Windows.Threading.Dispatcher Disp;
        static ImgQConsumer imgAdder = new ImgQConsumer();
        internal static CookieWatcher watcher = new CookieWatcher();

        static Stopwatch stopwatch = new Stopwatch();

        delegate void ActivateButtonsDelegate();
        internal delegate void AddFileDelegate(string folder, string fn, byte[] hash, int width, int height);
        internal delegate bool FileIsIndexedDelegate(string fi);
        internal delegate void FormCloseDelegate();
        internal delegate string GetDLFolderDelegate();
        internal delegate void ReTitleDelegate(string str);
        internal delegate void RemoveFileDelegate(string folder, string fi);
        internal delegate void UpdateIndexedCountDelegate(int count);
        internal delegate void UpdateKnownCountDelegate();
        delegate void UpdateTrackBarRangeDelegate();

        /// <summary>
        /// Every status message is prefixed with "DUI: " in the window title.
        /// </summary>
        internal void ReTitle(string str) { Text = "DUI: " + str; }
        private void UpdateKnownCount() { label7.Text = ordinalFiles.Count.ToString() + " Known Files"; }
        private void UpdateIndexedCount(int count) { label7.Text = count.ToString() + " Indexed Files"; }
        internal string GetDLFolder() { return textBox1.Text; }

        private void UpdateTrackBarRange()
        {
            // Spans from the lowest to the highest ordinal still present. Nothing changes when the
            // list is empty, so the old range stays.
            if (ordinalFiles.Count > 0) { trackBar1.SetRange(ordinalFiles.Keys[0], ordinalFiles.Keys[ordinalFiles.Count - 1]); }
        }

        /// <summary>
        /// Shows the first entry and moves the track bar onto it. It needs at least one entry,
        /// because Keys[0] throws on an empty list.
        /// </summary>
        private void ActivateButtons()
        {
            var ord = ordinalFiles.Keys[0];
            textBox2.Text = ordinalFiles[ord];
            trackBar1.Value = ord;
            UpdateTrackBarRange();
        }

        /// <summary>
        /// Runs on the UI thread via Disp.Invoke. An image under either minimum is only reported in
        /// the title and is not indexed. For example, with minimums 240×180, a 200×300 image is
        /// rejected on width.
        /// </summary>
        internal void AddFile(string folder, string fn, byte[] hash, int width, int height)
        {
            int wMin = GetMinWidth();
            int hMin = GetMinHeight();
            if (width < wMin || height < hMin)
            {
                ReTitle("Too small: " + fn);
                return;
            }
            // Marks the folder so the next saveIfDirty writes its index file.
            lock (dirtyFlag) { dirtyFlag[folder] = true; }
            ordinalFiles[idx] = fn;
            digestFiles[hash] = fn;
            // The post-increment gives this file the current ordinal and moves idx past it,
            // keeping all three maps in step.
            sortedFiles[fn.ToLower()] = new Tuple<int, byte[]>(idx++, hash);
            UpdateIndexedCount(ordinalFiles.Count);
            UpdateTrackBarRange();
        }

        /// <summary>
        /// Precondition: the name must be indexed, since the sortedFiles lookup throws otherwise.
        /// Callers can check FileIsIndexed first.
        /// </summary>
        internal void RemoveFile(string folder, string fi)
        {
            lock (dirtyFlag) { dirtyFlag[folder] = true; }
            Tuple<int, byte[]> pair = sortedFiles[fi.ToLower()];
            int ordinal = pair.Item1;
            ordinalFiles.Remove(pair.Item1);
            digestFiles.Remove(pair.Item2);
            sortedFiles.Remove(fi.ToLower());
            UpdateIndexedCount(ordinalFiles.Count);
            UpdateTrackBarRange();
            // If the removed file is the one on display, a neighbour is chosen: first the nearest
            // lower ordinal, then upward. With ordinals {0,1,3}, removing 3 steps down to 2 and
            // then stops at 1.
            if (fi.ToLower() == textBox2.Text.ToLower())
            {
                while (!ordinalFiles.ContainsKey(ordinal) && ordinal > trackBar1.Minimum)
                {
                    ordinal -= 1;
                }
                while (!ordinalFiles.ContainsKey(ordinal) && ordinal < trackBar1.Maximum)
                {
                    ordinal += 1;
                }
                if (ordinalFiles.Count > 0) { textBox2.Text = ordinalFiles[ordinal]; }
                else { textBox2.Text = ""; }
            }
        }

        /// <summary>
        /// Comparison is case-insensitive because sortedFiles keys are lower-cased.
        /// </summary>
        internal bool FileIsIndexed(string fi) { return sortedFiles.ContainsKey(fi.ToLower()); }
        internal void FormClose() { Close(); }

        /// <summary>
        /// Shows a message and throws if the user's Pictures folder is missing, so callers never
        /// get a path that does not exist.
        /// </summary>
        public string MyPictures
        {
            get
            {
                string s = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                if (!Directory.Exists(s))
                {
                    MessageBox.Show("Expected directory doesn't exist: " + s, this.GetType().Namespace);
                    throw new ApplicationException("Expected directory doesn't exist: " + s);
                }
                return s;
            }
        }

        /// <summary>
        /// Path of the script file placed in the user's documents folder. It throws like MyPictures
        /// if that folder is missing.
        /// </summary>
        public string JSsite
        {
            get {
                string s = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (!Directory.Exists(s))
                {
                    MessageBox.Show("Expected directory doesn't exist: " + s, this.GetType().Namespace);
                    throw new ApplicationException("Expected directory doesn't exist: " + s);
                }
                return Path.Combine(s, "TwineBakery.html");
            }
        }

        /// <summary>
        /// Enables the extension: writes JSblob as UTF-16 to JSsite, then creates the registry key.
        /// Its default value points at the script as a file URL, and the current size minimums and
        /// folderPath are stored with it.
        /// </summary>
        private void CreateJSandExt(string folderPath)
        {
            // File errors here are not caught and reach the caller. Only the registry part below
            // is guarded.
            FileStream fs = File.Create(JSsite);
            byte[] bytes = Encoding.Unicode.GetBytes(JSblob);
            fs.Write(bytes, 0, bytes.Length);
            fs.Close();

            try
            {
                RegistryKey rk = Registry.CurrentUser.CreateSubKey(DUIsubkey);
                if (rk == null) { throw new NullReferenceException(); }
                rk.SetValue(null, "file:///" + JSsite);
                rk.SetValue("Contexts", 0x2);
                rk.SetValue(minWidthValue, numericTextBox1.Text);
                rk.SetValue(minHeightValue, numericTextBox2.Text);
                rk.SetValue(downloadFolderValue, folderPath);
                rk.Close();
            }
            catch (Exception ex) { ReTitle(ex.GetType().ToString() + " exception using Registry"); }
        }

        /// <summary>
        /// Returns null when the key is absent, which callers read as the extension being disabled.
        /// </summary>
        private RegistryKey GetRegistryKey(bool writable)
        {
            return Registry.CurrentUser.OpenSubKey(DUIsubkey, writable);
        }

        /// <summary>
        /// Does nothing while the extension is disabled, so size edits made then are not stored.
        /// </summary>
        private void UpdateRegistryMinImageValues()
        {
            RegistryKey rk = GetRegistryKey(true);
            if (rk != null)
            {
                rk.SetValue(minWidthValue, numericTextBox1.Text);
                rk.SetValue(minHeightValue, numericTextBox2.Text);
                rk.Close();
            }
        }

        private void UpdateDownloadFolderValue()
        {
            RegistryKey rk = GetRegistryKey(true);
            if (rk != null)
            {
                rk.SetValue(downloadFolderValue, textBox1.Text);
                rk.Close();
            }
        }

        /// <summary>
        /// Picks a WPF decoder from the file extension alone, ignoring case. It returns false with
        /// a null decoder for any other extension, and callers skip such files. The decoder reads
        /// from fs, so the stream must stay open until frames are used.
        /// </summary>
        private bool decodableImg(FileStream fs, string fi, out BitmapDecoder bd)
        {
            string ext = Path.GetExtension(fi).ToLower();
            if (ext == ".jpg")
            {
                bd = new JpegBitmapDecoder(fs, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
            }
            else if (ext == ".png")
            {
                bd = new PngBitmapDecoder(fs, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
            }
            else if (ext == ".gif")
            {
                bd = new GifBitmapDecoder(fs, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
            }
            else if (ext == ".bmp")
            {
                bd = new BmpBitmapDecoder(fs, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
            }
            else if (ext == ".tif" || ext == ".tiff")
            {
                bd = new TiffBitmapDecoder(fs, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
            }
            else if (ext == ".jpeg")
            {
                bd = new JpegBitmapDecoder(fs, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
            }
            else
            {
                bd = null;
                return false;
            }
            return true;
        }

        private int GetMinWidth()
        {
            // An empty box yields 100000, which in practice rejects every image on that side.
            if (numericTextBox1.Text != null && numericTextBox1.Text.Length > 0) { return Convert.ToInt32(numericTextBox1.Text); }
            return 100000;
        }

        private int GetMinHeight()
        {
            if (numericTextBox2.Text != null && numericTextBox2.Text.Length > 0) { return Convert.ToInt32(numericTextBox2.Text); }
            return 100000;
        }

        /// <summary>
        /// Hashes raw pixels rather than file bytes, so the same image saved with different
        /// metadata or compression settings still matches. Rows are rounded up to whole bytes: a
        /// 3-pixel-wide 24-bit frame gives (72+7)/8 = 9 bytes per row, and 2 rows give 18 bytes.
        /// </summary>
        private byte[] PixelDataDigest(BitmapFrame bf)
        {
            int stride = (bf.PixelWidth * bf.Format.BitsPerPixel + 7) / 8;
            byte[] data = new byte[stride * bf.PixelHeight];
            bf.CopyPixels(data, stride, 0);
            return MD5.Create().ComputeHash(data);
        }

        /// <summary>
        /// File layout: an Int32 count, then for each entry the 16 digest bytes and a
        /// length-prefixed name string. It writes every entry in digestFiles, and FileMode.Create
        /// replaces any older file.
        /// </summary>
        internal static void saveIndex(string folder)
        {
            if (Directory.Exists(folder))
            {
                using (FileStream fs = new FileStream(Path.Combine(folder, indexFileName), FileMode.Create, FileAccess.Write))
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (BinaryWriter bw = new BinaryWriter(ms))
                        {
                            bw.Write(digestFiles.Count);
                            foreach (var digest in digestFiles.Keys)
                            {
                                bw.Write(digest);
                                bw.Write(digestFiles[digest]);
                            }
                            ms.Seek(0, SeekOrigin.Begin);
                            // The whole index is built in memory first and written in a single
                            // call.
                            fs.Write(ms.ToArray(), 0, (int)ms.Length);
                            fs.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the scan should stop, either because the form is closing or because a
        /// newer index task is queued behind this one. Otherwise it returns true. ifc counts the
        /// files indexed so far.
        /// </summary>
        private bool AddIfImageContinue(string dlFolder, string f, ref int ifc)
        {
            using (FileStream fs = File.OpenRead(Path.Combine(dlFolder, f)))
            {
                BitmapDecoder bd;
                if (decodableImg(fs, f, out bd))
                {
                    lock (shutdown)
                    {
                        // Checked before hashing, which is the slow step, and again afterwards, so
                        // a stop request is seen without waiting through more work.
                        if (shutdown.Bool || (initIdx.Count > 1 && initIdx.Peek() == Task.CurrentId)) { return false; }
                    }
                    BitmapFrame bf = bd.Frames[0];
                    byte[] pixelDigest = PixelDataDigest(bf);
                    lock (shutdown)
                    {
                        if (shutdown.Bool || (initIdx.Count > 1 && initIdx.Peek() == Task.CurrentId)) { return false; }
                        // A file whose pixels match an indexed one is not added. The user decides
                        // whether to delete it, and the stream is closed first because the file is
                        // still open here.
                        if (digestFiles.ContainsKey(pixelDigest))
                        {
                            DialogResult dlgResult = MessageBox.Show("Delete " + f + "?", "Duplicate image in file",
                                                                     MessageBoxButtons.YesNo);
                            if (dlgResult == DialogResult.Yes)
                            {
                                fs.Close();
                                File.Delete(Path.Combine(dlFolder, f));
                            }
                            if (shutdown.Bool || (initIdx.Count > 1 && initIdx.Peek() == Task.CurrentId)) { return false; }
                            return true;
                        }
                        // AddFile runs on the UI thread. It can still reject the image on size,
                        // yet ifc is counted either way.
                        Disp.Invoke(new AddFileDelegate(AddFile), dlFolder, f, pixelDigest, bf.PixelWidth, bf.PixelHeight);
                        ++ifc;
                    }
                }
                lock (shutdown)
                {
                    if (shutdown.Bool || (initIdx.Count > 1 && initIdx.Peek() == Task.CurrentId)) { return false; }
                    return true;
                }
            }
        }

        /// <summary>
        /// Writes only when the folder is flagged dirty, and always leaves the flag false, creating
        /// it if absent.
        /// </summary>
        private void saveIfDirty(string iFolder)
        {
            lock (dirtyFlag)
            {
                if (dirtyFlag.ContainsKey(iFolder) && dirtyFlag[iFolder]) { saveIndex(iFolder); }
                dirtyFlag[iFolder] = false;
            }
        }

        /// <summary>
        /// One index run for dlFolder, started as a task. Runs queue by task id and only the head
        /// proceeds. If Restart is clicked twice, giving [A, B], A sees a second entry behind it at
        /// the head, dequeues and returns, and B then runs.
        /// </summary>
        private void IndexInitializer(string dlFolder)
        {
            // Task.CurrentId is the id compared against initIdx, so this method must run inside a
            // task.
            lock (shutdown) { initIdx.Enqueue(Task.CurrentId); }
            while (true)
            {
                lock (shutdown)
                {
                    // Polls every 2 ms until this task reaches the head of the queue or shutdown
                    // is set.
                    if (shutdown.Bool || (initIdx.Peek() == Task.CurrentId))
                    {
                        lock (dirtyFlag)
                        {
                            // A previous run or a download may have left an index unsaved, so each
                            // changed one is written before the collections are cleared.
                            foreach (string folder in new List<string>(dirtyFlag.Keys)) { saveIfDirty(folder); }
                            // The folder about to be indexed starts clean, since the collections
                            // are rebuilt from its own index file.
                            dirtyFlag[dlFolder] = false;
                            break;
                        }
                    }
                }
                Thread.Sleep(2);
            }
            lock (shutdown)
            {
                // A newer run already queued makes this one give way before it clears anything.
                if (shutdown.Bool || (initIdx.Count > 1 && initIdx.Peek() == Task.CurrentId))
                {
                    initIdx.Dequeue();
                    saveIfDirty(dlFolder);
                    return;
                }
                // Ordinals restart from 0 because every collection is rebuilt from scratch.
                idx = 0;  ordinalFiles.Clear();  digestFiles.Clear();  sortedFiles.Clear();
            }
            string index = Path.Combine(dlFolder, indexFileName);
            MemoryStream ms = new MemoryStream();
            if (File.Exists(index))
            {
                try
                {
                    byte[] bytes = File.ReadAllBytes(index);
                    ms.Write(bytes, 0, bytes.Length);
                    ms.Seek(0, SeekOrigin.Begin);
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        int digests = br.ReadInt32();
                        // Reads exactly the stored count of entries. A truncated file throws and
                        // ends in the catch below.
                        for (int i = 0; i != digests; ++i)
                        {
                            pauseGo.WaitOne();
                            byte[] digest = br.ReadBytes(16);
                            string f = br.ReadString();
                            // Entries for files that no longer exist are dropped. They are left
                            // out of the next save because the in-memory maps are what gets
                            // written.
                            if (File.Exists(Path.Combine(dlFolder, f)))
                            {
                                lock (shutdown)
                                {
                                    if (shutdown.Bool || (initIdx.Count > 1 && initIdx.Peek() == Task.CurrentId)) { initIdx.Dequeue(); saveIfDirty(dlFolder); return; }
                                    // A name already loaded keeps its first digest and ordinal.
                                    if (!sortedFiles.ContainsKey(f.ToLower())) {
                                        ordinalFiles[idx] = f;
                                        digestFiles[digest] = f;
                                        sortedFiles[f.ToLower()] = new Tuple<int, byte[]>(idx++, digest);
                                        Disp.Invoke(new UpdateKnownCountDelegate(UpdateKnownCount));
                                    }
                                    // The first loaded entry also fills the display. Later ones
                                    // only widen the track bar.
                                    if (ordinalFiles.Count == 1) { Disp.Invoke(new ActivateButtonsDelegate(ActivateButtons)); }
                                    else { Disp.Invoke(new UpdateTrackBarRangeDelegate(UpdateTrackBarRange)); }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On a read error the run stops and leaves its queue slot, so a later Restart
                    // can proceed once the file has been deleted.
                    MessageBox.Show("Delete " + index + " and Restart Index Update", "Read index ERROR " + ex.GetType().ToString());
                    lock (shutdown) { initIdx.Dequeue(); }
                    return;
                }
            }
            int ifc = 0;
            DirectoryInfo di = new DirectoryInfo(dlFolder);
            // Only the folder's top level is scanned, not subfolders.
            IEnumerable<FileInfo> fiEnum = di.EnumerateFiles("*", SearchOption.TopDirectoryOnly);
            foreach (FileInfo fi in fiEnum)
            {
                pauseGo.WaitOne();
                lock (shutdown)
                {
                    if (shutdown.Bool || (initIdx.Count > 1 && initIdx.Peek() == Task.CurrentId)) { initIdx.Dequeue(); saveIfDirty(dlFolder); return; }
                    // Files already known from the index file are counted without being decoded or
                    // hashed again.
                    if (sortedFiles.ContainsKey(fi.Name.ToLower()))
                    {
                        Disp.Invoke(new UpdateIndexedCountDelegate(UpdateIndexedCount), ++ifc);
                        continue;
                    }
                }
                // A corrupt, truncated or locked file is passed over like a file that is not an image.
                try { if (!AddIfImageContinue(dlFolder, fi.Name, ref ifc)) { saveIfDirty(dlFolder); break; } }
                catch (Exception) { }
                lock (shutdown)
                {
                    // Fills the display as soon as the first image is indexed if nothing is shown
                    // yet.
                    if (ordinalFiles.Count == 1 && textBox2.Text.Length == 0) { Disp.Invoke(new ActivateButtonsDelegate(ActivateButtons)); }
                }
            }
            // Runs whether the loop ended or was broken off. It frees the queue slot and saves any
            // changes made during this run.
            lock (shutdown)
            {
                if (!shutdown.Bool)
                {
                    Disp.Invoke(new UpdateIndexedCountDelegate(UpdateIndexedCount), ordinalFiles.Count);
                    Disp.Invoke(new ReTitleDelegate(ReTitle), "update index completed");
                }
                initIdx.Dequeue();
                saveIfDirty(dlFolder);
            }
        }

        /// <summary>
        /// Loads saved settings from the registry, falling back to the Pictures folder when the
        /// stored folder is missing. If the key is absent it enables the extension first. Then it
        /// starts the first index run and the two helpers.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            // Must run on the UI thread, which the form constructor does, so Disp targets that
            // thread.
            Disp = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            RegistryKey rk = GetRegistryKey(true);
            if (rk != null)
            {
                numericTextBox1.Text = (string)rk.GetValue(minWidthValue);
                numericTextBox2.Text = (string)rk.GetValue(minHeightValue);
                textBox1.Text = (string)rk.GetValue(downloadFolderValue);
                if (!Directory.Exists(textBox1.Text)) {
                    textBox1.Text = MyPictures;
                    rk.SetValue(downloadFolderValue, MyPictures);
                }
                rk.Close();
            }
            else {
                textBox1.Text = MyPictures;
                CreateJSandExt(textBox1.Text);
            }
            numbersToReg = true;
            label2.Text = "Extension Enabled";  label2.BackColor = System.Drawing.Color.FromArgb(-1719664769);
            trackBar1.SetRange(0, 0);  textBox2.Text = "";
            ReTitle("Checking folder");
            // The folder is read now, on the UI thread, before the task starts.
            Task.Factory.StartNew(() => IndexInitializer(GetDLFolder()));
            imgAdder.Start(this);
            watcher.Start();
        }

        private void buttonChoose_Click(object sender, EventArgs e)
        {
            // Choosing the folder already in use does nothing, so no new index run starts.
            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK && textBox1.Text != folderBrowserDialog1.SelectedPath)
            {
                textBox1.Text = folderBrowserDialog1.SelectedPath;
                RegistryKey rk = GetRegistryKey(false);
                // If the extension was disabled, choosing a folder enables it again.
                if (rk == null) { CreateJSandExt(textBox1.Text); }
                else { rk.Close(); UpdateDownloadFolderValue(); }
                numbersToReg = true;
                lock (newImgFolder) { newImgFolder.Bool = true; }
                buttonRestart_Click(sender, e);
            }
        }

        /// <summary>
        /// Starts a new index run. Any run already going sees this one queued behind it and stops
        /// at its next check.
        /// </summary>
        private void buttonRestart_Click(object sender, EventArgs e)
        {
            buttonRestart.Enabled = false;
            ReTitle("Checking folder");
            Task.Factory.StartNew(() => IndexInitializer(GetDLFolder()));
            // The display is cleared right away and is refilled by the new run.
            trackBar1.SetRange(0, 0);  textBox2.Text = "";
            buttonRestart.Enabled = true;
        }

        private void numericTextBox1_TextChanged(object sender, EventArgs e)
        {
            if (numbersToReg) { UpdateRegistryMinImageValues(); }
        }

        private void numericTextBox2_TextChanged(object sender, EventArgs e)
        {
            if (numbersToReg) { UpdateRegistryMinImageValues(); }
        }

        /// <summary>
        /// Turning the key off also stops size edits from being written to the registry. The false
        /// argument means a missing key is not an error, and a failed delete of the script is
        /// ignored.
        /// </summary>
        private void buttonDisable_Click(object sender, EventArgs e)
        {
            numbersToReg = false;
            label2.Text = "Extension Disabled";  label2.BackColor = System.Drawing.Color.FromArgb(-855670913);
            Registry.CurrentUser.DeleteSubKeyTree(DUIsubkey, false);
            try { File.Delete(JSsite); }
            catch (Exception) { }
        }

        /// <summary>
        /// Re-enables by recreating the key when absent, or reloads the stored settings when it
        /// exists, falling back to Pictures if the saved folder is gone.
        /// </summary>
        private void buttonEnable_Click(object sender, EventArgs e)
        {
            RegistryKey rk = GetRegistryKey(false);
            if (rk == null)
            {
                CreateJSandExt(textBox1.Text);
            }
            else
            {
                numericTextBox1.Text = (string)rk.GetValue(minWidthValue);
                numericTextBox2.Text = (string)rk.GetValue(minHeightValue);
                textBox1.Text = (string)rk.GetValue(downloadFolderValue);
                if (!Directory.Exists(textBox1.Text))
                {
                    textBox1.Text = MyPictures;
                    rk.SetValue(downloadFolderValue, MyPictures);
                }
                rk.Close();
            }
            numbersToReg = true;
            label2.Text = "Extension Enabled";  label2.BackColor = System.Drawing.Color.FromArgb(-1719664769);
        }

        /// <summary>
        /// Snaps a track bar position that falls on a gap to the nearest existing ordinal,
        /// preferring lower ones. With ordinals {2,7}, position 5 goes to 2.
        /// </summary>
        private void TrackBarScroll()
        {
            if (ordinalFiles.Count > 0)
            {
                while (!ordinalFiles.ContainsKey(trackBar1.Value) && trackBar1.Value > trackBar1.Minimum) { --trackBar1.Value; }
                while (!ordinalFiles.ContainsKey(trackBar1.Value) && trackBar1.Value < trackBar1.Maximum) { trackBar1.Value += 1; }
                textBox2.Text = ordinalFiles[trackBar1.Value];
            }
            else { textBox2.Text = ""; }
        }

        /// <summary>
        /// Taking the lock on shutdown holds the index task off the collections while the UI method
        /// reads them.
        /// </summary>
        private void TrackBarScrollTask()
        {
            lock (shutdown) { Disp.Invoke(new TrackBarScrollDelegate(TrackBarScroll)); }
        }

        delegate void TrackBarScrollDelegate();
        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            // Runs off the UI thread so that waiting for the lock does not block message handling.
            Task.Factory.StartNew(() => TrackBarScrollTask());
        }

        private void FirstClick()
        {
            if (ordinalFiles.Count > 0)
            {
                var ord = ordinalFiles.Keys[0];
                textBox2.Text = ordinalFiles[ord];
                trackBar1.Value = ord;
            }
        }
        private void FirstClickTask() { lock (shutdown) { Disp.Invoke(new FirstClickDelegate(FirstClick)); } }
        delegate void FirstClickDelegate();

        private void buttonFirst_Click(object sender, EventArgs e)
        {
            Task.Factory.StartNew(() => FirstClickTask());
        }

        private void PrevClick()
        {
            // Needs at least two entries. It steps down past gaps until it finds an entry or hits
            // the minimum. From 4 with ordinals {1,4}, it tries 3, then 2, then stops at 1.
            if (ordinalFiles.Count > 1)
            {
                do
                {
                    if (trackBar1.Value <= trackBar1.Minimum) { break; }
                } while (!ordinalFiles.ContainsKey(--trackBar1.Value));
                // Stepping down to the minimum without finding an entry leaves the shown file
                // unchanged.
                if (!ordinalFiles.ContainsKey(trackBar1.Value)) { return; }
                textBox2.Text = ordinalFiles[trackBar1.Value];
            }
        }

        private void PrevClickTask()
        {
            lock (shutdown) { Disp.Invoke(new PrevClickDelegate(PrevClick)); }
        }
        delegate void PrevClickDelegate();
        private void buttonPrev_Click(object sender, EventArgs e)
        {
            Task.Factory.StartNew(() => PrevClickTask());
        }

        private void NextClick()
        {
            // The same walk as PrevClick, stepping up toward the maximum instead.
            if (ordinalFiles.Count > 1)
            {
                do
                {
                    if (trackBar1.Value >= trackBar1.Maximum) { break; }
                } while (!ordinalFiles.ContainsKey(++trackBar1.Value));
                if (!ordinalFiles.ContainsKey(trackBar1.Value)) { return; }
                textBox2.Text = ordinalFiles[trackBar1.Value];
            }
        }
        private void NextClickTask()
        {
            lock (shutdown) { Disp.Invoke(new NextClickDelegate(NextClick)); }
        }
        delegate void NextClickDelegate();
        private void buttonNext_Click(object sender, EventArgs e)
        {
            Task.Factory.StartNew(() => NextClickTask());
        }

        private void LastClick()
        {
            if (ordinalFiles.Count > 0)
            {
                var ord = ordinalFiles.Keys[ordinalFiles.Count - 1];
                textBox2.Text = ordinalFiles[ord];
                trackBar1.Value = ord;
            }
        }
        private void LastClickTask() { lock (shutdown) { Disp.Invoke(new LastClickDelegate(LastClick)); } }
        delegate void LastClickDelegate();
        private void buttonLast_Click(object sender, EventArgs e)
        {
            Task.Factory.StartNew(() => LastClickTask());
        }

        private void buttonPause_Click(object sender, EventArgs e)
        {
            const string pauseText = "Pause Index Update";
            // The button caption itself holds the paused state, and the event follows it.
            if (buttonPause.Text == pauseText) { buttonPause.Text = "Resume Index Update";  pauseGo.Reset(); }
            else { buttonPause.Text = pauseText;  pauseGo.Set(); }
        }

        /// <summary>
        /// Asks for confirmation when closing with the extension disabled. The first close that
        /// gets through ends the watcher and cancels itself, then sets shutdown. Later closes skip
        /// both the prompt and the cancel and go through.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            RegistryKey rk = GetRegistryKey(false);
            if (rk == null && !shutdown.Bool)
            {
                DialogResult result = MessageBox.Show("Exit without Enabled Extension?", "Extension Disabled", MessageBoxButtons.OKCancel);
                if (result == DialogResult.Cancel)
                {
                    e.Cancel = true;
                    base.OnFormClosing(e);
                    return;
                }
            }
            else if (rk != null) { rk.Close(); }
            if (!shutdown.Bool) { watcher.EndWatcher(); e.Cancel = true;  base.OnFormClosing(e); }
            shutdown.Bool = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
