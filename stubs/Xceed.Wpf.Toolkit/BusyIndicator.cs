// Stand-in for the BusyIndicator control of the Extended.Wpf.Toolkit package (assembly
// Xceed.Wpf.Toolkit), which the package registry here does not serve. It holds the type alone,
// which CommandCallback.Execute takes as a parameter.
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class BusyIndicator : ContentControl
    {
    }
}
