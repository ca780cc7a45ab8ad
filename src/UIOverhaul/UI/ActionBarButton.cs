using System;
using UnityEngine;

namespace UIOverhaul.UI
{
	/// <summary>
	/// Data class representing a single button in the ActionBar.
	/// Used by ActionBar to build the button column dynamically.
	/// </summary>
	public class ActionBarButton
	{
		/// <summary>Unique identifier for this button.</summary>
		public string Id;

		/// <summary>Icon texture to display on the button.</summary>
		public Texture2D Icon;

		/// <summary>Tooltip text shown on hover.</summary>
		public string Tooltip;

		/// <summary>Action invoked when the button is clicked.</summary>
		public Action Callback;

		/// <summary>If true, this button renders as a divider/separator.</summary>
		public bool IsDivider;
	}
}
