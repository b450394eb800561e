using System;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using OBMETRO.SmartCard.Client.Plugins;

namespace OBMETRO.SmartCard.Client
{
	/// <summary>
	/// Byte, command, registry and display helpers shared by the SDK and its plugins. The interval
	/// and hex conversions are those of OBMETRO.Controls.Helpers.
	/// </summary>
	public static class SharedHelpers
	{
		/// <summary>
		/// Joins the arrays in the order given.
		/// </summary>
		public static byte[] ByteArrayCombine(params byte[][] arrays)
		{
			int length = 0;
			foreach (byte[] array in arrays)
				length += array.Length;
			byte[] result = new byte[length];
			int at = 0;
			foreach (byte[] array in arrays)
			{
				Array.Copy(array, 0, result, at, array.Length);
				at += array.Length;
			}
			return result;
		}

		/// <summary>
		/// True when both arrays hold the same bytes; two nulls are equal.
		/// </summary>
		public static bool ByteArrayCompare(byte[] a1, byte[] a2)
		{
			if (a1 == null || a2 == null)
				return a1 == a2;
			if (a1.Length != a2.Length)
				return false;
			for (int i = 0; i < a1.Length; i++)
				if (a1[i] != a2[i])
					return false;
			return true;
		}

		public static string ByteArrayToHexString(byte[] a1)
		{
			return OBMETRO.Controls.Helpers.ByteArrayToHexString(a1);
		}

		public static string ByteArrayToHexString(byte[] a1, bool dashes)
		{
			return OBMETRO.Controls.Helpers.ByteArrayToHexString(a1, dashes);
		}

		/// <summary>
		/// The bytes as ASCII text, with a dot for each byte that is not printable.
		/// </summary>
		public static string ByteArrayToString(byte[] a1)
		{
			StringBuilder sb = new StringBuilder();
			if (a1 != null)
				foreach (byte b in a1)
					sb.Append(b >= 0x20 && b < 0x7F ? (char)b : '.');
			return sb.ToString();
		}

		/// <summary>
		/// The bytes from start to the end of the array.
		/// </summary>
		public static byte[] ByteSubArray(byte[] array, int start)
		{
			return ByteSubArray(array, start, array.Length - start);
		}

		public static byte[] ByteSubArray(byte[] array, int start, int length)
		{
			byte[] result = new byte[length];
			Array.Copy(array, start, result, 0, length);
			return result;
		}

		public static long DecodeInterval(string interval)
		{
			return OBMETRO.Controls.Helpers.DecodeInterval(interval);
		}

		/// <summary>
		/// One line per command: serial, type, message, done state and, for card commands, the
		/// APDU sent and the response.
		/// </summary>
		public static string DumpCommandsAndAPDUs(SmartcardCommand[] commands)
		{
			StringBuilder sb = new StringBuilder();
			foreach (SmartcardCommand command in commands)
			{
				sb.AppendFormat("[{0}] [{1}] [{2}] [{3}]", ByteArrayToHexString(command.SerialNumber, true),
					command.CommandType, command.Message, command.Done ? "Done" : "NotDone");
				if (command.APDU != null)
					sb.AppendFormat(" [C.{0:X2} I.{1:X2} P.{2:X2} P.{3:X2} TX.[{4}] RX.[{5}]]", command.APDU.Class,
						command.APDU.Instruction, command.APDU.Parameter1, command.APDU.Parameter2,
						ByteArrayToHexString(command.APDU.TXData), ByteArrayToHexString(command.APDU.RXData));
				sb.AppendLine();
			}
			return sb.ToString();
		}

		public static byte[] HexStringToByteArray(string hex)
		{
			return OBMETRO.Controls.Helpers.HexPairsToByteArray(hex);
		}

		/// <summary>
		/// True when the request failed at the proxy: its name did not resolve, it refused the
		/// request, or it asked for authentication.
		/// </summary>
		public static bool IsProxyException(WebException e)
		{
			if (e.Status == WebExceptionStatus.ProxyNameResolutionFailure || e.Status == WebExceptionStatus.RequestProhibitedByProxy)
				return true;
			HttpWebResponse response = e.Response as HttpWebResponse;
			return response != null && response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired;
		}

		/// <summary>
		/// True when the ATR starts with the T=1 marker (see ClientDataBase.IS_T1_ATR_BYTE1).
		/// </summary>
		public static bool IsT1(byte[] atr)
		{
			return atr != null && atr.Length > 0 && atr[0] == ClientDataBase.IS_T1_ATR_BYTE1;
		}

		/// <summary>
		/// Builds an APDU from a stored command record: CLA INS P1 P2 Lc Le Lr, then Lr bytes of
		/// expected status and Lc bytes of data.
		/// </summary>
		public static APDUCommand MakeAPDUFromByteArray(byte[] record)
		{
			APDUCommand apdu = new APDUCommand();
			apdu.Class = record[0];
			apdu.Instruction = record[1];
			apdu.Parameter1 = record[2];
			apdu.Parameter2 = record[3];
			apdu.LengthIn = record[4];
			apdu.LengthExpected = record[5];
			apdu.NumReturnBytes = record[6];
			apdu.PositiveReturnValues = new byte[][] { ByteSubArray(record, 7, record[6]) };
			apdu.TXData = ByteSubArray(record, 7 + record[6], record[4]);
			return apdu;
		}

		/// <summary>
		/// An auto-sized label for the plugins' Information panels.
		/// </summary>
		public static Label NewLabel(string text)
		{
			Label label = new Label();
			label.AutoSize = true;
			label.Text = text;
			return label;
		}

		/// <summary>
		/// Reads a registry value as a flag: a number is true when not zero, text when it says
		/// true; a missing or unreadable value gives the default.
		/// </summary>
		public static bool RegReadBool(RegistryKey key, string name, bool defaultValue)
		{
			object value = key.GetValue(name);
			bool flag;
			if (value is int)
				return (int)value != 0;
			if (value != null && bool.TryParse(value.ToString(), out flag))
				return flag;
			return defaultValue;
		}

		/// <summary>
		/// True when the status word (the last two bytes of the response) is one of the command's
		/// PositiveReturnValues.
		/// </summary>
		public static bool WasCommandSuccessful(SmartcardCommand command)
		{
			if (command.APDU == null || command.APDU.RXData == null || command.APDU.RXData.Length < 2 || command.APDU.PositiveReturnValues == null)
				return false;
			byte[] status = ByteSubArray(command.APDU.RXData, command.APDU.RXData.Length - 2);
			foreach (byte[] positive in command.APDU.PositiveReturnValues)
				if (ByteArrayCompare(positive, status))
					return true;
			return false;
		}
	}
}
