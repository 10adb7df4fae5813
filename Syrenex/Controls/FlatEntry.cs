using Xamarin.Forms;

namespace Syrenex.Controls
{
    /// <summary>
    /// An entry drawn without its underline by the platform.
    /// </summary>
    public class FlatEntry : Entry
    {
    }
}
