/*
 * Shows the cached summaries, filters them by period type through radio buttons, and lets an entry
 * be opened, exported or deleted. The full list stays in a field, and each filter change rebinds a
 * filtered copy of it. A delete reloads the list from disk.
 */
using System.Windows;
using System.Windows.Controls;
using ActivityPulse.Models;
using ActivityPulse.Utils;

namespace ActivityPulse.Pages;

public partial class SummariesPage : Page
{
    private List<SummaryData>? summaries;
    private AverageType? filter;

    public SummariesPage()
    {
        InitializeComponent();
        MainWindow.UpdateTitle($"ActivityPulse - {Lang.Resources.tbSummaries}");
        LoadSummaries();
    }

    private void LoadSummaries()
    {
        summaries = SummaryService.GetCachedSummaries();
        ApplyFilter();
    }

    private void ApplyFilter()
    {
        // If a filter event arrives before LoadSummaries has filled the list, nothing is bound
        // yet.
        if (summaries == null)
        {
            return;
        }
        List<SummaryData> filtered = summaries.Where(s => filter == null || s.Type == filter).ToList();

        lbSummaries.ItemsSource = null;
        lbSummaries.ItemsSource = filtered;

        // Picks between a no-summaries message and a no-matches message; the text shows only when
        // the filtered list is empty.
        tbkEmpty.Text = summaries.Count == 0 ? Lang.Resources.tbSumEmpty : Lang.Resources.tbSumFilterEmpty;
        tbkEmpty.Visibility = filtered.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    private void filter_Checked(object sender, RoutedEventArgs e)
    {
        string? tag = (sender as RadioButton)?.Tag as string;

        // A tag that is missing or is not an AverageType name clears the filter, so that button
        // shows every type.
        filter = Enum.TryParse(tag, out AverageType type) ? type : null;
        ApplyFilter();
    }

    private void lbSummaries_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (lbSummaries.SelectedItem is SummaryData summary)
        {
            // Clearing the selection raises this event again with no item, which the pattern check
            // ignores. It also lets the same entry be opened again later.
            lbSummaries.SelectedItem = null;
            NavigationService.Content = new AveragePage(summary);
        }
    }

    private void exportBtn_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as Button)?.Tag is SummaryData summary)
        {
            SummaryPdfExporter.ExportWithDialog(summary);
        }
    }

    private void deleteBtn_Click(object sender, RoutedEventArgs e)
    {
        if ((sender as Button)?.Tag is SummaryData summary)
        {
            SummaryService.Delete(summary);
            LoadSummaries();
        }
    }
}
