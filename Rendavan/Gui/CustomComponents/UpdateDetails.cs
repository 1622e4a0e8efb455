using System;

using Rendavan.Beans;

namespace Rendavan.Gui.CustomComponents
{
	/// <summary>
	/// Holds an update together with the state it has on the Pick List and
	/// Review screens, so that the choices made on one screen survive when the
	/// user moves to the other one.
	/// </summary>
	public class UpdateDetails
	{
		/// <summary>
		/// Where the update stands: selected to install (REVIEW), selected to be
		/// downloaded only (TODEFER), hidden (HIDDEN) or left on the pick list
		/// without being selected (PICKLIST).
		/// </summary>
		public enum ReviewType
		{
			REVIEW,
			TODEFER,
			HIDDEN,
			PICKLIST,
		}

		private Update update;
		/// <summary>
		/// A new entry starts as PICKLIST, which means not selected.
		/// </summary>
		private ReviewType type = ReviewType.PICKLIST;
		/// <summary>
		/// Expanded is kept here so the expanded state survives when the panel is created again.
		/// </summary>
		private bool expanded = false;

		public UpdateDetails(Update u)
		{
			update = u;
		}

		public Update Update
		{
			get { return update; }
		}

		public ReviewType Type
		{
			get { return type; }
			set { type = value; }
		}

		public bool Expanded
		{
			get { return expanded; }
			set { expanded = value; }
		}
	}
}
