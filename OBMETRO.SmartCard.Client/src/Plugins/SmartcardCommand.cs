/*
 * Carries one card command between steps. It holds the APDU to send, a message text, a done flag,
 * a serial number, an optional transaction ID and the command's type, which can be read or set as
 * either an enum or a string.
 */
using System;

namespace OBMETRO.SmartCard.Client.Plugins
{
	public class SmartcardCommand
	{
		private APDUCommand _apdu = null;
		private string _message = null;
		private bool _done = false;
		/// <summary>
		/// The enum is written with its full name so that it reads as the type and not as the
		/// string property of the same name.
		/// </summary>
		private CommandType _type = OBMETRO.SmartCard.Client.Plugins.CommandType.None;
		private byte[] _serial = null;
		private Guid? _transactionID = null;

		public SmartcardCommand()
		{
		}

		public bool Done
		{
			get { return _done; }
			set { _done = value; }
		}

		public APDUCommand APDU
		{
			get { return _apdu; }
			set { _apdu = value; }
		}

		public string Message
		{
			get { return _message; }
			set { _message = value; }
		}

		public string CommandType
		{
			get { return _type.ToString(); }
			// Enum.Parse here is case-sensitive. An unknown name throws ArgumentException and a
			// null value throws ArgumentNullException, so use SetCommandType when the enum value
			// is already at hand.
			set { _type = (CommandType)Enum.Parse(typeof(CommandType), value); }
		}

		public CommandType GetCommandType()
		{
			return _type;
		}

		public void SetCommandType(CommandType type)
		{
			_type = type;
		}

		public byte[] SerialNumber
		{
			get { return _serial; }
			set { _serial = value; }
		}

		public Guid? TransactionID
		{
			get { return _transactionID; }
			set { _transactionID = value; }
		}
	}
}
