/*
 * Drives a serial-attached radio module in two modes: data mode passes raw text both ways, and AT
 * mode sends queued commands and parses their replies line by line. While connected, a
 * BackgroundWorker owns the port and polls it. Public calls only queue data or commands or post a
 * mode request, and the worker hands results back through progress codes, whose handler updates
 * mode and connection state and raises the public events. The nested finder probes a port with the
 * escape sequence, tries two command sets in turn, reads version and addresses, then closes the
 * port. It builds a handle of the matching subclass, which is then connected with ConnectAsync.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.ComponentModel;
using System.Threading;
using IxbeRia;
using System.Linq;

namespace FenreTra
{
    /// <summary>
    /// Holds the shared state, events and worker loop. Subclasses supply the two mode transitions
    /// and QueueAtCommand, which the worker and SendAtCommandAsync call. State and mode change only
    /// through UpdateConnectionState and UpdateMode, which is what raises the change events.
    /// </summary>
    public abstract class DT50Device
    {
        #region public static methods

        /// <summary>
        /// The factories do no probing. Model type, module info and the escape settings stay at
        /// whatever the constructors leave, whereas DT50Finder fills them in from what the device
        /// reports.
        /// </summary>
        public static DT50Device CreateDT50BSerial(SerialPort port, Dt50SerialSettings serialSettings)
        {
            return new DT50B(port, serialSettings);
        }
        public static DT50Device CreateDT50MSerial(SerialPort port, Dt50SerialSettings serialSettings)
        {
            return new DT50M(port, serialSettings);
        }

        #endregion

        #region public enums

        /// <summary>
        /// Chosen by the finder from which command set's version query the device accepted. Unknown
        /// means neither was accepted, or the search failed.
        /// </summary>
        public enum DT50DeviceClass
        {
            Unknown = 0,
            DT50B,
            DT50M
        }

        /// <summary>
        /// The finder sets this from the model reply of a DT50M, or fixes it to OBS421 for a DT50B.
        /// The pin-number methods branch on it.
        /// </summary>
        public enum DT50ModelType
        {
            Unknown = 0,
            NINA_B31x,
            NINA_W15x,
            ODIN_W26x,
            OBS421
        }

        /// <summary>
        /// Selects the worker loop's branch on each pass. If the worker ever reads Unknown, it
        /// throws and the connection ends.
        /// </summary>
        public enum DT50DeviceMode
        {
            Unknown = 0,
            AtMode,
            DataMode
        }

        /// <summary>
        /// ConnectAsync moves the state from Disconnected to Connecting. The worker's first
        /// progress report moves it to Connected, and Connection_Complete always moves it back to
        /// Disconnected.
        /// </summary>
        public enum DT50ConnectionState
        {
            Disconnected = 0,
            Connecting,
            Connected
        }
        #endregion

        #region public properties

        public DT50DeviceClass DeviceClass
        {
            get { return mDeviceClass; }
        }

        public DT50ModelType ModuleType
        {
            get { return mModelType; }
        }

        public string SoftwareVersion
        {
            get { return mSoftwareVersion; }
        }

        public string BlueToothAddr
        {
            get { return mBlueToothAddr; }
        }

        public string WIFIMACAddr
        {
            get { return mWifiMACAddr; }
        }

        public bool ErrorLogToFile
        {
            get { return mErrorLogToFile; }
            set { mErrorLogToFile = value; }
        }

        /// <summary>
        /// The same SerialPort instance that was handed to the constructor or the finder. The
        /// connection worker opens it if it is closed and always closes it when the worker exits.
        /// </summary>
        public SerialPort port
        {
            get { return mPort; }
        }

        public Dt50SerialSettings SerialSettings
        {
            get { return mSerialSettings; }
        }

        /// <summary>
        /// Changes only through UpdateMode, which the finder calls once when it builds the handle
        /// and the progress handler calls after a reported successful transition. A transition that
        /// the worker finished therefore shows here only once that report has been handled.
        /// </summary>
        public DT50DeviceMode CurrentDeviceMode
        {
            get { return mCurrentMode; }
        }

        public DT50ConnectionState CurrentConnectionState
        {
            get { return mConnectionState; }
        }

        /// <summary>
        /// True only between the worker's first progress report and the completion handler. While
        /// the state is Connecting, this returns false and both send methods refuse.
        /// </summary>
        public bool IsConnected
        {
            get { return mConnectionState.Equals(DT50ConnectionState.Connected); }
        }

        #endregion

        #region Communication Methods
        /// <summary>
        /// Accepts the command only when connected and in AT mode. The subclass's QueueAtCommand
        /// builds and queues the message, and the worker later sends commands one per pass in the
        /// order they were queued. The boolean reports acceptance into the queue, not the device's
        /// reply, which arrives later through OnAtCommandReceiveComplete.
        /// </summary>
        public bool SendAtCommandAsync(string commandString, int senderId = 0, int timeout = 250)
        {

            // The timeout is stored before the state check, so a call that returns false still
            // changes the value that later commands are queued with. For example, a rejected call
            // with 1000 leaves 1000 in place for the next accepted call.
            mAtResponseTimeoutMs = timeout;

            if (mConnectionState.Equals(DT50ConnectionState.Connected) && mCurrentMode.Equals(DT50DeviceMode.AtMode))
            {
                QueueAtCommand(commandString, senderId);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The string is appended to the queue, and the worker writes at most one queued string per
        /// pass, sleeping mDataModeThreadSleepMs between passes. With the default of 100 ms, three
        /// strings queued at once take at least three passes, about 300 ms, to go out. An empty
        /// string is queued but never written.
        /// </summary>
        public bool SendSerialDataAsync(string toSend)
        {
            if (mConnectionState.Equals(DT50ConnectionState.Connected) && mCurrentMode.Equals(DT50DeviceMode.DataMode))
            {
                // Locks on the list itself, as the worker does when it takes the head item, so
                // adding and removing never overlap.
                lock (mDataQueue)
                {
                    mDataQueue.Add(toSend);
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region Connection and Mode Transition Methods

        //transition devices to Data Mode, if not already
        public bool EnterDataModeAsync()
        {
            // Only one mode request can be pending at a time. It stays set until the progress
            // handler clears it after the worker reports the result, so any second call before
            // then returns false. The code does not check the current mode or connection state,
            // and a request posted with no worker running waits for the next connection.
            lock (Lock_RequestModeTransition)
            {
                if(mRequestModeTransition == null)
                {
                    mRequestModeTransition = new ModeTransitionArgs(DT50DeviceMode.DataMode);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        //transition devices to AT-mode, if not already
        public bool EnterATModeAsync()
        {
            // Uses the same single request slot as EnterDataModeAsync, so a pending request of
            // either kind makes this return false.
            lock (Lock_RequestModeTransition)
            {
                if (mRequestModeTransition == null)
                {
                    //setup the args
                    mRequestModeTransition = new ModeTransitionArgs(DT50DeviceMode.AtMode);
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Starts the worker only from Disconnected, which keeps two workers from ever sharing the
        /// port. Returns false while Connecting or Connected, or while a previous worker is still
        /// busy.
        /// </summary>
        public virtual bool ConnectAsync()
        {
            if (mConnectionState.Equals(DT50ConnectionState.Disconnected))
            {
                //we can connect
                if (mConnectionWorker != null)
                {
                    // After a cancel, the state becomes Disconnected only in the completion
                    // handler, so a worker can still report busy briefly. This check rejects a
                    // reconnect in that window rather than calling RunWorkerAsync on a running
                    // worker, which would throw.
                    if (mConnectionWorker.IsBusy)
                    {
                        return false;
                    }
                }

                // The worker and its three handlers are created once per device and reused on
                // later connects, so the handlers are never attached twice.
                if (mConnectionWorker == null)
                {
                    mConnectionWorker = new BackgroundWorker();
                    mConnectionWorker.WorkerReportsProgress = true;
                    mConnectionWorker.WorkerSupportsCancellation = true;
                    mConnectionWorker.DoWork += Connection_DoWork;
                    mConnectionWorker.RunWorkerCompleted += Connection_Complete;
                    mConnectionWorker.ProgressChanged += Connection_ProgressEvent;
                }

                //notify that we are attempting to connect
                UpdateConnectionState(DT50ConnectionState.Connecting);

                // The state moves to Connecting before the worker starts, so the Connected report
                // from the worker comes after it, even where no message loop queues that report.
                mConnectionWorker.RunWorkerAsync();

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Disconnecting is asynchronous while the worker runs. CancelAsync sets the flag that the
        /// worker loop checks once per pass, and the state becomes Disconnected only when
        /// Connection_Complete runs.
        /// </summary>
        public virtual void Disconnect()
        {
            if (mConnectionState.Equals(DT50ConnectionState.Disconnected))
            {
                // Calls the notifier directly, because UpdateConnectionState raises no event when
                // the state does not change. This way, callers always get a Disconnected event
                // from this call.
                NotifyConnectionStateChanged(DT50ConnectionState.Disconnected);
                return;
            }

            if (mConnectionWorker != null && mConnectionWorker.IsBusy)
            {
                //note: don't need to set the connection state here, it will fire from the connection finished event
                mConnectionWorker.CancelAsync();
            }
            else
            {
                // Covers a state of Connecting or Connected with no busy worker, setting
                // Disconnected at once and raising the event.
                UpdateConnectionState(DT50ConnectionState.Disconnected);
            }
        }
        #endregion


        /// <summary>
        /// Returns a fresh two-element array each call, chosen by mModelType, so a caller may
        /// change it freely. For example, ODIN_W26x yields {16, 17}, and any model not matched
        /// earlier, including Unknown, yields {2, 3}.
        /// </summary>
        public virtual int[] getInputPinNumbers()
        {
            int[] inputPins = new int[2];

            if (mModelType.Equals(DT50ModelType.OBS421))
            {
                inputPins[0] = 10;
                inputPins[1] = 11;
            }
            else if (mModelType.Equals(DT50ModelType.ODIN_W26x))
            {
                inputPins[0] = 16;
                inputPins[1] = 17;
            }
            else
            {
                //NINA_B31x, NINA_W15x, Unknown
                inputPins[0] = 2;
                inputPins[1] = 3;
            }
            return inputPins;
        }

        /// <summary>
        /// Same selection as getInputPinNumbers on the output side. For example, OBS421 yields {12,
        /// 14}, and an Unknown model falls through to {24, 25}.
        /// </summary>
        public virtual int[] getOutputPinNumbers()
        {
            int[] outputPins = new int[2];

            if (mModelType.Equals(DT50ModelType.OBS421))
            {
                outputPins[0] = 12;
                outputPins[1] = 14;
            }
            else if (mModelType.Equals(DT50ModelType.ODIN_W26x))
            {
                outputPins[0] = 15;
                outputPins[1] = 18;
            }
            else
            {
                //NINA_B31x, NINA_W15x, Unknown
                outputPins[0] = 24;
                outputPins[1] = 25;
            }
            return outputPins;
        }


        #region class fields




        protected DT50DeviceClass mDeviceClass = DT50DeviceClass.Unknown;
        /// <summary>
        /// Set through UpdateModelType, which the finder calls when it builds the handle. The
        /// pin-number methods read it.
        /// </summary>
        protected DT50ModelType mModelType = DT50ModelType.Unknown;

        /// <summary>
        /// Starts in DataMode, so a handle built by a factory has its worker poll for raw data
        /// until a transition succeeds. Because UpdateMode raises an event only on change, the
        /// finder setting DataMode here raises no event.
        /// </summary>
        private DT50DeviceMode mCurrentMode = DT50DeviceMode.DataMode;
        private DT50ConnectionState mConnectionState = DT50ConnectionState.Disconnected;

        /// <summary>
        /// Shared between ConnectAsync, Disconnect and the worker handlers. It is null until the
        /// first connect.
        /// </summary>
        protected BackgroundWorker mConnectionWorker = null;

        protected bool mErrorLogToFile = false;

        /// <summary>
        /// The pause at the end of each data-mode pass. This gives the data arrival rate per read
        /// and bounds how fast queued data drains.
        /// </summary>
        protected int mDataModeThreadSleepMs = DT50_DEFAULT_DATAMODE_THREADSLEEP_MS;

        /// <summary>
        /// The pause at the end of each AT-mode pass. This bounds how often queued commands go out.
        /// </summary>
        protected int mAtModeThreadSleepMs = DT50_DEFAULT_ATMODE_THREADSLEEP_MS;

        /// <summary>
        /// Last timeout passed to SendAtCommandAsync, with a default of 250 ms. The worker's wait
        /// for a reply uses the timeout stored on each AtMessage.
        /// </summary>
        protected int mAtResponseTimeoutMs = DT50_DEFAULT_ATMODE_RESPONSE_TIMEOUT_MS;

        /// <summary>
        /// Copied from the finder into handles that it builds. Subclass transitions may use it; the
        /// base never reads it.
        /// </summary>
        protected int mAtEscapeSilenceMs = DT50_DEFAULT_AT_ESCAPESILENCE_MS;

        protected string mAtEscapeSeq = DT50_DEFAULT_AT_ESCSEQ;

        /// <summary>
        /// Pending commands, taken head first by the worker in AT mode, which locks on this list
        /// while doing so.
        /// </summary>
        internal System.Collections.Generic.List<AtMessage> mCommandQueue = new List<AtMessage>();
        /// <summary>
        /// Pending outgoing data strings, consumed head first in data mode under a lock on this
        /// list.
        /// </summary>
        internal System.Collections.Generic.List<string> mDataQueue = new List<string>();

        /// <summary>
        /// The one pending mode request, or null when none is pending. It is set by the Enter*Async
        /// methods, read by the worker and cleared by the progress handler, each of them only while
        /// holding Lock_RequestModeTransition.
        /// </summary>
        internal ModeTransitionArgs mRequestModeTransition = null;
        internal object Lock_RequestModeTransition = new object();

        /// <summary>
        /// Both run on the worker thread while it owns the open port. A true return is reported as
        /// success, and false or a thrown exception is reported as failure.
        /// </summary>
        protected abstract bool Async_AtModeTransition();
        protected abstract bool Async_DataModeTransition();

        protected abstract void QueueAtCommand(string command, int senderId);

        protected SerialPort mPort;
        protected Dt50SerialSettings mSerialSettings;

        /// <summary>
        /// The finder's limit on each reply, checked after every read attempt. Since the finder's
        /// port read timeout is also 500 ms, one empty read already uses the whole window.
        /// </summary>
        protected static readonly int DT50_AT_CHECK_TIMEOUT_MS = 500;
        public static readonly int DT50_DEFAULT_DATAMODE_THREADSLEEP_MS = 100;
        public static readonly int DT50_DEFAULT_ATMODE_THREADSLEEP_MS = 100;
        public static readonly int DT50_DEFAULT_ATMODE_RESPONSE_TIMEOUT_MS = 250;
        /// <summary>
        /// Quiet time that the finder waits both before and after writing the escape sequence. With
        /// the default of 1100 ms, each search spends at least 2.2 s on the escape alone.
        /// </summary>
        public static readonly int DT50_DEFAULT_AT_ESCAPESILENCE_MS = 1100;
        public static readonly string DT50_DEFAULT_AT_ESCSEQ = "///";

        /// <summary>
        /// Every line-based read in the finder and the AT-mode worker reads up to this delimiter.
        /// The delimiter itself is not part of the returned text.
        /// </summary>
        protected static readonly string DT50_AT_RESPONSE_DELIM = "\r\n";
        protected static readonly string DT50_AT_RESPONSE_OK = "OK";

        /// <summary>
        /// The codes are carried in ProgressPercentage rather than as percentages, and
        /// Connection_ProgressEvent dispatches on them. Each value must stay distinct.
        /// </summary>
        protected static readonly int WORKER_EVENT_CONNECTED = 1;
        protected static readonly int WORKER_EVENT_ATRESPONSE = 2;
        protected static readonly int WORKER_EVENT_DATA = 3;
        protected static readonly int WORKER_EVENT_MODETRANSRESULT = 4;
        protected static readonly int WORKER_EVENT_ATEVENT = 5;
        protected static readonly int WORKER_EVENT_ERROR = 6;


        protected static readonly string ERROR_LOG_NAME = "DT50ErrorLog.log";
        /// <summary>
        /// Static, so one logger is shared by every device instance. logErrorToFile creates it on
        /// first use.
        /// </summary>
        protected static Logger mErrorLog;

        #region module info storage

        /// <summary>
        /// Each instance keeps what the search that found it read; a later search leaves them as
        /// they are.
        /// </summary>
        protected string mSoftwareVersion = string.Empty;
        protected string mBlueToothAddr = string.Empty;
        protected string mWifiMACAddr = string.Empty;

        #endregion
        #endregion

        #region internal classes

        /// <summary>
        /// Carries one mode request from an Enter*Async call to the worker, and then the worker's
        /// outcome back to the progress handler. ErrorMessage reads "Unknown" until the worker
        /// records a result.
        /// </summary>
        internal class ModeTransitionArgs
        {
            protected DT50DeviceMode mRequestedMode = DT50DeviceMode.Unknown;
            protected bool mSuccess = false;
            protected string mError = "Unknown";
            protected bool mInProgress = false;

            public ModeTransitionArgs(DT50DeviceMode requestedMode)
            {
                mRequestedMode = requestedMode;
            }

            public void ModeTransitionSuccessful()
            {
                mSuccess = true;
                mError = "Success";
            }

            public void ModeTransitionFailed(string error)
            {
                mSuccess = false;
                mError = error;
            }

            public bool InProgress
            {
                get { return mInProgress; }
                // Ignores false, so once the worker marks a request as started it stays started.
                // The worker relies on this to run each request only once, and a new request
                // object is needed for the next transition.
                set { if (value) mInProgress = value; }
            }

            public DT50DeviceMode RequestedMode
            {
                get { return mRequestedMode; }
            }

            public bool Success
            {
                get { return mSuccess; }
            }

            public string ErrorMessage
            {
                get { return mError; }
            }
        }

        /// <summary>
        /// The worker's exit outcome, placed in e.Result for Connection_Complete. Only the two
        /// factories can create it, so a result is either a graceful exit with "Success" or an
        /// error with a message.
        /// </summary>
        protected class ConnectionWorkerResult
        {
            protected bool mGracefulExit = true;
            protected string mErrorMessage = "Success";

            protected ConnectionWorkerResult(bool gracefulExit, string error)
            {
                mGracefulExit = gracefulExit;
                mErrorMessage = error;
            }

            public static ConnectionWorkerResult GracefulExitResult()
            {
                return new ConnectionWorkerResult(true, "Success");
            }

            public static ConnectionWorkerResult ErrorExitResult(string error)
            {
                return new ConnectionWorkerResult(false, error);
            }

            public bool IsGracefulExit
            {
                get { return mGracefulExit; }
            }

            public string ErrorMessage
            {
                get { return mErrorMessage; }
            }
        }
        #endregion

        #region public classes
        /// <summary>
        /// Probes a port for a module outside any connection. Each search runs on one reused
        /// BackgroundWorker, stores what it reads in the fields below, closes the port, and then
        /// builds a handle in the completion handler and raises DT50SearchComplete.
        /// </summary>
        public class DT50Finder
        {
            public delegate void OnDT50SearchComplete(DT50Finder sender, bool isSuccess, DT50Device deviceHandle, string errorMessage);

            public event OnDT50SearchComplete DT50SearchComplete;

            /// <summary>
            /// Created on the first search and reused, with its handlers attached only once. Its
            /// IsBusy flag stops a second search from starting while one runs.
            /// </summary>
            protected BackgroundWorker bwFindDT50;

            /// <summary>
            /// The escape timing and sequence used by every search made by this finder, and copied
            /// into each handle it creates.
            /// </summary>
            protected int mAtEscapeSilenceMs = DT50_DEFAULT_AT_ESCAPESILENCE_MS;
            protected string mAtEscapeSeq = DT50_DEFAULT_AT_ESCSEQ;

            // What the current search reads, handed to the handle it creates.
            protected string mSoftwareVersion = string.Empty;
            protected string mBlueToothAddr = string.Empty;
            protected string mWifiMACAddr = string.Empty;

            public DT50Finder()
            { }

            /// <summary>
            /// Lets the caller replace the default 1100 ms silence and escape string for both the
            /// probe and the handles that result.
            /// </summary>
            public DT50Finder(int escapeSequenceSilenceMs, string escapeSequence)
            {
                mAtEscapeSilenceMs = escapeSequenceSilenceMs;
                mAtEscapeSeq = escapeSequence;
            }
            /// <summary>
            /// Leaves the port's existing line settings unchanged, because the args carry no serial
            /// settings. Returns false without starting if a search is running or the port is null,
            /// and true once the search has been started; the result arrives only through
            /// DT50SearchComplete.
            /// </summary>
            public bool FindDT50Async_BluetoothCom(SerialPort port, bool StayInAtMode = false)
            {
                if (bwFindDT50 != null)
                {
                    if (bwFindDT50.IsBusy)
                    {
                        //cannot run two operations concurrently;
                        return false;
                    }
                }

                if (port == null)
                {
                    return false;
                }

                if (bwFindDT50 == null)
                {
                    //create a new Background worker for the connection
                    bwFindDT50 = new BackgroundWorker();
                    bwFindDT50.DoWork += DT50Finder_DoWork;
                    bwFindDT50.RunWorkerCompleted += DT50Finder_Complete;
                }

                // The port and the stay-in-AT-mode flag travel to the worker in the argument
                // object, which DoWork also returns as e.Result.
                bwFindDT50.RunWorkerAsync(new FindDt50Args(port, StayInAtMode));
                return true;
            }

            /// <summary>
            /// Like the Bluetooth COM variant, except that the given serial settings are applied to
            /// the port before it is opened. A null settings object behaves the same as the
            /// Bluetooth variant.
            /// </summary>
            public bool FindDt50Async_SerialPort(SerialPort port, Dt50SerialSettings serialSettings, bool StayInAtMode = false)
            {
                if (bwFindDT50 != null)
                {
                    if (bwFindDT50.IsBusy)
                    {
                        //cannot run two operations concurrently;
                        return false;
                    }
                }

                if (port == null)
                {
                    return false;
                }

                if (bwFindDT50 == null)
                {
                    //create a new Background worker for the connection
                    bwFindDT50 = new BackgroundWorker();
                    bwFindDT50.DoWork += DT50Finder_DoWork;
                    bwFindDT50.RunWorkerCompleted += DT50Finder_Complete;
                }

                bwFindDT50.RunWorkerAsync(new FindDt50Args(port, serialSettings, StayInAtMode));
                return true;
            }

            /// <summary>
            /// Shared record of one search, holding its inputs and the class, model and error that
            /// were found. DT50Finder_Complete reads it back from e.Result.
            /// </summary>
            protected class FindDt50Args
            {
                protected DT50DeviceClass mDiscoveredClass = DT50DeviceClass.Unknown;
                protected DT50ModelType mDiscoveredModel = DT50ModelType.Unknown;
                protected string mError = "Success";
                protected SerialPort mDevicePort = null;
                protected Dt50SerialSettings mSerialSettings = null;
                protected bool mStayInAtMode = false;

                public FindDt50Args(SerialPort port, bool stayInAtMode)
                {
                    mDevicePort = port;
                    mStayInAtMode = stayInAtMode;
                }

                public FindDt50Args(SerialPort port, Dt50SerialSettings serialSettings, bool stayInAtMode)
                {
                    mDevicePort = port;
                    mSerialSettings = serialSettings;
                    mStayInAtMode = stayInAtMode;
                }

                public bool StayInAtMode
                {
                    get { return mStayInAtMode; }
                }

                public Dt50SerialSettings SerialSettings
                {
                    get { return mSerialSettings; }
                }

                public SerialPort Port
                {
                    get { return mDevicePort; }
                }

                public DT50DeviceClass DiscoveredClass
                {
                    get { return mDiscoveredClass; }
                }

                public DT50ModelType DiscoveredModel
                {
                    get { return mDiscoveredModel; }
                }

                public string ErrorMessage
                {
                    get { return mError; }
                }

                /// <summary>
                /// Resets the error to "Success", so a class recorded after an earlier failure
                /// counts as a clean result.
                /// </summary>
                public void SetDeviceClass(DT50DeviceClass foundClass)
                {
                    mDiscoveredClass = foundClass;
                    mError = "Success";
                }

                /// <summary>
                /// Resets the class to Unknown as well. That is how the completion handler ends up
                /// reporting failure for any error.
                /// </summary>
                public void SetErrorMessage(string error)
                {
                    mDiscoveredClass = DT50DeviceClass.Unknown;
                    mError = error;
                }

                public void SetModelType(DT50ModelType foundModel)
                {
                    mDiscoveredModel = foundModel;
                    mError = "Success";
                }
            }

            /// <summary>
            /// Sequence: apply settings and open the port, wait, send the escape, wait, discard
            /// input, then query the version using the DT50M command set. If the device completes
            /// but does not accept it, the DT50B set is tried. Each query loop reads lines until
            /// the parser says Complete, and a parse error or the time limit throws. Any exception
            /// becomes the search's error message, and the port is closed at the end whatever the
            /// outcome.
            /// </summary>
            protected void DT50Finder_DoWork(object sender, DoWorkEventArgs e)
            {
                FindDt50Args args = e.Argument as FindDt50Args;
                if (args == null)
                {
                    // Builds a placeholder so that e.Result is still set. Its error is "Null Args"
                    // with class Unknown, which the completion handler reports as failure.
                    args = new FindDt50Args(null, false);
                    args.SetErrorMessage("Null Args");
                }
                else
                {
                    // Clears the finder's module-info fields, so values from an earlier search
                    // never reach a new handle. A handle that was already built keeps its own
                    // copies.
                    mSoftwareVersion = mBlueToothAddr = mWifiMACAddr = string.Empty;
                    try
                    {
                        try    //finally block
                        {
                            // Bounds every ReadTo below at 500 ms. A quiet device therefore makes
                            // a read throw TimeoutException, which the loops swallow before
                            // checking their own time limit.
                            args.Port.ReadTimeout = 500;

                            if (args.SerialSettings != null)
                            {
                                args.Port.BaudRate = args.SerialSettings.BaudRate;
                                args.Port.Handshake = args.SerialSettings.FlowControl;
                                args.Port.DataBits = args.SerialSettings.DataBits;
                                args.Port.StopBits = args.SerialSettings.StopBits;
                                args.Port.Parity = args.SerialSettings.SerialParity;
                            }
                            // The port may already be open, for example when the caller opened it.
                            // In that case it is reused as is, although the settings above were
                            // still applied to it.
                            if (!args.Port.IsOpen)
                            {
                                args.Port.Open();
                            }
                            if (!args.Port.IsOpen)
                            {
                                throw new Exception("Failed to open port");
                            }

                            //delay to meet At-escape Quiet timeout requirements
                            Thread.Sleep(mAtEscapeSilenceMs);

                            //Enter AT mode
                            args.Port.Write(mAtEscapeSeq);

                            //delay to meet At-escape Quiet timeout requirements
                            Thread.Sleep(mAtEscapeSilenceMs);

                            //try to find a DT50M device
                            try
                            {
                                // Throws away whatever the escape produced, so that the first line
                                // parsed belongs to the version query.
                                args.Port.ReadExisting();
                            }
                            catch (TimeoutException) { }
                            // From here, every query follows the same pattern. Write the command,
                            // note the start time, then loop feeding each nonempty line to the
                            // message's parser until it reports Complete.
                            AtMessage cmd = AtMessage_M.Create_ReadVersion();
                            args.Port.Write(cmd.Command);
                            DateTime startTime = DateTime.Now;
                            AtMessage.ParseState result = AtMessage.ParseState.Incomplete;
                            string received = "";

                            // The loop ends only on Complete. A ParseError throws at once, and so
                            // does reaching DT50_AT_CHECK_TIMEOUT_MS. A device that stays silent
                            // therefore ends the search with "Timeout when reading Version_M", and
                            // the DT50B query is never tried.
                            while (result != AtMessage.ParseState.Complete)
                            {
                                //look for appropriate responses from the DT50M
                                received = string.Empty;
                                try
                                {
                                    received = args.Port.ReadTo(DT50_AT_RESPONSE_DELIM);
                                }
                                catch (TimeoutException) { }

                                if (!received.Equals(string.Empty))
                                {
                                    result = cmd.parseResponse(received);
                                }

                                if (result.Equals(AtMessage.ParseState.ParseError))
                                {
                                    throw new Exception("Parse Error when reading Version_M");
                                }
                                // The check comes after the read, so with a 500 ms read timeout
                                // and a 500 ms limit, a single timed-out read ends the loop. For
                                // example, if the read starts at t=0 and times out at t=500, 500
                                // >= 500 and the loop throws.
                                if (DateTime.Now - startTime >= TimeSpan.FromMilliseconds(DT50_AT_CHECK_TIMEOUT_MS))
                                {
                                    throw new Exception("Timeout when reading Version_M");
                                }
                            }

                            // Reached when the DT50M version query completed but was not accepted.
                            // Only then is the DT50B query sent, under the same completion and
                            // time rules.
                            if (!cmd.CommandAccepted)
                            {
                                //no response or improper response from DT50M, such as
                                //if the device is already in Data-mode or not connected at all
                                //try to find a DT50B device

                                //Note: we don't need to clear the input queue here, because the 
                                //readto will dispose of any other junk input, including the echo
                                //of the command.
                                AtMessage cmd2 = AtMessage_B.Create_ReadVersion();
                                args.Port.Write(cmd2.Command);
                                startTime = DateTime.Now;
                                result = AtMessage.ParseState.Incomplete;

                                while (result != AtMessage.ParseState.Complete)
                                {
                                    //look for appropriate responses from the DT50B
                                    received = string.Empty;
                                    try
                                    {
                                        received = args.Port.ReadTo(DT50_AT_RESPONSE_DELIM);
                                    }
                                    catch (TimeoutException) { }

                                    if (!received.Equals(string.Empty))
                                    {
                                        result = cmd2.parseResponse(received);
                                    }

                                    if (result.Equals(AtMessage.ParseState.ParseError))
                                    {
                                        throw new Exception("Parse Error when reading Version_B");
                                    }
                                    if (DateTime.Now - startTime >= TimeSpan.FromMilliseconds(DT50_AT_CHECK_TIMEOUT_MS))
                                    {
                                        throw new Exception("Timeout when reading Version_B");
                                    }
                                }
                                // Both command sets completed without being accepted. The class
                                // stays Unknown with error "Success", which the completion handler
                                // turns into "Cannot Determine Device Class".
                                if (!cmd2.CommandAccepted)
                                {
                                    //no response or improper response from the DT50B, DT50M_B
                                    //or the device is already in the Data-mode
                                    args.SetDeviceClass(DT50DeviceClass.Unknown);
                                }
                                else
                                {
                                    // Recording the class before the model matters because
                                    // SetDeviceClass and SetModelType both reset the error to
                                    // "Success". If a later read throws, SetErrorMessage clears
                                    // the class again.
                                    args.SetDeviceClass(DT50DeviceClass.DT50B);

                                    //This should be an DT50B_B.
                                    //The only currently known B module.
                                    args.SetModelType(DT50ModelType.OBS421);

                                    // The first query only proved acceptance. This second one is
                                    // sent to capture the version text, since the reply line that
                                    // follows the echo is read here directly.
                                    cmd2 = AtMessage_B.Create_ReadVersion();
                                    args.Port.Write(cmd2.Command);
                                    startTime = DateTime.Now;
                                    result = AtMessage.ParseState.Incomplete;
                                    while (result != AtMessage.ParseState.Complete)
                                    {
                                        //look for appropriate responses from the DT50B
                                        received = string.Empty;
                                        try
                                        {
                                            received = args.Port.ReadTo(DT50_AT_RESPONSE_DELIM);
                                        }
                                        catch (TimeoutException) { }

                                        if (!received.Equals(string.Empty))
                                        {
                                            result = cmd2.parseResponse(received);
                                        }

                                        if (result.Equals(AtMessage.ParseState.ParseError))
                                        {
                                            throw new Exception("Parse Error when reading Version_B");
                                        }
                                        if (DateTime.Now - startTime >= TimeSpan.FromMilliseconds(DT50_AT_CHECK_TIMEOUT_MS))
                                        {
                                            throw new Exception("Timeout when reading Version_B");
                                        }

                                        // When the parser reports RecCmd, the next line is read
                                        // straight from the port, bypassing the parser, and taken
                                        // as the value. The loop then goes on feeding later lines
                                        // to the parser until it reports Complete.
                                        if (result.Equals(AtMessage.ParseState.RecCmd))
                                        {
                                            mSoftwareVersion = string.Empty;
                                            try
                                            {
                                                // Takes the text after the first colon, then the
                                                // part after its first comma, then the part before
                                                // its first space, and appends a double quote. For
                                                // example, "A:B,C D" becomes C followed by a quote.
                                                // A line with too few parts makes ElementAt throw
                                                // ArgumentOutOfRangeException, which is not a
                                                // timeout, so the whole search fails with that
                                                // message.
                                                mSoftwareVersion = args.Port.ReadTo(DT50_AT_RESPONSE_DELIM).Split(':').ElementAt(1).Split(',').ElementAt(1).Split(' ').ElementAt(0) + "\"";
                                            }
                                            catch (TimeoutException) { }
                                        }
                                    }

                                    cmd2 = AtMessage_B.Create_ReadBLAddress();
                                    args.Port.Write(cmd2.Command);
                                    startTime = DateTime.Now;
                                    result = AtMessage.ParseState.Incomplete;
                                    while (result != AtMessage.ParseState.Complete)
                                    {
                                        //look for appropriate responses from the DT50B
                                        received = string.Empty;
                                        try
                                        {
                                            received = args.Port.ReadTo(DT50_AT_RESPONSE_DELIM);
                                        }
                                        catch (TimeoutException) { }

                                        if (!received.Equals(string.Empty))
                                        {
                                            result = cmd2.parseResponse(received);
                                        }

                                        if (result.Equals(AtMessage.ParseState.ParseError))
                                        {
                                            throw new Exception("Parse Error when reading BlueToothAdd_B");
                                        }
                                        if (DateTime.Now - startTime >= TimeSpan.FromMilliseconds(DT50_AT_CHECK_TIMEOUT_MS))
                                        {
                                            throw new Exception("Timeout when reading BlueToothAdd_B");
                                        }

                                        if (result.Equals(AtMessage.ParseState.RecCmd))
                                        {
                                            mBlueToothAddr = string.Empty;
                                            try
                                            {
                                                // Keeps only the text between the first and second
                                                // colon. For example, "X:Y" gives "Y", and "X:Y:Z"
                                                // also gives "Y". A line with no colon throws and
                                                // fails the search.
                                                mBlueToothAddr = args.Port.ReadTo(DT50_AT_RESPONSE_DELIM).Split(':').ElementAt(1);
                                            }
                                            catch (TimeoutException) { }
                                        }
                                    }

                                    // Unless the caller asked to stay in AT mode, the device is
                                    // told to enter data mode. Any error there is swallowed, so
                                    // the search still succeeds, and the handle is marked DataMode
                                    // regardless.
                                    if (!args.StayInAtMode)
                                    {
                                        //transition to the data-mode if the device is capable
                                        try
                                        {
                                            args.Port.Write(AtMessage_B.Create_EnterDataMode().Command);
                                            // Waits 50 ms so the device's reply to the mode
                                            // command has arrived, and then discards it with
                                            // ReadExisting.
                                            Thread.Sleep(50);
                                            args.Port.ReadExisting();
                                        }
                                        catch (Exception) { }
                                    }
                                }
                            }
                            else
                            {
                                //found and response, its and DT50M of some sort

                                args.SetDeviceClass(DT50DeviceClass.DT50M);

                                //get the software version
                                cmd = AtMessage_M.Create_ReadVersion();
                                // The first DT50M query only showed acceptance, so the version is
                                // queried again to capture its text.
                                args.Port.Write(cmd.Command);
                                startTime = DateTime.Now;
                                result = AtMessage.ParseState.Incomplete;
                                while (result != AtMessage.ParseState.Complete)
                                {
                                    //look for appropriate responses from the DT50M
                                    received = string.Empty;
                                    try
                                    {
                                        received = args.Port.ReadTo(DT50_AT_RESPONSE_DELIM);
                                    }
                                    catch (TimeoutException) { }

                                    if (!received.Equals(string.Empty))
                                    {
                                        result = cmd.parseResponse(received);
                                    }

                                    if (result.Equals(AtMessage.ParseState.ParseError))
                                    {
                                        throw new Exception("Parse Error when reading Version_M");
                                    }
                                    if (DateTime.Now - startTime >= TimeSpan.FromMilliseconds(DT50_AT_CHECK_TIMEOUT_MS))
                                    {
                                        throw new Exception("Timeout when reading Version_M");
                                    }
                                    if (result.Equals(AtMessage.ParseState.RecCmd))
                                    {
                                        mSoftwareVersion = string.Empty;
                                        try
                                        {
                                            // Unlike the DT50B path, the whole line after the echo
                                            // is kept as the version, with no splitting.
                                            mSoftwareVersion = args.Port.ReadTo(DT50_AT_RESPONSE_DELIM);
                                        }
                                        catch (TimeoutException) { }
                                    }
                                }

                                //get the BL address
                                AtMessage cmdBlAddr = AtMessage_M.Create_ReadBLAddress();
                                // Uses its own message object, so its parse state does not mix
                                // with the version query's.
                                args.Port.Write(cmdBlAddr.Command);
                                startTime = DateTime.Now;
                                result = AtMessage.ParseState.Incomplete;
                                while (result != AtMessage.ParseState.Complete)
                                {
                                    //look for appropriate responses from the DT50M
                                    received = string.Empty;
                                    try
                                    {
                                        received = args.Port.ReadTo(DT50_AT_RESPONSE_DELIM);
                                    }
                                    catch (TimeoutException) { }

                                    if (!received.Equals(string.Empty))
                                    {
                                        result = cmdBlAddr.parseResponse(received);
                                    }

                                    if (result.Equals(AtMessage.ParseState.ParseError))
                                    {
                                        throw new Exception("Parse Error when reading BlueToothAdd_M");
                                    }
                                    if (DateTime.Now - startTime >= TimeSpan.FromMilliseconds(DT50_AT_CHECK_TIMEOUT_MS))
                                    {
                                        throw new Exception("Timeout when reading BlueToothAdd_M");
                                    }

                                    if (result.Equals(AtMessage.ParseState.RecCmd))
                                    {
                                        mBlueToothAddr = string.Empty;
                                        try
                                        {
                                            mBlueToothAddr = args.Port.ReadTo(DT50_AT_RESPONSE_DELIM).Split(':').ElementAt(1);
                                        }
                                        catch (TimeoutException) { }
                                    }
                                }

                                // The model reply is matched by substring. If none of the three
                                // names appears, the model stays Unknown but the class is still
                                // DT50M.
                                AtMessage cmdModel = AtMessage_M.Create_ReadModel();
                                args.Port.Write(cmdModel.Command);
                                startTime = DateTime.Now;
                                result = AtMessage.ParseState.Incomplete;
                                while (result != AtMessage.ParseState.Complete)
                                {
                                    //look for appropriate responses from the DT50M
                                    received = string.Empty;
                                    try
                                    {
                                        received = args.Port.ReadTo(DT50_AT_RESPONSE_DELIM);
                                    }
                                    catch (TimeoutException) { }

                                    if (!received.Equals(string.Empty))
                                    {
                                        result = cmdModel.parseResponse(received);
                                    }

                                    if (result.Equals(AtMessage.ParseState.ParseError))
                                    {
                                        throw new Exception("Parse Error when reading Mode_M");
                                    }
                                    // The model line is read only after the echo has been seen.
                                    if (result.Equals(AtMessage.ParseState.RecCmd))
                                    {
                                        try
                                        {
                                            received = args.Port.ReadTo(DT50_AT_RESPONSE_DELIM);
                                        }
                                        catch (TimeoutException) { }
                                        // Tested in order, so a line containing more than one name
                                        // takes the first match, with ODIN-W2 first.
                                        if (received.Contains("ODIN-W2"))
                                        {
                                            args.SetModelType(DT50ModelType.ODIN_W26x);
                                        }
                                        else if (received.Contains("NINA-W1"))
                                        {
                                            args.SetModelType(DT50ModelType.NINA_W15x);

                                            // For NINA-W1 the WiFi address is read here, while the
                                            // model loop is still running, under the same
                                            // Complete-or-throw rules.
                                            AtMessage cmdWifiAddr = AtMessage_M.Create_ReadWIFIAddress();
                                            args.Port.Write(cmdWifiAddr.Command);
                                            startTime = DateTime.Now;
                                            result = AtMessage.ParseState.Incomplete;
                                            while (result != AtMessage.ParseState.Complete)
                                            {
                                                //look for appropriate responses from the DT50M
                                                received = string.Empty;
                                                try
                                                {
                                                    received = args.Port.ReadTo(DT50_AT_RESPONSE_DELIM);
                                                }
                                                catch (TimeoutException) { }

                                                if (!received.Equals(string.Empty))
                                                {
                                                    result = cmdWifiAddr.parseResponse(received);
                                                }

                                                if (result.Equals(AtMessage.ParseState.ParseError))
                                                {
                                                    throw new Exception("Parse Error when reading WIFIAddress_M");
                                                }
                                                if (DateTime.Now - startTime >= TimeSpan.FromMilliseconds(DT50_AT_CHECK_TIMEOUT_MS))
                                                {
                                                    throw new Exception("Timeout when reading WIFIAddress_M");
                                                }

                                                if (result.Equals(AtMessage.ParseState.RecCmd))
                                                {
                                                    mWifiMACAddr = string.Empty;
                                                    try
                                                    {
                                                        mWifiMACAddr = args.Port.ReadTo(DT50_AT_RESPONSE_DELIM).Split(':').ElementAt(1);
                                                    }
                                                    catch (TimeoutException) { }
                                                }
                                            }
                                        }
                                        else if (received.Contains("NINA-B3"))
                                        {
                                            args.SetModelType(DT50ModelType.NINA_B31x);
                                        }
                                    }
                                    // This loop has no parse-driven exit for a reply that never
                                    // reaches Complete other than this time check.
                                    if (DateTime.Now - startTime >= TimeSpan.FromMilliseconds(DT50_AT_CHECK_TIMEOUT_MS))
                                    {
                                        throw new Exception("Timeout when reading Version_M");
                                    }
                                }

                                // Only models with a WiFi radio get this query. For NINA_W15x it
                                // is the second read of the address, and its value replaces the
                                // one read inside the model loop.
                                if (args.DiscoveredModel.Equals(DT50ModelType.ODIN_W26x) || args.DiscoveredModel.Equals(DT50ModelType.NINA_W15x))
                                {
                                    //W2s and N1s both support the WIFI radio
                                    AtMessage cmdWifiAddr = AtMessage_M.Create_ReadWIFIAddress();
                                    args.Port.Write(cmdWifiAddr.Command);
                                    startTime = DateTime.Now;
                                    result = AtMessage.ParseState.Incomplete;
                                    while (result != AtMessage.ParseState.Complete)
                                    {
                                        //look for appropriate responses from the DT50M
                                        received = string.Empty;
                                        try
                                        {
                                            received = args.Port.ReadTo(DT50_AT_RESPONSE_DELIM);
                                        }
                                        catch (TimeoutException) { }

                                        if (!received.Equals(string.Empty))
                                        {
                                            result = cmdWifiAddr.parseResponse(received);
                                        }

                                        if (result.Equals(AtMessage.ParseState.ParseError))
                                        {
                                            throw new Exception("Parse Error when reading WIFIAddress_M");
                                        }
                                        if (DateTime.Now - startTime >= TimeSpan.FromMilliseconds(DT50_AT_CHECK_TIMEOUT_MS))
                                        {
                                            throw new Exception("Timeout when reading WIFIAddress_M");
                                        }

                                        if (result.Equals(AtMessage.ParseState.RecCmd))
                                        {
                                            mWifiMACAddr = string.Empty;
                                            try
                                            {
                                                // Same colon split as the Bluetooth address, so
                                                // "X:Y" stores "Y".
                                                mWifiMACAddr = args.Port.ReadTo(DT50_AT_RESPONSE_DELIM).Split(':').ElementAt(1);
                                            }
                                            catch (TimeoutException) { }
                                        }
                                    }
                                }

                                // Mirrors the DT50B path. The data-mode command is sent, its reply
                                // is discarded after 50 ms, and any failure is swallowed.
                                if (!args.StayInAtMode)
                                {
                                    //transition to the data-mode if the device is capable
                                    try
                                    {
                                        args.Port.Write(AtMessage_M.Create_EnterDataMode().Command);
                                        Thread.Sleep(50);
                                        args.Port.ReadExisting();
                                    }
                                    catch (Exception) { }
                                }
                            }
                        }
                        catch (Exception except)    //catch block
                        {
                            // Any exception in the search, whether from opening the port, a parse
                            // error, a time limit or a split, ends up here. Its message becomes
                            // the error, and the class returns to Unknown.
                            args.SetErrorMessage(except.Message);
                        }
                    }
                    finally
                    {
                        try
                        {
                            // The port is closed after every search, successful or not. A handle
                            // built from it reopens the port in its own worker when ConnectAsync
                            // runs.
                            args.Port.Close();
                        }
                        catch (Exception) { }
                    }
                }
                // Set in every path, including the null-argument case, so the completion handler
                // always receives the args object.
                e.Result = args;
            }

            /// <summary>
            /// Runs when the search worker finishes, through BackgroundWorker's completion event.
            /// It builds a handle only for a known class and otherwise reports failure with the
            /// recorded error.
            /// </summary>
            protected void DT50Finder_Complete(object sender, RunWorkerCompletedEventArgs e)
            {
                FindDt50Args args = e.Result as FindDt50Args;
                if (args != null)
                {
                    if (args.DiscoveredClass.Equals(DT50DeviceClass.DT50B))
                    {
                        // The handle keeps the search's serial settings (none for a Bluetooth COM
                        // port, where its worker uses defaults) and escape sequence.
                        DT50Device deviceHandle = new DT50B(args.Port, args.SerialSettings);
                        // Copies the model and the finder's escape settings and module info into
                        // the new handle. These copies are what the handle's properties later
                        // return.
                        deviceHandle.UpdateModelType(args.DiscoveredModel);
                        deviceHandle.mAtEscapeSeq = mAtEscapeSeq;
                        deviceHandle.mAtEscapeSilenceMs = mAtEscapeSilenceMs;
                        deviceHandle.mSoftwareVersion = mSoftwareVersion;
                        deviceHandle.mBlueToothAddr = mBlueToothAddr;
                        deviceHandle.mWifiMACAddr = mWifiMACAddr;

                        // The mode is set from the caller's flag, not from what the device did,
                        // because the data-mode command's outcome was ignored during the search.
                        if (args.StayInAtMode)
                        {
                            deviceHandle.UpdateMode(DT50DeviceMode.AtMode);
                        }
                        else
                        {
                            deviceHandle.UpdateMode(DT50DeviceMode.DataMode);
                        }
                        // On success the error text passed along is "Success", since setting the
                        // class and model reset it.
                        nofityFindComplete(true, deviceHandle, args.ErrorMessage);
                    }
                    else if (args.DiscoveredClass.Equals(DT50DeviceClass.DT50M))
                    {
                        DT50Device deviceHandle = new DT50M(args.Port, args.SerialSettings);
                        deviceHandle.UpdateModelType(args.DiscoveredModel);
                        deviceHandle.mAtEscapeSeq = mAtEscapeSeq;
                        deviceHandle.mAtEscapeSilenceMs = mAtEscapeSilenceMs;
                        deviceHandle.mSoftwareVersion = mSoftwareVersion;
                        deviceHandle.mBlueToothAddr = mBlueToothAddr;
                        deviceHandle.mWifiMACAddr = mWifiMACAddr;

                        if (args.StayInAtMode)
                        {
                            deviceHandle.UpdateMode(DT50DeviceMode.AtMode);
                        }
                        else
                        {
                            deviceHandle.UpdateMode(DT50DeviceMode.DataMode);
                        }
                        nofityFindComplete(true, deviceHandle, args.ErrorMessage);
                    }
                    else
                    {
                        // A search that ended on an error hands that error on; a device that
                        // refused both command sets has no class.
                        nofityFindComplete(false, null, args.ErrorMessage.Equals("Success") ? "Cannot Determine Device Class" : args.ErrorMessage);
                    }
                }
                else
                {
                    nofityFindComplete(false, null, args.ErrorMessage);
                }
            }

            /// <summary>
            /// Raises the event only when someone subscribed. A search with no subscriber finishes
            /// silently, and any handle it built is discarded.
            /// </summary>
            protected void nofityFindComplete(bool isSuccess, DT50Device handle, string errorMessage)
            {
                if (DT50SearchComplete != null)
                {
                    DT50SearchComplete(this, isSuccess, handle, errorMessage);
                }
            }
        }
        #endregion

        #region Event Delagates
        /// <summary>
        /// Delegates for the device's events. Each passes the device as sender, so one handler can
        /// serve several devices.
        /// </summary>
        public delegate void OnDT50ModeChangedDelegate(DT50Device sender, DT50DeviceMode newMode);
        public delegate void OnDT50ConnectionStateChanged(DT50Device sender, DT50ConnectionState newState);
        public delegate void OnDT50ErrorMessageDelegate(DT50Device sender, string error);
        public delegate void OnDT50ReceivedDataDelegate(DT50Device sender, string data);
        public delegate void OnDT50ReceivedAtEventDelegate(DT50Device sender, string atModeUnsolicitedEvent);
        public delegate void OnDT50ReceivedAtResponseDelegate(DT50Device sender, AtMessage commandResult);

        #endregion

        #region Events
        /// <summary>
        /// Raised through the Notify methods below. Events that come from the worker are raised by
        /// the progress handler, on the synchronization context current when ConnectAsync started
        /// the worker, where there is one.
        /// </summary>
        public event OnDT50ModeChangedDelegate OnModeChanged;
        public event OnDT50ConnectionStateChanged OnConnectionStateChanged;
        public event OnDT50ErrorMessageDelegate OnErrorMessage;
        public event OnDT50ReceivedDataDelegate OnReceivedData;
        public event OnDT50ReceivedAtEventDelegate OnUnsolicitedAtEvent;
        public event OnDT50ReceivedAtResponseDelegate OnAtCommandReceiveComplete;
        #endregion

        #region event notifications
        /// <summary>
        /// Raised after the worker finished with one command, with the same AtMessage object whose
        /// parse state shows Complete, ParseError or Timeout.
        /// </summary>
        protected void NotifyAtReceiveCompelte(AtMessage commandResult)
        {
            if(OnAtCommandReceiveComplete != null)
            {
                OnAtCommandReceiveComplete(this, commandResult);
            }
        }

        /// <summary>
        /// Raised for each line that arrives in AT mode while no command is waiting, one line per
        /// call with the delimiter removed.
        /// </summary>
        protected void NotifyAtEvent(string atEvent)
        {
            if (OnUnsolicitedAtEvent != null)
            {
                OnUnsolicitedAtEvent(this, atEvent);
            }
        }

        /// <summary>
        /// Raised with each chunk that ReadExisting returned in data mode. A chunk can hold part of
        /// a message or several messages.
        /// </summary>
        protected void NotifyRecievedData(string data)
        {
            if (OnReceivedData != null)
            {
                OnReceivedData(this, data);
            }
        }

        /// <summary>
        /// Logs before raising the event, so the file gets the entry even when no handler is
        /// attached or a handler throws.
        /// </summary>
        protected void NotifyErrorMessage(string message)
        {
            logErrorToFile("Error", message);

            if (OnErrorMessage != null)
            {
                OnErrorMessage(this, message);
            }
        }

        protected void NotifyModeChanged(DT50DeviceMode newMode)
        {
            if(OnModeChanged != null)
            {
                OnModeChanged(this, newMode);
            }
        }

        protected void NotifyConnectionStateChanged(DT50ConnectionState newState)
        {
            if(OnConnectionStateChanged != null)
            {
                OnConnectionStateChanged(this, newState);
            }
        }
        #endregion

        #region Getters/Setters

        /// <summary>
        /// Raises the event only on a real change. For example, calling it with Connecting while
        /// already Connecting does nothing.
        /// </summary>
        protected void UpdateConnectionState(DT50ConnectionState newConnectionState)
        {
            if (!newConnectionState.Equals(mConnectionState))
            {
                mConnectionState = newConnectionState;
                NotifyConnectionStateChanged(mConnectionState);
            }
        }

        /// <summary>
        /// Same change-only rule as UpdateConnectionState, raising OnModeChanged.
        /// </summary>
        protected void UpdateMode(DT50DeviceMode newMode)
        {
            if (!newMode.Equals(mCurrentMode))
            {
                mCurrentMode = newMode;
                NotifyModeChanged(mCurrentMode);
            }
        }

        protected void UpdateModelType(DT50ModelType type)
        {
            if (!mModelType.Equals(type))
            {
                mModelType = type;
            }
        }
        #endregion

        /// <summary>
        /// Writes only when ErrorLogToFile is on, creating the shared static logger on first use
        /// under ERROR_LOG_NAME.
        /// </summary>
        protected void logErrorToFile(string tag, string message)
        {
            if (mErrorLogToFile)
            {
                if (mErrorLog == null)
                {
                    mErrorLog = Logger.getInstance(ERROR_LOG_NAME);
                }
                mErrorLog.log(tag, message);
            }
        }

        /// <summary>
        /// Runs the connection on the worker thread. It opens the port if needed, reports
        /// connected, then loops until cancelled. Each pass either runs a pending mode transition
        /// or services the current mode. Every outcome reaches the caller through ReportProgress
        /// codes, and the port is closed on exit whatever the cause.
        /// </summary>
        protected virtual void Connection_DoWork(object sender, DoWorkEventArgs e)
        {
            try    //finally block
            {
                BackgroundWorker bw = sender as BackgroundWorker;
                DateTime startTime;

                string lastSerialData = string.Empty;
                DT50DeviceMode modeRequested = DT50DeviceMode.Unknown;
                string stringToSend = string.Empty;
                AtMessage atMessageSent = null;
                AtMessage.ParseState result = AtMessage.ParseState.Incomplete;

                bool requestInProgress = false;
                ModeTransitionArgs request = null;

                // Settings apply only when this worker opens the port itself. A port that is
                // already open keeps its settings, and mSerialSettings may stay null.
                if (!mPort.IsOpen)
                {
                    //set up the port with the default settings
                    if (mSerialSettings == null)
                    {
                        //use default setting
                        mSerialSettings = new Dt50SerialSettings();
                    }

                    // Bounds each ReadTo in AT mode at 500 ms, so an incomplete line ends a read
                    // attempt rather than blocking the loop.
                    mPort.ReadTimeout = 500;
                    mPort.BaudRate = mSerialSettings.BaudRate;
                    mPort.Parity = mSerialSettings.SerialParity;
                    mPort.DataBits = mSerialSettings.DataBits;
                    mPort.StopBits = mSerialSettings.StopBits;
                    mPort.Handshake = mSerialSettings.FlowControl;

                    try
                    {
                        mPort.Open();
                        if (!mPort.IsOpen)
                        {
                            throw new Exception("Port did not open properly");
                        }
                    }
                    catch (Exception)
                    {
                        // Any open failure is replaced by this message, which reaches
                        // Connection_Complete as the error and then sets the state back to
                        // Disconnected.
                        throw new Exception("Failed to open serial port");
                    }
                }

                // Reported only after the port is open, so Connected always means an open port.
                // The state was already Connecting, so this report is a real change.
                bw.ReportProgress(WORKER_EVENT_CONNECTED);

                // Cancellation is checked once per pass. A disconnect therefore waits for the
                // current read, sleep or command wait to finish, and the port closes in finally.
                while (!bw.CancellationPending)
                {
                    requestInProgress = false;

                    // Only the reference is taken under the lock; the transition itself runs
                    // outside it. That way the Enter*Async calls and the progress handler never
                    // wait on device I/O.
                    lock (Lock_RequestModeTransition)
                    {
                        if (mRequestModeTransition != null)
                        {
                            requestInProgress = true;
                            modeRequested = mRequestModeTransition.RequestedMode;
                            request = mRequestModeTransition;
                        }
                    }

                    if (requestInProgress)
                    {
                        // The request object stays set until the progress handler clears it on the
                        // UI side, so this loop sees the same request on several passes; the
                        // InProgress flag makes sure the transition runs only once per request. The
                        // request taken under the lock is used throughout, since the handler may
                        // clear the field meanwhile.
                        if (!request.InProgress)
                        {
                            request.InProgress = true;

                            //start a mode transition operation
                            bool success = false;
                            // Any exception is reported as an error event, and success stays
                            // false. One failed transition can thus produce two notifications: the
                            // exception's message and "Failed to set DT50 Mode: Unknown Reason".
                            if (modeRequested.Equals(DT50DeviceMode.AtMode))
                            {
                                try
                                {
                                    success = Async_AtModeTransition();
                                }
                                catch (Exception error)
                                {
                                    bw.ReportProgress(WORKER_EVENT_ERROR, error.Message);
                                }
                            }
                            else if (modeRequested.Equals(DT50DeviceMode.DataMode))
                            {
                                try
                                {
                                    success = Async_DataModeTransition();
                                }
                                catch (Exception error)
                                {
                                    bw.ReportProgress(WORKER_EVENT_ERROR, error.Message);
                                }
                            }

                            // Every failure, including an exception, is recorded with the same
                            // fixed reason, so the specific cause appears only in the separate
                            // error event.
                            if (success)
                            {
                                request.ModeTransitionSuccessful();
                            }
                            else
                            {
                                request.ModeTransitionFailed("Unknown Reason");
                            }

                            // Passes the request object itself. The handler applies the mode and
                            // clears the pending slot, and until then later passes skip it because
                            // InProgress is set.
                            bw.ReportProgress(WORKER_EVENT_MODETRANSRESULT, request);
                        }
                    }
                    else
                    {
                        // Mode is read fresh on each pass, so a transition takes effect once the
                        // progress handler has applied the new mode.
                        if (mCurrentMode.Equals(DT50DeviceMode.DataMode))
                        {
                            //read all the available serial port input
                            //if there is any input, notify the user
                            lastSerialData = string.Empty;
                            try
                            {
                                // Takes everything buffered at once. An empty result means nothing
                                // arrived during the last sleep, and nothing is reported.
                                lastSerialData = mPort.ReadExisting();
                            }
                            catch (TimeoutException) { }

                            if (!lastSerialData.Equals(string.Empty))
                            {
                                string toNotify = string.Copy(lastSerialData);
                                bw.ReportProgress(WORKER_EVENT_DATA, toNotify);
                            }

                            //clear any data to send into temp storage to avoid long processing delays
                            lock (mDataQueue)
                            {
                                // Only the head item is taken, under the lock, and written after
                                // the lock is released. A slow write therefore does not block
                                // SendSerialDataAsync.
                                if (mDataQueue.Count > 0)
                                {
                                    stringToSend = mDataQueue[0];
                                    mDataQueue.RemoveAt(0);
                                }
                            }

                            //send any data to the device
                            if (!stringToSend.Equals(string.Empty))
                            {
                                // Written raw, with no delimiter added, so callers include any
                                // line ending they need.
                                mPort.Write(stringToSend);
                                stringToSend = string.Empty;
                            }

                            //delay to allow execution time for UI methods to execute and to allow data to appear in the buffer
                            Thread.Sleep(mDataModeThreadSleepMs);
                        }
                        else if (mCurrentMode.Equals(DT50DeviceMode.AtMode))
                        {
                            //read the latest serial data response and pass it back to the user
                            //this includes actual responses to commands and unsolicited events from the device
                            lastSerialData = string.Empty;
                            try
                            {
                                // Drains complete lines while bytes are waiting, reporting each as
                                // an unsolicited event. If the buffered bytes lack the delimiter,
                                // ReadTo times out and the catch ends the drain for this pass.
                                while (mPort.BytesToRead > 0)
                                {
                                    lastSerialData = mPort.ReadTo(DT50_AT_RESPONSE_DELIM);

                                    string toNotify = string.Copy(lastSerialData);
                                    bw.ReportProgress(WORKER_EVENT_ATEVENT, toNotify);
                                }
                            }
                            catch (TimeoutException) { }

                            // One command per pass at most. Any others wait for later passes, each
                            // separated by mAtModeThreadSleepMs.
                            lock (mCommandQueue)
                            {
                                if (mCommandQueue.Count > 0)
                                {
                                    atMessageSent = mCommandQueue[0];
                                    mCommandQueue.RemoveAt(0);
                                }
                                else
                                {
                                    atMessageSent = null;
                                }
                            }

                            if (atMessageSent != null)
                            {
                                //clear the serial input buffer to ignore any spontaneous events that have arrived
                                try
                                {
                                    // Discards anything that arrived after the drain above, so the
                                    // parser sees only lines produced by the command it sent.
                                    mPort.ReadExisting();
                                }
                                catch (TimeoutException) { }

                                //send the command to the device
                                mPort.Write(atMessageSent.Command);

                                startTime = DateTime.Now;

                                result = AtMessage.ParseState.Incomplete;

                                // Ends on Complete, ParseError or Timeout. Unlike the finder,
                                // nothing is thrown here, so a bad reply does not end the
                                // connection and the message's state carries the outcome.
                                while (!result.Equals(AtMessage.ParseState.Complete)
                                    && !result.Equals(AtMessage.ParseState.ParseError)
                                    && !result.Equals(AtMessage.ParseState.Timeout))
                                {
                                    lastSerialData = string.Empty;
                                    try
                                    {
                                        // Every read error is swallowed, not only timeouts. A
                                        // failing port therefore shows up as this command timing
                                        // out.
                                        lastSerialData = mPort.ReadTo(DT50_AT_RESPONSE_DELIM);
                                    }
                                    catch (Exception) { }

                                    if (!lastSerialData.Equals(string.Empty))
                                    {
                                        //pass the line of data into the command for parsing
                                        result = atMessageSent.parseResponse(lastSerialData);
                                    }

                                    // The limit is the timeout given when this command was
                                    // queued.
                                    if (DateTime.Now - startTime >= TimeSpan.FromMilliseconds(atMessageSent.mResponseTimeoutMs))
                                    {
                                        // The message records the timeout itself, and the Timeout
                                        // state ends the loop. The message is then reported as an
                                        // AT response like a completed one.
                                        atMessageSent.responseTimedOut();
                                        result = AtMessage.ParseState.Timeout;
                                    }
                                }
                                //notify the parent thread and move on
                                bw.ReportProgress(WORKER_EVENT_ATRESPONSE, atMessageSent);
                            }

                            //delay to allow execution time for UI methods to execute and to allow data to appear in the buffer
                            Thread.Sleep(mAtModeThreadSleepMs);
                        }
                        else
                        {
                            // Leaves the loop through the outer catch, so the worker ends with an
                            // error result and Connection_Complete disconnects.
                            throw new Exception("Unknown Device Mode");
                        }
                    }
                }
                //exited due to cancellation pending
                e.Result = ConnectionWorkerResult.GracefulExitResult();
            }
            catch (Exception error)
            {
                // Any exception that escapes the loop ends the connection. Examples are the port
                // open failure, a write failure in either mode, and the unknown mode.
                e.Result = ConnectionWorkerResult.ErrorExitResult(error.Message);
            }
            finally
            {
                // Runs after the result is set on every exit path, including cancellation, so a
                // disconnected device never leaves the port open.
                try { mPort.Close(); }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Turns worker codes back into state changes and events. Each payload is cast to the type
        /// its code carries, and a payload of the wrong type becomes an error message rather than
        /// an exception.
        /// </summary>
        protected virtual void Connection_ProgressEvent(object sender, ProgressChangedEventArgs e)
        {
            if (e.ProgressPercentage == WORKER_EVENT_CONNECTED)
            {
                UpdateConnectionState(DT50ConnectionState.Connected);
            }
            else if (e.ProgressPercentage == WORKER_EVENT_ATRESPONSE)
            {
                AtMessage atSent = e.UserState as AtMessage;
                if (atSent != null)
                {
                    NotifyAtReceiveCompelte(atSent);
                }
                else
                {
                    NotifyErrorMessage("Null At Response from worker thread");
                }
            }
            else if (e.ProgressPercentage == WORKER_EVENT_DATA)
            {
                string data = e.UserState as string;
                if (data != null)
                {
                    NotifyRecievedData(data);
                }
                else
                {
                    NotifyErrorMessage("Null Data-Mode data received from worker thread");
                }
            }
            else if (e.ProgressPercentage == WORKER_EVENT_MODETRANSRESULT)
            {
                ModeTransitionArgs newMode = e.UserState as ModeTransitionArgs;
                if (newMode != null)
                {
                    if (newMode.Success)
                    {
                        // Only here does the mode change after a connection-time transition. For
                        // example, a successful AtMode request switches the worker to its AT-mode
                        // branch on its next pass.
                        UpdateMode(newMode.RequestedMode);
                    }
                    else
                    {
                        NotifyErrorMessage("Failed to set DT50 Mode: " + newMode.ErrorMessage);
                    }
                }
                else
                {
                    NotifyErrorMessage("Failed to read results from ModeTransitionRequest");
                }

                // Cleared on every result, including failures and unreadable payloads, so a new
                // Enter*Async call can be accepted afterwards.
                lock (Lock_RequestModeTransition)
                {
                    mRequestModeTransition = null;
                }
            }
            else if (e.ProgressPercentage == WORKER_EVENT_ATEVENT)
            {
                string atEvent = e.UserState as string;
                if (atEvent != null)
                {
                    NotifyAtEvent(atEvent);
                }
                else
                {
                    NotifyErrorMessage("Null AT-Event response received from worker thread");
                }
            }
            else if (e.ProgressPercentage == WORKER_EVENT_ERROR)
            {
                string message = e.UserState as string;
                if (message != null)
                {
                    NotifyErrorMessage(message);
                }
                else
                {
                    NotifyErrorMessage("Unknown Error from Device");
                }
            }
        }

        /// <summary>
        /// Runs once the worker has exited and closed the port. It reports any non-graceful exit,
        /// then always sets Disconnected, which lets ConnectAsync start again.
        /// </summary>
        protected virtual void Connection_Complete(object sender, RunWorkerCompletedEventArgs e)
        {
            ConnectionWorkerResult result = e.Result as ConnectionWorkerResult;
            if (result != null)
            {
                if (!result.IsGracefulExit)
                {
                    NotifyErrorMessage("Fatal Error in Connection Worker: " + result.ErrorMessage);
                }
            }
            else
            {
                NotifyErrorMessage("Fatal Error in Connection Worker: Unknown Error");
            }

            UpdateConnectionState(DT50ConnectionState.Disconnected);
        }

        /// <summary>
        /// Protected, so instances come only from subclasses such as those built by the factories
        /// and the finder.
        /// </summary>
        protected DT50Device() { }

    }
}
