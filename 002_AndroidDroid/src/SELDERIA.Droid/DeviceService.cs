using System;
using System.IO;
using System.Threading.Tasks;
using SELDERIA.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(SELDERIA.Droid.DeviceService))]
namespace SELDERIA.Droid
{
    public class DeviceService : IDeviceService
    {
        // this machine's id stands for the phone's
        public Task<string> GetIdentifierAsync()
        {
            const string machineId = "/etc/machine-id";
            return Task.FromResult(File.Exists(machineId) ? File.ReadAllText(machineId).Trim() : Environment.MachineName);
        }

        // no SIM card here
        public Task<string> GetNumberAsync() => Task.FromResult("");

        // stand-in for Firebase Cloud Messaging: the topic subscribed is printed on the screen
        public void FirebaseSubscribirTema() => Screen.Print("PUSH suscrito al tema: general");
        public void FirebaseSuscribirEmpleados() => Screen.Print("PUSH suscrito al tema: empleados");
        public void FirebaseSuscribirObreros() => Screen.Print("PUSH suscrito al tema: obreros");

        public void ToastLong(string message) => Screen.Print("TOAST " + message);
        public void ToastShort(string message) => Screen.Print("TOAST " + message);
    }
}
