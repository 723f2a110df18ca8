/*
 * Holds the labels for a 26-key letter grid plus one punctuation key, and rewrites all of them
 * whenever either mode flag changes, so bound key buttons refresh. Setting Is123 or IsCapsLock
 * raises this object's own PropertyChanged. The handler the constructor attaches catches that and
 * calls UpdateKey. UpdateKey picks one of three fixed layouts and assigns every label through its
 * setter. Is123 overrides IsCapsLock, and this class never reads the labels back.
 */
using System.ComponentModel;

namespace LANROTEC.UI.OSK
{
    public class FullKeyPad : INotifyPropertyChanged
    {
        #region KeyQ ~ KeyM
        /// <summary>
        /// Each label setter raises PropertyChanged only when the new string differs, so a layout
        /// switch notifies just the keys whose text changes; for example going from lower to upper
        /// case raises all 26 letter names but not KeyDot, which stays ",".
        /// </summary>
        private string keyq;
        public string KeyQ { get { return keyq; } set { if (keyq != value) { keyq = value; NotifyPropertyChanged("KeyQ"); } } }

        private string keyw;
        public string KeyW { get { return keyw; } set { if (keyw != value) { keyw = value; NotifyPropertyChanged("KeyW"); } } }

        private string keye;
        public string KeyE { get { return keye; } set { if (keye != value) { keye = value; NotifyPropertyChanged("KeyE"); } } }


        private string keyr;
        public string KeyR { get { return keyr; } set { if (keyr != value) { keyr = value; NotifyPropertyChanged("KeyR"); } } }

        private string keyt;
        public string KeyT { get { return keyt; } set { if (keyt != value) { keyt = value; NotifyPropertyChanged("KeyT"); } } }

        private string keyy;
        public string KeyY { get { return keyy; } set { if (keyy != value) { keyy = value; NotifyPropertyChanged("KeyY"); } } }

        private string keyu;
        public string KeyU { get { return keyu; } set { if (keyu != value) { keyu = value; NotifyPropertyChanged("KeyU"); } } }

        private string keyi;
        public string KeyI { get { return keyi; } set { if (keyi != value) { keyi = value; NotifyPropertyChanged("KeyI"); } } }

        private string keyo;
        public string KeyO { get { return keyo; } set { if (keyo != value) { keyo = value; NotifyPropertyChanged("KeyO"); } } }

        private string keyp;
        public string KeyP { get { return keyp; } set { if (keyp != value) { keyp = value; NotifyPropertyChanged("KeyP"); } } }


        private string keya;
        public string KeyA { get { return keya; } set { if (keya != value) { keya = value; NotifyPropertyChanged("KeyA"); } } }

        private string keys;
        public string KeyS { get { return keys; } set { if (keys != value) { keys = value; NotifyPropertyChanged("KeyS"); } } }

        private string keyd;
        public string KeyD { get { return keyd; } set { if (keyd != value) { keyd = value; NotifyPropertyChanged("KeyD"); } } }

        private string keyf;
        public string KeyF { get { return keyf; } set { if (keyf != value) { keyf = value; NotifyPropertyChanged("KeyF"); } } }

        private string keyg;
        public string KeyG { get { return keyg; } set { if (keyg != value) { keyg = value; NotifyPropertyChanged("KeyG"); } } }

        private string keyh;
        public string KeyH { get { return keyh; } set { if (keyh != value) { keyh = value; NotifyPropertyChanged("KeyH"); } } }

        private string keyj;
        public string KeyJ { get { return keyj; } set { if (keyj != value) { keyj = value; NotifyPropertyChanged("KeyJ"); } } }

        private string keyk;
        public string KeyK { get { return keyk; } set { if (keyk != value) { keyk = value; NotifyPropertyChanged("KeyK"); } } }

        private string keyl;
        public string KeyL { get { return keyl; } set { if (keyl != value) { keyl = value; NotifyPropertyChanged("KeyL"); } } }


        private string keyz;
        public string KeyZ { get { return keyz; } set { if (keyz != value) { keyz = value; NotifyPropertyChanged("KeyZ"); } } }

        private string keyx;
        public string KeyX { get { return keyx; } set { if (keyx != value) { keyx = value; NotifyPropertyChanged("KeyX"); } } }

        private string keyc;
        public string KeyC { get { return keyc; } set { if (keyc != value) { keyc = value; NotifyPropertyChanged("KeyC"); } } }

        private string keyv;
        public string KeyV { get { return keyv; } set { if (keyv != value) { keyv = value; NotifyPropertyChanged("KeyV"); } } }

        private string keyb;
        public string KeyB { get { return keyb; } set { if (keyb != value) { keyb = value; NotifyPropertyChanged("KeyB"); } } }

        private string keyn;
        public string KeyN { get { return keyn; } set { if (keyn != value) { keyn = value; NotifyPropertyChanged("KeyN"); } } }

        private string keym;
        public string KeyM { get { return keym; } set { if (keym != value) { keym = value; NotifyPropertyChanged("KeyM"); } } }
        #endregion KeyQ ~ KeyM

        /// <summary>
        /// Caps mode only takes effect while Is123 is false, because UpdateKey tests Is123 first.
        /// </summary>
        private bool isCapsLock;
        public bool IsCapsLock { get { return isCapsLock; } set { if (isCapsLock != value) { isCapsLock = value; NotifyPropertyChanged("IsCapsLock"); } } }

        /// <summary>
        /// Number and symbol mode; when true the letter positions show digits and symbols
        /// regardless of IsCapsLock.
        /// </summary>
        private bool is123;
        public bool Is123 { get { return is123; } set { if (is123 != value) { is123 = value; NotifyPropertyChanged("Is123"); } } }

        /// <summary>
        /// Label of the extra punctuation key: "." in number mode and "," in both letter modes.
        /// </summary>
        private string keydot;
        public string KeyDot { get { return keydot; } set { if (keydot != value) { keydot = value; NotifyPropertyChanged("KeyDot"); } } }

        public FullKeyPad()
        {
            // The fields already default to false, so these setters raise nothing; the explicit
            // UpdateKey call is what fills the labels with the lowercase layout before anything
            // reads them.
            IsCapsLock = false;
            Is123 = false;
            UpdateKey();

            // Subscribing to its own event is what makes later flag toggles re-run UpdateKey; it
            // also means PropertyChanged always has at least one handler after construction.
            this.PropertyChanged += new PropertyChangedEventHandler(FullKeyPad_PropertyChanged);
        }

        /// <summary>
        /// Reacts only to the two flag names; the label changes raised inside UpdateKey also arrive
        /// here but match neither string, so they cause no recursion. The strings must match those
        /// passed by the flag setters.
        /// </summary>
        void FullKeyPad_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Is123")
                UpdateKey();

            if (e.PropertyName == "IsCapsLock")
                UpdateKey();
        }

        /// <summary>
        /// Chooses the layout from both flags. For example, Is123 true with IsCapsLock true gives
        /// digits; turning Is123 off afterwards gives uppercase because the caps flag was kept.
        /// Toggling caps while in number mode re-runs To123, whose assignments equal the current
        /// labels and so raise nothing.
        /// </summary>
        void UpdateKey()
        {
            if (Is123)
                To123();
            else
            {
                if (IsCapsLock)
                    ToUpper();
                else
                    ToLower();
            }
        }

        /// <summary>
        /// The top row becomes the digits 1 to 0 and the other two rows become symbols, keeping the
        /// same positions as the letters.
        /// </summary>
        void To123()
        {
            KeyQ = "1";
            KeyW = "2";
            KeyE = "3";
            KeyR = "4";
            KeyT = "5";
            KeyY = "6";
            KeyU = "7";
            KeyI = "8";
            KeyO = "9";
            KeyP = "0";
            KeyA = "!";
            KeyS = "@";
            KeyD = "#";
            KeyF = "$";
            KeyG = "%";
            KeyH = "&";
            KeyJ = "*";
            KeyK = "(";
            KeyL = ")";
            KeyZ = "'";
            KeyX = "/";
            KeyC = "-";
            KeyV = "_";
            KeyB = ":";
            KeyN = ";";
            KeyM = "?";

            KeyDot = ".";
        }

        void ToUpper()
        {
            KeyQ = "Q";
            KeyW = "W";
            KeyE = "E";
            KeyR = "R";
            KeyT = "T";
            KeyY = "Y";
            KeyU = "U";
            KeyI = "I";
            KeyO = "O";
            KeyP = "P";
            KeyA = "A";
            KeyS = "S";
            KeyD = "D";
            KeyF = "F";
            KeyG = "G";
            KeyH = "H";
            KeyJ = "J";
            KeyK = "K";
            KeyL = "L";
            KeyZ = "Z";
            KeyX = "X";
            KeyC = "C";
            KeyV = "V";
            KeyB = "B";
            KeyN = "N";
            KeyM = "M";

            KeyDot = ",";
        }

        void ToLower()
        {
            KeyQ = "q";
            KeyW = "w";
            KeyE = "e";
            KeyR = "r";
            KeyT = "t";
            KeyY = "y";
            KeyU = "u";
            KeyI = "i";
            KeyO = "o";
            KeyP = "p";
            KeyA = "a";
            KeyS = "s";
            KeyD = "d";
            KeyF = "f";
            KeyG = "g";
            KeyH = "h";
            KeyJ = "j";
            KeyK = "k";
            KeyL = "l";
            KeyZ = "z";
            KeyX = "x";
            KeyC = "c";
            KeyV = "v";
            KeyB = "b";
            KeyN = "n";
            KeyM = "m";

            KeyDot = ",";
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name only if some handler is attached; every
        /// setter in this class routes through here.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged Members
    }
}
