using System.Globalization;
using System.Windows;
using ActivityPulse.Pages;
using ActivityPulse.Utils;

namespace ActivityPulse;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        CreateSummaries();
        frame.Navigate(new SummariesPage());
    }

    public static void UpdateTitle(string title)
    {
        if (Application.Current?.MainWindow != null)
        {
            Application.Current.MainWindow.Title = title;
        }
    }

    /// <summary>
    /// Makes sure the summaries of the last finished week, month and year exist: GetSummary reads a
    /// cached one and computes and caches a missing one. The week starts on the UI culture's first
    /// day of the week, as GetWeekdayAverages and the heatmap count it.
    /// </summary>
    private static void CreateSummaries()
    {
        DateTime today = DateTime.Today;
        DayOfWeek first = CultureInfo.CurrentUICulture.DateTimeFormat.FirstDayOfWeek;
        DateTime week = today.AddDays(-(((int)today.DayOfWeek - (int)first + 7) % 7) - 7);
        DateTime month = new DateTime(today.Year, today.Month, 1).AddMonths(-1);
        DateTime year = new DateTime(today.Year - 1, 1, 1);

        foreach ((DateTime start, AverageType type) in new[] { (week, AverageType.Week), (month, AverageType.Month), (year, AverageType.Year) })
        {
            SummaryService.GetSummary(SummaryService.GetDays(start, SummaryService.GetPeriodEnd(start, type)), type);
        }
    }
}
