using System;
using System.ComponentModel;

namespace OBMETRO.SmartCard.Client.Plugins
{
	/// <summary>
	/// An Online event that requests proxy information from the client software.
	/// </summary>
	[Description("An Online event that requests proxy information from the client software.")]
	public partial class OnlineProxyEventArgs : EventArgs
	{
		string _user;
		string _pass;
		string _domain;
		string _url;

		/// <summary>
		/// Constructor.
		/// </summary>
		public OnlineProxyEventArgs()
		{
		}



		/// <summary>
		/// The Domain used for proxy authenitication.
		/// </summary>
		[Description("The Domain used for proxy authenitication.")]
		public string Domain
		{
			get { return _domain; }
			set { _domain = value; }
		}

		/// <summary>
		/// The Password used for proxy authentication.
		/// </summary>
		[Description("The Password used for proxy authentication.")]
		public string Password
		{
			get { return _pass; }
			set { _pass = value; }
		}

		/// <summary>
		/// The URL of teh proxy server.
		/// </summary>
		[Description("The URL of teh proxy server.")]
		public string Url
		{
			get { return _url; }
			set { _url = value; }
		}

		/// <summary>
		/// The Username used for proxy authentication.
		/// </summary>
		[Description("The Username used for proxy authentication.")]
		public string UserName
		{
			get { return _user; }
			set { _user = value; }
		}
	}

	/// <summary>
	/// An Online event that alters the display skin of the client software.
	/// </summary>
	[Description("An Online event that alters the display skin of the client software.")]
	public partial class OnlineSkinEventArgs : EventArgs
	{
		Skin _skin;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="skin">The skin to apply.</param>
		public OnlineSkinEventArgs(Skin skin)
		{
			_skin = skin;
		}

		/// <summary>
		/// The skin to apply to the client software.
		/// </summary>
		[Description("The skin to apply to the client software.")]
		public Skin Skin
		{
			get
			{
				return _skin;
			}
		}
	}

	/// <summary>
	/// An Online event to inform the client software of any status change in an Online Plugin.
	/// </summary>
	[Description("An Online event to inform the client software of any status change in an Online Plugin.")]
	public partial class OnlineStatusEventArgs : EventArgs
	{
		ClientOnlineBase _plugin;
		OnlineStatus _status;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="plugin">The Plugin.</param>
		/// <param name="Status">The new Status</param>
		public OnlineStatusEventArgs( ClientOnlineBase plugin, OnlineStatus Status )
		{
			_plugin = plugin;
			_status = Status;
		}

		/// <summary>
		/// The Online Plugin affected by the status change.
		/// </summary>
		[Description("The Online Plugin affected by the status change.")]
		public ClientOnlineBase Plugin
		{
			get
			{
				return _plugin;
			}
		}

		/// <summary>
		/// The new status.
		/// </summary>
		[Description("The new status.")]
		public OnlineStatus Status
		{
			get
			{
				return _status;
			}
		}

	} // class
}
