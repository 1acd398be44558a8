using System.Windows;

namespace FxArchitect
{
    public partial class App : Application
    {
    }
}
