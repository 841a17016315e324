/*
 * Identifies a graphics card vendor, with Unknown for anything other than the two named.
 */
using System.Windows.Media;
using DrawingColor = System.Drawing.Color;

namespace MocraEngine;
public enum GpuVendor { Unknown, Nvidia, Amd }
