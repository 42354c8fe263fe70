using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Reflection;

namespace IxbeRia
{
    public class Logger
    {
        public static readonly String TAG = "LoggerInternalMsg";

        private static readonly String ERR_FILENAME = "Logger.dll.errors.log";
        private static Logger instance = null;

        private static string logPath = null;
        private string filepath = AppDomain.CurrentDomain.FriendlyName + ".log";
        private bool mVerboseEnabled = false;
        private static long MAX_FILE_LEN_BYTES = 10000000L;
        private static String mArchivePath = "LogArchive";
        private static Boolean mArchive = false;
        
        private FifoQueue<LoggerArgs> messageQueue = null;
        private BackgroundWorker logWorker = null;

        // Logger Settings
        protected LogSettings mSettings = null;

        private class LoggerArgs
        {
            public LoggerArgs(String message)
            {
                logTag = "\t";
                logMessage = message;
                logTime = DateTime.Now;
            }

            public LoggerArgs (String message, String tag)
            {
                logTag = tag;
                logMessage = message;
                logTime = DateTime.Now;
            }

            public LoggerArgs(String message, String tag, DateTime time)
            {
                logTag = tag;
                logMessage = message;
                logTime = time;
            }

            public String logMessage { get; set; }
            public String logTag { get; set; }
            public DateTime logTime { get; set; }
        }



        /*****
         * Gets Logger Instance. The constructor is private,
         * use getInstance() to retrieve the singleton
         */
        public static Logger getInstance()
        {
            if (instance == null)
            {
                instance = new Logger();
                return instance;
            }
            else
            {
                if (instance.filepath.Equals(AppDomain.CurrentDomain.FriendlyName + ".log"))
                {
                    return instance;
                }
                else
                {
                    instance = new Logger();
                    return instance; 
                }
            }
        }

        /*****
         * Enables Archiving
         */
        [Obsolete]
        public bool ArchiveAtMidnight
        {
            get { return mArchive; }
            set { mArchive = value; }
        }
        /*****
       * Enables Archiving
       */
        public bool Archive
        {
            get { return mArchive; }
            set { mArchive = value; }
        }
        /*****
         * Path relative to executable directory to save log archive copies to. 
         */
        public String ArchiveDirectory
        {
            get { return mArchivePath; }
            set { mArchivePath = value; }
        }

        /*****
         * Gets Logger instance
         */
        public static Logger getInstance(String filepath)
        { 

            // Check to See if filepath is valid. Will throw an exception if its invalid IO
            try
            {
                FileInfo testfileIO = new FileInfo(filepath);
            }
            catch (Exception e)
            {
                throw e;
            }

            if (instance == null)
            {
                instance = new Logger(filepath);
                return instance;
            }
            else
            {
                if (instance.filepath.Equals(filepath))
                {
                    return instance;
                }
                else
                {
                    instance = new Logger(filepath);
                    return instance;
                }
            }
        }


        

        #region Logging Method
        
        /*****
         * Enables verbose logging. Logger should also log with a tag (i.e. logger.log(tag, msg, true), etc.)
         */
        public bool LogVerbose
        {
            get { return mVerboseEnabled; }
            set { mVerboseEnabled = value; }
        }

        /*****
         * Max Size of Log file in bytes. Note: Due to algorithm for checking log size vs max file length, 
         * it is possible for log to be slightly larger then MaxFileLengthBytes. Please use MaxFileLengthMegabytes
         * if this is undesirable
         */
        public long MaxFileLengthBytes
        {
            get { return MAX_FILE_LEN_BYTES; }
            set { MAX_FILE_LEN_BYTES = value; }
        }

        /*****
        * Max Size of Log file in megabytes (1,000,000 Bytes). Archived logs will have a couple extra bytes.
        */
        public long MaxFileLengthMegabytes
        {
            get { return MAX_FILE_LEN_BYTES / 1000000; }
            set { MAX_FILE_LEN_BYTES = value * 1000000; }
        }

        private Logger(String filepath)
        {
            logPath = filepath;
            this.filepath = filepath;
            instance = this;
            messageQueue = new FifoQueue<LoggerArgs>();


            logWorker = new BackgroundWorker();
            logWorker.DoWork += new DoWorkEventHandler(bwLogWorker_DoWork);
            logWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwLogWorker_RunWorkerComplete);

            mSettings = LogSettings.OpenSettings();

            String s = "LanmeZo Logger V" + Assembly.GetExecutingAssembly().GetName().Version + " (C)2019 Northwind Works";
            messageQueue.push(new LoggerArgs(s));

        }

        private Logger()
        {
            logPath = AppDomain.CurrentDomain.FriendlyName + ".log";
            instance = this;
            messageQueue = new FifoQueue<LoggerArgs>();


            logWorker = new BackgroundWorker();
            logWorker.DoWork += new DoWorkEventHandler(bwLogWorker_DoWork);
            logWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwLogWorker_RunWorkerComplete);

            mSettings = LogSettings.OpenSettings();

            String s = "LanmeZo Logger V" + Assembly.GetExecutingAssembly().GetName().Version + " (C)2019 Northwind Works";
            messageQueue.push(new LoggerArgs(s));
        }

        /*****
         * Log wrapper with tag
         */
        public void log(String tag, String message)
        {

            LoggerArgs args = new LoggerArgs(message, tag);

            // One caller at a time checks the worker and starts it or queues the message.
            lock (messageQueue)
            {
                if (logWorker.IsBusy)
                {
                    messageQueue.push(args);
                }
                else
                {
                    try
                    {
                        logWorker.RunWorkerAsync(args);
                    }
                    catch (Exception e) { }
                }
            }
           
        }

        /*****
         * Log wrapper with tag and timestamp
         */
        public void log(String tag, String message, DateTime time)
        {

            LoggerArgs args = new LoggerArgs(message, tag, time);

            lock (messageQueue)
            {
                if (logWorker.IsBusy)
                {
                    messageQueue.push(args);
                }
                else
                {
                    try
                    {
                        logWorker.RunWorkerAsync(args);
                    }
                    catch (Exception e) { }
                }
            }

        }

        /*******
         * Log wrapper with tag and if verbose
         */
        public void log(String tag, String message, bool verboseLog)
        {
            if (verboseLog && mVerboseEnabled)
            {
                log(tag, message);
            }
        }

        /******
         * Log wrapper with no Tag
         */
        public void log(String message)
        {
            LoggerArgs args = new LoggerArgs(message);


            lock (messageQueue)
            {
                if (logWorker.IsBusy)
                {
                    messageQueue.push(args);
                }
                else
                {
                    try
                    {
                        logWorker.RunWorkerAsync(args);
                    }
                    catch (Exception e) { }
                }
            }
           
        }

        /******
         * Log wrapper with no Tag
         */
        public void log(String message, bool verboseLog)
        {
            if (verboseLog && mVerboseEnabled)
            {
                log(message);
            }
        }

        
        #endregion 


        #region Archive and Write Log Methods

        /******
         * Performs the actual archive process
         */
        protected Boolean archiveLog(DateTime time)
        {
            Boolean returnVar = false;
            try
            {
                if (!Directory.Exists(mArchivePath))
                {
                    Directory.CreateDirectory(mArchivePath);
                }

                FileInfo current = new FileInfo(filepath);
                FileInfo copy = current.CopyTo(mArchivePath + "\\" + "LogArchive_" + DateTime.Now.ToString("MM-dd-yyyy_HH-mm-ss") + ".log");

                if (copy != null)
                {
                    using (var archivedLog = new StreamWriter(filepath, false))
                    {
                        archivedLog.WriteLine(time.ToString("dd/MM/yy HH:mm:ss") + "\t**LOGGER INTERNAL**\tLog Archived to  " + copy.FullName);
                        archivedLog.Close();
                    }
                    mSettings.LastArchiveTime = DateTime.Now;
                    returnVar = true;
                }
                else
                {
                    returnVar = false;
                }

                // Clean Archive directory of files that are older than DaysToArchive days.
                try
                {
                    DirectoryInfo logArchiveDir = new DirectoryInfo(mArchivePath);
                    FileInfo[] archivedLogs = logArchiveDir.GetFiles();

                    if (archivedLogs.Length > 1)
                    {
                        foreach (FileInfo backupLog in archivedLogs)
                        {
                            if ((time - backupLog.CreationTime).TotalDays > mSettings.DaysToArchive)
                            {
                                backupLog.Delete();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    DumpError(TAG, "Unable to delete old archive file: " + e.Message);
                }

            }
            catch (Exception e)
            {
                try
                {
                    DumpError(TAG, "Unable to archive Log! Error: " + e.Message);
                }
                catch (Exception e2)
                {
                    
                }
                returnVar = false;
            }
            return returnVar;
        }

        /*****
         * Writes a single message to the log file
         */
        private void writeLog(String tag, String toLog, DateTime time)
        {

            FileInfo logFi = new FileInfo(logPath);

            if (logFi.Exists && (logFi.Length >= MAX_FILE_LEN_BYTES))
            {
                // With archiving, archiveLog copies the log and starts it anew with its note; a log
                // it could not copy is kept.
                if (!mArchive || archiveLog(time))
                {
                    if (!mArchive)
                    {
                        logFi.Delete();
                    }
                    log("Logger", "File was over " + MAX_FILE_LEN_BYTES +" bytes. File has been cleared");
                }
            }

            Int32 tries = 10;
            while (tries > 0)
            {
                try
                {
                    File.AppendAllText(filepath, time.ToString("dd/MM/yy HH:mm:ss")  + "\t" + tag + "\t" + toLog + "\r\n");
                }
                catch (Exception e)
                {
                    tries--;
                    if (tries <= 0)
                    {
                        DumpError(TAG, "Unable to log message! Err: " + e.Message + "\r\n\t" + time.ToString("dd/MM/yy HH:mm:ss") + "\t" + tag + "\t" + toLog);
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(50);
                    }
                    continue;
                }
                break;
            }

            if (mArchive)
            {
                // Check to see if day or month has changed since the last archive
                if ((DateTime.Now.Day != mSettings.LastArchiveTime.Day) || (DateTime.Now.Month != mSettings.LastArchiveTime.Month))
                {
                    // archiveLog starts the log anew with its "Log Archived to" line.
                    archiveLog(time);
                }
            }

        }








        /*****
         * Runs on the BackgroundWorker thread. Calls writeLog() for the queued message
         */
        private void bwLogWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            LoggerArgs toLog = e.Argument as LoggerArgs;
            if (toLog != null)
            {
                writeLog(toLog.logTag, toLog.logMessage, toLog.logTime);
            }
        }


        /*****
         * Runs whenever BackgroundWorker is done
         */
        private void bwLogWorker_RunWorkerComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // A log call may have started the worker meanwhile; its completion takes the queue.
            lock (messageQueue)
            {
                if (messageQueue.count() > 0 && !logWorker.IsBusy)
                {
                    try
                    {
                        logWorker.RunWorkerAsync(messageQueue.pop());
                    }
                    catch (Exception err)
                    {

                    }
                }
            }
        }



        #endregion


        /*****
         * Appends error to the error log file. Prints to console if that fails
         */
        public static void DumpError(String TAG, String error)
        {
            try
            {
                var errorLogPath = new FileInfo(ERR_FILENAME).FullName;
                using (StreamWriter errorLog = File.AppendText(errorLogPath))
                {
                    errorLog.WriteLine(DateTime.Now.ToString("yyyy-MM-dd_HH:mm:ss:fff") + "\t" + "ERROR:\t" + error);
                    errorLog.Close();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error Writing To Logger Log: " + e.Message);
            }
        }

    }

    public class LogSettings
    {
        protected static readonly String TAG = "LoggerSettings";

        protected static String SETTINGS_FILENAME = "Logger.dll.conf";
        
        protected static String TAG_OUTTER = "LoggerSettings";
        protected static String TAG_PROPERTY = "Setting";
        protected static readonly String SETTING_HEADER_COMMENT = "Logger.dll settings. Automatically Generated. Do Not Edit! (Yes, This means you too. ಠ_ಠ)  ";

        protected static String ATT_NAME = "Name";
        protected static String ATT_TYPE = "DataType";
        protected static String VAL_BOOL = "Bool";
        protected static String VAL_LONG = "Long";
        protected static String VAL_INT = "Int";  
        protected static String VAL_STRING = "String";
        protected static String PROPERTY_LASTARCHIVE = "LastArchiveTime";
        protected static String PROPERTY_ARCHIVEDAYS = "DaysToArchive";


        #region Properties
        protected long mLastArchiveTicks = DateTime.Now.Ticks;
        protected int mDaysToArchive = 30;

        #endregion

        #region Settings

        public DateTime LastArchiveTime
        {
            get { return new DateTime(mLastArchiveTicks); }
            set
            {
                mLastArchiveTicks = value.Ticks;
                writeSettings();
            }
        }

        /**
         * Days to keep archived log copies before deleting. Calculated from the archive file's
         * creation date
         */
        public int DaysToArchive
        {
            get { return mDaysToArchive; }
            set
            {
                mDaysToArchive = value;
                writeSettings();
            }
        }

        #endregion

        public static LogSettings OpenSettings()
        {
            try
            {
                FileInfo file = new FileInfo(LogSettings.SETTINGS_FILENAME);
                if (!file.Exists)
                {
                    throw new Exception("Unable to find settings file in dll directory: " + LogSettings.SETTINGS_FILENAME);
                }
                return new LogSettings(file);
            }
            catch (Exception e)
            {
                Logger.DumpError(TAG, "Unable to read log settings Using Defaults. Err: " + e.Message);
                return new LogSettings();
            }

        }


        protected LogSettings() // Constructor
        {
            writeSettings();
        }

        protected LogSettings(FileInfo settingsFile) // Constructor
        {
            readSettings(settingsFile);
        }

        protected void writeSettings()
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlElement outter = doc.CreateElement(TAG_OUTTER);

                XmlComment header = doc.CreateComment(SETTING_HEADER_COMMENT);
                doc.AppendChild(header);

                // Create Properties
                XmlElement lastArchive = doc.CreateElement(TAG_PROPERTY);
                lastArchive.InnerText = mLastArchiveTicks.ToString();
                lastArchive.SetAttribute(ATT_NAME, PROPERTY_LASTARCHIVE);
                lastArchive.SetAttribute(ATT_TYPE, VAL_LONG);

                XmlElement archiveDays = doc.CreateElement(TAG_PROPERTY);
                archiveDays.InnerText = mDaysToArchive.ToString();
                archiveDays.SetAttribute(ATT_NAME, PROPERTY_ARCHIVEDAYS);
                archiveDays.SetAttribute(ATT_TYPE, VAL_INT);

                // Nest and Save Document
                outter.AppendChild(lastArchive);
                outter.AppendChild(archiveDays);
                doc.AppendChild(outter);
                doc.Save(SETTINGS_FILENAME);

            }
            catch (Exception e)
            {
                Logger.DumpError(TAG, "Unable to write LogSettings: " + e.Message);
            }
        }

        protected void readSettings(FileInfo file)
        {
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(file.FullName);

            //Check to see if we can read the rest of the file
            XmlNode baseNode = doc.SelectSingleNode(TAG_OUTTER);
            if (baseNode == null)
            {
                throw new Exception("Malformed XML. Missing Outter Node");
            }

            // Get Settings
            XmlNodeList settings = baseNode.SelectNodes(TAG_PROPERTY);
            foreach (XmlNode setting in settings)
            {
                if (setting.Attributes[ATT_NAME].Value.Equals(PROPERTY_LASTARCHIVE))
                {
                    if (setting.Attributes[ATT_TYPE].Value.Equals(VAL_LONG))
                    {

                        try
                        {
                            mLastArchiveTicks = long.Parse(setting.InnerText);
                        }
                        catch (Exception e)
                        {
                            Logger.DumpError(TAG, "Unable to read property: " + setting.Attributes[ATT_NAME].Value + ". Error parsing or Invalid Value: " + setting.InnerText);
                            continue;
                        }

                    }
                    else
                    {
                        Logger.DumpError(TAG, "Unable to read property: " + setting.Attributes[ATT_NAME].Value + ". Expected Type: " + VAL_LONG + " Actual: " + setting.Attributes[ATT_TYPE].Value);
                        continue;
                    }


                }
                else if (setting.Attributes[ATT_NAME].Value.Equals(PROPERTY_ARCHIVEDAYS))
                {
                    if (setting.Attributes[ATT_TYPE].Value.Equals(VAL_INT))
                    {

                        try
                        {
                            mDaysToArchive = Int32.Parse(setting.InnerText);
                        }
                        catch (Exception e)
                        {
                            Logger.DumpError(TAG, "Unable to read property: " + setting.Attributes[ATT_NAME].Value + ". Error Parsing Or Invalid Value: " + setting.InnerText);
                            continue;
                        }

                    }
                    else
                    {
                        Logger.DumpError(TAG, "Unable to read property: " + setting.Attributes[ATT_NAME].Value + ". Expected Type: " + VAL_INT + " Actual: " + setting.Attributes[ATT_TYPE].Value);
                        continue;
                    }
                }
            }
        }

    }
}
