/*
 * Event data carrying the id of a user that has just been registered.
 */
using System;

namespace BrideVik.ApplicationServer.UI.Dialogs
{
	public class NewUserRegisteredEventArgs : EventArgs
	{
		public int NewUserId { get; private set; }

		public NewUserRegisteredEventArgs(int newUserId)
		{
			NewUserId = newUserId;
		}
	}
}
