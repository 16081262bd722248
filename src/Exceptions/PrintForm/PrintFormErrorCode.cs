/*
 * Print-form error codes whose numeric values match HTTP statuses 401, 403 and 404.
 */
namespace Briraria.Platform.PrintService.Exceptions.PrintForm
{
   public enum PrintFormErrorCode
   {
      Unauthorized = 401,

      Forbidden = 403,

      NotFound = 404
   }
}
