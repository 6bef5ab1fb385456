/*
 * Opens a portfolio screen that holds a pause token from the TimeManager while the component is
 * enabled. Each show asynchronously opens the lessons overview and then the portfolio controller
 * found under this object. Errors during opening are logged instead of propagated, because the
 * method is async void and no caller could catch them.
 */
using MiriNor;
using System;
using UnityEngine;
using SELTAVEL.PortfolioApp;

namespace SELTAVEL
{
	public class Computer_Portfolio : Computer_Screen
	{
		#region INSPECTOR FIELDS
		[SerializeField] private LessonsOverviewController lessonsOverviewController;
		#endregion
		#region FIELDS
		private ActionToken pauseToken;
		#endregion
		#region UNITY METHODS
		private void OnEnable()
		{
			// The token is refreshed by ref on enable and returned in OnDisable, so each enable is
			// paired with one release.
			MiriNor.Singleton<TimeManager>.Instance.pauseTokenKeeper.Do_RefreshToken(ref pauseToken);
		}
		private void OnDisable()
		{
			ActionToken.Do_Return(ref pauseToken);
		}
		#endregion
		#region SCREEN METHODS
		protected override void on_BeforeShow()
		{
			// Unlike the other screens, loading starts before the base activates the object. Up to
			// its first await it runs synchronously, which works because the children are searched
			// with inactive objects included.
			do_OpenPortfolio();
			base.on_BeforeShow();
		}
		#endregion
		#region METHODS
		private async void do_OpenPortfolio()
		{
			try
			{
				if (lessonsOverviewController == null)
				{
					lessonsOverviewController = GetComponentInChildren<LessonsOverviewController>(true);
				}

				if (lessonsOverviewController == null)
				{
					Debug.LogError($"[Portfolio] Geen {nameof(LessonsOverviewController)} gevonden onder '{name}'.");
					return;
				}

				await lessonsOverviewController.OpenPortfolioAsync();
				// The portfolio controller opens only after the lessons overview has finished
				// opening.
				await GetComponentInChildren<PortfolioController>(true).OpenPortfolioAsync();
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}
		#endregion
	}
}
