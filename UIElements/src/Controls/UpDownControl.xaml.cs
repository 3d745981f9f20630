/*
 * A WPF up/down control holds a decimal Value and adds or subtracts a step when OnUpClick or
 * OnDownClick runs. Each step is either SmallChange or MediumChange. The choice depends on whether
 * Shift is held at click time and on the IsDefaultSmallChange flag. While the control is loaded,
 * the constructor mirrors the Shift key into IsShiftPressed through preview key handlers on the
 * application's main window.
 */
using System.Windows;
using System.Windows.Input;

namespace UIElements.Controls {
    public partial class UpDownControl {
        public UpDownControl(){
            InitializeComponent();

            // The handlers are hooked on Loaded because MainWindow may not be set during
            // construction, and unhooked on Unloaded so the window does not keep the control. With
            // no main window, IsShiftPressed stays false.
            Window mw = null;
            KeyEventHandler keyDown = (s1, e1) => {
                if(e1.Key == Key.LeftShift || e1.Key == Key.RightShift)
                    IsShiftPressed = true;
            };
            KeyEventHandler keyUp = (s1, e1) => {
                if(e1.Key == Key.LeftShift || e1.Key == Key.RightShift)
                    IsShiftPressed = false;
            };
            // The main window is looked up again on each Loaded and stored in mw, so Unloaded
            // removes the handlers from the same window they were added to.
            Loaded += (s, e) => {
                mw = Application.Current?.MainWindow;
                if(mw == null)
                    return;

                mw.PreviewKeyDown += keyDown;
                mw.PreviewKeyUp += keyUp;
            };
            Unloaded += (s, e) => {
                if(mw == null)
                    return;
                mw.PreviewKeyDown -= keyDown;
                mw.PreviewKeyUp -= keyUp;
            };
        }

        public static readonly DependencyProperty IsShiftPressedProperty =
            DependencyProperty.Register(nameof(IsShiftPressed),
                                        typeof(bool), typeof(UpDownControl),
                                        new PropertyMetadata(false));

        /// <summary>
        /// Because Value binds two-way by default, a plain binding on Value writes button changes
        /// back to its source.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value),
                                        typeof(decimal), typeof(UpDownControl),
                                        new FrameworkPropertyMetadata(decimal.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// SmallChange and MediumChange both default to zero, so until they are set, the matching
        /// click leaves Value unchanged.
        /// </summary>
        public static readonly DependencyProperty SmallChangeProperty =
            DependencyProperty.Register("SmallChange", typeof(decimal), typeof(UpDownControl),
                                        new PropertyMetadata(decimal.Zero));

        public static readonly DependencyProperty MediumChangeProperty =
            DependencyProperty.Register(nameof(MediumChange),
                                        typeof(decimal), typeof(UpDownControl),
                                        new PropertyMetadata(decimal.Zero));

        public static readonly DependencyProperty IsDefaultSmallChangeProperty =
            DependencyProperty.Register(nameof(IsDefaultSmallChange),
                                        typeof(bool), typeof(UpDownControl),
                                        new PropertyMetadata(false));

        public bool IsShiftPressed {
            get => (bool)GetValue(IsShiftPressedProperty);
            set => SetValue(IsShiftPressedProperty, value);
        }

        public decimal Value {
            get => (decimal)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public decimal SmallChange {
            get => (decimal)GetValue(SmallChangeProperty);
            set => SetValue(SmallChangeProperty, value);
        }

        public decimal MediumChange {
            get => (decimal)GetValue(MediumChangeProperty);
            set => SetValue(MediumChangeProperty, value);
        }

        public bool IsDefaultSmallChange {
            get => (bool)GetValue(IsDefaultSmallChangeProperty);
            set => SetValue(IsDefaultSmallChangeProperty, value);
        }

        /// <summary>
        /// Since != binds tighter than ^, the test is (Shift held) XOR IsDefaultSmallChange. With
        /// the flag false, Shift gives SmallChange and no Shift gives MediumChange; with the flag
        /// true, the choice flips. Shift is read from Keyboard.Modifiers, not from IsShiftPressed.
        /// </summary>
        private decimal UpChangeParameter => (Keyboard.Modifiers & ModifierKeys.Shift) != 0 ^ IsDefaultSmallChange
            ? SmallChange
            : MediumChange;

        /// <summary>
        /// This makes the same choice as the up step, negated. For example, with SmallChange 0.1,
        /// Shift held and the flag false, the step is -0.1.
        /// </summary>
        private decimal DownChangeParameter => (Keyboard.Modifiers & ModifierKeys.Shift) != 0 ^ IsDefaultSmallChange
                                                   ? -SmallChange
                                                   : -MediumChange;

        private void ExecuteChange(decimal step) {
            // SetCurrentValue changes Value without replacing a binding on ValueProperty. If the
            // sum exceeds decimal's range, it throws OverflowException.
            SetCurrentValue(ValueProperty, Value + step);
        }

        private void OnUpClick(object sender, RoutedEventArgs e) {
            ExecuteChange(UpChangeParameter);
        }

        private void OnDownClick(object sender, RoutedEventArgs e) {
            ExecuteChange(DownChangeParameter);
        }
    }
}
