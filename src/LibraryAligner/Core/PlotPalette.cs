using SkiaSharp;

namespace LibraryAligner.Core;

internal static class PlotPalette
{
    public static readonly SKColor[] Colors =
    [
        new(42, 107, 244),  // blue   #2a6bf4
        new(244, 67, 54),   // red    #f44336
        new(0, 150, 136),   // teal   #009688
        new(255, 167, 38),  // amber  #ffa726
        new(126, 87, 194),  // violet #7e57c2
        new(38, 166, 154),  // green  #26a69a
        new(236, 64, 122),  // pink   #ec407a
        new(94, 53, 177),   // indigo #5e35b1
        new(67, 160, 71),   // green  #43a047
        new(84, 110, 122),  // blue-grey #546e7a
    ];

    /// <summary>
    /// Indexes past the end wrap around, e.g. index 12 gives the third colour. A negative index
    /// gives a negative remainder and throws.
    /// </summary>
    public static SKColor At(int index) => Colors[index % Colors.Length];
}
