/*
 * Builds random brushes whose perceived brightness fits the current light or dark theme, and
 * collects the brush resources of the app's Fluent theme. Brightness is the weighted luma (0.299 R
 * + 0.587 G + 0.114 B) scaled to 0..1. Each generator keeps drawing RGB triples until one passes
 * its threshold. GetRandomColor chooses between the generators by comparing ActualThemeVariant
 * with Light.
 */
using Avalonia.Media;
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using System.Threading.Tasks;
using Avalonia.Themes.Fluent;
using Avalonia.Styling;
using Avalonia; // required for Application.Current

namespace EvroFen.Helpers
{
    public class ColorHelper
    {
        /// <summary>
        /// One shared generator serves all three random-colour methods.
        /// </summary>
        private static readonly Random random = new Random();
        public static SolidColorBrush GetRandomBrightColor()
        {
            byte r, g, b;
            double brightness;
            do
            {
                r = (byte)random.Next(256);
                g = (byte)random.Next(256);
                b = (byte)random.Next(256);
                // For example, pure red (255,0,0) gives 0.299, so this loop rejects it, while the
                // dark loop accepts it.
                brightness = (0.299 * r + 0.587 * g + 0.114 * b) / 255;
            }
            while (brightness < 0.5);
            return new SolidColorBrush(Color.FromRgb(r, g, b));
        }
        public static SolidColorBrush GetRandomDarkColor()
        {
            byte r, g, b;
            double brightness;
            do
            {
                r = (byte)random.Next(256);
                g = (byte)random.Next(256);
                b = (byte)random.Next(256);
                brightness = (0.299 * r + 0.587 * g + 0.114 * b) / 255;
            }
            while (brightness > 0.8);
            return new SolidColorBrush(Color.FromRgb(r, g, b));
        }
        public static SolidColorBrush GetRandomColor()
        {
            SolidColorBrush result = ColorHelper.GetRandomDarkColor();
            // Any theme other than Light, including Default or Dark, gets a dark colour.
            if (Application.Current.ActualThemeVariant == ThemeVariant.Light)
            {
                result = ColorHelper.GetRandomBrightColor();
            }
            return result;
        }
        public static async Task<Dictionary<string, SolidColorBrush>> GetSystemColorsAsync()
        {
            Dictionary<string, SolidColorBrush> colors = new Dictionary<string, SolidColorBrush>();
            FluentTheme defaultTheme = null;
            foreach (var style in Application.Current.Styles)
            {
                if (style is FluentTheme theme)
                {
                    defaultTheme = theme;
                    break;
                }
            }
            // An InvalidOperationException is thrown when no FluentTheme is among
            // Application.Current.Styles; only the first match is used.
            if (defaultTheme == null)
            {
                throw new InvalidOperationException("FluentTheme is not found in the application styles.");
            }
            foreach (var themeDictionary in defaultTheme.Resources.ThemeDictionaries.Values)
            {
                if (themeDictionary is IResourceDictionary resources)
                {
                    foreach (var resource in resources)
                    {
                        // Each key is resolved for the current theme variant, and only
                        // SolidColorBrush values are kept. A key found in several theme
                        // dictionaries keeps the brush from the last one visited.
                        if (resource.Key is string key && resources.TryGetResource(key, Application.Current.ActualThemeVariant, out var value))
                        {
                            if (value is SolidColorBrush brush)
                            {
                                colors[key] = brush;
                            }
                        }
                    }
                }
            }

            return colors;
        }
    }
}
