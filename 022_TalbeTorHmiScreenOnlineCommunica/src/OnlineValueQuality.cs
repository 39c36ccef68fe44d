using System;

namespace TalbeTor.HmiScreen.Online.Communication
{
	/// <summary>
	/// Defaults to good quality: the default struct has m_HasError false and ErrorMessage null.
	/// </summary>
	public struct OnlineValueQuality
	{
		private bool m_HasError;

		/// <summary>
		/// Returns true when no error occured.
		/// </summary>
		public bool IsGood
		{
			get { return !m_HasError; }
		}

		public OnlineValueQuality ( bool isGood = true, string errorMessage = null )
		{
			m_HasError = !isGood;
			if ( !isGood )
			{
				// A bad quality must carry a message; only good quality may leave it null.
				ErrorMessage = errorMessage ?? throw new ArgumentNullException ( nameof ( errorMessage ) );
			}
			else
			{
				ErrorMessage = null;
			}
		}

		/// <summary>
		/// Error message in case of quality is bad.
		/// </summary>
		public string ErrorMessage { get; }
	}
}
