// Stand-in for Lottie's AnimationView: no drawing; the text screen shows it only while it plays.
using Xamarin.Forms;

namespace Lottie.Forms
{
    public class AnimationView : View
    {
        private bool _played;
        public string Animation { get; set; }
        public bool AutoPlay { get; set; }
        public bool Loop { get; set; }
        public float Speed { get; set; } = 1;
        public void Play() => _played = true;
        internal override string Describe(string name) => AutoPlay || _played ? Line("Animation", name, Animation) : null;
    }
}
