/*
 * On Start, loads localization first, then a local save if one exists, or a new game if none does.
 * It always loads as Simulated and then starts the simulation.
 */
using System;
using MiriNor;
using NaughtyAttributes;
using UnityEngine;

namespace SELTAVEL
{
	public class GameManagerPrototype : GameManagerBase
	{
		private const string fileName = "prototypesave";

		void Start()
		{
			do_Load();
		}

		public override void Do_SaveGameState()
		{
			var file = do_CreateSaveFile();

			SaveManager.Do_Save(fileName, file);
		}

		private async void do_Load()
		{
			await LocalizationManager.Do_LoadLocalization(true);

			// Stays null when no save exists, which the base load treats as a new game.
			SaveFile file = null;

			if (SaveManager.Get_HasSaveFile(fileName))
			{
				SaveManager.Do_Load(fileName, ref file);
			}

			do_LoadSaveFile(file, LoadType.Simulated);
			do_StartSimulation();
		}

		[Button("Delete save")]
		private void do_DeleteSave()
		{
			SaveManager.Do_DeleteFile(fileName);
		}
	}
}
