/*
 * Exposes a ScaleChanged event for a parent whose scale can change.
 */
using System;


namespace BrideVik
{
	public interface IExtendedImageScalableParent
	{
		event EventHandler ScaleChanged;
	}
}
