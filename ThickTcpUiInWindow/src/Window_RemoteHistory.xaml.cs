using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Net;
using System.Collections.ObjectModel;

namespace ThickTcpUiInWindow
{
    /// <summary>
    /// Interaction logic for Window_RemoteHistory.xaml
    /// </summary>
    public partial class Window_RemoteHistory : Window,INotifyPropertyChanged
    {
        /// <summary>
        /// One row in the result list, bound to listBox1. FilePath holds the search path with a
        /// leading backslash. The sizes are filled in from the download callbacks.
        /// </summary>
        private class FileProgress:INotifyPropertyChanged
        {
            private string filepath;
            public string FilePath
            {
                get
                {
                    return filepath;
                }
                set
                {
                    if (filepath != value)
                    {
                        filepath = value;
                        NotifyPropertyChanged("FilePath");
                    }
                }
            }
            private int downloadsize = 0;
            public int DownloadSize
            {
                get
                {
                    return downloadsize;
                }
                set
                {
                    if (downloadsize != value)
                    {
                        downloadsize = value;
                        NotifyPropertyChanged("DownloadSize");
                    }
                }
            }

            /// <summary>
            /// Stays -1 until a download report gives the file's size.
            /// </summary>
            private int size = -1;
            public int Size
            {
                get
                {
                    return size;
                }
                set
                {
                    if (size != value)
                    {
                        size = value;
                        NotifyPropertyChanged("Size");
                    }
                }
            }
            protected void NotifyPropertyChanged(String propertyName)
            {
                if (null != PropertyChanged)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }


        private partial class ReadService:INotifyPropertyChanged
        {
            /// <summary>
            /// ReadService tracks one download run. This timer polls ReadState, so the stop handler
            /// runs on a later tick on the dispatcher thread, not inside the download callback.
            /// </summary>
            private System.Windows.Threading.DispatcherTimer mReadTimer;
            /// <summary>
            /// Percentage of files no longer in the READING state, from 0 to 100.
            /// </summary>
            private double progress = 0;
            public List<FileRead> ReadPaths = new List<FileRead>();
            /// <summary>
            /// IDLE until Start, then READY while files are pending. It becomes OK when every file
            /// is OK, or ERR when all files have finished and at least one failed.
            /// </summary>
            public READSTATE ReadState = READSTATE.IDLE;

            public enum FILEREAD_STATE
            {
                OK,
                READING,
                ERR
            }
            public enum READSTATE
            {
                IDLE,
                READY,
                OK,
                ERR
            }

            public class FileRead
            {
                public string Path;
                public int DownloadSize=0;
                public int Size = -1;
                public FILEREAD_STATE State = FILEREAD_STATE.READING;
            }

            public delegate void StopHandler(ReadService sender);
            /// <summary>
            /// Stop sets this to null, so a run that was stopped never calls its handler.
            /// </summary>
            private StopHandler StopEvent = null;
            public ReadService()
            {
                mReadTimer = new System.Windows.Threading.DispatcherTimer();
                mReadTimer.Interval = TimeSpan.FromSeconds(0.5);
                mReadTimer.Tick += new EventHandler(timer_Tick);

                ReadState = READSTATE.IDLE;
            }

            /// <summary>
            /// Calling Start again replaces the previous paths and handler, resets Progress to 0
            /// and sets the state to READY before the timer starts.
            /// </summary>
            public void Start(List<string> paths,StopHandler stopfunc)
            {
                ReadPaths.Clear();
                foreach (string path in paths)
                {
                    ReadPaths.Add(new FileRead { Path = path });
                }
                Progress = 0;
                ReadState = READSTATE.READY;
                mReadTimer.Start();
                StopEvent = stopfunc;
            }

            public void Touch(string path, FILEREAD_STATE state,int downloadSize,int size)
            {
                // A path not in this run is ignored. This also means an empty run never reaches
                // the division below.
                FileRead fr = ReadPaths.Find((f) => f.Path == path);
                if (null == fr) return;
                // Sizes are stored only when the size is positive, so the short overload (size -1)
                // keeps the values reported earlier.
                if (size > 0)
                {
                    fr.DownloadSize = downloadSize;
                    fr.Size = size;
                }
                fr.State = state;
                // Progress updates within a file do not change Progress or ReadState.
                if (state == FILEREAD_STATE.READING) return;
                double finishedcount = ReadPaths.Count(f => f.State != FILEREAD_STATE.READING);
                // finishedcount is a double, so the division is not an integer one. For example, 3
                // of 4 files finished gives 75; if the fourth then ends as ERR while the others
                // are OK, ReadState becomes ERR.
                Progress = 100 * finishedcount / ReadPaths.Count();
                if(finishedcount == ReadPaths.Count())
                {
                    if (ReadPaths.All(f => f.State == FILEREAD_STATE.OK))
                        ReadState = READSTATE.OK;
                    else
                        ReadState = READSTATE.ERR;
                }
            }
            public void Touch(string path, FILEREAD_STATE state)
            {
                Touch(path, state, 0, -1);
            }

            private void timer_Tick(object sender, EventArgs e)
            {
                switch (ReadState)
                {
                    // A tick while IDLE stops the timer and drops the handler.
                    case READSTATE.IDLE:
                        Stop();
                        break;
                    case READSTATE.READY:
                        break;
                    case READSTATE.OK:
                    case READSTATE.ERR:
                        // The timer stops before the handler runs, so each completed run calls its
                        // handler once.
                        mReadTimer.Stop();
                        if (null != StopEvent) StopEvent(this);
                        break;
                }
            }

            /// <summary>
            /// Stop leaves ReadState unchanged.
            /// </summary>
            public void Stop()
            {
                mReadTimer.Stop();
                StopEvent = null;
            }

            protected void NotifyPropertyChanged(String propertyName)
            {
                if (null != PropertyChanged)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            public event PropertyChangedEventHandler PropertyChanged;
        }

        private DateTime begindate;
        public DateTime BeginDate
        {
            get { return begindate; }
            set
            {
                if (begindate != value)
                {
                    begindate = value;
                    NotifyPropertyChanged("BeginDate");
                }
            }
        }
        private DateTime enddate;
        public DateTime EndDate
        {
            get { return enddate; }
            set
            {
                if (enddate != value)
                {
                    enddate = value;
                    NotifyPropertyChanged("EndDate");
                }
            }
        }

        /// <summary>
        /// ProductNameFilter is sent with the search. ProductName is the name picked in comboBox1;
        /// it decides which files are listed and names the output file.
        /// </summary>
        private string productnamefilter;
        public string ProductNameFilter
        {
            get { return productnamefilter; }
            set
            {
                if (productnamefilter != value)
                {
                    productnamefilter = value;
                    NotifyPropertyChanged("ProductNameFilter");
                }
            }
        }

        private string productname;
        public string ProductName
        {
            get { return productname; }
            set
            {
                if (productname != value)
                {
                    productname = value;
                    NotifyPropertyChanged("ProductName");
                }
            }
        }


        /// <summary>
        /// Created anew for each read. It must implement IWindowHistoryReader, because Read calls
        /// it through that interface.
        /// </summary>
        private Type mWindowHistoryReaderType;
        private LANROTEC.Thick.RemoteHistory.RemoteHistorySerivceClient mRemoteHistoryService = null;
        /// <summary>
        /// mClient and mClientService stay null for a loopback server; button_read_Click and
        /// button_output_Click check mClient to choose between downloading and reading files
        /// directly.
        /// </summary>
        private OBJ_FileBus.Client_OBJProxy mClientService = null;
        private OBJ_FileBus.ClientAdv mClient = null;

        /// <summary>
        /// Raw paths from the last search; both the product names and the result rows are built
        /// from them.
        /// </summary>
        private List<string> FileList = new List<string>();
        private ObservableCollection<FileProgress> ResultList = new ObservableCollection<FileProgress>();
        private ObservableCollection<string> ProductNameList = new ObservableCollection<string>();
        /// <summary>
        /// Selected FilePath values for the current read or output. The download chain and its
        /// callbacks index into this list, and it is cleared at the start of each read or output.
        /// </summary>
        private List<string> download_paths = new List<string>();
        private ReadService mReadService = new ReadService();
        private string output_path = "";
        public Window_RemoteHistory()
        {
            InitializeComponent();
        }

        public void Init(IPEndPoint serverep, uint serverid,Type windowHistoryReaderType)
        {
            mRemoteHistoryService = new LANROTEC.Thick.RemoteHistory.RemoteHistorySerivceClient(serverid);
            mWindowHistoryReaderType = windowHistoryReaderType;
            FObjBase.FObjSys.Current.Connect_to_Another_OBJSys(serverep, new uint[] { mRemoteHistoryService.ID });

            if (!serverep.Address.Equals(IPAddress.Parse("127.0.0.1")))
            {
                // The client's directory name is derived from the server endpoint.
                mClient = new OBJ_FileBus.ClientAdv(Misc.StringConverter.IPEndPoint2DirectoryName(serverep));
                mClientService = new OBJ_FileBus.Client_OBJProxy(mClient.mClient);
                FObjBase.FObjSys.Current.Connect_to_Another_OBJSys(serverep, new uint[] { mClientService.ID });
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // At each load the search range defaults to the last 24 hours.
            BeginDate = DateTime.Now.AddDays(-1);
            EndDate = DateTime.Now;

            // Each part of the window binds to its own source: the service state, this window's
            // properties, and the read progress.
            stackpanel_state.DataContext = mRemoteHistoryService;
            grid_list.DataContext = this;
            progressBar1.DataContext = mReadService;
            comboBox1.ItemsSource = ProductNameList;
            listBox1.ItemsSource = ResultList;
        }

        void mReadService_StopEventForShow(ReadService sender)
        {
            // The reader opens only when every file downloaded OK. FilePath already starts with a
            // backslash, so it is appended to RootPath directly.
            if (sender.ReadState != ReadService.READSTATE.OK) return;
            IEnumerable<string> paths = sender.ReadPaths.Select((rp) => mClient.RootPath + rp.Path);
            Read(paths);
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // The run is stopped before the services are released, so no stop handler fires
            // afterwards. FreeComm receives this window, the same object passed to ReadFile.
            mReadService.Stop();
            if (null != mClient)
                mClient.FreeComm(this);
            if(null != mClientService)
                mClientService.Dispose();
            mRemoteHistoryService.Dispose();
        }

        private void button_rolldown_Click(object sender, RoutedEventArgs e)
        {
            mRemoteHistoryService.Flush();
        }

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void button_search_Click(object sender, RoutedEventArgs e)
        {
            mRemoteHistoryService.GetPaths(BeginDate, EndDate, ProductNameFilter,
                (List<string> filepaths, object state) =>
                {
                    // Runs when the search result arrives. It replaces FileList, then rebuilds the
                    // product names and the result list.
                    FileList = filepaths;
                    UpdateProductNameList();
                }
                , null);
        }

        /// <summary>
        /// Takes the product name from the part of each file name that starts with three digit
        /// pairs and ends in .csv. For "12_30_45_ABC.csv" (16 characters) the second pattern
        /// matches, so suffixlength is 9 and Substring(9, 3) gives "ABC". For "12_30_45.csv" (12
        /// characters) suffixlength stays 8 and the name is "". Duplicate names are added once.
        /// </summary>
        private void UpdateProductNameList()
        {
            ProductNameList.Clear();
            
            foreach (string filepath in FileList)
            {
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\d{2}_\d{2}_\d{2}.*\.csv");
                var m = regex.Match(filepath);

                string productname;
                System.Text.RegularExpressions.Regex regex2 = new System.Text.RegularExpressions.Regex(@"\d{2}_\d{2}_\d{2}_");
                int suffixlength = 8;
                if (regex2.IsMatch(m.Value)) suffixlength = 9;
                productname = m.Value.Substring(suffixlength, m.Value.Length - suffixlength-4);

                if (!ProductNameList.Contains(productname))
                    ProductNameList.Add(productname);
            }

            // The first name found becomes the selected product.
            if (ProductNameList.Count > 0)
            {
                ProductName = ProductNameList.First();
                comboBox1.SelectedItem = ProductName;
            }
            // Runs even when no names were found, so the list is cleared.
            UpdateResultList();
        }

        private void Read(IEnumerable<string> paths)
        {
            // A new reader window is opened modally for each call, with the paths and the current
            // ProductName.
            var rwindow = Activator.CreateInstance(mWindowHistoryReaderType) as IWindowHistoryReader;
            rwindow.ShowDialog(paths,ProductName);
        }

        private void button_read_Click(object sender, RoutedEventArgs e)
        {
            if (listBox1.SelectedItems.Count == 0) return;

            // Stopping first keeps a run still in progress from firing its handler. Paths are
            // collected in selection order.
            mReadService.Stop();
            download_paths.Clear();
            for(int i=0;i<listBox1.SelectedItems.Count;i++)
            {
                download_paths.Add((listBox1.SelectedItems[i] as FileProgress).FilePath);
            }
            if (null != mClient)
            {
                mReadService.Start(download_paths, mReadService_StopEventForShow);
                // Downloading starts at index 0; each file's final callback starts the next one.
                GetDownloadFile(0);
            }
            else
            {
                // Without a download client, files are read under the server's root path, joined
                // with each selected FilePath.
                mRemoteHistoryService.GetRootPath(
                    (string rootpath, object state) =>
                    {
                        IEnumerable<string> paths = download_paths.Select((s) => rootpath + "\\" + s);
                        Read(paths);
                    }, null);
            }
        }

        /// <summary>
        /// Reads one path through the client. The callback accepts either ReadInfoEventArgs or
        /// ReadEventArgs, both carrying the path and errno, and ignores anything else. NOERR and
        /// error both move on to the next file, so a failed file does not stop the chain. READING
        /// only updates the progress.
        /// </summary>
        private void GetDownloadFile(int index)
        {
            string path = download_paths[index];
            mClient.ReadFile(path,this,
                (object sender2, EventArgs e2) =>
                {
                    string realpath;
                    OBJ_FileBus.ERRNO realerrno;
                    
                    if ((e2 as OBJ_FileBus.Client.ReadInfoEventArgs) != null)
                    {
                        OBJ_FileBus.Client.ReadInfoEventArgs ee = (e2 as OBJ_FileBus.Client.ReadInfoEventArgs);
                        realpath = ee.mPath;
                        realerrno = ee.mErrno;
                    }
                    else if((e2 as OBJ_FileBus.Client.ReadEventArgs)!=null)
                    {
                        OBJ_FileBus.Client.ReadEventArgs ee = (e2 as OBJ_FileBus.Client.ReadEventArgs);
                        realpath = ee.mPath;
                        realerrno = ee.mErrno;
                    }
                    else
                        return;

                    switch(realerrno)
                    {
                        case OBJ_FileBus.ERRNO.NOERR:
                            // The client's file tree node for the path supplies the downloaded and
                            // total sizes.
                            var readfinishfile = mClient.Root.SelectSingleNode(realpath);
                            // The path may no longer be in ResultList, for example
                            // after a new search during the download.
                            var progressfinish = ResultList.FirstOrDefault(_fp => _fp.FilePath == realpath);
                            if (null != progressfinish)
                            {
                                progressfinish.DownloadSize = readfinishfile.DownloadSize;
                                progressfinish.Size = readfinishfile.Size;
                            }
                            mReadService.Touch(realpath, ReadService.FILEREAD_STATE.OK, readfinishfile.DownloadSize, readfinishfile.Size);
                            // The next index is found from the reported path, not from index. For
                            // example, with [a, b, c], finishing b gives 1+1 = 2, so c is read;
                            // finishing c gives 3, which is not below 3, so the chain ends.
                            int nextindex = download_paths.FindIndex((s) => s == realpath);
                            nextindex++;
                            if (nextindex < download_paths.Count()) GetDownloadFile(nextindex);

                            break;
                        case OBJ_FileBus.ERRNO.READING:
                            var readingfile = mClient.Root.SelectSingleNode(realpath);
                            var progressreading = ResultList.FirstOrDefault(_fp => _fp.FilePath == realpath);
                            if (null != progressreading)
                            {
                                progressreading.DownloadSize = readingfile.DownloadSize;
                                progressreading.Size = readingfile.Size;
                            }
                            mReadService.Touch(realpath, ReadService.FILEREAD_STATE.READING, readingfile.DownloadSize, readingfile.Size);
                            break;
                        default:
                            mReadService.Touch(realpath, ReadService.FILEREAD_STATE.ERR);
                            int nextindex2 = download_paths.FindIndex((s) => s == realpath);
                            nextindex2++;
                            if (nextindex2 < download_paths.Count()) GetDownloadFile(nextindex2);
                            break;
                    }
                });
        }

        private void button_selsectall_Click(object sender, RoutedEventArgs e)
        {
            listBox1.SelectAll();
        }

        private void comboBox1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection is ignored and leaves ProductName as it was.
            if (null != comboBox1.SelectedItem)
            {
                ProductName = (string)(comboBox1.SelectedItem);
                UpdateResultList();
            }
        }

        private void UpdateResultList()
        {
            ResultList.Clear();
            string productname = ProductName;
            System.Text.RegularExpressions.Regex regex;
            // An empty product name matches files named by the three digit pairs alone. Otherwise
            // the file must end in "_<name>.csv".
            if (string.IsNullOrEmpty(productname))
            {
                regex = new System.Text.RegularExpressions.Regex(@"\d{2}_\d{2}_\d{2}\.csv");
            }
            else
            {
                // Escaping makes characters such as "+" in the name match literally.
                string escapedProductname = System.Text.RegularExpressions.Regex.Escape(productname);
                regex = new System.Text.RegularExpressions.Regex(@"\d{2}_\d{2}_\d{2}_" + escapedProductname + @"\.csv");
            }
            
            foreach (string filepath in FileList)
            {
                // The pattern has no anchor, so it can match anywhere in the path.
                if(regex.IsMatch(filepath))
                {
                    // The leading backslash lets the path be appended straight to the client's
                    // RootPath later.
                    FileProgress fp = new FileProgress { FilePath = @"\" + filepath };
                    ResultList.Add(fp);
                }
            }

        }

        private void button_output_Click(object sender, RoutedEventArgs e)
        {
            if (listBox1.SelectedItems.Count == 0) return;
            mReadService.Stop();
            download_paths.Clear();

            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            // Cancelling returns after the previous run has already been stopped and the path list
            // cleared.
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            output_path = dlg.SelectedPath;

            for (int i = 0; i < listBox1.SelectedItems.Count; i++)
            {
                download_paths.Add((listBox1.SelectedItems[i] as FileProgress).FilePath);
            }
            if (null != mClient)
            {
                // The same download chain as reading, but its stop handler merges the files
                // instead of opening them.
                mReadService.Start(download_paths, mReadService_StopEventForOutput);
                GetDownloadFile(0);
            }
            else
            {
                mRemoteHistoryService.GetRootPath(
                    (string rootpath, object state) =>
                    {
                        IEnumerable<string> paths = download_paths.Select((s) => rootpath + "\\" + s);
                        Output(paths);
                    }, null);
            }
        }

        /// <summary>
        /// Writes ProductName.csv into output_path, replacing any existing file, and reads and
        /// writes in GB2312. Only the first file's first line is kept as the header; the first line
        /// of every other file is skipped. For example, two files each with a header and 10 rows
        /// give 1 header and 20 rows.
        /// </summary>
        private void Output(IEnumerable<string> paths)
        {
            string filename = ProductName + ".csv";
            string pathname = output_path + "\\" + filename;
            System.IO.StreamWriter sw = new System.IO.StreamWriter(pathname,false,System.Text.Encoding.GetEncoding("GB2312"));
            bool header_write = false;
            foreach (var path in paths)
            {
                System.IO.StreamReader s = new System.IO.StreamReader(path,System.Text.Encoding.GetEncoding("GB2312"));
                string header = s.ReadLine();
                if(!header_write)
                {
                    sw.WriteLine(header);
                    header_write = true;
                }
                while (!s.EndOfStream)
                {
                    sw.WriteLine(s.ReadLine());
                }
                s.Close();
            }
            sw.Flush();
            sw.Close();
            MessageBox.Show("保存到路径 " + pathname, "输出到 .csv", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        void mReadService_StopEventForOutput(ReadService sender)
        {
            // Merges the files only when every one of them downloaded OK, using the same RootPath
            // join as the show handler.
            if (sender.ReadState != ReadService.READSTATE.OK) return;
            IEnumerable<string> paths = sender.ReadPaths.Select((rp) => mClient.RootPath + rp.Path);
            Output(paths);
        }

    }
}
