// Stand-in for Unity's TouchScreenKeyboard (UnityEngine): the device keyboard. Open gives a shown keyboard that
// keeps its text; once it is no longer active it is done (entered, not cancelled). It covers no screen area.
namespace UnityEngine
{
    public class TouchScreenKeyboard
    {
        private TouchScreenKeyboard(string text)
        {
            this.text = text;
            active = true;
        }

        public static TouchScreenKeyboard Open(string text) => new TouchScreenKeyboard(text ?? string.Empty);

        public static Rect area => new Rect();

        public string text { get; set; }
        public bool active { get; set; }
        public bool done => !active;
        public bool wasCanceled => false;
    }
}
