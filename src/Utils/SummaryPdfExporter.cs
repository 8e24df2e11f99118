/*
 * Builds an A4 PDF activity report from a SummaryData with QuestPDF and can save it through a file
 * dialog, then open it. ExportWithDialog picks the path and calls Export, which renders
 * CreateDocument's layout; the header, content and footer composers fill that layout. The content
 * stacks KPI cards, SVG charts drawn by ChartRenderer onto SvgChartSurface, an app-share donut and
 * an app table. Every part reads the shared palette constants, Theme and ChartWidth. Which
 * sections appear depends on the report type and on whether any app data exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ActivityPulse.Charts;
using ActivityPulse.Lang;
using ActivityPulse.Models;
using ActivityPulse.Windows;
using Microsoft.Win32;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace ActivityPulse.Utils
{
    public static class SummaryPdfExporter
    {
        /// <summary>
        /// Hex colour strings handed straight to QuestPDF colour methods; Accent also colours the
        /// header rule and the KPI values.
        /// </summary>
        private const string Accent = "#6a1b9a";
        private const string AccentLight = "#f3e5f5";
        private const string TextDark = "#373737";
        private const string TextMuted = "#757575";
        private const string GridColor = "#e0e0e0";
        private const string Font = "Lato";
        /// <summary>
        /// The same theme goes to every ChartRenderer call and to the table's proportion bars, so
        /// an app keeps one colour across the donut, the stacked legend and the table.
        /// </summary>
        private static readonly ChartTheme Theme = ChartTheme.Print;
        /// <summary>
        /// Width in points of every bar chart and of the heatmap; A4 is about 595 points wide, and
        /// the 36-point margins on each side leave about 523, so 520 fits the content area.
        /// </summary>
        private const double ChartWidth = 520;

        /// <summary>
        /// The static constructor runs before the first use of any member, so the licence and glyph
        /// settings are set before any document is generated.
        /// </summary>
        static SummaryPdfExporter()
        {
            QuestPDF.Settings.License = LicenseType.Community;
            // Never crash the export over an unfamiliar glyph
            QuestPDF.Settings.ThrowOnMissingTextGlyphs = false;
        }

        public static void ExportWithDialog(SummaryData summary)
        {
            var dialog = new SaveFileDialog
            {
                FileName = GetDefaultFileName(summary),
                DefaultExt = ".pdf",
                Filter = "PDF (*.pdf)|*.pdf"
            };
            // ShowDialog returns a nullable bool; only true continues, and both cancel and null
            // return without writing anything.
            if (dialog.ShowDialog() != true) return;
            // The wait cursor covers only generation. The catch clears it before the modal error
            // box so the box is not shown under a busy cursor, and finally clears it on success.
            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                Export(summary, dialog.FileName);
            }
            catch (Exception ex)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                new TellBox(
                    Resources.tbSumExportError + "\n" + ex.Message,
                    "Error").ShowDialog();
                return;
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
            // Opens the written file with whatever the shell associates with .pdf; any failure is
            // ignored because the export itself already succeeded.
            try
            {
                Process.Start(new ProcessStartInfo(dialog.FileName) { UseShellExecute = true });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Week reports use the full start date, Month reports use year and month, and every other
        /// type, Day included, falls to the year alone, so the name also carries the type to keep
        /// those apart.
        /// </summary>
        public static string GetDefaultFileName(SummaryData summary)
        {
            var id = summary.Type switch
            {
                AverageType.Week => $"{summary.Start:yyyy-MM-dd}",
                AverageType.Month => $"{summary.Start:yyyy-MM}",
                _ => $"{summary.Start:yyyy}"
            };
            return $"ActivityPulse_{summary.Type}_{id}.pdf";
        }

        public static void Export(SummaryData summary, string filePath)
        {
            // Layout and writing happen here; any exception propagates to the caller, and
            // ExportWithDialog turns it into an error box.
            CreateDocument(summary).GeneratePdf(filePath);
        }

        public static Document CreateDocument(SummaryData summary)
        {
            return Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(36);
                    page.PageColor(Colors.White);
                    // Every text element inherits this style unless it sets its own size, colour
                    // or weight.
                    page.DefaultTextStyle(x => x.FontSize(10).FontFamily(Font).FontColor(TextDark));

                    page.Header().Element(c => ComposeHeader(c, summary));
                    page.Content().PaddingVertical(15).Element(c => ComposeContent(c, summary));
                    // CurrentPageNumber and TotalPages are filled in during layout, giving a
                    // footer such as "Page 2 / 5" on every page.
                    page.Footer().AlignCenter().Text(t =>
                    {
                        t.DefaultTextStyle(x => x.FontSize(8).FontColor(TextMuted));
                        t.Span("ActivityPulse · " + Resources.tbSumPage + " ");
                        t.CurrentPageNumber();
                        t.Span(" / ");
                        t.TotalPages();
                    });
                });
            });
        }

        #region Chrome

        private static void ComposeHeader(IContainer container, SummaryData summary)
        {
            container.BorderBottom(2).BorderColor(Accent).PaddingBottom(8).Row(row =>
            {
                row.RelativeItem().Column(col =>
                {
                    col.Item().Text("ActivityPulse").FontSize(9).SemiBold().FontColor(Accent);
                    col.Item().Text(summary.TypeName).FontSize(20).Bold();
                    col.Item().Text(summary.RangeString).FontSize(11).FontColor(TextMuted);
                });
                // The date comes from the local clock in the current culture's short format, so
                // the same data exported on another day shows a different stamp.
                row.AutoItem().AlignBottom().Text(Resources.tbSumGenerated + " " + DateTime.Now.ToShortDateString())
                    .FontSize(8).FontColor(TextMuted);
            });
        }

        private static void ComposeContent(IContainer container, SummaryData summary)
        {
            var isYear = summary.Type == AverageType.Year;
            var hasApps = summary.Apps.Count > 0;

            container.Column(col =>
            {
                col.Spacing(18);

                col.Item().Element(c => ComposeKpis(c, summary));

                // ShowEntire keeps each chart section in one piece and pushes it to the next page
                // rather than splitting it. Bar values are printed for every report type except
                // Month.
                col.Item().ShowEntire().Element(c => Section(c, isYear ? Resources.tbSumMonthly : Resources.tbSumDaily,
                    BarSvg(ChartRenderer.BuildTimeline(summary), summary.Type != AverageType.Month)));

                // Heatmap only for the yearly report
                if (isYear)
                {
                    // The heatmap height depends on the start year and the chart width, so it is
                    // computed rather than fixed.
                    col.Item().ShowEntire().Element(c => Section(c, Resources.tbSumHeatmap, HeatmapSvg(summary)));
                }

                // Data-coloured charts are skipped entirely when there is no app data yet
                if (hasApps)
                {
                    col.Item().ShowEntire().Element(c => ComposeAppShare(c, summary));

                    // The true flag asks BuildTimeline for per-app stacked bars; a legend is
                    // passed, so BarSvg reserves extra height for it.
                    col.Item().ShowEntire().Element(c => Section(c, isYear ? Resources.tbSumTopAppsMonthly : Resources.tbSumTopAppsDaily,
                        BarSvg(ChartRenderer.BuildTimeline(summary, true), false,
                            ChartRenderer.BuildStackLegend(summary, Theme))));
                }

                // With no active days the hourly chart would be empty, so it is left out. An axis
                // minimum of 0.25 lets the scale shrink to a quarter hour, where the other charts
                // use at least one hour.
                if (summary.ActiveDays > 0)
                {
                    col.Item().ShowEntire().Element(c => Section(c, Resources.tbSumHourly,
                        BarSvg(ChartRenderer.BuildHourly(summary), false, minAxisHours: 0.25)));
                }

                // A Day report spans a single weekday, so the weekday breakdown is skipped.
                if (summary.Type != AverageType.Day)
                {
                    col.Item().ShowEntire().Element(c => Section(c, Resources.tbSumWeekdays,
                        BarSvg(ChartRenderer.BuildWeekdays(summary), showValues: true)));
                }

                if (hasApps)
                {
                    // Unlike the charts, the table has no ShowEntire, so a long app list can flow
                    // across pages.
                    col.Item().Element(c => ComposeAppTable(c, summary));
                }
            });
        }

        /// <summary>
        /// Builds a bar chart as an SVG string; extra height is reserved when a legend is drawn.
        /// </summary>
        private static string BarSvg(List<BarItem> bars, bool showValues, List<ChartSlice> legend = null,
            double minAxisHours = 1)
        {
            // A legend adds 18 points below the standard height, so the bars keep their size
            // whether or not one is drawn.
            var height = ChartRenderer.BarChartHeight + (legend != null ? 18 : 0);
            var surface = new SvgChartSurface(ChartWidth, height, Font);
            ChartRenderer.BarChart(surface, ChartWidth, height, bars, Theme, showValues, legend, minAxisHours);
            return surface.ToString();
        }

        private static string HeatmapSvg(SummaryData summary)
        {
            var height = ChartRenderer.HeatmapHeight(ChartWidth, summary.Start.Year, Theme);
            var surface = new SvgChartSurface(ChartWidth, height, Font);
            ChartRenderer.Heatmap(surface, ChartWidth, summary, Theme);
            return surface.ToString();
        }

        private static void Section(IContainer container, string title, string svg)
        {
            container.Column(col =>
            {
                col.Item().PaddingBottom(6).Text(title).FontSize(13).SemiBold();
                col.Item().Svg(svg);
            });
        }

        #endregion

        #region Metrics

        private static void ComposeKpis(IContainer container, SummaryData summary)
        {
            // MaxBy yields null when no day has data, which makes the card show "-" with no date.
            // On ties it keeps the first day found.
            var mostActive = summary.Days.Where(d => d.HasData).MaxBy(d => d.Seconds);
            container.Row(row =>
            {
                row.Spacing(10);
                Kpi(row.RelativeItem(), Resources.tbSumTotal, Time(summary.TotalSeconds), null);
                Kpi(row.RelativeItem(), Resources.tbSumAverage, Time(summary.AverageSeconds), null);
                Kpi(row.RelativeItem(), Resources.tbSumActiveDays, $"{summary.ActiveDays} / {summary.DayCount}", null);
                Kpi(row.RelativeItem(), Resources.tbSumMostActive,
                    mostActive != null ? Time(mostActive.Seconds) : "-",
                    mostActive?.Date.ToShortDateString());
            });
        }

        private static void Kpi(IContainer container, string title, string value, string subtitle)
        {
            // A null subtitle leaves the card with two lines; only the most-active card passes
            // one.
            container.Background(AccentLight).CornerRadius(8).Padding(10).Column(col =>
            {
                col.Item().Text(title).FontSize(8).FontColor(TextMuted);
                col.Item().Text(value).FontSize(15).Bold().FontColor(Accent);
                if (subtitle != null)
                {
                    col.Item().Text(subtitle).FontSize(8).FontColor(TextMuted);
                }
            });
        }

        private static void ComposeAppShare(IContainer container, SummaryData summary)
        {
            var slices = ChartRenderer.BuildAppSlices(summary, Theme);
            // The donut is drawn on a 170-point square: centre at 85,85 and radius 80, which
            // leaves a 5-point edge so the ring is not clipped.
            const double donutSize = 170;
            var donut = new SvgChartSurface(donutSize, donutSize, Font);
            ChartRenderer.Donut(donut, donutSize / 2, donutSize / 2,
                donutSize / 2 - 5, slices, summary.TotalSeconds,
                Theme);

            container.Column(col =>
            {
                col.Item().PaddingBottom(6).Text(Resources.tbSumAppShare).FontSize(13).SemiBold();
                col.Item().Row(row =>
                {
                    row.ConstantItem(donutSize).Svg(donut.ToString());
                    row.RelativeItem().PaddingLeft(20).AlignMiddle().Column(legend =>
                    {
                        legend.Spacing(5);
                        // Legend rows follow the slice order and colours, and each share is taken
                        // against the summary total, not against the slice sum.
                        foreach (var slice in slices)
                        {
                            legend.Item().Row(r =>
                            {
                                r.ConstantItem(12).Height(12).CornerRadius(3).Background(slice.Color);
                                r.RelativeItem().PaddingLeft(8).Text(slice.Name);
                                r.ConstantItem(70).AlignRight().Text(Time(slice.Seconds));
                                r.ConstantItem(45).AlignRight().Text(Percent(slice.Seconds, summary.TotalSeconds))
                                    .FontColor(TextMuted);
                            });
                        }
                    });
                });
            });
        }

        private static void ComposeAppTable(IContainer container, SummaryData summary)
        {
            // Clamping to 1 keeps the per-day average from dividing by zero. The average uses
            // integer division, so 90 seconds over 7 days shows as 12 seconds.
            var days = Math.Max(summary.DayCount, 1);
            // This method is reached only when Apps is non-empty, so index 0 exists. Bar widths
            // are fractions of the first app's seconds, clamped to at least 1 to avoid dividing by
            // zero.
            var maxSeconds = Math.Max(summary.Apps[0].Seconds, 1L);
            // Rank numbers count only the rows kept after this filter, so they stay consecutive.
            var apps = summary.Apps.Where(a => a.Seconds >= 60).ToList(); // hide insignificant rows (<1 min)

            container.Column(col =>
            {
                col.Item().PaddingBottom(6).Text(Resources.tbSumApps).FontSize(13).SemiBold();
                col.Item().Table(table =>
                {
                    table.ColumnsDefinition(c =>
                    {
                        // Seven columns, in order: rank, icon, name, bar, total, average and
                        // share. The header and every row each add exactly seven cells, and any
                        // other count would shift cells into the wrong columns.
                        c.ConstantColumn(24);
                        c.ConstantColumn(20);
                        c.RelativeColumn(4);
                        c.RelativeColumn(3);
                        c.ConstantColumn(70);
                        c.ConstantColumn(70);
                        c.ConstantColumn(45);
                    });
                    table.Header(h =>
                    {
                        static IContainer HeaderCell(IContainer c) =>
                            c.BorderBottom(1).BorderColor(TextMuted).PaddingVertical(4)
                                .DefaultTextStyle(x => x.SemiBold().FontSize(9));
                        h.Cell().Element(HeaderCell).Text("#");
                        h.Cell().Element(HeaderCell);
                        h.Cell().Element(HeaderCell).Text(Resources.tbSumApp);
                        h.Cell().Element(HeaderCell);
                        h.Cell().Element(HeaderCell).AlignRight().Text(Resources.tbSumTotal);
                        h.Cell().Element(HeaderCell).AlignRight().Text(Resources.tbSumAverage);
                        h.Cell().Element(HeaderCell).AlignRight().Text(Resources.tbSumShare);
                    });

                    for (var i = 0; i < apps.Count; i++)
                    {
                        var app = apps[i];
                        // For example, an app with 1800 seconds against a first app of 3600 gives
                        // 0.5, which becomes half the bar column.
                        var barWidth = (float)app.Seconds / maxSeconds;
                        static IContainer BodyCell(IContainer c) =>
                            c.BorderBottom(0.5f).BorderColor(GridColor).PaddingVertical(3).AlignMiddle();

                        // #
                        table.Cell().Element(BodyCell).Text($"{i + 1}").FontColor(TextMuted);
                        // Icon
                        var icon = table.Cell().Element(BodyCell);
                        // When no icon loads, the cell is still added but left empty, so the
                        // column alignment holds.
                        var iconImage = LoadIcon(app.IconPath);
                        if (iconImage != null)
                        {
                            icon.Width(14).Height(14).Image(iconImage).FitArea();
                        }
                        // Name
                        table.Cell().Element(BodyCell).Text(app.AppName);
                        // Proportion bar - value scaled against the top app
                        var index = i;
                        // The copy in index gives this closure its own value rather than the
                        // shared loop variable.
                        table.Cell().Element(BodyCell).PaddingRight(10).Row(r =>
                        {
                            // Very small shares get no coloured segment and near-full shares get
                            // no spacer, so no near-zero relative item is created. At 0.5, both
                            // parts are created with weight 0.5.
                            if (barWidth > 0.005f)
                            {
                                // Rows past the end of Theme.AppColors fall back to the theme's
                                // Other colour.
                                r.RelativeItem(barWidth).Height(6).CornerRadius(3)
                                    .Background(index < Theme.AppColors.Length ? Theme.AppColors[index] : Theme.Other);
                            }
                            if (barWidth < 0.995f)
                            {
                                r.RelativeItem(1 - barWidth);
                            }
                        });
                        // Total
                        table.Cell().Element(BodyCell).AlignRight().Text(Time(app.Seconds));
                        // Average per day
                        table.Cell().Element(BodyCell).AlignRight().Text(Time(app.Seconds / days));
                        // Share
                        table.Cell().Element(BodyCell).AlignRight()
                            .Text(Percent(app.Seconds, summary.TotalSeconds)).FontColor(TextMuted);
                    }
                });
            });
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A null or empty path, a missing file, or an unreadable or undecodable image all return
        /// null instead of failing the export.
        /// </summary>
        private static Image LoadIcon(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    return Image.FromBinaryData(File.ReadAllBytes(path));
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        private static string Time(long seconds)
        {
            return ChartRenderer.Time(seconds);
        }

        private static string Percent(long part, long total)
        {
            // P1 prints the fraction as a percentage with one decimal in the current culture, so
            // 900 of 3600 seconds gives 25.0%. A total of zero or less yields "-".
            return total <= 0 ? "-" : ((double)part / total).ToString("P1", System.Globalization.CultureInfo.CurrentCulture);
        }

        #endregion
    }
}
