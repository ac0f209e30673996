#pragma warning disable CS1591

namespace XSightService.Cookers.Location;

/// <summary>
/// Maps the cellular network type the signal collector stores (the WwanDataClass flags as a
/// decimal number) to the generation sent on the wire: 2, 3, 4 or 5, and 0 when unknown.
/// </summary>
public static class NetworkSpeed {
    // WwanDataClass bits, by generation.
    private const long GEN_5G = 0x40 | 0x80;                                        // NewRadioNonStandalone, NewRadioStandalone
    private const long GEN_4G = 0x20 | 0x400000;                                    // LteAdvanced, CdmaUmb
    private const long GEN_3G = 0x4 | 0x8 | 0x10 | 0x20000 | 0x40000 | 0x80000 | 0x100000 | 0x200000; // Umts, Hsdpa, Hsupa, Cdma1xEvdo(RevA, Evdv, RevB), Cdma3xRtt
    private const long GEN_2G = 0x1 | 0x2 | 0x10000;                                // Gprs, Edge, Cdma1xRtt

    /// <summary>
    /// The highest generation among the set bits wins; an empty or unreadable value gives 0.
    /// </summary>
    public static int GetNumVal(string networkGen) {
        if (!long.TryParse(networkGen, out var value)) return 0;
        // A value stored through an int cast may be negative; only the low 32 bits are flags.
        value &= 0xFFFFFFFF;
        if ((value & GEN_5G) != 0) return 5;
        if ((value & GEN_4G) != 0) return 4;
        if ((value & GEN_3G) != 0) return 3;
        if ((value & GEN_2G) != 0) return 2;
        return 0;
    }
}
