/*
 * Compass bit flags: N, E, S and W take one bit each, corners combine two, and SizeAll sets all
 * four (0xF).
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Elnolin.Plugins.FaceRecognition.Controls
{
    [Flags]
    internal enum Directions
    {
        SizeN = 0x1,
        SizeE = 0x2,
        SizeS = 0x4,
        SizeW = 0x8,
        SizeNW = SizeN | SizeW,
        SizeNE = SizeN | SizeE,
        SizeSW = SizeS | SizeW,
        SizeSE = SizeS | SizeE,
        SizeAll = SizeNW | SizeSE
    }
}
