/*
 * Lists the states a print job can be in, from awaiting and running to completed, canceled or
 * failed.
 */
namespace Briraria.Platform.PrintService.Background
{
   public enum PrintJobStatus
   {
      Awaiting,
      Starting,
      Running,
      Completed,
      Canceled,
      Failed
   }
}
