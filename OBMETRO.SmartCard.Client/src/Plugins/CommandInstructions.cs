/*
 * Collects the single-byte instruction codes used when building card commands, with one named
 * field per card operation, under one static class.
 */
namespace OBMETRO.SmartCard.Client.Plugins
{
	public static class CommandInstructions
	{
		/// <summary>
		/// These are static readonly rather than const, so other assemblies read each value at run
		/// time instead of having it copied into them when they compile.
		/// </summary>
		public static readonly byte INS_WRITE_FINAL = 0x22;
		public static readonly byte INS_READ_APPLET_NAME = 0x24;
		public static readonly byte INS_READ_APPLET_VERSION = 0x25;
		public static readonly byte INS_GARBAGE_COLLECT	= 0x26;
		
		public static readonly byte INS_WRITE_DATA_BLOCK = 0x41;
		public static readonly byte INS_APPEND_SWIPE	 = 0x46;

		public static readonly byte INS_INITIALISE_UPDATE = 0x50;
		public static readonly byte INS_DATASTORE_READ 	= 0x81;
		public static readonly byte INS_EXTERNAL_AUTHENTICATE = 0x82;
		public static readonly byte INS_DATASTORE_GETSTATUS	= 0x83;
		public static readonly byte INS_LAST_SYNC		= 0x86;
		public static readonly byte INS_SELECT_APPLET	= 0xA4;


		public static readonly byte INS_T0_READ_HOST_CHALLENGE = 0xC0;

		public static readonly byte INS_GET_CPLC = 0xca;

		public static readonly byte CMD_ReturnMoreData = 0x6C;
	}
}
