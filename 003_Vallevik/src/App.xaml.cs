namespace Vallevik
{
    /// <summary>
    /// The program: VallevikApplication's start-up, then MainWindow (App.xaml's StartupUri).
    /// </summary>
    public partial class App : Core.VallevikApplication
    {
    }
}
