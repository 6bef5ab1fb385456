/*
 * A screen with a graph view and buttons to clear it and to choose a popularity, customer
 * satisfaction or appeal graph; the graph is emptied every time the screen is shown.
 */
using TMPro;
using UnityEngine;
using MiriNor;

namespace SELTAVEL
{
	public class Computer_Test : Computer_Screen
	{
		#region INSPECTOR FIELDS
		[Header("Test"), SerializeField] private Graph graph;
		[SerializeField] private MH_Button clearGraphButton;
		[SerializeField] private MH_Button popularityGraphButton, customerSatisfactionGraphButton, appealGraphButton;
		[SerializeField] private TextMeshProUGUI popularityText, customerSatisfactionText, appealText;
		[SerializeField] private TextMeshProUGUI currentPensionCount, targetPensionCount, currentRiderCount, targetRiderCount;
		#endregion //INSPECTOR FIELDS
		#region UNITY METHODS
		protected override void Awake()
		{
			// The base runs first, so the inherited open and close buttons are wired alongside the
			// graph buttons.
			base.Awake();
			clearGraphButton.onInteracted.AddListener(on_ClearGraph);
			popularityGraphButton.onInteracted.AddListener(on_PopularityGraph);
			customerSatisfactionGraphButton.onInteracted.AddListener(on_CustomerSatisfactionGraph);
			appealGraphButton.onInteracted.AddListener(on_AppealGraph);
		}
		protected override void on_BeforeShow()
		{
			base.on_BeforeShow();
			on_ClearGraph();
		}
		#endregion //UNITY METHODS
		#region PRIVATE METHODS
		private void do_PlotGraph(int[] data)
		{
			// Turns a plain series into (value, day) pairs, with each index used as the day; e.g.
			// {5, 8} becomes (5, 0) and (8, 1).
			var values = new (int value, int day)[data.Length];
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = new(data[i], i);
			}
			graph.Do_SetData(values);
		}
		private void on_ClearGraph()
		{
			graph.Do_EmptyData();
		}
		private void on_PopularityGraph()
		{
		}
		private void on_CustomerSatisfactionGraph()
		{
		}
		private void on_AppealGraph()
		{
		}
		#endregion //PRIVATE METHODS
	}
}
