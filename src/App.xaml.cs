using System.Windows;

namespace Playerdex
{
    public partial class App : Application
    {
    }
}
