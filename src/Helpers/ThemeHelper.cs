using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace EvroFen.Helpers
{
    public static class ThemeHelper
    {
        // HashSets for comprehensive background and text color detection
        private static readonly HashSet<string> LightBackgroundColors = new HashSet<string>
        {
            "#ffffff", "#f1f1f1", "#f5f5f5", "#f8f8f8", "#fafafa",
            "#e8e8e8", "#eeeeee", "#e5e5e5", "#f0f0f0", "#f9f9f9"
        };

        private static readonly HashSet<string> DarkTextColors = new HashSet<string>
        {
            "#000000", "#333333", "#555555", "#666666", "#777777",
            "#222222", "#444444", "#111111", "#0a0a0a", "#292929"
        };

        public static string ConvertToDarkTheme(string html, string backgroundColor, string foregroundColor)
        {
            if (string.IsNullOrEmpty(html))
            {
                throw new ArgumentException("HTML content cannot be null or empty.", nameof(html));
            }

            if (string.IsNullOrEmpty(backgroundColor) || string.IsNullOrEmpty(foregroundColor))
            {
                throw new ArgumentException("Background and foreground colors cannot be null or empty.");
            }

            // Wrap HTML if necessary
            html = WrapHtmlContent(html);

            // Replace light background colors with the specified background color
            foreach (var lightColor in LightBackgroundColors)
            {
                html = ReplaceColor(html, lightColor, backgroundColor, isBackground: true);
            }

            // Replace dark text colors with the specified foreground color
            foreach (var darkColor in DarkTextColors)
            {
                html = ReplaceColor(html, darkColor, foregroundColor, isBackground: false);
            }

            // Inject global style to enforce dark theme
            html = InjectGlobalStyle(html, backgroundColor, foregroundColor);

            // Handle <a> (hyperlink) elements
            html = ReplaceAnchorColors(html, foregroundColor);

            return html;
        }

        /// <summary>
        /// Wraps the HTML content in basic <html> and <body> tags if they are missing.
        /// </summary>
        private static string WrapHtmlContent(string html)
        {
            bool hasHtmlTag = Regex.IsMatch(html, @"<html[^>]*>", RegexOptions.IgnoreCase);
            bool hasBodyTag = Regex.IsMatch(html, @"<body[^>]*>", RegexOptions.IgnoreCase);

            if (!hasHtmlTag && !hasBodyTag)
            {
                // Neither <html> nor <body> is present
                return "<html><head></head><body>" + html + "</body></html>";
            }
            else if (!hasHtmlTag && hasBodyTag)
            {
                // <body> is present but <html> is missing
                return "<html><head></head>" + html + "</html>";
            }
            else if (hasHtmlTag && !hasBodyTag)
            {
                // <html> is present but <body> is missing
                html = Regex.Replace(html, @"(<html[^>]*>\s*(?:<head[^>]*>.*?</head>)?\s*)", "$1<body>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                return Regex.IsMatch(html, @"</html>\s*$", RegexOptions.IgnoreCase) ? Regex.Replace(html, @"</html>\s*$", "</body></html>", RegexOptions.IgnoreCase) : html + "</body>";
            }

            return html;
        }

        /// <summary>
        /// Replaces specific color values within CSS properties with new colors.
        /// Ensures that existing CSS properties remain unchanged.
        /// </summary>
        /// <param name="html">The HTML content to modify.</param>
        /// <param name="oldColor">The original color to replace.</param>
        /// <param name="newColor">The new color to apply.</param>
        /// <param name="isBackground">Determines if the color is a background or text color.</param>
        /// <returns>Modified HTML content with replaced colors.</returns>
        private static string ReplaceColor(string html, string oldColor, string newColor, bool isBackground)
        {
            // Define the regex pattern based on whether it's a background or text color
            string pattern = isBackground
                ? $@"(background(?:-color)?\s*:\s*)({oldColor})"
                : $@"(?<![\w-])(color\s*:\s*)({oldColor})";

            // Replace the color while preserving the CSS property and any !important flags
            return Regex.Replace(html, pattern, match =>
            {
                string property = match.Groups[1].Value;
                string important = match.Value.EndsWith("!important") ? " !important" : "";
                return $"{property}{newColor}{important}";
            }, RegexOptions.IgnoreCase);
        }


        /// <summary>
        /// Injects a global style block into the <head> section to enforce the dark theme.
        /// </summary>
        private static string InjectGlobalStyle(string html, string backgroundColor, string foregroundColor)
        {
            string globalStyle = $@"
            <style>
                body, div, p {{
                    background-color: {backgroundColor} !important;
                    color: {foregroundColor} !important;
                }}
            </style>";

            // If a <head> tag exists, inject the style into it
            if (Regex.IsMatch(html, @"<head[^>]*>", RegexOptions.IgnoreCase))
            {
                return Regex.Replace(html, @"(<head[^>]*>)", $"$1{globalStyle}", RegexOptions.IgnoreCase);
            }
            else
            {
                // If no <head> tag, insert both <head> and the style inside <html>
                return Regex.Replace(html, @"(<html[^>]*>)", $"$1<head>{globalStyle}</head>", RegexOptions.IgnoreCase);
            }
        }

        /// <summary>
        /// Replaces colors within <a> (anchor) elements by adding or modifying the style attribute.
        /// If the style attribute exists, sets the color without affecting other CSS properties.
        /// </summary>
        /// <param name="html">The HTML content containing anchor elements.</param>
        /// <param name="foregroundColor">The new foreground color for anchor elements.</param>
        /// <returns>Modified HTML content with updated anchor styles.</returns>
        private static string ReplaceAnchorColors(string html, string foregroundColor)
        {
            return Regex.Replace(html, @"<a\s+([^>]*)>", m =>
            {
                string attributes = m.Groups[1].Value;

                if (!Regex.IsMatch(attributes, @"(?<![\w-])style\s*=\s*"""))
                {
                    // If there's no style attribute, add one with the new color
                    attributes += $" style=\"color: {foregroundColor} !important;\"";
                }
                else
                {
                    // Modify the existing style attribute to set the color without affecting other properties
                    attributes = Regex.Replace(attributes, @"((?<![\w-])style\s*=\s*""[^""]*)""", $"$1; color: {foregroundColor} !important;\"");
                }

                return $"<a {attributes}>";
            }, RegexOptions.IgnoreCase);
        }
    }
}
