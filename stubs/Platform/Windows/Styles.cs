// Stand-in for the phone UI runtime's styles and templates (System.Windows.Style, Setter,
// DataTemplate) and the phone's built-in theme resources (PhoneForegroundBrush,
// PhoneTextTitle2Style, ...) that {StaticResource} falls back on after App.xaml.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    public partial class SetterBase : DependencyObject { }

    /// <summary>One property value of a style; Value is converted to the property's type when applied.</summary>
    public partial class Setter : SetterBase
    {
        public Setter(string property, object value) { Property = property; Value = value; }

        /// <summary>The property's name as XAML writes it ("Foreground", "Grid.Row").</summary>
        public string Property { get; set; }
        public object Value { get; set; }
    }

    public partial class SetterBaseCollection : Collection<SetterBase> { }

    public partial class Style : DependencyObject
    {
        private readonly SetterBaseCollection _setters = new SetterBaseCollection();

        public Style(Type targetType) { }

        public Style BasedOn { get; set; }
        public SetterBaseCollection Setters { get { return _setters; } }

        /// <summary>Sets each setter's property on the element unless the element has its own value.</summary>
        internal void ApplyTo(FrameworkElement element)
        {
            var done = new HashSet<string>();
            for (Style style = this; style != null; style = style.BasedOn)
            {
                foreach (Setter setter in style.Setters)
                {
                    if (setter == null || setter.Property == null || !done.Add(setter.Property)) continue;
                    if (element.HasValue(setter.Property) && !element.IsStyleValue(setter.Property)) continue;
                    XamlLoader.SetMember(element, setter.Property, setter.Value);
                    element.MarkStyleValue(setter.Property);
                }
            }
        }
    }

    public partial class DependencyObject
    {
        private HashSet<string> _styleValues;

        internal bool IsStyleValue(string name) { return _styleValues != null && _styleValues.Contains(name); }

        internal void MarkStyleValue(string name) { (_styleValues ?? (_styleValues = new HashSet<string>())).Add(name); }
    }

    public partial class FrameworkTemplate : DependencyObject
    {
        /// <summary>The template's markup and where it was written (set by the XAML loader).</summary>
        internal XamlLoader.TemplateSource Source { get; set; }
    }

    /// <summary>
    /// A piece of markup built anew for every item of a list. <see cref="LoadContent"/> returns a
    /// new element tree; bindings in it read the DataContext it gets from the item's container.
    /// </summary>
    public partial class DataTemplate : FrameworkTemplate
    {
        public FrameworkElement LoadContent()
        {
            return Source == null ? null : Source.Build() as FrameworkElement;
        }
    }

    /// <summary>The built-in phone theme (dark), looked up after the application's own resources.</summary>
    internal static class PhoneTheme
    {
        private static Dictionary<object, object> _resources;

        public static object Lookup(object key)
        {
            if (_resources == null) _resources = Create();
            object value;
            return key != null && _resources.TryGetValue(key, out value) ? value : null;
        }

        private static Dictionary<object, object> Create()
        {
            var r = new Dictionary<object, object>();
            r["PhoneDarkThemeVisibility"] = Visibility.Visible;

            r["PhoneForegroundColor"] = Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF);
            r["PhoneSubtleColor"] = Color.FromArgb(0x99, 0xFF, 0xFF, 0xFF);
            r["PhoneChromeColor"] = Color.FromArgb(0xFF, 0x1F, 0x1F, 0x1F);
            foreach (string name in new[] { "Foreground", "Subtle", "Chrome" })
            {
                r["Phone" + name + "Brush"] = new SolidColorBrush((Color)r["Phone" + name + "Color"]);
            }

            r["PhoneFontFamilyNormal"] = new FontFamily("Segoe WP");
            r["PhoneFontFamilySemiLight"] = new FontFamily("Segoe WP SemiLight");
            r["PhoneFontFamilySemiBold"] = new FontFamily("Segoe WP Semibold");

            r["PhoneFontSizeNormal"] = 20.0;
            r["PhoneFontSizeMedium"] = 22.667;
            r["PhoneFontSizeLarge"] = 32.0;
            r["PhoneFontSizeExtraExtraLarge"] = 72.0;

            r["PhoneHorizontalMargin"] = new Thickness(12, 0, 12, 0);

            r["PhoneTextNormalStyle"] = TextStyle(r, "Normal", "Normal", "Foreground");
            r["PhoneTextTitle1Style"] = TextStyle(r, "SemiLight", "ExtraExtraLarge", "Foreground");
            r["PhoneTextTitle2Style"] = TextStyle(r, "SemiLight", "Large", "Foreground");
            r["PhoneTextSubtleStyle"] = TextStyle(r, "Normal", "Normal", "Subtle");
            return r;
        }

        private static Style TextStyle(Dictionary<object, object> r, string font, string size, string brush)
        {
            var style = new Style(typeof(System.Windows.Controls.TextBlock));
            style.Setters.Add(new Setter("FontFamily", r["PhoneFontFamily" + font]));
            style.Setters.Add(new Setter("FontSize", r["PhoneFontSize" + size]));
            style.Setters.Add(new Setter("Foreground", r["Phone" + brush + "Brush"]));
            style.Setters.Add(new Setter("Margin", r["PhoneHorizontalMargin"]));
            return style;
        }
    }
}
