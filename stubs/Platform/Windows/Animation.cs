// Stand-in for the phone UI runtime's animations (System.Windows.Media.Animation). The app's
// storyboards animate nothing here (no layout or rendering is rebuilt): Begin does nothing.

namespace System.Windows.Media.Animation
{
    public partial class Timeline : DependencyObject { }

    public partial class Storyboard : Timeline
    {
        public void Begin() { }
    }
}

namespace System.Windows
{
    /// <summary>A property path as XAML writes it ("Name", "Entry.ShortName").</summary>
    public partial class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public string Path { get; private set; }
    }
}
