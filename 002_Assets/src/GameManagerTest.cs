using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif
using NaughtyAttributes;
using MiriNor;
using UnityEngine.SceneManagement;
using Telrevia.DataCraft.Api.Models;
using Telrevia.DataCraft.Lib;
using Telrevia.DataCraft.Lib.DataSources;
using Telrevia.DataCraft.Utilities;
using Telrevia.DataCraft.Api.Models.Permissions;
using Telrevia.DataCraft.Api.Models.Actions;

namespace SELTAVEL
{
	public class GameManagerTest : MonoBehaviour
	{

	}
}
