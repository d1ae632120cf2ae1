/*
 * Gives each email address a stable colour pair that shares one hue: a light one and a dark one.
 * The pair is created on first use and cached under the lowercased, trimmed address. Each new hue
 * is placed in the middle of the widest gap between the hues already handed out, so that colours
 * stay far apart. The bindable ColorMap collection is rebuilt whenever an email is added,
 * CurrentTheme changes or ClearColors runs. CurrentTheme is read once from Application.Current
 * when the object is built and changes only when it is set.
 */
using Avalonia.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using Avalonia.Styling;
using Avalonia;

namespace EvroFen.Helpers
{
    public partial class EmailColorMapper : ObservableObject
    {
        /// <summary>
        /// Keys are normalized addresses, and entries stay until ClearColors empties the map.
        /// </summary>
        private readonly Dictionary<string, (Color lightColor, Color darkColor)> _emailColorMap = new Dictionary<string, (Color, Color)>();
        [ObservableProperty]
        private ThemeVariant _currentTheme = Application.Current!.ActualThemeVariant;
        /// <summary>
        /// Holds the hues already given out, in degrees from 0 to 360.
        /// </summary>
        private readonly List<double> _usedHues = new List<double>();
        private readonly Random _random = new Random();

        public SolidColorBrush GetColorForEmail(string email)
        {
            // A null or blank address gets a neutral grey for the theme and is not cached.
            if (string.IsNullOrWhiteSpace(email))
                return new SolidColorBrush(CurrentTheme == ThemeVariant.Dark ? Colors.DarkGray : Colors.LightGray);

            email = email.ToLower().Trim();

            if (!_emailColorMap.TryGetValue(email, out var colorPair))
            {
                colorPair = GenerateUniqueColorPair();
                _emailColorMap[email] = colorPair;
                UpdateColorMap();
            }

            // A new brush is created on every call from the pair chosen for the current theme.
            return new SolidColorBrush(CurrentTheme == ThemeVariant.Dark ? colorPair.darkColor : colorPair.lightColor);
        }

        private (Color lightColor, Color darkColor) GenerateUniqueColorPair()
        {
            double hue = GetUniqueHue();
            double lightSaturation = _random.NextDouble() * 0.2 + 0.7; // 0.7 to 0.9
            double lightLightness = _random.NextDouble() * 0.2 + 0.7;  // 0.7 to 0.9

            Color lightColor = HslToRgb(hue, lightSaturation, lightLightness);

            double darkSaturation = _random.NextDouble() * 0.2 + 0.7; // 0.7 to 0.9
            double darkLightness = _random.NextDouble() * 0.15 + 0.1; // 0.1 to 0.25

            Color darkColor = HslToRgb(hue, darkSaturation, darkLightness);

            return (lightColor, darkColor);
        }

        private double GetUniqueHue()
        {
            // Once 360 hues are in use the list is reset, so later hues can repeat earlier ones.
            if (_usedHues.Count >= 360)
                _usedHues.Clear();

            double hue;
            if (_usedHues.Count == 0)
            {
                hue = _random.NextDouble() * 360;
            }
            else
            {
                _usedHues.Sort();
                double maxGap = 0;
                double maxGapStart = 0;

                for (int i = 0; i < _usedHues.Count; i++)
                {
                    // The last gap wraps around the circle. With used hues 10 and 100 the gaps are
                    // 90 and 270 (10+360-100), so the widest gap starts at 100. Because the
                    // comparison is strict, the first of two equal gaps wins.
                    double gap = (i == _usedHues.Count - 1 ? _usedHues[0] + 360 : _usedHues[i + 1]) - _usedHues[i];
                    if (gap > maxGap)
                    {
                        maxGap = gap;
                        maxGapStart = _usedHues[i];
                    }
                }

                // Continuing the example gives (100+135)%360 = 235. With a single used hue h the
                // gap is 360, so the new hue is h+180, wrapped by the modulo.
                hue = (maxGapStart + maxGap / 2) % 360;
            }

            _usedHues.Add(hue);
            return hue;
        }

        private Color HslToRgb(double h, double s, double l)
        {
            // Uses the usual HSL-to-RGB method, with the hue scaled to 0..1 and the red and blue
            // channels offset by a third of a turn.
            h /= 360;
            double r, g, b;

            if (s == 0)
            {
                r = g = b = l; // achromatic
            }
            else
            {
                double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
                double p = 2 * l - q;
                r = HueToRgb(p, q, h + 1.0 / 3);
                g = HueToRgb(p, q, h);
                b = HueToRgb(p, q, h - 1.0 / 3);
            }

            // Channels are truncated rather than rounded, so 0.999 becomes 254.
            return Color.FromRgb((byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }

        private double HueToRgb(double p, double q, double t)
        {
            // Wraps t back into 0..1 before choosing the rising, flat, falling or low segment of
            // the piecewise channel curve.
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            if (t < 1.0 / 6) return p + (q - p) * 6 * t;
            if (t < 1.0 / 2) return q;
            if (t < 2.0 / 3) return p + (q - p) * (2.0 / 3 - t) * 6;
            return p;
        }

        /// <summary>
        /// A new collection replaces the old one, which raises a change notification for ColorMap.
        /// </summary>
        private void UpdateColorMap()
        {
            // Re-create the ColorMap collection and insert new color based on theme.
            ColorMap = new ObservableCollection<KeyValuePair<string, Color>>(
                _emailColorMap.Select(kvp =>
                    new KeyValuePair<string, Color>(
                        kvp.Key,
                        CurrentTheme == ThemeVariant.Dark ? kvp.Value.darkColor : kvp.Value.lightColor
                    )
                )
            );
        }
        /// <summary>
        /// The toolkit calls this hook after CurrentTheme changes, so the published colours switch
        /// between light and dark.
        /// </summary>
        partial void OnCurrentThemeChanged(ThemeVariant value)
        {
            UpdateColorMap();
        }
    
        /// <summary>
        /// The toolkit generates ClearColorsCommand from this method. Clearing the hues as well
        /// lets hue spacing start over.
        /// </summary>
        [RelayCommand]
        private void ClearColors()
        {
            _emailColorMap.Clear();
            _usedHues.Clear();
            UpdateColorMap();
        }

        [ObservableProperty]
        ObservableCollection<KeyValuePair<string, Color>> _colorMap = [];
    }
}
