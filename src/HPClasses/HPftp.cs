namespace HPClasses
{
    using HPControls; // Dialog und Control zum Anzeigen des Fortschritts eines Downloads
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    // dotnet framework für ftp:
    // https://docs.microsoft.com/de-de/dotnet/framework/network-programming/how-to-download-files-with-ftp
    // https://docs.microsoft.com/en-us/dotnet/framework/network-programming/how-to-upload-files-with-ftp


    public class HPFtp
    {
        private String _cUrl;
        private String _cUserID;
        private String _cPassword;
        private String _cProxyIP;
        private String _cProxyPassword;
        private String _cErrorMessage;        

        private BackgroundWorker backgroundWorker;
        private dlgProgress odlgProgress;

        private String _cLocalFile;
        private String _cRemoteFile;

        private Boolean _lSuccess; // war der download erfolgreich
        private long _lFileSize; // Größe der Datei laut SIZE

        public String CErrorMessage
        {
            get { return _cErrorMessage; }
        }

        public bool Success
        {
            get
            {
                return _lSuccess;
            }
            set
            {
                _lSuccess = value;
            }
        }

        public HPFtp(String cUrl, String cUserID, String cPassword)
        {
            InitVars(cUrl, cUserID, cPassword, String.Empty, String.Empty);
        }

        public HPFtp(String cUrl, String cUserID, String cPassword, String cProxyIP)
        {
            InitVars(cUrl, cUserID, cPassword, cProxyIP, String.Empty);
        }

        public HPFtp(String cUrl, String cUserID, String cPassword, String cProxyIP, String cProxyPassword)
        {
            InitVars(cUrl, cUserID, cPassword, cProxyIP, cProxyPassword);
        }

        private void InitVars(String cUrl, String cUserID, String cPassword, String cProxyIP, String cProxyPassword)
        {
            // File names are appended directly to _cUrl, so it must end in a slash. For example,
            // "host/dir" plus "a.txt" gives "host/dir/a.txt".
            if (!cUrl.EndsWith("/"))
            {
                cUrl += "/";
            }

            _cUrl = cUrl;
            _cUserID = cUserID;
            _cPassword = cPassword;
            _cProxyIP = cProxyIP;
            _cProxyPassword = cProxyPassword;

            // Each instance owns one worker, so a second Download on the same instance while the
            // first is still running makes RunWorkerAsync throw.
            backgroundWorker = new System.ComponentModel.BackgroundWorker
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };
            backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
            backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundWorker_ProgressChanged);
        }

        /// <summary>
        /// Ermittelt alle Dateien in dem Verzeichnis, auf welches die _cUrl
        /// Variable zeigt
        /// </summary>
        public String[] GetFileList()
        {
            String[] cFileArr;
            StringBuilder sbFiles = new StringBuilder();

            // Create the request using the Uri
            // Be sure to pass in the complete path to the request
            try
            {
                var Request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + _cUrl));

                Request.UseBinary = true;
                Request.Credentials = new NetworkCredential(_cUserID, _cPassword);
                Request.Method = "NLST";

                var Response = Request.GetResponse();
                var responseStreamReader = new StreamReader(Response.GetResponseStream());

                var cLine = responseStreamReader.ReadLine();
                while (cLine != null)
                {
                    sbFiles.Append(cLine);
                    sbFiles.Append("\n");
                    cLine = responseStreamReader.ReadLine();
                }
                // This drops the final newline so that Split produces no empty last entry. An
                // empty listing gives an empty array.
                if (sbFiles.Length > 0)
                    sbFiles.Remove(sbFiles.ToString().LastIndexOf('\n'), 1);
                responseStreamReader.Close();
                Response.Close();

                // Callers get null on failure and must check for it. The message is in
                // CErrorMessage.
                cFileArr = sbFiles.Length == 0 ? new String[0] : sbFiles.ToString().Split("\n".ToCharArray());

                return cFileArr;
            }
            catch (Exception Ex) // wenn es Fehler gibt (z. B. falsche Parameter, z. B. falscher Port)
            {
                _cErrorMessage = Ex.Message;

                return null;
            }
        }


        /// <summary>
        /// Download a remote file using an Ftp connection
        /// </summary>
        /// <param name="cLocalFileName">File to save the downloaded file as</param>
        /// <param name="cDownloadFileName">The location of the file to download</param>
        public void Download(String cLocalFileName, String cDownloadFileName)
        {
            try
            {
                // The file size is taken before the dialog opens. The progress bar shows a
                // percentage of it, so its maximum is 100.
                long lFileSize = FileSize(cDownloadFileName);
                _lFileSize = lFileSize;

                _cLocalFile = cLocalFileName;
                _cRemoteFile = cDownloadFileName;

                // Display the form
                odlgProgress = new dlgProgress()
                {
                    _cCaption = "Download",
                    _cInfo = "Ich lade die Datei " + cDownloadFileName + " herunter"
                };

                odlgProgress.progbar.Minimum = 0;
                odlgProgress.progbar.Maximum = 100;
                // The dialog holds the worker, presumably so that its cancel button can reach it.
                odlgProgress.oWorker = backgroundWorker;
                odlgProgress.EnablePBCancel(true);

                // The worker starts before ShowDialog. The modal loop then keeps the UI thread
                // responsive, so ProgressChanged and RunWorkerCompleted can run on it.
                backgroundWorker.RunWorkerAsync(); // Download wird als Thread gestartet und später evtl abgebrochen

                odlgProgress.StartPosition = FormStartPosition.CenterScreen;
                odlgProgress.ShowDialog(); // this locks the gui but updates the progress form
            }
            catch (System.Exception ex)
            {
                _cErrorMessage = ex.Message;
            }
        }


        /// <summary>
        /// Ermittelt die Größe einer Datei auf dem ftp-Server
        /// </summary>
        public long FileSize(string cFile)
        {
            long lFileSize = 0;

            // A missing file, or a failed SIZE request, gives 0. A download then has a progress
            // maximum of 0.
            if (FileExists(cFile))
            {
                FtpWebRequest Request = (FtpWebRequest)WebRequest.Create("ftp://" + _cUrl + cFile);
                Request.Method = "SIZE";
                Request.UseBinary = true;
                Request.Credentials = new NetworkCredential(_cUserID, _cPassword);

                try
                {
                    FtpWebResponse Response = (FtpWebResponse)Request.GetResponse();
                    lFileSize = Response.ContentLength;
                    Response.Close();
                }
                catch (System.Exception Ex)
                {
                    _cErrorMessage = Ex.Message;
                    lFileSize = 0;
                }
            }

            return lFileSize;
        }


        /// <summary>
        /// Prueft ob eine Datei auf dem ftp-Server existiert
        /// Ein Irrtum ist hier nicht moeglich, denn die Methode wirft eine Exception 
        /// wenn die Datei nicht gefunden wird
        /// </summary>
        public Boolean FileExists(String cFile)
        {
            Boolean lExists = true;

            FtpWebRequest Request = (FtpWebRequest)WebRequest.Create("ftp://" + _cUrl + cFile);
            // MDTM is used only as an existence probe, and any failure counts as "missing". This
            // includes a network error or a server without MDTM.
            Request.Method = "MDTM";
            Request.UseBinary = true;
            Request.Credentials = new NetworkCredential(_cUserID, _cPassword);

            try
            {
                FtpWebResponse Response = (FtpWebResponse)Request.GetResponse();
                Response.Close();
            }
            catch (System.Exception Ex)
            {
                _cErrorMessage = Ex.Message;
                lExists = false;
            }

            return lExists;
        }



        /// <summary>
        /// Read the textfile's content of a remote file using an Ftp connection
        /// </summary>
        /// <param name="cFile">The location of the file</param>
        /// <returns>Returns String, error message is written to _cErrorMessage</returns>
        public String FileRead(String cFile)
        {
            String cFileContent = String.Empty;

            // This costs two requests per read. A missing file returns an empty string, the same
            // result as an empty file.
            if (FileExists(cFile))
            {
                FtpWebRequest Request = (FtpWebRequest)WebRequest.Create("ftp://" + _cUrl + cFile);
                Request.Method = "RETR";
                Request.Credentials = new NetworkCredential(_cUserID, _cPassword);

                try
                {
                    FtpWebResponse Response = (FtpWebResponse)Request.GetResponse();
                    Stream oStream = Response.GetResponseStream();
                    // The reader uses the default UTF-8 decoding.
                    StreamReader oReader = new StreamReader(oStream);

                    cFileContent = oReader.ReadToEnd();

                    Response.Close();
                }
                catch (System.Exception Ex)
                {
                    _cErrorMessage = Ex.Message;
                    cFileContent = String.Empty;
                }
            }

            return cFileContent;
        }



        #region BackgroundWorker
        //*********************************************/
        //****if the backgroundworker runs asynchronous
        //*********************************************/
        private void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // ReportProgress passes a percentage of the file size, which matches a bar whose
            // maximum is 100. The value is capped at the maximum.
            odlgProgress.progbar.Value = Math.Min(e.ProgressPercentage, odlgProgress.progbar.Maximum);
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Closing the dialog ends ShowDialog in Download. This handler runs even when DoWork
            // threw, and that error is recorded here.
            if (e.Error != null)
            {
                _lSuccess = false;
                _cErrorMessage = e.Error.Message;
            }
            odlgProgress.Close();
        }

        // Run the FTP process on a separate thread
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            FtpWebRequest Request;
            // The local file is created, or emptied if it exists, before the server is contacted.
            // A failed request leaves an empty file behind.
            FileStream LocalFileStream = new FileStream(_cLocalFile, FileMode.Create);
            FtpWebResponse Response = null;
            Stream FtpStream = null;

            try
            {
                Request = (FtpWebRequest)WebRequest.Create(new Uri("ftp://" + _cUrl + _cRemoteFile));
                Request.Method = "RETR";
                Request.UseBinary = true;
                Request.Credentials = new NetworkCredential(_cUserID, _cPassword);

                Response = (FtpWebResponse)Request.GetResponse();
                FtpStream = Response.GetResponseStream();

                long cl = Response.ContentLength;

                // The buffer size is set to 2kb
                int bufferSize = 2048;
                int readCount;
                byte[] buffer = new byte[bufferSize];

                readCount = FtpStream.Read(buffer, 0, bufferSize); // read
                long ausgabe = readCount;
                while (readCount > 0) // there is sth to read 
                {
                    if (backgroundWorker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

                    LocalFileStream.Write(buffer, 0, readCount); // write what has been read

                    // Looping until all the file is downloaded
                    readCount = FtpStream.Read(buffer, 0, bufferSize); // read
                    ausgabe += readCount;
                    backgroundWorker.ReportProgress(_lFileSize > 0 ? (int)(ausgabe * 100 / _lFileSize) : 0);
                }
                // Success means the bytes received equal the size found earlier through SIZE. When
                // that size lookup failed, any non-empty download counts as failed.
                _lSuccess = !e.Cancel && (ausgabe == _lFileSize);
            }
            finally
            {
                // It's important to close the streams so that the file doesn't stay in use forever
                if (FtpStream != null) FtpStream.Close();
                LocalFileStream.Close();
                if (Response != null) Response.Close();
            }
        }
        #endregion BackgroundWorker
    }
}
