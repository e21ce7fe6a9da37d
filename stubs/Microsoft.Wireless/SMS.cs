// Stand-in for the device's Microsoft.Wireless SMS API, which does not exist off the phone.
// SendMessage appends one line, the number, a tab and the text, to an outbox file: the
// SMS_OUTBOX environment variable, else sms-outbox.txt in the current folder.
using System;
using System.IO;

namespace Microsoft.Wireless
{
	public class SMS
	{
		public static void SendMessage(string number, string text)
		{
			// A radio cannot send to nobody.
			if (String.IsNullOrEmpty(number)) {
				throw new ArgumentException("no phone number", "number");
			}
			string outbox = Environment.GetEnvironmentVariable("SMS_OUTBOX");
			if (String.IsNullOrEmpty(outbox)) {
				outbox = "sms-outbox.txt";
			}
			File.AppendAllText(outbox, number + "\t" + text.Replace("\r", " ").Replace("\n", " ") + Environment.NewLine);
		}
	}
}
