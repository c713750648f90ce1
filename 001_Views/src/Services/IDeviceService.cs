/*
 * Platform operations the shared code calls: async identifier and number lookups, Firebase topic
 * subscriptions, and long or short toast messages.
 */
using System.Threading.Tasks;

namespace SELDERIA.Services
{
    public interface IDeviceService
    {
        Task<string> GetIdentifierAsync();
        Task<string> GetNumberAsync();
        void FirebaseSubscribirTema();
        void FirebaseSuscribirEmpleados();
        void FirebaseSuscribirObreros();
        void ToastLong(string message);
        void ToastShort(string message);
    }
}
