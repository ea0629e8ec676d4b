using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Collections;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Globalization;
using Common;

namespace Galrotro.SingleInstance
{
    /// <summary>
    /// The delegate is used to create an instance of ISingleInstance using
    /// the specified callback.
    /// </summary>
    public delegate ISingleInstance RetrieveInstance();

    /// <summary>
    /// SingleInstance interface. Contains two events used for
    /// communication between instances of the client application.
    /// </summary>
    public interface ISingleInstance
    {
        /// <summary>
        /// Event handler for receiving a message from other instances
        /// of the client application.
        /// </summary>
        /// <param name="e"></param>
        void OnMessageReceived(MessageEventArgs e);

        /// <summary>
        /// Event handler for receiving an event about a new instance of
        /// the client application.
        /// </summary>
        /// <param name="e"></param>
        void OnNewInstanceCreated(MessageEventArgs e);
    }

    /// <summary>
    /// A named mutex decides which process is first. The first process hosts the proxy on an IPC
    /// server channel. Later processes connect as clients and announce themselves to it.
    /// </summary>
    public class Tracker : IDisposable
    {
		/// <summary>
		/// The logger, the channel and the name are static, so every Tracker in the process shares
		/// them, and each new constructor overwrites them.
		/// </summary>
		private static LoggerInstance logger = null;

        private bool disposed = false;
        private Mutex singleInstanceMutex;
        private bool isFirstInstance = false;
        private static IChannel ipcChannel;

        private static string name;

        private SingleInstanceProxy proxy;

        /// <summary>
        /// Gives the native OS thread id for the announcement message, not the managed thread id.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();

        /// <summary>
        /// Gets the IPC channel, null if the current instance is not the first.
        /// </summary>
        public static IChannel IpcChannel
        {
            get
            {
                return ipcChannel;
            }
        }

        /// <summary>
        /// Gets the name. This value is to be uniqe
        /// </summary>
        public static string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Checks if the current instance is the first instance
        /// </summary>
        /// <value><c>true</c> if it is first instance; otherwise, <c>false</c>.</value>
        /// <exception cref="System.ObjectDisposedException">On disposed object.</exception>
        public bool IsFirstInstance
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException(
                        "Tracker object already disposed.");
                }

                return this.isFirstInstance;
            }
        }

        /// <summary>
        /// Gets the internaly created object.
        /// </summary>
        /// <value>The enforcer.</value>
        /// <remarks>
        /// Using the object, you can fire events of the given instance.
        /// </remarks>
        /// <exception cref="System.ObjectDisposedException">Raised if the object
        /// already disposed.</exception>
        public ISingleInstance Enforcer
        {
            get
            {
                if (this.disposed)
                {
                    throw new ObjectDisposedException(
                        "Tracker object already disposed.");
                }
                return this.proxy.Instance;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="name">Unique name of an object within the domain.</param>
        /// <param name="instance">Callback delegate which returns the object.</param>
        /// <exception cref="ArgumentNullException">
        /// Raised if parameters name or instance are null.</exception>
        /// <exception cref="SingleInstanceException">Raised for internal exceptions</exception>
        public Tracker(LoggerInstance loggerInstance, string name, RetrieveInstance instance)
        {
			// The logger is stored before validation, so the catch block and Dispose can log.
			logger = loggerInstance;

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name",
                    "name cannot be null or empty.");
            }

            if (instance == null)
            {
                throw new ArgumentNullException("instance",
                    "instance cannot be null.");
            }

            try
            {
                string proxyObjectName = "SingleInstanceProxy";

                string ipcClientChannelUrl = "ipc://" + name + "/" +
                    proxyObjectName;

                logger.WriteLine(UserInfo());

                //name must be know even for clients in order to find the mutex.
                Tracker.name = name;

                // Everyone gets full control, so other users' processes can open the mutex. The
                // deny entries for ChangePermissions and Delete override that allow, so those
                // processes cannot alter or remove the mutex.
                SecurityIdentifier worldSid;
                worldSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

                MutexSecurity mSec = new MutexSecurity();

                MutexAccessRule rule = new MutexAccessRule(worldSid,
                    MutexRights.FullControl, AccessControlType.Allow);
                mSec.AddAccessRule(rule);

                rule = new MutexAccessRule(worldSid, MutexRights.ChangePermissions,
                    AccessControlType.Deny);
                mSec.AddAccessRule(rule);

                rule = new MutexAccessRule(worldSid, MutexRights.Delete,
                    AccessControlType.Deny);
                mSec.AddAccessRule(rule);

                // The mutex is requested as owned. isFirstInstance is true only when this call
                // created the named mutex. It is held until Dispose closes it, and while it exists
                // later callers take the client path.
                this.singleInstanceMutex = new Mutex(true, name,
                    out this.isFirstInstance, mSec);

                if (isFirstInstance)
                {
                    logger.WriteLine("Mutex created, first instance!");

                    // The channel must exist before the proxy is published on it.
                    CreateServerChannel(name, proxyObjectName);

                    // The callback runs only in the first instance. Other instances reach that
                    // object through the proxy.
                    ISingleInstance given = instance();

                    if (given == null)
                    {
                        throw new InvalidOperationException(
                            "Must return an ISingleInstance object.");
                    }

                    this.proxy = new SingleInstanceProxy(given);

                    // This publishes this particular proxy under the object URI that clients
                    // request.
                    RemotingServices.Marshal(this.proxy,
                        proxyObjectName);
                }
                else
                {
                    logger.WriteLine("Create IPC client channel=" +
                        ipcClientChannelUrl);

                    ipcChannel = new IpcClientChannel();
                    ChannelServices.RegisterChannel(ipcChannel, false);

                    // GetObject only builds a transparent proxy. A missing server shows up on the
                    // first remote call below, and the catch block turns it into a
                    // SingleInstanceException.
                    this.proxy = (SingleInstanceProxy)Activator.GetObject(
                        typeof(SingleInstanceProxy), ipcClientChannelUrl);

                    ISingleInstance obj = this.proxy.Instance;
                    // An example message is "*PID=0042|TID=1234|TIME=13:05:07:123|MSG=Not the
                    // first instance!". D4 pads ids to at least four digits.
                    obj.OnNewInstanceCreated(new MessageEventArgs(
                        "*PID=" + Process.GetCurrentProcess().Id.ToString("D4", CultureInfo.InvariantCulture)
                        + "|TID=" + GetCurrentThreadId().ToString("D4", CultureInfo.InvariantCulture)
                        + "|TIME=" + DateTime.Now.ToString("HH:mm:ss:fff", CultureInfo.InvariantCulture)
                        + "|MSG=Not the first instance!"));
                }
            }
            catch (Exception ex)
            {
                logger.WriteLine(ex.ToString());
                // This releases the mutex and channel acquired before the failure, so the name is
                // not left held. The original error is kept as the inner exception.
                this.Dispose();
                throw new SingleInstanceException(
                    "Failed to instantiate a new Tracker.", ex);
            }
        }

        /// <summary>
        /// Destructor.
        /// </summary>
        ~Tracker()
        {
            // With false, only the disposed flag is set. The mutex and channel are not touched
            // from the finalizer thread.
            this.Dispose(false);
        }

        /// <summary>
        /// Public dispose method that calls Dispose(bool).
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleans all unmanaged resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Cleanup errors are logged and swallowed, so disposed is still set and
                    // Dispose never throws.
                    try
                    {
                        logger.WriteLine("Dispose entered");

                        if (null != this.singleInstanceMutex)
                        {
                            logger.WriteLine("Dispose: Close Mutex");
                            this.singleInstanceMutex.Close();
                            this.singleInstanceMutex = null;
                        }

                        if (null != ipcChannel)
                        {
                            logger.WriteLine("Dispose: Unregister Channel");
                            // The channel is static, so this unregisters it for every Tracker in
                            // the process.
                            ChannelServices.UnregisterChannel(ipcChannel);
                            ipcChannel = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.WriteLine(ex.ToString());
                    }
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// Sends a message to the first instance. Make sure that the receiving
        /// instance fired the event OnMessageReceived.
        /// </summary>
        /// <remarks>
        /// This method uses .NET remoting to transfer the message.
        /// </remarks>
        /// <param name="message">The message.</param>
        /// <exception cref="ObjectDisposedException">Raised if the object has
        /// been already disposed.</exception>
        /// <exception cref="SingleInstanceException">Raised on internal errors.</exception>
        public void SendMessageToFirstInstance(object message)
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(
                    "Tracker object already disposed.");
            }

            // The channel is static, so disposing any Tracker in the process makes sending fail
            // here.
            if (null == ipcChannel)
            {
                throw new InvalidOperationException(
                    "No channel, can't send messages.");
            }

            try
            {
                // A null message throws here and is wrapped in SingleInstanceException.
                logger.WriteLine("Send " + message.ToString());

                // In the first instance the proxy is local and the call runs in-process. Elsewhere
                // it crosses the IPC channel.
                this.proxy.Instance.OnMessageReceived(
                    new MessageEventArgs(message));
            }
            catch (Exception ex)
            {
                logger.WriteLine("Can't send message to first instance.");
                throw new SingleInstanceException(
                    "Can't send message to the first instance.", ex);
            }
        }

        private static void CreateServerChannel(string portName,
            string proxyObjectName)
        {
            IDictionary ipcProperties = new Hashtable();
            // The port name is the tracker name, which matches the host part of the client URL.
            ipcProperties["portName"] = portName;

            // Low limits which types the server will deserialize. Message arguments must be types
            // allowed at that level.
            ipcProperties["typeFilterLevel"] = "Low";

            System.Security.Principal.SecurityIdentifier sid =
                WindowsIdentity.GetCurrent().User;
            DiscretionaryAcl dacl = new DiscretionaryAcl(false, false, 3);

            // Only LocalSystem, built-in Users and the current user get entries. Accounts outside
            // these get no access to the pipe.
            dacl.AddAccess(AccessControlType.Allow,
              new System.Security.Principal.SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
              0x1F01FF, InheritanceFlags.None, PropagationFlags.None);

            dacl.AddAccess(AccessControlType.Allow,
              new System.Security.Principal.SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
              0x1F01FF, InheritanceFlags.None, PropagationFlags.None);

            dacl.AddAccess(AccessControlType.Allow, sid, 0x1F01FF,
              InheritanceFlags.None, PropagationFlags.None);

            // Owner and group are both the current user.
            CommonSecurityDescriptor securityDescriptor =
              new CommonSecurityDescriptor(false, false,
              ControlFlags.None, sid, sid, null, dacl);

            logger.WriteLine("Create IpcServerChannel " + portName);

            BinaryServerFormatterSinkProvider binarySinkProvider =
                new BinaryServerFormatterSinkProvider();
            binarySinkProvider.TypeFilterLevel = TypeFilterLevel.Low;

            ipcChannel = new IpcServerChannel(ipcProperties, binarySinkProvider, securityDescriptor);
            ChannelServices.RegisterChannel(ipcChannel, false);

            logger.WriteLine("RegisterWellKnownServiceType=" + proxyObjectName);

            RemotingConfiguration.RegisterWellKnownServiceType(
                typeof(SingleInstanceProxy), proxyObjectName,
                WellKnownObjectMode.Singleton);

            logger.WriteLine("CreateServerChannel done");
        }

        /// <summary>
        /// Retrieves security and user info.
        /// </summary>
        /// <returns></returns>
        private static string UserInfo()
        {
			// The placeholder numbers match the argument order below. {9} receives the process
			// session id.
			string s = @"
OS Version    : {10}
Domain        : {5}
UserName      : {6}
Machine       : {7} 
.NET Version  : {8}
User          : {0}
Owner         : {1}; 
Authent-Type  : {2}, 
Impersonation : {3}
Roles         : {4}
SID           : {9}";

            try
            {
				string roles = string.Empty;
				AppDomain domain = Thread.GetDomain();			
				// This must run before Thread.CurrentPrincipal is read, or the cast to
				// WindowsPrincipal fails. It changes the policy for the whole AppDomain.
				domain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
				WindowsPrincipal CurrentPrincipal =
					(WindowsPrincipal)Thread.CurrentPrincipal;

				Array builtInRoles = Enum.GetValues(typeof(WindowsBuiltInRole));
				foreach (object role in builtInRoles)
				{
					// Some roles can throw on lookup. Catching per role keeps the remaining roles
					// in the list.
					try
					{
						if (CurrentPrincipal.IsInRole((WindowsBuiltInRole)role))
						{
							roles += role + " ";
						}
					}
					catch
					{
						roles += string.Format("{0}: Could not obtain role. ", role);
					}
				}

				WindowsIdentity wi = WindowsIdentity.GetCurrent();
				s = string.Format(s,
					wi.User,
					wi.Owner.ToString(),
					wi.AuthenticationType,
					wi.ImpersonationLevel,
					roles, 
					Environment.UserDomainName,  
					Environment.UserName,  
					Environment.MachineName, 
					Environment.Version.ToString(), 
					Process.GetCurrentProcess().SessionId.ToString(),
					Environment.OSVersion.ToString());
				return s;
            }
            catch (Exception e)
            {
                // Errors are returned as text, so logging user info never aborts the constructor.
                return string.Format("Error in UserInfo-2: {0}", e.Message);
            }
        }
    }
}
