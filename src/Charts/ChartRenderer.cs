/*
 * Turns a period summary into chart data and draws it through an abstract drawing surface, so
 * several backends produce the same picture. The Build methods map summary data to bar items or
 * slices, and callers pass those to BarChart, Donut/DonutWithLegend or Heatmap, which work out
 * their layout from the given size and the theme's FontScale before emitting shapes, text and
 * tooltips. Callers that reserve space first use DonutWithLegendHeight or HeatmapHeight, and those
 * must agree with the drawing methods' layout. SvgChartSurface appends each drawing call to one
 * markup buffer in call order, so later shapes paint over earlier ones, and ToString yields the
 * finished document.
 */
using ActivityPulse.Lang;
using ActivityPulse.Models;
using ActivityPulse.Pages;
using ActivityPulse.Utils;
using System.Globalization;

namespace ActivityPulse.Charts
{
    /// <summary>Backend-agnostic chart:
    /// measure → lay out (plot area, non-overlapping labels) → draw via <see cref="IChartSurface"/>.
    /// Shared by the WPF popup (canvas) and the PDF (QuestPDF canvas), so what you see
    /// is what the report gets. Coordinates are top-left origin, 1 unit = 1 px/pt.</summary>
    public static class ChartRenderer
    {
        public const double BarChartHeight = 200;

        // ---------------------------------------------------------------------
        // Data model → chart data
        // ---------------------------------------------------------------------

        public static List<BarItem> BuildTimeline(SummaryData summary, bool stacked = false)
        {
            // A year summary is collapsed to monthly totals, giving one bar per month; other
            // summary types keep one bar per day.
            bool isYear = summary.Type == AverageType.Year;
            bool isWeek = summary.Type == AverageType.Week;
            List<SummaryDay> items = isYear ? SummaryService.GetMonthlyTotals(summary) : summary.Days;

            // Labels stay short for the axis: a year view shows the abbreviated month, a week view
            // shows the weekday plus day and month (for example "Tue 05.03"), and any other view
            // shows only the day number. Title is the long form used in tooltips.
            return items.Select(d => new BarItem
            {
                Label = isYear ? d.Date.ToString("MMM", CultureInfo.CurrentCulture)
                     : isWeek ? $"{d.Date.ToString("ddd", CultureInfo.CurrentCulture)} {d.Date:dd.MM}" : d.Date.Day.ToString(),
                Title = isYear ? d.Date.ToString("MMMM yyyy", CultureInfo.CurrentCulture) : d.Date.ToString("D", CultureInfo.CurrentCulture),
                Seconds = d.Seconds,
                HasData = d.HasData,
                Segments = stacked && d.AppSeconds.Count > 0 ? d.AppSeconds : null,
            }).ToList();
        }

        public static List<BarItem> BuildHourly(SummaryData summary)
        {
            // Clamped to at least 1 so a summary with no active days cannot divide by zero.
            // Integer division truncates, e.g. 7200 s over 3 days gives 2400 s.
            int days = Math.Max(summary.ActiveDays, 1);
            return Enumerable.Range(0, 24).Select(h =>
            {
                // Hours beyond the end of HourlySeconds count as zero instead of throwing.
                long avg = h < summary.HourlySeconds.Count ? summary.HourlySeconds[h] / days : 0;
                // Only every third hour gets an axis label (0, 3, 6 … 21); the title wraps at
                // midnight, so hour 23 reads "23:00 - 00:00".
                return new BarItem
                {
                    Label = h % 3 == 0 ? $"{h}" : "",
                    Title = $"{h:00}:00 - {(h + 1) % 24:00}:00",
                    IsAverage = true,
                    Seconds = avg,
                    HasData = avg > 0,
                };
            }).ToList();
        }

        public static List<BarItem> BuildWeekdays(SummaryData summary)
        {
            // IsAverage makes BarTooltip prefix the value with "Ø ".
            return SummaryService.GetWeekdayAverages(summary).Select(w => new BarItem
            {
                Label = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(w.Day),
                Title = CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(w.Day),
                IsAverage = true,
                Seconds = w.Seconds,
                HasData = w.Seconds > 0,
            }).ToList();
        }

        public static List<ChartSlice> BuildAppSlices(SummaryData summary, ChartTheme theme)
        {
            // Apps are coloured by their position among the top entries, so theme.AppColors needs
            // at least TopAppCount entries.
            var slices = summary.Apps.Take(SummaryData.TopAppCount).Select((a, i) => new ChartSlice
            {
                Name = a.AppName,
                Seconds = a.Seconds,
                Color = theme.AppColors[i],
            }).ToList();
            // Whatever the top apps do not cover becomes one "Other" slice; when they account for
            // the whole total (or more), no such slice is added.
            long other = summary.TotalSeconds - slices.Sum(s => s.Seconds);
            if (other > 0) slices.Add(new ChartSlice { Name = Resources.tbOther, Seconds = other, Color = theme.Other });
            return slices;
        }

        /// <summary>Static legend for the stacked bar chart (always just all top 5 apps + Other),
        /// independent of how quickly the animation has progressed.</summary>
        public static List<ChartSlice> BuildStackLegend(SummaryData summary, ChartTheme theme)
        {
            // Colours follow the same index rule as BarChart's segments and BuildAppSlices, so
            // legend entry i matches segment i; BarTooltip also names segment i after entry i.
            var slices = summary.Apps.Take(SummaryData.TopAppCount).Select((a, i) => new ChartSlice
            {
                Name = a.AppName,
                Color = theme.AppColors[i],
            }).ToList();
            // Other is always appended last, matching BarChart, which colours the final segment of
            // a bar with the Other colour.
            slices.Add(new ChartSlice { Name = Resources.tbOther, Color = theme.Other });
            return slices;
        }

        // ---------------------------------------------------------------------
        // Formatting & layout helpers
        // ---------------------------------------------------------------------

        public static string Time(long seconds) => TodayPage.GetTimeString(seconds).Replace("  ", " ");

        /// <summary>
        /// Below one day the regular duration text is used; from 24 h upward it becomes rounded
        /// whole hours, e.g. 90000 s gives "25 h".
        /// </summary>
        private static string ShortTime(long seconds)
        {
            if (seconds < 24 * 3600) return Time(seconds);
            return $"{Math.Round(seconds / 3600.0)} h";
        }

        /// <summary>
        /// Picks the smallest step from the list that divides the axis into at most five intervals.
        /// Example: 5.6 h needs 1 h steps for 5.6 intervals, too many, so 2 h is chosen (2.8
        /// intervals). Above 10000 h it falls back to a fifth of the maximum, rounded up.
        /// </summary>
        private static double NiceStep(double maxHours)
        {
            foreach (double step in new[] { 0.25, 0.5, 1, 2, 3, 4, 6, 8, 12, 24, 50, 100, 200, 250, 500, 1000, 2000 })
            {
                if (maxHours / step <= 5) return step;
            }
            return Math.Ceiling(maxHours / 5);
        }

        /// <summary>
        /// Sub-hour steps are labelled in minutes: 0.75 gives "45 m", 1.5 gives "1 h 30 m", and 2.0
        /// gives "2 h 0 m", which the Replace trims to "2 h". Steps of one hour or more use plain
        /// hours such as "2 h".
        /// </summary>
        private static string AxisLabel(double hours, double step)
        {
            if (step < 1)
            {
                if (hours < 1) return $"{Math.Round(hours * 60)} m";
                return $"{Math.Floor(hours)} h {Math.Round((hours % 1) * 60)} m".Replace(" 0 m", "");
            }
            return hours.ToString("0.#", CultureInfo.CurrentCulture) + " h";
        }

        /// <summary>
        /// A zero or negative total yields "-" instead of a division; otherwise a culture-formatted
        /// percentage with one decimal, e.g. 1 of 3 gives about 33.3 %.
        /// </summary>
        private static string Percent(long part, long total) => total <= 0 ? "-" : (part / (double)total).ToString("P1", CultureInfo.CurrentCulture);

        /// <summary>
        /// Segment lines appear only for positive segments, and their percentages are shares of the
        /// segment sum, not of bar.Seconds. Pairing stops at the shorter of the two lists.
        /// </summary>
        private static string BarTooltip(BarItem bar, IList<ChartSlice> segmentNames)
        {
            string tip = (bar.Title ?? bar.Label) + "\n" + (bar.IsAverage ? "Ø " : "") + Time(bar.Seconds);
            if (bar.Segments != null && segmentNames != null)
            {
                long total = bar.Segments.Sum();
                for (int i = 0; i < bar.Segments.Count && i < segmentNames.Count; i++)
                {
                    if (bar.Segments[i] > 0) tip += $"\n{segmentNames[i].Name}: {Time(bar.Segments[i])} ({Percent(bar.Segments[i], total)})";
                }
            }
            return tip;
        }

        /// <summary>
        /// The result never exceeds max characters including the ellipsis: "Visual Studio Code"
        /// with max 10 becomes "Visual St…". Max must be at least 1.
        /// </summary>
        private static string Shorten(string s, int max) => s.Length <= max ? s : s.Substring(0, max - 1) + "…";

        // ---------------------------------------------------------------------
        // Vertical bar chart (timeline, hourly, weekday)
        // ---------------------------------------------------------------------

        public static void BarChart(IChartSurface s, double width, double height, IList<BarItem> bars, ChartTheme t, bool showValues,
            IList<ChartSlice> legend = null, double minAxisHours = 1)
        {
            double fs = t.FontScale;
            // The left gutter holds the right-aligned axis labels; extra top space is reserved
            // only when value labels may sit above the tallest bar.
            double left = 34 * fs;
            double right = 10;
            double top = 10 + (showValues ? 8 * fs : 0);
            // The legend is laid out before the plot because its row count decides how much height
            // the plot loses at the bottom.
            List<List<(ChartSlice slice, string name, double width)>> legendRows = LayoutLegend(legend, width - left - right, 7.5 * fs);
            double bottomSpace = 16 * fs + (legendRows.Count > 0 ? 6 * fs + legendRows.Count * 12 * fs : 0);
            double plotW = width - left - right, plotH = height - top - bottomSpace;
            double bottom = top + plotH;

            // 12 % headroom keeps the tallest bar and its value label below the top line;
            // minAxisHours keeps empty or tiny data on at least a one-hour axis. Example: a 5 h
            // maximum becomes 5.6 h, step 2, axis top 6 h.
            double maxHours = Math.Max(bars.Count > 0 ? bars.Max(b => b.Seconds) / 3600.0 * 1.12 : 0, minAxisHours);
            double step = NiceStep(maxHours), maxAxis = Math.Ceiling(maxHours / step) * step;

            // Y axis & grid
            for (double v = 0; v <= maxAxis + 0.0001; v += step)
            {
                double y = bottom - v / maxAxis * plotH;
                // The zero line is the x axis and is drawn thicker in the axis colour; the other
                // lines are lighter grid lines.
                s.Line(left, y, width - right, y, v == 0 ? t.Axis : t.Grid, v == 0 ? 1 : 0.6);
                s.Text(left - 6, y + 3 * fs, AxisLabel(v, step), 8 * fs, t.Muted, TextAnchor.End);
            }

            if (bars.Count > 0)
            {
                double slotW = plotW / bars.Count;
                // Bars take 65 % of their slot, capped at 40 units so few bars don't become slabs.
                double barW = Math.Min(slotW * 0.65, 40);
                double labelSize = (bars.Count > 20 ? 7 : 8) * fs;

                // decide how many labels fit on the axis without overlapping each other
                double maxLabelWidth = bars.Max(b => b.Label.Length) * labelSize * 0.55 + 4;
                int labelEvery = Math.Max(1, (int)Math.Ceiling(maxLabelWidth / slotW));

                for (int i = 0; i < bars.Count; i++)
                {
                    BarItem bar = bars[i];
                    double cx = left + slotW * i + slotW / 2;
                    // Bar height is the share of the axis maximum, so a 3 h bar on a 6 h axis
                    // fills half the plot height.
                    double h = bar.Seconds / 3600.0 / maxAxis * plotH;

                    if (bar.HasData && h > 0)
                    {
                        if (bar.Segments != null && bar.Segments.Sum() > 0)
                        {
                            // Segment heights are shares of the segment sum times the bar height,
                            // so the stack always reaches exactly the bar's own height even if the
                            // segments don't add up to bar.Seconds.
                            double total = bar.Segments.Sum();
                            double cy = bottom;
                            for (int segIndex = 0; segIndex < bar.Segments.Count; segIndex++)
                            {
                                double segmentHeight = bar.Segments[segIndex] / total * h;
                                if (segmentHeight <= 0) continue;
                                // The last segment and any segment beyond the palette take the
                                // Other colour.
                                string color = segIndex < bar.Segments.Count - 1 && segIndex < t.AppColors.Length ? t.AppColors[segIndex] : t.Other;
                                cy -= segmentHeight;
                                // Stacked pieces use square corners so neighbouring segments join
                                // without gaps.
                                s.Rect(cx - barW / 2, cy, barW, segmentHeight, 0, color);
                            }
                        }
                        else
                        {
                            // The corner radius is capped at 3 and at half the bar's width and
                            // height, so very short bars still draw as valid rounded rectangles.
                            double radius = Math.Min(3, Math.Min(barW / 2, h / 2));
                            s.Rect(cx - barW / 2, bottom - h, barW, h, radius, t.Accent);
                        }

                        if (showValues)
                        {
                            string value = ShortTime(bar.Seconds);
                            // When the regular duration text is wider than the slot (same 0.55 em
                            // estimate), decimal hours are tried, e.g. 3.3 h; if even that doesn't
                            // fit, no value is drawn.
                            if (value.Length * 7.5 * fs * 0.55 > slotW)
                            {
                                double hours = bar.Seconds / 3600.0;
                                value = hours.ToString(hours >= 10 ? "0" : "0.#", CultureInfo.CurrentCulture) + " h";
                            }
                            if (value.Length * 7.5 * fs * 0.55 <= slotW)
                                s.Text(cx, bottom - h - 4, value, 7.5 * fs, t.Text, TextAnchor.Middle, false, t.Background);
                        }
                    }

                    if (i % labelEvery == 0)
                        s.Text(cx, bottom + 12 * fs, bar.Label, labelSize, t.Muted, TextAnchor.Middle);

                    // The hover area spans the whole slot column including the value-label strip,
                    // inset by one unit so adjacent slots don't touch.
                    s.HitArea(left + slotW * i + 1, top - (showValues ? 8 * fs : 0), slotW - 2, plotH + (showValues ? 8 * fs : 0), BarTooltip(bar, legend), t.Grid);
                }
            }

            // Inline legend below the x-axis labels (for the stacked bar chart).
            double ly = height - 6 * fs - (legendRows.Count - 1) * 12 * fs;
            double size = 7.5 * fs;
            foreach (List<(ChartSlice slice, string name, double width)> row in legendRows)
            {
                double lx = left;
                foreach ((ChartSlice slice, string name, double width) item in row)
                {
                    // The swatch is lifted by 0.85 of the font size so it lines up with the text
                    // drawn on the same baseline.
                    s.Rect(lx, ly - size * 0.85, size, size, 2, item.slice.Color);
                    s.Text(lx + size + 4, ly, item.name, size, t.Muted, TextAnchor.Start);
                    lx += item.width;
                }
                ly += 12 * fs;
            }
        }

        /// Wraps the legend entries into rows that fit the available width.
        private static List<List<(ChartSlice slice, string name, double width)>> LayoutLegend(IList<ChartSlice> legend, double available, double size)
        {
            // Greedy wrapping: an entry starts a new row when it would overflow the current one.
            // The first entry of a row is always placed, even if it alone is wider than the space.
            var rows = new List<List<(ChartSlice slice, string name, double width)>>();
            // A null legend produces no rows, so no space is reserved; a non-null empty list still
            // yields one empty row and reserves one row of space.
            if (legend == null) return rows;

            var row = new List<(ChartSlice slice, string name, double width)>();
            double rowWidth = 0;
            foreach (ChartSlice item in legend)
            {
                string name = Shorten(item.Name, 18);
                // Width estimate is swatch, 4-unit gap, name at 0.52 em per character, and 12
                // units of spacing to the next entry.
                double itemWidth = size + 4 + name.Length * size * 0.52 + 12;
                if (row.Count > 0 && rowWidth + itemWidth > available)
                {
                    rows.Add(row);
                    row = new List<(ChartSlice slice, string name, double width)>();
                    rowWidth = 0;
                }
                row.Add((item, name, itemWidth));
                rowWidth += itemWidth;
            }
            rows.Add(row);
            return rows;
        }

        // ---------------------------------------------------------------------
        // Donut chart with legend (apps, categories)
        // ---------------------------------------------------------------------

        private static string F(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>
        /// Slices start at the top (-π/2); because y grows downward, increasing angles run
        /// clockwise. With a zero total every fraction is 0, so only the centre text is drawn.
        /// </summary>
        public static void Donut(IChartSurface s, double cx, double cy, double rOuter, IList<ChartSlice> slices, long total, ChartTheme t)
        {
            double rInner = rOuter * 0.62;

            // Each slice begins where the previous ended, so slices are drawn in list order around
            // the ring.
            double start = -Math.PI / 2;
            foreach (ChartSlice slice in slices)
            {
                double fraction = total > 0 ? (double)slice.Seconds / total : 0;
                if (fraction <= 0) continue;
                string tip = $"{slice.Name}\n{Time(slice.Seconds)} ({Percent(slice.Seconds, total)})";

                if (fraction >= 0.9999)
                {
                    // a full ring can't be an arc path, draw it as a stroked circle
                    s.Ring(cx, cy, (rOuter + rInner) / 2, slice.Color, rOuter - rInner, tip);
                    // Any remaining slices together are at most 0.01 % and would not be visible.
                    break;
                }

                double end = start + fraction * 2 * Math.PI;
                // SVG's large-arc flag is needed for slices over half the circle, otherwise the
                // short way round would be drawn.
                int large = fraction > 0.5 ? 1 : 0;
                // Outer arc clockwise (sweep 1), line inward, inner arc back counter-clockwise
                // (sweep 0), then close. F keeps "." as the decimal separator whatever the
                // culture.
                string d = $"M {F(cx + rOuter * Math.Cos(start))} {F(cy + rOuter * Math.Sin(start))} " +
                           $"A {F(rOuter)} {F(rOuter)} 0 {large} 1 {F(cx + rOuter * Math.Cos(end))} {F(cy + rOuter * Math.Sin(end))} " +
                           $"L {F(cx + rInner * Math.Cos(end))} {F(cy + rInner * Math.Sin(end))} " +
                           $"A {F(rInner)} {F(rInner)} 0 {large} 0 {F(cx + rInner * Math.Cos(start))} {F(cy + rInner * Math.Sin(start))} Z";
                // The background-coloured stroke leaves a thin visible gap between neighbouring
                // slices.
                s.Path(d, slice.Color, t.Background, 1.5, tip);
                start = end;
            }

            string totalText = Time(total);
            // The total text is 12·FontScale unless it would be wider than about 1.6 inner radii
            // at 0.58 em per character. Example: rInner 31 and 7 characters gives 49.6 / 4.06 ≈
            // 12.2, so 12 at scale 1.
            double fs = Math.Min(12 * t.FontScale, rInner * 1.6 / (totalText.Length * 0.58));
            s.Text(cx, cy + fs * 0.35, totalText, fs, t.Text, TextAnchor.Middle, true);
        }

        /// FontScale-dependent height the donut chart needs (must match DonutWithLegend's layout).
        public static double DonutWithLegendHeight(ChartTheme t)
        {
            // At FontScale 1 this is 110 units.
            return 90 * t.FontScale + 20;
        }

        public static void DonutWithLegend(IChartSurface s, double width, double height, IList<ChartSlice> slices, long total, ChartTheme t)
        {
            double fs = t.FontScale;
            // The radius is limited by the height (5 units margin) and by 22 % of the width,
            // leaving the rest for the legend.
            double rOuter = Math.Min(height / 2 - 5, width * 0.22);
            Donut(s, rOuter + 5, height / 2, rOuter, slices, total, t);

            // The legend column starts 20 units right of the donut; y centres all rows vertically,
            // with 0.75 of a row as the first baseline offset.
            double x = 2 * rOuter + 25, rowHeight = 11 * fs, y = height / 2 - rowHeight * slices.Count / 2 + rowHeight * 0.75;
            double size = 8 * fs, charW = size * 0.55;
            double pctBlockW = 7 * charW; // right-aligned percentage column
            double timeBlockW = slices.Count > 0 ? slices.Max(sl => Time(sl.Seconds).Length) * charW + 10 : 0; // width varies with value length
            // The time column is dropped when the name would get too crowded.
            double pctTimeLeft = width - 5 - pctBlockW - 10 - (x + size + 6);
            bool fits = pctTimeLeft - timeBlockW >= 10 * charW;
            int nameMaxLength = Math.Clamp((int)((fits ? pctTimeLeft - timeBlockW : pctTimeLeft) / charW), 4, 22);

            foreach (ChartSlice slice in slices)
            {
                s.Rect(x, y - size * 0.85, size, size, 2, slice.Color);
                s.Text(x + size + 6, y, Shorten(slice.Name, nameMaxLength), size, t.Text, TextAnchor.Start);
                s.Text(width - 5, y, Percent(slice.Seconds, total), size, t.Muted, TextAnchor.End);

                if (fits) s.Text(width - 5 - pctBlockW - 10, y, Time(slice.Seconds), size, t.Muted, TextAnchor.End);
                y += rowHeight;
            }
        }

        // ---------------------------------------------------------------------
        // Year heatmap (GitHub-style calendar)
        // ---------------------------------------------------------------------

        /// Week grid starting on the culture's first day of the week.
        private static (int firstPad, int weekCount, DateTime first, DateTime last) HeatmapGrid(int year)
        {
            // firstPad is how many empty cells precede 1 January in the first column. Example: 1
            // January a Wednesday (3) with Monday (1) as first weekday gives 2; a 365-day year
            // then needs (2 + 365 + 6) / 7 = 53 columns.
            DayOfWeek firstDayOfWeek = CultureInfo.CurrentUICulture.DateTimeFormat.FirstDayOfWeek;
            DateTime first = new DateTime(year, 1, 1), last = new DateTime(year, 12, 31);
            int firstPad = ((int)first.DayOfWeek - (int)firstDayOfWeek + 7) % 7;
            int weekCount = (firstPad + (last - first).Days + 1 + 6) / 7;

            return (firstPad, weekCount, first, last);
        }

        /// Label area at the left edge; shared between layout and drawing.
        private static double HeatmapLeft(ChartTheme t) => 22 * t.FontScale;

        /// <summary>
        /// Cell size is chosen so all week columns fit the width after the label area and a 4-unit
        /// right margin.
        /// </summary>
        private static double HeatmapCell(double width, int weeks, ChartTheme t) => (width - HeatmapLeft(t) - 4) / weeks;

        public static double HeatmapHeight(double width, int year, ChartTheme t)
        {
            double cell = HeatmapCell(width, HeatmapGrid(year).weekCount, t);
            // Month-label strip, seven rows and the legend strip; this must match Heatmap, which
            // puts the grid at 12·FontScale and the legend 4 units below the seventh row.
            return 12 * t.FontScale + 7 * cell + 16 * t.FontScale;
        }

        public static void Heatmap(IChartSurface s, double width, SummaryData summary, ChartTheme t)
        {
            double fs = t.FontScale;
            var (firstPad, weekCount, first, last) = HeatmapGrid(summary.Start.Year);
            double cell = HeatmapCell(width, weekCount, t);
            // The gap between cells is 15 % of a cell but at least 1 unit.
            double gap = Math.Max(1, cell * 0.15), size = cell - gap;
            double left = HeatmapLeft(t), top = 12 * fs;

            // Weekday labels every other day and the month labels.
            double labelFont = Math.Min(7 * fs, cell * 1.9);
            DayOfWeek firstDayOfWeek = CultureInfo.CurrentUICulture.DateTimeFormat.FirstDayOfWeek;

            for (int row = 0; row < 7; row += 2)
            {
                // Rows start at the culture's first weekday and wrap past Saturday back to Sunday.
                DayOfWeek day = (DayOfWeek)(((int)firstDayOfWeek + row) % 7);
                s.Text(0, top + row * cell + size - 1, CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedDayName(day), labelFont, t.Muted, TextAnchor.Start);
            }

            // Keyed by calendar date; ToDictionary throws if two summary days fall on the same
            // date.
            Dictionary<DateTime, SummaryDay> bydate = summary.Days.ToDictionary(d => d.Date.Date);
            // At least 1 so the bucket division below never divides by zero.
            long maxSeconds = Math.Max(summary.Days.Count > 0 ? summary.Days.Max(d => d.Seconds) : 0, 1);

            for (DateTime date = first; date <= last; date = date.AddDays(1))
            {
                // Column = position / 7 (integer division), row = position % 7, so the first
                // padded cells leave the top of column 0 empty.
                int pos = firstPad + (date - first).Days;
                double x = left + pos / 7 * cell, y = top + pos % 7 * cell;
                if (date.Day == 1)
                    s.Text(x, top - 4, date.ToString("MMM", CultureInfo.CurrentCulture), labelFont, t.Muted, TextAnchor.Start);

                string color; string tip = null;
                // Days not in the summary get the Outside colour and no tooltip; days present but
                // empty get the lowest shade and "-".
                if (!bydate.TryGetValue(date, out SummaryDay day)) color = t.Outside;
                else if (!day.HasData || day.Seconds == 0) { color = t.HeatmapColors[0]; tip = date.ToString("D", CultureInfo.CurrentCulture) + "\n-"; }
                else
                {
                    // Active days fall into buckets 1–4 by quarter of the maximum. Example: max 8
                    // h, day 3 h gives floor(1.5) = 1, bucket 2; the busiest day gives 4, capped
                    // at 3, bucket 4. The index is then capped to the palette.
                    int bucket = 1 + (int)Math.Min(3, Math.Floor(day.Seconds / (double)maxSeconds * 4));
                    color = t.HeatmapColors[Math.Min(bucket, t.HeatmapColors.Length - 1)];
                    tip = date.ToString("D", CultureInfo.CurrentCulture) + "\n" + Time(day.Seconds);
                }
                s.Rect(x, y, size, size, Math.Min(1.5, size / 4), color, tip);
            }

            // less → more legend, right-aligned below the grid
            double legendTop = top + 7 * cell + 4;
            // Room is reserved for the maximum label at 0.62 em per character so the swatches end
            // left of it.
            double longestLabel = Time(maxSeconds).Length * labelFont * 0.62;
            double legendLeft = width - t.HeatmapColors.Length * cell - longestLabel - 8;

            for (int i = 0; i < t.HeatmapColors.Length; i++)
                s.Rect(legendLeft + i * cell, legendTop, size, size, Math.Min(1.5, size / 4), t.HeatmapColors[i]);

            // The swatches run from lightest to darkest, bracketed by "0 h" on the left and the
            // maximum day's time on the right.
            s.Text(legendLeft - 6, legendTop + size - 1, "0 h", labelFont, t.Muted, TextAnchor.End);
            s.Text(width - 2, legendTop + size - 1, Time(maxSeconds), labelFont, t.Muted, TextAnchor.End);
        }
    }

    /// <summary>SVG backend for <see cref="IChartSurface"/>, for HTML reports.
    /// Shapes are plain SVG elements; tooltips and hit areas are not rendered.</summary>
    public class SvgChartSurface : IChartSurface
    {
        /// <summary>
        /// Written verbatim into every text element's font-family attribute.
        /// </summary>
        private readonly string font;
        private readonly System.Text.StringBuilder sb = new System.Text.StringBuilder();

        public SvgChartSurface(double width, double height, string font)
        {
            this.font = font;
            // The root element opens here; viewBox equals the size, so one drawing unit maps to
            // one pixel.
            sb.Append($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{F(width)}\" height=\"{F(height)}\" viewBox=\"0 0 {F(width)} {F(height)}\">");
        }

        private static string F(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);

        private static string Escape(string s)
        {
            // Replaces the XML-special characters in text content with entities.
            return System.Security.SecurityElement.Escape(s);
        }

        public void Rect(double x, double y, double width, double height, double radius, string fill, string tooltip = null)
        {
            sb.Append($"<rect x=\"{F(x)}\" y=\"{F(y)}\" width=\"{F(width)}\" height=\"{F(height)}\" rx=\"{F(radius)}\" ry=\"{F(radius)}\" fill=\"{fill}\"/>");
        }

        public void Line(double x1, double y1, double x2, double y2, string stroke, double strokeWidth)
        {
            sb.Append($"<line x1=\"{F(x1)}\" y1=\"{F(y1)}\" x2=\"{F(x2)}\" y2=\"{F(y2)}\" stroke=\"{stroke}\" stroke-width=\"{F(strokeWidth)}\"/>");
        }

        public void Text(double x, double y, string text, double size, string fill, TextAnchor anchor = TextAnchor.Start, bool bold = false, string halo = null)
        {
            string anchorName = anchor == TextAnchor.Middle ? "middle" : anchor == TextAnchor.End ? "end" : "start";
            // Bold is added only when requested; otherwise the SVG default weight applies.
            string attrs = $"x=\"{F(x)}\" y=\"{F(y)}\" font-family=\"{font}\" font-size=\"{F(size)}\" text-anchor=\"{anchorName}\"{(bold ? " font-weight=\"bold\"" : "")}";

            if (halo != null)
            {
                // The halo is a rectangle behind the text, sized with the same 0.55 em estimate
                // plus 4 units and shifted to match the anchor; it covers from 0.85 em above the
                // baseline for 1.1 em. It is appended first so the text paints over it.
                double w = text.Length * size * 0.55 + 4;
                double rx = anchor == TextAnchor.Middle ? x - w / 2 : anchor == TextAnchor.End ? x - w : x;
                sb.Append($"<rect x=\"{F(rx)}\" y=\"{F(y - size * 0.85)}\" width=\"{F(w)}\" height=\"{F(size * 1.1)}\" fill=\"{halo}\"/>");
            }
            sb.Append($"<text {attrs} fill=\"{fill}\">{Escape(text)}</text>");
        }

        public void Path(string data, string fill, string stroke, double strokeWidth, string tooltip = null)
        {
            // A null stroke becomes "none" so the path is drawn without an outline.
            sb.Append($"<path d=\"{data}\" fill=\"{fill}\" stroke=\"{stroke ?? "none"}\" stroke-width=\"{F(strokeWidth)}\"/>");
        }

        public void Ring(double cx, double cy, double radius, string stroke, double strokeWidth, string tooltip = null)
        {
            // Drawn as a stroked circle centred on the given radius, so the band spans radius ±
            // strokeWidth/2, exactly the donut's ring.
            sb.Append($"<circle cx=\"{F(cx)}\" cy=\"{F(cy)}\" r=\"{F(radius)}\" fill=\"none\" stroke=\"{stroke}\" stroke-width=\"{F(strokeWidth)}\"/>");
        }

        public void HitArea(double x, double y, double width, double height, string tooltip, string highlight)
        {
        }

        /// <summary>
        /// The closing tag is added to the returned string only, leaving the buffer open, so
        /// drawing can continue after a call.
        /// </summary>
        public override string ToString() => sb.ToString() + "</svg>";
    }
}
