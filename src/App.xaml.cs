using System.Windows;

namespace ActivityPulse;

public partial class App : Application
{
}
