using System.Windows;
using Utility;

namespace VideoWallApp
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
    }

}
