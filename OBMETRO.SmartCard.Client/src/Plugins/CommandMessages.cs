/*
 * Defines the progress and error texts that travel with card commands, and classifies a message as
 * an error when it matches one of the six ERR_ strings. The MSG_ strings are never treated as
 * errors. A match is found in two passes: first a whole-string comparison that ignores case, then
 * a substring search that respects case.
 */
using System;

namespace OBMETRO.SmartCard.Client.Plugins
{
	public static class CommandMessages
	{
		public static readonly string MSG_APPLET_SELECTION	= "SELECT_APPLET";
		public static readonly string MSG_NEXT_APPLET_SELECTION = "SELECT_NEXT_APPLET";
		public static readonly string MSG_READ_APPLET_NAME = "READ_APPLET_NAME";
		public static readonly string MSG_READ_APPLET_VERSION = "READ_APPLET_VERSION";

		public static readonly string MSG_HOST_CHALLENGE = "HOST_CHALLENGE";
		public static readonly string MSG_AUTH_READ_CARD_CHALLENGE = "AUTHENTICATION_READ_CARD_CHALLENGE";
		public static readonly string MSG_AUTHENTICATION_EXT_AUTH = "AUTHENTICATION_EXT_AUTH";

		public static readonly string MSG_GET_CPLC_RET = "GET_CPLC_RETURN";

		
		public static readonly string MSG_SELECT_CARD_MANAGER = "SELECT_CARD_MANAGER";

		public static readonly string MSG_READ_DATA_STORE_SIZES = "READ_DATA_STORE_SIZES";
		public static readonly string MSG_READ_DATA_STORE_SUMMARY = "READ_DATA_STORE_SUMMARY";
		public static readonly string MSG_READ_DATA_BLOCK = "READ_BLOCK";

		public static readonly string MSG_WRITE_DATA_BLOCK = "WRITE_BLOCK";
		public static readonly string MSG_APPEND_SWIPE = "APPEND_SWIPE";
		public static readonly string MSG_WRITE_FINAL = "WRITE_FINAL";
		public static readonly string MSG_GARBAGE_COLLECT = "COLLECTING_GARBAGE";
		
		public static readonly string MSG_AUTHENTICATION_OKAY = "Authenticated Okay.";
		public static readonly string MSG_READING_DONE = "Reading done. Remove card when ready";
		
		public static readonly string ERR_FAIL_AUTH_2 = "Failed Authentication Stage 2";
		public static readonly string ERR_FAIL_AUTH_3 = "Failed Authentication Stage 3";
		public static readonly string ERR_FAIL_DATA_SIZE = "Failed Data Size Requests";
		public static readonly string ERR_CRYPTO_FAIL = "Card Cryptogram Authentication Failed";
		public static readonly string ERR_READ_CHALLENGE = "Failed to read Card Challenge data.";
		public static readonly string ERR_CHALLENGE_SIZE = "Card Challenge data length insufficient.";


		public static bool IsMessageAnError ( string message )
		{
			// A null or empty message returns false here, before any Contains call could be made
			// on a null string.
			if(string.IsNullOrEmpty(message))
				return false;

			// This pass accepts an exact match in any case. For example, "FAILED DATA SIZE
			// REQUESTS" returns true here.
			if(ERR_FAIL_AUTH_2.Equals(message, StringComparison.OrdinalIgnoreCase))
				return true;

			if(ERR_FAIL_AUTH_3.Equals(message, StringComparison.OrdinalIgnoreCase))
				return true;

			if(ERR_FAIL_DATA_SIZE.Equals(message, StringComparison.OrdinalIgnoreCase))
				return true;

			if(ERR_CRYPTO_FAIL.Equals(message, StringComparison.OrdinalIgnoreCase))
				return true;

			if(ERR_READ_CHALLENGE.Equals(message, StringComparison.OrdinalIgnoreCase))
				return true;

			if(ERR_CHALLENGE_SIZE.Equals(message, StringComparison.OrdinalIgnoreCase))
				return true;


			// string.Contains is ordinal and case-sensitive, so this pass only catches error text
			// embedded in a longer message with its original casing. For example, "Error: Failed
			// Authentication Stage 2 (timeout)" returns true, but "error: failed authentication
			// stage 2 (timeout)" fails both passes and returns false.
			if(message.Contains(ERR_FAIL_AUTH_2))
				return true;

			if(message.Contains(ERR_FAIL_AUTH_3))
				return true;

			if(message.Contains(ERR_FAIL_DATA_SIZE))
				return true;

			if(message.Contains(ERR_CRYPTO_FAIL))
				return true;

			if(message.Contains(ERR_READ_CHALLENGE))
				return true;

			if(message.Contains(ERR_CHALLENGE_SIZE))
				return true;

			return false;
		}
	}
}
