using System.Windows;

namespace BelleNo
{
    public partial class App : Application
    {
    }
}
