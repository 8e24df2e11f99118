using System.Windows;

namespace ActivityPulse.Windows;

/// <summary>
/// A small modal window that tells the user a message.
/// </summary>
public partial class TellBox : Window
{
    public TellBox(string message, string title)
    {
        InitializeComponent();
        Title = title;
        tbkMessage.Text = message;
    }

    private void okBtn_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
