/*
 * Turns a free-text stone description into a Stone and keeps that stone in step with the cloud
 * catalog. Setting DescriptionString clears the stone, extracts a weight written as a number
 * followed by "ct", and, for polished stones, finds each grading field's values as
 * separator-bounded tokens; the text before the earliest recognised token becomes the ID.
 * ParseWeight resets the shared position state that CheckSubStrings then extends, so weight
 * parsing must run first. Separately, the stone's property changes are throttled, and when the
 * last one was ID a thread-pool task fetches the stone's parameters through CloudViewModel and
 * posts the values back through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Waf.Applications;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Threading;
using Cloud_API_ManagedWrapper;

namespace ViBoxCloud.Stone
{
    /// <summary>
    /// CloudViewModel is filled by MEF import. When it is null, HandleIDChange returns at once and
    /// no lookups happen.
    /// </summary>
    [Export("StoneViewModel", typeof(StoneViewModel))]
    public class StoneViewModel : DataModel
    {
        #region Nested Classes

        /// <summary>
        /// Describes one Stone property that can be parsed: the property name to set by reflection,
        /// its canonical values, and optional aliases that map another spelling to a canonical
        /// value, such as "RBC" to "Round".
        /// </summary>
        private class StoneInfoField
        {
            public StoneInfoField(string fieldName, string[] possibleValues, Dictionary<string, string> possibleReplacements = null)
            {
                FieldName = fieldName;
                PossibleFieldValues = possibleValues;
                PossibleReplacements = possibleReplacements;
            }

            public string FieldName { get; set; }
            public string[] PossibleFieldValues { get; set; }
            public Dictionary<string, string> PossibleReplacements { get; set; }
        }

        #endregion

        #region Fields

        private string _descriptionString;
        /// <summary>
        /// Subscription to the current Stone's property changes; the Stone setter disposes it when
        /// the stone is replaced.
        /// </summary>
        private IDisposable _observable;
        private Stone _stone;
        private bool _isPolished;

        /// <summary>
        /// Maps Stone property names to the field names read from the cloud parameters response in
        /// HandleIDChange. Properties not listed here, such as ID and FancyColorDistribution, are
        /// never overwritten from the cloud.
        /// </summary>
        Dictionary<string, string> _stoneParametersDictionary = new Dictionary<string, string>
        {
            {"Weight", "carat"},
            {"Cut", "cutShape"},
            {"CutQuality", "cutQuality"},
            {"Color", "color"},
            {"Clarity", "clarity"},
            {"CutModification", "cutModification"},
            {"FancyGrade", "fancyGrade"},
            {"FancyHue", "fancyColorDescHue"},
            {"FancyColorModifier", "fancyColorDescModifier"}
        };

        #region Calculation Helpers

        /// <summary>
        /// One or more spaces, underscores or hyphens. Every token match is framed by this on both
        /// sides.
        /// </summary>
        string SEPARATORS_REGEXP = "[ _-]+";
        /// <summary>
        /// An integer with an optional decimal part after a comma or a point, such as "1,25" or
        /// "0.5".
        /// </summary>
        string DOUBLE_REGEXP = @"\d+([,.]\d+)?";
        /// <summary>
        /// A separated weight such as " 1.02ct ". Matching is case-sensitive, so "1.02CT" is not
        /// found. A separator is needed before the number, so a weight at the very start of the
        /// text is not found either.
        /// </summary>
        string WEIGHT_REGEXP = @"[ _-]+\d+([,.]\d+)?[c][t][ _-]+";

        private Regex _regexDouble;
        private Regex _regexWeight;

        private List<StoneInfoField> _fieldsList;
        private String[] CLARTITIES = new string[] { "FL", "IF", "VVS1", "VVS2", "VS1", "VS2", "SI1", "SI2", "I1", "I2", "I3" };
        private String[] CUTS = new string[] { "Asscher", "Cushion", "Emerald", "Heart", "Marquise", "Oval", "Pear", "Princess", "Radiant", "Round" };
        /// <summary>
        /// Tried only when no canonical cut matched; both aliases yield "Round".
        /// </summary>
        private Dictionary<string, string> CUT_ABBREVATIONS = new Dictionary<string, string>{
            {"RBC", "Round"},
            {"Brilliant", "Round"}
        };


        private String[] FANCY_GRADES = new string[] { "Faint", "Very Light", "Light", "Fancy Light", "Fancy", "Fancy Intense", "Fancy Dark", "Fancy Deep", "Fancy Vivid" };
        private String[] FANCY_HUES = new string[] {"Pink",
                "Orangy-Pink",
                "Pinkish-Orange",
                "Orange",
                "Yellowish-Orange",
                "Yellow-Orange",
                "Orange-Yellow",
                "Orangy-Yellow",
                "Yellow",
                "Greenish-Yellow",
                "Green-Yellow",
                "Yellow-Green",
                "Yellowish-Green",
                "Green",
                "Bluish-Green",
                "Blue-Green",
                "Green-Blue",
                "Greenish-Blue",
                "Blue",
                "Violetish-Blue",
                "Bluish-Violet",
                "Violet",
                "Purple",
                "Pinkish-Purple",
                "Pink-Purple",
                "Purple-Pink",
                "Purplish-Pink",
                "Pink",
                "Brown-Pink",
                "Pink-Brown",
                "Pinkish-Brown",
                "Orangy Yellow",
                "Greenish-Yellow",
                "Green-Yellow",
                "Yellow-Green",
                "Brown-Pink",
                "Pink-Brown",
                "Pinkish-Brown",
                "Orangy Yellow",
                "Greenish-Yellow",
                "Green-Yellow",
                "Yellow-Green",
                "Brown-Pink",
                "Pink-Brown",
                "Orange-Brown",
                "Yellow-Brown",
                "Brown-Greenish Yellow",
                "Gray-Greenish Yellow",
                "Gray-Yellowish Green",
                "Gray-Green",
                "Gray-Blue",
                "Gray-Violet",
                "Gray-Purple",
                "Brown-Purple"
        };
        private String[] FANCY_DISTRIBUTION = new string[] { "Even", "Uneven" };

        private String[] CUT_QUALITIES = new string[] { "Excellent",
            "Very Good",
            "Good",
            "Fair",
            "Poor" };

        private String[] COLORS = new string[] { "Fancy", "D", "E", "F", "G", "H", "I", "J", "K", "L", "M", "N", "O-P", "Q-R", "S-T", "U-V", "W-X", "Y-Z" };
        /// <summary>
        /// Single letters map to the two-letter color ranges. For example, " q " with no canonical
        /// color present yields Color "Q-R".
        /// </summary>
        private Dictionary<string, string> COLOR_ABBREVATIONS = new Dictionary<string, string>{
            {"O", "O-P"},
            {"P", "O-P"},
            {"Q", "Q-R"},
            {"R", "Q-R"},
            {"S", "S-T"},
            {"T", "S-T"},
            {"U", "U-V"},
            {"V", "U-V"},
            {"W", "W-X"},
            {"X", "W-X"},
            {"Y", "Y-Z"},
            {"Z", "Y-Z"}
        };

        String[] FANCY_COLOR_MODIFIERS = new string[] { "Brownish", "Brown", "Grayish", "Gray" };
        private System.Windows.Threading.Dispatcher _dispatcher;

        /// <summary>
        /// Index where the ID part of the description ends. ParseWeight and CheckSubStrings lower
        /// it with each match.
        /// </summary>
        private int _minPosition;
        private int _maxPosition;
        /// <summary>
        /// Start and end of each token a field was parsed from.
        /// </summary>
        private List<Tuple<int, int>> _foundSpans = new List<Tuple<int, int>>();
    
        #endregion

        #endregion

        /// <summary>
        /// Raised explicitly from DescriptionString and, through the dispatcher, from
        /// HandleIDChange, because it depends on Stone.ID rather than on a field of this class.
        /// </summary>
        public bool IsValidStoneName
        {
            get { return Stone != null && !string.IsNullOrEmpty(Stone.ID) ;}
        }

        #region Construction and Destruction

        /// <summary>
        /// Stone is assigned first, so the change subscription exists from the start. Setting
        /// IsPolished = true finds DescriptionString already null, so its reset does nothing.
        /// Posted updates later run on the dispatcher of the thread that creates this instance.
        /// </summary>
        public StoneViewModel()
        {
            _regexDouble = new Regex(DOUBLE_REGEXP);
            _regexWeight = new Regex(WEIGHT_REGEXP);
            Stone = new Stone();

            // Order matters here. Earlier fields record their token spans first, and
            // CheckSubStrings skips shorter matches that lie inside those spans. Color also comes
            // before FancyGrade, so a fancy grade found later replaces a normal color with "Fancy"
            // through Stone's setters.
            _fieldsList = new List<StoneInfoField>{
                new StoneInfoField("Cut", CUTS, CUT_ABBREVATIONS),
                new StoneInfoField("Color", COLORS, COLOR_ABBREVATIONS),
                new StoneInfoField("Clarity", CLARTITIES),
                new StoneInfoField("FancyGrade", FANCY_GRADES),
                new StoneInfoField("FancyColorDistribution", FANCY_DISTRIBUTION),
                new StoneInfoField("FancyHue", FANCY_HUES),
                new StoneInfoField("FancyColorModifier", FANCY_COLOR_MODIFIERS),
                new StoneInfoField("CutQuality", CUT_QUALITIES)
            };
            

            // Default collection views over copies of the arrays, kept in the arrays' order, for
            // bound pick lists.
            Cuts = CollectionViewSource.GetDefaultView(new ObservableCollection<string>(CUTS));
            Colors = CollectionViewSource.GetDefaultView(new ObservableCollection<string>(COLORS));
            Clarities = CollectionViewSource.GetDefaultView(new ObservableCollection<string>(CLARTITIES));
            FancyGrades = CollectionViewSource.GetDefaultView(new ObservableCollection<string>(FANCY_GRADES));
            FancyDistributions = CollectionViewSource.GetDefaultView(new ObservableCollection<string>(FANCY_DISTRIBUTION));
            FancyHues = CollectionViewSource.GetDefaultView(new ObservableCollection<string>(FANCY_HUES));
            FancyColorModifiers = CollectionViewSource.GetDefaultView(new ObservableCollection<string>(FANCY_COLOR_MODIFIERS));
            CutQualities = CollectionViewSource.GetDefaultView(new ObservableCollection<string>(CUT_QUALITIES));
            IsPolished = true;
            _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }

        ~StoneViewModel()
        {
            if (_observable != null)
            {
                _observable.Dispose();
            }
        }

        #endregion

        #region Public Properties
        public string DescriptionString
        {
            get { return _descriptionString; }
            set
            {
                if (_descriptionString != value)
                {
                    _descriptionString = value;
                    // The stone is rebuilt from scratch on every change, so values edited by hand
                    // are lost when the text changes. Clearing ID first also guarantees that the
                    // ID assigned below raises a change event.
                    Stone.Clear();
                    if (!string.IsNullOrEmpty(_descriptionString))
                    {
                        // The trailing space lets a weight at the end of the text meet
                        // WEIGHT_REGEXP's closing separator.
                        ParseWeight(_descriptionString + " ");
                        if(IsPolished)
                            ParseFields();
                        // Worked example: "AB12 1.5ct VS1" gives Weight 1.5 from the match at
                        // index 4 and Clarity VS1 from index 10, so _minPosition is 4 and ID is
                        // "AB12". If nothing matched, the sentinel Length+1 remains and the whole
                        // text becomes the ID.
                        if (_minPosition < _descriptionString.Length)
                        {
                            Stone.ID = _descriptionString.Substring(0, _minPosition);
                        }
                        else
                        {
                            Stone.ID = _descriptionString;
                        }
                    }
                    RaisePropertyChanged("DescriptionString");
                    RaisePropertyChanged("IsValidStoneName");
                }
            }
        }

        [Import("CloudViewModel", typeof(CloudViewModel))]
        public CloudViewModel CloudViewModel { get; set; }

        /// <summary>
        /// Runs on a thread-pool task started by the throttled subscription. The throttle passes on
        /// only the last event of a 500 ms burst, so the lookup runs only when ID was the last
        /// stone property to change. The changes this method posts back fail the same name test, so
        /// they start no new lookup.
        /// </summary>
        public void HandleIDChange(object stone, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "ID" || CloudViewModel == null)
            {
                return;
            }
            // This thread does not own the dispatcher, so every change to Stone or to this view
            // model is posted with BeginInvoke; the posted actions run later on the dispatcher's
            // thread.
            _dispatcher.BeginInvoke(new Action(() => RaisePropertyChanged("IsValidStoneName")));
            CStoneParamsBaseManaged response;
            // Serializes lookups from overlapping tasks of this instance. Stone.ID is read here,
            // on the worker thread, at the moment of the call.
            lock (this)
            {
                response = CloudViewModel.GetStoneParams(Stone.ID);
            }
            // A null response, whether the request failed or the stone is unknown, marks the stone
            // as not uploaded and leaves the parsed fields as they are.
            if (response == null)
            {
                _dispatcher.BeginInvoke(new Action(() => Stone.IsUploadedToCloud = false));
                return;
            }
            _dispatcher.BeginInvoke(new Action(() => Stone.IsUploadedToCloud = true));

            // Only properties listed in _stoneParametersDictionary are applied. A field the
            // response lacks comes back as null and keeps the parsed value.
            foreach (var prop in typeof(Stone).GetProperties())
            {
                string serverField;
                string fieldValue;
                if (_stoneParametersDictionary.TryGetValue(prop.Name, out serverField))
                {
                    fieldValue = response.GetField(serverField);
                    if (fieldValue != null)
                    {
                        // Weight is a nullable decimal, so the server text is parsed with the
                        // invariant culture, as in "1.02"; text that does not parse leaves the
                        // weight unchanged. The other mapped properties are strings set by
                        // reflection, which runs their setters, so a color or grade from the
                        // server also updates IsFancyColor.
                        if (prop.Name == "Weight")
                        {
                            decimal newWeight;
                            if (decimal.TryParse(fieldValue, NumberStyles.Float, CultureInfo.InvariantCulture, out newWeight))
                            {
                                _dispatcher.BeginInvoke(new Action(() => Stone.Weight = newWeight));
                            }
                        }
                        else
                        {
                            _dispatcher.BeginInvoke(new Action(() => prop.SetValue(Stone, fieldValue, null)));
                        }
                    }
                }
            }
        }

        public bool IsPolished {
            get { return _isPolished; }
            set
            {
                if (_isPolished != value)
                {
                    _isPolished = value;
                    RaisePropertyChanged("IsPolished");
                    // Switching mode discards the description, which clears the stone. If the
                    // description is already null, nothing is cleared.
                    DescriptionString = null;
                }
            }
        }

        public Stone Stone
        {
            get { return _stone; }
            set
            {
                if (_stone != value)
                {
                    // The old subscription is disposed first, so a replaced stone no longer
                    // triggers lookups.
                    if (_observable != null)
                    {
                        _observable.Dispose();
                        _observable = null;
                    }

                    _stone = value;
                    RaisePropertyChanged("Stone");
                   
                    if (_stone != null)
                    {
                        // Throttle forwards only the last event, and only after 500 ms without
                        // another change. Each forwarded event starts its own task, so lookups can
                        // overlap and then queue on the lock in HandleIDChange.
                        _observable = Observable
                            .FromEventPattern<PropertyChangedEventArgs>(_stone, "PropertyChanged")
                            .Throttle(TimeSpan.FromMilliseconds(500))
                            .Subscribe(s => System.Threading.Tasks.Task.Factory.StartNew(()=>HandleIDChange(s.Sender, s.EventArgs)));
                    }
                }
            }
        }

        public ICollectionView Clarities { get; set; }

        public ICollectionView Cuts { get; set; }

        public ICollectionView FancyGrades { get; set; }

        public ICollectionView FancyHues { get; set; }

        public ICollectionView FancyDistributions { get; set; }

        public ICollectionView FancyColorModifiers { get; set; }

        public ICollectionView Colors { get; set; }

        public ICollectionView CutQualities { get; set; }

        #endregion

        #region Private Methods

        private void ParseFields()
        {
            //check for color, grade, cut, clarity, hue
            foreach (StoneInfoField info in _fieldsList)
            {
                string result;
                // Canonical values are tried first, and aliases only when none of them matched.
                if (!CheckSubStrings(info.PossibleFieldValues.ToList<string>(), out result))
                {
                    if (info.PossibleReplacements == null
                        || !CheckSubStrings(info.PossibleReplacements.Keys.ToList<string>(), out result))
                    {
                        continue;
                    }
                    // CheckSubStrings returns the pattern in its original case, so the found alias
                    // is an exact key here. For example, " rbc " gives Cut "Round". Values are
                    // assigned by reflection, so Stone's setters and their fancy-color rules run.
                    result = info.PossibleReplacements[result];
                }
                // A field name with no matching Stone property is skipped.
                var prop = typeof(Stone).GetProperty(info.FieldName);
                if (prop != null)
                    prop.SetValue(Stone, result, null);
            }
        }

        private void ParseWeight(string input)
        {
            Stone.Clear();
            // Length+1 lies past any possible match index, so it tells DescriptionString that
            // nothing was found.
            _minPosition = _descriptionString.Length+1;
            _maxPosition = -1;
            // Clearing the spans keeps those from the previous description from hiding matches in
            // this one.
            _foundSpans.Clear();
            
            MatchCollection weightMatches = _regexWeight.Matches(input);
            if (weightMatches.Count == 0)
                return;

            // Only the first weight match is used, and later weights in the text are ignored. Its
            // span is not added to _foundSpans.
            MatchCollection doubleMatches = _regexDouble.Matches(weightMatches[0].Value);
            if (doubleMatches.Count == 0)
                return;

            decimal weight;
            // The comma is normalised first, so "1,25" becomes 1.25 under the invariant culture. A
            // failed parse leaves Weight null and the positions at their sentinels.
            if (!decimal.TryParse(doubleMatches[0].Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out weight))
                return;

            Stone.Weight = weight;
            // The span starts at the separator before the number, so the ID excludes that
            // separator.
            _minPosition = weightMatches[0].Index;
            _maxPosition = weightMatches[0].Index + weightMatches[0].Length;
        }

        /// <summary>
        /// Finds the longest pattern that appears as a separated token, case-insensitively; on a
        /// tie the earlier pattern wins. Example: " vvs1 " matches VVS1 but not VS1, because VS1
        /// would need a separator before it. An occurrence lying inside a longer token of an earlier
        /// field, such as "gray" in the hue "gray-blue", is passed over. Only the first occurrence
        /// taken widens the span. On failure result is "".
        /// </summary>
        private bool CheckSubStrings(List<string> patterns, out string result)
        {
            result = "";
            int maxMatchPosition = -1, minMatchPosition = -1; 
            if(patterns == null || patterns.Count == 0)
            {
                return false;
            }
            // Lower-casing both the text and each pattern makes matching case-insensitive, and the
            // appended space gives a value at the end its closing separator. No space is
            // prepended, so a value at index 0 cannot match and the start of the text stays part
            // of the ID.
            string cleanString = (_descriptionString+" ").ToLower();
            int maxLength = -1;
            foreach(string pattern in patterns)
            {
                string cleanPattern = pattern.ToLower();
                // Patterns go into the regex as written. The listed values contain only letters,
                // digits, spaces and hyphens, which match literally outside a character class.
                Regex prefixwithSeparatorsRegex = new Regex(SEPARATORS_REGEXP+cleanPattern+SEPARATORS_REGEXP);
                MatchCollection prefixwithSparatorsMatches = prefixwithSeparatorsRegex.Matches(cleanString);
                // A match is rejected only if it lies wholly inside an earlier span and is
                // strictly shorter. An equal-length match at the same place is still accepted,
                // such as " fancy " taken as Color and then again as FancyGrade.
                Match match = prefixwithSparatorsMatches.Cast<Match>().FirstOrDefault(m => !_foundSpans.Any(
                    span => m.Index >= span.Item1 && m.Index + m.Length <= span.Item2 && m.Length < span.Item2 - span.Item1));
                if(match == null)
                {
                    continue; 
                }
                // Length is measured on the pattern, not on the match, because the match also
                // counts a variable run of separators.
                int currentLength = cleanPattern.Length;
                // search for the longest set of letter which is not ambigous
                if (currentLength > maxLength)
                {
                    result = pattern;
                    maxLength = currentLength;
                    minMatchPosition = match.Index;
                    maxMatchPosition = match.Index + match.Length;
                }
            }
            if (maxLength < 0)
            {
                return false;
            }
            else
            {
                // The winning span hides shorter matches for later fields, and lowering
                // _minPosition moves the ID boundary back to the earliest recognised token.
                _foundSpans.Add(Tuple.Create(minMatchPosition, maxMatchPosition));
                if (minMatchPosition < _minPosition)
                {
                    _minPosition = minMatchPosition;
                }
                if (maxMatchPosition > _maxPosition)
                {
                    _maxPosition = maxMatchPosition;
                }
                return true;
            }
        }

        #endregion
    }
}
