/*
 * Picks one of six fixed colours uniformly at random, using one static list and one shared random
 * generator.
 */
using Avalonia.Media;
using System.Collections.Generic;

namespace EvroFen.Helpers
{
    public class ColorSelector
    {
        private static readonly List<Color> colors = new List<Color>
    {
        Colors.Red, Colors.Blue, Colors.Green, Colors.Purple, Colors.Orange, Colors.Teal
    };
        private static readonly Random random = new();
        public static Color GetRandomColor()
        {
            var randomIndex = random.Next(colors.Count);
            return colors[randomIndex];
        }
    }
}
