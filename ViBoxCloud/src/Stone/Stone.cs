/*
 * Holds one stone's identity, weight and grading attributes as change-notifying properties for
 * data binding. Each setter except IsFancyColor raises PropertyChanged through DataModel only when
 * the value really changes. Color, FancyGrade and IsFancyColor keep each other consistent: a fancy
 * grade forces Color to "Fancy", a non-fancy color clears the fancy fields, and IsFancyColor
 * follows Color. StoneViewModel fills these properties by reflection and watches their changes.
 */
using System.Waf.Applications;

namespace ViBoxCloud.Stone
{
    /// <summary>
    /// Marker attribute with no members. It tags IsUploadedToCloud, the one property set from a
    /// cloud lookup rather than from the description.
    /// </summary>
    public class NonSerialiazableAttribute : System.Attribute { }

    public class Stone: DataModel
    {
        #region Fields

        private string _id;
        private string _cut;
        private decimal? _weight;
        private string _cutModification;
        private string _clarity;
        private string _cutQuality;
        private string _color;
        private string _fancyGrade;
        private string _fancyHue;
        private string _fancyColorModifier;
        private string _fancyColorDistribution;
        /// <summary>
        /// Three states: null when Color is null, true for "Fancy", false for any other color.
        /// </summary>
        private bool? _isFancyColor;
        private bool _isUploadedToCloud;
        #endregion

        #region Public Properties

        public string ID
        {
            get { return _id; }
            set
            {
                // Skipping unchanged values means repeated assignments raise no event, so they
                // neither restart StoneViewModel's 500 ms throttle nor trigger another lookup.
                if (_id != value)
                {
                    _id = value;
                    RaisePropertyChanged("ID");
                }
            }
        }

        public string Cut
        {
            get { return _cut; }
            set
            {
                if (_cut != value)
                {
                    _cut = value;
                    RaisePropertyChanged("Cut");
                }
            }
        }

        public decimal? Weight
        {
            get { return _weight; }
            set
            {
                if (_weight != value)
                {
                    _weight = value;
                    RaisePropertyChanged("Weight");
                }
            }
        }

        public string CutModification
        {
            get { return _cutModification; }
            set
            {
                if (_cutModification != value)
                {
                    _cutModification = value;
                    RaisePropertyChanged("CutModification");
                }
            }
        }

        public string Clarity
        {
            get { return _clarity; }
            set
            {
                if (_clarity != value)
                {
                    _clarity = value;
                    RaisePropertyChanged("Clarity");
                }
            }
        }

        public string CutQuality
        {
            get { return _cutQuality; }
            set
            {
                if (_cutQuality != value)
                {
                    _cutQuality = value;
                    RaisePropertyChanged("CutQuality");
                }
            }
        }

        public string Color
        {
            get { return _color; }
            set
            {
                if (_color != value)
                {
                    _color = value;
                    // Worked case: setting "Fancy" stores it and sets IsFancyColor true, whose
                    // setter assigns Color = "Fancy" again; that inner call sees no change and
                    // stops, which ends the mutual calls. Setting "D" sets IsFancyColor false,
                    // which clears all four fancy fields. The comparison is exact and
                    // case-sensitive.
                    if (_color == null)
                    {
                        IsFancyColor = null;
                    }
                    else if (_color.Equals("Fancy")) 
                    {
                        IsFancyColor = true;
                    }
                    else
                    {
                        IsFancyColor = false;
                    }
                    RaisePropertyChanged("Color");
                }
            }
        }

        public string FancyGrade
        {
            get { return _fancyGrade; }
            set
            {
                if (_fancyGrade != value)
                {
                    // A non-null grade makes the stone fancy before the grade is stored, and that
                    // sets Color to "Fancy", so a grade that arrives after a normal color such as
                    // "D" replaces that color. Setting null leaves Color untouched.
                    if (value != null)
                    {
                        IsFancyColor = true;
                    }
                    _fancyGrade = value;
                    RaisePropertyChanged("FancyGrade");
                }
            }
        }

        public string FancyHue
        {
            get { return _fancyHue; }
            set
            {
                if (_fancyHue != value)
                {
                    _fancyHue = value;
                    RaisePropertyChanged("FancyHue");
                }
            }
        }

        public string FancyColorModifier
        {
            get { return _fancyColorModifier; }
            set
            {
                if (_fancyColorModifier != value)
                {
                    _fancyColorModifier = value;
                    RaisePropertyChanged("FancyColorModifier");
                }
            }
        }

        public string FancyColorDistribution
        {
            get { return _fancyColorDistribution; }
            set
            {
                if (_fancyColorDistribution != value)
                {
                    _fancyColorDistribution = value;
                    RaisePropertyChanged("FancyColorDistribution");
                }
            }
        }

        public bool? IsFancyColor
        {
            get { return _isFancyColor; }
            set 
            {
                // There is no change check here, so this setter always raises PropertyChanged, and
                // false or null always clear the fancy fields. True sets Color to "Fancy"; false
                // and null leave Color as it is.
                _isFancyColor = value;
                if (_isFancyColor ?? false)
                {
                    Color = "Fancy";
                }
                else
                {
                    ClearFancy();
                }
                RaisePropertyChanged("IsFancyColor");
            }
        }

        [NonSerialiazableAttribute]
        public bool IsUploadedToCloud
        {
            get
            { return _isUploadedToCloud; }
            set
            {
                if (_isUploadedToCloud != value)
                {
                    _isUploadedToCloud = value;
                    RaisePropertyChanged("IsUploadedToCloud");
                }
            }
        }

        /// <summary>
        /// Color = null sets IsFancyColor to null, which also clears the fancy fields; they are
        /// cleared here as well for a stone whose Color was already null.
        /// </summary>
        public void Clear()
        {
            ID = null;
            Weight = null;
            Cut = null;
            CutQuality = null;
            CutModification = null;
            Clarity = null;
            Color = null;
            ClearFancy();
            // Resetting this flag means a cleared stone shows as not uploaded until a later lookup
            // reports otherwise.
            IsUploadedToCloud = false;
        }

        private void ClearFancy()
        {
            // Each field is cleared through its setter and raises PropertyChanged only if it held
            // a value. FancyGrade = null does not touch IsFancyColor, so clearing starts no
            // further recursion.
            FancyColorDistribution = null;
            FancyGrade = null;
            FancyHue = null;
            FancyColorModifier = null;
        }

        #endregion
    }
}
