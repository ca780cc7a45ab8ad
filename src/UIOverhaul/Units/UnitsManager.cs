/*
 * Holds the choice between metric and imperial units, restores it from PlayerPrefs at startup,
 * saves it on every change and raises an event so views can redraw. Values are always passed in
 * metres or square metres, and the static formatters convert them only for display. They read the
 * choice through Instance, which creates a hidden GameObject on first use. The numeric-only
 * helpers, and the conversion from display units back to m², let edit fields show converted
 * numbers while storing metric ones.
 */
using System;
using UnityEngine;

/// <summary>
/// Global singleton that tracks the current unit system (Metric/Imperial).
/// Call UnitsManager.FormatLength() and UnitsManager.FormatArea() everywhere
/// you need a display string — both panel code and 3D world-space code.
/// </summary>
namespace UIOverhaul.Units
{
	public class UnitsManager : MonoBehaviour
	{
		private static UnitsManager _instance;

		public static UnitsManager Instance
		{
			get
			{
				// AddComponent runs Awake at once, which registers this object, keeps it across
				// scene loads and loads the saved system before any formatter reads it.
				if (_instance == null)
				{
					var go = new GameObject("[UnitsManager]");
					_instance = go.AddComponent<UnitsManager>();
				}
				return _instance;
			}
		}

		private const string PrefKey = "UnitSystem";

		private UnitSystem _current;
		public UnitSystem Current => _current;

		public event Action<UnitSystem> OnUnitsChanged;

		private void Awake()
		{
			// A second copy, such as one placed in a scene after the lazy one exists, destroys
			// itself, so the first instance keeps the state.
			if (_instance != null && _instance != this)
			{
                Destroy(gameObject);
                return;
			}

			_instance = this;
			DontDestroyOnLoad(gameObject);
			// The saved int is cast straight to the enum. When no key is saved, Metric is used.
			_current = (UnitSystem)PlayerPrefs.GetInt(PrefKey, (int)UnitSystem.Metric);
		}

		public void SetSystem(UnitSystem system)
		{
			// Setting the current system again does nothing: nothing is written and no event
			// fires, so listeners see only real changes.
			if (_current == system)
			{
				return;
			}
			_current = system;
			PlayerPrefs.SetInt(PrefKey, (int)system);
			// Save writes to disk at once. Listeners are invoked only after _current is updated,
			// so a handler reading Current sees the new system.
			PlayerPrefs.Save();
			OnUnitsChanged?.Invoke(_current);
		}

		public void Toggle() => SetSystem(_current == UnitSystem.Metric ? UnitSystem.Imperial : UnitSystem.Metric);

		//Formatting helpers
		// Conversion constants
		private const float MetersToFeet = 3.28084f;
		private const float SqMetersToSqFeet = 10.7639f;
		private const float MetersToCm = 100f;
		private const float MetersToInches = 39.3701f;

		/// <summary>Format a length stored in meters to the current unit system.</summary>
		public static string FormatLength(float meters)
		{
			// Example: 2.5 m shows as "2.5 m" in metric, and in imperial 2.5 × 3.28084 = 8.2021
			// shows as "8.2 ft".
			if (Instance._current == UnitSystem.Imperial)
			{
				return $"{meters * MetersToFeet:F1} ft";
			}
			return $"{meters:F1} m";
		}

		/// <summary>Format a length stored in meters with extra precision (2 dp).</summary>
		public static string FormatLengthF2(float meters)
		{
			if (Instance._current == UnitSystem.Imperial)
			{
				return $"{meters * MetersToFeet:F2} ft";
			}
			return $"{meters:F2} m";
		}

		/// <summary>Format a square-area value stored in m².</summary>
		public static string FormatArea(float squareMeters)
		{
			if (Instance._current == UnitSystem.Imperial)
			{
				// Example: 10 m² becomes 10 × 10.7639 = 107.639, shown as "107.6 ft²".
				return $"{squareMeters * SqMetersToSqFeet:F1} ft²";
			}
			return $"{squareMeters:F1} m²";
		}

		/// <summary>Format a per-segment length (cm in metric, inches in imperial).</summary>
		public static string FormatSegment(float meters)
		{
			if (Instance._current == UnitSystem.Imperial)
			{
				// F0 rounds to whole units: 0.45 m gives "45 cm", or 17.716 shown as "18 in".
				return $"{meters * MetersToInches:F0} in";
			}
			return $"{meters * MetersToCm:F0} cm";
		}

		/// <summary>Format a raw length value stored in meters (feet in imperial).</summary>
		public static string FormatRawLength(float meters)
		{
			if (Instance._current == UnitSystem.Imperial)
			{
				// Gives the same output as FormatLength.
				return $"{meters * MetersToFeet:F1} ft";
			}
			return $"{meters:F1} m";
		}

		/// <summary>Format a raw area value stored in m² (ft² in imperial).</summary>
		public static string FormatRawArea(float sqMeters)
		{
			if (Instance._current == UnitSystem.Imperial)
			{
				return $"{sqMeters * SqMetersToSqFeet:F1} ft²";
			}
			return $"{sqMeters:F1} m²";
		}

		/// <summary>Unit label for area: "m²" or "ft²".</summary>
		public static string AreaUnitLabel => Instance._current == UnitSystem.Imperial ? "ft²" : "m²";

		/// <summary>Bare unit suffix: "m" or "ft".</summary>
		public static string LengthUnit => Instance._current == UnitSystem.Imperial ? "ft" : "m";

		// NOTE: area is displayed as a pure *numeric* value in many classes
		// that append their own unit suffix. Using FormatRawArea there would
		// double the suffix ("51.5 m² m²"). These helpers give the numeric
		// without any suffix so callers compose their own.
		/// <summary>Numeric-only area string, no unit suffix. Stored value is
		/// in m²; metric returns it unconverted and imperial converts m² to
		/// ft². Caller wraps with their own suffix.</summary>
		public static string FormatAreaValue(float squareMeters)
		{
			if (Instance._current == UnitSystem.Imperial)
			{
				return $"{squareMeters * SqMetersToSqFeet:F1}";
			}
			return $"{squareMeters:F1}";
		}

		/// <summary>Numeric-only length string in current units (stored m). Caller wraps with " m" / " ft".</summary>
		public static string FormatLengthValue(float meters)
		{
			if (Instance._current == UnitSystem.Imperial)
			{
				return $"{meters * MetersToFeet:F1}";
			}
			return $"{meters:F1}";
		}

		/// <summary>Convert a numeric area value stored in CURRENT units back
		/// to m². Used by PropertyField edits so the typed value lands in
		/// storage as correct m². Identity in metric, divides by MetersToFeet²
		/// in imperial.</summary>
		public static float ParseAreaToSquareMeters(float displayValue)
		{
			if (Instance._current == UnitSystem.Imperial)
			{
				// This is the inverse of SquareMetersToDisplay: 107.6 ft² / 10.7639 ≈ 9.996 m². A
				// value edited from the one-decimal display can therefore come back slightly off
				// the original.
				return displayValue / SqMetersToSqFeet;
			}
			return displayValue;
        }

		/// <summary>Convert an m² value to the CURRENT display unit.
		/// Identity in metric, m² to ft² in imperial.</summary>
		public static float SquareMetersToDisplay(float squareMeters)
		{
			if (Instance._current == UnitSystem.Imperial)
			{
				return squareMeters * SqMetersToSqFeet;
			}
			return squareMeters;
		}
	}
}
