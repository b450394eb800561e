using OBMETRO.SmartCard.Client.Plugins.Json;
using System;

namespace OBMETRO.SmartCard.Client.Plugins
{
	[System.ComponentModel.Description("Abstract class to sub class from for an Online Data Plugin. Use this class if you are going to use a Sync type service.")]
	public abstract class ClientOnlineBase : ClientDataBase, IClientPluginBase, IClientDataBase, IClientOnlineBase
	{
		/// <summary>
		/// A new plugin starts Disabled, and no event fires until the status actually changes.
		/// </summary>
		OnlineStatus _status = OnlineStatus.Disabled;

		protected ClientOnlineBase() { }

		public abstract bool AuthenticateUserPassword(System.Guid stationID, string userName, string password);


		/// <summary>
		/// Checks the currently installed version and returns online versions that are different.
		/// </summary>
		public abstract Plugins.ComponentVersionInfo[] CheckVersions(Plugins.ComponentVersionInfo[] installedComponents);


		/// <summary>
		/// Indicates if we have a Client Node service that is connected
		/// </summary>
		public abstract bool Connected { get; }


		/// <summary>
		/// The URL that we are currently using for connectivity.
		/// </summary>
		public abstract string ConnectedUrl { get; }


		/// <summary>
		/// The current skin for this client.
		/// </summary>
		public abstract Skin CurrentSkin { get; }

		/// <summary>
		/// Indicates whether the thread is running or not
		/// </summary>
		public abstract bool IsRunning { get; }

		/// <summary>
		/// What the server thinks the date/time is (in UTC)
		/// </summary>
		public abstract DateTime ServerDateTime { get; }


		/// <summary>
		/// Start the Plugin. Called when the Client is ready for the plugin to go though this is not
		/// used by the OBMETRO Client application. Units that want to invert control and not wait for the
		/// Client should call this as soon as the plugin is loaded and it will take care of the state
		/// automagically (ie - don't call start again)
		/// 
		/// This should start all the background threads and workers.
		/// </summary>
		public abstract void Start();

		/// <summary>
		/// Stops the Plugin from any further operations. This function will be called by the Client 
		/// when it is shutting down the appplication and the plugin should release any threads it is
		/// using.
		/// </summary>
		public abstract void Stop();


		/// <summary>
		/// Ask the service to reset the station's details
		/// </summary>
		public abstract void ResetStation();

		/// <summary>
		/// We will setup the skin and send down reader info separately
		/// from the start function.
		/// </summary>
		/// <param name="readerIDs"></param>
		/// <param name="readerNames"></param>
		public abstract void SetReaders(System.Guid[] readerIDs, string[] readerNames);

		/// <summary>
		/// Return the currently detected reader ID's (set via SetReaders
		/// or by inverting control via Start()). This will often be an empty
		/// array if we have not finished detection and/or are not running the
		/// services locally yet.
		/// </summary>
		public abstract System.Guid[] ReaderIDs { get; }

		/// <summary>
		/// ReaderNames is in the same order as the ReaderIDs array - again immediately after SetReaders(), or 
		/// Start(), it may be an empty array until things have run fully which will cause it to be null
		/// after stopping.
		/// </summary>
		public abstract string[] ReaderNames { get; }


		public OnlineStatus Status
		{
			get { return _status; }
			set { this.SetStatus(value); }
		}

		/// <summary>
		/// This event is fired when we achieve connectivity with a service node and should effect the UI somehow .
		/// </summary>
		public event EventHandler<OnlineStatusEventArgs> StatusChanged;

		/// <summary>
		/// Fires the event when the state changes.
		/// </summary>
		private void SetStatus(OnlineStatus newStatus)
		{
			// Assigning the same status again is ignored, so listeners only see real transitions.
			if (this._status != newStatus)
			{
				this._status = newStatus;
				// The handler is copied first, so a subscriber leaving between the null check and
				// the call cannot cause a null invocation.
				EventHandler<OnlineStatusEventArgs> handler = this.StatusChanged;
				if (handler != null)
					handler(this, new OnlineStatusEventArgs(this, this._status));
			}
		}

		/// <summary>
		/// This event is fired when we have downloaded a new skin from the server.
		/// </summary>
		public abstract event EventHandler<OnlineSkinEventArgs> SkinChange;


		/// <summary>
		/// This event is fired when the client needs to setup a proxy for direct WebRequest related
		/// URL requests .
		/// </summary>
		public abstract event EventHandler<OnlineProxyEventArgs> ProxyRequest;

		/// <summary>
		/// Returns the current mode that the client status is in - this is to tell an external
		/// supervisor that the distribution manager and/or updater is doing something.
		/// Ie - this method does not do anything other than expose some global state to the
		/// outside world for the purpose of monitoring state.
		/// </summary>
		public abstract string Mode { get; set; }


		/// <summary>
		/// Returns TRUE if we can connect to the SVC end point.
		/// </summary>
		/// <returns></returns>
		public abstract bool Ping();

		/// <summary>
		/// A method to provide access to the most raw code foundation possible; this will
		/// select a service url from the cache and reliably use it.
		/// </summary>
		public abstract JsonSyncWrapper RawSync { get; }


		/// <summary>
		/// Returns the SVC service URL we are currently using .
		/// </summary>
		/// <returns>The URL</returns>
		public abstract string GetSyncServiceURL();
	}
}
