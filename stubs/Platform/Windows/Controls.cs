// Stand-in for the phone UI runtime's controls (System.Windows.Controls and .Primitives): panels,
// text, buttons, toggles, text boxes, images, scroll viewers and borders with plain CLR properties
// in the element's bag. Buttons raise Click (running their Command) when the phone host taps
// them (RaiseTap); toggles flip IsChecked first. No layout or rendering is rebuilt.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    [ContentProperty("Content")]
    public partial class ContentControl { }

    [ContentProperty("Content")]
    public partial class UserControl { }

    [ContentProperty("Children")]
    public partial class Panel { }

    public partial class Control
    {
        public FontFamily FontFamily { get { return Get<FontFamily>(); } set { Set(value); } }
    }

    public enum GridUnitType { Auto = 0, Pixel = 1, Star = 2 }

    public partial struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        /// <summary>
        /// The constructor drops both the value and the unit it is given, so Auto, Parse and the
        /// pixel constructor keep neither. The platform's GridLength keeps them as Value and
        /// GridUnitType.
        /// </summary>
        public GridLength(double value, GridUnitType type) { }

        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }

        /// <summary>Reads "Auto", "*", "2*" or a number of pixels.</summary>
        public static GridLength Parse(string text)
        {
            text = text.Trim();
            if (string.Equals(text, "Auto", StringComparison.OrdinalIgnoreCase)) return Auto;
            if (text.EndsWith("*"))
            {
                string factor = text.Substring(0, text.Length - 1);
                return new GridLength(factor.Length == 0 ? 1 : double.Parse(factor, CultureInfo.InvariantCulture), GridUnitType.Star);
            }
            return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
        }
    }

    public partial class RowDefinition : DependencyObject
    {
        public GridLength Height { get { return Get<GridLength>(); } set { Set(value); } }
        protected override T DefaultOf<T>(string name) { return name == "Height" ? (T)(object)new GridLength(1, GridUnitType.Star) : base.DefaultOf<T>(name); }
    }

    public partial class RowDefinitionCollection : Collection<RowDefinition> { }

    public partial class Grid : Panel
    {
        private readonly RowDefinitionCollection _rows = new RowDefinitionCollection();

        public RowDefinitionCollection RowDefinitions { get { return _rows; } }

        public static void SetRow(FrameworkElement element, int value) { element.SetValue("Grid.Row", value); }
        public static void SetRowSpan(FrameworkElement element, int value) { element.SetValue("Grid.RowSpan", value); }
    }

    public partial class StackPanel : Panel { }

    public partial class Canvas : Panel { }

    [ContentProperty("Child")]
    public partial class Border : FrameworkElement
    {
        public UIElement Child
        {
            get { return Get<UIElement>(); }
            set { RemoveLogicalChild(Child); Set(value); AddLogicalChild(value); }
        }

        public Brush Background { get { return Get<Brush>(); } set { Set(value); } }
        public Brush BorderBrush { get { return Get<Brush>(); } set { Set(value); } }
        public Thickness BorderThickness { get { return Get<Thickness>(); } set { Set(value); } }

        public override IEnumerable<FrameworkElement> LogicalChildren
        {
            get
            {
                FrameworkElement element = Child as FrameworkElement;
                return element == null ? Enumerable.Empty<FrameworkElement>() : new[] { element };
            }
        }
    }

    public partial class TextBlock : FrameworkElement
    {
        public string Text { get { return Get<string>(); } set { Set(value); } }
        public Brush Foreground { get { return Get<Brush>(); } set { Set(value); } }
        public FontFamily FontFamily { get { return Get<FontFamily>(); } set { Set(value); } }
        public double FontSize { get { return Get<double>(); } set { Set(value); } }
        public TextWrapping TextWrapping { get { return Get<TextWrapping>(); } set { Set(value); } }

        protected override T DefaultOf<T>(string name)
        {
            if (name == "Text") return (T)(object)string.Empty;
            if (name == "TextWrapping") return (T)(object)TextWrapping.NoWrap;
            return base.DefaultOf<T>(name);
        }
    }

    public partial class Image : FrameworkElement
    {
        public ImageSource Source { get { return Get<ImageSource>(); } set { Set(value); } }
        public Stretch Stretch { get { return Get<Stretch>(); } set { Set(value); } }

        protected override T DefaultOf<T>(string name)
        {
            if (name == "Stretch") return (T)(object)Stretch.Uniform;
            return base.DefaultOf<T>(name);
        }
    }

    /// <summary>Shows its content; nothing scrolls here (no layout is rebuilt).</summary>
    public partial class ScrollViewer : ContentControl { }

    public partial class ContentPresenter : FrameworkElement
    {
        public object Content
        {
            get { return Get<object>(); }
            set { RemoveLogicalChild(Content); Set(value); AddLogicalChild(value); }
        }

        public override IEnumerable<FrameworkElement> LogicalChildren
        {
            get
            {
                FrameworkElement element = Content as FrameworkElement;
                return element == null ? Enumerable.Empty<FrameworkElement>() : new[] { element };
            }
        }
    }

    public partial class Button : System.Windows.Controls.Primitives.ButtonBase { }

    public partial class CheckBox : System.Windows.Controls.Primitives.ToggleButton { }

    public partial class TextBox : Control
    {
        public string Text
        {
            get { return Get<string>(); }
            set { Set(value ?? string.Empty); }
        }

        protected override T DefaultOf<T>(string name)
        {
            if (name == "Text") return (T)(object)string.Empty;
            return base.DefaultOf<T>(name);
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public partial class ButtonBase : ContentControl
    {
        public ICommand Command { get { return Get<ICommand>(); } set { Set(value); } }
        public object CommandParameter { get { return Get<object>(); } set { Set(value); } }

        public event RoutedEventHandler Click;

        protected virtual void OnClick()
        {
            RoutedEventHandler handler = Click;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
            ICommand command = Command;
            // CanExecute is checked here only at the moment of the click. The platform's
            // ButtonBase also follows CanExecuteChanged and turns IsEnabled off while the command
            // cannot run; nothing here does that.
            if (command != null && command.CanExecute(CommandParameter)) command.Execute(CommandParameter);
        }

        protected override void OnTap(GestureEventArgs e)
        {
            base.OnTap(e);
            if (!e.Handled && IsEnabled)
            {
                e.Handled = true;
                OnClick();
            }
        }
    }

    public partial class ToggleButton : ButtonBase
    {
        public bool? IsChecked
        {
            get { return Get<bool?>(); }
            set { Set(value); }
        }

        /// <summary>A click turns the toggle over before Click is raised.</summary>
        protected override void OnClick()
        {
            // Here true becomes false, and false or null becomes true, and no Checked or Unchecked
            // event is raised. The platform's ToggleButton turns null into false and raises those
            // events.
            IsChecked = IsChecked != true;
            base.OnClick();
        }

        protected override T DefaultOf<T>(string name)
        {
            if (name == "IsChecked") return (T)(object)(bool?)false;
            return base.DefaultOf<T>(name);
        }
    }
}
