/*
 * Event data carrying the print job descriptor that was just added.
 */
using System;

namespace Briraria.Platform.PrintService.Background;

public class AddJobEventArgs : EventArgs
{
	public PrintJobDescriptor Added { get; }

	public AddJobEventArgs(PrintJobDescriptor added)
	{
		Added = added;
	}
}
