using System;
using System.Text;
using UnityEngine;

namespace AM.Utils
{
	/// <summary>
	/// Collection of methods related to sending emails.
	/// </summary>
	public static class MailHelper
	{
		/// <summary>
		/// Sends email.
		/// </summary>
		public static void SendMail(string recipient, string subject, string body)
		{
			StringBuilder mail = new StringBuilder();
			mail.Append("mailto:");
			// The recipient is appended unescaped, while subject and body are escaped so spaces,
			// ampersands and question marks do not break the query string.
			mail.Append(recipient);
			mail.Append("?subject=");
			mail.Append(Uri.EscapeDataString(subject));
			mail.Append("&body=");
			mail.Append(Uri.EscapeDataString(body));
			Application.OpenURL(mail.ToString());
		}
	}
}
