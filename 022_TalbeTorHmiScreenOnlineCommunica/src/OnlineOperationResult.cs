/*
 * Result of an online operation. The constructor that takes a message marks a failure and rejects
 * a null message, while the int-only constructor marks a success. Succeeded is one shared success
 * instance.
 */
using System;

namespace TalbeTor.HmiScreen.Online.Communication
{
	public class OnlineOperationResult
	{
		public bool IsSucceeded { get; }
		public int ErrorId { get; }
		public string ErrorMessage { get; }

		public OnlineOperationResult ( string errorMessage, int errorId = 0 )
		{
			IsSucceeded = false;
			ErrorId = errorId;
			ErrorMessage = errorMessage ?? throw new ArgumentNullException ( nameof ( errorMessage ) );
		}

		public OnlineOperationResult ( int errorId = 0 )
		{
			IsSucceeded = true;
			ErrorId = errorId;
		}

		public static readonly OnlineOperationResult Succeeded = new OnlineOperationResult ();
	}
}
