/*
 * Identifies a graphics card vendor, with Unknown for anything other than the two named.
 */

namespace MocraEngine;
public enum GpuVendor { Unknown, Nvidia, Amd }
