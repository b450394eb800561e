// STAND-IN: the card-management server. A plain replacement for the real server, not part of the
// kit: a small HttpListener program on 127.0.0.1 that answers every route JsonSyncWrapper posts
// to, with the SDK's own JSON classes. Each answer is computed from the request and from
// server-data.json (users, component versions, registered ATRs, skins, print layout); station,
// reader, card and print-job state is kept in memory while it runs. GET /Stub/State shows that
// state, so tests and people can see what the server was told.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OBMETRO.SmartCard.Client;
using OBMETRO.SmartCard.Client.Plugins;
using OBMETRO.SmartCard.Client.Plugins.Json;

namespace OBMETRO.Stubs.OnlineServer
{
	class Station
	{
		public List<CardReader> Readers = new List<CardReader>();
		public int Heartbeats;
		public HashSet<string> ServiceDescriptions = new HashSet<string>();
		public Guid SkinID;
		public List<string> Errors = new List<string>();
		public List<string> PrintJobs = new List<string>();
		public List<string> CardsRead = new List<string>();
	}

	static class Program
	{
		static readonly object NoRoute = new object();
		static JObject _data;
		static readonly Dictionary<Guid, Station> _stations = new Dictionary<Guid, Station>();
		static readonly HashSet<string> _knownCards = new HashSet<string>();

		/// <summary>
		/// OnlineServer.exe [PORT [DATA-FILE]]; the port defaults to 18080.
		/// </summary>
		static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 18080;
			string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "server-data.json");
			_data = JObject.Parse(File.ReadAllText(dataFile));
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			listener.Start();
			Console.WriteLine("server: listening on http://127.0.0.1:{0}/", port);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
				string[] parts = context.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				string route = parts.Length >= 2 ? "/" + parts[parts.Length - 2] + "/" + parts[parts.Length - 1] : "";
				object answer;
				try
				{
					lock (_stations)
						answer = Answer(route, body);
				}
				catch (Exception e)
				{
					Console.WriteLine("server: {0} failed: {1}", route, e.Message);
					context.Response.StatusCode = 500;
					context.Response.Close();
					continue;
				}
				Console.WriteLine("server: {0} {1}", route, route == "/General/AuthUserPass" ? "[hidden]" : body);
				if (answer == NoRoute)
				{
					context.Response.StatusCode = 404;
					context.Response.Close();
					continue;
				}
				byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
				context.Response.ContentType = "application/json";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		static T Read<T>(string body)
		{
			return JsonConvert.DeserializeObject<T>(body);
		}

		static Station StationOf(Guid id)
		{
			Station station;
			if (!_stations.TryGetValue(id, out station))
				_stations[id] = station = new Station();
			return station;
		}

		static object Answer(string route, string body)
		{
			switch (route)
			{
				case "/General/Ping":
					return Read<PingParameters>(body).RandomNumber;
				case "/General/GetServerTime":
					return DateTime.UtcNow;
				case "/General/AuthUserPass":
					AuthUserParameters auth = Read<AuthUserParameters>(body);
					JToken password = _data["Users"][auth.Username ?? ""];
					return password != null && (string)password == auth.Password;
				case "/General/CheckComponentVersions":
					return CheckVersions(Read<ComponentVersionInfo[]>(body));
				case "/General/DoHeartbeat":
					DoHeartbeatParameters heartbeat = Read<DoHeartbeatParameters>(body);
					Station station = StationOf(heartbeat.StationID);
					station.Heartbeats++;
					station.Readers = heartbeat.CardReaders ?? new List<CardReader>();
					station.ServiceDescriptions.Add(heartbeat.ServiceDescription);
					return new HeartbeatInfo { ServiceIsUp = true, NodeURLs = new string[0] };
				case "/General/GetSkin":
					return SkinFor(Read<SkinParameters>(body).SkinID);
				case "/General/ReportError":
					ReportErrorParameters error = Read<ReportErrorParameters>(body);
					StationOf(error.StationID).Errors.Add(error.ErrorInfo);
					return true;
				case "/Card/GetCardATRData":
					return _data["RegisteredATRs"].Select(atr => Hex((string)atr)).ToArray();
				case "/Card/IsCardKnown":
					return _knownCards.Contains(Read<IsCardKnownParameters>(body).SerialNumber ?? "");
				case "/Card/CardInserted":
					return CardInserted(Read<CardInsertedParameters>(body));
				case "/Card/ProcessResponse":
					return ProcessResponse(Read<ProcessResponseParameters>(body));
				case "/Personalisation/ResetStation":
					Guid reset = Read<ResetStationParameters>(body).StationID;
					bool known = _stations.Remove(reset);
					return known;
				case "/Personalisation/StartCardPersonalise":
					return StartPersonalise(Read<CardInsertedParameters>(body));
				case "/Personalisation/GetNumPrintJobsWaiting":
					return StationOf(Read<GetNumPrintJobsWaitingParameters>(body).StationID).PrintJobs.ToArray();
				case "/Personalisation/GetCardPrintData":
					return PrintData(Read<GetCardPrintDataParameters>(body));
				case "/Personalisation/EndCardPersonalise":
					EndCardPersonaliseParameters end = Read<EndCardPersonaliseParameters>(body);
					string serial = SharedHelpers.ByteArrayToHexString(end.SerialNumber);
					bool waiting = StationOf(end.StationID).PrintJobs.Remove(serial);
					if (end.Success && waiting) _knownCards.Add(serial);
					return new[] { waiting ? string.Format("Card {0} {1}", serial, end.Success ? "personalised" : "failed") : string.Format("Card {0} has no print job", serial) };
				case "/Stub/State":
					return new { Stations = _stations, KnownCards = _knownCards };
			}
			return NoRoute;
		}

		static ComponentVersionInfo[] CheckVersions(ComponentVersionInfo[] installed)
		{
			List<ComponentVersionInfo> differing = new List<ComponentVersionInfo>();
			foreach (ComponentVersionInfo component in installed ?? new ComponentVersionInfo[0])
			{
				JToken server = _data["ComponentVersions"].FirstOrDefault(v => string.Equals((string)v["DllName"], component.DllName, StringComparison.OrdinalIgnoreCase));
				if (server == null) continue;
				int major = (int)server["Major"], minor = (int)server["Minor"], build = (int)server["Build"];
				if (major == component.InstalledMajor && minor == component.InstalledMinor && build == component.InstalledBuild) continue;
				component.ServerMajor = major;
				component.ServerMinor = minor;
				component.ServerBuild = build;
				differing.Add(component);
			}
			return differing.ToArray();
		}

		/// <summary>
		/// A skin asked for by its own ID, else the skin of the station with that ID, else the
		/// first skin.
		/// </summary>
		static Skin SkinFor(Guid id)
		{
			Station station;
			if (_stations.TryGetValue(id, out station) && station.SkinID != Guid.Empty)
				id = station.SkinID;
			JToken skin = _data["Skins"].FirstOrDefault(s => (Guid)s["SkinID"] == id) ?? _data["Skins"].First();
			return new Skin { TextParts = skin["TextParts"].ToObject<SkinText[]>(), ImageParts = new SkinImage[0] };
		}

		static DataPayload PayloadFor(CardInsertedParameters request)
		{
			DataPayload payload = new DataPayload();
			payload.CardSerial = request.SerialNumber;
			payload.IsT1 = SharedHelpers.IsT1(request.ATR);
			return payload;
		}

		/// <summary>
		/// First round: select the applet and read the CPLC data through GET DATA.
		/// </summary>
		static SmartcardCommand[] CardInserted(CardInsertedParameters request)
		{
			DataPayload payload = PayloadFor(request);
			List<SmartcardCommand> commands = new List<SmartcardCommand>();
			commands.Add(CommandFactory.Message(payload, string.Format("Reading card in {0} mode", string.IsNullOrEmpty(request.Mode) ? "default" : request.Mode)));
			commands.AddRange(CommandFactory.SelectApplet(payload, Hex((string)_data["AppletAID"])));
			SmartcardCommand cplc = new SmartcardCommand();
			cplc.SetCommandType(CommandType.Card_Access);
			cplc.Message = CommandMessages.MSG_GET_CPLC_RET;
			cplc.SerialNumber = payload.CardSerial;
			cplc.TransactionID = payload.TransactionID;
			cplc.APDU = new APDUCommand { Class = 0x80, Instruction = CommandInstructions.INS_GET_CPLC, Parameter1 = 0x9F, Parameter2 = 0x7F, LengthExpected = 0x2D, NumReturnBytes = 2, TXData = new byte[0], PositiveReturnValues = new[] { ClientDataBase.CommandReturnOkay } };
			commands.Add(cplc);
			return commands.ToArray();
		}

		/// <summary>
		/// Second round: a message built from what the card answered, then End_Conversation; a
		/// round with no card answers gets nothing, which ends the client's conversation.
		/// </summary>
		static SmartcardCommand[] ProcessResponse(ProcessResponseParameters request)
		{
			DataPayload payload = PayloadFor(request);
			List<SmartcardCommand> done = (request.CompletedCommandList ?? new List<SmartcardCommand>()).Where(c => c.Done && c.APDU != null).ToList();
			if (done.Count == 0)
				return new SmartcardCommand[0];
			SmartcardCommand select = done.FirstOrDefault(c => c.Message == CommandMessages.MSG_APPLET_SELECTION);
			SmartcardCommand cplc = done.FirstOrDefault(c => c.Message == CommandMessages.MSG_GET_CPLC_RET);
			if (select == null || !SharedHelpers.WasCommandSuccessful(select))
				return CommandFactory.ErrorCommands(payload, "The card has no OBMETRO applet");
			if (cplc == null || !SharedHelpers.WasCommandSuccessful(cplc) || cplc.APDU.RXData.Length < 3 + 13 + 8 + 2)
				return CommandFactory.ErrorCommands(payload, "The card did not give its CPLC data");
			string icSerial = SharedHelpers.ByteArrayToHexString(SharedHelpers.ByteSubArray(cplc.APDU.RXData, 3 + 13, 8));
			Station station = StationOf(request.StationID);
			station.CardsRead.Add(icSerial);
			_knownCards.Add(SharedHelpers.ByteArrayToHexString(request.SerialNumber));
			List<SmartcardCommand> commands = new List<SmartcardCommand>();
			Guid skin = _data["ConversationSkin"] == null ? Guid.Empty : (Guid)_data["ConversationSkin"];
			if (skin != Guid.Empty && station.SkinID != skin)
			{
				station.SkinID = skin;
				SmartcardCommand change = new SmartcardCommand();
				change.SetCommandType(CommandType.SkinChange);
				change.Message = skin.ToString();
				change.SerialNumber = payload.CardSerial;
				change.TransactionID = payload.TransactionID;
				commands.Add(change);
			}
			commands.AddRange(CommandFactory.EndConversation(payload, string.Format("Card {0} read, IC serial {1}", SharedHelpers.ByteArrayToHexString(request.SerialNumber), icSerial), false));
			return commands.ToArray();
		}

		static SmartcardCommand[] StartPersonalise(CardInsertedParameters request)
		{
			DataPayload payload = PayloadFor(request);
			string serial = SharedHelpers.ByteArrayToHexString(request.SerialNumber);
			Station station = StationOf(request.StationID);
			if (!station.PrintJobs.Contains(serial))
				station.PrintJobs.Add(serial);
			List<SmartcardCommand> commands = new List<SmartcardCommand>();
			commands.Add(CommandFactory.Message(payload, string.Format("Personalising card {0}", serial)));
			commands.AddRange(CommandFactory.SelectApplet(payload, Hex((string)_data["AppletAID"])));
			return commands.ToArray();
		}

		static CardPrintData PrintData(GetCardPrintDataParameters request)
		{
			string serial = SharedHelpers.ByteArrayToHexString(request.SerialNumber);
			if (!StationOf(request.StationID).PrintJobs.Contains(serial))
				return null;
			JToken layout = _data["PrintLayout"];
			CardPrintData data = new CardPrintData();
			data.Width = (int)layout["Width"];
			data.Height = (int)layout["Height"];
			data.TextParts = new[] { new PrintLayoutText { Text = string.Format((string)layout[request.Front ? "Front" : "Back"], serial), Colour = System.Drawing.Color.Black, FontName = "Arial", FontSize = 24, Position = new System.Drawing.Point(40, 40), Size = new System.Drawing.Size(900, 80) } };
			if (request.Front)
				data.QRCodeParts = new[] { new PrintLayoutQRCode { Data = new[] { serial }, Position = new System.Drawing.Point(40, 200), Size = new System.Drawing.Size(300, 300) } };
			return data;
		}

		static byte[] Hex(string text)
		{
			return SharedHelpers.HexStringToByteArray(text.Replace(" ", ""));
		}
	}
}
