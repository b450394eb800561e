/*
 * Plays the host's side of one card session in a console: it starts the reader driver and the
 * online plug-in, waits for the server, and names the readers to the plug-in. It passes the
 * plug-in's ATRs to the driver, logs on and compares component versions. RunCard then loops
 * between the driver, which sends each APDU to the card, and the plug-in, which turns the answers
 * into the next command list, until the conversation ends. The online plug-in is stopped before
 * both are cleaned up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using OBMETRO.SmartCard.Client;
using OBMETRO.SmartCard.Client.Online;
using OBMETRO.SmartCard.Client.Plugins;
using ReaderPCSCNet;

namespace OBMETRO.Examples.Host
{
	/// <summary>
	/// Does the part of the consuming program that loads the plug-ins, and no more: it runs the
	/// reader plug-in and the online plug-in with one card to the end of its conversation.
	/// WindowsClient35.exe USER PASSWORD
	/// </summary>
	static class Program
	{
		static void Say(string step, object result)
		{
			Console.WriteLine("host: {0}: {1}", step, result);
		}

		static string Hex(byte[] bytes)
		{
			return SharedHelpers.ByteArrayToHexString(bytes, true);
		}

		static string Texts(Control panel)
		{
			return string.Join(" | ", panel.Controls.Cast<Control>().Select(c => c.Text));
		}

		static int Main(string[] args)
		{
			string user = args.Length > 0 ? args[0] : "operator";
			string password = args.Length > 1 ? args[1] : "";
			OBMETRO.Tracing.Tracing.Start();

			Driver driver = new Driver();
			Say("reader plug-in Initialise", driver.Initialise());
			// Each reader is opened only long enough to read its name and then closed; names keep
			// reader index order, which the IDs built from them and the later OpenReader(0) rely
			// on.
			string[] names = Enumerable.Range(0, driver.ReaderCount).Select(i => { ulong h = driver.OpenReader(i); string n = driver.GetReaderName(h); driver.CloseReader(h); return n; }).ToArray();
			Say("readers", string.Join(", ", names));

			OnlinePlugin online = new OnlinePlugin();
			online.ShowMessage += (s, e) => Say("online message", e.Message);
			online.StatusChanged += (s, e) => Say("online status", e.Status);
			online.SkinChange += (s, e) => Say("skin change", e.Skin == null ? "none" : string.Join(", ", e.Skin.TextParts.Select(t => t.Text)));
			// Polls up to 300 times at 100 ms, about 30 seconds, then goes on whether or not it
			// connected.
			for (int i = 0; i < 300 && !online.Connected; i++) Thread.Sleep(100);
			Say("online connected", online.Connected + " to " + online.ConnectedUrl);

			// A reader's ID is made from its name, so it stays the same from run to run.
			Guid[] ids = names.Select(n => new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(n)))).ToArray();
			// MD5 yields exactly the 16 bytes the Guid constructor takes, and ids keeps the order
			// of names, so ids[0] is reader 0's ID.
			online.SetReaders(ids, names);
			Say("SetReaders", string.Join(", ", online.ReaderNames));
			driver.RegisterATRs(online.RegisteredATRs);
			Say("registered ATRs", string.Join(", ", driver.GetRegisteredATRs().Select(Hex)));
			online.Start();
			Say("online running", online.IsRunning);
			Say("AuthenticateUserPassword " + user, online.AuthenticateUserPassword(online.StationID, user, password) ? "accepted" : "refused");
			ComponentVersionInfo[] installed = new[] { typeof(OnlinePlugin), typeof(Driver) }.Select(t => { Version v = t.Assembly.GetName().Version; return new ComponentVersionInfo { DllName = t.Assembly.GetName().Name + ".dll", InstalledMajor = v.Major, InstalledMinor = v.Minor, InstalledBuild = v.Build }; }).ToArray();
			ComponentVersionInfo[] newer = online.CheckVersions(installed) ?? new ComponentVersionInfo[0];
			Say("CheckVersions", newer.Length == 0 ? "all current" : string.Join(", ", newer.Select(c => string.Format("{0} {1}.{2}.{3} on the server", c.DllName, c.ServerMajor, c.ServerMinor, c.ServerBuild))));

			ulong reader = driver.OpenReader(0);
			ulong card = driver.OpenCard(reader);
			Say("OpenCard on " + driver.GetReaderName(reader), card == 0 ? "no card: " + driver.GetReaderError(reader) : "handle " + card);
			if (card != 0)
				RunCard(driver, online, card, ids[0]);

			Say("online information", Texts(online.Information));
			Say("reader information", Texts(driver.Information));
			if (card != 0) driver.CloseCard(card);
			driver.CloseReader(reader);
			online.Stop();
			online.CleanUp();
			driver.CleanUp();
			OBMETRO.Tracing.Tracing.Stop();
			return 0;
		}

		static void RunCard(Driver driver, OnlinePlugin online, ulong card, Guid readerID)
		{
			byte[] atrAndSerial = driver.GetCardATRAndSerial(card);
			byte[] cleanATR = driver.GetCardCleanATR(card);
			Say("GetCardATRAndSerial", Hex(atrAndSerial) + " " + driver.GetCardError(card));
			Say("clean ATR", Hex(cleanATR));
			// The serial is what the registered ATR's commands read; the registered ATR follows it.
			byte[] serial = atrAndSerial.Length > cleanATR.Length ? SharedHelpers.ByteSubArray(atrAndSerial, 0, atrAndSerial.Length - cleanATR.Length) : new byte[0];
			bool canProcess = online.CanProcess(serial, cleanATR);
			Say("CanProcess", canProcess);
			if (!canProcess) return;

			DataPayload payload = online.CardInserted(serial, cleanATR, readerID);
			// Each round runs the payload's commands in order and sends the list back through
			// ProcessCommandList, whose result is the next round's payload; a null payload ends
			// the loop.
			for (int round = 1; payload != null; round++)
			{
				bool ended = false;
				foreach (SmartcardCommand command in payload.CommandList)
				{
					// Command types without a case here, such as SkinChange, are neither run nor
					// marked done.
					switch (command.GetCommandType())
					{
						case CommandType.Card_Access:
							APDUCommand apdu = command.APDU;
							// The card's answer goes into the command's own APDU and the command
							// is marked Done, so the list sent back carries the answers.
							apdu.RXData = driver.SendAPDU(card, apdu.Class, apdu.Instruction, apdu.Parameter1, apdu.Parameter2, apdu.LengthIn, apdu.LengthExpected, apdu.NumReturnBytes, apdu.TXData);
							command.Done = true;
							Say("round " + round + " card", command.Message + " -> " + Hex(apdu.RXData));
							break;
						case CommandType.Message_Info:
						case CommandType.Message_Error:
							Say("round " + round + " " + command.CommandType, command.Message);
							break;
						case CommandType.End_Conversation:
						case CommandType.Finished:
							Say("round " + round + " " + command.CommandType, command.Message);
							ended = true;
							break;
					}
				}
				// The flag is checked only after the whole list, so commands placed after an
				// ending command in the same round still run.
				if (ended) break;
				payload = online.ProcessCommandList(payload, readerID);
			}
			Say("APDU trace", Environment.NewLine + string.Join(Environment.NewLine, driver.GetCardAPDUTrace(card, driver.GetCardAPDUTraceCount(card))));
		}
	}
}
