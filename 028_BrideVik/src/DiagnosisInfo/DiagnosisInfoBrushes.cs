/*
 * Maps a nullable connection state to fill and stroke brushes; a null state gives null from both
 * methods.
 */
using System.Windows.Media;
using BrideVik.ApplicationServer.Standard.Diagnosis;

namespace BrideVik.DiagnosisInfo
{
	public static class DiagnosisInfoBrushes
	{
		public static Brush GetFillBrush(DiagnosisEndPointConnectionState? state, bool isSoftError = false)
		{
			if (state == null)
			{
				return null;
			}

			switch (state)
			{
				case DiagnosisEndPointConnectionState.Connecting:
					return Brushes.Blue;

				case DiagnosisEndPointConnectionState.ConnectionError:
					// A soft error is drawn orange instead of red.
					if (isSoftError)
					{
						return Brushes.Orange;
					}

					return Brushes.Red;

				case DiagnosisEndPointConnectionState.Connected:
					return Brushes.LawnGreen;

				default:
					// States other than the three handled ones get a new brush of the theme's
					// half-transparent color on each call.
					var result = new SolidColorBrush(Styles.Theme.HalfTransparentUnifiedEColor);
					return result;
			}
		}

		public static Brush GetStrokeBrush(DiagnosisEndPointConnectionState? state, bool isSecondaryStatus = false)
		{
			if (state == null)
			{
				return null;
			}

			switch (state)
			{
				case DiagnosisEndPointConnectionState.Connecting:
					// Most stroke cases build a new SolidColorBrush on each call; only the
					// secondary error case returns a shared Brushes instance.
					return new SolidColorBrush(Color.FromRgb(37, 46, 84));
				case DiagnosisEndPointConnectionState.ConnectionError:
					if (isSecondaryStatus)
					{
						return Brushes.DarkOrange;
					}

					return new SolidColorBrush(Color.FromRgb(156, 15, 15));
				case DiagnosisEndPointConnectionState.Connected:
					return new SolidColorBrush(Color.FromRgb(42, 211, 50));
				default:
					return new SolidColorBrush(Color.FromRgb(37, 46, 84));
			}
		}
	}
}
