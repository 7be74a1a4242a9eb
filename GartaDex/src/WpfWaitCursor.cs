/*
 * Shows the WPF wait cursor for the lifetime of each instance: the constructor records on a static
 * stack whether the wait cursor was already set and switches it on, and Dispose pops that record
 * and restores it, so nested instances must be disposed in reverse order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace GartaDex
{
	/// <summary>
	/// Sets the Mouse cursor to the WaitCursor until IDisposable.Dispose is called.
	/// </summary>
	internal class WpfWaitCursor : IDisposable
	{
		private static Stack<bool> myStatus;

		private static Stack<bool> Status
		{
			get
			{
				return myStatus ?? (myStatus = new Stack<bool>());
			}
		}

		public WpfWaitCursor()
		{
			if (TryGetOverrideCursor(out Cursor cursor))
			{
				// For example, an outer instance pushes false and an inner one true; the inner
				// Dispose keeps the wait cursor and the outer Dispose clears it.
				Status.Push(cursor == Cursors.Wait);
				SetWaitCursor(true);
			}
		}

		public void Dispose()
		{
			if (Status.Count > 0)
			{
				SetWaitCursor(Status.Pop());
			}
		}

		private static void SetWaitCursor(bool enabled)
		{
			// Skips the dispatcher write when the cursor already matches.
			if (TryGetOverrideCursor(out Cursor cursor) && enabled != object.Equals(cursor, Cursors.Wait))
			{
				SetOverrideCursor(enabled ? Cursors.Wait : null);
			}
		}

		private static bool TryGetOverrideCursor(out Cursor cursor)
		{
			cursor = null;

			if (Application.Current != null)
			{
				try
				{
					cursor = Application.Current.Dispatcher.Invoke(() => Mouse.OverrideCursor);
					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		private static void SetOverrideCursor(Cursor value)
		{
			if (Application.Current != null)
			{
				try
				{
					Application.Current.Dispatcher.Invoke(() => Mouse.OverrideCursor = value);
				}
				catch
				{
				}
			}
		}
	}
}
