using System;
using System.Security.Cryptography;

namespace OBMETRO.SmartCard.Client.Plugins
{
	/// <summary>
	/// This carries one card's state between processing passes. It is serializable, so every field
	/// must stay serializable too.
	/// </summary>
	[Serializable]
	[System.ComponentModel.Description("A data structure that is passed around in the processing loop of each Data Plugin so that the client can keep track of progress and other key data.")]
	public partial class DataPayload : IDisposable
	{
		Guid _transactionID;

		/// <summary>
		/// If no other bytes are passed in we generate some valid random host challenge bytes.
		/// </summary>
		private void GenerateHostChallenge()
		{
			// The 8-byte array initialised below is filled with random bytes. That field
			// initialiser runs before the constructor body, so its contents never reach the card
			// as they stand.
			using (RandomNumberGenerator rand = RandomNumberGenerator.Create())
				rand.GetBytes(_hostChallenge);
		}

		public DataPayload()
		{
			GenerateHostChallenge();
			// Each payload gets a new transaction ID, which is used to cancel that transaction.
			_transactionID = Guid.NewGuid();
		}

		int _stageMax = 1;
		int _stageAt = 0;
		bool _isT1 = false;
		bool _isDone = false;
		bool _isPrinted = false;
		bool _isSaved = false;
		/// <summary>
		/// The length of this array sets the challenge length, and it must stay 8 to match
		/// INITIALISE_UPDATE's LengthIn.
		/// </summary>
		byte[] _hostChallenge = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
		byte[] _previousMAC = new byte[] { };
		byte[] _cplc = new byte[] { };
		byte[] _serial = new byte[] { };
		ulong _cardHandle = 0;
		SmartcardCommand[] _commands = new SmartcardCommand[] { };
		TimeSpan _timeDifference = new TimeSpan();

		DateTime? _startedAt = null;

		/// <summary>
		/// The handle to the card for the Win32 functions that we can exchange with it.
		/// </summary>
		[System.ComponentModel.Description("The handle to the payloads card for the underlying driver layer to use.")]
		public ulong CardHandle
		{
			get { return _cardHandle; }
			set { _cardHandle = value; }
		}

		/// <summary>
		/// The smartcards hardware serial (as supplied by Windows)
		/// </summary>
		[System.ComponentModel.Description("The serial number of the payloads card.")]
		public byte[] CardSerial
		{
			get { return _serial; }
			set { _serial = value; }
		}

		/// <summary>
		/// The Data Plugins set these commands in their First run of the card via the CommandList
		/// </summary>
		[System.ComponentModel.Description("The list of commands to send to the card on the next pass.")]
		public SmartcardCommand[] CommandList
		{
			get { return _commands; }
			set { _commands = value; }
		}

		/// <summary>
		/// The blind host challenge from the INITIALISE_UPDATE command to be stored away for a later INITIALISE_UPDATE
		/// (should we have commands separated by more than one balk).
		/// </summary>
		[System.ComponentModel.Description("The host challenge for this card. This is requred by secure communications with the card.")]
		public byte[] HostChallenge
		{
			get { return _hostChallenge; }
			set { _hostChallenge = value; }
		}

		/// <summary>
		/// Indicates if this payload has been processed, so that the client can remove the Data Plugins and associated
		/// display panels from the client (this is set by the client to say that we are finished this payload - do not
		/// process it again).
		/// </summary>
		[System.ComponentModel.Description("Indicates that the card has been processed by the Data Plugin fully.")]
		public bool IsDone
		{
			get { return _isDone; }
			set { _isDone = value; }
		}

		/// <summary>
		/// Indicates if this payload has been printed
		/// </summary>
		[System.ComponentModel.Description("Indicates that the user has pressed any 'Print' button in the client UI.")]
		public bool IsPrinted
		{
			get { return _isPrinted; }
			set { _isPrinted = value; }
		}
		/// <summary>
		/// Indicates if this payload has been saved
		/// </summary>
		[System.ComponentModel.Description("Indicates that the user has pressed any 'Save' button in the client UI.")]
		public bool IsSaved
		{
			get { return _isSaved; }
			set { _isSaved = value; }
		}


		/// <summary>
		/// Indicates if this card is a T1 (ISO-14443 Contactless) card as opposed to T0 (7816 Contacted) card.
		/// </summary>
		[System.ComponentModel.Description("Indicates that the card is in a Contactless interface of the reader.")]
		public bool IsT1
		{
			get { return _isT1; }
			set { _isT1 = value; }
		}

		/// <summary>
		/// The last MAC server by the card, used to authenticate the response that the card sends.
		/// </summary>
		[System.ComponentModel.Description("The previous MAC. This is used in rolling MAC secure communications.")]
		public byte[] PreviousMAC
		{
			get { return _previousMAC; }
			set { _previousMAC = value; }
		}

		/// <summary>
		/// How far into the command set we are now.
		/// </summary>
		[System.ComponentModel.Description("How far we are in the total progress of the conversation withe the card.")]
		public int StageAt
		{
			get { return _stageAt; }
			set { _stageAt = value; }
		}

		/// <summary>
		/// The maximum number of commands in a conversation with a card
		/// </summary>
		[System.ComponentModel.Description("The maximum number of stages that constitute a conversation.")]
		public int StageMax
		{
			get { return _stageMax; }
			set { _stageMax = value; }
		}

		/// <summary>
		/// The time stamp of the first pass with the card.
		/// </summary>
		[System.ComponentModel.Description("When the card was first seen to be processed.")]
		public DateTime StartedAt
		{
			get
			{
				// The first read fixes the start time lazily, so the value is the time of first
				// access unless it was set earlier.
				if (!_startedAt.HasValue)
					_startedAt = DateTime.Now;
				// The server offset is added on every read, so setting TimeDifference later moves
				// the time already stored. For example, a local 10:00:00 with a +5s difference
				// reads as 10:00:05.
				return _startedAt.Value.Add(_timeDifference);
			}

			set { _startedAt = value; }
		}

		/// <summary>
		/// The time difference between the local computer and the server so we can adjust our timestamps.
		/// </summary>
		[System.ComponentModel.Description("The difference between the computers clock and the servers clock. This will only get set when the client is online.")]
		public virtual TimeSpan TimeDifference
		{
			get { return _timeDifference; }
			set { _timeDifference = value; }
		}

		/// <summary>
		/// The current Transaction, so that it may be cancelled.
		/// </summary>
		[System.ComponentModel.Description("The current transaction, so that it may be cancelled.")]
		public Guid TransactionID
		{
			get { return _transactionID; }
			set { _transactionID = value; }
		}

		/// <summary>
		/// The cards CPLC data
		/// </summary>
		[System.ComponentModel.Description("The CPLC data for the card.")]
		public byte[] CPLC
		{
			get { return _cplc; }
			set { _cplc = value; }
		}

		#region IDisposable Members

		public void Dispose()
		{
			//We don't assign any controls so don't do anything in here.
		}

		#endregion
	}

	/// <summary>
	/// This carries an image tagged with the name of the plugin that supplied it. Both values can
	/// only be set through the constructor.
	/// </summary>
	[Serializable]
	[System.ComponentModel.Description("A class used to pass images from a preceeding plugin to another.")]
	public class NamedImage
	{
		System.Drawing.Image _image;

		string _name;

		public NamedImage()
		{
		}

		public NamedImage(string name, System.Drawing.Image image)
		{
			this._image = image;
			this._name = name;
		}

		/// <summary>
		/// The name of the Plugin  supplied the image
		/// </summary>
		[System.ComponentModel.Description("The name of the Plugin that supplied the image.")]
		public string Name
		{
			get
			{
				return this._name;
			}
		}

		/// <summary>
		/// The actual image.
		/// </summary>
		[System.ComponentModel.Description("The image.")]
		public System.Drawing.Image Image
		{
			get
			{
				return this._image;
			}
		}
	}
}
