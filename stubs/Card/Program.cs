// STAND-IN: the smart card. A plain replacement for a real card, not part of the kit: it connects
// to vpcd (the virtual reader driver of pcscd, Debian's vsmartcard-vpcd) and answers it.
// vpcd protocol: each message is a 2-byte big-endian length and a payload; a 1-byte payload is a
// control (0 power off, 1 power on, 2 reset, 4 send the ATR back), any other payload is a command
// APDU answered with a response APDU.
// The card knows SELECT (A4) and GET DATA (CA, tag 9F7F: CPLC data holding the serial at offset 13
// of its data), and answers 6D 00 to every other instruction.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace OBMETRO.Stubs.Card
{
	static class Program
	{
		static byte[] _atr, _serial;

		/// <summary>
		/// Card.exe ATR-HEX SERIAL-HEX [PORT]; the ATR and serial are hex pairs, the port is vpcd's
		/// (35963 is reader "Virtual PCD 00 00").
		/// </summary>
		static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: Card.exe ATR-HEX SERIAL-HEX [PORT]");
				return 2;
			}
			_atr = Hex(args[0]);
			_serial = Hex(args[1]);
			int port = args.Length > 2 ? int.Parse(args[2]) : 35963;
			while (true)
			{
				try
				{
					using (TcpClient client = new TcpClient("127.0.0.1", port))
					{
						Console.WriteLine("card: connected to vpcd on port {0}", port);
						Serve(client.GetStream());
					}
				}
				catch (Exception e) when (e is SocketException || e is IOException)
				{
					Thread.Sleep(500);   // vpcd not up yet, or it dropped the card: try again
				}
			}
		}

		static void Serve(NetworkStream stream)
		{
			while (true)
			{
				byte[] message = Read(stream);
				if (message.Length == 1)
				{
					if (message[0] == 4) Write(stream, _atr);
					continue;
				}
				byte[] response = Answer(message);
				Console.WriteLine("card: {0} -> {1}", BitConverter.ToString(message), BitConverter.ToString(response));
				Write(stream, response);
			}
		}

		static byte[] Answer(byte[] apdu)
		{
			if (apdu.Length < 4) return new byte[] { 0x67, 0x00 };
			switch (apdu[1])
			{
				case 0xA4:
					return new byte[] { 0x90, 0x00 };
				case 0xCA:
					if (apdu[2] != 0x9F || apdu[3] != 0x7F) return new byte[] { 0x6A, 0x88 };
					byte[] cplc = new byte[3 + 42 + 2];
					cplc[0] = 0x9F; cplc[1] = 0x7F; cplc[2] = 42;
					Array.Copy(_serial, 0, cplc, 3 + 13, Math.Min(_serial.Length, 42 - 13));
					cplc[45] = 0x90;
					return cplc;
				default:
					return new byte[] { 0x6D, 0x00 };
			}
		}

		static byte[] Read(NetworkStream stream)
		{
			byte[] length = ReadExactly(stream, 2);
			return ReadExactly(stream, (length[0] << 8) | length[1]);
		}

		static byte[] ReadExactly(NetworkStream stream, int count)
		{
			byte[] buffer = new byte[count];
			for (int at = 0; at < count; )
			{
				int n = stream.Read(buffer, at, count - at);
				if (n == 0) throw new IOException("vpcd closed the connection");
				at += n;
			}
			return buffer;
		}

		static void Write(NetworkStream stream, byte[] payload)
		{
			stream.Write(new byte[] { (byte)(payload.Length >> 8), (byte)payload.Length }, 0, 2);
			stream.Write(payload, 0, payload.Length);
		}

		static byte[] Hex(string text)
		{
			text = text.Replace(" ", "").Replace("-", "");
			byte[] bytes = new byte[text.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
			return bytes;
		}
	}
}
