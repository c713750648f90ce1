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
            Forms.Init(typeof(MainActivity).Assembly);
            Screen.Run(() => new App(), Console.In, Console.Out);
        }
    }
}
