using System;
using Xamarin.Forms;

namespace SELDERIA.Droid
{
    // On a phone MainActivity.OnCreate calls Forms.Init and LoadApplication(new App());
    // here the same start runs the app on the text screen, reading commands from standard input.
    public static class MainActivity
    {
        public static void Main(string[] args)
        {
            OnCreate();
            Screen.Run(() => new App(), Console.In, Console.Out);
        }

        // what the platform gives an app before it starts: Forms with the head's services, and the app's documents folder
        public static void OnCreate()
        {
            Forms.Init(typeof(MainActivity).Assembly);
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
        }
    }
}
