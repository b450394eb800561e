/*
 * Holds two serializable value records: HeartbeatInfo pairs a list of node URLs with a service-up
 * flag, and ComponentVersionInfo pairs a DLL's installed major, minor and build numbers with the
 * server's.
 */
using System;

namespace OBMETRO.SmartCard.Client.Plugins
{
	[Serializable]
	public class HeartbeatInfo
	{
		private string[] _nodes;
		private bool _serviceUp;


		public string[] NodeURLs
		{
			get { return _nodes; }
			set { _nodes = value; }
		}
		public bool ServiceIsUp
		{
			get { return _serviceUp; }
			set { _serviceUp = value; }
		}
	}

	[Serializable]
	public class ComponentVersionInfo
	{
		int _installedMajor;
		int _installedMinor;
		int _installedBuild;
		string _dllName;
		/// <summary>
		/// The server version parts are nullable and start null, which keeps "not set" distinct
		/// from version 0; the installed parts default to 0.
		/// </summary>
		int? _serverMajor = null;
		int? _serverMinor = null;
		int? _serverBuild = null;


		public int InstalledMajor
		{
			get { return _installedMajor; }
			set { _installedMajor = value; }
		}
		public int InstalledMinor
		{
			get { return _installedMinor; }
			set { _installedMinor = value; }
		}
		public int InstalledBuild
		{
			get { return _installedBuild; }
			set { _installedBuild = value; }
		}
		public string DllName
		{
			get { return _dllName; }
			set { _dllName = value; }
		}
		public int? ServerMajor
		{
			get { return _serverMajor; }
			set { _serverMajor = value; }
		}
		public int? ServerMinor
		{
			get { return _serverMinor; }
			set { _serverMinor = value; }
		}
		public int? ServerBuild
		{
			get { return _serverBuild; }
			set { _serverBuild = value; }
		}
	}

}
