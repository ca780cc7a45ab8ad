using System.Globalization;
using System.Text.RegularExpressions;
using UIOverhaul.Units;

namespace UIOverhaul.Products
{
    // Pure string↔string helpers for the catalog native data flow.
    //
    // Raw values are stored in native units as strings (matching the API);
    // unit conversion happens at display time only.

    public static class ProductFormat
    {
        // Raw parse helper shared by all card/filter formatters.
        // Centralises the NumberStyles + culture literal so it lives in one place.
        public static bool TryParseFloat(string raw, out float value)
        {
            return float.TryParse(
                raw,
                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint |
                NumberStyles.AllowExponent,
                CultureInfo.InvariantCulture,
                out value);
        }

        // Parse to int, returning 0 if the string is empty / malformed.
        public static int ParseIntOrZero(string raw)
        {
            return TryParseFloat(raw, out var value) ? (int)value : 0;
        }

        // Formats a raw length in the active unit system. Returns "" for null/empty/non-numeric input.
        public static string Length(string raw)
        {
            if (!TryParseFloat(raw, out var metres)) return string.Empty;
            return UnitsManager.FormatRawLength(metres);
        }

        // Formats a raw area in the active unit system. "" for invalid input.
        public static string Area(string raw)
        {
            if (!TryParseFloat(raw, out var sqm)) return string.Empty;
            return UnitsManager.FormatRawArea(sqm);
        }

        // Length() with a "—" fallback for null / empty / non-positive values.
        public static string LengthOrDash(string raw)
        {
            return TryParseFloat(raw, out var metres) && metres > 0f
                ? UnitsManager.FormatRawLength(metres)
                : "—";
        }

        // Area() with a "—" fallback.
        public static string AreaOrDash(string raw)
        {
            return TryParseFloat(raw, out var sqm) && sqm > 0f
                ? UnitsManager.FormatRawArea(sqm)
                : "—";
        }

        // Pass-through formatter that substitutes "—" for null, empty, "0", or "null" strings.
        public static string OrDash(string raw)
        {
            return string.IsNullOrEmpty(raw) || raw == "0" || raw == "null" ? "—" : raw;
        }

        // Converts the metric portion of an API age-range label to inches when imperial
        // is active. E.g. "100cm - 200cm + 5 years" becomes "39 in - 79 in + 5 years".
        // Prefixes (+, -) and suffixes (years) are untouched.
        public static string LocalizeAgeLabel(string raw)
        {
            if (string.IsNullOrEmpty(raw)) return raw;
            if (UnitsManager.Instance.Current != UnitSystem.Imperial) return raw;
            return Regex.Replace(raw, @"(\d+(?:\.\d+)?)\s*cm", m =>
            {
                double cm = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                double inches = cm / 2.54;
                return $"{inches:F0} in";
            });
        }

        // Formats "length x width unit". Falls back to a single value when one side
        // is missing/invalid; returns "—" if both are missing.
        public static string DimensionsOrDash(string lengthRaw, string widthRaw)
        {
            bool hasL = TryParseFloat(lengthRaw, out var lCm) && lCm > 0f;
            bool hasW = TryParseFloat(widthRaw, out var wCm) && wCm > 0f;
            if (!hasL && !hasW) return "—";
            if (!hasL) return UnitsManager.FormatRawLength(wCm);
            if (!hasW) return UnitsManager.FormatRawLength(lCm);
            return UnitsManager.FormatLengthValue(lCm) + " x " + UnitsManager.FormatLengthValue(wCm) + " " + UnitsManager.LengthUnit;
        }
    }
}
