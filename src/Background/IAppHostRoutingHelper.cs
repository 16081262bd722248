/*
 * Asynchronous host-routing queries: check whether a base address is local, refresh the host list,
 * and get the local or print-ready host address.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Briraria.Platform.PrintService.Background
{
   public interface IAppHostRoutingHelper
   {
      Task<bool> IsLocalHostAsync(string hostBaseAddress, CancellationToken cancellationToken = default);

      Task UpdateHostListAsync(CancellationToken cancellationToken = default);

      /// <summary>
      /// Returns a tuple instead of an out parameter, because async implementations cannot declare
      /// out parameters.
      /// </summary>
      Task<(string hostBaseAddress, bool isOutResult)> GetLocalHostBaseAddressAsync(CancellationToken cancellationToken = default);

      Task<string> GetPrintReadyHostBaseAddressAsync(CancellationToken cancellationToken = default);
   }
}
